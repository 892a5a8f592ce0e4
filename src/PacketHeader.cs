using System.Runtime.InteropServices;

/// <summary>BLOBHEADER and RSAPUBKEY, the start of an RSA_CSP_PUBLICKEYBLOB: Flags is the bit length, Reserved the public exponent.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct PacketHeader
{
	public byte Type;
	public byte Version;
	public ushort Unused;
	public uint Algorithm;
	public uint Magic;
	public uint Flags;
	public uint Reserved;
}
