/*
 * Schedules BackgroundWorker runs through AndroidX WorkManager, with no battery, idle, charging,
 * network or storage requirement. The periodic worker repeats every 30 minutes, first aligned to
 * the next :00 or :30 of the clock. The one-time workers can carry a title and body as input. All
 * requests go to the application-wide WorkManager instance, which CancellAllWorker clears. Each
 * method swallows its own exceptions.
 */
using System;

using Android.OS;

using AndroidX.Work;

using Java.Util.Concurrent;

using EvleNia;

using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(landenex.Droid.BackgroundTask))]

namespace landenex.Droid
{
    public class BackgroundTask : IBackgroundTask
    {
        #region Start Syncronizer

        public void StartPeriodicWorker()
        {
            // A failure while building or enqueueing is swallowed, so the caller cannot tell
            // whether work was scheduled.
            try
            {
                // Every constraint is off, so WorkManager may run the work whatever the battery,
                // idle, charging, network or storage state.
                Constraints constraints = new Constraints.Builder()
                    .SetRequiresBatteryNotLow(false)
                    .SetRequiresDeviceIdle(false)
                    .SetRequiresCharging(false)
                    .SetRequiredNetworkType(NetworkType.NotRequired)
                    .SetRequiresStorageNotLow(false)
                    .Build();

                // The first run is aimed at the next half-hour mark. At 10:12:20 the target is
                // 10:30:00, a delay of 1,060,000 ms. At 10:45:00 the target is 11:00:00, a delay
                // of 900,000 ms.
                long initialDelay = 0L;

                if (DateTime.Now.Minute < 30)
                {
                    DateTime now = DateTime.Now;

                    DateTime schedule = new DateTime(now.Year, now.Month, now.Day, now.Hour, 30, 0, 0);

                    initialDelay = (long)((schedule - DateTime.Now).TotalMilliseconds);
                }
                else
                {
                    // The date parts come from the hour-shifted value, so at 23:45 the target is
                    // 00:00 of the next day, not of the current one.
                    DateTime nextHour = DateTime.Now.AddHours(1);

                    DateTime schedule = new DateTime(nextHour.Year, nextHour.Month, nextHour.Day, nextHour.Hour, 00, 0, 0);

                    initialDelay = (long)((schedule - DateTime.Now).TotalMilliseconds);
                }

                // The repeat interval and flex window are both 30 minutes, so each run may fall
                // anywhere inside its 30-minute period, not at a fixed minute.
                PeriodicWorkRequest workRequest = (PeriodicWorkRequest)new PeriodicWorkRequest.Builder(typeof(BackgroundWorker), 30L, TimeUnit.Minutes, 30L, TimeUnit.Minutes)
                    .SetInitialDelay(initialDelay, TimeUnit.Milliseconds)
                    .AddTag(PublicConst.ASINC_PERIODIC_TAG)
                    .SetConstraints(constraints)
                    .Build();

                WorkManager workManager = WorkManager.GetInstance(Platform.AppContext.ApplicationContext);
                // Replace cancels any periodic work already queued under this unique name, so a
                // repeat call recomputes the initial delay instead of stacking workers.
                workManager.EnqueueUniquePeriodicWork(PublicConst.ASINC_PERIODIC_NAME, ExistingPeriodicWorkPolicy.Replace, workRequest);
            }
            catch (Exception) 
            {
            }
        }

        public void StartOneTimeWorker()
        {
            try 
            {
                Constraints constraints = new Constraints.Builder()
                    .SetRequiresBatteryNotLow(false)
                    .SetRequiresDeviceIdle(false)
                    .SetRequiresCharging(false)
                    .SetRequiredNetworkType(NetworkType.NotRequired)
                    .SetRequiresStorageNotLow(false)
                    .Build();

                // The request asks to run expedited, and falls back to an ordinary request when
                // the app has no expedited quota left.
                OneTimeWorkRequest workRequest = (OneTimeWorkRequest)new OneTimeWorkRequest.Builder(typeof(BackgroundWorker))
                    .SetExpedited(OutOfQuotaPolicy.RunAsNonExpeditedWorkRequest)
                    .AddTag(PublicConst.ASINC_ONETIME_NAME)
                    .SetConstraints(constraints)
                    .Build();

                WorkManager workManager = WorkManager.GetInstance(Platform.AppContext.ApplicationContext);
                // Both one-time overloads share this unique name, so with Replace a newer one-time
                // request from either overload cancels one still pending.
                workManager.EnqueueUniqueWork(PublicConst.ASINC_ONETIME_TAG, ExistingWorkPolicy.Replace, workRequest);
            }
            catch (Exception)
            {

            }
        }

        public void StartOneTimeWorker(string title, string body)
        {
            try
            {
                // Title and body travel as a two-element string array under BACKGROUD_DATA, title
                // at index 0 and body at index 1.
                var data = new AndroidX.Work.Data.Builder()
                    .PutStringArray(PublicConst.BACKGROUD_DATA,new string[]{title,body})
                    .Build();

                Constraints constraints = new Constraints.Builder()
                    .SetRequiresBatteryNotLow(false)
                    .SetRequiresDeviceIdle(false)
                    .SetRequiresCharging(false)
                    .SetRequiredNetworkType(NetworkType.NotRequired)
                    .SetRequiresStorageNotLow(false)
                    .Build();

                OneTimeWorkRequest workRequest = (OneTimeWorkRequest)new OneTimeWorkRequest.Builder(typeof(BackgroundWorker))
                    .SetExpedited(OutOfQuotaPolicy.RunAsNonExpeditedWorkRequest)
                    .AddTag(PublicConst.ASINC_ONETIME_NAME)
                    .SetConstraints(constraints)
                    .SetInputData(data)
                    .Build();

                WorkManager workManager = WorkManager.GetInstance(Platform.AppContext.ApplicationContext);
                workManager.EnqueueUniqueWork(PublicConst.ASINC_ONETIME_TAG, ExistingWorkPolicy.Replace, workRequest);
            }
            catch (Exception)
            {
            }
        }

        public void CancellAllWorker()
        {
            try
            {
                WorkManager workManager = WorkManager.GetInstance(Platform.AppContext.ApplicationContext);
                // This cancels all unfinished work the app has queued in WorkManager, both
                // periodic and one-time, not only requests made by this class.
                workManager.CancelAllWork();
            }
            catch 
            { 
            }
        }

        #endregion

        #region Foreground Services

        public bool IsSyncronizerStarted
        {
            get
            {
                return true;
            }
        }

        public void StartSyncronizeService()
        {
        }

        public void StopSyncronizeService()
        {
        }

        #endregion
    }
}
