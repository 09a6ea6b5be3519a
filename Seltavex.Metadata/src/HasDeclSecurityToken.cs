using System;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Represents a 'HasDeclSecurity' coded token.
    /// </summary>
    public readonly struct HasDeclSecurityToken : IEquatable<HasDeclSecurityToken>
    {

        /// <summary>
        /// Initializes a new instance of <see cref="HasDeclSecurityToken"/>.
        /// </summary>
        /// <param name="skimmer">The skimmer the token is attached to.</param>
        /// <param name="value">The raw, encoded value.</param>
        public HasDeclSecurityToken(MDSkimmer skimmer, uint value)
        {
            // The raw value is stored as given and is not checked here; nothing is thrown until
            // Validate, ToString or a conversion is called.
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
        public ushort TagValue => (ushort)(RawValue & 0b11);

        /// <summary>
        /// The effective token value.
        /// </summary>
        public uint Value => RawValue >> 2;

        /// <inheritdoc />
        public override int GetHashCode()
            => Skimmer.GetHashCode() ^ unchecked((int)RawValue);

        /// <inheritdoc />
        [Obsolete("Use FastEquals")]
        public bool Equals(HasDeclSecurityToken other) => this.FastEquals(in other);

        /// <inheritdoc />
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other) => other is HasDeclSecurityToken token ? this.FastEquals(in token) : false;


        /// <summary>
        /// Validates that the token is valid.
        /// </summary>
        public void Validate()
        {
            // When the skimmer has token checking turned off, this returns at once and no row
            // bound is checked.
            if (!Skimmer.ValidateTokens)
                return;
            // The bound is the row count, so a row number one past the last row throws. With 10
            // TypeDef rows, Value 10 passes and 11 throws. Value 0 is never rejected.
            if (IsTypeDefToken && Value > Skimmer.GetRowCount(TableIndex.TypeDef))
                throw new InvalidTokenException($"HasDeclSecurityToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.TypeDef)}.");
            // The low two bits hold the tag and the rest the row number. For example, raw 0x0D has
            // tag 1 (MethodDef) and row 3.
            if (IsMethodDefToken && Value > Skimmer.GetRowCount(TableIndex.MethodDef))
                throw new InvalidTokenException($"HasDeclSecurityToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.MethodDef)}.");
            // Tag 3 names no table, so it throws here with the tag alone, since ToString throws
            // for it.
            if (TagValue == 3)
                throw new InvalidTokenException($"HasDeclSecurityToken tag {TagValue} names no table.");
            if (IsAssemblyToken && Value > Skimmer.GetRowCount(TableIndex.Assembly))
                throw new InvalidTokenException($"HasDeclSecurityToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.Assembly)}.");
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Stays null when the tag matches no kind; the check below turns that into an
            // exception.
            string? tableKind = null;


            // At most one of these tests can match, because each compares TagValue with a
            // different constant.
            if (IsTypeDefToken)
                tableKind = "TypeDef";
            if (IsMethodDefToken)
                tableKind = "MethodDef";
            if (IsAssemblyToken)
                tableKind = "Assembly";
            // Reached with tag 3, which the two-bit mask can yield but no kind uses. Validate
            // rejects that tag before it builds a message from this method.
            if (tableKind == null)
                throw new InvalidOperationException($"Invalid table kind. Tag: {TagValue}");

            // The printed number is the decoded row number, not RawValue. For example, raw 0x0D
            // prints "MethodDef - 3".
            return $"HasDeclSecurityToken: {tableKind} - {Value}";
        }

        /// <summary>
        /// Fast, bitwise comparison for this instance and another.
        /// </summary>
        /// <param name="other">The other value to test.</param>
        /// <returns>True if both instances have the same encoded value and are from the same <see cref="MDSkimmer"/></returns>
        public bool FastEquals(in HasDeclSecurityToken other) => FastEquals(in this, in other);

        /// <summary>
        /// Fast, bitwise comparison between two instances.
        /// </summary>
        /// <param name="token1">The first value to test.</param>
        /// <param name="token2">The second value to test.</param>
        /// <returns>True if both instances have the same encoded value and are from the same <see cref="MDSkimmer"/></returns>
        public static bool FastEquals(in HasDeclSecurityToken token1, in HasDeclSecurityToken token2) => token1.RawValue == token2.RawValue && token1.Skimmer == token2.Skimmer;

        /// <inheritdoc cref="FastEquals(in HasDeclSecurityToken, in HasDeclSecurityToken)"/>
        [Obsolete("Use FastEquals")]
        public static bool operator ==(HasDeclSecurityToken token1, HasDeclSecurityToken token2) => FastEquals(in token1, in token2);

        /// <inheritdoc cref="FastEquals(in HasDeclSecurityToken, in HasDeclSecurityToken)"/>
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(HasDeclSecurityToken token1, HasDeclSecurityToken token2) => !FastEquals(in token1, in token2);

        /// <summary>
        /// Integer comparison of values.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns>True if token1 contains the a greater integer value than token2, false otherwise.</returns>
        public static bool operator >(HasDeclSecurityToken token1, HasDeclSecurityToken token2) => token1.TagValue > token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue > token2.RawValue);

        /// <summary>
        /// Integer comparison of values.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns>True if token1 contains the a greater than or equal integer token1 than token2, false otherwise.</returns>
        public static bool operator >=(HasDeclSecurityToken token1, HasDeclSecurityToken token2) => token1.TagValue > token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue >= token2.RawValue);

        /// <summary>
        /// Integer comparison of values.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns>True if token1 contains the a less integer value than token2, false otherwise.</returns>
        public static bool operator <(HasDeclSecurityToken token1, HasDeclSecurityToken token2) => token1.TagValue < token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue < token2.RawValue);

        /// <summary>
        /// Integer comparison of values.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns>True if token1 contains the a less than or equal integer token1 than token2, false otherwise.</returns>
        public static bool operator <=(HasDeclSecurityToken token1, HasDeclSecurityToken token2) => token1.TagValue < token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue <= token2.RawValue);




        /// <summary>
        /// Returns true of the token is a TypeDef token.
        /// </summary>
        public bool IsTypeDefToken => TagValue == 0;



        /// <summary>
        /// Converts the token to a <see cref="TypeDefToken"/>
        /// </summary>
        public TypeDefToken ToTypeDefToken()
        {
            // Value drops the two tag bits, so the new token gets the bare row number, for example
            // raw 0x14 gives row 5.
            if (!IsTypeDefToken)
                throw new InvalidOperationException("The token is not a TypeDefToken.");
            return new TypeDefToken(Skimmer, Value);
        }


        /// <summary>
        /// Returns the <see cref="TypeDefRow"/> value the <see cref="TypeDefToken"/> the token identifiers.
        /// </summary>
        public TypeDefRow ToTypeDefRow()
        {
            // Checked again here so the message names the expected kind before any row lookup is
            // made.
            if (!IsTypeDefToken)
                throw new InvalidOperationException("The token is not a TypeDefToken.");
            // The row is fetched from the skimmer this token is attached to; the row number is not
            // range-checked here.
            return Skimmer.GetTypeDef(ToTypeDefToken());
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
            // Raw 0x0D passes (tag 1) and gives row 3.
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
            return Skimmer.GetMethodDef(ToMethodDefToken());
        }

        /// <summary>
        /// Returns true of the token is a Assembly token.
        /// </summary>
        public bool IsAssemblyToken => TagValue == 2;



        /// <summary>
        /// Converts the token to a <see cref="AssemblyToken"/>
        /// </summary>
        public AssemblyToken ToAssemblyToken()
        {
            // Raw 0x0E passes (tag 2) and gives row 3.
            if (!IsAssemblyToken)
                throw new InvalidOperationException("The token is not a AssemblyToken.");
            return new AssemblyToken(Skimmer, Value);
        }


        /// <summary>
        /// Returns the <see cref="AssemblyRow"/> value the <see cref="AssemblyToken"/> the token identifiers.
        /// </summary>
        public AssemblyRow ToAssemblyRow()
        {
            if (!IsAssemblyToken)
                throw new InvalidOperationException("The token is not a AssemblyToken.");
            return Skimmer.GetAssembly(ToAssemblyToken());
        }


    }
}
