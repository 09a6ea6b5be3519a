/*
 * Pairs an index into the MethodDef table with its MDSkimmer. It encodes that index into seven
 * tagged coded forms, each shifting Value left by the tag width and putting the tag in the freed
 * low bits. It also converts to and from raw IL tokens that keep the table in the top byte.
 * Equality needs both Value and Skimmer. Ordering, + and - and RangeTo use Value alone, so a run
 * of consecutive methods can be walked on one skimmer.
 */
using System;
using System.Collections.Generic;

namespace Seltavex.Metadata
{
    public readonly struct MethodDefToken : IEquatable<MethodDefToken>
    {
        public MethodDefToken(MDSkimmer skimmer, uint value)
        {
            Skimmer = skimmer;
            Value = value;
        }

        public MDSkimmer Skimmer { get; }
        public uint Value { get; }

        public MethodDefRow GetRow() => Skimmer.GetMethodDef(in this);

        public HasCustomAttributeToken ToHasCustomAttributeToken()
        {
            // Uses five tag bits with tag 0, so the coded value is Value times 32: 4 becomes 128.
            uint value = ((Value << 5) | 0);
            return new HasCustomAttributeToken(Skimmer, value);
        }

        public HasDeclSecurityToken ToHasDeclSecurityToken()
        {
            // Uses two tag bits with tag 1, so Value 4 gives 4 << 2 | 1 = 17.
            uint value = ((Value << 2) | 1);
            return new HasDeclSecurityToken(Skimmer, value);
        }
        
        public MemberRefParentToken ToMemberRefParentToken()
        {
            // Uses three tag bits with tag 3, so Value 4 gives 35.
            uint value = ((Value << 3) | 3);
            return new MemberRefParentToken(Skimmer, value);
        }
        
        public MethodDefOrRefToken ToMethodDefOrRefToken()
        {
            // The single low bit is tag 0, so the result is Value doubled.
            uint value = ((Value << 1) | 0);
            return new MethodDefOrRefToken(Skimmer, value);
        }
        
        public MemberForwardedToken ToMemberForwardedToken()
        {
            // The low bit is set to 1, unlike FieldToken's conversion to the same type, which
            // leaves it 0. Value 4 becomes 9.
            uint value = ((Value << 1) | 1);
            return new MemberForwardedToken(Skimmer, value);
        }
        
        public CustomAttributeTypeToken ToCustomAttributeTypeToken()
        {
            // Uses three tag bits with tag 2, so Value 4 gives 34.
            uint value = ((Value << 3) | 2);
            return new CustomAttributeTypeToken(Skimmer, value);
        }
        
        public TypeOrMethodDefToken ToTypeOrMethodDefToken()
        {
            // Tag 1 in one low bit, so Value 4 becomes 9, the same number as the member-forwarded
            // form but a different type.
            uint value = ((Value << 1) | 1);
            return new TypeOrMethodDefToken(Skimmer, value);
        }
        
        /// <summary>
        /// Converts this to a raw IL token value.
        /// </summary>
        public uint ToRawILToken() => Value | (uint)TableIndex.MethodDef << 24;

        /// <summary>
        /// Converts a raw IL token to a <see cref="MethodDefToken" />
        /// </summary>
        /// <exception cref="InvalidOperationException">The token was not of the correct type.</exception>
        public static MethodDefToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
        {
            // Only the top byte is compared with the MethodDef table index, so other table bytes
            // throw before anything is built.
            if ((rawToken & 0xFF000000) != (uint)TableIndex.MethodDef << 24)
                throw new InvalidOperationException("The token is not of the right type");

            // The low 24 bits become Value. A MethodDef raw token ending in 0x00000A yields Value
            // 10, and ToRawILToken rebuilds the same raw token for any Value below 2^24.
            return new MethodDefToken(skimmer, (rawToken) & 0xFFFFFF);
        }
        
        public override int GetHashCode()
        {
            // Equal tokens hash alike because both XOR inputs match. Skimmer must be non-null.
            return Skimmer.GetHashCode() ^ (int)Value;
        }
        
        [Obsolete("Use FastEquals")]
        public bool Equals(MethodDefToken other)
        {
            // Forwards to FastEquals so that IEquatable, object equality and the operators all
            // agree.
            return FastEquals(other);
        }
        
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other)
        {
            return other is MethodDefToken otherToken && FastEquals(otherToken);
        }
        
        /// <summary>
        /// Validates the token.
        /// </summary>
        public void Validate()
        {
            // Runs only when ValidateTokens is on. It accepts up to one past the row count, so
            // with 3 rows Value 4 passes and 5 throws. Value 0 is never rejected.
            if (Skimmer.ValidateTokens && Value > Skimmer.GetRowCount(TableIndex.MethodDef) + 1)
            {
                throw new InvalidTokenException($"{nameof(MethodDefToken)} {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.MethodDef)}.");
            }
        }

        /// <summary>
        /// Gives text such as "MethodDefToken: 10", which the Validate message embeds.
        /// </summary>
        public override string ToString() => $"{nameof(MethodDefToken)}: {Value}";

        public bool FastEquals(in MethodDefToken other)
        {
            return FastEquals(this, other);
        }
        
        public static bool FastEquals(in MethodDefToken token1, in MethodDefToken token2)
        {
            // The Skimmer comparison is reached only after the indices match.
            return token1.Value == token2.Value && token1.Skimmer == token2.Skimmer;
        }
        
        [Obsolete("Use FastEquals")]
        public static bool operator ==(MethodDefToken token1, MethodDefToken token2)
        {
            return FastEquals(token1, token2);
        }
        
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(MethodDefToken token1, MethodDefToken token2)
        {
            return !FastEquals(token1, token2);
        }
        
        
        public static bool operator <(MethodDefToken token1, MethodDefToken token2)
        {
            // Skimmer is ignored, so the order holds across skimmers even where FastEquals returns
            // false.
            return token1.Value < token2.Value;
        }

        public static bool operator <=(MethodDefToken token1, MethodDefToken token2)
        {
            return token1.Value <= token2.Value;
        }

        public static bool operator >(MethodDefToken token1, MethodDefToken token2)
        {
            return token1.Value > token2.Value;
        }

        public static bool operator >=(MethodDefToken token1, MethodDefToken token2)
        {
            return token1.Value >= token2.Value;
        }

        public static MethodDefToken operator +(MethodDefToken token, uint i)
        {
            // The new token takes the left operand's Skimmer, and uint overflow wraps in an
            // unchecked context.
            return new MethodDefToken(token.Skimmer, token.Value + i);
        }
        
        public static MethodDefToken operator ++(MethodDefToken token)
        {
            return token + 1;
        }
        public static MethodDefToken operator -(MethodDefToken token, uint i)
        {
            // In an unchecked context, subtracting past zero wraps, so Value 0 minus 1 gives
            // 0xFFFFFFFF.
            return new MethodDefToken(token.Skimmer, token.Value - i);
        }
        public static MethodDefToken operator --(MethodDefToken token)
        {
            return token - 1;
        }
        
        public IEnumerable<MethodDefToken> RangeTo(MethodDefToken stopToken)
        {
            // Includes both ends and runs lazily as the caller enumerates. Ranging from 1 to 3
            // yields 1, 2 and 3, and an earlier stop yields nothing.
            for (var token = this; token <= stopToken; token++)
            {
                yield return token;
            }
        }
    }
}
