namespace Seltavex.Metadata
{
    /// <summary>
    /// Specifies the runtime checks on an instruction, as a bit mask.
    /// </summary>
    [System.Flags]
    public enum CheckType : byte
    {
        /// <summary>
        /// Requires that the object on the stack be of the expected type.
        /// </summary>
        TypeCheck = 0x1,
        /// <summary>
        /// Requires that the object on the stack be in the range of the array its indexing.
        /// </summary>
        RangeCheck = 0x2,
        /// <summary>
        /// Requires that the object on the stack be non-null.
        /// </summary>
        NullCheck = 0x4
    }
}
