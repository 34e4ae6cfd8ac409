/*
 * Loads one entity's settings into this form, lets the user edit them, and writes changed values
 * back to the metadata database on close. DSSettings_Load copies values from the shared Default
 * state and from a zEntityAttribute row into the controls, then clears ModifySetting. Change and
 * Leave handlers copy edits back into Default and set ModifySetting. DSSettings_FormClosing saves
 * only when that flag is set and the watchdog block list allows it. A few controls (debug level,
 * the entity ID column checkbox, version rollback) write to the database immediately instead of
 * waiting for close. A timer keeps its own interval matched to Default.AsyncUICntrlUserWatchDog
 * while this area is active.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.Model;

namespace EvveRo
{
    public partial class DSSettings : Form
    {
        /// <summary>
        /// Attribute row for the current entity: filled in Load (inserted first if none exists) and
        /// written back with UpdateZEntityAtribute on close.
        /// </summary>
        private zEntityAttribute entityAttribute;
        /// <summary>
        /// Set by any edit that must be saved on close; Load resets it at the end because filling
        /// the controls raises the same change handlers.
        /// </summary>
        private bool ModifySetting = false;

        public DSSettings()
        {
            InitializeComponent();
        }

        #region Form

        private void DSSettings_Load(object sender, EventArgs e)
        {
            // Registers the watchdog area for this form; Back_Click makes the same call before
            // closing.
            Default.AsyncUICntrlUserWatchDog_SetArea(2);

            // set debug mode
            try
            {
                // Debugmode has four entries, so levels 0..3 select directly and any higher level
                // is clamped to the last entry, "Debug Level 2".
                if (Debugmode.Items.Count > Default.vEntity_DebugLevel)
                {
                    Debugmode.SelectedIndex = Default.vEntity_DebugLevel;
                }
                else
                {
                    Debugmode.SelectedIndex = Debugmode.Items.Count - 1;
                }
            }
            catch (Exception)
            {
                // A negative stored level makes the SelectedIndex setter throw, so the level is
                // reset to 0 here.
                Default.vEntity_DebugLevel = 0;
                this.Debugmode.SelectedIndex = 0;
            }

            lPathWork.Text = Default.PathDirectoryWork;

            cLicense.SelectedIndex = 0;
            comboBox2.SelectedIndex = 0;

            // Outside admin mode the license, load speed, retry and attribute controls stay hidden
            // or disabled.
            if (!Default.DSADMMODE)
            {
                label1.Enabled = false;
                dSecs.Enabled = false;
                cLicense.Visible = false;
                comboBox2.Visible = false;
                lLicense.Visible = false;
                label4.Visible = false;
                bAttribute.Visible = false;
            }
            lVersion.Text = Default.gAppCnstETLTopVrsn;

            // Setting these texts raises TextChanged, so VerifyChanger runs during load with the
            // values just read.
            cNotificationType.SelectedIndex = Default.vEntity_EmailNotificationType;
            tSubject.Text = Default.vEntity_EmailNotificationSubject;
            tNotify.Text = Default.DSUnWithoutHarps(Default.vEntity_EmailNotification.ToString().Trim());

            // An index of -1 leaves nothing selected, so the first entry, "Always Notify", is
            // chosen.
            if (cNotificationType.SelectedIndex < 0)
                cNotificationType.SelectedIndex = 0;

            cAddColumnContrl.Checked = Default.vEntity_ColumnContrl == 1 ? true : false;
            lResale.Text = Default.sInterface_footnote.ToString().Trim();


            entityAttribute = new zEntityAttribute().GetZEntityAtribute(int.Parse(Default.vEntity_Key));

            // Entity_Key 0 means no attribute row was found; a default row with PnLType "S", the
            // current month as fiscal year start, an empty CYE value and reporting date 0 is
            // inserted.
            if (entityAttribute.Entity_Key == 0)
            {
                entityAttribute = new zEntityAttribute()
                {
                    EntityID = Default.vEntity_EntityID,
                    Entity_Key = int.Parse(Default.vEntity_Key),
                    PnLType = "S",
                    FYrStart_Int2 = int.Parse(DateTime.Now.ToString("MM")),
                    CYE_Value = "",
                    ReportingDateSelection = 0,

                };
                entityAttribute.InsertZEntityAtribute(entityAttribute);
            }

            // "S" selects "P&L: Standard" (index 1) and every other value selects the EBITDA
            // entry; close maps index 0 back to "E".
            cbPnLType.SelectedIndex = entityAttribute.PnLType == "S" ? 1 : 0;

            // Stored months 1..12 map to indexes 0..11 and 0 maps to index 12, "Custom FYear"; for
            // example 4 selects "FYear Start: Apr". The pre-decrement also lowers the in-memory
            // field, which stays that way until close reassigns it.
            cbFYrStart.SelectedIndex = entityAttribute.FYrStart_Int2 != 0 ?
                                            --entityAttribute.FYrStart_Int2 : 12;

            tCYEDesc.Text = entityAttribute.CYE_Value;
            cReportDate.SelectedIndex = entityAttribute.ReportingDateSelection;

            // The first list entry is the current version with the " PST" suffix, so the next line
            // selects that entry.
            cVersions.DataSource = FillEntityOldVersion();
            cVersions.SelectedItem = Default.vEntity_Version + " PST";

            ModifySetting = false;
        }

        /// <summary>
        /// The settings form is hidden while the modal About dialog is open and shown again after
        /// it closes.
        /// </summary>
        private void bAbout_Click(object sender, EventArgs e)
        {
            Hide();
            DSAbout about = new DSAbout();
            about.ShowDialog();
            Show();
        }

        #endregion

        #region Back / CheckBox / ComboBox

        /// <summary>
        /// Close raises DSSettings_FormClosing, so pending edits are saved after these refresh
        /// calls.
        /// </summary>
        private void Back_Click(object sender, EventArgs e)
        {
            Default.AsyncUICntrlUserWatchDog_SetArea(2);
            Default.DSCNTCTblCrt = true;
            Default.DSGetEnvrmMKLogSt(); 
            Default.DSGetInterface_footnote();
            this.Close();
        }

        /// <summary>
        /// The footnote label is refreshed from Default after the dialog, without calling
        /// DSGetInterface_footnote.
        /// </summary>
        private void bDW_Click(object sender, EventArgs e)
        {
            Hide();
            CTDataWarehouse cd = new CTDataWarehouse();
            cd.ShowDialog();
            lResale.Text = Default.sInterface_footnote.ToString().Trim();
            Show();
        }

        /// <summary>
        /// Unlike bDW_Click, the footnote is reloaded from its source before the label is
        /// refreshed.
        /// </summary>
        private void bClientInfo_Click(object sender, EventArgs e)
        {
            Hide();
            DSInformation info = new DSInformation();
            info.ShowDialog();
            Default.DSGetInterface_footnote();
            lResale.Text = Default.sInterface_footnote.ToString().Trim();
            Show();
        }

        /// <summary>
        /// Only acts while the entity lock is held (gAppFlagLockedmode); otherwise the level is
        /// neither saved nor shown in the label.
        /// </summary>
        private void DebugMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!Default.gAppFlagLockedmode) return;
            // The UPDATE and DSDebugvalidate run only when the selection differs from the stored
            // level, so the selection made by Load causes no write.
            if (Default.vEntity_DebugLevel != Debugmode.SelectedIndex)
            {
                Default.vEntity_DebugLevel = Debugmode.SelectedIndex;
                Default.MetaDataSystem_ExecuteNonQuery(
                    "UPDATE [Entity] SET DebugLevel = " + Default.vEntity_DebugLevel.ToString() + " WHERE Entity_Key = " + Default.vEntity_Key + ";", 0, true, true);
                Default.DSDebugvalidate();
            }
            // Level 4 keeps the current label text and any other value shows ": ".
            switch (Default.vEntity_DebugLevel)
            {
                case 0:
                    lSetDebug.Text = " Cloud log only";
                    break;
                case 1:
                    lSetDebug.Text = " Cloud && HD log";
                    break;
                case 2:
                    lSetDebug.Text = " Cloud && HD log level 1";
                    break;
                case 3:
                    lSetDebug.Text = " Cloud && HD log level 2";
                    break;
                case 4:
                    break;
                default:
                    lSetDebug.Text = ": ";
                    break;
            }
        }

        /// <summary>
        /// Builds the rollback choices: the current version first, then every other distinct
        /// statement date of this entity, newest first, each formatted as "yyyy-MM-dd HH:mm:ss.fff"
        /// with " PST" appended.
        /// </summary>
        private List<string> FillEntityOldVersion()
        {
            string query =
           @"SELECT distinct stm.[StatementDate] as Version FROM 
                                  [Statement] stm
                                  INNER JOIN[Entity] ent ON ent.Entity_Key = stm.Entity_Key
                                  WHERE stm.Entity_Key = @EntityKey and ent.[StatementDate]<> stm.[StatementDate]
                                 order by stm.[StatementDate] desc";

            List<string> ListVersion = new List<string>();

            using (SqlConnection cn = new SqlConnection(Default.sMetaDataSystem_StringConnect))
            {
                try
                {
                    cn.Open();
                    SqlCommand cmd = new SqlCommand(query, cn);
                    // The entity key is passed as a parameter; a null key is sent as DBNull.
                    cmd.Parameters.AddWithValue("@EntityKey", (object)Default.vEntity_Key ?? DBNull.Value);
                    SqlDataReader dr = cmd.ExecuteReader();
                    // The current version is added only after the reader opens, so a failed
                    // connection or query returns an empty list.
                    ListVersion.Add(Default.vEntity_Version + " PST");
                    while (dr.Read())
                    {

                        ListVersion.Add(Convert.ToDateTime(dr["Version"]).ToString("yyyy-MM-dd HH:mm:ss.fff") + " PST");
                    }
                }
                catch (Exception ex)
                {

                    // Errors are logged and the method still returns whatever entries were
                    // collected.
                    Default.DSUtilLog("[DSLoginId ERROR: ]" + RENBELIX.Model.DSToolkit.LineNumber(214).ToString() + "\r\n" + Default.gAppCnstMessIPv4Metadata + "\r\n" + ex.Message, Default.GetExceptionInformation(ex).ToString(),
                       Default.gAppCnstETLProdNam, 40, true, false, false, false);
                }
            }
            return ListVersion;
        }

        /// <summary>
        /// MouseClick is raised after the checkbox has toggled, so Checked already holds the new
        /// state; toggling from the keyboard does not raise MouseClick and writes nothing.
        /// </summary>
        private void cAddColumnContrl_MouseClick(object sender, MouseEventArgs e)
        {
            Default.vEntity_ColumnContrl = cAddColumnContrl.Checked == true ? 1 : 0;
            Default.MetaDataSystem_ExecuteNonQuery(
                  "UPDATE [Entity] SET [0_EntityID] = " + Default.vEntity_ColumnContrl.ToString().Trim()
                  + "   WHERE  Entity_Key = " + Default.vEntity_Key + ";", 0, true, true);

        }

        private void tSubject_TextChanged(object sender, EventArgs e)
        {
            this.VerifyChanger();
        }

        private void tNotify_TextChanged(object sender, EventArgs e)
        {
            VerifyChanger();
        }

        /// <summary>
        /// When subject, email or column setting differ from Default, tries to take the entity
        /// lock; if User_Lock fails the locked flag is cleared, which also stops
        /// DebugMode_SelectedIndexChanged from saving.
        /// </summary>
        private void VerifyChanger()
        {
            if (Default.vEntity_EmailNotificationSubject != tSubject.Text.ToString().Trim() ||
                Default.vEntity_EmailNotification != tNotify.Text.ToString().Trim() ||
                 Default.vEntity_ColumnContrl != (cAddColumnContrl.Checked == true ? 1 : 0))
            {
                if (Default.gAppFlagLockedmode && !Default.User_Lock(Default.vEntity_Key, Default.gAppFlagLockAtivate))
                {
                    Default.gAppFlagLockedmode = false;
                }
            }
        }

        /// <summary>
        /// Text that fails DSFreeFrom_SQLInjection shows a warning and is not copied into Default.
        /// </summary>
        private void tSubject_Leave(object sender, EventArgs e)
        {
            if (!Default.DSFreeFrom_SQLInjection(this.tSubject.Text.ToString().Trim()))
            {
                System.Windows.Forms.MessageBox.Show("Subject:This string will not be allowed, check the content.", this.Text.ToString(),
                MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return;
            }
            if (Default.vEntity_EmailNotificationSubject != this.tSubject.Text.ToString().Trim())
            {
                Default.vEntity_EmailNotificationSubject = this.tSubject.Text.ToString().Trim();
                ModifySetting = true;
            }

        }

        private void tNotify_Leave(object sender, EventArgs e)
        {
            if (!Default.DSFreeFrom_SQLInjection(Default.DSWithoutHarps(this.tNotify.Text.ToString().Trim())))
            {
                System.Windows.Forms.MessageBox.Show("Notification email:This string will not be allowed, check the content.", this.Text.ToString(),
                MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return;
            }
            if (Default.vEntity_EmailNotification != tNotify.Text.ToString().Trim().Replace(",", ";"))
            {
                Default.vEntity_EmailNotification = tNotify.Text.ToString().Trim().Replace(",", ";");
                ModifySetting = true;
            }
        }

        private void DSSettings_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The interval-sync timer is stopped first so it does not tick while closing.
            this.tNotificationandAccessControl.Enabled = false;

            if (ModifySetting)
            {
                #region ControlWatchdog
                // If the block list holds "|Main|" or "|Settings|", the changes are logged as
                // unsaved and the method returns, which also skips turning the watchdog back on at
                // the end.
                if (Default.UserUIWDScBlockUse.Contains(string.Format("|{0}|", UIBlockUse.Main)) || Default.UserUIWDScBlockUse.Contains(string.Format("|{0}|", UIBlockUse.Settings)))
                {
                    Default.DSUtilLog("These changes cannot be saved because, " + Default.UserUIWDNotificatin, "", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, true);
                    return;
                }
                else
                {
                    Default.AsyncUICntrlUserWatchDog_Off();
                }
                #endregion ControlWatchdog

                // Re-runs the validation and copy handlers so an edit still in the focused box is
                // captured before saving.
                tSubject_Leave(sender, e);
                tNotify_Leave(sender, e);
                cNotificationType_SelectedIndexChanged(sender, e);

                // An empty email list forces notification type 2.
                if (Default.vEntity_EmailNotification == "")
                {
                    Default.vEntity_EmailNotificationType = 2;
                }
                // Saves the email settings and stamps the same save time and editing user that the
                // read-back query below matches on; quotes are doubled in the text values.
                Default.MetaDataSystem_ExecuteNonQuery(
                    @"
                    UPDATE [EntityUserSession] SET[UpdatedAt] = GETDATE()  WHERE[RunID] = '" + Default.EnvrmProcessID + @"';
                    UPDATE [Entity] 
                            SET [EmailNotificationSubject]  = '" + Default.vEntity_EmailNotificationSubject.ToString().Trim().Replace("'", "''") +
                                @"',
                                [EmailNotification] = '" + Default.vEntity_EmailNotification.ToString().Trim().Replace("'", "''") + @"',
                                EmailNotificationType = " + Default.vEntity_EmailNotificationType + @",
                                [Page_Setting_SavedAt] = Getdate(),
                                [Page_Setting_EditingUser] = " + Default.vUser_Key.Trim() +
                                    @" ,UpdatedAt = getdate()
                                WHERE Entity_Key = " + Default.vEntity_Key + @";", 0, true, true);

                entityAttribute.PnLType = cbPnLType.SelectedIndex == 0 ? "E" : "S";
                // Reverses the Load mapping: indexes 0..11 become months 1..12 and index 12
                // becomes 0. The pre-increment also moves the combo selection by one.
                entityAttribute.FYrStart_Int2 = cbFYrStart.SelectedIndex != 12 ? ++cbFYrStart.SelectedIndex : 0;
                entityAttribute.CYE_Value = tCYEDesc.Text;
                entityAttribute.ReportingDateSelection = cReportDate.SelectedIndex;
                entityAttribute.UpdateZEntityAtribute(entityAttribute);

                Default.DSUtilLog(Default.savepvUser_UserName + ",Settings saved", "", Default.gAppCnstETLProdNam, Default.gAppCstiActionUserUICode,
                    true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, false);

                if (!string.IsNullOrEmpty(Default.vEntity_Key))
                {
                    string itens = "";
                    // Style 126 gives "yyyy-mm-ddThh:mi:ss.mmm"; char(23) keeps all 23 characters
                    // and the T is replaced with a space.
                    itens += " replace(convert(char(23), [UpdatedAt],126), 'T', ' ') as UpdatedAt ";
                    string Msql = "SELECT Top 1 " + itens.Trim() +
                        " FROM Entity " +
                        " WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = " + Default.vEntity_Key +
                        " AND [Page_Setting_SavedAt] = UpdatedAt AND [Page_Setting_EditingUser] = " + Default.vUser_Key.Trim() + "";

                    // Returns a row only when the saved time still equals UpdatedAt and this user
                    // made the save; both Default timestamps are then set to it.
                    var ValueTrigger = Default.MetaDataSystem_ExecuteScalar_String(Msql, true);

                    if (ValueTrigger != null)
                    {
                        Default.vEntity_UpdatedAt = Default.vEntity_Page_Setting_SavedAt = ValueTrigger;

                    }

                }
            }
            Default.AsyncUICntrlUserWatchDog_On();
        }

        /// <summary>
        /// Also called from FormClosing to copy the final selection into Default before saving.
        /// </summary>
        private void cNotificationType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Default.vEntity_EmailNotificationType != cNotificationType.SelectedIndex)
            {
                Default.vEntity_EmailNotificationType = cNotificationType.SelectedIndex;
                ModifySetting = true;
            }
        }

        private void bhelp_Click(object sender, EventArgs e)
        {
            // Opens the help page through the shell's default handler.
            ProcessStartInfo AppToStart = new ProcessStartInfo("https://kb.pelvotor.com/ds/etl-settings-page");
            Process PCrAppToStart = new Process();

            PCrAppToStart.StartInfo = AppToStart;
            PCrAppToStart.Start();
        }

        #endregion

        /// <summary>
        /// Opens the attribute form without a modal wait, so this form stays usable.
        /// </summary>
        private void bAttribute_Click(object sender, EventArgs e)
        {
            DSAttribute dsAttribute = new DSAttribute();
            dsAttribute.Show();
        }

        /// <summary>
        /// After confirmation, sets the entity's StatementDate to the chosen version (suffix
        /// removed), flags that version's Statement rows with StructuralModification = 1, and
        /// reloads through GetRegister.
        /// </summary>
        private void cVersions_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (MessageBox.Show("This action will rollback the current's ETL+ metadata for the selected version. Do you Confirm?", "Change Version", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                Default.MetaDataSystem_ExecuteNonQuery(
                   "UPDATE [Entity] SET StatementDate='" + cVersions.SelectedItem.ToString().Replace(" PST", "") + "' WHERE Entity_Key = " + Default.vEntity_Key + ";" +
                   @"
                                                          UPDATE [Statement] SET StructuralModification = 1 WHERE Entity_Key = " + Default.vEntity_Key + @" AND
                                                         [StatementDate]= '" + cVersions.SelectedItem.ToString().Replace(" PST", "") + "'", 0, true, true);

                Default.GetRegister(true, 1, cVersions.SelectedItem.ToString().Replace(" PST", ""));

                
            }
            
        }

        /// <summary>
        /// Cancelling the dialog puts the stored folder back in the label.
        /// </summary>
        private void bPathWork_Click(object sender, EventArgs e)
        {
            using (var fbd = new FolderBrowserDialog())
            {
                fbd.Description = "Select folder to log and working file folder.";
                if (!string.IsNullOrEmpty(lPathWork.Text.ToString()))
                    fbd.SelectedPath = lPathWork.Text.ToString();

                DialogResult result = fbd.ShowDialog();

                if (result == DialogResult.OK)
                {
                    lPathWork.Text = fbd.SelectedPath;
                }
                else
                {
                    lPathWork.Text = Default.PathDirectoryWork;
                }
            }
        }

        /// <summary>
        /// The outer check ignores case, so a path that differs only in letter case changes
        /// nothing; otherwise the path is saved into Default and the folder is created if missing.
        /// </summary>
        private void lPathWork_TextChanged(object sender, EventArgs e)
        {
            if (Default.PathDirectoryWork.Trim().ToLower() != lPathWork.Text.Trim().ToLower())
            {
                if (Default.PathDirectoryWork != lPathWork.Text.Trim())
                {
                    Default.PathDirectoryWork = lPathWork.Text.Trim();
                    ModifySetting = true;
                }

                if (Directory.Exists(Default.PathDirectoryWork) == false)
                {
                    Default.CreateFolders(Default.PathDirectoryWork);
                }
                // Adds a backslash only when needed, so "C:\Work" and "C:\Work\" both give
                // "C:\Work\README.txt".
                Default.DownloadFileSecure(Default.PathDirectoryWork +
                    (Default.PathDirectoryWork.EndsWith(@"\") ? "" : @"\") +
                    "README.txt", "DSUrl");
            }
        }

        /// <summary>
        /// Shows the folder menu at the mouse position.
        /// </summary>
        private void bPath_Click(object sender, EventArgs e)
        {
            MenuPath.Show(Cursor.Position);
        }

        private void PathWork_Click(object sender, EventArgs e)
        {
            Process.Start("explorer.exe", Default.PathDirectoryWork);
        }

        private void PathApp_Click(object sender, EventArgs e)
        {
            Process.Start("explorer.exe", Default.PathDirectoryName);
        }

        /// <summary>
        /// Runs only while the active area is Settings; with the watchdog disabled the interval
        /// becomes half of its interval (1000 ms gives 500 ms), otherwise the same interval.
        /// Exceptions are ignored.
        /// </summary>
        private void tNotificationandAccessControl_Tick(object sender, EventArgs e)
        {
            try
            {
                if (Default.GALVAZAActivete_ID != UIBlockUse.Settings.ToString())
                {
                    return;
                }
                if (Default.AsyncUICntrlUserWatchDog.Enabled == false)
                {
                    tNotificationandAccessControl.Interval = (int)Default.AsyncUICntrlUserWatchDog.Interval / 2;
                }
                else if (tNotificationandAccessControl.Interval != Default.AsyncUICntrlUserWatchDog.Interval)
                {
                    tNotificationandAccessControl.Interval = (int)Default.AsyncUICntrlUserWatchDog.Interval;
                }
            }
            catch { }
        }

        /// <summary>
        /// These editors only set the flag; their values are read and saved in
        /// DSSettings_FormClosing.
        /// </summary>
        private void cbPnLType_SelectedIndexChanged(object sender, EventArgs e)
        {
            ModifySetting = true;
        }

        private void cbFYrStart_SelectedIndexChanged(object sender, EventArgs e)
        {
            ModifySetting = true;
        }

        private void cReportDate_SelectedIndexChanged(object sender, EventArgs e)
        {
            ModifySetting = true;
        }

        private void tCYEDesc_TextChanged(object sender, EventArgs e)
        {
            ModifySetting = true;
        }
    }
}
