/*
 * Declares the guardian's entry point, Start, and TentacleGuardian also has a Stop that sits
 * outside this interface.
 */
namespace Octopus.Tentacle.SuctionCup
{
    public interface ITentacleGuardian
    {
        void Start();
    }
}
