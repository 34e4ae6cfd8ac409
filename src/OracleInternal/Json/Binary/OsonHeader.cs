/*
 * Parses the header at the start of an OSON buffer and answers field-name lookups against it. The
 * constructor calls ReadHeader for the magic, version, flags and size fields. For non-scalar
 * images it then reads the hash-id array, the field-name offsets and the names themselves, and
 * leaves treeSegmentOffset at the first byte after the name heap. If bytes remain past the tree
 * segment, ReadUpdateHeader fills the update flags and the forwarding-address map. Hash ids share
 * their index with fieldNames, and GetFieldId finds a key only when Ub1hash reproduces the stored
 * hash.
 */
using OracleInternal.Json.Common;
using System;
using System.Collections.Generic;

namespace OracleInternal.Json.Binary
{

internal class OsonHeader
{
    /// <summary>
    /// Holds the UTF-8 bytes of each code unit 0 to 255 and is built once by the static
    /// constructor. Values below 128 take one byte and the rest take two, which is how Ub1hash
    /// indexes it.
    /// </summary>
    private static byte[][] UTF8_MAPPING;
    static OsonHeader() {
        UTF8_MAPPING = new byte[256][];
        char[] chs = new char[1];
        for (int i = 0; i < UTF8_MAPPING.Length; i++) {
            chs[0] = (char)i;
            UTF8_MAPPING[i] = System.Text.Encoding.UTF8.GetBytes(chs);
        }
    }
    private int version;
    private int flags;

    /// <summary>
    /// Offset of each field name, measured from the position just after this array; each offset is
    /// 2 or 4 bytes wide depending on flag 0x800.
    /// </summary>
    private int[] fieldNameOffsets;
    private int[] hashIdArray;
    internal string[] fieldNames;
    private int ubHash;
    private int ubFieldId;
    private int fieldHeapSize;
    private int treeSegmentSize;
    /// <summary>
    /// Absolute buffer position where the tree segment starts. For non-scalars it is the furthest
    /// end of any field name, so the order of names in the heap does not matter.
    /// </summary>
    internal int treeSegmentOffset;
    private int tinyNodeCount;
    internal int updateFlags;
    internal int extendedTreeSegmentOffset;
    /// <summary>
    /// Maps positions read from the update header; it stays null when no bytes follow the tree
    /// segment.
    /// </summary>
    internal Dictionary<int, int> forwardingAddress;
    
    internal OsonHeader(OsonBuffer b, IExceptionFactory f)
    {
        ReadHeader(b, f);
        
        // A scalar image has no field dictionary, so the tree starts right after the header and
        // the update-header check below is skipped.
        if (IsScalar())
        {
            treeSegmentOffset = b.Position();
            return;
        }
        else
        {
            ReadHashIds(b, f);

            if (IsSet(0x800))
            {
                Ub4int(b, fieldNameOffsets);
            }
                
            else
            {
                Uub2(b, fieldNameOffsets);
            }
            // Name offsets are relative to this point, the first byte after the offset array.
            int initialPosition = b.Position();
            if (fieldNameOffsets.Length != 0)
            {
                // Starting at -1 lets the first name's end position win. For example, names ending
                // at 40, 52 and 47 leave the offset at 52.
                treeSegmentOffset = -1;
                for (int i = 0; i < fieldNameOffsets.Length; i++)
                {
                    b.Position(fieldNameOffsets[i] + initialPosition);
                    int fieldNameLength = b.GetUB1();
                    char[] chars = b.ReadString(fieldNameLength, out _);
                    fieldNames[i] = new String(chars, 0, fieldNameLength);
                    if (b.Position() > treeSegmentOffset)
                    {
                        treeSegmentOffset = b.Position();
                    }
                }
            }
            else
            {
                treeSegmentOffset = b.Position();
            }
            // Images that lack either flag 0x4 or flag 0x2 are refused, and this check comes only
            // after all names have been read.
            if (!IsSet(0x4) ||
                !IsSet(0x2))
            {
                throw new NotSupportedException();
            }
        }
        // Any bytes beyond the tree segment are taken as an update header.
        int moreDataOffset = treeSegmentOffset + treeSegmentSize;
        if (moreDataOffset < b.Buffer().Limit())
        {
            b.Position(moreDataOffset);
            ReadUpdateHeader(b, f);
        }

    }

    internal void ReadHeader(OsonBuffer b, IExceptionFactory f)
    {
        // At least 7 bytes must remain before the 4-byte magic/version word and the 2-byte flags
        // are read.
        if (b.Buffer().Remaining() <= 6)
        {
            throw OracleJsonExceptions.CORRUPT2.Create(f, b.m_buffer.Remaining());
        }
        int magicAndVersion = b.GetInt();
        // The top three bytes must equal the fixed magic and the low byte carries the version;
        // only versions 1 and 2 pass.
        if ((magicAndVersion & 0xFFFFFF00L) != 0xFF4A5A00L)
        {
            throw OracleJsonExceptions.CORRUPT.Create(f);
        }
        version = magicAndVersion & 0xff;
        if (version < 1 ||
            version > 2)
        {
            throw OracleJsonExceptions.UNSUPPORTED_VERSION.Create(f, version);
        }
        flags = b.GetUB2();

        // Flag 0x10 marks a scalar, whose header holds only the tree segment size.
        if (!IsSet(0x10))
        {
            int numFields;
            // The width of the field count is 4, 2 or 1 bytes, chosen by flag 0x8 and then flag
            // 0x400. The same width is kept in ubFieldId and reported by NumFieldIdBytes.
            if (IsSet(0x8))
            {
                ubFieldId = 4;
                numFields = b.GetUB4int();
            }
            else if (IsSet(0x400))
            {
                ubFieldId = 2;
                numFields = b.GetUB2();
            }
            else
            {
                ubFieldId = 1;
                numFields = b.GetUB1();
            }
            // All three arrays are sized by the field count, so index i refers to the same field
            // in each.
            fieldNameOffsets = new int[numFields];
            hashIdArray = new int[numFields];
            fieldNames = new string[numFields];
            fieldHeapSize = IsSet(0x800) ? b.GetUB4int() : b.GetUB2();
            treeSegmentSize = IsSet(0x1000) ? b.GetUB4int() : b.GetUB2();
            tinyNodeCount = b.GetUB2();
        }
        else
        {
            treeSegmentSize = IsSet(0x1000) ? b.GetUB4int() : b.GetUB2();
        }
    }
    private void ReadUpdateHeader(OsonBuffer b, IExceptionFactory f)
    
    {
        updateFlags = b.GetUB2();
        int numChanges = b.GetUB2();
        int treeSegmentShareFraction = b.GetUB4int(); //0 ignored in our implementation
        int extendedTreeSegmentSize = b.GetUB4int();
        int extendedTreeSegmentShareFraction = b.GetUB4int(); // 0 ignored in our implementation
        extendedTreeSegmentOffset = b.Position() + extendedTreeSegmentSize;
        forwardingAddress = new Dictionary<int, int>();
        // Update flag 0x100 selects 2-byte forwarding pairs, otherwise the pairs are 4 bytes. A
        // repeated key makes Dictionary.Add throw ArgumentException.
        if (IsSetUpd(0x100))
        {
            for (int i = 0; i < numChanges; i++)
            {
                forwardingAddress.Add(b.GetUB2(), b.GetUB2());
            }
        }
        else
        {
            for (int i = 0; i < numChanges; i++)
            {
                forwardingAddress.Add(b.GetUB4int(), b.GetUB4int());
            }
        }
    }
    internal bool IsScalar()
    {
        return IsSet(0x10);
    }

    internal bool IsTinyNodeCount()
    {
        return IsSet(0x2000);
    }

    internal void ReadHashIds(OsonBuffer b, IExceptionFactory f)
    {
        // Only 1-byte hash ids are handled. Without flag 0x100, an image with any fields is
        // rejected, while one with no fields still sets ubHash so that Ohash works.
        if (IsSet(0x100))
        {
            ubHash = 1;
            Ub1(b, hashIdArray);
        }
        else
        {
            if (hashIdArray.Length != 0)
            {
                throw (OracleJsonExceptions.NOT_IMPLEMENTED.Create(f));
            }
            ubHash = 1;
        }
    }

    private void Ub1(OsonBuffer s, int[] arr)
    {
        for (int i = 0; i < arr.Length; i++)
        {
            arr[i] = s.GetUB1();
        }
    }

    private void Uub2(OsonBuffer s, int[] arr)
    {
        for (int i = 0; i < arr.Length; i++)
        {
            arr[i] = s.GetUB2();
        }
    }

    private void Ub4int(OsonBuffer s, int[] arr)
    {
        for (int i = 0; i < arr.Length; i++)
        {
            arr[i] = s.GetUB4int();
        }
    }

    internal int GetTreeSegmentOffset()
    {
        return treeSegmentOffset;
    }

    internal int GetFieldHeapSize()
    {
        return fieldHeapSize;
    }

    internal string[] GetFields()
    {
        return fieldNames;
    }

    internal int[] HashIds()
    {
        return hashIdArray;
    }

    private bool IsSet(int f)
    {
        return (flags & f) > 0;
    }

    private bool IsSetUpd(int f)
    {
        return (updateFlags & f) > 0;
    }

    internal bool FieldsSorted()
    {
        return !IsSet(0x8000);
    }
    internal bool RelativeOffsets()
    {
        return IsSet(0x1);
    }

    /// <summary>
    /// Returns the 1-based id of the key, or -1. Binary search needs hashIdArray ascending, and
    /// equal hashes are then scanned. For example, with hashes [3,7,7,9] and the key at index 2,
    /// the search lands on 1 or 2, backs up to 1, fails on fieldNames[1], matches at 2 and returns
    /// 3.
    /// </summary>
    internal int GetFieldId(String key)
    {
        int h = Ohash(key);
        int idx = Array.BinarySearch(hashIdArray, h);
        if (idx < 0)
        {
            return -1;
        }
        // Steps back to the first of a run of equal hashes, because BinarySearch may land anywhere
        // inside the run.
        while (idx > 0 && hashIdArray[idx - 1] == h)
        {
            idx--;
        }
        for (; ; )
        {
            if (fieldNames[idx].Equals(key))
            {
                return idx + 1;
            }
            idx++;
            if (idx >= hashIdArray.Length || hashIdArray[idx] != h)
            {
                return -1;
            }
        }
    }

    internal int Ohash(String key)
    {
        if (ubHash == 1)
        {
            return Ub1hash(key);
        }
        else
        {
            throw new IllegalStateException(OracleJsonExceptions.NOT_IMPLEMENTED.GetMessage());
        }
    }

    /// <summary>
    /// Computes FNV-1a over the key's UTF-8 bytes. Code units below 256 use the cached table, and
    /// all others are encoded on the spot, with a surrogate pair encoded as one character.
    /// </summary>
    internal static int Ub1hash(String key)
    {
        long hash = 0x811c9dc5; // FNV_32_INIT
        for (int c1 = 0; c1 < key.Length; c1++)
        {
            char c = key[c1];
            if (c < 128)
            {
                hash = (hash ^ UTF8_MAPPING[c][0]) * 0x01000193;  // FNV_32_PRIME
            }
            else if (c < 256)
            {
                hash = (hash ^ UTF8_MAPPING[c][0]) * 0x01000193;
                hash = (hash ^ UTF8_MAPPING[c][1]) * 0x01000193;
            }
            else
            {
                int ci = char.IsSurrogatePair(key, c1) ? 2 : 1;
                string s = key.Substring(c1, ci);
                if (ci == 2) {
                    // Skips the low surrogate, which has already been encoded together with its
                    // high one.
                    c1++;
                }
                byte[] u8arr = System.Text.Encoding.UTF8.GetBytes(s);
                for (int i = 0; i < u8arr.Length; i++)
                {
                    hash = (hash ^ u8arr[i]) * 0x01000193;
                }
            }
        }
        // The byte swap moves the low byte of hash to the top, and the shift brings it back down,
        // so the result is hash & 0xFF, in the range 0 to 255. The long multiply grows past 32
        // bits but never alters those low bits.
        long value = ((hash << 24) & 0xff000000) |
                (( hash << 8) & 0x00ff0000) |
                ((hash >> 8) & 0x0000ff00) |
                ((hash >> 24) & 0x000000ff);
        return (int)((0xFF000000L & value) >> 24);
    }

    internal int NumFieldIdBytes()
    {
        return ubFieldId;
    }
}

}
