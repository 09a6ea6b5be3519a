/*
 * Identifies a row of the Assembly table within one MDSkimmer and resolves it to an AssemblyRow
 * through GetRow. It converts to and from raw IL tokens. It can also re-encode itself as a
 * HasCustomAttributeToken or a HasDeclSecurityToken, which pack the row number above a small tag
 * in the low bits. Equality compares Value and the identity of the skimmer, while ordering and
 * arithmetic use Value alone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Seltavex.Metadata
{
	public readonly struct AssemblyToken
		: IEquatable<AssemblyToken>
	{
		public AssemblyToken(MDSkimmer skimmer, uint value)
		{
			this.Skimmer = skimmer;
			this.Value = value;
		}

		public MDSkimmer Skimmer { get; }
		public uint Value { get; }

		public AssemblyRow GetRow()
		{
			return this.Skimmer.GetAssembly(in this);
		}

		public HasCustomAttributeToken ToHasCustomAttributeToken() {
			// Shifting by five frees the low five bits for the tag. Value 3 becomes 96, and adding
			// 14 gives 110; ret & 31 gives back 14 and ret >> 5 gives back 3.
			uint ret = Value << 5;
			ret += 14; // uint index, 14 = 0b01110
			return new HasCustomAttributeToken(Skimmer, ret);
		}

		public HasDeclSecurityToken ToHasDeclSecurityToken() {
			// Here only two low bits are freed: Value 3 becomes 12, adding 2 gives 14, and 14 >> 2
			// recovers 3.
			uint ret = Value << 2;
			ret += 2; // uint index, 2 = 0b010
			return new HasDeclSecurityToken(Skimmer, ret);
		}

		[ExcludeFromCodeCoverage]
		public uint ToRawILToken()
		{
			// Same layout as the other raw tokens: the table index sits in the top byte and Value
			// in the low 24 bits.
			return this.Value | (uint)TableIndex.Assembly << 24;
		}

		[ExcludeFromCodeCoverage]
		public static AssemblyToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
		{
			if ((rawToken & 0xFF000000u) != (uint)TableIndex.Assembly << 24)
			{
				throw new InvalidOperationException("The token is not of the right type");
			}
			return new AssemblyToken(skimmer, rawToken & 0xFFFFFF);
		}

		public override int GetHashCode()
		{
			return this.Skimmer.GetHashCode() ^ (int)this.Value;
		}

		[Obsolete("Use FastEquals")]
		public bool Equals(AssemblyToken other) => this.FastEquals(in other);
		[Obsolete("Use FastEquals")]
		public override bool Equals(object other) => other is AssemblyToken token && this.FastEquals(in token);

		[Conditional("DEBUG")]
		public void Validate()
		{
			// Value may equal rowcount; larger values throw.
			if (this.Skimmer.ValidateTokens && this.Value > this.Skimmer.GetRowCount(TableIndex.Assembly))
			{
				throw new InvalidTokenException($"AssemblyToken {this} is outside the rowcount {this.Skimmer.GetRowCount(TableIndex.Assembly)}.");
			}
		}

		public override string ToString()
		{
			return $"AssemblyToken: {this.Value}";
		}

		/// <inheritdoc cref="FastEquals(in AssemblyToken, in AssemblyToken)"/>
		public bool FastEquals(in AssemblyToken other)
		{
			return FastEquals(in this, in other);
		}

		/// <summary>
		/// Checks to see if the two tokens are equal. WARNING: This checks identity since MDSkimmer has no equality implementation.
		/// </summary>
		public static bool FastEquals(in AssemblyToken token1, in AssemblyToken token2)
		{
			return token1.Value == token2.Value && object.ReferenceEquals(token1.Skimmer, token2.Skimmer);
		}

		[Obsolete("Use FastEquals")]
		public static bool operator ==(AssemblyToken token1, AssemblyToken token2) => FastEquals(in token1, in token2);
		[Obsolete("Use !FastEquals")]
		public static bool operator !=(AssemblyToken token1, AssemblyToken token2) => !FastEquals(in token1, in token2);
		/// <summary>
		/// Comparisons look only at Value and ignore which skimmer the tokens belong to.
		/// </summary>
		public static bool operator <(AssemblyToken token1, AssemblyToken token2) => token1.Value < token2.Value;
		public static bool operator <=(AssemblyToken token1, AssemblyToken token2) => token1.Value <= token2.Value;
		public static bool operator >(AssemblyToken token1, AssemblyToken token2) => token1.Value > token2.Value;
		public static bool operator >=(AssemblyToken token1, AssemblyToken token2) => token1.Value >= token2.Value;
		public static AssemblyToken operator +(AssemblyToken token, uint i) => new AssemblyToken(token.Skimmer, token.Value + i);
		public static AssemblyToken operator ++(AssemblyToken token) => token + 1;
		public static AssemblyToken operator -(AssemblyToken token, uint i) => new AssemblyToken(token.Skimmer, token.Value - i);
		public static AssemblyToken operator --(AssemblyToken token) => token - 1;
		public IEnumerable<AssemblyToken> RangeTo(AssemblyToken stopToken)
		{
			// Steps upward with ++ until it passes stopToken, yielding each token lazily; the
			// sequence is empty when this exceeds stopToken.
			for (var token = this; token <= stopToken; ++token)
			{
				yield return token;
			}
		}
	}
}
