using System;
using System.Collections.Generic;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Represents a token in the FieldMarshal table.
    /// </summary>
    public readonly struct FieldMarshalToken : IEquatable<FieldMarshalToken>
    {
        /// <summary>
        /// Creates a FieldMarshalToken
        /// </summary>
        /// <param name="skimmer">The skimmer this FieldMarshalToken points to</param>
        /// <param name="value">The token value</param>
        public FieldMarshalToken(MDSkimmer skimmer, uint value)
        {
            // The constructor checks nothing, so zero, out-of-range values and a null skimmer are
            // all accepted. Range checking belongs to Validate, and tokens from the operators and
            // RangeTo also pass through here unchecked.
            Skimmer = skimmer;
            // Value is the bare row number. ToRawILToken adds the FieldMarshal table index in the
            // top byte, and no coded-index conversion is offered for this type.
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
        public FieldMarshalRow GetRow()
            => Skimmer.GetFieldMarshal(in this);

        // Not converting
        /// <summary>
        /// Converts this token to the raw value used in IL
        /// </summary>
        /// <returns></returns>
        public uint ToRawILToken() => Value | (uint)TableIndex.FieldMarshal << 24;

        /// <summary>
        /// Converts a raw IL token to a strongly typed FieldMarshalToken
        /// </summary>
        /// <param name="skimmer">The skimmer that this token came from</param>
        /// <param name="rawToken">The raw IL token</param>
        /// <returns>The strongly typed FieldMarshalToken</returns>
        public static FieldMarshalToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
        {
            // The top byte of the raw token must name the FieldMarshal table. Any other table
            // throws InvalidOperationException rather than InvalidTokenException.
            if ((rawToken & 0xff000000) != (uint)TableIndex.FieldMarshal << 24)
                throw new InvalidOperationException($"The token is not of the right type");

            // Only the low 24 bits are kept, so low bits of 0x000009 give Value 9. The row number
            // is not checked against the row count here.
            return new FieldMarshalToken(skimmer, rawToken & 0xffffff);
        }

        /// <inheritdoc />
        public override int GetHashCode()
                    => Skimmer.GetHashCode() ^ (int)Value;

        /// <inheritdoc />
        [Obsolete("Use FastEquals")]
        public bool Equals(FieldMarshalToken other)
            => this.FastEquals(in other);

        /// <inheritdoc />
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other)
            => other is FieldMarshalToken o ? this.FastEquals(in o) : false;

        /// <summary>
        /// Checks to see if this token is valid, throwing if not.
        /// </summary>
        public void Validate()
        {
            // This is skipped unless ValidateTokens is set. When it runs, Value 0 and values up to
            // row count pass, so with 2 rows, 2 passes and 3 throws.
            if (Skimmer.ValidateTokens && Value > Skimmer.GetRowCount(TableIndex.FieldMarshal))
                throw new InvalidTokenException($"FieldMarshalToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.FieldMarshal)}.");
        }

        /// <inheritdoc />
        public override string ToString()
            => $"FieldMarshalToken: {Value}";

        /// <summary>
        /// Checks to see if this token and the other token are equal.
        /// NOTE: Use this for equality comparisons as it avoids copying
        /// </summary>
        /// <param name="other">The other token to check</param>
        /// <returns>True if they are the same, false otherwise</returns>
        public bool FastEquals(in FieldMarshalToken other)
            => FastEquals(in this, in other);

        /// <summary>
        /// Checks to see if tokenA and tokenB are equal.
        /// NOTE: Use this for equality comparisons as it avoids copying
        /// </summary>
        /// <param name="token1">The first token to check</param>
        /// <param name="token2">The seconds token to check</param>
        /// <returns>True if they are equal, false otherwise</returns>
        public static bool FastEquals(in FieldMarshalToken token1, in FieldMarshalToken token2)
            => token1.Value == token2.Value && ReferenceEquals(token1.Skimmer, token2.Skimmer);

        /// <summary>
        /// Checks to see if tokenA and tokenB are equal.
        /// </summary>
        /// <param name="token1">The first token to check</param>
        /// <param name="token2">The seconds token to check</param>
        /// <returns>True if they are equal, false otherwise</returns>
        [Obsolete("Use FastEquals")]
        public static bool operator ==(FieldMarshalToken token1, FieldMarshalToken token2)
            => token1.FastEquals(in token2);

        /// <summary>
        /// Checks to see if tokenA and tokenB are not equal.
        /// </summary>
        /// <param name="token1">The first token to check</param>
        /// <param name="token2">The seconds token to check</param>
        /// <returns>True if they are not equal, false otherwise</returns>
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(FieldMarshalToken token1, FieldMarshalToken token2)
            => !token1.FastEquals(in token2);

        /// <summary>
        /// Checks to see if tokenA is less than tokenB.
        /// Also, these tokens must be from the same skimmer or this has no meaning.
        /// </summary>
        /// <param name="token1">The first token to check</param>
        /// <param name="token2">The seconds token to check</param>
        /// <returns>True if tokenA is less than tokenB, false otherwise</returns>
        public static bool operator <(FieldMarshalToken token1, FieldMarshalToken token2)
                    => token1.Value < token2.Value;

        /// <summary>
        /// Checks to see if tokenA is less than or equal to tokenB.
        /// Also, these tokens must be from the same skimmer or this has no meaning.
        /// </summary>
        /// <param name="token1">The first token to check</param>
        /// <param name="token2">The seconds token to check</param>
        /// <returns>True if tokenA is less than or equal to tokenB, false otherwise</returns>
        public static bool operator <=(FieldMarshalToken token1, FieldMarshalToken token2)
                    => token1.Value <= token2.Value;

        /// <summary>
        /// Checks to see if tokenA is greater than tokenB.
        /// Also, these tokens must be from the same skimmer or this has no meaning.
        /// </summary>
        /// <param name="token1">The first token to check</param>
        /// <param name="token2">The seconds token to check</param>
        /// <returns>True if tokenA is greater than tokenB, false otherwise</returns>
        public static bool operator >(FieldMarshalToken token1, FieldMarshalToken token2)
                    => token1.Value > token2.Value;

        /// <summary>
        /// Checks to see if tokenA is greater than or equal to tokenB.
        /// Also, these tokens must be from the same skimmer or this has no meaning.
        /// </summary>
        /// <param name="token1">The first token to check</param>
        /// <param name="token2">The seconds token to check</param>
        /// <returns>True if tokenA is greater than or equal to tokenB, false otherwise</returns>
        public static bool operator >=(FieldMarshalToken token1, FieldMarshalToken token2)
                    => token1.Value >= token2.Value;

        /// <summary>
        /// Adds the uint to the token value
        /// </summary>
        /// <param name="token">The first token</param>
        /// <param name="i">The value to add</param>
        /// <returns>A new FieldMarshalToken with the data</returns>
        public static FieldMarshalToken operator +(FieldMarshalToken token, uint i)
                    => new FieldMarshalToken(token.Skimmer, token.Value + i);

        /// <summary>
        /// Adds 1 to the token value
        /// </summary>
        /// <param name="token">The first token</param>
        /// <returns>A new FieldMarshalToken with the data</returns>
        public static FieldMarshalToken operator ++(FieldMarshalToken token)
                    => token + 1;

        /// <summary>
        /// Subtracts the uint from the token value
        /// </summary>
        /// <param name="token">The token</param>
        /// <param name="i">The value to subtract</param>
        /// <returns>A new FieldMarshalToken with the data</returns>
        public static FieldMarshalToken operator -(FieldMarshalToken token, uint i)
                    => new FieldMarshalToken(token.Skimmer, token.Value - i);

        /// <summary>
        /// Subtracts 1 from the token value
        /// </summary>
        /// <param name="token">The first token</param>
        /// <returns>A new FieldMarshalToken with the data</returns>
        public static FieldMarshalToken operator --(FieldMarshalToken token)
                    => token - 1;

        /// <summary>
        /// Generates a sequence of contiguous FieldMarshal tokens from this one to stopToken, inclusive.
        /// </summary>
        /// <param name="stopToken">The last token of the sequence, inclusive.</param>
        /// <returns>A sequence of FieldMarshal tokens from this token to stopToken, inclusive.</returns>
        public IEnumerable<FieldMarshalToken> RangeTo(FieldMarshalToken stopToken)
        {
            // The loop compares Value only and ignores the skimmer. A start past stopToken yields
            // nothing, and equal tokens yield one. Each yielded token keeps this token's skimmer.
            for (var token = this; token <= stopToken; token++)
            {
                // The sequence is lazy, and each enumeration starts again from this token.
                yield return token;
            }
        }
    }
}
