using System;
using System.Runtime.InteropServices;

/// <summary>CRYPT_KEY_PROV_INFO: the container, provider, provider type and key spec of a certificate's key.</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct FileEntry
{
	[MarshalAs(UnmanagedType.LPWStr)]
	public string ContainerName;

	[MarshalAs(UnmanagedType.LPWStr)]
	public string ProviderName;

	public uint ProviderType;
	public uint ProviderFlags;
	public uint ParameterCount;
	public IntPtr Parameters;
	public uint KeySpec;
}
