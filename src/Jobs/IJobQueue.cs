/*
 * Declares a job queue with a Start call that accepts JobState entries through Enqueue.
 */
using Octopus.Shared.Contracts;

namespace Octopus.Tentacle.Jobs
{
    public interface IJobQueue
    {
        void Start();
        void Enqueue(JobState job);
    }
}
