namespace Seltavex.Metadata
{
    /// <summary>
    /// Attributes used in a method impl in the CLI spec.
    /// </summary>
    public readonly struct MethodImplAttributes
    {
        /// <summary>
        /// Raw 16-bit word. CodeType keeps bits 0-1, Managed keeps bit 2 and Flags keeps bits 3-15,
        /// so the three masks split the word with no overlap. For example, 0x0085 gives CodeType 1,
        /// Managed 0x0004 and Flags 0x0080.
        /// </summary>
        private readonly ushort _Value;

        private MethodImplAttributes(ushort value)
        {
            _Value = value;
        }

        /// <summary>
        /// The code type of the method impl.
        /// </summary>
        public MethodImplCodeType CodeType => (MethodImplCodeType)(ushort)(_Value & 0b0000_0000_0000_0011);

        /// <summary>
        /// Whether or not the method impl is managed.
        /// </summary>
        public MethodImplManaged Managed => (MethodImplManaged)(ushort)(_Value & 0b0000_0000_0000_0100);

        /// <summary>
        /// Other flags related to the method impl.
        /// </summary>
        public MethodImplFlags Flags => (MethodImplFlags)(ushort)(_Value & 0b1111_1111_1111_1000);

        /// <summary>
        /// Explicitly converts between an instance of <see cref="ushort"/> and a <see cref="MethodImplAttributes"/>.
        /// </summary>
        /// <param name="value">The raw value of the <see cref="MethodImplAttributes"/></param>
        /// <returns></returns>
        public static explicit operator MethodImplAttributes(ushort value) => new MethodImplAttributes(value);
    }
}
