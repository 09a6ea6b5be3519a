/*
 * Reads a Portable Executable image's headers and exposes its exports, imports, version resource
 * and debug information. The constructor reads the DOS header, probes the NT headers to tell PE32
 * from PE32+, and reads the section table. For each data directory whose size is non-zero it only
 * records a Lazy factory, so exports, imports, version info and debug data are parsed on first
 * access. Every accessor it hands out is given GetOffsetForRVA as its address mapping, and that
 * method looks up the section table read in the constructor. Dispose releases the underlying
 * FileExplorer only when this instance created it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Seltavex.Metadata.Structs;

namespace Seltavex.Metadata
{
    public class PEExplorer : IDisposable
    {
        /// <summary>
        /// True when this instance created its FileExplorer (the stream and path constructors);
        /// Dispose only releases the explorer in that case.
        /// </summary>
        private readonly bool _OwnsExplorer;
        public FileExplorer FileExplorer { get; }

        private readonly IMAGE_DOS_HEADER _DosHeader;

        public IMAGE_DOS_HEADER DosHeader => _DosHeader;

        /// <summary>
        /// This field of type <see cref="IMAGE_NT_HEADERS32">IMAGE_NT_HEADERS32</see> or
        /// <see cref="IMAGE_NT_HEADERS64">IMAGE_NT_HEADERS64</see> depending on the PE type.
        /// </summary>
        private readonly object _NTHeader;

        /// <summary>
        /// Exactly one of the two outputs is set, by matching the boxed header's runtime type; both
        /// stay null only if the header field was never assigned.
        /// </summary>
        public void GetNTHeader(out IMAGE_NT_HEADERS32? header32, out IMAGE_NT_HEADERS64? header64)
        {
            header32 = null;
            header64 = null;
            if (_NTHeader is IMAGE_NT_HEADERS64 h64)
            {
                header64 = h64;
            }
            else if(_NTHeader is IMAGE_NT_HEADERS32 h32)
            {
                header32 = h32;
            }
        }

        /// <summary>
        /// An <see cref="IMAGE_DATA_DIRECTORY"/> describing the location of
        /// the CLR header data.
        /// </summary>
        public IMAGE_DATA_DIRECTORY ClrData { get; }

        private readonly IMAGE_SECTION_HEADER[] _Sections;
        /// <summary>
        /// Each access copies the section array into a new list, so callers cannot change the
        /// headers that RVA lookups rely on.
        /// </summary>
        public ReadOnlyCollection<IMAGE_SECTION_HEADER> Sections => _Sections.ToList().AsReadOnly();

        public uint HeaderTimeStamp { get; }
        public uint HeaderSizeOfImage { get; }
        public MachineType MachineType { get; }
        public PEType PEType { get; }

        private readonly Lazy<VersionInfo> _VersionInfo;
        /// <summary>
        /// Null when the resource directory was empty, and also when the factory finds no version
        /// resource.
        /// </summary>
        public VersionInfo VersionInfo => _VersionInfo?.Value;

        private readonly Lazy<HarvestedDebugData> _HarvestedDebugData;
        /// <summary>
        /// Reading this runs the debug-directory scan on first access; the result is null when
        /// there is no debug directory or no RSDS CodeView entry was found.
        /// </summary>
        public PdbInfo PdbInfo => _HarvestedDebugData?.Value?.PdbInfo;
        /// <summary>
        /// False both when there is no debug directory and when the scan found no
        /// reproducible-build entry.
        /// </summary>
        public bool HasDeterministicSentinel => _HarvestedDebugData?.Value.HasDeterministicSentinel ?? false;

        /// <summary>
        /// Returns a new decompressing stream on each call, or null when no entry with the MPDB
        /// signature was found; the caller owns and should dispose it.
        /// </summary>
        public Stream GetEmbeddedPortablePdbStream()
        {
            if (_HarvestedDebugData?.Value?.EmbeddedPortablePDBStreamOffset is uint offset)
            {
                // The deflate data follows the "MPDB" signature and the 4-byte uncompressed size,
                // 8 bytes past the entry's raw-data offset, and is SizeOfData minus 8 bytes long.
                return new DeflateStream(
                    GetStreamAtOffset(offset + 8, _HarvestedDebugData.Value.EmbeddedPortablePDBCompressedSize),
                    CompressionMode.Decompress
                );
            }
            // Reached when there is no debug directory or no embedded portable PDB entry.
            return null;
        }

        private readonly Lazy<ExportsInfo> _ExportsInfo;
        public ExportsInfo ExportsInfo => _ExportsInfo?.Value;

        private readonly Lazy<ReadOnlyCollection<ImportLibrary>> _ImportsInfo;
        public ReadOnlyCollection<ImportLibrary> ImportsInfo => _ImportsInfo?.Value;

        /// <summary>
        /// The CLR directory is only taken as present by its size; its virtual address is not
        /// checked.
        /// </summary>
        public bool HasClrData => ClrData.Size != 0;

        /// <summary>
        /// Opens a view at a file offset, and still passes GetOffsetForRVA so address-based reads
        /// within the view are mapped through the section table.
        /// </summary>
        public FileExplorerAccessor GetAccessorAtOffset(uint offset, uint size, bool allowViewTruncation = false) => this.FileExplorer.GetAccessor(
            offset,
            size,
            GetOffsetForRVA,
            allowViewTruncation
        );

        /// <summary>
        /// A whole-file accessor, used where reads are made by RVA rather than at an offset within
        /// a view.
        /// </summary>
        public FileExplorerAccessor GetAccessor() => this.FileExplorer.GetAccessor(
            GetOffsetForRVA
        );

        /// <summary>
        /// Maps the RVA to a file offset first, so it throws when no section contains the RVA.
        /// </summary>
        public FileExplorerAccessor GetAccessorAtRVA(uint rva, uint size, bool allowViewTruncation = false) => this.FileExplorer.GetAccessor(
            GetOffsetForRVA(rva),
            size,
            GetOffsetForRVA,
            allowViewTruncation
        );

        /// <summary>
        /// The offset is a file offset, not an RVA; GetStreamAtRVA and the embedded PDB stream both
        /// use this.
        /// </summary>
        internal Stream GetStreamAtOffset(uint offset, uint length)
        {
            return this.FileExplorer.GetStream(offset, length);
        }

        /// <summary>
        /// The explorer built here is owned, so Dispose will release it.
        /// </summary>
        public PEExplorer(Stream stream)
            : this(new FileExplorer(stream), true)
        {
        }

        public PEExplorer(string path)
            : this(new FileExplorer(path), true)
        {
        }

        /// <summary>
        /// When ownsExplorer is false the caller keeps responsibility for disposing the explorer,
        /// even if this constructor throws.
        /// </summary>
        public PEExplorer(FileExplorer explorer, bool ownsExplorer = false)
        {
            _OwnsExplorer = ownsExplorer;

            // Set only after every step succeeds; the finally block disposes on any exception so
            // an owned explorer is not leaked by a failed construction.
            bool success = false;
            try
            {
                this.FileExplorer = explorer;

                // An empty input is rejected before any header read is tried.
                if (this.FileExplorer.ByteLength == 0)
                {
                    throw new InvalidOperationException("The file is zero-length.");
                }

                IMAGE_DATA_DIRECTORY eatDirectory;
                IMAGE_DATA_DIRECTORY iatDirectory;
                IMAGE_DATA_DIRECTORY resourceDataDirectory;
                IMAGE_DATA_DIRECTORY debugData;

                // The header accessor gets an identity address mapping because the section table
                // needed by GetOffsetForRVA has not been read yet; all header reads here are by
                // file offset.
                using (var headerAccessor = this.FileExplorer.GetAccessor(x => x))
                {
                    // The readonly field can be passed as an out argument because this runs inside
                    // the constructor.
                    readStruct(0, "DOS Header", out _DosHeader);

                    if (DosHeader.e_magic != "MZ")
                    {
                        throw new FileNotPEExcception("The magic number isn't 'MZ'");
                    }


                    // Signature, FileHeader and OptionalHeader.Magic sit at the same offsets in
                    // both header layouts, so a 32-bit read is enough to check the signature and
                    // choose the layout.
                    IMAGE_NT_HEADERS32 ntHeader32;
                    try
                    {
                        // A failure here (for example e_lfanew pointing past the end) is reported
                        // as a not-PE file rather than a read error.
                        readStruct(DosHeader.e_lfanew, "NT_HEADERS32 (probe)", out ntHeader32);
                    }
                    catch (Exception e)
                    {
                        throw new FileNotPEExcception("Count not load the NT headers.", e);
                    }

                    // 0x00004550 is "PE\0\0" read as a little-endian 32-bit value.
                    if (ntHeader32.Signature != 0x00004550)
                    {
                        throw new FileNotPEExcception("The NT Header signature isn't 'PE\\0\\0'");
                    }
                    HeaderTimeStamp = ntHeader32.FileHeader.TimeDateStamp;

                    // Magic 0x20B marks PE32+; every other value, including invalid ones, is
                    // treated as PE32.
                    if (ntHeader32.OptionalHeader.Magic == 0x20B)
                    {
                        // 64-bit
                        PEType = PEType.PE32Plus;

                        IMAGE_NT_HEADERS64 ntHeader64;
                        // The same offset is read again with the 64-bit layout, whose optional
                        // header has wider fields and so puts the data directories at other
                        // positions.
                        readStruct(DosHeader.e_lfanew, "NT_HEADERS64", out ntHeader64);
                        _NTHeader = ntHeader64;

                        eatDirectory = ntHeader64.OptionalHeader.EATDataDirectory;
                        iatDirectory = ntHeader64.OptionalHeader.IATDataDirectory;
                        resourceDataDirectory = ntHeader64.OptionalHeader.ResourceDataDirectory;
                        ClrData = ntHeader64.OptionalHeader.ClrDataDirectory;
                        debugData = ntHeader64.OptionalHeader.DebugDataDirectory;

                        HeaderSizeOfImage = ntHeader64.OptionalHeader.SizeOfImage;
                        MachineType = (MachineType)ntHeader64.FileHeader.Machine;
                    }
                    else
                    {
                        // Not 64-bit
                        PEType = PEType.PE32;

                        // The probe read is kept as the header, since it already has the PE32
                        // layout.
                        _NTHeader = ntHeader32;

                        eatDirectory = ntHeader32.OptionalHeader.EATDataDirectory;
                        iatDirectory = ntHeader32.OptionalHeader.IATDataDirectory;
                        resourceDataDirectory = ntHeader32.OptionalHeader.ResourceDataDirectory;
                        ClrData = ntHeader32.OptionalHeader.ClrDataDirectory;
                        debugData = ntHeader32.OptionalHeader.DebugDataDirectory;

                        HeaderSizeOfImage = ntHeader32.OptionalHeader.SizeOfImage;
                        MachineType = (MachineType)ntHeader32.FileHeader.Machine;
                    }

                    // The section table follows the 4-byte signature, the file header and the
                    // optional header whose size the file header gives. For example, with e_lfanew
                    // 0x80, a 20-byte file header and SizeOfOptionalHeader 0xE0, the table starts
                    // at 0x80 + 4 + 20 + 224 = 0x178. The probe's FileHeader is valid for both
                    // layouts, and checked throws on overflow.
                    var sectionHeadersOffset = checked((uint)((DosHeader.e_lfanew + 4 /* PE Header bytes */)
                        + Marshal.SizeOf<IMAGE_FILE_HEADER>(ntHeader32.FileHeader) + ntHeader32.FileHeader.SizeOfOptionalHeader));
                    // A NumberOfSections of zero gives an empty table, after which every RVA
                    // lookup throws.
                    _Sections = new IMAGE_SECTION_HEADER[ntHeader32.FileHeader.NumberOfSections];
                    for (int i = 0; i < _Sections.Length; i++)
                    {
                        // Section i is read at the table start plus i times the marshalled header
                        // size.
                        headerAccessor.Read((uint)(sectionHeadersOffset + Marshal.SizeOf(typeof(IMAGE_SECTION_HEADER)) * i), out IMAGE_SECTION_HEADER section);
                        _Sections[i] = section;
                    }

                    // Wraps read failures so the message names the structure that could not be
                    // read.
                    void readStruct<T>(long position, string desc, out T t) where T : struct
                    {
                        try
                        {
                            headerAccessor.Read(position, out t);
                        }
                        catch (Exception e)
                        {
                            throw new InvalidOperationException("Could not read " + desc + ".", e);
                        }
                    }
                }

                // Export parsing is deferred; any exception thrown by this factory surfaces on
                // first access to ExportsInfo, and Lazy's default mode rethrows it on later
                // accesses.
                if (eatDirectory.Size > 0)
                {
                    _ExportsInfo = new Lazy<ExportsInfo>(() =>
                    {
                        using (var eatSegment = GetAccessorAtRVA(eatDirectory.VirtualAddress, eatDirectory.Size))
                        {
                            eatSegment.Read(0, out IMAGE_EXPORT_DIRECTORY exportDirectory);
                            var functions = new List<ExportedFunction>();
                            if (exportDirectory.NumberOfFunctions > 0)
                            {
                                // The count is checked against the file length before the array is
                                // allocated, and widening to ulong keeps the product from
                                // overflowing. For example, 0x40000000 entries need 4 GiB, which
                                // no smaller file can hold, so it throws.
                                if ((ulong)exportDirectory.NumberOfFunctions * sizeof(uint) > this.FileExplorer.ByteLength)
                                {
                                    throw new InvalidOperationException($"The export function count {exportDirectory.NumberOfFunctions} exceeds the file size.");
                                }
                                var functionRVAs = new uint[exportDirectory.NumberOfFunctions];
                                // AddressOfFunctions is an RVA, so this reads through the
                                // accessor's section mapping rather than at an offset within the
                                // view.
                                eatSegment.ReadArrayAtAddress(exportDirectory.AddressOfFunctions, functionRVAs, 0, checked((int)exportDirectory.NumberOfFunctions));
                                for (uint i = 0; i < exportDirectory.NumberOfFunctions; i++)
                                {
                                    // The exported ordinal is Base plus the table index, for
                                    // example Base 1 and index 0 give ordinal 1.
                                    functions.Add(new ExportedFunction(exportDirectory.Base + i, functionRVAs[i]));
                                }

                                if (exportDirectory.NumberOfNames > 0)
                                {
                                    if ((ulong)exportDirectory.NumberOfNames * sizeof(uint) > this.FileExplorer.ByteLength)
                                    {
                                        throw new InvalidOperationException($"The export name count {exportDirectory.NumberOfNames} exceeds the file size.");
                                    }
                                    var nameRVAs = new uint[exportDirectory.NumberOfNames];
                                    var nameOrdinals = new ushort[exportDirectory.NumberOfNames];
                                    // The name and name-ordinal arrays are parallel: entry i names
                                    // the function whose table index is nameOrdinals[i].
                                    eatSegment.ReadArrayAtAddress(exportDirectory.AddressOfNames, nameRVAs, 0, checked((int)exportDirectory.NumberOfNames));
                                    eatSegment.ReadArrayAtAddress(exportDirectory.AddressOfNameOrdinals, nameOrdinals, 0, checked((int)exportDirectory.NumberOfNames));

                                    for (int i = 0; i < exportDirectory.NumberOfNames; i++)
                                    {
                                        // Name ordinals index the function table directly, without
                                        // Base, so they must fall below the function count.
                                        if (nameOrdinals[i] >= functions.Count)
                                        {
                                            throw new InvalidOperationException($"The export name ordinal {nameOrdinals[i]} is outside the export function table.");
                                        }
                                        var name = eatSegment.ReadCStringAtAddress(nameRVAs[i]);
                                        // Functions without a name entry keep their default name.
                                        functions[nameOrdinals[i]].Name = name;
                                    }
                                }
                            }

                            // The module name is read even when the export table has no functions.
                            var moduleName = eatSegment.ReadCStringAtAddress(exportDirectory.Name);

                            return new ExportsInfo(moduleName, functions);
                        }
                    });
                }

                // Import parsing is deferred, as with exports.
                if (iatDirectory.Size > 0)
                {
                    _ImportsInfo = new Lazy<ReadOnlyCollection<ImportLibrary>>(() =>
                    {
                        // A whole-file accessor is used because descriptors, thunks and hint/name
                        // entries are all reached by RVA and may lie outside the directory's
                        // range.
                        using (var iatSegment = GetAccessor())
                        {
                            var iatStructSize = Marshal.SizeOf<IMAGE_IMPORT_DESCRIPTOR>();

                            int structOffset = 0;

                            Func<uint, ulong> readAddress;

                            // The top bit of a thunk marks import by ordinal: bit 31 (0x80000000)
                            // for PE32 and bit 63 for PE32+, which also uses 8-byte thunks.
                            ulong importByOrdinalBit = unchecked((uint)1 << 31);
                            uint readAddressIntPtrSiz = 4;
                            if (this.PEType == PEType.PE32Plus)
                            {
                                importByOrdinalBit = unchecked((ulong)1 << 63);
                                readAddressIntPtrSiz = 8;
                                readAddress = (address) => iatSegment.ReadUInt64AtAddress(address);
                            }
                            else
                            {
                                readAddress = (address) => iatSegment.ReadUInt32AtAddress(address);
                            }

                            var libraries = new List<ImportLibrary>();
                            // Descriptors are read one after another from the directory's RVA
                            // until a terminating entry; the directory's Size is not used as a
                            // bound.
                            while (true)
                            {
                                iatSegment.ReadAtAddress<IMAGE_IMPORT_DESCRIPTOR>(
                                    checked((uint)(iatDirectory.VirtualAddress + structOffset * iatStructSize)),
                                    out var entry
                                );
                                structOffset++;

                                // An all-zero descriptor ends the list, and a descriptor with no
                                // name RVA is also treated as the end.
                                if ((entry.OriginalFirstThunk == 0
                                    && entry.TimeDateStamp == 0
                                    && entry.ForwarderChain == 0
                                    && entry.Name1 == 0
                                    && entry.FirstThunk == 0)
                                    || entry.Name1 == 0)
                                {
                                    break;
                                }

                                var name = iatSegment.ReadCStringAtAddress(entry.Name1);

                                // Read the referenced imports
                                var functions = new List<ImportFunction>();
                                // Thunks are walked from the lookup table (OriginalFirstThunk);
                                // when it is zero the library is recorded with no functions.
                                var functionAddress = entry.OriginalFirstThunk;
                                while (true)
                                {
                                    if (functionAddress == 0) break;

                                    // Read function name locations
                                    var relFunctionAddress = readAddress(functionAddress);
                                    // A zero thunk ends this library's function list.
                                    if (relFunctionAddress == 0) break;

                                    // For example, a PE32 thunk of 0x80000005 has the ordinal bit
                                    // set and gives ordinal 5.
                                    if ((relFunctionAddress & importByOrdinalBit) != 0)
                                    {
                                        // function is imported by ordinal
                                        var ordinal = relFunctionAddress & ~importByOrdinalBit;

                                        functions.Add(new ImportFunction(checked((uint)ordinal)));
                                    }
                                    else
                                    {
                                        // function is imported by name
                                        var hint = iatSegment.ReadUInt16AtAddress(checked((uint)relFunctionAddress));
                                        // Otherwise the thunk is the RVA of a hint/name entry: a
                                        // 16-bit hint followed by the name string at +2.
                                        var functionName = iatSegment.ReadCStringAtAddress(checked((uint)(relFunctionAddress + 2)));

                                        // Create import entry
                                        functions.Add(new ImportFunction(functionName, hint));
                                    }

                                    // Steps to the next thunk, 4 or 8 bytes on by PE type.
                                    functionAddress += readAddressIntPtrSiz;
                                }
                                libraries.Add(new ImportLibrary(name, functions));
                            }
                            return libraries.AsReadOnly();
                        }
                    });
                }

                // The version resource is only looked for when the resource directory has both an
                // address and a size.
                if (resourceDataDirectory.VirtualAddress > 0 && resourceDataDirectory.Size > 0)
                {
                    _VersionInfo = new Lazy<VersionInfo>(() =>
                    {
                        // View truncation is allowed here, unlike for the other directories.
                        using (var rsrcSegment = GetAccessorAtRVA(resourceDataDirectory.VirtualAddress, resourceDataDirectory.Size, true))
                        {
                            // Looks for the root entry with type ID 16 (RT_VERSION);
                            // SingleOrDefault throws if more than one is found.
                            var rcDataPointer = rsrcSegment.ReadDirectory(0)
                                .SubDirectories.Where(s => s.Name == "ID:16").SingleOrDefault();
                            if (rcDataPointer != null)
                            {
                                var rcData = rsrcSegment.ReadDirectory(rcDataPointer.Offset);
                                // Only the first name-level entry under the version type is used.
                                var v1rcData = rsrcSegment.ReadDirectory(rcData.SubDirectories[0].Offset);
                                // Language ID 1033 (US English) is preferred; otherwise the first
                                // language entry is taken.
                                var vsVerData = v1rcData.DataEntries.Where(s => s.Name == "ID:1033").SingleOrDefault();
                                if (vsVerData == null)
                                {
                                    vsVerData = v1rcData.DataEntries.FirstOrDefault();
                                }
                                if (vsVerData != null)
                                {
                                    // The data entry's OffsetToData is an RVA, which
                                    // GetVersionInfo maps to a file offset.
                                    rsrcSegment.Read(vsVerData.Offset, out IMAGE_RESOURCE_DATA_ENTRY dataEntry_VS_VERSION_INFO);
                                    return GetVersionInfo(dataEntry_VS_VERSION_INFO.OffsetToData);
                                }
                            }
                        }
                        return null;
                    });
                }

                // Debug data is scanned once on first access, and the results are shared by
                // PdbInfo, HasDeterministicSentinel and the embedded PDB stream.
                if (debugData.Size > 0)
                {
                    _HarvestedDebugData = new Lazy<HarvestedDebugData>(() =>
                    {
                        var toReturn = new HarvestedDebugData();
                        using (var debugDataSegment = GetAccessorAtRVA(debugData.VirtualAddress, debugData.Size))
                        {
                            int debugDirectoryStructSize = Marshal.SizeOf(typeof(IMAGE_DEBUG_DIRECTORY));
                            // The entry count is the directory size divided by the entry size, so
                            // trailing bytes that do not form a whole entry are ignored; for
                            // example, a size of 84 with 28-byte entries gives 3 entries.
                            var directories = debugData.Size / debugDirectoryStructSize;
                            for (int structOffset = 0; structOffset < directories; structOffset++)
                            {
                                debugDataSegment.Read((uint)(structOffset * debugDirectoryStructSize), out IMAGE_DEBUG_DIRECTORY dbgDir);
                                // Entry types not listed here are skipped.
                                switch (dbgDir.Type)
                                {
                                    case 0: // IMAGE_DEBUG_TYPE_UNKNOWN
                                    case 1: // IMAGE_DEBUG_TYPE_COFF
                                        break; // ignore un-supported
                                    case 2: // IMAGE_DEBUG_TYPE_CODEVIEW
                                        // CodeView data is located by PointerToRawData, a file
                                        // offset, so the accessor is opened by offset rather than
                                        // by RVA.
                                        using (var debugPDBData = GetAccessorAtOffset(dbgDir.PointerToRawData, dbgDir.SizeOfData))
                                        {
                                            var debugPDBSigBytes = new byte[4];
                                            debugPDBData.ReadArray(0, debugPDBSigBytes);
                                            // The first four bytes give the CodeView format;
                                            // unrecognised signatures are ignored.
                                            var debugPDBSig = Encoding.ASCII.GetString(debugPDBSigBytes);

                                            switch (debugPDBSig)
                                            {
                                                case "NB10":
                                                    {
                                                        debugPDBData.Read(0, out CV_INFO_PDB20 pdb20);
                                                        var debugPDBHeaderSize = Marshal.SizeOf(pdb20);
                                                        // The PDB path fills the rest of the entry after the
                                                        // fixed header. For example, with SizeOfData 0x50
                                                        // and a 24-byte header the name buffer is 56 bytes
                                                        // before trailing zeros are trimmed.
                                                        var nameLength = dbgDir.SizeOfData - debugPDBHeaderSize;
                                                        if (nameLength < 0 || (ulong)nameLength > this.FileExplorer.ByteLength)
                                                        {
                                                            throw new InvalidOperationException($"Invalid debug data size: {dbgDir.SizeOfData}");
                                                        }
                                                        var nameBytes = new byte[nameLength];
                                                        debugPDBData.ReadArray(debugPDBHeaderSize, nameBytes);
                                                        while (nameLength > 0 && nameBytes[nameLength - 1] == 0) nameLength--; // Trim trailing zeros
                                                        var debugPDBName = Encoding.ASCII.GetString(nameBytes, 0, (int)nameLength);
                                                        break;
                                                    }
                                                case "RSDS":
                                                    {
                                                        debugPDBData.Read(0, out CV_INFO_PDB70 pdb70);
                                                        var debugPDBHeaderSize = Marshal.SizeOf(pdb70);
                                                        // A size smaller than the header gives a negative
                                                        // length, which is rejected before the allocation.
                                                        var nameLength = dbgDir.SizeOfData - debugPDBHeaderSize;
                                                        if (nameLength < 0 || (ulong)nameLength > this.FileExplorer.ByteLength)
                                                        {
                                                            throw new InvalidOperationException($"Invalid debug data size: {dbgDir.SizeOfData}");
                                                        }
                                                        var nameBytes = new byte[nameLength];
                                                        debugPDBData.ReadArray(debugPDBHeaderSize, nameBytes);
                                                        while (nameLength > 0 && nameBytes[nameLength - 1] == 0) nameLength--; // Trim trailing zeros
                                                        var debugPDBName = Encoding.UTF8.GetString(nameBytes, 0, (int)nameLength);

                                                        // When several RSDS entries are present, the last
                                                        // one wins.
                                                        toReturn.PdbInfo = new PdbInfo(debugPDBName, pdb70.Signature, pdb70.Age);

                                                        break;
                                                    }
                                            }
                                        }
                                        break;
                                    case 16: // IMAGE_DEBUG_TYPE_REPRO
                                        // Only the entry's presence is recorded; its data is not
                                        // read.
                                        toReturn.HasDeterministicSentinel = true;
                                        break;
                                    case 17: // IMAGE_DEBUG_TYPE_EMBEDDED_PORTABLE_PDB
                                        using (var epdbSegment = GetAccessorAtOffset(dbgDir.PointerToRawData, dbgDir.SizeOfData))
                                        {
                                            var signatureBuffer = new byte[4];
                                            epdbSegment.ReadArray(0, signatureBuffer);
                                            var signature = Encoding.ASCII.GetString(signatureBuffer);

                                            // Entries without the MPDB signature are ignored.
                                            if (signature == "MPDB")
                                            {
                                                // The raw-data offset is stored, and
                                                // GetEmbeddedPortablePdbStream skips the 8-byte
                                                // signature and size prefix.
                                                toReturn.EmbeddedPortablePDBStreamOffset = dbgDir.PointerToRawData;
                                                toReturn.EmbeddedPortablePDBUncompressedSize = epdbSegment.ReadUInt32(4);
                                                // The compressed length is the entry size minus that
                                                // 8-byte prefix.
                                                toReturn.EmbeddedPortablePDBCompressedSize = dbgDir.SizeOfData - 8u;
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                        return toReturn;
                    });
                }

                success = true;
            }
            finally
            {
                if (!success) this.Dispose();
            }
        }

        /// <summary>
        /// Find the section containing a given RelativeVirutalAddress
        /// </summary>
        [Obsolete("Most places should use GetOffsetForRVA instead")]
        private IMAGE_SECTION_HEADER FindSection(uint rva)
        {
            // Sections are scanned in table order and the first whose range matches is returned.
            foreach (var section in _Sections)
            {
                // The range is half-open: a section at 0x2000 with VirtualSize 0x1500 covers RVAs
                // 0x2000 to 0x34FF, so 0x3500 does not match.
                if (rva >= section.VirtualAddress && rva < section.VirtualAddress + section.VirtualSize)
                {
                    return section;
                }
            }
            throw new InvalidOperationException($"The RVA {rva} could not be found in any PE sections.");
        }

        /// <summary>
        /// Every accessor uses this mapping, so any RVA that is not in a section throws
        /// InvalidOperationException.
        /// </summary>
        private uint GetOffsetForRVA(uint rva) => FindSection(rva).GetOffset(rva);

        private VersionInfo GetVersionInfo(uint rva)
        {
            {
                var offset = GetOffsetForRVA(rva);
                // The block's total length is its first 16-bit word, read little-endian straight
                // from the underlying bytes; for example, bytes 0x5C 0x03 give 0x035C = 860.
                var length = ((uint)FileExplorer.UnderlyingArray[offset + 0]) | ((uint)FileExplorer.UnderlyingArray[offset + 1] << 8);
                using (var verInfoSegment = GetAccessorAtOffset(offset, length))
                {
                    // The word at offset 2 is the header's value length (wValueLength).
                    var wValueLength = verInfoSegment.ReadUInt16(2);
                    // The header's type word is read but not checked.
                    var wType = verInfoSegment.ReadUInt16(4);

                    // The key string starts right after the three 16-bit header words.
                    uint currentOffset = 6;
                    var szKey = verInfoSegment.ReadUnicodeVersionString(ref currentOffset);
                    if (szKey != "VS_VERSION_INFO")
                    {
                        throw new InvalidOperationException("The version key string was incorrect: " + szKey);
                    }

                    // The fixed-info value is aligned with Pad4ByteAlign after the key, as the
                    // version block layout requires.
                    currentOffset = currentOffset.Pad4ByteAlign();
                    // The value must be exactly one VS_FIXEDFILEINFO; any other length is rejected
                    // before it is read.
                    if (wValueLength != Marshal.SizeOf<Structs.VS_FIXEDFILEINFO>())
                    {
                        throw new InvalidOperationException($"Unexpected value length: {wValueLength}");
                    }
                    verInfoSegment.Read(currentOffset, out Structs.VS_FIXEDFILEINFO Value);
                    var fileVersion = new Version(
                        (int)Value.FileVersionMajor,
                        (int)Value.FileVersionMinor,
                        (int)Value.FileVersionBuild,
                        (int)Value.FileVersionRevision
                    );
                    var productVersion = new Version(
                        (int)Value.ProductVersionMajor,
                        (int)Value.ProductVersionMinor,
                        (int)Value.ProductVersionBuild,
                        (int)Value.ProductVersionRevision
                    );
                    // Only flag bits that FileFlagsMask marks as valid are kept.
                    var flags = (VersionFileFlags)(Value.FileFlags & Value.FileFlagsMask);
                    // Children start at the next aligned offset after the fixed-info value.
                    currentOffset = (currentOffset + wValueLength).Pad4ByteAlign();

                    // Computed as a signed long so it goes to zero or below, ending the loop, once
                    // the offset reaches or passes the block's length.
                    var remainingBytes = (long)length - currentOffset;
                    var stringPairs = new List<Tuple<string, string>>();
                    while (remainingBytes > 0)
                    {
                        var childLength = verInfoSegment.ReadUInt16(currentOffset);
                        var childValueLength = verInfoSegment.ReadUInt16(currentOffset + 2);
                        var childType = verInfoSegment.ReadUInt16(currentOffset + 4);

                        var childKeyOffset = currentOffset + 6;
                        var childKey = verInfoSegment.ReadUnicodeVersionString(ref childKeyOffset);

                        switch (childKey)
                        {
                            case "VarFileInfo":
                                break;
                            case "StringFileInfo":
                                // Only one set of string pairs is allowed; a second StringFileInfo
                                // after pairs were collected throws.
                                if (stringPairs.Count > 0) throw new InvalidOperationException("Encountered more than one version string tables.");
                                if (childType != 1 && childType != 0) throw new InvalidOperationException("Expected child type 0 or 1. Actual: " + childType);
                                // The first string table starts at the aligned offset after the
                                // StringFileInfo key.
                                var stfiStartOff = childKeyOffset.Pad4ByteAlign();

                                var stfiLength = verInfoSegment.ReadUInt16(stfiStartOff);
                                var stfiValueLength = verInfoSegment.ReadUInt16(stfiStartOff + 2);
                                if (stfiValueLength != 0) throw new InvalidOperationException("string table value length was not 0: " + stfiValueLength);

                                var stfiType = verInfoSegment.ReadUInt16(stfiStartOff + 4);
                                var stfiKeyOffset = stfiStartOff + 6;
                                // The table's key is read only to step past it to the first string
                                // entry.
                                var stfiKey = verInfoSegment.ReadUnicodeVersionString(ref stfiKeyOffset);

                                var childOffset = stfiKeyOffset.Pad4ByteAlign();

                                // Bytes left are measured to the end of this string table, not the
                                // whole block.
                                var stfiRemainingBytes = (long)(stfiStartOff + stfiLength) - childOffset;
                                while (stfiRemainingBytes > 0)
                                {
                                    var strTableEntryLength = verInfoSegment.ReadUInt16(childOffset);
                                    // An entry of length 0 ends the table, as stepping by it would
                                    // never move on.
                                    if (strTableEntryLength == 0) break;
                                    var strTableEntryValueLength = verInfoSegment.ReadUInt16(childOffset + 2);
                                    var strTableEntryOffset = childOffset + 6;
                                    // Each entry holds a key and then, at the next aligned offset,
                                    // its value string.
                                    var strTableEntryKey = verInfoSegment.ReadUnicodeVersionString(ref strTableEntryOffset);
                                    strTableEntryOffset = strTableEntryOffset.Pad4ByteAlign();
                                    var strTableEntryValue = verInfoSegment.ReadUnicodeVersionString(ref strTableEntryOffset);
                                    stringPairs.Add(Tuple.Create(strTableEntryKey, strTableEntryValue));

                                    // The next entry starts at this entry's start plus its length,
                                    // aligned.
                                    childOffset = (childOffset + strTableEntryLength).Pad4ByteAlign();
                                    stfiRemainingBytes = (long)(stfiStartOff + stfiLength) - childOffset;
                                }

                                break;
                            default: throw new InvalidOperationException($"Unknown version child type {childType}");
                        }

                        // A child of length 0 ends the block, as stepping by it would never move on.
                        if (childLength == 0) break;
                        // Steps over the child by its own length, so VarFileInfo and any other
                        // string tables inside StringFileInfo are skipped.
                        currentOffset = (currentOffset + childLength).Pad4ByteAlign();
                        remainingBytes = (long)length - currentOffset; // This byte length value is not PAD4 aligned so we're fine to bypass the remaining padding
                    }

                    return new VersionInfo(
                        fileVersion,
                        productVersion,
                        flags,
                        stringPairs
                    );
                }
            }
        }

        /// <summary>
        /// Nothing is released when the explorer was passed in without ownership.
        /// </summary>
        public void Dispose()
        {
            if (_OwnsExplorer)
            {
                this.FileExplorer?.Dispose();
            }
        }

        /// <summary>
        /// rvaOffset returns the file offset the RVA maps to, and it throws if no section contains
        /// the RVA.
        /// </summary>
        public Stream GetStreamAtRVA(uint rva, out uint rvaOffset, uint? length = null)
        {
            var section = FindSection(rva);

            rvaOffset = section.GetOffset(rva);

            // When no length is given, the stream runs to the end of the section's raw data.
            return GetStreamAtOffset(rvaOffset, length ?? section.GetRemainingSize(rva));
        }
    }
}
