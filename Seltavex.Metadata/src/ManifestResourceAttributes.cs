namespace Seltavex.Metadata
{
    /// <summary>
    /// The attributes associated with a manifest resource.
    /// </summary>
    public readonly struct ManifestResourceAttributes
    {
        /// <summary>
        /// Raw 32-bit word. Only bits 0-2 are exposed, as Visibility, and no property reads the
        /// rest. For example, 0x00000009 gives Visibility 1.
        /// </summary>
        private readonly uint _Value;

        private ManifestResourceAttributes(uint value)
        {
            _Value = value;
        }

        /// <summary>
        /// The visibility of the resource.
        /// </summary>
        public ManifestResourceVisibility Visibility =>
            (ManifestResourceVisibility)(_Value & 0b0000_0000_0000_0000_0000_0000_0000_0111);

        /// <summary>
        /// Explicitly converts between an instance of <see cref="uint"/> and a <see cref="ManifestResourceAttributes"/>.
        /// </summary>
        /// <param name="value">The raw value of the <see cref="ManifestResourceAttributes"/></param>
        /// <returns></returns>
        public static explicit operator ManifestResourceAttributes(uint value) => new ManifestResourceAttributes(value);
    }
}
