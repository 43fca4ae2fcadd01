namespace Xamarin.Forms.Xml
{
    public enum CLIENT_TYPE
    {
        DIRECT,
        STRANGER,
    }

    /// <summary>Message texts, hidden from a reader: each holds its own name.</summary>
    public static class Msg
    {
        public const string Empty = nameof(Empty);
    }

    /// <summary>Message keys, hidden from a reader: each holds its own name.</summary>
    public static class Keys
    {
        public const string REQUEST_OK = nameof(REQUEST_OK);
        public const string REQUEST_NG = nameof(REQUEST_NG);
    }
}
