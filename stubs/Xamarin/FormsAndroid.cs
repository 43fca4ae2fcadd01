// Stand-in for the Android platform part of Xamarin.Forms (Xamarin.Forms.Platform.Android):
// Forms.Init, which gives the Forms core its platform services and registers the app's handlers
// and dependencies, the export attributes, the Forms activity, and drawable lookup by name.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            // Always Phone here, whereas Xamarin.Forms picks the idiom from the device, for
            // example Tablet on a large screen.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResourcesProvider>();
            Platform.Android.Platform.RegisterDefaults();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportCellAttribute) });
            IsInitialized = true;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportCellAttribute : HandlerAttribute
    {
        public ExportCellAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>
        /// Only sets Application.Current, whereas Xamarin.Forms also builds the platform and shows
        /// the app's main page here.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application));
            Application.Current = application;
        }
    }

    public static class ResourceManager
    {
        /// <summary>The id of the app's drawable of that name, 0 when there is none.</summary>
        public static int GetDrawableByName(string name) => global::Android.Runtime.ResourceIdManager.IdOf("Drawable", name);

        public static int GetDrawableId(this Context context, string imageName) => GetDrawableByName(imageName);
    }

    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    sealed class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !StandIn.Device.Current.IsMainThread;

        /// <summary>
        /// Always Light here, whereas Xamarin.Forms reads the theme from the device's night-mode
        /// setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => StandIn.Device.Current.Post(action);

        /// <summary>
        /// Throws here, whereas Xamarin.Forms gives an Android ticker that drives its animations.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException("The stand-in device has no animation ticker.");

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var sb = new StringBuilder();
            foreach (var b in MD5.HashData(Encoding.UTF8.GetBytes(input)))
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        /// <summary>
        /// Fixed sizes that ignore the element type and useOldSizes, both of which Xamarin.Forms on
        /// Android takes into account.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Always fails here, whereas Xamarin.Forms downloads the stream from the URI.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            => Task.FromException<Stream>(new IOException("The stand-in device has no network."));

        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStore();

        public void OpenUriAction(Uri uri) => StandIn.Device.Current.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())));

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => StandIn.Device.Current.Post(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication() { }

        /// <summary>
        /// An empty request here, whereas Xamarin.Forms measures the view's native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
    }
}
