/*
 * Handles job requests. Each request gets a new random ticket, and its job state is stored before
 * it is queued, so a status check can find it at once; the ticket is returned for polling.
 * CheckStatus reads the state, error message and log from storage, and CompleteJob discards the
 * stored state.
 */
using System;
using Octopus.Shared.Contracts;
using Octopus.Tentacle.Jobs.Deployment;
using Octopus.Tentacle.Jobs.Upgrade;
using log4net;

namespace Octopus.Tentacle.Jobs
{
    public class JobService : IJobService
    {
        readonly IJobQueue jobQueue;
        readonly IJobStorage jobStorage;
        readonly ILog log;

        public JobService(IJobQueue jobQueue, IJobStorage jobStorage, ILog log)
        {
            this.jobQueue = jobQueue;
            this.jobStorage = jobStorage;
            this.log = log;
        }

        public JobTicket DeployPackage(DeploymentRequest request)
        {
            log.InfoFormat("Deploying package: '{0}', version '{1}'", request.Package.PackageId, request.Package.Version);
            var ticket = new JobTicket(Guid.NewGuid());

            DeployPackageJob job = new DeployPackageJob(ticket, request.Package, request.Variables);
            var state = jobStorage.Add(job);
            jobQueue.Enqueue(state);

            return ticket;
        }

        public JobTicket Upgrade()
        {
            var ticket = new JobTicket(Guid.NewGuid());

            // Upgrade jobs carry no package and no variables; only the ticket identifies them.
            UpgradeJob job = new UpgradeJob(ticket);
            var state = jobStorage.Add(job);
            jobQueue.Enqueue(state);

            return ticket;
        }

        /// <summary>
        /// After CompleteJob, or for any unknown ticket, storage returns a new state marked
        /// Succeeded, so this reports success instead of failing.
        /// </summary>
        public JobStatus CheckStatus(JobTicket ticket)
        {
            var result = jobStorage.Find(ticket.Reference);
            return new JobStatus
                       {
                           ErrorMessage = result.ErrorMessage,
                           State = result.State,
                           Log = result.ReadLog(),
                       };
        }

        public void CompleteJob(JobTicket ticket)
        {
            jobStorage.Remove(ticket.Reference);
        }
    }
}
