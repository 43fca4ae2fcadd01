/*
 * Adapts the Android WebRTC session-description callbacks to delegates. A static factory fills
 * only the actions a caller needs, and each callback runs its action only if one is set.
 */
using System;
using Xam.WebRtc.Android;

namespace EvleNia.android.Observers
{
    /// <summary>Hands the result of creating or setting a session description to the given actions.</summary>
    public class SdpObserver : Java.Lang.Object, ISdpObserver
    {
        Action<SessionDescription> onCreated;
        Action onSet;
        Action<string> onFailure;

        /// <summary>
        /// onFailure stays null here, so failures reported to this observer go nowhere.
        /// </summary>
        public static SdpObserver OnCreateSuccess(Action<SessionDescription> created) => new SdpObserver { onCreated = created };

        public static SdpObserver OnCreate(Action<SessionDescription> created, Action<string> failed) => new SdpObserver { onCreated = created, onFailure = failed };

        public static SdpObserver OnSet(Action set, Action<string> failed) => new SdpObserver { onSet = set, onFailure = failed };

        public void OnCreateSuccess(SessionDescription sdp) => onCreated?.Invoke(sdp);

        public void OnSetSuccess() => onSet?.Invoke();

        /// <summary>
        /// Creation and setting failures share one action, so the handler cannot tell which step
        /// failed.
        /// </summary>
        public void OnCreateFailure(string error) => onFailure?.Invoke(error);

        public void OnSetFailure(string error) => onFailure?.Invoke(error);
    }
}
