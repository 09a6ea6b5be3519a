namespace Seltavex.Metadata
{
    /// <summary>
    /// The calling convention of a P/Invoke method, bits 8-10 of its <see cref="PInvokeAttributes"/>.
    /// </summary>
    public enum PInvokeCallingConvention : ushort
    {
        WinApi = 0x0100,
        Cdecl = 0x0200,
        StdCall = 0x0300,
        ThisCall = 0x0400,
        FastCall = 0x0500
    }
}
