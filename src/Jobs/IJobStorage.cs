/*
 * Declares job storage: Add takes an IJob and returns a JobState, and Find and Remove take a Guid
 * id.
 */
using System;

namespace Octopus.Tentacle.Jobs
{
    public interface IJobStorage
    {
        JobState Add(IJob job);
        JobState Find(Guid id);
        void Remove(Guid id);
    }
}
