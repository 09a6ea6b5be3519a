/*
 * Plain data holders for decoded metadata signatures and custom attribute values. The parser
 * builds a CAArg for each value read from a blob. AsFixed or AsNamed then turns it into a
 * FixedCAArg that carries the constructor parameter type, or a NamedCAArg that carries the member
 * name. MethodSigBuilder gathers the parts of a method signature while they are parsed, then
 * produces a MethodSig from them.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Seltavex.Metadata
{
    public class CustomAttributeData
    {
        public List<FixedCAArg> FixedArgs { get; set; }
        public List<NamedCAArg> NamedArgs { get; set; }
    }

    public class CAArg
    {
        public bool IsSZArray { get; set; }
        public ElementType Type { get; set; } // enum types should show up as underlying types
        public object Value { get; set; }

        /// <summary>
        /// Copies the flags, type and value into a new NamedCAArg. Value is assigned, not cloned,
        /// so a decoded array list is shared between both objects.
        /// </summary>
        public NamedCAArg AsNamed(bool isProperty, string name)
            => new NamedCAArg()
            {
                IsProperty = isProperty,
                IsSZArray = this.IsSZArray,
                Name = name,
                Type = this.Type,
                Value = this.Value
            };

        /// <summary>
        /// Copies the same fields as AsNamed and adds the declared constructor parameter type. That
        /// type keeps the enum or System.Type identity that Type has already reduced to an element
        /// type.
        /// </summary>
        public FixedCAArg AsFixed(SigType type)
            => new FixedCAArg()
            {
                IsSZArray = this.IsSZArray,
                ParamType = type,
                Type = this.Type,
                Value = this.Value
            };
    }

    public class FixedCAArg : CAArg
    {
        public SigType ParamType { get; set; }
    }

    public class NamedCAArg : CAArg
    {
        public bool IsProperty { get; set; }
        public string Name { get; set; }
    }

    public class PropertySig
    {
        public SignatureFlags Flags { get; set; }
        public SigType Type { get; set; }
        /// <summary>
        /// The parser leaves this null when the property takes no parameters, rather than setting
        /// an empty list.
        /// </summary>
        public List<SigType> ParameterTypes { get; set; }
    }

    public class MethodSigBuilder
    {
        /// <summary>
        /// Defaults to an empty sequence, so ToMethodSig receives a non-null parameter list even
        /// when none are set.
        /// </summary>
        public IEnumerable<SigType> ParameterTypes { get; set; } = Enumerable.Empty<SigType>();
        public SignatureKind Kind { get; set; }
        public SignatureFlags Flags { get; set; }
        public bool IsVarArg { get; set; }
        /// <summary>
        /// Null for non-generic signatures. The parser sets it only when the GENERIC flag is
        /// present and rejects a count of zero.
        /// </summary>
        public uint? GenericParamCount { get; set; }
        public SigType ReturnType { get; set; }

        public MethodSig ToMethodSig()
            => new MethodSig(Kind, Flags, IsVarArg, GenericParamCount, ReturnType, ParameterTypes);
    }
}
