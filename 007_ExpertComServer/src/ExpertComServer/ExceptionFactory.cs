using System;
using Opc;

namespace ExpertComServer
{
    /// <summary>The error codes of the server's own failures.</summary>
    public enum AgentError : uint
    {
        /// <summary>A failure with no more specific code (E_FAIL).</summary>
        Unknown = 0x80004005
    }

    /// <summary>Builds the exceptions the server throws back to its clients.</summary>
    public static class ExceptionFactory
    {
        /// <summary>
        /// An exception for an unexpected failure: it carries the HRESULT of the original exception when it has one,
        /// otherwise the agent's error code, and the original message.
        /// </summary>
        public static ResultIDException Unknown(uint code, string message, int hresult)
        {
            int result = hresult < 0 ? hresult : unchecked((int)code);
            return new ResultIDException(new ResultID(result), message);
        }
    }
}
