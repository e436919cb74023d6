/*
 * Answers health checks with the machine name, the user the process runs as, and the
 * GetFileVersion result for the executing assembly, logging each request at debug level.
 */
using System;
using System.Reflection;
using log4net;
using Octopus.Shared.Contracts;

namespace Octopus.Tentacle.Health
{
    public class HealthService : IHealthService
    {
        readonly ILog log;

        public HealthService(ILog log)
        {
            this.log = log;
        }

        public HealthResult CheckHealth()
        {
            log.Debug("Health checkup requested");
            return new HealthResult()
            {
                MachineName = Environment.MachineName,
                RunningAs = Environment.UserName,
                Version = Assembly.GetExecutingAssembly().GetFileVersion()
            };
        }
    }
}
