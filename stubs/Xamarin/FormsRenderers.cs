// Stand-in for the renderers of the Android platform part of Xamarin.Forms
// (Xamarin.Forms.Platform.Android): creating the registered renderer for an element, the renderer
// bases that hand element changes on and create their native control, the default renderers, the
// cell renderers, and the colour and density extensions.
using System;
using System.Collections;
using System.ComponentModel;
using Android.Content;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public static class Platform
    {
        /// <summary>The renderer registered for the element's type (the closest base type's otherwise), with the element set.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context)
                           ?? new VisualElementRenderer<VisualElement>(context);
            renderer.SetElement(element);
            return renderer;
        }

        internal static void RegisterDefaults()
        {
            void Default(Type element, Type renderer) => Registrar.Registered.Register(element, renderer, null, short.MinValue);
            Default(typeof(Entry), typeof(EntryRenderer));
            Default(typeof(Editor), typeof(EditorRenderer));
            Default(typeof(Picker), typeof(PickerRenderer));
            Default(typeof(Switch), typeof(SwitchRenderer));
            Default(typeof(SearchBar), typeof(SearchBarRenderer));
            Default(typeof(Slider), typeof(SliderRenderer));
            Default(typeof(Button), typeof(ButtonRenderer));
            Default(typeof(Label), typeof(LabelRenderer));
            Default(typeof(WebView), typeof(WebViewRenderer));
            Default(typeof(Frame), typeof(FrameRenderer));
            Default(typeof(Page), typeof(PageRenderer));
            Default(typeof(ListView), typeof(ListViewRenderer));
            Default(typeof(ViewCell), typeof(ViewCellRenderer));
        }
    }

    public class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        public VisualElementRenderer(Context context) : base(context) { }

        /// <summary>
        /// Never read here. In Xamarin.Forms, when this is true, the renderer also creates and adds
        /// renderers for the element's children.
        /// </summary>
        protected bool AutoPackage { get; set; } = true;

        public TElement Element { get; private set; }

        public ViewGroup ViewGroup => this;

        VisualElement IVisualElementRenderer.Element => Element;

        public virtual AView View => this;

        public void SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null)
                element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TNativeView Control { get; private set; }

        public override AView View => Control;

        protected abstract TNativeView CreateNativeControl();

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            if (Control == null && e.NewElement != null)
                SetNativeControl(CreateNativeControl());
            base.OnElementChanged(e);
        }
    }

    public class FormsEditText : EditText
    {
        public FormsEditText(Context context) : base(context) { }
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(Context context) : base(context) { }

        /// <summary>
        /// Only creates the control. Xamarin.Forms' EntryRenderer also copies the text, colours and
        /// other properties onto it and keeps them in step on PropertyChanged. None of the
        /// renderers here do that, because none override OnElementPropertyChanged.
        /// </summary>
        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);
    }

    public class EditorRenderer : ViewRenderer<Editor, FormsEditText>
    {
        public EditorRenderer(Context context) : base(context) { }

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);
    }

    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        public PickerRenderer(Context context) : base(context) { }

        protected override EditText CreateNativeControl() => new EditText(Context);
    }

    public class SwitchRenderer : ViewRenderer<Switch, global::Android.Widget.Switch>
    {
        public SwitchRenderer(Context context) : base(context) { }

        protected override global::Android.Widget.Switch CreateNativeControl() => new global::Android.Widget.Switch(Context);

        /// <summary>
        /// Copies IsToggled once, when the element is set. Xamarin.Forms also updates the control
        /// when IsToggled changes later, and sets IsToggled when the user flips the switch.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
                Control.Checked = e.NewElement.IsToggled;
        }
    }

    public class SearchBarRenderer : ViewRenderer<SearchBar, SearchView>
    {
        public SearchBarRenderer(Context context) : base(context) { }

        protected override SearchView CreateNativeControl() => new SearchView(Context);
    }

    public class SliderRenderer : ViewRenderer<Slider, SeekBar>
    {
        public SliderRenderer(Context context) : base(context) { }

        protected override SeekBar CreateNativeControl() => new SeekBar(Context);
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(Context context) : base(context) { }

        protected override global::Android.Widget.Button CreateNativeControl() => new global::Android.Widget.Button(Context);
    }

    public class LabelRenderer : ViewRenderer<Label, TextView>
    {
        public LabelRenderer(Context context) : base(context) { }

        protected override TextView CreateNativeControl() => new TextView(Context);
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context) { }

        protected override global::Android.Webkit.WebView CreateNativeControl() => new global::Android.Webkit.WebView(Context);
    }

    /// <summary>
    /// Only holds the element here. Xamarin.Forms' FrameRenderer also draws the frame's background,
    /// border and corners and renders its content.
    /// </summary>
    public class FrameRenderer : VisualElementRenderer<Frame>
    {
        public FrameRenderer(Context context) : base(context) { }
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer(Context context) : base(context) { }
    }

    /// <summary>A list whose rows are the cells its template makes for each item, each made by the cell's renderer.</summary>
    public class ListViewRenderer : ViewRenderer<ListView, global::Android.Widget.ListView>
    {
        public ListViewRenderer(Context context) : base(context) { }

        protected override global::Android.Widget.ListView CreateNativeControl() => new global::Android.Widget.ListView(Context);

        /// <summary>
        /// Makes one row per item, once, when the element is set. Xamarin.Forms instead fills the
        /// list through an adapter that makes rows as they come into view and follows later changes
        /// to ItemsSource.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement?.ItemsSource == null)
                return;
            foreach (var item in (IEnumerable)e.NewElement.ItemsSource)
            {
                var cell = (Cell)e.NewElement.ItemTemplate.CreateContent();
                cell.BindingContext = item;
                var renderer = Registrar.Registered.GetHandlerForObject<CellRenderer>(cell);
                Control.AddView(renderer.GetCell(cell, null, Control, Context));
            }
        }
    }

    public class CellRenderer : IRegisterable
    {
        public AView GetCell(Cell item, AView convertView, ViewGroup parent, Context context)
            => GetCellCore(item, convertView, parent, context);

        protected virtual AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context)
            => convertView ?? new ViewGroup(context);
    }

    public class ViewCellRenderer : CellRenderer
    {
        protected override AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context)
        {
            var view = ((ViewCell)item).View;
            return view == null ? base.GetCellCore(item, convertView, parent, context)
                                : Platform.CreateRendererWithContext(view, context).View;
        }
    }

    public static class ContextExtensions
    {
        public static float ToPixels(this Context self, double dp) => (float)Math.Ceiling(dp * StandIn.Device.Current.Density);
    }
}
