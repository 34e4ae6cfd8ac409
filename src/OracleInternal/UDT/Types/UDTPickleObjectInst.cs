/*
 * Represents a pickled object-type UDT instance whose attribute instances are decoded lazily from
 * an image reader. The constructors start it either from an image region, in ContextReader state,
 * or from ready-made attribute instances, in Attributes state. GetCustomValue loads type metadata
 * through the connection. It returns the type's null value for a null instance; otherwise it
 * populates the attributes and then asks the type to build the custom value. The attribute getters
 * index into m_attributes, so PopulateAttrInstances or an attribute-supplying constructor must run
 * first.
 */
using System;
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
  internal class UDTPickleObjectInst : UDTPickleNamedInst
  {
    internal UDTPickleObjectInst(UDTObjectType objType)
      : base(objType)
    {
    }

    /// <summary>
    /// With a null image, this constructor creates no reader and sets no state. Otherwise offset
    /// and length are narrowed to int and a reader is made over that region.
    /// </summary>
    internal UDTPickleObjectInst(UDTObjectType objType, PickleImage image,
                                 long offset, long imageLength)
      : base(objType)
    {
      if (image == null)
        return;
      m_udtImageReader = UDTPickleContextReader.CreateUDTPickleReader(image, (int)offset,
                                                                  (int)imageLength);
      m_imageOrgOffset = (int)offset;
      m_imageLen = (int)imageLength;
      SetState(UDTState.ContextReader);
    }

    internal UDTPickleObjectInst(UDTObjectType objType, 
                                 IUDTPickleInst[] attributes)
      : base(objType)
    {
      // A null array leaves the Attributes state unset.
      if (attributes != null)
      {
        m_attributes = attributes;
        SetState(UDTState.Attributes);
      }
    }

    internal IUDTPickleInst[] Attributes
    {
      get
      {
        return m_attributes;
      }
    }

    internal bool HasAttributesPopulated
    {
      get
      {
        // True once the Attributes flag is in m_state. The array constructor,
        // InitializeAttributes, and a completed PopulateAttrInstances all set it.
        return ((m_state & UDTState.Attributes) != 0);
      }
    }

    internal void PopulateAttrInstances (OracleConnection conn)
    {
      if (this.HasAttributesPopulated)
        return;

      int attrLength = ((UDTObjectType)UDTType).NumberOfAttributes;
      // An existing array of the right length is kept, and its old entries are handed to
      // CreateAttrInstance. A missing or wrongly sized array is replaced.
      if ((m_attributes == null) || (m_attributes.Length != attrLength))
        m_attributes = new IUDTPickleInst[attrLength];
      
      // the caller may not have read the whole buffer
      int offset = this.m_udtImageReader.AbsoluteOffset;
      // The reader's absolute offset is saved before the loop and restored in finally, so decoding
      // the attributes does not move the position other callers rely on, even on failure.
      try 
      {
        // let the attribute instances be on demand
        for (int i = 0; i < attrLength; ++i)
        {
          // Attributes are read in declaration order from one shared reader. Each
          // CreateAttrInstance call must consume exactly its own attribute's bytes so the next
          // index starts in the right place.
          UDTBasedType basedType = ((UDTObjectType)UDTType).GetAttributeType(conn, i);
          m_attributes[i] = basedType.CreateAttrInstance(conn, m_attributes[i], 
                                                        this.m_udtImageReader);
        }
        // Set only after every attribute succeeds. If one throws, the flag stays unset and a later
        // call decodes again from the restored offset.
        SetState(UDTState.Attributes);
      }
      finally
      {
        // restore the absolute position
        this.m_udtImageReader.AbsoluteOffset = offset;
      }
    }

    internal object GetAttributeValue(OracleConnection conn, int attrIndex,
      out OracleUdtStatus attrStatus, out OracleUdtStatus[] elemArrayStatus)
    {
      // Expects m_attributes to be populated. An index outside it raises
      // ArgumentOutOfRangeException naming attrIndex.
      if ((attrIndex < 0) || (attrIndex >= m_attributes.Length))
        throw new ArgumentOutOfRangeException("attrIndex");

      IUDTPickleInst attrInst = m_attributes[attrIndex];
      if ((attrInst != null) && !attrInst.IsNull)
        return attrInst.GetCustomValue(conn, out attrStatus, out elemArrayStatus);

      // An empty slot or a null attribute reports Null status and the attribute type's null custom
      // value; elemArrayStatus is null in that case.
      attrStatus = OracleUdtStatus.Null;
      elemArrayStatus = null;
      return ((UDTObjectType)UDTType).GetAttributeType(conn, attrIndex).GetNullCustomValue(conn);
    }

    internal bool IsAttributeNull(OracleConnection conn, int attrIndex)
    {
      if ((attrIndex < 0) || (attrIndex >= m_attributes.Length))
        throw new ArgumentOutOfRangeException("attrIndex");

      IUDTPickleInst attrInst = m_attributes[attrIndex];
      // A slot that was never filled counts as null, the same as an instance whose IsNull is true.
      return ((attrInst == null) || attrInst.IsNull);
    }

    internal void InitializeAttributes(IUDTPickleInst[] attributes)
    {
      // Rewinds the reader if there is one and takes the given array. Attributes is set last, so
      // HasAttributesPopulated is true afterwards.
      if (m_udtImageReader != null)
        m_udtImageReader.Reset();
      this.m_attributes = attributes;
      SetState(UDTState.Null);
      SetState(UDTState.Attributes);
    }

    public override void ReleaseResource()
    {
      // Skips the walk entirely when the type reports it cannot hold resources. Otherwise each
      // non-null attribute releases its own.
      if (!m_udtType.MightHasResource)
        return;
      if (m_attributes != null)
      {
        for (int i = 0; i < m_attributes.Length; ++i)
        {
          if (m_attributes[i] != null)
            m_attributes[i].ReleaseResource();
        }
      }
    }

    public override object GetCustomValue(OracleConnection conn,
      out OracleUdtStatus udtStatus, out OracleUdtStatus[] elemStatusArray)
    {
      // Entry and exit traces are written only when private tracing is on. The exit trace is in
      // finally, so it also appears when an exception is thrown.
      if (ProviderConfig.m_bTraceLevelPrivate)
      {
        Trace.Write(OracleTraceLevel.Private,
          OracleTraceTag.UDT | OracleTraceTag.ENTRY_DUMP,
          OracleTraceClassName.UDTPickleObjectInst, OracleTraceFuncName.GetValue,
          new string[] { UDTType.FullTypeName});
      }

      try
      {
        elemStatusArray = null;
        // populate UDT type meta data   
        conn.GetUDTTypeMetaData((UDTNamedType)m_udtType);
        if (IsNull)
        {
          udtStatus = OracleUdtStatus.Null;
          return UDTType.GetNullCustomValue(conn);
        }
        
        // the instance is not null
        // populate the attribute instances first before binding data
        udtStatus = OracleUdtStatus.NotNull;
        this.PopulateAttrInstances(conn); 
        // The type receives this instance, now with its attributes populated, and builds the value
        // from it.
        return UDTType.GetCustomValue(conn, this);
      }
      finally
      {
        if (ProviderConfig.m_bTraceLevelPrivate)
        {
          Trace.Write(OracleTraceLevel.Private,
            OracleTraceTag.UDT | OracleTraceTag.EXIT_DUMP,
            OracleTraceClassName.UDTPickleObjectInst, OracleTraceFuncName.GetValue, 
            new string[] { UDTType.FullTypeName });
        }
      }
    }

    /// <summary>
    /// Convenience overload that discards both status outputs.
    /// </summary>
    public override object GetCustomValue(OracleConnection conn)
    {
        OracleUdtStatus udtStatus;
        OracleUdtStatus[] elemStatusArray;
        return GetCustomValue(conn, out udtStatus, out elemStatusArray);
    }


    /// <summary>
    /// A null object is written as an empty JSON object, for example "name": {}, not as a JSON
    /// null.
    /// </summary>
    public override void WriteJsonNull(OracleConnection conn, Utf8JsonWriter writer, string name) 
    {  
      writer.WriteStartObject(name);
      writer.WriteEndObject();
    }

    public override void WriteJsonNull(OracleConnection conn, Utf8JsonWriter writer) 
    {
      writer.WriteStartObject();
      writer.WriteEndObject();
    }
    
    /// <summary>
    /// The object type writes the attributes between one start and end object pair.
    /// </summary>
    public override void WriteUDTJson(OracleConnection conn, Utf8JsonWriter writer) 
    {
      if (ProviderConfig.m_bTraceLevelPrivate)
      {
        Trace.Write(OracleTraceLevel.Private,
          OracleTraceTag.UDT | OracleTraceTag.ENTRY_DUMP,
          OracleTraceClassName.UDTPickleObjectInst, OracleTraceFuncName.GetUDTJsonString, 
          new string[] { m_udtType.FullTypeName });
      }

      try
      {
        writer.WriteStartObject();
        ((UDTObjectType)m_udtType).WriteJsonAttributes(conn, writer, this);
        writer.WriteEndObject();
      }
      finally
      {
        if (ProviderConfig.m_bTraceLevelPrivate)
        {
          Trace.Write(OracleTraceLevel.Private,
            OracleTraceTag.UDT | OracleTraceTag.ENTRY_DUMP,
            OracleTraceClassName.UDTPickleObjectInst, OracleTraceFuncName.GetUDTJsonString, 
            new string[] { m_udtType.FullTypeName });
        }
      }
    }

    #region private members

    /// <summary>
    /// Indexed by attribute position. It is null until supplied or populated, and single slots may
    /// stay null.
    /// </summary>
    private IUDTPickleInst[] m_attributes;
    #endregion private members
  }
}
