/*
 * Registers the job queue and the in-memory storage as singletons and the job service per
 * dependency, so every service instance shares one queue and one set of job states.
 */
using System.IO;
using Autofac;
using Octopus.Shared.Contracts;
using Octopus.Shared.Startup;
using Octopus.Shared.Util;

namespace Octopus.Tentacle.Jobs
{
    public class JobsModule : Module
    {
        public string LogsDirectory { get; set; }

        protected override void Load(ContainerBuilder builder)
        {
            // The logs directory is made absolute and created here, before storage receives it as
            // its constructor argument.
            LogsDirectory = PathHelper.MakeRelativePathAbsolute(LogsDirectory);
            Directory.CreateDirectory(LogsDirectory);

            builder.RegisterType<JobQueue>().As<IJobQueue>().SingleInstance();
            builder.RegisterType<InMemoryJobStorage>().As<IJobStorage>().SingleInstance().WithParameter("logsDirectory", LogsDirectory);

            builder.RegisterType<JobService>().AsSelf().As<IJobService>().PropertiesAutowired(PropertyWiringOptions.None)
                   .InstancePerDependency();
        }
    }
}
