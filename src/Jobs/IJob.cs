/*
 * Marks a job as an object that exposes a JobTicket from the shared contracts.
 */
using Octopus.Shared.Contracts;

namespace Octopus.Tentacle.Jobs
{
    public interface IJob
    {
        JobTicket Ticket { get; }
    }
}
