using System.Collections.Generic;

namespace Octopus.Tentacle.Integration.PowerShell
{
    public class PowerShellArguments
    {
        public string Script { get; set; }
        public string WorkingDirectory { get; set; }

        /// <summary>
        /// Set as PowerShell variables before the script runs.
        /// </summary>
        public IDictionary<string, string> Variables { get; set; }
    }
}
