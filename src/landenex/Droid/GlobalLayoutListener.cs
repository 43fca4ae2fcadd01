/*
 * Keeps the activity it is built with; StartListening adds this object to that activity window's
 * decor view tree observer, after which each global layout pass calls OnGlobalLayout.
 */
using Android.App;
using Android.Views;

namespace landenex.Droid
{
    /// <summary>Listens to the layout passes of the activity's view tree.</summary>
    public class GlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
    {
        readonly Activity activity;

        public GlobalLayoutListener(Activity activity)
        {
            this.activity = activity;
        }

        public void StartListening()
        {
            activity.Window.DecorView.ViewTreeObserver.AddOnGlobalLayoutListener(this);
        }

        public void OnGlobalLayout()
        {
        }
    }
}
