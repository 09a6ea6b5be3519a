using System;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Represents a single row of the Constant table.
    /// </summary>
    public class ConstantRow
    {
        /// <summary>
        /// The token for this row
        /// </summary>
        public ConstantToken RowToken { get; set; }
        /// <summary>
        /// a 1-byte constant, followed by a 1-byte padding zero; see the Element Types table in §II.23.1.16. The encoding is as follows:
        ///    ELEMENT_TYPE_BOOLEAN = 0x02
        ///    ELEMENT_TYPE_CHAR = 0x03
        ///    ELEMENT_TYPE_I1 = 0x04
        ///    ELEMENT_TYPE_U1 = 0x05
        ///    ELEMENT_TYPE_I2 = 0x06
        ///    ELEMENT_TYPE_U2 = 0x07
        ///    ELEMENT_TYPE_I4 = 0x08
        ///    ELEMENT_TYPE_U4 = 0x09
        ///    ELEMENT_TYPE_I8 = 0x0a
        ///    ELEMENT_TYPE_U8 = 0x0b
        ///    ELEMENT_TYPE_R4 = 0x0c
        ///    ELEMENT_TYPE_R8 = 0x0d
        ///    ELEMENT_TYPE_STRING = 0x0e
        ///    ELEMENT_TYPE_CLASS = 0x12
        /// with Type.ELEMENT_TYPE_CLASS being used to represent a null reference. Other values are invalid.
        /// </summary>
        public byte Type { get; set; }
        /// <summary>
        /// ignored, but with the same purpose as in Type
        /// </summary>
        public byte Padding { get; set; }
        /// <summary>
        /// An index into the Param, Field, or Property table; more precisely, a HasConstant (§II.24.2.6) element.
        /// </summary>
        public HasConstantToken Parent { get; set; }
        /// <summary>
        /// the constant value, stored as a blob in the blob heap
        /// </summary>
        public BlobToken Value { get; set; }
    }
}
