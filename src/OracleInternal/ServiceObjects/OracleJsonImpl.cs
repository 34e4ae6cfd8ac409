/*
 * Converts JSON between text and Oracle's binary OSON form. To read a column, the whole LOB is
 * fetched first, then Decode builds the root value from the header's tree segment offset and
 * serializes it to text. Encode parses UTF-8 text and passes the parser to a binary generator that
 * writes into memory.
 */
using System.IO;
using System.Text;
using System.Text.Json;
using Oracle.ManagedDataAccess.Client;
using OracleInternal.Json.Binary;
using OracleInternal.Json.Sql;
using OracleInternal.TTC.Accessors;
using static OracleInternal.TTC.Accessors.TTCJsonAccessor;

namespace OracleInternal.ServiceObjects
{
    internal class OracleJsonImpl
    {
        internal const int JSON_MAX_SIZE = 33554432;
        internal const int JSON_DEFAULT_PREFETCH_SIZE = 33554432;
        internal const int JSON_AVG_Size = 0;

        internal static string GetJsonString(int currentRow, int columnIndex, OracleConnectionImpl connImpl, byte[] lobLocator, DataUnmarshaller dataUnmarshaller, TTCJsonAccessor jsonAccessor, ref OracleBlobImpl oraBlobImpl)
        {
            // The complete OSON image is needed because decoding finds the tree by an offset from
            // its header; oraBlobImpl is passed by ref, so the call may replace it.
            byte[] osonBytes = OracleBlobImpl.GetCompleteBlobData(currentRow, columnIndex, connImpl, lobLocator, dataUnmarshaller, jsonAccessor, ref oraBlobImpl);
            return Decode(osonBytes);
        }

        internal static string Decode(byte[] oson)
        {
            OsonContext context = new OsonContext(new OsonBuffer(new MemoryStream(oson)));
            // The cast assumes the root node is an OracleJsonValue.
            OracleJsonValue result = (OracleJsonValue)OsonStructure.GetValueInternal(context.GetHeader().GetTreeSegmentOffset(), context.GetFactory(), context);
            StringWriter valWriter = new StringWriter();
            OracleJsonSerializer serializer = new OracleJsonSerializer(valWriter);
            serializer.Write(result);
            serializer.Close();
            valWriter.Close();
            return valWriter.ToString();
        }

        internal static byte[] Encode(string jsonStr)
        {
            byte[] utfEncodedBytes = Encoding.UTF8.GetBytes(jsonStr);
            Utf8JsonReader reader = new Utf8JsonReader(utfEncodedBytes);
            OracleJsonFactory factory = new OracleJsonFactory();
            MemoryStream memoryStream = new MemoryStream();
            OracleJsonGenerator generator = factory.createJsonBinaryGenerator(memoryStream);
            generator.WriteParser(reader);
            // The generator is closed before ToArray, so the bytes are read only after writing
            // ends.
            generator.Close();

            return memoryStream.ToArray();
        }
    }
}
