/*
 * Wraps a row index into the generic-parameter table together with its MDSkimmer, resolving it to
 * a GenericParamRow through the skimmer. It converts the index to and from a raw IL token with the
 * table in the top byte, and into a HasCustomAttributeToken with a five-bit tag. Equality needs
 * the same index and the same skimmer reference, while ordering, stepping and RangeTo use the
 * index alone.
 */
using System;
using System.Collections.Generic;

namespace Seltavex.Metadata
{
    public readonly struct GenericParamToken : IEquatable<GenericParamToken>
    {
        public GenericParamToken(MDSkimmer skimmer, uint value)
        {
            Skimmer = skimmer;
            Value = value;
        }

        public MDSkimmer Skimmer { get; }
        public uint Value { get; }

        public GenericParamRow GetRow() => Skimmer.GetGenericParam(this);

        #region Cast extensions
        public HasCustomAttributeToken ToHasCustomAttributeToken()
        {
            // Same packing as the other HasCustomAttribute casts but with tag 19, e.g. Value 2
            // gives 64 + 19 = 83; Value must stay below 2^27 or high bits are lost.
            var val = Value << 5;
            val += 19;
            return new HasCustomAttributeToken(Skimmer, val);
        }
        #endregion

        #region Metadata/IL encoding
        /// <summary>
        /// Value is expected to fit in 24 bits; anything larger would spill into the table byte and
        /// change the token's type.
        /// </summary>
        public uint ToRawILToken() => Value | (uint)TableIndex.GenericParam << 24;

        public static GenericParamToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
        {
            // A token for another table fails here, before its low 24 bits are ever read as an
            // index.
            if ((rawToken & 0xff000000) != (uint)TableIndex.GenericParam << 24)
                throw new InvalidOperationException("The token is not of the right type");
            return new GenericParamToken(skimmer, rawToken & 0xffffff);
        }
        #endregion

        #region Equality/ordering
        public override int GetHashCode()
        {
            // Consistent with FastEquals: tokens that are FastEquals always share the skimmer
            // reference and Value, so their hashes match.
            return Skimmer.GetHashCode() ^ ((int)Value);
        }

        [Obsolete("Use FastEquals")]
        public bool Equals(GenericParamToken other) => FastEquals(other);

        [Obsolete("Use FastEquals")]
        public override bool Equals(object other)
        {
            if (!(other is GenericParamToken otherToken))
                return false;
            return FastEquals(otherToken);
        }
        #endregion

        #region Validation/String encoding
        /// <summary>
        /// Allows a Value up to row count, the last row. The check does nothing when the skimmer
        /// has validation turned off.
        /// </summary>
        public void Validate()
        {
            if (!Skimmer.ValidateTokens)
                return;
            if (this.Value > Skimmer.GetRowCount(TableIndex.GenericParam))
                throw new InvalidTokenException($"GenericParamToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.GenericParam)}.");
        }

        public override string ToString()
        {
            return $"GenericParamToken: {Value}";
        }
        #endregion

        #region Operators

        public bool FastEquals(in GenericParamToken other)
        {
            return FastEquals(this, other);
        }

        public static bool FastEquals(in GenericParamToken token1, in GenericParamToken token2)
        {
            // Comparing Skimmer by reference means tokens read through separate skimmer instances
            // never count as equal.
            return (token1.Value == token2.Value) && object.ReferenceEquals(token1.Skimmer, token2.Skimmer);
        }

        [Obsolete("Use FastEquals")]
        public static bool operator ==(GenericParamToken token1, GenericParamToken token2) => FastEquals(token1, token2);

        [Obsolete("Use !FastEquals")]
        public static bool operator !=(GenericParamToken token1, GenericParamToken token2) => !FastEquals(token1, token2);

        /// <summary>
        /// These compare Value only, so they can order tokens from different skimmers that
        /// FastEquals treats as unrelated.
        /// </summary>
        public static bool operator <(GenericParamToken token1, GenericParamToken token2) => token1.Value < token2.Value;

        public static bool operator <=(GenericParamToken token1, GenericParamToken token2) => token1.Value <= token2.Value;

        public static bool operator >(GenericParamToken token1, GenericParamToken token2) => token1.Value > token2.Value;

        public static bool operator >=(GenericParamToken token1, GenericParamToken token2) => token1.Value >= token2.Value;

        /// <summary>
        /// No bounds check happens here; call Validate on the result if the new index must be a
        /// real row.
        /// </summary>
        public static GenericParamToken operator +(GenericParamToken token, uint i) => new GenericParamToken(token.Skimmer, token.Value + i);
        public static GenericParamToken operator ++(GenericParamToken token) => token + 1u;

        public static GenericParamToken operator -(GenericParamToken token, uint i) => new GenericParamToken(token.Skimmer, token.Value - i);
        public static GenericParamToken operator --(GenericParamToken token) => token - 1u;

        public IEnumerable<GenericParamToken> RangeTo(GenericParamToken stopToken)
        {
            // Yields every index from this to stopToken inclusive, lazily on enumeration; an empty
            // sequence results when stopToken.Value is smaller.
            for (var curToken = this; curToken <= stopToken; curToken++)
                yield return curToken;
        }
        #endregion
    }
}
