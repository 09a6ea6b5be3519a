/*
 * Finds every place in a module's metadata that refers to a given token. It scans the tables
 * exposed by MDSkimmer, compares each row's reference columns with the target token (converted to
 * that column's coded form where needed), and yields a FindMatch naming the table, row and column.
 * Every FindToken overload is a lazy iterator, so no table is read until the caller enumerates the
 * result, and enumerating again repeats the table scans. Most overloads also consult an index of
 * raw tokens found in method IL, and the TypeDef, TypeRef and TypeSpec overloads also consult an
 * index of type tokens found in decoded signatures. Both indexes are built at most once per
 * instance through Lazy fields, using the skip-invalid setting passed to the constructor. Results
 * come in a fixed order: the MethodDef entry-point match first, then table matches in scan order,
 * then IL matches, then signature matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seltavex.Metadata
{
    /// <summary>
    /// Holds one MDSkimmer plus two lazily built reverse indexes. The per-token overloads differ
    /// only in which tables and columns they scan, so adding a new reference column means adding a
    /// loop to every overload whose token kind can appear in it.
    /// </summary>
    public class TokenFinder
    {
        /// <summary>
        /// Source of every table row, the entry point and method IL. It is read both by the
        /// per-call table scans and by the two index builders.
        /// </summary>
        private readonly MDSkimmer _Skimmer;
        /// <summary>
        /// Skip-invalid flag used only when building the IL and signature indexes. The per-call
        /// table scans instead use the skipInvalid argument of each FindToken call, so the two
        /// parts of one search can filter rows differently.
        /// </summary>
        private readonly bool _SkipInvalid;
        /// <summary>
        /// Maps a raw IL token value to the set of IL sites that use it. It is built by
        /// InitializeTokenLookup on first access to Value, which for this Lazy constructor happens
        /// once even under concurrent callers.
        /// </summary>
        private Lazy<Dictionary<uint, HashSet<FindMatch>>> _TokenInILLookup;
        /// <summary>
        /// Maps a TypeDefOrRef token to the signature-owning rows whose decoded signatures mention
        /// it. It is built by InitializeTokenInSigLookup on first access and then reused by every
        /// later TypeDef, TypeRef or TypeSpec search.
        /// </summary>
        private Lazy<Dictionary<TypeDefOrRefToken, HashSet<FindMatch>>> _TokenInSigLookup;

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(ModuleToken token, bool skipInvalid = false)
        {
            // Converted once, before the loop, into the ResolutionScope coded form, so each
            // TypeRef row's ResolutionScope column is compared like with like. The same pattern of
            // converting first and then scanning recurs in every overload below.
            var resolutionScope = token.ToResolutionScopeToken();
            foreach (var row in _Skimmer.GetTypeRefs(skipInvalid))
            {
                if (ResolutionScopeToken.FastEquals(row.ResolutionScope, resolutionScope))
                {
                    // A match records the referencing table, the row's token value and the column
                    // name as a string. The column name is what tells two matches on the same row
                    // apart.
                    yield return FindMatch.FromTable(TableIndex.TypeRef, row.RowToken.Value, "ResolutionScope");
                }
            }

            // A module can carry custom attributes, so CustomAttribute rows whose Parent is this
            // module are reported as well.
            var hasCustomAttribute = token.ToHasCustomAttributeToken();
            foreach (var row in _Skimmer.GetCustomAttributes(skipInvalid))
            {
                if (HasCustomAttributeToken.FastEquals(row.Parent, hasCustomAttribute))
                {
                    yield return FindMatch.FromTable(TableIndex.CustomAttribute, row.RowToken.Value, "Parent");
                }
            }

            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(TypeRefToken token, bool skipInvalid = false)
        {
            // A TypeRef can be the scope of a nested TypeRef, which is why the TypeRef table's
            // ResolutionScope column is scanned first.
            var resolutionScope = token.ToResolutionScopeToken();
            foreach (var row in _Skimmer.GetTypeRefs(skipInvalid))
            {
                if (ResolutionScopeToken.FastEquals(row.ResolutionScope, resolutionScope))
                {
                    yield return FindMatch.FromTable(TableIndex.TypeRef, row.RowToken.Value, "ResolutionScope");
                }
            }

            // This one TypeDefOrRef conversion is reused for the Extends, Interface, EventType and
            // Constraint columns, since all four store the same coded form.
            var typeDefOrRef = token.ToTypeDefOrRefToken();
            foreach (var row in _Skimmer.GetTypeDefs(skipInvalid))
            {
                if (TypeDefOrRefToken.FastEquals(row.Extends, typeDefOrRef))
                {
                    yield return FindMatch.FromTable(TableIndex.TypeDef, row.RowToken.Value, "Extends");
                }
            }

            // InterfaceImpl rows whose Interface column names this TypeRef mark types that
            // implement the referenced interface.
            foreach (var row in _Skimmer.GetInterfaceImpls(skipInvalid))
            {
                if (TypeDefOrRefToken.FastEquals(row.Interface, typeDefOrRef))
                {
                    yield return FindMatch.FromTable(TableIndex.InterfaceImpl, row.RowToken.Value, "Interface");
                }
            }

            // MemberRef rows whose Class is this TypeRef are members accessed through the
            // referenced type.
            var memberRefParent = token.ToMemberRefParentToken();
            foreach (var row in _Skimmer.GetMemberRefs(skipInvalid))
            {
                if (MemberRefParentToken.FastEquals(row.Class, memberRefParent))
                {
                    yield return FindMatch.FromTable(TableIndex.MemberRef, row.RowToken.Value, "Class");
                }
            }
            // Custom attributes placed on the TypeRef row itself are matched through their Parent
            // column.
            var hasCustomAttribute = token.ToHasCustomAttributeToken();
            foreach (var row in _Skimmer.GetCustomAttributes(skipInvalid))
            {
                if (HasCustomAttributeToken.FastEquals(row.Parent, hasCustomAttribute))
                {
                    yield return FindMatch.FromTable(TableIndex.CustomAttribute, row.RowToken.Value, "Parent");
                }
            }

            // Events whose declared handler type is this TypeRef are matched through EventType.
            foreach (var row in _Skimmer.GetEvents(skipInvalid))
            {
                if (TypeDefOrRefToken.FastEquals(row.EventType, typeDefOrRef))
                {
                    yield return FindMatch.FromTable(TableIndex.Event, row.RowToken.Value, "EventType");
                }
            }

            // Generic parameters constrained to this TypeRef are matched through the Constraint
            // column of GenericParamConstraint.
            foreach (var row in _Skimmer.GetGenericParamConstraints(skipInvalid))
            {
                if (TypeDefOrRefToken.FastEquals(row.Constraint, typeDefOrRef))
                {
                    yield return FindMatch.FromTable(TableIndex.GenericParamConstraint, row.RowToken.Value, "Constraint");
                }
            }

            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;

            // Signature search runs last, after the IL results. Only the three overloads for
            // type-like tokens (TypeRef, TypeDef, TypeSpec) query the signature index, because it
            // is keyed only by TypeDefOrRef tokens.
            foreach (var item in FindTokenInSig(token.ToTypeDefOrRefToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(TypeDefToken token, bool skipInvalid = false)
        {
            // A TypeDef is referenced from more tables than any other kind here. The Extends loop
            // finds derived types defined in the same module.
            var typeDefOrRef = token.ToTypeDefOrRefToken();
            foreach (var row in _Skimmer.GetTypeDefs(skipInvalid))
            {
                if (TypeDefOrRefToken.FastEquals(row.Extends, typeDefOrRef))
                {
                    yield return FindMatch.FromTable(TableIndex.TypeDef, row.RowToken.Value, "Extends");
                }
            }

            // The raw TypeDef token is compared directly against columns that store a plain
            // TypeDef index, with no coded-index conversion.
            var typeDef = token;
            // Both columns are checked on every row, so one InterfaceImpl row yields two matches
            // when a type lists itself as its own interface.
            foreach (var row in _Skimmer.GetInterfaceImpls(skipInvalid))
            {
                if (TypeDefToken.FastEquals(row.Class, typeDef))
                {
                    yield return FindMatch.FromTable(TableIndex.InterfaceImpl, row.RowToken.Value, "Class");
                }
                // The Interface column holds a coded TypeDefOrRef, so it is compared against the
                // converted token rather than the raw TypeDef.
                if (TypeDefOrRefToken.FastEquals(row.Interface, typeDefOrRef))
                {
                    yield return FindMatch.FromTable(TableIndex.InterfaceImpl, row.RowToken.Value, "Interface");
                }
            }

            // MemberRef rows may point at a TypeDef as their Class, so this covers member
            // references through a locally defined type.
            var memberRefParent = token.ToMemberRefParentToken();
            foreach (var row in _Skimmer.GetMemberRefs(skipInvalid))
            {
                if (MemberRefParentToken.FastEquals(row.Class, memberRefParent))
                {
                    yield return FindMatch.FromTable(TableIndex.MemberRef, row.RowToken.Value, "Class");
                }
            }

            // Custom attributes attached directly to the type definition are found through their
            // Parent column.
            var hasCustomAttribute = token.ToHasCustomAttributeToken();
            foreach (var row in _Skimmer.GetCustomAttributes(skipInvalid))
            {
                if (HasCustomAttributeToken.FastEquals(row.Parent, hasCustomAttribute))
                {
                    yield return FindMatch.FromTable(TableIndex.CustomAttribute, row.RowToken.Value, "Parent");
                }
            }

            // DeclSecurity rows whose Parent is this type represent declarative security attached
            // to it.
            var hasDeclSecurity = token.ToHasDeclSecurityToken();
            foreach (var row in _Skimmer.GetDeclSecuritys(skipInvalid))
            {
                if (HasDeclSecurityToken.FastEquals(row.Parent, hasDeclSecurity))
                {
                    yield return FindMatch.FromTable(TableIndex.DeclSecurity, row.RowToken.Value, "Parent");
                }
            }

            // At most the rows whose Parent equals this type are reported. The scan still visits
            // every ClassLayout row.
            foreach (var row in _Skimmer.GetClassLayouts(skipInvalid))
            {
                if (TypeDefToken.FastEquals(row.Parent, typeDef))
                {
                    yield return FindMatch.FromTable(TableIndex.ClassLayout, row.RowToken.Value, "Parent");
                }
            }

            // An EventMap row ties a type to its run of events. Here it is matched through its
            // Parent, not through the event list.
            foreach (var row in _Skimmer.GetEventMaps(skipInvalid))
            {
                if (TypeDefToken.FastEquals(row.Parent, typeDef))
                {
                    yield return FindMatch.FromTable(TableIndex.EventMap, row.RowToken.Value, "Parent");
                }
            }

            // Same EventType check as for TypeRef, because an event's handler type may also be
            // defined in this module.
            foreach (var row in _Skimmer.GetEvents(skipInvalid))
            {
                if (TypeDefOrRefToken.FastEquals(row.EventType, typeDefOrRef))
                {
                    yield return FindMatch.FromTable(TableIndex.Event, row.RowToken.Value, "EventType");
                }
            }

            // PropertyMap rows are matched through their Parent, parallel to the EventMap scan
            // above.
            foreach (var row in _Skimmer.GetPropertyMaps(skipInvalid))
            {
                if (TypeDefToken.FastEquals(row.Parent, typeDef))
                {
                    yield return FindMatch.FromTable(TableIndex.PropertyMap, row.RowToken.Value, "Parent");
                }
            }

            // Only the MethodImpl Class column is checked here. The body and declaration columns
            // hold method tokens and are searched by the method overloads.
            foreach (var row in _Skimmer.GetMethodImpls(skipInvalid))
            {
                if (TypeDefToken.FastEquals(row.Class, typeDef))
                {
                    yield return FindMatch.FromTable(TableIndex.MethodImpl, row.RowToken.Value, "Class");
                }
            }

            // A NestedClass row can match on either side: once as the nested type and once as its
            // enclosing type.
            foreach (var row in _Skimmer.GetNestedClasses(skipInvalid))
            {
                if (TypeDefToken.FastEquals(row.NestedClass, typeDef))
                {
                    yield return FindMatch.FromTable(TableIndex.NestedClass, row.RowToken.Value, "NestedClass");
                }
                // The enclosing-class check is independent of the nested-class check, so a type
                // nested in itself would produce both matches from a single row.
                if (TypeDefToken.FastEquals(row.EnclosingClass, typeDef))
                {
                    yield return FindMatch.FromTable(TableIndex.NestedClass, row.RowToken.Value, "EnclosingClass");
                }
            }

            // GenericParam Owner uses the TypeOrMethodDef coded form, distinct from TypeDefOrRef,
            // which is why a separate conversion is needed here.
            var typeOrMethodDef = token.ToTypeOrMethodDefToken();
            foreach (var row in _Skimmer.GetGenericParams(skipInvalid))
            {
                if (TypeOrMethodDefToken.FastEquals(row.Owner, typeOrMethodDef))
                {
                    yield return FindMatch.FromTable(TableIndex.GenericParam, row.RowToken.Value, "Owner");
                }
            }

            // Constraint matching uses the TypeDefOrRef form, because a constraint can name a type
            // defined in this module.
            foreach (var row in _Skimmer.GetGenericParamConstraints(skipInvalid))
            {
                if (TypeDefOrRefToken.FastEquals(row.Constraint, typeDefOrRef))
                {
                    yield return FindMatch.FromTable(TableIndex.GenericParamConstraint, row.RowToken.Value, "Constraint");
                }
            }

            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;

            // For a TypeDef, signature hits cover fields, methods, locals and specs whose decoded
            // types name it as a class or value type.
            foreach (var item in FindTokenInSig(token.ToTypeDefOrRefToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(FieldToken token, bool skipInvalid = false)
        {
            // FieldListStart matches only the TypeDef row whose field run begins exactly at this
            // field. For example, if row 3 starts at field 10 and row 4 at field 14, searching
            // field 12 gives no FieldListStart match, while searching field 10 gives row 3.
            var field = token;
            foreach (var row in _Skimmer.GetTypeDefs(skipInvalid))
            {
                if (FieldToken.FastEquals(row.FieldListStart, field))
                {
                    yield return FindMatch.FromTable(TableIndex.TypeDef, row.RowToken.Value, "FieldListStart");
                }
            }

            // Constant rows whose Parent is this field hold its default value. The HasConstant
            // form is shared with Param and Property.
            var hasConstant = token.ToHasConstantToken();
            foreach (var row in _Skimmer.GetConstants(skipInvalid))
            {
                if (HasConstantToken.FastEquals(row.Parent, hasConstant))
                {
                    yield return FindMatch.FromTable(TableIndex.Constant, row.RowToken.Value, "Parent");
                }
            }

            // Custom attributes applied to the field are matched through their Parent column.
            var hasCustomAttribute = token.ToHasCustomAttributeToken();
            foreach (var row in _Skimmer.GetCustomAttributes(skipInvalid))
            {
                if (HasCustomAttributeToken.FastEquals(row.Parent, hasCustomAttribute))
                {
                    yield return FindMatch.FromTable(TableIndex.CustomAttribute, row.RowToken.Value, "Parent");
                }
            }

            // FieldMarshal rows whose Parent is this field describe its marshalling. The same
            // coded form is reused by the Param overload.
            var hasFieldMarshal = token.ToHasFieldMarshalToken();
            foreach (var row in _Skimmer.GetFieldMarshals(skipInvalid))
            {
                if (HasFieldMarshalToken.FastEquals(row.Parent, hasFieldMarshal))
                {
                    yield return FindMatch.FromTable(TableIndex.FieldMarshal, row.RowToken.Value, "Parent");
                }
            }

            // FieldLayout stores a plain Field index, so the unconverted token is compared.
            foreach (var row in _Skimmer.GetFieldLayouts(skipInvalid))
            {
                if (FieldToken.FastEquals(row.Field, field))
                {
                    yield return FindMatch.FromTable(TableIndex.FieldLayout, row.RowToken.Value, "Field");
                }
            }

            // ImplMap rows forward a member to native code. A field can appear here through the
            // MemberForwarded coded form.
            var memberForwarded = token.ToMemberForwardedToken();
            foreach (var row in _Skimmer.GetImplMaps(skipInvalid))
            {
                if (MemberForwardedToken.FastEquals(row.MemberForwarded, memberForwarded))
                {
                    yield return FindMatch.FromTable(TableIndex.ImplMap, row.RowToken.Value, "MemberForwarded");
                }
            }

            // FieldRVA rows point a field at initial data. They are compared with the plain field
            // token, like FieldLayout.
            foreach (var row in _Skimmer.GetFieldRVAs(skipInvalid))
            {
                if (FieldToken.FastEquals(row.Field, field))
                {
                    yield return FindMatch.FromTable(TableIndex.FieldRVA, row.RowToken.Value, "Field");
                }
            }

            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(MethodDefToken token, bool skipInvalid = false)
        {
            // The entry point is optional. When it is present and equals this method, a single
            // entry-point match is yielded before any table results.
            if (_Skimmer.EntryPoint.HasValue && MethodDefToken.FastEquals(_Skimmer.EntryPoint.Value, token))
            {
                yield return FindMatch.FromEntryPoint();
            }

            var methodDef = token;
            // MethodListStart follows the same start-of-run rule as FieldListStart: methods inside
            // a type's run, other than the first one, produce no match here.
            foreach (var row in _Skimmer.GetTypeDefs(skipInvalid))
            {
                if (MethodDefToken.FastEquals(row.MethodListStart, methodDef))
                {
                    yield return FindMatch.FromTable(TableIndex.TypeDef, row.RowToken.Value, "MethodListStart");
                }
            }

            // MemberRef Class can be a MethodDef, which the format allows for vararg call sites,
            // so the MemberRefParent form is compared.
            var memberRefParent = token.ToMemberRefParentToken();
            foreach (var row in _Skimmer.GetMemberRefs(skipInvalid))
            {
                if (MemberRefParentToken.FastEquals(row.Class, memberRefParent))
                {
                    yield return FindMatch.FromTable(TableIndex.MemberRef, row.RowToken.Value, "Class");
                }
            }

            // Two conversions are prepared up front because each CustomAttribute row is checked
            // both as an attribute target and as an attribute type.
            var hasCustomAttribute = token.ToHasCustomAttributeToken();
            var customAttributeType = token.ToCustomAttributeTypeToken();
            foreach (var row in _Skimmer.GetCustomAttributes(skipInvalid))
            {
                if (HasCustomAttributeToken.FastEquals(row.Parent, hasCustomAttribute))
                {
                    yield return FindMatch.FromTable(TableIndex.CustomAttribute, row.RowToken.Value, "Parent");
                }
                // The Type column of a CustomAttribute names the attribute's constructor, so a
                // constructor method matches here, possibly on the same row as a Parent match.
                if (CustomAttributeTypeToken.FastEquals(row.Type, customAttributeType))
                {
                    yield return FindMatch.FromTable(TableIndex.CustomAttribute, row.RowToken.Value, "Type");
                }
            }

            // Declarative security attached to the method is found through DeclSecurity Parent.
            var hasDeclSecurity = token.ToHasDeclSecurityToken();
            foreach (var row in _Skimmer.GetDeclSecuritys(skipInvalid))
            {
                if (HasDeclSecurityToken.FastEquals(row.Parent, hasDeclSecurity))
                {
                    yield return FindMatch.FromTable(TableIndex.DeclSecurity, row.RowToken.Value, "Parent");
                }
            }

            // MethodSemantics rows link accessors such as getters, setters, adders and removers to
            // their property or event. The Method column is a plain MethodDef index.
            foreach (var row in _Skimmer.GetMethodSemanticses(skipInvalid))
            {
                if (MethodDefToken.FastEquals(row.Method, methodDef))
                {
                    yield return FindMatch.FromTable(TableIndex.MethodSemantics, row.RowToken.Value, "Method");
                }
            }

            // MethodDefOrRef is used for both MethodImpl columns and for MethodSpec.Method. It is
            // converted once and reused.
            var methodDefOrRef = token.ToMethodDefOrRefToken();
            foreach (var row in _Skimmer.GetMethodImpls(skipInvalid))
            {
                if (MethodDefOrRefToken.FastEquals(row.MethodBody, methodDefOrRef))
                {
                    yield return FindMatch.FromTable(TableIndex.MethodImpl, row.RowToken.Value, "MethodBody");
                }
                // The body and declaration columns are checked separately, so a row whose body and
                // declaration are the same method yields two matches.
                if (MethodDefOrRefToken.FastEquals(row.MethodDeclaration, methodDefOrRef))
                {
                    yield return FindMatch.FromTable(TableIndex.MethodImpl, row.RowToken.Value, "MethodDeclaration");
                }
            }

            // A MethodDef that is a P/Invoke stub is linked to its native import through
            // ImplMap.MemberForwarded.
            var memberForwarded = token.ToMemberForwardedToken();
            foreach (var row in _Skimmer.GetImplMaps(skipInvalid))
            {
                if (MemberForwardedToken.FastEquals(row.MemberForwarded, memberForwarded))
                {
                    yield return FindMatch.FromTable(TableIndex.ImplMap, row.RowToken.Value, "MemberForwarded");
                }
            }

            // Generic parameters owned by this method are found through the TypeOrMethodDef Owner
            // column.
            var typeOrMethodDef = token.ToTypeOrMethodDefToken();
            foreach (var row in _Skimmer.GetGenericParams(skipInvalid))
            {
                if (TypeOrMethodDefToken.FastEquals(row.Owner, typeOrMethodDef))
                {
                    yield return FindMatch.FromTable(TableIndex.GenericParam, row.RowToken.Value, "Owner");
                }
            }

            // MethodSpec rows instantiate a generic method. Those naming this method in their
            // Method column are reported.
            foreach (var row in _Skimmer.GetMethodSpecs(skipInvalid))
            {
                if (MethodDefOrRefToken.FastEquals(row.Method, methodDefOrRef))
                {
                    yield return FindMatch.FromTable(TableIndex.MethodSpec, row.RowToken.Value, "Method");
                }
            }

            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(ParamToken token, bool skipInvalid = false)
        {
            // ParamListStart matches only the MethodDef whose parameter run begins at this Param
            // row, following the same start-of-run rule as fields and methods.
            var param = token;
            foreach (var row in _Skimmer.GetMethodDefs(skipInvalid))
            {
                if (ParamToken.FastEquals(row.ParamListStart, param))
                {
                    yield return FindMatch.FromTable(TableIndex.MethodDef, row.RowToken.Value, "ParamListStart");
                }
            }

            // A Param can carry a default value, found through the Constant table's Parent.
            var hasConstant = token.ToHasConstantToken();
            foreach (var row in _Skimmer.GetConstants(skipInvalid))
            {
                if (HasConstantToken.FastEquals(row.Parent, hasConstant))
                {
                    yield return FindMatch.FromTable(TableIndex.Constant, row.RowToken.Value, "Parent");
                }
            }

            // Custom attributes placed on the parameter are matched through their Parent column.
            var hasCustomAttribute = token.ToHasCustomAttributeToken();
            foreach (var row in _Skimmer.GetCustomAttributes(skipInvalid))
            {
                if (HasCustomAttributeToken.FastEquals(row.Parent, hasCustomAttribute))
                {
                    yield return FindMatch.FromTable(TableIndex.CustomAttribute, row.RowToken.Value, "Parent");
                }
            }

            // Parameter marshalling lives in FieldMarshal, sharing the HasFieldMarshal coded form
            // with fields.
            var hasFieldMarshal = token.ToHasFieldMarshalToken();
            foreach (var row in _Skimmer.GetFieldMarshals(skipInvalid))
            {
                if (HasFieldMarshalToken.FastEquals(row.Parent, hasFieldMarshal))
                {
                    yield return FindMatch.FromTable(TableIndex.FieldMarshal, row.RowToken.Value, "Parent");
                }
            }

            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(InterfaceImplToken token, bool skipInvalid = false)
        {
            // An InterfaceImpl row can only be referenced as a custom attribute target, plus
            // whatever the IL index holds for its raw value.
            var hasCustomAttribute = token.ToHasCustomAttributeToken();
            foreach (var row in _Skimmer.GetCustomAttributes(skipInvalid))
            {
                if (HasCustomAttributeToken.FastEquals(row.Parent, hasCustomAttribute))
                {
                    yield return FindMatch.FromTable(TableIndex.CustomAttribute, row.RowToken.Value, "Parent");
                }
            }

            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(MemberRefToken token, bool skipInvalid = false)
        {
            // A MemberRef is checked both as an attribute target and as an attribute constructor,
            // mirroring the MethodDef overload.
            var hasCustomAttribute = token.ToHasCustomAttributeToken();
            var customAttributeType = token.ToCustomAttributeTypeToken();
            foreach (var row in _Skimmer.GetCustomAttributes(skipInvalid))
            {
                if (HasCustomAttributeToken.FastEquals(row.Parent, hasCustomAttribute))
                {
                    yield return FindMatch.FromTable(TableIndex.CustomAttribute, row.RowToken.Value, "Parent");
                }
                // Attributes whose constructor is defined in another module reach it through this
                // Type column.
                if (CustomAttributeTypeToken.FastEquals(row.Type, customAttributeType))
                {
                    yield return FindMatch.FromTable(TableIndex.CustomAttribute, row.RowToken.Value, "Type");
                }
            }

            // A MemberRef can stand on either side of a MethodImpl override and can be the generic
            // method in a MethodSpec, so all three columns use the MethodDefOrRef form.
            var methodDefOrRef = token.ToMethodDefOrRefToken();
            foreach (var row in _Skimmer.GetMethodImpls(skipInvalid))
            {
                if (MethodDefOrRefToken.FastEquals(row.MethodBody, methodDefOrRef))
                {
                    yield return FindMatch.FromTable(TableIndex.MethodImpl, row.RowToken.Value, "MethodBody");
                }
                if (MethodDefOrRefToken.FastEquals(row.MethodDeclaration, methodDefOrRef))
                {
                    yield return FindMatch.FromTable(TableIndex.MethodImpl, row.RowToken.Value, "MethodDeclaration");
                }
            }

            // MethodSpec rows instantiating this external generic method are matched here.
            foreach (var row in _Skimmer.GetMethodSpecs(skipInvalid))
            {
                if (MethodDefOrRefToken.FastEquals(row.Method, methodDefOrRef))
                {
                    yield return FindMatch.FromTable(TableIndex.MethodSpec, row.RowToken.Value, "Method");
                }
            }

            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(ConstantToken token, bool skipInvalid = false)
        {
            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(CustomAttributeToken token, bool skipInvalid = false)
        {
            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(FieldMarshalToken token, bool skipInvalid = false)
        {
            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(DeclSecurityToken token, bool skipInvalid = false)
        {
            // DeclSecurity rows can themselves carry custom attributes. Beyond the IL index, that
            // is the only place this token is searched.
            var hasCustomAttribute = token.ToHasCustomAttributeToken();
            foreach (var row in _Skimmer.GetCustomAttributes(skipInvalid))
            {
                if (HasCustomAttributeToken.FastEquals(row.Parent, hasCustomAttribute))
                {
                    yield return FindMatch.FromTable(TableIndex.CustomAttribute, row.RowToken.Value, "Parent");
                }
            }

            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(ClassLayoutToken token, bool skipInvalid = false)
        {
            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(FieldLayoutToken token, bool skipInvalid = false)
        {
            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(StandAloneSigToken token, bool skipInvalid = false)
        {
            // A StandAloneSig is matched only as a custom attribute target in the tables. Its uses
            // as a local or calli signature show up through the IL index.
            var hasCustomAttribute = token.ToHasCustomAttributeToken();
            foreach (var row in _Skimmer.GetCustomAttributes(skipInvalid))
            {
                if (HasCustomAttributeToken.FastEquals(row.Parent, hasCustomAttribute))
                {
                    yield return FindMatch.FromTable(TableIndex.CustomAttribute, row.RowToken.Value, "Parent");
                }
            }

            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(EventMapToken token, bool skipInvalid = false)
        {
            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(EventToken token, bool skipInvalid = false)
        {
            // Events are searched as attribute targets, as list starts in EventMap, and as
            // associations in MethodSemantics.
            var hasCustomAttribute = token.ToHasCustomAttributeToken();
            foreach (var row in _Skimmer.GetCustomAttributes(skipInvalid))
            {
                if (HasCustomAttributeToken.FastEquals(row.Parent, hasCustomAttribute))
                {
                    yield return FindMatch.FromTable(TableIndex.CustomAttribute, row.RowToken.Value, "Parent");
                }
            }

            // EventListStart matches only the EventMap row whose run starts at this event, not
            // every map containing it.
            var eventToken = token;
            foreach (var row in _Skimmer.GetEventMaps(skipInvalid))
            {
                if (EventToken.FastEquals(row.EventListStart, eventToken))
                {
                    yield return FindMatch.FromTable(TableIndex.EventMap, row.RowToken.Value, "EventListStart");
                }
            }

            // The HasSemantics form is shared with properties, so the accessor rows for this event
            // are found through Association.
            var hasSemantics = token.ToHasSemanticsToken();
            foreach (var row in _Skimmer.GetMethodSemanticses(skipInvalid))
            {
                if (HasSemanticsToken.FastEquals(row.Association, hasSemantics))
                {
                    yield return FindMatch.FromTable(TableIndex.MethodSemantics, row.RowToken.Value, "Association");
                }
            }

            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(PropertyMapToken token, bool skipInvalid = false)
        {
            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(PropertyToken token, bool skipInvalid = false)
        {
            // A property can have a default value, found through Constant Parent like fields and
            // params.
            var hasConstant = token.ToHasConstantToken();
            foreach (var row in _Skimmer.GetConstants(skipInvalid))
            {
                if (HasConstantToken.FastEquals(row.Parent, hasConstant))
                {
                    yield return FindMatch.FromTable(TableIndex.Constant, row.RowToken.Value, "Parent");
                }
            }

            var hasCustomAttribute = token.ToHasCustomAttributeToken();
            foreach (var row in _Skimmer.GetCustomAttributes(skipInvalid))
            {
                if (HasCustomAttributeToken.FastEquals(row.Parent, hasCustomAttribute))
                {
                    yield return FindMatch.FromTable(TableIndex.CustomAttribute, row.RowToken.Value, "Parent");
                }
            }

            // PropertyListStart follows the same start-of-run rule as EventListStart.
            var propertyToken = token;
            foreach (var row in _Skimmer.GetPropertyMaps(skipInvalid))
            {
                if (PropertyToken.FastEquals(row.PropertyListStart, propertyToken))
                {
                    yield return FindMatch.FromTable(TableIndex.PropertyMap, row.RowToken.Value, "PropertyListStart");
                }
            }

            // Accessor methods for this property are found through MethodSemantics Association.
            var hasSemantics = token.ToHasSemanticsToken();
            foreach (var row in _Skimmer.GetMethodSemanticses(skipInvalid))
            {
                if (HasSemanticsToken.FastEquals(row.Association, hasSemantics))
                {
                    yield return FindMatch.FromTable(TableIndex.MethodSemantics, row.RowToken.Value, "Association");
                }
            }

            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(MethodSemanticsToken token, bool skipInvalid = false)
        {
            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(MethodImplToken token, bool skipInvalid = false)
        {
            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(ModuleRefToken token, bool skipInvalid = false)
        {
            // A ModuleRef can scope TypeRefs and parent MemberRefs, so both columns are checked
            // with their own coded forms.
            var resolutionScope = token.ToResolutionScopeToken();
            foreach (var row in _Skimmer.GetTypeRefs(skipInvalid))
            {
                if (ResolutionScopeToken.FastEquals(row.ResolutionScope, resolutionScope))
                {
                    yield return FindMatch.FromTable(TableIndex.TypeRef, row.RowToken.Value, "ResolutionScope");
                }
            }

            var memberRefParent = token.ToMemberRefParentToken();
            foreach (var row in _Skimmer.GetMemberRefs(skipInvalid))
            {
                if (MemberRefParentToken.FastEquals(row.Class, memberRefParent))
                {
                    yield return FindMatch.FromTable(TableIndex.MemberRef, row.RowToken.Value, "Class");
                }
            }

            var hasCustomAttribute = token.ToHasCustomAttributeToken();
            foreach (var row in _Skimmer.GetCustomAttributes(skipInvalid))
            {
                if (HasCustomAttributeToken.FastEquals(row.Parent, hasCustomAttribute))
                {
                    yield return FindMatch.FromTable(TableIndex.CustomAttribute, row.RowToken.Value, "Parent");
                }
            }

            // ImplMap.ImportScope holds a plain ModuleRef index naming the native module that a
            // P/Invoke imports from.
            var moduleRef = token;
            foreach (var row in _Skimmer.GetImplMaps(skipInvalid))
            {
                if (ModuleRefToken.FastEquals(row.ImportScope, moduleRef))
                {
                    yield return FindMatch.FromTable(TableIndex.ImplMap, row.RowToken.Value, "ImportScope");
                }
            }

            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(TypeSpecToken token, bool skipInvalid = false)
        {
            // A TypeSpec is used wherever a TypeDefOrRef column appears, so the same four columns
            // are scanned as for TypeRef. The ResolutionScope scan is absent here.
            var typeDefOrRef = token.ToTypeDefOrRefToken();
            foreach (var row in _Skimmer.GetTypeDefs(skipInvalid))
            {
                if (TypeDefOrRefToken.FastEquals(row.Extends, typeDefOrRef))
                {
                    yield return FindMatch.FromTable(TableIndex.TypeDef, row.RowToken.Value, "Extends");
                }
            }

            foreach (var row in _Skimmer.GetInterfaceImpls(skipInvalid))
            {
                if (TypeDefOrRefToken.FastEquals(row.Interface, typeDefOrRef))
                {
                    yield return FindMatch.FromTable(TableIndex.InterfaceImpl, row.RowToken.Value, "Interface");
                }
            }

            var memberRefParent = token.ToMemberRefParentToken();
            foreach (var row in _Skimmer.GetMemberRefs(skipInvalid))
            {
                if (MemberRefParentToken.FastEquals(row.Class, memberRefParent))
                {
                    yield return FindMatch.FromTable(TableIndex.MemberRef, row.RowToken.Value, "Class");
                }
            }

            // Custom attributes on the TypeSpec row itself are matched through Parent.
            var hasCustomAttribute = token.ToHasCustomAttributeToken();
            foreach (var row in _Skimmer.GetCustomAttributes(skipInvalid))
            {
                if (HasCustomAttributeToken.FastEquals(row.Parent, hasCustomAttribute))
                {
                    yield return FindMatch.FromTable(TableIndex.CustomAttribute, row.RowToken.Value, "Parent");
                }
            }

            foreach (var row in _Skimmer.GetEvents(skipInvalid))
            {
                if (TypeDefOrRefToken.FastEquals(row.EventType, typeDefOrRef))
                {
                    yield return FindMatch.FromTable(TableIndex.Event, row.RowToken.Value, "EventType");
                }
            }

            foreach (var row in _Skimmer.GetGenericParamConstraints(skipInvalid))
            {
                if (TypeDefOrRefToken.FastEquals(row.Constraint, typeDefOrRef))
                {
                    yield return FindMatch.FromTable(TableIndex.GenericParamConstraint, row.RowToken.Value, "Constraint");
                }
            }

            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;

            // Signature hits for a TypeSpec are signatures whose decoded types yield this TypeSpec
            // as a class or value-type token.
            foreach (var item in FindTokenInSig(token.ToTypeDefOrRefToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(ImplMapToken token, bool skipInvalid = false)
        {
            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(FieldRVAToken token, bool skipInvalid = false)
        {
            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(AssemblyToken token, bool skipInvalid = false)
        {
            // The assembly row can carry custom attributes and declarative security. Both are
            // searched through their Parent columns.
            var hasCustomAttribute = token.ToHasCustomAttributeToken();
            foreach (var row in _Skimmer.GetCustomAttributes(skipInvalid))
            {
                if (HasCustomAttributeToken.FastEquals(row.Parent, hasCustomAttribute))
                {
                    yield return FindMatch.FromTable(TableIndex.CustomAttribute, row.RowToken.Value, "Parent");
                }
            }

            // DeclSecurity Parent uses the HasDeclSecurity form shared with TypeDef and MethodDef.
            var hasDeclSecurity = token.ToHasDeclSecurityToken();
            foreach (var row in _Skimmer.GetDeclSecuritys(skipInvalid))
            {
                if (HasDeclSecurityToken.FastEquals(row.Parent, hasDeclSecurity))
                {
                    yield return FindMatch.FromTable(TableIndex.DeclSecurity, row.RowToken.Value, "Parent");
                }
            }

            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(AssemblyProcessorToken token, bool skipInvalid = false)
        {
            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(AssemblyOSToken token, bool skipInvalid = false)
        {
            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(AssemblyRefToken token, bool skipInvalid = false)
        {
            // An AssemblyRef is the usual scope of external TypeRefs, so the ResolutionScope scan
            // is often this overload's largest source of matches.
            var resolutionScope = token.ToResolutionScopeToken();
            foreach (var row in _Skimmer.GetTypeRefs(skipInvalid))
            {
                if (ResolutionScopeToken.FastEquals(row.ResolutionScope, resolutionScope))
                {
                    yield return FindMatch.FromTable(TableIndex.TypeRef, row.RowToken.Value, "ResolutionScope");
                }
            }

            var hasCustomAttribute = token.ToHasCustomAttributeToken();
            foreach (var row in _Skimmer.GetCustomAttributes(skipInvalid))
            {
                if (HasCustomAttributeToken.FastEquals(row.Parent, hasCustomAttribute))
                {
                    yield return FindMatch.FromTable(TableIndex.CustomAttribute, row.RowToken.Value, "Parent");
                }
            }

            // AssemblyRefProcessor and AssemblyRefOS both store a plain AssemblyRef index, so the
            // raw token is reused for both loops.
            var assemblyRef = token;
            foreach (var row in _Skimmer.GetAssemblyRefProcessors(skipInvalid))
            {
                if (AssemblyRefToken.FastEquals(row.AssemblyRef, assemblyRef))
                {
                    yield return FindMatch.FromTable(TableIndex.AssemblyRefProcessor, row.RowToken.Value, "AssemblyRef");
                }
            }

            foreach (var row in _Skimmer.GetAssemblyRefOSs(skipInvalid))
            {
                if (AssemblyRefToken.FastEquals(row.AssemblyRef, assemblyRef))
                {
                    yield return FindMatch.FromTable(TableIndex.AssemblyRefOS, row.RowToken.Value, "AssemblyRef");
                }
            }

            // The Implementation coded form is shared with File and ExportedType. It covers
            // exported types and resources that live in the referenced assembly.
            var implementation = token.ToImplementationToken();
            foreach (var row in _Skimmer.GetExportedTypes(skipInvalid))
            {
                if (ImplementationToken.FastEquals(row.Implementation, implementation))
                {
                    yield return FindMatch.FromTable(TableIndex.ExportedType, row.RowToken.Value, "Implementation");
                }
            }

            // ManifestResource rows whose Implementation is this assembly reference are resources
            // stored in it.
            foreach (var row in _Skimmer.GetManifestResources(skipInvalid))
            {
                if (ImplementationToken.FastEquals(row.Implementation, implementation))
                {
                    yield return FindMatch.FromTable(TableIndex.ManifestResource, row.RowToken.Value, "Implementation");
                }
            }

            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(AssemblyRefProcessorToken token, bool skipInvalid = false)
        {
            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(AssemblyRefOSToken token, bool skipInvalid = false)
        {
            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(FileToken token, bool skipInvalid = false)
        {
            // A File row is searched as an attribute target and as the Implementation of exported
            // types and resources held in that file.
            var hasCustomAttribute = token.ToHasCustomAttributeToken();
            foreach (var row in _Skimmer.GetCustomAttributes(skipInvalid))
            {
                if (HasCustomAttributeToken.FastEquals(row.Parent, hasCustomAttribute))
                {
                    yield return FindMatch.FromTable(TableIndex.CustomAttribute, row.RowToken.Value, "Parent");
                }
            }

            // ExportedType and ManifestResource are checked with the same converted Implementation
            // token.
            var implementation = token.ToImplementationToken();
            foreach (var row in _Skimmer.GetExportedTypes(skipInvalid))
            {
                if (ImplementationToken.FastEquals(row.Implementation, implementation))
                {
                    yield return FindMatch.FromTable(TableIndex.ExportedType, row.RowToken.Value, "Implementation");
                }
            }

            foreach (var row in _Skimmer.GetManifestResources(skipInvalid))
            {
                if (ImplementationToken.FastEquals(row.Implementation, implementation))
                {
                    yield return FindMatch.FromTable(TableIndex.ManifestResource, row.RowToken.Value, "Implementation");
                }
            }

            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(ExportedTypeToken token, bool skipInvalid = false)
        {
            // An ExportedType can be the Implementation of another exported type, which is how
            // nested exported types point at their enclosing one.
            var hasCustomAttribute = token.ToHasCustomAttributeToken();
            foreach (var row in _Skimmer.GetCustomAttributes(skipInvalid))
            {
                if (HasCustomAttributeToken.FastEquals(row.Parent, hasCustomAttribute))
                {
                    yield return FindMatch.FromTable(TableIndex.CustomAttribute, row.RowToken.Value, "Parent");
                }
            }

            // The ExportedType table is scanned for rows that point back at this exported type.
            var implementation = token.ToImplementationToken();
            foreach (var row in _Skimmer.GetExportedTypes(skipInvalid))
            {
                if (ImplementationToken.FastEquals(row.Implementation, implementation))
                {
                    yield return FindMatch.FromTable(TableIndex.ExportedType, row.RowToken.Value, "Implementation");
                }
            }

            foreach (var row in _Skimmer.GetManifestResources(skipInvalid))
            {
                if (ImplementationToken.FastEquals(row.Implementation, implementation))
                {
                    yield return FindMatch.FromTable(TableIndex.ManifestResource, row.RowToken.Value, "Implementation");
                }
            }

            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(ManifestResourceToken token, bool skipInvalid = false)
        {
            // A ManifestResource has no incoming reference columns other than custom attribute
            // Parent.
            var hasCustomAttribute = token.ToHasCustomAttributeToken();
            foreach (var row in _Skimmer.GetCustomAttributes(skipInvalid))
            {
                if (HasCustomAttributeToken.FastEquals(row.Parent, hasCustomAttribute))
                {
                    yield return FindMatch.FromTable(TableIndex.CustomAttribute, row.RowToken.Value, "Parent");
                }
            }

            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(NestedClassToken token, bool skipInvalid = false)
        {
            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(GenericParamToken token, bool skipInvalid = false)
        {
            // A GenericParam is searched as an attribute target and as the owner of its
            // constraints.
            var hasCustomAttribute = token.ToHasCustomAttributeToken();
            foreach (var row in _Skimmer.GetCustomAttributes(skipInvalid))
            {
                if (HasCustomAttributeToken.FastEquals(row.Parent, hasCustomAttribute))
                {
                    yield return FindMatch.FromTable(TableIndex.CustomAttribute, row.RowToken.Value, "Parent");
                }
            }

            // GenericParamConstraint.Owner stores a plain GenericParam index, so the token is
            // compared unconverted.
            var owner = token;
            foreach (var row in _Skimmer.GetGenericParamConstraints(skipInvalid))
            {
                if (GenericParamToken.FastEquals(row.Owner, owner))
                {
                    yield return FindMatch.FromTable(TableIndex.GenericParamConstraint, row.RowToken.Value, "Owner");
                }
            }

            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(MethodSpecToken token, bool skipInvalid = false)
        {
            // A MethodSpec is matched as an attribute target. Its call sites are expected in the
            // IL index.
            var hasCustomAttribute = token.ToHasCustomAttributeToken();
            foreach (var row in _Skimmer.GetCustomAttributes(skipInvalid))
            {
                if (HasCustomAttributeToken.FastEquals(row.Parent, hasCustomAttribute))
                {
                    yield return FindMatch.FromTable(TableIndex.CustomAttribute, row.RowToken.Value, "Parent");
                }
            }

            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(GenericParamConstraintToken token, bool skipInvalid = false)
        {
            // A GenericParamConstraint can only be referenced as an attribute target, apart from
            // the IL index.
            var hasCustomAttribute = token.ToHasCustomAttributeToken();
            foreach (var row in _Skimmer.GetCustomAttributes(skipInvalid))
            {
                if (HasCustomAttributeToken.FastEquals(row.Parent, hasCustomAttribute))
                {
                    yield return FindMatch.FromTable(TableIndex.CustomAttribute, row.RowToken.Value, "Parent");
                }
            }

            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(StringToken token, bool skipInvalid = false)
        {
            // A string token is a #Strings heap offset, so it is compared against every name-like
            // column in the scanned tables. No IL or signature index is consulted for this kind.
            foreach (var row in _Skimmer.GetModules(skipInvalid))
            {
                if (StringToken.FastEquals(row.Name, token))
                {
                    yield return FindMatch.FromTable(TableIndex.Module, row.RowToken.Value, "Name");
                }
            }

            // Name and namespace are checked separately, so a row whose name and namespace share
            // one heap offset yields two matches.
            foreach (var row in _Skimmer.GetTypeRefs(skipInvalid))
            {
                if (StringToken.FastEquals(row.TypeName, token))
                {
                    yield return FindMatch.FromTable(TableIndex.TypeRef, row.RowToken.Value, "TypeName");
                }
                if (StringToken.FastEquals(row.TypeNamespace, token))
                {
                    yield return FindMatch.FromTable(TableIndex.TypeRef, row.RowToken.Value, "TypeNamespace");
                }
            }

            // TypeDef rows are checked the same way as TypeRef rows, on both name and namespace.
            foreach (var row in _Skimmer.GetTypeDefs(skipInvalid))
            {
                if (StringToken.FastEquals(row.TypeName, token))
                {
                    yield return FindMatch.FromTable(TableIndex.TypeDef, row.RowToken.Value, "TypeName");
                }
                if (StringToken.FastEquals(row.TypeNamespace, token))
                {
                    yield return FindMatch.FromTable(TableIndex.TypeDef, row.RowToken.Value, "TypeNamespace");
                }
            }

            foreach (var row in _Skimmer.GetFields(skipInvalid))
            {
                if (StringToken.FastEquals(row.Name, token))
                {
                    yield return FindMatch.FromTable(TableIndex.Field, row.RowToken.Value, "Name");
                }
            }

            foreach (var row in _Skimmer.GetMethodDefs(skipInvalid))
            {
                if (StringToken.FastEquals(row.Name, token))
                {
                    yield return FindMatch.FromTable(TableIndex.MethodDef, row.RowToken.Value, "Name");
                }
            }

            foreach (var row in _Skimmer.GetParams(skipInvalid))
            {
                if (StringToken.FastEquals(row.Name, token))
                {
                    yield return FindMatch.FromTable(TableIndex.Param, row.RowToken.Value, "Name");
                }
            }

            foreach (var row in _Skimmer.GetMemberRefs(skipInvalid))
            {
                if (StringToken.FastEquals(row.Name, token))
                {
                    yield return FindMatch.FromTable(TableIndex.MemberRef, row.RowToken.Value, "Name");
                }
            }

            foreach (var row in _Skimmer.GetEvents(skipInvalid))
            {
                if (StringToken.FastEquals(row.Name, token))
                {
                    yield return FindMatch.FromTable(TableIndex.Event, row.RowToken.Value, "Name");
                }
            }

            foreach (var row in _Skimmer.GetPropertys(skipInvalid))
            {
                if (StringToken.FastEquals(row.Name, token))
                {
                    yield return FindMatch.FromTable(TableIndex.Property, row.RowToken.Value, "Name");
                }
            }

            foreach (var row in _Skimmer.GetModuleRefs(skipInvalid))
            {
                if (StringToken.FastEquals(row.Name, token))
                {
                    yield return FindMatch.FromTable(TableIndex.ModuleRef, row.RowToken.Value, "Name");
                }
            }

            // ImplMap.ImportName is the native entry point name, stored as a string offset.
            foreach (var row in _Skimmer.GetImplMaps(skipInvalid))
            {
                if (StringToken.FastEquals(row.ImportName, token))
                {
                    yield return FindMatch.FromTable(TableIndex.ImplMap, row.RowToken.Value, "ImportName");
                }
            }

            // The Assembly row is checked on both its Name and Culture columns.
            foreach (var row in _Skimmer.GetAssemblys(skipInvalid))
            {
                if (StringToken.FastEquals(row.Name, token))
                {
                    yield return FindMatch.FromTable(TableIndex.Assembly, row.RowToken.Value, "Name");
                }
                if (StringToken.FastEquals(row.Culture, token))
                {
                    yield return FindMatch.FromTable(TableIndex.Assembly, row.RowToken.Value, "Culture");
                }
            }

            // AssemblyRef rows are checked on Name and Culture as well, each reported as its own
            // match.
            foreach (var row in _Skimmer.GetAssemblyRefs(skipInvalid))
            {
                if (StringToken.FastEquals(row.Name, token))
                {
                    yield return FindMatch.FromTable(TableIndex.AssemblyRef, row.RowToken.Value, "Name");
                }
                if (StringToken.FastEquals(row.Culture, token))
                {
                    yield return FindMatch.FromTable(TableIndex.AssemblyRef, row.RowToken.Value, "Culture");
                }
            }

            foreach (var row in _Skimmer.GetFiles(skipInvalid))
            {
                if (StringToken.FastEquals(row.Name, token))
                {
                    yield return FindMatch.FromTable(TableIndex.File, row.RowToken.Value, "Name");
                }
            }

            // ExportedType rows carry a name and namespace pair like TypeRef and TypeDef.
            foreach (var row in _Skimmer.GetExportedTypes(skipInvalid))
            {
                if (StringToken.FastEquals(row.TypeName, token))
                {
                    yield return FindMatch.FromTable(TableIndex.ExportedType, row.RowToken.Value, "TypeName");
                }
                if (StringToken.FastEquals(row.TypeNamespace, token))
                {
                    yield return FindMatch.FromTable(TableIndex.ExportedType, row.RowToken.Value, "TypeNamespace");
                }
            }

            foreach (var row in _Skimmer.GetManifestResources(skipInvalid))
            {
                if (StringToken.FastEquals(row.Name, token))
                {
                    yield return FindMatch.FromTable(TableIndex.ManifestResource, row.RowToken.Value, "Name");
                }
            }

            // GenericParam names are the last string columns scanned. After this loop the
            // enumeration ends.
            foreach (var row in _Skimmer.GetGenericParams(skipInvalid))
            {
                if (StringToken.FastEquals(row.Name, token))
                {
                    yield return FindMatch.FromTable(TableIndex.GenericParam, row.RowToken.Value, "Name");
                }
            }
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(UserStringToken token, bool skipInvalid = false)
        {
            // Search for the token in the IL stream.
            foreach (var item in FindRawTokenInIL(token.ToRawILToken())) yield return item;
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(GuidToken token, bool skipInvalid = false)
        {
            // A GUID token is an index into the #Guid heap. Only the Module row stores GUID
            // indexes, and all three of its GUID columns are checked.
            foreach (var row in _Skimmer.GetModules(skipInvalid))
            {
                if (GuidToken.FastEquals(row.Mvid, token))
                {
                    yield return FindMatch.FromTable(TableIndex.Module, row.RowToken.Value, "Mvid");
                }
                // The edit-and-continue GUID columns are compared with the same token, so a shared
                // index can match several columns on one row.
                if (GuidToken.FastEquals(row.EncId, token))
                {
                    yield return FindMatch.FromTable(TableIndex.Module, row.RowToken.Value, "EncId");
                }
                if (GuidToken.FastEquals(row.EncBaseId, token))
                {
                    yield return FindMatch.FromTable(TableIndex.Module, row.RowToken.Value, "EncBaseId");
                }
            }
        }

        /// <summary>
        /// Finds references to the specified token in the referencing metadata.
        /// </summary>
        /// <param name="token">The token being searched for.</param>
        public IEnumerable<FindMatch> FindToken(BlobToken token, bool skipInvalid = false)
        {
            // A blob token is a #Blob heap offset. It is compared against every signature, value,
            // key and hash column in the scanned tables, with no IL or signature-index lookup.
            foreach (var row in _Skimmer.GetFields(skipInvalid))
            {
                if (BlobToken.FastEquals(row.Signature, token))
                {
                    yield return FindMatch.FromTable(TableIndex.Field, row.RowToken.Value, "Signature");
                }
            }

            foreach (var row in _Skimmer.GetMethodDefs(skipInvalid))
            {
                if (BlobToken.FastEquals(row.Signature, token))
                {
                    yield return FindMatch.FromTable(TableIndex.MethodDef, row.RowToken.Value, "Signature");
                }
            }

            foreach (var row in _Skimmer.GetMemberRefs(skipInvalid))
            {
                if (BlobToken.FastEquals(row.Signature, token))
                {
                    yield return FindMatch.FromTable(TableIndex.MemberRef, row.RowToken.Value, "Signature");
                }
            }

            // Constant.Value and CustomAttribute.Value both hold raw encoded values in the blob
            // heap.
            foreach (var row in _Skimmer.GetConstants(skipInvalid))
            {
                if (BlobToken.FastEquals(row.Value, token))
                {
                    yield return FindMatch.FromTable(TableIndex.Constant, row.RowToken.Value, "Value");
                }
            }

            foreach (var row in _Skimmer.GetCustomAttributes(skipInvalid))
            {
                if (BlobToken.FastEquals(row.Value, token))
                {
                    yield return FindMatch.FromTable(TableIndex.CustomAttribute, row.RowToken.Value, "Value");
                }
            }

            foreach (var row in _Skimmer.GetFieldMarshals(skipInvalid))
            {
                if (BlobToken.FastEquals(row.NativeType, token))
                {
                    yield return FindMatch.FromTable(TableIndex.FieldMarshal, row.RowToken.Value, "NativeType");
                }
            }

            foreach (var row in _Skimmer.GetDeclSecuritys(skipInvalid))
            {
                if (BlobToken.FastEquals(row.PermissionSet, token))
                {
                    yield return FindMatch.FromTable(TableIndex.DeclSecurity, row.RowToken.Value, "PermissionSet");
                }
            }

            foreach (var row in _Skimmer.GetStandAloneSigs(skipInvalid))
            {
                if (BlobToken.FastEquals(row.Signature, token))
                {
                    yield return FindMatch.FromTable(TableIndex.StandAloneSig, row.RowToken.Value, "Signature");
                }
            }

            foreach (var row in _Skimmer.GetPropertys(skipInvalid))
            {
                if (BlobToken.FastEquals(row.Type, token))
                {
                    yield return FindMatch.FromTable(TableIndex.Property, row.RowToken.Value, "Type");
                }
            }

            foreach (var row in _Skimmer.GetTypeSpecs(skipInvalid))
            {
                if (BlobToken.FastEquals(row.Signature, token))
                {
                    yield return FindMatch.FromTable(TableIndex.TypeSpec, row.RowToken.Value, "Signature");
                }
            }

            foreach (var row in _Skimmer.GetAssemblys(skipInvalid))
            {
                if (BlobToken.FastEquals(row.PublicKey, token))
                {
                    yield return FindMatch.FromTable(TableIndex.Assembly, row.RowToken.Value, "PublicKey");
                }
            }

            // PublicKeyOrToken and HashValue are both blob columns on the same row, so each is
            // checked and reported separately.
            foreach (var row in _Skimmer.GetAssemblyRefs(skipInvalid))
            {
                if (BlobToken.FastEquals(row.PublicKeyOrToken, token))
                {
                    yield return FindMatch.FromTable(TableIndex.AssemblyRef, row.RowToken.Value, "PublicKeyOrToken");
                }
                if (BlobToken.FastEquals(row.HashValue, token))
                {
                    yield return FindMatch.FromTable(TableIndex.AssemblyRef, row.RowToken.Value, "HashValue");
                }
            }

            foreach (var row in _Skimmer.GetFiles(skipInvalid))
            {
                if (BlobToken.FastEquals(row.HashValue, token))
                {
                    yield return FindMatch.FromTable(TableIndex.File, row.RowToken.Value, "HashValue");
                }
            }

            // MethodSpec.Instantiation is the last blob column scanned, and after it this
            // overload's enumeration ends.
            foreach (var row in _Skimmer.GetMethodSpecs(skipInvalid))
            {
                if (BlobToken.FastEquals(row.Instantiation, token))
                {
                    yield return FindMatch.FromTable(TableIndex.MethodSpec, row.RowToken.Value, "Instantiation");
                }
            }
        }

        /// <summary>
        /// Builds the raw-token index by walking the IL of every method that has a body. It shares
        /// one CrawlCallbacks instance across methods and swaps its handler before each crawl.
        /// </summary>
        private Dictionary<uint, HashSet<FindMatch>> InitializeTokenLookup()
        {
            // Keyed by the raw uint token as it appears in the instruction stream. Each key holds
            // a set of the IL sites that use it.
            var dict = new Dictionary<uint, HashSet<FindMatch>>();
            // A single callbacks object is reused. Because its handler is replaced at the start of
            // each iteration, matches are always recorded against the method currently being
            // crawled.
            var crawlCallbacks = new CrawlCallbacks();

            // Search all methods for all raw tokens.
            // This will give us a lookup to search for tokens based on their raw value.
            foreach (var method in _Skimmer.GetMethodDefs(_SkipInvalid).Where(m => m.RVA != 0))
            {
                // The lambda captures the current loop's method. Each foreach iteration gets its
                // own variable, so the captured row stays correct for the handler assigned in that
                // iteration.
                crawlCallbacks.OnRawTokenEncountered = (token, ins) =>
                {
                    // Each encounter records the method row and the instruction, so one token used
                    // at two instructions of the same method adds two entries under one key.
                    dict.AddToLookupSet(token, FindMatch.FromIL(method.RowToken, ins));
                };
                // Parsing failures are contained per method. Tokens seen before the failure stay
                // in the index, and the remaining methods are still crawled.
                try
                {
                    // CrawlIL reports each token-bearing instruction through
                    // OnRawTokenEncountered. Methods with RVA 0 have no body and are filtered out
                    // before this point.
                    _Skimmer.GetILForMethodDef(method).CrawlIL(crawlCallbacks);
                }
                catch (Exception)
                {
                    // Ignore all exceptions.
                    // Some metadata is just too crazy to parse and we shouldn't throw.
                }
            }
            // Methods whose IL never mentions a token simply leave no entries, so lookups for it
            // fall through to an empty result.
            return dict;
        }

        /// <summary>
        /// Flattens the tokens of a list of types in order, so [List&lt;Foo&gt;, Bar] yields List,
        /// Foo, Bar.
        /// </summary>
        private IEnumerable<TypeDefOrRefToken> ExtractTokens(IEnumerable<SigType> types) =>
            types.SelectMany(t => ExtractTokens(t), (t, tok) => tok);

        /// <summary>
        /// Walks a decoded signature type recursively and yields every class or value-type token it
        /// names. For example, List&lt;Foo&gt;[] goes SZArray → GenericInst → List (Class) plus
        /// argument Foo (Class), giving List then Foo.
        /// </summary>
        private IEnumerable<TypeDefOrRefToken> ExtractTokens(SigType type)
        {
            // Each kind either unwraps one level and recurses, yields a single token, or yields
            // nothing. A kind not listed here falls through to the exception below.
            switch (type.Kind)
            {
                case SigTypeKind.Array:
                case SigTypeKind.SZArray:
                    // Array and SZArray share the element accessor, so the array shape itself
                    // never contributes a token.
                    return ExtractTokens(type.GetArrayElement());
                case SigTypeKind.ByRef:
                    return ExtractTokens(type.GetByRefElement());
                case SigTypeKind.Class:
                case SigTypeKind.ValueType:
                    // Class and ValueType are the only leaf kinds that produce a token. Every
                    // index entry ultimately comes from this case.
                    return ToSingleEnumerable(type.GetToken());
                case SigTypeKind.CustomMod:
                    // Custom modifiers are looked through to their target type. The modifier's own
                    // type is not taken from here.
                    return ExtractTokens(type.GetCustomModTarget());
                case SigTypeKind.FunctionPointer:
                    // A function pointer contributes the tokens of its return and parameter types
                    // through the MethodSig overload.
                    return ExtractTokens(type.GetFunctionPointerSig());
                case SigTypeKind.GenericInst:
                    // A generic instantiation yields its open generic type first, then each type
                    // argument in order.
                    return ExtractTokens(type.GetGenericInstInfo());
                case SigTypeKind.GenericVar:
                case SigTypeKind.GenericMethodVar:
                case SigTypeKind.Primitive:
                    // Type variables and primitives name no TypeDefOrRef, so a signature using
                    // only T or int adds nothing to the index.
                    return Enumerable.Empty<TypeDefOrRefToken>();
                case SigTypeKind.Pinned:
                    return ExtractTokens(type.GetPinnedType());
                case SigTypeKind.Pointer:
                    return ExtractTokens(type.GetPointerElement());
            }
            // Reached only for a kind absent from the switch. Because ExtractTokens is called
            // while the signature index is built, this exception would end that build.
            throw new InvalidOperationException($"Unsupported kind {type.Kind}");
        }

        /// <summary>
        /// The open type's tokens come before those of the arguments, so Dictionary&lt;Foo, Bar&gt;
        /// yields Dictionary, Foo, Bar.
        /// </summary>
        private IEnumerable<TypeDefOrRefToken> ExtractTokens(GenericInstInfo info) =>
            ExtractTokens(info.Type).Concat(info.GenericArgs.SelectMany(p => ExtractTokens(p), (p, t) => t));

        /// <summary>
        /// The return type's tokens are produced before any parameter's, so `Foo M(Bar)` yields Foo
        /// then Bar.
        /// </summary>
        private IEnumerable<TypeDefOrRefToken> ExtractTokens(MethodSig sig) =>
            ExtractTokens(sig.ReturnType).Concat(sig.ParameterTypes.SelectMany(p => ExtractTokens(p), (p, t) => t));

        /// <summary>
        /// A null ParameterTypes list is treated as empty, so a property without indexer parameters
        /// yields only its type's tokens.
        /// </summary>
        private IEnumerable<TypeDefOrRefToken> ExtractTokens(PropertySig sig) =>
            ExtractTokens(sig.Type).Concat((sig.ParameterTypes ?? Enumerable.Empty<SigType>()).SelectMany(p => ExtractTokens(p), (p, t) => t));

        /// <summary>
        /// Builds the reverse signature index by decoding the signature of every row kind that has
        /// one and filing each named type under a match for that row. No exceptions are caught
        /// here, unlike the IL index.
        /// </summary>
        private Dictionary<TypeDefOrRefToken, HashSet<FindMatch>> InitializeTokenInSigLookup()
        {
            var dict = new Dictionary<TypeDefOrRefToken, HashSet<FindMatch>>();
            // Every method is decoded, including bodiless ones, since signatures exist
            // independently of IL.
            foreach (var method in _Skimmer.GetMethodDefs(_SkipInvalid))
            {
                // One match value is built per row and reused for every token in the signature, so
                // a type named twice in one signature is added twice with the same match.
                var sig = SignatureParser.DecodeMethodDefSig(method.Signature);
                var match = FindMatch.FromMethodDefSig(method.RowToken);
                foreach (var tok in ExtractTokens(sig))
                {
                    dict.AddToLookupSet(tok, match);
                }
            }

            // Field signatures decode to a single SigType, which the SigType overload walks.
            foreach (var field in _Skimmer.GetFields(_SkipInvalid))
            {
                var sig = SignatureParser.DecodeFieldSig(field.Signature);
                var match = FindMatch.FromFieldDefSig(field.RowToken);
                foreach (var tok in ExtractTokens(sig))
                {
                    dict.AddToLookupSet(tok, match);
                }
            }

            // MemberRef signatures can describe either a field or a method, and DecodeMemberRefSig
            // reports which one through its two out values.
            foreach (var mref in _Skimmer.GetMemberRefs(_SkipInvalid))
            {
                SigType fieldSig;
                MethodSig methodSig;
                // Only one of the outs is used afterwards: fieldSig when it is non-null, otherwise
                // methodSig.
                SignatureParser.DecodeMemberRefSig(mref.Signature, out fieldSig, out methodSig);
                // A non-null fieldSig marks a field reference and is tagged as a field-ref
                // signature. Otherwise the row is tagged as a method-ref signature.
                if (fieldSig != null)
                {
                    var match = FindMatch.FromFieldRefSig(mref.RowToken);
                    foreach (var tok in ExtractTokens(fieldSig))
                    {
                        dict.AddToLookupSet(tok, match);
                    }
                }
                else
                {
                    var match = FindMatch.FromMethodRefSig(mref.RowToken);
                    foreach (var tok in ExtractTokens(methodSig))
                    {
                        dict.AddToLookupSet(tok, match);
                    }
                }
            }

            // Property signatures are decoded from the Type blob column and include any indexer
            // parameter types.
            foreach (var prop in _Skimmer.GetPropertys(_SkipInvalid))
            {
                var sig = SignatureParser.DecodePropertySig(prop.Type);
                var match = FindMatch.FromPropertySig(prop.RowToken);
                foreach (var tok in ExtractTokens(sig))
                {
                    dict.AddToLookupSet(tok, match);
                }
            }

            // A standalone signature can hold locals, a field type, or a calli method signature,
            // and it is decoded into three outs.
            foreach (var stsig in _Skimmer.GetStandAloneSigs(_SkipInvalid))
            {
                List<SigType> localVars;
                MethodSig calliSig;
                SigType fieldSig;
                // The outs are tested in a fixed order: local variables first, then field, and
                // anything else is treated as a calli signature.
                SignatureParser.DecodeStandaloneSig(stsig.Signature, out localVars, out calliSig, out fieldSig);
                // Every local's type is flattened into a single token sequence tagged as a
                // local-variable signature.
                if (localVars != null)
                {
                    var match = FindMatch.FromLocalVarSig(stsig.RowToken);
                    foreach (var tok in localVars.SelectMany(v => ExtractTokens(v), (v, t) => t))
                    {
                        dict.AddToLookupSet(tok, match);
                    }
                }
                else if (fieldSig != null)
                {
                    // Standalone field signatures get their own match kind, distinct from field
                    // definitions and field references.
                    var match = FindMatch.FromStandaloneFieldSig(stsig.RowToken);
                    foreach (var tok in ExtractTokens(fieldSig))
                    {
                        dict.AddToLookupSet(tok, match);
                    }
                }
                else
                {
                    // A signature that decodes to neither locals nor a field type is indexed as a
                    // calli site signature.
                    var match = FindMatch.FromCalliSig(stsig.RowToken);
                    foreach (var tok in ExtractTokens(calliSig))
                    {
                        dict.AddToLookupSet(tok, match);
                    }
                }
            }

            // A TypeSpec's blob decodes to one SigType. A TypeSpec for List<Foo> therefore appears
            // under both List and Foo.
            foreach (var tspec in _Skimmer.GetTypeSpecs(_SkipInvalid))
            {
                var sig = SignatureParser.DecodeSigType(tspec.Signature);
                var match = FindMatch.FromTypeSpec(tspec.RowToken);
                foreach (var tok in ExtractTokens(sig))
                {
                    dict.AddToLookupSet(tok, match);
                }
            }

            // MethodSpec instantiations decode to their generic argument list. Each argument's
            // tokens are filed under the MethodSpec row.
            foreach (var mspec in _Skimmer.GetMethodSpecs(_SkipInvalid))
            {
                // The decoded arguments are passed to the list overload of ExtractTokens, which
                // keeps their order.
                var genericArgs = SignatureParser.DecodeMethodSpecInstantiation(mspec.Instantiation);
                var match = FindMatch.FromMethodSpec(mspec.RowToken);
                foreach (var tok in ExtractTokens(genericArgs))
                {
                    dict.AddToLookupSet(tok, match);
                }
            }
            // Types never named by any decoded signature have no key, and FindTokenInSig then
            // yields nothing for them.
            return dict;
        }

        /// <summary>
        /// Reads the shared IL index, forcing its one-time build on the first call. The skipInvalid
        /// parameter is not consulted; filtering was fixed when the index was built.
        /// </summary>
        private IEnumerable<FindMatch> FindRawTokenInIL(uint rawToken, bool skipInvalid = false)
        {
            // A missing key means no crawled method used this raw token, so the iterator ends
            // without yielding anything.
            if (_TokenInILLookup.Value.TryGetValue(rawToken, out var il))
            {
                // Yields the stored set's entries in the HashSet's enumeration order, which
                // callers should not rely on as instruction order.
                foreach (var item in il)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Reads the signature index, building it on first use. Any exception from that build
        /// surfaces here, and the Lazy keeps rethrowing it on later calls.
        /// </summary>
        private IEnumerable<FindMatch> FindTokenInSig(TypeDefOrRefToken token)
        {
            // Lookup uses the dictionary's key equality for TypeDefOrRefToken, so the token must
            // be in the same coded form that ExtractTokens produced.
            if (_TokenInSigLookup.Value.TryGetValue(token, out var matches))
            {
                foreach (var item in matches)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Wraps a single token as a one-element sequence so the Class and ValueType case returns
        /// the same type as the recursive cases.
        /// </summary>
        internal static IEnumerable<TypeDefOrRefToken> ToSingleEnumerable(TypeDefOrRefToken item)
        {
            yield return item;
        }

        /// <summary>
        /// The skipInvalid default here applies only to the two indexes. The FindToken overloads
        /// have their own default for table scans.
        /// </summary>
        public TokenFinder(MDSkimmer skimmer, bool skipInvalid = true)
        {
            // The skimmer is stored before the Lazy fields are created. The index builders only
            // run later, on first lookup, and read it then.
            _Skimmer = skimmer;
            _SkipInvalid = skipInvalid;
            // Creating the Lazy does no work, so constructing a TokenFinder is cheap even for
            // large modules until a search needs the IL index.
            _TokenInILLookup = new Lazy<Dictionary<uint, HashSet<FindMatch>>>(InitializeTokenLookup);
            // The signature index is built independently of the IL index, so a search that reaches
            // only the IL index never pays for decoding signatures.
            _TokenInSigLookup = new Lazy<Dictionary<TypeDefOrRefToken, HashSet<FindMatch>>>(InitializeTokenInSigLookup);
        }
    }
}
