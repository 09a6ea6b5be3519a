using Seltavex.Metadata.Structs;

namespace Seltavex.Metadata
{
    /// <summary>
    /// A read-only view of one vtable fixup record. Each property reads straight from the stored
    /// struct.
    /// </summary>
    public class VTableFixupEntry
    {
        private VTableFixup _Fixup;

        internal VTableFixupEntry(VTableFixup fixup) {
            _Fixup = fixup;
        }

        /// <summary>
        /// An RVA that this entry points to. The data at this RVA will contain tokens. Each of the
        /// tokens is relocated into an in-memory vtable that can be used to implement C++ virtual methods.
        /// </summary>
        public uint RVA => _Fixup.RVA;

        /// <summary>
        /// The number of entries in the range.
        /// </summary>
        public ushort Size => _Fixup.Size;

        /// <summary>
        /// The kind of the range.
        /// </summary>
        public VTableFixupFlags Kind => _Fixup.Kind;
	}
}
