using System;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Represents a 'MethodDefOrRef' coded token.
    /// </summary>
    public readonly struct MethodDefOrRefToken : IEquatable<MethodDefOrRefToken>
    {

        /// <summary>
        /// Initializes a new instance of <see cref="MethodDefOrRefToken"/>.
        /// </summary>
        /// <param name="skimmer">The skimmer the token is attached to.</param>
        /// <param name="value">The raw, encoded value.</param>
        public MethodDefOrRefToken(MDSkimmer skimmer, uint value)
        {
            // Not checked; every raw value decodes to MethodDef or MemberRef.
            Skimmer = skimmer;
            RawValue = value;
        }

        /// <summary>
        /// Gets the skimmer the token is attached to.
        /// </summary>
        public MDSkimmer Skimmer { get; }

        /// <summary>
        /// Gets the raw, encoded token value.
        /// </summary>
        public uint RawValue { get; }

        /// <summary>
        /// The coded token tag.
        /// </summary>
        public ushort TagValue => (ushort)(RawValue & 0b1);

        /// <summary>
        /// The effective token value.
        /// </summary>
        public uint Value => RawValue >> 1;

        /// <inheritdoc />
        public override int GetHashCode()
            => Skimmer.GetHashCode() ^ unchecked((int)RawValue);

        /// <inheritdoc />
        [Obsolete("Use FastEquals")]
        public bool Equals(MethodDefOrRefToken other) => this.FastEquals(in other);

        /// <inheritdoc />
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other) => other is MethodDefOrRefToken token ? this.FastEquals(in token) : false;


        /// <summary>
        /// Validates that the token is valid.
        /// </summary>
        public void Validate()
        {
            // Returns at once when token checking is off.
            if (!Skimmer.ValidateTokens)
                return;
            // Bit 0 picks the table and the remaining bits give the row. Raw 9 is tag 1
            // (MemberRef), row 4. A row equal to the row count plus one throws.
            if (IsMethodDefToken && Value > Skimmer.GetRowCount(TableIndex.MethodDef))
                throw new InvalidTokenException($"MethodDefOrRefToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.MethodDef)}.");
            // With 4 MemberRef rows, Value 4 passes and Value 5 throws.
            if (IsMemberRefToken && Value > Skimmer.GetRowCount(TableIndex.MemberRef))
                throw new InvalidTokenException($"MethodDefOrRefToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.MemberRef)}.");
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Always set below, because a one-bit tag can only be 0 or 1.
            string? tableKind = null;


            if (IsMethodDefToken)
                tableKind = "MethodDef";
            if (IsMemberRefToken)
                tableKind = "MemberRef";
            // Never true with a one-bit tag; it matches the layout of the wider coded tokens.
            if (tableKind == null)
                throw new InvalidOperationException($"Invalid table kind. Tag: {TagValue}");

            // Prints the shifted row number. For example, raw 8 prints "MethodDef - 4".
            return $"MethodDefOrRefToken: {tableKind} - {Value}";
        }

        /// <summary>
        /// Fast, bitwise comparison for this instance and another.
        /// </summary>
        /// <param name="other">The other value to test.</param>
        /// <returns>True if both instances have the same encoded value and are from the same <see cref="MDSkimmer"/></returns>
        public bool FastEquals(in MethodDefOrRefToken other) => FastEquals(in this, in other);

        /// <summary>
        /// Fast, bitwise comparison between two instances.
        /// </summary>
        /// <param name="token1">The first value to test.</param>
        /// <param name="token2">The second value to test.</param>
        /// <returns>True if both instances have the same encoded value and are from the same <see cref="MDSkimmer"/></returns>
        public static bool FastEquals(in MethodDefOrRefToken token1, in MethodDefOrRefToken token2) => token1.RawValue == token2.RawValue && token1.Skimmer == token2.Skimmer;

        /// <inheritdoc cref="FastEquals(in MethodDefOrRefToken, in MethodDefOrRefToken)"/>
        [Obsolete("Use FastEquals")]
        public static bool operator ==(MethodDefOrRefToken token1, MethodDefOrRefToken token2) => FastEquals(in token1, in token2);

        /// <inheritdoc cref="FastEquals(in MethodDefOrRefToken, in MethodDefOrRefToken)"/>
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(MethodDefOrRefToken token1, MethodDefOrRefToken token2) => !FastEquals(in token1, in token2);

        /// <summary>
        /// Integer comparison of values.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns>True if token1 contains the a greater integer value than token2, false otherwise.</returns>
        public static bool operator >(MethodDefOrRefToken token1, MethodDefOrRefToken token2) => token1.TagValue > token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue > token2.RawValue);

        /// <summary>
        /// Integer comparison of values.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns>True if token1 contains the a greater than or equal integer token1 than token2, false otherwise.</returns>
        public static bool operator >=(MethodDefOrRefToken token1, MethodDefOrRefToken token2) => token1.TagValue > token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue >= token2.RawValue);

        /// <summary>
        /// Integer comparison of values.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns>True if token1 contains the a less integer value than token2, false otherwise.</returns>
        public static bool operator <(MethodDefOrRefToken token1, MethodDefOrRefToken token2) => token1.TagValue < token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue < token2.RawValue);

        /// <summary>
        /// Integer comparison of values.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns>True if token1 contains the a less than or equal integer token1 than token2, false otherwise.</returns>
        public static bool operator <=(MethodDefOrRefToken token1, MethodDefOrRefToken token2) => token1.TagValue < token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue <= token2.RawValue);




        /// <summary>
        /// Returns true of the token is a MethodDef token.
        /// </summary>
        public bool IsMethodDefToken => TagValue == 0;



        /// <summary>
        /// Converts the token to a <see cref="MethodDefToken"/>
        /// </summary>
        public MethodDefToken ToMethodDefToken()
        {
            // Raw 8 has tag 0 and gives MethodDef row 4.
            if (!IsMethodDefToken)
                throw new InvalidOperationException("The token is not a MethodDefToken.");
            return new MethodDefToken(Skimmer, Value);
        }


        /// <summary>
        /// Returns the <see cref="MethodDefRow"/> value the <see cref="MethodDefToken"/> the token identifiers.
        /// </summary>
        public MethodDefRow ToMethodDefRow()
        {
            if (!IsMethodDefToken)
                throw new InvalidOperationException("The token is not a MethodDefToken.");
            // The row number is not range-checked before the skimmer lookup.
            return Skimmer.GetMethodDef(ToMethodDefToken());
        }

        /// <summary>
        /// Returns true of the token is a MemberRef token.
        /// </summary>
        public bool IsMemberRefToken => TagValue == 1;



        /// <summary>
        /// Converts the token to a <see cref="MemberRefToken"/>
        /// </summary>
        public MemberRefToken ToMemberRefToken()
        {
            // Raw 9 has tag 1 and gives MemberRef row 4.
            if (!IsMemberRefToken)
                throw new InvalidOperationException("The token is not a MemberRefToken.");
            return new MemberRefToken(Skimmer, Value);
        }


        /// <summary>
        /// Returns the <see cref="MemberRefRow"/> value the <see cref="MemberRefToken"/> the token identifiers.
        /// </summary>
        public MemberRefRow ToMemberRefRow()
        {
            if (!IsMemberRefToken)
                throw new InvalidOperationException("The token is not a MemberRefToken.");
            // The row comes from the skimmer this token is attached to.
            return Skimmer.GetMemberRef(ToMemberRefToken());
        }


    }
}
