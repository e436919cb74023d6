/*
 * Registers InternetInformationServer with Autofac under every interface it implements.
 */
using Autofac;
using Module = Autofac.Module;

namespace Octopus.Tentacle.Integration.Iis
{
    public class IisModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<InternetInformationServer>().AsImplementedInterfaces();
        }
    }
}
