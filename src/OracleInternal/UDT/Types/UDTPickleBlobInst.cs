/*
 * Holds a BLOB attribute read from a pickled UDT image as its raw LOB locator bytes, and turns
 * that locator into OracleBlob objects on demand. The static CreateBlobInst factories and both
 * Initialize overloads read a length-prefixed value. An absent or empty value gives a null
 * instance with no locator. GetBytes caches one OracleBlob in m_blob and reuses it across calls,
 * and ReleaseResource disposes that cached object. GetOracleBlob builds a new OracleBlob on every
 * call instead.
 */
using System.Data.SqlTypes;
using System.Data.Common;
using System.Text.Json;

using OracleInternal;
using OracleInternal.Network;
using OracleInternal.Common;
using OracleInternal.ConnectionPool;
using OracleInternal.ServiceObjects;
using OracleInternal.TTC;
using OracleInternal.TNSClient;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;
using OracleInternal.UDT.Common;

namespace OracleInternal.UDT.Types
{
  internal class UDTPickleBlobInst : UDTPickleBuiltInBytesInst
  {

    /// <summary>
    /// Used when the caller has already read the first length byte and passes it as lenFlags. A
    /// null or zero-length locator produces the null-state instance through the one-argument
    /// constructor.
    /// </summary>
    internal static UDTPickleBlobInst CreateBlobInst(OracleConnection conn,
      UDTBasedType udtType, UDTPickleContextReader udtImageReader, byte lenFlags)
    {
      byte[] lobLocator = udtImageReader.ReadDataValue(lenFlags);
      if ((lobLocator == null) || (lobLocator.Length == 0))
        return new UDTPickleBlobInst((UDTBlobType)udtType);
      return new UDTPickleBlobInst(conn, (UDTBlobType)udtType, lobLocator);
    }

    internal static UDTPickleBlobInst CreateBlobInst(OracleConnection conn,
      UDTBasedType udtType, UDTPickleContextReader udtImageReader)
    {
      byte[] lobLocator = udtImageReader.ReadDataValue();
      if ((lobLocator == null) || (lobLocator.Length == 0))
        return new UDTPickleBlobInst((UDTBlobType)udtType);
      return new UDTPickleBlobInst(conn, (UDTBlobType)udtType, lobLocator);
    }

    internal UDTPickleBlobInst(UDTBlobType blobType)
      : base(blobType)
    {
    }

    /// <summary>
    /// Private, and called only by the factories with a non-empty locator. The locator goes to the
    /// base and is also kept in m_lobLocator for building OracleBlob objects.
    /// </summary>
    UDTPickleBlobInst(OracleConnection conn, UDTBlobType blobType, byte[] lobLocator)
      : base(blobType, lobLocator)
    {
      m_lobLocator = lobLocator;
    }

    #region initialize

    public override void InitializePickleNull()
    {
      base.InitializePickleNull();
      // Clearing the locator stops GetBytes and GetOracleBlob from creating a blob for a value
      // that is now null.
      m_lobLocator = null;
    }

    public override void Initialize(UDTPickleContextReader udtImageReader)
    {
      // read length
      if (udtImageReader.CheckNull())
      {
        // The finally makes sure the null-indicator byte is consumed even if resetting to null
        // throws, so the next read starts after it.
        try
        {
          InitializePickleNull();
        }
        finally
        {
          // skip the input buffer by 1 byte to account for the read of the length part
          udtImageReader.SkipBytes(1);
        }
        return;
      }
      m_imageLen = udtImageReader.ReadLength();
      // A positive length means the next m_imageLen bytes are the locator. The same array becomes
      // both m_lobLocator and the base m_bytes. A length of zero falls through to
      // InitializePickleNull.
      if (m_imageLen > 0)
      {
        base.m_bIsNull = false;
        m_lobLocator = udtImageReader.ReadBytes(m_imageLen);
        m_bytes = m_lobLocator;
        return;
      }
      InitializePickleNull();
    }

    public override void Initialize(UDTPickleContextReader udtImageReader, byte lenFlags)
    {
      // Same as the other overload, except the first length byte was already read and is given as
      // lenFlags, so there is no null-indicator check here.
      m_imageLen = udtImageReader.ReadRestOfLength(lenFlags);
      if (m_imageLen > 0)
      {
        base.m_bIsNull = false;
        m_lobLocator = udtImageReader.ReadBytes(m_imageLen);
        m_bytes = m_lobLocator;
        return;
      }
      InitializePickleNull();
    }

    public override void ReleaseResource()
    {
      if (m_blob != null)
      {
        m_blob.Dispose();
        m_blob = null;
      }
    }
    #endregion initialize

    #region Public/Internal Methods
    internal byte[] GetBytes(OracleConnection conn)
    {
      // Creates the OracleBlob only on the first call with a locator, then reuses m_blob. With no
      // locator it returns null, while the maxLength overload returns an empty array.
      if ((m_blob == null) && (m_lobLocator != null) && (m_lobLocator.Length != 0))
        m_blob = new OracleBlob(conn, m_lobLocator);
      byte[] tmp = null;
      if (m_blob != null)
        tmp = m_blob.Value;
      return tmp;
    }

    internal byte[] GetBytes(OracleConnection conn, long maxLength)
    {
      byte[] tmp = null;
      long position = 0;
      try
      {
        if (m_blob == null)
        {
          if ((m_lobLocator == null) || (m_lobLocator.Length == 0))
            return new byte[0];
          // create OracleBlob if null
          m_blob = new OracleBlob(conn, m_lobLocator);
        }
        // save current position
        position = m_blob.Position;
        // reset position
        m_blob.Position = 0;
        // Reads at most maxLength bytes from the start. For example, a 10-byte blob with maxLength
        // 4 yields its first 4 bytes.
        long length = m_blob.Length;
        if (length > maxLength)
          length = maxLength;
        tmp = new byte[length];
        m_blob.Read(tmp, 0, (int)length);
        return tmp;
      }
      finally
      {
        // Puts the cached m_blob back at its saved position, so later callers do not see it moved
        // by this read.
        if ( m_blob != null )
          m_blob.Position = position;
      }
    }

    /// <summary>
    /// Returns a new OracleBlob on every call rather than the cached m_blob, so ReleaseResource
    /// does not dispose it. Returns OracleBlob.Null when there is no locator.
    /// </summary>
    internal OracleBlob GetOracleBlob(OracleConnection conn)
    {
      if ((m_lobLocator != null) && (m_lobLocator.Length > 0))
        return new OracleBlob(conn, m_lobLocator);
      else
        return OracleBlob.Null;
    }
    #endregion Public/Internal Methods

    internal UDTDbType m_lobTypeCode;
    internal byte[] m_lobLocator;
    /// <summary>
    /// Created lazily by GetBytes and disposed by ReleaseResource.
    /// </summary>
    internal OracleBlob m_blob;
  }
}
