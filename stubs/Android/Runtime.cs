// Stand-in for Mono.Android's Android.Runtime: the binding attributes and the resource-id hook
// that the generated Resource classes call.
using System;
using System.Linq;
using System.Reflection;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    /// <summary>Names the application's generated Resource class, as the build writes it.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }

        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        // The ids are compiled into the app; there is no library to renumber.
        public static void UpdateIdValues()
        {
        }

        /// <summary>The nested resource class (Drawable, String, …) of the application's Resource class.</summary>
        internal static Type ResourceClass(string kind)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var designer = assembly.GetCustomAttribute<ResourceDesignerAttribute>();
                if (designer != null && designer.IsApplication)
                    return assembly.GetType(designer.FullName + "+" + kind);
            }
            return null;
        }

        internal static int IdOf(string kind, string name)
        {
            var field = ResourceClass(kind)?.GetField(name, BindingFlags.Public | BindingFlags.Static);
            return field == null ? 0 : (int)field.GetValue(null);
        }

        internal static string NameOf(string kind, int id)
        {
            var fields = ResourceClass(kind)?.GetFields(BindingFlags.Public | BindingFlags.Static);
            return fields?.FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id)?.Name;
        }
    }
}
