/*
 * Exercises the app's IPushNotification and IMediaPlayers services on a Phone: notification and
 * data pushes, token logging, topic subscription, Play Services availability, toasts, local alerts
 * and sound playback. Each test fetches a fresh service through DependencyService, drives the
 * device through its push and run methods, then asserts on device state or on the messages Phone
 * collected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Widget;
using EvleNia;
using landenex.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Xml;
using Xunit;

namespace Tests
{
    public class PushTests
    {
        /// <summary>
        /// NewInstance gives each call its own service object, so state from one call does not
        /// carry into the next.
        /// </summary>
        static IPushNotification Push() => DependencyService.Get<IPushNotification>(DependencyFetchTarget.NewInstance);

        [Fact]
        public void NotificationPushIsPostedOnItsChannelAndReplacesTheLastOne()
        {
            using var phone = new Phone();

            phone.Device.PushNotification("Hello", "World");
            // After two pushes there is a single active notification with id int.MinValue showing
            // the second text, so a later push replaces the earlier one.
            phone.Device.PushNotification("Again", "Later");

            var posted = Assert.Single(phone.Device.Notifications.GetActiveNotifications());
            Assert.Equal((int.MinValue, "chanel_id", "Again", "Later"),
                         (posted.Id, posted.Notification.ChannelId, posted.Notification.Extras.GetString(Notification.ExtraTitle), posted.Notification.Extras.GetString(Notification.ExtraText)));
            Assert.NotNull(phone.Device.Notifications.GetNotificationChannel("chanel_id"));
            // Firing the content intent must start MainActivity, checked as the last started
            // activity.
            posted.Notification.ContentIntent.Send();
            Assert.Equal(typeof(MainActivity), phone.Device.StartedActivities.Last().ComponentType);
        }

        [Fact]
        public void DataPushHandsItsPacketToTheAppAndDropsANonNumericTitle()
        {
            using var phone = new Phone();
            var packets = new List<(int, string)>();
            void Handler(int type, string packet) => packets.Add((type, packet));
            // The handler is removed in finally, so it stays attached only for this test even if a
            // push throws.
            Asp.NotificationPacketReceived += Handler;
            try
            {
                phone.Device.PushData(new Dictionary<string, string> { [PublicConst.C_DATA_NOTIFICACION_KEY] = "12", [PublicConst.C_DATA_NOTIFICACION_VALUE] = "payload" });
                // "twelve" is not numeric, so this packet is dropped: only (12, "payload")
                // arrives, and neither data push posts a notification.
                phone.Device.PushData(new Dictionary<string, string> { [PublicConst.C_DATA_NOTIFICACION_KEY] = "twelve", [PublicConst.C_DATA_NOTIFICACION_VALUE] = "payload" });
            }
            finally
            {
                Asp.NotificationPacketReceived -= Handler;
            }

            Assert.Equal((12, "payload"), Assert.Single(packets));
            Assert.Empty(phone.Device.Notifications.GetActiveNotifications());
        }

        [Fact]
        public void NewTokenIsLoggedInTheCloud()
        {
            using var phone = new Phone();
            // Draining the messages sent during launch leaves only what the new token causes.
            phone.Take();

            phone.Device.NewToken("token-1");

            var m = Assert.Single(phone.Take());
            Assert.Equal((MessageType.LogSavedInCloud, "token-1"), (m.Type, m.Value));
        }

        [Fact]
        public async Task RequestedTokenReachesTheCloudLogThroughTheListener()
        {
            using var phone = new Phone();
            phone.Take();

            // GetToken returns "Text38", while the logged value is the device's PushToken, which
            // must also be non-empty; the two are checked separately.
            Assert.Equal("Text38", await Push().GetToken());
            // The cloud log message is asserted only after Device.Run, which the test relies on to
            // deliver the listener's result.
            phone.Device.Run(() => { });

            var m = Assert.Single(phone.Take());
            Assert.Equal((MessageType.LogSavedInCloud, phone.Device.PushToken), (m.Type, m.Value));
            Assert.False(string.IsNullOrEmpty(m.Value));
        }

        [Fact]
        public async Task TokenListenerOfAStoppedActivityIsDropped()
        {
            using var phone = new Phone();
            var push = Push();
            // Stopping after fetching the service but before requesting the token means the
            // listener belongs to a stopped activity, so nothing is logged.
            phone.Device.Stop();
            phone.Take();

            await push.GetToken();
            phone.Device.Run(() => { });

            Assert.Empty(phone.Take());
        }

        [Fact]
        public async Task SubscribedTopicIsKept()
        {
            using var phone = new Phone();

            Assert.True(await Push().Subscribe("news"));

            Assert.Contains("news", phone.Device.PushTopics);
        }

        [Fact]
        public void NotificationServicesFollowPlayServices()
        {
            using var phone = new Phone();
            var push = Push();

            Assert.True(push.IsNotificationServicesAvailable);
            phone.Device.HasPlayServices = false;
            // The same instance flips to false once the device reports no Play Services, so
            // availability is read on each access.
            Assert.False(push.IsNotificationServicesAvailable);
        }

        [Fact]
        public void ToastsAreShownWithTheirLength()
        {
            using var phone = new Phone();
            var push = Push();

            push.ShowLongToast("long");
            push.ShowShortTost("short");

            // Toasts are recorded in call order, each with its length.
            Assert.Equal(new[] { ("long", ToastLength.Long), ("short", ToastLength.Short) }, phone.Device.Toasts);
        }

        [Fact]
        public void LocalAlertFindsNoNotificationManagerUnderItsHiddenName()
        {
            using var phone = new Phone();
            var push = Push();

            push.CreateNotification("title", "desc", 3, "alarm");
            push.ClearBadgeNumber();

            // Neither creating the alert nor clearing the badge leaves an active notification on
            // the device.
            Assert.Empty(phone.Device.Notifications.GetActiveNotifications());
        }

        [Fact]
        public void SoundsLoadInOrderAndPlayOnceOrUntilStopped()
        {
            using var phone = new Phone();
            var sounds = DependencyService.Get<IMediaPlayers>(DependencyFetchTarget.NewInstance);
            // Creating the players loads both sounds at once, in this order.
            Assert.Equal(new[] { "notification.wav", "alarm.wav" }, phone.Device.LoadedSounds);

            sounds.PlaySound(Media.SoundType.notification);
            // An unknown name plays nothing. The 0 recorded with the notification sound is its
            // loop count, and the -1 below marks looping until StopPlaying.
            sounds.PlaySound("unknown");
            Assert.Equal(new[] { ("notification.wav", 0) }, phone.Device.PlayedSounds);

            sounds.PlayUntilStop("alarm", 1f);
            Assert.Equal(new[] { ("alarm.wav", -1) }, phone.Device.PlayingSounds);
            sounds.StopPlaying();
            Assert.Empty(phone.Device.PlayingSounds);
        }
    }
}
