// Stand-in for Mono.Android's Java.Lang, Java.IO and Java.Util.Concurrent: the base of every bound
// Java object, the Java exceptions the code catches, file descriptors and TimeUnit.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Always IntPtr.Zero in this stub, unlike Mono.Android, where Handle is the JNI reference
        /// to the object's Java peer.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;

        public Class Class => Class.FromType(GetType());

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public sealed class String : Object
    {
        readonly string value;

        public String(string value) { this.value = value; }

        public override string ToString() => value;
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public static class Math
    {
        public static int Min(int a, int b) => System.Math.Min(a, b);
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    /// <summary>An open file; the stand-in keeps its path.</summary>
    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(string path) { Path = path; }

        internal string Path { get; }
    }
}

namespace Java.Util.Concurrent
{
    public sealed class TimeUnit : Java.Lang.Object
    {
        readonly long millis;

        TimeUnit(long millis) { this.millis = millis; }

        public static TimeUnit Milliseconds { get; } = new TimeUnit(1);
        public static TimeUnit Seconds { get; } = new TimeUnit(1000);
        public static TimeUnit Minutes { get; } = new TimeUnit(60 * 1000);
        public static TimeUnit Hours { get; } = new TimeUnit(60 * 60 * 1000);

        /// <summary>
        /// Wraps on overflow in this stub, whereas Java's TimeUnit.toMillis saturates at
        /// Long.MAX_VALUE or Long.MIN_VALUE.
        /// </summary>
        public long ToMillis(long duration) => duration * millis;
    }
}
