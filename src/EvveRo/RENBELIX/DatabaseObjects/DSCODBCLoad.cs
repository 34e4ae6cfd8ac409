/*
 * Maps an ODBC source query onto a SQL Server data-warehouse table and then copies its rows there.
 * NCreateMappingColumns opens the source and adapts identifier quoting to the driver. It reads
 * only the result schema, and for each column missing from the warehouse structure it converts the
 * native type with SetOdbcTypeToDW and registers the column. MountControls appends an incremental
 * filter on the delta column to the shared extraction command. ExecuteBulkCopy runs that command,
 * trying rewritten variants until a reader opens, then streams the rows into SqlBulkCopy. Static
 * fields of Default carry the shared state: ComandResult gathers messages, DSCNTGetDSStCMD holds
 * the extraction command and DSinfo_DTCNT the last delta value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.SqlClient;
using EvveRo.RENBELIX.Model;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    /// <summary>
    /// Its methods are static and exchange data only through the ref DSStatement argument and
    /// static members of Default, so every call reads and writes the same command text and message
    /// buffer.
    /// </summary>
    public class DSCODBCLoad
    {
        public delegate void DoException(String message);
        public delegate void DoPreview();

        /// <summary>
        /// Reads the column schema of the source statement and registers, through
        /// RENBELIXMapping.MappingColumns, every column that is not yet in the warehouse structure.
        /// On connection or syntax failure it sets Default.bDSMappedTable to false and appends the
        /// error to Default.ComandResult.
        /// </summary>
        public static void NCreateMappingColumns(ref DSStatement stmCurr)
        {
            // Exceptions inside the retry loop are handled there. This outer try only catches
            // failures outside it, such as one raised while building or opening the connection
            // object, and reports them with a generic 01056,01 message.
            try
            {
                // Per-column working values, reset at the start of each schema row so sizes from
                // one column do not carry into the next; sMpgColumnTypeMirrored is not among those
                // reset.
                String sMpgColumnName = string.Empty;
                String sMpgColumnTypeFinal = string.Empty;
                String sMpgColumnType = string.Empty;
                String sMpgColumnTypeNative = string.Empty;
                Int32 sMpgColumnSizeNative = 0;
                Int32 sMpgColumnNumericPrecisionNative = 0;
                Int32 sMpgColumnNumericScaleNative = 0;
                String msg_e = string.Empty;
                String msg_s = string.Empty;
                String sMpgColumnTypeFinalSize = string.Empty;
                String sMpgColumnTypeFinalPresc = string.Empty;
                String sMpgColumnTypeFinalScale = string.Empty;
                String sMpgColumnTypeMirrored = string.Empty;
                bool bMpgColumnIsKEY = false;
                // Ordinal handed to MappingColumns. It grows only for columns that are actually
                // registered: with schema columns A (already in the warehouse), B and C, B gets 1
                // and C gets 2.
                Int32 sMpgColumnOrder = 0;

                // Passed as the last MappingColumns argument and set to 0 before each call.
                Int32 iLoop = 0;
                string sTableName = string.Empty;

                // The using block disposes the source connection on every exit, including the
                // early returns after a failed open or after the retries run out.
                using (var conLocal = new OdbcConnection(RENBELIXMapping.GetStringConnect(stmCurr.vStatement_DataSource_Key)))
                {
                    // A failed open ends mapping at once. The error is appended to ComandResult,
                    // clearing bDSMappedTable marks the table as not mapped, and the method
                    // returns without trying any statement.
                    try { conLocal.Open(); }
                    catch (Exception ex)
                    {
                        Default.ComandResult += String.Format("||[DS ERROR: ODBC 0303,{0}] {1}: There was an error communicating with the data source ({2}). Check your credentials and try again. If this error persists, contact your data base administrator.{3}{4}- {5}", DSToolkit.LineNumber(49),
                        Default.DSinfo_TableName, Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Name, Default.gAppCstLineBreak, Default.gAppCstLineBreak, ex.Message);
                        Default.bDSMappedTable = false;
                        return;
                    }
                    Default.DSCNTMkTgSQLCMD = string.Empty;



                    // Quoting is adapted before the first attempt. A server version containing
                    // mongo or simba gets backticks, and drivers named odbcci or nqoa get double
                    // quotes. For pvx the brackets are removed and a trailing ORDER BY is cut. The
                    // server-version test comes first, so it wins over the driver tests. Any error
                    // here is swallowed and the statement is tried unchanged.
                    try
                    {
                        if (((conLocal.ServerVersion.ToString().ToLower().Contains("mongo")) || (conLocal.ServerVersion.ToString().ToLower().Contains("simba"))))
                        {
                            stmCurr.Work_StatementTemp = (stmCurr.Work_StatementTemp.Replace("[", "`")).Replace("]", "`");
                        }
                        else if (((conLocal.Driver.ToLower().Contains("odbcci")) || (conLocal.Driver.ToLower().Contains("nqoa"))))
                        {
                            stmCurr.Work_StatementTemp = (stmCurr.Work_StatementTemp.Replace("[", "\"")).Replace("]", "\"");
                        }
                        else if ((conLocal.Driver.ToString().ToLower().Contains("pvx")))
                        {
                            stmCurr.Work_StatementTemp = Default.DSUnBracket(stmCurr.Work_StatementTemp);
                            if ((stmCurr.Work_StatementTemp.ToString().ToUpper().Contains("ORDER BY")))
                            {
                                // Cuts at the last ORDER BY, so "SELECT a FROM t ORDER BY a"
                                // becomes "SELECT a FROM t ". An ORDER BY that appears earlier in
                                // the text, for example inside a subquery, is kept.
                                stmCurr.Work_StatementTemp = (stmCurr.Work_StatementTemp.Substring(0, (stmCurr.Work_StatementTemp.ToUpper().LastIndexOf("ORDER BY"))));
                            }
                        }


                    }
                    catch (Exception ex)
                    {
                    }

                    // Debug log line with the driver file name minus ".dll" and the server version
                    // reported by the connection.
                    Default.DSUtilLog("Mapping ODBC\r\nDriver version:" + (conLocal.Driver.ToLower().Replace(".dll", "") + " - " + conLocal.ServerVersion), "_", Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugMapping_on, false, false);

                    // A CommandTimeout of 0 means no time limit. The same command object is reused
                    // on every retry; only its text changes.
                    OdbcCommand sqlCommand = new OdbcCommand("", conLocal) { CommandTimeout = 0 };

                    // Each failed statement text goes into the set. Seeing a text a second time is
                    // one of two ways repeated failures end the loop; the other is running out of
                    // rewrites of the original load statement.
                    Int32 iTries = 0;
                    HashSet<String> hsTriedStatements = new HashSet<String>();
                    // Leaves by break after one successful schema pass, or by return when no
                    // further statement variant is left to try.
                    while (true)
                    {

                        // Logs the exact text about to run, so each rewrite attempt shows up in
                        // the mapping debug log.
                        Default.DSUtilLog(" Command -> " + stmCurr.Work_StatementTemp.ToString(), "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);
                        try
                        {
                            sqlCommand.CommandText = stmCurr.Work_StatementTemp;


                            DataTable schemaTable = null;
                            // SchemaOnly asks the driver for column metadata without fetching
                            // rows. The reader is closed right after, keeping only the schema
                            // DataTable, which has one row per result column in select order.
                            using (var dataReader = sqlCommand.ExecuteReader(CommandBehavior.SchemaOnly))
                            {
                                schemaTable = dataReader.GetSchemaTable();
                            }
                            {
                                Int32 iRow = 0;
                                // Debug Display
                                RENBELIXMapping.DisplayInfoStructure(0, "");

                                // Columns already present in Work_LoadFinalStructureinDW are
                                // skipped without consuming an ordinal.
                                foreach (DataRow r in schemaTable.Rows)
                                {

                                    iRow++;


                                    sMpgColumnSizeNative = 0;
                                    sMpgColumnNumericPrecisionNative = 0;
                                    sMpgColumnNumericScaleNative = 0;
                                    sMpgColumnTypeNative = string.Empty;
                                    sMpgColumnTypeFinalSize = string.Empty;
                                    sMpgColumnTypeFinalPresc = string.Empty;
                                    sMpgColumnTypeFinalScale = string.Empty;
                                    sMpgColumnName = r["ColumnName"].ToString();


                                    //Verifica se a coluna já está na estrutura do Datawarehouse
                                    if (!stmCurr.Work_LoadFinalStructureinDW.Contains("[" + sMpgColumnName + "] "))
                                    {

                                        // The presence test needs the bracketed name followed by a
                                        // space, e.g. "[Amount] ". Size, precision and scale are
                                        // parsed from the text of the schema cells. A DBNull cell
                                        // gives an empty string, so Int32.Parse throws
                                        // FormatException, and the catch below then treats it like
                                        // a failed statement and starts rewriting the text.
                                        sMpgColumnSizeNative = Int32.Parse(r["ColumnSize"].ToString());
                                        sMpgColumnNumericPrecisionNative = Int32.Parse(r["NumericPrecision"].ToString());
                                        sMpgColumnNumericScaleNative = Int32.Parse(r["NumericScale"].ToString());
                                        // DataType holds the .NET type name, e.g.
                                        // "System.Decimal", which is lower-cased here to
                                        // "system.decimal" for SetOdbcTypeToDW.
                                        sMpgColumnTypeNative = r["DataType"].ToString().ToLower();


                                        //debug
                                        if (!stmCurr.Work_LoadFinalStructureinDW.Contains("[" + sMpgColumnName + "] "))
                                        {
                                            String msg = sMpgColumnName + " | " + (sMpgColumnTypeNative.ToLower()) + "; " + sMpgColumnSizeNative.ToString() + "; " + sMpgColumnNumericPrecisionNative.ToString() + "." + sMpgColumnNumericScaleNative.ToString() + "  |  ";


                                            // Mapping Native type on Type of DataWarehouse
                                            sMpgColumnTypeFinal = SetOdbcTypeToDW(sMpgColumnName, ref sMpgColumnSizeNative, ref sMpgColumnNumericPrecisionNative, ref sMpgColumnNumericScaleNative, ref sMpgColumnTypeMirrored, sMpgColumnTypeNative);

                                            // SetOdbcTypeToDW may have changed size, precision and
                                            // scale through its ref arguments; for example,
                                            // decimal recomputes the size and the max-length types
                                            // set it to -1. Those adjusted values are what get
                                            // registered below.
                                            if (sMpgColumnTypeFinal != "")
                                            {

                                                // Upper-cased before registration, so "varchar(50)"
                                                // is stored as "VARCHAR(50)".
                                                sMpgColumnTypeFinal = sMpgColumnTypeFinal.ToUpper();


                                                //se o deltacarga for a coluna que esta sendo mapeada
                                                if (!String.IsNullOrEmpty(stmCurr.vStatement_ActiveFilterColumns) && Default.DSUnBracket(sMpgColumnName.ToUpper().Trim()) == Default.DSUnBracket(stmCurr.vStatement_ActiveFilterColumns.ToString().ToUpper().Trim()))
                                                {
                                                    // Both names are trimmed, upper-cased and
                                                    // unbracketed before comparing, so a filter of
                                                    // "[UpdatedAt]" flags a column named "updatedat".
                                                    // The whole filter string is compared, so a single
                                                    // column at most can match it.
                                                    Default.DSColumnIsKey = true;
                                                }
                                                else
                                                {
                                                    // Cleared for every non-matching column, so the
                                                    // static flag does not carry over from the previous
                                                    // column.
                                                    Default.DSColumnIsKey = false;
                                                }


                                                // Mapping Native types for insert on SysMapping.
                                                iLoop = 0;

                                                sMpgColumnName = sMpgColumnName.ToString();
                                                sMpgColumnTypeFinal = sMpgColumnTypeFinal.ToString();
                                                // Kept as strings and parsed back to Int32 in the
                                                // MappingColumns call; since they come from ints,
                                                // the round trip gives the same numbers.
                                                sMpgColumnTypeFinalSize = sMpgColumnSizeNative.ToString();
                                                sMpgColumnTypeFinalPresc = sMpgColumnNumericPrecisionNative.ToString();
                                                sMpgColumnTypeFinalScale = sMpgColumnNumericScaleNative.ToString();
                                                bMpgColumnIsKEY = Default.DSColumnIsKey;

                                                // Strips the namespace and upper-cases the native
                                                // name, so "system.decimal" becomes "DECIMAL".
                                                sMpgColumnTypeNative = sMpgColumnTypeNative.ToLower().Replace("system.", "").ToUpper();
                                                sMpgColumnOrder++;

                                                // Registers one column with its ordinal, native and
                                                // final types, adjusted size, precision and scale,
                                                // and key flag; stmCurr is passed to MappingColumns
                                                // by reference.
                                                RENBELIXMapping.MappingColumns(ref stmCurr, sMpgColumnOrder, sMpgColumnName, sMpgColumnTypeNative, sMpgColumnTypeFinal, Int32.Parse(sMpgColumnTypeFinalSize), Int32.Parse(sMpgColumnTypeFinalPresc), Int32.Parse(sMpgColumnTypeFinalScale), bMpgColumnIsKEY, iLoop);

                                            }
                                            else
                                            {
                                                Default.ComandResult += String.Format("[DS ERROR : 01056,03,{0}] Failed during the table mapping column {1} in table {2}, unexpected format({3}). \r\n", DSToolkit.LineNumber(254), sMpgColumnName, Default.DSinfo_TableName, sMpgColumnTypeNative);
                                            }

                                        }

                                    }// end if

                                }// end forech

                                // Debug Display
                                RENBELIXMapping.DisplayInfoStructure(2, "");
                                // One successful schema pass is enough. The break ends the retry
                                // loop and leaves bDSMappedTable as it was.
                                break;

                            }

                        }//End test of mapping valid command
                        catch (Exception excp)
                        {
                            iTries++;
                            // Add returns false when this exact text has already failed once,
                            // meaning the rewrites have cycled back; the method then reports
                            // 01052, clears bDSMappedTable and returns. A text is recorded only
                            // after it has actually failed, before any rewrite below.
                            if (!hsTriedStatements.Add(stmCurr.Work_StatementTemp.ToString()))
                            {

                                Default.ComandResult += "[DS ERROR : 01052." + DSToolkit.LineNumber(265).ToString() + "] The connection failed during the table mapping :" + Default.DSinfo_TableName + ".\r\ninvalid syntax or components. \r\n'" + stmCurr.Work_LoadStatement.ToString() + "'\r\n\r\n - " + (excp.Message).ToString() + "\r\n";
                                Default.bDSMappedTable = false;
                                return;
                            }

                            Default.DSUtilLog("[DS ERROR : 5818] - " + (excp.Message).ToString(), "_", Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugMapping_on, false, false);


                            // Because && binds tighter than ||, this branch runs in two cases. One
                            // is when the text has no LIMIT, TOP, brackets or double quotes,
                            // leaving most rewrites below nothing to change. The other is whenever
                            // the error message mentions ACCESS.
                            if (!stmCurr.Work_StatementTemp.Contains(" LIMIT ") && !stmCurr.Work_StatementTemp.Contains(" TOP") && !stmCurr.Work_StatementTemp.Contains("[") && !stmCurr.Work_StatementTemp.Contains("\"") || excp.Message.ToUpper().Contains("ACCESS"))
                            {
                                // If the current text is neither the original load statement nor
                                // that statement with brackets turned into spaces, the loop
                                // restarts from Work_LoadStatement; otherwise every variant is
                                // spent and mapping fails. Example: "SELECT TOP 1 [a] FROM [t]"
                                // goes to LIMIT 1, then to no limit, then to bracket-free, then
                                // back to Work_LoadStatement when that text differs.
                                if (stmCurr.Work_StatementTemp.ToString() != stmCurr.Work_LoadStatement.ToString() && stmCurr.Work_StatementTemp.ToString() != (stmCurr.Work_LoadStatement.Replace("[", " ").Replace("]", " ")))
                                {

                                    stmCurr.Work_StatementTemp = stmCurr.Work_LoadStatement.ToString();
                                    continue;
                                }
                                else
                                {

                                    Default.ComandResult += "[DS ERROR : 01052." + DSToolkit.LineNumber(276).ToString() + "] The connection failed during the table mapping :" + Default.DSinfo_TableName + ".\r\ninvalid syntax or components. \r\n'" + stmCurr.Work_LoadStatement.ToString() + "'\r\n\r\n - " + (excp.Message).ToString() + "\r\n";
                                    Default.bDSMappedTable = false;
                                    return;

                                }
                            }


                            // Once no row limit is left, double quotes are turned into spaces so
                            // the next try uses bare identifiers.
                            if (!stmCurr.Work_StatementTemp.Contains(" LIMIT ") && !stmCurr.Work_StatementTemp.Contains(" TOP") && stmCurr.Work_StatementTemp.Contains("\""))
                            {
                                stmCurr.Work_StatementTemp = ((stmCurr.Work_StatementTemp.Replace("\"", " ")).Replace("\"", " "));
                            }

                            // The same is done for square brackets: "[dbo].[t]" becomes " dbo . t
                            // ".
                            if (!stmCurr.Work_StatementTemp.Contains(" LIMIT ") && !stmCurr.Work_StatementTemp.Contains(" TOP") && stmCurr.Work_StatementTemp.Contains("["))
                            {
                                stmCurr.Work_StatementTemp = ((stmCurr.Work_StatementTemp.Replace("[", " ")).Replace("]", " "));
                            }


                            // These run in sequence on one failure, so a limit is relaxed one step
                            // per failed attempt: "TOP(000)" becomes "TOP 000 ", then "TOP 1 ",
                            // then the TOP is dropped and " LIMIT 1 " appended, and finally the
                            // LIMIT is removed. The bracket and quote rewrites above wait until no
                            // LIMIT or TOP is left.
                            if (stmCurr.Work_StatementTemp.Contains(" LIMIT 1 "))
                            {
                                stmCurr.Work_StatementTemp = ((stmCurr.Work_StatementTemp.Replace(" LIMIT 1 ", " ")));
                            }
                            if (stmCurr.Work_StatementTemp.Contains("TOP 1 "))
                            {
                                stmCurr.Work_StatementTemp = ((stmCurr.Work_StatementTemp.Replace("TOP 1 ", " "))) + " LIMIT 1 ";
                            }

                            if (stmCurr.Work_StatementTemp.Contains("TOP 000 "))
                            {
                                stmCurr.Work_StatementTemp = ((stmCurr.Work_StatementTemp.Replace("TOP 000 ", "TOP 1 ")));
                            }

                            if (stmCurr.Work_StatementTemp.Contains("TOP(000)"))
                            {
                                stmCurr.Work_StatementTemp = ((stmCurr.Work_StatementTemp.Replace("TOP(000)", "TOP 000 ")));
                            }

                            // Rejoins qualified names that were split by the space-for-bracket
                            // rewrite, e.g. " dbo . t " becomes " dbo.t ".
                            stmCurr.Work_StatementTemp = ((stmCurr.Work_StatementTemp.Replace(" . ", ".")));

                            // Logs the whole accumulated ComandResult, not only this failure,
                            // whenever it is non-empty.
                            if (Default.ComandResult != "")
                            {
                                Default.DSUtilLog(Default.ComandResult, "_", Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugMapping_on, false, false);
                            }

                        }//End of Catch excp

                    }//End of while true



                }//End of Autodispose connection



            }//End of Try

            catch
            {
                // Reports the shared Default.DSColumnName rather than the local column name, and
                // does not touch bDSMappedTable.
                Default.ComandResult += String.Format("[DS ERROR : 01056,01,{0}] Failed during the table mapping column {1} in table {2}. \r\n", DSToolkit.LineNumber(299), Default.DSColumnName, Default.DSinfo_TableName);
            }//End of Catch Default

        }//End of NCreateMappingColumns

        /// <summary>
        /// Streams the rows of Default.DSCNTGetDSStCMD from the ODBC source into the warehouse
        /// table Default.DSCNTOutTgtName. DSBulkCopyConfirm acts as a status: the copy runs only
        /// when it is 0, and it becomes 1 after WriteToServer succeeds. It becomes -1 when no
        /// reader opens, when cancellation is requested or when the first warehouse connection
        /// failure is recorded. LocalComandResult is a by-value string, so text added to it stays
        /// inside this call and only steers the final logging.
        /// </summary>
        public static void ExecuteBulkCopy(ref DSStatement stmCurr, String LocalComandResult, string LoadName, ref int DSBulkCopyConfirm)
        {
            // Label put in front of every message. It is refined once the driver is known and
            // replaced by a generic label if driver detection throws.
            String sODBCDriver = " ODBC Driver : ";
            // Copy of the command taken before any driver-specific rewrite. The last three
            // fallbacks rebuild from this copy, so they start again from the unmodified text
            // rather than from earlier attempts.
            String DSCNTGetDSStCMD = Default.DSCNTGetDSStCMD;

            try
            {
                using (OdbcConnection sqlConn = new OdbcConnection(RENBELIXMapping.GetStringConnect(stmCurr.vStatement_DataSource_Key)))
                {
                    OdbcDataReader dr = null;

                    // A failed open is recorded but does not stop the method. ServerVersion then
                    // throws and the label becomes generic. Every ExecuteReader attempt fails on
                    // the closed connection, and the method ends with error 7945 and
                    // DSBulkCopyConfirm at -1. The data source status is set to Connected only
                    // after a successful open.
                    try
                    {
                        sqlConn.Open();

                        //Update Datasource Status in Grid.
                        if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status != DataSourceStatus.Connected)
                            Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.Connected;
                    }
                    catch (Exception ex)
                    {
                        var msg = string.Format("[DS ERROR : 0306.{0}] {1} {2} - {3} \r\n", DSToolkit.LineNumber(323), sODBCDriver, Default.DSinfo_TableName, ex.Message);
                        Default.ComandResult += msg;
                        LocalComandResult += msg;
                    }

                    try
                    {

                        var sServerVersion = sqlConn.ServerVersion.ToString();

                        // From here the label carries the driver file name and the server version;
                        // the cases below replace it with a driver-specific label.
                        sODBCDriver = " ODBC Driver (" + sqlConn.Driver.ToLower().Replace(".dll", "") + "/" + sServerVersion + "): ";
                        var sDriver = sqlConn.Driver.ToLower();
                        // Cases are tested in order and the first match wins, so a driver name
                        // containing both simba and pvx gets the simba treatment. The rewrites
                        // change the shared Default.DSCNTGetDSStCMD, so the caller also sees the
                        // adapted text. A mongo server version is checked only when no driver case
                        // matched.
                        if (sDriver != null)
                            switch (sDriver)
                            {
                                case string s when s.Contains("simba"):
                                    sODBCDriver = " Simba ODBC Driver (" + sqlConn.Driver + "): ";
                                    Default.DSCNTGetDSStCMD = Default.DSCNTGetDSStCMD.Replace("[", "`").Replace("]", "`");
                                    break;

                                case string s when s.Contains("pvx"):
                                    sODBCDriver = " ProvideX Driver (" + sqlConn.Driver + "): ";
                                    Default.DSCNTGetDSStCMD = Default.DSUnBracket(Default.DSCNTGetDSStCMD);
                                    if ((Default.DSCNTGetDSStCMD.ToString().ToUpper().Contains("ORDER BY")))
                                    {
                                        Default.DSCNTGetDSStCMD = (Default.DSCNTGetDSStCMD.Substring(0, (Default.DSCNTGetDSStCMD.ToUpper().LastIndexOf("ORDER BY"))));
                                    }
                                    // With a delta value such as "yyyy-MM-ddT00:00:00", everything
                                    // from the last "T" on is dropped inside the command, leaving
                                    // only the date part. The check upper-cases first, so a
                                    // lower-case "t" also counts.
                                    if ((Default.DSinfo_DTCNT.ToString().ToUpper().Contains("T")))
                                    {
                                        Default.DSCNTGetDSStCMD = Default.DSCNTGetDSStCMD.Replace(Default.DSinfo_DTCNT, (Default.DSinfo_DTCNT.Substring(0, (Default.DSinfo_DTCNT.ToUpper().LastIndexOf("T")))));
                                    }
                                    break;

                                case string s when s.Contains("odbcci"):
                                    sODBCDriver = " Pervasive Driver (" + sqlConn.Driver + "): ";
                                    Default.DSCNTGetDSStCMD = Default.DSCNTGetDSStCMD.Replace("[", "\"").Replace("]", "\"");
                                    break;

                                case string s when s.Contains("nqoa"):
                                    sODBCDriver = " NetSuite Driver (" + sqlConn.Driver + "): ";
                                    // Brackets become double quotes, and the {d'...'} literal
                                    // written by MountControls becomes a TO_DATE call. A value
                                    // "yyyy/MM/ddT00:00:00" ends up as
                                    // TO_DATE('yyyy-MM-dd','YYYY-MM-DD HH24:MI:SS'): the midnight
                                    // suffix is removed, slashes become dashes and any remaining T
                                    // becomes a space.
                                    Default.DSCNTGetDSStCMD = Default.DSCNTGetDSStCMD.Replace("[", "\"").Replace("]", "\"").Replace("{d'" + Default.DSinfo_DTCNT.Replace("T00:00:00", "") + "'}", "TO_DATE('" + Default.DSinfo_DTCNT.Replace("T00:00:00", "").Replace("/", "-").Replace("T", " ") + "','YYYY-MM-DD HH24:MI:SS')");
                                    break;

                                default:
                                    if (sServerVersion.ToLower().Contains("mongo")) // Mongo Simba BI/ODBC connector
                                    {
                                        sODBCDriver = " MongoDB Driver (" + sServerVersion + "): ";
                                        Default.DSCNTGetDSStCMD = Default.DSCNTGetDSStCMD.Replace("[", "`").Replace("]", "`");
                                    } // Mongo Simba BI/ODBC connector
                                    break;
                            }


                        //Debug Display
                        Default.DSUtilLog(sODBCDriver + " (" + sqlConn.Driver.ToLower().Replace(".dll", "") + "/" + sServerVersion + ")",
                                                "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, false, false);
                    }
                    catch
                    {
                        // A failure while detecting the driver keeps whatever rewrites have
                        // already happened and only swaps the label.
                        sODBCDriver = " Unidentified ODBC driver : ";
                    }




                    // Built from the shared command after the driver rewrites; a timeout of 0
                    // removes the time limit.
                    OdbcCommand cmdSrv = new OdbcCommand(Default.DSCNTGetDSStCMD, sqlConn) { CommandTimeout = 0 };

                    try
                    {//Test reading
                        Default.DSUtilLog("Command -> " + Default.DSCNTGetDSStCMD.ToString(), "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);

                        // First attempt. On failure the catch tries a fixed sequence of variants,
                        // each only while dr is still null.
                        dr = cmdSrv.ExecuteReader();

                        Default.DSUtilLog("Command successfully!", "_", Default.gAppCnstETLProdNam, 60, false, Default.gAppFlagDebugMapping_on, false, false);

                    }//end of test read
                    catch (Exception exReadExtract2)
                    {

                        Default.DSUtilLog("[DS ERROR: ERL 7848," + DSToolkit.LineNumber(376).ToString() + "] - " + exReadExtract2.Message, Default.GetExceptionInformation(exReadExtract2).ToString(),
                                                  Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugMapping_on, false, false);

                        // Used only for pvx drivers whose error text mentions brackets; the
                        // brackets are removed from the current text.
                        if (dr == null && (exReadExtract2.Message).Contains("[") && (exReadExtract2.Message).Contains("]") && (sqlConn.Driver.ToLower().Contains("pvx")))
                        {
                            cmdSrv.CommandText = Default.DSUnBracket(cmdSrv.CommandText);
                            try
                            {//Test reading
                                Default.DSUtilLog("Command suitability -->> " + cmdSrv.CommandText.ToString(), "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);

                                dr = cmdSrv.ExecuteReader();

                                Default.DSUtilLog("Command successfully!", "_", Default.gAppCnstETLProdNam, 60, false, Default.gAppFlagDebugMapping_on, false, false);

                            }//end of test read
                            catch (Exception exReadExtract3)
                            {

                                Default.DSUtilLog("[DS ERROR: ERL 7854," + DSToolkit.LineNumber(390).ToString() + "] - " + sODBCDriver + exReadExtract3.Message, "_", Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugMapping_on, false, false);
                            }

                        }//End of ProvideX

                        // Drops a midnight time suffix from the current text. Up to this point the
                        // variants build on each other, so an unbracketed pvx command also loses
                        // "T00:00:00".
                        if (dr == null && cmdSrv.CommandText.Contains("T00:00:00"))
                        {
                            cmdSrv.CommandText = cmdSrv.CommandText.Replace("T00:00:00", "");

                            try
                            {//Test reading
                                Default.DSUtilLog("Command suitability -->> " + cmdSrv.CommandText.ToString(), "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);

                                dr = cmdSrv.ExecuteReader();

                                Default.DSUtilLog("Command successfully!", "_", Default.gAppCnstETLProdNam, 60, false, Default.gAppFlagDebugMapping_on, false, false);

                            }//end of test read
                            catch (Exception exReadExtract4)
                            {

                                Default.DSUtilLog("[DS ERROR: ERL 7870," + DSToolkit.LineNumber(405).ToString() + "] - " + sODBCDriver + exReadExtract4.Message, "_", Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugMapping_on, false, false);
                            }

                        }

                        // Cuts the last ORDER BY from the current text, which also drops the ORDER
                        // BY that MountControls appends.
                        if (dr == null && (cmdSrv.CommandText.ToUpper()).Contains("ORDER BY"))
                        {
                            cmdSrv.CommandText = (cmdSrv.CommandText.Substring(0, (cmdSrv.CommandText.ToUpper().LastIndexOf("ORDER BY"))));

                            try
                            {//Test reading
                                Default.DSUtilLog("Command suitability -->> " + cmdSrv.CommandText.ToString(), "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);

                                dr = cmdSrv.ExecuteReader();

                                Default.DSUtilLog("Command successfully!", "_", Default.gAppCnstETLProdNam, 60, false, Default.gAppFlagDebugMapping_on, false, false);

                            }//end of test read
                            catch (Exception exReadExtract5)
                            {

                                Default.DSUtilLog("[DS ERROR: ERL 7895," + DSToolkit.LineNumber(420).ToString() + "] - " + sODBCDriver + exReadExtract5.Message, "_", Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugMapping_on, false, false);
                            }

                        }


                        // From here on each variant is rebuilt from Default.DSCNTGetDSStCMD, which
                        // discards the rewrites above. This one turns the T in the delta value
                        // into a space, so "yyyy-MM-ddTHH:mm:ss" becomes "yyyy-MM-dd HH:mm:ss". It
                        // applies only when the command contains the {d'...'} literal.
                        if (dr == null && (Default.DSinfo_DTCNT) != "" && Default.DSCNTGetDSStCMD.Contains("{d'" + Default.DSinfo_DTCNT.Replace("T00:00:00", "") + "'}"))
                        {
                            cmdSrv.CommandText = Default.DSCNTGetDSStCMD.Replace(Default.DSinfo_DTCNT, Default.DSinfo_DTCNT.Replace("T", " "));

                            try
                            {//Test reading
                                Default.DSUtilLog("Command suitability -->> " + cmdSrv.CommandText.ToString(), "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);

                                dr = cmdSrv.ExecuteReader();

                                Default.DSUtilLog("Command successfully!", "_", Default.gAppCnstETLProdNam, 60, false, Default.gAppFlagDebugMapping_on, false, false);

                            }//end of test read
                            catch (Exception exReadExtract6)
                            {

                                Default.DSUtilLog("[DS ERROR: ERL 7881," + DSToolkit.LineNumber(435).ToString() + "] - " + sODBCDriver + exReadExtract6.Message, "_", Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, false, false);
                            }

                        }

                        if (dr == null && (Default.DSinfo_DTCNT) != "" && Default.DSCNTGetDSStCMD.Contains("{d'" + Default.DSinfo_DTCNT.Replace("T00:00:00", "") + "'}"))
                        {
                            // Replaces the ODBC date escape with a plain quoted string, so
                            // {d'yyyy-MM-dd'} becomes 'yyyy-MM-dd'.
                            cmdSrv.CommandText = Default.DSCNTGetDSStCMD.Replace("{d'" + Default.DSinfo_DTCNT.Replace("T00:00:00", "") + "'}", " '" + Default.DSinfo_DTCNT.Replace("T00:00:00", "") + "'");

                            try
                            {//Test reading
                                Default.DSUtilLog("Command suitability -->> " + cmdSrv.CommandText.ToString(), "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);

                                dr = cmdSrv.ExecuteReader();

                                Default.DSUtilLog("Command successfully!", "_", Default.gAppCnstETLProdNam, 60, false, Default.gAppFlagDebugMapping_on, false, false);

                            }//end of test read
                            catch (Exception exReadExtract6A)
                            {

                                Default.DSUtilLog("[DS ERROR: ERL 7895," + DSToolkit.LineNumber(450).ToString() + "] - " + sODBCDriver + exReadExtract6A.Message, "_", Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugMapping_on, false, false);
                            }

                        }

                        if (dr == null && (Default.DSinfo_DTCNT) != "" && Default.DSCNTGetDSStCMD.Contains("{d'" + Default.DSinfo_DTCNT.Replace("T00:00:00", "") + "'}"))
                        {
                            cmdSrv.CommandText = Default.DSCNTGetDSStCMD.Replace("{d'" + Default.DSinfo_DTCNT.Replace("T00:00:00", "") + "'}", " '" + Default.DSinfo_DTCNT.Replace("T00:00:00", "") + "'");

                            try
                            {//Test reading
                                Default.DSUtilLog("Command suitability -->> " + cmdSrv.CommandText.ToString(), "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);

                                dr = cmdSrv.ExecuteReader();

                                Default.DSUtilLog("Command successfully!", "_", Default.gAppCnstETLProdNam, 60, false, Default.gAppFlagDebugMapping_on, false, false);

                            }//end of test read
                            catch (Exception exReadExtract7)
                            {

                                Default.DSUtilLog("[DS ERROR: ERL 7912," + DSToolkit.LineNumber(465).ToString() + "] - " + sODBCDriver + exReadExtract7.Message, "_", Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, false, false);
                            }

                        }

                        if (dr == null)
                        {

                            // Rebuilt from the entry copy with backtick quoting and written back
                            // to Default.DSCNTGetDSStCMD as well, so from here on the shared
                            // command holds the variant being tried.
                            cmdSrv.CommandText = Default.DSCNTGetDSStCMD = DSCNTGetDSStCMD.Replace("[", "`").Replace("]", "`");

                            try
                            {//Test reading
                                Default.DSUtilLog("Command suitability -->> " + cmdSrv.CommandText.ToString(), "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);

                                dr = cmdSrv.ExecuteReader();

                                Default.DSUtilLog("Command successfully!", "_", Default.gAppCnstETLProdNam, 60, false, Default.gAppFlagDebugMapping_on, false, false);

                            }//end of test read
                            catch (Exception exReadExtract8)
                            {

                                Default.DSUtilLog("[DS ERROR: ERL 7915," + DSToolkit.LineNumber(479).ToString() + "] - " + sODBCDriver + exReadExtract8.Message, "_", Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, false, false);
                            }
                        }

                        if (dr == null)
                        {
                            // Same entry copy, this time with double-quoted identifiers.
                            cmdSrv.CommandText = Default.DSCNTGetDSStCMD = DSCNTGetDSStCMD.Replace("[", "\"").Replace("]", "\"");
                            try
                            {//Test reading
                                Default.DSUtilLog("Command suitability -->> " + cmdSrv.CommandText.ToString(), "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);

                                dr = cmdSrv.ExecuteReader();

                                Default.DSUtilLog("Command successfully!", "_", Default.gAppCnstETLProdNam, 60, false, Default.gAppFlagDebugMapping_on, false, false);

                            }//end of test read
                            catch (Exception exReadExtract9)
                            {

                                Default.DSUtilLog("[DS ERROR: ERL 7916," + DSToolkit.LineNumber(493).ToString() + "] - " + sODBCDriver + exReadExtract9.Message, "_", Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, false, false);
                            }
                        }

                        if (dr == null)
                        {
                            // Final variant: the brackets are simply removed.
                            cmdSrv.CommandText = Default.DSCNTGetDSStCMD = DSCNTGetDSStCMD.Replace("[", "").Replace("]", "");
                            try
                            {//Test reading
                                Default.DSUtilLog("Command suitability -->> " + cmdSrv.CommandText.ToString(), "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);

                                dr = cmdSrv.ExecuteReader();

                                Default.DSUtilLog("Command successfully!", "_", Default.gAppCnstETLProdNam, 60, false, Default.gAppFlagDebugMapping_on, false, false);

                            }//end of test read
                            catch (Exception exReadExtract10)
                            {

                                Default.DSUtilLog("[DS ERROR: ERL 7917," + DSToolkit.LineNumber(507).ToString() + "] - " + sODBCDriver + exReadExtract10.Message, "_", Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, false, false);
                            }
                        }

                    }// end of general failure testing

                    // No variant opened a reader, so the failure is reported and DSBulkCopyConfirm
                    // is set to -1, which skips the copy.
                    if (dr == null)
                    {
                        Default.ComandResult += "[DS ERROR : 7945] " + sODBCDriver + " Query no return from server, undetermined failure in syntax or datasource. Please review or consult technical support. \r\n";

                        DSBulkCopyConfirm = -1;
                    }




                    // Runs only while DSBulkCopyConfirm is still 0, which, when the call started
                    // with 0, means a reader is open.
                    if (DSBulkCopyConfirm == 0)
                    {
                        try
                        {
                            try
                            {
                                // The destination connection uses
                                // Default.sDataWarehouse_StringConnect and is disposed when this
                                // block ends, after the bulk copy.
                                using (SqlConnection destinationConnection = new SqlConnection(Default.sDataWarehouse_StringConnect))
                                {
                                    try
                                    {
                                        destinationConnection.Open();
                                    }
                                    catch
                                    {
                                        // The global flag lets only the first warehouse-open
                                        // failure reach ComandResult and set the status to -1. The
                                        // Contains check adds the message to LocalComandResult at
                                        // most once.
                                        if (!Default.gAppCnstFailIPDWarehouse)
                                        {
                                            Default.ComandResult += "[DS ERROR : 0909] " + sODBCDriver + Default.gAppCnstMessIPv4DataWarehouse + "\r\n";
                                            Default.gAppCnstFailIPDWarehouse = true;
                                            DSBulkCopyConfirm = -1;
                                        }

                                        if (!LocalComandResult.Contains(Default.gAppCnstMessIPv4DataWarehouse))
                                        {
                                            LocalComandResult += "[DS ERROR : 0909] " + sODBCDriver + Default.gAppCnstMessIPv4DataWarehouse + "\r\n";
                                        }
                                    }

                                    try
                                    {
                                        // ThrowIfCancellationRequested throws when the shared
                                        // token has been cancelled. The catch turns that into -1,
                                        // so no copy starts after cancellation.
                                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                                    }
                                    catch
                                    {
                                        DSBulkCopyConfirm = -1;
                                    }

                                    if (DSBulkCopyConfirm == 0)
                                    {
                                        //Debug Display
                                        Default.DSUtilLog("Command -> " + Default.DSCNTGetDSStCMD.ToString(), "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);


                                        using (SqlBulkCopy bulkCopy = new SqlBulkCopy(destinationConnection))
                                        {
                                            // Sets the target table and takes the batch size from
                                            // the shared setting. A BulkCopyTimeout of 0 removes
                                            // the time limit for the whole copy.
                                            bulkCopy.DestinationTableName = Default.DSCNTOutTgtName;
                                            bulkCopy.BatchSize = Default.gAppCnstETL_Defaut_Lines_BatchSize;
                                            bulkCopy.BulkCopyTimeout = 0;

                                            try
                                            {
                                                try
                                                {
                                                    // Only columns flagged Ctrl_Exist are mapped, with
                                                    // the names bracketed on both sides. Once any
                                                    // mapping is added, SqlBulkCopy copies just those
                                                    // columns; with none, it matches source and target
                                                    // columns by ordinal position.
                                                    foreach (DSStatementColumns item in stmCurr.vStamentColumnsList)
                                                    {
                                                        if (item.Ctrl_Exist)
                                                        {
                                                            var mapColumns = new SqlBulkCopyColumnMapping(Default.DSBracket(item.SourceColumnName), Default.DSBracket(item.TargetColumnName));
                                                            bulkCopy.ColumnMappings.Add(mapColumns);
                                                        }
                                                    }


                                                    // Streams rows straight from the ODBC reader to the
                                                    // server in batches; the status becomes 1 only if
                                                    // WriteToServer returns normally.
                                                    bulkCopy.WriteToServer(dr);
                                                    DSBulkCopyConfirm = 1;

                                                    Default.DSUtilLog("Command successfully!", "_", Default.gAppCnstETLProdNam, 60, false, Default.gAppFlagDebugMapping_on, false, false);
                                                }
                                                catch (Exception exWriteBulkCopy)
                                                {
                                                    // The write error replaces LocalComandResult instead
                                                    // of being appended to it. While the warehouse
                                                    // failure flag is set, the error goes only to the
                                                    // log, so ComandResult keeps just the one warehouse
                                                    // message.
                                                    LocalComandResult = "[DS ERROR : 0311.7600] " + sODBCDriver + Default.DSinfo_TableName + " - " + exWriteBulkCopy.Message + "\r\n";
                                                    if (!Default.gAppCnstFailIPDWarehouse)
                                                        Default.ComandResult += LocalComandResult;

                                                    Default.DSUtilLog(LocalComandResult, "_", Default.gAppCnstETLProdNam, 60, false, Default.gAppFlagDebugMapping_on, false, false);
                                                }
                                            }

                                            finally
                                            {
                                                // Each cleanup step has its own try, so a failure in
                                                // one does not skip the others. A late cancellation
                                                // still turns the status into -1.
                                                try { dr.Dispose(); }
                                                catch { }

                                                try { bulkCopy.Close(); }
                                                catch { }

                                                try { Default.cancelToken.Token.ThrowIfCancellationRequested(); }
                                                catch { DSBulkCopyConfirm = -1; }

                                                // Writes a detailed log with the statement and the
                                                // temporary, final and transformation structures. It
                                                // is written only when an error text exists and the
                                                // copy neither succeeded nor was cancelled.
                                                if (LocalComandResult != "" && DSBulkCopyConfirm == 0)
                                                {
                                                    Default.DSUtilLog("[DS ERROR : 4304,ODBC]  " + LocalComandResult + "\r\n" + stmCurr.Work_LoadTempStructure + "\r\n" + stmCurr.Work_LoadFinalStructureinDW,
                                                                            "Statement : " + Default.DSCNTGetDSStCMD + "\r\nSql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure + ")\r\n               Data Warehouse(" + stmCurr.Work_LoadFinalStructureinDW +
                                                                            ") \r\n               Transformation(" + stmCurr.Work_LoadTMP2FinalTransformations + ") ", Default.gAppCnstETLProdNam, 40, true, Default.gAppFlagDebugLevel_on, false, false);
                                                }
                                            }
                                        } //dispose bulkCopy
                                    }


                                }//dispose destinationConnection
                            }
                            catch (Exception exBulkCopy)
                            {
                                // Catches failures outside the inner write handler, such as while
                                // entering the using blocks, and reports them in the same message
                                // format.
                                LocalComandResult = "[DS ERROR : 0311.7600] " + sODBCDriver + Default.DSinfo_TableName + " - " + exBulkCopy.Message + "\r\n";
                                if (!Default.gAppCnstFailIPDWarehouse)
                                    Default.ComandResult += LocalComandResult;

                                Default.DSUtilLog(LocalComandResult, "_", Default.gAppCnstETLProdNam, 60, false, Default.gAppFlagDebugMapping_on, false, false);
                            }
                        }
                        finally
                        {
                            // Outer cleanup repeats the reader dispose and the cancellation check
                            // for paths that never reached the inner finally, such as a
                            // cancellation detected before the copy.
                            try { dr.Dispose(); }
                            catch { }

                            try { Default.cancelToken.Token.ThrowIfCancellationRequested(); }
                            catch { DSBulkCopyConfirm = -1; }

                            // Logs error 4306 with the table name when an error text exists and
                            // the status is still 0.
                            if (LocalComandResult != "" && DSBulkCopyConfirm == 0)
                            {
                                Default.DSUtilLog("[DS ERROR : 4306,ODBC]  " + Default.DSinfo_TableName + "\r\n" + LocalComandResult + "\r\n" + stmCurr.Work_LoadTempStructure + "\r\n" + stmCurr.Work_LoadFinalStructureinDW,
                                    "Statement : " + Default.DSCNTGetDSStCMD + "\r\nSql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure + ")\r\n               Data Warehouse(" + stmCurr.Work_LoadFinalStructureinDW +
                                    ") \r\n               Transformation(" + stmCurr.Work_LoadTMP2FinalTransformations + ") ", Default.gAppCnstETLProdNam, 40, true, Default.gAppFlagDebugLevel_on, false, false);
                            }
                        }
                    }

                } //dispose odbcConnection


            }
            catch (Exception ex)
            {
                // Any other failure is only logged, with full exception details. DSBulkCopyConfirm
                // keeps its current value and nothing is added to ComandResult.
                Default.DSUtilLog("[DS ERROR: ODBC5566] General failure while loading data from table" + Default.DSinfo_TableName + ", check data sources!", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, true, Default.gAppFlagDebugMapping_on, false, false);
            }
        }//END FUNCTION

        /// <summary>
        /// Appends the delta filter to Default.DSCNTGetDSStCMD: only rows whose delta column is at
        /// least the last loaded value Default.DSinfo_DTCNT, sorted by that column. An existing
        /// WHERE clause is kept by wrapping it in parentheses and joining it with AND. Any trailing
        /// ORDER BY is removed first, so the appended one is the only sort.
        /// </summary>
        public static void MountControls(ref DSStatement stmCurr)
        {

            // The column name is lower-cased, and DSBracket quotes it both in the condition and in
            // the ORDER BY.
            string sControllerAux = stmCurr.Work_DeltaColumnCntrl.ToLower();

            // Matching is case-insensitive and needs spaces around the keyword, so " where " and "
            // order by " are found in any letter case.
            if (!Default.DSCNTGetDSStCMD.ToLower().Contains(" where "))
            {
                if (Default.DSCNTGetDSStCMD.ToLower().Contains(" order by "))
                {
                    Default.DSCNTGetDSStCMD = (Default.DSCNTGetDSStCMD.Substring(0, (Default.DSCNTGetDSStCMD.ToLower().LastIndexOf(" order by "))));
                }
                Default.DSCNTGetDSStCMD += " WHERE ";
            }
            else
            {
                // Statement validation
                if (Default.DSCNTGetDSStCMD.ToLower().Contains(" order by "))
                {
                    Default.DSCNTGetDSStCMD = (Default.DSCNTGetDSStCMD.Substring(0, (Default.DSCNTGetDSStCMD.ToLower().LastIndexOf(" order by "))));
                }

                // Offset 7 is the length of " where ". Example: "SELECT * FROM t WHERE a = 1 ORDER
                // BY b" loses its ORDER BY and becomes "SELECT * FROM t WHERE (a = 1) AND ". Only
                // the last WHERE is wrapped, so a WHERE earlier in the text stays as it is.
                string sCommand = (Default.DSCNTGetDSStCMD.Substring(Default.DSCNTGetDSStCMD.ToLower().LastIndexOf(" where ") + 7) + ") AND ");
                Default.DSCNTGetDSStCMD = Default.DSCNTGetDSStCMD.Substring(0, Default.DSCNTGetDSStCMD.ToLower().LastIndexOf(" where ")) + " WHERE (" + sCommand;
            }


            // The source type chooses the literal form. Numeric-like types compare with the bare
            // value, which defaults to 0 when empty. Types containing DATE use the ODBC {d'...'}
            // escape with the midnight suffix removed, and all others use a quoted string with
            // single quotes doubled.
            switch (Default.DSCNTGetSrcType.ToUpper())
            {
                case string s when s.Contains("BIT") || s.Contains("FLOAT") || s.Contains("MONEY") || s.Contains("DECIMAL") || s.Contains("INT"):
                    if (String.IsNullOrEmpty(Default.DSinfo_DTCNT)) { Default.DSinfo_DTCNT = "0"; }
                    // Example: column "id" with last value 150 appends "(" + bracketed id + " >=
                    // 150) ORDER by " + bracketed id. An empty value gives ">= 0" and also leaves
                    // DSinfo_DTCNT set to "0" for later steps.
                    Default.DSCNTGetDSStCMD = Default.DSCNTGetDSStCMD + "(" + Default.DSBracket(sControllerAux) + " >= " + Default.DSinfo_DTCNT + ") ORDER by " + Default.DSBracket(sControllerAux);
                    break;
                case string s when s.Contains("DATE"):
                    // The numeric checks come first, so a type name containing both INT and DATE
                    // takes the numeric form. The {d'...'} literal written here is the text that
                    // the date fallbacks and the nqoa rewrite in ExecuteBulkCopy search for.
                    Default.DSCNTGetDSStCMD = Default.DSCNTGetDSStCMD + "(" + Default.DSBracket(sControllerAux) + " >= {d'" + Default.DSinfo_DTCNT.Replace("T00:00:00", "") + "'}) ORDER by " + Default.DSBracket(sControllerAux);
                    break;
                default:
                    // Quotes inside the value are doubled, so ab'c is written as 'ab''c'.
                    Default.DSCNTGetDSStCMD = Default.DSCNTGetDSStCMD + "(" + Default.DSBracket(sControllerAux) + " >= '" + Default.DSinfo_DTCNT.Replace("'", "''") + "') ORDER by " + Default.DSBracket(sControllerAux);
                    break;

            }
        }



        /// <summary>
        /// Maps a type name from the schema to a SQL Server column type string, e.g.
        /// "System.String" with size 50 becomes "varchar(50)". Size, precision and scale are
        /// adjusted through ref where the target type needs it. sMpgColumnTypeMirrored is set to
        /// "C" for text and "T" for date and time types; for other types it keeps the value it had
        /// on entry. Unknown names fall back to varchar(max) with a warning.
        /// </summary>
        public static String SetOdbcTypeToDW(String DSColumnName, ref int DSColumnSizeNative, ref int DSColumnNumericPrecisionNative, ref int DSColumnNumericScaleNative, ref String sMpgColumnTypeMirrored, String sMpgColumnNativeType)
        {

            string sMpgColumnNativeTypeAux = sMpgColumnNativeType.ToLower();
            // "System.Int32" becomes "int32", which the cases below match.
            sMpgColumnNativeTypeAux = sMpgColumnNativeTypeAux.Replace("system.", "");
            string sMpgColumnType;

            switch (sMpgColumnNativeTypeAux)
            {

                // Any name containing "char" lands here. Sizes from 1 to 255 keep their length, so
                // 50 gives varchar(50); sizes of 0 or less, or above 255, give varchar(max).
                case string s when s == "string" || s == "text" || s == "varchar" || s == "nvarchar" || s == "char" || s == "nchar" || s.Contains("char"):
                    sMpgColumnTypeMirrored = "C"; //Text
                    if (DSColumnSizeNative > 255 || DSColumnSizeNative < 1)
                    {
                        sMpgColumnType = "varchar(max)";
                    }
                    else
                    {
                        sMpgColumnType = "varchar(" + DSColumnSizeNative.ToString() + ")";
                    }

                    if (DSColumnSizeNative > 255)
                    {
                        sMpgColumnType = "varchar(max)";
                    }
                    break;
                case "timespan":
                    // Ole TimeSpan contains only the minutes or time in the day (in the format which is set in connection 
                    // string as default parameter for extended properties or date/time format on XLS 
                    // sheet for  ACE/JET and mixed engines. 
                    sMpgColumnTypeMirrored = "T"; //Date
                    // Kept as text of up to 23 characters rather than converted to a date type.
                    sMpgColumnType = "varchar(23)";
                    break;
                case "date":
                case "datetime":
                // Any name containing "timestamp" also maps to datetime. A name such as
                // "datetimeoffset" matches none of these and falls through to the default.
                case string s when s.Contains("timestamp"):
                    sMpgColumnTypeMirrored = "T"; //Date
                    sMpgColumnType = "datetime";
                    break;
                case "bit":
                case "boolean":
                    sMpgColumnType = "bit";
                    break;
                case "byte[]":
                case "image":
                    sMpgColumnType = "image";
                    // The size is zeroed for image, since that type takes no length.
                    DSColumnSizeNative = 0;
                    break;
                case "tinyint":
                case "byte":
                    sMpgColumnType = "tinyint"; //Byte
                    break;
                case "int16":
                case "smallint":
                    sMpgColumnType = "smallint";
                    break;
                case "int":
                case "integer":
                case "int32":
                case "int identity":
                    sMpgColumnType = "int"; //Int 
                    break;
                case "bigint":
                case "int64":
                case "long":
                    sMpgColumnType = "bigint";
                    break;
                case "single":
                case "real":
                    sMpgColumnType = "real";
                    break;
                case "double":
                case "float":
                    sMpgColumnType = "float";
                    break;
                case "money":
                    sMpgColumnType = "money";
                    break;
                case "guid":
                case "uniqueidentifier":
                    sMpgColumnType = "uniqueidentifier";
                    // Precision is zeroed for uniqueidentifier; the size is left as reported.
                    DSColumnNumericPrecisionNative = 0;
                    break;
                case "numeric":
                    // Numeric keeps the reported size: precision 10 and scale 2 give "numeric(10,
                    // 2)", and a scale of 0 gives "numeric(10)".
                    if (DSColumnNumericScaleNative > 0)
                    {
                        sMpgColumnType = "numeric(" + DSColumnNumericPrecisionNative.ToString() + ", " + DSColumnNumericScaleNative.ToString() + ")";
                    }
                    else
                    {
                        sMpgColumnType = "numeric(" + DSColumnNumericPrecisionNative.ToString() + ")";
                    }
                    break;
                // Decimal also recomputes the size as precision plus scale plus one: precision 18
                // and scale 4 give "decimal(18, 4)" with size 23, and a scale of 0 gives
                // "decimal(18)" with size 19.
                case "decimal":
                    if (DSColumnNumericScaleNative > 0)
                    {
                        sMpgColumnType = "decimal(" + DSColumnNumericPrecisionNative.ToString() + ", " + DSColumnNumericScaleNative.ToString() + ")";
                    }
                    else
                    {
                        sMpgColumnType = "decimal(" + DSColumnNumericPrecisionNative.ToString() + ")";
                    }
                    DSColumnSizeNative = Int32.Parse(DSColumnNumericPrecisionNative.ToString()) + Int32.Parse(DSColumnNumericScaleNative.ToString()) + 1;
                    break;
                case "bfile":
                case "blob":
                    sMpgColumnType = "varbinary(max)";
                    // A size of -1 marks the max-length types here and in the default case.
                    DSColumnSizeNative = -1;
                    break;
                case "clob":
                    sMpgColumnType = "varchar(max)";
                    DSColumnSizeNative = -1;
                    break;
                default:
                    // Unmatched names, such as "object", become varchar(max) with size -1 and
                    // precision 0. A 01056,02 warning naming the column and its original type is
                    // appended to ComandResult.
                    DSColumnSizeNative = -1;
                    sMpgColumnType = "varchar(max)";
                    DSColumnNumericPrecisionNative = 0;
                    Default.ComandResult += String.Format("[DS Warning : 01056,02,{0}] Failed during the table mapping column {1} in table {2}, unexpected format({3}). \r\n", DSToolkit.LineNumber(800), DSColumnName, Default.DSinfo_TableName, sMpgColumnNativeType);
                    break;
            }//End of Switch

            return sMpgColumnType;
        }
    }
}
