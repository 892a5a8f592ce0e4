/*
 * Reads a PFX file into a temporary certificate store through the native crypto API. It then takes
 * the first certificate that carries key-provider information. ImportPfxCertificate copies that
 * certificate's container name, provider name, provider type and key spec into fields, and
 * ReadPublicKey decodes its RSA public key into bit size, exponent and modulus.
 * FindCertificateHandle does the same search but returns the raw certificate context instead of
 * filling fields. The properties and ToString only hold meaningful data after ImportPfxCertificate
 * has returned true.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

public class CertificateReader
{
  private const uint ProvRsaFull = 1;
  private const uint AtSignature = 2;
  private const uint CryptMachineKeySet = 32;
  private const uint CryptUserKeySet = 4096;
  private const uint KeyProvInfoPropId = 2;
  private const uint AtKeyExchange = 1;
  private const uint Pkcs7AsnEncoding = 65536;
  private const uint RsaCspPublicKeyBlob = 19;
  /// <summary>
  /// Set once by the static constructor to 65537, which is Pkcs7AsnEncoding (65536) combined with
  /// the X.509 ASN encoding value 1, so CryptDecodeObject accepts either encoding.
  /// </summary>
  private static uint encodingType;
  private bool loaded;
  /// <summary>
  /// Indexed directly by the provider type number in ToString: 25 entries covering types 0 to 24,
  /// with null at 0, 7 to 11 and 19.
  /// </summary>
  private string[] providerTypeNames;
  /// <summary>
  /// Indexed by key spec: 1 (AtKeyExchange) and 2 (AtSignature) have names, and 0 is null.
  /// </summary>
  private string[] keySpecNames;
  private X509Certificate certificate;
  private string containerName;
  private string providerName;
  private uint providerType;
  private uint keySpec;
  private uint keySize;
  private byte[] exponent;
  private byte[] modulus;
  [NonSerialized]
  internal string cachedText;

  public string ContainerName
  {
    get
    {
      return this.containerName;
    }
  }

  public string ProviderName
  {
    get
    {
      return this.providerName;
    }
  }

  public uint ProviderType
  {
    get
    {
      return this.providerType;
    }
  }

  public uint KeySpec
  {
    get
    {
      return this.keySpec;
    }
  }

  public X509Certificate Certificate
  {
    get
    {
      return this.certificate;
    }
  }

  public uint KeySize
  {
    get
    {
      return this.keySize;
    }
  }

  public byte[] Exponent
  {
    get
    {
      return this.exponent;
    }
  }

  public byte[] Modulus
  {
    get
    {
      return this.modulus;
    }
  }

  public CertificateReader()
  {
    int index = 13;
    this.providerTypeNames = new string[]
    {
      null,
      Module.DecodeString("", index),
      Module.DecodeString("", index),
      Module.DecodeString("", index),
      Module.DecodeString("", index),
      Module.DecodeString("", index),
      Module.DecodeString("", index),
      null,
      null,
      null,
      null,
      null,
      Module.DecodeString("", index),
      Module.DecodeString("", index),
      Module.DecodeString("", index),
      Module.DecodeString("", index),
      Module.DecodeString("", index),
      Module.DecodeString("", index),
      Module.DecodeString("", index),
      null,
      Module.DecodeString("", index),
      Module.DecodeString("", index),
      Module.DecodeString("", index),
      Module.DecodeString("", index),
      Module.DecodeString("", index)
    };
    this.keySpecNames = new string[]
    {
      null,
      Module.DecodeString("", index),
      Module.DecodeString("", index)
    };
  }

  /// <summary>
  /// Returns false without touching any field when the file is missing or empty, is not a PFX blob,
  /// or cannot be imported with the password. On success, the fields describe the first certificate
  /// in the store that has a key-provider-info property.
  /// </summary>
  public bool ImportPfxCertificate(string fileName, ref string password)
  {
    IntPtr store = IntPtr.Zero;
    IntPtr certContext = IntPtr.Zero;
    IntPtr buffer = IntPtr.Zero;
    uint size = 0;
    bool flag = false;
    if (!File.Exists(fileName))
      return flag;
    byte[] data = CertificateReader.ReadFile(fileName);
    if (data == null)
      return flag;
    if (data.Length == 0)
      return flag;
    HandleInfo cryptBlob = new HandleInfo();
    cryptBlob.Size = data.Length;
    cryptBlob.Data = Marshal.AllocHGlobal(data.Length);
    Marshal.Copy(data, 0, cryptBlob.Data, data.Length);
    if (!CryptApi.PFXIsPFXBlob(ref cryptBlob))
      return flag;
    // The import places private keys in the current user's key sets (CryptUserKeySet).
    store = CryptApi.PFXImportCertStore(ref cryptBlob, password, CertificateReader.CryptUserKeySet);
    // Because the password is passed by ref, this also clears the caller's variable once the
    // import has been attempted.
    password = null;
    if (store == IntPtr.Zero)
    {
      Marshal.FreeHGlobal(cryptBlob.Data);
      return flag;
    }
    Marshal.FreeHGlobal(cryptBlob.Data);
    // Each call passes the previous context, so the enumeration walks the store one certificate at
    // a time until it returns zero.
    while ((certContext = CryptApi.CertEnumCertificatesInStore(store, certContext)) != IntPtr.Zero)
    {
      // The first call with a null buffer only reports the size the property needs, and the second
      // call fills a buffer of that size. Certificates without the property are skipped.
      if (!CryptApi.CertGetCertificateContextProperty(certContext, CertificateReader.KeyProvInfoPropId, IntPtr.Zero, ref size))
        continue;
      buffer = Marshal.AllocHGlobal((int) size);
      if (!CryptApi.CertGetCertificateContextProperty(certContext, CertificateReader.KeyProvInfoPropId, buffer, ref size))
        continue;
      FileEntry certInfo = (FileEntry) Marshal.PtrToStructure(buffer, typeof (FileEntry));
      Marshal.FreeHGlobal(buffer);
      buffer = IntPtr.Zero;
      this.containerName = certInfo.ContainerName;
      this.providerName = certInfo.ProviderName;
      this.providerType = certInfo.ProviderType;
      this.keySpec = certInfo.KeySpec;
      // Wraps the native context as a managed certificate, whose public key is then decoded into
      // KeySize, Exponent and Modulus.
      this.certificate = new X509Certificate(certContext);
      this.ReadPublicKey(this.certificate);
      flag = true;
      break;
    }
    if (buffer != IntPtr.Zero)
      Marshal.FreeHGlobal(buffer);
    if (certContext != IntPtr.Zero)
      CryptApi.CertFreeCertificateContext(certContext);
    if (store != IntPtr.Zero)
      CryptApi.CertCloseStore(store, 0U);
    return flag;
  }

  /// <summary>
  /// Throws if the data is not a PFX blob or the import fails, and the import-failure message
  /// includes the Win32 error text and code. Returns IntPtr.Zero for a missing or empty file, or
  /// when no certificate has key-provider info.
  /// </summary>
  public IntPtr FindCertificateHandle(string fileName, string password)
  {
    byte[] data = null;
    HandleInfo cryptBlob = new HandleInfo();
    int messageIndex = 11;
    IntPtr store = IntPtr.Zero;
    IntPtr certContext = IntPtr.Zero;
    IntPtr buffer = IntPtr.Zero;
    uint size = 0;
    try
    {
      data = CertificateReader.ReadFile(fileName);
      if (data == null)
        return IntPtr.Zero;
      if (data.Length == 0)
        return IntPtr.Zero;
      cryptBlob = new HandleInfo();
      cryptBlob.Size = data.Length;
      cryptBlob.Data = Marshal.AllocHGlobal(data.Length);
      Marshal.Copy(data, 0, cryptBlob.Data, data.Length);
      if (!CryptApi.PFXIsPFXBlob(ref cryptBlob))
        throw new Exception(string.Format(Module.DecodeString("", messageIndex), fileName));
      store = CryptApi.PFXImportCertStore(ref cryptBlob, password, CertificateReader.CryptUserKeySet);
      password = null;
      if (store == IntPtr.Zero)
      {
        string message = new Win32Exception(Marshal.GetLastWin32Error()).Message;
        int lastWin32Error = Marshal.GetLastWin32Error();
        Marshal.FreeHGlobal(cryptBlob.Data);
        throw new Exception(string.Format(Module.DecodeString("", messageIndex), message, lastWin32Error));
      }
      Marshal.FreeHGlobal(cryptBlob.Data);
      while ((certContext = CryptApi.CertEnumCertificatesInStore(store, certContext)) != IntPtr.Zero)
      {
        if (!CryptApi.CertGetCertificateContextProperty(certContext, CertificateReader.KeyProvInfoPropId, IntPtr.Zero, ref size))
          continue;
        buffer = Marshal.AllocHGlobal((int) size);
        if (CryptApi.CertGetCertificateContextProperty(certContext, CertificateReader.KeyProvInfoPropId, buffer, ref size))
          break;
      }
    }
    finally
    {
      if (buffer != IntPtr.Zero)
        Marshal.FreeHGlobal(buffer);
      if (store != IntPtr.Zero)
        CryptApi.CertCloseStore(store, 0U);
    }
    // The store is already closed, but this context is not freed here, so releasing it is left to
    // the caller.
    return certContext;
  }

  /// <summary>
  /// Decodes the certificate's public key as an RSA CSP public key blob. Size is queried first,
  /// then the blob is decoded into a buffer of that size. The leading header supplies the bit
  /// length and the exponent, and the modulus follows it in little-endian order.
  /// </summary>
  private bool ReadPublicKey(X509Certificate certificate)
  {
    byte[] decoded = null;
    byte[] publicKey = certificate.GetPublicKey();
    uint cbStructInfo = 0U;
    if (!CryptApi.CryptDecodeObject(CertificateReader.encodingType, CertificateReader.RsaCspPublicKeyBlob, publicKey, (uint) publicKey.Length, 0U, null, ref cbStructInfo))
      return false;
    decoded = new byte[cbStructInfo];
    CryptApi.CryptDecodeObject(CertificateReader.encodingType, CertificateReader.RsaCspPublicKeyBlob, publicKey, (uint) publicKey.Length, 0U, decoded, ref cbStructInfo);
    PacketHeader header = new PacketHeader();
    int headerSize = Marshal.SizeOf(header);
    IntPtr headerBuffer = Marshal.AllocHGlobal(headerSize);
    Marshal.Copy(decoded, 0, headerBuffer, headerSize);
    header = (PacketHeader) Marshal.PtrToStructure(headerBuffer, typeof (PacketHeader));
    Marshal.FreeHGlobal(headerBuffer);
    this.keySize = header.BitLength;
    // Reversing puts the exponent most-significant byte first, so 65537 on a little-endian machine
    // becomes 00 01 00 01.
    byte[] bytes = BitConverter.GetBytes(header.PublicExponent);
    Array.Reverse(bytes);
    this.exponent = bytes;
    // For a 2048-bit key this gives 256 modulus bytes, read from just after the header and
    // reversed to big-endian.
    int modulusLength = (int) header.BitLength / 8;
    byte[] modulusBytes = new byte[modulusLength];
    try
    {
      Array.Copy(decoded, headerSize, modulusBytes, 0, modulusLength);
      Array.Reverse(modulusBytes);
      this.modulus = modulusBytes;
    }
    catch (Exception)
    {
      // A blob shorter than the header plus the modulus makes the copy throw. In that case the
      // method returns false with KeySize and Exponent already set but Modulus unchanged.
      return false;
    }
    return true;
  }

  public override string ToString()
  {
    // A provider type above 24 or a key spec above 2 throws IndexOutOfRangeException, and a null
    // Certificate throws NullReferenceException.
    return string.Format(Module.DecodeString("", 10), this.ContainerName, this.ProviderName, this.ProviderType, this.providerTypeNames[this.ProviderType], this.KeySpec, this.keySpecNames[this.KeySpec], this.Certificate.ToString(true), this.KeySize);
  }

  /// <summary>
  /// Rejects a null container name, a null provider name or a zero provider type before calling the
  /// native API.
  /// </summary>
  public bool AcquireCryptContext(string containerName, string providerName, uint providerType)
  {
    IntPtr phProv = IntPtr.Zero;
    if (containerName == null)
      return false;
    if (providerName == null)
      return false;
    if (providerType == 0U)
      return false;
    if (!CryptApi.CryptAcquireContext(ref phProv, containerName, providerName, providerType, 16U))
    {
      CertificateReader.CreateError(Marshal.GetLastWin32Error());
      return false;
    }
    return true;
  }

  /// <summary>
  /// Opens or creates the named container through the managed RSA provider. Turning off persistence
  /// before Clear removes the key from the container when the provider is released. Returns true
  /// unless construction throws.
  /// </summary>
  internal bool CreateRsaKeyContainer(string containerName, string providerName, int providerType)
  {
    CspParameters parameters = new CspParameters();
    parameters.KeyContainerName = containerName;
    parameters.ProviderName = providerName;
    parameters.ProviderType = providerType;
    RSACryptoServiceProvider provider = new RSACryptoServiceProvider(parameters);
    provider.PersistKeyInCsp = false;
    provider.Clear();
    return true;
  }

  /// <summary>
  /// Returns null when the file does not exist, and otherwise the whole file read into a buffer
  /// sized from the stream length.
  /// </summary>
  private static byte[] ReadFile(string fileName)
  {
    if (!File.Exists(fileName))
      return null;
    Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
    int length = (int) stream.Length;
    byte[] buffer = new byte[length];
    stream.Seek(0L, SeekOrigin.Begin);
    stream.Read(buffer, 0, length);
    stream.Close();
    return buffer;
  }

  private static void CreateError(int errorCode)
  {
    new Win32Exception(errorCode);
  }

  static CertificateReader()
  {
    CertificateReader.encodingType = 65537U;
  }
}
