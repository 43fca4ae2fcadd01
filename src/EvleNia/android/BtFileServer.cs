/*
 * Accepts Bluetooth RFCOMM connections on a background thread and streams a media file to the one
 * remote device the caller has named. Start launches ServerThreadProc, which accepts sockets and
 * gives each one from ListenToAddress its own ProcessIncomingClient worker; any other socket is
 * closed. StartListening and StopListening set the expected address, the IsListening gate and the
 * SYNC_FILE_PARAMETER that sizes buffers and holds the request markers. On each connection, a
 * MediaContent request opens a document descriptor and gets a reply, and a MediaStream request
 * opens the file, which is then sent in packets. A final SyncFileExit packet goes out before the
 * socket is closed. KeepAlive is shared by all threads, and Stop clears it to end the accept loop
 * and each worker's outer loop.
 */
using Android.App;
using Android.Bluetooth;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Java.Util;
using Android.Content;
using System;
using System.Threading;
using Java.Net;
using System.Threading.Tasks;
using Java;
using Android.Provider;
using System.Runtime.ExceptionServices;
using Android.Content.Res;
using Android.Graphics;
using Android.Database;

namespace EvleNia.android
{
    public partial class NearBy
    {
        /// <summary>
        /// Download file from server.
        /// </summary>
        public partial class BtFileServer
           : Java.Lang.Object
        {
            #region Fields
            /// <summary>
            /// Service UUID for the RFCOMM listener in ServerThreadProc, so a client must connect
            /// with the same UUID. Java's UUID.FromString throws if Xing.BTDID is not a valid UUID
            /// string, so the error would surface when the object is constructed.
            /// </summary>
            Java.Util.UUID BTDID = Java.Util.UUID.FromString(Xing.BTDID);
            BluetoothAdapter Adapter;
            /// <summary>
            /// Thread that runs the accept loop. It is created again on each successful Start.
            /// </summary>
            private Thread ServerThread;

            /// <summary>
            /// Callbacks supplied by the constructor. They are invoked with ?. so that after
            /// Dispose nulls them, events are dropped rather than throwing.
            /// </summary>
            private EventHandler<ServerEventArgs> OnServerEventRedirect;
            private EventHandler<SyncFileEventArgs> OnSyncFileEventRedirect;

            /// <summary>
            /// Guards Start and Stop so that repeated calls do nothing. It is set only after the
            /// thread has started, so a failed Start can be retried.
            /// </summary>
            private bool IsStarted;
            /// <summary>
            /// Read by the accept loop and by every client task on each pass. Stop clears it, and
            /// that ends both loops and makes the catch filter in ServerThreadProc swallow the
            /// exception that closing the socket produces.
            /// </summary>
            private bool KeepAlive { get; set; }
            /// <summary>
            /// Assigned on the server thread and closed by Stop. Closing a BluetoothServerSocket
            /// aborts a blocked Accept, which is how Stop unblocks the accept loop.
            /// </summary>
            private BluetoothServerSocket ServerSocket { get; set; }
            /// <summary>
            /// Replaced wholesale by StartListening. Client tasks copy PacketSize, MediaProvider,
            /// ApplicationName and MessageSupported when they start, but they read MediaContent,
            /// MediaStream, TotalFileLength and the other members live, so a later StartListening
            /// changes what a running transfer sees.
            /// </summary>
            private Xing.SYNC_FILE_PARAMETER SYNCFILE_NB = new Xing.SYNC_FILE_PARAMETER();
            /// <summary>
            /// Lock object for IncommingSockets. Every add, close and remove on that list runs
            /// inside it.
            /// </summary>
            private readonly object oIncommingSockets = new object();
            /// <summary>
            /// Holds at most one socket per remote address, because Socket_StartListening skips any
            /// address that is already present.
            /// </summary>
            List<BluetoothSocket> IncommingSockets = new List<BluetoothSocket>(); // all incomming sockets

            /// <summary>
            /// Lock object for OutgoingSockets, used the same way as oIncommingSockets.
            /// </summary>
            private readonly object oOutgoingSockets = new object();
            /// <summary>
            /// Also keyed by remote address: ConnectionProcess adds only when the address is
            /// absent, and GetSocketByAddress returns the first match.
            /// </summary>
            List<BluetoothSocket> OutgoingSockets = new List<BluetoothSocket>();

            /// <summary>
            /// IsConnected reads this socket, and each client loop checks it before every read.
            /// </summary>
            private BluetoothSocket CurrentSocket;

            /// <summary>
            /// Address of the only peer whose connections are accepted. It starts at Xing.NBCFS and
            /// StopListening sets it back to that value.
            /// </summary>
            private string ListenToAddress { get; set; } = Xing.NBCFS;
            #endregion

            #region Constructor/Destructor
            /// <summary>
            /// Only stores the adapter and the callbacks. No socket or thread is created until
            /// Start.
            /// </summary>
            public BtFileServer(BluetoothAdapter adapter,
                                  EventHandler<ServerEventArgs> onServerEventRedirect,
                                  EventHandler<SyncFileEventArgs> onSyncFileEventRedirect)
            {
                this.Adapter = adapter;
                this.OnServerEventRedirect = onServerEventRedirect;
                this.OnSyncFileEventRedirect = onSyncFileEventRedirect;
            }

            /// <summary>
            /// Drops the callbacks only. Threads and sockets stay alive until Stop.
            /// </summary>
            public void Dispose()
            {
                OnServerEventRedirect = null;
                OnSyncFileEventRedirect = null;
            }
            #endregion

            #region Socket Manager
            /// <summary>
            /// Adds the socket unless one with the same RemoteDevice.Address is already held, so a
            /// duplicate keeps the first socket. Any exception raised while comparing addresses is
            /// swallowed.
            /// </summary>
            private void Socket_StartListening(BluetoothSocket socket)
            {
                lock (oIncommingSockets)
                {
                    try
                    {
                        if (IncommingSockets.FirstOrDefault(p => p.RemoteDevice.Address == socket.RemoteDevice.Address) == null)
                        {
                            IncommingSockets.Add(socket);
                        }
                    }
                    catch { }
                }
            }
            /// <summary>
            /// With a null or empty address, every incoming socket is closed under the Xing.INCFS
            /// tag and the list is emptied. Otherwise only the first socket matching the address is
            /// closed and removed.
            /// </summary>
            private void Socket_StopListening(string address = null)
            {
                lock (oIncommingSockets)
                {
                    try
                    {
                        if (string.IsNullOrEmpty(address))
                        {
                            // The loop only closes sockets, and Clear runs afterwards, because
                            // removing items while enumerating a List throws
                            // InvalidOperationException.
                            foreach (var socket in IncommingSockets)
                            {
                                NearBy.CloseBT(Xing.INCFS, socket);
                            }
                            IncommingSockets.Clear();
                        }
                        else
                        {
                            var socket = IncommingSockets.FirstOrDefault(p => p.RemoteDevice.Address == address);
                            if (socket != null)
                            {
                                NearBy.CloseBT(Xing.INCFS, socket);
                                // The socket is removed only after CloseBT returns. If CloseBT
                                // throws, the catch leaves the entry in the list.
                                IncommingSockets.Remove(socket);
                            }
                        }
                    }
                    catch { }
                }
            }

            /// <summary>
            /// Registers an outgoing socket with the same first-one-wins rule per remote address as
            /// Socket_StartListening.
            /// </summary>
            private void ConnectionProcess(BluetoothSocket socket)
            {
                lock (oOutgoingSockets)
                {
                    try
                    {
                        if (OutgoingSockets.FirstOrDefault(p => p.RemoteDevice.Address == socket.RemoteDevice.Address) == null)
                        {
                            OutgoingSockets.Add(socket);
                        }
                    }
                    catch { }
                }
            }

            /// <summary>
            /// Returns the first outgoing socket for the address, or null if there is none or if
            /// the lookup throws.
            /// </summary>
            private BluetoothSocket GetSocketByAddress(string address)
            {
                lock (oOutgoingSockets)
                {
                    try
                    {
                        return OutgoingSockets.FirstOrDefault(p => p.RemoteDevice.Address == address);
                    }

                    catch { return null; }
                }
            }

            /// <summary>
            /// Mirrors Socket_StopListening for OutgoingSockets, closing under the Xing.OGSFS tag:
            /// with no address it closes all sockets, otherwise only the matching one.
            /// </summary>
            private void DisConnect(string address = null)
            {
                lock (oOutgoingSockets)
                {
                    try
                    {
                        if (string.IsNullOrEmpty(address))
                        {
                            foreach (var socket in OutgoingSockets)
                            {
                                NearBy.CloseBT(Xing.OGSFS, socket);
                            }
                            OutgoingSockets.Clear();
                        }
                        else
                        {
                            var socket = OutgoingSockets.FirstOrDefault(p => p.RemoteDevice.Address == address);
                            if (socket != null)
                            {
                                NearBy.CloseBT(Xing.OGSFS, socket);
                                OutgoingSockets.Remove(socket);
                            }
                        }
                    }
                    catch { }
                }
            }
            #endregion

            #region Trigger Server
            /// <summary>
            /// Returns true only when a new accept thread was started. It returns false if the
            /// server is already started or if creating or starting the thread threw; in that case
            /// BTTransferError is raised with Value false.
            /// </summary>
            public bool Start()
            {
                if (!IsStarted)
                {
                    // Set before the thread starts because ServerThreadProc checks it on its very
                    // first loop test.
                    KeepAlive = true;

                    try
                    {
                        ServerThread = new Thread(new ThreadStart(ServerThreadProc));
                        ServerThread.Name = Xing.BTFSE;
                        ServerThread.Start();
                        IsStarted = true;
                        return true;
                    }
                    catch (Exception)
                    {
                        // KeepAlive is still true here unless Stop ran at the same moment, so a
                        // failed start is normally reported.
                        if (KeepAlive)
                        {
                            OnServerEventRedirect?.Invoke(this, new ServerEventArgs
                            {
                                EventSource = ServerEventSource.BTTransfer,
                                EventType = ServerEventTypes.BTTransferError,
                                Value = false
                            });
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Clears IsStarted and KeepAlive before closing anything, so the exception that Accept
            /// throws when the server socket closes is filtered as an expected shutdown. It then
            /// closes the outgoing sockets, the incoming sockets and the server socket, in that
            /// order; any exception is ignored.
            /// </summary>
            public void Stop()
            {
                if (IsStarted)
                {
                    IsStarted = false;
                    KeepAlive = false;
                    try
                    {
                        DisConnect();
                        Socket_StopListening();
                        NearBy.CloseBTSocket(ServerSocket);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            #endregion

            #region Pick up the connection
            /// <summary>
            /// Gate checked by the accept loop and again by each client task before it handles a
            /// request.
            /// </summary>
            private bool IsListening { get; set; }
            // Start Listening
            public void StartListening(string address, Xing.SYNC_FILE_PARAMETER parameter)
            {
                // The parameter is stored before IsListening and the address are set. A connection
                // passes the accept check only when IsListening is true and the address matches.
                SYNCFILE_NB = parameter;
                IsListening = true;
                ListenToAddress = address;
            }

            // Stop Listening
            public void StopListening()
            {
                // After this call, new connections are closed at accept. A running client task
                // that has not yet opened its media stream closes its socket on its next request
                // check.
                ListenToAddress = Xing.NBCFS;
                IsListening = false;
            }
            #endregion

            #region Private Methods
            /// <summary>
            /// Runs on ServerThread. It creates the listening socket, then loops on Accept until
            /// KeepAlive is false.
            /// </summary>
            private void ServerThreadProc()
            {
                try
                {
                    // Registers an SDP service record named Xing.BTFSE with the BTDID UUID on an
                    // insecure RFCOMM channel. If this throws, the outer catch reports
                    // BTTransferError and the thread ends.
                    ServerSocket = Adapter.ListenUsingInsecureRfcommWithServiceRecord(Xing.BTFSE, BTDID);
                    while (KeepAlive)
                    {
                        try
                        {
                            // Blocks until a client connects. It throws when the server socket is
                            // closed, and that exception is swallowed only once KeepAlive is
                            // false.
                            BluetoothSocket currentsocket = ServerSocket.Accept();
                            // Connections are handed to a worker thread only while listening and
                            // only from the expected address; any other accepted socket is closed.
                            if ((currentsocket != null) && (IsListening) && (ListenToAddress == currentsocket.RemoteDevice.Address))
                            {
                                // ProcessIncomingClient only queues a Task and returns, so this
                                // named thread is short-lived and the accept loop is never held up
                                // by a transfer.
                                var thread = new Thread(new ParameterizedThreadStart(ProcessIncomingClient));
                                thread.Name = Xing.BFSLB + currentsocket.RemoteDevice.Address;
                                thread.Start(currentsocket);
                            }
                            else if (currentsocket != null)
                            {
                                // A connection from an unexpected address, or one that arrives
                                // while not listening, is closed immediately under the Xing.INCFS
                                // tag.
                                NearBy.CloseBT(Xing.INCFS, currentsocket);
                            }
                        }
                        catch when (!KeepAlive)
                        { }
                    }
                    return;
                }
                catch (Exception)
                {
                    // Listening or Accept failed while the server runs (the adapter is off, or the
                    // socket is gone): the accept loop ends and the caller is told, as Start tells it.
                    if (KeepAlive) OnServerEventRedirect?.Invoke(this, new ServerEventArgs { EventSource = ServerEventSource.BTTransfer, EventType = ServerEventTypes.BTTransferError, Value = false });
                }
                finally
                {
                }
            }
            #endregion

            #region File Sync Methods
            /// <summary>
            /// Runs the whole session in a Task.Run async lambda. Its try/catch logs any exception
            /// and closes the socket, so nothing escapes to the starting thread.
            /// </summary>
            private void ProcessIncomingClient(object connection)
            {
                System.Threading.Tasks.Task.Run(async () =>
                {
                    // The argument arrives as object because ParameterizedThreadStart is used.
                    // Anything that is not a BluetoothSocket ends the task at once.
                    BluetoothSocket socket = connection as BluetoothSocket;
                    if(socket == null)
                    { 
                        return;
                    }
                  
                    // create connection
                    byte[] buffer = new byte[SYNCFILE_NB.PacketSize];
                    // The address is read once so that logs and the per-request address check use
                    // the same value later in the session.
                    string remoteAddress = socket.RemoteDevice.Address;
                    string trackingnumber = Xing.NBCFS;
                    // Becomes true only when ProcessLocally reports OpenFileDescriptorSucceeded
                    // for the MediaContent request, and it gates the streaming loop.
                    bool canSync = false;
                    // Provider, application name and messaging flag are copied from the parameter
                    // when the session starts. A later StartListening does not change them for
                    // this session.
                    string provider = SYNCFILE_NB.MediaProvider;
                    string fromapp = SYNCFILE_NB.ApplicationName;
                    bool canMessage = SYNCFILE_NB.MessageSupported;
                    // Percentage of TotalFileLength sent so far. It also decides FinasReceiver on
                    // each chunk and on the exit packet.
                    double uploadProgress = 0.0;
                    // Running byte total across all chunks of this session.
                    long sentBytes = 0;
                    // Holds the write of the exit packet, which is started without being awaited.
                    // The not-connected branch waits on it.
                    System.Threading.Tasks.Task task = null;
                  
                    // Set by a successful MediaContent request. The MediaStream request, the chunk
                    // packets and the exit packet all read it.
                    IDocumentFile document = null;

                    try
                    {
                        // Waits 50 ms before the first read.
                        await System.Threading.Tasks.Task.Delay(50).ConfigureAwait(false);
                        Stream mediaStream = null;

                        // Listen to data from server
                        while (KeepAlive)
                        {
                            // When IsConnected is false, the else branch waits for any pending
                            // exit write and ends the session.
                            if (IsConnected)
                            {

                                SyncFilePacket syncPacket = await ReadPacketAsync(socket, Hypertext.BT_READ_TIMEOUT);
                                // A null packet ends the session loop after it is logged under
                                // Xing.BTFLE.
                                if (syncPacket == null)
                                {
                                    Log(Xing.BTFLE, remoteAddress);
                                    break;
                                }

                                #region Get SyncFile Protocol
                                // Requests are interpreted only until a media stream is open.
                                // After that, each pass goes straight to streaming.
                                if (mediaStream == null)
                                {
                                    // Sender request direction
                                    // Is this  for me?
                                    if (!IsListening || ListenToAddress != remoteAddress)
                                    {
                                        CloseBT(Xing.NONFP + remoteAddress, socket);
                                        continue;
                                    }

                                    // TransferredBytes selects the request kind. A value of 9
                                    // turns messaging on for this session, and a value of 10
                                    // carries a Value that is compared against the parameter's
                                    // marker arrays below.
                                    if (syncPacket.TransferredBytes == 9)
                                    {
                                        canMessage = true;
                                        Log(Xing.STFMS +
                                            System.BitConverter.ToInt32(buffer, 0) +
                                            Xing.SETOK);
                                    }

                                    if (syncPacket.TransferredBytes == 10)
                                    {
                                      
                                        // StructuralEqualityComparer compares arrays element by
                                        // element, so a received Value matches MediaContent
                                        // whenever the bytes are equal, even though the two are
                                        // different arrays.
                                        if (System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(syncPacket.Value, SYNCFILE_NB.MediaContent))
                                        {
                                            // reset the final transfer
                                            trackingnumber = System.BitConverter.ToInt32(buffer, 0).ToString(); 
                                            Log(Xing.STAST +
                                                remoteAddress +
                                                Xing.REQNO +
                                                trackingnumber);

                                            // check if exceeded the total transfers allowed
                                            if (TransferCount(remoteAddress) > SYNCFILE_NB.TotalTransferPerSocket)
                                            {
                                                Log(Xing.ARLFR + remoteAddress);

                                                if (syncPacket != null)
                                                {
                                                    await System.Threading.Tasks.Task.Run(() =>
                                                    {
                                                        // Socket writes block, so they run on a pool thread
                                                        // through Task.Run while the await keeps the steps
                                                        // in order.
                                                        socket.Write(BuildReply(Xing.RBUSY, null));
                                                    });
                                                }
                                                continue;
                                            }

                                            #region Create Response Packet and create temp file if not exist
                                            // Describes the requesting device to ProcessLocally,
                                            // with ProcessOnServer set to true, and replaces the
                                            // received packet.
                                            syncPacket = new SyncFilePacket
                                            {
                                                Filepath = SYNCFILE_NB.MediaFileFolder,
                                                MediaProvider = provider,
                                                DownloadUserAddress = socket.RemoteDevice.Address,
                                                DownloadUserName = socket.RemoteDevice.Name,
                                                ProcessOnServer = true
                                            };

                                            // Request the local 
                                            syncPacket = ProcessLocally(syncPacket);
                                            // The reply is sent only when ProcessLocally returns a
                                            // Value equal to MediaContent. Otherwise nothing is
                                            // sent and the next packet is read.
                                            if (System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(syncPacket.Value, SYNCFILE_NB.MediaContent))
                                            {
                                                // The descriptor is kept so that the later
                                                // MediaStream request can open the same document.
                                                document = syncPacket.FileDescriptor;
                                                syncPacket.ProcessOnServer = false;
                                                
                                                syncPacket.ApplicationName = fromapp;
                                                syncPacket.FinasReceiver = false;
                                                syncPacket.MessageSupported = canMessage;

                                                Log(Xing.RTSBS + syncPacket.ToString());

                                                // Streaming is allowed only when the descriptor
                                                // opened successfully, although the reply is sent in
                                                // either case.
                                                canSync = (syncPacket.Logo == ProcessLog.OpenFileDescriptorSucceeded);
                                                // The length output is discarded here, and the whole
                                                // serialized array is written.
                                                var buff = Serialize(syncPacket, out _);
                                                Log(Xing.SBFIL +
                                                    syncPacket.ClientFile +
                                                    Xing.BBFIF +
                                                    buff.Length);

                                                Log(Xing.STCSR +
                                                    remoteAddress +
                                                    Xing.ATDTC +
                                                    syncPacket.ToString());

                                                try
                                                {
                                                    // Send reponse and wait for the next request packet (mediastream)
                                                    await System.Threading.Tasks.Task.Run(() =>
                                                    {
                                                        socket.Write(buff);
                                                    });
                                                }
                                                catch (Exception ex)
                                                {
                                                    // On failure, a copy with an empty Value and then a
                                                    // busy reply are sent. If those writes also throw,
                                                    // the outer catch ends the session and closes the
                                                    // socket.
                                                    Log(Xing.BTFAE + ex.ToString());
                                                    syncPacket.FinasReceiver = false;
                                                    syncPacket.Value = Array.Empty<byte>();
                                                    
                                                    await System.Threading.Tasks.Task.Run(() =>
                                                    {
                                                        socket.Write(Serialize(syncPacket, out _));
                                                    });

                                                    await System.Threading.Tasks.Task.Run(() =>
                                                    {
                                                        socket.Write(BuildReply(Xing.RBUSY, null));
                                                    });
                                                    continue;
                                                }
                                            }
                                            #endregion
                                        }
                                        else if (System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(syncPacket.Value, SYNCFILE_NB.MediaStream))
                                        {
                                            #region Get the request file stream
                                            // Begin write to the client file
                                            if (document != null)
                                            {
                                                try
                                                {
                                                    // The file is opened from the descriptor stored
                                                    // during the earlier MediaContent request; without
                                                    // that request document is null and nothing is opened.
                                                    mediaStream = Application.Context.ContentResolver.OpenInputStream(document.Uri);
                                                  
                                                    // wait for the bolean value from client
                                                    await System.Threading.Tasks.Task.Run(() =>
                                                    {
                                                        // The client's next packet is awaited synchronously
                                                        // through .Result on a pool thread and passed
                                                        // through ProcessLocally. The result replaces
                                                        // syncPacket, which may be null.
                                                        syncPacket = ProcessLocally(ReadPacketAsync(socket, Hypertext.BT_READ_TIMEOUT).Result);
                                                    });

                                                    if (syncPacket != null)
                                                    {
                                                        // The counter is reset before logging; the chunk
                                                        // packets built later carry their own running
                                                        // totals.
                                                        syncPacket.TransferredBytes = 0;
                                                        Log(Xing.ORITF + syncPacket.ToString());
                                                    }
                                                    else
                                                    {
                                                        Log(Xing.BTFLE, remoteAddress);
                                                    }
                                                                   
                                                    // With messaging enabled, StartReceivingPackets is
                                                    // given the socket by reference together with the
                                                    // current packet.
                                                    if (canMessage)
                                                    {
                                                        // start the handler to listen
                                                        StartReceivingPackets(Xing.STHIN, ref socket, syncPacket);
                                                    }
                                                }
                                                // Failed in ops
                                                catch (Exception ex)
                                                {
                                                    // If opening or reading fails, the client gets a
                                                    // packet with an empty Value and then a busy reply,
                                                    // and the loop returns to reading requests.
                                                    Log(Xing.RMFAE + ex.Message + Xing.ETSOC);
                                                    syncPacket.ProcessOnServer = false;
                                                    syncPacket.FinasReceiver = false;
                                                    syncPacket.MessageSupported = canMessage;
                                                    syncPacket.Value = Array.Empty<byte>();
                                                    
                                                    await System.Threading.Tasks.Task.Run(() =>
                                                    {
                                                        socket.Write(Serialize(syncPacket, out _));
                                                    });

                                                    await System.Threading.Tasks.Task.Run(() =>
                                                    {
                                                        socket.Write(BuildReply(Xing.RBUSY, null));
                                                    });
                                                    continue;
                                                }
                                            }
                                            #endregion
                                        }
                                        else if (System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(syncPacket.Value, SYNCFILE_NB.Backsync))
                                        {
                                            // A Backsync request is only logged; mediaStream stays
                                            // null, so the next request is awaited.
                                            Log(Xing.RCBSP + remoteAddress + Xing.TOFIL + syncPacket.ToString());
                                        }
                                        else // pass for all others such as thumbnail, meta or other parameterd
                                        {
                                            // Any other request value is only logged, with the
                                            // same effect.
                                            Log(Xing.SYNC_SET + remoteAddress + Xing.NOXCL + syncPacket.ToString());
                                        }

                                    }
                                }

                                #endregion
                                // Until a request has opened the media stream, wait for the next request.
                                if (mediaStream == null)
                                {
                                    // Without an open stream there is nothing to send, so the loop
                                    // reads the next request.
                                    continue;
                                }
                                // Begin Sync File
                                try
                                {
                                    // can send the stream
                                    while (canSync && mediaStream != null)
                                    {
                                        // Reads at most PacketSize bytes. Stream.Read returns 0
                                        // only at end of stream, which leads to the else branch
                                        // and leaves the loop.
                                        int rd = mediaStream.Read(buffer, 0, buffer.Length);
                                        if (rd > 0)
                                        {
                                            // Each chunk gets its own packet, carrying a copy of
                                            // just the bytes that were read.
                                            syncPacket = new SyncFilePacket
                                            {
                                                Action = ActionTypes.TransferToOtherApp,
                                                MediaObject = SYNCFILE_NB.MediaContent,
                                                MessageSupported = canMessage,
                                                TransferringFile = new Java.IO.File(document.Uri.Path)
                                            };

                                            // Appenf stream
                                            syncPacket.Value = buffer.Take(rd).ToArray();
                                            // Worked example: with PacketSize 4096 and a
                                            // 10000-byte file, the reads return 4096, 4096 and
                                            // 1808, so the totals are 4096, 8192 and 10000.
                                            syncPacket.TransferredBytes = sentBytes += rd;

                                            {
                                                // With TotalFileLength 10000, the totals above give
                                                // 40.96, 81.92 and 100.0 percent. With
                                                // TotalFileLength 0, the double division yields
                                                // positive infinity, so the first chunk already
                                                // counts as the last.
                                                uploadProgress = 100.00 * syncPacket.TransferredBytes / SYNCFILE_NB.TotalFileLength;
                                              
                                                    Log(Xing.NSEDN + rd);

                                                // Marks the last chunk, the one whose running total
                                                // reaches TotalFileLength.
                                                syncPacket.FinasReceiver = (uploadProgress >= 100.00);
                                                // tl is the length that Serialize reports and
                                                // controls how many bytes are written below.
                                                byte[] packeted = Serialize(syncPacket, out var tl);

                                                Log(uploadProgress + Xing.PRCMP);

                                                Log(Xing.STFSY + syncPacket.TransferredBytes +
                                                    Xing.STBIS + tl);

                                                Log(Xing.STCLP + tl);

                                                Log(Xing.GSCVL +
                                                    syncPacket.TransferringFile.CanonicalPath + Xing.TSCVL +
                                                    syncPacket.ConvertStringTime(syncPacket.ElapsedTime));

                                                Log(Xing.RAP, string.Format(Xing.STSFD, tl, syncPacket.TransferredBytes, uploadProgress));

                                                while (tl > 0)
                                                {
                                                    // Each write is capped at the array length, so a
                                                    // reported length larger than the array never reads
                                                    // past its end.
                                                    int rb = tl < packeted.Length ? tl : packeted.Length;
                                                    Log(Xing.WSBFC, rb);
                                                    await System.Threading.Tasks.Task.Run(() =>
                                                    {

                                                        socket.Write(packeted, 0, rb);
                                                    });

                                                    tl -= rb;
                                                    packeted = new byte[tl];
                                                }
                                            }

                                            // break if reach the end
                                            if (uploadProgress >= 100.00)
                                            {
                                                Log(Xing.FSCTF +
                                                    remoteAddress + Xing.AWAIT);

                                                // After the last chunk, the loop waits 5000 ms
                                                // before leaving and sending the exit packet.
                                                await System.Threading.Tasks.Task.Delay(5000).ConfigureAwait(false);
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            // End of stream before progress reaches 100, for
                                            // example when TotalFileLength is larger than the
                                            // file, leaves the loop with uploadProgress below 100.
                                            // The exit packet then carries FinasReceiver false.
                                            Log(Xing.NSHDT + rd);
                                            break;
                                        }
                                    }
                                    Log(Xing.FSTRN);

                                }

                                catch (Exception ex)
                                {
                                    // A failure while streaming forces progress to 100, so the
                                    // exit packet built below reports FinasReceiver true, and the
                                    // socket is closed.
                                    uploadProgress = 100.00;
                                    CloseBT(Xing.DISTC + remoteAddress, socket);
                                }

                                Log(Xing.OMCA);
                                // The stream is closed whether streaming finished, ended early or
                                // failed.
                                mediaStream?.Close();
                                Log(Xing.OPPLC + Xing.TSTLF +
                                Xing.TLTXF +
                                SYNCFILE_NB.TotalFileLength);

                                Log(Xing.UPLR +
                                    syncPacket.TransferringFile.CanonicalPath + Xing.EDCA +
                                Xing.TLTXF +
                                SYNCFILE_NB.TotalFileLength);

                                // Closing packet for the session: SyncFileExit with the
                                // Back2ClientSync marker, the document's name and type, metadata
                                // wrapping the file name, and FinasReceiver taken from the final
                                // progress.
                                syncPacket = new SyncFilePacket
                                {
                                    NoThumbnail = SYNCFILE_NB.NoThumbnail,
                                    NoMeta = SYNCFILE_NB.NoMeta,
                                    FinasReceiver = (uploadProgress >= 100),
                                    MediaObject = SYNCFILE_NB.Back2ClientSync,
                                    Action = ActionTypes.SyncFileExit,
                                    ProcessOnServer = false,
                                    ApplicationName = fromapp,
                                    ClientFile = document.Name,
                                    MimeType = document.Type,
                                    MetaData = Xing.MTXML+Xing.STRSN+Xing.SPPAD+
                                    "<filename>"+document.Name+"</filename>"
                                    +Xing.MTXML + Xing.STRSN + Xing.SPPAD,
                                    MessageSupported=canMessage,
                                    TotalFileLength = SYNCFILE_NB.TotalFileLength
                                };

                                // Serialize reports the meaningful length, and only that many
                                // leading bytes are copied for the write. Arraycopy throws if len
                                // exceeds the array.
                                var quit = Serialize(syncPacket, out int len);
                                byte[] fileBytes = new byte[len];
                                Java.Lang.JavaSystem.Arraycopy(quit, 0, fileBytes, 0, len);

                                try
                                {
                                    // The exit write runs on a pool thread without being awaited;
                                    // its task is kept in task.
                                    task = System.Threading.Tasks.Task.Run( () =>
                                    {
                                        socket.Write(fileBytes);

                                       
                                    });

                                    // Client notify and server will reset/free the connection
                                    ParsePacket(quit, out _);
                                    Log(Xing.FSC + remoteAddress);
                                    // The session ends after the exit packet, and the finally
                                    // block still closes the socket under Xing.EXTTC.
                                    break;
                                }

                                catch (Exception exSocket)
                                {
                                    System.Diagnostics.Debug.WriteLine(Xing.RCBSB + exSocket.ToString());
                                    CloseBT(Xing.DISCC + remoteAddress, socket);
                                }
                                finally
                                {
                                    // Tell interpotor to shutdown
                                    CloseBT(Xing.EXTTC, socket);
                                }
                            }  // fall out when there is no connection
                            else
                            {
                                // Waits on a started exit write, then clears the reference and
                                // leaves the loop.
                                if(task != null)
                                {
                                    // fail safe
                                    task.Wait();
                                    task = null;
                                }
                                break;
                            }
                        }
                       
                    }

                    catch (Exception ex)
                    {

                        // Any exception from the session is logged with its message and the socket
                        // is closed with a null tag.
                        Log(ex.Message + Xing.WTONC);
                        CloseBT(null, socket);
                    }
                });

            }

            #endregion

            #region Connection Managerment

            /// <summary>
            /// True only while CurrentSocket exists and reports a connection, and each client loop
            /// checks it before reading.
            /// </summary>
            public bool IsConnected => (CurrentSocket != null) && CurrentSocket.IsConnected;

            #endregion
        }
    }
}
