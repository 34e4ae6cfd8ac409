/*
 * Represents a pickled XMLType value. Besides the optional image reader, it holds an
 * OracleXmlTypeImpl that is initialized with the connection as soon as it is attached.
 * GetCustomValue returns the type's null value for a null instance; otherwise it asks the XML type
 * to build the value from this instance, with private tracing around the call. ReleaseResource
 * disposes the held implementation. JSON output is not supported: WriteUDTJson traces an error and
 * throws an OracleException.
 */
using System.Data;
using System.Data.SqlTypes;
using System.Diagnostics;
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
  internal class UDTPickleXmlTypeInst : UDTPickleNamedInst
  {

    internal UDTPickleXmlTypeInst(UDTXmlType xmlType)
      : base(xmlType)
    {
    }

    /// <summary>
    /// Offset and length are recorded even without an image, but the reader and ContextReader state
    /// are set only for a non-null image. The given xmlImpl is initialized here, so it must not be
    /// null.
    /// </summary>
    internal UDTPickleXmlTypeInst(OracleConnection conn, UDTXmlType xmlType,
      OracleXmlTypeImpl xmlImpl, PickleImage image, long offset, long imageLength)
      : base(xmlType)
    {
      if (image != null)
      {
        m_udtImageReader = UDTPickleContextReader.CreateUDTPickleReader(image,
                                                                    (int)offset, (int)imageLength);
        SetState(UDTState.ContextReader);
      }
      m_imageOrgOffset = (int)offset;
      m_imageLen = (int)imageLength;
      m_xmlTypeImpl = xmlImpl;
      m_xmlTypeImpl.Initialize(conn);
    }

    /// <summary>
    /// Reuses this instance for a new image through the base setup, then attaches the given
    /// implementation and initializes it with the connection.
    /// </summary>
    internal void InitializeXml(OracleConnection conn, OracleXmlTypeImpl xmlImpl, PickleImage image, long offset, long imageLength)
    {
      // reuse the current implemenation
      base.InitUDTInstance(conn, image, offset, imageLength);
      m_xmlTypeImpl = xmlImpl;
      m_xmlTypeImpl.Initialize(conn);
    }
    
    internal OracleXmlTypeImpl XmlValue
    {
      get
      {
        return m_xmlTypeImpl;
      }
    }

    public override void ReleaseResource()
    {
      if (m_xmlTypeImpl != null)
      {
        m_xmlTypeImpl.Dispose();
        // Set to null after disposal, so a second call does nothing and XmlValue then returns
        // null.
        m_xmlTypeImpl = null;
      }
    }

    public override object GetCustomValue(OracleConnection conn, out OracleUdtStatus udtStatus,
      out OracleUdtStatus[] elemStatusArray)
    {
      if (ProviderConfig.m_bTraceLevelPrivate)
      {
        Trace.Write(OracleTraceLevel.Private,
          OracleTraceTag.UDT | OracleTraceTag.ENTRY_DUMP,
          OracleTraceClassName.UDTXmlType, OracleTraceFuncName.GetValue,
          new string[] { "TypeName={0}, CustomTypeCode={1}", 
             m_udtType.FullTypeName, m_udtType.CustomTypeCode.ToString()});
      }

      try
      {
        // Assigned first so the out parameter has a value on both return paths.
        elemStatusArray = null;
        if (IsNull)
        {
          udtStatus = OracleUdtStatus.Null;
          return UDTType.GetNullCustomValue(conn);
        }
        udtStatus = OracleUdtStatus.NotNull;
        // The XML type builds the value from this instance.
        return m_udtType.GetCustomValue(conn, this);
      }
      finally 
      {
        if (ProviderConfig.m_bTraceLevelPrivate)
        {
          Trace.Write(OracleTraceLevel.Private,
          OracleTraceTag.UDT | OracleTraceTag.EXIT_DUMP,
          OracleTraceClassName.UDTXmlType, OracleTraceFuncName.GetValue,
          new string[] { "TypeName={0}, CustomTypeCode={1}", 
             m_udtType.FullTypeName, m_udtType.CustomTypeCode.ToString()});
        }
      }
    }

    public override object GetCustomValue(OracleConnection conn)
    {
        OracleUdtStatus udtStatus;
        OracleUdtStatus[] elemStatusArray;
        return GetCustomValue(conn, out udtStatus, out elemStatusArray);
    }

    public override void WriteUDTJson(OracleConnection conn, Utf8JsonWriter writer)
    {
      // This error trace is written every time, unlike the level-checked traces in GetCustomValue.
      Trace.Write(OracleTraceLevel.Private,
          OracleTraceTag.Error | OracleTraceTag.UDT,
          OracleTraceClassName.OracleUdt, OracleTraceFuncName.GetData, 
          new string[] { string.Format("TypeName={0}, Error={1}",
              m_udtType.FullTypeName, (-7350).ToString())});
      throw new OracleException(-7350, 
          OracleTraceClassName.OracleUdt.ToString(), OracleTraceFuncName.GetData.ToString(), 
          OracleStringResourceManager.GetErrorMesg(-7300,
          new string[]{m_udtType.FullTypeName}), -1);
    }

    /// <summary>
    /// Owned by this instance: ReleaseResource disposes it.
    /// </summary>
    private OracleXmlTypeImpl m_xmlTypeImpl;
  }
}
