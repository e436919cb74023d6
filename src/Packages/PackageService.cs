/*
 * Receives a package upload in chunks and writes it to UploadDirectory as PackageId.Version.nupkg.
 * BeginUpload closes any open stream, sets the target file name and the expected size, and reports
 * whether the file already exists. UploadChunk opens the file on the first chunk, replacing any
 * existing file, and appends each chunk until the declared size is reached. Per-upload state lives
 * in the instance's fields, so uploads must not overlap on one instance.
 */
using System;
using System.IO;
using Octopus.Shared.Contracts;

namespace Octopus.Tentacle.Packages
{
    public class PackageService : IPackageService
    {
        FileStream stream;
        long expectedSize;
        long bytesReceived;
        string fileName;

        public string UploadDirectory { get; set; }

        public PackageExistance BeginUpload(PackageMetadata metadata)
        {
            CloseFileStream();
            fileName = Path.Combine(
                UploadDirectory,
                string.Format("{0}.{1}.nupkg", metadata.PackageId, metadata.Version));
            // The check runs on the combined path, so an ID or version with .. segments that
            // escapes the upload directory is rejected before any file is touched.
            if (!IsWithinDirectory(UploadDirectory, fileName))
                throw new ArgumentException("The package ID and version must not refer to a location outside the upload directory.");
            expectedSize = metadata.Size;
            bytesReceived = 0;
            return File.Exists(fileName) ? PackageExistance.AlreadyExists : PackageExistance.NotFound;
        }

        public void UploadChunk(byte[] data)
        {
            if (stream == null)
                stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read, 64100, FileOptions.WriteThrough);

            stream.Write(data, 0, data.Length);
            // Example: with an expected size of 100, chunks of 60 and 40 close the file and reset
            // the counter. If the second chunk were 50 instead, the count would reach 110, and the
            // file would be deleted and an error thrown.
            bytesReceived += data.Length;

            // The stream closes only once the declared size is reached; an upload that stops short
            // stays open until the next BeginUpload or Dispose.
            if (bytesReceived < expectedSize)
                return;

            CloseFileStream();
            // Overflow is reported after the extra bytes were already written; the file is then
            // closed and deleted.
            if (bytesReceived > expectedSize)
            {
                File.Delete(fileName);
                throw new InvalidDataException("Error: got more bytes than expected");
            }
            bytesReceived = 0;
        }

        public void FinalizeUpload()
        {
        }

        public void Dispose()
        {
            CloseFileStream();
        }

        static bool IsWithinDirectory(string baseDirectory, string path)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        void CloseFileStream()
        {
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
        }
    }
}
