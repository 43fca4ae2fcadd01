// Stand-in for Mono.Android's Android.Locations: the location manager.
namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
    }
}
