/*
 * Declares a post-deployment step that receives a ConventionContext and reports an integer
 * Priority.
 */
namespace Octopus.Tentacle.Conventions
{
    public interface IConvention
    {
        int Priority { get; }
        void AfterDeployment(ConventionContext context);
    }
}
