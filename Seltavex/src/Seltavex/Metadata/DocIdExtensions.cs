/*
 * Builds documentation comment ids, the "T:", "M:" and "F:" strings, for metadata rows such as
 * type refs and defs, member refs, method defs and fields. The public GetDocId overloads write a
 * kind letter and the declaring type's full name, then a member name from GetMemberNameForDocId.
 * For methods, that name carries escaped characters, a generic arity and a parenthesized parameter
 * list. Each parameter is rendered by GetParameterNameForDocId, which recurses through signature
 * type kinds down to System primitive names and writes generic instantiations in brace form. When
 * a member's parent is a type spec, GetRootTypeNameForDocId reduces it to a single declaring type
 * name. The Slow variants look up the declaring type through the skimmer's defining-type maps
 * instead of taking it as an argument.
 */
using System;
using System.Text;

namespace Seltavex.Metadata
{
    internal static class DocIdExtensions
    {
        /// <summary>
        /// Resolves a token to the full name of its def or ref row. A type spec is decoded and
        /// reduced further, and a token of none of the three kinds throws.
        /// </summary>
        private static string GetRootTypeNameForDocId(this TypeDefOrRefToken type)
        {
            if (type.IsTypeDefToken)
                return type.ToTypeDefRow().GetFullName();
            if (type.IsTypeRefToken)
                return type.ToTypeRefRow().GetFullName();
            if (type.IsTypeSpecToken)
                return GetRootTypeNameForDocId(type.ToTypeSpecRow());
            throw new System.InvalidOperationException("Malformed TypeDefOrRefToken");
        }

        private static string GetRootTypeNameForDocId(this TypeSpecRow typeSpecRow)
        {
            var generatedType = typeSpecRow.Signature.DecodeSigType();
            return GetRootTypeNameForDocId(generatedType);
        }

        /// <summary>
        /// Reduces a signature type to the name of the type whose members are referenced. Byref,
        /// custom modifier, pinned and pointer wrappers are stripped, and a generic instantiation
        /// yields only its generic type with the arguments dropped, so a spec for List&lt;int&gt;
        /// gives the same name as List&lt;string&gt;.
        /// </summary>
        private static string GetRootTypeNameForDocId(this SigType type)
        {
            switch (type.Kind)
            {
                case SigTypeKind.Array:
                case SigTypeKind.SZArray:
                    // Every array, whatever its rank or element type, maps to System.Array, so
                    // members referenced on an array spec are written with System.Array as their
                    // parent.
                    return "System.Array";
                case SigTypeKind.ByRef:
                    return GetRootTypeNameForDocId(type.GetByRefElement());
                case SigTypeKind.Class:
                case SigTypeKind.ValueType:
                    return GetRootTypeNameForDocId(type.GetToken());
                case SigTypeKind.CustomMod:
                    return GetRootTypeNameForDocId(type.GetCustomModTarget());
                case SigTypeKind.FunctionPointer:
                    throw new System.NotSupportedException("Function pointer types can't have doc ids.");
                case SigTypeKind.GenericInst:
                    return GetRootTypeNameForDocId(type.GetGenericInstInfo().Type);
                case SigTypeKind.GenericMethodVar:
                case SigTypeKind.GenericVar:
                    // Maybe pay a perf cost here to not blow up?
                    // Where would we look them up anyways?
                    throw new System.InvalidOperationException("We shouldn't have gotten here for generic vars");
                case SigTypeKind.Pinned:
                    return GetRootTypeNameForDocId(type.GetPinnedType());
                case SigTypeKind.Pointer:
                    return GetRootTypeNameForDocId(type.GetPointerElement());
                case SigTypeKind.Primitive:
                    // Primitives take their System type name, e.g. I4 gives "System.Int32".
                    return GetParameterNameForDocId(type.GetPrimitiveElement());
                default:
                    throw new System.InvalidOperationException("Unknown sig type.");
            }
        }



        /// <summary>
        /// Builds the member part of the id from a member reference. In the name, '.' becomes '#'
        /// and ',' becomes '@', so ".ctor" gives "#ctor". Only a method signature adds an arity,
        /// parameters and a conversion return type; a field reference returns just the escaped
        /// name.
        /// </summary>
        private static string GetMemberNameForDocId(this MemberRefRow memberRef)
        {
            var memberName = memberRef.Name.ToString();
            var memberChars = memberName.ToCharArray();
            for (int i = 0; i < memberChars.Length; i++)
            {
                if (memberChars[i] == '.')
                    memberChars[i] = '#';
                if (memberChars[i] == ',')
                    memberChars[i] = '@';
            }

            var sb = new StringBuilder(new string(memberChars));

            // Decode sig only needed for method members
            var sig = memberRef.Signature;
            SigType memberTypeForField;
            MethodSig methodSig;
            // A null methodSig is treated as a field reference, both here and by GetDocId when it
            // picks "F" or "M".
            SignatureParser.DecodeMemberRefSig(sig, out memberTypeForField, out methodSig);
            if (methodSig != null)
            {
                if (methodSig.GenericParamCount > 0)
                {
                    // A generic method's arity is written after two backticks, e.g. "``2" for two
                    // type parameters.
                    sb.Append($"``{methodSig.GenericParamCount}");
                }

                // A method with no parameters gets no parentheses at all, e.g. "Run" rather than
                // "Run()".
                if (methodSig.ParameterTypes.Count > 0)
                {
                    sb.Append("(");
                    bool first = true;
                    foreach (var param in methodSig.ParameterTypes)
                    {
                        if (first)
                            first = false;
                        else
                            sb.Append(",");

                        sb.Append(GetParameterNameForDocId(param));
                    }
                    sb.Append(")");
                }

                // Conversion operators can differ only in return type, so "~" and the return type
                // are appended, e.g. "op_Implicit(System.Int32)~N.T".
                if (memberName.Equals("op_Explicit", StringComparison.Ordinal)
                    || memberName.Equals("op_Implicit", StringComparison.Ordinal))
                {
                    sb.Append("~");
                    sb.Append(GetParameterNameForDocId(methodSig.ReturnType));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Uses the same escaping and suffixes as the member-reference overload, but decodes a
        /// method definition signature, so there is no field branch. The result is built as a
        /// string and is only ever interpolated by GetDocId.
        /// </summary>
        private static object GetMemberNameForDocId(this MethodDefRow methodDef)
        {
            var memberName = methodDef.Name.ToString();
            var memberChars = memberName.ToCharArray();
            for (int i = 0; i < memberChars.Length; i++)
            {
                if (memberChars[i] == '.')
                    memberChars[i] = '#';
                if (memberChars[i] == ',')
                    memberChars[i] = '@';
            }

            var sb = new StringBuilder(new string(memberChars));

            var methodSig = methodDef.Signature.DecodeMethodDefSig();
            if (methodSig.GenericParamCount > 0)
            {
                sb.Append($"``{methodSig.GenericParamCount}");

            }

            if (methodSig.ParameterTypes.Count > 0)
            {
                sb.Append("(");
                bool first = true;
                foreach (var param in methodSig.ParameterTypes)
                {
                    if (first)
                        first = false;
                    else
                        sb.Append(",");

                    sb.Append(GetParameterNameForDocId(param));
                }
                sb.Append(")");
            }

            if (memberName.Equals("op_Explicit", StringComparison.Ordinal)
                || memberName.Equals("op_Implicit", StringComparison.Ordinal))
            {
                sb.Append("~");
                sb.Append(GetParameterNameForDocId(methodSig.ReturnType));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Field names are returned as they are, without the '#' and '@' escaping that the method
        /// forms apply.
        /// </summary>
        private static string GetMemberNameForDocId(this FieldRow field)
        {
            // adapted from runtime code in DocCommentIdEmitter, poorly modularized
            return field.Name.ToString();
        }

        /// <summary>
        /// Renders a type as it appears inside a parameter list, recursing into element, target and
        /// argument types. For example, an SZArray of Dictionary&lt;string,int&gt; becomes the
        /// dictionary name in brace form, "...Dictionary{System.String,System.Int32}", followed by
        /// "[]".
        /// </summary>
        private static string GetParameterNameForDocId(this SigType type)
        {
            switch (type.Kind)
            {
                // A multi-dimensional array of rank 1 gets zero commas, so it prints "[]", the
                // same as an SZArray.
                case SigTypeKind.Array:
                    // A multi-dimensional array is written with rank - 1 commas, e.g. "[,,]" for
                    // rank 3.
                    return $"{GetParameterNameForDocId(type.GetArrayElement())}[{new string(',', (int)type.GetArrayRank() - 1)}]";
                case SigTypeKind.SZArray:
                    return $"{GetParameterNameForDocId(type.GetArrayElement())}[]";
                case SigTypeKind.ByRef:
                    // By-ref parameters take a trailing "@", e.g. ref int gives "System.Int32@".
                    return $"{GetParameterNameForDocId(type.GetByRefElement())}@";
                case SigTypeKind.Class:
                case SigTypeKind.ValueType:
                    return GetParameterNameForDocId(type.GetToken());
                case SigTypeKind.CustomMod:
                    return GetParameterNameForDocId(type.GetCustomModTarget());
                case SigTypeKind.FunctionPointer:
                    throw new System.NotSupportedException("Function pointer parameters not supported in doc ids");
                case SigTypeKind.GenericInst:
                    var genericInst = type.GetGenericInstInfo();
                    StringBuilder id = new StringBuilder();
                    // The generic type's full name carries a backtick arity suffix, e.g.
                    // "N.List`1".
                    var baseIdType = GetParameterNameForDocId(genericInst.Type);

                    // Cecil: take out the parameter count and put it in the doc id format
                    int iGenericParamCount = baseIdType.LastIndexOf('`');
                    // Weird Cecil stuff; related to issues with class declarations in other modules? see comments in DocCommentEmitter.cs AppendPart(TypeReference typeReference, StringBuilder builder, ModuleDefinition scope)
                    int iDot = baseIdType.IndexOf('.', iGenericParamCount + 1);
                    id.Append(baseIdType);
                    // Cutting the builder at the last backtick drops the arity, so "N.List`1"
                    // becomes "N.List" before "{...}" is appended.
                    if (iGenericParamCount >= 0)
                        id.Length = iGenericParamCount;

                    id.Append("{");
                    bool first = true;
                    foreach (var arg in genericInst.GenericArgs)
                    {
                        // Cecil: Checking all this stuff.
                        if (first)
                            first = false;
                        else
                            id.Append(",");


                        id.Append(GetParameterNameForDocId(arg));
                    }


                    id.Append("}");

                    // Cecil: Weird rest stuff
                    if (iDot >= 0)
                    {
                        // Text after the first dot that follows the backtick is put back after the
                        // closing brace. For "A.Outer`1.Inner" the backtick is at 7 and the dot at
                        // 9, so the result is "A.Outer{System.Int32}.Inner".
                        id.Append(baseIdType.Substring(iDot));
                    }

                    return id.ToString();
                case SigTypeKind.GenericMethodVar:
                    // Type parameters are written by index: a method's with two backticks ("``0")
                    // and a type's with one ("`1").
                    return $"``{type.GetGenericVarIndex()}";
                case SigTypeKind.GenericVar:
                    return $"`{type.GetGenericVarIndex()}";
                case SigTypeKind.Pinned:
                    return GetParameterNameForDocId(type.GetPinnedType());
                case SigTypeKind.Pointer:
                    return $"{GetParameterNameForDocId(type.GetPointerElement())}*";
                case SigTypeKind.Primitive:
                    return GetParameterNameForDocId(type.GetPrimitiveElement());
                default:
                    throw new System.InvalidOperationException("Unknown sig type");
            }

        }

        /// <summary>
        /// Maps primitive element types to their System names; any other element type throws
        /// NotSupportedException.
        /// </summary>
        private static string GetParameterNameForDocId(this ElementType elementType)
        {
            switch (elementType)
            {
                case ElementType.Boolean:
                    return "System.Boolean";
                case ElementType.Char:
                    return "System.Char";
                case ElementType.I:
                    return "System.IntPtr";
                case ElementType.I1:
                    return "System.SByte";
                case ElementType.I2:
                    return "System.Int16";
                case ElementType.I4:
                    return "System.Int32";
                case ElementType.I8:
                    return "System.Int64";
                case ElementType.Object:
                    return "System.Object";
                case ElementType.R4:
                    return "System.Single";
                case ElementType.R8:
                    return "System.Double";
                case ElementType.String:
                    return "System.String";
                case ElementType.SysType:
                    return "System.Type";
                case ElementType.U:
                    return "System.UIntPtr";
                case ElementType.U1:
                    return "System.Byte";
                case ElementType.U2:
                    return "System.UInt16";
                case ElementType.U4:
                    return "System.UInt32";
                case ElementType.U8:
                    return "System.UInt64";
                case ElementType.Void:
                    return "System.Void";
                case ElementType.TypedByRef:
                    return "System.TypedReference";
                default:
                    throw new NotSupportedException($"Unsupported primitive {elementType}");
            }
        }


        /// <summary>
        /// Resolves a token the same way as the root-name overload, but a type spec keeps its full
        /// parameter form, including array brackets and generic arguments.
        /// </summary>
        private static string GetParameterNameForDocId(this TypeDefOrRefToken typeDefOrRefToken)
        {
            if (typeDefOrRefToken.IsTypeDefToken)
                return typeDefOrRefToken.ToTypeDefRow().GetFullName();
            if (typeDefOrRefToken.IsTypeRefToken)
                return typeDefOrRefToken.ToTypeRefRow().GetFullName();
            else if (typeDefOrRefToken.IsTypeSpecToken)
                return GetParameterNameForDocId(typeDefOrRefToken.ToTypeSpecRow());
            else
                throw new System.InvalidOperationException("Malformed TypeDefOrRefToken");
        }

        private static string GetParameterNameForDocId(this TypeSpecRow typeSpecRow)
        {
            // Cecil just uses the reflection name in this case; approximate the reflection name algorithm?
            var sigType = typeSpecRow.Signature.DecodeSigType();
            return GetParameterNameForDocId(sigType);
        }

        /// <summary>
        /// Type ids are "T:" followed by the row's full name.
        /// </summary>
        public static string GetDocId(this TypeRefRow typeRef) => $"T:{typeRef.GetFullName()}";
        public static string GetDocId(this TypeDefRow typeDef) => $"T:{typeDef.GetFullName()}";

        /// <summary>
        /// The signature is decoded here only to choose the kind letter; GetMemberNameForDocId
        /// decodes it again. When the parent is a type spec, its root name is used, so a member of
        /// List&lt;int&gt; is listed under the generic type's name.
        /// </summary>
        public static string GetDocId(this MemberRefRow memberRef)
        {
            // A field reference takes "F:" and a method reference "M:", as for the row forms.
            SignatureParser.DecodeMemberRefSig(memberRef.Signature, out _, out var methodSig);
            var kind = methodSig == null ? "F" : "M";
            if (memberRef.Class.IsTypeDefToken)
            {
                return $"{kind}:{memberRef.Class.ToTypeDefRow().GetFullName()}.{memberRef.GetMemberNameForDocId()}";
            }
            else if(memberRef.Class.IsTypeRefToken)
            {
                return $"{kind}:{memberRef.Class.ToTypeRefRow().GetFullName()}.{memberRef.GetMemberNameForDocId()}";

            }
            else if (memberRef.Class.IsTypeSpecToken)
            {
                return $"{kind}:{memberRef.Class.ToTypeSpecRow().GetRootTypeNameForDocId()}.{memberRef.GetMemberNameForDocId()}";
            }
            else
                throw new System.InvalidOperationException($"Unexpected member ref parent token type {memberRef.Class}");
        }

        /// <summary>
        /// The caller must pass the type that defines the method, and nothing here checks that it
        /// does; the Slow variant finds the parent itself.
        /// </summary>
        public static string GetDocId(this MethodDefRow methodDef, TypeDefRow knownParent)
        {
            return $"M:{knownParent.GetFullName()}.{methodDef.GetMemberNameForDocId()}";
        }

        /// <summary>
        /// Finds the parent through the MethodToType map from the row's skimmer, so callers do not
        /// need to know the declaring type.
        /// </summary>
        public static string GetDocIdSlow(this MethodDefRow methodDef)
        {
            var definingMemberMap = methodDef.RowToken.Skimmer.GetDefiningTypes().MethodToType;
            var parentToken = definingMemberMap[methodDef.RowToken];
            return GetDocId(methodDef, parentToken.GetRow());
        }

        public static string GetDocId(this FieldRow field, TypeDefRow knownParent)
        {
            return $"F:{knownParent.GetFullName()}.{field.GetMemberNameForDocId()}";
        }

        public static string GetDocIdSlow(this FieldRow field)
        {
            // Works like the method variant, but looks the field's parent up in the FieldToType
            // map.
            var definingMemberMap = field.RowToken.Skimmer.GetDefiningTypes().FieldToType;
            var parentToken = definingMemberMap[field.RowToken];
            return GetDocId(field, parentToken.GetRow());
        }

    }
}
