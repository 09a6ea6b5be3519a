using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Token for <see cref="MethodImplRow"/>.
    /// </summary>
    [DebuggerDisplay("MethodImplToken {Value}")]
    public readonly struct MethodImplToken : IEquatable<MethodImplToken>
    {
        /// <summary>
        /// Intializes the token.
        /// </summary>
        /// <param name="skimmer">The <see cref="MDSkimmer"/> that this token is associated with.</param>
        /// <param name="value"></param>
        public MethodImplToken(MDSkimmer skimmer, uint value)
        {
            // Any value is stored without checks; range checking is left to Validate.
            Skimmer = skimmer;
            Value = value;
        }

        /// <summary>
        /// The <see cref="MDSkimmer"/> for which this token is valid.
        /// </summary>
        public MDSkimmer Skimmer { get; }

        /// <summary>
        /// The 1-based value of this token.
        /// </summary>
        public uint Value { get; }

        /// <summary>
        /// Loads the <see cref="MethodImplRow"/> associated with this token.
        /// </summary>
        /// <exception cref="InvalidTokenException">The token is invalid.</exception>
        /// <returns>The row.</returns>
        public MethodImplRow GetRow()
        {
            // The row is loaded through the skimmer, which also handles invalid tokens.
            return Skimmer.GetMethodImpl(in this);
        }

        /// <summary>
        /// Converts this <see cref="MethodImplToken"/> into a metadata-coded token as found in IL code.
        /// </summary>
        public uint ToRawILToken()
        {
            // The high byte 0x19 tags the MethodImpl table, so Value must stay within 24 bits. For
            // example, row 2 becomes 0x19000002.
            return Value | (uint)TableIndex.MethodImpl << 24;
        }

        /// <summary>
        /// Converts a raw metadata IL token into a <see cref="MethodImplToken"/>.
        /// </summary>
        public static MethodImplToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
        {
            // The table tag must match exactly. The row number is the low 24 bits of the raw
            // token.
            if ((rawToken & 0xFF000000U) != (uint)TableIndex.MethodImpl << 24)
                throw new InvalidOperationException("The token is not of the right type");
            return new MethodImplToken(skimmer, rawToken & 0x00FFFFFFU);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // This hash agrees with FastEquals because it uses the same two fields.
            return Skimmer.GetHashCode() ^ (int)Value;
        }

        /// <summary>
        /// Alias to <see cref="FastEquals"/>.
        /// </summary>
        [Obsolete("Use FastEquals")]
        public bool Equals(MethodImplToken other) => this.FastEquals(other);

        /// <summary>
        /// Alias to <see cref="FastEquals(MethodImplToken)"/>.
        /// </summary>
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other) => (other is MethodImplToken tok) && this.FastEquals(tok);

        /// <summary>
        /// Ensures that this token is valid for the table to which it belongs.
        /// </summary>
        /// <exception cref="InvalidTokenException">This token is not valid for its table.</exception>
        public void Validate()
        {
            // Only runs when the skimmer asks for validation. A value above the row count
            // throws, and zero is not caught.
            if (Skimmer.ValidateTokens && Value > Skimmer.GetRowCount(TableIndex.MethodImpl))
                throw new InvalidTokenException($"MethodImplToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.MethodImpl)}.");
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // The skimmer is left out of the text.
            return $"MethodImplToken: {Value}";
        }

        /// <summary>
        /// Determines whether this token and the supplied token refer to the same row, regardless of skimmer.
        /// </summary>
        public bool FastEquals(in MethodImplToken other) => FastEquals(this, other);

        /// <summary>
        /// Determines whether the two tokens refer to the same row, regardless of skimmer.
        /// </summary>
        public static bool FastEquals(in MethodImplToken token1, in MethodImplToken token2) => token1.Value == token2.Value && token1.Skimmer == token2.Skimmer;

        /// <summary>
        /// Alias to <see cref="FastEquals"/>.
        /// </summary>
        [Obsolete("Use FastEquals")]
        public static bool operator ==(MethodImplToken token1, MethodImplToken token2) => FastEquals(token1, token2);

        /// <summary>
        /// Alias to <see cref="!FastEquals"/>.
        /// </summary>
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(MethodImplToken token1, MethodImplToken token2) => !FastEquals(token1, token2);


        /// <summary>
        /// Compares <see cref="Value"/>.
        /// </summary>
        public static bool operator <(MethodImplToken token1, MethodImplToken token2) => token1.Value < token2.Value;
        /// <summary>
        /// Compares <see cref="Value"/>.
        /// </summary>
        public static bool operator <=(MethodImplToken token1, MethodImplToken token2) => token1.Value <= token2.Value;
        /// <summary>
        /// Compares <see cref="Value"/>.
        /// </summary>
        public static bool operator >(MethodImplToken token1, MethodImplToken token2) => token1.Value > token2.Value;
        /// <summary>
        /// Compares <see cref="Value"/>.
        /// </summary>
        public static bool operator >=(MethodImplToken token1, MethodImplToken token2) => token1.Value >= token2.Value;

        /// <summary>
        /// Adds to <see cref="Value"/>.
        /// </summary>
        public static MethodImplToken operator +(MethodImplToken token, uint i) => new MethodImplToken(token.Skimmer, token.Value + i);
        /// <summary>
        /// Adds to <see cref="Value"/>.
        /// </summary>
        public static MethodImplToken operator ++(MethodImplToken token) => token + 1;
        /// <summary>
        /// Subtracts from <see cref="Value"/>.
        /// </summary>
        public static MethodImplToken operator -(MethodImplToken token, uint i) => new MethodImplToken(token.Skimmer, token.Value - i);
        /// <summary>
        /// Subtracts from <see cref="Value"/>.
        /// </summary>
        public static MethodImplToken operator --(MethodImplToken token) => token - 1;

        /// <summary>
        /// Iterates over tokens from this (inclusive) to <paramref name="stopToken"/> (inclusive) incrementing by 1 each time.
        /// </summary>
        public IEnumerable<MethodImplToken> RangeTo(MethodImplToken stopToken)
        {
            // The range is inclusive at both ends and empty when stopToken comes before this
            // token. A stopToken of uint.MaxValue makes the loop wrap around and run forever.
            for (var curToken = this; curToken <= stopToken; curToken++)
                yield return curToken;
        }
    }
}
