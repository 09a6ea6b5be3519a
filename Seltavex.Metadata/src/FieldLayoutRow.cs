/*
 * Holds one FieldLayout row: a field token and its offset.
 */
namespace Seltavex.Metadata
{
    public class FieldLayoutRow
    {
        public FieldLayoutToken RowToken { get; set; }
        public uint Offset { get; set; }
        public FieldToken Field { get; set; }
    }
}
