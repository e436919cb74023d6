/*
 * Declares installing a package from its metadata with a forceReinstall flag, returning the
 * InstalledPackage.
 */
using Octopus.Shared.Contracts;

namespace Octopus.Tentacle.Packages
{
    public interface IPackageInstaller
    {
        InstalledPackage Install(PackageMetadata package, bool forceReinstall);
    }
}
