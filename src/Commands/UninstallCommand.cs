/*
 * Removes the agent's Windows service. The Options set must be parsed first so serviceName is
 * filled, then Execute uninstalls the service by that name.
 */
using System;
using Mono.Options;
using Octopus.Shared.Startup;

namespace Octopus.Tentacle.Commands
{
    public class UninstallCommand : ICommand
    {
        private readonly string defaultName;
        private readonly IServiceInstaller installer;
        private string serviceName;

        public UninstallCommand(string defaultName, IServiceInstaller installer)
        {
            this.defaultName = defaultName;
            this.installer = installer;
        }

        public OptionSet Options
        {
            get {
                return new OptionSet { 
                    {"serviceName=", "The Windows Service name", v => serviceName = v},
                };
            }
        }
                
        public void Execute()
        {
            // A missing or whitespace-only name falls back to defaultName, and other names are
            // trimmed. This resolves a name the same way InstallCommand does from the same input.
            serviceName = string.IsNullOrWhiteSpace(serviceName) ? defaultName : serviceName.Trim();
            installer.Uninstall(serviceName);
        }
    }
}
