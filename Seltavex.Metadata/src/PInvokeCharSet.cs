namespace Seltavex.Metadata
{
    /// <summary>
    /// The char-set of a P/Invoke method, bits 1-2 of its <see cref="PInvokeAttributes"/>.
    /// </summary>
    public enum PInvokeCharSet : ushort
    {
        NotSpec = 0x0000,
        Ansi = 0x0002,
        Unicode = 0x0004,
        Auto = 0x0006
    }
}
