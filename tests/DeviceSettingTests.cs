using System;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Xml;
using Xunit;

namespace Tests
{
    public class DeviceSettingTests
    {
        [Fact]
        public void TheDeviceSettingsCannotBeMadeWhileTheWifiServiceNameIsHidden()
        {
            using var phone = new Phone();
            // The device has a Wi-Fi service, under its real name.
            Assert.NotNull(Android.App.Application.Context.GetSystemService(Context.WifiService));

            var e = Record.Exception(() => DependencyService.Get<IDeviceSetting>());

            // The constructor asks for the Wi-Fi manager by its hidden name, gets null and reads it.
            Assert.IsType<System.Reflection.TargetInvocationException>(e);
            var inner = Assert.IsType<NullReferenceException>(e.InnerException);
            Assert.Contains("DeviceSetting.Initialize_WifiManager", inner.StackTrace);
        }
    }
}
