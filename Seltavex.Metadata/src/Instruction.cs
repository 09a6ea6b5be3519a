using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Seltavex.Metadata
{
    /// <summary>
    /// One decoded IL instruction: where it starts, its opcode and its operand.
    /// </summary>
    public class Instruction
    {
        private Instruction(uint offset, OpCode opCode, object operand)
        {
            Offset = offset;
            OpCode = opCode;
            Operand = operand;
        }

        /// <summary>
        /// The offset of the first opcode byte from the start of the code.
        /// </summary>
        public uint Offset { get; }

        public OpCode OpCode { get; }

        public OperandType OperandType => OpCode.OperandType;

        /// <summary>
        /// The operand as read: null for none, a uint for a token, sbyte/int/long/float/double for
        /// immediates, byte or ushort for a variable index, <see cref="Alignment"/> for unaligned.
        /// and <see cref="CheckType"/> for no. A branch gives its target code offset as an int
        /// and a switch an int[] of target code offsets, each already made absolute.
        /// </summary>
        public object Operand { get; }

        /// <summary>
        /// Gets the raw metadata token of a token operand.
        /// </summary>
        /// <exception cref="InvalidOperationException">The operand is not a token.</exception>
        public uint GetRawILToken()
        {
            if (!(Operand is uint token))
            {
                throw new InvalidOperationException($"{OpCode} has no token operand.");
            }
            return token;
        }

        public override string ToString() => Operand == null ? $"{Offset:x4}: {OpCode}" : $"{Offset:x4}: {OpCode} {Operand}";

        /// <summary>
        /// Decodes the instructions from the stream's position to its end, lazily, with offsets
        /// counted from that position. An undefined opcode throws.
        /// </summary>
        public static IEnumerable<Instruction> FromILStream(Stream stream)
        {
            var start = stream.Position;
            var reader = new BinaryReader(stream, Encoding.UTF8, true);
            while (stream.Position < stream.Length)
            {
                var offset = (uint)(stream.Position - start);
                ushort value = reader.ReadByte();
                // 0xFE is the prefix of the two-byte opcodes.
                if (value == 0xFE)
                {
                    value = (ushort)(0xFE00 | reader.ReadByte());
                }
                var opCode = OpCode.FromValue(value) ?? throw new NotSupportedException($"Unable to decode opcode 0x{value:x2}.");
                object operand;
                switch (opCode.OperandType)
                {
                    case OperandType.None:
                        operand = null;
                        break;
                    case OperandType.ShortVarIndex:
                        operand = reader.ReadByte();
                        break;
                    case OperandType.VarIndex:
                        operand = reader.ReadUInt16();
                        break;
                    case OperandType.I1:
                        operand = value == 0xFE12 ? (Alignment)reader.ReadByte() : reader.ReadSByte();
                        break;
                    case OperandType.CheckType:
                        operand = (CheckType)reader.ReadByte();
                        break;
                    case OperandType.I4:
                        operand = reader.ReadInt32();
                        break;
                    case OperandType.I8:
                        operand = reader.ReadInt64();
                        break;
                    case OperandType.R4:
                        operand = reader.ReadSingle();
                        break;
                    case OperandType.R8:
                        operand = reader.ReadDouble();
                        break;
                    // Branch offsets count from the end of the instruction, so they are read
                    // before the position they are added to.
                    case OperandType.ShortBranchTarget:
                        {
                            int relative = reader.ReadSByte();
                            operand = (int)(stream.Position - start) + relative;
                            break;
                        }
                    case OperandType.BranchTarget:
                        {
                            var relative = reader.ReadInt32();
                            operand = (int)(stream.Position - start) + relative;
                            break;
                        }
                    case OperandType.Switch:
                        {
                            var count = reader.ReadUInt32();
                            // Each target takes 4 bytes, so a larger count cannot fit in the
                            // stream and is rejected before allocating.
                            if (count > (stream.Length - stream.Position) / sizeof(int))
                            {
                                throw new InvalidOperationException($"Switch target count {count} exceeds the remaining code.");
                            }
                            var targets = new int[count];
                            for (var i = 0; i < count; i++)
                            {
                                targets[i] = reader.ReadInt32();
                            }
                            // All targets count from the end of the whole table.
                            var end = (int)(stream.Position - start);
                            for (var i = 0; i < count; i++)
                            {
                                targets[i] += end;
                            }
                            operand = targets;
                            break;
                        }
                    default:
                        operand = reader.ReadUInt32();
                        break;
                }
                yield return new Instruction(offset, opCode, operand);
            }
        }
    }
}
