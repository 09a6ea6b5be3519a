/*
 * Holds an offset into a skimmer's user string stream together with that skimmer. It validates the
 * offset and resolves the string through ToString.
 */
using System;
using System.Runtime.CompilerServices;

namespace Seltavex.Metadata
{
    public readonly struct UserStringToken : IEquatable<UserStringToken>
    {
        public UserStringToken(MDSkimmer skimmer, uint value) {
            Skimmer = skimmer;
            Value = value;
        }

        public MDSkimmer Skimmer { get; }
        public uint Value { get; }

		public void Validate() {
			// When validation is on, an offset equal to or beyond the stream length throws. No
			// exception is made for an empty stream.
			if (Skimmer.ValidateTokens && Value >= Skimmer.USStreamLength) {
				throw new InvalidTokenException($"User string token: {Value} is outside of the user string stream.");
			}
		}

		public override string ToString() => Skimmer.GetUserString(this);

		[Obsolete("Use FastEquals")]
		public bool Equals(UserStringToken other) => this.FastEquals(other);
		[Obsolete("Use FastEquals")]
		public override bool Equals(object? obj) { if (obj is UserStringToken ust) { return this.FastEquals(ust); } return false; }
		public override int GetHashCode() => Skimmer.GetHashCode() ^ (int)Value;

		public bool FastEquals(in UserStringToken other) => FastEquals(this, other);
		public static bool FastEquals(in UserStringToken first, in UserStringToken second) => first.Value == second.Value && first.Skimmer == second.Skimmer;

		[Obsolete("Use FastEquals")]
		public static bool operator ==(UserStringToken first, UserStringToken second) => FastEquals(first, second);
		[Obsolete("Use !FastEquals")]
		public static bool operator !=(UserStringToken first, UserStringToken second) => !FastEquals(first, second);

		/// <summary>
		/// Builds the IL operand form by putting 0x70, the user string table tag from ECMA-335, in
		/// the top byte. For example, offset 0x1A gives 0x7000001A. The offset is ORed in without
		/// any masking.
		/// </summary>
		public uint ToRawILToken() => 0x7000_0000 | Value;
	}
}
