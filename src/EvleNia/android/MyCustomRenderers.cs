/*
 * Android renderers for the app's Xamarin.Forms custom controls, each bound to its Forms type by
 * the ExportRenderer attributes above. Every renderer calls the base OnElementChanged first,
 * because that call creates the native Control, and only then restyles it: it hides underlines,
 * restricts keyboards, recolors, resizes or swaps the typeface. Some also override
 * OnElementPropertyChanged so that later bindable-property changes reach the native view. The
 * classes share no state. Color filters branch on OS version because BlendModeColorFilter exists
 * only from Android 10 (API 29); older devices use the PorterDuff overload.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using Font = Android.Graphics.Typeface;
using Android.Graphics.Drawables;
using SearchView = Android.Widget.SearchView;

[assembly: ExportRenderer(typeof(InnerCustomContentPage), typeof(EvleNia.android.MyCustomContentPageRenderer))]
[assembly: ExportRenderer(typeof(CustomEntry), typeof(EvleNia.android.MyCustomEntryRenderer))]
[assembly: ExportRenderer(typeof(CustomNumericEntry), typeof(EvleNia.android.MyCustomNumericEntryRenderer))]
[assembly: ExportRenderer(typeof(CustomPicker), typeof(EvleNia.android.MyCustomPickerRenderer))]
[assembly: ExportRenderer(typeof(CustomSwitch), typeof(EvleNia.android.MyCustomSwitchRenderer))]
[assembly: ExportRenderer(typeof(CustomSearchbar), typeof(EvleNia.android.MyCustomSearchbarRenderer))]
[assembly: ExportRenderer(typeof(CustomSlider), typeof(EvleNia.android.MyCustomSliderRenderer))]
[assembly: ExportRenderer(typeof(CustomButton), typeof(EvleNia.android.MyCustomButtonRenderer))]
[assembly: ExportRenderer(typeof(CustomFrame), typeof(EvleNia.android.MyCustomFrameRenderer))]
[assembly: ExportRenderer(typeof(CustomEditor), typeof(EvleNia.android.MyCustomEditorRenderer))]
[assembly: ExportRenderer(typeof(CustomNumericEditor), typeof(EvleNia.android.MyCustomNumericEditorRenderer))]
[assembly: ExportRenderer(typeof(CustomViewCell), typeof(EvleNia.android.MyCustomViewCellRenderer))]
[assembly: ExportRenderer(typeof(CustomWebView), typeof(EvleNia.android.MyCustomWebViewRenderer))]
[assembly: ExportRenderer(typeof(CustomFontItzmeLabel), typeof(EvleNia.android.MyFontItzmeLabelRenderer))]
[assembly: ExportRenderer(typeof(CustomFontItzmeButton), typeof(EvleNia.android.MyFontItzmeButtonRenderer))]
[assembly: ExportRenderer(typeof(CustomFontAwesomeLabel), typeof(EvleNia.android.MyFontAwesomeLabelRenderer))]
[assembly: ExportRenderer(typeof(CustomFontAwesomeButton), typeof(EvleNia.android.MyFontAwesomeButtonRenderer))]

namespace EvleNia.android
{
    /// <summary>
    /// Maps InnerCustomContentPage to the stock page renderer with no changes, so it renders like a
    /// plain ContentPage.
    /// </summary>
    public class MyCustomContentPageRenderer : Xamarin.Forms.Platform.Android.PageRenderer
    {
        public MyCustomContentPageRenderer(Context context) : base(context) { }
    }
}

namespace EvleNia.android
{
    /// <summary>
    /// Renders CustomEntry as an EditText with its underline hidden, suggestions turned off and a
    /// small left inset.
    /// </summary>
    public class MyCustomEntryRenderer : Xamarin.Forms.Platform.Android.EntryRenderer
    {
        public MyCustomEntryRenderer(Context context) : base(context)
        {
            AutoPackage = false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            // The base call builds Control, so every step below depends on running after it.
            base.OnElementChanged(e);

            // Set the line color
            if (Control != null)
            {
                // A default EditText draws its underline through this background drawable, so
                // tinting it transparent with SrcIn hides the line. When there is no background,
                // there is nothing to tint.
                if (Control.Background != null)
                {
                    // Android 10 equals API 29, the first level with BlendModeColorFilter. Earlier
                    // versions take the PorterDuff.Mode overload instead.
                    if (DeviceInfo.Version.Major >= 10)
                        Control.Background.SetColorFilter(new BlendModeColorFilter(Color.Transparent, BlendMode.SrcIn));
                    else
                        Control.Background.SetColorFilter(Color.Transparent, PorterDuff.Mode.SrcIn);
                }

                // generic text input type
                Control.InputType = InputTypes.TextFlagNoSuggestions;

                // The arguments are raw pixels, not dp: 5 px on the left and none on the other
                // sides. The inset therefore looks narrower on denser screens.
                Control.SetPadding(5, 0, 0, 0);
            }
        }
    }
}

namespace EvleNia.android
{
    /// <summary>
    /// Renders CustomNumericEntry like CustomEntry but limits typed characters to digits, the point
    /// and the minus sign.
    /// </summary>
    public class MyCustomNumericEntryRenderer : Xamarin.Forms.Platform.Android.EntryRenderer
    {
        public MyCustomNumericEntryRenderer(Context context) : base(context)
        {
            AutoPackage = false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Set the line color
            if (Control != null)
            {
                if (Control.Background != null)
                {
                    if (DeviceInfo.Version.Major >= 10)
                        Control.Background.SetColorFilter(new BlendModeColorFilter(Color.Transparent, BlendMode.SrcIn));
                    else
                        Control.Background.SetColorFilter(Color.Transparent, PorterDuff.Mode.SrcIn);
                }

                // integer / decimal numeric input type
                Control.InputType = InputTypes.TextFlagNoSuggestions;
                // The listener filters single keystrokes only. Typing "a-1.5" drops the "a" and
                // keeps "-1.5". It does not check the order of characters, so a value such as
                // "1-2" can also be entered.
                Control.KeyListener = DigitsKeyListener.GetInstance("01234567890.-");
            }
        }
    }
}

namespace EvleNia.android
{
    /// <summary>
    /// Drives the native picker's text size from CustomPicker.CustomFontSize, both when the element
    /// is attached and whenever that property changes later.
    /// </summary>
    public class MyCustomPickerRenderer : Xamarin.Forms.Platform.Android.PickerRenderer
    {
        public MyCustomPickerRenderer(Context context) : base(context)
        {
            AutoPackage = false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            // This runs only when an element is attached, not when one is detached. The cast holds
            // because the registration above maps only CustomPicker to this renderer.
            if (e.NewElement != null)
            {
                // The TextView.TextSize setter reads its value as scaled pixels (sp), so the size
                // follows the user's font-scale setting.
                Control.TextSize = (Element as CustomPicker).CustomFontSize;
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            CustomPicker element = (CustomPicker)Element;

            // All other property changes are left to the base renderer. Only the custom size is
            // copied here.
            if (e.PropertyName == CustomPicker.CustomFontSizeProperty.PropertyName)
            {
                Control.TextSize = element.CustomFontSize;
            }
        }
    }
}

namespace EvleNia.android
{
    /// <summary>
    /// Colors a switch's thumb and track from the active UI theme according to its checked state,
    /// and recolors both whenever the native switch toggles.
    /// </summary>
    public class MyCustomSwitchRenderer : Xamarin.Forms.Platform.Android.SwitchRenderer
    {
        /// <summary>
        /// The SDK level is read once per renderer and then picks the color-filter API used in both
        /// coloring paths.
        /// </summary>
        private BuildVersionCodes version = Build.VERSION.SdkInt;
        /// <summary>
        /// Both colors are fixed when the renderer is constructed, so a switch already on screen
        /// keeps the theme it was created under.
        /// </summary>
        private Xamarin.Forms.Color offColor = UI.CurrentTheme == UI.UITheme.Itzme ? Theme.Itzme.Dull : Theme.EvleNia.SandDuneFaint;
        private Xamarin.Forms.Color onColor = UI.CurrentTheme == UI.UITheme.Itzme ? Theme.Itzme.Mist : Theme.EvleNia.SandDuneDarker;

        public MyCustomSwitchRenderer(Context context) : base(context)
        {
            AutoPackage = false;
        }

        /// <summary>
        /// Removes the CheckedChange handler before disposal so the native switch stops calling
        /// into this renderer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (Control != null)
                Control.CheckedChange -= OnControlCheckedChange;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Paints the colors for the current state, then subscribes so that each later toggle
        /// repaints through OnControlCheckedChange.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Switch> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                try
                {
                    // Q is API 29, the same Android 10 threshold the other renderers test through
                    // DeviceInfo.
                    if (version >= BuildVersionCodes.Q)
                    {
                        if (Control.Checked)
                        {
                            Control.ThumbDrawable.SetColorFilter(new BlendModeColorFilter(onColor.ToAndroid(), BlendMode.SrcAtop));
                            // The track uses the same color with its HSL luminosity lowered by
                            // 0.25, clamped to 0–1. For example, luminosity 0.8 becomes 0.55, so
                            // the track is darker than the thumb. The int cast turns the Android
                            // color into the ARGB value that SetTint takes.
                            Control.TrackDrawable.SetTint((int)onColor.AddLuminosity(-0.25).ToAndroid());
                        }
                        else
                        {
                            Control.ThumbDrawable.SetColorFilter(new BlendModeColorFilter(offColor.ToAndroid(), BlendMode.SrcAtop));
                            Control.TrackDrawable.SetTint((int)offColor.AddLuminosity(-0.25).ToAndroid());
                        }
                    }
                    else
                    {
                        if (Control.Checked)
                        {
                            Control.ThumbDrawable.SetColorFilter(onColor.ToAndroid(), PorterDuff.Mode.SrcAtop);
                            Control.TrackDrawable.SetTint((int)onColor.AddLuminosity(-0.25).ToAndroid());
                        }
                        else
                        {
                            Control.ThumbDrawable.SetColorFilter(offColor.ToAndroid(), PorterDuff.Mode.SrcAtop);
                            Control.TrackDrawable.SetTint((int)offColor.AddLuminosity(-0.25).ToAndroid());
                        }
                    }

                    // Subscription happens only after the initial colors are applied, so the
                    // handler always starts from a painted state.
                    Control.CheckedChange += OnControlCheckedChange;
                }
                catch { }
            }
        }

        /// <summary>
        /// Writes the native checked state into IsToggled so the Forms element follows the switch,
        /// then repaints the thumb and track with the same rules used at attach time.
        /// </summary>
        private void OnControlCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // SetValueFromRenderer updates the bindable property without pushing the value back to
            // the renderer as an ordinary set would.
            Element.SetValueFromRenderer(Xamarin.Forms.Switch.IsToggledProperty, Control.Checked);

            if (version >= BuildVersionCodes.Q)
            {
                if (Control.Checked)
                {
                    Control.ThumbDrawable.SetColorFilter(new BlendModeColorFilter(onColor.ToAndroid(), BlendMode.SrcAtop));
                    Control.TrackDrawable.SetTint((int)onColor.AddLuminosity(-0.25).ToAndroid());
                }
                else
                {
                    Control.ThumbDrawable.SetColorFilter(new BlendModeColorFilter(offColor.ToAndroid(), BlendMode.SrcAtop));
                    Control.TrackDrawable.SetTint((int)offColor.AddLuminosity(-0.25).ToAndroid());
                }
            }
            else
            {
                if (Control.Checked)
                {
                    Control.ThumbDrawable.SetColorFilter(onColor.ToAndroid(), PorterDuff.Mode.SrcAtop);
                    Control.TrackDrawable.SetTint((int)onColor.AddLuminosity(-0.25).ToAndroid());
                }
                else
                {
                    Control.ThumbDrawable.SetColorFilter(offColor.ToAndroid(), PorterDuff.Mode.SrcAtop);
                    Control.TrackDrawable.SetTint((int)offColor.AddLuminosity(-0.25).ToAndroid());
                }
            }
        }
    }
}

namespace EvleNia.android
{
    /// <summary>
    /// Tints the SearchView's close (clear) button with a palette color from the app's UI class.
    /// </summary>
    public class MyCustomSearchbarRenderer : Xamarin.Forms.Platform.Android.SearchBarRenderer
    {
        public MyCustomSearchbarRenderer(Context context) : base(context)
        {
            AutoPackage = false;

        }

        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                SearchView searchView = Control;

                // The fully qualified "android:id/…" name lets both the type and package arguments
                // be null. GetIdentifier returns 0 when the name is unknown, which is why the next
                // line tests for a value above 0.
                int closeButtonId = searchView.Resources.GetIdentifier("android:id/search_close_btn", null, null);
                if (closeButtonId > 0)
                {
                    Color closeButtonColor = UI.UIGetColor(UI.UIFamily.IndigoDyeMist).ToAndroid();
                    var closeButton = searchView.FindViewById(closeButtonId);
                    (closeButton as ImageView).SetColorFilter(closeButtonColor, PorterDuff.Mode.SrcIn);
                }
            }
        }
    }
}

namespace EvleNia.android
{
    /// <summary>
    /// Enlarges the native slider's drawing by a fixed factor in both directions.
    /// </summary>
    public class MyCustomSliderRenderer : Xamarin.Forms.Platform.Android.SliderRenderer
    {
        public MyCustomSliderRenderer(Context context) : base(context)
        {
            AutoPackage = false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Slider> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // 11 / 8.8 evaluates in floating point to 1.25, so the slider is drawn 25% larger
                // around its pivot. A view's scale changes only how it is drawn, not the space
                // layout gives it.
                Control.ScaleX = (float)(11 / 8.8);
                Control.ScaleY = (float)(11 / 8.8);
            }
        }
    }
}

namespace EvleNia.android
{
    /// <summary>
    /// Gives CustomButton a transparent background and keeps its text in the case it was written.
    /// </summary>
    public class MyCustomButtonRenderer : Xamarin.Forms.Platform.Android.ButtonRenderer
    {
        public MyCustomButtonRenderer(Context context) : base(context)
        {
            AutoPackage = false;

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // SetBackgroundColor replaces the whole background drawable with a flat color, so
                // the default button shape goes away along with its color.
                Control.SetBackgroundColor(Color.Transparent);
                // Android buttons can display their text in capitals by default. Turning that off
                // shows text exactly as it was set.
                Control.SetAllCaps(false);
            }
        }
    }
}

namespace EvleNia.android
{
    /// <summary>
    /// Replaces CustomFrame's native background with a drawable resource looked up by name.
    /// </summary>
    public class MyCustomFrameRenderer : Xamarin.Forms.Platform.Android.FrameRenderer
    {
        public MyCustomFrameRenderer(Context context) : base(context)
        {
            AutoPackage = false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Frame> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // ResourceManager turns the name held in Strings.Debug.FrameRounded into a
                // drawable resource id. Setting it after the base call overrides whatever
                // background the base renderer applied.
                int id = ResourceManager.GetDrawableByName(Strings.Debug.FrameRounded);
                ViewGroup.SetBackgroundResource(id);
            }
        }
    }
}

namespace EvleNia.android
{
    /// <summary>
    /// Renders CustomEditor with a custom font size, no visible underline or border, and the caret
    /// moved back to the start when focus is lost or when CustomCursorPosition changes.
    /// </summary>
    public class MyCustomEditorRenderer : Xamarin.Forms.Platform.Android.EditorRenderer
    {
        /// <summary>
        /// The last drawable built by GetBorderBackground. It is kept only so that the next call
        /// can dispose it.
        /// </summary>
        private GradientDrawable _background;

        public MyCustomEditorRenderer(Context context) : base(context)
        {
            AutoPackage = false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            // Both checks are needed: the cast and the CustomFontSize read below need an attached
            // element, and the styling needs the native control.
            if (Control != null && e.NewElement != null)
            {
                var element = e.NewElement as CustomEditor;

                Control.TextSize = element.CustomFontSize;

                if (Control.Background != null)
                {
                    if (DeviceInfo.Version.Major >= 10)
                        Control.Background.SetColorFilter(new BlendModeColorFilter(Color.Transparent, BlendMode.SrcIn));
                    else
                        Control.Background.SetColorFilter(Color.Transparent, PorterDuff.Mode.SrcIn);

                    // The arguments give a transparent fill, a transparent stroke and radius 0.
                    // Tracing GetBorderBackground, neither the stroke nor the corners are set, so
                    // the result is an empty transparent background and the underline does not
                    // return.
                    Control.Background = GetBorderBackground(Xamarin.Forms.Color.Transparent, Xamarin.Forms.Color.Transparent, 1, 0);
                }

                // When focus leaves, the caret moves to position 0 so that long text is shown from
                // its beginning rather than scrolled to wherever editing stopped.
                Control.FocusChange += (sender, args) =>
                {
                    if (args.HasFocus == false)
                        Control.SetSelection(0);
                };
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            CustomEditor element = (CustomEditor)Element;

            if (e.PropertyName == CustomEditor.CustomFontSizeProperty.PropertyName)
            {
                Control.TextSize = element.CustomFontSize;
            }

            // Whatever new value CustomCursorPosition takes, the caret goes to 0. The property
            // acts only as a trigger.
            if (e.PropertyName == CustomEditor.CustomCursorPositionProperty.PropertyName)
            {
                Control.SetSelection(0);
            }
        }

        /// <summary>
        /// Builds a GradientDrawable background from Forms colors and dp sizes. It first disposes
        /// the previously built drawable, clamps negative sizes to 0, treats Color.Default as
        /// transparent and converts dp to pixels. A stroke is added only when it would be visible.
        /// For example, width 1 dp at density 2.75 gives 2.75 px, which the int cast truncates to a
        /// 2 px stroke.
        /// </summary>
        public Drawable GetBorderBackground(Xamarin.Forms.Color borderColor, Xamarin.Forms.Color backgroundColor, float borderWidth, float borderRadius)
        {
            if (_background != null)
            {
                _background.Dispose();
                _background = null;
            }

            borderWidth = borderWidth > 0 ? borderWidth : 0;
            borderRadius = borderRadius > 0 ? borderRadius : 0;
            borderColor = borderColor != Xamarin.Forms.Color.Default ? borderColor : Xamarin.Forms.Color.Transparent;
            backgroundColor = backgroundColor != Xamarin.Forms.Color.Default ? backgroundColor : Xamarin.Forms.Color.Transparent;

            // ToPixels multiplies by the display density, so values passed in are treated as dp.
            float dpBorderWidthInPixels = Context.ToPixels(borderWidth);
            float dpBorderRadiusInPixels = Context.ToPixels(borderRadius);

            _background = new GradientDrawable();
            _background.SetColor((int)backgroundColor.ToAndroid());
            if (dpBorderRadiusInPixels > 0)
                _background.SetCornerRadius(dpBorderRadiusInPixels);

            // Skipping a transparent or zero-width stroke leaves the drawable with just the fill
            // color.
            if (borderColor != Xamarin.Forms.Color.Transparent && dpBorderWidthInPixels > 0)
                _background.SetStroke((int)dpBorderWidthInPixels, borderColor.ToAndroid());

            return _background;
        }
    }
}

namespace EvleNia.android
{
    /// <summary>
    /// Same styling as the CustomEditor renderer, plus a numeric keyboard, a digits-and-point key
    /// filter and a "next" action key. It has no cursor-position handling.
    /// </summary>
    public class MyCustomNumericEditorRenderer : Xamarin.Forms.Platform.Android.EditorRenderer
    {
        private GradientDrawable _background;

        public MyCustomNumericEditorRenderer(Context context) : base(context)
        {
            AutoPackage = false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if (Control != null && e.NewElement != null)
            {
                var element = e.NewElement as CustomNumericEditor;

                Control.TextSize = element.CustomFontSize;

                if (Control.Background != null)
                {
                    if (DeviceInfo.Version.Major >= 10)
                        Control.Background.SetColorFilter(new BlendModeColorFilter(Color.Transparent, BlendMode.SrcIn));
                    else
                        Control.Background.SetColorFilter(Color.Transparent, PorterDuff.Mode.SrcIn);

                    // As in the text editor renderer, this yields a plain transparent background
                    // with no stroke and no corner radius.
                    Control.Background = GetBorderBackground(Xamarin.Forms.Color.Transparent, Xamarin.Forms.Color.Transparent, 1, 0);
                }

                // integer / decimal numeric input type
                Control.InputType = InputTypes.TextFlagNoSuggestions | InputTypes.NumberFlagDecimal;

                // set the keyboard to not allow to select from top row - for keypads
                // Setting InputType replaces the key listener, so this comes after it.
                Control.KeyListener = DigitsKeyListener.GetInstance("01234567890.");
                
                // alter the beginning return key to display text "next" and create an event anchor to link to
                Control.ImeOptions = ImeAction.Next;
            }
        }

        /// <summary>
        /// Only CustomFontSize is tracked after attach. Other changes go to the base renderer.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            CustomNumericEditor element = (CustomNumericEditor)Element;

            if (e.PropertyName == CustomNumericEditor.CustomFontSizeProperty.PropertyName)
            {
                Control.TextSize = element.CustomFontSize;
            }
        }

        /// <summary>
        /// Same construction as the text editor's GetBorderBackground: it disposes the prior
        /// drawable, clamps sizes, maps Default to transparent, converts dp to pixels and adds a
        /// stroke only when it is visible.
        /// </summary>
        public Drawable GetBorderBackground(Xamarin.Forms.Color borderColor, Xamarin.Forms.Color backgroundColor, float borderWidth, float borderRadius)
        {
            if (_background != null)
            {
                _background.Dispose();
                _background = null;
            }

            borderWidth = borderWidth > 0 ? borderWidth : 0;
            borderRadius = borderRadius > 0 ? borderRadius : 0;
            borderColor = borderColor != Xamarin.Forms.Color.Default ? borderColor : Xamarin.Forms.Color.Transparent;
            backgroundColor = backgroundColor != Xamarin.Forms.Color.Default ? backgroundColor : Xamarin.Forms.Color.Transparent;

            float dpBorderWidthInPixels = Context.ToPixels(borderWidth);
            float dpBorderRadiusInPixels = Context.ToPixels(borderRadius);

            _background = new GradientDrawable();
            _background.SetColor((int)backgroundColor.ToAndroid());
            if (dpBorderRadiusInPixels > 0)
                _background.SetCornerRadius(dpBorderRadiusInPixels);

            if (borderColor != Xamarin.Forms.Color.Transparent && dpBorderWidthInPixels > 0)
                _background.SetStroke((int)dpBorderWidthInPixels, borderColor.ToAndroid());

            return _background;
        }
    }
}

namespace EvleNia.android
{
    /// <summary>
    /// Removes the ListView's tap highlight and the solid color it paints during scrolling for
    /// every row built through this cell renderer.
    /// </summary>
    public class MyCustomViewCellRenderer : Xamarin.Forms.Platform.Android.ViewCellRenderer
    {
        protected override global::Android.Views.View GetCellCore(Cell item, global::Android.Views.View convertView, ViewGroup parent, Context context)
        {
            // The base builds or reuses the row view. Only the parent list is changed here, and
            // the cell itself is returned untouched.
            global::Android.Views.View cell = base.GetCellCore(item, convertView, parent, context);
            global::Android.Widget.ListView listView = parent as global::Android.Widget.ListView;
            // The change applies only when the parent really is an Android ListView. With any
            // other container, nothing changes.
            if (listView != null)
            {
                // remove column backgrounds
                listView.SetSelector(global::Android.Resource.Color.Transparent);
                // A transparent cache color hint stops the ListView from filling rows with a solid
                // color while it scrolls. Both settings are applied again on each row fetch, which
                // has the same result every time.
                listView.CacheColorHint = Color.Transparent;
            }
            return cell;
        }
    }
}

namespace EvleNia.android
{
    /// <summary>
    /// Configures the WebView and picks one of four loading paths from CustomWebView.Uri: no
    /// content, a web address, inline SVG markup, or the name of a bundled asset file.
    /// </summary>
    public class MyCustomWebViewRenderer : Xamarin.Forms.Platform.Android.WebViewRenderer
    {
        public MyCustomWebViewRenderer(Context context) : base(context)
        {
            AutoPackage = false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                var element = Element as CustomWebView;

                // These defaults apply to every path. JavaScript and pinch zoom are on, and
                // cross-file access is off until the inline-SVG or asset path turns it back on.
                Control.Settings.JavaScriptEnabled = true;
                Control.Settings.AllowFileAccessFromFileURLs = false;
                Control.Settings.AllowUniversalAccessFromFileURLs = false;
                Control.Settings.BuiltInZoomControls = true;

                // With no Uri, network loads are blocked, caching is off and nothing is loaded, so
                // the view stays blank.
                if (string.IsNullOrEmpty(element.Uri))
                {
                    Control.Settings.BlockNetworkLoads = true;
                    Control.Settings.DisplayZoomControls = false;
                    Control.Settings.AllowFileAccess = false;
                    Control.Settings.AllowFileAccessFromFileURLs = false;
                    Control.Settings.CacheMode = CacheModes.NoCache;
                }
                else if (element.Uri.ToLower().Contains(Strings.Constants.HTTP) || element.Uri.ToLower().Contains(Strings.Constants.HTTPS))
                {
                    // The match above is a lower-cased substring test, so the HTTP markers can
                    // appear anywhere in the string. In that case network loads are allowed and
                    // the address is loaded directly.
                    Control.Settings.BlockNetworkLoads = false;
                    Control.Settings.DisplayZoomControls = false;
                    Control.Settings.AllowFileAccess = false;
                    Control.LoadUrl(element.Uri);
                }
                else if (element.Uri.Contains(Strings.Constants.INLINE_SVG))
                {
                    // This check is case-sensitive, unlike the web-address test, and runs only
                    // when the web-address test failed. Here the Uri holds the SVG markup itself.
                    Control.Settings.BlockNetworkLoads = true;
                    Control.Settings.DisplayZoomControls = true;
                    Control.Settings.AllowFileAccessFromFileURLs = true;
                    // The markup is URL-encoded first so it survives inside a URL. It is then
                    // wrapped by two format strings, inner then outer, before being loaded.
                    string svgUrl = string.Format(Strings.Constants.FMT_BLT_SVG, string.Format(Strings.Constants.FMT_SVG, WebUtility.UrlEncode(element.Uri)));
                    Control.LoadUrl(svgUrl);
                }
                else
                {
                    // Any other Uri is treated as a file name that is appended to an assets folder
                    // prefix. Network loads are blocked and the file's contents are loaded
                    // directly.
                    Control.Settings.BlockNetworkLoads = true;
                    Control.Settings.DisplayZoomControls = false;
                    Control.Settings.AllowFileAccess = true;
                    Control.Settings.AllowFileAccessFromFileURLs = true;
                    Control.Settings.CacheMode = CacheModes.NoCache;

                    // Reads the asset through the application context. AssetManager.Open throws
                    // when the file does not exist.
                    global::Android.Content.Context context = Xamarin.Essentials.Platform.AppContext;
                    Stream stream = context.Assets.Open(Strings.Constants.SBT_RES_FILES_SVG + element.Uri);
                    using (StreamReader sr = new System.IO.StreamReader(stream))
                    {
                        // The whole file is read into one string. Disposing the reader also closes
                        // the asset stream, and LoadData takes the MIME type and encoding from
                        // constants.
                        string htmlData = sr.ReadToEnd();
                        Control.LoadData(htmlData, Strings.Constants.SVG, Strings.Constants.UTF_8);
                    }
                }
            }
        }
    }
}

namespace EvleNia.android
{
    /// <summary>
    /// Applies a typeface loaded from an app asset to a label when it is first attached, and again
    /// after base handling of the property named by Strings.Debug.NativeTxt.
    /// </summary>
    public class MyFontItzmeLabelRenderer : LabelRenderer
    {
        /// <summary>
        /// Stays null until the first attach, which is why the property handler checks it.
        /// </summary>
        private TextView tv;
        private Font typeFace;

        public MyFontItzmeLabelRenderer(Context context) : base(context)
        {
            AutoPackage = false;
            // The font is loaded once per renderer, in the constructor, and every later assignment
            // reuses it.
            typeFace = Font.CreateFromAsset(Context.Assets, Strings.Fonts.ITZME_BETA_ASSETS);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // The typeface is set after the base handler has run, so for this property it is the
            // last typeface applied.
            if (e.PropertyName == Strings.Debug.NativeTxt && tv != null)
            {
                tv.Typeface = typeFace;
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            // This runs only on the first attach. If a new element replaces an old one, this block
            // is skipped and the earlier typeface stays in place.
            if (e.OldElement == null)
            {
                tv = Control;
                Control.SetAllCaps(false);
                Control.Typeface = typeFace;
            }
        }
    }

    /// <summary>
    /// Button version of the label renderer with the same asset font. It applies the font whenever
    /// Control exists, not just on the first attach.
    /// </summary>
    public class MyFontItzmeButtonRenderer : ButtonRenderer
    {
        private TextView tv;
        private Font typeFace;

        public MyFontItzmeButtonRenderer(Context context) : base(context)
        {
            AutoPackage = false;
            typeFace = Font.CreateFromAsset(Context.Assets, Strings.Fonts.ITZME_BETA_ASSETS);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Strings.Debug.NativeTxt && tv != null)
            {
                tv.Typeface = typeFace;
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                tv = Control;
                Control.SetAllCaps(false);
                Control.Typeface = typeFace;
            }
        }
    }

    /// <summary>
    /// Label renderer that works like the first one but loads the Font Awesome asset font instead.
    /// </summary>
    public class MyFontAwesomeLabelRenderer : LabelRenderer
    {
        private TextView tv;
        private Font typeFace;

        public MyFontAwesomeLabelRenderer(Context context) : base(context)
        {
            AutoPackage = false;
            typeFace = Font.CreateFromAsset(Context.Assets, Strings.Fonts.FONT_AWESOME_ASSETS);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Strings.Debug.NativeTxt)
                tv.Typeface = typeFace;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement == null)
            {
                tv = Control;
                Control.SetAllCaps(false);
                Control.Typeface = typeFace;
            }
        }
    }

    /// <summary>
    /// Button renderer with the Font Awesome asset font. It applies the font on every element
    /// change where Control exists, and again after the NativeTxt property is handled.
    /// </summary>
    public class MyFontAwesomeButtonRenderer : ButtonRenderer
    {
        private TextView tv;
        private Font typeFace;

        public MyFontAwesomeButtonRenderer(Context context) : base(context)
        {
            AutoPackage = false;
            typeFace = Font.CreateFromAsset(Context.Assets, Strings.Fonts.FONT_AWESOME_ASSETS);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Strings.Debug.NativeTxt)
                tv.Typeface = typeFace;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                tv = Control;
                Control.SetAllCaps(false);
                Control.Typeface = typeFace;
            }
        }
    }
}
