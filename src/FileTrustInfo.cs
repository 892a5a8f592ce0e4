/*
 * Sequential, Unicode-marshalled record of a file path for the signature check. It can copy a
 * subject GUID into unmanaged memory, which Dispose releases.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct FileTrustInfo : IDisposable
{
	public uint Size;

	[MarshalAs(UnmanagedType.LPTStr)]
	public string FilePath;

	public IntPtr Reserved;
	public IntPtr SubjectPointer;

	public FileTrustInfo(string filePath, Guid subject)
	{
		// Size holds the struct's own marshalled size, computed from its type.
		Size = (uint)Marshal.SizeOf(typeof(FileTrustInfo));
		FilePath = filePath;

		// With Guid.Empty nothing is allocated and SubjectPointer stays zero, so Dispose frees
		// nothing.
		if (subject != Guid.Empty)
		{
			// need to set the subject value
			this.SubjectPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
			Marshal.StructureToPtr(subject, this.SubjectPointer, true);
		}
		else
		{
			SubjectPointer = IntPtr.Zero;
		}
		Reserved = IntPtr.Zero;
	}

	public void Dispose()
	{
		Dispose(true);
	}

	private void Dispose(bool disposing)
	{
		if (SubjectPointer != IntPtr.Zero)
		{
			Marshal.DestroyStructure(this.SubjectPointer, typeof(Guid));
			Marshal.FreeHGlobal(SubjectPointer);
		}
	}
}
