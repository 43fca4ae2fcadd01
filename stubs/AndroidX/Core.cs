// Stand-in for AndroidX.Core, AndroidX.AppCompat and AndroidX.Activity: the compat notification
// builder and manager (handing on to Android.App's), permission checks, the AppCompat activity
// with its night-mode setting, and the back-press callback.
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public sealed class Builder : Java.Lang.Object
        {
            readonly Notification.Builder builder;

            public Builder(Context context, string channelId) { builder = new Notification.Builder(context, channelId); }

            public Builder SetContentTitle(string title) { builder.SetContentTitle(title); return this; }
            public Builder SetContentText(string text) { builder.SetContentText(text); return this; }
            public Builder SetSmallIcon(int icon) { builder.SetSmallIcon(icon); return this; }
            public Builder SetAutoCancel(bool autoCancel) { builder.SetAutoCancel(autoCancel); return this; }
            public Builder SetContentIntent(PendingIntent intent) { builder.SetContentIntent(intent); return this; }
            public Notification Build() => builder.Build();
        }
    }

    public sealed class NotificationManagerCompat : Java.Lang.Object
    {
        readonly Context context;

        NotificationManagerCompat(Context context) { this.context = context; }

        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat(context);

        public void Notify(int id, Notification notification)
            => (context.GetSystemService(Context.NotificationService) as NotificationManager)?.Notify(id, notification);
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }

    public static class AppCompatDelegate
    {
        public const int ModeNightFollowSystem = -1;
        public const int ModeNightNo = 1;
        public const int ModeNightYes = 2;

        public static int DefaultNightMode { get; set; } = ModeNightFollowSystem;
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class FitWindowsFrameLayout : Android.Views.View
    {
        /// <summary>
        /// The context is not passed on, so Context stays null and Resources falls back to the
        /// application's context; Android's view keeps the context it is given.
        /// </summary>
        public FitWindowsFrameLayout(Context context) { }
    }
}

namespace AndroidX.Activity
{
    public abstract class OnBackPressedCallback : Java.Lang.Object
    {
        protected OnBackPressedCallback(bool enabled) { Enabled = enabled; }

        public bool Enabled { get; set; }

        public abstract void HandleOnBackPressed();
    }
}
