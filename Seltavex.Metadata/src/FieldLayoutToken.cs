namespace Seltavex.Metadata
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    /// <summary>
    /// A token representing a record in the FieldLayout table.
    /// </summary>    
    readonly public struct FieldLayoutToken : IEquatable<FieldLayoutToken>
    {
        /// <summary>
        /// Constructs a new instance of the  struct.
        /// </summary >
        /// <param name="skimmer">The <see cref = "MDSkimmer" /> that interprets the metadata for which this token is valid.</param>
        /// <param name="value">The numeric value of the token.</param>
        public FieldLayoutToken(MDSkimmer skimmer, uint value)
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
        /// Gets the FieldLayout row that this token points at.
        /// </summary>
        /// <returns></returns>
        public FieldLayoutRow GetRow() => Skimmer.GetFieldLayout(this);
        /// <summary>
        /// Convert the token to an unsigned int that could be treated as an IL token.
        /// </summary>
        /// <returns></returns>
        public uint ToRawILToken()
        {
            // The table number goes in the top byte and the row index in the low 24 bits. A Value
            // wider than 24 bits would corrupt the table byte.
            return (Value | (uint)(TableIndex.FieldLayout) << 24);
        }
        /// <summary>
        /// Takes an IL token as an unsigned int and turns it into an object.
        /// </summary>
        /// <param name="skimmer"></param>
        /// <param name="rawToken"></param>
        /// <returns></returns>
        public static FieldLayoutToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
        {
            // Only the top byte is compared, so any row index passes.
            if ((rawToken & 0xFF000000) != (uint)(TableIndex.FieldLayout) << 24)
                throw new InvalidOperationException("The token is not of the right type");
            return new FieldLayoutToken(skimmer, rawToken & 0xFFFFFF);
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
        public bool Equals(FieldLayoutToken other) => this.FastEquals(other);
        [Obsolete("Use FastEquals", false)]
        public override bool Equals(Object other) => other is FieldLayoutToken && this.FastEquals((FieldLayoutToken)other);
        /// <summary>
        /// Validates that this token is actually valid for the metadata.
        /// </summary>
        public void Validate()
        {
            // The check runs only when ValidateTokens is set. Values up to rowcount are
            // accepted.
            if (Skimmer.ValidateTokens && Value > Skimmer.GetRowCount(TableIndex.FieldLayout))
            {
                throw new InvalidTokenException($"FieldLayoutToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.FieldLayout)}.");
            }
        }
        /// <summary>
        /// Gets the string representation of the token.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"FieldLayoutToken: {Value}";
        }

        /// <summary>
        /// The in modifier avoids copying the struct.
        /// </summary>
        public bool FastEquals(in FieldLayoutToken other)
        {
            return FastEquals(this, other);
        }

        /// <summary>
        /// Tests equality of tokens, taking into account both the value of the token and the parent metadata.
        /// </summary>
        /// <param name="token1"></param>
        /// <param name="token2"></param>
        /// <returns></returns>
        public static bool FastEquals(in FieldLayoutToken token1, in FieldLayoutToken token2)
        {
            // The skimmer is compared by reference, so identical values from different metadata
            // are not equal.
            return token1.Value == token2.Value && token1.Skimmer == token2.Skimmer;
        }
        [Obsolete("Use FastEquals", false)]
        public static bool operator ==(FieldLayoutToken token1, FieldLayoutToken token2) => token1.FastEquals(token2);

        [Obsolete("Use !FastEquals", false)]
        public static bool operator !=(FieldLayoutToken token1, FieldLayoutToken token2) => !token1.FastEquals(token2);
        /// <summary>
        /// Compares two tokens, taking into account the value but not the parent metadata.
        /// </summary>
        /// <param name="token1"></param>
        /// <param name="token2"></param>
        /// <returns></returns>
        public static bool operator <(FieldLayoutToken token1, FieldLayoutToken token2)
        {
            // The ordering operators compare only the value and ignore the skimmer.
            return token1.Value < token2.Value;
        }
        public static bool operator <=(FieldLayoutToken token1, FieldLayoutToken token2)
        {
            return token1.Value <= token2.Value;
        }
        public static bool operator >(FieldLayoutToken token1, FieldLayoutToken token2)
        {
            return token1.Value > token2.Value;
        }
        public static bool operator >=(FieldLayoutToken token1, FieldLayoutToken token2)
        {
            return token1.Value >= token2.Value;
        }
        /// <summary>
        /// Adds an offset value to a token.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="i"></param>
        /// <returns></returns>
        public static FieldLayoutToken operator +(FieldLayoutToken token, uint i)
        {
            // Addition is unchecked uint arithmetic and wraps on overflow.
            return new FieldLayoutToken(token.Skimmer, token.Value + i);
        }
        public static FieldLayoutToken operator ++(FieldLayoutToken token)
        {
            return token + 1;
        }
        /// <summary>
        /// Subtracts an offset value from a token.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="i"></param>
        /// <returns></returns>
        public static FieldLayoutToken operator -(FieldLayoutToken token, uint i)
        {
            // Subtracting below 0 wraps to a large value.
            return new FieldLayoutToken(token.Skimmer, token.Value - i);
        }
        public static FieldLayoutToken operator --(FieldLayoutToken token)
        {
            return token - 1;
        }
        /// <summary>
        /// Turns a pair of tokens into an enumeration of tokens.
        /// </summary>
        /// <param name="stopToken">The token to stop at, this token will also be included.</param>
        /// <returns></returns>
        public IEnumerable<FieldLayoutToken> RangeTo(FieldLayoutToken stopToken)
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
