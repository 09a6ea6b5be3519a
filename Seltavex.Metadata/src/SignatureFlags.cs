using System;

namespace Seltavex.Metadata
{
    /// <summary>
    /// The flags of a signature, the high nibble of its first byte.
    /// </summary>
    [Flags]
    public enum SignatureFlags : byte
    {
        /// <summary>
        /// No special flags.
        /// </summary>
        None = 0,
        /// <summary>
        /// The method has generic parameters; their count follows.
        /// </summary>
        GENERIC = 0x10,
        /// <summary>
        /// The method has a this pointer.
        /// </summary>
        HASTHIS = 0x20,
        /// <summary>
        /// The this pointer is passed as an explicit parameter.
        /// </summary>
        EXPLICITTHIS = 0x40
    }
}
