/*
 * Registers UpgradeJobExecutor as an IJobExecutor keyed by the UpgradeJob type, for resolving by
 * that key.
 */
using Autofac;

namespace Octopus.Tentacle.Jobs.Upgrade
{
    public class UpgradeModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<UpgradeJobExecutor>().Keyed<IJobExecutor>(typeof(UpgradeJob));
        }
    }
}
