/*
 * A DER OCTET STRING; its raw bytes are exposed through Value.
 */
namespace OracleInternal.DerAsn1Types
{
  internal class OracleDerAsn1OctetString : OracleDerAsn1PrimitiveType
  {
    public OracleDerAsn1OctetString()
      : base(OracleDerAsn1TypeTag.OctetString)
    { }
  }
}
