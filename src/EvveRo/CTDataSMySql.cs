/*
 * Edits one MySQL datasource record held in Default.dicDataSource. On load it fills the alias,
 * host, port, login and password fields from currDataSource, and it lists databases by querying
 * information_schema on the MySQL server. Every save button goes through Save, which validates the
 * alias, runs the supplied action and catches its exceptions. The action calls SaveDsMySql, which
 * writes the record to the metadata store with one insert-or-update SQL batch, syncs the in-memory
 * dictionary and closes the form with DialogResult.OK. Shared static flags on Default
 * (ConfirmReturn, ConfigNavgate, changeDataSource) tell the button handlers and the calling code
 * what happened.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;

namespace EvveRo
{
    public partial class CTDataSMySql : Form
    {
        /// <summary>
        /// Record being edited; the constructors set it, and SaveDsMySql replaces it when the save
        /// produces a key not yet in Default.dicDataSource.
        /// </summary>
        public DSDatasource currDataSource { get; set; }

        public CTDataSMySql()
        {
            InitializeComponent();
            // With no key given, the form edits the entry stored under key 0.
            this.currDataSource = Default.dicDataSource[0];
        }

        public CTDataSMySql(int dsKey)
        {
            InitializeComponent();
            // dsKey selects which existing dictionary entry the form edits.
            this.currDataSource = Default.dicDataSource[dsKey];
        }

        private void DataS_Load(object sender, EventArgs e)
        {
            // The flag stays false while the fields are filled in and is set back to true as the
            // last step of this handler.
            Default.gAppFlagLockAtivate = false;

            
            if (checkBox1.Enabled)
            {
                // The checkbox is checked when the stored schema is non-empty; any exception while
                // reading it, such as a null currDataSource, leaves it unchecked.
                try { checkBox1.Checked = !string.IsNullOrEmpty(currDataSource.vDataSource_Schema); }
                catch (Exception) { checkBox1.Checked = false;}               
            }
            
            if (currDataSource != null)
            {
                // ServerName is stored as "host:port", for example "db1:3307", which gives host
                // "db1" and port "3307".
                string[] server =  currDataSource.vDataSource_ServerName.ToString().Trim().Split(':');
                try {
                    tServerName.Text = server[0];
                    // With no colon, server[1] throws and is swallowed: the host is already set
                    // and the port keeps the designer default "3306".
                    tPort.Text = server[1];
                }catch { }
                
                tDNS.Text = currDataSource.vDataSource_Name.ToString().Trim();
                this.Username.Text = currDataSource.vDataSource_Username.ToString().Trim();
                this.Password.Text = currDataSource.vDataSource_Password.ToString().Trim();
                // The schema option is disabled only when the multi-tenant setting, trimmed,
                // equals "1".
                checkBox1.Enabled = ((Default.vDataWarehouse_MultiTenant == null) || (Default.vDataWarehouse_MultiTenant.ToString().Trim() != "1"));
            }
            // A stored database name becomes the combo's only item and is selected; the list is
            // then non-empty, so comboBox1_Enter does not query the server.
            if (!string.IsNullOrEmpty(currDataSource.vDataSource_DBName))
            {
                this.cDBName.Items.Clear();
                this.cDBName.Items.Add(currDataSource.vDataSource_DBName);
                if (this.cDBName.Items.Count > 0)
                {
                    int index = this.cDBName.Items.IndexOf(currDataSource.vDataSource_DBName);
                    this.cDBName.SelectedIndex = index;
                }
            }
            else
            {
                bRefresh.Visible = true;
            }
            this.lResale.Text = Default.sInterface_footnote.ToString().Trim();
            // In install configuration mode, the Connect/Skip pair moves into the places of the
            // Connect/Save pair, which is hidden along with Back, and the large title is replaced
            // by a source-system caption.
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
            // The change-datasource button shows only when Default.changeDataSource was negative
            // on entry and the record key is not 0; the next line then resets it to -1.
            this.changeDsButton1.Visible = Default.changeDataSource < 0 && currDataSource.vDataSource_Key != 0;
            this.agentConfigButton1.CurrentDatasourceKey = currDataSource.vDataSource_Key;
            Default.changeDataSource = -1;
            Default.ConfigNavgate = 0;
            Default.gAppFlagLockAtivate = true;
        }

        public Boolean Inserting { get; set; }

        /// <summary>
        ///  Método verifica se os nomes do campo apelido contem o nome padrão de um novo surceSystem
        /// </summary>
        private Boolean AliasContainsDefaultName()
        {
            // Case-insensitive check: true for an empty or blank alias or one containing the
            // default new-source name, e.g. new name "New Source" and alias "new source 2".
            return this.tDNS.Text.ToUpper().Contains(Default.SDataSource_NewName.ToUpper().Trim()) || string.IsNullOrEmpty(this.tDNS.Text.Trim());
        }

        /// <summary>
        /// Método recupera a conexão atual do engine MySql
        /// </summary>
        private String GetConnectionMySQL()
        {
            // Fields are concatenated after trimming, e.g. host "h", port "3306", user "u",
            // password "p", database "sales" give
            // "Server=h;Port=3306;Uid=u;Pwd=p;Database=sales;".
            try
            {
                 //parse string de conextion
                return "Server=" + this.tServerName.Text.Trim() +
                        ";Port=" + this.tPort.Text.Trim() +
                        ";Uid=" + this.Username.Text.Trim() +
                        ";Pwd=" + this.Password.Text.Trim() +
                        ";Database=" + this.cDBName.Text.Trim() + ";";

            }
            catch (Exception) { return string.Empty; }
        }

        /// <summary>
        /// Back: if Default.dataSourceToChange is set, CopyNoPK is called on it with currDataSource
        /// and the reference is cleared before the form closes.
        /// </summary>
        private void bCancel_Click(object sender, EventArgs e)
        {
            if (Default.dataSourceToChange != null)
            {
                Default.dataSourceToChange.CopyNoPK(currDataSource);
                Default.dataSourceToChange = null;
            }
            Close();
        }

        /// <summary>
        /// The server is queried only while the list is empty, so entering the combo again does not
        /// reload it; Enter in the combo or the refresh button forces a reload.
        /// </summary>
        private void comboBox1_Enter(object sender, EventArgs e)
        {
            if (this.cDBName.Items.Count == 0)
            {
                string connection;

                try { connection = this.GetConnectionMySQL(); }
                catch (Exception) { connection = string.Empty; }

                try
                {
                    // create new object MySqlConnection and open connection
                    using (MySqlConnection databaseConnection = new MySqlConnection(connection))
                    {
                        // The query skips MySQL's system schemas; CommandTimeout 0 lets it run
                        // without a time limit.
                        databaseConnection.Open();

                        //Recupera todas as bases de dados
                        MySqlDataReader reader = new MySqlCommand("SELECT schema_name FROM information_schema.schemata WHERE LOWER(schema_name) NOT IN ('information_schema','sys','mysql','performance_schema') ORDER BY schema_name", databaseConnection) { CommandTimeout = 0 }
                                                    .ExecuteReader();
                        while (reader.Read())
                        {
                            this.cDBName.Items.Add(reader.GetValue(0).ToString());
                        }
                        databaseConnection.Close();
                        // Once a list is loaded, DropDownList stops free typing, so only listed
                        // names can be chosen.
                        this.cDBName.DropDownStyle = ComboBoxStyle.DropDownList;
                        this.cDBName.Refresh();
                    }
                }
                catch (Exception) { this.cDBName.Items.Clear(); }
            }
        }

        /// <summary>
        /// Runs three checks in order, and the first that fails ends validation; textField only
        /// appears in the messages, while the checks read tDNS.Text.
        /// </summary>
        private bool Validate(string textField)
        {

            if (this.AliasContainsDefaultName())
            {
                MessageBox.Show("You need to name the Alias in a more contested way. " + "\r\n" +
                                "The name '" + textField + "' is too generic it could confuse you in the near future!", this.Text.ToString(),
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return false;
            }

            if (!Default.ValidTextName(this.tDNS.Text))
            {
                MessageBox.Show("Invalid characters in. The name " + "\r\n" +
                                "'" + textField + "' are not allowed!", this.Text.ToString(),
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return false;
            }

            // Rejects an alias that Default.SearchSameDsn reports for this record key; no message
            // is shown here when that happens.
            if (currDataSource != null && Default.SearchSameDsn(tDNS.Text, this.Text, currDataSource.vDataSource_Key)) {
                return false;
            }

            
            return true;
        }

        /// <summary>
        /// Método de salvar de uma forma interativa, alerta erros e persiste as alterações do relacionamento da fornte de dados 
        /// </summary>
        private void bSaveN_Click(object sender, EventArgs e)
        {
            // Save only: after SaveDsMySql returns, ConfirmReturn is cleared so BConnsct-style
            // callers do not treat this as a connect.
            Save(() =>
            {
                string sDataSource_StringConnect = GetConnectionMySQL();
                SaveDsMySql(sDataSource_StringConnect);
                Default.ConfirmReturn = false;
            });
        }
        /// <summary>
        /// Método de salvar e conectar.
        /// </summary>
        private void bSaveall_Click(object sender, EventArgs e)
        {
            // Save and connect: SaveDsMySql has already called Close by the time the rest of this
            // action runs.
            Save(() =>
            {
                string sDataSource_StringConnect = GetConnectionMySQL();
                SaveDsMySql(sDataSource_StringConnect);
                // DialogResult is OK only when SaveDsMySql got a non-zero key, so a blocked or
                // failed save stops here without refreshing the dictionary or setting
                // ConfirmReturn.
                if (this.DialogResult != DialogResult.OK)
                {
                    return;
                }
                // By now currDataSource may be the newly inserted record, so its new key is the
                // one that gets refreshed.
                Default.FillDictionaryDatasource(currDataSource == null ? 0 : currDataSource.vDataSource_Key);
                Default.ConfirmReturn = true;
                currDataSource.vDataSource_Status = DataSourceStatus.Connected;

            });
        }

        /// <summary>
        /// Signature of the save steps that Save wraps.
        /// </summary>
        protected delegate void DoSomething();

        /// <summary>
        /// Método recebe a implementação do método de salvar
        /// </summary>
        /// <param name="action">o metodo salvar sera recebido por parametro e executado de dentro do metodo Save</param>
        protected void Save(DoSomething action)
        {
            // A failed validation returns before the status is touched.
            if (!Validate(tDNS.Text.Trim()))
            {
                return;
            }
            // Status is reset to None before each attempt; the catch below moves it to
            // Unavailable.
            currDataSource.vDataSource_Status = DataSourceStatus.None;
            // A database name typed into an empty list is added and selected, because SaveDsMySql
            // reads the name from Items[SelectedIndex]; without this step the typed name would be
            // saved as NULL.
            if (this.cDBName.Items.Count == 0 && (!string.IsNullOrEmpty(this.cDBName.Text.ToString())))
            {
                cDBName.Items.Add(this.cDBName.Text.ToString());
                cDBName.SelectedIndex = 0;
            }
            try
            {
                action();
                Default.changeDataSource = -1;
            }
            catch (Exception Exc)
            {
                // ConfirmReturn is true only if a previous connect completed and nothing has
                // cleared it since, so a failure after a successful connect keeps the earlier
                // status.
                if (!Default.ConfirmReturn)
                {
                    currDataSource.vDataSource_Status = DataSourceStatus.Unavailable;
                }

                MessageBox.Show("The connection failed. Please check the credentials: " + "\r\n" + Exc.Message, this.Text.ToString(),
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Método de salvar especifico do Mysql
        /// </summary>
        private void SaveDsMySql(string sDataSource_StringConnect)
        {
            //Parse string de conexão com os attribuitos do CT
            string sDWCommit_DsSourceName = this.tDNS.Text.Trim();
            // sSchema is the alias or the literal text "NULL" for the in-memory record;
            // sSchemaValue is the quoted SQL literal or an unquoted SQL NULL, e.g. alias Sales
            // checked gives Sales and 'Sales'.
            string sSchema = checkBox1.Checked ? sDWCommit_DsSourceName.ToString() : "NULL";
            string sSchemaValue = checkBox1.Checked ? "'" + Default.DSQuotMarks(sDWCommit_DsSourceName.ToString()) + "'" : "NULL";
            // A non-empty block setting only logs and returns, without setting DialogResult, so
            // the connect path stops early.
            if (!string.IsNullOrEmpty(Default.UserUIWDScBlockUse)) 
            {
                Default.DSUtilLog("These changes cannot be saved because, " + Default.UserUIWDNotificatin, "", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, true);
                return;
            }

            bool criptPwd = true;

            // The encrypted and quote-processed password fills placeholder {8}, the PasswordE
            // column.
            string _pwd = new RENBELIXCrypto().PSencrypt(this.Password.Text.Trim(), criptPwd);
            string _password = Default.DSQuotMarks(_pwd);

            Default.DSUtilLog(Default.savepvUser_UserName + ",Source saved: " + sDWCommit_DsSourceName + " - " + Default.GALVAZAActiveteName, "", Default.gAppCnstETLProdNam, Default.gAppCstiActionUserUICode, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, false);
            // The watchdog is switched off for the metadata write and switched back on in both
            // outcome branches below.
            Default.AsyncUICntrlUserWatchDog_Off();
            // Batch: stamps the session and Entity rows, then looks up an enabled DataSource by
            // key {0}; if none is found it inserts a MySQL row (TypeID 8) and returns
            // SCOPE_IDENTITY, otherwise it updates the row and returns the existing key. Because
            // this is a string.Format template, any literal brace added to the SQL must be
            // doubled.
            string sqlString = @"
                Declare @DS_Key int = 0; 
                UPDATE [EntityUserSession] SET[UpdatedAt] = GETDATE()  WHERE[RunID] = '" + Default.EnvrmProcessID + @"';
                UPDATE [Entity] SET [Page_Source_SavedAt] = Getdate(),[Page_Source_EditingUser] = " + Default.vUser_Key.Trim() + @",UpdatedAt = getdate() WHERE Entity_Key = {1};
                SELECT @DS_Key = [DataSource_key] FROM [DataSource] where [DataSource_key] = {0} AND Enabled = 1
                If @DS_Key = 0
                Begin
                  INSERT INTO[DataSource]
                    ([Entity_Key], TypeDesc,[TypeID],[Enabled],[Username],[PasswordE],[Name],[ServerName],[DBName], [Schema],CreatedAt,UpdatedAt) 
                    VALUES({1},'MySQL',8 , 1, '{2}','{8}','{4}','{5}',{6},{7},getdate(),getdate())
                   SELECT SCOPE_IDENTITY() AS DataSource_key
                end
                else
                Begin
                    UPDATE[DataSource]
                      SET
                        [Entity_Key] = {1}, TypeDesc = 'MySQL',[TypeID] = 8 ,[Enabled] = 1 ,[Username] = '{2}', 
                        [PasswordE] = '{8}' ,[Name] = '{4}',[ServerName] = '{5}',
                        [DBName] = {6}, [Schema] = {7},UpdatedAt = getdate() where [DataSource_key] = {0} ;
                    SELECT @DS_Key AS DataSource_key
                end";
            // Placeholders: {0} record key, {1} entity key, {2} login, {4} alias, {5} "host:port",
            // {6} database literal or NULL, {7} schema value, {8} encrypted password.
            int newKey = Convert.ToInt32(Default.MetaDataSystem_ExecuteScalar(string.Format(sqlString, currDataSource.vDataSource_Key, Default.vEntity_Key,
                                                                            Default.DSQuotMarks(this.Username.Text.Trim()),
                                                                            this.Password.Text.Trim(),
                                                                            Default.DSQuotMarks(sDWCommit_DsSourceName),
                                                                            Default.DSQuotMarks(tServerName.Text.Trim() + ":" + tPort.Text.Trim()),
                                                                            this.cDBName.SelectedIndex < 0 ? "NULL" : "'" + Default.DSQuotMarks(this.cDBName.Items[this.cDBName.SelectedIndex].ToString()) + "'",
                                                                            sSchemaValue, _password)));
            // A key of 0 means the batch returned no row, and the user gets the credentials
            // message instead of a close.
            if (newKey != 0)
            {

                // A key not yet in the dictionary means a new row, so a new record is built, added
                // under that key and made current.
                if (!Default.dicDataSource.ContainsKey(newKey))
                {
                    var newCurrDataSource = new DSDatasource()
                    {
                        vDataSource_TypeID = (int)DataSource_Type.MYSQL,
                        vDataSource_ServerName = tServerName.Text.Trim() + ":" + tPort.Text.Trim(),
                        vDataSource_DBName = this.cDBName.SelectedIndex >= 0 ? this.cDBName.Items[this.cDBName.SelectedIndex].ToString().Trim() : string.Empty,
                        vDataSource_Username = this.Username.Text.Trim(),
                        vDataSource_Password = this.Password.Text.Trim(),
                        vDataSource_StringConnection = sDataSource_StringConnect,
                        vDataSource_Key = newKey,
                        vDataSource_Name = sDWCommit_DsSourceName,
                        vDataSource_Schema = sSchema,
                        vDataSource_Alias = sDWCommit_DsSourceName
                    };

                    Default.dicDataSource.Add(newKey, newCurrDataSource);
                    this.currDataSource = newCurrDataSource;



                }
                else
                {
                    // An existing key is edited in place through DSToolkit with the same field
                    // values that a new record would get.
                    DSToolkit.DSDatasourceEdit(currDataSource.vDataSource_Key, (DSDatasource dtsAux) => {
                        dtsAux.vDataSource_TypeID = (int)DataSource_Type.MYSQL;
                        dtsAux.vDataSource_ServerName = tServerName.Text.Trim() + ":" + tPort.Text.Trim();
                        if (this.cDBName.SelectedIndex >= 0)
                        {
                            dtsAux.vDataSource_DBName = this.cDBName.Items[this.cDBName.SelectedIndex].ToString().Trim();
                        }
                        else
                        {
                            dtsAux.vDataSource_DBName = string.Empty;
                        }
                        
                        dtsAux.vDataSource_Username = Username.Text.Trim();
                        dtsAux.vDataSource_Password = Password.Text.Trim();
                        dtsAux.vDataSource_StringConnection = sDataSource_StringConnect;
                        dtsAux.vDataSource_Name = sDWCommit_DsSourceName;
                        dtsAux.vDataSource_Schema = sSchema;
                        dtsAux.vDataSource_Alias = sDWCommit_DsSourceName;
                    });
                    
                }

                // Reads back Entity.UpdatedAt only when it still equals Page_Source_SavedAt for
                // this user, i.e. the stamp written by the batch above; style 126 output has its
                // 'T' replaced with a space.
                if (!string.IsNullOrEmpty(Default.vEntity_Key))
                {
                    string crtUpdatedAt = null;
                    crtUpdatedAt = Default.MetaDataSystem_ExecuteScalar_String(@"
                SELECT Top 1 Replace(convert(char(23), [UpdatedAt], 126), 'T', ' ') as UpdatedAt 
                    FROM Entity 
                        WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = " + Default.vEntity_Key + @" AND 
                            Page_Source_SavedAt = UpdatedAt AND [Page_Source_EditingUser] = " + Default.vUser_Key.Trim(), true);

                    // A null result leaves the cached timestamps unchanged.
                    if (crtUpdatedAt != null) { Default.vEntity_UpdatedAt = Default.vEntity_Source_SavedAt = crtUpdatedAt; };
                };
                
                Default.AsyncUICntrlUserWatchDog_On();
                // OK is the signal that bSaveall_Click and button1_Click_1 check after this method
                // returns.
                this.DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                Default.AsyncUICntrlUserWatchDog_On();
                MessageBox.Show("The connection failed. Please check the credentials", this.Text.ToString(),
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Only Return reloads the list; the current selection is remembered first so it can be
        /// restored.
        /// </summary>
        private void cDBName_KeyDown(object sender, KeyEventArgs e)
        {

            String cDataBase = String.Empty;
            
            if (this.cDBName.SelectedIndex >= 0)
            {
                cDataBase = this.cDBName.Items[this.cDBName.SelectedIndex].ToString();
            }

            if (e.KeyData == Keys.Return)
            {
                String connection = GetConnectionMySQL();

                try
                {
                    // create new object MySqlConnection and open connection 
                    using (MySqlConnection databaseConnection = new MySqlConnection(connection))
                    {
                        databaseConnection.Open();

                        //Recupera todas as bases de dados MySql  O uso do MySQLCommand cria a query 
                        MySqlCommand query = new MySqlCommand(@"SELECT schema_name FROM information_schema.schemata 
                                                            WHERE LOWER(schema_name) NOT IN ('information_schema','sys','mysql','performance_schema') 
                                                            ORDER BY schema_name", databaseConnection) { CommandTimeout = 0 };
                        // The list is cleared only after the connection opens, so a failed open or
                        // command setup is handled by the catch below, which also clears it.
                        this.cDBName.Items.Clear();

                        MySqlDataReader reader = query.ExecuteReader();
                       
                        while (reader.Read()) { this.cDBName.Items.Add(reader.GetValue(0).ToString()); }

                        databaseConnection.Close();
                        query.Dispose();
                        
                        this.cDBName.DropDownStyle = ComboBoxStyle.DropDownList;
                        this.cDBName.Refresh();

                        if (!string.IsNullOrEmpty(cDataBase))
                        {
                            if (this.cDBName.Items.Count > 0)
                            {
                                int index = this.cDBName.Items.IndexOf(cDataBase);
                                // IndexOf gives -1 when the old name is no longer on the server,
                                // which leaves nothing selected.
                                this.cDBName.SelectedIndex = index;
                            }
                        }
                      }
                }
                catch (Exception) { this.cDBName.Items.Clear(); }
            }
        }

        private void BSkip_Click(object sender, EventArgs e)
        {
            // Skip leaves without saving and sets ConfigNavgate to 2 for the caller.
            Default.ConfigNavgate = 2;
            Close();
        }

        private void BConnsct_Click(object sender, EventArgs e)
        {
            Default.ConfigNavgate = 2;
            // ConfirmReturn is cleared first, so the form closes here only if the connect path
            // reached its end and set it true again.
            Default.ConfirmReturn = false;
            bSaveall_Click(sender, e);
            if (Default.ConfirmReturn)
                Close();
        }

        private void button1_Click_1(object sender, EventArgs e)
        {
            // Hidden Save variant used in install mode: sets the navigation flag, saves, and
            // closes on OK.
            Default.ConfigNavgate = 2;
            bSaveN_Click(sender, e);
            if (this.DialogResult == DialogResult.OK)
                Close();
        }

        private void bRefresh_Click(object sender, EventArgs e)
        {
            // Refresh reuses the Return-key reload path with a synthetic key event.
            cDBName_KeyDown(sender, new KeyEventArgs(Keys.Return));
        }

        private void cDBName_SelectedIndexChanged(object sender, EventArgs e)
        {
            // While the alias still contains the default new-source name, picking a database
            // copies its name into the alias; this match is case-sensitive, unlike
            // AliasContainsDefaultName.
            if (tDNS.Text.Contains(Default.SDataSource_NewName) && cDBName.SelectedItem != null && cDBName.SelectedItem.ToString().Trim() != string.Empty)
            {
                tDNS.Text = cDBName.SelectedItem.ToString();
            }
        }

        private void bhelp_Click(object sender, EventArgs e)
        {
            // Opens the help page by passing its web address to Process.Start.
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo = new System.Diagnostics.ProcessStartInfo("https://kb.vendor.example/etl-for-mysql");
            p.Start();
        }


        private void tDNS_TextChanged(object sender, EventArgs e)
        {
            // "DW" in any letter case is reserved: the save and connect buttons are disabled until
            // the alias text changes to anything else.
            if (tDNS.Text.ToUpper().Equals("DW"))
            {
                MessageBox.Show(Default.EnvrmDSDWNam + " Alias is a reserved word, please choice another one.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                EnableDisableButtons(false);
            }
            else
            {
                EnableDisableButtons(true);
            }
        }

        /// <summary>
        /// Sets all four save and connect buttons, including the ones hidden outside install mode,
        /// to the same state.
        /// </summary>
        private void EnableDisableButtons(bool _enabled = false)
        {
            BSave.Enabled       = _enabled;
            BCommit.Enabled     = _enabled;
            BConnsct.Enabled    = _enabled;
            button1.Enabled     = _enabled;

        }

    }
}
