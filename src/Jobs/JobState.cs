/*
 * Holds a job's queue state in memory, and gives write and read access to its log file. The file
 * is opened for append with ReadWrite sharing, so ReadLog can return what has been written while a
 * CreateLogScope writer is still open. AutoFlush makes each write visible to readers at once.
 */
using System.IO;
using Octopus.Shared.Contracts;

namespace Octopus.Tentacle.Jobs
{
    /// <summary>
    /// A job's state as storage keeps it, with the file its log is captured into.
    /// </summary>
    public class JobState
    {
        readonly string logFile;

        public JobState(IJob job, string logFile) : this(job.Ticket, logFile)
        {
            Job = job;
        }

        public JobState(JobTicket ticket, string logFile)
        {
            this.logFile = logFile;
            State = JobQueueState.Queued;
        }

        public IJob Job { get; private set; }
        public JobQueueState State { get; private set; }
        public string ErrorMessage { get; set; }

        public void ChangeState(JobQueueState state)
        {
            State = state;
        }

        public TextWriter CreateLogScope()
        {
            return new StreamWriter(new FileStream(logFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
        }

        public string ReadLog()
        {
            // A job that has logged nothing yet has no file, and its log reads as empty.
            if (!File.Exists(logFile)) return string.Empty;
            using (var reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }
    }
}
