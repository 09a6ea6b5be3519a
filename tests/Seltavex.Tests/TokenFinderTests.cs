/*
 * Checks TokenFinder, which lists the places in a module where a token or heap entry is used,
 * against a separate reading of the fixture through System.Reflection.Metadata. The reader
 * supplies row numbers and the expected table hits. The rows are passed to TokenFinder as Seltavex
 * tokens, and Show flattens the matches into sorted strings so they can be compared exactly. The
 * last test patches one coded index in a byte copy of the fixture to see an out-of-range reference
 * skipped or reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using Seltavex.Metadata;
using Xunit;

namespace Seltavex.Tests
{
    /// <summary>
    /// xUnit builds a new instance per test and disposes it afterwards, so each test gets fresh
    /// readers; _Pe reads a byte copy while _S and _F read the fixture file.
    /// </summary>
    public class TokenFinderTests : IDisposable
    {
        readonly System.Reflection.PortableExecutable.PEReader _Pe = new(new MemoryStream(Fixtures.FixtureBytes()));
        readonly MetadataReader _R;
        readonly MDSkimmer _S = new(Fixtures.FixturePath);
        readonly TokenFinder _F;

        public TokenFinderTests() { _R = _Pe.GetMetadataReader(); _F = new TokenFinder(_S); }

        public void Dispose() { _S.Dispose(); _Pe.Dispose(); }

        TypeDefinitionHandle Type(string name) => _R.TypeDefinitions.Single(h => _R.GetString(_R.GetTypeDefinition(h).Name) == name);
        TypeReferenceHandle TypeRef(string name) => _R.TypeReferences.Single(h => _R.GetString(_R.GetTypeReference(h).Name) == name);
        /// <summary>
        /// The default nil parent accepts any parent; passing one narrows a name several MemberRefs
        /// share, such as .ctor.
        /// </summary>
        MemberReferenceHandle MemberRef(string name, EntityHandle parent = default) => _R.MemberReferences.Single(h => _R.GetString(_R.GetMemberReference(h).Name) == name && (parent.IsNil || _R.GetMemberReference(h).Parent == parent));
        MethodDefinitionHandle Method(string type, string name) => _R.GetTypeDefinition(Type(type)).GetMethods().Single(h => _R.GetString(_R.GetMethodDefinition(h).Name) == name);
        /// <summary>
        /// The handle's row number is the same 1-based row a Seltavex token takes.
        /// </summary>
        static uint Row(EntityHandle h) => (uint)MetadataTokens.GetRowNumber(h);

        /// <summary>Table hits as "Table row Column", IL hits as "IL opcode", others by kind; sorted.</summary>
        static List<string> Show(IEnumerable<FindMatch> matches) => matches.Select(m =>
            m.Kind == FindMatchKind.MetadataTable ? $"{m.Table} {m.RowId} {m.Column}" : m.Kind == FindMatchKind.IL ? $"IL {m.Instruction}" : m.Kind.ToString()).OrderBy(x => x).ToList();

        static List<string> Sorted(IEnumerable<string> items) => items.OrderBy(x => x).ToList();

        [Fact]
        public void FindsWhereATypeDefIsExtendedNestedAttributedUsedInILAndSignatures()
        {
            var error = Type("FixtureError");
            // Extends hits are expected for every TypeDef whose BaseType is FixtureError, so the
            // TypeDef entries are compared exactly and the other kinds only for presence.
            var found = Show(_F.FindToken(new TypeDefToken(_S, Row(error))));
            var derived = _R.TypeDefinitions.Where(h => _R.GetTypeDefinition(h).BaseType == error).Select(h => $"TypeDef {Row(h)} Extends");
            Assert.Equal(Sorted(derived), found.Where(x => x.StartsWith("TypeDef ")));
            // Subset passes when the second set lies within the first, so each listed kind must
            // occur among the hits.
            Assert.Subset(found.ToHashSet(), new HashSet<string> { "IL isinst", "IL castclass", "IL catch", "FieldDefSig", "LocalVarSig", "TypeSpec" });

            // Circle encloses Nested in one NestedClass row and is named in a method signature.
            var circle = _F.FindToken(new TypeDefToken(_S, Row(Type("Circle")))).ToList();
            var nested = _F.FindToken(new TypeDefToken(_S, Row(Type("Nested")))).ToList();
            // Circle's single EnclosingClass hit and Nested's single NestedClass hit must name the
            // same NestedClass row, and Nested has no other use.
            Assert.Equal(Assert.Single(circle, m => m.Column == "EnclosingClass").RowId, Assert.Single(nested, m => m.Column == "NestedClass").RowId);
            Assert.Equal(Seltavex.Metadata.TableIndex.NestedClass, nested.Single().Table);
            Assert.Contains(FindMatchKind.MethodDefSig, circle.Select(m => m.Kind));

            var marker = Type("MarkerAttribute");
            var attributes = _R.GetTypeDefinition(marker).GetCustomAttributes().Select(h => $"CustomAttribute {Row(h)} Parent");
            // Only attributes applied to MarkerAttribute itself hold the TypeDef in their Parent
            // column; its uses refer to a constructor instead.
            Assert.Equal(Sorted(attributes), Show(_F.FindToken(new TypeDefToken(_S, Row(marker)))).Where(x => x.StartsWith("CustomAttribute")));
        }

        [Fact]
        public void FindsTheEntryPointAndCallSitesOfAMethodDef()
        {
            // Main's hits include the module's entry point besides any call sites.
            Assert.Contains(FindMatchKind.EntryPoint, _F.FindToken(new MethodDefToken(_S, Row(Method("Program", "Main")))).Select(m => m.Kind));
            var describe = _F.FindToken(new MethodDefToken(_S, Row(Method("Program", "Describe")))).ToList();
            var guarded = _F.FindToken(new MethodDefToken(_S, Row(Method("Program", "Guarded")))).ToList();
            Assert.Equal(new[] { "IL call" }, Show(describe));
            // Both are called from Main, so the two call sites are the same method and instruction.
            Assert.Equal(describe.Single(), guarded.Single());

            // ParseError's constructor calls it; Guarded creates one with newobj.
            var errorCtor = _F.FindToken(new MethodDefToken(_S, Row(Method("FixtureError", ".ctor"))));
            // Show sorts, so call comes before newobj wherever each is found.
            Assert.Equal(new[] { "IL call", "IL newobj" }, Show(errorCtor.Where(m => m.Kind == FindMatchKind.IL)));
        }

        [Fact]
        public void FindsMemberRefsTypeRefsAndHeapEntries()
        {
            // Console.WriteLine is called from three methods, one of them Main beside Describe.
            var writeLine = _F.FindToken(new MemberRefToken(_S, Row(MemberRef("WriteLine")))).ToList();
            Assert.Equal(3, writeLine.Distinct().Count(m => m.Kind == FindMatchKind.IL && m.Instruction == "call"));
            // Main's call to Describe compares equal to a WriteLine call in Main, as both are an
            // IL call in the same method.
            Assert.Contains(_F.FindToken(new MethodDefToken(_S, Row(Method("Program", "Describe")))).Single(), writeLine);
            var usage = MemberRef(".ctor", TypeRef("AttributeUsageAttribute"));
            var usedBy = _R.CustomAttributes.Where(h => _R.GetCustomAttribute(h).Constructor == usage).Select(h => $"CustomAttribute {Row(h)} Type");
            // Exact equality means the AttributeUsage constructor is found only in the Type column
            // of CustomAttribute rows.
            Assert.Equal(Sorted(usedBy), Show(_F.FindToken(new MemberRefToken(_S, Row(usage)))));

            var exception = TypeRef("Exception");
            var expected = _R.TypeDefinitions.Where(h => _R.GetTypeDefinition(h).BaseType == exception).Select(h => $"TypeDef {Row(h)} Extends")
                .Concat(_R.MemberReferences.Where(h => _R.GetMemberReference(h).Parent == exception).Select(h => $"MemberRef {Row(h)} Class"));
            // Exception is used only as a base type and as the parent of MemberRefs, with no IL or
            // signature hits.
            Assert.Equal(Sorted(expected), Show(_F.FindToken(new TypeRefToken(_S, Row(exception)))));
            Assert.Equal(new[] { "IL catch" }, Show(_F.FindToken(new TypeRefToken(_S, Row(TypeRef("FormatException"))))));
            Assert.Subset(Show(_F.FindToken(new TypeRefToken(_S, Row(TypeRef("List`1"))))).ToHashSet(), new HashSet<string> { "FieldDefSig", "FieldRefSig", "LocalVarSig", "TypeSpec" });

            // ".ctor" is one #Strings entry named by MethodDef and MemberRef rows alike.
            var ctorName = _R.GetMethodDefinition(Method("FixtureError", ".ctor")).Name;
            var named = _R.MethodDefinitions.Where(h => _R.GetMethodDefinition(h).Name == ctorName).Select(h => $"MethodDef {Row(h)} Name")
                .Concat(_R.MemberReferences.Where(h => _R.GetMemberReference(h).Name == ctorName).Select(h => $"MemberRef {Row(h)} Name"));
            // A StringToken takes the #Strings heap offset, so every row whose Name column holds
            // that offset is a hit.
            Assert.Equal(Sorted(named), Show(_F.FindToken(new StringToken(_S, (uint)MetadataTokens.GetHeapOffset(ctorName)))));

            var noText = MetadataTokens.UserStringHandle(1);
            while (_R.GetUserString(noText) != "no text") { noText = _R.GetNextHandle(noText); }
            Assert.Equal(new[] { "IL ldstr" }, Show(_F.FindToken(new UserStringToken(_S, (uint)MetadataTokens.GetHeapOffset(noText)))));

            // The blob "instance void (string)" is shared by constructors defined here and referenced.
            var sig = _R.GetMethodDefinition(Method("FixtureError", ".ctor")).Signature;
            var sharing = _R.MethodDefinitions.Where(h => _R.GetMethodDefinition(h).Signature == sig).Select(h => $"MethodDef {Row(h)} Signature")
                .Concat(_R.MemberReferences.Where(h => _R.GetMemberReference(h).Signature == sig).Select(h => $"MemberRef {Row(h)} Signature"));
            // A BlobToken takes the #Blob heap offset, and rows are matched by that offset, so one
            // blob can count for both MethodDef and MemberRef rows.
            Assert.Equal(Sorted(sharing), Show(_F.FindToken(new BlobToken(_S, (uint)MetadataTokens.GetHeapOffset(sig)))));
            // Makes sure a MemberRef shares the blob, so both tables are exercised.
            Assert.Contains(sharing, x => x.StartsWith("MemberRef"));

            Assert.Equal(new[] { "Module 1 Mvid" }, Show(_F.FindToken(_S.GetModules().Single().Mvid)));
        }

        [Fact]
        public void SkipsOrThrowsOnARowHoldingAnOutOfRangeToken()
        {
            // ParseError's Extends column (after Flags and two #Strings indexes) is made to name
            // TypeDef row 0x3FFF.
            var bytes = Fixtures.FixtureBytes();
            var parseError = Row(Type("ParseError"));
            // A TypeDef row starts with 4 bytes of Flags and two #Strings indexes, 2 bytes each
            // when the heap is under 0x10000 bytes and 4 otherwise, so Extends starts 8 or 12
            // bytes in.
            var offset = Fixtures.RowOffset(_Pe, System.Reflection.Metadata.Ecma335.TableIndex.TypeDef, (int)parseError)
                + 4 + 2 * (_R.GetHeapSize(HeapIndex.String) < 0x10000 ? 2 : 4);
            // Extends is a two-byte TypeDefOrRef coded index whose low two bits are the tag, 0 for
            // TypeDef, so the stored value is FixtureError's row shifted left by 2.
            Assert.Equal(Row(Type("FixtureError")) << 2, (uint)BitConverter.ToUInt16(bytes, offset));
            // 0x3FFF is the largest row 14 bits can hold; shifted, it is 0xFFFC, which still fits
            // the column but names a row past the TypeDef table.
            BitConverter.GetBytes((ushort)(0x3FFF << 2)).CopyTo(bytes, offset);

            using var skimmer = new MDSkimmer(new MemoryStream(bytes));
            var error = new TypeDefToken(skimmer, Row(Type("FixtureError")));
            // The expected hits are the unpatched fixture's, less ParseError's Extends entry,
            // which now names another row.
            var expected = Show(_F.FindToken(new TypeDefToken(_S, error.Value))).Where(x => x != $"TypeDef {parseError} Extends");
            var finder = new TokenFinder(skimmer);
            // With skipInvalid the bad row is passed over; without it, enumerating the results
            // throws, which ToList forces.
            Assert.Equal(expected, Show(finder.FindToken(error, skipInvalid: true)));
            Assert.Throws<InvalidTokenException>(() => finder.FindToken(error, skipInvalid: false).ToList());
        }
    }
}
