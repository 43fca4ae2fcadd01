// Stand-in for Mono.Android's Android.Net.Wifi: the Wi-Fi manager and its locks, and
// Android.Net.WifiMode. Plain: the radio's state is kept and given back.
namespace Android.Net
{
    public enum WifiMode
    {
        Full = 1,
        ScanOnly = 2,
        FullHighPerf = 3,
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager : Java.Lang.Object
    {
        public bool IsWifiEnabled { get; private set; } = true;

        public bool SetWifiEnabled(bool enabled) => IsWifiEnabled = enabled;

        public WifiLock CreateWifiLock(Android.Net.WifiMode lockType, string tag) => new WifiLock();

        public MulticastLock CreateMulticastLock(string tag) => new MulticastLock();

        public class WifiLock : Java.Lang.Object
        {
            // Reference counted unless told otherwise: each Acquire then needs its own Release.
            int holds;
            bool counted = true;

            public bool IsHeld => holds > 0;

            public void SetReferenceCounted(bool value) => counted = value;

            public void Acquire() => holds = counted ? holds + 1 : 1;

            public void Release() => holds = counted ? System.Math.Max(holds - 1, 0) : 0;
        }

        public class MulticastLock : Java.Lang.Object
        {
            // Reference counted unless told otherwise: each Acquire then needs its own Release.
            int holds;
            bool counted = true;

            public bool IsHeld => holds > 0;

            public void SetReferenceCounted(bool refCounted) => counted = refCounted;

            public void Acquire() => holds = counted ? holds + 1 : 1;

            public void Release() => holds = counted ? System.Math.Max(holds - 1, 0) : 0;
        }
    }
}
