/*
 * Holds one MethodDef row as settable properties: its token, RVA, both flag sets, name, signature
 * and the ParamToken where its parameter list starts.
 */
namespace Seltavex.Metadata
{
    public class MethodDefRow
    {
        public MethodDefToken RowToken { get; set; }
        public uint RVA { get; set; }
        public MethodImplAttributes ImplFlags { get; set; }
        public MethodAttributes Flags { get; set; }
        public StringToken Name { get; set; }
        public BlobToken Signature { get; set; }
        public ParamToken ParamListStart { get; set; }
    }
}
