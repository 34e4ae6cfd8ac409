using System;

namespace OracleInternal.ServiceObjects
{
    // Represents the different types of sources from which XmlStream can be created
    internal enum TypeOfXmlType : uint
    {
        Null                    = 0x00000000,
        String                  = 0x00000004,
        /// <summary>
        /// Clob, BlobCSX and BlobWithText all have bit 0 set, so only whole-value comparison tells
        /// them apart.
        /// </summary>
        Clob                    = 0x00000001,
        BlobCSX                 = 0x01000001,
        BlobWithText            = 0x80000001,
        Object                  = 0x00000002,
        XQ_SEQ_DMFM             = 0x00080000
    }
}
