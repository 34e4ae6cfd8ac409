/*
 * Implements a Windows Forms dialog that edits one Excel data source, the entry of
 * Default.dicDataSource chosen by key. On load it copies that entry into the controls, and in
 * install-config mode it swaps in a wizard button set. Connect validates the alias, asks
 * Default.DSExcelCheking for a connection string, then calls SaveDstoExcel. That method writes the
 * record with one SQL batch that inserts or updates by key, then refreshes the in-memory entry.
 * Save skips the check and stores the trimmed path as the connection string. Results reach callers
 * through dsSaved and the shared globals ConfigNavgate, changeDataSource and ConfirmReturn.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;

namespace EvveRo
{
    public class CTDataSExcel : System.Windows.Forms.Form
    {

        #region [---- Program section ----]

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lusername;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.TextBox FilePath;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label FTitle;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button bSave;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lResale;
        private ComboBox Version;
        private CheckBox Header;
        private Button button1;
        private Button BConnsct;
        private Button BSkip;
        private Label FTitle3;
        private Label FTitle2;
        private Button bSaveN;
        private CheckBox checkBox1;
        private Label label2;
        private TextBox tDNS;
        private Button bhelp;
        /// <summary>
        /// Set to true only by the two successful save paths: SaveDstoExcel after a non-zero key,
        /// and the save-anyway branch. BConnsct_Click clears it before saving and reads it
        /// afterwards to decide whether the form closes.
        /// </summary>
        private bool dsSaved;

        /// <summary>
        /// Comes from dicDataSource in the constructors. SaveDstoExcel replaces it with a new
        /// object when the batch returns a key not yet in the dictionary.
        /// </summary>
        public EvveRo.RENBELIX.Model.DSDatasource currDataSource
        {
            get;
            set;
        }

        /// <summary>
        /// Edits the entry with key 0. FilePath_TextChanged derives the alias from the file name
        /// only for key 0, and the SQL batch inserts when no enabled row has the key.
        /// </summary>
        public CTDataSExcel()
        {
            InitializeComponent();
            currDataSource = global::EvveRo.Default.dicDataSource[0];
        }

        /// <summary>
        /// dsKey must already be a key of dicDataSource.
        /// </summary>
        public CTDataSExcel(int dsKey)
        {
            InitializeComponent();
            currDataSource = global::EvveRo.Default.dicDataSource[dsKey];
        }
        #endregion

        #region [--- DataSource Form initialization ---]
        private void DataExcel_Load_1(object sender, EventArgs e)
        {
            Default.gAppFlagLockAtivate = false;
            Version.SelectedIndex = currDataSource.vDataSource_ExcelFileVersion;
            FilePath.Text = currDataSource.vDataSource_ExcelFilePath.ToString().Trim();
            currDataSource.vDataSource_FileHeader = 1;

            // The schema option is enabled only when the multi-tenant setting is null or, once
            // trimmed, is anything other than "1".
            checkBox1.Enabled = Default.vDataWarehouse_MultiTenant == null || Default.vDataWarehouse_MultiTenant
               .ToString().Trim() != "1";
            if (checkBox1.Enabled)
            {
                try
                {
                    // Checked when a schema is stored; any exception while reading it leaves the
                    // box unchecked.
                    checkBox1.Checked = !string.IsNullOrEmpty(currDataSource.vDataSource_Schema);
                }
                catch (Exception)
                {
                    checkBox1.Checked = false;
                }
            }

            Header.Checked = (currDataSource.vDataSource_FileHeader == 1);

            lResale.Text = global::EvveRo.Default.sInterface_footnote.ToString().Trim();
            tDNS.Text = currDataSource.vDataSource_Name.ToString().Trim();

            // In install-config mode BConnsct takes bSave's spot and bSaveN takes bCancel's spot,
            // and the alternate titles replace FTitle.
            if (Default.gAppFlagInstall_Config_Mode == true)
            {
                BConnsct.Visible = true;
                BSkip.Visible = true;
                bSaveN.Visible = true;

                bSaveN.Location = bCancel.Location;
                BConnsct.Location = bSave.Location;
                bCancel.Visible = false;
                bSave.Visible = false;
                FTitle.Visible = false;
                FTitle2.Visible = true;
                FTitle3.Visible = true;
                FTitle3.Text = "Connect to your " + Default.vEntity_SourceSystem.ToString();
                FTitle3.Location = new Point(0, 22);
            }

            changeDsButton1.RemoveCurrentDSoption();
            // The change-source button appears only when no change is pending (changeDataSource
            // below 0) and the record is not key 0. The two resets after it give later handlers a
            // clean starting state.
            changeDsButton1.Visible = (Default.changeDataSource < 0) && (currDataSource.vDataSource_Key != 0);
            agentConfigButton1.CurrentDatasourceKey = currDataSource.vDataSource_Key;
            Default.changeDataSource = -1;
            Default.ConfigNavgate = 0;
            Default.gAppFlagLockAtivate = true;
        }
        #endregion

        #region [---- Botton events ---]
        /// <summary>
        /// The path on success is: validate the alias, build the connection string, save, reload
        /// the dictionary entry, then mark the status. A failed connection check goes to
        /// VerifyActionWithFileUnable instead.
        /// </summary>
        private void bSave_Click(object sender, EventArgs e)
        {
            // An empty alias, or one containing the placeholder new-source name in any letter
            // case, is refused before anything is saved.
            if (tDNS.Text.ToUpper().Contains(Default.SDataSource_NewName.ToUpper().Trim()) ||
                string.IsNullOrEmpty(tDNS.Text.Trim()))
            {
                MessageBox.Show("You need to name the Alias in a more contested way. " +
                "\r\nThe name '" + tDNS.Text.Trim() + "' is too generic it could confuse you in the near future!",
                this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            else if (currDataSource != null && Default.SearchSameDsn(tDNS.Text, Text, currDataSource.vDataSource_Key)) return;
            // URL-encoded spaces are decoded, so "My%20Book.xlsx" becomes "My Book.xlsx" before
            // the check and the save.
            FilePath.Text = FilePath.Text.ToString().Trim().Replace("%20", " ");
            // Success is judged by two things together: Default.Mserror is empty and the returned
            // string is not empty.
            string sDataSource_StringConnect =
                 Default.DSExcelCheking(FilePath.Text.ToString().Trim(), Header.Checked ? "Yes" : "No", "1");
            if (string.IsNullOrEmpty(Default.Mserror) && !string.IsNullOrEmpty(sDataSource_StringConnect))
            {
                try
                {

                    SaveDstoExcel(sDataSource_StringConnect);
                    Default.FillDictionaryDatasource((currDataSource == null) ? 0 : currDataSource.vDataSource_Key);
                    Default.ConfirmReturn = true;
                    Default.changeDataSource = -1;
                    // Any exception from the save or the reload skips this line and lands in the
                    // catch, which marks the source Unavailable.
                    currDataSource.vDataSource_Status = RENBELIX.Model.DataSourceStatus.Connected;

                }
                catch (Exception err)
                {
                    currDataSource.vDataSource_Status = RENBELIX.Model.DataSourceStatus.Unavailable;
                    MessageBox.Show("The connection failed. Please check the credentials: \r\n" + err.Message,
                        this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                VerifyActionWithFileUnable(sDataSource_StringConnect);
                return;
            }
        }

        /// <summary>
        /// Shows the connection error, falling back to a generic message when Mserror is empty.
        /// Messages mentioning the access database engine are shown bare, while others are wrapped
        /// with the file path. The user can then store the settings without a working connection.
        /// </summary>
        private void VerifyActionWithFileUnable(string sDataSource_StringConnect)
        {

            if (string.IsNullOrEmpty(Default.Mserror))
                Default.Mserror = "Unable to connect to this file check the file name or format and try again.";
            if (Default.Mserror.ToLower().Contains("accessdatabaseengine"))
                MessageBox.Show(Default.Mserror, this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            else
                MessageBox.Show("The connection failed. Please check the MS Excel File: " +
                    "\r\n'" + FilePath.Text.ToString().Trim()
                    + "'\r\n" + Default.Mserror,
                    this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning);

            if (MessageBox.Show("Do you still want to save the settings for later use?",
                        this.Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Stores only the connection string, version index, path and header flag through
                // DSDatasourceEdit for the current key; this branch runs no SQL batch of its own.
                RENBELIX.Model.DSToolkit.DSDatasourceEdit(currDataSource.vDataSource_Key, dtsAux =>
                {
                    dtsAux.vDataSource_StringConnection = sDataSource_StringConnect;
                    dtsAux.vDataSource_ExcelFileVersion = Version.SelectedIndex;
                    dtsAux.vDataSource_ExcelFilePath = FilePath.Text.ToString().Trim();
                    dtsAux.vDataSource_FileHeader = Header.Checked ? 1 : 0;
                });

                // A full entity commit runs only in locked mode and when User_Lock succeeds;
                // otherwise locked mode is switched off.
                if (global::EvveRo.Default.gAppFlagLockedmode && 
                    Default.User_Lock(global::EvveRo.Default.vEntity_Key, Default.gAppFlagLockAtivate))
                    Default.DSDWCommitEntityFull(0);
                else global::EvveRo.Default.gAppFlagLockedmode = false;
                dsSaved = true;
                Close();
            }
        }

        /// <summary>
        /// Writes the source to the metadata database, then syncs dicDataSource. It closes the form
        /// only when the batch returns a non-zero key.
        /// </summary>
        private void SaveDstoExcel(string sDataSource_StringConnect)
        {
            string dsName = tDNS.Text.Trim();
            // The two schema values differ by target. For alias Sales with the box checked, the
            // dictionary gets Sales and the SQL gets 'Sales' (escaped by DSQuotMarks). Unchecked,
            // the dictionary gets the text "NULL" and the SQL gets an unquoted NULL, so the column
            // is set to SQL NULL.
            string dsSchema = checkBox1.Checked ? dsName.ToString() : "NULL";
            string sqlSchema = checkBox1.Checked ? "'" + Default.DSQuotMarks(dsName) + "'" : "NULL";

                // When a block message is present, the change is only logged and nothing is
                // written. dsSaved stays false, so BConnsct_Click keeps the form open.
                if (!String.IsNullOrEmpty(Default.UserUIWDScBlockUse))
                {
                    Default.DSUtilLog
                ("These changes cannot be saved because, " + Default.UserUIWDNotificatin, "",
                global::EvveRo.Default.gAppCnstETLProdNam, 0, false,
                global::EvveRo.Default.gAppFlagDebugLevel_on, global::EvveRo.Default.gAppCnstCLActive
                , true);
                return;
            }
            // Log --
            Default.DSUtilLog
                (Default.savepvUser_UserName + ",Source saved: " + dsName + " - " + Default.GALVAZAActiveteName, "",
                global::EvveRo.Default.gAppCnstETLProdNam, Default.gAppCstiActionUserUICode, true,
                global::EvveRo.Default.gAppFlagDebugLevel_on, global::EvveRo.Default.gAppCnstCLActive
                , false);

            // The watchdog is paused during the database work; both branches after the query turn
            // it back on.
            Default.AsyncUICntrlUserWatchDog_Off();
            // The batch touches the session row and the entity's saved-at and editor columns. It
            // then inserts when no enabled DataSource row has key {0}, or updates that row
            // otherwise. The placeholders are {1} entity key, {2} name, {3} path, {4} version
            // index, {5} header 1/0 and {6} the schema literal. It selects either SCOPE_IDENTITY()
            // or the existing key.
            string sSQLCall = @"
                Declare @DS_Key int = 0; 
                UPDATE [EntityUserSession] SET[UpdatedAt] = GETDATE()  WHERE[RunID] = '" + Default.EnvrmProcessID + @"';
                UPDATE [Entity] SET [Page_Source_SavedAt] = Getdate(),[Page_Source_EditingUser] = " +
                                Default.vUser_Key.Trim() + @",UpdatedAt = getdate() WHERE Entity_Key = {1};
                SELECT @DS_Key = [DataSource_Key] FROM [DataSource] where [DataSource_Key] = {0} AND Enabled = 1
                If @DS_Key = 0
                Begin
                  INSERT INTO[DataSource]
                    ([Entity_Key], TypeDesc,[TypeID],[Enabled],[Name],[ExcelFilePath],[ExcelFileVersion], 
                     [FileHeader], [Schema],CreatedAt,UpdatedAt) 
                         VALUES({1},'MS Excel', 3 , 1, '{2}','{3}',{4},{5},{6},getdate(),getdate())
                   SELECT SCOPE_IDENTITY() AS DataSource_Key
                end
                else
                Begin
                    UPDATE[DataSource]
                      SET
                        [Entity_Key] = {1}, TypeDesc = 'MS Excel',[TypeID] = 3 ,[Enabled] = 1 ,[Name] = '{2}',
                        [ExcelFilePath] = '{3}', [ExcelFileVersion] = {4}, [FileHeader] = {5}, 
                        [Schema] = {6},UpdatedAt = getdate() where [DataSource_Key] = {0} ;
                    SELECT @DS_Key AS DataSource_Key
                end";
            // A key of 0, including a null result converted by Convert.ToInt32, is treated as a
            // failed save.
            int dsKey = Convert.ToInt32(Default.MetaDataSystem_ExecuteScalar(String.Format(sSQLCall, currDataSource.vDataSource_Key.ToString(), Default.vEntity_Key,
                Default.DSQuotMarks(dsName), Default.DSQuotMarks(FilePath.Text.ToString().Trim()),
                Version.SelectedIndex, Header.Checked ? 1 : 0, sqlSchema)));
            if (dsKey != 0)
            {
                // A new key gets a fresh object that is added to the dictionary and becomes
                // currDataSource. For an existing key, currDataSource is updated in place, which
                // for an update is the object the constructor took from the dictionary.
                if (!Default.dicDataSource.ContainsKey(dsKey))
                {

                    EvveRo.RENBELIX.Model.DSDatasource dtsAux = new EvveRo.RENBELIX.Model.DSDatasource()
                    {
                        vDataSource_TypeID = (int)RENBELIX.Model.DataSource_Type.EXCEL,
                        vDataSource_ExcelFilePath = FilePath.Text.ToString().Trim(),
                        vDataSource_ExcelFileVersion = Version.SelectedIndex,
                        vDataSource_StringConnection = sDataSource_StringConnect,
                        vDataSource_FileHeader = Header.Checked ? 1 : 0,
                        vDataSource_Key = dsKey,
                        vDataSource_Name = dsName,
                        vDataSource_Schema = dsSchema,
                        vDataSource_Alias = dsName
                    };
                    Default.dicDataSource.Add(dtsAux.vDataSource_Key, dtsAux);
                    this.currDataSource = dtsAux;
                }
                else
                {
                    currDataSource.vDataSource_TypeID = (int)RENBELIX.Model.DataSource_Type.EXCEL;
                    currDataSource.vDataSource_ExcelFilePath = FilePath.Text.ToString().Trim();
                    currDataSource.vDataSource_ExcelFileVersion = Version.SelectedIndex;
                    currDataSource.vDataSource_StringConnection = sDataSource_StringConnect;
                    currDataSource.vDataSource_FileHeader = Header.Checked ? 1 : 0;
                    currDataSource.vDataSource_Name = dsName;
                    currDataSource.vDataSource_Schema = dsSchema;
                    currDataSource.vDataSource_Alias = dsName;
                }
                Default.ConfirmReturn = true;

                // -- Confirm DW consistency --
                if (!String.IsNullOrEmpty(global::EvveRo.Default.vEntity_Key))
                {
                    // The row matches only while Page_Source_SavedAt still equals UpdatedAt and
                    // this user is the editor, meaning nothing changed the entity after this
                    // batch. Style 126 yields an ISO timestamp whose 'T' is replaced by a space,
                    // and that value is copied to both globals.
                    string updatedAt = Default.MetaDataSystem_ExecuteScalar_String(@"
                SELECT Top 1 Replace(convert(char(23), [UpdatedAt], 126), 'T', ' ') as UpdatedAt 
                    FROM Entity 
                        WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = " + Default.vEntity_Key
                    + " AND " +
                    "Page_Source_SavedAt = UpdatedAt AND [Page_Source_EditingUser] = " + global::EvveRo.Default.vUser_Key.Trim(), true);
                    if (updatedAt != null)
                        global::EvveRo.Default.vEntity_UpdatedAt = global::EvveRo.Default.vEntity_Source_SavedAt = updatedAt;
                }
                Default.AsyncUICntrlUserWatchDog_On();
                dsSaved = true;
                Close();
            }
            else
            {
                // With key 0 the form stays open and shows a generic failure.
                Default.AsyncUICntrlUserWatchDog_On();
                MessageBox.Show("The connection failed. Please check the credentials",
                    this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
       
        /// <summary>
        /// When a pending change target exists, currDataSource is passed to its CopyNoPK and the
        /// pending reference is cleared before closing.
        /// </summary>
        private void bCancel_Click(object sender, EventArgs e)
        {
            if (Default.dataSourceToChange != null)
            {
                Default.dataSourceToChange.CopyNoPK(currDataSource);
                Default.dataSourceToChange = null;
            }
            this.Close();
        }

        /// <summary>
        /// Picking a file sets FilePath.Text, which fires FilePath_TextChanged and can rename the
        /// alias.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openFileDialog1 = new OpenFileDialog())
            {
                openFileDialog1.Filter = "Excel Files (*.xls, *.xlsx,*.xlsm, *.xlsxb)|*.xls;*.xlsx;*.xlsm;*.xlsxb";
                openFileDialog1.FilterIndex = 2;
                openFileDialog1.RestoreDirectory = true;

                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    //Get the path of specified file
                    FilePath.Text = openFileDialog1.FileName;
                }
            }
        }
        /// <summary>
        /// Leaves without saving and sets ConfigNavgate to 2 for the caller.
        /// </summary>
        private void BSkip_Click(object sender, EventArgs e)
        {
            Default.ConfigNavgate = 2;
            this.Close();
        }

        /// <summary>
        /// Reuses bSave_Click and checks dsSaved afterwards. The button carries DialogResult.OK, so
        /// resetting the form's DialogResult to None keeps the form open on failure. ConfigNavgate
        /// is restored to its earlier value in that case.
        /// </summary>
        private void BConnsct_Click(object sender, EventArgs e)
        {
            var navPrev = Default.ConfigNavgate;
            Default.ConfigNavgate = 2;
            dsSaved = false;
            bSave_Click(sender, e);
            if (!dsSaved)
            {
                Default.ConfigNavgate = navPrev;
                this.DialogResult = DialogResult.None;
                return;
            }
            this.Close();
        }

        /// <summary>
        /// Uses the same alias checks as bSave_Click but skips the connection check: the trimmed
        /// path is saved as the connection string, the status becomes None, and ConfirmReturn is
        /// set false.
        /// </summary>
        private void bSaveN_Click(object sender, EventArgs e)
        {
            if (tDNS.Text.ToUpper().Contains(Default.SDataSource_NewName.ToUpper().Trim()) ||
                string.IsNullOrEmpty(tDNS.Text.Trim()))
            {
                MessageBox.Show("You need to name the Alias in a more contested way. " +
                "\r\nThe name '" + tDNS.Text.Trim() + "' is too generic it could confuse you in the near future!",
                this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            else if (currDataSource != null && Default.SearchSameDsn(tDNS.Text, Text, currDataSource.vDataSource_Key)) return;

            FilePath.Text = FilePath.Text.ToString().Trim().Replace("%20", " ");
            string sDataSource_StringConnect = FilePath.Text.ToString().Trim();
            try
            {
                currDataSource.vDataSource_Status = RENBELIX.Model.DataSourceStatus.None;
                SaveDstoExcel(sDataSource_StringConnect);
                Default.ConfirmReturn = false;
                Default.changeDataSource = -1;
            }

            catch (Exception err)
            {
                MessageBox.Show("The connection failed. Please check the credentials: \r\n" + err.Message,
                    this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        #endregion

        /// <summary>
        /// For a new source (key 0) the alias is derived from the path. Trailing separators are
        /// stripped first, then everything up to the last separator is removed, then the part after
        /// the last dot. Examples: "C:\Data\Sales.xlsx" gives "Sales", "C:\Data\" gives "Data", and
        /// "C:\Data\Q1.Sales.xlsx" gives "Q1.Sales" and then "Sales".
        /// </summary>
        private void FilePath_TextChanged(object sender, EventArgs e)
        {
            if (currDataSource.vDataSource_Key == 0)
            {
                tDNS.Text = FilePath.Text.Trim().ToString().Trim().Replace("%20", " ");
                if (tDNS.Text.Trim().EndsWith("/")) tDNS.Text = tDNS.Text.Substring(0, tDNS.Text.Length - 1);
                if (tDNS.Text.Trim().Contains("/")) tDNS.Text = tDNS.Text.Substring(tDNS.Text.LastIndexOf("/") + 1);
                if (tDNS.Text.Trim().EndsWith("\\")) tDNS.Text = tDNS.Text.Substring(0, tDNS.Text.Length - 1);
                if (tDNS.Text.Trim().Contains("\\")) tDNS.Text = tDNS.Text.Substring(tDNS.Text.LastIndexOf("\\") + 1);
                if (tDNS.Text.Trim().Contains(".")) tDNS.Text = tDNS.Text.Substring(0, tDNS.Text.LastIndexOf("."));
                if (tDNS.Text.Trim().Contains(".")) tDNS.Text = tDNS.Text.Substring(tDNS.Text.LastIndexOf(".") + 1);
            }
        }

        /// <summary>
        /// Launches the help page address as a new process.
        /// </summary>
        private void bhelp_Click(object sender, EventArgs e)
        {
            Process sRefresh = new Process();
            sRefresh.StartInfo = new ProcessStartInfo("https://kb.pelvotor.com/ds/etl-for-ms-excel");
            sRefresh.Start();
        }

        /// <summary>
        /// Only the alias is upper-cased, so a match happens only when EnvrmDSDWNam is all upper
        /// case. This also fires during load when the stored name is assigned.
        /// </summary>
        private void tDNS_TextChanged(object sender, EventArgs e)
        {
            if (tDNS.Text.ToUpper().Equals(Default.EnvrmDSDWNam))
            {
                MessageBox.Show(Default.EnvrmDSDWNam + " Alias is a reserved word, please choice another one.",
                    "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                EnableDisableButtons(false);
                return;
            }
            EnableDisableButtons(true);

        }

        /// <summary>
        /// The default false means a call without an argument disables both save buttons.
        /// </summary>
        private void EnableDisableButtons(bool _enabled = false)
        {
            bSaveN.Enabled = _enabled;
            bSave.Enabled = _enabled;
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        private RENBELIX.CustomControls.ChangeDsButton changeDsButton1;
        private RENBELIX.CustomControls.AgentConfigButton agentConfigButton1;

        /// <summary>
        /// Designer layout. Header starts checked and disabled, Version and its label are hidden,
        /// and bSave, BConnsct and bSaveN carry DialogResult.OK.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EvveRo.CTDataSExcel));
            this.lusername = new System.Windows.Forms.Label();
            this.bCancel = new System.Windows.Forms.Button();
            this.FilePath = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.FTitle = new System.Windows.Forms.Label();
            this.bSave = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lResale = new System.Windows.Forms.Label();
            this.Version = new System.Windows.Forms.ComboBox();
            this.Header = new System.Windows.Forms.CheckBox();
            this.button1 = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.BConnsct = new System.Windows.Forms.Button();
            this.BSkip = new System.Windows.Forms.Button();
            this.FTitle3 = new System.Windows.Forms.Label();
            this.FTitle2 = new System.Windows.Forms.Label();
            this.bSaveN = new System.Windows.Forms.Button();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tDNS = new System.Windows.Forms.TextBox();
            this.bhelp = new System.Windows.Forms.Button();
            this.changeDsButton1 = new EvveRo.RENBELIX.CustomControls.ChangeDsButton();
            this.agentConfigButton1 = new EvveRo.RENBELIX.CustomControls.AgentConfigButton();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // lusername
            // 
            this.lusername.AutoSize = true;
            this.lusername.Location = new System.Drawing.Point(5, 166);
            this.lusername.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lusername.Name = "lusername";
            this.lusername.Size = new System.Drawing.Size(62, 16);
            this.lusername.TabIndex = 49;
            this.lusername.Text = "File Path:";
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(199, 309);
            this.bCancel.Margin = new System.Windows.Forms.Padding(4);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(100, 28);
            this.bCancel.TabIndex = 4;
            this.bCancel.Text = "Back";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // FilePath
            // 
            this.FilePath.Location = new System.Drawing.Point(73, 162);
            this.FilePath.Margin = new System.Windows.Forms.Padding(4);
            this.FilePath.Name = "FilePath";
            this.FilePath.Size = new System.Drawing.Size(368, 22);
            this.FilePath.TabIndex = 1;
            this.FilePath.TextChanged += new System.EventHandler(this.FilePath_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(5, 204);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(56, 16);
            this.label3.TabIndex = 41;
            this.label3.Text = "Version:";
            this.label3.Visible = false;
            // 
            // FTitle
            // 
            this.FTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle.Image = global::EvveRo.Properties.Resources.Excel_24x24;
            this.FTitle.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.FTitle.Location = new System.Drawing.Point(109, 27);
            this.FTitle.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.FTitle.Name = "FTitle";
            this.FTitle.Size = new System.Drawing.Size(333, 36);
            this.FTitle.TabIndex = 40;
            this.FTitle.Text = "Microsoft Excel";
            this.FTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // bSave
            // 
            this.bSave.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bSave.Location = new System.Drawing.Point(415, 309);
            this.bSave.Margin = new System.Windows.Forms.Padding(4);
            this.bSave.Name = "bSave";
            this.bSave.Size = new System.Drawing.Size(100, 28);
            this.bSave.TabIndex = 3;
            this.bSave.Text = "Connect";
            this.bSave.UseVisualStyleBackColor = true;
            this.bSave.Click += new System.EventHandler(this.bSave_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(-5, 298);
            this.panel1.Margin = new System.Windows.Forms.Padding(4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(543, 1);
            this.panel1.TabIndex = 45;
            // 
            // lResale
            // 
            this.lResale.AutoSize = true;
            this.lResale.Location = new System.Drawing.Point(3, 337);
            this.lResale.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lResale.Name = "lResale";
            this.lResale.Size = new System.Drawing.Size(58, 16);
            this.lResale.TabIndex = 60;
            this.lResale.Text = "Resales";
            // 
            // Version
            // 
            this.Version.Items.AddRange(new object[] {
            "Microsoft Excel 97-2003 (.xls)",
            "Microsoft Excel 2007-2010 (.xls,.xlsx)",
            "Microsoft Excel 2010(.xls,.xlsx,.xlsm,.xlsb)"});
            this.Version.Location = new System.Drawing.Point(123, 201);
            this.Version.Margin = new System.Windows.Forms.Padding(4);
            this.Version.Name = "Version";
            this.Version.Size = new System.Drawing.Size(391, 24);
            this.Version.TabIndex = 2;
            this.Version.Visible = false;
            // 
            // Header
            // 
            this.Header.AutoSize = true;
            this.Header.Checked = true;
            this.Header.CheckState = System.Windows.Forms.CheckState.Checked;
            this.Header.Enabled = false;
            this.Header.Location = new System.Drawing.Point(9, 236);
            this.Header.Margin = new System.Windows.Forms.Padding(4);
            this.Header.Name = "Header";
            this.Header.Size = new System.Drawing.Size(195, 20);
            this.Header.TabIndex = 73;
            this.Header.Text = "First row has Column names";
            this.Header.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(445, 161);
            this.button1.Margin = new System.Windows.Forms.Padding(4);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(69, 26);
            this.button1.TabIndex = 74;
            this.button1.Text = "Browser";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox1.Location = new System.Drawing.Point(-5, 80);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(544, 17);
            this.pictureBox1.TabIndex = 39;
            this.pictureBox1.TabStop = false;
            // 
            // BConnsct
            // 
            this.BConnsct.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.BConnsct.Location = new System.Drawing.Point(193, 309);
            this.BConnsct.Margin = new System.Windows.Forms.Padding(4);
            this.BConnsct.Name = "BConnsct";
            this.BConnsct.Size = new System.Drawing.Size(100, 28);
            this.BConnsct.TabIndex = 76;
            this.BConnsct.Text = "Connect";
            this.BConnsct.UseVisualStyleBackColor = true;
            this.BConnsct.Visible = false;
            this.BConnsct.Click += new System.EventHandler(this.BConnsct_Click);
            // 
            // BSkip
            // 
            this.BSkip.Location = new System.Drawing.Point(16, 309);
            this.BSkip.Margin = new System.Windows.Forms.Padding(4);
            this.BSkip.Name = "BSkip";
            this.BSkip.Size = new System.Drawing.Size(100, 28);
            this.BSkip.TabIndex = 75;
            this.BSkip.Text = "Skip";
            this.BSkip.UseVisualStyleBackColor = true;
            this.BSkip.Visible = false;
            this.BSkip.Click += new System.EventHandler(this.BSkip_Click);
            // 
            // FTitle3
            // 
            this.FTitle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle3.Location = new System.Drawing.Point(-3, -9);
            this.FTitle3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.FTitle3.Name = "FTitle3";
            this.FTitle3.Size = new System.Drawing.Size(541, 36);
            this.FTitle3.TabIndex = 78;
            this.FTitle3.Text = "ddd Microsoft SQL Server ";
            this.FTitle3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.FTitle3.Visible = false;
            // 
            // FTitle2
            // 
            this.FTitle2.AutoSize = true;
            this.FTitle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle2.Location = new System.Drawing.Point(5, 122);
            this.FTitle2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.FTitle2.Name = "FTitle2";
            this.FTitle2.Size = new System.Drawing.Size(117, 17);
            this.FTitle2.TabIndex = 77;
            this.FTitle2.Text = "Microsoft Excel";
            this.FTitle2.Visible = false;
            // 
            // bSaveN
            // 
            this.bSaveN.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bSaveN.Location = new System.Drawing.Point(305, 309);
            this.bSaveN.Margin = new System.Windows.Forms.Padding(4);
            this.bSaveN.Name = "bSaveN";
            this.bSaveN.Size = new System.Drawing.Size(100, 28);
            this.bSaveN.TabIndex = 79;
            this.bSaveN.Text = "Save";
            this.bSaveN.UseVisualStyleBackColor = true;
            this.bSaveN.Click += new System.EventHandler(this.bSaveN_Click);
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(405, 92);
            this.checkBox1.Margin = new System.Windows.Forms.Padding(4);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(79, 20);
            this.checkBox1.TabIndex = 96;
            this.checkBox1.Text = "Schema";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.label2.Location = new System.Drawing.Point(5, 94);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(42, 17);
            this.label2.TabIndex = 95;
            this.label2.Text = "Alias:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tDNS
            // 
            this.tDNS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.tDNS.Location = new System.Drawing.Point(73, 90);
            this.tDNS.Margin = new System.Windows.Forms.Padding(4);
            this.tDNS.Name = "tDNS";
            this.tDNS.Size = new System.Drawing.Size(320, 23);
            this.tDNS.TabIndex = 94;
            this.tDNS.TextChanged += new System.EventHandler(this.tDNS_TextChanged);
            // 
            // bhelp
            // 
            this.bhelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bhelp.ForeColor = System.Drawing.SystemColors.Control;
            this.bhelp.Image = global::EvveRo.Properties.Resources.misc_help;
            this.bhelp.Location = new System.Drawing.Point(415, 9);
            this.bhelp.Margin = new System.Windows.Forms.Padding(4);
            this.bhelp.Name = "bhelp";
            this.bhelp.Size = new System.Drawing.Size(36, 31);
            this.bhelp.TabIndex = 193;
            this.bhelp.UseVisualStyleBackColor = true;
            this.bhelp.Click += new System.EventHandler(this.bhelp_Click);
            // 
            // changeDsButton1
            // 
            this.changeDsButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.changeDsButton1.CurrentDatasourceType = EvveRo.RENBELIX.Model.DataSource_Type.EXCEL;
            this.changeDsButton1.Location = new System.Drawing.Point(495, 11);
            this.changeDsButton1.Margin = new System.Windows.Forms.Padding(0);
            this.changeDsButton1.Name = "changeDsButton1";
            this.changeDsButton1.Size = new System.Drawing.Size(31, 28);
            this.changeDsButton1.TabIndex = 194;
            // 
            // agentConfigButton1
            // 
            this.agentConfigButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.agentConfigButton1.CurrentDatasourceKey = 0;
            this.agentConfigButton1.Location = new System.Drawing.Point(455, 11);
            this.agentConfigButton1.Margin = new System.Windows.Forms.Padding(0);
            this.agentConfigButton1.Name = "agentConfigButton1";
            this.agentConfigButton1.Size = new System.Drawing.Size(31, 28);
            this.agentConfigButton1.TabIndex = 195;
            // 
            // CTDataSExcel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(535, 377);
            this.Controls.Add(this.agentConfigButton1);
            this.Controls.Add(this.changeDsButton1);
            this.Controls.Add(this.bhelp);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tDNS);
            this.Controls.Add(this.bSaveN);
            this.Controls.Add(this.FTitle3);
            this.Controls.Add(this.FTitle2);
            this.Controls.Add(this.BConnsct);
            this.Controls.Add(this.BSkip);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.Header);
            this.Controls.Add(this.Version);
            this.Controls.Add(this.bSave);
            this.Controls.Add(this.lResale);
            this.Controls.Add(this.lusername);
            this.Controls.Add(this.FilePath);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.FTitle);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.Name = "CTDataSExcel";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Datasource - MS Excel";
            this.Load += new System.EventHandler(this.DataExcel_Load_1);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
