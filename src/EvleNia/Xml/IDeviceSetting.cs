/*
 * Declares what the shared code may ask of the device: permission checks and requests, settings
 * screens, location, Bluetooth and Wi-Fi radios, battery, screen, power and Wi-Fi locks, and an SD
 * card id. Permissions follow one pattern: an Is...Required property tells whether a permission
 * applies, Is...Granted tells whether it is held, and Request... asks for it.
 */
namespace Xamarin.Forms.Xml
{
    /// <summary>The device's permissions, settings screens, radios, screen and locks.</summary>
    public interface IDeviceSetting
    {
        void RequesApplicationPermission();
        void ShowApplicationSettings();
        void ShowAdvanceSetting();
        bool HasAdvanceSetting { get; }

        void PushNotificationHeartBeat();
        bool IsPostNotificationPermissionRequired { get; }
        bool IsPostNotificationPermissionGranted { get; }
        bool RequestNotificationPermission();

        bool IsReadAndWriteMediaPermissionRequired { get; }
        bool IsReadAndWriteMediaPermissionGranted { get; }
        bool RequestReadAndWriteMediaPermission();
        bool IsReadAndWriteExternalStorageGranted { get; }
        bool RequestReadAndWriteExternalStoragePermission();

        bool IsCameraAvailable { get; }

        bool IsLocationGranted { get; }
        bool RequestLocationPermission();
        bool IsLocationServiceEnable { get; }
        void ShowLocationServiceSettings();
        bool IsGpsAvailable { get; }

        bool HasBluetooth { get; }
        bool HasBluetoothLE { get; }
        bool CanEnableBluetooth { get; }
        bool IsBluetoothAdapterEnabled { get; }
        void EnableBluetoothAdapter();
        void DisableBluetoothAdapter();
        void ShowBluetoothSetting();
        bool IsBluetoothPermissionRequired { get; }
        bool IsBluetoothPermissionGranted { get; }
        /// <summary>
        /// The other Request methods return bool, but this one returns the Xamarin.Essentials
        /// PermissionStatus, so a caller can tell a denial apart from other states.
        /// </summary>
        Xamarin.Essentials.PermissionStatus RequestBluetoothPermission();

        bool CanEnableWifi { get; }
        bool IsWifiEnabled { get; }
        void EnableWifi();
        void DisableWifi();
        void ShowWifiSetting();
        bool IsNearbyWifiDevicesPermissionRequired { get; }
        bool IsNearbyWifiDevicesPermissionGranted { get; }
        bool RequestNearbyWifiDevicesPermission();

        /// <summary>
        /// Returns nothing; the resulting state is read from IsBatteryOptimizationIgnore.
        /// </summary>
        void RequestIgnoreBatteryPermission();
        bool IsBatteryOptimizationIgnore { get; }

        float ScreenHeight { get; }
        float ScreenWidth { get; }
        void BringToFront();
        void HideNavigationBar();
        /// <summary>
        /// HideStatusBar takes the wanted state, while HideNavigationBar only hides.
        /// </summary>
        void HideStatusBar(bool IsHide);
        float GetBrightness();
        void SetBrightness(float brightness);
        bool CanDimScreen { get; }
        void DimScreen();
        void UnDimScreen();
        bool IsSmartWatch { get; }
        bool IsTV { get; }

        /// <summary>
        /// Each lock has an UnLock counterpart here, for power, Wi-Fi and Wi-Fi multicast.
        /// </summary>
        void LockPower();
        void UnLockPower();
        void LockWifi();
        void UnLockWifi();
        void LockWifiMulticast();
        void UnLockWifiMulticast();

        string GetSdCardID();
    }
}
