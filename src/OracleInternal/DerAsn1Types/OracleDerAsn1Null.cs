/*
 * The DER NULL element; it inherits all of its reading and writing.
 */
namespace OracleInternal.DerAsn1Types
{
  internal class OracleDerAsn1Null : OracleDerAsn1PrimitiveType
  {
    internal OracleDerAsn1Null()
      : base(OracleDerAsn1TypeTag.Null)
    {
    }
  }
}
