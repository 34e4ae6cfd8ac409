using System;
using System.Collections.Generic;
using System.IO;

namespace OracleInternal.DerAsn1Types
{
  /// <summary>
  /// DER length. In short form one byte below 0x80 is the length. In long form 0x80|n is followed
  /// by n big-endian bytes, e.g. 82 01 0A means 266.
  /// </summary>
  internal class OracleDerAsn1Length
  {
    private long? m_vLength = null;
    internal long? Length
    {
      get { return m_vLength; }
    }

    internal OracleDerAsn1Length(long length)
    {
      m_vLength = length;
    }

    internal OracleDerAsn1Length()
    {
    }

    public override String ToString()
    {
      return Length.ToString();
    }

    public override bool Equals(object obj)
    {
      OracleDerAsn1Length length = obj as OracleDerAsn1Length;
      if (length != null)
      {
        return Length == length.Length;
      }
      else
      {
        return false;
      }
    }

    public override int GetHashCode()
    {
      return Length.GetHashCode();
    }

    public static implicit operator OracleDerAsn1Length(long length)
    {
      return new OracleDerAsn1Length(length);
    }

    /// <summary>
    /// Throws InvalidOperationException when no length has been set.
    /// </summary>
    public static implicit operator long(OracleDerAsn1Length value)
    {
      return value.Length.Value;
    }

    internal void Write(MemoryStream ms)
    {
      long? value = Length;
      if (value < 0x80)
      {
        ms.WriteByte((byte)(value.Value));
      }
      else
      {
        List<byte> array = new List<byte>();
        // Bytes are gathered low to high and then reversed. For example, 300 gives 01 2C with the
        // prefix 0x82.
        while (value > 0)
        {
          array.Add((byte)(value&0xFF));
          value >>= 8;
        }
        //write the octet number
        ms.WriteByte((byte)(0x80 | array.Count));
        //write length
        array.Reverse();
        ms.Write(array.ToArray(), 0, array.Count);
      }
    }

    internal void Read(MemoryStream ms)
    {
      int value = ms.ReadByte();
      if (value < 0x80) //this is length value octet, bit8 is 0
      {
        m_vLength = value;
      }
      else
      {
        value -= 0x80; //take the length octets (remove bit8 set to 1)
        m_vLength = 0;
        //read n length octets
        for (int i=0; i < value; ++i)
        {
          //for every other octet shift previous length by byte size to the left; include the byte value to length read from stream
          m_vLength <<= 8;
          m_vLength += ms.ReadByte();
        }
      }
    }

    internal static OracleDerAsn1Length ReadLength(MemoryStream ms)
    {
      OracleDerAsn1Length len = new OracleDerAsn1Length();
      len.Read(ms);
      return len;
    }
  }
}
