/*
 * Console startup plumbing. Commands are registered in Autofac with a name, a description and
 * aliases as metadata. A processor picks one by the first argument, parses the rest as its options
 * and runs it. A host keeps the process alive either at a console or as a Windows service, and a
 * service installer drives sc. CommandModule registers the processor, host and installer, while
 * each command is added through RegisterCommand.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Autofac;
using Autofac.Builder;
using Autofac.Features.Metadata;
using log4net;
using Mono.Options;
using Octopus.Tentacle;
using Module = Autofac.Module;

namespace Octopus.Shared.Startup
{
    public interface ICommand
    {
        OptionSet Options { get; }
        void Execute();
    }

    public interface ICommandProcessor
    {
        void Process(string[] args);
    }

    public class CommandMetadata
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string[] Aliases { get; set; }
    }

    public static class CommandRegistrationExtensions
    {
        public static IRegistrationBuilder<T, ConcreteReflectionActivatorData, SingleRegistrationStyle> RegisterCommand<T>(this ContainerBuilder builder, string name, string description, params string[] aliases)
            where T : ICommand
        {
            // Autofac builds a CommandMetadata from these property values when the processor asks
            // for Meta of CommandMetadata. Aliases is never null, since params gives an empty
            // array. An alias of "" makes the command the one run when no argument is given.
            return builder.RegisterType<T>().As<ICommand>()
                .WithMetadata<CommandMetadata>(m => m.For(x => x.Name, name).For(x => x.Description, description).For(x => x.Aliases, aliases));
        }
    }

    /// <summary>
    /// Runs the command named by the first argument ("/agent", "-agent" or "agent"); no arguments
    /// picks the command with the "" alias.
    /// </summary>
    public class CommandProcessor : ICommandProcessor
    {
        readonly IEnumerable<Meta<Lazy<ICommand>, CommandMetadata>> commands;
        readonly ILog log;

        public CommandProcessor(IEnumerable<Meta<Lazy<ICommand>, CommandMetadata>> commands, ILog log)
        {
            this.commands = commands;
            this.log = log;
        }

        public void Process(string[] args)
        {
            // Only leading slashes and dashes are stripped, so "--agent", "/agent" and "agent" all
            // give "agent".
            var name = args.Length == 0 ? "" : args[0].TrimStart('/', '-');
            // Name and aliases are compared case-insensitively, and the first match in the
            // sequence wins. A duplicate name or alias therefore resolves to whichever command
            // comes first.
            var command = commands.FirstOrDefault(c => string.Equals(c.Metadata.Name, name, StringComparison.OrdinalIgnoreCase)
                                                       || c.Metadata.Aliases.Contains(name, StringComparer.OrdinalIgnoreCase));
            // An unknown name prints usage and returns without touching Environment.ExitCode.
            if (command == null)
            {
                Console.WriteLine("Usage: Tentacle <command> [options]");
                Console.WriteLine("Commands:");
                foreach (var c in commands)
                    Console.WriteLine("  {0,-12} {1}", c.Metadata.Name, c.Metadata.Description);
                return;
            }

            try
            {
                // Because of Lazy, only the chosen command is constructed, so the other commands'
                // dependencies are never resolved.
                var instance = command.Value.Value;
                // Parse runs the option callbacks before Execute, so Execute sees the option
                // values. Parse returns the arguments it did not match, and this discards them.
                instance.Options.Parse(args.Skip(1));
                instance.Execute();
            }
            catch (Exception ex)
            {
                // Any failure, including an OptionException from parsing, is logged with its stack
                // and turns into exit code 1 rather than an unhandled exception.
                log.Error(ex.Message, ex);
                Environment.ExitCode = 1;
            }
        }
    }

    public interface IHost
    {
        void RunConsoleWithPause(Action start);
        void RunServiceOrConsole(Action start);
    }

    public class Host : IHost
    {
        /// <summary>
        /// Environment.UserInteractive is false on Mono even in a terminal, so standard input that
        /// is not redirected counts as interactive too.
        /// </summary>
        static bool IsInteractive
        {
            get { return Environment.UserInteractive || !Console.IsInputRedirected; }
        }

        public void RunConsoleWithPause(Action start)
        {
            // start runs to completion first, so it must set up background work and return. The
            // pause after it is what keeps the process alive.
            start();
            if (IsInteractive)
            {
                Console.WriteLine("Running. Press <Enter> to stop.");
                Console.ReadLine();
            }
            else
            {
                // With no console to read from, the thread sleeps forever and the process ends
                // only by other means.
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void RunServiceOrConsole(Action start)
        {
            // A non-interactive process is handed to ServiceBase.Run, which blocks until the
            // service stops.
            if (IsInteractive)
                RunConsoleWithPause(start);
            else
                ServiceBase.Run(new ActionService(start));
        }

        class ActionService : ServiceBase
        {
            readonly Action start;

            public ActionService(Action start)
            {
                this.start = start;
            }

            protected override void OnStart(string[] args)
            {
                // OnStart must return promptly to the service manager, so start runs on its own
                // thread. As a background thread, it does not keep the process alive once the
                // service stops.
                new Thread(() => start()) { IsBackground = true }.Start();
            }
        }
    }

    public class ServiceOptions
    {
        public ServiceOptions(string name, Assembly assembly)
        {
            Name = name;
            Assembly = assembly;
        }

        public string Name { get; private set; }
        public Assembly Assembly { get; private set; }
        /// <summary>
        /// A null Description formats as an empty string in the sc description call.
        /// </summary>
        public string Description { get; set; }
    }

    public interface IServiceInstaller
    {
        void Install(ServiceOptions options);
        void Uninstall(string name);
    }

    /// <summary>
    /// Registers and removes Windows services through the service manager's command-line tool, sc.
    /// </summary>
    public class ServiceInstaller : IServiceInstaller
    {
        readonly ILog log;

        public ServiceInstaller(ILog log)
        {
            this.log = log;
        }

        public void Install(ServiceOptions options)
        {
            // sc needs the space after "binPath=" and "start="; the path is quoted in case it
            // holds spaces. With start= auto, the service starts at boot.
            Sc(string.Format("create \"{0}\" binPath= \"{1}\" start= auto", options.Name, options.Assembly.FullLocalPath()), true);
            Sc(string.Format("description \"{0}\" \"{1}\"", options.Name, options.Description), true);
            log.InfoFormat("Service '{0}' installed", options.Name);
        }

        public void Uninstall(string name)
        {
            // A service that is not running cannot be stopped; that is no reason to keep it.
            Sc(string.Format("stop \"{0}\"", name), false);
            Sc(string.Format("delete \"{0}\"", name), true);
            log.InfoFormat("Service '{0}' uninstalled", name);
        }

        void Sc(string arguments, bool mustSucceed)
        {
            var startInfo = new ProcessStartInfo("sc", arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = System.Diagnostics.Process.Start(startInfo))
            {
                // Both streams are read to the end before WaitForExit, and are joined for the
                // failure message or warning.
                var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode == 0) return;
                // When mustSucceed is false, a non-zero exit only logs sc's output as a warning,
                // as when stopping a service that is not running.
                if (mustSucceed)
                    throw new Exception(string.Format("sc {0} failed with exit code {1}: {2}", arguments, process.ExitCode, output.Trim()));
                log.Warn(output.Trim());
            }
        }
    }

    public class CommandModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<CommandProcessor>().As<ICommandProcessor>();
            builder.RegisterType<Host>().As<IHost>();
            builder.RegisterType<ServiceInstaller>().As<IServiceInstaller>();
        }
    }
}
