/*
 * Android implementation registered with the Xamarin.Forms DependencyService that renders a font
 * icon glyph into a square PNG byte array and measures how tall text becomes when wrapped to a
 * given width. Both methods use the application context captured at construction. MeasureTextSize
 * reuses one cached Typeface until a different font name is requested.
 */
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;
using EvleNia.android;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(EvleNia.android.FontConvertor))]

namespace EvleNia.android
{
    public class FontConvertor : IFontConvertor
    {
        public FontConvertor()
        {
            _Context = Xamarin.Essentials.Platform.AppContext;
        }

        Context _Context;

        Typeface textTypeface;
        string textTypefaceName;


        /// <summary>
        /// Draws the glyph into a size-by-size bitmap and returns it as PNG bytes; with the default
        /// 32 the image is 32x32 pixels.
        /// </summary>
        public byte[] FontToByteArray(TrueType trueType, string fontIcon, Xamarin.Forms.Color color, int size = 32)//schriftart als bild int value
        {
            using (var stream = new MemoryStream())
            {
                
                // The font name comes from the string table: Text15 when trueType is Regular,
                // Text12 for any other value.
                Drawable drawable = new FontDrawable(_Context, fontIcon, size, color, trueType==TrueType.Regular
                    ? Localization.StringTable.Text15() : Localization.StringTable.Text12());             
                Bitmap bitmap = createBitmap(drawable, size, size);
                bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
                return stream.ToArray();
            }
        }

        Bitmap createBitmap(Drawable drawable, int width, int height)
        {
            // Argb8888 keeps an alpha channel, so pixels the glyph does not cover stay
            // transparent.
            Bitmap bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(bitmap);
            drawable.SetBounds(0, 0, width, height);
            drawable.Draw(canvas);
            return bitmap;
        }


        //implementiert über das IFontConvertor Interface
        public double MeasureTextSize(string text, double width, double fontSize, string fontName = null)//größeobek mesuren
        {


            //Create box to measure text
            TextView textView = new TextView(_Context);
            textView.Typeface= GetTypeface(fontName);
            textView.SetText(text, TextView.BufferType.Normal);
            textView.SetTextSize(ComplexUnitType.Px, (float)fontSize); //text as px

            // AtMost caps the width so the text wraps, and Unspecified lets the height grow to fit
            // every line, so MeasuredHeight is the wrapped height in pixels.
            int WidthSpec = Android.Views.View.MeasureSpec.MakeMeasureSpec((int)width, Android.Views.MeasureSpecMode.AtMost);//meassure
            int HeightSpec=Android.Views.View.MeasureSpec.MakeMeasureSpec(0, Android.Views.MeasureSpecMode.Unspecified);

            textView.Measure(WidthSpec, HeightSpec);

            return textView.MeasuredHeight;
        }


        Typeface GetTypeface(string fontName)//typ der schriftart
        {
            if (fontName == null)
            {
                return Typeface.Default;
            }
            else
            {
                // A null name returns the default typeface and leaves the cache untouched.
                if (textTypeface == null || textTypefaceName != fontName)
                {
                    textTypeface = Typeface.Create(fontName, TypefaceStyle.Normal);
                    textTypefaceName = fontName;

                }
                return textTypeface;
            }
        }

    }
}
