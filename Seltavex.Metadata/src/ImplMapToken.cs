/*
 * Identifies a row of the ImplMap table inside a given MDSkimmer and reads it back as an
 * ImplMapRow through GetRow. It converts to and from raw IL tokens by placing the table index in
 * the high byte and the row number in the low 24 bits. Equality checks Value plus the reference
 * identity of the skimmer, while the ordering and arithmetic operators act on Value only.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Seltavex.Metadata
{
	public readonly struct ImplMapToken
		: IEquatable<ImplMapToken>
	{
		public ImplMapToken(MDSkimmer skimmer, uint value)
		{
			this.Skimmer = skimmer;
			this.Value = value;
		}

		public MDSkimmer Skimmer { get; }
		public uint Value { get; }

		public ImplMapRow GetRow()
		{
			return this.Skimmer.GetImplMap(in this);
		}

		[ExcludeFromCodeCoverage]
		public uint ToRawILToken()
		{
			// For example, Value 5 gives a token whose low 24 bits are 5 and whose top byte is the
			// ImplMap table index.
			return this.Value | (uint)TableIndex.ImplMap << 24;
		}

		[ExcludeFromCodeCoverage]
		public static ImplMapToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
		{
			// Rejects raw tokens whose top byte names another table rather than converting them
			// silently.
			if ((rawToken & 0xFF000000u) != (uint)TableIndex.ImplMap << 24)
			{
				throw new InvalidOperationException("The token is not of the right type");
			}
			return new ImplMapToken(skimmer, rawToken & 0xFFFFFF);
		}

		public override int GetHashCode()
		{
			// Equal tokens share the skimmer reference and the Value, so they always produce the
			// same hash.
			return this.Skimmer.GetHashCode() ^ (int)this.Value;
		}

		/// <summary>
		/// Both Equals overloads and the == and != operators route to FastEquals, so they all share
		/// its identity-based rule.
		/// </summary>
		[Obsolete("Use FastEquals")]
		public bool Equals(ImplMapToken other) => this.FastEquals(in other);
		[Obsolete("Use FastEquals")]
		public override bool Equals(object other) => other is ImplMapToken token && this.FastEquals(in token);

		[Conditional("DEBUG")]
		public void Validate()
		{
			// Value may equal rowcount; larger values throw.
			if (this.Skimmer.ValidateTokens && this.Value > this.Skimmer.GetRowCount(TableIndex.ImplMap))
			{
				throw new InvalidTokenException($"ImplMapToken {this} is outside the rowcount {this.Skimmer.GetRowCount(TableIndex.ImplMap)}.");
			}
		}

		public override string ToString()
		{
			return $"ImplMapToken: {this.Value}";
		}

		/// <inheritdoc cref="FastEquals(in ImplMapToken, in ImplMapToken)"/>
		public bool FastEquals(in ImplMapToken other)
		{
			return FastEquals(in this, in other);
		}

		/// <summary>
		/// Checks to see if the two tokens are equal. WARNING: This checks identity since MDSkimmer has no equality implementation.
		/// </summary>
		public static bool FastEquals(in ImplMapToken token1, in ImplMapToken token2)
		{
			return token1.Value == token2.Value && object.ReferenceEquals(token1.Skimmer, token2.Skimmer);
		}

		[Obsolete("Use FastEquals")]
		public static bool operator ==(ImplMapToken token1, ImplMapToken token2) => FastEquals(in token1, in token2);
		[Obsolete("Use !FastEquals")]
		public static bool operator !=(ImplMapToken token1, ImplMapToken token2) => !FastEquals(in token1, in token2);
		/// <summary>
		/// Unlike equality, these operators never consult Skimmer.
		/// </summary>
		public static bool operator <(ImplMapToken token1, ImplMapToken token2) => token1.Value < token2.Value;
		public static bool operator <=(ImplMapToken token1, ImplMapToken token2) => token1.Value <= token2.Value;
		public static bool operator >(ImplMapToken token1, ImplMapToken token2) => token1.Value > token2.Value;
		public static bool operator >=(ImplMapToken token1, ImplMapToken token2) => token1.Value >= token2.Value;
		/// <summary>
		/// The new token keeps the original skimmer, and the result is not checked against the row
		/// count.
		/// </summary>
		public static ImplMapToken operator +(ImplMapToken token, uint i) => new ImplMapToken(token.Skimmer, token.Value + i);
		public static ImplMapToken operator ++(ImplMapToken token) => token + 1;
		public static ImplMapToken operator -(ImplMapToken token, uint i) => new ImplMapToken(token.Skimmer, token.Value - i);
		public static ImplMapToken operator --(ImplMapToken token) => token - 1;
		public IEnumerable<ImplMapToken> RangeTo(ImplMapToken stopToken)
		{
			// Lazily yields this and each successor through stopToken inclusive, and yields
			// nothing when this is already past stopToken.
			for (var token = this; token <= stopToken; ++token)
			{
				yield return token;
			}
		}
	}
}
