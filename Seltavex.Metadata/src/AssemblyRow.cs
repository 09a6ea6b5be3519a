/*
 * Plain data classes, one per metadata table row, each with a RowToken naming its own row. The
 * other properties hold that row's column values as tokens or integers, and the classes have no
 * logic of their own.
 */
using System;

namespace Seltavex.Metadata
{
	public class FieldRVARow
	{
		public FieldRVAToken RowToken { get; set; }
		public uint RVA { get; set; }
		/// <summary>
		/// Unlike RowToken, Field refers to a row of another table.
		/// </summary>
		public FieldToken Field { get; set; }
	}

	public class AssemblyRow
	{
		public AssemblyToken RowToken { get; set; }
		public AssemblyHashAlgorithm HashAlgId { get; set; }
		public ushort MajorVersion { get; set; }
		public ushort MinorVersion { get; set; }
		public ushort BuildNumber { get; set; }
		public ushort RevisionNumber { get; set; }
		public AssemblyFlags Flags { get; set; }
		public BlobToken PublicKey { get; set; }
		public StringToken Name { get; set; }
		public StringToken Culture { get; set; }
	}

	public class AssemblyProcessorRow
	{
		public AssemblyProcessorToken RowToken { get; set; }
		public uint Processor { get; set; }
	}

	public class AssemblyOSRow
	{
		public AssemblyOSToken RowToken { get; set; }
		public uint OSPlatformID { get; set; }
		public uint OSMajorVersion { get; set; }
		public uint OSMinorVersion { get; set; }
	}
}
