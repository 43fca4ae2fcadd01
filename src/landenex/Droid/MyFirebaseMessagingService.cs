/*
 * Receives Firebase push traffic. Token updates and success results become LogSavedInCloud
 * messages. Messages with a notification payload become a system alert through CreateNotification.
 * Data-only messages go to EvleNia.Asp.ProcessNotificationPacket as a numeric code plus text. The
 * two ShowNotification overloads build a compat alert under the fixed Xing.NOTIFICATION_ID and
 * open MainActivity. The second overload also passes message data through as intent extras.
 */
namespace landenex.Droid
{
    using System;

    using Android.App;
    using Android.Content;
    using Android.Gms.Tasks;
    using Android.Media;
    using Android.OS;

    using EvleNia;
    using EvleNia.android;

    using Firebase.Messaging;

    using Xamarin.Essentials;
    using Xamarin.Forms.Platform.Android;
    using Xamarin.Forms.Xml;

    [Service(Name = "uno.landenex.zme.MyFirebaseMessagingService", Enabled = true, Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService, IOnSuccessListener, IOnFailureListener
    {
        const string TAG = "MyFirebaseMessagingService";

        SoundEffect soundEffect = new SoundEffect();

        #region IOnFailureListener implementation

        public void OnFailure(Java.Lang.Exception e)
        {
        }

        #endregion

        #region IOnSuccessListener implementation

        // The result's string form is forwarded exactly like a token. A null result would throw a
        // NullReferenceException at ToString.
        public void OnSuccess(Java.Lang.Object result)
        {
            Messenger.SendMessage(MessageType.LogSavedInCloud, PublicConst.C_EMPTY, PublicConst.C_EMPTY, result.ToString());
        }

        #endregion

        // Firebase hands each new push token to the service registered for messaging events, this
        // one, and not to MyFirebaseIIDService: the token is logged to the cloud here.
        public override void OnNewToken(string token)
        {
            Messenger.SendMessage(MessageType.LogSavedInCloud, PublicConst.C_EMPTY, PublicConst.C_EMPTY, token);
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            // A failure in parsing or dispatch drops the message; the catch logs it.
            try 
            {
                // Both fields start as C_EMPTY, so a data message that yields no title skips
                // dispatch below.
                string title = PublicConst.C_EMPTY;
                string body = PublicConst.C_EMPTY;

                RemoteMessage.Notification notification = message.GetNotification();

                // A notification payload only raises an alert. Any data entries in the same
                // message are not read on this path.
                if (notification != null)
                {
                    title = notification.Title;
                    body = notification.Body;

                    CreateNotification(title, body);
                }
                else
                {
                    // The key count decides how many fields are read. With two or more keys, both
                    // the title and body entries are read. With exactly one, only the title is
                    // read and body stays C_EMPTY. For example, data holding "5" under the key
                    // entry and "x" under the value entry leads to ProcessNotificationPacket(5,
                    // "x").
                    if (message.Data != null && message.Data.Keys.Count >= 2)
                    {
                        title = message.Data[PublicConst.C_DATA_NOTIFICACION_KEY];
                        body = message.Data[PublicConst.C_DATA_NOTIFICACION_VALUE];
                    }
                    else if (message.Data != null && message.Data.Keys.Count >= 1)
                    {
                        title = message.Data[PublicConst.C_DATA_NOTIFICACION_KEY];
                    }

                    if (!String.IsNullOrEmpty(title))
                    {
                        // Data-only messages never raise an alert here. The title must parse as an
                        // int, and a non-numeric title throws, which the catch logs, so the packet
                        // is dropped.
                        EvleNia.Asp.ProcessNotificationPacket(int.Parse(title), body);
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception text goes to the Android log under this service's tag.
                Android.Util.Log.Error(TAG, ex.ToString());
            }
        }

        // Builds and posts a system alert that opens MainActivity when tapped. Any failure is
        // logged.
        public void CreateNotification(string title, string body)
        {
            try
            {
                // This relies on an activity being current. With no activity the dereference
                // throws, and the catch logs it and drops the alert.
                Context context = Xamarin.Essentials.Platform.CurrentActivity.ApplicationContext;
                Activity activityCurrent = Xamarin.Essentials.Platform.CurrentActivity;

                var notificationUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);

                // A fixed request code of 0 with the same MainActivity intent makes every alert
                // map to one pending intent slot.
                int requestCode = 0;

                var intent = new Intent(context, typeof(MainActivity));

                // Android 12 and later require a mutability flag.
                PendingIntentFlags flags = DeviceInfo.Version.Major >= 12 ? PendingIntentFlags.Mutable : PendingIntentFlags.UpdateCurrent;

                var pendingIntent = PendingIntent.GetActivity(context, requestCode, intent, flags);

                // The small icon is looked up by name at run time, unlike ShowNotification, which
                // uses the compiled Resource.Drawable id.
                int smallIconId = ResourceManager.GetDrawableId(context, PublicConst.C_DEFAULT_NOTIFICATION_SMALL_ICON);

                Notification notification;

                // Notification channels exist from Android 8. Below that, sound, vibration and
                // priority are set on the notification itself in the else branch.
                if (DeviceInfo.Version.Major >= 8)
                {
                    // The channel is created on every alert. Android treats re-creating an
                    // existing id as an update of its name and description only, so sound,
                    // vibration and importance keep the values from the first creation.
                    string channelId = this.Resources.GetString(Resource.String.chanel_id);

                    NotificationChannel channel = new NotificationChannel(channelId, PublicConst.C_ANROID_NOTIFICATION_CHANEL_NAME, NotificationImportance.Max)
                    {
                        Description = PublicConst.C_ANROID_NOTIFICATION_CHANEL_NAME,
                        LockscreenVisibility = NotificationVisibility.Public
                    };

                    var audioAttributes = new AudioAttributes.Builder()
                        .SetContentType(AudioContentType.Sonification)
                        .SetUsage(AudioUsageKind.Notification)
                        .Build();

                    channel.SetSound(notificationUri, audioAttributes);
                    channel.EnableVibration(true);
                    channel.SetVibrationPattern(new long[] { 300, 0, 300 });
                    channel.EnableLights(true);

                    NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);

                    notificationManager.CreateNotificationChannel(channel);


                    notification = new Notification.Builder(context, channelId)
                           .SetTicker(title)
                           .SetContentTitle(title)
                           .SetContentText(body)
                           .SetSmallIcon(smallIconId)
                           .SetColor(0)
                           .SetCategory(Notification.CategoryMessage)
                           .SetContentIntent(pendingIntent)
                           .SetAutoCancel(true)
                           .Build();

                    // The fixed id int.MinValue means each new alert replaces the previous one if
                    // it is still shown, so at most one of these alerts is visible.
                    notificationManager.Notify(int.MinValue, notification);
                }
                else
                {
                    // Without a channel, the pre-8 builder takes sound, vibration and priority
                    // directly.
                    notification = new Notification.Builder(context)
                                    .SetContentIntent(pendingIntent)
                                    .SetSmallIcon(smallIconId)
                                    .SetTicker(title)
                                    .SetContentTitle(title)
                                    .SetContentText(body)
                                    .SetCategory(Notification.CategoryMessage)
                                    .SetSound(notificationUri)
                                    .SetVibrate(new long[] { 300, 0, 300 })
                                    .SetAutoCancel(true)
                                    .SetPriority((int)NotificationPriority.Max)
                                    .SetDefaults(NotificationDefaults.All)
                                    .Build();

                    NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);

                    // The same fixed id as the channel branch, so the replacement rule holds on
                    // older Android too.
                    notificationManager.Notify(int.MinValue, notification);
                }
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error(TAG, ex.ToString());
            }
        }

        // The service itself is the context, so no current activity is needed. ClearTop brings an
        // existing MainActivity to the front instead of stacking a new one. No channel is created
        // here, so on Android 8 and later the alert appears only if the chanel_id channel already
        // exists.
        public void ShowNotification(string title, string body)
        {
            Intent intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);

            // OneShot lets the pending intent fire only once. Xing.NOTIFICATION_ID serves as both
            // request code and notification id, so each call replaces the previous alert.
            PendingIntent pendingintent = PendingIntent.GetActivity(this, Xing.NOTIFICATION_ID, intent, PendingIntentFlags.OneShot);

            string channelId = this.Resources.GetString(Resource.String.chanel_id);

            var notificationBuilder = new AndroidX.Core.App.NotificationCompat.Builder(this, channelId)
                .SetContentTitle(title)
                .SetContentText(body)
                .SetSmallIcon(Resource.Drawable.ic_stat_ic_notification)
                .SetAutoCancel(true)
                .SetContentIntent(pendingintent);

            AndroidX.Core.App.NotificationManagerCompat notificationManager = AndroidX.Core.App.NotificationManagerCompat.From(this);

            notificationManager.Notify(Xing.NOTIFICATION_ID, notificationBuilder.Build());
        }

        // Each data entry is copied into the intent as a string extra under its own key, so
        // MainActivity can read it when the alert is tapped. A null dictionary throws at the loop.
        public void ShowNotification(string title, string body, System.Collections.Generic.IDictionary<string, string> data)
        {
            Intent intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);

            foreach (var key in data.Keys)
            {
                intent.PutExtra(key, data[key]);
            }

            // UpdateCurrent puts this message's extras into a pending intent still held from an
            // earlier one.
            PendingIntent pendingintent = PendingIntent.GetActivity(this, Xing.NOTIFICATION_ID, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent);

            string channelId = this.Resources.GetString(Resource.String.chanel_id);

            var notificationBuilder = new AndroidX.Core.App.NotificationCompat.Builder(this, channelId)
                .SetContentTitle(title)
                .SetContentText(body)
                .SetSmallIcon(Resource.Drawable.ic_stat_ic_notification)
                .SetAutoCancel(true)
                .SetContentIntent(pendingintent);

            AndroidX.Core.App.NotificationManagerCompat notificationManager = AndroidX.Core.App.NotificationManagerCompat.From(this);

            notificationManager.Notify(Xing.NOTIFICATION_ID, notificationBuilder.Build());
        }
    }
}
