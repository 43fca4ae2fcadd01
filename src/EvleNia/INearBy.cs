/*
 * Declares the contract through which shared code drives peer-to-peer links on the platform.
 * Initialize takes the two handlers that server events and received packets come back through. The
 * remaining members cover the adapter and advertising, a Bluetooth file-sync server and client, a
 * Bluetooth stream channel with voice volume and mute, Nearby sends, classic discovery, and
 * Bluetooth LE scanning, verification, sockets and stream. The file and stream channels also
 * report through their own events, OnSyncFileEvent and OnStreamReceived.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvleNia
{
    /// <summary>Nearby Connections and the Bluetooth socket, stream and file servers of the platform.</summary>
    public interface INearBy
    {
        /// <summary>
        /// This is the same pair of handlers that the PACKAGE constructor takes.
        /// </summary>
        void Initialize(EventHandler<ServerEventArgs> serverevent, EventHandler<SocketEventArgs> socketevent);
        bool IsEnabled { get; }
        void EnableAdapter();
        bool IsAdvertised { get; }
        void StartListen(string userid);
        void StopListen();

        event EventHandler<SyncFileEventArgs> OnSyncFileEvent;
        void StartBtFileServer();
        void StopBtFileServer();
        bool IsSyncFileServerConnected { get; }
        Task<bool> SyncFileClientConnect(string address);
        void SyncFileClientDisconnect(string address);
        void SyncFileServerListeningStart(string address, XingXing.SYNC_FILE_PARAMETER parameter);
        void SyncFileServerListeningStop();
        /// <summary>
        /// timeout defaults to 100 here, while BtFile_WriteAsync has no default and needs one
        /// passed.
        /// </summary>
        Task<bool> SyncFileClientWriteAsync(byte[] bytes, int timeout = 100);
        Task<bool> BtFile_Connect_2(string address);
        Task<bool> BtFile_WriteAsync(byte[] bytes, int timeout);

        /// <summary>
        /// json is optional, so a packet of only a type can be written.
        /// </summary>
        Task<bool> WriteBTSocketAsync(string address, PT packetType, byte[] json = null);

        event EventHandler<StreamEventArgs> OnStreamReceived;
        void StartBTStreamServer();
        void StopBTStreamServer();
        Task<bool> ConnectBTStreamServer(string address);
        Task<bool> BTStream_Connect(string address);
        void DisconnectBTStreamServer(string address);
        void SetVoipBTStreamVolume(float vol);
        void SetVoipBTStreamMute(bool isMute);
        void VoipBTStreamStartListening(string userid, string address);
        void VoipBTStreamStopListening();
        Task WriteBTStreamAsync(string address, byte[] bytes);

        /// <summary>
        /// Unlike SendAsync, json may be left out here.
        /// </summary>
        Task<bool> WriteNBSocketAsync(string userid, string address, PT packetType, byte[] json = null);
        /// <summary>
        /// PACKAGE.WriteNBSocketAsync forwards to this member of the INearBy registered with
        /// DependencyService.
        /// </summary>
        Task<bool> SendAsync(string userid, string address, PT packetType, byte[] json);

        bool IsInDiscovery { get; }
        void StartDiscovery();
        void StartDiscovery(string serviceid);
        void CancelDiscovery();

        void StartLEScanning();
        void StopLEScanning();
        void StartLEOpportunisticScanning();
        string LeGetNotVerify();
        bool LeIsVerified(string address);
        void LeStartVerify(string address);
        Task<bool> WriteLESocketAsync(string address, PT packetType, byte[] json = null);
        /// <summary>
        /// This overload writes raw bytes, while the one above takes a packet type and optional
        /// json.
        /// </summary>
        Task<bool> WriteLESocketAsync(string address, byte[] bytes);
        Task<bool> ReadLESocketAsync(string address);
        Task<byte[]> GetLESocketAsync(string address);
        Task<bool> ConnectLESocketAsync(string address);
        Task<bool> DisconnectLESocketAsync(string address);
        void RemoveLEConnection(string leid);
        List<string> GetUnknownLEConnection();
        void UpdateLEConnection(string userid, string address);
        Task<bool> ConnectLEStreamServer(string address);
        void DisconnectLEStreamServer();
        Task<bool> WriteLEStreamAsync(byte[] bytes);
    }
}
