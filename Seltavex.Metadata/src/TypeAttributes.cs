namespace Seltavex.Metadata
{
    /// <summary>
    /// The attributes associated with a TypeDef in the CLI spec.
    /// </summary>
    public readonly struct TypeAttributes
    {
        /// <summary>
        /// Raw 32-bit word. Visibility keeps bits 0-2, Layout bits 3-4, ClassSemantics bit 5,
        /// StringFormat bits 16-17, and Flags bits 6-15 and 18-31, so every bit is covered once.
        /// The first three go through ushort, which loses nothing because their bits are all below
        /// 16. StringFormat and Flags skip that cast because it would drop bits 16 and up.
        /// </summary>
        private readonly uint _Value;

        private TypeAttributes(uint value)
        {
            _Value = value;
        }

        /// <summary>
        /// The visibility of the Type.
        /// </summary>
        public TypeVisibility Visibility => (TypeVisibility)(ushort)(_Value & 0b0000_0000_0000_0000_0000_0000_0000_0111);

        /// <summary>
        /// A value indicating the layout of the fields of the type.    
        /// </summary>
        public TypeLayout Layout => (TypeLayout)(ushort)(_Value & 0b0000_0000_0000_0000_0000_0000_0001_1000);

        /// <summary>
        /// Whether or not a Type is a class or or a valuetype.
        /// </summary>
        public TypeClassSemantics ClassSemantics => (TypeClassSemantics)(ushort)(_Value & 0b0000_0000_0000_0000_0000_0000_0010_0000);

        /// <summary>
        /// A value indicating how strings in the type are marshalled.
        /// </summary>
        public TypeStringFormat StringFormat =>
            (TypeStringFormat)(_Value & 0b0000_0000_0000_0011_0000_0000_0000_0000);

        /// <summary>
        /// Flags orthogonal to all of the other attributes.
        /// </summary>
        public TypeFlags Flags => (TypeFlags)(_Value & 0b1111_1111_1111_1100_1111_1111_1100_0000);

        /// <summary>
        /// Explicitly converts between an instance of <see cref="uint"/> and a <see cref="TypeAttributes"/>.
        /// </summary>
        /// <param name="value">The raw value of the <see cref="TypeAttributes"/></param>
        /// <returns></returns>
        public static explicit operator TypeAttributes(uint value) => new TypeAttributes(value);
    }
}
