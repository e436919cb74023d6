/*
 * Registers ServiceHostStarter once for the container, resolvable as IServiceHostStarter and as
 * itself, with its port taken from PortNumber.
 */
using Autofac;
using log4net;
using Octopus.Shared.Security;

namespace Octopus.Tentacle.Services
{
	public class ServicesModule : Module
	{
		public int PortNumber { get; set; }

	    protected override void Load(ContainerBuilder builder)
	    {
	        builder.RegisterType<ServiceHostStarter>().As<IServiceHostStarter>().WithParameter("port", PortNumber).SingleInstance().AsSelf();
	    }
	}
}
