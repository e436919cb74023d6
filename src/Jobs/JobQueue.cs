/*
 * Runs queued jobs one at a time in a thread-pool loop that Start launches and that never exits.
 * Enqueue adds a state under the lock and sets an auto-reset event, which wakes the worker when it
 * is waiting on an empty queue. For each job, the worker looks up an executor by the job's runtime
 * type and moves the state to Executing. It then runs the job while capturing log output into the
 * job's log scope, and finally marks the job Succeeded or Failed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Autofac.Features.Indexed;
using Octopus.Shared;
using Octopus.Shared.Contracts;
using Octopus.Shared.Diagnostics;
using log4net;

namespace Octopus.Tentacle.Jobs
{
    public class JobQueue : IJobQueue
    {
        readonly object Lock = new object();
        readonly Queue<JobState> queue = new Queue<JobState>();
        readonly AutoResetEvent queueAddedSignal = new AutoResetEvent(false);
        readonly IIndex<Type, IJobExecutor> jobExecutors;
        readonly ILog log;

        public JobQueue(IIndex<Type, IJobExecutor> jobExecutors, ILog log)
        {
            this.jobExecutors = jobExecutors;
            this.log = log;
        }

        public void Enqueue(JobState job)
        {
            lock (Lock)
            {
                queue.Enqueue(job);
                queueAddedSignal.Set();
            }
        }

        public void Start()
        {
            // Each call starts another worker loop that drains the same queue.
            ThreadPool.QueueUserWorkItem(RunDeploymentsOnBackgroundThread);
        }

        void RunDeploymentsOnBackgroundThread(object ignored)
        {
            while (true)
            {
                if (queue.Count == 0)
                {
                    queueAddedSignal.WaitOne();
                }

                JobState job;
                lock (Lock)
                {
                    job = queue.Dequeue();
                    queueAddedSignal.Reset();
                }

                // States that have no job object are dequeued and dropped with no change of state.
                if (job.Job != null)
                {
                    var jobType = job.Job.GetType();
                    IJobExecutor jobExecutor;

                    if (!jobExecutors.TryGetValue(jobType, out jobExecutor))
                    {
                        log.Error("Could not find a job executor for job type: " + jobType.FullName);
                        job.ErrorMessage = "This job type is not supported.";
                        job.ChangeState(JobQueueState.Failed);
                        // An unsupported job type fails at once; it never enters Executing and no
                        // log is captured for it.
                        continue;
                    }

                    // store log entries in a variable, so that we can store it in the job state and serve it to the clients
                    var succeeded = false;
                    using (LogTapper.CaptureTo(job.CreateLogScope()))
                    {
                        job.ChangeState(JobQueueState.Executing);
                        // The dynamic casts pick the typed Execute overload at runtime from the
                        // job's concrete type, for example Execute(DeployPackageJob) on the
                        // deployment executor.
                        try
                        {
                            ((dynamic)jobExecutor).Execute((dynamic)job.Job);

                            succeeded = true;
                        }
                        catch (Exception ex)
                        {
                            log.Error("Error while executing job: " + ex.Message, ex);
                            job.ErrorMessage = ex.ToString();
                        }
                    }

                    // Exceptions are caught above, so any failure ends here as Failed, with
                    // ErrorMessage holding the full exception text.
                    job.ChangeState(succeeded ? JobQueueState.Succeeded : JobQueueState.Failed);
                }
            }
        }
    }
}
