using System;

namespace Seltavex.Metadata
{
    /// <summary>
    /// The attributes of a property in the CLI spec.
    /// </summary>
    [Flags]
    public enum PropertyAttributes : ushort
    {
        /// <summary>
        /// No special flags.
        /// </summary>
        None = 0,
        /// <summary>
        /// Property is special. Name describes how.
        /// </summary>
        SpecialName = 0x0200,
        /// <summary>
        /// CLI provides 'special' behavior, depending upon the name of the property.
        /// </summary>
        RTSpecialName = 0x0400,
        /// <summary>
        /// The property has a default value.
        /// </summary>
        HasDefault = 0x1000
    }
}
