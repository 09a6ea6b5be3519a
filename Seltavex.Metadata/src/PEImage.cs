/*
 * Describes parts of a Portable Executable image as fixed-offset structs that can be overlaid on
 * raw header bytes. It also holds small helper types for walking the image's resource directory.
 * The NT header structs place the file header after the 4-byte signature and the optional header
 * at byte 24. The 64-bit optional header exposes only selected fields, with data directory entries
 * read at 8-byte strides from offset 112.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Explicit offsets keep each field where the PE format puts it, whatever layout the runtime
    /// would otherwise choose.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public readonly struct IMAGE_NT_HEADERS32
    {
        [FieldOffset(0)]
        readonly uint _Signature;
        [FieldOffset(4)]
        readonly IMAGE_FILE_HEADER _FileHeader;
        /// <summary>
        /// The 20-byte file header ends at 4 + 20 = 24, so the optional header starts there.
        /// </summary>
        [FieldOffset(24)]
        readonly IMAGE_OPTIONAL_HEADER32 _OptionalHeader;

        public uint Signature => _Signature;
        public IMAGE_FILE_HEADER FileHeader => _FileHeader;
        public IMAGE_OPTIONAL_HEADER32 OptionalHeader => _OptionalHeader;
    }
    [StructLayout(LayoutKind.Explicit)]
    public readonly struct IMAGE_OPTIONAL_HEADER64
    {
        [FieldOffset(0)]
        readonly ushort _Magic;
        [FieldOffset(24)]
        readonly ulong _ImageBase;
        [FieldOffset(56)]
        readonly uint _SizeOfImage;
        /// <summary>
        /// The data directory array starts at 112, and entry n sits at 112 + 8n, so entry 2
        /// (resource) is at 128.
        /// </summary>
        [FieldOffset(112)]
        readonly IMAGE_DATA_DIRECTORY _EATDataDirectory;
        [FieldOffset(120)]
        readonly IMAGE_DATA_DIRECTORY _IATDataDirectory;
        [FieldOffset(128)]
        readonly IMAGE_DATA_DIRECTORY _ResourceDataDirectory;
        /// <summary>
        /// Debug is entry 6, at 112 + 6 × 8 = 160, and CLR is entry 14, at 112 + 14 × 8 = 224.
        /// </summary>
        [FieldOffset(160)]
        readonly IMAGE_DATA_DIRECTORY _DebugDataDirectory;
        [FieldOffset(224)]
        readonly IMAGE_DATA_DIRECTORY _ClrDataDirectory;

        public ushort Magic => _Magic;
        public ulong ImageBase => _ImageBase;
        public uint SizeOfImage => _SizeOfImage;
        public IMAGE_DATA_DIRECTORY EATDataDirectory => _EATDataDirectory;
        public IMAGE_DATA_DIRECTORY IATDataDirectory => _IATDataDirectory;
        public IMAGE_DATA_DIRECTORY ResourceDataDirectory => _ResourceDataDirectory;
        public IMAGE_DATA_DIRECTORY DebugDataDirectory => _DebugDataDirectory;
        public IMAGE_DATA_DIRECTORY ClrDataDirectory => _ClrDataDirectory;
    }
    [StructLayout(LayoutKind.Explicit)]
    public readonly struct IMAGE_NT_HEADERS64
    {
        [FieldOffset(0)]
        readonly uint _Signature;
        [FieldOffset(4)]
        readonly IMAGE_FILE_HEADER _FileHeader;
        [FieldOffset(24)]
        readonly IMAGE_OPTIONAL_HEADER64 _OptionalHeader;

        public uint Signature => _Signature;
        public IMAGE_FILE_HEADER FileHeader => _FileHeader;
        public IMAGE_OPTIONAL_HEADER64 OptionalHeader => _OptionalHeader;
    }

    [Serializable]
    class ReadPastBlobException : Exception
    {
        public ReadPastBlobException()
        {
        }

        public ReadPastBlobException(string message) : base(message)
        {
        }

        public ReadPastBlobException(string message,
            Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Lets binary serialization rebuild the exception through the base constructor.
        /// </summary>
        protected ReadPastBlobException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    class ResourceDirectoryInfo
    {
        /// <summary>
        /// Both lists are created with the object and have no setter, so callers add to them rather
        /// than replace them, and they are never null.
        /// </summary>
        public List<ResourceEntryPointer> SubDirectories { get; } = new List<ResourceEntryPointer>();

        public List<ResourceEntryPointer> DataEntries { get; } = new List<ResourceEntryPointer>();
    }
    class ResourceEntryPointer
    {
        public string Name { get; set; }

        public uint Offset { get; set; }
    }
}
