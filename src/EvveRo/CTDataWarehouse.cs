/*
 * Loads the enabled data warehouse connections from the metadata database into both a grid and
 * DWlist, then lets the user pick one, add one or edit one through CTDataWSQL. FillDwGrid rebuilds
 * DWlist and the grid together, and grid selection sets selectedDW, which every later DWlist
 * lookup uses. Saving writes the chosen key onto the current entity, copies the entry into
 * Default's current-connection fields and sets Default.ConfirmReturn. When the two UI flags are
 * not both set, the load handler hides the form and runs add-or-modify and then save-or-cancel
 * without user input.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using EvveRo.RENBELIX;

namespace EvveRo
{
	public partial class CTDataWarehouse : Form
    {
        /// <summary>
        /// Keys are the same display string stored in the grid's ID column, for example "7  -  SRV
        /// -  Sales  -  &lt;Entity ID&gt;  -  Only - Tenant", so a selected row maps back to its
        /// entry through that cell.
        /// </summary>
        public Dictionary<string, StDataWarehouse> DWlist = new Dictionary<string, StDataWarehouse>();
        /// <summary>
        /// Holds a DWlist key, or an empty string while no row is selected.
        /// </summary>
        public string selectedDW = string.Empty;

        public CTDataWarehouse()
		{
			InitializeComponent();
        }

        private void CTDataWarehouse_Load(object sender, EventArgs e)
        {
            Default.AsyncUICntrlUserWatchDog_SetArea(5);

            // DWlist must be filled before the automatic path below, because both handlers it
            // calls look entries up in it.
            FillDwGrid();

            // In this unattended path, key "1" means add a new connection and any other key means
            // modify the selected one; whatever Default.ConfirmReturn holds after that step
            // decides between save and close.
            if (!Default.gAppUIDominio || !Default.gAppUIAdmCtl)
            {
                Hide();
                if (Default.vDataWarehouse_Key == "1")
                {
                    this.bNew_Click(sender, e);
                }
                else
                {
                    this.bModify_Click(sender, e);
                }

                if (Default.ConfirmReturn)
                {
                    this.bConfirm_Click(sender, e);
                }
                else
                {
                    this.bCancel_Click(sender, e);
                }
            }
        }

        private void FillDwGrid()
        {
            // AuthenticationType is turned from null into 0 so the int.Parse below always receives
            // a number.
            string mysql = "SELECT DataWarehouse_key, ServerName, DBName,[Schema], Username,[PasswordE],isnull(AuthenticationType,0) as AuthenticationType ,[Enabled],[MultiTenant]  \r\n" +
                           "                             FROM DataWarehouse WHERE Enabled = 1 ORDER BY ServerName, DBName,[Schema]";

            // Cleared so that a reload after an add or edit does not keep display keys from the
            // previous load.
            if (DWlist.Count > 0)
                DWlist.Clear();

            DataTable table = new DataTable();

            // ID carries the DWlist key; dgDWS_DataBindingComplete narrows this column to 2
            // pixels.
            table.Columns.Add("ID");
            table.Columns.Add("DataWarehouse_key");
            table.Columns.Add("ServerName");
            table.Columns.Add("DBName");
            table.Columns.Add("Schema");
            table.Columns.Add("MultiTenant");

            using (SqlConnection cnn = new SqlConnection(Default.sMetaDataSystem_StringConnect))
            {
                cnn.Open();
                SqlCommand cmd = new SqlCommand(mysql, cnn);
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // An empty Schema is shown as "<Entity ID>", and MultiTenant "1" is shown as
                    // "Multi - Tenant" while any other value is shown as "Only - Tenant".
                    var cI_ID = reader["DataWarehouse_key"]?.ToString() + "  -  " +
                         reader["ServerName"]?.ToString() + "  -  " +
                         reader["DBName"]?.ToString() + "  -  " +
                         (reader["Schema"].ToString() == string.Empty ? "<Entity ID>" : reader["Schema"].ToString()) + "  -  " +
                         (reader["MultiTenant"].ToString() == "1" ? "Multi - Tenant" : "Only - Tenant");

                    bool sCryptOK = true;

                    // The decrypted password is kept on the entry and is later copied into
                    // Default.vDataWarehouse_Password by UpdateCurrentDwData.
                    var sCryptPassword = new RENBELIXCrypto().PSDecrypt(reader["PasswordE"].ToString().Trim(), ref sCryptOK);

                    // If two rows produce the same display string, only the first is kept, and the
                    // later one gets neither a grid row nor an entry.
                    if (!DWlist.ContainsKey(cI_ID))
                    {
                        var dw = new StDataWarehouse
                        {
                            DataWarehouse_key = reader["DataWarehouse_key"].ToString(),
                            ServerName = reader["ServerName"].ToString(),
                            DBName = reader["DBName"].ToString(),
                            Schema = reader["Schema"].ToString(),
                            Username = reader["Username"].ToString(),
                            Password = sCryptPassword,
                            AuthenticationType = int.Parse(reader["AuthenticationType"].ToString()),
                            Enabled = reader["Enabled"].ToString(),
                            MultiTenant = reader["MultiTenant"].ToString()
                        };

                        DataRow row = table.NewRow();
                        row["ID"] = cI_ID;
                        row["DataWarehouse_key"] = dw.DataWarehouse_key;
                        row["ServerName"] = dw.ServerName;
                        row["DBName"] = dw.DBName;
                        row["Schema"] = dw.Schema;
                        // The grid shows Yes or No, while the entry keeps the raw MultiTenant
                        // value.
                        row["MultiTenant"] = dw.MultiTenant.Equals("1") ? "Yes" : "No";

                        table.Rows.Add(row);
                        DWlist.Add(cI_ID, dw);
                    }
                }
                cnn.Close();
                dgDWS.DataSource = table;
            }
            // The footnote label is refreshed on every fill, including the reloads after an add or
            // edit.
            lResale.Text = Default.sInterface_footnote.ToString().Trim();
        }

        private void bConfirm_Click(object sender, EventArgs e)
        {
            // The warehouse key goes in unquoted, while the entity key is quoted with its single
            // quotes doubled.
            string sqlString = "UPDATE [Entity] SET [DataWarehouse_Key] = {0} WHERE [Entity_key] = '{1}'";
            try
            {
                // With nothing selected, DWlist[selectedDW] throws KeyNotFoundException, and the
                // catch below shows that message.
                if (Default.MetaDataSystem_ExecuteNonQuery(String.Format(sqlString, DWlist[this.selectedDW].DataWarehouse_key, Default.vEntity_Key.ToString().Trim().Replace("'", "''")), 0, true, true))
                {
                    // On success the new entry becomes Default's current connection, the change is
                    // logged, ConfirmReturn is set to true and the form closes.
                    Default.DSCNTCTblCrt = true;
                    this.UpdateCurrentDwData();
                    Default.DSUtilLog(Default.savepvUser_UserName + ",Data Warehouse selected: " + "[" + Default.vDataWarehouse_ServerName + "].[" + Default.vDataWarehouse_DBName + "]",
                        "",
                        Default.gAppCnstETLProdNam,
                        Default.gAppCstiActionUserUICode,
                        true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, true);
                    Default.ConfirmReturn = true;
                    Close();
                }
                else
                {
                    // On failure only a log entry is written, and the form stays open for another
                    // choice.
                    Default.DSUtilLog("[DS ERROR: DW501] Data Warehouse (" + DWlist[this.selectedDW].DBName
                                     + ") exchange failed.", "", Default.gAppCnstETLProdNam, 1,
                                     false, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, true);
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Copies every field of the entry under selectedDW into Default's current-connection
        /// fields, then calls DSGetInterface_footnote and ActivateDataWarehouse after all of them
        /// are set.
        /// </summary>
        private void UpdateCurrentDwData()
        {
            Default.vDataWarehouse_DBName = DWlist[this.selectedDW].DBName;
            Default.vDataWarehouse_Username = DWlist[this.selectedDW].Username;
            Default.vDataWarehouse_Password = DWlist[this.selectedDW].Password;
            Default.vDataWarehouse_DBName = DWlist[this.selectedDW].DBName;
            Default.vDataWarehouse_ServerName = DWlist[this.selectedDW].ServerName;
            Default.vDataWarehouse_Schema = DWlist[this.selectedDW].Schema;
            Default.vDataWarehouse_Key = DWlist[this.selectedDW].DataWarehouse_key;
            Default.vDataWarehouse_MultiTenant = DWlist[this.selectedDW].MultiTenant;
            Default.vDataSource_AutenticationType = DWlist[this.selectedDW].AuthenticationType;
            Default.DSGetInterface_footnote();
            Default.ActivateDataWarehouse();
        }

        private void bNew_Click(object sender, EventArgs e)
        {
            // The list is hidden while the modal dialog is open; the grid is then reloaded so a
            // newly added connection appears, and the form is shown again.
            this.Hide();
            CTDataWSQL W_screen = new CTDataWSQL();
            W_screen.ShowDialog();
            this.FillDwGrid();
            Show();
        }

        private void bModify_Click(object sender, EventArgs e)
        {
            this.Hide();
            CTDataWSQL W_Screen = new CTDataWSQL();

            // With no row selected this throws KeyNotFoundException, and nothing in this method
            // catches it.
            StDataWarehouse updating = this.DWlist[selectedDW.ToString()];
            // The key is kept because an edit can change the display string that serves as the
            // DWlist key.
            string updatingKey = updating.DataWarehouse_key;
            W_Screen.DW_Updating = updating;
            // Reset so that a true value read after the dialog closes was set while it was open.
            Default.ConfirmReturn = false;
            W_Screen.ShowDialog();
            // The grid is reloaded before the confirm check, so UpdateCurrentDwData reads the
            // entry under selectedDW from the rebuilt DWlist. selectedDW is set again to the
            // rebuilt display key of the edited connection, since the edit may have changed it.
            this.FillDwGrid();
            foreach (var entry in this.DWlist)
            {
                if (entry.Value.DataWarehouse_key == updatingKey)
                {
                    this.selectedDW = entry.Key;
                    break;
                }
            }
            // Only the interactive mode shows the form again; in unattended mode it stays hidden
            // for the load handler's save-or-cancel step.
            if (Default.gAppUIDominio && Default.gAppUIAdmCtl)
            {
                this.Show();
            }
            if(Default.ConfirmReturn)
            {
                this.UpdateCurrentDwData();
            }
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void dgDWS_SelectionChanged(object sender, EventArgs e)
        {
            // Save is enabled only while a row is selected, and selectedDW follows that state, so
            // it is empty when Save is disabled.
            this.bConfirm.Enabled = dgDWS.SelectedRows.Count > 0 && dgDWS.SelectedRows[0].Index >= 0;
            this.selectedDW = this.bConfirm.Enabled ? dgDWS.SelectedRows[0].Cells["ID"].Value.ToString() : "";
        }

        private void dgDWS_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            this.dgDWS.Columns["ID"].MinimumWidth = 2; // Mono, unlike .NET, refuses a Width under MinimumWidth (5)
            this.dgDWS.Columns["ID"].Width = 2;
            // The row whose key matches Default.vDataWarehouse_Key is selected, which raises
            // SelectionChanged and sets selectedDW; only the first match is used.
            foreach (DataGridViewRow row in dgDWS.Rows)
            {
                if (row.Cells["DataWarehouse_key"].Value.ToString().Equals(Default.vDataWarehouse_Key))
                {
                    row.Selected = true;
                    break;
                }
            }
        }
    }
}
