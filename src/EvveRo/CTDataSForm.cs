/*
 * Shared base for the source-kind forms. A subclass's Load ends with ShowSourceOptions, and its
 * buttons call bSaveN_Click or bSaveall_Click. Those run Save, which calls the subclass's SaveDs
 * override. The override in turn calls SaveDataSource with its own columns. SaveDataSource
 * validates the alias, runs one parameterised upsert batch, and updates the Default.dicDataSource
 * entry that currDataSource then points to.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.CustomControls;
using EvveRo.RENBELIX.Model;

namespace EvveRo
{
    /// <summary>
    /// What the Oracle, OData and Google Sheets source forms share: the source they edit, the alias
    /// rules, Back, and the save their siblings send (DataSource upsert with the page stamp).
    /// </summary>
    public class CTDataSForm : Form
    {
        /// <summary>
        /// Set by each subclass constructor from dicDataSource; every method here reads its key and
        /// status.
        /// </summary>
        public DSDatasource currDataSource { get; set; }

        /// <summary>The form's own save: its kind's columns through SaveDataSource.</summary>
        protected virtual bool SaveDs() => false;

        /// <summary>
        /// The end of each form's Load: the own-schema box (not on a multi-tenant warehouse), the footnote, the change-kind
        /// and agent buttons of the source, and the navigation flags the sibling forms set.
        /// </summary>
        protected void ShowSourceOptions(CheckBox checkBox1, Label lResale, ChangeDsButton changeDsButton1, AgentConfigButton agentConfigButton1)
        {
            // The schema box is ticked only when it is enabled and the source already has a
            // schema.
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

        protected bool ValidateAlias(string alias)
        {
            // The caller passes a trimmed alias, so the empty-string check catches blank input. A
            // name containing the new-source default name, in any case, is refused.
            if (alias.ToUpper().Contains(Default.SDataSource_NewName.ToUpper().Trim()) || alias == string.Empty)
            {
                MessageBox.Show("You need to name the Alias in a more contested way. \r\nThe name '" + alias + "' is too generic it could confuse you in the near future!",
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            // "DW" is compared literally after upper-casing; the message shows the configured
            // warehouse name.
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
            // A true result from SearchSameDsn means the alias is refused.
            return !Default.SearchSameDsn(alias, Text, currDataSource.vDataSource_Key);
        }

        protected void bCancel_Click(object sender, EventArgs e)
        {
            // A pending change of kind is undone: CopyNoPK is called with the current source and
            // the reference is cleared before closing.
            if (Default.dataSourceToChange != null)
            {
                Default.dataSourceToChange.CopyNoPK(currDataSource);
                Default.dataSourceToChange = null;
            }
            Close();
        }

        protected void bSaveN_Click(object sender, EventArgs e) => Save(false);

        protected void bSaveall_Click(object sender, EventArgs e) => Save(true);

        /// <summary>Saves the source; with connect the source's dictionary is then read (Connect button).</summary>
        private void Save(bool connect)
        {
            try
            {
                // The base SaveDs returns false, so a form without an override never saves and
                // stays open.
                if (!SaveDs()) return;
                if (connect)
                {
                    // Only Connect reads the source's dictionary; its result sets ConfirmReturn
                    // for the caller.
                    Default.FillDictionaryDatasource(currDataSource.vDataSource_Key);
                    currDataSource.vDataSource_Status = DataSourceStatus.Connected;
                }
                Default.ConfirmReturn = connect;
                Default.changeDataSource = -1;
                Close();
            }
            catch (Exception ex)
            {
                // Exceptions from the save or the dictionary read keep the form open and mark the
                // source Unavailable.
                currDataSource.vDataSource_Status = DataSourceStatus.Unavailable;
                MessageBox.Show("The connection failed. Please check the credentials: \r\n" + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Writes the source named name as kind type with its own DataSource columns, then updates
        /// its dicDataSource entry through edit. failure ends the message shown when no row is saved.
        /// </summary>
        protected bool SaveDataSource(string name, bool schema, DataSource_Type type, string typeDesc, string failure,
            Action<DSDatasource> edit, params (string Column, object Value)[] columns)
        {
            // Status is reset to None only after the alias passes, so a rejected alias leaves the
            // old status.
            if (!ValidateAlias(name)) return false;
            currDataSource.vDataSource_Status = DataSourceStatus.None;
            if (!string.IsNullOrEmpty(Default.UserUIWDScBlockUse))
            {
                Default.DSUtilLog("These changes cannot be saved because, " + Default.UserUIWDNotificatin, "", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, true);
                return false;
            }
            Default.DSUtilLog(Default.savepvUser_UserName + ",Source saved: " + name + " - " + Default.GALVAZAActiveteName, "", Default.gAppCnstETLProdNam, Default.gAppCstiActionUserUICode, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, false);
            Default.AsyncUICntrlUserWatchDog_Off();
            int dsKey = 0;
            string updatedAt = null;
            try
            {
                // Extra columns are spliced into the SQL by name and their values bound as
                // same-named parameters. For ("GSpredsheetID", id) the insert gains
                // "[GSpredsheetID]," and "@GSpredsheetID,", and the update gains "[GSpredsheetID]
                // = @GSpredsheetID,". If no enabled row has the key (e.g. 0), a new row is
                // inserted. One row returns the key and the entity stamp.
                using (var conn = new SqlConnection(Default.sMetaDataSystem_StringConnect))
                using (var cmd = new SqlCommand(@"
                    Declare @DS_Key int = 0;
                    UPDATE [EntityUserSession] SET [UpdatedAt] = GETDATE() WHERE [RunID] = @RunID;
                    UPDATE [Entity] SET [Page_Source_SavedAt] = Getdate(),[Page_Source_EditingUser] = @User_Key,UpdatedAt = getdate() WHERE Entity_Key = @Entity_Key;
                    SELECT @DS_Key = [DataSource_Key] FROM [DataSource] where [DataSource_Key] = @DataSource_Key AND Enabled = 1
                    If @DS_Key = 0
                    Begin
                        INSERT INTO [DataSource] ([Entity_Key],TypeDesc,[TypeID],[Enabled],[Name]," + string.Concat(columns.Select(c => "[" + c.Column + "],")) + @"[Schema],CreatedAt,UpdatedAt)
                            VALUES(@Entity_Key,@TypeDesc,@TypeID,1,@Name," + string.Concat(columns.Select(c => "@" + c.Column + ",")) + @"@Schema,getdate(),getdate())
                        SET @DS_Key = SCOPE_IDENTITY()
                    end
                    else
                        UPDATE [DataSource] SET [Entity_Key] = @Entity_Key,TypeDesc = @TypeDesc,[TypeID] = @TypeID,[Enabled] = 1,
                            [Name] = @Name," + string.Concat(columns.Select(c => "[" + c.Column + "] = @" + c.Column + ",")) + @"[Schema] = @Schema,UpdatedAt = getdate() where [DataSource_Key] = @DataSource_Key;
                    SELECT @DS_Key AS DataSource_Key, (SELECT Top 1 Replace(convert(char(23),[UpdatedAt],126),'T',' ') FROM Entity WHERE [Enabled] = 1 AND Entity_Key = @Entity_Key
                        AND Page_Source_SavedAt = UpdatedAt AND [Page_Source_EditingUser] = @User_Key) AS UpdatedAt", conn))
                {
                    cmd.Parameters.AddWithValue("@RunID", Default.EnvrmProcessID);
                    cmd.Parameters.AddWithValue("@User_Key", Default.vUser_Key.Trim());
                    cmd.Parameters.AddWithValue("@Entity_Key", Default.vEntity_Key);
                    cmd.Parameters.AddWithValue("@DataSource_Key", currDataSource.vDataSource_Key);
                    cmd.Parameters.AddWithValue("@TypeDesc", typeDesc);
                    cmd.Parameters.AddWithValue("@TypeID", (int)type);
                    cmd.Parameters.AddWithValue("@Name", name);
                    foreach (var c in columns) cmd.Parameters.AddWithValue("@" + c.Column, c.Value);
                    // A ticked box stores the alias as the schema; otherwise the column gets SQL
                    // NULL.
                    cmd.Parameters.AddWithValue("@Schema", schema ? (object)name : DBNull.Value);
                    conn.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            dsKey = Convert.ToInt32(reader.GetValue(0));
                            // The stamp is null when the entity no longer matches this user's
                            // save, and then the cached stamps stay as they are.
                            updatedAt = reader.IsDBNull(1) ? null : reader.GetString(1);
                        }
                    }
                }
            }
            finally
            {
                // The watchdog is turned back on even when the batch throws.
                Default.AsyncUICntrlUserWatchDog_On();
            }
            if (dsKey == 0)
            {
                // failure completes the sentence, e.g. "Please check the spreadsheet".
                MessageBox.Show("The connection failed. Please check the " + failure, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            if (updatedAt != null) Default.vEntity_UpdatedAt = Default.vEntity_Source_SavedAt = updatedAt;

            if (!Default.dicDataSource.ContainsKey(dsKey))
            {
                // A new key gets a bare entry first, so DSDatasourceEdit below has an object to
                // fill.
                Default.dicDataSource.Add(dsKey, new DSDatasource { vDataSource_Key = dsKey });
            }
            currDataSource = Default.dicDataSource[dsKey];
            // Order matters: the kind is set, then the form's edit runs, then name, alias and
            // schema are overwritten, and the connection string is built last from all of them.
            DSToolkit.DSDatasourceEdit(dsKey, dts =>
            {
                dts.vDataSource_TypeID = (int)type;
                edit(dts);
                dts.vDataSource_Name = name;
                dts.vDataSource_Alias = name;
                // In memory an unticked schema is an empty string, matching the NULL column.
                dts.vDataSource_Schema = schema ? name : string.Empty;
                dts.vDataSource_StringConnection = DSToolkit.MountStringConnection(dts);
            });
            return true;
        }
    }
}
