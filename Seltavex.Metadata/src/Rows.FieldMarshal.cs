namespace Seltavex.Metadata
{
    /// <summary>
    /// Represents a single row of the FieldMarshal table.
    /// </summary>
    public class FieldMarshalRow
    {
        /// <summary>
        /// The token for this row
        /// </summary>
        public FieldMarshalToken RowToken { get; set; }
        /// <summary>
        /// A index pointing to a row in one of several tables.
        /// </summary>
        public HasFieldMarshalToken Parent { get; set; }
        /// <summary>
        /// An index to the blob heap indicating the sequence of types describing the modifications to the underlying marshaling type of the Parent as specified in §II.23.4. (for example, converting string to LPWSTR).
        /// </summary>
        public BlobToken NativeType { get; set; }
    }
}
