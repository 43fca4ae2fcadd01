/*
 * Hosts the Xamarin.Forms app on Android as a portrait, single-task activity that opens from the
 * launcher or from https links. OnCreate sets the layout resources, window feature and theme, runs
 * base creation, then InitPlatform prepares the popup, barcode, Essentials and Forms libraries,
 * registers a proximity listener and starts a layout listener, and only then loads App. Lifecycle
 * callbacks, activity results, touch-downs and proximity readings are all forwarded as typed
 * messages through Messenger. The sensor manager, sensor and listener fields are set in InitSensor
 * and read by UnSensor, which OnDestroy calls after it stops workers and services.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Work;
using Xamarin.Forms;
using Android.Hardware;
using AndroidX.Activity;
using Xamarin.Forms.Xml;
using AndroidX.AppCompat.App;
using Rg.Plugins.Popup;
using Xamarin.Forms.Platform.Android;
using Localization;

namespace landenex.Droid
{
    // The listed configuration changes are handled by the running activity instead of recreating
    // it, and SingleTask makes an existing instance receive later launches through OnNewIntent.
    [Activity(Label = "@string/app_name"
              , Theme = "@android:style/Theme.Translucent.NoTitleBar"
              , Icon = "@mipmap/ic_launcher"
              , RoundIcon = "@mipmap/ic_icon"
              , ScreenOrientation = ScreenOrientation.Portrait
              , ConfigurationChanges = ConfigChanges.ScreenSize
                                       | ConfigChanges.Orientation
                                       | ConfigChanges.UiMode
                                       | ConfigChanges.ScreenLayout
                                       | ConfigChanges.SmallestScreenSize
                                       | ConfigChanges.Keyboard
                                       | ConfigChanges.LayoutDirection
                                       | ConfigChanges.ScreenSize
                                       | ConfigChanges.KeyboardHidden
                                       | ConfigChanges.Navigation
                                       | ConfigChanges.FontScale
                                       | ConfigChanges.ColorMode
                                       | ConfigChanges.ScreenSize
                                       | ConfigChanges.Touchscreen
                                       , LaunchMode = LaunchMode.SingleTask
                                       , HardwareAccelerated = true
                                       , Exported = true)]
    // The launcher's intent carries no data, so it has a filter of its own: the link filter
    // below asks for an https URI.
    [IntentFilter(new[] { Intent.ActionMain }, Categories = new[] { Intent.CategoryLauncher })]
#pragma warning disable CS0618 // Type or member is obsolete
    [IntentFilter(new[] { Intent.ActionSend, Intent.ActionView }
                  , Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }
                  , DataScheme = "https"
                  , DataHost = "mobile.example"
                  , AutoVerify = true)]
#pragma warning restore CS0618 // Type or member is obsolete
    public class MainActivity : FormsAppCompatActivity
    {
        // Holds the WorkManager configuration built in InitWorkManager.
        Configuration _Configuration;
        // Guards InitWorkManager so its body runs once per activity instance; it is set before the
        // try, so a failed initialization is not retried.
        bool IsWorkManagerInitialized;


        // Set in InitSensor and released in UnSensor from OnDestroy.
        private SensorManager mSensorManager;
        private Sensor mProximity;

        // Kept in a field so UnSensor can unregister the same listener object that InitSensor
        // registered.
        ProximitySensorListener mSensorListener;

        // A static bool starts as false; it gates the body of KeepFitWindowsFrameLayout.
        static bool falseflag;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // FormsAppCompatActivity reads these two layout resources during base.OnCreate, so
            // they are assigned first.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            // Android only accepts RequestFeature before the window's content is set, so it comes
            // ahead of base.OnCreate.
            Window.RequestFeature(WindowFeatures.ActionBar);

            // Replaces the translucent manifest theme with MainTheme before base.OnCreate builds
            // the window.
            SetTheme(Resource.Style.MainTheme);
            base.OnCreate(savedInstanceState);

            // Runs after base creation and before LoadApplication, so Forms and the plugins are
            // ready when App is constructed.
            InitPlatform(savedInstanceState);

            LoadApplication(new App(CLIENT_TYPE.DIRECT, true));
        }

        // Intents from a relaunch or a link reach this instance here; the override only forwards
        // them to base and keeps nothing.
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
        }

        private void InitPlatform(Bundle savedInstanceState)
        {
            // Forces light mode whatever the system night setting is.
            AndroidX.AppCompat.App.AppCompatDelegate.DefaultNightMode = AppCompatDelegate.ModeNightNo;

            Popup.Init(this);
            ZXing.Net.Mobile.Forms.Android.Platform.Init();

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            InitSensor();

            // Started with this activity; no field keeps a reference to it after InitPlatform
            // returns.
            GlobalLayoutListener layoutListener = new GlobalLayoutListener(this);
            layoutListener.StartListening();
        }

        // Builds a new configuration on each read, with the package name as default process,
        // rather than returning _Configuration.
        public Configuration WorkManagerConfiguration
        {
            get
            {
                return new Configuration.Builder()
                        .SetDefaultProcessName(this.PackageName)
                        .Build();
            }
        }

        // Initializes WorkManager with a custom configuration and then cancels all enqueued work.
        // WorkManager.Initialize throws if WorkManager is already initialized, and the outer catch
        // turns that into a console message.
        private void InitWorkManager()
        {
            if (!IsWorkManagerInitialized)
            {
                IsWorkManagerInitialized = true;
                try
                {

                    Console.WriteLine("LAUNCH >>>>>>>>>>>>>>>>>>> WORK MANAGER");
                    //Worker 설정
                    _Configuration = new Configuration.Builder()
                        .SetDefaultProcessName(PackageName)
                        .Build();
                    //WorkManger 초기화
                    WorkManager.Initialize(this, _Configuration);

                    // Nested so a CancelAllWork failure is logged on its own and does not get
                    // reported as an initialization error.
                    try
                    {
                        var manager = WorkManager.GetInstance(this);
                        manager.CancelAllWork();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("CancelAllWork :" + ex.Message);
                    }

                }
                catch (Exception ex)
                {
                    Console.WriteLine("WORK MANAGER INITIALIZE ERR >>>>>>>>>>>>>>> " + ex.Message);
                }
            }
        }

        // Keeps the screen on while this window is visible; the bar color calls need API 21, hence
        // the version check.
        private void DoNotSleep()
        {
            Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                Window.SetStatusBarColor(Android.Graphics.Color.DarkGray);
                Window.SetNavigationBarColor(Android.Graphics.Color.DarkGray);
            }
        }

        // Essentials must see the result for its pending permission requests to complete; base
        // handling follows.
        public override void OnRequestPermissionsResult(int requestCode,
            string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode,
                permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        // Maps Ok to REQUEST_OK and every other result, such as Canceled, to REQUEST_NG. The
        // request code picks the message type, and a code outside the six cases sends nothing.
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            string result = (resultCode == Result.Ok) ? Keys.REQUEST_OK : Keys.REQUEST_NG;
            switch (requestCode)
            {
                case 7070:    //사진촬영하기
                    Messenger.SendMessage(MessageType.EVENT_HYBRID_CAMERA, Msg.Empty, Msg.Empty, result); // 20221101 camera result 처리
                    break;
                case 7073:
                    Messenger.SendMessage(MessageType.EVENT_HYBRID_CROP, Msg.Empty, Msg.Empty, result);
                    break;
                case 7071:    //동영상 촬영하기
                    Messenger.SendMessage(MessageType.EVENT_HYBRID_VIDEO, Msg.Empty, Msg.Empty, result); // 20221101 video result 처리
                    break;
                case 7072:    //사진 선택하기
                    Messenger.SendMessage(MessageType.EVENT_HYBRID_GALLERY, Msg.Empty, Msg.Empty, result); // 20221101 gallery 처리
                    break;
                case 7084:           //PDF 내보내기
                    Messenger.SendMessage(MessageType.EVENT_SAVE_TO_FILES, Msg.Empty, Msg.Empty, result); // 20221101 result 처리
                    break;
                case 7088:           //전자책 데이터 서버 동기화시키기
                    Messenger.SendMessage(MessageType.EVENT_HYBRID_BULK, Msg.Empty, Msg.Empty, result); // 20221101 result 처리
                    break;
            }
        }

        // The back press is ignored unless App.CanGoBack is true.
        public override void OnBackPressed()
        {
            if (App.CanGoBack)
                base.OnBackPressed();
        }

        #region 액티비티 LifeCycle
        // Every state ends in an empty break, so this handler has no effect as written.
        private void OnActivityStateChanged(object sender, Xamarin.Essentials.ActivityStateChangedEventArgs e)
        {
            switch (e.State)
            {
                case Xamarin.Essentials.ActivityState.Created:
                    break;
                case Xamarin.Essentials.ActivityState.Started:
                    break;
                case Xamarin.Essentials.ActivityState.Resumed:
                    break;
                case Xamarin.Essentials.ActivityState.Paused:
                    break;
                case Xamarin.Essentials.ActivityState.Stopped:
                    break;
                case Xamarin.Essentials.ActivityState.SaveInstanceState:
                    break;
                case Xamarin.Essentials.ActivityState.Destroyed:
                    break;
            }
        }
        protected override void OnStart()
        {
            base.OnStart();
        }

        protected override void OnRestart()
        {
            base.OnRestart();
        }

        protected override void OnResume()
        {
            // Each lifecycle message goes out before the base call and carries
            // StringTable.Text63() as its second argument.
            Messenger.SendMessage(MessageType.EVENT_APP_RESUME, StringTable.Text63(), Msg.Empty, Msg.Empty);

            base.OnResume();
        }

        protected override void OnPause()
        {
            Messenger.SendMessage(MessageType.EVENT_APP_PAUSE, StringTable.Text63(), Msg.Empty, Msg.Empty);

            base.OnPause();
        }

        protected override void OnStop()
        {
            Messenger.SendMessage(MessageType.EVENT_APP_STOP, StringTable.Text63(), Msg.Empty, Msg.Empty);
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            Messenger.SendMessage(MessageType.EVENT_APP_DESTROY, StringTable.Text63(), Msg.Empty, Msg.Empty);
            // A second message follows the destroy message, this one carrying Text64.
            Messenger.SendMessage(MessageType.EVENT_APP_KILL, StringTable.Text64(), Msg.Empty, Msg.Empty);

            // Workers and services are stopped before the sensor listener is released and base
            // teardown runs.
            App.Communicator.BackgroundTask.CancellAllWorker();

            App.StopAllServices();

            UnSensor();

            base.OnDestroy();
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);
        }

        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            // Only Down actions are reported, so each touch gesture sends one message with the
            // text "Down". The null check drops touches that arrive before App.Communicator
            // exists.
            if (App.Communicator != null && ev.Action == MotionEventActions.Down)
            {
                Messenger.SendMessage(MessageType.EVENT_TOUCH_EVENT, Msg.Empty, Msg.Empty, ev.Action.ToString());
            }
#pragma warning disable CS0618 // Type or member is obsolete
            return base.DispatchTouchEvent(ev);
#pragma warning restore CS0618 // Type or member is obsolete
        }


        #endregion

        #region 센서

        /// <summary>
        /// 센서 생성
        /// </summary>
        void InitSensor()
        {
            // Uses the application context, so the manager is not tied to this activity.
            mSensorManager = (SensorManager)global::Android.App.Application.Context.GetSystemService(Context.SensorService);
            // GetDefaultSensor returns null on devices without a proximity sensor.
            mProximity = mSensorManager.GetDefaultSensor(SensorType.Proximity);

            mSensorListener = new ProximitySensorListener();
            // Readings are delivered at the UI rate to OnSensorChanged on the listener.
            mSensorManager.RegisterListener(mSensorListener, mProximity, SensorDelay.Ui);
        }

        /// <summary>
        /// 센서 취소
        /// </summary>
        void UnSensor()
        {
            // Covers the case where InitSensor never ran. UnregisterListener with no sensor
            // removes this listener from every sensor.
            if (mSensorListener != null)
            {
                mSensorManager.UnregisterListener(mSensorListener);
            }
        }

        private class ProximitySensorListener : Java.Lang.Object, ISensorEventListener
        {
            public void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy)
            {
            }

            public void OnSensorChanged(SensorEvent e)
            {
                // For a proximity sensor, Values[0] is the distance in centimetres. The cast
                // truncates it, so 5.0 is sent as "5" and 0.5 as "0".
                int value = (int)e.Values[0];
                Messenger.SendMessage(MessageType.EVENT_SCREEN_ON_OFF, Msg.Empty, Msg.Empty, value.ToString());
            }
        }

        #endregion

        // Constructs a FitWindowsFrameLayout only when falseflag is true and drops any exception
        // the constructor throws.
        private static void KeepFitWindowsFrameLayout()
        {
            if (falseflag)
            {
                try
                {
                    var layout = new AndroidX.AppCompat.Widget.FitWindowsFrameLayout(global::Android.App.Application.Context);
                }
                catch
                {
                }
            }
        }

        // A back-press callback created enabled through base(true); its handler does nothing
        // whether or not App.CanGoBack is true.
        private class BackPressHandler : OnBackPressedCallback
        {
            private readonly Activity activity;
            private long backPressed = default;

            public BackPressHandler(Activity activity)
                : base(true)
            {
                this.activity = activity;
            }

            
            public override void HandleOnBackPressed()
            {
                if (App.CanGoBack)
                {
                }
            }
        }
    }
}
