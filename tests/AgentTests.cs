/*
 * Drives one running agent end to end over its WCF services: health, certificate refusal, upload,
 * deployment, job status and upload limits. AgentFixture starts the process once, and xUnit shares
 * it with every test in AgentTests. The Upload folder, the Applications folder and the job list
 * therefore carry over between tests, so each test uses its own package id. Every call connects
 * with Portal. Upload and Deploy are the two-step sequences (BeginUpload then the bytes,
 * DeployPackage then polling CheckStatus) that UpgradeTests also reuses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using Octopus.Shared.Contracts;
using Octopus.Shared.Security;
using Xunit;

namespace Tests
{
    public class AgentFixture : AgentProcess
    {
        public AgentFixture()
        {
            Start("agent");
            // Blocks until the agent prints that its package service listens, with a limit of 60,
            // so no test connects before the services are up.
            WaitForOutput("IPackageService listening on", 60);
        }
    }

    /// <summary>
    /// The agent as `Tentacle.exe agent` runs it, called over WCF as the central server calls it.
    /// </summary>
    public class AgentTests : IClassFixture<AgentFixture>
    {
        /// <summary>
        /// Looked up once by subject name in CertificateStore; the agent accepts this certificate,
        /// unlike the ones MakeCertificate creates, and UpgradeTests connects with it too.
        /// </summary>
        internal static readonly X509Certificate2 Portal = new CertificateStore().FindCertificate("cn=Octopus Portal");
        readonly AgentFixture agent;

        public AgentTests(AgentFixture agent)
        {
            this.agent = agent;
        }

        [Fact]
        public void HealthCheckReportsMachineUserAndFileVersion()
        {
            var health = Caller.Program.Connect<IHealthService>(AgentProcess.Url, Portal).CheckHealth();

            Assert.Equal(Environment.MachineName, health.MachineName);
            Assert.Equal(Environment.UserName, health.RunningAs);
            Assert.Equal("1.0.0.0", health.Version);
        }

        [Fact]
        public void CallerWithAnotherCertificateIsRefusedAndLogged()
        {
            // A fresh self-signed certificate the agent has never seen; any exception type counts
            // as refusal, hence ThrowsAny.
            var stranger = MakeCertificate("Stranger");

            Assert.ThrowsAny<Exception>(() => Caller.Program.Connect<IHealthService>(AgentProcess.Url, stranger).CheckHealth());
            // The refusal must also show in the agent's output, naming the stranger's subject,
            // within 10.
            agent.WaitForOutput("Refused a caller's certificate: CN=Stranger", 10);
        }

        [Fact]
        public void UploadedPackageIsDeployedWithScriptsInOrderThenSkippedUnlessForced()
        {
            // Each script appends its phase to order.txt; Deploy.ps1 also prints two variables,
            // using ${Target.Name} because PowerShell needs braces around a variable name
            // containing a dot.
            var package = Package("Web", "1.2.0",
                "PreDeploy.ps1", "Add-Content order.txt 'PreDeploy'",
                "Deploy.ps1", "Write-Output \"Greeting is $Greeting, target is ${Target.Name}\"\nAdd-Content order.txt 'Deploy'",
                "PostDeploy.ps1", "Add-Content order.txt 'PostDeploy'");
            // BeginUpload answers before any bytes arrive, so the first upload reads NotFound and
            // the repeat reads AlreadyExists; the stored file is named id.version.nupkg.
            Assert.Equal(PackageExistance.NotFound, Upload(package, "Web", "1.2.0"));
            Assert.True(File.Exists(Path.Combine(agent.Folder, "Upload", "Web.1.2.0.nupkg")));
            Assert.Equal(PackageExistance.AlreadyExists, Upload(package, "Web", "1.2.0"));

            var status = Deploy("Web", "1.2.0", new Variable("Greeting", "Hello"), new Variable("Target.Name", "Production"));

            Assert.Equal(JobQueueState.Succeeded, status.State);
            Assert.Contains("Greeting is Hello, target is Production", status.Log);
            var extracted = Path.Combine(agent.Folder, "Applications", "Web.1.2.0");
            // The scripts write order.txt by a relative name and it appears in the extracted
            // folder, where its lines prove the order PreDeploy, Deploy, PostDeploy; the package
            // file itself is not left beside them.
            Assert.Equal(new[] { "PreDeploy", "Deploy", "PostDeploy" }, File.ReadAllLines(Path.Combine(extracted, "order.txt")));
            Assert.Empty(Directory.GetFiles(extracted, "*.nupkg"));

            // A second deploy of the same id and version is skipped: the log says it is installed
            // and no script output appears.
            status = Deploy("Web", "1.2.0");
            Assert.Equal(JobQueueState.Succeeded, status.State);
            Assert.Contains("already been installed", status.Log);
            Assert.DoesNotContain("Greeting is", status.Log);

            // ForcePackageRedeployment set to True runs the scripts again, and they see the new
            // Greeting value.
            status = Deploy("Web", "1.2.0", new Variable("ForcePackageRedeployment", "True"), new Variable("Greeting", "Again"));
            Assert.Equal(JobQueueState.Succeeded, status.State);
            Assert.Contains("Greeting is Again", status.Log);
        }

        [Fact]
        public void FailingScriptOrUnparsableVersionFailsTheJobWithItsError()
        {
            var package = Package("Broken", "1.0.0", "Deploy.ps1", "Write-Output 'about to fail'\nexit 7");
            Upload(package, "Broken", "1.0.0");

            var status = Deploy("Broken", "1.0.0");

            // The job fails, the error names the script and its exit code 7, and output printed
            // before the exit stays in the log.
            Assert.Equal(JobQueueState.Failed, status.State);
            Assert.Contains("Deploy.ps1 returned a non-zero exit code: 7", status.ErrorMessage);
            Assert.Contains("about to fail", status.Log);

            // A version that cannot be parsed fails the job too, and the error quotes the bad
            // text.
            status = Deploy("Broken", "not-a-version");
            Assert.Equal(JobQueueState.Failed, status.State);
            Assert.Contains("not-a-version", status.ErrorMessage);
        }

        [Fact]
        public void CompletedOrUnknownJobReadsSucceeded()
        {
            var jobs = Caller.Program.Connect<IJobService>(AgentProcess.Url, Portal);
            // Missing was never uploaded, so this job can only end Failed; the wait below allows
            // 30.
            var ticket = jobs.DeployPackage(new DeploymentRequest { Package = new PackageMetadata("Missing", "1.0.0"), Variables = new List<Variable>() });
            AgentProcess.Until(() => jobs.CheckStatus(ticket).State == JobQueueState.Failed, 30, "the job to fail");

            jobs.CompleteJob(ticket);

            // Once completed, the ticket reads Succeeded, the same answer a ticket that was never
            // issued gets, so Succeeded from CheckStatus alone does not show that a job ran.
            Assert.Equal(JobQueueState.Succeeded, jobs.CheckStatus(ticket).State);
            Assert.Equal(JobQueueState.Succeeded, jobs.CheckStatus(new JobTicket(Guid.NewGuid())).State);
        }

        [Fact]
        public void UploadRefusesExtraBytesAndPathsOutsideTheUploadDirectory()
        {
            var packages = Caller.Program.Connect<IPackageService>(AgentProcess.Url, Portal);
            packages.BeginUpload(new PackageMetadata("Small", "1.0.0") { Size = 4 });
            // Size 4 is declared and 6 bytes are sent, so the service faults instead of writing
            // past the declared size.
            var tooMany = Assert.Throws<FaultException<ExceptionDetail>>(() => packages.UploadChunk(new byte[6]));
            Assert.Contains("more bytes than expected", tooMany.Message);

            // Short declares 10 bytes but gets only 4 before Next begins; the new BeginUpload is
            // accepted and the partial file stays on disk at 4 bytes.
            packages.BeginUpload(new PackageMetadata("Short", "1.0.0") { Size = 10 });
            packages.UploadChunk(new byte[4]);
            packages.BeginUpload(new PackageMetadata("Next", "1.0.0") { Size = 3 });
            packages.UploadChunk(new byte[3]);
            Assert.Equal(4, new FileInfo(Path.Combine(agent.Folder, "Upload", "Short.1.0.0.nupkg")).Length);
            Assert.Equal(3, new FileInfo(Path.Combine(agent.Folder, "Upload", "Next.1.0.0.nupkg")).Length);

            // An id with ../ segments would place the file above Upload, so BeginUpload faults.
            var outside = Assert.Throws<FaultException<ExceptionDetail>>(() => packages.BeginUpload(new PackageMetadata("../../Escape", "1.0.0")));
            Assert.Contains("outside the upload directory", outside.Message);
        }

        /// <summary>
        /// Size comes from the file's length, so the agent expects exactly the bytes
        /// Caller.Program.Upload then sends; the returned value is what BeginUpload said before the
        /// upload, not after it.
        /// </summary>
        internal static PackageExistance Upload(string file, string id, string version)
        {
            var packages = Caller.Program.Connect<IPackageService>(AgentProcess.Url, Portal);
            var existance = packages.BeginUpload(new PackageMetadata(id, version) { Size = new FileInfo(file).Length });
            Caller.Program.Upload(packages, file);
            return existance;
        }

        internal static JobStatus Deploy(string id, string version, params Variable[] variables)
        {
            var jobs = Caller.Program.Connect<IJobService>(AgentProcess.Url, Portal);
            var ticket = jobs.DeployPackage(new DeploymentRequest { Package = new PackageMetadata(id, version), Variables = variables.ToList() });
            JobStatus status = null;
            // Polls until State passes Executing, which relies on the enum placing Succeeded and
            // Failed after Executing; the assignment inside the lambda keeps the last status read,
            // and that is what the caller gets.
            AgentProcess.Until(() => (status = jobs.CheckStatus(ticket)).State > JobQueueState.Executing, 60, "the deployment to end");
            return status;
        }

        /// <summary>
        /// namesAndTexts alternates file name and content, so its length must be even; the files go
        /// into content-&lt;id&gt; under the agent folder, which a second call with the same id
        /// reuses, and BuildPackage returns the path of the package it writes under packages.
        /// </summary>
        string Package(string id, string version, params string[] namesAndTexts)
        {
            var content = Path.Combine(agent.Folder, "content-" + id);
            Directory.CreateDirectory(content);
            for (var i = 0; i < namesAndTexts.Length; i += 2)
                File.WriteAllText(Path.Combine(content, namesAndTexts[i]), namesAndTexts[i + 1]);
            return AgentProcess.BuildPackage(Path.Combine(agent.Folder, "packages"), id, version, content);
        }

        X509Certificate2 MakeCertificate(string name)
        {
            var file = Path.Combine(agent.Folder, name);
            // Creates an RSA key and a self-signed certificate with subject CN=name, valid for one
            // day, with the key left unencrypted (-nodes).
            Shell("openssl", string.Format("req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN={0} -keyout {1}.key -out {1}.crt", name, file));
            // Bundles key and certificate into a .pfx protected by the password test, which the
            // next line needs to load it; the SHA1 and 3DES options replace openssl's default
            // encryption and MAC choices.
            Shell("openssl", string.Format("pkcs12 -export -in {0}.crt -inkey {0}.key -out {0}.pfx -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 -passout pass:test", file));
            return new X509Certificate2(file + ".pfx", "test");
        }

        static void Shell(string program, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                // Standard error is read to the end before WaitForExit, so a child that fills the
                // redirected pipe cannot block while the test waits for it to exit.
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                // Any nonzero exit from openssl fails the test at once.
                Assert.Equal(0, process.ExitCode);
            }
        }
    }
}
