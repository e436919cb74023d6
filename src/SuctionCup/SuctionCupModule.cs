/*
 * Registers the process launcher, the guardian and the parent monitor under their interfaces,
 * using Autofac's default lifetime of a new instance for each resolve.
 */
using Autofac;

namespace Octopus.Tentacle.SuctionCup
{
    public class SuctionCupModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterType<ProcessLauncher>().As<ILaunchProcesses>();
            builder.RegisterType<TentacleGuardian>().As<ITentacleGuardian>();
            builder.RegisterType<ParentProcessMonitor>().As<IParentProcessMonitor>();
        }
    }
}
