namespace EvleNia.android
{
    /// <summary>
    /// Callbacks a peer-to-peer connection raises toward the app; implementers receive raw WebRTC
    /// candidate and state types, so the interface stays tied to the Xam.WebRtc.Android binding.
    /// </summary>
    public interface IWebRtcObserver
    {
        void OnGenerateCandiate(Xam.WebRtc.Android.IceCandidate iceCandidate);
        /// <summary>
        /// Receives several candidates at once, so an implementer should handle an array rather
        /// than single calls.
        /// </summary>
        void OnRemoveCandiates(Xam.WebRtc.Android.IceCandidate[] iceCandidates);
        void OnIceConnectionStateChanged(Xam.WebRtc.Android.PeerConnection.IceConnectionState iceConnectionState);
        void OnIceGatheringChange(Xam.WebRtc.Android.PeerConnection.IceGatheringState iceGatheringState);
        void OnConnectionStateChange(Xam.WebRtc.Android.PeerConnection.PeerConnectionState newState);
        void OnOpenDataChannel();
        void OnReceiveData(byte[] data);
        void OnReceiveStream(byte[] data);
        void OnReceiveMessage(byte[] bytes);
        void OnConnectWebRtc();
        void OnDisconnectWebRtc();
    }
}
