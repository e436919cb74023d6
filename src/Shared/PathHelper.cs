using System;
using System.IO;

namespace Octopus.Shared.Util
{
    public static class PathHelper
    {
        /// <summary>
        /// A relative path is taken from the program's folder.
        /// </summary>
        public static string MakeRelativePathAbsolute(string path)
        {
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
        }
    }
}
