// StandIn.CountedLock: what Android's wake, Wi-Fi and multicast locks share in this stand-in.
// Reference counted unless told otherwise: each Acquire then needs its own Release.
namespace StandIn
{
    public abstract class CountedLock : Java.Lang.Object
    {
        int holds;
        bool counted = true;

        public bool IsHeld => holds > 0;

        public void SetReferenceCounted(bool value) => counted = value;

        public void Acquire() => holds = counted ? holds + 1 : 1;

        public void Release() => holds = counted ? System.Math.Max(holds - 1, 0) : 0;
    }
}
