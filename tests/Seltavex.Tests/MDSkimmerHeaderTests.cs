/*
 * Checks that the skimmer reads the same header values from a path and from a stream: runtime
 * version, CorFlags, architecture, entry point, CLI version, heap index sizes and TypeDef row
 * count. SRM supplies the expected entry point and row count. A second test checks that a plain
 * text file, and an image whose CLR data directory has been cleared, both raise
 * AssemblyNotManagedException.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using Seltavex.Metadata;
using Xunit;

namespace Seltavex.Tests
{
    public class MDSkimmerHeaderTests
    {
        [Fact]
        public void ReadsTheMetadataHeaderFromPathAndStream()
        {
            using var peReader = new System.Reflection.PortableExecutable.PEReader(File.OpenRead(Fixtures.FixturePath));
            var reader = peReader.GetMetadataReader();
            var main = reader.MethodDefinitions.Single(h => reader.GetString(reader.GetMethodDefinition(h).Name) == "Main");

            using var fromPath = new MDSkimmer(Fixtures.FixturePath);
            using var fromStream = new MDSkimmer(new MemoryStream(Fixtures.FixtureBytes()));
            // Both ways of loading must give identical values.
            foreach (var skimmer in new[] { fromPath, fromStream })
            {
                Assert.Equal("v4.0.30319", skimmer.VersionString);
                Assert.True(skimmer.CorFlags.HasFlag(CorFlags.ILOnly));
                Assert.Equal(ManagedArchitecture.MSIL, skimmer.Architecture);
                // The entry point is compared as a raw token against Main's MethodDef token from
                // SRM.
                Assert.Equal((uint)System.Reflection.Metadata.Ecma335.MetadataTokens.GetToken(main), skimmer.EntryPoint.Value.ToRawILToken());
                Assert.Equal(2, skimmer.CliMajorVersion);
                Assert.Equal(5, skimmer.CliMinorVersion);
                // A size of 2 means each heap is indexed with two-byte values, the narrow width
                // ECMA-335 uses for small heaps.
                Assert.Equal(2u, skimmer.StringTokenSize);
                Assert.Equal(2u, skimmer.GuidTokenSize);
                Assert.Equal(2u, skimmer.BlobTokenSize);
                Assert.Equal((uint)reader.TypeDefinitions.Count, skimmer.GetRowCount(TableIndex.TypeDef));
            }
        }

        [Fact]
        public void RejectsInputThatIsNotAManagedPE()
        {
            var text = Path.GetTempFileName();
            File.WriteAllText(text, "not a program");
            Assert.Throws<AssemblyNotManagedException>(() => new MDSkimmer(text));

            // The CLR data directory sits 24 + 208 bytes after the PE signature of a PE32 image.
            var bytes = Fixtures.FixtureBytes();
            // The offset at 0x3C locates the PE signature. The 24 bytes cover the 4-byte signature
            // and the 20-byte COFF header, and the 208 bytes cover 96 bytes of optional-header
            // fields plus 14 earlier 8-byte directories.
            var clrDirectory = BitConverter.ToInt32(bytes, 0x3C) + 24 + 208;
            // Clearing the directory's RVA and size makes the image look unmanaged.
            Array.Clear(bytes, clrDirectory, 8);
            Assert.Throws<AssemblyNotManagedException>(() => new MDSkimmer(new MemoryStream(bytes)));
        }
    }
}
