// Stand-in for Mono.Android's Java.Lang.Class, Java.Lang.Reflect.Method and Java.Lang.JavaSystem:
// a class looks its public methods up by name, as Java reflection does.
using System;
using System.Linq;

namespace Java.Lang
{
    public sealed class Class : Object
    {
        readonly Type type;

        Class(Type type) { this.type = type; }

        public static Class FromType(Type type) => new Class(type);

        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            // Matches on name and parameter count only and ignores the given types, unlike Java's
            // getMethod, which needs the exact parameter types.
            var method = type.GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterTypes.Length);
            if (method == null)
                throw new NoSuchMethodException(name);
            return new Reflect.Method(method);
        }
    }

    public class NoSuchMethodException : Exception
    {
        public NoSuchMethodException(string message) : base(message) { }
    }

    public static class JavaSystem
    {
        public static void Arraycopy(System.Array src, int srcPos, System.Array dest, int destPos, int length)
            => System.Array.Copy(src, srcPos, dest, destPos, length);
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Method : Java.Lang.Object
    {
        readonly System.Reflection.MethodInfo method;

        internal Method(System.Reflection.MethodInfo method) { this.method = method; }

        public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args) => (Java.Lang.Object)method.Invoke(obj, args);
    }
}
