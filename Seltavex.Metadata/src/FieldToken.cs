/*
 * Pairs an index into the Field table with the MDSkimmer it came from. It converts that index into
 * the tagged forms that other tables use and into the raw IL token form. GetRow asks the skimmer
 * for the row, so a token holds no row data itself. Equality needs both Value and Skimmer to
 * match. Ordering and arithmetic look only at Value, which is what lets RangeTo walk a run of
 * consecutive rows.
 */
using System;
using System.Collections.Generic;

namespace Seltavex.Metadata
{
    public readonly struct FieldToken : IEquatable<FieldToken>
    {
        public FieldToken(MDSkimmer skimmer, uint value)
        {
            Skimmer = skimmer;
            Value = value;
        }

        public MDSkimmer Skimmer { get; }
        public uint Value { get; }

        public FieldRow GetRow() => Skimmer.GetField(in this);

        public HasConstantToken ToHasConstantToken()
        {
            // The row index moves up two bits and the low two bits carry tag 0, so Value 3 becomes
            // 12.
            uint value = ((Value << 2) | 0);
            return new HasConstantToken(Skimmer, value);
        }
        
        public HasCustomAttributeToken ToHasCustomAttributeToken()
        {
            // Uses five tag bits with tag 1, so Value 3 gives 3 << 5 | 1 = 97. A 24-bit Value
            // still fits in a uint after this shift, at most 0x1FFFFFFF.
            uint value = ((Value << 5) | 1);
            return new HasCustomAttributeToken(Skimmer, value);
        }
        
        public HasFieldMarshalToken ToHasFieldMarshalToken()
        {
            // With a single tag bit set to 0, the coded value is just Value doubled: 7 becomes 14.
            uint value = ((Value << 1) | 0);
            return new HasFieldMarshalToken(Skimmer, value);
        }
        
        public MemberForwardedToken ToMemberForwardedToken()
        {
            // The low bit is tag 0 here, while MethodDefToken's conversion to this type sets it to
            // 1, which is how the two kinds are told apart.
            uint value = ((Value << 1) | 0);
            return new MemberForwardedToken(Skimmer, value);
        }
        
        /// <summary>
        /// Converts this to a raw IL token value.
        /// </summary>
        public uint ToRawILToken() => Value | (uint)TableIndex.Field << 24;

        /// <summary>
        /// Converts a raw IL token to a <see cref="FieldToken" />
        /// </summary>
        /// <exception cref="InvalidOperationException">The token was not of the correct type.</exception>
        public static FieldToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
        {
            // Only the top byte is compared with the Field table index, and any other table byte
            // throws before a token is built.
            if ((rawToken & 0xFF000000) != (uint)TableIndex.Field << 24)
                throw new InvalidOperationException("The token is not of the right type");

            // The low 24 bits become Value, so a Field raw token ending in 0x000005 gives Value 5.
            // ToRawILToken puts the same byte back, so the round trip holds for any Value below
            // 2^24.
            return new FieldToken(skimmer, (rawToken) & 0xFFFFFF);
        }
        
        public override int GetHashCode()
        {
            // Tokens that FastEquals treats as equal always get the same hash, because both inputs
            // to the XOR match. Skimmer must be non-null here.
            return Skimmer.GetHashCode() ^ (int)Value;
        }
        
        [Obsolete("Use FastEquals")]
        public bool Equals(FieldToken other)
        {
            return FastEquals(other);
        }
        
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other)
        {
            // A null or a boxed value of any other type fails the pattern test and gives false.
            return other is FieldToken otherToken && FastEquals(otherToken);
        }
        
        /// <summary>
        /// Validates the token.
        /// </summary>
        public void Validate()
        {
            // Checks only when the skimmer's ValidateTokens is set. The limit is one past the row
            // count, so with 10 rows Value 11 passes and 12 throws. There is no lower bound, so 0
            // passes.
            if (Skimmer.ValidateTokens && Value > Skimmer.GetRowCount(TableIndex.Field) + 1)
            {
                throw new InvalidTokenException($"{nameof(FieldToken)} {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.Field)}.");
            }
        }

        /// <summary>
        /// Gives text such as "FieldToken: 5", which also appears inside the Validate message.
        /// </summary>
        public override string ToString() => $"{nameof(FieldToken)}: {Value}";

        public bool FastEquals(in FieldToken other)
        {
            return FastEquals(this, other);
        }
        
        public static bool FastEquals(in FieldToken token1, in FieldToken token2)
        {
            // Skimmer is only compared when the indices already match.
            return token1.Value == token2.Value && token1.Skimmer == token2.Skimmer;
        }
        
        [Obsolete("Use FastEquals")]
        public static bool operator ==(FieldToken token1, FieldToken token2)
        {
            return FastEquals(token1, token2);
        }
        
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(FieldToken token1, FieldToken token2)
        {
            return !FastEquals(token1, token2);
        }
        
        
        public static bool operator <(FieldToken token1, FieldToken token2)
        {
            // Only Value is compared and Skimmer is ignored. Tokens from two skimmers can
            // therefore be <= each other while FastEquals says they differ.
            return token1.Value < token2.Value;
        }

        public static bool operator <=(FieldToken token1, FieldToken token2)
        {
            return token1.Value <= token2.Value;
        }

        public static bool operator >(FieldToken token1, FieldToken token2)
        {
            return token1.Value > token2.Value;
        }

        public static bool operator >=(FieldToken token1, FieldToken token2)
        {
            return token1.Value >= token2.Value;
        }

        public static FieldToken operator +(FieldToken token, uint i)
        {
            // The result keeps the left token's Skimmer. uint addition wraps in an unchecked
            // context instead of throwing.
            return new FieldToken(token.Skimmer, token.Value + i);
        }
        
        public static FieldToken operator ++(FieldToken token)
        {
            return token + 1;
        }
        public static FieldToken operator -(FieldToken token, uint i)
        {
            // In an unchecked context, Value 0 minus 1 wraps to 0xFFFFFFFF.
            return new FieldToken(token.Skimmer, token.Value - i);
        }
        public static FieldToken operator --(FieldToken token)
        {
            return token - 1;
        }
        
        public IEnumerable<FieldToken> RangeTo(FieldToken stopToken)
        {
            // Both ends are inclusive and nothing runs until the caller enumerates. Value 3
            // ranging to 5 yields 3, 4 and 5, and a stop below the start yields nothing.
            for (var token = this; token <= stopToken; token++)
            {
                yield return token;
            }
        }
    }
}
