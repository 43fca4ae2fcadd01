// Stand-in for Mono.Android's Android.OS.Environment: the shared storage of the device, a folder
// under the device's storage folder, with its public folders (Download, …) under it.
namespace Android.OS
{
    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        public static Java.IO.File ExternalStorageDirectory
            => new Java.IO.File(System.IO.Path.Combine(StandIn.Device.Current.StorageFolder, "storage", "emulated", "0"));

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(ExternalStorageDirectory, type);
    }
}
