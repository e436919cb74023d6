using System;
using log4net;
using Octopus.Tentacle.Services;

namespace Octopus.Tentacle.Jobs.Upgrade
{
    /// <summary>
    /// Closes the service hosts and ends the agent, so that the guardian relaunches the newest
    /// installed copy. Job states live in memory, so after the restart the ticket reads Succeeded.
    /// </summary>
    public class UpgradeJobExecutor : IJobExecutor<UpgradeJob>
    {
        readonly IServiceHostStarter serviceHosts;
        readonly ILog log;

        public UpgradeJobExecutor(IServiceHostStarter serviceHosts, ILog log)
        {
            this.serviceHosts = serviceHosts;
            this.log = log;
        }

        public void Execute(UpgradeJob job)
        {
            log.Info("Upgrading: the agent stops now, and the guardian starts the newest installed copy.");
            serviceHosts.Stop();
            Environment.Exit(0);
        }
    }
}
