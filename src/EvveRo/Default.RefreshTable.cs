/*
 * Runs one statement's refresh into the SQL Server warehouse. RefreshTable first checks that the
 * statement and its data source can be used, settles the light SQL and the column list, and maps
 * the table structure with up to four attempts. It then turns tag templates into staging, delta
 * and load scripts chosen by job type. Data moves from the source into a _Temp staging table
 * through a per-source-type bulk loader, then from _Temp (for OData blocks, by way of _Temp2) into
 * the target, and finally log and statistics rows are copied from the warehouse into the metadata
 * system. All steps share the partial class's static fields: ComandResult collects error text,
 * with "||" marking a blocking error, and the parallel MasterTags/TranslTags lists drive every
 * placeholder replacement.
 */
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.Model;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace EvveRo
{
    internal static partial class Default
    {
        /// <summary>
        /// Update one table of metadata with the structure and detailed logs.
        /// </summary>
        /// <param name="StmId">ID selected via FMD.</param>
        /// <param name="LoadName">Name to be added as refresh run to filter the logs.</param>
        /// <param name="Loadtype">Type of the refresh Statement in the controller.</param>
        public static bool RefreshTable(int StmId, string LoadName, string Loadtype)
        {
            // Reset on every call because the refresh-criterion text is shared static state; the
            // load section sets it per job type, and it ends up in the criterion log line and the
            // statistics row.
            DSCNTInfRfrshTp = string.Empty;
            // An unknown statement ID returns false at once, before ComandResult or the
            // data-source entries are looked at.
            if (!dicStatement.ContainsKey(StmId))
                return false;
            DSStatement stmCurr = dicStatement[StmId];
            // The output schema is the data source's trimmed schema text, or an empty string when
            // the entry is null or its schema is blank, passed through WhatismySchemaName. The
            // result becomes the <@CTSCHEMANAME@> value and the literal written into every
            // [0_UnionID] column, so every warehouse object for this table is created under it.
            vDataWarehouse_Out_Schema = WhatismySchemaName(dicDataSource[stmCurr.vStatement_DataSource_Key] != null && !string.IsNullOrEmpty(dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Schema.ToString().Trim()) ?
                 dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Schema.ToString().Trim() : "");
            // Overall outcome of the load: the bulk loaders set it through ref and 1 means data
            // arrived. Only 1 makes the method return true and log "OK"; the exception path also
            // tests for -1 before adding its second error line.
            int result = 0;

            // Reset here for each table before any other step runs.
            DSCNTSaveFMD = false;
            // ComandResult is shared across calls and is not cleared here, so a "||" left by an
            // earlier step also blocks this table. The frozen and data-source checks run only when
            // no blocking error is recorded yet, so each message is appended at most once.
            if (!ComandResult.Contains("||"))
            {
                // A frozen statement adds a blocking message, and the check just after this block
                // then returns false without touching the warehouse.
                if (stmCurr.Work_Ctrl_isFreeze == 1)
                    ComandResult += "|| 8235 This table is frozen.";
                // A data source marked Unavailable blocks the refresh only when
                // DSDatasource.VerifyOutdated also returns false for its key. The message carries
                // the source name and the position from DSToolkit.LineNumber.
                if (dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status == DataSourceStatus.Unavailable && !DSDatasource.VerifyOutdated(stmCurr.vStatement_DataSource_Key))
                    ComandResult += String.Format("||[DS ERROR: 0404,{0}] There was an error communicating with the data source({1}).Check your credentials and try again.If this error persists, contact your data base administrator.", DSToolkit.LineNumber(), dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Name);
            }
            // Single exit for every blocking condition found so far, whether it was just added or
            // left in ComandResult by earlier work.
            if (ComandResult.Contains("||"))
                return false;

            // The chained assignment gives the load statement, the temp statement and the light
            // statement the same text. The light form is built from the full SQL only when it is
            // missing and is then stored back on the statement, so later refreshes of the same
            // statement reuse it.
            stmCurr.Work_LoadStatement =
                stmCurr.Work_StatementTemp =
                    stmCurr.vStatement_SQLStatement_Light = string.IsNullOrEmpty(stmCurr.vStatement_SQLStatement_Light) ? RENBELIXMapping.Light_Statement(stmCurr.vStatement_SQLStatement) : stmCurr.vStatement_SQLStatement_Light;
            // Access is claimed under the statement key before any work. The same call is repeated
            // before each warehouse step below, and ReleaseAccess_Allowed with the same key is
            // reached only after a completed load.
            CheckAllowed_access(stmCurr.vStatement_Key.ToString(), stmCurr.vStatement_Name_Statement);
            // The control column list is built once per statement. When BuildColumnList leaves it
            // empty although the statement already holds columns, ValidCtrColumnLst derives it
            // from the light SQL instead.
            if (string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList))
            {
                RENBELIXMapping.BuildColumnList(stmCurr.Work_StatementTemp, stmCurr);
                if (string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList) && stmCurr.vStamentColumnsList.Count > 0)
                    ValidCtrColumnLst(stmCurr, stmCurr.vStatement_SQLStatement_Light);
            }
            // Applies to sources that are not the warehouse and carry no dictionary metadata.
            // While the column list is still empty, their table is checked against the source
            // dictionary; their column list is then populated from the source.
            if (string.IsNullOrEmpty(dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_DictionaryMetadada) && !dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_isDW)
            {
                if (string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList))
                {
                    DSDatasource _dSDatasource = dicDataSource[stmCurr.vStatement_DataSource_Key];
                    RENBELIXMapping.ValidTableInDictionary(stmCurr, _dSDatasource);
                }

                DSPopuleteColumnList(stmCurr.vStatement_DataSource_Key);
            }

            // From here on a light statement always exists, falling back to the load statement
            // text.
            if (string.IsNullOrEmpty(stmCurr.vStatement_SQLStatement_Light))
                stmCurr.vStatement_SQLStatement_Light = stmCurr.Work_LoadStatement;
            // Statement name with brackets and the other markers removed by the two helpers. It
            // becomes the <@CTTBLNAME@> value, the base of the _Temp, _Temp2 and _TempStamp names,
            // and the table name in every log row.
            DSinfo_Name_Statement = DSUnWithoutHarps(DSUnBracket(stmCurr.vStatement_Name_Statement));


            // Runs the column validation again with the final light statement, so the control list
            // matches what the steps above settled on.
            ValidCtrColumnLst(stmCurr, string.IsNullOrEmpty(stmCurr.vStatement_SQLStatement_Light) ? RENBELIXMapping.Light_Statement(stmCurr.vStatement_SQLStatement) : stmCurr.vStatement_SQLStatement_Light);


            // Access is checked again, this time under the cleaned statement name.
            CheckAllowed_access(stmCurr.vStatement_Key.ToString(), DSinfo_Name_Statement);
            // Display name for the source table: "Orders" with schema "sales" becomes
            // "sales.Orders"; with no schema it stays "Orders".
            if (string.IsNullOrEmpty(stmCurr.vStatement_DsSchemaName))
                DSinfo_SchemaTableName = stmCurr.vStatement_DsTableName;
            else
                DSinfo_SchemaTableName = stmCurr.vStatement_DsSchemaName + "." + stmCurr.vStatement_DsTableName;
            // Template for adding and back-filling [0_UnionID] on an existing target, with
            // failures written to the warehouse ETL log as MT = 1 rows. Its tags stay literal
            // until the final tag pass near the end of the load, and it runs there only while it
            // is still non-empty.
            DSCNTMkUnionIDC = $"SET DATEFORMAT ymd; \r\n" +
                              "                            BEGIN TRY\r\n" +
                              "                              IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')\r\n" +
                              "                              BEGIN\r\n" +
                              "                                IF NOT EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE table_name = N'<@CTTBLNAME_QUOTE@>' AND column_name = N'0_UnionID' AND TABLE_SCHEMA = N'<@CTSCHEMANAME@>')\r\n" +
                              "                                   ALTER TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] ADD [0_UnionID] [nvarchar](100) NULL;\r\n" +
                              "                                IF EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE table_name = N'<@CTTBLNAME_QUOTE@>' AND column_name = N'0_UnionID' AND TABLE_SCHEMA = N'<@CTSCHEMANAME@>')\r\n" +
                              "                                   EXEC('UPDATE [<@CTSCHEMANAME@>].[<@CTTBLNAME_QUOTE@>] SET [0_UnionID] = ''<@CTSCHEMANAME@>'' where [0_UnionID] is null;')\r\n" +
                              "                              END\r\n" +
                              "                            END TRY\r\n" +
                              "                            BEGIN CATCH" +
                              $"{Environment.NewLine}                                 INSERT INTO {vDataWarehouse_zLog_ETLName} ([RefreshRunID],[Desc],[MT]) VALUES" +
                              $"{Environment.NewLine}                                                    ('{Entity_Instance}', 'Msg ' + Rtrim(CAST(0501203 AS  Char(15))) + ', Level ' + Rtrim(CAST(50 AS  Char(15))) + ', State ' + Rtrim(CAST(50 AS  Char(15))) + ', Line 0',1)," +
                              $"{Environment.NewLine}                                                    ('{Entity_Instance}', '          [<@CTSCHEMANAME@>].[<@CTTBLNAME_QUOTE@>] Error : ' + ERROR_MESSAGE(),1)" +
                              "\r\n                            END CATCH;" +
                              "\r\n                            \r\n                            ";
            // InsTablename is the cleaned source table name. When it is empty, or does not appear
            // (bracketed, upper-cased) in the load statement, it is replaced by what
            // TruncateAfterWord returns for the keyword FROM, and that value is also stored back
            // as the statement's source table name.
            InsTablename = DSUnWithoutHarps(DSUnBracket(stmCurr.vStatement_DsTableName));
            if (string.IsNullOrEmpty(InsTablename) || !DSBracket(stmCurr.Work_LoadStatement.ToUpper()).Contains(DSBracket(InsTablename.ToUpper())))
            {
                InsTablename = DSUnBracket(RENBELIXMapping.TruncateAfterWord(stmCurr.Work_LoadStatement, "FROM"));
                stmCurr.vStatement_DsTableName = InsTablename;
            }
            // The union snippets are reset before being rebuilt for this table; all four are
            // cleared again later if the source already supplies a [0_UnionID] column.
            DSCNTMkUnionIDC = DSCNTMkUnionADD = DSCNTMkUnionCTX = string.Empty;
            // Each union piece is a fragment spliced into larger SQL: a column definition appended
            // to a CREATE TABLE list, a select expression that writes a constant, and a column
            // name for the INSERT list.
            DSCNTMkUnionADD = ",[0_UnionID] [nvarchar](100) NULL";
            DSCNTMkUnionCTX = "'<@CTSCHEMANAME@>' as [0_UnionID],";
            // The schema literal replaces the tag form just set, so the value is fixed text from
            // here on. With schema "stage" this gives "'stage' as [0_UnionID],", and the trailing
            // comma lets it sit directly before the mapped column list.
            DSCNTMkUnionCTX = "'" + vDataWarehouse_Out_Schema.ToString().Trim() + "' as [0_UnionID],";
            DSCNTMkUnionCTL = "[0_UnionID],";
            // When the entity uses a control column, a second column named after the entity ID is
            // built the same way. Entity "E1" gives the name "[0_E1],", the definition ",[0_E1]
            // varchar(100) NULL" and the select piece "'E1' as [0_E1],".
            if (vEntity_ColumnContrl == 1)
            {

                DSCNTMkTgCOLNAM = "[0_" + vEntity_EntityID.ToString().Trim() + "],";
                DSCNTMkTgCOLADD = ",[0_" + vEntity_EntityID.ToString().Trim() + "] varchar(100) NULL";
                DSCNTMkTgCOLCTL = "'" + vEntity_EntityID.ToString().Trim() + "' as [0_" + vEntity_EntityID.ToString().Trim() + "],";
                // Script that, on an existing target, adds the entity column when it is missing
                // and fills every row with the entity ID. Failures go to the warehouse ETL log as
                // MT = 1 rows, which the log-copy step at the end forwards to the metadata system.
                DSCNTMkTgADDCTL = "" +
                                  "\r\n                                     BEGIN TRY\r\n" +
                                  "                                       IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')\r\n" +
                                  "                                       BEGIN\r\n" +
                                  "                                         IF NOT EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE table_name = N'<@CTTBLNAME_QUOTE@>' AND column_name = N'0_" + vEntity_EntityID.ToString().Trim() + " ' AND TABLE_SCHEMA = N'<@CTSCHEMANAME@>')\r\n" +
                                  "                                         BEGIN\r\n" +
                                  "                                           ALTER TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] ADD [0_" + vEntity_EntityID.ToString().Trim() + "] [nvarchar](100) NULL;\r\n" +
                                  "                                           EXEC('UPDATE [<@CTSCHEMANAME@>].[<@CTTBLNAME_QUOTE@>] SET [0_" + vEntity_EntityID.ToString().Trim() + "] = ''" + vEntity_EntityID.ToString().Trim() + "'';')\r\n" +
                                  "                                         END\r\n" +
                                  "                                       END\r\n" +
                                  "                                     END TRY\r\n" +
                                  "                                     BEGIN CATCH" +
                                  $"{Environment.NewLine}                                       INSERT INTO {vDataWarehouse_zLog_ETLName} ([RefreshRunID],[Desc],[MT]) VALUES" +
                                  $"{Environment.NewLine}                                                        ('{Entity_Instance}', 'Msg ' + Rtrim(CAST(0501203 AS  Char(15))) + ', Level ' + Rtrim(CAST(50 AS  Char(15))) + ', State ' + Rtrim(CAST(50 AS  Char(15))) + ', Line 0',1)," +
                                  $"{Environment.NewLine}                                                        ('{Entity_Instance}', '          [<@CTSCHEMANAME@>].[<@CTTBLNAME_QUOTE@>] Error : ' + ERROR_MESSAGE(),1)" +
                                  "\r\n                                     END CATCH;" +
                                  "\r\n                                     ";
                // Script of the same kind that checks both the entity column and [0_UnionID]
                // inside one table-exists guard. It runs on its own just before the main load and
                // can also be embedded in the load routines.
                DSCNTMkTgUDTCTL = "" +
                                  "\r\n                                     BEGIN TRY \r\n" +
                                  "                                        IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')\r\n" +
                                  "                                        BEGIN\r\n" +
                                  "                                        ";
                if (vEntity_ColumnContrl == 1)
                {
                    DSCNTMkTgUDTCTL += "" +
                                       "\r\n                                           IF NOT EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE table_name = N'<@CTTBLNAME_QUOTE@>' AND column_name = N'0_" + vEntity_EntityID.ToString().Trim() + "' AND TABLE_SCHEMA = N'<@CTSCHEMANAME@>')\r\n" +
                                       "                                           BEGIN \r\n" +
                                       "                                              ALTER TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] ADD [0_" + vEntity_EntityID.ToString().Trim() + "] [nvarchar](100) NULL;\r\n" +
                                       "                                              EXEC('UPDATE [<@CTSCHEMANAME@>].[<@CTTBLNAME_QUOTE@>] SET [0_" + vEntity_EntityID.ToString().Trim() + "] = ''" + vEntity_EntityID.ToString().Trim() + "'';')\r\n" +
                                       "                                           END\r\n" +
                                       "                                           ";
                }
                // The [0_UnionID] part is appended in every case. An added column is back-filled
                // through a nested EXEC so that the UPDATE is compiled only after the ALTER TABLE
                // has created the column; a plain UPDATE in the same batch would reference a
                // column that does not exist yet at compile time.
                DSCNTMkTgUDTCTL += "" +
                                   "\r\n                                           IF NOT EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE table_name = N'<@CTTBLNAME_QUOTE@>' AND column_name = N'0_UnionID' AND TABLE_SCHEMA = N'<@CTSCHEMANAME@>')\r\n" +
                                   "                                           BEGIN\r\n" +
                                   "                                              ALTER TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] ADD [0_UnionID] [nvarchar](100) NULL;\r\n" +
                                   "                                              EXEC('UPDATE [<@CTSCHEMANAME@>].[<@CTTBLNAME_QUOTE@>] SET [0_UnionID] = ''<@CTSCHEMANAME@>'';')\r\n" +
                                   "                                           END\r\n" +
                                   "                                        END\r\n" +
                                   "                                     END TRY\r\n" +
                                   "                                     BEGIN CATCH" +
                                   $"{Environment.NewLine}                                       INSERT INTO {vDataWarehouse_zLog_ETLName} ([RefreshRunID],[Desc],[MT]) " +
                                   $"{Environment.NewLine}                                                VALUES('{Entity_Instance}', 'Msg ' + Rtrim(CAST(0501203 AS  Char(15))) + ', Level ' + Rtrim(CAST(50 AS  Char(15))) + ', State ' + Rtrim(CAST(50 AS  Char(15))) + ', Line 0',1)," +
                                   $"{Environment.NewLine}                                                      ('{Entity_Instance}', '          [<@CTSCHEMANAME@>].[<@CTTBLNAME_QUOTE@>] Error : ' + ERROR_MESSAGE(),1)" +
                                   "\r\n                                     END CATCH;" +
                                   "\r\n                                    ";
            }
            else
            {
                // Without entity control every entity piece is empty. Each later use checks
                // IsNullOrEmpty or vEntity_ColumnContrl, so the scripts simply leave these pieces
                // out.
                DSCNTMkTgCOLNAM = DSCNTMkTgCOLADD = DSCNTMkTgCOLCTL = DSCNTMkTgADDCTL = DSCNTMkTgUDTCTL = string.Empty;
            }

            // DSTskEvCpLine holds the current task text. The retry loop overwrites it with "Retry
            // #n", and the failure path looks for that word to decide whether to write its
            // detailed log.
            DSTskEvCpLine = "         Upload - " + DSinfo_Name_Statement;
            // Progress lines go to the log with the product name and the debug-level flag; the
            // code position comes from DSToolkit.LineNumber.
            DSUtilLog(DSTskEvCpLine + " [RL " + DSToolkit.LineNumber() + "]", "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on);

            // Table name used in user-facing messages: the project name, a space, then the
            // statement name.
            DSinfo_TableName = DSinfo_PJTNAME + " " + DSinfo_Name_Statement;
            // The base SQL is logged before any tag replacement, so the log shows the statement as
            // configured.
            DSUtilLog("            SQL Statement Base: " + stmCurr.Work_LoadStatement, "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on);

            // Key and filter text are reset per call; DSColumnIsKey is later set to true only when
            // either of them was configured.
            DSinfo_DEFKey = string.Empty;
            DSinfo_DEFDT = string.Empty;
            if (!string.IsNullOrEmpty(stmCurr.vStatement_ActiveFilterColumns))
                DSinfo_DEFDT = stmCurr.vStatement_ActiveFilterColumns;
            if (!string.IsNullOrEmpty(stmCurr.vStatement_LoadPKColumns))
            {
                DSinfo_DEFKey = stmCurr.vStatement_LoadPKColumns;
                // PK list normalisation. "Id, Code" becomes "[Id],[ Code]" after wrapping, then
                // "[Id],[Code]" once padded brackets are trimmed. An already bracketed
                // "[Id],[Code]" first turns into "[[Id]],[[Code]]", and the double-bracket
                // replacements bring it back.
                DSinfo_DEFKey = "[" + DSinfo_DEFKey.Replace(",", "],[") + "]";
                DSinfo_DEFKey = DSinfo_DEFKey.Replace(" ]", "]").Replace("[ ", "[").Replace("[[", "[").Replace("]]", "]");
            }
            // Start time of this load. It becomes DTBegin in the statistics row and is the lower
            // bound when those rows are read back for copying.
            DTBSDateSTART = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            // Stops when the data-source entry is missing or stored under a different key. Both
            // cases log error 7051, add 7096 to ComandResult and return false.
            if (dicDataSource[stmCurr.vStatement_DataSource_Key] == null || dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Key != stmCurr.vStatement_DataSource_Key)
            {
                DSUtilLog("[DS ERROR: 7051] Unexpected failure to allocate the current datasource ID(" + stmCurr.vStatement_DataSource_Key + ")\r\n", "_", gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive);
                ComandResult += "[DS ERROR : 7096] unexpected connection failure, in the " + DSinfo_TableName + " table datasource. \r\n";
                DSUtilLog(ComandResult, "_", gAppCnstETLProdNam, 1, false, true, true);
                return false;
            }
            // The connection string is built on first use and stored on the data-source object, so
            // later tables on the same source reuse it.
            if (string.IsNullOrEmpty(dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_StringConnection))
            {
                DSDatasource _dSDatasource = dicDataSource[stmCurr.vStatement_DataSource_Key];
                _dSDatasource.vDataSource_StringConnection = DSToolkit.MountStringConnection(_dSDatasource);
            }
            // The resolved connection string is also kept in sDataSource_StringConnect for the
            // masked logging below.
            sDataSource_StringConnect = dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_StringConnection;
            // Builds a short description of the source from its type and compares it with the one
            // stored on the data source. The masked connection string and the description are
            // logged only when the description changes, and the new value is then stored.
            // Consecutive tables on the same source therefore log only the source name.
            DSToolkit.DSDatasourceEdit(dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Key, delegate (DSDatasource dtsAux)
            {
                string area = string.Empty;
                switch ((DataSource_Type)dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID)
                {
                    case DataSource_Type.MSSQL:
                        area = "MS SQL : " +
                               dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_ServerName +
                               "\\" + dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_DBName;
                        break;
                    case DataSource_Type.ODBC:
                        area = "ODBC : " +
                               dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_ODBC_DNS;
                        break;
                    case DataSource_Type.ODATA:
                        area = "OData : " + dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OURL;
                        break;
                    case DataSource_Type.EXCEL:
                        area = "MS Excel : " +
                               dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_ExcelFilePath;
                        break;
                    case DataSource_Type.CSV:
                        area = "Text(csv) : " +
                               dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_CsvFilePath;
                        break;
                    case DataSource_Type.ACCESS:
                        area = "MS Access : " +
                               dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_AccessFilePath;
                        break;
                    case DataSource_Type.POSTGRES:
                        area = "Postgres : " +
                               dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_ServerName + "\\" +
                               dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_DBName;
                        break;
                    case DataSource_Type.GSHEET:
                        area = "GSheets : " +
                               dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_GSpredsheetID;
                        break;
                    case DataSource_Type.MYSQL:
                        area = "MySQL : " +
                               dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_ServerName + "\\" +
                               dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_DBName;
                        break;
                    case DataSource_Type.ORACLE:
                        area = "Oracle : " +
                               dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_ServerName + "\\" +
                               dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_DBName;
                        break;
                    // Any type without a case gets the fixed text "Undefined connection.".
                    default:
                        area = "Undefined connection.";
                        break;
                }

                if (dtsAux.sDataSource_Description != area)
                {
                    // The connection string is logged only through MaskConnectionSecret, so any
                    // password or pwd value appears as *****.
                    DSUtilLog("            Connect DataSouce  : " + MaskConnectionSecret(sDataSource_StringConnect), "_",
                        gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on);
                    DSUtilLog("            Connect DataSouce  : " + area, "_", gAppCnstETLProdNam, 0, false,
                        gAppFlagDebugLevel_on);
                    dtsAux.sDataSource_Description = area;
                }

                // The source name is logged for every table, whether or not the description
                // changed.
                DSUtilLog("            Connect DataSouce  : " + dtsAux.vDataSource_Name, "_", gAppCnstETLProdNam, 0,
                    false, gAppFlagDebugLevel_on);
            });
            bool _qResult = false;
            try
            {
                // Forces a full garbage collection and waits for pending finalizers before mapping
                // starts; the same pair runs again before extraction.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                // When no temp structure exists, all derived work fields are cleared together.
                // NMappingTable then rebuilds a consistent set instead of mixing old and new
                // parts.
                if (stmCurr.Work_LoadTempStructure.ToString().Trim() == "")
                {
                    stmCurr.Work_LoadFinalStructureinDW = string.Empty;
                    stmCurr.Work_LoadTempStructure = string.Empty;
                    stmCurr.Work_LoadInsertColumns = string.Empty;
                    stmCurr.Work_LoadTMP2FinalTransformations = string.Empty;
                    stmCurr.Work_LoadPKColumns = string.Empty;
                    stmCurr.Work_DeltaColumnCntrl = string.Empty;
                }
                // Marks the start of the load on the statement; a retry after a failed attempt
                // marks it again.
                DSControlMetaData.SetloadStart(ref stmCurr);
                DSinfo_Table_CMD += DSinfo_Name_Statement + "\r\n";
                try
                {
                    // Effective job type: Loadtype 1 forces a full load (1), Loadtype 2 turns an
                    // upsert (3) into a replace (2), and any other Loadtype keeps the statement's
                    // own type. For example, statement type "3" with Loadtype "2" gives 2.
                    // Create-only mode skips all of this. A conversion error is swallowed, so
                    // GetDeltaControl is skipped and the stored load type is not rewritten.
                    if (!RFSH121Createonly)
                    {
                        DSinfo_JobType = Convert.ToInt32(stmCurr.vStatement_LoadType);
                        switch (Convert.ToInt32(Loadtype))
                        {
                            case 1://All the statement's dependencies in the DW
                                DSinfo_JobType = 1;//Full Load 
                                break;
                            case 2://Only the tables where the population via SQL Statement 
                                if (DSinfo_JobType == 3)
                                    DSinfo_JobType = 2;//load type upsert chenge load replace  
                                break;
                        }
                        // The resolved type is written back as text, and the second resolution
                        // before extraction starts from it.
                        stmCurr.vStatement_LoadType = DSinfo_JobType.ToString().Trim();
                        RENBELIXMapping.GetDeltaControl(stmCurr);
                    }
                }
                catch
                {
                }
                // DSSplitColumnCommaWithBracket is applied while " ," remains and then once more,
                // so the PK list reaches the tag replacements in that helper's final form.
                while (stmCurr.Work_LoadPKColumns.Contains(" ,"))
                {
                    stmCurr.Work_LoadPKColumns = DSSplitColumnCommaWithBracket(stmCurr.Work_LoadPKColumns);
                }
                stmCurr.Work_LoadPKColumns = DSSplitColumnCommaWithBracket(stmCurr.Work_LoadPKColumns);
                // Up to four mapping attempts (i = 0 to 3). A cancellation request ends the loop
                // at the start of an attempt, or before the metadata update, and leaves _qResult
                // as it was.
                for (int i = 0; i < 4; i++)
                {
                    try
                    {
                        cancelToken.Token.ThrowIfCancellationRequested();
                    }
                    catch
                    {
                        break;
                    }
                    // On a retry the run waits three seconds. If the previous attempt left a
                    // message, the load start is marked again and remapping is forced; a second
                    // forced remap also sets the reset flag.
                    if (i > 0)
                    {
                        // The retry is logged with its number; the third attempt, for example,
                        // logs "Retry #2 (M).".
                        DSUtilLog(DSinfo_TableName + " Retry #" + i.ToString().Trim() + " (M).", "_",
                            gAppCnstETLProdNam, 1, true, gAppFlagDebugLevel_on);
                        DSTskEvCpLine = "         Retry #" + i.ToString().Trim() + " - " + DSinfo_TableName;
                        Thread.Sleep(3000);
                        if (!string.IsNullOrEmpty(ComandResult))
                        {
                            DSControlMetaData.SetloadStart(ref stmCurr);
                            if (stmCurr.Work_Ctrl_Remapping)
                                stmCurr.Work_Ctrl_RemapReset = true;
                            stmCurr.Work_Ctrl_Remapping = true;
                        }
                    }
                    // A statement with no columns always remaps, with reset.
                    if (stmCurr.vStamentColumnsList.Count == 0)
                        stmCurr.Work_Ctrl_Remapping = stmCurr.Work_Ctrl_RemapReset = true;
                    // Each attempt starts with an empty ComandResult, so only the last attempt's
                    // message survives the loop.
                    ComandResult = string.Empty;
                    // The two task display fields are saved and restored around NMappingTable, so
                    // whatever the mapping writes into them does not outlast the call.
                    var _resTable1_log1 = DSTskEvTbLine;
                    var _resTable1_log2 = DSTskTitleInf;
                    // Mapping runs only when no temp structure exists or a remap is requested. An
                    // existing structure counts as success without contacting the source.
                    if (string.IsNullOrEmpty(stmCurr.Work_LoadTempStructure.ToString().Trim()) || stmCurr.Work_Ctrl_Remapping)
                    {
                        _qResult = RENBELIXMapping.NMappingTable(ref stmCurr);
                    }
                    else
                    {
                        _qResult = true;
                    }
                    DSTskEvTbLine = _resTable1_log1;
                    DSTskTitleInf = _resTable1_log2;
                    // A successful attempt leaves the loop at once.
                    if (_qResult)
                        break;
                    // On the last attempt (i = 3), any message without "||" is made blocking. The
                    // first check does this for messages containing 01052 and the second for all
                    // others, so the loop ends and the failure counts as final.
                    if (i > 2 && ComandResult.ToString().Contains("01052") && !ComandResult.ToString().Contains("||"))
                        ComandResult += "||";
                    if (i > 2 && !ComandResult.ToString().Contains("||"))
                        ComandResult += "||";
                    // A blocking message sets i to 10, which fails the loop test after the
                    // increment. Otherwise the next attempt follows.
                    if (ComandResult.ToString().Contains("||"))
                    {
                        i = 10;
                    }
                    else
                    {
                        try
                        {
                            cancelToken.Token.ThrowIfCancellationRequested();
                        }
                        catch
                        {
                            break;
                        }
                        try
                        {
                            // After a failed, non-blocking attempt, DSCNTGetTConvet is stored as
                            // the statement's SourceTargetColumns. The metadata Statement row is
                            // matched by entity key, statement ID and statement date, and the
                            // update happens only when the stored text does not already contain
                            // the value. Any error here is ignored, so the retry still happens.
                            if (!RFSH121Createonly && !stmCurr.vStatement_SourceTargetColumns.ToString().Contains(DSCNTGetTConvet))
                            {
                                MetaDataSystem_ExecuteNonQuery(("UPDATE [Statement] SET[SourceTargetColumns] = '" + DSCNTGetTConvet.ToString().Trim()
                                                                                  + "' WHERE Entity_Key = " + vEntity_Key.Trim()
                                                                                  + " and StatementId = " + dicStatement[StmId].vStatement_ID
                                                                                  + " AND[StatementDate]= '" + vEntity_Version + "'").Replace("[[", "[").Replace("]]", "]"));
                                // The cached statement, looked up by its numeric ID, gets the same
                                // value as the metadata row.
                                DSToolkit.DSStatementEdit(int.Parse(dicStatement[StmId].vStatement_ID.ToString()), delegate (DSStatement dtsAux)
                                {
                                    dtsAux.vStatement_SourceTargetColumns = DSCNTGetTConvet.ToString().Trim();
                                });
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                // A successful mapping still fails with error 0115 when it produced no final
                // warehouse structure, because every script below is built from that structure.
                if (_qResult)
                {
                    if (stmCurr.Work_LoadFinalStructureinDW != "")
                    {
                        DSUtilLog("              Mapping - OK", "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on);
                        // After a successful mapping, an empty URF value defaults to "URL "
                        // followed by the source system.
                        if (DSinfo_CRTClnmURF == "")
                            DSinfo_CRTClnmURF = "URL " + DSinfo_SouceSystem;
                    }
                    else
                    {
                        ComandResult += "[DS ERROR : 0115] The table mapping failed: " + DSinfo_TableName + " - column list is not available. \r\n";
                        DSUtilLog("          Mapping - [DS ERROR: 0115] The table mapping failed: " + DSinfo_TableName + " - column list is not available. \r\n", "_", gAppCnstETLProdNam, 1, false, true, true);
                        return false;
                    }
                }
                else
                {
                    // When all attempts failed, the work fields are cleared, so the next call
                    // finds no temp structure and remaps from scratch.
                    stmCurr.Work_LoadFinalStructureinDW = string.Empty;
                    stmCurr.Work_LoadTempStructure = string.Empty;
                    stmCurr.Work_LoadInsertColumns = string.Empty;
                    stmCurr.Work_LoadTMP2FinalTransformations = string.Empty;
                    stmCurr.Work_LoadPKColumns = string.Empty;
                    stmCurr.Work_DeltaColumnCntrl = string.Empty;
                    return false;
                }
            }
            catch (Exception exx)
            {
                // Any exception during mapping is appended as error 0105 with the table name, and
                // the method stops before extraction.
                ComandResult = ComandResult + "[DS ERROR : 0105." + DSToolkit.LineNumber() + "] The table mapping failed: " + DSinfo_TableName + " - " + exx.Message + "\r\n";
                return false;
            }
            // Collects load messages for this call. It is passed by value to the bulk loaders, so
            // changes they make to the parameter do not reach this local.
            string error = string.Empty;
            DSUtilLog("          Extraction Process ", "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on);
            // Extraction, load and statistics run only when a final structure exists; every path
            // below reports through ComandResult and result.
            if (!string.IsNullOrEmpty(stmCurr.Work_LoadFinalStructureinDW))
            {
                try
                {
                    string pkcols = string.Empty;

                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    // MasterTags and TranslTags are parallel lists: entry i of the first is a
                    // placeholder and entry i of the second is its value. Replacement walks them
                    // in order, so a tag that appears inside an earlier tag's value is still
                    // replaced by a later entry. The default source query "SELECT <@CTCMDMOVE@>
                    // From [<@CTTBLNAME@>]", for example, gets the move list first and the table
                    // name after. Any addition must keep both lists the same length and aligned.
                    MasterTags.Clear();
                    TranslTags.Clear();
                    // The job type is resolved again with the same rules as before mapping, since
                    // the statement's stored load type may have changed in between.
                    DSinfo_JobType = Convert.ToInt32(stmCurr.vStatement_LoadType);
                    switch (Convert.ToInt32(Loadtype))
                    {
                        case 1://All the statement's dependencies in the DW
                            DSinfo_JobType = 1;//Full Load 
                            break;
                        case 2: //Only the tables where the population via SQL Statement 
                            if (DSinfo_JobType == 3)
                                DSinfo_JobType = 2; //load type upsert chenge load replace 
                            break;
                    }
                    stmCurr.vStatement_LoadType = DSinfo_JobType.ToString().Trim();
                    try
                    {
                        // Outside create-only mode the active filter columns follow the job type:
                        // replace (2) uses the replace filter, upsert (3) the upsert filter, and
                        // any other type none. PK and delta work fields are reloaded from the
                        // statement. A structural change forces a full load (1) for this run only,
                        // because the stored load type was already written above.
                        if (!RFSH121Createonly)
                        {
                            stmCurr.vStatement_ActiveFilterColumns = string.Empty;
                            if (DSinfo_JobType == 2)
                                stmCurr.vStatement_ActiveFilterColumns = stmCurr.vStatement_ReplaceFilterColumns;
                            if (DSinfo_JobType == 3)
                                stmCurr.vStatement_ActiveFilterColumns = stmCurr.vStatement_UpsertFilterColumns;
                            // Trimmed copies become the work PK and delta values used by the tags
                            // and delete conditions below.
                            stmCurr.Work_LoadPKColumns = stmCurr.vStatement_LoadPKColumns.ToString().Trim();
                            stmCurr.Work_DeltaColumnCntrl = stmCurr.vStatement_ActiveFilterColumns.ToString().Trim();
                            if (stmCurr.Work_UI_IsStructModify && DSinfo_JobType != 1)
                                DSinfo_JobType = 1;
                        }
                    }
                    catch
                    {
                    }

                    // Snapshot of the PK list without brackets and with "[]," entries removed;
                    // after the staging script it is used to restore an empty PK list.
                    pkcols = DSUnBracket(stmCurr.Work_LoadPKColumns.Replace("[],", ""));
                    // The first time the URF value is empty, it gets "URL " plus the source system
                    // and the parameters are saved.
                    if (DSinfo_CRTClnmURF == "")
                    {
                        DSinfo_CRTClnmURF = "URL " + DSinfo_SouceSystem;
                        RENBELIXParameters.SaveParameters();
                    }
                    MasterTags.Add("<@SERVERNAME@>");
                    TranslTags.Add(DSinfo_SRVNAME);
                    MasterTags.Add("<@CTDATABASENAME@>");
                    TranslTags.Add(DSinfo_DBNAME);
                    MasterTags.Add("<@CTPJTNAME@>");
                    // Project tag value. With a run instance it is the entity, "_", the batch
                    // followed by "00" when a batch is set, then the instance: entity "E1", batch
                    // "7" and instance "55" give "E1_70055". Without an instance and with the
                    // project name equal to the entity ID, it is the project name, "_" and the
                    // batch, giving "E1_7".
                    DSinfo_PJTNAME = vEntity_EntityID.ToString().Trim();

                    if (!string.IsNullOrEmpty(Entity_Instance))
                        TranslTags.Add(vEntity_EntityID.ToString().Trim() + "_" + (string.IsNullOrEmpty(DSCNTStpBatch) ? "" : DSCNTStpBatch.ToString() + "00") + Entity_Instance.ToString());
                    else if (!string.IsNullOrEmpty(vEntity_EntityID) && !vEntity_EntityID.ToString().Trim().ToUpper().Contains(DSinfo_PJTNAME.Trim().ToUpper()))
                        TranslTags.Add(vEntity_EntityID.ToString().Trim() + "_" + DSinfo_PJTNAME + (string.IsNullOrEmpty(DSCNTStpBatch) ? "" : "_" + DSCNTStpBatch.ToString()));
                    else
                        TranslTags.Add(DSinfo_PJTNAME + (string.IsNullOrEmpty(DSCNTStpBatch) ? "" : "_" + DSCNTStpBatch.ToString()));
                    MasterTags.Add("<@CTSCHEMANAME@>");
                    TranslTags.Add(vDataWarehouse_Out_Schema.ToString().Trim());
                    MasterTags.Add("<@CTCreateTMP@>");
                    TranslTags.Add(stmCurr.Work_LoadTempStructure);
                    MasterTags.Add("<@CTCreateTBL@>");
                    TranslTags.Add(stmCurr.Work_LoadFinalStructureinDW);
                    MasterTags.Add("<@CTLS_LOAD@>");
                    TranslTags.Add(stmCurr.Work_LoadInsertColumns);
                    MasterTags.Add("<@CTCMDMOVE@>");
                    TranslTags.Add(stmCurr.Work_LoadTMP2FinalTransformations);
                    MasterTags.Add("<@CTLSTKey@>");
                    // The key and delta tags carry the bracket-split forms of the PK list and the
                    // delta column; the delete and index steps below use them.
                    TranslTags.Add(DSSplitColumnCommaWithBracket(stmCurr.Work_LoadPKColumns));
                    MasterTags.Add("<@CTLS_LSDT@>");
                    TranslTags.Add(DSSplitColumnCommaWithBracket(stmCurr.Work_DeltaColumnCntrl));
                    MasterTags.Add("<@CTLS_URL@>");
                    TranslTags.Add(DSinfo_CRTClnmURL);
                    MasterTags.Add("<@CTLS_URLF@>");
                    TranslTags.Add(DSinfo_CRTClnmURF);
                    DSinfo_PJTNAME = vEntity_EntityID.ToString().Trim();
                    MasterTags.Add("<@CTTTMPNAME@>");
                    // Name used for the DST table that the default staging script drops: entity ID
                    // followed by statement name, such as "E1Orders".
                    TranslTags.Add(DSinfo_PJTNAME + DSinfo_Name_Statement);
                    MasterTags.Add("<@CTTBLNAME_QUOTE@>");
                    // Two table-name tags: the QUOTE form goes inside N'...' literals and
                    // sys.objects lookups, the plain form inside [...] identifiers.
                    TranslTags.Add(DSQuotMarks(DSinfo_Name_Statement));
                    MasterTags.Add("<@CTTBLNAME@>");
                    TranslTags.Add(DSinfo_Name_Statement);
                    MasterTags.Add("<@CTCLTNAME@>");
                    // Both client-name tags are the entity ID, "_" and the project name. Since the
                    // project name was just set to the entity ID, entity "E1" gives "E1_E1"; only
                    // an empty entity ID leaves the project name alone.
                    if (!string.IsNullOrEmpty(vEntity_EntityID))
                        TranslTags.Add(vEntity_EntityID.ToString().Trim() + "_" + DSinfo_PJTNAME);
                    else
                        TranslTags.Add(DSinfo_PJTNAME);
                    MasterTags.Add("<@CTCLTNAMEF@>");
                    if (!string.IsNullOrEmpty(vEntity_EntityID))
                        TranslTags.Add(vEntity_EntityID.ToString().Trim() + "_" + DSinfo_PJTNAME);
                    else
                        TranslTags.Add(DSinfo_PJTNAME);
                    DSCNTMkTgSQLCMD = string.Empty;
                    // Looks for the entity control column and for [0_UnionID] among the source
                    // columns, comparing bracketed names case-insensitively.
                    int _id1 = stmCurr.vStamentColumnsList
                        .FindIndex(x => DSBracket(x.SourceColumnName).Equals(DSBracket(DSCNTMkTgCOLNAM.TrimEnd(',')), StringComparison.CurrentCultureIgnoreCase));
                    int _id2 = stmCurr.vStamentColumnsList
                        .FindIndex(x => DSBracket(x.SourceColumnName).Equals(DSBracket(DSCNTMkUnionCTL.TrimEnd(',')), StringComparison.CurrentCultureIgnoreCase));
                    /* Check if the source schema provider already has the control column for the entity */
                    if (_id1 != -1)
                    {
                        // If the source already supplies the entity column, every entity piece is
                        // cleared, so the scripts neither add nor fill it a second time.
                        DSCNTMkTgCOLNAM = DSCNTMkTgCOLADD = DSCNTMkTgCOLCTL = DSCNTMkTgADDCTL = DSCNTMkTgUDTCTL = string.Empty;
                    }
                    if (_id2 != -1)
                    {
                        // The same applies to [0_UnionID] and the four union pieces.
                        DSCNTMkUnionIDC = DSCNTMkUnionADD = DSCNTMkUnionCTX = DSCNTMkUnionCTL = string.Empty;
                    }
                    // Source query: the load statement when it contains SELECT, otherwise a
                    // template that reads the mapped columns from the table name. Its tags are
                    // replaced together with the other scripts.
                    if (stmCurr.Work_LoadStatement.ToString().ToUpper().Contains("SELECT"))
                        DSCNTGetDSStCMD = stmCurr.Work_LoadStatement.ToString();
                    else
                        DSCNTGetDSStCMD = "SELECT <@CTCMDMOVE@> From [<@CTTBLNAME@>]";
                    // DSColumnIsKey is true when a PK or a filter column was configured.
                    DSColumnIsKey = false;
                    if (DSinfo_DEFKey.ToString() == "" && DSinfo_DEFDT.ToString() == "")
                        DSColumnIsKey = false;
                    else
                        DSColumnIsKey = true;
                    // Staging script prelude: @RowsBefore starts at 0, the output schema is
                    // created when missing, and with local debug logging the current target row
                    // count is taken. The closing "Select @RowsBefore" makes that value the scalar
                    // result, which is stored as DSinfo_COUNT.
                    DSCNTMkTgSQLCMD = $"\r\n" +
                                      "                        DECLARE @RowsBefore int = 0; \r\n" +
                                      "                        IF NOT EXISTS(SELECT name FROM sys.schemas WHERE name = N'<@CTSCHEMANAME@>') EXECUTE('CREATE SCHEMA[<@CTSCHEMANAME@>] AUTHORIZATION[dbo]');\r\n                        " +
                                      (gAppFlagDebugLogLocal_on ? "IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') SELECT @RowsBefore = count(*) from[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WITH (NOLOCK);" : "");
                    // The entity ID is trimmed in place before the routines that embed it.
                    vEntity_EntityID = vEntity_EntityID.Trim();
                    // Every job type drops and recreates [schema].[name_Temp] from the temp
                    // structure as the bulk-copy target. Types 0, 1 and 4 need no delta query.
                    // Replace (2), upsert (3) and unknown types also build DSCNTGetTgtCMDG, which
                    // returns the delta value as text, the value as typed, and a _Temp2 row count.
                    switch (DSinfo_JobType)
                    {
                        case 0: //also referred to as "full load"
                        case 1: //also referred to as "full load"
                            DSCNTMkTgSQLCMD += "\r\n                         IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp];" +
                                               "\r\n                         IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] (<@CTCreateTMP@>);";
                            // DSCNTOutTgtName tells the loaders where to write; every case points
                            // it at _Temp.
                            DSCNTOutTgtName = "[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp]";
                            DSCNTGetTgtCMDG = string.Empty;
                            break;
                        case 2://DELETE FROM ~1_Temp2; INSERT ~1_Temp2 SELECT (bring date from 1_Temp) for that table; DELETE ~1 WHERE "+ DT (= date from 1_Temp) > date THEN INSERT ~1 FROM ~1_Temp, else (DT <= date THEN INSERT ~1 FROM ~1_Temp2
                            DSCNTMkTgSQLCMD += "\r\n                         IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp];" +
                                               "\r\n                         IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] (<@CTCreateTMP@>);";
                            DSCNTOutTgtName = "[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp]";
                            // Replace delta query. When _Temp2 exists, the value is read from it,
                            // _Temp2 is dropped if that value fails the null test, and its row
                            // count is kept; slot {4} adds a Max over the delta column when a load
                            // constant is set. Without _Temp2 the load constant, or NULL, is used,
                            // and a value that still fails the test falls back to the target
                            // table. The remaining slots take the length, type, function, null
                            // test and convert expressions from the DSCNTGetTgt fields.
                            DSCNTGetTgtCMDG = string.Format("SET DATEFORMAT ymd;\r\n" +
                                                            "                                DECLARE @DVC_LMDT Char({0}) = NULL,@DV_LMDT {1} = NULL,@DV_Count int = 0 ;\r\n" +
                                                            "                                IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp2' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') \r\n" +
                                                            "                                BEGIN\r\n" +
                                                            "                                    Set @DV_LMDT = (Select top 1({2}) from[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2]);\r\n" +
                                                            "                                    IF (@DV_LMDT {3} or @DV_LMDT is null) DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2];\r\n" +
                                                            "                                    Select @DV_Count = count(*) from[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK);\r\n" +
                                                            "                                    {4}\r\n" +
                                                            "                                    --IF(@DV_LMDT {5}) Set @DV_LMDT = null;\r\n" +
                                                            "                                    IF(@DV_LMDT {6}) Set @DV_LMDT = null;\r\n" +
                                                            "                                END\r\n" +
                                                            "                                ELSE Set @DV_LMDT = ({7})\r\n" +
                                                            "                                IF (@DV_LMDT {8} or @DV_LMDT is null) AND EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') \r\n" +
                                                            "                                        Set @DV_LMDT = (Select top 1({9}) from[<@CTSCHEMANAME@>].[<@CTTBLNAME@>]);\r\n" +
                                                            "                                IF (@DV_LMDT {10} or @DV_LMDT is null)  Set @DVC_LMDT = Null;\r\n" +
                                                            "                                Select @DVC_LMDT = ({11}), @DV_LMDT = {12};\r\n" +
                                                            "                                Select @DVC_LMDT,@DV_LMDT,@DV_Count", DSCNTGetTgtCLen, DSCNTGetTgtType, DSCNTGetTgtFUNC, DSCNTGetTgtNull, (string.IsNullOrEmpty(DSinfo_LoadConstant) ? "" : "Set @DV_LMDT = (Select top 1(Max(" + DSBracket(stmCurr.Work_DeltaColumnCntrl) + ")) from[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2]);"),
                                                    DSCNTGetTgtNull.Replace("=", ">"), DSCNTGetTgtNull, (string.IsNullOrEmpty(DSinfo_LoadConstant) ? "NULL" : DSinfo_LoadConstant), DSCNTGetTgtNull, DSCNTGetTgtFUNC, DSCNTGetTgtNull, DSCNTGetTgtCNVT, DSCNTGetTgtRNVT);
                            break;
                        case 3://3-Upsert (DELETE matching rows, then INSERT from the _Temp table)
                            DSCNTMkTgSQLCMD += "\r\n                         IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp]" +
                                               "\r\n                         IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] (<@CTCreateTMP@>);";
                            DSCNTOutTgtName = "[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp]";
                            // The upsert delta query has the same shape, but without _Temp2 it
                            // starts from NULL, because the constant branch is commented out, so
                            // the target table decides the value.
                            DSCNTGetTgtCMDG = string.Format("SET DATEFORMAT ymd;\r\n                                DECLARE @DVC_LMDT Char({0}) = NULL,@DV_LMDT {1} = NULL,@DV_Count int = 0 ;\r\n                                IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp2' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')\r\n                                BEGIN\r\n                                    Set @DV_LMDT = (Select top 1({2}) from[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2]);\r\n                                    IF(@DV_LMDT {3}  or @DV_LMDT is null) DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2];\r\n                                    Select @DV_Count = count(*) from[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK);\r\n                                    {4}\r\n                                    --IF(@DV_LMDT > 0) Set @DV_LMDT = null;\r\n                                    IF(@DV_LMDT {5} ) Set @DV_LMDT = null;\r\n                                END \r\n                                ELSE Set @DV_LMDT = NULL\r\n                                --ELSE Set @DV_LMDT = ({6}) \r\n                                IF(@DV_LMDT {7}  or @DV_LMDT is null) AND EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') \r\n                                        Set @DV_LMDT = (Select top 1({8}) from[<@CTSCHEMANAME@>].[<@CTTBLNAME@>]);\r\n                                If @DV_LMDT is null Set @DVC_LMDT = Null;\r\n                                Select @DVC_LMDT = ({9}), @DV_LMDT = {10};\r\n                                Select @DVC_LMDT,@DV_LMDT,@DV_Count",
                                DSCNTGetTgtCLen, DSCNTGetTgtType, DSCNTGetTgtFUNC, DSCNTGetTgtNull, (string.IsNullOrEmpty(DSinfo_LoadConstant) ? "" : "Set @DV_LMDT = (Select top 1(Max(" + DSBracket(stmCurr.Work_DeltaColumnCntrl) + ")) from[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2]);"),
                                DSCNTGetTgtNull, (string.IsNullOrEmpty(DSinfo_LoadConstant) ? "NULL" : DSinfo_LoadConstant), DSCNTGetTgtNull, DSCNTGetTgtFUNC, DSCNTGetTgtCNVT, DSCNTGetTgtRNVT);
                            break;
                        // Append (4) needs only the staging table.
                        case 4://read / insert
                            DSCNTMkTgSQLCMD += "\r\n                         IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp];" +
                                               "\r\n                         IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] (<@CTCreateTMP@>);";
                            DSCNTOutTgtName = "[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp]";
                            DSCNTGetTgtCMDG = string.Empty;
                            break;
                        // Other job types also drop the DST project table, and their delta query
                        // reads only the target, returning 0 as the row count.
                        default:
                            DSCNTMkTgSQLCMD += "\r\n                         IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp];" +
                                               "\r\n                         IF EXISTS(SELECT name FROM sysobjects WITH (NOLOCK) WHERE name = 'DST<@CTTTMPNAME@>')    DROP TABLE [DST<@CTTTMPNAME@>];" +
                                               "\r\n                         IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] (<@CTCreateTMP@>);";
                            DSCNTOutTgtName = "[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp]";
                            DSCNTGetTgtCMDG = string.Format("SET DATEFORMAT ymd;\r\n" +
                                                            "                        DECLARE @DVC_LMDT Char({0}) = NULL,@DV_LMDT {1} = NULL;\r\n" +
                                                            "                        IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') Set @DV_LMDT = (Select top 1({2}) from[<@CTSCHEMANAME@>].[<@CTTBLNAME@>]);\r\n" +
                                                            "                        If @DV_LMDT is null Set @DVC_LMDT = Null;\r\n" +
                                                            "                        Set @DVC_LMDT = ({3}); Set @DV_LMDT = {4}\r\n" +
                                                            "                        Select @DVC_LMDT,@DV_LMDT,0", DSCNTGetTgtCLen, DSCNTGetTgtType, DSCNTGetTgtFUNC, DSCNTGetTgtCNVT, DSCNTGetTgtRNVT);
                            break;
                    }
                    // Closing select that returns the pre-load row count as the script's scalar.
                    DSCNTMkTgSQLCMD += "\r\n                         Select @RowsBefore;\r\n";
                    // With entity control, the add-column script runs first against an existing
                    // target, so the column is in place before anything loads.
                    if (!string.IsNullOrEmpty(DSCNTMkTgADDCTL) && vEntity_ColumnContrl == 1)
                    {
                        DSCNTMkTgSQLCMD = $"\r\n                         IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')" +
                                          $"\r\n                         Begin" +
                                          $"\r\n                            {DSCNTMkTgADDCTL}" +
                                          $"\r\n                         End" +
                                          $"\r\n                         {DSCNTMkTgSQLCMD}";
                    }
                    // First tag pass over the staging script, the source query, the output table
                    // name and the delta query.
                    for (int i = 0; i < MasterTags.Count; i++)
                    {
                        DSCNTMkTgSQLCMD = DSCNTMkTgSQLCMD.Replace(MasterTags[i].ToString(), TranslTags[i].ToString());
                        DSCNTGetDSStCMD = DSCNTGetDSStCMD.Replace(MasterTags[i].ToString(), TranslTags[i].ToString());
                        DSCNTOutTgtName = DSCNTOutTgtName.Replace(MasterTags[i].ToString(), TranslTags[i].ToString());
                        DSCNTGetTgtCMDG = DSCNTGetTgtCMDG.Replace(MasterTags[i].ToString(), TranslTags[i].ToString());
                    }

                    // DSCNTMkTgSQLCMDC is the target-exists guard used to prefix blocks below. The
                    // T-suffixed strings join the union and entity pieces: with entity "E1" and
                    // control on, the insert-list prefix is "[0_UnionID],[0_E1]," and the
                    // definition tail is ",[0_UnionID] [nvarchar](100) NULL,[0_E1] varchar(100)
                    // NULL".
                    string DSCNTMkTgSQLCMDC = "IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')";
                    string DSCNTMkUnionADDT = DSCNTMkUnionADD + (vEntity_ColumnContrl == 1 ? DSCNTMkTgCOLADD : "");
                    string DSCNTMkUnionCTLT = DSCNTMkUnionCTL + (vEntity_ColumnContrl == 1 ? DSCNTMkTgCOLNAM : "");
                    string DSCNTMkUnionCTXT = DSCNTMkUnionCTX + (vEntity_ColumnContrl == 1 ? DSCNTMkTgCOLCTL : "");

                    // Staging columns are made nullable except identity columns. "Id int
                    // IDENTITY(1,1) NOT NULL" first becomes "...IDENTITY(1,1) NULL", and the
                    // second replace restores NOT NULL.
                    DSCNTMkTgSQLCMD = DSCNTMkTgSQLCMD.Replace("NOT NULL", "NULL").Replace("IDENTITY(1,1) NULL", "IDENTITY(1,1) NOT NULL");
                    DSCNTGetTgtCMDG = DSCNTGetTgtCMDG.Replace("[[", "[").Replace("]]", "]");
                    // Create-only mode creates the target with its union and entity columns when
                    // it is missing, runs that with a 1600 timeout, and returns without
                    // extracting. A failed run adds ExecDW_Result to ComandResult.
                    if (RFSH121Createonly)
                    {
                        DSCNTMkTgSQLCMD = $"IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')" +
                                          $"\r\n                                        CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] (<@CTCreateTBL@>{DSCNTMkUnionADDT});";
                        for (int i = 0; i < MasterTags.Count; i++)
                        {
                            DSCNTMkTgSQLCMD = DSCNTMkTgSQLCMD.Replace(MasterTags[i].ToString(), TranslTags[i].ToString());
                        }
                        DSCNTMkTgSQLCMD = DSCNTMkTgSQLCMD.Replace("[[", "[").Replace("]]", "]");
                        sDataWarehouse_SqlCommand.CommandText = DSCNTMkTgSQLCMD;
                        if (!DataWarehouse_Execute(sDataWarehouse_SqlCommand, DSToolkit.LineNumber(), 1600))
                        {
                            ComandResult += ExecDW_Result;
                            result = 0;
                        }
                        else
                            result = 1;
                        if (result == 1)
                            return true;
                        return false;
                    }
                    // Templates wrap values that may already be bracketed, so "[[Orders]]" is
                    // reduced to "[Orders]" in each script.
                    DSCNTGetDSStCMD = DSCNTGetDSStCMD.Replace("[[", "[").Replace("]]", "]");
                    DSCNTMkTgSQLCMD = DSCNTMkTgSQLCMD.Replace("[[", "[").Replace("]]", "]");
                    DSCNTGetTgtCMDG = DSCNTGetTgtCMDG.Replace("[[", "[").Replace("]]", "]");
                    // The OData block counters are reset unless block mode is active with a
                    // non-zero skip count, so a continuing block sequence keeps its position.
                    if (!DSCNTODFgBlc || DSOdt_SkipCnt == 0)
                    {
                        DSOdt_SkipCnt = DSOdt_SkipCnt2 = 0;
                        DSinfo_DTCNT = DSinfo_FDTCNT = string.Empty;
                        DSinfo_COUNT = "0";
                    }
                    sDataWarehouse_SqlCommand.CommandText = DSCNTMkTgSQLCMD;
                    try
                    {
                        // Access is checked again before the first change to the warehouse.
                        CheckAllowed_access(stmCurr.vStatement_Key.ToString(), stmCurr.vStatement_Name_Statement);
                        // Executes the staging script: schema, row count, then drop and recreate
                        // of _Temp. The scalar is @RowsBefore, which stays 0 when local debug
                        // logging is off, and it becomes the starting value of @RowsBefore in the
                        // load script.
                        DSinfo_COUNT = DataWarehouse_ExecuteScalar(DSCNTMkTgSQLCMD, 3600).ToString();
                        DSCNTODCoutB = 0;
                        // Extraction proceeds only when the warehouse has not been marked as
                        // failed and no message is recorded.
                        if (!gAppCnstFailIPDWarehouse && string.IsNullOrEmpty(ComandResult))
                        {
                            // An empty PK list is restored from the snapshot without the delta
                            // column: snapshot "Id,ModDate" with delta "ModDate" gives "Id". When
                            // the delta column is not in it, the snapshot is used with "[],"
                            // entries removed.
                            if (string.IsNullOrEmpty(stmCurr.Work_LoadPKColumns) && !string.IsNullOrEmpty(pkcols) && stmCurr.Work_LoadPKColumns != pkcols && stmCurr.Work_DeltaColumnCntrl != pkcols)
                            {
                                if (pkcols.Contains(stmCurr.Work_DeltaColumnCntrl) && stmCurr.Work_DeltaColumnCntrl != "")
                                {
                                    pkcols = pkcols.Replace(stmCurr.Work_DeltaColumnCntrl + ",", "").Replace("," + stmCurr.Work_DeltaColumnCntrl, "");
                                    stmCurr.Work_LoadPKColumns = pkcols;
                                }
                                else
                                {
                                    stmCurr.Work_LoadPKColumns = pkcols.Replace("[],", "");
                                }
                            }
                            /* DATE-BASED COUNTROL =========================================*/
                            ComTablename = string.Empty;
                            // Replace and upsert need a delta value. Without a conversion
                            // expression the delta column cannot be used, and error 7441 ends the
                            // call.
                            if (DSinfo_JobType == 2 || DSinfo_JobType == 3)
                            {/* Get the date interval for the control of the temporary table */
                                if (string.IsNullOrEmpty(DSCNTGetTgtCNVT))
                                {
                                    ComandResult = ComandResult + "   DS ERROR : [7441] ||- Table " + DSinfo_Name_Statement + " : " + stmCurr.Work_DeltaColumnCntrl + " Incorrect or misspelled Column used in 'Replace' or 'Upsert'.\r\n";
                                    return false;
                                }
                                try
                                {
                                    // The previous delta text is kept so that a change of value
                                    // between OData blocks can be detected below.
                                    string DSinfo_DTCNT1 = DSinfo_DTCNT;
                                    using (SqlConnection sqlConnection = new SqlConnection(sDataWarehouse_StringConnect))
                                    {
                                        try
                                        {
                                            // On the first failure to open the warehouse
                                            // connection, error 0907 is recorded, the warehouse
                                            // failure flag is set, and the call stops. Once the
                                            // flag is already set, execution continues past this
                                            // point.
                                            sqlConnection.Open();
                                        }
                                        catch
                                        {
                                            if (!gAppCnstFailIPDWarehouse)
                                            {
                                                ComandResult = ComandResult + "[DS ERROR : 0907] ||" + gAppCnstMessIPv4DataWarehouse + "\r\n";
                                                gAppCnstFailIPDWarehouse = true;
                                                return false;
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(DSCNTGetTgtCMDG))
                                        {
                                            try
                                            {
                                                // Only the first row is read: column 0, trimmed, is
                                                // the delta value as text, and column 2 is the
                                                // _Temp2 row count.
                                                SqlDataReader _resetl = new SqlCommand(DSCNTGetTgtCMDG, sqlConnection) { CommandTimeout = 0 }.ExecuteReader();
                                                while (_resetl.Read())
                                                {
                                                    DSinfo_DTCNT = _resetl.GetValue(0).ToString().TrimEnd();
                                                    DSOdt_SkipCnt = long.Parse(_resetl.GetValue(2).ToString().TrimEnd());
                                                    break;
                                                }
                                            }
                                            catch (Exception exx)
                                            {
                                                try
                                                {
                                                    // Second attempt with every "ELSE Set" turned into a
                                                    // comment, which drops the fallback assignment used
                                                    // when _Temp2 is missing. If this fails too, error
                                                    // 7448 names the job type and the delta column. It
                                                    // adds the first error text only when both attempts
                                                    // failed with the same message containing "convert",
                                                    // and it notes differing source and target types.
                                                    SqlDataReader _resetl = new SqlCommand(DSCNTGetTgtCMDG.Replace("ELSE Set", "--ELSE Set"), sqlConnection) { CommandTimeout = 0 }.ExecuteReader();
                                                    while (_resetl.Read())
                                                    {
                                                        DSinfo_DTCNT = _resetl.GetValue(0).ToString().TrimEnd();
                                                        DSOdt_SkipCnt = long.Parse(_resetl.GetValue(2).ToString().TrimEnd());
                                                        break;
                                                    }
                                                }
                                                catch (Exception exy)
                                                {
                                                    ComandResult = ComandResult + "[DS ERROR : 7448] ||Problems without load criterion, check Load type (" + (DSinfo_JobType == 2 ? "'Replace'" : DSinfo_JobType == 3 ? "'Upsert'" : "'Replace' or 'Upsert'") +
                                                                   "), table with control field('" + stmCurr.Work_DeltaColumnCntrl + "') the value is null, empty, or incompatible format with expected." + (exx.Message == exy.Message && exy.Message.Contains("convert") ? " " + exx.Message : "") + ((DSCNTGetSrcType != DSCNTGetTgtType) ? " The source format is " + DSCNTGetSrcType + ", but the target format is " + DSCNTGetTgtType + ", direct conversion is not possible." : "");
                                                    DSUtilLog(ComandResult, DSCNTGetTgtCMDG, gAppCnstETLProdNam, 40, true, gAppFlagDebugMapping_on);
                                                    return false;
                                                }
                                            }
                                        }
                                        try
                                        {
                                            // OData paging bookkeeping. When the delta value
                                            // changed, the row count becomes the base (SkipCnt2)
                                            // and the skip restarts at 0. When the value stayed
                                            // the same and a base is set, the skip is the growth
                                            // beyond the base: base 500 and count 800 give a gap
                                            // of 300, the base stays 500 and the skip becomes 300.
                                            // Errors here are ignored.
                                            DSCNTODCoutL = (int)DSOdt_SkipCnt;
                                            long _gap_skip = 0;
                                            if (DSinfo_DTCNT1 != DSinfo_DTCNT)
                                            {
                                                DSOdt_SkipCnt2 = DSOdt_SkipCnt;
                                                DSOdt_SkipCnt = 0;
                                            }
                                            else
                                                if (DSOdt_SkipCnt2 > 0)
                                            {
                                                _gap_skip = DSOdt_SkipCnt - DSOdt_SkipCnt2;
                                                DSOdt_SkipCnt2 = (DSOdt_SkipCnt - _gap_skip);
                                                DSOdt_SkipCnt = _gap_skip;
                                                if ((DSOdt_SkipCnt2) > 0)
                                                    DSUtilLog("            Extended page block control(" + stmCurr.Work_DeltaColumnCntrl + ") of kept same values(" + DSinfo_DTCNT + ").", "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on);
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        // Logged with the delta query as detail text.
                                        DSUtilLog("            Extracting delta value for field '" + stmCurr.Work_DeltaColumnCntrl + "' " + (DSinfo_JobType == 2 ? "'Replace'" : DSinfo_JobType == 3 ? "'Upsert'" : "'Replace' or 'Upsert'"), DSCNTGetTgtCMDG, gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on);
                                        // With a delta value, and always for OData, decimal commas
                                        // become dots ("12,5" becomes "12.5") and the
                                        // type-specific MountControls runs; GSHEET has no case
                                        // here. For sources other than MSSQL, the PK columns
                                        // except the delta column are appended to the source
                                        // query, with spaces around commas removed and doubled or
                                        // trailing commas dropped.
                                        if (!string.IsNullOrEmpty(DSinfo_DTCNT) || dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID == (int)DataSource_Type.ODATA)
                                        {
                                            DSinfo_DTCNT = DSinfo_DTCNT.Replace(",", ".");
                                            switch ((DataSource_Type)dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID)
                                            {
                                                case DataSource_Type.MSSQL:
                                                    DSCMSSQLServerLoad.MountControls();
                                                    break;
                                                case DataSource_Type.ODBC:
                                                    DSCODBCLoad.MountControls(ref stmCurr);
                                                    break;
                                                case DataSource_Type.ODATA:
                                                    RENBELIXOdataLoad.MountControls(ref stmCurr);
                                                    break;
                                                case DataSource_Type.EXCEL:
                                                case DataSource_Type.CSV:
                                                case DataSource_Type.ACCESS:
                                                    DSCMSECALoad.MountControls(ref stmCurr);
                                                    break;
                                                case DataSource_Type.POSTGRES:
                                                    RENBELIXPostgresLoad.MountControls(ref stmCurr);
                                                    break;
                                                case DataSource_Type.MYSQL:
                                                    RENBELIXMySqlLoad.MountControls(ref stmCurr);
                                                    break;
                                                case DataSource_Type.ORACLE:
                                                    RENBELIXOracleLoad.MountControls(ref stmCurr);
                                                    break;
                                            }
                                            if (!string.IsNullOrEmpty(stmCurr.Work_LoadPKColumns) && dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID != (int)DataSource_Type.MSSQL
                                                    && stmCurr.Work_LoadPKColumns != DSBracket(stmCurr.Work_DeltaColumnCntrl))
                                                DSCNTGetDSStCMD += "," + stmCurr.Work_LoadPKColumns.Replace(" ,", ",").Replace(", ", ",").Replace(DSBracket(stmCurr.Work_DeltaColumnCntrl), "").Replace(",,", ",").TrimEnd(',');

                                            // Tags are replaced again in the source query, which
                                            // may now hold appended key columns, and in
                                            // ComTablename.
                                            for (int i = 0; i < MasterTags.Count; i++)
                                            {
                                                DSCNTGetDSStCMD = DSCNTGetDSStCMD.Replace(MasterTags[i].ToString(), TranslTags[i].ToString());
                                                ComTablename = ComTablename.Replace(MasterTags[i].ToString(), TranslTags[i].ToString());
                                            }
                                        }
                                        else
                                        {
                                            // Without a delta value the PK list is cleared. Upsert
                                            // then takes the branch that drops the whole target
                                            // and reloads it.
                                            stmCurr.Work_LoadPKColumns = string.Empty;
                                        }
                                        // Doubled brackets introduced by the tag values are
                                        // collapsed, and DSinfo_FDTCNT is cleared so it is rebuilt
                                        // from the current delta value below.
                                        DSCNTGetDSStCMD = DSCNTGetDSStCMD.Replace("[[", "[").Replace("]]", "]");
                                        ComTablename = ComTablename.Replace("[[", "[").Replace("]]", "]");
                                        DSinfo_FDTCNT = string.Empty;
                                    }
                                }
                                catch
                                {
                                    // Any failure here is logged as 0908 with the masked warehouse
                                    // connection string, the delta query and the current values.
                                    // ComandResult gets 0908 only on the first warehouse failure.
                                    DSUtilLog("[DS ERROR : 0908]   Database:" + MaskConnectionSecret(sDataWarehouse_StringConnect) + "\r\n  Command:" + DSCNTGetTgtCMDG +
                                        "\r\n  Date Control:'" + DSinfo_DTCNT + "'\r\nComplement: '" + DSCNTGetDSStCMD + "'", "_",
                                        gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on);
                                    if (!gAppCnstFailIPDWarehouse)
                                    {
                                        ComandResult = ComandResult + "[DS ERROR : 0908] " + gAppCnstMessIPv4DataWarehouse + "\r\n";
                                        gAppCnstFailIPDWarehouse = true;
                                    }
                                }
                            }/* Set the filter field with date format dynamic parameter in sql command */
                            // Turns the target type and delta value into the comparison text that
                            // follows "WHERE [delta column]" in the delete steps; it is computed
                            // for every job type.
                            DSinfo_FDTCNT = RENBELIXMapping.LoadCondition(DSCNTGetTgtType.ToUpper(), DSinfo_DTCNT);
                            CheckAllowed_access(stmCurr.vStatement_Key.ToString(), stmCurr.vStatement_Name_Statement);

                            DSUtilLog($"            SQL Statement to Bulk Copy ({stmCurr.vStatement_ID}) : {DSCNTGetDSStCMD}", "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on);
                            // Dispatch by source type: each loader fills the _Temp table and sets
                            // result through ref. The MSSQL, MySQL and Oracle loaders do not
                            // receive LoadName, and a type without a case leaves result at 0.
                            result = 0;
                            try
                            {
                                switch ((DataSource_Type)dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID)
                                {
                                    case DataSource_Type.MSSQL:
                                        DSCMSSQLServerLoad.ExecuteBulkCopy(ref stmCurr, error, ref result);
                                        break;
                                    case DataSource_Type.ODBC:
                                        DSCODBCLoad.ExecuteBulkCopy(ref stmCurr, error, LoadName, ref result);
                                        break;
                                    case DataSource_Type.ODATA:
                                        RENBELIXOdataLoad.ExecuteBulkCopy(ref stmCurr, error, LoadName, ref result);
                                        break;
                                    case DataSource_Type.EXCEL:
                                    case DataSource_Type.CSV:
                                    case DataSource_Type.ACCESS:
                                        DSCMSECALoad.ExecuteBulkCopy(ref stmCurr, error, LoadName, ref result);
                                        break;
                                    case DataSource_Type.POSTGRES:
                                        RENBELIXPostgresLoad.ExecuteBulkCopy(ref stmCurr, error, LoadName, ref result);
                                        break;
                                    case DataSource_Type.GSHEET:
                                        DSCGSheetLoad.ExecuteBulkCopy(ref stmCurr, error, LoadName, ref result);
                                        break;
                                    case DataSource_Type.MYSQL:
                                        RENBELIXMySqlLoad.ExecuteBulkCopy(ref stmCurr, error, ref result);
                                        break;
                                    case DataSource_Type.ORACLE:
                                        RENBELIXOracleLoad.ExecuteBulkCopy(ref stmCurr, error, ref result);
                                        break;
                                }
                            }
                            catch (Exception exx)
                            {
                                // A loader exception is logged as BK10577 and the call ends; the
                                // finally block still runs first.
                                DSUtilLog("[DS ERROR: BK10577] General failure while loading data from table, check data sources!", GetExceptionInformation(exx).ToString(), gAppCnstETLProdNam, 1, true);
                                return false;
                            }
                            finally
                            {
                                // For replace and upsert, a load that reported success but left
                                // _Temp empty while source and target types differ is turned into
                                // blocking error 7449.
                                if (DSinfo_JobType == 2 || DSinfo_JobType == 3)
                                {
                                    if (string.IsNullOrEmpty(ComandResult) && DSCNTGetSrcType != DSCNTGetTgtType
                                        && result == 1 && DataWarehouse_Count(DSinfo_Name_Statement + "_Temp", vDataWarehouse_Out_Schema.ToString().Trim()) == 0)
                                        ComandResult += "[DS ERROR : 7449] ||Problems without load criterion, check Load type ('Replace' or 'Upsert'), table with control field value is null or empty. The source format is " + DSCNTGetSrcType + ", but the target format is " + DSCNTGetTgtType + ", direct conversion is not possible.";
                                }
                            }
                        }
                    }
                    catch (Exception exx)
                    {
                        // Connection failures get the 0311.8707 prefix. Unless result is -1, the
                        // message is added again as 0312.8710 with the ODBC "ERROR [HY000]"
                        // boilerplate removed.
                        if (exx.Message.ToUpper().Contains("CONNECTION") && exx.Message.ToUpper().Contains("CONNECTION"))
                        {
                            error = "[DS ERROR : 0311.8707]" + DSinfo_TableName + " - " + exx.Message + "\r\n";
                        }
                        if (result != -1)
                            error += "[DS ERROR : 0312.8710] " + DSinfo_TableName + " - " + exx.Message.Replace("ERROR [HY000] An error has occurred.", "").Replace("ERROR [HY000]", "").Replace("An error has occurred.", "") + "\r\n";
                        ComandResult += error;
                    }
                    // Messages that mention "Insert bulk" are reworded before they reach the user.
                    ComandResult = ComandResult.Replace("Insert bulk", "Data block transfer");
                    error = error.Replace("Insert bulk", "Data block transfer");
                    // A successful load marks the data source Connected.
                    if (result == 1 && dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status !=
                        DataSourceStatus.Connected)
                        dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status =
                            DataSourceStatus.Connected;

                    // A connected source with no device name that is not marked as local is
                    // claimed for this environment and registered through SetAgentDevice.
                    if (dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status ==
                        DataSourceStatus.Connected &&
                        dicDataSource[stmCurr.vStatement_DataSource_Key].vDeviceName != EnvrmFullNam &&
                        string.IsNullOrEmpty(dicDataSource[stmCurr.vStatement_DataSource_Key].vDeviceName) &&
                        !dicDataSource[stmCurr.vStatement_DataSource_Key].IsDeviceHere)
                    {
                        dicDataSource[stmCurr.vStatement_DataSource_Key].vDeviceName = EnvrmFullNam;
                        SetAgentDevice(stmCurr.vStatement_DataSource_Key);
                    }

                    // Errors that mention "target table." get an added note about two runs
                    // refreshing this table at once.
                    if (ComandResult.Contains("target table."))
                    {
                        error = error.Replace("target table.", "target table.\r\nTwo or more ETL+ tried to refresh the " +
                                                               DSinfo_TableName +
                                                               " data warehouse table at the same time. This can cause data consistency issues. Please run a full refresh for this table again");
                        ComandResult = ComandResult.Replace("target table.", "target table.\r\nTwo or more ETL+ tried to refresh the " +
                                                                             DSinfo_TableName +
                                                                             " data warehouse table at the same time. This can cause data consistency issues. Please run a full refresh for this table again");
                    }

                    // flgRAMClear requires the temp structure to hold both control column names,
                    // plus either structures that match ignoring case, brackets and spaces, or no
                    // conversion with DSLDCVRFLSH set. In addition, the structures must differ as
                    // text or the move list must contain an alias ("AS"). It is forced off for
                    // OData, so the OData consolidation blocks always rebuild _Temp with SELECT
                    // ... INTO, and only the general load can rename _Temp into the target.
                    bool flgRAMClear =
                        (DSLowerUnBracket(stmCurr.Work_LoadTempStructure).Contains(DSLowerUnBracket(DSCNTMkTgCOLNAM).Replace(",", "")) &&
                         DSLowerUnBracket(stmCurr.Work_LoadTempStructure).Contains(DSLowerUnBracket(DSCNTMkUnionCTL).Replace(",", "")) &&
                         ((string.IsNullOrEmpty(DSCNTGetTConvet) && DSLDCVRFLSH) ||
                          (DSUnBracket(stmCurr.Work_LoadTempStructure.ToUpper().Trim()).Replace(" ", "") == DSUnBracket(stmCurr.Work_LoadFinalStructureinDW.ToUpper().Trim()).Replace(" ", "")))) &&
                        (stmCurr.Work_LoadTempStructure != stmCurr.Work_LoadFinalStructureinDW ||
                        stmCurr.Work_LoadTMP2FinalTransformations.Contains(" AS ") || stmCurr.Work_LoadTMP2FinalTransformations.Contains(" AS[") || stmCurr.Work_LoadTMP2FinalTransformations.Contains("]AS ") || stmCurr.Work_LoadTMP2FinalTransformations.Contains("]AS["));
                    if (dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID == (int)DataSource_Type.ODATA)
                        flgRAMClear = false;
                    // From here the script holds only the load routine.
                    DSCNTMkTgSQLCMD = string.Empty;
                    if (result > 0)
                    {
                        // For non-OData sources the staging row count is read from the output
                        // table: "[stage].[Orders_Temp]" gives the name "Orders_Temp". A count
                        // above zero lets the routines skip their own count of _Temp.
                        if (dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID != (int)DataSource_Type.ODATA)
                        {
                            string cvnd = DSUnBracket(DSinfo_Name_Statement) + (DSUnBracket(DSCNTOutTgtName).EndsWith("_Temp2") ? "_Temp2" : DSUnBracket(DSCNTOutTgtName).EndsWith("_Temp") ? "_Temp" : "");
                            string schema = DSUnBracket(vDataWarehouse_Out_Schema.ToString().Trim());
                            DSCNTODCoutL = DataWarehouse_Count(cvnd, schema);
                        }
                        // Counter declarations; the statistics insert appended at the end reads
                        // all six.
                        DSCNTMkTgSQLCMD = $"\r\n                            DECLARE @RowsBefore int = {DSinfo_COUNT},@RowsDeleted int = 0,@RowsUpdated int = 0,@RowsKept int = 0,@RowsAfter int = 0,@RowsInserted int = {DSCNTODCoutL.ToString()};\r\n";
                        switch (DSinfo_JobType)
                        {
                            // Replace for non-OData sources: delete target rows whose delta column
                            // matches the condition, create the target when missing, add control
                            // columns, insert _Temp with union and entity values, then drop _Temp.
                            // Without _Temp an MT = 1 log row is written instead. A value of 100
                            // gives the criterion "Replace (''100'')", with quotes doubled because
                            // the text is embedded in a SQL literal; an empty value gives "Full
                            // initial charge".
                            case 2://DELETE FROM ~1_Temp2 INSERT ~1_Temp2 SELECT (bring date from 1_Temp) for that table, DELETE ~1 WHERE = date FROM ~1_Temp IF date <= date FROM ~1_Temp2, else (DT <= date THEN INSERT ~1 FROM ~1_Temp2
                                DSCNTInfRfrshTp = "Replace (''" + DSinfo_DTCNT.Replace("'", "''") + "'')";
                                if (string.IsNullOrEmpty(DSinfo_DTCNT))
                                { DSCNTInfRfrshTp = "Full initial charge"; }
                                // DTBSDateSTARP keeps the start time of the first block, so the
                                // consolidated OData block can report the whole sequence from its
                                // beginning.
                                if (string.IsNullOrEmpty(DTBSDateSTARP))
                                { DTBSDateSTARP = DTBSDateSTART; }
                                if (dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID != (int)DataSource_Type.ODATA)
                                {
                                    DSCNTMkTgSQLCMD += "\r\n                            --\r\n                            --            Load Routine (" + DSCNTInfRfrshTp + ")\r\n                            --\r\n                            IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')\r\n                            Begin\r\n"
                                                    + $"                                {(DSCNTODCoutL > 0 ? "" : "Select @RowsInserted = count(*)  From[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] WITH (NOLOCK);")}\r\n"
                                                    + $"                                {DSCNTMkTgSQLCMDC}\r\n"
                                                    + $"                                Begin     \r\n"
                                                    + $"                                    {(gAppFlagDebugLogLocal_on ? "SELECT @RowsDeleted = count(*) + @RowsDeleted   FROM[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WHERE [<@CTLS_LSDT@>] " + DSinfo_FDTCNT : "")}\r\n"
                                                    + $"                                    DELETE [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] FROM[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WHERE [<@CTLS_LSDT@>] " + DSinfo_FDTCNT + "  \r\n"
                                                    + $"                                    {(gAppFlagDebugLogLocal_on ? "SELECT @RowsKept = count(*) from[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WITH (NOLOCK); " : "")} \r\n"
                                                    + $"                                END\r\n"
                                                    + $"                                IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') \r\n"
                                                    + $"                                        CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] (<@CTCreateTBL@>{DSCNTMkUnionADDT});\r\n"
                                                    + $"                                \r\n"
                                                    + $"                                \r\n"
                                                    + $"                                {(vEntity_ColumnContrl == 1 && !string.IsNullOrEmpty(DSCNTMkTgUDTCTL) && !DSCNTMkTgSQLCMD.Contains("CreateNewField_Cntl") ? "   " + DSCNTMkTgSQLCMDC + "\r\n Begin \r\n" + DSCNTMkTgUDTCTL + "\r\n End \r\n" : "")}\r\n"
                                                    + $"                                INSERT INTO[<@CTSCHEMANAME@>].[<@CTTBLNAME@>]({DSCNTMkUnionCTLT}<@CTLS_LOAD@>)\r\n"
                                                    + $"                                        SELECT {DSCNTMkUnionCTXT}<@CTCMDMOVE@> From [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] WITH (NOLOCK)\r\n"
                                                    + $"                                \r\n"
                                                    + $"                                {(gAppFlagDebugLogLocal_on ? "SELECT @RowsAfter = count(*) from [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WITH (NOLOCK);" : "")}\r\n"
                                                    + $"                                IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')  DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp]\r\n"
                                                    + $"                            END\r\n"
                                                    + $"                            ELSE\r\n"
                                                    + $"\r\n                                INSERT INTO {vDataWarehouse_zLog_ETLName} ([RefreshRunID],[Desc],[MT]) \r\n" +
                                                    $"                                    VALUES('{Entity_Instance}', 'Msg ' + Rtrim(CAST(0501200 AS  Char(15))) + ', Level ' + Rtrim(CAST(50 AS  Char(15))) + ', State ' + Rtrim(CAST(50 AS  Char(15))) + ', Line 0',1),\r\n" +
                                                    $"                                            ('{Entity_Instance}', '          [<@CTSCHEMANAME@>].[<@CTTBLNAME_QUOTE@>] Error (9090): Failure to receive data load.',1); \r\n" +
                                                    $"                                            ";
                                }
                                else
                                {
                                    // OData replace: DSinfo_BASCNT holds the first block's
                                    // condition until consolidation. Partial blocks collect rows
                                    // in _Temp2, removing rows that match the current condition
                                    // before adding _Temp. The last block (DSCNTOdatEOF) merges
                                    // _Temp into _Temp2, rebuilds _Temp from _Temp2, deletes
                                    // target rows matching the base condition and inserts
                                    // everything.
                                    if (string.IsNullOrEmpty(DSinfo_BASCNT))
                                        DSinfo_BASCNT = DSinfo_FDTCNT;
                                    DSinfo_FDTCNT =
                                        RENBELIXMapping.LoadCondition(DSCNTGetTgtType.ToUpper(), DSinfo_DTCNT);
                                    /* The last block is less than the scheduled block volume */
                                    if (DSCNTOdatEOF)
                                    {
                                        // The last block reports its start from the first block of
                                        // the sequence.
                                        DTBSDateSTART = DTBSDateSTARP;
                                        DSCNTInfRfrshTp = "Consolidated Block - " + DSCNTInfRfrshTp;
                                        DSCNTMkTgSQLCMD += "\r\n                            --\r\n                            --            Consolidated Load Routine(" + DSCNTInfRfrshTp + ")\r\n                            --            " +
                                                           (DSCNTODFSkip ? "Odata control with Skip" : "Odata control without Skip") + "\r\n                            --\r\n                            IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')\r\n                            Begin\r\n" +
                                                           $"                                    IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp2' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')\r\n" +
                                                           $"                                    Begin\r\n" +
                                                           $"                                        \r\n" +
                                                           $"                                        {(DSOdt_SkipCnt2 > 0 && DSCNTODBLOCD ? "" : "DELETE [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] FROM[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2]  WITH (NOLOCK) WHERE [<@CTLS_LSDT@>] " + DSinfo_FDTCNT)}\r\n" +
                                                           $"\r\n                                        DELETE [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] FROM[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2]  WITH (NOLOCK) WHERE [<@CTLS_LSDT@>] " + DSinfo_FDTCNT + "\r\n" +
                                                           $"\r\n                                        INSERT INTO[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2](<@CTLS_LOAD@>)\r\n" +
                                                           $"                                            SELECT <@CTCMDMOVE@> From[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] WITH (NOLOCK)\r\n" +
                                                           $"\r\n                                        DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp]\r\n                                        " + (flgRAMClear ? "EXEC sp_rename '[<@CTSCHEMANAME@>].[<@CTTBLNAME_QUOTE@>_Temp2]','<@CTTBLNAME_QUOTE@>_Temp';" : "SELECT <@CTLS_LOAD@> into[<@CTSCHEMANAME@>].[<@CTTBLNAME_QUOTE@>_Temp] FROM[<@CTSCHEMANAME@>].[<@CTTBLNAME_QUOTE@>_Temp2] WITH(NOLOCK)") +
                                                           $"\r\n                                        IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp2' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')  DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2]\r\n" +
                                                           $"                                    END                                            \r\n" +
                                                           $"                                {(DSCNTODCoutL > 0 ? "" : "Select @RowsInserted = count(*)  From[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp];")}\r\n" +
                                                           $"                                {DSCNTMkTgSQLCMDC}\r\n" +
                                                           $"                                Begin     \r\n" +
                                                           $"                                    {(gAppFlagDebugLogLocal_on ? "SELECT @RowsDeleted = count(*) FROM[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WITH (NOLOCK) WHERE [<@CTLS_LSDT@>] " + DSinfo_BASCNT : "")}\r\n" +
                                                           $"                                    DELETE [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] FROM[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WHERE [<@CTLS_LSDT@>] " + DSinfo_BASCNT + "  \r\n" +
                                                           $"                                    {(gAppFlagDebugLogLocal_on ? "SELECT @RowsKept = count(*) from[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WITH (NOLOCK); " : "")} \r\n" +
                                                           $"                                END\r\n" +
                                                           $"                                IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') \r\n" +
                                                           $"                                        CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] (<@CTCreateTBL@>{DSCNTMkUnionADDT});\r\n" +
                                                           $"                                \r\n" +
                                                           $"                                {(vEntity_ColumnContrl == 1 && !string.IsNullOrEmpty(DSCNTMkTgUDTCTL) && !DSCNTMkTgSQLCMD.Contains("CreateNewField_Cntl") ? "\r\n                                " + DSCNTMkTgSQLCMDC + " \r\n                                Begin \r\n                                  " + DSCNTMkTgUDTCTL + "\r\n                                End " : "")}\r\n" +
                                                           $"                                INSERT INTO[<@CTSCHEMANAME@>].[<@CTTBLNAME@>]({DSCNTMkUnionCTLT}<@CTLS_LOAD@>)\r\n" +
                                                           $"                                        SELECT {DSCNTMkUnionCTXT}<@CTCMDMOVE@> From [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] WITH (NOLOCK)\r\n" +
                                                           $"                                \r\n" +
                                                           $"                                {(gAppFlagDebugLogLocal_on ? "SELECT @RowsAfter = count(*) from [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WITH (NOLOCK);" : "")}\r\n" +
                                                           $"                                IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')  DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp]\r\n" +
                                                           $"                            END\r\n" +
                                                           $"                            ELSE\r\n" +
                                                           $"                                INSERT INTO {vDataWarehouse_zLog_ETLName} ([RefreshRunID],[Desc],[MT]) \r\n" +
                                                           $"                                    VALUES('{Entity_Instance}', 'Msg ' + Rtrim(CAST(0501200 AS  Char(15))) + ', Level ' + Rtrim(CAST(50 AS  Char(15))) + ', State ' + Rtrim(CAST(50 AS  Char(15))) + ', Line 0',1),\r\n" +
                                                           $"                                            ('{Entity_Instance}', '          [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] Error (9140): Failure to receive data load.',1); \r\n" +
                                                           $"                                            ";
                                        // After consolidation the base condition is cleared, so
                                        // the next sequence records its own.
                                        DSinfo_BASCNT = string.Empty;
                                    }
                                    else
                                    {
                                        // Partial block: the target and _Temp2 are created when
                                        // missing, and _Temp is appended into _Temp2 and dropped.
                                        // The target is untouched until the last block.
                                        DSCNTInfRfrshTp = "Partial file to " + DSCNTInfRfrshTp;
                                        DSCNTMkTgSQLCMD += "\r\n                             --\r\n" +
                                                           "                             --           Partial Load Routine (" + DSCNTInfRfrshTp + ")\r\n" +
                                                           "                             --           " + (DSCNTODFSkip ? "Odata control with Skip" : "Odata control without Skip") + "\r\n" +
                                                           "                             --\r\n" +
                                                           $"                            IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') \r\n" +
                                                           $"                                        CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] (<@CTCreateTBL@>{DSCNTMkUnionADDT});\r\n" +
                                                           $"                            IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')\r\n" +
                                                           $"                            Begin\r\n" +
                                                           $"                                {(DSCNTODCoutL > 0 ? "" : "Select @RowsInserted = count(*)  From[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] WITH (NOLOCK);")}\r\n" +
                                                           $"                                {(gAppFlagDebugLogLocal_on ? "IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp2' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') " : "")}\r\n" +
                                                           $"                                    {(gAppFlagDebugLogLocal_on ? "SELECT @RowsBefore = count(*) from[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK);" : "")}\r\n" +
                                                           $"                                IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp2' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')\r\n" +
                                                           $"                                        CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] (<@CTCreateTMP@>);\r\n" +
                                                           $"                                {(gAppFlagDebugLogLocal_on ? DSOdt_SkipCnt2 > 0 && DSCNTODBLOCD ? "" : "SELECT @RowsDeleted = count(*) + @RowsDeleted FROM[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2]  WITH (NOLOCK) WHERE [<@CTLS_LSDT@>] " + DSinfo_FDTCNT : "")}\r\n" +
                                                           $"\r\n" +
                                                           $"                                {(DSOdt_SkipCnt2 > 0 && DSCNTODBLOCD ? "" : "DELETE [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] FROM[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2]  WITH (NOLOCK) WHERE [<@CTLS_LSDT@>] " + DSinfo_FDTCNT)}  \r\n" +
                                                           $"\r\n" +
                                                           $"                                DELETE [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] FROM[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2]  WITH (NOLOCK) WHERE [<@CTLS_LSDT@>] " + DSinfo_FDTCNT + "  \r\n" +
                                                           $"                                {(gAppFlagDebugLogLocal_on ? "SELECT @RowsKept = count(*) from[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK);" : "")}\r\n" +
                                                           $"                                INSERT INTO[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2](<@CTLS_LOAD@>)\r\n" +
                                                           $"                                        SELECT <@CTCMDMOVE@> From[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] WITH (NOLOCK)\r\n" +
                                                           $"                                    {(gAppFlagDebugLogLocal_on ? "SELECT @RowsAfter = count(*) from[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK);" : "")}\r\n" +
                                                           $"                                IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')  DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp]\r\n" +
                                                           $"                            END\r\n" +
                                                           $"                            ELSE\r\n" +
                                                           $"                                    INSERT INTO{vDataWarehouse_zLog_ETLName}([RefreshRunID],[Desc],[MT])\r\n" +
                                                           $"                                        VALUES('{Entity_Instance}', 'Msg ' + Rtrim(CAST(0501200 AS  Char(15))) + ', Level ' + Rtrim(CAST(50 AS  Char(15))) + ', State ' + Rtrim(CAST(50 AS  Char(15))) + ', Line 0',1),\r\n" +
                                                           $"                                                ('{Entity_Instance}', '          [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] Error (9160): Failure to receive data load.',1);\r\n" +
                                                           $"                                                ";
                                    }
                                } break;
                            // The upsert criterion text follows the replace rule, with "Upsert" as
                            // the label.
                            case 3:
                                DSCNTInfRfrshTp = "Upsert (''" + DSinfo_DTCNT.Replace("'", "''") + "'')";
                                if (string.IsNullOrEmpty(DSinfo_DTCNT))
                                { DSCNTInfRfrshTp = "Full initial charge"; }
                                string tmpDSinfo_DTCNT = string.Empty;
                                // Key join condition: PK "[Id],[Code]" gives " AND OLD_data.[Id] =
                                // NEW_data.[Id] AND OLD_data.[Code] = NEW_data.[Code]", and
                                // Substring(5) drops the leading " AND ".
                                if (!string.IsNullOrEmpty(stmCurr.Work_LoadPKColumns))
                                {
                                    foreach (string _s in stmCurr.Work_LoadPKColumns.Split(',').ToList())
                                        if (_s.ToString() != "")
                                            tmpDSinfo_DTCNT += " AND OLD_data." + _s.ToString().Trim() + " = NEW_data." + _s.ToString().Trim();
                                    tmpDSinfo_DTCNT = tmpDSinfo_DTCNT.Substring(5);
                                }
                                if (string.IsNullOrEmpty(DTBSDateSTARP))
                                { DTBSDateSTARP = DTBSDateSTART; }
                                if (dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID != (int)DataSource_Type.ODATA)
                                {
                                    DSCNTMkTgSQLCMD += "\r\n                            --\r\n" +
                                       "                            --            Load Routine(" + DSCNTInfRfrshTp + ")\r\n" +
                                       "                            --\r\n" +
                                       $"                            IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')\r\n" +
                                       $"                            Begin\r\n" +
                                       $"                                {(DSCNTODCoutL > 0 ? "" : "Select @RowsInserted = count(*)  From[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] WITH (NOLOCK);")}\r\n" +
                                       "                                " + DSCNTMkTgSQLCMDC + "\r\n" +
                                       $"                                Begin\r\n" +
                                       $"                                    SELECT @RowsBefore = " + DSinfo_COUNT + $", @RowsKept = " + DSinfo_COUNT +
                                       $";";
                                    // With both a delta value and keys, the script deletes target
                                    // rows that match a new row by key and rows matching the delta
                                    // condition, and @RowsBefore and @RowsKept start at the
                                    // pre-load count.
                                    if (!string.IsNullOrEmpty(DSinfo_DTCNT) && !string.IsNullOrEmpty(stmCurr.Work_LoadPKColumns))
                                    {
                                        DSCNTMkTgSQLCMD += "\r\n                                    " +
                                                           (gAppFlagDebugLogLocal_on ? "SELECT @RowsUpdated = count(*) FROM  [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] As OLD_data WITH (NOLOCK) INNER Join [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] As NEW_data WITH (NOLOCK) ON " + tmpDSinfo_DTCNT : "") +
                                                           "\r\n                                    " + (gAppFlagDebugLogLocal_on ? "SELECT @RowsDeleted = count(*) + @RowsDeleted FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WITH (NOLOCK) WHERE[<@CTLS_LSDT@>]" + DSinfo_FDTCNT + ";" : "") +
                                                           "\r\n                                    DELETE [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] AS OLD_data INNER JOIN [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] AS NEW_data ON " + tmpDSinfo_DTCNT +
                                                           "\r\n                                    DELETE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WHERE[<@CTLS_LSDT@>]" + DSinfo_FDTCNT + ";" +
                                                           "\r\n                                    \r\n" +
                                                           $"                                        {(gAppFlagDebugLogLocal_on ? "SELECT @RowsKept = count(*) from [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WITH (NOLOCK);" : "")}";
                                    }
                                    else
                                    {
                                        // Otherwise an existing target is dropped; the CREATE
                                        // TABLE that follows rebuilds it from the final structure,
                                        // so the load is effectively full.
                                        DSCNTMkTgSQLCMD += $"\r\n" +
                                                           $"                                    " + DSCNTMkTgSQLCMDC + " DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>]\r\n";
                                    }
                                    DSCNTMkTgSQLCMD +=
                                        "\r\n                                END\r\n" +
                                        $"                                IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] (<@CTCreateTBL@>{DSCNTMkUnionADDT});\r\n" +
                                        $"                                \r\n" +
                                        $"                                {(vEntity_ColumnContrl == 1 && !string.IsNullOrEmpty(DSCNTMkTgUDTCTL) && !DSCNTMkTgSQLCMD.Contains("CreateNewField_Cntl") ? "\r\n                                " + DSCNTMkTgSQLCMDC + "\r\n                                Begin\r\n                                    " + DSCNTMkTgUDTCTL + "\r\n                                End" : "")}\r\n" +
                                        $"                                INSERT INTO[<@CTSCHEMANAME@>].[<@CTTBLNAME@>]({DSCNTMkUnionCTLT}<@CTLS_LOAD@>)\r\n" +
                                        $"                                    SELECT {DSCNTMkUnionCTXT}<@CTCMDMOVE@> From [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] WITH (NOLOCK)\r\n" +
                                        $"                                \r\n" +
                                        $"                                {(gAppFlagDebugLogLocal_on ? "SELECT @RowsAfter = count(*) from [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WITH (NOLOCK);" : "")}\r\n" +
                                        $"                                IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')  DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp]\r\n" +
                                        $"                            END\r\n" +
                                        $"                            ELSE\r\n" +
                                        $"                                 INSERT INTO " + vDataWarehouse_zLog_ETLName + " ([RefreshRunID],[Desc],[MT]) \r\n" +
                                        $"                                            VALUES('" + Entity_Instance + "', 'Msg ' + Rtrim(CAST(0501201 AS  Char(15))) + ', Level ' + Rtrim(CAST(50 AS  Char(15))) + ', State ' + Rtrim(CAST(50 AS  Char(15))) + ', Line 0',1),\r\n" +
                                        $"                                                  ('" + Entity_Instance + "', '          [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] Error (9210): Failure to receive data load.',1)\r\n" +
                                        $"                                ";
                                }
                                else
                                {
                                    // OData upsert mirrors the OData replace: the base condition
                                    // is kept until the last block, and partial blocks collect in
                                    // _Temp2. The last block also removes key-matched rows from
                                    // _Temp2 and the target before inserting.
                                    if (string.IsNullOrEmpty(DSinfo_BASCNT))
                                        DSinfo_BASCNT = DSinfo_FDTCNT;
                                    CheckAllowed_access(stmCurr.vStatement_Key.ToString(), stmCurr.vStatement_Name_Statement);
                                    DataWarehouse_ExecuteScalar_Obj($"SET DATEFORMAT ymd;" +
                                                                    $"\r\n                                            DECLARE @DVC_LMDT Char(19) = NULL,@DV_LMDT datetime = NULL, @DV_Count int = 0;" +
                                                                    $"\r\n                                            IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'{DSinfo_Name_Statement}_Temp' and " +
                                                                    $"\r\n                                                        schema_Name(schema_id) = N'{vDataWarehouse_Out_Schema.ToString().Trim()}') " +
                                                                    $"\r\n                                            BEGIN" +
                                                                    $"\r\n                                               Set @DV_LMDT = (Select top 1(Min({DSSplitColumnCommaWithBracket(stmCurr.Work_DeltaColumnCntrl)})) " +
                                                                    $"\r\n                                                                        From[{vDataWarehouse_Out_Schema.ToString().Trim()}].[{DSinfo_Name_Statement}_Temp]);" +
                                                                    $"\r\n                                               IF(@DV_LMDT {DSCNTGetTgtNull} ) Set @DV_LMDT = null;" +
                                                                    $"\r\n                                            END" +
                                                                    $"\r\n                                            ELSE Set @DV_LMDT = null;" +
                                                                    $"\r\n                                            Set @DVC_LMDT = (CONVERT(Char(19), @DV_LMDT, 126));" +
                                                                    $"\r\n                                            Select @DVC_LMDT", 0).ToString();
                                    DSinfo_FDTCNT = RENBELIXMapping.LoadCondition(DSCNTGetTgtType.ToUpper(), DSinfo_DTCNT);
                                    /* The last block is less than the scheduled block volume */
                                    if (DSCNTOdatEOF)
                                    {
                                        DTBSDateSTART = DTBSDateSTARP;
                                        DSCNTInfRfrshTp = "Consolidated Block - " + DSCNTInfRfrshTp;
                                        DSCNTMkTgSQLCMD += "\r\n                            --\r\n                            --            Consolidated Load Routine(" + DSCNTInfRfrshTp + ")\r\n                            --            " +
                                                           (DSCNTODFSkip ? "Odata control with Skip" : "Odata control without Skip") + "\r\n                            --\r\n                            IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')\r\n                            Begin    \r\n" +
                                                           $"                                IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp2' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')\r\n" +
                                                           $"                                Begin\r\n" +
                                                           $"                                    \r\n" +
                                                           $"                                    {(DSOdt_SkipCnt2 > 0 && DSCNTODBLOCD ? "" : "DELETE [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] FROM[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2]  WITH (NOLOCK) WHERE [<@CTLS_LSDT@>] " + DSinfo_FDTCNT)} \r\n" +
                                                           $"\r\n" +
                                                           $"                                    DELETE [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] AS OLD_data INNER JOIN [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] AS NEW_data ON " + tmpDSinfo_DTCNT +
                                                           $"\r\n" +
                                                           $"\r\n" +
                                                           $"                                    DELETE [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] FROM[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2]  WITH (NOLOCK) WHERE [<@CTLS_LSDT@>] " + DSinfo_FDTCNT + $"                                    \r\n" +
                                                           $"\r\n                                    INSERT INTO[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2](<@CTLS_LOAD@>)\r\n" +
                                                           $"                                            SELECT <@CTCMDMOVE@> From[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] WITH (NOLOCK)\r\n" +
                                                           $"\r\n                                    DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp]\r\n" +
                                                           $"                                        " + (flgRAMClear ? "EXEC sp_rename '[<@CTSCHEMANAME@>].[<@CTTBLNAME_QUOTE@>_Temp2]','<@CTTBLNAME_QUOTE@>_Temp';" : "SELECT <@CTLS_LOAD@> into[<@CTSCHEMANAME@>].[<@CTTBLNAME_QUOTE@>_Temp] FROM[<@CTSCHEMANAME@>].[<@CTTBLNAME_QUOTE@>_Temp2] WITH(NOLOCK)") +
                                                           $"\r\n                                     IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp2' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')  DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2]" +
                                                           $"\r\n                                END     " +
                                                           $"\r\n" +
                                                           $"                                {(DSCNTODCoutL > 0 ? "" : "Select @RowsInserted = count(*)  From[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] WITH (NOLOCK);")}\r\n" +
                                                           $"                                {DSCNTMkTgSQLCMDC}\r\n" +
                                                           $"                                Begin" +
                                                           $"\r\n                                    SELECT @RowsBefore = " + DSinfo_COUNT + $", @RowsKept = " + DSinfo_COUNT +
                                                           $";";
                                        // Same key and delta deletes as the non-OData upsert; with
                                        // local debug logging, updated rows are subtracted from
                                        // the inserted count.
                                        if (!string.IsNullOrEmpty(DSinfo_DTCNT) && !string.IsNullOrEmpty(stmCurr.Work_LoadPKColumns))
                                        {
                                            DSCNTMkTgSQLCMD += "\r\n                                    " + (gAppFlagDebugLogLocal_on ? "SELECT @RowsUpdated = count(*) FROM  [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] As OLD_data WITH (NOLOCK) INNER Join [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] As NEW_data WITH (NOLOCK) ON " + tmpDSinfo_DTCNT : "") +
                                                               "\r\n                                    " + (gAppFlagDebugLogLocal_on ? "SELECT @RowsDeleted = count(*) + @RowsDeleted FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WITH (NOLOCK) WHERE[<@CTLS_LSDT@>]" + DSinfo_FDTCNT + ";" : "") +
                                                               "\r\n                                    DELETE [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] AS OLD_data INNER JOIN [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] AS NEW_data ON " + tmpDSinfo_DTCNT +
                                                               "\r\n                                    DELETE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WHERE[<@CTLS_LSDT@>]" + DSinfo_FDTCNT + ";" +
                                                               $"\r\n                                    {(gAppFlagDebugLogLocal_on ? "SELECT @RowsKept = count(*),@RowsInserted = @RowsInserted - @RowsUpdated from [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WITH (NOLOCK);" : "")}";
                                        }
                                        else
                                        {
                                            DSCNTMkTgSQLCMD += $"\r\n" +
                                                               $"                                    " + DSCNTMkTgSQLCMDC + " DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>]\r\n";
                                        }
                                        DSCNTMkTgSQLCMD +=
                                            "\r\n                                END\r\n" +
                                            $"                                IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] (<@CTCreateTBL@>{DSCNTMkUnionADDT});\r\n" +
                                            $"                                \r\n" +
                                            $"                                {(vEntity_ColumnContrl == 1 && !string.IsNullOrEmpty(DSCNTMkTgUDTCTL) && !DSCNTMkTgSQLCMD.Contains("CreateNewField_Cntl") ? DSCNTMkTgSQLCMDC + "\r\n Begin \r\n" + DSCNTMkTgUDTCTL + "\r\n End \r\n" : "")}\r\n" +
                                            $"                                INSERT INTO[<@CTSCHEMANAME@>].[<@CTTBLNAME@>]({DSCNTMkUnionCTLT}<@CTLS_LOAD@>)\r\n" +
                                            $"                                    SELECT {DSCNTMkUnionCTXT}<@CTCMDMOVE@> From [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] WITH (NOLOCK)\r\n" +
                                            $"                                \r\n" +
                                            $"                                {(gAppFlagDebugLogLocal_on ? "SELECT @RowsAfter = count(*) from [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WITH (NOLOCK);" : "")}\r\n" +
                                            $"                                IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')  DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp]\r\n" +
                                            $"                            END\r\n" +
                                            $"                            ELSE\r\n" +
                                            $"                            INSERT INTO " + vDataWarehouse_zLog_ETLName + " ([RefreshRunID],[Desc],[MT]) \r\n" +
                                            $"                                VALUES('" + Entity_Instance + "', 'Msg ' + Rtrim(CAST(0501201 AS  Char(15))) + ', Level ' + Rtrim(CAST(50 AS  Char(15))) + ', State ' + Rtrim(CAST(50 AS  Char(15))) + ', Line 0',1),\r\n" +
                                            $"                                      ('" + Entity_Instance + "', '          [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] Error (9262): Failure to receive data load.',1)\r\n" +
                                            $"                                      ";
                                        DSinfo_BASCNT = string.Empty;
                                    }
                                    else
                                    {
                                        // Partial upsert blocks remove rows from _Temp2 by
                                        // condition and by key match against _Temp before
                                        // appending _Temp.
                                        DSCNTInfRfrshTp = "Partial file to " + DSCNTInfRfrshTp;
                                        DSCNTMkTgSQLCMD += "\r\n                            --\r\n                            --            Partial Load Routine(" + DSCNTInfRfrshTp + ")\r\n                            --            " +
                                                           (DSCNTODFSkip ? "Odata control with Skip" : "Odata control without Skip") + "\r\n                            --\r\n" +
                                                           $"                            IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') \r\n" +
                                                           $"                                        CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] (<@CTCreateTBL@>{DSCNTMkUnionADDT});\r\n" +
                                                           $"                            IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')\r\n" +
                                                           $"                            Begin\r\n" +
                                                           $"                                {(DSCNTODCoutL > 0 ? "" : "Select @RowsInserted = count(*)  From[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] WITH (NOLOCK);")}\r\n" +
                                                           $"                                {(gAppFlagDebugLogLocal_on ? "IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp2' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') " : "")}\r\n" +
                                                           $"                                    {(gAppFlagDebugLogLocal_on ? "SELECT @RowsBefore = count(*) from[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK);" : "")}\r\n" +
                                                           $"                                IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp2' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')\r\n" +
                                                           $"                                        CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] (<@CTCreateTMP@>);\r\n" +
                                                           $"                                {(gAppFlagDebugLogLocal_on ? DSOdt_SkipCnt2 > 0 && DSCNTODBLOCD ? "" : "SELECT @RowsDeleted = count(*) + @RowsDeleted FROM[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK) WHERE [<@CTLS_LSDT@>] " + DSinfo_FDTCNT : "")}\r\n" +
                                                           $"                                {(DSOdt_SkipCnt2 > 0 && DSCNTODBLOCD ? "" : "DELETE [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] FROM[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2]  WITH (NOLOCK) WHERE [<@CTLS_LSDT@>] " + DSinfo_FDTCNT + "  ")}\r\n" +
                                                           $"                                \r\n" +
                                                           $"                                \r\n" +
                                                           $"                                DELETE [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] FROM[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK) WHERE [<@CTLS_LSDT@>] " + DSinfo_FDTCNT + "\r\n" +
                                                           $"\r\n                                DELETE [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] AS OLD_data INNER JOIN [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] AS NEW_data ON " + tmpDSinfo_DTCNT +
                                                           $"\r\n                                \r\n" +
                                                           $"                                {(gAppFlagDebugLogLocal_on ? "SELECT @RowsKept = count(*) from[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK);" : "")}\r\n" +
                                                           $"                                INSERT INTO[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2](<@CTLS_LOAD@>)\r\n" +
                                                           $"                                        SELECT <@CTCMDMOVE@> From[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] WITH (NOLOCK)\r\n" +
                                                           $"                                    {(gAppFlagDebugLogLocal_on ? "SELECT @RowsAfter = count(*) from[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK);" : "")}\r\n" +
                                                           $"                                IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')  DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp]\r\n" +
                                                           $"                            END\r\n" +
                                                           $"                            ELSE\r\n" +
                                                           $"                                    INSERT INTO{vDataWarehouse_zLog_ETLName}([RefreshRunID],[Desc],[MT])\r\n" +
                                                           $"                                        VALUES('{Entity_Instance}', 'Msg ' + Rtrim(CAST(0501200 AS  Char(15))) + ', Level ' + Rtrim(CAST(50 AS  Char(15))) + ', State ' + Rtrim(CAST(50 AS  Char(15))) + ', Line 0',1),\r\n" +
                                                           $"                                                ('{Entity_Instance}', '          [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] Error (9290): Failure to receive data load.',1);\r\n" +
                                                           $"                                                ";
                                    }
                                } break;
                            // Append adds _Temp to the target without deleting anything. With
                            // local logging, @RowsKept takes the pre-load count and @RowsDeleted
                            // is 0.
                            case 4://Append no delete no Key
                                DSCNTInfRfrshTp = "Append";
                                DSCNTMkTgSQLCMD +=
                                    "\r\n                            --\r\n                            --            Load Routine(" + DSCNTInfRfrshTp + ")\r\n                            --\r\n" +
                                   $"                            IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')\r\n" +
                                   $"                            Begin\r\n" +
                                   $"                                {(DSCNTODCoutL > 0 ? "" : "Select @RowsInserted = count(*)  From[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] WITH (NOLOCK);")}\r\n" +
                                   $"                                IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') \r\n" +
                                   $"                                        CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] (<@CTCreateTBL@>{DSCNTMkUnionADDT});\r\n" +
                                   $"                                \r\n" +
                                   $"                                {(vEntity_ColumnContrl == 1 && !string.IsNullOrEmpty(DSCNTMkTgUDTCTL) && !DSCNTMkTgSQLCMD.Contains("CreateNewField_Cntl") ? DSCNTMkTgSQLCMDC + "\r\n Begin \r\n" + DSCNTMkTgUDTCTL + "\r\n End \r\n" : "")}\r\n" +
                                   $"                                INSERT INTO[<@CTSCHEMANAME@>].[<@CTTBLNAME@>]({DSCNTMkUnionCTLT}<@CTLS_LOAD@>)\r\n" +
                                   $"                                        SELECT {DSCNTMkUnionCTXT}<@CTCMDMOVE@> From[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] WITH (NOLOCK)\r\n" +
                                   $"                                \r\n" +
                                   $"                                {(gAppFlagDebugLogLocal_on ? "SELECT @RowsAfter = count(*), @RowsDeleted = 0,  @RowsKept = " + DSinfo_COUNT + " from [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WITH (NOLOCK);" : "")}\r\n" +
                                   $"                            END\r\n" +
                                   $"                            ELSE\r\n" +
                                   $"                                INSERT INTO " + vDataWarehouse_zLog_ETLName + " ([RefreshRunID],[Desc],[MT]) \r\n" +
                                   $"                                        VALUES('" + Entity_Instance + "', 'Msg ' + Rtrim(CAST(0501202 AS  Char(15))) + ', Level ' + Rtrim(CAST(50 AS  Char(15))) + ', State ' + Rtrim(CAST(50 AS  Char(15))) + ', Line 0',1),\r\n" +
                                   $"                                            ('" + Entity_Instance + "', '          [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] Error (9310): Failure to receive data load.',1)\r\n" +
                                   $"                                            ";
                                break;
                            // The general load replaces the script instead of extending it. It
                            // starts with a DROP of the target and a "GO;" marker, and the counter
                            // declarations follow the marker, so after the split below they sit in
                            // the same batch as the insert and the statistics row.
                            default://General Load
                                DSCNTInfRfrshTp = "Load";
                                DSCNTMkTgSQLCMD =
                                    $"\r\n                            --\r\n" +
                                    $"                            --            Load Routine(" + DSCNTInfRfrshTp + ")\r\n" +
                                    $"                            --\r\n" +
                                    $"                            IF EXISTS(SELECT * FROM sys.objects WITH (NOLOCK) WHERE object_id = OBJECT_ID(N'[<@CTSCHEMANAME@>].[<@CTTBLNAME_QUOTE@>]') AND type in (N'U')) DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>]; \r\n" +
                                    $"                            GO; \r\n" +
                                    $"                            " + DSCNTMkTgSQLCMD;
                                DSCNTMkTgSQLCMD +=
                                    $"\r\n                            IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')\r\n" +
                                    $"                            BEGIN\r\n" +
                                    $"                                {(DSCNTODCoutL > 0 ? "" : "Select @RowsInserted = count(*)  From[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] WITH (NOLOCK);")}";
                                // With flgRAMClear, _Temp is renamed to the target, and the
                                // control columns are added and filled afterwards. UDTCTL is
                                // cleared so the separate control-column step does not run again.
                                if (flgRAMClear)
                                {
                                    DSCNTMkTgSQLCMD +=
                                        $"\r\n                                EXEC sp_rename '[<@CTSCHEMANAME@>].[<@CTTBLNAME_QUOTE@>_Temp]','<@CTTBLNAME_QUOTE@>';  \r\n" +
                                        $"                                IF NOT EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE table_name = N'<@CTTBLNAME_QUOTE@>' AND \r\n" +
                                        $"                                                    column_name = N'0_UnionID' AND TABLE_SCHEMA = N'<@CTSCHEMANAME@>')\r\n" +
                                        $"                                BEGIN\r\n" +
                                        $"                                   ALTER TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] ADD [0_UnionID] [nvarchar](100) NULL;\r\n" +
                                        $"                                   EXEC('UPDATE [<@CTSCHEMANAME@>].[<@CTTBLNAME_QUOTE@>] SET [0_UnionID] = ''<@CTSCHEMANAME@>'';')\r\n" +
                                        $"                                END\r\n";
                                    if (vEntity_ColumnContrl == 1)
                                    {
                                        DSCNTMkTgSQLCMD += "   \r\n" +
                                                           "                                IF NOT EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE table_name = N'<@CTTBLNAME_QUOTE@>' AND \r\n" +
                                                           "                                                column_name = N'0_" + vEntity_EntityID.ToString().Trim() + "' AND TABLE_SCHEMA = N'<@CTSCHEMANAME@>')\r\n" +
                                                           "                                BEGIN\r\n" +
                                                           "                                    ALTER TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] ADD [0_" + vEntity_EntityID.ToString().Trim() + "] [nvarchar](100) NULL;\r\n" +
                                                           "                                    EXEC('UPDATE [<@CTSCHEMANAME@>].[<@CTTBLNAME_QUOTE@>] SET [0_" + vEntity_EntityID.ToString().Trim() + "] = ''" + vEntity_EntityID.ToString().Trim() + "'';')\r\n" +
                                                           "                                END\r\n";
                                    }
                                    DSCNTMkTgUDTCTL = string.Empty;
                                }
                                else
                                {
                                    // Otherwise the target is created when missing and filled from
                                    // _Temp with union and entity values.
                                    DSCNTMkTgSQLCMD +=
                                        $"\r\n                                IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')" +
                                        $"\r\n                                    CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] (<@CTCreateTBL@>{DSCNTMkUnionADDT});" +
                                        $"\r\n" +
                                        $"                                INSERT INTO[<@CTSCHEMANAME@>].[<@CTTBLNAME@>]({DSCNTMkUnionCTLT}<@CTLS_LOAD@>)" +
                                        $"\r\n                                SELECT " + DSCNTMkUnionCTX + (vEntity_ColumnContrl == 1 ? DSCNTMkTgCOLCTL : "") + "<@CTCMDMOVE@> From[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] WITH (NOLOCK)\r\n";
                                }
                                // When _Temp is missing, the existing target is counted instead;
                                // @RowsAfter always equals @RowsInserted in this routine.
                                DSCNTMkTgSQLCMD +=
                                    $"\r\n                            END\r\n" +
                                    $"                            ELSE\r\n" +
                                    $"                                IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>')\r\n" +
                                    $"                                    Select @RowsInserted = count(*) From[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WITH (NOLOCK);\r\n" +
                                    $"                            Set @RowsAfter = @RowsInserted;";
                                // A " *" suffix marks a general load without conversion while
                                // DSLDCVRFLSH is set.
                                if (string.IsNullOrEmpty(DSCNTGetTConvet) && DSLDCVRFLSH)
                                    DSCNTInfRfrshTp += " *";
                                break;
                        }
                        // For non-OData runs and for the last OData block, the entity and union
                        // column script is appended with its triple spaces removed, unless the
                        // script already contains the marker CreateNewField_Cntl.
                        if (dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID != (int)DataSource_Type.ODATA || DSCNTOdatEOF)
                        {
                            if (!string.IsNullOrEmpty(DSCNTMkTgADDCTL) && vEntity_ColumnContrl == 1
                                    && !DSCNTMkTgSQLCMD.Contains("CreateNewField_Cntl"))
                            {
                                DSCNTMkTgSQLCMD +=
                                    $"\r\n" + DSCNTMkTgUDTCTL.Replace("   ", "") + "\r\n";
                            }
                        }
                        DSUtilLog("            " + DSCNTInfRfrshTp.Replace("''", "'"), "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on);
                        // Replace and upsert also get nonclustered indexes on the delta column and
                        // on the key columns, each only when missing. Errors are caught and not
                        // logged, because the log inserts are commented out.
                        if (DSinfo_JobType > 1 && DSinfo_JobType < 4)
                        {
                            if (dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID != (int)DataSource_Type.ODATA || DSCNTOdatEOF)
                            {
                                if (!string.IsNullOrEmpty(stmCurr.Work_DeltaColumnCntrl) && !string.IsNullOrEmpty(TranslTags[MasterTags.IndexOf("<@CTLS_LSDT@>")].ToString()))
                                {
                                    // The "'|)" ending of the index-name literal is a marker that
                                    // is rewritten after tag replacement. If the delta tag expands
                                    // to "[ModDate]", N'stage_Orders_[ModDate]'|) becomes
                                    // N'stage_Orders_ModDate') through the "_[" and "]'|)"
                                    // replacements.
                                    DSCNTMkTgSQLCMD += "\r\n                                            BEGIN TRY\r\n" +
                                                       "                                               IF NOT EXISTS(SELECT* FROM sys.indexes WHERE name = N'<@CTSCHEMANAME@>_<@CTTBLNAME_QUOTE@>_<@CTLS_LSDT@>'|)\r\n" +
                                                       "                                               CREATE NONCLUSTERED INDEX[<@CTSCHEMANAME@>_<@CTTBLNAME@>_<@CTLS_LSDT@>] ON [<@CTSCHEMANAME@>].[<@CTTBLNAME@>]  ([<@CTLS_LSDT@>]) WITH(PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, "+
                                                       "IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON, FILLFACTOR = 100) ON[PRIMARY]\r\n" +
                                                       "                                            END TRY\r\n" +
                                                       "                                            BEGIN CATCH\r\n" +
                                                       "                                             --  INSERT INTO " + vDataWarehouse_zLog_ETLName + "([RefreshRunID],[Desc],[MT]) VALUES\r\n" +
                                                       "                                             --       ('" + Entity_Instance + " ', 'Msg ' + Rtrim(CAST(0501203 AS  Char(15))) + ', Level ' + Rtrim(CAST(50 AS  Char(15))) + ', State ' + Rtrim(CAST(50 AS  Char(15))) + ', Line 0',1),\r\n" +
                                                       "                                             --       ('" + Entity_Instance + "', '          [<@CTSCHEMANAME@>].[<@CTTBLNAME_QUOTE@>] Error (9389): ' + ERROR_MESSAGE(),1)\r\n" +
                                                       "                                            END CATCH;\r\n" +
                                                       "                                        ";
                                }
                                // The key index is skipped when the key list equals the delta
                                // column or the key tag is empty.
                                if (!string.IsNullOrEmpty(stmCurr.Work_LoadPKColumns) && stmCurr.Work_LoadPKColumns != stmCurr.Work_DeltaColumnCntrl
                                    && !string.IsNullOrEmpty(TranslTags[MasterTags.IndexOf("<@CTLSTKey@>")].ToString()))
                                {
                                    DSCNTMkTgSQLCMD += "\r\n                                            BEGIN TRY\r\n" +
                                                       "                                               IF NOT EXISTS(SELECT* FROM sys.indexes WHERE name = N'<@CTSCHEMANAME@>_<@CTTBLNAME@>_IPK')\r\n" +
                                                       "                                                  CREATE NONCLUSTERED INDEX[<@CTSCHEMANAME@>_<@CTTBLNAME@>_IPK] ON [<@CTSCHEMANAME@>].[<@CTTBLNAME@>]  ([<@CTLSTKey@>]) WITH(PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, "+
                                                       "IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON, FILLFACTOR = 100) ON[PRIMARY]\r\n" +
                                                       "                                            END TRY\r\n" +
                                                       "                                            BEGIN CATCH\r\n" +
                                                       "                                            --   INSERT INTO " + vDataWarehouse_zLog_ETLName + " ([RefreshRunID],[Desc],[MT]) VALUES\r\n" +
                                                       "                                            --        ('" + Entity_Instance + "', 'Msg ' + Rtrim(CAST(0501204 AS  Char(15))) + ', Level ' + Rtrim(CAST(50 AS  Char(15))) + ', State ' + Rtrim(CAST(50 AS  Char(15))) + ', Line 0',1),\r\n" +
                                                       "                                            --        ('" + Entity_Instance + "', '          [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] Error (9400): ' + ERROR_MESSAGE(),1)\r\n" +
                                                       "                                            END CATCH;\r\n" +
                                                       "                                        ";
                                }
                            }
                        }

                        // The final script has three parts: the load routine; a reset of the
                        // counters to NULL when local logging is off, so the statistics row shows
                        // NULL instead of zeros; and a statistics insert, run when zLog_TableStats
                        // exists in the output schema. DTEnd is the time this text is built,
                        // before execution. ObjectTID is "1" followed by the statement ID, so ID
                        // 42 gives '142'.
                        string[] _log = {DSCNTMkTgSQLCMD,
                            gAppFlagDebugLogLocal_on ? "" : "Select @RowsBefore = NULL,@RowsDeleted = NULL,@RowsUpdated = NULL,@RowsKept = NULL,@RowsAfter = NULL;",
                            "\r\nIF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE schema_Name(schema_id) = N'<@CTSCHEMANAME@>' and name = N'zLog_TableStats') \r\n" +
                            "     INSERT INTO " + vDataWarehouse_zLog_TableStatsName + " ([Entity_Key],[TableName],[RefreshRunID] ,[EntityID] ,[DTBegin] , [DTEnd] ,[RowsBefore] ,[RowsDeleted] ,"
                               + "     [RowsUpdated] ,[RowsKept],[RowsInserted],[RowsAfter],[RefreshCriteria],[ObjectTID] ) \r\n        Select " +
                                vEntity_Key.Trim() + ",'<@CTTBLNAME_QUOTE@>' as TableName,'"+ Entity_Instance + 
                                $"' as RefreshRunID,'"+ DSinfo_PJTNAME 
                                + $"' as [EntityID],CONVERT(DATETIME, '"+ DTBSDateSTART 
                                + $"') as DTBegin,CONVERT(DATETIME, '"+ DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") 
                                + $"') as DTEnd,@RowsBefore as[RowsBefore],@RowsDeleted as RowsDeleted, @RowsUpdated as RowsUpdated, @RowsKept as RowsKept"
                                + $",@RowsInserted as RowsInserted,@RowsAfter as RowsAfter,'"+ DSCNTInfRfrshTp 
                                + $"' AS RefreshCriteria, '1" + stmCurr.vStatement_ID.ToString().Trim() + $"' as ObjectTID;\r\n" };
                        // string.Concat joins the three parts with no separator; the middle part
                        // ends in a semicolon and the statistics block starts with a line break.
                        DSCNTMkTgSQLCMD = string.Concat(_log);
                        {
                            // The control-column script gets its own target guard and date format.
                            // It runs before the main script, with a timeout of 1000, for
                            // non-OData runs and for the last OData block.
                            string DSCNTMkTgUDTCTLTemp = string.Empty;
                            if (!string.IsNullOrEmpty(DSCNTMkTgUDTCTL))
                                DSCNTMkTgUDTCTLTemp = "SET DATEFORMAT ymd;" + DSCNTMkTgSQLCMDC + "\r\n Begin \r\n" + DSCNTMkTgUDTCTL + "\r\n End \r\n";
                            for (int i = 0; i < MasterTags.Count; i++)
                            {
                                DSCNTMkTgSQLCMD = DSCNTMkTgSQLCMD.Replace(MasterTags[i].ToString(), TranslTags[i].ToString());
                                DSCNTMkUnionIDC = DSCNTMkUnionIDC.Replace(MasterTags[i].ToString(), TranslTags[i].ToString());
                                if (vEntity_ColumnContrl == 1 && DSCNTMkTgUDTCTL != "")
                                    DSCNTMkTgUDTCTLTemp = DSCNTMkTgUDTCTLTemp.Replace(MasterTags[i].ToString(), TranslTags[i].ToString());
                            }
                            DSCNTMkTgSQLCMD = DSCNTMkTgSQLCMD.Replace("[[", "[").Replace("]]", "]");
                            DSCNTMkUnionIDC = DSCNTMkUnionIDC.Replace("[[", "[").Replace("]]", "]");
                            DSCNTMkTgUDTCTLTemp = DSCNTMkTgUDTCTLTemp.Replace("[[", "[").Replace("]]", "]");
                            if (dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID != (int)DataSource_Type.ODATA || DSCNTOdatEOF)
                            {
                                if (vEntity_ColumnContrl == 1 && !string.IsNullOrEmpty(DSCNTMkTgUDTCTL))
                                {
                                    sDataWarehouse_SqlCommand.CommandText = DSCNTMkTgUDTCTLTemp;
                                    DataWarehouse_Execute(sDataWarehouse_SqlCommand, DSToolkit.LineNumber(), 1000);
                                }
                            }
                            // Unlike in the staging script, every NOT NULL becomes NULL here,
                            // identity columns included.
                            DSCNTMkTgSQLCMD = DSCNTMkTgSQLCMD.Replace("NOT NULL", "NULL");
                            // Besides collapsing doubled brackets, "_[" and "]_" are collapsed
                            // across the whole script and the "'|)" markers are closed. Any other
                            // text in the script containing "_[" or "]_" is changed the same way.
                            DSCNTMkTgSQLCMD = DSCNTMkTgSQLCMD.Replace("[[", "[").Replace("]]", "]").Replace("_[", "_").Replace("]_", "_").Replace("]'|)", "')").Replace("'|)", "')");
                            CheckAllowed_access(stmCurr.vStatement_Key.ToString(), stmCurr.vStatement_Name_Statement);
                            if (!gAppCnstFailIPDWarehouse)
                            {
                                // "GO;" splits the script into batches that run in order with no
                                // timeout. Each failing batch adds ExecDW_Result, and the later
                                // batches still run.
                                if (DSCNTMkTgSQLCMD.Contains("GO;"))
                                {
                                    DSCNTMkTgSQLCMD = DSCNTMkTgSQLCMD.Replace("GO;", "|");
                                    var _sqlCMD = DSCNTMkTgSQLCMD.Split('|');
                                    foreach (string _cmdAux in _sqlCMD)
                                    {
                                        // Each batch is prefixed with SET DATEFORMAT ymd, so date
                                        // literals in it are read as year-month-day.
                                        sDataWarehouse_SqlCommand.CommandText = "SET DATEFORMAT ymd;" + _cmdAux;
                                        if (!DataWarehouse_Execute(sDataWarehouse_SqlCommand, DSToolkit.LineNumber(), 0))
                                        { ComandResult += ExecDW_Result; }
                                    }
                                }
                                else
                                {
                                    sDataWarehouse_SqlCommand.CommandText = "SET DATEFORMAT ymd;" + DSCNTMkTgSQLCMD;
                                    if (!DataWarehouse_Execute(sDataWarehouse_SqlCommand, DSToolkit.LineNumber(), 0))
                                    { ComandResult += ExecDW_Result; }
                                }
                                // Any message from the load stops the call with result 0.
                                if (!string.IsNullOrEmpty(ComandResult))
                                {
                                    result = 0;
                                    return false;
                                }
                                try
                                {
                                    // Cleanup drops _Temp and _TempStamp. A failure replaces
                                    // ComandResult with blocking error 0309 unless the warehouse
                                    // was already marked as failed.
                                    DSCNTMkTgSQLCMD = "IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp];\r\n" +
                                                      "IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_TempStamp' and schema_Name(schema_id) = N'<@CTSCHEMANAME@>') DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_TempStamp]; \r\n";
                                    for (int i = 0; i < MasterTags.Count; i++)
                                    {
                                        DSCNTMkTgSQLCMD = DSCNTMkTgSQLCMD.Replace(MasterTags[i].ToString(), TranslTags[i].ToString());
                                    }
                                    sDataWarehouse_SqlCommand.CommandText = "SET DATEFORMAT ymd;" + DSCNTMkTgSQLCMD;
                                    if (!DataWarehouse_Execute(sDataWarehouse_SqlCommand, DSToolkit.LineNumber(), 1600))
                                    {
                                        ComandResult += ExecDW_Result;
                                        if (!gAppCnstFailIPDWarehouse)
                                        {
                                            ComandResult = "||[DS ERROR : 0309] " + gAppCnstMessIPv4DataWarehouse + " \r\n";
                                            DSUtilLog(ComandResult, DSCNTMkTgSQLCMD, gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, true, true);
                                        }
                                    }
                                    // The union back-fill script runs last, and only when it is
                                    // non-empty.
                                    if (DSCNTMkUnionIDC != "")
                                        DataWarehouseNonQuery(DSCNTMkUnionIDC, 600, true);
                                }
                                catch (Exception exx)
                                {
                                    // An exception here adds 0310 together with the cleanup
                                    // script, the source query and the output table name.
                                    ComandResult += string.Format("[DS ERROR : 0310.{0}] {1} - {2}{3}{4}{5}{6}{7}{8}{9}", DSToolkit.LineNumber(), DSinfo_TableName,
                                        exx.Message, "\r\n\r\n", DSCNTMkTgSQLCMD, "\r\n\r\n", DSCNTGetDSStCMD, "\r\n\r\n", DSCNTOutTgtName, "\r\n");
                                }
                                finally
                                {
                                    // ComandResult is logged and cleared in every case, so a
                                    // successful load leaves no message for the next table.
                                    if (ComandResult.ToString().Trim() != "")
                                    { DSUtilLog(ComandResult, "_", gAppCnstETLProdNam, 1, false, false, true, true); ComandResult = string.Empty; }
                                }
                            }
                        }
                    }
                    else
                    {
                        // When result is not positive, a detailed log with the error, source query
                        // and temp structure is written, unless the task line shows a retry.
                        if (!DSTskEvCpLine.ToString().ToLower().Contains("retry"))
                        {
                            DSUtilLog(DSTskEvCpLine + "\r\n" +
                                      "\t\t\t\t\t\t\t\t\t   " + ComandResult.ToString().Replace("\r\n", "") + "\r\n" +
                                      "\t\t\t\t\t\t\t\t\t   " + DSCNTGetDSStCMD + "\r\n" +
                                      "\t\t\t\t\t\t\t\t\t   [" + vDataWarehouse_Out_Schema.ToString().Trim() + "].[" + DSinfo_Name_Statement + "] (" + stmCurr.Work_LoadTempStructure + ")", "_",
                                gAppCnstETLProdNam, 0, false, gAppFlagDebugMapping_on);
                        }
                        return false;
                    }
                    // Access is released only after the load block finishes without an early
                    // return.
                    ReleaseAccess_Allowed(stmCurr.vStatement_Key.ToString());
                }
                catch (Exception exx)
                {
                    // Any other failure in extraction or load is logged as 0313 with the script;
                    // the first such failure also sets the warehouse failure flag.
                    DSUtilLog("[DS ERROR : 0313] " + exx.Message + "\r\n" + DSCNTMkTgSQLCMD, GetExceptionInformation(exx).ToString(), gAppCnstETLProdNam, 40, true);
                    if (!gAppCnstFailIPDWarehouse)
                    {
                        ComandResult = ComandResult + "[DS ERROR : 0313] " + gAppCnstMessIPv4DataWarehouse + "\r\n";
                        gAppCnstFailIPDWarehouse = true;
                    }
                    if (!error.Contains(gAppCnstMessIPv4DataWarehouse))
                        error = error + "[DS ERROR : 0313] " + gAppCnstMessIPv4DataWarehouse + "\r\n";
                }
            }
            // Result 1 logs "OK"; anything else logs "Failure".
            DSUtilLog("         End - " + (result == 1 ? " OK" : " Failure") + " [RL " + DSToolkit.LineNumber() + "]", "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on);
            DSTskEvCpLine = " ";
            // Log copy, skipped once the warehouse is marked as failed.
            if (!gAppCnstFailIPDWarehouse)
            {
                try
                {
                    string DSCNTMkTSTK = string.Empty;
                    string DSCNTMkEVL = string.Empty;
                    using (SqlConnection sqlConnection = new SqlConnection(sDataWarehouse_StringConnect))
                    {
                        try
                        {
                            sqlConnection.Open();
                        }
                        catch (Exception exx)
                        {
                            // An open failure is logged as 0902 and sets the flag; the reader call
                            // that follows then fails, and the outer handler logs 9809.
                            if (!gAppCnstFailIPDWarehouse)
                            {
                                DSUtilLog("[DS ERROR : 0902] ETL+ cloud log conflict. Two or more ETL+ are running the same Refresh Schedule at the same time. The data refresh might be ok. \r\n", GetExceptionInformation(exx).ToString(), gAppCnstETLProdNam, 1, true);
                                gAppCnstFailIPDWarehouse = true;
                            }
                        }
                        // Reads this run's MT = 1 rows oldest first, with the timestamp in ISO
                        // form and a space instead of "T". The run ID literal has a trailing
                        // space, which SQL Server ignores when comparing strings for equality.
                        SqlCommand _zLogdrSql = new SqlCommand(
                            "SET DATEFORMAT ymd; " +
                            "SELECT Replace(convert(char(23), [DateTime], 126), 'T', ' '), [Desc] FROM " + vDataWarehouse_zLog_ETLName +
                            " Where RefreshRunID = '" + Entity_Instance + " ' and [MT] = 1 order by RefreshRunID,zLog_ETL_key"
                            , sqlConnection) { CommandTimeout = 0 };
                        // DSCNTMkTgSQLCMD is reused to collect the warehouse-side log inserts.
                        DSCNTMkTgSQLCMD = string.Empty;
                        SqlDataReader _zLogrSql = _zLogdrSql.ExecuteReader();
                        while (_zLogrSql.Read())
                        {
                            // A message already present in ComandResult is skipped. Each other
                            // message becomes one insert into the metadata ETL log and one into
                            // the warehouse ETL log, with ResultType 1 and NULL for an empty
                            // entity ID, batch or user key.
                            if (!ComandResult.Contains(DSQuotMarks(_zLogrSql.GetValue(1).ToString())))
                            {
                                DSCNTMkEVL = string.Format(
                                        "{0},{1},\r\n                                        {2},{3},\r\n" +
                                        "                                        '{4}', '{5}', 1,'{6}','{7}'",
                                        vEntity_Key.Trim(), (string.IsNullOrEmpty(vEntity_EntityID.ToString()) ? "NULL" : "'" + vEntity_EntityID.ToString() + "'"),
                                        (string.IsNullOrEmpty(DSCNTStpBatch) ? "NULL" : DSCNTStpBatch.ToString()),
                                        (string.IsNullOrEmpty(vUser_Key) ? "NULL" : vUser_Key.ToString()), Entity_Instance, DSQuotMarks(_zLogrSql.GetValue(1).ToString()), gAppEnv_DeviceUserName, _zLogrSql.GetValue(0));
                                DSCNTMkTSTK +=
                                      $"INSERT INTO " + vMetaDataSystem_zLog_ETLName + " ([Entity_Key],[EntityID],[Job_Key],User_Key,[RefreshRunID],[Desc],\r\n" +
                                      $"                                                        [ResultType],[DeviceUserName],[DateTime]) VALUES({DSCNTMkEVL});";
                                DSCNTMkTgSQLCMD +=
                                    $"INSERT INTO  " + vDataWarehouse_zLog_ETLName + "([Entity_Key],[EntityID],[Job_Key],User_Key,[RefreshRunID],[Desc],\r\n" +
                                    $"                                                        [ResultType],[DeviceUserName],[DateTime]) VALUES ({DSCNTMkEVL});";
                            }
                        }
                        _zLogrSql.Close();
                        // Deletes this run's MT = 1 rows so they are not copied twice, then purges
                        // warehouse log rows older than 15 days.
                        DataWarehouseNonQuery(
                            "DELETE FROM " + vDataWarehouse_zLog_ETLName + " Where RefreshRunID = '" + Entity_Instance + "' AND [MT] = 1 ;", 600, true);
                        DataWarehouseNonQuery(
                            "DELETE FROM " + vDataWarehouse_zLog_ETLName + " Where [DateTime] < (getdate()-15);", 600, true);
                        // When DSCNTCTblCrt is set, the creation scripts run against the metadata
                        // system with the token zPelvoTor replaced by dbo; otherwise an empty
                        // command is sent.
                        MetaDataSystem_ExecuteNonQuery((DSCNTCTblCrt ? DSCNTCrtLogSt + "\r\n" + DSCNTCrtLogSm + "\r\n" + DSCNTCrtTblMS : "").Replace("zPelvoTor", "dbo"), 1500, true);
                        // The same command object is reused to read this table's statistics rows
                        // for this run since the start time.
                        _zLogdrSql.CommandText =
                            "SET DATEFORMAT ymd;" +
                            $"\r\n                                SELECT [TableName],[RefreshRunID],[EntityID],Convert(varchar(20), DTBegin, 120),Convert(varchar(20), DTEnd, 120),[RowsBefore],[RowsDeleted],[RowsUpdated],\r\n" +
                            $"                                [RowsKept],[RowsInserted],[RowsAfter],[RefreshCriteria],ObjectTID FROM " + vDataWarehouse_zLog_TableStatsName + " WITH (NOLOCK) \r\n" +
                            $"                                        Where RefreshRunID = '" + Entity_Instance + "' AND TableName = '" + DSQuotMarks(DSinfo_Name_Statement) + "' AND DTBegin >= CONVERT(DATETIME, '" + DTBSDateSTART + "') Order by RefreshRunID,zLog_TableStats_Key";
                        // The statistics read gets a 1500 timeout; the log read above has none.
                        _zLogdrSql.CommandTimeout = 1500;
                        _zLogrSql = _zLogdrSql.ExecuteReader();
                        while (_zLogrSql.Read())
                        {
                            if (!ComandResult.Contains(DSQuotMarks(_zLogrSql.GetValue(1).ToString())))
                            {
                                // Empty numeric columns become NULL so the VALUES list stays
                                // valid, and the table name and criterion text pass through
                                // DSQuotMarks.
                                DSCNTMkEVL = string.Format("{0},'{1}','{2}','{3}','{4}', '{5}',{6},{7},{8},{9},{10},{11},'{12}',{13}"
                                    , vEntity_Key.Trim(), DSQuotMarks(_zLogrSql.GetValue(0).ToString()), _zLogrSql.GetValue(1), _zLogrSql.GetValue(2),
                                    _zLogrSql.GetValue(3), _zLogrSql.GetValue(4),
                                    (string.IsNullOrEmpty(_zLogrSql.GetValue(5).ToString()) ? "NULL" : _zLogrSql.GetValue(5).ToString()),
                                    (string.IsNullOrEmpty(_zLogrSql.GetValue(6).ToString()) ? "NULL" : _zLogrSql.GetValue(6).ToString()),
                                    (string.IsNullOrEmpty(_zLogrSql.GetValue(7).ToString()) ? "NULL" : _zLogrSql.GetValue(7).ToString()),
                                    (string.IsNullOrEmpty(_zLogrSql.GetValue(8).ToString()) ? "NULL" : _zLogrSql.GetValue(8).ToString()),
                                    (string.IsNullOrEmpty(_zLogrSql.GetValue(9).ToString()) ? "NULL" : _zLogrSql.GetValue(9).ToString()),
                                    (string.IsNullOrEmpty(_zLogrSql.GetValue(10).ToString()) ? "NULL" : _zLogrSql.GetValue(10).ToString()),
                                    DSQuotMarks(_zLogrSql.GetValue(11).ToString()),
                                    (string.IsNullOrEmpty(_zLogrSql.GetValue(12).ToString()) ? "NULL" : _zLogrSql.GetValue(12).ToString()));
                                // A metadata statistics row is inserted only when none exists for
                                // this entity, run and ObjectTID. The warehouse copy checks
                                // entity, run and RowsBefore instead.
                                DSCNTMkTSTK +=
                                    "\r\n                                    IF NOT EXISTS(SELECT 1 FROM " + vMetaDataSystem_zLog_TableStatsName + "  WITH (NOLOCK) \r\n" +
                                    $"                                        WHERE [Entity_Key] = " + vEntity_Key.Trim() + " and [RefreshRunID] = '" + Entity_Instance + "' and \r\n" +
                                    $"                                        [ObjectTID] = " + (string.IsNullOrEmpty(_zLogrSql.GetValue(12).ToString()) ? "NULL" : _zLogrSql.GetValue(12).ToString()) + " )\r\n" +
                                    $"                                    INSERT INTO " + vMetaDataSystem_zLog_TableStatsName + " \r\n" +
                                    $"                                            ([Entity_Key],[TableName],[RefreshRunID],[EntityID],[DTBegin],[DTEnd],[RowsBefore],[RowsDeleted],[RowsUpdated],\r\n" +
                                    $"                                            [RowsKept],[RowsInserted],[RowsAfter],[RefreshCriteria],ObjectTID) \r\n" +
                                    $"                                       VALUES (" + DSCNTMkEVL + ");";
                                DSCNTMkTgSQLCMD +=
                                    "\r\n                                    IF NOT EXISTS(SELECT 1 FROM " + vDataWarehouse_zLog_TableStatsName + "  WITH (NOLOCK) \r\n" +
                                    $"                                        WHERE [Entity_Key] = " + vEntity_Key.Trim() + " and [RefreshRunID] = '" + Entity_Instance + "' and \r\n" +
                                    $"                                        [RowsBefore] = " + (string.IsNullOrEmpty(_zLogrSql.GetValue(5).ToString()) ? "NULL" : _zLogrSql.GetValue(5).ToString()) + " )\r\n" +
                                    $"                                        INSERT INTO " + vDataWarehouse_zLog_TableStatsName + " \r\n" +
                                    $"                                            ([Entity_Key],[TableName],[RefreshRunID],[EntityID],[DTBegin],[DTEnd],[RowsBefore],[RowsDeleted],[RowsUpdated],\r\n" +
                                    $"                                            [RowsKept],[RowsInserted],[RowsAfter],[RefreshCriteria],ObjectTID) \r\n" +
                                    $"                                       VALUES (" + DSCNTMkEVL + ");";
                            }
                        }
                    }
                    // Once the run finishes, the structural-change flag is cleared both in the
                    // metadata Statement row and in memory.
                    if (stmCurr.Work_UI_IsStructModify)
                    {
                        DSCNTMkTSTK += "\r\n UPDATE [dbo].[Statement] SET [StructuralModification] = 0 WHERE [Entity_Key] = " + vEntity_Key.Trim() + " and StatementId = " + stmCurr.vStatement_ID;
                        stmCurr.Work_UI_IsStructModify = false;
                    }
                    // The metadata inserts run as one batch with no timeout. The warehouse batch
                    // then gets its tags replaced and runs with a 1600 timeout.
                    MetaDataSystem_ExecuteNonQuery("SET DATEFORMAT ymd;" + DSCNTMkTSTK.Replace("zPelvoTor", "dbo"), 0, true);
                    for (int i = 0; i < MasterTags.Count; i++)
                    {
                        DSCNTMkTgSQLCMD = DSCNTMkTgSQLCMD.Replace(MasterTags[i].ToString(), TranslTags[i].ToString());
                    }
                    // "[]." is dropped, so an empty bracketed prefix before a table name leaves
                    // just the table name.
                    sDataWarehouse_SqlCommand.CommandText = ("SET DATEFORMAT ymd;" + DSCNTMkTgSQLCMD).Replace("[].", "");
                    DataWarehouse_Execute(sDataWarehouse_SqlCommand, DSToolkit.LineNumber(), 1600);
                }
                catch (Exception exx)
                {
                    // Failures while copying logs are only logged; they do not change result.
                    DSUtilLog("[DS ERROR : 9809](Debug) - Log Generation Failed.", GetExceptionInformation(exx).ToString(), gAppCnstETLProdNam, strInfo_Level: gAppFlagDebugLevel_on, flCleanInfrAlt: gAppCnstCLActive);
                }
            }
            // Only result 1 reports success, even though ComandResult may still hold messages.
            if (result == 1)
                return true;
            return false;
        }

        /// <summary>
        /// Returns null or empty input unchanged. Otherwise every "password=" or "pwd=" value,
        /// matched case-insensitively with optional spaces around "=", is replaced by ***** up to
        /// the next semicolon. "Server=s;User Id=u;Password=abc;" becomes "Server=s;User
        /// Id=u;Password=*****;".
        /// </summary>
        private static string MaskConnectionSecret(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                return connectionString;
            return Regex.Replace(connectionString, @"((?:password|pwd)\s*=\s*)[^;]*", "$1*****", RegexOptions.IgnoreCase);
        }
    }
}
