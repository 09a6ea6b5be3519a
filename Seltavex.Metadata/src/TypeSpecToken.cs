using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Token for <see cref="TypeSpecRow"/>.
    /// </summary>
    [DebuggerDisplay("TypeSpecToken {Value}")]
    public readonly struct TypeSpecToken : IEquatable<TypeSpecToken>
    {
        /// <summary>
        /// Intializes the token.
        /// </summary>
        /// <param name="skimmer">The <see cref="MDSkimmer"/> that this token is associated with.</param>
        /// <param name="value"></param>
        public TypeSpecToken(MDSkimmer skimmer, uint value)
        {
            // Any value is stored without checks; call Validate to check it.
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
        /// Loads the <see cref="TypeSpecRow"/> associated with this token.
        /// </summary>
        /// <exception cref="InvalidTokenException">The token is invalid.</exception>
        /// <returns>The row.</returns>
        public TypeSpecRow GetRow()
        {
            // The skimmer loads the row for this token.
            return Skimmer.GetTypeSpec(in this);
        }

        /// <summary>
        /// Converts this <see cref="TypeSpecToken"/> into a <see cref="TypeDefOrRefToken"/>.
        /// </summary>
        public TypeDefOrRefToken ToTypeDefOrRefToken()
        {
            // The table tag takes 2 bits, and TypeSpec is tag 2. Row 3 gives 14.
            uint i = Value;
            i = i << 2;
            i += 2;
            return new TypeDefOrRefToken(this.Skimmer, i);
        }
		

        /// <summary>
        /// Converts this <see cref="TypeSpecToken"/> into a <see cref="HasCustomAttributeToken"/>.
        /// </summary>
        public HasCustomAttributeToken ToHasCustomAttributeToken()
        {
            // The table tag takes 5 bits, and TypeSpec is tag 13. Row 3 gives 109.
            uint i = Value;
            i = i << 5;
            i += 13;
            return new HasCustomAttributeToken(this.Skimmer, i);
        }
		

        /// <summary>
        /// Converts this <see cref="TypeSpecToken"/> into a <see cref="MemberRefParentToken"/>.
        /// </summary>
        public MemberRefParentToken ToMemberRefParentToken()
        {
            // The table tag takes 3 bits, and TypeSpec is tag 4. Row 3 gives 28.
            uint i = Value;
            i = i << 3;
            i += 4;
            return new MemberRefParentToken(this.Skimmer, i);
        }
		
        /// <summary>
        /// Converts this <see cref="TypeSpecToken"/> into a metadata-coded token as found in IL code.
        /// </summary>
        public uint ToRawILToken()
        {
            // The high byte 0x1B tags the TypeSpec table. Row 4 gives 0x1B000004.
            return Value | (uint)TableIndex.TypeSpec << 24;
        }

        /// <summary>
        /// Converts a raw metadata IL token into a <see cref="TypeSpecToken"/>.
        /// </summary>
        public static TypeSpecToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
        {
            // Only tokens tagged 0x1B are accepted, and the low 24 bits are taken as the row
            // number.
            if ((rawToken & 0xFF000000U) != (uint)TableIndex.TypeSpec << 24)
                throw new InvalidOperationException("The token is not of the right type");
            return new TypeSpecToken(skimmer, rawToken & 0x00FFFFFFU);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // The hash is consistent with FastEquals.
            return Skimmer.GetHashCode() ^ (int)Value;
        }

        /// <summary>
        /// Alias to <see cref="FastEquals"/>.
        /// </summary>
        [Obsolete("Use FastEquals")]
        public bool Equals(TypeSpecToken other) => this.FastEquals(other);

        /// <summary>
        /// Alias to <see cref="FastEquals(TypeSpecToken)"/>.
        /// </summary>
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other) => (other is TypeSpecToken tok) && this.FastEquals(tok);

        /// <summary>
        /// Ensures that this token is valid for the table to which it belongs.
        /// </summary>
        /// <exception cref="InvalidTokenException">This token is not valid for its table.</exception>
        public void Validate()
        {
            // The check is skipped unless the skimmer enables validation. The row count is the
            // bound, and zero passes.
            if (Skimmer.ValidateTokens && Value > Skimmer.GetRowCount(TableIndex.TypeSpec))
                throw new InvalidTokenException($"TypeSpecToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.TypeSpec)}.");
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // The skimmer is not shown.
            return $"TypeSpecToken: {Value}";
        }

        /// <summary>
        /// Determines whether this token and the supplied token refer to the same row, regardless of skimmer.
        /// </summary>
        public bool FastEquals(in TypeSpecToken other) => FastEquals(this, other);

        /// <summary>
        /// Determines whether the two tokens refer to the same row, regardless of skimmer.
        /// </summary>
        public static bool FastEquals(in TypeSpecToken token1, in TypeSpecToken token2) => token1.Value == token2.Value && token1.Skimmer == token2.Skimmer;

        /// <summary>
        /// Alias to <see cref="FastEquals"/>.
        /// </summary>
        [Obsolete("Use FastEquals")]
        public static bool operator ==(TypeSpecToken token1, TypeSpecToken token2) => FastEquals(token1, token2);

        /// <summary>
        /// Alias to <see cref="!FastEquals"/>.
        /// </summary>
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(TypeSpecToken token1, TypeSpecToken token2) => !FastEquals(token1, token2);


        /// <summary>
        /// Compares <see cref="Value"/>.
        /// </summary>
        public static bool operator <(TypeSpecToken token1, TypeSpecToken token2) => token1.Value < token2.Value;
        /// <summary>
        /// Compares <see cref="Value"/>.
        /// </summary>
        public static bool operator <=(TypeSpecToken token1, TypeSpecToken token2) => token1.Value <= token2.Value;
        /// <summary>
        /// Compares <see cref="Value"/>.
        /// </summary>
        public static bool operator >(TypeSpecToken token1, TypeSpecToken token2) => token1.Value > token2.Value;
        /// <summary>
        /// Compares <see cref="Value"/>.
        /// </summary>
        public static bool operator >=(TypeSpecToken token1, TypeSpecToken token2) => token1.Value >= token2.Value;

        /// <summary>
        /// Adds to <see cref="Value"/>.
        /// </summary>
        public static TypeSpecToken operator +(TypeSpecToken token, uint i) => new TypeSpecToken(token.Skimmer, token.Value + i);
        /// <summary>
        /// Adds to <see cref="Value"/>.
        /// </summary>
        public static TypeSpecToken operator ++(TypeSpecToken token) => token + 1;
        /// <summary>
        /// Subtracts from <see cref="Value"/>.
        /// </summary>
        public static TypeSpecToken operator -(TypeSpecToken token, uint i) => new TypeSpecToken(token.Skimmer, token.Value - i);
        /// <summary>
        /// Subtracts from <see cref="Value"/>.
        /// </summary>
        public static TypeSpecToken operator --(TypeSpecToken token) => token - 1;

        /// <summary>
        /// Iterates over tokens from this (inclusive) to <paramref name="stopToken"/> (inclusive) incrementing by 1 each time.
        /// </summary>
        public IEnumerable<TypeSpecToken> RangeTo(TypeSpecToken stopToken)
        {
            // Both ends are inclusive, so a reversed range yields nothing. A stopToken of
            // uint.MaxValue makes the loop endless through wraparound.
            for (var curToken = this; curToken <= stopToken; curToken++)
                yield return curToken;
        }
    }
}
