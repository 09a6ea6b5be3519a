using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using static System.Console;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Represents a token for a <see cref="ModuleRow"/> which can be read from a <see cref="ModuleToken"/>.
    /// </summary>
    public readonly struct ModuleToken : IEquatable<ModuleToken>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleToken"/> struct.
        /// </summary>
        /// <param name="skimmer">The <see cref="MDSkimmer"/> the row exists inside of.</param>
        /// <param name="value">The metadata token value.</param>
        public ModuleToken(MDSkimmer skimmer, uint value)
        {
            // The value is stored as given with no range check. Validate checks it against the
            // Module row count when the skimmer asks for that.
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
        /// <returns>The <see cref="ModuleRow"/>.</returns>
        public ModuleRow GetRow() => Skimmer.GetModule(this);

        /// <summary>
        /// Gets a <see cref="HasCustomAttributeToken"/> by combining
        /// the <see cref="Value"/> of a <see cref="ModuleToken"/> with the
        /// tag of <see cref="TableIndex.Module"/>.
        /// </summary>
        /// <returns>The composite <see cref="HasCustomAttributeToken"/>.</returns>
        public HasCustomAttributeToken ToHasCustomAttributeToken()
        {
            // HasCustomAttribute coded index: the row goes in the bits above a 5-bit tag, and
            // Module's tag is 7. For example, row 1 becomes (1 << 5) | 7 = 39. Rows need to fit in
            // 27 bits, or the shift drops their top bits.
            var morph = Value << 5;
            morph |= 7u;
            return new HasCustomAttributeToken(Skimmer, morph);
        }

        /// <summary>
        /// Gets a <see cref="ResolutionScopeToken"/> by combining
        /// the <see cref="Value"/> of a <see cref="ModuleToken"/> with the
        /// tag of <see cref="TableIndex.Module"/>.
        /// </summary>
        /// <returns>The composite <see cref="ResolutionScopeToken"/>.</returns>
        public ResolutionScopeToken ToResolutionScopeToken()
        {
            // ResolutionScope coded index: 2-bit tag, and Module's tag is 0, so the result is the
            // row times four. For example, row 1 becomes 4.
            var morph = (Value << 2);
            morph |= 0u;
            return new ResolutionScopeToken(Skimmer, morph);
        }

        /// <summary>
        /// Gets the uncomposited raw IL token from a <see cref="ModuleToken"/>.
        /// </summary>
        /// <returns>The raw IL token.</returns>
        public uint ToRawILToken()
        {
            // The Module table number is 0x00, so the top byte stays zero and the raw token equals
            // Value. For example, row 1 gives 0x00000001.
            return Value | (uint)TableIndex.Module << 24;
        }

        /// <summary>
        /// Attempts to create a <see cref="ModuleToken"/> from a raw IL token.
        /// </summary>
        /// <param name="skimmer">The <see cref="MDSkimmer"/> the token exists inside of.</param>
        /// <param name="rawToken">The raw IL token.</param>
        /// <returns>The <see cref="ModuleToken"/> for the IL Token.</returns>
        /// <exception cref="InvalidOperationException">The token is not of the right type.</exception>
        public static ModuleToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
        {
            // Any nonzero top byte names another table and is refused. The low 24 bits are the
            // row. For example, 0x00000001 gives row 1, and 0x01000001 throws.
            if ((rawToken & 0xFF000000) != (uint)TableIndex.Module << 24)
            {
                throw new InvalidOperationException("The token is not of the right type");
            }
            return new ModuleToken(skimmer, rawToken & 0x00FFFFFF);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Uses the same two fields as FastEquals, so equal tokens hash alike. A default token
            // has a null Skimmer and throws here.
            return Skimmer.GetHashCode() ^ (int)Value;
        }

        /// <inheritdoc />
        [Obsolete("Use FastEquals")]
        public bool Equals(ModuleToken other)
        {
            return FastEquals(other);
        }

        /// <inheritdoc />
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other)
        {
            // Null or a value of another type is simply not equal, not an error.
            if (!(other is ModuleToken token))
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
                if ((Value) > (Skimmer.GetRowCount(TableIndex.Module)))
                {
                    throw new InvalidTokenException($"ModuleToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.Module)}.");
                }
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return $"ModuleToken: {Value}";
        }

        /// <summary>
        /// Performs an equality check against this token and another token, by reference.
        /// </summary>
        /// <param name="other">The other token to compare to.</param>
        /// <returns><see langword="true" /> if the objects are equal, otherwise <see langword="false" />.</returns>
        public bool FastEquals(in ModuleToken other)
        {
            return ModuleToken.FastEquals(this, other);
        }

        /// <summary>
        /// Compares two <see cref="ModuleToken" /> instances using their backing value and skimmer.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns><see langword="true" /> if the objects are equal, otherwise <see langword="false" />.</returns>
        public static bool FastEquals(in ModuleToken token1, in ModuleToken token2)
        {
            // Both the row and the skimmer have to match, so the same row number from two skimmers
            // is unequal.
            return token1.Value == token2.Value && token1.Skimmer == token2.Skimmer;
        }

        /// <summary>
        /// Determines whether two metadata tokens are equal.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns><see langword="true"/> if the objects are equal, otherwise <see langword="false"/>.</returns>
        [Obsolete("Use FastEquals")]
        public static bool operator ==(ModuleToken token1, ModuleToken token2)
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
        public static bool operator !=(ModuleToken token1, ModuleToken token2)
        {
            return !FastEquals(token1, token2);
        }

        /// <summary>
        /// Determines whether one metadata token is less than another.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns><see langword="true"/> if token1 is less than token2, otherwise <see langword="false"/>.</returns>
        public static bool operator <(ModuleToken token1, ModuleToken token2)
        {
            // Ordering looks at Value only and ignores Skimmer, so <= and >= can hold for tokens
            // that FastEquals calls unequal.
            return token1.Value < token2.Value;
        }

        /// <summary>
        /// Determines whether one metadata token is less than or equal to another.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns><see langword="true"/> if token1 is less than or equal to token2, otherwise <see langword="false"/>.</returns>
        public static bool operator <=(ModuleToken token1, ModuleToken token2)
        {
            return token1.Value <= token2.Value;
        }

        /// <summary>
        /// Determines whether one metadata token is greater than another.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns><see langword="true"/> if token1 is greater than token2, otherwise <see langword="false"/>.</returns>
        public static bool operator >(ModuleToken token1, ModuleToken token2)
        {
            return token1.Value > token2.Value;
        }

        /// <summary>
        /// Determines whether one metadata token is greater than or equal to another.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns><see langword="true"/> if token1 is greater than or equal to token2, otherwise <see langword="false"/>.</returns>
        public static bool operator >=(ModuleToken token1, ModuleToken token2)
        {
            return token1.Value >= token2.Value;
        }

        /// <summary>
        /// Adds an offset to a token.
        /// </summary>
        /// <param name="token">The first token.</param>
        /// <param name="i">The offset.</param>
        /// <returns>The new token value.</returns>
        public static ModuleToken operator +(ModuleToken token, uint i)
        {
            // Returns a new token on the same skimmer. The struct is never changed in place.
            return new ModuleToken(token.Skimmer, token.Value + i);
        }

        /// <summary>
        /// Increments a token by one.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <returns>The token after incrementing by one.</returns>
        public static ModuleToken operator ++(ModuleToken token)
        {
            // Because the struct is immutable, current++ in RangeTo replaces the loop variable
            // with this new token.
            return token + 1;
        }

        /// <summary>
        /// Subtracts an offset from a token.
        /// </summary>
        /// <param name="token">The first token.</param>
        /// <param name="i">The offset.</param>
        /// <returns>The new token value.</returns>
        public static ModuleToken operator -(ModuleToken token, uint i)
        {
            // In an unchecked context, subtracting past 0 wraps to a huge value rather than
            // throwing.
            return new ModuleToken(token.Skimmer, token.Value - i);
        }

        /// <summary>
        /// Decrements a token by one.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <returns>The token after decrementing by one.</returns>
        public static ModuleToken operator --(ModuleToken token)
        {
            return token - 1;
        }

        /// <summary>
        /// Gets the tokens from the current token to <paramref name="stopToken" />, inclusive at both ends.
        /// </summary>
        /// <param name="stopToken">The token to stop at.</param>
        /// <returns>The range of tokens.</returns>
        public IEnumerable<ModuleToken> RangeTo(ModuleToken stopToken)
        {
            // Runs lazily, only when enumerated. It is empty when stopToken is below this token,
            // and the comparison uses Value only.
            for (var current = this; current <= stopToken; current++)
            {
                yield return current;
            }
        }
    }
}
