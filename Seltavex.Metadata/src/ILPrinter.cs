/*
 * Parses one method body from a stream and prints a text listing of it: header fields, an optional
 * disassembly, and the exception-handling sections. Print builds a Session over the stream and
 * writer, reads the tiny or fat header, then calls ReadInstruction until the declared code size is
 * used up. Each opcode handler reads its operands and stores one line of text keyed by the
 * instruction's code offset, and branch targets get labels in the same map. Exception clauses are
 * read after the code and attached to entries that already exist, so every clause boundary must
 * fall on a decoded offset.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Holds the two collaborators for its whole life; per-call state lives in _CurrentSession,
    /// which is set only while Print runs. The private decode methods all go through that field, so
    /// they work only when reached from Print, and two Print calls on one instance at the same time
    /// would share it.
    /// </summary>
    public class ILPrinter
    {
        /// <summary>
        /// Passed into every StandAloneSigToken built for the local-variable signature.
        /// </summary>
        private MDSkimmer _Skimmer;
        /// <summary>
        /// Turns raw metadata tokens into display names for operands and catch types, and formats
        /// the local signature summary line.
        /// </summary>
        private PrettyOutputHelper _Pretty;
        /// <summary>
        /// Assigned at the start of Print and set back to null once its using block ends; every
        /// decode helper reads and writes through it.
        /// </summary>
        private Session _CurrentSession;

        /// <summary>
        /// Half-open code range of a try block: Start is its first byte offset and End is Start
        /// plus length, the first offset after the block. Several clauses can name the same try
        /// block, and comparing both fields is how duplicates are found.
        /// </summary>
        private readonly struct Range
        {
            public readonly uint Start, End;

            public Range(uint start, uint end)
            {
                this.Start = start;
                this.End = end;
            }
        }
        /// <summary>
        /// Everything printed at one code offset: an optional label, the disassembled text, and
        /// counts of region boundaries that open or close there. An entry can hold only a label or
        /// only a boundary with no DisAsm, for example a branch target that does not start an
        /// instruction; it then prints an empty line.
        /// </summary>
        private class OffsetData
        {
            /// <summary>
            /// Code offset measured from the first code byte, and also the key this entry is stored
            /// under.
            /// </summary>
            public uint Offset { get; set; }

            /// <summary>
            /// Set once, by the first branch or filter that targets this offset; later references
            /// reuse the same name.
            /// </summary>
            public string Label { get; set; }

            /// <summary>
            /// Try blocks starting here; each one prints a "try {" line before this offset's
            /// instruction.
            /// </summary>
            public List<Range> TryStarts { get; } = new List<Range>();

            /// <summary>
            /// Try blocks whose first offset after the block is this one; each closes one brace
            /// before anything opens at this offset.
            /// </summary>
            public List<Range> TryEnds { get; } = new List<Range>();

            /// <summary>
            /// Display names of the caught types for catch handlers starting here, one "catch (...)
            /// {" line each.
            /// </summary>
            public List<string> CatchClauses { get; } = new List<string>();

            /// <summary>
            /// Labels of the filter code for filtered handlers that start here.
            /// </summary>
            public List<string> FilterClauses { get; } = new List<string>();

            /// <summary>
            /// Text of the instruction at this offset, or the end marker; WriteCurrentDisAsm
            /// refuses to set it twice.
            /// </summary>
            public string DisAsm { get; set; }

            /// <summary>
            /// Plain counters: every handler of that kind starting or ending at this offset adds
            /// one, and the printer emits that many opening or closing lines. Catch and filter
            /// starts are kept in the lists above instead, because their lines need a name.
            /// </summary>
            public int CatchEndDepth { get; internal set; }
            public int FilterEndDepth { get; internal set; }
            public int FinallyStartDepth { get; internal set; }
            public int FinallyEndDepth { get; internal set; }
            public int FaultStartDepth { get; internal set; }
            public int FaultEndDepth { get; internal set; }
        }

        /// <summary>
        /// Nothing is read here. Every Print call builds a fresh session, so one instance can print
        /// several methods one after another.
        /// </summary>
        public ILPrinter(MDSkimmer skimmer, PrettyOutputHelper pretty)
        {
            _Skimmer = skimmer;
            _Pretty = pretty;
        }

        /// <summary>
        /// Per-call parsing state. It wraps the stream in a BinaryReader, records where the code
        /// and each EH section begin so stream positions can be turned into offsets, and gathers
        /// OffsetData keyed by code offset. Its header properties are filled by Print and read back
        /// when the summary is written.
        /// </summary>
        private class Session : IDisposable
        {
            /// <summary>
            /// Only its Position is used here, to turn the stream location into code and section
            /// offsets.
            /// </summary>
            private readonly Stream _IlStream;

            public Session(Stream ilStream, TextWriter writer)
            {
                _IlStream = ilStream;
                this.Writer = writer;
                // The third argument is leaveOpen, so disposing this reader in Dispose leaves the
                // caller's stream open.
                this.Reader = new BinaryReader(ilStream, Encoding.UTF8, true);
            }

            public TextWriter Writer { get; }

            public BinaryReader Reader { get; }

            /// <summary>
            /// Bytes consumed since MarkCodeStartOffset, which is the code offset of the next
            /// unread byte. Before that mark _CodeStartOffset is 0, so the value is the raw stream
            /// position.
            /// </summary>
            private uint CurrentCodePosition => (uint)(_IlStream.Position - _CodeStartOffset);

            /// <summary>
            /// Branch offsets count from the end of the instruction, and callers read the whole
            /// operand first, so the current position is that end. Example: br.s at offset 10 is
            /// read to offset 12, and an operand of -4 gives target 8.
            /// </summary>
            private uint GetCodeOffsetFromCurrent(int relativeOffset) => (uint)(CurrentCodePosition + relativeOffset);

            /// <summary>
            /// Clamped to zero so that a position past CodeSize, for example after an operand that
            /// runs over the declared size, does not wrap the unsigned subtraction; switch uses it
            /// to bound its target count.
            /// </summary>
            public uint RemainingCodeSize => CodeSize > CurrentCodePosition ? CodeSize - CurrentCodePosition : 0;

            private uint _CurrentInstructionOffset;
            /// <summary>
            /// Has to run before an instruction's opcode byte is read, so that the text is keyed by
            /// the opcode's offset and not by an operand's.
            /// </summary>
            public void MarkCurrentInstructionOffset()
            {
                _CurrentInstructionOffset = CurrentCodePosition;
            }
            /// <summary>
            /// Filled from the header before MarkCodeStartOffset runs. A fat header shorter than 8
            /// bytes never sets it, so it stays 0 and the instruction loop ends at once.
            /// </summary>
            public uint CodeSize { get; set; }
            private uint _CodeStartOffset;
            /// <summary>
            /// Records the stream position of the first code byte; all offsets in _Output, labels
            /// and EH clauses are measured from it.
            /// </summary>
            public void MarkCodeStartOffset()
            {
                _CodeStartOffset = (uint)_IlStream.Position;
            }

            /// <summary>
            /// One entry per code offset that has an instruction, a label or a region boundary.
            /// GetOrAdd creates entries on demand, so a forward branch can create its target's
            /// entry before the instruction there is decoded.
            /// </summary>
            private readonly ConcurrentDictionary<uint, OffsetData> _Output =
                new ConcurrentDictionary<uint, OffsetData>();

            /// <summary>
            /// Stores text for the offset saved by MarkCurrentInstructionOffset, reusing any entry
            /// a branch already made there. A second write to the same offset throws, so each
            /// offset holds at most one instruction line.
            /// </summary>
            public void WriteCurrentDisAsm(string msg)
            {
                var data = _Output.GetOrAdd(_CurrentInstructionOffset, offset => new OffsetData { Offset = offset });
                if (data.DisAsm != null)
                    throw new InvalidOperationException("already disasm at this offset");
                data.DisAsm = msg;
            }

            /// <summary>
            /// Turns a branch operand into an absolute code offset and returns the label for it;
            /// the caller must already have read the whole operand.
            /// </summary>
            public string MarkRelativeTarget(int relativeOffset)
            {
                var targetOffset = GetCodeOffsetFromCurrent(relativeOffset);
                return MarkTarget(targetOffset);
            }

            /// <summary>
            /// Labels are numbered in the order targets are first seen, not by offset; a backward
            /// branch decoded after a forward one gets the higher number.
            /// </summary>
            private int _LabelCount;
            /// <summary>
            /// Creates the target's entry if it is missing and names it LABEL_n on first use; later
            /// calls for the same offset return the first name. Filter offsets arrive as absolute
            /// offsets, so they call this directly.
            /// </summary>
            private string MarkTarget(uint targetOffset)
            {
                var data = _Output.GetOrAdd(targetOffset, offset => new OffsetData { Offset = offset });
                if (data.Label == null)
                    data.Label = $"LABEL_{_LabelCount++}";

                return data.Label;
            }

            /// <summary>
            /// Byte size of the current EH section, measured from the section's first header byte,
            /// so the 4-byte header counts toward it.
            /// </summary>
            public uint SectionSize { get; set; }
            private uint _SectionStartOffset;
            /// <summary>
            /// Called after alignment and before the section's flag byte is read, which is what
            /// makes the header part of SectionSize.
            /// </summary>
            public void MarkSectionStartOffset()
            {
                _SectionStartOffset = (uint)_IlStream.Position;
            }

            /// <summary>
            /// Becomes true once the code offset reaches CodeSize; an instruction whose operand
            /// runs past CodeSize still completes and leaves the position beyond the end.
            /// </summary>
            public bool AtEndOfMethod => (_IlStream.Position - _CodeStartOffset) >= CodeSize;
            /// <summary>
            /// Example: a small section of size 28 holds a 4-byte header and two 12-byte clauses,
            /// so the clause loop stops after 4 + 12 + 12 bytes.
            /// </summary>
            public bool AtEndOfSection => (_IlStream.Position - _SectionStartOffset) >= SectionSize;

            /// <summary>
            /// EH sections begin on a 4-byte boundary. The loop reads padding bytes one at a time
            /// until the stream reaches the target from Pad4ByteAlign and throws if that target is
            /// behind the current position. Alignment is measured from stream position 0, not from
            /// the code start.
            /// </summary>
            public void AlignTo4Bytes()
            {
                var targetOffset = ((uint)_IlStream.Position).Pad4ByteAlign();
                while (targetOffset != _IlStream.Position)
                {
                    if (targetOffset < _IlStream.Position)
                        throw new InvalidOperationException("Incorrect alignment calculation");
                    Reader.ReadByte();
                }
            }

            /// <summary>
            /// Summary values: Flags holds 12 bits from the first two header bytes, MaxStack and
            /// LocalVarSig come from a fat header, and a tiny header gets fixed values.
            /// </summary>
            public ushort Flags { get; set; }
            public ushort MaxStack { get; set; }
            public StandAloneSigToken LocalVarSig { get; set; }
            public bool IsTiny { get; set; }
            public bool MoreSections { get; set; }
            public bool InitLocals { get; set; }

            /// <summary>
            /// One line per EH clause, in reading order, printed as-is under the "EH sections:"
            /// heading.
            /// </summary>
            public readonly List<string> EHData = new List<string>();

            /// <summary>
            /// Sorted by offset so the listing follows code order whatever order the entries were
            /// created in.
            /// </summary>
            public List<OffsetData> GetOffsetData()
            {
                return _Output.Values.OrderBy(o => o.Offset).ToList();
            }

            /// <summary>
            /// Both ends must already have entries, which holds at offsets where an instruction was
            /// decoded and at the end marker; any other offset throws. An identical range already
            /// listed at the start is skipped, so two catch clauses protecting 0..20 open and close
            /// only one try brace.
            /// </summary>
            public void AddTryRegion(uint offset, uint length)
            {
                var range = new Range(offset, offset + length);
                if (!_Output.TryGetValue(range.Start, out var tryStart))
                    throw new InvalidOperationException("Try start on non-existing code offset");
                if (!_Output.TryGetValue(range.End, out var tryEnd))
                    throw new InvalidOperationException("Try end on non-existing code offset");
                foreach (var existing in tryStart.TryStarts)
                {
                    //Ignore duplicates
                    if (existing.Start == range.Start && existing.End == range.End)
                        return;
                }
                tryStart.TryStarts.Add(range);
                tryEnd.TryEnds.Add(range);
            }

            /// <summary>
            /// Adds a catch line at the handler start and one closing brace at the handler end;
            /// offset plus length is the first byte after the handler, normally the next
            /// instruction or the end marker.
            /// </summary>
            public void AddCatchRegion(uint offset, uint length, string exceptionString)
            {
                if (!_Output.TryGetValue(offset, out var handlerStart))
                    throw new InvalidOperationException("Handler start on non-existing code offset");
                if (!_Output.TryGetValue(offset + length, out var handlerEnd))
                    throw new InvalidOperationException("Handler end on non-existing code offset");
                handlerStart.CatchClauses.Add(exceptionString);
                handlerEnd.CatchEndDepth++;
            }

            /// <summary>
            /// offset is the handler start, while filterOffset is the absolute start of the filter
            /// code. That offset gets a label so the printed "filter at LABEL_n" line can refer to
            /// it; labelling may create a new entry there, unlike the two end checks, which need
            /// existing entries.
            /// </summary>
            public void AddFilterRegion(uint offset, uint length, uint filterOffset)
            {
                if (!_Output.TryGetValue(offset, out var handlerStart))
                    throw new InvalidOperationException("Handler start on non-existing code offset");
                if (!_Output.TryGetValue(offset + length, out var handlerEnd))
                    throw new InvalidOperationException("Handler end on non-existing code offset");
                handlerStart.FilterClauses.Add(MarkTarget(filterOffset));
                handlerEnd.FilterEndDepth++;
            }

            /// <summary>
            /// Finally and fault handlers carry no extra data, so only the start and end counters
            /// change; AddFaultRegion below does the same for fault handlers.
            /// </summary>
            public void AddFinallyRegion(uint offset, uint length)
            {
                if (!_Output.TryGetValue(offset, out var handlerStart))
                    throw new InvalidOperationException("Handler start on non-existing code offset");
                if (!_Output.TryGetValue(offset + length, out var handlerEnd))
                    throw new InvalidOperationException("Handler end on non-existing code offset");
                handlerStart.FinallyStartDepth++;
                handlerEnd.FinallyEndDepth++;
            }

            public void AddFaultRegion(uint offset, uint length)
            {
                if (!_Output.TryGetValue(offset, out var handlerStart))
                    throw new InvalidOperationException("Handler start on non-existing code offset");
                if (!_Output.TryGetValue(offset + length, out var handlerEnd))
                    throw new InvalidOperationException("Handler end on non-existing code offset");
                handlerStart.FaultStartDepth++;
                handlerEnd.FaultEndDepth++;
            }

            public void Dispose()
            {
                this.Reader.Dispose();
            }
        }

        /// <summary>
        /// Reads one method body from the current stream position, which must be the header's first
        /// byte: header, code, then any EH sections. It then writes the summary lines, the listing
        /// when includeDisAsm is true, and the EH lines. EH sections are parsed only after all
        /// instructions because the region methods look up entries created while decoding.
        /// </summary>
        public void Print(Stream ilStream, TextWriter writer, bool includeDisAsm)
        {
            using (_CurrentSession = new Session(ilStream, writer))
            {
                // The low two bits of the first byte pick the header format: 0x2 tiny, 0x3 fat;
                // any other value throws.
                var first = _CurrentSession.Reader.ReadByte();
                var formatTest = first & 0x3;

                // Example: a first byte of 0x2A has low bits 0x2, so it is a tiny header with code
                // size 0x2A >> 2 = 10 bytes; a tiny body holds at most 63 code bytes.
                if (formatTest == 0x2)
                {
                    //Tiny header
                    _CurrentSession.CodeSize = ((uint)first) >> 2;
                    // A tiny header has no fields beyond the size, so the rest are fixed: no extra
                    // sections, no local initialisation, no flags and MaxStack 8.
                    _CurrentSession.IsTiny = true;
                    _CurrentSession.MoreSections = false;
                    _CurrentSession.InitLocals = false;
                    _CurrentSession.Flags = 0;
                    _CurrentSession.MaxStack = 8;
                    _CurrentSession.LocalVarSig = new StandAloneSigToken(_Skimmer, 0);
                }
                else if (formatTest == 0x3)
                {
                    _CurrentSession.IsTiny = false;
                    // The second byte's upper four bits give the header size in 4-byte units, and
                    // its lower four bits are the high flag bits.
                    var secondByte = _CurrentSession.Reader.ReadByte();
                    // Flags keeps 12 bits: the whole first byte, format bits included, plus the
                    // second byte's low nibble as bits 8 to 11. Example: bytes 0x1B 0x30 give
                    // Flags 0x1B and a header size of 3 × 4 = 12.
                    _CurrentSession.Flags = (ushort)(first + ((secondByte & 0xf) << 8));
                    // 0x8 in Flags marks EH sections after the code, and 0x10 asks for locals to
                    // be zeroed; 0x1B sets both.
                    _CurrentSession.MoreSections = (_CurrentSession.Flags & 0x8) > 0;
                    _CurrentSession.InitLocals = (_CurrentSession.Flags & 0x10) > 0;
                    var headerSize = (secondByte >> 4) * 4;
                    // Two header bytes are already consumed. The remaining fields are read one at
                    // a time only while enough bytes are left, so a short header leaves later
                    // fields at their defaults: MaxStack 0, CodeSize 0, no local signature.
                    var remainingHeaderSize = headerSize - 2;
                    if (remainingHeaderSize >= 2)
                    {
                        _CurrentSession.MaxStack = _CurrentSession.Reader.ReadUInt16();
                        remainingHeaderSize -= 2;
                    }

                    if (remainingHeaderSize >= 4)
                    {
                        _CurrentSession.CodeSize = _CurrentSession.Reader.ReadUInt32();
                        remainingHeaderSize -= 4;
                    }

                    if (remainingHeaderSize >= 4)
                    {
                        // A nonzero token must point into the StandAloneSig table, named by its
                        // top byte; its low 24 bits are the row that is passed on.
                        var localVarSigToken = _CurrentSession.Reader.ReadUInt32();
                        if (localVarSigToken != 0)
                        {
                            var tableIndex = (TableIndex)(localVarSigToken >> 24);
                            if (tableIndex != TableIndex.StandAloneSig)
                                throw new InvalidOperationException($"Non-standalone sig in local var sig ({tableIndex}).");
                            _CurrentSession.LocalVarSig = new StandAloneSigToken(_Skimmer, localVarSigToken & 0xffffff);
                        }
                        remainingHeaderSize -= 4;
                    }

                    // Skips any header bytes beyond the three known fields so that code starts at
                    // the declared header size; a 16-byte header leaves 16 - 2 - 2 - 4 - 4 = 4
                    // bytes to skip.
                    while (remainingHeaderSize > 0)
                    {
                        _CurrentSession.Reader.ReadByte();
                        remainingHeaderSize--;
                    }
                }
                else
                    throw new NotSupportedException($"IL format 0x{formatTest:x2} not supported");

                // Code offsets count from here, after the header, so label and region offsets
                // match those used by branch operands and EH clauses.
                _CurrentSession.MarkCodeStartOffset();
                // Each pass decodes exactly one instruction; the loop stops once the offset
                // reaches CodeSize.
                while (!_CurrentSession.AtEndOfMethod)
                    ReadInstruction();

                // An entry at offset CodeSize with the text "END METHOD" gives try and handler
                // regions that run to the end of the code an existing offset to close on; without
                // it the region methods would throw for such clauses.
                _CurrentSession.MarkCurrentInstructionOffset();
                _CurrentSession.WriteCurrentDisAsm("END METHOD");

                // A local copy, because each section's own flag decides whether another follows,
                // while the header value stays as it was for the summary.
                var moreSections = _CurrentSession.MoreSections;
                while (moreSections)
                {
                    // Each section starts on a 4-byte boundary after the code or after the
                    // previous section.
                    _CurrentSession.AlignTo4Bytes();
                    _CurrentSession.MarkSectionStartOffset();
                    // Only two bits steer parsing: 0x80 means another section follows and 0x40
                    // selects the fat layout. Every section is read as a list of EH clauses.
                    var flags = _CurrentSession.Reader.ReadByte();
                    moreSections = (flags & 0x80) == 0x80;
                    var isFat = (flags & 0x40) == 0x40;
                    // A fat section size is three little-endian bytes; 0x34 0x00 0x00 is 52, a
                    // 4-byte header plus two 24-byte clauses.
                    if (isFat)
                        _CurrentSession.SectionSize = (_CurrentSession.Reader.ReadByte() | ((uint)_CurrentSession.Reader.ReadByte() << 8) |
                            ((uint)_CurrentSession.Reader.ReadByte() << 16));
                    else
                    {
                        // A small section has a 1-byte size followed by two padding bytes, so its
                        // header is 4 bytes like the fat one.
                        _CurrentSession.SectionSize = _CurrentSession.Reader.ReadByte();
                        _CurrentSession.Reader.ReadInt16(); //Padding
                    }

                    // Clauses are read until the section's byte count is used up; a fat clause is
                    // six 4-byte fields (24 bytes), and a small clause packs the same fields into
                    // 12 bytes.
                    while (!_CurrentSession.AtEndOfSection)
                    {
                        uint kind, tryOffset, tryLength, handlerOffset, handlerLength, param;
                        if (isFat)
                        {
                            kind = _CurrentSession.Reader.ReadUInt32();
                            tryOffset = _CurrentSession.Reader.ReadUInt32();
                            tryLength = _CurrentSession.Reader.ReadUInt32();
                            handlerOffset = _CurrentSession.Reader.ReadUInt32();
                            handlerLength = _CurrentSession.Reader.ReadUInt32();
                            param = _CurrentSession.Reader.ReadUInt32();
                        }
                        else
                        {
                            // Small clauses use 16-bit offsets and 8-bit lengths, widened to uint
                            // here so both layouts share the code below; param is 4 bytes in both.
                            kind = _CurrentSession.Reader.ReadUInt16();
                            tryOffset =  _CurrentSession.Reader.ReadUInt16();
                            tryLength =  _CurrentSession.Reader.ReadByte();
                            handlerOffset = _CurrentSession.Reader.ReadUInt16();
                            handlerLength = _CurrentSession.Reader.ReadByte();
                            param = _CurrentSession.Reader.ReadUInt32();
                        }
                        
                        _CurrentSession.EHData.Add($"IsFat:{isFat} Flags:{kind}");
                        // Every clause registers its try block first; identical ranges are merged
                        // inside AddTryRegion.
                        _CurrentSession.AddTryRegion(tryOffset, tryLength);
                        // The kind decides how param is used: a type token for catch, an absolute
                        // filter offset for filter, and nothing for finally and fault. Any other
                        // kind throws.
                        switch ((EHKind)kind)
                        {
                            case EHKind.Catch:
                                // Catch type tokens go through the same name lookup as instruction
                                // operands.
                                _CurrentSession.AddCatchRegion(handlerOffset, handlerLength, _Pretty.GetNameForRawToken(param));
                                break;
                            case EHKind.Filter:
                                _CurrentSession.AddFilterRegion(handlerOffset, handlerLength, param);
                                break;
                            case EHKind.Finally:
                                _CurrentSession.AddFinallyRegion(handlerOffset, handlerLength);
                                break;
                            case EHKind.Fault:
                                _CurrentSession.AddFaultRegion(handlerOffset, handlerLength);
                                break;
                            default:
                                throw new InvalidOperationException($"Unsupported EH flags 0x{kind:x8}");
                        }
                    }
                }

                // The summary lines are written even when includeDisAsm is false.
                var formatStr = _CurrentSession.IsTiny ? "tiny" : "fat";
                _CurrentSession.Writer.WriteLine("Format:       " + formatStr);
                _CurrentSession.Writer.WriteLine($"Flags:        {_CurrentSession.Flags}");
                _CurrentSession.Writer.WriteLine($"MaxStack:     {_CurrentSession.MaxStack}");
                _CurrentSession.Writer.WriteLine($"InitLocals:   {_CurrentSession.InitLocals}");
                _CurrentSession.Writer.WriteLine($"MoreSections: {_CurrentSession.MoreSections}");
                _CurrentSession.Writer.WriteLine("LocalVarSig:  " + _Pretty.GetLocalVarSigInfo(_CurrentSession.LocalVarSig));
                _CurrentSession.Writer.WriteLine($"CodeSize:     {_CurrentSession.CodeSize}");

                _CurrentSession.Writer.WriteLine();

                // The order at each offset matters: closing lines for regions that end here come
                // first, then try openings, then handler openings, then the label and the
                // instruction. A try block ending where its handler starts therefore prints "}
                // (endtry)" before "catch (...) {" at the same indent.
                if (includeDisAsm)
                {
                    // Plain code starts one level in. Each opener is written and then adds a
                    // level, and each closer removes a level before it is written, so a block's
                    // closing brace lines up with its opening line. Example: a try at offset 0
                    // prints at level 1, its body at level 2, and its "} (endtry)" later at level
                    // 1.
                    var codeIndent = 1;
                    foreach (var data in _CurrentSession.GetOffsetData())
                    {
                        // Closers run fault, finally, filter handler, catch, then try, so a
                        // handler that ends at the same offset as an enclosing try block closes
                        // first.
                        for (var i = 0; i < data.FaultEndDepth; i++)
                        {
                            codeIndent--;
                            _CurrentSession.Writer.WriteLineWithIndent("} (fault)", codeIndent);
                        }
                        for (var i = 0; i < data.FinallyEndDepth; i++)
                        {
                            codeIndent--;
                            _CurrentSession.Writer.WriteLineWithIndent("} (finally)", codeIndent);
                        }
                        for (var i = 0; i < data.FilterEndDepth; i++)
                        {
                            codeIndent--;
                            _CurrentSession.Writer.WriteLineWithIndent("} (endfilterhandler)", codeIndent);
                        }
                        for (var i = 0; i < data.CatchEndDepth; i++)
                        {
                            codeIndent--;
                            _CurrentSession.Writer.WriteLineWithIndent("} (endcatch)", codeIndent);
                        }
                        for (var i = 0; i < data.TryEnds.Count; i++)
                        {
                            codeIndent--;
                            _CurrentSession.Writer.WriteLineWithIndent("} (endtry)", codeIndent);
                        }
                        // One "try {" per listed range, so two clauses with different ranges
                        // starting at one offset print two nested try lines.
                        for (var i = 0; i < data.TryStarts.Count; i++)
                        {
                            _CurrentSession.Writer.WriteLineWithIndent("try {", codeIndent);
                            codeIndent++;
                        }
                        foreach (var @catch in data.CatchClauses)
                        {
                            _CurrentSession.Writer.WriteLineWithIndent("catch (" + @catch + ") {", codeIndent);
                            codeIndent++;
                        }
                        foreach (var filter in data.FilterClauses)
                        {
                            _CurrentSession.Writer.WriteLineWithIndent("filter at " + filter + " {", codeIndent);
                            codeIndent++;
                        }
                        for (var i = 0; i < data.FinallyStartDepth; i++)
                        {
                            _CurrentSession.Writer.WriteLineWithIndent("finally {", codeIndent);
                            codeIndent++;
                        }
                        for (var i = 0; i < data.FaultStartDepth; i++)
                        {
                            _CurrentSession.Writer.WriteLineWithIndent("fault {", codeIndent);
                            codeIndent++;
                        }
                        // Labels are written with no indent, so jump targets sit at the left
                        // margin.
                        if (data.Label != null)
                            _CurrentSession.Writer.WriteLine(data.Label + ":");
                        // Offsets without decoded text, such as a branch target that does not
                        // start an instruction, print an empty indented line.
                        _CurrentSession.Writer.WriteLineWithIndent(data.DisAsm ?? "", codeIndent);
                    }
                }

                _CurrentSession.Writer.WriteLine();

                // The heading prints even when there are no EH sections, and this part does not
                // depend on includeDisAsm.
                _CurrentSession.Writer.WriteLine("EH sections:");
                foreach (var sectionInfo in _CurrentSession.EHData)
                    _CurrentSession.Writer.WriteLineWithIndent(sectionInfo, 1);
            }
            // Reset once the session is disposed; the decode helpers need a live session, so they
            // only work inside Print.
            _CurrentSession = null;
        }

        /// <summary>
        /// Decodes exactly one instruction. It marks the offset, reads the opcode byte and
        /// dispatches to a handler, which reads any operands and writes the text. Single-byte
        /// opcodes are matched directly, and 0xFE starts a two-byte opcode matched in the inner
        /// switch. Unknown bytes throw, so operand bytes are never read as opcodes.
        /// </summary>
        private void ReadInstruction()
        {
            // Comes before the opcode read so that the recorded offset is the opcode's own.
            _CurrentSession.MarkCurrentInstructionOffset();
            var opCode = _CurrentSession.Reader.ReadByte();
            switch (opCode)
            {
                //primitive3.ecmp (page 165 of EMCA spoc)  --- TABLE 3: DEFINED OPCODES (top-to-bottom, left-to-right)
                case 0x00:
                    nop();
                    break;
                case 0x01:
                    @break();
                    break;
                case 0x02:
                    ldarg_0();
                    break;
                case 0x03:
                    ldarg_1();
                    break;
                case 0x04:
                    ldarg_2();
                    break;
                case 0x05:
                    ldarg_3();
                    break;
                case 0x06:
                    ldloc_0();
                    break;
                case 0x07:
                    ldloc_1();
                    break;
                case 0x08:
                    ldloc_2();
                    break;
                case 0x09:
                    ldloc_3();
                    break;
                case 0x0A:
                    stloc_0();
                    break;
                case 0x0B:
                    stloc_1();
                    break;
                case 0x0C:
                    stloc_2();
                    break;
                case 0x0D:
                    stloc_3();
                    break;
                case 0x0E:
                    ldarg_s();
                    break;
                case 0x0F:
                    ldarga_s();
                    break;
                case 0x10:
                    starg_s();
                    break;
                case 0x11:
                    ldloc_s();
                    break;
                case 0x12:
                    ldloca_s();
                    break;
                case 0x13:
                    stloc_s();
                    break;
                case 0x14:
                    ldnull();
                    break;
                case 0x15:
                    ldc_i4_m1();
                    break;
                case 0x16:
                    ldc_i4_0();
                    break;
                case 0x17:
                    ldc_i4_1();
                    break;
                case 0x18:
                    ldc_i4_2();
                    break;
                case 0x19:
                    ldc_i4_3();
                    break;
                case 0x1A:
                    ldc_i4_4();
                    break;
                case 0x1B:
                    ldc_i4_5();
                    break;
                case 0x1C:
                    ldc_i4_6();
                    break;
                case 0x1D:
                    ldc_i4_7();
                    break;
                case 0x1E:
                    ldc_i4_8();
                    break;
                case 0x1F:
                    ldc_i4_s();
                    break;
                case 0x20:
                    ldc_i4();
                    break;
                case 0x21:
                    ldc_i8();
                    break;
                case 0x22:
                    ldc_r4();
                    break;
                case 0x23:
                    ldc_r8();
                    break;
                // Byte 0x24 has no case here and throws like any other unlisted value.
                case 0x25:
                    dup();
                    break;
                case 0x26:
                    pop();
                    break;
                case 0x27:
                    jmp();
                    break;
                case 0x28:
                    call();
                    break;
                case 0x29:
                    calli();
                    break;
                case 0x2A:
                    ret();
                    break;
                case 0x2B:
                    br_s();
                    break;
                case 0x2C:
                    brfalse_s();
                    break;
                case 0x2D:
                    brtrue_s();
                    break;
                case 0x2E:
                    beq_s();
                    break;
                case 0x2F:
                    bge_s();
                    break;
                case 0x30:
                    bgt_s();
                    break;
                case 0x31:
                    ble_s();
                    break;
                case 0x32:
                    blt_s();
                    break;
                case 0x33:
                    bne_un_s();
                    break;
                case 0x34:
                    bge_un_s();
                    break;
                case 0x35:
                    bgt_un_s();
                    break;
                case 0x36:
                    ble_un_s();
                    break;
                case 0x37:
                    blt_un_s();
                    break;
                case 0x38:
                    br();
                    break;
                case 0x39:
                    brfalse();
                    break;
                case 0x3A:
                    brtrue();
                    break;
                case 0x3B:
                    beq();
                    break;
                case 0x3C:
                    bge();
                    break;
                case 0x3D:
                    bgt();
                    break;
                case 0x3E:
                    ble();
                    break;
                case 0x3F:
                    blt();
                    break;
                case 0x40:
                    bne_un();
                    break;
                case 0x41:
                    bge_un();
                    break;
                case 0x42:
                    bgt_un();
                    break;
                case 0x43:
                    ble_un();
                    break;
                case 0x44:
                    blt_un();
                    break;
                case 0x45:
                    @switch();
                    break;
                case 0x46:
                    ldind_i1();
                    break;
                case 0x47:
                    ldind_u1();
                    break;
                case 0x48:
                    ldind_i2();
                    break;
                case 0x49:
                    ldind_u2();
                    break;
                case 0x4A:
                    ldind_i4();
                    break;
                case 0x4B:
                    ldind_u4();
                    break;
                case 0x4C:
                    ldind_i8();
                    break;
                case 0x4D:
                    ldind_i();
                    break;
                case 0x4E:
                    ldind_r4();
                    break;
                case 0x4F:
                    ldind_r8();
                    break;
                case 0x50:
                    ldind_ref();
                    break;
                case 0x51:
                    stind_ref();
                    break;
                case 0x52:
                    stind_i1();
                    break;
                case 0x53:
                    stind_i2();
                    break;
                case 0x54:
                    stind_i4();
                    break;
                case 0x55:
                    stind_i8();
                    break;
                case 0x56:
                    stind_r4();
                    break;
                case 0x57:
                    stind_r8();
                    break;
                case 0x58:
                    add();
                    break;
                case 0x59:
                    sub();
                    break;
                case 0x5A:
                    mul();
                    break;
                case 0x5B:
                    div();
                    break;
                case 0x5C:
                    div_un();
                    break;
                case 0x5D:
                    rem();
                    break;
                case 0x5E:
                    rem_un();
                    break;
                case 0x5F:
                    and();
                    break;
                case 0x60:
                    or();
                    break;
                case 0x61:
                    xor();
                    break;
                case 0x62:
                    shl();
                    break;
                case 0x63:
                    shr();
                    break;
                case 0x64:
                    shr_un();
                    break;
                case 0x65:
                    neg();
                    break;
                case 0x66:
                    not();
                    break;
                case 0x67:
                    conv_i1();
                    break;
                case 0x68:
                    conv_i2();
                    break;
                case 0x69:
                    conv_i4();
                    break;
                case 0x6A:
                    conv_i8();
                    break;
                case 0x6B:
                    conv_r4();
                    break;
                case 0x6C:
                    conv_r8();
                    break;
                case 0x6D:
                    conv_u4();
                    break;
                case 0x6E:
                    conv_u8();
                    break;
                case 0x6F:
                    callvirt();
                    break;
                case 0x70:
                    cpobj();
                    break;
                case 0x71:
                    ldobj();
                    break;
                case 0x72:
                    ldstr();
                    break;
                case 0x73:
                    newobj();
                    break;
                case 0x74:
                    castclass();
                    break;
                case 0x75:
                    isinst();
                    break;
                case 0x76:
                    conv_r_un();
                    break;
                case 0x79:
                    unbox();
                    break;
                case 0x7A:
                    @throw();
                    break;
                case 0x7B:
                    ldfld();
                    break;
                case 0x7C:
                    ldflda();
                    break;
                case 0x7D:
                    stfld();
                    break;
                case 0x7E:
                    ldsfld();
                    break;
                case 0x7F:
                    ldsflda();
                    break;
                case 0x80:
                    stsfld();
                    break;
                case 0x81:
                    stobj();
                    break;
                case 0x82:
                    conv_ovf_i1_un();
                    break;
                case 0x83:
                    conv_ovf_i2_un();
                    break;
                case 0x84:
                    conv_ovf_i4_un();
                    break;
                case 0x85:
                    conv_ovf_i8_un();
                    break;
                case 0x86:
                    conv_ovf_u1_un();
                    break;
                case 0x87:
                    conv_ovf_u2_un();
                    break;
                case 0x88:
                    conv_ovf_u4_un();
                    break;
                case 0x89:
                    conv_ovf_u8_un();
                    break;
                case 0x8A:
                    conv_ovf_i_un();
                    break;
                case 0x8B:
                    conv_ovf_u_un();
                    break;
                case 0x8C:
                    box();
                    break;
                case 0x8D:
                    newarr();
                    break;
                case 0x8E:
                    ldlen();
                    break;
                case 0x8F:
                    ldelema();
                    break;
                case 0x90:
                    ldelem_i1();
                    break;
                case 0x91:
                    ldelem_u1();
                    break;
                case 0x92:
                    ldelem_i2();
                    break;
                case 0x93:
                    ldelem_u2();
                    break;
                case 0x94:
                    ldelem_i4();
                    break;
                case 0x95:
                    ldelem_u4();
                    break;
                case 0x96:
                    ldelem_i8();
                    break;
                case 0x97:
                    ldelem_i();
                    break;
                case 0x98:
                    ldelem_r4();
                    break;
                case 0x99:
                    ldelem_r8();
                    break;
                case 0x9A:
                    ldelem_ref();
                    break;
                case 0x9B:
                    stelem_i();
                    break;
                case 0x9C:
                    stelem_i1();
                    break;
                case 0x9D:
                    stelem_i2();
                    break;
                case 0x9E:
                    stelem_i4();
                    break;
                case 0x9F:
                    stelem_i8();
                    break;
                case 0xA0:
                    stelem_r4();
                    break;
                case 0xA1:
                    stelem_r8();
                    break;
                case 0xA2:
                    stelem_ref();
                    break;
                case 0xA3:
                    ldelem();
                    break;
                case 0xA4:
                    stelem();
                    break;
                case 0xA5:
                    unbox_any();
                    break;
                case 0xB3:
                    conv_ovf_i1();
                    break;
                case 0xB4:
                    conv_ovf_u1();
                    break;
                case 0xB5:
                    conv_ovf_i2();
                    break;
                case 0xB6:
                    conv_ovf_u2();
                    break;
                case 0xB7:
                    conv_ovf_i4();
                    break;
                case 0xB8:
                    conv_ovf_u4();
                    break;
                case 0xB9:
                    conv_ovf_i8();
                    break;
                case 0xBA:
                    conv_ovf_u8();
                    break;
                case 0xC2:
                    refanyval();
                    break;
                case 0xC3:
                    ckfinite();
                    break;
                case 0xC6:
                    mkrefany();
                    break;
                case 0xD0:
                    ldtoken();
                    break;
                case 0xD1:
                    conv_u2();
                    break;
                case 0xD2:
                    conv_u1();
                    break;
                case 0xD3:
                    conv_i();
                    break;
                case 0xD4:
                    conv_ovf_i();
                    break;
                case 0xD5:
                    conv_ovf_u();
                    break;
                case 0xD6:
                    add_ovf();
                    break;
                case 0xD7:
                    add_ovf_un();
                    break;
                case 0xD8:
                    mul_ovf();
                    break;
                case 0xD9:
                    mul_ovf_un();
                    break;
                case 0xDA:
                    sub_ovf();
                    break;
                case 0xDB:
                    sub_ovf_un();
                    break;
                case 0xDC:
                    endfinally();
                    break;
                case 0xDD:
                    leave();
                    break;
                case 0xDE:
                    leave_s();
                    break;
                case 0xDF:
                    stind_i();
                    break;
                case 0xE0:
                    conv_u();
                    break;
                // 0xFE is a prefix byte: the real opcode is the next byte, read here before the
                // inner switch. Both bytes belong to the one instruction at the offset marked
                // above.
                case 0xFE:
                    byte second = _CurrentSession.Reader.ReadByte();
                    //Page 182 Section 1.3.2 TABLE 12
                    switch (second)
                    {
                        case 0x00:
                            arglist();
                            break;
                        case 0x01:
                            ceq();
                            break;
                        case 0x02:
                            cgt();
                            break;
                        case 0x03:
                            cgt_un();
                            break;
                        case 0x04:
                            clt();
                            break;
                        case 0x05:
                            clt_un();
                            break;
                        case 0x06:
                            ldftn();
                            break;
                        case 0x07:
                            ldvirtftn();
                            break;
                        case 0x09:
                            ldarg();
                            break;
                        case 0x0A:
                            ldarga();
                            break;
                        case 0x0B:
                            starg();
                            break;
                        case 0x0C:
                            ldloc();
                            break;
                        case 0x0D:
                            ldloca();
                            break;
                        case 0x0E:
                            stloc();
                            break;
                        case 0x0F:
                            localloc();
                            break;
                        case 0x11:
                            endfilter();
                            break;
                        case 0x12:
                            unaligned();
                            break;
                        case 0x13:
                            @volatile();
                            break;
                        case 0x14:
                            tail();
                            break;
                        case 0x15:
                            initobj();
                            break;
                        case 0x16:
                            constrained();
                            break;
                        case 0x17:
                            cpblk();
                            break;
                        case 0x18:
                            initblk();
                            break;
                        case 0x19:
                            no();
                            break;
                        case 0x1A:
                            rethrow();
                            break;
                        case 0x1C:
                            sizeof_();
                            break;
                        case 0x1D:
                            refanytype();
                            break;
                        case 0x1E:
                            readonly_();
                            break;
                        default:
                            throw new NotSupportedException($"Unable to decode opcode 0x{opCode:x2} 0x{second:x2}.");
                    } //end of switch 2nd Byte
                    break;
                default:
                    throw new NotSupportedException($"Unable to decode opcode with first byte 0x{opCode:x2}.");
            } //end of switch 1st byte
        }

        #region DisAsm Methods

        /// <summary>
        /// The operand helpers read a fixed-width little-endian value right after the opcode and
        /// append it in decimal. Signedness matters: byte 0xFF prints 255 through UInt8Operand and
        /// -1 through Int8Operand.
        /// </summary>
        private void Int32Operand(string instruction)
        {
            int operand = _CurrentSession.Reader.ReadInt32();
            _CurrentSession.WriteCurrentDisAsm($"{instruction} {operand}");
        }

        private void Int64Operand(string instruction)
        {
            long operand = _CurrentSession.Reader.ReadInt64();
            _CurrentSession.WriteCurrentDisAsm($"{instruction} {operand}");
        }

        private void UInt16Operand(string instruction)
        {
            ushort operand = _CurrentSession.Reader.ReadUInt16();
            _CurrentSession.WriteCurrentDisAsm($"{instruction} {operand}");
        }

        private void UInt8Operand(string instruction)
        {
            byte operand = _CurrentSession.Reader.ReadByte();
            _CurrentSession.WriteCurrentDisAsm($"{instruction} {operand}");
        }

        private void Int8Operand(string instruction)
        {
            sbyte operand = _CurrentSession.Reader.ReadSByte();
            _CurrentSession.WriteCurrentDisAsm($"{instruction} {operand}");
        }

        /// <summary>
        /// Interpolation formats with the current culture, so the decimal separator of ldc.r4 and
        /// ldc.r8 operands follows the thread culture.
        /// </summary>
        private void Float32Operand(string instruction)
        {
            float operand = _CurrentSession.Reader.ReadSingle();
            _CurrentSession.WriteCurrentDisAsm($"{instruction} {operand}");
        }

        private void Float64Operand(string instruction)
        {
            double operand = _CurrentSession.Reader.ReadDouble();
            _CurrentSession.WriteCurrentDisAsm($"{instruction} {operand}");
        }

        /// <summary>
        /// Reads a 4-byte signed offset relative to the end of this 5-byte instruction; br at
        /// offset 10 with operand 6 targets 10 + 5 + 6 = 21, and that offset gets a label.
        /// </summary>
        private void Jump(string instruction)
        {
            int relativeTarget = _CurrentSession.Reader.ReadInt32();
            string target = _CurrentSession.MarkRelativeTarget(relativeTarget);
            _CurrentSession.WriteCurrentDisAsm(instruction + " " + target);
        }
        /// <summary>
        /// Like Jump but with a 1-byte signed offset, so targets lie within -128 to 127 bytes of
        /// the instruction's end; br.s at offset 4 with operand 0xFE (-2) targets 4 + 2 - 2 = 4,
        /// itself.
        /// </summary>
        private void ShortJump(string instruction)
        {
            sbyte relativeTarget = _CurrentSession.Reader.ReadSByte();
            string target = _CurrentSession.MarkRelativeTarget(relativeTarget);
            _CurrentSession.WriteCurrentDisAsm(instruction + " " + target);
        }

        /// <summary>
        /// Every token operand, whatever table it names, is resolved by the same raw-token lookup,
        /// so calls, field access, type opcodes and ldstr all share this path.
        /// </summary>
        private void SingleTokenOperand(string instruction)
        {
            var decoded = ReadAndDecodeToken();
            _CurrentSession.WriteCurrentDisAsm(instruction + " " + decoded);
        }

        /// <summary>
        /// Reads the 4-byte metadata token and returns its display name; as in the local signature
        /// check in Print, the top byte picks the table and the low 24 bits the row.
        /// </summary>
        private string ReadAndDecodeToken()
        {
            var encodedToken = _CurrentSession.Reader.ReadUInt32();
            return _Pretty.GetNameForRawToken(encodedToken);
        }
        #endregion

        #region instructions        
        /// <summary>
        /// Opcodes without operands only record their mnemonic; the stream has moved just past the
        /// opcode byte read in ReadInstruction.
        /// </summary>
        private void conv_i1()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.i1");
        }

        private void conv_i2()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.i2");
        }

        private void conv_i4()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.i4");
        }

        private void conv_i8()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.i8");
        }

        private void conv_r4()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.r4");
        }

        private void conv_r8()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.r8");
        }

        private void conv_u1()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.u1");
        }

        private void conv_u2()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.u2");
        }

        private void conv_u4()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.u4");
        }

        private void conv_u8()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.u8");
        }

        private void conv_i()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.i");
        }

        private void conv_u()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.u");
        }

        private void conv_r_un()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.r.un");
        }

        private void conv_ovf_i1()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.ovf.i1");
        }

        private void conv_ovf_i2()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.ovf.i2");
        }

        private void conv_ovf_i4()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.ovf.i4");
        }

        private void conv_ovf_i8()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.ovf.i8");
        }

        private void conv_ovf_u1()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.ovf.u1");
        }

        private void conv_ovf_u2()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.ovf.u2");
        }

        private void conv_ovf_u4()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.ovf.u4");
        }

        private void conv_ovf_u8()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.ovf.u8");
        }

        private void conv_ovf_i()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.ovf.i");
        }

        private void conv_ovf_u()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.ovf.u");
        }

        private void conv_ovf_i1_un()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.ovf.i1.un");
        }

        private void conv_ovf_i2_un()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.ovf.i2.un");
        }

        private void conv_ovf_i4_un()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.ovf.i4.un");
        }

        private void conv_ovf_i8_un()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.ovf.i8.un");
        }

        private void conv_ovf_u1_un()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.ovf.u1.un");
        }

        private void conv_ovf_u2_un()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.ovf.u2.un");
        }

        private void conv_ovf_u4_un()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.ovf.u4.un");
        }

        private void conv_ovf_u8_un()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.ovf.u8.un");
        }

        private void conv_ovf_i_un()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.ovf.i.un");
        }

        private void conv_ovf_u_un()
        {
            _CurrentSession.WriteCurrentDisAsm("conv.ovf.u.un");
        }

        /// <summary>
        /// The 0xFE forms take a 16-bit unsigned index and the .s forms one unsigned byte, so
        /// ldarg.s can name arguments 0 to 255 and ldarg up to 65535.
        /// </summary>
        private void ldarg()
        {
            UInt16Operand("ldarg");
        }

        private void ldarga()
        {
            UInt16Operand("ldarga");
        }

        private void ldarg_s()
        {
            UInt8Operand("ldarg.s");
        }

        private void ldarga_s()
        {
            UInt8Operand("ldarga.s");
        }

        private void ldarg_0()
        {
            _CurrentSession.WriteCurrentDisAsm("ldarg.0");
        }

        private void ldarg_1()
        {
            _CurrentSession.WriteCurrentDisAsm("ldarg.1");
        }

        private void ldarg_2()
        {
            _CurrentSession.WriteCurrentDisAsm("ldarg.2");
        }

        private void ldarg_3()
        {
            _CurrentSession.WriteCurrentDisAsm("ldarg.3");
        }

        private void starg()
        {
            UInt16Operand("starg");
        }

        private void starg_s()
        {
            UInt8Operand("starg.s");
        }

        /// <summary>
        /// A 4-byte signed immediate printed in decimal; bytes 0xFF 0xFF 0xFF 0x7F print
        /// 2147483647.
        /// </summary>
        private void ldc_i4()
        {
            Int32Operand("ldc.i4");
        }

        /// <summary>
        /// The short form's byte is signed, so 0x80 prints -128.
        /// </summary>
        private void ldc_i4_s()
        {
            Int8Operand("ldc.i4.s");
        }

        private void ldc_i4_0()
        {
            _CurrentSession.WriteCurrentDisAsm("ldc.i4.0");
        }

        private void ldc_i4_1()
        {
            _CurrentSession.WriteCurrentDisAsm("ldc.i4.1");
        }

        private void ldc_i4_2()
        {
            _CurrentSession.WriteCurrentDisAsm("ldc.i4.2");
        }

        private void ldc_i4_3()
        {
            _CurrentSession.WriteCurrentDisAsm("ldc.i4.3");
        }

        private void ldc_i4_4()
        {
            _CurrentSession.WriteCurrentDisAsm("ldc.i4.4");
        }

        private void ldc_i4_5()
        {
            _CurrentSession.WriteCurrentDisAsm("ldc.i4.5");
        }

        private void ldc_i4_6()
        {
            _CurrentSession.WriteCurrentDisAsm("ldc.i4.6");
        }

        private void ldc_i4_7()
        {
            _CurrentSession.WriteCurrentDisAsm("ldc.i4.7");
        }

        private void ldc_i4_8()
        {
            _CurrentSession.WriteCurrentDisAsm("ldc.i4.8");
        }

        private void ldc_i4_m1()
        {
            _CurrentSession.WriteCurrentDisAsm("ldc.i4.m1");
        }

        /// <summary>
        /// An 8-byte operand; ldc.r4 and ldc.r8 below read 4-byte and 8-byte floats.
        /// </summary>
        private void ldc_i8()
        {
            Int64Operand("ldc.i8");
        }

        private void ldc_r4()
        {
            Float32Operand("ldc.r4");
        }

        private void ldc_r8()
        {
            Float64Operand("ldc.r8");
        }

        /// <summary>
        /// Reached through the 0xFE prefix; its token names the method whose pointer is loaded.
        /// </summary>
        private void ldftn()
        {
            SingleTokenOperand("ldftn");
        }

        private void ldvirtftn()
        {
            SingleTokenOperand("ldvirtftn");
        }

        private void or()
        {
            _CurrentSession.WriteCurrentDisAsm("or");
        }

        private void pop()
        {
            _CurrentSession.WriteCurrentDisAsm("pop");
        }

        private void nop()
        {
            _CurrentSession.WriteCurrentDisAsm("nop");
        }

        private void not()
        {
            _CurrentSession.WriteCurrentDisAsm("not");
        }

        private void xor()
        {
            _CurrentSession.WriteCurrentDisAsm("xor");
        }

        private void ldind_i1()
        {
            _CurrentSession.WriteCurrentDisAsm("ldind.i1");
        }

        private void ldind_i2()
        {
            _CurrentSession.WriteCurrentDisAsm("ldind.i2");
        }

        private void ldind_i4()
        {
            _CurrentSession.WriteCurrentDisAsm("ldind.i4");
        }

        private void ldind_i8()
        {
            _CurrentSession.WriteCurrentDisAsm("ldind.i8");
        }

        private void ldind_u1()
        {
            _CurrentSession.WriteCurrentDisAsm("ldind.u1");
        }

        private void ldind_u2()
        {
            _CurrentSession.WriteCurrentDisAsm("ldind.u2");
        }

        private void ldind_u4()
        {
            _CurrentSession.WriteCurrentDisAsm("ldind.u4");
        }

        private void ldind_r4()
        {
            _CurrentSession.WriteCurrentDisAsm("ldind.r4");
        }

        private void ldind_u8()
        {
            _CurrentSession.WriteCurrentDisAsm("ldind.u8");
        }

        private void ldind_r8()
        {
            _CurrentSession.WriteCurrentDisAsm("ldind.r8");
        }

        private void ldind_i()
        {
            _CurrentSession.WriteCurrentDisAsm("ldind.i");
        }

        private void ldind_ref()
        {
            _CurrentSession.WriteCurrentDisAsm("ldind.ref");
        }

        private void stind_i1()
        {
            _CurrentSession.WriteCurrentDisAsm("stind.i1");
        }

        private void stind_i2()
        {
            _CurrentSession.WriteCurrentDisAsm("stind.i2");
        }

        private void stind_i4()
        {
            _CurrentSession.WriteCurrentDisAsm("stind.i4");
        }

        private void stind_i8()
        {
            _CurrentSession.WriteCurrentDisAsm("stind.i8");
        }

        private void stind_r4()
        {
            _CurrentSession.WriteCurrentDisAsm("stind.r4");
        }

        private void stind_r8()
        {
            _CurrentSession.WriteCurrentDisAsm("stind.r8");
        }

        private void stind_i()
        {
            _CurrentSession.WriteCurrentDisAsm("stind.i");
        }

        private void stind_ref()
        {
            _CurrentSession.WriteCurrentDisAsm("stind.ref");
        }

        /// <summary>
        /// Locals mirror the argument opcodes: a 16-bit index for the 0xFE forms, one unsigned byte
        /// for the .s forms, and none for .0 to .3.
        /// </summary>
        private void ldloc()
        {
            UInt16Operand("ldloc");
        }

        private void ldloc_s()
        {
            UInt8Operand("ldloc.s");
        }

        private void ldloca()
        {
            UInt16Operand("ldloca");
        }

        private void ldloca_s()
        {
            UInt8Operand("ldloca.s");
        }

        private void ldloc_0()
        {
            _CurrentSession.WriteCurrentDisAsm("ldloc.0");
        }

        private void ldloc_1()
        {
            _CurrentSession.WriteCurrentDisAsm("ldloc.1");
        }

        private void ldloc_2()
        {
            _CurrentSession.WriteCurrentDisAsm("ldloc.2");
        }

        private void ldloc_3()
        {
            _CurrentSession.WriteCurrentDisAsm("ldloc.3");
        }

        private void stloc()
        {
            UInt16Operand("stloc");
        }

        private void stloc_s()
        {
            UInt8Operand("stloc.s");
        }

        private void stloc_0()
        {
            _CurrentSession.WriteCurrentDisAsm("stloc.0");
        }

        private void stloc_1()
        {
            _CurrentSession.WriteCurrentDisAsm("stloc.1");
        }

        private void stloc_2()
        {
            _CurrentSession.WriteCurrentDisAsm("stloc.2");
        }

        private void stloc_3()
        {
            _CurrentSession.WriteCurrentDisAsm("stloc.3");
        }

        private void ldnull()
        {
            _CurrentSession.WriteCurrentDisAsm("ldnull");
        }

        /// <summary>
        /// A two-byte opcode with no operand; the size comes from the evaluation stack at run time.
        /// </summary>
        private void localloc()
        {
            _CurrentSession.WriteCurrentDisAsm("localloc");
        }

        /// <summary>
        /// leave targets are labelled like any other branch target.
        /// </summary>
        private void leave()
        {
            Jump("leave");
        }

        private void leave_s()
        {
            ShortJump("leave.s");
        }

        /// <summary>
        /// Unlike the branch opcodes, jmp's operand is a method token and not a code offset, so it
        /// creates no label.
        /// </summary>
        private void jmp()
        {
            SingleTokenOperand("jmp");
        }
        /// <summary>
        /// No operand; the filter code it ends is labelled from the EH table, not from this opcode.
        /// </summary>
        private void endfilter()
        {
            _CurrentSession.WriteCurrentDisAsm("endfilter");
        }
        /// <summary>
        /// No operand; it prints inside the finally or fault braces because those come from the EH
        /// table.
        /// </summary>
        private void endfinally()
        {
            _CurrentSession.WriteCurrentDisAsm("endfinally");
        }

        private void dup()
        {
            _CurrentSession.WriteCurrentDisAsm("dup");
        }

        private void ret()
        {
            _CurrentSession.WriteCurrentDisAsm("ret");
        }

        private void shl()
        {
            _CurrentSession.WriteCurrentDisAsm("shl");
        }

        private void shr()
        {
            _CurrentSession.WriteCurrentDisAsm("shr");
        }

        private void shr_un()
        {
            _CurrentSession.WriteCurrentDisAsm("shr.un");
        }

        /// <summary>
        /// Reads a 4-byte count, then that many 4-byte signed offsets, all relative to the end of
        /// the whole switch instruction. That is why every offset is read before any becomes a
        /// label. Example: a switch at offset 0 with 2 targets is 1 + 4 + 8 = 13 bytes long, so an
        /// offset of 5 targets 18.
        /// </summary>
        private void @switch()
        {
            var numberOfTargets = _CurrentSession.Reader.ReadUInt32();
            // Each target takes 4 bytes, so a count above RemainingCodeSize / 4 cannot fit in the
            // declared code and throws before the array is allocated; with 40 bytes left, at most
            // 10 targets pass.
            if (numberOfTargets > _CurrentSession.RemainingCodeSize / sizeof(int))
                throw new InvalidOperationException($"Switch target count {numberOfTargets} exceeds remaining method code size");
            var relativeJumps = new int[numberOfTargets];
            for (var index = 0; index < numberOfTargets; index++)
            {
                relativeJumps[index] = _CurrentSession.Reader.ReadInt32();
            }
            // ToList materialises the labels before the join, so they are created in target order.
            var targets = relativeJumps.Select(relativeOffset => _CurrentSession.MarkRelativeTarget(relativeOffset)).ToList();
            _CurrentSession.WriteCurrentDisAsm("switch " + string.Join(", ", targets));
        }

        private void add()
        {
            _CurrentSession.WriteCurrentDisAsm("add");
        }

        private void add_ovf()
        {
            _CurrentSession.WriteCurrentDisAsm("add.ovf");
        }

        private void add_ovf_un()
        {
            _CurrentSession.WriteCurrentDisAsm("add.ovf.un");
        }

        private void sub()
        {
            _CurrentSession.WriteCurrentDisAsm("sub");
        }

        private void sub_ovf()
        {
            _CurrentSession.WriteCurrentDisAsm("sub.ovf");
        }

        private void sub_ovf_un()
        {
            _CurrentSession.WriteCurrentDisAsm("sub.ovf.un");
        }

        private void div()
        {
            _CurrentSession.WriteCurrentDisAsm("div");
        }

        private void div_un()
        {
            _CurrentSession.WriteCurrentDisAsm("div.un");
        }

        private void mul()
        {
            _CurrentSession.WriteCurrentDisAsm("mul");
        }

        private void mul_ovf()
        {
            _CurrentSession.WriteCurrentDisAsm("mul.ovf");
        }

        private void mul_ovf_un()
        {
            _CurrentSession.WriteCurrentDisAsm("mul.ovf.un");
        }

        private void neg()
        {
            _CurrentSession.WriteCurrentDisAsm("neg");
        }

        private void rem()
        {
            _CurrentSession.WriteCurrentDisAsm("rem");
        }

        private void rem_un()
        {
            _CurrentSession.WriteCurrentDisAsm("rem.un");
        }

        private void cpblk()
        {
            _CurrentSession.WriteCurrentDisAsm("cpblk");
        }

        private void initblk()
        {
            _CurrentSession.WriteCurrentDisAsm("initblk");
        }

        private void @break()
        {
            _CurrentSession.WriteCurrentDisAsm("break");
        }

        private void and()
        {
            _CurrentSession.WriteCurrentDisAsm("and");
        }

        private void arglist()
        {
            _CurrentSession.WriteCurrentDisAsm("arglist");
        }

        /// <summary>
        /// The compare opcodes from ceq to clt.un all sit behind the 0xFE prefix and take no
        /// operand.
        /// </summary>
        private void ceq()
        {
            _CurrentSession.WriteCurrentDisAsm("ceq");
        }

        private void cgt()
        {
            _CurrentSession.WriteCurrentDisAsm("cgt");
        }

        private void cgt_un()
        {
            _CurrentSession.WriteCurrentDisAsm("cgt.un");
        }

        private void clt()
        {
            _CurrentSession.WriteCurrentDisAsm("clt");
        }

        private void clt_un()
        {
            _CurrentSession.WriteCurrentDisAsm("clt.un");
        }

        private void ckfinite()
        {
            _CurrentSession.WriteCurrentDisAsm("ckfinite");
        }

        private void call()
        {
            SingleTokenOperand("call");
        }

        /// <summary>
        /// calli's token is printed through the same lookup as method tokens.
        /// </summary>
        private void calli()
        {
            SingleTokenOperand("calli");
        }

        private void callvirt()
        {
            SingleTokenOperand("callvirt");
        }

        private void brtrue()
        {
            Jump("brtrue");
        }

        private void brinst()
        {
            Jump("brinst");
        }

        private void brfalse()
        {
            Jump("brfalse");
        }

        private void brnull()
        {
            Jump("brnull");
        }

        private void brzero()
        {
            Jump("brzero");
        }

        private void beq()
        {
            Jump("beq");
        }

        private void bge()
        {
            Jump("bge");
        }

        private void bgt()
        {
            Jump("bgt");
        }

        private void ble()
        {
            Jump("ble");
        }

        private void blt()
        {
            Jump("blt");
        }

        private void br()
        {
            Jump("br");
        }

        private void bge_un()
        {
            Jump("bge.un");
        }

        private void bgt_un()
        {
            Jump("bgt.un");
        }

        private void ble_un()
        {
            Jump("ble.un");
        }

        private void blt_un()
        {
            Jump("blt.un");
        }

        private void bne_un()
        {
            Jump("bne.un");
        }

        private void brtrue_s()
        {
            ShortJump("brtrue.s");
        }

        private void brinst_s()
        {
            ShortJump("brinst.s");
        }

        private void brfalse_s()
        {
            ShortJump("brfalse.s");
        }

        private void brnull_s()
        {
            ShortJump("brnull.s");
        }

        private void brzero_s()
        {
            ShortJump("brzero.s");
        }

        private void bge_s()
        {
            ShortJump("bge.s");
        }

        private void bgt_s()
        {
            ShortJump("bgt.s");
        }

        private void ble_s()
        {
            ShortJump("ble.s");
        }

        private void blt_s()
        {
            ShortJump("blt.s");
        }

        private void bge_un_s()
        {
            ShortJump("bge.un.s");
        }

        private void bgt_un_s()
        {
            ShortJump("bgt.un.s");
        }

        private void ble_un_s()
        {
            ShortJump("ble.un.s");
        }

        private void blt_un_s()
        {
            ShortJump("blt.un.s");
        }

        private void bne_un_s()
        {
            ShortJump("bne.un.s");
        }

        private void beq_s()
        {
            ShortJump("beq.s");
        }

        private void br_s()
        {
            ShortJump("br.s");
        }

        /// <summary>
        /// Prefix opcodes such as volatile., tail. and readonly. each print as their own line at
        /// their own offset; the instruction they modify follows as a separate entry.
        /// </summary>
        private void @volatile()
        {
            _CurrentSession.WriteCurrentDisAsm("volatile.");
        }

        /// <summary>
        /// Reads a 1-byte alignment and prints it in two hex digits, so 0x02 prints "unaligned.
        /// 0x02".
        /// </summary>
        private void unaligned()
        {
            var alignment = _CurrentSession.Reader.ReadByte();
            _CurrentSession.WriteCurrentDisAsm("unaligned. 0x" + alignment.ToString("x2"));
        }

        private void tail()
        {
            _CurrentSession.WriteCurrentDisAsm("tail.");
        }

        private void readonly_()
        {
            _CurrentSession.WriteCurrentDisAsm("readonly.");
        }

        /// <summary>
        /// The operand byte is a mask of the checks skipped: 0x1 typecheck, 0x2 rangecheck and
        /// 0x4 nullcheck. Each set bit is named, e.g. 0x3 prints "typecheck, rangecheck", and a
        /// value with any other bit prints as its number.
        /// </summary>
        private void no()
        {
            byte arg = _CurrentSession.Reader.ReadByte();
            // The enum's ToString gives the flag names, and lower-casing produces the printed
            // form.
            string mask = ((CheckType)arg).ToString().ToLowerInvariant();
            _CurrentSession.WriteCurrentDisAsm("no. " + mask);
        }

        /// <summary>
        /// The token names the type that the following call is constrained to; like the other
        /// prefixes, it prints as its own line.
        /// </summary>
        private void constrained()
        {
            SingleTokenOperand("constrained.");
        }

        /// <summary>
        /// From here on, the type-token opcodes differ only in their mnemonic and all print through
        /// SingleTokenOperand.
        /// </summary>
        private void box()
        {
            SingleTokenOperand("box");
        }

        private void unbox()
        {
            SingleTokenOperand("unbox");
        }

        private void unbox_any()
        {
            SingleTokenOperand("unbox.any");
        }

        private void castclass()
        {
            SingleTokenOperand("castclass");
        }

        private void cpobj()
        {
            SingleTokenOperand("cpobj");
        }

        private void initobj()
        {
            SingleTokenOperand("initobj");
        }

        private void isinst()
        {
            SingleTokenOperand("isinst");
        }

        /// <summary>
        /// The token forms ldelem, ldelema and stelem carry an element type, while forms such as
        /// ldelem.i1 or stelem.ref encode the type in the opcode and read nothing more.
        /// </summary>
        private void ldelem()
        {
            SingleTokenOperand("ldelem");
        }

        private void ldelema()
        {
            SingleTokenOperand("ldelema");
        }

        private void ldelem_i1()
        {
            _CurrentSession.WriteCurrentDisAsm("ldelem.i1");
        }

        private void ldelem_i2()
        {
            _CurrentSession.WriteCurrentDisAsm("ldelem.i2");
        }

        private void ldelem_i4()
        {
            _CurrentSession.WriteCurrentDisAsm("ldelem.i4");
        }

        private void ldelem_i8()
        {
            _CurrentSession.WriteCurrentDisAsm("ldelem.i8");
        }

        private void ldelem_u1()
        {
            _CurrentSession.WriteCurrentDisAsm("ldelem.u1");
        }

        private void ldelem_u2()
        {
            _CurrentSession.WriteCurrentDisAsm("ldelem.u2");
        }

        private void ldelem_u4()
        {
            _CurrentSession.WriteCurrentDisAsm("ldelem.u4");
        }

        private void ldelem_u8()
        {
            _CurrentSession.WriteCurrentDisAsm("ldelem.u8");
        }

        private void ldelem_r4()
        {
            _CurrentSession.WriteCurrentDisAsm("ldelem.r4");
        }

        private void ldelem_r8()
        {
            _CurrentSession.WriteCurrentDisAsm("ldelem.r8");
        }

        private void ldelem_i()
        {
            _CurrentSession.WriteCurrentDisAsm("ldelem.i");
        }

        private void ldelem_ref()
        {
            _CurrentSession.WriteCurrentDisAsm("ldelem.ref");
        }

        private void stelem()
        {
            SingleTokenOperand("stelem");
        }

        private void stelem_i1()
        {
            _CurrentSession.WriteCurrentDisAsm("stelem.i1");
        }

        private void stelem_i2()
        {
            _CurrentSession.WriteCurrentDisAsm("stelem.i2");
        }

        private void stelem_i4()
        {
            _CurrentSession.WriteCurrentDisAsm("stelem.i4");
        }

        private void stelem_i8()
        {
            _CurrentSession.WriteCurrentDisAsm("stelem.i8");
        }

        private void stelem_r4()
        {
            _CurrentSession.WriteCurrentDisAsm("stelem.r4");
        }

        private void stelem_r8()
        {
            _CurrentSession.WriteCurrentDisAsm("stelem.r8");
        }

        private void stelem_i()
        {
            _CurrentSession.WriteCurrentDisAsm("stelem.i");
        }

        private void stelem_ref()
        {
            _CurrentSession.WriteCurrentDisAsm("stelem.ref");
        }

        private void stfld()
        {
            SingleTokenOperand("stfld");
        }

        private void stsfld()
        {
            SingleTokenOperand("stsfld");
        }

        private void ldfld()
        {
            SingleTokenOperand("ldfld");
        }

        private void ldsfld()
        {
            SingleTokenOperand("ldsfld");
        }

        private void ldflda()
        {
            SingleTokenOperand("ldflda");
        }

        private void ldsflda()
        {
            SingleTokenOperand("ldsflda");
        }

        private void ldlen()
        {
            _CurrentSession.WriteCurrentDisAsm("ldlen");
        }

        private void stobj()
        {
            SingleTokenOperand("stobj");
        }

        private void ldobj()
        {
            SingleTokenOperand("ldobj");
        }

        /// <summary>
        /// ldstr's operand is a user-string token, resolved by the same raw-token lookup as the
        /// others.
        /// </summary>
        private void ldstr()
        {
            SingleTokenOperand("ldstr");
        }

        private void ldtoken()
        {
            SingleTokenOperand("ldtoken");
        }

        private void mkrefany()
        {
            SingleTokenOperand("mkrefany");
        }

        private void newarr()
        {
            SingleTokenOperand("newarr");
        }

        private void newobj()
        {
            SingleTokenOperand("newobj");
        }

        /// <summary>
        /// Reached through the 0xFE prefix and has no operand, while refanyval below carries a type
        /// token.
        /// </summary>
        private void refanytype()
        {
            _CurrentSession.WriteCurrentDisAsm("refanytype");
        }

        private void refanyval()
        {
            SingleTokenOperand("refanyval");
        }

        private void @throw()
        {
            _CurrentSession.WriteCurrentDisAsm("throw");
        }

        private void rethrow()
        {
            _CurrentSession.WriteCurrentDisAsm("rethrow");
        }

        /// <summary>
        /// A two-byte opcode whose operand is a type token.
        /// </summary>
        private void sizeof_()
        {
            SingleTokenOperand("sizeof");
        }
        #endregion
    }
}
