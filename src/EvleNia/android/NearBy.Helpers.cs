using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using Xamarin.Forms;

[assembly: Dependency(typeof(EvleNia.android.NearBy))]

namespace EvleNia.android
{
    // The members the pieces of NearBy use that none of them declares.
    public partial class NearBy
    {
        static readonly string tag = nameof(NearBy) + ": ";

        /// <summary>Calls of GC in NearBy: the hidden strings of dx, and System.GC's SuppressFinalize.</summary>
        public static class GC
        {
            public static void SuppressFinalize(object obj) => System.GC.SuppressFinalize(obj);

            /// <summary>Strings hidden from a reader: T returns what it is given.</summary>
            public static class dx
            {
                public static string T(string text) => text;
            }
        }

        public enum ServerEventSource
        {
            ApiPayload,
            ApiReceiver,
            ApiServerIncoming,
            ApiServerOutgoing,
            BluetoothEllapsed,
            BtClient,
            BtServer,
            BT_STREAM,
            BTTransfer,
            DeviceServer,
            EV_SOURCE_SERVER,
            NEARBY,
            NEARBY_ACCOUNT_IS_NULL,
            NEARBY_BLUETOOTH_CLASSIC,
            NEARBY_CONNECTED,
            NEARBY_CONNECTOR,
            ServerTransfer,
        }

        public partial class Server
        {
            List<string> SERVERLOOP = new List<string>();
            Intent BluetoothScanServiceIntent;
            // Nothing binds the scanning service here: BindService is handed no connection.
            IServiceConnection UserServiceConnection;
            Xing.BluetoothScanningService.ScanBinder UserServiceBinder;
            bool hasUserServiceBinder => UserServiceBinder != null;
        }

        public partial class BtSocketServer
        {
            public byte PACKET_NUM { get; private set; }
            /// <summary>The addresses being written to.</summary>
            public Dictionary<string, string> Writing { get; } = new Dictionary<string, string>();

            /// <summary>Moves on to the next packet number after a packet of the given length went out.</summary>
            public void PushPacketNum(byte length) => PACKET_NUM++;
        }

        public partial class BtStreamServer
        {
            /// <summary>The output stream of each outgoing socket, by address.</summary>
            public IReadOnlyDictionary<string, Stream> Connections
            {
                get
                {
                    lock (oOutgoingSockets)
                        return OutgoingSockets.ToDictionary(s => s.RemoteDevice.Address, s => s.OutputStream);
                }
            }

            async Task<BTCONNECTION.RESULT> Write(BluetoothSocket socket, byte[] data, int index, int length)
            {
                try
                {
                    await socket.OutputStream.WriteAsync(data, index, length);
                    await socket.OutputStream.FlushAsync();
                    return BTCONNECTION.RESULT.Success;
                }
                catch (Exception)
                {
                    return BTCONNECTION.RESULT.General;
                }
            }
        }

        public partial class BtFileServer
        {
            readonly Dictionary<string, int> transfers = new Dictionary<string, int>();

            void Log(string message) => DEBUG.Write(message);
            void Log(string message, string value) => DEBUG.Write(message + " " + value);
            void Log(string message, int value) => DEBUG.Write(message + " " + value);

            /// <summary>Counts the transfers asked of address: 1 for the first.</summary>
            int TransferCount(string address)
            {
                lock (transfers)
                    return transfers[address] = (transfers.TryGetValue(address, out var n) ? n : 0) + 1;
            }

            /// <summary>A reply packet: the reply text, then the body.</summary>
            byte[] BuildReply(string reply, byte[] body)
            {
                var text = Encoding.UTF8.GetBytes(reply);
                var data = new byte[text.Length + (body?.Length ?? 0)];
                text.CopyTo(data, 0);
                body?.CopyTo(data, text.Length);
                return Serialize(new SyncFilePacket { Data = data }, out _);
            }

            /// <summary>Asks the local side for the file details: the sync-file handler fills the packet.</summary>
            SyncFilePacket ProcessLocally(SyncFilePacket packet)
            {
                if (packet != null)
                    OnSyncFileEventRedirect?.Invoke(this, new SyncFileEventArgs() { TypeOfEvent = SyncFileEventTypes.SFE_PAKCET_RECEIVED, Address = packet.DownloadUserAddress, Packet = packet });
                return packet;
            }

            byte[] Serialize(SyncFilePacket packet, out int length)
            {
                var bytes = packet.ToBytes();
                length = bytes.Length;
                return bytes;
            }

            /// <summary>Reads a packet from bytes as ReadPacketAsync reads it from a socket; length is its data length.</summary>
            SyncFilePacket ParsePacket(byte[] bytes, out int length)
            {
                length = 0;
                if (bytes == null || bytes.Length < SyncFilePacket.HEADER_LENGTH)
                    return null;
                var packet = new SyncFilePacket
                {
                    Type = (SyncFilePacketType)bytes[0],
                    Index = BitConverter.ToInt64(bytes, 1),
                    Count = BitConverter.ToInt32(bytes, 9),
                    DataLength = BitConverter.ToInt32(bytes, 13),
                };
                length = Math.Min(packet.DataLength, bytes.Length - SyncFilePacket.HEADER_LENGTH);
                packet.Data = bytes.Skip(SyncFilePacket.HEADER_LENGTH).Take(length).ToArray();
                return packet;
            }

            /// <summary>Listens on the socket for the packets of the transfer.</summary>
            void StartReceivingPackets(string message, ref BluetoothSocket socket, SyncFilePacket packet) => _ = ReceivePackets(socket);

            /// <summary>Writes to the connected peer; the number of bytes written, 0 when the write failed.</summary>
            public async Task<int> WriteAsync(byte[] bytes, Xing.SYNC_FILE_PARAMETER parameter)
                => await WriteAsync(bytes, parameter.PACKET_TIMEOUT) ? bytes.Length : 0;
        }
    }

    static class NearByExtensions
    {
        /// <summary>The connection to the address, or null.</summary>
        public static NearBy.BTCONNECTION GET(this List<NearBy.BTCONNECTION> connections, string address)
        {
            lock (connections)
                return connections.FirstOrDefault(c => c.BTID == address);
        }

        public static void Write(this BluetoothSocket socket, byte[] bytes) => socket.Write(bytes, 0, bytes.Length);

        public static void Write(this BluetoothSocket socket, byte[] bytes, int offset, int count)
        {
            socket.OutputStream.Write(bytes, offset, count);
            socket.OutputStream.Flush();
        }
    }
}
