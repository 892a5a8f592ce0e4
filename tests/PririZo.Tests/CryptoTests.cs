using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Xunit;

namespace PririZo.Tests
{
	public class CryptoTests
	{
		internal static readonly string CertificatePath = Path.Combine(Path.GetDirectoryName(typeof(CryptoTests).Assembly.Location), "test.pfx");

		internal const string CertificatePassword = "test";

		[Fact]
		public void AesWithKeyTextsRoundTripsAndFailsOnAnotherKey()
		{
			string cipher = CryptoHelper.EncryptStringWithKey("key", "iv", "layout secret");
			Assert.Equal("layout secret", CryptoHelper.DecryptString("key", "iv", cipher));
			Assert.NotEqual("layout secret", CryptoHelper.DecryptString("other", "iv", cipher));

			byte[] bytes = CryptoHelper.EncryptToBytes("key", "iv", "bytes");
			Assert.Equal(CryptoHelper.ToBase64(bytes), CryptoHelper.EncryptBytesToBase64("key", "iv", CryptoHelper.EncodeUnicode("bytes")));
			Assert.Equal("bytes", CryptoHelper.DecryptBytesToString("key", "iv", bytes));

			Assert.Null(CryptoHelper.EncryptStringWithKey("", "iv", "text"));
			Assert.Null(CryptoHelper.DecryptWithDerivedKey("key", "iv", new byte[0]));
		}

		[Fact]
		public void AesWithKeyAndIvRoundTripsAndFailsOnAnotherKey()
		{
			CryptoHelper.AesKeyIv keyIv = CryptoHelper.AesKeyIv.CreateRandom();
			string cipher = CryptoHelper.EncryptText(keyIv, "text");
			Assert.Equal("text", CryptoHelper.DecryptText(CryptoHelper.AesKeyIv.FromBase64Pair(keyIv.KeyBase64, keyIv.IVBase64), cipher));
			Assert.NotEqual("text", CryptoHelper.DecryptText(CryptoHelper.AesKeyIv.CreateRandom(), cipher));

			// a passphrase derives the same key as the key texts do
			string derived = CryptoHelper.EncryptText(CryptoHelper.AesKeyIv.FromPassphrase("phrase"), "text");
			Assert.Equal("text", CryptoHelper.DecryptString("phrase", "phrase", derived));
		}

		[Fact]
		public void RsaKeyEncryptsAndSigns()
		{
			CryptoHelper.RsaKey key = CryptoHelper.RsaKey.CreateNew();
			Assert.Equal("secret", CryptoHelper.RsaDecryptText(key, CryptoHelper.RsaEncryptText(key, "secret")));

			string signature = CryptoHelper.RsaSignText(key, "text");
			CryptoHelper.RsaKey publicKey = CryptoHelper.RsaKey.FromBase64(key.PublicKeyBase64);
			Assert.True(CryptoHelper.RsaVerifyBase64(publicKey, "text", signature));
			Assert.False(CryptoHelper.RsaVerifyBase64(publicKey, "other", signature));
			Assert.False(CryptoHelper.RsaVerifyText(CryptoHelper.RsaKey.CreateNew(), "text", CryptoHelper.FromBase64(signature)));
		}

		[Fact]
		public void CertificateFileSignsAndDecrypts()
		{
			CryptoHelper.SignedData signed = CryptoHelper.SignWithCertificateFile(CertificatePath, CertificatePassword, "text");
			Assert.True(CryptoHelper.VerifyWithPublicKeyText(signed.CertificateData, "text", signed.Signature));
			Assert.False(CryptoHelper.VerifyWithPublicKeyText(signed.CertificateData, "other", signed.Signature));
			Assert.Equal(signed.SignatureBase64, CryptoHelper.SignCertificateFileToString(CertificatePath, CertificatePassword, "text"));

			RSA publicKey = (RSA)new X509Certificate2(CertificatePath, CertificatePassword).PublicKey.Key;
			byte[] cipher = publicKey.Encrypt(Encoding.Unicode.GetBytes("secret"), RSAEncryptionPadding.Pkcs1);
			Assert.Equal("secret", CryptoHelper.DecryptCertificateBase64(CertificatePath, CertificatePassword, Convert.ToBase64String(cipher)));
		}

		[Fact]
		public void HashTextIsTheSha256OfTheText()
		{
			using (SHA256 sha = SHA256.Create())
			{
				Assert.Equal(Convert.ToBase64String(sha.ComputeHash(Encoding.Unicode.GetBytes("text"))), CryptoHelper.HashText("text"));
			}
		}
	}
}
