using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Media;
using EvleNia.WebRtc;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    public class WebRtcTests
    {
        /// <summary>The events one side raised, in the order they came.</summary>
        sealed class Log
        {
            readonly List<Events> events = new List<Events>();

            public void Add(Events e)
            {
                lock (events)
                {
                    events.Add(e);
                    Monitor.PulseAll(events);
                }
            }

            public EventType[] Types
            {
                get { lock (events) return events.Select(e => e.Type).ToArray(); }
            }

            public Events WaitFor(EventType type, Func<Events, bool> match = null)
            {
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

        static void WaitUntil(Func<bool> condition)
        {
            var until = DateTime.UtcNow.AddSeconds(5);
            while (!condition() && DateTime.UtcNow < until)
                Thread.Sleep(10);
        }

        /// <summary>Caller and callee subscribed before Initialize; the app relays offer, answer and candidates.</summary>
        static (IWebRtc Caller, IWebRtc Callee, Log CallerLog, Log CalleeLog) Call(bool isVoiceCall)
        {
            IWebRtc caller = NewWebRtc(), callee = NewWebRtc();
            Log callerLog = new Log(), calleeLog = new Log();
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
            caller.Initialize(servers, false, isVoiceCall, true);
            callee.Initialize(servers, false, isVoiceCall, false);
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
            calleeLog.WaitFor(EventType.DATACHANNEL_OPENED);
            Assert.True(caller.SendMessage("hello"));
            Assert.Equal("hello", System.Text.Encoding.UTF8.GetString(calleeLog.WaitFor(EventType.DATACHANNEL_RECEIVED_BINARY).Data));
            Assert.True(callee.SendMessage(new byte[] { 1, 2, 3 }));
            Assert.Equal(new byte[] { 1, 2, 3 }, callerLog.WaitFor(EventType.DATACHANNEL_RECEIVED_BINARY).Data);
            caller.Disconnect();
            calleeLog.WaitFor(EventType.DISCONNECTED);
            WaitUntil(() => !callee.IsConnected);
            Assert.False(callee.IsConnected);
        }

        [Fact]
        public void NothingIsSentBeforeInitializeOrWithoutAChannel()
        {
            using var phone = new Phone();
            Assert.False(NewWebRtc().SendMessage("hello"));

            var (caller, callee, _, _) = Call(isVoiceCall: true);

            Assert.False(caller.SendMessage("hello"));
            Assert.False(callee.SendMessage(new byte[] { 1 }));
        }

        [Fact]
        public void VoiceCallSwitchesTheAudioModeAndReachesManagerAndTrack()
        {
            using var phone = new Phone();
            var audio = (AudioManager)Android.App.Application.Context.GetSystemService(Context.AudioService);

            var (caller, callee, callerLog, _) = Call(isVoiceCall: true);

            Assert.Contains("m=audio", callerLog.WaitFor(EventType.CREATED_OFFER).Signal.Sdp);
            WaitUntil(() => audio.Mode == Mode.InCall);
            Assert.Equal(Mode.InCall, audio.Mode);
            caller.SetSpeakerPhone(true);
            caller.SetTrackMute(true);
            caller.SetTrackVolume(5);
            Assert.True(audio.SpeakerphoneOn && audio.MicrophoneMute);
            var client = typeof(EvleNia.android.WebRtc).GetField("_webRtcClient", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(caller);
            var track = client.GetType().GetField("_localAudioTrack", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
            Assert.Equal(5.0, track.GetType().GetProperty("Volume", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(track));
            caller.Disconnect();
            WaitUntil(() => audio.Mode == Mode.Normal);
            Assert.Equal(Mode.Normal, audio.Mode);
        }

        [Fact]
        public void ALateSubscriberGetsTheOfferButNotTheCandidates()
        {
            using var phone = new Phone();
            var caller = NewWebRtc();
            caller.Initialize(new List<RtcServer>(), true, false, true);
            var log = new Log();
            caller.OnEvent += (s, e) => log.Add(e);

            caller.Connect();

            log.WaitFor(EventType.CREATED_OFFER);
            Thread.Sleep(200);
            Assert.Equal(new[] { EventType.CREATED_OFFER }, log.Types);
        }
    }
}
