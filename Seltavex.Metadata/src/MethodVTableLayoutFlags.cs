namespace Seltavex.Metadata
{
    /// <summary>
    /// The vtable layout of a method, bit 8 of its <see cref="MethodAttributes"/>.
    /// </summary>
    public enum MethodVTableLayoutFlags : ushort
    {
        /// <summary>
        /// The method reuses an existing slot in the vtable.
        /// </summary>
        ReuseSlot = 0x0000,
        /// <summary>
        /// The method always gets a new slot in the vtable.
        /// </summary>
        NewSlot = 0x0100
    }
}
