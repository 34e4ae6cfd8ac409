/*
 * Holds the settings of one data source and moves its metadata dictionary between three forms: the
 * JSON text in vDataSource_DictionaryMetadada, a GenericRoot object cached in Default.metadataObj
 * under the data source key, and a database column (DataSource.MetadataDictionary for sources,
 * DealingProtocol.Return for warehouse targets). MappingDatasource drives a remap: unless the root
 * is kept, it clears the JSON and the cached tables and saves that empty state, then rebuilds
 * through DSControlMetaData, saves again and checks that tables came back. Errors travel through
 * the shared Default.ComandResult string, and a "||" marker in it stops later mapping runs.
 * BuildNowDictionaryMetadada starts such a run in the background and polls it once a second.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EvveRo.RENBELIX.Model {
    /// <summary>
    /// Instances sort by vDataSource_Key through the explicit IComparable implementation, so
    /// List&lt;DSDatasource&gt;.Sort orders them by key.
    /// </summary>
    public class DSDatasource : IComparable<DSDatasource> {
        public Dictionary<string, DSStatement> statements;

        public string vDataSource_StringConnection { get; set; }
        public string vDataSource_Schema { get; set; }
        public string vDataSource_Alias { get; set; }
        public string vDataWareHouse_StringConnection { get; set; }
        public string vDataSource_ServerName { get; set; }
        public string vDataSource_DBName { get; set; }
        public string vDataSource_ODBC_DNS { get; set; }
        public string vDataSource_ExcelFilePath { get; set; }
        public string vDataSource_OURL { get; set; }
        public string vDataSource_OSchema { get; set; }
        public string vDataSource_Username { get; set; }
        public string vDataSource_Password { get; set; }
        public int vDataSource_AutenticationType { get; set; }
        public bool vDataSource_PWDisplay { get; set; }
        public string vDataSource_CsvFilePath { get; set; }
        public string vDataSource_CsvFileDelimiter { get; set; }
        public string vDataSource_Name { get; set; }
        public string vDataSource_InstanceName { get; set; }
        public string vDeviceName { get; set; } = string.Empty;
        public int vDataSource_ExcelFileVersion { get; set; }
        public int vDataSource_FileHeader { get; set; }
        public int vDataSource_ORead { get; set; }
        public int vDataSource_OPause { get; set; }
        public int vDataSource_TypeID { get; set; }
        public int vDataSource_CsvFileHeader { get; set; }
        public int vDataSource_CsvFileType { get; set; }
        public string vDataSource_AccessFilePath { get; set; }
        public int vDataSource_AccessFileVersion { get; set; }
        public int vDataSource_Key { get; set; }
        public bool vDataSource_isDW { get; set; }
        public string sDataSource_Description { get; set; }
        public string vDataSource_DelimiterLeftChar { get; set; }
        public string vDataSource_DelimiterRightChar { get; set; }
        public int vDataSource_DelimiterTableName { get; set; }
        public int vDataSource_DelimiterColumnName { get; set; }
        public string vDataSource_GSpredsheetID { get; set; }
        /// <summary>
        /// Backing value for vDataSource_DictionaryMetadada; UpdateDSetadataInfo reads it directly.
        /// </summary>
        private string dictionaryMetadata { get; set; }
        public string vDataSource_Out_Schema { get; set; } = string.Empty;
        /// <summary>
        /// The getter turns null into "", so Replace, Trim and Contains on this property never meet
        /// a null.
        /// </summary>
        public string vDataSource_DictionaryMetadada {
            get {
                return dictionaryMetadata ?? "";
            }
            set {
                dictionaryMetadata = value;
            }
        }
      
        /// <summary>
        /// Holds the last save time as text read back by UpdateDatasource in "yyyy-MM-dd
        /// HH:mm:ss.fff" form; VerifyOutdated compares only its first 16 characters, which is
        /// minute precision.
        /// </summary>
        public string vDataSource_UpdateMDic { get; set; }
        public string vDataSource_OdataLoadDSTypeXML { get; set; }
        public string vDataSource_OdataLoadDSCharOffset { get; set; }
        public DataSourceStatus vDataSource_Status { get; set; }
        public bool IsDeviceHere { get; set; }


        int IComparable<DSDatasource>.CompareTo(DSDatasource other) {

            // A null other returns 1, so a null orders before any instance.
            if (ReferenceEquals(other, null)) { return 1; }
            return this.vDataSource_Key.CompareTo(other.vDataSource_Key);

        }

        /// <summary>
        /// [enxurrada] Grava o JSON do objeto GenericRoot no dicionário de metadados
        /// </summary>
        public void DSRootToJson(GenericRoot groot, bool forceSendRoot = false) { //Garante que o Root irá para o modelo atual

            // A null root or one without tables changes nothing, not even the stored JSON.
            if (groot == null || groot.tables.Count == 0)
                return;

            #region TABELAS
            StringBuilder bTables = new StringBuilder();
            Default.DSUtilLog(string.Format("              Serializing the DataSource Key({0}) - DSRootToJson", groot.PK), "", Default.gAppCnstETLProdNam, (int)LogLogged.WithEasterEgg, false, Default.gAppFlagDebugLevel_on, false, false);
            try {
                // Unless forced, tables from the stored JSON that groot lacks are merged into
                // groot, and groot's own table wins on a key clash; in this path the JSON property
                // itself is not rewritten, only the caller's groot grows.
                if (!forceSendRoot && !string.IsNullOrEmpty(this.vDataSource_DictionaryMetadada)) {
                    var GenericRootTemp = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.GenericRoot>(this.vDataSource_DictionaryMetadada);
                    foreach (var tb in GenericRootTemp.tables) {
                        if (!groot.tables.ContainsKey(tb.Key))
                            groot.tables.Add(tb.Key, tb.Value);
                    }
                }

                // Forced path: tables with no fields are dropped and their showName values are
                // collected, comma-terminated, in bTables so the error log can name them.
                if (forceSendRoot) {

                    List<string> removeTableList = new List<string>();
                    foreach (var tb in groot.tables) {
                        if (tb.Value.fields.Count == 0) //empty
                        {
                            bTables.Append(String.Format("{0},", tb.Value.showName));
                            removeTableList.Add(tb.Key);
                        }
                    }

                    // Removal runs after the loop because removing entries from a Dictionary
                    // inside its own foreach throws InvalidOperationException.
                    removeTableList.ForEach(t => {
                        groot.tables.Remove(t);
                    });

                    // The merge step is skipped when forced, so stored tables missing from groot
                    // are lost once this replaces the JSON.
                    var g = Newtonsoft.Json.JsonConvert.SerializeObject(groot);
                    this.vDataSource_DictionaryMetadada = g;
                }
            }
            catch (Exception ex) {
                // Any failure, such as stored JSON that does not parse, is only logged; the JSON
                // keeps its old value unless the assignment above already ran.
                Default.DSUtilLog(string.Format("DS Error DSDatasource [line:{0}] - fields: {1}", DSToolkit.LineNumber(), bTables), Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, (int)LogLogged.OnlyEventViewer, true, Default.gAppFlagDebugLevel_on, false, true);
            }
            #endregion
        }

        /// <summary>
        /// Deserializa o objeto para dentro do GenericRoot Obj
        /// </summary>
        public void JsonToDSRoot() {

            try {
                // Empty PropertyRef arrays, with or without a space after the colon, become empty
                // objects before parsing, and the rewritten text is also kept in the property.
                this.vDataSource_DictionaryMetadada = vDataSource_DictionaryMetadada.Replace("\"PropertyRef\": []", "\"PropertyRef\": {}").Replace("\"PropertyRef\":[]", "\"PropertyRef\": {}");
                // The cache entry is keyed by the PK found inside the JSON, not by
                // vDataSource_Key.
                Model.GenericRoot groot = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.GenericRoot>(this.vDataSource_DictionaryMetadada);
                if (groot != null) {
                    string sDNatureza = string.Empty;
                    // A PK missing from dicDataSource throws here; it is swallowed and the log
                    // line simply omits the name.
                    try { sDNatureza = string.Format("{0} ,", Default.dicDataSource[groot.PK].vDataSource_Name); } catch { }

                    Default.DSUtilLog(string.Format("              Deserializing the DataSource {0}Key({1}) - {2}", sDNatureza, groot.PK, "JsonToDSRoot1"), "", Default.gAppCnstETLProdNam, (int)LogLogged.WithEasterEgg, false, Default.gAppFlagDebugLevel_on, false, false);

                    // Add-or-replace, so a second load for the same PK overwrites the cached root.
                    if (!Default.metadataObj.ContainsKey(groot.PK))
                        Default.metadataObj.Add(groot.PK, groot);
                    else
                        Default.metadataObj[groot.PK] = groot;
                }
            }
            catch (Exception ex) {
                Default.DSUtilLog(string.Format("DS Error DSDatasource[0110,{0}] - {1}", DSToolkit.LineNumber(), ex.Message), Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, (int)LogLogged.OnlyEventViewer, true, Default.gAppFlagDebugLevel_on, false, true);
            }
        }

        /// <summary>
        /// Static variant for JSON that is not on an instance: the entry is keyed by dsKey and
        /// stored even when parsing yields null, unlike the instance method.
        /// </summary>
        public static void JsonToDSRoot(int dsKey,string dicMetadata) {

            try {
                string sDNatureza = string.Empty;
                try { sDNatureza = string.Format("{0} ,", Default.dicDataSource[dsKey].vDataSource_Name); } catch { }
                Default.DSUtilLog(string.Format("              Deserializing the DataSource {0}Key({1}) - {2}", sDNatureza, dsKey, "JsonToDSRoot2"), "", Default.gAppCnstETLProdNam, (int)LogLogged.WithEasterEgg, false, Default.gAppFlagDebugLevel_on, false, false);
               
                // A null dicMetadata throws here and ends up in the catch below, leaving
                // metadataObj unchanged.
                dicMetadata = dicMetadata.Replace("\"PropertyRef\": []", "\"PropertyRef\": {}").Replace("\"PropertyRef\":[]", "\"PropertyRef\": {}");
                Model.GenericRoot groot = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.GenericRoot>(dicMetadata);

                if (!Default.metadataObj.ContainsKey(dsKey))
                    Default.metadataObj.Add(dsKey, groot);
                else
                    Default.metadataObj[dsKey] = groot;
            }
            catch (Exception ex) {
                Default.DSUtilLog(string.Format("DS Error DSDatasource[0135,{0}]", DSToolkit.LineNumber()), Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, (int)LogLogged.OnlyEventViewer, true, Default.gAppFlagDebugLevel_on, false, true);
            }
        }

        /// <summary>
        /// [enxurrada] Copia o objeto mantendo o PK com o mesmo número (Problema)
        /// </summary>
        public void Copy(DSDatasource datasourceCopy) {

            // The key is set before the shared copy, so the target ends up identical in key and
            // settings.
            datasourceCopy.vDataSource_Key = this.vDataSource_Key;
            CopyNoPK(datasourceCopy);
        }
        /// <summary>
        /// [enxurrada] Copia o objeto original desconsiderando o PK a fim de evitar erro de PK.
        /// </summary>
        public void CopyNoPK(DSDatasource datasourceCopy) {

            // Copies connection, file, credential, delimiter and dictionary values; Key, Schema,
            // InstanceName, Out_Schema, isDW, Status, IsDeviceHere, UpdateMDic, both Odata fields
            // and statements stay as they were on the target.
            datasourceCopy.vDataSource_ServerName = vDataSource_ServerName;
            datasourceCopy.vDataSource_DBName = vDataSource_DBName;
            datasourceCopy.vDataSource_ODBC_DNS = vDataSource_ODBC_DNS;
            datasourceCopy.vDataSource_ExcelFilePath = vDataSource_ExcelFilePath;
            datasourceCopy.vDataSource_OURL = vDataSource_OURL;
            datasourceCopy.vDataSource_OSchema = vDataSource_OSchema;
            datasourceCopy.vDataSource_Username = vDataSource_Username;
            datasourceCopy.vDataSource_Password = vDataSource_Password;
            datasourceCopy.vDataSource_AutenticationType = vDataSource_AutenticationType;
            datasourceCopy.vDataSource_PWDisplay = vDataSource_PWDisplay;
            datasourceCopy.vDataSource_CsvFilePath = vDataSource_CsvFilePath;
            datasourceCopy.vDataSource_CsvFileDelimiter = vDataSource_CsvFileDelimiter;
            datasourceCopy.vDataSource_ExcelFileVersion = vDataSource_ExcelFileVersion;
            datasourceCopy.vDataSource_FileHeader = vDataSource_FileHeader;
            datasourceCopy.vDataSource_ORead = vDataSource_ORead;
            datasourceCopy.vDataSource_OPause = vDataSource_OPause;
            datasourceCopy.vDataSource_TypeID = vDataSource_TypeID;
            datasourceCopy.vDataSource_CsvFileHeader = vDataSource_CsvFileHeader;
            datasourceCopy.vDataSource_CsvFileType = vDataSource_CsvFileType;
            datasourceCopy.sDataSource_Description = sDataSource_Description;
            datasourceCopy.vDataSource_StringConnection = this.vDataSource_StringConnection;
            datasourceCopy.vDataWareHouse_StringConnection = this.vDataWareHouse_StringConnection;
            datasourceCopy.vDataSource_Alias = this.vDataSource_Alias;
            datasourceCopy.vDataSource_Name = this.vDataSource_Name;
            datasourceCopy.vDataSource_AccessFilePath = this.vDataSource_AccessFilePath;
            datasourceCopy.vDataSource_AccessFileVersion = this.vDataSource_AccessFileVersion;
            datasourceCopy.vDataSource_DelimiterLeftChar = this.vDataSource_DelimiterLeftChar;
            datasourceCopy.vDataSource_DelimiterRightChar = this.vDataSource_DelimiterRightChar;
            datasourceCopy.vDataSource_DelimiterTableName = this.vDataSource_DelimiterTableName;
            datasourceCopy.vDataSource_DelimiterColumnName = this.vDataSource_DelimiterColumnName;
            datasourceCopy.vDataSource_GSpredsheetID = this.vDataSource_GSpredsheetID;
            datasourceCopy.vDataSource_DictionaryMetadada = this.vDataSource_DictionaryMetadada;
            datasourceCopy.vDeviceName = this.vDeviceName;
        }


        /// <summary>
        /// Grava o(s) Dicionário(s) a partir de um DataSource específica.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateDatasource() {

            // A warehouse target writes the JSON into Return of the RequestCode 7 rows whose
            // RequestCommand holds "-rd {key}"; for key 5 the two LIKE patterns match "... -rd 5
            // -x" and a command ending "-rd 5" but not "-rd 51". Empty JSON writes nothing.
            if (this.vDataSource_isDW == true) {
                #region DESTINY
                if (!string.IsNullOrEmpty(this.vDataSource_DictionaryMetadada))
                    Default.MetaDataSystem_ExecuteNonQuery(string.Format("UPDATE [DealingProtocol] SET [Return] = '{0}' where" +
                        "[RequestCode] = 7 and ([RequestCommand] like '%-rd {1} %' or [RequestCommand] like '%-rd {1}');", Default.DSQuotMarks(vDataSource_DictionaryMetadada), vDataSource_Key), 0, true, true);
                #endregion
            }
            else {
                #region SOURCE
                if (!string.IsNullOrEmpty(this.vDataSource_DictionaryMetadada)) {
                    Default.DSUtilLog(string.Format("              Saving information from the {0} Key({1}) DataSource.", vDataSource_Name,vDataSource_Key), "", Default.gAppCnstETLProdNam, (int)LogLogged.WithEasterEgg, false, Default.gAppFlagDebugLevel_on, false, false);
                }
                // Blank or whitespace JSON nulls the column and leaves UpdateMDictionary
                // untouched; otherwise the text goes in through the @MetadataDictionary parameter
                // and the time is stamped with getdate().
                string query = string.Format("UPDATE {0} SET {1} WHERE [DataSource_Key] = {2}", "[DataSource]"
                        , string.IsNullOrEmpty(vDataSource_DictionaryMetadada) || vDataSource_DictionaryMetadada.Trim() == "" ? "[MetadataDictionary] = null" : "[MetadataDictionary] = @MetadataDictionary, UpdateMDictionary = getdate()"
                        , vDataSource_Key);

                try {
                    using (var conn = new SqlConnection(Default.sMetaDataSystem_StringConnect)) {
                        conn.Open();

                        SqlCommand command = new SqlCommand(query, conn);

                        object dicMeta = DBNull.Value;
                        // Whitespace-only JSON is sent as DBNull.
                        if (vDataSource_DictionaryMetadada.Trim() != "") dicMeta = vDataSource_DictionaryMetadada;

                        // Size -1 maps to varchar(max), so long JSON is sent without a length cap.
                        command.Parameters.Add(new SqlParameter("MetadataDictionary", System.Data.SqlDbType.VarChar, -1)).Value = dicMeta;

                        // Cancellation is checked after the connection opens and before execution;
                        // a cancelled run returns quietly and also skips the timestamp read-back
                        // below.
                        try { Default.cancelToken.Token.ThrowIfCancellationRequested(); } catch (Exception) { return; }

                        await command.ExecuteNonQueryAsync();
                    }
                }
                catch (Exception ex) {
                    Default.DSUtilLog(string.Format("DS Error DSDatasource[0150,{0}]", DSToolkit.LineNumber()), Default.GetExceptionInformation(ex).ToString() + query, Default.gAppCnstETLProdNam, (int)LogLogged.OnlyEventViewer, true, Default.gAppFlagDebugLevel_on, false, false);
                    // ComandResult gets this message without the "||" marker, so by itself it does
                    // not trip the gate in MappingDatasource.
                    Default.ComandResult = string.Format("DS Error DSDatasource[0150,{0}]", DSToolkit.LineNumber());
                }

                try {
                    // Reads back the stamp: style 126 gives "yyyy-MM-ddTHH:mm:ss.fff", char(23)
                    // keeps those 23 characters and the T becomes a space, matching the format
                    // VerifyOutdated compares against; on any failure the previous value stays.
                    if (!string.IsNullOrEmpty(vDataSource_DictionaryMetadada))
                        vDataSource_UpdateMDic = Default.MetaDataSystem_ExecuteScalar_Obj(@"SELECT Replace(convert(char(23), ISNULL(UpdateMDictionary,''), 126), 'T', ' ') 
                                    FROM [DataSource] WITH (NOLOCK) WHERE [DataSource_Key] = " + vDataSource_Key, 0).ToString();
                }
                catch { }
                #endregion
            }
        }

        /// <summary>
        /// Update Metadata
        /// </summary>
        /// <param name="keepRoot"></param>
        /// <param name="dataSourceKey"></param>
        /// <param name="tableName">Se desejar limitar o tempo para mapear somente uma tabela</param>
        /// <param name="justTables">default = false, somente as tabelas sem mapear columns</param>
        public static async System.Threading.Tasks.Task MappingDatasource(bool keepRoot, int dataSourceKey, string tableName = "", bool justTables = false) {
            try {
                // When no "||" error is pending and the source is Unavailable, VerifyOutdated may
                // rebuild it first; only if it declines is an error appended, so the check below
                // ends this run.
                if (!Default.ComandResult.Contains("||") && Default.dicDataSource[dataSourceKey].vDataSource_Status == DataSourceStatus.Unavailable && !VerifyOutdated(dataSourceKey))
                    Default.ComandResult += string.Format("||[DS ERROR: 0404,{0}] There was an error communicating with the data source({1}).Check your credentials and try again.If this error persists, contact your data base administrator.", DSToolkit.LineNumber(), Default.dicDataSource[dataSourceKey].vDataSource_Name);
                // Any pending "||" error, earlier or just added, aborts the run, so callers must
                // clear ComandResult first, as BuildNowDictionaryMetadada does.
                if (Default.ComandResult.Contains("||"))
                    return;

                // Without keepRoot the JSON and cached tables are emptied and that empty state is
                // saved (column set to null) before remapping; Task.Run over the async method
                // waits for the save itself.
                if (!keepRoot) {
                    ClearAllDictionaryMetadataInfoFromDataSources(dataSourceKey);
                    await System.Threading.Tasks.Task.Run(() => UpdateDSetadataInfo(dataSourceKey), Default.cancelToken.Token);
                }

                // Key 0: the loop acts only on the entry whose key is 0, and only this branch sets
                // DSTskTitleSup.
                if (dataSourceKey == 0) {
                    foreach (var item in Default.dicDataSource) {
                        if (dataSourceKey == item.Key) {
                            string message = string.Empty;
                            Default.DSTskTitleSup = item.Value.vDataSource_DBName;

                            // TypeID 7 goes through MountGenericRoot4GSheet, every other type
                            // through MountGenericRoot; the two take their arguments in different
                            // orders.
                            if (item.Value.vDataSource_TypeID == 7) {
                                DSControlMetaData.MountGenericRoot4GSheet(justTables, ref message, item.Value, tableName, true);
                            }
                            else {
                                DSControlMetaData.MountGenericRoot(ref message, item.Value, justTables, tableName, true);
                            }

                        }
                    }
                }
                else {
                    DSDatasource dsE = Default.dicDataSource[dataSourceKey];
                    string message = string.Empty;

                    if (dsE.vDataSource_TypeID == 7) {
                        DSControlMetaData.MountGenericRoot4GSheet(justTables, ref message, dsE, tableName, true);
                    }
                    else {
                        DSControlMetaData.MountGenericRoot(ref message, dsE, justTables, tableName, true);
                    }
                }

                // Saves whatever the mount step left in the JSON property.
                await System.Threading.Tasks.Task.Run(() => UpdateDSetadataInfo(dataSourceKey), Default.cancelToken.Token);

                // An empty JSON or an empty tables object, with or without a space in the braces,
                // counts as failure and replaces ComandResult with a "||" error.
                if (string.IsNullOrEmpty(Default.dicDataSource[dataSourceKey].vDataSource_DictionaryMetadada)
                    || Default.dicDataSource[dataSourceKey].vDataSource_DictionaryMetadada.Contains(@"tables"":{ }")
                    || Default.dicDataSource[dataSourceKey].vDataSource_DictionaryMetadada.Contains(@"tables"":{}"))
                    Default.ComandResult = string.Format("||[DS ERROR: 0404,{0}] There was an error communicating with the data source({1}).Check your credentials and try again.If this error persists, contact your data base administrator.", DSToolkit.LineNumber(), Default.dicDataSource[dataSourceKey].vDataSource_Name);
            }
            catch (Exception ex) {
                string sMessage = string.Format("||[DS ERROR: 0404,{0}] There was an error communicating with the data source({1}).Check your credentials and try again.If this error persists, contact your data base administrator.", DSToolkit.LineNumber(), Default.dicDataSource[dataSourceKey].vDataSource_Name);
                // Messages containing "cancel" in any case are not logged, but ComandResult is
                // still set, so a cancelled run also blocks later runs until cleared.
                if (!ex.Message.ToLower().Contains("cancel"))
                    Default.DSUtilLog(sMessage, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, (int)LogLogged.OnlyEventViewer, true, Default.gAppFlagDebugLevel_on, false, true);

                Default.ComandResult = sMessage;
            }
        }
        /// <summary>
        /// Returns true only when the stored stamp's minute differs from the current local minute
        /// and the TypeID is 2 or 7; a stamp shorter than 16 characters throws from Substring.
        /// </summary>
        public static bool VerifyOutdated(int DataSource_Key) {
            Default.DSUtilLog("              Verify Outdated:" + Default.dicDataSource[DataSource_Key].vDataSource_Name, "", Default.gAppCnstETLProdNam, (int)LogLogged.WithEasterEgg, false, Default.gAppFlagDebugLevel_on, false, false);
            // Example: a stamp whose first 16 characters end in "10:15", checked at 10:15:59,
            // compares equal, so nothing is rebuilt and false is returned.
            if (Default.dicDataSource[DataSource_Key].vDataSource_UpdateMDic.Substring(0, 16) != DateTime.Now.ToString("yyyy-MM-dd HH:mm")) {
                if (Default.dicDataSource[DataSource_Key].vDataSource_TypeID == 2 || Default.dicDataSource[DataSource_Key].vDataSource_TypeID == 7) {
                    // The stamp moves to now before the rebuild, so a second call within the same
                    // minute returns false; the rebuild's own result is not used.
                    Default.dicDataSource[DataSource_Key].vDataSource_UpdateMDic = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    BuildNowDictionaryMetadada(DataSource_Key);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Força o Datasource a Mapear seu metadado
        /// </summary>
        /// <param name="DataSource_Key"></param>
        public static bool BuildNowDictionaryMetadada(int DataSource_Key) {
            // Blocks the calling thread while a mapping runs in the background, for up to about
            // six minutes.
            DateTime ini = DateTime.Now;
            DateTime tim = DateTime.Now;
            DSDatasource dsd = Default.dicDataSource[DataSource_Key];
            // Resetting the JSON and ComandResult is required: the loop waits for the JSON to
            // become non-empty again, and a leftover "||" error would stop MappingDatasource at
            // once.
            dsd.vDataSource_Status = DataSourceStatus.None;
            dsd.vDataSource_DictionaryMetadada = "";
            Default.ComandResult = "";
            Default.DSUtilLog("             Force Mapping Dictionary Metadada:" + Default.dicDataSource[DataSource_Key].vDataSource_Name, "", Default.gAppCnstETLProdNam, (int)LogLogged.WithEasterEgg, false, Default.gAppFlagDebugLevel_on, false, false);
            // Runs the full remap with keepRoot false; the task is not awaited, and its progress
            // is seen only through the shared fields polled below.
            var test = System.Threading.Tasks.Task.Run(() => MappingDatasource(false, dsd.vDataSource_Key), Default.cancelToken.Token);
            do {
                // TimeSpan.Minutes is the whole-minute part, so this first holds once six minutes
                // have passed; the source is then marked Unavailable.
                if ((tim - ini).Minutes > 5) {
                    dsd.vDataSource_Status = DataSourceStatus.Unavailable;
                    Default.DSUtilLog("              Timeout the DataSource " + dsd.vDataSource_Name, "", Default.gAppCnstETLProdNam, (int)LogLogged.WithEasterEgg, false, Default.gAppFlagDebugLevel_on, false, false);
                    return false;
                }
                // Any text in ComandResult, an empty DSTskTitleInf or an Unavailable status ends
                // the wait with false.
                if (!string.IsNullOrEmpty(Default.ComandResult) || string.IsNullOrEmpty(Default.DSTskTitleInf) || dsd.vDataSource_Status == DataSourceStatus.Unavailable)
                    return false;
                try { Default.cancelToken.Token.ThrowIfCancellationRequested(); } catch (Exception) { return false; }
                // Polls once a second; the loop ends with true when the mapping has put non-empty
                // JSON back.
                System.Threading.Thread.Sleep(1000);
                tim = DateTime.Now;
            } while (string.IsNullOrEmpty(dsd.vDataSource_DictionaryMetadada));
            return true;
        }

        /// <summary>
        /// Removendo as informações do Root de todas as DataSource.
        /// </summary>
        private static void ClearAllDictionaryMetadataInfoFromDataSources(int dataSourceKey = 0) {
            // A key not in dicDataSource does nothing.
            var dataSource = Default.dicDataSource.ContainsKey(dataSourceKey) ? Default.dicDataSource[dataSourceKey] : null;
            if (dataSource != null) FormatDictionaryMetadataColumn(dataSource);
        }
        private static void FormatDictionaryMetadataColumn(DSDatasource dsd) {
            Default.DSUtilLog(string.Format("              Clearing information from the {0}({1}) DataSource.", dsd.vDataSource_Name, dsd.vDataSource_Key), "", Default.gAppCnstETLProdNam, (int)LogLogged.WithEasterEgg, false, Default.gAppFlagDebugLevel_on, false, false);
            // Only memory is cleared here; the database column is cleared later, by
            // UpdateDSetadataInfo.
            dsd.vDataSource_DictionaryMetadada = string.Empty;
            if (Default.metadataObj.ContainsKey(dsd.vDataSource_Key)) {
                // The cached root keeps its identity and gets a fresh table dictionary, and the
                // old one is emptied for anyone still holding a reference to it.
                Default.metadataObj[dsd.vDataSource_Key].tables.Clear();
                Default.metadataObj[dsd.vDataSource_Key].tables = new Dictionary<string, DsTable>();
            }
        }

        /// <summary>
        /// Atualizando as informações do Root em todas as DataSource.
        /// </summary>
        private static async System.Threading.Tasks.Task UpdateDSetadataInfo(int dataSourceKey = 0) {
            try {
                var dataSource = Default.dicDataSource.ContainsKey(dataSourceKey) ? Default.dicDataSource[dataSourceKey] : null;
                // Saves the source through UpdateDatasource; any failure, including a key missing
                // from dicDataSource, is swallowed and nothing is written.
                if (dataSourceKey == 0 || dataSource != null || (string.IsNullOrEmpty(dataSource.dictionaryMetadata))) await dataSource.UpdateDatasource();
            }
            catch { }
        }
    }
}
