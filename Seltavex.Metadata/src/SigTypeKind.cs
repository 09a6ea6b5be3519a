namespace Seltavex.Metadata
{
    /// <summary>
    /// The kind of a <see cref="SigType"/> node, which decides what the node holds.
    /// </summary>
    public enum SigTypeKind
    {
        Primitive,
        Pointer,
        ByRef,
        ValueType,
        Class,
        GenericVar,
        Array,
        GenericInst,
        SZArray,
        GenericMethodVar,
        Pinned,
        CustomMod,
        FunctionPointer
    }
}
