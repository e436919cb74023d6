/*
 * Runs the agent as a console process. Execute hands Start to the host, and Start starts the job
 * queue, then the service hosts, then the parent process monitor.
 */
using System;
using Mono.Options;
using Octopus.Shared.Startup;
using Octopus.Tentacle.Jobs;
using Octopus.Tentacle.Services;
using Octopus.Tentacle.SuctionCup;

namespace Octopus.Tentacle.Commands
{
    public class RunAgentCommand : ICommand
    {
        /// <summary>
        /// These are held as factories, so each dependency is only resolved when Start invokes it,
        /// not when the command is constructed.
        /// </summary>
        private readonly Func<IJobQueue> jobQueue;
        private readonly Func<IServiceHostStarter> serviceHosts;
        private readonly Func<IParentProcessMonitor> parentProcessMonitor;
        private readonly IHost host;

        public RunAgentCommand(Func<IJobQueue> jobQueue, Func<IServiceHostStarter> serviceHosts, Func<IParentProcessMonitor> parentProcessMonitor, IHost host)
        {
            this.jobQueue = jobQueue;
            this.serviceHosts = serviceHosts;
            this.parentProcessMonitor = parentProcessMonitor;
            this.host = host;
        }

        public OptionSet Options
        {
            // This command defines no options of its own, so an empty set is returned on every
            // read.
            get { return new OptionSet(); }
        }

        public void Execute()
        {
            host.RunConsoleWithPause(Start);
        }

        private void Start()
        {
            jobQueue().Start();

            serviceHosts().Start();

            parentProcessMonitor().Start();
        }
    }
}
