using System;

namespace Seltavex.Metadata
{
    /// <summary>
    /// A reference into either the Field or the Param table, selected by the lowest bit of the raw
    /// value. It also keeps the skimmer it was read from, which the row lookups and range checks
    /// use.
    /// </summary>
    public readonly struct HasFieldMarshalToken : IEquatable<HasFieldMarshalToken>
    {
        /// <summary>
        /// The raw value is stored as given, with the tag still in its lowest bit. No range check
        /// runs here; call Validate to compare the row number with the table sizes.
        /// </summary>
        public HasFieldMarshalToken(MDSkimmer skimmer, uint value)
        {
            Skimmer = skimmer;
            RawValue = value;
        }

        public MDSkimmer Skimmer { get; }
        public uint RawValue { get; }

        /// <summary>
        /// The lowest bit alone selects the table: 0 is Field and 1 is Param. For example, a raw
        /// value of 7 gives tag 7 &amp; 1 = 1, which is Param.
        /// </summary>
        public ushort TagValue => (ushort) (RawValue & 0x1);
        /// <summary>
        /// The row number is the raw value with the single tag bit shifted out. For example, a raw
        /// value of 7 gives 7 &gt;&gt; 1 = 3, so this names Param row 3.
        /// </summary>
        public uint Value => RawValue >> 1;
        /// <summary>
        /// This agrees with FastEquals: equal tokens share the skimmer and the raw value, so they
        /// hash alike.
        /// </summary>
        public override int GetHashCode() => Skimmer.GetHashCode() ^ (int) RawValue;
        /// <summary>
        /// The equality members all route through FastEquals, so they give the same answer as
        /// calling it directly.
        /// </summary>
        [Obsolete("Use FastEquals")]
        public bool Equals(HasFieldMarshalToken other) => FastEquals(other);
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other) => other is HasFieldMarshalToken t && FastEquals(t);

        /// <summary>
        /// Throws InvalidTokenException when the row number is past the allowed bound for the Field
        /// or Param table. This only applies when the skimmer asks for token checks.
        /// </summary>
        public void Validate()
        {
            if (!Skimmer.ValidateTokens) return;
            // A row number may go up to the row count before this throws. With 4 Field rows, 4
            // passes and 5 throws. Row number 0 is never rejected here.
            if (IsFieldToken && Value > Skimmer.GetRowCount(TableIndex.Field))
                throw new InvalidTokenException($"HasFieldMarshalToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.Field)}.");
            // The same bound applies to Param, using the Param table's own row count.
            if (IsParamToken && Value > Skimmer.GetRowCount(TableIndex.Param))
                throw new InvalidTokenException($"HasFieldMarshalToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.Param)}.");
        }

        public override string ToString()
        {
            // Only the low bit is tested, so exactly one of the two checks below matches.
            string? table = null;
            if (IsFieldToken) table = nameof(TableIndex.Field);
            if (IsParamToken) table = nameof(TableIndex.Param);
            // Both possible tag values are handled, so table is always set. The throw only guards
            // the shape shared with the wider token types.
            if (table == null) throw new InvalidOperationException($"Invalid table kind. Tag: {TagValue}");
            return $"HasFieldMarshalToken: {table} - {Value}";
        }

        /// <summary>
        /// Same result as FastEquals. The operator takes both tokens by value rather than by
        /// in-reference.
        /// </summary>
        [Obsolete("Use FastEquals")]
        public static bool operator ==(HasFieldMarshalToken token1, HasFieldMarshalToken token2) => FastEquals(token1, token2);
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(HasFieldMarshalToken token1, HasFieldMarshalToken token2) => !FastEquals(token1, token2);
        /// <summary>
        /// Tokens sort by tag first, so all Field tokens come before all Param tokens. Within one
        /// tag the raw value decides the order, which matches ordering by row number because the
        /// tag bit is the same on both sides.
        /// </summary>
        public static bool operator >(HasFieldMarshalToken token1, HasFieldMarshalToken token2) => token1.TagValue > token2.TagValue || token1.TagValue == token2.TagValue && token1.RawValue > token2.RawValue;
        public static bool operator >=(HasFieldMarshalToken token1, HasFieldMarshalToken token2) => token1.TagValue > token2.TagValue || token1.TagValue == token2.TagValue && token1.RawValue >= token2.RawValue;
        public static bool operator <(HasFieldMarshalToken token1, HasFieldMarshalToken token2) => token1.TagValue < token2.TagValue || token1.TagValue == token2.TagValue && token1.RawValue < token2.RawValue;
        public static bool operator <=(HasFieldMarshalToken token1, HasFieldMarshalToken token2) => token1.TagValue < token2.TagValue || token1.TagValue == token2.TagValue && token1.RawValue <= token2.RawValue;

        /// <summary>
        /// The in-parameter passes the struct by reference, which avoids copying the skimmer
        /// reference and raw value on each call.
        /// </summary>
        public bool FastEquals(in HasFieldMarshalToken other) => FastEquals(this, other);
        /// <summary>
        /// Two tokens are equal only when their raw values match and they come from the very same
        /// skimmer instance. Equal rows read from two separate skimmers compare unequal.
        /// </summary>
        public static bool FastEquals(in HasFieldMarshalToken token1, in HasFieldMarshalToken token2) => token1.RawValue == token2.RawValue && ReferenceEquals(token1.Skimmer, token2.Skimmer);

        
        /// <summary>
        /// True if this token is a FieldToken. Use ToFieldToken to convert.
        /// </summary>
        public bool IsFieldToken => TagValue == 0;

        /// <summary>
        /// Converts this generic token to a typed FieldToken.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the token is not a FieldToken</exception>
        public FieldToken ToFieldToken()
        {
            // The tag is checked before the typed token is built, so a Param-tagged value is never
            // read as a Field row number.
            if (!IsFieldToken)
                throw new InvalidOperationException("The token is not a FieldToken.");
            return new FieldToken(Skimmer, Value);
        }
            
        /// <summary>
        /// Converts this token to the corresponding Field row.
        /// </summary>
        /// <exception cref="InvalidTokenException">Thrown if the token address is invalid</exception>
        public FieldRow ToFieldRow() => Skimmer.GetField(ToFieldToken());


        /// <summary>
        /// True if this token is a ParamToken. Use ToParamToken to convert.
        /// </summary>
        public bool IsParamToken => TagValue == 1;

        /// <summary>
        /// Converts this generic token to a typed ParamToken.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the token is not a ParamToken</exception>
        public ParamToken ToParamToken()
        {
            // The tag is checked before the typed token is built, so a Field-tagged value is never
            // read as a Param row number.
            if (!IsParamToken)
                throw new InvalidOperationException("The token is not a ParamToken.");
            return new ParamToken(Skimmer, Value);
        }
            
        /// <summary>
        /// Converts this token to the corresponding Param row.
        /// </summary>
        /// <exception cref="InvalidTokenException">Thrown if the token address is invalid</exception>
        public ParamRow ToParamRow() => Skimmer.GetParam(ToParamToken());
    }
}
