/*
 * Exception raised when PEM text cannot be turned into a key, for example when a section label is
 * not handled or no usable section is found. The protected constructor supports legacy
 * serialization.
 */
using System;
using System.Runtime.Serialization;
using System.Security;

namespace OracleInternal.PemUtilities
{
  internal class OraclePemDecodingException : Exception
  {
    internal OraclePemDecodingException()
    {
    }
    internal OraclePemDecodingException(string message) : base(message)
    {
    }
    internal OraclePemDecodingException(string message, Exception innerException) : base(message, innerException)
    {
    }
    [SecuritySafeCritical]
    #pragma warning disable SYSLIB0051
    protected OraclePemDecodingException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
    #pragma warning restore SYSLIB0051
  }
}
