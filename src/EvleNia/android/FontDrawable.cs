/*
 * Draws one string as an Android drawable. The paint is built once in the constructor, and each
 * Draw measures the glyph and centres it in the current bounds.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Xamarin.Forms.Platform.Android;

namespace EvleNia.android
{
    /// <summary>A text (an icon font's glyph) drawn centred in the drawable's bounds, size pixels high.</summary>
    public class FontDrawable : Drawable
    {
        readonly string text;
        readonly Paint paint;

        public FontDrawable(Context context, string text, int size, Xamarin.Forms.Color color, string font)
        {
            this.text = text;
            paint = new Paint
            {
                Color = color.ToAndroid(),
                TextSize = size,
                Typeface = Typeface.Create(font, TypefaceStyle.Normal),
                TextAlign = Paint.Align.Center,
                AntiAlias = true,
            };
        }

        public override void Draw(Canvas canvas)
        {
            var glyph = new Rect();
            paint.GetTextBounds(text, 0, text.Length, glyph);
            // Text is drawn from its baseline, and GetTextBounds gives Top and Bottom relative to
            // that baseline, so subtracting half their sum centres the glyph: with Top -40 and
            // Bottom 10, the baseline sits 15 px below the centre.
            canvas.DrawText(text, Bounds.CenterX(), Bounds.CenterY() - (glyph.Top + glyph.Bottom) / 2f, paint);
        }
    }
}
