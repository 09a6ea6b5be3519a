using System;
using System.Collections.Generic;
using System.Linq;
using static System.Console;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Represents a token for a <see cref="TypeRefRow"/> which can be read from a <see cref="TypeRefToken"/>.
    /// </summary>
    public readonly struct TypeRefToken : IEquatable<TypeRefToken>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TypeRefToken"/> struct.
        /// </summary>
        /// <param name="skimmer">The <see cref="MDSkimmer"/> the row exists inside of.</param>
        /// <param name="value">The metadata token value.</param>
        public TypeRefToken(MDSkimmer skimmer, uint value)
        {
            // Stored as given with no range check. Validate checks it against the TypeRef row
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
        /// <returns>The <see cref="TypeRefRow"/>.</returns>
        public TypeRefRow GetRow() => Skimmer.GetTypeRef(this);

        /// <summary>
        /// Gets a <see cref="TypeDefOrRefToken"/> by combining
        /// the <see cref="Value"/> of a <see cref="TypeRefToken"/> with the
        /// tag of <see cref="TableIndex.TypeRef"/>.
        /// </summary>
        /// <returns>The composite <see cref="TypeDefOrRefToken"/>.</returns>
        public TypeDefOrRefToken ToTypeDefOrRefToken()
        {
            // TypeDefOrRef coded index: 2-bit tag, and TypeRef's tag is 1. For example, row 3
            // becomes (3 << 2) | 1 = 13.
            var morph = (Value << 2);
            morph |= 1u;
            return new TypeDefOrRefToken(Skimmer, morph);
        }

        /// <summary>
        /// Gets a <see cref="HasCustomAttributeToken"/> by combining
        /// the <see cref="Value"/> of a <see cref="TypeRefToken"/> with the
        /// tag of <see cref="TableIndex.TypeRef"/>.
        /// </summary>
        /// <returns>The composite <see cref="HasCustomAttributeToken"/>.</returns>
        public HasCustomAttributeToken ToHasCustomAttributeToken()
        {
            // HasCustomAttribute coded index: 5-bit tag, and TypeRef's tag is 2. For example, row
            // 3 becomes (3 << 5) | 2 = 98. Rows wider than 27 bits lose their top bits in the
            // shift.
            var morph = Value << 5;
            morph |= 2u;
            return new HasCustomAttributeToken(Skimmer, morph);
        }

        /// <summary>
        /// Gets a <see cref="MemberRefParentToken"/> by combining
        /// the <see cref="Value"/> of a <see cref="TypeRefToken"/> with the
        /// tag of <see cref="TableIndex.TypeRef"/>.
        /// </summary>
        /// <returns>The composite <see cref="MemberRefParentToken"/>.</returns>
        public MemberRefParentToken ToMemberRefParentToken()
        {
            // MemberRefParent coded index: 3-bit tag, and TypeRef's tag is 1. For example, row 3
            // becomes (3 << 3) | 1 = 25.
            var morph = (Value << 3);
            morph |= 1u;
            return new MemberRefParentToken(Skimmer, morph);
        }

        /// <summary>
        /// Gets a <see cref="ResolutionScopeToken"/> by combining
        /// the <see cref="Value"/> of a <see cref="TypeRefToken"/> with the
        /// tag of <see cref="TableIndex.TypeRef"/>.
        /// </summary>
        /// <returns>The composite <see cref="ResolutionScopeToken"/>.</returns>
        public ResolutionScopeToken ToResolutionScopeToken()
        {
            // ResolutionScope coded index: 2-bit tag, and TypeRef's tag is 3. For example, row 3
            // becomes (3 << 2) | 3 = 15.
            var morph = (Value << 2);
            morph |= 3u;
            return new ResolutionScopeToken(Skimmer, morph);
        }

        /// <summary>
        /// Gets the uncomposited raw IL token from a <see cref="TypeRefToken"/>.
        /// </summary>
        /// <returns>The raw IL token.</returns>
        public uint ToRawILToken()
        {
            // The TypeRef table number 0x01 goes in the top byte. For example, row 3 gives
            // 0x01000003.
            return Value | (uint)TableIndex.TypeRef << 24;
        }

        /// <summary>
        /// Attempts to create a <see cref="TypeRefToken"/> from a raw IL token.
        /// </summary>
        /// <param name="skimmer">The <see cref="MDSkimmer"/> the token exists inside of.</param>
        /// <param name="rawToken">The raw IL token.</param>
        /// <returns>The <see cref="TypeRefToken"/> for the IL Token.</returns>
        /// <exception cref="InvalidOperationException">The token is not of the right type.</exception>
        public static TypeRefToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
        {
            // The top byte has to be exactly 0x01; anything else names another table and throws.
            // For example, 0x01000003 gives row 3.
            if ((rawToken & 0xFF000000) != (uint)TableIndex.TypeRef << 24)
            {
                throw new InvalidOperationException("The token is not of the right type");
            }
            return new TypeRefToken(skimmer, rawToken & 0x00FFFFFF);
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
        public bool Equals(TypeRefToken other)
        {
            return FastEquals(other);
        }

        /// <inheritdoc />
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other)
        {
            // Null or a value of another type is not equal, rather than an error.
            if (!(other is TypeRefToken token))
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
                if ((Value) > (Skimmer.GetRowCount(TableIndex.TypeRef)))
                {
                    throw new InvalidTokenException($"TypeRefToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.TypeRef)}.");
                }
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return $"TypeRefToken: {Value}";
        }

        /// <summary>
        /// Performs an equality check against this token and another token, by reference.
        /// </summary>
        /// <param name="other">The other token to compare to.</param>
        /// <returns><see langword="true" /> if the objects are equal, otherwise <see langword="false" />.</returns>
        public bool FastEquals(in TypeRefToken other)
        {
            return TypeRefToken.FastEquals(this, other);
        }

        /// <summary>
        /// Compares two <see cref="TypeRefToken" /> instances using their backing value and skimmer.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns><see langword="true" /> if the objects are equal, otherwise <see langword="false" />.</returns>
        public static bool FastEquals(in TypeRefToken token1, in TypeRefToken token2)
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
        public static bool operator ==(TypeRefToken token1, TypeRefToken token2)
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
        public static bool operator !=(TypeRefToken token1, TypeRefToken token2)
        {
            return !FastEquals(token1, token2);
        }

        /// <summary>
        /// Determines whether one metadata token is less than another.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns><see langword="true"/> if token1 is less than token2, otherwise <see langword="false"/>.</returns>
        public static bool operator <(TypeRefToken token1, TypeRefToken token2)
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
        public static bool operator <=(TypeRefToken token1, TypeRefToken token2)
        {
            return token1.Value <= token2.Value;
        }

        /// <summary>
        /// Determines whether one metadata token is greater than another.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns><see langword="true"/> if token1 is greater than token2, otherwise <see langword="false"/>.</returns>
        public static bool operator >(TypeRefToken token1, TypeRefToken token2)
        {
            return token1.Value > token2.Value;
        }

        /// <summary>
        /// Determines whether one metadata token is greater than or equal to another.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns><see langword="true"/> if token1 is greater than or equal to token2, otherwise <see langword="false"/>.</returns>
        public static bool operator >=(TypeRefToken token1, TypeRefToken token2)
        {
            return token1.Value >= token2.Value;
        }

        /// <summary>
        /// Adds an offset to a token.
        /// </summary>
        /// <param name="token">The first token.</param>
        /// <param name="i">The offset.</param>
        /// <returns>The new token value.</returns>
        public static TypeRefToken operator +(TypeRefToken token, uint i)
        {
            // Returns a new token on the same skimmer. The struct is never changed in place.
            return new TypeRefToken(token.Skimmer, token.Value + i);
        }

        /// <summary>
        /// Increments a token by one.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <returns>The token after incrementing by one.</returns>
        public static TypeRefToken operator ++(TypeRefToken token)
        {
            // The struct is immutable, so current++ in RangeTo replaces the loop variable with
            // this result.
            return token + 1;
        }

        /// <summary>
        /// Subtracts an offset from a token.
        /// </summary>
        /// <param name="token">The first token.</param>
        /// <param name="i">The offset.</param>
        /// <returns>The new token value.</returns>
        public static TypeRefToken operator -(TypeRefToken token, uint i)
        {
            // In an unchecked context, subtracting past 0 wraps to a huge value rather than
            // throwing.
            return new TypeRefToken(token.Skimmer, token.Value - i);
        }

        /// <summary>
        /// Decrements a token by one.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <returns>The token after decrementing by one.</returns>
        public static TypeRefToken operator --(TypeRefToken token)
        {
            return token - 1;
        }

        /// <summary>
        /// Gets the tokens from the current token to <paramref name="stopToken" />, inclusive at both ends.
        /// </summary>
        /// <param name="stopToken">The token to stop at.</param>
        /// <returns>The range of tokens.</returns>
        public IEnumerable<TypeRefToken> RangeTo(TypeRefToken stopToken)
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
