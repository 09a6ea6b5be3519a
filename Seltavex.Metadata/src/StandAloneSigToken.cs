namespace Seltavex.Metadata
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    /// <summary>
    /// A token representing a record in the StandAloneSig table.
    /// </summary>    
    readonly public struct StandAloneSigToken : IEquatable<StandAloneSigToken>
    {
        /// <summary>
        /// Constructs a new instance of the  struct.
        /// </summary >
        /// <param name="skimmer">The <see cref = "MDSkimmer" /> that interprets the metadata for which this token is valid.</param>
        /// <param name="value">The numeric value of the token.</param>
        public StandAloneSigToken(MDSkimmer skimmer, uint value)
        {
            // The skimmer is stored as given and is not checked for null.
            Skimmer = skimmer;
            Value = value;
        }
        /// <summary>
        /// Gets the MDSkimmer instance this token applies to.
        /// </summary>
        public MDSkimmer Skimmer { get; }
        /// <summary>
        /// Gets the numeric value of the token.
        /// </summary>
        public uint Value { get; }
        /// <summary>
        /// Gets the StandAloneSig row that this token points at.
        /// </summary>
        /// <returns></returns>
        public StandAloneSigRow GetRow() => Skimmer.GetStandAloneSig(this);
        /// <summary>
        /// This is a convenience method for converting tokens to the type that HasCustomAttribute coded index represents.
        /// </summary>
        /// <returns></returns>
        public HasCustomAttributeToken ToHasCustomAttributeToken()
        {
            // The row index is shifted left by 5 to leave room for the tag bits. For example, row
            // 2 gives 2 << 5 = 64, and 64 + 11 = 75.
            uint tmpValue = Value << 5;
            // Tag 11 marks a StandAloneSig row within the HasCustomAttribute coded index. Indices
            // at or above 2^27 lose their top bits in the shift.
            tmpValue += 11;
            return new HasCustomAttributeToken(this.Skimmer, tmpValue);
        }
        /// <summary>
        /// Convert the token to an unsigned int that could be treated as an IL token.
        /// </summary>
        /// <returns></returns>
        public uint ToRawILToken()
        {
            // The table number goes in the top byte and the row index in the low 24 bits. A Value
            // wider than 24 bits would corrupt the table byte.
            return (Value | (uint)(TableIndex.StandAloneSig) << 24);
        }
        /// <summary>
        /// Takes an IL token as an unsigned int and turns it into an object.
        /// </summary>
        /// <param name="skimmer"></param>
        /// <param name="rawToken"></param>
        /// <returns></returns>
        public static StandAloneSigToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
        {
            // Only the top byte is compared, so any row index passes.
            if ((rawToken & 0xFF000000) != (uint)(TableIndex.StandAloneSig) << 24)
                throw new InvalidOperationException("The token is not of the right type");
            return new StandAloneSigToken(skimmer, rawToken & 0xFFFFFF);
        }
        /// <summary>
        /// Gets the hashcode for the token.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash mixes in the skimmer so that it stays consistent with FastEquals.
            return Skimmer.GetHashCode() ^ (int)Value;
        }
        /// <summary>
        /// All equality paths use FastEquals, which compares both the value and the skimmer.
        /// </summary>
        [Obsolete("Use FastEquals", false)]
        public bool Equals(StandAloneSigToken other) => this.FastEquals(other);
        [Obsolete("Use FastEquals", false)]
        public override bool Equals(Object other) => other is StandAloneSigToken && this.FastEquals((StandAloneSigToken)other);
        /// <summary>
        /// Validates that this token is actually valid for the metadata.
        /// </summary>
        public void Validate()
        {
            // The check runs only when ValidateTokens is set. Values up to rowcount are
            // accepted.
            if (Skimmer.ValidateTokens && Value > Skimmer.GetRowCount(TableIndex.StandAloneSig))
            {
                throw new InvalidTokenException($"StandAloneSigToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.StandAloneSig)}.");
            }
        }
        /// <summary>
        /// Gets the string representation of the token.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"StandAloneSigToken: {Value}";
        }

        /// <summary>
        /// The in modifier avoids copying the struct.
        /// </summary>
        public bool FastEquals(in StandAloneSigToken other)
        {
            return FastEquals(this, other);
        }

        /// <summary>
        /// Tests equality of tokens, taking into account both the value of the token and the parent metadata.
        /// </summary>
        /// <param name="token1"></param>
        /// <param name="token2"></param>
        /// <returns></returns>
        public static bool FastEquals(in StandAloneSigToken token1, in StandAloneSigToken token2)
        {
            // The skimmer is compared by reference, so identical values from different metadata
            // are not equal.
            return token1.Value == token2.Value && token1.Skimmer == token2.Skimmer;
        }
        [Obsolete("Use FastEquals", false)]
        public static bool operator ==(StandAloneSigToken token1, StandAloneSigToken token2) => token1.FastEquals(token2);

        [Obsolete("Use !FastEquals", false)]
        public static bool operator !=(StandAloneSigToken token1, StandAloneSigToken token2) => !token1.FastEquals(token2);
        /// <summary>
        /// Compares two tokens, taking into account the value but not the parent metadata.
        /// </summary>
        /// <param name="token1"></param>
        /// <param name="token2"></param>
        /// <returns></returns>
        public static bool operator <(StandAloneSigToken token1, StandAloneSigToken token2)
        {
            // The ordering operators compare only the value and ignore the skimmer.
            return token1.Value < token2.Value;
        }
        public static bool operator <=(StandAloneSigToken token1, StandAloneSigToken token2)
        {
            return token1.Value <= token2.Value;
        }
        public static bool operator >(StandAloneSigToken token1, StandAloneSigToken token2)
        {
            return token1.Value > token2.Value;
        }
        public static bool operator >=(StandAloneSigToken token1, StandAloneSigToken token2)
        {
            return token1.Value >= token2.Value;
        }
        /// <summary>
        /// Adds an offset value to a token.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="i"></param>
        /// <returns></returns>
        public static StandAloneSigToken operator +(StandAloneSigToken token, uint i)
        {
            // Addition is unchecked uint arithmetic and wraps on overflow.
            return new StandAloneSigToken(token.Skimmer, token.Value + i);
        }
        public static StandAloneSigToken operator ++(StandAloneSigToken token)
        {
            return token + 1;
        }
        /// <summary>
        /// Subtracts an offset value from a token.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="i"></param>
        /// <returns></returns>
        public static StandAloneSigToken operator -(StandAloneSigToken token, uint i)
        {
            // Subtracting below 0 wraps to a large value.
            return new StandAloneSigToken(token.Skimmer, token.Value - i);
        }
        public static StandAloneSigToken operator --(StandAloneSigToken token)
        {
            return token - 1;
        }
        /// <summary>
        /// Turns a pair of tokens into an enumeration of tokens.
        /// </summary>
        /// <param name="stopToken">The token to stop at, this token will also be included.</param>
        /// <returns></returns>
        public IEnumerable<StandAloneSigToken> RangeTo(StandAloneSigToken stopToken)
        {
            // The range includes stopToken and is empty when this token is greater than it. A stop
            // value of uint.MaxValue would loop forever.
            for (var tmp = this; tmp <= stopToken; tmp++)
            {
                yield return tmp;
            }
        }
    }
}
