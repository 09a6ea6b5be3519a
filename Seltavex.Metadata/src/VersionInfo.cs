using System;
using System.Collections.Generic;
using System.Linq;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Represents information about the version numbering of a PE image or its file.
    /// </summary>
    /// <remarks>
    /// This class does not expose the fixed version info (definition at https://msdn.microsoft.com/en-us/library/windows/desktop/ms646997.aspx).
    /// as the numeric fields are subsumed by the <see cref="System.Version"/> fields and the flags are defined
    /// by the <see cref="VersionFileFlags"/> enum.
    /// </remarks>
    public class VersionInfo
    {
        /// <summary>
        /// Creates a new instance of the <see cref="VersionInfo"/> class.
        /// </summary>
        /// <param name="fileVersion">The external file version.</param>
        /// <param name="productVersion">The external product version.</param>
        /// <param name="flags">The flags associated with this manifest entry.</param>
        /// <param name="versionStrings">The string data associated with this manifest entry.</param>
        internal VersionInfo(System.Version fileVersion, System.Version productVersion, VersionFileFlags flags, IEnumerable<Tuple<string, string>> versionStrings) {
            FileVersion = fileVersion;
            ProductVersion = productVersion;
            Flags = flags;
            // Copies the pairs into a read-only list, so later changes to the caller's sequence do
            // not show through.
            VersionStrings = versionStrings.ToList().AsReadOnly();
        }

        /// <summary>
        /// Gets the version associated with the manifest entry itself.
        /// </summary>
        public System.Version FileVersion { get; }

        /// <summary>
        /// Gets the version associated with the product this manifest entry is a part of.
        /// </summary>
        public System.Version ProductVersion { get; }

        /// <summary>
        /// Gets the set of flags associated with this manifest entry.
        /// </summary>
        public VersionFileFlags Flags { get; }

        /// <summary>
        /// Gets the version strings associated with this manifest entry.
        /// </summary>
        public IReadOnlyCollection<Tuple<string, string>> VersionStrings { get; }
    }
}
