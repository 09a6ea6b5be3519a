namespace Seltavex.Metadata
{
    /// <summary>
    /// A well known identifier for a hash algorithm.
    /// </summary>
    /// <remarks>
    /// See https://msdn.microsoft.com/en-us/library/windows/desktop/aa380993.aspx for more details.
    /// </remarks>
    public enum AssemblyHashAlgorithm : uint
    {
        /// <summary>
        /// No hash algorithm is present.
        /// </summary>
        None = 0,
        /// <summary>
        /// MD5
        /// </summary>
        MD5 = 0x8003,
        /// <summary>
        /// SHA1
        /// </summary>
        SHA1 = 0x8004,
        /// <summary>
        /// SHA256
        /// </summary>
        SHA256 = 0x800c,
        /// <summary>
        /// SHA384
        /// </summary>
        SHA384 = 0x800d,
        /// <summary>
        /// SHA512
        /// </summary>
        SHA512 = 0x800e
    }
}
