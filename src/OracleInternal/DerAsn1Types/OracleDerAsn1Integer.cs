/*
 * Parses and writes a DER INTEGER as its unsigned big-endian magnitude. A leading zero sign byte
 * is dropped on read and restored on write, and ULongValue folds the bytes into a ulong.
 */
using System.IO;

namespace OracleInternal.DerAsn1Types
{
  internal class OracleDerAsn1Integer : OracleDerAsn1PrimitiveType
  {
    private ulong? m_vULongValue = null;
    internal ulong ULongValue
    {
      get
      {
        if (!m_vULongValue.HasValue)
        {
          // Only the first eight bytes are folded in, most significant first, so bytes 01 00 give
          // 256.
          ulong value = 0;
          int i = 0;
          foreach (byte byteValue in m_vValue)
          {
            value <<= 8;
            value += byteValue;
            i += 1;
            if (i >= sizeof(ulong))
              break;
          }
          m_vULongValue = value;
        }
        return m_vULongValue.Value;
      }
    }

    public OracleDerAsn1Integer()
      : base(OracleDerAsn1TypeTag.Integer)
    { }

    internal override void Read(MemoryStream ms)
    {
      if (m_vLength == null)
      {
        m_vLength = new OracleDerAsn1Length();
      }
      m_vLength.Read(ms);
      if (m_vLength > 1)
      {
        byte symbol = (byte)ms.ReadByte();
        if (symbol == 0)
        {
          byte switcher = (byte)ms.ReadByte();
          // A zero byte in front of a byte with its high bit set only marks the value as positive,
          // so it is dropped. For example, 00 80 01 with length 3 becomes Value 80 01 with length
          // 2. Otherwise both bytes are kept.
          if ((switcher & 0x80) != 0)
          {
            m_vLength -= 1;
            m_vValue = new byte[m_vLength.Length.Value];
            m_vValue[0] = switcher;
            ms.Read(m_vValue, 1, m_vValue.Length - 1);
          }
          else
          {
            m_vValue = new byte[m_vLength.Length.Value];
            m_vValue[0] = symbol;
            m_vValue[1] = switcher;
            ms.Read(m_vValue, 2, m_vValue.Length - 2);
          }
        }
        else
        {
          m_vValue = new byte[m_vLength.Length.Value];
          m_vValue[0] = symbol;
          ms.Read(m_vValue, 1, m_vValue.Length - 1);
        }
      }
      else
      {
        m_vValue = new byte[m_vLength.Length.Value];
        ms.Read(m_vValue, 0, m_vValue.Length);
      }
    }

    internal override void Write(MemoryStream ms)
    {
      ms.WriteByte((byte)Tag);
      // A first byte with its high bit set would read as negative. So the length is written one
      // larger, a zero byte goes before the value, and m_vLength is restored afterwards.
      if ((m_vValue[0] & 0x80) != 0)
      {
        m_vLength += 1;
        m_vLength.Write(ms);
        m_vLength -= 1;
        ms.WriteByte(0);
      }
      else
      {
        m_vLength.Write(ms);
      }
      ms.Write(m_vValue, 0, m_vValue.Length);
    }
  }
}
