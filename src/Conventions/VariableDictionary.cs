/*
 * Holds variables as an ordered list with case-insensitive names. Set updates a matching variable
 * in place or appends a new one, Get returns the last match, and the contents can be read as a
 * read-only list or a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Octopus.Shared.Contracts;

namespace Octopus.Tentacle.Conventions
{
    public class VariableDictionary
    {
        private readonly List<Variable> variables = new List<Variable>();

        public VariableDictionary(IEnumerable<Variable> variables)
        {
            // A null sequence gives an empty dictionary, and null entries are skipped.
            if (variables == null) return;
            foreach (var variable in variables)
            {
                if (variable == null) continue;
                Set(variable.Name, variable.Value);
            }
        }

        public void Set(string name, string value)
        {
            // Set never adds a second entry for a name. Setting "Path" and then "PATH" leaves one
            // variable, still named "Path", that holds the second value.
            var existing = Get(name);
            if (existing == null)
            {
                variables.Add(new Variable(name, value));
                return;
            }

            existing.Value = value;
        }

        public Variable Get(string variableName)
        {
            return variables.LastOrDefault(x => string.Equals(x.Name, variableName, StringComparison.InvariantCultureIgnoreCase));
        }

        public string GetValue(string variableName)
        {
            var variable = Get(variableName);
            return variable == null ? null : variable.Value;
        }

        public ReadOnlyCollection<Variable> AsList()
        {
            return variables.AsReadOnly();
        }

        public IDictionary<string, string> AsDictionary()
        {
            return variables.ToDictionary(x => x.Name, x => x.Value);
        }
    }
}
