/*
 * Runs an Android Bluetooth RFCOMM link. A listener thread accepts incoming sockets, and outgoing
 * sockets are opened per remote address and written in 640-byte blocks. Incoming sockets are only
 * read to detect their end, which raises BTConnectionLost. BtSocketServer.WriteJsonObject holds a
 * semaphore around connecting and sending a header and its body, so that packets from different
 * callers stay whole. Start must run before anything is accepted, and Stop closes every socket.
 * The two socket lists each hold at most one socket per address under their own lock, and events
 * go to the handlers passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using EvleNia.android;

namespace EvleNia.android
{
    public partial class NearBy : INearBy
    {
        public partial class BtSocketServer : Java.Lang.Object, IDisposable
        {
            /// <summary>
            /// Sends one packet to address: it connects or reuses the socket, then writes the
            /// header, then the body. It returns the first result that is not Success, or Success
            /// when all bytes were written.
            /// </summary>
            public async Task<BTCONNECTION.RESULT> WriteJsonObject(string address, PT packetType, byte[]? json)
            {
                // Starts as General, so an empty address returns General without taking the
                // semaphore.
                BTCONNECTION.RESULT result = BTCONNECTION.RESULT.General;
                if (!String.IsNullOrEmpty(address))
                {
                    try
                    {
                        // The semaphore is held from connect to the last block, so that a header
                        // and its body cannot interleave with another caller's. If the wait fails,
                        // the method returns before anything is released.
                        await semaphore.WaitAsync(); // wait and lock
                    }
                    catch
                    {
                        return BTCONNECTION.RESULT.General;
                    }

                    // Length is the body size, or 0 for null json, in which case only the header
                    // is sent.
                    BTPACKET packet = new BTPACKET() { Address = address, Type = packetType, Length = (json != null ? json.Length : 0) };

                    try
                    {
                        var header = packet.Header;

                        // Connect reuses a connected socket for the address or opens a new one
                        // within its timeout.
                        result = await Connect(address);
                        if (result == BTCONNECTION.RESULT.Success)
                        {
                            result = await Write(header, 0, header.Length);

                            if (result == BTCONNECTION.RESULT.Success && packet.Length > 0)
                            {
                                var length = packet.Length;
                                var pos = 0;
                                while (length > 0)
                                {
                                    // The body goes out in blocks of at most 640 bytes. For a
                                    // 1500-byte body, the blocks are 640 at pos 0, 640 at pos 640
                                    // and 220 at pos 1280.
                                    var blockSize = length > 640 ? 640 : length;

                                    result = await Write(json, pos, blockSize);

                                    if (result == BTCONNECTION.RESULT.Success)
                                    {
                                        length -= blockSize;
                                        // A failed block ends the loop with that result, and
                                        // blocks already sent stay sent.
                                        pos += blockSize;
                                    }
                                    else
                                        break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    { }
                    finally
                    {
                        packet = null;

                        // Releasing in finally frees the semaphore even when an exception is
                        // swallowed, in which case the method returns whatever result last held.
                        semaphore.Release(); // release lock
                    }
                }

                return result;
            }
        }

            public partial class BtStreamServer : Java.Lang.Object, IDisposable
            {
            /// <summary>
            /// Used both to listen for incoming sockets and to look up remote devices for outgoing
            /// ones.
            /// </summary>
            BluetoothAdapter Adapter;

            Thread ServerThread;
            /// <summary>
            /// Both handlers are invoked with ?. so that, once Dispose clears them, events are
            /// silently dropped.
            /// </summary>
            EventHandler<ServerEventArgs> OnServerEventRedirect;
            EventHandler<StreamEventArgs> OnStreamEventRedirect;

            /// <summary>
            /// Guards Start and Stop against repeats, while KeepAlive steers the accept loop and
            /// the failure events.
            /// </summary>
            bool IsStarted = false;

            /// <summary>
            /// The same service UUID is used for the listener and for outgoing sockets, so two
            /// devices running this code find each other's service record.
            /// </summary>
            Java.Util.UUID BTCID = Java.Util.UUID.FromString(Xing.BTCID);

            /// <summary>
            /// Holds the socket of the latest CreateSocket call.
            /// </summary>
            BluetoothSocket CurrentSocket;
            /// <summary>
            /// Reset to zero whenever a connect succeeds or reuses a connected socket.
            /// </summary>
            int CurrentSocketFailNotificationCount = 0;

            object oIncommingSockets = new Object();
            /// <summary>
            /// Keyed by remote address, with at most one socket per address, and only touched under
            /// oIncommingSockets.
            /// </summary>
            List<BluetoothSocket> IncommingSockets = new List<BluetoothSocket>();

            object oOutgoingSockets = new Object();
            /// <summary>
            /// Same rule as the incoming list, under oOutgoingSockets.
            /// </summary>
            List<BluetoothSocket> OutgoingSockets = new List<BluetoothSocket>();

            /// <summary>
            /// CurrentUserID and CurrentAddress are copied into the BTConnectionLost and ConnectTo
            /// events, whatever socket the event concerns.
            /// </summary>
            string CurrentUserID { get; set; } = Texts.DefaultId();
            string CurrentAddress { get; set; } = Texts.DefaultId();

            /// <summary>
            /// Set by the server thread and closed by Stop, which makes a blocked Accept throw.
            /// </summary>
            private BluetoothServerSocket ServerSocket { get; set; }
            private bool KeepAlive { get; set; }

            /// <summary>
            /// Only stores its arguments, and nothing listens until Start is called.
            /// </summary>
            public BtStreamServer(BluetoothAdapter adapter, EventHandler<ServerEventArgs> onServerEventRedirect, EventHandler<StreamEventArgs> onStreamEventRedirect)
            {
                Adapter = adapter;
                OnServerEventRedirect = onServerEventRedirect;
                OnStreamEventRedirect = onStreamEventRedirect;
            }
            /// <summary>
            /// Only detaches the handlers, so sockets and the server thread are left to Stop.
            /// </summary>
            public void Dispose()
            {
                OnServerEventRedirect = null;
                OnStreamEventRedirect = null;
            }

            /// <summary>
            /// If a socket from the same remote address is already listed, the new one is not
            /// added. Exceptions, such as a failure to read RemoteDevice, are swallowed.
            /// </summary>
            private void AddIncomingSocket(BluetoothSocket socket)
            {
                lock (oIncommingSockets)
                {
                    try
                    {
                        var current = IncommingSockets.FirstOrDefault(m => m.RemoteDevice.Address == socket.RemoteDevice.Address);
                        if (current == null)
                        {
                            IncommingSockets.Add(socket); // add socket to array
                        }
                    }
                    catch
                    { }
                }
            }

            /// <summary>
            /// Same duplicate rule as AddIncomingSocket, applied to outgoing sockets.
            /// </summary>
            private void AddOutgoingSocket(BluetoothSocket socket)
            {
                lock (oOutgoingSockets)
                {
                    try
                    {
                        var current = OutgoingSockets.FirstOrDefault(m => m.RemoteDevice.Address == socket.RemoteDevice.Address);
                        if (current == null)
                        {
                            OutgoingSockets.Add(socket);
                        }
                    }
                    catch
                    { }
                }
            }
            /// <summary>
            /// Returns null when no socket for the address is listed or the lookup throws.
            /// </summary>
            private BluetoothSocket GetOutgoingSocket(string address)
            {
                lock (oOutgoingSockets)
                {
                    try
                    {
                        return OutgoingSockets.FirstOrDefault(m => m.RemoteDevice.Address == address);
                    }
                    catch
                    {
                        return null;
                    }
                }
            }
            /// <summary>
            /// A null or empty address closes and clears every outgoing socket. Otherwise only the
            /// first match is closed and removed.
            /// </summary>
            private void RemoveOutgoingSocket(string address = null)
            {
                lock (oOutgoingSockets)
                {
                    try
                    {
                        if (String.IsNullOrEmpty(address))
                        {
                            foreach (var socket in OutgoingSockets)
                            {
                                NearBy.CloseBT(Texts.OutgoingSocketTag(), socket);
                            }

                            OutgoingSockets.Clear();
                        }
                        else
                        {
                            var socket = OutgoingSockets.FirstOrDefault(m => m.RemoteDevice.Address == address);
                            if (socket != null)
                            {
                                NearBy.CloseBT(Texts.OutgoingSocketTag(), socket);

                                OutgoingSockets.Remove(socket);
                            }
                        }
                    }
                    catch (Exception ex)
                    { }
                }
            }
            
            /// <summary>
            /// Returns true only when the server thread was started, and false when the server is
            /// already started or the thread could not start.
            /// </summary>
            public bool Start()
            {
                if (!IsStarted)
                {
                    // Set before the thread is created, so a second call returns false at once.
                    IsStarted = true;

                    KeepAlive = true;

                    try
                    {
                        ServerThread = new Thread(ServerThreadProc);
                        ServerThread.Name = Texts.ServerThreadName();
                        ServerThread.Start();

                        IsStarted = true;

                        return true;
                    }
                    catch (Exception ex)
                    {
                        // A start failure is reported as BTServerStarted with Value false, and a
                        // later Start may try again. Success sends no event from here.
                        IsStarted = false;
                        // KeepAlive is true here unless Stop ran concurrently, which suppresses
                        // the failure event.
                        if (KeepAlive)
                        {
                            OnServerEventRedirect?.Invoke(this, new ServerEventArgs()
                            {
                                EventSource = ServerEventSource.DeviceServer,
                                EventType = ServerEventTypes.BTServerStarted,
                                Value = false
                            });
                        }
                    }
                }

                return false;
            }
            /// <summary>
            /// KeepAlive is cleared before the server socket is closed, so the Accept exception
            /// this causes ends the loop without a failure event.
            /// </summary>
            public void Stop()
            {
                if (IsStarted)
                {
                    IsStarted = false;

                    KeepAlive = false;

                    try
                    {
                        // A null address closes every incoming socket, and each client thread then
                        // sees its read end.
                        this.RemoveIncomingConnection(null);
                        RemoveOutgoingSocket();

                        // Closing the server socket is what unblocks Accept and ends
                        // ServerThreadProc.
                        NearBy.CloseBTSocket(ServerSocket);
                    }
                    catch (Exception ex)
                    { }
                }
            }

            /// <summary>
            /// Only records the IDs copied into later events, and no socket is opened or closed.
            /// </summary>
            public void StartListening(string userid, string address)
            {
                this.CurrentUserID = userid;
                this.CurrentAddress = address;
            }
            /// <summary>
            /// The IDs are reset before the incoming sockets close, so BTConnectionLost events
            /// raised as those sockets close carry the default IDs.
            /// </summary>
            public void StopListening()
            {
                this.CurrentUserID = Texts.DefaultId();
                this.CurrentAddress = Texts.DefaultId();

                this.RemoveIncomingConnection(null);
            }
            /// <summary>
            /// Each accepted socket gets its own thread, so a slow client cannot hold up Accept.
            /// Accept fails for good once the server socket is closed or the adapter is off: that
            /// ends the loop, reported as BTServerStarted false unless Stop closed the socket.
            /// </summary>
            private void ServerThreadProc()
            {
                try
                {
                    // Uses an insecure RFCOMM listener, so peers must connect to the same BTCID
                    // with an insecure socket. A failure here ends the thread silently, without an
                    // event.
                    ServerSocket = Adapter.ListenUsingInsecureRfcommWithServiceRecord(Texts.ServiceName(), BTCID);

                    while (KeepAlive)
                    {
                        try
                        {
                            // Blocks until a peer connects or the server socket is closed.
                            BluetoothSocket socket = ServerSocket.Accept();
                            if (socket != null)
                            {
                                Thread clientThread = new Thread(ProcessIncomingClient);
                                clientThread.Name = Texts.ClientThreadPrefix() + socket.RemoteDevice.Address;

                                // The socket is passed as the thread argument and cast back in
                                // ProcessIncomingClient.
                                clientThread.Start(socket);
                            }
                        }
                        catch(Exception ex)
                        {
                            if (KeepAlive)
                                OnServerEventRedirect?.Invoke(this, new ServerEventArgs() { EventSource = ServerEventSource.DeviceServer, EventType = ServerEventTypes.BTServerStarted, Value = false });
                            // The loop ends on the first Accept failure, and only a new Start
                            // creates another listener.
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {                    
                }
                finally
                {
                }
            }

            /// <summary>
            /// Runs on its own thread per accepted socket. As async void, it catches everything
            /// itself so that no exception escapes to the runtime.
            /// </summary>
            private async void ProcessIncomingClient(Object client)
            {
                BluetoothSocket Client = null;

                try
                {
                    Client = (BluetoothSocket)client;

                    // The socket is read even if it was not listed because another socket from the
                    // same address was already there.
                    AddIncomingSocket(Client);

                    // block until cancelled or connection lost
                    string bridgeAddress = null;
                    string roomId = null;
                    DateTime lastFileTimeStamp = DateTime.Now;
                    CancellationTokenSource cancellation_tk = new CancellationTokenSource();
                    // Cancelling the token closes the socket, which ends the pending read.
                    CancellationTokenRegistration keepAlive_registration = cancellation_tk.Token.Register(() => NearBy.CloseBT(Texts.CancelledSocketTag(), Client));
                    byte[] keepAlive = new byte[1];
                    // A one-byte read, whose byte is dropped, waits until the stream ends or fails;
                    // either ends the loop, and BTConnectionLost is raised.
                    while (cancellation_tk.IsCancellationRequested == false && await Client.InputStream.ReadAsync(keepAlive, 0, 1).ContinueWith(read => read.Exception == null ? read.Result : 0).ConfigureAwait(false) > 0)
                    {
                    }
                    // After the loop, BTConnectionLost is raised with CurrentUserID and
                    // CurrentAddress rather than the client's address.
                    cancellation_tk = null;

                    // notify server that the connection is lost
                    OnServerEventRedirect?.Invoke(this, new ServerEventArgs()
                    {
                        EventSource = ServerEventSource.DeviceServer,
                        EventType = ServerEventTypes.BTConnectionLost,
                        UserID = this.CurrentUserID,
                        BTID = this.CurrentAddress,
                        Value = false
                    });
                }
                catch (Exception e)
                {
                    // Returning here still runs the finally block, so the socket is removed on
                    // error too.
                    return;
                }
                finally
                {
                    // Removal is by address, closing the listed socket for that remote device.
                    if (Client != null)
                        RemoveIncomingConnection(Client.RemoteDevice.Address);
                }
            }

            /// <summary>
            /// A null or empty address closes and clears every incoming socket. Otherwise the first
            /// socket with that address is closed and removed.
            /// </summary>
            void RemoveIncomingConnection(string address)
            {
                lock (oIncommingSockets)
                {
                    try
                    {
                        if (String.IsNullOrEmpty(address))
                        {
                            foreach(var socket in IncommingSockets)
                            {
                                NearBy.CloseBT(Texts.IncomingSocketTag(), socket);
                            }

                            IncommingSockets.Clear();
                        }
                        else
                        {
                            var socket = IncommingSockets.FirstOrDefault(m => m.RemoteDevice.Address == address);
                            if (socket != null)
                            {
                                NearBy.CloseBT(Texts.IncomingSocketTag(), socket);

                                IncommingSockets.Remove(socket);
                            }
                        }
                    }
                    catch (Exception ex)
                    { }
                }
            }
            /// <summary>
            /// Wraps received bytes as a SocketPacket event with Status true, passing address and
            /// length through unchanged.
            /// </summary>
            void RaiseStreamEvent(string address, byte[] packet, int length)
            {
                OnStreamEventRedirect?.Invoke(this, new StreamEventArgs()
                {
                    Address = address,
                    TypeOfEvent = StreamEventTypes.SocketPacket,
                    Packet = packet,
                    Length = length,
                    Status = true
                });
            }

            /// <summary>
            /// Gives CreateSocket a budget of 10000 in its 5 ms step units. Any result other than
            /// Success raises ConnectTo with Value false and the current IDs rather than btid.
            /// </summary>
            public async Task<BTCONNECTION.RESULT> Connect(string btid)
            {
                BTCONNECTION.RESULT result = await CreateSocket(btid, 10000);

                if (result != BTCONNECTION.RESULT.Success)
                {
                    OnServerEventRedirect?.Invoke(this, new ServerEventArgs()
                    {
                        EventSource = ServerEventSource.DeviceServer,
                        EventType = ServerEventTypes.ConnectTo,
                        UserID = this.CurrentUserID,
                        BTID = this.CurrentAddress,
                        Value = false
                    });
                }

                return result;
            }
            /// <summary>
            /// Closes and drops the outgoing socket for the address, and the next Connect to it
            /// creates a fresh one.
            /// </summary>
            public void Disconnect(string address)
            {
                try
                {
                    RemoveOutgoingSocket(address);
                }
                catch
                {
                }
            }

            /// <summary>
            /// Writes to the outgoing socket of address, in the same 640-byte blocks as
            /// WriteJsonObject but with no lock, so concurrent calls can interleave. bytes must not
            /// be null.
            /// </summary>
            public async Task WriteStream(string address, byte[] bytes)
            {
                // A null bytes throws here, before any socket is looked up.
                int length = bytes.Length;
                int pos = 0;
                // Looked up once, so a reconnect during the loop is not picked up.
                var socket = GetOutgoingSocket(address);

                while (length > 0)
                {
                    // For 1000 bytes, this writes 640 at pos 0, then 360 at pos 640.
                    int blockSize = length > 640 ? 640 : length;

                    BTCONNECTION.RESULT result = await Write(socket, bytes, pos, blockSize);

                    if (result == BTCONNECTION.RESULT.Success)
                    {
                        length -= blockSize;
                        pos += blockSize;
                    }
                    else
                        break;
                }
            }

            /// <summary>
            /// A small state machine: Connect reuses or creates a socket, Connecting polls
            /// IsConnected, and Done or Error ends the loop. Timeout is counted in 5 ms steps.
            /// </summary>
            private async Task<BTCONNECTION.RESULT> CreateSocket(string address, double timeout)
            {
                BTCONNECTION.RESULT result = BTCONNECTION.RESULT.General;

                BTCONNECTION.STATE state = BTCONNECTION.STATE.Connect;

                try
                {
                    bool again = true;
                    // Counts delay steps, not wall time, so each await Task.Delay(5) adds 5
                    // however long it really took.
                    int ms = 0;

                    while (again)
                    {
                        switch (state)
                        {
                            case BTCONNECTION.STATE.Connect:
                                // socket object already exists ?
                                CurrentSocket = GetOutgoingSocket(address);
                                // A listed socket that is still connected is reused at once,
                                // without entering the loop's timing.
                                if (CurrentSocket != null && CurrentSocket.IsConnected)
                                {
                                    CurrentSocketFailNotificationCount = 0;
                                    return BTCONNECTION.RESULT.Success;
                                }

                                // create connection
                                // A socket left from a failed connect is closed and dropped, so the
                                // new one is kept in its place.
                                if (CurrentSocket != null) RemoveOutgoingSocket(address);
                                // Error is the default, so a null device ends the loop with
                                // General.
                                state = BTCONNECTION.STATE.Error;
                                BluetoothDevice Device = Adapter.GetRemoteDevice(address);
                                if (Device != null)
                                {
                                    CurrentSocket = Device.CreateInsecureRfcommSocketToServiceRecord(BTCID);

                                    // The new socket is registered before connecting. If the
                                    // connect throws, it stays in the list until the next connect
                                    // to the address, a broken-pipe error or a Disconnect removes it.
                                    AddOutgoingSocket(CurrentSocket);

                                    if (CurrentSocket != null)
                                    {
                                        if (CurrentSocket.IsConnected)
                                        {
                                            state = BTCONNECTION.STATE.Done;
                                        }
                                        else
                                        {
                                            ms = 0;
                                            // If ConnectAsync throws, the catch blocks below
                                            // decide the result, and the socket stays listed.
                                            await CurrentSocket.ConnectAsync();
                                            state = BTCONNECTION.STATE.Connecting;
                                        }
                                    }
                                }
                                break;

                            case BTCONNECTION.STATE.Connecting:
                                // The socket is polled once per step until it reports connected or
                                // the budget runs out.
                                if (CurrentSocket.IsConnected)
                                {
                                    CurrentSocketFailNotificationCount = 0;
                                    state = BTCONNECTION.STATE.Done;
                                }
                                break;
                        }

                        if (state == BTCONNECTION.STATE.Done || state == BTCONNECTION.STATE.Error)
                        {
                            // Done maps to Success, and Error maps to General.
                            result = state == BTCONNECTION.STATE.Done ? BTCONNECTION.RESULT.Success : BTCONNECTION.RESULT.General;
                            again = false;
                        }
                        else
                        {
                            ms += 5;
                            // With timeout 10000, Timeout is returned after 2000 steps, because ms
                            // reaches 10000 on the 2000th increment. The real time is longer than
                            // 10 seconds since each delay lasts at least 5 ms.
                            if (ms >= timeout)
                            {
                                result = BTCONNECTION.RESULT.Timeout;
                                again = false;
                            }
                            else
                            {
                                await Task.Delay(5);
                            }
                        }
                    }
                }
                catch (IOException ex)
                {
                    // The exception message is lowercased and searched for the broken-pipe marker.
                    // A match drops the outgoing socket, so the next call builds a new one.
                    if (ex.Message.ToLower().IndexOf(Texts.BrokenPipeMarker()) >= 0)
                    {
                        this.RemoveOutgoingSocket(address);
                        result = BTCONNECTION.RESULT.BrokenPipe;
                    }
                    else
                        result = BTCONNECTION.RESULT.General;
                }
                catch (Exception ex)
                {
                    // Non-IO exceptions get the same broken-pipe check, and everything else maps
                    // to General.
                    if (ex.Message.ToLower().IndexOf(Texts.BrokenPipeMarker()) >= 0)
                    {
                        this.RemoveOutgoingSocket(address);
                        result = BTCONNECTION.RESULT.BrokenPipe;
                    }
                    else
                        result = BTCONNECTION.RESULT.General;
                }

                return result;
            }

            public void SetVolume(float vol)
            {
            }
            public void SetMute(bool isMute)
            {
            }

            /// <summary>
            /// False when CurrentAddress is empty or the socket is null. Otherwise the socket's
            /// remote address is compared exactly with CurrentAddress.
            /// </summary>
            private bool SocketAddressEquals(BluetoothSocket socket)
            {
                return !String.IsNullOrEmpty(CurrentAddress) && (socket != null && CurrentAddress == socket.RemoteDevice.Address);
            }
        }
    }
}
