/*
 * Reads and writes a DER BIT STRING. Its content starts with one byte that counts the unused
 * trailing bits, and the bit data that follows is held in Value.
 */
using System.IO;

namespace OracleInternal.DerAsn1Types
{
  internal class OracleDerAsn1BitString : OracleDerAsn1PrimitiveType
  {
    protected int m_vUnusedBits;
    internal int UnusedBits
    {
      get { return m_vUnusedBits; }
      set { m_vUnusedBits = value; }
    }

    internal override OracleDerAsn1Length Length
    {
      get
      {
        if (m_vLength == null)
        {
          // The extra 1 counts the unused-bits byte, so a 3-byte Value gives a content length of
          // 4.
          m_vLength = Value == null ? 0 : (Value.Length + 1);
        }
        return m_vLength;
      }
    }

    internal OracleDerAsn1BitString()
      : base(OracleDerAsn1TypeTag.BitString)
    {
    }

    internal override void Read(MemoryStream ms)
    {
      if (m_vLength == null)
      {
        m_vLength = new OracleDerAsn1Length();
      }
      m_vLength.Read(ms);
      m_vUnusedBits = ms.ReadByte();
      if (m_vLength.Length.Value != 0)
      {
        // The declared length includes the unused-bits byte that was just consumed, so one fewer
        // byte is read into Value.
        m_vValue = new byte[m_vLength.Length.Value - 1];
        ms.Read(m_vValue, 0, m_vValue.Length);
      }
    }

    internal override void Write(MemoryStream ms)
    {
      ms.WriteByte((byte)Tag);
      m_vLength.Write(ms);
      ms.WriteByte((byte)m_vUnusedBits);
      ms.Write(m_vValue, 0, m_vValue.Length);
    }
  }
}
