// Stand-in for Mono.Android's broadcast receivers, intent filters, service connections, component
// names and the content resolver (Android.Content), the package manager (Android.Content.PM),
// parcelables and OperationCanceledException (Android.OS). Plain: the device sends no broadcast,
// binds no service and has no other app's activity; the content resolver opens files by path.
using System.Collections.Generic;
using System.IO;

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

    public sealed class ResolveInfo : Java.Lang.Object
    {
    }

    /// <summary>The device's packages: no activity of another app is installed; the system features are the device's.</summary>
    public class PackageManager : Java.Lang.Object
    {
        public sealed class ResolveInfoFlags : Java.Lang.Object
        {
            ResolveInfoFlags() { }

            public static ResolveInfoFlags Of(long value) => new ResolveInfoFlags();
        }

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, ResolveInfoFlags flags) => new List<ResolveInfo>();

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) => new List<ResolveInfo>();

        public bool HasSystemFeature(string featureName) => StandIn.Device.Current.SystemFeatures.Contains(featureName);
    }
}
