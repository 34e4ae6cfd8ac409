/*
 * Runs the entity's job-scheduler window. LoadJobSchedule reads the jobs, the step catalogue
 * (statements, then scripts) and the enabled JobStep rows from the metadata database. It fills
 * BatchList and CtrlTVNodes and keeps per-job flag arrays and schedule values in lists indexed by
 * grid row. Selecting a row copies that row's values into the controls, and edits are held as
 * pending once Save_pending has taken the entity lock. DSDWCommitEntitySchedule writes every job's
 * Job and JobStep rows, while add, duplicate, delete and add-step go through WriteJobs. WriteJobs
 * commits pending edits, runs one SQL batch, then reloads and reselects a row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;
using static EvveRo.Default;

namespace EvveRo
{
    public partial class DSMScheduler
    {
        // Step kinds: the first digit of a step's type key, as Default.LoadJob builds it
        // (1 = statement, the others are Script.Type).
        private const int GraphIITable = 1;
        /// <summary>
        /// Kinds 2 to 5 are compared as one-character strings with the first character of a step's
        /// type key and of a CtrlTVRoot node tag, and with CtrlBtAddType, so each must stay a
        /// single digit.
        /// </summary>
        private const int GraphIITableau = 2;
        private const int GraphIIScript = 3;
        private const int GraphIICommandLine = 4;
        private const int GraphIIExportCSV = 5;

        /// <summary>1 while job edits are pending (not yet written by DSDWCommitEntitySchedule).</summary>
        private int StatementStatus = 0;
        private int iScriptType = 0;
        private string CtrlBtAddType = string.Empty;
        /// <summary>Batch row whose values the schedule controls show; -1 = none.</summary>
        private int BtchCurrentRow = -1;
        private readonly DSControlMetaData metadataControl = new DSControlMetaData();

        /// <summary>This device, under the name the agent rows use.</summary>
        private string sDeviceName => Default.EnvrmFullNam;

        /// <summary>Agent/task actions: the first character is the action code read by bSaveWTS_Click.</summary>
        private readonly ArrayList lAgentControl = new ArrayList { "1 Install Agent on this device", "4 Windows Task Scheduler" };

        // Step catalogue, in LoadJob's order: statements by name, then scripts by type and key.
        // dftJobStep_FCheckd is the all-tables default (statements "1", scripts "0"); each batch row
        // has its own flag array in lJobStep_Checkd; lreferencetems maps a CtrlTVNodes node index to
        // its slot in those arrays.
        private string[] dftJobStep_FCheckd = new string[0];
        /// <summary>
        /// One type key per catalogue slot: the kind digit followed by the statement ID or script
        /// key. For example, statement 42 gives "142" and script 12 of type 3 gives "312". The
        /// commit splits the key back with Substring(0, 1) and Substring(1).
        /// </summary>
        private readonly List<string> lJobStepType = new List<string>();
        /// <summary>
        /// Each element is a string[] of "1"/"0" flags as long as lJobStepType, with one array per
        /// BatchList row in row order.
        /// </summary>
        private readonly ArrayList lJobStep_Checkd = new ArrayList();
        /// <summary>
        /// AddStepNode adds a tree node and its slot together, so entry i holds the slot of node i.
        /// </summary>
        private readonly ArrayList lreferencetems = new ArrayList();

        // Per batch row, parallel with Default.vRefreshSchedule_Job_Key.
        private readonly ArrayList vRefreshSchedule_DeviceName = new ArrayList();
        /// <summary>
        /// Begin date as "yyyy-mm-dd" text (CONVERT style 23), or empty when the column is NULL.
        /// </summary>
        private readonly ArrayList vRefreshSchedule_Frequency_BgDate = new ArrayList();
        /// <summary>
        /// Load type as text "0", "1" or "2", matching radioButton1 to radioButton3.
        /// </summary>
        private readonly ArrayList vRefreshSchedule_Loadtype = new ArrayList();
        /// <summary>
        /// Repeat value as text, where "0" means the task does not repeat.
        /// </summary>
        private readonly ArrayList vRefreshSchedule_Frequency_Recur_Every = new ArrayList();

        /// <summary>
        /// On an interactive start, sets the watch-dog area and title and fills the agent and table
        /// combos. It disables editing when the license value is 8, then loads the jobs.
        /// </summary>
        private void DSMScheduler_Load(object sender, EventArgs e)
        {
            // A command-line run uses this window only for its progress panel (tProcessing); the
            // run itself loads the job list (GetBatch) on its own thread.
            if (Default.gAppCnstCLActive)
            {
                tProcessing.Enabled = true;
                return;
            }

            Default.AsyncUICntrlUserWatchDog_SetArea((int)InterfaceCode.JobScheduler);
            this.Text = "Job Scheduler - " + Default.vEntity_Name_Entity;
            // Substring(2) drops the action code and its space, so combo index i still matches
            // lAgentControl[i], whose code bSaveWTS_Click reads.
            foreach (var item in lAgentControl) cAgentControl.Items.Add(item.ToString().Substring(2));
            cAgentControl.SelectedIndex = 0;
            // Names are listed alphabetically, and bAddItem_Click later looks a statement up by
            // exact name, taking the first on duplicates.
            foreach (var stm in Default.dicStatement.Values.OrderBy(s => s.vStatement_Name_Statement))
                cTablename.Items.Add(stm.vStatement_Name_Statement);
            // ControlUIBlockUse runs before the load, so the loaded values are shown in disabled
            // controls.
            if (Default.vEntity_License == 8) ControlUIBlockUse();
            LoadJobSchedule();
        }

        /// <summary>
        /// Reads the entity's jobs (GetBatch plus their schedule columns), the step catalogue and
        /// the JobStep rows, and fills BatchList and the step trees.
        /// </summary>
        private void LoadJobSchedule()
        {
            // The job keys are emptied before GetBatch and read back as the row list below. The
            // other Default row lists (names, job types, Alltables) are read by the same index i.
            Default.vRefreshSchedule_Job_Key.Clear();
            Default.GetBatch();
            // Grid, tree, catalogue and per-row lists are reset together, since a stale slot would
            // shift every flag index.
            BatchList.Rows.Clear();
            CtrlTVNodes.Nodes.Clear();
            lJobStep_Checkd.Clear(); lreferencetems.Clear(); lJobStepType.Clear();
            vRefreshSchedule_DeviceName.Clear(); vRefreshSchedule_Frequency_BgDate.Clear();
            vRefreshSchedule_Loadtype.Clear(); vRefreshSchedule_Frequency_Recur_Every.Clear();
            // Default flags in catalogue order, kept as dftJobStep_FCheckd.
            var dft = new List<string>();

            // Statements first, named as LoadJob names them.
            var lStm = new List<string>();
            foreach (KeyValuePair<int, DSStatement> kvp in Default.dicStatement)
            {
                // The alias prefix is used only with more than one data source and a known key.
                // For example, alias "DW" and statement "Sales" give "DW.Sales", while a single
                // data source gives "Sales".
                string sSchemaNameDS = (Default.dicDataSource.Count > 1 && Default.dicDataSource.ContainsKey(kvp.Value.vStatement_DataSource_Key))
                    ? Default.dicDataSource[kvp.Value.vStatement_DataSource_Key].vDataSource_Alias + "." : "";
                // The bar separates the display name from the ID, so sorting orders by shown name
                // and the ID text only breaks ties.
                lStm.Add(string.Format("{0}{1}|{2}", sSchemaNameDS, kvp.Value.vStatement_Name_Statement, kvp.Value.vStatement_ID));
            }
            lStm.Sort();
            foreach (string s in lStm)
            {
                // a[0] is the display name and a[1] the statement ID, so the type key becomes "1"
                // + ID.
                string[] a = s.Split('|');
                AddStepNode(a[0], GraphIITable.ToString() + a[1], "");
                // Statements default to checked.
                dft.Add("1");
            }

            var jobRows = new Dictionary<string, string[]>();
            var jobSteps = new List<string[]>();
            try
            {
                // One connection does three reads in order: scripts (appended to the catalogue
                // after the statements), job schedule columns, and enabled JobStep rows.
                using (var conn = new SqlConnection(Default.sMetaDataSystem_StringConnect))
                {
                    conn.Open();
                    var cmd = new SqlCommand("", conn);
                    // A timeout of 0 lets each read run without a time limit.
                    cmd.CommandTimeout = 0;
                    // The parameter is never cleared, so all three command texts reuse it.
                    cmd.Parameters.AddWithValue("@Entity_Key", Default.vEntity_Key.ToString());
                    cmd.CommandText = @"Select [Script_Key],ISNULL([Type],0),ISNULL([ScriptName],''),ISNULL([SPParameters],'') FROM [Script]
                                        Where Entity_Key = @Entity_Key and Status = 0 ORDER BY Entity_Key,Type,Script_Key;";
                    using (var dr = cmd.ExecuteReader())
                        while (dr.Read())
                        {
                            // Type key = Type + Script_Key, for example Type 3 and key 12 give
                            // "312". The ORDER BY fixes the slot order, and SPParameters only
                            // feeds the tooltip.
                            AddStepNode(dr.GetValue(2).ToString(), dr.GetValue(1).ToString() + dr.GetValue(0).ToString(), dr.GetValue(3).ToString());
                            // Scripts default to unchecked.
                            dft.Add("0");
                        }
                    // Columns 1 to 7 are: device, begin date as yyyy-mm-dd, load type, repeat,
                    // begin time, next start as "yyyy-mm-dd hh:mi" (style 120 cut to 16
                    // characters), and job type.
                    cmd.CommandText = @"Select Job_Key, ISNULL(DeviceName,''), ISNULL(CONVERT(varchar(10), Frequency_BgDate, 23),''), ISNULL(Loadtype,0),
                                        ISNULL(Frequency_Recur_Every,0), ISNULL(Frequency_BgTime,''), ISNULL(CONVERT(varchar(16), NextDateTimeStart, 120),''), ISNULL(JobType,'')
                                        From Job where Entity_Key = @Entity_Key and Status = 0";
                    using (var dr = cmd.ExecuteReader())
                        while (dr.Read())
                            jobRows[dr.GetValue(0).ToString()] = Enumerable.Range(1, 7).Select(c => dr.GetValue(c).ToString().Trim()).ToArray();
                    cmd.CommandText = @"SELECT [Job_Key],[Type],[Statement_ID],[Script_Key] FROM [JobStep]
                                        Where Entity_Key = @Entity_Key and Status = 0 and [Enabled] = 1";
                    using (var dr = cmd.ExecuteReader())
                        while (dr.Read())
                            jobSteps.Add(new[] { dr.GetValue(0).ToString().Trim(), dr.GetValue(1).ToString().Trim() + (dr.GetValue(1).ToString().Trim() == "1" ? dr.GetValue(2) : dr.GetValue(3)).ToString().Trim() });
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and loading goes on, so the catalogue may be partial and
                // jobs without a read row fall back to the defaults below.
                Default.DSUtilLog("[DS ERROR: Job Scheduler] - " + ex.Message, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, true);
            }
            dftJobStep_FCheckd = dft.ToArray();

            // Detached so that adding rows fires no selection before the per-row lists have an
            // entry for that row.
            BatchList.SelectionChanged -= BatchList_SelectionChanged;
            for (int i = 0; i < Default.vRefreshSchedule_Job_Key.Count; i++)
            {
                string sKey = Default.vRefreshSchedule_Job_Key[i].ToString();
                // Fallback for a job with no read row: no device, no date, load type 0 and no
                // repeat.
                string[] r = jobRows.ContainsKey(sKey) ? jobRows[sKey] : new[] { "", "", "0", "0", "", "", "" };
                vRefreshSchedule_DeviceName.Add(r[0]);
                vRefreshSchedule_Frequency_BgDate.Add(r[1]);
                vRefreshSchedule_Loadtype.Add(r[2]);
                vRefreshSchedule_Frequency_Recur_Every.Add(r[3]);
                // Grid cells: name and job type from the Default lists, then device, begin time
                // and next start from the Job row.
                BatchList.Rows.Add(Default.vRefreshSchedule_Name_RefreshSch[i].ToString(), Default.vRefreshSchedule_JobType[i].ToString(), r[0], r[4], r[5]);

                // As LoadJob: a step with an enabled JobStep row is checked; the others follow AllTables.
                var matched = new HashSet<string>(jobSteps.Where(s => s[0] == sKey).Select(s => s[1]));
                // Example: with AllTables "1" and no JobStep rows every slot is "1". With
                // AllTables "0" and one row "312", only the slot for "312" is "1".
                string sAll = Default.vRefreshSchedule_Alltables[i].ToString() == "1" ? "1" : "0";
                lJobStep_Checkd.Add(lJobStepType.Select(t => matched.Contains(t) ? "1" : sAll).ToArray());
            }
            BatchList.SelectionChanged += BatchList_SelectionChanged;
            // -1 stops the equal-index check from skipping the next call and stops KeepBatchRow
            // writing into a row index from before the reload.
            BtchCurrentRow = -1;
            // The lists now match the database, so nothing is pending.
            StatementStatus = 0;
            // Called directly to show the current row, since the handler was detached while rows
            // were added.
            BatchList_SelectionChanged(BatchList, EventArgs.Empty);
        }

        /// <summary>
        /// Adds a tree node and its catalogue slot in the same step, so node index i and slot i
        /// stay aligned. The node's Tag keeps the type key, and sDparam (blank for statements) goes
        /// to the tooltip.
        /// </summary>
        private void AddStepNode(string sName, string sTypeKey, string sDparam)
        {
            TreeNode node = CtrlTVNodes.Nodes.Add(sName);
            node.Tag = sTypeKey;
            GetToolTipTreeNode(node, sDparam);
            lreferencetems.Add(lJobStepType.Count);
            lJobStepType.Add(sTypeKey);
        }

        /// <summary>
        /// Keeps the schedule controls of the row being left in its lists, then shows the current
        /// row's steps and schedule.
        /// </summary>
        private void BatchList_SelectionChanged(object sender, EventArgs e)
        {
            // Returns when there is no row or the row is unchanged, for example on a click on
            // another cell of the same row.
            if (BatchList.CurrentRow == null || BatchList.CurrentRow.Index == BtchCurrentRow) return;
            // Runs before BtchCurrentRow changes, so the load type goes to the row being left.
            KeepBatchRow();
            BtchCurrentRow = BatchList.CurrentRow.Index;
            int iRow = BtchCurrentRow;

            // The handlers stay detached while the controls are set from stored values, so those
            // settings are not taken as user edits that call Save_pending and write back.
            CtrlTVNodes.AfterCheck -= CtrlTVNodes_AfterCheck;
            CtrlTVRoot.AfterCheck -= CtrlTVRoot_AfterCheck;
            radioButton1.CheckedChanged -= radioButton2_CheckedChanged; radioButton2.CheckedChanged -= radioButton2_CheckedChanged; radioButton3.CheckedChanged -= radioButton2_CheckedChanged;
            Repeat_task.CheckedChanged -= Repeat_task_CheckedChanged; nRecurEvery.ValueChanged -= Repeat_task_CheckedChanged;
            dateTimePicker1.ValueChanged -= dateTimePicker1_ValueChanged_1;

            String[] cAllTags = (String[])lJobStep_Checkd[iRow];
            for (int i = 0; i < CtrlTVNodes.Nodes.Count; i++)
                CtrlTVNodes.Nodes[i].Checked = cAllTags[int.Parse(lreferencetems[i].ToString())] == "1";
            // Root node 0 mirrors the row's all-tables flag in Default's list.
            CtrlTVRoot.Nodes[0].Checked = vRefreshSchedule_Alltables[iRow].ToString() == "1";
            for (int k = 1; k < CtrlTVRoot.Nodes.Count; k++)
            {
                // Each other root node's Tag is a kind digit. It is checked only when every step
                // of that kind is checked, and it is unchecked when the kind has no steps.
                // Example: root "3" with steps "37" and "312", one of them unchecked, gives
                // unchecked.
                var kind = CtrlTVNodes.Nodes.Cast<TreeNode>().Where(n => n.Tag.ToString().Substring(0, 1) == CtrlTVRoot.Nodes[k].Tag.ToString()).ToList();
                CtrlTVRoot.Nodes[k].Checked = kind.Count > 0 && kind.All(n => n.Checked);
            }
            // Text that cannot be parsed is treated as load type 0.
            int iLoadtype = int.TryParse(vRefreshSchedule_Loadtype[iRow].ToString(), out int lt) ? lt : 0;
            radioButton1.Checked = iLoadtype == 0; radioButton2.Checked = iLoadtype == 1; radioButton3.Checked = iLoadtype == 2;
            int iRecur = int.TryParse(vRefreshSchedule_Frequency_Recur_Every[iRow].ToString(), out int re) ? re : 0;
            Repeat_task.Checked = iRecur > 0;
            nRecurEvery.Enabled = iRecur > 0;
            // The shown value is capped at the control's Maximum, for example a stored 200 with
            // Maximum 120 shows 120, while the stored text is left as it was.
            if (iRecur > 0) nRecurEvery.Value = Math.Min(nRecurEvery.Maximum, iRecur);
            // An empty or unparsable date shows today, and the stored text stays empty because the
            // handler is still detached.
            dateTimePicker1.Value = DateTime.TryParse(vRefreshSchedule_Frequency_BgDate[iRow].ToString(), out DateTime bg) ? bg : DateTime.Today;

            // Reattached only now that every control shows the new row.
            CtrlTVNodes.AfterCheck += CtrlTVNodes_AfterCheck;
            CtrlTVRoot.AfterCheck += CtrlTVRoot_AfterCheck;
            radioButton1.CheckedChanged += radioButton2_CheckedChanged; radioButton2.CheckedChanged += radioButton2_CheckedChanged; radioButton3.CheckedChanged += radioButton2_CheckedChanged;
            Repeat_task.CheckedChanged += Repeat_task_CheckedChanged; nRecurEvery.ValueChanged += Repeat_task_CheckedChanged;
            dateTimePicker1.ValueChanged += dateTimePicker1_ValueChanged_1;
        }

        /// <summary>Stores the load-type choice into the row the controls show.</summary>
        private void KeepBatchRow()
        {
            // Skips when no row is shown (-1) or when the index lies past the lists.
            if (BtchCurrentRow < 0 || BtchCurrentRow >= vRefreshSchedule_Loadtype.Count) return;
            // radioButton3 is checked first, then radioButton2, so radioButton2 alone stores "1".
            vRefreshSchedule_Loadtype[BtchCurrentRow] = radioButton3.Checked ? "2" : (radioButton2.Checked ? "1" : "0");
        }

        /// <summary>
        /// A job edit is starting: like the other pages, the entity lock is taken first (User_Lock);
        /// with the lock the edit is held as pending until the schedule is committed.
        /// </summary>
        private void Save_pending()
        {
            // If the lock cannot be taken, locked mode is switched off. Later calls then skip both
            // the lock and the pending flag, and WriteJobs returns.
            if (Default.gAppFlagLockedmode && !Default.User_Lock(Default.vEntity_Key, Default.gAppFlagLockAtivate))
            {
                Default.gAppFlagLockedmode = false;
            }
            if (Default.gAppFlagLockedmode)
            {
                // Only a held lock marks edits as pending, which DSDWCommitEntitySchedule
                // requires.
                StatementStatus = 1;
            }
        }

        /// <summary>"Repeat task every" on or off, or its minutes changed: stored as the row's Frequency_Recur_Every.</summary>
        private void Repeat_task_CheckedChanged(object sender, EventArgs e)
        {
            // The value below is stored in the row list even without the lock, but it reaches the
            // database only while pending.
            Save_pending();
            nRecurEvery.Enabled = Repeat_task.Checked;
            if (BatchList.CurrentRow == null) return;
            // Unchecked stores "0", and checked stores the spin value's integer part, for example
            // 15 stores "15".
            vRefreshSchedule_Frequency_Recur_Every[BatchList.CurrentRow.Index] = Repeat_task.Checked ? ((int)nRecurEvery.Value).ToString() : "0";
        }

        /// <summary>Shows again the job buttons that the Windows task panel hides (button2_Click_1).</summary>
        private void button7_Click(object sender, EventArgs e)
        {
            // Restores the four job buttons.
            bDelete.Visible = true;
            bDuplicata.Visible = true;
            bAdd1.Visible = true;
            bCreateShortcut.Visible = true;
        }

        /// <summary>
        /// Writes the pending job edits: per job its Job row (all-tables flag, load type, device,
        /// begin date, repeat) and its JobStep rows, then JobScheduleNextStart, then the entity's
        /// job-page save stamp.
        /// </summary>
        private void DSDWCommitEntitySchedule(object sender, EventArgs e)
        {
            // Writes nothing unless edits are pending and the lock is held.
            if (StatementStatus == 0 || !Default.gAppFlagLockedmode) return;
            // The block list holds bar-wrapped codes such as "|Main|". Either the Main or the Job
            // code stops the save, and the edits stay pending.
            if (Default.UserUIWDScBlockUse.Contains(string.Format("|{0}|", UIBlockUse.Main)) || Default.UserUIWDScBlockUse.Contains(string.Format("|{0}|", UIBlockUse.Job)))
            {
                Default.DSUtilLog("These changes cannot be saved because, " + Default.UserUIWDNotificatin, "", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, true);
                return;
            }
            // The watch-dog is off during the writes and is switched on again at the end, even
            // after a failure.
            Default.AsyncUICntrlUserWatchDog_Off();
            // Stores the shown row's load type first, since selection changes alone have not yet
            // stored it.
            KeepBatchRow();
            try
            {
                using (var conn = new SqlConnection(Default.sMetaDataSystem_StringConnect))
                {
                    conn.Open();
                    // Each job has its own transaction. A failure aborts the loop: earlier jobs
                    // stay committed, later ones are not written, and StatementStatus stays 1.
                    for (int i = 0; i < Default.vRefreshSchedule_Job_Key.Count; i++)
                    {
                        using (var trans = conn.BeginTransaction())
                        {
                            var cmd = new SqlCommand(@"UPDATE [Job] SET [AllTables] = @AllTables, [Loadtype] = @Loadtype, [DeviceName] = @DeviceName,
                                    [Frequency_BgDate] = @BgDate, [Frequency_Recur_Every] = @Recur, [UpdatedAt] = GETDATE()
                                    WHERE Entity_Key = @Entity_Key and Job_Key = @Job_Key and Status = 0", conn, trans);
                            cmd.Parameters.AddWithValue("@Entity_Key", Default.vEntity_Key.ToString());
                            cmd.Parameters.AddWithValue("@Job_Key", Default.vRefreshSchedule_Job_Key[i]);
                            cmd.Parameters.AddWithValue("@AllTables", Default.vRefreshSchedule_Alltables[i].ToString() == "1" ? 1 : 0);
                            cmd.Parameters.AddWithValue("@Loadtype", int.Parse(vRefreshSchedule_Loadtype[i].ToString()));
                            cmd.Parameters.AddWithValue("@DeviceName", vRefreshSchedule_DeviceName[i].ToString());
                            // A date that cannot be parsed is written as NULL, and otherwise only
                            // the date part is written.
                            cmd.Parameters.AddWithValue("@BgDate", DateTime.TryParse(vRefreshSchedule_Frequency_BgDate[i].ToString(), out DateTime bg) ? (object)bg.Date : DBNull.Value);
                            cmd.Parameters.AddWithValue("@Recur", int.Parse(vRefreshSchedule_Frequency_Recur_Every[i].ToString()));
                            cmd.ExecuteNonQuery();

                            // One JobStep row per catalogue step: enabled when checked, disabled
                            // when not; a new checked step is appended after the job's last line.
                            cmd.CommandText = @"IF EXISTS(SELECT 1 FROM [JobStep] WHERE Entity_Key = @Entity_Key and Job_Key = @Job_Key and [Type] = @Type
                                                    and ISNULL(CASE WHEN @Type = 1 THEN [Statement_ID] ELSE [Script_Key] END, -1) = @ID)
                                    UPDATE [JobStep] SET [Enabled] = @Enabled, [Status] = 0 WHERE Entity_Key = @Entity_Key and Job_Key = @Job_Key and [Type] = @Type
                                                    and ISNULL(CASE WHEN @Type = 1 THEN [Statement_ID] ELSE [Script_Key] END, -1) = @ID
                                ELSE IF @Enabled = 1
                                    INSERT INTO [JobStep] ([Entity_Key],[Job_Key],[Statement_ID],[Script_Key],[LineID],[Type],[Status],[Enabled])
                                    SELECT @Entity_Key, @Job_Key, CASE WHEN @Type = 1 THEN @ID END, CASE WHEN @Type = 1 THEN NULL ELSE @ID END,
                                           ISNULL(MAX([LineID]), 0) + 1, @Type, 0, 1 FROM [JobStep] WHERE Entity_Key = @Entity_Key and Job_Key = @Job_Key";
                            // The Job update's parameters are dropped. @Type, @ID and @Enabled are
                            // typed Int and reused on every step with only their Value changed.
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@Entity_Key", Default.vEntity_Key.ToString());
                            cmd.Parameters.AddWithValue("@Job_Key", Default.vRefreshSchedule_Job_Key[i]);
                            var pType = cmd.Parameters.Add("@Type", System.Data.SqlDbType.Int);
                            var pID = cmd.Parameters.Add("@ID", System.Data.SqlDbType.Int);
                            var pEnabled = cmd.Parameters.Add("@Enabled", System.Data.SqlDbType.Int);
                            // Flag array of job i, indexed like lJobStepType.
                            String[] cAllTags = (String[])lJobStep_Checkd[i];
                            for (int s = 0; s < lJobStepType.Count; s++)
                            {
                                pType.Value = int.Parse(lJobStepType[s].Substring(0, 1));
                                pID.Value = int.Parse(lJobStepType[s].Substring(1));
                                pEnabled.Value = cAllTags[s] == "1" ? 1 : 0;
                                cmd.ExecuteNonQuery();
                            }
                            // Commits the Job row and all its steps together.
                            trans.Commit();
                        }
                        // Runs after the commit so that it reads the stored schedule, once per job
                        // and with its device name.
                        Default.JobScheduleNextStart(Default.vEntity_Key.ToString(), Default.vRefreshSchedule_Job_Key[i].ToString(), vRefreshSchedule_DeviceName[i].ToString());
                    }

                    // One batch touches the session and sets the page stamp. The SELECT returns
                    // UpdatedAt as "yyyy-mm-dd hh:mi:ss.mmm" (style 126, with the T replaced by a
                    // space) only where Page_Job_SavedAt equals UpdatedAt.
                    var stamp = new SqlCommand(@"UPDATE [EntityUserSession] SET [UpdatedAt] = GETDATE() WHERE [RunID] = @RunID;
                        UPDATE [Entity] SET [Page_Job_SavedAt] = GETDATE(), [Page_Job_EditingUser] = @User_Key, UpdatedAt = GETDATE() WHERE Entity_Key = @Entity_Key;
                        SELECT TOP 1 replace(convert(char(23), [UpdatedAt],126), 'T', ' ') FROM Entity WHERE Entity_Key = @Entity_Key AND [Page_Job_SavedAt] = UpdatedAt", conn);
                    stamp.Parameters.AddWithValue("@RunID", Default.EnvrmProcessID);
                    stamp.Parameters.AddWithValue("@User_Key", Default.vUser_Key.Trim());
                    stamp.Parameters.AddWithValue("@Entity_Key", Default.vEntity_Key.ToString());
                    var ValueTrigger = stamp.ExecuteScalar();
                    // With no matching row the local stamps keep their earlier value.
                    if (ValueTrigger != null)
                    {
                        Default.vEntity_UpdatedAt = Default.vEntity_Job_SavedAt = ValueTrigger.ToString().Trim();
                    }
                }
                // Pending is cleared only after every job and the stamp have been written.
                StatementStatus = 0;
                Default.DSUtilLog(Default.savepvUser_UserName + ",Jobs saved", "", Default.gAppCnstETLProdNam, Default.gAppCstiActionUserUICode,
                    true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, false);
            }
            catch (Exception ex)
            {
                // Logs the failure and leaves the edits pending.
                Default.DSUtilLog("[DS ERROR: Job Scheduler] - " + ex.Message, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, true);
            }
            Default.AsyncUICntrlUserWatchDog_On();
        }

        /// <summary>
        /// Writes a change of the entity's jobs (sql, with @Entity_Key, @EntityID, @Job_Key of the current row and the
        /// values given): like the other edits it takes the entity lock (Save_pending), first commits the pending
        /// edits, then reads the job list again and selects row iRow (-1: the last).
        /// </summary>
        private void WriteJobs(object sender, EventArgs e, string sql, int iRow, params (string, object)[] values)
        {
            // Takes the lock as any edit does, and without it nothing is written.
            Save_pending();
            if (!Default.gAppFlagLockedmode)
                return;
            // Pending edits are committed first, because the reload below rebuilds every list from
            // the database.
            DSDWCommitEntitySchedule(sender, e);
            try
            {
                using (var conn = new SqlConnection(Default.sMetaDataSystem_StringConnect))
                {
                    conn.Open();
                    var cmd = new SqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@Entity_Key", Default.vEntity_Key.ToString());
                    cmd.Parameters.AddWithValue("@EntityID", Default.vEntity_EntityID.ToString());
                    // Without a current row @Job_Key is -1.
                    cmd.Parameters.AddWithValue("@Job_Key", BatchList.CurrentRow == null ? -1 : Default.vRefreshSchedule_Job_Key[BatchList.CurrentRow.Index]);
                    // Adds the caller's extra named parameters after the three common ones.
                    foreach (var (name, value) in values)
                        cmd.Parameters.AddWithValue(name, value);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("[DS ERROR: Job Scheduler] - " + ex.Message, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, true);
            }
            // The reload runs even when the batch failed, so the grid shows what the database
            // holds.
            LoadJobSchedule();
            if (BatchList.Rows.Count > 0)
                BatchList.CurrentCell = BatchList.Rows[iRow < 0 || iRow >= BatchList.Rows.Count ? BatchList.Rows.Count - 1 : iRow].Cells[0];
        }

        /// <summary>
        /// Interaction.InputBox returns an empty string on Cancel. After Trim a blank name is the
        /// same, and callers treat both as cancel.
        /// </summary>
        private string AskJobName(string sDefault) => Microsoft.VisualBasic.Interaction.InputBox("Name of the job:", Text, sDefault).Trim();

        /// <summary>
        /// A new job of the entity: all tables, load type as designed, daily at 03:30 from today (the schedule values
        /// DSCreateMShortcut and JobScheduleNextStart read).
        /// </summary>
        private void bAdd1_Click(object sender, EventArgs e)
        {
            // An empty or blank name cancels the add.
            string sName = AskJobName("");
            if (sName == "")
                return;
            // The literal schedule values here are the new job's defaults. -1 selects the last row
            // after the reload.
            WriteJobs(sender, e, @"INSERT INTO [Job] ([Entity_Key],[EntityID],[Name_Job],[Enabled],[Status],[JobType],[Loadtype],[AllTables],[DS_Agent],[DeviceName],[Frequency_BgDate],
                        [Frequency_BgTime],[Frequency_Interval],[Frequency_Repeat_Every],[Frequency_Monthly_Day],[Frequency_Recur_Every],[Frequency_Duration],[Frequency_Stop_Running],[UpdatedAt])
                    VALUES (@Entity_Key, @EntityID, @Name_Job, 1, 0, 'F', 0, 1, 0, '', CONVERT(date, GETDATE()), '03:30:00', 'D', 1, '1', 0, 0, 0, GETDATE())", -1, ("@Name_Job", sName));
        }

        /// <summary>A copy of the selected job, with its steps, under a new name.</summary>
        private void bDuplicata_Click(object sender, EventArgs e)
        {
            if (BatchList.CurrentRow == null)
                return;
            // The proposed name is the job's name followed by " copy".
            string sName = AskJobName(Default.vRefreshSchedule_Name_RefreshSch[BatchList.CurrentRow.Index] + " copy");
            if (sName == "")
                return;
            // SCOPE_IDENTITY gives the new Job_Key, and the steps are copied with the same LineID,
            // Type, keys, Status and Enabled. The copied job's Status is forced to 0 so it is
            // listed.
            WriteJobs(sender, e, @"DECLARE @New_Job_Key int;
                INSERT INTO [Job] ([Entity_Key],[EntityID],[Name_Job],[Enabled],[Status],[JobType],[Loadtype],[AllTables],[DS_Agent],[DeviceName],[Frequency_Type],[Frequency_BgDate],
                        [Frequency_BgTime],[Frequency_Interval],[Frequency_Repeat_Every],[Frequency_Monthly_Day],[Frequency_Weekly],[Frequency_Monthly],[Frequency_Daily],
                        [Frequency_Recur_Every],[Frequency_Duration],[Frequency_Stop_Running],[UpdatedAt])
                    SELECT [Entity_Key],[EntityID],@Name_Job,[Enabled],0,[JobType],[Loadtype],[AllTables],[DS_Agent],[DeviceName],[Frequency_Type],[Frequency_BgDate],
                        [Frequency_BgTime],[Frequency_Interval],[Frequency_Repeat_Every],[Frequency_Monthly_Day],[Frequency_Weekly],[Frequency_Monthly],[Frequency_Daily],
                        [Frequency_Recur_Every],[Frequency_Duration],[Frequency_Stop_Running],GETDATE()
                    FROM [Job] WHERE Entity_Key = @Entity_Key and Job_Key = @Job_Key;
                SET @New_Job_Key = SCOPE_IDENTITY();
                INSERT INTO [JobStep] ([Entity_Key],[Job_Key],[LineID],[Type],[Statement_ID],[Script_Key],[Status],[Enabled])
                    SELECT [Entity_Key], @New_Job_Key, [LineID],[Type],[Statement_ID],[Script_Key],[Status],[Enabled] FROM [JobStep] WHERE Entity_Key = @Entity_Key and Job_Key = @Job_Key;", -1, ("@Name_Job", sName));
        }

        /// <summary>The selected job leaves the list (Status 1: the job reads take Status 0 only).</summary>
        private void bDelete_Click(object sender, EventArgs e)
        {
            // Asks for a Yes before deleting, and No or no selected row leaves the job untouched.
            if (BatchList.CurrentRow == null || MessageBox.Show("Delete the job " + Default.vRefreshSchedule_Name_RefreshSch[BatchList.CurrentRow.Index] + "?", Text,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            // Row 0 is selected after the reload.
            WriteJobs(sender, e, "UPDATE [Job] SET [Status] = 1, [UpdatedAt] = GETDATE() WHERE Entity_Key = @Entity_Key and Job_Key = @Job_Key", 0);
        }

        /// <summary>
        /// Confirm of the add-step panel: writes the Script row of the panel's kind (CtrlBtAddType; with iScriptType 2 an
        /// existing one of that name is updated) with its parameters in the comma form the job run reads (name, then
        /// project/program, parent project/arguments, site/start folder; a CSV download "S" + the statement ID and its
        /// table), makes it a checked step of the current job and closes the panel as Cancel does.
        /// </summary>
        private void bAddItem_Click(object sender, EventArgs e)
        {
            // A step is always attached to the current job, so without one nothing is added.
            if (BatchList.CurrentRow == null)
                return;
            // The script kind takes its name from tProject_Name, and every other kind takes it
            // from tTableauDS.
            string sName = (CtrlBtAddType == GraphIIScript.ToString() ? tProject_Name.Text : tTableauDS.Text).Trim();
            // Example: name "Sales", project "P", parent "Q" and start "R" give "Sales,P,Q,R".
            string sParameters = string.Join(",", sName, tProject_Name.Text.Trim(), tProjectParent.Text.Trim(), tProjectStart.Text.Trim());
            if (CtrlBtAddType == GraphIIScript.ToString())
                sParameters = sName;
            if (CtrlBtAddType == GraphIIExportCSV.ToString())
            {
                var stm = Default.dicStatement.Values.FirstOrDefault(s => s.vStatement_Name_Statement == cTablename.Text);
                if (stm == null)
                    return;
                sName = sName == "" ? stm.vStatement_Name_Statement : sName;
                // Example: statement ID 42 named "Sales" gives "S42,Sales", and a blank name
                // becomes "Sales".
                sParameters = "S" + stm.vStatement_ID + "," + stm.vStatement_Name_Statement;
            }
            if (sName == "")
                return;
            // When @ScriptType is 2, the latest live script of the same type and name (largest
            // key) is updated; otherwise a new Script row is inserted. A JobStep row is added at
            // LineID MAX + 1 when missing, then enabled in every case.
            WriteJobs(sender, e, @"DECLARE @Script_Key int = NULL;
                IF @ScriptType = 2
                    SELECT @Script_Key = MAX([Script_Key]) FROM [Script] WHERE Entity_Key = @Entity_Key and [Type] = @Type and [ScriptName] = @ScriptName and [Status] = 0;
                IF @Script_Key IS NULL
                BEGIN
                    INSERT INTO [Script] ([Entity_Key],[Type],[ScriptName],[SPParameters],[Status]) VALUES (@Entity_Key, @Type, @ScriptName, @SPParameters, 0);
                    SET @Script_Key = SCOPE_IDENTITY();
                END
                ELSE
                    UPDATE [Script] SET [SPParameters] = @SPParameters WHERE [Script_Key] = @Script_Key;
                IF NOT EXISTS(SELECT 1 FROM [JobStep] WHERE Entity_Key = @Entity_Key and Job_Key = @Job_Key and [Type] = @Type and [Script_Key] = @Script_Key)
                    INSERT INTO [JobStep] ([Entity_Key],[Job_Key],[Statement_ID],[Script_Key],[LineID],[Type],[Status],[Enabled])
                    SELECT @Entity_Key, @Job_Key, NULL, @Script_Key, ISNULL(MAX([LineID]), 0) + 1, @Type, 0, 1 FROM [JobStep] WHERE Entity_Key = @Entity_Key and Job_Key = @Job_Key;
                UPDATE [JobStep] SET [Enabled] = 1, [Status] = 0 WHERE Entity_Key = @Entity_Key and Job_Key = @Job_Key and [Type] = @Type and [Script_Key] = @Script_Key;",
                BatchList.CurrentRow.Index, ("@ScriptType", iScriptType), ("@Type", int.Parse(CtrlBtAddType)), ("@ScriptName", sName), ("@SPParameters", sParameters));
            // Closes the add-step panel through the Cancel handler.
            button2_Click(sender, e);
        }

        /// <summary>The job page is read-only for this user: the edit and save controls are disabled.</summary>
        private void ControlUIBlockUse()
        {
            // Disables saving, job add, duplicate and delete, load type, repeat, begin date and
            // the step buttons, and hides the Windows task panel.
            bSaveonly.Enabled = false;
            bAdd1.Enabled = bDuplicata.Enabled = bDelete.Enabled = false;
            fLoadType.Enabled = label34.Enabled = false;
            Repeat_task.Enabled = nRecurEvery.Enabled = dateTimePicker1.Enabled = false;
            CtrlBtRun.Enabled = CtrlBtCopy.Enabled = CtrlBtDel.Enabled = false;
            pWts.Visible = false;
        }
    }
}
