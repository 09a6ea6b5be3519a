/*
 * Holds one InterfaceImpl row: its own token, the implementing class and the interface.
 */
namespace Seltavex.Metadata
{
    public class InterfaceImplRow
    {
        public InterfaceImplToken RowToken { get; set; }
        public TypeDefToken Class { get; set; }
        public TypeDefOrRefToken Interface { get; set; }
    }
}
