// Stand-in for Mono.Android's Android.Util: the log.
namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            System.Console.WriteLine(tag + ": " + msg);
            return 0;
        }
    }
}
