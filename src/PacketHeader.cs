using System.Runtime.InteropServices;

/// <summary>BLOBHEADER and RSAPUBKEY, the start of an RSA_CSP_PUBLICKEYBLOB.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct PacketHeader
{
	public byte Type;
	public byte Version;
	public ushort Unused;
	public uint Algorithm;
	public uint Magic;
	public uint BitLength;
	public uint PublicExponent;
}
