// Stand-in for Mono.Android's broadcast receivers, intent filters, service connections, component
// names and the content resolver (Android.Content), the package manager (Android.Content.PM),
// parcelables and OperationCanceledException (Android.OS). Plain: the device sends no broadcast,
// binds no service and has no other app's activity (the app's own are matched by their intent
// filters); the content resolver opens files by path.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;

namespace Android.Content
{
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();

        public void AddAction(string action) => actions.Add(action);

        public bool HasAction(string action) => actions.Contains(action);
    }

    public interface IServiceConnection
    {
    }

    [System.Flags]
    public enum Bind
    {
        AutoCreate = 1,
    }

    public class ContentResolver : Java.Lang.Object
    {
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            string path = uri.Path;
            if (!File.Exists(path))
                throw new Java.IO.FileNotFoundException(uri.ToString());
            return File.OpenRead(path);
        }
    }
}

namespace Android.OS
{
    public interface IParcelable
    {
    }

    /// <summary>A UUID as a Bluetooth broadcast carries it; no broadcast reaches the app here.</summary>
    public sealed class ParcelUuid : Java.Lang.Object, IParcelable
    {
    }

    public class OperationCanceledException : Java.Lang.RuntimeException
    {
        public OperationCanceledException(string message) : base(message) { }
    }
}

namespace Android.Content
{
    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; }
        public string ClassName { get; }
    }
}

namespace Android.Content.PM
{
    [System.Flags]
    public enum PackageInfoFlags : long
    {
        MatchDefaultOnly = 0x10000,
    }

    public class ActivityInfo : Java.Lang.Object
    {
        internal ActivityInfo(string name) { Name = name; }

        public string Name { get; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        internal ResolveInfo(ActivityInfo activityInfo) { ActivityInfo = activityInfo; }

        public ActivityInfo ActivityInfo { get; }
    }

    /// <summary>
    /// The device's packages: the app's own activities, matched against their intent filters as
    /// Android matches them; no activity of another app is installed; the system features are
    /// the device's.
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        public sealed class ResolveInfoFlags : Java.Lang.Object
        {
            ResolveInfoFlags(long value) { Value = value; }

            public long Value { get; }

            public static ResolveInfoFlags Of(long value) => new ResolveInfoFlags(value);
        }

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, ResolveInfoFlags flags) => QueryIntentActivities(intent, (PackageInfoFlags)flags.Value);

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            var activities = StandIn.Device.Current.Activity.GetType().Assembly.GetTypes().Where(t => t.GetCustomAttribute<ActivityAttribute>() != null);
            bool explicitIntent = intent.ComponentType != null || intent.Component != null;
            return activities.Where(t => explicitIntent ? t == intent.ComponentType || t.FullName == intent.Component?.ClassName
                                                        : t.GetCustomAttributes<IntentFilterAttribute>().Any(f => Matches(f, intent, flags)))
                             .Select(t => new ResolveInfo(new ActivityInfo(t.FullName))).ToList();
        }

        // An action the filter lists, every category of the intent in the filter (and the default
        // category for MatchDefaultOnly), and data only where the filter asks for it: its scheme
        // and host.
        static bool Matches(IntentFilterAttribute filter, Intent intent, PackageInfoFlags flags)
        {
            var categories = filter.Categories ?? new string[0];
            return (intent.Action == null ? filter.Actions.Length > 0 : filter.Actions.Contains(intent.Action))
                && intent.Categories.All(categories.Contains)
                && (!flags.HasFlag(PackageInfoFlags.MatchDefaultOnly) || categories.Contains(Intent.CategoryDefault))
                && (filter.DataScheme == null ? intent.Data == null
                                              : intent.Data?.Scheme == filter.DataScheme && (filter.DataHost == null || intent.Data.Host == filter.DataHost));
        }

        public bool HasSystemFeature(string featureName) => StandIn.Device.Current.SystemFeatures.Contains(featureName);
    }
}
