/*
 * Holds the result of analysing one assembly: its identity and image details, flags raised while
 * reading its metadata, and the referenced APIs that match known breaking changes.
 */
using System.Collections.Generic;

namespace FensaTo.BreakingChangeAnalysis
{
    public class AssemblyReport
    {
        public string BinHash { get; set; }
        public string AssemblyName { get; set; }
        public string AssemblyVersion { get; set; }
        public string AssemblyCulture { get; set; }
        public string PublicKeyOrToken { get; set; }
        public string TargetFrameworkMoniker { get; set; }
        public string Architecture { get; set; }
        public uint CorFlags { get; set; }
        public string ImageVersion { get; set; }
        public bool HasCircularMetadata { get; set; }
        public bool HasNotSupportedMetadata { get; set; }
        public bool HasInvalidTokens { get; set; }
        /// <summary>
        /// Each entry reads "Kind - assembly - docId", with one entry for each matched breaking
        /// change.
        /// </summary>
        public List<string> ProblematicApis { get; set; }
    }
}
