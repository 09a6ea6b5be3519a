namespace Seltavex.Metadata
{
    /// <summary>
    /// The kind of optional header a PE image has.
    /// </summary>
    public enum PEType
    {
        /// <summary>
        /// A 32-bit image, optional header magic 0x10B.
        /// </summary>
        PE32,
        /// <summary>
        /// A 64-bit image, optional header magic 0x20B.
        /// </summary>
        PE32Plus
    }
}
