/*
 * Two log4net hooks: one feeds loggers into the Autofac container, the other copies one thread's
 * log events into a writer. Captures nest per thread, and disposing one restores the writer that
 * was active before it.
 */
using System;
using System.IO;
using System.Linq;
using Autofac;
using Autofac.Core;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Octopus.Shared.Diagnostics
{
    /// <summary>
    /// Configures log4net from the app config, and hands every class that takes an ILog a logger
    /// named after that class.
    /// </summary>
    public class LoggingModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            XmlConfigurator.Configure();
        }

        protected override void AttachToComponentRegistration(IComponentRegistry componentRegistry, IComponentRegistration registration)
        {
            // LimitType is the concrete type built, so a class resolved through an interface still
            // gets a logger named after the class.
            var type = registration.Activator.LimitType;
            registration.Preparing += (sender, e) =>
            {
                // The parameter is added just before each activation. It matches only constructor
                // parameters of type ILog, so all other parameters resolve as usual.
                e.Parameters = e.Parameters.Concat(new[]
                {
                    new ResolvedParameter((p, c) => p.ParameterType == typeof(ILog), (p, c) => LogManager.GetLogger(type))
                });
            };
        }
    }

    /// <summary>
    /// While the result of CaptureTo is not disposed, what is logged on the calling thread is also
    /// written to the given writer.
    /// </summary>
    public class LogTapper : AppenderSkeleton
    {
        /// <summary>
        /// ThreadStatic gives each thread its own target, null until that thread calls CaptureTo.
        /// Events from other threads are therefore written nowhere extra.
        /// </summary>
        [ThreadStatic] static TextWriter target;
        static readonly object Lock = new object();
        static bool attached;

        public static IDisposable CaptureTo(TextWriter writer)
        {
            lock (Lock)
            {
                // Under Lock, the appender is added to the root logger once per process. Later
                // calls only switch the calling thread's target.
                if (!attached)
                {
                    var tapper = new LogTapper { Layout = new PatternLayout("%date %-5level %message%newline") };
                    tapper.ActivateOptions();
                    ((Hierarchy)LogManager.GetRepository()).Root.AddAppender(tapper);
                    attached = true;
                }
            }
            // Keeping the previous target lets captures nest. Disposing the inner capture restores
            // the outer writer.
            var previous = target;
            target = writer;
            return new Capture(writer, previous);
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            // Append runs on the thread that logged, so target is that thread's writer. It is read
            // once into a local, and the flush makes each event visible at once.
            var writer = target;
            if (writer == null) return;
            RenderLoggingEvent(writer, loggingEvent);
            writer.Flush();
        }

        class Capture : IDisposable
        {
            readonly TextWriter writer;
            readonly TextWriter previous;

            public Capture(TextWriter writer, TextWriter previous)
            {
                this.writer = writer;
                this.previous = previous;
            }

            public void Dispose()
            {
                // Dispose also disposes the writer, so CaptureTo takes ownership of it. The target
                // is restored on the disposing thread, which must be the capturing thread for the
                // restore to land where the capture was set.
                target = previous;
                writer.Dispose();
            }
        }
    }
}
