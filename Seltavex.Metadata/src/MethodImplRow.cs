/*
 * Holds one MethodImpl row as settable token properties.
 */
namespace Seltavex.Metadata
{
    public class MethodImplRow
    {
        public MethodImplToken RowToken { get; set; }
        public TypeDefToken Class { get; set; }
        public MethodDefOrRefToken MethodBody { get; set; }
        /// <summary>
        /// Declaration uses the same token type as MethodBody.
        /// </summary>
        public MethodDefOrRefToken MethodDeclaration { get; set; }
    }
}
