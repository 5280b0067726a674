namespace IWshRuntimeLibrary
{
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Guid must equal the library's interface id; TypeIdentifier makes this copy equivalent to
	/// other embedded copies.
	/// </summary>
	[ComImport, DefaultMember("FullName"), TypeIdentifier, Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
	public interface IWshShortcut
	{
		[DispId(0)]
		string FullName { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }
		[DispId(0x3e8)]
		string Arguments { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3e8)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3e8)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		void _VtblGap1_7();
		[DispId(0x3ed)]
		string TargetPath { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3ed)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3ed)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		void _VtblGap2_5();
		/// <summary>
		/// Set values are written to the .lnk file only by Save.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(0x7d1)]
		void Save();
	}
}
