/*
 * Runs WebRTC calls between two IWebRtc instances in one process, with the test doing the app's
 * signalling: Call wires each side's OnEvent so offers, answers and candidates go straight to the
 * other side, then waits until both report CONNECTED. Log records events under a lock, and WaitFor
 * blocks on Monitor until a matching event arrives or five seconds pass. Tests read private client
 * fields by reflection to check audio tracks, peer connection state and an extra data channel, and
 * read Android's AudioManager to follow the audio mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Media;
using EvleNia.WebRtc;
using EvleNia.android;
using Xam.WebRtc.Android;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    public class WebRtcTests
    {
        /// <summary>The events one side raised, in the order they came.</summary>
        sealed class Log
        {
            /// <summary>
            /// The list doubles as the Monitor object that WaitFor waits on, so adding and waiting
            /// share one lock.
            /// </summary>
            readonly List<Events> events = new List<Events>();

            public void Add(Events e)
            {
                lock (events)
                {
                    events.Add(e);
                    // Wakes every waiting WaitFor, so each one rechecks the list for its event.
                    Monitor.PulseAll(events);
                }
            }

            public EventType[] Types
            {
                get { lock (events) return events.Select(e => e.Type).ToArray(); }
            }

            public Events WaitFor(EventType type, Func<Events, bool> match = null)
            {
                // The whole wait shares one deadline: each wake recomputes the remaining time,
                // clamped at zero, and a false from Monitor.Wait fails with "no " plus the type.
                // Events already logged match at once and the first match is returned, so waiting
                // after an event has arrived still succeeds.
                var until = DateTime.UtcNow.AddSeconds(5);
                lock (events)
                {
                    Events found;
                    while ((found = events.FirstOrDefault(e => e.Type == type && (match == null || match(e)))) == null)
                        Assert.True(Monitor.Wait(events, until - DateTime.UtcNow > TimeSpan.Zero ? until - DateTime.UtcNow : TimeSpan.Zero), "no " + type);
                    return found;
                }
            }
        }

        static IWebRtc NewWebRtc() => DependencyService.Get<IWebRtc>(DependencyFetchTarget.NewInstance);

        /// <summary>
        /// Reads a private instance field by name, for client internals the interface does not
        /// expose.
        /// </summary>
        static object Field(object owner, string name) => owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        static WebRtcClient Client(IWebRtc webRtc) => (WebRtcClient)Field(webRtc, "_webRtcClient");

        /// <summary>An app's observer of a client: it relays the candidates and keeps the stream messages.</summary>
        sealed class Observer : IWebRtcObserver
        {
            /// <summary>
            /// Relay defaults to doing nothing, so candidates are dropped unless a test sets it.
            /// </summary>
            public Action<IceCandidate> Relay = c => { };
            public readonly List<byte[]> Streams = new List<byte[]>();
            public void OnGenerateCandiate(IceCandidate iceCandidate) => Relay(iceCandidate);
            /// <summary>
            /// The list is locked because the test reads it under the same lock while the client
            /// adds to it.
            /// </summary>
            public void OnReceiveStream(byte[] data) { lock (Streams) Streams.Add(data); }
            public void OnRemoveCandiates(IceCandidate[] iceCandidates) { }
            public void OnIceConnectionStateChanged(PeerConnection.IceConnectionState iceConnectionState) { }
            public void OnIceGatheringChange(PeerConnection.IceGatheringState iceGatheringState) { }
            public void OnConnectionStateChange(PeerConnection.PeerConnectionState newState) { }
            public void OnOpenDataChannel() { }
            public void OnReceiveData(byte[] data) { }
            public void OnReceiveMessage(byte[] bytes) { }
            public void OnConnectWebRtc() { }
            public void OnDisconnectWebRtc() { }
        }

        static void WaitUntil(Func<bool> condition)
        {
            // Polls every 10 ms for up to five seconds and returns without failing, so callers
            // assert the condition afterwards.
            var until = DateTime.UtcNow.AddSeconds(5);
            while (!condition() && DateTime.UtcNow < until)
                Thread.Sleep(10);
        }

        /// <summary>Caller and callee subscribed before Initialize; the app relays offer, answer and candidates.</summary>
        static (IWebRtc Caller, IWebRtc Callee, Log CallerLog, Log CalleeLog) Call(bool isVoiceCall)
        {
            IWebRtc caller = NewWebRtc(), callee = NewWebRtc();
            Log callerLog = new Log(), calleeLog = new Log();
            // Each handler logs the event and relays what the other side needs: the callee gets
            // offers and candidates, and the caller gets answers and candidates.
            caller.OnEvent += (s, e) =>
            {
                callerLog.Add(e);
                if (e.Type == EventType.CREATED_OFFER) callee.ReceiverOffer(e.Signal);
                if (e.Type == EventType.GENERATED_CANDIDATE) callee.ReceiverCandidate(e.Signal);
            };
            callee.OnEvent += (s, e) =>
            {
                calleeLog.Add(e);
                if (e.Type == EventType.CREATED_ANSWER) caller.ReceiverAnswer(e.Signal);
                if (e.Type == EventType.GENERATED_CANDIDATE) caller.ReceiverCandidate(e.Signal);
            };
            var servers = new List<RtcServer> { new RtcServer { Url = "stun:stun.example.invalid:3478" } };
            // Only the last argument differs: it is true for the side that makes the offer.
            caller.Initialize(servers, false, isVoiceCall, true);
            callee.Initialize(servers, false, isVoiceCall, false);
            // Only the caller connects; the callee acts on the relayed offer.
            caller.Connect();
            callerLog.WaitFor(EventType.CONNECTED);
            calleeLog.WaitFor(EventType.CONNECTED);
            return (caller, callee, callerLog, calleeLog);
        }

        [Fact]
        public void DataCallConnectsCarriesBytesBothWaysAndEndsOnDisconnect()
        {
            using var phone = new Phone();

            var (caller, callee, callerLog, calleeLog) = Call(isVoiceCall: false);

            Assert.True(caller.IsConnected && callee.IsConnected);
            // The callee's data channel must be open before anything is sent.
            calleeLog.WaitFor(EventType.DATACHANNEL_OPENED);
            Assert.True(caller.SendMessage("hello"));
            // The string goes out as UTF-8 bytes and arrives as a binary message.
            Assert.Equal("hello", System.Text.Encoding.UTF8.GetString(calleeLog.WaitFor(EventType.DATACHANNEL_RECEIVED_BINARY).Data));
            Assert.True(callee.SendMessage(new byte[] { 1, 2, 3 }));
            Assert.Equal(new byte[] { 1, 2, 3 }, callerLog.WaitFor(EventType.DATACHANNEL_RECEIVED_BINARY).Data);
            caller.Disconnect();
            calleeLog.WaitFor(EventType.DISCONNECTED);
            // IsConnected may change only after DISCONNECTED is raised, so it is polled before the
            // assert.
            WaitUntil(() => !callee.IsConnected);
            Assert.False(callee.IsConnected);
        }

        [Fact]
        public void NothingIsSentBeforeInitializeOrWithoutAChannel()
        {
            using var phone = new Phone();
            // An instance that was never initialized refuses to send.
            Assert.False(NewWebRtc().SendMessage("hello"));

            var (caller, callee, _, _) = Call(isVoiceCall: true);

            // A voice call opens no data channel, so both sides refuse to send even while
            // connected.
            Assert.False(caller.SendMessage("hello"));
            Assert.False(callee.SendMessage(new byte[] { 1 }));
        }

        [Fact]
        public void VoiceCallSwitchesTheAudioModeAndReachesManagerAndTrack()
        {
            using var phone = new Phone();
            var audio = (AudioManager)Android.App.Application.Context.GetSystemService(Context.AudioService);

            var (caller, callee, callerLog, _) = Call(isVoiceCall: true);

            // The caller's offer for a voice call must contain an audio media section.
            Assert.Contains("m=audio", callerLog.WaitFor(EventType.CREATED_OFFER).Signal.Sdp);
            WaitUntil(() => audio.Mode == Mode.InCall);
            Assert.Equal(Mode.InCall, audio.Mode);
            var track = (AudioTrack)Field(Client(caller), "_localAudioTrack");
            var remote = new MediaStream();
            // Hands the caller's client a remote stream with one audio track, as if the other side
            // had added it.
            remote.AudioTracks.Add(new PeerConnectionFactory().CreateAudioTrack("remote", null));
            Client(caller).OnAddStream(remote);
            caller.SetSpeakerPhone(true);
            caller.SetTrackMute(true);
            caller.SetTrackVolume(5);
            // Speaker and mute are set on the device-wide AudioManager, while the volume lands on
            // the caller's local audio track.
            Assert.True(audio.SpeakerphoneOn && audio.MicrophoneMute);
            Assert.Equal(5.0, track.Volume);
            caller.Disconnect();
            // Disconnecting the caller returns the audio mode to Normal.
            WaitUntil(() => audio.Mode == Mode.Normal);
            Assert.Equal(Mode.Normal, audio.Mode);
        }

        [Fact]
        public void ALateSubscriberGetsTheCandidatesAndHangingUpUnansweredClosesTheConnection()
        {
            using var phone = new Phone();
            var caller = NewWebRtc();
            // Only one side exists and it is initialized before subscribing, so the offer and
            // candidates raised after Connect must still reach the handler added late.
            caller.Initialize(new List<RtcServer>(), true, false, true);
            var log = new Log();
            caller.OnEvent += (s, e) => log.Add(e);

            caller.Connect();

            log.WaitFor(EventType.CREATED_OFFER);
            log.WaitFor(EventType.GENERATED_CANDIDATE);
            // Hanging up before any answer must still close the underlying peer connection.
            caller.Disconnect();
            Assert.Equal(PeerConnection.PeerConnectionState.Closed, ((PeerConnection)Field(Client(caller), "_peerConnection")).ConnectionState());
        }

        [Fact]
        public void AFailedOrClosedConnectionEndsTheCallAndItsAudioMode()
        {
            using var phone = new Phone();
            var audio = (AudioManager)Android.App.Application.Context.GetSystemService(Context.AudioService);
            var (caller, callee, callerLog, calleeLog) = Call(isVoiceCall: true);
            WaitUntil(() => audio.Mode == Mode.InCall);
            // Both ends share this device's audio, and each says CONNECTED from tasks of its own: let the last one set InCall first.
            Thread.Sleep(200);

            // Calling the callee's connection handler directly with Failed simulates a failure.
            // The callee must raise DISCONNECTED, leave the call and restore Normal mode, while
            // the caller is hung up separately.
            Client(callee).OnConnectionChange(PeerConnection.PeerConnectionState.Failed);
            calleeLog.WaitFor(EventType.DISCONNECTED);
            WaitUntil(() => audio.Mode == Mode.Normal);
            Assert.Equal(Mode.Normal, audio.Mode);
            Assert.False(callee.IsConnected);
            caller.Disconnect();
            callerLog.WaitFor(EventType.DISCONNECTED);
            Assert.False(caller.IsConnected);
        }

        [Fact]
        public void MessagesOnTheStreamChannelTheOtherSideOpensReachTheObserver()
        {
            using var phone = new Phone();
            var observer = new Observer();
            // The callee is a bare WebRtcClient with the Observer, so its stream messages go to
            // the observer rather than through an event.
            var callee = new WebRtcClient(Android.App.Application.Context, observer);
            callee.Initialize(new List<RtcServer>(), true, false, false);
            var caller = NewWebRtc();
            var log = new Log();
            caller.OnEvent += (s, e) =>
            {
                log.Add(e);
                // Signals are converted by hand between SignalingMessage and the client's
                // SessionDescription and IceCandidate types, and the answer callback passes the
                // callee's description back to the caller.
                if (e.Type == EventType.CREATED_OFFER)
                    callee.ReceiveOffer(new SessionDescription(SessionDescription.SdpType.Offer, e.Signal.Sdp), (answer, _) => caller.ReceiverAnswer(new SignalingMessage { Sdp = answer.Description }));
                if (e.Type == EventType.GENERATED_CANDIDATE)
                    callee.ReceiveCandidate(new IceCandidate(e.Signal.Candidate.SdpMid, e.Signal.Candidate.SdpMLineIndex, e.Signal.Candidate.Sdp));
            };
            caller.Initialize(new List<RtcServer>(), true, false, true);
            caller.Connect();
            log.WaitFor(EventType.CONNECTED);

            // Opens another channel labelled EvleNia.str.str23 from the caller through its private
            // peer connection; the callee passes messages on that channel to the observer.
            var stream = ((PeerConnection)Field(Client(caller), "_peerConnection")).CreateDataChannel(EvleNia.str.str23, new DataChannel.Init());
            WaitUntil(() => stream.InvokeState() == DataChannel.State.Open);
            // The buffer is sent as binary, and the observer must receive exactly these two bytes,
            // once.
            Assert.True(stream.Send(new DataChannel.Buffer(Java.Nio.ByteBuffer.Wrap(new byte[] { 7, 8 }), true)));

            WaitUntil(() => { lock (observer.Streams) return observer.Streams.Count > 0; });
            Assert.Equal(new byte[] { 7, 8 }, Assert.Single(observer.Streams));
        }
    }
}
