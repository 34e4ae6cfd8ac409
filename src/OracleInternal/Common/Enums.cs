namespace OracleInternal.Common
{
    //Possible values of TraceLevel. 
    internal enum OracleTraceLevel
    {
        /// <summary>
        /// Each level other than None is its own bit, so levels combine with bitwise OR; for
        /// example Public | Network gives 5.
        /// </summary>
        None    = 0,
        Public  = 1,
        Private = 2,
        Network = 4,
        Secure  = 8,
        /// <summary>
        /// Config is bit 28 (0x10000000), well above the other bits, so it never overlaps them.
        /// </summary>
        Config  = 268435456,
    };

    /// <summary>
    /// Represents the parse mode of a tnsnames.ora - either first parse or a re-parse after the resolve operation
    /// encountered a format error (in the latter case, a different listener should be targetted in the same file)
    /// </summary>
    internal enum ParseMode
    {
        /// <summary>
        /// None is 0, so an unset ParseMode field reads as None.
        /// </summary>
        None,
        FirstParse,
        /// <summary>
        /// Implies that the source file should be parsed again in anticipation that 
        /// another listener is chosen to connect. 
        /// </summary>
        ReParseTnsNames
    }

    internal enum PoolerItemOwnership
    {
        Exclusive,
        Shared
    }

    /// <summary>
    /// promotable transaction type 
    /// </summary>
    internal enum PromotableTransaction
    {
        /// <summary>
        /// Promotable is 0, so an unset PromotableTransaction field reads as Promotable, not Local.
        /// </summary>
        Promotable,
        Local
    }

    //Used for setting the SQLT directive in the function ocigparm_set
    internal enum SQLT
    {
        /// <summary>
        /// Values are fixed type codes, not a running sequence: there are gaps, and BOL at 0xfc is
        /// declared before NTY at 0x6c. Members must not be renumbered.
        /// </summary>
        CHR = 0x01,         /* variable character string */
        NUM = 0x02,         /* zoned decimal */
        INT = 0x03,         /* binary integer */
        FLT = 0x04,         /* floating point number */
        STR = 0x05,         /* null-terminated string */
        VNU = 0x06,         /* variable numeric (OCINumber) */
        PDN = 0x07,         /* packed decimal numeric */
        LNG = 0x08,         /* long */
        VCS = 0x09,         /* variable character string */
        NON = 0x0a,         /* null/empty PCC descriptor entry */
        RID = 0x0b,         /* rowid */
        DAT = 0x0c,         /* date in oracle format */
        VBI = 0x0f,         /* variable binary */
        BFLT = 0x15,        /* binary float */
        BDBL = 0x16,        /* binary double */
        BIN = 0x17,         /* binary data(DTYBIN) */
        LBI = 0x18,         /* long binary */
        UIN = 0x44,         /* unsigned integer */
        SLS = 0x5b,         /* 2 4-byte nums containing ptr and len of enc buffer */
        LVC = 0x5e,         /* Long VARCHAR pseudotype */
        LVB = 0x5f,         /* Long RAW pseudotype */
        AFC = 0x60,         /* ANSI fixed char */
        AVC = 0x61,         /* ANSI var char */
        IBFL = 0x64,        /* binary float - portable */
        IBDL = 0x65,        /* binary double - portable */
        CUR = 0x66,         /* cursor type */
        RDD = 0x68,         /* rowid descriptor */
        LAB = 0x69,         /* label type */
        OSL = 0x6a,         /* slblscale */
        BOL = 0xfc,         /* BOOL type */

        NTY = 0x6c,         /* named object type (SQLT_NAMEDTYPE) */
        INTY = 0x6d,        /* embedded named object type (that is, an instantiation described within the type code) */
        REF = 0x6e,         /* ref type (SQLT_REF) */
        IREF = 0x6f,        /* inaccessible ref */

        CLOB = 0x70,        /* SQLT_CLOB SQLT_CFILEE SQLT_CFILE  */
        BLOB = 0x71,        /* SQLT_BLOB SQLT_BFILEE SQLT_BFILE  */

        BFILEE = 0x72,      /* BFILE descriptor: SQLT_BFILEE        */
        CFILEE = 0x73,      /* CLOB and NCLOB file descriptor type: SQLT_CFILEE   */
        RSET = 0x74,        /* result set type (SQLT_RSET) */
        JSON = 0x77,        /* OSON type  */
        NCO = 0x7a,         /* SQL name collection */
        VST = 0x9b,         /* OCIString type */
        ODT = 0x9c,         /* OCIDate type   */

        /// <summary>
        /// The decimal in each comment is the hex value written out; for example 0xb4 is 180.
        /// </summary>
        DTYSTAMP = 0xb4,    /* OTimestamp. 180 */
        DTYSTZ = 0xb5,      /* OTimestampTZ 181*/
        DTYIYM = 0xb6,      /* OIntervalYM 182*/
        DTYIDS = 0xb7,      /* OIntervalDS 183*/         
        DATE = 0xb8,        /* OTimestampDate 184*/
        TIME = 0xb9,        /* OTimestampTime 185*/       
        TIME_TZ = 0xba,     /* OTimestampTimeTZ 186 */    
        TIMESTAMP = 0xbb,   /* OTimestampTimestamp 187 */  
        TIMESTAMP_TZ = 0xbc,/* OTimestampTimestampTZ 188*/
        INTERVAL_YM = 0xbd, /* OTimestampIntervalYM 189*/ 
        INTERVAL_DS = 0xbe, /* OTimestampIntervalDS 190*/ 
        URID = 0xd0,
        DTYSLTZ = 0xe7,     /* OTimestampLTZ 231 */        
        TIMESTAMP_LTZ = 0xe8,     /* OTimestampTimestampLTZ 232 */ 
        PNTY = 0xf1,        /* pickled type */

        /// <summary>
        /// FILE and BFILE both equal BFILEE, so the three names are aliases of one value. A switch
        /// cannot list them as separate cases, and ToString may print any of them.
        /// </summary>
        FILE   =  SQLT.BFILEE,
        CFILE  =  SQLT.CFILEE,
        BFILE  =  SQLT.BFILEE
    }

    internal enum SessionType
    {
        Non_Proxy = 0,
        Single_Session_Proxy,
        Two_Session_Proxy
    }

    internal enum SqlStatementType
    {
        /// <summary>
        /// SELECT is 0, so an unset SqlStatementType reads as SELECT.
        /// </summary>
        SELECT,
        DML,
        PLSQL,
        OTHERS
    }
}
