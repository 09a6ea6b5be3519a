namespace Seltavex.Metadata
{
    /// <summary>
    /// Attributes of a generic parameter in the CLI spec.
    /// </summary>
    public readonly struct GenericParamAttributes
    {
        /// <summary>
        /// Raw 16-bit word. Variance keeps bits 0-1 and SpecialConstraints keeps bits 2-4. Bits
        /// 5-15 are exposed by neither. For example, 0x0005 gives Variance 1 and SpecialConstraints
        /// 0x0004.
        /// </summary>
        private readonly ushort _Value;

        private GenericParamAttributes(ushort value)
        {
            _Value = value;
        }

        /// <summary>
        /// The variance of the generic parameter.
        /// </summary>
        public GenericParamVariance Variance => (GenericParamVariance)(ushort)(_Value & 0b0000_0011);

        /// <summary>
        /// The set of special constraints on the generic
        /// </summary>
        public GenericParamSpecialConstraints SpecialConstraints => (GenericParamSpecialConstraints)(ushort)(_Value & 0b0001_1100);

        /// <summary>
        /// Explicitly converts between an instance of <see cref="ushort"/> and a <see cref="GenericParamAttributes"/>.
        /// </summary>
        /// <param name="value">The raw value of the <see cref="GenericParamAttributes"/></param>
        /// <returns></returns>
        public static explicit operator GenericParamAttributes(ushort value) => new GenericParamAttributes(value);
    }
}
