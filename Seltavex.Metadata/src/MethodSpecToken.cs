/*
 * Pairs a row index in the method-spec table with the MDSkimmer that owns it. GetRow asks the
 * skimmer for the MethodSpecRow, which holds the generic method as a MethodDefOrRef token and its
 * instantiation as a blob token. The index converts to a raw IL token with the table in the top
 * byte and back, and to a HasCustomAttributeToken under tag 21. Equality checks both the index and
 * the skimmer reference, while ordering and arithmetic use the index only.
 */
using System;
using System.Collections.Generic;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Holds references only: Method and Instantiation stay encoded as tokens and must be resolved
    /// through their own skimmer.
    /// </summary>
    public class MethodSpecRow
    {
        public MethodSpecToken RowToken { get; set; }
        public MethodDefOrRefToken Method { get; set; }
        public BlobToken Instantiation { get; set; }
    }

    public readonly struct MethodSpecToken : IEquatable<MethodSpecToken>
    {
        public MethodSpecToken(MDSkimmer skimmer, uint value)
        {
            Skimmer = skimmer;
            Value = value;
        }

        public MDSkimmer Skimmer { get; }
        public uint Value { get; }

        public MethodSpecRow GetRow() => Skimmer.GetMethodSpec(this);

        #region Cast extensions
        public HasCustomAttributeToken ToHasCustomAttributeToken()
        {
            // Shift then add the tag, e.g. Value 4 gives 128 + 21 = 149; the low five bits carry
            // the tag, so Value must be below 2^27.
            var val = Value << 5;
            val += 21;
            return new HasCustomAttributeToken(Skimmer, val);
        }
        #endregion

        #region Metadata/IL encoding
        /// <summary>
        /// The table index fills the top byte and Value the low 24 bits, which Value is expected
        /// not to exceed.
        /// </summary>
        public uint ToRawILToken() => Value | (uint)TableIndex.MethodSpec << 24;

        public static MethodSpecToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
        {
            // Masking to the top byte isolates the table kind, so any index within it passes this
            // check.
            if ((rawToken & 0xff000000) != (uint)TableIndex.MethodSpec << 24)
                throw new InvalidOperationException("The token is not of the right type");
            return new MethodSpecToken(skimmer, rawToken & 0xffffff);
        }
        #endregion

        #region Equality/ordering
        public override int GetHashCode()
        {
            // XOR with the skimmer's hash keeps equal tokens hashing alike, since FastEquals
            // demands the same skimmer reference.
            return Skimmer.GetHashCode() ^ ((int)Value);
        }

        [Obsolete("Use FastEquals")]
        public bool Equals(MethodSpecToken other) => FastEquals(other);

        [Obsolete("Use FastEquals")]
        public override bool Equals(object other)
        {
            if (!(other is MethodSpecToken otherToken))
                return false;
            return FastEquals(otherToken);
        }
        #endregion

        #region Validation/String encoding
        public void Validate()
        {
            if (!Skimmer.ValidateTokens)
                return;
            // A Value of row count + 1 throws. The whole check is skipped when ValidateTokens is
            // false.
            if (this.Value > Skimmer.GetRowCount(TableIndex.MethodSpec))
                throw new InvalidTokenException($"MethodSpecToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.MethodSpec)}.");
        }

        public override string ToString()
        {
            return $"MethodSpecToken: {Value}";
        }
        #endregion

        #region Operators

        public bool FastEquals(in MethodSpecToken other)
        {
            return FastEquals(this, other);
        }

        public static bool FastEquals(in MethodSpecToken token1, in MethodSpecToken token2)
        {
            // Both the index and the skimmer identity must match; the cheaper Value test runs
            // first.
            return (token1.Value == token2.Value) && object.ReferenceEquals(token1.Skimmer, token2.Skimmer);
        }

        [Obsolete("Use FastEquals")]
        public static bool operator ==(MethodSpecToken token1, MethodSpecToken token2) => FastEquals(token1, token2);

        [Obsolete("Use !FastEquals")]
        public static bool operator !=(MethodSpecToken token1, MethodSpecToken token2) => !FastEquals(token1, token2);

        /// <summary>
        /// Ordering looks only at Value, so it does not agree with FastEquals across skimmers.
        /// </summary>
        public static bool operator <(MethodSpecToken token1, MethodSpecToken token2) => token1.Value < token2.Value;

        public static bool operator <=(MethodSpecToken token1, MethodSpecToken token2) => token1.Value <= token2.Value;

        public static bool operator >(MethodSpecToken token1, MethodSpecToken token2) => token1.Value > token2.Value;

        public static bool operator >=(MethodSpecToken token1, MethodSpecToken token2) => token1.Value >= token2.Value;

        public static MethodSpecToken operator +(MethodSpecToken token, uint i) => new MethodSpecToken(token.Skimmer, token.Value + i);
        public static MethodSpecToken operator ++(MethodSpecToken token) => token + 1u;

        /// <summary>
        /// Subtraction is not bounds checked; under unchecked arithmetic, Value 0 minus 1 wraps to
        /// uint.MaxValue.
        /// </summary>
        public static MethodSpecToken operator -(MethodSpecToken token, uint i) => new MethodSpecToken(token.Skimmer, token.Value - i);
        public static MethodSpecToken operator --(MethodSpecToken token) => token - 1u;

        public IEnumerable<MethodSpecToken> RangeTo(MethodSpecToken stopToken)
        {
            // The sequence includes both ends and is produced lazily; stopToken below this gives
            // no items.
            for (var curToken = this; curToken <= stopToken; curToken++)
                yield return curToken;
        }
        #endregion
    }
}
