using System;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Represents a row in the TypeRef table.
    /// </summary>
    public class TypeRefRow
    {
        /// <summary>
        /// The token of the current TypeRef row.
        /// </summary>
        public TypeRefToken RowToken { get; set; }

        /// <summary>
        /// Composite token indicating the origin of the type.
        /// </summary>
        public ResolutionScopeToken ResolutionScope { get; set; }

        /// <summary>
        /// Index into a <see cref="TableIndex.String"/>-heap, giving the name of the type without any namespace.
        /// </summary>
        public StringToken TypeName {get; set; }

        /// <summary>
        /// Index into a <see cref="TableIndex.String"/>-heap, indicating the namespace to which the type belongs.
        /// </summary>
        public StringToken TypeNamespace{get; set; }

        /// <summary>
        /// The full name of the type, including its namespace.
        /// </summary>
        public string FullTypeName
        {
            get
            {
                // An empty namespace yields the bare name, so there is no leading dot. Otherwise
                // the two are joined with a dot; for example, System and Object give
                // System.Object.
                if (TypeNamespace.ToString() == "")
                {
                    return TypeName.ToString();
                }
                return $"{TypeNamespace}.{TypeName}";
            }
        }
    }
}
