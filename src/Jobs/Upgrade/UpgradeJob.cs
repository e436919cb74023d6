/*
 * A job that carries only a ticket. The queue dispatches it by type to whichever executor is
 * registered for UpgradeJob.
 */
using System.Collections.Generic;
using Octopus.Shared.Contracts;

namespace Octopus.Tentacle.Jobs.Upgrade
{
    public class UpgradeJob : IJob
    {
        readonly JobTicket ticket;

        public UpgradeJob(JobTicket ticket)
        {
            this.ticket = ticket;
        }

        public JobTicket Ticket
        {
            get { return ticket; }
        }

        public IList<Variable> Variables
        {
            // Returns a new empty list on each read, so anything a caller adds to it is not kept.
            get { return new List<Variable>();}
        }

        public override string ToString()
        {
            return "Upgrade to latest Tentacle";
        }
    }
}
