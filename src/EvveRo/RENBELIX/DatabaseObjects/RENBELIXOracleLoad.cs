/*
 * Reads an Oracle source for the load pipeline. It derives a column map with SQL Server target
 * types from a statement's result schema, copies the statement's rows into the warehouse staging
 * table, builds an incremental filter around the source command, and fills a preview. Mapping runs
 * NCreateMappingColumns, then GetTableFromStatementOracle, then GetDataTableFromStatement for the
 * schema; SetOracleTypeToDW picks each target type before RENBELIXMapping.MappingColumns records
 * it. MountControls wraps the shared Default.DSCNTGetDSStCMD with the filter, and
 * FillTargetTableOracleData runs that same shared command inside ExecuteBulkCopy. Shared state
 * lives on Default: the source command, the control value DSinfo_DTCNT, the ComandResult error
 * text and the bDSMappedTable flag.
 */
using EvveRo.RENBELIX.Model;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data;
using System.Linq;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    /// <summary>
    /// COMANDOS MAIS UTILIZADOS PARA EXTRAÇÃO DE DADOS - Objetos da EXT (EXTRACTION DATA)
    /// </summary>
    public static class RENBELIXOracleLoad
    {
        /// <summary>
        /// Função para mapear as colunas de uma tabela da fonte Oracle.
        /// </summary>
        /// <param name="stmCurr"></param>
        public static void NCreateMappingColumns(ref EvveRo.RENBELIX.Model.DSStatement stmCurr)
        {
            string _PositionTabelaTempStructure = string.Empty;
            // 1-based position of each mapped column, passed to MappingColumns. It advances once
            // per field, including fields flagged as default-typed.
            int _CountPositionTabelaTempStructure = 0;

            try
            {
                // Fields come from the statement's own column list plus any schema columns it
                // lacked; GetTableFromStatementOracle builds them.
                EvveRo.RENBELIX.Model.DsTable dsTableMapping = RENBELIXOracleLoad.GetTableFromStatementOracle(stmCurr);

                EvveRo.RENBELIX.DatabaseObjects.RENBELIXMapping.DisplayInfoStructure(0, "");
                foreach (EvveRo.RENBELIX.Model.DsField df in dsTableMapping.fields)
                {
                    string sMpgColumn_Name = df.name;
                    string sMpgColumnDSType = df.sourceType;
                    string sMpgColumn_Prcs = df.precision;
                    string sMpgColumn_Scle = df.scale;
                    Boolean sMpgColumn_Null = df.isNull;
                    Boolean sMpgColumn_Pkey = df.isPk;
                    string sMpgColumn_DWType = df.type;
                    string sMpgColumn_Lgth = df.size;
                    int sMpgColumn_PKOrder = df.PkOrder;

                    // isDefault marks a source type that SetOracleTypeToDW did not recognise and
                    // mapped to varchar(max). The warning is recorded, but the column is still
                    // mapped.
                    if (df.isDefault)
                    {
                        Default.ComandResult += string.Format("[DS Warning : 01056,05,{0}] Failed during the table mapping column {1} in table {2}, unexpected format({3}). \r\n", DSToolkit.LineNumber(), _PositionTabelaTempStructure, Default.DSinfo_TableName, sMpgColumnDSType);
                    }
                    _CountPositionTabelaTempStructure++;
                    // Size, precision and scale are parsed as integers here, so a value such as ""
                    // or "12,2" throws. The catch below then ends the loop, and the remaining
                    // columns are not mapped.
                    RENBELIXMapping.MappingColumns(ref stmCurr,
                                              _CountPositionTabelaTempStructure,
                                              sMpgColumn_Name,
                                              sMpgColumnDSType,
                                              sMpgColumn_DWType,
                                              int.Parse(sMpgColumn_Lgth),
                                              int.Parse(sMpgColumn_Prcs),
                                              int.Parse(sMpgColumn_Scle),
                                              sMpgColumn_Pkey,
                                              sMpgColumn_PKOrder);
                }
                RENBELIXMapping.DisplayInfoStructure(2, "");
            }
            catch (Exception ex)
            {
                // Any failure, from reading the schema to parsing a size, ends mapping for the
                // table with one error appended to the shared result, including the working
                // statement text.
                Default.ComandResult += "[DS ERROR : 01052." + DSToolkit.LineNumber().ToString() + ",ORACLE] The connection failed during the table mapping :" + Default.DSinfo_TableName + ".\r\ninvalid syntax or components. \r\n'" + stmCurr.Work_StatementTemp.ToString() + "'\r\n - " + ex.Message + "||\r\n";
            }
        }

        /// <summary>
        /// Utilizado para adaptar o padrão de tipos do Oracle.
        /// Função que retorna a estrutura de campos da tabela de origem(DSTable).
        /// </summary>
        /// <param name="stmCurr"></param>
        public static RENBELIX.Model.DsTable GetTableFromStatementOracle(EvveRo.RENBELIX.Model.DSStatement stmCurr)
        {
            RENBELIX.Model.DsTable dsTable = null;
            // GetDataTableFromStatement assigns this table only after a successful schema read. On
            // any failure it stays empty, and the loop below adds nothing.
            DataTable dtSchemaTable = new DataTable();

            RENBELIXOracleLoad.GetDataTableFromStatement(Default.DSUnBracket(stmCurr.vStatement_SQLStatement), ref dtSchemaTable, stmCurr.vStatement_DataSource_Key);

            // The result starts from the columns already listed on the statement; schema columns
            // are only added or substituted on top of it.
            dsTable = stmCurr.ConvertStmColListinTable();

            string MpgCl_Leng = "";
            string MpgColumn_DSType = string.Empty;
            string MpgCl_prcs = "0";
            string MpgCl_scle = "0";

            foreach (DataRow dr in dtSchemaTable.Rows)
            {
                // MpgColumn_DSType holds the trimmed column name from the schema row, not a type.
                MpgColumn_DSType = dr["ColumnName"].ToString().Trim();
                // Only schema columns with no same-named field (case-insensitive, compared in
                // bracketed form) are built. A column already listed keeps its existing
                // definition.
                if ((dsTable.fields.FirstOrDefault(f => Default.DSBracket(f.name.ToLower()) == Default.DSBracket(dr["ColumnName"].ToString().ToLower()))) == null)
                {
                    MpgCl_Leng = dr["ColumnSize"].ToString();
                    try
                    {
                        // Schema rows hold DBNull for precision or scale on non-numeric columns;
                        // ToString turns that into "", which is replaced by "0".
                        MpgCl_prcs = !string.IsNullOrEmpty(dr["NumericPrecision"].ToString()) ? dr["NumericPrecision"].ToString() : "0";
                        MpgCl_scle = !string.IsNullOrEmpty(dr["NumericScale"].ToString()) ? dr["NumericScale"].ToString() : "0";

                        // Length derivation, traced: precision 0 and scale 0 keeps ColumnSize, so
                        // a 50-character text column gives "50". Precision 10 with scale 0 gives
                        // "10". Precision 12 with scale 2 gives "12,2". Precision 0 with scale 2
                        // matches no branch and keeps ColumnSize from above.
                        if ((MpgCl_scle == "0") && (MpgCl_prcs == "0"))
                        {
                            MpgCl_Leng = !string.IsNullOrEmpty(dr["ColumnSize"].ToString()) ? dr["ColumnSize"].ToString() : "0";
                            ;

                        }
                        else
                        {
                            if ((!string.IsNullOrEmpty(MpgCl_prcs)) && (MpgCl_scle == "0"))
                            {
                                MpgCl_Leng = MpgCl_prcs;
                            }
                            else
                            {
                                if ((!string.IsNullOrEmpty(MpgCl_scle)) && (!string.IsNullOrEmpty(MpgCl_prcs))
                                    && (int.Parse(MpgCl_scle) > 0) && (int.Parse(MpgCl_prcs) > 0))
                                {
                                    MpgCl_Leng = MpgCl_prcs + "," + MpgCl_scle;
                                }
                            }
                        }

                        // ProviderType holds the OracleDbType value as a number, and its
                        // lowercased enum name becomes the source type; for example
                        // OracleDbType.Varchar2 gives "varchar2". An undefined number makes
                        // GetName return null and ToLower throw, which the catch logs for this
                        // column.
                        string MpgColumn_DSType_Ora = Enum.GetName(typeof(OracleDbType), int.Parse(dr["ProviderType"].ToString().Trim())).ToLower().Replace("system.", "").Trim();

                        Boolean flagDefault;

                        // type is evaluated before the later properties, and SetOracleTypeToDW may
                        // rewrite MpgCl_Leng, for example to "-1" for varchar(max). sourceType
                        // below reads that rewritten value.
                        RENBELIX.Model.DsField fds = new RENBELIX.Model.DsField
                        {
                            name = Default.DSValidColumn(MpgColumn_DSType),
                            type = SetOracleTypeToDW(ref MpgCl_Leng,
                                                             ref MpgCl_prcs,
                                                             ref MpgCl_scle, out flagDefault, MpgColumn_DSType_Ora),
                            isDefault = flagDefault,
                            precision = MpgCl_prcs,
                            scale = MpgCl_scle,
                            isNull = dr["AllowDBNull"].ToString().ToUpper().Equals("TRUE"),
                            isPk = dr["IsKey"].ToString().ToUpper().Equals("TRUE")
                        };
                        // size takes ColumnSize as text, or "0" when it is empty. MpgCl_Leng is
                        // used only when ColumnSize contains '('.
                        fds.size = dr["ColumnSize"].ToString().Contains('(') ? MpgCl_Leng : !string.IsNullOrEmpty(dr["ColumnSize"].ToString()) ? dr["ColumnSize"].ToString() : "0";
                        // sourceType appends the length unless GetTypeWithoutSize reports that the
                        // type takes none. For example, varchar2 with ColumnSize 300 becomes
                        // "varchar2(-1)", because SetOracleTypeToDW set the length to -1.
                        fds.sourceType = RENBELIXMapping.GetTypeWithoutSize(MpgColumn_DSType_Ora) ? MpgColumn_DSType_Ora : MpgColumn_DSType_Ora + (MpgCl_Leng != "" ? "(" + MpgCl_Leng + ")" : "");

                        // A key column replaces a listed field whose unbracketed lowercase name
                        // matches; any other column is appended.
                        if (fds.isPk && dsTable.fields.Exists(f => Default.DSLowerUnBracket(f.name).Equals(Default.DSLowerUnBracket(fds.name))))
                            dsTable.fields[dsTable.fields.FindIndex(f => Default.DSLowerUnBracket(f.name).Equals(Default.DSLowerUnBracket(fds.name)))] = fds;
                        else
                            dsTable.fields.Add(fds);
                    }
                    catch (Exception ex)
                    {
                        // The catch sits inside the loop and handles one schema row at a time,
                        // logging with exitprocesserror set.
                        Default.DSUtilLog("[DS ERROR ERL 137 - Oracle] " + Default.DSinfo_TableName + " - " + ex.Message + "\r\n\r\n" + stmCurr.vStatement_SQLStatement + "\r\n", "", Default.gAppCnstETLProdNam, debuglevel: 40, exitprocesserror: true, debugMode: Default.gAppFlagDebugMapping_on);
                    }
                }
            }

            return dsTable;
        }

        /// <summary>
        /// Reads the schema of the statement's result (statemnt) into dt.
        /// </summary>
        public static void GetDataTableFromStatement(string statemnt, ref DataTable dt, int DataSource_Key)
        {
            string s = string.Empty;

            try
            {
                using (OracleConnection sqlConn = new OracleConnection(RENBELIXMapping.GetStringConnect(DataSource_Key)))
                {
                    try
                    {
                        // A failed open records a user-facing message, clears
                        // Default.bDSMappedTable and returns, leaving dt as the caller passed it.
                        sqlConn.Open();
                    }
                    catch (Exception ex)
                    {
                        s = s + "[DS ERROR : 0306." + DSToolkit.LineNumber().ToString() + ",Oracle] " + Default.DSinfo_TableName + " - " + ex.Message + "\r\n";

                        Default.ComandResult += string.Format("||[DS ERROR: Oracle 0303,{0}] {1}: There was an error communicating with the data source ({2}). Check your credentials and try again. If this error persists, contact your data base administrator.{3}{4}- {5}",
                                                                 DSToolkit.LineNumber(),
                                                                 Default.DSinfo_TableName,
                                                                 Default.dicDataSource[DataSource_Key].vDataSource_Name,
                                                                 Default.gAppCstLineBreak,
                                                                 Default.gAppCstLineBreak,
                                                                 ex.Message);

                        Default.bDSMappedTable = false;
                        return;
                    }
                    //- LÓGICA DE OPERAÇÃO >= ---------------------------------------------------------------------------------------------
                    Default.DSCNTGetDSStCMD = Default.DSUnBracket(Default.DSCNTGetDSStCMD).Replace("{d'" + Default.DSinfo_DTCNT.Replace("T00:00:00", "") + "'}", "TO_DATE('" + Default.DSinfo_DTCNT.Replace("T00:00:00", "").Replace("/", "-").Replace("T", " ") + "','YYYY-MM-DD HH24:MI:SS')");
                    //- --------------------------------------------------------------------------------------------------------------------

                    OracleCommand sqlQuery = new OracleCommand(statemnt, sqlConn)
                    { CommandTimeout = 0 };
                    // Only statemnt is executed here; the rewrite of Default.DSCNTGetDSStCMD just
                    // above changes the shared command for later users, not this query. That
                    // rewrite takes an ODBC date escape {d'...'} built from DSinfo_DTCNT, minus
                    // any "T00:00:00" suffix. It swaps it for an Oracle TO_DATE call, with '/'
                    // turned into '-' and 'T' into a space.
                    Default.DSUtilLog(statemnt, "_", Default.gAppCnstETLProdNam, debuglevel: 0, debugMode: Default.gAppFlagDebugMapping_on);

                    // CommandBehavior.KeyInfo makes the provider add key information to the
                    // schema, which fills the IsKey column that GetTableFromStatementOracle reads.
                    // GetSchemaTable returns one row per result column, not data.
                    using (OracleDataReader reader = sqlQuery.ExecuteReader(CommandBehavior.KeyInfo))
                    {
                        dt = reader.GetSchemaTable();

                        reader.Dispose();
                        sqlQuery.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any later failure is logged with exitprocesserror and clears bDSMappedTable; dt
                // stays unassigned unless the schema had already been read.
                s = "[DS ERROR ERL 137 - Oracle] " + Default.DSinfo_TableName + " - " + ex.Message + "\r\n\r\n" + statemnt + "\r\n";

                Default.DSUtilLog(s, "", Default.gAppCnstETLProdNam, debuglevel: 40, exitprocesserror: true);

                Default.bDSMappedTable = false;
            }
        }

        private static void FillTargetTableOracleData(string statemnt, ref DataTable dt, int DataSource_Key, ref int DSBulkCopyConfirm)
        {
            try
            {
                using (OracleConnection sqlConn = new OracleConnection(RENBELIXMapping.GetStringConnect(DataSource_Key)))
                {
                    // An open failure is not handled separately: it falls to the catch below,
                    // which sets DSBulkCopyConfirm to -1.
                    sqlConn.Open();
                    //- LÓGICA DE OPERAÇÃO >= ---------------------------------------------------------------------------------------------
                    statemnt = Default.DSCNTGetDSStCMD = Default.DSUnBracket(Default.DSCNTGetDSStCMD).Replace("{d'" + Default.DSinfo_DTCNT.Replace("T00:00:00", "") + "'}", "TO_DATE('" + Default.DSinfo_DTCNT.Replace("T00:00:00", "").Replace("/", "-").Replace("T", " ") + "','YYYY-MM-DD HH24:MI:SS')");
                    //- --------------------------------------------------------------------------------------------------------------------

                    OracleCommand sqlQuery = new OracleCommand(statemnt, sqlConn)
                    { CommandTimeout = 0 };

                    // The statemnt argument was just overwritten with the rewritten shared
                    // command, so the rows come from Default.DSCNTGetDSStCMD rather than from the
                    // value the caller passed.
                    Default.DSUtilLog(statemnt, "_", Default.gAppCnstETLProdNam, debuglevel: 0, debugMode: Default.gAppFlagDebugMapping_on);

                    OracleDataAdapter dataAdapter = new OracleDataAdapter(sqlQuery);
                    // Fill adds the Oracle rows to dt, which already holds the warehouse target's
                    // columns. Result columns are matched to existing ones by name, and with the
                    // adapter's default settings any unmatched column is added to the table.
                    dataAdapter.Fill(dt);

                    dataAdapter.Dispose();
                    sqlQuery.Dispose();
                }
            }
            catch (Exception ex)
            {
                // A failure is logged, appended to ComandResult and turned into -1, so
                // ExecuteBulkCopy skips the bulk copy.
                string s = string.Format("[DS ERROR : 0311.{0}] {1} - {2}", DSToolkit.LineNumber(), Default.DSinfo_TableName, ex.Message) + "||\r\n";

                Default.DSUtilLog(s, "", Default.gAppCnstETLProdNam, debuglevel: 40, exitprocesserror: true);
                
                Default.ComandResult += s;

                DSBulkCopyConfirm = -1;
            }
        }

        /// <summary>
        /// LocalComandResult is passed by value; the caller sees only Default.ComandResult, the log
        /// and DSBulkCopyConfirm. DSBulkCopyConfirm must enter as DSWork_Load_NOTPROCESSED for any
        /// reading to happen.
        /// </summary>
        public static void ExecuteBulkCopy(ref EvveRo.RENBELIX.Model.DSStatement stmCurr, string LocalComandResult, ref int DSBulkCopyConfirm)
        {
            try
            {
                // Target query example: insert columns "ID,NAME" and target "tmp_CLIENT" give
                // "SELECT ID,NAME FROM tmp_CLIENT". It gives the DataTable the insert columns in
                // that order.
                string sqlTGT = "SELECT " + stmCurr.Work_LoadInsertColumns + " FROM " + Default.DSCNTOutTgtName;

                // Tabela Fisica Temporária LOCAL: Normalmente, a tabela temporária de dados da fonte de dados é salva na mesma instância do Banco de Dados que a área de trabalho.
                // No entanto, esta camada pode também implementar o uso da conexão no formato: Servername.Databasename.Schema
                //   Após o carregamento da TABELA REMOTA, os comandos de Bulkcopy vão do REMOTO para o LOCAL.
                // A conexão no WorkArea irá arquivar os dados temporários de carregamento de cada tabela da fonte de dados origem e executar operações no DW para
                // migrar os dados entre a área de carregamento temporária e a área de operações do DW.
                using (System.Data.SqlClient.SqlConnection dstSqlConn = new System.Data.SqlClient.SqlConnection(Default.sDataWarehouse_StringConnect))
                {
                    DataTable dstDT = new DataTable();

                    try
                    {
                        dstSqlConn.Open();

                        // As in the Google Sheets loader, a successful warehouse open marks the
                        // source as Connected. A failed one sets -1 without leaving the method.
                        if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status != DataSourceStatus.Connected)
                            Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.Connected;
                    }
                    catch (Exception ex)
                    {
                        LocalComandResult = LocalComandResult + "[DS ERROR : 0309.7409] " + Default.DSinfo_TableName + " - " + ex.Message + "\r\n" + Default.DSCNTMkTgSQLCMD + "||\r\n";

                        Default.ComandResult += LocalComandResult;

                        DSBulkCopyConfirm = -1;
                    }

                    #region Cancel Data Load - 16/11/2020, Moved Code
                    try
                    {
                        // A requested cancellation throws here and is turned into -1, which skips
                        // both reads and the copy.
                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                    }
                    catch (Exception) { DSBulkCopyConfirm = -1; }
                    #endregion

                    if (DSBulkCopyConfirm == (int)RENBELIXControlFlag.DSWork_Load_NOTPROCESSED)
                    {
                        Default.DSUtilLog("Command -> " + Default.DSCNTGetDSStCMD.ToString(), "_", Default.gAppCnstETLProdNam, debuglevel: 0, debugMode: Default.gAppFlagDebugMapping_on);

                        //1) FASE: LEITURA DO SQL
                        System.Data.SqlClient.SqlDataAdapter dstSqlConnAdapter = new System.Data.SqlClient.SqlDataAdapter(new System.Data.SqlClient.SqlCommand(sqlTGT, dstSqlConn)
                        { CommandTimeout = 0 });

                        // Starting from the target's columns matters because no ColumnMappings are
                        // set below. SqlBulkCopy then maps DataTable columns to the target by
                        // position, while the Oracle rows are filled into these columns by name.
                        dstSqlConnAdapter.Fill(dstDT);

                        // The unbracketed source command is passed, but FillTargetTableOracleData
                        // replaces it with the rewritten shared command before running it. A
                        // failure there sets the flag to -1.
                        RENBELIXOracleLoad.FillTargetTableOracleData(Default.DSUnBracket(Default.DSCNTGetDSStCMD), ref dstDT, stmCurr.vStatement_DataSource_Key, ref DSBulkCopyConfirm);

                        if (DSBulkCopyConfirm == (int)RENBELIXControlFlag.DSWork_Load_NOTPROCESSED)
                        {
                            //2) FASE: BULKCOPY LOAD
                            using (System.Data.SqlClient.SqlBulkCopy sqlDstBlkBulk = new System.Data.SqlClient.SqlBulkCopy(dstSqlConn))
                            {
                                sqlDstBlkBulk.DestinationTableName = Default.DSCNTOutTgtName;
                                sqlDstBlkBulk.BatchSize = Default.gAppCnstETL_Defaut_Lines_BatchSize;
                                // A timeout of 0 lets the bulk copy run with no time limit; rows
                                // go to the server in batches of the configured size.
                                sqlDstBlkBulk.BulkCopyTimeout = 0;


                                try
                                {
                                    sqlDstBlkBulk.WriteToServer(dstDT);
                                    DSBulkCopyConfirm = (int)RENBELIXControlFlag.DSWork_Load_SUCCESSFUL;

                                    Default.DSUtilLog("Command successfully!", "_", Default.gAppCnstETLProdNam, debuglevel: (int)GSOLogErrorWarningSeverity.SevInfo, debugMode: Default.gAppFlagDebugMapping_on);
                                }
                                catch (Exception ex)
                                {
                                    // Collation and locale errors are recognised by message text
                                    // in Portuguese or English and get an explanatory message; any
                                    // other error is tagged with DSToolkit.LineNumber().
                                    if ((ex.Message.Contains("O id '")) || (ex.Message.Contains("The locale id '")))
                                    {
                                        LocalComandResult = "[DS ERROR : 0311.7429,ORACLE] " + Default.DSinfo_TableName + " - Attention: Collate mismatch has occurred, and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field. \r\n" + ex.Message + "||\r\n";
                                    }
                                    else
                                    {
                                        LocalComandResult = string.Format("[DS ERROR : 0311.{0}] {1} - {2}", DSToolkit.LineNumber(), Default.DSinfo_TableName, ex.Message) + "||\r\n";
                                    }

                                    Default.ComandResult += LocalComandResult;
                                }
                                finally
                                {
                                    try
                                    {
                                        // The adapter and the bulk copy object are released with
                                        // any errors ignored, so a failure here cannot replace the
                                        // load result.
                                        dstSqlConnAdapter.Dispose();
                                    }
                                    catch { }

                                    try
                                    {
                                        sqlDstBlkBulk.Close();
                                    }
                                    catch { }

                                    try
                                    {
                                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                                    }
                                    catch (Exception) { DSBulkCopyConfirm = -1; }

                                    // Logged only when a bulk copy error left text while the flag
                                    // is still NOTPROCESSED. The outer finally repeats the test
                                    // with code 4306.
                                    if (LocalComandResult != "" && DSBulkCopyConfirm == (int)RENBELIXControlFlag.DSWork_Load_NOTPROCESSED)
                                    {
                                        Default.DSUtilLog(
                                                    header: "||[DS ERROR : 4304,ORACLE] " + Default.DSinfo_TableName + "\r\n" +
                                                            LocalComandResult + "\r\n" +
                                                            stmCurr.Work_LoadTempStructure + "\r\n" +
                                                            stmCurr.Work_LoadFinalStructureinDW,
                                                    description: "Statement temp :" + sqlTGT + " \r\n" +
                                                                  "Statement : " + Default.DSCNTGetDSStCMD + "\r\n" +
                                                                  "Sql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure + ")\r\n" +
                                                                  "               Data Warehouse(" + stmCurr.Work_LoadFinalStructureinDW + ") \r\n" +
                                                                  "               Transformation(" + stmCurr.Work_LoadTMP2FinalTransformations + ") ",
                                                    contextname: Default.gAppCnstETLProdNam, debuglevel: 40, exitprocesserror: true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Takes failures outside the inner handlers, such as the target query, and
                // replaces LocalComandResult using the same collation test.
                if ((ex.Message.Contains("O id '")) || (ex.Message.Contains("The locale id '")))
                {
                    LocalComandResult = "[DS ERROR : 0311.7429,ORACLE] " + Default.DSinfo_TableName + " - Attention: Collate mismatch has occurred, and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field. \r\n" + ex.Message + "||\r\n";
                }
                else
                {
                    LocalComandResult = string.Format("[DS ERROR : 0311.{0}] {1} - {2}", DSToolkit.LineNumber(), Default.DSinfo_TableName, ex.Message) + "||\r\n";
                }

                Default.ComandResult += LocalComandResult;
            }
            finally
            {
                #region Cancel Data Load - 16/11/2020, Moved Code
                try
                {
                    // Repeated cancellation check: a cancellation seen here sets -1 even after a
                    // successful write.
                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                }
                catch (Exception) { DSBulkCopyConfirm = -1; }
                #endregion

                if (LocalComandResult != "" && DSBulkCopyConfirm == (int)RENBELIXControlFlag.DSWork_Load_NOTPROCESSED)
                {
                    Default.DSUtilLog(
                                header: "||[DS ERROR : 4306,ORACLE] " + Default.DSinfo_TableName + "\r\n" +
                                        LocalComandResult + "\r\n" +
                                        stmCurr.Work_LoadTempStructure + "\r\n" +
                                        stmCurr.Work_LoadFinalStructureinDW,
                                description: "Statement : " + Default.DSCNTGetDSStCMD + "\r\n" +
                                              "Sql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure + ")\r\n" +
                                              "               Data Warehouse(" + stmCurr.Work_LoadFinalStructureinDW + ") \r\n" +
                                              "               Transformation(" + stmCurr.Work_LoadTMP2FinalTransformations + ") ",
                                contextname: Default.gAppCnstETLProdNam, debuglevel: 40, exitprocesserror: true);
                }
            }
        }

        /// <summary>
        /// Lógica utilizada para montar o filtro das cargas incrementais conforme o tipo do campo de controle da tabela.
        /// </summary>
        /// <returns></returns>
        public static void MountControls(ref EvveRo.RENBELIX.Model.DSStatement stmCurr)
        {
            // Wraps the shared source command so only rows whose control column is at or above the
            // last control value DSinfo_DTCNT are read, ordered by that column; <@CTLS_LSDT@>
            // stays in the command as a token. Cases are tested in order, so a type containing
            // DATE never reaches the numeric test. A type such as TIMESTAMP, which matches
            // neither, takes the quoted-string default.
            switch (Default.DSCNTGetSrcType.ToUpper())
            {
                case string dateType when dateType.Contains("DATE"):
                    // An empty control value is replaced by a fixed early date, so the TO_DATE
                    // filter below always has a value.
                    if (string.IsNullOrEmpty(Default.DSinfo_DTCNT)) Default.DSinfo_DTCNT = "1900-01-01";

                    // A midnight time part is removed and any remaining 'T' becomes a space, so a
                    // value carrying a real time keeps it for the TO_DATE mask.
                    Default.DSinfo_DTCNT = Default.DSinfo_DTCNT.Replace("T", " ").Replace(" 00:00:00", "").Replace("T00:00:00", "");

                    // For the command "SELECT * FROM SALES" the result is "SELECT * FROM (SELECT *
                    // FROM SALES) DSRESULT WHERE DSRESULT.<@CTLS_LSDT@> >=
                    // TO_DATE('<value>','YYYY-MM-DD HH24:MI:SS') ORDER by <@CTLS_LSDT@>".
                    Default.DSCNTGetDSStCMD = "SELECT * FROM (" + Default.DSCNTGetDSStCMD + ") DSRESULT WHERE " +
                                                  "DSRESULT.<@CTLS_LSDT@>" +
                                                  " >= TO_DATE('" + Default.DSinfo_DTCNT.Replace("/", "-").Replace("T", " ") + "','YYYY-MM-DD HH24:MI:SS') " +
                                              "ORDER by <@CTLS_LSDT@>";
                    break;
                case string intType when intType.Contains("BIT") || intType.Contains("FLOAT") || intType.Contains("MONEY") || intType.Contains("DECIMAL") || intType.Contains("INT"):
                    // Numeric control values start from 0 when empty and are inserted unquoted, so
                    // "150" gives ">= 150".
                    if (string.IsNullOrEmpty(Default.DSinfo_DTCNT)) Default.DSinfo_DTCNT = "0";

                    Default.DSCNTGetDSStCMD = "SELECT * FROM (" + Default.DSCNTGetDSStCMD + ") DSRESULT WHERE " +
                                                  " DSRESULT.<@CTLS_LSDT@>" +
                                                  " >= " + Default.DSinfo_DTCNT + ' ' +
                                              "ORDER by <@CTLS_LSDT@>";
                    break;
                default:
                    // Other types compare as text, with single quotes in the value doubled; a
                    // value AB'C is written as 'AB''C'.
                    Default.DSCNTGetDSStCMD = "SELECT * FROM (" + Default.DSCNTGetDSStCMD + ") DSRESULT WHERE " +
                                                  "DSRESULT.<@CTLS_LSDT@>" +
                                                  " >= '" + Default.DSinfo_DTCNT.Replace("'", "''") + "' " +
                                              "ORDER by <@CTLS_LSDT@>";
                    break;
            }
        }

        public delegate void DoException(string message);

        public delegate void DoPreview();

        public static void PreviewDataSource(string PVStatement, ref DataTable dt, DoPreview preview, DoException exception, int DataSource_Key)
        {
            // An empty connection string means nothing runs and neither callback is called.
            string connectionString = RENBELIXMapping.GetStringConnect(DataSource_Key);

            if (!string.IsNullOrEmpty(connectionString))
            {
                try
                {
                    using (OracleConnection sqlConn = new OracleConnection(connectionString))
                    {
                        OracleCommand sqlCommand = new OracleCommand(Default.DSUnBracket(PVStatement), sqlConn);
                        sqlCommand.CommandTimeout = 0;
                        using (OracleDataAdapter sqlDataAdapter = new OracleDataAdapter(sqlCommand))
                        {
                            // Fill(0, 100, dt) reads at most 100 rows, starting at the first
                            // record, into the caller's table; the adapter opens and closes the
                            // connection itself.
                            sqlDataAdapter.Fill(0, 100, dt);
                        }

                        // preview runs inside the try, so its own exceptions also reach the
                        // exception callback.
                        preview();
                    }
                }
                catch (Exception e)
                {
                    exception(e.Message);
                }
            }
        }


        /// <summary>
        /// Maps an Oracle type name to a SQL Server column type. sMpgColumn_Lgth may be rewritten
        /// to "-1" for max-sized types, and isDefault is true only for unrecognised types.
        /// </summary>
        public static string SetOracleTypeToDW(ref string sMpgColumn_Lgth, ref string sMpgColumn_Prcs, ref string sMpgColumn_Scle,
                                                out Boolean isDefault, string sMpgColumnDSType = "")
        {
            isDefault = false;

            string converted;

            // "system." and any "(...)" suffix are dropped before matching, so "VARCHAR2(50)" is
            // matched as "varchar2".
            var checktype = sMpgColumnDSType.ToLower().Replace("system.", "");

            if (checktype.Contains("("))
                checktype = checktype.Substring(0, checktype.IndexOf("("));

            switch (checktype)
            {
                case "boolean":
                case "bool":
                case "bit":
                    converted = "bit";
                    break;
                case "varchar2":
                case "varchar":
                case "nchar":
                case "char":
                    // Int64.Parse throws on an empty length or one containing a comma. Up to 255
                    // keeps the size, so 100 gives varchar(100); above that, 300 for example gives
                    // varchar(max) and length -1.
                    if (Int64.Parse(sMpgColumn_Lgth) > 255)
                    {
                        sMpgColumn_Lgth = "-1";
                        converted = "varchar(max)";
                    }
                    else
                    {
                        converted = "varchar(" + sMpgColumn_Lgth + ")";
                    }
                    break;
                case "date":
                // The when clause catches every name containing timestamp, such as timestampltz or
                // timestamptz.
                case var sMpgColumn_DS when sMpgColumn_DS.Contains("timestamp"):
                    converted = "datetime";
                    break;
                case "blob":
                case "bfile":
                    converted = "varbinary(max)";
                    sMpgColumn_Lgth = "-1";
                    break;
                case "clob":
                    sMpgColumn_Lgth = "-1";
                    converted = "varchar(max)";
                    break;
                case "real":
                case "float":
                    converted = "float";
                    break;
                case "long raw":
                case "longraw":
                case "float4":
                    converted = "image";
                    break;
                case "double":
                case "double precision":
                    converted = "float";
                    break;
                case "int":
                case "int16":
                case "int32":
                case "int64":
                case "number":
                    // A length carrying a scale, such as "12,2", becomes numeric(12,2). Otherwise
                    // more than 10 digits gives bigint and 10 or fewer gives int, so 11 gives
                    // bigint and 9 gives int.
                    if (sMpgColumn_Lgth.Contains(','))
                        converted = "numeric(" + sMpgColumn_Lgth + ")";
                    else
                        converted = Int64.Parse(sMpgColumn_Lgth) > 10 ? "bigint" : "int";
                    break;
                case "numeric":
                    // Convert.ToInt16 turns a null scale into 0 and throws on a non-numeric one.
                    // Scale 2 with precision 12 gives numeric(12,2); scale 0 gives numeric(12).
                    if (Convert.ToInt16(sMpgColumn_Scle) > 0)
                        converted = "numeric(" + sMpgColumn_Prcs + "," + sMpgColumn_Scle + ")";
                    else
                        converted = "numeric(" + sMpgColumn_Prcs + ")";
                    break;
                case "decimal":
                    if (Convert.ToInt16(sMpgColumn_Scle) > 0)
                        converted = "decimal(" + sMpgColumn_Prcs + "," + sMpgColumn_Scle + ")";
                    else
                        converted = "decimal(" + sMpgColumn_Prcs + ")";
                    break;
                case "rowid":
                    converted = "char(18)";
                    break;
                default:
                    // Unrecognised types fall back to varchar(max) with length -1 and set
                    // isDefault, which NCreateMappingColumns reports as a warning.
                    sMpgColumn_Lgth = "-1";
                    converted = "varchar(max)";
                    isDefault = true;
                    break;
            }
            return converted;
        }
    }
}
