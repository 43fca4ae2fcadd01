/*
 * Implements the shared IPushNotification interface on Android, and the Xamarin.Forms dependency
 * attribute registers it so cross-platform code can reach it. The constructor captures the app
 * context, the current activity and a NotificationManager once, and the other members reuse them.
 * GetToken and Subscribe start Firebase Messaging calls and return after a short await; the token
 * itself is handed to a MyFirebaseMessagingService listener. CreateNotification builds and posts a
 * local notification under one fixed id, which ClearBadgeNumber later cancels. The remaining
 * members check Play Services availability and show toasts or a snackbar.
 */
using System;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using landenex.Droid;
using Java.Lang;
using Google.Android.Material.Snackbar;
using EvleNia.android;
using Android.Gms.Common;
using Firebase.Messaging;
using Firebase;
using System.Threading.Tasks;
using Xamarin.Forms.Platform.Android;
using Android.Net;
using Localization;

[assembly: UsesPermission(Android.Manifest.Permission.Vibrate)]
[assembly: UsesPermission(Android.Manifest.Permission.ReadPhoneState)]
[assembly: UsesPermission(Android.Manifest.Permission.Internet)]
[assembly: UsesPermission(Android.Manifest.Permission.PostNotifications)]
[assembly: UsesPermission(Android.Manifest.Permission.AccessNetworkState)]
[assembly: Android.App.UsesFeature("android.hardware.wifi", Required = false)]
[assembly: UsesPermission(Android.Manifest.Permission.AccessWifiState)]

[assembly: Xamarin.Forms.Dependency(typeof(EvleNia.android.PushNotification))]

namespace EvleNia.android
{
    public class PushNotification : IPushNotification
    {
        #region Constructors

        /// <summary>
        /// Set once in the constructor, so later calls use whatever context, activity and manager
        /// existed when this instance was created.
        /// </summary>
        private Context _context;
        private Android.App.Activity _activity;
        private Android.App.NotificationManager _notificationManager;

        public PushNotification()
        {
            _context = Xamarin.Essentials.Platform.AppContext;
            _activity = Xamarin.Essentials.Platform.CurrentActivity;
            // The system service lookup result is cast to NotificationManager; ClearBadgeNumber
            // and GetNotificationManager depend on this field.
            _notificationManager = (Android.App.NotificationManager)_context.GetSystemService(StringTable.Text54());
        }

        #endregion

        #region BasePushNotificatin implementation

        public async Task<string> GetToken()
        {
            try
            {

                var tokenResult = string.Empty;
                try
                {
                    var instance = Firebase.FirebaseApp.InitializeApp(_context);
                    // The call does not wait for the token; when Firebase succeeds, it passes the
                    // result to the MyFirebaseMessagingService listener, bound to the captured
                    // activity.
                    Firebase.Messaging.FirebaseMessaging.Instance.GetToken()
                        .AddOnSuccessListener(_activity, new MyFirebaseMessagingService());
                    // The returned string comes from the string table on both the success and the
                    // failure path, so callers get the same value either way.
                    tokenResult = StringTable.Text38();
                }
                catch (System.Exception ex)
                {
                    tokenResult = StringTable.Text38();
                }

                return tokenResult;
            }
            finally
            {
                // Because this await runs in finally, it completes before the caller receives the
                // result.
                await Task.Delay(1);
            }
        }

        public void RegisterNotification()
        {
        }
        public async Task<bool> Subscribe(string group)
        {
            try
            {
                var subscribeResult = false;
                try
                {
                    // SubscribeToTopic returns a Firebase task that is not awaited, so true only
                    // means the request was started without throwing.
                    FirebaseMessaging.Instance.SubscribeToTopic(group);
                    subscribeResult = true;
                }
                catch (System.Exception ex)
                {
                    subscribeResult = false;
                }

                return subscribeResult;
            }
            finally
            {
                await Task.Delay(1);
            }
        }

        public void CreateNotification(string title, string desc, int count, string soundFile)
        {
            // Any exception while building or posting the notification is swallowed, so the call
            // returns with nothing shown.
            try
            {
                var defaultSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
                var requestCode = 0;
                var intent = new Intent(_context, typeof(MainActivity));

                // Example: a device reporting major version 12 or later gets Mutable, because
                // Android 12 requires pending intents to state their mutability; version 11 gets
                // UpdateCurrent.
                var pendingIntentFlags = Xamarin.Essentials.DeviceInfo.Version.Major >= 12
                  ? PendingIntentFlags.Mutable
                  : PendingIntentFlags.UpdateCurrent;
                // Request code 0 with the same MainActivity intent means every call targets the
                // same pending intent.
                var pendingIntent = PendingIntent.GetActivity(_context, requestCode, intent, pendingIntentFlags);

                var smallIconDrawableId = ResourceManager.GetDrawableId(_context, StringTable.Text55());

                Notification notification;
                // Notification channels exist from Android 8, so newer devices set sound and
                // vibration on the channel, while older ones set them on the builder.
                if (Xamarin.Essentials.DeviceInfo.Version.Major >= 8)
                {
                    // Android does not reset the sound or vibration of a channel id that already
                    // exists, so changes to these settings reach only devices where the channel is
                    // not yet created.
                    var channel = new NotificationChannel(Xing.NOTIFICATION_CHANNEL_ID, StringTable.Text56(), NotificationImportance.Max)
                    {
                        Description = StringTable.Text56(),
                        LockscreenVisibility = NotificationVisibility.Public,
                    };
                    var audioAttributesBuilder = new AudioAttributes.Builder();
                    audioAttributesBuilder.SetContentType(AudioContentType.Sonification);
                    audioAttributesBuilder.SetUsage(AudioUsageKind.Notification);
                    var audioAttribute = audioAttributesBuilder.Build();
                    channel.SetSound(defaultSoundUri, audioAttribute);
                    channel.EnableVibration(true);
                    // Android vibration patterns alternate wait and vibrate durations in
                    // milliseconds, starting with a wait.
                    channel.SetVibrationPattern(new long[] { 300, 0, 300 });
                    channel.EnableLights(true);

                    var notificationManager = (Android.App.NotificationManager)_context.GetSystemService(StringTable.Text54());
                    notificationManager.CreateNotificationChannel(channel);

                    notification = new Notification.Builder(_context, Xing.NOTIFICATION_CHANNEL_ID)
                     .SetTicker(title)
                     .SetContentTitle(title)
                     .SetContentText(desc)
                     .SetSmallIcon(smallIconDrawableId)
                     .SetColor(0)
                     .SetCategory(StringTable.Text57())
                     .SetContentIntent(pendingIntent)
                     .SetAutoCancel(true)
                     .Build();
                    // Only a positive count sets the number; for example, 3 shows 3, while 0 or a
                    // negative value leaves the default.
                    if (count > 0)
                    {
                        notification.Number = count;
                    }


                    // A fixed id of int.MinValue means each new notification replaces the previous
                    // one, and ClearBadgeNumber cancels by the same id.
                    notificationManager.Notify(int.MinValue, notification);

                }
                else
                {
                    notification = new Notification.Builder(_context)
                      .SetContentIntent(pendingIntent)
                      .SetSmallIcon(smallIconDrawableId)
                      .SetTicker(title)
                      .SetContentTitle(title)
                      .SetContentText(desc)
                      .SetCategory(StringTable.Text57())
                      .SetSound(defaultSoundUri)
                      .SetVibrate(new long[] { 300, 0, 300 })
                      .SetAutoCancel(true)
                      .SetPriority((int)NotificationPriority.Max)
                      .SetDefaults(NotificationDefaults.All)
                      .Build();
                    if (count > 0)
                    {
                        notification.Number = count;
                    }

                    // This branch looks the manager up again rather than using the constructor
                    // field.
                    var notificationManager = (NotificationManager)_context.GetSystemService(StringTable.Text54());
                    notificationManager.Notify(int.MinValue, notification);
                }
            }
            catch (System.Exception)
            {
            }
        }

        public void SetBadgeNumber(int number)
        {
        }
        /// <summary>
        /// Removes the notification posted by CreateNotification, since both use the id
        /// int.MinValue; a null manager makes this do nothing.
        /// </summary>
        public void ClearBadgeNumber()
        {
            try
            {
                if (_notificationManager != null)
                {
                    _notificationManager.Cancel(int.MinValue);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the cached field and does no lookup of its own.
        /// </summary>
        private NotificationManager GetNotificationManager()
        {
            try
            {
                return _notificationManager;
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region PushNotification implementation
        /// <summary>
        /// Returns true only when Play Services reports Success; any other status or an exception
        /// gives false.
        /// </summary>
        public bool IsNotificationServicesAvailable
        {
            get
            {
                try
                {

                    var playServicesStatus =
                        GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(_context);

                    if (playServicesStatus != ConnectionResult.Success)
                    {
                        GoogleApiAvailability.Instance.IsUserResolvableError(playServicesStatus);
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                catch
                {
                    return false;
                }
            }
        }


        /// <summary>
        /// Toasts use the application context captured at construction.
        /// </summary>
        public void ShowLongToast(string message)
        {
            Toast.MakeText(_context, message, ToastLength.Long).Show();
        }

        public void ShowShortTost(string message)
        {
            Toast.MakeText(_context, message, ToastLength.Short).Show();
        }


        /// <summary>
        /// Attaches the snackbar to the root content view of the activity captured in the
        /// constructor, so that activity must still be present.
        /// </summary>
        private void ShowSnackBar(string msg)
        {
            var contentView = _activity.FindViewById<ViewGroup>(Android.Resource.Id.Content);
            Snackbar.Make(contentView, msg, Snackbar.LengthLong).Show();
        }

        #endregion

    }
}
