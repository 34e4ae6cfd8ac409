/*
 * A Windows Forms dialog that binds one data source record to an ODBC System DSN and saves its
 * alias, credentials, schema option and identifier delimiters. On load it lists the DSNs found in
 * the registry and keeps the shared Default.ODBCList index-aligned with the list box, so a
 * selected index can be read from either one. Each save button goes through Save, which checks the
 * alias and then calls SaveDsOdbc. SaveDsOdbc builds the connection string, edits the in-memory
 * record, writes the metadata database in one batch and registers the resulting key in
 * Default.dicDataSource. Callers read the outcome through the shared Default.ConfirmReturn,
 * ConfigNavgate and changeDataSource values.
 */
using System;
using System.Windows.Forms;
using EvveRo.RENBELIX.Model;

namespace EvveRo
{
	public partial class CTDataSODBC_DNSs : System.Windows.Forms.Form
	{
		/// <summary>
		/// Opens the dialog on the record stored under key 0 in Default.dicDataSource. Key 0 is the
		/// case the form treats as not yet saved: it derives the alias automatically and hides the
		/// change-data-source button.
		/// </summary>
		public CTDataSODBC_DNSs()
		{
			this.InitializeComponent();
			this.currDataSource = Default.dicDataSource[0];

		}

        /// <summary>
        /// Opens the dialog on an existing record; dsKey must already be a key in
        /// Default.dicDataSource.
        /// </summary>
        public CTDataSODBC_DNSs(int dsKey)
        {
            this.InitializeComponent();
            this.currDataSource = Default.dicDataSource[dsKey];

        }
        /// <summary>
        /// Replaced by the newly built record after a save inserts a new row, so later saves update
        /// that row instead of inserting again.
        /// </summary>
        public DSDatasource currDataSource{get; set;}
		/// <summary>
		/// The lock flag is cleared here and set again at the end of the handler, so it stays false
		/// while the form is being filled.
		/// </summary>
		private void ODBCLSDNS_Load(object sender, System.EventArgs e)
		{
			Default.gAppFlagLockAtivate = false;
			int aInt = 0;
			this.lResale.Text = String.Empty;
			// Lays out each list row as the DSN name padded to 30 characters, then the driver text
			// padded to 60, then an empty third column.
			string MypatternsF = "{0, -30} {1, -60} {2, -5}";
			this.lSelect.Items.Clear();
			// Clearing both lists keeps them aligned: every row added to lSelect below is paired
			// with one ODBCList entry at the same index.
			Default.ODBCList.Clear();
			// Schema naming is available only when the multi-tenant flag is not "1"; a null flag
			// counts as single-tenant.
			this.chkSchema.Enabled = (Default.vDataWarehouse_MultiTenant == null || Default.vDataWarehouse_MultiTenant.ToString().Trim() != "1");
			if (chkSchema.Enabled)
			{
				// The box starts checked when the record already has a schema; any exception
				// leaves it unchecked.
				try { this.chkSchema.Checked = !String.IsNullOrEmpty(this.currDataSource.vDataSource_Schema); }
				catch (Exception) { chkSchema.Checked = false; }
			}

            // Each value name under this key is a System DSN name, and its value is the driver
            // description shown in the second column. If the key is missing, the list stays empty.
            Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\ODBC\\ODBC.INI\\ODBC Data Sources");
			if (registryKey != null)
			{
				foreach (string registryKey2 in registryKey.GetValueNames())
				{
					this.lSelect.Items.Add(String.Format(MypatternsF, registryKey2.ToString().Trim(), registryKey.GetValue(registryKey2, "").ToString(), "").ToString());
					Default.ODBCList.Add(registryKey2.ToString().Trim().ToString().Trim());
				}
			}
			{
				// DSNs found only in the 32-bit registry view are not added. The first such name
				// only sets the title text.
				Microsoft.Win32.RegistryKey lMDNS1 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\WOW6432Node\\ODBC\\ODBC.INI\\ODBC Data Sources");
				if (lMDNS1 != null)
				{
					foreach (string xKey in lMDNS1.GetValueNames())
					{
						aInt = Default.ODBCList.IndexOf(xKey.ToString().Trim());
						if (aInt < 0)
						{
							FTitle2.Text = String.Format("ODBC {0}-bit", Default.EnvrmPltfmBits);
							break;
						}
					}
				}

				this.tAlias.Text = this.currDataSource.vDataSource_Alias.Trim();

				// Clears the record's stored connection string on every load. The credentials menu
				// item only opens its dialog while this string is empty, so it works again after
				// each reload.
				DSToolkit.DSDatasourceEdit(currDataSource.vDataSource_Key, (dtsAux) => { dtsAux.vDataSource_StringConnection = string.Empty;	});

				if (this.currDataSource.vDataSource_ODBC_DNS != "")
				{
					// A saved DSN that is no longer installed gets an "Unknown" row and is
					// selected, but Save stays disabled. ODBCList.Add's return value serves as the
					// row index because both lists grew by one.
					aInt = Default.ODBCList.IndexOf(this.currDataSource.vDataSource_ODBC_DNS.Trim());
					if (aInt < 0)
					{
						this.lSelect.Items.Add(String.Format(MypatternsF, this.currDataSource.vDataSource_ODBC_DNS.Trim(), "Unknown", "").ToString());
						aInt = Default.ODBCList.Add(this.currDataSource.vDataSource_ODBC_DNS.Trim());
						this.lSelect.SelectedIndex = aInt;
						this.bSave.Enabled = false;
					}
					else
					{
						// Setting SelectedIndex raises the selection-changed handler. Because the
						// DSN matches the stored one, that handler leaves the credentials alone.
						this.lSelect.SelectedIndex = aInt;
						this.bSave.Enabled = true;
					}
				}
				this.Username.Text = this.currDataSource.vDataSource_Username.ToString().Trim();
				this.Password.Text = this.currDataSource.vDataSource_Password.ToString().Trim();
				this.lResale.Text = Default.sInterface_footnote.ToString().Trim();

				// Only happens when the registry has no DSNs and the record names none either. The
				// form is then closed through the cancel handler.
				if (this.lSelect.Items.Count == 0)
				{
					MessageBox.Show("No System DSN was found for this platform, use ODBC Datasource Administrator to include a new System DSN. If the problem persists, consult support.",
						this.Text.ToString(),
						MessageBoxButtons.OK,
						MessageBoxIcon.Exclamation,
						MessageBoxDefaultButton.Button1);
					this.button2_Click(sender, e);
				}
				this.tLeftDel.Text = this.currDataSource.vDataSource_DelimiterLeftChar;
				this.tRightDel.Text = this.currDataSource.vDataSource_DelimiterRightChar;
				// The delimiter flags are stored as 1 or 0; any other value shows as unchecked.
				this.chkTable.Checked = this.currDataSource.vDataSource_DelimiterTableName == 1;
				this.chkColumn.Checked = this.currDataSource.vDataSource_DelimiterColumnName == 1;
				FTitle2.Text = String.Format("ODBC {0}-bit", Default.EnvrmPltfmBits);

				// Install/config mode swaps in a different button set. bSaveN takes BConnsct's old
				// position before BConnsct moves, so this order of assignments matters.
				if (Default.gAppFlagInstall_Config_Mode == true)
				{
					this.bSaveN.Visible = true;
					this.BConnsct.Visible = true;
					this.BSkip.Visible = true;
					this.bSaveN.Location = this.BConnsct.Location;
					this.BConnsct.Location = this.bSave.Location;
					this.BSkip.Location = this.bCancel.Location;
					this.bCancel.Visible = false;
					this.bSave.Visible = false;
					this.bCancel.Visible = false;
					this.FTitle.Visible = false;
					this.FTitle2.Visible = true;
					this.FTitle3.Visible = true;
					this.FTitle3.Text = "Connect to your " + Default.vEntity_SourceSystem.ToString();
					this.FTitle3.Location = new System.Drawing.Point(0, 22);
				}
				this.changeDsButton1.RemoveCurrentDSoption();
				// Reads changeDataSource before it is reset to -1 just below. The button shows
				// only when no change is pending and the record already has a key other than 0.
				changeDsButton1.Visible = (Default.changeDataSource < 0 &&  currDataSource.vDataSource_Key != 0);
				this.agentConfigButton1.CurrentDatasourceKey = currDataSource.vDataSource_Key;
                Default.changeDataSource = -1;
				Default.ConfigNavgate = 0;
				Default.gAppFlagLockAtivate = true;

			}

		}
		private void button2_Click(object sender, System.EventArgs e)
		{

			this.Close();
		}
		
		/// <summary>
		/// The parameter shadows the property of the same name. Only the new-record branch assigns
		/// the property itself.
		/// </summary>
		private void SaveDsOdbc(DSDatasource currDataSource)
		{
			string DSinfo_ConnectODBC = "";
			try
			{
				// Returns without throwing, so Save still runs its follow-up action after this
				// early exit.
				if (!String.IsNullOrEmpty(Default.UserUIWDScBlockUse))
				{
					Default.DSUtilLog("These changes cannot be saved because, " + Default.UserUIWDNotificatin,
							"",
							Default.gAppCnstETLProdNam,
							0,
							false,
							Default.gAppFlagDebugLevel_on,
							Default.gAppCnstCLActive,
							true);
						return;
				}

				string sDWCommit_DsSourceName = this.tAlias.Text.Trim();
				// With the box checked, the schema name is the alias text; otherwise it stays
				// null.
				string sSchema = this.chkSchema.Checked ? sDWCommit_DsSourceName.ToString() : null;
				int sTblChecked = (chkTable.Checked == true ? 1 : 0);
				int sColChecked = (chkColumn.Checked == true ? 1 : 0);


				// For DSN "Sales" and user "bob" this gives
				// "DSN=Sales;Uid=bob;Pwd=<password>;ReadOnly=1". With a blank user, only
				// "DSN=Sales" is used.
				DSinfo_ConnectODBC = "DSN=" + Default.ODBCList[this.lSelect.SelectedIndex].ToString().Trim();
				if (this.Username.Text.ToString().Trim() != "")
				{
					DSinfo_ConnectODBC = DSinfo_ConnectODBC + ";Uid=" + this.Username.Text.ToString().Trim() + ";Pwd=" + this.Password.Text.ToString().Trim() + ";ReadOnly=1";
				}

				// Checks the DSN, user and password joined together and stops before anything is
				// written when Default.DSFreeFrom_SQLInjection returns false.
				if (!Default.DSFreeFrom_SQLInjection(Default.ODBCList[this.lSelect.SelectedIndex].ToString().Trim() + this.Username.Text.ToString().Trim() + this.Password.Text.ToString().Trim()))
				{
					MessageBox.Show("This string will not be allowed, check the content.",
						this.Text.ToString(),
						MessageBoxButtons.OK,
						MessageBoxIcon.Exclamation,
						MessageBoxDefaultButton.Button1);
					return;
				}

				DSToolkit.DSDatasourceEdit(currDataSource.vDataSource_Key, (dtsAux) =>
				{
					dtsAux.vDataSource_Alias = Default.ODBCList[this.lSelect.SelectedIndex].ToString().Trim();
					dtsAux.vDataSource_Username = this.Username.Text.Trim();
					dtsAux.vDataSource_Password = this.Password.Text.Trim();

					dtsAux.vDataSource_AutenticationType = 0;
					dtsAux.vDataSource_PWDisplay = true;
					dtsAux.vDataSource_StringConnection = DSinfo_ConnectODBC;
				});

				bool enc = true;
				// The password is encrypted with PSencrypt in encrypt mode and then passed through
				// DSQuotMarks, because it is embedded in the SQL text below.
				string tPWD = Default.DSQuotMarks(new EvveRo.RENBELIX.RENBELIXCrypto().PSencrypt(this.Password.Text.Trim(), enc));
				
				Default.DSUtilLog(Default.savepvUser_UserName + ",Source saved: " + sDWCommit_DsSourceName + " - " + Default.GALVAZAActiveteName,
						"",
						Default.gAppCnstETLProdNam,
						 Default.gAppCstiActionUserUICode,
						true,
						Default.gAppFlagDebugLevel_on,
						Default.gAppCnstCLActive,
						false);
				// The user watchdog is switched off for the database write and switched on again
				// in both the success branch and the failure branch.
				Default.AsyncUICntrlUserWatchDog_Off();

                // A single batch touches the session and entity timestamps, then looks up an
                // enabled DataSource row by key. @DS_Key stays 0 when no row is found, so a new
                // row is inserted and its SCOPE_IDENTITY is returned; otherwise the row is updated
                // and its key is returned. Placeholders 4–13 fill the insert and 14–24 repeat the
                // same values for the update. A null schema is formatted as an empty string.
                int resultODBC = Convert.ToInt32(Default.MetaDataSystem_ExecuteScalar(
                   string.Format(@"
                    Declare @DS_Key int = 0; 
                    UPDATE [EntityUserSession] SET[UpdatedAt] = GETDATE()  WHERE[RunID] = '{0}';
                    UPDATE [Entity] SET [Page_Source_SavedAt] = Getdate(),[Page_Source_EditingUser] = {1},UpdatedAt = getdate() WHERE Entity_Key = {2}; 
                    SELECT @DS_Key = [DataSource_Key] FROM [DataSource] where [DataSource_Key] = {3} AND Enabled = 1
                    If @DS_Key = 0
                    Begin
                        INSERT INTO[DataSource]
                        ([Entity_Key], TypeDesc,[TypeID],[Enabled],[Username],[PasswordE],[Name],[DNS],[Schema],[DelimiterLeftChar],[DelimiterRightChar],[DelimiterTableName],[DelimiterColumnName],CreatedAt,UpdatedAt) 
                        VALUES({4},'ODBC',1 , 1, '{5}','{6}',
                        '{7}','{8}','{9}',
                        '{10}','{11}',{12},
                        {13},getdate(),getdate())
                        SELECT SCOPE_IDENTITY() AS DataSource_Key
                    end
                    else
                    Begin
                        UPDATE[DataSource]
                            SET
                            [Entity_Key] = {14}, TypeDesc = 'ODBC', [TypeID] = 1, [Enabled] = 1, 
                            [Username] = '{15}', 
                            [PasswordE] = '{16}', [Name] = '{17}',   
                            [DNS] = '{18}', [Schema] = '{19}', 
                            [DelimiterLeftChar] = '{20}',
                            [DelimiterRightChar] = '{21}',[DelimiterTableName] = {22},
                            [DelimiterColumnName] = {23},UpdatedAt = getdate() where [DataSource_Key] = {24};
                        SELECT @DS_Key AS DataSource_Key
                    end",
                        Default.EnvrmProcessID,
                        Default.vUser_Key.Trim(),
                        Default.vEntity_Key,
                        currDataSource.vDataSource_Key,

                        Default.vEntity_Key,
                        Default.DSQuotMarks(currDataSource.vDataSource_Username),
                        tPWD,
                        Default.DSQuotMarks(sDWCommit_DsSourceName),
                        Default.DSQuotMarks(currDataSource.vDataSource_ODBC_DNS),
                        sSchema == null ? null : Default.DSQuotMarks(sSchema),
                        tLeftDel.Text.Replace("'", "''"),
                        tRightDel.Text.Replace("'", "''"),
                        sTblChecked, sColChecked, 

                        Default.vEntity_Key,
                        Default.DSQuotMarks(currDataSource.vDataSource_Username),
                        tPWD,
                        Default.DSQuotMarks(sDWCommit_DsSourceName),
                        Default.DSQuotMarks(currDataSource.vDataSource_ODBC_DNS), 
                        sSchema == null ? null : Default.DSQuotMarks(sSchema),tLeftDel.Text.Replace("'", "''"),
                        tRightDel.Text.Replace("'", "''"), sTblChecked, sColChecked, currDataSource.vDataSource_Key)));

                
                // A key of 0 is treated as a failed save.
                if (resultODBC!=0)
                {
                    // A key not yet in the dictionary means a new row: a fresh record is
                    // registered under it and becomes the form's current record.
                    if (Default.dicDataSource.ContainsKey(resultODBC) == false)
                    {
                        DSDatasource ds = new DSDatasource
                        {
                            vDataSource_TypeID = (int)DataSource_Type.ODBC,
                            vDataSource_ODBC_DNS = currDataSource.vDataSource_ODBC_DNS.Trim(),
                            vDataSource_Username = currDataSource.vDataSource_Username.Trim(),
                            vDataSource_Password = currDataSource.vDataSource_Password.Trim(),
                            vDataSource_AutenticationType = 0,
                            vDataSource_PWDisplay = true,
                            vDataSource_StringConnection = currDataSource.vDataSource_StringConnection,
                            vDataSource_Key = resultODBC,
                            vDataSource_Name = sDWCommit_DsSourceName,
                            vDataSource_Schema = sSchema,
                            vDataSource_Alias = sDWCommit_DsSourceName,
                            vDataSource_DelimiterLeftChar = this.tLeftDel.Text,
                            vDataSource_DelimiterRightChar = this.tRightDel.Text,
                            vDataSource_DelimiterTableName = sTblChecked,
                            vDataSource_DelimiterColumnName = sColChecked
                        };
                        Default.dicDataSource.Add(resultODBC, ds);
                        this.currDataSource = ds;
                    }
                    else
                    {
                        // The update path edits the existing entry by the current key, which
                        // equals the returned key.
                        DSToolkit.DSDatasourceEdit(currDataSource.vDataSource_Key, (dtsAux) =>
                        {
                            dtsAux.vDataSource_TypeID = (int)DataSource_Type.ODBC;
                            dtsAux.vDataSource_ODBC_DNS = currDataSource.vDataSource_ODBC_DNS.Trim();
                            dtsAux.vDataSource_Username = currDataSource.vDataSource_Username.Trim();
                            dtsAux.vDataSource_Password = currDataSource.vDataSource_Password.Trim();

                            dtsAux.vDataSource_AutenticationType = 0;
                            dtsAux.vDataSource_PWDisplay = true;
                            dtsAux.vDataSource_StringConnection = currDataSource.vDataSource_StringConnection;
                            dtsAux.vDataSource_Name = sDWCommit_DsSourceName;
                            dtsAux.vDataSource_Schema = sSchema;
                            dtsAux.vDataSource_Alias = sDWCommit_DsSourceName;
                            dtsAux.vDataSource_DelimiterLeftChar = this.tLeftDel.Text;
                            dtsAux.vDataSource_DelimiterRightChar = this.tRightDel.Text;
                            dtsAux.vDataSource_DelimiterTableName = sTblChecked;
                            dtsAux.vDataSource_DelimiterColumnName = sColChecked;
                        });
                    }
			
					Default.ConfirmReturn = true;
		

					// Style 126 gives yyyy-mm-ddThh:mi:ss.mmm, char(23) keeps exactly that, and
					// the T is replaced by a space. The row matches only while Page_Source_SavedAt
					// still equals UpdatedAt and the current user is the editor, meaning the row
					// still reflects this save.
					if (!String.IsNullOrEmpty(Default.vEntity_Key))
					{
						string tResult = null;
						tResult = Default.MetaDataSystem_ExecuteScalar_String(@"
                SELECT Top 1 Replace(convert(char(23), [UpdatedAt], 126), 'T', ' ') as UpdatedAt 
                    FROM Entity 
                        WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = " + Default.vEntity_Key + @" AND 
                            Page_Source_SavedAt = UpdatedAt AND [Page_Source_EditingUser] = "
                            + Default.vUser_Key.Trim(), true);

						if (tResult != null)
						{
							Default.vEntity_UpdatedAt = Default.vEntity_Source_SavedAt = tResult;
						}
					}
                    Default.AsyncUICntrlUserWatchDog_On();
                    this.Close();
                }
                else
                {
                    Default.AsyncUICntrlUserWatchDog_On();
                    MessageBox.Show("The connection failed. Please check the credentials",
                        this.Text.ToString(),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation,
                        MessageBoxDefaultButton.Button1);
                }
			}
			catch (Exception e)
			{
				// The error is logged and rethrown so that Save can mark the record Unavailable
				// and show the message.
				Default.DSUtilLog("DS Error [ 276 - SaveDsOdbc]" + e.Message,
				Default.GetExceptionInformation(e).ToString(),
				Default.gAppCnstETLProdNam,
				1,
				false,
				Default.gAppFlagDebugLevel_on,
				false,
				true);
				throw;
			}

		}

        /// <summary>
        /// Acts only while the connection string is empty. Before the credentials dialog opens, it
        /// copies the selected DSN into the record.
        /// </summary>
        private void editCredentialsToolStripMenuItem_Click(object sender, EventArgs e)
        {
			if (currDataSource.vDataSource_StringConnection == "")
			{
				this.SetDNS();

                CTDataSODBC_Cred ssct = new CTDataSODBC_Cred(this.currDataSource.vDataSource_Key);
                ssct.ShowDialog();
			}

		}

		/// <summary>
		/// Leaves 2 in Default.ConfigNavgate, the same value BConnsct sets after a confirmed save.
		/// </summary>
		private void BSkip_Click(object sender, EventArgs e)
		{
			Default.ConfigNavgate = 2;
            this.Close();
		}

		/// <summary>
		/// ConfirmReturn is reset first. Only bSaveall's action sets it to true, and Save runs that
		/// action whenever SaveDsOdbc returns without throwing, so the form closes only in that
		/// case.
		/// </summary>
		private void BConnsct_Click(object sender, EventArgs e)
		{
			Default.ConfirmReturn = false;
			bSaveall_Click(sender, e);

            if (Default.ConfirmReturn)
            {
                Default.ConfigNavgate = 2;
                this.Close();
            }
		}

		/// <summary>
		/// Saves, reloads the data sources from the database and leaves ConfirmReturn false, so the
		/// form stays open.
		/// </summary>
		private void bSaveN_Click(object sender, EventArgs e)
		{
            Save(() =>
            {
                DSToolkit.GetDataSourcesInDB();
                Default.ConfirmReturn = false;
            });
		}

		/// <summary>
		/// Refills the data source dictionary for the current key (0 when there is no record) and
		/// marks the record Connected.
		/// </summary>
		private void bSaveall_Click(object sender, EventArgs e)
		{
            Save(() =>
            {
                Default.FillDictionaryDatasource(this.currDataSource == null ? 0 : this.currDataSource.vDataSource_Key);
                Default.ConfirmReturn = true;
                this.currDataSource.vDataSource_Status = DataSourceStatus.Connected;
            });
        }

        /// <summary>
        /// Parameterless callback that Save runs after SaveDsOdbc returns normally.
        /// </summary>
        protected delegate void DoSomething();
        protected void Save(DoSomething action)
        {
            // Rejects an empty alias, or one that contains the default new-source name, compared
            // case-insensitively.
            if (tAlias.Text.ToUpper().Contains(Default.SDataSource_NewName.ToUpper().Trim()) || string.IsNullOrEmpty(tAlias.Text.Trim()))
            {
                MessageBox.Show("You need to name the Alias in a more contested way. \r\nThe name '" + this.tAlias.Text.Trim() + "' is too generic it could confuse you in the near future!",
                            this.Text.ToString(),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Exclamation,
                            MessageBoxDefaultButton.Button1);
                return;
            }
            if (this.currDataSource != null && Default.SearchSameDsn(tAlias.Text, this.Text, currDataSource.vDataSource_Key)) { return; }
            // Status is reset before the attempt and set to Unavailable if SaveDsOdbc throws.
            // changeDataSource is cleared only after both the save and the action finish.
            currDataSource.vDataSource_Status = DataSourceStatus.None;
            if (this.lSelect.SelectedIndex >= 0)
            {
                currDataSource.vDataSource_ODBC_DNS = Default.ODBCList[this.lSelect.SelectedIndex].ToString().Trim();
                try
                {
                    this.SaveDsOdbc(this.currDataSource);
                    action();
                    Default.changeDataSource = -1;
                }
                catch (Exception xError)
                {
                    currDataSource.vDataSource_Status = DataSourceStatus.Unavailable;
                    MessageBox.Show("The connection failed. Please check the credentials: \r\n" + xError.Message,
                            this.Text.ToString(),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Exclamation,
                            MessageBoxDefaultButton.Button1);

                }
            }
            else
            {
                MessageBox.Show("Please select a DNS to continue.",
                    this.Text.ToString(),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation,
                    MessageBoxDefaultButton.Button1);

            }
        }

        /// <summary>
        /// Reacts only when the selected DSN differs, case-insensitively, from the stored one.
        /// Switching DSN clears the stored username and password.
        /// </summary>
        private void lSelect_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.lSelect.SelectedIndex >= 0 && this.currDataSource.vDataSource_ODBC_DNS.ToLower() != Default.ODBCList[this.lSelect.SelectedIndex].ToString().Trim().ToLower())
			{

				DSToolkit.DSDatasourceEdit(currDataSource.vDataSource_Key, (dtsAux) =>
				{
					dtsAux.vDataSource_ODBC_DNS = Default.ODBCList[this.lSelect.SelectedIndex].ToString().Trim();
					dtsAux.vDataSource_Username = String.Empty;
					dtsAux.vDataSource_Password = String.Empty;
					dtsAux.vDataSource_AutenticationType = 0;
					dtsAux.vDataSource_PWDisplay = true;
				});

				// For an unsaved record the alias is derived from the DSN name. For
				// "my%20db/sales.prod.db": %20 becomes a space, the text after the last "/" gives
				// "sales.prod.db", cutting at the last "." gives "sales.prod", and the text after
				// the remaining "." gives "prod".
				if (currDataSource.vDataSource_Key == 0)
				{
					this.tAlias.Text = Default.ODBCList[this.lSelect.SelectedIndex].ToString().Trim().Replace("%20", " ");
					if (this.tAlias.Text.Trim().EndsWith("/")) { this.tAlias.Text = this.tAlias.Text.Substring(0, this.tAlias.Text.Length - 1); }
					if (this.tAlias.Text.Trim().Contains("/")) { this.tAlias.Text = this.tAlias.Text.Substring(this.tAlias.Text.LastIndexOf("/") + 1); }
					if (this.tAlias.Text.Trim().EndsWith("\\")) { this.tAlias.Text = this.tAlias.Text.Substring(0, this.tAlias.Text.Length - 1); }
					if (this.tAlias.Text.Trim().Contains("\\")) { this.tAlias.Text = this.tAlias.Text.Substring(this.tAlias.Text.LastIndexOf("\\") + 1); }
					if (this.tAlias.Text.Trim().Contains(".")) { this.tAlias.Text = this.tAlias.Text.Substring(0, this.tAlias.Text.LastIndexOf(".")); }
					if (this.tAlias.Text.Trim().Contains(".")) { this.tAlias.Text = this.tAlias.Text.Substring(this.tAlias.Text.LastIndexOf(".") + 1); }
				}
				// Save is disabled for any row whose text contains "Unknown". This covers
				// placeholder rows, and also any DSN whose name or driver text contains that word.
				this.bSave.Enabled = (!this.lSelect.SelectedItem.ToString().Contains("Unknown"));

			}
		}

		/// <summary>
		/// Writes the selected DSN into the record. It needs a selection, because it indexes
		/// ODBCList with SelectedIndex.
		/// </summary>
		private void SetDNS()
		{

            DSToolkit.DSDatasourceEdit(currDataSource.vDataSource_Key, (dtsAux) => {
                dtsAux.vDataSource_ODBC_DNS = Default.ODBCList[this.lSelect.SelectedIndex].ToString().Trim();
            });
        }

		/// <summary>
		/// Starts a process for the help page address.
		/// </summary>
		private void bhelp_Click(object sender, System.EventArgs e)
		{
			var DSCpr = new System.Diagnostics.Process();
			DSCpr.StartInfo = new System.Diagnostics.ProcessStartInfo("https://kb.vendor.example/ds/etl-for-odbc-dsn");
			DSCpr.Start();
		}
		private void tDNS_TextChanged(object sender, EventArgs e)
		{
			// The uppercased alias must equal the reserved name exactly. On a match both save
			// buttons are disabled; any other text enables them both.
			if (this.tAlias.Text.ToUpper().Equals(Default.EnvrmDSDWNam))
			{
				MessageBox.Show(Default.EnvrmDSDWNam + " Alias is a reserved word, please choice another one.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
				EnableDisableButtons();
				return;
			}
			EnableDisableButtons(true);
		}

		/// <summary>
		/// Called with no argument, it disables bSaveN and bSave.
		/// </summary>
		private void EnableDisableButtons(bool _enabled = false)
		{ this.bSaveN.Enabled = _enabled; this.bSave.Enabled = _enabled; }

		private void label5_Click(object sender, EventArgs e)
		{

		}
	}
}
