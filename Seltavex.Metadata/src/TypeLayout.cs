namespace Seltavex.Metadata
{
    /// <summary>
    /// The layout of the fields of a type, bits 3-4 of its <see cref="TypeAttributes"/>.
    /// </summary>
    public enum TypeLayout : ushort
    {
        /// <summary>
        /// The fields are laid out automatically.
        /// </summary>
        AutoLayout = 0x0000,
        /// <summary>
        /// The fields are laid out sequentially.
        /// </summary>
        SequentialLayout = 0x0008,
        /// <summary>
        /// The layout is supplied explicitly.
        /// </summary>
        ExplicitLayout = 0x0010
    }
}
