using System;
using System.Collections.Generic;

namespace EvleNia.WebRtc
{
    /// <summary>What a WebRTC connection tells the shared app through OnEvent.</summary>
    public enum EventType
    {
        CREATED_OFFER,
        CREATED_ANSWER,
        GENERATED_CANDIDATE,
        ICE_GATHERING_CHANGED,
        CONNECTING,
        CONNECTED,
        DISCONNECTED,
        DATACHANNEL_OPENED,
        DATACHANNEL_RECEIVED_BINARY,
        DATACHANNEL_RECEIVED_MESSAGE,
    }

    /// <summary>An event of the connection: the signal to relay to the other side, or the data received.</summary>
    public class Events : EventArgs
    {
        public EventType Type { get; set; }
        public SignalingMessage Signal { get; set; }
        public byte[] Data { get; set; }
    }

    /// <summary>What the app relays between the two sides: an offer or answer (Type, Sdp), or a candidate.</summary>
    public class SignalingMessage
    {
        public string Type { get; set; }
        public string Sdp { get; set; }
        public Candidate Candidate { get; set; }
    }

    /// <summary>An ICE candidate without Android types.</summary>
    public class Candidate
    {
        public string Sdp { get; set; }
        public int SdpMLineIndex { get; set; }
        public string SdpMid { get; set; }
    }

    /// <summary>A STUN or TURN server.</summary>
    public class RtcServer
    {
        public string Url { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    /// <summary>A peer-to-peer connection for data and voice.</summary>
    public interface IWebRtc
    {
        event EventHandler<Events> OnEvent;
        void Initialize(List<RtcServer> servers, bool includeTurn, bool isVoiceCall, bool isCaller);
        bool IsConnected { get; }
        void Connect();
        void Disconnect();
        bool SendMessage(string msg);
        bool SendMessage(byte[] msg);
        bool SendStream(byte[] msg);
        void CreateOffer();
        void ReceiverOffer(SignalingMessage msg);
        void ReceiverAnswer(SignalingMessage msg);
        void ReceiverCandidate(SignalingMessage msg);
        void SetSpeakerPhone(bool isSpeaker);
        void StartVoiceCall();
        void StopVoiceCall();
        void SetVolume(double volume);
        void SetMute(bool isMute);
        void OnReceiveStream(byte[] data);
        void SetTrackVolume(double volume);
        void SetTrackMute(bool isMute);
        void Dispose();
    }
}

namespace EvleNia.Droid
{
}
