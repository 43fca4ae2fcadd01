// Stand-in for Xamarin.Essentials' FileSystem on Android: the app's files and cache folders, under
// the device's storage folder where Android keeps the app's private data.
namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => StandIn.Device.Current.FilesFolder;

        public static string CacheDirectory => StandIn.Device.Current.CacheFolder;
    }
}
