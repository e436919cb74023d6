/*
 * Lists installed packages by scanning the direct subfolders of the installed-packages folder.
 * Each folder name is parsed into a package ID and a version, and folders whose names do not match
 * are skipped.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Octopus.Shared.Contracts;
using SimpleFileSystem;

namespace Octopus.Tentacle.Packages
{
    public class InstalledPackageRepository : IInstalledPackageRepository
    {
        /// <summary>
        /// The lazy name group runs up to the first dot that is followed by digits, then the
        /// version takes dot-separated digit groups. The pattern is not anchored, so for
        /// Foo.Bar.1.2-beta the name is Foo.Bar and the version is 1.2.
        /// </summary>
        static readonly Regex PackageNameRegex = new Regex(@"(?<name>.*?)\.(?<version>(\.?[0-9]+)+)");
        readonly IFileSystem fileSystem;
        readonly string installedPackagesDirectory;

        public InstalledPackageRepository(IFileSystem fileSystem, string installedPackagesDirectory)
        {
            this.fileSystem = fileSystem;
            this.installedPackagesDirectory = installedPackagesDirectory;
        }

        public IEnumerable<InstalledPackage> GetPackages()
        {
            return from directory in fileSystem.EnumerateDirectories(installedPackagesDirectory)
                   let name = Path.GetFileName(directory)
                   let nameMatch = PackageNameRegex.Match(name)
                   where nameMatch.Success
                   let packageName = nameMatch.Groups["name"].Value
                   let versionText = nameMatch.Groups["version"].Value
                   select new InstalledPackage(new PackageMetadata(packageName, versionText), directory);
        }
    }
}
