using System;

namespace Seltavex.Metadata
{
    /// <summary>
    /// The file flags of a version resource (VS_FF_* in winver.h).
    /// </summary>
    [Flags]
    public enum VersionFileFlags : uint
    {
        /// <summary>
        /// No special flags.
        /// </summary>
        None = 0,
        /// <summary>
        /// The file contains debugging information.
        /// </summary>
        Debug = 0x01,
        /// <summary>
        /// The file is a development version, not a released product.
        /// </summary>
        PreRelease = 0x02,
        /// <summary>
        /// The file has been modified and is not identical to the original file of the same
        /// version.
        /// </summary>
        Patched = 0x04,
        /// <summary>
        /// The file was not built with the standard release procedures.
        /// </summary>
        PrivateBuild = 0x08,
        /// <summary>
        /// The version structure was created dynamically.
        /// </summary>
        InfoInferred = 0x10,
        /// <summary>
        /// The file is a variation of the normal file of the same version.
        /// </summary>
        SpecialBuild = 0x20
    }
}
