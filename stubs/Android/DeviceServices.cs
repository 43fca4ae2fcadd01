// Stand-in for the Mono.Android system services the device settings use: the camera manager
// (Android.Hardware.Camera2), power manager and wake locks, Android.OS.Process, storage volumes
// (Android.OS.Storage), the activity manager's app tasks and the UI mode manager (Android.App),
// Settings.System (Android.Provider) and Bluetooth LE (Android.Bluetooth.LE). Plain: each keeps
// what it is given and gives it back.
using System.Collections.Generic;

namespace Android.Hardware.Camera2
{
    public class CameraManager : Java.Lang.Object
    {
        public List<string> CameraIds { get; } = new List<string>();

        public string[] GetCameraIdList() => CameraIds.ToArray();
    }
}

namespace Android.OS
{
    public enum WakeLockFlags
    {
        Partial = 1,
    }

    public class PowerManager : Java.Lang.Object
    {
        public ISet<string> IgnoringBatteryOptimizations { get; } = new HashSet<string>();

        public bool IsIgnoringBatteryOptimizations(string packageName) => IgnoringBatteryOptimizations.Contains(packageName);

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

        public class WakeLock : StandIn.CountedLock
        {
        }
    }

    public sealed class UserHandle : Java.Lang.Object
    {
    }

    public static class Process
    {
        static readonly UserHandle user = new UserHandle();

        public static UserHandle MyUserHandle() => user;
    }
}

namespace Android.OS.Storage
{
    public class StorageManager : Java.Lang.Object
    {
        public IList<StorageVolume> StorageVolumes { get; } = new List<StorageVolume>();
    }

    public class StorageVolume : Java.Lang.Object
    {
        public string Description { get; set; }
        public string Uuid { get; set; }

        public string GetDescription(Android.Content.Context context) => Description;
    }
}

namespace Android.App
{
    public class ActivityManager : Java.Lang.Object
    {
        public IList<AppTask> AppTasks { get; } = new List<AppTask>();

        public class AppTask : Java.Lang.Object
        {
            public RecentTaskInfo TaskInfo { get; set; }

            public void MoveToFront() { }
        }

        public class RecentTaskInfo : Java.Lang.Object
        {
            public Android.Content.ComponentName BaseActivity { get; set; }
        }
    }

    public class UiModeManager : Java.Lang.Object
    {
        public Android.Content.Res.UiMode CurrentModeType { get; set; } = Android.Content.Res.UiMode.TypeNormal;
    }
}

namespace Android.Content.Res
{
    public enum UiMode
    {
        TypeNormal = 1,
        TypeTelevision = 4,
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class System
        {
            /// <summary>No setting is stored: the host throws for a name it does not have.</summary>
            public static int GetInt(Android.Content.ContentResolver cr, string name)
                => throw new Settings.SettingNotFoundException(name);
        }

        public class SettingNotFoundException : Android.Util.AndroidException
        {
            public SettingNotFoundException(string msg) : base(msg) { }
        }
    }
}

namespace Android.Util
{
    public class AndroidException : Java.Lang.Exception
    {
        public AndroidException(string message) : base(message) { }
    }
}

namespace Android.Bluetooth.LE
{
    public class BluetoothLeScanner : Java.Lang.Object
    {
    }
}
