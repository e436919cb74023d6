/*
 * Deployment convention that deletes each .nupkg file that EnumerateFiles finds in the package
 * contents directory, logging each one. Its priority, 9000, sits between IisWebSite and
 * PostDeployScript.
 */
using log4net;
using SimpleFileSystem;

namespace Octopus.Tentacle.Conventions
{
    public class DeletePackageFile : IConvention
    {
        private readonly IFileSystem fileSystem;
        private readonly ILog log;

        public DeletePackageFile(IFileSystem fileSystem, ILog log)
        {
            this.fileSystem = fileSystem;
            this.log = log;
        }

        public int Priority
        {
            get { return ConventionPriority.DeletePackageFile; }
        }

        public void AfterDeployment(ConventionContext context)
        {
            // If no files match, the loop does nothing and no error is raised.
            var nugetPackageFiles = fileSystem.EnumerateFiles(context.PackageContentsDirectoryPath, "*.nupkg");
            foreach (var nugetPackageFile in nugetPackageFiles)
            {
                log.Info("Deleting package: " + nugetPackageFile);
                fileSystem.DeleteFile(nugetPackageFile);
            }
        }
    }
}
