/*
 * A dialog that creates or edits one PostgreSQL data source, held in currDataSource and mirrored
 * in Default.dicDataSource. On load it fills the fields from the record, splitting the stored
 * "host:port" server name. In install-config mode it swaps the normal buttons for Connect/Skip.
 * Every save goes through Save, which validates the alias and then runs an action that builds a
 * connection string and calls SaveDsPostgres. That method writes the row through a metadata SQL
 * batch, updates the in-memory dictionary, then closes with DialogResult.OK, which the wrapper
 * handlers read to decide what to do next.
 */
using System;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.CustomControls;
using EvveRo.RENBELIX.Model;

namespace EvveRo
{
    public class CTDataSPostgres : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label lpassword;
        private System.Windows.Forms.Label lusername;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.TextBox Password;
        private System.Windows.Forms.TextBox Username;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.Label FTitle;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TextBox tServerName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button BCommit;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lResale;
        private System.Windows.Forms.Button BSave;
        private System.Windows.Forms.Button BSkip;
        private System.Windows.Forms.Button BConnsct;
        private System.Windows.Forms.Label FTitle2;
        private System.Windows.Forms.Label FTitle3;
        private Button button1;
        private CheckBox checkBox1;
        private Label label2;
        private TextBox tAlias;
        private Button bhelp;
        private TextBox tPort;
        private TextBox Database;
        /// <summary>
        /// The record being edited. After a save that returns a key not yet in
        /// Default.dicDataSource, it is replaced by the newly built entry.
        /// </summary>
        public DSDatasource currDataSource { set; get; }
        private ChangeDsButton changeDsButton1;
        private AgentConfigButton agentConfigButton1;

        public CTDataSPostgres()
        {
            InitializeComponent();
            // Key 0 is the entry used when no key is passed. DataS_Load hides the change-source
            // button when the key is 0.
            currDataSource = Default.dicDataSource[0];
        }

        public CTDataSPostgres(int dsKey)
        {
            InitializeComponent();

            currDataSource = Default.dicDataSource[dsKey];
        }

        private void DataS_Load(object sender, EventArgs e)
        {
            // The lock flag stays false while the fields are filled and is set back to true at the
            // end of the method.
            Default.gAppFlagLockAtivate = false;

            // checkBox1 is enabled by the designer, so the first load always reaches this check.
            // The catch leaves the box unticked when currDataSource is null.
            if (checkBox1.Enabled)
            {
                try
                {                    
                    checkBox1.Checked = !string.IsNullOrEmpty(currDataSource.vDataSource_Schema) ? true : false;
                }
                catch (Exception)
                {
                    checkBox1.Checked = false;
                }
            }           

            if (currDataSource != null)
            {
                // "db01:5432" splits into "db01" and "5432". With no colon there is only one
                // element, so index 1 throws after tServerName is set. The empty catch swallows it
                // and tPort keeps the designer default "5432".
                string[] _connetionS = currDataSource.vDataSource_ServerName.Split(new char[] { ':' });
                try
                {
                    tServerName.Text = _connetionS[0];
                    tPort.Text = _connetionS[1];
                }
                catch
                {
                }              
                tAlias.Text = currDataSource.vDataSource_Name; 
                Username.Text = currDataSource.vDataSource_Username;
                Password.Text = currDataSource.vDataSource_Password;

                // Schema choice is allowed unless the warehouse multi-tenant flag is exactly "1".
                checkBox1.Enabled = (Default.vDataWarehouse_MultiTenant == null || Default.vDataWarehouse_MultiTenant != "1") ? true : false;

                Database.Text = currDataSource.vDataSource_DBName;
            }

            lResale.Text = Default.sInterface_footnote;

            // In config mode, BConnsct and BSkip take the places of BCommit and BSave. The normal
            // buttons and title are hidden, and FTitle3 shows the entity's source system.
            if (Default.gAppFlagInstall_Config_Mode)
            {
                BConnsct.Visible = true;
                BSkip.Visible = true;

                BConnsct.Location = BCommit.Location;
                BSkip.Location = BSave.Location;

                BCommit.Visible = false;
                BSave.Visible = false;
                bCancel.Visible = false;
                FTitle.Visible = false;
                FTitle2.Visible = true;
                FTitle3.Visible = true;

                FTitle3.Text = "Connect to your " + Default.vEntity_SourceSystem.ToString();
                FTitle3.Location = new System.Drawing.Point(0, 22);
            }
            changeDsButton1.RemoveCurrentDSoption();
            // The change-source button shows only when Default.changeDataSource is negative on
            // entry and the key is not 0. The flag is then reset to -1 so the next open starts
            // from the same state.
            changeDsButton1.Visible = Default.changeDataSource < 0 && currDataSource.vDataSource_Key != 0;
            agentConfigButton1.CurrentDatasourceKey = currDataSource.vDataSource_Key;
            Default.changeDataSource = -1;
            Default.ConfigNavgate = 0;
            Default.gAppFlagLockAtivate = true;
        }

        public bool Inserting { get; set; }

        /// <summary>
        /// True when the alias is blank or contains the default new-source name, compared
        /// case-insensitively after trimming the default name.
        /// </summary>
        private bool AliasContainsDefaultName()
        {

            return tAlias.Text.ToUpper().Contains(Default.SDataSource_NewName.ToUpper().Trim()) || string.IsNullOrEmpty(tAlias.Text.Trim());
        }

        /// <summary>
        /// Produces, for example, "Server=db01;Port=5432;User Id=u;Password='p';Database=sales;"
        /// from the trimmed field values. The password is wrapped in single quotes.
        /// </summary>
        private string GetConnectionPostgres()
        {
            try
            {
                return $"Server={tServerName.Text.Trim()};" +
                                            $"Port={tPort.Text.Trim()};" +
                                            $"User Id={Username.Text.Trim()};" +
                                            $"Password='{Password.Text.Trim()}';" +
                                            $"Database={Database.Text.Trim()};";
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            // When another form set Default.dataSourceToChange, currDataSource is passed to its
            // CopyNoPK and the reference is cleared before closing.
            if (Default.dataSourceToChange != null)
            {
                Default.dataSourceToChange.CopyNoPK(currDataSource);
                Default.dataSourceToChange = null;
            }
           
            this.Close();
        }

        /// <summary>
        /// The checks run in order and the first failure returns false. textField appears only in
        /// the messages, while the checks read tAlias.Text directly. A true result from
        /// Default.SearchSameDsn blocks the save without a message here.
        /// </summary>
        private bool Validate(string textField)
        {
            if (AliasContainsDefaultName())
            {
                MessageBox.Show($"You need to name the Alias in a more contested way. \r\nThe name '{textField}' is too generic it could confuse you in the near future!",
                                        this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return false;
            }
            if (!Default.ValidTextName(tAlias.Text))
            {
                MessageBox.Show($"Invalid characters in. The name \r\n'{textField}' are not allowed!",
                                        this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return false;
            }

            if (currDataSource != null && Default.SearchSameDsn(tAlias.Text, this.Text, currDataSource.vDataSource_Key))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves without reloading the dictionary and sets ConfirmReturn to false.
        /// </summary>
        private void bSaveN_Click(object sender, EventArgs e)
        {
            Save(() =>
            {
                var sDataSource_StringConnect = GetConnectionPostgres();
                SaveDsPostgres(sDataSource_StringConnect);
                Default.ConfirmReturn = false;
            });
        }

        private void bSaveall_Click(object sender, EventArgs e)
        {
            Save(() =>
            {
                var sDataSource_StringConnect = GetConnectionPostgres();
                SaveDsPostgres(sDataSource_StringConnect);
                // SaveDsPostgres can return normally without saving (blocked user or zero key). In
                // that case DialogResult is not OK, so the reload and Connected status are
                // skipped.
                if (this.DialogResult != DialogResult.OK)
                {
                    return;
                }
                Default.FillDictionaryDatasource(currDataSource == null ? 0: currDataSource.vDataSource_Key);
                Default.ConfirmReturn = true;
                currDataSource.vDataSource_Status = DataSourceStatus.Connected;
            });
        }

        protected delegate void DoSomething();

        /// <summary>
        /// Validation happens before any state changes. Status is reset to None, and any exception
        /// from the action marks it Unavailable and shows the message. changeDataSource is reset
        /// only when the action completes without throwing.
        /// </summary>
        protected void Save(DoSomething action)
        {
            if (!Validate(tAlias.Text.Trim()))
            {
                return;
            }
            currDataSource.vDataSource_Status = DataSourceStatus.None;
            try
            {
                action();
                Default.changeDataSource = -1;
            }
            catch (Exception e)
            {
                currDataSource.vDataSource_Status = DataSourceStatus.Unavailable;
                MessageBox.Show($"The connection failed. Please check the credentials: \r\n{e.Message}", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
        }

        private void SaveDsPostgres(string sDataSource_StringConnect)
        {

            int _insertSNdwDsCommit = 0;

            string sDWCommit_DsSourceName = tAlias.Text.Trim();
            // With the box ticked, the schema is the alias. For alias "Sales", sSchemaSql is
            // "'Sales'" (quoted after DSQuotMarks) and sSchema is "Sales". Unticked, the SQL gets
            // a bare NULL literal while the in-memory value is the text "NULL".
            string sSchema = checkBox1.Checked ? sDWCommit_DsSourceName.ToString() : "NULL";
            string sSchemaSql = checkBox1.Checked ? "'" + Default.DSQuotMarks(sDWCommit_DsSourceName) + "'" : "NULL";

            // When the user is blocked, the method logs and returns before the watchdog is turned
            // off. DialogResult stays unchanged, so callers do not close.
            if (!string.IsNullOrEmpty(Default.UserUIWDScBlockUse))
            {
                Default.DSUtilLog("These changes cannot be saved because, " + Default.UserUIWDNotificatin, "", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, true);
                return;
            }

            var _dslib = new RENBELIXCrypto();

            bool EncryptON = true;

            // Only the encrypted, quote-escaped password goes into the SQL, through placeholder
            // {8}. The in-memory record below keeps the typed text.
            string _pwdS = Default.DSQuotMarks(_dslib.PSencrypt(Password.Text.Trim(), EncryptON));

            Default.DSUtilLog(Default.savepvUser_UserName + ",Source saved: " + sDWCommit_DsSourceName + " - " + Default.GALVAZAActiveteName, "", Default.gAppCnstETLProdNam, Default.gAppCstiActionUserUICode, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, false);
            // The watchdog is switched back on in both the success and the zero-key branches
            // below.
            Default.AsyncUICntrlUserWatchDog_Off();

            // T-SQL batch for string.Format. {0} is the data source key, {1} the entity key, {2}
            // the username, {4} the alias, {5} "host:port", {6} the database, {7} the schema
            // literal and {8} the encrypted password. If no enabled row matches {0}, the SELECT
            // assignment leaves @DS_Key at 0, so a row is inserted with TypeID 6 and its
            // SCOPE_IDENTITY is returned. Otherwise the row is updated and the same key is
            // returned. The session and Entity save stamps are touched first.
            string saveSource = @"
                Declare @DS_Key int = 0; 
                UPDATE [EntityUserSession] SET[UpdatedAt] = GETDATE()  WHERE[RunID] = '" + Default.EnvrmProcessID + @"';
                UPDATE [Entity] SET [Page_Source_SavedAt] = Getdate(),[Page_Source_EditingUser] = " + Default.vUser_Key.Trim() + @",UpdatedAt = getdate() WHERE Entity_Key = {1};
                SELECT @DS_Key = [DataSource_key] FROM [DataSource] where [DataSource_key] = {0} AND Enabled = 1
                If @DS_Key = 0
                Begin
                  INSERT INTO[DataSource]
                    ([Entity_Key], TypeDesc,[TypeID],[Enabled],[Username],[PasswordE],[Name],[ServerName],[DBName], [Schema],CreatedAt,UpdatedAt) 
                    VALUES({1},'PostgreSQL',6 , 1, '{2}','{8}','{4}','{5}','{6}',{7},getdate(),getdate())
                   SELECT SCOPE_IDENTITY() AS DataSource_key
                end
                else
                Begin
                    UPDATE[DataSource]
                      SET
                        [Entity_Key] = {1}, TypeDesc = 'PostgreSQL',[TypeID] = 6 ,[Enabled] = 1 ,[Username] = '{2}', [PasswordE] = '{8}',
                        [Name] = '{4}',[ServerName] = '{5}',
                        [DBName] = '{6}', [Schema] = {7},UpdatedAt = getdate() where [DataSource_key] = {0} ;
                    SELECT @DS_Key AS DataSource_key
                end";

            // A scalar of 0 is treated as failure and leads to the message branch.
            _insertSNdwDsCommit = Convert.ToInt32(Default.MetaDataSystem_ExecuteScalar(string.Format(saveSource,
                                                                                                   currDataSource.vDataSource_Key.ToString(),
                                                                                                   Default.vEntity_Key,
                                                                                                   Default.DSQuotMarks(Username.Text.Trim()),
                                                                                                   Password.Text.Trim(),
                                                                                                   Default.DSQuotMarks(sDWCommit_DsSourceName),
                                                                                                   Default.DSQuotMarks(tServerName.Text.Trim() + ":" + tPort.Text.Trim()),
                                                                                                   Default.DSQuotMarks(Database.Text.Trim()),
                                                                                                   sSchemaSql,
                                                                                                   _pwdS)));

            if (_insertSNdwDsCommit != 0)
            {
                // A returned key that is not in the dictionary means a new row. A fresh entry is
                // added and becomes currDataSource. Otherwise the existing entry is edited in
                // place through DSToolkit under currDataSource's key.
                if (!Default.dicDataSource.ContainsKey(_insertSNdwDsCommit))
                {
                    DSDatasource dsource = new DSDatasource()
                    {
                        vDataSource_TypeID = (int)DataSource_Type.POSTGRES,
                        vDataSource_ServerName = tServerName.Text.Trim() + ":" + tPort.Text.Trim(),
                        vDataSource_DBName = Database.Text.Trim(),
                        vDataSource_Username = Username.Text.Trim(),
                        vDataSource_Password = Password.Text.Trim(),
                        vDataSource_AutenticationType = 0,
                        vDataSource_PWDisplay = true,
                        vDataSource_StringConnection = sDataSource_StringConnect,
                        vDataSource_Key = _insertSNdwDsCommit,
                        vDataSource_Name = sDWCommit_DsSourceName,
                        vDataSource_Schema = sSchema,
                        vDataSource_Alias = sDWCommit_DsSourceName
                    };
                    Default.dicDataSource.Add(_insertSNdwDsCommit, dsource);

                    currDataSource = dsource;
                }
                else
                {
                    DSToolkit.DSDatasourceEdit(currDataSource.vDataSource_Key,
                        dtsAux =>
                        {
                            dtsAux.vDataSource_ServerName = tServerName.Text.Trim() + ":" + tPort.Text.Trim();
                            dtsAux.vDataSource_DBName = Database.Text.Trim();
                            dtsAux.vDataSource_Username = Username.Text.Trim();
                            dtsAux.vDataSource_Password = Password.Text.Trim();
                            dtsAux.vDataSource_AutenticationType = 0;
                            dtsAux.vDataSource_PWDisplay = true;
                            dtsAux.vDataSource_StringConnection = sDataSource_StringConnect;
                            dtsAux.vDataSource_TypeID = (int)DataSource_Type.POSTGRES;
                            dtsAux.vDataSource_Name = sDWCommit_DsSourceName;
                            dtsAux.vDataSource_Schema = sSchema;
                            dtsAux.vDataSource_Alias = sDWCommit_DsSourceName;
                        });
                    }
                // Reads back the Entity UpdatedAt only when it equals the Page_Source_SavedAt
                // stamp written by this user. Style 126 gives ISO 8601 text, which is cut to 23
                // characters with the 'T' replaced by a space. A null result leaves both globals
                // unchanged.
                if (!string.IsNullOrEmpty(Default.vEntity_Key))
                {
                    string saveSQLServerResult = null;

                    saveSQLServerResult = Default.MetaDataSystem_ExecuteScalar_String(@"
                SELECT Top 1 Replace(convert(char(23), [UpdatedAt], 126), 'T', ' ') as UpdatedAt 
                    FROM Entity 
                        WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = " + Default.vEntity_Key + @" AND 
                            Page_Source_SavedAt = UpdatedAt AND [Page_Source_EditingUser] = " + Default.vUser_Key.Trim(), true);

                    if (saveSQLServerResult != null)
                    {
                        Default.vEntity_UpdatedAt = Default.vEntity_Source_SavedAt = saveSQLServerResult;
                    }
                }
                Default.AsyncUICntrlUserWatchDog_On();
                // DialogResult is set before Close so that bSaveall_Click, BConnsct_Click and
                // button1_Click_1 can check it afterwards.
                this.DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                Default.AsyncUICntrlUserWatchDog_On();
                MessageBox.Show($"The connection failed. Please check the credentials", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }

        }

        private void BSkip_Click(object sender, EventArgs e)
        {
            // Skip sets navigation step 2 and closes without saving.
            Default.ConfigNavgate = 2;
            Close();
        }

        private void BConnsct_Click(object sender, EventArgs e)
        {
            // The navigation step is set before saving and reverted to 0 when the save did not end
            // with DialogResult.OK.
            Default.ConfigNavgate = 2;
            bSaveall_Click(sender, e);
            if (this.DialogResult == DialogResult.OK)
            {
                Close();
            }
            else
            {
                Default.ConfigNavgate = 0;
            }
        }

        private void button1_Click_1(object sender, EventArgs e)
        {
            // Unlike BConnsct_Click, this leaves ConfigNavgate at 2 when the save fails.
            Default.ConfigNavgate = 2;
            bSaveN_Click(sender, e);
            if (this.DialogResult == DialogResult.OK)
                Close();
        }

        private void bhelp_Click(object sender, EventArgs e)
        {
            // Opens the help page by starting a process on its address.
            new System.Diagnostics.Process
            {
                StartInfo = new System.Diagnostics.ProcessStartInfo("https://kb.example/ds/etl-data-sources")
            }.Start();
        }

        private void tDNS_TextChanged(object sender, EventArgs e)
        {
            // The alias "DW" in any case disables all four save/connect buttons, and any other
            // text re-enables them. The message shows Default.EnvrmDSDWNam, but the test is
            // against the literal "DW".
            if (tAlias.Text
                .ToUpper().Equals("DW"))
            {
                MessageBox.Show(Default.EnvrmDSDWNam + " Alias is a reserved word, please choice another one.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                EnableDisableButtons();
            }
            else
            {
                EnableDisableButtons(true);
            }
        }

        /// <summary>
        /// Called with no argument, it disables the buttons.
        /// </summary>
        private void EnableDisableButtons(bool _enabled = false)
        {
            BSave.Enabled = _enabled;
            BCommit.Enabled = _enabled;
            BConnsct.Enabled = _enabled;
            button1.Enabled = _enabled;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. BCommit is wired to bSaveall_Click and BSave to bSaveN_Click. BSkip,
        /// BConnsct and button1 start hidden until config mode. tPort defaults to "5432" with six
        /// characters at most, and tAlias changes run tDNS_TextChanged.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CTDataSPostgres));
            this.label6 = new System.Windows.Forms.Label();
            this.lpassword = new System.Windows.Forms.Label();
            this.lusername = new System.Windows.Forms.Label();
            this.bCancel = new System.Windows.Forms.Button();
            this.Password = new System.Windows.Forms.TextBox();
            this.Username = new System.Windows.Forms.TextBox();
            this.lblPort = new System.Windows.Forms.Label();
            this.FTitle = new System.Windows.Forms.Label();
            this.tServerName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.BCommit = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lResale = new System.Windows.Forms.Label();
            this.BSave = new System.Windows.Forms.Button();
            this.BSkip = new System.Windows.Forms.Button();
            this.BConnsct = new System.Windows.Forms.Button();
            this.FTitle2 = new System.Windows.Forms.Label();
            this.FTitle3 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tAlias = new System.Windows.Forms.TextBox();
            this.bhelp = new System.Windows.Forms.Button();
            this.tPort = new System.Windows.Forms.TextBox();
            this.Database = new System.Windows.Forms.TextBox();
            this.changeDsButton1 = new ChangeDsButton();
            this.agentConfigButton1 = new AgentConfigButton();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(5, 289);
            this.label6.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(107, 16);
            this.label6.TabIndex = 51;
            this.label6.Text = "Database name:";
            // 
            // lpassword
            // 
            this.lpassword.AutoSize = true;
            this.lpassword.Location = new System.Drawing.Point(31, 256);
            this.lpassword.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lpassword.Name = "lpassword";
            this.lpassword.Size = new System.Drawing.Size(70, 16);
            this.lpassword.TabIndex = 50;
            this.lpassword.Text = "Password:";
            // 
            // lusername
            // 
            this.lusername.AutoSize = true;
            this.lusername.Location = new System.Drawing.Point(31, 228);
            this.lusername.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lusername.Name = "lusername";
            this.lusername.Size = new System.Drawing.Size(43, 16);
            this.lusername.TabIndex = 49;
            this.lusername.Text = "Login:";
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(199, 340);
            this.bCancel.Margin = new System.Windows.Forms.Padding(4);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(100, 28);
            this.bCancel.TabIndex = 8;
            this.bCancel.Text = "Back";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // Password
            // 
            this.Password.Location = new System.Drawing.Point(123, 252);
            this.Password.Margin = new System.Windows.Forms.Padding(4);
            this.Password.Name = "Password";
            this.Password.PasswordChar = '*';
            this.Password.Size = new System.Drawing.Size(389, 22);
            this.Password.TabIndex = 4;
            // 
            // Username
            // 
            this.Username.Location = new System.Drawing.Point(123, 224);
            this.Username.Margin = new System.Windows.Forms.Padding(4);
            this.Username.Name = "Username";
            this.Username.Size = new System.Drawing.Size(389, 22);
            this.Username.TabIndex = 3;
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(5, 180);
            this.lblPort.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(34, 16);
            this.lblPort.TabIndex = 41;
            this.lblPort.Text = "Port:";
            // 
            // FTitle
            // 
            this.FTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle.Image = global::EvveRo.Properties.Resources.Postgres24x24;
            this.FTitle.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.FTitle.Location = new System.Drawing.Point(123, 27);
            this.FTitle.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.FTitle.Name = "FTitle";
            this.FTitle.Size = new System.Drawing.Size(279, 36);
            this.FTitle.TabIndex = 40;
            this.FTitle.Text = "PostgreSQL";
            this.FTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tServerName
            // 
            this.tServerName.Location = new System.Drawing.Point(123, 144);
            this.tServerName.Margin = new System.Windows.Forms.Padding(4);
            this.tServerName.Name = "tServerName";
            this.tServerName.Size = new System.Drawing.Size(391, 22);
            this.tServerName.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(5, 148);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(87, 16);
            this.label1.TabIndex = 37;
            this.label1.Text = "Server name:";
            // 
            // BCommit
            // 
            this.BCommit.DialogResult = System.Windows.Forms.DialogResult.None;
            this.BCommit.Location = new System.Drawing.Point(415, 340);
            this.BCommit.Margin = new System.Windows.Forms.Padding(4);
            this.BCommit.Name = "BCommit";
            this.BCommit.Size = new System.Drawing.Size(100, 28);
            this.BCommit.TabIndex = 6;
            this.BCommit.Text = "Connect";
            this.BCommit.UseVisualStyleBackColor = true;
            this.BCommit.Click += new System.EventHandler(this.bSaveall_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(-5, 329);
            this.panel1.Margin = new System.Windows.Forms.Padding(4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(543, 1);
            this.panel1.TabIndex = 45;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox1.Location = new System.Drawing.Point(-5, 79);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(544, 17);
            this.pictureBox1.TabIndex = 39;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            // 
            // lResale
            // 
            this.lResale.AutoSize = true;
            this.lResale.Location = new System.Drawing.Point(3, 368);
            this.lResale.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lResale.Name = "lResale";
            this.lResale.Size = new System.Drawing.Size(58, 16);
            this.lResale.TabIndex = 60;
            this.lResale.Text = "Resales";
            // 
            // BSave
            // 
            this.BSave.DialogResult = System.Windows.Forms.DialogResult.None;
            this.BSave.Location = new System.Drawing.Point(307, 340);
            this.BSave.Margin = new System.Windows.Forms.Padding(4);
            this.BSave.Name = "BSave";
            this.BSave.Size = new System.Drawing.Size(100, 28);
            this.BSave.TabIndex = 7;
            this.BSave.Text = "Save";
            this.BSave.UseVisualStyleBackColor = true;
            this.BSave.Click += new System.EventHandler(this.bSaveN_Click);
            // 
            // BSkip
            // 
            this.BSkip.Location = new System.Drawing.Point(199, 377);
            this.BSkip.Margin = new System.Windows.Forms.Padding(4);
            this.BSkip.Name = "BSkip";
            this.BSkip.Size = new System.Drawing.Size(100, 28);
            this.BSkip.TabIndex = 61;
            this.BSkip.Text = "Skip";
            this.BSkip.UseVisualStyleBackColor = true;
            this.BSkip.Visible = false;
            this.BSkip.Click += new System.EventHandler(this.BSkip_Click);
            // 
            // BConnsct
            // 
            this.BConnsct.DialogResult = System.Windows.Forms.DialogResult.None;
            this.BConnsct.Location = new System.Drawing.Point(415, 377);
            this.BConnsct.Margin = new System.Windows.Forms.Padding(4);
            this.BConnsct.Name = "BConnsct";
            this.BConnsct.Size = new System.Drawing.Size(100, 28);
            this.BConnsct.TabIndex = 62;
            this.BConnsct.Text = "Connect";
            this.BConnsct.UseVisualStyleBackColor = true;
            this.BConnsct.Visible = false;
            this.BConnsct.Click += new System.EventHandler(this.BConnsct_Click);
            // 
            // FTitle2
            // 
            this.FTitle2.AutoSize = true;
            this.FTitle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle2.Location = new System.Drawing.Point(5, 122);
            this.FTitle2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.FTitle2.Name = "FTitle2";
            this.FTitle2.Size = new System.Drawing.Size(146, 17);
            this.FTitle2.TabIndex = 63;
            this.FTitle2.Text = "Postgres Database";
            this.FTitle2.Visible = false;
            // 
            // FTitle3
            // 
            this.FTitle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle3.Location = new System.Drawing.Point(3, -9);
            this.FTitle3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.FTitle3.Name = "FTitle3";
            this.FTitle3.Size = new System.Drawing.Size(541, 36);
            this.FTitle3.TabIndex = 64;
            this.FTitle3.Text = "ddd PostgreSQL ";
            this.FTitle3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.FTitle3.Visible = false;
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.None;
            this.button1.Location = new System.Drawing.Point(307, 375);
            this.button1.Margin = new System.Windows.Forms.Padding(4);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 28);
            this.button1.TabIndex = 65;
            this.button1.Text = "Save";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Visible = false;
            this.button1.Click += new System.EventHandler(this.button1_Click_1);
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(411, 92);
            this.checkBox1.Margin = new System.Windows.Forms.Padding(4);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(79, 20);
            this.checkBox1.TabIndex = 93;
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
            this.label2.TabIndex = 92;
            this.label2.Text = "Alias:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tAlias
            // 
            this.tAlias.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.tAlias.Location = new System.Drawing.Point(123, 90);
            this.tAlias.Margin = new System.Windows.Forms.Padding(4);
            this.tAlias.Name = "tAlias";
            this.tAlias.Size = new System.Drawing.Size(277, 23);
            this.tAlias.TabIndex = 91;
            this.tAlias.TextChanged += new System.EventHandler(this.tDNS_TextChanged);
            // 
            // bhelp
            // 
            this.bhelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bhelp.ForeColor = System.Drawing.SystemColors.Control;
            this.bhelp.Image = global::EvveRo.Properties.Resources.misc_help;
            this.bhelp.Location = new System.Drawing.Point(427, 2);
            this.bhelp.Margin = new System.Windows.Forms.Padding(4);
            this.bhelp.Name = "bhelp";
            this.bhelp.Size = new System.Drawing.Size(36, 31);
            this.bhelp.TabIndex = 193;
            this.bhelp.UseVisualStyleBackColor = true;
            this.bhelp.Click += new System.EventHandler(this.bhelp_Click);
            // 
            // tPort
            // 
            this.tPort.Location = new System.Drawing.Point(123, 171);
            this.tPort.Margin = new System.Windows.Forms.Padding(4);
            this.tPort.MaxLength = 6;
            this.tPort.Name = "tPort";
            this.tPort.Size = new System.Drawing.Size(68, 22);
            this.tPort.TabIndex = 194;
            this.tPort.Text = "5432";
            // 
            // Database
            // 
            this.Database.Location = new System.Drawing.Point(123, 288);
            this.Database.Margin = new System.Windows.Forms.Padding(4);
            this.Database.Name = "Database";
            this.Database.Size = new System.Drawing.Size(389, 22);
            this.Database.TabIndex = 195;
            // 
            // changeDsButton1
            // 
            this.changeDsButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.changeDsButton1.CurrentDatasourceType = DataSource_Type.POSTGRES;
            this.changeDsButton1.Location = new System.Drawing.Point(497, 4);
            this.changeDsButton1.Margin = new System.Windows.Forms.Padding(0);
            this.changeDsButton1.Name = "changeDsButton1";
            this.changeDsButton1.Size = new System.Drawing.Size(31, 28);
            this.changeDsButton1.TabIndex = 196;
            // 
            // agentConfigButton1
            // 
            this.agentConfigButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.agentConfigButton1.CurrentDatasourceKey = 0;
            this.agentConfigButton1.Location = new System.Drawing.Point(464, 4);
            this.agentConfigButton1.Margin = new System.Windows.Forms.Padding(0);
            this.agentConfigButton1.Name = "agentConfigButton1";
            this.agentConfigButton1.Size = new System.Drawing.Size(31, 28);
            this.agentConfigButton1.TabIndex = 197;
            // 
            // CTDataSPostgres
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(535, 409);
            this.Controls.Add(this.agentConfigButton1);
            this.Controls.Add(this.changeDsButton1);
            this.Controls.Add(this.Database);
            this.Controls.Add(this.tPort);
            this.Controls.Add(this.bhelp);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tAlias);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.FTitle3);
            this.Controls.Add(this.FTitle2);
            this.Controls.Add(this.BConnsct);
            this.Controls.Add(this.BSkip);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.BSave);
            this.Controls.Add(this.BCommit);
            this.Controls.Add(this.lResale);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.lpassword);
            this.Controls.Add(this.lusername);
            this.Controls.Add(this.Password);
            this.Controls.Add(this.Username);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.FTitle);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.tServerName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.Name = "CTDataSPostgres";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Datasource - Postgres";
            this.Load += new System.EventHandler(this.DataS_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
