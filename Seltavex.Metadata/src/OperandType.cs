namespace Seltavex.Metadata
{
    /// <summary>
    /// The kind of operand that follows an IL opcode, as ECMA-335 III lists it.
    /// </summary>
    public enum OperandType
    {
        /// <summary>
        /// No operand follows.
        /// </summary>
        None,
        /// <summary>
        /// A 4-byte branch offset.
        /// </summary>
        BranchTarget,
        /// <summary>
        /// A 1-byte branch offset.
        /// </summary>
        ShortBranchTarget,
        /// <summary>
        /// A 1-byte immediate.
        /// </summary>
        I1,
        I4,
        I8,
        R4,
        R8,
        /// <summary>
        /// A 4-byte count followed by that many 4-byte branch offsets.
        /// </summary>
        Switch,
        /// <summary>
        /// A 2-byte argument or local index.
        /// </summary>
        VarIndex,
        /// <summary>
        /// A 1-byte argument or local index.
        /// </summary>
        ShortVarIndex,
        /// <summary>
        /// The 1-byte mask of the no. prefix.
        /// </summary>
        CheckType,
        /// <summary>
        /// The remaining kinds are a 4-byte metadata token.
        /// </summary>
        Field,
        Method,
        Sig,
        String,
        Type,
        Tok
    }
}
