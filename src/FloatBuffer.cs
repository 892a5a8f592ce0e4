using System.Runtime.InteropServices;

/// <summary>MAGCOLOREFFECT: a 5x5 colour matrix.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct FloatBuffer
{
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
	public float[] Values;
}
