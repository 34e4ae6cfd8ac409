/*
 * Builds and caches table-and-field metadata (GenericRoot) for each registered data source in the
 * shared Default.metadataObj dictionary, and reads a source only when the cached entry lacks the
 * requested table or its fields. The Load entry points look each key up in Default.dicDataSource
 * and pass it to MountGenericRoot, or to the Google Sheets variant; both start from
 * InstantiateGenRoot, which returns the cached root or a new one. Inside MountGenericRoot, the
 * local BuildMetadata chooses between a table-list read, a statement-driven read
 * (InvokeMappingFromStm, then SetloadStart and NMappingTable), and a full read for the requested
 * table. Connection failures are logged and written to Default.ComandResult with a "||" prefix,
 * and that prefix makes later MountGenericRoot calls return at once. The instance members cancel
 * or run the shared background refresh, map OData type names to SQL column types, and build HTTP
 * requests that carry an encoded Authorization header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Net;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using EvveRo.RENBELIX.Model;
using static EvveRo.RENBELIX.DatabaseObjects.RENBELIXMapping;
using EvveRo.RENBELIX.DatabaseObjects;
using System.Windows.Forms;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// Mixes static metadata-mounting helpers, which work only through static Default state, with
    /// instance members for cancellation, refresh and OData requests.
    /// </summary>
    public class DSControlMetaData
    {

        /// <summary>
        /// Return values are discarded, so the only effects are the writes to Default.metadataObj
        /// and Default.dicDataSource; keys that are not registered in Default.dicDataSource are
        /// skipped without notice.
        /// </summary>
        public static void LoadMetadataObject(bool justTables, string tableName, params int[] pkCurrent)
        {
            // One progress string is shared across every key in the loop and is dropped when the
            // method returns.
            String lProcessing = String.Empty;
            foreach (int i in pkCurrent)
            {
                if (Default.dicDataSource.ContainsKey(i))
                {
                    DSDatasource v_DSD = Default.dicDataSource[i];
                    DSControlMetaData.MountGenericRoot(ref lProcessing, v_DSD, justTables, tableName);
                }
            }
        }
        /// <summary>
        /// Same loop as LoadMetadataObject, but each source goes through the Google Sheets path
        /// regardless of its declared type.
        /// </summary>
        public static void LoadGSheetMetadataObject(bool justTables, string tableName, params int[] pkCurrent)
        {
            String lProcessing = String.Empty;
            foreach (int i in pkCurrent)
            {
                if (Default.dicDataSource.ContainsKey(i))
                {
                    DSDatasource v_DSD = Default.dicDataSource[i];
                    DSControlMetaData.MountGenericRoot4GSheet(justTables, ref lProcessing, v_DSD, tableName);
                }
            }
        }
        /// <summary>
        /// Returns the cached or freshly read root; the cache entry is changed only when a read is
        /// needed and the source is not already fully mapped or a specific table is asked for.
        /// </summary>
        public static GenericRoot MountGenericRoot4GSheet(bool justTables, ref string lProcessing, DSDatasource dsd, string tableName, bool forceSendRoot = false)
        {
            GenericRoot root = DSControlMetaData.InstantiateGenRoot(dsd);
            // On a dictionary, FirstOrDefault yields a default pair when nothing matches, so tbl
            // is null when the table is not cached.
            var tbl = root.tables.FirstOrDefault(t => t.Key == tableName).Value;

            // When serialized metadata exists and the table is already cached, the root is rebuilt
            // from JSON and read back from Default.metadataObj, so the key must be present there
            // after JsonToDSRoot.
            if (!string.IsNullOrEmpty(dsd.vDataSource_DictionaryMetadada) && tbl != null)
            { 
                dsd.JsonToDSRoot();
                root = Default.metadataObj[dsd.vDataSource_Key];
            }


            // Reads from the sheet when the table is missing, or when a named table is cached
            // without fields. Example: "Sales" cached with 0 fields triggers a read, while "" with
            // no cached "" entry also gives tbl null and triggers one.
            if (tbl == null || (tableName != "" && tbl.fields.Count == 0))
            {

                dsd.vDataSource_StringConnection = DSToolkit.MountStringConnection(dsd);
                if (!string.IsNullOrEmpty(dsd.vDataSource_StringConnection))
                {
                    // A source whose cached tables all have fields is skipped unless a specific
                    // table name is passed.
                    if (!DSControlMetaData.CheckIfDataSourceIsMapped(dsd.vDataSource_Key) || tableName != "")
                    {
                        try
                        {
                            root.ConnString = dsd.vDataSource_StringConnection;

                            lProcessing += "/n Starting Google Sheets datasource connection...";
                            // A table-list read is not persisted; only the full read for a table
                            // is written back through DSRootToJson.
                            if (justTables)
                                root = DSCGSheetMetaData.GetGSheetTablesMetaData(root);
                            else
                            {
                                root = DSCGSheetMetaData.GetGSheetMetaData(root, tableName);
                                dsd.DSRootToJson(root, forceSendRoot);
                            }

                        }
                        catch (Exception e)
                        {
                            // Failures are only logged here, so the merge below still runs with
                            // whatever root holds at this point.
                            Default.DSUtilLog("[DS ERROR: 7770]- " + e.Message, Default.GetExceptionInformation(e).ToString(), Default.gAppCnstETLProdNam, (int)TypeLogSeverity.MESSAGE, false, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive);
                        }
                        // Only the entry matching tableName is copied into an existing cache
                        // entry; with an empty tableName nothing is merged into it.
                        if (Default.metadataObj.ContainsKey(dsd.vDataSource_Key))
                        {
                            try
                            {
                                foreach (var key in root.tables.Keys)
                                {
                                    if (key == tableName)
                                    {
                                        if (Default.metadataObj[dsd.vDataSource_Key].tables.ContainsKey(key))
                                            Default.metadataObj[dsd.vDataSource_Key].tables[key] = root.tables[key];
                                        else
                                            Default.metadataObj[dsd.vDataSource_Key].tables.Add(key, root.tables[key]);
                                    }
                                    
                                }
                            }
                            catch (Exception)
                            {
                                // If the merge throws, the whole cached root for this source is
                                // replaced by the local one.
                                Default.metadataObj[dsd.vDataSource_Key] = root;
                            }

                        }
                        else
                        {
                            // First mount for this source: the whole root becomes the cache entry.
                            Default.metadataObj.Add(dsd.vDataSource_Key, root);
                        }
                    }

                    // Stores dsd back so the connection string built above stays with the
                    // registered source.
                    Default.dicDataSource[dsd.vDataSource_Key] = dsd;
                }
            }

            return root;
        }
        /// <summary>
        /// Reads metadata for one source by its type and merges it into Default.metadataObj; on
        /// success, and also when the guards skip the read, the root is persisted through
        /// DSRootToJson.
        /// </summary>
        public static GenericRoot MountGenericRoot(ref string lProcessing, DSDatasource dsd, bool justTables, string tableName, bool forceSendRoot = false)
        {

            string l = "";
            var tableWithoutSchema = string.Empty;

            DSStatement stmCurr = null;
            GenericRoot root = DSControlMetaData.InstantiateGenRoot(dsd);

            // A recorded error (text starting with "||") stops every mount until
            // Default.ComandResult is cleared elsewhere; the cached or new root is returned
            // untouched.
            if (Default.ComandResult.Contains("||"))
                return root;

            // The task progress values are saved here and restored before the normal return, so
            // metadata reads do not change them.
            var maxDSLine = Default.DSTskEvTbLine;
            var maxDSLineCp = Default.DSTskEvCpLine;
            var maxDSLtitle = Default.DSTskTitleInf;

            var tbl = root.tables.FirstOrDefault(t => t.Key == tableName).Value;
            // Besides the GSheet conditions, a cached table without a statement also forces a
            // read.
            if (tbl == null || (tableName != "" && tbl.fields.Count == 0) || tbl.statement == null)
            {
                Default.DSUtilLog($"              Trying to recover Root from source {dsd.vDataSource_Name}({dsd.vDataSource_Key}) - MountGenericRoot", "", Default.gAppCnstETLProdNam, (int)TypeLogSeverity.SIGNAL, false, Default.gAppFlagDebugLevel_on, false);

                dsd.vDataSource_StringConnection = DSToolkit.MountStringConnection(dsd);
                // These unbraced ifs cover only the following block, so DSRootToJson and the
                // dicDataSource write below still run when a guard fails. Sources marked
                // Unavailable are not read again, and a GSHEET source can pass with only a
                // spreadsheet ID.
                if (!Default.ComandResult.Contains("||") && dsd.vDataSource_Status != DataSourceStatus.Unavailable)
                    if (!String.IsNullOrEmpty(dsd.vDataSource_StringConnection) || !String.IsNullOrEmpty(dsd.vDataSource_GSpredsheetID))

                        if (!DSControlMetaData.CheckIfDataSourceIsMapped(dsd.vDataSource_Key) || tableName != "")
                        {
                            if (!justTables)
                            {
                                // Default.dicDataSource must contain dsd's key here. The schema
                                // prefix is removed from the table name, for example "dbo.Sales"
                                // with schema "dbo" becomes "Sales", and that name is used to find
                                // the statement.
                                l = Default.WhatismySchemaName(Default.dicDataSource[dsd.vDataSource_Key].vDataSource_Schema);
                                if (tableName != "")
                                    tableWithoutSchema = tableName.Replace(l + ".", "");
                                // No matching statement gives a default pair whose Value is null,
                                // so stmCurr stays null and BuildMetadata falls back to the full
                                // read.
                                stmCurr = Default.dicStatement.Where(t => t.Value.vStatement_Name_Statement == tableWithoutSchema && t.Value.vStatement_DataSource_Key == dsd.vDataSource_Key).FirstOrDefault().Value;
                            }
                            // Every typed branch except ODATA sets the connection string on the
                            // root and passes a table-list reader and a full reader to
                            // BuildMetadata, which picks one.
                            switch ((DataSource_Type)dsd.vDataSource_TypeID)
                            {
                                case DataSource_Type.MSSQL:
                                    try
                                    {
                                        root.ConnString = dsd.vDataSource_StringConnection;

                                        lProcessing += "/n Starting MS SQL Server datasource connection...";


                                        // The lambdas assign the captured root, so the result of
                                        // the chosen reader replaces the local root.
                                        BuildMetadata(() => root = RENBELIXSqlServerMetaData.GetSQLServerTablesMetaData(root), () => root = RENBELIXSqlServerMetaData.GetSQLServerMetaDataLight(root, tableName));
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        // A cancellation only notes the event in the progress
                                        // text; it sets no error, so the source is still marked
                                        // Connected below.
                                        lProcessing += "/n Process cancelled!";
                                    }
                                    catch (Exception e)
                                    {
                                        Default.DSUtilLog("[DS ERROR: 7770]- " + e.Message, Default.GetExceptionInformation(e).ToString(), Default.gAppCnstETLProdNam, (int)TypeLogSeverity.MESSAGE, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive);
                                        // The "||" prefix stops later mounts; the text carries a
                                        // line number taken from DSToolkit.LineNumber.
                                        Default.ComandResult = $"||DS Error Datasource[7775,{DSToolkit.LineNumber()}] The connection attempt to source {dsd.vDataSource_Name} failed, check its availability.{e.Message}";

                                    }
                                    break;

                                case DataSource_Type.ODBC:
                                    try
                                    {
                                        root.ConnString = dsd.vDataSource_StringConnection;

                                        lProcessing += "/n Starting ODBC datasource connection...";

                                        BuildMetadata(() => root = RENBELIXOdbcMetaData.GetOdbcTablesMetaData(root), () => root = RENBELIXOdbcMetaData.GetOdbcMetaData(root, tableName));
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        lProcessing += "/n Process cancelled!";
                                    }
                                    catch (Exception e)
                                    {
                                        Default.DSUtilLog("[DS ERROR: 7771]- " + e.Message, Default.GetExceptionInformation(e).ToString(), Default.gAppCnstETLProdNam, (int)TypeLogSeverity.MESSAGE, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive);
                                        Default.ComandResult = $"||DS Error Datasource[7775,{DSToolkit.LineNumber()}] The connection attempt to source {dsd.vDataSource_Name} failed, check its availability.\r\n{e.Message}";
                                    }
                                    break;

                                case DataSource_Type.ODATA:
                                    // Credentials are joined as trimmed "user:password" and passed
                                    // to the OData metadata reader together with the configured
                                    // schema.
                                    string securedOdataInfo = dsd.vDataSource_Username.Trim() + ":" + dsd.vDataSource_Password.Trim();
                                    string oData_Schema = dsd.vDataSource_OSchema;
                                    try
                                    {
                                        // The OData reader is pointed at the service's "$metadata"
                                        // document, not at the service root.
                                        root.ConnString = dsd.vDataSource_StringConnection + "/$metadata";

                                        lProcessing += "/n Starting oData datasource connection...";

                                        // The OData branch does not use BuildMetadata and never
                                        // checks justTables. A known statement with a cached,
                                        // field-less table takes the statement path; every other
                                        // case reads the full OData metadata.
                                        if (stmCurr != null)
                                        {
                                            if (!string.IsNullOrEmpty(tableName) && tbl != null && tbl.fields.Count == 0)
                                            {
                                                InvokeMappingFromStm(ref dsd, ref stmCurr, true);
                                                // This call passes a fixed 2 where the other types
                                                // pass dsd.vDataSource_TypeID.
                                                root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, 2);
                                            }
                                            else
                                                root = DSCODataMetaData.GetODataMetaData(securedOdataInfo, oData_Schema, root);
                                        }
                                        else
                                            root = DSCODataMetaData.GetODataMetaData(securedOdataInfo, oData_Schema, root);
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        lProcessing += "/n Process cancelled!";
                                    }
                                    catch (Exception e)
                                    {
                                        Default.DSUtilLog("[DS ERROR: 7772]- " + e.Message, Default.GetExceptionInformation(e).ToString(), Default.gAppCnstETLProdNam, (int)TypeLogSeverity.MESSAGE, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive);
                                        Default.ComandResult = $"||DS Error Datasource[7775,{DSToolkit.LineNumber()}] The connection attempt to source {dsd.vDataSource_Name} failed, check its availability.\r\n{e.Message}";
                                    }
                                    break;

                                case DataSource_Type.EXCEL:
                                    try
                                    {
                                        root.ConnString = dsd.vDataSource_StringConnection;

                                        lProcessing += "/n Starting Excel datasource connection...";

                                        // Excel is read with the shared CSV/Excel spreadsheet
                                        // helpers.
                                        BuildMetadata(() => root = RENBELIXSpreadsheetMetadata.GetCsvExcelTablesMetaData(root), () => root = RENBELIXSpreadsheetMetadata.GetCsvExcelMetaData(root, tableName));
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        lProcessing += "/n Process cancelled!";
                                    }
                                    catch (Exception e)
                                    {
                                        Default.DSUtilLog("[DS ERROR: 7773]- " + e.Message, Default.GetExceptionInformation(e).ToString(), Default.gAppCnstETLProdNam, (int)TypeLogSeverity.MESSAGE, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive);
                                        Default.ComandResult = $"||DS Error Datasource[7775,{DSToolkit.LineNumber()}] The connection attempt to source {dsd.vDataSource_Name} failed, check its availability.\r\n{e.Message}";
                                    }
                                    break;

                                case DataSource_Type.CSV:
                                    try
                                    {
                                        root.ConnString = dsd.vDataSource_StringConnection;

                                        lProcessing += "/n Starting CSV datasource connection...";

                                        BuildMetadata(() => root = RENBELIXCsvTextMetadata.GetCsvTablesMetaData(root), () => root = RENBELIXCsvTextMetadata.GetCsvMetaData(root, tableName));
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        lProcessing += "/n Process cancelled!";
                                    }
                                    catch (Exception e)
                                    {
                                        Default.DSUtilLog("[DS ERROR: 7774]- " + e.Message, Default.GetExceptionInformation(e).ToString(), Default.gAppCnstETLProdNam, (int)TypeLogSeverity.MESSAGE, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive);
                                        Default.ComandResult = $"||DS Error Datasource[7775,{DSToolkit.LineNumber()}] The connection attempt to source {dsd.vDataSource_Name} failed, check its availability.\r\n{e.Message}";
                                    }
                                    break;

                                case DataSource_Type.ACCESS:
                                    try
                                    {
                                        root.ConnString = dsd.vDataSource_StringConnection;

                                        lProcessing += "/n Starting Access datasource connection...";

                                        // Access uses the same spreadsheet helpers as Excel.
                                        BuildMetadata(() => root = RENBELIXSpreadsheetMetadata.GetCsvExcelTablesMetaData(root), () => root = RENBELIXSpreadsheetMetadata.GetCsvExcelMetaData(root, tableName));
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        lProcessing += "/n Process cancelled!";
                                    }
                                    catch (Exception e)
                                    {
                                        Default.DSUtilLog("[DS ERROR: 7775]- " + e.Message, Default.GetExceptionInformation(e).ToString(), Default.gAppCnstETLProdNam, (int)TypeLogSeverity.MESSAGE, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive);
                                        Default.ComandResult = $"||DS Error Datasource[7775,{DSToolkit.LineNumber()}] The connection attempt to source {dsd.vDataSource_Name} failed, check its availability.\r\n{e.Message}";
                                    }
                                    break;

                                case DataSource_Type.POSTGRES:
                                    try
                                    {
                                        root.ConnString = dsd.vDataSource_StringConnection;

                                        lProcessing += "/n Starting PostgreSQL datasource connection...";

                                        BuildMetadata(() => root = RENBELIXPostgresMetaData.GetPostgresTablesMetaData(root), () => root = RENBELIXPostgresMetaData.GetPostgresMetaData(root, tableName));
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        lProcessing += "/n Process cancelled!";
                                    }
                                    catch (Exception e)
                                    {
                                        Default.DSUtilLog("[DS ERROR: 7776]- " + e.Message, Default.GetExceptionInformation(e).ToString(), Default.gAppCnstETLProdNam, (int)TypeLogSeverity.MESSAGE, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive);
                                        Default.ComandResult = $"||DS Error Datasource[7775,{DSToolkit.LineNumber()}] The connection attempt to source {dsd.vDataSource_Name} failed, check its availability.\r\n{e.Message}";
                                    }
                                    break;

                                case DataSource_Type.GSHEET:
                                    try
                                    {
                                        root.ConnString = dsd.vDataSource_StringConnection;

                                        lProcessing += "/n Starting Google Sheets datasource connection...";

                                        // Unlike MountGenericRoot4GSheet, this GSHEET path goes
                                        // through BuildMetadata, so it can also take the statement
                                        // path.
                                        BuildMetadata(() => root = DSCGSheetMetaData.GetGSheetTablesMetaData(root), () => root = DSCGSheetMetaData.GetGSheetMetaData(root, tableName));
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        lProcessing += "/n Process cancelled!";
                                    }
                                    catch (Exception e)
                                    {
                                        Default.DSUtilLog("[DS ERROR: 7777]- " + e.Message, Default.GetExceptionInformation(e).ToString(), Default.gAppCnstETLProdNam, (int)TypeLogSeverity.MESSAGE, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive);
                                        Default.ComandResult = $"||DS Error Datasource[7775,{DSToolkit.LineNumber()}] The connection attempt to source {dsd.vDataSource_Name} failed, check its availability.\r\n{e.Message}";
                                    }
                                    break;

                                case DataSource_Type.MYSQL:
                                    try
                                    {
                                        root.ConnString = dsd.vDataSource_StringConnection;

                                        lProcessing += "/n Starting MYSQL datasource connection...";

                                        BuildMetadata(() => root = RENBELIXMySqlMetaData.GetMySqlTablesMetaData(root), () => root = RENBELIXMySqlMetaData.GetMySqlMetaData(root, tableName));
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        lProcessing += "/n Process cancelled!";
                                    }
                                    catch (Exception e)
                                    {
                                        Default.DSUtilLog("[DS ERROR: 7778]- " + e.Message, Default.GetExceptionInformation(e).ToString(), Default.gAppCnstETLProdNam, (int)TypeLogSeverity.MESSAGE, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive);
                                        Default.ComandResult = $"||DS Error Datasource[7775,{DSToolkit.LineNumber()}] The connection attempt to source {dsd.vDataSource_Name} failed, check its availability.\r\n{e.Message}";
                                    }
                                    break;
                                case DataSource_Type.ORACLE:
                                    try
                                    {
                                        root.ConnString = dsd.vDataSource_StringConnection;

                                        lProcessing += @"/n Starting Oracle datasource connection...";

                                        BuildMetadata(() => root = RENBELIXOracleMetaData.GetOracleTablesMetaData(root), () => root = RENBELIXOracleMetaData.GetOracleMetaData(root, tableName));
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        lProcessing += "/n Process cancelled!";
                                    }
                                    catch (Exception e)
                                    {
                                        Default.DSUtilLog("[DS ERROR: 7779]- " + e.Message, Default.GetExceptionInformation(e).ToString(), Default.gAppCnstETLProdNam, (int)TypeLogSeverity.MESSAGE, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive);
                                        Default.ComandResult = $"||DS Error Datasource[7775,{DSToolkit.LineNumber()}] The connection attempt to source {dsd.vDataSource_Name} failed, check its availability.\r\n{e.Message}";
                                    }
                                    break;

                                // An unlisted type reads nothing but still reaches the status and
                                // cache updates below.
                                default:
                                    break;
                            }
                            // Replaces the "<Alias>" placeholder in error text with this source's
                            // name.
                            if (Default.ComandResult.Contains("<Alias>"))
                                Default.ComandResult = Default.ComandResult.Replace("<Alias>", dsd.vDataSource_Name);
                            // An error containing "0303" or "0404" marks the source Unavailable,
                            // which blocks later reads at the guard above. The return skips
                            // caching, persisting and restoring the task progress values.
                            if (dsd.vDataSource_Status != DataSourceStatus.Unavailable && Default.ComandResult.ToString().Contains("||"))
                                if (Default.ComandResult.ToString().Contains("0303") || Default.ComandResult.ToString().Contains("0404"))
                                {
                                    dsd.vDataSource_Status = DataSourceStatus.Unavailable;
                                    Default.DSUtilLog(Default.ComandResult, "", Default.gAppCnstETLProdNam, (int)TypeLogSeverity.MESSAGE, true, Default.gAppFlagDebugLevel_on, false, true);
                                    return root;
                                }

                            // Any other outcome, including other recorded errors and cancellation,
                            // marks the source Connected.
                            dsd.vDataSource_Status = DataSourceStatus.Connected;
                            if (Default.metadataObj.ContainsKey(dsd.vDataSource_Key))
                            {
                                // For a named table, only that entry is replaced. If the read did
                                // not produce it, the indexer throws and the whole entry is
                                // replaced by root; an empty name always replaces the whole entry.
                                if (tableName != "")
                                    try
                                    {
                                        Default.metadataObj[dsd.vDataSource_Key].tables[tableName] = root.tables[tableName];
                                    }
                                    catch (Exception)
                                    {
                                        Default.metadataObj[dsd.vDataSource_Key] = root;
                                    }
                                else
                                    Default.metadataObj[dsd.vDataSource_Key] = root;
                            }
                            else
                            {
                                // First mount for this source: the root is added as a new cache
                                // entry.
                                Default.metadataObj.Add(dsd.vDataSource_Key, root);
                            }
                        }
                // Runs whenever a read was needed, even if a guard skipped the read itself.
                dsd.DSRootToJson(root, forceSendRoot);
                // Stores dsd back, and with it the connection string built above and any status
                // change.
                Default.dicDataSource[dsd.vDataSource_Key] = dsd; 
            }

            // Restores the values saved at the start; the two early returns leave them as the
            // readers set them.
            Default.DSTskEvTbLine = maxDSLine;
            Default.DSTskEvCpLine = maxDSLineCp;
            Default.DSTskTitleInf = maxDSLtitle;

            return root;

            // Captures justTables, stmCurr, tableName, tbl, dsd and root from the enclosing
            // method. Example: justTables false, tableName "Sales", a matching statement and a
            // cached field-less table take the statement path; if "Sales" is not cached at all,
            // tbl is null and buildRoot runs.
            void BuildMetadata(BuildRootTablesMetadata buildTables, BuildRootMetadata buildRoot)
            {
                if (justTables)
                {
                    buildTables();
                    return;
                }
                // tbl is the table as found in the cache at the start, not any result read since.
                if (stmCurr != null && !string.IsNullOrEmpty(tableName) && tbl != null && tbl.fields.Count == 0)
                {
                    // Because dsd is passed by ref, InvokeMappingFromStm can replace the enclosing
                    // method's dsd with the registered source.
                    InvokeMappingFromStm(ref dsd, ref stmCurr, true);
                    // Builds the table's fields from the mapped statement instead of querying the
                    // source schema.
                    root = BaseMetaData.GetTablesFromStatement(root, stmCurr, tableName, dsd.vDataSource_TypeID);
                    return;
                }
                buildRoot();
            }
        }
        /// <summary>
        /// The cached root is reused by reference, so later changes to it also change the cache.
        /// Note that user is kept when it is already set, and filled from the data source only
        /// when it is empty.
        /// </summary>
        static GenericRoot InstantiateGenRoot(DSDatasource dsd)
        {
            GenericRoot root;
            // A cached entry is reused only when it has at least one table; an entry whose tables
            // are missing or empty is replaced by a new root.
            if (Default.metadataObj.ContainsKey(dsd.vDataSource_Key) && Default.metadataObj[dsd.vDataSource_Key].tables != null && Default.metadataObj[dsd.vDataSource_Key].tables.Count > 0)
            {
                root = Default.metadataObj[dsd.vDataSource_Key];
                root.user = string.IsNullOrEmpty(root.user) ? dsd.vDataSource_Username : root.user;
            }
            else
            {
                // int.Parse throws if Default.vEntity_Key is not an integer string.
                root = new GenericRoot
                {
                    tables = new Dictionary<String, DsTable>(),
                    alias = dsd.vDataSource_Name,
                    PK = dsd.vDataSource_Key,
                    Entity_Key = int.Parse(Default.vEntity_Key),
                    database = DSToolkit.GetDbNameValue(dsd),
                    isDW = dsd.vDataSource_isDW,
                    user = dsd.vDataSource_Username
                };
            }

            return root;
        }
        /// <summary>
        /// Parameterless callbacks for BuildMetadata; the caller's lambdas write their result into
        /// the captured root.
        /// </summary>
        internal delegate void BuildRootMetadata();
        internal delegate void BuildRootTablesMetadata();

        /// <summary>
        /// Prepares the working statement only once; if Work_StatementTemp is already set, the
        /// statement and its column list are left as they are.
        /// </summary>
        public static void SetloadStart(ref DSStatement stmCurr)
        {
            if (string.IsNullOrEmpty(stmCurr.Work_StatementTemp))
            {
                // Uses the stored light statement, or derives one from the full SQL through
                // Light_Statement.
                stmCurr.Work_StatementTemp = (String.IsNullOrEmpty(stmCurr.vStatement_SQLStatement_Light) ? RENBELIXMapping.Light_Statement(stmCurr.vStatement_SQLStatement) : stmCurr.vStatement_SQLStatement_Light);
                if (String.IsNullOrEmpty(stmCurr.Work_StatementTemp))
                {
                    // If the result is still empty, the same value is written to the working, load
                    // and light fields together.
                    stmCurr.Work_StatementTemp = stmCurr.Work_LoadStatement = stmCurr.vStatement_SQLStatement_Light = (string.IsNullOrEmpty(stmCurr.vStatement_SQLStatement_Light) ? RENBELIXMapping.Light_Statement(stmCurr.vStatement_SQLStatement) : stmCurr.vStatement_SQLStatement_Light);
                }
                /*Spaces Fix Start*/
                while (stmCurr.Work_StatementTemp.Contains("]  ") || stmCurr.Work_StatementTemp.Contains("  ["))
                {
                    stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.Replace("]  ", "] ").Replace("  [", " [");
                }
                while (stmCurr.Work_StatementTemp.Contains("] ,") || stmCurr.Work_StatementTemp.Contains(", ["))
                {
                    stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.Replace("] ,", "],").Replace(", [", ",[");
                }
                /*Spaces Fix End*/
                RENBELIXMapping.ClearCtrlColumn(stmCurr);
                RENBELIXMapping.BuildColumnList(stmCurr.Work_StatementTemp, stmCurr);
            }
        }
        /// <summary>
        /// Prepares a statement for mapping and runs NMappingTable, retrying with reset flags when
        /// no columns come back. Both parameters are ref, so the caller's data source and statement
        /// can be replaced or changed.
        /// </summary>
        public static void InvokeMappingFromStm(ref DSDatasource dsd, ref DSStatement stmCurr, bool Remapping = true)
        {
            // The load statement is the light form of the SQL, derived when it has not been
            // stored.
            stmCurr.Work_LoadStatement = (String.IsNullOrEmpty(stmCurr.vStatement_SQLStatement_Light) ? RENBELIXMapping.Light_Statement(stmCurr.vStatement_SQLStatement) : stmCurr.vStatement_SQLStatement_Light);

            // Default.InsTablename is shared state that the mapping calls below depend on.
            Default.InsTablename = Default.DSUnWithoutHarps(Default.DSUnBracket(stmCurr.vStatement_DsTableName, false));
            stmCurr.Work_Ctrl_Remapping = Remapping;
            // The comparison is bracketed and case-insensitive. When the load statement does not
            // name the stored table, the name is taken from its FROM clause and written back to
            // the statement.
            if (!Default.DSBracket(stmCurr.Work_LoadStatement.ToUpper()).Contains(Default.DSBracket(Default.InsTablename.ToUpper())))
            {
                Default.InsTablename = Default.DSUnBracket(RENBELIXMapping.TruncateAfterWord(stmCurr.Work_LoadStatement, "FROM"), false);
                stmCurr.vStatement_DsTableName = Default.InsTablename;
            }

            // A data source without a connection string is replaced by the registered source for
            // the statement's key, and that source's connection string is built.
            if (string.IsNullOrEmpty(dsd.vDataSource_StringConnection))
            {
                dsd = Default.dicDataSource[stmCurr.vStatement_DataSource_Key];
                dsd.vDataSource_StringConnection = DSToolkit.MountStringConnection(dsd);
            }
            // The mapping routines read the connection string from this shared field.
            Default.sDataSource_StringConnect = dsd.vDataSource_StringConnection;

            SetloadStart(ref stmCurr);

            // Mapping runs when a remap is asked for or the statement has no columns yet.
            if (Remapping || stmCurr.vStamentColumnsList.Count == 0)
            {
                // This unqualified call is RENBELIXMapping.NMappingTable, reached through the
                // static import.
                bool lMappedTable = NMappingTable(ref stmCurr);
                // The first retry sets Work_Ctrl_RemapReset in both branches.
                if ((lMappedTable == false) || (stmCurr.vStamentColumnsList.Count == 0))
                {
                    if (stmCurr.Work_Ctrl_RemapReset == false)
                        stmCurr.Work_Ctrl_RemapReset = true;
                    else
                        stmCurr.Work_Ctrl_RemapReset = stmCurr.Work_Ctrl_RemapReset = true;
                    RENBELIXMapping.NMappingTable(ref stmCurr);
                }

                // lMappedTable still holds the first attempt's result, so a false first result
                // leads to both retries whatever the first retry returned.
                if ((lMappedTable == false) || (stmCurr.vStamentColumnsList.Count == 0))
                {
                    // The last retry forces both control flags on.
                    stmCurr.Work_Ctrl_Remapping = stmCurr.Work_Ctrl_RemapReset = true;
                    RENBELIXMapping.NMappingTable(ref stmCurr);
                }
            }

        }
        /// <summary>
        /// True only when the source is cached with at least one table and every table has fields.
        /// Example: three tables with one field-less table gives false, and so does a cached entry
        /// with no tables.
        /// </summary>
        public static bool CheckIfDataSourceIsMapped(int vDataSource_Key)
        {
            if (Default.metadataObj.ContainsKey(vDataSource_Key) && Default.metadataObj[vDataSource_Key].tables.Count > 0)
            {
                return Default.metadataObj[vDataSource_Key].tables.All(t => t.Value.fields.Count > 0);
            }
            else
                return false;
        }
        /// <summary>
        /// The null-conditional call skips cancellation when no token source exists; exceptions
        /// from Cancel, such as on a disposed source, are logged as events.
        /// </summary>
        public void CancelToken()
        {
            try
            {
                Default.cancelToken?.Cancel();
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("[DS ERROR: ERL 267] - " + ex.Message, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, (int)TypeLogSeverity.EVENT, false, Default.gAppFlagDebugLevel_on);
            }
        }
        /// <summary>
        /// Runs Default.RefreshProcess on the thread pool with the shared token. The token only
        /// stops the task from starting if it is already cancelled, so later cancellation depends
        /// on RefreshProcess checking it.
        /// </summary>
        public async Task ReadDataSource()
        {
            try
            {
                await Task.Run(() =>
                    {
                        Default.RefreshProcess();
                    }, Default.cancelToken.Token);
            }
            catch (Exception ex)
            {
                // Exceptions, including a task cancelled before it starts, are logged and not
                // rethrown, so callers see a normal completion.
                Default.DSUtilLog("[DS ERROR: ERL 280] - " + ex.Message, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, (int)TypeLogSeverity.EVENT, false, Default.gAppFlagDebugLevel_on);

            }
            finally
            {
                // Access is released and a new token source replaces the disposed one, so the next
                // run starts uncancelled whether or not this one failed.
                Default.ReleaseAccess_Allowed("");
                Default.cancelToken.Dispose();
                Default.cancelToken = new CancellationTokenSource();
            }
        }
        /// <summary>
        /// Maps a lowercase OData type name to a SQL column type, size, precision, scale and
        /// one-letter alias, written into field. Size 4, precision 0 and scale 0 are defaults that
        /// some cases override.
        /// </summary>
        public void ParseTypeODataV4(string _type, ref DsField field)
        {
            field.size = "4";
            field.precision = "0";
            field.scale = "0";
            // Matching is case-sensitive, so a name such as "String" or "Edm.String" falls to the
            // default varchar(max).
            switch (_type)
            {
                case "string":
                case "binary":
                    field.alias = "C";
                    field.type = "varchar(max)";
                    // A size of -1 goes with the varchar(max) types.
                    field.size = "-1";
                    break;
                case "guid":
                    field.alias = "C";
                    field.type = "varchar(40)";
                    field.size = "40";
                    break;
                case "boolean":
                    field.alias = "L";
                    field.type = "bit";
                    break;
                case "byte":
                    field.alias = "I";
                    field.type = "tinyint";
                    break;
                case "time":
                case "datetime":
                case "datetimeoffset":
                    field.alias = "T";
                    field.type = "datetime";
                    break;
                // Example: "decimal" gives numeric(30,6) with size 30, precision 30 and scale 6.
                case "double":
                case "single":
                case "decimal":
                    field.alias = "N";
                    field.type = "numeric(30,6)";
                    field.size = "30";
                    field.precision = "30";
                    field.scale = "6";
                    break;
                // All these integer names map to SQL int and keep the default size of 4.
                case "int16":
                case "int32":
                case "int64":
                case "sbyte":
                    field.alias = "I";
                    field.type = "int";
                    break;
                default:
                    field.alias = "C";
                    field.type = "varchar(max)";
                    field.size = "-1";
                    break;
            }
        }
        /// <summary>
        /// Builds the request without sending it; the caller calls GetResponse.
        /// </summary>
        public HttpWebRequest ConnectOdata(string Url, string AuthInfo, string Scheme)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            // AuthInfo is Base64-encoded from the system default encoding and sent after the given
            // scheme name.
            AuthInfo = Convert.ToBase64String(Encoding.Default.GetBytes(AuthInfo));
            // -1 is Timeout.Infinite, so the request never times out, and connections are not kept
            // alive between calls.
            request.Timeout = -1;
            request.KeepAlive = false;
            request.Headers["Authorization"] = Scheme + " " + AuthInfo;
            return request;
        }
        /// <summary>
        /// Sends an authorized GET and returns six characters, at index 22 through 27, of the last
        /// item's LastModifiedDateTime text.
        /// </summary>
        public string GetEndCharsDate(string url, string authInfo, string scheme)
        {

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
            request.Timeout = -1;
            request.KeepAlive = false;
            request.Headers["Authorization"] = scheme + " " + authInfo;
            String retVal = String.Empty;
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var sr = new StreamReader(response.GetResponseStream()))
                {
                    string responseText = sr.ReadToEnd();
                    var serializer = new JavaScriptSerializer();
                    // The response must be JSON with a "value" array matching the Root and Value
                    // model types.
                    Root values = serializer.Deserialize<Root>(responseText);
                    foreach (Value value in values.value)
                    {
                        // Each item overwrites retVal, so only the last item counts. Text shorter
                        // than 28 characters makes Substring throw, and that is caught below.
                        retVal = value.LastModifiedDateTime.ToString().Substring(22, 6);
                    }
                }
            }
            catch
            {
            }
            // An empty list, or an exception before any item is read, returns an empty string; an
            // exception on a later item returns the last value set.
            return retVal;
        }

    }


}
