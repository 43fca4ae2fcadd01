// Stand-in for Mono.Android's Android.Graphics and Android.Graphics.Drawables: colours, colour
// filters, typefaces read from assets, and drawables that keep their tint, filter and shape.
using System;
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb) { this.argb = argb; }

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

    public class Typeface : Java.Lang.Object
    {
        internal Typeface(string source) { Source = source; }

        /// <summary>Where the typeface was read from.</summary>
        internal string Source { get; }

        /// <summary>Reads the font asset; a missing asset fails as on Android.</summary>
        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            string file = System.IO.Path.Combine(AssetManager.Folder, path);
            if (!File.Exists(file))
                throw new Java.Lang.RuntimeException("Font asset not found " + path);
            return new Typeface(file);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public ColorFilter ColorFilter { get; private set; }

        /// <summary>The tint colour set, null when none was.</summary>
        public int? Tint { get; private set; }

        public void SetColorFilter(ColorFilter colorFilter) => ColorFilter = colorFilter;

        [Obsolete("deprecated")]
        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = new PorterDuffColorFilter(color, mode);

        public void SetTint(int tintColor) => Tint = tintColor;
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }

        public Color Color { get; }
    }

    public class GradientDrawable : Drawable
    {
        public int Color { get; private set; }
        public float CornerRadius { get; private set; }
        public int StrokeWidth { get; private set; }

        public void SetColor(int argb) => Color = argb;

        public void SetCornerRadius(float radius) => CornerRadius = radius;

        public void SetStroke(int width, Android.Graphics.Color color) => StrokeWidth = width;
    }
}
