/*
 * Turns metadata tokens and signature blobs into readable, ILasm-like text. The constructor builds
 * lookup tables from the skimmer once: field to owner type, method to owner type, generic
 * parameters per owner with their constraints, and nested type to enclosing type.
 * GetNameForRawToken dispatches on the table byte of a raw token, and the GetNameFor overloads
 * resolve each token kind to a name, recursing through owners and coded indexes. The signature
 * decoders read a blob through a MemoryStream, and each step consumes exactly the bytes of its
 * element so that the next read lines up. Malformed or unsupported input throws
 * InvalidOperationException or NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Seltavex.Metadata
{
	/// <summary>
	/// This class is a grab-bag of several operations for doing things like
	/// decoding a signature or getting the fully-qualified name of a token.
	/// </summary>
	public class PrettyOutputHelper
	{
		/// <summary>
		/// Source of every table row, blob and string read here.
		/// </summary>
		MDSkimmer _Skimmer;
		/// <summary>
		/// Built once in the constructor; a field listed by two types makes ToDictionary throw
		/// there.
		/// </summary>
		Dictionary<FieldToken, TypeDefRow> _FieldOwners;
		Dictionary<MethodDefToken, TypeDefRow> _MethodOwners;
		/// <summary>
		/// Keyed by the owning type or method; each list is ordered by parameter Number, so output
		/// follows declaration order.
		/// </summary>
		Dictionary<TypeOrMethodDefToken, List<GenericConstraintsData>> _GenericParams;
		/// <summary>
		/// Maps nested to enclosing types only; top-level types are absent and fall back to their
		/// namespace.
		/// </summary>
		Dictionary<TypeDefToken, TypeDefToken> _TypeOwners;

		/// <summary>
		/// Pairs one generic parameter row with the constraint rows that point at it.
		/// </summary>
		struct GenericConstraintsData
		{
			public GenericParamRow Param;
			public List<GenericParamConstraintRow> Constraints;
		}

		public PrettyOutputHelper(MDSkimmer skimmer)
		{
			_Skimmer = skimmer;

			// Materialized so that both projections below reuse one list instead of enumerating
			// the skimmer twice.
			var typeDefs = _Skimmer.GetTypeDefs(false).ToList();
			_FieldOwners = typeDefs
				.SelectMany(td => td.EnumerateFields(), (td, field) => new { FieldToken = field, Owner = td })
				.ToDictionary(a => a.FieldToken, a => a.Owner);
			_MethodOwners = typeDefs
				.SelectMany(td => td.EnumerateMethods(), (td, method) => new { MethodToken = method, Owner = td })
				.ToDictionary(a => a.MethodToken, a => a.Owner);
			// Keyed by the constraint's owning parameter row. A parameter with no constraints gets
			// an empty sequence from the lookup, so Constraints is never null.
			var genericConstraints = _Skimmer.GetGenericParamConstraints(false).ToLookup(c => c.Owner);
			_GenericParams = _Skimmer.GetGenericParams(false)
				.GroupBy(genParam => genParam.Owner)
				.Select(owner => new
				{
					Owner = owner.Key,
					Params = owner.OrderBy(param => param.Number)
						.Select(param => new GenericConstraintsData
						{
							Param = param,
							Constraints = genericConstraints[param.RowToken].ToList(),
						}).ToList()
				})
				.ToDictionary(a => a.Owner, a => a.Params);

			_TypeOwners = _Skimmer.GetNestedClasses(false)
				.ToDictionary(n => n.NestedClass, n => n.EnclosingClass);
		}

		/// <summary>
		/// A zero token means there is no local signature, and "NONE" is returned without a table
		/// lookup.
		/// </summary>
		public string GetLocalVarSigInfo(StandAloneSigToken token)
		{
			if (token.Value == 0)
				return "NONE";
			var locals = _Skimmer.GetStandAloneSig(in token);
			return DecodeLocalVarSig(locals.Signature);
		}

		/// <summary>
		/// The high byte selects the table and the low 24 bits give the row; 0x70000005, for
		/// example, splits into type 0x70 and rid 5 and takes the user-string case.
		/// </summary>
		public string GetNameForRawToken(uint rawToken)
		{
			uint type = rawToken >> 24;
			uint rid = rawToken & 0x00ffffff;
			switch (type)
			{
				// UserStrings
				case 0x70:
					// Newline, carriage return and tab are escaped so the quoted string stays on
					// one output line.
					return $"\"{new UserStringToken(_Skimmer, rid).ToString().Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t")}\"";

				// TypeDef
				case (uint)TableIndex.TypeDef:
					return GetNameFor(new TypeDefToken(_Skimmer, rid));

				// TypeRef
				case (uint)TableIndex.TypeRef:
					return GetNameFor(new TypeRefToken(_Skimmer, rid));

				// TypeSpec
				case (uint)TableIndex.TypeSpec:
					return GetNameFor(new TypeSpecToken(_Skimmer, rid));

				// Field
				case (uint)TableIndex.Field:
					return GetNameFor(new FieldToken(_Skimmer, rid));

				// MethodDef
				case (uint)TableIndex.MethodDef:
					return GetNameFor(new MethodDefToken(_Skimmer, rid));

				// MemberRef
				case (uint)TableIndex.MemberRef:
					return GetNameFor(new MemberRefToken(_Skimmer, rid));

				// MethodSpec
				case (uint)TableIndex.MethodSpec:
					return GetNameFor(new MethodSpecToken(_Skimmer, rid));
				
				// StandaloneSig
				case (uint)TableIndex.StandAloneSig:
					return GetNameFor(new StandAloneSigToken(_Skimmer, rid));

				default:
					// Any table not listed above ends here, with the table byte printed in hex.
					throw new NotSupportedException($"Unsupported token in IL: 0x{type:x2}");

			}
		}

		/// <summary>
		/// A TypeSpec blob is a single type: one element-type byte followed by whatever that type
		/// needs.
		/// </summary>
		private string DecodeTypeSpecSignature(BlobToken token)
		{
			using (var stream = new MemoryStream(_Skimmer.GetBlob(in token)))
			{
				var elementType = GetElementType(stream);
				return DecodeElementType(elementType, stream);
			}
		}

		private ElementType GetElementType(MemoryStream blob)
		{
			return (ElementType)blob.ReadByte();
		}

		/// <summary>
		/// Each counted item takes at least one byte, so a count larger than the bytes left is
		/// rejected before arrays are sized from it; a count of 300 with 10 bytes remaining throws.
		/// </summary>
		private static uint ReadCount(MemoryStream blob)
		{
			var count = blob.ReadUnsigned();
			if (count > blob.Length - blob.Position)
				throw new InvalidOperationException($"Signature count {count} exceeds the remaining blob length.");
			return count;
		}

		/// <summary>
		/// Recursive: each compound case reads its nested types from the same stream.
		/// EnsureSufficientExecutionStack throws InsufficientExecutionStackException instead of
		/// overflowing on deeply nested input such as long chains of Ptr.
		/// </summary>
		private string DecodeElementType(ElementType elementType, MemoryStream blob)
		{
			RuntimeHelpers.EnsureSufficientExecutionStack();
			switch (elementType)
			{
				case ElementType.Void:
					return "void";
				case ElementType.Boolean:
					return "bool";
				case ElementType.Char:
					return "char";
				case ElementType.I1:
					return "int8";
				case ElementType.U1:
					return "uint8";
				case ElementType.I2:
					return "int16";
				case ElementType.U2:
					return "uint16";
				case ElementType.I4:
					return "int32";
				case ElementType.U4:
					return "uint32";
				case ElementType.I8:
					return "int64";
				case ElementType.U8:
					return "uint64";
				case ElementType.R4:
					return "float32";
				case ElementType.R8:
					return "float64";
				case ElementType.String:
					return "string";
				// The pointee type follows in the blob, so Ptr then I4 yields "int32*".
				case ElementType.Ptr:
					{
						var elementType2 = GetElementType(blob);
						return DecodeElementType(elementType2, blob) + "*";
					}
				case ElementType.ByRef:
					{
						var elementType2 = GetElementType(blob);
						return "&" + DecodeElementType(elementType2, blob);
					}
				// ValueType and Class are followed by a coded TypeDefOrRef index, which is
				// resolved to a name.
				case ElementType.ValueType:
					return "valuetype " + DecodeTypeDefOrRefOrSpec(blob);
				case ElementType.Class:
					return "class " + DecodeTypeDefOrRefOrSpec(blob);
				// Var is an index into the owning type's generic parameters, so index 0 prints as
				// "!0".
				case ElementType.Var:
					{
						var index = blob.ReadUnsigned();
						return $"!{index}";
					}
				// The sizes and lower bounds are read only to move the stream past them, so the
				// next element starts at the right byte. The output keeps just the element type
				// and rank, for example "int32[rank:2]".
				case ElementType.Array:
					{
						var elementType2 = GetElementType(blob);
						var baseValue = DecodeElementType(elementType2, blob);
						int rank = blob.ReadByte();
						var numSizes = blob.ReadByte();
						var sizes = new byte[numSizes];
						for (int i = 0; i < numSizes; i += 1)
							sizes[i] = (byte)blob.ReadByte();
						var numLower = blob.ReadByte();
						var lowerBounds = new byte[numLower];
						for (int i = 0; i < numLower; i += 1)
							lowerBounds[i] = (byte)blob.ReadByte();
						return $"{baseValue}[rank:{rank}]";
					}
				// The generic type comes first, then an argument count and each argument; two
				// arguments int32 and string give "<base><int32, string>".
				case ElementType.GenericInst:
					{
						var type = GetElementType(blob);
						var baseValue = DecodeElementType(type, blob);
						var numElements = (byte)blob.ReadByte();
						var args = new string[numElements];
						for (int i = 0; i < numElements; i += 1)
						{
							var targType = GetElementType(blob);
							args[i] = DecodeElementType(targType, blob);
						}
						return $"{baseValue}<{String.Join(", ", args)}>";
					}
				case ElementType.TypedByRef:
					return "typedbyref";
				case ElementType.I:
					return "native int";
				case ElementType.U:
					return "native uint";
				// A nested method signature is decoded inline, and no vararg sentinel is accepted
				// inside it.
				case ElementType.FnPtr:
					{
						var funcPtrValue = DecodeMethodSigContents(blob, false);
						return "fnptr: " + funcPtrValue;
					}
				case ElementType.Object:
					return "object";
				case ElementType.SzArray:
					{
						var elementType2 = GetElementType(blob);
						var baseValue = DecodeElementType(elementType2, blob);
						return $"szarray {baseValue}[]";
					}
				// MVar indexes the method's generic parameters, printed as "!!0".
				case ElementType.MVar:
					{
						var index = blob.ReadUnsigned();
						return $"!!{index}";
					}
				case ElementType.Pinned:
					{
						var elementType2 = GetElementType(blob);
						return DecodeElementType(elementType2, blob) + " pinned";
					}
				case ElementType.SysType:
					return "native type";
				// A modifier is followed by its modifier type and then the modified type, which
				// can itself carry further modifiers through recursion.
				case ElementType.Cmod_Opt:
				case ElementType.Cmod_Reqd:
					return $"{elementType} {DecodeTypeDefOrRefOrSpec(blob)} {DecodeElementType(GetElementType(blob), blob)}";
				default:
					throw new InvalidOperationException($"Unsupported element type {elementType}");
			}
		}

		/// <summary>
		/// Leading custom modifiers are consumed until a real element type appears, and that byte
		/// is then decoded as the field's type.
		/// </summary>
		private string DecodeFieldType(MemoryStream blob)
		{
			var ret = new StringBuilder();
			ElementType elementType;
			while (true)
			{
				elementType = GetElementType(blob);
				if (elementType != ElementType.Cmod_Opt && elementType != ElementType.Cmod_Reqd)
					break;
				ret.Append($" {elementType} {DecodeTypeDefOrRefOrSpec(blob)}");
			}

			ret.Append(DecodeElementType(elementType, blob));
			return ret.ToString();
		}

		private string DecodeType(MemoryStream blob)
		{
			bool foundSentinel;
			return DecodeType(blob, false, out foundSentinel);
		}

		/// <summary>
		/// Works like DecodeFieldType, but a Sentinel byte is accepted as "..." only when
		/// allowSentinel is set; otherwise it throws.
		/// </summary>
		private string DecodeType(MemoryStream blob, bool allowSentinel, out bool foundSentinel)
		{
			var ret = new StringBuilder();
			ElementType elementType;
			while (true)
			{
				elementType = GetElementType(blob);
				if (elementType == ElementType.Sentinel)
				{
					if (allowSentinel)
					{
						foundSentinel = true;
						return "...";
					}
					throw new InvalidOperationException("Found sentinel where we weren't expecting it.");
				}
				if (elementType != ElementType.Cmod_Opt && elementType != ElementType.Cmod_Reqd)
					break;
				ret.Append($"{elementType} {DecodeTypeDefOrRefOrSpec(blob)} ");
			}

			ret.Append(DecodeElementType(elementType, blob));
			foundSentinel = false;
			return ret.ToString();
		}

		/// <summary>
		/// Passes false, so a MethodDef signature never accepts a vararg sentinel.
		/// </summary>
		private string DecodeMethodDefSig(BlobToken token)
		{
			return DecodeMethodSig(token, false);
		}

		private string DecodeMethodSig(BlobToken token, bool isRef)
		{
			using (var stream = new MemoryStream(_Skimmer.GetBlob(in token)))
			{
				return DecodeMethodSigContents(stream, isRef);
			}
		}

		/// <summary>
		/// The first byte's low nibble is the calling kind and its high nibble the flags; 0x25, for
		/// example, splits into kind 0x05 and flags 0x20.
		/// </summary>
		private string DecodeMethodSigContents(MemoryStream blob, bool allowVarArgsSentinel)
		{
			var ret = new StringBuilder();

			int firstByte = blob.ReadByte();
			var kind = (SignatureKind)(byte)(firstByte & 0x0F);
			var flags = (SignatureFlags)(byte)(firstByte & 0xF0);

			if (flags.HasFlag(SignatureFlags.HASTHIS))
				ret.Append("HASTHIS ");
			if (flags.HasFlag(SignatureFlags.EXPLICITTHIS))
				ret.Append("EXPLICITTHIS ");

			bool isVariadic = false;
			switch (kind)
			{
				case SignatureKind.DEFAULT:
				case SignatureKind.VARARG:
					isVariadic = kind == SignatureKind.VARARG;
					if (flags.HasFlag(SignatureFlags.GENERIC))
					{
						// When the generic flag is set, the generic parameter count sits before
						// the parameter count and must be read first.
						var numGenParams = blob.ReadUnsigned();
						ret.Append($"GENERIC {numGenParams}");
					}
					else
					{
						ret.Append("DEFAULT");
					}
					break;
				case SignatureKind.C:
				case SignatureKind.STDCALL:
				case SignatureKind.THISCALL:
				case SignatureKind.FASTCALL:
				case SignatureKind.UNMANAGED:
					ret.Append(kind);
					break;
				default:
					throw new InvalidOperationException($"Unexpected signature kind for StandalongMethodSig: {kind}.");
			}

			// Layout is parameter count, then return type, then that many parameter types.
			var paramCount = blob.ReadUnsigned();
			ret.Append(" " + DecodeType(blob)); // this is the 'return type'
			var paramTypes = new List<string>();
			for (var j = 0U; j < paramCount; j += 1)
			{
				// A sentinel is accepted only when the caller allows it and the kind is VARARG.
				var returned = DecodeType(blob, allowVarArgsSentinel && isVariadic, out var foundSentinel);
				paramTypes.Add(returned);
				if (foundSentinel)
				{
					// The sentinel is not a parameter, so j is stepped back to read one more type;
					// with paramCount 2 and a sentinel after the first, the output is "(int32,
					// ..., string)". At j 0 the uint wraps and the loop increment brings it back
					// to 0.
					j -= 1;
				}
			}
			ret.Append("(" + String.Join(", ", paramTypes) + ")");

			return ret.ToString();
		}

		private string DecodeMethodRefSig(BlobToken token)
		{
			// Passes true, so MemberRef signatures may mark vararg extras with a sentinel.
			return DecodeMethodSig(token, true);
		}

		private string DecodeTypeDefOrRefOrSpec(MemoryStream blob)
		{
			var token = new TypeDefOrRefToken(_Skimmer, blob.ReadUnsigned());
			return GetNameFor(token);
		}

		/// <summary>
		/// A property signature has the PROPERTY kind with an optional HASTHIS flag, then a count,
		/// the property type with any modifiers, and that many parameter types.
		/// </summary>
		private string DecodePropertySig(BlobToken token)
		{
			var ret = new StringBuilder();
			using (var blob = new MemoryStream(_Skimmer.GetBlob(in token)))
			{
				int firstByte = blob.ReadByte();
				var kind = (SignatureKind)(byte) (firstByte & 0x0F);
				var flags = (SignatureFlags)(byte) (firstByte & 0xF0);
				if (kind != SignatureKind.PROPERTY)
					throw new InvalidOperationException($"Unexpected signature kind for StandalongMethodSig: {kind}.");

				ret.Append(kind);
				if (flags.HasFlag(SignatureFlags.HASTHIS))
					ret.Append(" HASTHIS");

				uint numParams = ReadCount(blob);
				ElementType elementType;
				while (true)
				{
					elementType = GetElementType(blob);
					if (elementType != ElementType.Cmod_Opt && elementType != ElementType.Cmod_Reqd)
						break;
					ret.Append($" {elementType} {DecodeTypeDefOrRefOrSpec(blob)}");
				}
				ret.Append(DecodeElementType(elementType, blob));

				var paramTypes = new string[numParams];
				for (uint j = 0; j < numParams; j += 1)
				{
					paramTypes[j] = DecodeType(blob, false, out var foundSentinel);
				}
				ret.Append("(" + String.Join(", ", paramTypes) + ")");
			}

			return ret.ToString();
		}

		private string DecodeLocalVarSig(BlobToken token)
		{
			using (var blob = new MemoryStream(_Skimmer.GetBlob(in token)))
			{
				// Only the low nibble is checked, so flag bits in the first byte are ignored.
				var kind = (SignatureKind)(byte) (blob.ReadByte() & 0x0f);
				if (kind != SignatureKind.LOCAL_SIG)
					throw new InvalidOperationException($"Unexpected signature kind for StandalongMethodSig: {kind}.");

				var count = ReadCount(blob);
				var locals = new string[count];
				for (int i = 0; i < count; i += 1)
				{
					var type = GetElementType(blob);
					// Each local is decoded straight with DecodeElementType, which handles the
					// Pinned and custom-modifier cases itself.
					locals[i] = DecodeElementType(type, blob);
				}
				return "LOCAL_SIG: {" + String.Join(", ", locals) + "}";
			}
		}

		/// <summary>
		/// The blob must start with the byte 0x0a and then hold an argument count and the type
		/// arguments, giving text like "&lt;int32, string&gt;".
		/// </summary>
		private string DecodeMethodSpecInstantiation(BlobToken token)
		{
			using (var blob = new MemoryStream(_Skimmer.GetBlob(in token)))
			{
				var blob0 = blob.ReadByte();
				if (blob0 != 0x0a)
					throw new InvalidOperationException("MethodSpec signature didn't start with GENERICINST");

				var count = ReadCount(blob);
				var args = new string[count];
				for (uint i = 0; i < count; i += 1)
				{
					var type = GetElementType(blob);
					args[i] = DecodeElementType(type, blob);
				}
				return "<" + String.Join(", ", args) + ">";
			}
		}

		public string DecodeFieldSig(BlobToken token)
		{
			using (var blob = new MemoryStream(_Skimmer.GetBlob(in token)))
			{
				var kind = (SignatureKind)(byte)(blob.ReadByte() & 0x0f);
				if (kind != SignatureKind.FIELD)
					throw new InvalidOperationException($"Unexpected signature kind for StandalongMethodSig: {kind}.");

				return "FIELD " + DecodeFieldType(blob);
			}
		}

		/// <summary>
		/// GetNameForRawToken routes StandAloneSig tokens here, so they are read as method
		/// signatures with the sentinel allowed. GetLocalVarSigInfo decodes the same kind of row as
		/// locals.
		/// </summary>
		private string DecodeStandaloneMethodSig(BlobToken token)
		{
			using (var blob = new MemoryStream(_Skimmer.GetBlob(in token)))
			{
				return DecodeMethodSigContents(blob, true);
			}
		}

		private string GetNameFor(StandAloneSigToken token)
		{
			var row = _Skimmer.GetStandAloneSig(in token);
			return DecodeStandaloneMethodSig(row.Signature);
		}

		/// <summary>
		/// The owner comes from _MethodOwners, which throws KeyNotFoundException for a method no
		/// type lists. The owner's name is always built without asDecl, and with asDecl the
		/// method's own parameters and constraints are appended, as in "N.C.M&lt;T : N.I&gt;".
		/// </summary>
		public string GetNameFor(MethodDefToken token, bool asDecl = false)
		{
			var row = _Skimmer.GetMethodDef(in token);

			var owner = _MethodOwners[token];

			string methodParams = null;
			if (asDecl && _GenericParams.TryGetValue(token.ToTypeOrMethodDefToken(), out var genParams))
			{
				var partToExpand = genParams.Select(genParam => new
				{
					genParam,
					paramName = _Skimmer.GetString(genParam.Param.Name),
				}).Select(a =>
				{
					return a.genParam.Constraints.Count > 0
						? a.paramName + " : " + String.Join(", ", a.genParam.Constraints.Select(c => GetNameFor(c.Constraint)))
						: a.paramName;
				});

				methodParams = "<" + String.Join(", ", partToExpand) + ">";
			}
			return GetNameFor(owner.RowToken) + "." + _Skimmer.GetString(row.Name) + methodParams;
		}

		/// <summary>
		/// Nested types recurse through their enclosing types, passing asDecl on, so B nested in A
		/// in namespace N gives "N.A.B". An empty namespace or owner prefix drops the dot.
		/// </summary>
		public string GetNameFor(TypeDefToken token, bool asDecl = false)
		{
			// Guards long nesting chains, since each enclosing type adds a recursive call.
			RuntimeHelpers.EnsureSufficientExecutionStack();
			var row = _Skimmer.GetTypeDef(in token);

			string owningNamespace;
			if (_TypeOwners.TryGetValue(token, out var ownerToken))
				owningNamespace = GetNameFor(ownerToken, asDecl);
			else
				owningNamespace = _Skimmer.GetString(row.TypeNamespace);

			string typeParams = null;
			if (asDecl && _GenericParams.TryGetValue(token.ToTypeOrMethodDefToken(), out var genParams))
			{
				var partToExpand = genParams.Select(genParam => new
				{
					genParam,
					paramName = _Skimmer.GetString(genParam.Param.Name),
				}).Select(a =>
				{
					return a.genParam.Constraints.Count > 0
						? a.paramName + " : " + String.Join(", ", a.genParam.Constraints.Select(c => GetNameFor(c.Constraint)))
						: a.paramName;
				});

				typeParams = "<" + String.Join(", ", partToExpand) + ">";
			}

			return (owningNamespace != ""
				? owningNamespace + "." + _Skimmer.GetString(row.TypeName)
				: _Skimmer.GetString(row.TypeName)
				) + typeParams;
		}

		/// <summary>
		/// A custom attribute type is its constructor, either a MemberRef or a MethodDef.
		/// </summary>
		public string GetNameFor(CustomAttributeTypeToken token)
		{
			if (token.IsMemberRefToken)
				return GetNameFor(token.ToMemberRefToken());
			else if (token.IsMethodDefToken)
				return GetNameFor(token.ToMethodDefToken());
			else
				throw new InvalidOperationException("Strange token");
		}

		public string GetNameFor(FieldToken token)
		{
			var row = _Skimmer.GetField(in token);
			// Keyed by the row's own token as built in the constructor, and it throws if no type
			// lists this field.
			var owner = _FieldOwners[row.RowToken];
			return GetNameFor(owner.RowToken) + "." + _Skimmer.GetString(row.Name);
		}

		private string GetNameFor(TypeSpecToken token)
		{
			var row = _Skimmer.GetTypeSpec(in token);
			return DecodeTypeSpecSignature(row.Signature);
		}

		private string GetNameFor(MethodSpecToken token)
		{
			var row = _Skimmer.GetMethodSpec(in token);
			// Gives the generic method's name, and the instantiation is added after a space, as in
			// "N.C.M <int32>".
			var methodRef = GetNameFor(row.Method);
			var instantiation = DecodeMethodSpecInstantiation(row.Instantiation);
			return $"{methodRef} {instantiation}";
		}

		/// <summary>
		/// Only namespace and name are used, so the resolution scope (assembly or module) does not
		/// appear in the result.
		/// </summary>
		private string GetNameFor(TypeRefToken typeRefToken)
		{
			var typeRef = _Skimmer.GetTypeRef(in typeRefToken);
			var owningNamespace = _Skimmer.GetString(typeRef.TypeNamespace);
			if (owningNamespace != "")
				return owningNamespace + "." + _Skimmer.GetString(typeRef.TypeName);
			else
				return _Skimmer.GetString(typeRef.TypeName);
		}

		/// <summary>
		/// Resolves the three kinds a coded TypeDefOrRef index can hold and throws for anything
		/// else.
		/// </summary>
		private string GetNameFor(TypeDefOrRefToken token)
		{
			if (token.IsTypeDefToken)
				return GetNameFor(token.ToTypeDefToken());
			else if (token.IsTypeRefToken)
				return GetNameFor(token.ToTypeRefToken());
			else if (token.IsTypeSpecToken)
				return GetNameFor(token.ToTypeSpecToken());
			else
				throw new InvalidOperationException("Invalid token");
		}

		private string GetNameFor(MethodDefOrRefToken token, bool asDecl = false)
		{
			if (token.IsMemberRefToken)
				return GetNameFor(token.ToMemberRefToken());
			else if (token.IsMethodDefToken)
				return GetNameFor(token.ToMethodDefToken(), asDecl);
			else
				throw new InvalidOperationException($"Can't get name of strange MethodDefOrRefToken {token}");
		}

		private string GetNameFor(MemberRefToken token)
		{
			var memberRef = _Skimmer.GetMemberRef(in token);
			return GetNameFor(memberRef.Class) + "." + _Skimmer.GetString(memberRef.Name);
		}

		/// <summary>
		/// MemberRef parents include ModuleRef and MethodDef as well as the three type kinds, so
		/// the result is the name prefix for the member.
		/// </summary>
		private string GetNameFor(MemberRefParentToken token)
		{
			if (token.IsMethodDefToken)
				return GetNameFor(token.ToMethodDefToken());
			else if (token.IsModuleRefToken)
				return GetNameFor(token.ToModuleRefToken());
			else if (token.IsTypeDefToken)
				return GetNameFor(token.ToTypeDefToken());
			else if (token.IsTypeRefToken)
				return GetNameFor(token.ToTypeRefToken());
			else if (token.IsTypeSpecToken)
				return GetNameFor(token.ToTypeSpecToken());
			else
				throw new InvalidOperationException($"Can't get name of strange MemberRefParentToken {token}");
		}

		/// <summary>
		/// A ModuleRef resolves to its name alone.
		/// </summary>
		private string GetNameFor(ModuleRefToken token)
		{
			var moduleRef = _Skimmer.GetModuleRef(in token);
			return _Skimmer.GetString(moduleRef.Name);
		}
	}
}
