using System;
using System.Runtime.Serialization;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Indicates that a token points outside of its table or heap.
    /// </summary>
    [Serializable]
    public sealed class InvalidTokenException : Exception
    {
        /// <summary>
        /// Internal constructor, so only this library raises it.
        /// </summary>
        internal InvalidTokenException(string message)
            : base(message) { }

        /// <summary>
        /// Serialization constructor, called when a [Serializable] exception is deserialized. It is
        /// private because the class is sealed.
        /// </summary>
        InvalidTokenException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
