using System;
using System.Runtime.InteropServices;

/// <summary>CRYPT_DATA_BLOB: Id is the byte count, Handle the bytes.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct HandleInfo
{
	public int Id;
	public IntPtr Handle;
}
