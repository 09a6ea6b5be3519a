using System;
using System.Collections.Generic;
using System.Linq;

namespace Seltavex.Metadata
{
    /// <summary>
    /// The kind of an exception handling clause.
    /// </summary>
    public enum EHKind : uint
    {
        /// <summary>
        /// A catch or unfiltered catch.
        /// </summary>
        Catch = 0x0000,
        /// <summary>
        /// A filter.
        /// </summary>
        Filter = 0x0001,
        /// <summary>
        /// A finally.
        /// </summary>
        Finally = 0x0002,
        /// <summary>
        /// A fault.
        /// </summary>
        Fault = 0x0004
    }

    /// <summary>
    /// Signature element types.
    /// </summary>
    /// <remarks>
    /// Defined in https://github.com/dotnet/coreclr/blob/master/src/inc/corhdr.h#L1456
    /// </remarks>
    public enum ElementType : int
    {
        /// <summary>
        /// Marks the end of a list of signature elements.
        /// </summary>
        End         = 0x00,
        Void        = 0x01,
        Boolean     = 0x02,
        Char        = 0x03,
        I1          = 0x04,
        U1          = 0x05,
        I2          = 0x06,
        U2          = 0x07,
        I4          = 0x08,
        U4          = 0x09,
        I8          = 0x0a,
        U8          = 0x0b,
        R4          = 0x0c,
        R8          = 0x0d,
        String      = 0x0e,
        Ptr         = 0x0f,
        ByRef       = 0x10,
        ValueType   = 0x11,
        Class       = 0x12,
        /// <summary>
        /// A class generic parameter; a compressed index follows.
        /// </summary>
        Var         = 0x13,
        /// <summary>
        /// A general array; the element type, rank, sizes and lower bounds follow.
        /// </summary>
        Array       = 0x14,
        /// <summary>
        /// A generic instantiation; the generic type, the argument count and the arguments follow.
        /// </summary>
        GenericInst = 0x15,
        TypedByRef  = 0x16,
        /// <summary>
        /// A native-sized signed integer.
        /// </summary>
        I           = 0x18,
        U           = 0x19,
        /// <summary>
        /// A function pointer; a full method signature follows.
        /// </summary>
        FnPtr       = 0x1b,
        Object      = 0x1c,
        /// <summary>
        /// A single-dimensional array with a zero lower bound.
        /// </summary>
        SzArray     = 0x1d,
        /// <summary>
        /// A method generic parameter; a compressed index follows.
        /// </summary>
        MVar        = 0x1e,

        /// <summary>
        /// A required modifier; a TypeDefOrRef token follows.
        /// </summary>
        Cmod_Reqd = 0x1f,
        Cmod_Opt  = 0x20,
        Internal  = 0x21,

        /// <summary>
        /// Separates the fixed parameters from the variable arguments in a vararg call site.
        /// </summary>
        Sentinel  = 0x41,

        /// <summary>
        /// Marks a local variable as pinned; it is used only in local signatures.
        /// </summary>
        Pinned  = 0x45,

        /// <summary>
        /// From here on, values are used only when encoding custom attribute blobs.
        /// </summary>
        SysType = 0x50,

        CustAttBoxed = 0x51,
        CustAttField = 0x53,
        CustAttProp = 0x54,
        CustAttEnum = 0x55
    }

    /// <summary>
    /// The kind of events that can exist on types.
    /// </summary>
    [Flags]
    public enum EventAttributes : ushort
    {
        /// <summary>
        /// No special flags.
        /// </summary>
        None = 0,

        /// <summary>
        /// Event is special. Name describes how.
        /// </summary>
        SpecialName  = 0x0200,
        /// <summary>
        /// CLI provides 'special' behavior, depending upon the name of the event.
        /// </summary>
        RTSpecialName = 0x0400
    }

    /// <summary>
    /// The flags on a field.
    /// </summary>
    [Flags]
    public enum FieldFlags : ushort
    {
        /// <summary>
        /// No special flags.
        /// </summary>
        None = 0,
        /// <summary>
        /// Field is static.
        /// </summary>
        Static = 0x0010,

        /// <summary>
        /// Field can only be initialized, not written to after init.
        /// </summary>
        InitOnly = 0x0020,

        /// <summary>
        /// Value is compile time constant.
        /// </summary>
        Literal = 0x0040,

        /// <summary>
        /// Field does not have to be serialized when type is remoted.
        /// </summary>
        NotSerialized = 0x0080,

        /// <summary>
        /// Field is special. Name describes how.
        /// </summary>
        SpecialName = 0x0200,

        /// <summary>
        /// CLI provides 'special' behavior, depending upon the name of the field.
        /// </summary>
        RTSpecialName = 0x0400,

        /// <summary>
        /// Field has marshalling information.
        /// </summary>
        HasFieldMarshal = 0x1000,

        /// <summary>
        /// Field has a P/Invoke mapping.
        /// </summary>
        PInvokeImpl = 0x2000,

        /// <summary>
        /// Field has a default value.
        /// </summary>
        HasDefault = 0x8000,

        /// <summary>
        /// Field has an RVA.
        /// </summary>
        HasFieldRVA = 0x0100
    }

    /// <summary>
    /// Describes whether a file of an assembly contains metadata.
    /// </summary>
    public enum FileAttributes : uint
    {
        /// <summary>
        /// The file contains metadata.
        /// </summary>
        ContainsMetadata = 0x0000,
        /// <summary>
        /// The file contains no metadata.
        /// </summary>
        ContainsNoMetadata = 0x0001
    }

    /// <summary>
    /// The place where a search match was found.
    /// </summary>
    public enum FindMatchKind : int
    {
        /// <summary>
        /// Table, RowId and Column are set for this kind.
        /// </summary>
        MetadataTable = 0,
        /// <summary>
        /// The method token and Instruction are set for this kind.
        /// </summary>
        IL = 1,
        EntryPoint = 2,
        MethodRefSig = 3,
        MethodDefSig = 4,
        FieldRefSig = 5,
        FieldDefSig = 6,
        PropertySig = 7,
        LocalVarSig = 8,
        CalliSig = 9,
        /// <summary>
        /// The member name is kept as it stands because callers refer to it.
        /// </summary>
        StandalongFieldSig = 10,
        TypeSpec = 11,
        MethodSpec = 12
    }

    /// <summary>
    /// Special constraints on a generic parameter.
    /// </summary>
    [Flags]
    public enum GenericParamSpecialConstraints : ushort
    {
        /// <summary>
        /// No special constraints.
        /// </summary>
        None = 0x0000,
        /// <summary>
        /// The generic parameter has the class constraint.
        /// </summary>
        ReferenceType = 0x0004,
        /// <summary>
        /// The generic parameter has the struct constraint.
        /// </summary>
        NotNullableValueType = 0x0008,
        /// <summary>
        /// The generic parameter has the new() constraint.
        /// </summary>
        DefaultConstructor = 0x0010
    }

    /// <summary>
    /// The variance of a generic parameter.
    /// </summary>
    public enum GenericParamVariance : ushort
    {
        /// <summary>
        /// The generic parameter is invariant.
        /// </summary>
        None = 0x0000,
        /// <summary>
        /// The generic parameter is covariant.
        /// </summary>
        Covariant = 0x0001,
        /// <summary>
        /// The generic parameter is contravariant.
        /// </summary>
        Contravariant = 0x0002
    }

    /// <summary>
    /// Describes an extra data section that follows a method body.
    /// </summary>
    public interface IExtraILSectionInfo
    {
        /// <summary>
        /// A fat section stores its size in 24 bits and a small section in 8 bits.
        /// </summary>
        bool IsFatSection { get; }
        bool IsEHTable { get; }
        /// <summary>
        /// Indicates whether another section follows this one.
        /// </summary>
        bool HasMoreSections { get; }
        uint SizeBytes { get; }
        IExtraILSectionInfo GetNextSection();
        /// <summary>
        /// Yields clauses only when IsEHTable is set.
        /// </summary>
        IEnumerable<EHClause> GetEHClauses();
    }

    /// <summary>
    /// The machine type an image targets.
    /// </summary>
    public enum MachineType : int
    {
        Unknown = 0x0000,
        /// <summary>
        /// Unlike the other members, this value does not name a processor.
        /// </summary>
        TargetHost = 0x0001,
        I386 = 0x014c,
        R3000 = 0x0162,
        R4000 = 0x0166,
        R10000 = 0x0168,
        WCEMIPSV2 = 0x0169,
        Alpha = 0x0184,
        SH3 = 0x01a2,
        SH3DSP = 0x01a3,
        SH3E = 0x01a4,
        SH4 = 0x01a6,
        SH5 = 0x01a8,
        ARM = 0x01c0,
        Thumb = 0x01c2,
        ARMNT = 0x01c4,
        AM33 = 0x01d3,
        PowerPC = 0x01f0,
        PowerPCFP = 0x01f1,
        IA64 = 0x0200,
        MIPS16 = 0x0266,
        /// <summary>
        /// ALPHA64 and AXP64 share 0x0284, so converting that value to a name may give either one.
        /// </summary>
        ALPHA64 = 0x0284,
        MIPSFPU = 0x0366,
        MIPSFPU16 = 0x0466,
        AXP64 = 0x0284,
        TRICORE = 0x0520,
        CEF = 0x0cef,
        EBC = 0x0ebc,
        AMD64 = 0x8664,
        M32R = 0x9041,
        ARM64 = 0xaa64,
        CEE = 0xc0ee,
        /// <summary>
        /// The obsolete members reuse existing values, so Enum.ToString on those values may give
        /// the old name.
        /// </summary>
        [Obsolete("Use IA64")]
        Itanium = 0x0200,
        [Obsolete("Use Unknown")]
        Native = 0x0000,
        [Obsolete("Use AMD64")]
        x64 = 0x8664
    }

    /// <summary>
    /// The architecture a managed image targets.
    /// </summary>
    public enum ManagedArchitecture : int
    {
        /// <summary>
        /// Values are sequential identifiers, not machine codes and not flags.
        /// </summary>
        Unknown = 0,
        MSIL = 1,
        X86 = 2,
        AMD64 = 3,
        IA64 = 4,
        ARM = 5,
        ARM64 = 6
    }

    /// <summary>
    /// Attributes on a manifest resource.
    /// </summary>
    public enum ManifestResourceVisibility : uint
    {
        /// <summary>
        /// The resource is visible outside of the assembly.
        /// </summary>
        Public = 0x0001,
        /// <summary>
        /// The resource is only visible to this assembly.
        /// </summary>
        Private = 0x0002
    }

    /// <summary>
    /// Describes the method access in the metadata and IL.
    /// </summary>
    public enum MemberAccess : ushort
    {
        /// <summary>
        /// These values fill a three-bit field and are not flags. Mask the raw flags with 0x0007
        /// before comparing.
        /// </summary>
        CompilerControlled = 0x0000,
        Private = 0x0001,
        FamANDAssem = 0x0002,
        Assembly = 0x0003,
        Family = 0x0004,
        FamORAssem = 0x0005,
        /// <summary>
        /// Public is the highest value the three-bit field uses.
        /// </summary>
        Public =0x0006
    }

    /// <summary>
    /// Defines the codegen kind for a method body.
    /// </summary>
    public enum MethodImplCodeType : ushort
    {
        /// <summary>
        /// Method impl is CIL.
        /// </summary>
        IL = 0x0000,
        /// <summary>
        /// Method impl is native.
        /// </summary>
        Native = 0x0001,
        /// <summary>
        /// Method impl is OPTIL.
        /// </summary>
        OPTIL = 0x0002,
        /// <summary>
        /// Method impl is provided by the runtime.
        /// </summary>
        Runtime = 0x0003
    }

    /// <summary>
    /// Method flags extracted from https://www.ecma-international.org/publications/files/ECMA-ST/ECMA-335.pdf.
    /// </summary>
    [Flags]
    public enum MethodFlags : ushort
    {
        /// <summary>
        /// Method is static.
        /// </summary>
        Static = 0x0010,

        /// <summary>
        /// Method cannot be overridden.
        /// </summary>
        Final = 0x0020,

        /// <summary>
        /// Method is virtual.
        /// </summary>
        Virtual = 0x0040,

        /// <summary>
        /// Method hides by name+sig, else just by name.
        /// </summary>
        HideBySig = 0x0080,

        /// <summary>
        /// Method can only be overridden if also accessible.
        /// </summary>
        Strict = 0x0200,

        /// <summary>
        /// Method does not provide an implementation.
        /// </summary>
        Abstract = 0x0400,

        /// <summary>
        /// Method is special.  Name describes how.
        /// </summary>
		SpecialName = 0x0800,

        /// <summary>
        /// Implementation is forwarded through pinvoke.
        /// </summary>
        PInvokeImpl = 0x2000,

        /// <summary>
        /// Reserved for use in managed library exports on Windows targets.
        /// </summary>
        UnmanagedExport = 0x0008,

        /// <summary>
        /// CLI provides 'special' behavior, depending upon the name of the method.
        /// </summary>
        RTSpecialName = 0x1000,

        /// <summary>
        /// Method has security associated with it.
        /// </summary>
        HasSecurity = 0x4000,

        /// <summary>
        /// Method calls another method containing security code.
        /// </summary>
        RequireSecObject = 0x8000,
    }

    /// <summary>
    /// Specifies whether a method implementation is managed.
    /// </summary>
    public enum MethodImplManaged : ushort
    {
        /// <summary>
        /// Method impl is unmanaged.
        /// </summary>
        Unmanaged = 0x0004,
        /// <summary>
        /// Method impl is managed.
        /// </summary>
        Managed = 0x0000
    }

    /// <summary>
    /// Method implementation flags, from https://www.ecma-international.org/publications/files/ECMA-ST/ECMA-335.pdf.
    /// </summary>
    [Flags]
    public enum MethodImplFlags : ushort
    {
        /// <summary>
        /// Indicates the method is defined; used primarily in merge scenarios.
        /// </summary>
        ForwardRef = 0x0010,
        /// <summary>
        /// Indicates that the return value needs to be preserved, not marshalled.
        /// </summary>
        PreserveSig = 0x0080,
        /// <summary>
        /// Method is an internal call.
        /// </summary>
        InternalCall = 0x1000,
        /// <summary>
        /// Method impl is single threaded through the body.
        /// </summary>
        Synchronized = 0x0020,
        /// <summary>
        /// Method may not be inlined.
        /// </summary>
        NoInlining = 0x0008,
        /// <summary>
        /// Method should not be optimized or inlined.
        /// </summary>
        NoOptimization = 0x0040
    }
}
