using System;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Represents a single row of the DeclSecurity table.
    /// </summary>
    public class DeclSecurityRow
    {
        /// <summary>
        /// The token for this row
        /// </summary>
        public DeclSecurityToken RowToken { get; set; }
        /// <summary>
        /// holds an enumeration value from the set defined in §II.22.11
        /// </summary>
        public ushort Action { get; set; }
        /// <summary>
        /// A HasDeclSecurity coded index into the TypeDef, MethodDef, or Assembly table
        /// </summary>
        public HasDeclSecurityToken Parent { get; set; }
        /// <summary>
        /// An index into the Blob heap
        /// </summary>
        public BlobToken PermissionSet { get; set; }
    }
}
