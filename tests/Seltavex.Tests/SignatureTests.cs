/*
 * Checks signature decoding and the printed names and signatures built from it. The inputs are a
 * fixture assembly and, for cases the fixture lacks, the running CoreLib. Each test finds rows by
 * name through an MDSkimmer and decodes their blobs with SignatureParser or PrettyOutputHelper. It
 * then compares the results with short text from N, or with values read separately through
 * System.Reflection.Metadata. LocalsOf is shared with PrettyOutputHelperTests, since a method's
 * local signature token is reachable only through its IL body header. Malformed input is made by
 * patching one byte of an in-memory copy of the fixture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using Seltavex.Metadata;
using Xunit;
using SignatureKind = Seltavex.Metadata.SignatureKind;

namespace Seltavex.Tests
{
    /// <summary>
    /// Every test opens and disposes its own skimmer, so no reader state carries from one test to
    /// the next.
    /// </summary>
    public class SignatureTests
    {
        /// <summary>A short form of a decoded type: Class/ValueType as the bare type name, !N, !!N, &amp;T, T*, T[], T[rank].</summary>
        internal static string N(SigType t) => t.Kind switch
        {
            SigTypeKind.Primitive => t.GetPrimitiveElement().ToString(),
            SigTypeKind.ByRef => "&" + N(t.GetByRefElement()),
            SigTypeKind.Pointer => N(t.GetPointerElement()) + "*",
            SigTypeKind.Pinned => "pinned " + N(t.GetPinnedType()),
            SigTypeKind.SZArray => N(t.GetArrayElement()) + "[]",
            SigTypeKind.Array => $"{N(t.GetArrayElement())}[{t.GetArrayRank()}]",
            SigTypeKind.GenericVar => "!" + t.GetGenericVarIndex(),
            SigTypeKind.GenericMethodVar => "!!" + t.GetGenericVarIndex(),
            SigTypeKind.GenericInst => $"{N(t.GetGenericInstInfo().Type)}<{string.Join(",", t.GetGenericInstInfo().GenericArgs.Select(N))}>",
            SigTypeKind.FunctionPointer => "fnptr " + N(t.GetFunctionPointerSig()),
            _ => t.GetToken().IsTypeDefToken ? t.GetToken().ToTypeDefRow().TypeName.ToString() : t.GetToken().ToTypeRefRow().TypeName.ToString(),
        };

        /// <summary>
        /// Prints the return type, then the parameters in parentheses joined by ", ", while generic
        /// arguments are joined by a bare comma, as in "!!0(!0, Func`2&lt;!0,!!0&gt;)".
        /// </summary>
        static string N(MethodSig m) => $"{N(m.ReturnType)}({string.Join(", ", m.ParameterTypes.Select(N))})";

        /// <summary>
        /// Single throws when no MethodDef or more than one carries the name, so callers pass names
        /// that occur once in the fixture.
        /// </summary>
        static MethodDefRow Method(MDSkimmer sk, string name) => sk.GetMethodDefs().Single(m => m.Name.ToString() == name);

        /// <summary>The local signature of a fixture method, found through System.Reflection.Metadata's reading of its body.</summary>
        internal static StandAloneSigToken LocalsOf(MDSkimmer sk, string method)
        {
            // The PEReader owns the file stream and closes it on dispose; callers pass a skimmer
            // over the same fixture file, so the row number names the same StandAloneSig row
            // there.
            using var pe = new System.Reflection.PortableExecutable.PEReader(File.OpenRead(Fixtures.FixturePath));
            var reader = pe.GetMetadataReader();
            var md = reader.GetMethodDefinition(reader.MethodDefinitions.Single(h => reader.GetString(reader.GetMethodDefinition(h).Name) == method));
            // Only the row number of the body's LocalSignature handle is kept, and the token is
            // rebuilt on the skimmer so later decoding runs through Seltavex code.
            return new StandAloneSigToken(sk, (uint)MetadataTokens.GetRowNumber(pe.GetMethodBody(md.RelativeVirtualAddress).LocalSignature));
        }

        [Fact]
        public void DecodesMethodAndMemberRefSignatures()
        {
            using var sk = new MDSkimmer(Fixtures.FixturePath);
            // Convert is a generic method on a generic type: !0 is the type's parameter and !!0
            // the method's own, so the flags hold both GENERIC and HASTHIS with one method type
            // parameter.
            var convert = Method(sk, "Convert").Signature.DecodeMethodDefSig();
            Assert.Equal(SignatureFlags.GENERIC | SignatureFlags.HASTHIS, convert.Flags);
            Assert.Equal(1u, convert.GenericParamCount);
            Assert.Equal("!!0(!0, Func`2<!0,!!0>)", N(convert));

            var fill = Method(sk, "Fill").Signature.DecodeMethodDefSig();
            // A non-generic static method gives kind DEFAULT, no flags and a null generic
            // parameter count rather than zero.
            Assert.Equal((SignatureKind.DEFAULT, SignatureFlags.None, (uint?)null), (fill.Kind, fill.Flags, fill.GenericParamCount));
            // The first two parameters are by-reference, and the third is a general array printed
            // with its rank of 2.
            Assert.Equal("Void(&I4, &String, I4[2])", N(fill));
            // The array shape carries lower bounds, both zero here.
            Assert.Equal(new uint[] { 0, 0 }, fill.ParameterTypes[2].GetArrayLos());
            Assert.Equal("I4(String[])", N(Method(sk, "Main").Signature.DecodeMethodDefSig()));

            // A lookup, unlike a dictionary, accepts MemberRef names that repeat; the checks below
            // take the first or the single entry per name.
            var refs = sk.GetMemberRefs().ToLookup(m => m.Name.ToString(), m => m.Signature);
            var add = SignatureParser.DecodeMethodRefSig(refs["Add"].First());
            // Add's parent is an instantiated generic type, so its parameter stays !0 in the blob
            // rather than the type argument.
            Assert.Equal((SignatureFlags.HASTHIS, "Void(!0)"), (add.Flags, N(add)));

            // A MemberRef blob is either a field or a method signature; the matching out value is
            // filled and the other left null.
            SignatureParser.DecodeMemberRefSig(refs["Items"].First(), out var field, out var method);
            Assert.Equal("List`1<!0>", N(field));
            Assert.Null(method);
            // CompareExchange is static and generic, so GENERIC appears without HASTHIS, and its
            // first parameter is a reference to the method's own type parameter.
            SignatureParser.DecodeMemberRefSig(refs["CompareExchange"].Single(), out field, out method);
            Assert.Null(field);
            Assert.Equal((SignatureFlags.GENERIC, 1u, "!!0(&!!0, !!0, !!0)"), (method.Flags, method.GenericParamCount.Value, N(method)));
        }

        [Fact]
        public void DecodesFieldPropertyLocalStandaloneMethodSpecAndTypeSpecSignatures()
        {
            using var sk = new MDSkimmer(Fixtures.FixturePath);
            // DistinctBy keeps the first field for each name, which keeps ToDictionary from
            // throwing on a name used in more than one type.
            var fields = sk.GetFields().DistinctBy(f => f.Name.ToString()).ToDictionary(f => f.Name.ToString(), f => N(SignatureParser.DecodeFieldSig(f.Signature)));
            // Color's constants are typed as Color itself, so the I2 expected here is the enum's
            // underlying value field, which is listed first.
            var colorValue = sk.GetTypeDefs().Single(t => t.TypeName.ToString() == "Color").EnumerateFields().First().GetRow();
            Assert.Equal(("I4[]", "I2", "Func`2<Circle,R8>"), (fields["Primes"], N(SignatureParser.DecodeFieldSig(colorValue.Signature)), fields["<>9__1_0"]));

            // Radius is an instance property with no index parameters, so ParameterTypes is null
            // rather than empty.
            var radius = SignatureParser.DecodePropertySig(sk.GetPropertys().Single(p => p.Name.ToString() == "Radius").Type);
            Assert.Equal((SignatureFlags.HASTHIS, "R8"), (radius.Flags, N(radius.Type)));
            Assert.Null(radius.ParameterTypes);

            // First declares a pinned int[] local, and N prints the pinned marker before the type
            // it applies to.
            var firstLocals = SignatureParser.DecodeLocalVarSig(LocalsOf(sk, "First").GetRow().Signature);
            Assert.Contains("pinned I4[]", firstLocals.Select(N));

            // Guarded's blob is a local list, so only the locals output is set and the call-site
            // and field outputs stay null.
            SignatureParser.DecodeStandaloneSig(LocalsOf(sk, "Guarded").GetRow().Signature, out var locals, out var calli, out var fieldSig);
            Assert.Equal("List`1<FixtureError>", N(locals[0]));
            Assert.Null(calli);
            Assert.Null(fieldSig);

            // The MethodSpec is picked by its MemberRef target named Convert; its instantiation
            // blob lists exactly one type argument.
            var convertCall = sk.GetMethodSpecs().Single(s => s.Method.IsMemberRefToken && s.Method.ToMemberRefToken().GetRow().Name.ToString() == "Convert");
            Assert.Equal("R8", N(SignatureParser.DecodeMethodSpecInstantiation(convertCall.Instantiation).Single()));

            var specs = sk.GetTypeSpecs().Select(s => N(s.Signature.DecodeSigType())).ToList();
            Assert.Contains("Box`1<Circle>", specs);
            Assert.Contains("I4[2]", specs);
        }

        [Fact]
        public void DecodesCustomAttributeFixedAndNamedArguments()
        {
            using var sk = new MDSkimmer(Fixtures.FixturePath);
            // MarkerAttribute's MethodDef rows are its constructors; a custom attribute whose
            // constructor is one of them is a use of Marker.
            var markerCtors = sk.GetTypeDefs().Single(t => t.TypeName.ToString() == "MarkerAttribute").EnumerateMethods().Select(m => m.Value).ToList();
            var markers = sk.GetCustomAttributes().Where(c => c.Type.IsMethodDefToken && markerCtors.Contains(c.Type.ToMethodDefToken().Value)).ToList();
            // The assembly-level use is the one whose parent is the Assembly row; the other is on
            // a TypeDef.
            var value = SignatureParser.DecodeCustomAttributeValue(markers.Single(c => c.Parent.IsAssemblyToken));

            var fixedArgs = value.FixedArgs.Select(a => a.Value).ToList();
            // Fixed arguments keep declared order, and the enum argument in fifth place comes back
            // as its underlying short.
            Assert.Equal(new object[] { "assembly", 7, (short)-1, true, (short)-1 }, fixedArgs.Take(5));
            // The enum argument is read as element type I2, while its declared parameter type
            // remains a ValueType signature.
            Assert.Equal((ElementType.I2, SigTypeKind.ValueType), (value.FixedArgs[4].Type, value.FixedArgs[4].ParamType.Kind));
            // A Type argument is stored as a serialized type name, here assembly-qualified.
            Assert.StartsWith("System.String, mscorlib", (string)fixedArgs[5]);
            Assert.True(value.FixedArgs[6].IsSZArray);
            // An array argument comes back as a List of boxed elements and is flagged IsSZArray.
            Assert.Equal(new object[] { 1, 2 }, (List<object>)fixedArgs[6]);

            // Named arguments keep encoded order and record whether each sets a field or a
            // property.
            Assert.Equal(new (bool, string, object)[] { (false, "Note", "field"), (true, "Level", 3) }, value.NamedArgs.Select(a => (a.IsProperty, a.Name, a.Value)));

            // Program's Marker passes a null Type and a null array (count 0xFFFFFFFF), then a boxed
            // Color in the object field Tag: 0x51, 0x55, the enum's name, and its I2 value.
            value = SignatureParser.DecodeCustomAttributeValue(markers.Single(c => c.Parent.IsTypeDefToken));
            // Skip(5) starts at the Type argument, and it and the array after it both decode to
            // null.
            Assert.Equal(new object[] { null, null }, value.FixedArgs.Skip(5).Select(a => a.Value));
            Assert.True(value.FixedArgs[6].IsSZArray);
            Assert.Equal(new (string, object)[] { ("Tag", (short)-1), ("Level", 5) }, value.NamedArgs.Select(a => (a.Name, a.Value)));
        }

        [Fact]
        public void MalformedOrMismatchedBlobsGiveInvalidSigException()
        {
            // A copy of the fixture with the last byte of Circle.Primes' signature (06 1D 08, int[]) made
            // 1D: an array of arrays whose element type runs past the end of the blob.
            var bytes = Fixtures.FixtureBytes();
            // The blob is located through System.Reflection.Metadata in the same byte array that
            // the patched skimmer later reads.
            using (var pe = new System.Reflection.PortableExecutable.PEReader(new MemoryStream(bytes)))
            {
                var reader = pe.GetMetadataReader();
                var primes = reader.GetFieldDefinition(reader.FieldDefinitions.Single(h => reader.GetString(reader.GetFieldDefinition(h).Name) == "Primes")).Signature;
                // Metadata root offset plus the #Blob heap's offset in metadata plus the blob's
                // heap offset gives the blob's file position, and + 1 skips its one-byte length
                // prefix.
                var at = pe.PEHeaders.MetadataStartOffset + reader.GetHeapMetadataOffset(HeapIndex.Blob) + MetadataTokens.GetHeapOffset(primes) + 1;
                // Checked before writing, so a changed fixture fails here instead of patching an
                // unrelated byte.
                Assert.Equal(new byte[] { 0x06, 0x1D, 0x08 }, bytes.Skip(at).Take(3));
                // The blob's length is unchanged, so 06 1D 1D declares an array whose element is
                // another array with no byte left for its element type.
                bytes[at + 2] = 0x1D;
            }
            using var patched = new MDSkimmer(new MemoryStream(bytes));
            Assert.Throws<InvalidSigException>(() => SignatureParser.DecodeFieldSig(patched.GetFields().Single(f => f.Name.ToString() == "Primes").Signature));

            using var sk = new MDSkimmer(Fixtures.FixturePath);
            // The checks below hand well-formed blobs to decoders for other signature kinds, and
            // each call must throw InvalidSigException.
            var fieldBlob = sk.GetFields().First().Signature;
            var methodBlob = Method(sk, "Main").Signature;
            Assert.Throws<InvalidSigException>(() => fieldBlob.DecodeSigType()); // bytes left over
            Assert.Throws<InvalidSigException>(() => fieldBlob.DecodeMethodDefSig());
            Assert.Throws<InvalidSigException>(() => SignatureParser.DecodeLocalVarSig(methodBlob));
            Assert.Throws<InvalidSigException>(() => SignatureParser.DecodeMethodSpecInstantiation(sk.GetTypeSpecs().First().Signature));
        }

        [Fact]
        public void DecodesAnObjectTypedNamedArgument()
        {
            // CoreLib's [ConstantExpected(Max = (byte)15)]: an object property is tagged 0x51, then
            // by its value's own type.
            using var sk = new MDSkimmer(typeof(object).Assembly.Location);
            // The constructor is matched by its printed dotted name across every custom attribute
            // in CoreLib.
            var pretty = new PrettyOutputHelper(sk);
            var constantExpected = sk.GetCustomAttributes().Where(c => pretty.GetNameFor(c.Type) == "System.Diagnostics.CodeAnalysis.ConstantExpectedAttribute..ctor");
            // One use is enough; the value must keep its byte type after the 0x51 tag.
            Assert.Contains((true, "Max", (object)(byte)15), constantExpected.SelectMany(c => SignatureParser.DecodeCustomAttributeValue(c).NamedArgs).Select(a => (a.IsProperty, a.Name, a.Value)));
        }

        [Fact]
        public void DecodesUnmanagedFunctionPointers()
        {
            // CoreLib's delegate* unmanaged<...> fields: calling convention 9.
            using var sk = new MDSkimmer(typeof(object).Assembly.Location);
            var pretty = new PrettyOutputHelper(sk);
            // Fields are decoded lazily, and Contains stops at the first unmanaged function
            // pointer whose printed form starts with that calling convention.
            var pointers = sk.GetFields().Select(f => (Sig: SignatureParser.DecodeFieldSig(f.Signature), Text: pretty.DecodeFieldSig(f.Signature))).Where(f => f.Sig.Kind == SigTypeKind.FunctionPointer);
            Assert.Contains(pointers, f => f.Sig.GetFunctionPointerSig().Kind == SignatureKind.UNMANAGED && f.Text.StartsWith("FIELD fnptr: UNMANAGED"));
        }
    }

    /// <summary>
    /// Checks PrettyOutputHelper's names and signature text against the fixture and CoreLib, with a
    /// fresh skimmer in each test.
    /// </summary>
    public class PrettyOutputHelperTests
    {
        [Fact]
        public void NamesDefinitions()
        {
            using var sk = new MDSkimmer(Fixtures.FixturePath);
            var pretty = new PrettyOutputHelper(sk);
            var convert = sk.GetMethodDefs().Single(m => m.Name.ToString() == "Convert").RowToken;
            // Without asDecl the method prints as a dotted name; with it, the method's own type
            // parameter is added by name.
            Assert.Equal("Fixture.Box`1.Convert", pretty.GetNameFor(convert));
            Assert.Equal("Fixture.Box`1.Convert<TOut>", pretty.GetNameFor(convert, asDecl: true));

            var types = sk.GetTypeDefs().ToDictionary(t => t.TypeName.ToString(), t => t.RowToken);
            // A nested type is prefixed by its enclosing type's full name.
            Assert.Equal("Fixture.Circle.Nested", pretty.GetNameFor(types["Nested"]));
            // The declaration form lists each type parameter with its constraint.
            Assert.Equal("Fixture.Box`1<T : Fixture.IShape>", pretty.GetNameFor(types["Box`1"], asDecl: true));
            Assert.Equal("Fixture.Circle.Nested.Value", pretty.GetNameFor(sk.GetFields().Single(f => f.Name.ToString() == "Value").RowToken));

            var attributes = sk.GetCustomAttributes().Select(c => pretty.GetNameFor(c.Type)).ToList();
            Assert.Contains("Fixture.MarkerAttribute..ctor", attributes); // MethodDef constructor
            Assert.Contains("System.Runtime.Versioning.TargetFrameworkAttribute..ctor", attributes); // MemberRef constructor
        }

        [Fact]
        public void NamesRawILTokens()
        {
            using var sk = new MDSkimmer(Fixtures.FixturePath);
            var pretty = new PrettyOutputHelper(sk);
            // GetNameForRawToken takes the 32-bit operand form, with the table in the high byte
            // and the row below it.
            Assert.Contains("System.Collections.Generic.List`1", sk.GetTypeRefs().Select(t => pretty.GetNameForRawToken(t.RowToken.ToRawILToken())));
            var memberRefs = sk.GetMemberRefs().Select(m => pretty.GetNameForRawToken(m.RowToken.ToRawILToken())).ToList();
            // A MemberRef on an instantiated type prints the class keyword and type arguments, one
            // on a plain TypeRef prints only the dotted name, and a MethodSpec adds its type
            // arguments after a space.
            Assert.Contains("class System.Collections.Generic.List`1<class Fixture.Circle>.Add", memberRefs);
            Assert.Contains("System.Threading.Interlocked.CompareExchange", memberRefs);
            Assert.Contains("class Fixture.Box`1<class Fixture.Circle>.Convert <float64>", sk.GetMethodSpecs().Select(s => pretty.GetNameForRawToken(s.RowToken.ToRawILToken())));

            using var pe = new System.Reflection.PortableExecutable.PEReader(File.OpenRead(Fixtures.FixturePath));
            var reader = pe.GetMetadataReader();
            // The #US heap is walked from offset 1 with GetNextHandle until the entry reads
            // "filled", since its offset is not fixed.
            var filled = MetadataTokens.UserStringHandle(1);
            while (reader.GetUserString(filled) != "filled")
                filled = reader.GetNextHandle(filled);
            Assert.Equal("\"filled\"", pretty.GetNameForRawToken((uint)MetadataTokens.GetToken(filled)));
            Assert.Throws<NotSupportedException>(() => pretty.GetNameForRawToken(0x08000001)); // Param: not an IL operand
        }

        [Fact]
        public void PrintsFieldAndLocalSignatures()
        {
            using var sk = new MDSkimmer(Fixtures.FixturePath);
            var pretty = new PrettyOutputHelper(sk);
            var fields = sk.GetFields().DistinctBy(f => f.Name.ToString()).ToDictionary(f => f.Name.ToString(), f => pretty.DecodeFieldSig(f.Signature));
            // Single-dimension arrays print with an szarray tag, types with class or valuetype,
            // and function pointers with their calling convention.
            Assert.Equal("FIELD szarray int32[]", fields["Primes"]);
            Assert.Equal("FIELD class System.Func`2<class Fixture.Circle, float64>", fields["<>9__1_0"]);
            Assert.Equal("FIELD valuetype Fixture.Color", fields["Blue"]);
            Assert.Equal("FIELD fnptr: DEFAULT bool(int32, string)", fields["Check"]);

            // In local signatures the pinned marker follows the type.
            Assert.Contains("szarray int32[] pinned", pretty.GetLocalVarSigInfo(SignatureTests.LocalsOf(sk, "First")));
            Assert.StartsWith("LOCAL_SIG: {class System.Collections.Generic.List`1<class Fixture.FixtureError>, ", pretty.GetLocalVarSigInfo(SignatureTests.LocalsOf(sk, "Guarded")));
            // A default token prints NONE instead of being looked up.
            Assert.Equal("NONE", pretty.GetLocalVarSigInfo(default));
        }

        [Fact]
        public void PrintsTheTypeThatAModifierAppliesTo()
        {
            // C# writes "where T : unmanaged" as modreq(UnmanagedType) System.ValueType.
            using var sk = new MDSkimmer(typeof(object).Assembly.Location);
            var pretty = new PrettyOutputHelper(sk);
            // Any type's declaration text passes if it shows the modifier ahead of the type it
            // modifies.
            Assert.Contains(sk.GetTypeDefs().Select(t => pretty.GetNameFor(t.RowToken, asDecl: true)), n => n.Contains(" : Cmod_Reqd System.Runtime.InteropServices.UnmanagedType class System.ValueType"));
        }
    }
}
