using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// `Tentacle.exe install` and `uninstall` through the sc stand-in on PATH (see build.sh).
    /// </summary>
    public class ServiceCommandTests : IDisposable
    {
        readonly AgentProcess program = new AgentProcess();
        readonly string services;

        public ServiceCommandTests()
        {
            services = Path.Combine(program.Folder, "services.txt");
            // Set on the test process so that the programs it starts see the same file.
            Environment.SetEnvironmentVariable("SC_SERVICES", services);
        }

        [Fact]
        public void InstallAndUninstallTrimTheNameAndFallBackToTheDefaultWhenBlank()
        {
            Assert.Equal(0, program.Run("install", "--serviceName=\"  Web Agent \""));
            // A name of only spaces trims to empty and falls back to Octopus Tentacle.
            Assert.Equal(0, program.Run("install", "--serviceName=\" \""));

            var lines = File.ReadAllLines(services).Select(l => l.Split('\t')).ToList();
            Assert.Equal(new[] { "Web Agent", "Octopus Tentacle" }, lines.Select(l => l[0]));
            Assert.All(lines, l => Assert.Equal(Path.Combine(program.Folder, "Tentacle.exe"), l[1]));
            Assert.All(lines, l => Assert.Equal("auto", l[2]));
            Assert.All(lines, l => Assert.Equal("An agent for executing deployment jobs on this server.", l[3]));

            Assert.Equal(0, program.Run("uninstall", "--serviceName=\" Web Agent\""));
            // The slash form with no name removes the service with the default name.
            Assert.Equal(0, program.Run("/uninstall"));
            Assert.Empty(File.ReadAllLines(services));
        }

        [Fact]
        public void ServiceManagerFailuresReachTheUser()
        {
            Assert.Equal(1, program.Run("uninstall", "--serviceName=Never"));
            // The service manager's message and a nonzero exit code of 1 reach the caller.
            Assert.Contains("The specified service does not exist", program.Output);

            // The first install's result is not checked; only the duplicate must fail.
            program.Run("install");
            Assert.Equal(1, program.Run("install"));
            Assert.Contains("The specified service already exists", program.Output);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SC_SERVICES", null);
            program.Dispose();
        }
    }
}
