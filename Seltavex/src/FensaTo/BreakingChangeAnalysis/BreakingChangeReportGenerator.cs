/*
 * Checks an assembly's outgoing references against a catalogue of known breaking changes and
 * builds an AssemblyReport from the result. The constructor loads the catalogue once, from an
 * embedded protobuf resource, into a lookup. Each ProduceReport call opens an MDSkimmer, reads
 * identity data from the first Assembly row, then matches the type references and member
 * references. References that fail to resolve are skipped and recorded as flags on a Context that
 * belongs to that one report.
 */
using Seltavex.Metadata;
using ProtoBuf;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

namespace FensaTo.BreakingChangeAnalysis
{
    public class BreakingChangeReportGenerator
    {
        /// <summary>
        /// Several changes can share one key, so this is a lookup rather than a dictionary; an
        /// unknown key yields an empty sequence, not an error.
        /// </summary>
        private readonly ILookup<(string assembly, string docId), BreakingChange> _BreakingChanges;

        public BreakingChangeReportGenerator()
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("FensaTo.BreakingChangeAnalysis.ApiDiff.bin"))
            {
                var breakingChanges = Serializer.Deserialize<List<BreakingChange>>(stream);
                // The tuple keys compare their strings exactly, so a reference matches only if its
                // lowercased assembly name and its doc ID equal the stored strings.
                _BreakingChanges = breakingChanges.ToLookup(bc => (bc.OriginatingAssembly, bc.DocId));
            }
        }

        public AssemblyReport ProduceReport(Stream assemblyStream)
        {
            using (var md = new MDSkimmer(assemblyStream))
            {
                return ProduceReport(md);
            }
        }

        public AssemblyReport ProduceReport(string assemblyPath)
        {
            using (var md = new MDSkimmer(assemblyPath))
            {
                return ProduceReport(md);
            }
        }

        private AssemblyReport ProduceReport(MDSkimmer md)
        {
            // Row 1 of the Assembly table supplies the name, version, culture and key of the
            // assembly being analysed.
            var thisAsm = new AssemblyToken(md, 1).GetRow();
            var context = new Context();

            // Initializer assignments run in the order written. ProblematicApis is built with
            // ToList before the three flags are read, so the flags reflect every reference
            // visited; moving the flags above it would report them all as false.
            return new AssemblyReport
            {
                BinHash = md.Explorer.FileExplorer.GetHash(HashAlgorithm.Create(nameof(HashAlgorithmName.MD5))).ToHexString(),
                AssemblyName = thisAsm.Name.ToString(),
                AssemblyVersion = thisAsm.GetVersion().ToString(),
                AssemblyCulture = thisAsm.Culture.ToString().WithEmptyValue("neutral"),
                PublicKeyOrToken = thisAsm.PublicKey.GetBlob().ToHexString(),
                TargetFrameworkMoniker = thisAsm.GetTFM(),
                Architecture = md.Architecture.ToString(),
                CorFlags = (uint)md.CorFlags,
                ImageVersion = md.VersionString,
                ProblematicApis = GenerateProblematicApis(md, context).ToList(),
                HasCircularMetadata = context.HasCircularMetadata,
                HasNotSupportedMetadata = context.HasNotSupportedMetadata,
                HasInvalidTokens = context.HasInvalidTokens
            };
        }

        /// <summary>
        /// Lazily yields one string per catalogued change that matches a reference, type references
        /// first and then member references; a reference matching three changes yields three
        /// strings.
        /// </summary>
        private IEnumerable<string> GenerateProblematicApis(MDSkimmer md, Context context)
        {
            foreach (var typeRef in md.GetTypeRefs(true))
            {
                if (typeRef.ResolutionScope.IsModuleRefToken || typeRef.ResolutionScope.IsModuleToken)
                    continue;

                string asm;
                string asmDocId;
                try
                {
                    // If the name or doc ID cannot be computed, the reference is skipped instead
                    // of failing the report, and the matching catch records which problem
                    // occurred.
                    asm = typeRef.GetAssemblyRefName().ToLowerInvariant();
                    asmDocId = typeRef.GetDocId();
                }
                catch (CircularMetadataReferenceException)
                {
                    context.HasCircularMetadata = true;
                    continue;
                }
                catch (InvalidTokenException)
                {
                    context.HasInvalidTokens = true;
                    continue;
                }
                catch (System.NotSupportedException)
                {
                    context.HasNotSupportedMetadata = true;
                    continue;
                }

                foreach (var breakingChange in _BreakingChanges[(asm, asmDocId)])
                {
                    yield return $"{breakingChange.Kind} - {breakingChange.OriginatingAssembly} - {breakingChange.DocId}";
                }
            }

            foreach (var memberRef in md.GetMemberRefs(true))
            {
                // Member references whose parent is a type or method defined in this assembly are
                // skipped without a lookup.
                if (memberRef.Class.IsTypeDefToken || memberRef.Class.IsMethodDefToken)
                    continue;

                string asm;
                string asmDocId;
                try
                {
                    asm = memberRef.GetAssemblyRefName().ToLowerInvariant();
                    asmDocId = memberRef.GetDocId();
                }
                catch (CircularMetadataReferenceException)
                {
                    context.HasCircularMetadata = true;
                    continue;
                }
                catch (InvalidTokenException)
                {
                    context.HasInvalidTokens = true;
                    continue;
                }
                catch (System.NotSupportedException)
                {
                    context.HasNotSupportedMetadata = true;
                    continue;
                }

                foreach (var breakingChange in _BreakingChanges[(asm, asmDocId)])
                {
                    yield return $"{breakingChange.Kind} - {breakingChange.OriginatingAssembly} - {breakingChange.DocId}";
                }
            }
        }

        /// <summary>
        /// Holds the three failure flags for a single ProduceReport call, so each report starts
        /// with its own flags cleared.
        /// </summary>
        private class Context
        {
            public bool HasCircularMetadata { get; set; }
            public bool HasNotSupportedMetadata { get; set; }
            public bool HasInvalidTokens { get; set; }
        }
    }
}
