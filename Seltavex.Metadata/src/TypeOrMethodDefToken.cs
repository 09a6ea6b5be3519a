/*
 * Wraps a 32-bit coded index that points at either a TypeDef or a MethodDef row, together with the
 * MDSkimmer it came from. The lowest bit is the tag and the remaining 31 bits give the row number.
 * A single tag bit means every raw value decodes to one of the two kinds. A caller checks
 * IsTypeDefToken or IsMethodDefToken, then converts with the matching To...Token or To...Row
 * method, which throws on the other kind. Equality needs the same raw value and the same skimmer
 * instance, while ordering ignores the skimmer.
 */
using System;

namespace Seltavex.Metadata
{
    public readonly struct TypeOrMethodDefToken: IEquatable<TypeOrMethodDefToken>
    {
        public TypeOrMethodDefToken(MDSkimmer skimmer, uint value)
        {
            Skimmer = skimmer;
            RawValue = value;
        }

        public MDSkimmer Skimmer { get; }

        public uint RawValue { get; }

        /// <summary>
        /// The tag is one bit: 0 is TypeDef and 1 is MethodDef. RawValue 7 is binary 111, so its
        /// tag is 1.
        /// </summary>
        public ushort TagValue => (ushort)(RawValue & 0x1);

        /// <summary>
        /// RawValue 7 shifted right by 1 gives row 3 of MethodDef.
        /// </summary>
        public uint Value => RawValue >> 1;

        /// <summary>
        /// Equal tokens share both the skimmer reference and the raw value, so they hash alike. A
        /// default token has a null Skimmer and throws NullReferenceException here.
        /// </summary>
        public override int GetHashCode() => Skimmer.GetHashCode() ^ unchecked((int)RawValue);

        [Obsolete("Use FastEquals")]
        public bool Equals(TypeOrMethodDefToken other) => this.FastEquals(other);

        [Obsolete("Use FastEquals")]
        public override bool Equals(object other) => other is TypeOrMethodDefToken o && this.FastEquals(o);

        /// <summary>
        /// Does nothing when validation is off. The limit is the row count, so one past the end
        /// throws.
        /// </summary>
        public void Validate()
        {
            if (!Skimmer.ValidateTokens)
                return;

            // No tag check is needed because both tag values name a table. Exactly one of these
            // two checks applies, and row 0 passes either one.
            if (IsTypeDefToken && Value > Skimmer.GetRowCount(TableIndex.TypeDef))
                throw new InvalidTokenException($"TypeOrMethodDefToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.TypeDef)}.");
            if (IsMethodDefToken && Value > Skimmer.GetRowCount(TableIndex.MethodDef))
                throw new InvalidTokenException($"TypeOrMethodDefToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.MethodDef)}.");
        }

        /// <summary>
        /// Both tags are handled, so kind is set for any raw value.
        /// </summary>
        public override string ToString()
        {
            string kind = null;
            if (IsTypeDefToken)
                kind = "TypeDef";
            if (IsMethodDefToken)
                kind = "MethodDef";

            if (kind == null)
                throw new InvalidOperationException($"Invalid table kind. Tag: {TagValue}");

            return $"TypeOrMethodDefToken: {kind} - {Value}";
        }

        public bool FastEquals(in TypeOrMethodDefToken other) => FastEquals(in this, in other);

        public static bool FastEquals(in TypeOrMethodDefToken token1, in TypeOrMethodDefToken token2)
        {
            // The skimmer is compared by reference, so tokens read through two different skimmer
            // objects are never equal.
            return token1.RawValue == token2.RawValue && ReferenceEquals(token1.Skimmer, token2.Skimmer);
        }

        [Obsolete("Use FastEquals")]
        public static bool operator ==(TypeOrMethodDefToken token1, TypeOrMethodDefToken token2) => FastEquals(in token1, in token2);

        [Obsolete("Use !FastEquals")]
        public static bool operator !=(TypeOrMethodDefToken token1, TypeOrMethodDefToken token2) => !FastEquals(in token1, in token2);

        public static bool operator >(TypeOrMethodDefToken token1, TypeOrMethodDefToken token2)
        {
            // All TypeDef tokens sort before all MethodDef tokens, and raw value decides within a
            // tag. The skimmer is not compared, so tokens from different skimmers with the same
            // raw value are neither greater nor less, yet FastEquals still returns false for them.
            return token1.TagValue > token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue > token2.RawValue);
        }

        public static bool operator >=(TypeOrMethodDefToken token1, TypeOrMethodDefToken token2)
        {
            return token1.TagValue > token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue >= token2.RawValue);
        }

        public static bool operator <(TypeOrMethodDefToken token1, TypeOrMethodDefToken token2)
        {
            return token1.TagValue < token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue < token2.RawValue);
        }

        public static bool operator <=(TypeOrMethodDefToken token1, TypeOrMethodDefToken token2)
        {
            return token1.TagValue < token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue <= token2.RawValue);
        }

        public bool IsTypeDefToken => TagValue == 0x0;

        public TypeDefToken ToTypeDefToken()
        {
            if (!IsTypeDefToken)
                throw new InvalidOperationException("The token is not a TypeDefToken.");

            // The new token carries only the row number, with the tag bit stripped, on the same
            // skimmer. This method does no bounds check of its own.
            return new TypeDefToken(Skimmer, Value);
        }

        public TypeDefRow ToTypeDefRow()
        {
            if (!IsTypeDefToken)
                throw new InvalidOperationException("The token is not a TypeDefToken.");

            // ToTypeDefToken repeats the tag test, and fetching the row is left to the skimmer.
            return Skimmer.GetTypeDef(ToTypeDefToken());
        }

        public bool IsMethodDefToken => TagValue == 0x1;

        public MethodDefToken ToMethodDefToken()
        {
            if (!IsMethodDefToken)
                throw new InvalidOperationException("The token is not a MethodDefToken.");

            return new MethodDefToken(Skimmer, Value);
        }

        public MethodDefRow ToMethodDefRow()
        {
            if (!IsMethodDefToken)
                throw new InvalidOperationException("The token is not a MethodDefToken.");

            // The MethodDef token is built the same way and passed to the skimmer for the row
            // lookup.
            return Skimmer.GetMethodDef(ToMethodDefToken());
        }
    }
}
