/*
 * Extension methods that read rows and tokens from a metadata database, reached through each
 * token's Skimmer, and answer questions about types. They report whether a type or its members can
 * be reached from outside its assembly, build dotted full names, find the assembly a reference
 * resolves to, produce canonical strings for comparing types, and list generic parameters and
 * constraints. They also tell whether a type is an enum, struct or interface. Walks that follow
 * parent links (nesting parents, TypeRef resolution scopes, signature element types) carry a set
 * of visited tokens and throw CircularMetadataReferenceException when a token repeats, so cyclic
 * metadata ends in an error instead of endless recursion. The comparison strings come from the
 * full-name helpers, and the enum and struct checks compare a base type's comparison string
 * against fixed names.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Seltavex.Metadata
{
    internal static class MetadataExtensions
    {
        /// <summary>
        /// Masks the Sealed bit out of the type flags, so other flag bits never change the result.
        /// </summary>
        public static bool IsSealed(this TypeDefRow typeDef)
        {
            return (typeDef.Flags.Flags & TypeFlags.Sealed) == TypeFlags.Sealed;
        }
        /// <summary>
        /// Returns true only when the type, and for a nested type every enclosing type up the
        /// nesting chain, passes GetVisibilityInfo with family access counted as reachable.
        /// Example: a NestedPublic type inside a NotPublic-level top type gives (true, true) at the
        /// first step, then the parent step returns false.
        /// </summary>
        public static bool IsPubliclyAccessible(this TypeDefRow typeDef)
        {
            // Created only on the first nested step and seeded with the starting type's token, so
            // a top-level type allocates nothing and the chain can be checked for repeats.
            HashSet<TypeDefToken> visitedTokens = null; // This is set lazily
            return IsPubliclyAccessibleTracked(typeDef);

            bool IsPubliclyAccessibleTracked(TypeDefRow typeDefCurrent)
            {
                (bool isPubliclyAccessibleByLevel, bool isNested) = typeDefCurrent.Flags.Visibility.GetVisibilityInfo(true);
                // Stops at the first type in the chain whose own level is not reachable, without
                // looking further up.
                if (!isPubliclyAccessibleByLevel)
                    return false;

                // It is an error for an input assembly to use a nested type
                // as something visible but without its containing type being
                // visible also.
                if (isNested)
                {
                    if (visitedTokens == null)
                        visitedTokens = new HashSet<TypeDefToken>() { typeDefCurrent.RowToken };

                    TypeDefRow parent = typeDefCurrent.GetNestedParent();
                    // HashSet.Add returns false for a token already seen. Example: A nested in B
                    // nested in A seeds {A}, adds B, then Add(A) fails and the method throws.
                    if (!visitedTokens.Add(parent.RowToken))
                        throw new CircularMetadataReferenceException($"A circular reference to {parent.RowToken} was found in when determining if a nested type is publicly accessible.");
                    // The final answer comes from the outermost type reached, since each reachable
                    // nested level only defers to its parent.
                    return IsPubliclyAccessibleTracked(parent);
                }
                // A top-level type that passed the level check ends the walk.
                return true;
            }
        }
        /// <summary>
        /// Checks only the member's own access flag; the declaring type's visibility is not
        /// consulted here.
        /// </summary>
        static bool IsPubliclyAccessibleWithoutParent(this MethodDefRow methodDef, bool includeFamilyAsAccessible)
        {
            return methodDef.Flags.Access.IsPubliclyAccessible(includeFamilyAsAccessible);
        }
        static bool IsPubliclyAccessibleWithoutParent(this FieldRow field, bool includeFamilyAsAccessible)
        {
            return field.Flags.Access.IsPubliclyAccessible(includeFamilyAsAccessible);
        }
        /// <summary>
        /// Public always counts; Family and FamORAssem count only when includeFamilyAsAccessible is
        /// true, since a derived type in another assembly can reach them; Private,
        /// CompilerControlled, Assembly and FamANDAssem never count. Any value outside these cases
        /// throws.
        /// </summary>
        public static bool IsPubliclyAccessible(this MemberAccess memberAccess, bool includeFamilyAsAccessible)
        {
            switch (memberAccess)
            {
                case MemberAccess.Private:
                    return false;
                case MemberAccess.CompilerControlled:
                    return false;
                case MemberAccess.Assembly:
                    return false;
                case MemberAccess.Family:
                    return includeFamilyAsAccessible;
                case MemberAccess.FamANDAssem:
                    return false;
                case MemberAccess.FamORAssem:
                    return includeFamilyAsAccessible;
                case MemberAccess.Public:
                    return true;
                default:
                    throw new InvalidOperationException($"Unexpected member access: {memberAccess}");
            }
        }
        /// <summary>
        /// Gives whether a type visibility is reachable at its own level and whether it is a nested
        /// kind. Family kinds follow includeFamilyAsAccessible. Unlike the member version, any
        /// unmatched value returns (false, false) instead of throwing, which makes
        /// IsPubliclyAccessible return false.
        /// </summary>
        public static (bool isPubliclyAccessibleByLevel, bool isNested) GetVisibilityInfo(this TypeVisibility visibility, bool includeFamilyAsAccessible)
        {
            switch (visibility)
            {
                case TypeVisibility.NestedPrivate:
                    return (false, true);
                case TypeVisibility.NestedAssembly:
                    return (false, true);
                case TypeVisibility.NestedFamily:
                    return (includeFamilyAsAccessible, true);
                case TypeVisibility.NestedFamanadAssembly:
                    return (false, true);
                case TypeVisibility.NestedFamorAssembly:
                    return (includeFamilyAsAccessible, true);
                case TypeVisibility.NestedPublic:
                    return (true, true);
                case TypeVisibility.Public:
                    return (true, false);
                default:
                    return (false, false);
            }
        }
        /// <summary>
        /// Joins namespace and name with a dot, or gives the bare name when the namespace is empty;
        /// enclosing exported types are not added here.
        /// </summary>
        static string GetFullName(this ExportedTypeRow type)
        {
            string typeNamespace = type.TypeNamespace.ToString();
            if (typeNamespace.Length == 0)
                return type.TypeName.ToString();
            else
                return typeNamespace + "." + type.TypeName.ToString();
        }
        /// <summary>
        /// Gives the full type name and lower-cased assembly name for an exported type. A forwarder
        /// is named from its own row. An entry nested in another exported type walks the
        /// Implementation chain to the outermost one. Either way, the row reached must point at an
        /// AssemblyRef or the method throws. Any other exported type gives (null, null).
        /// </summary>
        public static (string typeName, string assemblyName) GetForwardedTypeInfo(this ExportedTypeRow type)
        {
            // This iterates the current scopes to find it
            // and builds a name using the enclosing types
            ExportedTypeRow current = type;
            string typeName = null;
            // For a forwarder this block is skipped and current stays the row itself.
            if ((type.Flags.Flags & TypeFlags.Forwarder) == 0)
            {
                if (type.Implementation.IsExportedTypeToken)
                {
                    // Caps the walk at 100 parent steps so a looping chain of exported types ends
                    // in an exception instead of running forever.
                    int recurseLimit = 100;
                    do
                    {
                        // Names are prepended, so the innermost ends up last. Example: Inner in
                        // Mid in top-level N.Outer gives "Inner", then "Mid.Inner", then after the
                        // loop "N.Outer.Mid.Inner".
                        if (typeName == null)
                            typeName = current.TypeName.ToString();
                        else
                            typeName = $"{current.TypeName}.{typeName}";

                        current = current.Implementation.ToExportedTypeRow();
                        recurseLimit--;
                    }
                    while (current.Implementation.IsExportedTypeToken && recurseLimit > 0);

                    // Reached only when all 100 steps were used and the row still points at
                    // another exported type; a chain whose top is reached exactly on the 100th
                    // step passes.
                    if (current.Implementation.IsExportedTypeToken && recurseLimit == 0)
                    {
                        throw new InvalidOperationException("Recursion overflow with exported type.");
                    }

                    // Only full names at the top-most scope
                    typeName = current.GetFullName() + "." + typeName;
                }
                else
                {
                    return (null, null);
                }
            }
            if (!current.Implementation.IsAssemblyRefToken)
                throw new InvalidOperationException("Wasn't expecting an exported type to point to anything other than another assembly.");
            // The assembly name is lower-cased with the invariant culture, so the same reference
            // gives one spelling whatever casing the metadata uses.
            string assemblyName = current.Implementation.ToAssemblyRefRow().Name.ToString().ToLowerInvariant();
            // typeName is still null for a forwarder, so the row's own full name is used.
            return (typeName ?? type.GetFullName(), assemblyName);
        }
        /// <summary>
        /// Builds "Namespace.Outer.Inner" for a type definition by recursing through the nesting
        /// table to the outermost enclosing type. Only that outermost type's namespace is read. A
        /// nesting chain that revisits a token throws CircularMetadataReferenceException.
        /// </summary>
        public static string GetFullName(this TypeDefRow type)
        {
            HashSet<TypeDefToken> visitedTokens = null; // This is set lazily

            return GetFullNameTracked(type);

            string GetFullNameTracked(TypeDefRow current)
            {
                // For nested types, name is [ enclosing ] '.' [ current ]
                if (current.TryGetNestedParent(out TypeDefRow nestedParent))
                {
                    // Seeded with the starting token on the first nested step only, as in
                    // IsPubliclyAccessible.
                    if (visitedTokens == null)
                        visitedTokens = new HashSet<TypeDefToken>() { current.RowToken };

                    // Example: a type listed as its own nesting parent seeds {T}, then Add(T)
                    // fails and the method throws.
                    if (!visitedTokens.Add(nestedParent.RowToken))
                        throw new CircularMetadataReferenceException($"A circular reference to {nestedParent.RowToken} was found generating a full name for a type.");

                    // Recursion builds the parent's full name first, then appends this name.
                    return $"{GetFullNameTracked(nestedParent)}.{current.TypeName}";
                }
                string typeNamespace = current.TypeNamespace.ToString();
                if (typeNamespace.Length == 0)
                    return current.TypeName.ToString();
                else
                    return $"{typeNamespace}.{current.TypeName}";
            }
        }
        /// <summary>
        /// Same scheme for a type reference. A TypeRef whose resolution scope is another TypeRef is
        /// nested in it, and that chain is followed upward. A module or module-ref scope throws.
        /// Any other scope ends the chain with namespace and name.
        /// </summary>
        public static string GetFullName(this TypeRefRow type)
        {
            HashSet<TypeRefToken> visitedTokens = null; // This is set lazily

            return GetFullNameTracked(type);

            string GetFullNameTracked(TypeRefRow current)
            {
                // For nested types, name is [ enclosing ] '.' [ current ]
                if (current.ResolutionScope.IsTypeRefToken)
                {
                    if (visitedTokens == null)
                        visitedTokens = new HashSet<TypeRefToken>() { current.RowToken };

                    var parentToken = current.ResolutionScope.ToTypeRefToken();
                    // A repeated TypeRef token in the scope chain throws instead of recursing
                    // forever.
                    if (!visitedTokens.Add(parentToken))
                        throw new CircularMetadataReferenceException($"A circular reference to {parentToken} was found generating a full name for a type.");

                    return $"{GetFullNameTracked(parentToken.GetRow())}.{current.TypeName}";
                }
                else if (current.ResolutionScope.IsModuleRefToken || current.ResolutionScope.IsModuleToken)
                {
                    throw new InvalidOperationException("Unsupported TypeRef (has module as resolution scope)");
                }
                string typeNamespace = current.TypeNamespace.ToString();
                if (typeNamespace.Length == 0)
                    return current.TypeName.ToString();
                else
                    return $"{typeNamespace}.{current.TypeName}";
            }
        }
        #region Inheritance info lookups
        /// <summary>
        /// Gives the sequence the Skimmer's interface lookup holds for this type's token; entries
        /// are TypeDefOrRef tokens, so they may be definitions, references or specs.
        /// </summary>
        public static IEnumerable<TypeDefOrRefToken> GetImplementedInterfaces(this TypeDefRow typeDef)
        {
            return typeDef.RowToken.Skimmer.GetInterfacesLookup()[typeDef.RowToken];
        }
        #endregion
        #region Nested information lookups
        /// <summary>
        /// Looks the type up in the Skimmer's nested-class table. If the type is absent it is top
        /// level: the method reports false with parent null, so callers can test nesting without
        /// catching.
        /// </summary>
        public static bool TryGetNestedParent(this TypeDefRow type, out TypeDefRow parent)
        {
            if (!type.RowToken.Skimmer.GetNestedClassLookup().TryGetValue(type.RowToken, out TypeDefToken parentToken))
            {
                parent = null;
                return false;
            }
            parent = parentToken.GetRow();
            return true;
        }
        /// <summary>
        /// Throwing form for callers that already know the type is nested, as IsPubliclyAccessible
        /// does after GetVisibilityInfo reports a nested kind.
        /// </summary>
        public static TypeDefRow GetNestedParent(this TypeDefRow type)
        {
            if (!type.TryGetNestedParent(out TypeDefRow parent))
                throw new InvalidOperationException($"Not a nested type");
            // Guards against GetRow yielding null for a parent listed in the table.
            return parent ?? throw new InvalidOperationException($"Expected non-null parent");
        }
        #endregion
        #region Publicly accessible member lookups
        /// <summary>
        /// Filters the type's methods by their own access flag only. Family access counts as
        /// reachable unless the type is sealed, because no outside type can derive from a sealed
        /// one. Example: a protected method is included on an unsealed type and excluded on a
        /// sealed one. The type's own visibility is not checked.
        /// </summary>
        public static IEnumerable<MethodDefRow> EnumeratePubliclyAccessibleMethodsWithoutParent(this TypeDefRow typeDef)
        {
            return typeDef.EnumerateMethods()
                .Select(methodToken => new { methodToken, method = methodToken.GetRow() })
                .Where(c => c.method.IsPubliclyAccessibleWithoutParent(!typeDef.IsSealed()))
                .Select(c => c.method);
        }
        /// <summary>
        /// Same filter as for methods, applied to fields.
        /// </summary>
        public static IEnumerable<FieldRow> EnumeratePubliclyAccessibleFieldsWithoutParent(this TypeDefRow typeDef)
        {
            return typeDef.EnumerateFields()
                .Select(fieldToken => new { fieldToken, field = fieldToken.GetRow() })
                .Where(c => c.field.IsPubliclyAccessibleWithoutParent(!typeDef.IsSealed()))
                .Select(c => c.field);
        }
        #endregion
        #region Assembly info lookups
        /// <summary>
        /// A member reference's assembly is that of its parent in the Class column.
        /// </summary>
        public static string GetAssemblyRefName(this MemberRefRow memberRef)
        {
            return memberRef.Class.GetAssemblyRefName();
        }
        /// <summary>
        /// Untracked entry points start a fresh visited set holding the starting token, then hand
        /// off to a tracked form that carries one set through the whole walk.
        /// </summary>
        [Obsolete("We need to only call tracked versions recursively")]
        public static string GetAssemblyRefName(this MemberRefParentToken memberRefParent)
        {
            return memberRefParent.GetAssemblyRefNameTracked(memberRefParent.AsStartOfHashSet());
        }
        /// <summary>
        /// A TypeRef parent continues the walk with the caller's set. A TypeSpec goes through its
        /// untracked overload, which starts a new set. A TypeDef needs no set. Any other parent
        /// kind throws.
        /// </summary>
        public static string GetAssemblyRefNameTracked(this MemberRefParentToken memberRefParent, HashSet<TypeDefOrRefToken> visitedTypeTokens)
        {
            if (memberRefParent.IsTypeRefToken)
                return memberRefParent.ToTypeRefRow().GetAssemblyRefNameTracked(visitedTypeTokens);
            else if (memberRefParent.IsTypeSpecToken)
                return memberRefParent.ToTypeSpecRow().GetAssemblyRefName();
            else if (memberRefParent.IsTypeDefToken)
                return memberRefParent.ToTypeDefRow().GetAssemblyRefName();
            else
                throw new InvalidOperationException($"Unexpected member ref parent kind: {memberRefParent}");
        }
        /// <summary>
        /// A type definition belongs to the module being read, so its assembly name comes from row
        /// 1 of the Assembly table, the module's assembly definition.
        /// </summary>
        public static string GetAssemblyRefName(this TypeDefRow typeDef)
        {
            return new AssemblyToken(typeDef.RowToken.Skimmer, 1).GetRow().Name.ToString();
        }
        [Obsolete("We need to only call tracked versions recursively")]
        public static string GetAssemblyRefName(this TypeSpecRow typeSpec)
        {
            // Decodes the spec's signature and resolves the type it names, starting from an empty
            // visited set.
            return SignatureParser.DecodeSigType(typeSpec.Signature).GetAssemblyRefNameTracked(new HashSet<TypeDefOrRefToken>());
        }
        public static string GetAssemblyRefNameTracked(this TypeSpecRow typeSpec, HashSet<TypeDefOrRefToken> visitedTypes)
        {
            // Same decode, continuing with the caller's visited set.
            return SignatureParser.DecodeSigType(typeSpec.Signature).GetAssemblyRefNameTracked(visitedTypes);
        }
        [Obsolete("We need to only call tracked versions recursively")]
        public static string GetAssemblyRefName(this TypeRefRow typeRef)
        {
            // Seeds the set with the reference's own token so a scope chain that loops back to it
            // is caught.
            return typeRef.GetAssemblyRefNameTracked(new HashSet<TypeDefOrRefToken>() { typeRef.RowToken.ToTypeDefOrRefToken() });
        }
        /// <summary>
        /// A TypeRef's assembly is the assembly of its resolution scope. A TypeRef scope is added
        /// to the set first, and a false Add means it was already seen on this walk. Scopes of
        /// other kinds are not added, since they end the walk.
        /// </summary>
        private static string GetAssemblyRefNameTracked(this TypeRefRow typeRef, HashSet<TypeDefOrRefToken> visitedTypeTokens)
        {
            if (typeRef.ResolutionScope.IsTypeRefToken && !visitedTypeTokens.Add(typeRef.ResolutionScope))
                throw new CircularMetadataReferenceException($"The token {typeRef.ResolutionScope} was encountered in a circular reference while getting assembly ref information");

            return typeRef.ResolutionScope.GetAssemblyRefNameTracked(visitedTypeTokens);
        }
        /// <summary>
        /// Stores a member-ref parent in TypeDefOrRef form when it is a TypeDef, TypeRef or
        /// TypeSpec; other kinds are not stored and give false.
        /// </summary>
        private static bool Add(this HashSet<TypeDefOrRefToken> set, MemberRefParentToken memberRefParent)
        {
            if (memberRefParent.IsTypeDefToken)
                return set.Add(memberRefParent.ToTypeDefToken().ToTypeDefOrRefToken());
            else if (memberRefParent.IsTypeRefToken)
                return set.Add(memberRefParent.ToTypeRefToken().ToTypeDefOrRefToken());
            else if (memberRefParent.IsTypeSpecToken)
                return set.Add(memberRefParent.ToTypeSpecToken().ToTypeDefOrRefToken());
            return false;
        }
        /// <summary>
        /// Only a TypeRef scope is stored. Other scopes give false without storing, so callers test
        /// IsTypeRefToken first, as the TypeRefRow tracked method does, to avoid reading false as a
        /// repeat.
        /// </summary>
        private static bool Add(this HashSet<TypeDefOrRefToken> set, ResolutionScopeToken resolutionScopeToken)
        {
            if (resolutionScopeToken.IsTypeRefToken)
                return set.Add(resolutionScopeToken.ToTypeRefToken().ToTypeDefOrRefToken());
            return false;
        }
        /// <summary>
        /// Builds a new visited set holding the starting scope.
        /// </summary>
        private static HashSet<TypeDefOrRefToken> AsStartOfHashSet(this ResolutionScopeToken resolutionScopeToken)
        {
            HashSet<TypeDefOrRefToken> result = new HashSet<TypeDefOrRefToken>();
            result.Add(resolutionScopeToken);
            return result;
        }
        /// <summary>
        /// Builds a new visited set holding the starting member-ref parent.
        /// </summary>
        private static HashSet<TypeDefOrRefToken> AsStartOfHashSet(this MemberRefParentToken memberRefParent)
        {
            HashSet<TypeDefOrRefToken> result = new HashSet<TypeDefOrRefToken>();
            result.Add(memberRefParent);
            return result;
        }
        [Obsolete("We need to only call tracked versions recursively")]
        public static string GetAssemblyRefName(this ResolutionScopeToken resolutionScopeToken)
        {
            return resolutionScopeToken.GetAssemblyRefNameTracked(resolutionScopeToken.AsStartOfHashSet());
        }
        /// <summary>
        /// An AssemblyRef gives its name as written, not lower-cased as in GetForwardedTypeInfo. A
        /// module or module-ref scope means the type is in this assembly, so Assembly row 1's name
        /// is returned. A TypeRef scope recurses with the same set. Any other kind throws.
        /// </summary>
        public static string GetAssemblyRefNameTracked(this ResolutionScopeToken resolutionScopeToken, HashSet<TypeDefOrRefToken> visitedTypeTokens)
        {
            if (resolutionScopeToken.IsAssemblyRefToken)
                return resolutionScopeToken.ToAssemblyRefRow().Name.ToString();
            else if (resolutionScopeToken.IsTypeRefToken)
                return resolutionScopeToken.ToTypeRefRow().GetAssemblyRefNameTracked(visitedTypeTokens);
            else if (resolutionScopeToken.IsModuleToken || resolutionScopeToken.IsModuleRefToken)
                return new AssemblyToken(resolutionScopeToken.Skimmer, 1).GetRow().Name.ToString();
            else
                throw new InvalidOperationException($"Unexpected resolution scope kind {resolutionScopeToken}");
        }
        /// <summary>
        /// Finds the assembly of the type a signature names by peeling wrappers (by-ref, custom
        /// modifier, pinned, pointer, generic instantiation) down to a class or value-type token.
        /// Primitives and arrays of any element type return a fixed core-library name without
        /// inspecting the element. Generic variables and function pointers throw.
        /// </summary>
        private static string GetAssemblyRefNameTracked(this SigType sigType, HashSet<TypeDefOrRefToken> visitedTypes)
        {
            switch (sigType.Kind)
            {
                case SigTypeKind.Primitive:
                case SigTypeKind.Array:
                case SigTypeKind.SZArray:
                    return "System.Private.Corelib";
                case SigTypeKind.ByRef:
                    return sigType.GetByRefElement().GetAssemblyRefNameTracked(visitedTypes);
                case SigTypeKind.Class:
                case SigTypeKind.ValueType:
                    TypeDefOrRefToken typeToken = sigType.GetToken();
                    // The token is recorded before recursing, so a TypeSpec whose signature leads
                    // back to itself throws here.
                    if (!visitedTypes.Add(typeToken))
                        throw new CircularMetadataReferenceException($"We encountered the token {typeToken} circularly while looking up an assembly reference through a signature type.");
                    return typeToken.GetAssemblyRefNameTracked(visitedTypes);
                case SigTypeKind.CustomMod:
                    return sigType.GetCustomModTarget().GetAssemblyRefNameTracked(visitedTypes);
                case SigTypeKind.FunctionPointer:
                    throw new NotSupportedException("Function pointer types can't have doc ids.");
                case SigTypeKind.GenericInst:
                    // Only the generic type's own assembly is used; the type arguments are not
                    // inspected.
                    return sigType.GetGenericInstInfo().Type.GetAssemblyRefNameTracked(visitedTypes);
                case SigTypeKind.GenericVar:
                case SigTypeKind.GenericMethodVar:
                    throw new InvalidOperationException("We shouldn't have gotten here for generic vars");
                case SigTypeKind.Pinned:
                    return sigType.GetPinnedType().GetAssemblyRefNameTracked(visitedTypes);
                case SigTypeKind.Pointer:
                    return sigType.GetPointerElement().GetAssemblyRefNameTracked(visitedTypes);
                default:
                    throw new InvalidOperationException($"Unexpected sig type kind for assembly ref need: {sigType.Kind}");
            }
        }
        /// <summary>
        /// Seeds the set with the token itself before the tracked walk.
        /// </summary>
        [Obsolete("We need to only call tracked versions recursively")]
        public static string GetAssemblyRefName(this TypeDefOrRefToken typeToken)
        {
            return typeToken.GetAssemblyRefNameTracked(new HashSet<TypeDefOrRefToken>() { typeToken });
        }
        /// <summary>
        /// TypeDefs resolve to this module's assembly without the set; TypeRefs and TypeSpecs carry
        /// it on.
        /// </summary>
        private static string GetAssemblyRefNameTracked(this TypeDefOrRefToken typeToken, HashSet<TypeDefOrRefToken> visitedTypes)
        {
            if (typeToken.IsTypeDefToken)
                return typeToken.ToTypeDefRow().GetAssemblyRefName();
            else if (typeToken.IsTypeRefToken)
                return typeToken.ToTypeRefRow().GetAssemblyRefNameTracked(visitedTypes);
            else if (typeToken.IsTypeSpecToken)
                return typeToken.ToTypeSpecRow().GetAssemblyRefNameTracked(visitedTypes);
            else
                throw new InvalidOperationException($"Unexpected type token kind {typeToken}");
        }
        #endregion
        #region Canonical string generation for comparison
        /// <summary>
        /// Canonical text for comparing types by name. A TypeDef token whose Value is 0 gives
        /// "{null}" without reading any row. A token of none of the three kinds throws.
        /// </summary>
        public static string GetStringForComparison(this TypeDefOrRefToken typeToken)
        {
            if (typeToken.IsTypeDefToken)
            {
                if (typeToken.Value == 0)
                    return "{null}";
                return typeToken.ToTypeDefRow().GetStringForComparison();
            }
            else if (typeToken.IsTypeRefToken)
                return typeToken.ToTypeRefRow().GetStringForComparison();
            else if (typeToken.IsTypeSpecToken)
                return typeToken.ToTypeSpecRow().GetStringForComparison();

            throw new InvalidOperationException("Corrupt type token.");
        }
        /// <summary>
        /// Definitions compare by full name alone, with no assembly part.
        /// </summary>
        public static string GetStringForComparison(this TypeDefRow typeDef)
        {
            return typeDef.GetFullName();
        }
        /// <summary>
        /// References also use their full name, so a TypeDef and a TypeRef naming the same type
        /// give equal strings.
        /// </summary>
        public static string GetStringForComparison(this TypeRefRow typeRef)
        {
            return typeRef.GetFullName();
        }
        /// <summary>
        /// The spec's signature is decoded and compared in its signature form.
        /// </summary>
        public static string GetStringForComparison(this TypeSpecRow typeSpec)
        {
            SigType sigType = SignatureParser.DecodeSigType(typeSpec.Signature);
            return sigType.GetStringForComparison();
        }
        /// <summary>
        /// Arrays, by-refs, pointers, pinned and custom-modified types give their element or
        /// target's text, so int[], int&amp; and int* all give "System.Int32". Type generic
        /// parameters become "!" plus their index, e.g. "!0". Method generic parameters and
        /// function pointers throw.
        /// </summary>
        public static string GetStringForComparison(this SigType type)
        {
            switch (type.Kind)
            {
                case SigTypeKind.SZArray:
                case SigTypeKind.Array:
                    return type.GetArrayElement().GetStringForComparison();
                case SigTypeKind.ByRef:
                    return type.GetByRefElement().GetStringForComparison();
                case SigTypeKind.Class:
                case SigTypeKind.ValueType:
                    return type.GetToken().GetStringForComparison();
                case SigTypeKind.CustomMod:
                    return type.GetCustomModTarget().GetStringForComparison();
                case SigTypeKind.FunctionPointer:
                    throw new NotSupportedException("We don't expect to compare function pointer types");
                case SigTypeKind.GenericInst:
                    return type.GetGenericInstInfo().GetStringForComparison();
                case SigTypeKind.GenericMethodVar:
                    throw new InvalidOperationException("We shouldn't have gotten here for generic method vars");
                case SigTypeKind.GenericVar:
                    return $"!{type.GetGenericVarIndex()}";
                case SigTypeKind.Pinned:
                    return type.GetPinnedType().GetStringForComparison();
                case SigTypeKind.Pointer:
                    return type.GetPointerElement().GetStringForComparison();
                case SigTypeKind.Primitive:
                    return type.GetPrimitiveElement().GetStringForComparison();
                default:
                    throw new InvalidOperationException("Unknown sig type.");
            }
        }
        /// <summary>
        /// Turns the backtick-arity form into angle brackets holding each argument's comparison
        /// string. Example: "N.Outer`1.Inner" with argument System.String gives
        /// "N.Outer&lt;System.String&gt;.Inner". With no backtick the whole name is kept and the
        /// brackets are appended; no arguments gives "&lt;&gt;". Only the first backtick is
        /// rewritten.
        /// </summary>
        private static string GetStringForComparison(this GenericInstInfo genericInstantiation)
        {
            StringBuilder typeNameBuilder = new StringBuilder();
            string typeName = genericInstantiation.Type.GetStringForComparison();
            typeNameBuilder.Append(typeName);
            int tickLocation = typeName.IndexOf('`');
            // Searching for '.' starts after the backtick, so only a nesting separator that
            // follows the arity is found; with no backtick there is none. Example:
            // "N.Outer`1.Inner" gives tick 7 and nested 9.
            int nestedLocation = tickLocation < 0 ? -1 : typeName.IndexOf('.', tickLocation + 1);
            if (tickLocation >= 0)
                typeNameBuilder.Length = tickLocation;
            typeNameBuilder.Append("<");
            bool firstArg = true;
            foreach (var genericArg in genericInstantiation.GenericArgs)
            {
                // Commas go only between arguments, never before the first.
                if (firstArg)
                    firstArg = false;
                else
                    typeNameBuilder.Append(",");
                typeNameBuilder.Append(genericArg.GetStringForComparison());
            }
            typeNameBuilder.Append(">");
            if (nestedLocation >= 0)
            {
                typeNameBuilder.Append(typeName.Substring(nestedLocation));
            }
            return typeNameBuilder.ToString();
        }
        /// <summary>
        /// Maps each primitive element type to its System type name; any other element type throws
        /// NotSupportedException.
        /// </summary>
        private static string GetStringForComparison(this ElementType elementType)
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
        #endregion
        #region Generic params
        /// <summary>
        /// Reads a type's or method's generic parameters from the Skimmer's lookup and sorts them
        /// by Number, so they come in position order 0, 1, ... whatever the table order.
        /// </summary>
        public static IEnumerable<GenericParamRow> GetGenericParams(this TypeOrMethodDefToken token)
        {
            var db = token.Skimmer;
            var lookup = db.GetGenericParamsLookup();
            return lookup[token].OrderBy(p => p.Number);
        }
        /// <summary>
        /// Converts to the shared TypeOrMethodDef token form so methods and types use the same
        /// lookup.
        /// </summary>
        public static IEnumerable<GenericParamRow> GetGenericParams(this MethodDefToken methodDef)
        {
            return methodDef.ToTypeOrMethodDefToken().GetGenericParams();
        }
        public static IEnumerable<GenericParamRow> GetGenericParams(this MethodDefRow methodDef)
        {
            return methodDef.RowToken.GetGenericParams();
        }
        /// <summary>
        /// Same conversion for a type definition token.
        /// </summary>
        public static IEnumerable<GenericParamRow> GetGenericParams(this TypeDefToken typeDef)
        {
            return typeDef.ToTypeOrMethodDefToken().GetGenericParams();
        }
        public static IEnumerable<GenericParamRow> GetGenericParams(this TypeDefRow typeDef)
        {
            return typeDef.RowToken.GetGenericParams();
        }
        #endregion
        #region Generic parameter constraints info
        /// <summary>
        /// Gives the constraint tokens stored for a generic parameter in the Skimmer's lookup, in
        /// the lookup's order.
        /// </summary>
        public static IEnumerable<TypeDefOrRefToken> GetConstraints(this GenericParamToken genericParam)
        {
            var db = genericParam.Skimmer;
            var lookup = db.GetConstraintsLookup();
            return lookup[genericParam];
        }
        public static IEnumerable<TypeDefOrRefToken> GetConstraints(this GenericParamRow genericParam)
        {
            return genericParam.RowToken.GetConstraints();
        }
        #endregion
        #region Enumeration info
        /// <summary>
        /// True when at least one method named ".ctor" passes the member-only access check. On an
        /// unsealed type a protected constructor counts. Static constructors are named ".cctor" and
        /// never match.
        /// </summary>
        public static bool HasAccessibleConstructors(this TypeDefRow typeDef)
        {
            return typeDef.EnumeratePubliclyAccessibleMethodsWithoutParent().Where(m => m.Name.ToString() == ".ctor").Any();
        }
        /// <summary>
        /// Recognises an enum when its base type's comparison string is "System.Enum". The
        /// underlying primitive is then read from the signature of the type's "value__" field.
        /// underlyingType is ElementType.End whenever false is returned. A non-primitive field
        /// signature throws.
        /// </summary>
        public static bool IsEnum(this TypeDefRow typeDef, out ElementType underlyingType)
        {
            underlyingType = ElementType.End;
            if (!typeDef.Extends.IsActuallySystemEnum())
            {
                return false;
            }

            var fieldRow = typeDef.GetEnumValueField();
            var sigType = SignatureParser.DecodeFieldSig(fieldRow.Signature);
            if (sigType.Kind != SigTypeKind.Primitive)
                throw new InvalidOperationException("Enum underlying type not primitive");
            underlyingType = sigType.GetPrimitiveElement();
            return true;
        }
        #endregion
        #region ValueType information
        /// <summary>
        /// A type counts as a struct when its direct base is named System.ValueType; an enum's base
        /// is System.Enum, so enums are not counted.
        /// </summary>
        public static bool IsStruct(this TypeDefRow typeDef)
        {
            return typeDef.Extends.IsActuallySystemValueType();
        }
        #endregion
        #region Utility methods
        /// <summary>
        /// Single throws unless exactly one field is named "value__", so a type with none or
        /// several fails instead of picking one.
        /// </summary>
        static FieldRow GetEnumValueField(this TypeDefRow typeDef)
        {
            return typeDef
                .EnumerateFields()
                .Select(f => new { fieldRowToken = f, row = f.GetRow() })
                .Where(c => c.row.Name.ToString() == "value__")
                .Select(c => c.row)
                .Single();
        }
        /// <summary>
        /// Compares by name only, so a type named System.Enum from any assembly matches.
        /// </summary>
        public static bool IsActuallySystemEnum(this TypeDefOrRefToken typeToken)
        {
            return typeToken.GetStringForComparison() == "System.Enum";
        }
        /// <summary>
        /// Compares by name only, like IsActuallySystemEnum.
        /// </summary>
        public static bool IsActuallySystemValueType(this TypeDefOrRefToken typeToken)
        {
            return typeToken.GetStringForComparison() == "System.ValueType";
        }
        #endregion
        #region Interface info
        /// <summary>
        /// Tests only the class-semantics part of the type flags.
        /// </summary>
        public static bool IsInterface(this TypeDefRow typeDef)
        {
            return typeDef.Flags.ClassSemantics == TypeClassSemantics.Interface;
        }
        #endregion
    }
}
