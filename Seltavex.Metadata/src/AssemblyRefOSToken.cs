using System;
using System.Collections.Generic;

namespace Seltavex.Metadata
{
    /// <summary>
    ///  Represents a token to a row in the AssemblyRefOS table
    /// </summary>
    public readonly struct AssemblyRefOSToken : IEquatable<AssemblyRefOSToken>
    {
        /// <summary>
        /// Creates a new token
        /// </summary>
        /// <param name="skimmer">The parent skimmer</param>
        /// <param name="value">The integer token value</param>
        public AssemblyRefOSToken(MDSkimmer skimmer, uint value)
        {
            // The skimmer is stored unchecked; hashing, equality and GetRow all depend on it being
            // non-null.
            Skimmer = skimmer;
            // Value is the bare row number in the AssemblyRefOS table, without the table byte.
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
        /// Gets a row from a location in the AssemblyRefOS table
        /// </summary>
        /// <returns>The row</returns>
        public AssemblyRefOSRow GetRow() => Skimmer.GetAssemblyRefOS(this);

        /// <summary>
        /// Converts this token to a raw IL token
        /// </summary>
        /// <returns>The IL token</returns>
        public uint ToRawILToken() => Value | (uint)TableIndex.AssemblyRefOS << 24;
        /// <summary>
        /// Converts a raw IL token to a token
        /// </summary>
        /// <param name="skimmer">The skimmer to attach to the token</param>
        /// <param name="rawToken">The IL token</param>
        /// <returns>The token</returns>
        public static AssemblyRefOSToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
        {
            // Table byte 0x25 selects AssemblyRefOS; a token from any other table throws here.
            if((rawToken & 0xFF000000) != (uint)TableIndex.AssemblyRefOS << 24)
            {
                throw new InvalidOperationException("The token is not of the right type");
            }

            // Keeps the low 24 bits, so raw 0x25000010 gives Value 16.
            return new AssemblyRefOSToken(skimmer, rawToken & 0xFFFFFF);
        }
        /// <summary>
        /// Calculates a hash code for this value
        /// </summary>
        public override int GetHashCode() => Skimmer.GetHashCode() ^ (int)Value;

        /// <inheritdoc/>
        [Obsolete("Use FastEquals")]
        public bool Equals(AssemblyRefOSToken other) => this.FastEquals(other);

        /// <inheritdoc/>
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other) => other is AssemblyRefOSToken token ? this.FastEquals(token) : false;

        /// <summary>
        /// Validates that this value is semantically valid within the parent file.
        /// This will throw a <see cref="InvalidTokenException"/> if it is invalid and
        /// <see cref="MDSkimmer.ValidateTokens"/> is set. Otherwise nothing happens.
        /// </summary>
        public void Validate()
        {
            // Values up to the row count pass, so one past the last row throws; 0 is never
            // rejected.
            if(Skimmer.ValidateTokens && Value > Skimmer.GetRowCount(TableIndex.AssemblyRefOS))
            {
                throw new InvalidTokenException($"AssemblyRefOSToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.AssemblyRefOS)}.");
            }
        }

        /// <summary>
        /// Two tokens with the same value from different skimmers print the same text.
        /// </summary>
        public override string ToString() => $"AssemblyRefOSToken: {Value}";

        /// <summary>
        /// Determines if this token is equal to another token without any validation of skimmer.
        /// </summary>
        /// <param name="other">The token to check for equality to</param>
        /// <returns>true if the token values are equal, otherwise false</returns>
        public bool FastEquals(in AssemblyRefOSToken other) => FastEquals(this, other);
        /// <summary>
        /// Determines if this token is equal to another token without any validation of skimmer.
        /// </summary>
        /// <param name="token1">The first token to check equality</param>
        /// <param name="token2">The second token to check equality</param>
        /// <returns>true if the token values are equal, otherwise false</returns>
        public static bool FastEquals(in AssemblyRefOSToken token1, in AssemblyRefOSToken token2) => token1.Value == token2.Value && token1.Skimmer == token2.Skimmer;

        /// <summary>
        /// Determines if two token values are equal.
        /// </summary>
        [Obsolete("Use FastEquals")]
        public static bool operator ==(AssemblyRefOSToken token1, AssemblyRefOSToken token2) => FastEquals(token1, token2);
        /// <summary>
        /// Determines if two token values are not equal.
        /// </summary>
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(AssemblyRefOSToken token1, AssemblyRefOSToken token2) => !FastEquals(token1, token2);


        /// <summary>
        /// Ordering uses Value alone, without the skimmer check that FastEquals makes.
        /// </summary>
        public static bool operator <(AssemblyRefOSToken token1, AssemblyRefOSToken token2) => token1.Value < token2.Value;
        public static bool operator <=(AssemblyRefOSToken token1, AssemblyRefOSToken token2) => token1.Value <= token2.Value;

        public static bool operator >(AssemblyRefOSToken token1, AssemblyRefOSToken token2) => token1.Value > token2.Value;
        public static bool operator >=(AssemblyRefOSToken token1, AssemblyRefOSToken token2) => token1.Value >= token2.Value;


        /// <summary>
        /// Wraps on uint overflow; the skimmer of the left operand is kept.
        /// </summary>
        public static AssemblyRefOSToken operator +(AssemblyRefOSToken token, uint i)
            => new AssemblyRefOSToken(token.Skimmer, token.Value + i);
        public static AssemblyRefOSToken operator ++(AssemblyRefOSToken token)
            => token + 1;
        /// <summary>
        /// 0 minus 1 wraps to 0xFFFFFFFF rather than throwing.
        /// </summary>
        public static AssemblyRefOSToken operator -(AssemblyRefOSToken token, uint i)
            => new AssemblyRefOSToken(token.Skimmer, token.Value - i);
        public static AssemblyRefOSToken operator --(AssemblyRefOSToken token)
            => token - 1;

        public IEnumerable<AssemblyRefOSToken> RangeTo(AssemblyRefOSToken stopToken)
        {
            // Inclusive range: from 5 to 5 yields one token. A lower stop yields none, and a stop
            // of uint.MaxValue never ends.
            for(var i = this; i <= stopToken; i++)
            {
                yield return i;
            }
        }
    }
}
