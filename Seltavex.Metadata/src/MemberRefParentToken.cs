using System;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Represents a 'MemberRefParent' coded token.
    /// </summary>
    public readonly struct MemberRefParentToken : IEquatable<MemberRefParentToken>
    {

        /// <summary>
        /// Initializes a new instance of <see cref="MemberRefParentToken"/>.
        /// </summary>
        /// <param name="skimmer">The skimmer the token is attached to.</param>
        /// <param name="value">The raw, encoded value.</param>
        public MemberRefParentToken(MDSkimmer skimmer, uint value)
        {
            // Stored unchecked; an unused tag only shows up when the token is validated, printed
            // or converted.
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
        public ushort TagValue => (ushort)(RawValue & 0b111);

        /// <summary>
        /// The effective token value.
        /// </summary>
        public uint Value => RawValue >> 3;

        /// <inheritdoc />
        public override int GetHashCode()
            => Skimmer.GetHashCode() ^ unchecked((int)RawValue);

        /// <inheritdoc />
        [Obsolete("Use FastEquals")]
        public bool Equals(MemberRefParentToken other) => this.FastEquals(in other);

        /// <inheritdoc />
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other) => other is MemberRefParentToken token ? this.FastEquals(in token) : false;


        /// <summary>
        /// Validates that the token is valid.
        /// </summary>
        public void Validate()
        {
            // Returns at once when token checking is off in the skimmer.
            if (!Skimmer.ValidateTokens)
                return;
            // The tag here takes three bits. Raw 0x1B is tag 3 (MethodDef), row 3. The bound
            // allows the row count, and row 0 is not rejected.
            if (IsTypeDefToken && Value > Skimmer.GetRowCount(TableIndex.TypeDef))
                throw new InvalidTokenException($"MemberRefParentToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.TypeDef)}.");
            // The two comparison operators order tokens by tag first, so every TypeDef token sorts
            // before a TypeRef token whatever the row numbers are.
            if (IsTypeRefToken && Value > Skimmer.GetRowCount(TableIndex.TypeRef))
                throw new InvalidTokenException($"MemberRefParentToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.TypeRef)}.");
            // Only tags 0 to 4 name a table. Tags 5 to 7 throw, with the tag in the message, since
            // ToString throws for them.
            if (TagValue > 4)
                throw new InvalidTokenException($"MemberRefParentToken tag {TagValue} names no table.");
            if (IsModuleRefToken && Value > Skimmer.GetRowCount(TableIndex.ModuleRef))
                throw new InvalidTokenException($"MemberRefParentToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.ModuleRef)}.");
            if (IsMethodDefToken && Value > Skimmer.GetRowCount(TableIndex.MethodDef))
                throw new InvalidTokenException($"MemberRefParentToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.MethodDef)}.");
            // With 4 TypeSpec rows, Value 4 passes and Value 5 throws.
            if (IsTypeSpecToken && Value > Skimmer.GetRowCount(TableIndex.TypeSpec))
                throw new InvalidTokenException($"MemberRefParentToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.TypeSpec)}.");
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Stays null for tags 5, 6 and 7, which causes the throw below.
            string? tableKind = null;


            if (IsTypeDefToken)
                tableKind = "TypeDef";
            if (IsTypeRefToken)
                tableKind = "TypeRef";
            if (IsModuleRefToken)
                tableKind = "ModuleRef";
            if (IsMethodDefToken)
                tableKind = "MethodDef";
            if (IsTypeSpecToken)
                tableKind = "TypeSpec";
            // Validate rejects a tag of 5 to 7 before it puts this token into a message.
            if (tableKind == null)
                throw new InvalidOperationException($"Invalid table kind. Tag: {TagValue}");

            // Shows the row number after the shift. For example, raw 0x24 shows "TypeSpec - 4".
            return $"MemberRefParentToken: {tableKind} - {Value}";
        }

        /// <summary>
        /// Fast, bitwise comparison for this instance and another.
        /// </summary>
        /// <param name="other">The other value to test.</param>
        /// <returns>True if both instances have the same encoded value and are from the same <see cref="MDSkimmer"/></returns>
        public bool FastEquals(in MemberRefParentToken other) => FastEquals(in this, in other);

        /// <summary>
        /// Fast, bitwise comparison between two instances.
        /// </summary>
        /// <param name="token1">The first value to test.</param>
        /// <param name="token2">The second value to test.</param>
        /// <returns>True if both instances have the same encoded value and are from the same <see cref="MDSkimmer"/></returns>
        public static bool FastEquals(in MemberRefParentToken token1, in MemberRefParentToken token2) => token1.RawValue == token2.RawValue && token1.Skimmer == token2.Skimmer;

        /// <inheritdoc cref="FastEquals(in MemberRefParentToken, in MemberRefParentToken)"/>
        [Obsolete("Use FastEquals")]
        public static bool operator ==(MemberRefParentToken token1, MemberRefParentToken token2) => FastEquals(in token1, in token2);

        /// <inheritdoc cref="FastEquals(in MemberRefParentToken, in MemberRefParentToken)"/>
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(MemberRefParentToken token1, MemberRefParentToken token2) => !FastEquals(in token1, in token2);

        /// <summary>
        /// Integer comparison of values.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns>True if token1 contains the a greater integer value than token2, false otherwise.</returns>
        public static bool operator >(MemberRefParentToken token1, MemberRefParentToken token2) => token1.TagValue > token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue > token2.RawValue);

        /// <summary>
        /// Integer comparison of values.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns>True if token1 contains the a greater than or equal integer token1 than token2, false otherwise.</returns>
        public static bool operator >=(MemberRefParentToken token1, MemberRefParentToken token2) => token1.TagValue > token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue >= token2.RawValue);

        /// <summary>
        /// Integer comparison of values.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns>True if token1 contains the a less integer value than token2, false otherwise.</returns>
        public static bool operator <(MemberRefParentToken token1, MemberRefParentToken token2) => token1.TagValue < token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue < token2.RawValue);

        /// <summary>
        /// Integer comparison of values.
        /// </summary>
        /// <param name="token1">The first token.</param>
        /// <param name="token2">The second token.</param>
        /// <returns>True if token1 contains the a less than or equal integer token1 than token2, false otherwise.</returns>
        public static bool operator <=(MemberRefParentToken token1, MemberRefParentToken token2) => token1.TagValue < token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue <= token2.RawValue);




        /// <summary>
        /// Returns true of the token is a TypeDef token.
        /// </summary>
        public bool IsTypeDefToken => TagValue == 0;



        /// <summary>
        /// Converts the token to a <see cref="TypeDefToken"/>
        /// </summary>
        public TypeDefToken ToTypeDefToken()
        {
            // Tag 0 only. For example, raw 0x28 gives TypeDef row 5.
            if (!IsTypeDefToken)
                throw new InvalidOperationException("The token is not a TypeDefToken.");
            // The shift by three removes the whole tag, so only the row number goes into the
            // TypeDef token.
            return new TypeDefToken(Skimmer, Value);
        }


        /// <summary>
        /// Returns the <see cref="TypeDefRow"/> value the <see cref="TypeDefToken"/> the token identifiers.
        /// </summary>
        public TypeDefRow ToTypeDefRow()
        {
            if (!IsTypeDefToken)
                throw new InvalidOperationException("The token is not a TypeDefToken.");
            return Skimmer.GetTypeDef(ToTypeDefToken());
        }

        /// <summary>
        /// Returns true of the token is a TypeRef token.
        /// </summary>
        public bool IsTypeRefToken => TagValue == 1;



        /// <summary>
        /// Converts the token to a <see cref="TypeRefToken"/>
        /// </summary>
        public TypeRefToken ToTypeRefToken()
        {
            // Raw 0x29 has tag 1 and gives TypeRef row 5.
            if (!IsTypeRefToken)
                throw new InvalidOperationException("The token is not a TypeRefToken.");
            return new TypeRefToken(Skimmer, Value);
        }


        /// <summary>
        /// Returns the <see cref="TypeRefRow"/> value the <see cref="TypeRefToken"/> the token identifiers.
        /// </summary>
        public TypeRefRow ToTypeRefRow()
        {
            if (!IsTypeRefToken)
                throw new InvalidOperationException("The token is not a TypeRefToken.");
            return Skimmer.GetTypeRef(ToTypeRefToken());
        }

        /// <summary>
        /// Returns true of the token is a ModuleRef token.
        /// </summary>
        public bool IsModuleRefToken => TagValue == 2;



        /// <summary>
        /// Converts the token to a <see cref="ModuleRefToken"/>
        /// </summary>
        public ModuleRefToken ToModuleRefToken()
        {
            // Raw 0x2A has tag 2 and gives ModuleRef row 5.
            if (!IsModuleRefToken)
                throw new InvalidOperationException("The token is not a ModuleRefToken.");
            return new ModuleRefToken(Skimmer, Value);
        }


        /// <summary>
        /// Returns the <see cref="ModuleRefRow"/> value the <see cref="ModuleRefToken"/> the token identifiers.
        /// </summary>
        public ModuleRefRow ToModuleRefRow()
        {
            if (!IsModuleRefToken)
                throw new InvalidOperationException("The token is not a ModuleRefToken.");
            return Skimmer.GetModuleRef(ToModuleRefToken());
        }

        /// <summary>
        /// Returns true of the token is a MethodDef token.
        /// </summary>
        public bool IsMethodDefToken => TagValue == 3;



        /// <summary>
        /// Converts the token to a <see cref="MethodDefToken"/>
        /// </summary>
        public MethodDefToken ToMethodDefToken()
        {
            // Raw 0x2B has tag 3 and gives MethodDef row 5.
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
        /// Returns true of the token is a TypeSpec token.
        /// </summary>
        public bool IsTypeSpecToken => TagValue == 4;



        /// <summary>
        /// Converts the token to a <see cref="TypeSpecToken"/>
        /// </summary>
        public TypeSpecToken ToTypeSpecToken()
        {
            // Raw 0x2C has tag 4 and gives TypeSpec row 5.
            if (!IsTypeSpecToken)
                throw new InvalidOperationException("The token is not a TypeSpecToken.");
            return new TypeSpecToken(Skimmer, Value);
        }


        /// <summary>
        /// Returns the <see cref="TypeSpecRow"/> value the <see cref="TypeSpecToken"/> the token identifiers.
        /// </summary>
        public TypeSpecRow ToTypeSpecRow()
        {
            if (!IsTypeSpecToken)
                throw new InvalidOperationException("The token is not a TypeSpecToken.");
            // The row lookup does its own handling of the row number; nothing is range-checked
            // here.
            return Skimmer.GetTypeSpec(ToTypeSpecToken());
        }


    }
}
