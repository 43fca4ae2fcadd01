/*
 * Runs the Android activity on a simulated phone and checks what the app reports. Each test builds
 * a Phone, which launches the app. It then acts on phone.Device through lifecycle steps, activity
 * results, touches, proximity readings or the back key, and reads the app's messages back with
 * phone.Take. Most tests call Take once right after launch, so the launch's EVENT_APP_RESUME is
 * not among the messages they assert on. The tests also check landenex.App.Communicator and
 * landenex.App.CanGoBack, which belong to the app type rather than to any phone instance.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Hardware;
using Android.Views;
using AndroidX.Work;
using EvleNia;
using landenex.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Xml;
using Xunit;

namespace Tests
{
    public class ActivityTests
    {
        [Fact]
        public void LaunchInitialisesFormsAndTheApp()
        {
            using var phone = new Phone();

            Assert.NotNull(Xamarin.Forms.Device.PlatformServices);
            Assert.IsType<landenex.App>(Xamarin.Forms.Application.Current);
            Assert.IsType<BackgroundTask>(DependencyService.Get<IBackgroundTask>());
            Assert.IsType<BackgroundTask>(landenex.App.Communicator.BackgroundTask);
            // Launching registers one proximity listener and one global layout listener; the
            // destroy test expects the proximity count to be back at 0.
            Assert.Equal(1, phone.Device.SensorListeners(SensorType.Proximity));
            Assert.Equal(1, phone.Device.GlobalLayoutListeners);
            // The only message the launch may send is the resume.
            Assert.Equal(MessageType.EVENT_APP_RESUME, Assert.Single(phone.Take()).Type);
        }

        [Fact]
        public void TheLauncherAndLinksToTheSiteOpenTheMainActivity()
        {
            using var phone = new Phone();
            var packages = Android.App.Application.Context.PackageManager;
            var launcher = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
            var link = new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://mobile.example/a")).AddCategory(Intent.CategoryBrowsable);

            // The launcher query must resolve to exactly one activity, and its name must equal
            // MainActivity's full type name, so the class's namespace and name have to match what
            // the package manager reports.
            Assert.Equal(typeof(MainActivity).FullName, Assert.Single(packages.QueryIntentActivities(launcher, PackageManager.ResolveInfoFlags.Of(0))).ActivityInfo.Name);
            // MatchDefaultOnly keeps only activities that accept the default category, and exactly
            // one of them must take the browsable link.
            Assert.Single(packages.QueryIntentActivities(link, PackageInfoFlags.MatchDefaultOnly));
        }

        [Fact]
        public void LifecycleSendsItsMessagesAndDestroyReleasesEverything()
        {
            using var phone = new Phone();
            // The periodic worker is started so that the destroy below can be shown to empty
            // phone.Device.Work; the Take that follows drops the launch's resume.
            DependencyService.Get<IBackgroundTask>().StartPeriodicWorker();
            phone.Take();

            phone.Device.Stop();
            phone.Device.Resume();
            phone.Device.Destroy();

            // Stop must send a pause before the stop, and Resume sends one resume. Destroy goes
            // through pause and stop again before destroy and kill, which gives these seven
            // messages in this order.
            Assert.Equal(new[] { MessageType.EVENT_APP_PAUSE, MessageType.EVENT_APP_STOP, MessageType.EVENT_APP_RESUME,
                                 MessageType.EVENT_APP_PAUSE, MessageType.EVENT_APP_STOP, MessageType.EVENT_APP_DESTROY, MessageType.EVENT_APP_KILL },
                         phone.Take().Select(m => m.Type));
            Assert.Empty(phone.Device.Work);
            Assert.Null(landenex.App.Communicator);
            Assert.Equal(0, phone.Device.SensorListeners(SensorType.Proximity));
            // After destroy the proximity listener is gone, so a reading of 1 must send nothing.
            phone.Device.Proximity(1);
            Assert.Empty(phone.Take());
        }

        [Fact]
        public void ActivityResultsAreReportedByRequestCode()
        {
            using var phone = new Phone();
            phone.Take();
            var codes = new[] { (7070, MessageType.EVENT_HYBRID_CAMERA), (7071, MessageType.EVENT_HYBRID_VIDEO), (7072, MessageType.EVENT_HYBRID_GALLERY),
                                (7073, MessageType.EVENT_HYBRID_CROP), (7084, MessageType.EVENT_SAVE_TO_FILES), (7088, MessageType.EVENT_HYBRID_BULK) };

            foreach (var (code, type) in codes)
            {
                // Each code is sent once with Ok and once with Canceled. The pair must come back
                // as REQUEST_OK and then REQUEST_NG under the code's own message type; for
                // example, 7071 gives EVENT_HYBRID_VIDEO twice.
                phone.Device.ActivityResult(code, Result.Ok);
                phone.Device.ActivityResult(code, Result.Canceled);
                Assert.Equal(new[] { (type, Keys.REQUEST_OK), (type, Keys.REQUEST_NG) }, phone.Take().Select(m => (m.Type, m.Value)));
            }
            // 7074 lies between the listed codes but is not in the table, so its result must be
            // dropped.
            phone.Device.ActivityResult(7074, Result.Ok);
            Assert.Empty(phone.Take());
        }

        [Fact]
        public void TouchDownIsReportedAndEveryTouchReachesTheWindow()
        {
            using var phone = new Phone();
            phone.Take();

            // Only Down produces a message, and its value is the action's name. The Move is not
            // reported but still counts among the window's two touches.
            phone.Device.Touch(MotionEventActions.Down, 10, 20);
            phone.Device.Touch(MotionEventActions.Move, 11, 21);

            var m = Assert.Single(phone.Take());
            Assert.Equal((MessageType.EVENT_TOUCH_EVENT, "Down"), (m.Type, m.Value));
            Assert.Equal(2, phone.Device.WindowTouches.Count);
        }

        [Fact]
        public void ProximityReadingIsSentTruncated()
        {
            using var phone = new Phone();
            phone.Take();

            // The reading is cut to its integer part, not rounded, so 4.7 gives "4" and not "5".
            phone.Device.Proximity(4.7f);

            var m = Assert.Single(phone.Take());
            Assert.Equal((MessageType.EVENT_SCREEN_ON_OFF, "4"), (m.Type, m.Value));
        }

        [Fact]
        public void BackIsSwallowedUntilTheAppCanGoBack()
        {
            using var phone = new Phone();
            phone.Take();

            // While CanGoBack is false the key does nothing: the activity keeps running and no
            // message is sent.
            phone.Device.Back();
            Assert.False(phone.Activity.IsFinishing);
            Assert.Empty(phone.Take());

            // CanGoBack is set on the app type, not on this phone. Once it is true, back finishes
            // the activity, which reports EVENT_APP_DESTROY among its messages.
            landenex.App.CanGoBack = true;
            phone.Device.Back();
            Assert.True(phone.Activity.IsFinishing);
            Assert.Contains(phone.Take(), m => m.Type == MessageType.EVENT_APP_DESTROY);
        }
    }
}
