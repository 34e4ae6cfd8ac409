/*
 * Edits the alternative metadata connection string kept in Default.saveAlternativeMetadata. Load
 * splits the saved string on ';' and reads the fields by position. Save rebuilds the string in one
 * of two fixed layouts, so the field order in button2_Click and the indexes in AssignFields must
 * stay matched. The Default button clears both the string and the saveIsAlternativeMetadata flag,
 * then persists them.
 */
using EvveRo.Properties;
using EvveRo.RENBELIX;
using System;
using System.Linq;
using System.Windows.Forms;

namespace EvveRo.GALVAZA.Settings
{
    public partial class DSAlternativeMetadata : System.Windows.Forms.Form
    {
        public DSAlternativeMetadata()
        {
            InitializeComponent();
        }

        private void DSAlternativeMetadata_Load(object sender, EventArgs e)
        {
            // Clearing this first means the assignments below fire AutenticationW_CheckedChanged,
            // which resyncs the login fields.
            AutenticationW.Checked = false;
            if (string.IsNullOrEmpty(Default.saveAlternativeMetadata))
            {
                AutenticationW.Checked = true;
                tDataBase.Text = "etl_metadata";
                tServerName.Text = "localhost";
            }
            else
            {
                var sConnStringParst = Default.saveAlternativeMetadata.Split(';');
                // The login mode is read from the saved string itself, so it decides which field
                // layout AssignFields expects.
                AutenticationSQL.Checked = Default.saveAlternativeMetadata.ToLower().Contains("password");

                AssignFields(sConnStringParst);
            }
        }

        private void AssignFields(string[] connStringParst)
        {
            // In the SQL Server layout, parts 1 to 4 hold User ID, Password, Initial Catalog and
            // Data Source. The Windows layout starts with two security parts, so catalog and
            // server sit at 2 and 3. Split('=')[1] keeps text only up to the next '=', and the
            // password's single quotes are trimmed.
            if (AutenticationSQL.Checked) // Autentication by MSS
            {
                this.tUsername.Text = connStringParst[1].Split('=')[1];
                this.tPassword.Text = connStringParst[2].Split('=')[1].Trim('\'');
                this.tDataBase.Text = connStringParst[3].Split('=')[1];
                this.tServerName.Text = connStringParst[4].Split('=')[1];
            }
            else // Autentication by Windows
            {
                AutenticationW.Checked = true;
                this.tDataBase.Text = connStringParst[2].Split('=')[1];
                this.tServerName.Text = connStringParst[3].Split('=')[1];
            }
        }

        private void button2_Click(object sender, EventArgs e) // save
        {
            if(AutenticationSQL.Checked) // Autentication by MSS
            {
                Default.saveAlternativeMetadata = "Persist Security Info=True;User ID=" + this.tUsername.Text + ";Password='" + this.tPassword.Text + "';Initial Catalog=" + this.tDataBase.Text + ";Data Source=" + this.tServerName.Text + ";";
            }
            else // Autentication by Windows
            {
                Default.saveAlternativeMetadata = "Integrated Security = SSPI; Persist Security Info = False; Initial Catalog=" + this.tDataBase.Text + ";Data Source=" + this.tServerName.Text + ";";
            }
            // The logged copy replaces the password with asterisks, while the stored string keeps
            // it.
            var sLogValue = AutenticationSQL.Checked ? Default.saveAlternativeMetadata.Replace("Password='" + this.tPassword.Text + "'", "Password='*****'") : Default.saveAlternativeMetadata;
            Default.DSUtilLog("Changing metadata location to alternate value", sLogValue, Default.gAppCnstETLProdNam, 100, true, Default.gAppFlagDebugLevel_on, false, false);

            // Active connection strings switch right away only when the flag reads "true", in any
            // letter case. Otherwise only the stored value changes.
            if (Default.saveIsAlternativeMetadata != null && Default.saveIsAlternativeMetadata.ToLower() == "true")
            {
                Default.vDataWarehouse_StringConnect = Default.sMetaDataSystem_StringConnect = Default.saveAlternativeMetadata;
            }

            RENBELIXParameters.SaveParameters();

            Default.DSUtilLog("Changing metadata location to alternate value", sLogValue, Default.gAppCnstETLProdNam, 100, true, Default.gAppFlagDebugLevel_on, false, false);

            Close();
        }

        private void button1_Click(object sender, EventArgs e) // Cancel
        {
            Close();
        }

        private void AutenticationW_CheckedChanged(object sender, EventArgs e)
        {
            // Keeps the two radio buttons opposite, and enables the login and password boxes only
            // for SQL Server login.
            AutenticationSQL.Checked = !AutenticationW.Checked;
            tUsername.Enabled = tPassword.Enabled = AutenticationSQL.Checked;
        }

        private void button3_Click(object sender, EventArgs e) //Set default metadata 
        {
            // With both values empty, the next Load falls back to localhost and etl_metadata with
            // Windows login.
            Default.saveIsAlternativeMetadata = Default.saveAlternativeMetadata = string.Empty;
            RENBELIXParameters.SaveParameters();

            Default.DSUtilLog("Resetting metadata location to default", "", Default.gAppCnstETLProdNam, 100, true, false, false, false);

            Close();
        }
    }
 }
