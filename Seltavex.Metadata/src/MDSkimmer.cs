namespace Seltavex.Metadata;
using System;
using Structs;
using static Structs.MetadataTableHeaders;
using System.Linq;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;

/// <summary>
/// This class allows different minimal access to the metadata tables of a portable executable
/// (only supporting .NET executables, of course).
/// </summary>
/// <remarks>
/// <para>
/// MDSkimmer "skims" the assembly for specific information without the cost
/// of eagerly parsing and materializing all metadata tables.
/// While this class could be run from CLR code, the point is really to
/// make accessing metadata information possible before an assembly gets loaded in
/// a CLR (for example, for help in diagnosing loader errors, etc.).
/// </para>
/// </remarks>
public class MDSkimmer : IDisposable
{
    // ModuleTableInfo
    #region Table Information
    uint ModuleTokenSize => GetRowCount(TableIndex.Module) <= ushort.MaxValue ? 2u : 4u;
    /// <summary>
    /// Cached after first use. This is valid because the heap widths it depends on are fixed in the
    /// constructor.
    /// </summary>
    private uint? _ModuleRowSize;
    /// <summary>
    /// With all heaps small, the row is 2 + 2 + 2 + 2 + 2 = 10 bytes; with all heaps large, it is 2
    /// + 4 + 4 + 4 + 4 = 18 bytes.
    /// </summary>
    uint ModuleRowSize => _ModuleRowSize ??= (
         sizeof(UInt16) +
         StringTokenSize +
         GuidTokenSize +
         GuidTokenSize +
         GuidTokenSize);
    /// <summary>
    /// The check compares only against the table's row count.
    /// </summary>
    public bool IsValid(ModuleToken token) => token.Value <= GetRowCount(TableIndex.Module);
    private uint? _ModuleTableOffset;
    /// <summary>
    /// Module is table 0, so its rows start exactly where the row-count array ends.
    /// </summary>
    uint ModuleTableOffset => _ModuleTableOffset ??= _MDTablesOffset;


    // ModuleParser
    #region Module
    void InitModuleRowFromOffset(uint rowOffset, ModuleRow row)
    {
        // Fields are read in file order, and each read advances rowOffset by that column's width.
        // Reordering them would shift every later column.
        row.Generation = _MetadataAccessor.ReadUInt16(rowOffset);
        rowOffset += sizeof(UInt16);
        row.Name = new StringToken(this, ReadUInt32ForSize(rowOffset, StringTokenSize));
        row.Name.Validate();
        rowOffset += StringTokenSize;
        row.Mvid = new GuidToken(this, ReadUInt32ForSize(rowOffset, GuidTokenSize));
        row.Mvid.Validate();
        rowOffset += GuidTokenSize;
        row.EncId = new GuidToken(this, ReadUInt32ForSize(rowOffset, GuidTokenSize));
        row.EncId.Validate();
        rowOffset += GuidTokenSize;
        row.EncBaseId = new GuidToken(this, ReadUInt32ForSize(rowOffset, GuidTokenSize));
        row.EncBaseId.Validate();
        rowOffset += GuidTokenSize;
    }
    ModuleRow?[]? _ModuleRows;
    /// <summary>
    /// Rows are built on first request and cached, so repeated lookups return the same object.
    /// </summary>
    internal ModuleRow GetModule(in ModuleToken token)
    {
        var maxCount = GetRowCount(TableIndex.Module);
        // Row numbers are 1-based, so the largest valid value equals the row count.
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the Module table.");
        // The cache array is sized by the row count and allocated on the first lookup only.
        _ModuleRows ??= new ModuleRow[maxCount];
        // Token value N is stored in slot N - 1.
        var ret = _ModuleRows[token.Value - 1];
        if (ret != null) return ret;

        // Rows are fixed-size, so row N starts (N - 1) row sizes after the table start. For
        // example, with 10-byte rows, row 3 is at table start + 20.
        var rowOffset = ModuleTableOffset + ((token.Value - 1) * ModuleRowSize);
        ret = new ModuleRow { RowToken = token };
        InitModuleRowFromOffset(rowOffset, ret);
        // The row is cached only after it has parsed without throwing, so a failed row is parsed
        // again next time.
        _ModuleRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the module rows. This generates a ModuleRow structure for each row in the Module table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the Module) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All ModuleRows from the Module table, as an IEnumerable</returns>
    public IEnumerable<ModuleRow> GetModules(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = ModuleTableOffset;
    
        uint count = GetRowCount(TableIndex.Module);
        // Iterates row numbers 1 through count. An empty table yields nothing.
        for (uint i = 1; i <= count; i++)
        {
            ModuleRow? ret = null;
            try
            {
                var token = new ModuleToken(this, i);
                ret = GetModule(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion Module
    #endregion Table Information

// TypeRefTableInfo
    #region Table Information
    uint TypeRefTokenSize => GetRowCount(TableIndex.TypeRef) <= ushort.MaxValue ? 2u : 4u;
    private uint? _TypeRefRowSize;
    /// <summary>
    /// ResolutionScope is a coded index, so this row's width depends on the Module, ModuleRef,
    /// AssemblyRef and TypeRef row counts.
    /// </summary>
    uint TypeRefRowSize => _TypeRefRowSize ??= (
         ResolutionScopeTokenSize +
         StringTokenSize +
         StringTokenSize);
    public bool IsValid(TypeRefToken token) => token.Value <= GetRowCount(TableIndex.TypeRef);
    private uint? _TypeRefTableOffset;
    /// <summary>
    /// Tables sit back to back in table-index order, so each start is the previous table's start
    /// plus its row size times its row count. A wrong size anywhere earlier shifts everything after
    /// it.
    /// </summary>
    uint TypeRefTableOffset => _TypeRefTableOffset ??= (ModuleTableOffset + (ModuleRowSize * GetRowCount(TableIndex.Module)));


    // TypeRefParser
    #region TypeRef
    void InitTypeRefRowFromOffset(uint rowOffset, TypeRefRow row)
    {
        row.ResolutionScope = new ResolutionScopeToken(this, ReadUInt32ForSize(rowOffset, ResolutionScopeTokenSize));
        row.ResolutionScope.Validate();
        rowOffset += ResolutionScopeTokenSize;
        row.TypeName = new StringToken(this, ReadUInt32ForSize(rowOffset, StringTokenSize));
        row.TypeName.Validate();
        rowOffset += StringTokenSize;
        row.TypeNamespace = new StringToken(this, ReadUInt32ForSize(rowOffset, StringTokenSize));
        row.TypeNamespace.Validate();
        rowOffset += StringTokenSize;
    }
    TypeRefRow?[]? _TypeRefRows;
    internal TypeRefRow GetTypeRef(in TypeRefToken token)
    {
        var maxCount = GetRowCount(TableIndex.TypeRef);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the TypeRef table.");
        _TypeRefRows ??= new TypeRefRow[maxCount];
        var ret = _TypeRefRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = TypeRefTableOffset + ((token.Value - 1) * TypeRefRowSize);
        ret = new TypeRefRow { RowToken = token };
        InitTypeRefRowFromOffset(rowOffset, ret);
        _TypeRefRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the typeRef rows. This generates a TypeRefRow structure for each row in the TypeRef table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the TypeRef) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All TypeRefRows from the TypeRef table, as an IEnumerable</returns>
    public IEnumerable<TypeRefRow> GetTypeRefs(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = TypeRefTableOffset;
    
        uint count = GetRowCount(TableIndex.TypeRef);
        for (uint i = 1; i <= count; i++)
        {
            TypeRefRow? ret = null;
            try
            {
                var token = new TypeRefToken(this, i);
                ret = GetTypeRef(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion TypeRef
    #endregion Table Information

// TypeDefTableInfo
    #region Table Information
    uint TypeDefTokenSize => GetRowCount(TableIndex.TypeDef) <= ushort.MaxValue ? 2u : 4u;
    private uint? _TypeDefRowSize;
    /// <summary>
    /// The Field and MethodDef column widths depend on those tables' row counts, not on TypeDef's
    /// own.
    /// </summary>
    uint TypeDefRowSize => _TypeDefRowSize ??= (
         sizeof(UInt32) +
         StringTokenSize +
         StringTokenSize +
         TypeDefOrRefTokenSize +
         FieldTokenSize +
         MethodDefTokenSize);
    public bool IsValid(TypeDefToken token) => token.Value <= GetRowCount(TableIndex.TypeDef);
    private uint? _TypeDefTableOffset;
    /// <summary>
    /// TypeDef follows TypeRef directly.
    /// </summary>
    uint TypeDefTableOffset => _TypeDefTableOffset ??= (TypeRefTableOffset + (TypeRefRowSize * GetRowCount(TableIndex.TypeRef)));


    // TypeDefParser
    #region TypeDef
    void InitTypeDefRowFromOffset(uint rowOffset, TypeDefRow row)
    {
        row.Flags = (TypeAttributes)_MetadataAccessor.ReadUInt32(rowOffset);
        rowOffset += sizeof(UInt32);
        row.TypeName = new StringToken(this, ReadUInt32ForSize(rowOffset, StringTokenSize));
        row.TypeName.Validate();
        rowOffset += StringTokenSize;
        row.TypeNamespace = new StringToken(this, ReadUInt32ForSize(rowOffset, StringTokenSize));
        row.TypeNamespace.Validate();
        rowOffset += StringTokenSize;
        row.Extends = new TypeDefOrRefToken(this, ReadUInt32ForSize(rowOffset, TypeDefOrRefTokenSize));
        row.Extends.Validate();
        rowOffset += TypeDefOrRefTokenSize;
        // This is the first field of a run; the run ends where the next TypeDef's list starts.
        row.FieldListStart = new FieldToken(this, ReadUInt32ForSize(rowOffset, FieldTokenSize));
        row.FieldListStart.Validate();
        rowOffset += FieldTokenSize;
        row.MethodListStart = new MethodDefToken(this, ReadUInt32ForSize(rowOffset, MethodDefTokenSize));
        row.MethodListStart.Validate();
        rowOffset += MethodDefTokenSize;
    }
    TypeDefRow?[]? _TypeDefRows;
    internal TypeDefRow GetTypeDef(in TypeDefToken token)
    {
        var maxCount = GetRowCount(TableIndex.TypeDef);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the TypeDef table.");
        _TypeDefRows ??= new TypeDefRow[maxCount];
        var ret = _TypeDefRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = TypeDefTableOffset + ((token.Value - 1) * TypeDefRowSize);
        ret = new TypeDefRow { RowToken = token };
        InitTypeDefRowFromOffset(rowOffset, ret);
        _TypeDefRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the typeDef rows. This generates a TypeDefRow structure for each row in the TypeDef table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the TypeDef) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All TypeDefRows from the TypeDef table, as an IEnumerable</returns>
    public IEnumerable<TypeDefRow> GetTypeDefs(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = TypeDefTableOffset;
    
        uint count = GetRowCount(TableIndex.TypeDef);
        for (uint i = 1; i <= count; i++)
        {
            TypeDefRow? ret = null;
            try
            {
                var token = new TypeDefToken(this, i);
                ret = GetTypeDef(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion TypeDef
    #endregion Table Information

// FieldTableInfo
    #region Table Information
    uint FieldTokenSize => GetRowCount(TableIndex.Field) <= ushort.MaxValue ? 2u : 4u;
    private uint? _FieldRowSize;
    uint FieldRowSize => _FieldRowSize ??= (
         sizeof(UInt16) +
         StringTokenSize +
         BlobTokenSize);
    public bool IsValid(FieldToken token) => token.Value <= GetRowCount(TableIndex.Field);
    private uint? _FieldTableOffset;
    /// <summary>
    /// Field follows TypeDef directly.
    /// </summary>
    uint FieldTableOffset => _FieldTableOffset ??= (TypeDefTableOffset + (TypeDefRowSize * GetRowCount(TableIndex.TypeDef)));


    // FieldParser
    #region Field
    void InitFieldRowFromOffset(uint rowOffset, FieldRow row)
    {
        row.Flags = (FieldAttributes)_MetadataAccessor.ReadUInt16(rowOffset);
        rowOffset += sizeof(UInt16);
        row.Name = new StringToken(this, ReadUInt32ForSize(rowOffset, StringTokenSize));
        row.Name.Validate();
        rowOffset += StringTokenSize;
        row.Signature = new BlobToken(this, ReadUInt32ForSize(rowOffset, BlobTokenSize));
        row.Signature.Validate();
        rowOffset += BlobTokenSize;
    }
    FieldRow?[]? _FieldRows;
    internal FieldRow GetField(in FieldToken token)
    {
        var maxCount = GetRowCount(TableIndex.Field);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the Field table.");
        _FieldRows ??= new FieldRow[maxCount];
        var ret = _FieldRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = FieldTableOffset + ((token.Value - 1) * FieldRowSize);
        ret = new FieldRow { RowToken = token };
        InitFieldRowFromOffset(rowOffset, ret);
        _FieldRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the field rows. This generates a FieldRow structure for each row in the Field table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the Field) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All FieldRows from the Field table, as an IEnumerable</returns>
    public IEnumerable<FieldRow> GetFields(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = FieldTableOffset;
    
        uint count = GetRowCount(TableIndex.Field);
        for (uint i = 1; i <= count; i++)
        {
            FieldRow? ret = null;
            try
            {
                var token = new FieldToken(this, i);
                ret = GetField(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion Field
    #endregion Table Information

// MethodDefTableInfo
    #region Table Information
    uint MethodDefTokenSize => GetRowCount(TableIndex.MethodDef) <= ushort.MaxValue ? 2u : 4u;
    private uint? _MethodDefRowSize;
    uint MethodDefRowSize => _MethodDefRowSize ??= (
         sizeof(UInt32) +
         sizeof(UInt16) +
         sizeof(UInt16) +
         StringTokenSize +
         BlobTokenSize +
         ParamTokenSize);
    public bool IsValid(MethodDefToken token) => token.Value <= GetRowCount(TableIndex.MethodDef);
    private uint? _MethodDefTableOffset;
    /// <summary>
    /// MethodDef follows Field directly.
    /// </summary>
    uint MethodDefTableOffset => _MethodDefTableOffset ??= (FieldTableOffset + (FieldRowSize * GetRowCount(TableIndex.Field)));


    // MethodDefParser
    #region MethodDef
    void InitMethodDefRowFromOffset(uint rowOffset, MethodDefRow row)
    {
        // RVA is kept raw; a zero value is stored as read.
        row.RVA = _MetadataAccessor.ReadUInt32(rowOffset);
        rowOffset += sizeof(UInt32);
        row.ImplFlags = (MethodImplAttributes)_MetadataAccessor.ReadUInt16(rowOffset);
        rowOffset += sizeof(UInt16);
        row.Flags = (MethodAttributes)_MetadataAccessor.ReadUInt16(rowOffset);
        rowOffset += sizeof(UInt16);
        row.Name = new StringToken(this, ReadUInt32ForSize(rowOffset, StringTokenSize));
        row.Name.Validate();
        rowOffset += StringTokenSize;
        row.Signature = new BlobToken(this, ReadUInt32ForSize(rowOffset, BlobTokenSize));
        row.Signature.Validate();
        rowOffset += BlobTokenSize;
        row.ParamListStart = new ParamToken(this, ReadUInt32ForSize(rowOffset, ParamTokenSize));
        row.ParamListStart.Validate();
        rowOffset += ParamTokenSize;
    }
    MethodDefRow?[]? _MethodDefRows;
    internal MethodDefRow GetMethodDef(in MethodDefToken token)
    {
        var maxCount = GetRowCount(TableIndex.MethodDef);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the MethodDef table.");
        _MethodDefRows ??= new MethodDefRow[maxCount];
        var ret = _MethodDefRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = MethodDefTableOffset + ((token.Value - 1) * MethodDefRowSize);
        ret = new MethodDefRow { RowToken = token };
        InitMethodDefRowFromOffset(rowOffset, ret);
        _MethodDefRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the methodDef rows. This generates a MethodDefRow structure for each row in the MethodDef table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the MethodDef) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All MethodDefRows from the MethodDef table, as an IEnumerable</returns>
    public IEnumerable<MethodDefRow> GetMethodDefs(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = MethodDefTableOffset;
    
        uint count = GetRowCount(TableIndex.MethodDef);
        for (uint i = 1; i <= count; i++)
        {
            MethodDefRow? ret = null;
            try
            {
                var token = new MethodDefToken(this, i);
                ret = GetMethodDef(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion MethodDef
    #endregion Table Information

// ParamTableInfo
    #region Table Information
    uint ParamTokenSize => GetRowCount(TableIndex.Param) <= ushort.MaxValue ? 2u : 4u;
    private uint? _ParamRowSize;
    uint ParamRowSize => _ParamRowSize ??= (
         sizeof(UInt16) +
         sizeof(UInt16) +
         StringTokenSize);
    public bool IsValid(ParamToken token) => token.Value <= GetRowCount(TableIndex.Param);
    private uint? _ParamTableOffset;
    /// <summary>
    /// Param follows MethodDef directly.
    /// </summary>
    uint ParamTableOffset => _ParamTableOffset ??= (MethodDefTableOffset + (MethodDefRowSize * GetRowCount(TableIndex.MethodDef)));


    // ParamParser
    #region Param
    void InitParamRowFromOffset(uint rowOffset, ParamRow row)
    {
        row.Flags = (ParamAttributes)_MetadataAccessor.ReadUInt16(rowOffset);
        rowOffset += sizeof(UInt16);
        row.Sequence = _MetadataAccessor.ReadUInt16(rowOffset);
        rowOffset += sizeof(UInt16);
        row.Name = new StringToken(this, ReadUInt32ForSize(rowOffset, StringTokenSize));
        row.Name.Validate();
        rowOffset += StringTokenSize;
    }
    ParamRow?[]? _ParamRows;
    internal ParamRow GetParam(in ParamToken token)
    {
        var maxCount = GetRowCount(TableIndex.Param);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the Param table.");
        _ParamRows ??= new ParamRow[maxCount];
        var ret = _ParamRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = ParamTableOffset + ((token.Value - 1) * ParamRowSize);
        ret = new ParamRow { RowToken = token };
        InitParamRowFromOffset(rowOffset, ret);
        _ParamRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the param rows. This generates a ParamRow structure for each row in the Param table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the Param) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All ParamRows from the Param table, as an IEnumerable</returns>
    public IEnumerable<ParamRow> GetParams(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = ParamTableOffset;
    
        uint count = GetRowCount(TableIndex.Param);
        for (uint i = 1; i <= count; i++)
        {
            ParamRow? ret = null;
            try
            {
                var token = new ParamToken(this, i);
                ret = GetParam(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion Param
    #endregion Table Information

// InterfaceImplTableInfo
    #region Table Information
    uint InterfaceImplTokenSize => GetRowCount(TableIndex.InterfaceImpl) <= ushort.MaxValue ? 2u : 4u;
    private uint? _InterfaceImplRowSize;
    uint InterfaceImplRowSize => _InterfaceImplRowSize ??= (
         TypeDefTokenSize +
         TypeDefOrRefTokenSize);
    public bool IsValid(InterfaceImplToken token) => token.Value <= GetRowCount(TableIndex.InterfaceImpl);
    private uint? _InterfaceImplTableOffset;
    /// <summary>
    /// InterfaceImpl follows Param directly.
    /// </summary>
    uint InterfaceImplTableOffset => _InterfaceImplTableOffset ??= (ParamTableOffset + (ParamRowSize * GetRowCount(TableIndex.Param)));


    // InterfaceImplParser
    #region InterfaceImpl
    void InitInterfaceImplRowFromOffset(uint rowOffset, InterfaceImplRow row)
    {
        row.Class = new TypeDefToken(this, ReadUInt32ForSize(rowOffset, TypeDefTokenSize));
        row.Class.Validate();
        rowOffset += TypeDefTokenSize;
        row.Interface = new TypeDefOrRefToken(this, ReadUInt32ForSize(rowOffset, TypeDefOrRefTokenSize));
        row.Interface.Validate();
        rowOffset += TypeDefOrRefTokenSize;
    }
    InterfaceImplRow?[]? _InterfaceImplRows;
    internal InterfaceImplRow GetInterfaceImpl(in InterfaceImplToken token)
    {
        var maxCount = GetRowCount(TableIndex.InterfaceImpl);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the InterfaceImpl table.");
        _InterfaceImplRows ??= new InterfaceImplRow[maxCount];
        var ret = _InterfaceImplRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = InterfaceImplTableOffset + ((token.Value - 1) * InterfaceImplRowSize);
        ret = new InterfaceImplRow { RowToken = token };
        InitInterfaceImplRowFromOffset(rowOffset, ret);
        _InterfaceImplRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the interfaceImpl rows. This generates a InterfaceImplRow structure for each row in the InterfaceImpl table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the InterfaceImpl) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All InterfaceImplRows from the InterfaceImpl table, as an IEnumerable</returns>
    public IEnumerable<InterfaceImplRow> GetInterfaceImpls(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = InterfaceImplTableOffset;
    
        uint count = GetRowCount(TableIndex.InterfaceImpl);
        for (uint i = 1; i <= count; i++)
        {
            InterfaceImplRow? ret = null;
            try
            {
                var token = new InterfaceImplToken(this, i);
                ret = GetInterfaceImpl(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion InterfaceImpl
    #endregion Table Information

// MemberRefTableInfo
    #region Table Information
    uint MemberRefTokenSize => GetRowCount(TableIndex.MemberRef) <= ushort.MaxValue ? 2u : 4u;
    private uint? _MemberRefRowSize;
    uint MemberRefRowSize => _MemberRefRowSize ??= (
         MemberRefParentTokenSize +
         StringTokenSize +
         BlobTokenSize);
    public bool IsValid(MemberRefToken token) => token.Value <= GetRowCount(TableIndex.MemberRef);
    private uint? _MemberRefTableOffset;
    /// <summary>
    /// MemberRef follows InterfaceImpl directly.
    /// </summary>
    uint MemberRefTableOffset => _MemberRefTableOffset ??= (InterfaceImplTableOffset + (InterfaceImplRowSize * GetRowCount(TableIndex.InterfaceImpl)));


    // MemberRefParser
    #region MemberRef
    void InitMemberRefRowFromOffset(uint rowOffset, MemberRefRow row)
    {
        row.Class = new MemberRefParentToken(this, ReadUInt32ForSize(rowOffset, MemberRefParentTokenSize));
        row.Class.Validate();
        rowOffset += MemberRefParentTokenSize;
        row.Name = new StringToken(this, ReadUInt32ForSize(rowOffset, StringTokenSize));
        row.Name.Validate();
        rowOffset += StringTokenSize;
        row.Signature = new BlobToken(this, ReadUInt32ForSize(rowOffset, BlobTokenSize));
        row.Signature.Validate();
        rowOffset += BlobTokenSize;
    }
    MemberRefRow?[]? _MemberRefRows;
    internal MemberRefRow GetMemberRef(in MemberRefToken token)
    {
        var maxCount = GetRowCount(TableIndex.MemberRef);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the MemberRef table.");
        _MemberRefRows ??= new MemberRefRow[maxCount];
        var ret = _MemberRefRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = MemberRefTableOffset + ((token.Value - 1) * MemberRefRowSize);
        ret = new MemberRefRow { RowToken = token };
        InitMemberRefRowFromOffset(rowOffset, ret);
        _MemberRefRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the memberRef rows. This generates a MemberRefRow structure for each row in the MemberRef table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the MemberRef) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All MemberRefRows from the MemberRef table, as an IEnumerable</returns>
    public IEnumerable<MemberRefRow> GetMemberRefs(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = MemberRefTableOffset;
    
        uint count = GetRowCount(TableIndex.MemberRef);
        for (uint i = 1; i <= count; i++)
        {
            MemberRefRow? ret = null;
            try
            {
                var token = new MemberRefToken(this, i);
                ret = GetMemberRef(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion MemberRef
    #endregion Table Information

// ConstantTableInfo
    #region Table Information
    uint ConstantTokenSize => GetRowCount(TableIndex.Constant) <= ushort.MaxValue ? 2u : 4u;
    private uint? _ConstantRowSize;
    /// <summary>
    /// Two single-byte columns, the type and a padding byte, come before the Parent coded index.
    /// </summary>
    uint ConstantRowSize => _ConstantRowSize ??= (
         1 +
         1 +
         HasConstantTokenSize +
         BlobTokenSize);
    public bool IsValid(ConstantToken token) => token.Value <= GetRowCount(TableIndex.Constant);
    private uint? _ConstantTableOffset;
    /// <summary>
    /// Constant follows MemberRef directly.
    /// </summary>
    uint ConstantTableOffset => _ConstantTableOffset ??= (MemberRefTableOffset + (MemberRefRowSize * GetRowCount(TableIndex.MemberRef)));


    // ConstantParser
    #region Constant
    void InitConstantRowFromOffset(uint rowOffset, ConstantRow row)
    {
        row.Type = _MetadataAccessor.ReadByte(rowOffset);
        rowOffset += 1;
        row.Padding = _MetadataAccessor.ReadByte(rowOffset);
        rowOffset += 1;
        row.Parent = new HasConstantToken(this, ReadUInt32ForSize(rowOffset, HasConstantTokenSize));
        row.Parent.Validate();
        rowOffset += HasConstantTokenSize;
        row.Value = new BlobToken(this, ReadUInt32ForSize(rowOffset, BlobTokenSize));
        row.Value.Validate();
        rowOffset += BlobTokenSize;
    }
    ConstantRow?[]? _ConstantRows;
    internal ConstantRow GetConstant(in ConstantToken token)
    {
        var maxCount = GetRowCount(TableIndex.Constant);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the Constant table.");
        _ConstantRows ??= new ConstantRow[maxCount];
        var ret = _ConstantRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = ConstantTableOffset + ((token.Value - 1) * ConstantRowSize);
        ret = new ConstantRow { RowToken = token };
        InitConstantRowFromOffset(rowOffset, ret);
        _ConstantRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the constant rows. This generates a ConstantRow structure for each row in the Constant table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the Constant) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All ConstantRows from the Constant table, as an IEnumerable</returns>
    public IEnumerable<ConstantRow> GetConstants(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = ConstantTableOffset;
    
        uint count = GetRowCount(TableIndex.Constant);
        for (uint i = 1; i <= count; i++)
        {
            ConstantRow? ret = null;
            try
            {
                var token = new ConstantToken(this, i);
                ret = GetConstant(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion Constant
    #endregion Table Information

// CustomAttributeTableInfo
    #region Table Information
    uint CustomAttributeTokenSize => GetRowCount(TableIndex.CustomAttribute) <= ushort.MaxValue ? 2u : 4u;
    private uint? _CustomAttributeRowSize;
    uint CustomAttributeRowSize => _CustomAttributeRowSize ??= (
         HasCustomAttributeTokenSize +
         CustomAttributeTypeTokenSize +
         BlobTokenSize);
    public bool IsValid(CustomAttributeToken token) => token.Value <= GetRowCount(TableIndex.CustomAttribute);
    private uint? _CustomAttributeTableOffset;
    /// <summary>
    /// CustomAttribute follows Constant directly.
    /// </summary>
    uint CustomAttributeTableOffset => _CustomAttributeTableOffset ??= (ConstantTableOffset + (ConstantRowSize * GetRowCount(TableIndex.Constant)));


    // CustomAttributeParser
    #region CustomAttribute
    void InitCustomAttributeRowFromOffset(uint rowOffset, CustomAttributeRow row)
    {
        row.Parent = new HasCustomAttributeToken(this, ReadUInt32ForSize(rowOffset, HasCustomAttributeTokenSize));
        row.Parent.Validate();
        rowOffset += HasCustomAttributeTokenSize;
        row.Type = new CustomAttributeTypeToken(this, ReadUInt32ForSize(rowOffset, CustomAttributeTypeTokenSize));
        row.Type.Validate();
        rowOffset += CustomAttributeTypeTokenSize;
        row.Value = new BlobToken(this, ReadUInt32ForSize(rowOffset, BlobTokenSize));
        row.Value.Validate();
        rowOffset += BlobTokenSize;
    }
    CustomAttributeRow?[]? _CustomAttributeRows;
    internal CustomAttributeRow GetCustomAttribute(in CustomAttributeToken token)
    {
        var maxCount = GetRowCount(TableIndex.CustomAttribute);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the CustomAttribute table.");
        _CustomAttributeRows ??= new CustomAttributeRow[maxCount];
        var ret = _CustomAttributeRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = CustomAttributeTableOffset + ((token.Value - 1) * CustomAttributeRowSize);
        ret = new CustomAttributeRow { RowToken = token };
        InitCustomAttributeRowFromOffset(rowOffset, ret);
        _CustomAttributeRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the customAttribute rows. This generates a CustomAttributeRow structure for each row in the CustomAttribute table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the CustomAttribute) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All CustomAttributeRows from the CustomAttribute table, as an IEnumerable</returns>
    public IEnumerable<CustomAttributeRow> GetCustomAttributes(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = CustomAttributeTableOffset;
    
        uint count = GetRowCount(TableIndex.CustomAttribute);
        for (uint i = 1; i <= count; i++)
        {
            CustomAttributeRow? ret = null;
            try
            {
                var token = new CustomAttributeToken(this, i);
                ret = GetCustomAttribute(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion CustomAttribute
    #endregion Table Information

// FieldMarshalTableInfo
    #region Table Information
    uint FieldMarshalTokenSize => GetRowCount(TableIndex.FieldMarshal) <= ushort.MaxValue ? 2u : 4u;
    private uint? _FieldMarshalRowSize;
    uint FieldMarshalRowSize => _FieldMarshalRowSize ??= (
         HasFieldMarshalTokenSize +
         BlobTokenSize);
    public bool IsValid(FieldMarshalToken token) => token.Value <= GetRowCount(TableIndex.FieldMarshal);
    private uint? _FieldMarshalTableOffset;
    /// <summary>
    /// FieldMarshal follows CustomAttribute directly.
    /// </summary>
    uint FieldMarshalTableOffset => _FieldMarshalTableOffset ??= (CustomAttributeTableOffset + (CustomAttributeRowSize * GetRowCount(TableIndex.CustomAttribute)));


    // FieldMarshalParser
    #region FieldMarshal
    void InitFieldMarshalRowFromOffset(uint rowOffset, FieldMarshalRow row)
    {
        row.Parent = new HasFieldMarshalToken(this, ReadUInt32ForSize(rowOffset, HasFieldMarshalTokenSize));
        row.Parent.Validate();
        rowOffset += HasFieldMarshalTokenSize;
        row.NativeType = new BlobToken(this, ReadUInt32ForSize(rowOffset, BlobTokenSize));
        row.NativeType.Validate();
        rowOffset += BlobTokenSize;
    }
    FieldMarshalRow?[]? _FieldMarshalRows;
    internal FieldMarshalRow GetFieldMarshal(in FieldMarshalToken token)
    {
        var maxCount = GetRowCount(TableIndex.FieldMarshal);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the FieldMarshal table.");
        _FieldMarshalRows ??= new FieldMarshalRow[maxCount];
        var ret = _FieldMarshalRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = FieldMarshalTableOffset + ((token.Value - 1) * FieldMarshalRowSize);
        ret = new FieldMarshalRow { RowToken = token };
        InitFieldMarshalRowFromOffset(rowOffset, ret);
        _FieldMarshalRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the fieldMarshal rows. This generates a FieldMarshalRow structure for each row in the FieldMarshal table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the FieldMarshal) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All FieldMarshalRows from the FieldMarshal table, as an IEnumerable</returns>
    public IEnumerable<FieldMarshalRow> GetFieldMarshals(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = FieldMarshalTableOffset;
    
        uint count = GetRowCount(TableIndex.FieldMarshal);
        for (uint i = 1; i <= count; i++)
        {
            FieldMarshalRow? ret = null;
            try
            {
                var token = new FieldMarshalToken(this, i);
                ret = GetFieldMarshal(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion FieldMarshal
    #endregion Table Information

// DeclSecurityTableInfo
    #region Table Information
    uint DeclSecurityTokenSize => GetRowCount(TableIndex.DeclSecurity) <= ushort.MaxValue ? 2u : 4u;
    private uint? _DeclSecurityRowSize;
    uint DeclSecurityRowSize => _DeclSecurityRowSize ??= (
         sizeof(UInt16) +
         HasDeclSecurityTokenSize +
         BlobTokenSize);
    public bool IsValid(DeclSecurityToken token) => token.Value <= GetRowCount(TableIndex.DeclSecurity);
    private uint? _DeclSecurityTableOffset;
    /// <summary>
    /// DeclSecurity follows FieldMarshal directly.
    /// </summary>
    uint DeclSecurityTableOffset => _DeclSecurityTableOffset ??= (FieldMarshalTableOffset + (FieldMarshalRowSize * GetRowCount(TableIndex.FieldMarshal)));


    // DeclSecurityParser
    #region DeclSecurity
    void InitDeclSecurityRowFromOffset(uint rowOffset, DeclSecurityRow row)
    {
        row.Action = _MetadataAccessor.ReadUInt16(rowOffset);
        rowOffset += sizeof(UInt16);
        row.Parent = new HasDeclSecurityToken(this, ReadUInt32ForSize(rowOffset, HasDeclSecurityTokenSize));
        row.Parent.Validate();
        rowOffset += HasDeclSecurityTokenSize;
        row.PermissionSet = new BlobToken(this, ReadUInt32ForSize(rowOffset, BlobTokenSize));
        row.PermissionSet.Validate();
        rowOffset += BlobTokenSize;
    }
    DeclSecurityRow?[]? _DeclSecurityRows;
    internal DeclSecurityRow GetDeclSecurity(in DeclSecurityToken token)
    {
        var maxCount = GetRowCount(TableIndex.DeclSecurity);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the DeclSecurity table.");
        _DeclSecurityRows ??= new DeclSecurityRow[maxCount];
        var ret = _DeclSecurityRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = DeclSecurityTableOffset + ((token.Value - 1) * DeclSecurityRowSize);
        ret = new DeclSecurityRow { RowToken = token };
        InitDeclSecurityRowFromOffset(rowOffset, ret);
        _DeclSecurityRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the declSecurity rows. This generates a DeclSecurityRow structure for each row in the DeclSecurity table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the DeclSecurity) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All DeclSecurityRows from the DeclSecurity table, as an IEnumerable</returns>
    public IEnumerable<DeclSecurityRow> GetDeclSecuritys(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = DeclSecurityTableOffset;
    
        uint count = GetRowCount(TableIndex.DeclSecurity);
        for (uint i = 1; i <= count; i++)
        {
            DeclSecurityRow? ret = null;
            try
            {
                var token = new DeclSecurityToken(this, i);
                ret = GetDeclSecurity(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion DeclSecurity
    #endregion Table Information

// ClassLayoutTableInfo
    #region Table Information
    uint ClassLayoutTokenSize => GetRowCount(TableIndex.ClassLayout) <= ushort.MaxValue ? 2u : 4u;
    private uint? _ClassLayoutRowSize;
    uint ClassLayoutRowSize => _ClassLayoutRowSize ??= (
         sizeof(UInt16) +
         sizeof(UInt32) +
         TypeDefTokenSize);
    public bool IsValid(ClassLayoutToken token) => token.Value <= GetRowCount(TableIndex.ClassLayout);
    private uint? _ClassLayoutTableOffset;
    /// <summary>
    /// ClassLayout follows DeclSecurity directly.
    /// </summary>
    uint ClassLayoutTableOffset => _ClassLayoutTableOffset ??= (DeclSecurityTableOffset + (DeclSecurityRowSize * GetRowCount(TableIndex.DeclSecurity)));


    // ClassLayoutParser
    #region ClassLayout
    void InitClassLayoutRowFromOffset(uint rowOffset, ClassLayoutRow row)
    {
        row.PackingSize = _MetadataAccessor.ReadUInt16(rowOffset);
        rowOffset += sizeof(UInt16);
        row.ClassSize = _MetadataAccessor.ReadUInt32(rowOffset);
        rowOffset += sizeof(UInt32);
        row.Parent = new TypeDefToken(this, ReadUInt32ForSize(rowOffset, TypeDefTokenSize));
        row.Parent.Validate();
        rowOffset += TypeDefTokenSize;
    }
    ClassLayoutRow?[]? _ClassLayoutRows;
    internal ClassLayoutRow GetClassLayout(in ClassLayoutToken token)
    {
        var maxCount = GetRowCount(TableIndex.ClassLayout);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the ClassLayout table.");
        _ClassLayoutRows ??= new ClassLayoutRow[maxCount];
        var ret = _ClassLayoutRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = ClassLayoutTableOffset + ((token.Value - 1) * ClassLayoutRowSize);
        ret = new ClassLayoutRow { RowToken = token };
        InitClassLayoutRowFromOffset(rowOffset, ret);
        _ClassLayoutRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the classLayout rows. This generates a ClassLayoutRow structure for each row in the ClassLayout table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the ClassLayout) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All ClassLayoutRows from the ClassLayout table, as an IEnumerable</returns>
    public IEnumerable<ClassLayoutRow> GetClassLayouts(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = ClassLayoutTableOffset;
    
        uint count = GetRowCount(TableIndex.ClassLayout);
        for (uint i = 1; i <= count; i++)
        {
            ClassLayoutRow? ret = null;
            try
            {
                var token = new ClassLayoutToken(this, i);
                ret = GetClassLayout(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion ClassLayout
    #endregion Table Information

// FieldLayoutTableInfo
    #region Table Information
    uint FieldLayoutTokenSize => GetRowCount(TableIndex.FieldLayout) <= ushort.MaxValue ? 2u : 4u;
    private uint? _FieldLayoutRowSize;
    uint FieldLayoutRowSize => _FieldLayoutRowSize ??= (
         sizeof(UInt32) +
         FieldTokenSize);
    public bool IsValid(FieldLayoutToken token) => token.Value <= GetRowCount(TableIndex.FieldLayout);
    private uint? _FieldLayoutTableOffset;
    /// <summary>
    /// FieldLayout follows ClassLayout directly.
    /// </summary>
    uint FieldLayoutTableOffset => _FieldLayoutTableOffset ??= (ClassLayoutTableOffset + (ClassLayoutRowSize * GetRowCount(TableIndex.ClassLayout)));


    // FieldLayoutParser
    #region FieldLayout
    void InitFieldLayoutRowFromOffset(uint rowOffset, FieldLayoutRow row)
    {
        row.Offset = _MetadataAccessor.ReadUInt32(rowOffset);
        rowOffset += sizeof(UInt32);
        row.Field = new FieldToken(this, ReadUInt32ForSize(rowOffset, FieldTokenSize));
        row.Field.Validate();
        rowOffset += FieldTokenSize;
    }
    FieldLayoutRow?[]? _FieldLayoutRows;
    internal FieldLayoutRow GetFieldLayout(in FieldLayoutToken token)
    {
        var maxCount = GetRowCount(TableIndex.FieldLayout);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the FieldLayout table.");
        _FieldLayoutRows ??= new FieldLayoutRow[maxCount];
        var ret = _FieldLayoutRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = FieldLayoutTableOffset + ((token.Value - 1) * FieldLayoutRowSize);
        ret = new FieldLayoutRow { RowToken = token };
        InitFieldLayoutRowFromOffset(rowOffset, ret);
        _FieldLayoutRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the fieldLayout rows. This generates a FieldLayoutRow structure for each row in the FieldLayout table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the FieldLayout) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All FieldLayoutRows from the FieldLayout table, as an IEnumerable</returns>
    public IEnumerable<FieldLayoutRow> GetFieldLayouts(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = FieldLayoutTableOffset;
    
        uint count = GetRowCount(TableIndex.FieldLayout);
        for (uint i = 1; i <= count; i++)
        {
            FieldLayoutRow? ret = null;
            try
            {
                var token = new FieldLayoutToken(this, i);
                ret = GetFieldLayout(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion FieldLayout
    #endregion Table Information

// StandAloneSigTableInfo
    #region Table Information
    uint StandAloneSigTokenSize => GetRowCount(TableIndex.StandAloneSig) <= ushort.MaxValue ? 2u : 4u;
    private uint? _StandAloneSigRowSize;
    uint StandAloneSigRowSize => _StandAloneSigRowSize ??= (
         BlobTokenSize);
    public bool IsValid(StandAloneSigToken token) => token.Value <= GetRowCount(TableIndex.StandAloneSig);
    private uint? _StandAloneSigTableOffset;
    /// <summary>
    /// StandAloneSig follows FieldLayout directly.
    /// </summary>
    uint StandAloneSigTableOffset => _StandAloneSigTableOffset ??= (FieldLayoutTableOffset + (FieldLayoutRowSize * GetRowCount(TableIndex.FieldLayout)));


    // StandAloneSigParser
    #region StandAloneSig
    void InitStandAloneSigRowFromOffset(uint rowOffset, StandAloneSigRow row)
    {
        row.Signature = new BlobToken(this, ReadUInt32ForSize(rowOffset, BlobTokenSize));
        row.Signature.Validate();
        rowOffset += BlobTokenSize;
    }
    StandAloneSigRow?[]? _StandAloneSigRows;
    internal StandAloneSigRow GetStandAloneSig(in StandAloneSigToken token)
    {
        var maxCount = GetRowCount(TableIndex.StandAloneSig);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the StandAloneSig table.");
        _StandAloneSigRows ??= new StandAloneSigRow[maxCount];
        var ret = _StandAloneSigRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = StandAloneSigTableOffset + ((token.Value - 1) * StandAloneSigRowSize);
        ret = new StandAloneSigRow { RowToken = token };
        InitStandAloneSigRowFromOffset(rowOffset, ret);
        _StandAloneSigRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the standAloneSig rows. This generates a StandAloneSigRow structure for each row in the StandAloneSig table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the StandAloneSig) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All StandAloneSigRows from the StandAloneSig table, as an IEnumerable</returns>
    public IEnumerable<StandAloneSigRow> GetStandAloneSigs(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = StandAloneSigTableOffset;
    
        uint count = GetRowCount(TableIndex.StandAloneSig);
        for (uint i = 1; i <= count; i++)
        {
            StandAloneSigRow? ret = null;
            try
            {
                var token = new StandAloneSigToken(this, i);
                ret = GetStandAloneSig(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion StandAloneSig
    #endregion Table Information

// EventMapTableInfo
    #region Table Information
    uint EventMapTokenSize => GetRowCount(TableIndex.EventMap) <= ushort.MaxValue ? 2u : 4u;
    private uint? _EventMapRowSize;
    uint EventMapRowSize => _EventMapRowSize ??= (
         TypeDefTokenSize +
         EventTokenSize);
    public bool IsValid(EventMapToken token) => token.Value <= GetRowCount(TableIndex.EventMap);
    private uint? _EventMapTableOffset;
    /// <summary>
    /// EventMap follows StandAloneSig directly.
    /// </summary>
    uint EventMapTableOffset => _EventMapTableOffset ??= (StandAloneSigTableOffset + (StandAloneSigRowSize * GetRowCount(TableIndex.StandAloneSig)));


    // EventMapParser
    #region EventMap
    void InitEventMapRowFromOffset(uint rowOffset, EventMapRow row)
    {
        row.Parent = new TypeDefToken(this, ReadUInt32ForSize(rowOffset, TypeDefTokenSize));
        row.Parent.Validate();
        rowOffset += TypeDefTokenSize;
        row.EventListStart = new EventToken(this, ReadUInt32ForSize(rowOffset, EventTokenSize));
        row.EventListStart.Validate();
        rowOffset += EventTokenSize;
    }
    EventMapRow?[]? _EventMapRows;
    internal EventMapRow GetEventMap(in EventMapToken token)
    {
        var maxCount = GetRowCount(TableIndex.EventMap);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the EventMap table.");
        _EventMapRows ??= new EventMapRow[maxCount];
        var ret = _EventMapRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = EventMapTableOffset + ((token.Value - 1) * EventMapRowSize);
        ret = new EventMapRow { RowToken = token };
        InitEventMapRowFromOffset(rowOffset, ret);
        _EventMapRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the eventMap rows. This generates a EventMapRow structure for each row in the EventMap table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the EventMap) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All EventMapRows from the EventMap table, as an IEnumerable</returns>
    public IEnumerable<EventMapRow> GetEventMaps(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = EventMapTableOffset;
    
        uint count = GetRowCount(TableIndex.EventMap);
        for (uint i = 1; i <= count; i++)
        {
            EventMapRow? ret = null;
            try
            {
                var token = new EventMapToken(this, i);
                ret = GetEventMap(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion EventMap
    #endregion Table Information

// EventTableInfo
    #region Table Information
    uint EventTokenSize => GetRowCount(TableIndex.Event) <= ushort.MaxValue ? 2u : 4u;
    private uint? _EventRowSize;
    uint EventRowSize => _EventRowSize ??= (
         sizeof(UInt16) +
         StringTokenSize +
         TypeDefOrRefTokenSize);
    public bool IsValid(EventToken token) => token.Value <= GetRowCount(TableIndex.Event);
    private uint? _EventTableOffset;
    /// <summary>
    /// Event follows EventMap directly.
    /// </summary>
    uint EventTableOffset => _EventTableOffset ??= (EventMapTableOffset + (EventMapRowSize * GetRowCount(TableIndex.EventMap)));


    // EventParser
    #region Event
    void InitEventRowFromOffset(uint rowOffset, EventRow row)
    {
        row.EventFlags = (EventAttributes)_MetadataAccessor.ReadUInt16(rowOffset);
        rowOffset += sizeof(UInt16);
        row.Name = new StringToken(this, ReadUInt32ForSize(rowOffset, StringTokenSize));
        row.Name.Validate();
        rowOffset += StringTokenSize;
        row.EventType = new TypeDefOrRefToken(this, ReadUInt32ForSize(rowOffset, TypeDefOrRefTokenSize));
        row.EventType.Validate();
        rowOffset += TypeDefOrRefTokenSize;
    }
    EventRow?[]? _EventRows;
    internal EventRow GetEvent(in EventToken token)
    {
        var maxCount = GetRowCount(TableIndex.Event);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the Event table.");
        _EventRows ??= new EventRow[maxCount];
        var ret = _EventRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = EventTableOffset + ((token.Value - 1) * EventRowSize);
        ret = new EventRow { RowToken = token };
        InitEventRowFromOffset(rowOffset, ret);
        _EventRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the event rows. This generates a EventRow structure for each row in the Event table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the Event) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All EventRows from the Event table, as an IEnumerable</returns>
    public IEnumerable<EventRow> GetEvents(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = EventTableOffset;
    
        uint count = GetRowCount(TableIndex.Event);
        for (uint i = 1; i <= count; i++)
        {
            EventRow? ret = null;
            try
            {
                var token = new EventToken(this, i);
                ret = GetEvent(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion Event
    #endregion Table Information

// PropertyMapTableInfo
    #region Table Information
    uint PropertyMapTokenSize => GetRowCount(TableIndex.PropertyMap) <= ushort.MaxValue ? 2u : 4u;
    private uint? _PropertyMapRowSize;
    uint PropertyMapRowSize => _PropertyMapRowSize ??= (
         TypeDefTokenSize +
         PropertyTokenSize);
    public bool IsValid(PropertyMapToken token) => token.Value <= GetRowCount(TableIndex.PropertyMap);
    private uint? _PropertyMapTableOffset;
    /// <summary>
    /// PropertyMap follows Event directly.
    /// </summary>
    uint PropertyMapTableOffset => _PropertyMapTableOffset ??= (EventTableOffset + (EventRowSize * GetRowCount(TableIndex.Event)));


    // PropertyMapParser
    #region PropertyMap
    void InitPropertyMapRowFromOffset(uint rowOffset, PropertyMapRow row)
    {
        row.Parent = new TypeDefToken(this, ReadUInt32ForSize(rowOffset, TypeDefTokenSize));
        row.Parent.Validate();
        rowOffset += TypeDefTokenSize;
        row.PropertyListStart = new PropertyToken(this, ReadUInt32ForSize(rowOffset, PropertyTokenSize));
        row.PropertyListStart.Validate();
        rowOffset += PropertyTokenSize;
    }
    PropertyMapRow?[]? _PropertyMapRows;
    internal PropertyMapRow GetPropertyMap(in PropertyMapToken token)
    {
        var maxCount = GetRowCount(TableIndex.PropertyMap);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the PropertyMap table.");
        _PropertyMapRows ??= new PropertyMapRow[maxCount];
        var ret = _PropertyMapRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = PropertyMapTableOffset + ((token.Value - 1) * PropertyMapRowSize);
        ret = new PropertyMapRow { RowToken = token };
        InitPropertyMapRowFromOffset(rowOffset, ret);
        _PropertyMapRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the propertyMap rows. This generates a PropertyMapRow structure for each row in the PropertyMap table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the PropertyMap) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All PropertyMapRows from the PropertyMap table, as an IEnumerable</returns>
    public IEnumerable<PropertyMapRow> GetPropertyMaps(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = PropertyMapTableOffset;
    
        uint count = GetRowCount(TableIndex.PropertyMap);
        for (uint i = 1; i <= count; i++)
        {
            PropertyMapRow? ret = null;
            try
            {
                var token = new PropertyMapToken(this, i);
                ret = GetPropertyMap(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion PropertyMap
    #endregion Table Information

// PropertyTableInfo
    #region Table Information
    uint PropertyTokenSize => GetRowCount(TableIndex.Property) <= ushort.MaxValue ? 2u : 4u;
    private uint? _PropertyRowSize;
    uint PropertyRowSize => _PropertyRowSize ??= (
         sizeof(UInt16) +
         StringTokenSize +
         BlobTokenSize);
    public bool IsValid(PropertyToken token) => token.Value <= GetRowCount(TableIndex.Property);
    private uint? _PropertyTableOffset;
    /// <summary>
    /// Property follows PropertyMap directly.
    /// </summary>
    uint PropertyTableOffset => _PropertyTableOffset ??= (PropertyMapTableOffset + (PropertyMapRowSize * GetRowCount(TableIndex.PropertyMap)));


    // PropertyParser
    #region Property
    void InitPropertyRowFromOffset(uint rowOffset, PropertyRow row)
    {
        row.Flags = (PropertyAttributes)_MetadataAccessor.ReadUInt16(rowOffset);
        rowOffset += sizeof(UInt16);
        row.Name = new StringToken(this, ReadUInt32ForSize(rowOffset, StringTokenSize));
        row.Name.Validate();
        rowOffset += StringTokenSize;
        row.Type = new BlobToken(this, ReadUInt32ForSize(rowOffset, BlobTokenSize));
        row.Type.Validate();
        rowOffset += BlobTokenSize;
    }
    PropertyRow?[]? _PropertyRows;
    internal PropertyRow GetProperty(in PropertyToken token)
    {
        var maxCount = GetRowCount(TableIndex.Property);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the Property table.");
        _PropertyRows ??= new PropertyRow[maxCount];
        var ret = _PropertyRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = PropertyTableOffset + ((token.Value - 1) * PropertyRowSize);
        ret = new PropertyRow { RowToken = token };
        InitPropertyRowFromOffset(rowOffset, ret);
        _PropertyRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the property rows. This generates a PropertyRow structure for each row in the Property table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the Property) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All PropertyRows from the Property table, as an IEnumerable</returns>
    public IEnumerable<PropertyRow> GetPropertys(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = PropertyTableOffset;
    
        uint count = GetRowCount(TableIndex.Property);
        for (uint i = 1; i <= count; i++)
        {
            PropertyRow? ret = null;
            try
            {
                var token = new PropertyToken(this, i);
                ret = GetProperty(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion Property
    #endregion Table Information

// MethodSemanticsTableInfo
    #region Table Information
    uint MethodSemanticsTokenSize => GetRowCount(TableIndex.MethodSemantics) <= ushort.MaxValue ? 2u : 4u;
    private uint? _MethodSemanticsRowSize;
    uint MethodSemanticsRowSize => _MethodSemanticsRowSize ??= (
         sizeof(UInt16) +
         MethodDefTokenSize +
         HasSemanticsTokenSize);
    public bool IsValid(MethodSemanticsToken token) => token.Value <= GetRowCount(TableIndex.MethodSemantics);
    private uint? _MethodSemanticsTableOffset;
    /// <summary>
    /// MethodSemantics follows Property directly.
    /// </summary>
    uint MethodSemanticsTableOffset => _MethodSemanticsTableOffset ??= (PropertyTableOffset + (PropertyRowSize * GetRowCount(TableIndex.Property)));


    // MethodSemanticsParser
    #region MethodSemantics
    void InitMethodSemanticsRowFromOffset(uint rowOffset, MethodSemanticsRow row)
    {
        row.Semantics = _MetadataAccessor.ReadUInt16(rowOffset);
        rowOffset += sizeof(UInt16);
        row.Method = new MethodDefToken(this, ReadUInt32ForSize(rowOffset, MethodDefTokenSize));
        row.Method.Validate();
        rowOffset += MethodDefTokenSize;
        row.Association = new HasSemanticsToken(this, ReadUInt32ForSize(rowOffset, HasSemanticsTokenSize));
        row.Association.Validate();
        rowOffset += HasSemanticsTokenSize;
    }
    MethodSemanticsRow?[]? _MethodSemanticsRows;
    internal MethodSemanticsRow GetMethodSemantics(in MethodSemanticsToken token)
    {
        var maxCount = GetRowCount(TableIndex.MethodSemantics);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the MethodSemantics table.");
        _MethodSemanticsRows ??= new MethodSemanticsRow[maxCount];
        var ret = _MethodSemanticsRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = MethodSemanticsTableOffset + ((token.Value - 1) * MethodSemanticsRowSize);
        ret = new MethodSemanticsRow { RowToken = token };
        InitMethodSemanticsRowFromOffset(rowOffset, ret);
        _MethodSemanticsRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the methodSemantics rows. This generates a MethodSemanticsRow structure for each row in the MethodSemantics table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the MethodSemantics) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All MethodSemanticsRows from the MethodSemantics table, as an IEnumerable</returns>
    public IEnumerable<MethodSemanticsRow> GetMethodSemanticses(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = MethodSemanticsTableOffset;
    
        uint count = GetRowCount(TableIndex.MethodSemantics);
        for (uint i = 1; i <= count; i++)
        {
            MethodSemanticsRow? ret = null;
            try
            {
                var token = new MethodSemanticsToken(this, i);
                ret = GetMethodSemantics(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion MethodSemantics
    #endregion Table Information

// MethodImplTableInfo
    #region Table Information
    uint MethodImplTokenSize => GetRowCount(TableIndex.MethodImpl) <= ushort.MaxValue ? 2u : 4u;
    private uint? _MethodImplRowSize;
    uint MethodImplRowSize => _MethodImplRowSize ??= (
         TypeDefTokenSize +
         MethodDefOrRefTokenSize +
         MethodDefOrRefTokenSize);
    public bool IsValid(MethodImplToken token) => token.Value <= GetRowCount(TableIndex.MethodImpl);
    private uint? _MethodImplTableOffset;
    /// <summary>
    /// MethodImpl follows MethodSemantics directly.
    /// </summary>
    uint MethodImplTableOffset => _MethodImplTableOffset ??= (MethodSemanticsTableOffset + (MethodSemanticsRowSize * GetRowCount(TableIndex.MethodSemantics)));


    // MethodImplParser
    #region MethodImpl
    void InitMethodImplRowFromOffset(uint rowOffset, MethodImplRow row)
    {
        row.Class = new TypeDefToken(this, ReadUInt32ForSize(rowOffset, TypeDefTokenSize));
        row.Class.Validate();
        rowOffset += TypeDefTokenSize;
        row.MethodBody = new MethodDefOrRefToken(this, ReadUInt32ForSize(rowOffset, MethodDefOrRefTokenSize));
        row.MethodBody.Validate();
        rowOffset += MethodDefOrRefTokenSize;
        row.MethodDeclaration = new MethodDefOrRefToken(this, ReadUInt32ForSize(rowOffset, MethodDefOrRefTokenSize));
        row.MethodDeclaration.Validate();
        rowOffset += MethodDefOrRefTokenSize;
    }
    MethodImplRow?[]? _MethodImplRows;
    internal MethodImplRow GetMethodImpl(in MethodImplToken token)
    {
        var maxCount = GetRowCount(TableIndex.MethodImpl);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the MethodImpl table.");
        _MethodImplRows ??= new MethodImplRow[maxCount];
        var ret = _MethodImplRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = MethodImplTableOffset + ((token.Value - 1) * MethodImplRowSize);
        ret = new MethodImplRow { RowToken = token };
        InitMethodImplRowFromOffset(rowOffset, ret);
        _MethodImplRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the methodImpl rows. This generates a MethodImplRow structure for each row in the MethodImpl table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the MethodImpl) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All MethodImplRows from the MethodImpl table, as an IEnumerable</returns>
    public IEnumerable<MethodImplRow> GetMethodImpls(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = MethodImplTableOffset;
    
        uint count = GetRowCount(TableIndex.MethodImpl);
        for (uint i = 1; i <= count; i++)
        {
            MethodImplRow? ret = null;
            try
            {
                var token = new MethodImplToken(this, i);
                ret = GetMethodImpl(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion MethodImpl
    #endregion Table Information

// ModuleRefTableInfo
    #region Table Information
    uint ModuleRefTokenSize => GetRowCount(TableIndex.ModuleRef) <= ushort.MaxValue ? 2u : 4u;
    private uint? _ModuleRefRowSize;
    uint ModuleRefRowSize => _ModuleRefRowSize ??= (
         StringTokenSize);
    public bool IsValid(ModuleRefToken token) => token.Value <= GetRowCount(TableIndex.ModuleRef);
    private uint? _ModuleRefTableOffset;
    /// <summary>
    /// ModuleRef follows MethodImpl directly.
    /// </summary>
    uint ModuleRefTableOffset => _ModuleRefTableOffset ??= (MethodImplTableOffset + (MethodImplRowSize * GetRowCount(TableIndex.MethodImpl)));


    // ModuleRefParser
    #region ModuleRef
    void InitModuleRefRowFromOffset(uint rowOffset, ModuleRefRow row)
    {
        row.Name = new StringToken(this, ReadUInt32ForSize(rowOffset, StringTokenSize));
        row.Name.Validate();
        rowOffset += StringTokenSize;
    }
    ModuleRefRow?[]? _ModuleRefRows;
    internal ModuleRefRow GetModuleRef(in ModuleRefToken token)
    {
        var maxCount = GetRowCount(TableIndex.ModuleRef);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the ModuleRef table.");
        _ModuleRefRows ??= new ModuleRefRow[maxCount];
        var ret = _ModuleRefRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = ModuleRefTableOffset + ((token.Value - 1) * ModuleRefRowSize);
        ret = new ModuleRefRow { RowToken = token };
        InitModuleRefRowFromOffset(rowOffset, ret);
        _ModuleRefRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the moduleRef rows. This generates a ModuleRefRow structure for each row in the ModuleRef table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the ModuleRef) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All ModuleRefRows from the ModuleRef table, as an IEnumerable</returns>
    public IEnumerable<ModuleRefRow> GetModuleRefs(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = ModuleRefTableOffset;
    
        uint count = GetRowCount(TableIndex.ModuleRef);
        for (uint i = 1; i <= count; i++)
        {
            ModuleRefRow? ret = null;
            try
            {
                var token = new ModuleRefToken(this, i);
                ret = GetModuleRef(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion ModuleRef
    #endregion Table Information

// TypeSpecTableInfo
    #region Table Information
    uint TypeSpecTokenSize => GetRowCount(TableIndex.TypeSpec) <= ushort.MaxValue ? 2u : 4u;
    private uint? _TypeSpecRowSize;
    uint TypeSpecRowSize => _TypeSpecRowSize ??= (
         BlobTokenSize);
    public bool IsValid(TypeSpecToken token) => token.Value <= GetRowCount(TableIndex.TypeSpec);
    private uint? _TypeSpecTableOffset;
    /// <summary>
    /// TypeSpec follows ModuleRef directly.
    /// </summary>
    uint TypeSpecTableOffset => _TypeSpecTableOffset ??= (ModuleRefTableOffset + (ModuleRefRowSize * GetRowCount(TableIndex.ModuleRef)));


    // TypeSpecParser
    #region TypeSpec
    void InitTypeSpecRowFromOffset(uint rowOffset, TypeSpecRow row)
    {
        row.Signature = new BlobToken(this, ReadUInt32ForSize(rowOffset, BlobTokenSize));
        row.Signature.Validate();
        rowOffset += BlobTokenSize;
    }
    TypeSpecRow?[]? _TypeSpecRows;
    internal TypeSpecRow GetTypeSpec(in TypeSpecToken token)
    {
        var maxCount = GetRowCount(TableIndex.TypeSpec);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the TypeSpec table.");
        _TypeSpecRows ??= new TypeSpecRow[maxCount];
        var ret = _TypeSpecRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = TypeSpecTableOffset + ((token.Value - 1) * TypeSpecRowSize);
        ret = new TypeSpecRow { RowToken = token };
        InitTypeSpecRowFromOffset(rowOffset, ret);
        _TypeSpecRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the typeSpec rows. This generates a TypeSpecRow structure for each row in the TypeSpec table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the TypeSpec) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All TypeSpecRows from the TypeSpec table, as an IEnumerable</returns>
    public IEnumerable<TypeSpecRow> GetTypeSpecs(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = TypeSpecTableOffset;
    
        uint count = GetRowCount(TableIndex.TypeSpec);
        for (uint i = 1; i <= count; i++)
        {
            TypeSpecRow? ret = null;
            try
            {
                var token = new TypeSpecToken(this, i);
                ret = GetTypeSpec(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion TypeSpec
    #endregion Table Information

// ImplMapTableInfo
    #region Table Information
    uint ImplMapTokenSize => GetRowCount(TableIndex.ImplMap) <= ushort.MaxValue ? 2u : 4u;
    private uint? _ImplMapRowSize;
    uint ImplMapRowSize => _ImplMapRowSize ??= (
         sizeof(UInt16) +
         MemberForwardedTokenSize +
         StringTokenSize +
         ModuleRefTokenSize);
    public bool IsValid(ImplMapToken token) => token.Value <= GetRowCount(TableIndex.ImplMap);
    private uint? _ImplMapTableOffset;
    /// <summary>
    /// ImplMap follows TypeSpec directly.
    /// </summary>
    uint ImplMapTableOffset => _ImplMapTableOffset ??= (TypeSpecTableOffset + (TypeSpecRowSize * GetRowCount(TableIndex.TypeSpec)));


    // ImplMapParser
    #region ImplMap
    void InitImplMapRowFromOffset(uint rowOffset, ImplMapRow row)
    {
        row.MappingFlags = (PInvokeAttributes)_MetadataAccessor.ReadUInt16(rowOffset);
        rowOffset += sizeof(UInt16);
        row.MemberForwarded = new MemberForwardedToken(this, ReadUInt32ForSize(rowOffset, MemberForwardedTokenSize));
        row.MemberForwarded.Validate();
        rowOffset += MemberForwardedTokenSize;
        row.ImportName = new StringToken(this, ReadUInt32ForSize(rowOffset, StringTokenSize));
        row.ImportName.Validate();
        rowOffset += StringTokenSize;
        row.ImportScope = new ModuleRefToken(this, ReadUInt32ForSize(rowOffset, ModuleRefTokenSize));
        row.ImportScope.Validate();
        rowOffset += ModuleRefTokenSize;
    }
    ImplMapRow?[]? _ImplMapRows;
    internal ImplMapRow GetImplMap(in ImplMapToken token)
    {
        var maxCount = GetRowCount(TableIndex.ImplMap);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the ImplMap table.");
        _ImplMapRows ??= new ImplMapRow[maxCount];
        var ret = _ImplMapRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = ImplMapTableOffset + ((token.Value - 1) * ImplMapRowSize);
        ret = new ImplMapRow { RowToken = token };
        InitImplMapRowFromOffset(rowOffset, ret);
        _ImplMapRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the implMap rows. This generates a ImplMapRow structure for each row in the ImplMap table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the ImplMap) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All ImplMapRows from the ImplMap table, as an IEnumerable</returns>
    public IEnumerable<ImplMapRow> GetImplMaps(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = ImplMapTableOffset;
    
        uint count = GetRowCount(TableIndex.ImplMap);
        for (uint i = 1; i <= count; i++)
        {
            ImplMapRow? ret = null;
            try
            {
                var token = new ImplMapToken(this, i);
                ret = GetImplMap(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion ImplMap
    #endregion Table Information

// FieldRVATableInfo
    #region Table Information
    uint FieldRVATokenSize => GetRowCount(TableIndex.FieldRVA) <= ushort.MaxValue ? 2u : 4u;
    private uint? _FieldRVARowSize;
    uint FieldRVARowSize => _FieldRVARowSize ??= (
         sizeof(UInt32) +
         FieldTokenSize);
    public bool IsValid(FieldRVAToken token) => token.Value <= GetRowCount(TableIndex.FieldRVA);
    private uint? _FieldRVATableOffset;
    /// <summary>
    /// FieldRVA follows ImplMap directly.
    /// </summary>
    uint FieldRVATableOffset => _FieldRVATableOffset ??= (ImplMapTableOffset + (ImplMapRowSize * GetRowCount(TableIndex.ImplMap)));


    // FieldRVAParser
    #region FieldRVA
    void InitFieldRVARowFromOffset(uint rowOffset, FieldRVARow row)
    {
        row.RVA = _MetadataAccessor.ReadUInt32(rowOffset);
        rowOffset += sizeof(UInt32);
        row.Field = new FieldToken(this, ReadUInt32ForSize(rowOffset, FieldTokenSize));
        row.Field.Validate();
        rowOffset += FieldTokenSize;
    }
    FieldRVARow?[]? _FieldRVARows;
    internal FieldRVARow GetFieldRVA(in FieldRVAToken token)
    {
        var maxCount = GetRowCount(TableIndex.FieldRVA);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the FieldRVA table.");
        _FieldRVARows ??= new FieldRVARow[maxCount];
        var ret = _FieldRVARows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = FieldRVATableOffset + ((token.Value - 1) * FieldRVARowSize);
        ret = new FieldRVARow { RowToken = token };
        InitFieldRVARowFromOffset(rowOffset, ret);
        _FieldRVARows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the fieldRVA rows. This generates a FieldRVARow structure for each row in the FieldRVA table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the FieldRVA) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All FieldRVARows from the FieldRVA table, as an IEnumerable</returns>
    public IEnumerable<FieldRVARow> GetFieldRVAs(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = FieldRVATableOffset;
    
        uint count = GetRowCount(TableIndex.FieldRVA);
        for (uint i = 1; i <= count; i++)
        {
            FieldRVARow? ret = null;
            try
            {
                var token = new FieldRVAToken(this, i);
                ret = GetFieldRVA(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion FieldRVA
    #endregion Table Information

// AssemblyTableInfo
    #region Table Information
    uint AssemblyTokenSize => GetRowCount(TableIndex.Assembly) <= ushort.MaxValue ? 2u : 4u;
    private uint? _AssemblyRowSize;
    uint AssemblyRowSize => _AssemblyRowSize ??= (
         sizeof(UInt32) +
         sizeof(UInt16) +
         sizeof(UInt16) +
         sizeof(UInt16) +
         sizeof(UInt16) +
         sizeof(UInt32) +
         BlobTokenSize +
         StringTokenSize +
         StringTokenSize);
    public bool IsValid(AssemblyToken token) => token.Value <= GetRowCount(TableIndex.Assembly);
    private uint? _AssemblyTableOffset;
    /// <summary>
    /// Assembly follows FieldRVA directly.
    /// </summary>
    uint AssemblyTableOffset => _AssemblyTableOffset ??= (FieldRVATableOffset + (FieldRVARowSize * GetRowCount(TableIndex.FieldRVA)));


    // AssemblyParser
    #region Assembly
    void InitAssemblyRowFromOffset(uint rowOffset, AssemblyRow row)
    {
        row.HashAlgId = (AssemblyHashAlgorithm)_MetadataAccessor.ReadUInt32(rowOffset);
        rowOffset += sizeof(UInt32);
        row.MajorVersion = _MetadataAccessor.ReadUInt16(rowOffset);
        rowOffset += sizeof(UInt16);
        row.MinorVersion = _MetadataAccessor.ReadUInt16(rowOffset);
        rowOffset += sizeof(UInt16);
        row.BuildNumber = _MetadataAccessor.ReadUInt16(rowOffset);
        rowOffset += sizeof(UInt16);
        row.RevisionNumber = _MetadataAccessor.ReadUInt16(rowOffset);
        rowOffset += sizeof(UInt16);
        row.Flags = (AssemblyFlags)_MetadataAccessor.ReadUInt32(rowOffset);
        rowOffset += sizeof(UInt32);
        row.PublicKey = new BlobToken(this, ReadUInt32ForSize(rowOffset, BlobTokenSize));
        row.PublicKey.Validate();
        rowOffset += BlobTokenSize;
        row.Name = new StringToken(this, ReadUInt32ForSize(rowOffset, StringTokenSize));
        row.Name.Validate();
        rowOffset += StringTokenSize;
        row.Culture = new StringToken(this, ReadUInt32ForSize(rowOffset, StringTokenSize));
        row.Culture.Validate();
        rowOffset += StringTokenSize;
    }
    AssemblyRow?[]? _AssemblyRows;
    internal AssemblyRow GetAssembly(in AssemblyToken token)
    {
        var maxCount = GetRowCount(TableIndex.Assembly);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the Assembly table.");
        _AssemblyRows ??= new AssemblyRow[maxCount];
        var ret = _AssemblyRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = AssemblyTableOffset + ((token.Value - 1) * AssemblyRowSize);
        ret = new AssemblyRow { RowToken = token };
        InitAssemblyRowFromOffset(rowOffset, ret);
        _AssemblyRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the assembly rows. This generates a AssemblyRow structure for each row in the Assembly table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the Assembly) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All AssemblyRows from the Assembly table, as an IEnumerable</returns>
    public IEnumerable<AssemblyRow> GetAssemblys(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = AssemblyTableOffset;
    
        uint count = GetRowCount(TableIndex.Assembly);
        for (uint i = 1; i <= count; i++)
        {
            AssemblyRow? ret = null;
            try
            {
                var token = new AssemblyToken(this, i);
                ret = GetAssembly(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion Assembly
    #endregion Table Information

// AssemblyProcessorTableInfo
    #region Table Information
    uint AssemblyProcessorTokenSize => GetRowCount(TableIndex.AssemblyProcessor) <= ushort.MaxValue ? 2u : 4u;
    private uint? _AssemblyProcessorRowSize;
    uint AssemblyProcessorRowSize => _AssemblyProcessorRowSize ??= (
         sizeof(UInt32));
    public bool IsValid(AssemblyProcessorToken token) => token.Value <= GetRowCount(TableIndex.AssemblyProcessor);
    private uint? _AssemblyProcessorTableOffset;
    /// <summary>
    /// AssemblyProcessor follows Assembly directly.
    /// </summary>
    uint AssemblyProcessorTableOffset => _AssemblyProcessorTableOffset ??= (AssemblyTableOffset + (AssemblyRowSize * GetRowCount(TableIndex.Assembly)));


    // AssemblyProcessorParser
    #region AssemblyProcessor
    void InitAssemblyProcessorRowFromOffset(uint rowOffset, AssemblyProcessorRow row)
    {
        row.Processor = _MetadataAccessor.ReadUInt32(rowOffset);
        rowOffset += sizeof(UInt32);
    }
    AssemblyProcessorRow?[]? _AssemblyProcessorRows;
    internal AssemblyProcessorRow GetAssemblyProcessor(in AssemblyProcessorToken token)
    {
        var maxCount = GetRowCount(TableIndex.AssemblyProcessor);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the AssemblyProcessor table.");
        _AssemblyProcessorRows ??= new AssemblyProcessorRow[maxCount];
        var ret = _AssemblyProcessorRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = AssemblyProcessorTableOffset + ((token.Value - 1) * AssemblyProcessorRowSize);
        ret = new AssemblyProcessorRow { RowToken = token };
        InitAssemblyProcessorRowFromOffset(rowOffset, ret);
        _AssemblyProcessorRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the assemblyProcessor rows. This generates a AssemblyProcessorRow structure for each row in the AssemblyProcessor table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the AssemblyProcessor) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All AssemblyProcessorRows from the AssemblyProcessor table, as an IEnumerable</returns>
    public IEnumerable<AssemblyProcessorRow> GetAssemblyProcessors(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = AssemblyProcessorTableOffset;
    
        uint count = GetRowCount(TableIndex.AssemblyProcessor);
        for (uint i = 1; i <= count; i++)
        {
            AssemblyProcessorRow? ret = null;
            try
            {
                var token = new AssemblyProcessorToken(this, i);
                ret = GetAssemblyProcessor(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion AssemblyProcessor
    #endregion Table Information

// AssemblyOSTableInfo
    #region Table Information
    uint AssemblyOSTokenSize => GetRowCount(TableIndex.AssemblyOS) <= ushort.MaxValue ? 2u : 4u;
    private uint? _AssemblyOSRowSize;
    uint AssemblyOSRowSize => _AssemblyOSRowSize ??= (
         sizeof(UInt32) +
         sizeof(UInt32) +
         sizeof(UInt32));
    public bool IsValid(AssemblyOSToken token) => token.Value <= GetRowCount(TableIndex.AssemblyOS);
    private uint? _AssemblyOSTableOffset;
    /// <summary>
    /// AssemblyOS follows AssemblyProcessor directly.
    /// </summary>
    uint AssemblyOSTableOffset => _AssemblyOSTableOffset ??= (AssemblyProcessorTableOffset + (AssemblyProcessorRowSize * GetRowCount(TableIndex.AssemblyProcessor)));


    // AssemblyOSParser
    #region AssemblyOS
    void InitAssemblyOSRowFromOffset(uint rowOffset, AssemblyOSRow row)
    {
        row.OSPlatformID = _MetadataAccessor.ReadUInt32(rowOffset);
        rowOffset += sizeof(UInt32);
        row.OSMajorVersion = _MetadataAccessor.ReadUInt32(rowOffset);
        rowOffset += sizeof(UInt32);
        row.OSMinorVersion = _MetadataAccessor.ReadUInt32(rowOffset);
        rowOffset += sizeof(UInt32);
    }
    AssemblyOSRow?[]? _AssemblyOSRows;
    internal AssemblyOSRow GetAssemblyOS(in AssemblyOSToken token)
    {
        var maxCount = GetRowCount(TableIndex.AssemblyOS);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the AssemblyOS table.");
        _AssemblyOSRows ??= new AssemblyOSRow[maxCount];
        var ret = _AssemblyOSRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = AssemblyOSTableOffset + ((token.Value - 1) * AssemblyOSRowSize);
        ret = new AssemblyOSRow { RowToken = token };
        InitAssemblyOSRowFromOffset(rowOffset, ret);
        _AssemblyOSRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the assemblyOS rows. This generates a AssemblyOSRow structure for each row in the AssemblyOS table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the AssemblyOS) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All AssemblyOSRows from the AssemblyOS table, as an IEnumerable</returns>
    public IEnumerable<AssemblyOSRow> GetAssemblyOSs(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = AssemblyOSTableOffset;
    
        uint count = GetRowCount(TableIndex.AssemblyOS);
        for (uint i = 1; i <= count; i++)
        {
            AssemblyOSRow? ret = null;
            try
            {
                var token = new AssemblyOSToken(this, i);
                ret = GetAssemblyOS(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion AssemblyOS
    #endregion Table Information

// AssemblyRefTableInfo
    #region Table Information
    uint AssemblyRefTokenSize => GetRowCount(TableIndex.AssemblyRef) <= ushort.MaxValue ? 2u : 4u;
    private uint? _AssemblyRefRowSize;
    uint AssemblyRefRowSize => _AssemblyRefRowSize ??= (
         sizeof(UInt16) +
         sizeof(UInt16) +
         sizeof(UInt16) +
         sizeof(UInt16) +
         sizeof(UInt32) +
         BlobTokenSize +
         StringTokenSize +
         StringTokenSize +
         BlobTokenSize);
    public bool IsValid(AssemblyRefToken token) => token.Value <= GetRowCount(TableIndex.AssemblyRef);
    private uint? _AssemblyRefTableOffset;
    /// <summary>
    /// AssemblyRef follows AssemblyOS directly.
    /// </summary>
    uint AssemblyRefTableOffset => _AssemblyRefTableOffset ??= (AssemblyOSTableOffset + (AssemblyOSRowSize * GetRowCount(TableIndex.AssemblyOS)));


    // AssemblyRefParser
    #region AssemblyRef
    void InitAssemblyRefRowFromOffset(uint rowOffset, AssemblyRefRow row)
    {
        row.MajorVersion = _MetadataAccessor.ReadUInt16(rowOffset);
        rowOffset += sizeof(UInt16);
        row.MinorVersion = _MetadataAccessor.ReadUInt16(rowOffset);
        rowOffset += sizeof(UInt16);
        row.BuildNumber = _MetadataAccessor.ReadUInt16(rowOffset);
        rowOffset += sizeof(UInt16);
        row.RevisionNumber = _MetadataAccessor.ReadUInt16(rowOffset);
        rowOffset += sizeof(UInt16);
        row.Flags = (AssemblyFlags)_MetadataAccessor.ReadUInt32(rowOffset);
        rowOffset += sizeof(UInt32);
        row.PublicKeyOrToken = new BlobToken(this, ReadUInt32ForSize(rowOffset, BlobTokenSize));
        row.PublicKeyOrToken.Validate();
        rowOffset += BlobTokenSize;
        row.Name = new StringToken(this, ReadUInt32ForSize(rowOffset, StringTokenSize));
        row.Name.Validate();
        rowOffset += StringTokenSize;
        row.Culture = new StringToken(this, ReadUInt32ForSize(rowOffset, StringTokenSize));
        row.Culture.Validate();
        rowOffset += StringTokenSize;
        row.HashValue = new BlobToken(this, ReadUInt32ForSize(rowOffset, BlobTokenSize));
        row.HashValue.Validate();
        rowOffset += BlobTokenSize;
    }
    AssemblyRefRow?[]? _AssemblyRefRows;
    internal AssemblyRefRow GetAssemblyRef(in AssemblyRefToken token)
    {
        var maxCount = GetRowCount(TableIndex.AssemblyRef);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the AssemblyRef table.");
        _AssemblyRefRows ??= new AssemblyRefRow[maxCount];
        var ret = _AssemblyRefRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = AssemblyRefTableOffset + ((token.Value - 1) * AssemblyRefRowSize);
        ret = new AssemblyRefRow { RowToken = token };
        InitAssemblyRefRowFromOffset(rowOffset, ret);
        _AssemblyRefRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the assemblyRef rows. This generates a AssemblyRefRow structure for each row in the AssemblyRef table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the AssemblyRef) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All AssemblyRefRows from the AssemblyRef table, as an IEnumerable</returns>
    public IEnumerable<AssemblyRefRow> GetAssemblyRefs(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = AssemblyRefTableOffset;
    
        uint count = GetRowCount(TableIndex.AssemblyRef);
        for (uint i = 1; i <= count; i++)
        {
            AssemblyRefRow? ret = null;
            try
            {
                var token = new AssemblyRefToken(this, i);
                ret = GetAssemblyRef(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion AssemblyRef
    #endregion Table Information

// AssemblyRefProcessorTableInfo
    #region Table Information
    uint AssemblyRefProcessorTokenSize => GetRowCount(TableIndex.AssemblyRefProcessor) <= ushort.MaxValue ? 2u : 4u;
    private uint? _AssemblyRefProcessorRowSize;
    uint AssemblyRefProcessorRowSize => _AssemblyRefProcessorRowSize ??= (
         sizeof(UInt32) +
         AssemblyRefTokenSize);
    public bool IsValid(AssemblyRefProcessorToken token) => token.Value <= GetRowCount(TableIndex.AssemblyRefProcessor);
    private uint? _AssemblyRefProcessorTableOffset;
    /// <summary>
    /// AssemblyRefProcessor follows AssemblyRef directly.
    /// </summary>
    uint AssemblyRefProcessorTableOffset => _AssemblyRefProcessorTableOffset ??= (AssemblyRefTableOffset + (AssemblyRefRowSize * GetRowCount(TableIndex.AssemblyRef)));


    // AssemblyRefProcessorParser
    #region AssemblyRefProcessor
    void InitAssemblyRefProcessorRowFromOffset(uint rowOffset, AssemblyRefProcessorRow row)
    {
        row.Processor = _MetadataAccessor.ReadUInt32(rowOffset);
        rowOffset += sizeof(UInt32);
        row.AssemblyRef = new AssemblyRefToken(this, ReadUInt32ForSize(rowOffset, AssemblyRefTokenSize));
        row.AssemblyRef.Validate();
        rowOffset += AssemblyRefTokenSize;
    }
    AssemblyRefProcessorRow?[]? _AssemblyRefProcessorRows;
    internal AssemblyRefProcessorRow GetAssemblyRefProcessor(in AssemblyRefProcessorToken token)
    {
        var maxCount = GetRowCount(TableIndex.AssemblyRefProcessor);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the AssemblyRefProcessor table.");
        _AssemblyRefProcessorRows ??= new AssemblyRefProcessorRow[maxCount];
        var ret = _AssemblyRefProcessorRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = AssemblyRefProcessorTableOffset + ((token.Value - 1) * AssemblyRefProcessorRowSize);
        ret = new AssemblyRefProcessorRow { RowToken = token };
        InitAssemblyRefProcessorRowFromOffset(rowOffset, ret);
        _AssemblyRefProcessorRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the assemblyRefProcessor rows. This generates a AssemblyRefProcessorRow structure for each row in the AssemblyRefProcessor table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the AssemblyRefProcessor) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All AssemblyRefProcessorRows from the AssemblyRefProcessor table, as an IEnumerable</returns>
    public IEnumerable<AssemblyRefProcessorRow> GetAssemblyRefProcessors(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = AssemblyRefProcessorTableOffset;
    
        uint count = GetRowCount(TableIndex.AssemblyRefProcessor);
        for (uint i = 1; i <= count; i++)
        {
            AssemblyRefProcessorRow? ret = null;
            try
            {
                var token = new AssemblyRefProcessorToken(this, i);
                ret = GetAssemblyRefProcessor(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion AssemblyRefProcessor
    #endregion Table Information

// AssemblyRefOSTableInfo
    #region Table Information
    uint AssemblyRefOSTokenSize => GetRowCount(TableIndex.AssemblyRefOS) <= ushort.MaxValue ? 2u : 4u;
    private uint? _AssemblyRefOSRowSize;
    uint AssemblyRefOSRowSize => _AssemblyRefOSRowSize ??= (
         sizeof(UInt32) +
         sizeof(UInt32) +
         sizeof(UInt32) +
         AssemblyRefTokenSize);
    public bool IsValid(AssemblyRefOSToken token) => token.Value <= GetRowCount(TableIndex.AssemblyRefOS);
    private uint? _AssemblyRefOSTableOffset;
    /// <summary>
    /// AssemblyRefOS follows AssemblyRefProcessor directly.
    /// </summary>
    uint AssemblyRefOSTableOffset => _AssemblyRefOSTableOffset ??= (AssemblyRefProcessorTableOffset + (AssemblyRefProcessorRowSize * GetRowCount(TableIndex.AssemblyRefProcessor)));


    // AssemblyRefOSParser
    #region AssemblyRefOS
    void InitAssemblyRefOSRowFromOffset(uint rowOffset, AssemblyRefOSRow row)
    {
        row.OSPlatformID = _MetadataAccessor.ReadUInt32(rowOffset);
        rowOffset += sizeof(UInt32);
        row.OSMajorVersion = _MetadataAccessor.ReadUInt32(rowOffset);
        rowOffset += sizeof(UInt32);
        row.OSMinorVersion = _MetadataAccessor.ReadUInt32(rowOffset);
        rowOffset += sizeof(UInt32);
        row.AssemblyRef = new AssemblyRefToken(this, ReadUInt32ForSize(rowOffset, AssemblyRefTokenSize));
        row.AssemblyRef.Validate();
        rowOffset += AssemblyRefTokenSize;
    }
    AssemblyRefOSRow?[]? _AssemblyRefOSRows;
    internal AssemblyRefOSRow GetAssemblyRefOS(in AssemblyRefOSToken token)
    {
        var maxCount = GetRowCount(TableIndex.AssemblyRefOS);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the AssemblyRefOS table.");
        _AssemblyRefOSRows ??= new AssemblyRefOSRow[maxCount];
        var ret = _AssemblyRefOSRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = AssemblyRefOSTableOffset + ((token.Value - 1) * AssemblyRefOSRowSize);
        ret = new AssemblyRefOSRow { RowToken = token };
        InitAssemblyRefOSRowFromOffset(rowOffset, ret);
        _AssemblyRefOSRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the assemblyRefOS rows. This generates a AssemblyRefOSRow structure for each row in the AssemblyRefOS table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the AssemblyRefOS) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All AssemblyRefOSRows from the AssemblyRefOS table, as an IEnumerable</returns>
    public IEnumerable<AssemblyRefOSRow> GetAssemblyRefOSs(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = AssemblyRefOSTableOffset;
    
        uint count = GetRowCount(TableIndex.AssemblyRefOS);
        for (uint i = 1; i <= count; i++)
        {
            AssemblyRefOSRow? ret = null;
            try
            {
                var token = new AssemblyRefOSToken(this, i);
                ret = GetAssemblyRefOS(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion AssemblyRefOS
    #endregion Table Information

// FileTableInfo
    #region Table Information
    uint FileTokenSize => GetRowCount(TableIndex.File) <= ushort.MaxValue ? 2u : 4u;
    private uint? _FileRowSize;
    uint FileRowSize => _FileRowSize ??= (
         sizeof(UInt32) +
         StringTokenSize +
         BlobTokenSize);
    public bool IsValid(FileToken token) => token.Value <= GetRowCount(TableIndex.File);
    private uint? _FileTableOffset;
    /// <summary>
    /// File follows AssemblyRefOS directly.
    /// </summary>
    uint FileTableOffset => _FileTableOffset ??= (AssemblyRefOSTableOffset + (AssemblyRefOSRowSize * GetRowCount(TableIndex.AssemblyRefOS)));


    // FileParser
    #region File
    void InitFileRowFromOffset(uint rowOffset, FileRow row)
    {
        row.Flags = (FileAttributes)_MetadataAccessor.ReadUInt32(rowOffset);
        rowOffset += sizeof(UInt32);
        row.Name = new StringToken(this, ReadUInt32ForSize(rowOffset, StringTokenSize));
        row.Name.Validate();
        rowOffset += StringTokenSize;
        row.HashValue = new BlobToken(this, ReadUInt32ForSize(rowOffset, BlobTokenSize));
        row.HashValue.Validate();
        rowOffset += BlobTokenSize;
    }
    FileRow?[]? _FileRows;
    internal FileRow GetFile(in FileToken token)
    {
        var maxCount = GetRowCount(TableIndex.File);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the File table.");
        _FileRows ??= new FileRow[maxCount];
        var ret = _FileRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = FileTableOffset + ((token.Value - 1) * FileRowSize);
        ret = new FileRow { RowToken = token };
        InitFileRowFromOffset(rowOffset, ret);
        _FileRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the file rows. This generates a FileRow structure for each row in the File table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the File) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All FileRows from the File table, as an IEnumerable</returns>
    public IEnumerable<FileRow> GetFiles(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = FileTableOffset;
    
        uint count = GetRowCount(TableIndex.File);
        for (uint i = 1; i <= count; i++)
        {
            FileRow? ret = null;
            try
            {
                var token = new FileToken(this, i);
                ret = GetFile(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion File
    #endregion Table Information

// ExportedTypeTableInfo
    #region Table Information
    uint ExportedTypeTokenSize => GetRowCount(TableIndex.ExportedType) <= ushort.MaxValue ? 2u : 4u;
    private uint? _ExportedTypeRowSize;
    uint ExportedTypeRowSize => _ExportedTypeRowSize ??= (
         sizeof(UInt32) +
         sizeof(UInt32) +
         StringTokenSize +
         StringTokenSize +
         ImplementationTokenSize);
    public bool IsValid(ExportedTypeToken token) => token.Value <= GetRowCount(TableIndex.ExportedType);
    private uint? _ExportedTypeTableOffset;
    /// <summary>
    /// ExportedType follows File directly.
    /// </summary>
    uint ExportedTypeTableOffset => _ExportedTypeTableOffset ??= (FileTableOffset + (FileRowSize * GetRowCount(TableIndex.File)));


    // ExportedTypeParser
    #region ExportedType
    void InitExportedTypeRowFromOffset(uint rowOffset, ExportedTypeRow row)
    {
        row.Flags = (TypeAttributes)_MetadataAccessor.ReadUInt32(rowOffset);
        rowOffset += sizeof(UInt32);
        // TypeDefId is read as a plain 4-byte value, not as a sized index.
        row.TypeDefId = _MetadataAccessor.ReadUInt32(rowOffset);
        rowOffset += sizeof(UInt32);
        row.TypeName = new StringToken(this, ReadUInt32ForSize(rowOffset, StringTokenSize));
        row.TypeName.Validate();
        rowOffset += StringTokenSize;
        row.TypeNamespace = new StringToken(this, ReadUInt32ForSize(rowOffset, StringTokenSize));
        row.TypeNamespace.Validate();
        rowOffset += StringTokenSize;
        row.Implementation = new ImplementationToken(this, ReadUInt32ForSize(rowOffset, ImplementationTokenSize));
        row.Implementation.Validate();
        rowOffset += ImplementationTokenSize;
    }
    ExportedTypeRow?[]? _ExportedTypeRows;
    internal ExportedTypeRow GetExportedType(in ExportedTypeToken token)
    {
        var maxCount = GetRowCount(TableIndex.ExportedType);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the ExportedType table.");
        _ExportedTypeRows ??= new ExportedTypeRow[maxCount];
        var ret = _ExportedTypeRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = ExportedTypeTableOffset + ((token.Value - 1) * ExportedTypeRowSize);
        ret = new ExportedTypeRow { RowToken = token };
        InitExportedTypeRowFromOffset(rowOffset, ret);
        _ExportedTypeRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the exportedType rows. This generates a ExportedTypeRow structure for each row in the ExportedType table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the ExportedType) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All ExportedTypeRows from the ExportedType table, as an IEnumerable</returns>
    public IEnumerable<ExportedTypeRow> GetExportedTypes(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = ExportedTypeTableOffset;
    
        uint count = GetRowCount(TableIndex.ExportedType);
        for (uint i = 1; i <= count; i++)
        {
            ExportedTypeRow? ret = null;
            try
            {
                var token = new ExportedTypeToken(this, i);
                ret = GetExportedType(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion ExportedType
    #endregion Table Information

// ManifestResourceTableInfo
    #region Table Information
    uint ManifestResourceTokenSize => GetRowCount(TableIndex.ManifestResource) <= ushort.MaxValue ? 2u : 4u;
    private uint? _ManifestResourceRowSize;
    uint ManifestResourceRowSize => _ManifestResourceRowSize ??= (
         sizeof(UInt32) +
         sizeof(UInt32) +
         StringTokenSize +
         ImplementationTokenSize);
    public bool IsValid(ManifestResourceToken token) => token.Value <= GetRowCount(TableIndex.ManifestResource);
    private uint? _ManifestResourceTableOffset;
    /// <summary>
    /// ManifestResource follows ExportedType directly.
    /// </summary>
    uint ManifestResourceTableOffset => _ManifestResourceTableOffset ??= (ExportedTypeTableOffset + (ExportedTypeRowSize * GetRowCount(TableIndex.ExportedType)));


    // ManifestResourceParser
    #region ManifestResource
    void InitManifestResourceRowFromOffset(uint rowOffset, ManifestResourceRow row)
    {
        row.Offset = _MetadataAccessor.ReadUInt32(rowOffset);
        rowOffset += sizeof(UInt32);
        row.Flags = (ManifestResourceAttributes)_MetadataAccessor.ReadUInt32(rowOffset);
        rowOffset += sizeof(UInt32);
        row.Name = new StringToken(this, ReadUInt32ForSize(rowOffset, StringTokenSize));
        row.Name.Validate();
        rowOffset += StringTokenSize;
        row.Implementation = new ImplementationToken(this, ReadUInt32ForSize(rowOffset, ImplementationTokenSize));
        row.Implementation.Validate();
        rowOffset += ImplementationTokenSize;
    }
    ManifestResourceRow?[]? _ManifestResourceRows;
    internal ManifestResourceRow GetManifestResource(in ManifestResourceToken token)
    {
        var maxCount = GetRowCount(TableIndex.ManifestResource);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the ManifestResource table.");
        _ManifestResourceRows ??= new ManifestResourceRow[maxCount];
        var ret = _ManifestResourceRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = ManifestResourceTableOffset + ((token.Value - 1) * ManifestResourceRowSize);
        ret = new ManifestResourceRow { RowToken = token };
        InitManifestResourceRowFromOffset(rowOffset, ret);
        _ManifestResourceRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the manifestResource rows. This generates a ManifestResourceRow structure for each row in the ManifestResource table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the ManifestResource) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All ManifestResourceRows from the ManifestResource table, as an IEnumerable</returns>
    public IEnumerable<ManifestResourceRow> GetManifestResources(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = ManifestResourceTableOffset;
    
        uint count = GetRowCount(TableIndex.ManifestResource);
        for (uint i = 1; i <= count; i++)
        {
            ManifestResourceRow? ret = null;
            try
            {
                var token = new ManifestResourceToken(this, i);
                ret = GetManifestResource(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion ManifestResource
    #endregion Table Information

// NestedClassTableInfo
    #region Table Information
    uint NestedClassTokenSize => GetRowCount(TableIndex.NestedClass) <= ushort.MaxValue ? 2u : 4u;
    private uint? _NestedClassRowSize;
    uint NestedClassRowSize => _NestedClassRowSize ??= (
         TypeDefTokenSize +
         TypeDefTokenSize);
    public bool IsValid(NestedClassToken token) => token.Value <= GetRowCount(TableIndex.NestedClass);
    private uint? _NestedClassTableOffset;
    /// <summary>
    /// NestedClass follows ManifestResource directly.
    /// </summary>
    uint NestedClassTableOffset => _NestedClassTableOffset ??= (ManifestResourceTableOffset + (ManifestResourceRowSize * GetRowCount(TableIndex.ManifestResource)));


    // NestedClassParser
    #region NestedClass
    void InitNestedClassRowFromOffset(uint rowOffset, NestedClassRow row)
    {
        row.NestedClass = new TypeDefToken(this, ReadUInt32ForSize(rowOffset, TypeDefTokenSize));
        row.NestedClass.Validate();
        rowOffset += TypeDefTokenSize;
        row.EnclosingClass = new TypeDefToken(this, ReadUInt32ForSize(rowOffset, TypeDefTokenSize));
        row.EnclosingClass.Validate();
        rowOffset += TypeDefTokenSize;
    }
    NestedClassRow?[]? _NestedClassRows;
    internal NestedClassRow GetNestedClass(in NestedClassToken token)
    {
        var maxCount = GetRowCount(TableIndex.NestedClass);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the NestedClass table.");
        _NestedClassRows ??= new NestedClassRow[maxCount];
        var ret = _NestedClassRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = NestedClassTableOffset + ((token.Value - 1) * NestedClassRowSize);
        ret = new NestedClassRow { RowToken = token };
        InitNestedClassRowFromOffset(rowOffset, ret);
        _NestedClassRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the nestedClass rows. This generates a NestedClassRow structure for each row in the NestedClass table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the NestedClass) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All NestedClassRows from the NestedClass table, as an IEnumerable</returns>
    public IEnumerable<NestedClassRow> GetNestedClasses(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = NestedClassTableOffset;
    
        uint count = GetRowCount(TableIndex.NestedClass);
        for (uint i = 1; i <= count; i++)
        {
            NestedClassRow? ret = null;
            try
            {
                var token = new NestedClassToken(this, i);
                ret = GetNestedClass(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion NestedClass
    #endregion Table Information

// GenericParamTableInfo
    #region Table Information
    uint GenericParamTokenSize => GetRowCount(TableIndex.GenericParam) <= ushort.MaxValue ? 2u : 4u;
    private uint? _GenericParamRowSize;
    uint GenericParamRowSize => _GenericParamRowSize ??= (
         sizeof(UInt16) +
         sizeof(UInt16) +
         TypeOrMethodDefTokenSize +
         StringTokenSize);
    public bool IsValid(GenericParamToken token) => token.Value <= GetRowCount(TableIndex.GenericParam);
    private uint? _GenericParamTableOffset;
    /// <summary>
    /// GenericParam follows NestedClass directly.
    /// </summary>
    uint GenericParamTableOffset => _GenericParamTableOffset ??= (NestedClassTableOffset + (NestedClassRowSize * GetRowCount(TableIndex.NestedClass)));


    // GenericParamParser
    #region GenericParam
    void InitGenericParamRowFromOffset(uint rowOffset, GenericParamRow row)
    {
        row.Number = _MetadataAccessor.ReadUInt16(rowOffset);
        rowOffset += sizeof(UInt16);
        row.Flags = (GenericParamAttributes)_MetadataAccessor.ReadUInt16(rowOffset);
        rowOffset += sizeof(UInt16);
        row.Owner = new TypeOrMethodDefToken(this, ReadUInt32ForSize(rowOffset, TypeOrMethodDefTokenSize));
        row.Owner.Validate();
        rowOffset += TypeOrMethodDefTokenSize;
        row.Name = new StringToken(this, ReadUInt32ForSize(rowOffset, StringTokenSize));
        row.Name.Validate();
        rowOffset += StringTokenSize;
    }
    GenericParamRow?[]? _GenericParamRows;
    internal GenericParamRow GetGenericParam(in GenericParamToken token)
    {
        var maxCount = GetRowCount(TableIndex.GenericParam);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the GenericParam table.");
        _GenericParamRows ??= new GenericParamRow[maxCount];
        var ret = _GenericParamRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = GenericParamTableOffset + ((token.Value - 1) * GenericParamRowSize);
        ret = new GenericParamRow { RowToken = token };
        InitGenericParamRowFromOffset(rowOffset, ret);
        _GenericParamRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the genericParam rows. This generates a GenericParamRow structure for each row in the GenericParam table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the GenericParam) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All GenericParamRows from the GenericParam table, as an IEnumerable</returns>
    public IEnumerable<GenericParamRow> GetGenericParams(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = GenericParamTableOffset;
    
        uint count = GetRowCount(TableIndex.GenericParam);
        for (uint i = 1; i <= count; i++)
        {
            GenericParamRow? ret = null;
            try
            {
                var token = new GenericParamToken(this, i);
                ret = GetGenericParam(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion GenericParam
    #endregion Table Information

// MethodSpecTableInfo
    #region Table Information
    uint MethodSpecTokenSize => GetRowCount(TableIndex.MethodSpec) <= ushort.MaxValue ? 2u : 4u;
    private uint? _MethodSpecRowSize;
    uint MethodSpecRowSize => _MethodSpecRowSize ??= (
         MethodDefOrRefTokenSize +
         BlobTokenSize);
    public bool IsValid(MethodSpecToken token) => token.Value <= GetRowCount(TableIndex.MethodSpec);
    private uint? _MethodSpecTableOffset;
    /// <summary>
    /// MethodSpec follows GenericParam directly.
    /// </summary>
    uint MethodSpecTableOffset => _MethodSpecTableOffset ??= (GenericParamTableOffset + (GenericParamRowSize * GetRowCount(TableIndex.GenericParam)));


    // MethodSpecParser
    #region MethodSpec
    void InitMethodSpecRowFromOffset(uint rowOffset, MethodSpecRow row)
    {
        row.Method = new MethodDefOrRefToken(this, ReadUInt32ForSize(rowOffset, MethodDefOrRefTokenSize));
        row.Method.Validate();
        rowOffset += MethodDefOrRefTokenSize;
        row.Instantiation = new BlobToken(this, ReadUInt32ForSize(rowOffset, BlobTokenSize));
        row.Instantiation.Validate();
        rowOffset += BlobTokenSize;
    }
    MethodSpecRow?[]? _MethodSpecRows;
    internal MethodSpecRow GetMethodSpec(in MethodSpecToken token)
    {
        var maxCount = GetRowCount(TableIndex.MethodSpec);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the MethodSpec table.");
        _MethodSpecRows ??= new MethodSpecRow[maxCount];
        var ret = _MethodSpecRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = MethodSpecTableOffset + ((token.Value - 1) * MethodSpecRowSize);
        ret = new MethodSpecRow { RowToken = token };
        InitMethodSpecRowFromOffset(rowOffset, ret);
        _MethodSpecRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the methodSpec rows. This generates a MethodSpecRow structure for each row in the MethodSpec table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the MethodSpec) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All MethodSpecRows from the MethodSpec table, as an IEnumerable</returns>
    public IEnumerable<MethodSpecRow> GetMethodSpecs(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = MethodSpecTableOffset;
    
        uint count = GetRowCount(TableIndex.MethodSpec);
        for (uint i = 1; i <= count; i++)
        {
            MethodSpecRow? ret = null;
            try
            {
                var token = new MethodSpecToken(this, i);
                ret = GetMethodSpec(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion MethodSpec
    #endregion Table Information

// GenericParamConstraintTableInfo
    #region Table Information
    uint GenericParamConstraintTokenSize => GetRowCount(TableIndex.GenericParamConstraint) <= ushort.MaxValue ? 2u : 4u;
    private uint? _GenericParamConstraintRowSize;
    uint GenericParamConstraintRowSize => _GenericParamConstraintRowSize ??= (
         GenericParamTokenSize +
         TypeDefOrRefTokenSize);
    public bool IsValid(GenericParamConstraintToken token) => token.Value <= GetRowCount(TableIndex.GenericParamConstraint);
    private uint? _GenericParamConstraintTableOffset;
    /// <summary>
    /// GenericParamConstraint follows MethodSpec directly.
    /// </summary>
    uint GenericParamConstraintTableOffset => _GenericParamConstraintTableOffset ??= (MethodSpecTableOffset + (MethodSpecRowSize * GetRowCount(TableIndex.MethodSpec)));


    // GenericParamConstraintParser
    #region GenericParamConstraint
    void InitGenericParamConstraintRowFromOffset(uint rowOffset, GenericParamConstraintRow row)
    {
        row.Owner = new GenericParamToken(this, ReadUInt32ForSize(rowOffset, GenericParamTokenSize));
        row.Owner.Validate();
        rowOffset += GenericParamTokenSize;
        row.Constraint = new TypeDefOrRefToken(this, ReadUInt32ForSize(rowOffset, TypeDefOrRefTokenSize));
        row.Constraint.Validate();
        rowOffset += TypeDefOrRefTokenSize;
    }
    GenericParamConstraintRow?[]? _GenericParamConstraintRows;
    internal GenericParamConstraintRow GetGenericParamConstraint(in GenericParamConstraintToken token)
    {
        var maxCount = GetRowCount(TableIndex.GenericParamConstraint);
        if (token.Value > maxCount)
            throw new InvalidOperationException($"Token {token} is outside of the GenericParamConstraint table.");
        _GenericParamConstraintRows ??= new GenericParamConstraintRow[maxCount];
        var ret = _GenericParamConstraintRows[token.Value - 1];
        if (ret != null) return ret;

        var rowOffset = GenericParamConstraintTableOffset + ((token.Value - 1) * GenericParamConstraintRowSize);
        ret = new GenericParamConstraintRow { RowToken = token };
        InitGenericParamConstraintRowFromOffset(rowOffset, ret);
        _GenericParamConstraintRows[token.Value - 1] = ret;
        return ret;
    }
    /// <summary>
    /// Parse all the genericParamConstraint rows. This generates a GenericParamConstraintRow structure for each row in the GenericParamConstraint table and returns them
    /// in a sequence.
    /// </summary>
    /// <param name="skipInvalid">
    /// If set to true, invalid tokens
    /// (those that do not correspond to rows in the GenericParamConstraint) will be skipped.
    /// By default, this is set to false,
    /// thus potentially throwing an exception if an invalid token is encountered.
    /// </param>
    /// <returns>All GenericParamConstraintRows from the GenericParamConstraint table, as an IEnumerable</returns>
    public IEnumerable<GenericParamConstraintRow> GetGenericParamConstraints(bool skipInvalid = false)
    {
        // Make sure tables are loaded
        _ = GenericParamConstraintTableOffset;
    
        uint count = GetRowCount(TableIndex.GenericParamConstraint);
        for (uint i = 1; i <= count; i++)
        {
            GenericParamConstraintRow? ret = null;
            try
            {
                var token = new GenericParamConstraintToken(this, i);
                ret = GetGenericParamConstraint(token);
            }
            catch (InvalidTokenException) when (skipInvalid)
            {}
    
            if (ret != null)
                yield return ret;
        }
    }
    #endregion GenericParamConstraint
    #endregion Table Information

    #region Coded Token Sizes
    /// <summary>
    /// Each coded-index width depends on the row counts of the tables it can point to. These widths
    /// feed the row sizes, so they must agree with the file's layout or every later table will be
    /// read at the wrong offset.
    /// </summary>
    uint TypeDefOrRefTokenSize => CodedTokenSize(2, TableIndex.TypeDef, TableIndex.TypeRef, TableIndex.TypeSpec);
    uint HasConstantTokenSize => CodedTokenSize(2, TableIndex.Field, TableIndex.Param, TableIndex.Property);
    /// <summary>
    /// This list decides the width from the largest of these tables, with 5 tag bits. Adding or
    /// removing a table here changes the width of every CustomAttribute row.
    /// </summary>
    uint HasCustomAttributeTokenSize => CodedTokenSize(5,
         TableIndex.MethodDef, TableIndex.Field, TableIndex.TypeRef, TableIndex.TypeDef, TableIndex.Param,
         TableIndex.InterfaceImpl, TableIndex.MemberRef, TableIndex.Module, TableIndex.DeclSecurity, TableIndex.Property,
         TableIndex.Event, TableIndex.StandAloneSig, TableIndex.ModuleRef, TableIndex.TypeSpec, TableIndex.Assembly,
         TableIndex.AssemblyRef, TableIndex.File, TableIndex.ExportedType, TableIndex.ManifestResource, TableIndex.GenericParam,
         TableIndex.GenericParamConstraint, TableIndex.MethodSpec);
    uint HasFieldMarshalTokenSize => CodedTokenSize(1, TableIndex.Field, TableIndex.Param);
    uint HasDeclSecurityTokenSize => CodedTokenSize(2, TableIndex.TypeDef, TableIndex.MethodDef, TableIndex.Assembly);
    uint MemberRefParentTokenSize => CodedTokenSize(3, TableIndex.TypeDef, TableIndex.TypeRef, TableIndex.ModuleRef, TableIndex.MethodDef, TableIndex.TypeSpec);
    uint HasSemanticsTokenSize => CodedTokenSize(1, TableIndex.Event, TableIndex.Property);
    uint MethodDefOrRefTokenSize => CodedTokenSize(1, TableIndex.MethodDef, TableIndex.MemberRef);
    uint MemberForwardedTokenSize => CodedTokenSize(1, TableIndex.Field, TableIndex.MethodDef);
    uint ImplementationTokenSize => CodedTokenSize(2, TableIndex.File, TableIndex.AssemblyRef, TableIndex.ExportedType);
    /// <summary>
    /// Three tag bits are used here even though only two tables are listed, so the width is
    /// computed as if eight targets were possible.
    /// </summary>
    uint CustomAttributeTypeTokenSize => CodedTokenSize(3, TableIndex.MethodDef, TableIndex.MemberRef);
    uint ResolutionScopeTokenSize => CodedTokenSize(2, TableIndex.Module, TableIndex.ModuleRef, TableIndex.AssemblyRef, TableIndex.TypeRef);
    uint TypeOrMethodDefTokenSize => CodedTokenSize(1, TableIndex.TypeDef, TableIndex.MethodDef);

    /// <summary>
    /// Returns 2 or 4, the byte width of a coded index that can point into any of the listed
    /// tables, with tagBits low bits used to pick the table.
    /// </summary>
    uint CodedTokenSize(int tagBits, params TableIndex[] tables)
    {
        // Only the largest table among the targets decides the width. Missing tables count as zero
        // rows, so a set of empty tables still gives 2 bytes.
        uint maxRows = 0;
        foreach (var table in tables)
            maxRows = Math.Max(GetRowCount(table), maxRows);
        // The coded index must hold the largest row number shifted left by the tag bits, plus the
        // largest tag value. For example, 16000 rows with 2 tag bits gives 64000 + 3 = 64003,
        // which fits in 2 bytes, while 20000 rows gives 80000 + 3, which needs 4 bytes.
        return (maxRows << tagBits) + ((1u << tagBits) - 1) <= ushort.MaxValue ? 2u : 4u;
    }
    #endregion


    #region Stream Info
    private readonly List<StreamDef> _Streams = [];
    readonly struct StreamDef(uint offset, uint size, string name)
    {
        public readonly uint Offset = offset;
        public readonly uint Size = size;
        public readonly string Name = name;
    }
    #endregion

    /// <summary>
    /// The explorer object that we're using to load the PE.
    /// </summary>
    /// <remarks>
    /// This may be null if we were created with a stream.
    /// </remarks>
    public PEExplorer Explorer { get; }

    /// <summary>
    /// A new list is built on every access. A null fixup array gives an empty collection instead of
    /// null.
    /// </summary>
    public ReadOnlyCollection<VTableFixupEntry> VTableFixupEntries => (_VTableFixups?.Select(e => new VTableFixupEntry(e)) ?? Enumerable.Empty<VTableFixupEntry>()).ToList().AsReadOnly();

    private readonly global::Seltavex.Metadata.Structs.VTableFixup[] _VTableFixups;

    /// <summary>
    /// The CLR Assembly major version
    /// </summary>
    public ushort MajorVersion { get; }

    /// <summary>
    /// The CLR Assembly minor version
    /// </summary>
    public ushort MinorVersion { get; }

    /// <summary>
    /// The CLR Version string
    /// </summary>
    public string VersionString { get; }

    /// <summary>
    /// CLR/COR Flags
    /// </summary>
    public CorFlags CorFlags => _CliHeader.Flags;

    /// <summary>
    /// The architecture that the assembly is built for
    /// </summary>
    public ManagedArchitecture Architecture { get; }

    /// <summary>
    /// Length of the String stream in bytes
    /// </summary>
    public uint StringStreamLength => _StringStream.Size;

    /// <summary>
    /// Length of the UniCode String stream in bytes
    /// </summary>
    public uint USStreamLength => _USStream.Size;

    /// <summary>
    /// Length of the Blob stream in bytes
    /// </summary>
    public uint BlobStreamLength => _BlobStream.Size;

    /// <summary>
    /// Number of guids in the Guid stream.
    /// </summary>
    /// <remarks>
    /// This is always the latter portion (sizeof(Guid)) of the GUID stream.
    /// </remarks>
    public uint GuidStreamCount => _GuidStream.Size / 16;

    // Token sizes (in Metadata Stream header)
    public uint GuidTokenSize { get; }
    public uint StringTokenSize { get; }
    public uint BlobTokenSize { get; }

    /// <summary>
    /// CLR Header major version
    /// </summary>
    public ushort CliMajorVersion => _CliHeader.MajorVersion;

    /// <summary>
    /// CLR Header minor version
    /// </summary>
    public ushort CliMinorVersion => _CliHeader.MinorVersion;

    /// <summary>
    /// The entry point of the Managed Code.
    /// This will be null if there is no entry point in the PE header.
    /// </summary>
    public MethodDefToken? EntryPoint { get; }

    /// <summary>
    /// Gets the data in the Resources section as a slice (directly from the
    /// file mapping) and gives you the RVA.
    /// </summary>
    /// <remarks>
    /// This will be empty if the data directory for resources is set to zero.
    /// </remarks>
    public PEBlob ResourcesBytes => _CliHeader.Resources;

    /// <summary>
    /// Gets the data in the StrongName Signature section as a slice (directly from the file mapping)
    /// and gives you the RVAa.
    /// </summary>
    public PEBlob StrongNameSignatureBytes => _CliHeader.StrongNameSignature;

    /// <summary>
    /// Any failure while opening the PE is reported as AssemblyNotManagedException, with the
    /// original exception kept as the inner one.
    /// </summary>
    private static PEExplorer CreateExplorerForStream(Stream stream) {
        try {
            return new PEExplorer(stream);
        } catch (Exception e) {
            throw new AssemblyNotManagedException(e);
        }
    }

    /// <summary>
    /// Same wrapping as for a stream, so both public constructors report failures the same way.
    /// </summary>
    private static PEExplorer CreateExplorerForPath(string path) {
        try {
            return new PEExplorer(path);
        } catch (Exception e) {
            throw new AssemblyNotManagedException(e);
        }
    }
    /// <summary>
    /// Construct a new skimmer over the specified PE stream.
    /// </summary>
    /// <param name="stream">The stream of PE data</param>
    /// <exception cref="AssemblyNotManagedException">The stream is not one of the supported managed assemblies.</exception>
    public MDSkimmer(Stream stream) : this(CreateExplorerForStream(stream), true) {}

    /// <summary>
    /// Construct a new skimmer over the specified PE assembly path.
    /// </summary>
    /// <param name="path">The path to the PE file.</param>
    /// <exception cref="AssemblyNotManagedException">The path is not one of the supported managed assemblies.</exception>
    public MDSkimmer(string path) : this(CreateExplorerForPath(path), true) {}

    /// <summary>
    /// Construct a new skimmer over the specified PE explorer.
    /// </summary>
    /// <param name="explorer">The explorer to use for loading the PE file.</param>
    /// <param name="ownsExplorer">if set to <c>true</c>, the explorer is owned by this skimmer and will be disposed of when this item is as well.</param>
    /// <exception cref="AssemblyNotManagedException">The PE file is not one of the supported managed assemblies.</exception>
    public MDSkimmer(PEExplorer explorer, bool ownsExplorer = false) {
        // success stays false until the very end of the constructor. Any exception along the way
        // leaves it false, and the finally block releases the accessor and, when owned, the
        // explorer.
        var success = false;
        _OwnsExplorer = ownsExplorer;
        try {
            Explorer = explorer;
            // A PE file without a CLR data directory is rejected before any CLI header read is
            // tried.
            if (!Explorer.HasClrData)
                throw new AssemblyNotManagedException();

            // Read in the CLI Header at the ClrData address.
            using (var accessor = Explorer.GetAccessorAtRVA(Explorer.ClrData.VirtualAddress, (uint)Marshal.SizeOf(typeof(CliHeader)))) {
                accessor.Read(0, out _CliHeader);
            }

            // We decide whether or not we have a MSIL or X86 assembly here.
            switch (Explorer.MachineType) {
                case MachineType.I386: // x86
                    // Prefer32Bit is tested before Required32Bit. An image with both flags set is
                    // reported as MSIL, not X86.
                    if ((CorFlags & CorFlags.Prefers32Bit) != 0) {
                        Architecture = ManagedArchitecture.MSIL;
                    } else if ((CorFlags & CorFlags.Requires32Bit) != 0) {
                        Architecture = ManagedArchitecture.X86;
                    } else {
                        Architecture = ManagedArchitecture.MSIL;
                    }
                    break;
                case MachineType.IA64:
                    Architecture = ManagedArchitecture.IA64;
                    break;
                case MachineType.AMD64:
                    Architecture = ManagedArchitecture.AMD64;
                    break;
                case MachineType.ARMNT:
                    Architecture = ManagedArchitecture.ARM;
                    break;
                case MachineType.ARM64:
                    Architecture = ManagedArchitecture.ARM64;
                    break;
                default:
                    Architecture = ManagedArchitecture.Unknown;
                    break;
            }

            // Get the entry point
            if (_CliHeader.EntryPointToken != 0) {
                // A token that is not a MethodDef token throws InvalidOperationException. The
                // exception is swallowed so that construction continues with EntryPoint null.
                try {
                    // Note: If this isn't a token, that's OK.
                    //       It just means that rather the entry point
                    //       is marked as having its entry point as a
                    //       native RVA.
                    EntryPoint = MethodDefToken.FromRawILToken(this, _CliHeader.EntryPointToken);
                }
                catch (InvalidOperationException) {
                }
            }

            // Read in the VTableFixups
            // Note: These are a bit weird since sometimes the underlying
            //       method doesn't actually have any code and the table
            //       being present means the runtime needs to create a thunk.
            if (_CliHeader.VTableFixups.Rva != 0) {
                // Integer division drops any trailing partial entry. A size smaller than one entry
                // gives 0, and nothing is read.
                var fixupCount = _CliHeader.VTableFixups.Size / Marshal.SizeOf<VTableFixup>();
                if (fixupCount > 0) {
                    using (var accessor = Explorer.GetAccessorAtRVA(_CliHeader.VTableFixups.Rva, _CliHeader.VTableFixups.Size)) {
                        var fixups = new VTableFixup[fixupCount];
                        accessor.ReadArray(0, fixups);
                        _VTableFixups = fixups;
                    }
                }
            }

            // Grab the Metadata root header.
            _MetadataAccessor = Explorer.GetAccessorAtRVA(_CliHeader.Metadata.Rva, _CliHeader.Metadata.Size);
            // Reads from offset 0 of the metadata view, so the later stream offsets are relative
            // to the metadata root rather than to the file.
            _MetadataAccessor.Read(0, out MetadataRootHeader rootHeader);
            MajorVersion = rootHeader.MajorVersion;
            MinorVersion = rootHeader.MinorVersion;
            var versionLength = rootHeader.VersionLength;
            var versionStringBuffer = new byte[versionLength];
            _MetadataAccessor.ReadArray(16, versionStringBuffer);
            var actualVersionLength = versionStringBuffer.Length;
            while (actualVersionLength > 0 && versionStringBuffer[actualVersionLength - 1] == 0) actualVersionLength--;
            VersionString = Encoding.UTF8.GetString(versionStringBuffer, 0, actualVersionLength);

            // Streams
            // Use offsets instead of pointers(!)
            uint offset = 16 + versionLength.Pad4ByteAlign();

            // t.Flags
            offset += sizeof(UInt16);

            // t.StreamCount
            var streamCount = _MetadataAccessor.ReadUInt16(offset);
            offset += sizeof(UInt16);
            for (var i = 0; i < streamCount; i++) {
                // p.Offset
                var streamOffset = _MetadataAccessor.ReadUInt32(offset);
                offset += sizeof(UInt32);
                // p.Size
                var streamSize = _MetadataAccessor.ReadUInt32(offset);
                offset += sizeof(UInt32);
                // p.Name
                var stringSb = new StringBuilder();
                // Stream names are zero-terminated ASCII. The read stops at the terminator or
                // after 32 characters, whichever comes first.
                while (true) {
                    byte b = _MetadataAccessor.ReadByte(offset);
                    offset++;
                    if (b == 0) break;

                    stringSb.Append((char)b);

                    if (stringSb.Length >= 32) break;
                }

                var streamDef = new StreamDef(streamOffset, streamSize, stringSb.ToString());
                _Streams.Add(streamDef);

                // If a name appears twice, the later header replaces the earlier one for lookups,
                // though both stay in _Streams.
                if (streamDef.Name == "#Strings") {
                    _StringStream = streamDef;
                } else if (streamDef.Name == "#US") {
                    _USStream = streamDef;
                } else if (streamDef.Name == "#Blob") {
                    _BlobStream = streamDef;
                } else if (streamDef.Name == "#GUID") {
                    _GuidStream = streamDef;
                } else if (streamDef.Name == "#~") {
                    _MetadataStream = streamDef;
                }

                // Indexes must be aligned
                offset = offset.Pad4ByteAlign();
            }

            // StreamDef is a struct, so a stream that was never found keeps a null Name. That is
            // how presence is tested here and in the heap readers.
            _HasMetadata = _MetadataStream.Name != null;

            // Without a #~ stream, the token widths, row counts and table offset keep their
            // defaults. GetRowCount then returns 0 for every table, so every enumeration is empty.
            if (_HasMetadata) {
                _MetadataAccessor.Read(_MetadataStream.Offset, out _MDStreamHeader);
                // Build up token sizes
                StringTokenSize = (_MDStreamHeader.HeapSizes & 1) == 1 ? 4u : 2u;
                GuidTokenSize = (_MDStreamHeader.HeapSizes & 2) == 2 ? 4u : 2u;
                BlobTokenSize = (_MDStreamHeader.HeapSizes & 4) == 4 ? 4u : 2u;

                // Row counts
                var offsetMDTables = _MetadataStream.Offset + 24;
                // MDSkimmer doesn't care about tables past 64.
                for (var t = 0; t < 64; t++) {
                    var tbl = (TableIndex)(byte)t;
                    if (HasTable(tbl)) {
                        _MDTableRowCounts[t] = _MetadataAccessor.ReadUInt32(offsetMDTables);
                        offsetMDTables += sizeof(UInt32);
                    }
                }
                // Table rows start right after the last row count. ModuleTableOffset relies on
                // this value.
                _MDTablesOffset = offsetMDTables;
            }
            success = true;
        }
        finally {
            // Dispose tolerates the half-built state: _MetadataAccessor may still be null, and it
            // uses the null-conditional operator.
            if (!success) {
                Dispose();
            }
        }
    }

    /// <summary>
    /// Indexed by table number; entries for tables that are not present stay 0.
    /// </summary>
    private readonly uint[] _MDTableRowCounts = new uint[64];
    
    /// <summary>
    /// Each string is decoded once per skimmer and then served from this cache, keyed by heap
    /// offset.
    /// </summary>
    private Dictionary<uint, string> _Strings = new Dictionary<uint, string>();
    internal string GetString(in StringToken token) {
        return _Strings.GetOrAdd(token.Value, key => GetStringFromStringStream(key));
    }
    /// <summary>
    /// User strings are cached separately from #Strings, because the two heaps use overlapping
    /// offsets for different data.
    /// </summary>
    private Dictionary<uint, string> _UserStrings = new Dictionary<uint, string>();
    internal string GetUserString(in UserStringToken token) {
        return _UserStrings.GetOrAdd(token.Value, key => GetStringFromUStream(key));
    }
    internal byte[] GetBlob(in BlobToken token) {
        return GetBlob(token.Value);
    }
    /// <summary>
    /// GUID indexes are 1-based, and 0 stands for no GUID, so 0 returns Guid.Empty without needing
    /// a #GUID heap.
    /// </summary>
    internal Guid GetGuid(in GuidToken token) {
        if (token.Value == 0) return Guid.Empty;
        if (_GuidStream.Name == null) throw new InvalidOperationException("No Guids available (no Guid heap was present)");

        // Each entry is 16 bytes, so index 3 starts at heap offset 32.
        var dataStreamOffset = _GuidStream.Offset + ((token.Value - 1) * 16);
        var guidBytes = new byte[16];
        _MetadataAccessor.ReadArray(dataStreamOffset, guidBytes);
        return new Guid(guidBytes);
    }

    /// <summary>
    /// #Strings entries are zero-terminated UTF-8 with no length prefix. The loop reads one byte at
    /// a time until it finds the terminator or reaches the end of the heap.
    /// </summary>
    private string GetStringFromStringStream(uint streamOffset) {
        if (_StringStream.Name == null) throw new InvalidOperationException("No strings available (no strings heap was present)");

        var dataStreamOffset = _StringStream.Offset + streamOffset;
        byte[] buffer = new byte[256];
        int strLength = 0;
        while (true) {
            // This check runs before every byte, so an entry with no terminator fails at the heap
            // boundary instead of reading into whatever follows.
            if (dataStreamOffset - _StringStream.Offset >= _StringStream.Size)
                throw new InvalidOperationException($"String at stream offset {streamOffset} goes beyond the #Strings heap.");

            var b = _MetadataAccessor.ReadByte(dataStreamOffset++);
            if (b == 0) break;

            // The buffer starts at 256 bytes and doubles whenever it fills, so long names cost
            // only a few copies. For example, a 600-byte name grows the buffer 256 to 512 to 1024.
            if (strLength == buffer.Length) {
                var oldBuffer = buffer;
                buffer = new byte[oldBuffer.Length * 2];
                oldBuffer.CopyTo(buffer, 0);
            }
            buffer[strLength++] = b;
        }
        return Encoding.UTF8.GetString(buffer, 0, strLength);
    }

    /// <summary>
    /// Entries in the #US heap are a compressed byte length followed by UTF-16 characters and one
    /// trailing flag byte, so a valid length is always odd.
    /// </summary>
    private string GetStringFromUStream(uint streamOffset) {
        if (_USStream.Name == null) throw new InvalidOperationException("No user strings available (no user strings heap was present)");

        var dataStreamOffset = _USStream.Offset + streamOffset;
        var encodedLength = GetEncodedLength(ref dataStreamOffset);
        // The bounds check runs after the prefix is read, so it covers the character bytes that
        // follow the prefix. The long cast keeps the sum from wrapping in uint arithmetic.
        if ((long)dataStreamOffset - _USStream.Offset + encodedLength > _USStream.Size)
            throw new InvalidOperationException($"User string at stream offset {streamOffset} goes beyond the #US heap.");
        // Dropping the low bit removes the trailing flag byte. For example, a length of 11 leaves
        // 10 bytes, which is 5 characters.
        var byteCount = encodedLength & ~1;
        // An even length means no trailing flag byte is present, so the entry does not have the
        // expected shape.
        if ((encodedLength & ~1) == encodedLength) throw new InvalidOperationException("Found even numbered string length count.");
        var actualCharCount = byteCount / 2;
        // A length of 1 holds only the flag byte and gives the empty string without reading.
        if (actualCharCount == 0) return "";
        var chars = new char[actualCharCount];
        _MetadataAccessor.ReadArray(dataStreamOffset, chars);
        return new string(chars);
    }

    /// <summary>
    /// A blob is a compressed length followed by that many bytes. The result is a fresh array read
    /// from the mapping.
    /// </summary>
    private byte[] GetBlob(uint streamOffset) {
        if (_BlobStream.Name == null) {
            // Offset 0 with no blob heap is treated as the empty blob, so rows whose blob column
            // is 0 still read in an assembly without a #Blob stream.
            if (streamOffset == 0) return new byte[0];
            throw new InvalidOperationException("No blobs available (no blob heap was present)");
        }
        var dataStreamOffset = _BlobStream.Offset + streamOffset;
        int length = GetEncodedLength(ref dataStreamOffset);
        // The long cast keeps offset plus length from overflowing uint before it is compared with
        // the heap size.
        if ((long)dataStreamOffset - _BlobStream.Offset + length > _BlobStream.Size)
            throw new InvalidOperationException($"Blob at stream offset {streamOffset} goes beyond the #Blob heap.");
        var buffer = new byte[length];
        _MetadataAccessor.ReadArray(dataStreamOffset, buffer);
        return buffer;
    }

    /// <summary>
    /// Reads a compressed length prefix and moves offset past it. One byte starting with 0 gives 0
    /// to 127; for example, 0x05 gives 5. Two bytes starting with 10 give a 14-bit value; for
    /// example, 0x81 0x02 gives 0x102 = 258. Four bytes starting with 110 give a 29-bit value.
    /// </summary>
    private int GetEncodedLength(ref uint offset) {
        byte b = _MetadataAccessor.ReadByte(offset++);
        int length;
        if ((b & 0xE0) == 0xC0) // 110...
        {
            byte b2 = _MetadataAccessor.ReadByte(offset++);
            byte b3 = _MetadataAccessor.ReadByte(offset++);
            byte b4 = _MetadataAccessor.ReadByte(offset++);
            // The top three bits are the 110 marker, so only the low five bits of the first byte
            // carry length.
            length = ((b & 0x1F) << 24) + (b2 << 16) + (b3 << 8) + b4;
        } else if ((b & 0xC0) == 0x80) // 10...
          {
            byte b2 = _MetadataAccessor.ReadByte(offset++);
            // The 10 marker leaves six length bits in the first byte, which become the high byte
            // of the result.
            length = ((b & 0x3F) << 8) + b2;
        } else if ((b & 0x80) == 0x00) // 0..
          {
            length = (b & 0x7F);
        } else {
            // A first byte of the form 111xxxxx fits none of the three forms, so the length cannot
            // be read.
            throw new InvalidOperationException("Invalid blob length encoding.");
        }

        return length;
    }

    public ILInfo GetILForMethodDef(MethodDefRow methodDef) => new ILInfo(this, methodDef);


    #region CliHeader helpers
    /// <summary>
    /// Valid is a 64-bit mask with one bit per table index. This is why only indexes below 64 are
    /// handled.
    /// </summary>
    private bool HasTable(TableIndex index) {
        return _HasMetadata && ((_MDStreamHeader.Valid & (1L << (byte)index)) != 0);
    }
    #endregion

    private readonly UnmanagedMemoryAccessor _MetadataAccessor;
    private readonly CliHeader _CliHeader;
    private readonly bool _HasMetadata;
    private readonly MetadataStreamHeader _MDStreamHeader;

    /// <summary>
    /// Start of Module rows. Every other table's offset is derived from this value in sequence.
    /// </summary>
    private readonly uint _MDTablesOffset;

    private readonly StreamDef _StringStream;
    private readonly StreamDef _USStream;
    private readonly StreamDef _BlobStream;
    private readonly StreamDef _GuidStream;
    private readonly StreamDef _MetadataStream;

    /// <summary>
    /// If <c>true</c>, the MDSkimmer class will validate all tokens
    /// when they're indexed and will throw an exception if an invalid
    /// token is found.
    /// </summary>
    /// <remarks>
    /// Defaults to <c>true</c>.
    /// Set to <c>false</c> to disable token validation.
    /// <para>Validation is simply verifying that the token does not
    /// index outside of the provided bounds.</para>
    /// </remarks>
    public bool ValidateTokens { get; set; } = true;

    private readonly bool _OwnsExplorer;

    /// <summary>
    /// Index columns are 2 or 4 bytes wide depending on the computed sizes. Any other width means a
    /// size was computed wrongly, so it throws instead of misreading.
    /// </summary>
    uint ReadUInt32ForSize(uint offset, uint size) {
        if (size == 4) return _MetadataAccessor.ReadUInt32(offset);
        else if (size == 2) return _MetadataAccessor.ReadUInt16(offset);
        throw new NotSupportedException($"The size {size} is not supported for token reading");
    }

    /// <summary>
    /// Any table is reported as empty when there is no #~ stream, so the lazy offset chain works
    /// out to zero-length tables.
    /// </summary>
    public uint GetRowCount(TableIndex table) => _HasMetadata ? _MDTableRowCounts[(byte)table] : 0;

    /// <summary>
    /// The metadata view is always released. The explorer is disposed only when this skimmer
    /// created it or was given ownership of it.
    /// </summary>
    public void Dispose() {
        _MetadataAccessor?.Dispose();
        if (_OwnsExplorer) Explorer?.Dispose();
    }
}
