namespace Seltavex.Metadata
{
    /// <summary>
    /// Whether a type is a class or an interface, bit 5 of its <see cref="TypeAttributes"/>.
    /// </summary>
    public enum TypeClassSemantics : ushort
    {
        /// <summary>
        /// The type is a class.
        /// </summary>
        Class = 0x0000,
        /// <summary>
        /// The type is an interface.
        /// </summary>
        Interface = 0x0020
    }
}
