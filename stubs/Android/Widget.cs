// Stand-in for Mono.Android's Android.Widget and Xamarin.Google.Android.Material's Snackbar: toasts
// and snackbars, kept by the device as shown.
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public sealed class Toast : Java.Lang.Object
    {
        readonly string text;
        readonly ToastLength duration;

        Toast(string text, ToastLength duration)
        {
            this.text = text;
            this.duration = duration;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text, duration);

        public void Show()
        {
            lock (StandIn.Device.Current.Toasts)
                StandIn.Device.Current.Toasts.Add((text, duration));
        }
    }
}

namespace Google.Android.Material.Snackbar
{
    public sealed class Snackbar : Java.Lang.Object
    {
        public const int LengthShort = -1;
        public const int LengthLong = 0;

        readonly string text;

        Snackbar(string text) { this.text = text; }

        public static Snackbar Make(View view, string text, int duration) => new Snackbar(text);

        public void Show()
        {
            lock (StandIn.Device.Current.Toasts)
                StandIn.Device.Current.Snackbars.Add(text);
        }
    }
}
