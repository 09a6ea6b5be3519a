/*
 * Compares the skimmer's reading of method bodies with System.Reflection.Metadata for every
 * fixture method that has a body. It checks header fields, decoded instructions, exception
 * clauses, and the order in which the crawler reports tokens. Decode turns SRM's reading into text
 * so the two readings compare as strings. Other tests print listings through ILPrinter, use
 * AssertInOrder to check that expected lines appear in order, and check how the operand of the no.
 * prefix is read. Each test instance opens its own PEReader and skimmer on the fixture and
 * disposes both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using Seltavex.Metadata;
using Xunit;
using Emit = System.Reflection.Emit;

namespace Seltavex.Tests
{
    /// <summary>
    /// xUnit creates an instance for each test and calls Dispose after it, so the two readers never
    /// outlive a test.
    /// </summary>
    public class ILTests : IDisposable
    {
        /// <summary>
        /// Keys are the opcode values cast to ushort, so a two-byte opcode, whose short value is
        /// negative, becomes 0xFExx. This matches how Decode combines the bytes.
        /// </summary>
        static readonly Dictionary<ushort, Emit.OpCode> EmitOpCodes = typeof(Emit.OpCodes).GetFields()
            .Select(f => (Emit.OpCode)f.GetValue(null)).ToDictionary(o => (ushort)o.Value);

        readonly System.Reflection.PortableExecutable.PEReader _PE = new(File.OpenRead(Fixtures.FixturePath));
        readonly MDSkimmer _Skimmer = new(Fixtures.FixturePath);

        public void Dispose()
        {
            _Skimmer.Dispose();
            _PE.Dispose();
        }

        /// <summary>
        /// Every method with a body: its skimmer row, SRM body and "Type.Method" name.
        /// </summary>
        IEnumerable<(string Name, MethodDefRow Row, MethodBodyBlock Body)> Methods()
        {
            var md = _PE.GetMetadataReader();
            var rows = _Skimmer.GetMethodDefs().ToList();
            foreach (var handle in md.MethodDefinitions)
            {
                var def = md.GetMethodDefinition(handle);
                // Methods without IL, such as abstract or extern ones, have RVA 0 and are skipped.
                if (def.RelativeVirtualAddress == 0)
                    continue;
                // The name uses the type's simple name with no namespace. Overloads share a name,
                // so Method can only look up names that occur once.
                var name = md.GetString(md.GetTypeDefinition(def.GetDeclaringType()).Name) + "." + md.GetString(def.Name);
                // The skimmer's row is matched by raw token. Single throws if no row, or more than
                // one, has that token.
                yield return (name, rows.Single(r => r.RowToken.ToRawILToken() == (uint)MetadataTokens.GetToken(handle)), _PE.GetMethodBody(def.RelativeVirtualAddress));
            }
        }

        (MethodDefRow Row, MethodBodyBlock Body) Method(string name) => Methods().Where(m => m.Name == name).Select(m => (m.Row, m.Body)).Single();

        /// <summary>
        /// Switch operands are int arrays, so they are joined with commas. Otherwise both sides
        /// would print only the array type name.
        /// </summary>
        static string Text(object operand) => operand is int[] targets ? string.Join(",", targets) : $"{operand}";

        /// <summary>
        /// SRM's reading of the code as "offset opcode operand" with absolute branch targets,
        /// plus each token operand with its mnemonic.
        /// </summary>
        static (List<string> Ops, List<string> Tokens) Decode(MethodBodyBlock body)
        {
            var reader = body.GetILReader();
            var ops = new List<string>();
            var tokens = new List<string>();
            while (reader.RemainingBytes > 0)
            {
                var offset = reader.Offset;
                ushort value = reader.ReadByte();
                // 0xFE introduces a two-byte opcode. For example, FE 19 becomes 0xFE19.
                if (value == 0xFE)
                    value = (ushort)(0xFE00 | reader.ReadByte());
                var opCode = EmitOpCodes[value];
                object operand;
                switch (opCode.OperandType)
                {
                    case Emit.OperandType.InlineNone: operand = null; break;
                    // Branch offsets count from the end of the instruction, so the reader's offset
                    // after the operand is added. A br.s at 10 with displacement 5 leaves the
                    // offset at 12 and targets 17.
                    case Emit.OperandType.ShortInlineBrTarget: operand = reader.ReadSByte() + reader.Offset; break;
                    case Emit.OperandType.InlineBrTarget: operand = reader.ReadInt32() + reader.Offset; break;
                    case Emit.OperandType.ShortInlineI: operand = reader.ReadSByte(); break;
                    case Emit.OperandType.ShortInlineVar: operand = reader.ReadByte(); break;
                    case Emit.OperandType.InlineVar: operand = reader.ReadUInt16(); break;
                    case Emit.OperandType.InlineI: operand = reader.ReadInt32(); break;
                    case Emit.OperandType.InlineI8: operand = reader.ReadInt64(); break;
                    case Emit.OperandType.ShortInlineR: operand = reader.ReadSingle(); break;
                    case Emit.OperandType.InlineR: operand = reader.ReadDouble(); break;
                    case Emit.OperandType.InlineSwitch:
                        var targets = new int[reader.ReadInt32()];
                        for (var i = 0; i < targets.Length; i++)
                            targets[i] = reader.ReadInt32();
                        // Switch targets are relative to the end of the whole instruction,
                        // including its target table, so the offset is taken after every target
                        // has been read.
                        operand = targets.Select(t => t + reader.Offset).ToArray();
                        break;
                    default:
                        // Every remaining operand type is a four-byte token, so it is recorded
                        // with its mnemonic for comparison with the crawler's callbacks.
                        operand = reader.ReadUInt32();
                        tokens.Add($"{opCode.Name} {operand:x8}");
                        break;
                }
                ops.Add($"{offset} {value:x} {Text(operand)}");
            }
            return (ops, tokens);
        }

        [Fact]
        public void DecodesMethodBodiesAsSystemReflectionMetadataDoes()
        {
            foreach (var (name, row, body) in Methods())
            {
                var il = _Skimmer.GetILForMethodDef(row);
                var code = body.GetILBytes();
                Assert.Equal(code.Length, (int)il.CodeSizeBytes);
                Assert.Equal(body.MaxStack, il.MaxStack);
                Assert.Equal(body.LocalVariablesInitialized, il.InitLocals);
                // A tiny header is one byte, so the body is fat exactly when its total size
                // exceeds the code size plus one.
                Assert.Equal(body.Size != code.Length + 1, il.HasFatHeader);

                var (ops, tokens) = Decode(body);
                // Both sides are formatted as offset, hex opcode value and operand, so any
                // difference in decoding or branch resolution shows as a text mismatch.
                Assert.Equal(ops, il.GetOperations().Select(o => $"{o.Offset} {o.OpCode.Value:x} {Text(o.Operand)}"));

                var regions = body.ExceptionRegions.Select(r => $"{(int)r.Kind} {r.TryOffset} {r.TryLength} {r.HandlerOffset} {r.HandlerLength} " +
                    (r.Kind == ExceptionRegionKind.Catch ? MetadataTokens.GetToken(r.CatchType) : r.Kind == ExceptionRegionKind.Filter ? r.FilterOffset : 0));
                // The last field is the catch type token, the filter offset, or 0, matching the
                // SRM side field for field.
                Assert.Equal(regions, il.GetAllEHClauses().Select(c => $"{(int)c.Kind} {c.TryOffset} {c.TryLength} {c.HandlerOffset} {c.HandlerLength} " +
                    (c.Kind == EHKind.Catch ? c.RawToken : c.Kind == EHKind.Filter ? c.Offset : 0)));

                // Tokens of the code, then of the catch clauses, then ParseComplete last.
                tokens.AddRange(body.ExceptionRegions.Where(r => r.Kind == ExceptionRegionKind.Catch).Select(r => $"catch {MetadataTokens.GetToken(r.CatchType):x8}"));
                tokens.Add("complete");
                var crawled = new List<string>();
                il.CrawlIL(new CrawlCallbacks { OnRawTokenEncountered = (t, s) => crawled.Add($"{s} {t:x8}"), ParseComplete = () => crawled.Add("complete") });
                Assert.Equal(tokens, crawled);
            }

            var tiny = _Skimmer.GetILForMethodDef(Method("Shape.get_Name").Row);
            Assert.False(tiny.HasFatHeader);
            // A tiny header has no max-stack field, and 8 is the value ECMA-335 fixes for it.
            Assert.Equal(8, tiny.MaxStack);
            Assert.Empty(tiny.Locals);
            // Masking drops the token's top byte, which holds the table, and leaves the 24-bit
            // user-string offset.
            Assert.Equal("shape", new UserStringToken(_Skimmer, tiny.GetOperations().First().GetRawILToken() & 0xFFFFFF).ToString());

            var guarded = _Skimmer.GetILForMethodDef(Method("Program.Guarded").Row);
            Assert.True(guarded.HasFatHeader);
            // The six locals come from Guarded: the error list, compiler temporaries, the int
            // return slot and the boxed error.
            Assert.Equal(new[] { SigTypeKind.GenericInst, SigTypeKind.Primitive, SigTypeKind.Primitive, SigTypeKind.Class, SigTypeKind.Primitive, SigTypeKind.Primitive },
                guarded.Locals.Select(l => l.Kind));
            Assert.Equal(ElementType.I4, guarded.Locals[2].GetPrimitiveElement());
            // The inner try's filter and two catches come before the outer try's finally, because
            // nested clauses precede the clauses that enclose them.
            Assert.Equal(new[] { EHKind.Filter, EHKind.Catch, EHKind.Catch, EHKind.Finally }, guarded.GetAllEHClauses().Select(c => c.Kind));

            // Each switch target of Describe is an instruction start holding a ldstr.
            var describe = _Skimmer.GetILForMethodDef(Method("Program.Describe").Row).GetOperations().ToList();
            var targets = (int[])describe.Single(o => o.OperandType == Seltavex.Metadata.OperandType.Switch).Operand;
            // There are four targets for cases 0 to 3. The default case is not in the table.
            Assert.Equal(4, targets.Length);
            Assert.All(targets, t => Assert.Equal("ldstr", describe.Single(o => o.Offset == t).OpCode.ToString()));
        }

        string Print(MethodDefRow row, bool includeDisAsm = true)
        {
            var writer = new StringWriter();
            // The stream starts at the method header, so Print parses the header before the code.
            // The last argument turns the instruction listing on or off.
            new ILPrinter(_Skimmer, new PrettyOutputHelper(_Skimmer)).Print(_Skimmer.Explorer.GetStreamAtRVA(row.RVA, out _), writer, includeDisAsm);
            return writer.ToString();
        }

        static void AssertInOrder(string listing, params string[] expected)
        {
            // Trimming \r lets the check work with either line-ending style.
            var lines = listing.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            var at = 0;
            foreach (var line in expected)
            {
                // Searching from just past the previous match enforces order, and lets repeated
                // lines such as "} (endcatch)" each match a later line.
                at = Array.IndexOf(lines, line, at);
                Assert.True(at >= 0, $"Missing, or out of order: '{line}' in\n{listing}");
                at++;
            }
        }

        [Fact]
        public void PrintsTheILListing()
        {
            var (row, body) = Method("Program.Guarded");
            var listing = Print(row);
            // The EH flag values are 1 for the filter, 0 for each catch and 2 for the finally, in
            // the same order as the clauses.
            AssertInOrder(listing, "Format:       fat", $"MaxStack:     {body.MaxStack}", "InitLocals:   True", "MoreSections: True",
                "LocalVarSig:  LOCAL_SIG: {class System.Collections.Generic.List`1<class Fixture.FixtureError>, bool, int32, class Fixture.FixtureError, bool, object}",
                $"CodeSize:     {body.GetILBytes().Length}",
                "\tnewobj class System.Collections.Generic.List`1<class Fixture.FixtureError>..ctor",
                "\ttry {", "\t\ttry {", "\t\t\tbrfalse.s LABEL_0", "\t\t\tldstr \"no text\"", "\t\t\tnewobj Fixture.FixtureError..ctor", "\t\t\tthrow",
                "LABEL_0:", "\t\t\tcall System.Int32.Parse", "\t\t\tleave.s LABEL_1", "\t\t} (endtry)",
                "LABEL_4:", "\t\tisinst Fixture.FixtureError", "\t\tcallvirt System.Exception.get_Message", "\t\tendfilter",
                "\t\tfilter at LABEL_4 {", "\t\t\tcallvirt class System.Collections.Generic.List`1<class Fixture.FixtureError>.Add",
                "\t\t\tcastclass Fixture.FixtureError", "\t\t\tstsfld Fixture.Program.LastError", "\t\t} (endfilterhandler)",
                "\t\tcatch (Fixture.FixtureError) {", "\t\t\tldc.i4.s -3", "\t\t} (endcatch)",
                "\t\tcatch (System.FormatException) {", "\t\t\tldc.i4.s -2", "\t\t} (endcatch)", "\t} (endtry)",
                "\tfinally {", "\t\tldstr \"done\"", "\t\tcall System.Console.WriteLine", "\t\tendfinally", "\t} (finally)",
                "LABEL_1:", "\tldloc.2", "\tret", "\tEND METHOD",
                "EH sections:", "\tIsFat:False Flags:1", "\tIsFat:False Flags:0", "\tIsFat:False Flags:0", "\tIsFat:False Flags:2");

            AssertInOrder(Print(Method("Program.Describe").Row), "\tswitch LABEL_0, LABEL_1, LABEL_2, LABEL_3", "\tbr.s LABEL_4",
                "LABEL_0:", "\tldstr \"none\"", "\tbr.s LABEL_5", "LABEL_3:", "\tldstr \"three\"", "LABEL_4:", "\tldstr \"many\"", "LABEL_5:", "\tret");
            // The loop test comes after its body, so the first branch jumps forward to LABEL_0 and
            // the backward brtrue.s returns to LABEL_1.
            AssertInOrder(Print(Method("Circle.PrimeSum").Row), "LocalVarSig:  LOCAL_SIG: {int32, int32, bool, int32}", "\tbr.s LABEL_0",
                "LABEL_1:", "\tldsfld Fixture.Circle.Primes", "\tldelem.i4", "\tadd", "LABEL_0:", "\tldlen", "\tclt", "\tbrtrue.s LABEL_1", "\tret");

            var tiny = Print(Method("Shape.get_Name").Row);
            // The code size is 6: ldstr takes 1 opcode byte and a 4-byte token, and ret takes 1.
            AssertInOrder(tiny, "Format:       tiny", "MaxStack:     8", "LocalVarSig:  NONE", "CodeSize:     6", "\tldstr \"shape\"", "\tret", "\tEND METHOD");
            // Without the listing, the header and EH sections still print.
            var headerOnly = Print(row, false);
            AssertInOrder(headerOnly, "Format:       fat", "EH sections:", "\tIsFat:False Flags:1");
            Assert.DoesNotContain("END METHOD", headerOnly);
        }

        [Fact]
        public void NoPrefixOperandIsACheckMask()
        {
            // A tiny header for 4 bytes of code (4 << 2 | 2), then "no." with its mask, then ret.
            string Listing(byte mask)
            {
                var writer = new StringWriter();
                new ILPrinter(_Skimmer, new PrettyOutputHelper(_Skimmer)).Print(new MemoryStream(new byte[] { 0x12, 0xFE, 0x19, mask, 0x2A }), writer, true);
                return writer.ToString();
            }
            // The mask is a bit set: 0x04 is nullcheck, and 0x03 combines typecheck (0x01) with
            // rangecheck (0x02).
            AssertInOrder(Listing(0x04), "\tno. nullcheck", "\tret");
            AssertInOrder(Listing(0x03), "\tno. typecheck, rangecheck", "\tret");

            // These are raw code bytes with no header. The no. prefix and its one-byte operand
            // fill offsets 0 to 2, so ret starts at offset 3.
            var ops = Instruction.FromILStream(new MemoryStream(new byte[] { 0xFE, 0x19, 0x04, 0x2A })).ToList();
            Assert.Equal(CheckType.NullCheck, ops[0].Operand);
            Assert.Equal(3u, ops[1].Offset);
        }
    }
}
