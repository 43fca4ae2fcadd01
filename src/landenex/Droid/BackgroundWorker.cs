using Android.Content;

using AndroidX.Work;

using EvleNia;

namespace landenex.Droid
{
    /// <summary>The work BackgroundTask enqueues: it shows the title and body it was given.</summary>
    public class BackgroundWorker : Worker
    {
        public BackgroundWorker(Context context, WorkerParameters workerParams)
            : base(context, workerParams)
        {
        }

        public override Result DoWork()
        {
            // BackgroundTask puts the title first and the body second.
            string[] data = InputData.GetStringArray(PublicConst.BACKGROUD_DATA);
            if (data != null && data.Length >= 2)
                new MyFirebaseMessagingService().CreateNotification(data[0], data[1]);
            return Result.InvokeSuccess();
        }
    }
}
