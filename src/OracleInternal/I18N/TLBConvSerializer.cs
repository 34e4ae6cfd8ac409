/*
 * Converts character-set conversion tables and the boot charset catalog to and from a compact
 * binary stream, using BinaryWriter and BinaryReader with UTF-8 text encoding. Serialize picks a
 * per-type writer from the object's runtime type. Each writer emits fields in a fixed order
 * through a set of primitive and array helpers, and the matching Deserialize method must read the
 * same fields in the same order with the same kind of helper. For table objects the first value
 * written is the group id, which Deserialize reads back as a type tag to choose the concrete
 * class. The boot catalog carries no tag and is recognized from the file name instead. Writers and
 * readers are never disposed, so the caller's stream stays open, and each helper flushes after
 * writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;


namespace OracleInternal.I18N
{
    internal class TLBConvSerializer
    {
        /// <summary>
        /// Substring matched against the file name passed to Deserialize; any name containing it is
        /// read as the boot catalog instead of as a tagged table.
        /// </summary>
        private const string BOOT_FILE_NAME = "lx0boot.glb";

        /// <summary>
        /// Checks run from most specific to fallback: TLBConv1Byte first, then TLBConv12Byte (which
        /// also catches its subclasses such as TLBConvGBK), and any other TLBConv is cast to
        /// TLBConvLC. Anything that is not a TLBConv is cast to TLBConvBoot, so an unrelated type
        /// throws InvalidCastException at that cast instead of writing anything.
        /// </summary>
        internal static void Serialize(object obj, Stream stream)
        {
            if (obj is TLBConv)
            {
                if (obj is TLBConv1Byte)
                {
                    Serialize((TLBConv1Byte)obj, stream);
                }
                else if (obj is TLBConv12Byte)
                {
                    Serialize((TLBConv12Byte)obj, stream);
                }
                else
                {
                    Serialize((TLBConvLC)obj, stream);
                }
            }
            else
            {
                Serialize((TLBConvBoot)obj, stream);
            }
        }

        /// <summary>
        /// Returns a TLBConv subclass or a TLBConvBoot as object. It returns null when the leading
        /// group id matches none of the listed groups, and by then four bytes have already been
        /// consumed from the stream.
        /// </summary>
        internal static object Deserialize(Stream stream, string fileName)
        {
            if (fileName.Contains(BOOT_FILE_NAME))
            {
                return DeserializeTLBConvBoot(stream);
            }
            else
            {
                // This reader is not disposed because disposing a BinaryReader closes the caller's
                // stream, which the type-specific deserializer reads next, starting just after the
                // four-byte tag.
                BinaryReader reader = new BinaryReader(stream);
                // The tag is the m_groupId value that each table writer emits first, so the format
                // has no separate type marker.
                int typeID = reader.ReadInt32();

                // Several groups share one on-disk layout. The group id picks the layout here and
                // the concrete class inside the chosen deserializer.
                switch (typeID)
                {
                    case (int)EntityGroupId.USASCII7_GROUP:
                        return DeserializeTLBConv1Byte(stream, typeID);
                    case (int)EntityGroupId.UTF8_GROUP:
                    case (int)EntityGroupId.SJIS_GROUP:
                    case (int)EntityGroupId.S7TILDE_GROUP:
                    case (int)EntityGroupId.ZHS16GBK_GROUP:
                    case (int)EntityGroupId.GB18030_GROUP:
                        return DeserializeTLBConv12Byte(stream, typeID);
                    case (int)EntityGroupId.JAEUC_GROUP:
                    case (int)EntityGroupId.ZHTEUC_GROUP:
                        return DeserializeTLBConvLC(stream, typeID);
                    default:
                        return null;
                }


            }

        }

        #region TLBConvLC
        /// <summary>
        /// Field order here defines the layout for JAEUC and ZHTEUC tables and must stay identical
        /// to DeserializeTLBConvLC; reordering or adding a field on one side only shifts every
        /// later read.
        /// </summary>
        private static void Serialize(TLBConvLC obj, Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);

            // Written first so Deserialize can read it back as the type tag before dispatching.
            Serialize(obj.m_groupId, writer);
            Serialize(obj.extraUnicodeToOracleMapping, writer);
            Serialize(obj.m_1ByteOraCharReplacement, writer);
            Serialize(obj.m_2ByteOraCharReplacement, writer);
            Serialize(obj.m_ucsCharLeadingCode, writer);
            Serialize(obj.m_ucsCharLevel1, writer);
            Serialize(obj.m_ucsCharLevel2, writer);
            Serialize(obj.m_ucsCharReplacement, writer);
            Serialize(obj.OracleId, writer);

            Serialize(obj.m_oraCharLevel1, writer);
            Serialize(obj.m_oraCharLevel2, writer);
            Serialize(obj.m_oraCharSurrogateLevel, writer);
        }

        /// <summary>
        /// Called only after the group id has been consumed, so it starts reading at the 2D
        /// mapping. Any id other than JAEUC_GROUP produces a TLBConvZHTEUC.
        /// </summary>
        private static TLBConvLC DeserializeTLBConvLC(Stream stream, int typeID)
        {
            TLBConvLC obj;
            if (typeID == (int)EntityGroupId.JAEUC_GROUP)
            {
                obj = new TLBConvJAEUC();
            }
            else
            {
                obj = new TLBConvZHTEUC();
            }

            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);

            // Restored from the tag instead of being read again, because the tag bytes are the
            // serialized m_groupId.
            obj.m_groupId = typeID;
            obj.extraUnicodeToOracleMapping = DeserializeInt2DArray(reader);
            // Each char goes through the UTF-8 encoder, so it takes one to three bytes instead of
            // a fixed two, and the reader must use the same encoding to decode it.
            obj.m_1ByteOraCharReplacement = DeserializeChar(reader);
            obj.m_2ByteOraCharReplacement = DeserializeChar(reader);
            // Read as a jagged array whose rows all share the single length stored after the row
            // count.
            obj.m_ucsCharLeadingCode = DeserializeChar2DArray(reader);
            obj.m_ucsCharLevel1 = DeserializeCharArray(reader);
            obj.m_ucsCharLevel2 = DeserializeIntArray(reader);
            obj.m_ucsCharReplacement = DeserializeInt(reader);
            obj.OracleId = DeserializeInt(reader);

            obj.m_oraCharLevel1 = DeserializeCharArray(reader);
            obj.m_oraCharLevel2 = DeserializeIntArray(reader);
            obj.m_oraCharSurrogateLevel = DeserializeCharArray(reader);

            return obj;
        }
        #endregion

        #region TLBConv1byte
        /// <summary>
        /// Layout for single-byte tables; it must match DeserializeTLBConv1Byte field for field.
        /// </summary>
        private static void Serialize(TLBConv1Byte obj, Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);

            Serialize(obj.m_groupId, writer);
            Serialize(obj.extraUnicodeToOracleMapping, writer);
            Serialize(obj.m_oraCharLevel2Size, writer);
            Serialize(obj.m_oraCharReplacement, writer);
            Serialize(obj.m_ucsChar, writer);
            Serialize(obj.m_ucsReplacement, writer);
            Serialize(obj.noSurrogate, writer);
            Serialize(obj.OracleId, writer);
            Serialize(obj.strictASCII, writer);

            Serialize(obj.m_oraCharLevel1, writer);
            Serialize(obj.m_oraCharLevel2, writer);
            Serialize(obj.m_oraCharSurrogateLevel, writer);
        }

        private static TLBConv1Byte DeserializeTLBConv1Byte(Stream stream, int typeID)
        {
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
            TLBConv1Byte obj = new TLBConv1Byte();

            obj.m_groupId = typeID;
            obj.extraUnicodeToOracleMapping = DeserializeInt2DArray(reader);
            obj.m_oraCharLevel2Size = DeserializeInt(reader);
            // One raw byte, unlike the char replacement fields of the other layouts.
            obj.m_oraCharReplacement = DeserializeByte(reader);
            obj.m_ucsChar = DeserializeIntArray(reader);
            obj.m_ucsReplacement = DeserializeInt(reader);
            // Booleans take one byte each.
            obj.noSurrogate = DeserializeBool(reader);
            obj.OracleId = DeserializeInt(reader);
            obj.strictASCII = DeserializeBool(reader);

            obj.m_oraCharLevel1 = DeserializeCharArray(reader);
            obj.m_oraCharLevel2 = DeserializeCharArray(reader);
            obj.m_oraCharSurrogateLevel = DeserializeCharArray(reader);

            return obj;
        }
        #endregion

        #region TLBConv12Byte
        /// <summary>
        /// Layout shared by the UTF8, SJIS, S7TILDE, ZHS16GBK and GB18030 groups; it must match
        /// DeserializeTLBConv12Byte.
        /// </summary>
        private static void Serialize(TLBConv12Byte obj, Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);

            Serialize(obj.m_groupId, writer);
            Serialize(obj.extraUnicodeToOracleMapping, writer);
            Serialize(obj.m_1ByteOraCharReplacement, writer);
            Serialize(obj.m_2ByteOraCharReplacement, writer);

            Serialize(obj.m_ucsCharLevel1, writer);
            Serialize(obj.m_ucsCharLevel2, writer);
            Serialize(obj.m_ucsCharReplacement, writer);
            Serialize(obj.OracleId, writer);

            Serialize(obj.m_oraCharLevel1, writer);
            Serialize(obj.m_oraCharLevel2, writer);
            Serialize(obj.m_oraCharSurrogateLevel, writer);
        }

        /// <summary>
        /// Chooses the concrete class from the group id. UTF8_GROUP gets the base class, and
        /// SJIS_GROUP, like any id not matched above, falls through to TLBConvSJIS.
        /// </summary>
        private static TLBConv12Byte DeserializeTLBConv12Byte(Stream stream, int typeID)
        {
            TLBConv12Byte obj;

            if (typeID == (int)EntityGroupId.UTF8_GROUP)
            {
                obj = new TLBConv12Byte();
            }
            else if (typeID == (int)EntityGroupId.GB18030_GROUP)
            {
                obj = new TLBConvGB18030();
            }
            else if (typeID == (int)EntityGroupId.ZHS16GBK_GROUP)
            {
                obj = new TLBConvGBK();
            }
            else if (typeID == (int)EntityGroupId.S7TILDE_GROUP)
            {
                obj = new TLBConvShift();
            }
            else
            {
                obj = new TLBConvSJIS();
            }

            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);

            obj.m_groupId = typeID;
            obj.extraUnicodeToOracleMapping = DeserializeInt2DArray(reader);
            obj.m_1ByteOraCharReplacement = DeserializeChar(reader);
            // Unlike the LC layout, this replacement is a length-prefixed char array, not a single
            // char.
            obj.m_2ByteOraCharReplacement = DeserializeCharArray(reader);
            obj.m_ucsCharLevel1 = DeserializeCharArray(reader);
            obj.m_ucsCharLevel2 = DeserializeIntArray(reader);
            obj.m_ucsCharReplacement = DeserializeInt(reader);
            obj.OracleId = DeserializeInt(reader);

            // The level 1 and surrogate tables are int arrays in this layout, whereas the LC and
            // single-byte layouts store them as char arrays.
            obj.m_oraCharLevel1 = DeserializeIntArray(reader);
            obj.m_oraCharLevel2 = DeserializeCharArray(reader);
            obj.m_oraCharSurrogateLevel = DeserializeIntArray(reader);

            return obj;
        }
        #endregion

        #region TLBConvBoot

        /// <summary>
        /// The boot catalog is eight length-prefixed string collections written in a fixed order
        /// with no type tag, and DeserializeTLBConvBoot reads them back in the same order.
        /// </summary>
        private static void Serialize(TLBConvBoot obj, Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);

            // serialize string[] availableCharSet
            Serialize(obj.availableCharSet.ToList<string>(), writer);

            // serialize Dictionary<string, string> charSetIdMap
            Serialize(obj.charSetIdMap, writer);

            // serialize Dictionary<string, string> idtoCharSetMap
            Serialize(obj.idtoCharSetMap, writer);

            // serialize Dictionary<string, string> idtoCharSetMaxLen
            Serialize(obj.idtoCharSetMaxLen, writer);

            // serialize List<string> lstCharSetIsAscii
            Serialize(obj.lstCharSetIsAscii, writer);

            // serialize List<string> lstCharSetIsEbcdic
            Serialize(obj.lstCharSetIsEbcdic, writer);

            // serialize List<string> lstCharSetIsFixed
            Serialize(obj.lstCharSetIsFixed, writer);

            // serialize List<string> lstCharSetIsStorage
            Serialize(obj.lstCharSetIsStorage, writer);
        }

        private static TLBConvBoot DeserializeTLBConvBoot(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
            TLBConvBoot obj = new TLBConvBoot();

            // The string array is stored as a list, so it is rebuilt with ToArray.
            obj.availableCharSet = DeserializeList(reader).ToArray();
            obj.charSetIdMap = DeserializeDictionary(reader);
            obj.idtoCharSetMap = DeserializeDictionary(reader);
            obj.idtoCharSetMaxLen = DeserializeDictionary(reader);
            obj.lstCharSetIsAscii = DeserializeList(reader);
            obj.lstCharSetIsEbcdic = DeserializeList(reader);
            obj.lstCharSetIsFixed = DeserializeList(reader);
            obj.lstCharSetIsStorage = DeserializeList(reader);

            return obj;
        }

        /// <summary>
        /// Writes the entry count as an Int32, then each key and value as length-prefixed strings.
        /// A Dictionary cannot hold null keys, but a null value makes BinaryWriter.Write(string)
        /// throw.
        /// </summary>
        private static void Serialize(Dictionary<string, string> dictionary, BinaryWriter writer)
        {
            writer.Write(dictionary.Count);
            foreach (var item in dictionary)
            {
                writer.Write(item.Key);
                writer.Write(item.Value);
            }
            writer.Flush();
        }

        /// <summary>
        /// The count read first sizes the dictionary and bounds the loop. Add throws on a repeated
        /// key, which a stream written from a Dictionary never contains.
        /// </summary>
        private static Dictionary<string, string> DeserializeDictionary(BinaryReader reader)
        {
            int capacity = reader.ReadInt32();
            Dictionary<string, string> map = new Dictionary<string, string>(capacity);
            for (int i = 0; i < capacity; i++)
            {
                string key = reader.ReadString();
                string value = reader.ReadString();
                map.Add(key, value);
            }
            return map;
        }

        /// <summary>
        /// Same count-then-strings layout as the dictionary writer, with one string per item.
        /// </summary>
        private static void Serialize(List<string> list, BinaryWriter writer)
        {
            writer.Write(list.Count);
            foreach (var str in list)
            {
                writer.Write(str);
            }
            writer.Flush();
        }

        /// <summary>
        /// A count of zero yields an empty list and reads nothing more.
        /// </summary>
        private static List<string> DeserializeList(BinaryReader reader)
        {
            int capacity = reader.ReadInt32();
            List<string> list = new List<string>(capacity);
            for (int i = 0; i < capacity; i++)
            {
                string str = reader.ReadString();
                list.Add(str);
            }
            return list;
        }
        #endregion

        #region basic serializer/deserializer
        /// <summary>
        /// Encodes the char with the writer's UTF-8 encoding. Flushing after each helper pushes the
        /// bytes through to the stream at once.
        /// </summary>
        private static void Serialize(char c, BinaryWriter writer)
        {
            writer.Write(c);
            writer.Flush();
        }
        private static char DeserializeChar(BinaryReader reader)
        {
            return reader.ReadChar();
        }

        /// <summary>
        /// A null array is written as length zero, so DeserializeCharArray returns it as an empty
        /// array, not null. The explicit length is needed because Write(char[]) adds no prefix of
        /// its own.
        /// </summary>
        private static void Serialize(char[] array, BinaryWriter writer)
        {
            if (array == null)
            {
                writer.Write(0);
                writer.Flush();
                return;
            }
            int arrLength = array.Length;
            writer.Write(arrLength);
            if (arrLength > 0)
            {
                writer.Write(array);
            }
            writer.Flush();
        }
        /// <summary>
        /// The length counts chars, not bytes. ReadChars decodes UTF-8 until it has that many chars
        /// and returns fewer only if the stream ends.
        /// </summary>
        private static char[] DeserializeCharArray(BinaryReader reader)
        {
            int arrLength = reader.ReadInt32();
            char[] array = new char[arrLength];
            if (arrLength > 0)
            {
                array = reader.ReadChars(arrLength);
            }
            return array;
        }

        /// <summary>
        /// Stores the row count, then the first row's length once, then every row's chars. The
        /// reader applies that one length to every row, so all rows must match the first. An empty
        /// outer array writes only the zero count, and a null outer array is not accepted.
        /// </summary>
        private static void Serialize(char[][] array, BinaryWriter writer)
        {
            int outerArrLength = array.GetLength(0);
            writer.Write(outerArrLength);
            if (outerArrLength > 0)
            {

                for (int i = 0; i < outerArrLength; i++)
                {
                    // innerArrLength should be same
                    if (i == 0)
                    {
                        writer.Write(array[i].Length); 
                    }
                    // Each whole row is written, so a row longer or shorter than the first puts
                    // every later read out of step.
                    writer.Write(array[i]);
                }
            }
            writer.Flush();
        }

        /// <summary>
        /// Mirrors the jagged char writer: when there are zero rows, no inner length is read.
        /// </summary>
        private static char[][] DeserializeChar2DArray(BinaryReader reader)
        {
            int innerArrLength = 0;
            int outerArrLength = reader.ReadInt32();
            char[][] array = new char[outerArrLength][];
            if (outerArrLength > 0)
            {
                for (int i = 0; i < outerArrLength; i++)
                {
                    if (i == 0)
                    {
                        innerArrLength = reader.ReadInt32();
                    }
                    array[i] = reader.ReadChars(innerArrLength);
                }
            }
            return array;
        }

        /// <summary>
        /// Four bytes, little-endian, with no text encoding involved.
        /// </summary>
        private static void Serialize(int c, BinaryWriter writer)
        {
            writer.Write(c);
            writer.Flush();
        }
        private static int DeserializeInt(BinaryReader reader)
        {
            return reader.ReadInt32();
        }

        /// <summary>
        /// Null is written as length zero, as with char arrays. For example, {5, 7} becomes 2, 5, 7
        /// as three little-endian Int32 values, 12 bytes in all.
        /// </summary>
        private static void Serialize(int[] array, BinaryWriter writer)
        {
            if (array == null)
            {
                writer.Write(0);
                writer.Flush();
                return;
            }
            int arrLength = array.Length;
            writer.Write(arrLength);
            if (arrLength > 0)
            {
                for (int i = 0; i < arrLength; i++)
                {
                    writer.Write(array[i]);
                }
            }
            writer.Flush();
        }

        private static int[] DeserializeIntArray(BinaryReader reader)
        {
            int arrLength = reader.ReadInt32();
            int[] array = new int[arrLength];
            if (arrLength > 0)
            {
                for (int i = 0; i < arrLength; i++)
                {
                    array[i] = reader.ReadInt32();
                }
            }
            return array;
        }

        /// <summary>
        /// Same layout as the jagged char writer, with Int32 cells. For example, two rows of three
        /// ints write 2, then 3, then six values, 32 bytes in all. Only the first row's length is
        /// used for every row, so a shorter row throws IndexOutOfRangeException and a longer row is
        /// cut to that length.
        /// </summary>
        private static void Serialize(int[][] array, BinaryWriter writer)
        {
            int innerArrLength = 0;
            int outerArrLength = array.GetLength(0);
            writer.Write(outerArrLength);
            if (outerArrLength > 0)
            {
                for (int i = 0; i < outerArrLength; i++)
                {
                    if (i == 0)
                    {
                        innerArrLength = array[i].Length;
                        writer.Write(innerArrLength); // innerArrLength should be same
                    }
                    for (int j = 0; j < innerArrLength; j++)
                    {
                        writer.Write(array[i][j]);
                    }
                }
            }
            writer.Flush();
        }
        /// <summary>
        /// Builds each row at the length read once after the row count; with zero rows the inner
        /// length is left unread.
        /// </summary>
        private static int[][] DeserializeInt2DArray(BinaryReader reader)
        {
            int innerArrLength = 0;
            int outerArrLength = reader.ReadInt32();
            int[][] array = new int[outerArrLength][];
            if (outerArrLength > 0)
            {
                for (int i = 0; i < outerArrLength; i++)
                {
                    if (i == 0)
                    {
                        innerArrLength = reader.ReadInt32();
                    }
                    int[] innerArray = new int[innerArrLength];
                    for (int j = 0; j < innerArrLength; j++)
                    {
                        innerArray[j] = reader.ReadInt32();
                    }
                    array[i] = innerArray;
                }
            }
            return array;
        }

        /// <summary>
        /// One raw byte, with no length or encoding.
        /// </summary>
        private static void Serialize(byte b, BinaryWriter writer)
        {
            writer.Write(b);
            writer.Flush();
        }
        private static byte DeserializeByte(BinaryReader reader)
        {
            return reader.ReadByte();
        }

        /// <summary>
        /// Written as a single byte, 0 or 1.
        /// </summary>
        private static void Serialize(bool b, BinaryWriter writer)
        {
            writer.Write(b);
            writer.Flush();
        }
        private static bool DeserializeBool(BinaryReader reader)
        {
            return reader.ReadBoolean();
        }
        #endregion
    }
}
