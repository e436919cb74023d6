/*
 * Declares starting an executable with arguments and returning a handle that reports whether it
 * has exited.
 */
namespace Octopus.Tentacle.SuctionCup
{
    public interface ILaunchProcesses
    {
        IProcess Start(string executableName, params string[] arguments);
    }
}
