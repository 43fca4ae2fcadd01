// Stand-in for Mono.Android's Android.Views: the activity's window with its decor view (measured
// to the display, drawing the window background) and view tree observer, views that measure and
// draw, and touch events.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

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
        ForceNotFullscreen = 0x800,
    }

    [Flags]
    public enum SystemUiFlags
    {
        LowProfile = 0x1,
        HideNavigation = 0x2,
        Fullscreen = 0x4,
        LayoutStable = 0x100,
        LayoutHideNavigation = 0x200,
        ImmersiveSticky = 0x1000,
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0,
    }

    public class WindowManagerLayoutParams : Java.Lang.Object
    {
        public float ScreenBrightness { get; set; } = -1;

        /// <summary>
        /// Only the brightness is copied and nothing is returned, unlike Android's CopyFrom, which
        /// copies every field and returns a mask of what changed.
        /// </summary>
        public void CopyFrom(WindowManagerLayoutParams o) => ScreenBrightness = o.ScreenBrightness;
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

        /// <summary>
        /// The down time, event time and meta state are dropped, and x and y become RawX and RawY;
        /// Android's MotionEvent keeps all of them.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState)
            => new MotionEvent(action, x, y);
    }

    [Flags]
    public enum MetaKeyStates
    {
        None = 0,
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 0x40000000,
        AtMost = unchecked((int)0x80000000),
    }

    public class View : Java.Lang.Object
    {
        internal View() { }

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public Android.Content.Res.Resources Resources => (Context ?? Android.App.Application.Context).Resources;

        public int Id { get; set; }
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public Drawable Background { get; set; }
        internal int BackgroundResource { get; private set; }
        public float ScaleX { get; set; } = 1;
        public float ScaleY { get; set; } = 1;
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public bool IsFocused { get; private set; }

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public void SetBackgroundResource(int resid)
        {
            BackgroundResource = resid;
            // Any non-zero id gives a blank GradientDrawable, while Android would load the
            // drawable that the resource id names.
            Background = resid == 0 ? null : new GradientDrawable();
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public sealed class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }

            public bool HasFocus { get; }
        }

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        /// <summary>
        /// This stub always takes focus and returns true; on Android, a view that is not focusable
        /// or not visible gets no focus and returns false.
        /// </summary>
        public bool RequestFocus()
        {
            if (!IsFocused)
            {
                IsFocused = true;
                FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            }
            return true;
        }

        public void ClearFocus()
        {
            if (IsFocused)
            {
                IsFocused = false;
                FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
            }
        }

        public View FindViewById(int id) => FindViewById<View>(id);

        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

        public virtual T FindViewById<T>(int id) where T : View => Id == id ? this as T : null;

        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xC0000000));
            public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        /// <summary>By default a view takes the size the spec gives, 0 when unspecified.</summary>
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
            => SetMeasuredDimension(GetDefaultSize(0, widthMeasureSpec), GetDefaultSize(0, heightMeasureSpec));

        public static int GetDefaultSize(int size, int measureSpec)
            => MeasureSpec.GetMode(measureSpec) == MeasureSpecMode.Unspecified ? size : MeasureSpec.GetSize(measureSpec);

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
            // Laid out at the measured size: the background covers the view.
            Background?.SetBounds(0, 0, measuredWidth, measuredHeight);
        }

        /// <summary>Draws the background, then the view's content.</summary>
        public void Draw(Canvas canvas)
        {
            Background?.Draw(canvas);
            // A ViewGroup's children are not drawn here, unlike Android, whose Draw also
            // dispatches drawing to the children.
            OnDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas) { }

        /// <summary>The touches that reached this view.</summary>
        internal List<MotionEvent> Touches { get; } = new List<MotionEvent>();

        /// <summary>
        /// The event is only recorded and reported as not handled; it never reaches OnTouchEvent,
        /// listeners or, in a ViewGroup, the children.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            Touches.Add(e);
            return false;
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        internal ViewGroup() { }

        public ViewGroup(Context context) : base(context) { }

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

        /// <summary>The window's top view, with the theme's white window background, holding the content view.</summary>
        public View DecorView { get; } = DecorWithContent();

        static View DecorWithContent()
        {
            var decor = new ViewGroup { Background = new ColorDrawable(new Color(unchecked((int)0xFFFFFFFF))) };
            decor.AddView(new ViewGroup { Id = Android.Resource.Id.Content });
            return decor;
        }

        public bool RequestFeature(WindowFeatures featureId) => true;

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;

        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();

        /// <summary>
        /// Both bar colours are discarded, while Android paints the bars.
        /// </summary>
        public void SetStatusBarColor(Android.Graphics.Color color) { }

        public void SetNavigationBarColor(Android.Graphics.Color color) { }
    }
}
