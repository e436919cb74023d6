/*
 * Declares a lookup that returns where the latest Tentacle is found, which TentacleGuardian
 * launches as an executable.
 */
namespace Octopus.Tentacle.Packages
{
    public interface ILocateLatestTentacle
    {
        string FindLatestTentacle();
    }
}
