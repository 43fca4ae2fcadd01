/*
 * Manages outgoing Bluetooth links kept in the Connections list, and reads packets that arrive on
 * a client socket. Connect gets or creates the entry for an address under cnxLock and stores it in
 * CurrentConnection. Unless that entry's socket is already connected, Connect then runs the
 * Communicating state machine. Write sends through CurrentConnection.Socket, so it depends on an
 * earlier Connect. WriteClient runs one read loop per client socket: it parses a fixed header,
 * gathers the body and passes each packet on through OnSocketEventRedirect. Errors whose message
 * contains a fixed marker string close the stored socket and yield BrokenPipe, and
 * WriteBTSocketAsync answers that with one retry.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Bluetooth;
using Java.Util;
using Xamarin.Essentials;
using System.Threading.Tasks;
using System.Threading;
using Android.Hardware;
using Android.Locations;
using Java.Interop;
using static Xamarin.Forms.Xml.ClientDB;
using static Xamarin.Forms.Xml.DataPackage;
using Android.Net.Wifi;
using Android.Runtime;

namespace EvleNia.android
{
    public partial class NearBy : INearBy
    {
        public partial class BtSocketServer : Java.Lang.Object
        {
            /// <summary>
            /// Gets or creates the entry under cnxLock, so two callers asking for the same btid
            /// share one BTCONNECTION and no duplicate is added. A new entry has only BTID set, so
            /// its Socket stays null until Communicating fills it.
            /// </summary>
            private BTCONNECTION CheckCreateConnection(string btid)
            {
                lock (cnxLock)
                {
                    BTCONNECTION match = (from o in Connections where o.BTID == btid select o).FirstOrDefault();
                    if (match == null)
                    {
                        match = new BTCONNECTION() { BTID = btid };
                        Connections.Add(match);
                    }

                    return match;
                }
            }
            /// <summary>
            /// Stores the given socket on the entry for btid. An unknown btid is ignored and
            /// nothing is added.
            /// </summary>
            private void BTSocketDisconnect(string btid, BluetoothSocket socket)
            {
                lock (cnxLock)
                {
                    BTCONNECTION match = (from o in Connections where o.BTID == btid select o).FirstOrDefault();
                    if (match != null)
                    {
                        match.Socket = socket;
                    }
                }
            }
            /// <summary>
            /// Closes the matching entry's socket through NearBy.CloseBT but leaves the entry in
            /// Connections. A later Connect for the same btid reuses the entry and decides from its
            /// socket's IsConnected whether to reconnect.
            /// </summary>
            public void RemoveConnection(string btid)
            {
                lock (cnxLock)
                {
                    BTCONNECTION match = (from o in Connections where o.BTID == btid select o).FirstOrDefault();
                    if (match != null)
                    {
                        NearBy.CloseBT(nameof(RemoveConnection), match.Socket);
                    }
                }
            }
            public void ClearConnection()
            {
                lock (cnxLock)
                {
                    if (Connections.Count > 0)
                    {
                        // Each close runs in its own try, so one failing close does not stop the
                        // rest. Sockets that are not connected are not closed, only dropped when
                        // the list is cleared.
                        foreach (BTCONNECTION bc in Connections)
                        {
                            try
                            {
                                if (bc.Socket != null)
                                {
                                    if (bc.Socket.IsConnected)
                                    {
                                        NearBy.CloseBT(nameof(ClearConnection), bc.Socket);
                                    }
                                }
                            }
                            catch { }
                        }
                        Connections.Clear();
                    }
                }
            }
            private CancellationToken ConnectTimeoutToken =>
                new CancellationTokenSource(TimeSpan.FromMilliseconds(5000)).Token;


            public async Task<BTCONNECTION.RESULT> Connect(string btid)
            {
                BTCONNECTION.RESULT RetValue = BTCONNECTION.RESULT.General;
                try
                {
                    // Communicating and Write both act on CurrentConnection, so it has to be set
                    // here before either of them runs.
                    CurrentConnection = CheckCreateConnection(btid);
                    if (CurrentConnection.Socket != null && CurrentConnection.Socket.IsConnected)
                    {
                        RetValue = BTCONNECTION.RESULT.Success;
                    }
                    else
                    {
                        // Setting Connect is what makes the first pass of Communicating open a
                        // socket. Any other state would leave it polling until the 5000 ms
                        // timeout.
                        CurrentConnection.State = BTCONNECTION.STATE.Connect;
                        RetValue = await Communicating(5000);
                    }
                    // BtConnected is raised on both Success paths, including reuse of a socket
                    // that was already connected.
                    if (RetValue == BTCONNECTION.RESULT.Success)
                        OnServerEventRedirect?.Invoke(this, new ServerEventArgs() { EventSource = ServerEventSource.BtServer, EventType = ServerEventTypes.BtConnected, BTID = btid });
                }
                catch (Exception)
                {
                }
                return RetValue;
            }
            /// <summary>
            /// The loop passes every 5 ms. elapsed counts passes times 5 rather than wall time, so
            /// time spent awaiting ConnectAsync is not counted against the timeout.
            /// </summary>
            private async Task<BTCONNECTION.RESULT> Communicating(double timeout)
            {
                BTCONNECTION.RESULT RetValue = BTCONNECTION.RESULT.General;
                try
                {
                    double elapsed = 0;
                    while (true)
                    {
                        switch (CurrentConnection.State)
                        {
                            case BTCONNECTION.STATE.Connect:
                                // Error is set first, so any branch below that sets no other state
                                // ends the loop on this pass with General, for example when
                                // GetRemoteDevice returns null.
                                CurrentConnection.State = BTCONNECTION.STATE.Error;
                                BluetoothDevice device = Adapter.GetRemoteDevice(CurrentConnection.BTID);
                                if (device != null)
                                {
                                    CurrentConnection.Socket = ConnectSocket(device);
                                    if (CurrentConnection.Socket != null)
                                    {
                                        if (CurrentConnection.Socket.IsConnected)
                                        {
                                            CurrentConnection.State = BTCONNECTION.STATE.Done;
                                        }
                                        else
                                        {
                                            // Restarts the pass counter, so the timeout covers
                                            // only the polling that follows this attempt.
                                            elapsed = 0;
                                            try
                                            {
                                                await CurrentConnection.Socket.ConnectAsync();
                                                if (CurrentConnection.Socket != null && CurrentConnection.Socket.IsConnected)
                                                    CurrentConnection.State = BTCONNECTION.STATE.Done;
                                                else
                                                    CurrentConnection.State = BTCONNECTION.STATE.Connecting;
                                            }
                                            catch (Exception)
                                            {
                                                // A ConnectAsync that throws closes the stored
                                                // socket, and the loop ends on this same pass with
                                                // General.
                                                RemoveConnection(CurrentConnection.BTID);
                                                CurrentConnection.State = BTCONNECTION.STATE.Error;
                                            }
                                        }
                                    }
                                    else
                                        CurrentConnection.State = BTCONNECTION.STATE.Error;
                                }
                                break;
                            case BTCONNECTION.STATE.Connecting:
                                // This is the only place that sets IsConnected on the entry. A
                                // Done reached directly in the Connect case leaves that flag
                                // unchanged.
                                if (CurrentConnection.Socket.IsConnected)
                                {
                                    CurrentConnection.IsConnected = true;
                                    CurrentConnection.State = BTCONNECTION.STATE.Done;
                                }
                                break;
                            // Idle and any other state change nothing, so the loop just repeats
                            // until the timeout returns Timeout.
                            case BTCONNECTION.STATE.Idle:
                                break;
                            default:
                                break;
                        }

                        // Done maps to Success and Error maps to General. Both end the loop before
                        // the counter moves.
                        if (CurrentConnection.State == BTCONNECTION.STATE.Done || CurrentConnection.State == BTCONNECTION.STATE.Error)
                        {
                            RetValue = (CurrentConnection.State == BTCONNECTION.STATE.Done) ? BTCONNECTION.RESULT.Success : BTCONNECTION.RESULT.General;
                            break;
                        }
                        elapsed += 5;
                        // With a timeout of 5000, elapsed reaches 5000 after 1000 passes without
                        // Done or Error, and the result is Timeout.
                        if (elapsed >= timeout)
                        {
                            RetValue = BTCONNECTION.RESULT.Timeout;
                            break;
                        }
                        await Task.Delay(5);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception that escapes the loop closes the current socket. Only a
                    // lowered message containing the marker string gives BrokenPipe; every other
                    // message gives General.
                    if (ex.Message.ToLower().IndexOf(GC.dx.T("sufh r`qe@bi`rdo")) >= 0)
                    {
                        RemoveConnection(CurrentConnection.BTID);
                        RetValue = BTCONNECTION.RESULT.BrokenPipe;
                    }
                    else
                    {
                        RemoveConnection(CurrentConnection.BTID);
                        RetValue = BTCONNECTION.RESULT.General;
                    }
                }


                return RetValue;
            }
            /// <summary>
            /// Callers cannot await this async void method or see its exceptions, so everything is
            /// caught inside. The outer finally closes and disposes the socket on every exit.
            /// </summary>
            public async void WriteClient(object client)
            {
                BluetoothSocket Client = (BluetoothSocket)client;
                try
                {
                    string userid = GC.dx.T(""); string btid = GC.dx.T("");
                    if (Client != null)
                    {
                        try
                        {
                            // userid starts as the remote device name and btid as its address.
                            // Both are sent with the events below.
                            userid = Client.RemoteDevice.Name;
                            btid = Client.RemoteDevice.Address;
                            if (string.IsNullOrEmpty(userid) != true)
                            {
                                string uid = GC.dx.T("");
                                // When the name contains the marker, the name is decoded from
                                // Base64 with a suffix appended. The first 16 decoded bytes are
                                // skipped and the rest is read as UTF-8: 40 decoded bytes give
                                // text from bytes 16 to 39.
                                int index = userid.IndexOf(GC.dx.T("\x417bhnd"));
                                if (index >= 0)
                                {
                                    byte[] utf8EncodedBytes = null;
                                    try
                                    {
                                        utf8EncodedBytes = System.Convert.FromBase64String(userid + GC.dx.T("%3"));
                                        uid = System.Text.Encoding.UTF8.GetString(utf8EncodedBytes, 16, utf8EncodedBytes.Length - 16);
                                        // Decoded text that is not yet a valid user ID, but whose
                                        // length passes Xing.IsValidNameLength, is decoded once
                                        // more through Xing.UserIDFromBase64.
                                        if (IsValidUserID(uid) != true && Xing.IsValidNameLength(uid) == true)
                                            uid = Xing.UserIDFromBase64(uid);
                                    }
                                    catch
                                    {
                                        // A name neither path decodes keeps its own name.
                                        try
                                        {
                                            // Fallback when the first decode throws: decodes only
                                            // the part of the name starting 9 characters past the
                                            // match, and keeps the text from a second marker
                                            // onward.
                                            utf8EncodedBytes = System.Convert.FromBase64String(userid.Substring(index + 9) + GC.dx.T("%3"));
                                            string data = System.Text.Encoding.UTF8.GetString(utf8EncodedBytes, 0, utf8EncodedBytes.Length);
                                            int pos = data.IndexOf(GC.dx.T("pi@!0./a"));
                                            if (pos >= 0) 
                                                uid = data.Substring(pos);
                                        }
                                        catch { }
                                    }
                                }
                                else if (Xing.IsValidNameLength(userid) == true && IsValidUserID(userid) != true)
                                    uid = Xing.UserIDFromBase64(userid);
                                // The derived uid replaces the device name only if IsValidUserID
                                // accepts it. Otherwise the events carry the raw name.
                                if (IsValidUserID(uid) == true)
                                    userid = uid;
                            }
                            // Raised once per client before any reading, with Value true. The
                            // inner finally raises BtDeviceWriting with Value false after every
                            // read attempt.
                            OnServerEventRedirect?.Invoke(this, new ServerEventArgs() { EventSource = ServerEventSource.BtServer, EventType = ServerEventTypes.BtDeviceWritingToMe, UserID = userid, BTID = btid, Value = true });

                        }
                        catch { }
                    }
                    // Create a time-out source.
                    using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(300)))
                    using (CancellationTokenRegistration ctsRegister = cts.Token.Register(() => NearBy.CloseBT(nameof(WriteClient) + " timeout", Client)))
                    {
                        while (true)
                        {
                            // These conditions are checked only between packets, so clearing
                            // KeepAlive takes effect after the current read returns.
                            if (KeepAlive != true) break;
                            if (Client == null) break;
                            if (Client.IsConnected != true) break;

                            BTPACKET btpacket = new BTPACKET();
                            byte[] header = new byte[BTPACKET.HEADER_LENGTH];
                            int buf_length = 0;
                            // Wait on the  read async code
                            cts.CancelAfter(TimeSpan.FromSeconds(300));
                            try
                            {
                                // cts was restarted to 300 s just before this read. If no header
                                // starts within that time, the registration closes the client and
                                // the read is cancelled.
                                buf_length = await Client.InputStream.ReadAsync(header, 0, BTPACKET.HEADER_LENGTH, cts.Token).ConfigureAwait(false);
                                // A stream may hand the header over in pieces: read on to its end.
                                while (buf_length > 0 && buf_length < BTPACKET.HEADER_LENGTH)
                                {
                                    var rest = await Client.InputStream.ReadAsync(header, buf_length, BTPACKET.HEADER_LENGTH - buf_length, cts.Token).ConfigureAwait(false);
                                    if (rest <= 0)
                                        throw new System.IO.EndOfStreamException();
                                    buf_length += rest;
                                }
                                OnServerEventRedirect?.Invoke(this, new ServerEventArgs() { EventSource = ServerEventSource.BtClient, EventType = ServerEventTypes.BtDataReceived, BTID = Client.RemoteDevice.Address });
                                // A first read of 0 bytes skips parsing without ending the loop.
                                // The next pass stops only if the socket reports that it is not
                                // connected.
                                if (buf_length == BTPACKET.HEADER_LENGTH)
                                {
                                    // Header layout as read: bytes 0–1 are the ID, stored as
                                    // decimal text; bytes 2–3 are the packet type; bytes 4–7 are
                                    // the body length as an Int32. All use BitConverter's native
                                    // byte order.
                                    btpacket.ID = BitConverter.ToUInt16(header, 0).ToString();
                                    btpacket.Address = Client.RemoteDevice.Address;
                                    btpacket.Type = (PT)BitConverter.ToUInt16(header, 2);
                                    btpacket.Length = BitConverter.ToInt32(header, 4);
                                    // A length of 0 or less skips the body read, but the packet
                                    // event is still raised with that length and no content.
                                    if (btpacket.Length > 0)
                                    {
                                        btpacket.Position = 0;
                                        using (var received = new System.IO.MemoryStream())
                                        {
                                            byte[] chunk = new byte[640];
                                            int size = 0;
                                            int rLen = 0;
                                            while (btpacket.Position < btpacket.Length)
                                            {
                                                // Each read asks for at most 640 bytes. For a
                                                // 1500-byte body, full reads request 640, 640 and
                                                // 220, and short reads only add passes. Each read
                                                // gets its own 500 ms token, so a stalled body ends
                                                // the loop through OperationCanceledException.
                                                size = Math.Min(btpacket.Length - btpacket.Position, chunk.Length);
                                                rLen = await Client.InputStream.ReadAsync(chunk, 0, size, new CancellationTokenSource(500).Token).ConfigureAwait(false);
                                                if (rLen <= 0)
                                                    throw new System.IO.EndOfStreamException();
                                                received.Write(chunk, 0, rLen);
                                                btpacket.Position = btpacket.Position + rLen;
                                            }
                                            btpacket.Content = received.ToArray();
                                        }
                                    }
                                    if (btpacket != null)
                                        OnSocketEventRedirect?.Invoke(this, new SocketEventArgs() { SenderIP = btpacket.Address, SenderPort = -1, TypeOfEvent = btpacket.Type, PacketLength = btpacket.Length, PacketObject = btpacket.Content });

                                }
                            }
                            catch (TimeoutException)
                            {
                                // Any timeout, cancellation or other failure ends the read loop,
                                // and the outer finally then closes the socket.
                                break;
                            }
                            catch (OperationCanceledException)
                            {
                                break;
                            }
                            catch (Exception)
                            {
                                break;
                            }
                            finally
                            {
                                // Runs after every packet pass, whether the pass succeeded or
                                // failed.
                                btpacket = null; header = null;
                                OnServerEventRedirect?.Invoke(this, new ServerEventArgs() { EventSource = ServerEventSource.BtServer, EventType = ServerEventTypes.BtDeviceWriting, UserID = userid, BTID = btid, Value = false });
                            }
                        }
                    }
                    userid = null; btid = null;
                }
                catch (Exception)
                {
                }
                finally
                {
                    NearBy.CloseBT(nameof(WriteClient), Client);
                    if (Client != null) Client.Dispose();
                    Client = null;
                }
            }
            /// <summary>
            /// Writes and then flushes through CurrentConnection.Socket, so a successful Connect
            /// must come first. Each step gets a fresh 500 ms token from PacketTimeoutToken.
            /// </summary>
            public async Task<BTCONNECTION.RESULT> Write(byte[] data, int index, int length)
            {
                BTCONNECTION.RESULT RetValue = BTCONNECTION.RESULT.Success;
                try
                {
                    await CurrentConnection.Socket.OutputStream.WriteAsync(data, index, length, PacketTimeoutToken);
                    await CurrentConnection.Socket.OutputStream.FlushAsync(PacketTimeoutToken);
                }
                catch (Exception ex)
                {
                    if (ex.Message.ToLower().IndexOf(GC.dx.T("sufh r`qe@bi`rdo")) >= 0)
                    {
                        // Closing the socket here makes the next Connect for this btid see a
                        // socket that is not connected and open a new one.
                        RemoveConnection(CurrentConnection.BTID);
                        RetValue = BTCONNECTION.RESULT.BrokenPipe;
                    }
                    else
                        RetValue = BTCONNECTION.RESULT.General;
                }
                return RetValue;
            }
            public async Task<bool> WriteBTSocketAsync(string address, PT packetType, byte[] json = null)
            {
                // Retries only after BrokenPipe, because that result closed the socket and the
                // second WriteJsonObject reconnects through Connect. Any other failure returns
                // false at once.
                BTCONNECTION.RESULT res = await WriteJsonObject(address, packetType, json);
                if (res == BTCONNECTION.RESULT.BrokenPipe)
                    res = await WriteJsonObject(address, packetType, json);
                return res == BTCONNECTION.RESULT.Success;
            }

            /// <summary>
            /// Each read of this property builds a new source, so its 500 ms timer starts at that
            /// moment.
            /// </summary>
            private CancellationToken PacketTimeoutToken => new CancellationTokenSource(TimeSpan.FromMilliseconds(500)).Token;


            #region Server case

            // Start device discovery with the BluetoothAdapter

            public bool IsScanning => (Adapter != null && Adapter.IsDiscovering);
            public void StartScanning()
            {
                // The IsScanning guard keeps repeated calls from restarting discovery that is
                // already running.
                if (IsScanning) return;

                if (Adapter != null)
                    Adapter.StartDiscovery();
            }
            public void StopScanning()
            {
                // Discovery is cancelled only while it is running, so a call while idle does
                // nothing.
                if (!IsScanning) return;

                if (Adapter != null)
                    Adapter.CancelDiscovery();
            }

            #endregion
        }
    }
}
