// Stand-in for Rg.Plugins.Popup's Android platform and ZXing.Net.Mobile.Forms' Android platform:
// their Init calls, which only mark the plug-in as set up.
namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Android.Content.Context context) { IsInitialized = true; }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static bool IsInitialized { get; private set; }

        public static void Init() { IsInitialized = true; }
    }
}
