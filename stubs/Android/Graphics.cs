// Stand-in for Mono.Android's Android.Graphics and Android.Graphics.Drawables: colours, colour
// filters, and the shape and state drawables, keeping their colour and shape.

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb) { this.argb = argb; }

        /// <summary>
        /// In this stub, only the stroke width is kept: the colour is dropped and Draw paints no
        /// outline, while Android's GradientDrawable strokes its shape in that width and colour.
        /// </summary>
        public Color(byte r, byte g, byte b, byte a) { argb = (a << 24) | (r << 16) | (g << 8) | b; }

        public int ToArgb() => argb;

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        public static Color DarkGray => new Color(unchecked((int)0xFF444444));
        public static Color Transparent => new Color(0);

        public static implicit operator int(Color color) => color.argb;

        public override string ToString() => "#" + ((uint)argb).ToString("X8");
    }

    public enum BlendMode
    {
        Clear = 0,
        Src = 1,
        SrcOver = 3,
        SrcIn = 5,
        SrcAtop = 9,
    }

    public static class PorterDuff
    {
        public enum Mode
        {
            Clear = 0,
            Src = 1,
            SrcOver = 3,
            SrcIn = 5,
            SrcAtop = 9,
        }
    }

    public class ColorFilter : Java.Lang.Object
    {
    }

    public sealed class BlendModeColorFilter : ColorFilter
    {
        public BlendModeColorFilter(Color color, BlendMode mode)
        {
            Color = color;
            Mode = mode;
        }

        public Color Color { get; }
        public BlendMode Mode { get; }
    }

    public sealed class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
        {
            Color = color;
            Mode = mode;
        }

        public Color Color { get; }
        public PorterDuff.Mode Mode { get; }
    }
}

namespace Android.Graphics.Drawables
{
    public class GradientDrawable : Drawable
    {
        public int Color { get; private set; }
        public float CornerRadius { get; private set; }
        public int StrokeWidth { get; private set; }

        public void SetColor(int argb) => Color = argb;

        public void SetCornerRadius(float radius) => CornerRadius = radius;

        public void SetStroke(int width, Android.Graphics.Color color) => StrokeWidth = width;

        /// <summary>Fills its bounds with its colour.</summary>
        public override void Draw(Canvas canvas)
        {
            // This stub draws a plain rectangle and ignores CornerRadius, while Android rounds the
            // corners by that radius.
            if (Bounds.Width() > 0 && Bounds.Height() > 0)
                canvas.DrawRect(Bounds.Left, Bounds.Top, Bounds.Right, Bounds.Bottom, new Paint { Color = new Android.Graphics.Color(Color) });
        }
    }

    /// <summary>A drawable that changes with the view's state; the stand-in draws nothing.</summary>
    public class StateListDrawable : Drawable
    {
        public override void Draw(Canvas canvas) { }
    }
}
