/*
 * Wraps an OracleXmlTypeImpl that was built elsewhere for an XMLType value and marks the instance
 * with the Xml state. ReleaseResource disposes the wrapped implementation, after which XmlValue
 * returns null.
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
using OracleInternal.SecurityClasses;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;
using OracleInternal.UDT.Common;

namespace OracleInternal.UDT.Types
{
  internal class UDTXmlTypeInst : UDTNamedInst, IUDTCustomNamedInst
  {
    /// <summary>
    /// Owned by this instance once passed to the constructor, which does not check it for null.
    /// </summary>
    internal OracleXmlTypeImpl m_xmlTypeImpl;

    internal UDTXmlTypeInst(UDTXmlType xmlType, OracleXmlTypeImpl xmlTypeImpl)
      : base(xmlType)
    {
      this.m_xmlTypeImpl = xmlTypeImpl;
      SetState(UDTState.Xml);
    }

    internal OracleXmlTypeImpl XmlValue
    {
      get { return m_xmlTypeImpl; }
    }

    public override void ReleaseResource()
    {
      if (m_xmlTypeImpl != null)
      {
        m_xmlTypeImpl.Dispose();
        m_xmlTypeImpl = null;
      }
    }
  }
}
