/*
 * Deploys a package. It first logs details of the agent's environment, then installs the package
 * through the installer, then runs every convention against the installed contents in ascending
 * priority order. The installer returns null when the package folder already exists and
 * redeployment is not forced, and in that case no convention runs. All conventions share one
 * context, built from the package, its extracted folder and the job's variables.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Octopus.Shared;
using Octopus.Shared.Contracts;
using Octopus.Tentacle.Conventions;
using Octopus.Tentacle.Packages;
using log4net;

namespace Octopus.Tentacle.Jobs.Deployment
{
    public class DeployPackageJobExecutor : IJobExecutor<DeployPackageJob>
    {
        readonly IPackageInstaller installer;
        readonly IEnumerable<IConvention> conventions;
        readonly ILog log;

        public DeployPackageJobExecutor(IPackageInstaller installer, IEnumerable<IConvention> conventions, ILog log)
        {
            this.installer = installer;
            this.conventions = conventions;
            this.log = log;
        }

        public void Execute(DeployPackageJob job)
        {
            log.Debug("Begin deployment of package: " + job.Package.PackageId + "." + job.Package.Version);
            log.Debug("Tentacle Agent info below");
            log.Debug(" - Machine name:       " + Environment.MachineName);
            log.Debug(" - Is 64 Bit:          " + Environment.Is64BitProcess);
            log.Debug(" - Service user name:  " + Environment.UserName);
            log.Debug(" - CLR Version:        " + Environment.Version);
            log.Debug(" - Current directory:  " + Environment.CurrentDirectory);
            log.Debug(" - OS Version:         " + Environment.OSVersion);
            log.Debug(" - Tentacle Version:   " + GetType().Assembly.GetFileVersion());

            
            var package = job.Package;
            var variables = new VariableDictionary(job.Variables);
            // Only the text True, in any letter case, forces a reinstall. Any other value leaves
            // forceReinstall false.
            var forceReinstall = string.Equals(variables.GetValue(SpecialVariables.ForcePackageRedeployment),
                                               "True",
                                               StringComparison.InvariantCultureIgnoreCase);

            var installedPackage = installer.Install(package, forceReinstall);

            // Variables are logged after installation but before the skip check, so they appear in
            // the log even when the deployment is skipped.
            log.Debug("The following variables are available:");
            foreach (var variable in job.Variables)
            {
                log.DebugFormat(" - [{0}] = '{1}'", variable.Name, variable.Value);
            }

            if (installedPackage == null)
            {
                log.Info("The package has already been installed on this machine, so it will be ignored. To override this, use the 'Force redeployment' checkbox in the Octopus UI.");
                return;
            }

            // OrderBy is a stable sort, so conventions with equal Priority keep the order in which
            // they were enumerated.
            var orderedConventions = conventions.OrderBy(p => p.Priority).ToList();
            log.Debug("Tasks will be run in the following order: ");
            foreach (var step in orderedConventions)
            {
                log.DebugFormat(" - {0}", step.GetType().Name);
            }

            var deployment = new ConventionContext(package, installedPackage.PackageContentsDirectory, job.Variables.ToList());

            // An exception from a convention stops the ones after it and propagates to the caller,
            // where the queue marks the job Failed.
            foreach (var step in orderedConventions)
            {
                step.AfterDeployment(deployment);
            }
        }
    }
}
