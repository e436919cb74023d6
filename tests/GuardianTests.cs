/*
 * Tests TentacleGuardian and TentacleBootstrapperLocator against a scratch folder of installed
 * package directories, with time, sleeping and process launching replaced by Fakes. xUnit builds a
 * new instance per test, so each test gets its own installed-<guid> folder, which Dispose removes.
 * Locator() builds the real lookup chain each time: a TentacleBootstrapperLocator over an
 * InstalledPackageRepository on the real file system, rooted at that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Octopus.Shared.Time;
using Octopus.Tentacle.Packages;
using Octopus.Tentacle.SuctionCup;
using SimpleFileSystem;
using Xunit;

namespace Tests
{
    public class GuardianTests : IDisposable
    {
        readonly string installed = Path.Combine(Path.GetTempPath(), "installed-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The test run's own base directory, where the locator's fallback Tentacle.exe is
        /// expected.
        /// </summary>
        readonly string current = AppDomain.CurrentDomain.BaseDirectory;

        public GuardianTests()
        {
            Directory.CreateDirectory(installed);
        }

        [Fact]
        public void GuardianRelaunchesTheNewestCopyAndWaitsAfterAQuickCrash()
        {
            Install("Octopus.Tentacle.1.5.0.0", "Octopus.Tentacle.2.0.0.0", "Other.9.0.0");
            var fakes = new Fakes();
            var guardian = new TentacleGuardian(fakes, fakes, Locator(), fakes, log4net.LogManager.GetLogger("test"));
            // Set after construction because Fakes needs the guardian in order to stop it, and the
            // guardian needs Fakes to be built.
            fakes.Guardian = guardian;

            guardian.Start();

            var newest = Path.Combine(installed, "Octopus.Tentacle.2.0.0.0", "Tentacle.exe");
            // Two launches, both of the newest copy with /agent: one at start and one after the
            // fake process is seen to have exited.
            Assert.Equal(new[] { newest + " /agent", newest + " /agent" }, fakes.Launched);
            // 5 s between checks; the relaunch 10 s after the first start waits 60 s first; no
            // agent is launched after the stop.
            Assert.Equal(new[] { 5000, 5000, 60000, 5000, 60000 }, fakes.Slept);
        }

        [Fact]
        public void LocatorPicksTheHighestVersionOrTheRunningCopyWhenNewerOrNoneIsInstalled()
        {
            var running = Path.Combine(current, "Tentacle.exe");
            // With nothing installed, the locator falls back to Tentacle.exe beside the running
            // tests, given as a full path.
            Assert.Equal(Path.GetFullPath(running), Locator().FindLatestTentacle());

            Install("Octopus.Tentacle.0.9.0.0", "Other.5.0.0");
            Assert.Equal(Path.GetFullPath(running), Locator().FindLatestTentacle());

            Install("Octopus.Tentacle.2.0.0.0", "Octopus.Tentacle.10.0.0.0");
            Assert.Equal(Path.Combine(installed, "Octopus.Tentacle.10.0.0.0", "Tentacle.exe"), Locator().FindLatestTentacle());
        }

        TentacleBootstrapperLocator Locator()
        {
            return new TentacleBootstrapperLocator(new InstalledPackageRepository(new FileSystem(), installed));
        }

        void Install(params string[] folders)
        {
            foreach (var folder in folders)
                Directory.CreateDirectory(Path.Combine(installed, folder));
        }

        public void Dispose()
        {
            Directory.Delete(installed, true);
        }

        /// <summary>
        /// Sleep, clock and launcher: each launched agent has exited by the next check; the clock
        /// moves 10 s a reading; the guardian is stopped on the fourth sleep.
        /// </summary>
        class Fakes : ISleep, IClock, ILaunchProcesses, IProcess
        {
            public readonly List<int> Slept = new List<int>();
            public readonly List<string> Launched = new List<string>();
            public TentacleGuardian Guardian;
            /// <summary>
            /// Each reading is 10 s after the previous one, however long the fake sleeps were.
            /// </summary>
            DateTime now = new DateTime(2026, 1, 1);

            public void For(int milliseconds)
            {
                Slept.Add(milliseconds);
                // Stopping from inside a sleep is how the test ends the guardian's loop; the fifth
                // recorded sleep still comes after this call.
                if (Slept.Count == 4) Guardian.Stop();
            }

            public DateTime GetUtcTime()
            {
                // Advances before returning, so even the first reading is 10 s past the start
                // value.
                return now = now.AddSeconds(10);
            }

            public IProcess Start(string executableName, params string[] arguments)
            {
                Launched.Add(executableName + " " + string.Join(" ", arguments));
                // Returns itself as the process; HasExited is always true, so every check finds
                // the agent gone.
                return this;
            }

            public bool HasExited
            {
                get { return true; }
            }
        }
    }
}
