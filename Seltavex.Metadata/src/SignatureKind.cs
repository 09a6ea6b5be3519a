namespace Seltavex.Metadata
{
    /// <summary>
    /// The kind of a signature, the low nibble of its first byte.
    /// </summary>
    public enum SignatureKind : byte
    {
        DEFAULT = 0x0,
        C = 0x1,
        STDCALL = 0x2,
        THISCALL = 0x3,
        FASTCALL = 0x4,
        VARARG = 0x5,
        FIELD = 0x6,
        LOCAL_SIG = 0x7,
        PROPERTY = 0x8,
        UNMANAGED = 0x9
    }
}
