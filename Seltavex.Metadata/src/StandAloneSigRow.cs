/*
 * Holds one StandAloneSig row, whose signature is a blob token.
 */
namespace Seltavex.Metadata
{
    public class StandAloneSigRow
    {
        public StandAloneSigToken RowToken { get; set; }
        public BlobToken Signature { get; set; }
    }
}
