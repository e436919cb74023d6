/*
 * Holds a PowerShell run's exit code and captured output, both fixed at construction. Deriving
 * from MarshalByRefObject lets code in another application domain read them through a proxy.
 */
using System;

namespace Octopus.Tentacle.Integration.PowerShell
{
    public class PowerShellExecutionResult : MarshalByRefObject
    {
        readonly int exitCode;
        readonly string output;

        public PowerShellExecutionResult(int exitCode, string output)
        {
            this.exitCode = exitCode;
            this.output = output;
        }

        public int ExitCode
        {
            get { return exitCode; }
        }

        public string Output
        {
            get { return output; }
        }
    }
}
