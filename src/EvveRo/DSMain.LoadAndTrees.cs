/*
 * Runs the main editor window: it builds a tree of sources and a tree of warehouse tables from the
 * shared Default dictionaries, loads the selected statement into the editor, and tracks whether
 * edits are unconfirmed, confirmed in memory or committed. Selecting a table runs BeforeSelect,
 * which may ask to confirm the open edit, and then AfterSelect, which moves the new statement into
 * the editor. Confirm copies the editor into Default.dicStatement, and Save all writes every
 * statement in one transaction as a new version keyed by a single timestamp. The table actions
 * (add, duplicate, rename, delete, preview, upload) change Default.dicStatement and the tree, then
 * set StatementStatus and Editmode so Edit_display shows the pending work. The source actions edit
 * sources through the key-0 slot of Default.dicDataSource and then read their tables again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.Model;
using Newtonsoft.Json;

namespace EvveRo
{
    /// <summary>
    /// The main window's constructor, edit state, trees, save, upload and table actions.
    /// </summary>
    public partial class DSMain : Form
    {
        #region Edit state
        /// <summary>Edit state of the editor (unedited, Edition, EditSaved, EditCommited).</summary>
        private int Editmode = EditCommited;
        /// <summary>1 when the query text differs from the stored statement.</summary>
        private int StatementModify = unedited;
        /// <summary>1 when statements in memory differ from the metadata database.</summary>
        private int StatementStatus = 0;
        /// <summary>
        /// Statement key currently loaded in the editor, or -1 when nothing is shown. BeforeSelect
        /// uses it to decide whether to prompt. AfterSelect compares it with the new selection so
        /// that clicking a column of the same table does not reload the editor.
        /// </summary>
        private int LastSelectedStatementID = -1;
        /// <summary>
        /// Reset to -1 together with LastSelectedStatementID on load and after a delete.
        /// </summary>
        private int LastSelectedID = -1;
        /// <summary>
        /// Load type chosen with the radios, from 1 to 4. The value 3 (upsert) makes SaveInMemory
        /// refuse to confirm while tPK is empty.
        /// </summary>
        private int LlControl = 1;
        private bool IsParse = true;
        private bool IsExpand = false;
        private bool MenuMoreIcons = false;
        /// <summary>
        /// Switched through DisableTwDWTablesSelectRun and EnableTwDWTablesSelectRun: it is on from
        /// the constructor, and off only while tree nodes are being added or removed.
        /// </summary>
        private bool tvwDWTablesSelectRun = false;
        /// <summary>
        /// While false, rLoadType_CheckedChanged returns at once and ignores radio changes.
        /// </summary>
        private bool cOptionSelectedIndexChangedRun = false;
        private string sUICTReplace = string.Empty;
        private string sUICTUpsert = string.Empty;
        private string[] nodesFound = { "", "0" };
        /// <summary>Fields extracted from each statement's query, by statement key; null means stale.</summary>
        private readonly Dictionary<int, List<string>> QlStatement_ExtractFields = new Dictionary<int, List<string>>();

        /// <summary>Statement key of the selected table node (or its column's table), -1 if none.</summary>
        private int SelectedStatementID => tvwDWTables.SelectedNode == null ? -1 : GetStatementIDfromTvwDW(tvwDWTables.SelectedNode.Level);
        #endregion

        /// <summary>
        /// Builds the controls, creates the metadata control whose CancelToken btnCancel_Click
        /// calls, and turns both guard flags on.
        /// </summary>
        public DSMain()
        {
            InitializeComponent();
            metadataControl = new DSControlMetaData();
            EnableTwDWTablesSelectRun();
            EnableCOptionSelectedIndexChangedRun();
        }

        /// <summary>
        /// Load handler: fills the header labels from the Default entity values, resets every edit
        /// flag and the cache of extracted fields, rebuilds both trees, and sets the buttons for
        /// the current selection.
        /// </summary>
        private void FQuery_Load(object sender, EventArgs e)
        {
            Default.AsyncUICntrlUserWatchDog_SetArea(1);
            Text = Default.gAppCnstETLProdNam + " - " + Default.vEntity_Name_Entity;
            lTitle.Text = Default.vEntity_Name_Entity + " (" + Default.vEntity_EntityID + ")";
            lVersion.Text = Default.gAppCnstETLVerFull;
            lVersion2.Text = Default.vEntity_Version;
            lResale.Text = Default.sInterface_footnote.ToString().Trim();
            lDWDisplay.Text = "Data Warehouse: [" + Default.vDataWarehouse_ServerName.Trim() + "].[" + Default.vDataWarehouse_DBName.Trim() + "]";
            // Clamps the stored debug level to the combo's range. For example, level 7 with four
            // items selects index 3, and a negative level selects 0.
            Debugmode.SelectedIndex = Math.Max(0, Math.Min(Default.vEntity_DebugLevel, Debugmode.Items.Count - 1));
            LastSelectedStatementID = LastSelectedID = -1;
            StatementStatus = 0;
            Editmode = EditCommited;
            // Empties the cache so the field lists are extracted again from the statements just
            // loaded.
            QlStatement_ExtractFields.Clear();
            AddDataSourceNodesUsingDicDatasource();
            // Called with null arguments: AfterSelect reads only the tree's current selection, so
            // the buttons match whatever is selected after the rebuild, possibly nothing.
            tvwDWTables_AfterSelect(this, null);
            // The notification timer starts only once the trees exist.
            tNotificationandAccessControl.Enabled = true;
            // An "log" UI code argument opens the log view straight after loading.
            if (Default.ArgUICode == "log")
                bLog_Click(sender, e);
        }

        #region Trees
        /// <summary>
        /// Rebuilds both trees from Default.dicDataSource and Default.dicStatement: one source node
        /// per source (its tables follow from its dictionary), and in the warehouse tree one node
        /// per source that has statements, holding its tables.
        /// </summary>
        private void AddDataSourceNodesUsingDicDatasource()
        {
            // Every node added below comes again from the dictionaries.
            AllClearNodes();
            // Keeps the selection guard off while nodes are added; it is turned back on after the
            // loop.
            DisableTwDWTablesSelectRun();
            // Keys of 0 or less are skipped, so the unsaved "new" source that AddDataSource_Click
            // puts at key 0 never gets a node. ToList takes a snapshot before the loop.
            foreach (DSDatasource ds in Default.dicDataSource.Values.Where(v => v.vDataSource_Key > 0).ToList())
            {
                // A warehouse source always gets the DW icon, whatever its type ID.
                int icon = ds.vDataSource_isDW ? IconCode_DSDW : ChooseIconCode(ds.vDataSource_TypeID);
                string key = ds.vDataSource_Key.ToString();
                // The node Name is the source key as text, so Nodes[key] and ContainsKey(key) can
                // find it later in ExpandTablesNodesUsingMetadataObj and RefreshDataSourceAsync.
                tvwSourceTables.Nodes.Add(new TreeNode(string.IsNullOrEmpty(ds.vDataSource_Alias) ? ds.vDataSource_Name : ds.vDataSource_Alias, icon, icon)
                { Name = key, ToolTipText = ds.vDataSource_isDW ? Default.EnvrmDSDWNam : DSToolkit.GetDsCard(ds) });
                // The source's statements are added in name order. DWRootNode creates the
                // warehouse root on the first statement only, so a source without statements has
                // no warehouse node.
                foreach (var stm in Default.dicStatement.Where(s => s.Value.vStatement_DataSource_Key == ds.vDataSource_Key).OrderBy(s => s.Value.vStatement_Name_Statement))
                    DWRootNode(ds.vDataSource_Key).Nodes.Add(NewTableNode(stm.Key));
            }
            EnableTwDWTablesSelectRun();
            ExpandAllDWTableNodes();
            AddTableNodesUsingDicDatasource();
        }

        /// <summary>The warehouse tree's node of a source, made when missing.</summary>
        private TreeNode DWRootNode(int dsKey)
        {
            // Roots are found by the source key as text, the same Name that the Add call gives
            // them.
            if (tvwDWTables.Nodes.ContainsKey(dsKey.ToString()))
                return tvwDWTables.Nodes[dsKey.ToString()];
            // The Default.dicDataSource indexer throws KeyNotFoundException when the key is
            // missing.
            var ds = Default.dicDataSource[dsKey];
            int icon = ds.vDataSource_isDW ? IconCode_DSDW : ChooseIconCode(ds.vDataSource_TypeID);
            // The warehouse root shows the source Name, whereas the source tree prefers the Alias.
            return tvwDWTables.Nodes.Add(dsKey.ToString(), ds.vDataSource_Name, icon, icon);
        }

        /// <summary>
        /// Makes a table node for a statement. Its Name is the statement key, which
        /// SelectedStatementID, Find and int.Parse rely on to map a node back to
        /// Default.dicStatement.
        /// </summary>
        private TreeNode NewTableNode(int stmId)
        {
            var stm = Default.dicStatement[stmId];
            // When LoadType is not numeric, TryParse leaves 0, which falls to the default icon
            // branch.
            int.TryParse(stm.vStatement_LoadType, out int loadType);
            // Freeze is stored as an int; only the value 1 counts as frozen.
            int icon = ChooseDWIconTableCode(loadType, stm.Work_Ctrl_isFreeze == 1, stm.Work_UI_IsEditing);
            return new TreeNode(stm.vStatement_Name_Statement, icon, icon)
            { Name = stmId.ToString(), ToolTipText = DSToolkit.GetStmLoadTypeName(stm.vStatement_LoadType, stm.Work_Ctrl_isFreeze) };
        }

        /// <summary>Puts the tables of a source's cached dictionary (Default.metadataObj) under its node.</summary>
        private void ExpandTablesNodesUsingMetadataObj(int dataSourceKey)
        {
            // Returns without touching the tree when there is no cached dictionary or no node for
            // the source.
            if (!Default.metadataObj.ContainsKey(dataSourceKey) || !tvwSourceTables.Nodes.ContainsKey(dataSourceKey.ToString()))
                return;
            TreeNode dsNode = tvwSourceTables.Nodes[dataSourceKey.ToString()];
            // Clearing first makes a repeated refresh replace the table nodes instead of
            // duplicating them.
            dsNode.Nodes.Clear();
            foreach (KeyValuePair<string, DsTable> item in Default.metadataObj[dataSourceKey].tables)
            {
                // The showName is preferred over the dictionary key. Both are unbracketed for
                // display.
                var tNodeText = Default.DSUnBracket(string.IsNullOrEmpty(item.Value.showName) ? item.Key : item.Value.showName);
                // Drops the default schema prefix: "dbo.Orders" is shown as "Orders".
                if (tNodeText.StartsWith("dbo."))
                    tNodeText = tNodeText.Substring(4);
                // The Tag keeps "sourceKey_tableKey". For example, source 12 with the key
                // "[dbo].[Orders]" gets "12_[dbo].[Orders]", and ActDataSourceTree cuts the prefix
                // off again by the key's length plus one.
                dsNode.Nodes.Add(new TreeNode(tNodeText, Iconcode_DS_Table, Iconcode_DS_Table)
                { Name = tNodeText, ToolTipText = tNodeText, Tag = dataSourceKey.ToString() + "_" + item.Key });
            }
        }

        /// <summary>
        /// A column node of a warehouse table: the text is the name and type, the icon tells key,
        /// designed (in editedTypeColumns) or plain column.
        /// </summary>
        private static TreeNode FillTreeviewWithColumns(TreeNode tableNode, DsField field)
        {
            // The lookup key is "tableNodeName_column" unbracketed. Because the table node's Name
            // is the statement key, this matches the "stmId_column" keys that
            // MakeStructuralModification writes.
            bool edited = editedTypeColumns.ContainsKey(Default.DSUnBracket(tableNode.Name + "_" + Default.DSUnBracket(field.name)));
            // Key columns take the DW or base key icon, and only non-key columns can show the
            // designed (edited) icon.
            int icon = field.isPk ? (field.isPkDw ? IconCode_ColumnPKMd : IconCode_ColumnPKBs) : (edited ? IconCode_ColumnModi : IconCode_ColumnBase);
            // Trimming leaves just the name when the type is empty.
            return new TreeNode((field.name + " " + field.type).Trim(), icon, icon) { Name = field.name, ToolTipText = field.sourceType };
        }

        /// <summary>
        /// Adds a metadata column to the table node when the statement selects it (or selects *),
        /// and takes it off the list of the statement's columns still to be shown.
        /// </summary>
        private static void FillTreeviewWithTableColumns(TreeNode tableNode, DsField column, List<string> components)
        {
            // The match ignores case and brackets: "[Amount]" in the query matches the metadata
            // column "amount".
            string found = components.FirstOrDefault(c => Default.DSLowerUnBracket(c) == Default.DSLowerUnBracket(column.name));
            // A column is kept only when it is named in the query or the query selects "*".
            if (found == null && !components.Any(c => c.Trim() == "*"))
                return;
            // When the column is kept only because of "*", found is null and Remove changes
            // nothing. Otherwise one matching entry is removed, so a name listed twice needs two
            // columns to use it up.
            components.Remove(found);
            tableNode.Nodes.Add(FillTreeviewWithColumns(tableNode, column));
        }

        /// <summary>Without a source dictionary, the table's columns come from its query's column list.</summary>
        private static void FillTreeviewWithFieldListFromQuery(TreeNode tableNode)
        {
            // The node must be a table node, whose Name parses as a statement key.
            var stm = Default.dicStatement[int.Parse(tableNode.Name)];
            // Work_CtrlColumnName and Work_CtrlColumnType are read as parallel lists. Blank names
            // are skipped, and a type list that is shorter than the name list gives an empty type.
            for (int i = 0; i < stm.Work_CtrlColumnName.Count; i++)
            {
                var name = stm.Work_CtrlColumnName[i].Trim();
                if (string.IsNullOrEmpty(name)) continue;
                var type = i < stm.Work_CtrlColumnType.Count ? stm.Work_CtrlColumnType[i] : string.Empty;
                tableNode.Nodes.Add(FillTreeviewWithColumns(tableNode, new DsField { name = name, type = type }));
            }
        }

        /// <summary>The column names of a statement's query, for the update-date column list.</summary>
        private List<string> ExtractFieldsFromQuery(int stmId)
        {
            var stm = Default.dicStatement[stmId];
            // The column list is built only when it is empty or its first entry is blank. The
            // light form of the query is used, and it is made from the full SQL when it is
            // missing.
            if (stm.Work_CtrlColumnName.Count == 0 || string.IsNullOrEmpty(stm.Work_CtrlColumnName[0]))
                RENBELIXMapping.BuildColumnList(string.IsNullOrEmpty(stm.vStatement_SQLStatement_Light) ? RENBELIXMapping.Light_Statement(stm.vStatement_SQLStatement) : stm.vStatement_SQLStatement_Light, stm);
            // Blank and "*" entries are dropped. A query listing only "*" therefore yields an
            // empty list and falls back to the mapped columns.
            var fields = stm.Work_CtrlColumnName.Where(c => !string.IsNullOrEmpty(c) && c.Trim() != "*").ToList();
            // "SELECT *" names no column: the statement's mapped columns are used instead.
            return fields.Count > 0 ? fields : stm.vStamentColumnsList.Select(c => c.SourceColumnName).ToList();
        }

        /// <summary>
        /// Loads the designed conversions of a statement (SourceTargetColumns, "name|type|expr|...")
        /// into Default.ChangLstColumn/ConvetColumn, the parallel lists InsertFieldsInStmColList reads.
        /// </summary>
        private static void ColumnConvert(DSStatement stm)
        {
            // Both globals are reset, so a statement without designed columns leaves them empty.
            Default.ChangLstColumn = new List<string>();
            Default.ConvetColumn.Clear();
            // A null value counts as empty. For example,
            // "Amount|decimal(18,2)|ISNULL(x,0);Name|varchar(50)" gives ChangLstColumn [Amount,
            // Name] and ConvetColumn [[Amount, decimal(18,2), ISNULL(x,0)], [Name, varchar(50),
            // ""]]. Fields after the third are ignored.
            foreach (var entry in (stm.vStatement_SourceTargetColumns ?? "").Split(';').Where(x => x.Trim() != ""))
            {
                var parts = entry.Split('|');
                Default.ChangLstColumn.Add(parts[0]);
                Default.ConvetColumn.Add(new[] { parts[0], parts.Length > 1 ? parts[1] : "", parts.Length > 2 ? parts[2] : "" });
            }
        }

        /// <summary>
        /// Maps a source type ID to its icon. Any integer can be cast, and an ID outside the listed
        /// types gets the generic database icon.
        /// </summary>
        private int ChooseIconCode(int typeID)
        {
            switch ((DataSource_Type)typeID)
            {
                case DataSource_Type.ODBC: return IconCode_Odbc;
                case DataSource_Type.ODATA: return IconCode_Odata;
                case DataSource_Type.EXCEL: return IconCode_XLS;
                case DataSource_Type.CSV: return IconCode_CSV;
                case DataSource_Type.ACCESS: return IconCode_Access;
                case DataSource_Type.POSTGRES: return IconCode_Postg;
                case DataSource_Type.GSHEET: return IconCode_GooSht;
                case DataSource_Type.MYSQL: return IconCode_MySql;
                case DataSource_Type.ORACLE: return IconCode_Ora;
                default: return Iconcode_Database;
            }
        }

        /// <summary>Table icon by load type (2 replace, 3 upsert, 4 append, else all), frozen or being edited.</summary>
        private int ChooseDWIconTableCode(int loadType, bool isFreeze, bool isEditing)
        {
            // A frozen table shows the freeze icon even while it is being edited.
            if (isFreeze) return IconCode_tablefreeze;
            switch (loadType)
            {
                case 2: return isEditing ? IconCode_replaceEdit : IconCode_replace;
                case 3: return isEditing ? IconCode_upsertEdit : IconCode_upsert;
                case 4: return isEditing ? IconCode_appendEdit : IconCode_append;
                default: return isEditing ? IconCode_allEdit : Iconcode_DS_Table;
            }
        }

        /// <summary>
        /// Runs before the selection moves. When the statement in the editor is still in Edition,
        /// it asks whether to confirm it, and can cancel the move.
        /// </summary>
        private void tvwDWTables_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // No prompt is needed when nothing is shown or the shown statement has been deleted
            // from memory.
            if (LastSelectedStatementID < 0 || !Default.dicStatement.ContainsKey(LastSelectedStatementID))
                return;
            // Editmode is read only after EditStatementChecked has run.
            EditStatementChecked();
            if (Editmode != Edition)
                return;
            switch (MessageBox.Show("Confirm the changes of " + Default.dicStatement[LastSelectedStatementID].vStatement_Name_Statement + "?", Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
            {
                // Yes confirms the edit. If SaveInMemory refused (upsert without a key), Editmode
                // is still Edition and the move is cancelled so the key can be entered. No leaves
                // memory unchanged and only drops the edit flags; AfterSelect then reloads the
                // editor from memory. Cancel keeps the selection.
                case DialogResult.Yes: SaveInMemory(LastSelectedStatementID); e.Cancel = Editmode == Edition; break;
                case DialogResult.No: Editmode = StatementStatus > 0 ? EditSaved : unedited; StatementModify = unedited; break;
                default: e.Cancel = true; break;
            }
        }

        /// <summary>
        /// Works with null event arguments, as FQuery_Load calls it. It reads only the tree's
        /// current selection.
        /// </summary>
        private void tvwDWTables_AfterSelect(object sender, TreeViewEventArgs e)
        {
            int stmId = SelectedStatementID;
            bool isTable = Default.dicStatement.ContainsKey(stmId);
            // The table buttons are enabled only when the selection maps to a statement in memory,
            // as a root source node does not.
            b_Delete.Enabled = b_Rename.Enabled = b_Duplicate.Enabled = b_Preview.Enabled = b_Design.Enabled = b_Upload.Enabled = isTable;
            if (isTable)
            {
                Default.CurrentDataSourceKeyDW = Default.dicStatement[stmId].vStatement_DataSource_Key;
                // The editor is reloaded only when a different statement is chosen, so selecting a
                // column of the shown table keeps its unconfirmed text.
                if (stmId != LastSelectedStatementID)
                {
                    LastSelectedStatementID = stmId;
                    TransferMemo2UI(stmId);
                    // An Edition flag cannot carry over to another statement: it drops to
                    // EditSaved when changes are pending, otherwise to unedited.
                    if (Editmode == Edition) Editmode = StatementStatus > 0 ? EditSaved : unedited;
                }
                FreezerTableShow();
            }
            // Edit_display runs before ControlUIBlockUse, so the block's disabling wins over the
            // enabling done here.
            Edit_display();
            ControlUIBlockUse();
        }
        #endregion

        #region Edit and save
        /// <summary>Shows the edit state: Confirm while editing, Save all while changes are pending.</summary>
        private void Edit_display()
        {
            // Pending means there is anything not yet committed: statements changed in memory, a
            // confirmed edit, or an open edit.
            bool pending = StatementStatus > 0 || Editmode == EditSaved || Editmode == Edition;
            bSaveall.Enabled = pending;
            bSave.Enabled = Save_edit.Enabled = Editmode == Edition;
            TQuery.BackColor = Editmode == Edition ? Color.LightYellow : SystemColors.Window;
            lCentral.Text = Editmode == Edition ? "Statement (editing: Confirm with Ctrl+O)" : pending ? "Statement (not saved: Save all with Ctrl+S)" : "Statement";
            // Takes the level-1 table node: the selection itself, or the parent of a selected
            // column. A selected root gives a level-0 node and is skipped.
            var node = tvwDWTables.SelectedNode?.Level == 1 ? tvwDWTables.SelectedNode : tvwDWTables.SelectedNode?.Parent;
            // Only the node of the statement in the editor is refreshed, for example to show a new
            // name after Rename or a new icon after an edit.
            if (node != null && node.Level == 1 && Default.dicStatement.ContainsKey(LastSelectedStatementID) && node.Name == LastSelectedStatementID.ToString())
            {
                var fresh = NewTableNode(LastSelectedStatementID);
                node.Text = fresh.Text;
                node.ImageIndex = node.SelectedImageIndex = fresh.ImageIndex;
            }
        }

        /// <summary>Blocks the editing and saving controls while the licence or another user's save denies access.</summary>
        private void ControlUIBlockUse()
        {
            // Returns unless the licence is AccessDenied or the block list contains "|Main|". The
            // pipes keep "Main" from matching inside a longer area name.
            if (Default.vEntity_License != Convert.ToInt32(ELicence.AccessDenied) && !Default.UserUIWDScBlockUse.Contains($"|{UIBlockUse.Main}|"))
                return;
            // Controls are only disabled here, never re-enabled, so this must run after any code
            // that enables them.
            foreach (Control c in new Control[] { bSaveall, bSave, b_Add, b_Delete, b_Duplicate, b_Rename, b_Design, tEditPK, bDsAdd, bDsDelete, bDsChange, bDsAddTable, bDsProperties })
                c.Enabled = false;
            foreach (ToolStripItem i in new ToolStripItem[] { Add, Delete, Duplicate, Rename, Save_edit, Design, addToolStripMenuItem, addTableToolStripMenuItem, deleteToolStripMenuItem, propertiesToolStripMenuItem })
                i.Enabled = false;
            TQuery.ReadOnly = tQname.ReadOnly = true;
        }

        /// <summary>Availability of the table actions for the selected table (a frozen table keeps only viewing).</summary>
        private void SetDWTButtonsState(bool buildDW, bool tableEdit, bool tableDrop, bool tableRecycle, bool tableEditLock, bool tableVerify, bool oDwStamColumn, bool cNotFind, bool errorReturn)
        {
            // Each flag drives a toolbar button and its menu item together.
            b_Upload.Enabled = Upload_Now.Enabled = createTable2.Enabled = buildDW;
            b_Design.Enabled = Design.Enabled = b_Rename.Enabled = Rename.Enabled = tableEdit;
            b_Delete.Enabled = Delete.Enabled = tableDrop;
            b_Duplicate.Enabled = Duplicate.Enabled = tableRecycle;
            // The editor is read-only whenever editing is locked out.
            TQuery.ReadOnly = tQname.ReadOnly = !tableEditLock;
            // Confirm also needs an open edit, as in Edit_display.
            bSave.Enabled = Save_edit.Enabled = tableEditLock && Editmode == Edition;
            bParse.Enabled = tableVerify;
            Show_Columns.Enabled = showColumns2.Enabled = ShowAllColumns.Enabled = loadAllColumns2.Enabled = oDwStamColumn;
            Download2CSV.Enabled = downloadToCSV2.Enabled = b_Preview.Enabled = Preview.Enabled = cNotFind;
            // The key warning shows only on an error return with upsert chosen and no key entered.
            PKRequired.Visible = errorReturn && LlControl == 3 && string.IsNullOrEmpty(tPK.Text);
        }

        /// <summary>
        /// Load type radios: the checked one sets LlControl (1 replace all, 2 replace from date,
        /// 3 upsert, 4 append), fills the update-date columns it needs and checks the edit state.
        /// </summary>
        private void rLoadType_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires both for the radio being unchecked and for the one being
            // checked. Only the checked one carries on, so each change is handled once.
            if (!((RadioButton)sender).Checked || !cOptionSelectedIndexChangedRun)
                return;
            // When none of the three other radios is checked, the load type is 1 (replace all).
            LlControl = rLTRWC.Checked ? 2 : rLTUPD.Checked ? 3 : rLTAPP.Checked ? 4 : 1;
            // The key editor is visible only for upsert.
            tEditPK.Visible = LlControl == 3;
            // Replace-from-date and upsert need an update-date column, so the combo is filled on
            // demand, only while it is empty.
            if ((LlControl == 2 || LlControl == 3) && cUpdatedate.Items.Count == 0 && Default.dicStatement.ContainsKey(LastSelectedStatementID))
                LoadUpdatedate_SelectedIndex(LastSelectedStatementID);
            EditStatementChecked();
        }

        /// <summary>Selects an update-date column in the combo, adding it when the query list lacks it.</summary>
        private void UpdatedateSelected(int stmId, string column)
        {
            // Fills the combo from the query's columns first, when it is empty.
            if (cUpdatedate.Items.Count == 0)
                LoadUpdatedate_SelectedIndex(stmId);
            var name = Default.DSUnBracket(column.Trim());
            // The search ignores case and brackets.
            int ix = cUpdatedate.Items.Cast<object>().ToList().FindIndex(i => Default.DSLowerUnBracket(i.ToString()) == Default.DSLowerUnBracket(name));
            // A column missing from the list is appended: "[ModifiedAt]" becomes the item
            // "ModifiedAt" and is selected. An empty name that is not found leaves ix at -1, which
            // clears the selection.
            if (ix < 0 && !string.IsNullOrEmpty(name))
                ix = cUpdatedate.Items.Add(name);
            cUpdatedate.SelectedIndex = ix;
        }

        /// <summary>
        /// Confirms the editor into the statement in memory. Upsert needs a key: without one the
        /// editor stays in edit mode.
        /// </summary>
        private void SaveInMemory(int stmId)
        {
            // Without a key, the method returns before anything changes. BeforeSelect and
            // RefreshNow detect the refusal because Editmode is still Edition.
            if (LlControl == 3 && string.IsNullOrEmpty(tPK.Text.Trim()))
            {
                PKRequired.Visible = true;
                return;
            }
            ValidStatement(TQuery.Text);
            TransferUI2Memo(stmId);
            // The cached field list is dropped because the confirmed query may select different
            // columns.
            QlStatement_ExtractFields.Remove(stmId);
            Editmode = EditSaved;
            // The statements in memory now differ from the database until PSaveAll succeeds.
            StatementStatus = 1;
            StatementModify = unedited;
            Edit_display();
        }

        /// <summary>Confirm (Ctrl+O): keeps the editor's changes of the shown table in memory.</summary>
        private void bSaveC()
        {
            // Nothing is confirmed when no statement is shown or it is gone from memory.
            if (LastSelectedStatementID < 0 || !Default.dicStatement.ContainsKey(LastSelectedStatementID))
                return;
            EditStatementChecked();
            // Either flag starts the confirm: an open edit, or query text that differs from the
            // stored statement.
            if (Editmode == Edition || StatementModify == Edition)
                SaveInMemory(LastSelectedStatementID);
        }

        /// <summary>
        /// The Confirm button runs the same path as the Ctrl+O shortcut.
        /// </summary>
        private void bSave_Click(object sender, EventArgs e) => bSaveC();

        /// <summary>
        /// Save all always confirms the open edit first, through PSaveAll.
        /// </summary>
        private void bSaveall_Click(object sender, EventArgs e) => PSaveAll();

        /// <summary>
        /// Writes every statement in memory to the metadata database as a new version (StatementDate)
        /// and makes it the entity's current version.
        /// </summary>
        private void PSaveAll()
        {
            // The open edit is confirmed first so the text in the editor is part of the saved
            // version.
            bSaveC();
            // Returns when there is nothing to write.
            if (StatementStatus == 0 && Editmode != EditSaved)
                return;
            // While another user's save blocks the main page, the attempt is only logged and
            // nothing is written.
            if (Default.UserUIWDScBlockUse.Contains($"|{UIBlockUse.Main}|"))
            {
                Default.DSUtilLog("These changes cannot be saved because, " + Default.UserUIWDNotificatin, "", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, true);
                return;
            }
            TurnOffBuildColumnsList();
            // The user watchdog is off for the whole save and is turned back on in the finally
            // block.
            Default.AsyncUICntrlUserWatchDog_Off();
            // A single timestamp is used for every statement row and for the entity, and it
            // identifies the version.
            DateTime stamp = DateTime.Now;
            string version = string.Empty;
            try
            {
                using (var cn = new SqlConnection(Default.sMetaDataSystem_StringConnect))
                {
                    cn.Open();
                    // The statement inserts and the entity update commit together. An exception
                    // before Commit disposes the transaction uncommitted, which rolls it back.
                    using (var tr = cn.BeginTransaction())
                    {
                        // Every statement in memory gets a row, not only the changed ones, so each
                        // version is a full snapshot.
                        foreach (var stm in Default.dicStatement.Values)
                            StatementInsertCommand(cn, tr, stm, stamp).ExecuteNonQuery();
                        // Points the entity at the new version and reads back its three times,
                        // formatted with style 126 cut to 23 characters, with the "T" replaced by
                        // a space.
                        var entity = new SqlCommand(@"SET DATEFORMAT ymd; UPDATE [Entity] SET [StatementDate] = @Version, [Page_ETL_SavedAt] = getdate(), [Page_ETL_EditingUser] = @User, [UpdatedAt] = getdate() WHERE Entity_Key = @Entity;
                            SELECT Replace(convert(char(23), [Page_ETL_SavedAt], 126), 'T', ' '), Replace(convert(char(23), [UpdatedAt], 126), 'T', ' '), Replace(convert(char(23), [StatementDate], 126), 'T', ' ') FROM [Entity] WHERE Entity_Key = @Entity", cn, tr);
                        entity.Parameters.Add("@Version", SqlDbType.DateTime).Value = stamp;
                        // An empty user key is stored as NULL.
                        entity.Parameters.AddWithValue("@User", string.IsNullOrEmpty(Default.vUser_Key) ? (object)DBNull.Value : Default.vUser_Key.Trim());
                        entity.Parameters.AddWithValue("@Entity", Default.vEntity_Key);
                        using (var r = entity.ExecuteReader())
                            if (r.Read()) { Default.vEntity_ETL_SavedAt = r.GetValue(0).ToString().Trim(); Default.vEntity_UpdatedAt = r.GetValue(1).ToString().Trim(); version = r.GetValue(2).ToString().Trim(); }
                        tr.Commit();
                    }
                }
                // The version label shows the StatementDate text as the database returned it.
                Default.vEntity_Version = lVersion2.Text = version;
                // Clearing IsEditing on every statement changes their icons, which the loop below
                // refreshes.
                foreach (var stm in Default.dicStatement.Values) { stm.Work_UI_IsEditing = false; stm.vStatementVersion = version; }
                StatementStatus = 0;
                Editmode = EditCommited;
                Default.DSUtilLog(Default.savepvUser_UserName + ",Tables saved: version " + version, "", Default.gAppCnstETLProdNam, Default.gAppCstiActionUserUICode, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, false);
                // Only table nodes (children of roots) whose Name is a statement key get a fresh
                // icon.
                foreach (TreeNode root in tvwDWTables.Nodes)
                    foreach (TreeNode n in root.Nodes)
                        if (int.TryParse(n.Name, out int id) && Default.dicStatement.ContainsKey(id))
                            n.ImageIndex = n.SelectedImageIndex = NewTableNode(id).ImageIndex;
            }
            catch (Exception ex)
            {
                // On failure the flags are left as they were, so Save all stays available for
                // another try.
                Default.DSUtilLog("DS Error [Save all] The tables could not be saved: " + ex.Message, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, false, true);
            }
            finally
            {
                Default.AsyncUICntrlUserWatchDog_On();
                // Runs on success and on failure, so the buttons always reflect the state after
                // the attempt.
                Edit_display();
            }
        }

        /// <summary>The INSERT of one statement row of a version (Statement table, one row per StatementID and StatementDate).</summary>
        private static SqlCommand StatementInsertCommand(SqlConnection cn, SqlTransaction tr, DSStatement stm, DateTime version)
        {
            // A save never updates old rows: each one adds a row per StatementID and
            // StatementDate, always with Enabled 1 and Status 0. CommandTimeout 0 removes the time
            // limit.
            var cmd = new SqlCommand(@"SET DATEFORMAT ymd; INSERT INTO [Statement] ([Entity_Key],[StatementID],[StatementDate],[DataSource_Key],[Name_Statement],[SQLStatement],
                [SourceTargetColumns],[StructuralModification],[LoadType],[LoadPKColumns],[ActiveFilterColumns],[ReplaceFilterColumns],[UpsertFilterColumns],
                [LoadConstant],[isFreeze],[DsTableName],[DsSchemaName],[Enabled],[Status],[UpdatedAt])
                VALUES (@Entity,@ID,@Version,@DS,@Name,@SQL,@ST,@SM,@LoadType,@PK,@Active,@Replace,@Upsert,@Constant,@Freeze,@Table,@Schema,1,0,getdate())", cn, tr) { CommandTimeout = 0 };
            cmd.Parameters.AddWithValue("@Entity", Default.vEntity_Key);
            cmd.Parameters.AddWithValue("@ID", stm.vStatement_ID);
            cmd.Parameters.Add("@Version", SqlDbType.DateTime).Value = version;
            cmd.Parameters.AddWithValue("@DS", stm.vStatement_DataSource_Key);
            cmd.Parameters.AddWithValue("@SM", stm.Work_UI_IsStructModify ? 1 : 0);
            cmd.Parameters.AddWithValue("@Freeze", stm.Work_Ctrl_isFreeze);
            // A load type that is not numeric is stored as 1.
            cmd.Parameters.AddWithValue("@LoadType", int.TryParse(stm.vStatement_LoadType, out int loadType) ? loadType : 1);
            // Text values that are null are stored as empty strings.
            foreach (var (name, value) in new[] { ("@Name", stm.vStatement_Name_Statement), ("@SQL", stm.vStatement_SQLStatement), ("@ST", stm.vStatement_SourceTargetColumns),
                ("@PK", stm.vStatement_LoadPKColumns), ("@Active", stm.vStatement_ActiveFilterColumns),
                ("@Replace", stm.vStatement_ReplaceFilterColumns), ("@Upsert", stm.vStatement_UpsertFilterColumns), ("@Constant", stm.vStatement_LoadConstant),
                ("@Table", stm.vStatement_DsTableName), ("@Schema", stm.vStatement_DsSchemaName) })
                cmd.Parameters.AddWithValue(name, (object)value ?? string.Empty);
            return cmd;
        }

        /// <summary>
        /// A statement's warehouse structure changed when its query was remapped, or when a designed
        /// column type (SourceTargetColumns) differs from the one shown before (editedTypeColumns).
        /// </summary>
        public static bool IsStructuralModification(int stmId)
        {
            // Returns false for an unknown key, or for a statement already marked, as there is
            // nothing new to mark.
            if (!Default.dicStatement.ContainsKey(stmId) || Default.dicStatement[stmId].Work_UI_IsStructModify)
                return false;
            var stm = Default.dicStatement[stmId];
            // A remapped query always counts as a structural change.
            if (stm.Work_Ctrl_RemapReset)
                return true;
            // Each designed column that has a type is compared with the type last shown. For
            // example, "Amount|decimal(18,2)" on statement 5 with editedTypeColumns["5_Amount"] =
            // "int" returns true, and so does a missing entry. Entries with only a name never
            // trigger it.
            foreach (var parts in (stm.vStatement_SourceTargetColumns ?? "").Split(';').Where(x => x.Trim() != "").Select(x => x.Split('|')))
            {
                var key = Default.DSUnBracket(stmId + "_" + Default.DSUnBracket(parts[0]));
                if (parts.Length > 1 && (!editedTypeColumns.TryGetValue(key, out var type) || type != parts[1]))
                    return true;
            }
            return false;
        }

        /// <summary>Marks the statement for a rebuild of its warehouse table at the next load, and takes the new types as shown.</summary>
        public static void MakeStructuralModification(int stmId)
        {
            // The indexer throws when the statement is not in memory.
            var stm = Default.dicStatement[stmId];
            stm.Work_UI_IsStructModify = stm.Work_UI_IsEditing = true;
            // Storing the designed types as shown means a later IsStructuralModification compares
            // against them. While IsStructModify stays set, it returns false anyway.
            foreach (var parts in (stm.vStatement_SourceTargetColumns ?? "").Split(';').Where(x => x.Trim() != "").Select(x => x.Split('|')).Where(p => p.Length > 1))
                editedTypeColumns[Default.DSUnBracket(stmId + "_" + Default.DSUnBracket(parts[0]))] = parts[1];
        }
        #endregion

        #region Table actions
        /// <summary>Adds the source table selected in the source tree as a new warehouse table (statement).</summary>
        private async Task ActDataSourceTree()
        {
            // Only a level-1 source node that has a Tag (a table node) can be added.
            var node = tvwSourceTables.SelectedNode;
            if (node == null || node.Level != 1 || node.Tag == null)
            {
                MessageBox.Show("Select a table of a source first.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            int dsKey = int.Parse(node.Parent.Name);
            // Cuts "sourceKey_" off the Tag: for source 12, "12_[dbo].[Orders]" yields
            // "[dbo].[Orders]".
            string tableKey = node.Tag.ToString().Substring(dsKey.ToString().Length + 1);
            if (!Default.metadataObj.ContainsKey(dsKey) || !Default.metadataObj[dsKey].tables.ContainsKey(tableKey))
                return;
            // When the table's columns have not been read yet, only this table is mapped before
            // the statement is built.
            if (Default.metadataObj[dsKey].tables[tableKey].fields.Count == 0)
                await DSDatasource.MappingDatasource(true, dsKey, tableKey, false);
            DsTable table = Default.metadataObj[dsKey].tables[tableKey];
            int stmId = NewStatementID();
            var stm = new DSStatement
            {
                vStatement_Key = stmId, vStatement_ID = stmId, vStatement_Entity_Key = int.Parse(Default.vEntity_Key), vStatement_DataSource_Key = dsKey,
                vStatement_Name_Statement = UniqueStatementName(Default.DSUnBracket(table.name)),
                vStatement_SQLStatement = !string.IsNullOrEmpty(table.statement) ? table.statement : "Select * From " + Default.DSBracket(Default.DSUnBracket(table.showName ?? table.name)),
                vStatement_DsTableName = table.name, vStatement_DsSchemaName = table.schema ?? string.Empty, vStatement_LoadType = "1",
                vStatement_LoadPKColumns = string.Empty,
                vStatement_SourceTargetColumns = string.Empty, vStatement_LoadConstant = string.Empty, vStatement_ActiveFilterColumns = string.Empty,
                vStatement_ReplaceFilterColumns = string.Empty, vStatement_UpsertFilterColumns = string.Empty, Work_UI_IsEditing = true, Work_UI_IsStructModify = true
            };
            // The light form is made now so later column extraction does not have to build it.
            stm.vStatement_SQLStatement_Light = RENBELIXMapping.Light_Statement(stm.vStatement_SQLStatement);
            // The statement is added to memory before ColumnConvert and InsertFieldsInStmColList
            // use it.
            Default.dicStatement.Add(stmId, stm);
            // The new statement has no designed columns, so this empties the conversion lists
            // before the columns are inserted.
            ColumnConvert(stm);
            if (table.fields.Count > 0)
                stm.InsertFieldsInStmColList(table, stm);
            Default.DSUtilLog(Default.savepvUser_UserName + ",Table added: " + stm.vStatement_Name_Statement, "", Default.gAppCnstETLProdNam, Default.gAppCstiActionUserUICode, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, false);
            ShowNewTable(stmId);
        }

        /// <summary>Next free statement key: above the keys in memory and the StatementIDs ever stored for the entity.</summary>
        private int NewStatementID()
        {
            // The next key is above both the largest StatementID stored for the entity, counting
            // disabled rows, and the largest key in memory. For example, 10 stored and 12 in
            // memory give 13, so a deleted statement's ID is never reused.
            int stored = 0;
            using (var cn = new SqlConnection(Default.sMetaDataSystem_StringConnect))
            {
                cn.Open();
                var cmd = new SqlCommand("SELECT ISNULL(MAX([StatementID]), 0) FROM [Statement] WHERE Entity_Key = @Entity", cn);
                cmd.Parameters.AddWithValue("@Entity", Default.vEntity_Key);
                stored = Convert.ToInt32(cmd.ExecuteScalar());
            }
            return Math.Max(stored, Default.dicStatement.Count == 0 ? 0 : Default.dicStatement.Keys.Max()) + 1;
        }

        /// <summary>
        /// Returns the name as given when it is free; otherwise it appends "_1", "_2" and so on.
        /// The comparison ignores case, so with "Orders" and "orders_1" taken, "Orders" becomes
        /// "Orders_2".
        /// </summary>
        private static string UniqueStatementName(string name)
        {
            string result = name;
            for (int i = 1; Default.dicStatement.Values.Any(s => string.Equals(s.vStatement_Name_Statement, result, StringComparison.OrdinalIgnoreCase)); i++)
                result = name + "_" + i;
            return result;
        }

        /// <summary>
        /// Adds the node under its source's root, creating the root for a source's first table, and
        /// marks the work as pending.
        /// </summary>
        private void ShowNewTable(int stmId)
        {
            TreeNode newNode = NewTableNode(stmId);
            DWRootNode(Default.dicStatement[stmId].vStatement_DataSource_Key).Nodes.Add(newNode);
            StatementStatus = 1;
            Editmode = EditSaved;
            // Setting SelectedNode raises BeforeSelect and AfterSelect, so any open edit of the
            // previous table is prompted for and the new statement is loaded into the editor.
            tvwDWTables.SelectedNode = newNode;
            Edit_display();
        }

        /// <summary>
        /// Copies the selected statement as a new table with a fresh key and a unique "_Copy" name.
        /// </summary>
        private void Duplicate_Click(object sender, EventArgs e)
        {
            int source = SelectedStatementID;
            if (!Default.dicStatement.ContainsKey(source) || !b_Duplicate.Enabled)
                return;
            // The copy is made by a JSON round trip, so it gets its own objects for the members
            // Json.NET serializes.
            var copy = JsonConvert.DeserializeObject<DSStatement>(JsonConvert.SerializeObject(Default.dicStatement[source]));
            int stmId = NewStatementID();
            copy.vStatement_Key = copy.vStatement_ID = stmId;
            // For example, "Orders" becomes "Orders_Copy", or "Orders_Copy_1" when that name is
            // taken.
            copy.vStatement_Name_Statement = UniqueStatementName(copy.vStatement_Name_Statement + "_Copy");
            copy.Work_UI_IsEditing = copy.Work_UI_IsStructModify = true;
            // The copied column rows are pointed at the new statement ID.
            copy.vStamentColumnsList.ForEach(c => c.StatementID = stmId);
            Default.dicStatement.Add(stmId, copy);
            Default.DSUtilLog(Default.savepvUser_UserName + ",Table duplicated: " + copy.vStatement_Name_Statement, "", Default.gAppCnstETLProdNam, Default.gAppCstiActionUserUICode, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, false);
            ShowNewTable(stmId);
        }

        /// <summary>
        /// Renames the selected table in memory. The database sees the change only at the next Save
        /// all.
        /// </summary>
        private void Rename_Click(object sender, EventArgs e)
        {
            int stmId = SelectedStatementID;
            if (!Default.dicStatement.ContainsKey(stmId) || !b_Rename.Enabled)
                return;
            string oldName = Default.dicStatement[stmId].vStatement_Name_Statement;
            // InputBox returns an empty string on Cancel, which the next check treats as no
            // change.
            string name = Microsoft.VisualBasic.Interaction.InputBox("New name of the table:", Text, oldName).Trim();
            if (name == "" || name == oldName)
                return;
            // The name is refused when it fails ValidTextName or when UniqueStatementName finds it
            // taken, ignoring case.
            if (!Default.ValidTextName(name) || UniqueStatementName(name) != name)
            {
                MessageBox.Show("The name '" + name + "' is not valid or already used.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            TransferRename(stmId, name);
            Default.dicStatement[stmId].Work_UI_IsEditing = true;
            Default.DSUtilLog(Default.savepvUser_UserName + ",Table renamed: " + oldName + " -> " + name, "", Default.gAppCnstETLProdNam, Default.gAppCstiActionUserUICode, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, false);
            StatementStatus = 1;
            // An open edit stays in Edition; otherwise the rename counts as a confirmed change.
            if (Editmode != Edition) Editmode = EditSaved;
            Edit_display();
        }

        /// <summary>
        /// Deletes the selected table: out of memory and the tree, its rows disabled in the metadata
        /// database, and optionally its warehouse tables dropped (as DeleteDataSource does for a source).
        /// </summary>
        private void bDelete_Click(object sender, EventArgs e)
        {
            int stmId = SelectedStatementID;
            if (!Default.dicStatement.ContainsKey(stmId) || !b_Delete.Enabled)
                return;
            var stm = Default.dicStatement[stmId];
            // Two questions follow: the first confirms the delete, the second decides whether the
            // warehouse tables are dropped.
            if (MessageBox.Show("Do you want delete the table " + stm.vStatement_Name_Statement + "?", "Delete confirmed?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                return;
            TurnOffBuildColumnsList();
            bool drop = MessageBox.Show("Delete the data warehouse physical table(s) as well?", "Delete confirmed?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
            Default.DSUtilLog(Default.savepvUser_UserName + ",Table deleted: " + Default.DSBracket(Default.dicDataSource[stm.vStatement_DataSource_Key].vDataSource_Name.Trim()) + "." + Default.DSBracket(stm.vStatement_Name_Statement.Trim()), "",
                Default.gAppCnstETLProdNam, Default.gAppCstiActionUserUICode, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive);
            using (var cn = new SqlConnection(Default.sMetaDataSystem_StringConnect))
            {
                cn.Open();
                // This is done at once, not at Save all: every stored row of this StatementID,
                // across all versions, is disabled and set to Status 2.
                var cmd = new SqlCommand("UPDATE [Statement] SET [Enabled] = 0, [Status] = 2 WHERE Entity_Key = @Entity AND StatementID = @ID", cn);
                cmd.Parameters.AddWithValue("@Entity", Default.vEntity_Key);
                cmd.Parameters.AddWithValue("@ID", stm.vStatement_ID);
                cmd.ExecuteNonQuery();
            }
            if (drop)
            {
                string schema = Default.WhatismySchemaName(Default.dicDataSource[stm.vStatement_DataSource_Key].vDataSource_Schema);
                string table = stm.vStatement_Name_Statement.Trim();
                // The table and its "_Temp" and "_Temp2" companions are dropped.
                foreach (var suffix in new[] { "", "_Temp", "_Temp2" })
                    Default.DataWarehouseNonQuery("WHILE EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'" + (table + suffix).Replace("'", "''") + "' and schema_Name(schema_id) = N'" + (schema ?? "").Replace("'", "''") +
                        "') DROP TABLE " + (string.IsNullOrEmpty(schema) ? "" : "[" + schema.Replace("]", "]]") + "].") + "[" + (table + suffix).Replace("]", "]]") + "];", 0, true);
            }
            RemoveStatementFromQLs(stmId);
            QlStatement_ExtractFields.Remove(stmId);
            // The selection guard is off while the node and possibly its emptied root are removed.
            DisableTwDWTablesSelectRun();
            // The table node is searched in the whole tree by its Name, the statement key, and
            // only at level 1.
            var node = tvwDWTables.Nodes.Find(stmId.ToString(), true).FirstOrDefault(n => n.Level == 1);
            var root = node?.Parent;
            node?.Remove();
            if (root != null && root.Nodes.Count == 0) root.Remove();
            EnableTwDWTablesSelectRun();
            // The editor no longer shows any statement, so the next selection loads one without a
            // prompt.
            LastSelectedStatementID = LastSelectedID = -1;
            TQuery.Clear();
            tQname.Text = lSchemaname.Text = string.Empty;
            // The statement is already gone from memory, so the next Save all writes a version
            // without it.
            StatementStatus = 1;
            Editmode = EditSaved;
            Edit_display();
        }

        /// <summary>Shows the first rows (the Rows box) of the selected table as loaded in the warehouse.</summary>
        private void Preview_Click(object sender, EventArgs e)
        {
            // Reads the first rows of the selected table straight from the warehouse and shows
            // them in a grid panel.
            int stmId = SelectedStatementID;
            if (!Default.dicStatement.ContainsKey(stmId))
                return;
            var stm = Default.dicStatement[stmId];
            // Builds "[schema].[table]". When the schema name is empty, the "[]." prefix is
            // removed and only the bracketed table name remains.
            string table = (Default.DSBracket(Default.WhatismySchemaName(Default.dicDataSource[stm.vStatement_DataSource_Key].vDataSource_Schema)) + "." + Default.DSBracket(stm.vStatement_Name_Statement.Trim())).Replace("[].", "");
            try
            {
                // The warehouse connection is activated first when its connection string is not
                // yet set.
                if (string.IsNullOrEmpty(Default.vDataWarehouse_StringConnect))
                    Default.ActivateDataWarehouse();
                var rows = new DataTable();
                using (var cn = new SqlConnection(Default.vDataWarehouse_StringConnect))
                {
                    // The row count is passed as a parameter, while the table name is part of the
                    // SQL text.
                    var cmd = new SqlCommand("SELECT TOP (@Top) * FROM " + table, cn) { CommandTimeout = 0 };
                    cmd.Parameters.AddWithValue("@Top", (int)ReportLines.Value);
                    // The adapter opens and closes the connection itself.
                    new SqlDataAdapter(cmd).Fill(rows);
                }
                llPreviewMode.Text = lCentral.Text = "Preview";
                llPreviewMode.Visible = true;
                ltblprev.Text = table + " (" + rows.Rows.Count + " rows)";
                lRowsRetrieved.Visible = ReportLines.Visible = true;
                PreviewShow.DataSource = rows;
                bBack.Visible = ltblprev.Visible = Ptblprev.Visible = true;
                // The other page buttons are hidden while the preview is shown; button1_Click
                // shows them again.
                bSettings.Visible = bLog.Visible = bOpenDSJob.Visible = Form_Close.Visible = bSaveall.Visible = false;
                Ptblprev.BringToFront();
            }
            catch (Exception ex)
            {
                // Any failure, such as a table not yet loaded, is reported in a message box.
                MessageBox.Show("Preview of " + table + " failed (is the table loaded?):\r\n" + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>Back from the log or preview view to the editor.</summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // Hides both the preview and the log controls, whichever view was open.
            Ptblprev.Visible = bBack.Visible = llPreviewMode.Visible = false;
            fLogType.Visible = lRowsRetrieved.Visible = bRefresh.Visible = ReportLines.Visible = false;
            bSettings.Visible = bLog.Visible = bOpenDSJob.Visible = Form_Close.Visible = bSaveall.Visible = true;
            // Unbinds the preview rows from the grid.
            PreviewShow.DataSource = null;
            Edit_display();
        }

        /// <summary>
        /// Handles grid cell errors without the default dialog.
        /// </summary>
        private void DataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // A cell the grid can't format is shown empty rather than with the grid's error dialog.
            e.ThrowException = false;
            // The row and column indexes are logged with the error message.
            Default.DSUtilLog("Grid value not shown at row " + e.RowIndex + ", column " + e.ColumnIndex + ": " + e.Exception?.Message, "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, false, false);
        }

        /// <summary>
        /// "Upload now": runs the selected table's load into the warehouse as a one-step refresh
        /// (statement step) through Default.RefreshOnDemandAsync, showing the progress panel.
        /// </summary>
        private async Task RefreshNow()
        {
            // Falls back to the statement in the editor when the selection maps to no statement.
            int stmId = SelectedStatementID >= 0 ? SelectedStatementID : LastSelectedStatementID;
            if (!Default.dicStatement.ContainsKey(stmId) || !b_Upload.Enabled)
                return;
            // An open edit is confirmed first so the load uses the edited statement.
            if (Editmode == Edition)
                SaveInMemory(stmId);
            // Still being in Edition means the confirm was refused (upsert without a key), so
            // nothing is loaded.
            if (Editmode == Edition)
                return;
            TurnOffBuildColumnsList();
            var stm = Default.dicStatement[stmId];
            // The load runs exactly one step.
            Default.dicRefreshSteps.Clear();
            // The step key is "1" followed by the statement key, so statement 42 gets 142.
            // ObjectType 1 marks a statement step.
            Default.dicRefreshSteps.Add(int.Parse("1" + stmId), new DSRefeshsteps { ObjectID = stmId, ObjectType = 1, ObjectName = stm.vStatement_Name_Statement, Parameter = string.Empty, Checkd = true, LoadType = stm.vStatement_LoadType });
            Default.DSCNTStpBatch = string.Empty;
            // The result and event lines are cleared so the progress timer and the final log show
            // only this run.
            Default.ComandResult = Default.DSTskEvTbLine = Default.DSTskEvCpLine = string.Empty;
            // The command-line flag is saved here and restored in the finally block, whatever the
            // refresh does.
            bool commandLine = Default.gAppCnstCLActive;
            // ROnDemandBegin runs a refresh only with the command-line flag on.
            Default.gAppCnstCLActive = true;
            // The Upload button is disabled during the run; HideLoading enables it again.
            b_Upload.Enabled = false;
            lTitle.Text = "Uploading " + stm.vStatement_Name_Statement + " ...";
            lStarted.Text = "Begin table load with metadata as of " + DateTime.Now.ToString("MM-dd-yy HH:mm:ss");
            btnCancel.Enabled = PProcessing.Visible = true;
            PProcessing.BringToFront();
            // The timer copies the run's progress texts onto the panel while the await is pending.
            tProcessExecutionNotification.Enabled = true;
            try
            {
                await Default.RefreshOnDemandAsync();
            }
            finally
            {
                // The caller's command-line flag is restored before anything else, even after a
                // failure.
                Default.gAppCnstCLActive = commandLine;
                HideLoading();
                // The run's result, including a cancel note from btnCancel_Click, is logged with
                // its "||" separators removed.
                if (!string.IsNullOrEmpty(Default.ComandResult))
                    Default.DSUtilLog(stm.vStatement_Name_Statement + ": " + Default.ComandResult.Replace("||", ""), "", Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, false, true);
            }
        }

        /// <summary>
        /// Copies the refresh's shared progress texts onto the processing panel on each tick.
        /// </summary>
        private void tProcessExecutionNotification_Tick(object sender, EventArgs e)
        {
            lblProcessing.Text = string.IsNullOrEmpty(Default.DSTskTitleSup) ? "Processing..." : Default.DSTskTitleSup;
            Entity_Name.Text = Default.DSUnBracket(Default.DSTskTitleInf, false);
            lStep.Text = Default.DSTskDispStep;
            lPercnt.Text = Default.DSTskDispPerc;
            // The table and copy event lines are joined and split into lines, and empty lines are
            // dropped.
            var lines = (Default.DSTskEvTbLine + "\r\n" + Default.DSTskEvCpLine).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            DisplayLog.Text = string.Join("\r\n", lines.Skip(Math.Max(0, lines.Length - 8)));
        }

        /// <summary>
        /// Requests cancellation through the metadata control and notes it in the result text.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The button is disabled so the cancellation is requested only once.
            btnCancel.Enabled = false;
            metadataControl.CancelToken();
            // The note is appended to ComandResult, which RefreshNow logs when the run ends.
            Default.ComandResult += "Operation Cancelled By User!\r\n";
            lblProcessing.Text = "Canceling process";
        }

        /// <summary>
        /// Restores the normal view after a load: it stops the progress timer, hides the panel and
        /// enables Upload again.
        /// </summary>
        private void HideLoading()
        {
            tProcessExecutionNotification.Enabled = false;
            PProcessing.Visible = false;
            BackgroundImage = null;
            Cursor = Cursors.Default;
            b_Upload.Enabled = true;
            lNotification.Text = string.Empty;
        }
        #endregion

        #region Sources
        /// <summary>
        /// Returns the key of the source at the root of the selection. It returns 0 for no
        /// selection, a root Name that is not a number, or a key that is not in
        /// Default.dicDataSource. Real sources have keys above 0.
        /// </summary>
        private int SelectedDataSourceKey()
        {
            var node = tvwSourceTables.SelectedNode;
            while (node?.Parent != null) node = node.Parent;
            return node != null && int.TryParse(node.Name, out int dsKey) && Default.dicDataSource.ContainsKey(dsKey) ? dsKey : 0;
        }

        /// <summary>Properties (Ctrl+I): opens the source form of the selected source's kind.</summary>
        private void ConfigDTSource(object sender, EventArgs e)
        {
            int dsKey = SelectedDataSourceKey();
            // Does nothing without a source selected or while the Properties button is disabled.
            if (dsKey > 0 && bDsProperties.Enabled)
                OpenSourceForm((DataSource_Type)Default.dicDataSource[dsKey].vDataSource_TypeID, dsKey);
        }

        /// <summary>Add source menus: a new source of the item's kind (Tag), made in the "new" slot (key 0) the forms edit.</summary>
        private void AddDataSource_Click(object sender, EventArgs e)
        {
            // The menu item's Tag must hold a DataSource_Type value; the cast throws otherwise.
            var type = (DataSource_Type)((ToolStripItem)sender).Tag;
            var ds = new DSDatasource { vDataSource_TypeID = (int)type, vDataSource_ORead = 2000, vDataSource_OPause = 2000, vDataSource_FileHeader = 1, vDataSource_CsvFileHeader = 1, vDataSource_DelimiterTableName = 1, vDataSource_DelimiterColumnName = 1 };
            // Every writable string property still null after the initializer is set to an empty
            // string.
            foreach (var p in typeof(DSDatasource).GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite && p.GetValue(ds) == null))
                p.SetValue(ds, string.Empty);
            // The default name is the new-source prefix followed by the menu item's text.
            ds.vDataSource_Name = ds.vDataSource_Alias = Default.SDataSource_NewName + ((ToolStripItem)sender).Text;
            ds.vDataSource_DelimiterLeftChar = "[";
            ds.vDataSource_DelimiterRightChar = "]";
            // The new source lives in slot 0 only while its form is open; OpenSourceForm removes
            // it afterwards.
            Default.dicDataSource[0] = ds;
            OpenSourceForm(type, 0);
        }

        /// <summary>Change source menu: the selected source is reopened as the item's kind (as ChangeDsButton does); its old settings stay in Default.dataSourceToChange for the form's cancel.</summary>
        private void ChangeDataSource_Click(object sender, EventArgs e)
        {
            int dsKey = SelectedDataSourceKey();
            if (dsKey <= 0)
                return;
            // A copy of the old settings is kept for as long as the form is open, then dropped.
            Default.dataSourceToChange = new DSDatasource();
            Default.dicDataSource[dsKey].Copy(Default.dataSourceToChange);
            Default.changeDataSource = dsKey;
            // The source keeps its key but is opened in the form of the menu item's type.
            OpenSourceForm((DataSource_Type)((ToolStripItem)sender).Tag, dsKey);
            Default.dataSourceToChange = null;
        }

        /// <summary>Opens the source form of a kind through Default.ConfigDTSource, then shows the saved source.</summary>
        private void OpenSourceForm(DataSource_Type type, int dsKey)
        {
            // When the metadata server could not be reached by IPv4, only the stored message is
            // logged.
            if (Default.gAppCnstFailIPv4Metadata)
            {
                Default.DSUtilLog(Default.gAppCnstMessIPv4Metadata, "", Default.gAppCnstETLProdNam, 0, false, false, false, true);
                return;
            }
            TurnOffBuildColumnsList();
            // The keys are snapshotted so that a source added by the form can be found afterwards.
            var before = Default.dicDataSource.Keys.ToList();
            try
            {
                Default.ConfigDTSource(type, dsKey);
            }
            finally
            {
                // Slot 0 is removed even when the form throws, so a new source left unsaved never
                // stays in memory.
                Default.dicDataSource.Remove(0);
            }
            // For an edit, the edited key is shown; for a new source, the largest key that was not
            // there before. For example, {0, 3, 5} before and {3, 5, 9} after show 9. No new key
            // gives 0, and nothing is shown.
            int shown = dsKey > 0 ? dsKey : Default.dicDataSource.Keys.Except(before).DefaultIfEmpty(0).Max();
            if (shown > 0)
                DisplayDataSource(shown);
        }

        /// <summary>
        /// The Delete source button runs DeleteDataSource.
        /// </summary>
        private void bDsDelete_Click(object sender, EventArgs e) => DeleteDataSource();

        /// <summary>After a source is saved: its tables are read (mapped) and shown.</summary>
        private async Task RefreshDataSourceAsync(int dsKey)
        {
            // A source without a node, such as one just added, triggers a rebuild of both trees
            // first.
            if (!tvwSourceTables.Nodes.ContainsKey(dsKey.ToString()))
                AddDataSourceNodesUsingDicDatasource();
            await ExecuteDataSourceRefreshMain(dsKey);
        }

        /// <summary>Reads the source's dictionary (tables and columns, as the agent's -rd does) again here, the source being reachable from this device, and stores it.</summary>
        private async Task ExecuteDataSourceRefreshMain(int dsKey)
        {
            TurnOffBuildColumnsList();
            Cursor = Cursors.WaitCursor;
            lNotification.Text = "Reading the tables of " + Default.dicDataSource[dsKey].vDataSource_Name + " ...";
            Default.ComandResult = string.Empty;
            // The cached dictionary is dropped before reading, so a failed read leaves no stale
            // tables in the cache.
            Default.metadataObj.Remove(dsKey);
            try
            {
                await DSDatasource.MappingDatasource(false, dsKey);
                ExpandTablesNodesUsingMetadataObj(dsKey);
                // Indexing a missing key returns null, and the null-conditional operator skips
                // Expand.
                tvwSourceTables.Nodes[dsKey.ToString()]?.Expand();
                Default.DSUtilLog(Default.savepvUser_UserName + ",Source metadata refreshed: " + Default.dicDataSource[dsKey].vDataSource_Name, "_", Default.gAppCnstETLProdNam, Default.gAppCstiActionUserUICode, true, Default.gAppFlagDebugLevel_on, false, false);
            }
            finally
            {
                Cursor = Cursors.Default;
                // Runs even when mapping throws, so the cursor is restored and the result text is
                // shown.
                lNotification.Text = Default.ComandResult.Replace("||", "");
            }
        }

        /// <summary>
        /// The source is read by the agent of its device: a RequestCode 7 "-rd key" request goes to
        /// AgentProtocol and the source waits as Busy; the watchdog takes the answer and the tree
        /// reloads it (DisplayNotification).
        /// </summary>
        private async Task RefreshDataSourceFull(int dsKey)
        {
            // Does not read the source itself: it queues a request for the agent and marks the
            // source Busy.
            var ds = Default.dicDataSource[dsKey];
            using (var cn = new SqlConnection(Default.sMetaDataSystem_StringConnect))
            {
                await cn.OpenAsync();
                var cmd = new SqlCommand(@"INSERT INTO [AgentProtocol] ([Entity_Key],[EntityID],[DeviceName],[RequestCode],[RequestCommand],[RefreshRunID],[ReceivedAt_DT],[Status],[Enabled],[UpdatedAt])
                    VALUES (@Entity, @EntityID, @Device, @Code, @Command, @Run, getdate(), 1, 1, getdate())", cn);
                cmd.Parameters.AddWithValue("@Entity", Default.vEntity_Key);
                cmd.Parameters.AddWithValue("@EntityID", Default.vEntity_EntityID);
                cmd.Parameters.AddWithValue("@Device", ds.vDeviceName);
                cmd.Parameters.AddWithValue("@Code", (int)DSProtocolRequestCode.LTBReturnDataSource);
                // For source 12, the command is "-rd 12".
                cmd.Parameters.AddWithValue("@Command", "-rd " + dsKey);
                cmd.Parameters.AddWithValue("@Run", Default.Entity_Instance);
                await cmd.ExecuteNonQueryAsync();
            }
            // Set only after the request row is written; a failed insert throws before the status
            // changes.
            ds.vDataSource_Status = DataSourceStatus.Busy;
            lNotification.Text = "The tables of " + ds.vDataSource_Name + " were requested from the agent on " + ds.vDeviceName + ".";
        }
        #endregion

        /// <summary>
        /// Opens the scheduler as a modal dialog, saving any pending work first.
        /// </summary>
        private void bOpenDSJob_Click(object sender, EventArgs e)
        {
            // Anything not committed is saved before the scheduler opens.
            if (Editmode != EditCommited)
                PSaveAll();
            // The main window is hidden while the scheduler dialog is open and shown again when it
            // closes.
            Hide();
            new DSMScheduler().ShowDialog();
            Show();
            // The watchdog area is set back to 1, the main page's area, as at load.
            Default.AsyncUICntrlUserWatchDog_SetArea(1);
        }

        /// <summary>
        /// Opens the help address with the default handler.
        /// </summary>
        private void bhelp_Click(object sender, EventArgs e)
        {
            // The main page's help is the program's knowledge base and user guide (the address its registration mail gives).
            var help = new Process { StartInfo = new ProcessStartInfo("https://kb.vendor.example/ds/etl-user-guide") };
            help.Start();
        }

        /// <summary>
        /// Offers to save before closing. The window closes whether the save succeeds or fails.
        /// </summary>
        private void Form_Close_Click(object sender, EventArgs e)
        {
            // The question is asked only when work is pending and Save all is enabled, so a user
            // blocked by ControlUIBlockUse is not asked.
            if ((StatementStatus > 0 || Editmode == Edition || Editmode == EditSaved) && bSaveall.Enabled &&
                MessageBox.Show("Save the changes before closing?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                PSaveAll();
            Close();
        }
    }
}
