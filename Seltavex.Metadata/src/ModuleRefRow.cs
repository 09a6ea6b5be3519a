/*
 * Holds one ModuleRef row: its token and a name token.
 */
namespace Seltavex.Metadata
{
    public class ModuleRefRow
    {
        public ModuleRefToken RowToken { get; set; }
        public StringToken Name { get; set; }
    }
}
