using System;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Represents a row in the <see cref="FieldRow"/> table.
    /// </summary>
    public class FieldRow
    {
        /// <summary>
        /// The token of the current Field row.
        /// </summary>
        public FieldToken RowToken { get; set; }

        /// <summary>
        /// Flags indicating the accessibility of the field.
        /// </summary>
        public FieldAttributes Flags { get; set; }

        /// <summary>
        /// Index into the String heap giving the name of the field.
        /// </summary>
        public StringToken Name { get; set; }

        /// <summary>
        /// Index into the Blob heap, giving the signature of the field.
        /// </summary>
        public BlobToken Signature { get; set; }
    }
}
