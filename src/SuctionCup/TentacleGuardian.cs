/*
 * Keeps an agent process running. Every five seconds it checks the last launched agent, and if
 * there is none or it has exited, it locates the latest Tentacle and starts it with /agent. Time
 * and sleeping go through IClock and ISleep. A restart within 30 seconds of the previous start
 * adds a 60-second wait, and an exited agent is disposed before its replacement starts.
 */
using System;
using log4net;
using Octopus.Shared.Time;
using Octopus.Tentacle.Packages;

namespace Octopus.Tentacle.SuctionCup
{
    public class TentacleGuardian : ITentacleGuardian
    {
        private readonly ILog log;
        private readonly ISleep sleep;
        private readonly IClock clock;
        private readonly ILocateLatestTentacle locator;
        private readonly ILaunchProcesses launcher;
        /// <summary>
        /// Stop sets this flag, but Start blocks in its loop, so Stop has to be called from another
        /// thread to end that loop.
        /// </summary>
        private bool stopped;

        public TentacleGuardian(ISleep sleep, IClock clock, ILocateLatestTentacle locator, ILaunchProcesses launcher, ILog log)
        {
            this.log = log;
            this.sleep = sleep;
            this.clock = clock;
            this.locator = locator;
            this.launcher = launcher;
        }

        public void Stop()
        {
            stopped = true;
        }

        public void Start()
        {
            // Start resets the flag, so Stop only takes effect when called during the loop. Stop
            // is noticed within one 5-second sleep, or after the 60-second backoff, and no agent is
            // launched after it.
            stopped = false;
            IProcess agent = null;
            // MinValue makes the elapsed time before the first launch very large, so the 30-second
            // check never delays the first start.
            var lastAgentStart = DateTime.MinValue;

            while (!stopped)
            {
                sleep.For(5000);

                if (agent == null || agent.HasExited)
                {
                    log.InfoFormat("The Tentacle agent process does not appear to be running. Locating the latest Tentacle package.");
                    
                    var latestTentacle = locator.FindLatestTentacle();
                    log.InfoFormat("Latest Tentacle determined to be at: {0}", latestTentacle);

                    var now = clock.GetUtcTime();
                    // For example, an agent started at 10:00:00 and found exited at 10:00:20 gives
                    // 20 seconds, which is under 30, so the guardian waits a further 60 seconds
                    // before it relaunches.
                    if ((now - lastAgentStart).TotalSeconds < 30)
                    {
                        log.Warn("The Tentacle process needed to be restarted within 30 seconds of first being started, suggesting it crashed quickly. Please check the logs on the Tentacle server if this continues.");
                        sleep.For(60000);
                    }

                    // Only handles that implement IDisposable, such as ProcessWrapper, are
                    // disposed here, because the IProcess interface does not require it.
                    var exitedAgent = agent as IDisposable;
                    if (exitedAgent != null)
                        exitedAgent.Dispose();
                    if (stopped)
                        break;

                    agent = launcher.Start(latestTentacle, "/agent");
                    lastAgentStart = clock.GetUtcTime();
                }
            }
        }
    }
}
