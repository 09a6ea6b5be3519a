/*
 * Wraps a 32-bit coded index that names where a type reference resolves, together with the
 * MDSkimmer it belongs to. The low two bits choose among Module, ModuleRef, AssemblyRef and
 * TypeRef, and the rest is the row number. Each of the four two-bit tags names a table, so any raw
 * value decodes to some kind. Conversion runs through an Is...Token test, then To...Token, which
 * drops the tag, or To...Row, which also asks the skimmer for the row. Validate checks only row
 * bounds, and only while the skimmer's ValidateTokens flag is set. Equality needs the same raw
 * value and skimmer instance, while ordering ignores the skimmer.
 */
using System;

namespace Seltavex.Metadata
{
    public readonly struct ResolutionScopeToken: IEquatable<ResolutionScopeToken>
    {
        public ResolutionScopeToken(MDSkimmer skimmer, uint value)
        {
            Skimmer = skimmer;
            RawValue = value;
        }

        public MDSkimmer Skimmer { get; }

        public uint RawValue { get; }

        /// <summary>
        /// There are two tag bits: 0 is Module, 1 is ModuleRef, 2 is AssemblyRef and 3 is TypeRef.
        /// RawValue 13 is binary 1101, so its tag is 1.
        /// </summary>
        public ushort TagValue => (ushort)(RawValue & 0x3);

        /// <summary>
        /// RawValue 13 shifted right by 2 gives row 3 of ModuleRef.
        /// </summary>
        public uint Value => RawValue >> 2;

        /// <summary>
        /// Equal tokens share both the skimmer reference and the raw value, so they hash alike. A
        /// default token has a null Skimmer and throws NullReferenceException here.
        /// </summary>
        public override int GetHashCode() => Skimmer.GetHashCode() ^ unchecked((int)RawValue);

        [Obsolete("Use FastEquals")]
        public bool Equals(ResolutionScopeToken other) => this.FastEquals(other);

        [Obsolete("Use FastEquals")]
        public override bool Equals(object other) => other is ResolutionScopeToken o && this.FastEquals(o);

        /// <summary>
        /// Unlike the three-table index types, this method needs no tag check, because all four
        /// two-bit tags name a table. The range messages can therefore interpolate this token
        /// without ToString throwing.
        /// </summary>
        public void Validate()
        {
            if (!Skimmer.ValidateTokens)
                return;

            // Accepts rows up to the row count, and row 0 is never rejected here.
            if (IsModuleToken && Value > Skimmer.GetRowCount(TableIndex.Module))
                throw new InvalidTokenException($"ResolutionScopeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.Module)}.");
            if (IsModuleRefToken && Value > Skimmer.GetRowCount(TableIndex.ModuleRef))
                throw new InvalidTokenException($"ResolutionScopeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.ModuleRef)}.");
            // The tags exclude each other, so exactly one of these four checks applies to any
            // token.
            if (IsAssemblyRefToken && Value > Skimmer.GetRowCount(TableIndex.AssemblyRef))
                throw new InvalidTokenException($"ResolutionScopeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.AssemblyRef)}.");
            if (IsTypeRefToken && Value > Skimmer.GetRowCount(TableIndex.TypeRef))
                throw new InvalidTokenException($"ResolutionScopeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.TypeRef)}.");
        }

        /// <summary>
        /// The tests run in tag order, and since the tags are exclusive, at most one assignment to
        /// kind takes effect.
        /// </summary>
        public override string ToString()
        {
            string kind = null;
            if (IsModuleToken)
                kind = "Module";
            if (IsModuleRefToken)
                kind = "ModuleRef";
            if (IsAssemblyRefToken)
                kind = "AssemblyRef";
            if (IsTypeRefToken)
                kind = "TypeRef";

            if (kind == null)
                throw new InvalidOperationException($"Invalid table kind. Tag: {TagValue}");

            return $"ResolutionScopeToken: {kind} - {Value}";
        }

        public bool FastEquals(in ResolutionScopeToken other) => FastEquals(in this, in other);

        public static bool FastEquals(in ResolutionScopeToken token1, in ResolutionScopeToken token2)
        {
            // The skimmer is compared by reference, so two skimmer objects over the same metadata
            // give unequal tokens.
            return token1.RawValue == token2.RawValue && ReferenceEquals(token1.Skimmer, token2.Skimmer);
        }

        [Obsolete("Use FastEquals")]
        public static bool operator ==(ResolutionScopeToken token1, ResolutionScopeToken token2) => FastEquals(in token1, in token2);

        [Obsolete("Use !FastEquals")]
        public static bool operator !=(ResolutionScopeToken token1, ResolutionScopeToken token2) => !FastEquals(in token1, in token2);

        public static bool operator >(ResolutionScopeToken token1, ResolutionScopeToken token2)
        {
            // Tokens order by tag first, so Module sorts before ModuleRef, then AssemblyRef, then
            // TypeRef, and by raw value within a tag. The skimmer is ignored, so tokens from
            // different skimmers with the same raw value are neither greater nor less, yet
            // FastEquals still returns false for them.
            return token1.TagValue > token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue > token2.RawValue);
        }

        public static bool operator >=(ResolutionScopeToken token1, ResolutionScopeToken token2)
        {
            return token1.TagValue > token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue >= token2.RawValue);
        }

        public static bool operator <(ResolutionScopeToken token1, ResolutionScopeToken token2)
        {
            return token1.TagValue < token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue < token2.RawValue);
        }

        public static bool operator <=(ResolutionScopeToken token1, ResolutionScopeToken token2)
        {
            return token1.TagValue < token2.TagValue || (token1.TagValue == token2.TagValue && token1.RawValue <= token2.RawValue);
        }

        public bool IsModuleToken => TagValue == 0x0;

        public ModuleToken ToModuleToken()
        {
            if (!IsModuleToken)
                throw new InvalidOperationException("The token is not a ModuleToken.");

            // The new token carries only the row number, with the tag stripped, on the same
            // skimmer. There is no bounds check here, so Validate is the place for that.
            return new ModuleToken(Skimmer, Value);
        }

        public ModuleRow ToModuleRow()
        {
            if (!IsModuleToken)
                throw new InvalidOperationException("The token is not a ModuleToken.");

            // ToModuleToken repeats the tag test, and the row lookup is left to the skimmer.
            return Skimmer.GetModule(ToModuleToken());
        }

        public bool IsModuleRefToken => TagValue == 0x1;

        public ModuleRefToken ToModuleRefToken()
        {
            if (!IsModuleRefToken)
                throw new InvalidOperationException("The token is not a ModuleRefToken.");

            return new ModuleRefToken(Skimmer, Value);
        }

        public ModuleRefRow ToModuleRefRow()
        {
            if (!IsModuleRefToken)
                throw new InvalidOperationException("The token is not a ModuleRefToken.");

            // The ModuleRef token is built the same way and passed to the skimmer for the row
            // lookup.
            return Skimmer.GetModuleRef(ToModuleRefToken());
        }

        public bool IsAssemblyRefToken => TagValue == 0x2;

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

        public bool IsTypeRefToken => TagValue == 0x3;

        public TypeRefToken ToTypeRefToken()
        {
            if (!IsTypeRefToken)
                throw new InvalidOperationException("The token is not a TypeRefToken.");

            return new TypeRefToken(Skimmer, Value);
        }

        public TypeRefRow ToTypeRefRow()
        {
            if (!IsTypeRefToken)
                throw new InvalidOperationException("The token is not a TypeRefToken.");

            // The TypeRef token is built the same way and passed to the skimmer for the row
            // lookup.
            return Skimmer.GetTypeRef(ToTypeRefToken());
        }
    }
}
