/*
 * Declares a source that enumerates the InstalledPackage entries it knows about.
 */
using System.Collections.Generic;

namespace Octopus.Tentacle.Packages
{
    public interface IInstalledPackageRepository
    {
        IEnumerable<InstalledPackage> GetPackages();
    }
}
