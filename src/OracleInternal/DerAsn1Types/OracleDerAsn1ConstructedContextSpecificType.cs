/*
 * A constructed context-specific element. Its own tag number is kept in TagValue, because the
 * shared Tag only says ContextSpecific.
 */
namespace OracleInternal.DerAsn1Types
{
  internal class OracleDerAsn1ConstructedContextSpecificType : OracleDerAsn1ConstructedType, IOracleDerAsn1TaggedType
  {
    public int TagValue
    {
      get { return m_vTagValue; }
      set { m_vTagValue = value; }
    }
    protected int m_vTagValue = -1;

    internal OracleDerAsn1ConstructedContextSpecificType()
      : base(OracleDerAsn1TypeTag.ContextSpecific) { }
  }
}
