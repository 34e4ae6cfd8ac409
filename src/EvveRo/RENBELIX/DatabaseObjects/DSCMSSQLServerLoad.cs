/*
 * Reads column metadata for a SQL Server source statement or table and hands it, row by row, to
 * the statement's column mapping. It also copies the source rows into the warehouse and wraps the
 * source command in an incremental filter. The three static methods share state through Default:
 * error text accumulates in ComandResult, a failed mapping clears bDSMappedTable, and
 * DSCNTGetDSStCMD holds the source command. MountControls rewrites that command in place, and
 * ExecuteBulkCopy runs whatever it holds when called, so a filter takes effect only if
 * MountControls ran first. ExecuteBulkCopy reports through its DSBulkCopyConfirm reference: 1
 * means loaded, -1 means failed or cancelled, and 0 lets the next load path run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    /// <summary>
    /// Holds no fields of its own. Every method is static and works through Default's shared fields
    /// and the statement passed in by reference.
    /// </summary>
    public class DSCMSSQLServerLoad
    {

        public delegate void DoPreview();
        public delegate void DoException(string message);


        /// <summary>
        /// Fills the statement's column mapping from a SQL Server source. It builds one or more
        /// candidate metadata batches, reads the source table's primary-key order, then runs the
        /// candidates in turn and passes each returned column to MappingColumns until one batch
        /// completes. On failure it appends an error to ComandResult, clears bDSMappedTable and
        /// returns. It never sets that flag to true itself.
        /// </summary>
        public static void NCreateMappingColumns(ref RENBELIX.Model.DSStatement stmCurr)
        {
            try
            {
                // Bracketed primary-key column names in key_ordinal order. A column's position in
                // this list, plus one, becomes its key number in the mapping.
                System.Collections.ArrayList dsArlMapPrimaryKey = new System.Collections.ArrayList();

                string line_cTipoMapeado = string.Empty;
                string line_cNomeDoCampo = string.Empty;
                string line_cTipoCampo = string.Empty;
                string line_Varchar_Column_Size = string.Empty;
                string line_Varchar_Precision = string.Empty;
                string line_Varchar_Scale = string.Empty;
                bool line_Varchar_is_nullable = false;
                bool line_Varchar_Primary_Key = false;

                // Key number for the current column: 0 when the column is outside the primary key,
                // otherwise its 1-based position in the key.
                int dsNRColsPriKeyMap = 0;
                // Running column position passed to MappingColumns. It is incremented before each
                // use, so the first column read gets 1.
                int line_Order = 0;

                // Both connections opened below use this one string, resolved from the statement's
                // data source key.
                string dsStrConnect = RENBELIX.DatabaseObjects.RENBELIXMapping.GetStringConnect(stmCurr.vStatement_DataSource_Key);
                // Candidate metadata batches. The reading loop further down tries them in list
                // order until one completes.
                List<string> dsSqlCmds = new List<string>();


                // ////////////////////////////////////////////////////////////////////////////////////////
                // Testa a / as conexões.
                //
                using (System.Data.SqlClient.SqlConnection cSQLDataSource = new System.Data.SqlClient.SqlConnection(dsStrConnect))
                {

                    // connecta na origem para testar.
                    try
                    {
                        // This open only proves the source is reachable. The connection is
                        // disposed at the end of the using block, and a fresh one is opened later
                        // for the metadata queries.
                        cSQLDataSource.Open();
                        // The server name is recorded only when none is stored yet; an existing
                        // value is kept.
                        if (string.IsNullOrEmpty(EvveRo.Default.DSinfo_SRVNAME)) EvveRo.Default.DSinfo_SRVNAME = cSQLDataSource.DataSource.ToString();
                    }

                    catch (Exception eException1)
                    {
                        // The message is appended behind a '||' separator, so earlier messages
                        // already in ComandResult stay in place.
                        EvveRo.Default.ComandResult +=
                                           (
                                           "||" +
                                           string.Format(("[DS ERROR: SQLServer 0303,{0}] {1}: There was an error communicating with the data source ({2}). Check your credentials and try again. If this error persists, contact your data base administrator." + "{3}{4}- {5}"),
                                           RENBELIX.Model.DSToolkit.LineNumber(46),
                                           EvveRo.Default.DSinfo_TableName,
                                           Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Name,
                                           Default.gAppCstLineBreak,
                                           Default.gAppCstLineBreak,
                                           eException1.Message)

                                          );
                        EvveRo.Default.bDSMappedTable = false;
                        return;
                    }

                } // using source




                // ////////////////////////////////////////////////////////////////////////////////////////
                // Solicita metadadas da origem.
                //
                EvveRo.Default.DSCNTMkTgSQLCMD = string.Empty;
                string sql = string.Empty;
                // A plain SELECT is cloned whole into an empty temp table, so the server itself
                // works out the result's column types. TOP(000) asks for zero rows, so only the
                // column shape is copied. The test reads Work_StatementTemp, while the clone is
                // built from Work_LoadStatement.
                if (stmCurr.Work_StatementTemp.ToUpper().StartsWith("SELECT"))
                {
                    sql = "SELECT TOP(000) * into [#" + Default.DSinfo_Name_Statement + "] FROM (" + stmCurr.Work_LoadStatement + ") AS [CLONE_" + Default.DSinfo_Name_Statement + "]";

                    // The batch drops any earlier temp table of that name, creates the clone and
                    // lists its columns from tempdb's catalog in column_id order. A temp table is
                    // visible only to the session that made it, so all three steps travel in one
                    // command.
                    dsSqlCmds.Add(
                                  "IF OBJECT_ID(N'tempdb..#" + Default.DSQuotMarks(EvveRo.Default.DSinfo_Name_Statement) + "', N'U') IS NOT NULL \r\n" +
                                  "                                                    DROP TABLE[#" + EvveRo.Default.DSinfo_Name_Statement + "];\r\n" +
                                  "                                                 " + sql + ";\r\n" +
                                  "                                                 SELECT c.name 'Column Name',t.Name 'Data type',c.max_length 'Max Length',c.precision,\r\n" +
                                  "                                                          c.scale ,c.is_nullable,ISNULL(i.is_primary_key, 0) 'Primary Key'\r\n" +
                                  "                                                      FROM tempdb.sys.columns c  INNER JOIN  sys.types t ON c.user_type_id = t.user_type_id\r\n" +
                                  "                                                        LEFT OUTER JOIN tempdb.sys.index_columns ic ON ic.object_id = c.object_id AND ic.column_id = c.column_id\r\n" +
                                  "                                                        LEFT OUTER JOIN tempdb.sys.indexes i ON ic.object_id = i.object_id AND ic.index_id = i.index_id\r\n" +
                                  "                                                            WHERE c.object_id = OBJECT_ID('tempdb.dbo.[#" + Default.DSQuotMarks(EvveRo.Default.DSinfo_Name_Statement) + "]') ORDER BY c.column_id;"
                                  );
                }
                else if (stmCurr.Work_StatementTemp.ToUpper().StartsWith("WITH") && stmCurr.Work_StatementTemp.ToUpper().Contains("SELECT ") && stmCurr.Work_StatementTemp.ToUpper().IndexOf("SELECT ") != stmCurr.Work_StatementTemp.ToUpper().LastIndexOf("SELECT "))
                {
                    // A statement starting with WITH that holds at least two 'SELECT ' keywords is
                    // treated as a CTE. Its clone must keep the WITH head and wrap only a trailing
                    // SELECT. The position set here is overwritten inside the loop before it is
                    // used.
                    int dsLastSelect = stmCurr.Work_LoadStatement.ToUpper().LastIndexOf("SELECT ");

                    // Each 'SELECT ' is marked case-insensitively with a leading bar, and the text
                    // is split there. For 'WITH a AS (SELECT x FROM t) SELECT x FROM a' the pieces
                    // are 'WITH a AS (', 'SELECT x FROM t) ' and 'SELECT x FROM a'.
                    List<string> sqlCmds = Default.DSReplace(stmCurr.Work_LoadStatement, "SELECT ", "|SELECT ", StringComparison.CurrentCultureIgnoreCase).Split('|').ToList();

                    // Walks from the last piece back to the third, giving one candidate for each
                    // SELECT after the first. Piece 0 is the WITH head and piece 1 is the first
                    // CTE body, which cannot stand alone. With the three pieces above, only i = 2
                    // runs.
                    for (int i = sqlCmds.Count - 1; i >= 2; i--)    // jump the first select column headers
                    {
                        // last select in sql
                        dsLastSelect = stmCurr.Work_LoadStatement.ToUpper().IndexOf(sqlCmds[i].ToUpper());

                        // The split point is the first place that piece's text appears in the
                        // statement. Everything before it, the CTE definitions, stays in front,
                        // and the rest becomes the derived table that SELECT TOP(000) copies. For
                        // the example this gives, before Light_Statement, 'WITH a AS (SELECT x
                        // FROM t) SELECT TOP(000) * into [#n] FROM (SELECT x FROM a) AS
                        // [CLONE_n];'.
                        sql = RENBELIX.DatabaseObjects.RENBELIXMapping.Light_Statement(stmCurr.Work_LoadStatement.Substring(0, dsLastSelect) +
                                                                            " \r\n                                            "
                                                                            + "SELECT TOP(000) * into [#" + EvveRo.Default.DSinfo_Name_Statement + "] \r\n" +
                                                                            "                                            FROM (" + stmCurr.Work_LoadStatement.Substring(dsLastSelect) +
                                                                            ") AS [CLONE_" + EvveRo.Default.DSinfo_Name_Statement + "];");


                        // Candidates are added starting from the last SELECT, so the outermost
                        // query is tried before the inner ones.
                        dsSqlCmds.Add(
                                      "IF OBJECT_ID(N'tempdb..#" + EvveRo.Default.DSinfo_Name_Statement + "', N'U') IS NOT NULL \r\n" +
                                      "                                                        DROP TABLE [#" + EvveRo.Default.DSinfo_Name_Statement + "];\r\n" +
                                      "                                                        " + sql + ";\r\n" +
                                      "                                                        SELECT c.name 'Column Name',t.Name 'Data type',c.max_length 'Max Length',c.precision, \r\n" +
                                      "                                                                    c.scale ,c.is_nullable,ISNULL(i.is_primary_key, 0) 'Primary Key' \r\n" +
                                      "                                                             FROM tempdb.sys.columns c  INNER JOIN  sys.types t ON c.user_type_id = t.user_type_id \r\n" +
                                      "                                                                LEFT OUTER JOIN tempdb.sys.index_columns ic ON ic.object_id = c.object_id AND ic.column_id = c.column_id \r\n" +
                                      "                                                                LEFT OUTER JOIN tempdb.sys.indexes i ON ic.object_id = i.object_id AND ic.index_id = i.index_id \r\n" +
                                      "                                                                    WHERE c.object_id = OBJECT_ID('tempdb.dbo.[#" + Default.DSQuotMarks(EvveRo.Default.DSinfo_Name_Statement) + "]') ORDER BY c.column_id;"
                                      );

                    }
                }
                else
                {
                    // Only the primary key's index is joined, so a column gets one row whatever
                    // other indexes hold it. ORDER BY 7 desc,1 lists primary-key columns first and
                    // the rest by name, unlike the clone queries, which keep column_id order.
                    dsSqlCmds.Add("SELECT DISTINCT c.name 'Column Name',t.Name 'Data type',c.max_length 'Max Length',c.precision ,c.scale ,c.is_nullable,ISNULL(i.is_primary_key, 0) 'Primary Key'\r\n"
                                + "                                                    FROM  sys.columns c \r\n"
                                + "                                                        INNER JOIN  sys.types t ON c.user_type_id = t.user_type_id\r\n"
                                + "                                                            LEFT OUTER JOIN sys.index_columns ic ON ic.object_id = c.object_id AND ic.column_id = c.column_id\r\n"
                                + "                                                                AND ic.index_id = (SELECT pk.index_id FROM sys.indexes pk WHERE pk.object_id = c.object_id AND pk.is_primary_key = 1)\r\n"
                                + "                                                            LEFT OUTER JOIN sys.indexes i ON ic.object_id = i.object_id AND ic.index_id = i.index_id\r\n"
                                + "                                                            WHERE c.object_id = OBJECT_ID('" + Default.DSQuotMarks(EvveRo.Default.DSinfo_Name_Statement) + "')\r\n" +
                                  "                                                            ORDER BY 7 desc,1");
                }

                // Conecta para obter o dicionario for the table
                using (System.Data.SqlClient.SqlConnection cnMMSQLServerSvr = new System.Data.SqlClient.SqlConnection(dsStrConnect))
                {

                    // connecta no servidor nativo
                    try
                    {
                        // The metadata runs on this second connection. Each candidate batch
                        // creates and reads its temp table within this one session.
                        cnMMSQLServerSvr.Open();
                    }
                    catch (Exception cmSQLServerSvrConnectException)
                    {
                        // Unlike the first connection test, this failure path writes nothing to
                        // the log through DSUtilLog. It only appends to ComandResult and clears
                        // the mapping flag.
                        var line = "";

                        var sError = cmSQLServerSvrConnectException.Message;
                        if (sError.Contains("#" + Default.DSinfo_Name_Statement))
                            sError = "Invalid syntax or components.";

                        line = line +
                               ("[DS ERROR :  5555]." + RENBELIX.Model.DSToolkit.LineNumber(121) + "] Connection failed while mapping table: " +
                                Default.DSinfo_TableName + " - "
                                + sError + "||\r\n");

                        Default.ComandResult += line;
                        EvveRo.Default.bDSMappedTable = false;
                        return;
                    }



                    // tenta ler as informações
                    try
                    {
                        System.Data.SqlClient.SqlCommand cmGatherInfo;
                        System.Data.SqlClient.SqlDataReader drGatherInfo = null;
                        var sqlPrimaryKey = "";

                        // One command object serves the key query and every candidate batch; only
                        // CommandText changes between them.
                        cmGatherInfo = new System.Data.SqlClient.SqlCommand("", cnMMSQLServerSvr);

                        // A CommandTimeout of 0 removes the time limit, so a slow cloned statement
                        // is not cut off while its metadata is gathered.
                        cmGatherInfo.CommandTimeout = 0;


                        // ////////////////////////////////////////////////////////////////////////////////////////
                        // Recupera as Chaves Primarias
                        // 
                        try
                        {
                            // Builds 'schema.table' when a schema is set, otherwise the bare table
                            // name. With no table name the key lookup is skipped and every column
                            // gets key number 0.
                            string dsSchemaTableName = string.IsNullOrEmpty(stmCurr.vStatement_DsSchemaName) ? stmCurr.vStatement_DsTableName : stmCurr.vStatement_DsSchemaName + "." + stmCurr.vStatement_DsTableName;

                            if (!string.IsNullOrEmpty(dsSchemaTableName))
                            {
                                // Lists the table's primary-key columns ordered by key_ordinal, so
                                // list position matches key order. Quotes in the name are doubled
                                // so the OBJECT_ID literal stays intact.
                                sqlPrimaryKey =
                                    "select s.name as SchemaName, t.name as TableName, tc.name as ColumnName, ic.key_ordinal as KeyOrderNr\r\n" +
                                    "                                                        from\r\n" +
                                    "                                                            sys.schemas s\r\n" +
                                    "                                                            inner join sys.tables t on s.schema_id=t.schema_id\r\n" +
                                    "                                                            inner join sys.indexes i on t.object_id=i.object_id\r\n" +
                                    "                                                            inner join sys.index_columns ic on i.object_id=ic.object_id and i.index_id=ic.index_id\r\n" +
                                    "                                                            inner join sys.columns tc on ic.object_id=tc.object_id and ic.column_id=tc.column_id\r\n" +
                                    "                                                        where i.is_primary_key=1 and i.object_id = OBJECT_ID('" + dsSchemaTableName.Replace("'", "''") + "') order by ic.key_ordinal"
                                    ;



                                cmGatherInfo.CommandText = sqlPrimaryKey;
                                // Any failure here is swallowed by the empty catch below, keeping
                                // whatever keys were read so far, and the mapping still goes
                                // ahead.
                                drGatherInfo = cmGatherInfo.ExecuteReader();
                                while (drGatherInfo.Read())
                                {
                                    // Names are stored bracketed, so they compare in the same
                                    // DSBracket form as the lookup inside the column loop.
                                    dsArlMapPrimaryKey.Add(Default.DSBracket(drGatherInfo["ColumnName"].ToString()));
                                }
                                drGatherInfo.Close();
                            }
                        }
                        catch { }



                        // The loop breaks after the first batch that completes. Only the last
                        // batch's exception ends the whole mapping through the handler below.
                        foreach (var sqlCmd in dsSqlCmds)
                        {
                            try
                            {
                                cmGatherInfo.CommandText = sqlCmd;
                                drGatherInfo = cmGatherInfo.ExecuteReader();

                                // DisplayInfoStructure(0) runs before the rows of each attempted
                                // batch. DisplayInfoStructure(2) runs once, after the loop ends
                                // without an exception.
                                RENBELIX.DatabaseObjects.RENBELIXMapping.DisplayInfoStructure(0, "");

                                while (drGatherInfo.Read())
                                {
                                    line_cNomeDoCampo = drGatherInfo.GetValue(0).ToString();
                                    // The type name is uppercased and passed as both the source
                                    // type and the mapped type, so no type translation happens
                                    // here.
                                    line_cTipoCampo = drGatherInfo.GetValue(1).ToString().ToUpper();
                                    // max_length is the catalog's byte length. The MAX types
                                    // report -1, which Convert.ToInt32 passes through unchanged.
                                    line_Varchar_Column_Size = drGatherInfo.GetValue(2).ToString();
                                    line_Varchar_Precision = drGatherInfo.GetValue(3).ToString();
                                    line_Varchar_Scale = drGatherInfo.GetValue(4).ToString();
                                    line_Varchar_is_nullable = drGatherInfo.GetValue(5).Equals(true);
                                    // is_primary_key can be NULL through the outer join, which is
                                    // why the query wraps it in ISNULL. Equals(true) holds only
                                    // for a boxed true, so false and DBNull both give false.
                                    line_Varchar_Primary_Key = drGatherInfo.GetValue(6).Equals(true);

                                    line_cTipoMapeado = line_cTipoCampo;
                                    line_Order += 1;
                                    // IndexOf returns -1 for a column outside the key, so adding
                                    // one yields 0. With key (Id, Seq), Seq gets 2 and a non-key
                                    // column gets 0.
                                    dsNRColsPriKeyMap = dsArlMapPrimaryKey.IndexOf(Default.DSBracket(line_cNomeDoCampo)) + 1;

                                    // stmCurr is passed on by reference, so MappingColumns works
                                    // on the caller's own statement variable.
                                    RENBELIX.DatabaseObjects.RENBELIXMapping.MappingColumns(
                                                                                   ref stmCurr,
                                                                                   line_Order,
                                                                                   line_cNomeDoCampo,
                                                                                   line_cTipoMapeado,
                                                                                   line_cTipoCampo,
                                                                                   Convert.ToInt32(line_Varchar_Column_Size),
                                                                                   Convert.ToInt32(line_Varchar_Precision),
                                                                                   Convert.ToInt32(line_Varchar_Scale),
                                                                                   line_Varchar_Primary_Key, dsNRColsPriKeyMap);
                                }
                                drGatherInfo.Close();
                                // Stopping after the first completed batch keeps the inner-SELECT
                                // candidates from adding a second set of columns to the mapping.
                                break;
                            }
                            catch
                            {
                                // A failing batch gives way to the next candidate. The last
                                // one's exception is rethrown unchanged, so it reaches the
                                // tblInfoException handler with its message.
                                if (sqlCmd == dsSqlCmds[dsSqlCmds.Count - 1]) throw;
                            }
                        }

                        RENBELIX.DatabaseObjects.RENBELIXMapping.DisplayInfoStructure(2, "");

                    }
                    catch (Exception tblInfoException)
                    {
                        // Unlike the open failures, this message carries the full load statement.
                        // The accumulated ComandResult is written to the log before the flag is
                        // cleared.
                        EvveRo.Default.ComandResult += ("||" + "[DS ERROR : 01052." + RENBELIX.Model.DSToolkit.LineNumber(189) + "] The connection failed during the table mapping :" + EvveRo.Default.DSinfo_TableName + ".\r\ninvalid syntax or components. \r\n'" + stmCurr.Work_LoadStatement
                                                        + "'\r\n\r\n - " + tblInfoException.Message + "\r\n");

                        Default.DSUtilLog("            " + Default.ComandResult, Default.DSCNTMkTgSQLCMD, Default.gAppCnstETLProdNam, 1, false, false, false, false);
                        EvveRo.Default.bDSMappedTable = false;
                        return;
                    }

                }  // concluido metadados de origem

            }
            catch (Exception eException1)
            {
                // Catches anything outside the inner handlers, such as resolving the connection
                // string or building the batches. It reports it in the same format as a metadata
                // failure.
                Default.ComandResult += ("||" + "[DS ERROR : 01052." + RENBELIX.Model.DSToolkit.LineNumber(201) + "] The connection failed during the table mapping :" + EvveRo.Default.DSinfo_TableName + ".\r\ninvalid syntax or components. \r\n'" + stmCurr.Work_LoadStatement
                                            + "'\r\n\r\n - " + eException1.Message + "\r\n");
                Default.DSUtilLog("            " + Default.ComandResult, Default.DSCNTMkTgSQLCMD, Default.gAppCnstETLProdNam, 1, false, false, false, false);

                Default.bDSMappedTable = false;
            }


        }

        /// <summary>
        /// Loads the rows of DSCNTGetDSStCMD into the warehouse target. It first tries direct
        /// INSERT ... SELECT statements run on the warehouse, which need the warehouse to reach the
        /// source database by name. If those do not succeed, it streams the rows with SqlBulkCopy.
        /// LocalComandResult is a by-value copy, so its text reaches the caller only where it is
        /// also appended to ComandResult.
        /// </summary>
        public static void ExecuteBulkCopy(ref RENBELIX.Model.DSStatement stmCurr, string LocalComandResult, ref Int32 DSBulkCopyConfirm)
        {
            // The loop runs once, or twice when the conventional load fails with a syntax error
            // and the command is reset to the light statement at the end. Every other path reaches
            // a break.
            while (true)
            {
                // Receives the warehouse connection's server name. It is compared below with the
                // source server name held in strSrvDSNativeInstanceName.
                string strSrvDSNativeName = "";
                // Bracketed source database name, sometimes followed by a schema. It is used to
                // qualify table names in the direct-load statements.
                string DSDBNativeName = "";
                string strSrvDSNativeInstanceName = "";
                string dsStrConnect = RENBELIX.DatabaseObjects.RENBELIXMapping.GetStringConnect(stmCurr.vStatement_DataSource_Key);

                // Server identification runs only while no InstanceName is cached for this data
                // source. Once the direct path caches one, later calls skip straight to the load
                // attempts.
                if (string.IsNullOrEmpty(EvveRo.Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_InstanceName))
                {   // create this instance                
                    using (System.Data.SqlClient.SqlConnection cnDSNative = new System.Data.SqlClient.SqlConnection(dsStrConnect))
                    {

                        // connecta na origem
                        try
                        {
                            cnDSNative.Open();
                            // A successful open marks the data source Connected.
                            if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status != RENBELIX.Model.DataSourceStatus.Connected)
                                Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status = RENBELIX.Model.DataSourceStatus.Connected;

                        }
                        catch (Exception eException0xA)
                        {
                            LocalComandResult += "[DS ERROR : 0306." + RENBELIX.Model.DSToolkit.LineNumber(230) + "] " + EvveRo.Default.DSinfo_TableName + " - " + eException0xA.Message + "\r\n";
                            DSBulkCopyConfirm = -1;
                            Default.ComandResult +=
                                                (
                                                "||" +
                                                string.Format(("[DS ERROR: ODBC 0303,{0}] {1}: There was an error communicating with the data source ({2}). Check your credentials and try again. If this error persists, contact your data base administrator." + "{3}{4}- {5}"),
                                                RENBELIX.Model.DSToolkit.LineNumber(232),
                                                EvveRo.Default.DSinfo_TableName,
                                                Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Name,
                                                Default.gAppCstLineBreak,
                                                Default.gAppCstLineBreak,
                                                eException0xA.Message)
                                               );
                            EvveRo.Default.bDSMappedTable = false;

                            // This break leaves the while loop, so a source that cannot be opened
                            // ends the method with DSBulkCopyConfirm at -1 and no load attempted.
                            break;
                        }

                        ////////
                        // Determina se é a fonte adequada.
                        ////////
                        using (System.Data.SqlClient.SqlConnection cnSQLWarehouseSvr = new System.Data.SqlClient.SqlConnection(Default.sDataWarehouse_StringConnect))
                        {
                            try
                            {
                                // A warehouse open failure sets -1 but does not leave the block.
                                // The identification below still runs, and the -1 keeps both load
                                // paths from running.
                                cnSQLWarehouseSvr.Open();
                            }
                            catch (Exception eException1)
                            {
                                LocalComandResult += "[DS ERROR : 0307.7407] " + EvveRo.Default.DSinfo_TableName + " - " + eException1.Message + "\r\n\r\n" + EvveRo.Default.DSCNTMkTgSQLCMD + "\r\n";
                                EvveRo.Default.ComandResult += LocalComandResult;
                                DSBulkCopyConfirm = -1;
                            }
                            // A cancellation request becomes -1 instead of an exception, so a
                            // cancelled run winds down through the same checks as a failure.
                            try { Default.cancelToken.Token.ThrowIfCancellationRequested(); } catch { DSBulkCopyConfirm = -1; }

                            string strSrvWarehouseWorkstation = cnSQLWarehouseSvr.WorkstationId;
                            strSrvDSNativeName = cnSQLWarehouseSvr.DataSource;
                            string strSrvDSNativeWorkstation = cnDSNative.WorkstationId;
                            // The database name is bracketed so it can prefix table names in the
                            // direct-load statements.
                            DSDBNativeName = Default.DSBracket(cnDSNative.Database);
                            strSrvDSNativeInstanceName = cnDSNative.DataSource;


                            // For data source key 1, the default warehouse schema is appended
                            // unless the command already names it in brackets. This gives a
                            // '[db].[schema]' prefix.
                            if (stmCurr.vStatement_DataSource_Key == 1 && !Default.DSCNTGetDSStCMD.ToUpper().Contains(Default.DSBracket(Default.vDataWarehouse_Schema_Default.ToUpper())))
                                DSDBNativeName += "." + Default.DSBracket(Default.vDataWarehouse_Schema_Default);

                            // When the two connections report different server names, each server
                            // is asked for @@SERVERNAME, with MACHINENAME as the fallback, so two
                            // different aliases for one server can still match. A failure keeps
                            // whatever values were read so far.
                            if (!string.IsNullOrEmpty(strSrvDSNativeName) && strSrvDSNativeName != strSrvDSNativeInstanceName)
                            {
                                try
                                {
                                    // A NULL @@SERVERNAME comes back as DBNull, whose ToString is
                                    // empty, and that empty value triggers the MACHINENAME query.
                                    strSrvDSNativeName = new System.Data.SqlClient.SqlCommand("SELECT @@SERVERNAME AS 'Server Name'", cnSQLWarehouseSvr) { CommandTimeout = 1500 }.ExecuteScalar().ToString();

                                    if (string.IsNullOrEmpty(strSrvDSNativeName))
                                        strSrvDSNativeName = new System.Data.SqlClient.SqlCommand("SELECT SERVERPROPERTY('MACHINENAME')  AS 'Server Name'", cnSQLWarehouseSvr) { CommandTimeout = 1500 }.ExecuteScalar().ToString();


                                    strSrvDSNativeInstanceName = new System.Data.SqlClient.SqlCommand("SELECT @@SERVERNAME AS 'Server Name'", cnDSNative) { CommandTimeout = 1500 }.ExecuteScalar().ToString();

                                    if (string.IsNullOrEmpty(strSrvDSNativeInstanceName))
                                        strSrvDSNativeInstanceName = new System.Data.SqlClient.SqlCommand("SELECT SERVERPROPERTY('MACHINENAME')  AS 'Server Name'", cnDSNative) { CommandTimeout = 1500 }.ExecuteScalar().ToString();

                                }
                                catch { }
                            }

                            try
                            {
                                // These credential suffixes are added before the comparison that
                                // gates the direct load, so they become part of the compared text.
                                strSrvDSNativeName += cnSQLWarehouseSvr.Credential == null ? "" : string.Format(" - {0} ", cnSQLWarehouseSvr.Credential);
                                strSrvDSNativeInstanceName += cnDSNative.Credential == null ? "" : string.Format(" - {0} ", cnDSNative.Credential);
                            }
                            catch { }

                            Default.DSUtilLog("            Server Identification -> DataWarehouse:[" + strSrvWarehouseWorkstation + "]/[" + strSrvDSNativeName + "] ; DataSouce:[" + strSrvDSNativeWorkstation + "]/[" + strSrvDSNativeInstanceName + "], Database:" + DSDBNativeName, "", Default.gAppCnstETLProdNam, 40, true, Default.gAppFlagDebugLevel_on, false, false);
                        } // cnSQLWarehouseSvr

                    } // using
                } // Tem que criar a instancia


                #region Uma String Connect [Connection to the server loading]

                // && binds tighter than ||. Unless a failure or cancellation set -1 above, a
                // direct load is attempted when an instance name is cached, or when both sides
                // resolved to the same server, compared without case or brackets. Only then can
                // one server see the source database by name.
                if (DSBulkCopyConfirm != -1 && (!string.IsNullOrEmpty(Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_InstanceName) || !string.IsNullOrEmpty(strSrvDSNativeName) && Default.DSLowerUnBracket(strSrvDSNativeName) == Default.DSLowerUnBracket(strSrvDSNativeInstanceName)))
                {
                    // Caches the database name, with any schema, as the data source's
                    // InstanceName. This cache is what lets later calls skip identification.
                    if (string.IsNullOrEmpty(Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_InstanceName)) Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_InstanceName = DSDBNativeName;

                    int iPosColumn = 0;
                    // On a call that skipped identification, DSDBNativeName is still empty, so the
                    // cached value supplies the prefix.
                    if (string.IsNullOrEmpty(DSDBNativeName)) DSDBNativeName = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_InstanceName;


                    #region Loads Direct Load if feasible
                    // The rewriting below works on this copy and leaves DSCNTGetDSStCMD itself
                    // unchanged.
                    string SqlQuery = Default.DSCNTGetDSStCMD;
                    string sqlQueryGroupBy = string.Empty;
                    if (SqlQuery.ToUpper().StartsWith("WITH"))
                    {
                        // Each loop repeats until no match is left, so runs of spaces collapse
                        // fully: 'FROM   t' needs two passes to become 'FROM t'. This evens out
                        // spacing around FROM and JOIN before the keyword searches below.
                        do { SqlQuery = Default.DSReplace(SqlQuery, "FROM  ", "FROM ", StringComparison.CurrentCultureIgnoreCase); } while (SqlQuery.ToUpper().Contains("FROM  "));
                        do { SqlQuery = Default.DSReplace(SqlQuery, "FROM[", "FROM [", StringComparison.CurrentCultureIgnoreCase); } while (SqlQuery.ToUpper().Contains("FROM["));
                        do { SqlQuery = Default.DSReplace(SqlQuery, "]FROM", "] FROM", StringComparison.CurrentCultureIgnoreCase); } while (SqlQuery.ToUpper().Contains("]FROM"));

                        do { SqlQuery = Default.DSReplace(SqlQuery, "JOIN  ", "JOIN ", StringComparison.CurrentCultureIgnoreCase); } while (SqlQuery.ToUpper().Contains("JOIN  "));
                        do { SqlQuery = Default.DSReplace(SqlQuery, "JOIN[", "JOIN [", StringComparison.CurrentCultureIgnoreCase); } while (SqlQuery.ToUpper().Contains("JOIN["));
                        do { SqlQuery = Default.DSReplace(SqlQuery, "]JOIN", "] JOIN", StringComparison.CurrentCultureIgnoreCase); } while (SqlQuery.ToUpper().Contains("]JOIN"));

                        // Splits a CTE at its last SELECT. sqlQueryGroupBy receives the final
                        // query and SqlQuery keeps the WITH definitions, so the INSERT can go
                        // between them as 'WITH ... Insert into target (cols) SELECT ...'.
                        sqlQueryGroupBy = SqlQuery.Substring(SqlQuery.ToUpper().LastIndexOf("SELECT"));
                        SqlQuery = SqlQuery.Substring(0, SqlQuery.ToUpper().LastIndexOf("SELECT"));   // last select
                    }

                    // iPosColumn lands just after the last FROM keyword. For 'SELECT a FROM t', '
                    // FROM ' starts at 8, so iPosColumn is 13, sqlFront is 'SELECT a FROM' and
                    // sqlTail is 't'. For a CTE the search covers only the WITH part. With no FROM
                    // found it stays 0, and no direct load is tried or logged.
                    if (SqlQuery.ToUpper().Contains("]FROM["))
                        iPosColumn = (SqlQuery.ToUpper().LastIndexOf("]FROM[") + 5);
                    else if (SqlQuery.ToUpper().Contains(" FROM["))
                        iPosColumn = (SqlQuery.ToUpper().LastIndexOf(" FROM[") + 5);
                    else if (SqlQuery.ToUpper().Contains(" FROM "))
                        iPosColumn = (SqlQuery.ToUpper().LastIndexOf(" FROM ") + 5);


                    string sqlParm = string.Empty;
                    if (iPosColumn != 0)   // Diagnostico de Alias
                    {

                        // sqlTail starts at the first table name, which is where a database prefix
                        // has to be inserted.
                        string sqlTail = SqlQuery.Substring(iPosColumn).TrimStart();
                        string sqlFront = SqlQuery.Substring(0, iPosColumn);

                        // For a data source flagged vDataSource_isDW, the command is first run on
                        // the warehouse as written, with no database prefix.
                        if (EvveRo.Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_isDW)
                        {
                            if (string.IsNullOrEmpty(sqlQueryGroupBy))
                            {
                                // The target columns come from Work_LoadInsertColumns, so the
                                // SELECT list must match them in count and order.
                                sqlParm = "Insert into " + Default.DSCNTOutTgtName + " (" + stmCurr.Work_LoadInsertColumns + ") " + SqlQuery + ";";
                            }
                            else
                            {
                                sqlParm = SqlQuery + " \r\n                                            "
                                                   + "Insert into " + Default.DSCNTOutTgtName + " (" + stmCurr.Work_LoadInsertColumns + ") \r\n" +
                                                   "                                                                             " + sqlQueryGroupBy + ";";

                            }

                            // Only a true result from DataWarehouseNonQuery marks success. A false
                            // leaves DSBulkCopyConfirm unchanged for the next attempt.
                            if (EvveRo.Default.DataWarehouseNonQuery(sqlParm, 3600, false, false))
                                DSBulkCopyConfirm = 1;

                        }
                        // Second attempt: qualify with the database and [dbo]. It is skipped when
                        // either side already names dbo, or the tail already holds a multipart
                        // '].[' name that would end up with a second schema.
                        if (DSBulkCopyConfirm != 1 && !DSDBNativeName.ToUpper().Contains("[DBO]") && !DSDBNativeName.ToUpper().Contains("DBO.")
                                                   && !sqlTail.ToUpper().Contains("[DBO]") && !sqlTail.ToUpper().Contains("DBO.") && !sqlTail.ToUpper().Contains("].["))
                        {
                            if (string.IsNullOrEmpty(sqlQueryGroupBy))
                            {
                                // With DSDBNativeName '[Sales]', sqlFront 'SELECT a FROM' and
                                // sqlTail 't JOIN u ON t.k = u.k', this gives 'Insert into target
                                // (cols) SELECT a FROM [Sales].[dbo].t JOIN [Sales].[dbo].u ON t.k
                                // = u.k;'.
                                sqlParm = "Insert into " + Default.DSCNTOutTgtName + " (" + stmCurr.Work_LoadInsertColumns + ") \r\n" +
                          "                                                                              " + sqlFront + " " + DSDBNativeName + ".[dbo]." + (sqlTail.ToUpper().Contains(" JOIN ") ? Default.DSReplace(sqlTail, " JOIN ", " JOIN " + DSDBNativeName + ".[dbo].", StringComparison.CurrentCultureIgnoreCase) : sqlTail) + ";";

                            }
                            else
                            {
                                // For a CTE, every ' FROM ' and ' JOIN ' in the WITH part is
                                // prefixed, and the INSERT and the final SELECT follow unchanged.
                                // Tables named only in the final SELECT get no prefix.
                                sqlParm = Default.DSReplace(Default.DSReplace(SqlQuery, " FROM ", " FROM " + DSDBNativeName + ".[dbo].", StringComparison.CurrentCultureIgnoreCase), " JOIN ", " JOIN " + DSDBNativeName + ".[dbo].", StringComparison.CurrentCultureIgnoreCase) + " \r\n"
                                                  + "                                            "
                                                  + "Insert into " + Default.DSCNTOutTgtName + " (" + stmCurr.Work_LoadInsertColumns + ") \r\n" +
                                                    "                                                                             " + sqlQueryGroupBy + ";";

                            }

                            if (EvveRo.Default.DataWarehouseNonQuery(sqlParm, 3600, false, false))
                                DSBulkCopyConfirm = 1;

                        }

                        // Third attempt: prefix with DSDBNativeName alone. When key 1 appended a
                        // schema, a table t becomes '[db].[schema].t'.
                        if (DSBulkCopyConfirm != 1)
                        {
                            if (string.IsNullOrEmpty(sqlQueryGroupBy))
                            {
                                sqlParm = "Insert into " + Default.DSCNTOutTgtName + " (" + stmCurr.Work_LoadInsertColumns + ") \r\n" +
                                                   "                                                                              " + sqlFront + " " + DSDBNativeName + "." + (sqlTail.ToUpper().Contains(" JOIN ") ? Default.DSReplace(sqlTail, " JOIN ", " JOIN " + DSDBNativeName + ".", StringComparison.CurrentCultureIgnoreCase) : sqlTail) + ";";

                            }
                            else
                            {
                                sqlParm = Default.DSReplace(Default.DSReplace(SqlQuery, " FROM ", " FROM " + DSDBNativeName + ".", StringComparison.CurrentCultureIgnoreCase), " JOIN ", " JOIN " + DSDBNativeName + ".", StringComparison.CurrentCultureIgnoreCase) + " \r\n"
                                                  + "                                            "
                                                  + "Insert into " + Default.DSCNTOutTgtName + " (" + stmCurr.Work_LoadInsertColumns + ") \r\n" +
                                                    "                                                                             " + sqlQueryGroupBy + ";";

                            }
                            if (Default.DataWarehouseNonQuery(sqlParm, 3600, false, false))
                            {
                                DSBulkCopyConfirm = 1;
                            }

                        }

                        // Fourth attempt: the [dbo] form again, this time without the '].['
                        // exclusion, so a tail holding a multipart name also gets the prefix.
                        if (DSBulkCopyConfirm != 1 && !DSDBNativeName.ToUpper().Contains("[DBO]") && !sqlTail.ToUpper().Contains("[DBO]")
                                                   && !DSDBNativeName.ToUpper().Contains("DBO.") && !sqlTail.ToUpper().Contains("DBO."))
                        {
                            if (string.IsNullOrEmpty(sqlQueryGroupBy))
                            {
                                sqlParm = "Insert into " + Default.DSCNTOutTgtName + " (" + stmCurr.Work_LoadInsertColumns + ") \r\n" +
                                                   "                                                                              " + sqlFront + " " + DSDBNativeName + ".[dbo]." + (sqlTail.ToUpper().Contains(" JOIN ") ? Default.DSReplace(sqlTail, " JOIN ", " JOIN " + DSDBNativeName + ".[dbo].", StringComparison.CurrentCultureIgnoreCase) : sqlTail) + ";";

                            }
                            else
                            {
                                sqlParm = Default.DSReplace(Default.DSReplace(SqlQuery, " FROM ", " FROM " + DSDBNativeName + ".[dbo].", StringComparison.CurrentCultureIgnoreCase), " JOIN ", " JOIN " + DSDBNativeName + ".[dbo].", StringComparison.CurrentCultureIgnoreCase) + " \r\n"

                                                  + "                                            "
                                                  + "Insert into " + Default.DSCNTOutTgtName + " (" + stmCurr.Work_LoadInsertColumns + ") \r\n" +
                                                    "                                                                             " + sqlQueryGroupBy + ";";

                            }

                            if (Default.DataWarehouseNonQuery(sqlParm, 3600, false, false))
                            {
                                DSBulkCopyConfirm = 1;
                            }

                        }

                        // The row count is read from the statement's _Temp table in the output
                        // schema. The statement text is added to the log in debug-mapping mode.
                        if (DSBulkCopyConfirm == 1)
                        {
                            int rowCount = Default.DataWarehouse_Count(Default.DSinfo_Name_Statement + "_Temp", Default.vDataWarehouse_Out_Schema.ToString().Trim());
                            Default.DSUtilLog(string.Format("            Direct Command! {0} rows loaded {1}", rowCount, Default.gAppFlagDebugMapping_on ? "\r\n" + sqlParm : ""), sqlParm, Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, false, false);
                        }
                        else
                        {
                            // A failure is only logged. DSBulkCopyConfirm keeps its value, so a 0
                            // hands over to the conventional load below.
                            Default.DSUtilLog("            Direct command failure!" + (Default.gAppFlagDebugMapping_on ? "\r\n" + sqlParm : ""), sqlParm, Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, false, false);
                        }

                    }

                    #endregion Loads Direct Load if feasible
                }

                // The conventional path runs whenever no earlier step set 1 or -1, including when
                // the direct path was skipped.
                if (DSBulkCopyConfirm == 0)
                {
                    #region Initialize the Connection

                    try
                    {
                        using (System.Data.SqlClient.SqlConnection dsConnectionString = new System.Data.SqlClient.SqlConnection(dsStrConnect))
                        {

                            // An open failure is recorded but not rethrown. The ExecuteReader
                            // below then fails on the closed connection and lands in the catch for
                            // eException4.
                            try { dsConnectionString.Open(); }
                            catch (Exception eException5)
                            {
                                Default.ComandResult += "[DS ERROR : 0306." + RENBELIX.Model.DSToolkit.LineNumber(428) + "] " + EvveRo.Default.DSinfo_TableName + " - " + eException5.Message + "\r\n";
                                LocalComandResult += "[DS ERROR : 0306." + RENBELIX.Model.DSToolkit.LineNumber(429) + "] " + EvveRo.Default.DSinfo_TableName + " - " + eException5.Message + "\r\n";
                            }

                            // Execute the SQL to Copy the database
                            System.Data.SqlClient.SqlCommand dataLanding = new System.Data.SqlClient.SqlCommand(Default.DSCNTGetDSStCMD, dsConnectionString) { CommandTimeout = 0 }; // getting the data
                            Default.DSUtilLog(dataLanding.CommandText.ToString(), "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);
                            // The full, unrewritten command is read with no time limit. The reader
                            // stays open on the source while the bulk copy pulls rows into the
                            // warehouse, so both connections are open at once.
                            System.Data.SqlClient.SqlDataReader drDataLoading = dataLanding.ExecuteReader();

                            using (System.Data.SqlClient.SqlConnection cnSQLWarehouseSvr = new System.Data.SqlClient.SqlConnection(Default.sDataWarehouse_StringConnect)) // writing the data
                            {
                                try
                                {
                                    cnSQLWarehouseSvr.Open();
                                }
                                catch (Exception eException1)
                                {
                                    LocalComandResult += "[DS ERROR : 0307.7407] " + EvveRo.Default.DSinfo_TableName + " - " + eException1.Message + "\r\n\r\n" + EvveRo.Default.DSCNTMkTgSQLCMD + "\r\n";
                                    EvveRo.Default.ComandResult += LocalComandResult;
                                    DSBulkCopyConfirm = -1;
                                }
                                try { Default.cancelToken.Token.ThrowIfCancellationRequested(); } catch { DSBulkCopyConfirm = -1; }
                                // Performing a conventional copy

                                if (DSBulkCopyConfirm == 0)
                                {
                                    Default.DSUtilLog("Conventional load!", "", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, false, false);

                                    using (System.Data.SqlClient.SqlBulkCopy dtCopyWrite = new System.Data.SqlClient.SqlBulkCopy(cnSQLWarehouseSvr))
                                    {

                                        // No column mappings are added, so source columns go to
                                        // the destination by position. The command's column order
                                        // must match the target table.
                                        dtCopyWrite.DestinationTableName = Default.DSCNTOutTgtName;

                                        dtCopyWrite.BatchSize = EvveRo.Default.gAppCnstETL_Defaut_Lines_BatchSize;

                                        dtCopyWrite.BulkCopyTimeout = 0;

                                        try
                                        {


                                            // The cast selects the DbDataReader overload of
                                            // WriteToServer. Rows flow from the source reader as
                                            // they are read, in batches of
                                            // gAppCnstETL_Defaut_Lines_BatchSize.
                                            dtCopyWrite.WriteToServer((System.Data.Common.DbDataReader)drDataLoading);
                                            DSBulkCopyConfirm = 1;
                                            int rowCount = 0;
                                            rowCount = EvveRo.Default.DataWarehouse_Count(EvveRo.Default.DSinfo_Name_Statement + "_Temp", Default.vDataWarehouse_Out_Schema.ToString().Trim());
                                            Default.DSUtilLog(string.Format("Command successfully! {0} rows loaded.", rowCount), "_", Default.gAppCnstETLProdNam, 60, false, Default.gAppFlagDebugMapping_on, false, false);
                                        }
                                        catch (Exception dtWriteException)
                                        {
                                            // Two message fragments are taken as a collation
                                            // mismatch and get explanatory text. LocalComandResult
                                            // is replaced rather than appended, so only this
                                            // failure's text feeds the retry test at the end.
                                            if (dtWriteException.Message.Contains("O id '") || dtWriteException.Message.Contains("The locale id '"))
                                                LocalComandResult = "[DS ERROR : 0311.7426,MSSQL] " + EvveRo.Default.DSinfo_TableName + " - Attention: Collate mismatch has occurred, and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field. \r\n" + dtWriteException.Message + "\r\n";
                                            else
                                                LocalComandResult = "[DS ERROR : 0311.7431] " + EvveRo.Default.DSinfo_TableName + " - " + dtWriteException.Message + "\r\n";

                                            Default.ComandResult += LocalComandResult;
                                        }
                                        finally
                                        {
                                            // dispose the Copy on read and write
                                            try { drDataLoading.Dispose(); } catch { } // read
                                            try { dtCopyWrite.Close(); } catch { } // write

                                            // Cancellation is checked after the copy, so a
                                            // cancelled run ends as -1 even when the write
                                            // succeeded.
                                            try { Default.cancelToken.Token.ThrowIfCancellationRequested(); } catch { DSBulkCopyConfirm = -1; }


                                            // indication of failure on the Copy
                                            if (LocalComandResult != "" && DSBulkCopyConfirm == 0)
                                            {
                                                // Logged only while the result is still 0, meaning
                                                // the write failed and no cancellation turned it
                                                // into -1. The entry carries the temp and warehouse
                                                // structures and the transformations for diagnosis.
                                                Default.DSUtilLog("[DS ERROR : 4304,MSSQL Server] " + LocalComandResult + "\r\n" +
                                                                  "                                            " + stmCurr.Work_LoadTempStructure + "\r\n" +
                                                                  "                                            " + stmCurr.Work_LoadFinalStructureinDW, "Statement : " + Default.DSCNTGetDSStCMD +
                                                                                                                           "\r\n" +
                                                                                                                           "                                            Sql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure + ")" +
                                                                                                                           "\r\n" +
                                                                                                                           "                                            Data Warehouse(" + stmCurr.Work_LoadFinalStructureinDW + ") " +
                                                                                                                           "\r\n" +
                                                                                                                           "                                            Transformation(" + stmCurr.Work_LoadTMP2FinalTransformations + ") ", Default.gAppCnstETLProdNam, 40, true, Default.gAppFlagDebugLevel_on, false, false);
                                            }

                                        }

                                    }  // dtCopyWrite close connection 

                                } // Tipo copia = 0 -> is a conventional copy

                            } // cnSQLWarehouseSvr - Close connection with DataWarehouse

                        } // close CopyConnect

                    }
                    catch (Exception eException4)
                    {
                        // Catches failures outside the write itself, such as the source read. They
                        // are classified the same way as write errors.
                        if (eException4.Message.Contains("O id '") || eException4.Message.Contains("The locale id '"))
                            LocalComandResult = "[DS ERROR : 0311.7426,MSSQL] " + EvveRo.Default.DSinfo_TableName + " - Attention: Collate mismatch has occurred, and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field. \r\n" + eException4.Message + "\r\n";
                        else
                            LocalComandResult = "[DS ERROR : 0311.7431] " + EvveRo.Default.DSinfo_TableName + " - " + eException4.Message + "\r\n";

                        Default.ComandResult += LocalComandResult;

                    }
                    finally
                    {


                        // Runs after either outcome of the conventional path and applies the same
                        // cancellation and failure checks as the inner finally.
                        try { Default.cancelToken.Token.ThrowIfCancellationRequested(); } catch { DSBulkCopyConfirm = -1; }

                        if (LocalComandResult != "" && DSBulkCopyConfirm == 0)
                        {
                            Default.DSUtilLog("[DS ERROR : 4306,MSSQL Server]  " + EvveRo.Default.DSinfo_TableName + "\r\n" + LocalComandResult + "\r\n" + stmCurr.Work_LoadTempStructure + "\r\n" + stmCurr.Work_LoadFinalStructureinDW, "Statement : " + Default.DSCNTGetDSStCMD +
                                                                                                             "\r\nSql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure + ")" +
                                                                                                             "\r\n               Data Warehouse(" + stmCurr.Work_LoadFinalStructureinDW + ") " +
                                                                                                             "\r\n               Transformation(" + stmCurr.Work_LoadTMP2FinalTransformations + ") ", Default.gAppCnstETLProdNam, 40, true, Default.gAppFlagDebugLevel_on, false, false);
                        }
                    }

                    #endregion Initialize the Connection
                }

                #endregion


                // One retry: a conventional failure whose text holds both 'syntax' and the 0311
                // code, while the active command still differs from Work_LoadStatement, resets
                // both to the light statement and loops again. After the reset the two are equal,
                // so a second failure cannot loop again.
                if (LocalComandResult != "" && DSBulkCopyConfirm != 1 && LocalComandResult.Contains("syntax") && LocalComandResult.Contains("0311") && Default.DSCNTGetDSStCMD != stmCurr.Work_LoadStatement)
                {
                    Default.DSUtilLog("The default statement is returned. Optimized command failed.",
                                                                 "\r\n" +
                                                                 "\t\t\t\t\t\t\tDSStCMD   ->  " + Default.DSCNTGetDSStCMD + " \r\n" +
                                                                 "\t\t\t\t\t\t\tStatement ->  " + stmCurr.Work_LoadStatement.ToString() + " \r\n" +
                                                                 "\t\t\t\t\t\t\tLight     ->  " + stmCurr.vStatement_SQLStatement_Light, Default.gAppCnstETLProdNam, 0, true, Default.gAppFlagDebugLevel_on, false, false);

                    // The assignment chains right to left: Work_LoadStatement takes the light
                    // statement, then DSCNTGetDSStCMD takes the same value.
                    Default.DSCNTGetDSStCMD = stmCurr.Work_LoadStatement = stmCurr.vStatement_SQLStatement_Light; // return to original
                    // Cleared so the retry starts with no carried-over error text.
                    LocalComandResult = "";
                    continue;
                }

                break;
            }
        }


        public static void MountControls()
        {
            string srcType = Default.DSCNTGetSrcType.ToUpper();


            // Type tests are substring matches applied in this order. Names containing DATE
            // (DATETIME, DATETIME2, SMALLDATETIME) take the date branch. BIT, FLOAT, MONEY,
            // DECIMAL or INT (BIGINT, SMALLINT, TINYINT) take the numeric branch. Anything else is
            // compared as quoted text, with a null value treated as empty.
            if (srcType.Contains("DATE"))
            {
                // A missing control value starts from 1900-01-01, so the first run reads rows
                // dated from then on.
                if (Default.DSinfo_DTCNT == null || Default.DSinfo_DTCNT == string.Empty)
                    Default.DSinfo_DTCNT = "1900-01-01";

                // The value goes through CONVERT(DATETIME) as a quoted literal, with any single
                // quotes doubled.
                Default.DSCNTGetDSStCMD = "SELECT * FROM (" + Default.DSCNTGetDSStCMD + ") AS DSRESULT  WHERE [<@CTLS_LSDT@>] >= CONVERT(DATETIME, '" + Default.DSinfo_DTCNT.Replace("'", "''") + "') ORDER by [<@CTLS_LSDT@>]";
            }
            else if (srcType.Contains("BIT") || srcType.Contains("FLOAT") || srcType.Contains("MONEY") || srcType.Contains("DECIMAL") || srcType.Contains("INT"))
            {
                // A missing numeric control value defaults to 0.
                if (Default.DSinfo_DTCNT == null || Default.DSinfo_DTCNT == string.Empty)
                    Default.DSinfo_DTCNT = "0";

                // The value is placed into the filter as a bare number, without quotes.
                Default.DSCNTGetDSStCMD = "SELECT * FROM (" + Default.DSCNTGetDSStCMD + ") AS DSRESULT  WHERE [<@CTLS_LSDT@>] >= " + Default.DSinfo_DTCNT + " ORDER by [<@CTLS_LSDT@>]";
            }
            else
                Default.DSCNTGetDSStCMD = "SELECT * FROM (" + Default.DSCNTGetDSStCMD + ") AS DSRESULT  WHERE [<@CTLS_LSDT@>] >= '" + (Default.DSinfo_DTCNT ?? string.Empty).Replace("'", "''") + "' ORDER by [<@CTLS_LSDT@>]";
        }

    }
}
