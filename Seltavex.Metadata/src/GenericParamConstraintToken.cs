/*
 * Pairs a row index in the generic-parameter-constraint table with the MDSkimmer that owns it, and
 * converts that index into the other forms the reader uses. GetRow passes the token to the
 * skimmer, which returns a GenericParamConstraintRow whose owner and constraint are themselves
 * tokens. The index can be packed with a five-bit tag into a HasCustomAttributeToken. It can also
 * be packed into a raw IL token whose top byte names the table, and unpacked back from that form.
 * Equality needs both the same index and the same skimmer instance, while ordering and the
 * arithmetic operators look at the index alone.
 */
using System;
using System.Collections.Generic;

namespace Seltavex.Metadata
{
    public class GenericParamConstraintRow
    {
        public GenericParamConstraintToken RowToken { get; set; }
        public GenericParamToken Owner { get; set; }
        public TypeDefOrRefToken Constraint { get; set; }
    }

    public readonly struct GenericParamConstraintToken : IEquatable<GenericParamConstraintToken>
    {
        public GenericParamConstraintToken(MDSkimmer skimmer, uint value)
        {
            Skimmer = skimmer;
            Value = value;
        }

        public MDSkimmer Skimmer { get; }
        public uint Value { get; }

        public GenericParamConstraintRow GetRow() => Skimmer.GetGenericParamConstraint(this);

        #region Cast extensions
        public HasCustomAttributeToken ToHasCustomAttributeToken()
        {
            // The index moves up five bits to free the low five bits for the tag, e.g. Value 3
            // gives 96, plus 20 is 116. Bits shifted past bit 31 are lost, so Value must stay
            // below 2^27 to round-trip.
            var val = Value << 5;
            val += 20;
            return new HasCustomAttributeToken(Skimmer, val);
        }
        #endregion

        #region Metadata/IL encoding
        /// <summary>
        /// Precondition: Value fits in 24 bits, since any higher bit would OR into the table byte.
        /// Shift binds tighter than |, so only the table index is moved to the top byte.
        /// </summary>
        public uint ToRawILToken() => Value | (uint)TableIndex.GenericParamConstraint << 24;

        public static GenericParamConstraintToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
        {
            // Only the top byte is checked; the low 24 bits become Value unchanged, so a raw token
            // with index 0 is accepted here.
            if ((rawToken & 0xff000000) != (uint)TableIndex.GenericParamConstraint << 24)
                throw new InvalidOperationException("The token is not of the right type");
            return new GenericParamConstraintToken(skimmer, rawToken & 0xffffff);
        }
        #endregion

        #region Equality/ordering
        public override int GetHashCode()
        {
            // Tokens that are FastEquals share a skimmer reference and a Value, so they always
            // hash alike.
            return Skimmer.GetHashCode() ^ ((int)Value);
        }

        [Obsolete("Use FastEquals")]
        public bool Equals(GenericParamConstraintToken other) => FastEquals(other);

        [Obsolete("Use FastEquals")]
        public override bool Equals(object other)
        {
            if (!(other is GenericParamConstraintToken otherToken))
                return false;
            return FastEquals(otherToken);
        }
        #endregion

        #region Validation/String encoding
        public void Validate()
        {
            if (!Skimmer.ValidateTokens)
                return;
            // The bound is row count, so one-past-the-end throws. Nothing is checked unless
            // the skimmer enables token validation.
            if (this.Value > Skimmer.GetRowCount(TableIndex.GenericParamConstraint))
                throw new InvalidTokenException($"GenericParamConstraintToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.GenericParamConstraint)}.");
        }

        public override string ToString()
        {
            return $"GenericParamConstraintToken: {Value}";
        }
        #endregion

        #region Operators

        public bool FastEquals(in GenericParamConstraintToken other)
        {
            return FastEquals(this, other);
        }

        public static bool FastEquals(in GenericParamConstraintToken token1, in GenericParamConstraintToken token2)
        {
            // Skimmer is compared by reference, so the same index from two skimmer instances is
            // unequal even when both read the same data.
            return (token1.Value == token2.Value) && object.ReferenceEquals(token1.Skimmer, token2.Skimmer);
        }

        [Obsolete("Use FastEquals")]
        public static bool operator ==(GenericParamConstraintToken token1, GenericParamConstraintToken token2) => FastEquals(token1, token2);

        [Obsolete("Use !FastEquals")]
        public static bool operator !=(GenericParamConstraintToken token1, GenericParamConstraintToken token2) => !FastEquals(token1, token2);

        /// <summary>
        /// Ordering ignores Skimmer, so two tokens from different skimmers can be neither &lt; nor
        /// &gt; each other and still not be FastEquals.
        /// </summary>
        public static bool operator <(GenericParamConstraintToken token1, GenericParamConstraintToken token2) => token1.Value < token2.Value;

        public static bool operator <=(GenericParamConstraintToken token1, GenericParamConstraintToken token2) => token1.Value <= token2.Value;

        public static bool operator >(GenericParamConstraintToken token1, GenericParamConstraintToken token2) => token1.Value > token2.Value;

        public static bool operator >=(GenericParamConstraintToken token1, GenericParamConstraintToken token2) => token1.Value >= token2.Value;

        /// <summary>
        /// The result keeps the skimmer and is not validated, e.g. Value 5 + 3 gives Value 8 even
        /// when the table has fewer rows.
        /// </summary>
        public static GenericParamConstraintToken operator +(GenericParamConstraintToken token, uint i) => new GenericParamConstraintToken(token.Skimmer, token.Value + i);
        public static GenericParamConstraintToken operator ++(GenericParamConstraintToken token) => token + 1u;

        public static GenericParamConstraintToken operator -(GenericParamConstraintToken token, uint i) => new GenericParamConstraintToken(token.Skimmer, token.Value - i);
        public static GenericParamConstraintToken operator --(GenericParamConstraintToken token) => token - 1u;

        public IEnumerable<GenericParamConstraintToken> RangeTo(GenericParamConstraintToken stopToken)
        {
            // Inclusive and lazy: it yields this through stopToken by Value, e.g. 2 to 4 gives 2,
            // 3, 4, and nothing at all when stopToken is below this.
            for (var curToken = this; curToken <= stopToken; curToken++)
                yield return curToken;
        }
        #endregion
    }
}
