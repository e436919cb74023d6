/*
 * Configures the PowerShellConvention base with the script name PreDeploy.ps1 and the
 * PreDeployScript priority, 0.
 */
namespace Octopus.Tentacle.Conventions
{
    public class PowerShellPreDeployScript : PowerShellConvention
    {
        public PowerShellPreDeployScript() : base("PreDeploy.ps1") { }

        public override int Priority
        {
            get { return ConventionPriority.PreDeployScript; }
        }
    }
}
