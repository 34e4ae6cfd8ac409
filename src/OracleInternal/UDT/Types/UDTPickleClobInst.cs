/*
 * Holds a CLOB attribute read from a pickled UDT image as its LOB locator bytes, and builds
 * OracleClob objects from that locator when a string is requested. Creation and Initialize work
 * like the BLOB instance: they read a length-prefixed value, and an absent or zero-length value
 * leaves a null instance with no locator. Every OracleClob is built with the NChar setting of the
 * owning UDTClobType. GetString caches one OracleClob in m_clob, ReleaseResource disposes it, and
 * GetOracleClob returns a new object on each call.
 */
using System;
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
  internal class UDTPickleClobInst : UDTPickleBuiltInBytesInst
  {
    #region Instance Creation and Destroy
    /// <summary>
    /// Takes the already-read first length byte as lenFlags. A null or empty locator gives the
    /// null-state instance.
    /// </summary>
    internal static UDTPickleClobInst CreateClobInst(OracleConnection conn, UDTBasedType udtType, 
      UDTPickleContextReader udtImageReader, byte lenFlags)
    {
      byte[] lobLocator = udtImageReader.ReadDataValue(lenFlags);
      if ((lobLocator == null) || (lobLocator.Length == 0))
        return new UDTPickleClobInst((UDTClobType)udtType);
      return new UDTPickleClobInst(conn, (UDTClobType)udtType, lobLocator);
    }

    // read and image of length[null] value
    internal static UDTPickleClobInst CreateClobInst(OracleConnection conn, UDTBasedType udtType,
      UDTPickleContextReader udtImageReader)
    {
      byte[] lobLocator = udtImageReader.ReadDataValue();
      if ((lobLocator == null) || (lobLocator.Length == 0))
        return new UDTPickleClobInst((UDTClobType)udtType);
      return new UDTPickleClobInst(conn, (UDTClobType)udtType, lobLocator);
    }

    internal UDTPickleClobInst(UDTClobType clobType)
      : base(clobType)
    {
    }

    /// <summary>
    /// Private, and reached only from the factories with a non-empty locator. The locator is kept
    /// in m_lobLocator for building OracleClob objects.
    /// </summary>
    UDTPickleClobInst(OracleConnection conn, UDTClobType clobType, byte[] lobLocator)
      : base(clobType, lobLocator)
    {
      m_lobLocator = lobLocator;
    }
    #endregion

    #region Initialize
    public override void InitializePickleNull()
    {
      base.InitializePickleNull();
      // Clearing the locator stops GetString and GetOracleClob from creating a clob for a value
      // that is now null.
      m_lobLocator = null;
    }

    public override void Initialize(UDTPickleContextReader udtImageReader)
    {
      // read clob length
      if (udtImageReader.CheckNull())
      {
        // The finally consumes the null-indicator byte even if resetting to null throws.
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
      // A positive length means the next m_imageLen bytes are the locator, shared by m_lobLocator
      // and the base m_bytes. Zero falls through to InitializePickleNull.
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
      // The first length byte arrives as lenFlags, so only the rest of the length is read and
      // there is no null check.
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
      if (m_clob != null)
      {
        m_clob.Dispose();
        m_clob = null;
      }
    }
    #endregion

    #region Public/Internal Methods
    internal string GetString(OracleConnection conn)
    {
      // The cast to UDTClobType matches the constructors, which both take a UDTClobType. IsNChar
      // tells OracleClob whether the data is national-character. The clob is created once and then
      // reused.
      if ((m_clob == null) && (m_lobLocator != null) && (m_lobLocator.Length > 0))
        m_clob = new OracleClob(conn, m_lobLocator, ((UDTClobType)m_udtType).IsNChar(), false);
      string tmp = null;
      if (m_clob != null)
        tmp = m_clob.Value;
      return tmp;
    }

    internal string GetString(OracleConnection conn, long maxLength)
    {
      char[] tmp = null;
      long position = 0;
      try
      {
        if (m_clob == null)
        {
          // With no locator this overload returns an empty string, while the parameterless
          // GetString returns null.
          if ((m_lobLocator == null) || (m_lobLocator.Length == 0))
            return String.Empty;
          // create OracleClob if null
          m_clob = new OracleClob(conn,
              m_lobLocator,
              ((UDTClobType)m_udtType).IsNChar(), false);
        }
        // save current position
        position = m_clob.Position;
        // reset position
        m_clob.Position = 0;
        // Length is halved to get a character count, then capped at maxLength. For example, a
        // Length of 20 gives 10 characters, and a maxLength of 4 cuts that to 4.
        long length = m_clob.Length/2;
        if (length > maxLength)
          length = maxLength;
        tmp = new char[length];
        m_clob.Read(tmp, 0, (int)length);
        return new string(tmp);
      }
      finally
      {
        // Puts the cached m_clob back at its saved position after the read.
        if ( m_clob != null )
          m_clob.Position = position;
      }
    }

    /// <summary>
    /// Returns a new OracleClob each call, independent of the cached m_clob, or OracleClob.Null
    /// with no locator.
    /// </summary>
    internal OracleClob GetOracleClob(OracleConnection conn)
    {
      if ((m_lobLocator != null) && (m_lobLocator.Length > 0))
        return new OracleClob(conn, m_lobLocator, 
          ((UDTClobType)m_udtType).IsNChar(), false);
      else
        return OracleClob.Null;
    }
    #endregion Public/Internal Methods

    internal byte[] m_lobLocator;
    /// <summary>
    /// Created lazily by GetString and disposed by ReleaseResource.
    /// </summary>
    internal OracleClob m_clob;
  }
}
