/*
 * Exception raised when DER data lacks the expected structure, such as a missing child or an
 * unexpected tag. The protected constructor supports legacy serialization.
 */
using System;
using System.Runtime.Serialization;
using System.Security;

namespace OracleInternal.DerAsn1Types
{
  internal class OracleDerAsn1Exception : Exception
  {
    internal OracleDerAsn1Exception()
    {
    }
    internal OracleDerAsn1Exception(string message) : base(message)
    {
    }
    internal OracleDerAsn1Exception(string message, Exception innerException) : base(message, innerException)
    {
    }
    [SecuritySafeCritical]
    #pragma warning disable SYSLIB0051
    protected OracleDerAsn1Exception(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
    #pragma warning restore SYSLIB0051
  }
}
