/*
 * An exception that carries only a message; it is marked serializable so it can be serialized
 * along with its message.
 */
using System;

namespace Octopus.Tentacle.Integration.PowerShell
{
    [Serializable]
    public class ScriptFailureException : Exception
    {
        public ScriptFailureException(string message) : base(message)
        {
        }
    }
}
