/*
 * Pairs a generic type with its type arguments. The arguments are copied into a read-only list at
 * construction, so later changes to the caller's sequence don't show through.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Seltavex.Metadata
{
    public readonly struct GenericInstInfo
    {
        public GenericInstInfo(SigType type, IEnumerable<SigType> genericArgs) {
            Type = type;
            GenericArgs = genericArgs.ToList().AsReadOnly();
        }

        public SigType Type { get; }
        public ReadOnlyCollection<SigType> GenericArgs { get; }
	}
}
