using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Token for <see cref="ModuleRefRow"/>.
    /// </summary>
    [DebuggerDisplay("ModuleRefToken {Value}")]
    public readonly struct ModuleRefToken : IEquatable<ModuleRefToken>
    {
        /// <summary>
        /// Intializes the token.
        /// </summary>
        /// <param name="skimmer">The <see cref="MDSkimmer"/> that this token is associated with.</param>
        /// <param name="value"></param>
        public ModuleRefToken(MDSkimmer skimmer, uint value)
        {
            // Nothing is validated here.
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
        /// Loads the <see cref="ModuleRefRow"/> associated with this token.
        /// </summary>
        /// <exception cref="InvalidTokenException">The token is invalid.</exception>
        /// <returns>The row.</returns>
        public ModuleRefRow GetRow()
        {
            // The row is looked up by the skimmer using this token.
            return Skimmer.GetModuleRef(in this);
        }

		
		

        /// <summary>
        /// Converts this <see cref="ModuleRefToken"/> into a <see cref="HasCustomAttributeToken"/>.
        /// </summary>
        public HasCustomAttributeToken ToHasCustomAttributeToken()
        {
            // The coded index puts the row number above a 5-bit table tag, and tag 12 marks
            // ModuleRef. For example, row 3 gives (3 << 5) + 12 = 108. Rows at or above 2^27 lose
            // their high bits.
            uint i = Value;
            i = i << 5;
            i += 12;
            return new HasCustomAttributeToken(this.Skimmer, i);
        }
		

        /// <summary>
        /// Converts this <see cref="ModuleRefToken"/> into a <see cref="MemberRefParentToken"/>.
        /// </summary>
        public MemberRefParentToken ToMemberRefParentToken()
        {
            // The table tag takes 3 bits, and ModuleRef is tag 2. Row 3 gives 26.
            uint i = Value;
            i = i << 3;
            i += 2;
            return new MemberRefParentToken(this.Skimmer, i);
        }
		

        /// <summary>
        /// Converts this <see cref="ModuleRefToken"/> into a <see cref="ResolutionScopeToken"/>.
        /// </summary>
        public ResolutionScopeToken ToResolutionScopeToken()
        {
            // The table tag takes 2 bits, and ModuleRef is tag 1. Row 3 gives 13.
            uint i = Value;
            i = i << 2;
            i += 1;
            return new ResolutionScopeToken(this.Skimmer, i);
        }
        /// <summary>
        /// Converts this <see cref="ModuleRefToken"/> into a metadata-coded token as found in IL code.
        /// </summary>
        public uint ToRawILToken()
        {
            // The high byte 0x1A tags the ModuleRef table. Row 1 gives 0x1A000001.
            return Value | (uint)TableIndex.ModuleRef << 24;
        }

        /// <summary>
        /// Converts a raw metadata IL token into a <see cref="ModuleRefToken"/>.
        /// </summary>
        public static ModuleRefToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
        {
            // The high byte must be 0x1A, and the low 24 bits become the row number.
            if ((rawToken & 0xFF000000U) != (uint)TableIndex.ModuleRef << 24)
                throw new InvalidOperationException("The token is not of the right type");
            return new ModuleRefToken(skimmer, rawToken & 0x00FFFFFFU);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // The hash uses the skimmer and the row number, the same two fields as equality.
            return Skimmer.GetHashCode() ^ (int)Value;
        }

        /// <summary>
        /// Alias to <see cref="FastEquals"/>.
        /// </summary>
        [Obsolete("Use FastEquals")]
        public bool Equals(ModuleRefToken other) => this.FastEquals(other);

        /// <summary>
        /// Alias to <see cref="FastEquals(ModuleRefToken)"/>.
        /// </summary>
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other) => (other is ModuleRefToken tok) && this.FastEquals(tok);

        /// <summary>
        /// Ensures that this token is valid for the table to which it belongs.
        /// </summary>
        /// <exception cref="InvalidTokenException">This token is not valid for its table.</exception>
        public void Validate()
        {
            // This check is optional and follows the skimmer's setting. It accepts values up to
            // the row count and does not reject zero.
            if (Skimmer.ValidateTokens && Value > Skimmer.GetRowCount(TableIndex.ModuleRef))
                throw new InvalidTokenException($"ModuleRefToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.ModuleRef)}.");
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Only the row number is shown.
            return $"ModuleRefToken: {Value}";
        }

        /// <summary>
        /// Determines whether this token and the supplied token refer to the same row, regardless of skimmer.
        /// </summary>
        public bool FastEquals(in ModuleRefToken other) => FastEquals(this, other);

        /// <summary>
        /// Determines whether the two tokens refer to the same row, regardless of skimmer.
        /// </summary>
        public static bool FastEquals(in ModuleRefToken token1, in ModuleRefToken token2) => token1.Value == token2.Value && token1.Skimmer == token2.Skimmer;

        /// <summary>
        /// Alias to <see cref="FastEquals"/>.
        /// </summary>
        [Obsolete("Use FastEquals")]
        public static bool operator ==(ModuleRefToken token1, ModuleRefToken token2) => FastEquals(token1, token2);

        /// <summary>
        /// Alias to <see cref="!FastEquals"/>.
        /// </summary>
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(ModuleRefToken token1, ModuleRefToken token2) => !FastEquals(token1, token2);


        /// <summary>
        /// Compares <see cref="Value"/>.
        /// </summary>
        public static bool operator <(ModuleRefToken token1, ModuleRefToken token2) => token1.Value < token2.Value;
        /// <summary>
        /// Compares <see cref="Value"/>.
        /// </summary>
        public static bool operator <=(ModuleRefToken token1, ModuleRefToken token2) => token1.Value <= token2.Value;
        /// <summary>
        /// Compares <see cref="Value"/>.
        /// </summary>
        public static bool operator >(ModuleRefToken token1, ModuleRefToken token2) => token1.Value > token2.Value;
        /// <summary>
        /// Compares <see cref="Value"/>.
        /// </summary>
        public static bool operator >=(ModuleRefToken token1, ModuleRefToken token2) => token1.Value >= token2.Value;

        /// <summary>
        /// Adds to <see cref="Value"/>.
        /// </summary>
        public static ModuleRefToken operator +(ModuleRefToken token, uint i) => new ModuleRefToken(token.Skimmer, token.Value + i);
        /// <summary>
        /// Adds to <see cref="Value"/>.
        /// </summary>
        public static ModuleRefToken operator ++(ModuleRefToken token) => token + 1;
        /// <summary>
        /// Subtracts from <see cref="Value"/>.
        /// </summary>
        public static ModuleRefToken operator -(ModuleRefToken token, uint i) => new ModuleRefToken(token.Skimmer, token.Value - i);
        /// <summary>
        /// Subtracts from <see cref="Value"/>.
        /// </summary>
        public static ModuleRefToken operator --(ModuleRefToken token) => token - 1;

        /// <summary>
        /// Iterates over tokens from this (inclusive) to <paramref name="stopToken"/> (inclusive) incrementing by 1 each time.
        /// </summary>
        public IEnumerable<ModuleRefToken> RangeTo(ModuleRefToken stopToken)
        {
            // The range is inclusive and empty if it is reversed. A stopToken of uint.MaxValue
            // never ends the loop because the increment wraps.
            for (var curToken = this; curToken <= stopToken; curToken++)
                yield return curToken;
        }
    }
}
