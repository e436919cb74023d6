/*
 * Starts processes through System.Diagnostics and wraps each one, so callers see only HasExited,
 * and Dispose releases the underlying Process.
 */
using System;
using System.Diagnostics;

namespace Octopus.Tentacle.SuctionCup
{
    public class ProcessLauncher : ILaunchProcesses
    {
        public IProcess Start(string executableName, params string[] arguments)
        {
            // Arguments are joined with single spaces and are not quoted, so an argument that
            // contains a space reaches the process as several arguments.
            var startInfo = new ProcessStartInfo(executableName, string.Join(" ", arguments));
            var process = Process.Start(startInfo);
            return new ProcessWrapper(process);
        }
    }

    public class ProcessWrapper : IProcess, IDisposable
    {
        private readonly Process process;

        public ProcessWrapper(Process process)
        {
            this.process = process;
        }

        public bool HasExited { get { return process.HasExited; } }

        public void Dispose()
        {
            process.Dispose();
        }
    }
}
