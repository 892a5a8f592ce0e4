using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

/// <summary>Loads the public key of a certificate.</summary>
internal static class RsaKeyLoader
{
	public static RSACryptoServiceProvider LoadFromCertificateBytes(byte[] certificateData)
	{
		return (RSACryptoServiceProvider)new X509Certificate2(certificateData).PublicKey.Key;
	}
}
