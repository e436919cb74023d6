/*
 * Configures the PowerShellConvention base with the script name Deploy.ps1 and the DeployScript
 * priority, 2000.
 */
namespace Octopus.Tentacle.Conventions
{
    public class PowerShellDeployScript : PowerShellConvention
    {
        public PowerShellDeployScript() : base("Deploy.ps1") { }

        public override int Priority
        {
            get { return ConventionPriority.DeployScript; }
        }
    }
}
