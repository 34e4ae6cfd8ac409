/*
 * Abstract base for UDT attribute types. Each subclass reports what kind of type it is, parses its
 * type info from a TDS reader, and converts between pickled image instances and custom .NET
 * values. The shared state is the type code passed to the constructor and a settable custom type
 * code. The non-virtual GetNullCustomValue and GetCustomValue overloads pass m_customTypeCode to
 * the abstract overloads, so a subclass sees whatever CustomTypeCode holds at call time.
 * IsNullValue gives subclasses one null test that checks an optional status array before the value
 * itself.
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
using OracleInternal.SecurityClasses;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;
using OracleInternal.UDT.Common;

namespace OracleInternal.UDT.Types
{
  internal abstract class UDTBasedType
  {
    protected UDTBasedType(UDTDbType typecode)
    {
      m_udtDbType = typecode;
    }

    // get the TTC XOPType
    internal UDTDbType UDTTypeCode
    {
      get 
      { return m_udtDbType; }
    }
    
    /// <summary>
    /// Virtual so a subclass can override it. The base getter and setter use m_customTypeCode
    /// directly, which the two forwarding overloads below read on every call.
    /// </summary>
    internal virtual CustomTypeCode CustomTypeCode
    {
      get { return m_customTypeCode; }
      set { m_customTypeCode = value; }
    }

    internal IUDTCustomInst CreateNullCustomInstance()
    {
      return null;
    }

    // get the custom value of the NULL UDT
    internal object GetNullCustomValue(OracleConnection conn)
    {
      // Uses m_customTypeCode as it is at call time; if it was never set, it holds the enum's
      // default value.
      return this.GetNullCustomValue(conn, m_customTypeCode);
    }

    // get UDT value from bytes
    internal object GetCustomValue(OracleConnection conn, IUDTPickleInst udtInst)
    {
      return this.GetCustomValue(conn, m_customTypeCode, udtInst);
    }

    // is an attribute value null
    internal bool IsNullValue(int attrIndex, object value, object udtStatusArray)
    {
      // A status array entry equal to OracleUdtStatus.Null counts as null even when the value
      // is present.
      if (udtStatusArray != null && udtStatusArray is OracleUdtStatus[])
      {
        // an OracleUdtStatus array
        OracleUdtStatus[] udtStatus = (OracleUdtStatus[])udtStatusArray;
        // The bounds check means a status array shorter than the attribute count falls through to
        // the value test instead of throwing. For example, attrIndex 3 with a 2-entry array checks
        // only the value.
        if (attrIndex < udtStatus.Length && udtStatus[attrIndex] == OracleUdtStatus.Null)
          return true;
      }
      // A CLR null and DBNull.Value both count as null; any other value is treated as present.
      if (value == null || value == DBNull.Value)
        return true;
      return false;
    }

    internal abstract bool IsUDTType { get; }
    
    internal abstract bool IsXmlType { get; }

    internal abstract bool IsSupportedAttributeType { get; }

    internal abstract bool MightHasResource { get; }

    internal abstract string FullTypeName { get; }

    internal abstract void ParseTypeInfo(OracleConnection conn, int index, UDTTDSReader tdsReader);
    
    // create new AttrInstance with the same index
    internal abstract IUDTPickleInst CreateAttrInstance(OracleConnection conn, IUDTPickleInst pickleInst,
                                                    UDTPickleContextReader udtImageReader);

    /// <summary>
    /// The lenFlags overload is for when the caller has already read the first length byte. The
    /// BLOB and CLOB instances pass that byte on to ReadDataValue and ReadRestOfLength.
    /// </summary>
    internal abstract IUDTPickleInst CreateAttrInstance(OracleConnection conn, IUDTPickleInst pickleInst,
                                                     UDTPickleContextReader udtImageReader, byte lenFlags);

    internal abstract IUDTCustomInst CreateAttrInstance(OracleConnection conn, int attrIndex,
                                                        object attrValue, object udtStatusArray);

    internal abstract IUDTPickleInst CreateNullPickleInstance(IUDTPickleInst pickleInst);
    
    internal abstract object GetNullCustomValue(OracleConnection conn, CustomTypeCode customTypeCode);

    internal abstract object GetCustomValue(OracleConnection conn, CustomTypeCode customTypeCode,
                                             IUDTPickleInst udtInst);
    internal abstract void WriteJson(OracleConnection conn, Utf8JsonWriter writer, 
                                     string name, IUDTPickleInst udtInst);
    internal abstract void WriteJson(OracleConnection conn, Utf8JsonWriter writer, IUDTPickleInst udtInst);

    internal abstract bool IsNullCustomValue(OracleConnection conn, int attrIndex,
                                              object value, object udtStatusArray);

    // pickle this NULL value into the image buffer
    internal abstract int PickleNull(UDTPickleContextWriter ctx);

    internal abstract int Pickle(OracleConnection conn, UDTPickleContextWriter pickleCtxWriter,
                                        IUDTCustomInst inst);

    /// <summary>
    /// Internal, so other classes can read it directly; UDTTypeCode returns the same value.
    /// </summary>
    internal UDTDbType m_udtDbType;
    protected Oracle.ManagedDataAccess.Client.CustomTypeCode m_customTypeCode;
  }
}
