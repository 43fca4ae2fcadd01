// StandIn.Device: the phone the app runs on, in place of Android. It launches an activity the
// way Android does, runs the main thread, delivers what the user and the system do, holds the
// device's state and shows what the app did.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Hardware;
using Android.Media;
using Android.Widget;
using Firebase.Messaging;
using Android.Views;
using AndroidX.Work;

namespace StandIn
{
    public sealed class Device
    {
        readonly BlockingCollection<Action> mainQueue = new BlockingCollection<Action>();
        readonly Thread mainThread;
        readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();
        Activity activity;
        bool resumed, stopped;

        /// <summary>The device the app runs on: the one made last.</summary>
        public static Device Current { get; private set; }

        public Device()
        {
            StorageFolder = Environment.GetEnvironmentVariable("LANDENEX_DEVICE_DIR");
            if (string.IsNullOrEmpty(StorageFolder))
                StorageFolder = Path.Combine(Path.GetTempPath(), "landenex-device-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(StorageFolder);

            string manifest = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            PackageName = File.Exists(manifest) ? (string)XDocument.Load(manifest).Root.Attribute("package") : "";
            Directory.CreateDirectory(FilesFolder);
            Directory.CreateDirectory(CacheFolder);
            // As on Xamarin.Android, Environment.SpecialFolder.Personal is the app's files folder
            // (.NET on Linux reads that folder from XDG_DOCUMENTS_DIR).
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", FilesFolder);

            Application = new Application(new DeviceContext(this));
            services[Context.SensorService] = new SensorManager(new[] { SensorType.Proximity });
            services[Context.NotificationService] = new NotificationManager();
            services[Context.AudioService] = new Android.Media.AudioManager();
            services[Context.WifiService] = new Android.Net.Wifi.WifiManager();
            services[Context.BluetoothService] = new Android.Bluetooth.BluetoothManager();
            Notifications.Posted += (id, n) => NotificationPosted?.Invoke(id, n);

            mainThread = new Thread(MainLoop) { IsBackground = true, Name = "main" };
            mainThread.Start();
            Current = this;
        }

        #region State

        public string StorageFolder { get; }
        public string PackageName { get; }
        /// <summary>The app's private files and cache folders, as Android keeps them.</summary>
        public string FilesFolder => Path.Combine(StorageFolder, "data", "data", PackageName, "files");
        public string CacheFolder => Path.Combine(StorageFolder, "data", "data", PackageName, "cache");
        public int DisplayWidth { get; set; } = 720;
        public int DisplayHeight { get; set; } = 1280;
        public int SdkInt { get; set; } = 33;
        public int AndroidVersion { get; set; } = 13;
        public double Density { get; set; } = 2;
        public Application Application { get; }
        public ISet<string> GrantedPermissions { get; } = new HashSet<string>();
        public ISet<string> SystemFeatures { get; } = new HashSet<string>();
        /// <summary>What the microphone hears: a WAV or raw PCM file, null for silence.</summary>
        public string MicrophoneInput { get; set; }
        public Activity Activity => activity;
        public bool HasPlayServices { get; set; } = true;
        internal WorkManager WorkManager { get; } = new WorkManager();

        /// <summary>The air the phones share: the Nearby Connections clients of every app on them.</summary>
        internal static List<Android.Gms.Nearby.Connection.IConnectionsClient> NearbyAir { get; } = new List<Android.Gms.Nearby.Connection.IConnectionsClient>();
        internal Firebase.Messaging.FirebaseMessaging Messaging { get; } = new Firebase.Messaging.FirebaseMessaging();
        internal List<SoundPool> SoundPools { get; } = new List<SoundPool>();

        internal bool IsStopped(Activity a) => a != activity || stopped || a.IsFinishing;

        #endregion

        #region What the app did

        public List<Intent> StartedActivities { get; } = new List<Intent>();
        public List<(string[] Permissions, int RequestCode)> RequestedPermissions { get; } = new List<(string[], int)>();
        public NotificationManager Notifications => (NotificationManager)services[Context.NotificationService];
        public event Action<int, Notification> NotificationPosted;
        public WorkInfo[] Work => WorkManager.Work;
        public List<(string Text, ToastLength Length)> Toasts { get; } = new List<(string, ToastLength)>();
        public List<string> Snackbars { get; } = new List<string>();

        /// <summary>The push token Firebase made for the app, null until it was asked for one.</summary>
        public string PushToken => Messaging.Token;
        public ICollection<string> PushTopics => Messaging.Topics;

        /// <summary>The sound files the app's sound pools loaded, in sample-id order.</summary>
        public string[] LoadedSounds => SoundPools.SelectMany(p => p.Samples).ToArray();
        public (string Sound, int Loop)[] PlayedSounds => SoundPools.SelectMany(p => p.Played).ToArray();
        public (string Sound, int Loop)[] PlayingSounds => SoundPools.SelectMany(p => p.Playing).ToArray();

        /// <summary>The touches that reached the activity's window.</summary>
        public IReadOnlyList<MotionEvent> WindowTouches => activity.Window.DecorView.Touches;

        public int SensorListeners(SensorType type) => ((SensorManager)services[Context.SensorService]).ListenerCount(type);

        public int GlobalLayoutListeners => activity.Window.DecorView.ViewTreeObserver.GlobalLayoutListeners.Count;

        internal void StartActivity(Intent intent)
        {
            lock (StartedActivities)
                StartedActivities.Add(intent);
        }

        #endregion

        #region Main thread

        public bool IsMainThread => Thread.CurrentThread == mainThread;

        /// <summary>Runs the action on the main thread after what is already queued.</summary>
        public void Post(Action action) => mainQueue.Add(action);

        void MainLoop()
        {
            foreach (var action in mainQueue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("main thread: " + e);
                }
            }
        }

        /// <summary>Runs the action on the main thread and waits for it; its exception reaches the caller.</summary>
        public void Run(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }
            var done = new TaskCompletionSource<bool>();
            Post(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            done.Task.GetAwaiter().GetResult();
        }

        #endregion

        #region What the user and the system do

        /// <summary>Starts the activity as Android does: a new instance, created, started and resumed.</summary>
        public T Launch<T>() where T : Activity, new()
        {
            var a = new T();
            Run(() =>
            {
                activity = a;
                a.PerformCreate(null);
                a.PerformStart();
                a.PerformResume();
                // The window is laid out to the display once the activity shows.
                a.Window.DecorView.Measure(View.MeasureSpec.MakeMeasureSpec(DisplayWidth, MeasureSpecMode.Exactly),
                                           View.MeasureSpec.MakeMeasureSpec(DisplayHeight, MeasureSpecMode.Exactly));
            });
            resumed = true;
            stopped = false;
            return a;
        }

        public void Pause()
        {
            if (!resumed)
                return;
            Run(activity.PerformPause);
            resumed = false;
        }

        public void Resume()
        {
            if (resumed)
                return;
            Run(() =>
            {
                if (stopped)
                {
                    activity.PerformRestart();
                    activity.PerformStart();
                }
                activity.PerformResume();
            });
            resumed = true;
            stopped = false;
        }

        public void Stop()
        {
            Pause();
            if (stopped)
                return;
            Run(activity.PerformStop);
            stopped = true;
        }

        public void Destroy()
        {
            Stop();
            Run(activity.PerformDestroy);
        }

        /// <summary>The back button; an activity that finishes is paused, stopped and destroyed.</summary>
        public void Back()
        {
            Run(activity.OnBackPressed);
            if (activity.IsFinishing)
                Destroy();
        }

        public bool Touch(MotionEventActions action, float x, float y)
        {
            bool handled = false;
            Run(() => handled = activity.DispatchTouchEvent(MotionEvent.Obtain(0, 0, action, x, y, MetaKeyStates.None)));
            return handled;
        }

        /// <summary>A reading of the proximity sensor, in centimetres.</summary>
        public void Proximity(float centimetres)
            => Run(() => ((SensorManager)services[Context.SensorService]).Deliver(SensorType.Proximity, centimetres));

        /// <summary>A push with a notification payload, handed to the app's messaging service.</summary>
        public void PushNotification(string title, string body)
            => MessagingService("com.google.firebase.MESSAGING_EVENT").OnMessageReceived(new RemoteMessage(new RemoteMessage.Notification(title, body), new Dictionary<string, string>()));

        /// <summary>A data-only push, handed to the app's messaging service.</summary>
        public void PushData(IDictionary<string, string> data)
            => MessagingService("com.google.firebase.MESSAGING_EVENT").OnMessageReceived(new RemoteMessage(null, data));

        /// <summary>A new push token, handed as Firebase does to the app's messaging service.</summary>
        public void NewToken(string token) => MessagingService("com.google.firebase.MESSAGING_EVENT").OnNewToken(token);

        /// <summary>A new instance of the app's service whose intent filter names the action.</summary>
        FirebaseMessagingService MessagingService(string action)
        {
            foreach (var type in activity.GetType().Assembly.GetTypes())
                if (type.GetCustomAttribute<ServiceAttribute>() != null
                    && type.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)))
                    return (FirebaseMessagingService)Activator.CreateInstance(type);
            throw new InvalidOperationException("The app declares no service for " + action);
        }

        /// <summary>The result of an activity the app started for a result.</summary>
        public void ActivityResult(int requestCode, Result resultCode, Intent data = null)
            => Run(() => activity.PerformActivityResult(requestCode, resultCode, data));

        #endregion

        /// <summary>The context every component of the app is attached to in the end.</summary>
        sealed class DeviceContext : Context
        {
            readonly Device device;
            readonly AssetManager assets = new AssetManager();
            readonly Resources resources = new Resources();

            public DeviceContext(Device device) { this.device = device; }

            public override Context ApplicationContext => device.Application;
            public override string PackageName => device.PackageName;
            public override AssetManager Assets => assets;
            public override Resources Resources => resources;

            public override Java.Lang.Object GetSystemService(string name)
                => name != null && device.services.TryGetValue(name, out var s) ? s : null;

            public override void StartActivity(Intent intent) => device.StartActivity(intent);

            public override Permission CheckSelfPermission(string permission)
            {
                lock (device.GrantedPermissions)
                    return device.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
            }
        }
    }
}
