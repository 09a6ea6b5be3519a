/*
 * Decodes a two-bit-tagged reference to a row in the TypeDef, TypeRef or TypeSpec table, keeping
 * the encoded value and its MDSkimmer. TagValue selects the table and Value the row. Each IsXToken
 * property guards the matching ToXToken, which builds a plain table token, and ToXRow, which asks
 * the skimmer for the row. Equality uses the raw value and the skimmer reference. Ordering groups
 * by tag first, so tokens for one table stay together.
 */
using System;

namespace Seltavex.Metadata
{
    public readonly struct TypeDefOrRefToken : IEquatable<TypeDefOrRefToken>
    {
        public TypeDefOrRefToken(MDSkimmer skimmer, uint value)
        {
            Skimmer = skimmer;
            RawValue = value;
        }

        public MDSkimmer Skimmer { get; }
        public uint RawValue { get; }

        /// <summary>
        /// Tag 3 fits in the two bits but names no table; ToString and Validate throw for it.
        /// </summary>
        public ushort TagValue => (ushort)(RawValue & 3);
        /// <summary>
        /// Drops the two tag bits, e.g. RawValue 22 (binary 10110) gives tag 2, a TypeSpec, and
        /// Value 5.
        /// </summary>
        public uint Value => RawValue >> 2;

        #region Equality/ordering
        public override int GetHashCode()
        {
            // Hashing the raw value keeps the tag in the hash, matching FastEquals, which also
            // compares RawValue.
            return Skimmer.GetHashCode() ^ ((int)RawValue);
        }

        [Obsolete("Use FastEquals")]
        public bool Equals(TypeDefOrRefToken other) => FastEquals(other);

        [Obsolete("Use FastEquals")]
        public override bool Equals(object other)
        {
            if (!(other is TypeDefOrRefToken otherToken))
                return false;
            return FastEquals(otherToken);
        }

        #endregion

        #region Validation/String encoding
        public void Validate()
        {
            if (!Skimmer.ValidateTokens)
                return;
            if (TagValue == 3)
                throw new InvalidTokenException($"TypeDefOrRefToken tag {TagValue} names no table.");
            // Each table is checked against its own row count, allowing up to count. Only the
            // branch matching the tag runs.
            if (this.IsTypeDefToken && Value > Skimmer.GetRowCount(TableIndex.TypeDef))
                throw new InvalidTokenException($"TypeDefOrRefToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.TypeDef)}.");
            if (this.IsTypeRefToken && Value > Skimmer.GetRowCount(TableIndex.TypeRef))
                throw new InvalidTokenException($"TypeDefOrRefToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.TypeRef)}.");
            if (this.IsTypeSpecToken && Value > Skimmer.GetRowCount(TableIndex.TypeSpec))
                throw new InvalidTokenException($"TypeDefOrRefToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.TypeSpec)}.");
        }

        public override string ToString()
        {
            // At most one tag test can be true; when none is, kind stays null and an exception is
            // thrown rather than printing a bad kind.
            string kind = null;
            if (IsTypeDefToken) kind = "TypeDef";
            if (IsTypeRefToken) kind = "TypeRef";
            if (IsTypeSpecToken) kind = "TypeSpec";
            if (kind == null)
                throw new InvalidOperationException($"Invalid table kind. Tag: {TagValue}");
            return $"TypeDefOrRefToken: {kind} - {Value}";
        }
        #endregion

        #region Equality and ordering operators
        public bool FastEquals(in TypeDefOrRefToken other)
        {
            return FastEquals(this, other);
        }

        public static bool FastEquals(in TypeDefOrRefToken token1, in TypeDefOrRefToken token2)
        {
            // RawValue includes the tag, so a TypeDef and a TypeRef with the same row number are
            // unequal.
            return (token1.RawValue == token2.RawValue) && object.ReferenceEquals(token1.Skimmer, token2.Skimmer);
        }

        [Obsolete("Use FastEquals")]
        public static bool operator ==(TypeDefOrRefToken token1, TypeDefOrRefToken token2) => FastEquals(token1, token2);

        [Obsolete("Use !FastEquals")]
        public static bool operator !=(TypeDefOrRefToken token1, TypeDefOrRefToken token2) => !FastEquals(token1, token2);

        /// <summary>
        /// TypeDef tokens sort before TypeRef tokens, which sort before TypeSpec tokens; within a
        /// tag, comparing RawValue orders by Value.
        /// </summary>
        public static bool operator >(TypeDefOrRefToken token1, TypeDefOrRefToken token2) => token1.TagValue > token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue > token2.RawValue);

        public static bool operator >=(TypeDefOrRefToken token1, TypeDefOrRefToken token2) => token1.TagValue > token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue >= token2.RawValue);

        public static bool operator <(TypeDefOrRefToken token1, TypeDefOrRefToken token2) => token1.TagValue < token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue < token2.RawValue);

        public static bool operator <=(TypeDefOrRefToken token1, TypeDefOrRefToken token2) => token1.TagValue < token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue <= token2.RawValue);
        #endregion

        #region TypeDefOrRef
        public bool IsTypeDefToken => TagValue == 0;
        /// <summary>
        /// Only the tag is checked; Value is passed on as is, without a check against the TypeDef
        /// row count.
        /// </summary>
        public TypeDefToken ToTypeDefToken()
        {
            if (!IsTypeDefToken)
                throw new InvalidOperationException("The token is not a TypeDefToken.");
            return new TypeDefToken(Skimmer, Value);
        }

        /// <summary>
        /// Repeats the tag check so the error names TypeDefToken before any lookup; the skimmer
        /// then resolves the row.
        /// </summary>
        public TypeDefRow ToTypeDefRow()
        {
            if (!IsTypeDefToken)
                throw new InvalidOperationException("The token is not a TypeDefToken.");
            return Skimmer.GetTypeDef(ToTypeDefToken());
        }

        public bool IsTypeRefToken => TagValue == 1;
        public TypeRefToken ToTypeRefToken()
        {
            if (!IsTypeRefToken)
                throw new InvalidOperationException("The token is not a TypeRefToken.");
            return new TypeRefToken(Skimmer, Value);
        }

        public TypeRefRow ToTypeRefRow()
        {
            if (!IsTypeRefToken)
                throw new InvalidOperationException("The token is not a TypeRefToken.");
            return Skimmer.GetTypeRef(ToTypeRefToken());
        }

        public bool IsTypeSpecToken => TagValue == 2;
        public TypeSpecToken ToTypeSpecToken()
        {
            if (!IsTypeSpecToken)
                throw new InvalidOperationException("The token is not a TypeSpecToken.");
            return new TypeSpecToken(Skimmer, Value);
        }

        public TypeSpecRow ToTypeSpecRow()
        {
            if (!IsTypeSpecToken)
                throw new InvalidOperationException("The token is not a TypeSpecToken.");
            return Skimmer.GetTypeSpec(ToTypeSpecToken());
        }
        #endregion
    }
}
