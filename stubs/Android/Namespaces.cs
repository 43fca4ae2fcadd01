// Stand-in for the Mono.Android types of namespaces the code imports and otherwise leaves alone:
// Android.Telecom, Android.Database, Android.Content.ClipData, Java.Interop, Org.W3c.Dom.
namespace Android.Telecom
{
    public class TelecomManager : Java.Lang.Object
    {
    }
}

namespace Android.Database
{
    public class SQLException : Java.Lang.RuntimeException
    {
        public SQLException(string message) : base(message) { }
    }
}

namespace Android.Content
{
    public class ClipData : Java.Lang.Object
    {
    }
}

namespace Java.Interop
{
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public sealed class ExportAttribute : System.Attribute
    {
    }
}

namespace Org.W3c.Dom
{
    public interface IDocument
    {
    }
}
