/*
 * Runs the guardian either as a Windows service or in the console through the host. Execute passes
 * Start to the host, and Start invokes the guardian factory and starts the result.
 */
using System;
using Mono.Options;
using Octopus.Shared.Startup;
using Octopus.Tentacle.SuctionCup;

namespace Octopus.Tentacle.Commands
{
    public class RunSuctionCupCommand : ICommand
    {
        private readonly Func<ITentacleGuardian> guardian;
        private readonly IHost host;

        public RunSuctionCupCommand(Func<ITentacleGuardian> guardian, IHost host)
        {
            this.guardian = guardian;
            this.host = host;
        }

        public OptionSet Options
        {
            get { return new OptionSet(); }
        }

        public void Execute()
        {
            host.RunServiceOrConsole(Start);
        }

        private void Start()
        {
            guardian().Start();
        }
    }
}
