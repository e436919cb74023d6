using System.IO;
using Octopus.Tentacle;

namespace Octopus.Shared.Util
{
    public static class PathHelper
    {
        /// <summary>
        /// A relative path is taken from the program's folder: the folder of this assembly, which
        /// under mono-service is not the application base.
        /// </summary>
        public static string MakeRelativePathAbsolute(string path)
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(PathHelper).Assembly.FullLocalPath()), path));
        }
    }
}
