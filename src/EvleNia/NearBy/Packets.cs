using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvleNia.android;
using Xamarin.Forms;

namespace EvleNia
{
    /// <summary>The type of a packet.</summary>
    public enum PT
    {
        JSON,
    }

    /// <summary>
    /// Offsets in the short packet written to a Bluetooth socket: a one-byte length, the packet
    /// number and the command, then the data.
    /// </summary>
    public static class PAYLOAD
    {
        public const int DATA_LENGTH = 0;
        public const int PACKET_NUMBER = 1;
        public const int COMMAND = 2;
        public const int DATA = 3;
        /// <summary>The length of the header before DATA.</summary>
        public const int HEADER_STUFF = 3;
    }

    /// <summary>
    /// A packet with an 8-byte header: UInt16 id, UInt16 type, Int32 length of the content.
    /// </summary>
    public class BTPACKET
    {
        public const int HEADER_LENGTH = 8;

        public string ID { get; set; }
        public string Address { get; set; }
        public PT Type { get; set; }
        public int Length { get; set; }
        /// <summary>How much of the content has been read.</summary>
        public int Position { get; set; }
        public byte[] Content { get; set; }

        public byte[] Header
        {
            get
            {
                var header = new byte[HEADER_LENGTH];
                BitConverter.GetBytes(ushort.TryParse(ID, out var id) ? id : (ushort)0).CopyTo(header, 0);
                BitConverter.GetBytes((ushort)Type).CopyTo(header, 2);
                BitConverter.GetBytes(Length).CopyTo(header, 4);
                return header;
            }
        }
    }

    /// <summary>A packet to send over Nearby: the BTPACKET header and the content, cut in chunks.</summary>
    public class PACKET : BTPACKET
    {
        public byte[] Data
        {
            get
            {
                var data = new byte[HEADER_LENGTH + Length];
                Header.CopyTo(data, 0);
                if (Length > 0)
                    Buffer.BlockCopy(Content, 0, data, HEADER_LENGTH, Length);
                return data;
            }
        }

        public byte[] Chunk(byte[] buffer, int start, int count)
        {
            var chunk = new byte[count];
            Buffer.BlockCopy(buffer, start, chunk, 0, count);
            return chunk;
        }
    }

    /// <summary>
    /// Receives what PACKET sends: it joins the payloads of each sender into packets and hands
    /// each whole packet to the socket-event handler.
    /// </summary>
    public class PACKAGE
    {
        readonly EventHandler<ServerEventArgs> OnServerEvent;
        readonly EventHandler<SocketEventArgs> OnSocketEvent;
        readonly Dictionary<string, BTPACKET> receiving = new Dictionary<string, BTPACKET>();

        public PACKAGE(EventHandler<ServerEventArgs> serverEvent, EventHandler<SocketEventArgs> socketEvent)
        {
            OnServerEvent = serverEvent;
            OnSocketEvent = socketEvent;
        }

        /// <summary>
        /// Takes the next payload from address. A payload that starts a packet begins with its
        /// header; one shorter than a header is dropped. With notify, the server-event handler
        /// is told that data came from source.
        /// </summary>
        public void ProcessPacket(string address, int port, byte[] bytes, NearBy.ServerEventSource source, bool notify)
        {
            var done = new List<BTPACKET>();
            lock (receiving)
            {
                int offset = 0;
                while (offset < bytes.Length)
                {
                    if (!receiving.TryGetValue(address, out var packet))
                    {
                        if (bytes.Length - offset < BTPACKET.HEADER_LENGTH)
                            break;
                        packet = new BTPACKET
                        {
                            ID = BitConverter.ToUInt16(bytes, offset).ToString(),
                            Address = address,
                            Type = (PT)BitConverter.ToUInt16(bytes, offset + 2),
                            Length = BitConverter.ToInt32(bytes, offset + 4),
                        };
                        packet.Content = new byte[Math.Max(packet.Length, 0)];
                        offset += BTPACKET.HEADER_LENGTH;
                        receiving[address] = packet;
                    }
                    int count = Math.Min(packet.Content.Length - packet.Position, bytes.Length - offset);
                    Buffer.BlockCopy(bytes, offset, packet.Content, packet.Position, count);
                    packet.Position += count;
                    offset += count;
                    if (packet.Position == packet.Content.Length)
                    {
                        receiving.Remove(address);
                        done.Add(packet);
                    }
                }
            }
            foreach (var packet in done)
            {
                if (notify)
                    OnServerEvent?.Invoke(this, new ServerEventArgs { EventSource = source, EventType = ServerEventTypes.BtDataReceived, NBID = address });
                OnSocketEvent?.Invoke(this, new SocketEventArgs { SenderIP = address, SenderPort = port, TypeOfEvent = packet.Type, PacketLength = packet.Length, PacketObject = packet.Content });
            }
        }

        /// <summary>Sends as NearBy.SendAsync does, through the NearBy the platform registered.</summary>
        public Task<bool> WriteNBSocketAsync(string userid, string address, PT packetType, byte[] json)
            => DependencyService.Get<INearBy>().SendAsync(userid, address, packetType, json);
    }

    public enum SyncFilePacketType
    {
        UNKNOWN,
    }

    public enum ActionTypes
    {
        TransferToOtherApp,
        SyncFileExit,
    }

    public enum ProcessLog
    {
        OpenFileDescriptorSucceeded,
    }

    /// <summary>A file a transfer serves: its content URI, display name and MIME type.</summary>
    public interface IDocumentFile
    {
        Android.Net.Uri Uri { get; }
        string Name { get; }
        string Type { get; }
    }

    /// <summary>
    /// A packet of the file transfer. On the wire: a 17-byte header ([0] type, [1..8] Int64 index,
    /// [9..12] Int32 count, [13..16] Int32 data length) and the data.
    /// </summary>
    public class SyncFilePacket
    {
        public const int HEADER_LENGTH = 17;

        public SyncFilePacketType Type { get; set; }
        public long Index { get; set; }
        public int Count { get; set; }
        public int DataLength { get; set; }
        public byte[] Data { get; set; }

        public ActionTypes Action { get; set; }
        public string ApplicationName { get; set; }
        public string ClientFile { get; set; }
        public string DownloadUserAddress { get; set; }
        public string DownloadUserName { get; set; }
        public TimeSpan ElapsedTime { get; set; }
        public IDocumentFile FileDescriptor { get; set; }
        public string Filepath { get; set; }
        public bool FinasReceiver { get; set; }
        public ProcessLog Logo { get; set; }
        public byte[] MediaObject { get; set; }
        public string MediaProvider { get; set; }
        public bool MessageSupported { get; set; }
        public string MetaData { get; set; }
        public string MimeType { get; set; }
        public bool NoMeta { get; set; }
        public bool NoThumbnail { get; set; }
        public bool ProcessOnServer { get; set; }
        public long TotalFileLength { get; set; }
        public long TransferredBytes { get; set; }
        public Java.IO.File TransferringFile { get; set; }
        /// <summary>The packet's content, as the transfer names it: the data sent after the header.</summary>
        public byte[] Value { get => Data; set => Data = value; }

        public string ConvertStringTime(TimeSpan time) => time.ToString(@"hh\:mm\:ss");

        public byte[] ToBytes()
        {
            var data = Data ?? Array.Empty<byte>();
            var bytes = new byte[HEADER_LENGTH + data.Length];
            bytes[0] = (byte)Type;
            BitConverter.GetBytes(Index).CopyTo(bytes, 1);
            BitConverter.GetBytes(Count).CopyTo(bytes, 9);
            BitConverter.GetBytes(data.Length).CopyTo(bytes, 13);
            data.CopyTo(bytes, HEADER_LENGTH);
            return bytes;
        }

        public override string ToString() => $"{Type} {Action} #{Index} {Count} {DataLength} {ClientFile}";
    }

    public static class Hypertext
    {
        /// <summary>How long a Bluetooth read waits, in milliseconds.</summary>
        public const int BT_READ_TIMEOUT = 5000;
    }

    public static class DEBUG
    {
        public static void Write(string message) => System.Diagnostics.Debug.WriteLine(message);
    }

    public static class Utility
    {
        /// <summary>Two hex digits a byte: {0x0A, 0xFF} gives "0AFF".</summary>
        public static string ByteToHexString(byte[] bytes) => Convert.ToHexString(bytes);

        /// <summary>The bytes as UTF-8 text, for the log.</summary>
        public static string ToUtf8String(this byte[] bytes) => System.Text.Encoding.UTF8.GetString(bytes);
    }
}
