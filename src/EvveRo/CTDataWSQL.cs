/*
 * Edits one data warehouse connection record held in DW_Updating and writes it to the metadata
 * store. On load the record is copied into the fields. The form chooses "new" or "modify" mode by
 * whether the record has a key, and every input is locked when the key is "1". For an existing
 * record, DatabaseConnect fills the database box by building a connection string with
 * MountConnString and listing sys.databases. For a new record, CheckConnect only keeps the typed
 * name. BSave_Click then calls Save (insert, then link to the current entity) or Update (update,
 * then relink); bCreatenow_Click first creates the database if it is absent and then saves.
 * Editdatabase is shared between handlers, and the form reads and writes several static values on
 * Default.
 */
using EvveRo.RENBELIX;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace EvveRo
{
    public partial class CTDataWSQL : Form
    {
        /// <summary>
        /// The record being edited. It must be set before the form loads, because DataS_Load and
        /// IsUpdating dereference it without a null check; its key decides whether saving inserts
        /// or updates.
        /// </summary>
        public StDataWarehouse DW_Updating { get; set; }

        /// <summary>
        /// Placeholder text shown in the database box for a new record. DatabaseConnect and
        /// bCreatenow_Click do not adopt it as an item when it is still the box's text.
        /// </summary>
        string Newdatabase = "New Database";
        /// <summary>
        /// The database name last typed or chosen. After the server list is loaded, DatabaseConnect
        /// selects this name in preference to DW_Updating.DBName.
        /// </summary>
        string Editdatabase = string.Empty;
        public CTDataWSQL()
        {
            InitializeComponent();
        }

        private void AutenticationW_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void AutenticationSQL_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// True when the record has a non-empty key, meaning it already exists. This drives Update
        /// versus Save, and whether CheckConnect queries the server at all.
        /// </summary>
        bool IsUpdating()
        {
            return DW_Updating.DataWarehouse_key != null && DW_Updating.DataWarehouse_key != string.Empty;
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void DataS_Load(object sender, EventArgs e)
        {
            // Modify mode enables refresh, and Create now is always set to the opposite of
            // refresh.
            if (IsUpdating() == true)
            {
                FTitle.Text = "Modify Data Warehouse";
                bRefresh.Enabled = true;
                bCreatenow.Enabled = !bRefresh.Enabled;
            }
            else
            {
                FTitle.Text = "New Data Warehouse";
                bRefresh.Enabled = false;
                bCreatenow.Enabled = false;
            }

            // Setting index 0 first makes SelectedIndexChanged fire even when the stored type is
            // also 0, so the login fields get their enabled state. The Default flag stays false
            // while the fields are filled and is set true again at the end of loading.
            Autentication.SelectedIndex = 0;
            Default.gAppFlagLockAtivate = false;

            // The stored AuthenticationType is used directly as the combo index, so it must be
            // between 0 and 4 to match the five listed items; any other value makes the assignment
            // throw.
            Autentication.SelectedIndex = DW_Updating.AuthenticationType;
            tServerName.Text = DW_Updating.ServerName;
            Username.Text = DW_Updating.Username;
            Password.Text = DW_Updating.Password;
            tSchema.Text = DW_Updating.Schema;


            
            // A stored or already present name is kept only as free text with no items. Otherwise
            // the placeholder is shown and the box is left editable, so a new name can be typed.
            if (!(string.IsNullOrEmpty(DW_Updating.DBName)) || !(string.IsNullOrEmpty(cDBName.Text.Trim())))
            {
                string editdatabase = DW_Updating.DBName;
                if (!(string.IsNullOrEmpty(cDBName.Text.Trim()))) { editdatabase = cDBName.Text.Trim(); }
                cDBName.Items.Clear();
                cDBName.Text = editdatabase;
            }
            else
            {
                bRefresh.Visible = true;
                // Checkbutton disables refresh and enables Create now; the list it fills is
                // cleared again on the next line, leaving only the text.
                Checkbutton(Newdatabase);
                cDBName.Items.Clear();
                cDBName.Text = Newdatabase;
                Editdatabase = cDBName.Text.Trim();
                cDBName.SelectedIndex = -1;
                cDBName.DropDownStyle = ComboBoxStyle.DropDown;
            }
            // Only the string "1" checks the box; null or any other value unchecks it.
            cPublic.Checked = (DW_Updating.MultiTenant == "1");

            // In install/config mode the form hides its own Save and Back buttons and the large
            // title, and shows the smaller title instead.
            if (Default.gAppFlagInstall_Config_Mode)
            {
                this.BSave.Visible = this.bCancel.Visible = this.FTitle.Visible = false;
                this.FTitle2.Visible = true;
            }

            Default.ConfigNavgate = 0;
            Default.gAppFlagLockAtivate = true;

            // Key "1" turns the form read-only: Save and every input are disabled, while Back
            // stays usable.
            if (DW_Updating.DataWarehouse_key == "1") // For security
            {
                BSave.Enabled = false;
                tServerName.Enabled = false; Autentication.Enabled = false;
                Username.Enabled = false;
                Password.Enabled = false; tSchema.Enabled = false;
                cDBName.Enabled = false;
                bRefresh.Enabled = false;
                cPublic.Enabled = false;
            }
        }

        /// <summary>
        /// Inserts a new DataWarehouse row and reads its identity with SCOPE_IDENTITY. It then
        /// points the current entity (Default.vEntity_Key) at that row and refreshes the cached
        /// entity timestamps. Single quotes in text are doubled, and an empty schema, username or
        /// encrypted password becomes SQL NULL. The database name comes from Items[SelectedIndex],
        /// so an item must be selected; BSave_Click adds one from the text when the list is empty.
        /// </summary>
        void Save(Object sender, EventArgs e)
        {
            bool silent = true; String PascriptedByToken;
            // The password is encrypted before it is stored, and the result passes through
            // Default.DSQuotMarks before it is placed in the SQL text.
            PascriptedByToken = Default.DSQuotMarks(new RENBELIXCrypto().PSencrypt(Password.Text.Trim(), silent));



            int InsertedKey = Default.MetaDataSystem_ExecuteScalar(string.Format(@"
                        INSERT INTO [DataWarehouse] ([ServerName],[DBName],[Schema],[Username],[Enabled],[MultiTenant],[PasswordE],AuthenticationType,[UpdatedAt],[CreatedAt])  VALUES('{0}','{1}',{2},{3},
                                                    1,{4},{5}, 
                                                    {6},getdate(),getdate()); 
                                                    SELECT SCOPE_IDENTITY()",
                tServerName.Text.ToString().Trim().Replace("'", "''"), cDBName.Items[cDBName.SelectedIndex].ToString().Trim().Replace("'", "''"),
                string.IsNullOrEmpty(tSchema.Text.Trim()) ? "NULL" : "'" + tSchema.Text.Trim().Replace("'", "''") + "'",
                string.IsNullOrEmpty(Username.Text.Trim()) ? "NULL" : "'" + Username.Text.Trim().Replace("'", "''") + "'",
                cPublic.Checked ? "1" : "0",
                string.IsNullOrEmpty(PascriptedByToken.ToString().Trim()) ? "NULL" : "'" + PascriptedByToken + "'",
                Autentication.SelectedIndex));

            // The entity's saved-at and updated-at are both set by getdate() in one statement. The
            // read-back below relies on these two values being equal.
            Default.MetaDataSystem_ExecuteNonQuery(
                        string.Format(@"UPDATE [Entity] SET DataWarehouse_Key = {0},[Page_Source_SavedAt] = Getdate() ,[Page_Source_EditingUser] = {1},UpdatedAt = getdate() WHERE Entity_Key = {2}",
                        InsertedKey, Default.vUser_Key.Trim(), Default.vEntity_Key), 0, true, true);


            // Returns the entity's UpdatedAt only while this user's save is still the latest
            // change, that is, while Page_Source_SavedAt equals UpdatedAt and the editing user
            // matches. Style 126 cut to 23 characters gives the date and time to milliseconds, and
            // the 'T' separator is replaced by a space.
            string published_at_str = Default.MetaDataSystem_ExecuteScalar_String(@"
                    SELECT Top 1 Replace(convert(char(23), [UpdatedAt], 126), 'T', ' ') as UpdatedAt 
                        FROM Entity 
                            WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = " + Default.vEntity_Key + @" AND 
                                [Page_Source_SavedAt] = UpdatedAt AND [Page_Source_EditingUser] = " + Default.vUser_Key.Trim(), true);

            // A null result, for example when another change has since moved UpdatedAt, leaves
            // both cached timestamps untouched.
            if (published_at_str != null) { Default.vEntity_UpdatedAt = Default.vEntity_Page_Setting_SavedAt = published_at_str; }


            // The newly inserted key becomes the program's current data warehouse key.
            Default.vDataWarehouse_Key = InsertedKey.ToString();

            Default.DSUtilLog(Default.savepvUser_UserName + ",New Data Warehouse saved: " + tServerName.Text.ToString().Trim() + ";" + cDBName.Items[cDBName.SelectedIndex].ToString().Trim() + ";" + tSchema.Text.ToString().Trim(), "", Default.gAppCnstETLProdNam, Default.gAppCstiActionUserUICode, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, Default.gAppUIDominio && Default.gAppUIAdmCtl);

            Close();
        }


        /// <summary>
        /// Updates the existing row by its key and relinks the current entity in one batch, using
        /// the same quoting and NULL rules as Save. It then refreshes the cached timestamps and
        /// passes the key to Default.SetDataWarehouse and Default.ActivateDataWarehouse.
        /// </summary>
        void Update(Object sender, EventArgs e)
        {
            bool silent = true; String PascriptedByToken;
            PascriptedByToken = Default.DSQuotMarks(new RENBELIXCrypto().PSencrypt(Password.Text.Trim(), silent));


            Default.MetaDataSystem_ExecuteNonQuery(string.Format(
                @"UPDATE [DataWarehouse] SET [ServerName]='{0}',
                [DBName]='{1}',
                [Schema] = {2}, 
                [Username] = {3},
                [PasswordE] = {4},
                [MultiTenant]= {5},AuthenticationType = {6},
                [UpdatedAt] = getdate()
                WHERE DataWarehouse_Key='{7}'; 
                UPDATE [Entity] SET DataWarehouse_Key = {8} ,[Page_Source_SavedAt] = Getdate() ,[Page_Source_EditingUser] = {9},UpdatedAt = getdate() WHERE Entity_Key = {10}",
                tServerName.Text.ToString().Trim().Replace("'", "''"), cDBName.Items[cDBName.SelectedIndex].ToString().Trim().Replace("'", "''"),
                string.IsNullOrEmpty(tSchema.Text.Trim()) ? "NULL" : "'" + tSchema.Text.Trim().Replace("'", "''") + "'",
                string.IsNullOrEmpty(Username.Text.Trim()) ? "NULL" : "'" + Username.Text.Trim().Replace("'", "''") + "'",
                string.IsNullOrEmpty(PascriptedByToken.ToString().Trim())
                    ? "NULL"
                    : "'" + PascriptedByToken + "'",
                cPublic.Checked ? "1" : "0", Autentication.SelectedIndex, DW_Updating.DataWarehouse_key, DW_Updating.DataWarehouse_key, Default.vUser_Key.Trim(), Default.vEntity_Key), 0, true, true);

            string published_at_str = Default.MetaDataSystem_ExecuteScalar_String(@"
                    SELECT Top 1 Replace(convert(char(23), [UpdatedAt], 126), 'T', ' ') as UpdatedAt 
                        FROM Entity 
                            WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = " + Default.vEntity_Key + @" AND 
                                [Page_Source_SavedAt] = UpdatedAt AND [Page_Source_EditingUser] = " + Default.vUser_Key.Trim(), true);

            // Unlike Save, this also ignores an empty result, not just null.
            if (!string.IsNullOrEmpty(published_at_str)) { Default.vEntity_UpdatedAt = Default.vEntity_Page_Setting_SavedAt = published_at_str; }

            Default.SetDataWarehouse(DW_Updating.DataWarehouse_key);
            Default.ActivateDataWarehouse();
            Default.vDataWarehouse_Key = DW_Updating.DataWarehouse_key;

            Default.DSUtilLog(Default.savepvUser_UserName + ",Data Warehouse modified: " + tServerName.Text.ToString().Trim() + ";" + cDBName.Items[cDBName.SelectedIndex].ToString().Trim() + ";" + tSchema.Text.ToString().Trim(), "", Default.gAppCnstETLProdNam, Default.gAppCstiActionUserUICode, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, Default.gAppUIDominio && Default.gAppUIAdmCtl);

            Close();
        }

        /// <summary>
        /// Builds a connection string from the server name, the selected database and the
        /// authentication index. When an item is selected, an Initial Catalog is added; otherwise
        /// the string targets the server only. Index 0 gives SSPI, 1 gives a SQL login, 2 and 3
        /// give Active Directory Password with user and password, and any other index gives Active
        /// Directory Integrated. For example, server "srv1" with database "dw" and index 0 yields
        /// "Data Source=srv1;Initial Catalog = dw;Integrated Security=SSPI;Persist Security
        /// Info=False;".
        /// </summary>
        string MountConnString()
        {
            string myConnectionString;
            if (this.cDBName.SelectedIndex >= 0)
            {
                if (this.Autentication.SelectedIndex == 0)
                {
                    myConnectionString = "Data Source=" + this.tServerName.Text.Trim() + ";Initial Catalog = " + this.cDBName.Items[this.cDBName.SelectedIndex].ToString().Trim() + ";Integrated Security=SSPI;Persist Security Info=False;";
                }
                else
                {
                    if (this.Autentication.SelectedIndex == 1)
                    {
                        myConnectionString = "Data Source=" + this.tServerName.Text.Trim() + ";Initial Catalog = " + this.cDBName.Items[this.cDBName.SelectedIndex].ToString().Trim() + ";Persist Security Info=True;User ID=" + this.Username.Text.Trim() + ";Password='" + this.Password.Text.Trim() + "';";
                    }
                    else
                    {
                        if (this.Autentication.SelectedIndex == 2)
                        {
                            myConnectionString = "Data Source=" + this.tServerName.Text.Trim() + ";Initial Catalog = " + this.cDBName.Items[this.cDBName.SelectedIndex].ToString().Trim() + ";User ID=" + this.Username.Text.Trim() + ";Password='" + this.Password.Text.Trim() + "';Authentication=Active Directory Password;";
                        }
                        else
                        {
                            if (this.Autentication.SelectedIndex == 3)
                            {
                                myConnectionString = "Data Source=" + this.tServerName.Text.Trim() + ";Initial Catalog = " + this.cDBName.Items[this.cDBName.SelectedIndex].ToString().Trim() + ";User ID=" + this.Username.Text.Trim() + ";Password='" + this.Password.Text.Trim() + "';Authentication=Active Directory Password;";
                            }
                            else
                            {
                                myConnectionString = "Data Source=" + this.tServerName.Text.Trim() + ";Initial Catalog = " + this.cDBName.Items[this.cDBName.SelectedIndex].ToString().Trim() + ";Authentication=Active Directory Integrated;";
                            }
                        }
                    }
                }
            }
            else
            {
                if (this.Autentication.SelectedIndex == 0)
                {
                    myConnectionString = "Data Source=" + this.tServerName.Text.Trim() + ";Integrated Security=SSPI;Persist Security Info=False;";
                }
                else
                {
                    if (this.Autentication.SelectedIndex == 1)
                    {
                        myConnectionString = "Data Source=" + this.tServerName.Text.Trim() + ";Persist Security Info=True;User ID=" + this.Username.Text.Trim() + ";Password='" + this.Password.Text.Trim() + "';";
                    }
                    else
                    {
                        if (this.Autentication.SelectedIndex == 2)
                        {
                            myConnectionString = "Data Source=" + this.tServerName.Text.Trim() + ";User ID=" + this.Username.Text.Trim() + ";Password='" + this.Password.Text.Trim() + "';Authentication=Active Directory Password;";
                        }
                        else
                        {
                            if (this.Autentication.SelectedIndex == 3)
                            {
                                myConnectionString = "Data Source=" + this.tServerName.Text.Trim() + ";User ID=" + this.Username.Text.Trim() + ";Password='" + this.Password.Text.Trim() + "';Authentication=Active Directory Password;";
                            }
                            else
                            {
                                myConnectionString = "Data Source=" + this.tServerName.Text.Trim() + ";Authentication=Active Directory Integrated;";
                            }
                        }
                    }
                }
            }

            return myConnectionString;
        }
        /// <summary>
        /// Pressing Enter with typed text and no selection adds the text as an item and selects the
        /// first item. This way the code that reads Items[SelectedIndex] finds an entry before
        /// CheckConnect runs.
        /// </summary>
        private void cDBName_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.KeyData == Keys.Enter))
            {
                if ((cDBName.SelectedIndex < 0 && cDBName.Text != ""))
                {
                    cDBName.Items.Add(cDBName.Text);
                    cDBName.SelectedIndex = 0;
                }
                CheckConnect();
            }
        }

        /// <summary>
        /// The lookup runs on entering the box only while the list is empty, so an already filled
        /// list is not queried again.
        /// </summary>
        private void comboBox1_Enter(object sender, EventArgs e)
        {
            if (cDBName.Items.Count == 0)
            {
                CheckConnect();
            }
        }

        /// <summary>
        /// Replaces the list with the single given name and selects it. It also disables refresh
        /// and enables Create now, which marks the name as one that may still need creating.
        /// </summary>
        void Checkbutton(string selement)
        {
            cDBName.Items.Clear();
            cDBName.Items.Add(selement);
            cDBName.SelectedIndex = 0;
            bRefresh.Enabled = false;
            bCreatenow.Enabled = !bRefresh.Enabled;
        }

        /// <summary>
        /// The connection string is built before the list changes, so it uses whichever item was
        /// selected on entry as the catalog. The list is then replaced with every database name on
        /// the server, sorted by name.
        /// </summary>
        void DatabaseConnect()
        {
            string connstr = MountConnString();

            // When the list is empty but text was typed, that text, unless it is the placeholder,
            // is remembered in Editdatabase and made the only item.
            if ((cDBName.Items.Count == 0 && cDBName.Text.Trim() != ""))
            {
                cDBName.Items.Clear();
                if (cDBName.Text.Trim() != Newdatabase)
                {
                    Editdatabase = cDBName.Text.Trim();
                    Checkbutton(Editdatabase);
                }
            }
            if (cDBName.Items.Count == 1)
            {
                cDBName.SelectedIndex = 0;
            }

            bRefresh.Enabled = true;
            bCreatenow.Enabled = !bRefresh.Enabled;

            try
            {

                using (SqlConnection connection = new SqlConnection(connstr))
                {
                    cDBName.Items.Clear();
                    connection.Open();

                    SqlCommand command = new SqlCommand("SELECT name FROM sys.databases order by 1 ;", connection);
                    // A timeout of 0 lets the query wait with no limit.
                    command.CommandTimeout = 0;
                    SqlDataReader reader = command.ExecuteReader();

                    while (reader.Read())
                    {
                        cDBName.Items.Add(reader.GetValue(0).ToString());
                    }

                    connection.Close();
                    // Once the server has been listed, the box becomes a fixed drop-down list, so
                    // only listed names can be picked.
                    cDBName.DropDownStyle = ComboBoxStyle.DropDownList;
                    cDBName.Refresh();

                    if (cDBName.Items.Count > 0)
                    {
                        cDBName.SelectedIndex = 0;

                        // The name to reselect is Editdatabase if it is set, else the stored
                        // DBName. A name absent from the server is appended, selected and offered
                        // for creation: Create now is enabled and a message is shown.
                        string editdatabase = DW_Updating.DBName;
                        if (!(string.IsNullOrEmpty(Editdatabase.Trim()))) { editdatabase = Editdatabase.Trim(); }

                        int seledataindex = cDBName.Items.IndexOf(editdatabase);
                        if (seledataindex >= 0)
                        {
                            cDBName.SelectedIndex = seledataindex;
                        }
                        else
                        {
                            cDBName.Items.Add(editdatabase);
                            cDBName.SelectedIndex = cDBName.Items.IndexOf(editdatabase);
                            bCreatenow.Enabled = true;
                            MessageBox.Show("This database was not located on the server, to create it click on the create now button.", Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }

                    }
                }
            }
            catch (Exception erro)
            {
                // On any connection or query failure the list is emptied and the error is logged
                // together with the exception details.
                cDBName.Items.Clear();
                if (cDBName.SelectedIndex == -1)
                { Default.DSUtilLog("The connection failed. Please check the credentials: \r\n" + erro.Message, Default.GetExceptionInformation(erro).ToString(), Default.gAppCnstETLProdNam, 1, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, true); }
            }
        }

        /// <summary>
        /// Only existing records query the server. For a new record, the typed name (or the
        /// placeholder if the box is empty) is kept as editable text with no items, and Create now
        /// is left enabled by Checkbutton.
        /// </summary>
        void CheckConnect()
        {
            if (IsUpdating())
            {
                DatabaseConnect();
            }
            else
            {
                if (string.IsNullOrEmpty(cDBName.Text)) cDBName.Text = Newdatabase;
                Editdatabase = cDBName.Text.Trim();
                Checkbutton(Editdatabase);
                cDBName.Items.Clear();
                cDBName.Text = Editdatabase;
                cDBName.SelectedIndex = -1;
                cDBName.DropDownStyle = ComboBoxStyle.DropDown;
            }
        }

        private void BSave_Click(object sender, EventArgs e)
        {
            try
            {
                // If the list is empty but text was typed, the text becomes the only selected
                // item, because Save and Update read the name from Items[SelectedIndex].
                if (cDBName.Items.Count == 0 && cDBName.Text.Trim() != "")
                {
                    cDBName.Items.Clear();
                    cDBName.Items.Add(cDBName.Text.Trim());
                    cDBName.SelectedIndex = 0;
                }

                if (IsUpdating())
                {
                    Update(sender, e);
                }
                else
                {
                    Save(sender, e);
                }
                // ConfirmReturn is set only when Save or Update finishes. An exception from either
                // one skips it and the Close call, and the catch below discards it, so the dialog
                // stays open.
                Default.ConfirmReturn = true;
                Close();

            }
            catch (Exception) { }
        }

        /// <summary>
        /// Double-clicking turns the current text into the only item and enables Create now.
        /// </summary>
        private void cDBName_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            Editdatabase = cDBName.Text.Trim();
            Checkbutton(Editdatabase);
        }

        private void bRefresh_Click(object sender, EventArgs e)
        {
            // The list is cleared first so that CheckConnect does a fresh lookup; the drop-down
            // opens only if something was found.
            cDBName.Items.Clear();
            CheckConnect();
            if (cDBName.Items.Count > 0) cDBName.DroppedDown = true;
        }

        private void bCreatenow_Click(object sender, EventArgs e)
        {
            // Initial Catalog is removed so the connection goes to the login's default database,
            // since the target database may not exist yet.
            SqlConnectionStringBuilder connbuilder = new SqlConnectionStringBuilder(MountConnString());
            connbuilder.Remove("Initial Catalog");
            String connstr = connbuilder.ConnectionString;

            // Typed text is adopted as the selected item, unless it is the placeholder, so the
            // name below can be read from Items[SelectedIndex].
            if ((cDBName.Items.Count == 0 && cDBName.Text.Trim() != ""))
            {
                cDBName.Items.Clear();
                if (cDBName.Text.Trim() != Newdatabase)
                {
                    Editdatabase = cDBName.Text.Trim();
                    Checkbutton(Editdatabase);
                }
            }

            using (SqlConnection connection = new SqlConnection(connstr))
            {
                try
                {
                    connection.Open();

                    // The name is passed as a parameter and quoted with QUOTENAME inside dynamic
                    // SQL. The statement does nothing if a database with that name already exists;
                    // otherwise it creates the database and sets its recovery model to SIMPLE.
                    SqlCommand command = new SqlCommand(@"IF NOT EXISTS (SELECT name FROM master.sys.databases WHERE name = @dbname) " +
                    @" BEGIN DECLARE @sql nvarchar(max) = N'CREATE DATABASE ' + QUOTENAME(@dbname) + N'; ALTER DATABASE ' + QUOTENAME(@dbname) + N' SET RECOVERY SIMPLE'; EXECUTE(@sql); END", connection);
                    command.Parameters.AddWithValue("@dbname", cDBName.Items[cDBName.SelectedIndex].ToString().Trim());
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
                catch (Exception erro)
                {
                    Default.DSUtilLog("[DS ERROR: MD383]" + erro.Message, Default.GetExceptionInformation(erro).ToString(), Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, true);
                    // A failed creation is logged and the method returns, so nothing is saved.
                    return;
                }



            }

            // After a successful creation, or when the database already existed, the record is
            // saved exactly as if Save had been clicked.
            BSave_Click(sender, e);
        }

        /// <summary>
        /// Index 2 enables only the login field. Indexes 1 and 3 enable both login and password.
        /// Index 0 and any other index, including 4, disable both.
        /// </summary>
        private void Autentication_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (Autentication.SelectedIndex)
            {
                case 2:// Universal with MFA
                    lpassword.Enabled = Password.Enabled = lusername.Enabled = Username.Enabled = false;

                    lusername.Enabled = Username.Enabled = true;
                    break;
                case 1: //SQLServer
                case 3:// Active Directory Password
                    Username.Enabled = Username.Enabled = lusername.Enabled = lpassword.Enabled = Password.Enabled = true;
                    break;
                default: // Windows
                    lpassword.Enabled = Password.Enabled = lusername.Enabled = Username.Enabled = false;
                    break;
            }
        }
    }
}
