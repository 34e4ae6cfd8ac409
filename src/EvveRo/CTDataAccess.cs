/*
 * Edits one MS Access data source taken from Default.dicDataSource and saves it to the metadata
 * database. On load, the form copies the source's path, password and name into its fields. A save
 * first validates the alias, then builds an ACE OLEDB connection string and calls SaveDstoAccess.
 * That method runs one SQL batch that inserts or updates the DataSource row and returns its key,
 * then adds or refreshes the cached DSDatasource. The flags ConfirmReturn, changeDataSource and
 * ConfigNavgate in Default pass the outcome and navigation to the caller. In install-config mode,
 * Connect, Skip and Save-next replace the normal Save and Cancel buttons.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;
using EvveRo.Properties;

namespace EvveRo
{
    public partial class CTDataAccess : Form
    {
        /// <summary>
        /// Opens the entry with key 0 in dicDataSource. That key must already exist, or the lookup
        /// throws.
        /// </summary>
        public CTDataAccess()
        {
            InitializeComponent();
            currDataSource = Default.dicDataSource[0];
        }

        /// <summary>
        /// Opens the entry stored under dsKey, which must be present in dicDataSource.
        /// </summary>
        public CTDataAccess(int dsKey)
        {
            InitializeComponent();
            currDataSource = Default.dicDataSource[dsKey];
        }

        public DSDatasource currDataSource { get; set; }

        private void DataAccess_Load_1(object sender, EventArgs e)
        {
            // The lock flag stays false while the fields are filled and is set back to true at the
            // end of the load. VerifyActionWithFileUnable later passes it to User_Lock.
            Default.gAppFlagLockAtivate = false;
            FilePath.Text = currDataSource.vDataSource_AccessFilePath.ToString().Trim();
            tPassword.Text = currDataSource.vDataSource_Password.ToString().Trim();
            // The file-header setting is forced to 1 on every load, whatever was stored.
            currDataSource.vDataSource_FileHeader = 1;

            // The schema checkbox is usable only when the multi-tenant setting is null or is not
            // "1". When it is disabled, its checked state is left as designed.
            checkBox1.Enabled = Default.vDataWarehouse_MultiTenant == null || Default.vDataWarehouse_MultiTenant.ToString().Trim() != "1";

            if (checkBox1.Enabled)
                try
                {
                    // The box starts checked when the source already has a schema name.
                    checkBox1.Checked = !string.IsNullOrEmpty(currDataSource.vDataSource_Schema);
                }
                catch (Exception)
                {
                    checkBox1.Checked = false;
                }

            lResale.Text = Default.sInterface_footnote.ToString().Trim();
            tDNS.Text = currDataSource.vDataSource_Name.ToString().Trim();
            // Install-config mode hides Save and Cancel. It moves Save-next into Cancel's place
            // and Connect into Save's place, and swaps the title labels.
            if (Default.gAppFlagInstall_Config_Mode)
            {
                BConnsct.Visible = true;
                BSkip.Visible = true;
                bSaveN.Visible = true;
                bSaveN.Location = bCancel.Location;
                BConnsct.Location = bSave.Location;
                BSkip.Location = BSkip.Location;
                bCancel.Visible = false;
                bSave.Visible = false;
                bCancel.Visible = false;
                FTitle.Visible = false;
                FTitle2.Visible = true;
                FTitle3.Visible = true;
                FTitle3.Text = "Connect to your " + Default.vEntity_SourceSystem.ToString();
                FTitle3.Location = new Point(0, 22);
            }

            changeDsButton1.RemoveCurrentDSoption();
            // The change-source button shows only when no change is pending (changeDataSource
            // below 0) and the source is not the new entry with key 0.
            changeDsButton1.Visible = Default.changeDataSource < 0 && currDataSource.vDataSource_Key != 0;
            agentConfigButton1.CurrentDatasourceKey = currDataSource.vDataSource_Key;

            // These values are reset so a later form starts with no pending source change or
            // navigation step.
            Default.changeDataSource = -1;
            Default.ConfigNavgate = 0;
            Default.gAppFlagLockAtivate = true;
        }

        private void bSave_Click(object sender, EventArgs e)
        {
            // The alias is rejected when it is blank or when it contains the default new-source
            // name in any letter case.
            if (tDNS.Text.ToUpper().Contains(Default.SDataSource_NewName.ToUpper().Trim()) ||
                string.IsNullOrEmpty(tDNS.Text.Trim()))
            {
                MessageBox.Show("You need to name the Alias in a more contested way. \r\n" +
                                "The name '" + tDNS.Text.Trim() +
                                "' is too generic it could confuse you in the near future!",
                    Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1);
                return;
            }

            // A true result from SearchSameDsn, which is given the alias, the form caption and the
            // current key, ends the save here.
            if (currDataSource != null && Default.SearchSameDsn(tDNS.Text, Text, currDataSource.vDataSource_Key))
                return;

            // "%20" is turned back into spaces, so "C:/My%20Data/a.accdb" becomes "C:/My
            // Data/a.accdb". The box is rewritten, which raises FilePath_TextChanged.
            FilePath.Text = FilePath.Text.ToString().Trim().Replace("%20", " ");

            // With an empty password, the string ends with "Persist Security Info = False;".
            // Otherwise it carries the Jet OLEDB database password clause.
            var mConnectString =
                "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + FilePath.Text + ";" +
                (string.IsNullOrEmpty(tPassword.Text) ? "Persist Security Info = False;" : "; Jet OLEDB:Database Password = " + tPassword.Text + "; ");

            
                // The connection string is never empty, so only an earlier error left in
                // Default.Mserror sends the flow to VerifyActionWithFileUnable.
                if (string.IsNullOrEmpty(Default.Mserror) && !string.IsNullOrEmpty(mConnectString))
                {
                    try
                    {
                        SaveDstoAccess(mConnectString);
                        // The dictionary is reloaded for the saved key. The status set next
                        // applies to currDataSource, which SaveDstoAccess may have replaced with a
                        // newly added entry.
                        Default.FillDictionaryDatasource(currDataSource == null ? 0 : currDataSource.vDataSource_Key);
                        Default.ConfirmReturn = true;
                        Default.changeDataSource = -1;
                        currDataSource.vDataSource_Status = DataSourceStatus.Connected;
                    }
                    catch (Exception ex)
                    {
                        // Any exception from saving or reloading marks the source Unavailable.
                        // ConfirmReturn is then left as the caller set it, so BConnsct_Click keeps
                        // the form open.
                        currDataSource.vDataSource_Status = DataSourceStatus.Unavailable;
                        MessageBox.Show("The connection failed. Please check the credentials: \r\n" + ex.Message,
                            Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning,
                            MessageBoxDefaultButton.Button1);
                    }
                }
                else
                {
                    VerifyActionWithFileUnable(mConnectString);
                    return;
                }
            
        }

        /// <summary>
        /// Reports a connection problem and lets the user keep the settings anyway. A message
        /// containing "accessdatabaseengine" is shown on its own, and any other message is prefixed
        /// with the file path. Answering Yes stores the connection fields through DSDatasourceEdit
        /// without running the SQL batch, handles locked mode, and closes the form.
        /// </summary>
        private void VerifyActionWithFileUnable(string sDataSource_StringConnect)
        {
            if (string.IsNullOrEmpty(Default.Mserror))
            {
                // A default text is used when no error was recorded, so the messages below always
                // have content.
                Default.Mserror = "Unable to connect to this file check the file name or format and try again.";
            }
            if (Default.Mserror.ToLower().Contains("accessdatabaseengine"))
            {
                MessageBox.Show(Default.Mserror, Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning,
                                   MessageBoxDefaultButton.Button1);
            }
            else
            {
                MessageBox.Show("The connection failed. Please check the MS Access File: \r\n'" + FilePath.Text.ToString().Trim() +
                                   "'\r\n" + Default.Mserror,   
                                Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning,
                                MessageBoxDefaultButton.Button1);
            }

            if (MessageBox.Show("Do you still want to save the settings for later use?", Text.ToString(),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                DSToolkit.DSDatasourceEdit(currDataSource.vDataSource_Key, dtsAux =>
                {
                    dtsAux.vDataSource_StringConnection = sDataSource_StringConnect;
                    dtsAux.vDataSource_AccessFileVersion = RecoverFileVersion();
                    dtsAux.vDataSource_AccessFilePath = FilePath.Text.ToString().Trim();
                    dtsAux.vDataSource_Password = tPassword.Text;
                    dtsAux.vDataSource_AutenticationType = 0;
                    dtsAux.vDataSource_PWDisplay = true;
                });

                // User_Lock is called only while locked mode is on. Any false result, including
                // locked mode being off, turns locked mode off.
                if (Default.gAppFlagLockedmode && Default.User_Lock(Default.vEntity_Key, Default.gAppFlagLockAtivate))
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
        /// Any path containing ".accdb" gives 4, and every other path gives 12. For example,
        /// "C:\d\a.accdb" gives 4 and "C:\d\a.mdb" gives 12. The test is case-sensitive, so
        /// "A.ACCDB" gives 12.
        /// </summary>
        private int RecoverFileVersion()
        {
            if (FilePath.Text.Contains(".accdb"))
            {
                return 4;
            }
            return 12;
        }

        private void SaveDstoAccess(string sDataSource_StringConnect)
        {
            var sDataSource_Name = tDNS.Text.Trim();
            // The cached object stores the alias, or the text "NULL", as its schema. The SQL
            // parameter built below uses the quoted alias or an unquoted NULL instead.
            var sSchema = checkBox1.Checked ? sDataSource_Name.ToString() : "NULL";
            var bEncrypt = true;
            var sPwEncrypt = Default.DSQuotMarks(new RENBELIXCrypto().PSencrypt(tPassword.Text, bEncrypt));

            // When UserUIWDScBlockUse is set, the reason is logged and the method returns without
            // writing anything or closing the form.
            if (!string.IsNullOrEmpty(Default.UserUIWDScBlockUse))
            {
                Default.DSUtilLog("These changes cannot be saved because, " + Default.UserUIWDNotificatin, "",
                    Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, true);

                return;
            }


            Default.DSUtilLog(Default.savepvUser_UserName + ",Source saved: " + sDataSource_Name + " - " + Default.GALVAZAActiveteName, "",
                Default.gAppCnstETLProdNam, Default.gAppCstiActionUserUICode, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, false);

            // The user watchdog is switched off before the batch runs and back on in both branches
            // after the key is read.
            Default.AsyncUICntrlUserWatchDog_Off();
            // Placeholders map to mParmsArray by index: {0} is the source key, {1} the entity key,
            // {2} the name, {3} the path, {4} the version, {5} the schema literal and {7} the
            // encrypted password. @DS_Key stays 0 when no enabled row has key {0}, so the batch
            // inserts and returns SCOPE_IDENTITY. Otherwise it updates that row and returns the
            // same key.
            var sQry = @"
                Declare @DS_Key int = 0; 
                UPDATE [EntityUserSession] SET[UpdatedAt] = GETDATE()  WHERE[RunID] = '" + Default.EnvrmProcessID + @"';
                UPDATE [Entity] SET [Page_Source_SavedAt] = Getdate(),[Page_Source_EditingUser] = " + Default.vUser_Key.Trim() + @",UpdatedAt = getdate() WHERE Entity_Key = {1};
                SELECT @DS_Key = [DataSource_Key] FROM [DataSource] where [DataSource_Key] = {0} AND Enabled = 1
                If @DS_Key = 0
                Begin
                  INSERT INTO[DataSource]
                    ([Entity_Key], TypeDesc,[TypeID],[Enabled],[Name],[AccessFilePath],
                     [AccessFileVersion],[Schema],CreatedAt,UpdatedAt,[PasswordE]) 
                             VALUES({1},'MS Access', 5 , 1, '{2}','{3}',{4},{5},getdate(),getdate(),'{7}')
                  SELECT SCOPE_IDENTITY() AS DataSource_Key
                end
                else
                Begin
                    UPDATE[DataSource]
                      SET
                        [Entity_Key] = {1}, TypeDesc = 'MS Access',[TypeID] = 5 ,[Enabled] = 1 ,[Name] = '{2}',
                        [AccessFilePath] = '{3}', [AccessFileVersion] = {4}, [Schema] = {5}, [PasswordE] = '{7}',
                        UpdatedAt = getdate() where [DataSource_Key] = {0} ;
                    SELECT @DS_Key AS DataSource_Key
                end";


            Object[] mParmsArray =
            {
                currDataSource.vDataSource_Key.ToString(),
                Default.vEntity_Key,
                Default.DSQuotMarks(sDataSource_Name),
                Default.DSQuotMarks(FilePath.Text.ToString().Trim()),
                RecoverFileVersion(),
                checkBox1.Checked ? "'" + Default.DSQuotMarks(sDataSource_Name) + "'" : "NULL",
                tPassword.Text,
                sPwEncrypt
            };

            // Convert.ToInt32 turns the returned identity value into an int, and a null result
            // becomes 0. A zero key takes the failure branch below.
            var lDs_new_Key = Convert.ToInt32(Default.MetaDataSystem_ExecuteScalar(string.Format(sQry, mParmsArray)));

            if (lDs_new_Key != 0)
            {
                // A key not yet cached means a new row was inserted. A new DSDatasource is then
                // added and becomes currDataSource. Otherwise the current object is updated in
                // place.
                if (!Default.dicDataSource.ContainsKey(lDs_new_Key))
                {
                    var oDs = new DSDatasource
                    {
                        vDataSource_TypeID = (int)DataSource_Type.ACCESS,
                        vDataSource_AccessFilePath = FilePath.Text.ToString().Trim(),
                        vDataSource_AccessFileVersion = RecoverFileVersion(),
                        vDataSource_StringConnection = sDataSource_StringConnect,
                        vDataSource_Key = lDs_new_Key,
                        vDataSource_Name = sDataSource_Name,
                        vDataSource_Schema = sSchema,
                        vDataSource_Alias = sDataSource_Name,
                        vDataSource_Password = tPassword.Text,
                        vDataSource_AutenticationType = 0,
                        vDataSource_PWDisplay = true
                    };
                    Default.dicDataSource.Add(lDs_new_Key, oDs);
                    currDataSource = oDs;
                }
                else
                {
                    currDataSource.vDataSource_AccessFilePath = FilePath.Text.ToString().Trim();
                    currDataSource.vDataSource_AccessFileVersion = RecoverFileVersion();
                    currDataSource.vDataSource_StringConnection = sDataSource_StringConnect;
                    currDataSource.vDataSource_TypeID = (int)DataSource_Type.ACCESS;
                    currDataSource.vDataSource_Name = sDataSource_Name;
                    currDataSource.vDataSource_Schema = sSchema;
                    currDataSource.vDataSource_Alias = sDataSource_Name;
                    currDataSource.vDataSource_Password = tPassword.Text;
                    currDataSource.vDataSource_AutenticationType = 0;
                    currDataSource.vDataSource_PWDisplay = true;
                }
                Default.ConfirmReturn = true;
                
                // The entity timestamp is read back only when this user's save is still the latest
                // change, meaning Page_Source_SavedAt equals UpdatedAt and the editing user
                // matches. Style 126 gives ISO text, and its "T" is replaced by a space.
                if (!String.IsNullOrEmpty(Default.vEntity_Key))
                {
                    var sEntity_Nv_Act = Default.MetaDataSystem_ExecuteScalar_String( @"
                SELECT Top 1 Replace(convert(char(23), [UpdatedAt], 126), 'T', ' ') as UpdatedAt 
                    FROM Entity 
                        WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = " + Default.vEntity_Key + @" AND 
                            Page_Source_SavedAt = UpdatedAt AND [Page_Source_EditingUser] = " + Default.vUser_Key.Trim(), true);
                    // A null result leaves both cached entity timestamps unchanged.
                    if (sEntity_Nv_Act != null)
                        Default.vEntity_UpdatedAt = Default.vEntity_Source_SavedAt = sEntity_Nv_Act;
                }

                Default.AsyncUICntrlUserWatchDog_On();
                this.Close();
            }
            else
            {
                Default.AsyncUICntrlUserWatchDog_On();
                MessageBox.Show("The connection failed. Please check the credentials", Text.ToString(),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            // When a source change is pending, CopyNoPK is called with the current source before
            // the pending reference is cleared.
            if (Default.dataSourceToChange != null)
            {
                Default.dataSourceToChange.CopyNoPK(currDataSource);
                Default.dataSourceToChange = null;
            }
            Close();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            using (var open = new OpenFileDialog())
            {
                // The filter accepts both .mdb and .accdb files. Choosing a file writes FilePath,
                // which can refill the alias through FilePath_TextChanged.
                open.Filter = "Access Files (*.mdb, *.accdb)|*.mdb;*.accdb";
                open.FilterIndex = 2;
                open.RestoreDirectory = true;

                if (open.ShowDialog() == DialogResult.OK)
                    FilePath.Text = open.FileName;
            }
        }

        private void BSkip_Click(object sender, EventArgs e)
        {
            // Skip only sets navigation step 2 and closes, without saving.
            Default.ConfigNavgate = 2;
            Close();
        }

        private void BConnsct_Click(object sender, EventArgs e)
        {
            // ConfirmReturn is cleared first, so only a successful save during this click closes
            // the form here.
            Default.ConfigNavgate = 2;
            Default.ConfirmReturn = false;
            bSave_Click(sender, e);

            if (Default.ConfirmReturn)
                Close();
        }

        private void bSaveN_Click(object sender, EventArgs e)
        {
            // Runs the same alias and duplicate checks as bSave_Click.
            if (tDNS.Text.ToUpper().Contains(Default.SDataSource_NewName.ToUpper().Trim()) ||
                string.IsNullOrEmpty(tDNS.Text.Trim()))
            {
                MessageBox.Show("You need to name the Alias in a more contested way. \r\n" +
                                "The name '" + tDNS.Text.Trim() +
                                "' is too generic it could confuse you in the near future!",
                    Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1);
                return;
            }

            if (currDataSource != null && Default.SearchSameDsn(tDNS.Text, Text, currDataSource.vDataSource_Key))
                return;

            FilePath.Text = FilePath.Text.ToString().Trim().Replace("%20", " ");

            var mConnectString =
                "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + FilePath.Text + ";" +
                (string.IsNullOrEmpty(tPassword.Text) ? "Persist Security Info = False;" : "; Jet OLEDB:Database Password = " + tPassword.Text + "; ");

            try
            {
                // The status is reset to None before saving. Unlike bSave_Click, this path does
                // not reload the dictionary and leaves ConfirmReturn false.
                currDataSource.vDataSource_Status = DataSourceStatus.None;
                SaveDstoAccess(mConnectString);
                Default.ConfirmReturn = false;
                Default.changeDataSource = -1;
            }
            catch (Exception ex)
            {
                MessageBox.Show("The connection failed. Please check the credentials: \r\n" + ex.Message,
                    Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1);
            }
        }

        private void FilePath_TextChanged(object sender, EventArgs e)
        {
            // The alias is derived from the path only for the new entry (key 0). Each assignment
            // to tDNS raises tDNS_TextChanged.
            if (currDataSource.vDataSource_Key == 0)
            {
                // For example, "C:\Data\Sales.accdb" becomes "Sales.accdb" after the backslash
                // step and "Sales" after the extension is cut.
                tDNS.Text = FilePath.Text.Trim().ToString().Trim().Replace("%20", " ");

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
                
                if (tDNS.Text.Trim().Contains("."))
                {
                    tDNS.Text = tDNS.Text.Substring(0, tDNS.Text.LastIndexOf("."));
                }
                // A name that still holds a dot keeps only the text after its last dot, so
                // "Sales.v2.accdb" ends as "v2".
                if (tDNS.Text.Trim().Contains("."))
                {
                    tDNS.Text = tDNS.Text.Substring(tDNS.Text.LastIndexOf(".") + 1);
                }
            }
        }

        private void bhelp_Click(object sender, EventArgs e)
        {
            var helpLink = new System.Diagnostics.ProcessStartInfo("https://kb.example/etl-for-ms-access");
            var browser = new System.Diagnostics.Process();
            browser.StartInfo = helpLink;
            browser.Start();
        }

        private void tDNS_TextChanged(object sender, EventArgs e)
        {
            // The upper-cased alias must differ from EnvrmDSDWNam. An equal value disables both
            // save buttons, and any other value enables them again.
            if (tDNS.Text.ToUpper().Equals(Default.EnvrmDSDWNam))
            {
                MessageBox.Show(Default.EnvrmDSDWNam + " Alias is a reserved word, please choice another one.",  "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                EnableDisableButtons(false);
                return;
            }

            EnableDisableButtons(true);
        }

        /// <summary>
        /// With no argument, both save buttons are disabled.
        /// </summary>
        void EnableDisableButtons(bool _enabled = false)
        {
            bSaveN.Enabled = _enabled;
            bSave.Enabled = _enabled;
        }
    }
}
