using System;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Represents a 'MemberForwarded' coded token.
    /// </summary>
    public readonly struct MemberForwardedToken : IEquatable<MemberForwardedToken>
    {

        /// <summary>
        /// Initializes a new instance of <see cref="MemberForwardedToken"/>.
        /// </summary>
        /// <param name="skimmer">The skimmer the token is attached to.</param>
        /// <param name="value">The raw, encoded value.</param>
        public MemberForwardedToken(MDSkimmer skimmer, uint value)
        {
            // Stored unchecked; every raw value decodes to Field or MethodDef.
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
        public bool Equals(MemberForwardedToken other) => this.FastEquals(in other);

        /// <inheritdoc />
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other) => other is MemberForwardedToken token ? this.FastEquals(in token) : false;


        /// <summary>
        /// Validates that the token is valid.
        /// </summary>
        public void Validate()
        {
            // Returns when the skimmer has token checking disabled.
            if (!Skimmer.ValidateTokens)
                return;
            // Here tag 0 means Field and tag 1 means MethodDef; in MethodDefOrRefToken tag 0 means
            // MethodDef. Raw 10 is Field row 5. The bound allows the row count.
            if (IsFieldToken && Value > Skimmer.GetRowCount(TableIndex.Field))
                throw new InvalidTokenException($"MemberForwardedToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.Field)}.");
            // With 2 MethodDef rows, Value 2 passes and Value 3 throws.
            if (IsMethodDefToken && Value > Skimmer.GetRowCount(TableIndex.MethodDef))
                throw new InvalidTokenException($"MemberForwardedToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.MethodDef)}.");
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // A one-bit tag always matches one of the two tests below.
            string? tableKind = null;


            if (IsFieldToken)
                tableKind = "Field";
            if (IsMethodDefToken)
                tableKind = "MethodDef";
            // Never true with a one-bit tag; kept to match the other tokens.
            if (tableKind == null)
                throw new InvalidOperationException($"Invalid table kind. Tag: {TagValue}");

            // Prints the decoded row number. For example, raw 11 prints "MethodDef - 5".
            return $"MemberForwardedToken: {tableKind} - {Value}";
        }

        /// <summary>
        /// Fast, bitwise comparison for this instance and another.
        /// </summary>
        /// <param name="other">The other value to test.</param>
        /// <returns>True if both instances have the same encoded value and are from the same <see cref="MDSkimmer"/></returns>
        public bool FastEquals(in MemberForwardedToken other) => FastEquals(in this, in other);

        /// <summary>
        /// Fast, bitwise comparison between two instances.
        /// </summary>
        /// <param name="token1">The first value to test.</param>
        /// <param name="token2">The second value to test.</param>
        /// <returns>True if both instances have the same encoded value and are from the same <see cref="MDSkimmer"/></returns>
        public static bool FastEquals(in MemberForwardedToken token1, in MemberForwardedToken token2) => token1.RawValue == token2.RawValue && token1.Skimmer == token2.Skimmer;

        /// <inheritdoc cref="FastEquals(in MemberForwardedToken, in MemberForwardedToken)"/>
        [Obsolete("Use FastEquals")]
        public static bool operator ==(MemberForwardedToken token1, MemberForwardedToken token2) => FastEquals(in token1, in token2);

        /// <inheritdoc cref="FastEquals(in MemberForwardedToken, in MemberForwardedToken)"/>
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(MemberForwardedToken token1, MemberForwardedToken token2) => !FastEquals(in token1, in token2);

        /// <summary>
        /// Integer comparison of values.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns>True if token1 contains the a greater integer value than token2, false otherwise.</returns>
        public static bool operator >(MemberForwardedToken token1, MemberForwardedToken token2) => token1.TagValue > token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue > token2.RawValue);

        /// <summary>
        /// Integer comparison of values.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns>True if token1 contains the a greater than or equal integer token1 than token2, false otherwise.</returns>
        public static bool operator >=(MemberForwardedToken token1, MemberForwardedToken token2) => token1.TagValue > token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue >= token2.RawValue);

        /// <summary>
        /// Integer comparison of values.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns>True if token1 contains the a less integer value than token2, false otherwise.</returns>
        public static bool operator <(MemberForwardedToken token1, MemberForwardedToken token2) => token1.TagValue < token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue < token2.RawValue);

        /// <summary>
        /// Integer comparison of values.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns>True if token1 contains the a less than or equal integer token1 than token2, false otherwise.</returns>
        public static bool operator <=(MemberForwardedToken token1, MemberForwardedToken token2) => token1.TagValue < token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue <= token2.RawValue);




        /// <summary>
        /// Returns true of the token is a Field token.
        /// </summary>
        public bool IsFieldToken => TagValue == 0;



        /// <summary>
        /// Converts the token to a <see cref="FieldToken"/>
        /// </summary>
        public FieldToken ToFieldToken()
        {
            // Raw 10 has tag 0 and gives Field row 5.
            if (!IsFieldToken)
                throw new InvalidOperationException("The token is not a FieldToken.");
            return new FieldToken(Skimmer, Value);
        }


        /// <summary>
        /// Returns the <see cref="FieldRow"/> value the <see cref="FieldToken"/> the token identifiers.
        /// </summary>
        public FieldRow ToFieldRow()
        {
            if (!IsFieldToken)
                throw new InvalidOperationException("The token is not a FieldToken.");
            // The row number is not range-checked before the lookup.
            return Skimmer.GetField(ToFieldToken());
        }

        /// <summary>
        /// Returns true of the token is a MethodDef token.
        /// </summary>
        public bool IsMethodDefToken => TagValue == 1;



        /// <summary>
        /// Converts the token to a <see cref="MethodDefToken"/>
        /// </summary>
        public MethodDefToken ToMethodDefToken()
        {
            // Raw 11 has tag 1 and gives MethodDef row 5.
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
            // The row comes from this token's own skimmer.
            return Skimmer.GetMethodDef(ToMethodDefToken());
        }


    }
}
