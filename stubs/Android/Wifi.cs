// Stand-in for Mono.Android's Android.Net.Wifi: the Wi-Fi manager.
namespace Android.Net.Wifi
{
    public class WifiManager : Java.Lang.Object
    {
    }
}
