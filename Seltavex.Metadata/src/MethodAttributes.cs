namespace Seltavex.Metadata
{
    /// <summary>
    /// The attributes of a method in the CLI spec.
    /// </summary>
    public readonly struct MethodAttributes
    {
        /// <summary>
        /// Raw 16-bit word. Access keeps bits 0-2, VTableLayout keeps bit 8 alone, and Flags keeps
        /// bits 3-7 and 9-15, so every bit lands in exactly one property. For example, 0x0106 gives
        /// Access 6, VTableLayout 0x0100 and Flags 0.
        /// </summary>
        private readonly ushort _Value;

        private MethodAttributes(ushort value)
        {
            _Value = value;
        }

        /// <summary>
        /// The visibility of the method.
        /// </summary>
        public MemberAccess Access => (MemberAccess)(ushort)(_Value & 0b0000_0000_0000_0111);

        /// <summary>
        /// The VTable Layout of the method.
        /// </summary>
        public MethodVTableLayoutFlags VTableLayout => (MethodVTableLayoutFlags)(ushort)(_Value & 0b0000_0001_0000_0000);

        /// <summary>
        /// Other flags regarding the method.
        /// </summary>
        public MethodFlags Flags => (MethodFlags)(ushort)(_Value & 0b1111_1110_1111_1000);

        /// <summary>
        /// Explicitly converts between an instance of <see cref="ushort"/> and a <see cref="MethodAttributes"/>.
        /// </summary>
        /// <param name="value">The raw value of the <see cref="MethodAttributes"/></param>
        /// <returns></returns>
        public static explicit operator MethodAttributes(ushort value) => new MethodAttributes(value);
    }
}
