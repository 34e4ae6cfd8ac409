/*
 * Event handlers for the main form. They cover a log viewer that builds a T-SQL query against the
 * metadata log tables and binds the result to the PreviewShow grid, and combo-box handlers that
 * keep the update-date column and the option value in line with the selected load type. They also
 * handle export, tree search, right-click selection in the trees, a round trip through the
 * settings dialog, a keyboard shortcut dispatcher and a debug-level selector. The handlers share
 * state held on Default and in form fields such as Editmode, sUICTReplace, sUICTUpsert,
 * nodesFound, searchedResultIndex and currIndex. Form2_KeyDown reuses the click handlers, so the
 * same code runs from a button or a key, and bLog_Click ends by calling
 * Debugmode_SelectedIndexChanged to rewrite the lSetDebug label it cleared on entry.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using EvveRo;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;
using EvveRo.Properties;

namespace EvveRo
{
    public partial class DSMain : Form
    {
        /// <summary>
        /// Shows the ETL log for the current entity in PreviewShow, either as per-table statistics
        /// (rLogSummary checked) or as a step log, limited to the ReportLines row count. Both
        /// queries return a hidden sort column first and a row number second, and the grid layout
        /// is then chosen from the number of columns the query produced.
        /// </summary>
        private void bLog_Click(object sender, EventArgs e)
        {
            // When the metadata connectivity flag is set, the click only writes the stored message
            // through DSUtilLog and stops. The same guard opens bDsAdd_Click, bDsAddTable_Click
            // and the right-click handler of tvwSourceTables.
            if (Default.gAppCnstFailIPv4Metadata)
            {
                Default.DSUtilLog(Default.gAppCnstMessIPv4Metadata, "", Default.gAppCnstETLProdNam, 0, false, false, false, true);
                return;
            }

            // Only a process whose ArgUICode is "log" draws the log itself. Any other instance
            // starts a new one through StartDsInstance with the arguments "-e <EntityID> -ui log"
            // and a title naming the entity, then returns without touching this form.
            if (Default.ArgUICode != "log")
            {
                Default.StartDsInstance("-e " + Default.vEntity_EntityID + " -ui log", "", "ETL+ Log " + Default.vEntity_EntityID);
                return;
            }

            // The chained assignment shows the log-type choice, the row counter, the refresh
            // button and the row-limit control together, and the search box is hidden while the
            // grid is in use.
            fLogType.Visible = lRowsRetrieved.Visible = bRefresh.Visible = ReportLines.Visible = true;
            tSearch.Visible = false;
            // lSetDebug is cleared here. At the end, Debugmode_SelectedIndexChanged writes it
            // again, but only when Default.gAppFlagLockedmode is set; otherwise it stays empty.
            this.lSetDebug.Text = string.Empty;
            this.Cursor = Cursors.WaitCursor;
            llPreviewMode.Text = "ETL Log";
            llPreviewMode.Visible = true;
            lCentral.Text = llPreviewMode.Text;
            // The grid is unbound and emptied before the new query, so columns from an earlier
            // view, which differ in number and order, do not carry over into the new layout.
            PreviewShow.DataSource = null;
            PreviewShow.Rows.Clear();
            PreviewShow.Columns.Clear();
            PreviewShow.Refresh();
            try
            {
                // The connection comes from Default.sMetaDataSystem_StringConnect, and the using
                // block disposes of it even when the query fails; the catch below sits outside the
                // block.
                using (SqlConnection sqlLConnection = new SqlConnection(Default.sMetaDataSystem_StringConnect))
                {
                    string log = string.Empty;
                    sqlLConnection.Open();

                    string dextra = string.Empty;
                    // lnuTop becomes the TOP clause spliced directly after SELECT in either query.
                    // For example, a whole-number ReportLines value of 200 gives "Top 200".
                    string ltop = "Top ";
                    decimal value = this.ReportLines.Value;
                    string lnuTop = ltop + value.ToString();
                    string statemachineFilterMSSQL = string.Empty;

                    // The Table Stats query finds the smallest and largest zLog_TableStats key for
                    // the entity, ranks the distinct RefreshRunID values newest first, and keeps
                    // rows from runs ranked below 50, so at most the 49 latest runs appear before
                    // TOP trims the rows. Each row gets an [Index] ordered by run descending, then
                    // by key descending, plus the begin time formatted as text and the seconds
                    // from DTBegin to DTEnd.
                    if (this.rLogSummary.Checked)
                    {
                        llPreviewMode.Text = "Table Stats";
                        lCentral.Text = llPreviewMode.Text;
                        log =
                        "SET DATEFORMAT ymd;\r\n" +
                        "                            Declare @MarkKey1 int = 0, @MarkKey2 int = 0, @Entity_Key int = @EntityKeyValue ;\r\n" +
                        "                            SELECT @MarkKey1 = min(zLog_TableStats_Key), @MarkKey2 = max(zLog_TableStats_Key) FROM[zLog_TableStats] Where Entity_Key = @Entity_Key " + dextra + ";\r\n" +
                        "                            With RefreshRunIDG as (Select distinct RefreshRunID FROM[zLog_TableStats] Where Entity_Key = @Entity_Key and (zLog_TableStats_Key BETWEEN @MarkKey1 AND @MarkKey2)), \r\n" +
                        "                                 RefreshRunID as (Select RefreshRunID, ROW_NUMBER() OVER(ORDER BY RefreshRunID desc) AS [Index] From RefreshRunIDG)\r\n" +
                        "                            SELECT " + lnuTop + " [DTBegin] AS GSort ,ROW_NUMBER() OVER(ORDER BY A.RefreshRunID desc, zLog_TableStats_Key desc) AS [Index], format([DTBegin], 'yyyy-MM-dd   hh:mm:ss tt   PST') as [DTBegin], [TableName],\r\n" +
                        "                               datediff(second,[DTBegin],[DTEnd]) [Seconds],[RowsInserted] as RowsLoaded,[RefreshCriteria] as LoadType,[RowsBefore] as RowsBefore,[RowsDeleted] as RowsDeleted,[RowsKept] as RowsKept,[RowsUpdated]  as RowsUpdated,[RowsAfter] as RowsAfter,ltrim(A.[RefreshRunID]) as RefreshRunID\r\n" +
                        "                                  FROM[zLog_TableStats] A INNER JOIN RefreshRunID AS B\r\n" +
                        "                                      ON A.RefreshRunID = B.RefreshRunID and B.[Index] < 50 Where Entity_Key = @Entity_Key and (zLog_TableStats_Key BETWEEN @MarkKey1 AND @MarkKey2) order by [Index];";
                    }
                    else
                    {
                        // The step log reads the table named by
                        // Default.vMetaDataSystem_zLog_ETLName. Its key range is bounded by the
                        // entity's rows that have ResultType 4 or a Job_Key, and [Index] orders
                        // rows by run descending, then by key and time ascending. The Steps column
                        // indents the description by ResultType: ten spaces for 1, three for 2 and
                        // six for anything else.
                        log =
                        "SET DATEFORMAT ymd;\r\n" +
                        "                            Declare @MarkKey1 int = 0, @MarkKey2 int = 0, @Entity_Key int = @EntityKeyValue ;\r\n" +
                        "                            SELECT @MarkKey1 = min(zLog_ETL_Key), @MarkKey2 = max(zLog_ETL_Key) FROM" + Default.vMetaDataSystem_zLog_ETLName + " Where Entity_Key = @Entity_Key and (ResultType = 4 or Job_Key is not null)" + dextra + ";\r\n" +
                        "                                With RefreshRunIDG as (Select distinct RefreshRunID FROM " + Default.vMetaDataSystem_zLog_ETLName + " Where Entity_Key = @Entity_Key and (zLog_ETL_Key BETWEEN @MarkKey1 AND @MarkKey2)), \r\n" +
                        "                                     RefreshRunID as (Select RefreshRunID, ROW_NUMBER() OVER(ORDER BY RefreshRunID desc) AS SB From RefreshRunIDG) \r\n" +
                        "                            SELECT " + lnuTop + " [DateTime] AS GSort, ROW_NUMBER() OVER(ORDER BY A.RefreshRunID desc, zLog_ETL_Key, DateTime) AS [Index],format([DateTime], 'yyyy-MM-dd   hh:mm:ss tt   PST')  as DateTime,\r\n" +
                        "                                  CASE ResultType WHEN 1 THEN '          ' WHEN 2 THEN '   ' ELSE '      ' END + ltrim([Desc])  as [Steps] ,";
                        // Admin mode adds SourceError, Entity_Key and DeviceUserName, which gives
                        // 10 columns instead of the 7 of the normal step log. The layout code
                        // below keys on these counts.
                        if (Default.DSADMMODE)
                        {
                            log += "[SourceError] as SourceError ,[Job_Key] as RefreshID ,[ResultType] ,ltrim(A.[RefreshRunID]) as RefreshRunID,[Entity_Key] ,[DeviceUserName] ";
                        }
                        else
                        {
                            log += "[Job_Key] as RefreshID ,[ResultType] ,ltrim(A.[RefreshRunID]) as RefreshRunID ";
                        }

                        // The outer query keeps ResultType values up to 4 and sorts by [Index].
                        // The ranked run-ID CTE is joined here only on RefreshRunID, with no limit
                        // on rank.
                        log += "FROM " + Default.vMetaDataSystem_zLog_ETLName + " A \r\n" +
                                                             "                                     INNER JOIN RefreshRunID AS B ON A.RefreshRunID = B.RefreshRunID  " + statemachineFilterMSSQL + " \r\n" +
                                                             "                                           Where Entity_Key = @Entity_Key and ResultType <= 4 order by [Index]";
                    }

                    // The entity key travels as the @EntityKeyValue parameter and is copied into
                    // the SQL variable @Entity_Key, which every WHERE clause in both queries uses.
                    SqlCommand sqlLegdCommand = new SqlCommand(log, sqlLConnection);
                    // A CommandTimeout of 0 removes the ADO.NET time limit, so a slow log query
                    // holds this handler until the server answers.
                    sqlLegdCommand.CommandTimeout = 0;
                    sqlLegdCommand.Parameters.AddWithValue("@EntityKeyValue", Default.vEntity_Key);
                    DataTable legds = new DataTable();
                    using (SqlDataAdapter sqlAdapter = new SqlDataAdapter(sqlLegdCommand))
                    {
                        // Fill runs synchronously on the UI thread, so the wait cursor set above
                        // stays until the rows arrive or an exception is raised.
                        sqlAdapter.Fill(legds);
                    }

                    this.PreviewShow.BackgroundColor = Color.White;
                    this.PreviewShow.RowHeadersVisible = false;
                    this.PreviewShow.Visible = true;
                    this.PreviewShow.DataError += new DataGridViewDataErrorEventHandler(DataGridView_DataError);
                    this.PreviewShow.DataSource = legds;
                    // Column 0 is GSort, the raw timestamp, and is hidden. Column 1 is [Index],
                    // and sorting it ascending restores the order the SQL computed.
                    this.PreviewShow.Columns[0].Visible = false;
                    if (this.PreviewShow.Columns.Count > 0)
                    {
                        this.PreviewShow.Sort(this.PreviewShow.Columns[1], ListSortDirection.Ascending);
                        // The column count identifies the query: 10 is the admin step log, 7 the
                        // normal step log and 13 Table Stats. Any other shape keeps the default
                        // widths.
                        if (this.PreviewShow.Columns.Count == 10)
                        {
                            // In the admin layout, column 3 is Steps and column 4 is SourceError,
                            // each 700 wide. Columns 5 to 9 are RefreshID, ResultType,
                            // RefreshRunID, Entity_Key and DeviceUserName.
                            this.PreviewShow.Columns[1].Width = 50;
                            this.PreviewShow.Columns[2].Width = 170;
                            this.PreviewShow.Columns[3].Width = 700;
                            this.PreviewShow.Columns[4].Width = 700;
                            this.PreviewShow.Columns[5].Width = 100;
                            this.PreviewShow.Columns[6].Width = 100;
                            this.PreviewShow.Columns[7].Width = 130;
                            this.PreviewShow.Columns[8].Width = 100;
                            this.PreviewShow.Columns[9].Width = 300;
                            this.PreviewShow.Columns[1].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            this.PreviewShow.Columns[6].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            this.PreviewShow.Columns[8].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            this.PreviewShow.Columns[1].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                        }
                        else if (this.PreviewShow.Columns.Count == 7)
                        {
                            // In the normal step log, columns 3 to 6 are Steps, RefreshID,
                            // ResultType and RefreshRunID. Index, DateTime and ResultType are
                            // right-aligned.
                            this.PreviewShow.Columns[1].Width = 50;
                            this.PreviewShow.Columns[2].Width = 170;
                            this.PreviewShow.Columns[3].Width = 700;
                            this.PreviewShow.Columns[4].Width = 100;
                            this.PreviewShow.Columns[5].Width = 100;
                            this.PreviewShow.Columns[6].Width = 170;
                            this.PreviewShow.Columns[1].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            if (Default.DSADMMODE)
                            {
                                this.PreviewShow.Columns[7].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            }

                            this.PreviewShow.Columns[5].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            this.PreviewShow.Columns[2].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                        }
                        else if (this.PreviewShow.Columns.Count == 13)
                        {
                            // In Table Stats, columns 4 to 12 are Seconds, RowsLoaded, LoadType,
                            // RowsBefore, RowsDeleted, RowsKept, RowsUpdated, RowsAfter and
                            // RefreshRunID. Every count column is right-aligned, while LoadType
                            // keeps the default alignment.
                            this.PreviewShow.Columns[1].Width = 50;
                            this.PreviewShow.Columns[2].Width = 170;
                            this.PreviewShow.Columns[3].Width = 320;
                            this.PreviewShow.Columns[4].Width = 65;
                            this.PreviewShow.Columns[5].Width = 100;
                            this.PreviewShow.Columns[6].Width = 170;
                            this.PreviewShow.Columns[7].Width = 100;
                            this.PreviewShow.Columns[8].Width = 100;
                            this.PreviewShow.Columns[9].Width = 100;
                            this.PreviewShow.Columns[10].Width = 100;
                            this.PreviewShow.Columns[4].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            this.PreviewShow.Columns[5].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            this.PreviewShow.Columns[11].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            this.PreviewShow.Columns[7].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            this.PreviewShow.Columns[8].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            this.PreviewShow.Columns[9].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            this.PreviewShow.Columns[10].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            this.PreviewShow.Columns[11].Width = 100;
                            this.PreviewShow.Columns[12].Width = 140;
                            this.PreviewShow.Columns[1].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                        }
                    }

                    // After a successful load, only bBack is left for leaving the log view; the
                    // settings, log, job, close and save-all buttons are hidden. Form2_KeyDown
                    // checks Ptblprev.Visible to make F5 reload this log.
                    this.bBack.Visible = true;
                    this.bSettings.Visible = this.bLog.Visible = bOpenDSJob.Visible = false;
                    this.Form_Close.Visible = this.bSaveall.Visible = false;
                    this.ltblprev.Text = string.Empty;
                    this.ltblprev.Visible = true;
                    this.Ptblprev.Visible = true;
                    sqlLConnection.Close();
                }
            }
            catch (Exception exception)
            {
                // On any failure, button1_Click runs with the same arguments before the message
                // box appears. The box shows the exception message, with the form title as its
                // caption.
                button1_Click(sender, e);
                MessageBox.Show("Log generation failed[" + DSToolkit.LineNumber(3153) + "]: \r\n" + exception.Message, base.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }

            // This runs on both success and failure, so the cursor is restored either way before
            // the debug-level label is rewritten.
            this.Cursor = Cursors.Default;
            this.Debugmode_SelectedIndexChanged(sender, e);
        }

        /// <summary>
        /// cOptionSelectedIndexChangedRun gates this handler. When the flag is set, a real
        /// selection while Editmode is not 1 runs EditStatementChecked.
        /// </summary>
        private void cOptionValue_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!cOptionSelectedIndexChangedRun)
            {
                return;
            }

            if (cOptionValue.SelectedIndex >= 0 && Editmode != 1)
            {
                EditStatementChecked();
            }
        }

        /// <summary>
        /// This uses the same test as the selection handler but without the flag, so leaving the
        /// box always re-checks the statement when an item is selected. The ValueMemberChanged,
        /// Validated and KeyPress handlers below use the identical test.
        /// </summary>
        private void cOptionValue_Leave(object sender, EventArgs e)
        {
            if (cOptionValue.SelectedIndex >= 0 && Editmode != 1)
            {
                EditStatementChecked();
            }
        }

        /// <summary>
        /// Keeps the remembered update-date column for each load type, and the option value, in
        /// step with the column chosen in cUpdatedate. sUICTReplace belongs to rLTRWC and
        /// sUICTUpsert to rLTUPD.
        /// </summary>
        private void cUpdatedate_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!cOptionSelectedIndexChangedRun)
            {
                return;
            }

            if (!string.IsNullOrEmpty(cUpdatedate.Text))
            {
                // Both sides go through DSLowerUnBracket before comparison, so a stored value is
                // only overwritten here when it still differs after that step.
                if (rLTRWC.Checked && !string.IsNullOrEmpty(sUICTReplace) && Default.DSLowerUnBracket(sUICTReplace) != Default.DSLowerUnBracket(cUpdatedate.Text))
                {
                    sUICTReplace = cUpdatedate.Text;
                }

                if (rLTUPD.Checked && !string.IsNullOrEmpty(sUICTUpsert) && Default.DSLowerUnBracket(sUICTUpsert) != Default.DSLowerUnBracket(cUpdatedate.Text))
                {
                    sUICTUpsert = cUpdatedate.Text;
                }
            }

            // For the rLTRWC load type, the option value must hold the expression returned by
            // MaxFunctionUpdatedate. The programmatic edits below sit between
            // DisableCOptionSelectedIndexChangedRun and EnableCOptionSelectedIndexChangedRun.
            if (rLTRWC.Checked)
            {
                string maxFunctionUpdatedate = MaxFunctionUpdatedate();
                DisableCOptionSelectedIndexChangedRun();
                // An empty text, or no selected item, is replaced by the max expression. The inner
                // check avoids assigning the same text again.
                if (string.IsNullOrEmpty(cOptionValue.Text.Trim()) || cOptionValue.SelectedIndex == -1)
                {
                    if (cOptionValue.Text.Trim() != maxFunctionUpdatedate)
                    {
                        cOptionValue.Text = maxFunctionUpdatedate;
                    }
                }

                // Text equal to Default.gAppCstSMaxcommandSQL, compared after trimming, is also
                // swapped for the current max expression.
                if (cOptionValue.Text.Trim() == Default.gAppCstSMaxcommandSQL.Trim() && cOptionValue.Text.Trim() != maxFunctionUpdatedate)
                {
                    cOptionValue.Text = maxFunctionUpdatedate;
                }

                // If the box still lacks the expression or has no selection, the expression is
                // added as an item when DSBracket of the column is not empty and the item is
                // missing. The list is then re-sorted, so the item's index is read afterwards with
                // IndexOf rather than taken from Add.
                if (string.IsNullOrEmpty(cOptionValue.Text) || !cOptionValue.Text.Contains(maxFunctionUpdatedate) || cOptionValue.SelectedIndex == -1)
                {
                    if (!string.IsNullOrEmpty(Default.DSBracket(cUpdatedate.Text)) && cOptionValue.Items.IndexOf((object)maxFunctionUpdatedate) < 0)
                    {
                        cOptionValue.Items.Add(maxFunctionUpdatedate);
                        cOptionValue.Sorted = true;
                        cOptionValue.Refresh();
                        // A text that mentions the bracketed column or starts with "Max(" is
                        // treated as an earlier max expression: the selection is cleared and the
                        // text replaced.
                        if (string.IsNullOrEmpty(cUpdatedate.Text) || cOptionValue.Text.Contains(Default.DSBracket(cUpdatedate.Text)) || cOptionValue.Text.StartsWith("Max("))
                        {
                            cOptionValue.SelectedIndex = -1;
                            cOptionValue.Text = maxFunctionUpdatedate;
                        }

                        if (string.IsNullOrEmpty(cOptionValue.Text) || cOptionValue.Text.StartsWith("Max(") || cOptionValue.SelectedIndex == -1)
                        {
                            cOptionValue.SelectedIndex = cOptionValue.Items.IndexOf((object)maxFunctionUpdatedate);
                        }
                    }

                    // Any free text left over is matched against the items. IndexOf returns -1
                    // when no item equals it, which leaves the box without a selection.
                    if (!string.IsNullOrEmpty(cOptionValue.Text) && cOptionValue.SelectedIndex == -1)
                    {
                        cOptionValue.SelectedIndex = cOptionValue.Items.IndexOf(cOptionValue.Text);
                    }
                }

                EnableCOptionSelectedIndexChangedRun();
            }

            if (rLTRWC.Checked && !string.IsNullOrEmpty(cUpdatedate.Text))
            {
                sUICTReplace = cUpdatedate.Text;
            }

            if (rLTUPD.Checked && !string.IsNullOrEmpty(cUpdatedate.Text))
            {
                sUICTUpsert = cUpdatedate.Text;
            }

            // Filling an empty slot from the current column means both load types hold a value
            // once any column has been picked.
            if (!string.IsNullOrEmpty(cUpdatedate.Text) && string.IsNullOrEmpty(sUICTReplace))
            {
                sUICTReplace = cUpdatedate.Text;
            }

            if (!string.IsNullOrEmpty(cUpdatedate.Text) && string.IsNullOrEmpty(sUICTUpsert))
            {
                sUICTUpsert = cUpdatedate.Text;
            }

            // The statement is re-checked only for a real selection while Editmode is not 1, and
            // the combo box is enabled on every path out of the handler.
            if (cOptionValue.SelectedIndex >= 0 && Editmode != 1)
            {
                EditStatementChecked();
            }

            cOptionValue.Enabled = true;
        }

        private void cOptionValue_ValueMemberChanged(object sender, EventArgs e)
        {
            if (cOptionValue.SelectedIndex >= 0 && Editmode != 1)
            {
                EditStatementChecked();
            }
        }

        private void cOptionValue_Validated(object sender, EventArgs e)
        {
            if (cOptionValue.SelectedIndex >= 0 && Editmode != 1)
            {
                EditStatementChecked();
            }
        }

        private void cOptionValue_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (cOptionValue.SelectedIndex >= 0 && Editmode != 1)
            {
                EditStatementChecked();
            }
        }

        /// <summary>
        /// Exports the table of the last selected statement. The upload button's state is saved and
        /// then restored in finally, the tooltip is off for the duration, and every early return
        /// still passes through finally.
        /// </summary>
        private void Download2CSV_Click(object sender, EventArgs e)
        {
            this.toolTipBtn.Active = false;
            bool uploadEnabled = b_Upload.Enabled;
            try
            {
                b_Upload.Enabled = false;
                try
                {
                    // With no selected node, a tvwDWTables without a parent control, or an empty
                    // node text, the form is enabled and the method returns. An exception raised
                    // during these checks has the same effect.
                    if (this.tvwDWTables.SelectedNode != null)
                    {
                        if (this.tvwDWTables.Parent == null || string.IsNullOrEmpty(this.tvwDWTables.SelectedNode.Text))
                        {
                            this.Enabled = true;
                            return;
                        }
                    }
                    else
                    {
                        this.Enabled = true;
                        return;
                    }
                }
                catch (Exception)
                {
                    this.Enabled = true;
                    return;
                }

                TreeNode selectedNode;
                // A level 1 node is used as it is and a deeper node maps to its parent, while a
                // root node at level 0 ends the export.
                if (this.tvwDWTables.SelectedNode != null && this.tvwDWTables.SelectedNode.Level > 0)
                {
                    if (this.tvwDWTables.SelectedNode.Level == 1)
                    {
                        selectedNode = this.tvwDWTables.SelectedNode;
                    }
                    else
                    {
                        selectedNode = this.tvwDWTables.SelectedNode.Parent;
                    }
                }
                else
                {
                    selectedNode = this.tvwDWTables.SelectedNode;
                    return;
                }

                // The export name is built from the statement at LastSelectedStatementID, not from
                // the tree node. Its data source key leads to a schema that passes through
                // WhatismySchemaName and DSBracket, which is joined by a dot to the DSUnBracket
                // form of the statement name.
                int key = Default.dicStatement[this.LastSelectedStatementID].vStatement_DataSource_Key;
                Default.Exportfile(Default.DSBracket(
                    Default.WhatismySchemaName(Default.dicDataSource[key].vDataSource_Schema.ToString().Trim())) + "." +
                                     Default.DSUnBracket(
                                         Default.dicStatement[this.LastSelectedStatementID].vStatement_Name_Statement, false));
            }
            catch
            {
                // Errors are swallowed here. The loading screen is hidden only on the error path.
                this.HideLoading();
            }
            finally
            {
                b_Upload.Enabled = uploadEnabled;
                toolTipBtn.Active = true;
            }
        }

        private void bSearch_Click(object sender, EventArgs e)
        {
            // Each click toggles the search box and switches the icon between the delete and
            // search images. The text is cleared, highlighting removed and the counters reset, and
            // then FindNodesInTrees runs with the empty search.
            this.tSearch.Visible = this.tSearch.Visible != true;
            this.bSearch.Image = (this.tSearch.Visible
                ? Resources.source_delete
                : Resources.misc_search);
            this.tSearch.Text = string.Empty;
            if (this.tSearch.Text.Trim() == "")
            {
                this.searchedResultIndex = 0;
            }

            this.HighlightText("");
            this.currIndex = 0;
            this.searchedResultIndex = 0;
            // nodesFound holds the searched text and, at index 1, a match count that
            // tSearch_KeyDown reads with int.Parse, so index 1 has to hold digits.
            this.nodesFound = new string[]
            {
                "",
                "0"
            };
            this.tSearch.Focus();
            this.FindNodesInTrees();
        }

        private void bDsAdd_Click(object sender, EventArgs e)
        {
            if (Default.gAppCnstFailIPv4Metadata)
            {
                Default.DSUtilLog(Default.gAppCnstMessIPv4Metadata, "", Default.gAppCnstETLProdNam, 0, false, false, false, true);
                return;
            }

            // TurnOffBuildColumnsList and ControlUIBlockUse run before the add menu opens.
            this.TurnOffBuildColumnsList();
            ControlUIBlockUse();
            Button button = (Button)sender;
            // The menu's anchor is 15 px right of the button's left edge and 130 px above its
            // bottom. For a 30 px high button, y = 30 - 130 = -100, so after PointToScreen the
            // menu opens 100 px above the button's top; bDsChange_Click uses the same offset.
            Point point = new Point(15, button.Height - 130);
            var screen = button.PointToScreen(point);
            MenuDsBtnAdd.Show(screen);
        }

        private void bSettings_Click(object sender, EventArgs e)
        {
            // Pending edits are saved first when Editmode is not EditCommited. The main form then
            // stays hidden while DSSettings runs modally.
            if (Editmode != EditCommited)
            {
                PSaveAll();
            }

            // The entity ID, default warehouse schema and entity version are read before the
            // dialog runs, so that changes made in it can be detected afterwards.
            var entityKey = Default.vEntity_EntityID;
            var dataWareHouseSchema = Default.vDataWarehouse_Schema_Default;
            Hide();
            var entityVersion = Default.vEntity_Version;
            DSSettings dsSettingsForm = new DSSettings();
            dsSettingsForm.ShowDialog();
            Show();
            var entityVersionNew = Default.vEntity_Version;
            // The job keys are cleared and ConfigNavgate reset on every return from settings,
            // whether or not anything changed.
            Default.vRefreshSchedule_Job_Key.Clear();
            Default.ConfigNavgate = 0;
            // A change of entity, warehouse schema or version reloads the form through FQuery_Load
            // and then calls ActivateDataWarehouse.
            if (entityKey != Default.vEntity_EntityID ||
                dataWareHouseSchema != Default.vDataWarehouse_Schema_Default
                || entityVersion != entityVersionNew)
            {
                this.FQuery_Load(sender, e);
                Default.ActivateDataWarehouse();
            }

            AddDataSourceNodesUsingDicDatasource();
            // A changed version marks the current statement as modified: StatementStatus 1,
            // Editmode 2 and the manual-version flag are set and Save all is enabled. Edit_display
            // runs in both branches.
            if (entityVersion != entityVersionNew)
            {
                StatementStatus = 1;
                Editmode = 2;
                Default.isStatementVersionChangedManually = true;
                Edit_display();
                bSaveall.Enabled = true;
            }
            else
            {
                Edit_display();
            }

            lResale.Text = Default.sInterface_footnote.ToString().Trim();
            // With server SRV1 and database DW, the label reads "Data Warehouse: [SRV1].[DW]";
            // both names are trimmed first.
            lDWDisplay.Text = "Data Warehouse: [" + Default.vDataWarehouse_ServerName.Trim() + "].[" +
                              Default.vDataWarehouse_DBName.Trim() + "]";
            Default.AsyncUICntrlUserWatchDog_SetArea(1);
        }

        private void bDsChange_Click(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            Point point = new Point(15, button.Height - 130);
            var screen = button.PointToScreen(point);
            MenuDsBtnChange.Show(screen);
        }

        /// <summary>
        /// Because the handler is async void, the click returns to the message loop at the first
        /// await inside ActDataSourceTree that does not complete at once.
        /// </summary>
        private async void bDsAddTable_Click(object sender, EventArgs e)
        {
            if (Default.gAppCnstFailIPv4Metadata)
            {
                Default.DSUtilLog(Default.gAppCnstMessIPv4Metadata, "", Default.gAppCnstETLProdNam, 0, false, false, false, true);
                return;
            }

            await ActDataSourceTree();
        }

        /// <summary>
        /// A right-click moves the selection to the clicked node, so the context menu acts on that
        /// node. Left clicks keep their default behaviour.
        /// </summary>
        private void tvwSourceTables_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                if (Default.gAppCnstFailIPv4Metadata)
                {
                    Default.DSUtilLog(Default.gAppCnstMessIPv4Metadata, "", Default.gAppCnstETLProdNam, 0, false, false, false, true);
                    return;
                }

                tvwSourceTables.SelectedNode = e.Node;
            }
        }

        private async void addTableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            await ActDataSourceTree();
        }

        /// <summary>
        /// A right-click selects root and first-level nodes directly and maps second-level nodes to
        /// their parent, so context actions get a node at level 0 or 1. Exceptions are logged
        /// through DSUtilLog and not shown.
        /// </summary>
        private void tvwDWTables_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Right)
                {
                    if (e.Node.Level == 0 || e.Node.Level == 1)
                    {
                        tvwDWTables.SelectedNode = e.Node;
                    }
                    else if (e.Node.Level == 2)
                    {
                        tvwDWTables.SelectedNode = e.Node.Parent;
                    }
                }
            }
            catch (Exception exE)
            {
                Default.DSUtilLog("DS Error [ 5185," + DSToolkit.LineNumber(3432) + "]", Default.GetExceptionInformation(exE).ToString(), Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, false, true);
            }
        }

        private void SetFocusAndTextToSearchBox(PreviewKeyDownEventArgs e)
        {
            Keys keyData = e.KeyData;
        }

        private void tSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter steps to the next match, and searchedResultIndex wraps to 1 once it passes the
            // count in nodesFound[1]. With a count of "3" and an index of 3, a press gives 4,
            // which wraps to 1. The key is marked handled and suppressed, so no KeyPress reaches
            // the text box.
            if (e.KeyData == Keys.Return)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                searchedResultIndex++;
                if (searchedResultIndex > int.Parse(nodesFound[1]))
                {
                    searchedResultIndex = 1;
                }

                FindNodesInTrees();
            }

            // After every key, nodesFound is rebuilt from the current text and currIndex when the
            // box has text, or when the cached term differs from it ignoring case and outer
            // spaces.
            if (tSearch.Text.Trim() != "" || nodesFound[0].ToLower() != tSearch.Text.Trim().ToLower())
            {
                nodesFound = new string[]
                {
                    tSearch.Text,
                    currIndex.ToString()
                };
            }
        }

        private void tvwSourceTables_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl combinations pressed in the source tree go to Form2_KeyDown, so the form's
            // shortcuts also work while the tree has focus.
            if (e.Control)
            {
                Form2_KeyDown(sender, e);
            }
        }

        private void TQuery_KeyDown(object sender, KeyEventArgs e)
        {
            // In Editmode 1, Ctrl+O inside the query editor calls bSaveC and then focuses the
            // form. Form2_KeyDown maps the same Ctrl+O to Show_Columns_Click instead.
            if (e.Control && Editmode == 1)
            {
                if (e.KeyData == (Keys.O | Keys.Control))
                {
                    bSaveC();
                    Focus();
                }

                return;
            }
        }

        /// <summary>
        /// This is the central shortcut map. Each key is tested in its own if, so the handlers run
        /// in the order written. F1, F2 and F5 compare KeyCode and fire with any modifier held,
        /// while the others compare KeyData and need the exact set of modifiers.
        /// </summary>
        private void Form2_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape cancels the metadata control's token, shows "Canceling process", calls
            // ReleaseAccess_Allowed while the refresh clock is running, and turns the user
            // watchdog on.
            if (e.KeyData == Keys.Escape)
            {
                metadataControl.CancelToken();
                lblProcessing.Text = "Canceling process";
                lblProcessing.Visible = true;
                if (Default.RefreshClock.Enabled)
                {
                    Default.ReleaseAccess_Allowed("");
                }

                Default.AsyncUICntrlUserWatchDog_On();
            }

            if (e.KeyCode == Keys.F1)
            {
                bhelp_Click(sender, e);
            }

            if (e.KeyCode == Keys.F2 && b_Rename.Enabled)
            {
                Rename_Click(sender, e);
            }

            // F5 reloads the log while the log panel Ptblprev is visible; otherwise it refreshes
            // through bDsRefresh_Click.
            if (e.KeyCode == Keys.F5)
            {
                if (Ptblprev.Visible)
                {
                    this.bLog_Click(sender, e);
                }
                else
                {
                    this.bDsRefresh_Click(sender, e);
                }
            }

            if (e.KeyData == (Keys.G | Keys.Control))
            {
                this.bLog_Click(sender, e);
            }

            if (e.KeyData == (Keys.Delete | Keys.Control) && b_Delete.Enabled)
            {
                bDelete_Click(sender, e);
            }

            if (e.KeyData == (Keys.I | Keys.Control) && bDsProperties.Enabled)
            {
                ConfigDTSource(sender, e);
            }

            // Ctrl+D, Ctrl+O and Ctrl+P all use b_Delete.Enabled as their condition, as
            // Ctrl+Delete does.
            if (e.KeyData == (Keys.D | Keys.Control) && b_Delete.Enabled)
            {
                Design_Click(sender, e);
            }

            if (e.KeyData == (Keys.O | Keys.Control) && b_Delete.Enabled)
            {
                Show_Columns_Click(sender, e);
            }

            if (e.KeyData == (Keys.P | Keys.Control) && b_Delete.Enabled)
            {
                Preview_Click(sender, e);
            }

            // Ctrl+L and Ctrl+J both depend on bOpenDSJob.Enabled. Ctrl+L calls RefreshNow
            // directly.
            if (e.KeyData == (Keys.L | Keys.Control) && bOpenDSJob.Enabled)
            {
                RefreshNow();
            }

            if (e.KeyData == (Keys.J | Keys.Control) && bOpenDSJob.Enabled)
            {
                bOpenDSJob_Click(sender, e);
            }

            if (e.KeyData == (Keys.Left | Keys.Shift | Keys.Alt))
            {
                Collapse_Click(sender, e);
            }

            if (e.KeyData == (Keys.Right | Keys.Shift | Keys.Alt))
            {
                Expand_Click(sender, e);
            }

            // Ctrl+F opens the search box if it is hidden, and otherwise clears its text and
            // highlighting. Focus goes to the box either way.
            if (e.KeyData == (Keys.F | Keys.Control))
            {
                if (!tSearch.Visible)
                {
                    this.bSearch_Click(sender, e);
                }
                else
                {
                    this.tSearch.Text = String.Empty;
                    HighlightText("");
                }

                this.tSearch.Focus();
            }

            // Ctrl+S saves only when a statement status is pending or Editmode differs from
            // EditCommited.
            if (this.StatementStatus > 0 || Editmode != EditCommited)
            {
                if (e.KeyData == (Keys.S | Keys.Control))
                {
                    this.bSaveall_Click(sender, e);
                }
            }

            // Ctrl+2 duplicates, then Thread.Sleep holds the calling thread for 3000 ms, during
            // which this form processes no messages.
            if (e.KeyData == (Keys.D2 | Keys.Control))
            {
                Duplicate_Click(sender, e);
                Thread.Sleep(3000);
            }
        }

        private void bMoreIcons_Click(object sender, EventArgs e)
        {
            MenuMoreIcons = false;
            MenuTargetTable.Show(Cursor.Position);
        }

        private void Debugmode_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The handler runs only in locked mode. The stored level rises to the combo value but
            // never falls: a stored 1 with a combo of 3 gives 3, while a stored 3 with a combo of
            // 1 stays 3. Whenever the two differ, the stored level is written to the Entity row
            // and DSDebugvalidate runs.
            if (!Default.gAppFlagLockedmode)
            {
                return;
            }

            if (Default.vEntity_DebugLevel != Debugmode.SelectedIndex)
            {
                if (Default.vEntity_DebugLevel < Debugmode.SelectedIndex)
                {
                    Default.vEntity_DebugLevel = Debugmode.SelectedIndex;
                }

                Default.MetaDataSystem_ExecuteNonQuery("UPDATE [Entity] SET DebugLevel = '" + Default.vEntity_DebugLevel.ToString() + "' WHERE Entity_Key = " + Default.vEntity_Key + ";", 0, true, true);
                Default.DSDebugvalidate();
            }

            // The label text depends on the level and on rLogSummary; "&&" displays as a single
            // "&" in a label that treats "&" as a mnemonic marker. Level 4 leaves the text
            // unchanged, which after bLog_Click means empty, and levels outside 0 to 4 show ": ".
            switch (Default.vEntity_DebugLevel)
            {
                case 0:
                    if (rLogSummary.Checked)
                    {
                        lSetDebug.Text = " Cloud log only, RowsLoaded populated";
                    }
                    else
                    {
                        lSetDebug.Text = " Cloud log only";
                    }

                    break;
                case 1:
                    if (rLogSummary.Checked)
                    {
                        lSetDebug.Text = " Cloud && HD log, all Rows columns populated";
                    }
                    else
                    {
                        lSetDebug.Text = " Cloud && HD log";
                    }

                    break;
                case 2:
                    if (rLogSummary.Checked)
                    {
                        lSetDebug.Text = " Cloud && HD log level 1, all Rows columns populated";
                    }
                    else
                    {
                        lSetDebug.Text = " Cloud && HD log level 1";
                    }

                    break;
                case 3:
                    if (rLogSummary.Checked)
                    {
                        lSetDebug.Text = " Cloud && HD log level 2, all Rows columns populated";
                    }
                    else
                    {
                        lSetDebug.Text = " Cloud && HD log level 2";
                    }

                    break;
                case 4:
                    break;
                default:
                    lSetDebug.Text = ": ";
                    break;
            }
        }

        private void DSMain_MouseLeave(object sender, EventArgs e)
        {
            // Hides the button tooltip when the mouse leaves the form.
            this.toolTipBtn.Hide(this);
        }

        private void bOpenDSJob_Move(object sender, EventArgs e)
        {
        }

        private void TQuery_TextChanged(object sender, EventArgs e)
        {
            // Every edit copies the editor text into DSDesign.tQueryProp, so that property holds
            // the current query text.
            DSDesign.tQueryProp = TQuery.Text;
        }

        private void cFreeze_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void bParse_Click(object sender, EventArgs e)
        {
            // Toggles IsParse and sets the image and tooltip to describe the new state, keeping
            // them matched to the flag.
            if (IsParse)
            {
                bParse.Image = Resources.ParseOFF_c;
                IsParse = false;
                toolTipBtn.SetToolTip(bParse, "Parse OFF\r\nClick Confirm to retain changes, no parsing.");
            }
            else
            {
                bParse.Image = Resources.ParseON_c;
                IsParse = true;
                toolTipBtn.SetToolTip(bParse, "Parse ON\r\nClick Confirm to parse and retain changes.");
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // Opens Windows Explorer on Default.PathDirectoryWork. PathWork_Click does the same,
            // while PathApp_Click opens Default.PathDirectoryName.
            System.Diagnostics.Process.Start("explorer.exe", Default.PathDirectoryWork);
        }

        private void PathWork_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("explorer.exe", Default.PathDirectoryWork);
        }

        private void PathApp_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("explorer.exe", Default.PathDirectoryName);
        }

    }
}
