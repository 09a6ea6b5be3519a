/*
 * Wraps a row number of the AssemblyProcessor table together with the MDSkimmer that owns it, and
 * resolves it to an AssemblyProcessorRow through GetRow. Values convert to and from raw IL tokens:
 * the top byte holds the table index and the low 24 bits hold the row number. Two tokens are equal
 * only when the Value matches and both hold the very same skimmer instance. Ordering, arithmetic
 * and RangeTo use Value alone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Seltavex.Metadata
{
	public readonly struct AssemblyProcessorToken
		: IEquatable<AssemblyProcessorToken>
	{
		public AssemblyProcessorToken(MDSkimmer skimmer, uint value)
		{
			this.Skimmer = skimmer;
			this.Value = value;
		}

		public MDSkimmer Skimmer { get; }
		public uint Value { get; }

		public AssemblyProcessorRow GetRow()
		{
			// The skimmer does the lookup, and the token passes itself by readonly reference, so
			// the struct is not copied for the call.
			return this.Skimmer.GetAssemblyProcessor(in this);
		}

		[ExcludeFromCodeCoverage]
		public uint ToRawILToken()
		{
			// Value fills the low 24 bits and is ORed with the table byte, so a Value of 0x1000000
			// or more would overlap the table index.
			return this.Value | (uint)TableIndex.AssemblyProcessor << 24;
		}

		[ExcludeFromCodeCoverage]
		public static AssemblyProcessorToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
		{
			// Only the top byte is compared and the low 24 bits pass through unchanged, so a token
			// made by ToRawILToken converts back to the same Value.
			if ((rawToken & 0xFF000000u) != (uint)TableIndex.AssemblyProcessor << 24)
			{
				throw new InvalidOperationException("The token is not of the right type");
			}
			return new AssemblyProcessorToken(skimmer, rawToken & 0xFFFFFF);
		}

		public override int GetHashCode()
		{
			return this.Skimmer.GetHashCode() ^ (int)this.Value;
		}

		[Obsolete("Use FastEquals")]
		public bool Equals(AssemblyProcessorToken other) => this.FastEquals(in other);
		[Obsolete("Use FastEquals")]
		public override bool Equals(object other) => other is AssemblyProcessorToken token && this.FastEquals(in token);

		[Conditional("DEBUG")]
		public void Validate()
		{
			// Value may equal rowcount; larger values throw.
			if (this.Skimmer.ValidateTokens && this.Value > this.Skimmer.GetRowCount(TableIndex.AssemblyProcessor))
			{
				throw new InvalidTokenException($"AssemblyProcessorToken {this} is outside the rowcount {this.Skimmer.GetRowCount(TableIndex.AssemblyProcessor)}.");
			}
		}

		public override string ToString()
		{
			return $"AssemblyProcessorToken: {this.Value}";
		}

		/// <inheritdoc cref="FastEquals(in AssemblyProcessorToken, in AssemblyProcessorToken)"/>
		public bool FastEquals(in AssemblyProcessorToken other)
		{
			return FastEquals(in this, in other);
		}

		/// <summary>
		/// Checks to see if the two tokens are equal. WARNING: This checks identity since MDSkimmer has no equality implementation.
		/// </summary>
		public static bool FastEquals(in AssemblyProcessorToken token1, in AssemblyProcessorToken token2)
		{
			return token1.Value == token2.Value && object.ReferenceEquals(token1.Skimmer, token2.Skimmer);
		}

		[Obsolete("Use FastEquals")]
		public static bool operator ==(AssemblyProcessorToken token1, AssemblyProcessorToken token2) => FastEquals(in token1, in token2);
		[Obsolete("Use !FastEquals")]
		public static bool operator !=(AssemblyProcessorToken token1, AssemblyProcessorToken token2) => !FastEquals(in token1, in token2);
		/// <summary>
		/// Ordering ignores Skimmer, so tokens from two different skimmers compare by row number
		/// alone.
		/// </summary>
		public static bool operator <(AssemblyProcessorToken token1, AssemblyProcessorToken token2) => token1.Value < token2.Value;
		public static bool operator <=(AssemblyProcessorToken token1, AssemblyProcessorToken token2) => token1.Value <= token2.Value;
		public static bool operator >(AssemblyProcessorToken token1, AssemblyProcessorToken token2) => token1.Value > token2.Value;
		public static bool operator >=(AssemblyProcessorToken token1, AssemblyProcessorToken token2) => token1.Value >= token2.Value;
		/// <summary>
		/// Offsets keep the same skimmer and are not range checked; Validate can check the result.
		/// </summary>
		public static AssemblyProcessorToken operator +(AssemblyProcessorToken token, uint i) => new AssemblyProcessorToken(token.Skimmer, token.Value + i);
		public static AssemblyProcessorToken operator ++(AssemblyProcessorToken token) => token + 1;
		public static AssemblyProcessorToken operator -(AssemblyProcessorToken token, uint i) => new AssemblyProcessorToken(token.Skimmer, token.Value - i);
		public static AssemblyProcessorToken operator --(AssemblyProcessorToken token) => token - 1;
		public IEnumerable<AssemblyProcessorToken> RangeTo(AssemblyProcessorToken stopToken)
		{
			// The range includes both ends and is evaluated lazily. From 2 to 4 it yields 2, 3 and
			// 4, and if this is above stopToken it yields nothing.
			for (var token = this; token <= stopToken; ++token)
			{
				yield return token;
			}
		}
	}
}
