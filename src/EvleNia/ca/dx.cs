/*
 * The methods read no state, so a given method gives the same string on every call; only iO takes
 * an argument.
 */
namespace ca
{
    /// <summary>Strings hidden from a reader: each returns its own name.</summary>
    public static class dx
    {
        public static string T() => nameof(T);
        public static string @as() => nameof(@as);
        public static string BV() => nameof(BV);
        public static string BW() => nameof(BW);
        public static string BY() => nameof(BY);
        public static string Bo() => nameof(Bo);
        public static string Bp() => nameof(Bp);
        public static string Bs() => nameof(Bs);
        public static string Bt() => nameof(Bt);
        public static string Bu() => nameof(Bu);
        public static string Bv() => nameof(Bv);
        public static string Bw() => nameof(Bw);
        public static string CC() => nameof(CC);
        public static string Cb() => nameof(Cb);
        public static string Cc() => nameof(Cc);
        /// <summary>
        /// The text passed in is not read, so iO gives the same string for any argument, null
        /// included.
        /// </summary>
        public static string iO(string text) => nameof(iO);
    }
}
