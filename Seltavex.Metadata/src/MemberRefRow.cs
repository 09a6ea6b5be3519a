/*
 * Holds one MemberRef row: its own token, parent coded token, name string and signature blob.
 */
namespace Seltavex.Metadata
{
    public class MemberRefRow
    {
        public MemberRefToken RowToken { get; set; }
        public MemberRefParentToken Class { get; set; }
        public StringToken Name { get; set; }
        public BlobToken Signature { get; set; }
    }
}
