/*
 * Holds one TypeSpec row: its token and a blob signature token.
 */
namespace Seltavex.Metadata
{
    public class TypeSpecRow
    {
        public TypeSpecToken RowToken { get; set; }
        public BlobToken Signature { get; set; }
    }
}
