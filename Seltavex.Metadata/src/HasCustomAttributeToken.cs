using System;

namespace Seltavex.Metadata
{
    /// <summary>
    /// A reference that may point into any of 22 tables, selected by a five-bit tag in the low bits
    /// of the raw value. It also keeps the skimmer it was read from, which the row lookups and
    /// range checks use.
    /// </summary>
    public readonly struct HasCustomAttributeToken : IEquatable<HasCustomAttributeToken>
    {
        /// <summary>
        /// The raw value is stored as given, with the tag still in its low five bits. No range
        /// check runs here; call Validate to compare the row number with the table sizes.
        /// </summary>
        public HasCustomAttributeToken(MDSkimmer skimmer, uint value)
        {
            Skimmer = skimmer;
            RawValue = value;
        }

        public MDSkimmer Skimmer { get; }
        public uint RawValue { get; }

        /// <summary>
        /// The low five bits of the raw value select the table. Five bits allow 32 tags, and tags 0
        /// to 21 are the ones used below. For example, a raw value of 0x43 (67) gives 67 &amp; 0x1F
        /// = 3, which is the TypeDef tag.
        /// </summary>
        public ushort TagValue => (ushort) (RawValue & 0x1F);
        /// <summary>
        /// The row number is the raw value with the five tag bits shifted out. For example, a raw
        /// value of 0x43 (67) gives 67 &gt;&gt; 5 = 2, so this names TypeDef row 2.
        /// </summary>
        public uint Value => RawValue >> 5;
        /// <summary>
        /// This agrees with FastEquals: equal tokens share the skimmer and the raw value, so they
        /// hash alike. The skimmer's own hash is used even though equality compares it by
        /// reference.
        /// </summary>
        public override int GetHashCode() => Skimmer.GetHashCode() ^ (int) RawValue;
        /// <summary>
        /// The equality members all route through FastEquals, so they give the same answer. Calling
        /// them through IEquatable or object boxes the token or passes it by value, which the
        /// in-parameter FastEquals avoids.
        /// </summary>
        [Obsolete("Use FastEquals")]
        public bool Equals(HasCustomAttributeToken other) => FastEquals(other);
        [Obsolete("Use FastEquals")]
        public override bool Equals(object other) => other is HasCustomAttributeToken t && FastEquals(t);

        /// <summary>
        /// Throws InvalidTokenException when the row number is past the tagged table's allowed
        /// bound. This only applies when the skimmer asks for token checks.
        /// </summary>
        public void Validate()
        {
            // When the skimmer has token checks turned off, this returns at once and no table is
            // checked. The row counts are then never read.
            if (!Skimmer.ValidateTokens) return;
            // A tag from 22 to 31 names no table, so it throws with the tag in the message, since
            // ToString throws for it.
            if (TagValue > 21)
                throw new InvalidTokenException($"HasCustomAttributeToken tag {TagValue} names no table.");
            // Each tag is tested against its own table. A row number may go up to the row count
            // before this throws, so with 10 MethodDef rows, 10 passes and 11 throws. Row number 0
            // is never rejected here.
            if (IsMethodDefToken && Value > Skimmer.GetRowCount(TableIndex.MethodDef))
                throw new InvalidTokenException($"HasCustomAttributeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.MethodDef)}.");
            if (IsFieldToken && Value > Skimmer.GetRowCount(TableIndex.Field))
                throw new InvalidTokenException($"HasCustomAttributeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.Field)}.");
            if (IsTypeRefToken && Value > Skimmer.GetRowCount(TableIndex.TypeRef))
                throw new InvalidTokenException($"HasCustomAttributeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.TypeRef)}.");
            if (IsTypeDefToken && Value > Skimmer.GetRowCount(TableIndex.TypeDef))
                throw new InvalidTokenException($"HasCustomAttributeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.TypeDef)}.");
            if (IsParamToken && Value > Skimmer.GetRowCount(TableIndex.Param))
                throw new InvalidTokenException($"HasCustomAttributeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.Param)}.");
            if (IsInterfaceImplToken && Value > Skimmer.GetRowCount(TableIndex.InterfaceImpl))
                throw new InvalidTokenException($"HasCustomAttributeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.InterfaceImpl)}.");
            if (IsMemberRefToken && Value > Skimmer.GetRowCount(TableIndex.MemberRef))
                throw new InvalidTokenException($"HasCustomAttributeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.MemberRef)}.");
            if (IsModuleToken && Value > Skimmer.GetRowCount(TableIndex.Module))
                throw new InvalidTokenException($"HasCustomAttributeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.Module)}.");
            if (IsDeclSecurityToken && Value > Skimmer.GetRowCount(TableIndex.DeclSecurity))
                throw new InvalidTokenException($"HasCustomAttributeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.DeclSecurity)}.");
            if (IsPropertyToken && Value > Skimmer.GetRowCount(TableIndex.Property))
                throw new InvalidTokenException($"HasCustomAttributeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.Property)}.");
            if (IsEventToken && Value > Skimmer.GetRowCount(TableIndex.Event))
                throw new InvalidTokenException($"HasCustomAttributeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.Event)}.");
            if (IsStandAloneSigToken && Value > Skimmer.GetRowCount(TableIndex.StandAloneSig))
                throw new InvalidTokenException($"HasCustomAttributeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.StandAloneSig)}.");
            if (IsModuleRefToken && Value > Skimmer.GetRowCount(TableIndex.ModuleRef))
                throw new InvalidTokenException($"HasCustomAttributeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.ModuleRef)}.");
            if (IsTypeSpecToken && Value > Skimmer.GetRowCount(TableIndex.TypeSpec))
                throw new InvalidTokenException($"HasCustomAttributeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.TypeSpec)}.");
            if (IsAssemblyToken && Value > Skimmer.GetRowCount(TableIndex.Assembly))
                throw new InvalidTokenException($"HasCustomAttributeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.Assembly)}.");
            if (IsAssemblyRefToken && Value > Skimmer.GetRowCount(TableIndex.AssemblyRef))
                throw new InvalidTokenException($"HasCustomAttributeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.AssemblyRef)}.");
            if (IsFileToken && Value > Skimmer.GetRowCount(TableIndex.File))
                throw new InvalidTokenException($"HasCustomAttributeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.File)}.");
            if (IsExportedTypeToken && Value > Skimmer.GetRowCount(TableIndex.ExportedType))
                throw new InvalidTokenException($"HasCustomAttributeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.ExportedType)}.");
            if (IsManifestResourceToken && Value > Skimmer.GetRowCount(TableIndex.ManifestResource))
                throw new InvalidTokenException($"HasCustomAttributeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.ManifestResource)}.");
            if (IsGenericParamToken && Value > Skimmer.GetRowCount(TableIndex.GenericParam))
                throw new InvalidTokenException($"HasCustomAttributeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.GenericParam)}.");
            if (IsGenericParamConstraintToken && Value > Skimmer.GetRowCount(TableIndex.GenericParamConstraint))
                throw new InvalidTokenException($"HasCustomAttributeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.GenericParamConstraint)}.");
            if (IsMethodSpecToken && Value > Skimmer.GetRowCount(TableIndex.MethodSpec))
                throw new InvalidTokenException($"HasCustomAttributeToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.MethodSpec)}.");
        }

        public override string ToString()
        {
            // At most one of the tests below can match, since the tags are distinct. The order of
            // these lines therefore does not change the result.
            string? table = null;
            if (IsMethodDefToken) table = nameof(TableIndex.MethodDef);
            if (IsFieldToken) table = nameof(TableIndex.Field);
            if (IsTypeRefToken) table = nameof(TableIndex.TypeRef);
            if (IsTypeDefToken) table = nameof(TableIndex.TypeDef);
            if (IsParamToken) table = nameof(TableIndex.Param);
            if (IsInterfaceImplToken) table = nameof(TableIndex.InterfaceImpl);
            if (IsMemberRefToken) table = nameof(TableIndex.MemberRef);
            if (IsModuleToken) table = nameof(TableIndex.Module);
            if (IsDeclSecurityToken) table = nameof(TableIndex.DeclSecurity);
            if (IsPropertyToken) table = nameof(TableIndex.Property);
            if (IsEventToken) table = nameof(TableIndex.Event);
            if (IsStandAloneSigToken) table = nameof(TableIndex.StandAloneSig);
            if (IsModuleRefToken) table = nameof(TableIndex.ModuleRef);
            if (IsTypeSpecToken) table = nameof(TableIndex.TypeSpec);
            if (IsAssemblyToken) table = nameof(TableIndex.Assembly);
            if (IsAssemblyRefToken) table = nameof(TableIndex.AssemblyRef);
            if (IsFileToken) table = nameof(TableIndex.File);
            if (IsExportedTypeToken) table = nameof(TableIndex.ExportedType);
            if (IsManifestResourceToken) table = nameof(TableIndex.ManifestResource);
            if (IsGenericParamToken) table = nameof(TableIndex.GenericParam);
            if (IsGenericParamConstraintToken) table = nameof(TableIndex.GenericParamConstraint);
            if (IsMethodSpecToken) table = nameof(TableIndex.MethodSpec);
            // A tag from 22 to 31 fits in the five bits but names no table here, so ToString
            // throws for it. Validate rejects such a tag before it formats a message.
            if (table == null) throw new InvalidOperationException($"Invalid table kind. Tag: {TagValue}");
            return $"HasCustomAttributeToken: {table} - {Value}";
        }

        /// <summary>
        /// Same result as FastEquals. The operator takes both tokens by value rather than by
        /// in-reference.
        /// </summary>
        [Obsolete("Use FastEquals")]
        public static bool operator ==(HasCustomAttributeToken token1, HasCustomAttributeToken token2) => FastEquals(token1, token2);
        [Obsolete("Use !FastEquals")]
        public static bool operator !=(HasCustomAttributeToken token1, HasCustomAttributeToken token2) => !FastEquals(token1, token2);
        /// <summary>
        /// Tokens sort by tag first, so every MethodDef token (tag 0) sorts before every Field
        /// token (tag 1). Only within one tag does the raw value decide the order. The skimmer
        /// takes no part in the ordering.
        /// </summary>
        public static bool operator >(HasCustomAttributeToken token1, HasCustomAttributeToken token2) => token1.TagValue > token2.TagValue || token1.TagValue == token2.TagValue && token1.RawValue > token2.RawValue;
        public static bool operator >=(HasCustomAttributeToken token1, HasCustomAttributeToken token2) => token1.TagValue > token2.TagValue || token1.TagValue == token2.TagValue && token1.RawValue >= token2.RawValue;
        public static bool operator <(HasCustomAttributeToken token1, HasCustomAttributeToken token2) => token1.TagValue < token2.TagValue || token1.TagValue == token2.TagValue && token1.RawValue < token2.RawValue;
        public static bool operator <=(HasCustomAttributeToken token1, HasCustomAttributeToken token2) => token1.TagValue < token2.TagValue || token1.TagValue == token2.TagValue && token1.RawValue <= token2.RawValue;

        /// <summary>
        /// The in-parameter passes the struct by reference, which avoids copying the skimmer
        /// reference and raw value on each call.
        /// </summary>
        public bool FastEquals(in HasCustomAttributeToken other) => FastEquals(this, other);
        /// <summary>
        /// Two tokens are equal only when their raw values match and they come from the very same
        /// skimmer instance. Equal rows read from two separate skimmers compare unequal.
        /// </summary>
        public static bool FastEquals(in HasCustomAttributeToken token1, in HasCustomAttributeToken token2) => token1.RawValue == token2.RawValue && ReferenceEquals(token1.Skimmer, token2.Skimmer);

        
        /// <summary>
        /// True if this token is a MethodDefToken. Use ToMethodDefToken to convert.
        /// </summary>
        public bool IsMethodDefToken => TagValue == 0;

        /// <summary>
        /// Converts this generic token to a typed MethodDefToken.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the token is not a MethodDefToken</exception>
        public MethodDefToken ToMethodDefToken()
        {
            // The tag is checked before the typed token is built, so a Field-tagged value is never
            // read as a MethodDef row number.
            if (!IsMethodDefToken)
                throw new InvalidOperationException("The token is not a MethodDefToken.");
            // Only the row number is passed on; the tag bits are already removed by Value.
            return new MethodDefToken(Skimmer, Value);
        }
            
        /// <summary>
        /// Converts this token to the corresponding MethodDef row.
        /// </summary>
        /// <exception cref="InvalidTokenException">Thrown if the token address is invalid</exception>
        public MethodDefRow ToMethodDefRow() => Skimmer.GetMethodDef(ToMethodDefToken());


        /// <summary>
        /// True if this token is a FieldToken. Use ToFieldToken to convert.
        /// </summary>
        public bool IsFieldToken => TagValue == 1;

        /// <summary>
        /// Converts this generic token to a typed FieldToken.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the token is not a FieldToken</exception>
        public FieldToken ToFieldToken()
        {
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
        /// True if this token is a TypeRefToken. Use ToTypeRefToken to convert.
        /// </summary>
        public bool IsTypeRefToken => TagValue == 2;

        /// <summary>
        /// Converts this generic token to a typed TypeRefToken.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the token is not a TypeRefToken</exception>
        public TypeRefToken ToTypeRefToken()
        {
            if (!IsTypeRefToken)
                throw new InvalidOperationException("The token is not a TypeRefToken.");
            return new TypeRefToken(Skimmer, Value);
        }
            
        /// <summary>
        /// Converts this token to the corresponding TypeRef row.
        /// </summary>
        /// <exception cref="InvalidTokenException">Thrown if the token address is invalid</exception>
        public TypeRefRow ToTypeRefRow() => Skimmer.GetTypeRef(ToTypeRefToken());


        /// <summary>
        /// True if this token is a TypeDefToken. Use ToTypeDefToken to convert.
        /// </summary>
        public bool IsTypeDefToken => TagValue == 3;

        /// <summary>
        /// Converts this generic token to a typed TypeDefToken.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the token is not a TypeDefToken</exception>
        public TypeDefToken ToTypeDefToken()
        {
            if (!IsTypeDefToken)
                throw new InvalidOperationException("The token is not a TypeDefToken.");
            return new TypeDefToken(Skimmer, Value);
        }
            
        /// <summary>
        /// Converts this token to the corresponding TypeDef row.
        /// </summary>
        /// <exception cref="InvalidTokenException">Thrown if the token address is invalid</exception>
        public TypeDefRow ToTypeDefRow() => Skimmer.GetTypeDef(ToTypeDefToken());


        /// <summary>
        /// True if this token is a ParamToken. Use ToParamToken to convert.
        /// </summary>
        public bool IsParamToken => TagValue == 4;

        /// <summary>
        /// Converts this generic token to a typed ParamToken.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the token is not a ParamToken</exception>
        public ParamToken ToParamToken()
        {
            if (!IsParamToken)
                throw new InvalidOperationException("The token is not a ParamToken.");
            return new ParamToken(Skimmer, Value);
        }
            
        /// <summary>
        /// Converts this token to the corresponding Param row.
        /// </summary>
        /// <exception cref="InvalidTokenException">Thrown if the token address is invalid</exception>
        public ParamRow ToParamRow() => Skimmer.GetParam(ToParamToken());


        /// <summary>
        /// True if this token is a InterfaceImplToken. Use ToInterfaceImplToken to convert.
        /// </summary>
        public bool IsInterfaceImplToken => TagValue == 5;

        /// <summary>
        /// Converts this generic token to a typed InterfaceImplToken.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the token is not a InterfaceImplToken</exception>
        public InterfaceImplToken ToInterfaceImplToken()
        {
            if (!IsInterfaceImplToken)
                throw new InvalidOperationException("The token is not a InterfaceImplToken.");
            return new InterfaceImplToken(Skimmer, Value);
        }
            
        /// <summary>
        /// Converts this token to the corresponding InterfaceImpl row.
        /// </summary>
        /// <exception cref="InvalidTokenException">Thrown if the token address is invalid</exception>
        public InterfaceImplRow ToInterfaceImplRow() => Skimmer.GetInterfaceImpl(ToInterfaceImplToken());


        /// <summary>
        /// True if this token is a MemberRefToken. Use ToMemberRefToken to convert.
        /// </summary>
        public bool IsMemberRefToken => TagValue == 6;

        /// <summary>
        /// Converts this generic token to a typed MemberRefToken.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the token is not a MemberRefToken</exception>
        public MemberRefToken ToMemberRefToken()
        {
            if (!IsMemberRefToken)
                throw new InvalidOperationException("The token is not a MemberRefToken.");
            return new MemberRefToken(Skimmer, Value);
        }
            
        /// <summary>
        /// Converts this token to the corresponding MemberRef row.
        /// </summary>
        /// <exception cref="InvalidTokenException">Thrown if the token address is invalid</exception>
        public MemberRefRow ToMemberRefRow() => Skimmer.GetMemberRef(ToMemberRefToken());


        /// <summary>
        /// True if this token is a ModuleToken. Use ToModuleToken to convert.
        /// </summary>
        public bool IsModuleToken => TagValue == 7;

        /// <summary>
        /// Converts this generic token to a typed ModuleToken.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the token is not a ModuleToken</exception>
        public ModuleToken ToModuleToken()
        {
            if (!IsModuleToken)
                throw new InvalidOperationException("The token is not a ModuleToken.");
            return new ModuleToken(Skimmer, Value);
        }
            
        /// <summary>
        /// Converts this token to the corresponding Module row.
        /// </summary>
        /// <exception cref="InvalidTokenException">Thrown if the token address is invalid</exception>
        public ModuleRow ToModuleRow() => Skimmer.GetModule(ToModuleToken());


        /// <summary>
        /// True if this token is a DeclSecurityToken. Use ToDeclSecurityToken to convert.
        /// </summary>
        public bool IsDeclSecurityToken => TagValue == 8;

        /// <summary>
        /// Converts this generic token to a typed DeclSecurityToken.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the token is not a DeclSecurityToken</exception>
        public DeclSecurityToken ToDeclSecurityToken()
        {
            if (!IsDeclSecurityToken)
                throw new InvalidOperationException("The token is not a DeclSecurityToken.");
            return new DeclSecurityToken(Skimmer, Value);
        }
            
        /// <summary>
        /// Converts this token to the corresponding DeclSecurity row.
        /// </summary>
        /// <exception cref="InvalidTokenException">Thrown if the token address is invalid</exception>
        public DeclSecurityRow ToDeclSecurityRow() => Skimmer.GetDeclSecurity(ToDeclSecurityToken());


        /// <summary>
        /// True if this token is a PropertyToken. Use ToPropertyToken to convert.
        /// </summary>
        public bool IsPropertyToken => TagValue == 9;

        /// <summary>
        /// Converts this generic token to a typed PropertyToken.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the token is not a PropertyToken</exception>
        public PropertyToken ToPropertyToken()
        {
            if (!IsPropertyToken)
                throw new InvalidOperationException("The token is not a PropertyToken.");
            return new PropertyToken(Skimmer, Value);
        }
            
        /// <summary>
        /// Converts this token to the corresponding Property row.
        /// </summary>
        /// <exception cref="InvalidTokenException">Thrown if the token address is invalid</exception>
        public PropertyRow ToPropertyRow() => Skimmer.GetProperty(ToPropertyToken());


        /// <summary>
        /// True if this token is a EventToken. Use ToEventToken to convert.
        /// </summary>
        public bool IsEventToken => TagValue == 10;

        /// <summary>
        /// Converts this generic token to a typed EventToken.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the token is not a EventToken</exception>
        public EventToken ToEventToken()
        {
            if (!IsEventToken)
                throw new InvalidOperationException("The token is not a EventToken.");
            return new EventToken(Skimmer, Value);
        }
            
        /// <summary>
        /// Converts this token to the corresponding Event row.
        /// </summary>
        /// <exception cref="InvalidTokenException">Thrown if the token address is invalid</exception>
        public EventRow ToEventRow() => Skimmer.GetEvent(ToEventToken());


        /// <summary>
        /// True if this token is a StandAloneSigToken. Use ToStandAloneSigToken to convert.
        /// </summary>
        public bool IsStandAloneSigToken => TagValue == 11;

        /// <summary>
        /// Converts this generic token to a typed StandAloneSigToken.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the token is not a StandAloneSigToken</exception>
        public StandAloneSigToken ToStandAloneSigToken()
        {
            if (!IsStandAloneSigToken)
                throw new InvalidOperationException("The token is not a StandAloneSigToken.");
            return new StandAloneSigToken(Skimmer, Value);
        }
            
        /// <summary>
        /// Converts this token to the corresponding StandAloneSig row.
        /// </summary>
        /// <exception cref="InvalidTokenException">Thrown if the token address is invalid</exception>
        public StandAloneSigRow ToStandAloneSigRow() => Skimmer.GetStandAloneSig(ToStandAloneSigToken());


        /// <summary>
        /// True if this token is a ModuleRefToken. Use ToModuleRefToken to convert.
        /// </summary>
        public bool IsModuleRefToken => TagValue == 12;

        /// <summary>
        /// Converts this generic token to a typed ModuleRefToken.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the token is not a ModuleRefToken</exception>
        public ModuleRefToken ToModuleRefToken()
        {
            if (!IsModuleRefToken)
                throw new InvalidOperationException("The token is not a ModuleRefToken.");
            return new ModuleRefToken(Skimmer, Value);
        }
            
        /// <summary>
        /// Converts this token to the corresponding ModuleRef row.
        /// </summary>
        /// <exception cref="InvalidTokenException">Thrown if the token address is invalid</exception>
        public ModuleRefRow ToModuleRefRow() => Skimmer.GetModuleRef(ToModuleRefToken());


        /// <summary>
        /// True if this token is a TypeSpecToken. Use ToTypeSpecToken to convert.
        /// </summary>
        public bool IsTypeSpecToken => TagValue == 13;

        /// <summary>
        /// Converts this generic token to a typed TypeSpecToken.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the token is not a TypeSpecToken</exception>
        public TypeSpecToken ToTypeSpecToken()
        {
            if (!IsTypeSpecToken)
                throw new InvalidOperationException("The token is not a TypeSpecToken.");
            return new TypeSpecToken(Skimmer, Value);
        }
            
        /// <summary>
        /// Converts this token to the corresponding TypeSpec row.
        /// </summary>
        /// <exception cref="InvalidTokenException">Thrown if the token address is invalid</exception>
        public TypeSpecRow ToTypeSpecRow() => Skimmer.GetTypeSpec(ToTypeSpecToken());


        /// <summary>
        /// True if this token is a AssemblyToken. Use ToAssemblyToken to convert.
        /// </summary>
        public bool IsAssemblyToken => TagValue == 14;

        /// <summary>
        /// Converts this generic token to a typed AssemblyToken.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the token is not a AssemblyToken</exception>
        public AssemblyToken ToAssemblyToken()
        {
            if (!IsAssemblyToken)
                throw new InvalidOperationException("The token is not a AssemblyToken.");
            return new AssemblyToken(Skimmer, Value);
        }
            
        /// <summary>
        /// Converts this token to the corresponding Assembly row.
        /// </summary>
        /// <exception cref="InvalidTokenException">Thrown if the token address is invalid</exception>
        public AssemblyRow ToAssemblyRow() => Skimmer.GetAssembly(ToAssemblyToken());


        /// <summary>
        /// True if this token is a AssemblyRefToken. Use ToAssemblyRefToken to convert.
        /// </summary>
        public bool IsAssemblyRefToken => TagValue == 15;

        /// <summary>
        /// Converts this generic token to a typed AssemblyRefToken.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the token is not a AssemblyRefToken</exception>
        public AssemblyRefToken ToAssemblyRefToken()
        {
            if (!IsAssemblyRefToken)
                throw new InvalidOperationException("The token is not a AssemblyRefToken.");
            return new AssemblyRefToken(Skimmer, Value);
        }
            
        /// <summary>
        /// Converts this token to the corresponding AssemblyRef row.
        /// </summary>
        /// <exception cref="InvalidTokenException">Thrown if the token address is invalid</exception>
        public AssemblyRefRow ToAssemblyRefRow() => Skimmer.GetAssemblyRef(ToAssemblyRefToken());


        /// <summary>
        /// True if this token is a FileToken. Use ToFileToken to convert.
        /// </summary>
        public bool IsFileToken => TagValue == 16;

        /// <summary>
        /// Converts this generic token to a typed FileToken.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the token is not a FileToken</exception>
        public FileToken ToFileToken()
        {
            if (!IsFileToken)
                throw new InvalidOperationException("The token is not a FileToken.");
            return new FileToken(Skimmer, Value);
        }
            
        /// <summary>
        /// Converts this token to the corresponding File row.
        /// </summary>
        /// <exception cref="InvalidTokenException">Thrown if the token address is invalid</exception>
        public FileRow ToFileRow() => Skimmer.GetFile(ToFileToken());


        /// <summary>
        /// True if this token is a ExportedTypeToken. Use ToExportedTypeToken to convert.
        /// </summary>
        public bool IsExportedTypeToken => TagValue == 17;

        /// <summary>
        /// Converts this generic token to a typed ExportedTypeToken.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the token is not a ExportedTypeToken</exception>
        public ExportedTypeToken ToExportedTypeToken()
        {
            if (!IsExportedTypeToken)
                throw new InvalidOperationException("The token is not a ExportedTypeToken.");
            return new ExportedTypeToken(Skimmer, Value);
        }
            
        /// <summary>
        /// Converts this token to the corresponding ExportedType row.
        /// </summary>
        /// <exception cref="InvalidTokenException">Thrown if the token address is invalid</exception>
        public ExportedTypeRow ToExportedTypeRow() => Skimmer.GetExportedType(ToExportedTypeToken());


        /// <summary>
        /// True if this token is a ManifestResourceToken. Use ToManifestResourceToken to convert.
        /// </summary>
        public bool IsManifestResourceToken => TagValue == 18;

        /// <summary>
        /// Converts this generic token to a typed ManifestResourceToken.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the token is not a ManifestResourceToken</exception>
        public ManifestResourceToken ToManifestResourceToken()
        {
            if (!IsManifestResourceToken)
                throw new InvalidOperationException("The token is not a ManifestResourceToken.");
            return new ManifestResourceToken(Skimmer, Value);
        }
            
        /// <summary>
        /// Converts this token to the corresponding ManifestResource row.
        /// </summary>
        /// <exception cref="InvalidTokenException">Thrown if the token address is invalid</exception>
        public ManifestResourceRow ToManifestResourceRow() => Skimmer.GetManifestResource(ToManifestResourceToken());


        /// <summary>
        /// True if this token is a GenericParamToken. Use ToGenericParamToken to convert.
        /// </summary>
        public bool IsGenericParamToken => TagValue == 19;

        /// <summary>
        /// Converts this generic token to a typed GenericParamToken.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the token is not a GenericParamToken</exception>
        public GenericParamToken ToGenericParamToken()
        {
            if (!IsGenericParamToken)
                throw new InvalidOperationException("The token is not a GenericParamToken.");
            return new GenericParamToken(Skimmer, Value);
        }
            
        /// <summary>
        /// Converts this token to the corresponding GenericParam row.
        /// </summary>
        /// <exception cref="InvalidTokenException">Thrown if the token address is invalid</exception>
        public GenericParamRow ToGenericParamRow() => Skimmer.GetGenericParam(ToGenericParamToken());


        /// <summary>
        /// True if this token is a GenericParamConstraintToken. Use ToGenericParamConstraintToken to convert.
        /// </summary>
        public bool IsGenericParamConstraintToken => TagValue == 20;

        /// <summary>
        /// Converts this generic token to a typed GenericParamConstraintToken.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the token is not a GenericParamConstraintToken</exception>
        public GenericParamConstraintToken ToGenericParamConstraintToken()
        {
            if (!IsGenericParamConstraintToken)
                throw new InvalidOperationException("The token is not a GenericParamConstraintToken.");
            return new GenericParamConstraintToken(Skimmer, Value);
        }
            
        /// <summary>
        /// Converts this token to the corresponding GenericParamConstraint row.
        /// </summary>
        /// <exception cref="InvalidTokenException">Thrown if the token address is invalid</exception>
        public GenericParamConstraintRow ToGenericParamConstraintRow() => Skimmer.GetGenericParamConstraint(ToGenericParamConstraintToken());


        /// <summary>
        /// True if this token is a MethodSpecToken. Use ToMethodSpecToken to convert.
        /// </summary>
        public bool IsMethodSpecToken => TagValue == 21;

        /// <summary>
        /// Converts this generic token to a typed MethodSpecToken.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the token is not a MethodSpecToken</exception>
        public MethodSpecToken ToMethodSpecToken()
        {
            if (!IsMethodSpecToken)
                throw new InvalidOperationException("The token is not a MethodSpecToken.");
            return new MethodSpecToken(Skimmer, Value);
        }
            
        /// <summary>
        /// Converts this token to the corresponding MethodSpec row.
        /// </summary>
        /// <exception cref="InvalidTokenException">Thrown if the token address is invalid</exception>
        public MethodSpecRow ToMethodSpecRow() => Skimmer.GetMethodSpec(ToMethodSpecToken());
    }
}
