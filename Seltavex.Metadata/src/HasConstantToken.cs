/*
 * Decodes a two-bit-tagged reference that points at a row in the field, parameter or property
 * table, keeping the whole encoded value plus its MDSkimmer. TagValue picks the table and Value
 * the row, and each IsXToken check guards the matching ToXToken and ToXRow conversion, which throw
 * when the tag differs. Equality compares the raw value and the skimmer reference. Ordering sorts
 * by tag first and by raw value second.
 */
using System;

namespace Seltavex.Metadata
{
    public readonly struct HasConstantToken : IEquatable<HasConstantToken>
    {
        public HasConstantToken(MDSkimmer skimmer, uint value)
        {
            Skimmer = skimmer;
            RawValue = value;
        }

        public MDSkimmer Skimmer { get; }
        public uint RawValue { get; }

        /// <summary>
        /// The low two bits hold the tag and the rest hold the row, e.g. RawValue 13 (binary 1101)
        /// has tag 1, a Param, and Value 3.
        /// </summary>
        public ushort TagValue => (ushort)(RawValue & 3);
        public uint Value => RawValue >> 2;

        #region Equality/ordering
        public override int GetHashCode()
        {
            // Uses RawValue rather than Value so that equal rows in different tables, which differ
            // only in tag, usually hash apart.
            return Skimmer.GetHashCode() ^ ((int)RawValue);
        }

        [Obsolete("Use FastEquals")]
        public bool Equals(HasConstantToken other) => FastEquals(other);

        [Obsolete("Use FastEquals")]
        public override bool Equals(object other)
        {
            if (!(other is HasConstantToken otherToken))
                return false;
            return FastEquals(otherToken);
        }

        #endregion

        #region Validation/String encoding
        public void Validate()
        {
            if (!Skimmer.ValidateTokens)
                return;
            // Only the table named by the tag is checked, against its own count. A tag-3 token
            // names no table and throws.
            if (TagValue == 3)
                throw new InvalidTokenException($"HasConstantToken tag {TagValue} names no table.");
            if (this.IsFieldToken && Value > Skimmer.GetRowCount(TableIndex.Field))
                throw new InvalidTokenException($"HasConstantToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.Field)}.");
            if (this.IsParamToken && Value > Skimmer.GetRowCount(TableIndex.Param))
                throw new InvalidTokenException($"HasConstantToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.Param)}.");
            if (this.IsPropertyToken && Value > Skimmer.GetRowCount(TableIndex.Property))
                throw new InvalidTokenException($"HasConstantToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.Property)}.");
        }

        public override string ToString()
        {
            // The tags are mutually exclusive, so at most one assignment runs; a tag of 3 leaves
            // kind null and throws.
            string kind = null;
            if (IsFieldToken) kind = "Field";
            if (IsParamToken) kind = "Param";
            if (IsPropertyToken) kind = "Property";
            if (kind == null)
                throw new InvalidOperationException($"Invalid table kind. Tag: {TagValue}");
            return $"HasConstantToken: {kind} - {Value}";
        }
        #endregion

        #region Equality and ordering operators
        public bool FastEquals(in HasConstantToken other)
        {
            return FastEquals(this, other);
        }

        public static bool FastEquals(in HasConstantToken token1, in HasConstantToken token2)
        {
            // RawValue includes the tag, so Field 3 and Param 3 are unequal even though both have
            // Value 3.
            return (token1.RawValue == token2.RawValue) && object.ReferenceEquals(token1.Skimmer, token2.Skimmer);
        }

        [Obsolete("Use FastEquals")]
        public static bool operator ==(HasConstantToken token1, HasConstantToken token2) => FastEquals(token1, token2);

        [Obsolete("Use !FastEquals")]
        public static bool operator !=(HasConstantToken token1, HasConstantToken token2) => !FastEquals(token1, token2);

        /// <summary>
        /// All Field tokens sort before Param tokens, which sort before Property tokens; within one
        /// tag RawValue order matches Value order, since the tag bits are equal.
        /// </summary>
        public static bool operator >(HasConstantToken token1, HasConstantToken token2) => token1.TagValue > token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue > token2.RawValue);

        public static bool operator >=(HasConstantToken token1, HasConstantToken token2) => token1.TagValue > token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue >= token2.RawValue);

        public static bool operator <(HasConstantToken token1, HasConstantToken token2) => token1.TagValue < token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue < token2.RawValue);

        public static bool operator <=(HasConstantToken token1, HasConstantToken token2) => token1.TagValue < token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue <= token2.RawValue);
        #endregion

        #region HasConstant
        public bool IsFieldToken => TagValue == 0;
        /// <summary>
        /// Only the tag is checked; the resulting FieldToken carries Value unvalidated against the
        /// field row count.
        /// </summary>
        public FieldToken ToFieldToken()
        {
            if (!IsFieldToken)
                throw new InvalidOperationException("The token is not a FieldToken.");
            return new FieldToken(Skimmer, Value);
        }

        /// <summary>
        /// Checks the tag itself before building the token, so a wrong tag throws the same message
        /// whichever conversion is called.
        /// </summary>
        public FieldRow ToFieldRow()
        {
            if (!IsFieldToken)
                throw new InvalidOperationException("The token is not a FieldToken.");
            return Skimmer.GetField(ToFieldToken());
        }

        public bool IsParamToken => TagValue == 1;
        public ParamToken ToParamToken()
        {
            if (!IsParamToken)
                throw new InvalidOperationException("The token is not a ParamToken.");
            return new ParamToken(Skimmer, Value);
        }

        public ParamRow ToParamRow()
        {
            if (!IsParamToken)
                throw new InvalidOperationException("The token is not a ParamToken.");
            return Skimmer.GetParam(ToParamToken());
        }

        public bool IsPropertyToken => TagValue == 2;
        public PropertyToken ToPropertyToken()
        {
            if (!IsPropertyToken)
                throw new InvalidOperationException("The token is not a PropertyToken.");
            return new PropertyToken(Skimmer, Value);
        }

        public PropertyRow ToPropertyRow()
        {
            if (!IsPropertyToken)
                throw new InvalidOperationException("The token is not a PropertyToken.");
            return Skimmer.GetProperty(ToPropertyToken());
        }
        #endregion
    }
}
