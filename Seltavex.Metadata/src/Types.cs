/*
 * Defines typed handles and row records for the File, ExportedType, ManifestResource, NestedClass
 * and GenericParam metadata tables. Each token struct pairs a row number with the MDSkimmer it
 * came from, and asks that reader for the row object, the row count and the validation setting.
 * Tokens convert in two directions: to and from a raw IL token, where the table index sits in the
 * top byte, and into the coded-index tokens used by other tables. Equality compares both the
 * number and the reader, but ordering and arithmetic use only the number. The row classes are
 * plain settable records that the reader fills in and returns from GetRow.
 */
using System;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Collections.Generic;
using Seltavex.Metadata;

namespace Seltavex.Metadata {

    /// <summary>
    /// A readonly struct, so passing it with "in" needs no defensive copy. The constructor checks
    /// nothing, so a token may name a row that does not exist until Validate is called. In
    /// default(FileToken), Skimmer is null, and GetRow or Validate on it throws
    /// NullReferenceException.
    /// </summary>
    public readonly struct FileToken : IEquatable<FileToken> {

        public FileToken(MDSkimmer skimmer, uint value) {
            Skimmer = skimmer;
            Value = value;
        }

        public MDSkimmer Skimmer { get; }

        public uint Value { get; }

        /// <summary>
        /// The reader does all the lookup work. Two tokens with the same number but different
        /// readers resolve against different files.
        /// </summary>
        public FileRow GetRow() {
            return Skimmer.GetFile(this);
        }

        /// <summary>
        /// Builds a HasCustomAttribute coded index, with the row number in the upper bits and a
        /// 5-bit table tag in the low bits; File uses tag 16. Row 3 gives 3 &lt;&lt; 5 = 96, plus
        /// 16 = 112. A row number at or above 2^27 loses its top bits in the shift.
        /// </summary>
        public HasCustomAttributeToken ToHasCustomAttributeToken() {
            uint v = this.Value << 5;
            v += 16;
            return new HasCustomAttributeToken(this.Skimmer, v);
        }
        /// <summary>
        /// Builds an Implementation coded index, with a 2-bit tag below the row number; File is tag
        /// 0, so the result is just the shifted row. Row 3 gives 12. ExportedTypeToken uses tag 2
        /// in the same scheme.
        /// </summary>
        public ImplementationToken ToImplementationToken() {
            uint v = this.Value << 2;
            v += 0;
            return new ImplementationToken(this.Skimmer, v);
        }

        /// <summary>
        /// Places the table index in the top byte and the row number in the low 24 bits. The number
        /// must stay below 2^24, or it spills into the table byte.
        /// </summary>
        public uint ToRawILToken() {
            return this.Value | (uint)TableIndex.File << 24;
        }

        /// <summary>
        /// Only the top byte decides whether the token belongs to this table. Any low 24 bits are
        /// accepted, including 0, and the row is not checked against the row count.
        /// </summary>
        public static FileToken FromRawILToken(MDSkimmer skimmer, uint rawToken) {
            if ((rawToken & 0xff000000) != (uint)TableIndex.File << 24) {
                throw new InvalidOperationException("The token is not of the right type");
            }
            return new FileToken(skimmer, rawToken & 0x00ffffff);
        }

        /// <summary>
        /// XORs the reader's hash with the row number. Equal tokens therefore hash alike, matching
        /// FastEquals, which also compares both parts.
        /// </summary>
        public override int GetHashCode() {
            return Skimmer.GetHashCode() ^ unchecked((int)Value);
        }

        /// <summary>
        /// Kept only for the IEquatable contract and for collections; both overloads route to
        /// FastEquals. The object overload returns false for any other token type, even with the
        /// same number.
        /// </summary>
        [Obsolete("Use FastEquals")]
        public bool Equals(FileToken other) => this.FastEquals(other);
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other) {
            if (other is FileToken otherToken)
                return this.FastEquals(otherToken);
            return false;
        }

        public void Validate() {
            // Checks only when the reader asks for token validation. A value of row count + 1
            // throws; zero is never rejected here.
            if (Skimmer.ValidateTokens && Value > Skimmer.GetRowCount(TableIndex.File)) {
                throw new InvalidTokenException($"FileToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.File)}.");
            }
        }

        public override string ToString() => $"FileToken: {Value}";

        /// <summary>
        /// The "in" parameters pass the readonly struct by reference. Equality needs the same row
        /// number and a Skimmer that compares equal under ==.
        /// </summary>
        public bool FastEquals(in FileToken other) => FastEquals(this, other);
        public static bool FastEquals(in FileToken token1, in FileToken token2) => token1.Value == token2.Value && token1.Skimmer == token2.Skimmer;
        [Obsolete("Use FastEquals")]
        public static bool operator ==(FileToken token1, FileToken token2) => FastEquals(in token1, in token2);
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(FileToken token1, FileToken token2) => !FastEquals(in token1, in token2);
        /// <summary>
        /// The relational operators ignore Skimmer. Tokens from two different readers still order
        /// by row number alone, and RangeTo relies on that.
        /// </summary>
        public static bool operator <(FileToken token1, FileToken token2) => token1.Value < token2.Value;
        public static bool operator <=(FileToken token1, FileToken token2) => token1.Value <= token2.Value;
        public static bool operator >(FileToken token1, FileToken token2) => token1.Value > token2.Value;
        public static bool operator >=(FileToken token1, FileToken token2) => token1.Value >= token2.Value;

        /// <summary>
        /// Arithmetic keeps the original reader and checks no range. Whether subtracting past 0
        /// wraps or throws depends on the checked or unchecked context of the build, and the result
        /// is never validated.
        /// </summary>
        public static FileToken operator +(FileToken token, uint i) => new FileToken(token.Skimmer, token.Value + i);
        public static FileToken operator ++(FileToken token) => token + 1;
        public static FileToken operator -(FileToken token, uint i) => new FileToken(token.Skimmer, token.Value - i);
        public static FileToken operator --(FileToken token) => token - 1;

        /// <summary>
        /// Lazily yields every token from this one up to stopToken, inclusive. For rows 2 to 4 it
        /// yields 2, 3, 4. When the start is greater than the stop, the first comparison fails and
        /// nothing is yielded. Each yielded token carries this token's reader, not stopToken's.
        /// </summary>
        public IEnumerable<FileToken> RangeTo(FileToken stopToken) {
            for (var token = this; token <= stopToken; token++) {
                yield return token;
            }
        }

    }

    /// <summary>
    /// One ExportedType table row, filled in by the reader and reached through
    /// ExportedTypeToken.GetRow.
    /// </summary>
    public class ExportedTypeRow {

        public ExportedTypeToken RowToken { get; set; }

        public TypeAttributes Flags { get; set; }

        /// <summary>
        /// Held as a bare uint rather than a typed token, so nothing here ties it to a table or
        /// checks its range.
        /// </summary>
        public uint TypeDefId { get; set; }

        public StringToken TypeName { get; set; }

        public StringToken TypeNamespace { get; set; }

        /// <summary>
        /// A coded index whose low 2 bits select the target table. In this file, FileToken produces
        /// tag 0 and ExportedTypeToken produces tag 2.
        /// </summary>
        public ImplementationToken Implementation { get; set; }

    }

    /// <summary>
    /// Same shape and rules as FileToken, for the ExportedType table. It differs only in its raw
    /// table byte and in the tags it uses in the coded indexes.
    /// </summary>
    public readonly struct ExportedTypeToken : IEquatable<ExportedTypeToken> {

        public ExportedTypeToken(MDSkimmer skimmer, uint value) {
            Skimmer = skimmer;
            Value = value;
        }

        public MDSkimmer Skimmer { get; }

        public uint Value { get; }

        public ExportedTypeRow GetRow() {
            return Skimmer.GetExportedType(this);
        }

        /// <summary>
        /// ExportedType uses HasCustomAttribute tag 17. Row 3 gives 3 &lt;&lt; 5 = 96, plus 17 =
        /// 113.
        /// </summary>
        public HasCustomAttributeToken ToHasCustomAttributeToken() {
            uint v = this.Value << 5;
            v += 17;
            return new HasCustomAttributeToken(this.Skimmer, v);
        }
        /// <summary>
        /// Implementation tag 2 marks an exported type. Row 3 gives 3 &lt;&lt; 2 = 12, plus 2 = 14,
        /// and the low two bits, 10 in binary, tell it apart from a File index.
        /// </summary>
        public ImplementationToken ToImplementationToken() {
            uint v = this.Value << 2;
            v += 2;
            return new ImplementationToken(this.Skimmer, v);
        }

        public uint ToRawILToken() {
            return this.Value | (uint)TableIndex.ExportedType << 24;
        }

        /// <summary>
        /// A token whose top byte names another table throws InvalidOperationException rather than
        /// being reinterpreted as this table.
        /// </summary>
        public static ExportedTypeToken FromRawILToken(MDSkimmer skimmer, uint rawToken) {
            if ((rawToken & 0xff000000) != (uint)TableIndex.ExportedType << 24) {
                throw new InvalidOperationException("The token is not of the right type");
            }
            return new ExportedTypeToken(skimmer, rawToken & 0x00ffffff);
        }

        public override int GetHashCode() {
            return Skimmer.GetHashCode() ^ unchecked((int)Value);
        }

        [Obsolete("Use FastEquals")]
        public bool Equals(ExportedTypeToken other) => this.FastEquals(other);
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other) {
            if (other is ExportedTypeToken otherToken)
                return this.FastEquals(otherToken);
            return false;
        }

        public void Validate() {
            // Same bound as the other tokens: up to row count passes, and only when validation
            // is enabled.
            if (Skimmer.ValidateTokens && Value > Skimmer.GetRowCount(TableIndex.ExportedType)) {
                throw new InvalidTokenException($"ExportedTypeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.ExportedType)}.");
            }
        }

        public override string ToString() => $"ExportedTypeToken: {Value}";

        public bool FastEquals(in ExportedTypeToken other) => FastEquals(this, other);
        public static bool FastEquals(in ExportedTypeToken token1, in ExportedTypeToken token2) => token1.Value == token2.Value && token1.Skimmer == token2.Skimmer;
        [Obsolete("Use FastEquals")]
        public static bool operator ==(ExportedTypeToken token1, ExportedTypeToken token2) => FastEquals(in token1, in token2);
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(ExportedTypeToken token1, ExportedTypeToken token2) => !FastEquals(in token1, in token2);
        public static bool operator <(ExportedTypeToken token1, ExportedTypeToken token2) => token1.Value < token2.Value;
        public static bool operator <=(ExportedTypeToken token1, ExportedTypeToken token2) => token1.Value <= token2.Value;
        public static bool operator >(ExportedTypeToken token1, ExportedTypeToken token2) => token1.Value > token2.Value;
        public static bool operator >=(ExportedTypeToken token1, ExportedTypeToken token2) => token1.Value >= token2.Value;

        public static ExportedTypeToken operator +(ExportedTypeToken token, uint i) => new ExportedTypeToken(token.Skimmer, token.Value + i);
        public static ExportedTypeToken operator ++(ExportedTypeToken token) => token + 1;
        public static ExportedTypeToken operator -(ExportedTypeToken token, uint i) => new ExportedTypeToken(token.Skimmer, token.Value - i);
        public static ExportedTypeToken operator --(ExportedTypeToken token) => token - 1;

        public IEnumerable<ExportedTypeToken> RangeTo(ExportedTypeToken stopToken) {
            for (var token = this; token <= stopToken; token++) {
                yield return token;
            }
        }

    }

    /// <summary>
    /// One ManifestResource table row, returned by ManifestResourceToken.GetRow. Offset and
    /// Implementation are stored as read, without interpretation here.
    /// </summary>
    public class ManifestResourceRow {

        public ManifestResourceToken RowToken { get; set; }

        public uint Offset { get; set; }

        public ManifestResourceAttributes Flags { get; set; }

        public StringToken Name { get; set; }

        /// <summary>
        /// Uses the same 2-bit tagged Implementation encoding that FileToken and ExportedTypeToken
        /// produce.
        /// </summary>
        public ImplementationToken Implementation { get; set; }

    }

    /// <summary>
    /// Token for the ManifestResource table, with the same construction, equality and ordering
    /// rules as FileToken. It offers no Implementation conversion, only HasCustomAttribute.
    /// </summary>
    public readonly struct ManifestResourceToken : IEquatable<ManifestResourceToken> {

        public ManifestResourceToken(MDSkimmer skimmer, uint value) {
            Skimmer = skimmer;
            Value = value;
        }

        public MDSkimmer Skimmer { get; }

        public uint Value { get; }

        public ManifestResourceRow GetRow() {
            return Skimmer.GetManifestResource(this);
        }

        /// <summary>
        /// ManifestResource uses HasCustomAttribute tag 18. Row 2 gives 2 &lt;&lt; 5 = 64, plus 18
        /// = 82.
        /// </summary>
        public HasCustomAttributeToken ToHasCustomAttributeToken() {
            uint v = this.Value << 5;
            v += 18;
            return new HasCustomAttributeToken(this.Skimmer, v);
        }

        public uint ToRawILToken() {
            return this.Value | (uint)TableIndex.ManifestResource << 24;
        }

        /// <summary>
        /// The check compares the whole top byte, so the low 24 bits pass through unchanged as the
        /// row number.
        /// </summary>
        public static ManifestResourceToken FromRawILToken(MDSkimmer skimmer, uint rawToken) {
            if ((rawToken & 0xff000000) != (uint)TableIndex.ManifestResource << 24) {
                throw new InvalidOperationException("The token is not of the right type");
            }
            return new ManifestResourceToken(skimmer, rawToken & 0x00ffffff);
        }

        public override int GetHashCode() {
            return Skimmer.GetHashCode() ^ unchecked((int)Value);
        }

        [Obsolete("Use FastEquals")]
        public bool Equals(ManifestResourceToken other) => this.FastEquals(other);
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other) {
            if (other is ManifestResourceToken otherToken)
                return this.FastEquals(otherToken);
            return false;
        }

        public void Validate() {
            // Accepts up to row count, and only when the reader enables validation.
            if (Skimmer.ValidateTokens && Value > Skimmer.GetRowCount(TableIndex.ManifestResource)) {
                throw new InvalidTokenException($"ManifestResourceToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.ManifestResource)}.");
            }
        }

        public override string ToString() => $"ManifestResourceToken: {Value}";

        public bool FastEquals(in ManifestResourceToken other) => FastEquals(this, other);
        public static bool FastEquals(in ManifestResourceToken token1, in ManifestResourceToken token2) => token1.Value == token2.Value && token1.Skimmer == token2.Skimmer;
        [Obsolete("Use FastEquals")]
        public static bool operator ==(ManifestResourceToken token1, ManifestResourceToken token2) => FastEquals(in token1, in token2);
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(ManifestResourceToken token1, ManifestResourceToken token2) => !FastEquals(in token1, in token2);
        public static bool operator <(ManifestResourceToken token1, ManifestResourceToken token2) => token1.Value < token2.Value;
        public static bool operator <=(ManifestResourceToken token1, ManifestResourceToken token2) => token1.Value <= token2.Value;
        public static bool operator >(ManifestResourceToken token1, ManifestResourceToken token2) => token1.Value > token2.Value;
        public static bool operator >=(ManifestResourceToken token1, ManifestResourceToken token2) => token1.Value >= token2.Value;

        /// <summary>
        /// As with the other tokens, the result keeps this reader and is not range-checked until
        /// Validate runs.
        /// </summary>
        public static ManifestResourceToken operator +(ManifestResourceToken token, uint i) => new ManifestResourceToken(token.Skimmer, token.Value + i);
        public static ManifestResourceToken operator ++(ManifestResourceToken token) => token + 1;
        public static ManifestResourceToken operator -(ManifestResourceToken token, uint i) => new ManifestResourceToken(token.Skimmer, token.Value - i);
        public static ManifestResourceToken operator --(ManifestResourceToken token) => token - 1;

        public IEnumerable<ManifestResourceToken> RangeTo(ManifestResourceToken stopToken) {
            for (var token = this; token <= stopToken; token++) {
                yield return token;
            }
        }

    }

    /// <summary>
    /// One NestedClass table row, linking a nested type definition to its enclosing type
    /// definition. Both ends are TypeDefTokens from the same reader.
    /// </summary>
    public class NestedClassRow {

        public NestedClassToken RowToken { get; set; }

        public TypeDefToken NestedClass { get; set; }

        public TypeDefToken EnclosingClass { get; set; }

    }

    /// <summary>
    /// Token for the NestedClass table. Unlike the other tokens in this file, it has no coded-index
    /// conversions, only the raw IL token round trip and row lookup.
    /// </summary>
    public readonly struct NestedClassToken : IEquatable<NestedClassToken> {

        public NestedClassToken(MDSkimmer skimmer, uint value) {
            Skimmer = skimmer;
            Value = value;
        }

        public MDSkimmer Skimmer { get; }

        public uint Value { get; }

        public NestedClassRow GetRow() {
            return Skimmer.GetNestedClass(this);
        }

        public uint ToRawILToken() {
            return this.Value | (uint)TableIndex.NestedClass << 24;
        }

        /// <summary>
        /// The mask check rejects raw tokens for other tables. Within this table, any row number,
        /// including 0, is accepted.
        /// </summary>
        public static NestedClassToken FromRawILToken(MDSkimmer skimmer, uint rawToken) {
            if ((rawToken & 0xff000000) != (uint)TableIndex.NestedClass << 24) {
                throw new InvalidOperationException("The token is not of the right type");
            }
            return new NestedClassToken(skimmer, rawToken & 0x00ffffff);
        }

        /// <summary>
        /// Same hashing as the other tokens: the reader's hash XOR the row number. Equal tokens
        /// from one reader hash alike.
        /// </summary>
        public override int GetHashCode() {
            return Skimmer.GetHashCode() ^ unchecked((int)Value);
        }

        [Obsolete("Use FastEquals")]
        public bool Equals(NestedClassToken other) => this.FastEquals(other);
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other) {
            if (other is NestedClassToken otherToken)
                return this.FastEquals(otherToken);
            return false;
        }

        public void Validate() {
            // Accepts up to row count, and only when the reader enables validation.
            if (Skimmer.ValidateTokens && Value > Skimmer.GetRowCount(TableIndex.NestedClass)) {
                throw new InvalidTokenException($"NestedClassToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.NestedClass)}.");
            }
        }

        public override string ToString() => $"NestedClassToken: {Value}";

        public bool FastEquals(in NestedClassToken other) => FastEquals(this, other);
        public static bool FastEquals(in NestedClassToken token1, in NestedClassToken token2) => token1.Value == token2.Value && token1.Skimmer == token2.Skimmer;
        [Obsolete("Use FastEquals")]
        public static bool operator ==(NestedClassToken token1, NestedClassToken token2) => FastEquals(in token1, in token2);
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(NestedClassToken token1, NestedClassToken token2) => !FastEquals(in token1, in token2);
        public static bool operator <(NestedClassToken token1, NestedClassToken token2) => token1.Value < token2.Value;
        public static bool operator <=(NestedClassToken token1, NestedClassToken token2) => token1.Value <= token2.Value;
        public static bool operator >(NestedClassToken token1, NestedClassToken token2) => token1.Value > token2.Value;
        public static bool operator >=(NestedClassToken token1, NestedClassToken token2) => token1.Value >= token2.Value;

        public static NestedClassToken operator +(NestedClassToken token, uint i) => new NestedClassToken(token.Skimmer, token.Value + i);
        public static NestedClassToken operator ++(NestedClassToken token) => token + 1;
        public static NestedClassToken operator -(NestedClassToken token, uint i) => new NestedClassToken(token.Skimmer, token.Value - i);
        public static NestedClassToken operator --(NestedClassToken token) => token - 1;

        /// <summary>
        /// Inclusive walk by row number, using the reader-agnostic &lt;= operator. An empty
        /// sequence results when the start exceeds the stop.
        /// </summary>
        public IEnumerable<NestedClassToken> RangeTo(NestedClassToken stopToken) {
            for (var token = this; token <= stopToken; token++) {
                yield return token;
            }
        }

    }

    /// <summary>
    /// One GenericParam table row, with setters only. No token struct for this table is defined
    /// alongside it.
    /// </summary>
    public class GenericParamRow {

        public GenericParamToken RowToken { get; set; }

        /// <summary>
        /// A 16-bit field, so values above 65535 cannot be stored here.
        /// </summary>
        public ushort Number { get; set; }

        public GenericParamAttributes Flags { get; set; }

        /// <summary>
        /// A coded token that can refer to either a type definition or a method definition; the row
        /// record itself does not resolve which.
        /// </summary>
        public TypeOrMethodDefToken Owner { get; set; }

        public StringToken Name { get; set; }

    }

}
