/*
 * Checks the app's custom Xamarin.Forms renderers on Android by rendering each element against
 * Phone's MainActivity and inspecting the native view. Render creates the renderer, Native asserts
 * the native view's type, and FilterColor reads the colour from either filter kind, since the
 * filter class depends on the Android version the device reports. Tests cover entries, pickers,
 * switches, search bars, sliders, buttons, frames, editors, list cells, web views, font controls
 * and labels, including updates after a property changes.
 */
using System;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Views.InputMethods;
using EvleNia;
using EvleNia.android;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using AColor = Android.Graphics.Color;

namespace Tests
{
    public class RendererTests
    {
        /// <summary>
        /// Using the activity as context lets renderers resolve resources from the launched app.
        /// </summary>
        static IVisualElementRenderer Render(Phone phone, VisualElement element)
            => Platform.CreateRendererWithContext(element, phone.Activity);

        /// <summary>
        /// From Android 10 the filter is a BlendModeColorFilter and before that a
        /// PorterDuffColorFilter; any other filter type makes the cast throw.
        /// </summary>
        static AColor FilterColor(ColorFilter filter)
            => filter is BlendModeColorFilter blend ? blend.Color : ((PorterDuffColorFilter)filter).Color;

        /// <summary>
        /// Fails the test unless the rendered native view is a TNative, then returns it typed.
        /// </summary>
        static TNative Native<TNative>(Phone phone, VisualElement element) where TNative : Android.Views.View
            => Assert.IsAssignableFrom<TNative>(Render(phone, element).View);

        [Fact]
        public void EntriesHideTheirLineAndLimitTheirKeys()
        {
            using var phone = new Phone();

            // Confirms the custom renderer is the one registered for CustomEntry before its view
            // is inspected.
            Assert.IsType<MyCustomEntryRenderer>(Render(phone, new CustomEntry()));
            var entry = Native<Android.Widget.EditText>(phone, new CustomEntry());
            var numeric = Native<Android.Widget.EditText>(phone, new CustomNumericEntry());

            foreach (var control in new[] { entry, numeric })
            {
                var filter = Assert.IsType<BlendModeColorFilter>(control.Background.ColorFilter);
                // Colour 0 with SrcIn tints the underline fully transparent, which hides it.
                Assert.Equal((0, BlendMode.SrcIn), ((int)filter.Color, filter.Mode));
                Assert.Equal(InputTypes.TextFlagNoSuggestions, control.InputType);
            }
            // Only the plain entry gets a left padding of 5. The numeric one is checked for its
            // key listener instead, which accepts digits, a point and a minus.
            Assert.Equal((5, 0, 0, 0), (entry.PaddingLeft, entry.PaddingTop, entry.PaddingRight, entry.PaddingBottom));
            Assert.Equal("01234567890.-", Assert.IsType<DigitsKeyListener>(numeric.KeyListener).Accepted);
        }

        [Fact]
        public void BeforeAndroid10TheLineIsTintedThroughPorterDuff()
        {
            using var phone = new Phone();
            // Setting version 9 before rendering selects the PorterDuff branch.
            phone.Device.AndroidVersion = 9;

            var entry = Native<Android.Widget.EditText>(phone, new CustomEntry());

            Assert.Equal(PorterDuff.Mode.SrcIn, Assert.IsType<PorterDuffColorFilter>(entry.Background.ColorFilter).Mode);
        }

        [Fact]
        public void PickerTextSizeFollowsCustomFontSize()
        {
            using var phone = new Phone();
            var picker = new CustomPicker { CustomFontSize = 18 };
            var control = Native<Android.Widget.EditText>(phone, picker);
            Assert.Equal(18, control.TextSize);

            // The renderer must react to the property change by updating the same native control.
            picker.CustomFontSize = 22;

            Assert.Equal(22, control.TextSize);
        }

        [Fact]
        public void RenderersLetGoOfTheirElement()
        {
            using var phone = new Phone();
            foreach (var element in new VisualElement[] { new CustomPicker(), new CustomEditor(), new CustomNumericEditor() })
            {
                var renderer = Render(phone, element);
                // For each of these renderers, detaching with null must clear Element without
                // throwing.
                renderer.SetElement(null);
                Assert.Null(renderer.Element);
            }
        }

        [Fact]
        public void SwitchIsColouredForItsStateAndWritesTogglesBack()
        {
            using var phone = new Phone();
            var element = new CustomSwitch();
            var control = Native<Android.Widget.Switch>(phone, element);
            // In the off state the thumb uses Dull and the track uses the same colour darkened by
            // 0.25 luminosity; after Toggle both switch to Mist.
            Assert.Equal(Theme.Itzme.Dull.ToAndroid(), FilterColor(control.ThumbDrawable.ColorFilter));
            Assert.Equal((int)Theme.Itzme.Dull.AddLuminosity(-0.25).ToAndroid(), control.TrackDrawable.Tint);

            // Toggling the native switch must write IsToggled back to the Forms element.
            control.Toggle();

            Assert.True(element.IsToggled);
            Assert.Equal(Theme.Itzme.Mist.ToAndroid(), FilterColor(control.ThumbDrawable.ColorFilter));
            Assert.Equal((int)Theme.Itzme.Mist.AddLuminosity(-0.25).ToAndroid(), control.TrackDrawable.Tint);
            // From Android 10 the thumb takes the blend-mode filter; a renderer with no switch yet disposes cleanly.
            Assert.IsType<BlendModeColorFilter>(control.ThumbDrawable.ColorFilter);
            new MyCustomSwitchRenderer(phone.Activity).Dispose();
        }

        [Fact]
        public void SearchbarSliderButtonAndFrameAreStyled()
        {
            using var phone = new Phone();

            var search = Native<Android.Widget.SearchView>(phone, new CustomSearchbar());
            // SearchView offers no property for its close button, so the button is looked up by
            // its platform resource name.
            var close = (Android.Widget.ImageView)search.FindViewById(search.Resources.GetIdentifier("android:id/search_close_btn", null, null));
            var tint = Assert.IsType<PorterDuffColorFilter>(close.ColorFilter);
            Assert.Equal((UI.UIGetColor(UI.UIFamily.IndigoDyeMist).ToAndroid(), PorterDuff.Mode.SrcIn), (tint.Color, tint.Mode));

            var slider = Native<Android.Widget.SeekBar>(phone, new CustomSlider());
            // The slider is enlarged by a quarter on both axes.
            Assert.Equal((1.25f, 1.25f), (slider.ScaleX, slider.ScaleY));

            var button = Native<Android.Widget.Button>(phone, new CustomButton());
            Assert.Equal(AColor.Transparent, Assert.IsType<ColorDrawable>(button.Background).Color);
            // The button has a transparent background and keeps its text's case.
            Assert.False(button.IsAllCaps);

            var frame = Render(phone, new CustomFrame());
            // The frame takes its rounded look from the FrameRounded drawable resource.
            Assert.Equal(landenex.Droid.Resource.Drawable.FrameRounded, frame.View.BackgroundResource);
        }

        [Fact]
        public void EditorsSetTextSizeBackgroundCursorAndDigits()
        {
            using var phone = new Phone();
            var editor = new CustomEditor { CustomFontSize = 16 };
            var control = Native<Android.Widget.EditText>(phone, editor);
            Assert.Equal(16, control.TextSize);
            // 0x00FFFFFF is white with zero alpha, so the editor background is transparent.
            Assert.Equal(0x00FFFFFF, Assert.IsType<GradientDrawable>(control.Background).Color);

            // The selection start reads 0 both times: clearing focus resets it, and while
            // unfocused neither SetSelection(4) nor a CustomCursorPosition of 7 leaves it
            // elsewhere.
            control.RequestFocus();
            control.SetSelection(4);
            control.ClearFocus();
            Assert.Equal(0, control.SelectionStart);
            control.SetSelection(4);
            editor.CustomCursorPosition = 7;
            Assert.Equal(0, control.SelectionStart);

            var numeric = Native<Android.Widget.EditText>(phone, new CustomNumericEditor { CustomFontSize = 12 });
            Assert.Equal(12, numeric.TextSize);
            // Unlike the numeric entry, the numeric editor accepts no minus. It also asks for
            // decimal input and shows Next on the keyboard.
            Assert.Equal("01234567890.", Assert.IsType<DigitsKeyListener>(numeric.KeyListener).Accepted);
            Assert.True(numeric.InputType.HasFlag(InputTypes.NumberFlagDecimal));
            Assert.Equal(ImeAction.Next, numeric.ImeOptions);
        }

        [Fact]
        public void ViewCellsOfAListHaveNoSelectorOrCacheColour()
        {
            using var phone = new Phone();
            var list = new Xamarin.Forms.ListView
            {
                ItemsSource = new[] { "a", "b" },
                ItemTemplate = new DataTemplate(() => new CustomViewCell { View = new Label() }),
            };

            var control = Native<Android.Widget.ListView>(phone, list);

            // Both items become child views, and the list drops its selector highlight and cache
            // colour hint.
            Assert.Equal(2, control.ChildCount);
            Assert.Equal(Android.Resource.Color.Transparent, control.Selector);
            Assert.Equal(AColor.Transparent, control.CacheColorHint);
        }

        [Fact]
        public void WebViewTakesTheBranchItsUriSelects()
        {
            using var phone = new Phone();

            var empty = Native<Android.Webkit.WebView>(phone, new CustomWebView());
            // With no Uri the view still gets these settings, with network loads blocked, and
            // loads nothing, so Url stays null.
            Assert.Equal((true, true, false, false, true), (empty.Settings.JavaScriptEnabled, empty.Settings.BuiltInZoomControls,
                         empty.Settings.AllowFileAccess, empty.Settings.AllowUniversalAccessFromFileURLs, empty.Settings.BlockNetworkLoads));
            Assert.Null(empty.Url);

            // With the protocol names hidden, a web address is taken for a bundled SVG asset, which does not exist.
            Assert.Throws<Java.IO.FileNotFoundException>(() => Render(phone, new CustomWebView { Uri = "https://example.com/" }));

            // A Uri starting with "<svg/> " is treated as inline SVG: the view loads FMT_BLT_SVG
            // and gets file access from file URLs.
            var svg = Native<Android.Webkit.WebView>(phone, new CustomWebView { Uri = "<svg/> " + Strings.Constants.INLINE_SVG });
            Assert.Equal(Strings.Constants.FMT_BLT_SVG, svg.Url);
            Assert.True(svg.Settings.AllowFileAccessFromFileURLs);
        }

        [Fact]
        public void FontControlsUseTheirFontAsset()
        {
            using var phone = new Phone();
            var controls = new VisualElement[] { new CustomFontItzmeLabel(), new CustomFontItzmeButton(), new CustomFontAwesomeLabel(), new CustomFontAwesomeButton() };
            // Two controls use ITZME_BETA_ASSETS and two use FONT_AWESOME_ASSETS, compared by the
            // file name of each typeface source.
            var fonts = new[] { Strings.Fonts.ITZME_BETA_ASSETS, Strings.Fonts.ITZME_BETA_ASSETS, Strings.Fonts.FONT_AWESOME_ASSETS, Strings.Fonts.FONT_AWESOME_ASSETS };

            var texts = controls.Select(c => Native<Android.Widget.TextView>(phone, c)).ToArray();

            Assert.Equal(fonts, texts.Select(t => System.IO.Path.GetFileName(t.Typeface.Source)));
            Assert.All(texts, t => Assert.False(t.IsAllCaps));
        }

        [Fact]
        public void LabelsPagesAndMultiLineLabels()
        {
            using var phone = new Phone();

            // A plain Label also gets the custom label renderer, and the inner content page gets
            // the custom page renderer.
            Assert.IsType<MyCustomLabelRenderer>(Render(phone, new Label()));
            Assert.IsType<MyCustomContentPageRenderer>(Render(phone, new InnerCustomContentPage()));
            var multi = Native<Android.Widget.TextView>(phone, new CustomMultiLineLabel { Lines = 3 });
            // Lines sets both the minimum and the maximum, so the label always takes exactly that
            // many lines.
            Assert.Equal((3, 3), (multi.MinLines, multi.MaxLines));
        }
    }
}
