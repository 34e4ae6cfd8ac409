/*
 * Keeps the loaded entity in memory in step with the metadata database and runs its loads.
 * SetDataWarehouse, ConstructorDwStringConnection and AssignVirtualDw turn one DataWarehouse row
 * into the shared warehouse connection string and a virtual source under key 1, and GetRegister
 * chains them after reading the Entity row and its sources, then fills dicStatement.
 * DSDWCommitEntityFull writes the entity and its sources back and stamps the page in use;
 * User_Lock and User_UnLock compare and clear those per-page stamps so that concurrent editors
 * notice each other. Session heartbeats, the job stamp and the shared warehouse command support
 * RefreshTableAsync while a load runs. The remaining methods mail the result, fetch the agreement
 * texts and build Excel or CSV connection strings, and most of them log failures through DSUtilLog
 * rather than throw.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;

namespace EvveRo
{
    internal static partial class Default
    {
        #region [ Data warehouse connection ]

        /// <summary>
        /// Copy of vDataWarehouse_StringConnect made at the end of ConstructorDwStringConnection.
        /// RefreshTableAsync opens the shared warehouse connection from this copy, so it must be
        /// rebuilt whenever the warehouse fields change.
        /// </summary>
        public static string sDataWarehouse_StringConnect = string.Empty;
        /// <summary>
        /// Shared warehouse connection. RefreshTableAsync replaces and opens it at the start of
        /// every run and closes it in its finally block, so it is open only while a load is
        /// running.
        /// </summary>
        public static SqlConnection sDataWarehouse_SqlConnection = new SqlConnection();
        /// <summary>
        /// Command bound to the shared connection. RefreshTableAsync recreates it with empty text
        /// and a 1800-second timeout, so every user must set CommandText before executing it.
        /// </summary>
        public static SqlCommand sDataWarehouse_SqlCommand = new SqlCommand();
        public static string sDataSource_StringConnect = string.Empty;

        /// <summary>
        /// The original source kept by ChangeDsButton while its form is reopened as another type;
        /// the new form's Cancel copies it back with CopyNoPK.
        /// </summary>
        public static DSDatasource dataSourceToChange;

        /// <summary>
        /// Loads one DataWarehouse row into the vDataWarehouse_* fields (password decrypted, the
        /// authentication type into vDataSource_AutenticationType, as CTDataWarehouse does).
        /// </summary>
        public static void SetDataWarehouse(string DataWarehouse_Key)
        {
            // An empty key leaves every vDataWarehouse_* field as it was. GetRegister clears those
            // fields before calling, so an entity without a warehouse ends up with them empty.
            if (string.IsNullOrEmpty(DataWarehouse_Key)) return;
            try
            {
                using (var conn = new SqlConnection(sMetaDataSystem_StringConnect))
                {
                    conn.Open();
                    // ISNULL turns a missing AuthenticationType and MultiTenant into 0, so the
                    // int.Parse below always gets a number, and a missing type means SSPI in
                    // ConstructorDwStringConnection. CommandTimeout 0 lets the query wait without
                    // a time limit.
                    var cmd = new SqlCommand(@"SELECT DataWarehouse_key, ServerName, DBName, [Schema], Username, [PasswordE], isnull(AuthenticationType,0), isnull([MultiTenant],0)
                                               FROM [DataWarehouse] WITH (NOLOCK) WHERE DataWarehouse_Key = @DataWarehouse_Key", conn) { CommandTimeout = 0 };
                    // A key that is not an integer throws FormatException here. The catch below
                    // logs it as DW502, and no field is changed.
                    cmd.Parameters.AddWithValue("@DataWarehouse_Key", int.Parse(DataWarehouse_Key.Trim()));
                    using (var dr = cmd.ExecuteReader())
                    {
                        // An unknown key returns quietly. Unlike a failure, it writes no log
                        // entry, and the fields keep their previous values.
                        if (!dr.Read()) return;
                        // display is only a ref target for PSDecrypt, and nothing here reads it
                        // afterwards. FillDictionaryDatasource, by contrast, keeps its counterpart
                        // as vDataSource_PWDisplay.
                        bool display = true;
                        vDataWarehouse_Key = dr.GetValue(0).ToString().Trim();
                        vDataWarehouse_ServerName = dr.GetValue(1).ToString().Trim();
                        vDataWarehouse_DBName = dr.GetValue(2).ToString().Trim();
                        vDataWarehouse_Schema = dr.GetValue(3).ToString().Trim();
                        vDataWarehouse_Username = dr.GetValue(4).ToString().Trim();
                        vDataWarehouse_Password = new RENBELIXCrypto().PSDecrypt(dr.GetValue(5).ToString().Trim(), ref display);
                        // The authentication type goes into the shared
                        // vDataSource_AutenticationType, not into a warehouse field.
                        // ConstructorDwStringConnection and AssignVirtualDw both read it from
                        // there, so anything that changes that field later also changes how the
                        // warehouse string is built.
                        vDataSource_AutenticationType = int.Parse(dr.GetValue(6).ToString());
                        vDataWarehouse_MultiTenant = dr.GetValue(7).ToString().Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                DSUtilLog("[DS ERROR: DW502] Data Warehouse (" + DataWarehouse_Key + ") could not be read. " + ex.Message, GetExceptionInformation(ex).ToString(),
                          gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, false);
            }
        }

        /// <summary>
        /// Builds v/sDataWarehouse_StringConnect from the current warehouse fields, in the forms
        /// CTDataWSQL.MountConnString writes (0 SSPI, 1 SQL login, 2 and 3 Active Directory
        /// Password, other Active Directory Integrated). With no warehouse server, the alternative
        /// metadata string stands for the warehouse, as DSAlternativeMetadata sets it.
        /// </summary>
        public static void ConstructorDwStringConnection()
        {
            // Both parts are trimmed once here. The fields themselves keep any surrounding spaces.
            string server = vDataWarehouse_ServerName.Trim(), db = vDataWarehouse_DBName.Trim();
            // Without a server, the string is replaced only when the alternative metadata flag
            // reads "true" in any letter case. Otherwise the previous vDataWarehouse_StringConnect
            // stays and is copied below unchanged.
            if (string.IsNullOrEmpty(server))
            {
                if (saveIsAlternativeMetadata != null && saveIsAlternativeMetadata.ToLower() == "true")
                    vDataWarehouse_StringConnect = saveAlternativeMetadata;
            }
            else
            {
                // Initial Catalog is left out when the database name is empty, so the login's
                // default database applies. For example, server SRV1 with database DW gives "Data
                // Source=SRV1;Initial Catalog = DW;" before the authentication part is added.
                string baseStr = "Data Source=" + server + ";" + (string.IsNullOrEmpty(db) ? "" : "Initial Catalog = " + db + ";");
                // The authentication type decides the tail. For example, type 1 with user etl adds
                // "Persist Security Info=True;User ID=etl;Password='…';", and type 0 adds SSPI
                // with no credentials.
                switch (vDataSource_AutenticationType)
                {
                    case 0:
                        vDataWarehouse_StringConnect = baseStr + "Integrated Security=SSPI;Persist Security Info=False;";
                        break;
                    case 1:
                        // The password is wrapped in single quotes, so a semicolon inside it stays
                        // part of the value instead of starting a new keyword.
                        vDataWarehouse_StringConnect = baseStr + "Persist Security Info=True;User ID=" + vDataWarehouse_Username.Trim() + ";Password='" + vDataWarehouse_Password.Trim() + "';";
                        break;
                    case 2:
                    case 3:
                        vDataWarehouse_StringConnect = baseStr + "User ID=" + vDataWarehouse_Username.Trim() + ";Password='" + vDataWarehouse_Password.Trim() + "';Authentication=Active Directory Password;";
                        break;
                    default:
                        // Every other value, negative ones included, falls through to Active
                        // Directory Integrated, which sends no user name or password.
                        vDataWarehouse_StringConnect = baseStr + "Authentication=Active Directory Integrated;";
                        break;
                }
            }
            // This copy runs on every path, so after the call the s-field always equals the
            // v-field, even when no branch changed it.
            sDataWarehouse_StringConnect = vDataWarehouse_StringConnect;
        }

        /// <summary>
        /// Registers the warehouse as the virtual SQL Server source under key 1 of dicDataSource
        /// (isDW), the entry ActivateDataWarehouse removes before rebuilding the connection.
        /// </summary>
        public static void AssignVirtualDw()
        {
            // With no warehouse string nothing is registered, and whatever entry key 1 already
            // holds is left as it is.
            if (string.IsNullOrEmpty(vDataWarehouse_StringConnect)) return;
            // Key 1 is assigned, not added, so a repeated call replaces the entry, as would any
            // other source held under key 1. ORead, OPause, header and delimiter values match the
            // defaults that DataSourceColumns gives to a real source with empty columns.
            dicDataSource[1] = new DSDatasource
            {
                vDataSource_Key = 1,
                vDataSource_TypeID = (int)DataSource_Type.MSSQL,
                vDataSource_isDW = true,
                vDataSource_Name = EnvrmDSDWNam,
                vDataSource_Alias = EnvrmDSDWNam,
                vDataSource_ServerName = vDataWarehouse_ServerName,
                vDataSource_DBName = vDataWarehouse_DBName,
                vDataSource_Username = vDataWarehouse_Username,
                vDataSource_Password = vDataWarehouse_Password,
                vDataSource_AutenticationType = vDataSource_AutenticationType,
                vDataSource_Schema = vDataWarehouse_Schema,
                vDataSource_StringConnection = vDataWarehouse_StringConnect,
                vDataWareHouse_StringConnection = vDataWarehouse_StringConnect,
                vDataSource_ORead = 2000,
                vDataSource_OPause = 2000,
                vDataSource_FileHeader = 1,
                vDataSource_CsvFileHeader = 1,
                vDataSource_DelimiterLeftChar = "[",
                vDataSource_DelimiterRightChar = "]",
                vDataSource_DelimiterTableName = 1,
                vDataSource_DelimiterColumnName = 1,
                vDataSource_UpdateMDic = "1900-01-01 00:00:00.000"
            };
        }

        #endregion

        #region [ Entity load ]

        /// <summary>
        /// GetRegister derives vEntity_License from the position in this array plus one. The order
        /// therefore fixes the licence numbers, and new codes can only be appended.
        /// </summary>
        private static readonly string[] LicenceCodes = { "PE", "VA", "DI", "AD", "PR", "EN", "LI", "RU" };

        /// <summary>
        /// Loads the entity vEntity_Key: with fullReload its Entity row, warehouse and data sources
        /// (plus the virtual warehouse source), then the Statement rows of its version into
        /// dicStatement. VersionMode 1 loads the version given in StatementVersion
        /// ("yyyy-MM-dd HH:mm:ss.fff"), 0 the entity's current StatementDate.
        /// </summary>
        public static void GetRegister(bool fullReload, int VersionMode, string StatementVersion)
        {
            // Without a selected entity nothing is loaded, and dicStatement keeps the content of
            // the previous load.
            if (string.IsNullOrEmpty(vEntity_Key)) return;
            try
            {
                // Without fullReload, the Entity row, the sources and the warehouse already in
                // memory are reused, and only the statements and their column lists are read
                // again.
                if (fullReload)
                {
                    string dwKey = string.Empty;
                    using (var conn = new SqlConnection(sMetaDataSystem_StringConnect))
                    {
                        conn.Open();
                        // The metadata server answered, so the flag that suppresses repeated
                        // connection-failure messages is reset here, as ReloadListSite also does.
                        gAppCnstFailIPv4Metadata = false;
                        // SET DATEFORMAT ymd, convert style 126 and replacing T with a space give
                        // every stamp as "yyyy-MM-dd HH:mm:ss.fff". That is the text ParseExact
                        // reads below and User_Lock compares as a string. A NULL stamp reads back
                        // as "".
                        var cmd = new SqlCommand(@"SET DATEFORMAT ymd;
                            SELECT Name_Entity, EntityID, Replace(convert(char(23), [StatementDate], 126), 'T', ' '), SourceSystem, EmailNotification, EmailNotificationSubject,
                                   ISNULL(EmailNotificationType,0), EntityEmailUsername, ISNULL(MetadataETLVersion,''), ISNULL(DebugLevel,0), ISNULL([0_EntityID],0), ISNULL(ETL_License,''), DataWarehouse_Key,
                                   Replace(convert(char(23), [Page_ETL_SavedAt], 126), 'T', ' '), Replace(convert(char(23), [Page_Source_SavedAt], 126), 'T', ' '),
                                   Replace(convert(char(23), [Page_Job_SavedAt], 126), 'T', ' '), Replace(convert(char(23), [Page_Setting_SavedAt], 126), 'T', ' '),
                                   Replace(convert(char(23), [Page_ClientInfo_SavedAt], 126), 'T', ' '), Replace(convert(char(23), [UpdatedAt], 126), 'T', ' ')
                              FROM [Entity] WITH (NOLOCK) WHERE Entity_Key = @Entity_Key AND [Enabled] = 1", conn) { CommandTimeout = 0 };
                        cmd.Parameters.AddWithValue("@Entity_Key", int.Parse(vEntity_Key.Trim()));
                        using (var dr = cmd.ExecuteReader())
                        {
                            // A missing or disabled entity ends the load after log entry 6061.
                            // Fields already held from an earlier entity stay untouched, including
                            // the statements.
                            if (!dr.Read())
                            {
                                DSUtilLog("[DS ERROR: 6061] Entity(" + vEntity_Key + ") not found or disabled.", "_", gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, false);
                                return;
                            }
                            // DBNull becomes "" and every value is trimmed. The ISNULL defaults in
                            // the query keep the int.Parse calls on columns 6, 9 and 10 supplied
                            // with numbers.
                            string Txt(int i) => dr.GetValue(i).ToString().Trim();
                            // The chained assignment keeps the edit copy and the info name equal
                            // to the loaded name.
                            vEntity_Name_Entity = vEditEntity_Name_Entity = DSinfo_ClientSiteName = Txt(0);
                            vEntity_EntityID = DSinfo_ClientSite = Txt(1);
                            // Holds the entity's current StatementDate text. With VersionMode 1 it
                            // is overwritten below by StatementVersion before the statements are
                            // read.
                            vEntity_Version = Txt(2);
                            vEntity_SourceSystem = DSinfo_SouceSystem = Txt(3);
                            vEntity_EmailNotification = Txt(4);
                            vEntity_EmailNotificationSubject = Txt(5);
                            vEntity_EmailNotificationType = int.Parse(Txt(6));
                            vEntity_EntityEmailUsername = Txt(7);
                            vEntity_MetadataETLVersion = Txt(8);
                            vEntity_DebugLevel = int.Parse(Txt(9));
                            vEntity_ColumnContrl = int.Parse(Txt(10));
                            // Worked case: "va" is upper-cased to "VA", which is at index 1, so
                            // the licence is 2. An empty or unknown code gives -1, which is turned
                            // into 0 and so gives licence 1, the same as "PE".
                            int lic = Array.IndexOf(LicenceCodes, Txt(11).ToUpper());
                            vEntity_License = (lic < 0 ? 0 : lic) + 1;
                            // The warehouse key is only kept here. It is used after this
                            // connection is disposed, when SetDataWarehouse opens a connection of
                            // its own.
                            dwKey = Txt(12);
                            vEntity_ETL_SavedAt = Txt(13);
                            vEntity_Source_SavedAt = Txt(14);
                            vEntity_Job_SavedAt = Txt(15);
                            vEntity_Page_Setting_SavedAt = Txt(16);
                            vEntity_ClientInfo_SavedAt = Txt(17);
                            vEntity_UpdatedAt = Txt(18);
                        }
                    }
                    // These are set only after the Entity row was read, so a failed or disabled
                    // lookup leaves the previous selection in them.
                    savepSelect_Entity_Entity_Key = vEntity_Key;
                    savepSelect_Entity_Name_Entity = vEntity_Name_Entity;
                    // The job list belongs to the entity, so GetBatch reads it again.
                    vRefreshSchedule_Job_Key.Clear();
                    metadataObj.Clear();
                    // The sources are reread before the warehouse is set up, so the virtual
                    // warehouse entry built through ActivateDataWarehouse is added on top of the
                    // freshly loaded list.
                    DSToolkit.GetDataSourcesInDB();
                    // Clearing the fields first means that a warehouse row SetDataWarehouse cannot
                    // find leaves them empty, instead of leaving the previous entity's warehouse
                    // in place. vDataSource_AutenticationType is not reset here.
                    vDataWarehouse_ServerName = vDataWarehouse_DBName = vDataWarehouse_Schema = vDataWarehouse_Username = vDataWarehouse_Password = vDataWarehouse_Key = string.Empty;
                    SetDataWarehouse(dwKey);
                    // Must follow SetDataWarehouse, because the warehouse connection is rebuilt
                    // from the fields just read.
                    ActivateDataWarehouse();
                }
                // With VersionMode 1 and an empty StatementVersion, the version already held is
                // kept and parsed below. After a fullReload, that is the entity's current
                // StatementDate text.
                if (VersionMode == 1 && !string.IsNullOrEmpty(StatementVersion))
                    vEntity_Version = StatementVersion.Trim();

                // Cleared before the query, so a failure while reading leaves none of the previous
                // load's statements behind.
                dicStatement.Clear();
                using (var conn = new SqlConnection(sMetaDataSystem_StringConnect))
                {
                    conn.Open();
                    // Mode 1 filters on the exact StatementDate. Every other mode joins Entity, so
                    // only statements whose date equals the entity's current StatementDate are
                    // returned. Both order by StatementID.
                    var cmd = new SqlCommand(VersionMode == 1
                        ? "SELECT stm.* FROM [Statement] stm WITH (NOLOCK) WHERE stm.Entity_Key = @Entity_Key AND stm.[StatementDate] = @StatementDate AND stm.[Enabled] = 1 ORDER BY stm.StatementID"
                        : "SELECT stm.* FROM [Statement] stm WITH (NOLOCK) INNER JOIN [Entity] ent WITH (NOLOCK) ON ent.Entity_Key = stm.Entity_Key AND ent.[StatementDate] = stm.[StatementDate] WHERE stm.Entity_Key = @Entity_Key AND stm.[Enabled] = 1 ORDER BY stm.StatementID", conn) { CommandTimeout = 0 };
                    cmd.Parameters.AddWithValue("@Entity_Key", int.Parse(vEntity_Key.Trim()));
                    // ParseExact accepts only "yyyy-MM-dd HH:mm:ss.fff" in the invariant culture.
                    // A version in any other form throws FormatException, which is logged as 6062
                    // and leaves dicStatement empty.
                    if (VersionMode == 1)
                        cmd.Parameters.Add("@StatementDate", SqlDbType.DateTime).Value = DateTime.ParseExact(vEntity_Version, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                    using (var dr = cmd.ExecuteReader())
                    {
                        // Names are collected once for the result set. Col checks this list with a
                        // case-insensitive match before calling GetOrdinal, which would throw for
                        // an absent name.
                        var cols = Enumerable.Range(0, dr.FieldCount).Select(i => dr.GetName(i)).ToList();
                        // Columns the table may not have read as "" (see the report on Statement columns).
                        string Col(string name) => cols.Contains(name, StringComparer.OrdinalIgnoreCase) && !dr.IsDBNull(dr.GetOrdinal(name)) ? dr[name].ToString().Trim() : string.Empty;
                        // Missing, NULL and non-numeric values all fall back to def. For example,
                        // a NULL StatementType becomes 1 and a NULL isFreeze becomes 0.
                        int ColInt(string name, int def) => int.TryParse(Col(name), out int v) ? v : def;
                        while (dr.Read())
                        {
                            // StatementDate is read directly, so that column must exist, and a
                            // NULL there falls back to the entity version. LoadType is parsed and
                            // turned back into text, so "x" or an empty value is stored as "1".
                            // StructuralModification counts as set only when it equals 1.
                            var stm = new DSStatement
                            {
                                vStatement_ID = ColInt("StatementID", 0),
                                vStatement_Entity_Key = ColInt("Entity_Key", 0),
                                vStatement_DataSource_Key = ColInt("DataSource_Key", 0),
                                vStatement_Name_Statement = Col("Name_Statement"),
                                vStatement_SQLStatement = Col("SQLStatement"),
                                vStatement_SourceTargetColumns = Col("SourceTargetColumns"),
                                vStatementVersion = dr["StatementDate"] is DateTime dt ? dt.ToString("yyyy-MM-dd HH:mm:ss.fff") : vEntity_Version,
                                vStatement_StatementType = ColInt("StatementType", 1),
                                vStatement_DsTableName = Col("DsTableName"),
                                vStatement_DsSchemaName = Col("DsSchemaName"),
                                vStatement_Option = Col("Option"),
                                vStatement_Value = Col("Value"),
                                vStatement_LoadFunction = Col("LoadFunction"),
                                vStatement_LoadType = ColInt("LoadType", 1).ToString(),
                                vStatement_LoadPKColumns = Col("LoadPKColumns"),
                                vStatement_ActiveFilterColumns = Col("ActiveFilterColumns"),
                                vStatement_ReplaceFilterColumns = Col("ReplaceFilterColumns"),
                                vStatement_UpsertFilterColumns = Col("UpsertFilterColumns"),
                                vStatement_LoadOperator = Col("LoadOperator"),
                                vStatement_LoadConstant = Col("LoadConstant"),
                                Work_Ctrl_isFreeze = ColInt("isFreeze", 0),
                                Work_UI_IsStructModify = ColInt("StructuralModification", 0) == 1
                            };
                            // Statement_Key is optional. Without it the key equals StatementID.
                            stm.vStatement_Key = ColInt("Statement_Key", stm.vStatement_ID);
                            // A statement whose source is not in dicDataSource is logged and
                            // skipped, so one disabled source does not stop the rest of the entity
                            // from loading.
                            if (!dicDataSource.ContainsKey(stm.vStatement_DataSource_Key))
                            {
                                DSUtilLog("           - Statement " + stm.vStatement_Name_Statement + " skipped, its data source (" + stm.vStatement_DataSource_Key + ") is not enabled.", "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on, false, false);
                                continue;
                            }
                            // Keyed by StatementID, so two rows with the same ID keep only the
                            // later one in StatementID order.
                            dicStatement[stm.vStatement_ID] = stm;
                        }
                    }
                }
                // Keys are copied with ToList before the loop. This runs in both reload modes, and
                // only statements that still have no column list are filled.
                foreach (int dsKey in dicDataSource.Keys.ToList())
                    DSPopuleteColumnList(dsKey);
                DSUtilLog("   Entity " + vEntity_Name_Entity + " (" + vEntity_EntityID + ") loaded: " + dicDataSource.Count + " sources, " + dicStatement.Count + " statements, version " + vEntity_Version, "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on, false, false);
            }
            catch (Exception ex)
            {
                DSUtilLog("[DS ERROR: 6062] - Entity(" + vEntity_Key + ") load failed. " + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
            }
        }

        /// <summary>
        /// Fixed column order. FillDictionaryDatasource reads these by index 0 to 32, so a column
        /// added or moved here must be matched there. PasswordE is at 29, the plain Password at 3,
        /// and nullable numerics get the same defaults AssignVirtualDw uses.
        /// </summary>
        private const string DataSourceColumns = @"[ServerName],[DBName],[Username],[Password],[TypeID],[DNS],[ExcelFilePath],ISNULL([ExcelFileVersion],0),[OURL],[OSchema],
            ISNULL([ORead],2000),ISNULL([OPause],2000),ISNULL([FileHeader],1),[CsvFilePath],ISNULL([CsvFileHeader],1),ISNULL([CsvFileType],0),ISNULL([CsvFileDelimiter],''),
            DataSource_Key,Name,[Schema],ISNULL(isDW,0),[AccessFilePath],ISNULL([AccessFileVersion],0),ISNULL([DelimiterLeftChar],'['),ISNULL([DelimiterRightChar],']'),
            CAST(ISNULL([DelimiterTableName],1) AS INT),CAST(ISNULL([DelimiterColumnName],1) AS INT),GSpredsheetID,ISNULL([MetadataDictionary],''),ISNULL([PasswordE],''),
            ISNULL([AuthenticationType],0),Replace(convert(char(23), ISNULL(UpdateMDictionary,''), 126), 'T', ' '),ISNULL([DeviceName],'')";

        /// <summary>
        /// Reads one DataSource row again (the columns DSToolkit.GetDataSourcesInDB reads) into its
        /// dicDataSource entry, in place, so a new dictionary or stamp written by a form or by the
        /// agent is seen. A source left Busy is set to None, which the watchdog waits for.
        /// </summary>
        public static void FillDictionaryDatasource(int DataSource_Key)
        {
            // An existing object is updated in place, so anything holding a reference sees the new
            // values. A key not yet present gets a new entry only when the row is found.
            DSDatasource d = dicDataSource.ContainsKey(DataSource_Key) ? dicDataSource[DataSource_Key] : null;
            try
            {
                using (var conn = new SqlConnection(sMetaDataSystem_StringConnect))
                {
                    conn.Open();
                    var cmd = new SqlCommand("SELECT " + DataSourceColumns + " FROM [DataSource] WITH (NOLOCK) WHERE [Enabled] = 1 AND DataSource_Key = @DataSource_Key AND Entity_Key = @Entity_Key", conn) { CommandTimeout = 0 };
                    cmd.Parameters.AddWithValue("@DataSource_Key", DataSource_Key);
                    // A null entity key is sent as "" rather than as a null parameter value.
                    cmd.Parameters.AddWithValue("@Entity_Key", (object)vEntity_Key ?? string.Empty);
                    using (var r = cmd.ExecuteReader())
                    {
                        // When there is no enabled row, the entry is left as it was, password and
                        // connection string included. Only the Busy reset at the end still
                        // applies.
                        if (r.Read())
                        {
                            if (d == null) dicDataSource[DataSource_Key] = d = new DSDatasource();
                            string T(int i) => r.GetValue(i).ToString().Trim();
                            bool isPwEnc = false;
                            // isPwEnc is filled by PSDecrypt and kept as vDataSource_PWDisplay,
                            // which DSDWCommitEntityFull hands back to PSencrypt on save. A
                            // non-empty decrypted value wins; otherwise the plain Password column
                            // is used.
                            string pw = new RENBELIXCrypto().PSDecrypt(T(29), ref isPwEnc);
                            d.vDataSource_ServerName = T(0); d.vDataSource_DBName = T(1); d.vDataSource_Username = T(2);
                            d.vDataSource_Password = string.IsNullOrEmpty(pw) ? T(3) : pw; d.vDataSource_PWDisplay = isPwEnc;
                            d.vDataSource_TypeID = int.Parse(T(4)); d.vDataSource_ODBC_DNS = T(5); d.vDataSource_ExcelFilePath = T(6);
                            d.vDataSource_ExcelFileVersion = int.Parse(T(7)); d.vDataSource_OURL = T(8); d.vDataSource_OSchema = T(9);
                            d.vDataSource_ORead = int.Parse(T(10)); d.vDataSource_OPause = int.Parse(T(11)); d.vDataSource_FileHeader = int.Parse(T(12));
                            d.vDataSource_CsvFilePath = T(13); d.vDataSource_CsvFileHeader = int.Parse(T(14)); d.vDataSource_CsvFileType = int.Parse(T(15));
                            // vDataSource_Key comes from the row, and it equals the requested key
                            // because the query filters on it. The name is also copied to Alias.
                            d.vDataSource_CsvFileDelimiter = T(16); d.vDataSource_Key = int.Parse(T(17)); d.vDataSource_Name = d.vDataSource_Alias = T(18);
                            d.vDataSource_Schema = T(19); d.vDataSource_isDW = int.Parse(T(20)) == 1; d.vDataSource_AccessFilePath = T(21);
                            d.vDataSource_AccessFileVersion = int.Parse(T(22)); d.vDataSource_DelimiterLeftChar = T(23); d.vDataSource_DelimiterRightChar = T(24);
                            d.vDataSource_DelimiterTableName = int.Parse(T(25)); d.vDataSource_DelimiterColumnName = int.Parse(T(26));
                            d.vDataSource_GSpredsheetID = T(27); d.vDataSource_DictionaryMetadada = T(28);
                            d.vDataSource_AutenticationType = int.Parse(T(30)); d.vDataSource_UpdateMDic = T(31); d.vDeviceName = T(32);
                            // The cached connection string is emptied, so no string built from the
                            // old values stays on the entry.
                            d.vDataSource_StringConnection = string.Empty;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A read or parse error is only logged. Fields set before the failing column keep
                // their new values, and the rest keep their old ones.
                DSUtilLog("[DS ERROR: ERL 321," + DSToolkit.LineNumber() + "] - " + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on, false, false);
            }
            // This runs even when the read failed, so a source that was Busy is never left Busy
            // after this call.
            if (d != null && d.vDataSource_Status == DataSourceStatus.Busy)
                d.vDataSource_Status = DataSourceStatus.None;
        }

        /// <summary>
        /// Gives every statement of the source that has no column list the columns stored in its
        /// SourceTargetColumns ("name|type|transform|pk;"), for use when no dictionary is at hand.
        /// </summary>
        public static void DSPopuleteColumnList(int DataSource_Key)
        {
            // Only statements of this source with an empty list are touched, so a list that has
            // already been built is never overwritten.
            foreach (var stm in dicStatement.Values.Where(s => s.vStatement_DataSource_Key == DataSource_Key && s.vStamentColumnsList.Count == 0))
            {
                try
                {
                    // ConvertSTCinSC fills the source side of each entry. The loop then mirrors
                    // name, type and PK onto the target side, so both sides agree until a
                    // dictionary refines them.
                    stm.vStamentColumnsList = stm.ConvertSTCinSC();
                    // The stored entries are the target columns ("name|type|transform|pk").
                    foreach (var c in stm.vStamentColumnsList)
                    {
                        c.TargetColumnName = c.SourceColumnName;
                        c.TargetType = c.SourceType;
                        c.TargetPK = c.SourcePK;
                    }
                }
                catch (Exception ex)
                {
                    // If parsing throws, the assignment above never happens and the statement
                    // keeps its empty list. The other statements of the source are still
                    // processed.
                    DSUtilLog("              " + stm.vStatement_Name_Statement + ", stored column list unreadable: " + ex.Message, "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugMapping_on, false, false);
                }
            }
        }

        /// <summary>Marks the source as no longer awaited by the tree fill (dicProcAwaitActive).</summary>
        public static void DeactivateAwaitDatasource(int DataSource_Key)
        {
            // Only a source that is already tracked is marked. An unknown key is not added, so
            // this never starts a wait.
            if (dicProcAwaitActive.ContainsKey(DataSource_Key))
                dicProcAwaitActive[DataSource_Key] = false;
        }

        /// <summary>
        /// Refills the login's entity list (savepEdit_Entity_Name_Entity / savepEntity_Entity_Key /
        /// savepEntity_EntityID, same index) with the enabled entities of the user RLSTSiteUserN
        /// whose password RLSTSiteUserP matches, and sets vUser_Key.
        /// </summary>
        public static void ReloadListSite()
        {
            // The three lists are cleared together so they stay parallel, and they are empty
            // whenever the login is incomplete or the server cannot be reached.
            savepEdit_Entity_Name_Entity.Clear();
            savepEntity_Entity_Key.Clear();
            savepEntity_EntityID.Clear();
            if (string.IsNullOrEmpty(RLSTSiteUserN) || string.IsNullOrEmpty(RLSTSiteUserP)) return;
            using (var conn = new SqlConnection(sMetaDataSystem_StringConnect))
            {
                try
                {
                    conn.Open();
                    gAppCnstFailIPv4Metadata = false;
                }
                catch (Exception ex)
                {
                    // Only the first failure in a row is logged. The flag stays set until an open
                    // succeeds here or in GetRegister.
                    if (!gAppCnstFailIPv4Metadata)
                    {
                        DSUtilLog("[DS ERROR: N400L]" + gAppCnstMessIPv4Metadata + "\r\n" + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                        gAppCnstFailIPv4Metadata = true;
                    }
                    return;
                }
                try
                {
                    // The join on EntityID lists each enabled entity of an enabled user, and
                    // DISTINCT drops duplicates. Ordering by name fixes the index the three lists
                    // share.
                    var cmd = new SqlCommand(@"SELECT DISTINCT Entity.Entity_Key, Entity.EntityID, Entity.Name_Entity, [User].User_Key
                            FROM [User] INNER JOIN EntityUser ON [User].User_Key = EntityUser.User_Key
                                        INNER JOIN Entity ON EntityUser.EntityID = Entity.EntityID
                            WHERE [User].[Enabled] = 1 AND Entity.[Enabled] = 1 AND [User].UserName = @UserName AND [User].UserPasswordE = @UserPasswordE
                            ORDER BY Entity.Name_Entity", conn) { CommandTimeout = 0 };
                    cmd.Parameters.AddWithValue("@UserName", RLSTSiteUserN.Trim());
                    // The typed password is encrypted and compared with the stored UserPasswordE,
                    // so both must come from the same encrypt routine. A null result is sent as
                    // "".
                    cmd.Parameters.AddWithValue("@UserPasswordE", (object)new RENBELIXCrypto().encrypt(RLSTSiteUserP.Trim()) ?? string.Empty);
                    using (var dr = cmd.ExecuteReader())
                        while (dr.Read())
                        {
                            savepEntity_Entity_Key.Add(dr.GetValue(0).ToString().Trim());
                            savepEntity_EntityID.Add(dr.GetValue(1).ToString().Trim());
                            savepEdit_Entity_Name_Entity.Add(dr.GetValue(2).ToString().Trim());
                            // vUser_Key takes the key of the last row read. With no rows it keeps
                            // its previous value.
                            vUser_Key = dr.GetValue(3).ToString().Trim();
                        }
                }
                catch (Exception ex)
                {
                    DSUtilLog("[DS ERROR: ERL 25,] - " + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, false);
                }
            }
        }

        #endregion

        #region [ Entity save and locks ]

        /// <summary>Page of the screen in use (GALVAZAActivete_ID): its Entity.Page_* columns and held stamp.</summary>
        private static string PageOfArea()
        {
            // Compares with the enum names as text. Any other block, or none at all, maps to
            // Source. The returned word is spliced into column names such as [Page_Job_SavedAt],
            // so it must match an existing column.
            if (GALVAZAActivete_ID == UIBlockUse.Settings.ToString()) return "Setting";
            if (GALVAZAActivete_ID == UIBlockUse.ClientInformation.ToString()) return "ClientInfo";
            if (GALVAZAActivete_ID == UIBlockUse.Job.ToString()) return "Job";
            if (GALVAZAActivete_ID == UIBlockUse.Main.ToString()) return "ETL";
            return "Source";
        }

        /// <summary>Adds name/value pairs as parameters of the command.</summary>
        private static void AddParams(SqlCommand cmd, params object[] nameValues)
        {
            // Pairs are read two at a time, and a trailing name without a value is ignored. A null
            // value becomes DBNull, so the parameter is sent as SQL NULL instead of being left
            // unsupplied.
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
                cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
        }

        /// <summary>
        /// Indexed by TypeID. For example, TypeID 4 is stored with TypeDesc "CSV", and an id
        /// outside 0 to 9 gets an empty description.
        /// </summary>
        private static readonly string[] TypeDescs = { "MS SQL Server", "ODBC", "OData", "MS Excel", "CSV", "MS Access", "PostgreSQL", "Google Sheets", "MySQL", "Oracle" };

        /// <summary>
        /// Commits the entity as held in memory: its Entity fields with the save stamp of the page in
        /// use (Page_*_SavedAt / Page_*_EditingUser, read back into vEntity_*_SavedAt so the watchdog
        /// does not take the save for another user's), and its data sources (all, or only key
        /// DataSource_Key when it is not 0; the virtual warehouse source is not a row). A source not
        /// yet in [DataSource] is inserted and takes its new key.
        /// </summary>
        public static void DSDWCommitEntityFull(int DataSource_Key)
        {
            if (string.IsNullOrEmpty(vEntity_Key)) return;
            // Once another user's save has blocked the Main screen, the save is refused with the
            // watchdog notice and nothing is written.
            if (UserUIWDScBlockUse.Contains($"|{UIBlockUse.Main}|"))
            {
                DSUtilLog("These changes cannot be saved because, " + UserUIWDNotificatin, "", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                return;
            }
            // The page is fixed once, so the stamp columns written and the ones read back below
            // belong to the same screen.
            string page = PageOfArea();
            // The watchdog is paused for the whole save and resumed in the finally block, even
            // when the save fails.
            AsyncUICntrlUserWatchDog_Off();
            try
            {
                using (var conn = new SqlConnection(sMetaDataSystem_StringConnect))
                {
                    conn.Open();
                    // With no logged-in user, the editing user is written as NULL, and the
                    // read-back query below accepts NULL as well.
                    object user = string.IsNullOrEmpty(vUser_Key) ? (object)DBNull.Value : int.Parse(vUser_Key.Trim());
                    int entityKey = int.Parse(vEntity_Key.Trim());
                    // One batch refreshes the session row and updates Entity. Without an EntityID
                    // in memory the entity fields are left out, and only the page stamp, editing
                    // user and UpdatedAt are written. Page_X_SavedAt and UpdatedAt take GETDATE()
                    // in one statement, so they are equal, which the read-back depends on.
                    var cmd = new SqlCommand(@"UPDATE [EntityUserSession] SET [UpdatedAt] = GETDATE() WHERE [RunID] = @RunID;
                        UPDATE [Entity] SET " + (string.IsNullOrEmpty(vEntity_EntityID) ? "" :
                        @"[Name_Entity] = @Name_Entity, [EntityID] = @EntityID, [SourceSystem] = @SourceSystem, [EmailNotification] = @EmailNotification,
                            [EmailNotificationSubject] = @EmailNotificationSubject, [EntityEmailUsername] = @EntityEmailUsername, [0_EntityID] = @ColumnContrl, ") +
                        "[Page_" + page + "_SavedAt] = GETDATE(), [Page_" + page + @"_EditingUser] = @User_Key, [UpdatedAt] = GETDATE() WHERE Entity_Key = @Entity_Key;", conn) { CommandTimeout = 0 };
                    // Null entity texts are sent as "" rather than NULL, so a field cleared in
                    // memory is stored as an empty string.
                    AddParams(cmd,
                        "@RunID", EnvrmProcessID ?? string.Empty, "@Name_Entity", vEntity_Name_Entity ?? string.Empty, "@EntityID", vEntity_EntityID ?? string.Empty,
                        "@SourceSystem", vEntity_SourceSystem ?? string.Empty, "@EmailNotification", vEntity_EmailNotification ?? string.Empty,
                        "@EmailNotificationSubject", vEntity_EmailNotificationSubject ?? string.Empty, "@EntityEmailUsername", vEntity_EntityEmailUsername ?? string.Empty,
                        "@ColumnContrl", vEntity_ColumnContrl, "@User_Key", user, "@Entity_Key", entityKey);
                    cmd.ExecuteNonQuery();

                    // ToList is needed because a new key changes dicDataSource inside the loop. A
                    // DataSource_Key of 0 selects every source, and the isDW entry is never
                    // written.
                    foreach (var d in dicDataSource.Values.Where(s => !s.vDataSource_isDW && (DataSource_Key == 0 || s.vDataSource_Key == DataSource_Key)).ToList())
                    {
                        // Surrounding spaces and single quotes are removed, so "'dbo'" is stored
                        // as dbo. An empty schema or the text NULL in any case is stored as NULL.
                        string schema = (d.vDataSource_Schema ?? "").Trim().Trim('\'');
                        // IF EXISTS checks key and entity together, so a key not registered under
                        // this entity is inserted as a new row. Each branch ends with a SELECT of
                        // the key to keep: the existing key after an update, or SCOPE_IDENTITY
                        // after an insert. Both branches set Enabled to 1.
                        var ds = new SqlCommand(@"
                            IF EXISTS(SELECT 1 FROM [DataSource] WHERE [DataSource_Key] = @DataSource_Key AND [Entity_Key] = @Entity_Key)
                            BEGIN
                                UPDATE [DataSource] SET [Name] = @Name, [TypeID] = @TypeID, [TypeDesc] = @TypeDesc, [Enabled] = 1, [ServerName] = @ServerName, [DBName] = @DBName,
                                    [Username] = @Username, [PasswordE] = @PasswordE, [AuthenticationType] = @AuthenticationType, [Schema] = @Schema, [DNS] = @DNS,
                                    [ExcelFilePath] = @ExcelFilePath, [ExcelFileVersion] = @ExcelFileVersion, [FileHeader] = @FileHeader, [CsvFilePath] = @CsvFilePath,
                                    [CsvFileHeader] = @CsvFileHeader, [CsvFileType] = @CsvFileType, [CsvFileDelimiter] = @CsvFileDelimiter, [AccessFilePath] = @AccessFilePath,
                                    [AccessFileVersion] = @AccessFileVersion, [OURL] = @OURL, [OSchema] = @OSchema, [ORead] = @ORead, [OPause] = @OPause,
                                    [GSpredsheetID] = @GSpredsheetID, [DelimiterLeftChar] = @DelimiterLeftChar, [DelimiterRightChar] = @DelimiterRightChar,
                                    [DelimiterTableName] = @DelimiterTableName, [DelimiterColumnName] = @DelimiterColumnName, [DeviceName] = @DeviceName, [UpdatedAt] = GETDATE()
                                WHERE [DataSource_Key] = @DataSource_Key;
                                SELECT @DataSource_Key;
                            END
                            ELSE
                            BEGIN
                                INSERT INTO [DataSource] ([Entity_Key],[Name],[TypeID],[TypeDesc],[Enabled],[ServerName],[DBName],[Username],[PasswordE],[AuthenticationType],[Schema],[DNS],
                                    [ExcelFilePath],[ExcelFileVersion],[FileHeader],[CsvFilePath],[CsvFileHeader],[CsvFileType],[CsvFileDelimiter],[AccessFilePath],[AccessFileVersion],
                                    [OURL],[OSchema],[ORead],[OPause],[GSpredsheetID],[DelimiterLeftChar],[DelimiterRightChar],[DelimiterTableName],[DelimiterColumnName],[DeviceName],[CreatedAt],[UpdatedAt])
                                VALUES (@Entity_Key,@Name,@TypeID,@TypeDesc,1,@ServerName,@DBName,@Username,@PasswordE,@AuthenticationType,@Schema,@DNS,
                                    @ExcelFilePath,@ExcelFileVersion,@FileHeader,@CsvFilePath,@CsvFileHeader,@CsvFileType,@CsvFileDelimiter,@AccessFilePath,@AccessFileVersion,
                                    @OURL,@OSchema,@ORead,@OPause,@GSpredsheetID,@DelimiterLeftChar,@DelimiterRightChar,@DelimiterTableName,@DelimiterColumnName,@DeviceName,GETDATE(),GETDATE());
                                SELECT CAST(SCOPE_IDENTITY() AS int);
                            END", conn) { CommandTimeout = 0 };
                        // N sends empty or null text as NULL and trims the rest. Unlike the entity
                        // fields above, a cleared source field is therefore stored as NULL.
                        object N(string s) => string.IsNullOrEmpty(s) ? (object)DBNull.Value : s.Trim();
                        // The password is encrypted with PSencrypt using the PWDisplay flag
                        // PSDecrypt set on load, and only PasswordE is written. The plain Password
                        // column is not touched.
                        AddParams(ds,
                            "@DataSource_Key", d.vDataSource_Key, "@Entity_Key", entityKey, "@Name", d.vDataSource_Name ?? string.Empty, "@TypeID", d.vDataSource_TypeID,
                            "@TypeDesc", d.vDataSource_TypeID >= 0 && d.vDataSource_TypeID < TypeDescs.Length ? TypeDescs[d.vDataSource_TypeID] : string.Empty,
                            "@ServerName", N(d.vDataSource_ServerName), "@DBName", N(d.vDataSource_DBName), "@Username", N(d.vDataSource_Username),
                            "@PasswordE", N(new RENBELIXCrypto().PSencrypt(d.vDataSource_Password, d.vDataSource_PWDisplay)), "@AuthenticationType", d.vDataSource_AutenticationType,
                            "@Schema", schema == "" || schema.ToUpper() == "NULL" ? (object)DBNull.Value : schema, "@DNS", N(d.vDataSource_ODBC_DNS),
                            "@ExcelFilePath", N(d.vDataSource_ExcelFilePath), "@ExcelFileVersion", d.vDataSource_ExcelFileVersion, "@FileHeader", d.vDataSource_FileHeader,
                            "@CsvFilePath", N(d.vDataSource_CsvFilePath), "@CsvFileHeader", d.vDataSource_CsvFileHeader, "@CsvFileType", d.vDataSource_CsvFileType,
                            "@CsvFileDelimiter", N(d.vDataSource_CsvFileDelimiter), "@AccessFilePath", N(d.vDataSource_AccessFilePath),
                            "@AccessFileVersion", d.vDataSource_AccessFileVersion, "@OURL", N(d.vDataSource_OURL), "@OSchema", N(d.vDataSource_OSchema),
                            "@ORead", d.vDataSource_ORead, "@OPause", d.vDataSource_OPause, "@GSpredsheetID", N(d.vDataSource_GSpredsheetID),
                            "@DelimiterLeftChar", N(d.vDataSource_DelimiterLeftChar), "@DelimiterRightChar", N(d.vDataSource_DelimiterRightChar),
                            "@DelimiterTableName", d.vDataSource_DelimiterTableName, "@DelimiterColumnName", d.vDataSource_DelimiterColumnName, "@DeviceName", N(d.vDeviceName));
                        // Worked case: a new source held under key 0 is inserted, and SELECT
                        // returns, say, 57. The same object is then removed from key 0 and stored
                        // under 57 with its key updated.
                        int newKey = Convert.ToInt32(ds.ExecuteScalar());
                        if (newKey != d.vDataSource_Key)
                        {
                            dicDataSource.Remove(d.vDataSource_Key);
                            d.vDataSource_Key = newKey;
                            dicDataSource[newKey] = d;
                        }
                    }

                    // Reads UpdatedAt back only if this page's stamp still equals it and the
                    // editing user is this one, or no user is logged in. The text uses the same
                    // format as the stamps GetRegister loads.
                    var back = new SqlCommand("SELECT Top 1 Replace(convert(char(23), [UpdatedAt], 126), 'T', ' ') FROM [Entity] WHERE [Enabled] = 1 AND Entity_Key = @Entity_Key AND [Page_" + page +
                                              "_SavedAt] = UpdatedAt AND ([Page_" + page + "_EditingUser] = @User_Key OR @User_Key IS NULL)", conn);
                    back.Parameters.AddWithValue("@Entity_Key", entityKey);
                    back.Parameters.AddWithValue("@User_Key", user);
                    string savedAt = back.ExecuteScalar()?.ToString().Trim();
                    // No row means another save came in between. The held stamps are then left as
                    // they were, so User_Lock will see a difference on that page.
                    if (!string.IsNullOrEmpty(savedAt))
                    {
                        vEntity_UpdatedAt = savedAt;
                        switch (page)
                        {
                            case "Setting": vEntity_Page_Setting_SavedAt = savedAt; break;
                            case "ClientInfo": vEntity_ClientInfo_SavedAt = savedAt; break;
                            case "Job": vEntity_Job_SavedAt = savedAt; break;
                            case "ETL": vEntity_ETL_SavedAt = savedAt; break;
                            default: vEntity_Source_SavedAt = savedAt; break;
                        }
                    }
                }
                DSUtilLog(savepvUser_UserName + ",Entity saved: " + vEntity_Name_Entity + " - " + GALVAZAActiveteName, "", gAppCnstETLProdNam, gAppCstiActionUserUICode, true, gAppFlagDebugLevel_on, gAppCnstCLActive, false);
            }
            catch (Exception ex)
            {
                // A failure leaves the held stamps unchanged. Sources already written before the
                // failure stay written, because the batches are not inside a transaction.
                DSUtilLog("[DS ERROR: ERL 322," + DSToolkit.LineNumber() + "] Entity save failed - " + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
            }
            finally
            {
                AsyncUICntrlUserWatchDog_On();
            }
        }

        /// <summary>
        /// True when this user may change the entity: while a form is still loading (LockAtivate
        /// false) always; otherwise only if no other user has saved a page of the entity since it
        /// was loaded here (the Page_*_SavedAt / Page_*_EditingUser test of the watchdog). A save by
        /// someone else blocks the Main screen and sets the watchdog notice.
        /// </summary>
        public static bool User_Lock(string Entity_Key, bool LockAtivate)
        {
            // While LockAtivate is false, or without an entity key, the answer is true and nothing
            // is read.
            if (!LockAtivate || string.IsNullOrEmpty(Entity_Key)) return true;
            // An earlier block answers false at once, without a query.
            if (UserUIWDScBlockUse.Contains($"|{UIBlockUse.Main}|")) return false;
            string editor = string.Empty;
            try
            {
                using (var conn = new SqlConnection(sMetaDataSystem_StringConnect))
                {
                    conn.Open();
                    var cmd = new SqlCommand(@"SET DATEFORMAT ymd;
                        SELECT Replace(convert(char(23), [Page_ETL_SavedAt], 126), 'T', ' '), Page_ETL_EditingUser, Replace(convert(char(23), [Page_Source_SavedAt], 126), 'T', ' '), Page_Source_EditingUser,
                               Replace(convert(char(23), [Page_Job_SavedAt], 126), 'T', ' '), Page_Job_EditingUser, Replace(convert(char(23), [Page_Setting_SavedAt], 126), 'T', ' '), Page_Setting_EditingUser,
                               Replace(convert(char(23), [Page_ClientInfo_SavedAt], 126), 'T', ' '), Page_ClientInfo_EditingUser
                          FROM [Entity] WITH (NOLOCK) WHERE Entity_Key = @Entity_Key AND [Enabled] = 1", conn) { CommandTimeout = 0 };
                    cmd.Parameters.AddWithValue("@Entity_Key", int.Parse(Entity_Key.Trim()));
                    // held follows the SELECT order, so column 2*i is page i's stamp and 2*i+1 is
                    // its editor. For example, i = 2 compares Page_Job_SavedAt in column 4 with
                    // vEntity_Job_SavedAt.
                    string[] held = { vEntity_ETL_SavedAt, vEntity_Source_SavedAt, vEntity_Job_SavedAt, vEntity_Page_Setting_SavedAt, vEntity_ClientInfo_SavedAt };
                    string otherKey = string.Empty;
                    using (var dr = cmd.ExecuteReader())
                        if (dr.Read())
                            for (int i = 0; i < held.Length; i++)
                            {
                                string savedAt = dr.GetValue(2 * i).ToString().Trim(), by = dr.GetValue(2 * i + 1).ToString().Trim();
                                // A page counts as taken only when its stamp differs from the one
                                // held, an editor is recorded, and that editor is not this user.
                                // An editor cleared by User_UnLock therefore never blocks. The
                                // first such page decides.
                                if (savedAt != held[i] && by != "" && by != vUser_Key.Trim()) { otherKey = by; break; }
                            }
                    if (otherKey != string.Empty)
                    {
                        var name = new SqlCommand("SELECT [UserName] FROM [User] WITH (NOLOCK) WHERE [User_Key] = @User_Key", conn);
                        name.Parameters.AddWithValue("@User_Key", int.Parse(otherKey));
                        // If the user row is gone, the key itself is shown as the name.
                        editor = (name.ExecuteScalar() ?? otherKey).ToString().Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including an unreachable server or an editor key that is not
                // numeric, lets the user carry on (true).
                DSUtilLog("[DS ERROR: ERL 323," + DSToolkit.LineNumber() + "] - " + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 40, false, gAppFlagDebugLevel_on, gAppCnstCLActive, false);
                return true;
            }
            if (editor == string.Empty) return true;
            // The notice is set before the marker, so DSDWCommitEntityFull has a message to show
            // when it refuses a save.
            UserUIWDNotificatin = editor + " has saved this entity.Close and reopen the entity to enable the Save button.";
            // Appends the Main marker and merges the double bar. For example, "|Job|" plus
            // "|Main|" becomes "|Job|Main|", which the Contains tests above and in
            // DSDWCommitEntityFull match.
            UserUIWDScBlockUse = (UserUIWDScBlockUse + $"|{UIBlockUse.Main}|").Replace("||", "|");
            DSUtilLog(UserUIWDNotificatin, "Lock Instance: " + Entity_Instance.Trim() + " PID: " + EnvrmProcessID, gAppCnstETLProdNam, 30, true, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
            return false;
        }

        /// <summary>
        /// Gives up this user's claim on the entity: the Page_*_EditingUser columns that name this
        /// user are cleared, so the other sessions' watchdogs no longer block on these saves.
        /// </summary>
        public static void User_UnLock(string Entity_Key)
        {
            // Needs a logged-in user. Without one nothing is cleared.
            if (string.IsNullOrEmpty(Entity_Key) || string.IsNullOrEmpty(vUser_Key)) return;
            try
            {
                using (var conn = new SqlConnection(sMetaDataSystem_StringConnect))
                {
                    conn.Open();
                    var sql = new StringBuilder("UPDATE [Entity] SET ");
                    string[] pages = { "ETL", "Source", "Job", "Setting", "ClientInfo" };
                    // One UPDATE covers all five pages. Each editor column is set to NULL only
                    // where it holds this user, and the SavedAt stamps are left as they are.
                    sql.Append(string.Join(", ", pages.Select(p => $"[Page_{p}_EditingUser] = CASE WHEN [Page_{p}_EditingUser] = @User_Key THEN NULL ELSE [Page_{p}_EditingUser] END")));
                    sql.Append(" WHERE Entity_Key = @Entity_Key;");
                    var cmd = new SqlCommand(sql.ToString(), conn) { CommandTimeout = 0 };
                    cmd.Parameters.AddWithValue("@User_Key", int.Parse(vUser_Key.Trim()));
                    cmd.Parameters.AddWithValue("@Entity_Key", int.Parse(Entity_Key.Trim()));
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                DSUtilLog("[DS ERROR: ERL 324," + DSToolkit.LineNumber() + "] - " + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 40, false, gAppFlagDebugLevel_on, gAppCnstCLActive, false);
            }
        }

        /// <summary>
        /// Keeps this process's EntityUserSession row (RunID = process id) alive, as the watchdog
        /// does, while a load runs with the watchdog paused.
        /// </summary>
        private static void SessionHeartbeat()
        {
            // Skipped while the metadata server is flagged unreachable. Any other failure is
            // thrown to the caller, which logs it.
            if (string.IsNullOrEmpty(vEntity_Key) || string.IsNullOrEmpty(EnvrmProcessID) || gAppCnstFailIPv4Metadata) return;
            using (var conn = new SqlConnection(sMetaDataSystem_StringConnect))
            {
                conn.Open();
                // The first beat inserts the row, and later beats only refresh ActiveAt. The row
                // is found by RunID alone.
                var cmd = new SqlCommand(@"IF NOT EXISTS(SELECT 1 FROM [EntityUserSession] WHERE [RunID] = @RunID)
                        INSERT INTO [EntityUserSession] ([Entity_Key],[EntityID],[User_Key],[RunID],[ActiveAt]) VALUES(@Entity_Key, @EntityID, @User_Key, @RunID, GETDATE());
                    ELSE
                        UPDATE [EntityUserSession] SET [ActiveAt] = GETDATE() WHERE [RunID] = @RunID;", conn);
                cmd.Parameters.AddWithValue("@RunID", EnvrmProcessID);
                cmd.Parameters.AddWithValue("@Entity_Key", int.Parse(vEntity_Key.Trim()));
                cmd.Parameters.AddWithValue("@EntityID", vEntity_EntityID ?? string.Empty);
                // A missing user key or "-1" is stored as NULL.
                cmd.Parameters.AddWithValue("@User_Key", string.IsNullOrEmpty(vUser_Key) || vUser_Key == "-1" ? (object)DBNull.Value : int.Parse(vUser_Key.Trim()));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Records the statement being loaded as this process's (LockStatement_Key), keeps the
        /// session alive when the statement changes, and starts the refresh clock that marks held
        /// access (RefreshJob every 30 seconds).
        /// </summary>
        public static void CheckAllowed_access(string Statement_Key, string Name_Statement)
        {
            // The clock is started on the first call, even when the statement has not changed.
            if (!RefreshClock.Enabled) Refresh_Clock();
            // Repeated calls for the same statement stop here, so the heartbeat is sent only when
            // the statement changes.
            if (LockStatement_Key == Statement_Key) return;
            LockStatement_Key = Statement_Key;
            try
            {
                SessionHeartbeat();
            }
            catch (Exception ex)
            {
                // A failed heartbeat is only logged. The statement stays recorded, so the next
                // call for it will not retry.
                DSUtilLog("[DS ERROR: ERL 325," + DSToolkit.LineNumber() + "] " + Name_Statement + " - " + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 40, false, gAppFlagDebugLevel_on, false, false);
            }
        }

        /// <summary>
        /// Releases the statement (or, with "", every access): the statement mark is cleared and,
        /// for "", the refresh clock stops and a process without UI removes its session row.
        /// </summary>
        public static void ReleaseAccess_Allowed(string Statement_Key)
        {
            // An empty key clears any mark. A key that differs from the current mark leaves the
            // mark in place.
            if (string.IsNullOrEmpty(Statement_Key) || Statement_Key == LockStatement_Key)
                LockStatement_Key = string.Empty;
            // Only a full release with an empty key goes on to stop the clock.
            if (!string.IsNullOrEmpty(Statement_Key)) return;
            RefreshClock.Enabled = false;
            // With a UI the session row is kept. Only a process without UI deletes it, and not
            // while the server is flagged unreachable.
            if (gAppCnstUIActive || string.IsNullOrEmpty(EnvrmProcessID) || gAppCnstFailIPv4Metadata) return;
            try
            {
                using (var conn = new SqlConnection(sMetaDataSystem_StringConnect))
                {
                    conn.Open();
                    var cmd = new SqlCommand("DELETE FROM [EntityUserSession] WHERE [RunID] = @RunID", conn);
                    cmd.Parameters.AddWithValue("@RunID", EnvrmProcessID);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                DSUtilLog("[DS ERROR: ERL 326," + DSToolkit.LineNumber() + "] - " + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 40, false, gAppFlagDebugLevel_on, false, false);
            }
        }

        /// <summary>Ends the job's hold: a last RefreshJob stamp and the statement mark cleared.</summary>
        public static void ReleaseAccess_Job()
        {
            // RefreshJob logs its own errors, so the statement mark after it is always cleared.
            RefreshJob();
            LockStatement_Key = string.Empty;
        }

        /// <summary>
        /// Heartbeat of a running load (refresh clock tick, and once when a job starts): keeps the
        /// session alive and stamps the job being run (DSCNTStpBatch) in Job.NowDateTimeUpdate, the
        /// time JobScheduleNextStart reports as the agent's last run.
        /// </summary>
        public static void RefreshJob()
        {
            try
            {
                // The heartbeat runs even without a job. If it throws, the job stamp is skipped
                // and the error is logged below.
                SessionHeartbeat();
                if (string.IsNullOrEmpty(DSCNTStpBatch) || string.IsNullOrEmpty(vEntity_Key) || gAppCnstFailIPv4Metadata) return;
                using (var conn = new SqlConnection(sMetaDataSystem_StringConnect))
                {
                    conn.Open();
                    var cmd = new SqlCommand("UPDATE [Job] SET [NowDateTimeUpdate] = GETDATE() WHERE Entity_Key = @Entity_Key AND Job_Key = @Job_Key", conn);
                    cmd.Parameters.AddWithValue("@Entity_Key", int.Parse(vEntity_Key.Trim()));
                    // DSCNTStpBatch must hold an integer Job_Key. Other text throws and is logged
                    // as ERL 327.
                    cmd.Parameters.AddWithValue("@Job_Key", int.Parse(DSCNTStpBatch.Trim()));
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                DSUtilLog("[DS ERROR: ERL 327," + DSToolkit.LineNumber() + "] - " + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 40, false, gAppFlagDebugLevel_on, false, false);
            }
        }

        #endregion

        #region [ Load running ]

        /// <summary>
        /// Runs the load RefreshProcess asks for: opens the shared warehouse command used by the
        /// table loads, then runs the job DSCNTStpBatch (LoadJob) or the steps in dicRefreshSteps
        /// (LoadStepsNow).
        /// </summary>
        public static void RefreshTableAsync()
        {
            // File names are resolved here only when none is known yet and the work folder is set.
            if (string.IsNullOrEmpty(FileNmAttLOT) && !string.IsNullOrEmpty(PathDirectoryUAPP)) GetFilenames();
            // The step log line starts empty for each run. SendMailRefresh later searches it for "
            // - Failure".
            DSTskEvTbLine = string.Empty;
            try
            {
                // A new connection and command are made for each run. CommandTimeout 1800 gives
                // each warehouse command up to 30 minutes.
                sDataWarehouse_SqlConnection = new SqlConnection(sDataWarehouse_StringConnect);
                sDataWarehouse_SqlConnection.Open();
                sDataWarehouse_SqlCommand = new SqlCommand(string.Empty, sDataWarehouse_SqlConnection) { CommandTimeout = 1800 };
                gAppCnstFailIPDWarehouse = false;
            }
            catch (Exception ex)
            {
                // The failure is reported once until a later run connects. The text goes into
                // ComandResult, which SendMailRefresh treats as a failed run, and no load is
                // started.
                if (!gAppCnstFailIPDWarehouse)
                {
                    ComandResult += "[DS ERROR : 8803b] - " + gAppCnstMessIPv4DataWarehouse + "\r\n";
                    DSUtilLog(ComandResult, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, false);
                    gAppCnstFailIPDWarehouse = true;
                }
                return;
            }
            try
            {
                // A job key runs the whole job. Without one, the queued steps run with
                // UserUIRefreshOn set, after TurnOffBuildColumnsList(true).
                if (!string.IsNullOrEmpty(DSCNTStpBatch))
                    LoadJob(int.Parse(DSCNTStpBatch.Trim()));
                else
                {
                    TurnOffBuildColumnsList(true);
                    UserUIRefreshOn = true;
                    LoadStepsNow();
                }
            }
            finally
            {
                // Runs even when the load throws, so the flag is reset and the warehouse
                // connection closed. The exception itself still reaches the caller.
                UserUIRefreshOn = false;
                // RefreshProcess opens its own connection for the end-of-run commands.
                sDataWarehouse_SqlConnection.Close();
            }
        }

        /// <summary>
        /// Stops the refresh after the metadata connection failed: the running load is cancelled
        /// and the refresh clock stopped.
        /// </summary>
        public static void ETLStopRefresh()
        {
            // The clock is stopped first, so no new heartbeat tick follows the cancellation.
            RefreshClock.Enabled = false;
            try
            {
                // Cancel is called only once, and an already disposed token source is ignored, so
                // the stop message is still set.
                if (!cancelToken.IsCancellationRequested) cancelToken.Cancel();
            }
            catch (ObjectDisposedException) { }
            DSTskEvCpLine = "         Refresh stopped: " + gAppCnstMessIPv4Metadata;
        }

        /// <summary>
        /// Upgrades the installation when the entity's MetadataETLVersion is newer than the running
        /// version: 1 the ETL program (SRV_Update_ETL), otherwise the agent (SRV_Update_Agent). A
        /// version that is not numeric, such as MASTER, is never upgraded.
        /// </summary>
        public static void Installation_Update(int UpdateType)
        {
            if (string.IsNullOrEmpty(vEntity_Key)) return;
            try
            {
                using (var conn = new SqlConnection(sMetaDataSystem_StringConnect))
                {
                    conn.Open();
                    var cmd = new SqlCommand("SELECT Top 1 isnull([MetadataETLVersion],'') FROM [Entity] WITH (NOLOCK) WHERE [Enabled] = 1 AND Entity_Key = @Entity_Key", conn);
                    cmd.Parameters.AddWithValue("@Entity_Key", int.Parse(vEntity_Key.Trim()));
                    // The version is read fresh, so a change made since GetRegister is seen, and
                    // it is kept in vEntity_MetadataETLVersion.
                    vEntity_MetadataETLVersion = (cmd.ExecuteScalar() ?? string.Empty).ToString().Trim();
                }
                // Equal or older versions stop here. A FormatException or OverflowException, from
                // the key or the version comparison, ends the call below without a log entry.
                if (string.IsNullOrEmpty(vEntity_MetadataETLVersion) || CompareCurrentVersion(vEntity_MetadataETLVersion) <= 0) return;
            }
            catch (FormatException) { return; }
            catch (OverflowException) { return; }
            catch (Exception ex)
            {
                DSUtilLog("[DS ERROR : UPG 0010] " + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on, false, false);
                return;
            }
            DSUtilLog(gAppEnv_DeviceUserName + ": upgrade to " + vEntity_MetadataETLVersion + " (from " + gAppCnstETLVersion + ")", "", gAppCnstETLProdNam, 0, true, false, true, false);
            // Type 1 updates the ETL program and passes the bitness of this process (64 or 32).
            // Any other value updates the agent.
            if (UpdateType == 1)
                SRV_Update_ETL(string.Empty, string.Empty, Environment.Is64BitProcess ? 64 : 32, vEntity_EntityID, vEntity_Key);
            else
                SRV_Update_Agent(vEntity_EntityID, vEntity_Key);
        }

        /// <summary>Installs the agent service (DSAgentServiceControl.Download_PelvoTorAgent); true when its exe is in place.</summary>
        public static bool Download_PelvoTorAgent()
        {
            DSAgentServiceControl.Download_PelvoTorAgent();
            // Success is judged only by the service exe in the folder named by the registry value,
            // so an exe that was already there also gives true.
            return File.Exists(DSAgentServiceControl.GetRegistryValue() + "\\PelvoTorAgentService.exe");
        }

        /// <summary>
        /// Mails the refresh result to the entity's notification list (EmailNotification, else
        /// EntityEmailUsername) with the log and summary files: type 0 always, 1 only on failure;
        /// the cloud types (2, 3) and 4 send nothing from here. Same SMTP settings as
        /// SendMailRegister.
        /// </summary>
        public static void SendMailRefresh()
        {
            // A run counts as failed when ComandResult has any text or the step line contains " -
            // Failure".
            bool failed = !string.IsNullOrEmpty(ComandResult.Trim()) || DSTskEvTbLine.Contains(" - Failure");
            // Negative types also send, as type 0 does.
            if (vEntity_EmailNotificationType > 1 || (vEntity_EmailNotificationType == 1 && !failed)) return;
            string recipients = string.IsNullOrEmpty(vEntity_EmailNotification) ? vEntity_EntityEmailUsername : vEntity_EmailNotification;
            // Addresses may be split by ';' or ','. Parts without '@' are dropped, so a three-part
            // list with one such part gives two recipients, and no recipient ends the call.
            var to = (recipients ?? string.Empty).Split(';', ',').Select(s => s.Trim()).Where(s => s.Contains("@")).ToList();
            if (to.Count == 0) return;
            // The entity subject only fills an empty global subject. Once filled, it is kept for
            // later mails from this process.
            if (string.IsNullOrEmpty(gAppCnstMailSubject)) gAppCnstMailSubject = vEntity_EmailNotificationSubject;

            // gAppCnstMailType is read by position: the character at index 1 is the SSL flag and
            // the rest, from index 2, is the port. For example, "?1587" gives SSL on port 587.
            string settingType = gAppCnstMailType, sSmtpEnableSSL;
            int port;
            try
            {
                // A value of one character or less means no SSL on port 25. A port that is not
                // numeric is logged, and no mail is sent.
                if (settingType.Length > 1) { sSmtpEnableSSL = settingType.Substring(1, 1); port = Convert.ToInt32(settingType.Substring(2)); }
                else { sSmtpEnableSSL = "0"; port = 25; }
            }
            catch (Exception e2)
            {
                DSUtilLog("[DS ERROR: ERL 9," + DSToolkit.LineNumber() + "] - " + e2.Message, GetExceptionInformation(e2).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, false);
                return;
            }
            try
            {
                // The sender's display name is encoded with UTF7Encoding(true). Disposing the
                // message after sending also releases the attachment files.
                using (var msg = new MailMessage { From = new MailAddress(gAppCnstMailUsrName, gAppCnstMailUsrDispay, new UTF7Encoding(true)), Priority = MailPriority.Normal, IsBodyHtml = false })
                {
                    string job = string.IsNullOrEmpty(DS_Site_SchTskName) ? DSTskTitleSup : DS_Site_SchTskName;
                    // The subject is the global subject or the entity name, then the job name if
                    // there is one, then " - OK" or " - Failure".
                    msg.Subject = (string.IsNullOrEmpty(gAppCnstMailSubject) ? vEntity_Name_Entity : gAppCnstMailSubject) + (string.IsNullOrEmpty(job) ? "" : " - " + job) + (failed ? " - Failure" : " - OK");
                    msg.Body = vEntity_Name_Entity + " - (" + vEntity_EntityID + ")" + (string.IsNullOrEmpty(job) ? "" : ", " + job) + "\r\n" + gAppEnv_DeviceUserName + ", " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") +
                               "\r\n" + DSTskEvTbLine + "\r\n\r\n" + ComandResult;
                    foreach (string a in to) msg.To.Add(a);
                    // Only attachment files that exist are added, so a missing log or summary does
                    // not stop the mail.
                    foreach (string f in new[] { FileNmSendLg, FileNmAttSHT, FileNmAttSCS })
                        if (!string.IsNullOrEmpty(f) && File.Exists(f)) msg.Attachments.Add(new Attachment(f));
                    var client = new SmtpClient(gAppCnstMailHost, port);
                    // With flag 1, SSL is turned on and the credentials get an empty domain.
                    // Otherwise the same user and password are sent without SSL.
                    if (sSmtpEnableSSL == "1")
                    {
                        client.EnableSsl = true;
                        client.Credentials = new NetworkCredential(gAppCnstMailUsrName, gAppCnstMailUsrPass, "");
                    }
                    else client.Credentials = new NetworkCredential(gAppCnstMailUsrName, gAppCnstMailUsrPass);
                    client.Send(msg);
                }
            }
            catch (Exception ex)
            {
                // A send failure is logged with the recipient list and does not reach the caller.
                DSUtilLog("[DS ERROR: Snd2430] - Failed to send Notification email " + recipients + ", the server response was:" + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, true, false, true, false);
            }
        }

        #endregion

        #region [ Licence agreement and files ]

        /// <summary>
        /// Fetches the EULA (FileDowAgree) and About (FileDowAbout) texts into EULA.txt and
        /// About.txt of the work folder, unless they are already there.
        /// </summary>
        public static void Download_LICENSE()
        {
            // File names are resolved only when the agreement path is still unknown and the work
            // folder is set.
            if (string.IsNullOrEmpty(FileTCIAgree) && !string.IsNullOrEmpty(PathDirectoryUAPP)) GetFilenames();
            // Each pair is [download URL, local path]. A file already present is never fetched
            // again, and a pair without a local path is skipped.
            foreach (var f in new[] { new[] { FileDowAgree, FileTCIAgree }, new[] { FileDowAbout, FileTClAbout } })
            {
                if (string.IsNullOrEmpty(f[1]) || File.Exists(f[1])) continue;
                try
                {
                    using (var client = new WebClient())
                    {
                        try
                        {
                            // The certificate callback is added only around this download and
                            // removed in finally, so it does not stay on the process-wide
                            // ServicePointManager after the call.
                            ServicePointManager.ServerCertificateValidationCallback += SelfSignedForServerHostEasy;
                            client.DownloadFile(new Uri(f[0]), f[1]);
                        }
                        finally
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= SelfSignedForServerHostEasy;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed download is logged and the next file is still tried, so one missing
                    // text does not block the other.
                    DSUtilLog("[DS ERROR: ERL 32," + DSToolkit.LineNumber() + "] - " + f[0] + " " + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on, false, false);
                }
            }
        }

        /// <summary>
        /// Prepares the agreement to be accepted: the client copies (FileClIAgree / FileCliAbout,
        /// named after the chosen entity at login) of the downloaded texts, and the About and EULA
        /// text kept in txDoc_About. Acceptance itself (txDoc_IAgree) is only DSLicense's.
        /// </summary>
        public static void Create_AGREEMENT()
        {
            try
            {
                // A missing text reads as "", and an empty text is neither copied nor joined
                // below.
                string eula = File.Exists(FileTCIAgree) ? File.ReadAllText(FileTCIAgree) : string.Empty;
                string about = File.Exists(FileTClAbout) ? File.ReadAllText(FileTClAbout) : string.Empty;
                if (!string.IsNullOrEmpty(FileClIAgree) && eula != string.Empty) File.WriteAllText(FileClIAgree, eula);
                if (!string.IsNullOrEmpty(FileCliAbout) && about != string.Empty) File.WriteAllText(FileCliAbout, about);
                // About comes first, then a blank line, then the EULA. The blank line appears only
                // when both texts exist.
                string text = (about + (about != string.Empty && eula != string.Empty ? "\r\n\r\n" : "") + eula).Trim();
                // Settings are saved only when the text changed, and missing files never empty the
                // stored text.
                if (text != string.Empty && Properties.Settings.Default.txDoc_About != text)
                {
                    Properties.Settings.Default.txDoc_About = text;
                    Properties.Settings.Default.Save();
                }
            }
            catch (Exception ex)
            {
                DSUtilLog("[DS ERROR: ERL 33," + DSToolkit.LineNumber() + "] - " + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on, false, false);
            }
        }

        /// <summary>
        /// Connection string of an Excel source (ACE OLEDB, as the code expects) after checking the
        /// file can be read; on failure Mserror holds the reason and "" is returned.
        /// </summary>
        public static string DSExcelCheking(string FilePath, string Header, string IMEX)
        {
            // Cleared first, so an empty Mserror after a non-empty return means the check passed.
            Mserror = string.Empty;
            try
            {
                if (!File.Exists(FilePath)) { Mserror = "The file " + FilePath + " was not found."; return string.Empty; }
                // Opening for read with FileShare.ReadWrite shows that the file can be read even
                // while another program has it open. The handle is closed at once.
                using (File.Open(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) { }
                string ext = Path.GetExtension(FilePath).ToLower();
                // The lower-cased extension picks the format: .xls gives Excel 8.0, .xlsb Excel
                // 12.0, .xlsm Excel 12.0 Macro, and anything else, .xlsx included, Excel 12.0 Xml.
                string version = ext == ".xls" ? "Excel 8.0" : ext == ".xlsb" ? "Excel 12.0" : ext == ".xlsm" ? "Excel 12.0 Macro" : "Excel 12.0 Xml";
                // Header and IMEX are inserted as given, so "YES" and "1" give "HDR=YES;IMEX=1"
                // inside the quoted Extended Properties.
                return "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + FilePath + ";Extended Properties=\"" + version + ";HDR=" + Header + ";IMEX=" + IMEX + "\";";
            }
            catch (Exception ex)
            {
                Mserror = ex.Message;
                return string.Empty;
            }
        }

        /// <summary>
        /// Connection string of a CSV source, whose path is the folder of the text files (ACE OLEDB
        /// text driver, as the code expects); on failure Mserror holds the reason and "" is returned.
        /// </summary>
        public static string DSCSVCheking(string FolderPath, string Header)
        {
            Mserror = string.Empty;
            try
            {
                if (!Directory.Exists(FolderPath)) { Mserror = "The folder " + FolderPath + " was not found."; return string.Empty; }
                // Listing the files shows that the folder can be read. The list itself is
                // discarded, and an access failure ends up in Mserror.
                Directory.GetFiles(FolderPath);
                // The folder, not a file, is the Data Source, and each text file in it is
                // addressed as a table. Header is inserted into HDR as given.
                return "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + FolderPath + ";Extended Properties=\"text;HDR=" + Header + ";FMT=Delimited\";";
            }
            catch (Exception ex)
            {
                Mserror = ex.Message;
                return string.Empty;
            }
        }

        #endregion
    }
}
