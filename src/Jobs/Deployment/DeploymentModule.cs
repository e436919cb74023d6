/*
 * Registers DeployPackageJobExecutor as an IJobExecutor keyed by the DeployPackageJob type,
 * resolvable by that key.
 */
using Autofac;

namespace Octopus.Tentacle.Jobs.Deployment
{
    public class DeploymentModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<DeployPackageJobExecutor>().Keyed<IJobExecutor>(typeof(DeployPackageJob));
        }
    }
}
