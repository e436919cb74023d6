/*
 * Describes one package deployment: its ticket, the package metadata and the variable list. The
 * queue looks up an executor by this type, and that executor installs the package and runs the
 * conventions.
 */
using System;
using System.Collections.Generic;
using Octopus.Shared.Contracts;

namespace Octopus.Tentacle.Jobs.Deployment
{
    public class DeployPackageJob : IJob
    {
        readonly JobTicket ticket;
        readonly PackageMetadata package;
        readonly IList<Variable> variables;

        public DeployPackageJob(JobTicket ticket, PackageMetadata package, IList<Variable> variables)
        {
            this.ticket = ticket;
            this.package = package;
            this.variables = variables;
        }

        public JobTicket Ticket 
        {
            get { return ticket; }
        }

        public IList<Variable> Variables
        {
            get { return variables; }
        }

        public PackageMetadata Package
        {
            get { return package; }
        }

        /// <summary>
        /// Package must be non-null here, or formatting the text throws.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Deploy package: {0}, version {1}", Package.PackageId, Package.Version);
        }
    }
}
