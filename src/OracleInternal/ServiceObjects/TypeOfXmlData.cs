using System;

namespace OracleInternal.ServiceObjects
{
    // Used to indicate what data types can be streamed directly from XMLStream
    internal enum TypeOfXmlData
    {
        /// <summary>
        /// Single kinds are separate bits, and each combined member is their OR; for example
        /// StringAndXmlDoc 34 = 2 | 32 and ClobAndString 6 = 2 | 4.
        /// </summary>
        NoData                  = 0,
        String                  = 2,
        Clob                    = 4,
        Chars                   = 16,
        XmlDoc                  = 32,
        StringAndXmlDoc         = 34,
        ClobAndString           = 6,
        BlobWithText            = 64,
        BlobWithTextAndString   = 66,
        BlobCSX                 = 128,
        BlobCSXAndString        = 130
    }
}
