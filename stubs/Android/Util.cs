// Stand-in for Mono.Android's Android.Util: the units of a dimension, the log (written to standard
// output) and the display metrics of the device.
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

        public static int Error(string tag, string msg) => Debug(tag, msg);
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }
}
