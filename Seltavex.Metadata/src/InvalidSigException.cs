using System;
using System.Runtime.Serialization;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Indicates that a signature blob could not be decoded.
    /// </summary>
    [Serializable]
    public sealed class InvalidSigException : Exception
    {
        /// <summary>
        /// Internal constructor, so only this library raises it. The decoding failure is kept as
        /// the inner exception.
        /// </summary>
        internal InvalidSigException(Exception inner)
            : base("The signature is invalid", inner) { }

        /// <summary>
        /// Serialization constructor, called when a [Serializable] exception is deserialized. It is
        /// private because the class is sealed.
        /// </summary>
        InvalidSigException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
