/*
 * A Windows Forms dialog that edits one CSV or text-file data source held in
 * Default.dicDataSource. On load it copies the entry's path, header flag, format, delimiter, name
 * and schema into the controls. On save it checks the folder with Default.DSCSVCheking. If the
 * check passes, one batched SQL script inserts or updates the DataSource row, and the in-memory
 * dictionary is updated to match. If the check fails, the user may still keep the settings in
 * memory only. Much of the state is shared through static members of Default (Mserror,
 * ConfirmReturn, changeDataSource, ConfigNavgate, the watchdog switch), so the order of these
 * calls matters.
 */
using EvveRo.RENBELIX.Model;
using System;
using System.Windows.Forms;

namespace EvveRo
{
    public partial class CTDataSTextCSV : Form
    {
        /// <summary>
        /// The entry being edited, read from Default.dicDataSource by key. After the first
        /// successful insert it is replaced by the newly built entry that carries the database key.
        /// </summary>
        public DSDatasource currDataSource { get; set; }

        /// <summary>
        /// Opens the entry stored under key 0. Other methods treat key 0 as a source that has not
        /// been saved yet: the header flag defaults to 1, the alias follows the path, and the
        /// change-source button stays hidden.
        /// </summary>
        public CTDataSTextCSV()
        {
            InitializeComponent();
            this.currDataSource = Default.dicDataSource[0];
        }

        /// <summary>
        /// dsKey is used as given to index Default.dicDataSource, so it has to name an existing
        /// entry before the form is shown.
        /// </summary>
        public CTDataSTextCSV(int dsKey)
        {
            InitializeComponent();
            this.currDataSource = Default.dicDataSource[dsKey];
        }

        private void bSave_Click(object sender, EventArgs e)
        {
            // Refuses an empty alias, or one that contains the default new-source name anywhere in
            // it, ignoring case. An alias that is only the untouched default name, or that default
            // plus a suffix, therefore never reaches the database.
            if (tDNS.Text.ToUpper().Contains(Default.SDataSource_NewName.ToUpper().Trim()) ||
                string.IsNullOrEmpty(tDNS.Text.Trim()))
            {
                MessageBox.Show(
                                "You need to name the Alias in a more contested way. " +
                                "\r\nThe name '" + tDNS.Text.Trim() + "' is too generic it could confuse you in the near future!",
                                this.Text.ToString(),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning,
                                MessageBoxDefaultButton.Button1);
                return;
            }

            string sDWCommit_DsSourceName = tDNS.Text.Trim();
            // SearchSameDsn gets the raw text, the form caption and the current key. A true result
            // ends the save with no further message from this method.
            if (this.currDataSource != null && Default.SearchSameDsn(tDNS.Text, this.Text, this.currDataSource.vDataSource_Key))
                return;

            /* clear path */
            FilePath.Text = FilePath.Text.ToString().Trim().Replace("%20", " ");
            // The returned connection string is read together with Default.Mserror. Only an empty
            // error plus a non-empty string counts as a usable folder; any other pair goes to
            // VerifyActionWithFileUnable.
            string strDSConnection = Default.DSCSVCheking(FilePath.Text.ToString().Trim(),
                                            Header.Checked == true ? "Yes" : "No");

            if (string.IsNullOrEmpty(Default.Mserror) &&
                !string.IsNullOrEmpty(strDSConnection))
            {
                try
                {
                    // Exceptions from the database write are caught here and shown, and the form
                    // stays open so the user can correct the input.
                    SaveDsToCsv(strDSConnection, sDWCommit_DsSourceName);
                }
                catch (Exception em)
                {
                    MessageBox.Show("The connection failed. Please check the credentials: \r\n" + em.Message,
                        this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button1);
                }
            }
            else
            {
                // Falls back to explaining the failure and offering to keep the settings without
                // writing to the database.
                VerifyActionWithFileUnable(strDSConnection, sDWCommit_DsSourceName);
                return;
            }
        }

        private void SaveDsToCsv(string sDataSource_StringConnect, string sDWCommit_DsSourceName)
        {
            // A non-empty block marker only logs and returns. Nothing is written, the dictionary
            // is not refreshed and changeDataSource keeps its value.
            if (!string.IsNullOrEmpty(Default.UserUIWDScBlockUse))
            {
                Default.DSUtilLog("These changes cannot be saved because, " + Default.UserUIWDNotificatin,
                    "", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, true);
                return;
            }

            // The in-memory entry gets the alias, or the literal text "NULL", as its schema. The
            // SQL below instead receives a quoted alias or the SQL keyword NULL.
            string sSchema = (checkBox1.Checked == true ? sDWCommit_DsSourceName.ToString() : "NULL");
            Default.DSUtilLog(Default.savepvUser_UserName + ",Source saved: " + sDWCommit_DsSourceName +
                    " - " + Default.GALVAZAActiveteName,
                "",
                Default.gAppCnstETLProdNam,
                Default.gAppCstiActionUserUICode,
                true,
                Default.gAppFlagDebugLevel_on,
                Default.gAppCnstCLActive,
                false);
            // The watchdog is switched off before the database work. Both branches of the result
            // check below switch it back on.
            Default.AsyncUICntrlUserWatchDog_Off();
            // The script stamps the session row, marks the entity as saved by the current user,
            // then upserts by key {0}. When no enabled row has that key, @DS_Key stays 0: a row is
            // inserted with TypeID 4 and SCOPE_IDENTITY is returned. Otherwise the row is updated
            // and the same key is returned. Placeholders are {1} entity, {2} name, {3} path, {4}
            // header 1/0, {5} format index, {6} delimiter and {7} schema.
            string sQuery = @"
                Declare @DS_Key int = 0; 
                UPDATE [EntityUserSession] SET[UpdatedAt] = GETDATE()  WHERE[RunID] = '" + Default.EnvrmProcessID + @"';
                UPDATE [Entity] SET [Page_Source_SavedAt] = Getdate(),[Page_Source_EditingUser] = " + Default.vUser_Key.Trim() + @",UpdatedAt = getdate() WHERE Entity_Key = {1}; 
                    SELECT @DS_Key = [DataSource_key] FROM [DataSource] where [DataSource_key] = {0} AND Enabled = 1
                    If @DS_Key = 0
                    Begin
                        INSERT INTO[DataSource]
                        ([Entity_Key], TypeDesc,[TypeID],[Enabled],[Name],[CsvFilePath],[CsvFileHeader], 
                        [CsvFileType], [CsvFileDelimiter], [Schema],CreatedAt,UpdatedAt) 
                            VALUES({1}, 'CSV', 4 , 1, '{2}','{3}',{4},{5},'{6}',{7},getdate(),getdate())
                        SELECT SCOPE_IDENTITY() AS DataSource_key
                    end
                    else
                    Begin
                        UPDATE[DataSource]
                            SET
                            [Entity_Key] = {1}, TypeDesc = 'CSV', [TypeID] = 4 ,[Enabled] = 1 ,[Name] = '{2}',
                            [CsvFilePath] = '{3}' ,[CsvFileHeader] = {4}, [CsvFileType] = {5}, [CsvFileDelimiter] = '{6}' , 
                            [Schema] = {7},UpdatedAt = getdate() where [DataSource_key] = {0} ;
                        SELECT @DS_Key AS DataSource_key
                    end";

            // The string[] binds to string.Format's params object[], so its eight elements fill
            // {0} to {7} in order. Text values pass through DSQuotMarks before they sit inside
            // quotes. A null scalar converts to 0 and lands in the failure branch.
            int renbelixKey = Convert.ToInt32(Default.MetaDataSystem_ExecuteScalar(
                    string.Format(
                    sQuery,
                    new string[]
                    {
                  this.currDataSource.vDataSource_Key.ToString(),
                  Default.vEntity_Key,
                  Default.DSQuotMarks(sDWCommit_DsSourceName),
                  Default.DSQuotMarks(FilePath.Text.ToString().Trim()),
                  (Header.Checked != false ? "1" : "0"),
                  Format.SelectedIndex.ToString(),
                  Default.DSQuotMarks(CDelimited.Text.ToString()),
                  (checkBox1.Checked == true ? "'" + Default.DSQuotMarks(sDWCommit_DsSourceName) + "'" : "NULL")
                    }
                    )
                    ));

            if (renbelixKey != 0)
            {
                // A key not yet in the dictionary means a new row, so a fresh entry is built and
                // made current. Otherwise the entry is edited in place by currDataSource's key,
                // which equals the returned key on the update path because the script echoes
                // @DS_Key.
                if (!Default.dicDataSource.ContainsKey(renbelixKey))
                {
                    DSDatasource dts = new DSDatasource
                    {
                        vDataSource_TypeID = (int)DataSource_Type.CSV,
                        vDataSource_CsvFilePath = FilePath.Text.ToString().Trim(),
                        vDataSource_CsvFileHeader = (Header.Checked != false ? 1 : 0),
                        vDataSource_CsvFileType = Format.SelectedIndex,
                        vDataSource_CsvFileDelimiter = CDelimited.Text.ToString(),
                        vDataSource_StringConnection = sDataSource_StringConnect,
                        vDataSource_Key = renbelixKey,
                        vDataSource_Name = sDWCommit_DsSourceName,
                        vDataSource_Schema = sSchema,
                        vDataSource_Alias = sDWCommit_DsSourceName
                    };

                    Default.dicDataSource.Add(renbelixKey, dts);
                    this.currDataSource = dts;
                }
                else
                {
                    DSToolkit.DSDatasourceEdit(
                        this.currDataSource.vDataSource_Key, (dtsAux) =>
                        {
                            dtsAux.vDataSource_CsvFilePath = FilePath.Text.ToString().Trim();
                            dtsAux.vDataSource_CsvFileHeader = (Header.Checked != false ? 1 : 0);
                            dtsAux.vDataSource_CsvFileType = Format.SelectedIndex;
                            dtsAux.vDataSource_CsvFileDelimiter = CDelimited.Text.ToString();
                            dtsAux.vDataSource_StringConnection = sDataSource_StringConnect;
                            dtsAux.vDataSource_TypeID = (int)DataSource_Type.CSV;
                            dtsAux.vDataSource_Name = sDWCommit_DsSourceName;
                            dtsAux.vDataSource_Schema = sSchema;
                            dtsAux.vDataSource_Alias = sDWCommit_DsSourceName;
                        });
                }

                // bSaveN_Click sets this back to false after SaveDsToCsv returns.
                Default.ConfirmReturn = true;

                // Reads Entity.UpdatedAt back only while it still equals Page_Source_SavedAt and
                // the editing user is the current user. That holds when no other change followed
                // this save's UPDATE. Style 126 with 'T' replaced gives the "yyyy-mm-dd
                // hh:mi:ss.mmm" shape.
                if (!string.IsNullOrEmpty(Default.vEntity_Key))
                {
                    string sUpdateTMP = null;
                    sUpdateTMP = Default.MetaDataSystem_ExecuteScalar_String(@"
                SELECT Top 1 Replace(convert(char(23), [UpdatedAt], 126), 'T', ' ') as UpdatedAt 
                    FROM Entity 
                        WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = " +
                             Default.vEntity_Key + @" AND 
                            Page_Source_SavedAt = UpdatedAt AND [Page_Source_EditingUser] = " +
                             Default.vUser_Key.Trim(), true);

                    // Null means no row matched, so both cached timestamps keep their earlier
                    // values.
                    if (sUpdateTMP != null)
                    {
                        Default.vEntity_UpdatedAt = Default.vEntity_Source_SavedAt = sUpdateTMP;
                    }
                }

                Default.AsyncUICntrlUserWatchDog_On();
                this.Close();
            }
            else
            {
                // A zero key means the write was not confirmed. The form stays open with a
                // warning.
                Default.AsyncUICntrlUserWatchDog_On();
                MessageBox.Show("The connection failed. Please check the credentials", this.Text.ToString(),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }

            // Also runs after Close in the success path. It reloads the dictionary around the
            // current key, or 0 when there is no entry, then clears any pending data-source
            // change.
            Default.FillDictionaryDatasource(this.currDataSource == null ? 0 : this.currDataSource.vDataSource_Key);
            Default.changeDataSource = -1;
        }

        /// <summary>
        /// Makes sure Mserror holds a message, shows it, then asks whether to keep the settings.
        /// Keeping them edits only the in-memory entry, with no SQL here. On Yes the entity commit
        /// runs and the form closes; on No the form stays open.
        /// </summary>
        private void VerifyActionWithFileUnable(string sDataSource_StringConnect, string sDWCommit_DsSourceName)
        {
            if (string.IsNullOrEmpty(Default.Mserror))
                Default.Mserror = "Unable to connect to this file check the file name or format and try again.";

            // Messages that mention "accessdatabaseengine" are shown as they are, without the
            // folder path added.
            if (Default.Mserror.ToLower().Contains("accessdatabaseengine"))
            {

                MessageBox.Show(Default.Mserror, this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1);
            }
            else
            {
                MessageBox.Show("The connection failed. Check the text files in this directory: \r\n'"
                    + FilePath.Text.ToString().Trim() + "'\r\n" + Default.Mserror, this.Text.ToString(),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }

            if (MessageBox.Show("Do you still want to save the settings for later use?", this.Text.ToString(),
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                // Unlike SaveDsToCsv, this edit leaves the schema and type ID of the entry
                // untouched.
                DSToolkit.DSDatasourceEdit(
                        this.currDataSource.vDataSource_Key, (dtsAux) =>
                        {
                            dtsAux.vDataSource_StringConnection = sDataSource_StringConnect;
                            dtsAux.vDataSource_CsvFilePath = FilePath.Text.ToString().Trim();
                            dtsAux.vDataSource_CsvFileHeader = (Header.Checked != false ? 1 : 0);
                            dtsAux.vDataSource_CsvFileType = Format.SelectedIndex;
                            dtsAux.vDataSource_CsvFileDelimiter = CDelimited.Text.ToString();
                            dtsAux.vDataSource_Alias = dtsAux.vDataSource_Name = sDWCommit_DsSourceName;
                        });

                // User_Lock is called only when locked mode is on, because of short-circuiting. If
                // the lock is refused, or the mode was off, locked mode is cleared.
                if (Default.gAppFlagLockedmode &&
                    Default.User_Lock(Default.vEntity_Key, Default.gAppFlagLockAtivate))
                {
                    Default.DSDWCommitEntityFull(0);
                }
                else
                {
                    Default.gAppFlagLockedmode = false;
                }

                this.Close();
            }
        }

        /// <summary>
        /// When another source was queued for a change, CopyNoPK is called on it with the current
        /// entry and the queue is emptied before closing.
        /// </summary>
        private void bCancel_Click(object sender, EventArgs e)
        {
            if (Default.dataSourceToChange != null)
            {
                Default.dataSourceToChange.CopyNoPK(this.currDataSource);
                Default.dataSourceToChange = null;
            }
            this.Close();
        }

        /// <summary>
        /// gAppFlagLockAtivate is false while the controls are filled and is set to true at the
        /// end. Setting FilePath.Text fires FilePath_TextChanged, which rewrites the alias for a
        /// new source. The stored name written to tDNS afterwards replaces that alias.
        /// </summary>
        private void DataText_Load_1(object sender, EventArgs e)
        {
            Default.gAppFlagLockAtivate = false;
            FilePath.Text = this.currDataSource.vDataSource_CsvFilePath.ToString().Trim();

            // For a new source, the stored header flag is set to 1 before the checkbox is filled
            // in the next step.
            if (this.currDataSource.vDataSource_Key == 0)
                DSToolkit.DSDatasourceEdit(this.currDataSource.vDataSource_Key, (dtsAux) =>
                {
                    dtsAux.vDataSource_CsvFileHeader = 1;
                });

            Header.Checked = (this.currDataSource.vDataSource_CsvFileHeader == 1 ? true : false);
            tDNS.Text = this.currDataSource.vDataSource_Name.ToString().Trim();

            // The schema checkbox is usable only when the multi-tenant flag is missing or not "1".
            // When it is disabled, its checked state keeps its designer value.
            checkBox1.Enabled = Default.vDataWarehouse_MultiTenant == null
                || Default.vDataWarehouse_MultiTenant.ToString().Trim() != "1";
            if (checkBox1.Enabled)
            {
                try
                {
                    checkBox1.Checked =
                            !string.IsNullOrEmpty(this.currDataSource.vDataSource_Schema) ? true : false;
                }
                catch (Exception)
                {
                    checkBox1.Checked = false;
                }
            }

            // DropDownList limits Format to its listed items. The index assigned below has to be
            // -1 or within the item range. Setting SelectedIndex in code does not raise
            // SelectionChangeCommitted, so the delimiter controls keep their current enabled
            // state.
            Format.DropDownStyle = ComboBoxStyle.DropDownList;

            CDelimited.Refresh();


            Format.SelectedIndex = this.currDataSource.vDataSource_CsvFileType;
            CDelimited.Text = this.currDataSource.vDataSource_CsvFileDelimiter.ToString().Trim();
            lResale.Text = Default.sInterface_footnote.ToString().Trim();

            // Install configuration mode swaps in the wizard buttons. BSkip takes BConnsct's old
            // place before BConnsct itself moves onto bSave's place, so this order keeps the two
            // from overlapping.
            if (Default.gAppFlagInstall_Config_Mode)
            {
                bSaveN.Visible = true;
                BConnsct.Visible = true;
                BSkip.Visible = true;
                BSkip.Location = BConnsct.Location;
                bSaveN.Location = bCancel.Location;
                BConnsct.Location = bSave.Location;
                bCancel.Visible = false;
                bSave.Visible = false;
                bCancel.Visible = false;

                FTitle.Visible = false;
                FTitle2.Visible = true;
                FTitle3.Visible = true;
                FTitle3.Text = "Connect to your " + Default.vEntity_SourceSystem.ToString();
                FTitle3.Location = new System.Drawing.Point(0, 22);
            }

            changeDsButton1.RemoveCurrentDSoption();
            // The change-source button shows only when no change is pending and the entry is
            // already saved. This is checked before changeDataSource is reset below.
            changeDsButton1.Visible = Default.changeDataSource < 0
                && this.currDataSource.vDataSource_Key != 0;

            agentConfigButton1.CurrentDatasourceKey = this.currDataSource.vDataSource_Key;

            Default.changeDataSource = -1;
            Default.ConfigNavgate = 0;
            Default.gAppFlagLockAtivate = true;
        }

        /// <summary>
        /// Cancelling the folder picker clears the path. For a new source, that also clears the
        /// alias through FilePath_TextChanged.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog fb = new FolderBrowserDialog())
            {
                fb.Description = "Select the folder containing the text files according to the selected configuration.\r\nText Files (*.csv, *.txt)";

                if (!string.IsNullOrEmpty(FilePath.Text.ToString()))
                    fb.SelectedPath = FilePath.Text.ToString();

                if (fb.ShowDialog() == DialogResult.OK)
                {
                    FilePath.Text = fb.SelectedPath;
                }
                else
                {
                    FilePath.Text = string.Empty;
                }
            }
        }

        private void Format_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // Only format index 0 uses a custom delimiter, so the delimiter controls are enabled
            // just for it.
            if (Format.SelectedIndex == 0)
            {
                CDelimited.Enabled = true;
                TDelimited.Enabled = true;
            }
            else
            {
                CDelimited.Enabled = false;
                TDelimited.Enabled = false;
            }
        }

        private void BSkip_Click(object sender, EventArgs e)
        {
            // Moves the wizard on with ConfigNavgate 2 and closes without saving.
            Default.ConfigNavgate = 2;
            Close();
        }

        /// <summary>
        /// Runs the normal save and learns whether it closed the form by watching FormClosing for a
        /// close that was not cancelled. ConfigNavgate is already 2 when that close happens. When
        /// the save did not close the form, the previous navigation value is restored, so a failed
        /// save does not move the wizard forward.
        /// </summary>
        private void BConnsct_Click(object sender, EventArgs e)
        {
            var prevNavgate = Default.ConfigNavgate;
            Default.ConfigNavgate = 2;
            bool closing = false;
            FormClosingEventHandler onClosing = (s, a) => closing = !a.Cancel;
            FormClosing += onClosing;
            bSave_Click(sender, e);
            FormClosing -= onClosing;
            if (closing)
                Close();
            else
                Default.ConfigNavgate = prevNavgate;
        }

        private void bSaveN_Click(object sender, EventArgs e)
        {
            if (tDNS.Text.ToUpper().Contains(Default.SDataSource_NewName.ToUpper().Trim()) ||
                string.IsNullOrEmpty(tDNS.Text.Trim()))
            {
                MessageBox.Show(
                                "You need to name the Alias in a more contested way. " +
                                "\r\nThe name '" + tDNS.Text.Trim()
                                + "' is too generic it could confuse you in the near future!",
                                this.Text.ToString(),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning,
                                MessageBoxDefaultButton.Button1);
                return;
            }

            string sDWCommit_DsSourceName = tDNS.Text.Trim();
            if (this.currDataSource != null && Default.SearchSameDsn(tDNS.Text, this.Text, this.currDataSource.vDataSource_Key))
                return;

            /* clear path */
            FilePath.Text = FilePath.Text.ToString().Trim().Replace("%20", " ");
            string strDSConnection = Default.DSCSVCheking(FilePath.Text.ToString().Trim(),
                                            Header.Checked == true ? "Yes" : "No");

            if (string.IsNullOrEmpty(Default.Mserror) &&
                !string.IsNullOrEmpty(strDSConnection))
            {
                try
                {
                    SaveDsToCsv(strDSConnection, sDWCommit_DsSourceName);
                    // These resets run whenever SaveDsToCsv returns without throwing. That
                    // includes a blocked user or a zero key, where the form stays open.
                    Default.ConfirmReturn = false;
                    Default.changeDataSource = -1;
                }
                catch (Exception em)
                {
                    MessageBox.Show("The connection failed. Please check the credentials: \r\n" + em.Message,
                        this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button1);
                }
            }
            else
            {
                VerifyActionWithFileUnable(strDSConnection, sDWCommit_DsSourceName);
                return;
            }
        }

        /// <summary>
        /// Builds an alias from the path for a new source. For each separator, one trailing
        /// separator is dropped and the last segment is kept; then the extension is cut. For
        /// example, "C:\data\q1.sales.csv" becomes "q1.sales.csv", then "q1.sales". A second dot
        /// keeps only the part after it, giving "sales".
        /// </summary>
        private void FilePath_TextChanged(object sender, EventArgs e)
        {
            /* create a alias for the new DS*/
            if (this.currDataSource.vDataSource_Key == 0)
            {
                tDNS.Text = FilePath.Text.Trim().ToString().Trim().Replace("%20", " "); //last segment

                if (tDNS.Text.Trim().EndsWith("/"))
                {
                    tDNS.Text = tDNS.Text.Substring(0, tDNS.Text.Length - 1);
                }
                if (tDNS.Text.Trim().Contains("/"))
                {
                    tDNS.Text = tDNS.Text.Substring(tDNS.Text.LastIndexOf("/") + 1);
                }
                if (tDNS.Text.Trim().EndsWith("\\"))
                {
                    tDNS.Text = tDNS.Text.Substring(0, tDNS.Text.Length - 1);
                }
                if (tDNS.Text.Trim().Contains("\\"))
                {
                    tDNS.Text = tDNS.Text.Substring(tDNS.Text.LastIndexOf("\\") + 1);
                }

                //last dot
                if (tDNS.Text.Trim().Contains("."))
                {
                    tDNS.Text = tDNS.Text.Substring(0, tDNS.Text.LastIndexOf("."));
                }
                if (tDNS.Text.Trim().Contains("."))
                {
                    tDNS.Text = tDNS.Text.Substring(tDNS.Text.LastIndexOf(".") + 1);
                }
            }
        }

        private void bhelp_Click(object sender, EventArgs e)
        {
            // Opens the help page through the shell's default handler.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://kb.vendor.example/etl-for-csv-and-text-files"));
        }

        private void tDNS_TextChanged(object sender, EventArgs e)
        {
            // Compares the upper-cased alias with the reserved name. A match shows the notice and
            // disables both save buttons; any other text enables them again. Each keystroke that
            // still leaves a match shows the notice again.
            if (tDNS.Text.ToUpper().Equals(Default.EnvrmDSDWNam))
            {
                MessageBox.Show(Default.EnvrmDSDWNam + " Alias is a reserved word, please choice another one.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                EnableDisableButtons();
            }
            else
            {
                EnableDisableButtons(true);
            }
        }

        /// <summary>
        /// Called without an argument, this disables both save buttons.
        /// </summary>
        void EnableDisableButtons(bool _enabled = false)
        {
            this.bSaveN.Enabled = _enabled;
            this.bSave.Enabled = _enabled;
        }
    }
}
