using System;

namespace Seltavex.Metadata
{
    /// <summary>
    /// The P/Invoke flags that are neither the char-set nor the calling convention.
    /// </summary>
    [Flags]
    public enum PInvokeFlags : ushort
    {
        /// <summary>
        /// No special flags.
        /// </summary>
        None = 0,
        /// <summary>
        /// The member name is used exactly as specified.
        /// </summary>
        NoMangle = 0x0001,
        /// <summary>
        /// Best-fit mapping is enabled.
        /// </summary>
        BestFitEnabled = 0x0010,
        /// <summary>
        /// Best-fit mapping is disabled.
        /// </summary>
        BestFitDisabled = 0x0020,
        /// <summary>
        /// The callee saves the last Win32 error.
        /// </summary>
        SupportsLastError = 0x0040,
        /// <summary>
        /// An unmappable character throws.
        /// </summary>
        ThrowOnUnmappableCharEnabled = 0x1000,
        /// <summary>
        /// An unmappable character does not throw.
        /// </summary>
        ThrowOnUnmappableCharDisabled = 0x2000
    }
}
