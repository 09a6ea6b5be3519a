using System;
using System.Collections.Generic;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Represents a token in the Constant table.
    /// </summary>
    public readonly struct ConstantToken : IEquatable<ConstantToken>
    {
        /// <summary>
        /// Creates a ConstantToken
        /// </summary>
        /// <param name="skimmer">The skimmer this ConstantToken points to</param>
        /// <param name="value">The token value</param>
        public ConstantToken(MDSkimmer skimmer, uint value)
        {
            // The constructor checks nothing, so a zero Value, a Value past the row count, or a
            // null skimmer are all accepted. Range checking is left to Validate. The arithmetic
            // operators and RangeTo also build tokens through here without checks.
            Skimmer = skimmer;
            // Value is the bare row number. ToRawILToken puts the Constant table index in the top
            // byte. This type offers no conversion to a coded-index token.
            Value = value;
        }

        /// <summary>
        ///  The skimmer this token points to
        /// </summary>
        public MDSkimmer Skimmer { get; }

        /// <summary>
        /// The value of this token
        /// </summary>
        public uint Value { get; }

        /// <summary>
        /// Returns the row for this token
        /// </summary>
        public ConstantRow GetRow()
            => Skimmer.GetConstant(in this);

        // Not converting
        /// <summary>
        /// Converts this token to the raw value used in IL
        /// </summary>
        /// <returns></returns>
        public uint ToRawILToken() => Value | (uint)TableIndex.Constant << 24;

        /// <summary>
        /// Converts a raw IL token to a strongly typed ConstantToken
        /// </summary>
        /// <param name="skimmer">The skimmer that this token came from</param>
        /// <param name="rawToken">The raw IL token</param>
        /// <returns>The strongly typed ConstantToken</returns>
        public static ConstantToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
        {
            // The top byte of a raw IL token names the table, and any table other than Constant
            // throws InvalidOperationException, not InvalidTokenException.
            if ((rawToken & 0xff000000) != (uint)TableIndex.Constant << 24)
                throw new InvalidOperationException($"The token is not of the right type");

            // Only the low 24 bits are kept, so low bits of 0x000007 give Value 7. The row number
            // is not checked against the row count here.
            return new ConstantToken(skimmer, rawToken & 0xffffff);
        }

        /// <inheritdoc />
        public override int GetHashCode()
                    => Skimmer.GetHashCode() ^ (int)Value;

        /// <inheritdoc />
        [Obsolete("Use FastEquals")]
        public bool Equals(ConstantToken other)
            => this.FastEquals(in other);

        /// <inheritdoc />
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other)
            => other is ConstantToken o ? this.FastEquals(in o) : false;

        /// <summary>
        /// Checks to see if this token is valid, throwing if not.
        /// </summary>
        public void Validate()
        {
            // This is skipped entirely unless the skimmer has ValidateTokens set. When it runs,
            // Value 0 and values up to row count pass, so with 4 rows, 4 passes and 5 throws.
            if (Skimmer.ValidateTokens && Value > Skimmer.GetRowCount(TableIndex.Constant))
                throw new InvalidTokenException($"ConstantToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.Constant)}.");
        }

        /// <inheritdoc />
        public override string ToString()
            => $"ConstantToken: {Value}";

        /// <summary>
        /// Checks to see if this token and the other token are equal.
        /// NOTE: Use this for equality comparisons as it avoids copying
        /// </summary>
        /// <param name="other">The other token to check</param>
        /// <returns>True if they are the same, false otherwise</returns>
        public bool FastEquals(in ConstantToken other)
            => FastEquals(in this, in other);

        /// <summary>
        /// Checks to see if tokenA and tokenB are equal.
        /// NOTE: Use this for equality comparisons as it avoids copying
        /// </summary>
        /// <param name="token1">The first token to check</param>
        /// <param name="token2">The seconds token to check</param>
        /// <returns>True if they are equal, false otherwise</returns>
        public static bool FastEquals(in ConstantToken token1, in ConstantToken token2)
            => token1.Value == token2.Value && ReferenceEquals(token1.Skimmer, token2.Skimmer);

        /// <summary>
        /// Checks to see if tokenA and tokenB are equal.
        /// </summary>
        /// <param name="token1">The first token to check</param>
        /// <param name="token2">The seconds token to check</param>
        /// <returns>True if they are equal, false otherwise</returns>
        [Obsolete("Use FastEquals")]
        public static bool operator ==(ConstantToken token1, ConstantToken token2)
            => token1.FastEquals(in token2);

        /// <summary>
        /// Checks to see if tokenA and tokenB are not equal.
        /// </summary>
        /// <param name="token1">The first token to check</param>
        /// <param name="token2">The seconds token to check</param>
        /// <returns>True if they are not equal, false otherwise</returns>
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(ConstantToken token1, ConstantToken token2)
            => !token1.FastEquals(in token2);

        /// <summary>
        /// Checks to see if tokenA is less than tokenB.
        /// Also, these tokens must be from the same skimmer or this has no meaning.
        /// </summary>
        /// <param name="token1">The first token to check</param>
        /// <param name="token2">The seconds token to check</param>
        /// <returns>True if tokenA is less than tokenB, false otherwise</returns>
        public static bool operator <(ConstantToken token1, ConstantToken token2)
                    => token1.Value < token2.Value;

        /// <summary>
        /// Checks to see if tokenA is less than or equal to tokenB.
        /// Also, these tokens must be from the same skimmer or this has no meaning.
        /// </summary>
        /// <param name="token1">The first token to check</param>
        /// <param name="token2">The seconds token to check</param>
        /// <returns>True if tokenA is less than or equal to tokenB, false otherwise</returns>
        public static bool operator <=(ConstantToken token1, ConstantToken token2)
                    => token1.Value <= token2.Value;

        /// <summary>
        /// Checks to see if tokenA is greater than tokenB.
        /// Also, these tokens must be from the same skimmer or this has no meaning.
        /// </summary>
        /// <param name="token1">The first token to check</param>
        /// <param name="token2">The seconds token to check</param>
        /// <returns>True if tokenA is greater than tokenB, false otherwise</returns>
        public static bool operator >(ConstantToken token1, ConstantToken token2)
                    => token1.Value > token2.Value;

        /// <summary>
        /// Checks to see if tokenA is greater than or equal to tokenB.
        /// Also, these tokens must be from the same skimmer or this has no meaning.
        /// </summary>
        /// <param name="token1">The first token to check</param>
        /// <param name="token2">The seconds token to check</param>
        /// <returns>True if tokenA is greater than or equal to tokenB, false otherwise</returns>
        public static bool operator >=(ConstantToken token1, ConstantToken token2)
                    => token1.Value >= token2.Value;

        /// <summary>
        /// Adds the uint to the token value
        /// </summary>
        /// <param name="token">The first token</param>
        /// <param name="i">The value to add</param>
        /// <returns>A new ConstantToken with the data</returns>
        public static ConstantToken operator +(ConstantToken token, uint i)
                    => new ConstantToken(token.Skimmer, token.Value + i);

        /// <summary>
        /// Adds 1 to the token value
        /// </summary>
        /// <param name="token">The first token</param>
        /// <returns>A new ConstantToken with the data</returns>
        public static ConstantToken operator ++(ConstantToken token)
                    => token + 1;

        /// <summary>
        /// Subtracts the uint from the token value
        /// </summary>
        /// <param name="token">The token</param>
        /// <param name="i">The value to subtract</param>
        /// <returns>A new ConstantToken with the data</returns>
        public static ConstantToken operator -(ConstantToken token, uint i)
                    => new ConstantToken(token.Skimmer, token.Value - i);

        /// <summary>
        /// Subtracts 1 from the token value
        /// </summary>
        /// <param name="token">The first token</param>
        /// <returns>A new ConstantToken with the data</returns>
        public static ConstantToken operator --(ConstantToken token)
                    => token - 1;

        /// <summary>
        /// Generates a sequence of contiguous Constant tokens from this one to stopToken, inclusive.
        /// </summary>
        /// <param name="stopToken">The last token of the sequence, inclusive.</param>
        /// <returns>A sequence of Constant tokens from this token to stopToken, inclusive.</returns>
        public IEnumerable<ConstantToken> RangeTo(ConstantToken stopToken)
        {
            // The loop compares Value only and ignores the skimmer. A start past stopToken yields
            // nothing, and equal tokens yield exactly one. Every yielded token carries this
            // token's skimmer.
            for (var token = this; token <= stopToken; token++)
            {
                // Tokens are produced lazily, and each new enumeration starts again from this
                // token.
                yield return token;
            }
        }
    }
}
