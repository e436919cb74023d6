/*
 * Entry point. It builds an Autofac container from the Tentacle's modules and its named command
 * registrations, then resolves the command processor and passes it the raw command-line arguments.
 */
using System.Collections.Generic;
using Autofac;
using log4net;
using Octopus.Shared.Configuration;
using Octopus.Shared.Diagnostics;
using Octopus.Shared.Security;
using Octopus.Shared.Startup;
using Octopus.Shared.Time;
using Octopus.Shared.Util;
using Octopus.Tentacle.Commands;
using Octopus.Tentacle.Conventions;
using Octopus.Tentacle.Health;
using Octopus.Tentacle.Integration.Iis;
using Octopus.Tentacle.Jobs;
using Octopus.Tentacle.Jobs.Deployment;
using Octopus.Tentacle.Jobs.Upgrade;
using Octopus.Tentacle.Packages;
using Octopus.Tentacle.Services;
using Octopus.Tentacle.SuctionCup;

namespace Octopus.Tentacle
{
    public class Program
    {
        /// <summary>
        /// Passed to the install and uninstall commands as their defaultName parameter.
        /// </summary>
        private const string DefaultServiceName = "Octopus Tentacle";

        static void Main(string[] args)
        {
            var container = BuildContainer();

            var commandProcessor = container.Resolve<ICommandProcessor>();
            commandProcessor.Process(args);
        }

        static IContainer BuildContainer()
        {
            var serverModules = new List<Module> 
                {
                    new CommandModule(), 
                    new ConfigurationModule(), 
                    new ConventionsModule(), 
                    new DeploymentModule(), 
                    new LoggingModule(), 
                    new HealthModule(), 
                    new IisModule(), 
                    new JobsModule(), 
                    new PackagesModule(), 
                    new SecurityModule(),
                    new ServicesModule(), 
                    new SuctionCupModule(), 
                    new TimeModule(), 
                    new UpgradeModule(), 
                };

            var builder = new ContainerBuilder();

            builder.RegisterModule(new ConfiguredModules(serverModules));

            // Each command is registered under a name with a help text. Install and uninstall also
            // receive the default service name as their defaultName constructor parameter.
            builder.RegisterCommand<RunAgentCommand>("agent", "Starts the Tentacle Agent in debug mode");
            builder.RegisterCommand<RunSuctionCupCommand>("suctioncup", "Starts the Tentacle Suction Cup (guardian process) in debug mode", "");
            builder.RegisterCommand<InstallCommand>("install", "Installs Tentacle as a Windows Service").WithParameter("defaultName", DefaultServiceName);
            builder.RegisterCommand<UninstallCommand>("uninstall", "Uninstalls the Tentacle Windows Service").WithParameter("defaultName", DefaultServiceName);

            // Building the container runs the module and command registrations, so registration
            // errors show up here, before any command runs.
            return builder.Build();
        }
    }
}
