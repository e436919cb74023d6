/*
 * Registers HealthService with Autofac both as itself and as IHealthService, with property
 * injection and a new instance for each resolve.
 */
using Autofac;
using Octopus.Shared.Contracts;
using Module = Autofac.Module;

namespace Octopus.Tentacle.Health
{
    public class HealthModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<HealthService>().AsSelf().As<IHealthService>().PropertiesAutowired().InstancePerDependency();
        }
    }
}
