/*
 * Decodes ECMA-335 metadata signature blobs (method, field, property, local variable, method spec,
 * stand-alone and member reference signatures) into SigType, MethodSig and PropertySig objects. It
 * also decodes custom attribute value blobs into CustomAttributeData. Each public entry point
 * copies the token's blob into a MemoryStream, checks the leading kind byte where there is one,
 * and passes the stream to the recursive private decoders. It then requires every byte to be
 * consumed and rewraps any exception as InvalidSigException. Custom attribute decoding first
 * parses the constructor's signature to learn the fixed argument types, resolving enums to their
 * underlying primitive through the enum's value__ field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Seltavex.Metadata
{
    public static class SignatureParser
    {
        /// <summary>
        /// Reads one raw byte and casts it without checking. Values with no meaning here are
        /// rejected later by the default case of the DecodeSigType switch.
        /// </summary>
        private static ElementType GetElementType(Stream blob) => (ElementType)blob.ReadFixedByte();

        // Every counted element occupies at least one byte, so a count cannot exceed the bytes left.
        private static void EnsureCountFits(Stream blob, long count)
        {
            // Because the count is compared with the bytes still unread, a 10-byte blob read up to
            // position 4 allows at most 6 elements.
            if (count < 0 || count > blob.Length - blob.Position)
                throw new InvalidOperationException($"Element count {count} exceeds the remaining signature data.");
        }

        /// <summary>
        /// A MethodSpec blob holds the 0x0a lead byte, a compressed argument count, and then that
        /// many types, which are the generic method's type arguments.
        /// </summary>
        public static SigType[] DecodeMethodSpecInstantiation(BlobToken token)
        {
            using var blob = new MemoryStream(token.GetBlob());
            try
            {
                var firstByte = blob.ReadFixedByte();
                if (firstByte != 0x0a)
                    throw new InvalidOperationException("Expected MethodSpec signature to begin with special GENRICINST (0x0a)");

                var numTypeArgs = blob.ReadUnsigned();
                // Checked before the array is allocated, so a corrupt count fails here instead of
                // sizing an array far larger than the blob.
                EnsureCountFits(blob, numTypeArgs);
                var typeArgs = new SigType[numTypeArgs];

                for (var i = 0; i < numTypeArgs; i++)
                    typeArgs[i] = DecodeSigType(token.Skimmer, blob);

                // Trailing bytes mean the blob was not exactly one signature, so they are treated
                // as an error like any malformed content.
                if (blob.Position != blob.Length)
                    throw new InvalidOperationException("Signature decoding did not consume the entire signature.");

                return typeArgs;
            }
            catch (Exception ex)
            {
                // Every failure inside, including the trailing-data check, reaches callers as an
                // InvalidSigException that wraps the original exception.
                throw new InvalidSigException(ex);
            }
        }

        /// <summary>
        /// Extension entry point for a blob holding exactly one type, with no signature kind byte
        /// in front of it.
        /// </summary>
        public static SigType DecodeSigType(this BlobToken token)
        {
            using var blob = new MemoryStream(token.GetBlob());
            try
            {

                var sigType = DecodeSigType(token.Skimmer, blob);

                if (blob.Position != blob.Length)
                    throw new InvalidOperationException("Signature decoding did not consume the entire signature.");

                return sigType;
            }
            catch (Exception ex)
            {
                throw new InvalidSigException(ex);
            }
        }

        /// <summary>
        /// Reads the element type byte and then dispatches. The other overload lets callers that
        /// have already read that byte continue from it.
        /// </summary>
        private static SigType DecodeSigType(MDSkimmer skimmer, Stream blob)
            => DecodeSigType(skimmer, GetElementType(blob), blob);

        private static SigType DecodeSigType(MDSkimmer skimmer, ElementType elementType, Stream blob)
        {
            // Types nest recursively through pointers, arrays, generic arguments and modifiers. A
            // deeply nested blob therefore raises InsufficientExecutionStackException here instead
            // of exhausting the stack, and public callers rewrap it as InvalidSigException.
            RuntimeHelpers.EnsureSufficientExecutionStack();

            switch (elementType)
            {
                case ElementType.Void:
                case ElementType.Boolean:
                case ElementType.Char:
                case ElementType.I1:
                case ElementType.U1:
                case ElementType.I2:
                case ElementType.U2:
                case ElementType.I4:
                case ElementType.U4:
                case ElementType.I8:
                case ElementType.U8:
                case ElementType.R4:
                case ElementType.R8:
                case ElementType.String:
                case ElementType.TypedByRef:
                case ElementType.I:
                case ElementType.U:
                case ElementType.Object:
                // Sentinel is returned as a primitive, which lets DecodeMethodSig recognise it
                // among the parameter types.
                case ElementType.Sentinel:
                case ElementType.SysType:
                    return SigType.CreatePrimitive(elementType);
                case ElementType.Ptr:
                    // Pointer and byref each wrap exactly one following type, which is read
                    // recursively.
                    return SigType.CreatePointer(DecodeSigType(skimmer, blob));
                case ElementType.ByRef:
                    return SigType.CreateByRef(DecodeSigType(skimmer, blob));
                case ElementType.ValueType:
                    // The compressed TypeDefOrRef token follows the element type byte directly.
                    return SigType.CreateValueType(DecodeTypeDefOrRefOrSpec(skimmer, blob));
                case ElementType.Class:
                    return SigType.CreateClass(DecodeTypeDefOrRefOrSpec(skimmer, blob));
                case ElementType.Var:
                    // The compressed number is the generic parameter's index within its owning
                    // type, with 0 for the first.
                    return SigType.CreateGenericVar(blob.ReadUnsigned());
                case ElementType.Array:
                    {
                        // ArrayShape order: element type, rank, a counted list of sizes, then a
                        // counted list of lower bounds. Either count may be zero or smaller than
                        // the rank.
                        var elementTyoe = DecodeSigType(skimmer, blob);
                        var rank = blob.ReadUnsigned();
                        var numSizes = blob.ReadUnsigned();
                        EnsureCountFits(blob, numSizes);
                        var sizes = new uint[numSizes];

                        for (int i = 0; i < numSizes; i++)
                            sizes[i] = blob.ReadUnsigned();

                        var numlowBounds = blob.ReadUnsigned();
                        EnsureCountFits(blob, numlowBounds);
                        var lowBounds = new uint[numlowBounds];

                        for (int i = 0; i < numlowBounds; i++)
                            lowBounds[i] = blob.ReadUnsigned();

                        return SigType.CreateArray(elementTyoe, rank, sizes, lowBounds);
                    }
                case ElementType.GenericInst:
                    {
                        // The generic type comes first, then the argument count, then each
                        // argument. For example, a closed List<int> is GenericInst, Class with its
                        // token, count 1, then I4.
                        var genericType = DecodeSigType(skimmer, blob);

                        var argCount = blob.ReadUnsigned();
                        EnsureCountFits(blob, argCount);
                        var genericArgs = new SigType[argCount];

                        for (int i = 0; i < argCount; i++)
                            genericArgs[i] = DecodeSigType(skimmer, blob);

                        return SigType.CreateGenericInst(genericType, genericArgs);
                    }
                case ElementType.FnPtr:
                    // A function pointer carries a complete method signature, including its own
                    // calling-convention byte.
                    return SigType.CreateFunctionPointer(DecodeMethodSig(skimmer, blob));
                case ElementType.SzArray:
                    return SigType.CreateSZArray(DecodeSigType(skimmer, GetElementType(blob), blob));
                case ElementType.MVar:
                    return SigType.CreateGenericMethodVar(blob.ReadUnsigned());
                case ElementType.Pinned:
                    // Pinned wraps the single type that follows it.
                    return SigType.CreatePinned(DecodeSigType(skimmer, GetElementType(blob), blob));
                case ElementType.Cmod_Opt:
                    // C# evaluates arguments left to right, so the modifier's type token is read
                    // before the modified type, which matches the blob order. Swapping the two
                    // arguments would misread both.
                    return SigType.CreateCustomMod(false, DecodeTypeDefOrRefOrSpec(skimmer, blob), DecodeSigType(skimmer, blob));
                case ElementType.Cmod_Reqd:
                    // A required modifier follows the same order as the optional one above.
                    return SigType.CreateCustomMod(true, DecodeTypeDefOrRefOrSpec(skimmer, blob), DecodeSigType(skimmer, blob));
                default:
                    // Reached by any value without a case here, including the CustAtt codes, which
                    // are only read by the custom attribute decoders.
                    throw new InvalidOperationException($"Unsupported element type {elementType}");
            }
        }

        /// <summary>
        /// Method definition signatures reject the varargs sentinel, because isRef keeps its
        /// default of false.
        /// </summary>
        public static MethodSig DecodeMethodDefSig(this BlobToken token) => DecodeMethodSig(token.Skimmer, token);
        /// <summary>
        /// Passing true here arrives in the stream overload as allowVarArgsSentinel, so vararg
        /// parameter lists may contain the sentinel.
        /// </summary>
        public static MethodSig DecodeMethodRefSig(BlobToken token) => DecodeMethodSig(token.Skimmer, token, true);

        /// <summary>
        /// A stand-alone blob may hold a field type, a local variable list or a method signature.
        /// Exactly one out parameter is set and the other two are null.
        /// </summary>
        public static void DecodeStandaloneSig(BlobToken token, out List<SigType> localVars, out MethodSig calliSig, out SigType fieldSig)
        {
            using var blob = new MemoryStream(token.GetBlob());
            try
            {
                // Indeterminute - LocalVarSig or MethodRefSig
                var firstByte = blob.ReadFixedByte();
                // The low four bits carry the signature kind. The high bits are flags and are not
                // needed to choose the branch.
                var kind = (SignatureKind)(firstByte & 0x0F);
                switch (kind)
                {
                    case SignatureKind.FIELD:
                        calliSig = null;
                        localVars = null;
                        fieldSig = DecodeSigType(token.Skimmer, blob);
                        break;
                    case SignatureKind.LOCAL_SIG:
                        calliSig = null;
                        fieldSig = null;
                        localVars = DecodeLocalVarSigInternal(token.Skimmer, blob);
                        break;
                    default:
                        localVars = null;
                        fieldSig = null;
                        // DecodeMethodSig reads the calling-convention byte itself, so the stream
                        // is rewound to include that byte.
                        blob.Seek(0, SeekOrigin.Begin);
                        calliSig = DecodeMethodSig(token.Skimmer, blob);
                        break;
                }


                if (blob.Position != blob.Length)
                    throw new InvalidOperationException("Signature decoding did not consume the entire signature.");

            }
            catch (Exception ex)
            {
                throw new InvalidSigException(ex);
            }
        }


        /// <summary>
        /// Decodes one method signature and requires the blob to be fully consumed. isRef is passed
        /// on as allowVarArgsSentinel.
        /// </summary>
        private static MethodSig DecodeMethodSig(MDSkimmer skimmer, BlobToken token, bool isRef = false)
        {
            using var blob = new MemoryStream(token.GetBlob());
            try
            {
                var methodSig = DecodeMethodSig(skimmer, blob, isRef);

                if (blob.Position != blob.Length)
                    throw new InvalidOperationException("Signature decoding did not consume the entire signature.");

                return methodSig;
            }
            catch (Exception ex)
            {
                throw new InvalidSigException(ex);
            }
        }

        /// <summary>
        /// Parses in this order: the calling-convention byte, an optional generic parameter count,
        /// the parameter count, the return type, then each parameter type.
        /// </summary>
        private static MethodSig DecodeMethodSig(MDSkimmer skimmer, Stream blob, bool allowVarArgsSentinel = false)
        {
            var sigBuilder = new MethodSigBuilder();
            var firstByte = blob.ReadFixedByte();
            // The low nibble is the kind and the high nibble holds flags. For example, 0x30 splits
            // into kind 0x0 and flags 0x30.
            sigBuilder.Kind = (SignatureKind)(firstByte & 0x0F);
            sigBuilder.Flags = (SignatureFlags)(firstByte & 0xF0);

            switch (sigBuilder.Kind)
            {
                case SignatureKind.DEFAULT:
                    // Only the GENERIC flag adds a generic parameter count, which comes before the
                    // parameter count.
                    if (sigBuilder.Flags.HasFlag(SignatureFlags.GENERIC))
                    {
                        sigBuilder.GenericParamCount = blob.ReadUnsigned();
                        if (sigBuilder.GenericParamCount == 0)
                            throw new InvalidOperationException("Generic method without generic parameters.");
                    }
                    // Continues into the shared parsing below once the optional generic count has
                    // been read.
                    goto case SignatureKind.C;
                case SignatureKind.VARARG:
                    // VARARG sets IsVarArg and then passes through DEFAULT, so a generic vararg
                    // signature also reads its generic count.
                    sigBuilder.IsVarArg = true;
                    goto case SignatureKind.DEFAULT;
                case SignatureKind.C: // Shared CC handling
                case SignatureKind.STDCALL:
                case SignatureKind.THISCALL:
                case SignatureKind.FASTCALL:
                case SignatureKind.UNMANAGED:
                    // The parameter count excludes the return type, which is read next, and
                    // excludes any sentinel.
                    var argumentCount = blob.ReadUnsigned();
                    sigBuilder.ReturnType = DecodeSigType(skimmer, blob);

                    var argumentTypes = new List<SigType>();
                    for (int i = 0; i < argumentCount; i++)
                    {
                        var arg = DecodeSigType(skimmer, blob);

                        if (arg.Kind == SigTypeKind.Primitive && arg.GetPrimitiveElement() == ElementType.Sentinel)
                        {
                            if (allowVarArgsSentinel && sigBuilder.IsVarArg)
                            {
                                // Decrementing i keeps the sentinel from counting toward
                                // argumentCount, so one more type is read. The sentinel entry is
                                // still added to the list below. For example, count 2 with I4,
                                // SENTINEL, I8 yields three entries.
                                i--; // skip the sentinel
                            }
                            else
                            {
                                throw new InvalidOperationException("Found varargs sentinal where disallowed.");
                            }
                        }

                        argumentTypes.Add(arg);
                    }

                    sigBuilder.ParameterTypes = argumentTypes;
                    return sigBuilder.ToMethodSig();
                default:
                    throw new InvalidOperationException($"Unexpected signature kind for Signature: {sigBuilder.Kind}.");
            }
        }

        /// <summary>
        /// Returns the token still in compressed form; splitting the tag from the row id is left to
        /// TypeDefOrRefToken.
        /// </summary>
        private static TypeDefOrRefToken DecodeTypeDefOrRefOrSpec(MDSkimmer skimmer, Stream blob)
        {
            // These sigs get compressed in an interesting way: a 2-bit tag and a 30bit id (rid or offset)
            var compressedToken = blob.ReadUnsigned();

            return new TypeDefOrRefToken(skimmer, compressedToken);
        }

        /// <summary>
        /// The first byte must equal FIELD exactly. Unlike the other entry points, the byte is
        /// compared whole, so any high-nibble bits also cause rejection.
        /// </summary>
        public static SigType DecodeFieldSig(BlobToken token)
        {
            using var blob = new MemoryStream(token.GetBlob());
            try
            {
                var sigPrefix = blob.ReadFixedByte();
                if (sigPrefix != (byte)SignatureKind.FIELD)
                    throw new InvalidOperationException($"Unexpected signature kind for StandalongMethodSig: {(SignatureKind)sigPrefix}.");

                var fieldSig = DecodeSigType(token.Skimmer, blob);

                if (blob.Position != blob.Length)
                    throw new InvalidOperationException("Signature decoding did not consume the entire signature.");

                return fieldSig;
            }
            catch (Exception ex)
            {
                throw new InvalidSigException(ex);
            }
        }

        /// <summary>
        /// A MemberRef blob describes either a field or a method. The kind nibble picks which out
        /// parameter is filled, and the other is null.
        /// </summary>
        public static void DecodeMemberRefSig(BlobToken token, out SigType fieldSig, out MethodSig methodSig)
        {
            using var blob = new MemoryStream(token.GetBlob());
            try
            {
                var firstByte = blob.ReadFixedByte();
                var kind = (SignatureKind)(firstByte & 0x0F);
                if (kind == SignatureKind.FIELD)
                {
                    fieldSig = DecodeSigType(token.Skimmer, blob);
                    methodSig = null;
                }
                else
                {
                    fieldSig = null;
                    blob.Seek(0, SeekOrigin.Begin);
                    // Rewound so that the method decoder sees the calling-convention byte. The
                    // sentinel is accepted on this path.
                    methodSig = DecodeMethodSig(token.Skimmer, blob, allowVarArgsSentinel: true);
                }

                if (blob.Position != blob.Length)
                    throw new InvalidOperationException("Signature decoding did not consume the entire signature.");
            }
            catch (Exception ex)
            {
                throw new InvalidSigException(ex);
            }
        }

        /// <summary>
        /// A property blob holds the PROPERTY kind with flags, a parameter count, the property
        /// type, and then the indexer parameter types.
        /// </summary>
        public static PropertySig DecodePropertySig(BlobToken token)
        {
            var propertySig = new PropertySig();

            using var blob = new MemoryStream(token.GetBlob());
            try
            {
                var firstByte = blob.ReadFixedByte();
                var kind = (SignatureKind)(firstByte & 0x0F);
                if (kind != SignatureKind.PROPERTY)
                    throw new InvalidOperationException($"Unexpected signature kind for StandalongMethodSig: {kind}.");

                // The high-nibble flags are kept on the result, unlike the kind, which is only
                // checked.
                propertySig.Flags = (SignatureFlags)(firstByte & 0xF0);
                var paramCount = blob.ReadUnsigned();

                // ParameterTypes stays null for a property without parameters. The loop below then
                // runs zero times, so the null list is never touched.
                if (paramCount > 0)
                    propertySig.ParameterTypes = new List<SigType>();

                // The property's own type comes before its parameters, even though the count was
                // read first.
                propertySig.Type = DecodeSigType(token.Skimmer, blob);

                for (int i = 0; i < paramCount; i++)
                    propertySig.ParameterTypes.Add(DecodeSigType(token.Skimmer, blob));

                if (blob.Position != blob.Length)
                    throw new InvalidOperationException("Signature decoding did not consume the entire signature.");
            }
            catch (Exception ex)
            {
                throw new InvalidSigException(ex);
            }

            return propertySig;
        }

        /// <summary>
        /// Entry point for a local variable signature. It requires the LOCAL_SIG kind and a fully
        /// consumed blob.
        /// </summary>
        public static List<SigType> DecodeLocalVarSig(BlobToken token)
        {
            using var blob = new MemoryStream(token.GetBlob());
            try
            {
                var firstByte = blob.ReadFixedByte();
                var kind = (SignatureKind)(firstByte & 0x0F);
                if (kind != SignatureKind.LOCAL_SIG)
                    throw new InvalidOperationException($"Unexpected signature kind for StandalongMethodSig: {kind}.");

                var types = DecodeLocalVarSigInternal(token.Skimmer, blob);

                if (blob.Position != blob.Length)
                    throw new InvalidOperationException("Signature decoding did not consume the entire signature.");

                return types;
            }
            catch (Exception ex)
            {
                throw new InvalidSigException(ex);
            }
        }

        /// <summary>
        /// Reads the compressed local count and then that many types. The caller has already
        /// consumed the kind byte.
        /// </summary>
        private static List<SigType> DecodeLocalVarSigInternal(MDSkimmer skimmer, MemoryStream blob)
        {
            var count = blob.ReadUnsigned();
            var types = new List<SigType>();
            for (int i = 0; i < count; i++)
                types.Add(DecodeSigType(skimmer, blob));

            return types;
        }

        /// <summary>
        /// A custom attribute value blob holds a 0x0001 prolog, one value per constructor parameter
        /// in declaration order, then a 16-bit named argument count and that many field or property
        /// settings.
        /// </summary>
        public static CustomAttributeData DecodeCustomAttributeValue(CustomAttributeRow customAttribute)
        {
            // Not in a using declaration; the finally block disposes the stream on every path.
            var blob = new MemoryStream(customAttribute.Value.GetBlob());
            try
            {
                var prolog = blob.ReadFixedUInt16();
                if (prolog != 0x0001)
                    throw new InvalidOperationException("Invalid custom attribute prolog");

                // Get MethodSig

                MethodSig methodSig;
                var ctorToken = customAttribute.Type;
                // The blob stores no types for the fixed arguments, so they come from the
                // constructor's signature. MemberRef constructors use the member reference
                // decoder, which accepts the sentinel, and MethodDef constructors use the
                // definition decoder.
                if (ctorToken.IsMemberRefToken)
                    methodSig = DecodeMethodRefSig(ctorToken.ToMemberRefToken().GetRow().Signature);
                else if (ctorToken.IsMethodDefToken)
                    methodSig = DecodeMethodDefSig(ctorToken.ToMethodDefToken().GetRow().Signature);
                else
                    throw new InvalidOperationException("Invalid custom attribute ctor token.");

                var fixedArgs = new List<FixedCAArg>();
                // Each parameter type is reduced to one ElementType that says how to read its
                // bytes. The full SigType is kept on the FixedCAArg.
                foreach (var p in methodSig.ParameterTypes)
                {
                    var isArray = false;
                    ElementType type;
                    switch (p.Kind)
                    {
                        case SigTypeKind.Primitive:
                            type = p.GetPrimitiveElement();
                            break;
                        case SigTypeKind.SZArray:
                            isArray = true;
                            // Only single-dimension arrays of primitives are handled. For example,
                            // an int[] parameter gives isArray true and type I4.
                            var arrayElement = p.GetArrayElement();
                            if (arrayElement.Kind != SigTypeKind.Primitive)
                                throw new InvalidOperationException("We only support SZArray of primitives for CA values.");

                            type = arrayElement.GetPrimitiveElement();
                            break;
                        case SigTypeKind.ValueType:
                            // Look for underlying type for enums
                            var tok = p.GetToken();
                            SigType enumUnderlyingType;
                            // A TypeDef enum is searched through its own fields. A TypeRef enum is
                            // searched through a MemberRef to value__ whose parent is that
                            // TypeRef.
                            if (tok.IsTypeDefToken)
                            {
                                var tdr = tok.ToTypeDefToken().GetRow();
                                var baseField = GetSpecialValueFieldOfEnum(tdr) ?? throw new InvalidOperationException($"Could not find underlying enumtype for {tdr.TypeNamespace}.{tdr.TypeName}");
                                enumUnderlyingType = DecodeFieldSig(baseField.Signature);
                            }
                            else if (tok.IsTypeRefToken)
                            {
                                var trk = tok.ToTypeRefToken();
                                var trr = trk.GetRow();
                                var baseField = GetSpecialValueFieldOfEnum(trk) ?? throw new InvalidOperationException($"Could not find underlying enumtype for {trr.TypeNamespace}.{trr.TypeName}");
                                enumUnderlyingType = DecodeFieldSig(baseField.Signature);
                            }
                            else
                            {
                                throw new InvalidOperationException($"Unsupported ValueType token {tok}.");
                            }

                            if (enumUnderlyingType.Kind != SigTypeKind.Primitive)
                                throw new InvalidOperationException("Can only read Enums of primitive type.");

                            type = enumUnderlyingType.GetPrimitiveElement();
                            break;
                        case SigTypeKind.Class:
                            // Only System.Type is accepted as a class parameter. Its value is
                            // stored as a type name string and is read through SysType.
                            var classType = GetNameFor(p.GetToken());
                            if (classType == "System.Type")
                            {
                                type = ElementType.SysType;
                            }
                            else
                            {
                                throw new InvalidOperationException("Unmapped class type " + classType);
                            }
                            break;
                        default:
                            throw new InvalidOperationException($"Unsupported CA value sig kind {p.Kind}.");
                    }
                    // Fixed arguments are read back to back, so a wrong type mapping above would
                    // shift every later argument.
                    var arg = ReadArg(customAttribute.RowToken.Skimmer, blob, type, isArray);
                    fixedArgs.Add(arg.AsFixed(p));
                }

                // Named arguments follow the fixed ones. Their start position is saved so that
                // each attempt below can restart from it.
                var namedArgCount = blob.ReadFixedUInt16();
                var namedArgStartPos = blob.Position;
                var enumTypeCache = new List<byte>();
                var retryCount = 100;
                // Each attempt rewinds to the first named argument and rebuilds the list from
                // scratch. An exception ends only that attempt, and after 100 failed attempts the
                // method throws.
                do
                {
                    var enumCacheIndex = 0;
                    blob.Seek(namedArgStartPos, SeekOrigin.Begin);
                    try
                    {
                        var namedArgs = new List<NamedCAArg>();
                        for (int i = 0; i < namedArgCount; i++)
                        {
                            // Each named argument starts with a byte saying whether it sets a
                            // field or a property, followed by its type byte.
                            var argKind = (ElementType)blob.ReadFixedByte();
                            if (argKind != ElementType.CustAttProp && argKind != ElementType.CustAttField)
                                throw new InvalidOperationException($"Invalid named arg kind {argKind}.");

                            var type = (ElementType)blob.ReadFixedByte();
                            var isSZArray = false;
                            // An SzArray byte is followed by the element type byte, as in SzArray
                            // then I4 for an int[] property.
                            if (type == ElementType.SzArray)
                            {
                                isSZArray = true;
                                type = (ElementType)blob.ReadFixedByte();
                            }

                            if (type == ElementType.CustAttEnum)
                            {
                                // The next param is the type name for the enum
                                if (enumTypeCache.Count == enumCacheIndex)
                                {
                                    enumTypeCache.Add(0x01);
                                }
                                else
                                {
                                    enumTypeCache[enumCacheIndex] *= 2;
                                }
                                if (enumTypeCache[enumCacheIndex] > 8)
                                    enumTypeCache[enumCacheIndex] = 0x01;
                                // For an enum, the enum's type name string comes before the member
                                // name. It is resolved to the underlying primitive so that ReadArg
                                // knows how many bytes to read.
                                var enumName = blob.ReadSerString();
                                type = FindElementTypeForEnumName(customAttribute.RowToken.Skimmer, enumName);
                            }

                            // The field or property name follows the type information, and the
                            // value comes after the name.
                            var name = blob.ReadSerString();
                            var namedArg = ReadArg(customAttribute.RowToken.Skimmer, blob, type, isArray: isSZArray);
                            namedArgs.Add(namedArg.AsNamed(isProperty: argKind == ElementType.CustAttProp, name: name));
                        }

                        // Returning from inside the loop stops the retries at the first attempt
                        // that reads every named argument.
                        return new CustomAttributeData() { FixedArgs = fixedArgs, NamedArgs = namedArgs };
                    }
                    catch (Exception) { }
                } while (--retryCount != 0);

                throw new InvalidOperationException("Couldn't successfully read custom attribute enum data");
            }
            catch (Exception ex)
            {
                // Both the retry failure and every earlier error reach callers wrapped as
                // InvalidSigException.
                throw new InvalidSigException(ex);
            }
            finally
            {
                blob?.Dispose();
            }
        }

        /// <summary>
        /// Finds the MemberRef named value__ whose parent is a TypeRef equal to the given one.
        /// Returns null when none exists; SingleOrDefault throws if several match.
        /// </summary>
        private static MemberRefRow GetSpecialValueFieldOfEnum(TypeRefToken typeRefToken)
        {
            return typeRefToken.Skimmer.GetMemberRefs().Where(m => {
                if (m.Class.IsTypeRefToken)
                {
                    var mc = m.Class.ToTypeRefToken();
                    return TypeRefToken.FastEquals(typeRefToken, mc);
                }

                return false;
            }).Select(m => (m: m, n: m.Name.ToString())).Where(a => a.n == "value__").Select(a => a.m).SingleOrDefault();
        }

        /// <summary>
        /// Searches the TypeDef's own fields for value__. Returns null when it is absent;
        /// SingleOrDefault throws if there is more than one.
        /// </summary>
        private static FieldRow GetSpecialValueFieldOfEnum(TypeDefRow typeRow)
        {
            return typeRow.EnumerateFields().Select(f => (fieldToken: f, fieldRow: f.GetRow())).Select(a => (a, fieldName: a.fieldRow.Name.ToString())).Where(a => a.fieldName == "value__").Select(a => a.a.fieldRow).SingleOrDefault();
        }

        /// <summary>
        /// Resolves an enum by name to its underlying primitive element type. It tries this
        /// module's TypeDefs first and falls back to TypeRefs only when no TypeDef matches.
        /// </summary>
        [Obsolete]
        private static ElementType FindElementTypeForEnumName(MDSkimmer skimmer, string enumName)
        {
            var td = FindTypeDefForName(skimmer, enumName);

            SigType underlyingType = null;

            if (td != null)
                underlyingType = DecodeFieldSig(GetSpecialValueFieldOfEnum(td).Signature);

            if (underlyingType == null)
            {
                var tr = FindTypeRefForName(skimmer, enumName);
                if (tr == null)
                    throw new InvalidOperationException("Could not find the type " + enumName);
                underlyingType = DecodeFieldSig(GetSpecialValueFieldOfEnum(tr.RowToken).Signature);
            }

            // The value__ field is expected to decode as a primitive such as I4 or U1; anything
            // else is rejected.
            if (underlyingType.Kind != SigTypeKind.Primitive)
                throw new InvalidOperationException($"Unexpected sig kind for enum field {underlyingType.Kind}.");

            return underlyingType.GetPrimitiveElement();
        }

        /// <summary>
        /// A comma means an assembly-qualified name, which is rejected. The rest is split at the
        /// last dot: "A.B.Color" gives namespace "A.B" and name "Color". "Color" alone gives an
        /// empty namespace, because LastIndexOf returns -1 and Substring(0) keeps the whole string.
        /// </summary>
        private static TypeDefRow FindTypeDefForName(MDSkimmer skimmer, string name)
        {
            var nameParts = name.Split(',');
            if (nameParts.Length > 1)
                throw new InvalidOperationException("Assembly-qualified CA enums not supported");

            var split = nameParts[0].LastIndexOf('.');
            var ns = split < 0 ? "" : nameParts[0].Substring(0, split);
            var n = nameParts[0].Substring(split + 1);

            // Matches namespace, then name, across all TypeDefs. Returns null when none match;
            // SingleOrDefault throws when several match.
            return skimmer.GetTypeDefs().Select(td => (td, tns: skimmer.GetString(td.TypeNamespace))).Where(a => a.tns == ns).Select(a => (a, tn: skimmer.GetString(a.td.TypeName))).Where(a => a.tn == n).Select(a => a.a.td).SingleOrDefault();
        }

        /// <summary>
        /// Splits the name the same way as FindTypeDefForName and searches the TypeRef table
        /// instead.
        /// </summary>
        private static TypeRefRow FindTypeRefForName(MDSkimmer skimmer, string name)
        {
            var nameParts = name.Split(',');
            if (nameParts.Length > 1)
                throw new InvalidOperationException("Assembly-qualified CA enums not supported");

            var split = nameParts[0].LastIndexOf('.');
            var ns = split < 0 ? "" : nameParts[0].Substring(0, split);
            var n = nameParts[0].Substring(split + 1);

            return skimmer.GetTypeRefs().Select(tr => (tr, tns: skimmer.GetString(tr.TypeNamespace))).Where(a => a.tns == ns).Select(a => (a, tn: skimmer.GetString(a.tr.TypeName))).Where(a => a.tn == n).Select(a => a.a.tr).SingleOrDefault();
        }

        /// <summary>
        /// Builds the namespace-qualified name and leaves out the dot for types without a
        /// namespace, so "System" and "Type" give "System.Type".
        /// </summary>
        private static string GetNameFor(TypeDefOrRefToken token)
        {
            if (token.IsTypeDefToken)
            {
                var tdr = token.ToTypeDefToken().GetRow();
                var ns = tdr.TypeNamespace.ToString();
                var n = tdr.TypeName.ToString();
                return (ns == "") ? n : ns + '.' + n;
            }
            else if (token.IsTypeRefToken)
            {
                var trr = token.ToTypeRefToken().GetRow();
                var ns = trr.TypeNamespace.ToString();
                var n = trr.TypeName.ToString();
                return (ns == "") ? n : ns + '.' + n;
            }
            else
            {
                throw new InvalidOperationException($"Unsupported token {token}.");
            }
        }

        /// <summary>
        /// Reads one value, or for arrays a 32-bit element count followed by that many values of
        /// the same element type, collected as a List&lt;object&gt;. For example, count 2 with type
        /// I4 consumes 4 + 8 bytes.
        /// </summary>
        private static CAArg ReadArg(MDSkimmer skimmer, Stream blob, ElementType type, bool isArray)
        {
            if (isArray)
            {
                var elemCount = blob.ReadFixedUInt32();
                // A count of 0xFFFFFFFF marks a null array, with no elements after it.
                if (elemCount == uint.MaxValue)
                    return new CAArg() { IsSZArray = true, Type = type, Value = null };
                var elemVal = new List<object>();
                for (int i = 0; i < elemCount; i++)
                {
                    elemVal.Add(DecodeCAValueElement(skimmer, type, blob));
                }
                return new CAArg() { IsSZArray = true, Type = type, Value = elemVal };
            }
            else
            {
                return new CAArg() { Type = type, Value = DecodeCAValueElement(skimmer, type, blob) };
            }
        }

        private static object DecodeCAValueElement(MDSkimmer skimmer, ElementType type, Stream blob)
        {
            // Boxed values can carry further type bytes and so recurse, which is why depth is
            // guarded here as in DecodeSigType.
            RuntimeHelpers.EnsureSufficientExecutionStack();

            switch (type)
            {
                case ElementType.Boolean:
                    // Only a byte of exactly 1 reads as true.
                    return (blob.ReadFixedByte() == 1);
                case ElementType.Char:
                    return blob.ReadChar();
                case ElementType.R4:
                    return blob.ReadFixedSingle();
                case ElementType.R8:
                    return blob.ReadFixedDouble();
                case ElementType.I1:
                    return blob.ReadFixedSByte();
                case ElementType.I2:
                    return blob.ReadFixedInt16();
                case ElementType.I4:
                    return blob.ReadFixedInt32();
                case ElementType.I8:
                    return blob.ReadFixedInt64();
                case ElementType.U1:
                    return blob.ReadFixedByte();
                case ElementType.U2:
                    return blob.ReadFixedUInt16();
                case ElementType.U4:
                    return blob.ReadFixedUInt32();
                case ElementType.U8:
                    return blob.ReadFixedUInt64();
                case ElementType.String:
                // System.Type values are stored as a serialised type name, so both cases read the
                // same string form.
                case ElementType.SysType:
                    return blob.ReadSerString();
                case ElementType.Object:
                // Object and boxed values give their actual element type in the next byte, then
                // the value in that type. A boxed int is the I4 byte followed by four bytes.
                case ElementType.CustAttBoxed:
                    var realType = (ElementType)blob.ReadFixedByte();
                    return DecodeCAValueElement(skimmer, realType, blob);
                case ElementType.SzArray:
                    // A boxed array gives its element type byte, then the count and elements. Only
                    // the list of values is returned, without the CAArg wrapper.
                    var arrayType = (ElementType)blob.ReadFixedByte();
                    var arg = ReadArg(skimmer, blob, arrayType, isArray: true);
                    return arg.Value;
                case ElementType.CustAttEnum:
                    // A boxed enum names its type, and the value follows in the enum's underlying
                    // type.
                    return DecodeCAValueElement(skimmer, FindElementTypeForEnumName(skimmer, blob.ReadSerString()), blob);
                default:
                    throw new InvalidOperationException($"Type unsupported for CA values ({type})");
            }
        }
    }
}
