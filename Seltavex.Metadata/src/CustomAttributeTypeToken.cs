/*
 * Wraps a 32-bit coded index that names a custom attribute's constructor, together with the
 * MDSkimmer it came from. The low three bits pick the table and the remaining bits give the row.
 * Callers test IsMethodDefToken or IsMemberRefToken, then convert with the matching To...Token or
 * To...Row method, which throws for the other tag. Validate checks the tag and the row bounds
 * against the skimmer, but only while its ValidateTokens flag is set. Equality needs the same raw
 * value and the same skimmer instance, while the ordering operators ignore the skimmer.
 */
using System;

namespace Seltavex.Metadata
{
    public readonly struct CustomAttributeTypeToken: IEquatable<CustomAttributeTypeToken>
    {
        public CustomAttributeTypeToken(MDSkimmer skimmer, uint value)
        {
            Skimmer = skimmer;
            RawValue = value;
        }

        public MDSkimmer Skimmer { get; }

        public uint RawValue { get; }

        /// <summary>
        /// The tag is the low three bits. RawValue 27 is binary 11011, so its tag is 3, which is a
        /// MemberRef.
        /// </summary>
        public ushort TagValue => (ushort)(RawValue & 0x7);

        /// <summary>
        /// Shifting the tag out leaves the row number, so RawValue 27 gives row 3. At most 29 bits
        /// remain for the row.
        /// </summary>
        public uint Value => RawValue >> 3;

        /// <summary>
        /// This agrees with FastEquals, because equal tokens share both the skimmer reference and
        /// the raw value and so hash alike. A default token has a null Skimmer and throws
        /// NullReferenceException here.
        /// </summary>
        public override int GetHashCode() => Skimmer.GetHashCode() ^ unchecked((int)RawValue);

        [Obsolete("Use FastEquals")]
        public bool Equals(CustomAttributeTypeToken other) => this.FastEquals(other);

        [Obsolete("Use FastEquals")]
        public override bool Equals(object other) => other is CustomAttributeTypeToken o && this.FastEquals(o);

        /// <summary>
        /// Returns early when validation is off. Tags other than 2 and 3 name no table and throw.
        /// </summary>
        public void Validate()
        {
            if (!Skimmer.ValidateTokens)
                return;

            // The tag test runs before the range tests because their messages interpolate this
            // token, and ToString throws for any tag it cannot name.
            if (!IsMethodDefToken && !IsMemberRefToken)
                throw new InvalidTokenException($"CustomAttributeTypeToken tag {TagValue} names no table.");
            // The limit is the row count, so one index beyond the last row throws.
            if (IsMethodDefToken && Value > Skimmer.GetRowCount(TableIndex.MethodDef))
                throw new InvalidTokenException($"CustomAttributeTypeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.MethodDef)}.");
            if (IsMemberRefToken && Value > Skimmer.GetRowCount(TableIndex.MemberRef))
                throw new InvalidTokenException($"CustomAttributeTypeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.MemberRef)}.");
        }

        /// <summary>
        /// Only tags 2 and 3 get a name. Any other tag, such as 0 or 5, throws instead of producing
        /// text, so logging a malformed token also throws.
        /// </summary>
        public override string ToString()
        {
            string kind = null;
            if (IsMethodDefToken)
                kind = "MethodDef";
            if (IsMemberRefToken)
                kind = "MemberRef";

            if (kind == null)
                throw new InvalidOperationException($"Invalid table kind. Tag: {TagValue}");

            return $"CustomAttributeTypeToken: {kind} - {Value}";
        }

        public bool FastEquals(in CustomAttributeTypeToken other) => FastEquals(in this, in other);

        public static bool FastEquals(in CustomAttributeTypeToken token1, in CustomAttributeTypeToken token2)
        {
            // The skimmer is compared by reference, not with Equals, so two skimmer objects over
            // the same metadata still give unequal tokens.
            return token1.RawValue == token2.RawValue && ReferenceEquals(token1.Skimmer, token2.Skimmer);
        }

        [Obsolete("Use FastEquals")]
        public static bool operator ==(CustomAttributeTypeToken token1, CustomAttributeTypeToken token2) => FastEquals(in token1, in token2);

        [Obsolete("Use !FastEquals")]
        public static bool operator !=(CustomAttributeTypeToken token1, CustomAttributeTypeToken token2) => !FastEquals(in token1, in token2);

        public static bool operator >(CustomAttributeTypeToken token1, CustomAttributeTypeToken token2)
        {
            // Tokens order by tag first, then by raw value, and within one tag the raw order
            // equals the row order. The skimmer is ignored, so tokens from different skimmers with
            // the same raw value are neither greater nor less, yet FastEquals still returns false
            // for them.
            return token1.TagValue > token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue > token2.RawValue);
        }

        public static bool operator >=(CustomAttributeTypeToken token1, CustomAttributeTypeToken token2)
        {
            return token1.TagValue > token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue >= token2.RawValue);
        }

        public static bool operator <(CustomAttributeTypeToken token1, CustomAttributeTypeToken token2)
        {
            return token1.TagValue < token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue < token2.RawValue);
        }

        public static bool operator <=(CustomAttributeTypeToken token1, CustomAttributeTypeToken token2)
        {
            return token1.TagValue < token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue <= token2.RawValue);
        }

        public bool IsMethodDefToken => TagValue == 0x2;

        public MethodDefToken ToMethodDefToken()
        {
            if (!IsMethodDefToken)
                throw new InvalidOperationException("The token is not a MethodDefToken.");

            // The new token carries only the row number, with the tag dropped, on the same
            // skimmer. This method does no bounds check of its own, so call Validate first if the
            // row may be out of range.
            return new MethodDefToken(Skimmer, Value);
        }

        public MethodDefRow ToMethodDefRow()
        {
            if (!IsMethodDefToken)
                throw new InvalidOperationException("The token is not a MethodDefToken.");

            // ToMethodDefToken repeats the tag test, and the row lookup is left to the skimmer.
            return Skimmer.GetMethodDef(ToMethodDefToken());
        }

        public bool IsMemberRefToken => TagValue == 0x3;

        public MemberRefToken ToMemberRefToken()
        {
            if (!IsMemberRefToken)
                throw new InvalidOperationException("The token is not a MemberRefToken.");

            return new MemberRefToken(Skimmer, Value);
        }

        public MemberRefRow ToMemberRefRow()
        {
            if (!IsMemberRefToken)
                throw new InvalidOperationException("The token is not a MemberRefToken.");

            // This builds the MemberRef token the same way and hands it to the skimmer for the row
            // lookup.
            return Skimmer.GetMemberRef(ToMemberRefToken());
        }
    }
}
