namespace Seltavex.Metadata
{
/// <summary>
/// The attributes associated with a P/Invoke method.
/// </summary>
    public readonly struct PInvokeAttributes
    {
        /// <summary>
        /// Raw 16-bit word. CharSet keeps bits 1-2, CallingConvention bits 8-10, and Flags bits 0,
        /// 3-7 and 11-15, so together they cover every bit once. For example, 0x0103 gives CharSet
        /// 0x0002, CallingConvention 0x0100 and Flags 0x0001.
        /// </summary>
        private readonly ushort _Value;

        private PInvokeAttributes(ushort value)
        {
            _Value = value;
        }

        /// <summary>
        /// The char-set imports are ordinarily resolved to.
        /// </summary>
        public PInvokeCharSet CharSet => (PInvokeCharSet)(ushort)(_Value & 0b0000_0000_0110);

        /// <summary>
        /// The calling convention used in a P/Invoke method.
        /// </summary>
        public PInvokeCallingConvention CallingConvention => (PInvokeCallingConvention)(ushort)(_Value & 0b0111_0000_0000);

        /// <summary>
        /// Non-calling and non-charset flags associated with P/Invoke methods.
        /// </summary>
        public PInvokeFlags Flags => (PInvokeFlags)(ushort)(_Value & 0b1111_1000_1111_1001);

        /// <summary>
        /// Explicitly converts between an instance of <see cref="ushort"/> and a <see cref="PInvokeAttributes"/>.
        /// </summary>
        /// <param name="value">The raw value of the <see cref="PInvokeAttributes"/></param>
        /// <returns></returns>
        public static explicit operator PInvokeAttributes(ushort value) => new PInvokeAttributes(value);
    }
}
