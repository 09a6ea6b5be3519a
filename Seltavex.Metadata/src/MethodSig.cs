/*
 * Describes a method signature: its kind, flags, vararg marker, optional generic parameter count,
 * return type and parameter types. The parameter types are copied into a read-only list when the
 * signature is built.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Seltavex.Metadata
{
	public class MethodSig
	{
		public MethodSig(SignatureKind kind,
						 SignatureFlags flags,
						 bool isVarArg,
						 uint? genericParamCount,
						 SigType returnType,
						 IEnumerable<SigType> parameterTypes) {
			Kind = kind;
			Flags = flags;
			IsVarArg = isVarArg;
			GenericParamCount = genericParamCount;
			ReturnType = returnType;
			ParameterTypes = parameterTypes.ToList().AsReadOnly();
		}

		public SignatureKind Kind { get; }
		public SignatureFlags Flags { get; }
		public bool IsVarArg { get; }
		public uint? GenericParamCount { get; }
		public SigType ReturnType { get; }
		public ReadOnlyCollection<SigType>? ParameterTypes { get; }

		/// <summary>
		/// Returns a new signature whose return and parameter types have their type variables
		/// replaced from the list by index. This instance is left unchanged, and the generic
		/// parameter count is copied over as is. The lazy Select runs immediately because the
		/// constructor copies it into a list.
		/// </summary>
		public MethodSig SubstituteGenericTypeParameters(List<SigType> genericParameters) {
			return new MethodSig(
				Kind,
				Flags,
				IsVarArg,
				GenericParamCount,
				ReturnType.SubstituteGenericTypeParameters(genericParameters),
				ParameterTypes!.Select(p => p.SubstituteGenericTypeParameters(genericParameters))
			);
		}
	}
}
