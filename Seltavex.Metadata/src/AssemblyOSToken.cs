using System;
using System.Collections.Generic;

namespace Seltavex.Metadata
{
    /// <summary>
    ///  Represents a token to a row in the AssemblyOS table
    /// </summary>
    public readonly struct AssemblyOSToken : IEquatable<AssemblyOSToken>
    {
        /// <summary>
        /// Creates a new token
        /// </summary>
        /// <param name="skimmer">The parent skimmer</param>
        /// <param name="value">The integer token value</param>
        public AssemblyOSToken(MDSkimmer skimmer, uint value)
        {
            // The skimmer is stored as given; hashing, equality and row lookup all call through
            // it, so a token built with a null skimmer fails on first use.
            Skimmer = skimmer;
            // Value is the row number in the AssemblyOS table without the table byte;
            // FromRawILToken keeps only the low 24 bits.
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
        /// Gets a row from a location in the AssemblyOS table
        /// </summary>
        /// <returns>The row</returns>
        public AssemblyOSRow GetRow() => Skimmer.GetAssemblyOS(this);

        /// <summary>
        /// Converts this token to a raw IL token
        /// </summary>
        /// <returns>The IL token</returns>
        public uint ToRawILToken() => Value | (uint)TableIndex.AssemblyOS << 24;
        /// <summary>
        /// Converts a raw IL token to a token
        /// </summary>
        /// <param name="skimmer">The skimmer to attach to the token</param>
        /// <param name="rawToken">The IL token</param>
        /// <returns>The token</returns>
        public static AssemblyOSToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
        {
            // The top byte of a raw token names its table; 0x22 selects AssemblyOS, so any other
            // table byte is rejected here before the row number is taken.
            if((rawToken & 0xFF000000) != (uint)TableIndex.AssemblyOS << 24)
            {
                throw new InvalidOperationException("The token is not of the right type");
            }

            // Masking keeps the low 24 bits, so raw 0x22000005 gives Value 5.
            return new AssemblyOSToken(skimmer, rawToken & 0xFFFFFF);
        }
        /// <summary>
        /// Calculates a hash code for this value
        /// </summary>
        public override int GetHashCode() => Skimmer.GetHashCode() ^ (int)Value;

        /// <inheritdoc/>
        [Obsolete("Use FastEquals")]
        public bool Equals(AssemblyOSToken other) => this.FastEquals(other);

        /// <inheritdoc/>
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other) => other is AssemblyOSToken token ? this.FastEquals(token) : false;

        /// <summary>
        /// Validates that this value is semantically valid within the parent file.
        /// This will throw a <see cref="InvalidTokenException"/> if it is invalid and
        /// <see cref="MDSkimmer.ValidateTokens"/> is set. Otherwise nothing happens.
        /// </summary>
        public void Validate()
        {
            // The check allows Value up to the row count, so with 4 rows a Value of 5 or more
            // throws. Value 0 is never rejected here.
            if(Skimmer.ValidateTokens && Value > Skimmer.GetRowCount(TableIndex.AssemblyOS))
            {
                throw new InvalidTokenException($"AssemblyOSToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.AssemblyOS)}.");
            }
        }

        /// <summary>
        /// Equal values from different skimmers print the same text, so this string alone does not
        /// identify a token.
        /// </summary>
        public override string ToString() => $"AssemblyOSToken: {Value}";

        /// <summary>
        /// Determines if this token is equal to another token without any validation of skimmer.
        /// </summary>
        /// <param name="other">The token to check for equality to</param>
        /// <returns>true if the token values are equal, otherwise false</returns>
        public bool FastEquals(in AssemblyOSToken other) => FastEquals(this, other);
        /// <summary>
        /// Determines if this token is equal to another token without any validation of skimmer.
        /// </summary>
        /// <param name="token1">The first token to check equality</param>
        /// <param name="token2">The second token to check equality</param>
        /// <returns>true if the token values are equal, otherwise false</returns>
        public static bool FastEquals(in AssemblyOSToken token1, in AssemblyOSToken token2) => token1.Value == token2.Value && token1.Skimmer == token2.Skimmer;

        /// <summary>
        /// Determines if two token values are equal.
        /// </summary>
        [Obsolete("Use FastEquals")]
        public static bool operator ==(AssemblyOSToken token1, AssemblyOSToken token2) => FastEquals(token1, token2);
        /// <summary>
        /// Determines if two token values are not equal.
        /// </summary>
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(AssemblyOSToken token1, AssemblyOSToken token2) => !FastEquals(token1, token2);


        /// <summary>
        /// Ordering compares only Value and ignores the skimmer, unlike FastEquals, which also
        /// requires the same skimmer.
        /// </summary>
        public static bool operator <(AssemblyOSToken token1, AssemblyOSToken token2) => token1.Value < token2.Value;
        public static bool operator <=(AssemblyOSToken token1, AssemblyOSToken token2) => token1.Value <= token2.Value;

        public static bool operator >(AssemblyOSToken token1, AssemblyOSToken token2) => token1.Value > token2.Value;
        public static bool operator >=(AssemblyOSToken token1, AssemblyOSToken token2) => token1.Value >= token2.Value;


        /// <summary>
        /// The sum wraps on uint overflow, and the result keeps the left token's skimmer.
        /// </summary>
        public static AssemblyOSToken operator +(AssemblyOSToken token, uint i)
            => new AssemblyOSToken(token.Skimmer, token.Value + i);
        public static AssemblyOSToken operator ++(AssemblyOSToken token)
            => token + 1;
        /// <summary>
        /// Subtracting past zero wraps to a large value, so 0 minus 1 gives 0xFFFFFFFF.
        /// </summary>
        public static AssemblyOSToken operator -(AssemblyOSToken token, uint i)
            => new AssemblyOSToken(token.Skimmer, token.Value - i);
        public static AssemblyOSToken operator --(AssemblyOSToken token)
            => token - 1;

        public IEnumerable<AssemblyOSToken> RangeTo(AssemblyOSToken stopToken)
        {
            // Both ends are inclusive: from 2 to 4 yields 2, 3 and 4. A stop token below the start
            // yields nothing. A stop of uint.MaxValue never ends, because the counter wraps back
            // to 0.
            for(var i = this; i <= stopToken; i++)
            {
                yield return i;
            }
        }
    }
}
