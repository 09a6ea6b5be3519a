using System;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Flags that exist on assemblies.
    /// </summary>
    [System.Flags]
    public enum AssemblyFlags : uint
    {
        /// <summary>
        /// No special flags.
        /// </summary>
        None = 0,
        /// <summary>
        /// The assembly reference holds the full (unhashed) public key.
        /// </summary>
        PublicKey = 0x0001,
        /// <summary>
        /// A hint that the assembly may be retargeted (at runtime or when loaded into a different program domain). Compilers shall not generate this flag, but it may be honored by the runtime.
        /// </summary>
        Retargetable = 0x0100,
        /// <summary>
        /// Same as CorAssemblyFlags.DisableJITCompileOptimizer.
        /// </summary>
        DisableJITCompileOptimizer = 0x4000,
        /// <summary>
        /// Same as CorAssemblyFlags.EnableJITCompileTracking.
        /// </summary>
        EnableJITCompileTracking = 0x8000
    }
}
