using System;
using System.IO;

namespace OracleInternal.DerAsn1Types
{
  /// <summary>
  /// Every value has a tag, a content Length, and a TotalLength that counts the tag, the length
  /// octets and the content.
  /// </summary>
  internal abstract class OracleDerAsn1Type
  {
    internal abstract void Read(MemoryStream ms);
    internal abstract void Write(MemoryStream ms);

    internal OracleDerAsn1TypeTag Tag
    {
      get; private set;
    }

    protected OracleDerAsn1Length m_vLength;
    internal virtual OracleDerAsn1Length Length
    {
      get { return m_vLength; }
    }

    protected Nullable<long> m_vTotalLength = null;
    internal virtual Nullable<long> TotalLength
    {
      get
      {
        if (!m_vTotalLength.HasValue)
        {
          // This assumes a one-byte tag. For example, 266 content bytes give 1 + 3 + 266 = 270.
          Nullable<long> lenNull = Length.Length;
          long len = lenNull.Value;
          //tag (1 byte) + length octets to encode length + length of data itself
          m_vTotalLength = 1 + ComputeLengthEncodingLength(len) + len;
        }
        return m_vTotalLength;
      }
    }

    internal bool IsPrimitive
    {
      get { return (Tag & OracleDerAsn1TypeTag.FormMask) == 0; }
    }

    internal OracleDerAsn1Type(OracleDerAsn1TypeTag typeTag, long len)
    {
      Tag = typeTag;
      m_vLength = len;
    }

    protected OracleDerAsn1Type(OracleDerAsn1TypeTag typeTag)
    {
      Tag = typeTag;
    }

    /// <summary>
    /// Returns 1 below 0x80, otherwise one prefix octet plus the bytes of the value, which matches
    /// what OracleDerAsn1Length.Write emits.
    /// </summary>
    protected long ComputeLengthEncodingLength(long length)
    {
      if (length < 0x80) //encode directly as one byte
        return 1;
      else //signal how many bytes (up to 127 bytes) is the length before actual length of data itself
      {
        int lenLenneeded = 1;
        while (length > 0)
        {
          length >>= 8;
          lenLenneeded++;
        }
        return lenLenneeded;
      }
    }
  }
}
