/*
 * Loads rows from a PostgreSQL source into a SQL Server table and derives the warehouse column
 * layout from a source query. GetTableFromStatementPostgres reads the query's result schema
 * through GetDataTableFromStatement and gets each column's warehouse type from SetTypeToDW.
 * NCreateMappingColumns passes those fields on to RENBELIXMapping. For a load, MountControls first
 * wraps the stored source command in a filter on the control column. ExecuteBulkCopy then builds a
 * table shaped like the target, fills it through FillTargetTablePotgresData and writes it with
 * SqlBulkCopy. State is shared through static members of Default: ComandResult for messages,
 * DSCNTGetDSStCMD for the source command, and the cancellation token.
 */
using EvveRo.RENBELIX.Model;
using Npgsql;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    /// <summary>
    /// Every member is static and keeps no state of its own. Results and errors travel through the
    /// ref parameters and the static members of Default, so calls for different tables must not
    /// overlap.
    /// </summary>
    public class RENBELIXPostgresLoad
    {
        #region Process data (data transfer from source to destination)

        /// <summary>
        /// Registers one mapping per column of the statement's source query with
        /// RENBELIXMapping.MappingColumns, numbering them by fldCnt. It reports progress once
        /// before the loop and once after each column. Errors are not thrown; they are appended to
        /// Default.ComandResult.
        /// </summary>
        public static void NCreateMappingColumns(ref DSStatement stmCurr)
        {
            string column = string.Empty;
            int fldCnt = 0;

            try
            {
                // Opens a source connection and runs the statement to read its schema. If that
                // fails, the table holds only the columns already listed on the statement.
                DsTable table = GetTableFromStatementPostgres(stmCurr);

                //Primeiro : predominio para mapeamento de colunas e validação sintática do SQL Statement
                RENBELIXMapping.DisplayInfoStructure((int)Default.ProgressControl.Increment, "");

                // Fields are handled in list order. The statement's own columns come first,
                // followed by source columns that were added or replaced by
                // GetTableFromStatementPostgres.
                foreach (var f in table.fields)
                {
                    string sMpgColumn_Name = f.name;

                    string sMpgColumn_SourceTyp = f.sourceType;
                    string sMpgColumn_Prcs = f.precision;
                    string sMpgColumn_Scle = f.scale;

                    bool sMpgColumn_Null = f.isNull;

                    /*Below - From about 3000 tables from production they were used only two deafult types ['varchar(max)',bit]*/

                    /*Adjusting Column Default PostgreSQL to Default Column in PelvoTorW*/
                    bool IsDefaultdDW = false;
                    // The warehouse type and size were already settled by SetTypeToDW when the
                    // field was built, so here they are only copied.
                    string sMpgColumnDWTempType = f.type;
                    string sMpgColumn_Lgth = f.size;

                    /*PK Order*/
                    int sMpgColumn_PkOrder = f.PkOrder;

                    //Manual mapping - for those columns where the source has problems present, more investigations needed.
                    if (f.isDefault)
                    {
                        Default.ComandResult += string.Format("[DS Warning : 01056,05,{0}] Failed during the table mapping column {1} in table {2}, unexpected format({3}). \r\n", DSToolkit.LineNumber(41), column, Default.DSinfo_TableName, sMpgColumn_SourceTyp);
                    }

                    // Only the part of the size before the first comma is passed as the length. A
                    // size of "10,2" gives 10, and "-1" (set for varchar(max) and similar) gives
                    // -1. If size, precision or scale is not an integer, int.Parse throws and the
                    // catch below stops the remaining columns.
                    RENBELIXMapping.MappingColumns(ref stmCurr,
                                        fldCnt,
                                        sMpgColumn_Name,
                                        sMpgColumn_SourceTyp,
                                        sMpgColumnDWTempType,
                                        int.Parse(sMpgColumn_Lgth.Split(',')[0]),
                                        int.Parse(sMpgColumn_Prcs),
                                        int.Parse(sMpgColumn_Scle),
                                        IsDefaultdDW,
                                        sMpgColumn_PkOrder);

                    RENBELIXMapping.DisplayInfoStructure((int)Default.ProgressControl.Aggregate, "");
                }
            }
            catch (Exception e)
            {
                // One failure ends the loop. Columns already passed to MappingColumns stay mapped,
                // and the message records the working statement so the failing SQL can be found.
                Default.ComandResult += "[DS ERROR : 01052." + DSToolkit.LineNumber(50).ToString() + ",POSTGRES] The connection failed during the table mapping :" + Default.DSinfo_TableName + ".\r\n" +
                "invalid syntax or components. \r\n" +
                "'" + stmCurr.Work_StatementTemp.ToString() + "'\r\n - " + e.Message + "||\r\n";
            }
        }

        /// <summary>
        /// Returns the statement's column list extended with one DsField per source column whose
        /// name is not already present. Each added field carries a warehouse type, size, precision,
        /// scale, nullability and key flag read from the query's schema table.
        /// </summary>
        public static DsTable GetTableFromStatementPostgres(DSStatement stmCurr)
        {
            DsTable dsTable = null;
            DataTable dataTable = new DataTable();

            // The bracket-free SQL is sent to PostgreSQL. On any failure the DataTable stays
            // empty, the loop below runs zero times, and only the statement's existing columns
            // come back.
            GetDataTableFromStatement(Default.DSUnBracket(stmCurr.vStatement_SQLStatement), ref dataTable, stmCurr.vStatement_DataSource_Key);
            // The result starts from the columns already defined on the statement, so a source
            // column with the same name is skipped rather than duplicated.
            dsTable = stmCurr.ConvertStmColListinTable();
            DataRow dr = null;
            /*Campos de referencia para criação da tabela no DW*/
            string sMpgColumn_Lgth = "";
            string column = string.Empty;
            string sMpgColumn_Prcs = "0";
            string sMpgColumn_Scle = "0";
            foreach (DataRow dr_literacy in dataTable.Rows)
            {
                dr = (DataRow)dr_literacy;
                // Each schema row describes one result column. Only rows whose lower-cased,
                // bracketed name matches no existing field go on to be converted.
                column = dr["ColumnName"].ToString().Trim();

                /*Check repetitions of column names */
                if (dsTable.fields.FirstOrDefault(f => Default.DSBracket(f.name.ToLower()) == Default.DSBracket(dr["ColumnName"].ToString().ToLower())) == null)
                {

                    // The length starts as the raw ColumnSize and is then adjusted by precision
                    // and scale below.
                    sMpgColumn_Lgth = dr["ColumnSize"].ToString();

                    // A failure while converting one column is logged at the catch below. Only
                    // that column is dropped, and the loop goes on with the next row.
                    try
                    {

                        // A DBNull or empty precision or scale becomes "0". This lets the checks
                        // below treat text and other non-numeric columns as having neither.
                        sMpgColumn_Prcs = !string.IsNullOrEmpty(dr["NumericPrecision"].ToString()) ? dr["NumericPrecision"].ToString() : "0";
                        sMpgColumn_Scle = !string.IsNullOrEmpty(dr["NumericScale"].ToString()) ? dr["NumericScale"].ToString() : "0";
                        /*Adjust value for TYPES: DECIMAL,NUMERIC,CHAR,VARYING,TEXT
                        * More informations about postgres types: https://www.postgresql.org/docs/9.1/datatype.html  & 
                        * https://www.npgsql.org/doc/types/basic.html */
                        if (sMpgColumn_Prcs == "0" && sMpgColumn_Scle == "0")
                        {
                            // Without precision or scale, the length is the column size, or "0" if
                            // none is reported.
                            sMpgColumn_Lgth = !string.IsNullOrEmpty(dr["ColumnSize"].ToString()) ? dr["ColumnSize"].ToString() : "0";
                        }
                        else if (!string.IsNullOrEmpty(sMpgColumn_Prcs) && sMpgColumn_Scle == "0")
                        {
                            // Precision with zero scale becomes the length: precision 10, scale 0
                            // gives "10".
                            sMpgColumn_Lgth = sMpgColumn_Prcs;
                        }
                        else if (!string.IsNullOrEmpty(sMpgColumn_Scle) && !string.IsNullOrEmpty(sMpgColumn_Prcs) && int.Parse(sMpgColumn_Scle) > 0 && int.Parse(sMpgColumn_Prcs) > 0)
                        {
                            // Both values positive gives "precision,scale": 10 and 2 give "10,2".
                            // Precision 0 with scale 3 matches no branch, so the length stays the
                            // raw ColumnSize.
                            sMpgColumn_Lgth = sMpgColumn_Prcs + "," + sMpgColumn_Scle;
                        }

                        // ProviderType is read as a number and turned into the NpgsqlDbType member
                        // name, lower-cased: e.g. "varchar" or "integer". A number with no named
                        // member makes Enum.GetName return null, so ToLower throws and the column
                        // goes to the catch.
                        string source_type = Enum.GetName(typeof(NpgsqlTypes.NpgsqlDbType), int.Parse((dr["ProviderType"].ToString()).Trim())).ToLower().Replace("system.", "");
                        bool is_default_type;
                        // SetTypeToDW may rewrite the length, for example to "-1" for
                        // varchar(max). The size and sourceType set after this block use that
                        // rewritten value.
                        DsField field =
                        new DsField()
                        {
                            name = Default.DSValidColumn(column),
                            type = SetTypeToDW(ref sMpgColumn_Lgth, ref sMpgColumn_Prcs, ref sMpgColumn_Scle, out is_default_type, source_type),
                            isDefault = is_default_type,
                            precision = sMpgColumn_Prcs,
                            scale = sMpgColumn_Scle,
                            isNull = dr["AllowDBNull"].ToString().ToUpper().Equals("TRUE"),
                            isPk = dr["IsKey"].ToString().ToUpper().Equals("TRUE")

                        };

                        //[MYSQL 4.1 conversion style]id int,name nvarchar(50),hire_date datetime
                        field.size = field.type.Contains('(') ? sMpgColumn_Lgth : !string.IsNullOrEmpty(dr["ColumnSize"].ToString()) ? dr["ColumnSize"].ToString() : "0";

                        // The source type gets the derived length in parentheses only when it has
                        // none already and RENBELIXMapping.GetTypeWithoutSize does not rule sizes out,
                        // e.g. "varchar" with length 50 becomes "varchar(50)".
                        field.sourceType = source_type + ((sMpgColumn_Lgth != "" && !source_type.Contains("(") && !RENBELIXMapping.GetTypeWithoutSize(source_type)) ? "(" + sMpgColumn_Lgth + ")" : "");

                        // A key field whose name, after DSValidColumn and DSLowerUnBracket,
                        // matches an existing field replaces it in place. This keeps its position
                        // in the list; all other new fields are appended.
                        if (field.isPk && dsTable.fields.Exists(f => Default.DSLowerUnBracket(f.name).Equals(Default.DSLowerUnBracket(field.name))))
                        {
                            dsTable.fields[dsTable.fields.FindIndex(f => Default.DSLowerUnBracket(f.name).Equals(Default.DSLowerUnBracket(field.name)))] = field;
                        }
                        else
                        {
                            dsTable.fields.Add(field);
                        }

                    }
                    catch (Exception e)
                    {
                        // Logs the failing column with the full statement through DSUtilLog and
                        // goes on.
                        Default.DSUtilLog("[DS ERROR ERL 137 - Npgsql] " + Default.DSinfo_TableName + " - " + e.Message + "\r\n\r\n" + stmCurr.vStatement_SQLStatement + "\r\n", "", Default.gAppCnstETLProdNam, 40, true, Default.gAppFlagDebugMapping_on);
                    }
                }
            }
            // The same instance that ConvertStmColListinTable returned, now with the added fields.
            return dsTable;
        }

        /// <summary>
        /// Get informations structure by statement
        /// </summary>
        /// <param name="statemnt"></param>
        /// <param name="dt"></param>
        /// <param name="DataSource_Key"></param>
        public static void GetDataTableFromStatement(string statemnt, ref System.Data.DataTable dt, int DataSource_Key)
        {
            // Fills dt with the schema of the statement's result rather than its rows. On failure
            // dt is left as passed and Default.bDSMappedTable is cleared, so callers must check
            // that flag.
            string LocalComandResult = string.Empty;
            try
            {
                // Each call opens its own connection from the data source's connection string; the
                // using block closes it however the method exits.
                using (NpgsqlConnection sqlConnection1 = new NpgsqlConnection(RENBELIXMapping.GetStringConnect(DataSource_Key)))
                {
                    try
                    {
                        sqlConnection1.Open();
                    }
                    catch (Exception e1)
                    {
                        // The open failure is reported through Default.ComandResult with the data
                        // source name from Default.dicDataSource. That lookup expects
                        // DataSource_Key to be present there.
                        LocalComandResult += "[DS ERROR : 0306." + DSToolkit.LineNumber(141).ToString() + ",Postgres] " + Default.DSinfo_TableName + " - " + e1.Message + "\r\n";
                        Default.ComandResult += string.Format("||[DS ERROR: Postgres 0303,{0}] {1}: There was an error communicating with the data source ({2}). Check your credentials and try again. If this error persists, contact your data base administrator.{3}{4}- {5}", DSToolkit.LineNumber(142), Default.DSinfo_TableName, Default.dicDataSource[DataSource_Key].vDataSource_Name, Default.gAppCstLineBreak, Default.gAppCstLineBreak, e1.Message);
                        // The method returns straight away, so no command is run and dt keeps its
                        // previous contents.
                        Default.bDSMappedTable = false;
                        return;
                    }
                    NpgsqlCommand mySqlCommand = new NpgsqlCommand(statemnt, sqlConnection1);
                    {
                        // A timeout of 0 lets the command run without a time limit, which long
                        // source queries may need.
                        mySqlCommand.CommandTimeout = 0; /*UNLIMITED TIME*/
                    }

                    // Execute the DataReader and access the data.
                    Default.DSUtilLog(statemnt.ToString(), "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on);

                    // KeyInfo asks the provider for key details. This fills the IsKey column of
                    // the schema table, which GetTableFromStatementPostgres reads for isPk.
                    NpgsqlDataReader dataReaderBuild = mySqlCommand.ExecuteReader(CommandBehavior.KeyInfo);
                    // The schema table has one row per result column, with ColumnName, ColumnSize,
                    // NumericPrecision, NumericScale, ProviderType, AllowDBNull and IsKey among
                    // its columns.
                    dt = dataReaderBuild.GetSchemaTable();
                    dataReaderBuild.Dispose();
                    mySqlCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                // Errors after the connection opens, such as bad SQL, go only to the log, not to
                // Default.ComandResult. Callers see them only through bDSMappedTable.
                LocalComandResult = "[DS ERROR ERL 137 - Npgsql] " + Default.DSinfo_TableName + " - " + e.Message + "\r\n\r\n" + statemnt + "\r\n";
                Default.DSUtilLog(LocalComandResult, "", Default.gAppCnstETLProdNam, 40, true, false);
                Default.bDSMappedTable = false;
            }
        }

        /// <summary>
        /// Fill from NpgSql statement
        /// </summary>
        /// <param name="statemnt"></param>
        /// <param name="dt"></param>
        /// <param name="DataSource_Key"></param>
        public static void FillTargetTablePotgresData(string statemnt, ref System.Data.DataTable dt, int DataSource_Key, ref int DSBulkCopyConfirm)
        {
            // Adds the source rows to the table passed in, which ExecuteBulkCopy has already
            // shaped from the target. DSBulkCopyConfirm is set to -1 only when the catch below
            // runs.
            string LocalComandResult = string.Empty;
            try
            {
                using (NpgsqlConnection cn = new NpgsqlConnection(RENBELIXMapping.GetStringConnect(DataSource_Key)))
                {
                    try
                    {
                        // Unlike GetDataTableFromStatement, an open failure here is recorded but
                        // does not return, so the command is still built and Fill still runs.
                        cn.Open();
                    }
                    catch (Exception ex)
                    {
                        Default.ComandResult += "[DS ERROR : 0306." + DSToolkit.LineNumber(183).ToString() + ",Postgres] " + Default.DSinfo_TableName + " - " + ex.Message + "\r\n";
                        LocalComandResult += "[DS ERROR : 0306." + DSToolkit.LineNumber(184).ToString() + ",Postgres] " + Default.DSinfo_TableName + " - " + ex.Message + "\r\n";
                    }

                    NpgsqlCommand cmd = new NpgsqlCommand(statemnt, cn);
                    {
                        cmd.CommandTimeout = 0; /*UNLIMITED TIME*/
                    }
                    Default.DSUtilLog(statemnt.ToString(), "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on);
                    NpgsqlDataAdapter da = new NpgsqlDataAdapter(cmd);
                    // Fill adds rows to dt, matching result columns to the existing columns by
                    // name. The source query's column names therefore need to match the target's
                    // insert columns.
                    da.Fill(dt);
                    da.Dispose();
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                // Any failure is logged with the full statement and appended to
                // Default.ComandResult. Setting -1 stops ExecuteBulkCopy from writing.
                LocalComandResult = "[DS ERROR ERL 137 - Npgsql] " + Default.DSinfo_TableName + " - " + e.Message + "\r\n\r\n" + statemnt + "\r\n";
                Default.DSUtilLog(LocalComandResult, "", Default.gAppCnstETLProdNam, 40, true, false);
                Default.ComandResult += LocalComandResult;
                DSBulkCopyConfirm = -1;
            }
        }

        /// <summary>
        /// Transfer data from Data Source to Data Warehouse
        /// </summary>
        /// <param name="stmCurr"></param>
        /// <param name="LocalComandResult"></param>
        /// <param name="LoadName"></param>
        /// <param name="DSBulkCopyConfirm"></param>
        public static void ExecuteBulkCopy(ref DSStatement stmCurr, string LocalComandResult, string LoadName, ref int DSBulkCopyConfirm)
        {
            // The load runs only outside a 32-bit environment. In that case the method ends with
            // DSBulkCopyConfirm unchanged.
            if (Default.EnvrmPltfmBits != 32)
            {

                try
                {
                    // The destination connection is used to read the target's column layout and
                    // again by SqlBulkCopy. Both happen inside this using block.
                    using (SqlConnection destinationConn = new SqlConnection(
                        Default.sDataWarehouse_StringConnect))
                    {
                        DataTable dtDestination = new DataTable();
                        try
                        {
                            destinationConn.Open();
                            /*status update*/
                            if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status != DataSourceStatus.Connected)
                            {
                                // Once the destination connection opens, the source's entry in
                                // Default.dicDataSource is marked Connected.
                                Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.Connected;
                            }
                        }
                        catch (Exception e1)
                        {
                            LocalComandResult += "[DS ERROR : 0307.7407] " + Default.DSinfo_TableName + " - " + e1.Message + "\r\n\r\n" + Default.DSCNTMkTgSQLCMD + "\r\n";
                            Default.ComandResult += LocalComandResult;
                            // With -1 the block guarded below is skipped. The connection failure
                            // is then reported only through Default.ComandResult.
                            DSBulkCopyConfirm = -1;
                        }

                        try
                        {//cancel process
                            // A cancellation request throws here and is turned into -1, so
                            // cancelling before the load prevents any copy.
                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                        }
                        catch (Exception _ex)
                        {
                            Debug.WriteLine("Exception when executing the main window in destionation: {0}", _ex.Message);
                            DSBulkCopyConfirm = -1;
                        }

                        if (DSBulkCopyConfirm == (int)DSBulkCopyStatus.INPROCESS) //Without error in DW
                        {
                            // Set up the bulk copy object.
                            Default.DSUtilLog("Command -> " + Default.DSCNTGetDSStCMD.ToString(), "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on);
                            // Filling from the target with the statement's insert column list
                            // gives dtDestination the target's columns in that order before any
                            // source rows are added.
                            SqlDataAdapter cmd_datatables_structure = new SqlDataAdapter(new SqlCommand("SELECT " + stmCurr.Work_LoadInsertColumns + " FROM " + Default.DSCNTOutTgtName, destinationConn));
                            cmd_datatables_structure.SelectCommand.CommandTimeout = 0; /*UNLIMITED TIME*/

                            cmd_datatables_structure.Fill(dtDestination);

                            // Square-bracket identifiers in the source command are turned into
                            // PostgreSQL double-quoted identifiers: [<@CTLS_LSDT@>] becomes
                            // "<@CTLS_LSDT@>". The command must already have been wrapped by
                            // MountControls.
                            FillTargetTablePotgresData(Default.DSUnBracket(Default.DSCNTGetDSStCMD.Replace("[", "\"").Replace("]", "\"")), ref dtDestination, stmCurr.vStatement_DataSource_Key, ref DSBulkCopyConfirm);

                            // A failed extraction (-1) is not copied, so no part of the table is loaded.
                            if (DSBulkCopyConfirm == (int)DSBulkCopyStatus.INPROCESS)
                            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(destinationConn))
                            {
                                bulkCopy.DestinationTableName = Default.DSCNTOutTgtName;
                                // Rows are sent in batches of
                                // Default.gAppCnstETL_Defaut_Lines_BatchSize, and the copy has no
                                // time limit.
                                bulkCopy.BatchSize = Default.gAppCnstETL_Defaut_Lines_BatchSize;
                                bulkCopy.BulkCopyTimeout = 0; /*UNLIMITED TIME*/
                                try
                                { // Execute the Extarction/load.
                                    bulkCopy.WriteToServer(dtDestination);
                                    // FINISHED_JOB is set only after WriteToServer returns. The
                                    // status checks in the finally blocks therefore skip their
                                    // error logging after a successful copy.
                                    DSBulkCopyConfirm = (int)DSBulkCopyStatus.FINISHED_JOB;
                                    Default.DSUtilLog("Command successfully!", "_", Default.gAppCnstETLProdNam, 60, false, Default.gAppFlagDebugMapping_on);
                                }
                                catch (Exception sqlEx)
                                {

                                    // Server messages about locale or collation ids are reported
                                    // as a collation mismatch; any other error is reported with
                                    // its own message. In both cases DSBulkCopyConfirm stays
                                    // INPROCESS.
                                    if (sqlEx.Message.Contains("O id '") || sqlEx.Message.Contains("The locale id '"))
                                    {
                                        LocalComandResult =
                                                    "[DS ERROR : 0311.7426,Postgrees] " + Default.DSinfo_TableName + " - Attention: Collate mismatch has occurred" +
                                                    ", and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field. " +
                                                                    "\r\n" + sqlEx.Message + "\r\n";
                                    }
                                    else
                                    {
                                        LocalComandResult = string.Format("[DS ERROR : 0311.{0},Postgres] {1} - {2}", DSToolkit.LineNumber(264), Default.DSinfo_TableName, sqlEx.Message) + "\r\n";
                                    }
                                    Default.ComandResult += LocalComandResult;

                                }
                                finally
                                {
                                    try
                                    {
                                        /*Begin release*/
                                        cmd_datatables_structure.Dispose();
                                    }
                                    catch (Exception)
                                    {
                                        // Release failures are only written to debug output, so
                                        // they cannot replace the outcome of the copy.
                                        Debug.WriteLine("Failed to release object.");
                                    }
                                    try
                                    {
                                        /*Release connection*/
                                        bulkCopy.Close();
                                    }
                                    catch (Exception)
                                    {
                                        Debug.WriteLine("Failed to close connection.");
                                    }
                                    try
                                    {//cancel process
                                        // Cancellation during the copy still marks the load -1,
                                        // even after a successful write.
                                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                                    }
                                    catch (Exception _ex)
                                    {
                                        Debug.WriteLine("Exception when executing the main window in destionation: {0}", _ex.Message);
                                        DSBulkCopyConfirm = -1;
                                    }

                                    // This fires when the write failed and the load was not
                                    // cancelled. The outer finally checks the same condition, so
                                    // that failure is logged twice, with codes 4304 and 4306.
                                    if (LocalComandResult != "" && DSBulkCopyConfirm == (int)DSBulkCopyStatus.INPROCESS)
                                    {
                                        Default.DSUtilLog("[DS ERROR : 4304,Postgres]  " + LocalComandResult + "\r\n" + stmCurr.Work_LoadTempStructure + "\r\n" + stmCurr.Work_LoadFinalStructureinDW,
                                        "Statement : " + Default.DSCNTGetDSStCMD + "\r\nSql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure + ")\r\n" +
                                        "               Data Warehouse(" + stmCurr.Work_LoadFinalStructureinDW + ") \r\n               Transformation(" + stmCurr.Work_LoadTMP2FinalTransformations + ") ",
                                        Default.gAppCnstETLProdNam, 40, true, Default.gAppFlagDebugLevel_on);
                                    }

                                }
                            }
                        }
                    }
                }
                catch (Exception sqlEx)
                {
                    // Catches failures outside the write itself, such as reading the target layout
                    // or creating the bulk copy. The collation check matches the one inside.
                    if (sqlEx.Message.Contains("O id '") || sqlEx.Message.Contains("The locale id '"))
                    {
                        LocalComandResult =
                                    "[DS ERROR : 0311.7426,Postgrees] " + Default.DSinfo_TableName + " - Attention: Collate mismatch has occurred"
                                                    + ", and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field. "
                                                    + "\r\n" + sqlEx.Message + "\r\n";
                    }
                    else
                    {
                        LocalComandResult = string.Format("[DS ERROR : 0311.{0},Postgres] {1} - {2}", DSToolkit.LineNumber(295), Default.DSinfo_TableName, sqlEx.Message) + "\r\n";
                    }
                    Default.ComandResult += LocalComandResult;
                }
                finally
                {
                    try
                    {//cancel process
                        // This check runs on every exit from the 64-bit path, so a cancellation
                        // always ends with -1.
                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                    }
                    catch (Exception _ex)
                    {
                        Debug.WriteLine("Exception when executing the main window in destionation: {0}", _ex.Message);
                        DSBulkCopyConfirm = -1;
                    }
                    if (LocalComandResult != "" && DSBulkCopyConfirm == (int)DSBulkCopyStatus.INPROCESS)
                    {
                        Default.DSUtilLog("[DS ERROR : 4306,Postgres]  " + Default.DSinfo_TableName + "\r\n" + LocalComandResult + "\r\n" + stmCurr.Work_LoadTempStructure + "\r\n" + stmCurr.Work_LoadFinalStructureinDW,
                        "Statement : " + Default.DSCNTGetDSStCMD + "\r\nSql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure + ")\r\n" +
                        "               Data Warehouse(" + stmCurr.Work_LoadFinalStructureinDW + ") \r\n               Transformation(" + stmCurr.Work_LoadTMP2FinalTransformations + ") ",
                        Default.gAppCnstETLProdNam, 40, true, Default.gAppFlagDebugLevel_on);
                    }

                }
            }
            else
            {
                // This message is assigned only to the by-value parameter, so the caller never
                // receives it.
                LocalComandResult = "[DS ERROR : 10477] " + Default.DSinfo_TableName + " - The connection unavailable for 32-bit platform. \r\n";
            }
        }

        /// <summary>
        /// Prepare to run a program
        /// </summary>
        /// <param name="stmCurr"></param>
        public static void MountControls(ref DSStatement stmCurr)
        {
            // Chooses how the control column is compared by the text of Default.DSCNTGetSrcType.
            // Each call wraps Default.DSCNTGetDSStCMD once more, so it must run once per load and
            // before ExecuteBulkCopy reads that command.
            string sMpgColumn_SourceTyp = Default.DSCNTGetSrcType.ToUpper();

            switch (sMpgColumn_SourceTyp)
            {
                // Types containing "DATE" are checked first, so "DATETIME" or "TIMESTAMP WITH
                // DATE" never reach the numeric case.
                case string a when a.Contains("DATE"):
                    // With no stored last value, every row from 1900-01-01 onward is taken. The
                    // ISO "T" between date and time is replaced with a space; every "T" in the
                    // value is replaced.
                    Default.DSinfo_DTCNT = string.IsNullOrEmpty(Default.DSinfo_DTCNT) ? "1900-01-01" : Default.DSinfo_DTCNT;
                    Default.DSinfo_DTCNT = Default.DSinfo_DTCNT.Replace("T", " ");
                    // Only rows whose control column is at or after the last value are returned,
                    // in ascending order of that column. The column placeholder is written in
                    // brackets and quoted for PostgreSQL later.
                    Default.DSCNTGetDSStCMD = "SELECT * FROM (" + Default.DSCNTGetDSStCMD + ") AS DSRESULT " +
                                              " WHERE DSRESULT.[<@CTLS_LSDT@>] >= '" + Default.DSinfo_DTCNT + "' ORDER by DSRESULT.[<@CTLS_LSDT@>]";
                    break;
                // Matching is on substrings, so "SMALLINT", "BIGINT" and also "POINT" or
                // "INTERVAL" take this numeric branch.
                case string i when (i.Contains("BIT") || i.Contains("FLOAT") || i.Contains("MONEY") || i.Contains("DECIMAL") || i.Contains("INT")):
                    // An empty last value becomes 0. The value is inserted unquoted, so it must be
                    // a plain number for the query to parse.
                    Default.DSinfo_DTCNT = string.IsNullOrEmpty(Default.DSinfo_DTCNT) ? "0" : Default.DSinfo_DTCNT;
                    Default.DSCNTGetDSStCMD = "SELECT * FROM (" + Default.DSCNTGetDSStCMD + ") AS DSRESULT " +
                                             " WHERE DSRESULT.[<@CTLS_LSDT@>] >= " + Default.DSinfo_DTCNT + " ORDER by DSRESULT.[<@CTLS_LSDT@>]";
                    break;
                default:
                    // Other control types compare as quoted text, and an empty last value is kept
                    // as it is. The value is an escape string: its quotes are doubled, and its
                    // brackets are written as \x5B and \x5D, so the bracket replacement in
                    // ExecuteBulkCopy leaves them as they are.
                    Default.DSCNTGetDSStCMD = "SELECT * FROM (" + Default.DSCNTGetDSStCMD + ") AS DSRESULT " +
                                              " WHERE DSRESULT.[<@CTLS_LSDT@>] >= E'" + Default.DSinfo_DTCNT.Replace("\\", "\\\\").Replace("'", "''").Replace("[", "\\x5B").Replace("]", "\\x5D") + "' ORDER by DSRESULT.[<@CTLS_LSDT@>]";
                    break;
            }
        }

        #endregion Process data (data transfer from source to destination)

        #region static functions - set types*

        /// <summary>
        /// Translated to SQL Server types. 
        /// </summary>
        /// <param name="sMpgColumn_Lgth"></param>
        /// <param name="sMpgColumn_Prcs"></param>
        /// <param name="sMpgColumn_Scle"></param>
        /// <param name="isDefault"></param>
        /// <param name="sMpgColumnDWTempType"></param>
        /// <returns></returns>
        public static string SetTypeToDW(ref string sMpgColumn_Lgth, ref string sMpgColumn_Prcs, ref string sMpgColumn_Scle, out bool isDefault, string sMpgColumnDWTempType = "")
        /*Translate to SQL Server types*/
        {
            /*Use string "isDefault" to sHow alert to user*/
            isDefault = false;
            // Maps one source type name to a SQL Server column type. For character, time, text,
            // json and unknown types it also rewrites the length through the ref parameter;
            // precision and scale are only read.
            string mpgColumnDWType;
            {
                // Matching ignores case and any "system." prefix, so "System.String" and "string"
                // both hit the character case.
                string typeCase = sMpgColumnDWTempType.ToLower().Replace("system.", "");
                switch (typeCase)
                {
                    //character varying(length), varchar(length), char(length)
                    case "character varying":
                    case "varchar":
                    case "string":
                    case "char":
                        // Lengths over 255 become varchar(max) with length "-1"; 300 gives
                        // varchar(max) and "-1", while 50 gives varchar(50). A length that is not
                        // a whole number makes long.Parse throw, which the caller catches.
                        mpgColumnDWType = long.Parse(sMpgColumn_Lgth) > 255 ? "varchar(max)" : "varchar(" + sMpgColumn_Lgth + ")";
                        sMpgColumn_Lgth = long.Parse(sMpgColumn_Lgth) > 255 ? "-1" : sMpgColumn_Lgth;
                        break;
                    case "timetz":
                    case "time":
                    case "time without time zone":
                    case "time with time zone":
                        // Time values are stored as text with a fixed length of 40.
                        mpgColumnDWType = "varchar(40)";
                        sMpgColumn_Lgth = "40";
                        break;
                    /*Does not have personalized Date and Time types*/
                    /*Adjusting Default to Column in PelvoTorW*/
                    case "date":
                    case "timestamp without time zone":
                    case "timestamp with time zone":
                    case "timestamp":
                    case "timestamptz":
                        // All date and timestamp kinds map to datetime, with or without time zone.
                        // The length is left as it was.
                        mpgColumnDWType = "datetime";
                        break;
                    /*Adjusting Default to Column in PelvoTorW*/
                    case "boolean":
                    case "bool":
                    case "bit":
                        mpgColumnDWType = "bit";
                        break;
                    case "int2":
                    case "smallint":
                        mpgColumnDWType = "smallint";
                        break;
                    case "integer":
                    case "serial4":
                    case "number":
                    case "int4":
                    case "int":
                    case "int32":
                        mpgColumnDWType = "int";
                        break;
                    case "bytea":
                        // Binary data maps to varbinary(max), but the length is not set to -1 as
                        // it is for the text types.
                        mpgColumnDWType = "varbinary(max)";
                        break;
                    case "serial8":
                    case "bigint":
                    case "int8":
                    case "bigserial":
                        mpgColumnDWType = "bigint";
                        break;
                    case "float4":
                    case "real":
                        mpgColumnDWType = "real";
                        break;
                    case "double":
                    case "double precision":
                        mpgColumnDWType = "float";
                        break;
                    case "serial2":
                    case "smallserial":
                        // smallserial and serial2 map to tinyint.
                        mpgColumnDWType = "tinyint";
                        break;
                    case "serial":
                        mpgColumnDWType = "int";
                        break;
                    /*GUID*/
                    case "uuid":
                        mpgColumnDWType = "uniqueidentifier";
                        break;
                    case "numeric":
                        // Convert.ToInt16 throws on values that are not numbers or exceed 32767;
                        // the caller catches that.
                        if (!string.IsNullOrEmpty(sMpgColumn_Prcs) && !string.IsNullOrEmpty(sMpgColumn_Scle) && Convert.ToInt16(sMpgColumn_Scle) > 0)
                        {
                            mpgColumnDWType = "numeric(" + sMpgColumn_Prcs + "," + sMpgColumn_Scle + ")";
                        }
                        else if (!string.IsNullOrEmpty(sMpgColumn_Prcs) && Convert.ToInt16(sMpgColumn_Prcs) > 0)
                        {
                            mpgColumnDWType = "numeric(" + sMpgColumn_Prcs + ",0)";
                        }
                        else
                        {
                            // Precision and scale of 10 and 2 give numeric(10,2), and 10 and 0
                            // give numeric(10,0). Zero or missing precision falls back to
                            // numeric(18,4).
                            mpgColumnDWType = "numeric(18,4)";
                        }

                        break;
                    case "decimal":
                        if (!string.IsNullOrEmpty(sMpgColumn_Prcs) && !string.IsNullOrEmpty(sMpgColumn_Scle) && Convert.ToInt16(sMpgColumn_Scle) > 0)
                        {
                            mpgColumnDWType = "decimal(" + sMpgColumn_Prcs + "," + sMpgColumn_Scle + ")";
                        }
                        else if (!string.IsNullOrEmpty(sMpgColumn_Prcs) && Convert.ToInt16(sMpgColumn_Prcs) > 0)
                        {
                            // Unlike numeric, a decimal with precision but no scale gets scale 2:
                            // precision 10 gives decimal(10,2).
                            mpgColumnDWType = "decimal(" + sMpgColumn_Prcs + ",2)";
                        }
                        else
                        {
                            mpgColumnDWType = "decimal(18,4)";
                        }

                        break;
                    case "text":
                    case "json":
                        // Unbounded text and json become varchar(max), marked with length "-1".
                        mpgColumnDWType = "varchar(max)";
                        sMpgColumn_Lgth = "-1";
                        break;
                    default:
                        mpgColumnDWType = "varchar(max)";
                        sMpgColumn_Lgth = "-1";
                        // Unrecognised types are stored as varchar(max), and isDefault is set so
                        // that NCreateMappingColumns adds a warning to Default.ComandResult.
                        isDefault = true;
                        break;
                }
            }
            return mpgColumnDWType;
        }

        #endregion static functions - set types*

        #region Preview Process in querys

        /// <summary>
        /// Called after the preview rows have been loaded.
        /// </summary>
        public delegate void DoPreview();
        /// <summary>
        /// Receives the message of any failure during the preview.
        /// </summary>
        public delegate void DoException(string message);

        /// <summary>
        /// Loads at most 100 rows of a statement into dt for display. Failures are reported through
        /// the exception callback rather than thrown.
        /// </summary>
        public static void PreviewDataSource(string PVStatement, ref DataTable dt, DoPreview preview, DoException exception, int DataSource_Key)
        {
            string sConStr = RENBELIXMapping.GetStringConnect(DataSource_Key);
            // An empty connection string ends the method at once, with neither callback called.
            if (!string.IsNullOrEmpty(sConStr))
            {
                try
                {
                    using (NpgsqlConnection connSource = new NpgsqlConnection(sConStr))
                    {
                        connSource.Open();
                        NpgsqlCommand mySqlCommand = new NpgsqlCommand(Default.DSUnBracket(PVStatement), connSource);
                        mySqlCommand.CommandTimeout = 0; /*UNLIMITED TIME*/

                        using (NpgsqlDataAdapter ounMySqlDataAdapter = new NpgsqlDataAdapter(mySqlCommand))
                        {
                            // Reads rows starting at record 0 and stops after 100, so large
                            // results are not fully loaded.
                            ounMySqlDataAdapter.Fill(0, 100, dt);
                        }
                        // preview runs inside the try, so an exception it throws also reaches the
                        // exception callback.
                        preview();
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is passed on. Rows loaded before the failure remain in dt.
                    exception(ex.Message);
                }
            }
        }

        #endregion Preview Process in querys
    }
}
