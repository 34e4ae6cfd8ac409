/*
 * The DER SEQUENCE, an ordered list of child elements.
 */
namespace OracleInternal.DerAsn1Types
{
  internal class OracleDerAsn1Sequence : OracleDerAsn1ConstructedType
  {
    public OracleDerAsn1Sequence()
      : base(OracleDerAsn1TypeTag.Sequence)
    { }
  }
}
