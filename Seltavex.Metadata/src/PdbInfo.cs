using System;

namespace Seltavex.Metadata
{
    /// <summary>
    /// The identity of the PDB that a PE image names in its CodeView debug entry.
    /// </summary>
    public class PdbInfo
    {
        internal PdbInfo(string path, Guid signature, uint age)
        {
            Path = path;
            Signature = signature;
            Age = age;
        }

        /// <summary>
        /// The path of the PDB as the compiler wrote it.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// The GUID that pairs the image with its PDB.
        /// </summary>
        public Guid Signature { get; }

        /// <summary>
        /// The age that pairs the image with its PDB.
        /// </summary>
        public uint Age { get; }
    }
}
