using System;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Represents a 'HasSemantics' coded token.
    /// </summary>
    public readonly struct HasSemanticsToken : IEquatable<HasSemanticsToken>
    {

        /// <summary>
        /// Initializes a new instance of <see cref="HasSemanticsToken"/>.
        /// </summary>
        /// <param name="skimmer">The skimmer the token is attached to.</param>
        /// <param name="value">The raw, encoded value.</param>
        public HasSemanticsToken(MDSkimmer skimmer, uint value)
        {
            // Not checked; with a one-bit tag, every raw value decodes to one of the two kinds.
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
        public bool Equals(HasSemanticsToken other) => this.FastEquals(in other);

        /// <inheritdoc />
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other) => other is HasSemanticsToken token ? this.FastEquals(in token) : false;


        /// <summary>
        /// Validates that the token is valid.
        /// </summary>
        public void Validate()
        {
            // Returns when the skimmer has token checking turned off.
            if (!Skimmer.ValidateTokens)
                return;
            // The low bit is the tag. Raw 7 is tag 1 (Property), row 3. The bound is the row count,
            // and row 0 passes.
            if (IsEventToken && Value > Skimmer.GetRowCount(TableIndex.Event))
                throw new InvalidTokenException($"HasSemanticsToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.Event)}.");
            // With 6 Property rows, Value 6 passes and Value 7 throws.
            if (IsPropertyToken && Value > Skimmer.GetRowCount(TableIndex.Property))
                throw new InvalidTokenException($"HasSemanticsToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.Property)}.");
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // A one-bit tag is always 0 or 1, so one of the two tests below always sets this.
            string? tableKind = null;


            if (IsEventToken)
                tableKind = "Event";
            if (IsPropertyToken)
                tableKind = "Property";
            // Never true with a one-bit tag; the check is kept so the code follows the same
            // pattern as the other tokens.
            if (tableKind == null)
                throw new InvalidOperationException($"Invalid table kind. Tag: {TagValue}");

            // Prints the row number, not the raw value. For example, raw 6 prints "Event - 3".
            return $"HasSemanticsToken: {tableKind} - {Value}";
        }

        /// <summary>
        /// Fast, bitwise comparison for this instance and another.
        /// </summary>
        /// <param name="other">The other value to test.</param>
        /// <returns>True if both instances have the same encoded value and are from the same <see cref="MDSkimmer"/></returns>
        public bool FastEquals(in HasSemanticsToken other) => FastEquals(in this, in other);

        /// <summary>
        /// Fast, bitwise comparison between two instances.
        /// </summary>
        /// <param name="token1">The first value to test.</param>
        /// <param name="token2">The second value to test.</param>
        /// <returns>True if both instances have the same encoded value and are from the same <see cref="MDSkimmer"/></returns>
        public static bool FastEquals(in HasSemanticsToken token1, in HasSemanticsToken token2) => token1.RawValue == token2.RawValue && token1.Skimmer == token2.Skimmer;

        /// <inheritdoc cref="FastEquals(in HasSemanticsToken, in HasSemanticsToken)"/>
        [Obsolete("Use FastEquals")]
        public static bool operator ==(HasSemanticsToken token1, HasSemanticsToken token2) => FastEquals(in token1, in token2);

        /// <inheritdoc cref="FastEquals(in HasSemanticsToken, in HasSemanticsToken)"/>
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(HasSemanticsToken token1, HasSemanticsToken token2) => !FastEquals(in token1, in token2);

        /// <summary>
        /// Integer comparison of values.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns>True if token1 contains the a greater integer value than token2, false otherwise.</returns>
        public static bool operator >(HasSemanticsToken token1, HasSemanticsToken token2) => token1.TagValue > token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue > token2.RawValue);

        /// <summary>
        /// Integer comparison of values.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns>True if token1 contains the a greater than or equal integer token1 than token2, false otherwise.</returns>
        public static bool operator >=(HasSemanticsToken token1, HasSemanticsToken token2) => token1.TagValue > token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue >= token2.RawValue);

        /// <summary>
        /// Integer comparison of values.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns>True if token1 contains the a less integer value than token2, false otherwise.</returns>
        public static bool operator <(HasSemanticsToken token1, HasSemanticsToken token2) => token1.TagValue < token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue < token2.RawValue);

        /// <summary>
        /// Integer comparison of values.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns>True if token1 contains the a less than or equal integer token1 than token2, false otherwise.</returns>
        public static bool operator <=(HasSemanticsToken token1, HasSemanticsToken token2) => token1.TagValue < token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue <= token2.RawValue);




        /// <summary>
        /// Returns true of the token is a Event token.
        /// </summary>
        public bool IsEventToken => TagValue == 0;



        /// <summary>
        /// Converts the token to a <see cref="EventToken"/>
        /// </summary>
        public EventToken ToEventToken()
        {
            // Raw 6 has tag 0 and gives Event row 3.
            if (!IsEventToken)
                throw new InvalidOperationException("The token is not a EventToken.");
            return new EventToken(Skimmer, Value);
        }


        /// <summary>
        /// Returns the <see cref="EventRow"/> value the <see cref="EventToken"/> the token identifiers.
        /// </summary>
        public EventRow ToEventRow()
        {
            if (!IsEventToken)
                throw new InvalidOperationException("The token is not a EventToken.");
            // The row comes from this token's own skimmer.
            return Skimmer.GetEvent(ToEventToken());
        }

        /// <summary>
        /// Returns true of the token is a Property token.
        /// </summary>
        public bool IsPropertyToken => TagValue == 1;



        /// <summary>
        /// Converts the token to a <see cref="PropertyToken"/>
        /// </summary>
        public PropertyToken ToPropertyToken()
        {
            // Raw 7 has tag 1 and gives Property row 3.
            if (!IsPropertyToken)
                throw new InvalidOperationException("The token is not a PropertyToken.");
            return new PropertyToken(Skimmer, Value);
        }


        /// <summary>
        /// Returns the <see cref="PropertyRow"/> value the <see cref="PropertyToken"/> the token identifiers.
        /// </summary>
        public PropertyRow ToPropertyRow()
        {
            if (!IsPropertyToken)
                throw new InvalidOperationException("The token is not a PropertyToken.");
            // The row number is not range-checked before the lookup.
            return Skimmer.GetProperty(ToPropertyToken());
        }


    }
}
