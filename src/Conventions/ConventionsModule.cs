/*
 * Registers the deployment conventions with Autofac. Assembly types are registered as IConvention
 * with property injection, alongside the PowerShell runner and file system they may depend on.
 */
using Autofac;
using Module = Autofac.Module;

namespace Octopus.Tentacle.Conventions
{
    public class ConventionsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<Integration.PowerShell.PowerShellRunner>()
                .As<Integration.PowerShell.IPowerShell>();

            builder.RegisterAssemblyTypes(GetType().Assembly).As<IConvention>().PropertiesAutowired();
            
            builder.RegisterType<SimpleFileSystem.FileSystem>().As<SimpleFileSystem.IFileSystem>();
        }
    }
}
