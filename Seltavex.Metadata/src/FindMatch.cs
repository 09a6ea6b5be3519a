/*
 * Records where a search hit was found: a metadata table cell, an IL instruction inside a method,
 * the entry point, or one of several signature, type spec or method spec sites identified by a
 * token value. Each private constructor sets only the fields its kind uses, and the internal
 * factories pick both the constructor and the kind. Fields a kind doesn't use keep their defaults
 * of zero or null. Equality and hashing cover every field, including the private token value, so
 * two matches are equal only when kind, location and token all agree.
 */
using System;

namespace Seltavex.Metadata
{
    public class FindMatch : IEquatable<FindMatch>
    {
        private FindMatch() { Kind = FindMatchKind.EntryPoint; }
        private FindMatch(TableIndex table, uint rowId, string column) { Kind = FindMatchKind.MetadataTable; Table = table; RowId = rowId; Column = column; }
        private FindMatch(MethodDefToken method, string instruction) { Kind = FindMatchKind.IL; _TokenValue = method.Value; Instruction = instruction; }
        private FindMatch(FieldToken field) { Kind = FindMatchKind.FieldDefSig; _TokenValue = field.Value; }
        private FindMatch(PropertyToken property) { Kind = FindMatchKind.PropertySig; _TokenValue = property.Value; }
        private FindMatch(TypeSpecToken typeSpec) { Kind = FindMatchKind.TypeSpec; _TokenValue = typeSpec.Value; }
        private FindMatch(MethodSpecToken methodSpec) { Kind = FindMatchKind.MethodSpec; _TokenValue = methodSpec.Value; }
        /// <summary>
        /// Serves both method and field reference signatures. The kind argument tells them apart
        /// because the token value alone does not.
        /// </summary>
        private FindMatch(FindMatchKind kind, MemberRefToken memberRef) { Kind = kind; _TokenValue = memberRef.Value; }
        private FindMatch(FindMatchKind kind, MethodDefToken method) { Kind = kind; _TokenValue = method.Value; }
        /// <summary>
        /// Serves the local variable, calli and standalone field signature kinds, which all point
        /// at a standalone signature row.
        /// </summary>
        private FindMatch(FindMatchKind kind, StandAloneSigToken sigToken) { Kind = kind; _TokenValue = sigToken.Value; }


        public FindMatchKind Kind { get; }
        public TableIndex Table { get; }
        public uint RowId { get; }
        public string Column { get; }
        public string Instruction { get; }

        internal static FindMatch FromTable(TableIndex table, uint rowId, string column) => new FindMatch(table, rowId, column);
        internal static FindMatch FromIL(MethodDefToken method, string instruction) => new FindMatch(method, instruction);
		internal static FindMatch FromEntryPoint() => new FindMatch();
        internal static FindMatch FromMethodRefSig(MemberRefToken method) => new FindMatch(FindMatchKind.MethodRefSig, method);
		internal static FindMatch FromMethodDefSig(MethodDefToken method) => new FindMatch(FindMatchKind.MethodDefSig, method);
		internal static FindMatch FromFieldRefSig(MemberRefToken field) => new FindMatch(FindMatchKind.FieldRefSig, field);
		internal static FindMatch FromFieldDefSig(FieldToken field) => new FindMatch(field);
		internal static FindMatch FromPropertySig(PropertyToken property) => new FindMatch(property);
		internal static FindMatch FromLocalVarSig(StandAloneSigToken sigToken) => new FindMatch(FindMatchKind.LocalVarSig, sigToken);
		internal static FindMatch FromCalliSig(StandAloneSigToken sigToken) => new FindMatch(FindMatchKind.CalliSig, sigToken);
		internal static FindMatch FromStandaloneFieldSig(StandAloneSigToken sigToken) => new FindMatch(FindMatchKind.StandalongFieldSig, sigToken);
		internal static FindMatch FromTypeSpec(TypeSpecToken typeSpec) => new FindMatch(typeSpec);
		internal static FindMatch FromMethodSpec(MethodSpecToken methodSpec) => new FindMatch(methodSpec);

		/// <summary>
		/// Combines every field with the multiply-by-31 scheme. The unchecked block lets the
		/// products wrap instead of throwing in a checked build. Null strings count as zero, which
		/// matches Equals treating two nulls as equal.
		/// </summary>
		public override int GetHashCode() {
			unchecked {
				int hash = 17;
				hash = hash * 31 + Kind.GetHashCode();
				hash = hash * 31 + Table.GetHashCode();
				hash = hash * 31 + RowId.GetHashCode();
				hash = hash * 31 + (Column?.GetHashCode() ?? 0);
				hash = hash * 31 + _TokenValue.GetHashCode();
				hash = hash * 31 + (Instruction?.GetHashCode() ?? 0);
				return hash;
			}
		}

		public bool Equals(FindMatch other) {
			if (other is null) { return false; }
			return Kind == other.Kind &&
				   Table == other.Table &&
				   RowId == other.RowId &&
				   Column == other.Column &&
				   _TokenValue == other._TokenValue &&
				   Instruction == other.Instruction;
		}

		public override bool Equals(object obj) { if (obj is FindMatch fm) { return Equals(fm); } return false; }

		/// <summary>
		/// Raw value of the token that produced the match. It stays zero for table and entry point
		/// matches. It has no public getter, yet it still takes part in Equals and GetHashCode.
		/// </summary>
		private uint _TokenValue;
	}
}
