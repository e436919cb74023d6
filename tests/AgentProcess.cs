using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using NuGet;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A copy of the built program in a folder of its own, so that its Logs, Upload and
    /// Applications folders start empty, and the processes started from it.
    /// </summary>
    public class AgentProcess : IDisposable
    {
        public const string Url = "http://localhost:10933/";
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "agent-test-" + Guid.NewGuid().ToString("N"));
        readonly StringBuilder output = new StringBuilder();
        Process process;

        public AgentProcess()
        {
            var built = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Folder);
            foreach (var file in Directory.GetFiles(built))
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
        }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        /// <summary>
        /// Runs the program with mono and waits for the exit code.
        /// </summary>
        public int Run(params string[] args)
        {
            var p = Start(args);
            p.WaitForExit();
            return p.ExitCode;
        }

        public Process Start(params string[] args)
        {
            return StartProgram("mono", "\"" + Path.Combine(Folder, "Tentacle.exe") + "\" " + string.Join(" ", args));
        }

        /// <summary>
        /// Runs the program with no arguments under mono-service, as the installed service starts it.
        /// </summary>
        public Process StartAsService()
        {
            return StartProgram("mono-service", string.Format("--no-daemon -l:{0}/service.lock -d:{0} {0}/Tentacle.exe", Folder));
        }

        Process StartProgram(string program, string arguments)
        {
            var startInfo = new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Folder
            };
            process = new Process { StartInfo = startInfo };
            DataReceivedEventHandler append = (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            process.OutputDataReceived += append;
            process.ErrorDataReceived += append;
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        public void WaitForOutput(string text, int seconds)
        {
            Until(() => Output.Contains(text), seconds, "'" + text + "' in the output:\n" + Output);
        }

        public static void Until(Func<bool> condition, int seconds, string what)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) throw new TimeoutException("Waited in vain for " + what);
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// A package holding the files of contentFolder at its root.
        /// </summary>
        public static string BuildPackage(string outputDirectory, string id, string version, string contentFolder)
        {
            var builder = new PackageBuilder { Id = id, Version = new SemanticVersion(version), Description = "test" };
            builder.Authors.Add("test");
            foreach (var file in Directory.GetFiles(contentFolder))
                builder.Files.Add(new PhysicalPackageFile { SourcePath = file, TargetPath = Path.GetFileName(file) });
            Directory.CreateDirectory(outputDirectory);
            var path = Path.Combine(outputDirectory, id + "." + version + ".nupkg");
            using (var stream = File.Create(path))
                builder.Save(stream);
            return path;
        }

        public void Dispose()
        {
            // Ends every process started from this folder: the guardian and the agents it launched.
            // Waits for them to end, so that the next test finds the port free.
            Until(() => Pkill() == 1, 10, "the processes to end");
            Directory.Delete(Folder, true);
        }

        int Pkill()
        {
            using (var pkill = Process.Start("pkill", "-f " + Folder))
            {
                pkill.WaitForExit();
                return pkill.ExitCode;
            }
        }
    }
}
