/*
 * Tests drive the IBackgroundTask service, resolved through DependencyService, against a Phone
 * whose Device records enqueued work and posted notifications. Each test makes its own Phone in a
 * using block and starts work through the service. It then asserts on the single recorded work
 * item: its unique name, policy, request settings and state. One-time tests await the item's Run
 * before checking the outcome.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using AndroidX.Work;
using EvleNia;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    public class WorkTests
    {
        [Fact]
        public void PeriodicWorkIsAlignedToTheNextHalfHour()
        {
            using var phone = new Phone();
            DateTime before = DateTime.Now;

            DependencyService.Get<IBackgroundTask>().StartPeriodicWorker();
            // A second start must still leave one entry, because the Replace policy under the same
            // unique name swaps the first request out.
            DependencyService.Get<IBackgroundTask>().StartPeriodicWorker();

            var work = Assert.Single(phone.Device.Work);
            var request = Assert.IsType<PeriodicWorkRequest>(work.Request);
            Assert.Equal((PublicConst.ASINC_PERIODIC_NAME, "Replace"), (work.UniqueName, work.Policy));
            Assert.Equal((30 * 60000L, 30 * 60000L), (request.RepeatIntervalMillis, request.FlexMillis));
            Assert.Contains(PublicConst.ASINC_PERIODIC_TAG, request.Tags);
            DateTime firstRun = before.AddMilliseconds(request.InitialDelayMillis);
            Assert.InRange(request.InitialDelayMillis, 0, 30 * 60000L);
            // firstRun is based on a time taken before the call, so it can fall just short of the
            // half hour; for example, 10:29:59.7 passes because adding 5 s reaches minute 30.
            Assert.True(firstRun.Minute % 30 == 0 || firstRun.AddSeconds(5).Minute % 30 == 0, firstRun.ToString("O"));
            Assert.Equal(WorkInfo.State.Enqueued, work.WorkState);
        }

        [Fact]
        public async Task OneTimeWorkRunsAndPostsItsTitleAndBody()
        {
            using var phone = new Phone();

            DependencyService.Get<IBackgroundTask>().StartOneTimeWorker("Hello", "World");

            var work = Assert.Single(phone.Device.Work);
            Assert.Equal((PublicConst.ASINC_ONETIME_TAG, OutOfQuotaPolicy.RunAsNonExpeditedWorkRequest), (work.UniqueName, work.Request.Expedited));
            // The timeout makes a stuck worker fail the test instead of hanging it.
            await work.Run.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(WorkInfo.State.Succeeded, work.WorkState);
            var posted = Assert.Single(phone.Device.Notifications.GetActiveNotifications());
            Assert.Equal((int.MinValue, "Hello", "World"),
                         (posted.Id, posted.Notification.Extras.GetString(Notification.ExtraTitle), posted.Notification.Extras.GetString(Notification.ExtraText)));
        }

        [Fact]
        public async Task OneTimeWorkWithoutDataPostsNothingAndCancelAllRemovesWork()
        {
            using var phone = new Phone();
            var task = DependencyService.Get<IBackgroundTask>();

            task.StartOneTimeWorker();
            var work = Assert.Single(phone.Device.Work);
            await work.Run.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(WorkInfo.State.Succeeded, work.WorkState);
            Assert.Empty(phone.Device.Notifications.GetActiveNotifications());

            task.StartPeriodicWorker();
            // Cancelling must clear the periodic work just started as well.
            task.CancellAllWorker();
            Assert.Empty(phone.Device.Work);
        }
    }
}
