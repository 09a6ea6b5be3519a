namespace Seltavex.Metadata
{
    /// <summary>
    /// Specifies the alignment of a <see cref="Seltavex.Metadata.Instructions.PrefixInstruction" />.
    /// </summary>
    public enum Alignment : byte
    {
        /// <summary>
        /// 1 byte alignment.
        /// </summary>
        Align1 = 1,

        /// <summary>
        /// 2 byte alignment.
        /// </summary>
        Align2 = 2,

        /// <summary>
        /// 4 byte alignment.
        /// </summary>
        Align4 = 4
    }
}
