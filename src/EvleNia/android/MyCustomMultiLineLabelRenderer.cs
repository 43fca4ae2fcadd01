/*
 * Renders CustomMultiLineLabel on Android by copying the element's Lines value onto the native
 * text view's line count whenever a new element is attached.
 */
using Android.Content;
using EvleNia.android;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomMultiLineLabel), typeof(MyCustomMultiLineLabelRenderer))]
namespace EvleNia.android
{
    public class MyCustomMultiLineLabelRenderer : LabelRenderer
    {
        public MyCustomMultiLineLabelRenderer(Context context) : base(context)
        {
            AutoPackage = false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            CustomMultiLineLabel view;

            if (Control != null)
            {
                // The export attribute pairs this renderer with CustomMultiLineLabel, so the cast
                // holds; Lines is read only here, when the element changes.
                view = (CustomMultiLineLabel)Element;

                if (view != null)
                {
                    Control.SetLines(view.Lines);
                }
            }
        }
    }
}
