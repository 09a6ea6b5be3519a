using System;

namespace Seltavex.Metadata
{
    /// <summary>
    /// The attributes of a parameter in the CLI spec.
    /// </summary>
    [Flags]
    public enum ParamAttributes : ushort
    {
        /// <summary>
        /// No special flags.
        /// </summary>
        None = 0,
        /// <summary>
        /// The parameter is [In].
        /// </summary>
        In = 0x0001,
        /// <summary>
        /// The parameter is [Out].
        /// </summary>
        Out = 0x0002,
        /// <summary>
        /// The parameter is optional.
        /// </summary>
        Optional = 0x0010,
        /// <summary>
        /// The parameter has a default value.
        /// </summary>
        HasDefault = 0x1000,
        /// <summary>
        /// The parameter has marshalling information.
        /// </summary>
        HasFieldMarshal = 0x2000
    }
}
