using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Seltavex.Metadata
{
	// Layouts from winnt.h, in the order and widths they have on disk.

	/// <summary>
	/// One entry of the section table, 40 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public readonly struct IMAGE_SECTION_HEADER
	{
		/// <summary>
		/// The eight name bytes, kept as one number so the struct holds no array.
		/// </summary>
		[FieldOffset(0)]
		readonly ulong _Name;
		[FieldOffset(8)]
		readonly uint _VirtualSize;
		[FieldOffset(12)]
		readonly uint _VirtualAddress;
		[FieldOffset(16)]
		readonly uint _SizeOfRawData;
		[FieldOffset(20)]
		readonly uint _PointerToRawData;
		[FieldOffset(36)]
		readonly uint _Characteristics;

		/// <summary>
		/// The name bytes up to the first zero, e.g. ".text".
		/// </summary>
		public string Name => Encoding.ASCII.GetString(BitConverter.GetBytes(_Name)).TrimEnd('\0');
		public uint VirtualSize => _VirtualSize;
		public uint VirtualAddress => _VirtualAddress;
		public uint SizeOfRawData => _SizeOfRawData;
		public uint PointerToRawData => _PointerToRawData;
		public uint Characteristics => _Characteristics;

		public override string ToString() => Name;
	}

	/// <summary>
	/// The RVA and size of a block that the CLI header points at.
	/// </summary>
	public readonly struct PEBlob
	{
		public uint Rva { get; }
		public uint Size { get; }
	}

	public readonly struct IMAGE_EXPORT_DIRECTORY
	{
		public uint Characteristics { get; }
		public uint TimeDateStamp { get; }
		public ushort MajorVersion { get; }
		public ushort MinorVersion { get; }
		public uint Name { get; }
		public uint Base { get; }
		public uint NumberOfFunctions { get; }
		public uint NumberOfNames { get; }
		public uint AddressOfFunctions { get; }
		public uint AddressOfNames { get; }
		public uint AddressOfNameOrdinals { get; }
	}

	public readonly struct IMAGE_IMPORT_DESCRIPTOR
	{
		public uint OriginalFirstThunk { get; }
		public uint TimeDateStamp { get; }
		public uint ForwarderChain { get; }
		public uint Name1 { get; }
		public uint FirstThunk { get; }
	}

	public readonly struct IMAGE_RESOURCE_DATA_ENTRY
	{
		public uint OffsetToData { get; }
		public uint Size { get; }
		public uint CodePage { get; }
		public uint Reserved { get; }
	}

	public readonly struct IMAGE_DEBUG_DIRECTORY
	{
		public uint Characteristics { get; }
		public uint TimeDateStamp { get; }
		public ushort MajorVersion { get; }
		public ushort MinorVersion { get; }
		public uint Type { get; }
		public uint SizeOfData { get; }
		public uint AddressOfRawData { get; }
		public uint PointerToRawData { get; }
	}

	/// <summary>
	/// The "NB10" CodeView header; the PDB path follows it.
	/// </summary>
	public readonly struct CV_INFO_PDB20
	{
		public uint CvSignature { get; }
		public int Offset { get; }
		public uint Signature { get; }
		public uint Age { get; }
	}

	/// <summary>
	/// The "RSDS" CodeView header; the PDB path follows it.
	/// </summary>
	public readonly struct CV_INFO_PDB70
	{
		public uint CvSignature { get; }
		public Guid Signature { get; }
		public uint Age { get; }
	}
}
