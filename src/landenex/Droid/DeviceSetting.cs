/*
 * Android side of a device-settings service. It checks and requests runtime permissions, opens
 * system settings screens, reports hardware features and device type, changes window brightness
 * and system bars, and holds wake, Wi-Fi and multicast locks. The constructor captures the
 * application context and the current activity and fetches the Wi-Fi and Bluetooth managers, and
 * every later call works through these. Permission requests go through activity.RequestPermissions
 * and settings screens through StartActivityForResult, each with its own request code, so the
 * user's answer reaches the activity later and a bool returned right after a request reflects the
 * state at call time. Version gates use two scales, DeviceInfo.Version.Major (the Android release
 * number) and Build.VERSION.SdkInt (the API level). Paired calls share fields
 * (LockPower/UnLockPower, LockWifi/UnLockWifi, DimScreen/UnDimScreen), Dispose restores a dimmed
 * screen, and most failures are swallowed and turned into a fallback value.
 */
using System;
using System.Linq;
using static EvleNia.Xing;
using Localization;
using Android;
using Android.App;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Hardware.Camera2;
using Android.Locations;
using Android.Net.Wifi;
using Android.OS;
using Android.OS.Storage;
using Xamarin.Forms;
using Xamarin.Forms.Xml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using static Android.Locations.LocationManager;
using Fragment = AndroidX.Fragment.App.Fragment;
using AndroidX.Core.App;
using Xamarin.Essentials;
using AndroidX.Core.View;
using AndroidX.Core.Location;
using Android.Views;
using Android.Provider;
using Android.Net;
using Android.Runtime;
using Android.Util;
using ActivityFlags = Android.Content.ActivityFlags;
using Application = Android.App.Application;
using Log = Android.Util.Log;
using WifiMode = Android.Net.WifiMode;
using Android.Webkit;
using static Android.App.ActivityManager;
using AndroidX.Core.Content;

[assembly: Dependency(typeof(landenex.Droid.DeviceSetting))]
namespace landenex.Droid
{
    /// <summary>
    /// The assembly-level Dependency attribute registers this class with the Xamarin.Forms
    /// DependencyService, so shared code asking for IDeviceSetting receives an instance of it. The
    /// instance keeps the activity it saw at construction for all UI work.
    /// </summary>
    public class DeviceSetting : IDeviceSetting, IDisposable
    {
        /// <summary>
        /// Explicit component intents, built once when the class loads. ShowAdvanceSetting and
        /// HasAdvanceSetting try them in array order and stop at the first one the package manager
        /// can resolve, so the position of an entry sets its priority.
        /// </summary>
        private static Intent[] POWERMANAGER_INTENTS =
        {
            new Intent().SetComponent  ( new ComponentName    (StringTable.Text115(), StringTable.Text116())),
            new Intent().SetComponent  ( new ComponentName    (StringTable.Text117(), StringTable.Text118())),
            new Intent().SetComponent  ( new ComponentName    (StringTable.Text119(), StringTable.Text120())),
            new Intent().SetComponent  ( new ComponentName    (StringTable.Text119(), StringTable.Text121())),
            new Intent().SetComponent  ( new ComponentName    (StringTable.Text119(), StringTable.Text122())),
            new Intent().SetComponent  ( new ComponentName    (StringTable.Text123(), StringTable.Text124())),
            new Intent().SetComponent  ( new ComponentName    (StringTable.Text123(), StringTable.Text125())),
            new Intent().SetComponent  ( new ComponentName    (StringTable.Text126(), StringTable.Text127())),
            new Intent().SetComponent  ( new ComponentName    (StringTable.Text128(), StringTable.Text129())),
            new Intent().SetComponent  ( new ComponentName    (StringTable.Text128(), StringTable.Text130())),
            new Intent().SetComponent  ( new ComponentName    (StringTable.Text131(), StringTable.Text132())),
            new Intent().SetComponent  ( new ComponentName    (StringTable.Text128(), StringTable.Text130())),
            new Intent().SetComponent  ( new ComponentName    (StringTable.Text128(), StringTable.Text129())),
            new Intent().SetComponent  ( new ComponentName    (StringTable.Text133(), StringTable.Text134())),
            new Intent().SetComponent  ( new ComponentName    (StringTable.Text135(), StringTable.Text136())),
            new Intent().SetComponent  ( new ComponentName    (StringTable.Text137(), StringTable.Text138())),
            new Intent().SetComponent  ( new ComponentName    (StringTable.Text139(), StringTable.Text140())),
        };

        /// <summary>
        /// The application context serves system-service lookups and permission checks; the
        /// activity field serves anything that shows UI, requests permissions or expects an
        /// activity result.
        /// </summary>
        Android.Content.Context context;
        Android.App.Activity activity;
        /// <summary>
        /// Platform must already be initialized with a current activity. Initialize_WifiManager and
        /// Initialize_BluetoothManager dereference the managers they fetch, so a missing service
        /// throws from the constructor.
        /// </summary>
        public DeviceSetting()
        {
            context = Platform.AppContext;
            activity = Platform.CurrentActivity;
            // Also records in _WifiWasStarted whether Wi-Fi was on when this object was created.
            Initialize_WifiManager(context);
            Initialize_BluetoothManager(context);
        }

        bool _disposed;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Does its work only on the managed path (disposing true), and the _disposed flag makes
        /// any second call return at once. Errors from UnDimScreen, such as a window that is
        /// already gone, are ignored so that disposal itself never throws.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                _disposed = true;
                try
                {
                    // Puts back the brightness saved by DimScreen, so disposing this object does
                    // not leave the window at zero brightness. UnDimScreen does nothing if the
                    // screen was not dimmed.
                    UnDimScreen();
                }
                catch (Exception ex)
                {
                }
            }
        }
        #region APP SETTINGS

        /// <summary>
        /// Asks for the permission named by Text67 with request code 0. The same permission is the
        /// second of the pair checked by IsReadAndWriteExternalStorageGranted. Any failure, for
        /// example no current activity, is ignored.
        /// </summary>
        public void RequesApplicationPermission()
        {
            try
            {
                this.activity.RequestPermissions(new String[] { StringTable.Text67() }, 0);
            }
            catch (Exception ex)
            {
            }
        }
        public void ShowApplicationSettings()
        {
            try
            {
                string packageName = context.PackageName;
                // The data URI is the Text78 prefix followed by this app's package name, so the
                // screen opens for this app. The same prefix builds the URI for the
                // battery-optimization request. Request code 7072 marks the result.
                var intent = new Intent(StringTable.Text77(), Android.Net.Uri.Parse(StringTable.Text78() + packageName));
                activity.StartActivityForResult(intent, 7072);
            }
            catch
            {
            }
        }
        public void ShowAdvanceSetting()
        {
            try
            {
                // On release 13 (API 33) and later the query takes a
                // PackageManager.ResolveInfoFlags value; earlier releases use the int-flags
                // overload. Both ask for MatchDefaultOnly, so only activities that accept the
                // default category count.
                if (DeviceInfo.Version.Major >= 13) //API 33+
                {
                    for (int i = 0; i < POWERMANAGER_INTENTS.Length; i++)
                    {
                        var intent = POWERMANAGER_INTENTS[i];
                        var list = context.PackageManager.QueryIntentActivities(intent, PackageManager.ResolveInfoFlags.Of((long)PackageInfoFlags.MatchDefaultOnly));
                        // The first intent that resolves to at least one activity is launched with
                        // request code 7085, and the loop stops there. If none resolves, nothing
                        // is shown and the method returns quietly.
                        if (list != null && list.Count > 0)
                        {
                            activity.StartActivityForResult(intent, 7085);
                            break;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < POWERMANAGER_INTENTS.Length; i++)
                    {
                        var intent = POWERMANAGER_INTENTS[i];
                        var list = context.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
                        if (list != null && list.Count > 0)
                        {
                            activity.StartActivityForResult(intent, 7085);
                            break;
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs the same ordered search as ShowAdvanceSetting but only reports whether any intent
        /// resolves, so true means ShowAdvanceSetting has a screen to open. Any exception during
        /// the queries yields false.
        /// </summary>
        public bool HasAdvanceSetting
        {
            get
            {
                try
                {
                    if (DeviceInfo.Version.Major >= 13) //API 33+
                    {
                        for (int i = 0; i < POWERMANAGER_INTENTS.Length; i++)
                        {
                            var intent = POWERMANAGER_INTENTS[i];
                            var list = context.PackageManager.QueryIntentActivities(intent, PackageManager.ResolveInfoFlags.Of((long)PackageInfoFlags.MatchDefaultOnly));
                            if (list != null && list.Count > 0)
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < POWERMANAGER_INTENTS.Length; i++)
                        {
                            var intent = POWERMANAGER_INTENTS[i];
                            var list = context.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
                            if (list != null && list.Count > 0)
                            {
                                return true;
                            }
                        }
                    }
                }
                catch { }
                return false;
            }
        }
        #endregion APP SETTINGS

        #region NOTIFICATION
        /// <summary>
        /// Sends two broadcasts whose actions come from Text79 and Text80, in that order. Every
        /// receiver registered for those actions gets them; nothing is returned and nothing is
        /// caught here.
        /// </summary>
        public void PushNotificationHeartBeat()
        {
            context.SendBroadcast(new Intent(StringTable.Text79()));
            context.SendBroadcast(new Intent(StringTable.Text80()));
        }

        public bool IsPostNotificationPermissionRequired
        {
            get
            {
                // The notification permission has to be requested at runtime only on release 13
                // and later.
                return DeviceInfo.Version.Major >= 13;
            }
        }

        public bool IsPostNotificationPermissionGranted
        {
            get
            {
                // On earlier releases this is true without asking the system, since the permission
                // does not need to be requested there.
                return !IsPostNotificationPermissionRequired || (context.CheckSelfPermission(StringTable.Text81()) == Android.Content.PM.Permission.Granted);
            }
        }
        public bool RequestNotificationPermission()
        {
            if (IsPostNotificationPermissionGranted)
            {
                return true;
            }
            // The user answers later, so this returns the state from before the request.
            activity.RequestPermissions(new String[] { StringTable.Text81() }, 7092);
            return IsPostNotificationPermissionGranted;
        }



        #endregion NOTIFICATION

        #region Read and Write External Storage

        /// <summary>
        /// Only reports the release gate. IsReadAndWriteMediaPermissionGranted below checks the
        /// Text82 permission on every release, whatever this property says.
        /// </summary>
        public bool IsReadAndWriteMediaPermissionRequired
        {
            get
            {
                return DeviceInfo.Version.Major >= 13;
            }
        }

        public bool IsReadAndWriteMediaPermissionGranted
        {
            get
            {
                return context.CheckSelfPermission(StringTable.Text82()) == Android.Content.PM.Permission.Granted;
            }
        }
        /// <summary>
        /// Returns true at once when the permission is already held. Otherwise it requests it with
        /// code 7093 and returns the state at call time, because the user answers later. Any
        /// exception yields false.
        /// </summary>
        public bool RequestReadAndWriteMediaPermission()
        {
            try
            {
                if (IsReadAndWriteMediaPermissionGranted)
                {
                    return true;
                }
                activity.RequestPermissions(new String[] {StringTable.Text82() }, 7093);
                return IsReadAndWriteMediaPermissionGranted;
            }
            catch (Exception ex)
            {
            }
            return false;
        }
        public bool IsReadAndWriteExternalStorageGranted
        {
            get
            {
                // Both permissions must be granted. The bitwise & evaluates both checks even when
                // the first one is already false.
                bool a = context.CheckSelfPermission(StringTable.Text68()) == Android.Content.PM.Permission.Granted;
                bool b = context.CheckSelfPermission(StringTable.Text67()) == Android.Content.PM.Permission.Granted;
                return a & b;
            }
        }
        public bool RequestReadAndWriteExternalStoragePermission()
        {
            try
            {
                if (IsReadAndWriteExternalStorageGranted)
                {
                    return true;
                }
                // Both permissions are asked for in one request with code 7091. The returned value
                // is the state before the user answers, and any exception yields false.
                activity.RequestPermissions(new String[] {StringTable.Text68(), StringTable.Text67() }, 7091);
                return IsReadAndWriteExternalStorageGranted;
            } catch (Exception ex)
            {
            }
            return false;
        }

        #endregion Read and Write External Storage

        #region CAMERA
        public bool IsCameraAvailable
        {
            get
            {
                try
                {
                    // True as soon as the camera service lists at least one camera id. Any
                    // failure, such as the service being unavailable, yields false rather than an
                    // exception.
                    var cameraManager = (CameraManager)context.GetSystemService(StringTable.Text83());
                    var cameraIds = cameraManager.GetCameraIdList();
                    return cameraIds != null && cameraIds.Count() > 0;
                }
                catch
                {
                    return false;
                }
            }
        }
        #endregion CAMERA

        #region LOCATION
        public bool IsLocationGranted
        {
            get
            {
                // Above the Lollipop API level the permissions are checked at runtime; at or below
                // it they are taken as granted.
                if (Build.VERSION.SdkInt > BuildVersionCodes.Lollipop) //Android 5.1 Lollipop
                {
                    bool fineGranted = context.CheckSelfPermission(StringTable.Text84()) == Android.Content.PM.Permission.Granted;
                    bool coarseGranted = context.CheckSelfPermission(StringTable.Text85()) == Android.Content.PM.Permission.Granted;
                    // Either permission is enough, so a user who grants only approximate location
                    // still counts as granted.
                    return fineGranted | coarseGranted;
                }
                return true;
            }
        }
        public bool RequestLocationPermission()
        {
            try
            {
                if (IsLocationGranted)
                {
                    return true;
                }
                // Fine and coarse are requested together with code 7087, and a coarse-only grant
                // satisfies IsLocationGranted. Like the other requests, the result returned is the
                // state before the user answers.
                activity.RequestPermissions(new String[] {StringTable.Text84(), StringTable.Text85() }, 7087);
                return IsLocationGranted;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        bool IsCoarseLocationGranted
        {
            get
            {
                return Build.VERSION.SdkInt <= BuildVersionCodes.Lollipop || context.CheckSelfPermission(StringTable.Text85()) == Android.Content.PM.Permission.Granted;
            }
        }
        /// <summary>
        /// Asks only for the coarse permission, with code 7089. It returns true at or below the
        /// Lollipop API level and false if anything throws.
        /// </summary>
        bool RequestPermissionCoarseLocation()
        {
            try
            {
                if (Build.VERSION.SdkInt > BuildVersionCodes.Lollipop)
                {
                    if (IsCoarseLocationGranted)
                    {
                        return true;
                    }
                    activity.RequestPermissions(new String[] { StringTable.Text85() }, 7089);
                    return IsCoarseLocationGranted;
                }
                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        bool IsFineLocationGranted
        {
            get
            {
                return Build.VERSION.SdkInt <= BuildVersionCodes.Lollipop || context.CheckSelfPermission(StringTable.Text84()) == Android.Content.PM.Permission.Granted;
            }
        }

        bool RequestPermissionFineLocation()
        {
            try
            {
                if (Build.VERSION.SdkInt > BuildVersionCodes.Lollipop)
                {
                    if (IsFineLocationGranted)
                    {
                        // Only when fine location is already held does this send an UpdateLocation
                        // message before returning true. Right after a fresh request no message is
                        // sent.
                        Messenger.SendMessage(MessageType.UpdateLocation, StringTable.Text38(), StringTable.Text38(), StringTable.Text62());
                        return true;
                    }
                    // Asks for both fine and coarse with code 7088, but the value returned depends
                    // only on the fine permission.
                    activity.RequestPermissions(new String[] {StringTable.Text84(), StringTable.Text85() }, 7088);
                    return IsFineLocationGranted;
                }
                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        public bool IsLocationServiceEnable
        {
            get
            {
                // Reports the system-wide location switch. LocationManagerCompat answers
                // consistently across API levels, so no version branch is needed here.
                var locationManager = (LocationManager)Application.Context.GetSystemService(StringTable.Text86());
                return LocationManagerCompat.IsLocationEnabled(locationManager);
            }
        }

        public void ShowLocationServiceSettings()
        {
            // If the location settings screen cannot be started, for example because no activity
            // handles the intent, the app's own settings page is shown instead.
            bool ok = true;
            try
            {

                var intent = new Intent(StringTable.Text87());
                activity.StartActivityForResult(intent, 7084);
            }
            catch
            {
                ok = false;
            }
            if (!ok)
            {
                ShowApplicationSettings();
            }
        }
        /// <summary>
        /// Starts from the application context, which is not an activity, so NewTask is needed. No
        /// result comes back to the activity this way.
        /// </summary>
        void ShowLocationServiceSettings_OLD()
        {
            var intent = new Intent(StringTable.Text87());
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }
        public bool IsGpsAvailable
        {
            get
            {
                bool bResult = false;
                var locationManager = (LocationManager)Android.App.Application.Context.GetSystemService(StringTable.Text86());
                // Reports whether the provider named by Text88 is enabled in the location
                // settings, not whether the hardware exists.
                if (!locationManager.IsProviderEnabled(StringTable.Text88()))
                {
                    bResult = false;  //Gps Sensor not availbie
                }
                else
                {
                    bResult = true;  //Gps Sensor is availbie
                }
                return bResult;
            }
        }
        #endregion LOCATION

        #region INSTRUMENT AVAILABILITY
        /// <summary>
        /// Keeps the manager and its adapter. The adapter is null on a device without Bluetooth,
        /// and every member that reads _BluetoothAdapter checks for null first.
        /// </summary>
        private void Initialize_BluetoothManager(Android.Content.Context contx)
        {
            _BluetoothManager = (BluetoothManager)contx.GetSystemService(StringTable.Text89());
            _BluetoothAdapter = _BluetoothManager.Adapter;
        }
        #endregion INSTRUMENT AVAILABILITY

        #region BLUETOOTH
        public bool HasBluetooth
        {
            get
            {
                try
                {
                    // A package-manager feature query. A lookup failure is reported as false
                    // rather than thrown.
                    return (context.PackageManager.HasSystemFeature(StringTable.Text90()));
                }
                catch
                {
                    return false;
                }
            }
        }
        public bool HasBluetoothLE
        {
            get
            {
                try
                {
                    // The same feature query as HasBluetooth but for the Text91 feature, with the
                    // same false-on-failure rule.
                    return (context.PackageManager.HasSystemFeature(StringTable.Text91()));
                }
                catch
                {
                    return false;
                }
            }
        }

        BluetoothManager _BluetoothManager;
        BluetoothAdapter _BluetoothAdapter;
        public bool CanEnableBluetooth
        {
            get
            {
                // Only releases below 13 are reported as able to switch Bluetooth on directly.
                return DeviceInfo.Version.Major < 13;
            }
        }
        public bool IsBluetoothAdapterEnabled
        {
            get
            {
                // False both when the device has no adapter and when the adapter is switched off.
                return (null != _BluetoothAdapter && _BluetoothAdapter.IsEnabled);
            }
        }
        public void EnableBluetoothAdapter()
        {
            // Does not switch the adapter itself but opens the Bluetooth screen for the user.
            // Nothing happens when there is no adapter or it is already on.
            if (null != _BluetoothAdapter && !_BluetoothAdapter.IsEnabled)
            {
                ShowBluetoothSetting();
            }
        }

        public void DisableBluetoothAdapter()
        {
            // Like EnableBluetoothAdapter, the user turns Bluetooth off on the settings screen.
            // Nothing happens when there is no adapter or it is already off.
            if (null != _BluetoothAdapter && _BluetoothAdapter.IsEnabled)
            {
                ShowBluetoothSetting();
            }
        }

        public void ShowBluetoothSetting()
        {
            // Started with request code 7076. It needs a live activity and catches nothing, so a
            // failure to start reaches the caller.
            Intent enableBtIntent = new Intent(StringTable.Text92());
            activity.StartActivityForResult(enableBtIntent, 7076);
        }

        bool IsBluetoothPrivilegedGranted
        {
            get
            {
                // At or below the Lollipop API level this is treated as granted; above it the
                // Text93 permission is checked.
                return Build.VERSION.SdkInt <= BuildVersionCodes.Lollipop || context.CheckSelfPermission(StringTable.Text93()) == Android.Content.PM.Permission.Granted;
            }
        }

        bool RequestBluetoothPrivilegedPermissin()
        {
            if (Build.VERSION.SdkInt > BuildVersionCodes.Lollipop)
            {
                if (IsBluetoothPrivilegedGranted)
                {
                    return true;
                }
                // Requested with code 7075. Unlike most request methods here, exceptions are not
                // caught.
                activity.RequestPermissions(new String[] { StringTable.Text93() }, 7075);
                return IsBluetoothPrivilegedGranted;
            }
            return true;
        }

        public bool IsBluetoothPermissionRequired
        {
            get
            {
                // The three Bluetooth runtime permissions are checked and requested only on
                // release 13 and later.
                return DeviceInfo.Version.Major >= 13;
            }
        }

        public bool IsBluetoothPermissionGranted
        {
            get
            {
                if (IsBluetoothPermissionRequired)
                {
                    bool scanGranted = context.CheckSelfPermission(StringTable.Text94()) == Android.Content.PM.Permission.Granted;
                    bool connectGranted = context.CheckSelfPermission(StringTable.Text95()) == Android.Content.PM.Permission.Granted;
                    bool advertiseGranted = context.CheckSelfPermission(StringTable.Text96()) == Android.Content.PM.Permission.Granted;
                    // All three permissions must be held. The bitwise & evaluates every check.
                    return advertiseGranted & connectGranted & scanGranted;
                }
                return true;
            }
        }

        /// <summary>
        /// Returns Granted when no request is needed or all three are already held. After a fresh
        /// request with code 7077 the check usually still fails until the user answers, so Denied
        /// comes back, and any exception also yields Denied.
        /// </summary>
        public PermissionStatus RequestBluetoothPermission() //IDeviceSetting
        {
            try
            {
                if (IsBluetoothPermissionRequired)
                {
                    if (IsBluetoothPermissionGranted)
                    {
                        return PermissionStatus.Granted;
                    }
                    activity.RequestPermissions(new String[] {StringTable.Text96(),StringTable.Text95(),
 StringTable.Text94()},
 7077);
                    if (IsBluetoothPermissionGranted)
                    {
                        return PermissionStatus.Granted;
                    }
                }
                else
                {
                    return PermissionStatus.Granted;
                }
            }
            catch (Exception ex)
            {
            }
            return PermissionStatus.Denied;
        }

        bool IsBluetoothAdminGranted
        {
            get
            {
                bool bResult = false;
                // Below release 12 this is treated as granted; from 12 on the Text97 permission is
                // checked.
                if (DeviceInfo.Version.Major < 12)
                {
                    bResult = true;
                }
                else
                {
                    bResult = context.CheckSelfPermission(StringTable.Text97()) == Android.Content.PM.Permission.Granted;
                }
                return bResult;
            }
        }
        bool RequestBluetoothAdminPermission()
        {
            if (DeviceInfo.Version.Major >= 12)
            {
                if (IsBluetoothAdminGranted)
                {
                    return true;
                }
                // Requested with code 7078 from release 12 onward; earlier releases return true
                // without asking.
                activity.RequestPermissions(new String[] { StringTable.Text97() }, 7078);
                return IsBluetoothAdminGranted;
            }
            return true;
        }
        bool IsBluetoothScanPermissionGranted
        {
            get
            {
                // Covers only the scan permission, and holds trivially when
                // IsBluetoothPermissionRequired is false.
                return !IsBluetoothPermissionRequired || context.CheckSelfPermission(StringTable.Text94()) == Android.Content.PM.Permission.Granted ;
            }
        }

        bool RequestBluetoothScanPermission()
        {
            try
            {
                if (IsBluetoothPermissionRequired)
                {
                    if (IsBluetoothScanPermissionGranted)
                    {
                        return true;
                    }
                    // Scan alone is requested with code 7080, separate from the combined request
                    // made by RequestBluetoothPermission.
                    activity.RequestPermissions(new String[] { StringTable.Text94() }, 7080);
                    return IsBluetoothScanPermissionGranted;
                }
                return true;
            }
            catch (Exception ex)
            {

            }

            return false;
        }
        bool IsBluetoothAdvertisePermissionGranted
        {
            get
            {
                return !IsBluetoothPermissionRequired || context.CheckSelfPermission(StringTable.Text96()) == Android.Content.PM.Permission.Granted;
            }
        }

        bool RequestBluetoothAdvertisePermission()
        {
            try
            {
                if (IsBluetoothPermissionRequired)
                {
                    if (IsBluetoothAdvertisePermissionGranted)
                    {
                        return true;
                    }
                    // Advertise alone is requested with code 7079, and any exception yields false.
                    activity.RequestPermissions(new String[] { StringTable.Text96() }, 7079);
                    return IsBluetoothAdvertisePermissionGranted;
                }
                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }
        bool RequestBluetoothConnectPermission()
        {
            try
            {
                if (IsBluetoothPermissionRequired)
                {
                    if (IsBluetoothConnectPermissionGranted)
                    {
                        return true;
                    }
                    // Connect alone is requested with code 7081. The check it uses is defined just
                    // below and follows the same release gate.
                    activity.RequestPermissions(new String[] {   StringTable.Text95()}, 7081);
                    return IsBluetoothConnectPermissionGranted;
                }
                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        bool IsBluetoothConnectPermissionGranted
        {
            get
            {
                return !IsBluetoothPermissionRequired || context.CheckSelfPermission(StringTable.Text95()) == Android.Content.PM.Permission.Granted;
            }
        }
        #endregion BLUETOOTH

        #region WIFI
        /// <summary>
        /// Fetched in the constructor and used for state and toggling. The wifiManager property
        /// further down is fetched on its own, lazily, for the locks.
        /// </summary>
        WifiManager _WifiManager;
        bool _WifiWasStarted { get; set; }
        void Initialize_WifiManager(Android.Content.Context contx)
        {
            _WifiManager = (WifiManager)contx.GetSystemService(StringTable.Text39());
            _WifiWasStarted = _WifiManager.IsWifiEnabled;
        }

        public bool CanEnableWifi
        {
            get
            {
                // Apps can switch Wi-Fi directly only below Android 10; from 10 on SetWifiEnabled
                // has no effect for ordinary apps.
                return DeviceInfo.Version.Major < 10;
            }
        }
        public bool IsWifiEnabled
        {
            get
            {
                return _WifiManager.IsWifiEnabled;
            }
        }
        public void EnableWifi()
        {
            // Does nothing when Wi-Fi is already on. On release 10 and later it opens a settings
            // screen and leaves the choice to the user.
            if (!_WifiManager.IsWifiEnabled)
            {
                if (CanEnableWifi)
                {
                    _WifiManager.SetWifiEnabled(true);
                }
                else
                {
                    ShowWifiSetting();
                }
            }
        }
        public void DisableWifi()
        {
            // Mirrors EnableWifi: it switches Wi-Fi off directly below release 10 and shows the
            // settings screen otherwise.
            if (_WifiManager.IsWifiEnabled)
            {
                if (CanEnableWifi)
                {
                    _WifiManager.SetWifiEnabled(false);
                }
                else
                {
                    ShowWifiSetting();
                }
            }
        }

        public void ShowWifiSetting()
        {
            // The intent action is Text98 on release 10 and later and Text99 before. Both screens
            // report back with request code 7086.
            if (DeviceInfo.Version.Major >= 10)
            {

                Intent panelIntent = new Intent(StringTable.Text98());
                activity.StartActivityForResult(panelIntent, 7086);
            }
            else
            {
                Intent panelIntent = new Intent(StringTable.Text99());
                activity.StartActivityForResult(panelIntent, 7086);
            }
        }
        #endregion WIFI

        #region  NEARBY WIFI DEVICES

        public bool IsNearbyWifiDevicesPermissionRequired
        {
            get
            {
                // For whole release numbers this equals the release-13 gate used elsewhere.
                return DeviceInfo.Version.Major > 12;
            }
        }

        public bool IsNearbyWifiDevicesPermissionGranted
        {
            get
            {
                return !IsNearbyWifiDevicesPermissionRequired || context.CheckSelfPermission(StringTable.Text100()) == Android.Content.PM.Permission.Granted;
            }
        }


        public bool RequestNearbyWifiDevicesPermission()
        {
            try
            {
                if (IsNearbyWifiDevicesPermissionRequired)
                {
                    if (IsNearbyWifiDevicesPermissionGranted)
                    {
                        return true;
                    }
                    // Requested with code 7090 only when required. The return value is the state
                    // at call time, and any exception yields false.
                    activity.RequestPermissions(new String[] { StringTable.Text100() }, 7090);
                    return IsNearbyWifiDevicesPermissionGranted;
                }
                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }
        #endregion  NEARBY WIFI DEVICES

        #region ADVANCE DEVICE SETTINGS
        public void RequestIgnoreBatteryPermission()
        {
            // Battery-optimization exemptions exist from Marshmallow (API 23). Below it this
            // method does nothing.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M) // 6.0 Marshmallow及以上
            {
                try
                {
                    var intent = new Intent();
                    var powerManager = (PowerManager)context.GetSystemService(StringTable.Text101());
                    // When the app is already exempt, the intent carries only the Text102 action.
                    // Otherwise it carries the Text103 action and this app's package URI, so the
                    // request names this app. Either way it starts with code 7070, and errors are
                    // ignored.
                    if (powerManager.IsIgnoringBatteryOptimizations(context.PackageName))
                    {
                        intent.SetAction(StringTable.Text102());
                    }
                    else
                    {
                        intent.SetAction(StringTable.Text103());
                        intent.SetData(Android.Net.Uri.Parse(StringTable.Text78() + context.PackageName));
                    }
                    activity.StartActivityForResult(intent, 7070);
                }
                catch { }
            }
        }
        public bool IsBatteryOptimizationIgnore
        {
            get
            {
                // Below Marshmallow there is no optimization to be exempt from, so the property
                // reports true. A failure to read the power service also falls through to true.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M) // 6.0 Marshmallow及以上
                {
                    try
                    {
                        var powerManager = (PowerManager)context.GetSystemService(StringTable.Text101());
                        return powerManager.IsIgnoringBatteryOptimizations(context.PackageName);
                    }
                    catch
                    {
                    }
                }
                return true;
            }


        }
        #endregion  ADVANCE DEVICE SETTINGS

        #region DISPLAY
        public float ScreenHeight
        {
            get
            {
                // Converts pixels to density-independent units. For example, 2400 pixels at
                // density 3.0 give 800.
                return context.Resources.DisplayMetrics.HeightPixels / context.Resources.DisplayMetrics.Density;
            }
        }

        public float ScreenWidth
        {
            get
            {
                return context.Resources.DisplayMetrics.WidthPixels / context.Resources.DisplayMetrics.Density;
            }
        }
        /// <summary>
        /// Finds the first task of this app whose base activity belongs to this package and moves
        /// it to the front. If no task matches, or anything throws, nothing happens.
        /// </summary>
        public void BringToFront()
        {
            try
            {
                string packagename = Platform.AppContext.PackageName;
                var activityManager = (ActivityManager)context.GetSystemService(StringTable.Text104());
                var task = activityManager.AppTasks.FirstOrDefault(a => a.TaskInfo.BaseActivity.PackageName == packagename);
                if (task != null)
                {
                    task.MoveToFront();
                }
            }
            catch
            {
            }
        }

        public void HideNavigationBar()
        {
            try
            {
                // New flags are ORed onto the current visibility, so flags set earlier stay.
                // ImmersiveSticky lets a swipe reveal the bars briefly before they hide again.
                int uiOptions = (int)activity.Window.DecorView.SystemUiVisibility;
                uiOptions |= (int)SystemUiFlags.LowProfile;
                uiOptions |= (int)SystemUiFlags.Fullscreen;
                uiOptions |= (int)SystemUiFlags.HideNavigation;
                uiOptions |= (int)SystemUiFlags.ImmersiveSticky;
                uiOptions |= (int)SystemUiFlags.LayoutStable;
                uiOptions |= (int)SystemUiFlags.LayoutHideNavigation;
                activity.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)uiOptions;
            }
            catch
            {
            }


        }

        public void HideStatusBar(bool IsHide)
        {
            if (IsHide)
            {
                // ForceNotFullscreen, left by an earlier call to show the bar, would override
                // Fullscreen.
                this.activity.Window.ClearFlags(WindowManagerFlags.ForceNotFullscreen);
                this.activity.Window.AddFlags(WindowManagerFlags.Fullscreen);
            }
            else
            {
                // Showing the bar adds ForceNotFullscreen but leaves Fullscreen set, which is why
                // the hide branch has to clear it.
                this.activity.Window.AddFlags(WindowManagerFlags.ForceNotFullscreen);
            }
        }
        public float GetBrightness()
        {
            try
            {
                // Reads the system-wide brightness setting as an integer, not the per-window value
                // that SetBrightness writes. Any failure returns 10.
                return Settings.System.GetInt(activity.ContentResolver, StringTable.Text105());
            }
            catch
            {
                return 10;
            }
        }
        public void SetBrightness(float brightness)
        {
            try
            {
                // Copies the current window attributes so that only the brightness changes, then
                // assigns them back, because the window applies attribute changes only on
                // assignment. Values run from 0 (darkest) to 1, and a negative value hands control
                // back to the system setting.
                WindowManagerLayoutParams lp = new WindowManagerLayoutParams();
                lp.CopyFrom(activity.Window.Attributes);
                lp.ScreenBrightness = brightness;

                activity.Window.Attributes = lp;
            }
            catch
            {
            }
        }
        public bool CanDimScreen
        {
            get
            {
                // Dimming is offered on releases above 6. On older ones DimScreen and UnDimScreen
                // only flip the IsScreenDim flag.
                return DeviceInfo.Version.Major > 6;
            }
        }
        /// <summary>
        /// Shared state of DimScreen and UnDimScreen, always read and written under dimLock.
        /// LastBrightness keeps the window brightness from just before dimming.
        /// </summary>
        bool IsScreenDim = false;
        float LastBrightness = 10;
        object dimLock = new object();
        /// <summary>
        /// Guarded by dimLock and IsScreenDim, so repeated DimScreen calls do nothing. Without the
        /// flag, a second call would save the already dimmed value as LastBrightness, and
        /// UnDimScreen would then restore darkness.
        /// </summary>
        public void DimScreen()
        {
            lock (dimLock)
            {
                try
                {
                    if (!IsScreenDim)
                    {
                        // The flag is set even when CanDimScreen is false, so the next UnDimScreen
                        // still pairs with this call.
                        IsScreenDim = true;
                        if (CanDimScreen)
                        {
                            // A window with no brightness override usually reports -1. Restoring
                            // -1 later returns control to the system brightness, while a saved 0.6
                            // is put back as 0.6.
                            LastBrightness = activity.Window.Attributes.ScreenBrightness;
                            SetBrightness(0);
                        }
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Runs only after a matching DimScreen and restores the window brightness saved then, on
        /// the window's 0 to 1 scale (-1 follows the system setting again).
        /// </summary>
        public void UnDimScreen()
        {
            lock (dimLock)
            {
                try
                {
                    if (IsScreenDim)
                    {
                        IsScreenDim = false;
                        if (CanDimScreen)
                        {
                            SetBrightness(LastBrightness);
                        }
                    }
                }
                catch
                {
                }
            }
        }
        #endregion DISPLAY

        #region SMART WATCH
        public bool IsSmartWatch
        {
            get
            {
                // Both sides must be 400 dp or less. A 454 by 454 pixel screen at density 2.0
                // gives 227 by 227 and counts, while a phone 800 dp tall does not.
                return (ScreenHeight <= 400) && (ScreenWidth <= 400);
            }
        }
        #endregion SMART WATCH

        #region TELEVISION
        bool IsTelevisionUiMode
        {
            get
            {
                try
                {
                    // The as cast yields null if the service is not a UiModeManager. The
                    // NullReferenceException that follows is caught and reported as false.
                    var uiModeManager = context.GetSystemService(StringTable.Text106()) as UiModeManager;
                    return uiModeManager.CurrentModeType == UiMode.TypeTelevision;
                }
                catch
                {
                    return false;
                }
            }
        }

        public bool IsTV
        {
            get
            {
                try
                {
                    bool bResult = false;
                    // Any one of the three features is enough to report a TV. A failing query
                    // returns false.
                    bResult |= context.PackageManager.HasSystemFeature(StringTable.Text107());
                    bResult |= context.PackageManager.HasSystemFeature(StringTable.Text108());
                    bResult |= context.PackageManager.HasSystemFeature(StringTable.Text109());
                    return bResult;
                }
                catch
                {
                    return false;
                }
            }
        }

        #endregion TELEVISION

        #region POWER
        /// <summary>
        /// Filled lazily by LockPower. The wake lock is cleared by UnLockPower, so the next
        /// LockPower builds a fresh one.
        /// </summary>
        PowerManager mPowerManager = null;
        PowerManager.WakeLock mPowerManagerWakeLock = null;
        public void LockPower()
        {
            try
            {
                // The power service is fetched only once and kept in mPowerManager.
                if (null == mPowerManager)
                {
                    mPowerManager = (PowerManager)context.GetSystemService(StringTable.Text101());
                }
                if (null != mPowerManager)
                {
                    if (null == mPowerManagerWakeLock)
                    {
                        // A partial wake lock keeps the CPU running and lets the screen turn off.
                        // Text110 is its tag.
                        mPowerManagerWakeLock = mPowerManager.NewWakeLock(WakeLockFlags.Partial, StringTable.Text110());
                        // Not reference counted, so several Acquire calls collapse into one hold,
                        // and the single Release in UnLockPower frees it.
                        mPowerManagerWakeLock.SetReferenceCounted(false);

                    }
                    if (null != mPowerManagerWakeLock)
                    {
                        // Runs on every LockPower call. Since the lock is not reference counted,
                        // repeated calls still need only one UnLockPower.
                        mPowerManagerWakeLock.Acquire();
                    }
                }

            }
            catch
            {
            }

        }

        public void UnLockPower()
        {
            try
            {
                // Releases the lock and drops it. Calling this without a held lock does nothing,
                // and errors are ignored.
                if (null != mPowerManagerWakeLock)
                {
                    mPowerManagerWakeLock.Release();
                    mPowerManagerWakeLock = null;
                }
            }
            catch { }
        }

        /// <summary>
        /// Tracks acquisition separately from the lock object. It relies on mPowerManagerWakeLock
        /// having been created by LockPower.
        /// </summary>
        bool WakeLockIsAcquired { get; set; }
        void AcquireWakeLock()
        {
            if (!WakeLockIsAcquired)
            {
                try
                {
                    // The flag is set before Acquire, so a repeated call is skipped even if this
                    // Acquire throws.
                    WakeLockIsAcquired = true;
                    mPowerManagerWakeLock.Acquire();
                }
                catch { }
            }
        }
        void ReleaseWakeLock()
        {
            if (WakeLockIsAcquired)
            {
                try
                {
                    // The flag is cleared only after Release returns without an exception.
                    mPowerManagerWakeLock.Release();
                    WakeLockIsAcquired = false;
                }
                catch { }
            }
        }


        #endregion POWER

        #region WIFI 鎖

        /// <summary>
        /// A lazily fetched Wi-Fi service shared by LockWifi and LockWifiMulticast, separate from
        /// _WifiManager.
        /// </summary>
        private WifiManager wifiManager { get; set; }
        private WifiManager.WifiLock WifiLock { get; set; }

        public void LockWifi()
        {
            try
            {
                if (null == wifiManager)
                {
                    wifiManager = (WifiManager)context.GetSystemService(StringTable.Text39());
                }
                if (null != wifiManager)
                {
                    if (null == WifiLock)
                    {
                        // A high-performance lock keeps the Wi-Fi radio fully active while it is
                        // held. Text111 is its tag.
                        WifiLock = wifiManager.CreateWifiLock(WifiMode.FullHighPerf, StringTable.Text111());
                        // Not reference counted, so several Acquire calls collapse into one hold,
                        // and the single Release in UnLockWifi frees it.
                        WifiLock.SetReferenceCounted(false);
                        WifiLock.Acquire();
                    }
                    else
                    {
                        WifiLock.Acquire();
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        public void UnLockWifi()
        {
            try
            {
                if (null != WifiLock)
                {
                    // Dropping the lock after release means the next LockWifi creates a new one.
                    WifiLock.Release();
                    WifiLock = null;
                }
            }
            catch (Exception ex)
            {

            }
        }

        #endregion WIFI 鎖

        #region WIFI MULTICAST 鎖

        private WifiManager.MulticastLock MulticastLock { get; set; }
        public void LockWifiMulticast()
        {
            try
            {
                if (null == wifiManager)
                {
                    wifiManager = (WifiManager)context.GetSystemService(StringTable.Text39());
                }
                if (null != wifiManager)
                {
                    if (null == MulticastLock)
                    {
                        // Lets the app receive multicast packets, which Wi-Fi otherwise may filter
                        // to save power. Text112 is its tag.
                        MulticastLock = wifiManager.CreateMulticastLock(StringTable.Text112());
                        // As with the Wi-Fi lock, not reference counted, so one
                        // UnLockWifiMulticast frees however many acquires came before it.
                        MulticastLock.SetReferenceCounted(false);
                        MulticastLock.Acquire();
                    }
                    else
                    {
                        MulticastLock.Acquire();
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        public void UnLockWifiMulticast()
        {
            try
            {
                if (null != MulticastLock)
                {
                    // Released and cleared so that LockWifiMulticast starts from a new lock next
                    // time.
                    MulticastLock.Release();
                    MulticastLock = null;
                }
            }
            catch (Exception ex)
            {

            }
        }

        #endregion WIFI MULTICAST 鎖

        #region SD CARD

        public string GetSdCardID()
        {
            // Goes through every storage volume and compares its user-visible description, which
            // is read in the context's locale, with Text114. It returns the Uuid of the first
            // match, or Text38 when no volume matches.
            StorageManager mStorageManager = (StorageManager)activity.GetSystemService(StringTable.Text113());
            var storageVolumes = mStorageManager.StorageVolumes;
            var myUserHandle = Android.OS.Process.MyUserHandle();
            foreach (var v in storageVolumes)
            {
                if (v.GetDescription(context).Equals(StringTable.Text114()))
                {
                    //SD 卡已被辨識，回傳其代號
                    return v.Uuid;
                }
            }
            return StringTable.Text38();
        }
        #endregion SD CARD

        #region ADVANCE DEVICE SETTINGS
        /// <summary>
        /// A fragment that hides the status and navigation bars while it is resumed and shows them
        /// again when it pauses. It uses the host Activity property and not the activity field
        /// given to the constructor.
        /// </summary>
        public class ImmersiveFragment : Fragment
        {
            AndroidX.Core.View.WindowInsetsControllerCompat windowInsetsControllerCompat;
            Android.App.Activity activity;
            public ImmersiveFragment(Android.App.Activity activity)
            {
                this.activity = activity;
            }

            public override void OnStart()
            {
                // The controller is created in OnStart, which runs before OnResume, so it exists
                // when HideSystemUi first runs. A call to HideSystemUi before OnStart would find
                // it null.
                windowInsetsControllerCompat = new AndroidX.Core.View.WindowInsetsControllerCompat(Activity.Window, Activity.Window.DecorView);
                base.OnStart();
            }
            public override void OnResume()
            {
                base.OnResume();
                HideSystemUi();
            }
            public override void OnPause()
            {
                base.OnPause();
                ShowSystemUi();
            }

            public void HideSystemUi()
            {
                // Turning off decor fitting lets the content draw behind the space the bars used.
                // The swipe behavior brings the bars back only briefly.
                AndroidX.Core.View.WindowCompat.SetDecorFitsSystemWindows(Activity.Window, false);
                windowInsetsControllerCompat.Hide(WindowInsetsCompat.Type.StatusBars() | WindowInsetsCompat.Type.NavigationBars());
                windowInsetsControllerCompat.SystemBarsBehavior = WindowInsetsControllerCompat.BehaviorShowTransientBarsBySwipe;
            }

            void ShowSystemUi()
            {
                // Restores decor fitting before showing the bars, so the content is laid out
                // inside the system bars again.
                AndroidX.Core.View.WindowCompat.SetDecorFitsSystemWindows(Activity.Window, true);
                windowInsetsControllerCompat.Show(WindowInsetsCompat.Type.StatusBars() | WindowInsetsCompat.Type.NavigationBars());
            }
        }
        #endregion ADVANCE DEVICE SETTINGS
    }
}
