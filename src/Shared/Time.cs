/*
 * Injectable wrappers for sleeping and for the current UTC time, registered by TimeModule. Code
 * that takes ISleep and IClock can be given other implementations in place of Thread.Sleep and
 * DateTime.UtcNow.
 */
using System;
using System.Threading;
using Autofac;

namespace Octopus.Shared.Time
{
    public interface ISleep
    {
        void For(int milliseconds);
    }

    public interface IClock
    {
        DateTime GetUtcTime();
    }

    public class Sleep : ISleep
    {
        public void For(int milliseconds)
        {
            // Blocks the calling thread. 0 only yields the rest of the time slice, -1 never
            // returns, and any other negative value throws.
            Thread.Sleep(milliseconds);
        }
    }

    public class SystemClock : IClock
    {
        public DateTime GetUtcTime()
        {
            return DateTime.UtcNow;
        }
    }

    public class TimeModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<Sleep>().As<ISleep>();
            builder.RegisterType<SystemClock>().As<IClock>();
        }
    }
}
