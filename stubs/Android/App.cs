// Stand-in for Mono.Android's Android.App: activities and services driven by StandIn.Device, the
// application context, the manifest attributes, and notifications kept by the notification manager.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Service.Notification;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public bool HardwareAccelerated { get; set; }
        public bool Exported { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public bool AutoVerify { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = true)]
    public sealed class UsesPermissionAttribute : Attribute
    {
        public UsesPermissionAttribute(string name) { Name = name; }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class UsesFeatureAttribute : Attribute
    {
        public UsesFeatureAttribute(string name) { Name = name; }

        public string Name { get; }
        public bool Required { get; set; }
    }

    public class Application : ContextWrapper
    {
        public Application() { }

        internal Application(Context @base) : base(@base) { }

        /// <summary>The application context of the device the app runs on.</summary>
        public static Context Context => StandIn.Device.Current?.Application;

        public override Context ApplicationContext => this;
    }

    public class Service : ContextWrapper
    {
    }

    public class Activity : ContextWrapper
    {
        public Activity() { }

        public Window Window { get; } = new Window();

        public override Context ApplicationContext => Application.Context;

        public bool IsFinishing { get; private set; }

        internal int Theme { get; private set; }

        /// <summary>
        /// Only records the id; real Android applies the theme to the activity's views, which this
        /// stub never does.
        /// </summary>
        public virtual void SetTheme(int resid) { Theme = resid; }

        /// <summary>
        /// Only marks the activity as finishing; on Android the activity then goes on to be paused,
        /// stopped and destroyed.
        /// </summary>
        public virtual void Finish() { IsFinishing = true; }

        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

        /// <summary>
        /// Adds the request to the device's list; unlike Android, no dialog is shown and
        /// OnRequestPermissionsResult is never called back.
        /// </summary>
        public virtual void RequestPermissions(string[] permissions, int requestCode)
            => StandIn.Device.Current.RequestedPermissions.Add((permissions, requestCode));

        /// <summary>The device records the intent; no activity answers it, so no result comes back.</summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode) => StartActivity(intent);

        /// <summary>
        /// These hooks are empty, and the stub does not check that overrides call them, whereas
        /// Android throws SuperNotCalledException when OnCreate skips the base call.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        public virtual void OnWindowFocusChanged(bool hasFocus) { }

        // Nothing handles back but the activity itself, which finishes.
        public virtual void OnBackPressed() => Finish();

        // The window's views take the touch; none of the stand-in views consumes it.
        public virtual bool DispatchTouchEvent(MotionEvent ev) => Window.DecorView.DispatchTouchEvent(ev);

        internal void PerformCreate(Bundle state) => OnCreate(state);
        internal void PerformStart() => OnStart();
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent, int requestCode, PendingIntentFlags flags)
        {
            Intent = intent;
            RequestCode = requestCode;
            Flags = flags;
        }

        internal Intent Intent { get; }
        internal int RequestCode { get; }
        internal PendingIntentFlags Flags { get; }

        /// <summary>
        /// The flags are kept but not checked; for apps targeting Android 12, Android throws when
        /// neither Immutable nor Mutable is given.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => new PendingIntent(intent, requestCode, flags);

        /// <summary>Fires the intent: the device starts the activity it names.</summary>
        public void Send() => StandIn.Device.Current.StartActivity(Intent);
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        UpdateCurrent = 0x8000000,
        Immutable = 0x4000000,
        Mutable = 0x2000000,
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5,
    }

    public enum NotificationVisibility
    {
        Secret = -1,
        Private = 0,
        Public = 1,
    }

    public enum NotificationPriority
    {
        Min = -2,
        Low = -1,
        Default = 0,
        High = 1,
        Max = 2,
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2,
        Lights = 4,
        All = -1,
    }

    public sealed class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public Android.Net.Uri Sound { get; private set; }

        /// <summary>
        /// Keeps the sound but drops the audio attributes; the vibration and light calls below
        /// change nothing, while Android records them on the channel.
        /// </summary>
        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes) => Sound = sound;
        public void EnableVibration(bool vibration) { }
        public void SetVibrationPattern(long[] pattern) { }
        public void EnableLights(bool lights) { }
    }

    public sealed class Notification : Java.Lang.Object
    {
        public const string CategoryMessage = "msg";
        public const string ExtraTitle = "android.title";
        public const string ExtraText = "android.text";

        public string ChannelId { get; private set; }
        public string Category { get; private set; }
        public Bundle Extras { get; } = new Bundle();
        public PendingIntent ContentIntent;
        public int Number;
        public string TickerText;
        public int Icon;

        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();

            public Builder(Context context) { }

            public Builder(Context context, string channelId) { n.ChannelId = channelId; }

            public Builder SetTicker(string ticker) { n.TickerText = ticker; return this; }
            public Builder SetContentTitle(string title) { n.Extras.PutString(ExtraTitle, title); return this; }
            public Builder SetContentText(string text) { n.Extras.PutString(ExtraText, text); return this; }
            public Builder SetSmallIcon(int icon) { n.Icon = icon; return this; }
            public Builder SetColor(int argb) => this;
            public Builder SetCategory(string category) { n.Category = category; return this; }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            /// <summary>
            /// Ignored here, so nothing clears the notification on tap; on Android auto cancel
            /// removes it when the user taps it.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetVibrate(long[] pattern) => this;
            public Builder SetPriority(int priority) => this;
            public Builder SetDefaults(NotificationDefaults defaults) => this;
            public Notification Build() => n;
        }
    }

    /// <summary>Keeps the channels and the notifications posted and cancelled on the device.</summary>
    public sealed class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        readonly List<StatusBarNotification> active = new List<StatusBarNotification>();

        internal event Action<int, Notification> Posted;

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // A second channel with a known id is dropped; Android instead updates the existing
            // channel's name and description.
            lock (channels)
                if (!channels.ContainsKey(channel.Id))
                    channels[channel.Id] = channel;
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (channels)
                return channels.TryGetValue(channelId, out var c) ? c : null;
        }

        public void Notify(int id, Notification notification)
        {
            // From Android 8 a notification on a channel that does not exist is not shown.
            if (StandIn.Device.Current.SdkInt >= 26 && GetNotificationChannel(notification.ChannelId ?? "") == null)
                return;
            lock (active)
            {
                active.RemoveAll(a => a.Id == id);
                active.Add(new StatusBarNotification(id, notification));
            }
            Posted?.Invoke(id, notification);
        }

        public void Cancel(int id)
        {
            lock (active)
                active.RemoveAll(a => a.Id == id);
        }

        public void CancelAll()
        {
            lock (active)
                active.Clear();
        }

        public StatusBarNotification[] GetActiveNotifications()
        {
            lock (active)
                return active.ToArray();
        }
    }
}

namespace Android.Service.Notification
{
    public sealed class StatusBarNotification : Java.Lang.Object
    {
        internal StatusBarNotification(int id, Android.App.Notification notification)
        {
            Id = id;
            Notification = notification;
        }

        public int Id { get; }
        public Android.App.Notification Notification { get; }
    }
}

namespace Android
{
    public static class Resource
    {
        public static class Color
        {
            public const int Transparent = 0x0106000d;
        }

        public static class Id
        {
            public const int Content = 0x01020002;
        }
    }
}
