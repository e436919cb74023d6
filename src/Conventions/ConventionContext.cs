/*
 * Carries the state that one deployment's conventions share: the package metadata, the directory
 * of the package contents, and its variables.
 */
using System.Collections.Generic;
using Octopus.Shared.Contracts;

namespace Octopus.Tentacle.Conventions
{
    public class ConventionContext
    {
        private readonly PackageMetadata package;
        private readonly VariableDictionary variables;

        /// <summary>
        /// Convenience overload that passes an empty variable list, so Variables is never null.
        /// </summary>
        public ConventionContext(PackageMetadata package, string directoryPath)
            : this(package, directoryPath, new List<Variable>())
        {
        }

        public ConventionContext(PackageMetadata package, string directoryPath, IEnumerable<Variable> variables)
        {
            this.package = package;
            // Variables are loaded into a VariableDictionary, where a later duplicate name
            // overwrites the earlier value case-insensitively.
            this.variables = new VariableDictionary(variables);
            PackageContentsDirectoryPath = directoryPath;
        }

        public PackageMetadata Package
        {
            get { return package; }
        }

        public string PackageContentsDirectoryPath { get; set; }

        public VariableDictionary Variables
        {
            get { return variables; }
        }
    }
}
