using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Token for <see cref="MethodSemanticsRow"/>.
    /// </summary>
    [DebuggerDisplay("MethodSemanticsToken {Value}")]
    public readonly struct MethodSemanticsToken : IEquatable<MethodSemanticsToken>
    {
        /// <summary>
        /// Intializes the token.
        /// </summary>
        /// <param name="skimmer">The <see cref="MDSkimmer"/> that this token is associated with.</param>
        /// <param name="value"></param>
        public MethodSemanticsToken(MDSkimmer skimmer, uint value)
        {
            // No range check happens here; call Validate when the value comes from untrusted
            // input, since any uint is accepted, including zero.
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
        /// Loads the <see cref="MethodSemanticsRow"/> associated with this token.
        /// </summary>
        /// <exception cref="InvalidTokenException">The token is invalid.</exception>
        /// <returns>The row.</returns>
        public MethodSemanticsRow GetRow()
        {
            // Passed by in-reference so the skimmer reads this struct without copying it; the
            // skimmer decides what happens on an out-of-range value.
            return Skimmer.GetMethodSemantics(in this);
        }

        /// <summary>
        /// Converts this <see cref="MethodSemanticsToken"/> into a metadata-coded token as found in IL code.
        /// </summary>
        public uint ToRawILToken()
        {
            // The high byte 0x18 tags the MethodSemantics table; Value must fit in the low 24 bits
            // or it will corrupt the tag. For example, row 5 becomes 0x18000005.
            return Value | (uint)TableIndex.MethodSemantics << 24;
        }

        /// <summary>
        /// Converts a raw metadata IL token into a <see cref="MethodSemanticsToken"/>.
        /// </summary>
        public static MethodSemanticsToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
        {
            // Any other table tag in the high byte is rejected. Only the low 24 bits are kept as
            // the row number, so 0x18000003 gives row 3.
            if ((rawToken & 0xFF000000U) != (uint)TableIndex.MethodSemantics << 24)
                throw new InvalidOperationException("The token is not of the right type");
            return new MethodSemanticsToken(skimmer, rawToken & 0x00FFFFFFU);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Both the skimmer and the row number feed the hash, matching FastEquals, which also
            // compares both.
            return Skimmer.GetHashCode() ^ (int)Value;
        }

        /// <summary>
        /// Alias to <see cref="FastEquals"/>.
        /// </summary>
        [Obsolete("Use FastEquals")]
        public bool Equals(MethodSemanticsToken other) => this.FastEquals(other);

        /// <summary>
        /// Alias to <see cref="FastEquals(MethodSemanticsToken)"/>.
        /// </summary>
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other) => (other is MethodSemanticsToken tok) && this.FastEquals(tok);

        /// <summary>
        /// Ensures that this token is valid for the table to which it belongs.
        /// </summary>
        /// <exception cref="InvalidTokenException">This token is not valid for its table.</exception>
        public void Validate()
        {
            // The check is skipped entirely when the skimmer has validation turned off. The bound
            // allows Value up to the row count, so one past it throws. Zero is not rejected.
            if (Skimmer.ValidateTokens && Value > Skimmer.GetRowCount(TableIndex.MethodSemantics))
                throw new InvalidTokenException($"MethodSemanticsToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.MethodSemantics)}.");
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Debug output shows only the row number and never the skimmer.
            return $"MethodSemanticsToken: {Value}";
        }

        /// <summary>
        /// Determines whether this token and the supplied token refer to the same row, regardless of skimmer.
        /// </summary>
        public bool FastEquals(in MethodSemanticsToken other) => FastEquals(this, other);

        /// <summary>
        /// Determines whether the two tokens refer to the same row, regardless of skimmer.
        /// </summary>
        public static bool FastEquals(in MethodSemanticsToken token1, in MethodSemanticsToken token2) => token1.Value == token2.Value && token1.Skimmer == token2.Skimmer;

        /// <summary>
        /// Alias to <see cref="FastEquals"/>.
        /// </summary>
        [Obsolete("Use FastEquals")]
        public static bool operator ==(MethodSemanticsToken token1, MethodSemanticsToken token2) => FastEquals(token1, token2);

        /// <summary>
        /// Alias to <see cref="!FastEquals"/>.
        /// </summary>
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(MethodSemanticsToken token1, MethodSemanticsToken token2) => !FastEquals(token1, token2);


        /// <summary>
        /// Compares <see cref="Value"/>.
        /// </summary>
        public static bool operator <(MethodSemanticsToken token1, MethodSemanticsToken token2) => token1.Value < token2.Value;
        /// <summary>
        /// Compares <see cref="Value"/>.
        /// </summary>
        public static bool operator <=(MethodSemanticsToken token1, MethodSemanticsToken token2) => token1.Value <= token2.Value;
        /// <summary>
        /// Compares <see cref="Value"/>.
        /// </summary>
        public static bool operator >(MethodSemanticsToken token1, MethodSemanticsToken token2) => token1.Value > token2.Value;
        /// <summary>
        /// Compares <see cref="Value"/>.
        /// </summary>
        public static bool operator >=(MethodSemanticsToken token1, MethodSemanticsToken token2) => token1.Value >= token2.Value;

        /// <summary>
        /// Adds to <see cref="Value"/>.
        /// </summary>
        public static MethodSemanticsToken operator +(MethodSemanticsToken token, uint i) => new MethodSemanticsToken(token.Skimmer, token.Value + i);
        /// <summary>
        /// Adds to <see cref="Value"/>.
        /// </summary>
        public static MethodSemanticsToken operator ++(MethodSemanticsToken token) => token + 1;
        /// <summary>
        /// Subtracts from <see cref="Value"/>.
        /// </summary>
        public static MethodSemanticsToken operator -(MethodSemanticsToken token, uint i) => new MethodSemanticsToken(token.Skimmer, token.Value - i);
        /// <summary>
        /// Subtracts from <see cref="Value"/>.
        /// </summary>
        public static MethodSemanticsToken operator --(MethodSemanticsToken token) => token - 1;

        /// <summary>
        /// Iterates over tokens from this (inclusive) to <paramref name="stopToken"/> (inclusive) incrementing by 1 each time.
        /// </summary>
        public IEnumerable<MethodSemanticsToken> RangeTo(MethodSemanticsToken stopToken)
        {
            // Both ends are inclusive, and nothing comes out if stopToken is below this token. If
            // stopToken.Value is uint.MaxValue, the increment wraps to zero and the loop never
            // ends.
            for (var curToken = this; curToken <= stopToken; curToken++)
                yield return curToken;
        }
    }
}
