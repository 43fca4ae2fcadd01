// Stand-in for Mono.Android's Android.Webkit: a web view that keeps its settings and what it was
// asked to load (there is no network and no page rendering).
using Android.Content;

namespace Android.Webkit
{
    public enum CacheModes
    {
        Default = -1,
        NoCache = 2,
    }

    public sealed class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool AllowFileAccess { get; set; } = true;
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; } = true;
        public bool BlockNetworkLoads { get; set; }
        public CacheModes CacheMode { get; set; } = CacheModes.Default;
    }

    public class WebView : Android.Views.ViewGroup
    {
        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();

        /// <summary>The URL last loaded, or the data last loaded with its MIME type.</summary>
        public string Url { get; private set; }

        public void LoadUrl(string url) => Url = url;

        public void LoadData(string data, string mimeType, string encoding) => Url = "data:" + mimeType + ";" + encoding + "," + data;
    }
}
