using System.Runtime.InteropServices;

/// <summary>RECT</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct ScreenRect
{
	public int left;
	public int top;
	public int right;
	public int bottom;
}
