/*
 * Builds and refreshes the form's two trees: source tables under each data-source node, and the
 * column nodes under each DW table (statement) node. Table metadata is read from the cache in
 * Default.metadataObj, keyed by data-source key. When that cache is empty it is first filled from
 * the data source's stored JSON dictionary, and then, if it is still empty, by MappingDatasource.
 * Default.cancelToken is shared: each source-tree expansion disposes it and creates a new one when
 * it finishes. Default.BuildColumnsList is a shared flag with the values 0, 1, 2 and 3, through
 * which background column-list building is stopped and waited for. The rest handles search
 * highlighting across both trees, control enabling tied to the freeze flag, schema rewriting of a
 * query, and the notification label.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX.DatabaseObjects;
using System.Data.SqlClient;
using static EvveRo.RENBELIX.DatabaseObjects.RENBELIXMapping;
namespace EvveRo
{
    public partial class DSMain : Form
    {
        /// <summary>
        /// Rebuilds the column children of a level-1 DW table node, whose parent's Name is the
        /// data-source key and whose own Name is the statement id; nodes at other levels are
        /// returned unchanged. With fromDS true, the mapping and statement-column step is skipped,
        /// so only metadata already cached is used. Any exception is logged and the node is still
        /// returned, possibly with its children already cleared.
        /// </summary>
        public static async Task<TreeNode> ExpandTableColumnsDWTreeView(TreeNode node, bool fromDS, bool IsParse)
        {
            try
            {
                if (node != null)
                {
                    // Shared icon index; the "(Undefined)" nodes added below use it for both their
                    // normal and selected images.
                    DSDesign.Iconcode = IconCode_ColumnBase;
                    if (node.Level == 1)
                    {
                        // Existing children are cleared first so that expanding again does not
                        // duplicate column nodes.
                        if (node.GetNodeCount(false) > 0)
                            node.Nodes.Clear();

                        // int.Parse throws on non-numeric node names; the outer catch logs it, and
                        // the node comes back emptied.
                        int dsKeyNode = int.Parse(node.Parent.Name);
                        int stmId = int.Parse(node.Name);

                        DSDatasource currentDs = DSToolkit.CurrentDataSourceDW();
                        String dictString = Default.dicDataSource[dsKeyNode].vDataSource_DictionaryMetadada;
                        if (!string.IsNullOrEmpty(dictString))
                        {
                            // The JSON is parsed only when this key has no cached tables. A parse
                            // failure is only logged, and the code then falls through to the fresh
                            // empty root below.
                            if (!Default.metadataObj.ContainsKey(dsKeyNode) || Default.metadataObj[dsKeyNode].tables == null || Default.metadataObj[dsKeyNode].tables.Count == 0)
                            {
                                try
                                {
                                    if (!string.IsNullOrEmpty(dictString))
                                        DSDatasource.JsonToDSRoot(dsKeyNode, dictString);
                                }
                                catch (Exception ex)
                                {
                                    Default.DSUtilLog(string.Format("[DS ERROR: 5608 ERL {0}] - {1}", DSToolkit.LineNumber(821), ex.Message), Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on);
                                }
                            }
                        }

                        GenericRoot genericRoot;
                        // The fallback root takes its alias, key, database and DW flag from the
                        // current DW data source. It is not stored in metadataObj, so it exists
                        // only for this call and holds no tables.
                        if (Default.metadataObj.ContainsKey(dsKeyNode) && Default.metadataObj[dsKeyNode].tables != null && Default.metadataObj[dsKeyNode].tables.Count > 0)
                            genericRoot = Default.metadataObj[dsKeyNode];
                        else
                            genericRoot = new GenericRoot
                            {
                                tables = new Dictionary<string, DsTable>(),
                                alias = currentDs.vDataSource_Name,
                                PK = currentDs.vDataSource_Key,
                                Entity_Key = int.Parse(Default.vEntity_Key),
                                database = DSToolkit.GetDbNameValue(currentDs),
                                isDW = currentDs.vDataSource_isDW
                            };

                        // The schema-qualified name built from the node text is used only by
                        // GetTablesFromStatement; the cache lookups use _tableName, which is taken
                        // from the statement.
                        string tableNameFull = String.Format("{0}.{1}", Default.WhatismySchemaName(Default.dicDataSource[dsKeyNode].vDataSource_Schema), node.Text);
                        DSStatement stmCurr = Default.dicStatement[stmId];
                        string _tableName = DSStatement.GetOriginalTableFromStatement(stmCurr);
                        DSStatement stmCurrData = stmCurr;
                        // stmCurrData is the same object as stmCurr, so whatever ColumnConvert
                        // changes lands on the cached statement in dicStatement.
                        ColumnConvert(stmCurrData);
                        DsTable table = null;
                        if (genericRoot.tables.ContainsKey(_tableName))
                            table = genericRoot.tables[_tableName];
                        // There are three ways to get the metadata. If the statement already lists
                        // columns, tables are built from it. Otherwise, if a cached table has
                        // fields, they are copied into the statement's column list. Otherwise that
                        // one table is mapped from the data source.
                        if (!fromDS)
                        {
                            if (Default.dicStatement[stmId].vStamentColumnsList.Count > 0)
                            {
                                BaseMetaData.GetTablesFromStatement(genericRoot, Default.dicStatement[stmId], tableNameFull, currentDs.vDataSource_TypeID);
                            }
                            else
                            {
                                if (table != null && table.fields.Count > 0)
                                {
                                    Default.dicStatement[stmId].InsertFieldsInStmColList(table, stmCurr);
                                    // This branch is reached only when table came from a root read
                                    // out of metadataObj, so dsKeyNode is known to be present
                                    // here.
                                    genericRoot = Default.metadataObj[dsKeyNode];
                                }
                                else
                                {
                                    await DSDatasource.MappingDatasource(true, dsKeyNode, _tableName, false);
                                }
                            }
                            // The table is read again because the steps above may have added it
                            // to, or replaced it in, the cache.
                            if (Default.metadataObj.ContainsKey(dsKeyNode) && Default.metadataObj[dsKeyNode].tables.ContainsKey(_tableName))
                                table = Default.metadataObj[dsKeyNode].tables[_tableName];
                        }
                        var haveMetadataTable = table != null;
                        // The control column list is built only when it is empty or its first
                        // entry is blank. It is built from the light SQL, which is derived from
                        // the full statement when the light SQL is missing.
                        if (stmCurr.Work_CtrlColumnName.Count == 0 || string.IsNullOrEmpty(stmCurr.Work_CtrlColumnName[0]))
                        {
                            BuildColumnList(string.IsNullOrEmpty(stmCurr.vStatement_SQLStatement_Light) ? Light_Statement(stmCurr.vStatement_SQLStatement) : stmCurr.vStatement_SQLStatement_Light, stmCurr);
                        }
                        // ToList makes a copy, so Work_CtrlColumnName itself is not changed
                        // through tComponents. Any names still in the copy after the field loop
                        // become "(Undefined)" nodes.
                        var tComponents = stmCurr.Work_CtrlColumnName.ToList();
                        if (haveMetadataTable)
                        {
                            DsTable tblColumns = table;
                            var tColumnName = string.Empty;

                            foreach (DsField tColumn in tblColumns.fields)
                            {
                                tColumnName = String.Format("{0}_{1}", stmCurr.vStatement_ID.ToString(), tColumn.name);
                                tColumnName = Default.DSUnBracket(tColumnName).Replace("\"", "");

                                // isPk comes from the load PK columns. isPkDw also requires the
                                // lowercased, unbracketed field name to occur as a substring of
                                // the lowercased source-target text. For example, a PK field "id"
                                // counts when that text holds "customerid".
                                tColumn.isPk = RENBELIXMapping.GetColumnContainedIn(stmCurr.vStatement_LoadPKColumns, tColumn.name);
                                tColumn.isPkDw = tColumn.isPk && stmCurr.vStatement_SourceTargetColumns.ToLower().Contains(Default.DSLowerUnBracket(tColumn.name));

                                FillTreeviewWithTableColumns(node, tColumn, tComponents);
                            }

                            foreach (string tComponent in tComponents)
                            {
                                // The display text is the trimmed name plus " (Undefined)", while
                                // Name keeps the untrimmed name.
                                var item = new TreeNode(tComponent.Trim() + " (Undefined)", DSDesign.Iconcode, DSDesign.Iconcode)
                                {
                                    Name = tComponent
                                };
                                node.Nodes.Add(item);
                            }
                        }
                        else if (!(DSDesign.tQueryProp.Trim().Equals(string.Empty)) && IsParse)
                        {
                            FillTreeviewWithFieldListFromQuery(node);
                        }
                    }
                }
                else { Default.DSUtilLog("The source table was not found.", "", Default.gAppCnstETLProdNam, 1, false, false, false, true); }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(String.Format("DS Error [6022,{0}].{1}", DSToolkit.LineNumber(922), ex.Message), Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, false, false, false, true);
            }
            return node;
        }

        /// <summary>
        /// Fills DSDesign.sourceTargetlist for a statement from the first source available: the
        /// source-target text, then the statement's column list. If neither exists and the table is
        /// already cached, the method returns with nothing changed; if the table is not cached, it
        /// is mapped and the list keeps its earlier contents. Every exception is swallowed.
        /// </summary>
        static async Task RecoverDwSourceColumn(int stmId)
        {
            try
            {
                DSStatement stm = Default.dicStatement[stmId];
                string tableName = DSStatement.GetOriginalTableFromStatement(stm);
                List<DSStatementColumns> stmColumn = stm.vStamentColumnsList;
                if (stm.vStatement_SourceTargetColumns != "")
                    DSDesign.sourceTargetlist = UpdateTreeviewTableColumns(stmId);
                else if (HaveStatementColumns(stmColumn))
                    DSDesign.sourceTargetlist = UpdateTreeviewTableColumnsFromStmColumns(stmId, stmColumn);
                else
                {
                    if (HaveMetadataObj(tableName, stm.vStatement_DataSource_Key))
                        return;
                    await DSDatasource.MappingDatasource(true, stm.vStatement_DataSource_Key, tableName, false);
                }

                if (DSDesign.sourceTargetlist.Count > 0)
                {
                    // The dictionary is cleared only when the list has items; with an empty list,
                    // the earlier entries stay.
                    DSDesign.dicSourceTarget.Clear();
                    foreach (var item in DSDesign.sourceTargetlist)
                    {
                        // The key is the statement id, an underscore and the unbracketed field
                        // name. For statement 7 and field F it is "7_" followed by F. When two
                        // items give the same key, the later one replaces the earlier.
                        var key = stmId.ToString() + "_" + Default.DSUnBracket(item.fieldName, false);
                        if (DSDesign.dicSourceTarget.ContainsKey(key))
                            DSDesign.dicSourceTarget[key] = item;
                        else
                            DSDesign.dicSourceTarget.Add(key, item);
                    }
                }
            }
            catch { }
        }

        static bool HaveStatementColumns(List<DSStatementColumns> stmColumns)
        {
            return stmColumns != null && stmColumns.Count > 0;
        }

        /// <summary>
        /// True only when the cache holds this table for this data source and the table has at
        /// least one field.
        /// </summary>
        static bool HaveMetadataObj(string tableName, int dsKey)
        {
            return Default.metadataObj.ContainsKey(dsKey) &&
                   Default.metadataObj[dsKey].tables.ContainsKey(tableName) &&
                   Default.metadataObj[dsKey].tables[tableName].fields.Count > 0;
        }

        void ExpandAllDWTableNodes()
        {
            foreach (TreeNode d in tvwDWTables.Nodes)
                if (d.Level == 0)
                    d.Expand();
        }
        /// <summary>
        /// Sets the controls from bFreeze. For a selected level-1 node, freezing leaves only
        /// verify, statement-column and not-found enabled. For any selected node below the root,
        /// every editing control in the chained assignment, and the Upload_Now menu item, gets
        /// false when frozen and true otherwise. Finally the table icon is refreshed.
        /// </summary>
        void FreezerTableShow()
        {
            if (tvwDWTables.SelectedNode != null)
            {
                if (tvwDWTables.SelectedNode.Level == 1)
                {
                    if (bFreeze)
                    {
                        SetDWTButtonsState(buildDW: false, tableEdit: false, tableDrop: false, tableRecycle: false, tableEditLock: false, tableVerify: true, oDwStamColumn: true, cNotFind: true, errorReturn: false);
                    }
                    else
                    {
                        SetDWTButtonsState(buildDW: true, tableEdit: true, tableDrop: true, tableRecycle: true, tableEditLock: true, tableVerify: true, oDwStamColumn: true, cNotFind: true, errorReturn: true);
                    }
                }
            }
            if (tvwDWTables.SelectedNode != null)
            {
                if (tvwDWTables.SelectedNode.Level > 0)
                {
                    MenuTargetTable.Items["Upload_Now"].Enabled = bFreeze ? b_Upload.Enabled = tPK.Enabled = tEditPK.Enabled = lLTSort.Enabled = PKRequired.Enabled = cUpdatedate.Enabled = cOptionValue.Enabled = lOperator.Enabled = lField.Enabled = lLTHeader.Enabled = rLTAPP.Enabled = rLTUPD.Enabled = rLTRWC.Enabled = rLTRPC.Enabled = lLTDesc.Enabled = TQuery.Enabled = b_Upload.Enabled = false : b_Upload.Enabled = tPK.Enabled = tEditPK.Enabled = lLTSort.Enabled = PKRequired.Enabled = cUpdatedate.Enabled = cOptionValue.Enabled = lOperator.Enabled = lField.Enabled = lLTHeader.Enabled = rLTAPP.Enabled = rLTUPD.Enabled = rLTRWC.Enabled = rLTRPC.Enabled = lLTDesc.Enabled = TQuery.Enabled = b_Upload.Enabled = true;

                }
            }
            // When no node is selected, the next access throws and the empty catch ends the method
            // quietly.
            ControlUIBlockUse();
            try
            {
                if (tvwDWTables.SelectedNode.Level == 1 || tvwDWTables.SelectedNode.Level == 2)
                {
                    // For a column node (level 2), the icon is set on its parent table node.
                    TreeNode node = tvwDWTables.SelectedNode.Level == 1 ? tvwDWTables.SelectedNode : tvwDWTables.SelectedNode.Parent;

                    var currentStm = Default.dicStatement[int.Parse(node.Name)];
                    // The icon depends on the load type, on whether Work_Ctrl_isFreeze equals 1,
                    // and on the editing flag. Setting both image indices keeps the icon the same
                    // when the node is selected.
                    var iconDefault = ChooseDWIconTableCode(int.Parse(currentStm.vStatement_LoadType), currentStm.Work_Ctrl_isFreeze == 1, currentStm.Work_UI_IsEditing);
                    node.SelectedImageIndex = iconDefault;
                    node.ImageIndex = iconDefault;
                    tvwDWTables.Refresh();
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// currIndex is reset, then both trees are walked, source tree first. Match numbering
        /// therefore runs on from the source tree into the DW tree, and searchedResultIndex picks
        /// the nth match overall. A blank search resets the colours.
        /// </summary>
        void FindNodesInTrees()
        {
            currIndex = 0;
            string searchedText = tSearch.Text;
            if (searchedText.Trim() != "")
            {
                foreach (TreeNode treeNode1 in this.tvwSourceTables.Nodes)
                    this.HighlightNode(treeNode1, searchedText);
                foreach (TreeNode treeNode2 in this.tvwDWTables.Nodes)
                    this.HighlightNode(treeNode2, searchedText);
            }
            else
            {
                foreach (TreeNode treeNode1 in this.tvwSourceTables.Nodes)
                    this.HighlightNode(treeNode1, "");
                foreach (TreeNode treeNode2 in this.tvwDWTables.Nodes)
                    this.HighlightNode(treeNode2, "");
            }
        }
        /// <summary>
        /// The match test is a case-insensitive substring test, and nodes are visited parent first,
        /// in display order. For example, with searchedResultIndex 2 and the matches "Orders" then
        /// "OrderLines", "OrderLines" is selected and coloured green and white, and "Orders" is
        /// light green. Nodes that do not match get white, or the system highlight colour if
        /// selected.
        /// </summary>
        void HighlightNode(TreeNode treeNode, string searchedWords)
        {
            TreeView nodeTreeView = treeNode.TreeView;
            if (searchedWords != "" && treeNode.Text.ToUpper().Contains(searchedWords.ToUpper()))
            {
                currIndex++;
                if (searchedResultIndex == currIndex)
                {
                    treeNode.EnsureVisible();
                    nodeTreeView.SelectedNode = treeNode;
                    treeNode.BackColor = Color.Green;
                    treeNode.ForeColor = Color.White;
                }
                else
                {
                    treeNode.BackColor = Color.LightGreen;
                    treeNode.ForeColor = Color.Black;
                }
            }
            else if (treeNode != nodeTreeView.SelectedNode)
            {
                treeNode.BackColor = Color.White;
                treeNode.ForeColor = Color.Black;
            }
            else
            {
                treeNode.BackColor = Color.FromKnownColor(KnownColor.Highlight);
                treeNode.ForeColor = Color.White;
            }
            foreach (TreeNode treeNode1 in treeNode.Nodes)
                this.HighlightNode(treeNode1, searchedWords);
        }
        /// <summary>
        /// Looks for references to other entities' schemas, in both the "id." and the "[id]."
        /// forms, leaving out the current entity and the default DW schema. Each reference found,
        /// in any case, is replaced with "[default]." or with an empty string when no default is
        /// set. For example, with default "dw", "from Sales.Orders" becomes "from [dw].Orders". The
        /// method returns true only if at least one replacement happened, and only then is TQuery
        /// updated. Any exception gives false.
        /// </summary>
        bool ValidStatement(string tStatement)
        {
            bool bValid = false;
            using (SqlConnection dConnection = new SqlConnection(Default.sMetaDataSystem_StringConnect))
            {
                try
                {
                    dConnection.Open();
                    var tSQL = "\r\n" +
                    @"                        SELECT ltrim([EntityID]) + '.'  FROM [Entity]  WHERE Entity_Key <> @EntityKey And EntityID <> @SchemaDefault" + "\r\n" +
                    @"                    Union" + "\r\n" +
                    @"                        SELECT '[' + ltrim([EntityID]) + '].' FROM [Entity] WHERE Entity_Key <> @EntityKey And EntityID <> @SchemaDefault ";
                    var _dwSchema = string.IsNullOrEmpty(Default.vDataWarehouse_Schema_Default) ? "" : "[" + Default.vDataWarehouse_Schema_Default.ToString().Trim() + "].";
                    // A CommandTimeout of 0 makes ADO.NET wait without a time limit.
                    SqlCommand dCommand = new SqlCommand(tSQL, dConnection) { CommandTimeout = 0 };
                    dCommand.Parameters.AddWithValue("@EntityKey", (object)Default.vEntity_Key ?? DBNull.Value);
                    dCommand.Parameters.AddWithValue("@SchemaDefault", Default.vDataWarehouse_Schema_Default ?? string.Empty);
                    SqlDataReader dReader = dCommand.ExecuteReader();

                    while (dReader.Read())
                    {
                        string tValue = dReader.GetValue(0).ToString().Trim().ToLower();
                        // Later rows are tested against the statement as already rewritten by
                        // earlier replacements.
                        if (tStatement.ToLower().Contains(tValue))
                        {
                            bValid = true;
                            tStatement = Default.DSReplace(tStatement, tValue, _dwSchema, StringComparison.CurrentCultureIgnoreCase);
                        }
                    }
                    dReader.Close();
                }
                catch (Exception)
                {
                    bValid = false;
                }
            }
            if (bValid) { TQuery.Text = tStatement; }
            return bValid;
        }
        /// <summary>
        /// Assigning the text again drops earlier formatting. Each pass then finds the next
        /// occurrence and colours its background green. For example, with matches at 0 and 10:
        /// s_start 0 selects the one at 0, then s_start becomes 1, selects the one at 10, becomes
        /// 11, and the loop stops.
        /// </summary>
        void HighlightText(string text)
        {
            int s_start = 0;
            string contentTxt = TQuery.Text;
            TQuery.Text = string.Empty;
            TQuery.Text = contentTxt;
            for (; s_start < TQuery.Text.LastIndexOf(text); s_start = TQuery.Text.IndexOf(text, s_start) + 1)
            {
                TQuery.Find(text, s_start, TQuery.TextLength, RichTextBoxFinds.None);
                TQuery.SelectionBackColor = Color.Green;
            }
        }
        /// <summary>
        /// When nothing is building (enabled with BuildColumnsList 0), the flag is simply set to 3
        /// and the timer disabled. The metadata token is cancelled only when a build is active.
        /// </summary>
        void TurnOffDataSourceMapping()
        {
            if (Default.AsyncUICntrlEnableTableItems.Enabled && Default.BuildColumnsList == 0) { Default.AsyncUICntrlEnableTableItems.Enabled = false; Default.BuildColumnsList = 3; }
            if (Default.AsyncUICntrlEnableTableItems.Enabled || Default.BuildColumnsList != 3)
            {
                metadataControl.CancelToken();
                Default.DSUtilLog("Turn Off Data Source Mapping", "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on);
            }
        }
        /// <summary>
        /// When a build is running, the label warns the user, mapping is cancelled, and the call
        /// blocks until the build stops. The finally block always releases access, replaces
        /// Default.cancelToken with a fresh source and clears the label.
        /// </summary>
        void TurnOffBuildColumnsList()
        {
            if (Default.AsyncUICntrlEnableTableItems.Enabled && Default.BuildColumnsList == 0) { Default.AsyncUICntrlEnableTableItems.Enabled = false; Default.BuildColumnsList = 3; }
            if (Default.AsyncUICntrlEnableTableItems.Enabled || Default.BuildColumnsList != 3)
            {
                try
                {
                    Default.DSUtilLog("Turn Off Build Columns List", "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on);
                    lNotification.Text = "Process in progress is being closed, wait for its completion!";
                    TurnOffDataSourceMapping();
                    WaittoFinishBuildColumnsList();
                }
                catch { }
                finally
                {
                    Default.ReleaseAccess_Allowed("");
                    Default.cancelToken.Dispose();
                    Default.cancelToken = new System.Threading.CancellationTokenSource();
                    lNotification.Text = string.Empty;
                }
            }
        }
        /// <summary>
        /// A value of 1 means running; it is moved to 2, and the loop sleeps one second at a time
        /// for as long as the value stays 2. The method therefore returns only after other code
        /// changes the flag.
        /// </summary>
        void WaittoFinishBuildColumnsList()
        {
            if (Default.AsyncUICntrlEnableTableItems.Enabled && Default.BuildColumnsList == 0) { Default.AsyncUICntrlEnableTableItems.Enabled = false; Default.BuildColumnsList = 3; }
            if (Default.BuildColumnsList == 1)
            {
                do
                {
                    if (Default.BuildColumnsList == 1) { Default.BuildColumnsList = 2; }
                    System.Threading.Thread.Sleep(1000);
                } while (Default.BuildColumnsList == 2) ;
            }
        }
        /// <summary>
        /// The watchdog is turned off while the label is updated and turned back on in finally. The
        /// session count is the number of ';' separators plus one, so "a;b" shows 2; "_" means no
        /// text. At most one recharged data source with metadata is rebuilt per call, because the
        /// loop breaks after it.
        /// </summary>
        void DisplayNotification()
        {
            try
            {
                Default.AsyncUICntrlUserWatchDog_Off();
                if (!string.IsNullOrEmpty(Default.UserUIWDogActive))
                {
                    lNotification.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
                    lNotification.ForeColor = Color.DarkRed;
                    lNotification.TextAlign = ContentAlignment.MiddleCenter;
                    if (Default.UserUIWDogActive != "_")
                    {
                        lNotification.Text = string.Format("Other sessions open: {0}. ", Default.DSCharOccur(Default.UserUIWDogActive, ';') + 1);
                    }
                    else { lNotification.Text = ""; }
                    if (!string.IsNullOrEmpty(Default.UserUIWDNotificatin))
                    {
                        lNotification.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
                        lNotification.ForeColor = Color.DarkRed;
                        lNotification.TextAlign = ContentAlignment.MiddleCenter;
                        lNotification.Text += Default.UserUIWDNotificatin;
                    }
                }
                else
                {
                    if (lNotification.ForeColor == Color.DarkRed) { lNotification.Text = string.Empty; }
                }
                toolTipBtn.SetToolTip(this.lNotification, Default.UserUIWDogActive);
                if (lNotification.Text.StartsWith("refreshed")) { lNotification.Text = string.Empty; }
                if (!Default.gAppCnstFailIPv4Metadata)
                {
                    foreach (KeyValuePair<int, DSDatasource> v in Default.dicDataSource)
                    {
                        if (v.Value.vDataSource_Status == DataSourceStatus.Recharged)
                        {
                            if (Default.gAppCnstFailIPv4Metadata) { return; }
                            DSDatasource.JsonToDSRoot(v.Value.vDataSource_Key, v.Value.vDataSource_DictionaryMetadada);
                            Default.DSUtilLog(Default.savepvUser_UserName + ",Source metadata refreshed: " + Default.dicDataSource[v.Value.vDataSource_Key].vDataSource_Name + " " + (string.IsNullOrEmpty(Default.dicDataSource[v.Value.vDataSource_Key].vDataSource_DictionaryMetadada) ? "There was an undetermined failure, it was not possible to return with the adjusted result, try another time." : ""), "_", Default.gAppCnstETLProdNam, Default.gAppCstiActionUserUICode, true, Default.gAppFlagDebugLevel_on, false, true);
                            // The status is reset before the metadata check, so a refresh that
                            // came back empty is logged and not tried again.
                            Default.dicDataSource[v.Value.vDataSource_Key].vDataSource_Status = DataSourceStatus.None;
                            if (!string.IsNullOrEmpty(Default.dicDataSource[v.Value.vDataSource_Key].vDataSource_DictionaryMetadada))
                            {
                                tvwSourceTables.SelectedNode = null;
                                // The node is removed and added again, and its table nodes are
                                // re-added, so the tree shows the freshly loaded metadata; it is
                                // then selected again by key to set its icon and tooltip.
                                tvwSourceTables.SelectedNode = tvwSourceTables.Nodes.Find(v.Value.vDataSource_Key.ToString(), false)[0];
                                Iconcode = v.Value.vDataSource_isDW ? IconCode_DSDW : ChooseIconCode(v.Value.vDataSource_TypeID);
                                tvwSourceTables.Nodes.Remove(tvwSourceTables.SelectedNode);
                                TreeNode dataX = new TreeNode(v.Value.vDataSource_Key.ToString(), Iconcode, Iconcode)
                                {
                                    Text = v.Value.vDataSource_Alias,
                                    Name = v.Key.ToString(),
                                    ToolTipText = ""
                                };
                                tvwSourceTables.Nodes.Add(dataX);
                                AddTableNodesUsingDicDatasource(v.Value.vDataSource_Key);
                                tvwSourceTables.SelectedNode = null;
                                tvwSourceTables.SelectedNode = tvwSourceTables.Nodes.Find(v.Value.vDataSource_Key.ToString(), false)[0];
                                Iconcode = v.Value.vDataSource_isDW ? IconCode_DSDW : ChooseIconCode(v.Value.vDataSource_TypeID);
                                string tToolTip = v.Value.vDataSource_isDW ? Default.EnvrmDSDWNam : DSToolkit.GetDsCard(v.Value);
                                tvwSourceTables.SelectedNode.SelectedImageIndex = Iconcode;
                                tvwSourceTables.SelectedNode.ImageIndex = Iconcode;
                                tvwSourceTables.SelectedNode.ToolTipText = tToolTip;
                                break;
                            }
                        }
                    }
                }
            }
            finally { Default.AsyncUICntrlUserWatchDog_On(); }
        }
        /// <summary>
        /// Stops any column build first, then reloads the metadata for this one key. ConfirmReturn
        /// decides between refreshing that source and rebuilding every source node and committing
        /// the entity. Edit mode is then reset and parameters are saved.
        /// </summary>
        async void DisplayDataSource(int dsKey)
        {
            TurnOffBuildColumnsList();
            if (Default.gAppFlagDebugMapping_on) { Default.DSDebugMode("               Load Table List"); }
            DSControlMetaData.LoadMetadataObject(true, "", new int[] { dsKey });
            if (Default.ConfirmReturn)
                await RefreshDataSourceAsync(dsKey);
            else
            {
                AddDataSourceNodesUsingDicDatasource();
                Default.DSDWCommitEntityFull(0);
            }
            Editmode = 0;
            Edit_display();
            RENBELIXParameters.SaveParameters();
        }
        /// <summary>
        /// Appends one node for each cached table under the data-source node without clearing
        /// existing children. It does nothing if the node is missing or the dictionary is blank.
        /// The JSON is parsed on a worker thread. The finally block runs on every path, including
        /// the early return, replacing the token and clearing the wait flag.
        /// </summary>
        public async Task ExpandTablesInDataSourceWithDicDatasource(int dataSourceKey)
        {
            string dicMetadata;
            try
            {
                dicMetadata = Default.dicDataSource[dataSourceKey].vDataSource_DictionaryMetadada.Trim();
                if (tvwSourceTables.Nodes.ContainsKey(dataSourceKey.ToString()) && !(string.IsNullOrEmpty(dicMetadata)))
                {
                    Iconcode = 0;
                    if (!Default.metadataObj.ContainsKey(dataSourceKey) || Default.metadataObj[dataSourceKey].tables == null || Default.metadataObj[dataSourceKey].tables.Count == 0)
                    {
                        try
                        {
                            await Task.Run((System.Action)delegate { DSDatasource.JsonToDSRoot(dataSourceKey, dicMetadata); }, Default.cancelToken.Token);
                        }
                        catch (Exception ex) { Default.DSUtilLog(string.Format("[DS ERROR: ExpandTablesInDataSource ERL {0}] - {1}", DSToolkit.LineNumber(1330), ex.Message), Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on); }
                    }

                    GenericRoot genericRoot;
                    if (Default.metadataObj.ContainsKey(dataSourceKey) && Default.metadataObj[dataSourceKey].tables != null && Default.metadataObj[dataSourceKey].tables.Count > 0)
                        genericRoot = Default.metadataObj[dataSourceKey];
                    else
                        return;

                    foreach (KeyValuePair<string, DsTable> item in genericRoot.tables)
                    {
                        // Adds each table's name to the shared progress text.
                        Default.DSTskEvTbLine = Default.DSTskEvTbLine + Environment.NewLine + " " + item.Value.showName;

                        var tNodeText = Default.DSUnBracket(item.Value.showName);
                        // Replace removes every "dbo." in the text, not just the leading one;
                        // "dbo.Orders" shows as "Orders". Tag keeps the data-source key and the
                        // full dictionary key, for example "3_" followed by the key for source 3.
                        if (tNodeText.StartsWith("dbo."))
                            tNodeText = tNodeText.Replace("dbo.", "");

                        TreeNode tTableNode = new TreeNode(tNodeText, Iconcode_DS_Table, Iconcode_DS_Table)
                        {
                            Name = tNodeText,
                            ToolTipText = tNodeText,
                            Tag = dataSourceKey.ToString() + "_" + item.Key
                        };
                        tvwSourceTables.Nodes[dataSourceKey.ToString()].Nodes.Add(tTableNode);
                    }
                }
            }
            catch (Exception ex) { Default.DSUtilLog(string.Format("[DS ERROR: Mn 1460,{0}] Generic failure in filling DataSources!", DSToolkit.LineNumber(1362)), Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, true); HideLoading(); }
            finally
            {
                if (Default.cancelToken != null)
                {
                    Default.cancelToken.Dispose(); Default.cancelToken = new System.Threading.CancellationTokenSource();
                }
                Default.DeactivateAwaitDatasource(dataSourceKey);
            }
        }
        /// <summary>
        /// Rebuilds a source node's table children from scratch; it returns at once when
        /// ComandResult contains "||". The JSON is parsed on the calling thread here, and the root
        /// node is expanded unless expandRoot is false. Errors are logged and hide the loading
        /// indicator.
        /// </summary>
        public async Task ExpandTablesInDataSource(int dataSourceKey, bool expandRoot = true)
        {
            try
            {
                if (Default.ComandResult.Contains("||")) { return; }
                Iconcode = 0;
                Default.DSTskTitleSup = string.Empty;
                llPreviewMode.Text = Default.DSTskTitleSup;

                if (tvwSourceTables.Nodes.ContainsKey(dataSourceKey.ToString()) && tvwSourceTables.Nodes[dataSourceKey.ToString()].Nodes != null)
                    tvwSourceTables.Nodes[dataSourceKey.ToString()].Nodes.Clear();

                DSDatasource objDs = Default.dicDataSource[dataSourceKey];
                string dicMetadata = objDs.vDataSource_DictionaryMetadada.Trim();
                if (!Default.metadataObj.ContainsKey(dataSourceKey) || Default.metadataObj[dataSourceKey].tables == null || Default.metadataObj[dataSourceKey].tables.Count == 0)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(dicMetadata))
                            DSDatasource.JsonToDSRoot(dataSourceKey, dicMetadata);
                    }
                    catch (Exception ex) { Default.DSUtilLog(string.Format("[DS ERROR: ExpandTablesInDataSource ERL {0}] - {1}", DSToolkit.LineNumber(1406), ex.Message), Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on); }
                }

                if (Default.metadataObj.ContainsKey(dataSourceKey) && Default.metadataObj[dataSourceKey].tables != null && Default.metadataObj[dataSourceKey].tables.Count > 0)
                {
                    // The alias is refreshed from the data source's current name, so a rename
                    // shows in the cached root.
                    Default.metadataObj[dataSourceKey].alias = objDs.vDataSource_Name;
                }
                else
                {
                    GenericRoot emptyRoot = new GenericRoot
                    {
                        tables = new Dictionary<string, DsTable>(),
                        alias = Default.dicDataSource[dataSourceKey].vDataSource_Name,
                        PK = Default.dicDataSource[dataSourceKey].vDataSource_Key,
                        Entity_Key = int.Parse(Default.vEntity_Key),
                        database = DSToolkit.GetDbNameValue(Default.dicDataSource[dataSourceKey]),
                        isDW = Default.dicDataSource[dataSourceKey].vDataSource_isDW
                    };
                }
                // Mapping runs only in parse mode and only when the cache is still empty after the
                // JSON load. The table nodes cleared above are refilled in either mode.
                if (IsParse)
                {
                    if (!Default.metadataObj.ContainsKey(dataSourceKey) || Default.metadataObj[dataSourceKey].tables == null || Default.metadataObj[dataSourceKey].tables.Count == 0)
                    {
                        llPreviewMode.Text = Default.DSTskTitleSup;
                        // Task.Run unwraps the async lambda's task, so the await lasts until the
                        // mapping completes. The token only stops the work if it is cancelled
                        // before the task starts.
                        await Task.Run(() => DSDatasource.MappingDatasource(true, dataSourceKey, "", true), Default.cancelToken.Token);
                    }
                }
                // The indexer returns null for a missing key, and in that case all source nodes
                // are rebuilt before filling.
                if (tvwSourceTables.Nodes[dataSourceKey.ToString()] == null)
                    AddDataSourceNodesUsingDicDatasource();

                ExpandTablesNodesUsingMetadataObj(dataSourceKey);

                if (expandRoot) { tvwSourceTables.Nodes[dataSourceKey.ToString()].Expand(); }
            }
            catch (Exception ex) { Default.DSUtilLog(string.Format("[DS ERROR: Mn 1460,{0}] Generic failure in filling DataSources!", DSToolkit.LineNumber(1450)), Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, true); HideLoading(); }
            finally
            {
                if (Default.cancelToken != null)
                {
                    Default.cancelToken.Dispose(); Default.cancelToken = new System.Threading.CancellationTokenSource();
                }
            }
        }

        /// <summary>
        /// Blocks the calling thread: it waits two seconds, then polls every second, showing the
        /// table being converted, until BuildColumnsList reaches 3. The final wait returns at once
        /// at 3. It then clears the label and resets the conversion flag.
        /// </summary>
        void ConvertVersion()
        {
            System.Threading.Thread.Sleep(2000);
            do
            {
                System.Threading.Thread.Sleep(1000);
                if (!string.IsNullOrEmpty(Default.DSTskEvCpLine))
                { lNotification.Text = "Converting tables " + Default.DSTskEvCpLine + " now ..."; }
            } while (Default.BuildColumnsList != 3);
            WaittoFinishBuildColumnsList();
            lNotification.Text = string.Empty;
            Default.DSCNTCONVETVERS = false;
        }

        /// <summary>
        /// A dsKey of 0 expands every data source; any other value expands only that key.
        /// dicProcAwaitActive is cleared first so that Add cannot meet a duplicate key. Each source
        /// is flagged active before its expansion is awaited and cleared after. Upload stays
        /// disabled for the whole run.
        /// </summary>
        async Task AddTableNodesUsingDicDatasource(int dsKey = 0)
        {
            try
            {
                tvwDWTables.CollapseAll();
                IsExpand = false;
                Default.dicProcAwaitActive.Clear();
                b_Upload.Enabled = false;

                foreach (KeyValuePair<int, DSDatasource> item1 in Default.dicDataSource)
                {
                    if (dsKey == 0 || item1.Key == dsKey)
                    {
                        Default.dicProcAwaitActive.Add(item1.Key, true);
                        await ExpandTablesInDataSourceWithDicDatasource(item1.Key);
                        Default.DeactivateAwaitDatasource(item1.Key);
                    }
                }
                b_Upload.Enabled = true;
                tvwSourceTables.Refresh();
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("[DS ERROR: Mn 1444,{0}] Generic failure in Expand All DataSources!", DSToolkit.LineNumber(1498)), Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, true);
            }
        }
    }
}
