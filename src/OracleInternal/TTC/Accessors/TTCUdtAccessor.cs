/*
 * Decodes one user-defined object type column value from received row data into either a custom
 * .NET object or a JSON string. The bytes come either from the unmarshaller scanning the current
 * row and column into m_colDataSegments, or from segment lists already stored per row. Both
 * sources feed a reused pickle reader, and the UDT type turns that reader into a named instance
 * that renders the value. The reader, the instance, and the JSON writer with its stream are cached
 * in fields and reused across calls. The row-only overloads pass true as bFromBind, which releases
 * the instance and disposes the writer after each value.
 */
using OracleInternal.Common;
using OracleInternal.ServiceObjects;
using OracleInternal.UDT.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Text;
using Oracle.ManagedDataAccess.Client;
using System.Text.Json;

namespace OracleInternal.TTC.Accessors
{
    class TTCUdtAccessor : TTCNamedTypeAccessor
    {
        /// <summary>
        /// Created on the first call, then re-initialised in place through a cast to
        /// UDTPickleSegmentsReader, so later calls rely on the first reader being that type.
        /// </summary>
        private UDTPickleContextReader m_imageReader;
        /// <summary>
        /// Passed back into CreateUDTInstance as the previous instance on every call, and released
        /// by ReleaseUDT without being cleared.
        /// </summary>
        private IUDTPickleNamedInst m_cacheUdtInst;
        /// <summary>
        /// Created together with m_jsonStream and disposed together with it, so both are either
        /// null or live.
        /// </summary>
        private Utf8JsonWriter m_jsonWriter;
        private MemoryStream m_jsonStream;

        internal TTCUdtAccessor(ColumnDescribeInfo colMetaData, 
                                                      MarshallingEngine marshallingEngine, bool bForBind) 
            : base(colMetaData, marshallingEngine, bForBind)
        {
        }

        /// <summary>
        /// Hands the previously cached instance to the type and caches whatever instance comes
        /// back.
        /// </summary>
        private IUDTPickleNamedInst GetUDTInst(OracleConnection conn, UDTNamedType udtType, 
          UDTPickleContextReader imageReader, bool bForBind = false)
        {
            m_cacheUdtInst = udtType.CreateUDTInstance(conn, m_cacheUdtInst, imageReader);
            return m_cacheUdtInst;
        }

        private UDTPickleContextReader GetUDTReader(List<ArraySegment<byte>> dataSegments, int length)
        {
            if (m_imageReader == null)
                m_imageReader = UDTPickleContextReader.CreateUDTPickleReader(dataSegments, length);
            else
                ((UDTPickleSegmentsReader)m_imageReader).Initialize(dataSegments, length);

            return m_imageReader;
        }

        /// <summary>
        /// SkipValidation stops the writer from checking the structure of what WriteUDTJson emits.
        /// On reuse, SetLength(0) drops the previous output and Reset clears the writer state, so
        /// the stream holds only the next value.
        /// </summary>
        private Utf8JsonWriter GetJsonWriter()
        {
            if (m_jsonWriter == null)
            {
                var options = new JsonWriterOptions
                {
                    SkipValidation = true
                };
                m_jsonStream = new MemoryStream();
                m_jsonWriter = new Utf8JsonWriter(m_jsonStream, options);
            }
            else
            {
                m_jsonStream.SetLength(0);
                m_jsonWriter.Reset(m_jsonStream);
            }
            return m_jsonWriter;
        }

        /// <summary>
        /// With bFromBind the instance is released as soon as its value has been taken, because
        /// row-only callers keep nothing for a later call.
        /// </summary>
        private Object GetCustomObject(OracleConnection conn, UDTNamedType udtType, UDTPickleContextReader imageReader,
                 bool bFromBind = false)
        {
            IUDTPickleNamedInst typeImage = null;
            typeImage = GetUDTInst(conn, udtType, imageReader, bFromBind);
            Object userObject = typeImage.GetCustomValue(conn);

            if (bFromBind)
                typeImage.ReleaseResource();

            return userObject;
        }

        private string GetUDTJsonString(OracleConnection conn, UDTNamedType udtType, UDTPickleContextReader imageReader,
          bool bFromBind = false)
        {
            IUDTPickleNamedInst typeImage = null;
            typeImage = GetUDTInst(conn, udtType, imageReader, bFromBind);

            Utf8JsonWriter jsonWriter = GetJsonWriter();
            typeImage.WriteUDTJson(conn, jsonWriter);
            // The writer buffers output, so without Flush the stream could miss the tail of the
            // JSON.
            jsonWriter.Flush();
            string jsonString = Encoding.UTF8.GetString(m_jsonStream.ToArray());

            // Disposing and nulling the writer and stream makes the next GetJsonWriter call build
            // fresh ones.
            if (bFromBind)
            {
                typeImage.ReleaseResource();

                if (m_jsonWriter != null)
                {
                    m_jsonWriter.Dispose();
                    m_jsonWriter = null;
                }
                if (m_jsonStream != null)
                {
                    m_jsonStream.Dispose();
                    m_jsonStream = null;
                }
            }

            return jsonString;
        }

        /// <summary>
        /// StartAccumulatingColumnData collects the column's byte segments into m_colDataSegments,
        /// and the scan reports their total length, capped at MaxLength. The inner finally releases
        /// the reader even if decoding throws. The outer finally empties the list and detaches the
        /// unmarshaller, so later reads do not append to it.
        /// </summary>
        internal Object GetCustomObject(OracleConnection conn, UDTNamedType udtType, DataUnmarshaller dataUnmarshaller,
            int currentRow, int columnIndex)
        {
            try
            {
                int lengthOfData = 0;
                dataUnmarshaller.StartAccumulatingColumnData(currentRow, columnIndex, m_colDataSegments);
                dataUnmarshaller.UnmarshalCLR_ScanOnly(MaxLength, ref lengthOfData);

                UDTPickleContextReader reader = null;
                try
                {
                    reader = GetUDTReader(m_colDataSegments, lengthOfData);
                    return GetCustomObject(conn, udtType, reader);
                }
                finally
                {
                    if (reader != null)
                        reader.ReleaseResource();
                }
            }
            finally
            {
                m_colDataSegments.Clear();
                dataUnmarshaller.m_bAccumulateByteSegments = false;
                dataUnmarshaller.m_dataSegments = null;
            }
        }

        /// <summary>
        /// Same scan-and-cleanup sequence as the custom object overload, rendering JSON instead.
        /// </summary>
        internal string GetUDTJsonString(OracleConnection conn, UDTNamedType udtType, DataUnmarshaller dataUnmarshaller,
            int currentRow, int columnIndex)
        {
            try
            {
                int lengthOfData = 0;
                dataUnmarshaller.StartAccumulatingColumnData(currentRow, columnIndex, m_colDataSegments);
                dataUnmarshaller.UnmarshalCLR_ScanOnly(MaxLength, ref lengthOfData);

                UDTPickleContextReader reader = null;
                try
                {
                    reader = GetUDTReader(m_colDataSegments, lengthOfData);
                    return GetUDTJsonString(conn, udtType, reader);
                }
                finally
                {
                    if (reader != null)
                        reader.ReleaseResource();
                }
            }
            finally
            {
                m_colDataSegments.Clear();
                dataUnmarshaller.m_bAccumulateByteSegments = false;
                dataUnmarshaller.m_dataSegments = null;
            }
        }

        /// <summary>
        /// Reads the segments and length stored for this row. Passing m_imageReader is the same
        /// object GetUDTReader just returned.
        /// </summary>
        internal Object GetCustomObject(OracleConnection conn, UDTNamedType udtType, int currentRow)
        {
            int lengthOfData = m_totalLengthOfData[currentRow];
            List<ArraySegment<byte>> dataSegments = m_RowDataSegments[currentRow];

            UDTPickleContextReader reader = null;
            try
            {
                reader = GetUDTReader(dataSegments, lengthOfData);
                return GetCustomObject(conn, udtType, m_imageReader, true);
            }
            finally
            {
                if (reader != null)
                    reader.ReleaseResource();
            }
        }

        /// <summary>
        /// Returns the JSON string typed as Object. The instance and writer are released inside the
        /// call because bFromBind is true.
        /// </summary>
        internal Object GetUDTJsonString(OracleConnection conn, UDTNamedType udtType, int currentRow)
        {
            int lengthOfData = m_totalLengthOfData[currentRow];
            List<ArraySegment<byte>> dataSegments = m_RowDataSegments[currentRow];

            UDTPickleContextReader reader = null;
            try
            {
                reader = GetUDTReader(dataSegments, lengthOfData);
                return GetUDTJsonString(conn, udtType, m_imageReader, true);
            }
            finally
            {
                if (reader != null)
                    reader.ReleaseResource();
            }
        }

        /// <summary>
        /// The writer Reset keeps its current stream for reuse. Only bClose disposes the writer and
        /// stream.
        /// </summary>
        internal void ReleaseUDT(bool bClose)
        {
            if (m_cacheUdtInst != null)
                m_cacheUdtInst.ReleaseResource();

            if (m_jsonWriter != null)
                m_jsonWriter.Reset();

            if (bClose)
            {
                if (m_jsonWriter != null)
                {
                    m_jsonWriter.Dispose();
                    m_jsonWriter = null;
                }
                if (m_jsonStream != null)
                {
                    m_jsonStream.Dispose();
                    m_jsonStream = null;
                }
            }
        }
    }
}
