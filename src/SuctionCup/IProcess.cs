/*
 * Declares a started process that exposes only whether it has exited.
 */
namespace Octopus.Tentacle.SuctionCup
{
    public interface IProcess
    {
        bool HasExited { get; }
    }
}
