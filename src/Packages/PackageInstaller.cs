/*
 * Installs an uploaded package by extracting it with NuGet from the upload folder into a folder
 * named PackageId.Version under the installation path. If that folder already exists, the install
 * is skipped and Install returns null, unless a reinstall is forced; then the old folder is
 * deleted first. After extraction the folder must exist, or an exception is thrown. GetDirectory
 * builds the folder path and rejects any ID or version that would resolve outside the installation
 * path.
 */
using System;
using System.IO;
using Octopus.Shared.Contracts;
using NuGet;
using log4net;
using IFileSystem = NuGet.IFileSystem;

namespace Octopus.Tentacle.Packages
{
    public class PackageInstaller : IPackageInstaller
    {
        readonly string packageUploadPath;
        readonly string installationPath;
        readonly ILog log;
        
        public PackageInstaller(string packageUploadPath, string installationPath, ILog log)
        {
            this.packageUploadPath = packageUploadPath;
            this.installationPath = installationPath;
            this.log = log;
        }

        public InstalledPackage Install(PackageMetadata package, bool forceReinstall)
        {
            var version = new SemanticVersion(package.Version);

            var installed = InstallPackageUsingNuGet(package, version, forceReinstall);
            if (!installed) return null;
            
            // The path is rebuilt with the same rules used before installation, so the existence
            // check tests the folder NuGet was expected to create.
            var directory = GetDirectory(package);

            if (!Directory.Exists(directory))
            {
                throw new Exception(string.Format("The package was supposed to have been installed to '{0}', but after installation the directory could not be found.", directory));
            }

            return new InstalledPackage(package, directory);
        }

        /// <summary>
        /// Locates the uploaded package on the file system and unzips via NuGet
        /// </summary>
        bool InstallPackageUsingNuGet(PackageMetadata package, SemanticVersion version, bool forceReinstall)
        {
            log.InfoFormat("Package will be extracted to: {0}", installationPath);

            // NuGet reads the package from the upload folder, treated as a local repository, and
            // writes into the installation path through the path resolver and the file system.
            var repo = new LocalPackageRepository(packageUploadPath);

            var pathResolver = new DefaultPackagePathResolver(installationPath);
            var filesystem = new PhysicalFileSystem(installationPath);
            var nugetManager = new PackageManager(repo, pathResolver, filesystem);

            var directory = GetDirectory(package);

            if (Directory.Exists(directory))
            {
                if (!forceReinstall)
                {
                    // Returning false makes Install return null, which the executor treats as
                    // already deployed.
                    return false; //already installed
                }
                else
                {
                    log.DebugFormat("The package '{0}' was already extracted on this Tentacle previously - it will be uninstalled before proceeding.", package.PackageId);

                    //delete the package directory
                    if (Directory.Exists(directory))
                    {
                        CleanupDirectory(directory);
                    }
                }
            }

            log.DebugFormat("Installing package '{0}.{1}' from uploaded package cache via NuGet into {2}", package.PackageId, package.Version, installationPath);

            nugetManager.InstallPackage(package.PackageId, version, true, true);
            return true;
        }

        void CleanupDirectory(string directoryPath)
        {
            // Files are deleted one at a time first, and failures are only logged, so one file
            // that can't be deleted does not stop the rest from being removed.
            var files = Directory.GetFiles(directoryPath, "*", SearchOption.AllDirectories);

            foreach (var file in files)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    log.DebugFormat("Unable to delete file: {0}. Reason: {1}", file, ex.Message);
                }
            }

            // A failed folder delete is also only logged, and installation then goes ahead over
            // whatever is left.
            try
            {
                Directory.Delete(directoryPath, true);
            }
            catch (Exception ex)
            {
                log.DebugFormat("Unable to delete directory: {0}. Reason: {1}", directoryPath, ex.Message);
            }
        }

        string GetDirectory(PackageMetadata package)
        {
            // Example: with installation path C:\Apps, ID ..\x and version 1.0, the path resolves
            // to C:\x.1.0, which lies outside, so this throws.
            var directory = Path.Combine(installationPath, package.PackageId + "." + package.Version);
            directory = Path.GetFullPath(directory);
            if (!IsWithinDirectory(installationPath, directory))
            {
                throw new ArgumentException("The package ID and version must not refer to a location outside the installation directory.");
            }
            return directory;
        }

        static bool IsWithinDirectory(string baseDirectory, string path)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            // The trailing separator stops a sibling such as C:\Apps2 from counting as inside
            // C:\Apps. The comparison ignores letter case.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
