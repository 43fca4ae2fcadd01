/*
 * Android implementation of the shared WebRTC interface, found by Xamarin.Forms through the
 * assembly Dependency attribute. Initialize must run first: it builds the native client and a
 * nested forwarder that turns library callbacks into Events raised through OnEvent. Outgoing
 * offers and answers come back through the two private handlers, which also raise OnEvent.
 * Incoming offers, answers and candidates are wrapped into library types and passed to the client.
 * The AudioManager is obtained only for voice calls and is shared with the forwarder, which
 * switches the audio mode as the connection state changes.
 */
using Android.Content;
using Android.Media;
using Android.Util;
using Android.Widget;
using Java.Util;
using System;
using System.ComponentModel;
using EvleNia.Droid;
using EvleNia.WebRtc;
using Xam.WebRtc.Android;
using static Xamarin.Essentials.Permissions;

[assembly: Xamarin.Forms.Dependency(typeof(EvleNia.android.WebRtc))]

namespace EvleNia.android
{
    /// <summary>
    /// Public calls return quietly, or return false, when Initialize has not run or Dispose has
    /// cleared the client, because each one checks for null or catches exceptions.
    /// </summary>
    public class WebRtc : IWebRtc, IDisposable
    {
        /// <summary>
        /// Set by Initialize and cleared by Dispose; every member that uses it checks for null
        /// first.
        /// </summary>
        private WebRtcClient _webRtcClient;
        private IWebRtcObserver _webRtcObserver;

        public event EventHandler<Events> OnEvent;

        // 전화기의 무음, 진동, 스피커폰, 이어폰 등의 오디오를 제어
        private AudioManager _audioManager;

        /// <summary>
        /// The AudioManager is fetched before the forwarder is built so the forwarder gets the same
        /// reference; for a data-only call it stays null, and every audio step below is then
        /// skipped.
        /// </summary>
        public void Initialize(System.Collections.Generic.List<RtcServer> servers, bool includeTurn,
                                bool isVoiceCall, bool isCaller)
        {
            // 음성 통화 시 오디오 관련 객체 생성
            if (isVoiceCall)
            {
                _audioManager = (AudioManager)Android.App.Application.Context.GetSystemService(Context.AudioService);
            }

            // The forwarder raises OnEvent as it is when an event comes, so handlers subscribed
            // after Initialize get candidate, connection, data and gathering events too.
            _webRtcObserver = new ObserverForwarder(_audioManager, (sender, e) => OnEvent?.Invoke(sender, e));
            _webRtcClient = new WebRtcClient(Xamarin.Essentials.Platform.AppContext, _webRtcObserver);

            // The servers and flags go to the client unchanged; this class does not read them
            // again.
            _webRtcClient.Initialize(servers, includeTurn, isVoiceCall, isCaller);
        }

        /// <summary>
        /// Receives the native client's callbacks and raises an Events value for those listed
        /// below; the callbacks with empty bodies raise nothing, so no event exists for them.
        /// </summary>
        class ObserverForwarder : IWebRtcObserver
        {
            /// <summary>
            /// Delegate from Initialize; it reads the outer OnEvent each time it runs rather than
            /// capturing its value once.
            /// </summary>
            EventHandler<Events> OnEventRedirect;
            private AudioManager _audioManager;

            public ObserverForwarder(AudioManager audioManager, EventHandler<Events> OnEvent)
            {
                _audioManager = audioManager;
                OnEventRedirect = OnEvent;
            }

            public void OnConnectWebRtc()
            {
            }

            public void OnDisconnectWebRtc()
            {

            }

            /// <summary>
            /// The three candidate fields are copied into a SignalingMessage that carries only
            /// Candidate; the remote side rebuilds the IceCandidate from the same fields in
            /// ReceiverCandidate.
            /// </summary>
            public void OnGenerateCandiate(IceCandidate iceCandidate)
            {
                Candidate candidate = new Candidate
                {
                    Sdp = iceCandidate.Sdp,
                    SdpMLineIndex = iceCandidate.SdpMLineIndex,
                    SdpMid = iceCandidate.SdpMid
                };

                SignalingMessage message = new SignalingMessage
                {
                    Candidate = candidate
                };

                OnEventRedirect?.Invoke(this, new Events { Type = EventType.GENERATED_CANDIDATE, Signal = message });
            }

            public void OnRemoveCandiates(IceCandidate[] iceCandidates)
            {
            }

            public void OnIceConnectionStateChanged(PeerConnection.IceConnectionState iceConnectionState)
            { }

            public void OnConnectionStateChange(PeerConnection.PeerConnectionState newState)
            {
                // The state is matched by its upper-cased name. A failed or closed connection ends
                // the call as a disconnected one does; any other name falls to default, raises no
                // event and leaves the audio mode as it is.
                switch (newState.ToString().ToUpper())
                {
                    case "CONNECTED":
                        OnEventRedirect?.Invoke(this, new Events { Type = EventType.CONNECTED });
                        if (_audioManager != null)
                        {
                            // The event is raised before the mode changes, so handlers for
                            // CONNECTED still run under the earlier audio mode.
                            _audioManager.Mode = Mode.InCall;
                        }
                        break;
                    case "CONNECTING":
                        OnEventRedirect?.Invoke(this, new Events { Type = EventType.CONNECTING });
                        break;
                    case "FAILED":
                    case "CLOSED":
                    case "DISCONNECTED":
                        OnEventRedirect?.Invoke(this, new Events { Type = EventType.DISCONNECTED });
                        if (_audioManager != null)
                        {
                            // Restores the normal audio mode for all three end states, so a failed
                            // call also leaves in-call mode.
                            _audioManager.Mode = Mode.Normal;
                        }
                        break;
                    default:
                        break;

                }
            }

            public void OnOpenDataChannel()
            {
                OnEventRedirect?.Invoke(this, new Events { Type = EventType.DATACHANNEL_OPENED });
            }

            /// <summary>
            /// Binary data and messages both arrive in Events.Data; only Type tells a handler which
            /// callback produced them.
            /// </summary>
            public void OnReceiveData(byte[] data)
            {
                OnEventRedirect?.Invoke(this, new Events { Type = EventType.DATACHANNEL_RECEIVED_BINARY, Data = data });
            }

            public void OnReceiveMessage(byte[] bytes)
            {
                OnEventRedirect?.Invoke(this, new Events { Type = EventType.DATACHANNEL_RECEIVED_MESSAGE, Data = bytes });
            }

            public void OnReceiveStream(byte[] data)
            {
            }
            /// <summary>
            /// The new gathering state is not put into the event, so handlers learn only that it
            /// changed.
            /// </summary>
            public void OnIceGatheringChange(PeerConnection.IceGatheringState iceGatheringState)
            {
                OnEventRedirect?.Invoke(this, new Events { Type = EventType.ICE_GATHERING_CHANGED });
            }

        }

        #region " IDisposable "

        private bool _disposed;

        /// <summary>
        /// Work is done only when disposing is true; a call with false returns without setting
        /// _disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Set before cleanup so a second Dispose returns at once, even if a later step
                // throws.
                _disposed = true;

                if (_webRtcObserver != null)
                {
                    _webRtcObserver = null;
                }

                if (_webRtcClient != null)
                {
                    // Runs before the client is released; it only clears the voice call flag.
                    StopVoiceCall();
                    if (_audioManager != null)
                    {
                        _audioManager = null;
                    }
                    if (_webRtcClient != null)
                    {
                        // Releases the native client; the field is then nulled so later public
                        // calls turn into no-ops.
                        _webRtcClient.Disposed();
                        _webRtcClient = null;
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region " IWebRtc "

        /// <summary>
        /// False before Initialize, after Dispose, or when the client's own getter throws.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                try
                {
                    return _webRtcClient != null && _webRtcClient.IsConnected;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Has the same effect as CreateOffer; the offer reaches callers later as a CREATED_OFFER
        /// event.
        /// </summary>
        public void Connect()
        {
            CreateOffer();
        }

        public void Disconnect()
        {
            try
            {
                // Disconnect is sent whenever there is a client, so a call still being set up ends
                // too. On any exception nothing happens.
                if (_webRtcClient != null)
                {
                    _webRtcClient?.Disconnect();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the client's result; false when there is no client or when sending throws.
        /// </summary>
        public bool SendMessage(string msg)
        {
            try
            {
                if (_webRtcClient != null)
                {
                    return _webRtcClient.SendMessage(msg);
                }
            }
            catch
            {
            }
            return false;
        }

        public bool SendMessage(byte[] msg)
        {
            try
            {
                if (_webRtcClient != null)
                {
                    return _webRtcClient.SendMessage(msg);
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Returns false both when there is no client and when the client throws, so callers cannot
        /// tell those cases from a failed send.
        /// </summary>
        public bool SendStream(byte[] msg)
        {
            try
            {
                if (_webRtcClient != null)
                {
                    return _webRtcClient.SendStream(msg);
                }
            }
            catch
            {
            }
            return false;
        }

        public void CreateOffer()
        {
            try
            {
                // The client calls OnCreateOfferHandler with the result, which raises
                // CREATED_OFFER.
                _webRtcClient?.Connect(OnCreateOfferHandler);
            }
            catch
            {
            }
        }

        public void ReceiverOffer(SignalingMessage msg)
        {
            try
            {
                // The description type is fixed to Offer and msg.Type is not read; the answer
                // comes back through OnCreateAnswerHandler as CREATED_ANSWER.
                _webRtcClient?.ReceiveOffer(new SessionDescription(SessionDescription.SdpType.Offer, msg.Sdp), OnCreateAnswerHandler);
            }
            catch
            {
            }
        }

        public void ReceiverAnswer(SignalingMessage msg)
        {
            try
            {
                // This callback raises no event, so callers get no notice that the answer was
                // applied.
                _webRtcClient?.ReceiveAnswer(new SessionDescription(SessionDescription.SdpType.Answer, msg.Sdp), (sessionDescription, sdp) =>
                {
                    if (string.IsNullOrEmpty(sdp))
                    {
                    }
                });
            }
            catch
            {
            }
        }

        public void ReceiverCandidate(SignalingMessage msg)
        {
            try
            {
                // A message without a Candidate throws here and is dropped by the catch with no
                // event raised.
                _webRtcClient?.ReceiveCandidate(new IceCandidate(msg.Candidate.SdpMid, msg.Candidate.SdpMLineIndex, msg.Candidate.Sdp));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only acts on voice calls, since the AudioManager is fetched only when Initialize gets
        /// isVoiceCall true.
        /// </summary>
        public void SetSpeakerPhone(bool isSpeaker)
        {
            try
            {
                if (_audioManager != null)
                {
                    _audioManager.SpeakerphoneOn = isSpeaker;
                }
            }
            catch
            {
            }
        }
        #endregion

        #region " IWebRtcVoiceCall "

        /// <summary>
        /// A flag only: StartVoiceCall sets it and StopVoiceCall clears it, so repeated calls to
        /// either change nothing.
        /// </summary>
        private bool IsVoiceCallStarted { get; set; } = false;

        public void StartVoiceCall()
        {
            if (!IsVoiceCallStarted)
            {
                try
                {
                    IsVoiceCallStarted = true;
                }
                catch
                {
                    IsVoiceCallStarted = false;
                }
            }
        }

        public void StopVoiceCall()
        {
            if (IsVoiceCallStarted)
            {
                try
                {
                    IsVoiceCallStarted = false;
                }
                catch
                {
                }
            }
        }
        public void SetVolume(double volume)
        {
        }

        public void SetMute(bool isMute)
        {
        }
        #endregion

        #region " Our help function "

        /// <summary>
        /// An event is raised only when the string argument is null or empty; with any other value
        /// nothing is raised. For example, with sdp "" and an Offer description, Type becomes the
        /// enum name "Offer" and Sdp the description text.
        /// </summary>
        private void OnCreateOfferHandler(SessionDescription sessionDescription, string sdp)
        {
            if (string.IsNullOrEmpty(sdp))
            {
                SignalingMessage message = new SignalingMessage()
                {
                    Type = sessionDescription.Type.ToString(),
                    Sdp = sessionDescription.Description
                };

                OnEvent?.Invoke(this, new Events { Type = EventType.CREATED_OFFER, Signal = message });
            }
        }

        /// <summary>
        /// Follows the same rule as OnCreateOfferHandler, but raises CREATED_ANSWER for the reply
        /// made after ReceiverOffer.
        /// </summary>
        private void OnCreateAnswerHandler(SessionDescription sessionDescription, string sdp)
        {
            if (string.IsNullOrEmpty(sdp))
            {
                SignalingMessage message = new SignalingMessage()
                {
                    Type = sessionDescription.Type.ToString(),
                    Sdp = sessionDescription.Description
                };

                OnEvent?.Invoke(this, new Events { Type = EventType.CREATED_ANSWER, Signal = message });
            }
        }

        private byte[] digitalSend;
        private byte[] digitalReceive;

        private void TestingCall(Object sender, byte[] data)
        {
        }

        public void OnReceiveStream(byte[] data)
        {
        }

        /// <summary>
        /// Exceptions from adding tracks are caught, so a failure leaves the call without local
        /// audio and gives no sign of it.
        /// </summary>
        private void DoCommunication()
        {
            try
            {
                // audio call - 통화, 녹음 시 AddAudioTracks() 를 호출하여 선언
                _webRtcClient?.AddAudioTracks();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Mirror of DoCommunication; exceptions from removal are caught as well.
        /// </summary>
        private void ReleaseCommunication()
        {
            try
            {
                // audio call - 통화, 녹음 시 RemoveAudioTracks() 를 호출하여 해제
                _webRtcClient?.RemoveAudioTracks();
            }
            catch
            {
            }
        }

        /// <summary>
        /// The value goes to the client without a range check in this class.
        /// </summary>
        public void SetTrackVolume(double volume)
        {
            try
            {
                _webRtcClient?.SetVolume(volume);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Mutes through AudioManager.MicrophoneMute, which is a device-level setting rather than a
        /// per-track one, and does nothing when no AudioManager was obtained.
        /// </summary>
        public void SetTrackMute(bool isMute)
        {
            try
            {
                if (_audioManager != null)
                {
                    _audioManager.MicrophoneMute = isMute;
                }

            }
            catch
            {
            }
        }

        #endregion
    }
}
