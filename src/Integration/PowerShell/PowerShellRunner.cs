/*
 * Writes a bootstrap .ps1 under a random name in the temp folder, so concurrent runs never share
 * one. Runs it hidden and non-interactive, and returns the exit code with stdout and stderr
 * interleaved in arrival order. The bootstrap is deleted in finally, whether the run succeeds or
 * throws.
 */
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Octopus.Tentacle.Integration.PowerShell
{
    /// <summary>
    /// Runs a script with powershell.exe through a bootstrap script that first sets the variables,
    /// then dot-sources the script and exits with its exit code.
    /// </summary>
    public class PowerShellRunner : IPowerShell
    {
        public PowerShellExecutionResult Execute(PowerShellArguments arguments)
        {
            var bootstrap = new StringBuilder();
            foreach (var variable in arguments.Variables)
            {
                // The braced form ${name} lets a name hold any character. Inside the braces a
                // backtick escapes, so backticks are doubled first and only then is } turned into
                // `}. Values sit in single quotes, where '' is the only escape, so O'Brien becomes
                // 'O''Brien'. A null value becomes ''.
                bootstrap.AppendFormat("${{{0}}} = '{1}'", variable.Key.Replace("`", "``").Replace("}", "`}"), (variable.Value ?? "").Replace("'", "''")).AppendLine();
            }
            // Dot-sourcing runs the script in the bootstrap's scope, so it sees the variables
            // above. GetFullPath resolves a relative path against this process's current
            // directory, not against WorkingDirectory.
            bootstrap.AppendFormat(". '{0}'", Path.GetFullPath(arguments.Script).Replace("'", "''")).AppendLine();
            bootstrap.AppendLine("exit $LASTEXITCODE");

            var bootstrapFile = Path.Combine(Path.GetTempPath(), "Bootstrap." + Path.GetRandomFileName() + ".ps1");
            File.WriteAllText(bootstrapFile, bootstrap.ToString());
            try
            {
                var startInfo = new ProcessStartInfo("powershell.exe", string.Format("-NoProfile -NonInteractive -ExecutionPolicy Unrestricted -File \"{0}\"", bootstrapFile))
                {
                    WorkingDirectory = arguments.WorkingDirectory,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };

                var output = new StringBuilder();
                using (var process = new Process { StartInfo = startInfo })
                {
                    // Both streams share one handler that runs on pool threads, so appends are
                    // locked. A null Data marks end of stream and is dropped.
                    DataReceivedEventHandler append = (sender, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                    process.OutputDataReceived += append;
                    process.ErrorDataReceived += append;
                    process.Start();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    // Parameterless WaitForExit also waits for the asynchronous reads to reach end
                    // of stream, so output is complete here.
                    process.WaitForExit();
                    return new PowerShellExecutionResult(process.ExitCode, output.ToString());
                }
            }
            finally
            {
                File.Delete(bootstrapFile);
            }
        }
    }
}
