using System;
using System.Runtime.InteropServices;

/// <summary>CRYPT_DATA_BLOB: Size is the byte count, Data the bytes.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct HandleInfo
{
	public int Size;
	public IntPtr Data;
}
