// Stand-in for AndroidX Fragment (AndroidX.Fragment.App.Fragment) and AndroidX Core's window
// helpers (AndroidX.Core.View): the system bars' state is kept on the window's decor view.
namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object
    {
        public Android.App.Activity Activity { get; internal set; }

        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
    }
}

namespace AndroidX.Core.View
{
    public class WindowInsetsCompat : Java.Lang.Object
    {
        public static class Type
        {
            public static int StatusBars() => 1;
            public static int NavigationBars() => 2;
        }
    }

    public class WindowInsetsControllerCompat : Java.Lang.Object
    {
        public const int BehaviorShowTransientBarsBySwipe = 2;

        /// <summary>
        /// The window and view are ignored; Hide and Show only change HiddenBars, while AndroidX
        /// hides or shows the real bars.
        /// </summary>
        public WindowInsetsControllerCompat(Android.Views.Window window, Android.Views.View view) { }

        public int HiddenBars { get; private set; }
        public int SystemBarsBehavior { get; set; }

        public void Hide(int types) => HiddenBars |= types;

        public void Show(int types) => HiddenBars &= ~types;
    }

    public static class WindowCompat
    {
        public static void SetDecorFitsSystemWindows(Android.Views.Window window, bool decorFitsSystemWindows) { }
    }
}
