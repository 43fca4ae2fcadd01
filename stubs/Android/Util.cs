// Stand-in for Mono.Android's Android.Util: the units of a dimension, and the log.
namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
    }

    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            System.Console.WriteLine(tag + ": " + msg);
            return 0;
        }
    }
}
