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

        public class WifiLock : StandIn.CountedLock
        {
        }

        public class MulticastLock : StandIn.CountedLock
        {
        }
    }
}
