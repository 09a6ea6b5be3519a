/*
 * Parses a Portable Executable image held in memory and walks the managed method bodies inside it.
 * FileExplorer pins the file's byte array, checks the MZ and PE signatures, and hands out streams
 * and FileExplorerAccessor views that turn virtual addresses into view-relative offsets through a
 * caller-supplied mapper. The Extensions class decodes the little-endian fields, compressed
 * integers and SerStrings found in metadata blobs, and it reads resource directories. ILInfo reads
 * a method's tiny or fat IL header, then its instruction stream and its chain of
 * exception-handling sections. CrawlIL sends every token-bearing operand and catch-clause type to
 * CrawlCallbacks, then signals completion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using System.IO.MemoryMappedFiles;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Both delegates default to no-ops, so a caller can set just the one it needs and CrawlIL can
    /// invoke both without null checks.
    /// </summary>
    public class CrawlCallbacks
    {
        public Action ParseComplete { get; set; } = () => { };

        /// <summary>
        /// Receives the raw metadata token and the opcode text, or "catch" when the token comes
        /// from an exception clause.
        /// </summary>
        public Action<uint, string> OnRawTokenEncountered { get; set; } = (t, s) => { };
    }
    public class ExportsInfo
    {
        internal ExportsInfo(string name, IEnumerable<ExportedFunction> exports)
        {
            Name = name;
            // The sequence is copied into a new list here, so later changes to the source
            // collection do not show through Exports.
            Exports = exports.ToList().AsReadOnly();
        }

        public string Name { get; }

        public ReadOnlyCollection<ExportedFunction> Exports { get; }

        public override string ToString() => Name;
    }

    public class ExportedFunction
    {
        internal ExportedFunction(uint ordinal, uint address)
        {
            Ordinal = ordinal;
            Address = address;
        }
        public uint Ordinal { get; }

        public uint Address { get; }

        /// <summary>
        /// Filled in after construction, so it stays null for an export that has no name.
        /// </summary>
        public string Name { get; internal set; }

        public override string ToString() => $"{Ordinal}:{Name}";
    }
    internal static class Extensions
    {
        /// <summary>
        /// The factory runs only on a miss, and its result is stored, so later calls with the same
        /// key return that same instance.
        /// </summary>
        public static TValue GetOrAdd<TKey, TValue> (this Dictionary<TKey, TValue> dict, TKey key, Func<TKey, TValue> valueFactory)
        {
            if (!dict.TryGetValue(key, out TValue result))
            {
                result = valueFactory(key);
                dict.Add(key, result);
            }
            return result;
        }

        /// <summary>
        /// Creates the set on a key's first use. A value that is already in the set is ignored by
        /// the HashSet.
        /// </summary>
        public static void AddToLookupSet<TKey, TSetValue>(this Dictionary<TKey, HashSet<TSetValue>> dict, TKey key, TSetValue value)
        {
            if (dict.TryGetValue(key, out HashSet<TSetValue> set))
            {
                set.Add(value);
            }
            else
            {
                dict.Add(key, new HashSet<TSetValue> { value });
            }
        }
        /// <summary>
        /// Resource directory entries come right after the directory header, so ReadDirectory uses
        /// these marshalled sizes to step from one entry to the next.
        /// </summary>
        static int _ResourceDirectorySize = Marshal.SizeOf<Structs.IMAGE_RESOURCE_DIRECTORY>();
        static int _ResourceDirectoryEntrySize = Marshal.SizeOf<Structs.IMAGE_RESOURCE_DIRECTORY_ENTRY>();

        public static byte[] ReadAllBytes(this Stream stream)
        {
            // Reads from the current position to the end, which needs a stream that supports
            // Length. A stream positioned at its end gives an empty array.
            byte[] array = new byte[stream.Length - stream.Position];
            for (int bytes = 0; bytes < array.Length;)
            {
                var amt = stream.Read(array, bytes, array.Length - bytes);
                // A zero-byte read before the buffer is full means the stream ended early, so this
                // throws rather than return a partly filled array.
                if (amt == 0)
                {
                    throw new InvalidOperationException("Couldn't read bytes");
                }
                bytes += amt;
            }
            return array;
        }

        public static void ReadArray<T>(this UnmanagedMemoryAccessor accessor, long position, T[] array) where T : struct
        {
            accessor.ReadArray(position, array, 0, array.Length);
        }

        public static void WriteLineWithIndent(this TextWriter writer, string str, int indent)
        {
            for (int i = 0; i < indent; i++)
            {
                writer.Write('\t');
            }
            writer.WriteLine(str);
        }

        /// <summary>
        /// Rounds up to a multiple of 4 by adding 3 and clearing the two low bits: 13 becomes 16,
        /// and 16 stays 16. The addition is unchecked, so values within 3 of uint.MaxValue wrap to
        /// 0.
        /// </summary>
        public static uint Pad4ByteAlign(this uint value) => (unchecked(value + (sizeof(uint) - 1)) >> 2) << 2;

        /// <summary>
        /// Two lowercase hex digits per byte, so { 0x0A, 0xFF } becomes "0aff".
        /// </summary>
        public static string ToHexString(this byte[] bytes)
        {
            StringBuilder hex = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                hex.Append($"{b:x2}");
            return hex.ToString();
        }
        public static byte ReadFixedByte(this Stream stream)
        {
            int readByte = stream.ReadByte();
            // ReadByte returns -1 at end of stream. This turns that into ReadPastBlobException so
            // a truncated blob cannot become a 0xFF byte.
            if (readByte == -1)
            {
                throw new ReadPastBlobException("The read was past the end of the blob.");
            }
            return (byte)readByte;
        }

        /// <summary>
        /// Decodes an ECMA-335 compressed unsigned integer, whose length of 1, 2 or 4 bytes is
        /// given by the top bits of its first byte.
        /// </summary>
        public static uint ReadUnsigned(this Stream stream)
        {
            byte firstByte = stream.ReadFixedByte();
            return stream.ReadUnsignedAfterFirstByteCheck(firstByte);
        }

        /// <summary>
        /// The first byte is passed in so ReadSerString can look at it for its null marker before
        /// handing it on for decoding.
        /// </summary>
        static uint ReadUnsignedAfterFirstByteCheck(this Stream stream, byte firstByte)
        {
            // A clear high bit means a one-byte value from 0 to 0x7F. For example, 0x05 gives 5.
            if((firstByte & 0b1000_0000) == 0)
            {
                return (uint)(firstByte & 0b0111_1111);
            }
            byte secondByte = stream.ReadFixedByte();
            // A 10 prefix means two bytes, big-endian, with the top two bits dropped: 0x81 0x23
            // gives 0x0123.
            if ((firstByte & 0b0100_0000) == 0)
            {
                return unchecked((uint)(((firstByte & 0b0011_1111) << 8) | secondByte));
            }
            byte thirdByte = stream.ReadFixedByte();
            byte fourthByte = stream.ReadFixedByte();

            // A 110 prefix means four bytes carrying 29 bits: 0xC0 0x00 0x40 0x00 gives 0x4000.
            if ((firstByte & 0b0010_0000) == 0)
            {
                return unchecked((uint)(((firstByte & 0b0001_1111) << 24) | ((uint)secondByte << 16) | ((uint)thirdByte << 8) | fourthByte));
            }
            // A first byte that starts with 111 matches none of the three encodings.
            throw new InvalidOperationException("The unsigned encoding was incorrect.");
        }

        public static uint ReadTokenFromSig(this Stream stream)
        {
            // A signature stores a TypeDefOrRefOrSpec coded index as a compressed unsigned integer.
            return stream.ReadUnsigned();
        }

        /// <summary>
        /// Loops because Stream.Read may return fewer bytes than asked for. Running out before
        /// count bytes throws ReadPastBlobException.
        /// </summary>
        static byte[] ReadBytes(this Stream stream, int count)
        {
            var arr = new byte[count];
            for (int bytesRead = 0; bytesRead < count;)
            {
                var amt = stream.Read(arr, bytesRead, count - bytesRead);
                if (amt == 0)
                {
                    throw new ReadPastBlobException("The read was past the end of the blob.");
                }
                bytesRead += amt;
            }
            return arr;
        }

        /// <summary>
        /// BitConverter reads these bytes in the host's byte order. Each fixed-width reader below
        /// consumes exactly sizeof of its type.
        /// </summary>
        public static uint ReadFixedUInt32(this Stream stream)
        {
            return BitConverter.ToUInt32(stream.ReadBytes(sizeof(uint)), 0);
        }

        public static int ReadFixedInt32(this Stream stream)
        {
            return BitConverter.ToInt32(stream.ReadBytes(sizeof(int)), 0);
        }

        public static long ReadFixedInt64(this Stream stream)
        {
            return BitConverter.ToInt64(stream.ReadBytes(sizeof(long)), 0);
        }

        public static ulong ReadFixedUInt64(this Stream stream)
        {
            return BitConverter.ToUInt64(stream.ReadBytes(sizeof(ulong)), 0);
        }

        public static Single ReadFixedSingle(this Stream stream)
        {
            return BitConverter.ToSingle(stream.ReadBytes(sizeof(float)), 0);
        }

        public static Double ReadFixedDouble(this Stream stream)
        {
            return BitConverter.ToDouble(stream.ReadBytes(sizeof(double)), 0);
        }

        public static UInt16 ReadFixedUInt16(this Stream stream)
        {
            return BitConverter.ToUInt16(stream.ReadBytes(sizeof(ushort)), 0);
        }

        public static Int16 ReadFixedInt16(this Stream stream)
        {
            return BitConverter.ToInt16(stream.ReadBytes(sizeof(short)), 0);
        }

        public static sbyte ReadFixedSByte(this Stream stream)
        {
            return unchecked((sbyte)stream.ReadFixedByte());
        }
        public static char ReadChar(this Stream stream)
        {
            return (char)stream.ReadFixedUInt16();
        }
        /// <summary>
        /// A SerString is a compressed length followed by that many UTF-8 bytes.
        /// </summary>
        public static string ReadSerString(this Stream stream)
        {
            var firstByte = stream.ReadFixedByte();
            // A lone 0xFF byte encodes a null string. It has to be checked before decoding,
            // because 0xFF would otherwise be taken as the start of a compressed length.
            if(firstByte == 0xff)
            {
                return null;
            }
            // A length of 0 encodes the empty string, as opposed to null.
            var unsigned = stream.ReadUnsignedAfterFirstByteCheck(firstByte);
            if(unsigned == 0)
            {
                return "";
            }
            if (unsigned == uint.MaxValue)
            {
                return null;
            }
            else if(unsigned > int.MaxValue)
            {
                throw new InvalidOperationException($"Can't support this long of a SerString ({unsigned})");
            }
            // The length was checked against int.MaxValue above, so this cast cannot go negative.
            // A blob shorter than the length throws ReadPastBlobException.
            return Encoding.UTF8.GetString(stream.ReadBytes((int)unsigned));
        }

        /// <summary>
        /// Converts an RVA inside this section to a file offset. With VirtualAddress 0x2000,
        /// PointerToRawData 0x400 and rva 0x2150, the result is 0x550. The uint arithmetic wraps if
        /// rva lies outside the section.
        /// </summary>
        public static uint GetOffset(this IMAGE_SECTION_HEADER section, uint rva)
        {
            return rva - section.VirtualAddress + section.PointerToRawData;
        }

        /// <summary>
        /// Raw bytes left in the section from rva onward. With SizeOfRawData 0x600 and the same
        /// section and rva as above, this gives 0x600 - 0x150 = 0x4B0.
        /// </summary>
        public static uint GetRemainingSize(this IMAGE_SECTION_HEADER section, uint rva)
        {
            return section.SizeOfRawData - (rva - section.VirtualAddress);
        }


        /// <summary>
        /// resourceOffset and any name offsets are positions within resourceSegment. Each entry is
        /// sorted into SubDirectories or DataEntries, so a caller walks the tree by calling this
        /// again on each subdirectory offset.
        /// </summary>
        public static ResourceDirectoryInfo ReadDirectory(this UnmanagedMemoryAccessor resourceSegment, uint resourceOffset)
        {
            resourceSegment.Read(resourceOffset, out Structs.IMAGE_RESOURCE_DIRECTORY dir);
            var ret = new ResourceDirectoryInfo();
            // Named and ID entries together fill one contiguous array, so one loop over their
            // combined count reads them all.
            for (int i = 0; i < dir.NumberOfIdEntries + dir.NumberOfNamedEntries; i++)
            {
                resourceSegment.Read(resourceOffset + _ResourceDirectorySize + i * _ResourceDirectoryEntrySize, out Structs.IMAGE_RESOURCE_DIRECTORY_ENTRY entry);
                string name = null;
                // With the high bit set, the low 31 bits give the offset of a name, stored as a
                // 16-bit character count followed by that many UTF-16 code units.
                if ((entry.Name & 0x80000000) == 0x80000000)
                {
                    //Named => names are entries w/ high bit set
                    uint noHighBitOffset = entry.Name & 0x7fffffff;
                    // The stored count is in characters, so the byte count is twice that. The text
                    // starts 2 bytes in, right after the count.
                    ushort nameLength = resourceSegment.ReadUInt16(noHighBitOffset);
                    byte[] nameBytes = new byte[nameLength * 2];
                    resourceSegment.ReadArray(noHighBitOffset + 2, nameBytes, 0, nameBytes.Length);
                    name = Encoding.Unicode.GetString(nameBytes);
                }
                else
                {
                    //ID
                    name = $"ID:{entry.Name}";
                }

                // With the high bit set, the low 31 bits give the offset of a nested directory.
                // Otherwise the value is kept whole as the offset of a data entry.
                if ((entry.OffsetToData & 0x80000000) == 0x80000000)
                {
                    //Directory entry is another directory
                    ret.SubDirectories.Add(new ResourceEntryPointer { Name = name, Offset = entry.OffsetToData & 0x7fffffff });
                }
                else
                {
                    //Directory entry is... entry
                    ret.DataEntries.Add(new ResourceEntryPointer { Name = name, Offset = entry.OffsetToData });
                }
            }
            return ret;
        }
    }

    /// <summary>
    /// Serves as a SafeBuffer over a managed array, so accessors and views read the file's bytes in
    /// place through the pinned address rather than copying them.
    /// </summary>
    public class FileExplorer : SafeBuffer
    {
        private readonly GCHandle _PinnedHandle;

        /// <summary>
        /// The underlying raw byte[] that this explorer is exploring
        /// </summary>
        public byte[] UnderlyingArray { get; }

        public FileExplorer(Stream stream) : this(stream.ReadAllBytes())
        {
        }
        public FileExplorer(string path) : this(File.ReadAllBytes(path))
        {
        }
        /// <summary>
        /// The array must stay pinned for as long as this buffer lives. The handle is freed only in
        /// ReleaseHandle.
        /// </summary>
        public FileExplorer(byte[] array) : base(true)
        {
            UnderlyingArray = array;
            _PinnedHandle = GCHandle.Alloc(UnderlyingArray, GCHandleType.Pinned);
            SetHandle(_PinnedHandle.AddrOfPinnedObject());
            // Initialize sets ByteLength. Accessors created from this buffer are bounded by it.
            Initialize((ulong)UnderlyingArray.Length);
            //Check for PE
            if (UnderlyingArray.Length > 0x3f &&
                UnderlyingArray[0x0] == 'M' &&
                UnderlyingArray[0x1] == 'Z')
            {
                // The DWORD at 0x3C is read little-endian as the offset of the PE signature. For
                // example, bytes 80 00 00 00 give 0x80. The first check makes sure those four
                // bytes exist.
                var offset = UnderlyingArray[0x3c] + (UnderlyingArray[0x3d] << 8) + (UnderlyingArray[0x3e] << 16) + (uint)(UnderlyingArray[0x3f] << 24);
                // IsPE is set only if the bytes at that offset are 'P', 'E', 0, 0. Any other file
                // leaves it false, and the constructor does not throw.
                if (UnderlyingArray.Length > offset + 3 &&
                    UnderlyingArray[(int)offset] == 'P' &&
                    UnderlyingArray[(int)offset + 1] == 'E' &&
                    UnderlyingArray[(int)offset + 2] == 0 &&
                    UnderlyingArray[(int)offset + 3] == 0)
                {
                    IsPE = true;
                }
            }
        }

        /// <summary>
        /// Identifies if this file is a Microsoft Portable Executable file
        /// </summary>
        public bool IsPE { get; }


        /// <summary>
        /// Returning false when the pin is already gone reports a failed release to the SafeHandle
        /// machinery instead of freeing twice.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            if (!_PinnedHandle.IsAllocated)
            {
                return false;
            }

            _PinnedHandle.Free();
            SetHandleAsInvalid();
            return true;
        }

        /// <summary>
        /// Retrieves an UnmannagedMemoryAccessor of a portion of this file, allowing "random-access".
        /// Optionally supports indirect int32 reads through a VA address, given an address remapping callback
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="bytes"></param>
        /// <param name="addressMapper"></param>
        /// <param name="allowViewTruncation"></param>
        /// <returns></returns>
        public FileExplorerAccessor GetAccessor(uint offset, uint bytes, Func<uint, uint> addressMapper, bool allowViewTruncation)
        {
            // With truncation, a window that runs past the end is cut to what remains. With
            // ByteLength 100, offset 90 and bytes 50, bytes becomes 10.
            if (allowViewTruncation)
            {
                bytes = (uint)Math.Min(ByteLength - offset, bytes);
            }
            // This overload rejects a null mapper before building the view.
            return new FileExplorerAccessor(this, offset, bytes, FileAccess.Read, addressMapper ?? throw new ArgumentNullException(nameof(addressMapper)));
        }

        /// <summary>
        /// Retrieves an UnmannagedMemoryAccessor of this file, allowing "random-access".
        /// Optionally supports indirect int32 reads through a VA address, given an address remapping callback
        /// </summary>
        /// <param name="addressMapper"></param>
        /// <returns></returns>
        public FileExplorerAccessor GetAccessor(Func<uint, uint> addressMapper) => new FileExplorerAccessor(this, 0, checked((long)ByteLength), FileAccess.Read, addressMapper);

        /// <summary>
        /// Retrieves a stream through this file
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public Stream GetStream(uint offset, uint bytes)
        {
            // The view is not writable and shares the array's memory. The uint arguments are cast
            // to int, so values above int.MaxValue become negative.
            return new MemoryStream(UnderlyingArray, (int)offset, (int)bytes, false);
        }

        /// <summary>
        /// Hashes the whole file, whether or not it is a PE.
        /// </summary>
        public byte[] GetHash(System.Security.Cryptography.HashAlgorithm hash)
        {
            return hash.ComputeHash(UnderlyingArray);
        }
    }

    /// <summary>
    /// Each "AtAddress" method first passes the address through the mapper. The other methods take
    /// offsets relative to the view.
    /// </summary>
    public class FileExplorerAccessor : UnmanagedMemoryAccessor
    {
        private readonly Func<uint, uint> _AddressMapper;
        public FileExplorerAccessor(SafeBuffer safeBuffer, long offset, long capacity, FileAccess access, Func<uint, uint> addressMapper)
            : base(safeBuffer, offset, capacity, access)
        {
            // The mapper gives a whole-file offset, so the view's start is subtracted. A mapped
            // 0x1200 in a view starting at 0x1000 reads position 0x200. The checked cast throws
            // OverflowException if the target lies before the view.
            _AddressMapper = addr => checked((uint)(addressMapper(addr) - offset));
        }
        /// <summary>
        /// Reads an 8-byte unsigned integer at the given VA.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public ulong ReadUInt64AtAddress(uint address) => ReadUInt64(_AddressMapper(address));

        /// <summary>
        /// Reads a 4-byte unsigned integer at the given VA.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public uint ReadUInt32AtAddress(uint address) => ReadUInt32(_AddressMapper(address));
        public ushort ReadUInt16AtAddress(uint address) => ReadUInt16(_AddressMapper(address));

        public int ReadArrayAtAddress<T>(uint address, T[] array, int offset, int count) where T : struct
        {
            return ReadArray(_AddressMapper(address), array, offset, count);
        }

        /// <summary>
        /// Reads a structure from the accessor at the given VA
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="address"></param>
        /// <param name="structure"></param>
        public void ReadAtAddress<T>(uint address, out T structure) where T : struct => Read(_AddressMapper(address), out structure);

        /// <summary>
        /// Reads a unicode string from the view at the given offset
        /// </summary>
        /// <param name="offset"></param>
        /// <returns></returns>
        public string ReadUnicodeVersionString(ref uint offset)
        {
            // Reads UTF-16 code units until a zero unit. The caller's offset ends just past the
            // terminator, ready for the next field.
            List<char> data = new List<char>();
            while (true)
            {
                char v = (char)ReadUInt16(offset);
                // Advances even on the terminator, so the offset passed back by ref skips the two
                // zero bytes.
                offset += 2;
                if (v == 0)
                {
                    return new string(data.ToArray());
                }
                data.Add(v);
            };
        }

        /// <summary>
        /// Reads a null-terminated ASCII string
        /// </summary>
        /// <param name="offset"></param>
        /// <returns></returns>
        public string ReadCString(uint offset)
        {
            // Each byte is widened straight to a char, so bytes above 0x7F become the matching
            // U+0080 to U+00FF characters. Without a zero byte, the read fails once it passes the
            // view's capacity.
            List<char> data = new List<char>();
            while (true)
            {
                char v = (char)ReadByte(offset);
                offset += 1;
                if (v == 0)
                {
                    return new string(data.ToArray());
                }
                data.Add(v);
            };
        }

        /// <summary>
        /// Reads a null-terminated ASCII string at the given VA
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public string ReadCStringAtAddress(uint address) => ReadCString(_AddressMapper(address));
    }

    /// <summary>
    /// The exception that is thrown when you try to examine a file that is not a Portable Executable file.
    /// </summary>
    [Serializable]
    public sealed class FileNotPEExcception : Exception
    {
        /// <summary>
        /// The message-less constructors share one fixed message.
        /// </summary>
        internal FileNotPEExcception() : this("The file is not a PE file.") { }

        internal FileNotPEExcception(string message) : base(message) { }

        internal FileNotPEExcception(Exception inner) : base("The file is not a PE file.", inner) { }

        internal FileNotPEExcception(string message, Exception inner) : base(message, inner) { }

        private FileNotPEExcception(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Holds one method body, located by its MethodDef RVA. The header is parsed up front, while
    /// the code and exception sections are read lazily from the same file each time they are asked
    /// for.
    /// </summary>
    public class ILInfo
    {
        static readonly ReadOnlyCollection<SigType> _EmptyLocals = new List<SigType>().AsReadOnly();

        readonly MDSkimmer _Skimmer;
        readonly uint _ILHeaderOffset;
        /// <summary>
        /// Offset of the first IL byte from the header start. A tiny header is a single byte, so
        /// the default is 1. A fat header replaces it with its own size.
        /// </summary>
        readonly uint _CodeStartLocalOffset = 1;

        /// <summary>
        /// The size in bytes of the IL code
        /// </summary>
        public uint CodeSizeBytes { get; }

        /// <summary>
        /// The maximum number of items on the operand stack when executing the function
        /// </summary>
        public ushort MaxStack { get; } = 8;

        /// <summary>
        /// Identifies if the IL header is a fat header
        /// </summary>
        public bool HasFatHeader { get; }

        /// <summary>
        /// Identifies if there are more sections
        /// </summary>
        public bool HasMoreSections { get; }

        /// <summary>
        /// Identifies if the local variable signatures are initialized to 0 when the function is called
        /// </summary>
        public bool InitLocals { get; }

        /// <summary>
        /// The local variables of the function, if any. These will be empty if <see cref="HasFatHeader"/> is false.
        /// </summary>
        public ReadOnlyCollection<SigType> Locals { get; } = _EmptyLocals;

        /// <summary>
        /// The corresponding MethodDef of this IL
        /// </summary>
        public MethodDefRow MethodDef { get; }

        internal ILInfo(MDSkimmer skimmer, MethodDefRow methodDef)
        {
            _Skimmer = skimmer;
            MethodDef = methodDef;
            // The out offset is where the header sits, in the form GetStreamAtOffset accepts. The
            // code and extra sections are later found relative to it.
            using (var reader = new BinaryReader(_Skimmer.Explorer.GetStreamAtRVA(methodDef.RVA, out _ILHeaderOffset)))
            {
                var firstByte = reader.ReadByte();
                // The low two bits choose the format: 10 for tiny and 11 for fat. Any other value
                // leaves the defaults in place, with a code size of 0 and MaxStack of 8.
                var headerKind = firstByte & 0b0000_0011;
                switch (headerKind)
                {
                    case 0b10: //Tiny header
                        // A tiny header keeps the code size in its upper six bits, so at most 63
                        // bytes. For example, 0x2A gives 10 bytes. It has no locals or extra
                        // sections.
                        CodeSizeBytes = (uint)(firstByte >> 2);
                        break;
                    case 0b11: //Fat header
                        HasFatHeader = true;
                        var secondByte = reader.ReadByte();
                        // The flags take 12 bits: all of the first byte plus the low nibble of the
                        // second. 0x08 marks more sections and 0x10 marks InitLocals.
                        ushort flags = (ushort)(firstByte + ((secondByte & 0x0f) << 8));
                        HasMoreSections = (flags & 8) != 0;
                        InitLocals = (flags & 0x10) != 0;
                        // The upper nibble of the second byte is the header size in 4-byte units.
                        // For a standard size of 3, extra = 10 bytes remain after the flags: 2 for
                        // MaxStack, 4 for code size and 4 for the locals token, which leaves 0.
                        uint headerSize = (uint)(secondByte >> 4);
                        //should be 12, but just to be safe...
                        uint extra = (headerSize * 4) - 2;
                        // Each field is read only if the declared size leaves room for it, so a
                        // shorter header leaves the later fields at their defaults.
                        if (extra >= 2)
                        {
                            MaxStack = reader.ReadUInt16();
                            extra -= 2;
                        }
                        if (extra >= 4)
                        {
                            CodeSizeBytes = reader.ReadUInt32();
                            extra -= 4;
                        }
                        if (extra >= 4)
                        {
                            // The top byte of the token is the table index and the low 24 bits are
                            // the row. A token of 0 means the method declares no locals, so Locals
                            // stays empty.
                            uint localVarSigToken = reader.ReadUInt32();
                            //Null is a valid value
                            if (localVarSigToken != 0)
                            {
                                //Not null, enumerate the variables
                                TableIndex tableIndex = unchecked((TableIndex)(byte)(localVarSigToken >> 24));
                                if (tableIndex != TableIndex.StandAloneSig)
                                {
                                    throw new InvalidOperationException($"Non-standalone sig in local var sig ({tableIndex}).");
                                }
                                // The row's signature blob is decoded into the local variable
                                // types, in declaration order.
                                StandAloneSigToken standAloneSigToken = StandAloneSigToken.FromRawILToken(_Skimmer, localVarSigToken);
                                var row = standAloneSigToken.GetRow();
                                Locals = SignatureParser.DecodeLocalVarSig(row.Signature).AsReadOnly();
                            }
                        }
                        //Still must skip to the proper offset
                        _CodeStartLocalOffset = (headerSize * 4);
                        // For a size of 3, code begins 12 bytes past the header, whatever fields
                        // were read.
                        break;
                }
            }


        }

        /// <summary>
        /// Retrieves the IL stream, in intermediate language
        /// </summary>
        /// <returns></returns>
        public Stream GetILStream()
        {
            // Returns exactly CodeSizeBytes bytes starting at the first instruction, so the header
            // and any extra sections are not included.
            return _Skimmer.Explorer.GetStreamAtOffset(_ILHeaderOffset + _CodeStartLocalOffset, CodeSizeBytes);
        }

        /// <summary>
        /// Returns all of the raw instructions in this method
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Instruction> GetOperations() => Instruction.FromILStream(GetILStream());

        /// <summary>
        /// Crawls over all of the known "out-going" tokens (fields, methods, which might lead back to types, etc.) so that we can start with the
        /// entrypoint of this image and crawl out from there.
        /// </summary>
        /// <param name="callbacks"></param>
        public void CrawlIL(CrawlCallbacks callbacks)
        {
            foreach (var operation in GetOperations())
            {

                //Optimize for most specific kinds
                switch (operation.OperandType)
                {
                    // These operand types carry a metadata token, which is reported together with
                    // the opcode's text. Placing default before the other cases does not change
                    // how the switch matches.
                    case OperandType.Field:
                    case OperandType.Method:
                    case OperandType.Sig:
                    case OperandType.String:
                    case OperandType.Type:
                    case OperandType.Tok:
                        // Operand types that carry no token are skipped below. Any operand type
                        // not listed stops the crawl with NotSupportedException.
                        callbacks.OnRawTokenEncountered(operation.GetRawILToken(), operation.OpCode.FastToString());
                        break;
                    default:
                        throw new NotSupportedException($"Unknown operand type {operation.OperandType}.");
                    case OperandType.None: //Done
                    case OperandType.BranchTarget: //Positional
                    case OperandType.ShortBranchTarget: //Positional
                    case OperandType.I1: //Immediates
                    case OperandType.I4:
                    case OperandType.I8:
                    case OperandType.R4:
                    case OperandType.R8:
                    case OperandType.Switch: //Jump around code
                    case OperandType.VarIndex: //Indexes locals
                    case OperandType.ShortVarIndex:
                    case OperandType.CheckType: //Obsolete operation
                        break;
                }
            }

            // Only a catch clause names a type token. Filter, finally and fault clauses are
            // walked, but nothing is reported for them.
            foreach (var clause in GetAllEHClauses())
            {
                switch (clause.Kind)
                {
                    case EHKind.Catch:
                        callbacks.OnRawTokenEncountered(clause.RawToken, "catch");
                        break;
                    case EHKind.Filter:
                        break;
                    case EHKind.Finally:
                        break;
                    case EHKind.Fault:
                        break;
                    default:
                        throw new InvalidOperationException($"Unsupported EH kind 0x{(uint)clause.Kind:x8}");
                }

            }

            // Called once, after every instruction and clause has been reported. An exception
            // thrown earlier means it is never called.
            callbacks.ParseComplete();
        }

        /// <summary>
        /// Enumerates all of the extra sections of this IL.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IExtraILSectionInfo> GetExtraSections()
        {
            // Enumeration is lazy, and each section is parsed only when the next one is asked for.
            // A method without the more-sections flag yields nothing.
            var result = HasMoreSections;
            IExtraILSectionInfo currentExtraSection = null;
            while (result)
            {
                if (currentExtraSection == null)
                {
                    // The first section starts at the 4-byte boundary after the code. With a
                    // header at 0x250, a 12-byte header and 0x15 bytes of code, 0x271 rounds up to
                    // 0x274.
                    currentExtraSection = new ExtraILSectionInfo(this, (_ILHeaderOffset + _CodeStartLocalOffset + CodeSizeBytes).Pad4ByteAlign());
                }
                else
                {
                    currentExtraSection = currentExtraSection.GetNextSection();
                }

                yield return currentExtraSection;


                // Each section's own more-sections bit decides whether the chain goes on.
                result = currentExtraSection.HasMoreSections;
            }
        }

        /// <summary>
        /// Gets all of the EH clauses in this function.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<EHClause> GetAllEHClauses()
        {
            foreach (var section in GetExtraSections())
            {
                foreach (var clause in section.GetEHClauses())
                {
                    yield return clause;
                }
            }
        }

        /// <summary>
        /// Parses the 4-byte header of one data section that follows a method body. Its size and
        /// clause layout depend on whether the section is small or fat.
        /// </summary>
        class ExtraILSectionInfo : IExtraILSectionInfo
        {
            readonly ILInfo _Parent;
            readonly uint _Offset;
            public ExtraILSectionInfo(ILInfo parent, uint offset)
            {
                _Parent = parent;
                _Offset = offset;
                using (var reader = new BinaryReader(_Parent._Skimmer.Explorer.GetStreamAtOffset(_Offset, 4)))
                {
                    var loHeader = reader.ReadByte();
                    // Bit 0x01 marks an exception table. Any other kind of section, or one with
                    // bit 0x02 set, throws, so IsEHTable can always be true.
                    if ((loHeader & 1) != 1)
                    {
                        throw new InvalidOperationException("Extra section is not an EH table.");
                    }
                    if ((loHeader & 2) != 0)
                    {
                        throw new InvalidOperationException("Extra section has OptILTable bit set.");
                    }
                    IsFatSection = (loHeader & 0x40) != 0;
                    HasMoreSections = (loHeader & 0x80) != 0;
                    // Bit 0x40 chooses the fat layout, with a 24-bit size and 24-byte clauses,
                    // over the small one, with an 8-bit size and 12-byte clauses. Bit 0x80 means
                    // another section follows.
                    if (IsFatSection)
                    {
                        //Size is really a uint24
                        SizeBytes = (uint)(reader.ReadByte() | (reader.ReadByte() << 8) | (reader.ReadByte() << 16));
                    }
                    else
                    {
                        SizeBytes = reader.ReadByte();
                    }
                }
            }
            public bool IsEHTable { get; } = true;

            public bool IsFatSection { get; }

            public bool HasMoreSections { get; }

            public uint SizeBytes { get; }

            public IEnumerable<EHClause> GetEHClauses()
            {
                // SizeBytes includes the 4-byte header, so the clauses take the rest. The loop
                // reads clauses until that span runs out.
                using (var reader = new BinaryReader(_Parent._Skimmer.Explorer.GetStreamAtOffset(_Offset + 4, SizeBytes - 4)))
                {
                    while (reader.BaseStream.Position < reader.BaseStream.Length)
                    {
                        uint flags, tryOffset, tryLength, handlerOffset, handlerLength, classTokenOrFilterOffset;
                        if (IsFatSection)
                        {
                            flags = reader.ReadUInt32();
                            tryOffset = reader.ReadUInt32();
                            tryLength = reader.ReadUInt32();
                            handlerOffset = reader.ReadUInt32();
                            handlerLength = reader.ReadUInt32();
                            classTokenOrFilterOffset = reader.ReadUInt32();
                        }
                        else
                        {
                            // A small clause packs 16-bit flags and offsets with 8-bit lengths,
                            // but its token or filter offset is still a full 32 bits.
                            flags = reader.ReadUInt16();
                            tryOffset = reader.ReadUInt16();
                            tryLength = reader.ReadByte();
                            handlerOffset = reader.ReadUInt16();
                            handlerLength = reader.ReadByte();
                            classTokenOrFilterOffset = reader.ReadUInt32();
                        }
                        yield return new EHClause((EHKind)flags, tryOffset, tryLength, handlerOffset, handlerLength, classTokenOrFilterOffset);
                    }
                }
            }

            public IExtraILSectionInfo GetNextSection()
            {
                if (!HasMoreSections)
                {
                    throw new InvalidOperationException("There are no more sections");
                }
                // The next section starts at the 4-byte boundary after this one, counting this
                // section's header.
                return new ExtraILSectionInfo(_Parent, (_Offset + SizeBytes).Pad4ByteAlign());
            }
        }
    }
    /// <summary>
    /// Stores the last clause field as a single value. Its meaning depends on Kind, so it is
    /// exposed only through the accessor that fits that kind.
    /// </summary>
    public class EHClause
    {
        readonly uint _ClassTokenOrFilterOffsetValue;

        public EHClause(EHKind flags, uint tryOffset, uint tryLength, uint handlerOffset, uint handlerLength, uint classTokenOrFilterOffsetValue)
        {
            Kind = flags;
            TryOffset = tryOffset;
            TryLength = tryLength;
            HandlerOffset = handlerOffset;
            HandlerLength = handlerLength;
            _ClassTokenOrFilterOffsetValue = classTokenOrFilterOffsetValue;
        }


        /// <summary>
        /// The kind of exception handling clause.
        /// </summary>
        public EHKind Kind { get; }

        /// <summary>
        /// Offset in bytes of try block from start of method header.
        /// </summary>
        public uint TryOffset { get; }

        /// <summary>
        /// Length in bytes of try block.
        /// </summary>
        public uint TryLength { get; }

        /// <summary>
        /// Location of handler for this try block.
        /// </summary>
        public uint HandlerOffset { get; }

        /// <summary>
        /// Size of handler code in bytes.
        /// </summary>
        public uint HandlerLength { get; }

        /// <summary>
        /// Only valid when <see cref="Kind"/> is <see cref="EHKind.Filter"/>. Filter offset of start of filter region for this try block.
        /// </summary>
        public uint Offset
        {
            // Reading this for any kind but a filter throws, because the stored value is then a
            // type token or unused.
            get
            {
                if (Kind != EHKind.Filter)
                {
                    throw new InvalidOperationException($"Offset not value for kind: {Kind}");
                }
                return _ClassTokenOrFilterOffsetValue;
            }
        }

        /// <summary>
        /// Only valid when <see cref="Kind"/> is <see cref="EHKind.Catch"/>. The metadata token for a type-based exception handler.
        /// </summary>
        public uint RawToken
        {
            // Reading this for any kind but a catch throws. CrawlIL asks for it only on catch
            // clauses.
            get
            {
                if (Kind != EHKind.Catch)
                {
                    throw new InvalidOperationException($"Token not value for kind: {Kind}");
                }
                return _ClassTokenOrFilterOffsetValue;
            }
        }
    }
}
