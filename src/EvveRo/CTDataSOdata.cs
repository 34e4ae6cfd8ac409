using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;

namespace EvveRo
{
    public partial class CTDataSOdata : Form
    {
        public DSDatasource currDataSource { get; set; }

        public CTDataSOdata(int dsKey)
        {
            InitializeComponent();
            currDataSource = Default.dicDataSource[dsKey];
        }

        private void DataS_Load(object sender, EventArgs e)
        {
            Default.gAppFlagLockAtivate = false;
            tURL.Text = currDataSource.vDataSource_OURL;
            cScheme.Text = string.IsNullOrEmpty(currDataSource.vDataSource_OSchema) ? "Basic" : currDataSource.vDataSource_OSchema;
            if (currDataSource.vDataSource_Key != 0)
            {
                nRead.Value = Math.Max(nRead.Minimum, Math.Min(nRead.Maximum, currDataSource.vDataSource_ORead));
                nPause.Value = Math.Max(nPause.Minimum, Math.Min(nPause.Maximum, currDataSource.vDataSource_OPause));
            }
            tAlias.Text = currDataSource.vDataSource_Name;
            Username.Text = currDataSource.vDataSource_Username;
            Password.Text = currDataSource.vDataSource_Password;
            checkBox1.Enabled = Default.vDataWarehouse_MultiTenant == null || Default.vDataWarehouse_MultiTenant.Trim() != "1";
            checkBox1.Checked = checkBox1.Enabled && !string.IsNullOrEmpty(currDataSource.vDataSource_Schema);
            lResale.Text = Default.sInterface_footnote;

            changeDsButton1.RemoveCurrentDSoption();
            changeDsButton1.Visible = Default.changeDataSource < 0 && currDataSource.vDataSource_Key != 0;
            agentConfigButton1.CurrentDatasourceKey = currDataSource.vDataSource_Key;
            Default.changeDataSource = -1;
            Default.ConfigNavgate = 0;
            Default.gAppFlagLockAtivate = true;
        }

        private bool ValidateAlias(string alias)
        {
            if (alias.ToUpper().Contains(Default.SDataSource_NewName.ToUpper().Trim()) || alias == string.Empty)
            {
                MessageBox.Show("You need to name the Alias in a more contested way. \r\nThe name '" + alias + "' is too generic it could confuse you in the near future!",
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            if (alias.ToUpper() == "DW")
            {
                MessageBox.Show(Default.EnvrmDSDWNam + " Alias is a reserved word, please choice another one.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            if (!Default.ValidTextName(alias))
            {
                MessageBox.Show("Invalid characters in. The name \r\n'" + alias + "' are not allowed!", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return !Default.SearchSameDsn(alias, Text, currDataSource.vDataSource_Key);
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            if (Default.dataSourceToChange != null)
            {
                Default.dataSourceToChange.CopyNoPK(currDataSource);
                Default.dataSourceToChange = null;
            }
            Close();
        }

        private void bSaveN_Click(object sender, EventArgs e) => Save(false);

        private void bSaveall_Click(object sender, EventArgs e) => Save(true);

        /// <summary>Saves the source; with connect the source's dictionary is then read (Connect button).</summary>
        private void Save(bool connect)
        {
            if (!ValidateAlias(tAlias.Text.Trim())) return;
            currDataSource.vDataSource_Status = DataSourceStatus.None;
            try
            {
                if (!SaveDsOdata()) return;
                if (connect)
                {
                    Default.FillDictionaryDatasource(currDataSource.vDataSource_Key);
                    currDataSource.vDataSource_Status = DataSourceStatus.Connected;
                }
                Default.ConfirmReturn = connect;
                Default.changeDataSource = -1;
                Close();
            }
            catch (Exception ex)
            {
                currDataSource.vDataSource_Status = DataSourceStatus.Unavailable;
                MessageBox.Show("The connection failed. Please check the credentials: \r\n" + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private bool SaveDsOdata()
        {
            if (!string.IsNullOrEmpty(Default.UserUIWDScBlockUse))
            {
                Default.DSUtilLog("These changes cannot be saved because, " + Default.UserUIWDNotificatin, "", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, true);
                return false;
            }
            string name = tAlias.Text.Trim();

            Default.DSUtilLog(Default.savepvUser_UserName + ",Source saved: " + name + " - " + Default.GALVAZAActiveteName, "", Default.gAppCnstETLProdNam, Default.gAppCstiActionUserUICode, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, false);
            Default.AsyncUICntrlUserWatchDog_Off();
            int dsKey = 0;
            string updatedAt = null;
            try
            {
                using (var conn = new SqlConnection(Default.sMetaDataSystem_StringConnect))
                using (var cmd = new SqlCommand(@"
                    Declare @DS_Key int = 0;
                    UPDATE [EntityUserSession] SET [UpdatedAt] = GETDATE() WHERE [RunID] = @RunID;
                    UPDATE [Entity] SET [Page_Source_SavedAt] = Getdate(),[Page_Source_EditingUser] = @User_Key,UpdatedAt = getdate() WHERE Entity_Key = @Entity_Key;
                    SELECT @DS_Key = [DataSource_Key] FROM [DataSource] where [DataSource_Key] = @DataSource_Key AND Enabled = 1
                    If @DS_Key = 0
                    Begin
                        INSERT INTO [DataSource] ([Entity_Key],TypeDesc,[TypeID],[Enabled],[Username],[PasswordE],[Name],[OURL],[OSchema],[ORead],[OPause],[Schema],CreatedAt,UpdatedAt)
                            VALUES(@Entity_Key,'OData',2,1,@Username,@PasswordE,@Name,@OURL,@OSchema,@ORead,@OPause,@Schema,getdate(),getdate())
                        SET @DS_Key = IDENT_CURRENT('[DataSource]')
                    end
                    else
                        UPDATE [DataSource] SET [Entity_Key] = @Entity_Key,TypeDesc = 'OData',[TypeID] = 2,[Enabled] = 1,[Username] = @Username,[PasswordE] = @PasswordE,
                            [Name] = @Name,[OURL] = @OURL,[OSchema] = @OSchema,[ORead] = @ORead,[OPause] = @OPause,[Schema] = @Schema,UpdatedAt = getdate() where [DataSource_Key] = @DataSource_Key;
                    SELECT @DS_Key AS DataSource_Key, (SELECT Top 1 Replace(convert(char(23),[UpdatedAt],126),'T',' ') FROM Entity WHERE [Enabled] = 1 AND Entity_Key = @Entity_Key
                        AND Page_Source_SavedAt = UpdatedAt AND [Page_Source_EditingUser] = @User_Key) AS UpdatedAt", conn))
                {
                    cmd.Parameters.AddWithValue("@RunID", Default.EnvrmProcessID);
                    cmd.Parameters.AddWithValue("@User_Key", Default.vUser_Key.Trim());
                    cmd.Parameters.AddWithValue("@Entity_Key", Default.vEntity_Key);
                    cmd.Parameters.AddWithValue("@DataSource_Key", currDataSource.vDataSource_Key);
                    cmd.Parameters.AddWithValue("@Username", Username.Text.Trim());
                    cmd.Parameters.AddWithValue("@PasswordE", new RENBELIXCrypto().PSencrypt(Password.Text.Trim(), true));
                    cmd.Parameters.AddWithValue("@Name", name);
                    cmd.Parameters.AddWithValue("@OURL", tURL.Text.Trim());
                    cmd.Parameters.AddWithValue("@OSchema", cScheme.Text.Trim());
                    cmd.Parameters.AddWithValue("@ORead", (int)nRead.Value);
                    cmd.Parameters.AddWithValue("@OPause", (int)nPause.Value);
                    cmd.Parameters.AddWithValue("@Schema", checkBox1.Checked ? (object)name : DBNull.Value);
                    conn.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            dsKey = Convert.ToInt32(reader.GetValue(0));
                            updatedAt = reader.IsDBNull(1) ? null : reader.GetString(1);
                        }
                    }
                }
            }
            finally
            {
                Default.AsyncUICntrlUserWatchDog_On();
            }
            if (dsKey == 0)
            {
                MessageBox.Show("The connection failed. Please check the credentials", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            if (updatedAt != null) Default.vEntity_UpdatedAt = Default.vEntity_Source_SavedAt = updatedAt;

            if (!Default.dicDataSource.ContainsKey(dsKey))
            {
                Default.dicDataSource.Add(dsKey, new DSDatasource { vDataSource_Key = dsKey });
            }
            currDataSource = Default.dicDataSource[dsKey];
            DSToolkit.DSDatasourceEdit(dsKey, dts =>
            {
                dts.vDataSource_TypeID = (int)DataSource_Type.ODATA;
                dts.vDataSource_OURL = tURL.Text.Trim();
                dts.vDataSource_OSchema = cScheme.Text.Trim();
                dts.vDataSource_ORead = (int)nRead.Value;
                dts.vDataSource_OPause = (int)nPause.Value;
                dts.vDataSource_Username = Username.Text.Trim();
                dts.vDataSource_Password = Password.Text.Trim();
                dts.vDataSource_AutenticationType = 0;
                dts.vDataSource_PWDisplay = true;
                dts.vDataSource_Name = name;
                dts.vDataSource_Alias = name;
                dts.vDataSource_Schema = checkBox1.Checked ? name : string.Empty;
                dts.vDataSource_StringConnection = DSToolkit.MountStringConnection(dts);
            });
            return true;
        }
    }
}
