/*
 * Wraps a native WebRTC peer connection for one call on Android, carrying either a local audio
 * track or two labelled data channels, and passes every connection event to an IWebRtcObserver.
 * Initialize must run first: it builds the ICE server list, the factory, the peer connection and
 * the channel observers that the other methods depend on. Offer and answer exchange goes through
 * Connect, ReceiveOffer and ReceiveAnswer, each reporting through a completion callback. Native
 * callbacks are forwarded on thread-pool tasks, and teardown is Disconnect followed by Disposed.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Java.Nio;
using System.Threading.Tasks;
using System.Text;
using Android.Media.Audiofx;
using System.Linq;
using Xam.WebRtc.Android;
using EvleNia.android.Observers;

namespace EvleNia.android
{
    /// <summary>
    /// Registers itself as the peer connection's observer in generatePeerConnection, so native
    /// events arrive in the IObserver methods below.
    /// </summary>
    public class WebRtcClient : Java.Lang.Object, PeerConnection.IObserver
    {
        readonly Context _context;
        /// <summary>
        /// Set to null during disposal, so callbacks queued after that point fall through the
        /// null-conditional calls and do nothing.
        /// </summary>
        IWebRtcObserver _observer;
        /// <summary>
        /// Filled only by Initialize and read when the peer connection is built, so servers added
        /// later would not reach an existing connection.
        /// </summary>
        readonly List<PeerConnection.IceServer> _iceServers;

        //WebRTC
        PeerConnectionFactory _peerConnectionFactory;
        /// <summary>
        /// Created by Initialize, or lazily by the _connection getter; Disconnect closes it but
        /// leaves the reference in place.
        /// </summary>
        PeerConnection _peerConnection;

        //DataChannel
        DataChannel _messageChannel;
        /// <summary>
        /// Never created locally; it is only set when the remote side opens a channel with the
        /// matching label in OnDataChannel.
        /// </summary>
        DataChannel _streamChannel;
        /// <summary>
        /// Built in Initialize before any channel exists, because both createDataChannel and
        /// OnDataChannel register these instances.
        /// </summary>
        DataChannel.IObserver _messageChannelObserver;
        DataChannel.IObserver _streamChannelObserver;

        bool _disposed;

        AudioTrack _localAudioTrack;
        AudioSource _localAudioSource;
        /// <summary>
        /// Kept because removing a track from the peer connection needs the sender returned by
        /// AddTrack, not the track itself.
        /// </summary>
        RtpSender _localRtpSender;
        /// <summary>
        /// Stored from OnAddStream and not read anywhere else.
        /// </summary>
        AudioTrack _remoteAudioTrack;

        /// <summary>
        /// Shared by the _connection getter and Disconnect, so a disconnect cannot interleave with
        /// lazy creation of the peer connection.
        /// </summary>
        readonly object _connectionLock = new object();
        (PeerConnection, DataChannel[]) _connection
        {
            // Double-checked creation: the unlocked null test skips the lock in the common case,
            // and the second test inside the lock stops two threads from both building a
            // connection. A failure is discarded, leaving Item1 null.
            get
            {
                if (_peerConnection == null)
                {
                    lock (_connectionLock)
                    {
                        try
                        {
                            if (_peerConnection == null)
                            {
                                _peerConnection = _peerConnection ?? generatePeerConnection();
                            }

                        }
                        catch
                        {

                        }
                    }
                }

                // Each read builds a fresh array, so Item2[0] is the message channel and Item2[1]
                // the stream channel as they are at that moment, and either may be null.
                return (_peerConnection, new DataChannel[] { _messageChannel, _streamChannel });
            }
        }
        /// <summary>
        /// Written by both the ICE and peer connection callbacks, whichever reports last, and also
        /// settable from outside.
        /// </summary>
        public bool IsConnected { get; set; }

        public WebRtcClient(Context context, IWebRtcObserver observer)
        {
            _context = context;
            _observer = observer;
            _iceServers = new List<PeerConnection.IceServer>();
        }

        /// <summary>
        /// Has no body, so native resources are only released through Disposed.
        /// </summary>
        ~WebRtcClient()
        {
        }

        #region Dispose

        /// <summary>
        /// Order matters here: observers are unregistered and the connection closed before the
        /// channels, observers and track are disposed, and the peer connection is disposed before
        /// its factory. Any exception ends the sequence silently and leaves the remaining fields as
        /// they were.
        /// </summary>
        public void Disposed(bool disposing)
        {
            // _disposed is set before any cleanup runs, so a second call returns at once even if
            // the first one stopped partway.
            if (_disposed) { return; }

            if (disposing)
            {
                // Free any other managed objects here. 
                _disposed = true;

                try
                {
                    _iceServers?.Clear();

                    if (_messageChannel != null)
                    {
                        _messageChannel?.UnregisterObserver();
                    }

                    if (_streamChannel != null)
                    {
                        _streamChannel?.UnregisterObserver();
                    }

                    // Closes the channels and the connection while the objects are still alive,
                    // before they are disposed below.
                    Disconnect();

                    if (_localAudioTrack != null)
                    {
                        if (_localRtpSender != null)
                        {
                            _peerConnection?.RemoveTrack(_localRtpSender);
                        }
                        _localAudioTrack?.Dispose();
                        _localAudioTrack = null;
                        _localAudioSource?.Dispose();
                    }

                    if (_messageChannel != null)
                    {
                        _messageChannel?.Dispose();
                        _messageChannel = null;
                    }

                    if (_streamChannel != null)
                    {
                        _streamChannel?.Dispose();
                        _streamChannel = null;
                    }

                    if (_messageChannelObserver != null)
                    {
                        _messageChannelObserver?.Dispose();
                        _messageChannelObserver = null;
                    }

                    if (_streamChannelObserver != null)
                    {
                        _streamChannelObserver?.Dispose();
                        _streamChannelObserver = null;
                    }

                    if (_peerConnectionFactory != null)
                    {
                        // The peer connection is disposed before the factory whose threads it runs on.
                        _peerConnection?.Dispose();
                        _peerConnectionFactory.Dispose();
                        _peerConnectionFactory = null;
                    }

                    // Reached with a non-null connection only when the factory was already null,
                    // in which case the reference is dropped without being disposed.
                    if (_peerConnection != null)
                    {
                        _peerConnection = null;
                    }

                    if (_observer != null)
                    {
                        _observer = null;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Public entry point for teardown; suppressing finalization matches the empty finalizer.
        /// </summary>
        public void Disposed()
        {
            Disposed(true);
            GC.SuppressFinalize(this);
        }

        #endregion Dispose

        #region Manage
        /// <summary>
        /// A server is added when includeTurn is true or when its URL does not contain str.str20;
        /// with includeTurn false, each URL containing that string is skipped. Voice calls get a
        /// local audio track, a non-voice caller opens the message channel with id 1, and a
        /// non-voice callee receives its channels through OnDataChannel.
        /// </summary>
        public void Initialize(List<EvleNia.WebRtc.RtcServer> servers, bool includeTurn, bool isVoiceCall, bool isCaller)
        {
            foreach (var server in servers)
            {
                if (includeTurn || server.Url.IndexOf(str.str20) < 0)
                {
                    _iceServers.Add(PeerConnection.IceServer.InvokeBuilder(server.Url)
                        .SetUsername(server.Username)
                        .SetPassword(server.Password)
                        .SetTlsCertPolicy(PeerConnection.TlsCertPolicy.TlsCertPolicySecure)
                        .CreateIceServer());
                }
            }

            // Create PeerConnectionFactory
            var initializationOptions = PeerConnectionFactory.InitializationOptions.InvokeBuilder(_context)
                .SetEnableInternalTracer(false)
                .CreateInitializationOptions(); ;
            // The static initialization has to run before the factory builder below creates a
            // factory.
            PeerConnectionFactory.Initialize(initializationOptions);

            var option = new PeerConnectionFactory.Options()
            {
                DisableNetworkMonitor = true,
                DisableEncryption = false
            };

            _peerConnectionFactory = PeerConnectionFactory.InvokeBuilder()
                .SetOptions(option)
                .CreatePeerConnectionFactory ();

            // The label given to each observer later decides whether its messages go to
            // OnReceiveStream or OnReceiveData.
            _messageChannelObserver = new DataChannelObserver(str.str9, _observer);
            _streamChannelObserver = new DataChannelObserver(str.str23, _observer);

            // Create PeerConnection
            _peerConnection = generatePeerConnection();

            if (isVoiceCall)
            {
                AddAudioTracks();
            }
            else
            {
                if (isCaller)
                {
                    if (_messageChannelObserver != null)
                    {
                        _messageChannel = createDataChannel(1, str.str9, _messageChannelObserver);
                    }
                }
            }
        }

        /// <summary>
        /// Requires _peerConnectionFactory to be set, which is why the lazy getter only works after
        /// Initialize.
        /// </summary>
        PeerConnection generatePeerConnection()
        {
            var option = new PeerConnection.RTCConfiguration(_iceServers);
            return _peerConnectionFactory.CreatePeerConnection(option, this);
        }

        /// <summary>
        /// The channel is created with a fixed id in Init, and the observer is registered before
        /// the channel is returned so no message is missed between the two steps.
        /// </summary>
        DataChannel createDataChannel(int id, string channel, DataChannel.IObserver observer)
        {
            DataChannel.Init init = new DataChannel.Init();
            init.Id = id;
            var dataChannel = _peerConnection.CreateDataChannel(channel, init);
            dataChannel.RegisterObserver(observer);

            return dataChannel;
        }

        /// <summary>
        /// Adding twice has no effect while a track exists; the sender is kept for the later
        /// RemoveTrack.
        /// </summary>
        public void AddAudioTracks()
        {
            if (_localAudioTrack == null)
            {
                _localAudioTrack = createAudioTrack();
                _localRtpSender = _peerConnection.AddTrack(_localAudioTrack, new string[] { str.str10 });
            }
        }

        /// <summary>
        /// Expects the peer connection to exist; the source is disposed but its field keeps the
        /// reference until createAudioTrack replaces it.
        /// </summary>
        public void RemoveAudioTracks()
        {
            if (_localAudioTrack != null)
            {
                _peerConnection.RemoveTrack(_localRtpSender);
                _localAudioTrack.Dispose();
                _localAudioTrack = null;
                _localAudioSource?.Dispose();
            }
        }

        /// <summary>
        /// The source is stored in a field so it can be disposed together with the track.
        /// </summary>
        AudioTrack createAudioTrack()
        {
            var mediaConstraints = new MediaConstraints();

            _localAudioSource = _peerConnectionFactory.CreateAudioSource(mediaConstraints);
            var audioTrack = _peerConnectionFactory.CreateAudioTrack(str.str26, _localAudioSource);

            // The track id is parsed as an integer and passed to the echo canceler as an audio
            // session id; a non-numeric id leaves 0. The canceler that Create returns is not kept.
            if (AcousticEchoCanceler.IsAvailable)
            {
                int id = 0;
                int.TryParse(audioTrack.Id(), out id);

                AcousticEchoCanceler.Create(id);
            }

            return audioTrack;
        }

        /// <summary>
        /// Has no effect until a local track exists, which happens only after AddAudioTracks.
        /// </summary>
        public void SetVolume(double volume)
        {
            if (_localAudioTrack != null)
            {
                _localAudioTrack.SetVolume(volume);
            }
        }

        /// <summary>
        /// Muting disables the track instead of removing it, so SetMute(true) calls
        /// SetEnabled(false) and SetMute(false) turns it back on.
        /// </summary>
        public void SetMute(bool isMute)
        {
            if (_localAudioTrack != null)
            {
                _localAudioTrack?.SetEnabled(!isMute);
            }
        }

        #endregion Manage

        #region WebRTC

        /// <summary>
        /// Creates an offer, sets it as the local description, then calls completionHandler(offer,
        /// empty string). A failure to set the description calls completionHandler(null, error).
        /// </summary>
        public void Connect(Action<SessionDescription, string> completionHandler)
        {
            var mediaConstraints = new MediaConstraints();
            // Each access to _connection re-runs the getter, so a connection missing at this point
            // is created here from the current ICE list.
            _connection.Item1.CreateOffer(SdpObserver.OnCreateSuccess(async (sdp) =>
            {
                _connection.Item1.SetLocalDescription(SdpObserver.OnSet(
                    async () => { completionHandler(sdp, string.Empty); },
                    (error) => {
                        completionHandler(null, error);
                    }), sdp);
            }
            ), mediaConstraints);
        }

        /// <summary>
        /// Channels are closed only if they are not already closing or closed. The local track is
        /// only disabled, not disposed, and the connection reference stays set.
        /// </summary>
        public void Disconnect()
        {
            lock (_connectionLock)
            {
                if (_peerConnection != null)
                {
                    try
                    {
                        if (_localAudioTrack != null)
                        {
                            _localAudioTrack?.SetEnabled(false);

                        }

                        if (_messageChannel != null)
                        {
                            if (_messageChannel?.InvokeState() != DataChannel.State.Closing && _messageChannel?.InvokeState() != DataChannel.State.Closed)
                            {
                                _messageChannel?.Close();
                            }
                        }

                        if (_streamChannel != null)
                        {
                            if (_streamChannel?.InvokeState() != DataChannel.State.Closing && _streamChannel?.InvokeState() != DataChannel.State.Closed)
                            {
                                _streamChannel?.Close();
                            }
                        }

                        if (_peerConnection != null)
                        {
                            // Closed in every state but closed, so a new, disconnected or failed
                            // connection frees its resources too.
                            if (_peerConnection?.ConnectionState() != PeerConnection.PeerConnectionState.Closed)
                            {
                                _peerConnection?.Close();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Runs the answerer side as a chain: set the remote offer, create an answer, set it
        /// locally, then call completionHandler(answer, empty string). A failure at any
        /// asynchronous step calls completionHandler(null, error), while an exception thrown
        /// synchronously is swallowed and the handler is never called.
        /// </summary>
        public void ReceiveOffer(SessionDescription offerSdp, Action<SessionDescription, string> completionHandler)
        {
            try
            {
                _connection.Item1.SetRemoteDescription(SdpObserver.OnSet(async () =>
                {
                    var mediaConstraints = new MediaConstraints();
                    _connection.Item1.CreateAnswer(SdpObserver.OnCreate(async (answerSdp) =>
                    {
                        _connection.Item1.SetLocalDescription(SdpObserver.OnSet(async () =>
                        {
                            completionHandler(answerSdp, string.Empty);
                        }, (error) =>
                        {
                            completionHandler(null, error);
                        }), answerSdp);
                    }, (error) =>
                    {
                        completionHandler(null, error);
                    }), mediaConstraints);
                }, (error) =>
                {
                    completionHandler(null, error);
                }), offerSdp);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets the remote answer and, on success, passes the same answer back with an empty error
        /// string; a failure passes null and the error.
        /// </summary>
        public void ReceiveAnswer(SessionDescription answerSdp, Action<SessionDescription, string> completionHandler)
        {
            try
            {
                _connection.Item1.SetRemoteDescription(SdpObserver.OnSet(async () =>
                {
                    completionHandler(answerSdp, string.Empty);
                }, (error) =>
                {
                    completionHandler(null, error);
                }), answerSdp);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Data Channel로 메세지를 전송합니다.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool SendMessage(string message)
        {
            // Stays false unless the message channel is open and Send reports success, and an
            // exception also returns false.
            bool sended = false;

            try
            {
                if (_connection.Item2[0] != null && _connection.Item2[0].InvokeState() == DataChannel.State.Open)
                {
                    // The text is sent as UTF-8, so "hé" goes out as three bytes, and the buffer
                    // is flagged as non-binary.
                    byte[] bytes = Encoding.UTF8.GetBytes(message);
                    var buffer = new DataChannel.Buffer(ByteBuffer.Wrap(bytes), false);
                    sended = _connection.Item2[0].Send(buffer);
                }
            }
            catch
            {
            }

            return sended;
        }

        /// <summary>
        /// Data Channel로 바이너리 데이타를 전송합니다.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool SendMessage(byte[] message)
        {
            bool sended = false;

            try
            {
                if (_connection.Item2[0] != null && _connection.Item2[0].InvokeState() == DataChannel.State.Open)
                {
                    var buffer = new DataChannel.Buffer(ByteBuffer.Wrap(message), false);
                    sended = _connection.Item2[0].Send(buffer);
                }
            }
            catch
            {
            }

            return sended;
        }

        /// <summary>
        /// Uses the stream channel (Item2[1]), which only exists once the remote side has opened it
        /// through OnDataChannel.
        /// </summary>
        public bool SendStream(byte[] message)
        {
            bool sended = false;

            try
            {
                if (_connection.Item2[1] != null && _connection.Item2[1].InvokeState() == DataChannel.State.Open)
                {

                    DataChannel.Buffer buffer = new DataChannel.Buffer(ByteBuffer.Wrap(message), false);
                    sended = _connection.Item2[1].Send(buffer);
                }

            }
            catch
            {
            }

            return sended;
        }

        /// <summary>
        /// Called with candidates from signaling; errors such as a missing remote description are
        /// swallowed.
        /// </summary>
        public void ReceiveCandidate(IceCandidate candidate)
        {
            try
            {
                _connection.Item1.AddIceCandidate(candidate);
            }
            catch
            {

            }
        }

        public void RemoveIceCandidates(IceCandidate[] candidates)
        {
            try
            {
                _connection.Item1.RemoveIceCandidates(candidates);
            }
            catch
            {

            }
        }

        #endregion WebRTC

        #region Implements PeerConnection.IObserver
        /// <summary>
        /// Only the first audio track of the stream is enabled, given volume 10 and kept; an empty
        /// or null stream leaves _remoteAudioTrack null.
        /// </summary>
        public void OnAddStream(MediaStream stream)
        {
            var audioTracks = stream?.AudioTracks?.OfType<AudioTrack>();
            audioTracks?.FirstOrDefault()?.SetEnabled(true);

            if (audioTracks != null)
            {
                audioTracks.FirstOrDefault()?.SetVolume(10);
            }

            _remoteAudioTrack = audioTracks?.FirstOrDefault();
        }

        public void OnAddTrack(RtpReceiver p0, MediaStream[] p1)
        {

        }

        /// <summary>
        /// A channel is adopted only if no channel with that label is held or the held one is
        /// closing or closed; otherwise the incoming channel is ignored and gets no observer. The
        /// observer is told a channel opened in every case, including an ignored or unknown label.
        /// </summary>
        public void OnDataChannel(DataChannel dataChannel)
        {
            if (dataChannel.Label() == str.str9)
            {
                if (_messageChannel != null)
                {
                    if (_messageChannel.InvokeState() == DataChannel.State.Closing || _messageChannel.InvokeState() == DataChannel.State.Closed)
                    {
                        _messageChannel.UnregisterObserver();
                        _messageChannel.Dispose();
                        _messageChannel = null;

                        _messageChannel = dataChannel;
                        _messageChannel.RegisterObserver(_messageChannelObserver);
                    }
                }
                else
                {
                    _messageChannel = dataChannel;
                    _messageChannel.RegisterObserver(_messageChannelObserver);
                }
            }

            if (dataChannel.Label() == str.str23)
            {
                if (_streamChannel != null)
                {
                    if (_streamChannel.InvokeState() == DataChannel.State.Closing || _streamChannel.InvokeState() == DataChannel.State.Closed)
                    {
                        _streamChannel.UnregisterObserver();
                        _streamChannel.Dispose();
                        _streamChannel = null;

                        _streamChannel = dataChannel;
                        _streamChannel.RegisterObserver(_streamChannelObserver);
                    }
                }
                else
                {
                    _streamChannel = dataChannel;
                    _streamChannel.RegisterObserver(_streamChannelObserver);
                }
            }

            // Running the observer call on the thread pool releases the native callback thread at
            // once, but the order of events across separate tasks is not guaranteed.
            _ = Task.Run(() =>
            {
                _observer?.OnOpenDataChannel();
            });
        }

        /// <summary>
        /// Locally gathered candidates are handed to the observer to be signalled to the remote
        /// peer.
        /// </summary>
        public void OnIceCandidate(IceCandidate candidate)
        {
            _ = Task.Run(() =>
            {
                _observer?.OnGenerateCandiate(candidate);
            });
        }

        public void OnIceCandidatesRemoved(IceCandidate[] candidates)
        {
            _ = Task.Run(() =>
            {
                _observer?.OnRemoveCandiates(candidates);
            });
        }

        /// <summary>
        /// Every ICE state is forwarded as it is. Connected and Disconnected also update
        /// IsConnected and send a matching peer connection state, so the observer can be told
        /// Connected both here and from OnConnectionChange. Failed and Closed are only forwarded.
        /// </summary>
        public void OnIceConnectionChange(PeerConnection.IceConnectionState newState)
        {
            _ = Task.Run(() =>
            {
                _observer?.OnIceConnectionStateChanged(newState);
            });

            // These intermediate states do not change IsConnected.
            if (newState == PeerConnection.IceConnectionState.Checking ||
                newState == PeerConnection.IceConnectionState.New ||
                newState == PeerConnection.IceConnectionState.Completed)
            {
                return;
            }

            if (newState == PeerConnection.IceConnectionState.Connected)
            {
                IsConnected = true;
                _ = Task.Run(() =>
                {
                    _observer?.OnConnectionStateChange(PeerConnection.PeerConnectionState.Connected);
                });
            }
            else if (newState == PeerConnection.IceConnectionState.Disconnected)
            {
                IsConnected = false;
                _ = Task.Run(() =>
                {
                    _observer?.OnConnectionStateChange(PeerConnection.PeerConnectionState.Disconnected);
                });
            }
        }

        public void OnConnectionChange(PeerConnection.PeerConnectionState newState)
        {
            // A failed or closed connection is over as a disconnected one is, and the observer is
            // told of every state.
            if (newState == PeerConnection.PeerConnectionState.Connected)
            {
                IsConnected = true;
            }
            else if (newState == PeerConnection.PeerConnectionState.Disconnected || newState == PeerConnection.PeerConnectionState.Failed || newState == PeerConnection.PeerConnectionState.Closed)
            {
                IsConnected = false;
            }

            _ = Task.Run(() =>
            {
                _observer?.OnConnectionStateChange(newState);
            });
        }

        public void OnIceConnectionReceivingChange(bool p0)
        {
        }

        /// <summary>
        /// Only the Complete state reaches the observer; New and Gathering are dropped.
        /// </summary>
        public void OnIceGatheringChange(PeerConnection.IceGatheringState newState)
        {
            if (newState == PeerConnection.IceGatheringState.Complete)
            {
                _ = Task.Run(() =>
                {
                    _observer?.OnIceGatheringChange(newState);
                });
            }
        }

        public void OnRemoveStream(MediaStream p0)
        {
        }

        public void OnRenegotiationNeeded()
        {
        }

        public void OnSignalingChange(PeerConnection.SignalingState p0)
        {

        }

        public void OnSelectedCandidatePairChanged(CandidatePairChangeEvent e)
        {

        }

        public void OnTrack(RtpTransceiver transceiver)
        {

        }

        #endregion

        #region DataChannelObserver
        /// <summary>
        /// Routes incoming channel messages to the shared observer, and its only state is the label
        /// given at construction.
        /// </summary>
        public class DataChannelObserver : Java.Lang.Object, DataChannel.IObserver
        {
            readonly IWebRtcObserver webRtcObserver;
            /// <summary>
            /// The initial value is always replaced by the constructor's argument.
            /// </summary>
            string Channel = str.str20;
            public DataChannelObserver(string _channel, IWebRtcObserver _webRtcObserver)
            {
                Channel = _channel;
                webRtcObserver = _webRtcObserver;
            }

            public void OnBufferedAmountChange(long p0)
            {
            }

            /// <summary>
            /// Copies the remaining bytes out of the native buffer and advances its position.
            /// Messages on the str.str23 channel go to OnReceiveStream and all others to
            /// OnReceiveData, and errors are swallowed.
            /// </summary>
            public void OnMessage(DataChannel.Buffer buffer)
            {
                try
                {
                    byte[] bytes = new byte[buffer.Data.Remaining()];
                    buffer.Data.Get(bytes);

                    if (Channel == str.str23)
                    {
                        webRtcObserver?.OnReceiveStream(bytes);
                    }
                    else
                    {
                        webRtcObserver?.OnReceiveData(bytes);
                    }
                }
                catch
                {

                }
            }

            public void OnStateChange()
            {
            }
        }

        #endregion DataChannelObserver
    }
}
