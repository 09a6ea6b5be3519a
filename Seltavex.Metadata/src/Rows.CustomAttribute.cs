using System;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Represents a single row of the CustomAttribute table.
    /// </summary>
    public class CustomAttributeRow
    {
        /// <summary>
        /// The token for this row
        /// </summary>
        public CustomAttributeToken RowToken { get; set; }
        /// <summary>
        /// An index into a metadata table that has an associated HasCustomAttribute composite index. Can be any of: MethodDef, Field, TypeRef, TypeDef, Param, InterfaceImpl, MemberRef, Module, DeclSecurity, Property, Event, StandAloneSig, ModuleRef, TypeSpec, Assembly, AssemblyRef, File, ExportedType, ManifestResource, GenericParam, GenericParamConstraint, MethodSpec.
        /// </summary>
        public HasCustomAttributeToken Parent { get; set; }
        /// <summary>
        /// An index into the MethodDef, MemberRef table. Only a Constructor is allowed.
        /// </summary>
        public CustomAttributeTypeToken Type { get; set; }
        /// <summary>
        /// An index into the Blob heap. Holds a signature verifying the well-formedness of the CustomAttribute (§II.23.3): in particular, constructor arguments and named fields and properties.
        /// </summary>
        public BlobToken Value { get; set; }
    }
}
