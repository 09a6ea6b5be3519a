namespace Seltavex.Metadata
{
    /// <summary>
    /// Plain data for one ImplMap row, which describes a PInvoke mapping.
    /// </summary>
    public class ImplMapRow
    {
        public ImplMapToken RowToken { get; set; }
        /// <summary>
        /// These flags are kept as the typed PInvokeAttributes enum instead of a raw integer.
        /// </summary>
        public PInvokeAttributes MappingFlags { get; set; }
        /// <summary>
        /// MemberForwarded is a light-weight coded index that references the Field or MethodDef
        /// table providing an implementation for a PInvoke, if any is used. See <see cref="MemberForwardedToken"/>.
        /// </summary>
        public MemberForwardedToken MemberForwarded { get; set; }
        /// <summary>
        /// 'ImportName' indexes a string in the Strings heap.  It names the member in the
        /// native code implementing the PInvoke function.
        /// </summary>
        public StringToken ImportName { get; set; }
        /// <summary>
        /// 'ImportScope' indexes a row in the ModuleRef table.  It names the module in the
        /// native code implementing the PInvoke function.
        /// </summary>
        public ModuleRefToken ImportScope { get; set; }
    }
}
