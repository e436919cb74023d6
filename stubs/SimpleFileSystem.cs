// Stand-in for the SimpleFileSystem library, which no registry serves: only the members the agent calls.
using System.Collections.Generic;
using System.IO;

namespace SimpleFileSystem
{
    public interface IFileSystem
    {
        IEnumerable<string> EnumerateFiles(string directory, string searchPattern);
        IEnumerable<string> EnumerateDirectories(string directory);
        void DeleteFile(string path);
    }

    public class FileSystem : IFileSystem
    {
        public IEnumerable<string> EnumerateFiles(string directory, string searchPattern)
        {
            return Directory.EnumerateFiles(directory, searchPattern);
        }

        public IEnumerable<string> EnumerateDirectories(string directory)
        {
            return Directory.EnumerateDirectories(directory);
        }

        public void DeleteFile(string path)
        {
            File.Delete(path);
        }
    }
}
