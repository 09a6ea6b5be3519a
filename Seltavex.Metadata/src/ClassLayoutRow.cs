/*
 * Holds one ClassLayout row's packing size, class size and parent TypeDef token.
 */
namespace Seltavex.Metadata
{
    public class ClassLayoutRow
    {
        public ClassLayoutToken RowToken { get; set; }
        public ushort PackingSize { get; set; }
        public uint ClassSize { get; set; }
        public TypeDefToken Parent { get; set; }
    }
}
