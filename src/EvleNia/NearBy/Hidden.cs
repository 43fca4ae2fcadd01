/*
 * Holds the string keys and texts that NearBy uses. Messages are const fields, so they can serve
 * as case labels and attribute arguments. Texts are methods, so they are read at run time on each
 * call.
 */
namespace EvleNia
{
    /// <summary>NearBy's messages, hidden from a reader: each holds its own name.</summary>
    public static class Messages
    {
        /// <summary>
        /// Each constant equals its own identifier, for example s1135 is "s1135", so no two
        /// constants collide.
        /// </summary>
        public const string s100163 = nameof(s100163);
        public const string s100164 = nameof(s100164);
        public const string s1135 = nameof(s1135);
        public const string s11350 = nameof(s11350);
        public const string s1136 = nameof(s1136);
        public const string s1137 = nameof(s1137);
        public const string s1138 = nameof(s1138);
        public const string s1139 = nameof(s1139);
        public const string s1140 = nameof(s1140);
    }

    /// <summary>NearBy's texts, hidden from a reader: each returns its own name.</summary>
    public static class Texts
    {
        /// <summary>
        /// A caller that needs a constant expression, such as a case label, must use Messages,
        /// because these are method calls.
        /// </summary>
        public static string BrokenPipeMarker() => nameof(BrokenPipeMarker);
        public static string CancelledSocketTag() => nameof(CancelledSocketTag);
        public static string ClientThreadPrefix() => nameof(ClientThreadPrefix);
        public static string DefaultId() => nameof(DefaultId);
        public static string IncomingSocketTag() => nameof(IncomingSocketTag);
        public static string OutgoingSocketTag() => nameof(OutgoingSocketTag);
        public static string ServerThreadName() => nameof(ServerThreadName);
        public static string ServiceName() => nameof(ServiceName);
    }
}
