/*
 * Base for DER elements that hold child elements. Reading recurses through
 * OracleDerAsn1TypeBuilder for each child, and writing emits the tag, the length and then each
 * child in list order. The content length is the sum of the children's total encoded sizes.
 * GetItemAs gives callers checked access to parsed children by position.
 */
using OracleInternal.OciServicesSdk;
using System;
using System.Collections.Generic;
using System.IO;

namespace OracleInternal.DerAsn1Types
{
  internal abstract class OracleDerAsn1ConstructedType : OracleDerAsn1Type
  {
    protected List<OracleDerAsn1Type> m_vItems;
    internal List<OracleDerAsn1Type> Items
    {
      get { return m_vItems; }
    }

    internal override OracleDerAsn1Length Length
    {
      get
      {
        if (m_vLength == null)
        {
          long summurizedLength = 0;
          if (m_vItems != null)
          {
            foreach (OracleDerAsn1Type item in m_vItems)
            {
              // Each child adds its tag byte, its length octets and its content. Children with 3
              // and 130 content bytes add 5 and 133, giving 138.
              summurizedLength += item.TotalLength.Value;
            }
            m_vLength = summurizedLength; //actually just itemLength property of tag-length-item encoding of this type
          }
        }
        //if no items were found then return null
        return m_vLength;
      }
    }

    internal OracleDerAsn1ConstructedType(OracleDerAsn1TypeTag typeTag, List<OracleDerAsn1Type> items)
      : base(typeTag)
    {
      m_vItems = items;
    }

    internal OracleDerAsn1ConstructedType(OracleDerAsn1TypeTag typeTag)
      : base(typeTag)
    {
    }

    internal override void Read(MemoryStream ms)
    {
      if (m_vLength == null)
      {
        m_vLength = new OracleDerAsn1Length();
      }
      m_vLength.Read(ms);
      // The caller has already consumed this element's tag byte. Children are parsed until the
      // stream reaches the end of this element's content.
      long end = ms.Position + (long)m_vLength.Length;
      while (ms.Position < end)
      {
        // Each child's tag byte is read here, and the child then reads its own length and content,
        // so nesting recurses to any depth.
        OracleDerAsn1Type childDerAsn1Type = OracleDerAsn1TypeBuilder.BuildType((byte)ms.ReadByte());
        childDerAsn1Type.Read(ms);
        if (m_vItems == null)
        {
          m_vItems = new List<OracleDerAsn1Type>(1);
        }
        m_vItems.Add(childDerAsn1Type);
      }
    }

    internal override void Write(MemoryStream ms)
    {
      ms.WriteByte((byte)Tag);
      Length.Write(ms);
      if (m_vItems != null)
      {
        foreach (OracleDerAsn1Type item in m_vItems)
        {
          item.Write(ms);
        }
      }
    }

    internal T GetItemAs<T>(int index) where T : OracleDerAsn1Type, new()
    {

      if (m_vItems == null || m_vItems.Count <= index)
      {
        throw new OracleDerAsn1Exception(String.Format(OracleOciServicesSdkErrorStrings.s_vPemReaderDerAsnWrongItemsNo, Tag));
      }
      // A new T is built only to learn the tag that type carries. That tag is compared with the
      // stored child's tag before the cast.
      T returnItem = new T();
      OracleDerAsn1Type m_item = m_vItems[index];
      if (returnItem.Tag != m_item.Tag)
      {
        throw new OracleDerAsn1Exception(String.Format(OracleOciServicesSdkErrorStrings.s_vPemReaderDerAsnUnexpectedTag, returnItem.Tag, m_item.Tag));
      }
      return (T)m_item;
    }
  }
}
