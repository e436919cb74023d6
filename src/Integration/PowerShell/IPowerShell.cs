/*
 * Declares a single call that runs PowerShell from the given arguments and returns its execution
 * result.
 */
namespace Octopus.Tentacle.Integration.PowerShell
{
    public interface IPowerShell
    {
        PowerShellExecutionResult Execute(PowerShellArguments arguments);
    }
}
