using System.Runtime.InteropServices;

/// <summary>POINT</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct ScreenPoint
{
	public int X;
	public int Y;
}
