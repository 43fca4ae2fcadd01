// Stand-in for Xam.WebRtc.Android (the libwebrtc binding), in-process: a factory makes peer
// connections; an offer or answer carries the connection's ICE user fragment, which pairs two peer
// connections of this process once both have their local and remote descriptions and one has the
// other's candidate. Candidates, gathering, ICE and connection states are raised on the observer
// as libwebrtc does, on one signaling thread; a data channel is announced to the other side under
// its label, and Send delivers a copy of the bytes there; Close closes both ends.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Content;
using Java.Nio;

namespace Xam.WebRtc.Android
{
    /// <summary>libwebrtc's signaling thread: operations and callbacks of every connection, in order.</summary>
    static class SignalingThread
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        static SignalingThread()
        {
            new Thread(() =>
            {
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception e) { Console.Error.WriteLine("signaling thread: " + e); }
                }
            }) { IsBackground = true, Name = "signaling" }.Start();
        }

        public static void Post(Action action) => queue.Add(action);
    }

    public interface ISdpObserver : IDisposable
    {
        void OnCreateSuccess(SessionDescription sdp);
        void OnSetSuccess();
        void OnCreateFailure(string error);
        void OnSetFailure(string error);
    }

    public class SessionDescription : Java.Lang.Object
    {
        public enum SdpType
        {
            Offer,
            Pranswer,
            Answer,
        }

        public SessionDescription(SdpType type, string description)
        {
            Type = type;
            Description = description;
        }

        public SdpType Type { get; }
        public string Description { get; }
    }

    public class IceCandidate : Java.Lang.Object
    {
        public IceCandidate(string sdpMid, int sdpMLineIndex, string sdp)
        {
            SdpMid = sdpMid;
            SdpMLineIndex = sdpMLineIndex;
            Sdp = sdp;
        }

        public string SdpMid { get; }
        public int SdpMLineIndex { get; }
        public string Sdp { get; }
    }

    public class MediaConstraints : Java.Lang.Object
    {
    }

    public abstract class MediaSource : Java.Lang.Object
    {
    }

    public class AudioSource : MediaSource
    {
    }

    public abstract class MediaStreamTrack : Java.Lang.Object
    {
        readonly string id;

        protected MediaStreamTrack(string id) { this.id = id; }

        internal bool Enabled { get; private set; } = true;

        public string Id() => id;

        public bool SetEnabled(bool enable)
        {
            Enabled = enable;
            return true;
        }
    }

    public class AudioTrack : MediaStreamTrack
    {
        internal AudioTrack(string id, AudioSource source) : base(id) { Source = source; }

        internal AudioSource Source { get; }

        /// <summary>The gain of the source, 0 to 10.</summary>
        internal double Volume { get; private set; } = 1;

        public void SetVolume(double volume) => Volume = volume;
    }

    public class MediaStream : Java.Lang.Object
    {
        public IList<AudioTrack> AudioTracks { get; } = new List<AudioTrack>();
    }

    public class RtpSender : Java.Lang.Object
    {
        internal RtpSender(MediaStreamTrack track) { Track = track; }

        internal MediaStreamTrack Track { get; }
    }

    public class RtpReceiver : Java.Lang.Object
    {
    }

    public class RtpTransceiver : Java.Lang.Object
    {
    }

    public class CandidatePairChangeEvent : Java.Lang.Object
    {
    }

    public class PeerConnectionFactory : Java.Lang.Object
    {
        /// <summary>
        /// Does nothing in this stub, unlike libwebrtc, which loads and initializes its native
        /// library here; factories here work whether or not it was called.
        /// </summary>
        public static void Initialize(InitializationOptions options) { }

        public sealed class InitializationOptions : Java.Lang.Object
        {
            public static Builder InvokeBuilder(Context applicationContext) => new Builder();

            public sealed class Builder : Java.Lang.Object
            {
                public Builder SetEnableInternalTracer(bool enable) => this;
                public InitializationOptions CreateInitializationOptions() => new InitializationOptions();
            }
        }

        public class Options : Java.Lang.Object
        {
            public bool DisableNetworkMonitor { get; set; }
            public bool DisableEncryption { get; set; }
        }

        public static Builder InvokeBuilder() => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            /// <summary>
            /// The options are dropped in this stub, unlike libwebrtc, which applies them to the
            /// factory and the connections it makes.
            /// </summary>
            public Builder SetOptions(Options options) => this;
            public PeerConnectionFactory CreatePeerConnectionFactory() => new PeerConnectionFactory();
        }

        /// <summary>
        /// The configuration, ICE servers included, is ignored in this stub, unlike libwebrtc,
        /// which gathers candidates through those servers; here each connection gathers one host
        /// candidate naming its own ufrag.
        /// </summary>
        public PeerConnection CreatePeerConnection(PeerConnection.RTCConfiguration rtcConfig, PeerConnection.IObserver observer) => new PeerConnection(observer);

        public AudioSource CreateAudioSource(MediaConstraints constraints) => new AudioSource();

        public AudioTrack CreateAudioTrack(string id, AudioSource source) => new AudioTrack(id, source);
    }

    public class DataChannel : Java.Lang.Object
    {
        public enum State
        {
            Connecting,
            Open,
            Closing,
            Closed,
        }

        public class Init : Java.Lang.Object
        {
            public int Id { get; set; } = -1;
        }

        public class Buffer : Java.Lang.Object
        {
            public Buffer(ByteBuffer data, bool binary)
            {
                Data = data;
                Binary = binary;
            }

            public ByteBuffer Data { get; set; }
            public bool Binary { get; set; }
        }

        public interface IObserver : IDisposable
        {
            /// <summary>
            /// Never called in this stub, since Send buffers nothing, unlike libwebrtc, which
            /// reports each change of the channel's buffered amount.
            /// </summary>
            void OnBufferedAmountChange(long previousAmount);
            void OnStateChange();
            void OnMessage(Buffer buffer);
        }

        readonly string label;
        State state;
        IObserver observer;

        internal DataChannel(string label, State state)
        {
            this.label = label;
            this.state = state;
        }

        /// <summary>The other side's end of this channel, once the connection announced it.</summary>
        internal DataChannel Remote { get; set; }

        public string Label() => label;

        public State InvokeState() => state;

        public void RegisterObserver(IObserver observer) => this.observer = observer;

        public void UnregisterObserver() => observer = null;

        internal void SetState(State newState)
        {
            if (state == newState)
                return;
            state = newState;
            SignalingThread.Post(() => observer?.OnStateChange());
        }

        /// <summary>Sends a copy of the buffer's remaining bytes to the other side; false unless open.</summary>
        public bool Send(Buffer buffer)
        {
            var remote = Remote;
            if (state != State.Open || remote == null)
                return false;
            var bytes = new byte[buffer.Data.Remaining()];
            buffer.Data.Get(bytes);
            bool binary = buffer.Binary;
            SignalingThread.Post(() => remote.observer?.OnMessage(new Buffer(ByteBuffer.Wrap(bytes), binary)));
            return true;
        }

        public void Close()
        {
            if (state == State.Closed)
                return;
            SetState(State.Closed);
            Remote?.SetState(State.Closed);
        }
    }

    public class PeerConnection : Java.Lang.Object
    {
        public enum IceConnectionState { New, Checking, Connected, Completed, Failed, Disconnected, Closed }
        public enum PeerConnectionState { New, Connecting, Connected, Disconnected, Failed, Closed }
        public enum IceGatheringState { New, Gathering, Complete }
        public enum SignalingState { Stable, HaveLocalOffer, HaveLocalPranswer, HaveRemoteOffer, HaveRemotePranswer, Closed }
        public enum TlsCertPolicy { TlsCertPolicySecure, TlsCertPolicyInsecureNoCheck }

        public interface IObserver : IDisposable
        {
            void OnSignalingChange(SignalingState newState);
            void OnIceConnectionChange(IceConnectionState newState);
            void OnConnectionChange(PeerConnectionState newState);
            void OnIceConnectionReceivingChange(bool receiving);
            void OnIceGatheringChange(IceGatheringState newState);
            void OnIceCandidate(IceCandidate candidate);
            void OnIceCandidatesRemoved(IceCandidate[] candidates);
            void OnSelectedCandidatePairChanged(CandidatePairChangeEvent e);
            void OnAddStream(MediaStream stream);
            void OnRemoveStream(MediaStream stream);
            void OnDataChannel(DataChannel dataChannel);
            void OnRenegotiationNeeded();
            void OnAddTrack(RtpReceiver receiver, MediaStream[] mediaStreams);
            void OnTrack(RtpTransceiver transceiver);
        }

        public class IceServer : Java.Lang.Object
        {
            IceServer() { }

            public string Url { get; private set; }
            public string Username { get; private set; }
            public string Password { get; private set; }

            public static Builder InvokeBuilder(string url) => new Builder(url);

            public sealed class Builder : Java.Lang.Object
            {
                readonly IceServer server = new IceServer();

                internal Builder(string url) { server.Url = url; }

                public Builder SetUsername(string username) { server.Username = username; return this; }
                public Builder SetPassword(string password) { server.Password = password; return this; }
                public Builder SetTlsCertPolicy(TlsCertPolicy policy) => this;
                public IceServer CreateIceServer() => server;
            }
        }

        public class RTCConfiguration : Java.Lang.Object
        {
            public RTCConfiguration(IList<IceServer> iceServers) { IceServers = iceServers; }

            public IList<IceServer> IceServers { get; }
        }

        // The connections of this process by their ICE user fragment.
        static readonly ConcurrentDictionary<string, PeerConnection> connections = new ConcurrentDictionary<string, PeerConnection>();

        readonly IObserver observer;
        readonly string ufrag = Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly List<DataChannel> channels = new List<DataChannel>();
        readonly List<IceCandidate> remoteCandidates = new List<IceCandidate>();
        readonly List<RtpSender> senders = new List<RtpSender>();
        SessionDescription local, remote;
        string remoteUfrag;
        PeerConnection peer;
        PeerConnectionState state = PeerConnectionState.New;
        bool gathered;

        internal PeerConnection(IObserver observer)
        {
            this.observer = observer;
            connections[ufrag] = this;
        }

        public PeerConnectionState ConnectionState() => state;

        string Sdp(SessionDescription.SdpType type)
        {
            // An answer takes the media sections of the offer; an offer those this side has.
            bool audio, data;
            lock (channels)
            {
                audio = senders.Count > 0 || (type == SessionDescription.SdpType.Answer && remote != null && remote.Description.Contains("m=audio"));
                data = channels.Count > 0 || (type == SessionDescription.SdpType.Answer && remote != null && remote.Description.Contains("m=application"));
            }
            var sdp = new StringBuilder("v=0\r\no=- " + ufrag + " 2 IN IP4 127.0.0.1\r\ns=-\r\nt=0 0\r\n");
            if (audio)
                sdp.Append("m=audio 9 UDP/TLS/RTP/SAVPF 111\r\na=rtpmap:111 opus/48000/2\r\n");
            if (data)
                sdp.Append("m=application 9 UDP/DTLS/SCTP webrtc-datachannel\r\na=sctp-port:5000\r\n");
            sdp.Append("a=ice-ufrag:" + ufrag + "\r\na=setup:" + (type == SessionDescription.SdpType.Offer ? "actpass" : "active") + "\r\n");
            return sdp.ToString();
        }

        void CreateDescription(ISdpObserver sdpObserver, SessionDescription.SdpType type)
            => SignalingThread.Post(() =>
            {
                if (state == PeerConnectionState.Closed)
                    sdpObserver.OnCreateFailure("The peer connection is closed.");
                else if (type == SessionDescription.SdpType.Answer && remote == null)
                    sdpObserver.OnCreateFailure("CreateAnswer can't be called before SetRemoteDescription.");
                else
                    sdpObserver.OnCreateSuccess(new SessionDescription(type, Sdp(type)));
            });

        public void CreateOffer(ISdpObserver observer, MediaConstraints constraints) => CreateDescription(observer, SessionDescription.SdpType.Offer);

        public void CreateAnswer(ISdpObserver observer, MediaConstraints constraints) => CreateDescription(observer, SessionDescription.SdpType.Answer);

        /// <summary>Takes the description as this side's; gathering then starts.</summary>
        public void SetLocalDescription(ISdpObserver sdpObserver, SessionDescription sdp)
            => SignalingThread.Post(() =>
            {
                if (state == PeerConnectionState.Closed)
                {
                    sdpObserver.OnSetFailure("The peer connection is closed.");
                    return;
                }
                // Neither description setter raises OnSignalingChange in this stub, unlike
                // libwebrtc, which reports each signaling state change as descriptions are set;
                // here it is raised only from Close.
                local = sdp;
                sdpObserver.OnSetSuccess();
                if (!gathered)
                {
                    gathered = true;
                    SignalingThread.Post(() =>
                    {
                        observer.OnIceGatheringChange(IceGatheringState.Gathering);
                        observer.OnIceCandidate(new IceCandidate("0", 0, "candidate:1 1 udp 2122260223 " + ufrag + ".local 9 typ host generation 0 ufrag " + ufrag));
                        observer.OnIceGatheringChange(IceGatheringState.Complete);
                    });
                }
                TryConnect();
            });

        public void SetRemoteDescription(ISdpObserver sdpObserver, SessionDescription sdp)
            => SignalingThread.Post(() =>
            {
                var m = Regex.Match(sdp?.Description ?? "", @"a=ice-ufrag:(\S+)");
                if (state == PeerConnectionState.Closed || !m.Success)
                {
                    sdpObserver.OnSetFailure(state == PeerConnectionState.Closed ? "The peer connection is closed." : "Failed to parse SessionDescription: no ice-ufrag.");
                    return;
                }
                remote = sdp;
                remoteUfrag = m.Groups[1].Value;
                sdpObserver.OnSetSuccess();
                TryConnect();
            });

        /// <summary>False before the remote description is set or once closed.</summary>
        public bool AddIceCandidate(IceCandidate candidate)
        {
            lock (remoteCandidates)
            {
                if (remote == null || state == PeerConnectionState.Closed)
                    return false;
                remoteCandidates.Add(candidate);
            }
            SignalingThread.Post(TryConnect);
            return true;
        }

        public bool RemoveIceCandidates(IceCandidate[] candidates)
        {
            lock (remoteCandidates)
                remoteCandidates.RemoveAll(c => candidates.Any(r => r.Sdp == c.Sdp));
            return true;
        }

        bool HasCandidateOf(PeerConnection other)
        {
            lock (remoteCandidates)
                return remoteCandidates.Any(c => c.Sdp.Contains(" " + other.ufrag + ".local "));
        }

        // On the signaling thread: connects this side and its peer once both descriptions are
        // exchanged and one side has a candidate of the other.
        void TryConnect()
        {
            if (state != PeerConnectionState.New || local == null || remoteUfrag == null)
                return;
            if (!connections.TryGetValue(remoteUfrag, out var other) || other.state != PeerConnectionState.New
                || other.local == null || other.remoteUfrag != ufrag || !(HasCandidateOf(other) || other.HasCandidateOf(this)))
                return;
            peer = other;
            other.peer = this;
            foreach (var side in new[] { this, other })
            {
                side.state = PeerConnectionState.Connected;
                side.observer.OnIceConnectionChange(IceConnectionState.Checking);
                side.observer.OnConnectionChange(PeerConnectionState.Connecting);
                side.observer.OnIceConnectionChange(IceConnectionState.Connected);
                side.observer.OnConnectionChange(PeerConnectionState.Connected);
            }
            foreach (var side in new[] { this, other })
                lock (side.channels)
                    foreach (var channel in side.channels.Where(c => c.Remote == null).ToList())
                        side.Announce(channel);
        }

        // Opens the channel and gives the other side its end, under the same label.
        void Announce(DataChannel channel)
        {
            var end = new DataChannel(channel.Label(), DataChannel.State.Open) { Remote = channel };
            channel.Remote = end;
            lock (peer.channels)
                peer.channels.Add(end);
            channel.SetState(DataChannel.State.Open);
            peer.observer.OnDataChannel(end);
        }

        public DataChannel CreateDataChannel(string label, DataChannel.Init init)
        {
            // The init is ignored in this stub, unlike libwebrtc, which applies its settings, such
            // as a preset Id; here the other side's end is always announced through OnDataChannel
            // under the same label.
            var channel = new DataChannel(label, DataChannel.State.Connecting);
            lock (channels)
                channels.Add(channel);
            if (state == PeerConnectionState.Connected)
                SignalingThread.Post(() => Announce(channel));
            return channel;
        }

        public RtpSender AddTrack(MediaStreamTrack track, IList<string> streamIds)
        {
            // No media flows for the track in this stub, and the other side gets neither
            // OnAddTrack nor OnTrack, unlike libwebrtc, which sends the track's audio and raises
            // those on the remote side; here the sender only makes later offers and answers carry
            // an audio section.
            var sender = new RtpSender(track);
            lock (channels)
                senders.Add(sender);
            return sender;
        }

        public bool RemoveTrack(RtpSender sender)
        {
            lock (channels)
                return senders.Remove(sender);
        }

        /// <summary>Closes this side and its channels; the other side sees the connection drop.</summary>
        public void Close()
        {
            if (state == PeerConnectionState.Closed)
                return;
            bool wasConnected = state == PeerConnectionState.Connected;
            state = PeerConnectionState.Closed;
            connections.TryRemove(ufrag, out _);
            lock (channels)
                foreach (var channel in channels)
                    channel.Close();
            var other = peer;
            SignalingThread.Post(() =>
            {
                observer.OnSignalingChange(SignalingState.Closed);
                observer.OnIceConnectionChange(IceConnectionState.Closed);
                observer.OnConnectionChange(PeerConnectionState.Closed);
                if (wasConnected && other != null && other.state == PeerConnectionState.Connected)
                {
                    other.state = PeerConnectionState.Disconnected;
                    other.observer.OnIceConnectionChange(IceConnectionState.Disconnected);
                    other.observer.OnConnectionChange(PeerConnectionState.Disconnected);
                }
            });
        }
    }
}
