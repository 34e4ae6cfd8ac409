/*
 * Event handlers for a Windows Forms scheduling screen: two tree views of job steps, a panel for
 * adding items of several kinds, a panel for agent and shortcut setup, and a progress overlay. The
 * check handlers keep one string array of "1"/"0" flags per batch-grid row in lJobStep_Checkd,
 * plus one all-tables flag per row in vRefreshSchedule_Alltables, both indexed by
 * BatchList.CurrentRow.Index. Each tree node's Tag starts with a one-character kind code, and its
 * position in lreferencetems gives its slot in the flag array. While a background run is active, a
 * timer polls progress fields in Default, shows a screenshot-backed overlay with a trimmed log,
 * and closes or restores the form on request.
 */
using System;
using System.IO;
using System.Security.Authentication;
using System.Security;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using EvveRo.RENBELIX;
using static EvveRo.Default;
using System.Net.WebSockets;
using System.CodeDom;
using System.Management;

namespace EvveRo
{
    public partial class DSMScheduler : Form
    {
        private void CtrlTVNodes_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // Save_pending runs before any flags change.
            Save_pending();

            // Tag prefix "1" marks a data warehouse table node, the same code used in
            // GetToolTipTreeNode. Only table nodes can clear the root check or the all-tables
            // flag.
            if (CtrlTVNodes.Nodes[e.Node.Index].Tag.ToString().Substring(0, 1).ToString() == "1")
            {
                // The root handler is detached so that changing the root check from here does not
                // run CtrlTVRoot_AfterCheck, which would re-check or uncheck every table node in
                // turn. Removing a handler that is not attached has no effect, so the second
                // removal below leaves it detached until the single re-add.
                CtrlTVRoot.AfterCheck -= new TreeViewEventHandler(CtrlTVRoot_AfterCheck);
                // Unchecking one table while the root "all tables" node is checked makes the root
                // no longer true, so the root is unchecked.
                if ((CtrlTVRoot.Nodes[0].Checked == true) && (CtrlTVNodes.Nodes[e.Node.Index].Checked == false))
                {
                    CtrlTVRoot.AfterCheck -= new TreeViewEventHandler(CtrlTVRoot_AfterCheck);
                    CtrlTVRoot.Nodes[0].Checked = false;
                }

                // The stored all-tables flag for the current batch row is cleared whenever a table
                // is unchecked, so this row no longer counts as refreshing every table.
                if ((CtrlTVNodes.Nodes[e.Node.Index].Checked == false)
                    && (vRefreshSchedule_Alltables[BatchList.CurrentRow.Index].ToString() != "0"))
                {
                    vRefreshSchedule_Alltables[BatchList.CurrentRow.Index] = 0;
                }

                // While the root stays checked, the row's flags are replaced with a fresh copy of
                // the defaults in dftJobStep_FCheckd. The join and split builds a new array, so
                // later writes do not change the defaults.
                if (CtrlTVRoot.Nodes[0].Checked == true)
                {
                    List<string> VdataForJobStep_FCheckd = new List<string>(dftJobStep_FCheckd);
                    lJobStep_Checkd[BatchList.CurrentRow.Index] = (string.Join(";", VdataForJobStep_FCheckd).Split(';'));
                }

                CtrlTVRoot.AfterCheck += new TreeViewEventHandler(CtrlTVRoot_AfterCheck);
            }

            // Arrays are reference types, so writing into cAllTags updates the array stored in
            // lJobStep_Checkd for this row directly.
            String[] cAllTags = (String[])lJobStep_Checkd[BatchList.CurrentRow.Index];

            // The flag slot comes from lreferencetems at the node's index, not from the node index
            // itself. For example, if node 2 maps to reference "7", checking it sets cAllTags[7]
            // to "1".
            if (CtrlTVNodes.Nodes[e.Node.Index].Checked)
            {
                if (cAllTags[int.Parse(lreferencetems[e.Node.Index].ToString())] != "1")
                {
                    cAllTags[int.Parse(lreferencetems[e.Node.Index].ToString())] = "1";
                }
            }
            else
            {
                if (cAllTags[int.Parse(lreferencetems[e.Node.Index].ToString())] != "0")
                {
                    cAllTags[int.Parse(lreferencetems[e.Node.Index].ToString())] = "0";
                }
            }

        }
        private void CtrlTVNodes_MouseUp(object sender, MouseEventArgs e)
        {

            lblState.Text = "";
            lblState.Visible = false;
        }
        /// <summary>
        /// Load-type controls are enabled only when the selected root node's kind code equals
        /// GraphIITable. Run, copy and delete are disabled in both branches.
        /// </summary>
        private void CtrlTVRoot_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Tag.ToString().Substring(0, 1) == GraphIITable.ToString())
            {
                fLoadType.Enabled = true;
                label34.Enabled = true;

                CtrlBtRun.Enabled = false;
                CtrlBtCopy.Enabled = false;
                CtrlBtDel.Enabled = false;
            }
            else
            {
                fLoadType.Enabled = false;
                label34.Enabled = false;

                CtrlBtRun.Enabled = false;
                CtrlBtCopy.Enabled = false;
                CtrlBtDel.Enabled = false;
            }

            // ControlUIBlockUse runs only when the entity license value is 8, after the enable
            // states above are set.
            if (Default.vEntity_License == 8) ControlUIBlockUse();
        }
        /// <summary>
        /// Checking or unchecking a root node sets the row's all-tables flag and copies that check
        /// state to every node in CtrlTVNodes of the same kind.
        /// </summary>
        private void CtrlTVRoot_AfterCheck(object sender, TreeViewEventArgs e)
        {
            Save_pending();
            // The checked node is made the selected node, because the loop below compares kind
            // codes against CtrlTVRoot.SelectedNode.
            CtrlTVRoot.SelectedNode = CtrlTVRoot.Nodes[e.Node.Index];
            CtrlTVRoot.Select();

            // The node handler is detached for the whole loop so that setting each node's Checked
            // does not run CtrlTVNodes_AfterCheck, which would clear the root and reset the flags.
            // It is attached again once, after the loop.
            CtrlTVNodes.AfterCheck -= new TreeViewEventHandler(CtrlTVNodes_AfterCheck);
            if (CtrlTVRoot.Nodes[e.Node.Index].Checked == true)
            {
                vRefreshSchedule_Alltables[BatchList.CurrentRow.Index] = 1;
            }
            else
            {
                vRefreshSchedule_Alltables[BatchList.CurrentRow.Index] = 0;
            }

            for (int i = 0; i < CtrlTVNodes.Nodes.Count; i++)
            {
                CtrlTVNodes.AfterCheck -= new TreeViewEventHandler(CtrlTVNodes_AfterCheck);

                // Only nodes whose first Tag character matches the selected root node's first
                // character are changed.
                if (CtrlTVNodes.Nodes[i].Tag.ToString().Substring(0, 1) == CtrlTVRoot.SelectedNode.Tag.ToString().Substring(0, 1))
                {
                    CtrlTVNodes.Nodes[i].Checked = CtrlTVRoot.Nodes[e.Node.Index].Checked;
                    String[] cAllTags = (String[])lJobStep_Checkd[BatchList.CurrentRow.Index];
                    // The slot gets the all-tables flag as text, so checking the root writes "1"
                    // and unchecking writes "0".
                    cAllTags[int.Parse(lreferencetems[i].ToString())] = vRefreshSchedule_Alltables[BatchList.CurrentRow.Index].ToString();
                }
            }
            CtrlTVNodes.AfterCheck += new TreeViewEventHandler(CtrlTVNodes_AfterCheck);

        }

        /// <summary>
        /// Closes the add-item panel and re-enables the batch area.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            BatchEnabled.Enabled = true;
            pAddItens.Visible = false;
        }
        /// <summary>
        /// Turns the shared add-item panel into a Tableau extract form. The same labels and text
        /// boxes are relabelled, shown or hidden by each of the four item-type handlers.
        /// </summary>
        private void Tableau_Click(object sender, EventArgs e)
        {
            lTitleScript.Text = "Tableau Extract Refresh";

            // iScriptType is 1 when the name box and project box are both blank after trimming,
            // and 2 otherwise. For example, "  " and "" give 1, and "Sales" and "" give 2.
            if ((tTableauDS.Text.ToString().Trim() + tProject_Name.Text.ToString().Trim()) == "")
            {
                iScriptType = 1;
            }
            else
            {
                iScriptType = 2;
            }
            cTablename.Visible = false;
            lSubTitleScript.Text = "ETL+ will refresh your Tableau Extract's data.\r\nRequirement: PelvoTor's cloud data warehousing.\r\nEnter case-sensitive parameters correctly spelled.";
            lScriptName.Visible = true;
            lScriptProject.Text = "Project  (optional):";
            lScriptPProject.Text = "Parent Project  (optional):";
            lScriptStart.Text = "Tableau Site  (optional):";
            lScriptProject.Visible = true;
            lScriptPProject.Visible = true;
            tTableauDS.Visible = true;
            tProjectParent.Visible = true;
            tProject_Name.Visible = true;
            // CtrlBtAddType keeps the kind code of the item being added, as a string, for later
            // use by the add action.
            CtrlBtAddType = GraphIITableau.ToString();
            pAddItens.Visible = true;
            tProjectStart.Visible = true;
            lScriptStart.Visible = true;
            TableauURL.Visible = true;

            // Tooltip examples are built from the current entity name. For example, an entity
            // named "Acme" shows "Ex.:Acme123".
            toolTipBtn.SetToolTip(tTableauDS, "Ex.:" + Default.vEntity_Name_Entity.ToString() + "123");
            toolTipBtn.SetToolTip(tProject_Name, "Default = " + Default.vEntity_Name_Entity.ToString());
            toolTipBtn.SetToolTip(tProjectParent, "Default = NULL");
            toolTipBtn.SetToolTip(tProjectStart, "Default = " + Default.vEntity_Name_Entity.ToString());


        }
        /// <summary>
        /// Configures the add-item panel for a cloud script, which needs only a name in
        /// tProject_Name. The Tableau and command-line fields are hidden.
        /// </summary>
        private void Script_Click(object sender, EventArgs e)
        {
            cTablename.Visible = false;
            lTitleScript.Text = "Cloud Script";

            lSubTitleScript.Text = "\r\nETL+ will run the Cloud Script below.\r\nConsult PelvoTor to discuss your cloud scripts needs.";

            if ((tTableauDS.Text.ToString().Trim() + tProject_Name.Text.ToString().Trim()) == "")
            {
                iScriptType = 1;
            }
            else
            {
                iScriptType = 2;
            }

            lScriptName.Visible = false;
            lScriptProject.Text = "Name:";
            lScriptPProject.Visible = false;
            tTableauDS.Visible = false;
            tProjectParent.Visible = false;
            lScriptProject.Visible = true;
            lScriptPProject.Visible = false;
            lScriptStart.Visible = false;
            tProjectStart.Visible = false;
            TableauURL.Visible = false;

            toolTipBtn.SetToolTip(tProject_Name, "Ex.: <ProjectName>");
            tProject_Name.Visible = true;

            CtrlBtAddType = GraphIIScript.ToString();
            pAddItens.Visible = true;
            lScriptStart.Visible = false;
            pAddItens.Show();
        }
        /// <summary>
        /// Configures the add-item panel for a local command line: alias in tTableauDS, program in
        /// tProject_Name, arguments in tProjectParent and start folder in tProjectStart.
        /// </summary>
        private void Command_Line_Click(object sender, EventArgs e)
        {
            cTablename.Visible = false;
            lTitleScript.Text = "Command Line";

            lSubTitleScript.Text = "\r\nETL+ will run this Windows command line locally";
            if ((tTableauDS.Text.ToString().Trim() + tProject_Name.Text.ToString().Trim()) == "")
            {
                iScriptType = 1;
            }
            else
            {
                iScriptType = 2;
            }

            lScriptName.Visible = true;
            lScriptPProject.Visible = true;
            lScriptName.Text = "Alias:";
            lScriptProject.Visible = true;
            lScriptPProject.Visible = true;
            lScriptStart.Visible = true;
            tProjectParent.Visible = true;
            tProjectStart.Visible = true;
            lScriptProject.Text = "Program/Script:";
            tProject_Name.Visible = true;
            lScriptPProject.Text = "Arguments (optional):";
            lScriptStart.Text = "Start at (optional):";

            toolTipBtn.SetToolTip(tTableauDS, "Ex.: RunServerBackup");
            toolTipBtn.SetToolTip(tProject_Name, "Ex.: C:\\Program Files\\Backup.bat");
            toolTipBtn.SetToolTip(tProjectParent, "Ex.: \"FullBackup\" \"1\"");
            toolTipBtn.SetToolTip(tProjectStart, "Ex.: C:\\Program Files\\");

            tTableauDS.Visible = true;
            CtrlBtAddType = GraphIICommandLine.ToString();
            pAddItens.Visible = true;
            TableauURL.Visible = false;
            pAddItens.Show();
        }
        /// <summary>
        /// Configures the add-item panel for a CSV download. The table is picked from cTablename,
        /// and the file name is typed in tTableauDS.
        /// </summary>
        private void ExportCSV_Click(object sender, EventArgs e)
        {
            cTablename.Visible = true;
            lTitleScript.Text = "Download to CSV";

            lSubTitleScript.Text = "\r\nETL+ will download the selected table into " + Default.PathDirectoryWork + "\\DS_Downloads\\";
            // A blank form also clears the table selection, so no table is preselected from an
            // earlier use.
            if ((tTableauDS.Text.ToString().Trim() + tProject_Name.Text.ToString().Trim()) == "")
            {
                iScriptType = 1;
                cTablename.SelectedIndex = -1;
            }
            else
            {
                iScriptType = 2;
            }

            lScriptName.Visible = true;
            lScriptPProject.Visible = false;
            lScriptName.Text = "File Name:";
            lScriptProject.Visible = false;
            lScriptPProject.Visible = false;
            lScriptStart.Visible = false;
            tProjectParent.Visible = false;
            tProjectStart.Visible = false;
            tProject_Name.Visible = false;

            // The text of these hidden labels and tooltips is still set, although none of them is
            // visible in this mode.
            lScriptProject.Text = "Tabele name:";
            lScriptPProject.Text = "Arguments (optional):";
            lScriptStart.Text = "Start at (optional):";

            toolTipBtn.SetToolTip(tTableauDS, "Ex.: RunServerBackup");
            toolTipBtn.SetToolTip(tProject_Name, "Ex.: C:\\Program Files\\Backup.bat");
            toolTipBtn.SetToolTip(tProjectParent, "Ex.: \"FullBackup\" \"1\"");
            toolTipBtn.SetToolTip(tProjectStart, "Ex.: C:\\Program Files\\");

            tTableauDS.Visible = true;
            CtrlBtAddType = GraphIIExportCSV.ToString();
            pAddItens.Visible = true;
            TableauURL.Visible = false;
            pAddItens.Show();
        }

        private void pCtrl_MouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Moving the mouse over the root tree or the form background hides any hover overlays left
        /// by the node tree.
        /// </summary>
        private void CtrlTVRoot_MouseMove(object sender, MouseEventArgs e)
        {
            CtrlTVClear();

        }
        private void DSMScheduler_MouseMove(object sender, MouseEventArgs e)
        {
            CtrlTVClear();

        }

        private void CtrlTVNodes_MouseHover(object sender, EventArgs e)
        {
            lblState.Visible = true;
        }

        private void CtrlTVNodes_MouseDown(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Hides each hover element that is showing. toolTipBtn.Tag is used as a marker that a
        /// tooltip is displayed over pback, and it is cleared once the tooltip is hidden.
        /// </summary>
        private void CtrlTVClear()
        {
            if (pCtrlTVLine.Visible)
            {
                pCtrlTVLine.Visible = false;
            }

            if (lblState.Visible)
            {
                lblState.Visible = false;
            }

            if (CtrlTVToolTips.Visible)
            {
                CtrlTVToolTips.Visible = false;
            }

            if (toolTipBtn.Tag != null)
            {
                toolTipBtn.Hide(pback);
                toolTipBtn.Tag = null;
            }
        }

        private void CtrlTVNodes_MouseClick(object sender, MouseEventArgs e)
        {

            lblState.Text = "";
            if (lblState.Visible)
            {
                lblState.Visible = false;
            }
        }

        /// <summary>
        /// Setting BtchCurrentRow to -1 marks the remembered batch row as unknown after a row
        /// resize.
        /// </summary>
        private void BatchList_RowHeightChanged(object sender, DataGridViewRowEventArgs e)
        {
            BtchCurrentRow = -1;
        }
 
        /// <summary>
        /// Saves the agent or shortcut settings from the pWts panel. The first character of the
        /// chosen lAgentControl entry selects the action.
        /// </summary>
        private void bSaveWTS_Click(object sender, EventArgs e)
        {
            // Only the first character is parsed, so an entry such as "1 ..." selects mode 1, and
            // an entry starting with a non-digit throws FormatException.
            int cAgent = int.Parse(lAgentControl[cAgentControl.SelectedIndex].ToString().Substring(0, 1));

            if (cAgent == 1)
            {
                label6.Text = ("Dropdown: Install Agent on this device (" + sDeviceName + ")");

                // The agent is registered only after Download_PelvoTorAgent reports success.
                if (Default.Download_PelvoTorAgent() == true)
                {
                    // Schedules with no device name, or with "Undefined Server", are given this
                    // device's name. Schedules that already name another device keep it.
                    for (int i = 0; i < Default.vRefreshSchedule_Name_RefreshSch.Count; i++)
                    {
                        if ((vRefreshSchedule_DeviceName[i].ToString() == "") || (vRefreshSchedule_DeviceName[i].ToString() == "Undefined Server"))
                        {
                            vRefreshSchedule_DeviceName[i] = sDeviceName;
                        }
                    }

                    // Single quotes are doubled so the values can be placed inside SQL string
                    // literals. For example, O'Hara becomes O''Hara.
                    string sqlDeviceName = ("" + sDeviceName).Replace("'", "''");
                    string sqlEntityID = ("" + Default.vEntity_EntityID).Replace("'", "''");

                    // The agent's executable path is derived from this assembly's path by
                    // replacing the product name with the agent name. The agent is then set up
                    // with the Windows user and password typed in the panel.
                    Default.PelvotorAgent_AtiveServer(Default.ApplicationAgentName, Assembly.GetExecutingAssembly().Location.Replace(Application.ProductName, Default.ApplicationAgentName), tWinUser.Text, tWinPass.Text);
                    // The Agent row is inserted only if none exists yet for this entity key and
                    // device name, so saving twice does not add a duplicate.
                    Default.MetaDataSystem_ExecuteNonQuery(@"
                        If Not Exists(Select 1 from [Agent] where [Entity_Key] = " + Default.vEntity_Key +
                               " and [DeviceName] = '" + sqlDeviceName + @"') 
                           INSERT INTO[Agent] ([Entity_Key],[EntityID],[DeviceName],[RemoteAccess],[Status],[Enabled])  
                                VALUES(" + Default.vEntity_Key + ",'" + sqlEntityID + @"','" + sqlDeviceName + @"', 1, 1, 1)", 0, true);
                }
            }
            else if (cAgent == 4)
            {
                // Mode 4 creates a shortcut for the current row's job key, using the typed
                // credentials. A non-empty return value is treated as an error text.
                string errR = Default.DSCreateMShortcut(true, false, tWinUser.Text, tWinPass.Text, Default.vRefreshSchedule_Job_Key[BatchList.CurrentRow.Index].ToString());
                if (!string.IsNullOrEmpty(errR))
                {
                    // Each line break in the error is followed by padding, so multi-line errors
                    // stay indented in the log.
                    Default.DSUtilLog("   " + errR.Replace("\r\n", "\r\n                             "), "", Default.gAppCnstETLProdNam, 0, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, true);
                }
            }

           

            // Whatever the mode, the repeat settings are applied, the schedule is committed, and
            // the panel is closed in that order.
            Repeat_task_CheckedChanged(sender, e);
            DSDWCommitEntitySchedule(sender, e);
            button7_Click(sender, e);
            pCtrl.Enabled = true;
            pWts.Visible = false;
        }

        private void bBackWTS_Click(object sender, EventArgs e)
        {
            button7_Click(sender, e);
            // Restores the grid to its full height of 406 after the agent panel closes.
            BatchList.Size = new Size(BatchList.Size.Width, 406);
            pCtrl.Enabled = true;
            pWts.Visible = false;
        }

        /// <summary>
        /// Shrinks the grid to 270 to make room for the agent panel, and hides the row buttons
        /// while the panel is open.
        /// </summary>
        private void button2_Click_1(object sender, EventArgs e)
        {
            BatchList.Size = new Size(BatchList.Size.Width, 270);
            pWts.Visible = true;
            bDelete.Visible = false;
            bDuplicata.Visible = false;
            bAdd1.Visible = false;
            bCreateShortcut.Visible = false;

        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The button is disabled first so that a second click cannot request cancellation
            // again.
            btnCancel.Enabled = false;
            metadataControl.CancelToken();
            Default.DSTskEvCpLine = Default.DSTskEvCpLine + "\r\nCanceling Process";
            Default.ComandResult += "Operation Cancelled By User!\r\n";
           
            // Access is released only while the refresh clock is running.
            if (Default.RefreshClock.Enabled)
                Default.ReleaseAccess_Allowed("");

            // Every command row of this run instance still below status 2 is set to status 3. The
            // instance value has its quotes doubled for the SQL literal, and the statement gets a
            // timeout of 3600.
            Default.MetaDataSystem_ExecuteNonQueryt(@"UPDATE[zScriptCommand] SET[Status] = 3  Where RefreshRunID = '" + ("" + Default.Entity_Instance).Replace("'", "''") + "' and Status< 2 ;", 3600);
            PProcessing.Visible = false;
            HideLoding();

        }

        /// <summary>
        /// Captures the form's client area from the screen into a bitmap and uses it as the form
        /// background. The overlay then sits on a still image of the form while the real controls
        /// are hidden.
        /// </summary>
        private void ShowLoading()
        {

            System.Drawing.Rectangle screenRectangle = RectangleToScreen(this.ClientRectangle);
            // The title bar height is the distance from the window top to the client-area top on
            // screen, so the capture starts below the title bar.
            int titleHeight = screenRectangle.Top - this.Top;

            System.Drawing.Bitmap bmp = new Bitmap(pback.Width, pback.Height);

            Graphics graph = Graphics.FromImage(bmp);
            graph.CopyFromScreen(this.Bounds.X + 8, this.Bounds.Y + titleHeight, 0, 0, pback.Size);
            this.BackgroundImage = bmp;
            this.BackgroundImageLayout = ImageLayout.Stretch;
            // The cancel button is sized and moved to cover bSaveonly, slightly larger than it.
            btnCancel.Size = new Size(bSaveonly.Size.Width + 2, bSaveonly.Size.Height + 4);
            btnCancel.Location = new Point(bSaveonly.Location.X - 8, bSaveonly.Location.Y - 1);
            BatchEnabled.Visible = false;


        }

        /// <summary>
        /// When the form was opened with a UI code argument, it is minimized and the application
        /// exit routine runs before the overlay is torn down.
        /// </summary>
        private void HideLoding()
        {

            if (!string.IsNullOrEmpty(Default.ArgUICode))
            {
                this.WindowState = FormWindowState.Minimized;
                Default.ETLExit();
            }

            this.BackgroundImage = null;
            tProcessing.Enabled = false;
            BatchEnabled.Visible = true;
            PProcessing.Visible = false;
        }
           
        /// <summary>
        /// Polls the shared progress fields in Default on each tick. Nothing is updated while
        /// StatementStatus is 1, and the overlay is hidden while no percentage is set.
        /// </summary>
        private void tProcessing_Tick(object sender, EventArgs e)
        {

            if (StatementStatus == 1)
                return;

            if (Default.DSTskDispPerc == "")
            {
                PProcessing.Visible = false;
                return;
            }

            // The overlay is built only on the first tick that finds log text and no visible
            // overlay, so the screenshot and start time are taken once per run.
            if ((!PProcessing.Visible) && (Default.DSTskEvCpLine != ""))
            {
                ShowLoading();
                PProcessing.Visible = true;
                btnCancel.Enabled = true;
                llPreviewMode.Text = Default.DSTskTitleSup;
                lStarted.Text = "Begin Job execution with metadata as of " + DateTime.Now.ToString("MM-dd-yy HH:mm:ss");
            }

            if (!PProcessing.Visible)
                return;

            // The cancel button appears only once a cancellation token exists.
            if ((!btnCancel.Visible) && (Default.cancelToken != null))
            {
                btnCancel.Visible = true;
            }

            try
            {
                // The line count is the number of '\r' characters. Only logs with more than 30 of
                // them are trimmed.
                int iLines = Default.DSCharOccur(Default.DSTskEvTbLine, '\r');
                if ((Default.DSTskEvTbLine.Contains("\r\n")) && (iLines > 30))
                {

                    System.Int32 iST = 0;
                    System.Int32 iAPos = 0;

                    iST = Default.DSTskEvTbLine.Length - 1;
                    iLines = 0;
                    // Walks backwards over CRLF pairs, moving the search start four characters
                    // before each match, and stops after the 28th pair or when none is left.
                    while ((iST > -1) && (iAPos > -1))
                    {
                      
                        iAPos = Default.DSTskEvTbLine.LastIndexOf("\r\n", iST);

                        if(iAPos > -1)
                        {
                            iST = iAPos - 4;
                            iLines++;
                        }
                        
                        if ((iLines > 27) || (iAPos == -1))
                        {
                            break;
                        }

                    }
                    // Substring(iST + 5) equals Substring(iAPos + 1), so the text starts at the
                    // '\n' of the last pair found. For example, a 40-line log shows only about its
                    // last 28 lines, followed by the current command line.
                    DisplayLog.Text = Default.DSTskEvTbLine.Substring(iST + 5) + "\r\n" + Default.DSTskEvCpLine;
                }
                else
                {
                    DisplayLog.Text = Default.DSTskEvTbLine + "\r\n" + Default.DSTskEvCpLine;
                }

                DisplayLog.Text = Default.DSUnBracket(DisplayLog.Text, false);
                Entity_Name.Text = Default.DSUnBracket(Default.DSTskTitleInf, false);
                lPercnt.Text = Default.DSTskDispPerc;
                lStep.Text = Default.DSTskDispStep;

                // A mode of -1 asks the form to close. The stored form size is reset to zero
                // first.
                if (Default.DSTskbrLGMode == -1)
                {
                    Default.DSFormSize = new System.Drawing.Size(0, 0);
                    this.Close();
                    return;
                }
                else if (!this.Visible)
                {
                    this.Show();
                }


            }
            catch (Exception ex)
            {
                // Errors go to the debug output when debug mode is on, and then to the
                // command-line log or a message box, depending on whether command-line mode is
                // active.
                if (Default.gAppFlagDebugLevel_on)
                {
                    Default.DSDebugMode("[DS ERROR: 7782] - " + ex.Message);
                }

                if (Default.gAppCnstCLActive == true)
                {
                    Default.DSlogNow("[DS ERROR: 7782] - " + ex.Message);

                }
                else
                {
                    MessageBox.Show("[DS ERROR: 7782] - " + ex.Message);
                }


            }

        }

        private void panel3_MouseMove(object sender, MouseEventArgs e)
        {
            CtrlTVClear();
        }

        private void pWts_MouseMove(object sender, MouseEventArgs e)
        {
            CtrlTVClear();
        }

        private void radioButton2_CheckedChanged(object sender, EventArgs e)
        {
            Save_pending();
        }

        private void Create_Shortcut_Click(object sender, EventArgs e)
        {
            Save_pending();
        }

        /// <summary>
        /// Builds a node's tooltip from its kind code and from sDparam, a comma-separated parameter
        /// list whose first field is not shown. Any exception, such as a missing dictionary key or
        /// too few fields, returns with the tooltip unchanged.
        /// </summary>
        static void GetToolTipTreeNode(TreeNode node, string sDparam)
        {

            String sToolTips = "";
            String[] txt = new string[1] { "" };

            try
            {

                switch (node.Tag.ToString().Substring(0, 1))
                {
                    case "1":            // Data Warehouse Table
                        // For a table node, the rest of the Tag after the kind code is the
                        // statement key. That statement gives the load type, the freeze flag and
                        // the data source shown in the tooltip.
                        EvveRo.RENBELIX.Model.DSDatasource wSCard = Default.dicDataSource[Default.dicStatement[int.Parse(node.Tag.ToString().Substring(1))].vStatement_DataSource_Key];
                        sToolTips = sToolTips + "Data Warehouse Table \r\n  " + node.Text + "   \r\n  Load Type: " + RENBELIX.Model.DSToolkit.GetStmLoadTypeName(Default.dicStatement[int.Parse(node.Tag.ToString().Substring(1))].vStatement_LoadType, Default.dicStatement[int.Parse(node.Tag.ToString().Substring(1))].Work_Ctrl_isFreeze) +
                                                "\r\n  Source : " + RENBELIX.Model.DSToolkit.GetDsCard(wSCard);
                        break;
                    case "2":            // Tableau Extract Refresh
                        if ((!string.IsNullOrEmpty(sDparam.ToString())) && (sDparam.ToString().Contains(",")))
                        {
                            // Fields 1 to 3 are project, parent project and site. Each is shown
                            // only when non-empty, so a list with fewer than four fields throws
                            // and leaves the tooltip unset.
                            txt = sDparam.Split(',');
                            sToolTips += "Tableau Extract Refresh \r\n   Extract Name: " + node.Text
                                + ((txt[1] ==  "") ? "" : ("\r\n   Project: " + txt[1].ToString())) + ((txt[2] == "") ? "" : ("\r\n   Parent Project:" + txt[2].ToString())) +
                                ((txt[3] == "") ? "" : ("\r\n   Tableau Site:" + txt[3].ToString()));
                        }
                        else
                        {
                            sToolTips = sToolTips + "Tableau Extract Refresh \r\n   Extract Name: " + node.Text;
                        }
                        break;
                    case "3":            // Script                                          
                        sToolTips = sToolTips + "Cloud Script \r\n   Name:" + node.Text
                                                    + "\r\n   Not commonly used. ";
                        break;
                    case "4":            // Command Line
                        if ((!string.IsNullOrEmpty(sDparam.ToString())) && (sDparam.ToString().Contains(",")))
                        {
                            txt = sDparam.Split(',');
                            // For a command line, field 1 is shown as the program to run.
                            sToolTips = sToolTips + "Command Line \r\n   Name:" + node.Text + "\r\n   Run:" + txt[1].ToString();
                        }
                        else
                        {
                            sToolTips = sToolTips + "Command Line \r\n   Name:" + node.Text;
                        }
                        break;
                    case "5":            // Export CSV
                        // Both branches produce the same text, so the parameter list does not
                        // change a CSV tooltip.
                        if ((!string.IsNullOrEmpty(sDparam.ToString())) && (sDparam.ToString().Contains(",")))
                        {
                            sToolTips = sToolTips + "Download to CSV \r\n   Table:" + node.Text;
                        }
                        else
                        {
                            sToolTips = sToolTips + "Download to CSV \r\n   Table:" + node.Text;

                        }
                        sToolTips = sToolTips + "\r\n     Download into " + Default.PathDirectoryWork + "\\DS_Downloads\\";
                        break;
                }

                node.ToolTipText = sToolTips;

            }
            catch (System.Exception)
            {
                return;
            }

        }

        /// <summary>
        /// A TreeView does not select a node on right-click, so right-clicking sets SelectedNode
        /// here to the node under the pointer.
        /// </summary>
        private void CtrlTVNodes_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
                CtrlTVNodes.SelectedNode = e.Node;
        }

        private void bCreatShot_Click(object sender, EventArgs e)
        {
           
            // Creates a shortcut for the current row's job key without credentials. The returned
            // value is not checked here.
            Default.DSCreateMShortcut(false, true, "", "", Default.vRefreshSchedule_Job_Key[BatchList.CurrentRow.Index].ToString());

        }

        private void dateTimePicker1_ValueChanged_1(object sender, EventArgs e)
        {
            Save_pending();
            // The begin date is stored only in locked mode, as year-month-day text with four-digit
            // year and two-digit month and day, for the current batch row.
            if (!Default.gAppFlagLockedmode)
                return;
            vRefreshSchedule_Frequency_BgDate[BatchList.CurrentRow.Index] = dateTimePicker1.Value.ToString("yyyy-MM-dd");
        }
    }
}
