// Stand-in for Mono.Android's Android.OS: bundles and the build version of the device.
using System.Collections.Generic;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void PutString(string key, string value) => values[key] = value;

        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;

        public bool ContainsKey(string key) => values.ContainsKey(key);
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        O = 26,
        Q = 29,
        Tiramisu = 33,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// With no current device this stub reports 33, while Android gives the device's API
            /// level.
            /// </summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)(StandIn.Device.Current?.SdkInt ?? 33);
        }
    }
}
