/*
 * Public, COM-visible identifiers for PEM reader error messages; members take implicit values 0 to
 * 4 in declaration order, so reordering renumbers them.
 */
using System.Runtime.InteropServices;

namespace OracleInternal.OciServicesSdk
{
    [ComVisible(true)]
    public enum OracleOciSdkResourceStringIds
    {
        PemReaderDerAsnWrongItemsNo,
        PemReaderDerAsnUnexpectedTag,
        PemReaderDerAsnUnknownType,
        PemReaderCantReadSection,
        PemReaderUnknownFormat
    }
}
