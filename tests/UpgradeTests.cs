using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Octopus.Shared.Contracts;
using Octopus.Shared.Security;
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
                var portal = new CertificateStore().FindCertificate("cn=Octopus Portal");
                service.StartAsService();
                service.WaitForOutput("IPackageService listening on", 60);

                var package = AgentProcess.BuildPackage(Path.Combine(service.Folder, "packages"), "Octopus.Tentacle", "2.0.0.0", AppDomain.CurrentDomain.BaseDirectory);
                var packages = Caller.Program.Connect<IPackageService>(AgentProcess.Url, portal);
                packages.BeginUpload(new PackageMetadata("Octopus.Tentacle", "2.0.0.0") { Size = new FileInfo(package).Length });
                Caller.Program.Upload(packages, package);
                var jobs = Caller.Program.Connect<IJobService>(AgentProcess.Url, portal);
                var deployment = jobs.DeployPackage(new DeploymentRequest { Package = new PackageMetadata("Octopus.Tentacle", "2.0.0.0"), Variables = new System.Collections.Generic.List<Variable>() });
                AgentProcess.Until(() => jobs.CheckStatus(deployment).State == JobQueueState.Succeeded, 60, "the deployment");

                var upgrade = jobs.Upgrade();

                var newest = Path.Combine(service.Folder, "Applications", "Octopus.Tentacle.2.0.0.0", "Tentacle.exe");
                service.WaitForOutput("Latest Tentacle determined to be at: " + newest, 30);
                // A relaunch within 30 s of the first start waits 60 s before it starts the agent.
                AgentProcess.Until(() => Regex.Matches(service.Output, "IPackageService listening on").Count == 2, 120, "the new agent");
                Assert.Equal(JobQueueState.Succeeded, Caller.Program.Connect<IJobService>(AgentProcess.Url, portal).CheckStatus(upgrade).State);
            }
        }
    }
}
