/*
 * Edits one Microsoft SQL Server data source held in Default.dicDataSource and saves it to the
 * metadata database. DataS_Load copies the record into the controls. The database dropdown is
 * filled from sys.databases when it is entered empty, when Return is pressed in it, or when the
 * refresh button is clicked. Each save path builds a connection string from the authentication
 * index; bSave_Click also opens it as a test. SaveDsSqlServer then runs one batch that inserts or
 * updates the DataSource row, updates the in-memory record and closes the form. Static Default
 * flags such as ConfirmReturn, ConfigNavgate and changeDataSource carry the outcome to the
 * callers. The eye and padlock buttons, with beyeShow, decide whether the password can be viewed
 * and edited, and that choice is saved with the record.
 */
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvveRo {
    public partial class CTDataSSQL : Form {

        /// <summary>
        /// The record being edited, taken from Default.dicDataSource by key. SaveDsSqlServer
        /// replaces it with a newly built record when the saved key was not yet in the dictionary.
        /// </summary>
        public DSDatasource currDataSource { get; set; }

        //visible eye to show password
        bool beyeShow = false;
        /// <summary>
        /// Holds the stored PWDisplay value as it was at load time, while beyeShow follows the
        /// current lock state. bPadlock_Click reads this copy to decide whether unlocking clears
        /// the password box.
        /// </summary>
        bool bDefaulteyeShow = false;

        /// <summary>
        /// Edits the dictionary entry under key 0. Because the save batch finds no enabled row for
        /// key 0, saving from this form inserts a new DataSource row.
        /// </summary>
        public CTDataSSQL() {
            InitializeComponent();
            currDataSource = Default.dicDataSource[0];
        }

        /// <summary>
        /// Edits the dictionary entry under dsKey, which must already be present in
        /// Default.dicDataSource.
        /// </summary>
        public CTDataSSQL(int dsKey) {
            InitializeComponent();
            currDataSource = Default.dicDataSource[dsKey];
        }
        public bool Inserting { get; set; }
        private void DataS_Load(object sender, EventArgs e) {
            // The lock flag is cleared before the controls are filled and set again at the end of
            // the handler, so it is off only while the load assignments run.
            Default.gAppFlagLockAtivate = false;
            tServerName.Text = currDataSource.vDataSource_ServerName.ToString().Trim();
            tDNS.Text = currDataSource.vDataSource_Name.ToString().Trim();
            Username.Text = currDataSource.vDataSource_Username.ToString().Trim();
            Password.Text = currDataSource.vDataSource_Password.ToString().Trim();
            //O check da template so pode estar seleccionado se nao for um projecto 
            checkBox1.Enabled = (Default.vDataWarehouse_MultiTenant == null || Default.vDataWarehouse_MultiTenant.ToString().Trim() != "1");
            // This is a provisional value; the stored authentication type replaces it further
            // down.
            Autentication.SelectedIndex = 0;

            if (checkBox1.Enabled) {
                try {
                    // When the template box is usable, its checked state mirrors whether the
                    // record has a schema. SaveDsSqlServer writes the alias as the schema only
                    // when the box is checked.
                    checkBox1.Checked = !string.IsNullOrEmpty(currDataSource.vDataSource_Schema);
                }
                catch (Exception) {

                    checkBox1.Checked = false;
                }
                

            }
            


            if (currDataSource != null) {
                beyeShow = false;
                tServerName.Text = currDataSource.vDataSource_ServerName.ToString().Trim();
                Username.Text = currDataSource.vDataSource_Username.ToString().Trim();
                Password.Text = currDataSource.vDataSource_Password.ToString().Trim();
            }

            AutenticationW.Checked = true;
            AutenticationSQL.Checked = false;
            // Both eye flags take the stored PWDisplay before SelectedIndex is assigned. If
            // Autentication_SelectedIndexChanged runs for that change, it therefore reads the
            // stored value when it enables the password box.
            bDefaulteyeShow = beyeShow =  currDataSource.vDataSource_PWDisplay;
            Autentication.SelectedIndex = currDataSource.vDataSource_AutenticationType;

            // A stored database name becomes the only list item and is selected at index 0.
            // GetConnectionSqlServer can then read it without querying the server. With no stored
            // name, the refresh button is shown so the list can be loaded.
            if (!string.IsNullOrEmpty(currDataSource.vDataSource_DBName)) {
                cDBName.Items.Clear();
                cDBName.Items.Add(currDataSource.vDataSource_DBName);
                if (cDBName.Items.Count > 0) {
                    int index = cDBName.Items.IndexOf(currDataSource.vDataSource_DBName);
                    cDBName.SelectedIndex = index;
                }
            }
            else {
                bRefresh.Visible = true;
            }
            lResale.Text = Default.sInterface_footnote.ToString().Trim();
            // Configure install config mode for Connect,Skip actions
            if (Default.gAppFlagInstall_Config_Mode) {
                BConnsct.Visible = true;
                BSkip.Visible = true;

                BConnsct.Location = BCommit.Location;
                BSkip.Location = BSave.Location;

                BCommit.Visible = BSave.Visible = bCancel.Visible = FTitle.Visible = false;
                FTitle2.Visible = true;
                FTitle3.Visible = true;
                FTitle3.Text = "Connect to your " + Default.vEntity_SourceSystem.ToString();
                FTitle3.Location = new Point(0, 22);
            }
            changeDsButton1.RemoveCurrentDSoption();
            // The change-source button is shown only when no change request is pending
            // (changeDataSource below 0) and the record is not the new-record key 0. Both shared
            // navigation values are then reset so later handlers start from -1 and 0.
            changeDsButton1.Visible = (Default.changeDataSource < 0 && this.currDataSource.vDataSource_Key != 0);
            agentConfigButton1.CurrentDatasourceKey = currDataSource.vDataSource_Key;
            Default.changeDataSource = -1;
            Default.ConfigNavgate = 0;
            Default.gAppFlagLockAtivate = true;
            toolTipBtn.SetToolTip(this.bRefresh, "Reload DB list");
        }

        private void AutenticationW_CheckedChanged(object sender, EventArgs e) {
        }

        private void AutenticationSQL_CheckedChanged(object sender, EventArgs e) {
        }

        /// <summary>
        /// Returns true when the alias is blank, or when it contains SDataSource_NewName with case
        /// ignored. For example, with a default name of "New Source", the alias "my new source 2"
        /// returns true and Validate rejects it.
        /// </summary>
        private bool AliasContainsDefaultName() {
            return tDNS.Text.ToUpper().Contains(Default.SDataSource_NewName.ToUpper().Trim()) ||
                string.IsNullOrEmpty(tDNS.Text.Trim());
        }

        /// <summary>
        /// Builds the full connection string, including Initial Catalog, from the selected database
        /// item. Index 0 gives SSPI, 1 gives SQL login, and 2 and 3 both give user and password
        /// with Active Directory Password. Any other index gives Active Directory Integrated. With
        /// no selected database, Items[-1] throws and the method returns an empty string. Opening a
        /// SqlConnection with that empty string throws, so bSave_Click reports a failed connection.
        /// </summary>
        private string GetConnectionSqlServer() {
            string ret;
            try {

                switch (Autentication.SelectedIndex) {
                    case 0: //Windows Autentication
                        ret = "Data Source=" + tServerName.Text.Trim() + 
                              ";Initial Catalog = " + cDBName.Items[cDBName.SelectedIndex].ToString().Trim() + 
                              ";Integrated Security=SSPI;Persist Security Info=False;";
                        break;
                    case 1: //Sql Server Autentication
                        ret = "Data Source=" + tServerName.Text.Trim() + 
                              ";Initial Catalog = " + cDBName.Items[cDBName.SelectedIndex].ToString().Trim() + 
                              ";Persist Security Info=True;User ID=" + Username.Text.Trim() + ";Password='" + Password.Text.Trim() + "';";
                        break;
                    case 2: //Azure Active Directory - Universal with MFA
                        ret = "Data Source=" + tServerName.Text.Trim() + 
                              ";Initial Catalog = " + cDBName.Items[cDBName.SelectedIndex].ToString().Trim() +
                              ";User ID=" + Username.Text.Trim() + ";Password='" + Password.Text.Trim() + "';Authentication=Active Directory Password;";
                        break;
                    case 3: //Azure Active Directory - Password
                        ret = "Data Source=" + tServerName.Text.Trim() + 
                              ";Initial Catalog = " + cDBName.Items[cDBName.SelectedIndex].ToString().Trim() + 
                              ";User ID=" + Username.Text.Trim() + ";Password='" + Password.Text.Trim() + "';Authentication=Active Directory Password;";
                        break;
                    default: //Azure Active Directory - Integrated
                        ret = "Data Source=" + tServerName.Text.Trim() +
                              ";Initial Catalog = " + cDBName.Items[cDBName.SelectedIndex].ToString().Trim() +
                              ";Authentication=Active Directory Integrated;";
                        break;
                }
            }
            catch (Exception )
            {
                ret = string.Empty;
            }

            return ret;
        }

        private void bCancel_Click(object sender, EventArgs e) {
            if (Default.dataSourceToChange != null) {
                // A pending dataSourceToChange is given the current record through CopyNoPK and
                // then set to null, so no later form acts on the same request.
                Default.dataSourceToChange.CopyNoPK(this.currDataSource);
                Default.dataSourceToChange = null;
            }
            Close();
        }

        /// <summary>
        /// Fills the database list only when it is empty. The connection string has no Initial
        /// Catalog because it only has to reach sys.databases.
        /// </summary>
        private void comboBox1_Enter(object sender, EventArgs e) {
            //If the combobox has no databases, load them from the server
            if (cDBName.Items.Count == 0) {

                object selectedAutentication = Autentication.SelectedItem;//Expliot autentication type

                string sConnection;
                // The switch runs only when the selected item is a boxed int. Any other kind of
                // item falls to the Windows integrated string.
                if (selectedAutentication is int) {
                    switch ((int)selectedAutentication) {
                        case 1://Sql Server Autentication
                            sConnection = "Persist Security Info=True;User ID=" + Username.Text.Trim() + ";Password='" + Password.Text.Trim() + 
                                          "';Data Source=" + tServerName.Text.Trim() + ";";
                            break;
                        case 2://Azure Active Directory - Universal with MFA
                            sConnection = "Data Source=" + tServerName.Text.Trim() + ";User ID=" + Username.Text.Trim() + ";Password='" + 
                                          Password.Text.Trim() + "';Authentication=Active Directory Password;";
                            break;
                        case 3://Azure Active Directory - Password
                            sConnection = "Integrated Security=SSPI;Persist Security Info=False;Data Source=" + tServerName.Text.Trim() + ";";
                            break;
                        default://Windows Autentication
                            sConnection = "Integrated Security=SSPI;Persist Security Info=False;Data Source=" + tServerName.Text.Trim() + ";";
                            break;
                    }
                }
                else {
                    sConnection = "Integrated Security=SSPI;Persist Security Info=False;Data Source=" + tServerName.Text.Trim() + ";";
                }

                // The server is queried only when CheckIfExistControlConnectElement approves this
                // data source key. Otherwise the stored database name, if there is one, is added
                // as the only choice.
                if (RENBELIXParameters.CheckIfExistControlConnectElement(currDataSource.vDataSource_Key)) {
                    try {
                        using (System.Data.SqlClient.SqlConnection sqlConnection = new System.Data.SqlClient.SqlConnection(sConnection)) {
                            sqlConnection.Open();
                            System.Data.SqlClient.SqlCommand sqlCommad =
                                new System.Data.SqlClient.SqlCommand("SELECT name FROM sys.databases order by 1 ;", sqlConnection) {
                                    CommandTimeout = 0
                                };
                            System.Data.SqlClient.SqlDataReader rDataReader = sqlCommad.ExecuteReader();
                            while (rDataReader.Read()) {
                                cDBName.Items.Add(rDataReader.GetValue(0).ToString());
                            }
                            sqlConnection.Close();

                            // After a successful load the style becomes DropDownList, so only
                            // listed names can be picked from then on.
                            cDBName.DropDownStyle = ComboBoxStyle.DropDownList;
                            cDBName.Refresh();
                        }
                    }
                    catch (Exception) {//MSSQL connection error
                        // Any connection or query error leaves the list empty, so the next Enter
                        // event tries again.
                        cDBName.Items.Clear();
                    }
                }
                else if (currDataSource != null && !string.IsNullOrEmpty(currDataSource.vDataSource_DBName)) {
                    cDBName.Items.Add(currDataSource.vDataSource_DBName);
                }
            }
        }



        private void bSave_Click(object sender, EventArgs e) {

            // Validation failures show their own message and stop the save before any connection
            // is tried.
            if (!Validate(this.tDNS.Text.Trim())) return;

            // A name typed into an empty list is added as the only item and selected, so
            // GetConnectionSqlServer finds a selection. For example, typing "Sales" gives Items
            // ["Sales"] with index 0.
            if (cDBName.Items.Count == 0 && !string.IsNullOrEmpty(cDBName.Text.ToString())) {
                cDBName.Items.Add(cDBName.Text.ToString());
                cDBName.SelectedIndex = 0;
            }

            string sConnection = GetConnectionSqlServer();
            // testa  a connection
            try {
                // The connection is opened only as a test and disposed at once. On failure the
                // user sees the driver message and nothing is saved.
                using (System.Data.SqlClient.SqlConnection sqlConnection = new System.Data.SqlClient.SqlConnection(sConnection)) {
                    sqlConnection.Open();
                }
            }
            catch (Exception er) {
                MessageBox.Show("The connection failed. Please check the credentials: \r\n" + er.Message, Text.ToString(),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1
                );
                return;
            }
            try {
                SaveDsSqlServer(sConnection);    
                // The dictionary is reloaded for the saved key, or for key 0 when there is no
                // current record. ConfirmReturn set to true tells BConnsct_Click that this path
                // reached the end.
                Default.FillDictionaryDatasource(currDataSource == null ? 0 : currDataSource.vDataSource_Key);
                Default.ConfirmReturn = true;
                Default.changeDataSource =  -1;
            }
            catch (Exception er) {
                MessageBox.Show("The connection failed. Please check the credentials: \r\n" + er.Message, Text.ToString(),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1
                    );
            }
        }

        /// <summary>
        /// Runs three checks in order. A generic or blank alias fails, then invalid characters
        /// fail, and both show a warning. Last, SearchSameDsn is called when a current record
        /// exists; if it returns true, validation fails with no message from this method.
        /// </summary>
        private bool Validate(string textField) {
            if (this.AliasContainsDefaultName()) {
                MessageBox.Show("You need to name the Alias in a more contested way. " +
                       "\r\nThe name '" + textField + "' is too generic it could confuse you in the near future!",
                       Text.ToString(),
                       MessageBoxButtons.OK,
                       MessageBoxIcon.Warning,
                       MessageBoxDefaultButton.Button1
                   );
                return false;
            }

            if (!Default.ValidTextName(this.tDNS.Text)) {
                MessageBox.Show("Invalid characters in. The name \r\n" + "'" + textField + "' are not allowed!",
                       Text.ToString(),
                       MessageBoxButtons.OK,
                       MessageBoxIcon.Warning,
                       MessageBoxDefaultButton.Button1
                   );
                return false;
            }

            if (this.currDataSource != null && Default.SearchSameDsn(this.tDNS.Text, Text, this.currDataSource.vDataSource_Key)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves without first testing the connection and sets ConfirmReturn to false. Status is
        /// reset to None on the current record before the save is tried, so the reset stays even if
        /// the save throws.
        /// </summary>
        private void button1_Click(object sender, EventArgs e) {
            if (!Validate(this.tDNS.Text.Trim())) return;
            currDataSource.vDataSource_Status = DataSourceStatus.None;
            if (cDBName.Items.Count == 0 && !string.IsNullOrEmpty(cDBName.Text.ToString())) {
                cDBName.Items.Add(cDBName.Text.ToString());
                cDBName.SelectedIndex = 0;
            }

            string sConnection = GetConnectionSqlServer();

            try {
                SaveDsSqlServer(sConnection);
                Default.ConfirmReturn = false;//To be used in Select Datasourcetype where we save templates and extractions
                Default.changeDataSource = -1;

            }
            catch (Exception er) {
                MessageBox.Show("The connection failed. Please check the credentials: \r\n" + er.Message, Text.ToString(),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1
                    );
            }
        }

        private void SaveDsSqlServer(string sDataSource_StringConnect ) {
            string sDWCommit_DsSourceName = tDNS.Text.Trim();
            // The in-memory schema is the alias text or the literal text "NULL". sSchemaValue is
            // the SQL form: a quoted alias or an unquoted NULL.
            string sSchema = checkBox1.Checked ? sDWCommit_DsSourceName.ToString() : "NULL";
            string sSchemaValue = checkBox1.Checked ? "'" + Default.DSQuotMarks(sDWCommit_DsSourceName) + "'" : "NULL";
            // When UserUIWDScBlockUse holds a value, the save is only logged and the method
            // returns. The form stays open and nothing is written.
            if(!string.IsNullOrEmpty(Default.UserUIWDScBlockUse))
            {
                Default.DSUtilLog("These changes cannot be saved because, " + Default.UserUIWDNotificatin, "", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, true);
                return;
            }

            //*PSencrypt -  
            bool sDisplay = this.bEye.Enabled;
            string password = Default.DSQuotMarks(new EvveRo.RENBELIX.RENBELIXCrypto().PSencrypt(Password.Text.Trim(),sDisplay)); //*encript

            string sSaveLog = Default.savepvUser_UserName + ",Source saved: " + sDWCommit_DsSourceName + " - " + Default.GALVAZAActiveteName;
            Default.DSUtilLog(sSaveLog, "", Default.gAppCnstETLProdNam, Default.gAppCstiActionUserUICode, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, false);
            // The watchdog is switched off before the writes and switched on again in both result
            // branches below.
            Default.AsyncUICntrlUserWatchDog_Off(); // Deny watch dog to interfer 

            // @DS_Key stays 0 unless an enabled row has key {0}. In that case a row is inserted
            // and SCOPE_IDENTITY is returned; otherwise that row is updated and its key is
            // returned. Editing enabled key 12 returns 12, while a new form with key 0 returns the
            // new identity. Page_Source_SavedAt and UpdatedAt on Entity are set by the same
            // statement, which is what the read-back query further down matches on.
            string dsResult = @"
                Declare @DS_Key int = 0; 
                UPDATE [EntityUserSession] SET[UpdatedAt] = GETDATE()  WHERE[RunID] = '" + Default.EnvrmProcessID + @"';
                UPDATE [Entity] SET [Page_Source_SavedAt] = Getdate(),[Page_Source_EditingUser] = " + Default.vUser_Key.Trim() + @",UpdatedAt = getdate() WHERE Entity_Key = {1};
                SELECT @DS_Key = [DataSource_key] FROM [DataSource] where [DataSource_key] = {0} AND Enabled = 1
                If @DS_Key = 0
                Begin
                  INSERT INTO[DataSource]
                    ([Entity_Key], TypeDesc,[TypeID],[Enabled],[Username],[PasswordE],[Name],[ServerName],[DBName], [Schema],CreatedAt,UpdatedAt,[AuthenticationType]) 
                    VALUES({1},'MS SQL Server',0 , 1, '{2}','{8}','{4}','{5}',{6},{7},getdate(),getdate(),{9} )
                   SELECT SCOPE_IDENTITY() AS DataSource_key
                end
                else
                Begin
                    UPDATE[DataSource]
                      SET
                        [Entity_Key] = {1}, TypeDesc = 'MS SQL Server',[TypeID] = 0 ,[Enabled] = 1 ,[Username] = '{2}', 
                        [PasswordE] ='{8}',[Name] = '{4}',[ServerName] = '{5}',
                        [DBName] = {6}, [Schema] = {7},UpdatedAt = getdate(),[AuthenticationType] = {9} where [DataSource_key] = {0} ;
                    SELECT @DS_Key AS DataSource_key
                end";
            // The string[] is taken as the whole params object[] argument, so array entry i fills
            // placeholder {i}. The database entry is an unquoted NULL when nothing is selected.
            dsResult = string.Format(dsResult,
                    new string[] {

                    currDataSource.vDataSource_Key.ToString(),//--@DataSource_key int
                    Default.vEntity_Key, // @Entity_Key int
                    Default.DSQuotMarks(Username.Text.Trim()), // @Username nvarchar(50)
                    Password.Text.Trim(), // @PasswordE nvarchar(50)
                    Default.DSQuotMarks(sDWCommit_DsSourceName), //@Name nvarchar(100)
                    Default.DSQuotMarks(tServerName.Text.Trim()), // @ServerName nvarchar(50)
                    cDBName.SelectedIndex<0? "NULL": "'" + Default.DSQuotMarks(cDBName.Items[cDBName.SelectedIndex].ToString()) + "'", // @DBName nvarchar(50)
                    sSchemaValue,
                    password, 
                    Autentication.SelectedIndex.ToString()
            });

            // A result of 0 is treated as a failed save. Any non-zero key updates the cached
            // record.
            int dsKey = Convert.ToInt32(Default.MetaDataSystem_ExecuteScalar(dsResult));
            if (dsKey != 0) {
                // A new key gets a fresh DSDatasource that also becomes currDataSource. The
                // in-memory record keeps the typed password, while the row stores the PSencrypt
                // output.
                if (!Default.dicDataSource.ContainsKey(dsKey)) 
                {
                    DSDatasource newSource = new DSDatasource() {
                        vDataSource_TypeID = (int)DataSource_Type.MSSQL, // @TypeID as int,
                        vDataSource_ServerName = tServerName.Text.Trim(), //@ServerName as nvarchar(50),
                        vDataSource_DBName = cDBName.SelectedIndex >= 0 ? cDBName.Items[cDBName.SelectedIndex].ToString().Trim() : string.Empty, //@DBName as nvarchar(50),
                        vDataSource_Username = Username.Text.Trim(), //@Username as nvarchar(50),
                        vDataSource_Password = Password.Text.Trim(), //@PasswordE as nvarchar(50),
                        vDataSource_AutenticationType = Autentication.SelectedIndex,
                        vDataSource_PWDisplay = sDisplay ,
                        vDataSource_StringConnection = sDataSource_StringConnect,
                        vDataSource_Key = dsKey,
                        vDataSource_Name = sDWCommit_DsSourceName, //in name as nvarchar(100);
                        vDataSource_Schema = sSchema,
                        vDataSource_Alias = sDWCommit_DsSourceName
                    };
                    Default.dicDataSource.Add(dsKey, newSource);
                    currDataSource = newSource;
                }
                else {
                    // For a key already cached, the existing entry is edited in place through
                    // DSToolkit with the same values the new-record branch would set.
                    DSToolkit.DSDatasourceEdit(currDataSource.vDataSource_Key, (dtsAux) => {
                        dtsAux.vDataSource_TypeID = (int)DataSource_Type.MSSQL; // @TypeID as int,
                        dtsAux.vDataSource_ServerName = tServerName.Text.Trim(); //@ServerName as nvarchar(50),
                        if (cDBName.SelectedIndex >= 0) {
                            dtsAux.vDataSource_DBName = cDBName.Items[cDBName.SelectedIndex].ToString().Trim(); //@DBName as nvarchar(50),
                        }
                        else {
                            dtsAux.vDataSource_DBName = string.Empty;
                        }
                        dtsAux.vDataSource_Username = Username.Text.Trim(); //@Username as nvarchar(50),
                        dtsAux.vDataSource_Password = Password.Text.Trim(); //@PasswordE as nvarchar(50),
                        dtsAux.vDataSource_AutenticationType = Autentication.SelectedIndex;
                        dtsAux.vDataSource_PWDisplay = sDisplay;
                        dtsAux.vDataSource_StringConnection = sDataSource_StringConnect;
                        dtsAux.vDataSource_Name = sDWCommit_DsSourceName; //in name as nvarchar(100);
                        dtsAux.vDataSource_Schema = sSchema;
                        dtsAux.vDataSource_Alias = sDWCommit_DsSourceName;

                    });
                }

                // Reads back UpdatedAt as "yyyy-mm-dd hh:mi:ss.mmm" by taking 23 characters of
                // style 126 and replacing the T. A row is returned only while Page_Source_SavedAt
                // still equals UpdatedAt and this user is the editing user. A null result leaves
                // both cached timestamps unchanged.
                if (!string.IsNullOrEmpty(Default.vEntity_Key)) {
                    string query = null;
                    query = Default.MetaDataSystem_ExecuteScalar_String(
                    @"
                SELECT Top 1 Replace(convert(char(23), [UpdatedAt], 126), 'T', ' ') as UpdatedAt 
                    FROM Entity 
                        WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = " + Default.vEntity_Key +
                                    @" AND Page_Source_SavedAt = UpdatedAt AND [Page_Source_EditingUser] = " + Default.vUser_Key.Trim()
, true
                    );

                    if (query != null) {

                        Default.vEntity_UpdatedAt = Default.vEntity_Source_SavedAt = query;
                    }
                }
                Default.AsyncUICntrlUserWatchDog_On(); // Reset watch dog to check for out of sinc status 
                this.Close();
            }
            else {
                Default.AsyncUICntrlUserWatchDog_On(); // Reset watch dog to check for out of sinc status 
                MessageBox.Show("The connection failed. Please check the credentials"
                            , Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
        }


        /// <summary>
        /// The current selection is captured first so that it can be re-selected after the reload.
        /// Keys other than Return do nothing further.
        /// </summary>
        private void cDBName_KeyDown(object sender, KeyEventArgs e) {
            //keep the currently selected database before reloading the list
            string currentText = string.Empty;
            if (cDBName.SelectedIndex >= 0) {
                currentText=cDBName.Items[cDBName.SelectedIndex].ToString();
            }
            

            if (e.KeyData == Keys.Return) {
                try {
                    string sConnection;
                    int selectedAutentication = Autentication.SelectedIndex; 
                    // Same index mapping as GetConnectionSqlServer, but without Initial Catalog,
                    // because only the server's database list is read.
                    switch (selectedAutentication) {
                        case 0://Windows Autentication
                            sConnection = "Data Source=" + tServerName.Text.Trim() + ";Integrated Security=SSPI;Persist Security Info=False;";
                            break;
                        case 1://Sql Server Autentication
                            sConnection = "Data Source=" + tServerName.Text.Trim() + ";Persist Security Info=True;User ID=" + Username.Text.Trim() + ";Password='" + Password.Text.Trim() + "';";
                            break;
                        case 2://Azure Active Directory - Universal with MFA
                            sConnection = "Data Source=" + tServerName.Text.Trim() + ";User ID=" + Username.Text.Trim() + ";Password='" + Password.Text.Trim() + "';Authentication=Active Directory Password;";
                            break;
                        case 3://Azure Active Directory - Password
                            sConnection = "Data Source=" + tServerName.Text.Trim() + ";User ID=" + Username.Text.Trim() + ";Password='" + Password.Text.Trim() + "';Authentication=Active Directory Password;";
                            break;
                        default://Azure Active Directory - Integrated
                            sConnection = "Data Source=" + tServerName.Text.Trim() + ";Authentication=Active Directory Integrated;";
                            break;
                    }

                    using (System.Data.SqlClient.SqlConnection sqlConnection = new System.Data.SqlClient.SqlConnection(sConnection)) {
                        sqlConnection.Open();

                        System.Data.SqlClient.SqlCommand sqlCommad =
                                new System.Data.SqlClient.SqlCommand("SELECT name FROM sys.databases order by 1 ;", sqlConnection) {
                                    CommandTimeout = 0
                                };

                        cDBName.Items.Clear();
                        System.Data.SqlClient.SqlDataReader rDataReader = sqlCommad.ExecuteReader();
                        while (rDataReader.Read()) {
                            cDBName.Items.Add(rDataReader.GetValue(0).ToString());
                        }
                        sqlConnection.Close();
                        sqlCommad.Dispose();

                        cDBName.DropDownStyle = ComboBoxStyle.DropDownList;
                        cDBName.Refresh();
                        // IndexOf returns -1 when the earlier database is no longer listed, which
                        // leaves the combo with no selection.
                        if (!string.IsNullOrEmpty(currentText) && cDBName.Items.Count > 0) {
                            int index = cDBName.Items.IndexOf(currentText);
                            cDBName.SelectedIndex = index;
                        }
                    }
                }
                catch (Exception) {//MSSQL connection error
                    // A failed reload empties the list, which drops the previous selection as
                    // well.
                    cDBName.Items.Clear();
                }
            }
        }

        private void BSkip_Click(object sender, EventArgs e) {
            // Value 2 is passed back through ConfigNavgate. The form closes without saving.
            Default.ConfigNavgate = 2;
            this.Close();
        }

        private void BConnsct_Click(object sender, EventArgs e) {
            Default.ConfigNavgate = 2;
            // ConfirmReturn is cleared first, so only a save that reaches its end in bSave_Click
            // sets it. Otherwise navigation returns to 0 and the form stays open.
            Default.ConfirmReturn = false;
            this.bSave_Click(sender, e); //save data 
            if (Default.ConfirmReturn) {
                this.Close();
            }
            else {
                Default.ConfigNavgate = 0;
            }
        }

        private void button1_Click_1(object sender, EventArgs e) {
            // Sets navigation to 2, runs the untested save, and closes the form whatever the
            // outcome.
            Default.ConfigNavgate = 2;
            this.button1_Click(sender, e);
            this.Close();
        }

        private void bRefresh_Click(object sender, EventArgs e) {
            // Reuses the Return-key reload by passing a synthetic KeyEventArgs for Keys.Return.
            cDBName_KeyDown(sender, new KeyEventArgs(Keys.Return));
        }

        private void cDBName_SelectedIndexChanged(object sender, EventArgs e) {
            // While the alias still contains the default new name (case-sensitive here), picking a
            // non-blank database copies its name into the alias.
            if ((tDNS.Text.Contains(Default.SDataSource_NewName)) && (cDBName.SelectedItem.ToString().Trim() != string.Empty)) {
                tDNS.Text = cDBName.SelectedItem.ToString();
            }
        }

        private void bhelp_Click(object sender, EventArgs e) {
            // Opens the help page through Process.Start.
            var ps = new System.Diagnostics.ProcessStartInfo("https://help.example/etl-for-ms-sql-server");
            var p = new System.Diagnostics.Process() { StartInfo = ps };
            p.Start();
        }

        private void tDNS_TextChanged(object sender, EventArgs e) {
            // "DW" is reserved in any letter case. It disables every save button until the alias
            // changes to anything else.
            if (tDNS.Text.ToUpper().Equals("DW")) {
                MessageBox.Show(Default.EnvrmDSDWNam + " Alias is a reserved word, please choice another one.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                EnableDisableButtons(false);
            }
            else {
                EnableDisableButtons(true);
            }
        }

        /// <summary>
        /// With no argument, all four save buttons are disabled.
        /// </summary>
        private void EnableDisableButtons(bool _enabled = false) {
            BSave.Enabled = _enabled;
            BCommit.Enabled = _enabled;
            BConnsct.Enabled = _enabled;
            button1.Enabled = _enabled;
        }

        #region EyePassword
        private void Autentication_SelectedIndexChanged(object sender, EventArgs e) {
            //first disable password and user, then enable them for the authentication types that use them
            lpassword.Enabled = Password.Enabled = lusername.Enabled = Username.Enabled = bPadlock.Enabled = bEye.Enabled = false;

            //Windows and Azure Active Directory - Integrated don't use password and user
            switch (Autentication.SelectedIndex) {
                // Index 2 is the only case that also turns on the padlock and eye at this step.
                case 2: //Azure Active Directory - Universal with MFA
                    lpassword.Enabled = Password.Enabled = bPadlock.Enabled = bEye.Enabled = lusername.Enabled = Username.Enabled = true;
                    break;

                case 1://Sql Server Autentication
                case 3://Azure Active Directory - Password
                    lpassword.Enabled = Password.Enabled = lusername.Enabled = Username.Enabled = true;
                    break;
                default:
                    
                    break;
            }

            // When credentials apply, the password box and eye follow beyeShow, and the padlock
            // stays usable. For example, SQL login with a locked password leaves the box and eye
            // disabled, and the padlock is the only way to unlock.
            if (Password.Enabled) {
                Password.Enabled = bEye.Enabled = this.beyeShow;
                bPadlock.Enabled = true;
            }
            eyeShow();
        }

        private void bEye_Click(object sender, EventArgs e) {
            // A PasswordChar of '\0' removes masking, so each click switches between masked and
            // plain text.
            if (Password.PasswordChar == '*') {
                Password.PasswordChar = '\0';
            }
            else {
                Password.PasswordChar = '*';
            }
            eyeShow();
        }

        private void bPadlock_Click(object sender, EventArgs e) {
            // An enabled eye means the password is unlocked, so this click locks it. The
            // confirmation defaults to No, and locking disables editing and viewing and masks the
            // box.
            if (bEye.Enabled) {
                if (
                        MessageBox.Show("Locked passwords cannot be viewed or unlocked. Lock password?", Default.gAppCnstETLProdNam, 
                                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == 
                                        DialogResult.No
                    ) {
                    return;
                }
                else {//not show password
                    this.bEye.Enabled = this.beyeShow = Password.Enabled = false;
                    Password.PasswordChar = '*';
                }
            }
            else {

                // When the record was loaded locked, unlocking empties the password box, so the
                // stored password is not shown and must be typed again.
                if(bDefaulteyeShow == false) { this.Password.Text = string.Empty; }
                this.bEye.Enabled = this.beyeShow = Password.Enabled = true;
            }
            eyeShow();
        }

        /// <summary>
        /// Sets both button images and tooltips from the current state. The eye follows the masking
        /// character, and the padlock follows whether the eye is enabled.
        /// </summary>
        private void eyeShow() {

            // if  show the pass
            if (Password.PasswordChar == '*') {//Eye cossed - show pass
                bEye.Image = global::EvveRo.Properties.Resources.password_show;
                toolTipBtn.SetToolTip(this.bEye, "Show password");
            }
            else
            {//if not show pass
                bEye.Image = global::EvveRo.Properties.Resources.password_hide;
                toolTipBtn.SetToolTip(this.bEye, "Hide password");
            }

            //If encrypt
            if (bEye.Enabled) {
                bPadlock.Image = global::EvveRo.Properties.Resources.password_lock;
                toolTipBtn.SetToolTip(this.bPadlock, "Lock password");
            }
            else
            {
                bPadlock.Image = global::EvveRo.Properties.Resources.password_unlock;
                toolTipBtn.SetToolTip(this.bPadlock,"Disable password lock");
            }
        }

        private void Password_TextChanged(object sender, EventArgs e) {
            // An empty password unlocks everything, so a new password can be typed and viewed.
            if (Password.Text == string.Empty) { bPadlock.Enabled = this.bEye.Enabled = this.beyeShow = true;}
            eyeShow();
        }

        #endregion EyePassword



    }
}
