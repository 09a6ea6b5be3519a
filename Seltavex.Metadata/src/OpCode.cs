/*
 * Maps a 16-bit IL opcode value to its mnemonic and to the kind of operand that follows it.
 * FromValue uses the high byte to pick a name table, 0x00 for one-byte opcodes and 0xFE for
 * two-byte ones, and the low byte to index into it. It then asks GetOperandType, which switches on
 * the full value, for the operand kind. Instruction.FromILStream joins the 0xFE prefix with the
 * next byte, calls FromValue, and throws when it gets null. Each call builds a new struct; only
 * the two name arrays are shared.
 */
namespace Seltavex.Metadata
{
    /// <summary>
    /// An IL opcode: its value, its mnemonic and the kind of operand that follows it. Two-byte
    /// opcodes keep the 0xFE prefix in the high byte of <see cref="Value"/>.
    /// </summary>
    public readonly struct OpCode
    {
        /// <summary>
        /// Refers to the entry in the name table. ToString and FastToString both return this
        /// reference.
        /// </summary>
        private readonly string _Name;

        /// <summary>
        /// Because the constructor is private, FromValue is the only source of non-default opcodes.
        /// A default(OpCode) has Value 0 and OperandType None but a null name.
        /// </summary>
        private OpCode(ushort value, string name, OperandType operandType)
        {
            Value = value;
            _Name = name;
            OperandType = operandType;
        }

        /// <summary>
        /// 0x00-0xE0 for one-byte opcodes, 0xFE00-0xFE1E for two-byte ones.
        /// </summary>
        public ushort Value { get; }

        /// <summary>
        /// Decides how many operand bytes Instruction.FromILStream reads after the opcode. Field,
        /// Method, Sig, String, Type and Tok fall to its default branch, which reads a 4-byte uint
        /// token.
        /// </summary>
        public OperandType OperandType { get; }

        /// <summary>
        /// The mnemonic, e.g. "ldc.i4.s", returned as stored without building a new string.
        /// </summary>
        public string FastToString() => _Name;

        /// <summary>
        /// Returns the same reference as FastToString.
        /// </summary>
        public override string ToString() => _Name;

        // Mnemonics by opcode value (ECMA-335 III), null where no opcode is defined.
        private static readonly string[] _OneByteNames =
        {
            "nop", "break", "ldarg.0", "ldarg.1", "ldarg.2", "ldarg.3", "ldloc.0", "ldloc.1",
            "ldloc.2", "ldloc.3", "stloc.0", "stloc.1", "stloc.2", "stloc.3", "ldarg.s", "ldarga.s",
            "starg.s", "ldloc.s", "ldloca.s", "stloc.s", "ldnull", "ldc.i4.m1", "ldc.i4.0", "ldc.i4.1",
            "ldc.i4.2", "ldc.i4.3", "ldc.i4.4", "ldc.i4.5", "ldc.i4.6", "ldc.i4.7", "ldc.i4.8", "ldc.i4.s",
            "ldc.i4", "ldc.i8", "ldc.r4", "ldc.r8", null, "dup", "pop", "jmp",
            "call", "calli", "ret", "br.s", "brfalse.s", "brtrue.s", "beq.s", "bge.s",
            "bgt.s", "ble.s", "blt.s", "bne.un.s", "bge.un.s", "bgt.un.s", "ble.un.s", "blt.un.s",
            "br", "brfalse", "brtrue", "beq", "bge", "bgt", "ble", "blt",
            "bne.un", "bge.un", "bgt.un", "ble.un", "blt.un", "switch", "ldind.i1", "ldind.u1",
            "ldind.i2", "ldind.u2", "ldind.i4", "ldind.u4", "ldind.i8", "ldind.i", "ldind.r4", "ldind.r8",
            "ldind.ref", "stind.ref", "stind.i1", "stind.i2", "stind.i4", "stind.i8", "stind.r4", "stind.r8",
            "add", "sub", "mul", "div", "div.un", "rem", "rem.un", "and",
            "or", "xor", "shl", "shr", "shr.un", "neg", "not", "conv.i1",
            "conv.i2", "conv.i4", "conv.i8", "conv.r4", "conv.r8", "conv.u4", "conv.u8", "callvirt",
            "cpobj", "ldobj", "ldstr", "newobj", "castclass", "isinst", "conv.r.un", null,
            null, "unbox", "throw", "ldfld", "ldflda", "stfld", "ldsfld", "ldsflda",
            "stsfld", "stobj", "conv.ovf.i1.un", "conv.ovf.i2.un", "conv.ovf.i4.un", "conv.ovf.i8.un", "conv.ovf.u1.un", "conv.ovf.u2.un",
            "conv.ovf.u4.un", "conv.ovf.u8.un", "conv.ovf.i.un", "conv.ovf.u.un", "box", "newarr", "ldlen", "ldelema",
            "ldelem.i1", "ldelem.u1", "ldelem.i2", "ldelem.u2", "ldelem.i4", "ldelem.u4", "ldelem.i8", "ldelem.i",
            "ldelem.r4", "ldelem.r8", "ldelem.ref", "stelem.i", "stelem.i1", "stelem.i2", "stelem.i4", "stelem.i8",
            "stelem.r4", "stelem.r8", "stelem.ref", "ldelem", "stelem", "unbox.any", null, null,
            null, null, null, null, null, null, null, null,
            null, null, null, "conv.ovf.i1", "conv.ovf.u1", "conv.ovf.i2", "conv.ovf.u2", "conv.ovf.i4",
            "conv.ovf.u4", "conv.ovf.i8", "conv.ovf.u8", null, null, null, null, null,
            null, null, "refanyval", "ckfinite", null, null, "mkrefany", null,
            null, null, null, null, null, null, null, null,
            "ldtoken", "conv.u2", "conv.u1", "conv.i", "conv.ovf.i", "conv.ovf.u", "add.ovf", "add.ovf.un",
            "mul.ovf", "mul.ovf.un", "sub.ovf", "sub.ovf.un", "endfinally", "leave", "leave.s", "stind.i",
            "conv.u"
        };

        /// <summary>
        /// Indexed by the byte after the 0xFE prefix. Its 31 entries cover 0xFE00 to 0xFE1E, with
        /// null at 0x08, 0x10 and 0x1B.
        /// </summary>
        private static readonly string[] _TwoByteNames =
        {
            "arglist", "ceq", "cgt", "cgt.un", "clt", "clt.un", "ldftn", "ldvirtftn",
            null, "ldarg", "ldarga", "starg", "ldloc", "ldloca", "stloc", "localloc",
            null, "endfilter", "unaligned.", "volatile.", "tail.", "initobj", "constrained.", "cpblk",
            "initblk", "no.", "rethrow", null, "sizeof", "refanytype", "readonly."
        };

        /// <summary>
        /// Gets the opcode for a value, or null when no opcode has that value.
        /// </summary>
        internal static OpCode? FromValue(ushort value)
        {
            // A high byte other than 0x00 or 0xFE yields no table and therefore null. For example,
            // 0xFE0C selects the two-byte table at index 0x0C, "ldloc", and 0x1F selects the
            // one-byte table at index 31, "ldc.i4.s".
            var names = (value >> 8) == 0xFE ? _TwoByteNames : (value >> 8) == 0 ? _OneByteNames : null;
            var index = value & 0xFF;
            // The one-byte table has 225 entries, ending at 0xE0 "conv.u". Values 0xE1 to 0xFF
            // therefore fail the length check, and gaps such as 0x24 fail the null check.
            if (names == null || index >= names.Length || names[index] == null)
            {
                return null;
            }
            // The operand kind comes from the full value, not from the index. That is why 0x0E
            // (ldarg.s) and 0xFE0E (stloc) get different kinds.
            return new OpCode(value, names[index], GetOperandType(value));
        }

        /// <summary>
        /// Checks the explicit cases first and then the two branch ranges. Any value left over
        /// falls back to None.
        /// </summary>
        private static OperandType GetOperandType(ushort value)
        {
            switch (value)
            {
                case 0x0E: case 0x0F: case 0x10: case 0x11: case 0x12: case 0x13:
                    return OperandType.ShortVarIndex;
                case 0xFE09: case 0xFE0A: case 0xFE0B: case 0xFE0C: case 0xFE0D: case 0xFE0E:
                    return OperandType.VarIndex;
                // ldc.i4.s and unaligned. share this kind. FromILStream tells them apart by
                // testing for 0xFE12 and reads an Alignment for it instead of an sbyte.
                case 0x1F: case 0xFE12:
                    return OperandType.I1;
                case 0x20:
                    return OperandType.I4;
                case 0x21:
                    return OperandType.I8;
                case 0x22:
                    return OperandType.R4;
                case 0x23:
                    return OperandType.R8;
                case 0x27: case 0x28: case 0x6F: case 0x73: case 0xFE06: case 0xFE07:
                    return OperandType.Method;
                case 0x29:
                    return OperandType.Sig;
                case 0x45:
                    return OperandType.Switch;
                case 0x72:
                    return OperandType.String;
                case 0x7B: case 0x7C: case 0x7D: case 0x7E: case 0x7F: case 0x80:
                    return OperandType.Field;
                case 0x70: case 0x71: case 0x74: case 0x75: case 0x79: case 0x81: case 0x8C: case 0x8D:
                case 0x8F: case 0xA3: case 0xA4: case 0xA5: case 0xC2: case 0xC6: case 0xFE15: case 0xFE16:
                case 0xFE1C:
                    return OperandType.Type;
                case 0xD0:
                    return OperandType.Tok;
                // leave and leave.s lie outside the contiguous branch ranges below, so they are
                // listed here.
                case 0xDD:
                    return OperandType.BranchTarget;
                case 0xDE:
                    return OperandType.ShortBranchTarget;
                case 0xFE19:
                    return OperandType.CheckType;
            }
            // br.s through blt.un.s, then br through blt.un.
            if (value >= 0x2B && value <= 0x37)
            {
                return OperandType.ShortBranchTarget;
            }
            // For example, 0x2B (br.s) reads a 1-byte offset, while 0x38 (br) reads a 4-byte one.
            if (value >= 0x38 && value <= 0x44)
            {
                return OperandType.BranchTarget;
            }
            // Prefixes such as tail. and volatile., and simple opcodes such as add, reach here.
            // Their instructions carry no operand bytes.
            return OperandType.None;
        }
    }
}
