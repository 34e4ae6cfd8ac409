/*
 * Reads a pickled UDT image that is stored as a list of byte segments, tracking one running
 * offset, m_imageOffset, across them. Every read goes through Accessor helpers that take the
 * segments and that offset. Each method advances the offset in a finally block, so it moves by the
 * requested width even if the read throws. Integers are assembled most significant byte first in a
 * reusable 4-byte scratch buffer. String conversion borrows a char buffer from the connection's
 * pool and returns it. The held PickleDataSegmentsImage can be replaced through Initialize and
 * reset by ReleaseResource.
 */
using System;
using System.Collections.Generic;
using OracleInternal.Common;
using OracleInternal.I18N;
using OracleInternal.TTC.Accessors;
using Oracle.ManagedDataAccess.Client;

namespace OracleInternal.UDT.Types
{
  // this class is used to read from PickleDataSegmentsImage
  internal sealed class UDTPickleSegmentsReader : UDTPickleContextReader
  {
    private PickleDataSegmentsImage m_pickleImage;
    /// <summary>
    /// Reused by ReadInt and the native-format reads, so those calls allocate no new buffer.
    /// </summary>
    private byte[] m_byte4 = new byte[4];

    internal UDTPickleSegmentsReader(List<ArraySegment<byte>> dataSegments, int imageLen)
      : base(dataSegments, imageLen)
    {
      m_imageOffset = 0;
      m_imageLen = imageLen;
      // Builds its own image over the given segments and starts reading at offset 0.
      m_pickleImage = new PickleDataSegmentsImage(dataSegments, imageLen);
    }

    internal UDTPickleSegmentsReader(PickleImage image, long offset, int imageLen)
      : base(image, imageLen)
    {
      m_imageOffset = (int)offset;
      m_imageLen = imageLen;
      // The cast requires a PickleDataSegmentsImage; any other PickleImage type throws
      // InvalidCastException.
      m_pickleImage = (PickleDataSegmentsImage) image;
    }
    #region initialize and destroy

    internal override PickleImage Image
    {
      get { return m_pickleImage; }
    }

    internal override void Initialize(PickleImage image,
                                      long offset, long imageLen)
    {
      m_pickleImage = (PickleDataSegmentsImage)image;
      Initialize(offset, imageLen);
    }

    internal void Initialize(List<ArraySegment<byte>> dataSegments, long imageLen)
    {
      // Reloads the existing image with new segments in place, then restarts at offset 0.
      m_pickleImage.Initialize(dataSegments, (int)imageLen);
      Initialize(0, imageLen);
    }

    internal override void ReleaseResource()
    {
      Reset();
      if (m_pickleImage != null)
        m_pickleImage.Reset();
    }
    #endregion initialize and destroy

    // check in null indicator has been read
    internal override bool CheckNull()
    {
      // Looks at the current byte without advancing; 0xFF marks a null value. Callers such as the
      // LOB instances skip that byte themselves afterwards.
      return ((Accessor.GetValueAt(m_pickleImage.m_dataSegments, m_imageOffset) & 0xFF) == 0xFF);
    }
 
    // read from image
    internal override byte ReadByte()
    {
      try
      {
        return Accessor.GetValueAt(m_pickleImage.m_dataSegments, m_imageOffset);
      }
      finally
      {
        ++m_imageOffset;
      }
    }

    internal override int ReadInt()
    {
      try
      {
        Accessor.CopyDataToUserBuffer(m_pickleImage.m_dataSegments, m_imageOffset, m_byte4, 0, 4);
        // Since + binds tighter than <<, each partial sum is shifted left 8 before the next byte
        // is added. So bytes 01 02 03 04 give 0x01020304.
        return ((((m_byte4[0] & 0xFF) << 8) + (m_byte4[1] & 0xFF) << 8) + (m_byte4[2] & 0xFF) << 8) + (m_byte4[3] & 0xFF);
      }
      finally
      {
        m_imageOffset += 4;
      }
    }


    internal override void CopyToBuffer(byte[] buf, int offset, int length)
    {
      try
      {
        Accessor.CopyDataToUserBuffer(m_pickleImage.m_dataSegments, m_imageOffset, buf, offset, length);
      }
      finally
      {
        m_imageOffset +=  length;
      }
    }

    // read int in system endianess format
    internal override Int64 ReadIntInNativeFormat()
    {
      try 
      {
        Int64 tmp = 0;
        Accessor.CopyDataToUserBuffer(m_pickleImage.m_dataSegments, m_imageOffset, m_byte4, 0, 4);
        // The four bytes are combined most significant first, whatever the host's byte order. For
        // example, 00 00 01 00 gives 256.
        tmp += ((int)m_byte4[0] << 24) +
              ((int)m_byte4[1] << 16) +
              ((int)m_byte4[2] << 8) +
              ((int)m_byte4[3] & 0xFF);
        return tmp;
      }
      finally
      {
        m_imageOffset += 4;
      }
    }
    
    // read short in system endianess format
    internal override int ReadShortInNativeFormat()
    {
      try
      {
        int tmp = 0;
        // Only the first two scratch bytes are used, most significant first. For example, 01 02
        // gives 258, so the result is always in 0 to 65535.
        Accessor.CopyDataToUserBuffer(m_pickleImage.m_dataSegments, m_imageOffset, m_byte4, 0, 2);
        // only 2 bytes are used
        tmp += ((int)m_byte4[0] << 8) +
               ((int)m_byte4[1] & 0xFF);
        return tmp;
      }
      finally
      {
        m_imageOffset += 2;
      }
    }

    internal override char[] ReadChars(Conv conv, int length)
    {
      // Starts with room for one char per byte. The converter reports how many chars it produced,
      // and the array is shrunk to that count.
      char[] retCharArray = new char[length];
      int charConvertedLength = length;

      try
      {
        conv.ConvertBytesToChars(m_pickleImage.m_dataSegments, m_imageOffset, length, retCharArray, 0,
          ref charConvertedLength, true);
        Array.Resize(ref retCharArray, charConvertedLength);
        return retCharArray;
      }
      finally
      {
        // The offset moves by the byte length read, not by the number of chars produced.
        m_imageOffset += length;
      }
    }

    internal override string ConvertToString(OracleConnection conn, Conv conv, int length)
    {
      char[] tmp = null;
      try
      {
        // The char buffer comes from the marshalling engine's pool and goes back to it in finally
        // whenever one was obtained, even if the conversion throws.
        tmp = conn.m_oracleConnectionImpl.m_marshallingEngine.m_charArrayPooler.Dequeue();
        return conv.ConvertBytesToString(m_pickleImage.m_dataSegments, m_imageOffset, length, tmp, true);
      }
      
      finally
      {
        m_imageOffset += length;
        if (tmp != null)
        {
          conn.m_oracleConnectionImpl.m_marshallingEngine.m_charArrayPooler.Enqueue(tmp);
        }
      }
    }
  }
}
