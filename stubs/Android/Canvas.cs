// Stand-in for Mono.Android's Android.Graphics bitmaps, canvas, paint, typefaces and rectangles,
// and Android.Graphics.Drawables: real decoding, scaling, cropping, drawing, pixel reads and
// JPEG/PNG encoding through SkiaSharp, with Android's exceptions for bad sizes.
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        internal SKBitmap Sk { get; }

        internal Bitmap(SKBitmap sk) { Sk = sk; }

        public sealed class Config : Java.Lang.Object
        {
            internal SKColorType Type { get; }
            internal SKAlphaType Alpha { get; }

            Config(SKColorType type, SKAlphaType alpha) { Type = type; Alpha = alpha; }

            public static Config Argb8888 { get; } = new Config(SKColorType.Bgra8888, SKAlphaType.Premul);
            public static Config Rgb565 { get; } = new Config(SKColorType.Rgb565, SKAlphaType.Opaque);
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            internal SKEncodedImageFormat Format { get; }

            CompressFormat(SKEncodedImageFormat format) { Format = format; }

            public static CompressFormat Jpeg { get; } = new CompressFormat(SKEncodedImageFormat.Jpeg);
            public static CompressFormat Png { get; } = new CompressFormat(SKEncodedImageFormat.Png);
        }

        public int Width => Sk.Width;
        public int Height => Sk.Height;

        /// <summary>Frees the pixels.</summary>
        public void Recycle() => Sk.Dispose();

        static void CheckSize(int width, int height)
        {
            if (width <= 0 || height <= 0)
                throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
        }

        /// <summary>A new bitmap, all pixels zero (transparent, or black without alpha).</summary>
        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            CheckSize(width, height);
            var sk = new SKBitmap(new SKImageInfo(width, height, config.Type, config.Alpha));
            sk.Erase(SKColor.Empty);
            return new Bitmap(sk);
        }

        /// <summary>The rectangle of the source as a new bitmap.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height)
        {
            if (x < 0) throw new Java.Lang.IllegalArgumentException("x must be >= 0");
            if (y < 0) throw new Java.Lang.IllegalArgumentException("y must be >= 0");
            if (width <= 0) throw new Java.Lang.IllegalArgumentException("width must be > 0");
            if (height <= 0) throw new Java.Lang.IllegalArgumentException("height must be > 0");
            if (x + width > source.Width) throw new Java.Lang.IllegalArgumentException("x + width must be <= bitmap.width()");
            if (y + height > source.Height) throw new Java.Lang.IllegalArgumentException("y + height must be <= bitmap.height()");
            var subset = new SKBitmap();
            source.Sk.ExtractSubset(subset, SKRectI.Create(x, y, width, height));
            return new Bitmap(subset.Copy());
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            CheckSize(dstWidth, dstHeight);
            var sk = new SKBitmap(new SKImageInfo(dstWidth, dstHeight, src.Sk.ColorType, src.Sk.AlphaType));
            src.Sk.ScalePixels(sk, new SKSamplingOptions(filter ? SKFilterMode.Linear : SKFilterMode.Nearest));
            return new Bitmap(sk);
        }

        /// <summary>The colour at (x, y) as an ARGB int.</summary>
        public int GetPixel(int x, int y)
        {
            if (x < 0 || y < 0 || x >= Width || y >= Height)
                throw new Java.Lang.IllegalArgumentException(x < 0 || x >= Width ? "x must be < bitmap.width()" : "y must be < bitmap.height()");
            return (int)(uint)Sk.GetPixel(x, y);
        }

        /// <summary>The colours of the rectangle as ARGB ints, row by row from offset, stride apart.</summary>
        public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            var all = Sk.Pixels;
            for (int row = 0; row < height; row++)
                for (int col = 0; col < width; col++)
                    pixels[offset + row * stride + col] = (int)(uint)all[(y + row) * Width + x + col];
        }

        /// <summary>
        /// Quality is passed to Skia unchecked here, whereas Android throws
        /// IllegalArgumentException for a quality below 0 or above 100. A null stream is also not
        /// refused up front as on Android.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var image = SKImage.FromBitmap(Sk))
            using (var data = image.Encode(format.Format, quality))
            {
                if (data == null)
                    return false;
                data.SaveTo(stream);
                return true;
            }
        }

        public Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream) => Task.Run(() => Compress(format, quality, stream));
    }

    /// <summary>Decodes JPEG, PNG and the other formats Skia reads; null when the data is no image.</summary>
    public static class BitmapFactory
    {
        static Bitmap Wrap(SKBitmap sk) => sk == null ? null : new Bitmap(sk);

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => Wrap(SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length)));

        public static Task<Bitmap> DecodeByteArrayAsync(byte[] data, int offset, int length) => Task.Run(() => DecodeByteArray(data, offset, length));

        public static Bitmap DecodeStream(Stream stream)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return DecodeByteArray(buffer.GetBuffer(), 0, (int)buffer.Length);
        }

        public static Task<Bitmap> DecodeStreamAsync(Stream stream) => Task.Run(() => DecodeStream(stream));

        public static Bitmap DecodeFile(string pathName) => File.Exists(pathName) ? Wrap(SKBitmap.Decode(pathName)) : null;

        public static Task<Bitmap> DecodeFileAsync(string pathName) => Task.Run(() => DecodeFile(pathName));
    }

    public sealed class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;

        public Rect() { }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
        public int CenterX() => (Left + Right) >> 1;
        public int CenterY() => (Top + Bottom) >> 1;
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
    }

    public sealed class Typeface : Java.Lang.Object
    {
        internal SKTypeface Sk { get; }

        Typeface(SKTypeface sk) { Sk = sk; }

        /// <summary>The asset the typeface was read from, if it was.</summary>
        internal string Source { get; private set; }

        public static Typeface Default { get; } = new Typeface(SKTypeface.Default);

        /// <summary>The family of that name; an unknown family gives the default typeface, as on Android.</summary>
        public static Typeface Create(string familyName, TypefaceStyle style)
        {
            var weight = (style & TypefaceStyle.Bold) != 0 ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal;
            var slant = (style & TypefaceStyle.Italic) != 0 ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright;
            var sk = familyName == null ? null : SKFontManager.Default.MatchFamily(familyName, new SKFontStyle(weight, SKFontStyleWidth.Normal, slant));
            return sk == null ? Default : new Typeface(sk);
        }

        /// <summary>Reads the font asset; a missing asset fails as on Android.</summary>
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
        {
            string file = System.IO.Path.Combine(Android.Content.Res.AssetManager.Folder, path);
            if (!System.IO.File.Exists(file))
                throw new Java.Lang.RuntimeException("Font asset not found " + path);
            return new Typeface(SKTypeface.FromFile(file) ?? SKTypeface.Default) { Source = file };
        }
    }

    public sealed class Paint : Java.Lang.Object
    {
        public enum Align
        {
            Left = 0,
            Center = 1,
            Right = 2,
        }

        public Color Color { get; set; } = new Color(unchecked((int)0xFF000000));
        public float TextSize { get; set; } = 12;
        public Typeface Typeface { get; set; } = Typeface.Default;
        public Align TextAlign { get; set; }
        public bool AntiAlias { get; set; }

        internal SKPaint ToSk() => new SKPaint { Color = (SKColor)(uint)Color.ToArgb(), IsAntialias = AntiAlias };

        internal SKFont ToSkFont() => new SKFont(Typeface.Sk, TextSize);

        public float MeasureText(string text) => ToSkFont().MeasureText(text);

        /// <summary>The bounds of the inked part of the text drawn at (0, 0), rounded outwards.</summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            ToSkFont().MeasureText(text.Substring(start, end - start), out SKRect r);
            bounds.Left = (int)Math.Floor(r.Left);
            bounds.Top = (int)Math.Floor(r.Top);
            bounds.Right = (int)Math.Ceiling(r.Right);
            bounds.Bottom = (int)Math.Ceiling(r.Bottom);
        }
    }

    public sealed class Canvas : Java.Lang.Object
    {
        readonly SKCanvas sk;

        public Canvas(Bitmap bitmap) { sk = new SKCanvas(bitmap.Sk); }

        public void DrawPaint(Paint paint)
        {
            using (var p = paint.ToSk())
                sk.DrawPaint(p);
            sk.Flush();
        }

        public void DrawRect(float left, float top, float right, float bottom, Paint paint)
        {
            using (var p = paint.ToSk())
                sk.DrawRect(SKRect.Create(left, top, right - left, bottom - top), p);
            sk.Flush();
        }

        /// <summary>Draws the text with its baseline at y, aligned to x as the paint says.</summary>
        public void DrawText(string text, float x, float y, Paint paint)
        {
            using (var p = paint.ToSk())
            using (var font = paint.ToSkFont())
                sk.DrawText(text, x, y, (SKTextAlign)paint.TextAlign, font, p);
            sk.Flush();
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public Rect Bounds { get; private set; } = new Rect();

        public ColorFilter ColorFilter { get; private set; }

        /// <summary>The tint colour set, null when none was.</summary>
        public int? Tint { get; private set; }

        public void SetColorFilter(ColorFilter colorFilter) => ColorFilter = colorFilter;

        [System.Obsolete("deprecated")]
        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = new PorterDuffColorFilter(color, mode);

        /// <summary>
        /// The tint is only stored in this stub; Draw never applies it.
        /// </summary>
        public void SetTint(int tintColor) => Tint = tintColor;

        public void SetBounds(int left, int top, int right, int bottom) => Bounds = new Rect(left, top, right, bottom);

        public abstract void Draw(Canvas canvas);
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }

        public Color Color { get; set; }

        /// <summary>Fills its bounds; nothing while they are empty.</summary>
        public override void Draw(Canvas canvas)
        {
            // The fill uses the plain Color. Neither ColorFilter nor Tint set on the drawable is
            // applied, whereas Android's ColorDrawable draws through both.
            if (Bounds.Width() > 0 && Bounds.Height() > 0)
                canvas.DrawRect(Bounds.Left, Bounds.Top, Bounds.Right, Bounds.Bottom, new Paint { Color = Color });
        }
    }
}
