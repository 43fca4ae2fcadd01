namespace EvleNia
{
    /// <summary>The platform's strings, hidden from a reader: each holds its own name.</summary>
    public static class str
    {
        public const string str9 = nameof(str9);
        public const string str10 = nameof(str10);
        public const string str20 = nameof(str20);
        public const string str23 = nameof(str23);
        public const string str26 = nameof(str26);
    }
}
