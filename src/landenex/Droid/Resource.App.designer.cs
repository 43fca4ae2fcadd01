#pragma warning disable 1591

[assembly: global::Android.Runtime.ResourceDesignerAttribute("landenex.Droid.Resource", IsApplication = true)]

namespace landenex.Droid
{
    // The ids of the app's resources under Resources/ that the other designer parts lack.
    public partial class Resource
    {
        public partial class Drawable
        {
            // aapt resource value: 0x7f080001
            public const int FrameRounded = 2131230721;

            // aapt resource value: 0x7f080000
            public const int ic_stat_ic_notification = 2131230720;
        }

        public partial class Layout
        {
            // aapt resource value: 0x7f0b0000
            public const int Tabbar = 2131427328;

            // aapt resource value: 0x7f0b0001
            public const int Toolbar = 2131427329;
        }

        public partial class String
        {
            // aapt resource value: 0x7f100000
            public const int app_name = 2131755008;

            // aapt resource value: 0x7f100001
            public const int chanel_id = 2131755009;
        }

        public partial class Style
        {
            // aapt resource value: 0x7f110000
            public const int MainTheme = 2131820544;
        }
    }
}
#pragma warning restore 1591
