/*
 * Finds the Tentacle executable to run. It compares the newest installed Octopus.Tentacle package
 * with the running assembly's own folder and file version, and returns the full path of
 * Tentacle.exe in whichever is newer.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Octopus.Tentacle.Packages
{
    public class TentacleBootstrapperLocator : ILocateLatestTentacle
    {
        readonly IInstalledPackageRepository packageRepository;

        public TentacleBootstrapperLocator(IInstalledPackageRepository packageRepository)
        {
            this.packageRepository = packageRepository;
        }

        public string FindLatestTentacle()
        {
            var lastInstalled = GetLastInstalled();
            var current = GetCurrent();
            if (lastInstalled == null || current.Version > lastInstalled.Version)
            {
                lastInstalled = current;
            }
            var path = Path.Combine(lastInstalled.Path, "Tentacle.exe");
            return Path.GetFullPath(path);
        }

        static PackageWithVersion GetCurrent()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var path = Path.GetDirectoryName(assembly.FullLocalPath());
            return new PackageWithVersion(path, new Version(assembly.GetFileVersion()));
        }

        PackageWithVersion GetLastInstalled()
        {
            // Versions are parsed as System.Version, which needs two to four numeric parts.
            // Package IDs are compared case-sensitively.
            var installedPackages = from installed in packageRepository.GetPackages()
                                    where installed.Package.PackageId == "Octopus.Tentacle"
                                    let version = new Version(installed.Package.Version)
                                    orderby version descending
                                    select new PackageWithVersion(installed.PackageContentsDirectory, version);

            return installedPackages.FirstOrDefault();
        }

        class PackageWithVersion
        {
            public PackageWithVersion(string path, Version version)
            {
                Path = path;
                Version = version;
            }

            public string Path { get; private set; }
            public Version Version { get; private set; }
        }
    }
}
