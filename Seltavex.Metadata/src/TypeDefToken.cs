using System;
using System.Collections.Generic;
using System.Linq;
using static System.Console;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Represents a token for a <see cref="TypeDefRow"/> which can be read from a <see cref="TypeDefToken"/>.
    /// </summary>
    public readonly struct TypeDefToken : IEquatable<TypeDefToken>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TypeDefToken"/> struct.
        /// </summary>
        /// <param name="skimmer">The <see cref="MDSkimmer"/> the row exists inside of.</param>
        /// <param name="value">The metadata token value.</param>
        public TypeDefToken(MDSkimmer skimmer, uint value)
        {
            // Stored as given with no range check. Validate checks it against the TypeDef row
            // count when the skimmer asks for that.
            Skimmer = skimmer;
            Value = value;
        }

        /// <summary>
        /// The <see cref="MDSkimmer"/> the row exists inside of.
        /// </summary>
        public MDSkimmer Skimmer { get; }

        /// <summary>
        /// The metadata token value.
        /// </summary>
        public uint Value { get; }

        /// <summary>
        /// Gets the row represented by the token.
        /// </summary>
        /// <returns>The <see cref="TypeDefRow"/>.</returns>
        public TypeDefRow GetRow() => Skimmer.GetTypeDef(this);

        /// <summary>
        /// Gets a <see cref="TypeDefOrRefToken"/> by combining
        /// the <see cref="Value"/> of a <see cref="TypeDefToken"/> with the
        /// tag of <see cref="TableIndex.TypeDef"/>.
        /// </summary>
        /// <returns>The composite <see cref="TypeDefOrRefToken"/>.</returns>
        public TypeDefOrRefToken ToTypeDefOrRefToken()
        {
            // TypeDefOrRef coded index: 2-bit tag, and TypeDef's tag is 0, so the result is the
            // row times four. For example, row 2 becomes 8.
            var morph = (Value << 2);
            morph |= 0u;
            return new TypeDefOrRefToken(Skimmer, morph);
        }

        /// <summary>
        /// Gets a <see cref="HasCustomAttributeToken"/> by combining
        /// the <see cref="Value"/> of a <see cref="TypeDefToken"/> with the
        /// tag of <see cref="TableIndex.TypeDef"/>.
        /// </summary>
        /// <returns>The composite <see cref="HasCustomAttributeToken"/>.</returns>
        public HasCustomAttributeToken ToHasCustomAttributeToken()
        {
            // HasCustomAttribute coded index: 5-bit tag, and TypeDef's tag is 3. For example, row
            // 2 becomes (2 << 5) | 3 = 67. Rows wider than 27 bits lose their top bits in the
            // shift.
            var morph = Value << 5;
            morph |= 3u;
            return new HasCustomAttributeToken(Skimmer, morph);
        }

        /// <summary>
        /// Gets a <see cref="HasDeclSecurityToken"/> by combining
        /// the <see cref="Value"/> of a <see cref="TypeDefToken"/> with the
        /// tag of <see cref="TableIndex.TypeDef"/>.
        /// </summary>
        /// <returns>The composite <see cref="HasDeclSecurityToken"/>.</returns>
        public HasDeclSecurityToken ToHasDeclSecurityToken()
        {
            // HasDeclSecurity coded index: 2-bit tag, and TypeDef's tag is 0. For example, row 2
            // becomes 8.
            var morph = (Value << 2);
            morph |= 0u;
            return new HasDeclSecurityToken(Skimmer, morph);
        }

        /// <summary>
        /// Gets a <see cref="MemberRefParentToken"/> by combining
        /// the <see cref="Value"/> of a <see cref="TypeDefToken"/> with the
        /// tag of <see cref="TableIndex.TypeDef"/>.
        /// </summary>
        /// <returns>The composite <see cref="MemberRefParentToken"/>.</returns>
        public MemberRefParentToken ToMemberRefParentToken()
        {
            // MemberRefParent coded index: 3-bit tag, and TypeDef's tag is 0. For example, row 2
            // becomes 16.
            var morph = (Value << 3);
            morph |= 0u;
            return new MemberRefParentToken(Skimmer, morph);
        }

        /// <summary>
        /// Gets a <see cref="TypeOrMethodDefToken"/> by combining
        /// the <see cref="Value"/> of a <see cref="TypeDefToken"/> with the
        /// tag of <see cref="TableIndex.TypeDef"/>.
        /// </summary>
        /// <returns>The composite <see cref="TypeOrMethodDefToken"/>.</returns>
        public TypeOrMethodDefToken ToTypeOrMethodDefToken()
        {
            // TypeOrMethodDef coded index: 1-bit tag, and TypeDef's tag is 0. For example, row 2
            // becomes 4.
            var morph = (Value << 1);
            morph |= 0u;
            return new TypeOrMethodDefToken(Skimmer, morph);
        }

        /// <summary>
        /// Gets the uncomposited raw IL token from a <see cref="TypeDefToken"/>.
        /// </summary>
        /// <returns>The raw IL token.</returns>
        public uint ToRawILToken()
        {
            // The TypeDef table number 0x02 goes in the top byte. For example, row 2 gives
            // 0x02000002.
            return Value | (uint)TableIndex.TypeDef << 24;
        }

        /// <summary>
        /// Attempts to create a <see cref="TypeDefToken"/> from a raw IL token.
        /// </summary>
        /// <param name="skimmer">The <see cref="MDSkimmer"/> the token exists inside of.</param>
        /// <param name="rawToken">The raw IL token.</param>
        /// <returns>The <see cref="TypeDefToken"/> for the IL Token.</returns>
        /// <exception cref="InvalidOperationException">The token is not of the right type.</exception>
        public static TypeDefToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
        {
            // The top byte must be exactly 0x02, or the token names another table and this throws.
            // The low 24 bits are the row. For example, 0x02000002 gives row 2, and 0x01000002
            // throws.
            if ((rawToken & 0xFF000000) != (uint)TableIndex.TypeDef << 24)
            {
                throw new InvalidOperationException("The token is not of the right type");
            }
            return new TypeDefToken(skimmer, rawToken & 0x00FFFFFF);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Uses the same fields as FastEquals, so equal tokens hash alike. A default token has
            // a null Skimmer and throws here.
            return Skimmer.GetHashCode() ^ (int)Value;
        }

        /// <inheritdoc />
        [Obsolete("Use FastEquals")]
        public bool Equals(TypeDefToken other)
        {
            return FastEquals(other);
        }

        /// <inheritdoc />
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other)
        {
            // Null or a value of another type is not equal, rather than an error.
            if (!(other is TypeDefToken token))
            {
                return false;
            }
            return FastEquals(token);
        }

        /// <summary>
        /// Validates the token, if <see cref="MDSkimmer.ValidateTokens" /> is <see langword="true" />.
        /// </summary>
        /// <exception cref="InvalidTokenException">The token is invalid.</exception>
        public void Validate()
        {
            if (Skimmer.ValidateTokens)
            {
                // Values from 0 through row count pass, and only larger ones throw. With
                // ValidateTokens off, nothing is checked.
                if ((Value) > (Skimmer.GetRowCount(TableIndex.TypeDef)))
                {
                    throw new InvalidTokenException($"TypeDefToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.TypeDef)}.");
                }
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return $"TypeDefToken: {Value}";
        }

        /// <summary>
        /// Performs an equality check against this token and another token, by reference.
        /// </summary>
        /// <param name="other">The other token to compare to.</param>
        /// <returns><see langword="true" /> if the objects are equal, otherwise <see langword="false" />.</returns>
        public bool FastEquals(in TypeDefToken other)
        {
            return TypeDefToken.FastEquals(this, other);
        }

        /// <summary>
        /// Compares two <see cref="TypeDefToken" /> instances using their backing value and skimmer.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns><see langword="true" /> if the objects are equal, otherwise <see langword="false" />.</returns>
        public static bool FastEquals(in TypeDefToken token1, in TypeDefToken token2)
        {
            // Row and skimmer both have to match, so the same row from two skimmers is unequal.
            return token1.Value == token2.Value && token1.Skimmer == token2.Skimmer;
        }

        /// <summary>
        /// Determines whether two metadata tokens are equal.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns><see langword="true"/> if the objects are equal, otherwise <see langword="false"/>.</returns>
        [Obsolete("Use FastEquals")]
        public static bool operator ==(TypeDefToken token1, TypeDefToken token2)
        {
            return FastEquals(token1, token2);
        }

        /// <summary>
        /// Determines whether two metadata tokens are not equal.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns><see langword="true"/> if the objects are not equal, otherwise <see langword="false"/>.</returns>
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(TypeDefToken token1, TypeDefToken token2)
        {
            return !FastEquals(token1, token2);
        }

        /// <summary>
        /// Determines whether one metadata token is less than another.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns><see langword="true"/> if token1 is less than token2, otherwise <see langword="false"/>.</returns>
        public static bool operator <(TypeDefToken token1, TypeDefToken token2)
        {
            // Ordering uses Value only and ignores Skimmer, so <= can hold where FastEquals is
            // false.
            return token1.Value < token2.Value;
        }

        /// <summary>
        /// Determines whether one metadata token is less than or equal to another.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns><see langword="true"/> if token1 is less than or equal to token2, otherwise <see langword="false"/>.</returns>
        public static bool operator <=(TypeDefToken token1, TypeDefToken token2)
        {
            return token1.Value <= token2.Value;
        }

        /// <summary>
        /// Determines whether one metadata token is greater than another.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns><see langword="true"/> if token1 is greater than token2, otherwise <see langword="false"/>.</returns>
        public static bool operator >(TypeDefToken token1, TypeDefToken token2)
        {
            return token1.Value > token2.Value;
        }

        /// <summary>
        /// Determines whether one metadata token is greater than or equal to another.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns><see langword="true"/> if token1 is greater than or equal to token2, otherwise <see langword="false"/>.</returns>
        public static bool operator >=(TypeDefToken token1, TypeDefToken token2)
        {
            return token1.Value >= token2.Value;
        }

        /// <summary>
        /// Adds an offset to a token.
        /// </summary>
        /// <param name="token">The first token.</param>
        /// <param name="i">The offset.</param>
        /// <returns>The new token value.</returns>
        public static TypeDefToken operator +(TypeDefToken token, uint i)
        {
            // Returns a new token on the same skimmer. The struct is never changed in place.
            return new TypeDefToken(token.Skimmer, token.Value + i);
        }

        /// <summary>
        /// Increments a token by one.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <returns>The token after incrementing by one.</returns>
        public static TypeDefToken operator ++(TypeDefToken token)
        {
            // The struct is immutable, so current++ in RangeTo and RowToken + 1u in TypeDefRow
            // both produce new tokens.
            return token + 1;
        }

        /// <summary>
        /// Subtracts an offset from a token.
        /// </summary>
        /// <param name="token">The first token.</param>
        /// <param name="i">The offset.</param>
        /// <returns>The new token value.</returns>
        public static TypeDefToken operator -(TypeDefToken token, uint i)
        {
            // In an unchecked context, subtracting past 0 wraps to a huge value rather than
            // throwing.
            return new TypeDefToken(token.Skimmer, token.Value - i);
        }

        /// <summary>
        /// Decrements a token by one.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <returns>The token after decrementing by one.</returns>
        public static TypeDefToken operator --(TypeDefToken token)
        {
            return token - 1;
        }

        /// <summary>
        /// Gets the tokens from the current token to <paramref name="stopToken" />, inclusive at both ends.
        /// </summary>
        /// <param name="stopToken">The token to stop at.</param>
        /// <returns>The range of tokens.</returns>
        public IEnumerable<TypeDefToken> RangeTo(TypeDefToken stopToken)
        {
            // Runs lazily, only when enumerated. It is empty when stopToken is below this token,
            // and only Value is compared.
            for (var current = this; current <= stopToken; current++)
            {
                yield return current;
            }
        }
    }
}
