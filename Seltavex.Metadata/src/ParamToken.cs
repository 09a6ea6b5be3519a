/*
 * Pairs an index into the Param table with its MDSkimmer. It converts that index into three tagged
 * coded forms and to and from raw IL tokens, and hands GetRow to the skimmer. FastEquals and the
 * obsolete equality members need both Value and Skimmer to match. Ordering and arithmetic use
 * Value alone, so RangeTo can walk a run of parameter rows on the starting token's skimmer.
 */
using System;
using System.Collections.Generic;

namespace Seltavex.Metadata
{
    public readonly struct ParamToken : IEquatable<ParamToken>
    {
        public ParamToken(MDSkimmer skimmer, uint value)
        {
            Skimmer = skimmer;
            Value = value;
        }

        public MDSkimmer Skimmer { get; }
        public uint Value { get; }

        public ParamRow GetRow() => Skimmer.GetParam(in this);
        
        public HasConstantToken ToHasConstantToken()
        {
            // Uses two tag bits with tag 1, the slot next to FieldToken's tag 0, so Value 6
            // becomes 25.
            uint value = ((Value << 2) | 1);
            return new HasConstantToken(Skimmer, value);
        }

        public HasCustomAttributeToken ToHasCustomAttributeToken()
        {
            // Uses five tag bits with tag 4, so Value 6 gives 6 << 5 | 4 = 196.
            uint value = ((Value << 5) | 4);
            return new HasCustomAttributeToken(Skimmer, value);
        }

        public HasFieldMarshalToken ToHasFieldMarshalToken()
        {
            // The single low bit is set to 1, while FieldToken's conversion leaves it 0. Value 6
            // becomes 13.
            uint value = ((Value << 1) | 1);
            return new HasFieldMarshalToken(Skimmer, value);
        }
        
        /// <summary>
        /// Converts this to a raw IL token value.
        /// </summary>
        public uint ToRawILToken() => Value | (uint)TableIndex.Param << 24;

        /// <summary>
        /// Converts a raw IL token to a <see cref="ParamToken" />
        /// </summary>
        /// <exception cref="InvalidOperationException">The token was not of the correct type.</exception>
        public static ParamToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
        {
            // A raw token naming any other table in its top byte throws here.
            if ((rawToken & 0xFF000000) != (uint)TableIndex.Param << 24)
                throw new InvalidOperationException("The token is not of the right type");

            // Keeps the low 24 bits as Value, so a Param raw token ending in 0x000002 gives Value
            // 2.
            return new ParamToken(skimmer, (rawToken) & 0xFFFFFF);
        }
        
        public override int GetHashCode()
        {
            // Tokens equal under FastEquals share a hash because both XOR inputs match. Skimmer
            // must be non-null.
            return Skimmer.GetHashCode() ^ (int)Value;
        }
        
        [Obsolete("Use FastEquals")]
        public bool Equals(ParamToken other)
        {
            return FastEquals(other);
        }
        
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other)
        {
            return other is ParamToken otherToken && FastEquals(otherToken);
        }
        
        /// <summary>
        /// Validates the token.
        /// </summary>
        public void Validate()
        {
            // Checked only when the skimmer's ValidateTokens is on. With 5 rows, Value 6 passes
            // and 7 throws, and no lower bound is applied.
            if (Skimmer.ValidateTokens && Value > Skimmer.GetRowCount(TableIndex.Param) + 1)
            {
                throw new InvalidTokenException($"{nameof(ParamToken)} {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.Param)}.");
            }
        }

        /// <summary>
        /// Produces text such as "ParamToken: 2".
        /// </summary>
        public override string ToString() => $"{nameof(ParamToken)}: {Value}";

        public bool FastEquals(in ParamToken other)
        {
            return FastEquals(this, other);
        }
        
        public static bool FastEquals(in ParamToken token1, in ParamToken token2)
        {
            // Skimmer is compared only once the indices match.
            return token1.Value == token2.Value && token1.Skimmer == token2.Skimmer;
        }
        
        [Obsolete("Use FastEquals")]
        public static bool operator ==(ParamToken token1, ParamToken token2)
        {
            return FastEquals(token1, token2);
        }
        
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(ParamToken token1, ParamToken token2)
        {
            return !FastEquals(token1, token2);
        }
        
        
        public static bool operator <(ParamToken token1, ParamToken token2)
        {
            // The comparison uses only Value, so tokens from separate skimmers still order by
            // index.
            return token1.Value < token2.Value;
        }

        public static bool operator <=(ParamToken token1, ParamToken token2)
        {
            return token1.Value <= token2.Value;
        }

        public static bool operator >(ParamToken token1, ParamToken token2)
        {
            return token1.Value > token2.Value;
        }

        public static bool operator >=(ParamToken token1, ParamToken token2)
        {
            return token1.Value >= token2.Value;
        }

        public static ParamToken operator +(ParamToken token, uint i)
        {
            // The result keeps the left token's Skimmer, and overflow wraps in an unchecked
            // context.
            return new ParamToken(token.Skimmer, token.Value + i);
        }
        
        public static ParamToken operator ++(ParamToken token)
        {
            return token + 1;
        }
        public static ParamToken operator -(ParamToken token, uint i)
        {
            // In an unchecked context, Value 0 minus 1 wraps to 0xFFFFFFFF.
            return new ParamToken(token.Skimmer, token.Value - i);
        }
        public static ParamToken operator --(ParamToken token)
        {
            return token - 1;
        }
        
        public IEnumerable<ParamToken> RangeTo(ParamToken stopToken)
        {
            // Lazily yields every index from this token to stopToken inclusive, all on this
            // token's Skimmer. Ranging from 1 to 2 yields 1 and 2, and a lower stop yields
            // nothing.
            for (var token = this; token <= stopToken; token++)
            {
                yield return token;
            }
        }
    }
}
