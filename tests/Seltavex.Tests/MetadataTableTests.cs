/*
 * Compares how the skimmer reads a fixture assembly with how System.Reflection.Metadata reads it,
 * covering tables, coded and raw tokens, and heaps. Each test opens the same fixture twice: once
 * through Open as the oracle, and once through an MDSkimmer. It then asserts that both sides give
 * equal sequences of tuples. Token and Raw reduce handles from either side to the same 32-bit
 * metadata token. The last three tests patch a copy of the fixture at offsets found by
 * Fixtures.RowOffset, then check that validation throws InvalidTokenException or, with
 * skipInvalid, drops only the patched row.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using Seltavex.Metadata;
using Xunit;
using Ecma = System.Reflection.Metadata.Ecma335;
using static System.Reflection.Metadata.Ecma335.MetadataReaderExtensions;
using static System.Reflection.Metadata.Ecma335.MetadataTokens;
using TypeLayout = Seltavex.Metadata.TypeLayout;

namespace Seltavex.Tests
{
    /// <summary>
    /// The skimmer's tables, tokens and heaps, each compared with System.Reflection.Metadata's
    /// reading of the same fixture.
    /// </summary>
    public class MetadataTableTests
    {
        /// <summary>
        /// The MetadataReader reads memory that the PEReader owns, so each test keeps pe alive in a
        /// using for as long as it reads through the reader.
        /// </summary>
        static (System.Reflection.PortableExecutable.PEReader pe, MetadataReader reader) Open(byte[] bytes)
        {
            var pe = new System.Reflection.PortableExecutable.PEReader(new MemoryStream(bytes));
            return (pe, pe.GetMetadataReader());
        }

        /// <summary>
        /// A nil handle becomes 0 here, matching Raw's 0 for a row-0 token, so an absent reference
        /// such as a missing base type compares equal on both sides.
        /// </summary>
        static uint Token(EntityHandle handle) => handle.IsNil ? 0 : (uint)GetToken(handle);

        /// <summary>
        /// The raw metadata token of a skimmer token, 0 when its row is 0. A coded token goes
        /// through the one IsX that holds for it and the matching ToX.
        /// </summary>
        static uint Raw(object token)
        {
            // Reflection collects every boolean Is...Token property that is true on this token. A
            // plain typed token has none, and a coded token should have exactly one, which Single
            // enforces. For example, IsTypeRefToken true gives "To" + "TypeRefToken", so
            // ToTypeRefToken is invoked.
            var isX = token.GetType().GetProperties().Where(p => p.Name.StartsWith("Is") && p.Name.EndsWith("Token") && (bool)p.GetValue(token)!).ToList();
            if (isX.Count > 0)
                token = token.GetType().GetMethod("To" + isX.Single().Name[2..])!.Invoke(token, null)!;
            // The raw IL token carries the table in its top byte and the row in the low 24 bits.
            var raw = (uint)token.GetType().GetMethod("ToRawILToken")!.Invoke(token, null)!;
            // Only the row bits are tested, so a null reference such as 0x01000000 still comes out
            // as 0, like Token on a nil handle.
            return (raw & 0x00FFFFFF) == 0 ? 0 : raw;
        }

        [Fact]
        public void ReadsTypeDefFieldMethodAndParamRows()
        {
            // The oracle reads the fixture's bytes while the skimmer opens the file path, so the
            // two read the same file independently.
            var (pe, reader) = Open(Fixtures.FixtureBytes());
            using var _ = pe;
            using var skimmer = new MDSkimmer(Fixtures.FixturePath);

            var types = skimmer.GetTypeDefs().ToList();
            // The count check comes first because Zip below stops at the shorter sequence and
            // would otherwise hide missing or extra rows.
            Assert.Equal(reader.TypeDefinitions.Count, types.Count);
            foreach (var (row, handle) in types.Zip(reader.TypeDefinitions))
            {
                var def = reader.GetTypeDefinition(handle);
                var attributes = (uint)def.Attributes;
                Assert.Equal(reader.GetString(def.Name), row.TypeName.ToString());
                Assert.Equal(reader.GetString(def.Namespace), row.TypeNamespace.ToString());
                Assert.Equal(Token(def.BaseType), Raw(row.Extends));
                // These masks split TypeAttributes into visibility (0x7), layout (0x18), class
                // semantics (0x20) and string format (0x30000).
                Assert.Equal(attributes & 0x7, (uint)row.Flags.Visibility);
                Assert.Equal(attributes & 0x18, (uint)row.Flags.Layout);
                Assert.Equal(attributes & 0x20, (uint)row.Flags.ClassSemantics);
                Assert.Equal(attributes & 0x30000, (uint)row.Flags.StringFormat);
                // 0x7 | 0x18 | 0x20 is 0x3F, so ~0x3003F clears every masked field, and Flags must
                // hold exactly the remaining bits.
                Assert.Equal(attributes & ~0x3003Fu, (uint)row.Flags.Flags);
                // Each row's field and method lists must match the oracle's token for token, so
                // both the start of each range and its end are checked.
                Assert.Equal(def.GetFields().Select(h => Token(h)), row.EnumerateFields().Select(t => Raw(t)));
                Assert.Equal(def.GetMethods().Select(h => Token(h)), row.EnumerateMethods().Select(t => Raw(t)));
            }
            // [StructLayout(LayoutKind.Explicit, CharSet = CharSet.Unicode)] struct Overlay.
            var overlay = types.Single(t => t.TypeName.ToString() == "Overlay").Flags;
            // After the masked fields are split out, only Sealed and BeforeFieldInit are left in
            // Flags for this struct.
            Assert.Equal((TypeVisibility.Public, TypeLayout.ExplicitLayout, TypeClassSemantics.Class, TypeStringFormat.UnicodeClass, TypeFlags.Sealed | TypeFlags.BeforeFieldInit),
                (overlay.Visibility, overlay.Layout, overlay.ClassSemantics, overlay.StringFormat, overlay.Flags));

            // The oracle yields nested types in TypeDef order, so the skimmer's NestedClass rows
            // must come out sorted by nested type for the sequences to match.
            Assert.Equal(reader.TypeDefinitions.Where(h => reader.GetTypeDefinition(h).IsNested).Select(h => (Token(h), Token(reader.GetTypeDefinition(h).GetDeclaringType()))),
                skimmer.GetNestedClasses().Select(n => (Raw(n.NestedClass), Raw(n.EnclosingClass))));

            // Field attributes are rebuilt by ORing Access and Flags, so the split must lose no
            // bit; signatures are compared as raw blob bytes.
            Assert.Equal(reader.FieldDefinitions.Select(h => reader.GetFieldDefinition(h)).Select(f => (reader.GetString(f.Name), (int)f.Attributes, reader.GetBlobBytes(f.Signature))),
                skimmer.GetFields().Select(f => (f.Name.ToString(), (int)f.Flags.Access | (int)f.Flags.Flags, f.Signature.GetBlob())));
            // Method attributes are rebuilt from Access, VTableLayout and Flags, and
            // implementation attributes from CodeType, Managed and Flags; the RVA and signature
            // blob must match as well.
            Assert.Equal(reader.MethodDefinitions.Select(h => reader.GetMethodDefinition(h))
                    .Select(m => (reader.GetString(m.Name), (int)m.Attributes, (int)m.ImplAttributes, (uint)m.RelativeVirtualAddress, reader.GetBlobBytes(m.Signature))),
                skimmer.GetMethodDefs().Select(m => (m.Name.ToString(), (int)m.Flags.Access | (int)m.Flags.VTableLayout | (int)m.Flags.Flags,
                    (int)m.ImplFlags.CodeType | (int)m.ImplFlags.Managed | (int)m.ImplFlags.Flags, m.RVA, m.Signature.GetBlob())));
            // Param rows are walked by row number 1..count and turned into handles with
            // ParameterHandle, so the skimmer's rows are checked in table order, including rows
            // that no method's list reaches.
            Assert.Equal(Enumerable.Range(1, reader.GetTableRowCount(Ecma.TableIndex.Param)).Select(i => reader.GetParameter(ParameterHandle(i)))
                    .Select(p => (reader.GetString(p.Name), (int)p.Attributes, p.SequenceNumber)),
                skimmer.GetParams().Select(p => (p.Name.ToString(), (int)p.Flags, (int)p.Sequence)));
        }

        [Fact]
        public void ReadsTheOtherTables()
        {
            var (pe, reader) = Open(Fixtures.FixtureBytes());
            using var _ = pe;
            using var skimmer = new MDSkimmer(Fixtures.FixturePath);
            // Handle and definition pairs are cached once, because the assertions below filter and
            // project them repeatedly.
            var typeDefs = reader.TypeDefinitions.Select(h => (h, def: reader.GetTypeDefinition(h))).ToList();
            var methods = reader.MethodDefinitions.Select(h => (h, def: reader.GetMethodDefinition(h))).ToList();
            var fields = reader.FieldDefinitions.Select(h => (h, def: reader.GetFieldDefinition(h))).ToList();

            // Properties and events through their maps, with their accessors in MethodSemantics.
            Assert.Equal(typeDefs.Where(t => t.def.GetProperties().Count > 0).Select(t => (Token(t.h), string.Join(",", t.def.GetProperties().Select(p => Token(p))))),
                skimmer.GetPropertyMaps().Select(m => (Raw(m.Parent), string.Join(",", m.EnumerateProperties().Select(p => Raw(p))))));
            // Only types with at least one event appear on the oracle side, matching one EventMap
            // row each. Each map's events are joined into a single string so that the whole list
            // compares as one value.
            Assert.Equal(typeDefs.Where(t => t.def.GetEvents().Count > 0).Select(t => (Token(t.h), string.Join(",", t.def.GetEvents().Select(e => Token(e))))),
                skimmer.GetEventMaps().Select(m => (Raw(m.Parent), string.Join(",", m.EnumerateEvents().Select(e => Raw(e))))));
            // The property row's Type column holds the property signature blob, which is compared
            // with the oracle's Signature.
            Assert.Equal(reader.PropertyDefinitions.Select(h => reader.GetPropertyDefinition(h)).Select(p => (reader.GetString(p.Name), (int)p.Attributes, reader.GetBlobBytes(p.Signature))),
                skimmer.GetPropertys().Select(p => (p.Name.ToString(), (int)p.Flags, p.Type.GetBlob())));
            Assert.Equal(reader.EventDefinitions.Select(h => reader.GetEventDefinition(h)).Select(e => (reader.GetString(e.Name), (int)e.Attributes, Token(e.Type))),
                skimmer.GetEvents().Select(e => (e.Name.ToString(), (int)e.EventFlags, Raw(e.EventType))));
            // This builds the expected (semantics, method, association) triples, with getter 0x2,
            // setter 0x1, adder 0x8 and remover 0x10. An absent accessor has token 0 and is
            // dropped by the Where. No Other or Fire rows are expected.
            var accessors = reader.PropertyDefinitions.SelectMany(h => new[] { (0x2, Token(reader.GetPropertyDefinition(h).GetAccessors().Getter), Token(h)), (0x1, Token(reader.GetPropertyDefinition(h).GetAccessors().Setter), Token(h)) })
                .Concat(reader.EventDefinitions.SelectMany(h => new[] { (0x8, Token(reader.GetEventDefinition(h).GetAccessors().Adder), Token(h)), (0x10, Token(reader.GetEventDefinition(h).GetAccessors().Remover), Token(h)) }))
                .Where(a => a.Item2 != 0);
            // Both sides are sorted because the expected list is grouped property by property and
            // then event by event, not in MethodSemantics table order.
            Assert.Equal(accessors.OrderBy(a => a), skimmer.GetMethodSemanticses().Select(s => ((int)s.Semantics, Raw(s.Method), Raw(s.Association))).OrderBy(a => a));

            // Constant (the const fields and the default parameter) and CustomAttribute rows.
            Assert.Equal(Enumerable.Range(1, reader.GetTableRowCount(Ecma.TableIndex.Constant)).Select(i => reader.GetConstant(ConstantHandle(i))).Select(c => ((byte)c.TypeCode, Token(c.Parent), reader.GetBlobBytes(c.Value))),
                skimmer.GetConstants().Select(c => (c.Type, Raw(c.Parent), c.Value.GetBlob())));
            // Exactly one Constant row may have a Param parent; Single fails on none or on
            // several.
            var radius = skimmer.GetConstants().Single(c => c.Parent.IsParamToken);
            // The blob holds the 8 bytes of a double. BitConverter reads it in host byte order,
            // which matches the little-endian blob on a little-endian host.
            Assert.Equal(("radius", 1.5), (radius.Parent.ToParamToken().GetRow().Name.ToString(), BitConverter.ToDouble(radius.Value.GetBlob())));
            // The skimmer's Type column is compared with the oracle's Constructor, and both are
            // reduced to raw tokens.
            Assert.Equal(reader.CustomAttributes.Select(h => reader.GetCustomAttribute(h)).Select(a => (Token(a.Parent), Token(a.Constructor), reader.GetBlobBytes(a.Value))),
                skimmer.GetCustomAttributes().Select(a => (Raw(a.Parent), Raw(a.Type), a.Value.GetBlob())));

            // [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)] GetTickCount.
            var import = skimmer.GetImplMaps().Single();
            // Only a P/Invoke method has a non-nil import module, and Single requires there to be
            // exactly one.
            var tick = methods.Single(m => !m.def.GetImport().Module.IsNil);
            // The PInvokeAttributes are rebuilt by ORing CharSet, CallingConvention and Flags, and
            // the import scope is resolved to its ModuleRef row's name.
            Assert.Equal((Token(tick.h), "GetTickCount", "kernel32.dll", (int)tick.def.GetImport().Attributes),
                (Raw(import.MemberForwarded), import.ImportName.ToString(), import.ImportScope.GetRow().Name.ToString(),
                    (int)import.MappingFlags.CharSet | (int)import.MappingFlags.CallingConvention | (int)import.MappingFlags.Flags));
            // SupportsLastError is masked out because Flags may carry other P/Invoke bits besides
            // it.
            Assert.Equal((PInvokeCharSet.Unicode, PInvokeFlags.SupportsLastError), (import.MappingFlags.CharSet, import.MappingFlags.Flags & PInvokeFlags.SupportsLastError));

            // Layouts, the static array initializer's RVA, InterfaceImpl.
            Assert.Equal(typeDefs.Where(t => !t.def.GetLayout().IsDefault).Select(t => (t.def.GetLayout().PackingSize, t.def.GetLayout().Size, Token(t.h))),
                skimmer.GetClassLayouts().Select(l => ((int)l.PackingSize, (int)l.ClassSize, Raw(l.Parent))));
            // GetOffset returns -1 for a field without a FieldLayout row, so >= 0 selects exactly
            // the fields that have an explicit offset.
            Assert.Equal(fields.Where(f => f.def.GetOffset() >= 0).Select(f => (f.def.GetOffset(), Token(f.h))), skimmer.GetFieldLayouts().Select(l => ((int)l.Offset, Raw(l.Field))));
            // GetRow resolves each field token, so this checks both the order of the FieldLayout
            // rows and that their tokens point at the right rows.
            Assert.Equal(new[] { "Whole", "Real" }, skimmer.GetFieldLayouts().Select(l => l.Field.GetRow().Name.ToString()));
            // An RVA of 0 means the field has no FieldRVA row, so only fields with initial data
            // are expected.
            Assert.Equal(fields.Where(f => f.def.GetRelativeVirtualAddress() != 0).Select(f => (f.def.GetRelativeVirtualAddress(), Token(f.h))), skimmer.GetFieldRVAs().Select(f => ((int)f.RVA, Raw(f.Field))));
            // Interface implementations are flattened type by type in TypeDef order, which is the
            // order the InterfaceImpl table is expected to follow.
            Assert.Equal(typeDefs.SelectMany(t => t.def.GetInterfaceImplementations().Select(i => (Token(t.h), Token(reader.GetInterfaceImplementation(i).Interface)))),
                skimmer.GetInterfaceImpls().Select(i => (Raw(i.Class), Raw(i.Interface))));

            // Generics: GenericParam, GenericParamConstraint, MethodSpec, TypeSpec.
            var genericParams = Enumerable.Range(1, reader.GetTableRowCount(Ecma.TableIndex.GenericParam)).Select(i => reader.GetGenericParameter(GenericParameterHandle(i))).ToList();
            // The oracle's Attributes are compared with Variance ORed with SpecialConstraints, and
            // Index with the skimmer's Number column.
            Assert.Equal(genericParams.Select(g => (g.Index, (int)g.Attributes, Token(g.Parent), reader.GetString(g.Name))),
                skimmer.GetGenericParams().Select(g => ((int)g.Number, (int)g.Flags.Variance | (int)g.Flags.SpecialConstraints, Raw(g.Owner), g.Name.ToString())));
            // Constraints are listed parameter by parameter, in GenericParam order.
            Assert.Equal(genericParams.SelectMany(g => g.GetConstraints().Select(c => reader.GetGenericParameterConstraint(c)).Select(c => (Token(c.Parameter), Token(c.Type)))),
                skimmer.GetGenericParamConstraints().Select(c => (Raw(c.Owner), Raw(c.Constraint))));
            Assert.Equal(Enumerable.Range(1, reader.GetTableRowCount(Ecma.TableIndex.MethodSpec)).Select(i => reader.GetMethodSpecification(MethodSpecificationHandle(i))).Select(m => (Token(m.Method), reader.GetBlobBytes(m.Signature))),
                skimmer.GetMethodSpecs().Select(m => (Raw(m.Method), m.Instantiation.GetBlob())));
            // TypeSpec and StandAloneSig rows hold only a signature, so only their blobs are
            // compared.
            Assert.Equal(Enumerable.Range(1, reader.GetTableRowCount(Ecma.TableIndex.TypeSpec)).Select(i => reader.GetBlobBytes(reader.GetTypeSpecification(TypeSpecificationHandle(i)).Signature)),
                skimmer.GetTypeSpecs().Select(t => t.Signature.GetBlob()));
            Assert.Equal(Enumerable.Range(1, reader.GetTableRowCount(Ecma.TableIndex.StandAloneSig)).Select(i => reader.GetBlobBytes(reader.GetStandaloneSignature(StandaloneSignatureHandle(i)).Signature)),
                skimmer.GetStandAloneSigs().Select(t => t.Signature.GetBlob()));

            // Assembly, AssemblyRef, the type forwarder and the embedded resource.
            var assembly = reader.GetAssemblyDefinition();
            // Single requires exactly one Assembly row.
            var assemblyRow = skimmer.GetAssemblys().Single();
            // The four version columns are rebuilt into a Version, the culture must be empty, and
            // the public key is compared as hex text.
            Assert.Equal(("Fixture", new Version(1, 2, 3, 0), "", (int)assembly.Flags, (int)assembly.HashAlgorithm, Convert.ToHexString(reader.GetBlobBytes(assembly.PublicKey))),
                (assemblyRow.Name.ToString(), new Version(assemblyRow.MajorVersion, assemblyRow.MinorVersion, assemblyRow.BuildNumber, assemblyRow.RevisionNumber),
                    assemblyRow.Culture.ToString(), (int)assemblyRow.Flags, (int)assemblyRow.HashAlgId, Convert.ToHexString(assemblyRow.PublicKey.GetBlob())));
            // Each AssemblyRef's version is rebuilt from its four columns so it can be compared
            // with the oracle's Version.
            Assert.Equal(reader.AssemblyReferences.Select(h => reader.GetAssemblyReference(h)).Select(a => (reader.GetString(a.Name), a.Version, reader.GetString(a.Culture), (int)a.Flags, reader.GetBlobBytes(a.PublicKeyOrToken))),
                skimmer.GetAssemblyRefs().Select(a => (a.Name.ToString(), new Version(a.MajorVersion, a.MinorVersion, a.BuildNumber, a.RevisionNumber), a.Culture.ToString(), (int)a.Flags, a.PublicKeyOrToken.GetBlob())));
            // Single requires exactly one ExportedType, which must carry the Forwarder flag and
            // resolve through its Implementation to the AssemblyRef named System.
            var forwarder = skimmer.GetExportedTypes().Single();
            Assert.Equal(("System", "Uri", TypeFlags.Forwarder, "System"),
                (forwarder.TypeNamespace.ToString(), forwarder.TypeName.ToString(), forwarder.Flags.Flags, forwarder.Implementation.ToAssemblyRefToken().GetRow().Name.ToString()));
            // The coded Implementation must also give the same raw token as the oracle's handle.
            Assert.Equal(Token(reader.GetExportedType(reader.ExportedTypes.Single()).Implementation), Raw(forwarder.Implementation));
            var resource = reader.GetManifestResource(reader.ManifestResources.Single());
            var resourceRow = skimmer.GetManifestResources().Single();
            // An embedded resource has a nil Implementation, which Raw maps to 0. Offset is
            // widened to long to match the oracle's type.
            Assert.Equal(("Fixture.greeting.txt", resource.Offset, ManifestResourceVisibility.Public, 0u),
                (resourceRow.Name.ToString(), (long)resourceRow.Offset, resourceRow.Flags.Visibility, Raw(resourceRow.Implementation)));

            // MemberRef and TypeRef with their parents and resolution scopes.
            Assert.Equal(reader.MemberReferences.Select(h => reader.GetMemberReference(h)).Select(m => (Token(m.Parent), reader.GetString(m.Name), reader.GetBlobBytes(m.Signature))),
                skimmer.GetMemberRefs().Select(m => (Raw(m.Class), m.Name.ToString(), m.Signature.GetBlob())));
            // Resolution scopes go through Raw, so a coded scope of any table reduces to the same
            // raw token as the oracle's handle.
            Assert.Equal(reader.TypeReferences.Select(h => reader.GetTypeReference(h)).Select(t => (Token(t.ResolutionScope), reader.GetString(t.Namespace), reader.GetString(t.Name))),
                skimmer.GetTypeRefs().Select(t => (Raw(t.ResolutionScope), t.TypeNamespace.ToString(), t.TypeName.ToString())));
            // The one ModuleRef names the DLL that the P/Invoke imports from.
            Assert.Equal("kernel32.dll", skimmer.GetModuleRefs().Single().Name.ToString());
        }

        [Fact]
        public void ConvertsCodedAndRawTokens()
        {
            var (pe, reader) = Open(Fixtures.FixtureBytes());
            using var _ = pe;
            using var skimmer = new MDSkimmer(Fixtures.FixturePath);
            // ToDictionary throws on a repeated key, so these lookups rely on unique type names in
            // the fixture.
            var types = skimmer.GetTypeDefs().ToDictionary(t => t.TypeName.ToString());
            var typeRefs = skimmer.GetTypeRefs().ToDictionary(t => t.TypeName.ToString());

            // Coded tokens read from rows: IsX picks the table, ToX / ToXRow give its row.
            Assert.True(types["Circle"].Extends.IsTypeDefToken && !types["Circle"].Extends.IsTypeRefToken);
            // Circle's base type is a TypeDef in the same module, while Shape's base type below is
            // a TypeRef.
            Assert.Equal("Shape", types["Circle"].Extends.ToTypeDefRow().TypeName.ToString());
            Assert.Equal("Object", types["Shape"].Extends.ToTypeRefRow().TypeName.ToString());
            Assert.Equal("mscorlib", typeRefs["Object"].ResolutionScope.ToAssemblyRefRow().Name.ToString());
            // A nested TypeRef has another TypeRef as its resolution scope rather than an
            // assembly.
            Assert.Equal("DebuggableAttribute", typeRefs["DebuggingModes"].ResolutionScope.ToTypeRefRow().TypeName.ToString());
            // In a TypeSpec signature, 0x15 is ELEMENT_TYPE_GENERICINST, so this finds an Add
            // member whose parent is an instantiated generic type.
            Assert.Contains(skimmer.GetMemberRefs(), m => m.Name.ToString() == "Add" && m.Class.IsTypeSpecToken && m.Class.ToTypeSpecRow().Signature.GetBlob()[0] == 0x15);
            Assert.Contains(skimmer.GetGenericParams(), g => g.Owner.IsTypeDefToken && g.Owner.ToTypeDefRow().TypeName.ToString() == "Box`1");
            Assert.Contains(skimmer.GetGenericParams(), g => g.Owner.IsMethodDefToken && g.Owner.ToMethodDefRow().Name.ToString() == "Convert");
            Assert.Contains(skimmer.GetMethodSpecs(), m => m.Method.IsMemberRefToken && m.Method.ToMemberRefRow().Name.ToString() == "Convert");
            // The expected order follows the MethodSemantics rows for the event: adder first, then
            // remover. Method is a typed MethodDef token, so GetRow needs no IsX check.
            Assert.Equal(new[] { "add_Changed", "remove_Changed" }, skimmer.GetMethodSemanticses()
                .Where(m => m.Association.IsEventToken && m.Association.ToEventRow().Name.ToString() == "Changed").Select(m => m.Method.GetRow().Name.ToString()));
            // This finds the assembly-level attribute whose constructor is a MethodDef inside
            // MarkerAttribute's method list, comparing row numbers through Value.
            var marker = skimmer.GetCustomAttributes().Single(a => a.Parent.IsAssemblyToken && a.Type.IsMethodDefToken
                && types["MarkerAttribute"].EnumerateMethods().Any(m => m.Value == a.Type.ToMethodDefToken().Value));
            Assert.Equal("Fixture", marker.Parent.ToAssemblyRow().Name.ToString());

            // Typed tokens convert to coded ones with the ECMA-335 tags, and back.
            Assert.True(types["ParseError"].Extends.FastEquals(types["FixtureError"].RowToken.ToTypeDefOrRefToken()));
            // HasCustomAttribute uses 5 tag bits and Property is tag 9, so row 3 gives (3 << 5) |
            // 9 = 105.
            Assert.Equal((3u << 5) | 9, new PropertyToken(skimmer, 3).ToHasCustomAttributeToken().RawValue);
            // HasSemantics uses 1 tag bit and Property is tag 1, so row 3 gives 7.
            Assert.Equal((3u << 1) | 1, new PropertyToken(skimmer, 3).ToHasSemanticsToken().RawValue);
            // HasConstant uses 2 tag bits and Param is tag 1, so row 3 gives 13.
            Assert.Equal((3u << 2) | 1, new ParamToken(skimmer, 3).ToHasConstantToken().RawValue);
            foreach (var attribute in skimmer.GetCustomAttributes())
            {
                var parent = attribute.Parent;
                // Every parent kind not tested earlier is treated as a Field, so this chain
                // assumes the fixture's attributes sit only on these five kinds.
                var back = parent.IsAssemblyToken ? parent.ToAssemblyToken().ToHasCustomAttributeToken()
                    : parent.IsModuleToken ? parent.ToModuleToken().ToHasCustomAttributeToken()
                    : parent.IsTypeDefToken ? parent.ToTypeDefToken().ToHasCustomAttributeToken()
                    : parent.IsMethodDefToken ? parent.ToMethodDefToken().ToHasCustomAttributeToken()
                    : parent.ToFieldToken().ToHasCustomAttributeToken();
                // The conversion from coded token to typed token and back to coded must reproduce
                // the same tag and row bits.
                Assert.Equal(parent.RawValue, back.RawValue);
                var type = attribute.Type;
                Assert.Equal(type.RawValue, type.IsMethodDefToken ? type.ToMethodDefToken().ToCustomAttributeTypeToken().RawValue : type.ToMemberRefToken().ToCustomAttributeTypeToken().RawValue);
            }

            // Raw IL tokens round trip, and a token of another table is refused.
            foreach (var (row, handle) in skimmer.GetMethodDefs().Zip(reader.MethodDefinitions))
            {
                // The skimmer's raw IL token must match the oracle's token for the same MethodDef
                // row.
                Assert.Equal((uint)GetToken(handle), row.RowToken.ToRawILToken());
                // Assert.Same requires the row from FromRawILToken to be the very object the
                // enumeration returned, not just an equal one.
                Assert.Same(row, MethodDefToken.FromRawILToken(skimmer, row.RowToken.ToRawILToken()).GetRow());
            }
            // The TypeDef token's table byte differs from MethodDef's, so FromRawILToken must
            // refuse it.
            Assert.Throws<InvalidOperationException>(() => MethodDefToken.FromRawILToken(skimmer, types["Circle"].RowToken.ToRawILToken()));

            // RangeTo is inclusive, and empty when it starts past its end.
            Assert.Equal(new[] { 2u, 3u, 4u }, new FieldToken(skimmer, 2).RangeTo(new FieldToken(skimmer, 4)).Select(t => t.Value));
            // When the start is past the end, the range comes back empty rather than throwing.
            Assert.Empty(new FieldToken(skimmer, 4).RangeTo(new FieldToken(skimmer, 3)));
        }

        [Fact]
        public void ReadsTheHeaps()
        {
            var (pe, reader) = Open(Fixtures.FixtureBytes());
            using var _ = pe;
            using var skimmer = new MDSkimmer(Fixtures.FixturePath);

            // The #Strings heap is walked entry by entry from offset 0, the empty string, until
            // GetNextHandle gives nil.
            var strings = new[] { StringHandle(0) }.ToList();
            while (!reader.GetNextHandle(strings[^1]).IsNil)
                strings.Add(reader.GetNextHandle(strings[^1]));
            // Each heap offset is turned into a StringToken, so every entry is read by offset
            // exactly as the oracle reads it.
            Assert.Equal(strings.Select(h => reader.GetString(h)), strings.Select(h => new StringToken(skimmer, (uint)GetHeapOffset(h)).ToString()));

            // The #US heap ends in zero padding, which holds no string.
            var userStrings = new[] { UserStringHandle(1) }.ToList();
            // The #US heap walk starts at 1 because offset 0 holds the empty entry. It stops at
            // the first empty string, which is where the padding begins.
            while (reader.GetUserString(reader.GetNextHandle(userStrings[^1])).Length > 0)
                userStrings.Add(reader.GetNextHandle(userStrings[^1]));
            var literals = userStrings.Select(h => new UserStringToken(skimmer, (uint)GetHeapOffset(h)).ToString()).ToList();
            Assert.Equal(userStrings.Select(h => reader.GetUserString(h)), literals);
            // A known literal from the fixture's code must be among the decoded strings.
            Assert.Contains("Server=.", literals);

            // The blob walk starts at offset 0, whose nil handle stands for the empty blob; it is
            // kept by the filter below.
            var blobs = new[] { BlobHandle(0) }.ToList();
            while (!reader.GetNextHandle(blobs[^1]).IsNil)
                blobs.Add(reader.GetNextHandle(blobs[^1]));
            // Past the last blob the heap holds zero padding, which no row points at.
            blobs = blobs.Where(h => h.IsNil || reader.GetBlobBytes(h).Length > 0).ToList();
            Assert.Equal(blobs.Select(h => reader.GetBlobBytes(h)), blobs.Select(h => new BlobToken(skimmer, (uint)GetHeapOffset(h)).GetBlob()));

            var module = skimmer.GetModules().Single();
            // The Mvid is compared with the oracle's, and EncId must be the empty GUID.
            Assert.Equal(("Fixture.exe", reader.GetGuid(reader.GetModuleDefinition().Mvid), Guid.Empty),
                (module.Name.ToString(), module.Mvid.GetGuid(), module.EncId.GetGuid()));
        }

        [Fact]
        public void ValidatesTokensThatPointPastTheirTable()
        {
            var (pe, reader) = Open(Fixtures.FixtureBytes());
            using var _ = pe;
            // ResolutionScope, a 2-byte coded index here, is the first column of a TypeRef row
            // (ECMA-335 II.22.38). Point HttpContext's past the AssemblyRef table (tag 2).
            var httpContext = reader.TypeReferences.Single(h => reader.GetString(reader.GetTypeReference(h).Name) == "HttpContext");
            // This is the file offset of HttpContext's TypeRef row, where its ResolutionScope
            // column begins.
            var offset = Fixtures.RowOffset(pe, Ecma.TableIndex.TypeRef, GetRowNumber(httpContext));
            // ResolutionScope uses 2 tag bits, and AssemblyRef is tag 2. With 3 AssemblyRef rows,
            // for example, (5 << 2) | 2 = 22, a row past the table.
            var pastTheTable = (ushort)((reader.GetTableRowCount(Ecma.TableIndex.AssemblyRef) + 2) << 2 | 2);
            var bytes = Fixtures.FixtureBytes();
            // Shifting the stored value right by 2 drops the tag, so this confirms the offset
            // points at a scope whose row matches the oracle's before the bytes are patched.
            Assert.Equal(Token(reader.GetTypeReference(httpContext).ResolutionScope) & 0xFFFFFF, (uint)BitConverter.ToUInt16(bytes, offset) >> 2);
            BitConverter.GetBytes(pastTheTable).CopyTo(bytes, offset);

            // The skimmer reads the patched copy, while the oracle above still reads the original
            // bytes.
            using var skimmer = new MDSkimmer(new MemoryStream(bytes));
            Assert.True(skimmer.ValidateTokens);
            // ToList forces the enumeration, because the rows are read, and so checked, only as
            // they are enumerated.
            Assert.Throws<InvalidTokenException>(() => skimmer.GetTypeRefs().ToList());
            // With skipInvalid, only the patched row is dropped and every other TypeRef remains.
            var kept = skimmer.GetTypeRefs(skipInvalid: true).Select(t => t.TypeName.ToString()).ToList();
            Assert.Equal(reader.TypeReferences.Count - 1, kept.Count);
            Assert.DoesNotContain("HttpContext", kept);

            skimmer.ValidateTokens = false;
            // With validation off, the bad value is read back unchanged rather than rejected.
            Assert.Equal(pastTheTable, skimmer.GetTypeRefs().Single(t => t.TypeName.ToString() == "HttpContext").ResolutionScope.RawValue);
        }

        [Fact]
        public void RejectsRowsOnePastTheirTableButNotListEnds()
        {
            using var skimmer = new MDSkimmer(Fixtures.FixturePath);
            // One past the row count is the first row number outside the table.
            uint Past(TableIndex table) => skimmer.GetRowCount(table) + 1;
            // A coded token is the row number shifted past its tag bits, ORed with the tag.
            var tokens = new Action[]
            {
                () => new HasCustomAttributeToken(skimmer, Past(TableIndex.TypeDef) << 5 | 3).Validate(),
                () => new HasDeclSecurityToken(skimmer, Past(TableIndex.MethodDef) << 2 | 1).Validate(),
                () => new HasSemanticsToken(skimmer, Past(TableIndex.Event) << 1).Validate(),
                () => new HasSemanticsToken(skimmer, Past(TableIndex.Property) << 1 | 1).Validate(),
                () => new TypeDefOrRefToken(skimmer, Past(TableIndex.TypeRef) << 2 | 1).Validate(),
                () => new HasConstantToken(skimmer, Past(TableIndex.Property) << 2 | 2).Validate(),
                () => new TypeSpecToken(skimmer, Past(TableIndex.TypeSpec)).Validate(),
                () => new TypeDefToken(skimmer, Past(TableIndex.TypeDef)).Validate(),
            };
            // Each coded token above points one row past its target table, and each one must be
            // rejected.
            Assert.All(tokens, validate => Assert.Throws<InvalidTokenException>(validate));

            // A type with no methods at the end of the table starts its list one past the last row.
            new MethodDefToken(skimmer, Past(TableIndex.MethodDef)).Validate();
            // A MethodDef token one past its table passes, since a method list may end there,
            // while the TypeDef check above rejects the same position. The last TypeDef row itself
            // also passes.
            new TypeDefToken(skimmer, Past(TableIndex.TypeDef) - 1).Validate();
        }

        [Fact]
        public void ValidatesStringOffsetsPastTheirHeap()
        {
            var (pe, reader) = Open(Fixtures.FixtureBytes());
            using var _ = pe;
            // Name, a 2-byte #Strings offset here, follows the 2-byte Flags of a Field row
            // (ECMA-335 II.22.15). Point Field 1's past the heap.
            var offset = Fixtures.RowOffset(pe, Ecma.TableIndex.Field, 1) + 2;
            var bytes = Fixtures.FixtureBytes();
            // This confirms that the patched bytes hold Field 1's Name offset before they are
            // overwritten.
            Assert.Equal(GetHeapOffset(reader.GetFieldDefinition(FieldDefinitionHandle(1)).Name), BitConverter.ToUInt16(bytes, offset));
            // Writing 0xFFFF puts the Name offset beyond the #Strings heap.
            BitConverter.GetBytes(ushort.MaxValue).CopyTo(bytes, offset);

            using var skimmer = new MDSkimmer(new MemoryStream(bytes));
            Assert.Throws<InvalidTokenException>(() => skimmer.GetFields().ToList());
            // Only Field 1 is dropped; every other field still reads.
            Assert.Equal(reader.FieldDefinitions.Count - 1, skimmer.GetFields(skipInvalid: true).Count());
            // The same offset must also fall outside the #US heap.
            Assert.Throws<InvalidTokenException>(() => new UserStringToken(skimmer, ushort.MaxValue).Validate());
        }
    }
}
