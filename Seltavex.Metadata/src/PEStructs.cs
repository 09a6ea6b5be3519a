/*
 * Provides read-only views of Windows PE header structures and exposes only the header fields this
 * library reads. The DOS header maps its fields at fixed byte offsets. The file header and the
 * data directory depend on the default sequential layout of structs. The optional header maps
 * chosen fields and data directories at explicit offsets.
 */
using System.Runtime.InteropServices;

namespace Seltavex.Metadata
{
	// Much of this was found inside winnt.h inside he Windows.h

	[StructLayout(LayoutKind.Explicit)]
	public readonly struct IMAGE_DOS_HEADER
	{
		/// <summary>
		/// The magic is kept as two single bytes, so e_magic returns them in file order as a
		/// two-character string whatever the machine's byte order.
		/// </summary>
		[FieldOffset(0)]
		readonly byte _e_magic1; // Magic number, should be 'MZ' or 0x5A4D.
		[FieldOffset(1)]
		readonly byte _e_magic2; // Magic number, should be 'MZ' or 0x5A4D.

		[FieldOffset(60)]
		readonly uint _e_lfanew; // File address of new exe header.

		/// <summary>
		/// Each byte is widened to a char, so a zeroed header gives a string of two NUL characters
		/// instead of throwing.
		/// </summary>
		public string e_magic => new string(new char[] { (char)_e_magic1, (char)_e_magic2});
		public uint e_lfanew => _e_lfanew;
	}

	/// <summary>
	/// With no StructLayout attribute the default sequential layout applies, and the auto-property
	/// backing fields follow declaration order. The two leading ushorts put every uint on a 4-byte
	/// boundary, so the struct packs to 20 bytes with no padding.
	/// </summary>
	public readonly struct IMAGE_FILE_HEADER
	{
		public ushort Machine { get; } /* File type: x86,x64,ia64. */
		public ushort NumberOfSections { get; }
		public uint TimeDateStamp { get; }
		public uint PointerToSymbolTable { get; }
		public uint NumberOfSymbols { get; }
		public ushort SizeOfOptionalHeader { get; }
		public ushort Characteristics { get; }
	}

	/// <summary>
	/// A sequential pair of uints, 8 bytes long, holding VirtualAddress and then Size.
	/// </summary>
	public readonly struct IMAGE_DATA_DIRECTORY
	{
		public uint VirtualAddress { get; }
		public uint Size { get; }
	}

	/// <summary>
	/// Only the fields that are read are mapped, and the bytes between the listed offsets are
	/// skipped.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public readonly struct IMAGE_OPTIONAL_HEADER32
	{
		[FieldOffset(0)]
		readonly ushort _Magic;
		[FieldOffset(28)]
		readonly uint _ImageBase;
		[FieldOffset(56)]
		readonly uint _SizeOfImage;
		[FieldOffset(96)]
		readonly IMAGE_DATA_DIRECTORY _EATDataDirectory;
		[FieldOffset(104)]
		readonly IMAGE_DATA_DIRECTORY _IATDataDirectory;
		[FieldOffset(112)]
		readonly IMAGE_DATA_DIRECTORY _ResourceDataDirectory;
		[FieldOffset(144)]
		readonly IMAGE_DATA_DIRECTORY _DebugDataDirectory;
		[FieldOffset(208)]
		readonly IMAGE_DATA_DIRECTORY _ClrDataDirectory;


		public ushort Magic => _Magic;
		public uint ImageBase => _ImageBase;
		public uint SizeOfImage => _SizeOfImage;
		public IMAGE_DATA_DIRECTORY EATDataDirectory => _EATDataDirectory;
		public IMAGE_DATA_DIRECTORY IATDataDirectory => _IATDataDirectory;
		public IMAGE_DATA_DIRECTORY ResourceDataDirectory => _ResourceDataDirectory;
		public IMAGE_DATA_DIRECTORY DebugDataDirectory => _DebugDataDirectory;
		public IMAGE_DATA_DIRECTORY ClrDataDirectory => _ClrDataDirectory;
	}
}
