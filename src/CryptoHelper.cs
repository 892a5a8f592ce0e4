/*
 * Encrypts and decrypts with Rijndael (AES), encrypts, decrypts and signs with RSA keys held as
 * XML or in X.509 certificates, hashes text, and converts between strings, UTF-16 bytes and
 * Base64. The string entry points encode text with EncodeUnicode, derive or load key material,
 * call AesEncrypt/AesDecrypt or an RSACryptoServiceProvider, and finish with ToBase64 or
 * DecodeUnicode; decryption runs the same path in reverse. Null or empty input passes through the
 * conversion helpers as null, so most wrappers return null instead of throwing. The static
 * constructor sets the default RSA key XML and the block sizes before any method runs.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

public class CryptoHelper{
	/// <summary>
	/// RSA key XML set by the static constructor; RsaEncryptDefault and VerifyWithDefaultKey load
	/// it and use only its public part.
	/// </summary>
	private static string defaultKeyXml;
	/// <summary>
	/// Kept only to read BlockSize; every AES call creates its own RijndaelManaged instance.
	/// </summary>
	private static RijndaelManaged rijndael;
	private static int blockSize;
	/// <summary>
	/// IV length in bytes, 16 with the default 128-bit block; FromPassphrase uses it so its IV has
	/// the length DeriveAndEncrypt derives.
	/// </summary>
	private static int ivSize;
	[NonSerialized]
	internal string label;

	private static void LoadKeyXml(RSACryptoServiceProvider provider, string xml){
		provider.FromXmlString(xml);
	}

	private static string ExportKeyXml(RSACryptoServiceProvider provider, bool includePrivate){
		return provider.ToXmlString(includePrivate);
	}

	public static string EncryptText(AesKeyIv keyIv, string text){
		// Text becomes UTF-16 bytes before encryption, so DecryptText and DecryptString decode
		// with the same encoding.
		return ToBase64(AesEncrypt(keyIv.Key, keyIv.IV, EncodeUnicode(text)));
	}

	public static string EncryptStringWithKey(string keyText, string ivText, string text){
		return ToBase64(EncryptToBytes(keyText, ivText, text));
	}

	public static string EncryptBytesToBase64(string keyText, string ivText, byte[] data){
		return ToBase64(DeriveAndEncrypt(keyText, ivText, data));
	}

	public static byte[] EncryptToBytes(string keyText, string ivText, string text){
		return DeriveAndEncrypt(keyText, ivText, EncodeUnicode(text));
	}

	/// <summary>
	/// Null or empty key text, IV text or data returns null. The key and IV come from separate hash
	/// chains, so DeriveAndEncrypt(p, p, data) equals AesEncrypt with the key and IV of
	/// AesKeyIv.FromPassphrase(p).
	/// </summary>
	public static byte[] DeriveAndEncrypt(string keyText, string ivText, byte[] data){
		if (keyText == null || ivText == null || data == null || keyText.Length < 1 || ivText.Length < 1 || data.Length == 0){
			return null;
		}
		byte[] key = DeriveKey(keyText);
		// IV length is the block size in bytes, 128 / 8 = 16 by default; DeriveKeyBytes throws if
		// the hash output is shorter.
		byte[] iv = DeriveKeyBytes(ivText, rijndael.BlockSize / 8);
		return AesEncrypt(key, iv, data);
	}

	/// <summary>
	/// Null or empty arguments return null. The key length must be one the Rijndael Key setter
	/// accepts, otherwise it throws and only the finally block runs.
	/// </summary>
	public static byte[] AesEncrypt(byte[] key, byte[] iv, byte[] data){
		if (key == null || iv == null || data == null || key.Length < 1 || iv.Length < 1 || data.Length == 0){
			return null;
		}
		RijndaelManaged aes = new RijndaelManaged();
		MemoryStream memory = null;
		CryptoStream crypto = null;
		try{
			aes.Key = key;
			aes.IV = iv;
			ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
			memory = new MemoryStream();
			crypto = new CryptoStream(memory, encryptor, CryptoStreamMode.Write);
			foreach (byte value in data){
				crypto.WriteByte(value);
			}
		}
		finally{
			if (crypto != null){
				// Closing the CryptoStream writes the final padded block into the MemoryStream;
				// reading the bytes before this would drop the last block.
				crypto.Close();
			}
			if (memory != null){
				memory.Close();
			}
			if (aes != null){
				aes.Clear();
			}
		}
		// MemoryStream.ToArray still works after Close, so the full ciphertext is returned here.
		return memory.ToArray();
	}

	public static string DecryptText(AesKeyIv keyIv, string base64){
		return DecodeUnicode(AesDecrypt(keyIv.Key, keyIv.IV, FromBase64(base64)));
	}

	public static string DecryptString(string keyText, string ivText, string base64){
		return DecodeUnicode(DecryptBase64Payload(keyText, ivText, base64));
	}

	public static string DecryptBytesToString(string keyText, string ivText, byte[] data){
		return DecodeUnicode(DecryptWithDerivedKey(keyText, ivText, data));
	}

	public static byte[] DecryptBase64Payload(string keyText, string ivText, string base64){
		byte[] data = FromBase64(base64);
		return DecryptWithDerivedKey(keyText, ivText, data);
	}

	/// <summary>
	/// Same null and empty checks and the same key and IV derivation as DeriveAndEncrypt, so text
	/// encrypted there decrypts here with the same two strings.
	/// </summary>
	public static byte[] DecryptWithDerivedKey(string keyText, string ivText, byte[] data){
		if (keyText == null || ivText == null || data == null || keyText.Length < 1 || ivText.Length < 1 || data.Length == 0){
			return null;
		}
		byte[] key = DeriveKey(keyText);
		byte[] iv = DeriveKeyBytes(ivText, rijndael.BlockSize / 8);
		return AesDecrypt(key, iv, data);
	}

	/// <summary>
	/// Returns null on null or empty input, but returns an empty array when decryption fails, for
	/// example with a wrong key, wrong IV or bad padding.
	/// </summary>
	public static byte[] AesDecrypt(byte[] key, byte[] iv, byte[] data){
		if (key == null || iv == null || data == null || key.Length < 1 || iv.Length < 1 || data.Length == 0){
			return null;
		}
		RijndaelManaged aes = new RijndaelManaged();
		ArrayList buffer = new ArrayList();
		int value = 0;
		MemoryStream memory = null;
		CryptoStream crypto = null;
		try{
			aes.Key = key;
			aes.IV = iv;
			ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
			memory = new MemoryStream(data);
			crypto = new CryptoStream(memory, decryptor, CryptoStreamMode.Read);
			// Reads one byte at a time until ReadByte returns -1; padding is removed by the
			// CryptoStream at the end of the data.
			while (-1 != value){
				value = crypto.ReadByte();
				if (-1 != value){
					buffer.Add((byte)value);
				}
			}
		}
		catch (IndexOutOfRangeException){
			buffer = new ArrayList();
		}
		catch (CryptographicException){
			buffer = new ArrayList();
		}
		finally{
			// Closing a read-mode CryptoStream can still raise a padding error, so each close is
			// guarded separately and a failure also empties the result.
			try{
				if (crypto != null){
					crypto.Close();
				}
			}
			catch (CryptographicException){
				buffer = new ArrayList();
			}
			try{
				if (memory != null){
					memory.Close();
				}
			}
			catch (CryptographicException){
				buffer = new ArrayList();
			}
			try{
				if (aes != null){
					aes.Clear();
				}
			}
			catch (CryptographicException){
				buffer = new ArrayList();
			}
		}
		return (byte[])buffer.ToArray(typeof(byte));
	}

	/// <summary>
	/// Encrypts with the public part of the built-in default key.
	/// </summary>
	public static string RsaEncryptDefault(string text){
		return RsaEncryptText(RsaKey.FromXml(defaultKeyXml), text);
	}

	public static string RsaEncryptText(RsaKey key, string text){
		return RsaEncrypt(key, EncodeUnicode(text));
	}

	internal static string RsaEncrypt(RsaKey key, byte[] data){
		RSACryptoServiceProvider provider = new RSACryptoServiceProvider();
		LoadKeyXml(provider, key.PublicKeyXml);
		// The false argument selects PKCS#1 v1.5 padding instead of OAEP; the data must be short
		// enough for the key size, otherwise the provider throws.
		return ToBase64(provider.Encrypt(data, false));
	}

	public static string RsaDecryptText(RsaKey key, string base64){
		return RsaDecrypt(key, FromBase64(base64));
	}

	/// <summary>
	/// Needs the private key: an RsaKey loaded from public-only XML throws when PrivateKeyXml is
	/// exported. Decrypted bytes are read as UTF-16.
	/// </summary>
	internal static string RsaDecrypt(RsaKey key, byte[] data){
		RSACryptoServiceProvider provider = new RSACryptoServiceProvider();
		LoadKeyXml(provider, key.PrivateKeyXml);
		return DecodeUnicode(provider.Decrypt(data, false));
	}

	internal static string RsaSignText(RsaKey key, string text){
		return RsaSign(key, EncodeUnicode(text));
	}

	/// <summary>
	/// Signs a SHA-1 hash of the data with the private key and returns it as Base64; RsaVerifyData
	/// checks it with the matching public key.
	/// </summary>
	internal static string RsaSign(RsaKey key, byte[] data){
		RSACryptoServiceProvider provider = new RSACryptoServiceProvider();
		LoadKeyXml(provider, key.PrivateKeyXml);
		return ToBase64(provider.SignData(data, new SHA1CryptoServiceProvider()));
	}

	public static bool VerifyWithDefaultKey(string text, string signature){
		return RsaVerifyData(RsaKey.FromXml(defaultKeyXml), EncodeUnicode(text), FromBase64(signature));
	}

	internal static bool RsaVerifyBase64(RsaKey key, string text, string signature){
		return RsaVerifyData(key, EncodeUnicode(text), FromBase64(signature));
	}

	internal static bool RsaVerifyText(RsaKey key, string text, byte[] signature){
		return RsaVerifyData(key, EncodeUnicode(text), signature);
	}

	/// <summary>
	/// Loads only the public key, so a key built from public XML is enough; returns false when the
	/// signature does not match the data.
	/// </summary>
	internal static bool RsaVerifyData(RsaKey key, byte[] data, byte[] signature){
		RSACryptoServiceProvider provider = new RSACryptoServiceProvider();
		LoadKeyXml(provider, key.PublicKeyXml);
		return provider.VerifyData(data, new SHA1CryptoServiceProvider(), signature);
	}

	public static string SignCertificateFileToString(string certificatePath, string password, string text){
		return SignWithCertificateFile(certificatePath, password, text).SignatureBase64;
	}

	/// <summary>
	/// Opens a password-protected certificate file and signs with its private key; the result pairs
	/// the raw certificate bytes with the signature so a receiver can verify with
	/// VerifyWithPublicKey.
	/// </summary>
	public static SignedData SignWithCertificateFile(string certificatePath, string password, string text){
		X509Certificate2 certificate = new X509Certificate2(certificatePath, password);
		// The cast throws if the key is not an RSACryptoServiceProvider, and a certificate without
		// a private key leaves provider null.
		RSACryptoServiceProvider provider = (RSACryptoServiceProvider)certificate.PrivateKey;
		byte[] data = EncodeUnicode(text);
		byte[] signature = provider.SignData(data, new SHA1CryptoServiceProvider());
		return SignedData.Create(certificate.GetRawCertData(), signature);
	}

	public static string SignWithStoreCertificate(string subjectName, string text){
		return SignBySubjectName(subjectName, text).SignatureBase64;
	}

	public static SignedData SignBySubjectName(string subjectName, string text){
		X509Store store = new X509Store(Module.DecodeString("", 2), StoreLocation.LocalMachine);
		store.Open(OpenFlags.OpenExistingOnly);
		// Takes the first certificate whose subject name matches, including invalid ones because
		// validOnly is false; the indexer throws when nothing matches.
		X509Certificate2 certificate = store.Certificates.Find(X509FindType.FindBySubjectName, subjectName, false)[0];
		RSACryptoServiceProvider provider = (RSACryptoServiceProvider)certificate.PrivateKey;
		byte[] data = EncodeUnicode(text);
		byte[] signature = provider.SignData(data, new SHA1CryptoServiceProvider());
		return SignedData.Create(certificate.GetRawCertData(), signature);
	}

	public static string DecryptCertificateBase64(string certificatePath, string password, string base64){
		return DecryptWithCertificateFile(certificatePath, password, FromBase64(base64));
	}

	public static string DecryptWithCertificateFile(string certificatePath, string password, byte[] data){
		X509Certificate2 certificate = new X509Certificate2(certificatePath, password);
		RSACryptoServiceProvider provider = (RSACryptoServiceProvider)certificate.PrivateKey;
		// Same RSA padding as RsaEncrypt, so it decrypts data produced there with the
		// certificate's public key.
		byte[] plain = provider.Decrypt(data, false);
		return DecodeUnicode(plain);
	}

	public static string DecryptStoreBase64(string subjectName, string base64){
		return DecryptWithStoreCertificate(subjectName, FromBase64(base64));
	}

	public static string DecryptWithStoreCertificate(string subjectName, byte[] data){
		X509Store store = new X509Store(Module.DecodeString("", 9), StoreLocation.LocalMachine);
		store.Open(OpenFlags.OpenExistingOnly);
		X509Certificate2 certificate = store.Certificates.Find(X509FindType.FindBySubjectName, subjectName, false)[0];
		RSACryptoServiceProvider provider = (RSACryptoServiceProvider)certificate.PrivateKey;
		byte[] plain = provider.Decrypt(data, false);
		return DecodeUnicode(plain);
	}

	/// <summary>
	/// Unlike SignWithCertificateFile, signs through the key container the reader reports for the
	/// imported PFX.
	/// </summary>
	public static SignedData SignWithKeyContainer(string certificatePath, string password, string text){
		CertificateReader reader = new CertificateReader();
		reader.ImportPfxCertificate(certificatePath, ref password);
		CspParameters parameters = new CspParameters();
		parameters.KeyContainerName = reader.ContainerName;
		RSACryptoServiceProvider provider = new RSACryptoServiceProvider(parameters);
		byte[] data = EncodeUnicode(text);
		byte[] signature = provider.SignData(data, new SHA1CryptoServiceProvider());
		X509Certificate certificate = reader.Certificate;
		SignedData result = SignedData.Create(certificate.GetRawCertData(), signature);
		// Called after the signature and result are built, so whatever it does to the container
		// cannot change the returned data.
		reader.AcquireCryptContext(reader.ContainerName, reader.ProviderName, reader.ProviderType);
		return result;
	}

	public static bool VerifyWithPublicKeyText(byte[] certificateData, string text, byte[] signature){
		return VerifyWithPublicKey(certificateData, EncodeUnicode(text), signature);
	}

	/// <summary>
	/// The provider comes from the certificate bytes; the hash must be SHA-1 to match every signing
	/// method here.
	/// </summary>
	public static bool VerifyWithPublicKey(byte[] certificateData, byte[] data, byte[] signature){
		RSACryptoServiceProvider provider = RsaKeyLoader.LoadFromCertificateBytes(certificateData);
		return provider.VerifyData(data, new SHA1CryptoServiceProvider(), signature);
	}

	/// <summary>
	/// One hasher pass over the UTF-16 bytes, returned as Base64; null text makes EncodeUnicode
	/// return null before hashing.
	/// </summary>
	public static string HashText(string text){
		IByteTransform hasher = HashProvider.CreateHasher();
		byte[] hash = hasher.Transform(EncodeUnicode(text));
		return ToBase64(hash);
	}

	/// <summary>
	/// A missing file gives an empty string, not null.
	/// </summary>
	public static string ReadFileText(string path){
		StringBuilder builder = new StringBuilder();
		if (!File.Exists(path)){
			return builder.ToString();
		}
		using (StreamReader reader = new StreamReader(path)){
			// Lines are joined without separators, so "ab" and "cd" on two lines read as "abcd";
			// the loop ends when Peek returns -1 or 0.
			while (reader.Peek() > 0){
				builder.Append(reader.ReadLine());
			}
		}
		return builder.ToString();
	}

	/// <summary>
	/// Two nulls count as equal, one null as unequal; otherwise arrays match only with equal length
	/// and identical bytes, stopping at the first difference.
	/// </summary>
	public static bool ByteArraysEqual(ref byte[] first, ref byte[] second){
		if (first == null){
			return null == second;
		}
		if (second == null){
			return false;
		}
		if (first.Length != second.Length){
			return false;
		}
		for (int index = 0; index < first.Length; index++){
			if (first[index] != second[index]){
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Null input or a decoding error gives null.
	/// </summary>
	public static string DecodeUnicode(byte[] data){
		string text = null;
		if (data == null){
			return text;
		}
		try{
			text = Encoding.Unicode.GetString(data, 0, data.Length);
		}
		catch (Exception){
			text = null;
		}
		return text;
	}

	public static byte[] EncodeUnicode(string text){
		byte[] data = null;
		if (text == null){
			return data;
		}
		try{
			data = Encoding.Unicode.GetBytes(text);
		}
		catch (Exception){
			data = null;
		}
		return data;
	}

	public static string ToBase64(byte[] data){
		string text = null;
		if (data == null){
			return text;
		}
		try{
			text = Convert.ToBase64String(data);
		}
		catch (Exception){
			text = null;
		}
		return text;
	}

	/// <summary>
	/// Null or empty text gives null, but malformed Base64 gives an empty array. For example,
	/// DecryptString with bad Base64 gets an empty array, DecryptWithDerivedKey returns null for
	/// it, and the result is null.
	/// </summary>
	public static byte[] FromBase64(string text){
		byte[] data = null;
		if (text == null || text.Length <= 0){
			return data;
		}
		try{
			data = Convert.FromBase64String(text);
		}
		catch (FormatException){
			data = new byte[0];
		}
		return data;
	}

	/// <summary>
	/// Zero or negative iterations return the plain UTF-16 bytes; each pass hashes the previous
	/// output.
	/// </summary>
	private static byte[] HashIterations(string text, int iterations){
		byte[] data = EncodeUnicode(text);
		IByteTransform hasher = HashProvider.CreateHasher();
		for (int index = 0; index < iterations; index++){
			data = hasher.Transform(data);
		}
		return data;
	}

	/// <summary>
	/// By default the key is the text hashed 42 times. When the text starts with the marker and is
	/// longer than one character, the characters between the first and last are parsed as the
	/// count: for a six-character text, Substring(1, 4) is parsed. The whole text, marker included,
	/// is then hashed.
	/// </summary>
	private static byte[] DeriveKey(string text){
		int iterations = 42;
		if (text.Substring(0, 1) == Module.DecodeString("", 19) && text.Length > 1){
			// Convert.ToInt16 throws on non-numeric text or values above 32767.
			iterations = Convert.ToInt16(text.Substring(1, text.Length - 2));
		}
		return HashIterations(text, iterations);
	}

	/// <summary>
	/// Always 81 hash rounds, then the first length bytes; a different count from DeriveKey, so the
	/// same passphrase gives a key and IV from separate hash chains.
	/// </summary>
	public static byte[] DeriveKeyBytes(string text, int length){
		byte[] data = EncodeUnicode(text);
		byte[] result = new byte[length];
		int rounds = 81;
		IByteTransform hasher = HashProvider.CreateHasher();
		for (int index = 0; index < rounds; index++){
			data = hasher.Transform(data);
		}
		Array.Copy(data, result, length);
		return result;
	}

	static CryptoHelper(){
		defaultKeyXml = Module.DecodeString("", 15);
		rijndael = new RijndaelManaged();
		// Both sizes are 16 with RijndaelManaged's default 128-bit block.
		blockSize = rijndael.BlockSize / 8;
		ivSize = rijndael.BlockSize / 8;
	}

	/// <summary>
	/// Holds a raw AES key and IV pair; instances come only from the three factory methods.
	/// </summary>
	public class AesKeyIv{
		private byte[] key;
		private byte[] iv;
		[NonSerialized]
		internal string sourceLabel;

		public byte[] Key{
			get{
				return key;
			}
		}

		public string KeyBase64{
			get{
				return CryptoHelper.ToBase64(key);
			}
		}

		public byte[] IV{
			get{
				return iv;
			}
		}

		public string IVBase64{
			get{
				return CryptoHelper.ToBase64(iv);
			}
		}

		/// <summary>
		/// RijndaelManaged generates a random key of its default 256-bit size and a random 16-byte
		/// IV.
		/// </summary>
		public static AesKeyIv CreateRandom(){
			RijndaelManaged aes = new RijndaelManaged();
			aes.GenerateKey();
			aes.GenerateIV();
			return new AesKeyIv(aes.Key, aes.IV);
		}

		/// <summary>
		/// Malformed Base64 gives empty arrays, which make AesEncrypt and AesDecrypt return null.
		/// </summary>
		public static AesKeyIv FromBase64Pair(string keyBase64, string ivBase64){
			return new AesKeyIv(CryptoHelper.FromBase64(keyBase64), CryptoHelper.FromBase64(ivBase64));
		}

		public static AesKeyIv FromPassphrase(string passphrase){
			return new AesKeyIv(CryptoHelper.DeriveKey(passphrase), CryptoHelper.DeriveKeyBytes(passphrase, CryptoHelper.ivSize));
		}

		private AesKeyIv(byte[] key, byte[] iv){
			this.key = key;
			this.iv = iv;
		}
	}

	/// <summary>
	/// Pairs raw certificate bytes with a signature; the arrays are stored as passed, not copied.
	/// </summary>
	public class SignedData{
		private byte[] certificateData;
		private byte[] signature;
		[NonSerialized]
		internal string sourceLabel;

		public byte[] CertificateData{
			get{
				return certificateData;
			}
		}

		public string SignatureBase64{
			get{
				return CryptoHelper.ToBase64(signature);
			}
		}

		public byte[] Signature{
			get{
				return signature;
			}
		}

		private SignedData(){
		}

		public static SignedData Create(byte[] certificateData, byte[] signature){
			SignedData result = new SignedData();
			result.certificateData = certificateData;
			result.signature = signature;
			return result;
		}
	}

	/// <summary>
	/// Wraps an RSA provider so key XML can be exported on demand.
	/// </summary>
	public class RsaKey{
		private RSACryptoServiceProvider provider;
		[NonSerialized]
		internal string comment;

		public string PublicKeyXml{
			get{
				return CryptoHelper.ExportKeyXml(provider, false);
			}
		}

		/// <summary>
		/// UTF-16 XML wrapped in Base64; RsaKey.FromBase64 reverses exactly these steps.
		/// </summary>
		public string PublicKeyBase64{
			get{
				return CryptoHelper.ToBase64(CryptoHelper.EncodeUnicode(CryptoHelper.ExportKeyXml(provider, false)));
			}
		}

		/// <summary>
		/// Export throws if the provider holds only a public key.
		/// </summary>
		internal string PrivateKeyXml{
			get{
				return CryptoHelper.ExportKeyXml(provider, true);
			}
		}

		private RsaKey(){
		}

		/// <summary>
		/// A new RSACryptoServiceProvider holds a freshly generated key pair.
		/// </summary>
		public static RsaKey CreateNew(){
			RsaKey key = new RsaKey();
			key.provider = new RSACryptoServiceProvider();
			return key;
		}

		internal static RsaKey FromXml(string xml){
			RsaKey key = new RsaKey();
			key.provider = new RSACryptoServiceProvider();
			CryptoHelper.LoadKeyXml(key.provider, xml);
			return key;
		}

		/// <summary>
		/// Accepts only the output of PublicKeyBase64 or a private-key equivalent; bad input
		/// reaches FromXml as null or invalid XML.
		/// </summary>
		public static RsaKey FromBase64(string base64){
			return FromXml(CryptoHelper.DecodeUnicode(CryptoHelper.FromBase64(base64)));
		}
	}
}
