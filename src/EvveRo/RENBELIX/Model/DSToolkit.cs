/*
 * Keeps the in-memory lookup tables of data sources and statements held on Default, and turns each
 * data source record into display text and a connection string. GetDataSourcesInDB fills
 * Default.dicDataSource from the DataSource table for the current entity, storing an empty
 * connection string on each entry. MountStringConnection later builds the real string from those
 * fields and writes server and project labels back onto Default. DSDatasourceEdit and
 * DSStatementEdit change entries in place through a callback. The type helpers turn source column
 * types into SQL Server column types. The classes at the end give the JSON shape of a source's
 * tables and fields.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Forms;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using File = System.IO.File;
using Newtonsoft.Json;
using System.Security.AccessControl;
using EvveRo.RENBELIX.DatabaseObjects;
using static EvveRo.RENBELIX.DatabaseObjects.RENBELIXMapping;
using Microsoft.SqlServer.Server;

namespace EvveRo.RENBELIX.Model
{
    /// <summary>
    /// Stateless helpers; all shared state lives in the static members of Default, so callers see
    /// each change at once.
    /// </summary>
    public static class DSToolkit
    {
        /// <summary>
        /// The compiler fills lineNumber with the line of the call, so error logs can record where
        /// they were raised without a hard-coded number.
        /// </summary>
        public static int LineNumber([CallerLineNumber] int lineNumber = 0)
        {
            return lineNumber;
        }
        /// <summary>
        /// Callback that DSDatasourceEdit runs on the stored data source object before it is put
        /// back.
        /// </summary>
        public delegate void DSDatasourceActionResult(DSDatasource dtsAux);
        /// <summary>
        /// Callback that DSStatementEdit runs on the stored statement object before it is put back.
        /// </summary>
        public delegate void DSStatementActionResult(DSStatement stmAux);

        /// <summary>
        /// Function to update a Datasource to Dictionary
        /// </summary>
        /// <param name="id">Datasource Key</param>
        /// <param name="action">Action</param>
        public static void DSDatasourceEdit(int id, DSDatasourceActionResult action)
        {
            // A missing id only shows a warning box and leaves the dictionary as it was.
            if (Default.dicDataSource.ContainsKey(id))
            {
                var dts = Default.dicDataSource[id];
                // The action gets the stored object itself, so the changes it makes land on the
                // entry that is put back under the same id.
                action(dts);
                Default.dicDataSource.Remove(id);
                Default.dicDataSource.Add(id, dts);
            }
            else
            {
                MessageBox.Show(@"The datasource is not available in this Datasource's Entity List or it's empty.",
                                @"PelvoTor ETL Plus Toolkit", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Function to update a Datasource to Dictionary
        /// </summary>
        /// <param name="stmId">Statement Key</param>
        /// <param name="action">Action</param>
        public static void DSStatementEdit(int stmId, DSStatementActionResult action)
        {
            // The indexer throws KeyNotFoundException when stmId is absent; unlike
            // DSDatasourceEdit there is no existence check.
            var stm = Default.dicStatement[stmId];
            action(stm);
            Default.dicStatement.Remove(stmId);
            Default.dicStatement.Add(stmId, stm);
        }
        /// <summary>
        /// Function to find the Datasource of type DW
        /// </summary>
        /// <returns></returns>
        public static DSDatasource CurrentDataSourceDW()
        {
            // Returns null when the dictionary is null, no warehouse key is set (zero or below),
            // or the key is not in the dictionary.
            return Default.dicDataSource != null && Default.CurrentDataSourceKeyDW > 0 && Default.dicDataSource.ContainsKey(Default.CurrentDataSourceKeyDW) ? Default.dicDataSource[Default.CurrentDataSourceKeyDW] : null;
        }


        /// <summary>
        /// Function to Description of the DB Name fild for each type of Datasource
        /// </summary>
        /// <param name="typeID">Datasource TypeID</param>
        /// <returns></returns>
        public static string GetDbNameField(int typeID)
        {
            // Any type id without a case gives an empty string.
            var result = string.Empty;
            switch ((DataSource_Type)typeID)
            {
                case DataSource_Type.MSSQL:
                case DataSource_Type.POSTGRES:
                case DataSource_Type.MYSQL:
                case DataSource_Type.ORACLE:
                    // The four server databases share one field label; file-based types name their
                    // path field instead.
                    result = "DBName";
                    break;
                case DataSource_Type.ODBC:
                    result = "DNS";
                    break;
                case DataSource_Type.ODATA:
                    result = "OURL";
                    break;
                case DataSource_Type.EXCEL:
                    result = "ExcelFilePath";
                    break;
                case DataSource_Type.CSV:
                    result = "CsvFilePath";
                    break;
                case DataSource_Type.ACCESS:
                    result = "AccessFilePath";
                    break;
                case DataSource_Type.GSHEET:
                    result = "GSpredsheetdID";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Function to find the DB Name value for each type of datasource.
        /// </summary>
        /// <param name="dsdt"></param>
        /// <returns></returns>
        public static string GetDbNameValue(DSDatasource dsdt)
        {
            var result = string.Empty;
            // Picks the property that identifies the source for its type. Both ODBC and Google
            // Sheet return the alias, and unlisted types return an empty string.
            switch ((DataSource_Type)dsdt.vDataSource_TypeID)
            {
                case DataSource_Type.MSSQL:
                case DataSource_Type.POSTGRES:
                case DataSource_Type.MYSQL:
                case DataSource_Type.ORACLE:
                    result = dsdt.vDataSource_DBName;
                    break;
                case DataSource_Type.ODBC:
                    result = dsdt.vDataSource_Alias;
                    break;
                case DataSource_Type.ODATA:
                    result = dsdt.vDataSource_OURL;
                    break;
                case DataSource_Type.EXCEL:
                    result = dsdt.vDataSource_ExcelFilePath;
                    break;
                case DataSource_Type.CSV:
                    result = dsdt.vDataSource_CsvFilePath;
                    break;
                case DataSource_Type.ACCESS:
                    result = dsdt.vDataSource_AccessFilePath;
                    break;
                case DataSource_Type.GSHEET:
                    result = dsdt.vDataSource_Alias;
                    break;
                default: break;
            }
            return result;
        }

        /// <summary>
        /// Function to find the Statement ID Name.
        /// </summary>
        /// <param name="loadType"></param>
        /// <param name="isFreeze"></param>
        /// <returns></returns>
        public static string GetStmLoadTypeName(string loadType, int isFreeze)
        {
            // An unknown code keeps the "All" default. For example, loadType "3" with isFreeze 0
            // gives "Upsert".
            var result = "All";
            if (loadType == "1")
            {
                result = "All";
            }
            else if (loadType == "2")
            {
                result = "Replace";
            }
            else if (loadType == "3")
            {
                result = "Upsert";
            }
            else if (loadType == "4")
            {
                result = "Append";
            }

            // Freezing overrides any load type, so "3" with isFreeze 1 gives "Frozen".
            if (isFreeze == 1)
            {
                result = "Frozen";
            }

            return result;
        }

        /// <summary>
        /// Method to return a string with details about a datasource
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns>
        public static string GetDsCard(DSDatasource ds)
        {
            var result = string.Empty;
            try
            {
                // A data source with a null schema yields an empty card.
                if (ds.vDataSource_Schema != null)
                {
                    // Each type adds its own lines, joined by CRLF and indented four spaces. Types
                    // without a case add no type line but still get the PK and Agent lines.
                    switch ((DataSource_Type)ds.vDataSource_TypeID)
                    {
                        case DataSource_Type.MSSQL:
                            result += $"Type: SQL Server\r\n    Server Name: {ds.vDataSource_ServerName}\r\n    Database Name: {ds.vDataSource_DBName}";
                            break;
                        case DataSource_Type.ODBC:
                            result += $"Type: ODBC\r\n    DSN: {ds.vDataSource_ODBC_DNS}";
                            break;
                        case DataSource_Type.ODATA:
                            result += $"Type: OData\r\n    Link: {ds.vDataSource_OURL} ";
                            break;
                        case DataSource_Type.EXCEL:
                            result += $"Type: Excel\r\n    File Version: {ds.vDataSource_ExcelFileVersion}\r\n    Path: {ds.vDataSource_ExcelFilePath} ";
                            break;
                        case DataSource_Type.CSV:
                            result += $"Type: CSV\r\n    Path: {ds.vDataSource_CsvFilePath} ";
                            break;
                        case DataSource_Type.ACCESS:
                            result += $"Type: Access\r\n    Path: {ds.vDataSource_AccessFilePath} ";
                            break;
                        case DataSource_Type.POSTGRES:
                            result += $"Type: Postgres\r\n    Server Name: {ds.vDataSource_ServerName}\r\n    Database Name: {ds.vDataSource_DBName} ";
                            break;
                        case DataSource_Type.GSHEET:
                            result += $"Type: Google Sheet\r\n    Spreadsheet Id: {ds.vDataSource_GSpredsheetID} ";
                            break;
                        case DataSource_Type.MYSQL:
                            result += $"Type: MySQL\r\n    Server Name: {ds.vDataSource_ServerName}\r\n    Database Name: {ds.vDataSource_DBName} ";
                            break;
                        case DataSource_Type.ORACLE:
                            result += $"Type: Oracle\r\n    Server Name: {ds.vDataSource_ServerName}\r\n    Database Name: {ds.vDataSource_DBName} ";
                            break;
                    }
                    // The agent line always appears and reads "None" when no device name is
                    // stored.
                    result += $"\r\n    PK: {ds.vDataSource_Key} {(!string.IsNullOrEmpty(ds.vDeviceName) ? $"\r\n    Agent: {ds.vDeviceName}" : "\r\n    Agent: None")}";
                    // A timestamp that begins with "1900" is treated as a placeholder and shown as
                    // no metadata date.
                    if (!string.IsNullOrEmpty(ds.vDataSource_UpdateMDic) && !ds.vDataSource_UpdateMDic.StartsWith("1900"))
                        result += $"\r\n    Metadata as of: {Convert.ToDateTime(ds.vDataSource_UpdateMDic).ToString("MM/dd/yyyy hh:mm:ss tt")}";
                }
            }
            catch
            {
                // ignored
            }
            return result;
        }

        /// <summary>
        /// Method to return the Statement object to a name
        /// </summary>
        /// <param name="StatementName"></param>
        /// <returns></returns>
        public static DSStatement FindStatementInDictionary(string StatementName)
        {
            // Linear scan with an exact, case-sensitive match. It returns the first match in
            // dictionary order, or null when none match.
            foreach (var kv in Default.dicStatement)
            {
                if (kv.Value.vStatement_Name_Statement == StatementName)
                {
                    return kv.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Function to read all datasource on the metadata for dictionary with 
        /// "StringConnection" by the datasource type.
        /// </summary>
        public static void GetDataSourcesInDB()
        {
            // Any exception is logged rather than rethrown, so callers get whatever rows were
            // loaded before the failure.
            try
            {
                // The dictionary is cleared before the query runs, so a failed load leaves it
                // empty or only partly filled.
                Default.dicDataSource.Clear();
                // The columns are read by position below, so their order here must match the
                // GetValue indexes. The ISNULL defaults let the int.Parse calls succeed on nulls,
                // and style 126 with 'T' replaced gives "yyyy-mm-dd hh:mi:ss.mmm".
                string sSQL = @"SELECT 
                                [ServerName],
                                [DBName],
                                [Username],
                                [Password],
                                [TypeID],
                                [DNS],
                                [ExcelFilePath],
                                ISNULL([ExcelFileVersion],0),
                                [OURL],
                                [OSchema],
                                ISNULL([ORead],2000),
                                ISNULL([OPause],2000),
                                ISNULL([FileHeader],1),
                                [CsvFilePath] ,
                                ISNULL([CsvFileHeader],1) ,
                                ISNULL([CsvFileType],0) ,
                                ISNULL([CsvFileDelimiter],''),
                                DataSource_Key, 
                                Name,
                                [Schema], 
                                ISNULL(isDW,0),
                                [AccessFilePath],
								ISNULL([AccessFileVersion],0),
                                ISNULL([DelimiterLeftChar],'['),
                                ISNULL([DelimiterRightChar],']'),
                                CAST(ISNULL([DelimiterTableName],1) AS INT),
                                CAST(ISNULL([DelimiterColumnName],1) AS INT),
                                GSpredsheetID,
                                ISNULL([MetadataDictionary],''),
                                ISNULL([PasswordE],''),ISNULL([AuthenticationType],0),
                                Replace(convert(char(23), ISNULL(UpdateMDictionary,''), 126), 'T', ' '),
                                ISNULL([DeviceName],'')
                             FROM 
                                DataSource with (NOLOCK)
                             WHERE 
                                  Enabled = 1 AND Entity_Key = @EntityKey order by DataSource_Key";

                using (SqlConnection myConn = new SqlConnection(Default.sMetaDataSystem_StringConnect))
                {
                    myConn.Open();
                    SqlCommand cmd = new SqlCommand(sSQL, myConn);
                    // A timeout of zero means the command waits with no limit.
                    cmd.CommandTimeout = 0;
                    // Only enabled sources of the current entity (Default.vEntity_Key) are loaded.
                    cmd.Parameters.AddWithValue("@EntityKey", Default.vEntity_Key);
                    SqlDataReader sqlRs = cmd.ExecuteReader();
                    while (sqlRs.Read())
                    {
                        bool isPwEnc = false;
                        // The encrypted password column (29) is decrypted first. isPwEnc is set by
                        // reference and stored as vDataSource_PWDisplay.
                        var sAux = new RENBELIXCrypto().PSDecrypt(sqlRs.GetValue(29).ToString().Trim(), ref isPwEnc);
                        // When decryption gives an empty result, the plain Password column (3) is
                        // used instead.
                        sAux = String.IsNullOrEmpty(sAux) ? sqlRs.GetValue(3).ToString().Trim() : sAux;
                        // A non-numeric value in any parsed column throws here, ending the loop
                        // through the catch below.
                        DSDatasource dts = new DSDatasource
                        {
                            vDataSource_ServerName = sqlRs.GetValue(0).ToString().Trim(),
                            vDataSource_DBName = sqlRs.GetValue(1).ToString().Trim(),
                            vDataSource_Username = sqlRs.GetValue(2).ToString().Trim(),
                            vDataSource_Password = sAux,
                            vDataSource_AutenticationType = int.Parse(sqlRs.GetValue(30).ToString().Trim()),
                            vDataSource_PWDisplay = isPwEnc,
                            vDataSource_TypeID = int.Parse(sqlRs.GetValue(4).ToString().Trim()),
                            vDataSource_ODBC_DNS = sqlRs.GetValue(5).ToString().Trim(),
                            vDataSource_ExcelFilePath = sqlRs.GetValue(6).ToString().Trim(),
                            vDataSource_ExcelFileVersion = int.Parse(sqlRs.GetValue(7).ToString().Trim()),
                            vDataSource_OURL = sqlRs.GetValue(8).ToString().Trim(),
                            vDataSource_OSchema = sqlRs.GetValue(9).ToString().Trim(),
                            vDataSource_ORead = int.Parse(sqlRs.GetValue(10).ToString().Trim()),
                            vDataSource_OPause = int.Parse(sqlRs.GetValue(11).ToString().Trim()),
                            vDataSource_FileHeader = int.Parse(sqlRs.GetValue(12).ToString().Trim()),
                            vDataSource_CsvFilePath = sqlRs.GetValue(13).ToString().Trim(),
                            vDataSource_CsvFileHeader = int.Parse(sqlRs.GetValue(14).ToString().Trim()),
                            vDataSource_CsvFileType = int.Parse(sqlRs.GetValue(15).ToString().Trim()),
                            vDataSource_CsvFileDelimiter = sqlRs.GetValue(16).ToString().Trim(),
                            vDataSource_Key = int.Parse(sqlRs.GetValue(17).ToString().Trim()),
                            vDataSource_Name = sqlRs.GetValue(18).ToString().Trim(),
                            vDataSource_Alias = sqlRs.GetValue(18).ToString().Trim(),
                            vDataSource_Schema = sqlRs.GetValue(19).ToString().Trim(),
                            vDataSource_isDW = (int.Parse(sqlRs.GetValue(20).ToString().Trim()) == 1),
                            vDataSource_AccessFilePath = sqlRs.GetValue(21).ToString().Trim(),
                            vDataSource_AccessFileVersion = int.Parse(sqlRs.GetValue(22).ToString().Trim()),
                            vDataSource_DelimiterLeftChar = sqlRs.GetValue(23).ToString().Trim(),
                            vDataSource_DelimiterRightChar = sqlRs.GetValue(24).ToString().Trim(),
                            vDataSource_DelimiterTableName = int.Parse(sqlRs.GetValue(25).ToString().Trim()),
                            vDataSource_DelimiterColumnName = int.Parse(sqlRs.GetValue(26).ToString().Trim()),
                            vDataSource_GSpredsheetID = sqlRs.GetValue(27).ToString().Trim(),
                            vDataSource_DictionaryMetadada = sqlRs.GetValue(28).ToString().Trim(),
                            vDataSource_UpdateMDic = sqlRs.GetValue(31).ToString().Trim(),
                            vDeviceName = sqlRs.GetValue(32).ToString().Trim()
                        };
                        // The connection string is left empty at load time; MountStringConnection
                        // builds one from these same fields.
                        var stringConnection = string.Empty;
                        dts.vDataSource_StringConnection = stringConnection;
                        // The indexer is used, so a repeated DataSource_Key replaces the earlier
                        // row instead of throwing.
                        Default.dicDataSource[int.Parse(sqlRs.GetValue(17).ToString().Trim())] = dts;
                    }
                    sqlRs.Close();
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog($"[DS ERROR: ERL 320 {LineNumber()}] - {ex.Message}", Default.GetExceptionInformation(ex).ToString(),
                                  Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, false, false);
            }
        }

        /// <summary>
        /// Function to set the string connection by the datasource type
        /// </summary>
        /// <param name="dtsObj"></param>
        /// <returns></returns>
        public static string MountStringConnection(DSDatasource dtsObj)
        {
            var result = string.Empty;
            try
            {
                // Besides returning the string, each case sets Default.DSinfo_SRVNAME to a label
                // for the source. Errors are logged and return whatever result holds so far.
                switch ((DataSource_Type)dtsObj.vDataSource_TypeID)
                {
                    case DataSource_Type.MSSQL:
                        // The authentication type picks the form: 0 is Windows SSPI, 1 is a SQL
                        // login, 2 and 3 are Active Directory password, and any other value is
                        // Active Directory Integrated.
                        if (dtsObj.vDataSource_AutenticationType == 0)
                            result = "Data Source=" + dtsObj.vDataSource_ServerName.Trim() + ";" +
                                    "Initial Catalog = " + dtsObj.vDataSource_DBName.Trim() + ";" +
                                    "Integrated Security=SSPI;Persist Security Info=False;";
                        else if (dtsObj.vDataSource_AutenticationType == 1)
                            result = "Data Source=" + dtsObj.vDataSource_ServerName.Trim() + ";" +
                                    "Initial Catalog = " + dtsObj.vDataSource_DBName.Trim() + ";" +
                                    "Persist Security Info=True;" +
                                    "User ID=" + dtsObj.vDataSource_Username.Trim() + ";" +
                                    "Password='" + dtsObj.vDataSource_Password.Trim() + "';";
                        else if (dtsObj.vDataSource_AutenticationType == 2)
                            result = "Data Source=" + dtsObj.vDataSource_ServerName.Trim() + ";" +
                                    "Initial Catalog = " + dtsObj.vDataSource_DBName.Trim() + ";" +
                                    "User ID=" + dtsObj.vDataSource_Username.Trim() + ";" +
                                    "Password='" + dtsObj.vDataSource_Password.Trim() + "';" +
                                    "Authentication=Active Directory Password;";
                        else if (dtsObj.vDataSource_AutenticationType == 3)
                            result = "Data Source=" + dtsObj.vDataSource_ServerName.Trim() + ";" +
                                    "Initial Catalog = " + dtsObj.vDataSource_DBName.Trim() + ";" +
                                    "User ID=" + dtsObj.vDataSource_Username.Trim() + ";" +
                                    "Password='" + dtsObj.vDataSource_Password.Trim() + "';" +
                                    "Authentication=Active Directory Password;";
                        else
                            result = "Data Source=" + dtsObj.vDataSource_ServerName.Trim() + ";" +
                                    "Initial Catalog = " + dtsObj.vDataSource_DBName.Trim() + ";" +
                                    "Authentication=Active Directory Integrated;";

                        Default.DSinfo_SRVNAME = dtsObj.vDataSource_ServerName.Trim();
                        break;
                    case DataSource_Type.ODBC:
                        result = "DSN=" + dtsObj.vDataSource_ODBC_DNS.Trim();
                        // Credentials are appended only when a user name is set, and then
                        // ReadOnly=1 is added too.
                        if (dtsObj.vDataSource_Username.Trim() != "")
                            result += ";Uid=" + dtsObj.vDataSource_Username.Trim() + ";Pwd=" +
                                      dtsObj.vDataSource_Password.Trim() + ";ReadOnly=1";

                        Default.DSinfo_SRVNAME = dtsObj.vDataSource_ODBC_DNS.Trim();
                        break;
                    case DataSource_Type.ODATA:
                        result = dtsObj.vDataSource_OURL.Trim();
                        Default.DSinfo_SRVNAME = "OData";
                        break;
                    case DataSource_Type.EXCEL:
                        // File checking is handed to Default.DSExcelCheking. The test below reads
                        // Default.Mserror as that call leaves it, together with an empty result.
                        result = Default.DSExcelCheking(dtsObj.vDataSource_ExcelFilePath.ToString().Trim(), (dtsObj.vDataSource_FileHeader == 1) ? "Yes" : "No", "1");
                        if (!string.IsNullOrEmpty(Default.Mserror) || string.IsNullOrEmpty(result))
                        {
                            // With no message but an empty result, a generic message is stored so
                            // the text appended to Default.ComandResult is never blank.
                            if (string.IsNullOrEmpty(Default.Mserror))
                                Default.Mserror = "Unable to connect to this file check the file name or format and try again.";
                            if (Default.Mserror.ToLower().Contains("accessdatabaseengine"))
                            {
                                Default.ComandResult += "[DS ERROR : 0401] " + Default.Mserror + "\r\n";
                            }
                            else if (Default.Mserror != string.Empty && Default.Mserror.ToLower().Contains("extern") && Default.Mserror.ToLower().Contains("component"))
                            {
                                Default.ComandResult +=
                                    "[DS ERROR : 0401] The installation requires an add-on, downloading Microsoft Access Database Engine for Excel Extraction.\r\n";
                            }
                            else
                            {
                                Default.ComandResult +=
                                    "[DS ERROR : 0401] The installation requires an add-on, downloading Microsoft Access Database Engine for Excel Extraction.\r\n" +
                                    "The connection failed. Please check the MS Excel File: \r\n" + dtsObj.vDataSource_ExcelFilePath + "\r\n" + Default.Mserror + "\r\n";
                            }
                        }

                        Default.DSinfo_SRVNAME = "MSExcel";
                        break;
                    case DataSource_Type.CSV:
                        // Same checking flow as the Excel case, using the CSV header flag and
                        // Default.DSCSVCheking.
                        result = Default.DSCSVCheking(dtsObj.vDataSource_CsvFilePath.ToString().Trim(), (dtsObj.vDataSource_CsvFileHeader == 1) ? "Yes" : "No");
                        if (!string.IsNullOrEmpty(Default.Mserror) || string.IsNullOrEmpty(result))
                        {
                            if (string.IsNullOrEmpty(Default.Mserror))
                                Default.Mserror = "Unable to connect to this file check the file name or format and try again.";
                            if (Default.Mserror.ToLower().Contains("accessdatabaseengine"))
                            {
                                Default.ComandResult += "[DS ERROR : 0401] " + Default.Mserror + "\r\n";
                            }
                            else if (Default.Mserror != string.Empty && Default.Mserror.ToLower().Contains("extern") && Default.Mserror.ToLower().Contains("component"))
                            {
                                Default.ComandResult +=
                                   "[DS ERROR : 0401] The installation requires an add-on, downloading Microsoft Access Database Engine for Text Extraction.\r\n";
                            }
                            else
                            {
                                Default.ComandResult +=
                                    "[DS ERROR : 0401] The installation requires an add-on, downloading Microsoft Access Database Engine for Text Extraction.\r\n" +
                                    "The connection failed. Please check the Text File: \r\n" + dtsObj.vDataSource_CsvFilePath.ToString().Trim() + "\r\n" + Default.Mserror + "\r\n";
                            }
                        }

                        Default.DSinfo_PJTNAME = Default.vEntity_EntityID.ToString().Trim();
                        Default.DSinfo_SRVNAME = "Text";
                        break;
                    case DataSource_Type.ACCESS:
                        // The Access file path and password are placed into the OLE DB string
                        // without trimming.
                        result = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + dtsObj.vDataSource_AccessFilePath +
                                 ";Jet OLEDB:Database Password='" + dtsObj.vDataSource_Password + "';";
                        Default.DSinfo_SRVNAME = "MSAccess";
                        break;
                    case DataSource_Type.POSTGRES:
                        // ServerName must have the form "host:port". For example, "dbhost:5432"
                        // gives Server=dbhost;Port=5432. Without a colon, aAux[1] throws, the
                        // exception is logged, and result stays empty.
                        var aAux = dtsObj.vDataSource_ServerName.Split(':');
                        result += "Server=" + aAux[0] + ";Port=" + aAux[1] + ";User Id=" + dtsObj.vDataSource_Username + ";Password='" + dtsObj.vDataSource_Password + "';Database=" + dtsObj.vDataSource_DBName + ";";
                        Default.DSinfo_SRVNAME = "PostgreSQL";
                        break;
                    case DataSource_Type.GSHEET:
                        result = dtsObj.vDataSource_GSpredsheetID;
                        Default.DSinfo_SRVNAME = "GSheet";
                        break;
                    case DataSource_Type.MYSQL:
                        // Reuses the aAux variable declared in the Postgres case. The same
                        // "host:port" rule applies.
                        aAux = dtsObj.vDataSource_ServerName.Split(':'); 
                        result += "Server=" + aAux[0] + ";Port=" + aAux[1] + ";Uid=" + dtsObj.vDataSource_Username + ";Pwd=" + dtsObj.vDataSource_Password + ";Database=" + dtsObj.vDataSource_DBName + ";";
                        Default.DSinfo_SRVNAME = "MySQL";
                        break;
                    case DataSource_Type.ORACLE:
                        var servName = dtsObj.vDataSource_ServerName.Trim().Split(':');
                        // For "dbhost:1521", HOST=dbhost and PORT=1521 go into a TCP descriptor,
                        // and DBName is used as the service name.
                        if(servName.Length > 1 && !string.IsNullOrEmpty(servName[1]))
                            result = $"Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST={servName[0]})(PORT={servName[1]}))(CONNECT_DATA=(SERVICE_NAME={dtsObj.vDataSource_DBName})));" +
                                     $"User Id={dtsObj.vDataSource_Username};Password='{dtsObj.vDataSource_Password}';PERSIST SECURITY INFO=True";
                        else
                            result = dtsObj.vDataSource_ServerName;
                        Default.DSinfo_SRVNAME = "Oracle";
                        break;
                    default:
                        result = string.Empty;
                        break;
                }
                // The project label is set for every type that does not throw, including the
                // default case.
                Default.DSinfo_PJTNAME = Default.vEntity_EntityID.ToString().Trim();

            }
            catch (Exception ex)
            {
                Default.DSUtilLog($"[DS ERROR: ERL 476 {LineNumber()}] - {ex.Message}", Default.GetExceptionInformation(ex).ToString(), 
                                  Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, false, false);
            }

            return result;
        }

        /// <summary>
        /// Function to set Type & Length & Precision by a format given
        /// </summary>
        /// <param name="sMpgColumn_Lgth"></param>
        /// <param name="sMpgColumn_Prcs"></param>
        /// <param name="sMpgColumn_Scle"></param>
        /// <param name="MPColumn_type">Frmat to adjusted</param>
        /// <returns></returns>
        public static string SetGenericTypeToDW(ref string sMpgColumn_Lgth, ref string sMpgColumn_Prcs, out bool isDefault, string sMpgColumn_Scle = "", string MPColumn_type = "")
        {
            // isDefault is set to true only in the fallback case, so callers can tell that
            // varchar(255) was chosen for an unknown type.
            isDefault = false; // Controling the MapLines when uses Default to set for example varchar(255) and need to the Map
            // because don't have this type on the source
            var sTypeDW = string.Empty;
            // The .NET type name is matched without regard to case. For example, "System.Int32"
            // gives "int".
            switch (MPColumn_type.ToLower())
            {
                case "system.string":
                case "system.char":
                    // The length must be numeric or Int64.Parse throws to the caller. For example,
                    // "300" gives varchar(max) and sets the caller's length to "-1", while "120"
                    // gives varchar(120).
                    if (Int64.Parse(sMpgColumn_Lgth) > 255)
                    {
                        sMpgColumn_Lgth = "-1";
                        sTypeDW = "varchar(max)";//' setting max due the limits on mssql nvarchar(4000)(or 2000 with unicode)
                    }
                    else
                        sTypeDW = "varchar(" + sMpgColumn_Lgth + ")";
                    break;
                case "system.date":
                case "system.datetime":
                    sTypeDW = "datetime";
                    break;
                case "system.boolean":
                    sTypeDW = "bit";
                    break;
                case "system.byte":
                    sTypeDW = "tinyint";
                    break;
                case "system.int16":
                    sTypeDW = "smallint";
                    break;
                case "system.integer":
                case "system.int32":
                    sTypeDW = "int";
                    break;
                case "system.byte[]":
                    sTypeDW = "image";
                    break;
                case "system.long":
                case "system.int64":
                    sTypeDW = "bigint";
                    break;
                case "system.single":
                    sTypeDW = "real";
                    break;
                case "system.double":
                    sTypeDW = "float";
                    break;
                case "system.numeric":
                    // The scale must be a numeric string; the default empty value makes
                    // Convert.ToInt16 throw. For example, precision "10" with scale "2" gives
                    // "numeric(10, 2)", and scale "0" gives "numeric(10)".
                    if (Convert.ToInt16(sMpgColumn_Scle) > 0)
                        sTypeDW = "numeric(" + sMpgColumn_Prcs.ToString() + ", " +
                                  sMpgColumn_Scle.ToString() + ")";
                    else
                        sTypeDW = "numeric(" + sMpgColumn_Prcs.ToString() + ")";
                    break;
                case "system.decimal":
                    // Same rule as numeric. For example, precision "18" with scale "4" gives
                    // "decimal(18, 4)".
                    if (Convert.ToInt16(sMpgColumn_Scle) > 0)
                        sTypeDW = "decimal(" + sMpgColumn_Prcs.ToString() + ", " +
                                  sMpgColumn_Scle.ToString() + ")";
                    else
                        sTypeDW = "decimal(" + sMpgColumn_Prcs.ToString() + ")";
                    break;
                default:
                    // Unknown types fall back to varchar(255), and the caller's length and
                    // precision are overwritten to match.
                    sTypeDW = "varchar(255)";
                    sMpgColumn_Lgth = "255";
                    sMpgColumn_Prcs = "0";
                    isDefault = true;
                    break;
            }

            return sTypeDW;
        }
        /// <summary>
        /// Function to read a type,size & precision to adjust to SQL Server
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public static string GetAdjustedTypeFromRootField(DsField field)
        {
            // The result is always wrapped in an extra pair of parentheses. For example, a type of
            // "varchar(50)" gives "(varchar(50))".
            string sql;
            try
            {
                // A type that already carries a size is kept as it is. A null type throws here and
                // falls to the catch.
                if (field.type.Contains("("))
                    sql = "(" + field.type + ")";
                else if (!field.type.Trim().Equals("") && field.size != null && field.size.Equals("-1"))
                {
                    if (field.type.Contains("(-1)") || field.type.ToLower().Contains("(max)"))
                        sql = "(" + field.type.Replace("-1", "max") + ")";
                    else
                        sql = "(" + field.type + ")";
                }
                else if (field.size != null && field.type.Contains(field.size))
                    sql = "(" + field.type + ")";
                else
                {
                    // A size of "max" or a number above 2000 becomes (max). For example,
                    // "nvarchar" with size "4000" gives "(nvarchar(max))".
                    if (!field.type.Trim().Equals("") && field.size != null &&
                        (field.size.ToLower().Contains("max")
                         || (!string.IsNullOrEmpty(field.size) && float.Parse(field.size) > 2000f)))
                    {
                        sql = "(" + field.type + @"(max))";
                    }
                    else if (field.type.Trim().Equals(""))
                        sql = "(" + "varchar(max)" + ")";
                    else
                    {
                        // For types that GetTypeWithPrecision accepts, precision and scale are
                        // used instead of size. For example, "decimal" with 10 and 2 gives
                        // "(decimal(10,2))", while "varchar" with size 50 gives "(varchar(50))".
                        var myLength = GetTypeWithPrecision(field.type) ? $"{field.precision},{field.scale}" : field.size;
                        sql = "(" + field.type + "(" + myLength + "))";
                    }
                }
            }
            catch
            {
                // Any failure, such as a non-numeric size for float.Parse, falls back to
                // "(varchar(max))".
                sql = "(" + "varchar(max)" + ")";
            }
            return sql;
        }

        /// <summary>
        /// Builds the full path of the CSV file behind a statement: its folder followed by its file
        /// name.
        /// </summary>
        public static string GetFileNameFromCsvStrConn(string sDataSource_StringConnect, int LastSelectedStatementID)
        {
            // Offset just past "Source=", used only when the data source has no stored CSV path.
            var pos = sDataSource_StringConnect.IndexOf("Source=") + 7;
            // An unknown statement id, or a statement whose data source key is not loaded, throws
            // KeyNotFoundException.
            var pathWin = Default.dicDataSource[Default.dicStatement[LastSelectedStatementID].vStatement_DataSource_Key].vDataSource_CsvFilePath;

            if (string.IsNullOrEmpty(pathWin))
                pathWin = sDataSource_StringConnect.Substring(pos, sDataSource_StringConnect.IndexOf(";", pos) - pos).Trim();

            // The statement's table name is preferred, and the statement name is used when the
            // table name is blank.
            var filename = String.IsNullOrEmpty(Default.dicStatement[LastSelectedStatementID].vStatement_DsTableName.Trim()) ?
                Default.dicStatement[LastSelectedStatementID].vStatement_Name_Statement.Trim()
                : Default.dicStatement[LastSelectedStatementID].vStatement_DsTableName.Trim();

            // Each "#" in the name becomes "." before Default.DSUnBracket runs. For example,
            // folder "C:\data" and table "sales#csv" give "C:\data\" followed by the unbracketed
            // "sales.csv".
            pathWin = pathWin + "\\" + Default.DSUnBracket(filename.Replace("#", "."), false);
            return pathWin;
        }
    }

    #region DsGeneric
    // Represents the entire JSON file
    public class GenericRoot
    {
        /// <summary>
        /// Identifier of the source as stored in the JSON.
        /// </summary>
        [JsonProperty("id")]
        public string id { get; set; }
        [JsonProperty("alias")]
        public string alias { get; set; }
        [JsonProperty("type")]
        public string type { get; set; }
        [JsonProperty("database")]
        public string database { get; set; }
        /// <summary>
        /// user and password have no JsonProperty attribute, so they map by their own member names.
        /// </summary>
        public string user { get; set; }
        public string password { get; set; }
        [JsonProperty("ConnString")]
        public string ConnString { get; set; }
        /// <summary>
        /// Data source key of the described source.
        /// </summary>
        [JsonProperty("PK")]
        public int PK { get; set; }
        [JsonProperty("Entity_Key")]
        public int Entity_Key { get; set; }
        [JsonProperty("isDW")]
        public bool isDW { get; set; }
        [JsonProperty("tables")]
        public Dictionary<string, DsTable> tables { get; set; } = new Dictionary<string, DsTable>(StringComparer.OrdinalIgnoreCase);
    }

    // Represents the "key" element
    public class Key
    {
        [JsonProperty("PropertyRef")]
        public SortedList<int, string> PropertyRef { get; set; } = new SortedList<int, string>();
    }

    // Represents the "property" elements
    public class DsField : ICloneable, IComparable<DsField>
    {
        [JsonProperty("name")]
        public string name { get; set; }
        [JsonProperty("type")]
        public string type { get; set; }
        [JsonProperty("alias")]
        public string alias { get; set; }
        /// <summary>
        /// Size is kept as text; GetAdjustedTypeFromRootField treats "-1", "max" or a number above
        /// 2000 as a maximum-size column.
        /// </summary>
        [JsonProperty("size")]
        public string size { get; set; }
        [JsonProperty("precision")]
        public string precision { get; set; }
        [JsonProperty("scale")]
        public string scale { get; set; }
        [JsonProperty("isPk")]
        public bool isPk { get; set; }
        /// <summary>
        /// Marks a column as part of the warehouse key, separate from the source key in isPk.
        /// </summary>
        [JsonProperty("isPkDw")]
        public bool isPkDw { get; set; }

        [JsonProperty("isNull")]
        public bool isNull { get; set; }
        [JsonProperty("sourceType")]
        public string sourceType { get; set; }
        /// <summary>
        /// Set when the type came from the varchar(255) fallback, in the same sense as the flag
        /// returned by SetGenericTypeToDW.
        /// </summary>
        [JsonProperty("isDefault")]
        public bool isDefault { get; set; }
        /// <summary>
        /// No JsonProperty attribute, so it maps by its member name.
        /// </summary>
        public int PkOrder { get; set; }

        public object Clone()
        {
            // MemberwiseClone makes a shallow copy of all properties.
            return MemberwiseClone();
        }

        /// <summary>
        /// Orders fields by name using string.CompareTo, which follows the current culture. A null
        /// other sorts first, and a null name on this field throws.
        /// </summary>
        int IComparable<DsField>.CompareTo(DsField other)
        {
            if (other == null)
                return 1;
            else
                return name.CompareTo(other.name);
        }
    }

    /// <summary>
    /// One table of a source, with its key and its list of fields.
    /// </summary>
    public class DsTable
    {
        [JsonProperty("name")]
        public string name { get; set; }
        [JsonProperty("schema")]
        public string schema { get; set; }
        [JsonProperty("baseTypeName")]
        public string baseTypeName { get; set; }
        [JsonProperty("showName")]
        public string showName { get; set; }
        /// <summary>
        /// Query text tied to this table.
        /// </summary>
        [JsonProperty("statement")]
        public string statement { get; set; }
        [JsonProperty("key")]
        public Key key { get; set; } = new Key();
        [JsonProperty("fields")]
        public List<DsField> fields { get; set; } = new List<DsField>();
    }

    /// <summary>
    /// One mapped column, with every value held as text, including its key flags and isVMax.
    /// </summary>
    public class SourceTargetNew
    {
        public string fieldName { get; set; }
        public string columnType { get; set; }
        public string xpress { get; set; }
        public string isPk { get; set; }
        public string isPkDw { get; set; }
        public string isVMax { get; set; }

    }

    /// <summary>
    /// Result of an OData service document: a context string and a list of entries.
    /// </summary>
    public class ODataV4Root
    {
        public string OdataContext { get; set; }
        public List<Value> value { get; set; }
    }

    /// <summary>
    /// One OData entry with its name, kind, URL and last-change time, all kept as text.
    /// </summary>
    public class Value
    {
        public string name { get; set; }
        public string kind { get; set; }
        public string url { get; set; }
        public string LastModifiedDateTime { get; set; }
    }

    /// <summary>
    /// Same shape as ODataV4Root.
    /// </summary>
    public class Root
    {
        public string OdataContext { get; set; }
        public List<Value> value { get; set; }
    }
    #endregion DsGeneric
}
