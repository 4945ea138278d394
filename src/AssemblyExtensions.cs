/*
 * Extension methods that reduce an assembly's full name to its simple name.
 */
using System.Linq;
using System.Reflection;

namespace Act.SDK.Mapping
{
    internal static class AssemblyExtensions
    {
        /// <summary>
        /// Returns the text before the first comma of FullName, or the whole name if it has no
        /// comma; a null or empty FullName gives an empty string.
        /// </summary>
        public static string FriendlyName(this Assembly assembly)
        {
            if (string.IsNullOrEmpty(assembly.FullName)) return string.Empty;
            return assembly.FullName.Split(',').FirstOrDefault();
        }
        public static string FriendlyName(this AssemblyName assembly)
        {
            if (string.IsNullOrEmpty(assembly.FullName)) return string.Empty;
            return assembly.FullName.Split(',').FirstOrDefault();
        }
    }
}
