/*
 * Mutable record of one AssemblyRef table row, returned by AssemblyRefToken.GetRow.
 */
namespace Seltavex.Metadata
{
    public class AssemblyRefRow
    {
        /// <summary>
        /// Its ToResolutionScopeToken, ToImplementationToken and ToHasCustomAttributeToken methods
        /// encode this row's index for coded-index columns.
        /// </summary>
        public AssemblyRefToken RowToken { get; set; }
        public ushort MajorVersion { get; set; }
        public ushort MinorVersion { get; set; }
        public ushort BuildNumber { get; set; }
        public ushort RevisionNumber { get; set; }
        public AssemblyFlags Flags { get; set; }
        public BlobToken PublicKeyOrToken { get; set; }
        public StringToken Name { get; set; }
        public StringToken Culture { get; set; }
        public BlobToken HashValue { get; set; }
    }
}
