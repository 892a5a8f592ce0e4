/*
 * Loads a license from base64 text or a file, decrypts it with keys derived from ServerSettings,
 * and parses the XML elements into dates, a payload and signature data. While parsing, it
 * concatenates the signed element texts in document order. Deserialize checks that text against
 * either an embedded signature with its key or an HMAC, then checks the payload against its own
 * signature. Any failure yields null. IsExpired and IsIssued compare the stored dates with a time
 * from GetNetworkTime, which queries a remote HTTP Date header twice and falls back to the local
 * day.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

public class SignedLicense
{
    /// <summary>
    /// Key blob read from the Ttl element; used to verify m_Payload against m_PayloadSignature.
    /// </summary>
    private byte[] m_KeyBlob;
    private byte[] m_Signature;
    private byte[] m_Payload;
    private DateTime m_IssueDate;
    private DateTime m_ExpiryDate;
    /// <summary>
    /// Bytes from lastModified, passed as the key when checking m_Signature over the concatenated
    /// text.
    /// </summary>
    private byte[] m_SignatureKey;
    private byte[] m_PayloadSignature;
    /// <summary>
    /// Bytes from Application_Guid, compared with an HMACSHA1 of the concatenated text when no
    /// m_Signature is present.
    /// </summary>
    private byte[] m_ContentHash;
    /// <summary>
    /// Set true only when a non-empty Hash element supplied m_ExpiryDate.
    /// </summary>
    private bool m_HasExpiry;

    [NonSerialized]
    internal string Comment;

    public bool HasExpiry
    {
        get
        {
            return m_HasExpiry;
        }
    }

    public string ExpiryText
    {
        get
        {
            if (!m_HasExpiry)
            {
                return null;
            }

            return m_ExpiryDate.ToString(Module.DecodeString("", 12), CultureInfo.InvariantCulture);
        }
    }

    public string IssueDateText
    {
        get
        {
            return m_IssueDate.ToString(Module.DecodeString("", 11), CultureInfo.InvariantCulture);
        }
    }

    public bool IsExpired
    {
        get
        {
            if (!m_HasExpiry)
            {
                return false;
            }

            // HasExpiry is true but the date still holds the constructor's MinValue, which is
            // treated as already expired rather than as never expiring.
            if (DateTime.MinValue == m_ExpiryDate)
            {
                return true;
            }

            return m_ExpiryDate < GetNetworkTime();
        }
    }

    public bool IsIssued
    {
        get
        {
            // A license with no CIV element keeps MinValue and counts as issued without any time
            // lookup.
            if (Equals(DateTime.MinValue, m_IssueDate))
            {
                return true;
            }

            var currentUtcDateAndTime = GetNetworkTime();
            {
                return DateTime.Compare(m_IssueDate, currentUtcDateAndTime) <= 0;
            }
        }
    }

    public string PayloadText
    {
        get
        {
            if (m_Payload != null)
            {
                try
                {
                    // The payload is decoded as UTF-16, so its byte length must be even for the
                    // text to come out whole.
                    return Encoding.Unicode.GetString(m_Payload, 0, m_Payload.Length);
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }

            return string.Empty;
        }
    }

    private SignedLicense()
    {
        // MinValue serves as the "not set" marker that IsIssued and IsExpired check for.
        m_IssueDate = DateTime.MinValue;
        m_ExpiryDate = DateTime.MinValue;
    }

    public static SignedLicense LoadFile(string path)
    {
        SignedLicense license = null;
        try
        {
            // A missing file gives null, as does any read, decode or verification error.
            if (File.Exists(path))
            {
                string text = CryptoHelper.ReadFileText(path);
                license = FromText(text);
            }
        }
        catch
        {
            license = null;
        }

        return license;
    }

    public static SignedLicense FromText(string text)
    {
        return Deserialize(CryptoHelper.FromBase64(text));
    }

    public static SignedLicense Deserialize(byte[] data)
    {
        SignedLicense license = null;
        MemoryStream memoryStream = null;
        try
        {
            var settings = new ServerSettings();
            // Every failure from decryption onward, including XML or date parse errors, lands in
            // the catch and returns null.
            byte[] decrypted = CryptoHelper.DecryptWithDerivedKey(settings.Septenary, settings.Octonary, data);
            memoryStream = new MemoryStream(decrypted);
            var signedText = new StringBuilder();
            license = Parse(memoryStream, settings, signedText);

            // An embedded signature takes precedence, and when one is present the HMAC is not
            // checked. A license with neither is rejected.
            if (license.m_Signature != null)
            {
                if (!CryptoHelper.VerifyWithPublicKeyText(license.m_Signature, signedText.ToString(), license.m_SignatureKey))
                {
                    license = null;
                }
            }
            else if (license.m_ContentHash != null)
            {
                var hMACSHA = new HMACSHA1();
                // The HMAC key is derived from settings.Senary and must hash the same UTF-16 bytes
                // of signedText that Parse built.
                hMACSHA.Key = CryptoHelper.DeriveKeyBytes(settings.Senary, 32);
                var computedHash = hMACSHA.ComputeHash(Encoding.Unicode.GetBytes(signedText.ToString()));
                if (!CryptoHelper.ByteArraysEqual(ref computedHash, ref license.m_ContentHash))
                {
                    license = null;
                }
            }
            else
            {
                license = null;
            }

            // Runs only if the text check passed. A null key blob, payload or payload signature is
            // passed through as-is, and any exception becomes null.
            if (license != null &&
                !CryptoHelper.VerifyWithPublicKey(license.m_KeyBlob, license.m_Payload, license.m_PayloadSignature))
            {
                license = null;
            }
        }
        catch
        {
            license = null;
        }
        finally
        {
            if (memoryStream != null)
            {
                memoryStream.Close();
            }
        }

        return license;
    }

    private static SignedLicense Parse(MemoryStream manifest, ServerSettings settings, StringBuilder signedText)
    {
        var license = new SignedLicense();
        var xmlDocument = new XmlDocument();
        // Setting XmlResolver to null stops XmlDocument from resolving external DTDs or entities
        // while loading.
        xmlDocument.XmlResolver = null;
        xmlDocument.Load(manifest);
        // Every VDM element is processed. A repeated child overwrites the earlier field, but its
        // text is still appended, so the signed text covers every occurrence in order.
        var tags = xmlDocument.GetElementsByTagName("VDM");
        foreach (XmlNode tag in tags)
        {
            foreach (XmlNode subTag in tag.ChildNodes)
            {
                switch (subTag.Name)
                {
                    case "Ttl":
                        license.m_KeyBlob = CryptoHelper.FromBase64(subTag.InnerText);
                        // Appending raw InnerText rather than decoded bytes means the signed text
                        // depends on the exact element text and order in the document.
                        signedText.Append(subTag.InnerText);
                        break;
                    case "cACLs":
                        license.m_Payload = CryptoHelper.DecryptBase64Payload(settings.Quaternary, settings.Quinary, subTag.InnerText);
                        signedText.Append(subTag.InnerText);
                        break;
                    case "Path":
                        license.m_PayloadSignature = CryptoHelper.FromBase64(subTag.InnerText);
                        signedText.Append(subTag.InnerText);
                        break;
                    case "CIV":
                        license.m_IssueDate =
                            Convert.ToDateTime(subTag.InnerText, CultureInfo.InvariantCulture);
                        signedText.Append(subTag.InnerText);
                        break;
                    case "Hash":
                        // An empty Hash element contributes nothing to the signed text and marks
                        // the license as non-expiring.
                        if (subTag.InnerText != string.Empty)
                        {
                            license.m_ExpiryDate =
                                Convert.ToDateTime(subTag.InnerText, CultureInfo.InvariantCulture);
                            license.m_HasExpiry = true;
                            signedText.Append(subTag.InnerText);
                        }
                        else
                        {
                            license.m_HasExpiry = false;
                        }
                        break;
                    // lastAccessed, lastModified and Application_Guid hold the verification
                    // material itself, so they are never appended to the signed text.
                    case "lastAccessed":
                        license.m_Signature = CryptoHelper.FromBase64(subTag.InnerText);
                        break;
                    case "lastModified":
                        license.m_SignatureKey = CryptoHelper.FromBase64(subTag.InnerText);
                        break;
                    case "Application_Guid":
                        license.m_ContentHash = CryptoHelper.FromBase64(subTag.InnerText);
                        break;
                }
            }
        }

        return license;
    }

    private static DateTime GetNetworkTime()
    {
        // Local midnight of the current day, used as the result whenever no server time is usable
        // or local time is not behind the server.
        DateTime today = DateTime.Today;
        // The fallback is MinValue passed through the same rounding, so failed lookups compare
        // equal to it and count as invalid.
        DateTime fallback = ConvertToRoundedDateTime(DateTime.MinValue);
        DateTime firstTime = fallback;
        DateTime secondTime = fallback;
        DateTime result;
        string website;
        try
        {
            var uri = new Uri(Module.DecodeString("", 7));
            var httpWebRequest = (HttpWebRequest) WebRequest.Create(uri);
            // Timeout is in milliseconds, so each request gets 300 ms.
            httpWebRequest.Timeout = 300;
            using (var httpWebResponse = (HttpWebResponse) httpWebRequest.GetResponse())
            {
                website = httpWebResponse.GetResponseHeader("Date").ToString();
            }

            try
            {
                try
                {
                    firstTime = DateTime.Parse(website);
                }
                catch (FormatException)
                {
                    firstTime = fallback;
                }
            }
            finally
            {
                // Rounding runs in finally so a parsed time and the fallback both pass through the
                // same format before comparison.
                firstTime = ConvertToRoundedDateTime(firstTime);
            }

            // Second request to the same address. If the first request threw, this is skipped and
            // secondTime stays at the fallback.
            uri = new Uri(Module.DecodeString("", 7));
            httpWebRequest = (HttpWebRequest) WebRequest.Create(uri);
            httpWebRequest.Timeout = 300;
            using (var httpWebResponse = (HttpWebResponse) httpWebRequest.GetResponse())
            {
                website = httpWebResponse.GetResponseHeader("Date").ToString();
            }

            try
            {
                try
                {
                    secondTime = DateTime.Parse(website);
                }
                catch (FormatException)
                {
                    secondTime = fallback;
                }
            }
            finally
            {
                secondTime = ConvertToRoundedDateTime(secondTime);
            }
        }
        catch
        {
        }

        bool firstValid = DateTime.Compare(firstTime, fallback) > 0;
        bool secondValid = DateTime.Compare(secondTime, fallback) > 0;
        bool todayNotBeforeFirst = false;
        bool todayNotBeforeSecond = false;

        if (firstValid || secondValid)
        {
            if (firstValid)
            {
                todayNotBeforeFirst = DateTime.Compare(today, firstTime) >= 0;
            }

            if (secondValid)
            {
                todayNotBeforeSecond = DateTime.Compare(today, secondTime) >= 0;
            }

            // With today at day 5, first at day 7 and second invalid, neither flag is set and day
            // 7 is returned. With first at day 4, today is returned.
            if (todayNotBeforeFirst || todayNotBeforeSecond)
            {
                result = today;
            }
            else
            {
                // When local time is behind every valid server time, the later server time wins.
                // An invalid one equals the fallback and loses the comparison.
                result = DateTime.Compare(firstTime, secondTime) > 0 ? firstTime : secondTime;
            }
        }
        else
        {
            result = today;
        }

        return result;
    }

    private static DateTime ConvertToRoundedDateTime(DateTime value)
    {
        // Formats the value with a decoded pattern and parses it back, which drops whatever parts
        // the pattern omits.
        return DateTime.Parse(value.ToString(Module.DecodeString("", 1), CultureInfo.InvariantCulture),
            CultureInfo.InvariantCulture);
    }
}
