/*
 * Decodes character column bytes into strings, character ranges or character counts. The national
 * charset converter is used when charSetForm is 2, and the database charset converter for any
 * other value. Bytes come either from segments stored per row or from scanning the unmarshaller's
 * current column into m_colDataSegments. Each scanning method clears that list and switches off
 * segment accumulation in a finally block, including on its early returns. Bind accessors skip
 * data storage setup, and a byte representation is not offered.
 */
using System;
using System.Collections.Generic;
using OracleInternal.Common;
using OracleInternal.ServiceObjects;

namespace OracleInternal.TTC.Accessors
{
    class TTCVarcharAccessor : Accessor
    {
        internal TTCVarcharAccessor(ColumnDescribeInfo colMetaData, MarshallingEngine marshallingEngine, bool bForBind) :
            base(colMetaData, marshallingEngine, bForBind)
        {
            // Bind accessors return before InitForDataAccess, so per-row storage is set up only
            // for fetched data.
            if (bForBind)
                return;

            InitForDataAccess(colMetaData.m_maxLength);
        }

        internal override byte[] GetByteRepresentation(int currentRow)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A zero or negative stored length, or a missing segment list, yields null, so a
        /// zero-length value comes back null rather than empty. The pooled char array is handed to
        /// the converter as its working buffer.
        /// </summary>
        internal override string GetString(int currentRow, byte charSetForm, char[] charArrayFromPooler)
        {
            string stringValue = null;

            int lengthOfData = m_totalLengthOfData[currentRow];

            if (lengthOfData <= 0)
                return null;

            List<ArraySegment<byte>> dataSegments = m_RowDataSegments[currentRow];
            if (dataSegments == null)
                return null;

            char[] charBuffer = charArrayFromPooler;
            if (charSetForm == 2)
                stringValue = m_marshallingEngine.m_nCharSetConv.ConvertBytesToString(dataSegments, 0, lengthOfData, charBuffer, true);
            else
                stringValue = m_marshallingEngine.m_dbCharSetConv.ConvertBytesToString(dataSegments, 0, lengthOfData, charBuffer, true);

            return stringValue;
        }

        
        /// <summary>
        /// Defaults charSetForm to 1, which selects the database charset converter.
        /// </summary>
        internal override string GetString(DataUnmarshaller dataUnmarshaller, int currentRow, int columnIndex)
        {
            return GetString(dataUnmarshaller, currentRow, columnIndex, (byte)1);
        }


        /// <summary>
        /// Int32.MaxValue lets the scan take the whole value without a length cap. The
        /// unmarshaller's own char array serves as the conversion buffer.
        /// </summary>
        internal override string GetString(DataUnmarshaller dataUnmarshaller, int currentRow, int columnIndex, byte charSetForm)
        {
            string stringValue = null;

            int lengthOfData = 0;
            try
            {
                dataUnmarshaller.StartAccumulatingColumnData(currentRow, columnIndex, m_colDataSegments);

                dataUnmarshaller.UnmarshalCLR_ScanOnly(Int32.MaxValue, ref lengthOfData);
                if (lengthOfData <= 0)
                    return null;

                char[] charBuffer = dataUnmarshaller.m_charArrayForConversion;
                if (charSetForm == 2)
                    stringValue = m_marshallingEngine.m_nCharSetConv.ConvertBytesToString(m_colDataSegments,
                                                             0, lengthOfData, charBuffer, true);
                else
                    stringValue = m_marshallingEngine.m_dbCharSetConv.ConvertBytesToString(m_colDataSegments, 
                                                                0, lengthOfData, charBuffer, true);
            }
            finally
            {
                m_colDataSegments.Clear();
                dataUnmarshaller.m_bAccumulateByteSegments = false;
                dataUnmarshaller.m_dataSegments = null;
            }

            return stringValue;
        }

        /// <summary>
        /// Returns 0 when the column has no data. Otherwise noOfCharsActual starts at the requested
        /// count and is updated by reference to what the converter delivered. fieldOffset is cast
        /// to int and counts characters.
        /// </summary>
        internal int GetCharsFromBuffer(DataUnmarshaller dataUnmarshaller, int currentRow, int columnIndex,
            long fieldOffset, char[] buffer, int bufferOffset, int noOfCharsReqd, byte charSetForm)
        {
            int noOfCharsActual = 0;
            int lengthOfData = 0;

            try
            {
                dataUnmarshaller.StartAccumulatingColumnData(currentRow, columnIndex, m_colDataSegments); 

                dataUnmarshaller.UnmarshalCLR_ScanOnly(Int32.MaxValue, ref lengthOfData);
                if (lengthOfData <= 0)
                    return noOfCharsActual;

                int tmpLengthOfData = lengthOfData;
                // With at most one byte per character, the character offset is already the byte
                // offset, for example fieldOffset 5 gives dataOffset 5. Only multi-byte converters
                // and offsets above zero need GetBytesOffset.
                int dataOffset = (int)fieldOffset;

                noOfCharsActual = noOfCharsReqd;

                if (charSetForm == 2)
                {
                    if (m_marshallingEngine.m_nCharSetConv.MaxBytesPerChar > 1 && fieldOffset > 0)
                    {
                        // the requested field offset is given in characters
                        // since we are multiple bytes per char it has to be converted to bytes 
                        dataOffset = m_marshallingEngine.m_nCharSetConv.GetBytesOffset(m_colDataSegments, (int)fieldOffset);
                    }

                    // The full data length is passed alongside the converted start offset.
                    m_marshallingEngine.m_nCharSetConv.ConvertBytesToChars(m_colDataSegments, dataOffset,
                                            tmpLengthOfData, buffer, bufferOffset, ref noOfCharsActual, true);
                }
                else
                {
                    if (m_marshallingEngine.m_dbCharSetConv.MaxBytesPerChar > 1 && fieldOffset > 0)
                    {
                        // the requested field offset is given in characters
                        // since we are multiple bytes per char it has to be converted to bytes 
                        dataOffset = m_marshallingEngine.m_dbCharSetConv.GetBytesOffset(m_colDataSegments, (int)fieldOffset);
                    }

                    m_marshallingEngine.m_dbCharSetConv.ConvertBytesToChars(m_colDataSegments, dataOffset,
                                                    tmpLengthOfData, buffer, bufferOffset, ref noOfCharsActual, true);
                }

            }
            finally
            {
                m_colDataSegments.Clear();
                dataUnmarshaller.m_bAccumulateByteSegments = false;
                dataUnmarshaller.m_dataSegments = null;
            }

            return noOfCharsActual;
        }

        /// <summary>
        /// Uses the same character-to-byte offset conversion as GetCharsFromBuffer, then counts
        /// characters from that byte offset. A column with no data gives 0.
        /// </summary>
        internal int GetCharLengthFromBuffer(DataUnmarshaller dataUnmarshaller, int currentRow, int columnIndex,
            long fieldOffset, byte charSetForm)
        {
            int noOfChars = 0;
            int lengthOfData = 0;

            try
            {
                dataUnmarshaller.StartAccumulatingColumnData(currentRow, columnIndex, m_colDataSegments);

                dataUnmarshaller.UnmarshalCLR_ScanOnly(Int32.MaxValue, ref lengthOfData);
                if (lengthOfData <= 0)
                    return noOfChars;

                int tmpLengthOfData = lengthOfData;
                int dataOffset = (int)fieldOffset;

                if (charSetForm == 2)
                {
                    if (m_marshallingEngine.m_nCharSetConv.MaxBytesPerChar > 1 && fieldOffset > 0)
                    {
                        // the requested field offset is given in characters
                        // since we are multiple bytes per char it has to be converted to bytes 
                        dataOffset = m_marshallingEngine.m_nCharSetConv.GetBytesOffset(m_colDataSegments, (int)fieldOffset);
                    }
                    // Counts characters starting at dataOffset, passing the full data length.
                    noOfChars = m_marshallingEngine.m_nCharSetConv.GetCharsLength(m_colDataSegments, dataOffset, tmpLengthOfData);
                }
                else
                {
                    if (m_marshallingEngine.m_dbCharSetConv.MaxBytesPerChar > 1 && fieldOffset > 0)
                    {
                        // the requested field offset is given in characters 
                        // since we are multiple bytes per char it has to be converted to bytes 
                        dataOffset = m_marshallingEngine.m_dbCharSetConv.GetBytesOffset(m_colDataSegments, (int)fieldOffset);
                    }
                    // Same count for the database charset, chosen for any charSetForm other than
                    // 2.
                    noOfChars = m_marshallingEngine.m_dbCharSetConv.GetCharsLength(m_colDataSegments, dataOffset, tmpLengthOfData);
                }

            }
            finally
            {
                m_colDataSegments.Clear();
                dataUnmarshaller.m_bAccumulateByteSegments = false;
                dataUnmarshaller.m_dataSegments = null;
            }

            return noOfChars;
        }
    }

}
