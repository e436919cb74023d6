/*
 * Extension helpers on an assembly: one reads its file version attribute, the other turns its code
 * base URI into a local file path.
 */
using System;
using System.Reflection;

namespace Octopus.Tentacle
{
    public static class AssemblyExtensions
    {
        public static string GetFileVersion(this Assembly assembly)
        {
            // GetCustomAttribute returns null when the assembly has no
            // AssemblyFileVersionAttribute, and reading Version from it then throws
            // NullReferenceException.
            return assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version;
        }

        public static string FullLocalPath(this Assembly assembly)
        {
            return new Uri(assembly.CodeBase).LocalPath;
        }
    }
}
