/*
 * Exception signalling an assembly that is not managed; only code in this library can construct
 * it, and the parameterless and inner-exception-only constructors supply a fixed default message.
 */
using System;
using System.Runtime.Serialization;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Indicates that a given assembly is not managed.
    /// </summary>
    [Serializable]
    public sealed class AssemblyNotManagedException : Exception
    {
        internal AssemblyNotManagedException()
            : this("The assembly is not managed") { }

        internal AssemblyNotManagedException(string message)
            : base(message) { }

        internal AssemblyNotManagedException(Exception inner)
            : this("The assembly is not managed", inner) { }

        internal AssemblyNotManagedException(string message, Exception inner)
            : base(message, inner) { }

        /// <summary>
        /// Private constructor that rebuilds the exception from serialized data, as the
        /// Serializable attribute expects.
        /// </summary>
        AssemblyNotManagedException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
