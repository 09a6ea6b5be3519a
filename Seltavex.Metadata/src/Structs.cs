namespace Seltavex.Metadata.Structs
{
	// Layouts from winver.h, winnt.h and ECMA-335 II.24-25, in the order and widths they have on
	// disk.

	/// <summary>
	/// The fixed part of a version resource, 52 bytes.
	/// </summary>
	public readonly struct VS_FIXEDFILEINFO
	{
		public uint Signature { get; }
		public uint StrucVersion { get; }
		public uint FileVersionMS { get; }
		public uint FileVersionLS { get; }
		public uint ProductVersionMS { get; }
		public uint ProductVersionLS { get; }
		public uint FileFlagsMask { get; }
		public uint FileFlags { get; }
		public uint FileOS { get; }
		public uint FileType { get; }
		public uint FileSubtype { get; }
		public uint FileDateMS { get; }
		public uint FileDateLS { get; }

		/// <summary>
		/// Each version is two 32-bit words holding four 16-bit parts, high part first.
		/// </summary>
		public ushort FileVersionMajor => (ushort)(FileVersionMS >> 16);
		public ushort FileVersionMinor => (ushort)FileVersionMS;
		public ushort FileVersionBuild => (ushort)(FileVersionLS >> 16);
		public ushort FileVersionRevision => (ushort)FileVersionLS;
		public ushort ProductVersionMajor => (ushort)(ProductVersionMS >> 16);
		public ushort ProductVersionMinor => (ushort)ProductVersionMS;
		public ushort ProductVersionBuild => (ushort)(ProductVersionLS >> 16);
		public ushort ProductVersionRevision => (ushort)ProductVersionLS;
	}

	/// <summary>
	/// The header of a resource directory; the named entries and then the ID entries follow it.
	/// </summary>
	public readonly struct IMAGE_RESOURCE_DIRECTORY
	{
		public uint Characteristics { get; }
		public uint TimeDateStamp { get; }
		public ushort MajorVersion { get; }
		public ushort MinorVersion { get; }
		public ushort NumberOfNamedEntries { get; }
		public ushort NumberOfIdEntries { get; }
	}

	public readonly struct IMAGE_RESOURCE_DIRECTORY_ENTRY
	{
		public uint Name { get; }
		public uint OffsetToData { get; }
	}

	/// <summary>
	/// The CLI header that the CLR data directory points at, 72 bytes.
	/// </summary>
	public readonly struct CliHeader
	{
		public uint Cb { get; }
		public ushort MajorVersion { get; }
		public ushort MinorVersion { get; }
		public PEBlob Metadata { get; }
		public CorFlags Flags { get; }
		public uint EntryPointToken { get; }
		public PEBlob Resources { get; }
		public PEBlob StrongNameSignature { get; }
		public PEBlob CodeManagerTable { get; }
		public PEBlob VTableFixups { get; }
		public PEBlob ExportAddressTableJumps { get; }
		public PEBlob ManagedNativeHeader { get; }
	}

	/// <summary>
	/// The header of the #~ stream, 24 bytes; the row counts of the present tables follow it.
	/// </summary>
	public readonly struct MetadataStreamHeader
	{
		public uint Reserved { get; }
		public byte MajorVersion { get; }
		public byte MinorVersion { get; }
		public byte HeapSizes { get; }
		public byte Reserved2 { get; }
		/// <summary>
		/// One bit per table index that is present.
		/// </summary>
		public long Valid { get; }
		public long Sorted { get; }
	}

	public static class MetadataTableHeaders
	{
		/// <summary>
		/// The start of the metadata root, 16 bytes; the version string follows it.
		/// </summary>
		public readonly struct MetadataRootHeader
		{
			public uint Signature { get; }
			public ushort MajorVersion { get; }
			public ushort MinorVersion { get; }
			public uint Reserved { get; }
			public uint VersionLength { get; }
		}
	}

	/// <summary>
	/// One vtable fixup record, 8 bytes.
	/// </summary>
	public readonly struct VTableFixup
	{
		public uint RVA { get; }
		public ushort Size { get; }
		public VTableFixupFlags Kind { get; }
	}
}
