/*
 * Caches lookups over metadata tables for each skimmer: interface implementations by class,
 * generic parameters by owner, constraints by parameter, enclosing type by nested type, and the
 * owning type of each method and field. Each cache sits in a ConditionalWeakTable keyed by the
 * MDSkimmer, so an entry lives only as long as its skimmer. Each lookup is built once, on first
 * request, using double-checked locking on a per-skimmer wrapper. Later calls return the same
 * instance, so all callers share it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Seltavex.Metadata
{
    internal static class StructuralHelperExtensions
    {
        #region Interfaces table helpers

        /// <summary>
        /// Because the keys are weak, collecting a skimmer also drops its cached lookup, with no
        /// removal code needed.
        /// </summary>
        private static readonly ConditionalWeakTable<MDSkimmer, InterfacesWrapper> _Interfaces = new ConditionalWeakTable<MDSkimmer, InterfacesWrapper>();

        private class InterfacesWrapper
        {
            /// <summary>
            /// Marked volatile so that the unlocked null check sees the lookup only after another
            /// thread has fully built and published it.
            /// </summary>
            public volatile ILookup<TypeDefToken, TypeDefOrRefToken> Interfaces;
        }

        public static ILookup<TypeDefToken, TypeDefOrRefToken> GetInterfacesLookup(this MDSkimmer skimmer)
        {
            // GetOrCreateValue creates an empty wrapper the first time this skimmer is seen; the
            // lookup itself is built below.
            var wrapper = _Interfaces.GetOrCreateValue(skimmer);

            if (wrapper.Interfaces == null)
            {
                lock (wrapper)
                {
                    // Checked again under the lock so that two threads arriving together build the
                    // lookup only once.
                    if (wrapper.Interfaces == null)
                    {
                        // A class implementing several interfaces groups all of them under one
                        // key; a class with none yields an empty sequence.
                        wrapper.Interfaces = skimmer.GetInterfaceImpls(false).ToLookup(ii => ii.Class, nc => nc.Interface);
                    }
                }
            }
            return wrapper.Interfaces;
        }

        #endregion

        #region Generic params and constraints helpers

        private static readonly ConditionalWeakTable<MDSkimmer, GenericParamsWrapper> _GenericParams = new ConditionalWeakTable<MDSkimmer, GenericParamsWrapper>();

        private class GenericParamsWrapper
        {
            public volatile ILookup<TypeOrMethodDefToken, GenericParamRow> GenericParams;
        }

        public static ILookup<TypeOrMethodDefToken, GenericParamRow> GetGenericParamsLookup(this MDSkimmer skimmer)
        {
            var wrapper = _GenericParams.GetOrCreateValue(skimmer);

            if (wrapper.GenericParams == null)
            {
                lock (wrapper)
                {
                    if (wrapper.GenericParams == null)
                    {
                        // Groups generic parameters by their owning type or method; an owner
                        // without parameters yields an empty sequence.
                        wrapper.GenericParams = skimmer.GetGenericParams(false).ToLookup(c => c.Owner);
                    }
                }
            }
            return wrapper.GenericParams;
        }

        private static readonly ConditionalWeakTable<MDSkimmer, ConstraintsWrapper> _Constraints = new ConditionalWeakTable<MDSkimmer, ConstraintsWrapper>();

        private class ConstraintsWrapper
        {
            public volatile ILookup<GenericParamToken, TypeDefOrRefToken> Constraints;
        }

        public static ILookup<GenericParamToken, TypeDefOrRefToken> GetConstraintsLookup(this MDSkimmer skimmer)
        {
            var wrapper = _Constraints.GetOrCreateValue(skimmer);

            if (wrapper.Constraints == null)
            {
                lock (wrapper)
                {
                    if (wrapper.Constraints == null)
                    {
                        // Maps each generic parameter to every constraint type it carries.
                        wrapper.Constraints = skimmer.GetGenericParamConstraints(false).ToLookup(c => c.Owner, nc => nc.Constraint);
                    }
                }
            }
            return wrapper.Constraints;
        }

        #endregion

        #region NestedClass helpers

        private static readonly ConditionalWeakTable<MDSkimmer, NestedWrapper> _NestedClasses = new ConditionalWeakTable<MDSkimmer, NestedWrapper>();

        private class NestedWrapper
        {
            /// <summary>
            /// A dictionary rather than a lookup, because a nested type has a single enclosing
            /// type.
            /// </summary>
            public volatile Dictionary<TypeDefToken, TypeDefToken> NestedClasses;
        }

        public static Dictionary<TypeDefToken, TypeDefToken> GetNestedClassLookup(this MDSkimmer skimmer)
        {
            var wrapper = _NestedClasses.GetOrCreateValue(skimmer);

            if (wrapper.NestedClasses == null)
            {
                lock (wrapper)
                {
                    if (wrapper.NestedClasses == null)
                    {
                        // ToDictionary throws on a repeated nested-type key, so two rows for the
                        // same nested type make this call fail and leave the field null; the next
                        // call then tries the build again.
                        wrapper.NestedClasses = skimmer.GetNestedClasses(false).ToDictionary(nc => nc.NestedClass, nc => nc.EnclosingClass);
                    }
                }
            }
            // This is the cached dictionary itself, so entries a caller adds or removes are seen
            // by every later caller on this skimmer.
            return wrapper.NestedClasses;
        }

        #endregion

        #region Defining type lookup helpers

        private static readonly ConditionalWeakTable<MDSkimmer, DefiningWrapper> _DefiningTypes = new ConditionalWeakTable<MDSkimmer, DefiningWrapper>();

        private class DefiningWrapper
        {
            public volatile Dictionary<MethodDefToken, TypeDefToken> MethodDefiningTypes;
            public volatile Dictionary<FieldToken, TypeDefToken> FieldDefiningTypes;
        }
        /// <summary>
        /// Both maps are built together under one lock, and only MethodDefiningTypes is tested, so
        /// it is assigned last, once both maps are filled.
        /// </summary>
        public static (Dictionary<MethodDefToken, TypeDefToken> MethodToType, Dictionary<FieldToken, TypeDefToken> FieldToType) GetDefiningTypes(this MDSkimmer skimmer)
        {
            var wrapper = _DefiningTypes.GetOrCreateValue(skimmer);

            if (wrapper.MethodDefiningTypes == null)
            {
                lock (wrapper)
                {
                    if (wrapper.MethodDefiningTypes == null)
                    {
                        var methodDefiningTypes = new Dictionary<MethodDefToken, TypeDefToken>();
                        var fieldDefiningTypes = new Dictionary<FieldToken, TypeDefToken>();

                        // Walks every type definition and maps each method and field it enumerates
                        // back to that type's token.
                        foreach (var typeDef in skimmer.GetTypeDefs(false))
                        {
                            foreach (var m in typeDef.EnumerateMethods())
                            {
                                // Add throws if a method is enumerated under two types, which ends
                                // the build before either map is published.
                                methodDefiningTypes.Add(m, typeDef.RowToken);
                            }
                            foreach (var f in typeDef.EnumerateFields())
                            {
                                fieldDefiningTypes.Add(f, typeDef.RowToken);
                            }
                        }
                        wrapper.FieldDefiningTypes = fieldDefiningTypes;
                        wrapper.MethodDefiningTypes = methodDefiningTypes;
                    }
                }
            }

            return (wrapper.MethodDefiningTypes, wrapper.FieldDefiningTypes);
        }

        #endregion
    }
}
