/*
 * Wraps a 32-bit coded index that points at a File, AssemblyRef or ExportedType row, together with
 * the MDSkimmer that produced it. The low two bits select the table and the remaining bits hold
 * the row number. A caller checks one of the three Is...Token properties and then converts with
 * the matching To...Token or To...Row method, which throws on any other tag. Validate rejects the
 * unused tag 3 and out-of-range rows, but only when the skimmer has ValidateTokens on. Tokens are
 * equal only with the same raw value and the same skimmer instance.
 */
using System;

namespace Seltavex.Metadata
{
    public readonly struct ImplementationToken: IEquatable<ImplementationToken>
    {
        public ImplementationToken(MDSkimmer skimmer, uint value)
        {
            Skimmer = skimmer;
            RawValue = value;
        }

        public MDSkimmer Skimmer { get; }

        public uint RawValue { get; }

        /// <summary>
        /// The tag has two bits: 0 is File, 1 is AssemblyRef and 2 is ExportedType. RawValue 10 is
        /// binary 1010, so its tag is 2.
        /// </summary>
        public ushort TagValue => (ushort)(RawValue & 0x3);

        /// <summary>
        /// RawValue 10 shifted right by 2 gives row 2 of ExportedType, leaving up to 30 bits for
        /// the row.
        /// </summary>
        public uint Value => RawValue >> 2;

        /// <summary>
        /// Equal tokens share both the skimmer reference and the raw value, so they hash alike. A
        /// default token has a null Skimmer and throws NullReferenceException here.
        /// </summary>
        public override int GetHashCode() => Skimmer.GetHashCode() ^ unchecked((int)RawValue);

        [Obsolete("Use FastEquals")]
        public bool Equals(ImplementationToken other) => this.FastEquals(other);

        [Obsolete("Use FastEquals")]
        public override bool Equals(object other) => other is ImplementationToken o && this.FastEquals(o);

        /// <summary>
        /// Does nothing when the skimmer has validation turned off. A tag of 3 names no table and
        /// throws.
        /// </summary>
        public void Validate()
        {
            if (!Skimmer.ValidateTokens)
                return;

            // The tag 3 test runs first because the range messages below interpolate this token,
            // and ToString throws for tag 3.
            if (TagValue == 3)
                throw new InvalidTokenException($"ImplementationToken tag {TagValue} names no table.");
            // The row may be as large as the row count, so one past the last row throws.
            if (IsFileToken && Value > Skimmer.GetRowCount(TableIndex.File))
                throw new InvalidTokenException($"ImplementationToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.File)}.");
            // The three tags exclude each other, so at most one of these range checks applies. Row
            // 0 never exceeds an unsigned row count, so it passes every check.
            if (IsAssemblyRefToken && Value > Skimmer.GetRowCount(TableIndex.AssemblyRef))
                throw new InvalidTokenException($"ImplementationToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.AssemblyRef)}.");
            if (IsExportedTypeToken && Value > Skimmer.GetRowCount(TableIndex.ExportedType))
                throw new InvalidTokenException($"ImplementationToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.ExportedType)}.");
        }

        /// <summary>
        /// Tag 3 matches none of the three tests, leaves kind null and makes ToString throw. This
        /// means even formatting a malformed token for a log fails.
        /// </summary>
        public override string ToString()
        {
            string kind = null;
            if (IsFileToken)
                kind = "File";
            if (IsAssemblyRefToken)
                kind = "AssemblyRef";
            if (IsExportedTypeToken)
                kind = "ExportedType";

            if (kind == null)
                throw new InvalidOperationException($"Invalid table kind. Tag: {TagValue}");

            return $"ImplementationToken: {kind} - {Value}";
        }

        public bool FastEquals(in ImplementationToken other) => FastEquals(in this, in other);

        public static bool FastEquals(in ImplementationToken token1, in ImplementationToken token2)
        {
            // The skimmer is compared by reference, not with Equals, so two skimmer objects over
            // the same metadata yield unequal tokens.
            return token1.RawValue == token2.RawValue && ReferenceEquals(token1.Skimmer, token2.Skimmer);
        }

        [Obsolete("Use FastEquals")]
        public static bool operator ==(ImplementationToken token1, ImplementationToken token2) => FastEquals(in token1, in token2);

        [Obsolete("Use !FastEquals")]
        public static bool operator !=(ImplementationToken token1, ImplementationToken token2) => !FastEquals(in token1, in token2);

        public static bool operator >(ImplementationToken token1, ImplementationToken token2)
        {
            // File tokens sort before AssemblyRef tokens, which sort before ExportedType tokens.
            // Within one tag the raw order equals the row order. The skimmer plays no part, so
            // tokens from different skimmers with the same raw value are neither greater nor less,
            // yet FastEquals still returns false for them.
            return token1.TagValue > token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue > token2.RawValue);
        }

        public static bool operator >=(ImplementationToken token1, ImplementationToken token2)
        {
            return token1.TagValue > token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue >= token2.RawValue);
        }

        public static bool operator <(ImplementationToken token1, ImplementationToken token2)
        {
            return token1.TagValue < token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue < token2.RawValue);
        }

        public static bool operator <=(ImplementationToken token1, ImplementationToken token2)
        {
            return token1.TagValue < token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue <= token2.RawValue);
        }

        public bool IsFileToken => TagValue == 0x0;

        public FileToken ToFileToken()
        {
            if (!IsFileToken)
                throw new InvalidOperationException("The token is not a FileToken.");

            // Only the row number is passed on, with the tag stripped, on the same skimmer. This
            // method does no bounds check of its own.
            return new FileToken(Skimmer, Value);
        }

        public FileRow ToFileRow()
        {
            if (!IsFileToken)
                throw new InvalidOperationException("The token is not a FileToken.");

            // ToFileToken repeats the tag test, and fetching the row is left to the skimmer.
            return Skimmer.GetFile(ToFileToken());
        }

        public bool IsAssemblyRefToken => TagValue == 0x1;

        public AssemblyRefToken ToAssemblyRefToken()
        {
            if (!IsAssemblyRefToken)
                throw new InvalidOperationException("The token is not a AssemblyRefToken.");

            return new AssemblyRefToken(Skimmer, Value);
        }

        public AssemblyRefRow ToAssemblyRefRow()
        {
            if (!IsAssemblyRefToken)
                throw new InvalidOperationException("The token is not a AssemblyRefToken.");

            // The AssemblyRef token is built the same way and passed to the skimmer for the row
            // lookup.
            return Skimmer.GetAssemblyRef(ToAssemblyRefToken());
        }

        public bool IsExportedTypeToken => TagValue == 0x2;

        public ExportedTypeToken ToExportedTypeToken()
        {
            if (!IsExportedTypeToken)
                throw new InvalidOperationException("The token is not a ExportedTypeToken.");

            return new ExportedTypeToken(Skimmer, Value);
        }

        public ExportedTypeRow ToExportedTypeRow()
        {
            if (!IsExportedTypeToken)
                throw new InvalidOperationException("The token is not a ExportedTypeToken.");

            // The ExportedType token is built the same way and passed to the skimmer for the row
            // lookup.
            return Skimmer.GetExportedType(ToExportedTypeToken());
        }
    }
}
