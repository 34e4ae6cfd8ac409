/*
 * Turns PEM text into an RSA key object. A regex finds each BEGIN/END section, and a PRIVATE KEY
 * section has its base64 body decoded and parsed as DER. The algorithm identifier inside decides
 * how the key is read. For RSA, the nested key structure is parsed into RSAParameters and imported
 * into a provider that does not persist the key. The size helpers pad key components to the
 * lengths the import expects.
 */
using OracleInternal.DerAsn1Types;
using OracleInternal.OciServicesSdk;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security;
using System.Text.RegularExpressions;

namespace OracleInternal.PemUtilities
{
  /// <summary>
  /// This class is a simple port of Secure Sockets Layer PEM file manipulation.
  /// </summary>
  internal class OraclePemReader
  {
    /// <summary>
    /// ExplicitCapture makes only the named groups capture, so group 1 is the label and group 2 is
    /// the body. \1 requires the END label to equal the BEGIN label, and Multiline lets several
    /// sections sit in one string.
    /// </summary>
    protected static Regex s_vSectionRegExp = new Regex(@"^\s*-{5}BEGIN (?<type>.+?)-{5}\s*(?<text>[^?]+?)\s*-{5}END \1-{5}\s*$",
                                                 RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture |
                                                   RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);

    /// <summary>
    /// Splits a Proc-Type/DEK-Info header into version, type, algorithm and IV, then captures the
    /// rest of the body.
    /// </summary>
    protected static Regex s_vEncryptionRegExp =
      new Regex(
        @"^Proc-Type:(?<version>[^?]+?),(?<type>[^?]+?)DEK-Info: (?<algorithm>[^?]+),(?<IV>[^\s]+)\s*(?<text>[^?]+)\s*$",
        RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture |
          RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);

    protected const string s_cMatchSection =
      @"^\s*-{5}BEGIN (?<type>.+?)-{5}\s*(?<text>[^?]+?)\s*-{5}END \1-{5}\s*$";

    protected const string s_cMatchEncryption =
      @"^Proc-Type:(?<version>[^?]+?),(?<type>[^?]+?)DEK-Info: (?<algorithm>[^?]+),(?<IV>[^\s]+)\s*(?<text>[^?]+)\s*$";

    protected SecureString m_vPassPhrase;

    internal OraclePemReader(SecureString passPhrase)
    {
      m_vPassPhrase = passPhrase;
    }

    internal OraclePemReader()
    {
      m_vPassPhrase = null;
    }

    internal AsymmetricAlgorithm ReadObject(string st, int uniqueHashCode)
    {
      MatchCollection matchSections = s_vSectionRegExp.Matches(st);
      if (matchSections != null)
      {
        foreach (Match matchSection in matchSections)
        {
          // The regex ignores case but this switch does not. A lower-case "private key" label
          // therefore matches the pattern, then falls to default and throws.
          string sectionType = matchSection.Groups[1].Value;
          switch (sectionType)
          {
            case "PRIVATE KEY":
              Byte[] tempByteArray = Convert.FromBase64String(matchSection.Groups[2].Value);
              OracleDerAsn1Type decodedType;
              using (MemoryStream decodedTypeMemoryStream = new MemoryStream(tempByteArray))
              {
                decodedType = OracleDerAsn1TypeBuilder.Read(decodedTypeMemoryStream);
              }

              OracleDerAsn1Sequence oracleDerAsn1Sequence = decodedType as OracleDerAsn1Sequence;
              if (oracleDerAsn1Sequence == null)
                throw new OracleDerAsn1Exception(String.Format(OracleOciServicesSdkErrorStrings.s_vPemReaderDerAsnUnexpectedTag, "SEQUENCE", decodedType.Tag));

              // Item 1 of the outer sequence is the algorithm sequence, and its first item is the
              // algorithm OID; item 0 is not read.
              OracleDerAsn1Sequence items = oracleDerAsn1Sequence.GetItemAs<OracleDerAsn1Sequence>(1);
              string objectIdentifier = items.GetItemAs<OracleDerAsn1ObjectIdentifier>(0).OID;
              switch (objectIdentifier)
              {
                case OracleDerAsn1ObjectIdentifier.s_cOid_RSA_RSA:
                  // For RSA, item 2 is an octet string that holds a second DER structure
                  // containing the key itself.
                  OracleDerAsn1OctetString os = oracleDerAsn1Sequence.GetItemAs<OracleDerAsn1OctetString>(2);
                  return CreateRSACryptoServiceProvider(os.Value, uniqueHashCode);
                case OracleDerAsn1ObjectIdentifier.s_cOid_ECC_PUBLIC_KEY:
                  // An EC key, or any other OID, leaves both switches, so the next section is
                  // tried. If no section returns, the unknown-format exception below is thrown.
                  break;
              }
              break;
            default:
              // Any other label stops processing at once, even when a later section could be read.
              throw new OraclePemDecodingException(String.Format(OracleOciServicesSdkErrorStrings.s_vPemReaderCantReadSection, sectionType));
          }
        }
      }
      throw new OraclePemDecodingException(OracleOciServicesSdkErrorStrings.s_vPemReaderUnknownFormat);
    }
    /// <summary>
    /// Prepends one zero byte to an odd-length array, which keeps its value but makes its length
    /// even; 257 bytes become 258. The modulus length is halved later to size the prime components,
    /// so it must be even.
    /// </summary>
    internal static Byte[] GetEvenSizeArray(Byte[] origData)
    {
      if (origData != null && (origData.Length%2) != 0)
      {
        Byte[] evenData = new Byte[origData.Length+1];
        Array.Copy(origData, 0, evenData, 1, origData.Length);
        return evenData;
      }
      else //else origData is null of proper even data so we can just return it or null
      {
        return origData;
      }
    }

    /// <summary>
    /// Left-pads with zeros to expectedSize and keeps the big-endian value, so a 255-byte D with
    /// expectedSize 256 gets one leading zero. A null array yields expectedSize zero bytes, and a
    /// longer array is returned unchanged.
    /// </summary>
    internal static Byte[] GetRightSizeData(Byte[] origData, int expectedSize)
    {
      if (origData == null)
      {
        return new Byte[expectedSize];
      }
      else if (origData != null && origData.Length >= expectedSize)
      {
        return origData;
      }
      else
      {
        Byte[] rightSizeData = new Byte[expectedSize];
        Array.Copy(origData, 0, rightSizeData, expectedSize- origData.Length, origData.Length);
        return rightSizeData;
      }
    }

    internal static RSACryptoServiceProvider CreateRSACryptoServiceProvider(Byte[] privateKey, int uniqueHashCode)
    {
      OracleDerAsn1Type decodedType;
      using (MemoryStream decodedTypeMemoryStream = new MemoryStream(privateKey))
      {
        decodedType = OracleDerAsn1TypeBuilder.Read(decodedTypeMemoryStream);
      }

      OracleDerAsn1Sequence oracleDerAsn1Sequence = decodedType as OracleDerAsn1Sequence;
      if (oracleDerAsn1Sequence == null)
        throw new OracleDerAsn1Exception(String.Format(OracleOciServicesSdkErrorStrings.s_vPemReaderDerAsnUnexpectedTag, "SEQUENCE", decodedType.Tag));

      RSAParameters rsaParams = new RSAParameters();
      // Items follow the RSA private key order, and item 0 is not read. The RSAParameters import
      // expects D to be as long as Modulus and the five prime components to be half as long, which
      // is why they are padded.
      rsaParams.Modulus = GetEvenSizeArray(oracleDerAsn1Sequence.GetItemAs<OracleDerAsn1Integer>(1).Value);
      rsaParams.Exponent = oracleDerAsn1Sequence.GetItemAs<OracleDerAsn1Integer>(2).Value;
      rsaParams.D = GetRightSizeData(oracleDerAsn1Sequence.GetItemAs<OracleDerAsn1Integer>(3).Value, rsaParams.Modulus.Length);
      rsaParams.P = GetRightSizeData(oracleDerAsn1Sequence.GetItemAs<OracleDerAsn1Integer>(4).Value, rsaParams.Modulus.Length/2);
      rsaParams.Q = GetRightSizeData(oracleDerAsn1Sequence.GetItemAs<OracleDerAsn1Integer>(5).Value, rsaParams.Modulus.Length/2);
      rsaParams.DP = GetRightSizeData(oracleDerAsn1Sequence.GetItemAs<OracleDerAsn1Integer>(6).Value, rsaParams.Modulus.Length/2);
      rsaParams.DQ = GetRightSizeData(oracleDerAsn1Sequence.GetItemAs<OracleDerAsn1Integer>(7).Value, rsaParams.Modulus.Length/2);
      rsaParams.InverseQ = GetRightSizeData(oracleDerAsn1Sequence.GetItemAs<OracleDerAsn1Integer>(8).Value, rsaParams.Modulus.Length/2);

      CspParameters cspParams = new CspParameters();
      cspParams.ProviderType = 24; //PROV_RSA_AES
      cspParams.ProviderName = "Microsoft Enhanced RSA and AES Cryptographic Provider";
      // Appending uniqueHashCode gives each caller its own container name.
      cspParams.KeyContainerName = "Oracle Private Key Container_" + uniqueHashCode.ToString();
      RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(cspParams);
      rsaProvider.PersistKeyInCsp = false; //do not persist created key
      rsaProvider.ImportParameters(rsaParams);
      return rsaProvider;
    }
  }
}
