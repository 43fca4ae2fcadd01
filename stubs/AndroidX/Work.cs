// Stand-in for AndroidX.Work (WorkManager): it keeps the work enqueued on the device under its
// unique names and runs one-time work on a background thread by creating the worker it was given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Java.Util.Concurrent;

namespace AndroidX.Work
{
    public enum NetworkType
    {
        NotRequired = 0,
        Connected = 1,
        Unmetered = 2,
    }

    public enum ExistingWorkPolicy
    {
        Replace = 0,
        Keep = 1,
        Append = 2,
    }

    public enum ExistingPeriodicWorkPolicy
    {
        Replace = 0,
        Keep = 1,
    }

    public enum OutOfQuotaPolicy
    {
        RunAsNonExpeditedWorkRequest = 0,
        DropWorkRequest = 1,
    }

    public sealed class Configuration : Java.Lang.Object
    {
        public string DefaultProcessName { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly Configuration c = new Configuration();

            public Builder SetDefaultProcessName(string processName) { c.DefaultProcessName = processName; return this; }
            public Configuration Build() => c;
        }
    }

    public sealed class Constraints : Java.Lang.Object
    {
        public bool RequiresBatteryNotLow { get; private set; }
        public bool RequiresDeviceIdle { get; private set; }
        public bool RequiresCharging { get; private set; }
        public bool RequiresStorageNotLow { get; private set; }
        public NetworkType RequiredNetworkType { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly Constraints c = new Constraints();

            public Builder SetRequiresBatteryNotLow(bool value) { c.RequiresBatteryNotLow = value; return this; }
            public Builder SetRequiresDeviceIdle(bool value) { c.RequiresDeviceIdle = value; return this; }
            public Builder SetRequiresCharging(bool value) { c.RequiresCharging = value; return this; }
            public Builder SetRequiredNetworkType(NetworkType value) { c.RequiredNetworkType = value; return this; }
            public Builder SetRequiresStorageNotLow(bool value) { c.RequiresStorageNotLow = value; return this; }
            public Constraints Build() => c;
        }
    }

    public sealed class Data : Java.Lang.Object
    {
        readonly Dictionary<string, object> values;

        Data(Dictionary<string, object> values) { this.values = values; }

        public static Data Empty { get; } = new Data(new Dictionary<string, object>());

        public string[] GetStringArray(string key) => values.TryGetValue(key, out var v) ? v as string[] : null;

        public sealed class Builder : Java.Lang.Object
        {
            readonly Dictionary<string, object> values = new Dictionary<string, object>();

            public Builder PutStringArray(string key, string[] value) { values[key] = (string[])value.Clone(); return this; }
            public Data Build() => new Data(new Dictionary<string, object>(values));
        }
    }

    public abstract class WorkRequest : Java.Lang.Object
    {
        public Guid Id { get; } = Guid.NewGuid();
        public Type WorkerClass { get; private set; }
        public ISet<string> Tags { get; } = new HashSet<string>();
        public Constraints Constraints { get; private set; }
        public Data InputData { get; private set; } = Data.Empty;
        public long InitialDelayMillis { get; private set; }
        public OutOfQuotaPolicy? Expedited { get; private set; }

        public abstract class Builder : Java.Lang.Object
        {
            internal readonly WorkRequest request;

            internal Builder(WorkRequest request, Type workerClass)
            {
                this.request = request;
                request.WorkerClass = workerClass;
            }

            public Builder SetInitialDelay(long duration, TimeUnit timeUnit) { request.InitialDelayMillis = timeUnit.ToMillis(duration); return this; }
            public Builder AddTag(string tag) { request.Tags.Add(tag); return this; }
            public Builder SetConstraints(Constraints constraints) { request.Constraints = constraints; return this; }
            public Builder SetInputData(Data inputData) { request.InputData = inputData; return this; }
            public Builder SetExpedited(OutOfQuotaPolicy policy) { request.Expedited = policy; return this; }
            public WorkRequest Build() => request;
        }
    }

    public sealed class OneTimeWorkRequest : WorkRequest
    {
        public new sealed class Builder : WorkRequest.Builder
        {
            public Builder(Type workerClass) : base(new OneTimeWorkRequest(), workerClass) { }
        }
    }

    public sealed class PeriodicWorkRequest : WorkRequest
    {
        public long RepeatIntervalMillis { get; private set; }
        public long FlexMillis { get; private set; }

        public new sealed class Builder : WorkRequest.Builder
        {
            public Builder(Type workerClass, long repeatInterval, TimeUnit repeatIntervalTimeUnit, long flexInterval, TimeUnit flexIntervalTimeUnit)
                : base(new PeriodicWorkRequest
                {
                    RepeatIntervalMillis = repeatIntervalTimeUnit.ToMillis(repeatInterval),
                    FlexMillis = flexIntervalTimeUnit.ToMillis(flexInterval),
                }, workerClass)
            {
            }
        }
    }

    public sealed class WorkerParameters : Java.Lang.Object
    {
        internal WorkerParameters(WorkRequest request)
        {
            Id = request.Id;
            InputData = request.InputData;
            Tags = request.Tags;
        }

        public Guid Id { get; }
        public Data InputData { get; }
        public ICollection<string> Tags { get; }
    }

    public abstract class ListenableWorker : Java.Lang.Object
    {
        readonly WorkerParameters parameters;

        protected ListenableWorker(Context appContext, WorkerParameters workerParams)
        {
            ApplicationContext = appContext;
            parameters = workerParams;
        }

        public Context ApplicationContext { get; }
        public Data InputData => parameters.InputData;

        public abstract class Result : Java.Lang.Object
        {
            sealed class Outcome : Result
            {
                public Outcome(string name) { Name = name; }
            }

            internal string Name { get; private set; }

            public static Result InvokeSuccess() => new Outcome("Success");
            public static Result InvokeFailure() => new Outcome("Failure");
            public static Result InvokeRetry() => new Outcome("Retry");

            public override string ToString() => Name;
        }
    }

    public abstract class Worker : ListenableWorker
    {
        protected Worker(Context context, WorkerParameters workerParams) : base(context, workerParams) { }

        public abstract Result DoWork();
    }

    /// <summary>A piece of work the device holds: its request, unique name, policy and state.</summary>
    public sealed class WorkInfo : Java.Lang.Object
    {
        public enum State
        {
            Enqueued,
            Running,
            Succeeded,
            Failed,
            Cancelled,
        }

        internal WorkInfo(string uniqueName, WorkRequest request, string policy)
        {
            UniqueName = uniqueName;
            Request = request;
            Policy = policy;
        }

        public string UniqueName { get; }
        public WorkRequest Request { get; }
        public string Policy { get; }
        public State WorkState { get; internal set; } = State.Enqueued;

        /// <summary>Ends when a one-time run has finished.</summary>
        public Task Run { get; internal set; } = Task.CompletedTask;
    }

    public sealed class WorkManager : Java.Lang.Object
    {
        readonly List<WorkInfo> work = new List<WorkInfo>();

        internal Configuration Configuration { get; private set; }

        public static void Initialize(Context context, Configuration configuration)
        {
            var manager = StandIn.Device.Current.WorkManager;
            if (manager.Configuration != null)
                throw new Java.Lang.IllegalStateException("WorkManager is already initialized.");
            manager.Configuration = configuration;
        }

        public static WorkManager GetInstance(Context context) => StandIn.Device.Current.WorkManager;

        internal WorkInfo[] Work
        {
            get { lock (work) return work.ToArray(); }
        }

        public void EnqueueUniquePeriodicWork(string uniqueWorkName, ExistingPeriodicWorkPolicy policy, PeriodicWorkRequest request)
        {
            // Periodic work is only recorded and never run, with no interval, delay or constraint
            // applied.
            Enqueue(uniqueWorkName, request, policy == ExistingPeriodicWorkPolicy.Replace, policy.ToString());
        }

        public void EnqueueUniqueWork(string uniqueWorkName, ExistingWorkPolicy policy, OneTimeWorkRequest request)
        {
            if (Enqueue(uniqueWorkName, request, policy == ExistingWorkPolicy.Replace, policy.ToString()) is WorkInfo info)
                info.Run = Task.Run(() => Execute(info));
        }

        WorkInfo Enqueue(string name, WorkRequest request, bool replace, string policy)
        {
            lock (work)
            {
                var existing = work.Where(w => w.UniqueName == name && w.WorkState < WorkInfo.State.Succeeded).ToList();
                // With Append, pending work of the same name causes the new request to be dropped,
                // as with Keep; WorkManager would chain it to run after the existing work.
                if (existing.Count > 0 && !replace)
                    return null;
                foreach (var w in existing)
                    w.WorkState = WorkInfo.State.Cancelled;
                work.RemoveAll(w => w.UniqueName == name);
                var info = new WorkInfo(name, request, policy);
                work.Add(info);
                return info;
            }
        }

        void Execute(WorkInfo info)
        {
            lock (work)
            {
                if (info.WorkState != WorkInfo.State.Enqueued)
                    return;
                info.WorkState = WorkInfo.State.Running;
            }
            ListenableWorker.Result result;
            try
            {
                var worker = (Worker)Activator.CreateInstance(info.Request.WorkerClass, Android.App.Application.Context, new WorkerParameters(info.Request));
                result = worker.DoWork();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("WorkManager: " + info.Request.WorkerClass.Name + " threw " + e);
                result = ListenableWorker.Result.InvokeFailure();
            }
            lock (work)
                if (info.WorkState == WorkInfo.State.Running)
                    info.WorkState = result?.Name == "Success" ? WorkInfo.State.Succeeded : WorkInfo.State.Failed;
        }

        public void CancelAllWork()
        {
            lock (work)
            {
                foreach (var w in work)
                    if (w.WorkState < WorkInfo.State.Succeeded)
                        w.WorkState = WorkInfo.State.Cancelled;
                // Cancelled work is dropped from the list at once, whereas WorkManager keeps
                // cancelled work queryable as Cancelled for a while.
                work.Clear();
            }
        }
    }
}
