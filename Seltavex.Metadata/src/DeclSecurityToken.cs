namespace Seltavex.Metadata
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    /// <summary>
    /// A token representing a record in the DeclSecurity table.
    /// </summary>    
    readonly public struct DeclSecurityToken : IEquatable<DeclSecurityToken>
    {
        /// <summary>
        /// Constructs a new instance of the  struct.
        /// </summary >
        /// <param name="skimmer">The <see cref = "MDSkimmer" /> that interprets the metadata for which this token is valid.</param>
        /// <param name="value">The numeric value of the token.</param>
        public DeclSecurityToken(MDSkimmer skimmer, uint value)
        {
            // The skimmer is stored as given and is not checked for null; every other member
            // dereferences it.
            Skimmer = skimmer;
            Value = value;
        }
        /// <summary>
        /// Gets the MDSkimmer instance this token applies to.
        /// </summary>
        public MDSkimmer Skimmer { get; }
        /// <summary>
        /// Gets the numeric value of the token.
        /// </summary>
        public uint Value { get; }
        /// <summary>
        /// Gets the DeclSecurity row that this token points at.
        /// </summary>
        /// <returns></returns>
        public DeclSecurityRow GetRow() => Skimmer.GetDeclSecurity(this);
        /// <summary>
        /// This is a convenience method for converting tokens to the type that HasCustomAttribute coded index represents.
        /// </summary>
        /// <returns></returns>
        public HasCustomAttributeToken ToHasCustomAttributeToken()
        {
            // Five tag bits sit below the row index, so the index is shifted left by 5 before the
            // tag is added. For example, row 3 gives 3 << 5 = 96, and 96 + 8 = 104.
            uint tmpValue = Value << 5;
            // Tag 8 marks a DeclSecurity row within the HasCustomAttribute coded index. Indices at
            // or above 2^27 lose their top bits in the shift.
            tmpValue += 8;
            return new HasCustomAttributeToken(this.Skimmer, tmpValue);
        }
        /// <summary>
        /// Convert the token to an unsigned int that could be treated as an IL token.
        /// </summary>
        /// <returns></returns>
        public uint ToRawILToken()
        {
            // The table number goes in the top byte and the row index in the low 24 bits. A Value
            // wider than 24 bits would overwrite the table byte.
            return (Value | (uint)(TableIndex.DeclSecurity) << 24);
        }
        /// <summary>
        /// Takes an IL token as an unsigned int and turns it into an object.
        /// </summary>
        /// <param name="skimmer"></param>
        /// <param name="rawToken"></param>
        /// <returns></returns>
        public static DeclSecurityToken FromRawILToken(MDSkimmer skimmer, uint rawToken)
        {
            // Only the top byte is compared, so any row index, including 0, passes this check.
            if ((rawToken & 0xFF000000) != (uint)(TableIndex.DeclSecurity) << 24)
                throw new InvalidOperationException("The token is not of the right type");
            return new DeclSecurityToken(skimmer, rawToken & 0xFFFFFF);
        }
        /// <summary>
        /// Gets the hashcode for the token.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash combines the skimmer's hash with the value, to match FastEquals, which
            // compares both.
            return Skimmer.GetHashCode() ^ (int)Value;
        }
        /// <summary>
        /// Equals and the equality operators all route through FastEquals, so they agree with each
        /// other.
        /// </summary>
        [Obsolete("Use FastEquals", false)]
        public bool Equals(DeclSecurityToken other) => this.FastEquals(other);
        [Obsolete("Use FastEquals", false)]
        public override bool Equals(Object other) => other is DeclSecurityToken && this.FastEquals((DeclSecurityToken)other);
        /// <summary>
        /// Validates that this token is actually valid for the metadata.
        /// </summary>
        public void Validate()
        {
            // The check runs only when the skimmer has ValidateTokens set. It allows values up to
            // rowcount, so a one-past-the-end token throws.
            if (Skimmer.ValidateTokens && Value > Skimmer.GetRowCount(TableIndex.DeclSecurity))
            {
                throw new InvalidTokenException($"DeclSecurityToken {this} is outside the rowcount {Skimmer.GetRowCount(TableIndex.DeclSecurity)}.");
            }
        }
        /// <summary>
        /// Gets the string representation of the token.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"DeclSecurityToken: {Value}";
        }

        /// <summary>
        /// The in modifier passes the struct by reference without a copy.
        /// </summary>
        public bool FastEquals(in DeclSecurityToken other)
        {
            return FastEquals(this, other);
        }

        /// <summary>
        /// Tests equality of tokens, taking into account both the value of the token and the parent metadata.
        /// </summary>
        /// <param name="token1"></param>
        /// <param name="token2"></param>
        /// <returns></returns>
        public static bool FastEquals(in DeclSecurityToken token1, in DeclSecurityToken token2)
        {
            // The skimmer is compared by reference, so equal values from different skimmers are
            // not equal.
            return token1.Value == token2.Value && token1.Skimmer == token2.Skimmer;
        }
        [Obsolete("Use FastEquals", false)]
        public static bool operator ==(DeclSecurityToken token1, DeclSecurityToken token2) => token1.FastEquals(token2);

        [Obsolete("Use !FastEquals", false)]
        public static bool operator !=(DeclSecurityToken token1, DeclSecurityToken token2) => !token1.FastEquals(token2);
        /// <summary>
        /// Compares two tokens, taking into account the value but not the parent metadata.
        /// </summary>
        /// <param name="token1"></param>
        /// <param name="token2"></param>
        /// <returns></returns>
        public static bool operator <(DeclSecurityToken token1, DeclSecurityToken token2)
        {
            // The ordering operators ignore the skimmer, so tokens from different metadata can
            // still be ordered against each other.
            return token1.Value < token2.Value;
        }
        public static bool operator <=(DeclSecurityToken token1, DeclSecurityToken token2)
        {
            return token1.Value <= token2.Value;
        }
        public static bool operator >(DeclSecurityToken token1, DeclSecurityToken token2)
        {
            return token1.Value > token2.Value;
        }
        public static bool operator >=(DeclSecurityToken token1, DeclSecurityToken token2)
        {
            return token1.Value >= token2.Value;
        }
        /// <summary>
        /// Adds an offset value to a token.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="i"></param>
        /// <returns></returns>
        public static DeclSecurityToken operator +(DeclSecurityToken token, uint i)
        {
            // Addition is unchecked uint arithmetic and wraps on overflow, and the skimmer is
            // carried over to the result.
            return new DeclSecurityToken(token.Skimmer, token.Value + i);
        }
        public static DeclSecurityToken operator ++(DeclSecurityToken token)
        {
            return token + 1;
        }
        /// <summary>
        /// Subtracts an offset value from a token.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="i"></param>
        /// <returns></returns>
        public static DeclSecurityToken operator -(DeclSecurityToken token, uint i)
        {
            // Subtracting past 0 wraps to a very large value instead of throwing.
            return new DeclSecurityToken(token.Skimmer, token.Value - i);
        }
        public static DeclSecurityToken operator --(DeclSecurityToken token)
        {
            return token - 1;
        }
        /// <summary>
        /// Turns a pair of tokens into an enumeration of tokens.
        /// </summary>
        /// <param name="stopToken">The token to stop at, this token will also be included.</param>
        /// <returns></returns>
        public IEnumerable<DeclSecurityToken> RangeTo(DeclSecurityToken stopToken)
        {
            // The range includes stopToken. It yields nothing when this token is greater than
            // stopToken, and it never ends if stopToken.Value is uint.MaxValue.
            for (var tmp = this; tmp <= stopToken; tmp++)
            {
                yield return tmp;
            }
        }
    }
}
