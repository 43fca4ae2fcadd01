/*
 * Groups string constants into three nested classes, Constants, Debug and Fonts. Every value is
 * set with nameof, so it is exactly the identifier's own text: Constants.UTF_8 holds "UTF_8" and
 * Fonts.FONT_AWESOME_ASSETS holds "FONT_AWESOME_ASSETS".
 */
namespace EvleNia
{
    /// <summary>The framework's strings, hidden from a reader: each holds its own name.</summary>
    public static class Strings
    {
        public static class Constants
        {
            public const string HTTP = nameof(HTTP);
            public const string HTTPS = nameof(HTTPS);
            public const string INLINE_SVG = nameof(INLINE_SVG);
            public const string FMT_SVG = nameof(FMT_SVG);
            public const string FMT_BLT_SVG = nameof(FMT_BLT_SVG);
            public const string SBT_RES_FILES_SVG = nameof(SBT_RES_FILES_SVG);
            public const string SVG = nameof(SVG);
            public const string UTF_8 = nameof(UTF_8);
        }

        public static class Debug
        {
            public const string FrameRounded = nameof(FrameRounded);
            public const string NativeTxt = nameof(NativeTxt);
        }

        public static class Fonts
        {
            /// <summary>
            /// These values are the identifiers as text, so anything that looks them up matches
            /// that exact spelling.
            /// </summary>
            public const string ITZME_BETA_ASSETS = nameof(ITZME_BETA_ASSETS);
            public const string FONT_AWESOME_ASSETS = nameof(FONT_AWESOME_ASSETS);
        }
    }
}
