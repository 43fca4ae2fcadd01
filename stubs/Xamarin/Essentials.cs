// Stand-in for the Android part of Xamarin.Essentials: the platform's current activity and
// application context, the activity state types, permission results and the device's version.
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public enum ActivityState
    {
        Created,
        Resumed,
        Paused,
        Destroyed,
        SaveInstanceState,
        Started,
        Stopped,
    }

    public sealed class ActivityStateChangedEventArgs : EventArgs
    {
        internal ActivityStateChangedEventArgs(Activity activity, ActivityState state)
        {
            Activity = activity;
            State = state;
        }

        public Activity Activity { get; }
        public ActivityState State { get; }
    }

    public static class Platform
    {
        static WeakReference<Activity> current;

        public static Context AppContext => Application.Context;

        public static Activity CurrentActivity => current != null && current.TryGetTarget(out var a) ? a : null;

        public static void Init(Activity activity, Bundle bundle)
        {
            current = new WeakReference<Activity>(activity);
        }

        /// <summary>
        /// Empty here, whereas Xamarin.Essentials passes these results on to complete its pending
        /// permission requests.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }

    public static class DeviceInfo
    {
        public static Version Version => new Version(StandIn.Device.Current.AndroidVersion, 0);
    }
}
