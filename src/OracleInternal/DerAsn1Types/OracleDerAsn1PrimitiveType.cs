/*
 * Base for DER elements whose content is a flat byte array. The length is derived from Value, Read
 * fills Value from the stream, and Write emits the tag, the length and the bytes.
 */
using System.IO;

namespace OracleInternal.DerAsn1Types
{
  internal abstract class OracleDerAsn1PrimitiveType : OracleDerAsn1Type
  {
    protected byte[] m_vValue;
    internal byte[] Value
    {
      get { return m_vValue; }
    }

    internal override OracleDerAsn1Length Length
    {
      get
      {
        if (m_vLength == null)
        {
          // A null Value gives length 0, so writing such an element produces only the tag and a
          // single 00 length byte.
          m_vLength = Value == null ? 0 : Value.Length;
        }
        return m_vLength;
      }
    }

    internal OracleDerAsn1PrimitiveType(OracleDerAsn1TypeTag typeTag, byte[] value)
      : base(typeTag)
    {
      m_vValue = value;
    }

    internal OracleDerAsn1PrimitiveType(OracleDerAsn1TypeTag typeTag)
      : base(typeTag)
    {
    }

    internal override void Read(MemoryStream ms)
    {
      if (m_vLength == null)
      {
        m_vLength = new OracleDerAsn1Length();
      }
      m_vLength.Read(ms);
      // A zero length leaves Value null rather than an empty array.
      if (m_vLength.Length.Value != 0)
      {
        m_vValue = new byte[m_vLength.Length.Value];
        ms.Read(m_vValue, 0, m_vValue.Length);
      }
    }

    internal override void Write(MemoryStream ms)
    {
      ms.WriteByte((byte)Tag);
      Length.Write(ms);
      if (m_vValue != null)
      {
        ms.Write(m_vValue, 0, m_vValue.Length);
      }
    }
  }
}
