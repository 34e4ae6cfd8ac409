using System;

using OracleInternal.Common;


namespace OracleInternal.BulkCopy
{

    /// <summary>
    /// Constants for the direct-path stream format and for the batch sizes used by the bulk copy.
    /// </summary>
    internal class DirectPathDefine
    {
        const short KDRCSSHC = 250;
        const short KDRCSLNG = 254;
        const short KDRCSNUL = 255;
        internal const int KPCDP_STR_MAX_ROW_PIECE_SIZE = 0x10000;	/* for hash file - one chunk */
        internal const short KPCDP_STR_RHDR = 255;
        internal const byte KPCDP_STR_RHDR_OVERFLOW = 0x80;
        internal const byte KPCDP_STR_RHDR_ERROR = 0x40;
        internal const byte KPCDP_STR_RHDR_BYTE_CLEN = 0x20;
        internal const byte KPCDP_STR_RHDR_FRC = 0x20;
        internal const byte KPCDP_STR_RHDR_FAST = 0x10;
        internal const byte KPCDP_STR_RHDR_FIRST = 0x08;
        internal const byte KPCDP_STR_RHDR_LAST = 0x04;
        internal const byte KPCDP_STR_RHDR_PREV = 0x02;
        internal const byte KPCDP_STR_RHDR_NEXT = 0x01;
        internal const short KPCDP_STR_CCNT = 255;
        internal const short KPCDP_STR_CCNT_MAX = KPCDP_STR_CCNT;	/* max per rowpiece */
        internal const ushort KPCDP_STR_RLEN = 2;	/* row length */
        internal const ushort KPCDP_STR_CLEN = 2;	/* column length */
        internal const short KPCDP_STR_BYTE_CLEN = 255;	/* one byte column length */

        /* New for fast loader - if column length is greater then 65513 then a three byte representation */
        internal const short KPCDP_STR_THREE_BYTE_CLEN = 3;

        /// <summary>
        /// The reserved length values 65532 to 65535 sit above the largest real column length,
        /// 65520, so a length field can never be confused with a marker.
        /// </summary>
        internal const ushort KPCDP_STR_CLEN_NULL = 65535;	/* null column (clen) */
        internal const short KPCDP_STR_BYTE_CLEN_NULL = 255; 	/* null column (byte_clen) */
        internal const short KPCDP_STR_CLEN_FOLLOWS = 254;
        internal const ushort KPCDP_STR_CLEN_EMPTY = 65534;	/* empty column */
        internal const ushort KPCDP_STR_CLEN_ADT = 65533;	/* ADT clen marker */
        internal const ushort KPCDP_STR_CLEN_ALIGN = 65532;	/* align rowpiece */
        internal const int KPCDP_STR_CLEN_MAX = 65520;	/* max bytes per column */
        internal const short KPCDP_STR_BYTE_CLEN_MAX = 250;	/* max bytes per column */
        internal const ushort KPCDP_STR_SUBTYPE_INDEX_LEN = 2;
        internal const short KPCDP_STR_CLEN_SPECIAL = 251;	/* special field of marker embedded as clen*/
        internal const short KPCDP_STR_CLEN_SPECIAL_SIZE = 2; /* true size of embedded special clen field*/
        internal const short KPCDP_STR_CLEN_SPECIAL_LOB_MD = 0x01; /* number indicates LOB metadata field version given in  LOB metadata position*/
        internal const string KPCDP_STR_CLEN_SPECIAL_LOB_MD_VER = "11.02"; /* static lob metadata version */
        internal const int KPCDP_STR_ROW_MIN = 100;
        internal const int KPCDP_STR_COL_MIN = 24;
        /*-------------------------------------------------------------------------
                          CONSTANTS used in direct path load stream API
        -------------------------------------------------------------------------*/

        /* Return status codes */
        internal const int KPCDPLS_ROW_INCOMPLETE = 0x01;
        /// <summary>
        /// The return status codes are bit flags, so more than one can be set at the same time.
        /// </summary>
        internal const int KPCDPLS_ROW_PARTIAL = 0x02;
        internal const int KPCDPLS_STREAM_CONSUMED = 0x04;

        /*-------------------------------------------------------------------------
                          ODP.NET specific definitions
        -------------------------------------------------------------------------*/
        // Stream buffer size; it is only used to optimize network operation
        internal const int STREAM_BUFFER_SIZE = 131072;

        // Max batch size constant
        internal const int MAX_BATCHSIZE = 10000;

        /* Row Piece flag values */
        internal const byte FAST_HEADER_FLAGS = KPCDP_STR_RHDR_FRC | KPCDP_STR_RHDR_FAST | KPCDP_STR_RHDR_FIRST | KPCDP_STR_RHDR_LAST;

        /* Size of Row Piece Header */
        internal const int ROWPIECE_FAST_HEADER_SIZE = 4;
        /// <summary>
        /// The fast header is 4 bytes, so 65520 - 4 leaves 65516 for data. Taking away a further 3
        /// bytes for a three-byte length gives 65513 as the largest column value.
        /// </summary>
        internal const int ROWPIECE_SLOW_HEADER_SIZE = 2;

        /* Maximum Number of bytes indicating the length  */
        internal const Int16 MAXSIZE_OF_BYTELEN = 250;

        /* The maximum size of a Row Piece */
        internal const int ROWPIECE_MAX_SIZE = 65520;

        /* The Maximum Data in a RowPiece can 65520 - 4 = 65516 */
        internal const int ROWPIECE_MAX_FAST_DATA = 65516;

        /* The Maximum Data that can be written in 1 column is
            = 65520 - 4 - 3 = 65513 */
        internal const int ROWPIECE_MAX_DATA_LENGTH = 65513;
        /// <summary>
        /// Columns longer than 65513 bytes are written with a three-byte length.
        /// </summary>
        internal const int ROWPIECE_MAX_DATA_LENGTH_ENCODING = 3;


        /* This value is used when writing data in three bytes encoding in the Rowpiece */
        internal const int ROWPIECE_THREE_BYTE_ENCODING_LEN = 3;

        /* This value is the value for NULL indicator in the RowPiece */
        internal const int ROWPIECE_NULL_INDICATOR = 255;

        /* This value is the value for Empty indicator in the RowPiece */
        internal const int ROWPIECE_EMPTY_INDICATOR = 65534;

        /* Column Count is a Byte, so cannot have more than 255 columns in a Table */
        internal const Int16 ROWPIECE_MAX_COLUMN_COUNT = 255;

        // Internal batch size constant
        internal const int INTERNAL_BATCH_SIZE = 10000;
    }

}
