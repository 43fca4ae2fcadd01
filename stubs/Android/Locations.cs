// Stand-in for Mono.Android's Android.Locations and AndroidX.Core.Location: the location manager
// (plain: the providers' state is kept and given back) and LocationManagerCompat.
using System.Collections.Generic;

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public ISet<string> EnabledProviders { get; } = new HashSet<string>();

        public bool IsLocationEnabled => EnabledProviders.Count > 0;

        public bool IsProviderEnabled(string provider) => EnabledProviders.Contains(provider);
    }
}

namespace AndroidX.Core.Location
{
    public static class LocationManagerCompat
    {
        public static bool IsLocationEnabled(Android.Locations.LocationManager locationManager) => locationManager.IsLocationEnabled;
    }
}
