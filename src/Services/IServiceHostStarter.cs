/*
 * Declares a component with Start and Stop calls for hosted services.
 */
namespace Octopus.Tentacle.Services
{
	public interface IServiceHostStarter
	{
		void Start();
		void Stop();
	}
}
