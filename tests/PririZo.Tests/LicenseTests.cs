using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace PririZo.Tests
{
	/// <summary>The licence check stays in force: every licence here is refused.</summary>
	public class LicenseTests
	{
		private static string Manifest(string tags)
		{
			return "<Root><VDM><Ttl>AAAA</Ttl><cACLs>AAAA</cACLs><Path>AAAA</Path><CIV>2020-01-01</CIV><Hash></Hash>" + tags + "</VDM></Root>";
		}

		[Fact]
		public void RefusesTextThatIsNoLicence()
		{
			Assert.Null(SignedLicense.FromText("<signed-license>"));
			Assert.Null(SignedLicense.FromText(""));
			Assert.Null(SignedLicense.LoadFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())));
		}

		[Fact]
		public void RefusesLicencesThatDoNotDecryptOrVerify()
		{
			// settings of this test alone, in the temporary registry
			using (RegistryKey settings = Registry.CurrentUser.CreateSubKey(NativeInterop.SettingsKeyPath))
			{
				foreach (string name in new[] { "Quaternary", "Quinary", "Senary", "Septenary", "Octonary" })
				{
					settings.SetValue(name, "test " + name);
				}
			}
			try
			{
				Assert.Null(SignedLicense.FromText(Convert.ToBase64String(new byte[64])));

				CryptoHelper.SignedData signed = CryptoHelper.SignWithCertificateFile(CryptoTests.CertificatePath, CryptoTests.CertificatePassword, "other text");
				string signature = "<lastAccessed>" + signed.SignatureBase64 + "</lastAccessed><lastModified>" + CryptoHelper.ToBase64(signed.CertificateData) + "</lastModified>";
				Assert.Null(SignedLicense.Deserialize(CryptoHelper.EncryptToBytes("test Septenary", "test Octonary", Manifest(signature))));

				string hash = "<Application_Guid>" + CryptoHelper.ToBase64(new byte[20]) + "</Application_Guid>";
				string text = CryptoHelper.EncryptStringWithKey("test Septenary", "test Octonary", Manifest(hash));
				Assert.Null(SignedLicense.FromText(text));
				string file = Path.GetTempFileName();
				File.WriteAllText(file, text);
				Assert.Null(SignedLicense.LoadFile(file));
				File.Delete(file);

				Assert.Null(SignedLicense.FromText(CryptoHelper.EncryptStringWithKey("test Septenary", "test Octonary", Manifest(""))));
			}
			finally
			{
				Registry.CurrentUser.DeleteSubKeyTree(NativeInterop.SettingsKeyPath);
			}
		}
	}
}
