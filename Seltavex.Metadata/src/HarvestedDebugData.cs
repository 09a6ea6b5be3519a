namespace Seltavex.Metadata
{
    /// <summary>
    /// What the debug directory of a PE image holds, gathered in one pass.
    /// </summary>
    internal class HarvestedDebugData
    {
        public PdbInfo PdbInfo { get; set; }

        public bool HasDeterministicSentinel { get; set; }

        /// <summary>
        /// The file offset of the embedded portable PDB entry, or null when there is none.
        /// </summary>
        public uint? EmbeddedPortablePDBStreamOffset { get; set; }

        public uint EmbeddedPortablePDBUncompressedSize { get; set; }

        public uint EmbeddedPortablePDBCompressedSize { get; set; }
    }
}
