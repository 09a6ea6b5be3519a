/*
 * Checks PEExplorer against System.Reflection.PortableExecutable and FileVersionInfo on a managed
 * fixture and on a native e_sqlite3.dll. The tests cover headers, sections, CLI data reached by
 * RVA, imports and exports, the version resource, and the debug directory with its embedded PDB.
 * Several tests patch a byte copy in place and open it through a MemoryStream, to see how the
 * explorer handles altered input. OffsetOf turns RVAs into file offsets through the oracle's
 * section table, so patches land where the explorer will read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection.PortableExecutable;
using System.Security.Cryptography;
using System.Text;
using Seltavex.Metadata;
using Xunit;

namespace Seltavex.Tests
{
    public class PEExplorerTests
    {
        /// <summary>
        /// The native DLL is expected next to the test assembly in the output directory.
        /// </summary>
        static string NativePath => Path.Combine(AppContext.BaseDirectory, "e_sqlite3.dll");

        static PEHeaders Oracle(byte[] bytes) => new PEHeaders(new MemoryStream(bytes));

        /// <summary>The file offset of an RVA, found through the oracle's section table.</summary>
        static int OffsetOf(PEHeaders h, int rva)
        {
            var s = h.SectionHeaders[h.GetContainingSectionIndex(rva)];
            // For example, RVA 0x2050 in a section with virtual address 0x2000 and raw data at
            // 0x200 gives file offset 0x250.
            return rva - s.VirtualAddress + s.PointerToRawData;
        }

        [Fact]
        public void ReadsHeadersFromPathStreamAndBytes()
        {
            var bytes = Fixtures.FixtureBytes();
            var native = File.ReadAllBytes(NativePath);
            using var fromPath = new PEExplorer(Fixtures.FixturePath);
            using var fromStream = new PEExplorer(new MemoryStream(bytes));
            using var fromBytes = new PEExplorer(new FileExplorer(bytes), true);
            using var fromNative = new PEExplorer(NativePath);
            // Three explorers read the fixture through a path, a stream and bytes, and one reads
            // the native DLL; each is checked against an oracle built from its own bytes.
            foreach (var (pe, file) in new[] { (fromPath, bytes), (fromStream, bytes), (fromBytes, bytes), (fromNative, native) })
            {
                var h = Oracle(file);
                Assert.Equal("MZ", pe.DosHeader.e_magic);
                // Only the header that matches PEType is set, which the assertion on the next
                // lines but one checks.
                pe.GetNTHeader(out var h32, out var h64);
                Assert.Equal(h.PEHeader.Magic == PEMagic.PE32Plus ? PEType.PE32Plus : PEType.PE32, pe.PEType);
                Assert.Equal(h.PEHeader.ImageBase, pe.PEType == PEType.PE32 ? h32.Value.OptionalHeader.ImageBase : h64.Value.OptionalHeader.ImageBase);
                Assert.True(pe.PEType == PEType.PE32 ? h64 == null : h32 == null);
                Assert.Equal((MachineType)h.CoffHeader.Machine, pe.MachineType);
                Assert.Equal((uint)h.CoffHeader.TimeDateStamp, pe.HeaderTimeStamp);
                Assert.Equal((uint)h.PEHeader.SizeOfImage, pe.HeaderSizeOfImage);
                Assert.Equal(
                    h.SectionHeaders.Select(s => (s.Name, s.VirtualAddress, s.VirtualSize, s.SizeOfRawData, s.PointerToRawData)),
                    pe.Sections.Select(s => (s.Name, (int)s.VirtualAddress, (int)s.VirtualSize, (int)s.SizeOfRawData, (int)s.PointerToRawData)));
                // The oracle's CorHeaderStartOffset is negative when there is no CLI header, so
                // this ties HasClrData to that offset.
                Assert.Equal(h.CorHeaderStartOffset >= 0, pe.HasClrData);
                Assert.Equal((h.PEHeader.CorHeaderTableDirectory.RelativeVirtualAddress, h.PEHeader.CorHeaderTableDirectory.Size), ((int)pe.ClrData.VirtualAddress, (int)pe.ClrData.Size));
                // Hashing through the explorer's FileExplorer must cover the whole file byte for
                // byte.
                Assert.Equal(MD5.HashData(file), pe.FileExplorer.GetHash(MD5.Create()));
            }

            // The CLI header begins with its own size, 72, both through an accessor and through a
            // stream that runs to the end of the section's raw data.
            var clr = fromBytes.ClrData;
            var oracle = Oracle(bytes);
            using (var accessor = fromBytes.GetAccessorAtRVA(clr.VirtualAddress, clr.Size))
            {
                // The first field of the CLI header is its size in bytes, 72.
                Assert.Equal(72u, accessor.ReadUInt32(0));
            }
            // The stream starts at the RVA's file offset, which is returned through offset.
            using var stream = fromBytes.GetStreamAtRVA(clr.VirtualAddress, out var offset);
            Assert.Equal((uint)oracle.CorHeaderStartOffset, offset);
            var text = oracle.SectionHeaders[oracle.GetContainingSectionIndex((int)clr.VirtualAddress)];
            // The stream's length runs to the end of the containing section's raw data, not to the
            // end of the CLI header.
            Assert.Equal(text.PointerToRawData + text.SizeOfRawData - offset, stream.Length);
            Assert.Equal(72u, new BinaryReader(stream).ReadUInt32());
        }

        [Fact]
        public void RejectsInputThatIsNotPE()
        {
            // An empty stream fails with InvalidOperationException, which is a different exception
            // from the one for bad signatures below.
            Assert.Throws<InvalidOperationException>(() => new PEExplorer(new MemoryStream()));

            var noMZ = Fixtures.FixtureBytes();
            noMZ[0] = (byte)'X';
            // Overwriting the first byte breaks the MZ signature.
            Assert.Throws<FileNotPEExcception>(() => new PEExplorer(new FileExplorer(noMZ), true));

            var noPE = Fixtures.FixtureBytes();
            // The dword at 0x3C gives the offset of the PE signature, and + 1 overwrites its
            // second byte.
            noPE[BitConverter.ToInt32(noPE, 0x3C) + 1] = (byte)'X';
            Assert.Throws<FileNotPEExcception>(() => new PEExplorer(new MemoryStream(noPE)));
        }

        [Fact]
        public void ReadsImportsAndExports()
        {
            using (var fixture = new PEExplorer(Fixtures.FixturePath))
            {
                var mscoree = Assert.Single(fixture.ImportsInfo);
                Assert.Equal("mscoree.dll", mscoree.Name);
                var main = Assert.Single(mscoree.Functions);
                // A function imported by name has no ordinal, and here its hint is 0.
                Assert.Equal(("_CorExeMain", (ushort)0, (uint?)null), (main.Name, main.Hint, main.Ordinal));
                Assert.Null(fixture.ExportsInfo);
            }

            // Values from the pinned e_sqlite3.dll 2.1.10, as `objdump -p` lists them.
            using (var native = new PEExplorer(NativePath))
            {
                var kernel32 = Assert.Single(native.ImportsInfo);
                Assert.Equal("KERNEL32.dll", kernel32.Name);
                Assert.Equal(("FlushFileBuffers", (ushort)441), (kernel32.Functions[0].Name, kernel32.Functions[0].Hint));
                Assert.Contains(kernel32.Functions, f => f.Name == "GetLastError" && f.Hint == 637);

                var exports = native.ExportsInfo;
                Assert.Equal("e_sqlite3.dll", exports.Name);
                // The ordinals run from 1 to 301 without gaps, in order.
                Assert.Equal(Enumerable.Range(1, 301).Select(i => (uint)i), exports.Exports.Select(e => e.Ordinal));
                Assert.Equal((1u, 0x1ee60u), (exports.Exports[0].Ordinal, exports.Exports[0].Address));
                Assert.Equal("sqlite3_win32_write_debug", exports.Exports.Single(e => e.Ordinal == 301).Name);
                Assert.All(exports.Exports, e => Assert.StartsWith("sqlite3", e.Name));
            }

            // An import by ordinal sets the top bit of its lookup entry: bit 31 in PE32, 63 in PE32+.
            foreach (var (file, wide) in new[] { (Fixtures.FixtureBytes(), false), (File.ReadAllBytes(NativePath), true) })
            {
                var h = Oracle(file);
                // The first field of the import descriptor is the RVA of its lookup table, and the
                // next line reads it.
                var descriptor = OffsetOf(h, h.PEHeader.ImportTableDirectory.RelativeVirtualAddress);
                var lookup = OffsetOf(h, BitConverter.ToInt32(file, descriptor));
                (wide ? BitConverter.GetBytes(0x8000000000000007) : BitConverter.GetBytes(0x80000007)).CopyTo(file, lookup);
                // The patched first lookup entry now imports ordinal 7.
                using var pe = new PEExplorer(new MemoryStream(file));
                var function = pe.ImportsInfo[0].Functions[0];
                // An import by ordinal has no name.
                Assert.Equal((7u, (string)null), (function.Ordinal, function.Name));
            }
        }

        [Fact]
        public void ReadsTheVersionResource()
        {
            using var pe = new PEExplorer(Fixtures.FixturePath);
            var info = FileVersionInfo.GetVersionInfo(Fixtures.FixturePath);
            var version = pe.VersionInfo;
            // The fixed file info gives the two versions separately, and they differ here in the
            // last part.
            Assert.Equal(new Version(1, 2, 3, 4), version.FileVersion);
            Assert.Equal(new Version(1, 2, 3, 0), version.ProductVersion);
            Assert.Equal(VersionFileFlags.None, version.Flags);
            var strings = version.VersionStrings.ToDictionary(p => p.Item1, p => p.Item2);
            Assert.Equal("1.2.3.4", strings["FileVersion"]);
            // FileVersionInfo serves as the oracle for the ProductVersion string.
            Assert.Equal(info.ProductVersion, strings["ProductVersion"]);
            Assert.Equal("Fixture Company", strings["CompanyName"]);
            Assert.Equal("Fixture", strings["ProductName"]);
        }

        [Fact]
        public void StopsAtAVersionEntryOfLengthZero()
        {
            // The fixture's VarFileInfo comes before its StringFileInfo, whose table opens with
            // CompanyName, FileDescription and FileVersion; each entry starts with its length, 6
            // bytes before its UTF-16 key.
            VersionInfo Read(string key)
            {
                var bytes = Fixtures.FixtureBytes();
                // An entry's header is three 2-byte words (length, value length, type) before its
                // key, so the length word sits 6 bytes before the key.
                BitConverter.GetBytes((ushort)0).CopyTo(bytes, bytes.AsSpan().IndexOf(Encoding.Unicode.GetBytes(key)) - 6);
                using var pe = new PEExplorer(new MemoryStream(bytes));
                // The read runs on a task so that a walk which never advances past a zero length
                // fails after 10 seconds instead of hanging the test run.
                var read = System.Threading.Tasks.Task.Run(() => pe.VersionInfo);
                Assert.True(read.Wait(TimeSpan.FromSeconds(10)), $"{key} of length 0 was read for ever");
                return read.Result;
            }

            var noVarFileInfo = Read("VarFileInfo");
            // With VarFileInfo cut short, the walk ends before StringFileInfo and no strings are
            // read, but the fixed version is still read.
            Assert.Equal((new Version(1, 2, 3, 4), 0), (noVarFileInfo.FileVersion, noVarFileInfo.VersionStrings.Count()));
            // Zeroing FileVersion's length keeps the two entries before it and stops the walk
            // there.
            Assert.Equal(new[] { "CompanyName", "FileDescription" }, Read("FileVersion").VersionStrings.Select(p => p.Item1));
        }

        [Fact]
        public void ReadsTheDebugData()
        {
            foreach (var path in new[] { Fixtures.FixturePath, NativePath })
            {
                using var peReader = new PEReader(File.OpenRead(path));
                var entries = peReader.ReadDebugDirectory();
                var codeView = peReader.ReadCodeViewDebugDirectoryData(entries.Single(e => e.Type == DebugDirectoryEntryType.CodeView));
                using var pe = new PEExplorer(path);
                // The CodeView entry's path, GUID and age must match the explorer's PdbInfo.
                Assert.Equal((codeView.Path, codeView.Guid, (uint)codeView.Age), (pe.PdbInfo.Path, pe.PdbInfo.Signature, pe.PdbInfo.Age));
                // A Reproducible debug entry is expected exactly when HasDeterministicSentinel is
                // set.
                Assert.Equal(entries.Any(e => e.Type == DebugDirectoryEntryType.Reproducible), pe.HasDeterministicSentinel);
            }

            using var fixture = new PEExplorer(Fixtures.FixturePath);
            Assert.True(fixture.HasDeterministicSentinel);
            using var pdb = new MemoryStream();
            using (var stream = fixture.GetEmbeddedPortablePdbStream())
            {
                stream.CopyTo(pdb);
            }
            var bytes = Fixtures.FixtureBytes();
            using var oracle = new PEReader(new MemoryStream(bytes));
            var embedded = oracle.ReadDebugDirectory().Single(e => e.Type == DebugDirectoryEntryType.EmbeddedPortablePdb);
            // The embedded PDB entry's data holds a 4-byte signature followed by the uncompressed
            // size, so the stream must give exactly the uncompressed bytes.
            Assert.Equal(BitConverter.ToInt32(bytes, embedded.DataPointer + 4), pdb.Length);
            // The decompressed PDB must begin with the metadata root signature.
            Assert.Equal("BSJB", Encoding.ASCII.GetString(pdb.ToArray(), 0, 4));
            using var native = new PEExplorer(NativePath);
            // A file without an embedded PDB entry gives null rather than an empty stream.
            Assert.Null(native.GetEmbeddedPortablePdbStream());
        }

        [Fact]
        public void ReadsTheCodeViewPathAsUtf8()
        {
            // "re" of the fixture's "Fixture.pdb" made "ö", two bytes in UTF-8.
            var bytes = Fixtures.FixtureBytes();
            "ö"u8.CopyTo(bytes.AsSpan(bytes.AsSpan().IndexOf("Fixture.pdb\0"u8) + 5));
            using var pe = new PEExplorer(new MemoryStream(bytes));
            // Offset 5 of "Fixture.pdb" holds "re", and the two UTF-8 bytes written there must
            // decode as one character.
            Assert.Equal("Fixtuö.pdb", pe.PdbInfo.Path);
        }
    }
}
