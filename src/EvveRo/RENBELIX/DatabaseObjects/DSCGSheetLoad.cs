/*
 * Copies one Google Sheets table into a SQL Server warehouse staging table, and fills a preview
 * grid from a sheet range. ExecuteBulkCopy opens the warehouse connection, checks the shared
 * cancellation token, reads the sheet into a DataTable through DSCGSheetMetaData.GetGSheetLoad and
 * writes it with SqlBulkCopy into Default.DSCNTOutTgtName. The outcome travels back in the ref
 * DSBulkCopyConfirm flag: the load runs only while it equals DSWork_Load_NOTPROCESSED, success
 * sets DSWork_Load_SUCCESSFUL, and a failed open or a cancellation sets -1. Error text is appended
 * to the shared Default.ComandResult. PreviewDataSource reports through caller-supplied callbacks
 * instead of throwing.
 */
using EvveRo.RENBELIX.Model;
using Google.Apis.Sheets.v4.Data;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    /// <summary>
    /// COMANDOS MAIS UTILIZADOS PARA EXTRAÇÃO DE DADOS - Objetos da EXT (EXTRACTION DATA)
    /// </summary>
    public static class DSCGSheetLoad
    {
        /// <summary>
        /// LocalComandResult is a by-value string, so messages built here reach the caller only
        /// through Default.ComandResult and the log, never through this parameter.
        /// </summary>
        public static void ExecuteBulkCopy(ref EvveRo.RENBELIX.Model.DSStatement stmCurr, string LocalComandResult, string LoadName, ref int DSBulkCopyConfirm)
        {
            try
            {
                // Tabela Fisica Temporária LOCAL: Normalmente, a tabela temporária de dados da fonte de dados é salva na mesma instância do Banco de Dados que a área de trabalho.
                // No entanto, esta camada pode também implementar o uso da conexão no formato: Servername.Databasename.Schema
                //   Após o carregamento da TABELA REMOTA, os comandos de Bulkcopy vão do REMOTO para o LOCAL.
                // A conexão no WorkArea irá arquivar os dados temporários de carregamento de cada tabela da fonte de dados origem e executar operações no DW para
                // migrar os dados entre a área de carregamento temporária e a área de operações do DW.
                using (SqlConnection dstSqlConn = new SqlConnection(Default.sDataWarehouse_StringConnect))
                {
                    try
                    {
                        dstSqlConn.Open();

                        // Opening the warehouse connection is what flags the statement's data
                        // source as Connected in the shared Default.dicDataSource dictionary.
                        if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status != DataSourceStatus.Connected)
                            Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.Connected;
                    }
                    catch (Exception ex)
                    {
                        // A failed open does not leave the method: the text is recorded and the
                        // flag goes to -1. The guard below then skips the sheet read and the bulk
                        // copy.
                        LocalComandResult = LocalComandResult + "[DS ERROR : 0307.7407] " + Default.DSinfo_TableName + " - " + ex.Message + Default.gAppCstLineSkip + Default.gAppCstLineSkip + Default.DSCNTMkTgSQLCMD + Default.gAppCstLineSkip;

                        Default.ComandResult += LocalComandResult;

                        DSBulkCopyConfirm = -1;
                    }

                    #region Cancel Data Load - 16/11/2020, Move Code
                    try
                    {
                        // ThrowIfCancellationRequested throws OperationCanceledException once
                        // cancellation has been requested. Catching it and setting -1 is how a
                        // cancelled run skips the load.
                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                    }
                    catch (Exception) { DSBulkCopyConfirm = -1; }
                    #endregion

                    if (DSBulkCopyConfirm == (int)RENBELIXControlFlag.DSWork_Load_NOTPROCESSED)
                    {
                        Default.DSUtilLog("Command -> " + Default.DSCNTGetDSStCMD.ToString(), "_", Default.gAppCnstETLProdNam, debuglevel: 0, debugMode: Default.gAppFlagDebugMapping_on);

                        string strTableName = Default.DSUnBracket(stmCurr.vStatement_DsTableName);

                        //2) FASE: LEITURA DO GSTABLE PARA MIGRAÇÃO
                        DataTable dt = DSCGSheetMetaData.GetGSheetLoad(Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_GSpredsheetID, strTableName, stmCurr);

                        if (DSBulkCopyConfirm == (int)RENBELIXControlFlag.DSWork_Load_NOTPROCESSED)
                        {
                            //3) FASE: BULKCOPY LOAD
                            using (SqlBulkCopy sqlDstBlkBulk = new SqlBulkCopy(dstSqlConn))
                            {
                                sqlDstBlkBulk.DestinationTableName = Default.DSCNTOutTgtName;
                                sqlDstBlkBulk.BatchSize = Default.gAppCnstETL_Defaut_Lines_BatchSize;
                                // A BulkCopyTimeout of 0 means SqlBulkCopy waits with no time
                                // limit, so a large sheet is not cut off; rows are sent in batches
                                // of the configured size.
                                sqlDstBlkBulk.BulkCopyTimeout = 0;

                                try
                                {
                                    // No ColumnMappings are set, so WriteToServer matches the
                                    // DataTable's columns to the target table by position. The
                                    // sheet's column order must therefore match the staging table.
                                    sqlDstBlkBulk.WriteToServer(dt);
                                    DSBulkCopyConfirm = (int)RENBELIXControlFlag.DSWork_Load_SUCCESSFUL;

                                    Default.DSUtilLog("Command successfully!", "_", Default.gAppCnstETLProdNam, debuglevel: (int)GSOLogErrorWarningSeverity.SevInfo, debugMode: Default.gAppFlagDebugMapping_on);
                                }
                                catch (Exception ex)
                                {
                                    // Collation and locale failures are recognised by their
                                    // message text, in Portuguese or English. They get a message
                                    // telling the user to set the collation per field in the SQL
                                    // statement.
                                    if ((ex.Message.Contains("O id '")) || (ex.Message.Contains("The locale id '")))
                                    {
                                        LocalComandResult = "[DS ERROR : 0311.7426,GSheet] " + Default.DSinfo_TableName + "  - Attention: Collate mismatch has occurred, and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field. " + Default.gAppCstLineSkip + ex.Message + Default.gAppCstLineSkip;
                                    }
                                    else
                                    {
                                        LocalComandResult = string.Format("[DS ERROR : 0311.{0}] {1} - {2}", DSToolkit.LineNumber(), Default.DSinfo_TableName, ex.Message) + Default.gAppCstLineSkip;
                                    }

                                    Default.ComandResult += LocalComandResult;
                                }
                                finally
                                {
                                    try
                                    {
                                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                                    }
                                    catch (Exception) { DSBulkCopyConfirm = -1; }

                                    // After a bulk copy failure the flag is still NOTPROCESSED and
                                    // the error text is set, so this branch logs it as a severe
                                    // error with exitprocesserror set. A cancellation has already
                                    // moved the flag to -1 and skips the log. The outer finally
                                    // runs the same test again with code 4306.
                                    if (LocalComandResult != "" && DSBulkCopyConfirm == (int)RENBELIXControlFlag.DSWork_Load_NOTPROCESSED)
                                    {
                                        Default.DSUtilLog(
                                                    header: "[DS ERROR : 4304,GSheet] " + Default.DSinfo_TableName + "\r\n\t\t\t\t\t\t\t\t\t\t" +
                                                            LocalComandResult + "\r\n\t\t\t\t\t\t\t\t\t\t" +
                                                            stmCurr.Work_LoadTempStructure + "\r\n\t\t\t\t\t\t\t\t\t\t" +
                                                            stmCurr.Work_LoadFinalStructureinDW,
                                                    description: "Statement : " + Default.DSCNTGetDSStCMD + "\r\n\t\t\t\t\t\t\t\t\t\t" +
                                                                  "Sql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure + ")\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t" +
                                                                  "   Data Warehouse (" + stmCurr.Work_LoadFinalStructureinDW + ") \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t" +
                                                                  "   Transformation (" + stmCurr.Work_LoadTMP2FinalTransformations + ") ",
                                                    contextname: Default.gAppCnstETLProdNam, debuglevel: 40, exitprocesserror: true, debugMode: Default.gAppFlagDebugLevel_on);
                                    }
                                }
                            }
                        }
                    }
                }

                return;
            }
            catch (Exception ex)
            {
                // The outer catch takes anything thrown outside the inner handlers, such as a
                // failure in GetGSheetLoad. It replaces LocalComandResult rather than appending to
                // it, and uses the same collation test as the inner catch.
                if ((ex.Message.Contains("O id '")) || (ex.Message.Contains("The locale id '")))
                {
                    LocalComandResult = "[DS ERROR : 0311.7426,GSheet] " + Default.DSinfo_TableName + "  - Attention: Collate mismatch has occurred, and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field. " + Default.gAppCstLineSkip + ex.Message + Default.gAppCstLineSkip;
                }
                else
                {
                    LocalComandResult = string.Format("[DS ERROR : 0311.{0}] {1} - {2}", DSToolkit.LineNumber(), Default.DSinfo_TableName, ex.Message) + Default.gAppCstLineSkip;
                }

                Default.ComandResult += LocalComandResult;
            }
            finally
            {
                #region Cancel Data Load - 16/11/2020, Moved Code
                try
                {
                    // The cancellation check is repeated here, so a cancellation arriving during
                    // or after the copy still ends with the flag at -1, even after a successful
                    // write.
                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                }
                catch (Exception) { DSBulkCopyConfirm = -1; }

                if (LocalComandResult != "" && DSBulkCopyConfirm == (int)RENBELIXControlFlag.DSWork_Load_NOTPROCESSED)
                {
                    Default.DSUtilLog(
                                header: "[DS ERROR : 4306,GSheet]  " + Default.DSinfo_TableName + "\r\n\t\t\t\t\t" +
                                        LocalComandResult + "\r\n\t\t\t\t\t" +
                                        stmCurr.Work_LoadTempStructure + "\r\n\t\t\t\t\t" +
                                        stmCurr.Work_LoadFinalStructureinDW,
                                description: "Statement : " + Default.DSCNTGetDSStCMD + "\r\n\t\t\t\t\t" +
                                              "Sql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure + ")\r\n\t\t\t\t\t\t\t\t" +
                                              "   Data Warehouse (" + stmCurr.Work_LoadFinalStructureinDW + ") \r\n\t\t\t\t\t\t\t\t" +
                                              "   Transformation (" + stmCurr.Work_LoadTMP2FinalTransformations + ") ",
                                contextname: Default.gAppCnstETLProdNam, debuglevel: 40, exitprocesserror: true, debugMode: Default.gAppFlagDebugLevel_on);
                }
                #endregion
            }
        }

        /// <summary>
        /// Callback types for PreviewDataSource: DoException receives the exception message, and
        /// DoPreview signals that the table has been filled.
        /// </summary>
        public delegate void DoException(string message);

        public delegate void DoPreview();

        /// <summary>
        /// Does nothing, and calls neither callback, when spredsheetId is null or empty. On success
        /// the caller's dt is replaced.
        /// </summary>
        public static void PreviewDataSource(string spredsheetId, string InsTablename, ref DataTable dt, DoPreview preview, DoException exception, EvveRo.RENBELIX.Model.DSStatement stmCurr)
        {
            if (!string.IsNullOrEmpty(spredsheetId))
            {
                try
                {
                    DSCGSheetMetaData.AssembleSpredsheetIdAndRange(spredsheetId, out spredsheetId, out string range);

                    // Without an explicit "A1:..." range, the preview reads the sheet named
                    // InsTablename over A1:100. The range is rejoined to the id with '|'.
                    if (!range.Contains(":"))
                    {
                        // For example, with InsTablename "Sales" the id passed on becomes the bare
                        // id, then '|', then "Sales!A1:100".
                        range = InsTablename + "!A1:100";
                    }
                    spredsheetId = spredsheetId + '|' + range;

                    Spreadsheet spreadsheet = DSCGSheetMetaData.GetConnectionGSheetPreview(spredsheetId, InsTablename);

                    // A null spreadsheet is turned into an exception, so the caller hears of it
                    // through the exception callback.
                    if (spreadsheet == null)
                        throw new Exception("This spreedsheet's connection didn't return any data or structure, review the Datasource parameters for Google Sheets.");

                    dt = DSCGSheetMetaData.FillDataTableFromGoogleSheets(InsTablename, ref spreadsheet, stmCurr);

                    // preview runs inside the try, so an exception thrown by the callback itself
                    // is also reported through exception.
                    preview();
                }
                catch (Exception e)
                {
                    exception(e.Message);
                }
            }
        }
    }
}
