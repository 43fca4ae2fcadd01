/*
 * Defines the event kinds and payloads that travel from the peer-to-peer layer to the app. A
 * ServerEventArgs reports a state change, tagged with a ServerEventTypes value and whichever ids
 * apply. A SocketEventArgs carries one whole received packet, and SyncFileEventArgs and
 * StreamEventArgs serve the file and stream channels of INearBy. PACKAGE.ProcessPacket is one
 * producer: for each completed packet it may raise BtDataReceived with NBID set to the sender's
 * address, and then raises a SocketEventArgs.
 */
using System;
using EvleNia.android;

namespace EvleNia
{
    public enum ServerEventTypes
    {
        Incoming,
        Connected,
        ConnectedTimeout,
        ConnectTo,
        ExchangeServerState,
        UUID,
        BT_STATE,
        BtConnected,
        BtDataReceived,
        BtDeviceWriting,
        BtDeviceWritingToMe,
        BTConnectionLost,
        BTServerStarted,
        BTTransferError,
        BluetoothScanService_Scanned,
        BluetoothScanService_Scanning_Ended,
        BluetoothScanService_Scanning_Started,
        BluetoothScanService_Scanning_Started_Stated,
        BluetoothScanService_Scanning_Triggered,
        NEARBY_PEER,
        NEARBY_LOST,
        NEARBY_ERROR,
        NEARBY_CONNECTOR_FOUND,
        NEARBY_CONNECTOR_FOUND_DESKTOP,
        NEARBY_CONNECTOR_LOST,
        NEARBY_CONNECTED_NOTIFICATION,
        NEARBY_CONNECTED_RESULT,
        NEARBY_CONNECTED_CONNECTION_FAIL,
        NEARBY_CONNECTED_CONNECTION_TIMEOUT,
        NEARBY_REQUIRE_BLUETOOTH,
        POOR_BT_NETWORK_CONNECTION,
        SET_CONNECTION_IS_WORKING,
        SET_CONNECTION_REFRESH,
        STREAM_SPEAK,
    }

    /// <summary>What a server of NearBy tells the app: a peer found or lost, a connection, a state.</summary>
    public class ServerEventArgs : EventArgs
    {
        public NearBy.ServerEventSource EventSource { get; set; }
        /// <summary>
        /// The event type tells a handler which of the ids and values below were filled in.
        /// </summary>
        public ServerEventTypes EventType { get; set; }
        public string UserID { get; set; }
        /// <summary>The Nearby endpoint id.</summary>
        public string NBID { get; set; }
        /// <summary>The Bluetooth address.</summary>
        public string BTID { get; set; }
        /// <summary>The service id.</summary>
        public string SID { get; set; }
        /// <summary>The Bluetooth LE id.</summary>
        public string LEID { get; set; }
        public object Value { get; set; }
        public object Value2 { get; set; }
    }

    /// <summary>A packet a peer sent.</summary>
    public class SocketEventArgs : EventArgs
    {
        /// <summary>
        /// PACKAGE.ProcessPacket sets this to the same address it puts in NBID, and sets SenderPort
        /// to the port it was given.
        /// </summary>
        public string SenderIP { get; set; }
        public int SenderPort { get; set; }
        public PT TypeOfEvent { get; set; }
        /// <summary>
        /// PacketLength is the length read from the packet header. PacketObject holds that many
        /// bytes, or is empty when the header gave a negative length, so the two can disagree.
        /// </summary>
        public int PacketLength { get; set; }
        public byte[] PacketObject { get; set; }
    }

    public enum SyncFileEventTypes
    {
        SFE_PAKCET_RECEIVED,
        SFT_NB_RECEIVE_PROTOCOL_ERROR,
    }

    public class SyncFileEventArgs : EventArgs
    {
        public SyncFileEventTypes TypeOfEvent { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// Packet is the SyncFilePacket this event concerns.
        /// </summary>
        public SyncFilePacket Packet { get; set; }
    }

    public enum StreamEventTypes
    {
        SocketPacket,
    }

    public class StreamEventArgs : EventArgs
    {
        public string Address { get; set; }
        public StreamEventTypes TypeOfEvent { get; set; }
        public byte[] Packet { get; set; }
        public int Length { get; set; }
        public bool Status { get; set; }
    }
}
