using System;

namespace Seltavex.Metadata
{
    /// <summary>
    /// The kind of a vtable fixup range (COR_VTABLE_* in corhdr.h).
    /// </summary>
    [Flags]
    public enum VTableFixupFlags : ushort
    {
        /// <summary>
        /// The vtable slots are 32 bits.
        /// </summary>
        Bit32 = 0x01,
        /// <summary>
        /// The vtable slots are 64 bits.
        /// </summary>
        Bit64 = 0x02,
        /// <summary>
        /// Transition from unmanaged to managed code.
        /// </summary>
        FromUnmanaged = 0x04,
        /// <summary>
        /// Transition from unmanaged to managed code, keeping the current appdomain.
        /// </summary>
        FromUnmanagedRetainAppDomain = 0x08,
        /// <summary>
        /// Call the most derived method described by the token.
        /// </summary>
        CallMostDerived = 0x10
    }
}
