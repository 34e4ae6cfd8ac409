/*
 * A primitive context-specific element. The tag number is kept in TagValue, which holds -1 until
 * it is set, because Tag only says ContextSpecific.
 */
namespace OracleInternal.DerAsn1Types
{
  internal class OracleDerAsn1PrimitiveContextSpecificType : OracleDerAsn1PrimitiveType, IOracleDerAsn1TaggedType
  {
    public int TagValue
    {
      get { return m_vTagValue; }
      set { m_vTagValue = value; }
    }
    protected int m_vTagValue = -1;

    internal OracleDerAsn1PrimitiveContextSpecificType()
      : base(OracleDerAsn1TypeTag.ContextSpecific) { }
  }
}
