namespace Octopus.Tentacle.Jobs
{
    /// <summary>
    /// What the job queue looks executors up as, keyed by the job type they execute.
    /// </summary>
    public interface IJobExecutor
    {
    }
}
