/*
 * Pairs a package's metadata with the directory its contents were placed in. Both values are set
 * only by the constructor.
 */
using Octopus.Shared.Contracts;

namespace Octopus.Tentacle.Packages
{
    public class InstalledPackage
    {
        public InstalledPackage(PackageMetadata package, string packageContentsDirectory)
        {
            Package = package;
            PackageContentsDirectory = packageContentsDirectory;
        }

        public PackageMetadata Package { get; private set; }
        public string PackageContentsDirectory { get; private set; }
    }
}
