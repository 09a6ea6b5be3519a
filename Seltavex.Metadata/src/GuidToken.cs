/*
 * Holds an index into a skimmer's GUID stream together with that skimmer, validates the index, and
 * resolves the Guid through the skimmer. Two tokens are equal only when both the index and the
 * skimmer match.
 */
using System;
using System.Runtime.CompilerServices;

namespace Seltavex.Metadata
{
    public readonly struct GuidToken : IEquatable<GuidToken>
    {
        public GuidToken(MDSkimmer skimmer, uint value) {
            Skimmer = skimmer;
            Value = value;
        }

        public MDSkimmer Skimmer { get; }
		public uint Value { get; }

		public void Validate() {
			// The check is against a GUID count, not a byte length, and uses > rather than >=, so
			// an index equal to the count passes. With 3 GUIDs, index 3 is accepted and index 4
			// throws, but only when validation is on.
			if (Skimmer.ValidateTokens && Value > Skimmer.GuidStreamCount) {
				throw new InvalidTokenException($"Guid token: {this} is outside of the Guid stream.");
			}
		}

		public Guid GetGuid() => Skimmer.GetGuid(this);

		public override string ToString() => $"GuidToken: {Value}";

		[Obsolete("Use FastEquals")]
		public bool Equals(GuidToken other) => this.FastEquals(other);
		[Obsolete("Use FastEquals")]
		public override bool Equals(object? obj) { if (obj is GuidToken gt) { return this.FastEquals(gt); } return false; }
		public override int GetHashCode() => Skimmer.GetHashCode() ^ (int)Value;

		public bool FastEquals(in GuidToken other) => FastEquals(this, other);
		public static bool FastEquals(in GuidToken first, in GuidToken second) => first.Value == second.Value && first.Skimmer == second.Skimmer;

		[Obsolete("Use FastEquals")]
		public static bool operator ==(GuidToken first, GuidToken second) => FastEquals(first, second);
		[Obsolete("Use !FastEquals")]
		public static bool operator !=(GuidToken first, GuidToken second) => !FastEquals(first, second);
	}
}
