/*
 * Wraps Google Nearby Connections and Android Bluetooth behind the INearBy interface, and
 * re-raises the events of the inner Server and Client with NearBy as sender. Initialize must run
 * first. It stores the caller's server and socket handlers and builds one Client and one Server
 * that share a single IConnectionsClient. StartListen then builds the Bluetooth sub-servers on
 * first use (file sync, phone-to-device socket, VoIP stream) and starts the Bluetooth service,
 * while StartDiscovery searches for peers under the same service id. Most public wrappers first
 * check that the matching sub-server exists and otherwise return false or do nothing, so a device
 * without a Bluetooth adapter turns them into no-ops.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using static Android.Bluetooth.BluetoothAdapter;
using Android.Content;
using Android.OS;
using Android.Gms.Nearby;
using Android.Gms.Nearby.Connection;
using static Android.Gms.Nearby.Connection.ConnectionLifecycleCallback;
using Android.Telecom;
using Android.Locations;
using AndroidX.Work;
using Android.Runtime;
using Xamarin.Forms;
using Xamarin.Essentials;

using Xing = EvleNia.XingXing;
using Xml = Xamarin.Forms.Xml;

namespace EvleNia.android
{
    #region NearBy

    public partial class NearBy : INearBy
    {
        /// <summary>
        /// The single Nearby connections client, passed to both Client and Server, so discovery,
        /// advertising and accepting or rejecting connections all go through one instance.
        /// </summary>
        IConnectionsClient ApiClient;
        SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
        #region INearBy

        /// <summary>
        /// The caller's handlers, set by Initialize and invoked only through the redirect methods
        /// below, always with NearBy as sender.
        /// </summary>
        EventHandler<ServerEventArgs> OnServerEvent;
        EventHandler<SocketEventArgs> OnSocketEvent;

        public NearBy()
        {
            // Gets the connections client from the Xamarin.Essentials application context.
            // NBServer and NBClient stay null until Initialize runs.
            ApiClient = NearbyClass.GetConnectionsClient(Xamarin.Essentials.Platform.AppContext);
        }

        /// <summary>
        /// Calling this again replaces both handlers and builds a new Client and Server; the
        /// previous Server is not disposed here.
        /// </summary>
        public void Initialize(EventHandler<ServerEventArgs> serverevent, EventHandler<SocketEventArgs> socketevent)
        {
            OnServerEvent = serverevent;
            OnSocketEvent = socketevent;
            
            //To Client
            NBClient = new Client(ApiClient, ServerEventRedirect, SocketEventRedirect);
            
            //To Server
            NBServer = new Server(ApiClient, ServerEventRedirect, SocketEventRedirect, SyncFileEventRedirect, StreamReceivedEventRedirect);
        }

        #region Api - Nearby

        /// <summary>
        /// Requires Initialize to have run, because NBServer is read here without a null check.
        /// </summary>
        public bool IsEnabled => NBServer.IsAdapterEnabled;
        public void EnableAdapter()
        {
            NBServer?.EnableAdapter();
        }

        /// <summary>
        /// Reports the Server's IsAdvertising flag, which only the main-thread StartAdvertising
        /// path sets. SartAdvertising keeps its own separate IsAdvertised flag.
        /// </summary>
        public bool IsAdvertised => NBServer != null && NBServer.IsAdvertising;

        /// <summary>
        /// Requires Initialize first. The Server builds its sub-servers on the first call and
        /// replaces its endpoint user id on every call.
        /// </summary>
        public void StartListen(string userid) => NBServer.StartListening(userid);

        /// <summary>
        /// Discovery is cancelled before the Server stops, so a peer search does not keep running
        /// after listening ends.
        /// </summary>
        public void StopListen()
        {
            CancelDiscovery();
            NBServer.StopListening();
        }

        /// <summary>
        /// Each redirect re-raises an inner event with this NearBy as sender, so subscribers never
        /// get the inner Server or Client as sender.
        /// </summary>
        private void ServerEventRedirect(object sender, ServerEventArgs e) => OnServerEvent?.Invoke(this, e);
        private void SocketEventRedirect(object sender, SocketEventArgs e) => OnSocketEvent?.Invoke(this, e);
        private void SyncFileEventRedirect(object sender, SyncFileEventArgs e) => OnSyncFileEvent?.Invoke(this, e);
        private void StreamReceivedEventRedirect(object sender, StreamEventArgs e) => OnStreamReceived?.Invoke(this, e);

        /// <summary>
        /// Closes the input stream, the output stream and then the socket, each in its own try
        /// block, so a failure on one still lets the others close. Setting the parameters to null
        /// only clears the local copies.
        /// </summary>
        private static void CloseBtFile(BluetoothDevice device, BluetoothSocket socket)
        {
            try
            {
                if (socket.InputStream != null) socket.InputStream.Close();
            }
            catch { }
            try
            {
                if (socket.OutputStream != null) socket.OutputStream.Close();
            }
            catch { }
            try
            {
                if (socket != null)
                {
                    if (socket.IsConnected) socket.Close();
                    socket = null;
                }
            }
            catch { }
            try
            {
                if (device != null)
                {
                    device = null;
                }
            }
            catch { }
        }
        /// <summary>
        /// Uses the same close order as CloseBtFile, but returns at once for a null socket, and
        /// closes the socket only while IsConnected is true.
        /// </summary>
        private static void CloseBT(string address, BluetoothSocket socket)
        {
            if (socket != null)
            {
                var device = socket.RemoteDevice;
                try
                {
                    try
                    {
                        if (socket.InputStream != null) socket.InputStream.Close();
                    }
                    catch { }
                    try
                    {
                        if (socket.OutputStream != null) socket.OutputStream.Close();
                    }
                    catch { }
                    if (socket.IsConnected) socket.Close();
                    socket = null;
                }
                catch { }
            }
        }
        /// <summary>
        /// Discards any exception from Close, so it can be called during teardown without a guard.
        /// </summary>
        private static void CloseBTSocket(BluetoothServerSocket socket)
        {
            try
            {
                if (socket != null) socket.Close();
            }
            catch { }
        }

        /// <summary>
        /// Both are created only in Initialize. NBServer owns the file, socket and stream
        /// sub-servers that the regions below wrap.
        /// </summary>
        NearBy.Server NBServer;
        NearBy.Client NBClient;
        /// <summary>
        /// False before Initialize, and also on a device without an adapter, because BtFile is
        /// created only when an adapter exists.
        /// </summary>
        private bool hasBtFile => NBServer != null && NBServer.BtFile != null;

        #region SYNCFILE FOR WB

        public event EventHandler<SyncFileEventArgs> OnSyncFileEvent;
        public void StartBtFileServer()
        {
            // NBServer must exist. Inside Server the call is skipped when BtFile was never built.
            NBServer.StartBtFileServer();
        }
        public void StopBtFileServer()
        {
            NBServer.StopBtFileServer();
        }

        public bool IsSyncFileServerConnected => hasBtFile && NBServer.BtFile.IsConnected;
        public async Task<bool> SyncFileClientConnect(string address)
        {
            // Returns false without touching Bluetooth when there is no file server; otherwise the
            // result comes from BtFile_Connect_2.
            if (hasBtFile) return await BtFile_Connect_2(address);
            else return false;
        }
        public void SyncFileClientDisconnect(string address)
        {
            if (hasBtFile) NBServer.BtFile.Disconnect(address);
        }

        public void SyncFileServerListeningStart(string address, Xing.SYNC_FILE_PARAMETER parameter)
        {
            if (hasBtFile) NBServer.BtFile.StartListening(address, parameter);
        }
        public void SyncFileServerListeningStop()
        {
            if (hasBtFile) NBServer.BtFile.StopListening();
        }
       
        /// <summary>
        /// Sends the bytes to all file-sync peers with the BROADCAST parameter and counts a
        /// positive written count as success. An unconnected server, or any exception from the
        /// write, gives false.
        /// </summary>
        public async Task<bool> SyncFileClientWriteAsync(byte[] bytes, int timeout = 100)
        {
            try
            {
                if (hasBtFile && NBServer.BtFile.IsConnected)
                {
                    var written = await NBServer.BtFile.WriteAsync(bytes, Xing.SYNC_FILE_PARAMETER.BROADCAST);
                    return written > 0;
                }
                else return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        #endregion SYNCFILE FOR WB

        #region BT SOCKET (PHONE-TO-DEVICE)
        /// <summary>
        /// Reads NBServer.BTSocket, so Initialize must have run. The value is null on a device
        /// without an adapter, which WriteBTSocketAsync checks.
        /// </summary>
        private NearBy.BtSocketServer BTClient => NBServer.BTSocket;

        /// <summary>
        /// Builds one framed packet and writes it to the connected socket for the address: a header
        /// of PAYLOAD.HEADER_STUFF bytes followed by the JSON bytes. For a 10-byte JSON body the
        /// buffer is HEADER_STUFF+10 bytes long. The DATA_LENGTH byte holds 10, the PACKET_NUMBER
        /// byte holds the current BTClient.PACKET_NUM, the COMMAND byte holds the packet type, and
        /// the body is copied at offset PAYLOAD.DATA. Returns false when there is no socket server,
        /// no connected entry for the address, or the write throws.
        /// </summary>
        public async Task<bool> WriteBTSocketAsync(string address, PT packetType, byte[] json = null)
        {
            try
            {
                //계속 소켓을 모니터링해야 하는데 비어있는 것으로 인식해서 작동이 불균형일 수 있음
                if (packetType == PT.JSON && json == null) return true;
                if (BTClient != null)
                {
                    // The type pattern also fails for a missing entry, so an unknown address falls
                    // through to the failure log.
                    if (BTClient.Connections.GET(address) is BTCONNECTION client &&
                        client.IsConnected)
                    {
                        // Stamped before the write, so LastActive marks the attempt even if the
                        // write then fails.
                        client.LastActive = DateTime.Now;
                        var buffer = new byte[PAYLOAD.HEADER_STUFF + (json?.Length ?? 0)];
                        // The length is cast to a single byte, so it wraps for bodies over 255
                        // bytes; for example, 300 bytes is stored as 44.
                        if (json != null) buffer[PAYLOAD.DATA_LENGTH] = (byte)json?.Length;
                        buffer[PAYLOAD.PACKET_NUMBER] = BTClient.PACKET_NUM;
                        buffer[PAYLOAD.COMMAND] = (byte)packetType;
                        if (packetType == PT.JSON) Buffer.BlockCopy(json, 0, buffer, PAYLOAD.DATA, json.Length);

                        if (json != null) DEBUG.Write($"{address} -> {ca.dx.iO(json.ToUtf8String())}");
                        var written = 0;
                        if (client.Socket != null)
                        {
                            // The "OP" entry in Writing marks this address as mid-write for the
                            // whole write and flush. It is removed after the flush, or in the
                            // catch.
                            if (BTClient.Writing.ContainsKey(address)) BTClient.Writing[address] = "OP";
                            else BTClient.Writing.Add(address, "OP");
                            // A write that throws lands in the catch below, which clears the
                            // Writing entry and returns false.
                            await client.Socket.OutputStream.WriteAsync(buffer, 0, buffer.Length);
                            await client.Socket.OutputStream.FlushAsync();
                            if (BTClient.Writing.ContainsKey(address)) BTClient.Writing.Remove(address);
                            // Any write that does not throw counts as success, because the stream
                            // write returns no byte count.
                            written = 1;
                        }
                        else return false;
                        // Reached only after a successful flush, because a missing socket has
                        // already returned false above.
                        DEBUG.Write($"{address} -> : Wrote {written}/{buffer.Length} bytes for {packetType} with client#{client.Socket.RemoteDevice.Address}");
                        if (written <= 0)
                        {
                            throw new Exception(ca.dx.BY());
                        }
                        // PushPacketNum is called only after a JSON packet has been flushed, and
                        // it gets that packet's body length. Other packet types do not call it.
                        if (packetType == PT.JSON) BTClient.PushPacketNum((byte)json?.Length);
                        return true;
                    }
                    // Reached when the address has no entry, or its entry is not marked connected.
                    DEBUG.Write($">> WriteAsync Failed w/o Connection: {packetType}");
                }
                else {DEBUG.Write($">> WriteAsync Failed without BTClient: {packetType}");}
                return false;
            }
            catch (Exception e)
            {
                // Clears the in-progress mark, so a failed write does not leave the address
                // flagged as writing.
                if (address != null) NBServer?.BTSocket?.Writing.Remove(address);
                return false;
            }
        }
        #endregion BT (BTSPP)

        #region BT VOIP STREAM
        /// <summary>
        /// False before Initialize and on a device without an adapter, which makes the VoIP
        /// wrappers below no-ops.
        /// </summary>
        private bool hasBTStream => NBServer != null && NBServer.BTStream != null;
        public event EventHandler<StreamEventArgs> OnStreamReceived;
        public void StartBTStreamServer()
        {
            NBServer.StartBtStreamServer();
        }
        public void StopBTStreamServer()
        {
            NBServer.StopBtStreamServer();
        }

        public async Task<bool> ConnectBTStreamServer(string address)
        {
            // Returns false at once when there is no stream server; otherwise BTStream_Connect
            // decides.
            if (hasBTStream) return await BTStream_Connect(address);
            else return false;
        }

        public void DisconnectBTStreamServer(string address)
        {
            if (hasBTStream) NBServer.BTStream.Disconnect(address);
        }
        public void SetVoipBTStreamVolume(float vol)
        {
            if (hasBTStream) NBServer.BTStream.SetVolume(vol);
        }

        public void SetVoipBTStreamMute(bool isMute)
        {
            if (hasBTStream) NBServer.BTStream.SetMute(isMute);
        }

        public void VoipBTStreamStartListening(string userid, string address)
        {
            if (hasBTStream) NBServer.BTStream.StartListening(userid, address);
        }
        public void VoipBTStreamStopListening()
        {
            if (hasBTStream) NBServer.BTStream.StopListening();
        }
        /// <summary>
        /// Completes without writing when there is no stream server or no open connection for the
        /// address. The bytes must not be null.
        /// </summary>
        public async Task WriteBTStreamAsync(string address, byte[] bytes)
        {
            if (hasBTStream)
                if (NBServer.BTStream.Connections.ContainsKey(address)) await NBServer.BTStream.Connections[address].WriteAsync(bytes, 0, bytes.Length);
        }
        public async Task<bool> WriteNBSocketAsync(string userid, string address, PT packetType, byte[] json = null)
        {
            //계속 소켓을 모니터링해야 하는데 비어있는 것으로 인식해서 작동이 불균형일 수 있음
            if (packetType == PT.JSON && json == null) return true;
            // Each call builds a fresh PACKAGE with both redirects, so any events it raises reach
            // the caller through NearBy. PACKAGE does the framing and sending.
            PACKAGE package = new PACKAGE(ServerEventRedirect, SocketEventRedirect);
            return await package.WriteNBSocketAsync(userid, address, packetType, json);
        }
        #endregion NearBy VOIP STREAM
        #region DISCOVERY / CONNECTION
        /// <summary>
        /// Tracks only requests made through this class. It is set before the asynchronous start,
        /// and cleared by a failed start or by cancellation.
        /// </summary>
        public bool IsInDiscovery { get; private set; }
        /// <summary>
        /// IsInDiscovery is set before the main-thread call runs, and cleared again if the start
        /// fails.
        /// </summary>
        public void StartDiscovery()
        {
            if (ApiClient != null && IsInDiscovery == false)
            {
                // The service id is read once, so the callback and the start call use the same
                // value.
                var serviceid = Xing.NBSID;
                IsInDiscovery = true;
                // Nearby discovery is started on the main thread; its errors reach the catch.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // Uses the same P2pPointToPoint strategy as the Server's advertising;
                        // discovery and advertising must use the same strategy to find each other.
                        DiscoveryOptions discoveryOptions = new DiscoveryOptions.Builder().SetStrategy(Strategy.P2pPointToPoint).Build();
                        // Discovered endpoints are reported through ServerEventRedirect, tied to
                        // this service id.
                        var endpointDiscoveryCallback = new DiscoveryCallback(serviceid, ServerEventRedirect);
                        await ApiClient.StartDiscoveryAsync(serviceid, endpointDiscoveryCallback, discoveryOptions);
                    }
                    catch (Exception e) { IsInDiscovery = false; }
                });
            }
        }

        /// <summary>
        /// The flag is cleared at once, before StopDiscovery runs on the main thread, so
        /// StartDiscovery can be called again straight away. Errors from StopDiscovery are
        /// discarded.
        /// </summary>
        private void ActualCancelDiscovery()
        {
            if (ApiClient != null && IsInDiscovery == true)
            {
                IsInDiscovery = false;
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        ApiClient?.StopDiscovery();
                    }
                    catch (Exception e) { }
                });
            }
        }
        /// <summary>
        /// The public entry point for stopping discovery; StopListen goes through it as well.
        /// </summary>
        public void CancelDiscovery()
        {
            ActualCancelDiscovery();
        }

        #region LE
        public void StartLEScanning()
        {
            
        }
        public void StopLEScanning()
        {
        }

        public void StartLEOpportunisticScanning()
        {
        }

        public string LeGetNotVerify()
        {
            return ca.dx.T();
        }
        public bool LeIsVerified(string address)
        {
            return true;
        }
        public void LeStartVerify(string address)
        {
            return;
        }
        public async Task<bool> WriteLESocketAsync(string address, PT packetType, byte[] json = null)
        {
            return false;
        }
        public async Task<bool> WriteLESocketAsync(string address, byte[] bytes)
        {
            return false;
        }
        public async Task<bool> ReadLESocketAsync(string address)
        {
            return false;
        }
        public async Task<byte[]> GetLESocketAsync(string address)
        {
            return null;
        }
        public async Task<bool> ConnectLESocketAsync(string address)
        {
            return false;
        }
        public async Task<bool> DisconnectLESocketAsync(string address)
        {
            return false;
        }
        public void RemoveLEConnection(string leid)
        {
        }
        public List<string> GetUnknownLEConnection()
        {
            return new List<string>();
        }
        public void UpdateLEConnection(string userid, string address)
        {
        }

        //----------------------------- stream
        public async Task<bool> ConnectLEStreamServer(string address)
        {
            return false;
        }
        public void DisconnectLEStreamServer()
        {
        }
        public async Task<bool> WriteLEStreamAsync(byte[] bytes)
        {
            return false;
        }
        #endregion
        #endregion DICOVERY / CONNECTION


        #endregion Api - Nearby
        #endregion INearBy
        #endregion NearBy

        /// <summary>
        /// Per-address record for the phone-to-device socket. It holds the open Bluetooth socket, a
        /// connected flag checked before each write, and the time of the last write attempt, which
        /// starts at construction time. State starts at Connect; the RESULT codes are negative for
        /// failures and zero for success.
        /// </summary>
        public class BTCONNECTION
        {
            public BluetoothSocket Socket { get; set; }
            public bool IsConnected { get; set; }
            public string BTID { get; set; } = ca.dx.T();
            public enum RESULT { BrokenPipe = -1, General = -2, Timeout = -3, Success = 0}
            public enum STATE { Idle, Connect, Connecting, Error, Done}
            public STATE State = STATE.Connect;
            public DateTime LastActive { get; set; } = DateTime.Now;
        }

        #region NearBy.Server
        public partial class Server :
            Android.Gms.Nearby.Connection.ConnectionLifecycleCallback, IDisposable
        {
            //AD
            public BtFileServer BtFile;
            //BG
            public BtSocketServer BTSocket { get; set; }
            public BtStreamServer BTStream;

            /// <summary>
            /// Set by InitializeServers. The adapter is null on hardware without Bluetooth, and
            /// then none of the three sub-servers is built.
            /// </summary>
            BluetoothManager _BluetoothManager;
            BluetoothAdapter _BluetoothAdapter;
            string _BluetoothAdapterName { get; set; } = ca.dx.T();
            IConnectionsClient ApiClient;

            EventHandler<ServerEventArgs> OnServerEventRedirect;
            EventHandler<SocketEventArgs> OnSocketEventRedirect;
            EventHandler<SyncFileEventArgs> OnSyncFileEventRedirect;
            EventHandler<StreamEventArgs> OnStreamEventRedirect;
            /// <summary>
            /// Endpoint name used by the main-thread StartAdvertising. StartListening replaces it
            /// with the caller's user id.
            /// </summary>
            private string UserID = ca.dx.T();

            bool _disposed = false; 
            /// <summary>
            /// Only stores the client and the handlers. No Bluetooth work happens until
            /// StartListening calls InitializeServers.
            /// </summary>
            public Server(IConnectionsClient apiClient, EventHandler<ServerEventArgs> onServerEventRedirect, EventHandler<SocketEventArgs> onSocketEventRedirect, EventHandler<SyncFileEventArgs> onSyncFileEventRedirect, EventHandler<StreamEventArgs> onStreamEventRedirect)
            {
                ApiClient = apiClient;
                OnServerEventRedirect = onServerEventRedirect;
                OnSocketEventRedirect = onSocketEventRedirect;
                OnSyncFileEventRedirect = onSyncFileEventRedirect;
                OnStreamEventRedirect = onStreamEventRedirect;
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            /// <summary>
            /// _disposed is set only when disposing is true, so only an explicit Dispose tears the
            /// servers down, and at most once. Teardown errors are discarded before the base class
            /// is disposed.
            /// </summary>
            protected override void Dispose(bool disposing) 
            {
                if (_disposed) return;
                if (disposing) 
                {
                    _disposed = true; 
                    try
                    {
                        UninitializeServers();
                    }
                    catch(Exception e) { }
                }         
                base.Dispose(disposing);
            }

            //SERVER INITIALIZING
            void InitializeBT()
            {
                // All three sub-servers share the one adapter and the server-event redirect; each
                // also gets its own second handler.
                BtFile = new BtFileServer(_BluetoothAdapter, OnServerEventRedirect, OnSyncFileEventRedirect);
            }
            void FinalizeBtFile()
            {
                BtFile?.Dispose();
            }
            public void StartBtFileServer()
            {
                BtFile?.Start();
            }
            public void StopBtFileServer()
            {
                BtFile?.Stop();
            }

            void InitializeBtSocket()
            {
                //only BT as server for PToD
                BTSocket = new BtSocketServer(_BluetoothAdapter, OnServerEventRedirect, OnSocketEventRedirect);
            }
            void FinalizeBtSocket()
            {
                BTSocket?.Dispose();
            }
            void StartBtSocket()
            {
                BTSocket?.Start();
            }
            void StopBtSocket()
            {
                BTSocket?.Stop();
                // Stop is followed by clearing the stored connections, so a restarted socket
                // server begins with no entries.
                BTSocket?.ClearConnection();
            }
            void InitializeStreamServer()
            {
                BTStream = new BtStreamServer(_BluetoothAdapter, OnServerEventRedirect, OnStreamEventRedirect);
            }
            void FinalizeStreamServer()
            {
                BTStream?.Dispose();
            }
            public void StartBtStreamServer()
            {
                BTStream?.Start();
            }
            public void StopBtStreamServer()
            {
                BTStream?.Stop();
            }

            bool IsServerInitialize { get; set; }
            /// <summary>
            /// The body runs at most once per Server. The flag is set before the try, so a failure
            /// part-way is logged through CatchCase and later StartListening calls do not retry it.
            /// The socket, stream and file servers are created only when an adapter exists; the
            /// receiver callback is always created.
            /// </summary>
            private void InitializeServers()
            {
                if (!IsServerInitialize)
                {
                    IsServerInitialize = true;
                    try
                    {
                        //BT
                        Context BTContext = Xamarin.Essentials.Platform.AppContext;
                        _PermissionRequest(BTContext);
                        // A device with no adapter has no adapter name, and still gets the
                        // receiver below.
                        _BluetoothManager = (BluetoothManager)BTContext.GetSystemService(ca.dx.@as());
                        _BluetoothAdapter = _BluetoothManager.Adapter;
                        _BluetoothAdapterName = _BluetoothAdapter?.Name;

                        if (_BluetoothAdapter != null)
                        {
                            InitializeBtSocket();
                            InitializeStreamServer();
                            InitializeBT();
                            BluetoothServerInit();
                        }

                        InitializeReceiver();

                        CatchCase(ca.dx.Bu());
                    }
                    catch (Exception e)
                    {
                        CatchCase(ca.dx.BV() + e.Message);
                    }
                }
            }
            /// <summary>
            /// Disposes the socket, stream and file servers, then the receiver; the first exception
            /// silently skips the remaining steps. IsServerInitialize stays true afterwards, so a
            /// later InitializeServers call does nothing.
            /// </summary>
            public void UninitializeServers()
            {
                if (IsServerInitialize)
                {
                    try
                    {
                        FinalizeBtSocket();
                        FinalizeStreamServer();
                        FinalizeBtFile();
                        FinalizeReceiver();//api
                        BluetoothServerClean();//bt
                    }
                    catch { }
                }
            }

            /// <summary>
            /// Reads the adapter field directly, so it stays false until InitializeServers has run.
            /// </summary>
            public bool IsAdapterEnabled => _BluetoothAdapter != null && _BluetoothAdapter.IsEnabled;

            public void EnableAdapter()
            {
                AdvertisingAdapterEnable();
            }

            public void DisableAdapter()
            {
                AdvertisingAdapterDisable();
            }

            private void AdvertisingAdapterEnable()
            {
                
            }
            private void AdvertisingAdapterDisable()
            {
                
            }
            private void _PermissionRequest(Android.Content.Context BTContext)
            {
            }
            private void SocketRequest()
            {
            }
            private void SocketRelease()
            {
            }

            #region ADVERTISING NEARBY
            /// <summary>
            /// Runs only while no scan intent is held, so repeated triggers do not bind the
            /// scanning service twice. It starts adapter discovery, subscribes DataReceived to the
            /// service's static event, and binds with AutoCreate so the service is created if
            /// needed.
            /// </summary>
            private async Task BluetoothScanOn()
            {
                //service will be uninitialized at the exit
                if (BluetoothScanServiceIntent == null)
                {
                    BluetoothScanServiceIntent = new Intent(Android.App.Application.Context, typeof(Xing.BluetoothScanningService));
                    BluetoothScanServiceIntent.SetAction(BluetoothAdapter.ActionDiscoveryStarted);
                    this._BluetoothAdapter.StartDiscovery();
                    Xing.BluetoothScanningService.DataBaseStateChedk += DataReceived;
                    _ = Android.App.Application.Context.BindService(BluetoothScanServiceIntent, UserServiceConnection, Bind.AutoCreate);
                }
            }
            private async Task BluetoothScanOff()
            {
                // Teardown runs only after the service has bound, so calling this before binding
                // completes leaves the intent set and the DataReceived handler attached.
                if (hasUserServiceBinder)
                {
                    // Discovery is cancelled through the bound service before that service is
                    // stopped and unbound. The static handler is then removed, so the service no
                    // longer calls DataReceived.
                    UserServiceBinder.CancelDiscovery();
                    Android.App.Application.Context.StopService(BluetoothScanServiceIntent);
                    Android.App.Application.Context.UnbindService(UserServiceConnection);
                    Xing.BluetoothScanningService.DataBaseStateChedk -= DataReceived;
                    BluetoothScanServiceIntent = null;
                }
            }


            public bool IsBluetoothServerStarted { get; set; }
            /// <summary>
            /// StartDiscovery is posted to the main thread on every call; the started flag only
            /// records the first call. The method has no await, so it completes synchronously.
            /// </summary>
            private async Task BluetoothServerStart()
            {
                MainThread.BeginInvokeOnMainThread(() => { _BluetoothAdapter.StartDiscovery(); });
                if (IsBluetoothServerStarted == false)
                {
                    IsBluetoothServerStarted = true;
                    return;
                }
            }

            /// <summary>
            /// Only cancels adapter discovery on the main thread; IsBluetoothServerStarted is left
            /// unchanged.
            /// </summary>
            private async Task BluetoothServerStop()
            {
                MainThread.BeginInvokeOnMainThread(() => { _BluetoothAdapter.CancelDiscovery(); });

            }

            public bool IsAdvertising { get; set; }
            /// <summary>
            /// The outer Task.Run is not awaited, so the method returns before advertising starts,
            /// and failures are only logged. Advertising uses UserID as the endpoint name, with low
            /// power and a non-disruptive connection type. IsAdvertising turns true only if
            /// StartAdvertising did not throw.
            /// </summary>
            private async Task StartAdvertising()
            {
                Task.Run(async () =>
                {
                    try
                    {
                        await MainThread.InvokeOnMainThreadAsync(() =>
                        {

                            CatchCase(ca.dx.Bo());
                            AdvertisingOptions advertisingOptions = new AdvertisingOptions.Builder().SetStrategy(Strategy.P2pPointToPoint).SetDisruptiveUpgrade(false).SetLowPower(true).SetConnectionType(ConnectionType.NonDisruptive).Build();
                            // This Server is registered as the lifecycle callback, so connection
                            // requests arrive in OnConnectionInitiated.
                            ApiClient.StartAdvertising(UserID, Xing.NBSID, this, advertisingOptions);
                            IsAdvertising = true;
                        });
                    }
                    catch (Exception e) { CatchCase(ca.dx.Bp() + e.Message); }
                });
            }
            public bool IsAdvertised { get; set; }
            /// <summary>
            /// IsAdvertised is set before the await, so a call made while a start is under way
            /// returns false; a start that fails clears it again, so a later call can retry.
            /// </summary>
            public async Task<bool> SartAdvertising(string userid, string serviceid)
            {
                if (IsAdvertised == false)
                {
                    IsAdvertised = true;
                    try
                    {
                        // The SERVERLOOP entry is removed only after a successful await, so it
                        // stays after a failure.
                        SERVERLOOP.Add("StartAdvertisingAsync");
                        CatchCase(ca.dx.Bs());
                        // Unlike the main-thread StartAdvertising, this uses default power and
                        // connection options with the caller's user id and service id.
                        AdvertisingOptions advertisingOptions = new AdvertisingOptions.Builder().SetStrategy(Strategy.P2pPointToPoint).Build();
                        await ApiClient.StartAdvertisingAsync(userid, serviceid, this, advertisingOptions);
                        SERVERLOOP.Remove("StartAdvertisingAsync");
                        return true;
                    }
                    catch (Exception e) { IsAdvertised = false; CatchCase(ca.dx.Bt() + e.Message); }
                }
                return false;
            }

            /// <summary>
            /// Stops advertising and drops every endpoint connection, then clears IsAdvertised even
            /// if those calls threw. IsAdvertising is not touched here.
            /// </summary>
            public void StopAdvertising()
            {
                if (ApiClient != null && IsAdvertised == true)
                {
                    try
                    {
                        CatchCase(ca.dx.Bv());
                        ApiClient.StopAdvertising();
                        ApiClient.StopAllEndpoints();
                    }
                    catch (Exception e)
                    {
                        CatchCase(ca.dx.BW() + e.Message);
                    }
                    finally
                    {
                        IsAdvertised = false;
                    }
                }
            }
            #endregion ADVERTISING NEARBY

            #region SERVICE SIMULATION
            /// <summary>
            /// Read by the scan and service steps that run later on the thread pool, so a
            /// StopListening between the request and the start prevents the start.
            /// </summary>
            private bool IsServiceRequested { get; set; }
            public void StartListening(string userid)
            {
                // Builds the sub-servers on the first call only, while UserID is replaced on every
                // call.
                InitializeServers();
                IsServiceRequested = true;
                UserID = userid;
                // Runs on the thread pool and is not awaited. BluetoothServiceInitialize checks
                // IsServiceRequested again before starting anything.
                _ = Task.Run(BluetoothServiceInitialize);
            }
            public void StopListening()
            {
                IsServiceRequested = false;
                // The flag is cleared first, so DataReceived will not start scanning again while
                // the finalize steps run.
                _ = Task.Run(BluetoothServiceFinalize);
            }
            private void StartService()
            {
                _ = StartServerAsync();
            }
            private void StopService()
            {
                _ = StopServerAsync();
            }

            /// <summary>
            /// Goes through every ProfileType value and queries connected devices for each one
            /// outside the listed cases. Each profile has its own try block, so a profile that
            /// throws does not stop the rest.
            /// </summary>
            public void ClearConnectedDevice()
            {
                Array values = Enum.GetValues(typeof(ProfileType));
                foreach (var value in values)
                {
                    try
                    {
                        switch ((ProfileType)value)
                        {
                            case ProfileType.Headset:
                            case ProfileType.A2dp:
                            case ProfileType.Health:
                            case ProfileType.Sap:
                            case ProfileType.HidDevice:
                                break;
                            default:
                                var connectedDevices = this._BluetoothManager.GetConnectedDevices((ProfileType)value);
                                foreach (var d in connectedDevices)
                                {
                                }
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
            #endregion

            #region NearbyConnection

            /// <summary>
            /// Nearby calls this because the Server registers itself as the lifecycle callback when
            /// advertising. The remote endpoint name is treated as a user id. A known id raises an
            /// Incoming event, marked incoming or outgoing, before the connection is accepted with
            /// a new payload callback; an unknown id is rejected. Exceptions are discarded.
            /// </summary>
            public override void OnConnectionInitiated(string p0, ConnectionInfo p1)
            {
                try
                {
                    if (Xml.ClientDB.IsValidUserID(p1.EndpointName))
                    {
                        OnServerEventRedirect?.Invoke(this,
                            new ServerEventArgs()
                            {
                                EventSource = p1.IsIncomingConnection ? ServerEventSource.ApiServerIncoming : ServerEventSource.ApiServerOutgoing,
                                EventType = ServerEventTypes.Incoming,
                                UserID = p1.EndpointName,
                                NBID = p0,
                                Value = true,
                            });

                        PayloadCallbacksClass payload = new PayloadCallbacksClass(OnSocketEventRedirect);
                        ApiClient.AcceptConnection(p0, payload);
                    }
                    else
                    {
                        ApiClient.RejectConnection(p0);
                    }
                }
                catch (Exception e) { }
            }
            /// <summary>
            /// StatusOk and already-connected both report Connected with Value true; every other
            /// status code reports Connected with Value false.
            /// </summary>
            public override void OnConnectionResult(string p0, ConnectionResolution p1)
            {
                switch (p1.Status.StatusCode)
                {
                    case ConnectionsStatusCodes.StatusOk:
                    case ConnectionsStatusCodes.StatusAlreadyConnectedToEndpoint:
                        OnServerEventRedirect?.Invoke(this,
                            new ServerEventArgs()
                            {
                                EventSource = ServerEventSource.ApiServerIncoming,
                                EventType = ServerEventTypes.Connected,
                                NBID = p0,
                                Value = true
                            });
                        break;
                    default:
                        OnServerEventRedirect?.Invoke(this,
                            new ServerEventArgs()
                            {
                                EventSource = ServerEventSource.ApiServerIncoming,
                                EventType = ServerEventTypes.Connected,
                                NBID = p0,
                                Value = false
                            });
                        break;
                }
                
            }
            /// <summary>
            /// A disconnect uses the same EventType and Value false as a failed connection result;
            /// only the callback path differs.
            /// </summary>
            public override void OnDisconnected(string p0)
            {
                OnServerEventRedirect?.Invoke(this,
                            new ServerEventArgs()
                            {
                                EventSource = ServerEventSource.ApiServerIncoming,
                                EventType = ServerEventTypes.Connected,
                                NBID = p0,
                                Value = false
                            });
            }
            #endregion

            #region Api - Bluetooth Receiver Callbacks
            /// <summary>
            /// Logging goes only to the console; nothing is thrown or returned.
            /// </summary>
            void CatchCase(string errMsg)
            {
                Console.WriteLine(errMsg);
            }

            NearBy.ReceiverCallBack ApiReceiverCallBack;
            private void InitializeReceiver()
            {
                // Receiver events are routed into DataReceived, the same handler the scanning
                // service feeds through its static event.
                ApiReceiverCallBack = new ReceiverCallBack(DataReceived);
            }

            private void FinalizeReceiver()
            {
                // Relies on InitializeReceiver having run. If InitializeServers threw before that,
                // the field is null, and the exception this raises is discarded by
                // UninitializeServers.
                ApiReceiverCallBack.Dispose();
            }

            /// <summary>
            /// Handles events from two sources. For scan-service events, only Incoming and the
            /// scanning-state event are acted on, and the state event also turns scanning on or
            /// off. For receiver events, Incoming from a known user is forwarded, and Incoming from
            /// an unknown user marks the LE connection by LEID through LEPacket. A timeout updates
            /// the LE connection with the event's user id. Every other event is dropped.
            /// </summary>
            private void DataReceived(object sender, ServerEventArgs e)
            {
                switch (e.EventSource)
                {
                    case ServerEventSource.BluetoothEllapsed:
                        switch (e.EventType)
                        {
                            case ServerEventTypes.BluetoothScanService_Scanning_Started:
                            case ServerEventTypes.BluetoothScanService_Scanning_Triggered:
                                break;
                            case ServerEventTypes.Incoming:
                                OnServerEventRedirect?.Invoke(this, e);
                                break;
                            case ServerEventTypes.BluetoothScanService_Scanning_Started_Stated:
                                // A true Value starts scanning only while listening is requested
                                // and SartAdvertising has set IsAdvertised. A false Value stops
                                // scanning only after listening has been stopped. The event is
                                // forwarded in both cases.
                                if ((bool)e.Value)
                                {
                                    if (IsServiceRequested && IsAdvertised) _ = Task.Run(BluetoothScanOn);
                                }
                                else
                                {
                                    if (IsServiceRequested == false)
                                        _ = Task.Run(BluetoothScanOff);
                                }
                                OnServerEventRedirect?.Invoke(this, e);
                                break;
                            case ServerEventTypes.BluetoothScanService_Scanned:
                            case ServerEventTypes.BluetoothScanService_Scanning_Ended:
                            default:
                                break;
                        }
                        break;

                    case ServerEventSource.ApiReceiver:
                        switch (e.EventType)
                        {
                            case ServerEventTypes.Incoming:
                                {
                                    if (Xml.ClientDB.IsValidUserID(e.UserID))
                                    {
                                        OnServerEventRedirect?.Invoke(this, e);
                                    }
                                    else
                                    {
                                        LEPacket.UpdateConnection(ca.dx.Bw(), ca.dx.T(), ca.dx.T(), e.LEID, null, true, true, true);
                                    }
                                }
                                break; 
                            case ServerEventTypes.ConnectedTimeout:
                                LEPacket.UpdateConnection(ca.dx.Bw(), e.UserID, ca.dx.T(), e.LEID, null, true, true, true);
                                break;
                        }
                        break;
                }
            }
            #endregion

            #region BLUETOOTH SERVER

            private void BluetoothServerInit()
            {
            }
            private void BluetoothServerClean()
            {
            }
            private void AdvertisingStart(string name)
            {
            }

            /// <summary>
            /// BluetoothServerStart is not awaited, but it has no await inside, so it finishes
            /// before StartService starts the server without waiting for it.
            /// </summary>
            private async Task BluetoothServiceInitialize()
            {
                if (IsServiceRequested)
                {
                    BluetoothServerStart();
                    StartService();
                }
            }
            /// <summary>
            /// Stops the server service first, then the scanning service, then adapter discovery.
            /// The scan teardown does anything only once the service binder exists.
            /// </summary>
            private async Task BluetoothServiceFinalize()
            {
                StopService();
                await BluetoothScanOff();
                await BluetoothServerStop();
            }
            
            /// <summary>
            /// The guards prevent restarting discovery that is already running and starting it on a
            /// disabled adapter.
            /// </summary>
            public void StartBluetoothDiscovery()
            {
                if (_BluetoothAdapter != null && _BluetoothAdapter.IsEnabled == true && _BluetoothAdapter.IsDiscovering == false)
                {
                    _BluetoothAdapter.StartDiscovery();
                }
            }
            /// <summary>
            /// Cancels only discovery that is running on an enabled adapter.
            /// </summary>
            public void StopBluetoothDiscovery()
            {
                if (_BluetoothAdapter != null && _BluetoothAdapter.IsEnabled == true && _BluetoothAdapter.IsDiscovering == true)
                {
                    _BluetoothAdapter.CancelDiscovery();
                }
            }

            public void ScanPairedDevices()
            {
                if (this._BluetoothAdapter != null && _BluetoothAdapter.IsEnabled == true)
                {
                    var devs = _BluetoothAdapter.BondedDevices;
                    if (devs != null && devs.Count > 0)
                    {
                        foreach (var b in devs)
                        {

                        }
                    }
                        
                }
                    
            }
            #endregion

            /// <summary>
            /// One instance is created for each accepted connection. Each gets its own PACKAGE,
            /// built with only the socket handler and no server handler.
            /// </summary>
            private class PayloadCallbacksClass : PayloadCallback
            {
                private PACKAGE Package;

                public PayloadCallbacksClass(EventHandler<SocketEventArgs> socketListener)
                {
                    Package = new PACKAGE(null, socketListener);
                }

                public override void OnPayloadReceived(string p0, Payload p1)
                {
                    // Only byte payloads are passed to ProcessPacket; file and stream payloads,
                    // and transfer updates, are ignored.
                    if (p1.PayloadType == Payload.Type.Bytes)
                    {
                        Package.ProcessPacket(p0, 255, p1.AsBytes(), ServerEventSource.ApiPayload, false);
                    }
                }

                public override void OnPayloadTransferUpdate(string p0, PayloadTransferUpdate p1)
                {
                }
            }
        }
        #endregion NearBy.Server
    }
}
