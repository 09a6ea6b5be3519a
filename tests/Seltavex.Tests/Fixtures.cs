using System;
using System.IO;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;

namespace Seltavex.Tests
{
    /// <summary>
    /// The compiled fixture program (tests/Fixture), copied beside the tests by the build.
    /// </summary>
    static class Fixtures
    {
        public static string FixturePath => Path.Combine(AppContext.BaseDirectory, "Fixture.exe");

        public static byte[] FixtureBytes() => File.ReadAllBytes(FixturePath);

        /// <summary>
        /// The file offset of a table row (1-based), for tests that patch a copy of the bytes.
        /// </summary>
        public static int RowOffset(PEReader pe, TableIndex table, int row)
        {
            var reader = pe.GetMetadataReader();
            return pe.PEHeaders.MetadataStartOffset + reader.GetTableMetadataOffset(table) + (row - 1) * reader.GetTableRowSize(table);
        }
    }
}
