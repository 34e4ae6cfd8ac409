/*
 * Main form logic for keeping two trees in step with the in-memory dictionaries on Default and
 * with the metadata database. One tree lists data sources and the other lists warehouse
 * statements. The Enable/Disable pairs attach or detach tree and combo handlers behind a flag, so
 * code can change selections without running those handlers. DeleteDataSource removes a source and
 * its statements from memory and from both trees, optionally drops the physical warehouse tables,
 * then soft-deletes the rows in the metadata database. EditStatementChecked compares the editor
 * fields with the stored statement to set StatementModify and Editmode, then calls Edit_display.
 */
#region NameSpaces
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Data.SqlTypes;
using System.Security.Cryptography;
using System.Data.SqlClient;
using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX;
#endregion
namespace EvveRo
{
    /// <summary>
    /// Main Form
    /// </summary>
    public partial class DSMain : Form
    {
        #region "Properties"
        private int QlStatementTypeMode;

        /// <summary>
        /// Edit states held by Editmode and StatementModify; EditStatementChecked assigns only
        /// unedited and Edition.
        /// </summary>
        const int unedited = 0;
        const int Edition = 1;
        const int EditSaved = 2;
        const int EditCommited = 30;

        /// <summary>
        /// Freeze maintenance routine
        /// </summary>
        bool bFreeze = false;

        int Iconcode = 0;

        private readonly DSControlMetaData metadataControl;
        private int searchedResultIndex;
        private int currIndex;

        private IContainer components;
        private Label lCentral;
        private Label lSourceObjects;
        private Label label1;
        /// <summary>
        /// Editor holding the statement SQL, compared against vStatement_SQLStatement in
        /// EditStatementChecked.
        /// </summary>
        private RichTextBox TQuery;
        private Button Form_Close;
        private Button bSaveall;
        private Panel panel1;
        private PictureBox pictureBox1;
        private TextBox tQname;
        private Panel pLoadtypeM;
        private Panel pLTControls;
        private Label lLTSort;
        private Label lLTHeader;
        private Label lTargetObjects;
        private RadioButton rLTUPD;
        private RadioButton rLTRWC;
        private RadioButton rLTRPC;
        private Label lResale;
        private Label lLTDesc;
        private Button b_Delete;
        private Button bSave;
        private ContextMenuStrip MenuTargetTable;
        private ToolStripMenuItem Add;
        private ToolStripMenuItem Preview;
        private ToolStripMenuItem Delete;
        private ToolStripMenuItem Duplicate;
        private ToolStripMenuItem Rename;
        private TextBox teditname;
        private ToolStripMenuItem Save_edit;
        private DataGridView PreviewShow;
        private Button bBack;
        private Label ltblprev;
        private CheckBox checkBox1;
        private Panel PLoadType;
        private Label label15;
        private Button button3;
        private Button button4;
        private Panel Ptblprev;
        private ToolStripMenuItem Upload_Now;
        private Button BRefreshNw;
        private Button bOpenDSJob;
        private Button bInfo;
        private Button bAbout;
        private RadioButton rLTAPP;
        private TreeView treeView1;
        private Label label18;
        private Label label17;
        private Label label16;
        private ComboBox ControlLoadTypeLS;
        private ComboBox comboBox5;
        private ComboBox comboBox4;
        private TextBox textBox1;
        private Button button11;
        private Button button12;
        private Button button9;
        private Button button10;
        private ListBox listBox2;
        private PictureBox pictureBox3;
        private PictureBox pictureBox2;
        private Label label21;
        private Label label20;
        private Label label19;
        private Button button13;
        private TextBox textBox3;
        private Button b_Add;
        private Button b_Duplicate;
        private Button b_Rename;
        private Button b_Preview;
        private Button b_Upload;
        private Panel pBtsTable;
        private Panel panel7;
        private Panel panel8;
        private Panel pBtsDSource;
        private CheckBox checkBox2;
        private Panel panel10;
        private RadioButton QlStatementType_View;
        private RadioButton QlStatementType_Table;
        private Label lVersion;
        private Panel pLtype;
        private Panel PProcessing;
        private Label lblProcessing;
        private PictureBox ImgTimer;
        private Button btnCancel;
        private Label Entity_Name;
        private Label pBatch;
        private Label lStep;
        private Label lPercnt;
        private Timer tProcessExecutionNotification;
        private Label llPreviewMode;
        private Label DisplayLog;
        private Panel pback;
        /// <summary>
        /// Each node's Name holds a data source key, which DeleteDataSource reads with int.Parse;
        /// root nodes are the data sources.
        /// </summary>
        private TreeView tvwSourceTables;
        /// <summary>
        /// Top-level nodes are keyed by data source key, as DeleteDataSource checks with
        /// ContainsKey; GetStatementIDfromTvwDW reads statement IDs from the names of level 1
        /// nodes, or from the parent's name for level 2 nodes.
        /// </summary>
        private TreeView tvwDWTables;
        private ContextMenuStrip MenuDataSource;
        private ImageList TreeviewImageList;
        private ToolStripMenuItem addToolStripMenuItem;
        private ToolStripMenuItem BMSSQLServer;
        private ToolStripMenuItem BODBC;
        private ToolStripMenuItem BOData;
        private ToolStripMenuItem BMSExcel;
        private ToolStripMenuItem Btext;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private ToolStripMenuItem refreshToolStripMenuItem;
        private ToolStripMenuItem propertiesToolStripMenuItem;
        private Button bSettings;
        private Button bhelp;
        private Button bLog;
        private Button bDsAdd;
        private Button bDsDelete;
        private Button bDsRefresh;
        private Button bDsProperties;
        private Button bDsAddTable;
        private Button bDsChange;
        private ContextMenuStrip MenuDsBtnAdd;
        private ToolStripMenuItem AMS_SQL_Server;
        private ToolStripMenuItem AODBC;
        private ToolStripMenuItem AOData;
        private ToolStripMenuItem AMS_Excel;
        private ToolStripMenuItem AText;
        private ContextMenuStrip MenuDsBtnChange;
        private ToolStripMenuItem MMS_SQL_Server;
        private ToolStripMenuItem MODBC;
        private ToolStripMenuItem MOData;
        private ToolStripMenuItem MMS_Excel;
        private ToolStripMenuItem MText;
        private ToolStripMenuItem MPostgres;
        private ToolStripMenuItem AMS_Access;
        private ToolStripMenuItem MMS_Access;
        private ToolStripMenuItem APostgres;
        private ToolStripMenuItem addTableToolStripMenuItem;
        private ToolTip toolTipBtn;
        private Label lResale2;
        private Label lSchemaname;
        private ToolStripMenuItem Design;
        private Button b_Design;
        private Button tEditPK;
        private Label lField;
        /// <summary>
        /// Load constant compared with vStatement_LoadConstant; it can hold the max-command
        /// placeholder that EditStatementChecked expands.
        /// </summary>
        private ComboBox cOptionValue;
        private Label lOperator;
        /// <summary>
        /// Update-date filter column compared with vStatement_ActiveFilterColumns after brackets
        /// are removed.
        /// </summary>
        private ComboBox cUpdatedate;
        /// <summary>
        /// Primary key columns shown as text; they are compared without brackets against
        /// vStatement_LoadPKColumns.
        /// </summary>
        private Label tPK;
        private FlowLayoutPanel fLogType;
        private RadioButton rLogSummary;
        private RadioButton rLogStats;
        private Button bRefresh;
        private ToolStripMenuItem Show_Columns;
        private ToolStripMenuItem Download2CSV;
        private Button bSearch;
        private TextBox tSearch;
        private Label lDWDisplay;
        private ToolStripMenuItem ShowAllColumns;
        private ToolStripMenuItem Collapse;
        private ToolStripMenuItem Expand;
        private Button bMoreIcons;
        private Label lSetDebug;
        private ToolStripMenuItem MoreAction;
        private ToolStripMenuItem showColumns2;
        private ToolStripMenuItem loadAllColumns2;
        private ToolStripMenuItem collapseAll2;
        private ToolStripMenuItem expandAll2;
        private ToolStripMenuItem downloadToCSV2;
        private ToolStripMenuItem createTable2;
        private ComboBox Debugmode;
        private NumericUpDown ReportLines;
        private Label lRowsRetrieved;
        private Label lStarted;
        private ToolStripMenuItem MGSheet;
        private ToolStripMenuItem AGSheet;
        private ToolStripMenuItem AMYSQL;
        private ToolStripMenuItem AOracle;
        private ToolStripMenuItem mySQLToolStripMenuItem1;
        private ToolStripMenuItem oracleToolStripMenuItem1;
        private Label PKRequired;
        private Button bParse;
        private Button bPath;
        private ContextMenuStrip MenuPath;
        private ToolStripMenuItem PathApp;
        private ToolStripMenuItem PathWork;
        private Timer tNotificationandAccessControl;
        private TableLayoutPanel FootPanel;
        private Label lNotification;
        private ToolStripMenuItem FreezerTable2;
        private ToolStripMenuItem FreezerTable1;
        private ToolStripMenuItem BGSheet;
        private ToolStripMenuItem BMYSQL;
        private ToolStripMenuItem BMS_Access;
        private ToolStripMenuItem BOracle;
        private ToolStripMenuItem BPostgres;
        private Label lValue;
        private Label lVersion2;
        private PictureBox pictureBox4;
        private Label lTitle;

        /// <summary>
        /// The tvwDWTablesSelectRun flag makes this idempotent, so repeated calls never attach
        /// AfterSelect and BeforeSelect twice. Removing with a new delegate works because delegates
        /// on the same target and method compare equal.
        /// </summary>
        public void EnableTwDWTablesSelectRun()
        {
            if (!tvwDWTablesSelectRun)
            {
                tvwDWTablesSelectRun = true;
                this.tvwDWTables.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvwDWTables_AfterSelect);
                this.tvwDWTables.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvwDWTables_BeforeSelect);
            }
        }

        /// <summary>
        /// Counterpart of EnableTwDWTablesSelectRun; it detaches only when the flag shows the
        /// handlers are attached, so calls in either order keep the subscription count at zero or
        /// one.
        /// </summary>
        public void DisableTwDWTablesSelectRun()
        {
            if (tvwDWTablesSelectRun)
            {
                tvwDWTablesSelectRun = false;
                this.tvwDWTables.AfterSelect -= new System.Windows.Forms.TreeViewEventHandler(this.tvwDWTables_AfterSelect);
                this.tvwDWTables.BeforeSelect -= new System.Windows.Forms.TreeViewCancelEventHandler(this.tvwDWTables_BeforeSelect);
            }
        }
        /// <summary>
        /// Same flag-guarded pattern for both combo boxes; EditStatementChecked wraps
        /// UpdatedateSelected between Disable and Enable so that setting values in code does not
        /// run these handlers.
        /// </summary>
        public void EnableCOptionSelectedIndexChangedRun()
        {
            if (!cOptionSelectedIndexChangedRun)
            {
                cOptionSelectedIndexChangedRun = true;
                this.cOptionValue.SelectedIndexChanged += new System.EventHandler(this.cOptionValue_SelectedIndexChanged);
                this.cUpdatedate.SelectedIndexChanged += new System.EventHandler(this.cUpdatedate_SelectedIndexChanged);
            }
        }

        public void DisableCOptionSelectedIndexChangedRun()
        {
            if (cOptionSelectedIndexChangedRun)
            {
                cOptionSelectedIndexChangedRun = false;
                this.cOptionValue.SelectedIndexChanged -= new System.EventHandler(this.cOptionValue_SelectedIndexChanged);
                this.cUpdatedate.SelectedIndexChanged -= new System.EventHandler(this.cUpdatedate_SelectedIndexChanged);
            }
        }

        /// <summary>
        /// Order matters here: log, then remove from memory, then optionally drop tables, then run
        /// the soft-delete batch. Any exception ends the routine and is logged.
        /// </summary>
        private void DeleteDataSource()
        {

            // Follows the delete button's enabled state, so the routine acts only when the UI
            // allows deletion.
            if (this.bDsDelete.Enabled == false)
                return;
            TurnOffBuildColumnsList();

            try
            {
                if (tvwSourceTables.SelectedNode == null)
                    return;

                // Only a root node asks for confirmation; a selected child node skips this prompt
                // and its own Name is parsed as the key.
                if ((tvwSourceTables.SelectedNode != null) && (tvwSourceTables.SelectedNode.Parent == null))
                    if (MessageBox.Show("Do you want delete this datasource?", "Delete confirmed?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.No)
                        return;

                // A non-numeric node name throws here and reaches the outer catch, which logs it
                // without deleting anything.
                int DSkey = int.Parse(tvwSourceTables.SelectedNode.Name);

                // The source counts as having linked objects when the warehouse tree has a
                // top-level node with the same key.
                bool bExistTWD = tvwDWTables.Nodes.ContainsKey(DSkey.ToString());

                if (bExistTWD)
                    if (MessageBox.Show("This datasource has linked objects, do you want to delete it anyway?", "Linked objects found", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.No)
                        return;


                // The soft-delete batch is built now but runs only after the physical drops. It
                // sets Enabled to 0 on the source and on its statements, and sets the statements'
                // Status to 2.
                StringBuilder SBCommand = new StringBuilder();
                SBCommand.Append("UPDATE [DataSource] SET [Enabled] = 0 WHERE DataSource_Key = ");
                SBCommand.Append(DSkey);

                SBCommand.Append(";UPDATE [Statement] SET [Enabled] = 0, [Status] = 2 WHERE DataSource_Key = ");
                SBCommand.Append(DSkey);

                // Reads dicDataSource[DSkey] for the log text, so it must run before the removal
                // below, or the lookup would throw KeyNotFoundException.
                Default.DSUtilLog(Default.savepvUser_UserName + ",Source deleted: " + Default.dicDataSource[DSkey].vDataSource_Name.ToString().Trim(), "", 
                    Default.gAppCnstETLProdNam, Default.gAppCstiActionUserUICode, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive);

                // ToList takes a snapshot, so removing entries from dicStatement inside the loop
                // does not break the enumeration.
                if (bExistTWD)
                    foreach (KeyValuePair<int, DSStatement> kStatement in Default.dicStatement.Where(s => s.Value.vStatement_DataSource_Key == DSkey).ToList())
                    {
                        Default.DSUtilLog(Default.savepvUser_UserName + ",Table deleted: " + Default.DSBracket(Default.dicDataSource[kStatement.Value.vStatement_DataSource_Key].vDataSource_Name.ToString().Trim()) + "." + Default.DSBracket(kStatement.Value.vStatement_Name_Statement.ToString().Trim()), "", Default.gAppCnstETLProdNam, Default.gAppCstiActionUserUICode, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive);
                        Default.dicStatement.Remove(kStatement.Key);
                        StatementStatus = 1;
                    }

                // Removes the source from both dictionaries and both trees; metadataObj is checked
                // first because it may not hold the key.
                Default.dicDataSource.Remove(DSkey);
                if (Default.metadataObj.ContainsKey(DSkey))
                    Default.metadataObj.Remove(DSkey);

                tvwDWTables.Nodes.RemoveByKey(DSkey.ToString());
                tvwSourceTables.Nodes.RemoveByKey(DSkey.ToString());

                tvwSourceTables.SelectedNode = null;
                tvwDWTables.SelectedNode = null;

                // The drop query below selects statements with Enabled = 1, which still matches
                // because the disabling batch has not run yet. The in-memory statements are
                // already gone, so the names come from the metadata database.
                if (MessageBox.Show("Delete the data warehouse physical table(s) as well?", "Delete confirmed?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                {

                    using (SqlConnection Conexion = new SqlConnection(Default.sMetaDataSystem_StringConnect))
                    {
                        // Any failure while dropping is swallowed, so the soft delete below still
                        // runs even if some tables remain.
                        try
                        {
                            Conexion.Open();
                            string SelectCMD = string.Format("SELECT [Name_Statement] FROM [Statement] WHERE [Enabled] = 1 and DataSource_Key = '{0}'", DSkey);
                            // The schema prefix is empty or a bracketed name followed by a dot.
                            // For example, "dw" becomes "[dw]." and the bracket decoration is
                            // stripped again below for the literal form.
                            string DW_Schema = String.IsNullOrEmpty(Default.vDataWarehouse_Schema_Default) ? "" : "[" + Default.vDataWarehouse_Schema_Default.ToString().Trim() + "].";
                            SqlCommand Comando = new SqlCommand(SelectCMD, Conexion) { CommandTimeout = 0 };

                            SqlDataReader Result = Comando.ExecuteReader();
                            while (Result.Read())
                            {
                                string DW_TAble = Result.GetValue(0).ToString().Trim();
                                // Escapes the name two ways: quotes are doubled for N'...'
                                // literals and ] is doubled inside brackets. For example, O'B]x
                                // becomes O''B]x as a literal and O'B]]x as an identifier.
                                string DW_TableLiteral = DW_TAble.Replace("'", "''");
                                string DW_TableIdentifier = DW_TAble.Replace("]", "]]");
                                string DW_SchemaLiteral = DW_Schema.ToString().Trim().Replace("[", "").Replace("].", "").Replace("'", "''");
                                // Each WHILE EXISTS loop drops the table until sys.objects no
                                // longer lists it in the schema. The base table and its _Temp and
                                // _Temp2 companions are all removed.
                                Default.DataWarehouseNonQuery(@"
                                    WHILE EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'" + DW_TableLiteral + @"' and schema_Name(schema_id) = N'" + DW_SchemaLiteral + @"') DROP TABLE " + DW_Schema.ToString().Trim() + "[" + DW_TableIdentifier + @"];
                                    WHILE EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'" + DW_TableLiteral + @"_Temp' and schema_Name(schema_id) = N'" + DW_SchemaLiteral + @"') DROP TABLE " + DW_Schema.ToString().Trim() + "[" + DW_TableIdentifier + @"_Temp];
                                    WHILE EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'" + DW_TableLiteral + @"_Temp2' and schema_Name(schema_id) = N'" + DW_SchemaLiteral + @"') DROP TABLE " + DW_Schema.ToString().Trim() + "[" + DW_TableIdentifier + @"_Temp2];"
                                                , 0, true);

                            }
                            // Closes the reader before the connection is disposed; the drops
                            // themselves go through DataWarehouseNonQuery, not this connection.
                            Result.Close();


                        }
                        catch (Exception)
                        {
                            //No need to catch
                        }

                    }
                }


                // Runs the soft-delete batch last, so the Enabled = 1 query above could still see
                // the statements.
                Default.MetaDataSystem_ExecuteNonQuery(SBCommand.ToString(), 0);


                // Falls back to the first enumerated remaining source, or 0 when none remain, and
                // reselects it below.
                DSkey = Default.dicDataSource.Count > 0 ? Default.dicDataSource[Default.dicDataSource.Keys.First()].vDataSource_Key : 0;

                if ((DSkey > 0) && (Default.dicDataSource.Count > 0))
                {
                    tvwSourceTables.SelectedNode = tvwSourceTables.Nodes.Find(DSkey.ToString(), false)?[0];
                    tvwDWTables.SelectedNode = tvwSourceTables.Nodes.Find(DSkey.ToString(), false)?[0];
                }

            }
            catch (Exception Ex)
            {
                Default.DSUtilLog("DS Error [ 3760,"+ DSToolkit.LineNumber(156) +"]", Default.GetExceptionInformation(Ex).ToString(), Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, false, true);
            }
        }
        #endregion

        #region Function Of Custom Methods
        

        /// <summary>
        /// Returns -1 when nothing is selected, when the level is not 1 or 2, or when parsing
        /// fails. For example, a level 2 node whose parent is named "42" gives 42.
        /// </summary>
        private int GetStatementIDfromTvwDW(int level)
        {
            try
            {
                if (tvwDWTables.SelectedNode == null) { return -1; }

                
                if (level == 1)
                    return int.Parse(tvwDWTables.SelectedNode.Name);

                if (level == 2)
                    return int.Parse(tvwDWTables.SelectedNode.Parent.Name);

                return -1;
            }
            catch 
            {
                return -1;
            }
        }
        /// <summary>
        /// EditStatementChecked()
        /// </summary>
        private void EditStatementChecked()
        {
            // When Default.vEntity_License equals 8, no checking is done and both modes keep their
            // values.
            if (Default.vEntity_License == 8)
                return;
            
            // Expands the max-command placeholder into MaxFunctionUpdatedate's result before the
            // comparisons, but only when an update-date column is chosen.
            if (!string.IsNullOrEmpty(cUpdatedate.Text) && cOptionValue.Text.Trim() == Default.gAppCstSMaxcommandSQL.Trim())
                cOptionValue.Text = MaxFunctionUpdatedate();


            

            try
            {
                // Falls back to the tree selection and passes the node's Level. A top-level node
                // at level 0 therefore yields -1, which ends the check.
                if ((LastSelectedStatementID < 0) && (tvwDWTables.SelectedNode != null))
                    LastSelectedStatementID = GetStatementIDfromTvwDW(tvwDWTables.SelectedNode.Level);

                if (LastSelectedStatementID == -1)
                    return;

                // Both texts are lowercased, passed through ClearTabulator and trimmed. If the
                // stored lookup fails, StringOld keeps the editor text, so the SQL counts as
                // unchanged.
                string StringNew = TQuery.Text.ToString().ToLower().ClearTabulator().Trim();
                string StringOld = StringNew;
                try
                {
                    StringOld = Default.dicStatement[LastSelectedStatementID].vStatement_SQLStatement.ToLower().ClearTabulator().Trim();
                }
                catch
                {

                }


                // The v02 copies start from the opposite sources of what their names suggest. Only
                // their equality is tested, so the result is the same either way.
                string stringNew_v02 = StringOld; 
                string stringOld_v02= StringNew;
                
                // Repeats until no double space touches a bracket. For example, "]    [" becomes
                // "]  [" on the first pass and "] [" on the second.
                while (stringNew_v02.Contains("]  ") || stringNew_v02.Contains("  [") )
                {
                    stringNew_v02 = stringNew_v02.Replace("]  ", "] ").Replace("  [", " [");
                    
                }
                // Removes spaces around commas between bracketed names; for example, "] , ["
                // becomes "], [" and then "],[", so spacing alone never counts as an SQL change.
                while (stringNew_v02.Contains("] ,") || stringNew_v02.Contains(", [") )
                {
                    stringNew_v02 = stringNew_v02.Replace("] ,", "],").Replace(", [", ",[");
                    
                }

                while (stringOld_v02.Contains("]  ") || stringOld_v02.Contains("  ["))
                {
                    stringOld_v02 = stringOld_v02.Replace("]  ", "] ").Replace("  [", " [");

                }
                while (stringOld_v02.Contains("] ,") || stringOld_v02.Contains(", ["))
                {
                    stringOld_v02 = stringOld_v02.Replace("] ,", "],").Replace(", [", ",[");

                }

                // StatementModify reflects only the whitespace-normalized SQL comparison.
                if (stringNew_v02 == stringOld_v02)
                    StatementModify = unedited;
                else
                    StatementModify = Edition;

                // Editmode is recomputed only when it is not already Edition and LastSelectedID
                // matches the stored vStatement_ID.
                if ((LastSelectedStatementID > -1) && (Editmode != Edition) && (LastSelectedID == Default.dicStatement[LastSelectedStatementID].vStatement_ID))
                {
                    // Every field must match the stored statement for unedited: name, normalized
                    // SQL, key columns, filter column, constant, load type and freeze flag
                    // (bFreeze as 1/0 against Work_Ctrl_isFreeze). The SQL check here uses the
                    // texts without the bracket-spacing normalization.
                    if (
                        (tQname.Text.ToString().Trim() == Default.dicStatement[LastSelectedStatementID].vStatement_Name_Statement.Trim()) &&
                        (StringOld == StringNew) &&
                        (Default.DSUnBracket(tPK.Text.ToString(), false).Trim() == Default.DSUnBracket(Default.dicStatement[LastSelectedStatementID].vStatement_LoadPKColumns, false).Trim()) &&
                        (Default.DSUnBracket(cUpdatedate.Text.ToString().Trim(), false) == Default.DSUnBracket(Default.dicStatement[LastSelectedStatementID].vStatement_ActiveFilterColumns.Trim(), false)) &&
                        (Default.dicStatement[LastSelectedStatementID].vStatement_LoadConstant.Trim() == cOptionValue.Text.ToString().Trim()) &&
                        (LlControl == Convert.ToInt32(Default.dicStatement[LastSelectedStatementID].vStatement_LoadType)) &&
                        (bFreeze == true ? 1 : 0) == Default.dicStatement[LastSelectedStatementID].Work_Ctrl_isFreeze
                        )
                        Editmode = unedited;
                    else
                        Editmode = Edition;


                }

                if (Editmode == Edition)
                {
                    // Only for load types 2 and 3: when the raw trimmed SQL differs from the
                    // stored text, the cached extract fields are cleared and the update-date
                    // choice is rebuilt.
                    if ((LlControl == 2 || LlControl == 3))
                    {
                        if ((TQuery.Text.ToString().Trim() != Default.dicStatement[LastSelectedStatementID].vStatement_SQLStatement.Trim())
                                 &&
                                 (
                                 QlStatement_ExtractFields[LastSelectedStatementID] != null
                                 ))
                        {
                            QlStatement_ExtractFields[LastSelectedStatementID] = null;
                            // Saves the chosen column first, because LoadUpdatedate_SelectedIndex
                            // may reload the combo before UpdatedateSelected reapplies it. The
                            // handlers are detached around the call so that setting the value in
                            // code does not run them again.
                            string updatedateTemporary = cUpdatedate.Text.ToString().Trim();
                            if (!String.IsNullOrEmpty(updatedateTemporary))
                            {
                                if (!string.IsNullOrEmpty(Default.dicStatement[LastSelectedStatementID].vStatement_ActiveFilterColumns ))
                                    LoadUpdatedate_SelectedIndex(LastSelectedStatementID);

                                DisableCOptionSelectedIndexChangedRun();
                                UpdatedateSelected(LastSelectedStatementID, updatedateTemporary);
                                EnableCOptionSelectedIndexChangedRun();
                            }

                        }
                    }

                }

                // Refreshes the edit indicators from the modes computed above; failures are logged
                // instead of thrown.
                Edit_display();
            }
            catch (Exception Ex)
            { Default.DSUtilLog("[DS ERROR: ERL 4241] - " + Ex.Message, Default.GetExceptionInformation(Ex).ToString(), Default.gAppCnstETLProdNam); }
        }
        #endregion
    }
}
