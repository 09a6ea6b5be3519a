/*
 * Holds an offset into a skimmer's string stream together with that skimmer. It range-checks the
 * offset and resolves to the string itself through ToString.
 */
using System;
using System.Runtime.CompilerServices;

namespace Seltavex.Metadata
{
    public readonly struct StringToken : IEquatable<StringToken>
    {
        public StringToken(MDSkimmer skimmer, uint value) {
            Skimmer = skimmer;
            Value = value;
        }

        public MDSkimmer Skimmer { get; }
		public uint Value { get; }

		public void Validate() {
			// When validation is on, any offset at or past the stream length throws. Unlike the
			// blob token, there is no exception for an empty stream, so offset 0 fails against a
			// zero-length string stream.
			if (Skimmer.ValidateTokens && Value >= Skimmer.StringStreamLength) {
				throw new InvalidTokenException($"String token: {Value} is outside of the string stream.");
			}
		}

		/// <summary>
		/// Returns the resolved string rather than a description of the token, so interpolating a
		/// token reads from the stream.
		/// </summary>
		public override string ToString() => Skimmer.GetString(this);

		[Obsolete("Use FastEquals")]
		public bool Equals(StringToken other) => this.FastEquals(other);
		[Obsolete("Use FastEquals")]
		public override bool Equals(object? obj) { if (obj is StringToken st) { return this.FastEquals(st); } return false; }
		public override int GetHashCode() => Skimmer.GetHashCode() ^ (int)Value;

		public bool FastEquals(in StringToken other) => FastEquals(this, other);
		public static bool FastEquals(in StringToken first, in StringToken second) => first.Value == second.Value && first.Skimmer == second.Skimmer;

		[Obsolete("Use FastEquals")]
		public static bool operator ==(StringToken first, StringToken second) => FastEquals(first, second);
		[Obsolete("Use !FastEquals")]
		public static bool operator !=(StringToken first, StringToken second) => !FastEquals(first, second);
	}
}
