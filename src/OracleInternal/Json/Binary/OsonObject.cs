/*
 * Presents one object node of an OSON image as a read-only IDictionary of field names to values.
 * Each lookup turns a key into a child offset with the base class's GetChildOffset, where -1 means
 * absent, and decodes the value there with GetValueInternal. Typed getters come in pairs: the
 * one-argument form throws NullReferenceException for a missing key and lets its cast fail for a
 * wrong type, while the form with a default returns that default in both cases. Every mutating
 * member throws through CreateNotModifiable, and the object enumerates itself through the shared
 * m_iter cursor.
 */
using OracleInternal.Json.Common;
using OracleInternal.Json.Sql;
using System;
using System.Collections.Generic;

namespace OracleInternal.Json.Binary
{

internal class OsonObject : OsonAbstractObject, IOracleJsonObject, IDictionary<String, OracleJsonValue>, IEnumerator<KeyValuePair<String, OracleJsonValue>>
{
    /// <summary>
    /// Index of the field the enumerator is on, where -1 means before the first field. One cursor
    /// is shared by every enumeration of this object.
    /// </summary>
    private int m_iter = -1;

    internal OsonObject(OsonContext ctx, int pos) : base(ctx)
    {
        Init(pos);
    }

    internal OracleJsonValue Get(Object key)
    {
        return (OracleJsonValue)GetInternal(key);
    }

    /// <summary>
    /// Renders the object as JSON text by writing it through OracleJsonSerializer into an in-memory
    /// StringWriter.
    /// </summary>
    public override String ToJsonString()
    {
        System.IO.StringWriter writer = new System.IO.StringWriter();
        OracleJsonSerializer ser = new OracleJsonSerializer(writer);
        ser.Write(this);
        ser.Close();
        return writer.ToString();
    }

    internal byte[] GetBytes(String key)
    {
        int offset = GetChildOffset(key);
        
        if (offset == -1)
           {
               throw new NullReferenceException();
           }
        
        // A value that is not binary makes this cast throw InvalidCastException.
        OracleJsonBinary v = (OracleJsonBinary)GetValueInternal(offset);
        return v.GetBytes();
    }

    internal byte[] GetBytes(String key, byte[] d)
    {
        int offset = GetChildOffset(key);
        if (offset == -1)
        {
            return d;
        }
        OracleJsonValue v = (OracleJsonValue)GetValueInternal(offset);
        // A value of the wrong type yields the default instead of failing.
        if (v.GetOracleJsonType() != OracleJsonType.BINARY)
        {
            return d;
        }
        else
        {
            return v.AsJsonBinary().GetBytes();
        }
    }

    internal double GetDouble(String key)
    {
        int offSet = GetChildOffset(key);
        
        if (offSet == -1)
           {
               throw new NullReferenceException();
           }
        
        OracleJsonNumber v = (OracleJsonNumber)GetValueInternal(offSet);
        return v.DoubleValue();
    }

    internal double GetDouble(String key, double d)
    {
        int offSet = GetChildOffset(key);
        if (offSet == -1)
        {
            return d;
        }
        // GetNumeric returns null for non-numbers, so a string field, for example, gives d back.
        OracleJsonNumber num = GetNumeric(offSet);
        if (num != null)
        {
            return num.DoubleValue();
        }
        return d;
    }

    /// <summary>
    /// Uses an is test rather than a cast, so callers can fall back to their default instead of
    /// throwing.
    /// </summary>
    private OracleJsonNumber GetNumeric(int childOffset)
    {
        Object v = GetValueInternal(childOffset);
        if (!(v is OracleJsonNumber))
        {
            return null;
        }
        OracleJsonNumber num = (OracleJsonNumber)v;

        return num;
    }

    internal long GetLong(String key, long d)
    {
        int offSet = GetChildOffset(key);
        if (offSet == -1)
        {
            return d;
        }
        OracleJsonNumber num = GetNumeric(offSet);
        if (num != null)
        {
            return num.LongValue();
        }
        return d;
    }

    internal decimal GetBigDecimal(String key, decimal d)
    {
        int offSet = GetChildOffset(key);
        if (offSet == -1)
        {
            return d;
        }
        OracleJsonNumber num = GetNumeric(offSet);
        if (num != null)
        {
            return num.BigDecimalValue();
        }
        return d;
    }

    internal long GetLong(String key)
    {
        int offset = GetChildOffset(key);
        if (offset == -1)
        {
            throw new NullReferenceException();
        }
        OracleJsonNumber v = (OracleJsonNumber)GetValueInternal(offset);
        return v.LongValue();
    }

    internal decimal GetBigDecimal(String key)
    {
        int offset = GetChildOffset(key);
        if (offset == -1)
        {
            throw new NullReferenceException();
        }
        OracleJsonNumber v = (OracleJsonNumber)GetValueInternal(offset);
        return v.BigDecimalValue();
    }

    internal DateTime GetDateTime(String key)
    {
        int offset = GetChildOffset(key);
        
        if (offset == -1)
           {
               throw new NullReferenceException();
           }
        
        OracleJsonValue v = (OracleJsonValue)GetValueInternal(offset);
        // A DATE value is read as OracleJsonDate and anything else is cast to OracleJsonTimestamp,
        // so other types throw InvalidCastException.
        if( v.GetOracleJsonType() == OracleJsonType.DATE )
            return ((OracleJsonDate)v).GetDateTime();
        else
            return ((OracleJsonTimestamp)v).GetDateTime();
    }

    internal DateTime GetDateTime(String key, DateTime defaultValue)
    {
        int offset = GetChildOffset(key);
        if (offset == -1)
        {
            return defaultValue;
        }
        OracleJsonValue v = (OracleJsonValue)GetValueInternal(offset);
        // Only DATE and TIMESTAMP values convert; values of any other type return defaultValue.
        if( v.GetOracleJsonType() == OracleJsonType.DATE )
            return ((OracleJsonDate)v).GetDateTime();
        else if( v.GetOracleJsonType() == OracleJsonType.TIMESTAMP )
            return ((OracleJsonTimestamp)v).GetDateTime();
        else
        return defaultValue;
    }

    /// <summary>
    /// This Put and its overloads, PutNull and Remove all end in the not-mutable exception.
    /// </summary>
    internal OracleJsonValue Put(String name, String value)
    {
        throw (CreateNotModifiable());
    }

    internal OracleJsonValue Put(String name, int value)
    {
        throw (CreateNotModifiable());
    }

    internal OracleJsonValue Put(String name, long value)
    {
        throw (CreateNotModifiable());
    }

    internal OracleJsonValue PPt(String name, decimal value)
    {
        throw (CreateNotModifiable());
    }

    internal OracleJsonValue Put(String name, double value)
    {
        throw (CreateNotModifiable());
    }

    internal OracleJsonValue Put(String name, bool value)
    {
        throw (CreateNotModifiable());
    }

    internal OracleJsonValue PutNull(String name)
    {
        throw (CreateNotModifiable());
    }

    internal OracleJsonValue Put(String name, DateTime defaultValue)
    {
        throw (CreateNotModifiable());
    }

      internal OracleJsonValue Put(String name, byte[] values)
      {
          throw (CreateNotModifiable());
      }

      internal OracleJsonValue Put(String key, OracleJsonValue value)
    {
        throw (CreateNotModifiable());
    }


      internal OracleJsonValue Remove(Object key)
    {
        throw (CreateNotModifiable());
    }

    /// <summary>
    /// Throws the factory's OBJ_NOT_MUTABLE exception itself instead of returning it, so the throw
    /// at each call site is never reached.
    /// </summary>
    private NotSupportedException CreateNotModifiable()
    {
        throw (OracleJsonExceptions.OBJ_NOT_MUTABLE.Create(OracleJsonExceptions.ORACLE_FACTORY));
    }

#region IDictionary<String,OracleJsonValue>
    /// <summary>
    /// m_size comes from the base class and gives the number of fields.
    /// </summary>
    public int Count => m_size;

    public bool IsReadOnly => false;

      public void Add(String key, OracleJsonValue item)
    {
        throw (CreateNotModifiable());
    }

    public void Clear()
    {
        throw (CreateNotModifiable());
    }

    /// <summary>
    /// A null key is answered with false before any lookup.
    /// </summary>
    public bool ContainsKey(String key)
    {
        if (key == null)
        {
            return false;
        }
        return GetChildOffset(key) == -1 ? false : true;
    }

      /// <summary>
      /// A key counts as found when GetInternal gives a non-null value; otherwise value is set to
      /// null and the method returns false.
      /// </summary>
      public bool TryGetValue(String key, out OracleJsonValue value)
      {
          OracleJsonValue t = (OracleJsonValue)GetInternal(key);
          if (t != null)
          {
              value = t;
              return true;
          }
          value = null;
          return false;
      }

    /// <summary>
    /// Copies all m_size pairs in field order, starting at arrayIndex. There is no bounds check up
    /// front, so a short array throws IndexOutOfRangeException partway through, after the earlier
    /// slots have been written.
    /// </summary>
    public void CopyTo(KeyValuePair<string, OracleJsonValue>[] array, int arrayIndex)
    {
        for (int i = 0; i < m_size; i++)
        {
            array[arrayIndex + i] = new KeyValuePair<string, OracleJsonValue>(GetFieldName(i), (OracleJsonValue)GetValueInternal(GetChildOffset(i)));
        }
    }

    public bool Remove(String key)
    {
        throw (CreateNotModifiable());
    }

    public OracleJsonValue this[String key]
    {
        get => (OracleJsonValue)GetInternal(key);
        set => throw (CreateNotModifiable());
    }

    /// <summary>
    /// Keys and Values throw rather than building collections.
    /// </summary>
    public ICollection<String> Keys => throw (CreateNotModifiable());

    public ICollection<OracleJsonValue> Values => throw (CreateNotModifiable());

    public void Add(KeyValuePair<String,OracleJsonValue> item)
    {
        throw (CreateNotModifiable());
    }

    public bool Remove(KeyValuePair<String,OracleJsonValue> item)
    {
        throw (CreateNotModifiable());
    }

    public bool Contains(KeyValuePair<String,OracleJsonValue> item)
    {
        throw (CreateNotModifiable());
    }

    /* Needed for IDictionary<String,OracleJsonValue> */
    IEnumerator<KeyValuePair<String, OracleJsonValue>> IEnumerable<KeyValuePair<string,OracleJsonValue>>.GetEnumerator()
    {
        // The object is its own enumerator, so only one enumeration is live at a time; a new
        // one restarts the shared m_iter from the first field.
        Reset();
        return this;
    }

    /* Needed for IDictionary<String,OracleJsonValue> */
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return this;
    }

      /// <summary>
      /// Reads the name and value of the field at m_iter, decoding them afresh on each access. It
      /// is valid only after MoveNext has returned true.
      /// </summary>
      public KeyValuePair<string, OracleJsonValue> Current
      {
           get
           {
               string k = GetFieldName(m_iter);
               OracleJsonValue v = (OracleJsonValue)GetValueInternal(GetChildOffset(m_iter));
               return new KeyValuePair<string,OracleJsonValue>(k, v);
           }
      }

    object System.Collections.IEnumerator.Current
    {
        get
        {
            String k = GetFieldName(m_iter);
            OracleJsonValue v = (OracleJsonValue)GetValueInternal(GetChildOffset(m_iter));
            return new KeyValuePair<String, OracleJsonValue>(k, v);
        }
    }

    /// <summary>
    /// Nothing to release, since the cursor lives on the object itself.
    /// </summary>
    public void Dispose()
    {

    }

    /// <summary>
    /// Advances only while a next field exists. With m_size 3, the calls move m_iter from -1 to 0,
    /// 1 and 2 and return true, then return false and leave it at 2. An empty object returns false
    /// at once.
    /// </summary>
    public bool MoveNext()
    {
        if (m_iter < m_size - 1)
        {
            m_iter++;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Puts the cursor before the first field; the generic GetEnumerator does this on every call.
    /// </summary>
    public void Reset()
    {
        m_iter = -1;
    }
#endregion IDictionary<String,OracleJsonValue>
}

}
