using System;
using System.IO;
using System.Text.RegularExpressions;
using Octopus.Shared.Contracts;
using Xunit;

namespace Tests
{
    public class UpgradeTests
    {
        [Fact]
        public void UpgradeEndsTheAgentAndTheGuardianStartsTheNewestInstalledCopy()
        {
            using (var service = new AgentProcess())
            {
                service.StartAsService();
                service.WaitForOutput("IPackageService listening on", 60);

                // The package is the test's own base directory, so the upgraded agent is the same
                // code under a higher version number.
                var package = AgentProcess.BuildPackage(Path.Combine(service.Folder, "packages"), "Octopus.Tentacle", "2.0.0.0", AppDomain.CurrentDomain.BaseDirectory);
                AgentTests.Upload(package, "Octopus.Tentacle", "2.0.0.0");
                Assert.Equal(JobQueueState.Succeeded, AgentTests.Deploy("Octopus.Tentacle", "2.0.0.0").State);
                var jobs = Caller.Program.Connect<IJobService>(AgentProcess.Url, AgentTests.Portal);

                var upgrade = jobs.Upgrade();

                var newest = Path.Combine(service.Folder, "Applications", "Octopus.Tentacle.2.0.0.0", "Tentacle.exe");
                // The guardian logs the path it chose, which shows the deployed copy was picked
                // over the running one.
                service.WaitForOutput("Latest Tentacle determined to be at: " + newest, 30);
                // A relaunch within 30 s of the first start waits 60 s before it starts the agent.
                AgentProcess.Until(() => Regex.Matches(service.Output, "IPackageService listening on").Count == 2, 120, "the new agent");
                // The new agent answers this check, and a ticket an agent has never seen also
                // reads Succeeded, as CompletedOrUnknownJobReadsSucceeded shows.
                Assert.Equal(JobQueueState.Succeeded, jobs.CheckStatus(upgrade).State);
            }
        }
    }
}
