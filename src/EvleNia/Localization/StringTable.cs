/*
 * Gives shared code its texts through parameterless static methods. Each result comes from nameof,
 * so the text a caller gets is the method's identifier. Renaming a method therefore changes what
 * it returns, and no two methods return the same text. The numbers in the names skip values: 12,
 * 15, 38, 39, 54 to 57, 62 to 64, 67 and 68, then 77 to 140, which makes 77 methods in all.
 */
namespace Localization
{
    /// <summary>
    /// The app's string table. Its texts are hidden from a reader: each accessor returns its own
    /// name.
    /// </summary>
    public static class StringTable
    {
        /// <summary>
        /// Text12() returns "Text12". Because nameof yields a compile-time constant, every call
        /// gives the same interned string and allocates nothing.
        /// </summary>
        public static string Text12() => nameof(Text12);
        public static string Text15() => nameof(Text15);
        public static string Text38() => nameof(Text38);
        public static string Text39() => nameof(Text39);
        /// <summary>
        /// Text54 to Text57 form one run of four, and nothing is numbered between 39 and 54.
        /// </summary>
        public static string Text54() => nameof(Text54);
        public static string Text55() => nameof(Text55);
        public static string Text56() => nameof(Text56);
        public static string Text57() => nameof(Text57);
        /// <summary>
        /// Text62 to Text64 form a run of three, followed only by 67 and 68 before the long run.
        /// </summary>
        public static string Text62() => nameof(Text62);
        public static string Text63() => nameof(Text63);
        public static string Text64() => nameof(Text64);
        public static string Text67() => nameof(Text67);
        public static string Text68() => nameof(Text68);
        /// <summary>
        /// From here the numbering runs without a gap up to Text140, which is 64 methods.
        /// </summary>
        public static string Text77() => nameof(Text77);
        public static string Text78() => nameof(Text78);
        public static string Text79() => nameof(Text79);
        public static string Text80() => nameof(Text80);
        public static string Text81() => nameof(Text81);
        public static string Text82() => nameof(Text82);
        public static string Text83() => nameof(Text83);
        public static string Text84() => nameof(Text84);
        public static string Text85() => nameof(Text85);
        public static string Text86() => nameof(Text86);
        public static string Text87() => nameof(Text87);
        public static string Text88() => nameof(Text88);
        public static string Text89() => nameof(Text89);
        public static string Text90() => nameof(Text90);
        public static string Text91() => nameof(Text91);
        public static string Text92() => nameof(Text92);
        public static string Text93() => nameof(Text93);
        public static string Text94() => nameof(Text94);
        public static string Text95() => nameof(Text95);
        public static string Text96() => nameof(Text96);
        public static string Text97() => nameof(Text97);
        public static string Text98() => nameof(Text98);
        public static string Text99() => nameof(Text99);
        public static string Text100() => nameof(Text100);
        public static string Text101() => nameof(Text101);
        public static string Text102() => nameof(Text102);
        public static string Text103() => nameof(Text103);
        public static string Text104() => nameof(Text104);
        public static string Text105() => nameof(Text105);
        public static string Text106() => nameof(Text106);
        public static string Text107() => nameof(Text107);
        public static string Text108() => nameof(Text108);
        public static string Text109() => nameof(Text109);
        public static string Text110() => nameof(Text110);
        public static string Text111() => nameof(Text111);
        public static string Text112() => nameof(Text112);
        public static string Text113() => nameof(Text113);
        public static string Text114() => nameof(Text114);
        public static string Text115() => nameof(Text115);
        public static string Text116() => nameof(Text116);
        public static string Text117() => nameof(Text117);
        public static string Text118() => nameof(Text118);
        public static string Text119() => nameof(Text119);
        public static string Text120() => nameof(Text120);
        public static string Text121() => nameof(Text121);
        public static string Text122() => nameof(Text122);
        public static string Text123() => nameof(Text123);
        public static string Text124() => nameof(Text124);
        public static string Text125() => nameof(Text125);
        public static string Text126() => nameof(Text126);
        public static string Text127() => nameof(Text127);
        public static string Text128() => nameof(Text128);
        public static string Text129() => nameof(Text129);
        public static string Text130() => nameof(Text130);
        public static string Text131() => nameof(Text131);
        public static string Text132() => nameof(Text132);
        public static string Text133() => nameof(Text133);
        public static string Text134() => nameof(Text134);
        public static string Text135() => nameof(Text135);
        public static string Text136() => nameof(Text136);
        public static string Text137() => nameof(Text137);
        public static string Text138() => nameof(Text138);
        public static string Text139() => nameof(Text139);
        /// <summary>
        /// Text140 is the highest. A call to any higher number has no method to bind to and fails
        /// to compile.
        /// </summary>
        public static string Text140() => nameof(Text140);
    }
}
