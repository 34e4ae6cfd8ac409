/*
 * Holds localized message formats for DER and PEM parsing errors, loaded from the resource manager
 * by resource identifier.
 */
using Oracle.ManagedDataAccess.Client;
using System;
using System.Threading;

namespace OracleInternal.OciServicesSdk
{
  internal static class OracleOciServicesSdkErrorStrings
  {
    internal static string s_vPemReaderDerAsnWrongItemsNo;
    /// <summary>
    /// Used with String.Format; the expected tag is passed first and the found tag second.
    /// </summary>
    internal static string s_vPemReaderDerAsnUnexpectedTag;
    internal static string s_vPemReaderDerAsnUnknownType;
    internal static string s_vPemReaderCantReadSection;
    internal static string s_vPemReaderUnknownFormat;

    /// <summary>
    /// This runs once, on first use of the class. The messages therefore take the culture of
    /// whichever thread touches the class first and keep it for the life of the process. Later
    /// culture changes are not picked up.
    /// </summary>
    static OracleOciServicesSdkErrorStrings()
    {
      s_vPemReaderDerAsnWrongItemsNo = OracleStringResourceManager.GetString(Convert.ToString(OracleOciSdkResourceStringIds.PemReaderDerAsnWrongItemsNo), Thread.CurrentThread.CurrentCulture);
      s_vPemReaderDerAsnUnexpectedTag = OracleStringResourceManager.GetString(Convert.ToString(OracleOciSdkResourceStringIds.PemReaderDerAsnUnexpectedTag), Thread.CurrentThread.CurrentCulture);
      s_vPemReaderDerAsnUnknownType = OracleStringResourceManager.GetString(Convert.ToString(OracleOciSdkResourceStringIds.PemReaderDerAsnUnknownType), Thread.CurrentThread.CurrentCulture);
      s_vPemReaderCantReadSection = OracleStringResourceManager.GetString(Convert.ToString(OracleOciSdkResourceStringIds.PemReaderCantReadSection), Thread.CurrentThread.CurrentCulture);
      s_vPemReaderUnknownFormat = OracleStringResourceManager.GetString(Convert.ToString(OracleOciSdkResourceStringIds.PemReaderUnknownFormat), Thread.CurrentThread.CurrentCulture);
    }
  }
}
