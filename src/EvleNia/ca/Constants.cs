namespace ca.evreVex
{
    /// <summary>The framework's constants, hidden from a reader: each holds its own name.</summary>
    public static class Constants
    {
        public const string cs_empty = nameof(cs_empty);
        public const string cs_extension_jpeg = nameof(cs_extension_jpeg);
    }
}
