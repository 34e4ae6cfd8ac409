/*
 * Event handlers for the main form's target-table tree, its context menu and the data source
 * toolbar, plus form disposal. Handlers share static state in Default, such as the statement and
 * data source dictionaries keyed by the integer parsed from a tree node's Name. Tree levels matter
 * throughout: 0 is a root, 1 a table, 2 and deeper its children. Column expansion is always
 * awaited before RecoverDwSourceColumn, so recovery sees the loaded column nodes. A polling timer
 * enforces the UI block state and keeps its interval aligned with the user watchdog timer.
 */
using EvveRo.RENBELIX.Model;
using EvveRo.Properties;
using System;
using System.Net.Http;
using System.Windows.Forms;

namespace EvveRo
{
    public partial class DSMain : Form
    {
        /// <summary>
        /// Any exception in the tick is swallowed, so the timer keeps running on the next interval.
        /// </summary>
        private void tNotificationandAccessControl_Tick(object sender, EventArgs e)
        {
            // UI Block Use & Polling Interval
            try
            {
                // Nothing happens, not even an interval change, unless the active id equals the
                // Main block name.
                if (Default.GALVAZAActivete_ID != UIBlockUse.Main.ToString()) { return; }

                // The pipe-wrapped token "|Main|" matches only a whole entry of the delimited
                // list. The license check makes the denial run once, because later ticks see
                // AccessDenied already stored.
                if (tNotificationandAccessControl.Enabled && Default.UserUIWDScBlockUse.Contains($"|{UIBlockUse.Main}|") && Default.vEntity_License != Convert.ToInt32(ELicence.AccessDenied))
                {
                    Default.vEntity_License = Convert.ToInt32(ELicence.AccessDenied);
                    ControlUIBlockUse();
                }

                // While the watchdog is stopped, polling runs at half its interval, for example
                // 1000 ms gives 500 ms, and no notification is shown.
                if (!Default.AsyncUICntrlUserWatchDog.Enabled)
                {
                    tNotificationandAccessControl.Interval = (int)Default.AsyncUICntrlUserWatchDog.Interval / 2;
                    return;
                }
                // Compared first so the interval is reassigned only when it differs from the
                // watchdog's.
                if (tNotificationandAccessControl.Interval != Default.AsyncUICntrlUserWatchDog.Interval)
                {
                    tNotificationandAccessControl.Interval = (int)Default.AsyncUICntrlUserWatchDog.Interval;
                }

                DisplayNotification();
            }
            catch
            {
            }
        }

        private void FreezerTable1_Click(object sender, EventArgs e)
        {
            // Freezing applies only to a selected table node at level 1.
            if (this.tvwDWTables.SelectedNode != null && this.tvwDWTables.SelectedNode.Level == 1)
            {
                // The local flag flips on every click, but the stored statement flag (1 or 0) is
                // written only when it differs.
                this.bFreeze = !this.bFreeze;
                if (Default.dicStatement[this.SelectedStatementID].Work_Ctrl_isFreeze != (this.bFreeze ? 1 : 0))
                {
                    Default.dicStatement[this.SelectedStatementID].Work_Ctrl_isFreeze = (this.bFreeze ? 1 : 0);
                    // In edit mode 1 the change is saved at once; in mode 0 the form moves to mode
                    // 2 with status 1, so the change stays pending.
                    if (this.Editmode == 1)
                    {
                        this.bSaveC();
                    }
                    if (this.Editmode == 0)
                    {
                        this.Editmode = 2;
                        this.StatementStatus = 1;
                    }
                    this.Edit_display();
                }
                // The freeze display refreshes even when the stored flag was already equal.
                this.FreezerTableShow();
            }
        }

        private async void Show_Columns_Click(object sender, EventArgs e)
        {
            TreeNode treeNode1 = tvwDWTables.SelectedNode;

            // The query text is handed to the design class before any check, even when no table is
            // selected.
            DSDesign.tQueryProp = TQuery.Text;

            if (IsParse && treeNode1 != null && treeNode1.Level == 1)
            {
                // The node returned by the expansion supplies the key for column recovery, so
                // recovery runs only after the columns are loaded.
                treeNode1 = await ExpandTableColumnsDWTreeView(treeNode1, false, IsParse);
                await RecoverDwSourceColumn(int.Parse(treeNode1.Name));
            }

            // Expands whatever is selected now, which may have changed while the awaits ran.
            this.tvwDWTables.SelectedNode?.Expand();
        }

        private async void ShowAllColumns_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Load all columns? This can take minutes.", this.Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                if (IsParse)
                {
                    // Root nodes and their direct children are walked, and each table is expanded
                    // and recovered in turn, one await at a time, which is why the prompt warns it
                    // can take minutes.
                    foreach (TreeNode inode0 in tvwDWTables.Nodes)
                    {
                        foreach (TreeNode inode1 in inode0.Nodes)
                        {
                            await ExpandTableColumnsDWTreeView(inode1, false, IsParse);
                            if (inode1.Level == 1)
                            {
                                await RecoverDwSourceColumn(int.Parse(inode1.Name));
                            }
                        }
                    }
                }
            }
        }

        private void Collapse_Click(object sender, EventArgs e)
        {
            this.tvwDWTables.CollapseAll();
            this.IsExpand = false;
            // Each button swaps the image of its own menu item, and IsExpand records the last
            // state chosen.
            this.MenuTargetTable.Items["Collapse"].Image = Resources.target_collapse;
        }

        private void Expand_Click(object sender, EventArgs e)
        {
            this.tvwDWTables.ExpandAll();
            this.IsExpand = true;
            this.MenuTargetTable.Items["Expand"].Image = Resources.target_expand;
        }

        private async void Design_Click(object sender, EventArgs e)
        {
            // Returns quietly when the button is disabled or nothing is selected.
            if (b_Design.Enabled == false) return;

            if (this.tvwDWTables.SelectedNode == null) return;

            try
            {
                if (this.tvwDWTables.SelectedNode.Level == 0)
                {
                    MessageBox.Show("Root DW nodes cannot be updated, only tables.", "ETL Plus - Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // An empty or whitespace-only query aborts without a message.
                if (string.IsNullOrEmpty(TQuery.Text.Trim())) { return; }

                // A child of a table resolves to its parent table; the node is null only when that
                // parent is missing.
                var temp = this.tvwDWTables.SelectedNode.Level == 1 ? this.tvwDWTables.SelectedNode : this.tvwDWTables.SelectedNode.Parent;

                if (temp == null) { return; }

                // With unsaved changes the user must confirm: Yes saves in memory, and the dialog
                // is still skipped if edit mode is 1 afterwards; No aborts.
                if (StatementModify == 1)
                {
                    if (MessageBox.Show("Confirm changes and open Design ?", this.Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        SaveInMemory(int.Parse(temp.Name));
                        if (Editmode == 1)
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                TurnOffBuildColumnsList();

                DSDesign dSDesign = new DSDesign()
                {
                    CurrentTreeNode = temp,
                    tPK = string.Empty
                };

                // For example, parent "Sales" and table "Orders" give "(Sales.Orders)", and a node
                // without a parent gives "(Orders)".
                lSchemaname.Text = ((temp.Parent != null ? "(" + temp.Parent.Text + "." : "(") + temp.Text + ")");

                dSDesign.lblTableNameProp = lSchemaname.Text;

                DSDesign.tQueryProp = TQuery.Text;

                DSDesign.SourceTableForDW = tvwSourceTables;

                // A non-numeric node name throws here and is logged by the catch below.
                var lKey = int.Parse(temp.Name);

                Default.InsTablename = Default.dicStatement[lKey].vStatement_DsTableName;
                dSDesign.DsKeyNode = Default.CurrentDataSourceKeyDW;

                DSDesign.isDataSourceConnected = VerifyDataSourceIsConnected(dSDesign.DsKeyNode);

                // The dialog gets the table's column nodes. The level-2 branch handles a level-3
                // selection, whose parent is level 2; deeper selections abort.
                if (temp.Level == 1)
                {
                    if (IsParse)
                    {
                        // The expansion is awaited, so the design dialog receives the complete
                        // column collection.
                        await ExpandTableColumnsDWTreeView(temp, false, IsParse);
                    }
                    dSDesign.tnColumns = temp.Nodes;
                }
                else if (temp.Level == 2)
                {
                    dSDesign.tnColumns = temp.Parent.Nodes;
                }
                else
                {
                    return;
                }

                // The dialog opens only when the statement has stored columns; otherwise an error
                // is logged.
                if (Default.dicStatement[lKey].vStamentColumnsList.Count > 0)
                {
                    // Any dialog result other than Cancel is accepted.
                    if (dSDesign.ShowDialog() != DialogResult.Cancel)
                    {
                        // The missing-primary-key marker shows only when LlControl is 3 and no key
                        // was chosen.
                        PKRequired.Visible = (LlControl == 3 && string.IsNullOrEmpty(dSDesign.tPK));
                        StatementStatus = 1;

                        // Trailing commas are trimmed, so "Id,Code," becomes "Id,Code".
                        tPK.Text = dSDesign.tPK.TrimEnd(',');
                        if (IsParse)
                        {
                            await RecoverDwSourceColumn(lKey);
                        }
                        Edit_display();
                    }
                }
                else
                {
                    Default.DSUtilLog($"Source columns or/and formats of the table {Default.dicStatement[lKey].vStatement_Name_Statement} are currently not available.", "", Default.gAppCnstETLProdNam, (int)TypeTextMessage.Error, false, false, false, true);
                }
            }
            catch (Exception ex)
            {
                // Unexpected errors are logged, with the exception details passed as the second
                // argument.
                Default.DSUtilLog($"DS Error [ 1077,{DSToolkit.LineNumber(3856)}] An unexpected behavior happened! Contact support@vendor.example for assistance." /* Message Pre-Formatted */, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, (int)TypeTextMessage.Error, false, Default.gAppFlagDebugLevel_on, false, true);
            }
        }

        private async void b_Upload_Click(object sender, EventArgs e)
        {
            // When the IPv4 metadata failure flag is set, a warning is logged and nothing else
            // runs.
            if (Default.gAppCnstFailIPv4Metadata)
            {
                Default.DSUtilLog(Default.gAppCnstMessIPv4Metadata, "", Default.gAppCnstETLProdNam, (int)TypeTextMessage.Warning, false, false, false, true);
                return;
            }

            // The refresh is awaited before the watchdog restarts, and the title is cleared last.
            await RefreshNow();

            Default.AsyncUICntrlUserWatchDog_On();

            lTitle.Text = "";
        }

        private void bDsProperties_Click(object sender, EventArgs e)
        {
            if (Default.gAppCnstFailIPv4Metadata)
            {
                Default.DSUtilLog(Default.gAppCnstMessIPv4Metadata, "", Default.gAppCnstETLProdNam, (int)TypeTextMessage.Warning, false, false, false, true);
                return;
            }
            ConfigDTSource(sender, e);
        }

        private async void bDsRefresh_Click(object sender, EventArgs e)
        {
            try
            {
                // With no selection the id is 0 and nothing is refreshed; a non-numeric name
                // throws and the exception is swallowed.
                var currDsID = tvwSourceTables.SelectedNode != null ? int.Parse(tvwSourceTables.SelectedNode.Name) : 0;

                if (currDsID>0)
                {
                    // Leave this on time! In case SSIS restarted locally, so device name will be adjusted to the ETL Plus Enterprise
                    if (string.IsNullOrEmpty(Default.dicDataSource[currDsID].vDeviceName))
                    {
                        Default.dicDataSource[currDsID].IsDeviceHere = true;
                    }
                    else
                    {
                        Default.dicDataSource[currDsID].IsDeviceHere = false;
                    }

                    // The cached metadata is cleared first, so either refresh path has to rebuild
                    // it.
                    Default.dicDataSource[currDsID].vDataSource_DictionaryMetadada = null;

                    if (Default.dicDataSource[currDsID].IsDeviceHere)
                    {
                        await ExecuteDataSourceRefreshMain(currDsID);
                    }
                    else
                    {
                        await RefreshDataSourceFull(currDsID);
                    }
                }
            }
            catch
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Components are disposed only on an explicit dispose, and the base class is always
            // called.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
