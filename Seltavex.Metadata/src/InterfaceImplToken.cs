/*
 * Pairs an index into the InterfaceImpl table with its MDSkimmer. It can resolve the row through
 * the skimmer, build a tagged custom-attribute parent value, or move to and from a raw IL token
 * that has the table in the top byte. Equality needs the same Value and Skimmer. Comparison,
 * increment and RangeTo work on Value alone, keeping the starting token's Skimmer.
 */
using System;
using System.Collections.Generic;

namespace Seltavex.Metadata
{
    public readonly struct InterfaceImplToken : IEquatable<InterfaceImplToken>
    {
        public InterfaceImplToken(MDSkimmer skimmer, uint value)
        {
            Skimmer = skimmer;
            Value = value;
        }

        public MDSkimmer Skimmer { get; }
        public uint Value { get; }

        public InterfaceImplRow GetRow() => Skimmer.GetInterfaceImpl(in this);

        public HasCustomAttributeToken ToHasCustomAttributeToken()
        {
            // Shifts five places and sets tag 5, so Value 2 becomes 2 << 5 | 5 = 69.
            uint value = ((Value << 5) | 5);
            return new HasCustomAttributeToken(Skimmer, value);
        }
        
        /// <summary>
        /// Converts this to a raw IL token value.
        /// </summary>
        public uint ToRawILToken() => Value | (uint)TableIndex.InterfaceImpl << 24;

        /// <summary>
        /// Converts a raw IL token to a <see cref="InterfaceImplToken" />
        /// </summary>
        /// <exception cref="InvalidOperationException">The token was not of the correct type.</exception>
        public static InterfaceImplToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
        {
            // A token whose top byte names any other table is rejected here.
            if ((rawToken & 0xFF000000) != (uint)TableIndex.InterfaceImpl << 24)
                throw new InvalidOperationException("The token is not of the right type");

            // Masking keeps the low 24 bits, so the table byte never leaks into Value.
            return new InterfaceImplToken(skimmer, (rawToken) & 0xFFFFFF);
        }
        
        public override int GetHashCode()
        {
            // Combines the skimmer's hash and Value by XOR, which needs a non-null Skimmer.
            return Skimmer.GetHashCode() ^ (int)Value;
        }
        
        [Obsolete("Use FastEquals")]
        public bool Equals(InterfaceImplToken other)
        {
            // Both obsolete equality overloads end in FastEquals, so every equality path gives the
            // same answer.
            return FastEquals(other);
        }
        
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other)
        {
            return other is InterfaceImplToken otherToken && FastEquals(otherToken);
        }
        
        /// <summary>
        /// Validates the token.
        /// </summary>
        public void Validate()
        {
            // Up to the row count is accepted. There is no check when the skimmer's
            // validation is off.
            if (Skimmer.ValidateTokens && Value > Skimmer.GetRowCount(TableIndex.InterfaceImpl))
            {
                // With 10 rows, Value 10 passes and 11 reaches this throw. The Field, MethodDef
                // and Param tokens allow one more. The message carries the ToString text and reads
                // the row count a second time.
                throw new InvalidTokenException($"{nameof(InterfaceImplToken)} {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.InterfaceImpl)}.");
            }
        }

        /// <summary>
        /// Produces text such as "InterfaceImplToken: 4".
        /// </summary>
        public override string ToString() => $"{nameof(InterfaceImplToken)}: {Value}";

        public bool FastEquals(in InterfaceImplToken other)
        {
            // The in parameter passes the struct by read-only reference, and because the type is a
            // readonly struct no defensive copy is made.
            return FastEquals(this, other);
        }
        
        public static bool FastEquals(in InterfaceImplToken token1, in InterfaceImplToken token2)
        {
            // Value is checked first, and the Skimmer comparison runs only when the indices match.
            return token1.Value == token2.Value && token1.Skimmer == token2.Skimmer;
        }
        
        [Obsolete("Use FastEquals")]
        public static bool operator ==(InterfaceImplToken token1, InterfaceImplToken token2)
        {
            return FastEquals(token1, token2);
        }
        
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(InterfaceImplToken token1, InterfaceImplToken token2)
        {
            return !FastEquals(token1, token2);
        }
        
        
        public static bool operator <(InterfaceImplToken token1, InterfaceImplToken token2)
        {
            // Skimmer plays no part here, so tokens from different skimmers still order by index.
            return token1.Value < token2.Value;
        }

        public static bool operator <=(InterfaceImplToken token1, InterfaceImplToken token2)
        {
            return token1.Value <= token2.Value;
        }

        public static bool operator >(InterfaceImplToken token1, InterfaceImplToken token2)
        {
            return token1.Value > token2.Value;
        }

        public static bool operator >=(InterfaceImplToken token1, InterfaceImplToken token2)
        {
            return token1.Value >= token2.Value;
        }

        public static InterfaceImplToken operator +(InterfaceImplToken token, uint i)
        {
            // Builds a new token on the left operand's Skimmer. Overflow wraps in an unchecked
            // context.
            return new InterfaceImplToken(token.Skimmer, token.Value + i);
        }
        
        public static InterfaceImplToken operator ++(InterfaceImplToken token)
        {
            // Because the struct is readonly, ++ rebinds the variable to a new token instead of
            // mutating it.
            return token + 1;
        }
        public static InterfaceImplToken operator -(InterfaceImplToken token, uint i)
        {
            // In an unchecked context, 0 minus 1 wraps to 0xFFFFFFFF.
            return new InterfaceImplToken(token.Skimmer, token.Value - i);
        }
        public static InterfaceImplToken operator --(InterfaceImplToken token)
        {
            return token - 1;
        }
        
        public IEnumerable<InterfaceImplToken> RangeTo(InterfaceImplToken stopToken)
        {
            // Lazily yields every index from this token up to and including stopToken, all on this
            // token's Skimmer. Ranging from 2 to 4 yields 2, 3 and 4, and a stop below the start
            // yields nothing.
            for (var token = this; token <= stopToken; token++)
            {
                yield return token;
            }
        }
    }
}
