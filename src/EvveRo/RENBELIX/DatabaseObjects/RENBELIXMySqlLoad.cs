/*
 * Reads the result-column metadata of a MySQL query and turns it into warehouse column mappings,
 * loads MySQL rows into a SQL Server table by bulk copy, wraps a query in an incremental filter,
 * and previews source rows. For mapping, NCreateMappingColumns gets a DsTable from
 * GetTableFromStatementMySQL, which reads the schema table through GetDataTableFromStatement and
 * uses SetTypeToDW to choose each target type. For loading, ExecuteBulkCopy fills a DataTable from
 * the SQL Server target, FillTargetTableMySqlData adds the MySQL rows to it, and SqlBulkCopy
 * writes the table. MountControls rewrites Default.DSCNTGetDSStCMD, the same command
 * ExecuteBulkCopy sends to MySQL, so its filter only applies if it runs before the load. Most
 * failures are reported through static state on Default (ComandResult text, the bDSMappedTable
 * flag and log calls) rather than thrown, and square brackets in statements are turned into MySQL
 * backticks before execution.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using EvveRo.RENBELIX.Model;
using MySql.Data.MySqlClient;



namespace EvveRo.RENBELIX.DatabaseObjects
{
    public class RENBELIXMySqlLoad
    {
        /// <summary>
        /// Callback that PreviewDataSource invokes after its sample rows are in the caller's table.
        /// </summary>
        public delegate void DoPreview();
        /// <summary>
        /// Callback that PreviewDataSource invokes with the exception message when opening,
        /// querying or filling fails.
        /// </summary>
        public delegate void DoException(string message);
       
        /// <summary>
        /// Maps every field of the statement's table in order through
        /// RENBELIXMapping.MappingColumns. The first failure appends one error to ComandResult and
        /// ends the loop, and columns mapped before that failure stay mapped.
        /// </summary>
        public static void NCreateMappingColumns(ref DSStatement stmCurr)
        {
            string columnName = string.Empty;
            int iCount = 0;
            try
            {
                
                // Holds the statement's existing columns plus the new ones read from the MySQL
                // schema; it is empty of new columns if the schema could not be read.
                DsTable resultStatement =GetTableFromStatementMySQL(stmCurr);
                RENBELIXMapping.DisplayInfoStructure(0, "");
                foreach (DsField currentField in resultStatement.fields)
                {
                    string name = currentField.name;
                    string type = currentField.sourceType;
                    string precision = currentField.precision;
                    string scale = currentField.scale;
                    bool notnull = currentField.isNull;
                    string typeDw = currentField.type;
                    string size = currentField.size;
                    bool isPk = currentField.isPk;
                    int pkOrder = currentField.PkOrder;
                    // isDefault means SetTypeToDW did not recognise the source type and chose
                    // varchar(255). The column still gets mapped after the warning is added.
                    if (currentField.isDefault)
                    {
                        Default.ComandResult += $"[DS Warning : 01056,05,{DSToolkit.LineNumber()}] Failed during the table mapping column {columnName} in table {Default.DSinfo_TableName}, unexpected format({type}). \r\n";
                    }
                    // The count goes up before the call, so the first field is passed as position
                    // 1.
                    iCount++;
                    // A decimal size "precision,scale" gives its precision; precision and scale go
                    // on their own. Anything else that is not an integer throws to the catch below.
                    RENBELIXMapping.MappingColumns(ref stmCurr, iCount, name, type, typeDw, int.Parse(size.Split(',')[0]), int.Parse(precision), int.Parse(scale),isPk,pkOrder);                    
                }
                RENBELIXMapping.DisplayInfoStructure(2, "");
            }
            catch (Exception e)
            {
                // The statement's temporary work text goes into the message so the failing query
                // can be seen next to the exception text.
                Default.ComandResult = Default.ComandResult + "[DS ERROR : 01052." + DSToolkit.LineNumber().ToString() + ",MYSQL] The connection failed during the table mapping :" + Default.DSinfo_TableName + ".\r\ninvalid syntax or components. \r\n'" + stmCurr.Work_StatementTemp.ToString() + "'\r\n - " + e.Message + "||\r\n";
                return;
            }
        }

        /// <summary>
        /// Builds a DsTable that starts from the statement's own column list and adds one DsField
        /// for each schema row whose name is not already there. A schema row that throws while it
        /// is converted is logged and left out, and the remaining rows are still processed.
        /// </summary>
        public static DsTable GetTableFromStatementMySQL(DSStatement stmCurr)
        {
            DsTable rsOut = null;
            DataTable dt = new DataTable();
            // MySQL quotes identifiers with backticks, so bracket quoting is replaced first. If
            // the schema read fails, dt keeps its fresh empty table and the loop below adds
            // nothing.
            GetDataTableFromStatement(stmCurr.vStatement_SQLStatement.Replace("[", "`").Replace("]", "`"), ref dt,stmCurr.vStatement_DataSource_Key);
            rsOut = stmCurr.ConvertStmColListinTable();
            string size = "";
            string name = string.Empty;
            string precision = "0";
            string scale = "0";
            foreach (DataRow dr in dt.Rows)
            {
                name = dr["ColumnName"].ToString().Trim();
                // Both names are lowercased and passed through DSBracket before they are compared,
                // so a bracketed and an unbracketed spelling count as the same column, and the
                // entry already present wins.
                if (rsOut.fields.FirstOrDefault(f => Default.DSBracket(f.name.ToLower()) == Default.DSBracket(dr["ColumnName"].ToString().ToLower())) == null) //verifica se o campo existe ja-exist
                {
                    size = dr["ColumnSize"].ToString();
                    try
                    {
                        // A DBNull value turns into an empty string through ToString, so missing
                        // precision or scale is stored as "0".
                        precision = !string.IsNullOrEmpty(dr["NumericPrecision"].ToString()) ? dr["NumericPrecision"].ToString() : "0";
                        scale = !string.IsNullOrEmpty(dr["NumericScale"].ToString()) ? dr["NumericScale"].ToString() : "0";
                        // Size rules, traced: DECIMAL(10,2) has precision 10 and scale 2, so size
                        // becomes "10,2". A type with precision 10 and scale 0 gets size "10". A
                        // type with neither precision nor scale keeps ColumnSize.
                        if (scale == "0" && precision == "0")
                        {
                            size = !string.IsNullOrEmpty(dr["ColumnSize"].ToString()) ? dr["ColumnSize"].ToString() : "0";
                        }
                        else
                        {
                            // Precision is never empty here because of the "0" default above, so
                            // this branch runs whenever scale is "0".
                            if (!string.IsNullOrEmpty(precision) && scale == "0")     // tem precisão e n tem escala 
                            {
                                size = precision;
                            }
                            else if (!string.IsNullOrEmpty(scale) && !string.IsNullOrEmpty(precision) && int.Parse(scale) > 0 && int.Parse(precision) > 0)
                            {
                                size = precision + "," + scale;
                            }
                        }
                        
                        // ProviderType holds the numeric MySqlDbType value. Enum.GetName turns it
                        // into a member name that is then lowercased, for example VarChar becomes
                        // "varchar". A value that is not a member makes GetName return null, and
                        // ToLower then throws into the catch below.
                        string sType = Enum.GetName(typeof(MySqlDbType), (int)int.Parse(dr["ProviderType"].ToString().Trim())).ToLower().Replace("system.","");
                        bool isDefault;
                        // SetTypeToDW runs inside the initializer before precision and scale are
                        // read, so any value it rewrites through ref is the one stored. isDefault
                        // is also read only after the call has set it.
                        DsField myField = new DsField
                        {
                            name = Default.DSValidColumn(name),
                            type = RENBELIXMySqlLoad.SetTypeToDW(ref size, ref precision,ref scale, out isDefault, sType),
                            isDefault = isDefault,
                            
                        precision = precision,
                        scale = scale,
                        isNull = dr["AllowDBNull"].ToString().ToUpper().Equals("TRUE"),
                            isPk = dr["IsKey"].ToString().ToUpper().Equals("TRUE")
                        };
                        // A parenthesised target type keeps the possibly rewritten size (for
                        // example "-1" for varchar(max)), while an unsized type such as int takes
                        // the raw ColumnSize or "0".
                        myField.size = myField.type.Contains('(') ? size : (!string.IsNullOrEmpty(dr["ColumnSize"].ToString()) ? dr["ColumnSize"].ToString() : "0");
                        // Appends the size to the source type, for example "varchar" with size
                        // "50" gives "varchar(50)". This is skipped when the size is empty, the
                        // name already has a parenthesis, or RENBELIXMapping.GetTypeWithoutSize
                        // returns true for it.
                        myField.sourceType = sType + ((size != "" && !sType.Contains("(") && !RENBELIXMapping.GetTypeWithoutSize(sType)) ? "("+ size + ")" : "");

                        // A key field whose name matches an existing entry replaces that entry in
                        // place, so it keeps its position. Every other field is appended.
                        if (myField.isPk && rsOut.fields.Exists(f => Default.DSLowerUnBracket(f.name).Equals(Default.DSLowerUnBracket(myField.name))))
                        {
                            rsOut.fields[rsOut.fields.FindIndex(f => Default.DSLowerUnBracket(f.name).Equals(Default.DSLowerUnBracket(myField.name)))] = myField;
                        }
                        else
                        {
                            rsOut.fields.Add(myField);

                        }
                    }
                    catch (Exception ex)
                    {
                        // Only this column is dropped. The error is logged together with the
                        // statement, and the loop moves on to the next schema row.
                        Default.DSUtilLog($"[DS ERROR ERL 137 - MySQL] {Default.DSinfo_TableName} - {ex.Message}" +
                "\r\n\r\n" + stmCurr.vStatement_SQLStatement + "\r\n", "", Default.gAppCnstETLProdNam, 40, true, Default.gAppFlagDebugMapping_on,false,false);//LOG DE ERRO...
                    }
                }
            }
            return rsOut;
        }

        /// <summary>
        /// Despite the parameter name, only the result's schema table is returned in dt, not the
        /// rows. When the connection or the query fails, dt is left unchanged and bDSMappedTable
        /// is set to false; a connection error also goes to ComandResult.
        /// </summary>
        public static void GetDataTableFromStatement(string statemnt, ref DataTable dt, int DataSource_Key)
        {
            // Collects the connection error text, but the text that reaches callers is the
            // separate message added to ComandResult.
            string stemp = string.Empty;
            try
            {
                using (MySqlConnection conn = new MySqlConnection(RENBELIXMapping.GetStringConnect(DataSource_Key)))
                {
                    try
                    {
                        conn.Open();
                    }
                    catch (Exception conEx)
                    {
                        stemp = stemp + "[DS ERROR : 0306." + DSToolkit.LineNumber().ToString() + ",MySQL] " + Default.DSinfo_TableName + " - " + conEx.Message + "\r\n";
                        // The message names the data source from Default.dicDataSource, so the key
                        // must be present there. A missing key throws from this catch into the
                        // outer one.
                        Default.ComandResult += $"||[DS ERROR: ODBC 0303,{DSToolkit.LineNumber()}] {Default.DSinfo_TableName}: There was an error communicating with the data source ({Default.dicDataSource[DataSource_Key].vDataSource_Name}). Check your credentials and try again. If this error persists, contact your data base administrator.{Default.gAppCstLineBreak}{Default.gAppCstLineBreak}- {conEx.Message}";
                        Default.bDSMappedTable = false;
                        return;
                    }
                    // A CommandTimeout of 0 means the query has no time limit.
                    MySqlCommand cmdn = new MySqlCommand(statemnt, conn)
                    {
                        CommandTimeout = 0
                    };
                    Default.DSUtilLog(statemnt.ToString(), "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);
                    // KeyInfo asks the provider for key information, which fills the IsKey column
                    // that GetTableFromStatementMySQL reads. Only GetSchemaTable is called, so no
                    // rows are read.
                    using (MySqlDataReader rd = cmdn.ExecuteReader(CommandBehavior.KeyInfo))
                    {

                        // The schema table has one row per result column, with fields such as
                        // ColumnName, ColumnSize, NumericPrecision, NumericScale, ProviderType and
                        // AllowDBNull.
                        dt = rd.GetSchemaTable();
                        rd.Dispose();
                        cmdn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                stemp = $"[DS ERROR ERL 137 - MySQL] {Default.DSinfo_TableName} - {ex.Message}" +
                "\r\n\r\n" + statemnt + "\r\n";
                Default.DSUtilLog(stemp , "", Default.gAppCnstETLProdNam, 40, true, false, false, false);//LOG DE ERRO...
                Default.bDSMappedTable = false;
            }
        }

        /// <summary>
        /// Adds the rows of a MySQL query to the caller's table instead of replacing it. A failed
        /// open is recorded in ComandResult but does not return, and any exception from the query
        /// or the fill is logged and then rethrown to the caller.
        /// </summary>
        public static void FillTargetTableMySqlData(string statemnt, ref DataTable dt, int DataSource_Key)
        {
            string stemp = string.Empty;
            try
            {
                using (MySqlConnection conn = new MySqlConnection(RENBELIXMapping.GetStringConnect(DataSource_Key)))
                {
                    try
                    {
                        conn.Open();
                    }
                    catch (Exception an)
                    {
                        Default.ComandResult = Default.ComandResult + "[DS ERROR : 0306." + DSToolkit.LineNumber().ToString() + ",MySQL] " + Default.DSinfo_TableName + " - " + an.Message + "\r\n";
                        stemp = stemp + "[DS ERROR : 0306." + DSToolkit.LineNumber().ToString() + ",MySQL] " + Default.DSinfo_TableName + " - " + an.Message + "\r\n";
                    }
                    MySqlCommand cmdn = new MySqlCommand(statemnt, conn)
                    {
                        CommandTimeout = 0
                    };
                    Default.DSUtilLog(statemnt.ToString(),"_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);
                    // With the adapter's default settings, result columns are matched to dt's
                    // existing columns by name, and any unmatched column is added to the table.
                    using (var adap = new MySqlDataAdapter(cmdn))
                    {
                        // Attaching the handler lets row conversion errors be reported and skipped
                        // rather than ending the fill.
                        adap.FillError += DataAdapter_FillError;
                        adap.Fill(dt);
                        adap.Dispose();                        
                        cmdn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                stemp = $"[DS ERROR ERL 137 - MySQL] {Default.DSinfo_TableName} - {ex.Message}" +
                "\r\n\r\n" + statemnt + "\r\n";
                Default.DSUtilLog(stemp, "", Default.gAppCnstETLProdNam, 40, true, false, false, false);//LOG DE ERRO...
                throw;
            }
        }

        /// <summary>
        /// Copies MySQL rows into Default.DSCNTOutTgtName on the warehouse connection. The outcome
        /// goes back in DSBulkCopyConfirm: 1 after a successful write, -1 after a failed warehouse
        /// connection or a cancellation. LocalComandResult is a value parameter, so its messages
        /// reach callers only through Default.ComandResult and the log.
        /// </summary>
        public static void ExecuteBulkCopy(ref DSStatement stmCurr, string LocalComandResult, ref int DSBulkCopyConfirm)
        {
            if (Default.EnvrmPltfmBits != 32)
            {
                try
                {
                    using (SqlConnection conDestination = new SqlConnection(Default.sDataWarehouse_StringConnect))
                    {
                        DataTable dt = new DataTable();
                        try
                        {
                            conDestination.Open();
                            // Once the warehouse connection opens, the statement's data source
                            // entry is marked Connected.
                            if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status != DataSourceStatus.Connected)
                            {
                                Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.Connected;
                            }

                        }
                        catch (Exception oX)
                        {
                            LocalComandResult = LocalComandResult + "[DS ERROR : 0307.7407,MySQL] " + Default.DSinfo_TableName + " - " + oX.Message + "\r\n\r\n" + Default.DSCNTMkTgSQLCMD + "\r\n";
                            Default.ComandResult = Default.ComandResult + LocalComandResult;
                            DSBulkCopyConfirm = -1;
                        }

                        try
                        {
                            // ThrowIfCancellationRequested throws when cancellation has been
                            // requested. The exception is turned into -1 so the load below is
                            // skipped.
                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                        }
                        catch (Exception ex)
                        {
                            DSBulkCopyConfirm = -1;
                        }
                        // The load runs only while the value is still 0, so the caller must pass
                        // 0, and either an earlier open failure or a cancellation stops it.
                        if (DSBulkCopyConfirm == 0)
                        {
                            // Selecting the insert columns from the target gives dt the target's
                            // column names and types in that order before the MySQL rows are
                            // added.
                            Default.DSUtilLog("Command -> " + Default.DSCNTGetDSStCMD.ToString(), "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);
                            using (SqlCommand cmdn = new SqlCommand("SELECT " + stmCurr.Work_LoadInsertColumns + " FROM " + Default.DSCNTOutTgtName, conDestination)
                            { CommandTimeout = 0 })
                            using (SqlDataAdapter adap = new SqlDataAdapter(cmdn))
                            {
                                adap.Fill(dt);
                                // An exception rethrown here skips the bulk copy and lands in the
                                // outer catch, which adds it to ComandResult.
                                FillTargetTableMySqlData(Default.DSCNTGetDSStCMD.Replace("[", "`").Replace("]", "`"), ref dt, stmCurr.vStatement_DataSource_Key);
                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conDestination))
                                {
                                    bulkCopy.DestinationTableName = Default.DSCNTOutTgtName;
                                    // Rows are sent in batches of the configured size, and a
                                    // timeout of 0 gives the copy no time limit.
                                    bulkCopy.BatchSize = Default.gAppCnstETL_Defaut_Lines_BatchSize;
                                    bulkCopy.BulkCopyTimeout = 0;
                                    try
                                    {
                                        // No column mappings are set, so SqlBulkCopy matches dt's
                                        // columns to the destination by position. The order from
                                        // the target SELECT therefore decides where each value
                                        // goes.
                                        bulkCopy.WriteToServer(dt);
                                        DSBulkCopyConfirm = 1;
                                        int LineCount = 0;
                                        try
                                        {
                                            LineCount = dt.Rows.Count;
                                        }
                                        catch
                                        {
                                            // Falls back to counting the warehouse temporary table
                                            // when the row count cannot be read from dt.
                                            LineCount = Default.DataWarehouse_Count(Default.DSinfo_Name_Statement + "_Temp", Default.vDataWarehouse_Out_Schema.ToString().Trim());
                                        }

                                        Default.DSUtilLog(string.Format("Command successfully! {0} rows loaded", LineCount), "_", Default.gAppCnstETLProdNam, 60, false, Default.gAppFlagDebugMapping_on, false, false);

                                    }
                                    catch (Exception ex1)
                                    {
                                        // Error messages that contain either locale id fragment
                                        // get a hint that the collations differ and can be set per
                                        // field in the statement.
                                        if (ex1.Message.Contains("O id '") || ex1.Message.Contains("The locale id '"))
                                        {
                                            LocalComandResult = "[DS ERROR : 0311.7426,MySQL] " + Default.DSinfo_TableName + " - Attention: Collate mismatch has occurred, and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field. \r\n" + ex1.Message + "\r\n";
                                        }
                                        else
                                        {
                                            LocalComandResult = $"[DS ERROR : 0311.{DSToolkit.LineNumber()},MySQL] {Default.DSinfo_TableName} - {ex1.Message}" + "\r\n";
                                        }
                                        Default.ComandResult = Default.ComandResult + LocalComandResult;
                                    }
                                    finally
                                    {
                                        try
                                        {
                                            adap.Dispose();
                                        }
                                        catch
                                        {
                                            // Do nothing.. 
                                        }
                                        try
                                        {
                                            bulkCopy.Close();
                                        }
                                        catch { }
                                        try
                                        {
                                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                                        }
                                        catch (Exception ex)
                                        {
                                            DSBulkCopyConfirm = -1;
                                        }
                                        // Logs the structures only when the write failed, which
                                        // leaves the value at 0, and no cancellation has set it to
                                        // -1.
                                        if (LocalComandResult != "" && DSBulkCopyConfirm == 0)
                                        {
                                            Default.DSUtilLog("[DS ERROR : 4304,MySQL]  " + LocalComandResult + "\r\n" + stmCurr.Work_LoadTempStructure + "\r\n" + stmCurr.Work_LoadFinalStructureinDW,
                                         "Statement : " + Default.DSCNTGetDSStCMD + "\r\nSql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure + ")\r\n               Data Warehouse(" + stmCurr.Work_LoadFinalStructureinDW + ") \r\n               Transformation(" + stmCurr.Work_LoadTMP2FinalTransformations + ") ", Default.gAppCnstETLProdNam, 40, true, Default.gAppFlagDebugLevel_on, false, false);
                                        }
                                    }
                                }
                            }

                        }
                    }
                    // The outer finally below still runs before the method returns.
                    return;
                }
                catch (Exception e2)
                {
                    if (e2.Message.Contains("O id '") || e2.Message.Contains("The locale id '"))
                    {
                        LocalComandResult = $"[DS ERROR : 0311.7426,MySQL] {Default.DSinfo_TableName} - Attention: Collate mismatch has occurred, and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field. \r\n" + e2.Message + "\r\n";
                    }
                    else
                    {
                        LocalComandResult = $"[DS ERROR : 0311.{DSToolkit.LineNumber()},MySQL] {Default.DSinfo_TableName} - {e2.Message}" + "\r\n";
                    }
                    Default.ComandResult = Default.ComandResult + LocalComandResult;
                    return;
                }
                finally
                {
                    // Runs on every path, including success and both returns. A cancellation
                    // requested by now sets -1 even after a successful write has set 1.
                    try
                    {
                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                    }
                    catch (Exception e)
                    {
                        DSBulkCopyConfirm = -1;
                    }
                    // After a failed write this logs a second entry, 4306, next to the inner 4304
                    // one. A warehouse connection failure has already set -1, so it is not logged
                    // here.
                    if (LocalComandResult != "" && DSBulkCopyConfirm == 0)
                    {
                        Default.DSUtilLog("[DS ERROR : 4306,MySQL]  " + Default.DSinfo_TableName + "\r\n" + LocalComandResult + "\r\n" + stmCurr.Work_LoadTempStructure + "\r\n" + stmCurr.Work_LoadFinalStructureinDW,
                                         "Statement : " + Default.DSCNTGetDSStCMD + "\r\nSql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure + ")\r\n               Data Warehouse(" + stmCurr.Work_LoadFinalStructureinDW + ") \r\n               Transformation(" + stmCurr.Work_LoadTMP2FinalTransformations + ") ", Default.gAppCnstETLProdNam, 40, true, Default.gAppFlagDebugLevel_on, false, false);
                    }
                }
            }
            else
            {
                LocalComandResult = $"[DS ERROR : 10477] {Default.DSinfo_TableName} - The connection unavailable for 32-bit platform. \r\n";
            }
        }

        public static void MountControls(ref DSStatement stmCurr)
        {

            // Branches are tested in order, so a type containing DATE, such as DATETIME, takes the
            // date branch, and types such as BIGINT or TINYINT match INT.
            string dataType = Default.DSCNTGetSrcType.ToUpper();

            if (dataType != null && dataType.Contains("DATE"))
            {
                // A missing control value defaults to "1900-01-01". An ISO "T" between date and
                // time becomes a space, and single quotes are doubled inside the literal.
                if (string.IsNullOrEmpty(Default.DSinfo_DTCNT))
                {
                    Default.DSinfo_DTCNT += "1900-01-01";
                }
                Default.DSinfo_DTCNT = Default.DSinfo_DTCNT.Replace("T", " ");
                Default.DSCNTGetDSStCMD = "SELECT * FROM (" + Default.DSCNTGetDSStCMD + ") AS DSRESULT " +
                    " WHERE DSRESULT.<@CTLS_LSDT@> >= '" + Default.DSinfo_DTCNT.Replace("'", "''") + "'"
               + " ORDER by DSRESULT.<@CTLS_LSDT@>";


            }
            else if (dataType != null && (dataType.Contains("BIT") || dataType.Contains("FLOAT") || dataType.Contains("MONEY") || dataType.Contains("DECIMAL") || dataType.Contains("INT")))
            {
                // A numeric value defaults to "0" and goes into the filter unquoted, without any
                // escaping.
                if (string.IsNullOrEmpty(Default.DSinfo_DTCNT))
                {
                    Default.DSinfo_DTCNT += "0";
                }
                Default.DSCNTGetDSStCMD = "SELECT * FROM (" + Default.DSCNTGetDSStCMD + ") AS DSRESULT " +
                                            " WHERE DSRESULT.<@CTLS_LSDT@> >= " + Default.DSinfo_DTCNT + ""
                                            + " ORDER by DSRESULT.<@CTLS_LSDT@>";
            }
            else
            {
                // Every other type is compared as a quoted string with single quotes doubled.
                Default.DSCNTGetDSStCMD = "SELECT * FROM (" + Default.DSCNTGetDSStCMD + ") AS DSRESULT " +
                               " WHERE DSRESULT.<@CTLS_LSDT@> >= '" + Default.DSinfo_DTCNT.Replace("'", "''") + "'"
                           + " ORDER by DSRESULT.<@CTLS_LSDT@>";
            }



        }
        /// <summary>
        /// Fetches at most the first 100 rows into dt and then calls preview. Any failure calls
        /// exception with its message instead. If the connection string is empty, neither callback
        /// is called.
        /// </summary>
        public static void PreviewDataSource(string PVStatement, ref DataTable dt, DoPreview preview, DoException exception, int DataSource_Key)
        {
            string sStringConnection = RENBELIXMapping.GetStringConnect(DataSource_Key);
            if (!string.IsNullOrEmpty(sStringConnection))
            {
                try
                {
                    using (MySqlConnection con = new MySqlConnection(sStringConnection))
                    {
                        con.Open();
                        MySqlCommand cmd = new MySqlCommand(PVStatement.Replace("[", "`").Replace("]", "`"), con);
                        cmd.CommandTimeout = 0;
                        using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                        {
                            // The Fill overload starts at record 0 and stops after 100 records.
                            da.Fill(0, 100, dt);
                        }
                        preview.Invoke();
                        con.Close();
                    }
                }
                catch (Exception ex)
                {
                    exception.Invoke(ex.Message);
                }
            }
        }

        /// <summary>
        /// Maps a source type name, lowercased with any "system." prefix removed, to a warehouse
        /// type. Length, precision and scale can be rewritten through ref so they agree with the
        /// chosen type. Unknown names fall back to varchar(255) and set isDefault. Values that are
        /// not numbers throw from the parse calls.
        /// </summary>
        public static string SetTypeToDW(ref string sMpgColumn_Lgth, ref string sMpgColumn_Prcs, ref string sMpgColumn_Scle,out bool isDefault, string sMpgColumnDWTempType = "")
        {
            isDefault = false;
            string sTemporaryType = sMpgColumnDWTempType.ToLower().Replace("system.","");
            string sTemporaryRetorno;
            switch (sTemporaryType)
            {
                case ("character varying"):
                case ("varchar"):
                case ("string"):
                case ("char"):
                    // long.Parse throws on an empty or non-numeric length, and in
                    // GetTableFromStatementMySQL that drops the column. For example, length 300
                    // gives varchar(max) with length "-1", and length 50 gives varchar(50).
                    if (long.Parse(sMpgColumn_Lgth) > 255)
                    {
                        sMpgColumn_Lgth = "-1";
                        sTemporaryRetorno = "varchar(max)";
                        break;
                    }
                    else
                    {
                        sTemporaryRetorno = "varchar(" + sMpgColumn_Lgth + ")";
                        break;
                    }

                // Time values are stored as text, and the length is set to 40 so it matches the
                // varchar(40) type.
                case ("time"):
                case ("time without time zone"):
                case ("time with time zone"):
                    sTemporaryRetorno = "varchar(40)";
                    sMpgColumn_Lgth = "40";
                    break;
                case ("date"):
                case ("timestamp without time zone"):
                case ("timestamp with time zone"):
                case ("timestamp"):
                case ("datetime"):
                case ("timestamptz"):
                    sTemporaryRetorno = "datetime";
                    break;
                case ("boolean"):
                case ("bool"):
                case ("bit"):
                    sTemporaryRetorno = "bit";
                    break;
                case ("smallserial"):
                    sTemporaryRetorno = "tinyint";
                    break;
                case ("year"):
                case ("int2"):
                case ("int16"):
                case ("smallint"):
                    sTemporaryRetorno = "smallint";
                    break;
                case ("tinyint"):
                    sTemporaryRetorno = "tinyint";
                    break;
                case ("integer"):
                case ("number"):
                case ("serial"):
                case ("int4"):
                case ("mediumint"):
                case ("int"):
                case ("int32"):
                    sTemporaryRetorno = "int";
                    break;
                case ("blob"):
                case ("bytea"):
                    sTemporaryRetorno = "varbinary(max)";
                    break;
                case ("geometry"):
                    sTemporaryRetorno = "varbinary(255)";
                    break;
                case ("serial8"):
                case ("bigint"):
                case ("int8"):
                case ("bigserial"):
                case ("int64"):
                    sTemporaryRetorno = "bigint";
                    break;
                case ("float4"):
                case ("float"):
                case ("real"):
                    sTemporaryRetorno = "real";
                    break;
                case ("double"):
                case ("double precision"):
                    sTemporaryRetorno = "float";
                    break;
                case ("uuid"):
                    sTemporaryRetorno = "uniqueidentifier";
                    break;
                case ("numeric"):
                    // Scale "2" with precision "10" gives numeric(10,2), and scale "0" gives
                    // numeric(10). Convert.ToInt16 throws if the scale is not a number.
                    if (Convert.ToInt16(sMpgColumn_Scle) > 0)
                        sTemporaryRetorno = "numeric(" + sMpgColumn_Prcs + "," + sMpgColumn_Scle + ")";
                    else
                        sTemporaryRetorno = "numeric(" + sMpgColumn_Prcs + ")";
                    break;
                case ("decimal"):
                case ("newdecimal"):
                    // MySqlDbType names a DECIMAL column NewDecimal.
                    if (Convert.ToInt16(sMpgColumn_Scle) > 0)
                        sTemporaryRetorno = "decimal(" + sMpgColumn_Prcs + "," + sMpgColumn_Scle + ")";
                    else
                        sTemporaryRetorno = "decimal(" + sMpgColumn_Prcs + ")";
                    break;
                // Long text and json become varchar(max), and a length of "-1" is stored for it.
                case ("text"):
                case ("mediumtext"):
                case ("longtext"):
                case ("json"):
                    sTemporaryRetorno = "varchar(max)";
                    sMpgColumn_Lgth = "-1";
                    break;
                default:
                    // Length is set to 255 and precision to "0" so they match the fallback type.
                    // Scale is left as it was.
                    sTemporaryRetorno = "varchar(255)";
                    sMpgColumn_Lgth = "255";
                    sMpgColumn_Prcs = "0";
                    isDefault = true;
                    break;
            }
            return sTemporaryRetorno;
        }


        /// <summary>
        /// Setting Continue tells the adapter to skip the row that failed and keep filling. The
        /// error text is added to ComandResult and also logged.
        /// </summary>
        private static void DataAdapter_FillError(object sender, FillErrorEventArgs e)
        {
            Default.ComandResult = Default.ComandResult + "[DS ERROR : MySQL 0495] " + e.Errors.Message;
            Default.DSUtilLog("[DS ERROR : MySQL 0495] Data error during Fill: " + e.Errors.Message, "", Default.gAppCnstETLProdNam, 40, true, false, false, false);//LOG DE ERRO...
            e.Continue = true;
        }

    }
}
