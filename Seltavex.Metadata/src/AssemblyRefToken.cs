using System;
using System.Collections.Generic;

namespace Seltavex.Metadata
{
    /// <summary>
    ///  Represents a token to a row in the AssemblyRef table
    /// </summary>
    public readonly struct AssemblyRefToken : IEquatable<AssemblyRefToken>
    {
        /// <summary>
        /// Creates a new token
        /// </summary>
        /// <param name="skimmer">The parent skimmer</param>
        /// <param name="value">The integer token value</param>
        public AssemblyRefToken(MDSkimmer skimmer, uint value)
        {
            // The skimmer is stored as given; hashing, equality and row lookup all call through
            // it, so a null skimmer fails on first use.
            Skimmer = skimmer;
            // Value is the bare row number in the AssemblyRef table; the coded-index conversions
            // below shift it left and put their tag in the low bits.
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
        /// Gets a row from a location in the AssemblyRef table
        /// </summary>
        /// <returns>The row</returns>
        public AssemblyRefRow GetRow() => Skimmer.GetAssemblyRef(this);

        /// <summary>
        /// Converts this token to a token in the HasCustomAttribute context.
        /// </summary>
        /// <returns>A new token</returns>
        public HasCustomAttributeToken ToHasCustomAttributeToken()
        {
            var tokenVal = Value;
            // HasCustomAttribute uses a 5-bit tag, so the row number moves up five bits. Rows at
            // or above 2^27 lose their high bits in this shift.
            tokenVal <<= 5;
            // Tag 15 marks AssemblyRef in this coded index; row 3 becomes 3 * 32 + 15 = 111.
            tokenVal += 15;
            return new HasCustomAttributeToken(Skimmer, tokenVal);
        }
        /// <summary>
        /// Converts this token to a token in the Implementation context.
        /// </summary>
        /// <returns>A new token</returns>
        public ImplementationToken ToImplementationToken()
        {
            var tokenVal = Value;
            // Implementation uses a 2-bit tag, so the row number moves up two bits.
            tokenVal <<= 2;
            // Tag 1 marks AssemblyRef among the Implementation targets; row 3 becomes 3 * 4 + 1 =
            // 13.
            tokenVal += 1;
            return new ImplementationToken(Skimmer, tokenVal);
        }
        /// <summary>
        /// Converts this token to a token in the ResolutionScope context.
        /// </summary>
        /// <returns>A new token</returns>
        public ResolutionScopeToken ToResolutionScopeToken()
        {
            var tokenVal = Value;
            // ResolutionScope also uses a 2-bit tag; the two must not be mixed up, because only
            // the tag differs.
            tokenVal <<= 2;
            // Tag 2 marks AssemblyRef among the ResolutionScope targets; row 3 becomes 3 * 4 + 2 =
            // 14.
            tokenVal += 2;
            return new ResolutionScopeToken(Skimmer, tokenVal);
        }
        /// <summary>
        /// Converts this token to a raw IL token
        /// </summary>
        /// <returns>The IL token</returns>
        public uint ToRawILToken() => Value | (uint)TableIndex.AssemblyRef << 24;
        /// <summary>
        /// Converts a raw IL token to a token
        /// </summary>
        /// <param name="skimmer">The skimmer to attach to the token</param>
        /// <param name="rawToken">The IL token</param>
        /// <returns>The token</returns>
        public static AssemblyRefToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
        {
            // Table byte 0x23 selects AssemblyRef; a token for any other table throws rather than
            // being reinterpreted.
            if((rawToken & 0xFF000000) != (uint)TableIndex.AssemblyRef << 24)
            {
                throw new InvalidOperationException("The token is not of the right type");
            }

            // Only the low 24 bits are kept: raw 0x23000007 gives Value 7.
            return new AssemblyRefToken(skimmer, rawToken & 0xFFFFFF);
        }
        /// <summary>
        /// Calculates a hash code for this value
        /// </summary>
        public override int GetHashCode() => Skimmer.GetHashCode() ^ (int)Value;

        /// <inheritdoc/>
        [Obsolete("Use FastEquals")]
        public bool Equals(AssemblyRefToken other) => this.FastEquals(other);

        /// <inheritdoc/>
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other) => other is AssemblyRefToken token ? this.FastEquals(token) : false;

        /// <summary>
        /// Validates that this value is semantically valid within the parent file.
        /// This will throw a <see cref="InvalidTokenException"/> if it is invalid and
        /// <see cref="MDSkimmer.ValidateTokens"/> is set. Otherwise nothing happens.
        /// </summary>
        public void Validate()
        {
            // Values up to the row count pass, so one past the last row throws; Value 0 is never
            // rejected.
            if(Skimmer.ValidateTokens && Value > Skimmer.GetRowCount(TableIndex.AssemblyRef))
            {
                throw new InvalidTokenException($"AssemblyRefToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.AssemblyRef)}.");
            }
        }

        /// <summary>
        /// The text holds only the row number, not the skimmer.
        /// </summary>
        public override string ToString() => $"AssemblyRefToken: {Value}";

        /// <summary>
        /// Determines if this token is equal to another token without any validation of skimmer.
        /// </summary>
        /// <param name="other">The token to check for equality to</param>
        /// <returns>true if the token values are equal, otherwise false</returns>
        public bool FastEquals(in AssemblyRefToken other) => FastEquals(this, other);
        /// <summary>
        /// Determines if this token is equal to another token without any validation of skimmer.
        /// </summary>
        /// <param name="token1">The first token to check equality</param>
        /// <param name="token2">The second token to check equality</param>
        /// <returns>true if the token values are equal, otherwise false</returns>
        public static bool FastEquals(in AssemblyRefToken token1, in AssemblyRefToken token2) => token1.Value == token2.Value && token1.Skimmer == token2.Skimmer;

        /// <summary>
        /// Determines if two token values are equal.
        /// </summary>
        [Obsolete("Use FastEquals")]
        public static bool operator ==(AssemblyRefToken token1, AssemblyRefToken token2) => FastEquals(token1, token2);
        /// <summary>
        /// Determines if two token values are not equal.
        /// </summary>
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(AssemblyRefToken token1, AssemblyRefToken token2) => !FastEquals(token1, token2);


        /// <summary>
        /// Ordering compares only Value; tokens from different skimmers still compare, even though
        /// FastEquals calls them unequal.
        /// </summary>
        public static bool operator <(AssemblyRefToken token1, AssemblyRefToken token2) => token1.Value < token2.Value;
        public static bool operator <=(AssemblyRefToken token1, AssemblyRefToken token2) => token1.Value <= token2.Value;

        public static bool operator >(AssemblyRefToken token1, AssemblyRefToken token2) => token1.Value > token2.Value;
        public static bool operator >=(AssemblyRefToken token1, AssemblyRefToken token2) => token1.Value >= token2.Value;


        /// <summary>
        /// Wraps on uint overflow and keeps the left token's skimmer.
        /// </summary>
        public static AssemblyRefToken operator +(AssemblyRefToken token, uint i)
            => new AssemblyRefToken(token.Skimmer, token.Value + i);
        public static AssemblyRefToken operator ++(AssemblyRefToken token)
            => token + 1;
        /// <summary>
        /// Subtracting past zero wraps to a large value, which Validate then rejects when checking
        /// is on.
        /// </summary>
        public static AssemblyRefToken operator -(AssemblyRefToken token, uint i)
            => new AssemblyRefToken(token.Skimmer, token.Value - i);
        public static AssemblyRefToken operator --(AssemblyRefToken token)
            => token - 1;

        public IEnumerable<AssemblyRefToken> RangeTo(AssemblyRefToken stopToken)
        {
            // Inclusive at both ends: from 1 to 3 yields 1, 2, 3. An earlier stop yields nothing;
            // a stop of uint.MaxValue loops for ever as the counter wraps.
            for(var i = this; i <= stopToken; i++)
            {
                yield return i;
            }
        }
    }
}
