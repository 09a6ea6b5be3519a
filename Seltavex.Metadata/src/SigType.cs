/*
 * Models a type as it appears in a metadata signature, as a tree of nodes. Each node's Kind says
 * which single payload it holds: an element type, a child SigType, a type token, a generic index,
 * array info, generic instance info, custom modifiers or a method signature. Nodes are built only
 * through the static factories and read through typed getters, which throw
 * InvalidOperationException when the kind or payload doesn't match.
 * SubstituteGenericTypeParameters walks the tree and rebuilds only the branches that can hold type
 * variables.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Seltavex.Metadata
{
	public class SigType
	{
		private SigType(ElementType elementType) { Kind = SigTypeKind.Primitive; _InternalData = elementType; }
		private SigType(SigType type, SigTypeKind kind) { _InternalData = type; Kind = kind; }
		private SigType(TypeDefOrRefToken token, SigTypeKind kind) { _InternalData = token; Kind = kind; }
		private SigType(uint value, SigTypeKind kind) { _InternalData = value; Kind = kind; }
		private SigType(ArrayInfo arrayInfo) { _InternalData = arrayInfo; Kind = SigTypeKind.Array; }
		private SigType(GenericInstInfo info) { _InternalData = info; Kind = SigTypeKind.GenericInst; }
		/// <summary>
		/// Stacks a modifier onto a type. If the target is already a custom-mod node, the new
		/// modifier is appended to that node's list and its inner type is reused, so nested
		/// modifiers flatten into one node. For example, adding B to a node holding [A] over int32
		/// gives [A, B] over int32, not [B] over a node holding [A].
		/// </summary>
		private SigType(CustomModData data, SigType type) {
			CustomModInfo info;
			if (type._InternalData is CustomModInfo ci) {
				info = new CustomModInfo(ci.CustomModData.Concat(new[] { data }), ci.Type);
			} else {
				info = new CustomModInfo(new List<CustomModData> { data }, type);
			}
			_InternalData = info;
			Kind = SigTypeKind.CustomMod;
		}
		/// <summary>
		/// Keeps an existing modifier list over a new target type. Substitution uses it to rebuild
		/// a custom-mod node without re-stacking the modifiers.
		/// </summary>
		private SigType(IEnumerable<CustomModData> modData, SigType type) { _InternalData = new CustomModInfo(modData, type); Kind = SigTypeKind.CustomMod; }
		private SigType(MethodSig methodSig) { _InternalData = methodSig; Kind = SigTypeKind.FunctionPointer; }

		public SigTypeKind Kind { get; }

		public static SigType CreatePrimitive(ElementType elementType) => new SigType(elementType);
		public static SigType CreatePointer(SigType type) => new SigType(type, SigTypeKind.Pointer);
		public static SigType CreateByRef(SigType type) => new SigType(type, SigTypeKind.ByRef);
		public static SigType CreateValueType(TypeDefOrRefToken token) => new SigType(token, SigTypeKind.ValueType);
		public static SigType CreateClass(TypeDefOrRefToken token) => new SigType(token, SigTypeKind.Class);
		public static SigType CreateGenericVar(uint value) => new SigType(value, SigTypeKind.GenericVar);
		public static SigType CreateArray(SigType type, uint rank, IEnumerable<uint> bounds, IEnumerable<uint> los) => new SigType(new ArrayInfo(type, rank, bounds, los));
		public static SigType CreateGenericInst(SigType type, IEnumerable<SigType> typeArgs) => new SigType(new GenericInstInfo(type, typeArgs));
		public static SigType CreateSZArray(SigType sigType) => new SigType(sigType, SigTypeKind.SZArray);
		public static SigType CreateGenericMethodVar(uint value) => new SigType(value, SigTypeKind.GenericMethodVar);
		public static SigType CreatePinned(SigType sigType) => new SigType(sigType, SigTypeKind.Pinned);
		public static SigType CreateCustomMod(bool isRequired, TypeDefOrRefToken token, SigType type) => new SigType(new CustomModData(isRequired, token), type);
		public static SigType CreateFunctionPointer(MethodSig methodSig) => new SigType(methodSig);

		public ElementType GetPrimitiveElement() {
			if (Kind != SigTypeKind.Primitive) {
				throw new InvalidOperationException("Can't get primitive element of non-primitive type.");
			}
			return (ElementType)_InternalData!;
		}

		public SigType GetArrayElement() {
			// Both array kinds yield their element type, but from different payloads. An SZArray
			// stores the element directly, while a general array keeps it inside its ArrayInfo.
			return Kind switch {
				SigTypeKind.SZArray => (SigType)_InternalData!,
				SigTypeKind.Array => ((ArrayInfo)_InternalData!).Type,
				_ => throw new InvalidOperationException("Can't get array element of non-array/szarray type."),
			};
		}

		public uint GetArrayRank() {
			if (Kind != SigTypeKind.Array) {
				throw new InvalidOperationException("Can't get array rank of non-array type.");
			}
			var arrayInfo = (ArrayInfo)_InternalData!;
			return arrayInfo.Rank;
		}

		public ReadOnlyCollection<uint> GetArrayBounds() {
			if (Kind != SigTypeKind.Array) {
				throw new InvalidOperationException("Can't get array rank of non-array type.");
			}
			var arrayInfo = (ArrayInfo)_InternalData!;
			return arrayInfo.Bounds;
		}

		public ReadOnlyCollection<uint> GetArrayLos() {
			if (Kind != SigTypeKind.Array) {
				throw new InvalidOperationException("Can't get array rank of non-array type.");
			}
			var arrayInfo = (ArrayInfo)_InternalData!;
			return arrayInfo.Los;
		}

		public SigType GetByRefElement() {
			if (Kind != SigTypeKind.ByRef) {
				throw new InvalidOperationException("Can't get byref element of non-byref type.");
			}
			return (SigType)_InternalData!;
		}

		/// <summary>
		/// Checks the payload rather than Kind, so it serves both ValueType and Class nodes.
		/// </summary>
		public TypeDefOrRefToken GetToken() {
			if (_InternalData is TypeDefOrRefToken token) {
				return token;
			}
			throw new InvalidOperationException("The type isn't formed over a token.");
		}

		public SigType GetCustomModTarget() {
			if (_InternalData is CustomModInfo customModInfo) {
				return customModInfo.Type;
			}
			throw new InvalidOperationException("The type isn't a custom mod type.");
		}

		public MethodSig GetFunctionPointerSig() {
			if (_InternalData is MethodSig methodSig) {
				return methodSig;
			}
			throw new InvalidOperationException("The type isn't a function pointer type.");
		}

		public GenericInstInfo GetGenericInstInfo() {
			if (_InternalData is GenericInstInfo info) {
				return info;
			}
			throw new InvalidOperationException("The type isn't a generic instantiation type.");
		}

		/// <summary>
		/// Type variables and method variables share the same uint payload, so one getter serves
		/// both.
		/// </summary>
		public uint GetGenericVarIndex() {
			if (Kind != SigTypeKind.GenericVar && Kind != SigTypeKind.GenericMethodVar) {
				throw new InvalidOperationException("Can't get generic method var index of non-generic var/mvar type.");
			}
			return (uint)_InternalData!;
		}

		public SigType GetPinnedType() {
			if (Kind != SigTypeKind.Pinned) {
				throw new InvalidOperationException("Can't get pinned type of non-pinned type.");
			}
			return (SigType)_InternalData!;
		}

		public SigType GetPointerElement() {
			if (Kind != SigTypeKind.Pointer) {
				throw new InvalidOperationException("Can't get pointer element of non-pointer type.");
			}
			return (SigType)_InternalData!;
		}


		public SigType SubstituteGenericTypeParameters(List<SigType> genericParameters) {
			switch (Kind) {
				// Only type variables (GenericVar) are replaced; method variables fall through to
				// the default case and are kept. The index selects the list entry: index 1 with
				// [int32, string] gives string. The checked cast throws OverflowException above
				// int.MaxValue, and the list indexer throws for an index past its end.
				case SigTypeKind.GenericVar: return genericParameters[checked((int)GetGenericVarIndex())];
				// Rank, bounds and lower bounds are reused unchanged; only the element type is
				// substituted.
				case SigTypeKind.Array: return CreateArray(GetArrayElement().SubstituteGenericTypeParameters(genericParameters),
														   GetArrayRank(), GetArrayBounds(), GetArrayLos());
				case SigTypeKind.ByRef: return CreateByRef(GetByRefElement().SubstituteGenericTypeParameters(genericParameters));
				case SigTypeKind.CustomMod: {
					var cmi = (CustomModInfo)_InternalData!;
					// Uses the list constructor so the modifiers are kept as they are and only the
					// target type is substituted.
					return new SigType(cmi.CustomModData, cmi.Type.SubstituteGenericTypeParameters(genericParameters));
				}
				case SigTypeKind.FunctionPointer: return CreateFunctionPointer(GetFunctionPointerSig().SubstituteGenericTypeParameters(genericParameters));
				case SigTypeKind.GenericInst: {
					var info = GetGenericInstInfo();
					return CreateGenericInst(info.Type.SubstituteGenericTypeParameters(genericParameters), info.GenericArgs.Select(a => a.SubstituteGenericTypeParameters(genericParameters)));
				}
				case SigTypeKind.Pinned: return CreatePinned(GetPinnedType().SubstituteGenericTypeParameters(genericParameters));
				case SigTypeKind.Pointer: return CreatePointer(GetPointerElement().SubstituteGenericTypeParameters(genericParameters));
				case SigTypeKind.SZArray: return CreateSZArray(GetArrayElement().SubstituteGenericTypeParameters(genericParameters));
				// Other kinds, such as primitive, value type, class and method variable nodes,
				// hold no type variables, so the same instance is returned rather than a copy.
				default: return this;
			}
		}

		/// <summary>
		/// Payload of a general array node. Bounds and lower bounds are copied into read-only
		/// lists, and the rank is stored as given without being checked against their lengths.
		/// </summary>
		private readonly struct ArrayInfo
		{
			public ArrayInfo(SigType type, uint rank, IEnumerable<uint> bounds, IEnumerable<uint> los) {
				Type = type;
				Rank = rank;
				Bounds = bounds.ToList().AsReadOnly();
				Los = los.ToList().AsReadOnly();
			}

			public readonly SigType Type;
			public readonly uint Rank;
			public readonly ReadOnlyCollection<uint> Bounds;
			public readonly ReadOnlyCollection<uint> Los;
		}

		/// <summary>
		/// A single modifier: whether it is required or optional, and the type token that names it.
		/// </summary>
		private readonly struct CustomModData
		{
			public CustomModData(bool isRequired, TypeDefOrRefToken token) { IsRequired = isRequired; Token = token; }
			public readonly bool IsRequired;
			public readonly TypeDefOrRefToken Token;
		}

		/// <summary>
		/// Payload of a custom-mod node: the modifiers in the order they were applied, and the type
		/// they wrap.
		/// </summary>
		private readonly struct CustomModInfo
		{
			public CustomModInfo(IEnumerable<CustomModData> customModData, SigType type) { CustomModData = customModData.ToList().AsReadOnly(); Type = type; }
			public readonly ReadOnlyCollection<CustomModData> CustomModData;
			public readonly SigType Type;
		}

		/// <summary>
		/// The single payload shared by every kind. Kind decides which cast each getter applies to
		/// it.
		/// </summary>
		private readonly object? _InternalData;
	}
}
