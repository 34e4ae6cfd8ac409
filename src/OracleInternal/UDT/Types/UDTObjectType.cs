/*
 * Describes a database object type and converts its values between the pickled image format,
 * application custom objects and JSON. The type's shape comes from a TDS byte stream parsed by
 * ParseTDS and ParseTypeInfo, together with dictionary metadata read in GetMetaData or, when only
 * attribute names are needed, from dictionary queries tried in a fixed fallback order. Unpickling
 * validates an image header, reads an optional prefix that can name a subtype TOID, resolves the
 * real type through the subtype caches and wraps the bytes in a lazily parsed instance. Pickling
 * writes a header, an optional prefix and the attributes, then patches the image length. Subtype
 * names, TOID-to-name entries and attribute names are cached on the instance under m_metaDataLock,
 * and several entry points load metadata through the connection first when HasMetaData is false.
 */
using System;
using System.Collections.Generic;
using Oracle.ManagedDataAccess.Types;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;
using OracleInternal.Common;
using OracleInternal.UDT.Common;
using System.Text.Json;

#pragma warning disable IDE0065 // Misplaced using directive

namespace OracleInternal.UDT.Types
{
  /// <summary>
  /// UDTObject represents UDT type and attributes metadata 
  /// </summary>
  internal class UDTObjectType : UDTNamedType
  {
    #region Member Variables

    // sql statements to query attribute type information based on type name (not a qualified type name)
    const string SQL_GetAttrFromCurrentUser =
        "SELECT ATTR_NO, ATTR_NAME, ATTR_TYPE_NAME, ATTR_TYPE_OWNER FROM USER_TYPE_ATTRS "
        + "WHERE TYPE_NAME = :1 ORDER BY ATTR_NO";

    // sql statements to query attribute type information, follow one synonym if it is current user.
    const string SQL_GetAttrFromCurrentUserAndCurrentSynonym =
        "SELECT ATTR_NO, ATTR_NAME, ATTR_TYPE_NAME, ATTR_TYPE_OWNER FROM USER_TYPE_ATTRS " +
        "WHERE TYPE_NAME in (SELECT TABLE_NAME FROM USER_SYNONYMS START WITH SYNONYM_NAME = :1 " +
                             "CONNECT BY NOCYCLE PRIOR TABLE_NAME = SYNONYM_NAME UNION SELECT :2 FROM DUAL) " +
        "ORDER BY ATTR_NO";

    // sql statements to query attribute type information, follow alternate synonym if it is current user.
    const string SQL_GetAttrFromCurrentUserAndPublicSynonym =
        "SELECT ATTR_NO, ATTR_NAME, ATTR_TYPE_NAME, ATTR_TYPE_OWNER FROM USER_TYPE_ATTRS " +
        "WHERE TYPE_NAME IN (SELECT TABLE_NAME FROM ALL_SYNONYMS START WITH SYNONYM_NAME = :1 AND  OWNER = 'PUBLIC' " +
                            "CONNECT BY NOCYCLE PRIOR TABLE_NAME = SYNONYM_NAME AND TABLE_OWNER = OWNER" +
                            " UNION SELECT :2  FROM DUAL) " +
        "ORDER BY ATTR_NO";

    // sql statements to query attribute type information, follow another user, follow one synonym if it is current user
    const string SQL_GetAttrFromOtherUserAndCurrentSynonym =
        "DECLARE CURSOR usyn_cur IS " +
            "SELECT table_name, table_owner from user_synonyms; " +
            "TYPE table_name_type IS " +
               "TABLE OF usyn_cur%ROWTYPE; " +
            "table_names table_name_type; " +
            "lastrow BINARY_INTEGER := null; " +
            "l_syntname user_synonyms.table_name%TYPE; " +
            "l_syntown  user_synonyms.table_owner%TYPE; " +
        "BEGIN " +
            "SELECT TABLE_NAME, TABLE_OWNER BULK COLLECT INTO table_names " +
               "FROM USER_SYNONYMS " +
               "START WITH SYNONYM_NAME = :1 " +
               "CONNECT BY NOCYCLE PRIOR TABLE_NAME = SYNONYM_NAME; " +
            "IF table_names.LAST IS NOT NULL THEN " +
              "  lastrow := table_names.LAST; " +
              "  l_syntname := table_names(lastrow).table_name; " +
              "  l_syntown :=  table_names(lastrow).table_owner; " +
            "END IF; " +
            "OPEN :2 FOR SELECT  ATTR_NO, ATTR_NAME, ATTR_TYPE_NAME, ATTR_TYPE_OWNER " +
                  "  FROM ALL_TYPE_ATTRS  A " +
                  "  WHERE (TYPE_NAME = l_syntname OR TYPE_NAME = :3) " +
                  " AND  A.OWNER = l_syntown " +
                  "  ORDER BY ATTR_NO; " +
        "END;";

    // sql statements to query attribute type information, follow another user
    const string SQL_GetAttrFromOtherUser =
        "SELECT ATTR_NO, ATTR_NAME, ATTR_TYPE_NAME, ATTR_TYPE_OWNER FROM ALL_TYPE_ATTRS "
        + "WHERE OWNER = :1 AND TYPE_NAME = :2 ORDER BY ATTR_NO";

    // list of sql statements to query attribute type information, follow another user, follow one synonym
    const string SQL_GetAttrFromOtherUserAndAllSynonym = "SELECT ATTR_NO, ATTR_NAME, ATTR_TYPE_NAME, ATTR_TYPE_OWNER " +
        "FROM ALL_TYPE_ATTRS WHERE OWNER = (SELECT TABLE_OWNER FROM ALL_SYNONYMS WHERE SYNONYM_NAME=:1) " +
        "AND TYPE_NAME = (SELECT TABLE_NAME FROM ALL_SYNONYMS WHERE SYNONYM_NAME=:2) ORDER BY ATTR_NO";

    // sql statements to query attribute type information, follow another user, get a public synonym
    const string SQL_GetAttrFromOtherUserAndPublicSynonym =
        "DECLARE " +
          "  the_owner VARCHAR2(100); " +
          "  the_type  VARCHAR2(100); " +
        "begin " +
          " SELECT TABLE_NAME, TABLE_OWNER INTO THE_TYPE, THE_OWNER " +
          " FROM ALL_SYNONYMS " +
          " WHERE TABLE_NAME IN (SELECT TYPE_NAME FROM ALL_TYPES) " +
          " START WITH SYNONYM_NAME = :1 AND OWNER = 'PUBLIC' " +
          " CONNECT BY NOCYCLE PRIOR TABLE_NAME = SYNONYM_NAME" +
          " AND TABLE_OWNER = OWNER; " +
          "OPEN :2 FOR SELECT ATTR_NO, ATTR_NAME, ATTR_TYPE_NAME, " +
          " ATTR_TYPE_OWNER FROM ALL_TYPE_ATTRS " +
          " WHERE TYPE_NAME = THE_TYPE and OWNER = THE_OWNER; " +
        "END;";

    // query attribute using TOID
    const string SQL_GetAttrFromCurrentUserByTOID =
        "SELECT ATTR_NO, ATTR_NAME, ATTR_TYPE_NAME, ATTR_TYPE_OWNER FROM USER_TYPE_ATTRS a, USER_TYPES b " +
        "WHERE b.TYPE_OID = :1 AND a.TYPE_NAME = b.TYPE_NAME ORDER BY ATTR_NO";

    // query attribute using TOID
    const string SQL_GetAttrFromAllUserByTOID =
        "SELECT ATTR_NO, ATTR_NAME, ATTR_TYPE_NAME, ATTR_TYPE_OWNER FROM ALL_TYPE_ATTRS a, ALL_TYPES b " +
        "WHERE b.TYPE_OID = :1 AND a.TYPE_NAME = b.TYPE_NAME AND a.OWNER = b.OWNER ORDER BY ATTR_NO";

    // query type name using TOID
    const string SQL_GetSQLNameFromAllTypeDictByTOID =
        "SELECT OWNER, TYPE_NAME FROM ALL_TYPES WHERE TYPE_OID = :1";

    // query subtypes
    const string SQL_GetSubTypesFromAllTypeDict =
        "SELECT OWNER, TYPE_NAME FROM ALL_TYPES WHERE SUPERTYPE_NAME = :1 and SUPERTYPE_OWNER = :2";

    // attribute information
    internal string[] m_attributeNames = null;
    /// <summary>
    /// Attribute types in declaration order, filled by ParseTypeInfo from the TDS. Its length is
    /// NumberOfAttributes, and the pickling, unpickling and JSON loops index it in parallel with
    /// m_attributeNames and with the instance's attribute array.
    /// </summary>
    internal UDTBasedType[] m_attributeTypes = null;
    /// <summary>
    /// Owner-qualified attribute type names, set together with m_attributeNames, either from the
    /// metadata cursor in GetMetaData or from the dictionary queries in
    /// GetAttrNamesAndTypeNames(OracleDataReader).
    /// </summary>
    internal UDTSQLName[] m_attributeTypeNames = null;
    /// <summary>
    /// Stays -1 until metadata is read. GetMetaData first takes it from bytes 8 and 9 of the
    /// descriptor, and ParseTDS then overwrites it with the value read from the descriptor header;
    /// for descriptor version 3 and later it also sets how many 2-byte entries are skipped before
    /// the type flags.
    /// </summary>
    internal int m_flattenedAttrNum = -1;

    /// <summary>
    /// Maps attribute name to position. CreateAttrNameMapping leaves it null when the type has no
    /// attributes, and GetAttributeIndex takes null as the signal to load names from the
    /// dictionary.
    /// </summary>
    internal AttrIndexByName m_attrNameToIndex = null;
    /// <summary>
    /// One TOID per attribute, in the same order as m_attributeNames, taken from column 6 of the
    /// metadata cursor.
    /// </summary>
    internal byte[][] m_attributeTOIDs = null;

    // UDT type hierarchy
    internal UDTSQLName m_superTypeName = null;
    /// <summary>
    /// Keys are the full type names of known subtypes. A value stays null until GetSubType resolves
    /// that name through the connection's type cache, so a present key does not mean the type
    /// object is available.
    /// </summary>
    internal Dictionary<string, UDTObjectType> m_subTypeNames = null;
    /// <summary>
    /// Caches TOID text from ConvertTOIDToString to subtype name. A null name is stored too when
    /// the connection cache has none, so the lookup for a given TOID runs once.
    /// </summary>
    internal Dictionary<string, UDTSQLName> m_subTypeTOIDs = null;
    /// <summary>
    /// Set only after the subtype query in GetSubTypeNames has read all rows. If the query throws,
    /// it stays false and the next call retries.
    /// </summary>
    internal bool m_bGetSubTypeNames;

    #endregion Member Variables

    #region UDTType Constructor

    /// <summary>
    /// UDT Constructor
    /// </summary>
    /// <param name="schemaName">the UDT owner</param>
    /// <param name="typeName">the UDT name</param>
    internal UDTObjectType(string schemaName, string typeName) : base(schemaName, typeName, UDTDbType.Object)
    {
    }

    #endregion

    #region Private Constructor

    /// <summary>
    /// Used by Create and CreatedFromTDS. The base constructor receives the parent and the
    /// attribute index, and no attribute data is parsed here.
    /// </summary>
    private UDTObjectType(OracleConnection conn,
                          UDTNamedType parent, int idx) : base(conn, parent, idx, UDTDbType.Object)
    {
        // do nothing
    }

    #endregion Private Contructor

    #region Constructor (static)

    /// <summary>
    /// Builds the type of an embedded object attribute straight from the parent's descriptor
    /// stream. The new instance consumes its attributes from tds at the current position and can be
    /// forced to a final, instantiable, non-subtype shape; it is then passed to the connection's
    /// parsed-type cache.
    /// </summary>
    internal static UDTObjectType CreatedFromTDS(OracleConnection conn,
                                                 UDTNamedType parent,
                                                 int index, UDTTDSReader tds, 
                                                 bool bEmbedded)
    {
      if (ProviderConfig.m_bTraceLevelPrivate)
        Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Entry | OracleTraceTag.UDT,
                    OracleTraceClassName.UDTObjectType, 
                    OracleTraceFuncName.CreatedFromTDS, "Parent type is {0}", parent.FullTypeName);
      // Declared outside the try so the exit trace in finally can report the child type name, or
      // an empty string when construction or parsing threw.
      UDTObjectType udtObjType = null;
      try
      {
        udtObjType = new UDTObjectType(conn, parent, index);
        // ParseTypeInfo advances the shared tds reader, so the parent continues reading from
        // wherever this call stops.
        udtObjType.ParseTypeInfo(conn, index, tds);
        if (bEmbedded)
        {
          // this is done for embedded object so that
          // when writing out the embedded element, according
          // PL/SQL it should not have type prefix header information
          // since this object is embedded and it is same ty as parent
          udtObjType.m_bIsFinalType = true;
          udtObjType.m_bIsInstantiable = true;
          // With final true and subtype false, NeedsToid reduces to HasVersion. Pickle81Prefix
          // therefore writes no prefix for this embedded value unless m_version is above 1.
          udtObjType.m_bIsSubType = false;
        }
        // add the parsed type to the connection cache
        udtObjType = (UDTObjectType)AddParsedTypeToCache(conn, udtObjType);
        // The object returned by AddParsedTypeToCache is what reaches the caller, and the cast
        // requires that object to be an object type.
        return udtObjType;
      }
      finally
      {
        if (ProviderConfig.m_bTraceLevelPrivate)
          Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Exit | OracleTraceTag.UDT,
                      OracleTraceClassName.UDTObjectType, 
                      OracleTraceFuncName.CreatedFromTDS, "Parent type is {0}.  Child Type is {1}",
                      parent.FullTypeName, (udtObjType != null) ? udtObjType.FullTypeName : string.Empty);
      }
    }

    /// <summary>
    /// Creates an empty shell with no attributes parsed. NumberOfAttributes and the pickling paths
    /// need m_attributeTypes, so the caller must parse or load metadata before using it.
    /// </summary>
    internal static UDTObjectType Create(OracleConnection conn,
                                         UDTNamedType parent, int idx)
    {
      return new UDTObjectType(conn, parent, idx);
    }

    #endregion Constructor (static)

    #region Properties

    internal int NumberOfAttributes
    {
      get
      {
        // Counts parsed attribute types, so it throws a NullReferenceException if read before
        // ParseTypeInfo has filled m_attributeTypes.
        return m_attributeTypes.Length;
      }
    }

    internal override bool IsSupportedAttributeType
    {
      get
      {
        // The result is computed once and memoized in m_bIsSupportedAttribute, with
        // m_bCheckSupportedAttribute as the already-computed flag. The type is supported only if
        // every attribute type is, so one unsupported attribute, however deeply nested, makes the
        // whole type unsupported. A type with no attributes counts as supported.
        if (m_bCheckSupportedAttribute)
        {
          return m_bIsSupportedAttribute;
        }

        int i;
        for (i = 0; i < m_attributeTypes.Length; i++)
        {
          if (!m_attributeTypes[i].IsSupportedAttributeType)
          {
            m_bIsSupportedAttribute = false;
            m_bCheckSupportedAttribute = true;
            return m_bIsSupportedAttribute;
          }
        }
        m_bIsSupportedAttribute = true;
        m_bCheckSupportedAttribute = true;
        return m_bIsSupportedAttribute;
      }
    }

    internal override bool MightHasResource
    {
      get
      {
        // Memoized in the same way as IsSupportedAttributeType, and the loop stops at the first
        // attribute that might hold a resource. A non-final object attribute counts as a resource
        // holder whatever its declared attributes, because the value stored there can belong to
        // another type in the hierarchy. A final object attribute, and any non-object attribute,
        // defer to their own MightHasResource.
        if (m_bCheckResource)
        {
          return m_bHasResource;
        }
        int i;
        for (i = 0; i < m_attributeTypes.Length; i++)
        {
          if (m_attributeTypes[i].UDTTypeCode == UDTDbType.Object)
          {
            if (((UDTObjectType)m_attributeTypes[i]).IsFinalType)
            {
              m_bHasResource = m_attributeTypes[i].MightHasResource;
            }
            else
            {
              m_bHasResource = true;
            }
          }
          else
          {
            m_bHasResource = m_attributeTypes[i].MightHasResource;
          }
          if (m_bHasResource)
          {
            break;
          }
        }
        m_bCheckResource = true;
        return m_bHasResource;
      }
    }

    #endregion Properties

    #region Type Parsing

    /// <summary>
    /// Parses a pickled type descriptor starting at index. The header gives the descriptor's end
    /// offset, its version, the flattened attribute count and a flag byte that sets m_bIsTDSAttr;
    /// for version 3 and later, the final, instantiable and subtype flags come from after the ADT
    /// body. Attribute types are parsed only when they are not already known.
    /// </summary>
    internal UDTTDSReader ParseTDS(OracleConnection conn, byte[] tds, long index)
    {
      // A null or empty descriptor is rejected before any reader is created. The exception carries
      // -7301, while its message text is looked up under -7300.
      if (tds == null || tds.Length == 0)
      {
        Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Error | OracleTraceTag.UDT,
                    OracleTraceClassName.UDTObjectType,
                    OracleTraceFuncName.ParseTDS,
                    string.Format("TDS is null or empty.  Error={0}", (-7301).ToString()));
        throw new OracleException(-7301,
                                  OracleTraceClassName.UDTObjectType.ToString(),
                                  OracleTraceFuncName.ParseTDS.ToString(),
                                  OracleStringResourceManager.GetErrorMesg(-7300, "null"), -1);
      }

      UDTTDSReader tdsReader = new UDTTDSReader(tds, index);
      // The length field is added to the offset reached just after reading it, giving the offset
      // where this descriptor ends. Both the known-attributes exit and the end-of-ADT case below
      // skip to this offset, so the caller resumes after the descriptor.
      long endOfTds = tdsReader.ReadLong() + tdsReader.RelativeOffset;
      tdsReader.CheckNextByte(38);
      m_tdsVersion = tdsReader.ReadByte();
      tdsReader.SkipBytes(2);
      // Overwrites any value that GetMetaData computed from the raw bytes. This count sizes the
      // per-attribute skip in the version 3 branch.
      m_flattenedAttrNum = tdsReader.ReadUB2();
      // Only a byte equal to 255 sets m_bIsTDSAttr. IsXml and IsOpaque require this flag, while
      // IsCollection does not look at it.
      if ((tdsReader.ReadByte() & 255) == 255)
      {
        m_bIsTDSAttr = true;
      }
      else
      {
        m_bIsTDSAttr = false;
      }

      // startOfAdt is recorded before the marker byte and its 2-byte field, so the version 3 flag
      // area below can be addressed relative to it.
      long startOfAdt = tdsReader.RelativeOffset;
      tdsReader.CheckNextByte(41);
      // The 2-byte field after the marker must be zero. Any other value aborts parsing with error
      // -7302 and leaves the attribute list untouched.
      int received = tdsReader.ReadUB2();
      if (received != 0)
      {
        Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Error | OracleTraceTag.UDT,
                    OracleTraceClassName.UDTObjectType,
                    OracleTraceFuncName.ParseTDS,
                    string.Format("Expected value=0, Received={0}, Error={1}",
                                  received.ToString(), (-7302).ToString()));
        throw new OracleException(-7302,
                                  OracleTraceClassName.UDTObjectType.ToString(),
                                  OracleTraceFuncName.ParseTDS.ToString(),
                                  OracleStringResourceManager.GetErrorMesg(-7300, received.ToString()), -1);
      }

      long adtLength = tdsReader.ReadLong();
      // Attribute entries begin right after the ADT length. The flag lookups below jump ahead, so
      // this offset is saved for the rewind before ParseTypeInfo.
      long startOfAttributes = tdsReader.RelativeOffset;
      if (m_tdsVersion >= 3)
      {
        // For version 3 and later, the type flags come after the ADT body: skip to startOfAdt +
        // adtLength + 2, then past one 2-byte entry per flattened attribute. For example,
        // startOfAdt 10, adtLength 30 and 3 flattened attributes put the flag byte at 10 + 30 + 2
        // + 6 = 48.
        tdsReader.SkipTo(startOfAdt + adtLength + 2);
        tdsReader.SkipBytes(2 * m_flattenedAttrNum);
        byte typeFlags = tdsReader.ReadByte();
        // A clear bit 1 means final and instantiable. When the bit is set, the type is non-final
        // and m_bIsInstantiable keeps its previous value rather than being cleared.
        if ((typeFlags & 1) == 0)
        {
          m_bIsFinalType = true;
          m_bIsInstantiable = true;
        }
        else
        {
          m_bIsFinalType = false;
        }

        // Any value other than 1 in the next byte marks a subtype. NeedsToid turns that into a
        // TOID prefix when pickling.
        if (tdsReader.ReadByte() != 1)
        {
          m_bIsSubType = true;
        }
        else
        {
          m_bIsSubType = false;
        }
      }
      else
      {
        // Descriptors older than version 3 carry no hierarchy flags, so the type is treated as
        // final, instantiable and not a subtype. That also means no TOID prefix unless m_version
        // is above 1.
        m_bIsFinalType = true;
        m_bIsInstantiable = true;
        m_bIsSubType = false;
      }

      // attribute types are already known
      if (m_attributeTypes != null)
      {
        // Re-parsing is skipped when attributes were already built, for example by an earlier
        // ParseTDS or CreatedFromTDS call, but the reader still has to end up past the descriptor.
        tdsReader.SkipTo(endOfTds);
        return tdsReader;
      }

      // Rewinds from the flag area to the first attribute entry. The int cast of index is what
      // ParseTypeInfo receives as the attribute index.
      tdsReader.SkipTo(startOfAttributes);
      ParseTypeInfo(conn, (int)index, tdsReader);
      // ParseTypeInfo sets m_endOfAdt only when the last opcode it saw was 42. Otherwise the
      // reader stays where attribute parsing stopped.
      if (m_endOfAdt)
      {
        tdsReader.SkipTo(endOfTds);
      }
      return tdsReader;
    }

    /// <summary>
    /// After GetCommonMetaData, reads the output parameters of getTypeCmd: descriptor bytes,
    /// supertype name, attribute names with their type names and TOIDs, and subtype names. It then
    /// parses the descriptor. Each cursor and LOB parameter is cleared and disposed in a finally
    /// block, so the command no longer holds them after this returns, even on error.
    /// </summary>
    protected override void GetMetaData(OracleConnection conn, OracleCommand getTypeCmd)
    {
      byte[] tds = null;
      GetCommonMetaData(conn, getTypeCmd);

      // type descriptor
      if (getTypeCmd.Parameters[DBMSPICKLER_GETTYPESHAPE_PARAM_TDS].OracleDbType == OracleDbType.LongRaw)
      {
        // A LONG RAW parameter carries the descriptor inline as OracleBinary. Any other type is
        // handled as a BLOB whose whole content is read into memory below.
        tds = ((OracleBinary)getTypeCmd.Parameters[DBMSPICKLER_GETTYPESHAPE_PARAM_TDS].Value).Value;
      }
      else
      {
        OracleBlob tdsBlob = null;
        try
        {
          // The as cast leaves tdsBlob null for any other value type, and tds then stays null.
          tdsBlob = getTypeCmd.Parameters[DBMSPICKLER_GETTYPESHAPE_PARAM_TDS].Value as OracleBlob;
          if (tdsBlob != null && !tdsBlob.IsNull)
          {
            tds = tdsBlob.Value;
          }
        }
        finally
        {
          // The parameter is cleared before the dispose, so the command no longer references the
          // BLOB that is disposed next.
          getTypeCmd.Parameters[DBMSPICKLER_GETTYPESHAPE_PARAM_TDS].Value = null;
          if (tdsBlob != null && !tdsBlob.IsNull)
          {
            tdsBlob.Dispose();
          }
        }
      }

      // super type
      if (getTypeCmd.Parameters[DBMSPICKLER_GETTYPESHAPE_PARAM_SUPERTYPENAME].Value != (object)DBNull.Value &&
          getTypeCmd.Parameters[DBMSPICKLER_GETTYPESHAPE_PARAM_SUPERTYPENAME].Value != null)
      {
        // Owner and name are read as plain strings only when the supertype name is neither DBNull
        // nor null. Types without a supertype keep m_superTypeName null.
        string superTypeOwner = (string)getTypeCmd.Parameters[DBMSPICKLER_GETTYPESHAPE_PARAM_SUPERTYPEOWNER].Value;
        string superTypeName = (string)getTypeCmd.Parameters[DBMSPICKLER_GETTYPESHAPE_PARAM_SUPERTYPENAME].Value;
        m_superTypeName = new UDTSQLName(superTypeOwner, superTypeName);
      }

      // attribute metadata
      OracleRefCursor attrCursor = null;
      OracleDataReader attrReader = null;
      try
      {
        // Attribute rows come from a ref cursor. Column 1 is the attribute name, 3 the type name,
        // 4 the type owner, 5 an optional qualifier put in front of the type name, and 6 the
        // attribute's TOID.
        attrCursor = getTypeCmd.Parameters[DBMSPICKLER_GETTYPESHAPE_PARAM_TYPEMD].Value as OracleRefCursor;
        if (attrCursor != null && !attrCursor.IsNull)
        {
          attrReader = attrCursor.GetDataReader();
          List<string> names = new List<string>();
          List<UDTSQLName> typeNames = new List<UDTSQLName>();
          List<byte[]> toids = new List<byte[]>();

          while (attrReader.Read())
          {
            names.Add(attrReader.GetString(1));

            // The schema falls back to an empty string when column 4 is null.
            string typeSchemaName = string.Empty;
            if (!attrReader.IsDBNull(4))
              typeSchemaName += attrReader.GetString(4);

            // When column 5 is present, it prefixes the type name with a dot. For example, owner
            // "A", column 5 "B" and column 3 "C" give UDTSQLName("A", "B.C"); with column 5 null,
            // the name is just "C".
            string attrTypeName = string.Empty;
            if (!attrReader.IsDBNull(5))
              attrTypeName = attrTypeName + attrReader.GetString(5) + ".";
            attrTypeName += attrReader.GetString(3);

            typeNames.Add(new UDTSQLName(typeSchemaName, attrTypeName));
            toids.Add(attrReader.GetOracleBinary(6).Value);
          }

          // All four arrays are replaced together and indexed by attribute position. When the
          // cursor has no rows, the name map is null, because CreateAttrNameMapping returns null
          // for an empty list.
          m_attributeNames = names.ToArray();
          m_attrNameToIndex = CreateAttrNameMapping(m_attributeNames);
          m_attributeTypeNames = typeNames.ToArray();
          m_attributeTOIDs = toids.ToArray();
        }
      }
      finally
      {
        // As with the descriptor, the parameter is cleared first. The cursor is then disposed
        // before the reader taken from it.
        getTypeCmd.Parameters[DBMSPICKLER_GETTYPESHAPE_PARAM_TYPEMD].Value = null;
        if (attrCursor != null && !attrCursor.IsNull)
        {
          attrCursor.Dispose();
        }
        if (attrReader != null)
        {
          attrReader.Dispose();
        }
      }

      // sub type metadata
      OracleRefCursor subTypeCursor = null;
      OracleDataReader subTypeReader = null;
      try
      {
        subTypeCursor = getTypeCmd.Parameters[DBMSPICKLER_GETTYPESHAPE_PARAM_SUBTYPEMD].Value as OracleRefCursor;
        if (subTypeCursor != null && !subTypeCursor.IsNull)
        {
          // The dictionary is replaced whenever a subtype cursor is present, which drops any
          // subtype objects already resolved into it.
          m_subTypeNames = new Dictionary<string, UDTObjectType>();
          subTypeReader = subTypeCursor.GetDataReader();
          // The first row is a check row, not a subtype. Its column 0 must equal 1, or error -7306
          // is raised naming this type.
          if (subTypeReader != null && subTypeReader.Read())
          {
            if (subTypeReader.GetInt32(0) != 1)
            {
              Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Error | OracleTraceTag.UDT,
                          OracleTraceClassName.UDTObjectType,
                          OracleTraceFuncName.GetMetaData,
                          string.Format("TypeName={0}, Error={1}", FullTypeName, (-7306).ToString()));
              throw new OracleException(-7306,
                                        OracleTraceClassName.UDTObjectType.ToString(),
                                        OracleTraceFuncName.GetMetaData.ToString(),
                                        OracleStringResourceManager.GetErrorMesg(-7300, "'" + FullTypeName + "'"), -1);
            }

            // The remaining rows list subtypes by owner (column 1) and name (column 2). Each is
            // keyed by full type name with a null type object, and Dictionary.Add throws if the
            // same full name appears twice.
            while (subTypeReader.Read())
            {
              string subTypeOwner = subTypeReader.GetString(1);
              string subTypeName = subTypeReader.GetString(2);
              m_subTypeNames.Add(new UDTSQLName(subTypeOwner, subTypeName).FullTypeName, null);
            }
          }
        }
      }
      finally
      {
        getTypeCmd.Parameters[DBMSPICKLER_GETTYPESHAPE_PARAM_SUBTYPEMD].Value = null;
        if (subTypeCursor != null && !subTypeCursor.IsNull)
        {
          subTypeCursor.Dispose();
        }
        if (subTypeReader != null)
        {
          subTypeReader.Dispose();
        }
      }

      // Reads a big-endian 16-bit count from bytes 8 and 9; for example, bytes 0x00 and 0x03 give
      // 3. ParseTDS then reads the header again from offset 0 and replaces this value.
      m_flattenedAttrNum = tds[8] * 256 + tds[9];
      ParseTDS(conn, tds, 0);
    }

    /// <summary>
    /// Reads attribute types one at a time from the shared descriptor reader until GetAttrType
    /// returns null. It then records whether the stop came at the end-of-ADT opcode and publishes
    /// the list in a single assignment. GetAttrType advances the same reader, so this method leaves
    /// it after the last attribute it consumed.
    /// </summary>
    internal override void ParseTypeInfo(OracleConnection conn, int index, UDTTDSReader tdsReader)
    {
      if (ProviderConfig.m_bTraceLevelPrivate)
        Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Entry | OracleTraceTag.UDT,
                    OracleTraceClassName.UDTObjectType,
                    OracleTraceFuncName.ParseTypeInfo, FullTypeName);
      try
      {
        // The initial capacity is only a sizing hint; the list grows for types with more
        // attributes.
        List<UDTBasedType> attrTypes = new List<UDTBasedType>(5);
        UDTBasedType attrType = null;
        while ((attrType = GetAttrType(conn, tdsReader)) != null)
        {
          if (ProviderConfig.m_bTraceLevelPrivate)
            Trace.Write(OracleTraceLevel.Private, OracleTraceTag.UDT,
                        OracleTraceClassName.UDTObjectType,
                        OracleTraceFuncName.ParseTypeInfo,
                        string.Format("Get attribute type for {0} type : Attr TypeName={1}, Attr TypeCode={2}",
                                      FullTypeName, attrType.FullTypeName, attrType.UDTTypeCode.ToString()));
          attrTypes.Add(attrType);
        }

        // When the last opcode read was 42, m_endOfAdt is set. ParseTDS checks it to decide
        // whether to jump to the descriptor's end.
        if (m_parseOpcode == 42)
        {
          m_endOfAdt = true;
        }
        // If GetAttrType throws, this assignment is never reached, so a partly parsed list is not
        // stored in m_attributeTypes.
        m_attributeTypes = attrTypes.ToArray();
      }
      finally
      {
        if (ProviderConfig.m_bTraceLevelPrivate)
          Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Exit | OracleTraceTag.UDT,
                      OracleTraceClassName.UDTObjectType,
                      OracleTraceFuncName.ParseTypeInfo, FullTypeName);
      }
    }

    #endregion Type Parsing

    #region Internal Methods

    /// <summary>
    /// An object type whose only attribute is a collection is treated as a wrapper for that
    /// collection. Unlike IsXml and IsOpaque, this test ignores m_bIsTDSAttr.
    /// </summary>
    internal static bool IsCollection(UDTObjectType udtType)
    {
      if ((udtType.m_attributeTypes != null) &&
          (udtType.m_attributeTypes.Length == 1) &&
          (udtType.m_attributeTypes[0] is UDTCollectionType))
        return true;

      return false;
    }

    /// <summary>
    /// Matches a single-attribute wrapper whose attribute is a UDTUPTType resolving to an opaque
    /// type, and whose descriptor set m_bIsTDSAttr.
    /// </summary>
    internal static bool IsOpaque(UDTObjectType udtType)
    {
      if ((udtType.m_attributeTypes != null) &&
          (udtType.m_attributeTypes.Length == 1) &&
          udtType.m_bIsTDSAttr &&
          (udtType.m_attributeTypes[0] is UDTUPTType) &&
          (((UDTUPTType)udtType.m_attributeTypes[0]).m_actualType is UDTOpaqueType))
        return true;
      return false;
    }

    /// <summary>
    /// Same shape as IsOpaque, but the wrapped actual type must be UDTXmlType.
    /// </summary>
    internal static bool IsXml(UDTObjectType udtType)
    {
      if ((udtType.m_attributeTypes != null) &&
          (udtType.m_attributeTypes.Length == 1) && 
          udtType.m_bIsTDSAttr &&
          (udtType.m_attributeTypes[0] is UDTUPTType) &&
          (((UDTUPTType)udtType.m_attributeTypes[0]).m_actualType is UDTXmlType))
        return true;
      return false;
    }

    /// <summary>
    /// Unwraps single-attribute wrapper types. A collection wrapper returns the collection
    /// attribute with this type's properties copied in, an XML wrapper returns the wrapped XML
    /// type, and an opaque wrapper is converted only when bIsTopLevel is true. For an opaque
    /// wrapper below the top level, udtNamedType stays null and null is returned. Any other object
    /// type is returned unchanged.
    /// </summary>
    internal static UDTNamedType GetUDTNamedType(OracleConnection conn,
                                                 UDTObjectType udtType, bool bIsTopLevel)
    {
      if (IsCollection(udtType) || IsXml(udtType) || IsOpaque(udtType))
      {
        UDTNamedType udtNamedType = null;
        // Each test is evaluated again here to pick the branch, and the order collection, XML,
        // opaque decides which branch runs.
        if (IsCollection(udtType))
        {
          udtNamedType = (UDTNamedType)udtType.m_attributeTypes[0];
          // CopyProperties puts this object type's properties onto the collection attribute type,
          // which is then returned in place of the wrapper.
          udtNamedType.CopyProperties(udtType);
          if (ProviderConfig.m_bTraceLevelPrivate)
            Trace.Write(OracleTraceLevel.Private, OracleTraceTag.UDT,
                              OracleTraceClassName.UDTObjectType, 
                              OracleTraceFuncName.GetUDTNamedType,
                              "{0} Collection type is created from Object Parsed Type", udtType.FullTypeName);
        }
        else if (IsXml(udtType))
        {
          udtNamedType = ((UDTUPTType)udtType.m_attributeTypes[0]).m_actualType;
          if (ProviderConfig.m_bTraceLevelPrivate)
            Trace.Write(OracleTraceLevel.Private, OracleTraceTag.UDT,
                              OracleTraceClassName.UDTObjectType, 
                              OracleTraceFuncName.GetUDTNamedType,
                              "{0} XMLType type is created from Object Parsed Type", udtType.FullTypeName);
        }
        else
        {
          UDTOpaqueType udtOpaqueType = (UDTOpaqueType)((UDTUPTType)udtType.m_attributeTypes[0]).m_actualType;
          // At top level, a type whose full name UDTOpaqueType.IsXml recognises is rebuilt through
          // UDTXmlType.GetUDTXmlType from owner and name. Any other opaque type returns the
          // wrapped opaque type with the properties copied in.
          if (bIsTopLevel)
          {
            // for opaque type at top level
            if (UDTOpaqueType.IsXml(udtType.FullTypeName))
            {
              // get the udt xmltype instance when xmltype is in this UDT
              udtNamedType = UDTXmlType.GetUDTXmlType(conn, udtType.OwnerName, udtType.TypeName);
            }
            else
            {
              udtNamedType = udtOpaqueType;
              udtNamedType.CopyProperties(udtType);
            }
            if (ProviderConfig.m_bTraceLevelPrivate)
              Trace.Write(OracleTraceLevel.Private, OracleTraceTag.UDT,
                              OracleTraceClassName.UDTObjectType, 
                              OracleTraceFuncName.GetUDTNamedType,
                              "{0} Opaque type is created from Object Parsed Type", udtType.FullTypeName);
          }
        }
        return udtNamedType;
      }
      else
        return udtType;
    }

    /// <summary>
    /// Looks up owner and type name in ALL_TYPES by TOID and disposes the reader and command in
    /// finally. If no row matches, or the owner column is null, those parts stay empty strings, so
    /// every call that does not throw returns a UDTSQLName rather than null.
    /// </summary>
    internal static UDTSQLName GetSQLNameFromTOID(OracleConnection conn, byte[] toid)
    {
      if (ProviderConfig.m_bTraceLevelPrivate)
        Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Entry | OracleTraceTag.UDT,
                          OracleTraceClassName.UDTObjectType, 
                          OracleTraceFuncName.GetSQLNameFromTOID, ConvertTOIDToString(toid));
      OracleDataReader reader = null;
      OracleCommand attrCommand = null;
      UDTSQLName typeName = null;
      attrCommand = new OracleCommand(SQL_GetSQLNameFromAllTypeDictByTOID, conn);

      // The TOID is bound as RAW to the single :1 placeholder.
      attrCommand.Parameters.Add("TOID", OracleDbType.Raw, toid, System.Data.ParameterDirection.Input);
      try
      {
        if (ProviderConfig.m_bTraceLevelPrivate)
          Trace.Write(OracleTraceLevel.Private, OracleTraceTag.UDT,
                      OracleTraceClassName.UDTObjectType,
                     OracleTraceFuncName.GetSQLNameFromTOID, "Getting Type name using TOID={0}",
                                             ConvertTOIDToString(toid));

        reader = attrCommand.ExecuteReader();
        string ownerName = string.Empty;
        string attrTypeName = string.Empty;
        if (reader.Read())
        {
          if (!reader.IsDBNull(0))
            ownerName = reader.GetString(0);
          attrTypeName = reader.GetString(1);
        }
        typeName = new UDTSQLName(ownerName, attrTypeName);
        return typeName;
      }
      finally
      {
        if (reader != null)
          reader.Dispose();

        attrCommand.Dispose();

        if (ProviderConfig.m_bTraceLevelPrivate)
          Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Exit | OracleTraceTag.UDT,
                      OracleTraceClassName.UDTObjectType, 
                      OracleTraceFuncName.GetSQLNameFromTOID, "UDT Type name info for {0} TOID is {1}",
                      ConvertTOIDToString(toid), (typeName != null) ? typeName.FullTypeName : string.Empty);
      }
    }

    /// <summary>
    /// Builds the name-to-position map used by GetAttributeIndex, where position i is the
    /// attribute's index in m_attributeTypes. An empty array yields null rather than an empty map.
    /// For example, names {"ID", "NAME"} map ID to 0 and NAME to 1.
    /// </summary>
    internal AttrIndexByName CreateAttrNameMapping(string[] attrNames)
    {
      if (attrNames.Length == 0)
      {
        return null;
      }

      AttrIndexByName hash = new AttrIndexByName();
      int i;
      for (i = 0; i < attrNames.Length; i++)
      {
        hash.Add(attrNames[i], i);
      }
      return hash;
    }

    #endregion Internal Methods

    #region Public Methods

    /// <summary>
    /// Returns the attribute type at attrIndex. DescribeCustomType validates the index against
    /// NumberOfAttributes before calling this.
    /// </summary>
    internal UDTBasedType GetAttributeType(OracleConnection conn, int attrIndex)
    {
      if (m_attributeTypes.Length < attrIndex)
      {
        return null;
      }
      return m_attributeTypes[attrIndex];
    }

    /// <summary>
    /// Retruns the first hit attribute index
    /// </summary>
    internal int GetAttributeIndex(OracleConnection conn, string attrName)
    {
      // Names are loaded from the dictionary on the first lookup. GetAttrNamesAndTypeNames throws
      // when neither the TOID query nor the name query finds attributes.
      if (m_attrNameToIndex == null)
      {
        GetAttrNamesAndTypeNames(conn);
      }

      // A name that is not in the map gives -1, which DescribeCustomType turns into an
      // InvalidOperationException.
      if (m_attrNameToIndex.ContainsKey(attrName))
      {
        return m_attrNameToIndex[attrName];
      }

      return -1;
    }

    /// <summary>
    /// Only a version above 1 makes the pickle prefix carry a version field.
    /// </summary>
    private bool HasVersion()
    {
      return (m_version > 1);
    }

    /// <summary>
    /// HasVersion already implies NeedsToid, so this is true exactly when NeedsToid is. Pickle
    /// passes it to WriteImageHeader.
    /// </summary>
    private bool ShouldHavePrefix()
    {
      return (HasVersion() || NeedsToid());
    }

    /// <summary>
    /// Subtypes, non-final types and versioned types carry their TOID in the image. GetRealInstType
    /// reads it back when the TOID flag is set, to find the concrete type.
    /// </summary>
    private bool NeedsToid()
    {
      return (m_bIsSubType || !m_bIsFinalType || HasVersion());
    }

    /// <summary>
    /// Binds a .NET custom type to this object type. The factory's sample object gives the CLR
    /// type, and each public instance field or property with OracleObjectMappingAttribute is
    /// matched to an attribute by index or by name; the matched attribute type then gets a
    /// CustomTypeCode. Finally, a static property named NullPropertyName is looked up on the type
    /// or its bases, and its value is cached as the null representation.
    /// </summary>
    protected override void DescribeCustomType(object customTypeFactory, OracleConnection conn)
    {
      if (ProviderConfig.m_bTraceLevelPrivate)
        Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Entry | OracleTraceTag.UDT,
                      OracleTraceClassName.UDTObjectType, 
                      OracleTraceFuncName.DescribeCustomType, FullTypeName);
      try
      {
        // get custom type
        try
        {
          // Any failure in the factory, including a cast failure when the factory is not an
          // IOracleCustomTypeFactory, is rethrown as InvalidOperationException with -2901 and the
          // original exception as the inner exception.
          m_customType = ((IOracleCustomTypeFactory)customTypeFactory).CreateObject().GetType();
        }
        catch(Exception e)
        {
          Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Error | OracleTraceTag.UDT,
                       OracleTraceClassName.UDTObjectType, 
                       OracleTraceFuncName.DescribeCustomType,
                       string.Format("TypeName={0}, Error={1}", FullTypeName, (-2901).ToString()));
          throw new InvalidOperationException(OracleStringResourceManager.GetErrorMesg(
          -2901, "'" + FullTypeName + "'"), e);
        }

        // Only public instance members are considered. Methods, events and nested types are
        // skipped by the MemberType test, and only the first mapping attribute on a member is
        // read.
        MemberInfo[] members = m_customType.GetMembers(BindingFlags.Instance | BindingFlags.Public);
        int i;

        for (i = 0; i < members.Length; i++)
        {
          if (members[i].MemberType != MemberTypes.Field &&
              members[i].MemberType != MemberTypes.Property)
          {
            continue;
          }
          object[] attrCustomAttributes = members[i].
            GetCustomAttributes(typeof(OracleObjectMappingAttribute), true);
          if (attrCustomAttributes.Length == 0)
          {
            continue;
          }

          string attrName = String.Empty;
          // An index of -1 means the attribute is given by name instead. The name is resolved
          // through GetAttributeIndex, which can run dictionary queries on first use, and an empty
          // or unknown name is an error.
          int udtIdx = ((OracleObjectMappingAttribute)attrCustomAttributes[0]).m_attrIndex;
          
          if (udtIdx == -1)
          {
            attrName = ((OracleObjectMappingAttribute)attrCustomAttributes[0]).m_attrName;
            if (attrName == null || attrName == "")
              throw new InvalidOperationException(OracleStringResourceManager.GetErrorMesg(
                ResourceStringConstants.CON_STR_INVALID_VALUE,
                m_customType.FullName + "::" + members[i].Name + "::OracleObjectMappingAttribute", attrName));

            int index = GetAttributeIndex(conn, attrName);
            if (index >= 0)
            {
              udtIdx = index;
            }
            else
            {
              throw new InvalidOperationException(OracleStringResourceManager.GetErrorMesg(
                ResourceStringConstants.CON_STR_INVALID_VALUE,
                m_customType.FullName + "::" + members[i].Name + "::OracleObjectMappingAttribute", attrName));
            }
          }
          else
          {
            // An explicit index must lie in 0..NumberOfAttributes-1. For example, with 3
            // attributes, index 3 is rejected.
            if ((udtIdx < 0) || (udtIdx >= NumberOfAttributes))
              throw new InvalidOperationException(OracleStringResourceManager.GetErrorMesg(
                ResourceStringConstants.CON_STR_INVALID_VALUE,
                m_customType.FullName + "::" + members[i].Name + "::OracleObjectMappingAttribute", udtIdx.ToString()));
          }

          // at this point, udtIdx has been identified
          UDTBasedType udtType = GetAttributeType(conn, udtIdx);

          
          // Object and opaque attributes are converted as nested UDTs whatever the member's CLR
          // type is. XML attributes fall through to the CLR-type mapping, like scalar attributes.
          if (udtType.IsUDTType && !udtType.IsXmlType)
          {
            // OracleObject Type or Opaque Type
            udtType.CustomTypeCode = CustomTypeCode.Udt;
            if (ProviderConfig.m_bTraceLevelPrivate)
              Trace.Write(OracleTraceLevel.Private, OracleTraceTag.UDT,
                          OracleTraceClassName.UDTObjectType, 
                          OracleTraceFuncName.DescribeCustomType,
                          "Attribute[{0}] or Attribute[{1}] of {2} type "
                                               + "is UDT type", udtIdx.ToString(), attrName,
                          FullTypeName);
          }
          else
          {
            Type memberType;
            if (members[i].MemberType == MemberTypes.Field)
            {
              memberType = ((FieldInfo)members[i]).FieldType;
            }
            else
            {
              memberType = ((PropertyInfo)members[i]).PropertyType;
            }

            // The lookup key is the member's CLR type name from Type.ToString, such as
            // System.Decimal or System.Nullable`1[System.Int32]. A type with no entry leaves the
            // attribute's CustomTypeCode unchanged.
            if (UDTNamedType.s_mapTypeNameToCustTypeCode.ContainsKey(memberType.ToString()))
            {
              // The code is set on the attribute type object held in m_attributeTypes, so it
              // applies to every value converted through this object type, not only to this
              // member.
              udtType.CustomTypeCode = (CustomTypeCode)UDTNamedType.s_mapTypeNameToCustTypeCode[memberType.ToString()];
              if (ProviderConfig.m_bTraceLevelPrivate)
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.UDT,
                            OracleTraceClassName.UDTObjectType, OracleTraceFuncName.DescribeCustomType,
                            "Attribute[{0}] or Attriute[{1}] of {2} type "
                                                 + "is mapped to {3}", udtIdx.ToString(), attrName,
                            FullTypeName, udtType.CustomTypeCode.ToString());
            }
          }
        }

        // get the null property 
        PropertyInfo nullProperty = m_customType.GetProperty(NullPropertyName);
        // When the type itself lacks the property, the loop walks BaseType upward, skipping
        // System.Object. It stops when a property is found or the chain ends in null.
        if (nullProperty == null)
        {
          // look for the null property in the base types
          Type customBaseType = m_customType;
          do
          {
            customBaseType = customBaseType.BaseType;
            if ((customBaseType != null) && (customBaseType.FullName != "System.Object"))
            {
              nullProperty = customBaseType.GetProperty(NullPropertyName);
            }
          } while ((nullProperty == null) && (customBaseType != null));
        }

        if (nullProperty != null)
        {
          // GetValue with a null target reads a static property, and its value is stored as this
          // type's null representation. If no property is found, m_customTypeNullProperty keeps
          // its previous value.
          m_customTypeNullProperty = nullProperty.GetValue(null, null);
        }
      }
      finally
      {
        if (ProviderConfig.m_bTraceLevelPrivate)
          Trace.Write(OracleTraceLevel.Private, 
                      OracleTraceTag.Exit | OracleTraceTag.UDT,
                      OracleTraceClassName.UDTObjectType, 
                      OracleTraceFuncName.DescribeCustomType, FullTypeName);
      }
    }

    /// <summary>
    /// Decides which concrete type an image holds. Without a prefix, this type is returned. With
    /// one, the prefix length, type byte, optional 16-byte subtype TOID and optional version are
    /// consumed, and the reader moves to the prefix end; a TOBJN or TDS form of type information
    /// raises -7323.
    /// </summary>
    internal UDTObjectType GetRealInstType(OracleConnection conn,
                                           UDTPickleContextReader udtImageReader, byte flags)
    {
      bool hasTypeInfoTOID = false;
      bool hasTypeInfoTOBJN = false;
      bool hasTypeInfoTDS = false;
      bool hasVersion = false;
      long endOfObjInst = 0;
      byte typeData = 0;

      UDTObjectType realType = this;
      if (UDTPickleContextReader.HasPrefix(flags))
      {
        // The length is measured from the position right after it, so adding AbsoluteOffset gives
        // the absolute end of the prefix that SkipTo uses below.
        endOfObjInst = udtImageReader.ReadLength() + udtImageReader.AbsoluteOffset;
        typeData = udtImageReader.ReadByte();

        // Mask 12 selects two bits: 4 means TOID, 8 TOBJN and 12 TDS, while bit 16 flags a version
        // field. For example, typeData 0x15 gives 0x15 & 12 = 4 (TOID) and 0x15 & 16 = 16 (version
        // present), which is the flag byte Pickle81Prefix writes for a versioned type with a TOID.
        byte typeinfo = (byte)(typeData & 12);
        hasTypeInfoTOID = (typeinfo == 4);
        hasTypeInfoTOBJN = (typeinfo == 8);
        hasTypeInfoTDS = (typeinfo == 12);
        hasVersion = (typeData & 16) != 0;

        if (hasTypeInfoTOID)
        {
          // GetSubType returns this type when the TOID is its own; otherwise it resolves the name
          // through the TOID and name caches. The subtype's metadata is loaded here because
          // unpickling the rest of the image needs its attributes.
          byte[] subtypeToid = udtImageReader.ReadBytes(16);
          realType = GetSubType(conn, subtypeToid);
          if (!realType.HasMetaData)
          {
            conn.GetUDTTypeMetaData(realType);
          }
        }

        // The version value is consumed only to move past it; it is not used.
        if (hasVersion)
        {
          // skip version
          udtImageReader.ReadLength();
        }

        if (hasTypeInfoTOBJN || hasTypeInfoTDS)
        {
          Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Error | OracleTraceTag.UDT,
  OracleTraceClassName.UDTObjectType,
  OracleTraceFuncName.GetRealInstType,
  string.Format("HasTypeInfoTOBJN ={0}, HasTypeInfoTDS={1}, Error={2}",
  hasTypeInfoTOBJN, hasTypeInfoTDS, (-7323).ToString()));
          throw new OracleException(-7323,
            OracleTraceClassName.UDTObjectType.ToString(),
            OracleTraceFuncName.GetRealInstType.ToString(),
            OracleStringResourceManager.GetErrorMesg(-7300,
            "'" + FullTypeName + "'"), -1);
        }

        // Skipping to the recorded end also passes any prefix bytes not read above.
        udtImageReader.SkipTo(endOfObjInst);
        Trace.Write(OracleTraceLevel.Private, OracleTraceTag.UDT,
                OracleTraceClassName.UDTObjectType,
                OracleTraceFuncName.GetRealInstType,
                "Based Type: {0}, Derived Type: {1}", FullTypeName, realType.FullTypeName);
      }
      return realType;
    }

    /// <summary>
    /// Unpickles a top-level object image lazily. After checking the header flags and version, it
    /// reads the total image length, resolves the concrete type from the prefix and wraps the
    /// remaining bytes in a UDTPickleObjectInst without parsing the attributes. The reader is left
    /// at origin plus the image length.
    /// </summary>
    internal IUDTPickleNamedInst UnpickleObject(OracleConnection conn, UDTPickleObjectInst pickleObjInst,
                                                            UDTPickleContextReader udtImageReader)
    {

      UDTPickleObjectInst objInst = null;
      UDTObjectType subType = null;

      // origin marks the first header byte, and the image length read below is measured from it.
      long origin = udtImageReader.Offset;
      byte typeFlags = udtImageReader.ReadByte();

      // The flags must show the 81 image format and must not mark a collection image. Either
      // failure stops the read before anything else is consumed.
      if (!UDTPickleContextReader.Is81format(typeFlags))
      {
        Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Error | OracleTraceTag.UDT,
                                    OracleTraceClassName.UDTObjectType,
                                    OracleTraceFuncName.UnpickleObject,
                                    string.Format("Format Flags={0}, TypeName={1}, Error={2}",
                                    typeFlags, FullTypeName, (-7321).ToString()));
        throw new OracleException(-7321,
                                  OracleTraceClassName.UDTObjectType.ToString(),
                                  OracleTraceFuncName.UnpickleObject.ToString(),
                                  OracleStringResourceManager.GetErrorMesg(-7300,
                                  "'" + FullTypeName + "'"), -1);
      }

      if (UDTPickleContextReader.IsCollectionImage_pctx(typeFlags))
      {
        Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Error | OracleTraceTag.UDT,
                                    OracleTraceClassName.UDTObjectType,
                                    OracleTraceFuncName.UnpickleObject,
                                    string.Format("Format Flags={0}, TypeName={1}, Error={2}",
                                    typeFlags, FullTypeName, (-7325).ToString()));
        throw new OracleException(-7325,
                                  OracleTraceClassName.UDTObjectType.ToString(),
                                  OracleTraceFuncName.UnpickleObject.ToString(),
                                  OracleStringResourceManager.GetErrorMesg(-7300,
                                  "'" + FullTypeName + "'"), -1);
      }

      if (!udtImageReader.ReadAndCheckVersion())
      {
         Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Error | OracleTraceTag.UDT,
                                    OracleTraceClassName.UDTObjectType,
                                    OracleTraceFuncName.UnpickleObject,
                                    string.Format("TypeName={0}, Error={1}",
                                    FullTypeName, (-7326).ToString()));
        throw new OracleException(-7326,
                                  OracleTraceClassName.UDTObjectType.ToString(),
                                  OracleTraceFuncName.UnpickleObject.ToString(),
                                  OracleStringResourceManager.GetErrorMesg(-7300,
                                  "'" + FullTypeName + "'"), -1);
      }


      // The image length counts from origin, which is why the final position is origin +
      // endOfObjInst rather than an offset from the current position.
      long endOfObjInst = udtImageReader.ReadLength();

      subType = GetRealInstType(conn, udtImageReader, typeFlags);
      // If GetRealInstType yields null, this type is used instead.
      subType = subType ?? this;

      // An existing instance is reused only if it already belongs to the resolved type, so a
      // subtype image gets a new instance even when one was passed in.
      if (pickleObjInst != null && pickleObjInst.UDTType == subType)
      {
        // The byte count passed is what remains of the image after the header and prefix. For
        // example, origin 100, length 60 and the reader at 112 after the prefix give 60 - 12 = 48
        // bytes starting at 112, when Offset and AbsoluteOffset agree at origin.
        pickleObjInst.InitUDTInstance(conn, udtImageReader.Image, udtImageReader.AbsoluteOffset,
                                      (endOfObjInst - (udtImageReader.AbsoluteOffset - origin)));
        objInst = pickleObjInst;
      }
      else
      {
        objInst = new UDTPickleObjectInst(subType,
                                               udtImageReader.Image,
                                               udtImageReader.AbsoluteOffset,
                                               (endOfObjInst - (udtImageReader.AbsoluteOffset - origin)));
      }
      // Skips past the whole image. The attribute bytes were only recorded in the instance, not
      // parsed.
      udtImageReader.SkipTo((origin + endOfObjInst));
      return objInst;
    }

    /// <summary>
    /// Fills the attribute instances of an object value from the image. The first attribute is
    /// handled separately because the image can encode nested nulls along the chain of first
    /// attributes, with immemb counting how many levels down the null sits. The remaining
    /// attributes go through the three-argument CreateAttrInstance, which for object types reads
    /// each attribute's own flags byte.
    /// </summary>
    private UDTPickleObjectInst UnpickleAttrInst(OracleConnection conn, 
                                                         UDTPickleObjectInst pickleObjInst,
                                                         UDTPickleContextReader udtImageReader, 
                                                         byte len_flags,
                                                         byte immemb)
    {
      int numOfAttribs = m_attributeTypes.Length;

      UDTBasedType attrType = m_attributeTypes[0];

      IUDTPickleInst udtAttrInst = null;
      IUDTPickleInst[] objAttribs;

      if (pickleObjInst != null)
      {
        objAttribs = pickleObjInst.Attributes;
        // A missing array, or one of the wrong length, is replaced with a new one sized to this
        // type's attributes, dropping the old entries.
        if (objAttribs == null || objAttribs.Length != numOfAttribs)
          objAttribs = new IUDTPickleInst[numOfAttribs];
      }
      else
      {
        objAttribs = new IUDTPickleInst[numOfAttribs];
      }

      udtAttrInst = objAttribs[0];

      // immemb 1 means the first attribute itself is the null one. For example, with immemb 2 this
      // type passes 1 to its first attribute's type, whose own first attribute then becomes a null
      // instance.
      if (UDTPickleContextReader.IsImmediatelyEmbeddedNull(len_flags) && immemb == 1)
      {
        udtAttrInst = attrType.CreateNullPickleInstance(udtAttrInst);
      }
      else if (UDTPickleContextReader.IsImmediatelyEmbeddedNull(len_flags))
      {
        // Deeper embedded nulls require the first attribute to be an object type, since it is cast
        // here. The existing first-attribute instance is passed down so it can be reused.
        udtAttrInst = ((UDTObjectType)attrType).UnpickleAttrInst(conn, (UDTPickleObjectInst)udtAttrInst, udtImageReader, len_flags, (byte)(immemb - 1));
      }
      else if (UDTPickleContextReader.IsElementNull(len_flags))
      {
        // When the element itself is null and the first attribute is an object, that attribute is
        // built as an object whose own first attribute is null, and whose remaining attributes are
        // still read from the image. For any other attribute type, a plain null instance is
        // created.
        if (attrType.m_udtDbType == UDTDbType.Object)
        {
          udtAttrInst = ((UDTObjectType)attrType).UnpickleObjAttrInstAsNull(conn, (UDTPickleObjectInst)udtAttrInst,
                                                            udtImageReader, len_flags, immemb);
        }
        else
        {
          udtAttrInst = attrType.CreateNullPickleInstance(udtAttrInst);
        }
      }
      else
      {
        // For a non-null first attribute, the caller has already consumed the flags byte, so the
        // four-argument overload parses the attribute without reading flags again.
        udtAttrInst = attrType.CreateAttrInstance(conn, udtAttrInst, udtImageReader, len_flags);
      }

      objAttribs[0] = udtAttrInst;
      for (int i = 1; i < numOfAttribs; i++)
      {
        attrType = m_attributeTypes[i];
        IUDTPickleInst oldUdtAttrInst = objAttribs[i];

        // Attributes after the first are parsed through the three-argument overload, which reads
        // their own flags from the image.
        objAttribs[i] = attrType.CreateAttrInstance(conn, oldUdtAttrInst, udtImageReader);

      }
      // Reusing the passed instance keeps the caller's reference valid. Otherwise, a new instance
      // bound to this type is returned.
      if (pickleObjInst != null)
      {
        pickleObjInst.InitializeAttributes(objAttribs);
        return pickleObjInst;
      }
      return new UDTPickleObjectInst(this, objAttribs);
    }


     

    /// <summary>
    /// Builds an object attribute whose first attribute is null. The recursion follows the chain
    /// while first attributes are object types and ends in a null instance of the first non-object
    /// attribute; at each level, the remaining attributes are parsed from the image. For example,
    /// for A(B(x, y), z) with x scalar, x becomes null, then y and z are read.
    /// </summary>
    private UDTPickleObjectInst UnpickleObjAttrInstAsNull(OracleConnection conn,
                                                                 UDTPickleObjectInst pickleObjInst,
                                                                 UDTPickleContextReader udtImageReader,
                                                                 byte lenFlags, byte immemb)
    {
      int numOfAttribs = m_attributeTypes.Length;
      IUDTPickleInst[] objAttribs;

      if (pickleObjInst != null)
      {
        objAttribs = pickleObjInst.Attributes;
        if (objAttribs == null || objAttribs.Length != numOfAttribs)
          objAttribs = new IUDTPickleInst[numOfAttribs];
      }
      else
        objAttribs = new IUDTPickleInst[numOfAttribs];

      int i = 0;
      UDTBasedType attrType = m_attributeTypes[i];
      IUDTPickleInst udtAttrInst = objAttribs[i];

      if (attrType.m_udtDbType == UDTDbType.Object)
      {
        objAttribs[i++] = ((UDTObjectType)attrType).UnpickleObjAttrInstAsNull(conn, (UDTPickleObjectInst)udtAttrInst,
                                                          udtImageReader, lenFlags, immemb);
      }

      else
      {
        objAttribs[i++] = attrType.CreateNullPickleInstance(udtAttrInst);
      }

      while (i < numOfAttribs)
      {
        attrType = m_attributeTypes[i];
        udtAttrInst = objAttribs[i];
        objAttribs[i] = attrType.CreateAttrInstance(conn, udtAttrInst, udtImageReader);
        i++;
      }

      if (pickleObjInst != null)
      {
        pickleObjInst.InitializeAttributes(objAttribs);
        return pickleObjInst;
      }

      return new UDTPickleObjectInst(this, objAttribs);
    }


    #region Pickling functions
    /// <summary>
    /// Writes the 81 prefix only when ShouldHavePrefix is true, and returns the bytes written, or
    /// 0. The flag byte starts at 1, gains 4 when a TOID follows and 16 when a version follows, and
    /// dataLength counts the flag byte plus those fields. For example, a non-final type with a
    /// 16-byte TOID and version 1 writes length 17 and flag 5; with version 300, it writes length
    /// 22 and flag 21.
    /// </summary>
    protected int Pickle81Prefix(UDTPickleContextWriter context)
    {
      if (ShouldHavePrefix())
      {
        int udtData = 1;
        int dataLength = 1;

        // we must write TOID
        if (NeedsToid())
        {
          dataLength += m_toid.Length;
          udtData |= 4;
        }
        if (HasVersion())
        {
          udtData |= 16;
          // Versions above 245 use the long length form, counted as 5 bytes; smaller ones are
          // written as 2 bytes with WriteSB2. These counts must match what WriteLength and
          // WriteSB2 emit, since dataLength is written before the data.
          if (m_version > 245)
            dataLength += 5;
          else
            dataLength += 2;
        }

        // The length written covers the flag byte and the fields after it, not the length field
        // itself.
        int bytesWritten = context.WriteLength(dataLength);
        bytesWritten += context.WriteData((byte)udtData);

        if (NeedsToid())
        {
          bytesWritten += context.WriteData(m_toid);
        }
        if (HasVersion())
        {
          if (m_version > 245)
          {
            bytesWritten += context.WriteLength(m_version);
          }
          else
          {
            bytesWritten += context.WriteSB2(m_version);
          }
        }
        return bytesWritten;
      }
      return 0;
    }

    /// <summary>
    /// Writes the attribute values of data in order. If the first attribute is an object type, it
    /// is written inline by recursing with depth + 1. A null first object is written as an
    /// immediately embedded null carrying depth, or as an atomic null at depth 0. For example, for
    /// A whose first attribute B holds a null first object C, A runs at depth 0, B at depth 1, and
    /// C is written as embedded null 1.
    /// </summary>
    private int PickleObjectAttributes(OracleConnection conn, UDTPickleContextWriter ctx,
                                       IUDTCustomInst data, int depth)
    {
      int bytesWritten = 0;

      // The cast requires data to be a UDTObjectInst. When m_attributes is null, every attribute
      // is written as null.
      IUDTCustomInst[] attrInst = ((UDTObjectInst)data).m_attributes;
      int numAttrs = m_attributeTypes.Length;
      UDTBasedType attrType = m_attributeTypes[0];

      int i = 0;
      IUDTCustomInst attrValue = null;

      // A null or empty attribute array makes the first value null.
      if (attrInst == null || attrInst.Length < 1)
      {
        attrValue = null;
      }
      else
      {
        attrValue = attrInst[0];
      }
      // Only an object first attribute gets the inline or embedded-null treatment. Otherwise i
      // stays 0, and the general loop writes the first attribute too.
      if (attrType.UDTTypeCode == UDTDbType.Object)
      {
        i = 1;
        if (attrValue == null)
        {
          if (depth > 0)
          {
            bytesWritten += ctx.WriteImmediatelyEmbeddedElementNull((byte)depth);
          }
          else
          {
            bytesWritten += ctx.WriteAtomicNull();
          }
        }
        else
        {
          // The value's own UDTType, not the declared attribute type, drives the recursion for the
          // first attribute.
          UDTObjectType subUdtType = (UDTObjectType)attrValue.UDTType;
          bytesWritten += subUdtType.PickleObjectAttributes(conn, ctx, attrValue, depth + 1);
        }
      }

      while (i < numAttrs)
      {
        if (attrInst == null || attrInst.Length < i)
        {
          attrValue = null;
        }
        else
        {
          attrValue = attrInst[i];
        }

        attrType = m_attributeTypes[i];

        // pickled both null and nonnull attribues now in 1 byte bitmap align
        if ((attrValue == null) || attrValue.IsNull)
        {
          // write null bitmap
          bytesWritten += attrType.PickleNull(ctx);
        }
        else if (attrType.UDTTypeCode == UDTDbType.Object)
        {
          // Later object attributes are also written inline, starting at depth 1, but through the
          // declared attribute type rather than the value's type.
          bytesWritten += ((UDTObjectType)attrType).
                               PickleObjectAttributes(conn,
                                                      ctx, attrValue, 1);
        }
        else
        {
          bytesWritten += attrType.Pickle(conn, ctx, attrValue);
        }
        i++;
      }
      return bytesWritten;
    }
    #endregion Pickling functions

    /// <summary>
    /// A null object is written as an atomic null, without the image header or prefix.
    /// </summary>
    internal override int PickleNull(UDTPickleContextWriter ctx)
    {
      return ctx.WriteAtomicNull();
    }

    /// <summary>
    /// When objInst's runtime type is exactly this type, writes a complete image: header, optional
    /// prefix and attributes, then the length is patched at the start offset plus 2. When the
    /// runtime type is a registered subtype, the subtype pickles the value itself. Any other type
    /// raises ArgumentException with -2901.
    /// </summary>
    internal override int Pickle(OracleConnection conn, UDTPickleContextWriter pickleCtxWriter, IUDTCustomInst objInst)
    {
      UDTObjectType runtimeType = (UDTObjectType)objInst.UDTType;
      
      if (objInst.IsNull)
      {
        return PickleNull(pickleCtxWriter);
      }

      if (runtimeType == this)
      {
        // The image length field lies 2 bytes after the current offset, so that position is
        // remembered before the header is written. The bytesWritten value patched in covers the
        // header, prefix and attributes.
        int originOffset = (int)pickleCtxWriter.Offset + 2;
        int bytesWritten = 0;

        // write image header without length
        bytesWritten += pickleCtxWriter.WriteImageHeader(ShouldHavePrefix());

        // write 81 pickle header
        bytesWritten += Pickle81Prefix(pickleCtxWriter);

        // pickle attributes
        bytesWritten += PickleObjectAttributes(conn, pickleCtxWriter, objInst, 0);

        // 2 byte after flags represent actual length of udt image
        // except atomic null
        pickleCtxWriter.PatchImageLen(originOffset, bytesWritten);
        return bytesWritten;
      }

      // IsSubType can query ALL_TYPES on first use to load the subtype names.
      if (IsSubType(conn, runtimeType.FullTypeName))
      {
        return runtimeType.Pickle(conn, pickleCtxWriter, objInst);
      }

      throw new ArgumentException(OracleStringResourceManager.GetErrorMesg(
            -2901,
            "'" + FullTypeName + "'"));
    }

    /// <summary>
    /// Loads metadata if it is missing, so the image's prefix and attributes can be interpreted,
    /// then unpickles a top-level object image. pickleObjInst must be a UDTPickleObjectInst or
    /// null.
    /// </summary>
    internal override IUDTPickleNamedInst CreateUDTInstance(OracleConnection conn,
                          IUDTPickleNamedInst pickleObjInst, UDTPickleContextReader udtImageReader)
    {
      if (ProviderConfig.m_bTraceLevelPrivate)
        Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Entry | OracleTraceTag.UDT,
                    OracleTraceClassName.UDTObjectType, 
                    OracleTraceFuncName.CreateUDTInstance, FullTypeName);
      try
      {
        if (!HasMetaData)
        {
          conn.GetUDTTypeMetaData(this);
        }
        return UnpickleObject(conn, (UDTPickleObjectInst)pickleObjInst, udtImageReader);
      }
      finally
      {
        if (ProviderConfig.m_bTraceLevelPrivate)
          Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Exit | OracleTraceTag.UDT,
                      OracleTraceClassName.UDTObjectType, 
                      OracleTraceFuncName.CreateUDTInstance, FullTypeName);
      }
    }

    /// <summary>
    /// Converts an application object into an attribute-state instance. The object's CLR type must
    /// equal the custom type of this type or, for a non-final type, of a subtype found by UDT name;
    /// anything else raises ArgumentException with -2901. The chosen type is described before
    /// FromCustomObject copies the values.
    /// </summary>
    internal override IUDTCustomNamedInst CreateUDTInstance(OracleConnection conn, IOracleCustomType customObj)
    {
      Type customType = GetCustomType(conn);
      UDTObjectType udtType = null;

      if (customObj.GetType() == customType)
      {
        udtType = this;
      }
      else
      {
        if (m_bIsFinalType)
        {
          throw new ArgumentException(OracleStringResourceManager.GetErrorMesg(
            -2901,
            "'" + FullTypeName + "'"));
        }

        // The subtype is found from the custom object's mapped UDT name, and that subtype's custom
        // type must match exactly. A class mapped to a subtype name but of another CLR type is
        // rejected.
        udtType = GetSubType(conn, customObj);
        if (udtType == null)
        {
          throw new ArgumentException(OracleStringResourceManager.GetErrorMesg(
            -2901,
            "'" + FullTypeName + "'"));
        }

        customType = udtType.GetCustomType(conn);
        if (customObj.GetType() != customType)
        {
          throw new ArgumentException(OracleStringResourceManager.GetErrorMesg(
            -2901,
            "'" + udtType.FullTypeName + "'"));
        }
      }

      // DescribeCustomType runs on the chosen type, which can be a subtype, so the CustomTypeCodes
      // are set for the class actually being converted.
      udtType.DescribeCustomType(conn);
      UDTObjectInst objInst = new UDTObjectInst(udtType);
      customObj.FromCustomObject(conn, objInst);
      // The state is set only after FromCustomObject has filled the attributes.
      objInst.SetState(UDTState.Attributes);
      return objInst;
    }

    /// <summary>
    /// Parses an object attribute from an image. It reads the flags byte and returns a null
    /// instance for an atomic null, reads the extra depth byte for an immediately embedded null,
    /// and otherwise passes control to UnpickleAttrInst.
    /// </summary>
    internal override IUDTPickleInst CreateAttrInstance(OracleConnection conn,
          IUDTPickleInst pickleObjInst, UDTPickleContextReader udtImageReader)
    {
      if (ProviderConfig.m_bTraceLevelPrivate)
        Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Entry | OracleTraceTag.UDT,
                    OracleTraceClassName.UDTObjectType,
                    OracleTraceFuncName.CreateAttrInstance, FullTypeName);
      try
      {
        byte lenFlags = udtImageReader.ReadByte();
        byte immemb = 0;


        if (UDTPickleContextReader.IsAtomicNull(lenFlags))
        {
          return CreateNullPickleInstance(pickleObjInst);
        }

        if (UDTPickleContextReader.IsImmediatelyEmbeddedNull(lenFlags))
        {
          // The byte after an embedded-null flag is the nesting depth that UnpickleAttrInst
          // receives as immemb.
          immemb = udtImageReader.ReadByte();
        }

        return UnpickleAttrInst(conn, (UDTPickleObjectInst)pickleObjInst, udtImageReader, lenFlags, immemb);
      }
      finally
      {
        if (ProviderConfig.m_bTraceLevelPrivate)
          Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Exit | OracleTraceTag.UDT,
                      OracleTraceClassName.UDTObjectType, 
                      OracleTraceFuncName.CreateAttrInstance, FullTypeName);
      }
    }
    /// <summary>
    /// Used when the caller has already read the flags byte, as UnpickleAttrInst does for a
    /// non-null first attribute. immemb is passed as 0 because no depth byte was read.
    /// </summary>
    internal override IUDTPickleInst CreateAttrInstance(OracleConnection conn,
            IUDTPickleInst pickleObjInst, UDTPickleContextReader udtImageReader, byte lenFlags)
    {
      if (ProviderConfig.m_bTraceLevelPrivate)
        Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Entry | OracleTraceTag.UDT,
                    OracleTraceClassName.UDTObjectType, 
                    OracleTraceFuncName.CreateAttrInstance, FullTypeName);

      try
      {
        return UnpickleAttrInst(conn, (UDTPickleObjectInst)pickleObjInst, udtImageReader,
                                lenFlags, 0);
      }
      finally
      {
        if (ProviderConfig.m_bTraceLevelPrivate)
          Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Exit | OracleTraceTag.UDT,
                      OracleTraceClassName.UDTObjectType,
                      OracleTraceFuncName.CreateAttrInstance, FullTypeName);
      }
    }

    /// <summary>
    /// Returns a null custom instance for null values. Otherwise it requires an IOracleCustomType
    /// and converts it through CreateUDTInstance, which also checks the subtype relation.
    /// </summary>
    internal override IUDTCustomInst CreateAttrInstance(OracleConnection conn, int attrIndex, object attrValue,
                                                        object udtStatusArray)
    {
      if (IsNullCustomValue(conn, attrIndex, attrValue, udtStatusArray))
        return CreateNullCustomInstance();

      if (!(attrValue is IOracleCustomType))
      {
        throw new ArgumentException(OracleStringResourceManager.GetErrorMesg(
          -2903,
          "'" + attrValue.GetType().FullName + "'", "'" + FullTypeName + "'"));
      }

      return CreateUDTInstance(conn, (IOracleCustomType)attrValue);
    }

    /// <summary>
    /// Reuses pickleInst by reinitializing it as null only when it already belongs to this type. A
    /// null or differently typed instance is replaced with a new one.
    /// </summary>
    internal override IUDTPickleInst CreateNullPickleInstance(IUDTPickleInst pickleInst)
    {
      if (pickleInst != null)
      {
        if (pickleInst.UDTType == this)
        {
          pickleInst.InitializePickleNull();
          return pickleInst;
        }
        else
        {
          return new UDTPickleObjectInst(this);
        }
      }
      return new UDTPickleObjectInst(this);
    }

    /// <summary>
    /// Describes the custom type, creates an application object and lets it copy the values from
    /// udtInst. A null object from CreateCustomObject becomes InvalidOperationException. Every
    /// exception, including that one, is logged by HandleError and rethrown with its original
    /// stack.
    /// </summary>
    internal override object GetCustomValue(OracleConnection conn, CustomTypeCode customTypeCode,
                                            IUDTPickleInst udtInst)
    {
      if (ProviderConfig.m_bTraceLevelPrivate)
        Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Entry | OracleTraceTag.UDT,
                    OracleTraceClassName.UDTObjectType, 
                    OracleTraceFuncName.GetCustomValue, FullTypeName);

      try
      {
        DescribeCustomType(conn);
        IOracleCustomType customObj = CreateCustomObject(conn);
        // object can be null when custom type creation has failed
        if (customObj != null)
          customObj.ToCustomObject(conn, udtInst);
        else
          throw new InvalidOperationException(
            OracleStringResourceManager.GetErrorMesg(-2901,
                                                      "'" + FullTypeName + "'"));
        return customObj;
      }
      catch (Exception e)
      {
        OracleException.HandleError(OracleTraceLevel.Private, OracleTraceTag.Error,
                                    OracleTraceClassName.UDTObjectType, OracleTraceFuncName.GetCustomValue, e, null);
        throw;
      }
      finally
      {
        if (ProviderConfig.m_bTraceLevelPrivate)
          Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Exit | OracleTraceTag.UDT,
                      OracleTraceClassName.UDTObjectType, 
                      OracleTraceFuncName.GetCustomValue, FullTypeName);
      }
    }

    /// <summary>
    /// Beyond the base null check, a value that implements INullable reports its own null state
    /// without a type check. Any other IOracleCustomType must match this type or a subtype, and
    /// values that are not IOracleCustomType are rejected with -2903.
    /// </summary>
    internal override bool IsNullCustomValue(OracleConnection conn, int attrIndex, object value, object udtStatusArray)
    {
      if (base.IsNullCustomValue(conn, attrIndex, value, udtStatusArray))
        return true;

      if (value is IOracleCustomType)
      {
        if (value is INullable)
          return ((INullable)value).IsNull;

        if (!CheckType(conn, (IOracleCustomType)value))
        {
          throw new ArgumentException(OracleStringResourceManager.GetErrorMesg(
            -2901,
            "'" + FullTypeName + "'"));
        }
      }
      else
      {
        throw new ArgumentException(OracleStringResourceManager.GetErrorMesg(
          -2903,
          "'" + value.GetType().FullName + "'", "'" + FullTypeName + "'"));
      }
      return false;
    }

    #region Json Handlers

    /// <summary>
    /// Writes each attribute as a named JSON member, pairing position i of the instance's
    /// attributes with m_attributeNames[i]. PopulateAttrInstances first parses the attributes from
    /// the pickled image.
    /// </summary>
    internal void WriteJsonAttributes(OracleConnection conn, Utf8JsonWriter writer, UDTPickleObjectInst objInst)
    {
      // Loads attribute names once. If that fails, it throws before any attribute member is
      // written.
      GetAttrNamesAndTypeNames(conn);
      objInst.PopulateAttrInstances(conn);

      IUDTPickleInst[] attrInsts = objInst.Attributes;
      for (int i = 0; i < attrInsts.Length; i++)
      {
        attrInsts[i].WriteJson(conn, writer, m_attributeNames[i]);
      }
    }


    /// <summary>
    /// Named form: writes the object as a property called name, for use inside an enclosing JSON
    /// object.
    /// </summary>
    internal override void WriteJson(OracleConnection conn, Utf8JsonWriter writer, string name, IUDTPickleInst udtInst)
    {
      UDTPickleObjectInst objInst = (UDTPickleObjectInst)udtInst;
      // Metadata is fetched here only when it is missing, as in CreateUDTInstance.
      // WriteJsonAttributes then loads the attribute names.
      if (!this.HasMetaData) 
        conn.GetUDTTypeMetaData(this);

      writer.WriteStartObject(name);
      WriteJsonAttributes(conn, writer, objInst);

      writer.WriteEndObject();
    }

    /// <summary>
    /// Unnamed form, for use as an array element or a top-level value; otherwise the same as the
    /// named overload.
    /// </summary>
    internal override void WriteJson(OracleConnection conn, Utf8JsonWriter writer, IUDTPickleInst udtInst)
    {
      UDTPickleObjectInst objInst = (UDTPickleObjectInst)udtInst;
      if (!HasMetaData)
        conn.GetUDTTypeMetaData(this);
      
      writer.WriteStartObject();

      WriteJsonAttributes(conn, writer, objInst);

      writer.WriteEndObject();
    }

    #endregion


    #endregion Public Methods

    #region Private Methods
    /// <summary>
    /// Accepts an exact CLR type match with this type's custom type, or an object whose class maps
    /// to a UDT name listed among the subtypes.
    /// </summary>
    private bool CheckType(OracleConnection conn, IOracleCustomType customObj)
    {
      if (customObj.GetType() == GetCustomType(conn))
      {
        return true;
      }
      return IsSubType(conn, customObj);
    }

    #endregion Private Methods

    #region Subtype Related Methods
    /// <summary>
    /// For non-final types, fills m_subTypeNames once per type object by querying ALL_TYPES for
    /// direct subtypes of this owner and name, under m_metaDataLock with a double-checked flag.
    /// Existing keys are kept, so type objects that GetSubType has already resolved survive. Final
    /// types are skipped entirely.
    /// </summary>
    internal void GetSubTypeNames(OracleConnection conn)
    {
      if (m_bIsFinalType == false)
      {
        // if m_bIsFinalType is true, there are no sub types
        // if m_bIsFinalType is false and m_bGetSubTypeNames is true
        // we don't need to get subtypenames
        if (!m_bGetSubTypeNames)
        {
          lock (m_metaDataLock)
          {
            if (!m_bGetSubTypeNames)
            {
              if (m_subTypeNames == null)
              {
                m_subTypeNames = new Dictionary<string, UDTObjectType>();
              }

              OracleDataReader reader = null;
              OracleCommand cmd = null;

              // query ALL_TYPES for subtypes querying for the typename
              cmd = new OracleCommand(SQL_GetSubTypesFromAllTypeDict, conn);

              // Parameters are added in placeholder order: the name for :1 and the owner for :2.
              cmd.Parameters.Add("TYPE_NAME", OracleDbType.Varchar2,
                                       m_sqlName.TypeName, System.Data.ParameterDirection.Input);
              cmd.Parameters.Add("OWNER_NAME", OracleDbType.Varchar2,
                                       m_sqlName.SchemaName, System.Data.ParameterDirection.Input);

              try
              {
                if (ProviderConfig.m_bTraceLevelPrivate)
                  Trace.Write(OracleTraceLevel.Private, OracleTraceTag.UDT,
                              OracleTraceClassName.UDTObjectType, 
                              OracleTraceFuncName.GetSubTypeNames, "Getting sub type names info for {0}", FullTypeName);

                reader = cmd.ExecuteReader();
                string attrSchemaName = string.Empty;
                string attrTypeName = string.Empty;

                while (reader.Read())
                {
                  if (!reader.IsDBNull(0))
                    attrSchemaName = reader.GetString(0);
                  attrTypeName = reader.GetString(1);

                  // Keys are built with UDTSQLName.GetFullTypeName, while IsSubType and GetSubType
                  // look up FullTypeName strings, so both must produce the same format.
                  string fullTypeName = UDTSQLName.GetFullTypeName(attrSchemaName, attrTypeName);

                  if (!m_subTypeNames.ContainsKey(fullTypeName))
                      m_subTypeNames.Add(fullTypeName, null);
                   
                  if (ProviderConfig.m_bTraceLevelPrivate)
                    Trace.Write(OracleTraceLevel.Private, OracleTraceTag.UDT,
                                OracleTraceClassName.UDTObjectType, 
                                OracleTraceFuncName.GetSubTypeNames,
                                "Sub type name of {0} is {1}", FullTypeName, fullTypeName);
                }
                m_bGetSubTypeNames = true;
              }
              finally
              {
                if (reader != null)
                  reader.Dispose();
                cmd.Dispose();
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// True only for names that the dictionary query or GetSubType put into the map; the lookup is
    /// by exact full-name key.
    /// </summary>
    internal bool IsSubType(OracleConnection conn, string fullTypeName)
    {
      GetSubTypeNames(conn);
      if (m_subTypeNames.ContainsKey(fullTypeName))
        return true;

      return false;
    }

    /// <summary>
    /// Before the lookup, the object's CLR class name is mapped to a UDT name for this data source
    /// through OracleUdt.GetUdtName.
    /// </summary>
    internal bool IsSubType(OracleConnection conn, IOracleCustomType customObj)
    {
      GetSubTypeNames(conn);
      string fullTypeName = OracleUdt.GetUdtName(customObj.GetType().FullName,
                                                          conn.DataSource);

      return m_subTypeNames.ContainsKey(fullTypeName);

    }

    /// <summary>
    /// Resolves a subtype name from its TOID and caches the result per TOID string. Creating the
    /// dictionary and inserting into it both use double-checked locking on m_metaDataLock. The name
    /// itself comes from the connection's TOID cache, and a null result is cached as well.
    /// </summary>
    internal UDTSQLName GetSubTypeName(OracleConnection conn, byte[] toid)
    {
      UDTSQLName subTypeName = null;
      if (m_subTypeTOIDs == null)
      {
        lock (m_metaDataLock)
        {
          if (m_subTypeTOIDs == null)
          {
            m_subTypeTOIDs = new Dictionary<string, UDTSQLName>();
          }
        }
      }
      // The string form of the TOID is the cache key, so equal TOID bytes share one entry.
      string subTypeTOID = ConvertTOIDToString(toid);
      if (!m_subTypeTOIDs.ContainsKey(subTypeTOID))
      {
        lock (m_metaDataLock)
        {
          if (!m_subTypeTOIDs.ContainsKey(subTypeTOID))
          {

            // TOID does not exist in the cache
            // try to see if we can find the type dictionary or index customer
            // bug 6192257
            subTypeName = conn.GetUDTSQLNameFromCache(toid);
            m_subTypeTOIDs.Add(subTypeTOID, subTypeName);
          }
        }
      }
      return m_subTypeTOIDs[subTypeTOID];
    }

    internal UDTObjectType GetSubType(OracleConnection conn, byte[] toid)
    {
      // toid is not null

      if (!HasMetaData)
      {
        // this is necessary
        conn.GetUDTTypeMetaData(this);
      }
      string baseTOIDStr = ConvertTOIDToString(m_toid);
      string subTOIDStr = ConvertTOIDToString(toid);
      // TOIDs are compared as strings from ConvertTOIDToString with ignoreCase true, so text that
      // differs only in letter case still matches and returns this type.
      if (String.Compare(baseTOIDStr, subTOIDStr, true) == 0)
      {
        return this;
      }

      UDTSQLName subTypeName = GetSubTypeName(conn, toid);
      return GetSubType(conn, subTypeName);
    }

    /// <summary>
    /// Resolves a subtype object by name through the connection's type cache and stores it in
    /// m_subTypeNames, replacing any null placeholder left by GetSubTypeNames or GetMetaData. The
    /// result is null if the cache returns none, and a null entry is tried again on the next call.
    /// </summary>
    internal UDTObjectType GetSubType(OracleConnection conn, UDTSQLName subTypeName)
    {
      UDTObjectType subType = null;

      if (m_subTypeNames == null)
      {
        lock (m_metaDataLock)
        {
          if (m_subTypeNames == null)
          {
            m_subTypeNames = new Dictionary<string, UDTObjectType>();
          }

        }
      }

      string fullTypeName = subTypeName.FullTypeName;
      // A present key with a null value is treated like a missing one.
      if (!m_subTypeNames.ContainsKey(fullTypeName) || m_subTypeNames[fullTypeName] == null)
      {
        lock (m_metaDataLock)
        {
          if (!m_subTypeNames.ContainsKey(fullTypeName) || m_subTypeNames[fullTypeName] == null)
          {

            // TOID does not exist in the cache
            // try to see if we can find the type dictionary or index customer
            // bug 6192257
            subType = (UDTObjectType)conn.GetUDTTypeFromCache(subTypeName.SchemaName,
              subTypeName.TypeName);

            // Add is used for new names and the indexer for placeholders, since Add throws on an
            // existing key.
            if (!m_subTypeNames.ContainsKey(fullTypeName))
              m_subTypeNames.Add(fullTypeName, subType);
            else
              m_subTypeNames[fullTypeName] = subType;
          }
        }
      }
      return m_subTypeNames[fullTypeName];
    }

    /// <summary>
    /// Maps the custom object's class to a full UDT name, splits it into schema and type with
    /// GetSQLName, and resolves it like any other subtype name.
    /// </summary>
    internal UDTObjectType GetSubType(OracleConnection conn, IOracleCustomType customObj)
    {
      string fullTypeName = OracleUdt.GetUdtName(customObj.GetType().FullName,
                                                          conn.DataSource);
      string schemaName;
      string typename;
      UDTSQLName.GetSQLName(conn, fullTypeName, out schemaName, out typename, false);
      return GetSubType(conn, new UDTSQLName(schemaName, typename));
    }

    #endregion Subtype Related Methods

    #region Attribute Related Methods
    /// <summary>
    /// Replaces m_attributeNames, m_attrNameToIndex and m_attributeTypeNames from a dictionary
    /// result with columns 1 name, 2 type name and 3 type owner. Returns true only if at least one
    /// row was read. A null reader or an empty result still overwrites the arrays with empty ones
    /// and sets the map to null.
    /// </summary>
    private bool GetAttrNamesAndTypeNames(OracleDataReader attributes)
    {
      bool retValue = false;
      List<string> names = new List<string>();
      List<UDTSQLName> typeNames = new List<UDTSQLName>();

      string typeSchemaName = string.Empty;
      string attrTypeName = string.Empty;

      if (attributes != null)
      {
        while (attributes.Read())
        {
          names.Add(attributes.GetString(1));
          attrTypeName = attributes.GetString(2);
          if (!attributes.IsDBNull(3))
            typeSchemaName = attributes.GetString(3);
          typeNames.Add(new UDTSQLName(typeSchemaName, attrTypeName));
          retValue = true;
        }
      }

      m_attributeNames = names.ToArray();
      m_attrNameToIndex = CreateAttrNameMapping(m_attributeNames);
      m_attributeTypeNames = typeNames.ToArray();
      return retValue;
    }

    /// <summary>
    /// Finds attribute names by type name, trying dictionary queries in a fixed order until one
    /// returns rows. For the current owner, the states run CURRENT_USER,
    /// OTHER_USER_CURRENT_SYNONYM, CURRENT_USER_CURRENT_SYNONYM, CURRENT_USER_PUBLIC_SYNONYM,
    /// OTHER_USER_ALL_SYNONYM, OTHER_USER_PUBLIC_SYNONYM; for another owner, OTHER_USER,
    /// OTHER_USER_ALL_SYNONYM, OTHER_USER_PUBLIC_SYNONYM. An exception ends the search and is only
    /// traced, so the caller gets the result value held at that moment.
    /// </summary>
    private bool GetAttrNamesAndTypeNamesUsingSQLName(OracleConnection conn)
    {
      if (ProviderConfig.m_bTraceLevelPrivate)
        Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Entry | OracleTraceTag.UDT,
                    OracleTraceClassName.UDTObjectType,
                    OracleTraceFuncName.GetAttrNamesAndTypeNamesUsingSQLName, 
                    "{0} Object in {1} schema", this.FullTypeName, conn.m_oracleConnectionImpl.ConnectedUserName);

      OracleDataReader reader = null;
      OracleCommand attrCommand = null;

      UDTSQLState currentState = UDTSQLState.BREAK;

      bool retValue = false;

      try
      {
        // IsSameOwner picks the starting state. Each case below sets the next state, and the
        // success check can then override it with BREAK.
        if (IsSameOwner(conn))
          currentState = UDTSQLState.CURRENT_USER;
        else
          currentState = UDTSQLState.OTHER_USER;

        while (currentState != UDTSQLState.BREAK)
        {
          try
          {
            if (ProviderConfig.m_bTraceLevelPrivate)
              Trace.Write(OracleTraceLevel.Private, OracleTraceTag.UDT,
                          OracleTraceClassName.UDTObjectType,
                          OracleTraceFuncName.GetAttrNamesAndTypeNamesUsingSQLName, 
                          "Getting Attributes info for {0} type in {1} "
                                                + "schema in state={2}", this.FullTypeName,
                                                 conn.m_oracleConnectionImpl.ConnectedUserName,
                                                 currentState.ToString());
            switch (currentState)
            {
              case UDTSQLState.CURRENT_USER:
                attrCommand = new OracleCommand(SQL_GetAttrFromCurrentUser, conn);
                // Only the unqualified type name is bound, since USER_TYPE_ATTRS covers just the
                // connected schema.
                attrCommand.Parameters.Add("TYPENAME", OracleDbType.Varchar2, TypeName, System.Data.ParameterDirection.Input);
                reader = attrCommand.ExecuteReader();
                retValue = GetAttrNamesAndTypeNames(reader);
                currentState = UDTSQLState.OTHER_USER_CURRENT_SYNONYM;
                break;

              case UDTSQLState.CURRENT_USER_CURRENT_SYNONYM:
                attrCommand = new OracleCommand(SQL_GetAttrFromCurrentUserAndCurrentSynonym, conn);
                // The same name is bound twice: for :1 as the synonym the chain starts from, and
                // for :2 as the type name itself in the UNION.
                attrCommand.Parameters.Add("TYPENAME1", OracleDbType.Varchar2, TypeName, System.Data.ParameterDirection.Input);
                attrCommand.Parameters.Add("TYPENAME2", OracleDbType.Varchar2, TypeName, System.Data.ParameterDirection.Input);
                reader = attrCommand.ExecuteReader();
                retValue = GetAttrNamesAndTypeNames(reader);
                currentState = UDTSQLState.CURRENT_USER_PUBLIC_SYNONYM;
                break;

              case UDTSQLState.CURRENT_USER_PUBLIC_SYNONYM:
                attrCommand = new OracleCommand(SQL_GetAttrFromCurrentUserAndPublicSynonym, conn);
                attrCommand.Parameters.Add("TYPENAME1", OracleDbType.Varchar2, TypeName, System.Data.ParameterDirection.Input);
                attrCommand.Parameters.Add("TYPENAME2", OracleDbType.Varchar2, TypeName, System.Data.ParameterDirection.Input);
                reader = attrCommand.ExecuteReader();
                retValue = GetAttrNamesAndTypeNames(reader);
                currentState = UDTSQLState.OTHER_USER_ALL_SYNONYM;
                break;

              case UDTSQLState.OTHER_USER_CURRENT_SYNONYM:
                // This PL/SQL block returns its rows through a ref cursor bound to :2. Parameters
                // are added in placeholder order, so Parameters[1] is that cursor.
                attrCommand = new OracleCommand(SQL_GetAttrFromOtherUserAndCurrentSynonym, conn);
                attrCommand.Parameters.Add("TYPENAME1", OracleDbType.Varchar2, TypeName, System.Data.ParameterDirection.Input);
                attrCommand.Parameters.Add("AttributeRefCursor", OracleDbType.RefCursor, System.Data.ParameterDirection.Output);
                attrCommand.Parameters.Add("TYPENAME2", OracleDbType.Varchar2, TypeName, System.Data.ParameterDirection.Input);
                attrCommand.ExecuteNonQuery();
                OracleRefCursor refCursor = attrCommand.Parameters[1].Value as OracleRefCursor;
                if (refCursor != null && !refCursor.IsNull)
                {
                  try
                  {
                    reader = refCursor.GetDataReader();
                    retValue = GetAttrNamesAndTypeNames(reader);
                  }
                  finally
                  {
                    //////////////////////////////////////////////////////////////////////////
                    // dispose OpenRefCursorCommand only. RefCursor.Dispose does not affect
                    // Reader and OracleCommand derived from RefCursor.
                    // please do not change the order. This is limitation of RefCursor implementation.
                    // RefCursor.Dispose is dependend to close the Reader that is using
                    // the Command that is created this RefCursor.
                    //////////////////////////////////////////////////////////////////////////
                    refCursor.Dispose();
                  }
                }
                // CURRENT_USER_CURRENT_SYNONYM is reached only through this step, after the
                // other-schema synonym block.
                currentState = UDTSQLState.CURRENT_USER_CURRENT_SYNONYM;
                break;

              case UDTSQLState.OTHER_USER:
                attrCommand = new OracleCommand(SQL_GetAttrFromOtherUser, conn);
                // Owner and name are bound for :1 and :2, in that order.
                attrCommand.Parameters.Add("OWNERNAME", OracleDbType.Varchar2, OwnerName, System.Data.ParameterDirection.Input);
                attrCommand.Parameters.Add("TYPENAME", OracleDbType.Varchar2, TypeName, System.Data.ParameterDirection.Input);
                reader = attrCommand.ExecuteReader();
                retValue = GetAttrNamesAndTypeNames(reader);
                currentState = UDTSQLState.OTHER_USER_ALL_SYNONYM;
                break;

              case UDTSQLState.OTHER_USER_ALL_SYNONYM:
                attrCommand = new OracleCommand(SQL_GetAttrFromOtherUserAndAllSynonym, conn);
                attrCommand.Parameters.Add("TYPENAME1", OracleDbType.Varchar2, TypeName, System.Data.ParameterDirection.Input);
                attrCommand.Parameters.Add("TYPENAME2", OracleDbType.Varchar2, TypeName, System.Data.ParameterDirection.Input);
                reader = attrCommand.ExecuteReader();
                retValue = GetAttrNamesAndTypeNames(reader);
                currentState = UDTSQLState.OTHER_USER_PUBLIC_SYNONYM;
                break;

              case UDTSQLState.OTHER_USER_PUBLIC_SYNONYM:
                attrCommand = new OracleCommand(SQL_GetAttrFromOtherUserAndPublicSynonym, conn);
                attrCommand.Parameters.Add("TYPENAME1", OracleDbType.Varchar2, TypeName, System.Data.ParameterDirection.Input);
                attrCommand.Parameters.Add("AttributeRefCursor", OracleDbType.RefCursor, System.Data.ParameterDirection.Output);
                // The block selects one synonym target with SELECT INTO, which raises an error
                // when no row or more than one row matches. That error reaches the catch below,
                // and the method then returns false.
                attrCommand.ExecuteNonQuery();
                OracleRefCursor refCursor2 = attrCommand.Parameters[1].Value as OracleRefCursor;
                if (refCursor2 != null && !refCursor2.IsNull)
                {
                  try
                  {
                    reader = refCursor2.GetDataReader();
                    retValue = GetAttrNamesAndTypeNames(reader);
                  }
                  finally
                  {
                    //////////////////////////////////////////////////////////////////////////
                    // dispose OpenRefCursorCommand only. RefCursor.Dispose does not affect
                    // Reader and OracleCommand derived from RefCursor.
                    // please do not change the order. This is limitation of RefCursor implementation.
                    // RefCursor.Dispose is dependend to close the Reader that is using
                    // the Command that is created this RefCursor.
                    //////////////////////////////////////////////////////////////////////////
                    refCursor2.Dispose();
                  }
                }
                // Last state on both starting paths.
                currentState = UDTSQLState.BREAK;
                break;
            }

            // break on success
            if (retValue)
              currentState = UDTSQLState.BREAK;
          }
          finally
          {
            // The reader and command are disposed and set to null after every state, so each
            // iteration starts without the previous state's objects.
            if (reader != null)
            {
              reader.Dispose();
              reader = null;
            }

            if (attrCommand != null)
            {
              attrCommand.Dispose();
              attrCommand = null;
            }
          }
        }
      }
      catch (Exception e)
      {
        // The error is traced with -7305 but not rethrown.
        Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Error | OracleTraceTag.UDT,
                          OracleTraceClassName.UDTObjectType, 
                          OracleTraceFuncName.GetAttrNamesAndTypeNamesUsingSQLName,
                          string.Format("TypeName={0}, State={1}, Error={2}, Exception={3}, StackTrace={4}",
                          this.FullTypeName, currentState.ToString(),
                          (-7305).ToString(), e.Message, e.StackTrace));
      }
      finally
      {
        if (ProviderConfig.m_bTraceLevelPrivate)
          Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Exit | OracleTraceTag.UDT,
                      OracleTraceClassName.UDTObjectType, 
                      OracleTraceFuncName.GetAttrNamesAndTypeNamesUsingSQLName,
                      "{0} Object in {1} schema: Success={2}", this.FullTypeName,
                       conn.m_oracleConnectionImpl.ConnectedUserName, retValue.ToString());
      }
      return retValue;
    }

    /// <summary>
    /// Looks up attribute names by TOID. When this type has the same owner, it tries USER_TYPES in
    /// the connected schema first, then ALL_TYPES, stopping at the first query that returns rows.
    /// Unlike the name-based search, failures are wrapped in OracleException -7305 and thrown.
    /// </summary>
    private bool GetAttrNamesAndTypeNamesUsingTOID(OracleConnection conn, byte[] toid)
    {

      OracleDataReader reader = null;
      OracleCommand attrCommand = null;

      UDTSQLState currentState = UDTSQLState.BREAK;

      bool retValue = false;

      if (ProviderConfig.m_bTraceLevelPrivate)
        Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Entry | OracleTraceTag.UDT,
                    OracleTraceClassName.UDTObjectType, 
                    OracleTraceFuncName.GetAttrNamesAndTypeNamesUsingTOID, "{0} Object in {1} schema", this.FullTypeName,
                    conn.m_oracleConnectionImpl.ConnectedUserName);

      try
      {
        if (IsSameOwner(conn))
          currentState = UDTSQLState.CURRENT_USER;
        else
          currentState = UDTSQLState.OTHER_USER;

        while (currentState != UDTSQLState.BREAK)
        {
          try
          {
            if (ProviderConfig.m_bTraceLevelPrivate)
              Trace.Write(OracleTraceLevel.Private, OracleTraceTag.UDT,
                          OracleTraceClassName.UDTObjectType, 
                          OracleTraceFuncName.GetAttrNamesAndTypeNamesUsingTOID, 
                          "Getting Attributes info for {0} "
                                                + "TOID in {1} schema in state={2}",
                                                ConvertTOIDToString(toid),
                                                conn.m_oracleConnectionImpl.ConnectedUserName,
                                                currentState.ToString());
            switch (currentState)
            {
              case UDTSQLState.CURRENT_USER:
                attrCommand = new OracleCommand(SQL_GetAttrFromCurrentUserByTOID, conn);
                attrCommand.Parameters.Add("TOID", OracleDbType.Raw, toid, System.Data.ParameterDirection.Input);
                reader = attrCommand.ExecuteReader();
                retValue = GetAttrNamesAndTypeNames(reader);
                // A miss in USER_TYPES falls through to the ALL_TYPES query, which also matches
                // the owner between the two views.
                currentState = UDTSQLState.OTHER_USER;
                break;

              case UDTSQLState.OTHER_USER:
                attrCommand = new OracleCommand(SQL_GetAttrFromAllUserByTOID, conn);
                attrCommand.Parameters.Add("TOID", OracleDbType.Raw, toid, System.Data.ParameterDirection.Input);
                reader = attrCommand.ExecuteReader();
                retValue = GetAttrNamesAndTypeNames(reader);
                currentState = UDTSQLState.BREAK;
                break;
            }

            // break on success
            if (retValue)
              currentState = UDTSQLState.BREAK;
          }
          finally
          {
            if (reader != null)
            {
              reader.Dispose();
              reader = null;
            }

            if (attrCommand != null)
            {
              attrCommand.Dispose();
              attrCommand = null;
            }
          }
        }
        return retValue;
      }
      catch (Exception e)
      {
        Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Error | OracleTraceTag.UDT,
                    OracleTraceClassName.UDTObjectType, 
                    OracleTraceFuncName.GetAttrNamesAndTypeNamesUsingTOID,
                    string.Format("TypeName={0}, State={1}, Error={2}", this.FullTypeName,
                    currentState.ToString(), (-7305).ToString()));
        throw new OracleException(-7305,
                                  OracleTraceClassName.UDTObjectType.ToString(),
                                  OracleTraceFuncName.GetAttrNamesAndTypeNamesUsingTOID.ToString(),
                                  OracleStringResourceManager.GetErrorMesg(-7300,
                                  "'" + FullTypeName + "'"), e);
      }
      finally
      {
        if (ProviderConfig.m_bTraceLevelPrivate)
          Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Exit | OracleTraceTag.UDT,
                      OracleTraceClassName.UDTObjectType, 
                      OracleTraceFuncName.GetAttrNamesAndTypeNamesUsingTOID, "{0} Object in {1} schema",
                      this.FullTypeName, conn.m_oracleConnectionImpl.ConnectedUserName);
      }
    }


    /// <summary>
    /// Loads attribute names and type names on demand. It prefers the TOID lookup when m_toid is
    /// known and falls back to the name-based search, and throws InvalidOperationException if both
    /// find nothing. The work runs under m_metaDataLock, which the subtype caches also use.
    /// </summary>
    internal void GetAttrNamesAndTypeNames(OracleConnection conn)
    {    
      if (m_attributeNames == null || m_attributeTypeNames == null)
      {
        // double check
        if (m_attributeNames == null || m_attributeTypeNames == null)
        {
          lock (m_metaDataLock)
          {
            bool retVal = false;
            // An exception from the TOID lookup propagates at once and skips the name-based
            // fallback; only a false result falls back.
            if (m_toid != null)
              retVal = GetAttrNamesAndTypeNamesUsingTOID(conn, m_toid);

            if (!retVal)
              retVal = GetAttrNamesAndTypeNamesUsingSQLName(conn);

          
            // The name-based search does not throw on query errors, so this check is what reports
            // that no attributes were found.
            if (!retVal)
            {
              Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Error | OracleTraceTag.UDT,
                          OracleTraceClassName.UDTObjectType,
                          OracleTraceFuncName.GetAttrNamesAndTypeNames,
                          string.Format("TypeName={0}, "
                                              + "Error={1}",
                                              this.FullTypeName,
                                              (-7305).ToString()));
              throw new InvalidOperationException(OracleStringResourceManager.GetErrorMesg(
                ResourceStringConstants.ODP_INVALID_VALUE, this.FullTypeName));
            }
          }
        }
      }
    }
    #endregion Attribute Related Methods

  }
}
