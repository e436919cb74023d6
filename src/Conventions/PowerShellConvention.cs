/*
 * After a package is deployed, runs one named PowerShell script from the extracted package folder
 * through the IPowerShell that was set, with that folder as working directory. A non-zero exit
 * code becomes a ScriptFailureException. Each subclass fixes the script name and its Priority.
 */
using System.IO;
using log4net;
using Octopus.Tentacle.Integration.PowerShell;

namespace Octopus.Tentacle.Conventions
{
    /// <summary>
    /// Runs the named script from the package's folder, when the package has one, with the
    /// deployment's variables.
    /// </summary>
    public abstract class PowerShellConvention : IConvention
    {
        readonly string scriptName;
        readonly ILog log;

        protected PowerShellConvention(string scriptName)
        {
            this.scriptName = scriptName;
            // GetType names the logger after the concrete subclass, not after this base class.
            log = LogManager.GetLogger(GetType());
        }

        /// <summary>
        /// The constructor leaves this null, so it must be set before AfterDeployment finds a
        /// script.
        /// </summary>
        public IPowerShell PowerShell { get; set; }

        public abstract int Priority { get; }

        public void AfterDeployment(ConventionContext context)
        {
            var script = Path.Combine(context.PackageContentsDirectoryPath, scriptName);
            // A package without the script is skipped silently, so the script is optional per
            // package.
            if (!File.Exists(script))
                return;

            log.Info("Running script: " + script);
            var result = PowerShell.Execute(new PowerShellArguments
            {
                Script = script,
                WorkingDirectory = context.PackageContentsDirectoryPath,
                Variables = context.Variables.AsDictionary()
            });
            log.Info(result.Output.TrimEnd());

            if (result.ExitCode != 0)
                throw new ScriptFailureException(string.Format("{0} returned a non-zero exit code: {1}", scriptName, result.ExitCode));
        }
    }
}
