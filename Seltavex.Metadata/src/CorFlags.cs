using System;

namespace Seltavex.Metadata
{
    /// <summary>
    /// .NET specific image flags.
    /// </summary>
    [System.Flags]
    public enum CorFlags : uint
    {
        /// <summary>
        /// No special flags.
        /// </summary>
        None = 0,
        /// <summary>
        /// Specifies if the image is IL code only. For this to be valid, the EntryPointToken
        /// must be a reference to the global function. That function must specify managed code
        /// and must not specify a preserved signature, and the return value and all parameters must be
        /// of type char, int8, void, int16, int32, float32, float64, valuetype, refany, class, array,
        /// * or &amp;. Passing strings is allowed if they are marked as ANSI, and native entry points can
        /// return an integral or *.
        /// </summary>
        ILOnly = 1,
        /// <summary>
        /// The image can only be loaded into a 32-bit process, for instance if it contains 32-bit
        /// data references.
        /// </summary>
        Requires32Bit = 2,
        /// <summary>
        /// The image doesn't have a native component and should be loaded as IL.
        /// </summary>
        ILLibrary = 4,
        /// <summary>
        /// The image contains a strong name signature.
        /// </summary>
        StrongNameSigned = 8,
        /// <summary>
        /// The image entry point is a native entry point. The EntryPointToken in the image is actually the RVA
        /// of the function to invoke in native code.
        /// </summary>
        NativeEntrypoint = 16,
        /// <summary>
        /// The image contains debug information that hasn't been stripped.
        /// </summary>
        TrackDebugData = 0x10000,
        /// <summary>
        /// The image is IL only but explicitly prefers to be a 32-bit image. In .NET 4.5 this is only valid with <see cref="ILOnly"/>.
        /// </summary>
        Prefers32Bit = 0x20000
    }
}
