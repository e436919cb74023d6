/*
 * Configures the PowerShellConvention base with the script name PostDeploy.ps1 and the
 * PostDeployScript priority, 10000.
 */
namespace Octopus.Tentacle.Conventions
{
    public class PowerShellPostDeployScript : PowerShellConvention
    {
        public PowerShellPostDeployScript() : base("PostDeploy.ps1") { }

        public override int Priority
        {
            get { return ConventionPriority.PostDeployScript; }
        }
    }
}
