using System;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Flags of a type that are orthogonal to its visibility, layout, class semantics and string
    /// format.
    /// </summary>
    [Flags]
    public enum TypeFlags : uint
    {
        /// <summary>
        /// No special flags.
        /// </summary>
        None = 0,
        /// <summary>
        /// The type is abstract.
        /// </summary>
        Abstract = 0x00000080,
        /// <summary>
        /// The type cannot be derived from.
        /// </summary>
        Sealed = 0x00000100,
        /// <summary>
        /// The type is special. Name describes how.
        /// </summary>
        SpecialName = 0x00000400,
        /// <summary>
        /// CLI provides 'special' behavior, depending upon the name of the type.
        /// </summary>
        RTSpecialName = 0x00000800,
        /// <summary>
        /// The type is imported.
        /// </summary>
        Import = 0x00001000,
        /// <summary>
        /// The type is serializable.
        /// </summary>
        Serializable = 0x00002000,
        /// <summary>
        /// The type is a Windows Runtime type.
        /// </summary>
        WindowsRuntime = 0x00004000,
        /// <summary>
        /// The type has security associated with it.
        /// </summary>
        HasSecurity = 0x00040000,
        /// <summary>
        /// Calling static members does not need to initialize the type first.
        /// </summary>
        BeforeFieldInit = 0x00100000,
        /// <summary>
        /// The exported type is a type forwarder.
        /// </summary>
        Forwarder = 0x00200000
    }
}
