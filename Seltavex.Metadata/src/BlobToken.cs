/*
 * Pairs a byte offset into a skimmer's blob stream with the skimmer it came from, so the token can
 * range-check itself and fetch its bytes through that same skimmer. Equality and hashing use both
 * the offset and the skimmer, so the same offset taken from two different skimmers does not
 * compare equal.
 */
using System;
using System.Runtime.CompilerServices;

namespace Seltavex.Metadata
{
    public readonly struct BlobToken : IEquatable<BlobToken>
    {
        public BlobToken(MDSkimmer skimmer, uint value) {
            Skimmer = skimmer;
            Value = value;
        }

        public MDSkimmer Skimmer { get; }
        public uint Value { get; }

		public void Validate() {
			// Offset zero is let through when the blob stream is empty. Otherwise, when validation
			// is on, any offset at or past the length throws: with a 10-byte stream, offset 9
			// passes and offset 10 fails.
			if (Value == 0 && Skimmer.BlobStreamLength == 0) {
				return;
			}
			if (Skimmer.ValidateTokens && Value >= Skimmer.BlobStreamLength) {
				throw new InvalidTokenException($"Blob token: {this} is outside of the blob stream.");
			}
		}

		public byte[] GetBlob() => Skimmer.GetBlob(this);

		public override string ToString() => $"BlobToken: {Value}";

		[Obsolete("Use FastEquals")]
		public bool Equals(BlobToken other) => this.FastEquals(other);
		[Obsolete("Use FastEquals")]
		public override bool Equals(object? obj) { if (obj is BlobToken bt) { return this.FastEquals(bt); } return false; }
		public override int GetHashCode() => Skimmer.GetHashCode() ^ (int)Value;

		public bool FastEquals(in BlobToken other) => FastEquals(this, other);
		/// <summary>
		/// Both the offset and the skimmer must match.
		/// </summary>
		public static bool FastEquals(in BlobToken first, in BlobToken second) => first.Value == second.Value && first.Skimmer == second.Skimmer;

		[Obsolete("Use FastEquals")]
		public static bool operator ==(BlobToken first, BlobToken second) => FastEquals(first, second);
		[Obsolete("Use !FastEquals")]
		public static bool operator !=(BlobToken first, BlobToken second) => !FastEquals(first, second);
	}
}
