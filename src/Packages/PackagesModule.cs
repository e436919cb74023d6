/*
 * Autofac module that wires the package components to two directories. Load first makes
 * UploadDirectory and InstallDirectory absolute and creates them. It then registers the installer,
 * the Tentacle locator, the installed-package repository and PackageService, passing them the
 * resolved paths as constructor parameters or as a property.
 */
using System.IO;
using Autofac;
using NuGet;
using Octopus.Shared.Contracts;
using Octopus.Shared.Util;

namespace Octopus.Tentacle.Packages
{
	public class PackagesModule : Module
	{
		public string UploadDirectory { get; set; }
		public string InstallDirectory { get; set; }

		protected override void Load(ContainerBuilder builder)
		{
            // Both properties are overwritten here, so every registration below receives the
            // absolute paths, and Directory.CreateDirectory leaves an existing folder as it is.
            UploadDirectory = PathHelper.MakeRelativePathAbsolute(UploadDirectory);
            InstallDirectory = PathHelper.MakeRelativePathAbsolute(InstallDirectory);
            Directory.CreateDirectory(UploadDirectory);
            Directory.CreateDirectory(InstallDirectory);

            builder
                .RegisterType<PackageInstaller>().As<IPackageInstaller>()
                .WithParameter("packageUploadPath", UploadDirectory)
                .WithParameter("installationPath", InstallDirectory)
                .InstancePerLifetimeScope();
		    builder
                .RegisterType<TentacleBootstrapperLocator>().As<ILocateLatestTentacle>()
                .InstancePerLifetimeScope();
			builder
                .RegisterType<InstalledPackageRepository>().As<IInstalledPackageRepository>()
                .WithParameter("installedPackagesDirectory", InstallDirectory)
                .InstancePerLifetimeScope();
            // Each resolve gets a new PackageService, and besides its autowired properties,
            // UploadDirectory is set to the same folder the installer uses for uploads.
            builder
                .RegisterType<PackageService>()
                .AsSelf()
                .As<IPackageService>()
                .PropertiesAutowired()
                .WithProperty("UploadDirectory", UploadDirectory)
                .InstancePerDependency();
		}
	}
}
