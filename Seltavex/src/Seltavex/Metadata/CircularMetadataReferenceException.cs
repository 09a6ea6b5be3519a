/*
 * An exception type that adds no members of its own: it forwards the three usual constructors to
 * Exception, and its protected serialization constructor lets [Serializable] instances be restored
 * from SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace Seltavex.Metadata
{
    [Serializable()]
    public class CircularMetadataReferenceException : System.Exception
    {
        public CircularMetadataReferenceException() : base() { }
        public CircularMetadataReferenceException(string message) : base(message) { }
        public CircularMetadataReferenceException(string message, System.Exception inner) : base(message, inner) { }

        protected CircularMetadataReferenceException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
