// Stand-in for Mono.Android's Android.Views: the activity's window with its decor view and view
// tree observer, and touch events.
using System;
using System.Collections.Generic;

namespace Android.Views
{
    public enum WindowFeatures
    {
        OptionsPanel = 0,
        NoTitle = 1,
        ActionBar = 8,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
        Fullscreen = 0x400,
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            RawX = x;
            RawY = y;
        }

        public MotionEventActions Action { get; }
        public float RawX { get; }
        public float RawY { get; }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState)
            => new MotionEvent(action, x, y);
    }

    [Flags]
    public enum MetaKeyStates
    {
        None = 0,
    }

    public class View : Java.Lang.Object
    {
        public int Id { get; set; }

        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

        public virtual T FindViewById<T>(int id) where T : View => Id == id ? this as T : null;

        /// <summary>The touches that reached this view.</summary>
        internal List<MotionEvent> Touches { get; } = new List<MotionEvent>();

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            Touches.Add(e);
            return false;
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public int ChildCount => children.Count;

        public void AddView(View child) => children.Add(child);

        public View GetChildAt(int index) => children[index];

        public override T FindViewById<T>(int id)
        {
            if (Id == id)
                return this as T;
            foreach (var child in children)
                if (child.FindViewById<T>(id) is T found)
                    return found;
            return null;
        }
    }

    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }

        internal List<IOnGlobalLayoutListener> GlobalLayoutListeners { get; } = new List<IOnGlobalLayoutListener>();

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => GlobalLayoutListeners.Add(listener);

        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => GlobalLayoutListeners.Remove(listener);

        /// <summary>Called when the view tree has been laid out.</summary>
        public void DispatchOnGlobalLayout()
        {
            foreach (var l in GlobalLayoutListeners.ToArray())
                l.OnGlobalLayout();
        }
    }

    public sealed class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }

        public View DecorView { get; } = DecorWithContent();

        static View DecorWithContent()
        {
            var decor = new ViewGroup();
            decor.AddView(new ViewGroup { Id = Android.Resource.Id.Content });
            return decor;
        }

        public bool RequestFeature(WindowFeatures featureId) => true;

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        public void SetStatusBarColor(Android.Graphics.Color color) { }

        public void SetNavigationBarColor(Android.Graphics.Color color) { }
    }
}
