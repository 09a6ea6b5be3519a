using System;
using System.Collections.Generic;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Represents a token in the MemberRef table.
    /// </summary>
    public readonly struct MemberRefToken : IEquatable<MemberRefToken>
    {
        /// <summary>
        /// Creates a MemberRefToken
        /// </summary>
        /// <param name="skimmer">The skimmer this MemberRefToken points to</param>
        /// <param name="value">The token value</param>
        public MemberRefToken(MDSkimmer skimmer, uint value)
        {
            // The constructor checks nothing, so a zero Value, a Value past the table's row count,
            // or a null skimmer are all accepted here. Range checking happens only when Validate
            // is called, and then only if the skimmer has ValidateTokens set. Every token made by
            // the operators and RangeTo also comes through here unchecked.
            Skimmer = skimmer;
            // Value is the bare row number, with no table byte in it. ToRawILToken adds the
            // MemberRef table index in the top byte, and the To...Token methods shift Value left
            // and put a tag in the low bits. For example, Value 3 becomes (3 << 5) | 6 = 102 as a
            // HasCustomAttribute, (3 << 1) | 1 = 7 as a MethodDefOrRef, and (3 << 3) | 3 = 27 as a
            // CustomAttributeType.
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
        public MemberRefRow GetRow()
            => Skimmer.GetMemberRef(in this);

        /// <summary>
        /// Converts this token to a HasCustomAttributeToken
        /// </summary>
        /// <returns>A HasCustomAttributeToken that represents this value</returns>
        public HasCustomAttributeToken ToHasCustomAttributeToken()
            => new HasCustomAttributeToken(Skimmer,
                (Value << 5) | 6u);

        /// <summary>
        /// Converts this token to a MethodDefOrRefToken
        /// </summary>
        /// <returns>A MethodDefOrRefToken that represents this value</returns>
        public MethodDefOrRefToken ToMethodDefOrRefToken()
            => new MethodDefOrRefToken(Skimmer,
                (Value << 1) | 1u);

        /// <summary>
        /// Converts this token to a CustomAttributeTypeToken
        /// </summary>
        /// <returns>A CustomAttributeTypeToken that represents this value</returns>
        public CustomAttributeTypeToken ToCustomAttributeTypeToken()
            => new CustomAttributeTypeToken(Skimmer,
                (Value << 3) | 3u);

        /// <summary>
        /// Converts this token to the raw value used in IL
        /// </summary>
        /// <returns></returns>
        public uint ToRawILToken() => Value | (uint)TableIndex.MemberRef << 24;

        /// <summary>
        /// Converts a raw IL token to a strongly typed MemberRefToken
        /// </summary>
        /// <param name="skimmer">The skimmer that this token came from</param>
        /// <param name="rawToken">The raw IL token</param>
        /// <returns>The strongly typed MemberRefToken</returns>
        public static MemberRefToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
        {
            // The top byte of a raw IL token names the table. A token from any other table throws
            // InvalidOperationException rather than InvalidTokenException, so callers catching
            // only the latter will not see this failure.
            if ((rawToken & 0xff000000) != (uint)TableIndex.MemberRef << 24)
                throw new InvalidOperationException($"The token is not of the right type");

            // Only the low 24 bits are kept as the row number. For example, a MemberRef token
            // whose low bits are 0x000005 gives Value 5. The row number is not checked against the
            // row count here.
            return new MemberRefToken(skimmer, rawToken & 0xffffff);
        }

        /// <inheritdoc />
        public override int GetHashCode()
                    => Skimmer.GetHashCode() ^ (int)Value;

        /// <inheritdoc />
        [Obsolete("Use FastEquals")]
        public bool Equals(MemberRefToken other)
            => this.FastEquals(in other);

        /// <inheritdoc />
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other)
            => other is MemberRefToken o ? this.FastEquals(in o) : false;

        /// <summary>
        /// Checks to see if this token is valid, throwing if not.
        /// </summary>
        public void Validate()
        {
            // When ValidateTokens is off this never throws. When it is on, Value 0 and any Value
            // up to row count pass, so with 10 rows, 10 passes and 11 throws. The message
            // reads the row count a second time.
            if (Skimmer.ValidateTokens && Value > Skimmer.GetRowCount(TableIndex.MemberRef))
                throw new InvalidTokenException($"MemberRefToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.MemberRef)}.");
        }

        /// <inheritdoc />
        public override string ToString()
            => $"MemberRefToken: {Value}";

        /// <summary>
        /// Checks to see if this token and the other token are equal.
        /// NOTE: Use this for equality comparisons as it avoids copying
        /// </summary>
        /// <param name="other">The other token to check</param>
        /// <returns>True if they are the same, false otherwise</returns>
        public bool FastEquals(in MemberRefToken other)
            => FastEquals(in this, in other);

        /// <summary>
        /// Checks to see if tokenA and tokenB are equal.
        /// NOTE: Use this for equality comparisons as it avoids copying
        /// </summary>
        /// <param name="token1">The first token to check</param>
        /// <param name="token2">The seconds token to check</param>
        /// <returns>True if they are equal, false otherwise</returns>
        public static bool FastEquals(in MemberRefToken token1, in MemberRefToken token2)
            => token1.Value == token2.Value && ReferenceEquals(token1.Skimmer, token2.Skimmer);

        /// <summary>
        /// Checks to see if tokenA and tokenB are equal.
        /// </summary>
        /// <param name="token1">The first token to check</param>
        /// <param name="token2">The seconds token to check</param>
        /// <returns>True if they are equal, false otherwise</returns>
        [Obsolete("Use FastEquals")]
        public static bool operator ==(MemberRefToken token1, MemberRefToken token2)
            => token1.FastEquals(in token2);

        /// <summary>
        /// Checks to see if tokenA and tokenB are not equal.
        /// </summary>
        /// <param name="token1">The first token to check</param>
        /// <param name="token2">The seconds token to check</param>
        /// <returns>True if they are not equal, false otherwise</returns>
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(MemberRefToken token1, MemberRefToken token2)
            => !token1.FastEquals(in token2);

        /// <summary>
        /// Checks to see if tokenA is less than tokenB.
        /// Also, these tokens must be from the same skimmer or this has no meaning.
        /// </summary>
        /// <param name="token1">The first token to check</param>
        /// <param name="token2">The seconds token to check</param>
        /// <returns>True if tokenA is less than tokenB, false otherwise</returns>
        public static bool operator <(MemberRefToken token1, MemberRefToken token2)
                    => token1.Value < token2.Value;

        /// <summary>
        /// Checks to see if tokenA is less than or equal to tokenB.
        /// Also, these tokens must be from the same skimmer or this has no meaning.
        /// </summary>
        /// <param name="token1">The first token to check</param>
        /// <param name="token2">The seconds token to check</param>
        /// <returns>True if tokenA is less than or equal to tokenB, false otherwise</returns>
        public static bool operator <=(MemberRefToken token1, MemberRefToken token2)
                    => token1.Value <= token2.Value;

        /// <summary>
        /// Checks to see if tokenA is greater than tokenB.
        /// Also, these tokens must be from the same skimmer or this has no meaning.
        /// </summary>
        /// <param name="token1">The first token to check</param>
        /// <param name="token2">The seconds token to check</param>
        /// <returns>True if tokenA is greater than tokenB, false otherwise</returns>
        public static bool operator >(MemberRefToken token1, MemberRefToken token2)
                    => token1.Value > token2.Value;

        /// <summary>
        /// Checks to see if tokenA is greater than or equal to tokenB.
        /// Also, these tokens must be from the same skimmer or this has no meaning.
        /// </summary>
        /// <param name="token1">The first token to check</param>
        /// <param name="token2">The seconds token to check</param>
        /// <returns>True if tokenA is greater than or equal to tokenB, false otherwise</returns>
        public static bool operator >=(MemberRefToken token1, MemberRefToken token2)
                    => token1.Value >= token2.Value;

        /// <summary>
        /// Adds the uint to the token value
        /// </summary>
        /// <param name="token">The first token</param>
        /// <param name="i">The value to add</param>
        /// <returns>A new MemberRefToken with the data</returns>
        public static MemberRefToken operator +(MemberRefToken token, uint i)
                    => new MemberRefToken(token.Skimmer, token.Value + i);

        /// <summary>
        /// Adds 1 to the token value
        /// </summary>
        /// <param name="token">The first token</param>
        /// <returns>A new MemberRefToken with the data</returns>
        public static MemberRefToken operator ++(MemberRefToken token)
                    => token + 1;

        /// <summary>
        /// Subtracts the uint from the token value
        /// </summary>
        /// <param name="token">The token</param>
        /// <param name="i">The value to subtract</param>
        /// <returns>A new MemberRefToken with the data</returns>
        public static MemberRefToken operator -(MemberRefToken token, uint i)
                    => new MemberRefToken(token.Skimmer, token.Value - i);

        /// <summary>
        /// Subtracts 1 from the token value
        /// </summary>
        /// <param name="token">The first token</param>
        /// <returns>A new MemberRefToken with the data</returns>
        public static MemberRefToken operator --(MemberRefToken token)
                    => token - 1;

        /// <summary>
        /// Generates a sequence of contiguous MemberRef tokens from this one to stopToken, inclusive.
        /// </summary>
        /// <param name="stopToken">The last token of the sequence, inclusive.</param>
        /// <returns>A sequence of MemberRef tokens from this token to stopToken, inclusive.</returns>
        public IEnumerable<MemberRefToken> RangeTo(MemberRefToken stopToken)
        {
            // The loop compares Value only, because <= ignores the skimmer. If this token is past
            // stopToken it yields nothing, and if the two are equal it yields one token. Each step
            // goes through ++, so every yielded token keeps this token's skimmer.
            for (var token = this; token <= stopToken; token++)
            {
                // Each token is yielded as it is produced, so nothing runs until the sequence is
                // enumerated, and each enumeration starts again from this token.
                yield return token;
            }
        }
    }
}
