namespace Octopus.Tentacle.Jobs
{
    /// <summary>
    /// Being contravariant, one executor of a base job type can serve any job type derived from it.
    /// </summary>
    public interface IJobExecutor<in TJob> : IJobExecutor
        where TJob : IJob
    {
        /// <summary>
        /// Executes the job on the same thread as the caller.
        /// </summary>
        /// <param name="job">The job to execute.</param>
        void Execute(TJob job);
    }
}
