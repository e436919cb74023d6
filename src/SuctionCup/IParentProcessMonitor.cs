/*
 * Declares a monitor that has a single Start call.
 */
namespace Octopus.Tentacle.SuctionCup
{
    public interface IParentProcessMonitor
    {
        void Start();
    }
}
