/*
 * Checks the report produced for the fixture assembly: its identity, target framework,
 * architecture, CorFlags, hash and sorted list of flagged APIs, and that reading the assembly from
 * a path or from a stream gives equal reports. One test edits a TypeRef's resolution scope in a
 * copy of the bytes and checks that the report records an invalid token and leaves out only that
 * reference. Another reaches the doc ID writer by reflection to check how multi-dimensional array
 * signatures are written.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Security.Cryptography;
using FensaTo.BreakingChangeAnalysis;
using Seltavex.Metadata;
using Xunit;

namespace Seltavex.Tests
{
    public class BreakingChangeReportTests
    {
        [Fact]
        public void ReportsTheFixtureFromPathAndStream()
        {
            var generator = new BreakingChangeReportGenerator();
            var report = generator.ProduceReport(Fixtures.FixturePath);

            Assert.Equal("Fixture", report.AssemblyName);
            Assert.Equal("1.2.3.0", report.AssemblyVersion);
            Assert.Equal("neutral", report.AssemblyCulture);
            Assert.Equal("", report.PublicKeyOrToken);
            // The fixture defines its own TargetFrameworkAttribute after a type without methods.
            Assert.Equal(".NETFramework,Version=v4.8", report.TargetFrameworkMoniker);
            Assert.Equal("MSIL", report.Architecture);
            // The value must equal ILOnly exactly, with no other CorFlags bit set.
            Assert.Equal((uint)CorFlags.ILOnly, report.CorFlags);
            Assert.Equal("v4.0.30319", report.ImageVersion);
            // BinHash is the lowercase hex MD5 of the whole file.
            Assert.Equal(Convert.ToHexString(MD5.HashData(Fixtures.FixtureBytes())).ToLowerInvariant(), report.BinHash);
            Assert.False(report.HasInvalidTokens || report.HasCircularMetadata || report.HasNotSupportedMetadata);
            // Each entry joins a status, a lowercase assembly name and a documentation ID. Both
            // sides are sorted ordinally, so the report's own order does not matter.
            Assert.Equal(new[]
            {
                "Moved - mscorlib - T:System.Runtime.Serialization.Formatters.Binary.BinaryFormatter",
                "Moved - system.data - F:System.Data.SqlClient.SqlClientFactory.Instance",
                "Moved - system.data - M:System.Data.SqlClient.SqlConnection.#ctor(System.String)",
                "Moved - system.data - T:System.Data.SqlClient.SqlConnection",
                "Removed - mscorlib - T:System.Runtime.Remoting.RemotingServices",
                "Removed - system.web - T:System.Web.HttpContext",
            }, report.ProblematicApis.OrderBy(a => a, StringComparer.Ordinal));

            var fromStream = generator.ProduceReport(new MemoryStream(Fixtures.FixtureBytes()));
            // Comparing every public property by reflection means any property added to
            // AssemblyReport is covered without changing this test.
            foreach (var property in typeof(AssemblyReport).GetProperties())
            {
                Assert.Equal(property.GetValue(report), property.GetValue(fromStream));
            }
        }

        [Fact]
        public void FlagsATypeRefWhoseScopeIsOutOfRangeInsteadOfThrowing()
        {
            var bytes = Fixtures.FixtureBytes();
            using (var peReader = new System.Reflection.PortableExecutable.PEReader(new MemoryStream(bytes)))
            {
                var reader = peReader.GetMetadataReader();
                var row = reader.TypeReferences.Select(h => reader.GetTypeReference(h)).ToList()
                    .FindIndex(t => reader.GetString(t.Name) == "SqlConnection");
                // ResolutionScope is the first, 2-byte column; tag 2 is AssemblyRef.
                var offset = Fixtures.RowOffset(peReader, System.Reflection.Metadata.Ecma335.TableIndex.TypeRef, row + 1);
                // The scope is placed past the last AssemblyRef row. For example, with 3
                // references the row is 8 and the value is 8 << 2 | 2 = 34. The edit goes into the
                // byte array that the report later reads.
                BitConverter.TryWriteBytes(bytes.AsSpan(offset, 2), (ushort)((reader.AssemblyReferences.Count + 5) << 2 | 2));
            }

            var report = new BreakingChangeReportGenerator().ProduceReport(new MemoryStream(bytes));

            Assert.True(report.HasInvalidTokens);
            // Both the SqlConnection type and its constructor are gone, because each depends on
            // the edited TypeRef.
            Assert.DoesNotContain(report.ProblematicApis, a => a.Contains("SqlConnection"));
            // Other references still resolve, so one bad row does not stop the scan.
            Assert.Contains("Removed - system.web - T:System.Web.HttpContext", report.ProblematicApis);
        }

        [Fact]
        public void WritesMultiDimensionalArraysWithRankMinusOneCommas()
        {
            using var skimmer = new MDSkimmer(Fixtures.FixturePath);
            // GetDocId is found by name on the generator's assembly and invoked as a static method
            // with a null target.
            var getDocId = typeof(BreakingChangeReportGenerator).Assembly.GetType("Seltavex.Metadata.DocIdExtensions")
                .GetMethod("GetDocId", new[] { typeof(MemberRefRow) });
            var docIds = skimmer.GetMemberRefs().Select(m => (string)getDocId.Invoke(null, new object[] { m }));

            // Rank 3 is written with rank minus one, that is two, commas. `0 stands for the type's
            // first generic parameter, and `1 is Grid's arity.
            Assert.Contains("M:Fixture.Grid`1.Count(`0[,,])", docIds);
        }
    }
}
