namespace Seltavex.Metadata
{
    /// <summary>
    /// How strings are marshalled for a type, bits 16-17 of its <see cref="TypeAttributes"/>.
    /// </summary>
    public enum TypeStringFormat : uint
    {
        /// <summary>
        /// LPTSTR is interpreted as ANSI.
        /// </summary>
        AnsiClass = 0x00000000,
        /// <summary>
        /// LPTSTR is interpreted as Unicode.
        /// </summary>
        UnicodeClass = 0x00010000,
        /// <summary>
        /// LPTSTR is interpreted automatically.
        /// </summary>
        AutoClass = 0x00020000,
        /// <summary>
        /// A non-standard encoding is used.
        /// </summary>
        CustomFormatClass = 0x00030000
    }
}
