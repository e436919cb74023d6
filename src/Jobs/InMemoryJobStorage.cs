/*
 * Keeps job states in a dictionary guarded by a lock and keyed by ticket reference. Each job gets
 * a log file named after its ticket inside the logs directory. Looking up an unknown or already
 * removed ticket does not fail: it returns a new state already marked Succeeded, which points at
 * that ticket's log file path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Octopus.Shared.Contracts;

namespace Octopus.Tentacle.Jobs
{
    public class InMemoryJobStorage : IJobStorage
    {
        readonly Dictionary<Guid, JobState> jobs = new Dictionary<Guid, JobState>();
        readonly object Lock = new object();
        readonly string logsDirectory;

        public InMemoryJobStorage(string logsDirectory)
        {
            this.logsDirectory = logsDirectory;
        }

        public JobState Add(IJob job)
        {
            var jobState = CreateJob(job.Ticket.Reference, job);
            lock (Lock)
            {
                // Assigning through the indexer means adding the same ticket again replaces the
                // earlier state instead of throwing.
                jobs[job.Ticket.Reference] = jobState;
            }
            return jobState;
        }

        public JobState Find(Guid id)
        {
            lock (Lock)
            {
                JobState job;
                if (jobs.TryGetValue(id, out job))
                    return job;
                job = CreateJob(id);
                job.ChangeState(JobQueueState.Succeeded);
                return job;
            }
        }

        public void Remove(Guid id)
        {
            lock (Lock)
            {
                if (jobs.ContainsKey(id))
                    jobs.Remove(id);
            }
        }

        JobState CreateJob(Guid ticket, IJob job = null)
        {
            // The log path depends only on the ticket, so a state that Find rebuilds points at the
            // same file the original job wrote to.
            var logFile = Path.Combine(logsDirectory, ticket + ".log");

            return job == null ? new JobState(new JobTicket(ticket), logFile) : new JobState(job, logFile);
        }
    }
}
