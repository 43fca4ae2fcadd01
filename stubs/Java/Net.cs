// Stand-in for Mono.Android's Java.Net.URI: a parsed URI string.
namespace Java.Net
{
    public sealed class URI : Java.Lang.Object
    {
        readonly string text;

        public URI(string str) { text = str; }

        public string Path => System.Uri.TryCreate(text, System.UriKind.Absolute, out var u) ? u.AbsolutePath : text;

        public override string ToString() => text;
    }
}
