/*
 * Mutable record of one AssemblyRefProcessor table row, returned by
 * AssemblyRefProcessorToken.GetRow.
 */
namespace Seltavex.Metadata
{
    public class AssemblyRefProcessorRow
    {
        public AssemblyRefProcessorToken RowToken { get; set; }
        public uint Processor { get; set; }
        public AssemblyRefToken AssemblyRef { get; set; }
    }
}
