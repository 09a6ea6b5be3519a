using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Seltavex.Metadata
{
    /// <summary>
    /// A library that a PE image imports, with the functions it imports from it.
    /// </summary>
    public class ImportLibrary
    {
        internal ImportLibrary(string name, List<ImportFunction> functions)
        {
            Name = name;
            Functions = functions.AsReadOnly();
        }

        public string Name { get; }

        public ReadOnlyCollection<ImportFunction> Functions { get; }

        public override string ToString() => Name;
    }

    /// <summary>
    /// One imported function, named with a hint or given by ordinal alone.
    /// </summary>
    public class ImportFunction
    {
        internal ImportFunction(uint ordinal)
        {
            Ordinal = ordinal;
        }

        internal ImportFunction(string name, ushort hint)
        {
            Name = name;
            Hint = hint;
        }

        /// <summary>
        /// The ordinal of a function imported by ordinal, otherwise null.
        /// </summary>
        public uint? Ordinal { get; }

        /// <summary>
        /// The name of a function imported by name, otherwise null.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The export table index the loader tries first for a function imported by name.
        /// </summary>
        public ushort Hint { get; }

        public override string ToString() => Name ?? $"#{Ordinal}";
    }
}
