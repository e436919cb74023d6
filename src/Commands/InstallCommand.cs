/*
 * Installs the agent as a Windows service. Parsing the options fills serviceName, so the Options
 * set must be applied before Execute, which registers the service under that name with this
 * assembly.
 */
using System;
using Mono.Options;
using Octopus.Shared.Startup;

namespace Octopus.Tentacle.Commands
{
    public class InstallCommand : ICommand
    {
        private readonly string defaultName;
        private readonly IServiceInstaller installer;
        private string serviceName;

        public InstallCommand(string defaultName, IServiceInstaller installer)
        {
            this.defaultName = defaultName;
            this.installer = installer;
        }

        public OptionSet Options
        {
            get
            {
                return new OptionSet {
                    {"serviceName=", "The Windows Service name", v => serviceName = v},
                };
            }
        }
       
        public void Execute()
        {
            // Null, empty or whitespace-only names fall back to defaultName. Otherwise the name is
            // trimmed, so "  svc " becomes "svc".
            serviceName = string.IsNullOrWhiteSpace(serviceName) ? defaultName : serviceName.Trim();
            installer.Install(new ServiceOptions(serviceName, typeof(InstallCommand).Assembly)
            {
                Description = "An agent for executing deployment jobs on this server."
            });
        }
    }
}
