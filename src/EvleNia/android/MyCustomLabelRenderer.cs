/*
 * Replaces the Android renderer for every Xamarin.Forms Label and, once the native view exists and
 * has a background drawable, tints that drawable transparent with SrcIn so the background no
 * longer shows.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using EvleNia.android;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Label), typeof(MyCustomLabelRenderer))]
namespace EvleNia.android
{
    public class MyCustomLabelRenderer : LabelRenderer
    {
        public MyCustomLabelRenderer(Context context) : base(context)
        {
            AutoPackage = false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            if (Control != null && Control.Background != null)
            {
                // BlendModeColorFilter exists only from Android 10 (API 29), so older versions
                // fall back to the PorterDuff overload, which gives the same transparent SrcIn
                // result.
                if (DeviceInfo.Version.Major >= 10)
                {
                    Control.Background.SetColorFilter(new BlendModeColorFilter(Android.Graphics.Color.Transparent, BlendMode.SrcIn));
                }
                else
                {
#pragma warning disable CS0618 // 형식 또는 멤버는 사용되지 않습니다.
                    Control.Background.SetColorFilter(Android.Graphics.Color.Transparent, PorterDuff.Mode.SrcIn);
#pragma warning restore CS0618 // 형식 또는 멤버는 사용되지 않습니다.
                }
            }
        }
    }
}
