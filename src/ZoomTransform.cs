using System.Runtime.InteropServices;

/// <summary>MAGTRANSFORM: a 3x3 matrix that scales by the zoom.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct ZoomTransform
{
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
	public float[] v;

	public ZoomTransform(float zoom)
	{
		this.v = new float[9];
		this.v[0] = zoom;
		this.v[4] = zoom;
		this.v[8] = 1f;
	}
}
