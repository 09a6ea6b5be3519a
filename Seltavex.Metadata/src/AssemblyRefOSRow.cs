/*
 * Mutable record of one AssemblyRefOS table row, the type that AssemblyRefOSToken.GetRow returns
 * from its skimmer.
 */
namespace Seltavex.Metadata
{
    public class AssemblyRefOSRow
    {
        public AssemblyRefOSToken RowToken { get; set; }
        public uint OSPlatformID { get; set; }
        public uint OSMajorVersion { get; set; }
        public uint OSMinorVersion { get; set; }
        public AssemblyRefToken AssemblyRef { get; set; }
    }
}
