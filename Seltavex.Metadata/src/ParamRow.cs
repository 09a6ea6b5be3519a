/*
 * Holds one Param row: its token, flags, sequence number and name string.
 */
namespace Seltavex.Metadata
{
    public class ParamRow
    {
        public ParamToken RowToken { get; set; }
        public ParamAttributes Flags { get; set; }
        public ushort Sequence { get; set; }
        public StringToken Name { get; set; }
    }
}
