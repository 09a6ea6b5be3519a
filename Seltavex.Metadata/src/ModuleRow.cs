using System;
using static System.Console;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Represents a row in the Module table.
    /// </summary>
    public class ModuleRow
    {
        /// <summary>
        /// The token of the current module row.
        /// </summary>
        public ModuleToken RowToken { get; set; }

        /// <summary>
        /// Reserved.  Shall be zero
        /// </summary>
        public ushort Generation { get; set; }

        /// <summary>
        /// Index into the <see cref="TableIndex.String"/> for the name.
        /// </summary>
        public StringToken Name { get; set; }

        /// <summary>
        /// Index into the <see cref="TableIndex.Guid"/> storing the module version identifier(MVID).
        /// </summary>
        public GuidToken Mvid { get; set; }

        /// <summary>
        /// Index into the <see cref="TableIndex.Guid"/> storing the encoding identifier (EndId).
        /// </summary>
        /// <remarks>
        /// This is provided specially for circumstances where the process
        /// runtime is being executed under a debugger profiler and will be 0
        /// or GUID_NULL in all other cases.
        /// </remarks>
        public GuidToken EncId { get; set; }

        /// <summary>
        /// Index into the <see cref="TableIndex.Guid"/> storing the encoding base identifier (EncBaseId).
        /// </summary>
        /// <remarks>
        /// This is provided specially for circumstances where the process
        /// runtime is being executed under a debugger profiler and will be 0
        /// or GUID_NULL in all other cases.
        /// </remarks>
        public GuidToken EncBaseId { get; set; }
    }
}
