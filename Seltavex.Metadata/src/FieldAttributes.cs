namespace Seltavex.Metadata
{
    /// <summary>
    /// The attributes related to a field in the CLI spec.
    /// </summary>
    public readonly struct FieldAttributes
    {
        /// <summary>
        /// Raw 16-bit flag word. Access keeps bits 0-2 and Flags keeps bits 3-15, so the two masks
        /// cover every bit with no overlap. For example, 0x0016 gives Access 6 and Flags 0x0010.
        /// </summary>
        private readonly ushort _Value;

        private FieldAttributes(ushort value)
        {
            _Value = value;
        }

        /// <summary>
        /// The member access of the field.
        /// </summary>
        public MemberAccess Access => (MemberAccess)(ushort)(_Value & 0b0000_0111);

        /// <summary>
        /// All of the non-visiblity-access related flags.
        /// </summary>
        public FieldFlags Flags => (FieldFlags)(ushort)(_Value & 0b1111_1111_1111_1000);

        /// <summary>
        /// Explicitly converts between an instance of <see cref="ushort"/> and a <see cref="FieldAttributes"/>.
        /// </summary>
        /// <param name="value">The raw value of the <see cref="FieldAttributes"/></param>
        /// <returns></returns>
        public static explicit operator FieldAttributes(ushort value) => new FieldAttributes(value);
    }
}
