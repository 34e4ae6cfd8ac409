/*
 * Decodes DER OBJECT IDENTIFIER content into dotted text and names the identifiers that the PEM
 * reader compares against. The first content byte packs the first two arcs. Each later arc is a
 * base-128 number spread over bytes whose high bit marks continuation. The decoded text is cached
 * after the first read of OID.
 */
using System;
using System.Text;

namespace OracleInternal.DerAsn1Types
{
  internal class OracleDerAsn1ObjectIdentifier : OracleDerAsn1PrimitiveType
  {
    internal const string s_cOid_PBES2 = "1.2.840.113549.1.5.13";
    internal const string s_cOid_PBKDF2 = "1.2.840.113549.1.5.12";
    internal const string s_cOid_RSA_DES_EDE3_CBC = "1.2.840.113549.3.7";
    internal const string s_cOid_AES128_CBC2 = "2.16.840.1.101.3.4.1.2";
    internal const string s_cOid_AES128_ECB = "2.16.840.1.101.3.4.1.1";
    internal const string s_cOid_AES128_OFB = "2.16.840.1.101.3.4.1.3";
    internal const string s_cOid_AES128_CFB = "2.16.840.1.101.3.4.1.4";
    internal const string s_cOid_RC2_CBC = "1.2.840.113549.3.2";
    internal const string s_cOid_DES_CBC = "1.3.14.3.2.7";
    internal const string s_cOid_DES_CFB = "1.3.14.3.2.9";
    internal const string s_cOid_DES_OFB = "1.3.14.3.2.8";
    internal const string s_cOid_DES_EDE = "1.3.14.3.2.17";
    internal const string s_cOid_DES_ECB = "1.3.14.3.2.6";
    internal const string s_cOid_ECC_CURVE_P256 = "1.2.840.10045.3.1.7";
    internal const string s_cOid_ECC_CURVE_P384 = "1.3.132.0.34";
    internal const string s_cOid_ECC_CURVE_P521 = "1.3.132.0.35";
    internal const string s_cOid_ECC_PUBLIC_KEY = "1.2.840.10045.2.1";
    internal const string s_cOid_RSA_RSA = "1.2.840.113549.1.1.1";
    internal const string s_cOid_PRIME_FIELD = "1.2.840.10045.1.1";
    internal const string s_cOid_CHARACTERISTIC2_FIELD = "1.2.840.10045.1.2";

    protected string m_vOID;

    internal string OID
    {
      get
      {
        if (m_vOID == null)
        {
          StringBuilder decodedOID = new StringBuilder(64);

          // The first byte holds 40 times the first arc plus the second arc, so 42 decodes to
          // "1.2".
          byte firstByte = m_vValue[0];
          decodedOID.Append(firstByte / 40);
          decodedOID.Append('.');
          decodedOID.Append(firstByte % 40);
          decodedOID.Append('.');
          int startPos = 1;
          String nextValue;

          while ((nextValue = GetNextNalue(m_vValue, ref startPos)) != null)
          {
            decodedOID.Append(nextValue);
            decodedOID.Append('.');
          }
          // Drops the trailing dot left after the last arc, or after the second arc when no more
          // bytes follow.
          decodedOID.Length -= 1;
          m_vOID = decodedOID.ToString();
        }
        return m_vOID;
      }
    }

    public OracleDerAsn1ObjectIdentifier()
      : base(OracleDerAsn1TypeTag.Oid) { }

    public override string ToString()
    {
      return OID;
    }

    /// <summary>
    /// Returns null once every byte has been consumed, which ends the loop in OID. It also moves
    /// startPos past the bytes it used.
    /// </summary>
    private string GetNextNalue(byte[] ba, ref int startPos)
    {
      if (ba.Length > startPos)
      {
        int withSevenBits = ba[startPos++];
        if (withSevenBits < 0x80)
        {
          return withSevenBits.ToString();
        }
        long result = withSevenBits&0x7F;
        // Each byte with the high bit set adds seven bits and continues the number. The first byte
        // below 0x80 ends it, so 86 48 gives 6 × 128 + 72 = 840.
        while (ba.Length > startPos && (withSevenBits = ba[startPos++]) >= 0x80)
        {
          result <<= 7;
          result += withSevenBits & 0x7F;
        }
        result <<= 7;
        result += withSevenBits;

        return result.ToString();
      }
      return null;
    }
  }
}
