/*
 * Describes an Oracle collection type and converts its values between the database's pickled image
 * format, .NET custom objects or arrays, and JSON. ParseTypeInfo fills in the collection kind,
 * size bound and element type, and most conversion work is then handed to m_elementType, so that
 * field must be set before pickling, unpickling or null checks run. A value arrives either inline,
 * where a UDTPickleCollectionInst holds the element bytes, or as a locator; for a locator,
 * GetDataReaderFromLocator runs a PL/SQL block that casts it back to this type and streams rows to
 * GetElementsFromReader or WriteElementsFromReader. DescribeCustomType must run before custom
 * values are built, because it sets m_customType, the cached Null value and the element
 * CustomTypeCode from the registered factory. The static GetElementTypeName separately searches
 * the data dictionary through a series of synonym-aware queries to find the element type's owner
 * and name.
 */
using System;
using System.Data;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;
using OracleInternal.UDT.Common;
using OracleInternal.Common;
using OracleInternal.ServiceObjects;

namespace OracleInternal.UDT.Types
{
    /// <summary>
    /// Named type whose base is constructed with UDTDbType.Array. On top of the base-class identity
    /// it carries the collection kind, the size bound and the element type. It is built through
    /// CreatedFromTDS, because the constructor has no access modifier and so is private.
    /// </summary>
    internal class UDTCollectionType : UDTNamedType
    {
        /// <summary>
        /// Collection kind read from the type descriptor by ParseTypeInfo and compared against the
        /// COLL_ constants below. Pickle passes it into the image header and uses it to decide
        /// whether element data is written.
        /// </summary>
        internal byte   m_typeID;
        /// <summary>
        /// Upper bound read from the type descriptor. Pickle enforces it only when m_typeID is
        /// COLL_VARRAY: with m_maxSize 5, six elements are rejected and five pass.
        /// </summary>
        internal long   m_maxSize;
        /// <summary>
        /// Element type parsed from the descriptor. IsSupportedAttributeType, MightHasResource,
        /// Pickle, PopulateElements and the element readers all delegate to it, so it must be
        /// non-null before any of them run.
        /// </summary>
        internal UDTBasedType m_elementType;
        /// <summary>
        /// Set to true only in DescribeCustomType, when an IOracleCustomTypeFactory yields a type.
        /// GetNullCustomValue reads it to decide whether a missing Null value is an error or simply
        /// returned.
        /// </summary>
        bool m_bCustomTypeDefined;

        /// <summary>
        /// Collection kind codes compared with m_typeID. Only COLL_NESTED_TABLE and COLL_VARRAY
        /// cause Pickle to write element data.
        /// </summary>
        internal const Byte COLL_PLSQL_INDEX_TABLE = 1;
        internal const Byte COLL_NESTED_TABLE      = 2;
        internal const Byte COLL_VARRAY            = 3;

        /// <summary>
        /// Element lookup for a collection owned by the connected user; :1 is the collection type
        /// name. ELEM_TYPE_OWNER may be NULL, which the reader helper turns into an empty owner
        /// string.
        /// </summary>
        const string SQL_GetElementFromCurrentUser = "SELECT ELEM_TYPE_NAME, ELEM_TYPE_OWNER FROM USER_COLL_TYPES WHERE TYPE_NAME = :1";
        /// <summary>
        /// PL/SQL block that follows the connected user's synonym chain from :1 and keeps the last
        /// TABLE_NAME in that chain. It then opens ref cursor :2 over USER_COLL_TYPES rows matching
        /// either that resolved name or :3, the unresolved name. When no synonym matches, only :3
        /// can match.
        /// </summary>
        const string SQL_GetElementFromCurrentUserAndCurrentSynonym = "DECLARE CURSOR usyn_cur IS SELECT table_name from user_synonyms; TYPE table_name_type IS TABLE OF usyn_cur%ROWTYPE; table_names table_name_type; lastrow BINARY_INTEGER := null; l_syntname user_synonyms.table_name%TYPE; BEGIN SELECT TABLE_NAME BULK COLLECT INTO table_names FROM USER_SYNONYMS START WITH SYNONYM_NAME = :1 CONNECT BY NOCYCLE PRIOR TABLE_NAME = SYNONYM_NAME; IF table_names.LAST IS NOT NULL THEN   lastrow := table_names.LAST;   l_syntname := table_names(lastrow).table_name; END IF; OPEN :2 FOR SELECT  ELEM_TYPE_NAME, ELEM_TYPE_OWNER   FROM USER_COLL_TYPES   WHERE (TYPE_NAME = l_syntname OR TYPE_NAME = :3); END;";
        /// <summary>
        /// Searches the connected user's collection types for any name reachable through a chain of
        /// public synonyms starting at :1. The UNION with DUAL adds :2 itself, so both parameters
        /// carry the same type name.
        /// </summary>
        const string SQL_GetElementFromCurrentUserAndPublicSynonym = "SELECT ELEM_TYPE_NAME, ELEM_TYPE_OWNER FROM USER_COLL_TYPES WHERE TYPE_NAME IN (SELECT TABLE_NAME FROM ALL_SYNONYMS START WITH SYNONYM_NAME = :1 AND  OWNER = 'PUBLIC' CONNECT BY NOCYCLE PRIOR TABLE_NAME = SYNONYM_NAME AND TABLE_OWNER = OWNER UNION SELECT :2  FROM DUAL) ";
        /// <summary>
        /// Same synonym-chain block as the current-user variant, but the final cursor reads
        /// ALL_COLL_TYPES, so collection types in other schemas that the user can see may also
        /// match.
        /// </summary>
        const string SQL_GetElementFromOtherUserAndCurrentSynonym = "DECLARE CURSOR usyn_cur IS SELECT table_name from user_synonyms; TYPE table_name_type IS TABLE OF usyn_cur%ROWTYPE; table_names table_name_type; lastrow BINARY_INTEGER := null; l_syntname user_synonyms.table_name%TYPE; BEGIN SELECT TABLE_NAME BULK COLLECT INTO table_names FROM USER_SYNONYMS START WITH SYNONYM_NAME = :1 CONNECT BY NOCYCLE PRIOR TABLE_NAME = SYNONYM_NAME; IF table_names.LAST IS NOT NULL THEN   lastrow := table_names.LAST;   l_syntname := table_names(lastrow).table_name; END IF; OPEN :2 FOR SELECT  ELEM_TYPE_NAME, ELEM_TYPE_OWNER   FROM ALL_COLL_TYPES   WHERE (TYPE_NAME = l_syntname OR TYPE_NAME = :3); END;";
        /// <summary>
        /// Direct lookup by explicit owner :1 and type name :2 in ALL_COLL_TYPES, used first when
        /// the type's owner differs from the connected user.
        /// </summary>
        const string SQL_GetElementFromAllUser = "SELECT ELEM_TYPE_NAME, ELEM_TYPE_OWNER FROM ALL_COLL_TYPES WHERE OWNER = :1 AND TYPE_NAME = :2";
        /// <summary>
        /// Takes the owner and the type name from ALL_SYNONYMS rows named :1 and :2. Each scalar
        /// subquery must yield one distinct value; otherwise the database raises an error, and the
        /// search ends through the caller's catch.
        /// </summary>
        const string SQL_GetElementFromOtherUserAndAllSynonym = "SELECT ELEM_TYPE_NAME, ELEM_TYPE_OWNER FROM ALL_COLL_TYPES WHERE OWNER = (SELECT DISTINCT TABLE_OWNER FROM ALL_SYNONYMS WHERE SYNONYM_NAME=:1) AND TYPE_NAME = (SELECT DISTINCT TABLE_NAME FROM ALL_SYNONYMS WHERE SYNONYM_NAME=:2) ";
        /// <summary>
        /// Resolves a public synonym chain starting at :1 to the single synonym target that is a
        /// type, using SELECT INTO, then opens ref cursor :2 on that type's element row. If SELECT
        /// INTO finds no row or several, the block fails and the search ends with an exception.
        /// </summary>
        const string SQL_GetElementFromOtherUserAndPublicSynonym = "DECLARE   the_owner VARCHAR2(100);   the_type  VARCHAR2(100); BEGIN  SELECT TABLE_NAME, TABLE_OWNER INTO THE_TYPE, THE_OWNER  FROM ALL_SYNONYMS  WHERE TABLE_NAME IN (SELECT TYPE_NAME FROM ALL_TYPES)  START WITH SYNONYM_NAME = :1 AND OWNER = 'PUBLIC'  CONNECT BY NOCYCLE PRIOR TABLE_NAME = SYNONYM_NAME AND TABLE_OWNER = OWNER; OPEN :2 FOR SELECT ELEM_TYPE_NAME, ELEM_TYPE_OWNER FROM ALL_COLL_TYPES  WHERE TYPE_NAME = THE_TYPE and OWNER = THE_OWNER; END;";
        /// <summary>
        /// String.Format fills {0} with the collection's full type name. :1 returns the element
        /// count and :2 is the bound collection. Ref cursor :3 is opened only when the count is
        /// positive, and it returns ROWNUM in column 0 and the element value in column 1.
        /// </summary>
        const string SQL_CollLocatorGetBuiltInElements = "begin SELECT count(*) into :1 FROM TABLE(CAST(:2 AS {0})); if :1 > 0 then open :3 for SELECT ROWNUM, COLUMN_VALUE FROM TABLE( CAST(:2 AS {0})); end if ; end;";
        /// <summary>
        /// Variant for object elements: column 1 is SYS_NC_ROWINFO$, the whole object row, instead
        /// of COLUMN_VALUE. Binding and the rule of leaving :3 unopened for an empty collection are
        /// the same as in the built-in variant.
        /// </summary>
        const string SQL_CollLocatorGetUDTElements = "begin SELECT count(*) into :1 FROM TABLE(CAST(:2 AS {0})); if :1 > 0 then open :3 for SELECT ROWNUM, SYS_NC_ROWINFO$ FROM TABLE( CAST(:2 AS {0})); end if ; end;";

        /// <summary>
        /// Builds a collection type from a descriptor stream. It constructs the type under parent
        /// at index, lets ParseTypeInfo consume the descriptor, then sets the final, instantiable
        /// and not-a-subtype flags. These three flags are set the same way for every collection
        /// rather than read from the stream.
        /// </summary>
        internal static UDTCollectionType CreatedFromTDS(OracleConnection conn, UDTNamedType parent, int index, UDTTDSReader tds)
        {
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Entry | OracleTraceTag.UDT, 
                            OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.CreatedFromTDS,
                            "Parent type is {0}", parent.FullTypeName);
            }

            // Declared outside the try so the exit trace in finally can report it. That trace
            // prints an empty name only if the constructor throws before assignment.
            UDTCollectionType collType = null;
            try
            {
                collType = new UDTCollectionType(conn, parent, index);
                
                collType.ParseTypeInfo(conn, index, tds);

                collType.m_bIsFinalType = true;
                collType.m_bIsInstantiable = true;
                collType.m_bIsSubType = false;

                return collType;
                    
            }
            finally
            {
                if (ProviderConfig.m_bTraceLevelPrivate)
                {
                    Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Exit | OracleTraceTag.UDT, 
                                OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.CreatedFromTDS,
                                "Parent type is {0}.  Coll Type is {1}", 
                                parent.FullTypeName, collType != null ? collType.FullTypeName : String.Empty);
                }
            }
        }

        

        /// <summary>
        /// Reads only the first row of an (ELEM_TYPE_NAME, ELEM_TYPE_OWNER) result. It returns null
        /// for a null reader or an empty result, which the caller treats as a miss that moves on to
        /// the next lookup. A NULL owner becomes an empty string, so the returned name still
        /// identifies the type.
        /// </summary>
        static UDTSQLName GetElementTypeName(OracleDataReader attributes)
        {
            string elemOwnerName = String.Empty;
            string elemTypeName = String.Empty;
            UDTSQLName elemTypeSQLName = null;

            if (attributes != null)
            {
                if (attributes.Read())
                {
                    elemTypeName = attributes.GetString(0);
                    if (!attributes.IsDBNull(1))
                    {
                        elemOwnerName = attributes.GetString(1);
                    }
                    
                    elemTypeSQLName = new UDTSQLName(elemOwnerName, elemTypeName);
                }
            }
        
            return elemTypeSQLName;
        }


        /// <summary>
        /// Finds the element type by running dictionary queries one after another until one returns
        /// a row. Each case sets the next state, and any non-null result forces BREAK. A type owned
        /// by the connected user goes CURRENT_USER, OTHER_USER_CURRENT_SYNONYM,
        /// CURRENT_USER_CURRENT_SYNONYM, CURRENT_USER_PUBLIC_SYNONYM, OTHER_USER_ALL_SYNONYM,
        /// OTHER_USER_PUBLIC_SYNONYM. Any other type goes OTHER_USER, OTHER_USER_ALL_SYNONYM,
        /// OTHER_USER_PUBLIC_SYNONYM.
        /// </summary>
        internal static UDTSQLName GetElementTypeName(OracleConnection conn, UDTCollectionType collType)
        {
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Entry | OracleTraceTag.UDT, 
                            OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.GetElementTypeName,
                            "{0} Collection in {1} schema", 
                            collType.FullTypeName, conn.m_oracleConnectionImpl.ConnectedUserName);
            }

            // BREAK is only a starting value; the ownership test inside the try replaces it before
            // the loop begins.
            UDTSQLState   nextState = UDTSQLState.BREAK;
            UDTSQLName   elemSQLTypeName = null;
            OracleDataReader  rdr = null;
            OracleCommand cmd = null;
            
            try
            {
                // IsSameOwner compares the type's owner with the connection's user. The result
                // only decides which of the two lookup sequences runs.
                if (collType.m_sqlName.IsSameOwner(conn))
                    nextState = UDTSQLState.CURRENT_USER;
                else
                    nextState = UDTSQLState.OTHER_USER;

                // Each pass runs exactly one query. The inner finally disposes and nulls that
                // pass's reader and command, so the next state starts clean and both are released
                // even when a query throws.
                do
                {
                    try
                    {
                        if (ProviderConfig.m_bTraceLevelPrivate)
                        {
                            Trace.Write(OracleTraceLevel.Private, OracleTraceTag.UDT,
                                OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.GetElementTypeName,
                                "Getting element type name for {0} type in {1} schema in state = {2}",
                                collType.FullTypeName, conn.m_oracleConnectionImpl.ConnectedUserName, nextState.ToString());
                        }

                        switch (nextState)
                        {
                            case UDTSQLState.CURRENT_USER:
                                // Plain query against USER_COLL_TYPES. On a miss the search moves
                                // to OTHER_USER_CURRENT_SYNONYM, not to
                                // CURRENT_USER_CURRENT_SYNONYM.
                                cmd = new OracleCommand(SQL_GetElementFromCurrentUser, conn);

                                cmd.Parameters.Add("TYPENAME", OracleDbType.Varchar2, collType.TypeName, ParameterDirection.Input);

                                rdr = cmd.ExecuteReader();

                                elemSQLTypeName = GetElementTypeName(rdr);

                                nextState = UDTSQLState.OTHER_USER_CURRENT_SYNONYM;

                                break;

                            case UDTSQLState.CURRENT_USER_CURRENT_SYNONYM:
                                cmd = new OracleCommand(SQL_GetElementFromCurrentUserAndCurrentSynonym, conn);

                                // Parameters are added in the order the placeholders :1, :2, :3
                                // appear. The type name is bound twice: once to start the synonym
                                // chain and once as the direct fallback match.
                                cmd.Parameters.Add("TYPENAME1", OracleDbType.Varchar2, collType.TypeName, ParameterDirection.Input);
                                cmd.Parameters.Add("AttributeRefCursor", OracleDbType.RefCursor, ParameterDirection.Output);
                                cmd.Parameters.Add("TYPENAME2", OracleDbType.Varchar2, collType.TypeName, ParameterDirection.Input);

                                // The block returns rows only through its output ref cursor, so
                                // ExecuteNonQuery is used. The cursor is then read from parameter
                                // index 1, which matches the order in which the parameters were
                                // added.
                                cmd.ExecuteNonQuery();


                                OracleRefCursor refCurAttrRdr = cmd.Parameters[1].Value as OracleRefCursor;

                                // The cursor value can be missing or a null cursor; in either case
                                // elemSQLTypeName stays null and the search moves on. The ref
                                // cursor is disposed as soon as its reader has been read, and the
                                // inner finally disposes the reader.
                                if (refCurAttrRdr != null)
                                {
                                    if (!refCurAttrRdr.IsNull)
                                    {
                                        try
                                        {
                                            rdr = refCurAttrRdr.GetDataReader();

                                            elemSQLTypeName = GetElementTypeName(rdr);
                                        }
                                        finally
                                        {
                                            refCurAttrRdr.Dispose();
                                        }
                                    }
                                }

                                nextState = UDTSQLState.CURRENT_USER_PUBLIC_SYNONYM;

                                break;

                            case UDTSQLState.CURRENT_USER_PUBLIC_SYNONYM:
                                cmd = new OracleCommand(SQL_GetElementFromCurrentUserAndPublicSynonym, conn);

                                // Both placeholders get the same name: :1 starts the public
                                // synonym chain and :2 adds the name itself to the set of
                                // candidates.
                                cmd.Parameters.Add("TYPENAME1", OracleDbType.Varchar2, collType.TypeName, ParameterDirection.Input);
                                cmd.Parameters.Add("TYPENAME2", OracleDbType.Varchar2, collType.TypeName, ParameterDirection.Input);

                                rdr = cmd.ExecuteReader();

                                elemSQLTypeName = GetElementTypeName(rdr);

                                // On a miss the current-user sequence continues with
                                // OTHER_USER_ALL_SYNONYM, so it also ends with the other-user
                                // synonym lookups.
                                nextState = UDTSQLState.OTHER_USER_ALL_SYNONYM;

                                break;

                            case UDTSQLState.OTHER_USER_CURRENT_SYNONYM:
                                // Same binding as the current-user synonym block, but it matches
                                // against ALL_COLL_TYPES. On a miss control goes to
                                // CURRENT_USER_CURRENT_SYNONYM; this is the only way any sequence
                                // reaches that state.
                                cmd = new OracleCommand(SQL_GetElementFromOtherUserAndCurrentSynonym, conn);

                                cmd.Parameters.Add("TYPENAME1", OracleDbType.Varchar2, collType.TypeName, ParameterDirection.Input);
                                cmd.Parameters.Add("AttributeRefCursor", OracleDbType.RefCursor, ParameterDirection.Output);
                                cmd.Parameters.Add("TYPENAME2", OracleDbType.Varchar2, collType.TypeName, ParameterDirection.Input);

                                cmd.ExecuteNonQuery();

                                OracleRefCursor refCurAttrRdrCon = cmd.Parameters[1].Value as OracleRefCursor;

                                if (refCurAttrRdrCon != null)
                                {
                                    if (!refCurAttrRdrCon.IsNull)
                                    {
                                        try
                                        {
                                            rdr = refCurAttrRdrCon.GetDataReader();

                                            elemSQLTypeName = GetElementTypeName(rdr);
                                        }
                                        finally
                                        {
                                            refCurAttrRdrCon.Dispose();
                                        }
                                    }
                                }

                                nextState = UDTSQLState.CURRENT_USER_CURRENT_SYNONYM;

                                break;

                            case UDTSQLState.OTHER_USER:
                                cmd = new OracleCommand(SQL_GetElementFromAllUser, conn);

                                // The owner is bound first and the type name second, to match :1
                                // and :2 of the ALL_COLL_TYPES query.
                                cmd.Parameters.Add("TYPEOWNER", OracleDbType.Varchar2, collType.OwnerName, ParameterDirection.Input);
                                cmd.Parameters.Add("TYPENAME", OracleDbType.Varchar2, collType.TypeName, ParameterDirection.Input);

                                rdr = cmd.ExecuteReader();

                                elemSQLTypeName = GetElementTypeName(rdr);

                                // On a miss the other-user sequence moves on to the synonym
                                // lookups. It never runs any of the current-user queries.
                                nextState = UDTSQLState.OTHER_USER_ALL_SYNONYM;

                                break;

                            case UDTSQLState.OTHER_USER_ALL_SYNONYM:
                                cmd = new OracleCommand(SQL_GetElementFromOtherUserAndAllSynonym, conn);

                                // Binds the same name to both subqueries: one resolves the target
                                // owner and the other resolves the target type name.
                                cmd.Parameters.Add("TYPENAME1", OracleDbType.Varchar2, collType.TypeName, ParameterDirection.Input);
                                cmd.Parameters.Add("TYPENAME2", OracleDbType.Varchar2, collType.TypeName, ParameterDirection.Input);

                                rdr = cmd.ExecuteReader();

                                elemSQLTypeName = GetElementTypeName(rdr);

                                nextState = UDTSQLState.OTHER_USER_PUBLIC_SYNONYM;

                                break;

                            case UDTSQLState.OTHER_USER_PUBLIC_SYNONYM:
                                // Only two parameters here: :1 starts the public synonym chain and
                                // :2 is the output cursor, read back from index 1 as in the other
                                // block cases.
                                cmd = new OracleCommand(SQL_GetElementFromOtherUserAndPublicSynonym, conn);

                                cmd.Parameters.Add("TYPENAME1", OracleDbType.Varchar2, collType.TypeName, ParameterDirection.Input);
                                cmd.Parameters.Add("AttributeRefCursor", OracleDbType.RefCursor, ParameterDirection.Output);

                                cmd.ExecuteNonQuery();

                                OracleRefCursor refCurAttrRdrOtherPUBLIC = cmd.Parameters[1].Value as OracleRefCursor;

                                if (refCurAttrRdrOtherPUBLIC != null)
                                {
                                    if (!refCurAttrRdrOtherPUBLIC.IsNull)
                                    {
                                        try
                                        {
                                            rdr = refCurAttrRdrOtherPUBLIC.GetDataReader();

                                            elemSQLTypeName = GetElementTypeName(rdr);
                                        }
                                        finally
                                        {
                                            refCurAttrRdrOtherPUBLIC.Dispose();
                                        }
                                    }
                                }

                                // Last lookup in both sequences. After it the loop ends whether or
                                // not a name was found.
                                nextState = UDTSQLState.BREAK;

                                break;
                        }

                        // Any successful lookup ends the loop at once, overriding whatever next
                        // state the case chose.
                        if (elemSQLTypeName != null)
                        {
                            nextState = UDTSQLState.BREAK;
                        }
                    }
                    finally
                    {
                        if (rdr != null)
                        {
                            rdr.Dispose();
                            rdr = null;
                        }

                        if (cmd != null)
                        {
                            cmd.Dispose();
                            cmd = null;
                        }
                    }
                }
                while (nextState != UDTSQLState.BREAK);

                // A null here means every lookup missed. The exception thrown below is also caught
                // by the catch that follows, which traces again and throws an
                // InvalidOperationException with the same message. Callers therefore see one
                // exception type for both misses and query errors.
                if (elemSQLTypeName != null)
                {
                    return elemSQLTypeName;
                }
                else
                {
                    Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Error | OracleTraceTag.UDT,
                        OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.GetElementTypeName,
                        string.Format("Collection TypeName={0}, Error={1}",
                        collType.FullTypeName, (-7304).ToString()));
                    
                    throw new InvalidOperationException(
                        OracleStringResourceManager.GetErrorMesg(ResourceStringConstants.ODP_INVALID_VALUE,
                        collType.FullTypeName));
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a database error from one of the dictionary queries,
                // reaches callers as an InvalidOperationException naming the collection. The
                // original exception's message appears only in the trace.
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Error | OracleTraceTag.UDT,
                    OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.GetElementTypeName,
                    string.Format("Collection TypeName={0}, Error={1}, Exception Message={2}",
                    collType.FullTypeName, (-7304).ToString(), ex.Message));
                    
                throw new InvalidOperationException(
                    OracleStringResourceManager.GetErrorMesg(ResourceStringConstants.ODP_INVALID_VALUE,
                    collType.FullTypeName));
            }
            finally
            {
                if (ProviderConfig.m_bTraceLevelPrivate)
                {
                    Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Exit | OracleTraceTag.UDT,
                        OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.GetElementTypeName,
                        "{0} Collection in {1} schema: Get element type name = {2}",
                        collType.FullTypeName, conn.m_oracleConnectionImpl.ConnectedUserName, 
                        elemSQLTypeName != null ? elemSQLTypeName.FullTypeName : "<null>");
                }
            }
        }
        

        /// <summary>
        /// Passes UDTDbType.Array to the base, so every collection, whatever its kind, reports the
        /// same database type code.
        /// </summary>
        UDTCollectionType(OracleConnection conn, UDTNamedType parent, int idx) : 
            base (conn, parent, idx, UDTDbType.Array)
        {
        }


        /// <summary>
        /// A collection is usable as an attribute exactly when its element type is. This reads
        /// m_elementType, so ParseTypeInfo must already have run.
        /// </summary>
        internal override bool IsSupportedAttributeType
        {
            get
            {
                return m_elementType.IsSupportedAttributeType;
            }
        }


        /// <summary>
        /// Computed once from the element type and cached in the inherited fields m_bHasResource
        /// and m_bCheckResource. Every later read returns the cached answer without asking the
        /// element type again.
        /// </summary>
        internal override bool MightHasResource
        {
            get
            {
                if (m_bCheckResource)
                {
                    return m_bHasResource;
                }

                m_bHasResource = m_elementType.MightHasResource;
                m_bCheckResource = true;

                return m_bHasResource;
            }
        }
        

        /// <summary>
        /// Reads three fixed fields from the descriptor: a value used as the position of the
        /// element type description, the maximum size, and the one-byte collection kind. The reader
        /// then jumps to the element description, parses it with GetAttrType, and returns to the
        /// position just after the kind byte.
        /// </summary>
        internal override void ParseTypeInfo(OracleConnection conn, int index, UDTTDSReader tdsReader)
        {
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Entry | OracleTraceTag.UDT,
                    OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.ParseTypeInfo,
                    FullTypeName);
            }
            
            try
            {
                //SSNavTypeLen - skip it
                long saveOffset = tdsReader.ReadLong();
            
                m_maxSize   = tdsReader.ReadLong();
                m_typeID    = tdsReader.ReadByte();
            
                // Position right after the three fixed fields. It is restored at the end so the
                // jump to the element description does not disturb the caller's sequential
                // reading.
                long nextAttrOffset = tdsReader.RelativeOffset;
            
                // The first long read above is used as the target of SkipTo, and GetAttrType
                // expects the element type description to start there.
                tdsReader.SkipTo(saveOffset);

                if (ProviderConfig.m_bTraceLevelPrivate)
                {
                    Trace.Write(OracleTraceLevel.Private, OracleTraceTag.UDT,
                        OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.ParseTypeInfo,
                        "Getting element type info of the {0} collection type", FullTypeName);
                }
            
                m_elementType = GetAttrType(conn, tdsReader);

                if (ProviderConfig.m_bTraceLevelPrivate)
                {
                    Trace.Write(OracleTraceLevel.Private, OracleTraceTag.UDT,
                        OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.ParseTypeInfo,
                        "Element type of the {0} collection type is {1}", FullTypeName, m_elementType.FullTypeName);
                }
            
                tdsReader.SkipTo(nextAttrOffset);
            }
            finally
            {
                if (ProviderConfig.m_bTraceLevelPrivate)
                {
                    Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Exit | OracleTraceTag.UDT,
                        OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.ParseTypeInfo, FullTypeName);
                }
            }
        }
        

        /// <summary>
        /// Fetches only the metadata common to named types. The collection kind, bound and element
        /// type come from ParseTypeInfo instead.
        /// </summary>
        protected override void GetMetaData(OracleConnection conn, OracleCommand getTypeCmd)
        {
            GetCommonMetaData(conn, getTypeCmd);
        }


        internal UDTBasedType ElementType
        {
            get
            {
                return m_elementType;
            }
        }
        

        /// <summary>
        /// Sets the .NET types from the registered factory, which may implement
        /// IOracleCustomTypeFactory, IOracleArrayTypeFactory or both. The custom-object side sets
        /// m_customType, m_bCustomTypeDefined and the cached Null value. The array side sets
        /// m_customType only if it is still unset, and assigns the element type's CustomTypeCode,
        /// which GetBuiltInElementFromReader later switches on.
        /// </summary>
        protected override void DescribeCustomType(object customTypeFactory, OracleConnection conn)
        {
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Entry | OracleTraceTag.UDT,
                    OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.DescribeCustomType,
                    FullTypeName);
            }
            
            try
            {
                if (customTypeFactory is IOracleCustomTypeFactory)
                {
                    if (ProviderConfig.m_bTraceLevelPrivate)
                    {
                        Trace.Write(OracleTraceLevel.Private, OracleTraceTag.UDT,
                            OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.DescribeCustomType,
                            "Custom type for {0} is an IOracleCustomTypeInstance", FullTypeName);
                    }
                    
                    try
                    {
                        try
                        {
                            // The factory is asked for a throwaway instance only to learn its
                            // runtime type. A failure in the factory is wrapped in an
                            // InvalidOperationException carrying the -2901 message with the
                            // collection's name.
                            m_customType = ((IOracleCustomTypeFactory)customTypeFactory).CreateObject().GetType();
                        }
                        catch (Exception e)
                        {
                            throw new InvalidOperationException(
                                OracleStringResourceManager.GetErrorMesg(-2901, "'" + FullTypeName + "'"),e);                                
                        }

                        if (m_customType != null)
                        {
                            if (ProviderConfig.m_bTraceLevelPrivate)
                            {
                                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.UDT,
                                    OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.DescribeCustomType,
                                    "Custom Type of {0} collection type is {1}", FullTypeName, m_customType.ToString());
                            }

                            m_bCustomTypeDefined = true;

                            // Null is looked up first on the type itself and then up the base-type
                            // chain, stopping before System.Object or when no base type remains. A
                            // Null declared only on an ancestor class is therefore still found.
                            PropertyInfo nullProp = m_customType.GetProperty(NullPropertyName);
                            
                            if (nullProp == null) 
                            {
                                Type opt   = m_customType;
                                
                                do
                                {
                                    // NullPropName is not defined if this a opt type
                                    // consideration is case when OPT is an inherited type
                                    opt = opt.BaseType;
                            
                                    if( opt != null && opt.FullName != "System.Object" )
                                        nullProp = opt.GetProperty(NullPropertyName);
                                } while (nullProp == null && opt != null);
                            }

                            if (nullProp != null)
                            {
                                // GetValue is called with a null target, so the Null property must
                                // be static. On an instance property GetValue throws, and the
                                // catch below handles that failure.
                                m_customTypeNullProperty = nullProp.GetValue(null, null);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        //We may get an InvalidOperationException because we may be seeing
                        //an array
                        if (!(customTypeFactory is IOracleArrayTypeFactory))
                        {
                            // If the factory also implements IOracleArrayTypeFactory, any failure
                            // above is swallowed and the array branch below decides the types.
                            // Otherwise the failure becomes the -2901 InvalidOperationException,
                            // with the original as inner exception.
                            throw new InvalidOperationException(
                                OracleStringResourceManager.GetErrorMesg(-2901, "'" + FullTypeName + "'"),e);                                
                        }
                    }
                }

                if (customTypeFactory is IOracleArrayTypeFactory)
                {
                    if (ProviderConfig.m_bTraceLevelPrivate)
                    {
                        Trace.Write(OracleTraceLevel.Private, OracleTraceTag.UDT,
                            OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.DescribeCustomType,
                            "Custom type for {0} is an IOracleArrayTypeInstance", FullTypeName);
                    }

                    UDTBasedType elem = ElementType;
                    
                    Type customArrayType;
                    
                    try
                    {   
                        // CreateArray(0) builds an empty array only to obtain its runtime type,
                        // for example int[] for a collection of integers. That type becomes
                        // m_customType only when the custom-object side did not already set one.
                        customArrayType = ((IOracleArrayTypeFactory)customTypeFactory).CreateArray(0).GetType();

                        if (m_customType == null)
                        {
                            m_customType = customArrayType;
                            
                            if (ProviderConfig.m_bTraceLevelPrivate)
                            {
                                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.UDT,
                                    OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.DescribeCustomType,
                                    "Custom Type of {0} collection type is {1}", FullTypeName, m_customType.ToString());
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        throw new InvalidOperationException(
                                OracleStringResourceManager.GetErrorMesg(-2901, "'" + FullTypeName + "'"),e);  
                    }

                    //ushort[] is a mapping array attribute type if element type is user defined type
                    //Need to change this mapping if element type is udt
                    if (customArrayType == null)
                    {
                        throw new InvalidOperationException(
                            OracleStringResourceManager.GetErrorMesg(-2901, "'" + FullTypeName + "'"));               
                    }

                    // Object elements other than XMLType are marked Udt, so the readers fetch them
                    // as custom objects. Every other element takes its code from the array's
                    // element type name, for example System.Int32 for int[]. If that name is not
                    // in the map, CustomTypeCode keeps its earlier value.
                    if (elem.IsUDTType && !elem.IsXmlType)
                    {
                        elem.CustomTypeCode = CustomTypeCode.Udt;
                            
                        if (ProviderConfig.m_bTraceLevelPrivate)
                        {
                            Trace.Write(OracleTraceLevel.Private, OracleTraceTag.UDT,
                                OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.DescribeCustomType,
                                "Element Custom Type of {0} collection type is UDT", FullTypeName);
                        }
                    }
                    else
                    {
                        Type elemType = customArrayType.GetElementType();
                        
                        if (UDTNamedType.s_mapTypeNameToCustTypeCode.ContainsKey(elemType.ToString()) == true)
                        {
                            elem.CustomTypeCode = (CustomTypeCode)UDTNamedType.s_mapTypeNameToCustTypeCode[elemType.ToString()];
                            
                            if (ProviderConfig.m_bTraceLevelPrivate)
                            {
                                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.UDT,
                                    OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.DescribeCustomType,
                                    "Element Custom Type code of {0} Collection type is mapped to {1}", FullTypeName, elem.CustomTypeCode.ToString());
                            }
                        }
                    }
                }
            }
            finally
            {
                if (ProviderConfig.m_bTraceLevelPrivate)
                {
                    Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Exit | OracleTraceTag.UDT,
                        OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.DescribeCustomType, FullTypeName);
                }
            }
        }

        
        /// <summary>
        /// Reads one collection image at the reader's position. Header checks run in this order:
        /// Is81format, prefix present, collection or degenerate image, then version; each failure
        /// throws an OracleException with its own number. The prefix flag then chooses between an
        /// inline image, whose element bytes follow, and a locator. A caller's instance is reused
        /// only when its inline-or-locator kind matches the image.
        /// </summary>
        internal IUDTPickleNamedInst UnpickleCollection(OracleConnection conn, UDTPickleCollectionInst pickleCollInst, 
                                                        UDTPickleContextReader udtImageReader)
        {
            UDTPickleCollectionInst collInst = null;
            int userCode = 0;

            // Absolute start of this image. It is used to work out how much element data remains
            // and to jump to the image's end at the finish.
            long absOffset = udtImageReader.AbsoluteOffset;
        
            Byte formatFlags = udtImageReader.ReadByte();
        
            if (!UDTPickleContextReader.Is81format(formatFlags))
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Error | OracleTraceTag.UDT, OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.UnpickleCollection,
                            string.Format("Format Flags={0}, TypeName={1}, Error={2}", formatFlags, FullTypeName, (-7321).ToString()));
                
                throw new OracleException(-7321, OracleTraceClassName.UDTCollectionType.ToString(), OracleTraceFuncName.UnpickleCollection.ToString(),
                    OracleStringResourceManager.GetErrorMesg(-7300,"'" + FullTypeName + "'"),-1);
            }


            if (!UDTPickleContextReader.HasPrefix(formatFlags))
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Error | OracleTraceTag.UDT, OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.UnpickleCollection,
                            string.Format("Format Flags={0}, TypeName={1}, Error={2}", formatFlags, FullTypeName, (-7322).ToString()));
                
                throw new OracleException(-7322, OracleTraceClassName.UDTCollectionType.ToString(), OracleTraceFuncName.UnpickleCollection.ToString(),
                    OracleStringResourceManager.GetErrorMesg(-7300,"'" + FullTypeName + "'"),-1);
            }

            if (!UDTPickleContextReader.IsCollectionImage_pctx(formatFlags) && // from aqq / aqd
                !UDTPickleContextReader.IsDegenerateImage_pctx(formatFlags)) // from anydata
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Error | OracleTraceTag.UDT, OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.UnpickleCollection,
                            string.Format("Format Flags={0}, TypeName={1}, Error={2}", formatFlags, FullTypeName, (-7325).ToString()));
                
                throw new OracleException(-7325, OracleTraceClassName.UDTCollectionType.ToString(), OracleTraceFuncName.UnpickleCollection.ToString(),
                    OracleStringResourceManager.GetErrorMesg(-7300,"'" + FullTypeName + "'"),-1);
            }
            
            if (!udtImageReader.ReadAndCheckVersion())
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Error | OracleTraceTag.UDT, OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.UnpickleCollection,
                            string.Format("TypeName={0}, Error={1}", FullTypeName, (-7326).ToString()));
                
                throw new OracleException(-7326, OracleTraceClassName.UDTCollectionType.ToString(), OracleTraceFuncName.UnpickleCollection.ToString(),
                    OracleStringResourceManager.GetErrorMesg(-7300,"'" + FullTypeName + "'"),-1);
            }
            
            // imageLength counts from absOffset. lenExcluVersion covers the prefix flag read next
            // plus the bytes after it, which is why both branches below subtract one.
            long        imageLength = udtImageReader.ReadLength();
            int  lenExcluVersion = udtImageReader.ReadLength();
            Byte prefixFlag = udtImageReader.ReadByte();

            
            if (UDTPickleContext.IsInLineImage(prefixFlag))
            {
                // Skips the rest of the prefix and reads the one-byte user code; element data
                // starts right after it. Its length is whatever remains of imageLength: with
                // absOffset 100, imageLength 60 and a current offset of 112, it is 60 - 12 = 48
                // bytes.
                udtImageReader.SkipBytes(lenExcluVersion - 1);

                userCode = udtImageReader.ReadByte();

                if (pickleCollInst != null)
                {
                    // An inline caller instance is re-initialised in place. A locator caller
                    // instance is not reused for inline data; a fresh UDTPickleCollectionInst is
                    // built instead.
                    if (pickleCollInst.IsInLineImage)
                    {
                        pickleCollInst.InitUDTInstance(conn, udtImageReader.Image, udtImageReader.AbsoluteOffset, 
                                                      (imageLength - (udtImageReader.AbsoluteOffset - absOffset)));

                        collInst = pickleCollInst;
                    }
                    else
                    {
                        collInst = new UDTPickleCollectionInst(this, udtImageReader.Image,(long)udtImageReader.AbsoluteOffset,
                                                              (imageLength - (udtImageReader.AbsoluteOffset - absOffset)));
                    }
                }
                else
                {
                    collInst = new UDTPickleCollectionInst(this, udtImageReader.Image,(long)udtImageReader.AbsoluteOffset, 
                                                          (imageLength - (udtImageReader.AbsoluteOffset - absOffset)));
                }

                collInst.PrefixFlag = prefixFlag;
                // The user code is recorded on the reader only for inline images. The locator
                // branch leaves it unchanged.
                udtImageReader.SetCollectionUserCode(userCode);
            }
            else
            {
                // Locator image: the lenExcluVersion - 1 bytes after the prefix flag are kept as
                // the locator. A caller instance is reused only when it is not inline; otherwise a
                // new UDTPickleCollectionLocatorInst is created, which is assignable to collInst
                // and so derives from UDTPickleCollectionInst.
                if (pickleCollInst != null)
                {
                    if (!pickleCollInst.IsInLineImage)
                    {
                        pickleCollInst.InitUDTInstance(conn, udtImageReader.Image, udtImageReader.AbsoluteOffset, lenExcluVersion - 1);
                        
                        collInst = pickleCollInst;
                    }
                    else
                    {
                        collInst = new UDTPickleCollectionLocatorInst(this, udtImageReader.Image, 
                                                                      udtImageReader.AbsoluteOffset, lenExcluVersion - 1);
                    }
                }
                else
                {
                    collInst = new UDTPickleCollectionLocatorInst(this, udtImageReader.Image, 
                                                                  udtImageReader.AbsoluteOffset, lenExcluVersion - 1);
                }

                collInst.PrefixFlag = prefixFlag;
            }

            //Skip to the original end of UDT Instance
            udtImageReader.SkipTo(absOffset + imageLength);

            return collInst;
        }
        

        /// <summary>
        /// The writer writes the null marker. The returned byte count is added to the caller's
        /// running size like any other pickled value.
        /// </summary>
        internal override int PickleNull(UDTPickleContextWriter ctx)
        {
            return ctx.WriteElementNull();
        }

        
        /// <summary>
        /// Writes the collection image in this order: a header with element count, type version and
        /// kind; each element pickled by the element type; then the total length patched back into
        /// the header. It returns the bytes written so an enclosing pickle can add them to its own
        /// size.
        /// </summary>
        internal override int Pickle(OracleConnection conn, UDTPickleContextWriter pickleCtxWriter, IUDTCustomInst udtInst)
        {
            UDTCollectionInst collInst = (UDTCollectionInst)udtInst;
            int pickledSize = 0;

            if (collInst.IsNull)
            {
                return PickleNull(pickleCtxWriter);
            }
            
            //Remember current offset
            int imageOffset = (int)pickleCtxWriter.Offset + 2;
            IUDTCustomInst[] elements = collInst.m_elements;
            
            // A VARRAY can hold at most m_maxSize elements, so 11 elements against a bound of 10
            // throw before anything is written. The other kinds are not bounded here.
            if (m_typeID == COLL_VARRAY && elements.Length > m_maxSize)
            {
                //Exceeded the upper bound of VARRAY
                throw new InvalidOperationException(
                    OracleStringResourceManager.GetErrorMesg(ResourceStringConstants.ODP_INVALID_VALUE, "VArray"));
            }

            if (elements == null  || elements.Length == 0)
            {
                // A zero-length element array gives a header count of 0, and the loop below writes
                // nothing after it.
                pickledSize += pickleCtxWriter.WriteCollImageHeader(0, m_version, m_typeID);
            }
            else
            {
                pickledSize += pickleCtxWriter.WriteCollImageHeader(elements.Length, m_version, m_typeID);
            }

            IUDTCustomInst elemUDTInst = null;

            // Elements are pickled for nested tables and VARRAYs. A null slot becomes the element
            // type's null marker, so element positions stay aligned with the header count. The
            // header length field is patched afterwards at the offset saved two bytes past the
            // start.
            for (int i = 0; i < elements.Length; i++)
            {
                elemUDTInst = elements[i];

                if (m_typeID == COLL_NESTED_TABLE ||
                    m_typeID == COLL_VARRAY)
                {
                    if (elemUDTInst == null)
                    {
                        pickledSize += m_elementType.PickleNull(pickleCtxWriter);
                    }
                    else
                    {
                        pickledSize += m_elementType.Pickle(conn, pickleCtxWriter, elements[i]);
                    }
                }
            }
            
            //Write the image length
            pickleCtxWriter.PatchImageLen(imageOffset, pickledSize);

            return pickledSize;
        }

        /// <summary>
        /// Pickles a locator-backed collection. The header carries the stored locator instead of
        /// element data, and the length is patched at the same position as in Pickle, two bytes
        /// past the starting offset.
        /// </summary>
        internal int PickleCollectionLocator(OracleConnection conn, UDTPickleContextWriter pickleCtxWriter, UDTPickleCollectionLocatorInst collInst)
        {
            int pickledSize = 0;

            if (collInst.IsNull)
            {
                return PickleNull(pickleCtxWriter);
            }
            
            //Remember current offset
            int imageOffset = (int)pickleCtxWriter.Offset + 2;
            
            pickledSize += pickleCtxWriter.WriteCollImageHeader(collInst.Locator);

            //Write the image length
            pickleCtxWriter.PatchImageLen(imageOffset, pickledSize);

            return pickledSize;
        }

        
        /// <summary>
        /// Entry point for reading a collection image. The caller's instance must be a
        /// UDTPickleCollectionInst or null, because it is cast before UnpickleCollection decides
        /// whether to reuse it.
        /// </summary>
        internal override IUDTPickleNamedInst CreateUDTInstance(OracleConnection conn, IUDTPickleNamedInst pickleCollInst, 
                                                                UDTPickleContextReader udtImageReader)
        {
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Entry | OracleTraceTag.UDT,
                    OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.CreateUDTInstance,
                    FullTypeName);
            }
            
            try
            {
                return UnpickleCollection(conn, (UDTPickleCollectionInst)pickleCollInst, udtImageReader);
            }
            finally
            {
                if (ProviderConfig.m_bTraceLevelPrivate)
                {
                    Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Exit | OracleTraceTag.UDT,
                        OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.CreateUDTInstance, FullTypeName);
                }
            }
        }


        /// <summary>
        /// Converts a user object into a collection instance. The object's runtime type must equal
        /// the custom type exactly; a subclass is rejected with ArgumentException. The new instance
        /// is put in Element state before the object's FromCustomObject fills it.
        /// </summary>
        internal override IUDTCustomNamedInst CreateUDTInstance(OracleConnection conn, IOracleCustomType customObj)
        {
            DescribeCustomType(conn);

            Type customTypeObject = GetCustomType(conn);

            if (customObj.GetType() != customTypeObject)
            {
                throw new System.ArgumentException(
                    OracleStringResourceManager.GetErrorMesg(-2901,"'" + FullTypeName + "'"));
            }
                        
            UDTCollectionInst collInst = new UDTCollectionInst(this);
            collInst.SetState(UDTState.Element);
            customObj.FromCustomObject(conn, collInst);
            
            return collInst;
        }

        
        /// <summary>
        /// Always fails: it traces the error and throws an OracleException numbered -7350, whatever
        /// the arguments.
        /// </summary>
        internal override IUDTPickleInst CreateAttrInstance(OracleConnection conn, IUDTPickleInst pickleInst, 
                                                                UDTPickleContextReader udtImageReader)
        {

            Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Error | OracleTraceTag.UDT, OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.CreateAttrInstance,
                        string.Format("TypeName={0}, Error={1}", 
                        FullTypeName, (-7350).ToString()));
            
            //We don't expect to allow nested collection type
            throw new OracleException(-7350, OracleTraceClassName.UDTCollectionType.ToString(), OracleTraceFuncName.CreateAttrInstance.ToString(),
                OracleStringResourceManager.GetErrorMesg(-7300,"'" + FullTypeName + "'"),-1);
        }

        
        /// <summary>
        /// Same outcome as the overload above: lenFlags is not read, and the call always traces and
        /// throws.
        /// </summary>
        internal override IUDTPickleInst CreateAttrInstance(OracleConnection conn, IUDTPickleInst pickleInst,
                                                            UDTPickleContextReader udtImageReader, Byte lenFlags)
        {
            Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Error | OracleTraceTag.UDT, OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.CreateAttrInstance,
                        string.Format("TypeName={0}, Error={1}", 
                        FullTypeName, (-7350).ToString()));

            throw new OracleException(-7350, OracleTraceClassName.UDTCollectionType.ToString(), OracleTraceFuncName.CreateAttrInstance.ToString(),
                OracleStringResourceManager.GetErrorMesg(-7300,"'" + FullTypeName + "'"),-1);
        }

        
        /// <summary>
        /// Turns one attribute value into a custom instance, checking in order: null per
        /// IsNullCustomValue, a user custom object, then a .NET array. Statuses are passed on only
        /// when udtStatusArray really is an OracleUdtStatus[]. Any other kind of value, such as a
        /// list, ends in an ArgumentException naming both types.
        /// </summary>
        internal override IUDTCustomInst CreateAttrInstance(OracleConnection conn, int attrIndex, Object attrValue, Object udtStatusArray)
        {
            if (IsNullCustomValue(conn, attrIndex, attrValue, udtStatusArray))
                return CreateNullCustomInstance(); 
                       
            if (attrValue is IOracleCustomType)
                return CreateUDTInstance(conn, (IOracleCustomType)attrValue);
            
            if (attrValue is Array)
            {
                if (udtStatusArray is OracleUdtStatus[])
                {
                    return CreateCollectionInstance(conn, (Array)attrValue, (OracleUdtStatus[])udtStatusArray);
                }
                else
                {
                    return CreateCollectionInstance(conn, (Array)attrValue, null);
                }
            }
            
            throw new System.ArgumentException(
                OracleStringResourceManager.GetErrorMesg(-2903,"'" + attrValue.GetType().FullName + "'",
                                                         "'" + FullTypeName + "'"));
        }

        
        /// <summary>
        /// Reuses the caller's instance by resetting it to null. Only when no instance is given is
        /// a new one created, bound to this type.
        /// </summary>
        internal override IUDTPickleInst CreateNullPickleInstance(IUDTPickleInst pickleInst)
        {
            if (pickleInst != null)
            {
                pickleInst.InitializePickleNull();
                return pickleInst;
            }
            else
            {
                return new UDTPickleCollectionInst(this);
            }
        }
        

        /// <summary>
        /// Attempts to describe the type and ignores any failure. If no custom object type was
        /// defined, m_customTypeNullProperty is returned as it stands. If one was defined but has
        /// no Null value, an InvalidOperationException with the -2902 message names that type.
        /// </summary>
        internal override Object GetNullCustomValue(OracleConnection conn, CustomTypeCode customTypeCode)
        {
            try
            {
                DescribeCustomType(conn);
            }
            catch
            {
                //Nothing to do here
                //This is just an attempt to try and get the CUstom Object
                //even when Custom Type is not defined. If we fail in getting the
                //Custom Type, then we don't need to throw exception here. 
                //We can as well just return null
            }

            if (m_customTypeNullProperty != null || !m_bCustomTypeDefined)
            {
                return m_customTypeNullProperty;
            }
            else 
            {
                throw new InvalidOperationException(
                    OracleStringResourceManager.GetErrorMesg(-2902,"'" + m_customType.FullName + "'", "'Null'")); 
            }
            
        }

        /// <summary>
        /// Creates the user's array of numElements elements through the registered array factory,
        /// after describing the type. Any failure there, including a factory that is not an
        /// IOracleArrayTypeFactory, where the cast throws, becomes the -2901
        /// InvalidOperationException. A null factory gets the same error.
        /// </summary>
        internal Array GetCustomArray(OracleConnection conn, int numElements)
        {
            //We expect custom type factory to be array factory here
            IOracleArrayTypeFactory arrayFactory;

            try
            {
                DescribeCustomType(conn);
                
                arrayFactory = (IOracleArrayTypeFactory)GetCustomTypeFactory(conn);
            }
            catch
            {
                //Throwing a InvalidOperationException here.
                throw new InvalidOperationException(
                                OracleStringResourceManager.GetErrorMesg(-2901,"'" + FullTypeName + "'"));
            }
        
            if (arrayFactory == null)
            {
                throw new InvalidOperationException(
                    OracleStringResourceManager.GetErrorMesg(-2901,"'" + FullTypeName + "'"));
            }

            return arrayFactory.CreateArray(numElements);
        }

        /// <summary>
        /// Passes false for bFromCollectionInst, so an IOracleCustomTypeFactory yields a user
        /// object. Element statuses from the array path are discarded.
        /// </summary>
        internal override object GetCustomValue(OracleConnection conn, CustomTypeCode customTypeCode, IUDTPickleInst udtInst)
        {
            OracleUdtStatus[] elemStatusArray;

            return GetValue(conn, udtInst, false, out elemStatusArray);
        }
        
        /// <summary>
        /// Returns a user object from an IOracleCustomTypeFactory, filled by ToCustomObject from
        /// the pickled instance. When the factory is only an array factory, or the caller sets
        /// bFromCollectionInst, it instead returns the array from UnpickleElements together with
        /// per-element statuses. elemStatusArray is null on the custom-object path. Errors are
        /// traced through HandleError and rethrown unchanged.
        /// </summary>
        internal object GetValue(OracleConnection conn, IUDTPickleInst udtInst, bool bFromCollectionInst, out OracleUdtStatus[] elemStatusArray)
        {
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Entry | OracleTraceTag.UDT,
                    OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.GetValue,
                    FullTypeName);
            }

            try
            {
                DescribeCustomType(conn);

                //Factory is either ArrayFactory or CustomTypeFactory
                Object customFactory = GetCustomTypeFactory(conn);

                if (customFactory == null)
                {
                    throw new InvalidOperationException(
                                    OracleStringResourceManager.GetErrorMesg(-2901,"'" + FullTypeName + "'"));
                }
                                
                // The cast assumes the caller passes a UDTPickleCollectionInst; anything else
                // raises InvalidCastException, which the catch traces and rethrows.
                UDTPickleCollectionInst pickleInst = (UDTPickleCollectionInst)udtInst;
                
                //Get Custom Type INstance
                if (customFactory is IOracleCustomTypeFactory && !bFromCollectionInst)
                {
                    IOracleCustomType retVal = ((IOracleCustomTypeFactory)customFactory).CreateObject();
                    
                    // A factory that returns null is reported with the -2901 message instead of
                    // returning null to the caller.
                    if (retVal != null)
                    {
                        retVal.ToCustomObject(conn, pickleInst);
                    }
                    else
                    {
                        throw new InvalidOperationException(
                            OracleStringResourceManager.GetErrorMesg(-2901,"'" + FullTypeName + "'"));
                    }

                    elemStatusArray = null;

                    return retVal;
                }
                else
                {
                    //OPT IF TYPE
                    //OPT Element type
                    //Array factory
                    //Array of UDT Status
                    //Array of primitives, DBNull
                    return pickleInst.UnpickleElements(conn, out elemStatusArray);
                }
            }
            catch (Exception e)
            {
                OracleException.HandleError(OracleTraceLevel.Private, OracleTraceTag.Error, 
                    OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.GetValue, e);

                throw;
            }
            finally
            {
                if (ProviderConfig.m_bTraceLevelPrivate)
                {
                    Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Exit | OracleTraceTag.UDT,
                        OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.GetValue,
                        FullTypeName);
                }
            }
        }

        /// <summary>
        /// Reads a locator collection's elements by sending the locator back to the server in a
        /// PL/SQL block that casts it to this type. elementCount receives the server's count. The
        /// result is null when the count is 0 or the cursor comes back missing or null; otherwise
        /// it is a reader over (ROWNUM, element) rows. The caller must dispose the reader; the
        /// command and ref cursor are disposed here.
        /// </summary>
        internal OracleDataReader GetDataReaderFromLocator(OracleConnection conn, UDTPickleCollectionLocatorInst udtInst, out int elementCount)
        {
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Entry | OracleTraceTag.UDT,
                    OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.GetDataReaderFromLocator,
                    FullTypeName);
            }

            try
            {
                UDTPickleCollectionLocatorInst collLocPickleInst = udtInst;

                OracleCommand cmd = null;
                OracleDataReader datareader = null;
                OracleRefCursor  refCurCOLLReader = null;
                UDTBasedType     elem = m_elementType;

                try
                {
                    // Object elements use the SYS_NC_ROWINFO$ block and built-in elements the
                    // COLUMN_VALUE block, with FullTypeName formatted into the SQL text. When the
                    // element is a UDTUPTType, the local elem is swapped for its m_actualType,
                    // which only the trace message below uses.
                    if (elem.IsUDTType)
                    {
                        cmd = new OracleCommand(String.Format(SQL_CollLocatorGetUDTElements, FullTypeName), conn);

                        //Get actual elem type if elem is PLSQL REC UDT type
                        if (elem is UDTUPTType)
                        {
                            elem = ((UDTUPTType)elem).m_actualType;
                        }
                    }
                    else
                    {
                        cmd = new OracleCommand(String.Format(SQL_CollLocatorGetBuiltInElements, FullTypeName), conn);
                    }

                    if (ProviderConfig.m_bTraceLevelPrivate)
                    {
                        Trace.Write(OracleTraceLevel.Private, OracleTraceTag.UDT,
                            OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.GetDataReaderFromLocator,
                            "Getting UDT elements of {0} type for {1} collection locator", elem.FullTypeName, FullTypeName);
                    }

                    // The command is created, executed and disposed within this call and is kept
                    // out of the statement cache.
                    cmd.AddToStatementCache = false;

                    //COUNT
                    OracleParameter countParam = new OracleParameter("COUNT", OracleDbType.Int32, ParameterDirection.Output);
                    countParam.DbType = DbType.Int32;
                    // Parameters are added in the order :1, :2, :3 appear: count out, collection
                    // in, cursor out. :2 occurs twice in the block text but is bound by one
                    // parameter.
                    cmd.Parameters.Add(countParam);

                    //INSTANCE
                    OracleParameter collParam = new OracleParameter("COLLINST", OracleDbType.Array, ParameterDirection.Input);
                    // The locator instance itself is the parameter value, with UdtTypeName set so
                    // it is sent as this collection type.
                    collParam.UdtTypeName = FullTypeName;
                    collParam.Value = collLocPickleInst;
                    cmd.Parameters.Add(collParam);

                    //Output REF CURSOR
                    OracleParameter refCurParam = new OracleParameter("REFCURSOR", OracleDbType.RefCursor, ParameterDirection.Output);
                    cmd.Parameters.Add(refCurParam);

                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch(Exception ex)
                    {
                        // Execution failures are traced with the type code and name and rethrown
                        // as they are. The outer catch then passes them through HandleError as
                        // well.
                        Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Error | OracleTraceTag.UDT,
                            OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.GetDataReaderFromLocator,
                            string.Format("Error in execute the query to get nested table elements using locator: TypeName={0}, Exception={1}", UDTTypeCode.ToString() + ":" + FullTypeName, ex.Message));
                        throw;
                    }

                    // The count is read before the cursor. With zero elements the block never
                    // opens :3, so the method returns null without touching the cursor parameter.
                    elementCount = (int)countParam.Value;

                    if (elementCount == 0)
                        return null;

                    refCurCOLLReader = (OracleRefCursor)refCurParam.Value;
                
                    if(refCurCOLLReader != null)
                    {
                        if(!refCurCOLLReader.IsNull)
                            datareader = refCurCOLLReader.GetDataReader();
                    }

                    return datareader;
                }
                finally
                {
                    if (refCurCOLLReader != null)
                    {
                        refCurCOLLReader.Dispose();
                    }

                    if (cmd != null)
                    {
                        cmd.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                OracleException.HandleError(OracleTraceLevel.Private, OracleTraceTag.Error,
                    OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.GetDataReaderFromLocator, e);
                throw;
            }
            finally
            {
                if (ProviderConfig.m_bTraceLevelPrivate)
                {
                    Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Exit | OracleTraceTag.UDT,
                        OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.GetDataReaderFromLocator,
                        FullTypeName);
                }
            }

        }

        /// <summary>
        /// Reads the column at index of the current row as the .NET type chosen by customTypeCode.
        /// Nullable codes return the same underlying value as their plain forms, except byte and
        /// char arrays, which the UDTBuiltInType helpers convert. Codes without a case fall back to
        /// GetValue.
        /// </summary>
        internal Object GetBuiltInElementFromReader(OracleDataReader elementsReader, CustomTypeCode customTypeCode, int index)
        {
            switch (customTypeCode)
            {
                case CustomTypeCode.Byte:
                        case CustomTypeCode.ByteNullable:
                            return elementsReader.GetByte(index);
                        case CustomTypeCode.SByte:
                        case CustomTypeCode.SByteNullable:
                            {
                                // Signed bytes are read as Int16 and range-checked, so 127 passes
                                // while 200 or -129 throws InvalidCastException instead of
                                // wrapping around.
                                Int16 val = elementsReader.GetInt16(index);

                                if (val > SByte.MaxValue || val < SByte.MinValue)
                                    throw new InvalidCastException();

                                return (SByte)val;
                            }
                        case CustomTypeCode.Bytes:
                        case CustomTypeCode.BytesNullable:
                            OracleBinary oraBinary = elementsReader.GetOracleBinary(index);
                            
                            Byte[] val2 = oraBinary.Value;
                            
                            if (customTypeCode == CustomTypeCode.BytesNullable)
                            {
                                return UDTBuiltInType.ConvertBytesToNullableBytes(val2);
                            }
                            else
                            {
                                return val2;
                            }
                        case CustomTypeCode.Chars:
                        case CustomTypeCode.CharsNullable:
                            Char[] val3 = elementsReader.GetString(index).ToCharArray();

                            if (customTypeCode == CustomTypeCode.CharsNullable)
                            {
                                return UDTBuiltInType.ConvertCharsToNullableChars(val3);
                            }
                            else
                            {
                                return val3;
                            }
                        case CustomTypeCode.DateTime:
                        case CustomTypeCode.DateTimeNullable:
                            return elementsReader.GetDateTime(index);
                        case CustomTypeCode.Decimal:
                        case CustomTypeCode.DecimalNullable:
                            return elementsReader.GetDecimal(index);
                        case CustomTypeCode.Double:
                        case CustomTypeCode.DoubleNullable:
                            return elementsReader.GetDouble(index);
                        case CustomTypeCode.Int16:
                        case CustomTypeCode.Int16Nullable:
                            return elementsReader.GetInt16(index);
                        case CustomTypeCode.UInt16:
                        case CustomTypeCode.UInt16Nullable:
                            {
                                // UInt16 uses the next wider signed read, Int32, so 65535 passes
                                // and 65536 or -1 throws InvalidCastException.
                                Int32 val = elementsReader.GetInt32(index);

                                if (val > UInt16.MaxValue || val < UInt16.MinValue)
                                    throw new InvalidCastException();

                                return (UInt16)val;
                            }
                        case CustomTypeCode.Int32:
                        case CustomTypeCode.Int32Nullable:
                            return elementsReader.GetInt32(index);
                        case CustomTypeCode.UInt32:
                        case CustomTypeCode.UInt32Nullable:
                            {
                                // UInt32 is read as Int64, so values above 4294967295 or below 0
                                // throw InvalidCastException.
                                Int64 val = elementsReader.GetInt64(index);

                                if (val > UInt32.MaxValue || val < UInt32.MinValue)
                                    throw new InvalidCastException();

                                return (UInt32)val;
                            }
                        case CustomTypeCode.Int64:
                        case CustomTypeCode.Int64Nullable:
                            return elementsReader.GetInt64(index);
                        case CustomTypeCode.UInt64:
                        case CustomTypeCode.UInt64Nullable:
                            {
                                // UInt64 is read as Decimal, because Int64 cannot hold its upper
                                // half. 18446744073709551615 passes, and larger or negative values
                                // throw InvalidCastException.
                                Decimal val = elementsReader.GetDecimal(index);


                                if (val > UInt64.MaxValue || val < UInt64.MinValue)
                                    throw new InvalidCastException();

                                return (UInt64)val;
                            }
                        case CustomTypeCode.Single:
                        case CustomTypeCode.SingleNullable:
                            return elementsReader.GetFloat(index);
                        // String has only one code; unlike the array codes, it has no nullable
                        // conversion.
                        case CustomTypeCode.String:
                            return elementsReader.GetString(index);
                        case CustomTypeCode.TimeSpan:
                        case CustomTypeCode.TimeSpanNullable:
                            return elementsReader.GetTimeSpan(index);
                        case CustomTypeCode.OracleBFile:
                            return elementsReader.GetOracleBFile(index);
                        case CustomTypeCode.OracleBinary:
                            return elementsReader.GetOracleBinary(index);
                        case CustomTypeCode.OracleBlob:
                            return elementsReader.GetOracleBlob(index);
                        case CustomTypeCode.OracleClob:
                            return elementsReader.GetOracleClob(index);
                        case CustomTypeCode.OracleDate:
                            return elementsReader.GetOracleDate(index);
                        case CustomTypeCode.OracleDecimal:
                            return elementsReader.GetOracleDecimal(index);
                        case CustomTypeCode.OracleIntervalDS:
                            return elementsReader.GetOracleIntervalDS(index);
                        case CustomTypeCode.OracleIntervalYM:
                            return elementsReader.GetOracleIntervalYM(index);
                        case CustomTypeCode.OracleRef:
                            return elementsReader.GetOracleRef(index);
                        case CustomTypeCode.OracleString:
                            return elementsReader.GetOracleString(index);
                        case CustomTypeCode.OracleTimeStamp:
                            return elementsReader.GetOracleTimeStamp(index);
                        case CustomTypeCode.OracleTimeStampLTZ:
                            return elementsReader.GetOracleTimeStampLTZ(index);
                        case CustomTypeCode.OracleTimeStampTZ:
                            return elementsReader.GetOracleTimeStampTZ(index);
                        case CustomTypeCode.OracleXmlType:
                            return elementsReader.GetOracleXmlType(index);
                        default:
                            return elementsReader.GetValue(index);
                    }
        }

        /// <summary>
        /// Fills a user array of elementCount slots from a (ROWNUM, value) reader and returns it,
        /// with a status array of the same length. Column 1 holds the value. A null reader or a
        /// zero count returns the freshly created array at once. If the reader runs out early, the
        /// loop stops and the remaining slots and statuses keep their default values.
        /// </summary>
        internal Object GetElementsFromReader(OracleConnection conn, IOracleArrayTypeFactory arrayTypeFactory, OracleDataReader elementsReader, int elementCount, out OracleUdtStatus[] elemStatusArray)
        {
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Entry | OracleTraceTag.UDT,
                    OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.GetElementsFromReader,
                    FullTypeName);
            }

            UDTBasedType elemType = m_elementType;

            try
            {
                //Create the custom return type
                Array retVal = arrayTypeFactory.CreateArray(elementCount);
                elemStatusArray = new OracleUdtStatus[elementCount];

                if (elementCount == 0 || elementsReader == null)
                {
                    return retVal;
                }

                Object elem = null;

                bool bRead = false;
                
                for (int i = 0; i < elementCount; i++)
                {
                    bRead = false;
                    
                    try
                    {
                        // An OracleException numbered 1405 from Read is treated as a row having
                        // been read, so that row's value is still inspected. Any other exception
                        // leaves the method through the catch.
                        bRead = elementsReader.Read();
                    }
                    catch (Exception e)
                    {
                        if(e is OracleException)
                        {
                            if(((OracleException)e).Number == 1405)
                                bRead = true;
                            else
                                throw e;
                        }
                        else
                            throw e;
                    }
                    
                    if (!bRead)
                        break;
                    
                    // Set the value
                    if (elementsReader.IsDBNull(1))
                    {
                        //NULL Instance
                        elem = elemType.GetNullCustomValue(conn);
                        elemStatusArray[i] = OracleUdtStatus.Null;
                    }
                    else
                    {
                        // Object elements other than XMLType are materialised as custom objects of
                        // the element type. XMLType and built-ins go through
                        // GetBuiltInElementFromReader, using the code that DescribeCustomType
                        // assigned.
                        if (elemType.IsUDTType && !elemType.IsXmlType)
                        {
                            elem = elementsReader.GetCustomObject(1,(UDTNamedType)elemType);
                        }
                        else
                        {
                            elem = GetBuiltInElementFromReader(elementsReader, elemType.CustomTypeCode, 1);
                        }

                        // The status follows the fetched value. A null result, or an INullable
                        // whose IsNull is true, counts as Null even though the column itself was
                        // not DBNull.
                        if (elem != null)
                        {
                            if (elem is INullable)
                            {
                                if (((INullable)elem).IsNull)
                                    elemStatusArray[i] = OracleUdtStatus.Null;
                                else
                                    elemStatusArray[i] = OracleUdtStatus.NotNull;
                            }
                            else
                            {
                                elemStatusArray[i] = OracleUdtStatus.NotNull;
                            }
                        }
                        else                            
                        {
                            elemStatusArray[i] = OracleUdtStatus.Null;
                        }
                    }

                    // SetValue stores into the factory's array. If the element's runtime type does
                    // not fit the array's element type, SetValue throws, and the catch traces and
                    // rethrows.
                    retVal.SetValue(elem, i);
                }

                return retVal;
            }
            catch (Exception e)
            {
                OracleException.HandleError(OracleTraceLevel.Private, OracleTraceTag.Error, 
                    OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.GetElementsFromReader, e);

                throw;
            }
            finally
            {
                if (ProviderConfig.m_bTraceLevelPrivate)
                {
                    Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Exit | OracleTraceTag.UDT,
                        OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.GetElementsFromReader,
                        FullTypeName);
                }
            }
        }

        /// <summary>
        /// Like GetValue, but for locator instances. It reads m_customTypeFactory directly without
        /// describing the type, so the field must already hold the factory. A custom factory yields
        /// a user object filled by ToCustomObject; that object is null if the factory returns null.
        /// Otherwise elements are fetched with GetDataReaderFromLocator and copied into the
        /// factory's array.
        /// </summary>
        internal Object GetValueFromLocator(OracleConnection conn, UDTPickleCollectionLocatorInst udtInst, bool bFromCollectionInst, out OracleUdtStatus[] elemStatusArray)
        {
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Entry | OracleTraceTag.UDT,
                    OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.GetValueFromLocator,
                    FullTypeName);
            }

            try
            {
                //object factory is either custom type factory or array factory
                UDTPickleCollectionLocatorInst collLocPickleInst = udtInst;

                //Get Custom Type Instance
                if (m_customTypeFactory is IOracleCustomTypeFactory && !bFromCollectionInst)
                {
                    IOracleCustomType retVal = (IOracleCustomType)
                        ((IOracleCustomTypeFactory)m_customTypeFactory).CreateObject();

                    if (retVal != null)
                    {
                        retVal.ToCustomObject(conn, collLocPickleInst);
                    }

                    elemStatusArray = null;

                    return retVal;
                }
                else
                {
                    //Array of primitives, DBNull
                    int elemCount = 0;
                    // The reader is null for an empty collection, and GetElementsFromReader then
                    // returns the freshly created array. The reader is disposed here whether or
                    // not copying succeeds.
                    OracleDataReader datareader = GetDataReaderFromLocator(conn, udtInst, out elemCount);
                    Object retVal;
                    try
                    {
                        retVal = GetElementsFromReader(conn, (IOracleArrayTypeFactory)m_customTypeFactory, datareader, elemCount, out elemStatusArray);
                    }
                    finally
                    {
                        if (datareader != null)
                        {
                            datareader.Dispose();
                        }
                    }

                    return retVal;
                }
            }
            catch (Exception e)
            {
                OracleException.HandleError(OracleTraceLevel.Private, OracleTraceTag.Error,
                    OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.GetValueFromLocator, e);

                throw;
            }
            finally
            {
                if (ProviderConfig.m_bTraceLevelPrivate)
                {
                    Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Exit | OracleTraceTag.UDT,
                        OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.GetValueFromLocator,
                        FullTypeName);
                }
            }
        }

        /// <summary>
        /// Writes one column as a JSON value chosen by the element's UDTDbType; a DBNull column
        /// writes null before any type is checked. Binary values become hyphenated hex text, so
        /// bytes 0x0A, 0xFF give "0A-FF", and an empty array gives null. Type codes without a case
        /// write nothing.
        /// </summary>
        internal void WriteBuiltInElementFromReader(OracleDataReader elementsReader, System.Text.Json.Utf8JsonWriter writer, UDTBasedType udtType, int index)
        {
            if (elementsReader.IsDBNull(index))
            {
                writer.WriteNullValue();
                return;
            }

            switch (udtType.UDTTypeCode)
            {
                case UDTDbType.BFile:
                    Byte[] bfileVal = (Byte[])elementsReader.GetValue(index);

                    if (bfileVal == null || bfileVal.Length == 0)
                        writer.WriteNullValue();
                    else
                        writer.WriteStringValue(BitConverter.ToString(bfileVal));

                    return;
                case UDTDbType.BinaryDouble:
                case UDTDbType.Double:
                    writer.WriteNumberValue(elementsReader.GetDouble(index));
                    return;
                case UDTDbType.BinaryFloat:
                case UDTDbType.Float:
                    writer.WriteNumberValue(elementsReader.GetFloat(index));
                    return;
                case UDTDbType.Blob:
                case UDTDbType.LongRaw:
                case UDTDbType.Raw:
                    Byte[] blobVal = (Byte[])elementsReader.GetValue(index);

                    if (blobVal == null || blobVal.Length == 0)
                        writer.WriteNullValue();
                    else
                        writer.WriteStringValue(BitConverter.ToString(blobVal));

                    return;
                case UDTDbType.Byte:
                    writer.WriteNumberValue(elementsReader.GetByte(index));
                    return;
                case UDTDbType.Char:
                case UDTDbType.Clob:
                case UDTDbType.Long:
                case UDTDbType.NClob:
                case UDTDbType.NChar:
                case UDTDbType.NVarchar2:
                case UDTDbType.Varchar2:
                case UDTDbType.XmlType:
                case UDTDbType.Ref:
                    writer.WriteStringValue(elementsReader.GetString(index));
                    return;
                case UDTDbType.Date:
                case UDTDbType.TimeStamp:
                case UDTDbType.TimeStampLTZ:
                case UDTDbType.TimeStampTZ:
                    // Dates and all timestamp kinds are read through GetDateTime and written with
                    // the writer's DateTime string form, which is ISO 8601.
                    writer.WriteStringValue(elementsReader.GetDateTime(index));
                    return;
                case UDTDbType.Int16:
                    writer.WriteNumberValue(elementsReader.GetInt16(index));
                    return;
                case UDTDbType.Int32:
                    writer.WriteNumberValue(elementsReader.GetInt32(index));
                    return;
                case UDTDbType.Int64:
                    writer.WriteNumberValue(elementsReader.GetInt64(index));
                    return;
                case UDTDbType.IntervalDS:
                    // Day-to-second intervals become TimeSpan text: 1 day, 2 hours, 3 minutes and
                    // 4 seconds give "1.02:03:04". Year-to-month intervals are written as an Int64
                    // number.
                    writer.WriteStringValue(elementsReader.GetTimeSpan(index).ToString());
                    return;
                case UDTDbType.IntervalYM:
                    writer.WriteNumberValue(elementsReader.GetInt64(index));
                    return;
                case UDTDbType.Number:
                case UDTDbType.Numeric:
                    // Chooses the narrowest read from precision and scale. Scale at most 0 with
                    // prec - scale below 10 reads Int32, as for NUMBER(9,0). Below 19 reads Int64,
                    // as for NUMBER(12,-2), where 12 + 2 = 14. Precision under 8 reads float, as
                    // for NUMBER(5,2). Under 16 reads double, as for NUMBER(10,2). Anything else
                    // reads decimal, as for NUMBER(20,4).
                    UDTNumberType numType = (UDTNumberType)udtType;

                    int scale = numType.m_scale;
                    int prec = numType.m_precision;

                    if (scale <= 0 && (prec - scale) < 10) 
                    {
                        writer.WriteNumberValue(elementsReader.GetInt32(index));
                    }
                    else if (scale <= 0 && (prec - scale) < 19)
                    {
                        writer.WriteNumberValue(elementsReader.GetInt64(index));
                    }
                    else if ((prec < 8) && (((scale <= 0) && (prec - scale <= 38)) ||
                                            ((scale > 0) && (scale <= 44))))
                    {
                        writer.WriteNumberValue(elementsReader.GetFloat(index));
                    }
                    else if (prec < 16)
                    {
                        writer.WriteNumberValue(elementsReader.GetDouble(index));
                    }
                    else
                    {
                        writer.WriteNumberValue(elementsReader.GetDecimal(index));
                    }

                    return;
                default:
                    break;
            }
        }

        /// <summary>
        /// Writes the rows of the element reader as JSON values. A zero count or a null reader
        /// writes no values.
        /// </summary>
        internal void WriteElementsFromReader(OracleConnection conn, System.Text.Json.Utf8JsonWriter writer, OracleDataReader elementsReader, int elementCount)
        {
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Entry | OracleTraceTag.UDT,
                    OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.WriteElementsFromReader,
                    FullTypeName);
            }

            UDTBasedType elemType = m_elementType;

            try
            {
                if (elementCount == 0 || elementsReader == null)
                {
                    return;
                }

                bool bRead = false;

                for (int i = 0; i < elementCount; i++)
                {
                    bRead = false;

                    try
                    {
                        // As in GetElementsFromReader, an OracleException numbered 1405 counts as
                        // a read row, so a value is still written for that row.
                        bRead = elementsReader.Read();
                    }
                    catch (Exception e)
                    {
                        if (e is OracleException)
                        {
                            if (((OracleException)e).Number == 1405)
                                bRead = true;
                            else
                                throw e;
                        }
                        else
                            throw e;
                    }

                    // If rows run out before elementCount, writing stops, and no placeholder
                    // values are written for the missing rows.
                    if (!bRead)
                        break;

                    // Set the value
                    if (elementsReader.IsDBNull(1))
                    {
                        writer.WriteNullValue();
                    }
                    else
                    {
                        if (elemType.IsUDTType && !elemType.IsXmlType)
                        {
                            // Object elements are written with WriteStringValue, so the text from
                            // GetUDTJsonString appears as a quoted string inside the array.
                            writer.WriteStringValue(elementsReader.GetUDTJsonString(1));
                        }
                        else
                        {
                            WriteBuiltInElementFromReader(elementsReader, writer, elemType, 1);
                        }
                    }
                }

                return;
            }
            catch (Exception e)
            {
                OracleException.HandleError(OracleTraceLevel.Private, OracleTraceTag.Error,
                    OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.WriteElementsFromReader, e);

                throw;
            }
            finally
            {
                if (ProviderConfig.m_bTraceLevelPrivate)
                {
                    Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Exit | OracleTraceTag.UDT,
                        OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.WriteElementsFromReader,
                        FullTypeName);
                }
            }
        }

        /// <summary>
        /// Writes a locator collection's elements as bare JSON values and opens or closes no array
        /// itself. The reader from GetDataReaderFromLocator is disposed here even when writing
        /// fails, and an empty collection writes nothing.
        /// </summary>
        internal void WriteJsonFromLocator(OracleConnection conn, System.Text.Json.Utf8JsonWriter writer, UDTPickleCollectionLocatorInst udtInst)
        {
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Entry | OracleTraceTag.UDT,
                    OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.WriteJsonFromLocator,
                    FullTypeName);
            }

            try
            {
                OracleDataReader datareader = null;

                try
                {
                    //Array of primitives, UDT Labels, Nested UDTs
                    int elemCount = 0;
                    datareader = GetDataReaderFromLocator(conn, udtInst, out elemCount);
                    WriteElementsFromReader(conn, writer, datareader, elemCount);
                }
                finally
                {
                    if (datareader != null)
                    {
                        datareader.Dispose();
                    }
                }

                return;
            }
            catch (Exception e)
            {
                OracleException.HandleError(OracleTraceLevel.Private, OracleTraceTag.Error,
                    OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.WriteJsonFromLocator, e);

                throw;
            }
            finally
            {
                if (ProviderConfig.m_bTraceLevelPrivate)
                {
                    Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Exit | OracleTraceTag.UDT,
                        OracleTraceClassName.UDTCollectionType, OracleTraceFuncName.WriteJsonFromLocator,
                        FullTypeName);
                }
            }
        }

        /// <summary>
        /// Writes the collection as a JSON array property called name, with the pickled instance
        /// writing the elements. When HasMetaData is true, type metadata is loaded through the
        /// connection first. The instance must be a UDTPickleCollectionInst, or the cast throws.
        /// </summary>
        internal override void WriteJson(OracleConnection conn, System.Text.Json.Utf8JsonWriter writer, string name, IUDTPickleInst udtInst)
        {
            UDTPickleCollectionInst pickledInst = (UDTPickleCollectionInst)udtInst;

            if (HasMetaData)
                conn.GetUDTTypeMetaData(this);

            writer.WriteStartArray(name);

            pickledInst.WriteUnpickleElements(conn, writer);

            writer.WriteEndArray();
        }

        /// <summary>
        /// Same as the named overload, but it writes an unnamed array, which the JSON writer
        /// accepts only where a value is expected, not a property.
        /// </summary>
        internal override void WriteJson(OracleConnection conn, System.Text.Json.Utf8JsonWriter writer, IUDTPickleInst udtInst)
        {
            UDTPickleCollectionInst pickledInst = (UDTPickleCollectionInst)udtInst;

            if (HasMetaData)
                conn.GetUDTTypeMetaData(this);


            writer.WriteStartArray();

            pickledInst.WriteUnpickleElements(conn, writer);

            writer.WriteEndArray();
        }

        /// <summary>
        /// Decides nullness after the base check. A custom object counts as null only if it
        /// implements INullable and its IsNull is true. An array, even an empty one, never counts
        /// as null. Any other type is rejected with ArgumentException naming the value's type and
        /// the collection.
        /// </summary>
        internal override bool IsNullCustomValue(OracleConnection conn, int attrIndex, Object value, Object udtStatusArray)
        {
            if (base.IsNullCustomValue(conn, attrIndex, value, udtStatusArray))
                return true;

            if (value is IOracleCustomType)
            {
                if (value is INullable)
                    return ((INullable)value).IsNull;
            }
            else if (value is Array)
            {
                return false;
            }
            else
            {
                throw new System.ArgumentException(
                OracleStringResourceManager.GetErrorMesg(-2903,"'" + value.GetType().FullName + "'",
                                                         "'" + FullTypeName + "'"));
            }
            
            return false;
        }

        /// <summary>
        /// Converts a user array into element instances, using the length of its first dimension.
        /// Each slot goes to the element type's IsNullCustomValue with its index and the status
        /// array, so that check can consult the slot's status. Slots judged null get a null
        /// instance; the others go through the element's CreateAttrInstance. An empty array yields
        /// an empty instance array, not null.
        /// </summary>
        internal IUDTCustomInst[] PopulateElements(OracleConnection conn, Array elements, OracleUdtStatus[] elemStatusArray)
        {
            int arrayLen = elements.GetLength(0);

            if (arrayLen > 0)
            {
                IUDTCustomInst[] retVal = new IUDTCustomInst[arrayLen];
                Object element = null;

                for (int i = 0; i < arrayLen; i++)
                {
                    element = elements.GetValue(i);

                    if (m_elementType.IsNullCustomValue(conn, i, element, elemStatusArray))
                    {
                        retVal[i] = m_elementType.CreateNullCustomInstance();
                    }
                    else
                    {
                        retVal[i] = m_elementType.CreateAttrInstance(conn, i, element, elemStatusArray);
                    }
                }

                return retVal;
            }
            else
            {
                // create a empty collection
                return new IUDTCustomInst[0];
            }            
        }

        /// <summary>
        /// Builds an instance from a plain array. The type is described first, which sets the
        /// element CustomTypeCode; then SetElements takes the array and the optional statuses.
        /// </summary>
        internal UDTCollectionInst CreateCollectionInstance(OracleConnection conn, Array elements,
                                                            OracleUdtStatus[] elementStatusArray)
        {
            DescribeCustomType(conn);

            UDTCollectionInst collInst = new UDTCollectionInst(this);

            collInst.SetElements(conn, elements, elementStatusArray);

            return collInst;
        }
    }
}
