using System;
using System.Runtime.InteropServices;

/// <summary>crypt32 and advapi32 calls of CertificateReader.</summary>
internal static class CryptApi
{
	[DllImport("crypt32.dll", SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool PFXIsPFXBlob(ref HandleInfo pPFX);

	[DllImport("crypt32.dll", SetLastError = true)]
	public static extern IntPtr PFXImportCertStore(ref HandleInfo pPFX, [MarshalAs(UnmanagedType.LPWStr)] string szPassword, uint dwFlags);

	[DllImport("crypt32.dll", SetLastError = true)]
	public static extern IntPtr CertEnumCertificatesInStore(IntPtr hCertStore, IntPtr pPrevCertContext);

	[DllImport("crypt32.dll", SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool CertGetCertificateContextProperty(IntPtr pCertContext, uint dwPropId, IntPtr pvData, ref uint pcbData);

	[DllImport("crypt32.dll", SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool CertFreeCertificateContext(IntPtr pCertContext);

	[DllImport("crypt32.dll", SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool CertCloseStore(IntPtr hCertStore, uint dwFlags);

	[DllImport("crypt32.dll", SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool CryptDecodeObject(uint dwCertEncodingType, uint lpszStructType, byte[] pbEncoded, uint cbEncoded, uint dwFlags, byte[] pvStructInfo, ref uint pcbStructInfo);

	[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	public static extern bool CryptAcquireContext(ref IntPtr phProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);
}
