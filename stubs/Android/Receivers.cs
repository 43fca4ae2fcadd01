// Stand-in for Mono.Android's broadcast receivers, intent filters, service connections and the
// content resolver (Android.Content), and parcelables (Android.OS). Plain: the device sends no
// broadcast and binds no service; the content resolver opens files by their path.
using System.Collections.Generic;
using System.IO;

namespace Android.Content
{
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();

        public void AddAction(string action) => actions.Add(action);

        public bool HasAction(string action) => actions.Contains(action);
    }

    public interface IServiceConnection
    {
    }

    [System.Flags]
    public enum Bind
    {
        AutoCreate = 1,
    }

    public class ContentResolver : Java.Lang.Object
    {
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            string path = uri.Path;
            if (!File.Exists(path))
                throw new Java.IO.FileNotFoundException(uri.ToString());
            return File.OpenRead(path);
        }
    }
}

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public class OperationCanceledException : Java.Lang.RuntimeException
    {
        public OperationCanceledException(string message) : base(message) { }
    }
}
