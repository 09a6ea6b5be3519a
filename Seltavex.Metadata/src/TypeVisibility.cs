namespace Seltavex.Metadata
{
    /// <summary>
    /// The visibility of a type, bits 0-2 of its <see cref="TypeAttributes"/>.
    /// </summary>
    public enum TypeVisibility : ushort
    {
        /// <summary>
        /// These values fill a three-bit field and are not flags.
        /// </summary>
        NotPublic = 0x0000,
        Public = 0x0001,
        NestedPublic = 0x0002,
        NestedPrivate = 0x0003,
        NestedFamily = 0x0004,
        NestedAssembly = 0x0005,
        NestedFamanadAssembly = 0x0006,
        NestedFamorAssembly = 0x0007
    }
}
