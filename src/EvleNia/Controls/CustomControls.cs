using Xamarin.Forms;

// The app's own Forms controls; each has its renderer in EvleNia/android.

public class InnerCustomContentPage : ContentPage
{
}

public class CustomEntry : Entry
{
}

public class CustomNumericEntry : Entry
{
}

public class CustomPicker : Picker
{
    public static readonly BindableProperty CustomFontSizeProperty =
        BindableProperty.Create(nameof(CustomFontSize), typeof(float), typeof(CustomPicker), 14f);

    /// <summary>Text size of the native picker, in scaled pixels.</summary>
    public float CustomFontSize
    {
        get => (float)GetValue(CustomFontSizeProperty);
        set => SetValue(CustomFontSizeProperty, value);
    }
}

public class CustomSwitch : Switch
{
}

public class CustomSearchbar : SearchBar
{
}

public class CustomSlider : Slider
{
}

public class CustomButton : Button
{
}

public class CustomFontItzmeButton : Button
{
}

public class CustomFontAwesomeButton : Button
{
}

public class CustomFrame : Frame
{
}

public class CustomEditor : Editor
{
    public static readonly BindableProperty CustomFontSizeProperty =
        BindableProperty.Create(nameof(CustomFontSize), typeof(float), typeof(CustomEditor), 14f);

    public static readonly BindableProperty CustomCursorPositionProperty =
        BindableProperty.Create(nameof(CustomCursorPosition), typeof(int), typeof(CustomEditor), 0);

    /// <summary>Text size of the native editor, in scaled pixels.</summary>
    public float CustomFontSize
    {
        get => (float)GetValue(CustomFontSizeProperty);
        set => SetValue(CustomFontSizeProperty, value);
    }

    public int CustomCursorPosition
    {
        get => (int)GetValue(CustomCursorPositionProperty);
        set => SetValue(CustomCursorPositionProperty, value);
    }
}

public class CustomNumericEditor : CustomEditor
{
}

public class CustomViewCell : ViewCell
{
}

public class CustomWebView : WebView
{
    public static readonly BindableProperty UriProperty =
        BindableProperty.Create(nameof(Uri), typeof(string), typeof(CustomWebView), null);

    /// <summary>What the view shows: a web address, an inline SVG, or the name of a bundled SVG asset.</summary>
    public string Uri
    {
        get => (string)GetValue(UriProperty);
        set => SetValue(UriProperty, value);
    }
}

public class CustomFontItzmeLabel : Label
{
}

public class CustomFontAwesomeLabel : Label
{
}

public class CustomMultiLineLabel : Label
{
    public static readonly BindableProperty LinesProperty =
        BindableProperty.Create(nameof(Lines), typeof(int), typeof(CustomMultiLineLabel), 1);

    /// <summary>How many lines tall the label is.</summary>
    public int Lines
    {
        get => (int)GetValue(LinesProperty);
        set => SetValue(LinesProperty, value);
    }
}
