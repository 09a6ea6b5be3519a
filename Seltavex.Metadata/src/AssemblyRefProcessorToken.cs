using System;
using System.Collections.Generic;

namespace Seltavex.Metadata
{
    /// <summary>
    ///  Represents a token to a row in the AssemblyRefProcessor table
    /// </summary>
    public readonly struct AssemblyRefProcessorToken : IEquatable<AssemblyRefProcessorToken>
    {
        /// <summary>
        /// Creates a new token
        /// </summary>
        /// <param name="skimmer">The parent skimmer</param>
        /// <param name="value">The integer token value</param>
        public AssemblyRefProcessorToken(MDSkimmer skimmer, uint value)
        {
            // The skimmer is stored unchecked; every lookup, hash and equality test depends on it.
            Skimmer = skimmer;
            // Value is the bare row number in the AssemblyRefProcessor table, with no table byte.
            Value = value;
        }

        /// <summary>
        /// The parent skimmer
        /// </summary>
        public MDSkimmer Skimmer { get; }

        /// <summary>
        /// The integer token value
        /// </summary>
        public uint Value { get; }
      
        /// <summary>
        /// Gets a row from a location in the AssemblyRefProcessor table
        /// </summary>
        /// <returns>The row</returns>
        public AssemblyRefProcessorRow GetRow() => Skimmer.GetAssemblyRefProcessor(this);

        /// <summary>
        /// Converts this token to a raw IL token
        /// </summary>
        /// <returns>The IL token</returns>
        public uint ToRawILToken() => Value | (uint)TableIndex.AssemblyRefProcessor << 24;
        /// <summary>
        /// Converts a raw IL token to a token
        /// </summary>
        /// <param name="skimmer">The skimmer to attach to the token</param>
        /// <param name="rawToken">The IL token</param>
        /// <returns>The token</returns>
        public static AssemblyRefProcessorToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
        {
            // Table byte 0x24 selects AssemblyRefProcessor; any other top byte throws.
            if((rawToken & 0xFF000000) != (uint)TableIndex.AssemblyRefProcessor << 24)
            {
                throw new InvalidOperationException("The token is not of the right type");
            }

            // Keeps the low 24 bits, so raw 0x24000002 gives Value 2.
            return new AssemblyRefProcessorToken(skimmer, rawToken & 0xFFFFFF);
        }
        /// <summary>
        /// Calculates a hash code for this value
        /// </summary>
        public override int GetHashCode() => Skimmer.GetHashCode() ^ (int)Value;

        /// <inheritdoc/>
        [Obsolete("Use FastEquals")]
        public bool Equals(AssemblyRefProcessorToken other) => this.FastEquals(other);

        /// <inheritdoc/>
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other) => other is AssemblyRefProcessorToken token ? this.FastEquals(token) : false;

        /// <summary>
        /// Validates that this value is semantically valid within the parent file.
        /// This will throw a <see cref="InvalidTokenException"/> if it is invalid and
        /// <see cref="MDSkimmer.ValidateTokens"/> is set. Otherwise nothing happens.
        /// </summary>
        public void Validate()
        {
            // Accepts Value up to the row count; with 0 rows, only Value 0 passes.
            if(Skimmer.ValidateTokens && Value > Skimmer.GetRowCount(TableIndex.AssemblyRefProcessor))
            {
                throw new InvalidTokenException($"AssemblyRefProcessorToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.AssemblyRefProcessor)}.");
            }
        }

        /// <summary>
        /// Shows only the row number; the owning skimmer is not included.
        /// </summary>
        public override string ToString() => $"AssemblyRefProcessorToken: {Value}";

        /// <summary>
        /// Determines if this token is equal to another token without any validation of skimmer.
        /// </summary>
        /// <param name="other">The token to check for equality to</param>
        /// <returns>true if the token values are equal, otherwise false</returns>
        public bool FastEquals(in AssemblyRefProcessorToken other) => FastEquals(this, other);
        /// <summary>
        /// Determines if this token is equal to another token without any validation of skimmer.
        /// </summary>
        /// <param name="token1">The first token to check equality</param>
        /// <param name="token2">The second token to check equality</param>
        /// <returns>true if the token values are equal, otherwise false</returns>
        public static bool FastEquals(in AssemblyRefProcessorToken token1, in AssemblyRefProcessorToken token2) => token1.Value == token2.Value && token1.Skimmer == token2.Skimmer;

        /// <summary>
        /// Determines if two token values are equal.
        /// </summary>
        [Obsolete("Use FastEquals")]
        public static bool operator ==(AssemblyRefProcessorToken token1, AssemblyRefProcessorToken token2) => FastEquals(token1, token2);
        /// <summary>
        /// Determines if two token values are not equal.
        /// </summary>
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(AssemblyRefProcessorToken token1, AssemblyRefProcessorToken token2) => !FastEquals(token1, token2);


        /// <summary>
        /// Compares values only and ignores the skimmer, while FastEquals also requires the same
        /// skimmer.
        /// </summary>
        public static bool operator <(AssemblyRefProcessorToken token1, AssemblyRefProcessorToken token2) => token1.Value < token2.Value;
        public static bool operator <=(AssemblyRefProcessorToken token1, AssemblyRefProcessorToken token2) => token1.Value <= token2.Value;

        public static bool operator >(AssemblyRefProcessorToken token1, AssemblyRefProcessorToken token2) => token1.Value > token2.Value;
        public static bool operator >=(AssemblyRefProcessorToken token1, AssemblyRefProcessorToken token2) => token1.Value >= token2.Value;


        /// <summary>
        /// Unsigned addition wraps on overflow; the left token's skimmer is kept.
        /// </summary>
        public static AssemblyRefProcessorToken operator +(AssemblyRefProcessorToken token, uint i)
            => new AssemblyRefProcessorToken(token.Skimmer, token.Value + i);
        public static AssemblyRefProcessorToken operator ++(AssemblyRefProcessorToken token)
            => token + 1;
        /// <summary>
        /// Going below zero wraps round to a large value rather than throwing.
        /// </summary>
        public static AssemblyRefProcessorToken operator -(AssemblyRefProcessorToken token, uint i)
            => new AssemblyRefProcessorToken(token.Skimmer, token.Value - i);
        public static AssemblyRefProcessorToken operator --(AssemblyRefProcessorToken token)
            => token - 1;

        public IEnumerable<AssemblyRefProcessorToken> RangeTo(AssemblyRefProcessorToken stopToken)
        {
            // Yields every token from this one to stopToken inclusive; nothing if stop is lower;
            // no end if stop is uint.MaxValue.
            for(var i = this; i <= stopToken; i++)
            {
                yield return i;
            }
        }
    }
}
