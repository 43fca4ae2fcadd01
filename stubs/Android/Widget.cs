// Stand-in for Mono.Android's Android.Widget and Xamarin.Google.Android.Material's Snackbar: the
// widgets the Forms renderers create, keeping what is set on them, a text view measuring its text
// through SkiaSharp, and toasts and snackbars, kept by the device as shown.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class TextView : View
    {
        InputTypes inputType = InputTypes.ClassText;

        public TextView(Context context) : base(context) { }

        public string Text { get; set; } = "";
        public float TextSize { get; set; } = 14;
        public Typeface Typeface { get; set; }
        public bool IsAllCaps { get; private set; }
        public int MinLines { get; private set; }
        public int MaxLines { get; private set; } = int.MaxValue;
        public IKeyListener KeyListener { get; set; }
        public ImeAction ImeOptions { get; set; }

        /// <summary>Setting the input type also sets the key listener that type accepts.</summary>
        public InputTypes InputType
        {
            get => inputType;
            set
            {
                inputType = value;
                KeyListener = ((int)value & 0xf) == (int)InputTypes.ClassNumber
                    ? DigitsKeyListener.GetInstance(value.HasFlag(InputTypes.NumberFlagDecimal) ? "0123456789." : "0123456789")
                    : (IKeyListener)TextKeyListener.Instance;
            }
        }

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2,
        }

        /// <summary>
        /// The buffer type is ignored and the text is kept as a plain string, while Android wraps
        /// it as that type says.
        /// </summary>
        public void SetText(string text, BufferType type) => Text = text;

        /// <summary>Pixels as given; dp and sp at the device's density.</summary>
        public void SetTextSize(Android.Util.ComplexUnitType unit, float size)
            => TextSize = unit == Android.Util.ComplexUnitType.Px ? size : (float)(size * StandIn.Device.Current.Density);

        /// <summary>Wraps the text at spaces to the width it may take (a longer word keeps a line of its
        /// own); the height is the number of lines times the font's line height.</summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            using (var font = new SkiaSharp.SKFont((Typeface ?? Typeface.Default).Sk, TextSize))
            {
                var widthMode = MeasureSpec.GetMode(widthMeasureSpec);
                float max = widthMode == MeasureSpecMode.Unspecified ? float.MaxValue : MeasureSpec.GetSize(widthMeasureSpec);
                int lines = 0;
                float widest = 0;
                foreach (var paragraph in (Text ?? "").Split('\n'))
                {
                    string line = null;
                    foreach (var word in paragraph.Split(' '))
                    {
                        string longer = line == null ? word : line + " " + word;
                        if (line != null && font.MeasureText(longer) > max)
                        {
                            widest = Math.Max(widest, font.MeasureText(line));
                            lines++;
                            longer = word;
                        }
                        line = longer;
                    }
                    widest = Math.Max(widest, font.MeasureText(line));
                    lines++;
                }
                int width = widthMode == MeasureSpecMode.Exactly ? (int)max : (int)Math.Min(Math.Ceiling(widest), max);
                // Padding, MinLines and MaxLines do not enter the measured size here, unlike
                // Android's TextView.
                int height = lines * (int)Math.Ceiling(font.Spacing);
                var heightMode = MeasureSpec.GetMode(heightMeasureSpec);
                if (heightMode != MeasureSpecMode.Unspecified)
                    height = heightMode == MeasureSpecMode.Exactly ? MeasureSpec.GetSize(heightMeasureSpec) : Math.Min(height, MeasureSpec.GetSize(heightMeasureSpec));
                SetMeasuredDimension(width, height);
            }
        }

        public void SetAllCaps(bool allCaps) => IsAllCaps = allCaps;

        public void SetLines(int lines)
        {
            MinLines = lines;
            MaxLines = lines;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { Background = new StateListDrawable(); }

        public int SelectionStart { get; private set; }

        public void SetSelection(int index) => SelectionStart = index;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class CompoundButton : Button
    {
        bool isChecked;

        public CompoundButton(Context context) : base(context) { }

        public sealed class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }

            public bool IsChecked { get; }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public void Toggle() => Checked = !Checked;
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }

        public Drawable ThumbDrawable { get; set; } = new StateListDrawable();
        public Drawable TrackDrawable { get; set; } = new StateListDrawable();
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public ColorFilter ColorFilter { get; private set; }

        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = new PorterDuffColorFilter(color, mode);
    }

    /// <summary>A search field with its close button.</summary>
    public class SearchView : ViewGroup
    {
        public SearchView(Context context) : base(context)
        {
            AddView(new ImageView(context) { Id = Android.Content.Res.Resources.SearchCloseButtonId });
        }
    }

    public class SeekBar : View
    {
        public SeekBar(Context context) : base(context) { }
    }

    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context) { }

        public int Selector { get; private set; }
        public Color CacheColorHint { get; set; }

        /// <summary>
        /// Only the id is kept, while Android loads the drawable it names.
        /// </summary>
        public void SetSelector(int resID) => Selector = resID;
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
            // Nothing is displayed: the text and length are recorded on the device, where Android
            // would put a toast on screen.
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

        /// <summary>
        /// The view and duration are ignored, unlike Material's Snackbar, which attaches to a
        /// parent found from the view and times itself by the duration.
        /// </summary>
        public static Snackbar Make(View view, string text, int duration) => new Snackbar(text);

        public void Show()
        {
            lock (StandIn.Device.Current.Toasts)
                StandIn.Device.Current.Snackbars.Add(text);
        }
    }
}
