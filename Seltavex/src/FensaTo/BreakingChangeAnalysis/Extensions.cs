/*
 * Provides helpers used to fill an AssemblyReport: lowercase hex rendering of bytes, a Version
 * built from the four number columns of an Assembly row, the target framework string taken from
 * the assembly's TargetFrameworkAttribute, and a fallback for empty strings.
 */
using Seltavex.Metadata;
using System;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Text;

namespace FensaTo.BreakingChangeAnalysis
{
    internal static class Extensions
    {
        public static string ToHexString(this byte[] bytes)
        {
            // Each byte becomes two hex characters, e.g. {0x0A, 0xFF} gives "0aff"; an empty array
            // gives an empty string.
            var sb = new StringBuilder(bytes.Length * 2);

            for (int i = 0; i < bytes.Length; i++)
            {
                sb.Append(bytes[i].ToString("x2"));
            }

            return sb.ToString();
        }

        public static Version GetVersion(this AssemblyRow assembly)
        {
            return new Version(assembly.MajorVersion, assembly.MinorVersion, assembly.BuildNumber, assembly.RevisionNumber);
        }

        /// <summary>
        /// Scans the custom attributes attached to the assembly row. It returns the first fixed
        /// argument of the first attribute whose constructor belongs to a type named
        /// TargetFrameworkAttribute, or null when there is none; only the simple name is compared,
        /// not the namespace.
        /// </summary>
        public static string GetTFM(this AssemblyRow assembly)
        {
            var skimmer = assembly.RowToken.Skimmer;
            var targetToken = assembly.RowToken.ToHasCustomAttributeToken();
            var customAttributes = skimmer.GetCustomAttributes(true).Where(att => att.Parent.FastEquals(ref targetToken));

            foreach (var att in customAttributes)
            {
                // The constructor is either a MemberRef, whose parent must be a TypeDef or a
                // TypeRef, or a MethodDef; any other parent or token kind is passed over.
                if (att.Type.IsMemberRefToken)
                {
                    var member = att.Type.ToMemberRefToken().GetRow();
                    if (member.Class.IsTypeDefToken)
                    {
                        if (member.Class.ToTypeDefToken().GetRow().TypeName.ToString() != "TargetFrameworkAttribute")
                        {
                            continue;
                        }
                    }
                    else if (member.Class.IsTypeRefToken)
                    {
                        if (member.Class.ToTypeRefToken().GetRow().TypeName.ToString() != "TargetFrameworkAttribute")
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                else if (att.Type.IsMethodDefToken)
                {
                    // Find the defining type of this method
                    var mdToken = att.Type.ToMethodDefToken();
                    // A type owns the methods from its MethodListStart up to the next type's
                    // start, so the owner is the last type whose start is not above the token; a
                    // method-less type before it shares that start.
                    var definingType = skimmer.GetTypeDefs(true).Last(t => t.MethodListStart <= mdToken);

                    if (definingType.TypeName.ToString() != "TargetFrameworkAttribute")
                    {
                        continue;
                    }
                }
                else
                {
                    continue;
                }

                var decodedValue = SignatureParser.DecodeCustomAttributeValue(att);
                // Stops at the first matching attribute even when its first argument is not a
                // string, in which case the cast gives null.
                return decodedValue.FixedArgs.Count > 0 ? decodedValue.FixedArgs[0].Value as string : null;
            }

            return null;
        }

        public static string WithEmptyValue(this string str, string emptyValue)
        {
            // Both null and "" give emptyValue, e.g. an empty culture becomes "neutral".
            return string.IsNullOrEmpty(str) ? emptyValue : str;
        }
    }
}
