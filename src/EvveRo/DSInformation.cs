/*
 * Shows the current entity's client settings, which are held in static fields on Default, lets the
 * user edit them, and writes them back. On load the controls are filled from Default, the license
 * and data type are chosen, and admin-only controls are hidden for other users. Each text edit
 * runs VerifyChanger, which compares the controls with Default, marks Save with a "*" and tries to
 * take the entity edit lock through Default.User_Lock. Save_Info needs that lock, checks every
 * field, and rewrites stored SQL statements when the site ID changes. It then copies the fields
 * into Default and commits them. The license and debug level are written to the Entity table as
 * soon as they change, and a timer keeps Save in step with the UI block state and the watchdog
 * interval.
 */
using System;
using System.Windows.Forms;
using EvveRo.RENBELIX.Model;
using System.ComponentModel;
using System.Drawing;
using System.Data.Common;
using System.Management;
using System.Timers;
using Timer = System.Windows.Forms.Timer;
using System.Diagnostics;
using System.Collections.Generic;

namespace EvveRo
{
    public class DSInformation : Form
    {
        /// <summary>
        /// Designer container that owns the timer; it is released in Dispose.
        /// </summary>
        private IContainer components;
        private Button bCancel;
        private Button bSave;
        private Panel panel1;
        private TextBox tSsystem;
        private Label label5;
        private TextBox tUrl;
        private Label label4;
        private TextBox tCsite;
        private Label label3;
        private PictureBox pictureBox1;
        private Label label2;
        private TextBox tCname;
        private Label label1;
        private TextBox tSend;
        private Label label6;
        private TextBox tSubject;
        private Label label7;
        private Label label8;
        private Panel panel2;
        private TextBox textBox1;
        private Label label9;
        private Label lResale;
        private TextBox tNotify;
        private Label label10;
        private TextBox tFone;
        private Label label11;
        private Label lToken;
        private Label label13;
        private Label label14;
        private Label label15;
        private Label label16;
        private ComboBox Datatype;
        private RichTextBox tToken;
        private Button Settings;
        private CheckBox cAddColumnContrl;
        private ComboBox Debugmode;
        private Label label12;
        private Button CtrlBtDeployTableau;
        private Label lVersion;
        private Label lLicense;
        private ComboBox cLicense;
        private CheckBox cTableau_Deploy;
        private Button button1;
        /// <summary>
        /// Starts ticking every 500 ms; after that its interval follows
        /// Default.AsyncUICntrlUserWatchDog.
        /// </summary>
        private Timer tNotificationandAccessControl;

        /// <summary>
        /// Only builds the controls; the Load event runs Settings_Load, which fills them.
        /// </summary>
        public DSInformation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Load handler. Steps run in this order: license, data type, debug level, then field
        /// values, with gAppFlagLockAtivate held false until the end. Any exception is logged and
        /// not rethrown, so the form can open only partly filled.
        /// </summary>
        private void Settings_Load(object sender, EventArgs e)
        {
            try
            {
                // Sets the watchdog's active area to the same code that bSave_Click uses.
                Default.AsyncUICntrlUserWatchDog_SetArea(3);

                string sTarget = null;

                if (!string.IsNullOrEmpty(Default.vEntity_Key))
                {
                    // The stored license code is later compared with the first two upper-case
                    // letters of each cLicense item.
                    sTarget = Default.MetaDataSystem_ExecuteScalar_String("SELECT [ETL_License] FROM [Entity] WHERE Entity_Key = " + Default.vEntity_Key, false).ToString();
                }

                if (string.IsNullOrEmpty(sTarget))
                {
                    // With no entity or no stored code, the fixed fallback is used. If no item
                    // starts with it, the selection stays at index 0.
                    sTarget = "DA";
                }
                // Unhooked so the index changes below don't run cLicense_SelectedIndexChanged,
                // which writes to the Entity table at once. The handler is hooked back after the
                // loop.
                cLicense.SelectedIndexChanged -= new System.EventHandler(cLicense_SelectedIndexChanged);
                cLicense.SelectedIndex = 0;

                for (int i = 0; i < cLicense.Items.Count; i++)
                {
                    // Every item has at least two characters, so Substring(0,2) cannot throw. For
                    // example, "VAR" gives "VA", and a stored "VA" selects index 1.
                    if (cLicense.Items[i].ToString().ToUpper().Substring(0, 2) == sTarget)
                    {
                        cLicense.SelectedIndex = i;
                        break;
                    }
                }
                cLicense.SelectedIndexChanged += new System.EventHandler(cLicense_SelectedIndexChanged);

                // Kept false while the fields are filled, because each fill raises TextChanged →
                // VerifyChanger → User_Lock, and this flag is passed to that call. It is set back
                // to true at the end of the load.
                Default.gAppFlagLockAtivate = false;

                if (DSToolkit.CurrentDataSourceDW() != null)
                {
                    try 
                    {
                        // The stored type ID is used directly as the list index. An out-of-range
                        // value throws, and the catch falls back to index 1.
                        Datatype.SelectedIndex = DSToolkit.CurrentDataSourceDW().vDataSource_TypeID;
                    }
                    catch (Exception)
                    {
                        Datatype.SelectedIndex = 1;
                    }
                }
                else
                {
                    Datatype.SelectedIndex = 1;            
                }
                
                try
                {
                    // A level within the list selects that item, and a higher level selects the
                    // last item. If the list is empty, that last index is -1, which means no
                    // selection. Any exception, such as from a negative level, is ignored.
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
                }

                cTableau_Deploy.Checked = false;

                // The cloud-script box starts checked only for these two EditClienmodel values.
                if (Default.EditClienmodel == 1 || Default.EditClienmodel == 4)
                {
                    cTableau_Deploy.Checked = true;
                }

                // A non-empty entity name means an existing entity, so its values are shown.
                // Otherwise the new-entity branch below runs.
                if (!string.IsNullOrEmpty(Default.vEntity_Name_Entity))
                {
                    tCname.Text = Default.vEntity_Name_Entity;
                    tCsite.Text = Default.vEntity_EntityID;
                    tUrl.Text = Default.vEntity_URL;
                    tSsystem.Text = Default.vEntity_SourceSystem;
                    tSend.Text = Default.vEntity_EntityEmailUsername;
                    tToken.Text = Default.savepvUser_UserToken;
                    tFone.Text = Default.vEntity_Phone.ToString().Trim();
                    tSubject.Text = Default.vEntity_EmailNotificationSubject;
                    // The stored notification list goes through DSUnWithoutHarps before display.
                    // Save_Info checks it with DSWithoutHarps.
                    tNotify.Text = Default.DSUnWithoutHarps(Default.vEntity_EmailNotification.ToString().Trim());
                    cAddColumnContrl.Checked = Default.vEntity_ColumnContrl == 0 ? false : true;
                    // This second assignment replaces the token text set above, so tToken ends up
                    // showing the entity email usernames.
                    tToken.Text = Default.vEntity_EntityEmailUsername.ToString().Trim();

                    // Non-admin users get a larger read-only list in tToken. The email, site, data
                    // type and deploy/license controls are hidden or disabled for them.
                    if (!Default.DSADMMODE)
                    {
                        // Controled users 
                        lToken.Location = new Point(110, 116);
                        tToken.Size = new Size(423, 96);
                        tToken.Location = new Point(113, 129);
                        tToken.Visible = true;
                        lToken.Visible = true;

                        tSend.Visible = false;
                        label6.Visible = false;

                        tCsite.Enabled = false;

                        Datatype.Enabled = false;
                        tSsystem.Enabled = false;
                        Settings.Enabled = false;

                        CtrlBtDeployTableau.Visible = false;
                        cAddColumnContrl.Visible = false;
                        cTableau_Deploy.Visible = false;

                        cLicense.Visible = false;
                        lLicense.Visible = false;
                    }

                    // The footer shows the interface footnote. The same footnote is reloaded after
                    // the Settings dialog closes.
                    lResale.Text = Default.sInterface_footnote.ToString().Trim();
                }
                else
                {
                    tCname.Text = "New";
                    // For a new entity, both the user and site lines show "New".
                    lResale.Text = "User:  " + tCname.Text.ToString() + "\r\nSite:" + tCname.Text.ToString();

                    // For any other EditClienmodel value the fields start empty. Model 4 keeps the
                    // ID, URL, source system and subject from Default.
                    if (Default.EditClienmodel != 4)
                    {

                        tCsite.Text = "";
                        tUrl.Text = "";
                        tSsystem.Text = "";
                        tSend.Text = "";
                        tSubject.Text = "";
                    }
                    else
                    {
                        tCsite.Text = Default.vEntity_EntityID;
                        tUrl.Text = Default.vEntity_URL;
                        tSsystem.Text = Default.vEntity_SourceSystem;
                        tSend.Text = "";
                        tSubject.Text = Default.vEntity_EmailNotificationSubject;
                    }

                    // The red asterisks sit beside email, name and site, the three fields that
                    // Save_Info requires. They are shown only for a new entity.
                    label13.Visible = true;
                    label14.Visible = true;
                    label15.Visible = true;
                }

                lVersion.Text = Default.gAppCnstETLTopVrsn;
                Datatype.DropDownStyle = ComboBoxStyle.DropDownList;
                // From here on, field edits pass true to User_Lock.
                Default.gAppFlagLockAtivate = true;
            }
            catch (Exception ex)
            {
                // Logs the message, source and stack trace, with the fixed error code and location
                // tag.
                Default.DSUtilLog("DS Error [ 104," + RENBELIX.Model.DSToolkit.LineNumber(141) + "]" + ex.Message + "\n" + 
                        ex.Source + "\n" + ex.StackTrace, Default.GetExceptionInformation(ex).ToString(),
                        Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, false, true);
            }
        }

        /// <summary>
        /// Returns true only after the values are checked, copied into Default and committed. On
        /// the first failed check it returns false and nothing is written. bSave_Click,
        /// CtrlBtDeploy_Click and button1_Click all rely on this result.
        /// </summary>
        private Boolean Save_Info()
        {
            // Block entries are pipe-delimited tokens. For example, a value such as "|Main|..."
            // matches "|Main|", so saving is refused while the main area or this page is blocked.
            if( Default.UserUIWDScBlockUse.Contains($"|{UIBlockUse.Main}|") || Default.UserUIWDScBlockUse.Contains($"|{UIBlockUse.ClientInformation}|")) 
            {
                Default.DSUtilLog("These changes cannot be saved because, " + Default.UserUIWDNotificatin, "",
                    Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive , true);
                return false;
            }

            string sSql = "";
            // Runs the change check first so the edit lock is attempted. If the lock could not be
            // held, gAppFlagLockedmode is false and the save stops quietly.
            VerifyChanger();

            if (!Default.gAppFlagLockedmode)
            {
                return false;
            }

            // Client name, site and email are required; each is trimmed before testing.
            if (string.IsNullOrEmpty(tCname.Text.ToString().Trim())) 
            {
                MessageBox.Show("Please enter the Client Name.", "PelvoTor ETL Plus Settings", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return false;
            }

            if (string.IsNullOrEmpty(tCsite.Text.ToString().Trim()))
            {
                MessageBox.Show("Please enter the Site.", "PelvoTor ETL Plus Settings", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return false;
            }

            if (string.IsNullOrEmpty(tSend.Text.ToString().Trim()))
            {
                MessageBox.Show("Please enter the email address.", "PelvoTor ETL Plus Settings", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return false;
            }

            // Each field must pass DSFreeFrom_SQLInjection. The two email fields are first passed
            // through DSWithoutHarps.
            if (Default.DSFreeFrom_SQLInjection(tCname.Text.ToString().Trim()) == false)
            {
                MessageBox.Show("Client name:This string will not be allowed, check the content.", Text.ToString(),
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

                return false;
            }

            if (Default.DSFreeFrom_SQLInjection(tCsite.Text.ToString().Trim()) == false)
            {
                MessageBox.Show("Site:This string will not be allowed, check the content.", Text.ToString(),
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

                return false;
            }

            if (Default.DSFreeFrom_SQLInjection(tUrl.Text.ToString().Trim()) == false)
            {
                MessageBox.Show("URL:This string will not be allowed, check the content.", Text.ToString(),
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return false;
            }

            if (Default.DSFreeFrom_SQLInjection(tSsystem.Text.ToString().Trim()) == false)
            {
                MessageBox.Show("Source system:This string will not be allowed, check the content.", Text.ToString(),
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

                return false;
            }

            if (Default.DSFreeFrom_SQLInjection(Default.DSWithoutHarps(tSend.Text.ToString().Trim())) == false)
            {
                MessageBox.Show("Site email:This string will not be allowed, check the content.", Text.ToString(),
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

                return false;
            }

            if (Default.DSFreeFrom_SQLInjection(tSubject.Text.ToString().Trim()) == false)
            {
                MessageBox.Show("Subject:This string will not be allowed, check the content.", Text.ToString(),
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return false;
            }

            if (Default.DSFreeFrom_SQLInjection(tFone.Text.ToString().Trim()) == false)
            {
                MessageBox.Show("Fone:This string will not be allowed, check the content.", Text.ToString(),
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

                return false;
            }

            if (Default.DSFreeFrom_SQLInjection(Default.DSWithoutHarps(tNotify.Text.ToString().Trim())) == false)
            {
                MessageBox.Show("Notification email:This string will not be allowed, check the content.", Text.ToString(),
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return false;
            }

            // Check for uniqueness
            if (Convert.ToInt32(Default.MetaDataSystem_ExecuteScalar("SELECT count(*) FROM [Entity] where Enabled =1 and EntityID = '" + SqlString(tCsite.Text.ToString().Trim()) + "' and Entity_Key <> " + Default.vEntity_Key)) > 0)
            {
                // The query above counts other enabled entities that already use this EntityID.
                // The current Entity_Key is excluded, so keeping your own ID passes.
                MessageBox.Show("Site:This name will not be allowed, please check the content.", Text.ToString(),
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return false;
            }

            // The watchdog stays off for the rest of the save and is turned back on only near the
            // end of this method.
            Default.AsyncUICntrlUserWatchDog_Off();

            // The rename path runs only when an old site ID existed and differs from the new one.
            if (Default.vEntity_EntityID != "" && Default.vEntity_EntityID != tCsite.Text.ToString().Trim())
            {
                // Both site names have their quotes doubled before they are placed in SQL
                // literals.
                string sOldSite = SqlString(Default.vEntity_EntityID.ToString().Trim());
                string sNewSite = SqlString(tCsite.Text.ToString().Trim());
                // The nested Replace runs from the innermost call outward. With old "abc" and new
                // "xyz": "[abc].t" → "[[xyz].t" → "[xyz].t"; "abc.t" → "[xyz].t"; "0_abc" →
                // "0_xyz". The last two Replace calls collapse doubled brackets. Only this
                // entity's rows that contain the old name are changed.
                sSql = @"
                    UPDATE [Statement] SET [SQLStatement] = Replace(Replace(Replace(Replace(Replace(Replace(Replace(SQLStatement, '" + sOldSite
                        + "].', \r\n                        '[" + sNewSite + "].'),'" + sOldSite + ".', '[" + sNewSite
                        + "].'),'0_" + sOldSite + "', \r\n                        '0_" + sNewSite
                        + "'),'" + sNewSite + "].]', '" + sNewSite + "]'),\r\n                        '_[" + sNewSite + "', '_" + sNewSite
                        + "'),'[[', '['), ']]', ']'),\r\n                        UpdatedAt = getdate()" 
                        + "\r\n                                Where Entity_Key = " + Default.vEntity_Key.ToString().Trim() + " and SQLStatement like '%" + sOldSite + "%'\r\n";
                // Updates this run's session timestamp as part of the same batch.
                sSql += @"                    UPDATE [EntityUserSession] SET[UpdatedAt] = GETDATE()  WHERE[RunID] = '" + Default.EnvrmProcessID + "';\r\n";
                // Stamps the save time and editing user. The read-back query after the batch
                // matches on these two columns.
                sSql += @"                    UPDATE [Entity] SET [Page_ClientInfo_SavedAt] = Getdate(),[Page_ClientInfo_EditingUser] = " + Default.vUser_Key.Trim() + ",UpdatedAt = getdate() WHERE Entity_Key = " + Default.vEntity_Key + ";";

                // Rewrites the cached statements in memory with the same rules as the SQL above.
                // After each edit it breaks and rescans the dictionary from the start; vDone stops
                // a statement from being handled twice. The loop ends when a full pass finds
                // nothing left to edit.
                bool bEnd = false;
                var vDone = new List<object>();
                while ( bEnd == false)
                {
                    bEnd = true;
                    foreach (var vAux in Default.dicStatement)
                    {
                        if (!vDone.Contains(vAux.Key) && vAux.Value.vStatement_Name_Statement != "" && vAux.Value.vStatement_SQLStatement.Contains(Default.vEntity_EntityID.ToString().Trim()))
                        {
                            string vText = vAux.Value.vStatement_SQLStatement;

                            while (vText.Contains(Default.vEntity_EntityID.ToString().Trim() + ".") || vText.Contains("[" + Default.vEntity_EntityID.ToString().Trim() + "]."))
                            {
                                // For example, "abc.t" becomes "[xyz].t", and "[abc].t" becomes
                                // "[[xyz].t" until the doubled brackets are collapsed below.
                                vText = vText.Replace(Default.vEntity_EntityID.ToString().Trim() + "].", "[" + tCsite.Text.ToString().Trim() + "].").Replace(Default.vEntity_EntityID.ToString().Trim() + ".", "[" + tCsite.Text.ToString().Trim() + "].");
                            }

                            if (vText.Contains("0_" + Default.vEntity_EntityID.ToString().Trim()))
                            {
                                // Column prefixes are renamed too, so "0_abc" becomes "0_xyz".
                                vText = vText.Replace("0_" + Default.vEntity_EntityID.ToString().Trim(), "0_" + tCsite.Text.ToString().Trim());
                            }

                            while (vText.Contains("_[" + tCsite.Text.ToString().Trim()) || vText.Contains(tCsite.Text.ToString().Trim() + "].]"))
                            {
                                // Undoes brackets the step above put in the wrong place. For
                                // example, "_[xyz" becomes "_xyz" and "xyz].]" becomes "xyz]".
                                vText = vText.Replace("_[" + tCsite.Text.ToString().Trim(), "_" + tCsite.Text.ToString().Trim()).Replace(tCsite.Text.ToString().Trim() + "].]", tCsite.Text.ToString().Trim() + "]");
                            }

                            while (vText.Contains("[["))
                            {
                                vText = vText.Replace("[[", "[").Replace("]]", "]");
                            }

                            while (vText.Contains("]]"))
                            {
                                vText = vText.Replace("[[", "[").Replace("]]", "]");
                            }

                            // The edit goes through DSToolkit.DSStatementEdit. The delegate stores
                            // the text with one more bracket collapse.
                            DSToolkit.DSStatementEdit(vAux.Value.vStatement_ID, delegate(DSStatement dtsAux)
                            {
                                dtsAux.vStatement_SQLStatement = vText.Replace("[[", "[").Replace("]]", "]");
                            });

                            vDone.Add(vAux.Key);
                            bEnd = false;
                            break;
                        }
                        bEnd = true;
                    }
                }
            }

            if (Default.vEntity_EntityID != tCsite.Text.ToString().Trim())
            {
                // The scheduled task name follows the site ID and must be set before
                // vEntity_EntityID is overwritten below.
                Default.DS_Site_SchTskName = "PelvoTor Refresh " + tCsite.Text.ToString().Trim();
            }

            Default.vEntity_Name_Entity = tCname.Text.ToString().Trim();
            Default.vEntity_EntityID = tCsite.Text.ToString().Trim();
            Default.vEntity_URL = tUrl.Text.ToString().Trim();
            Default.vEntity_SourceSystem = tSsystem.Text.ToString().Trim();
            // Commas in address lists become semicolons.
            Default.vEntity_EntityEmailUsername = tSend.Text.ToString().Trim().Replace(",", ";");
            Default.vEntity_EmailNotificationSubject = tSubject.Text.ToString().Trim();
            Default.vEntity_Phone = tFone.Text.ToString().Trim();
            Default.vEntity_EmailNotification = tNotify.Text.ToString().Trim().Replace(",", ";");

            // An empty notification list falls back to the entity email, and its subject falls
            // back to the entity name.
            if (Default.vEntity_EmailNotification.Trim() == "")
            {
                Default.vEntity_EmailNotification = Default.vEntity_EntityEmailUsername;
                Default.vEntity_EmailNotificationSubject = Default.vEntity_Name_Entity;
            }

            if (Default.vEntity_EmailNotificationSubject.Trim() == "")
            {
                Default.vEntity_EmailNotificationSubject = Default.vEntity_Name_Entity;
            }

            Default.vEntity_ColumnContrl = cAddColumnContrl.Checked == false ? 0 : 1;

            while (Default.vEntity_EntityEmailUsername.Contains(" "))
            {
                Default.vEntity_EntityEmailUsername = Default.vEntity_EntityEmailUsername.Replace(" ", "");
            }

            while (Default.vEntity_EmailNotification.Contains(" "))
            {
                Default.vEntity_EmailNotification = Default.vEntity_EmailNotification.Replace(" ", "");
            }

            // Writing the normalized values back raises TextChanged. VerifyChanger then finds no
            // difference and removes the "*" from Save.
            tSend.Text = Default.vEntity_EntityEmailUsername;
            tNotify.Text = Default.vEntity_EmailNotification;

            Default.vEditEntity_Name_Entity = Default.vEntity_Name_Entity;

            tNotificationandAccessControl.Enabled = false;

            // The dicDataSource entry with key 1 is removed before the parameters are saved and
            // the entity is committed.
            Default.dicDataSource.Remove(1);
            EvveRo.RENBELIX.RENBELIXParameters.SaveParameters();
            Default.DSDWCommitEntityFull(0);

            if (cTableau_Deploy.Checked)
            {
                Default.DeployScript();
            }

            // sSql is filled only on the rename path, so the batch and the timestamp read-back run
            // only when the site changed.
            if (sSql != "")
            {
                Default.MetaDataSystem_ExecuteNonQuery(sSql, 0, true, true);

                if (!string.IsNullOrEmpty(Default.vEntity_Key))
                {
                    string sTmp = null;
                    // Style 126 gives "yyyy-mm-ddThh:mi:ss.mmm" in 23 characters, and the 'T'
                    // becomes a space. A row comes back only if this user's save stamp is still
                    // the latest update.
                    sTmp = Default.MetaDataSystem_ExecuteScalar_String(@"
                SELECT Top 1 Replace(convert(char(23), [UpdatedAt], 126), 'T', ' ') as UpdatedAt 
                    FROM Entity 
                        WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = " + Default.vEntity_Key + @" AND 
                            Page_ClientInfo_SavedAt = UpdatedAt AND [Page_ClientInfo_EditingUser] = " + Default.vUser_Key.Trim(), true);

                    if (sTmp != null)
                    {
                        Default.vEntity_UpdatedAt = Default.vEntity_ClientInfo_SavedAt = sTmp;
                    }

                }

            }

            // The license is stored as the list index plus one, so "VAR" at index 1 is stored as
            // 2.
            Default.vEntity_License =  (cLicense.SelectedIndex + 1);

            Default.DSCNTCTblCrt = true;
            Default.DSGetEnvrmMKLogSt();
            Default.DSUtilLog(Default.savepvUser_UserName + ",Client Info saved", "", Default.gAppCnstETLProdNam, Default.gAppCstiActionUserUICode, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, false);
            Default.AsyncUICntrlUserWatchDog_On();
            Default.ConfirmReturn = true;

            return true;
        }


        /// <summary>
        /// Doubles single quotes so the value fits inside a SQL string literal; for example,
        /// "o'neil" becomes "o''neil". A null argument throws.
        /// </summary>
        private static string SqlString(string sValue)
        {
            return sValue.Replace("'", "''");
        }

        private void bSave_Click(object sender, EventArgs e)
        {
            Default.AsyncUICntrlUserWatchDog_SetArea(3);
            // The form closes only on a successful save. After a failed check it stays open with
            // the user's input kept.
            if (Save_Info())
            {
                Close();
            }
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            Close();
        }


        /// <summary>
        /// Stops early when the edit lock is not held. Any index above 4 is reset to -1, which
        /// raises this handler again, but -1 passes the check.
        /// </summary>
        private void Datatype_SelectedIndexChanged(object sender, EventArgs e)
        {
            VerifyChanger();
            if (!Default.gAppFlagLockedmode)
            {
                return;
            }

            if (Datatype.SelectedIndex > 4)
            {
                MessageBox.Show("This datasource is under development, it is not possible to use it right now.", "PelvoTor ETL Plus Settings", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                Datatype.SelectedIndex = -1;
            }

        }

        private void DSInformation_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only site, name, URL, email and phone are compared. Answering No cancels the close
            // and keeps the timer running.
            if (Default.vEntity_EntityID != tCsite.Text.ToString().Trim() || Default.vEntity_Name_Entity != tCname.Text.ToString().Trim() || Default.vEntity_EntityID != tCsite.Text.ToString().Trim() || Default.vEntity_URL != tUrl.Text.ToString().Trim() || Default.vEntity_EntityEmailUsername != tSend.Text.ToString().Trim() || Default.vEntity_Phone != tFone.Text.ToString().Trim())
            {
                if (MessageBox.Show("Leave without saving ?", Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }

            tNotificationandAccessControl.Enabled = false;
        }

        private void tCsite_TextChanged(object sender, EventArgs e)
        {
            // The uniqueness check passes Default.vEntity_EntityID to CheckEntityID and applies
            // only when gAppFlagNewEntity is 1. When it fails, the method returns before
            // VerifyChanger.
            if(Default.gAppFlagNewEntity == 1 && !Default.CheckEntityID(Default.vEntity_EntityID))
            {
                MessageBox.Show("This Entity ID alredy exists, please create a unique ID.", Text.ToString(),
                       MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);

                return;
            }

            VerifyChanger();
        }

        /// <summary>
        /// Every edited field goes through VerifyChanger so the "*" marker and the edit lock stay
        /// current.
        /// </summary>
        private void tCname_TextChanged(object sender, EventArgs e)
        {
            VerifyChanger();
        }

        private void tSend_TextChanged(object sender, EventArgs e)
        {
            VerifyChanger();
        }

        private void tSsystem_TextChanged(object sender, EventArgs e)
        {
            VerifyChanger();
        }

        private void tFone_TextChanged(object sender, EventArgs e)
        {
            VerifyChanger();
        }

        private void tSubject_TextChanged(object sender, EventArgs e)
        {
            VerifyChanger();
        }

        private void tNotify_TextChanged(object sender, EventArgs e)
        {
            VerifyChanger();
        }

        /// <summary>
        /// An email field longer than 200 characters disables Save outright. Otherwise Save is
        /// enabled only while the lock is held and no block applies. Any difference from Default
        /// then needs the lock.
        /// </summary>
        private void VerifyChanger()
        {
            if (tSend.Text.Trim().Length > 200)
            {
                MessageBox.Show("The Client e-mail field has too many caracters", Text.ToString(),
                       MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);

                bSave.Enabled = false;
            }
            else
            {
                if (Default.gAppFlagLockedmode && !Default.UserUIWDScBlockUse.Contains($"|{UIBlockUse.Main}|") && !Default.UserUIWDScBlockUse.Contains($"|{UIBlockUse.ClientInformation}|"))
                {
                    bSave.Enabled = true;
                }

                if (Default.vEntity_EntityID != tCsite.Text.ToString().Trim() || Default.vEntity_Name_Entity != tCname.Text.ToString().Trim() || Default.vEntity_EntityID != tCsite.Text.ToString().Trim() || Default.vEntity_URL != tUrl.Text.ToString().Trim()
                    || Default.vEntity_SourceSystem != tSsystem.Text.ToString().Trim() || Default.vEntity_EntityEmailUsername != tSend.Text.ToString().Trim() || Default.vEntity_EmailNotificationSubject != tSubject.Text.ToString().Trim()
                    || Default.vEntity_Phone != tFone.Text.ToString().Trim() || Default.vEntity_EmailNotification != tNotify.Text.ToString().Trim() || Default.vEntity_ColumnContrl != (cAddColumnContrl.Checked == false ? 0 : 1))
                {
                    // Asks for the lock only while it is still held. Once User_Lock fails,
                    // gAppFlagLockedmode becomes false and Save stays disabled on later edits.
                    if (Default.gAppFlagLockedmode && !Default.User_Lock(Default.vEntity_Key, Default.gAppFlagLockAtivate))
                    {
                        Default.gAppFlagLockedmode = false;
                    }

                    if (!Default.gAppFlagLockedmode)
                    {
                        bSave.Enabled = false;
                        return;
                    }
                    // Removes any existing "*" before adding one, so repeated edits leave "Save*"
                    // and never "Save**".
                    bSave.Text = bSave.Text.Replace("*", "") + "*";
                }
                else
                {
                    bSave.Text = bSave.Text.Replace("*", "");
                }
            }

        }

        /// <summary>
        /// This form is hidden while the modal settings dialog is open. The footnote is reloaded
        /// afterward because that dialog may change it.
        /// </summary>
        private void Settings_Click(object sender, EventArgs e)
        {
            this.Hide();
            CTDataWarehouse DWFrm = new CTDataWarehouse();
            DWFrm.ShowDialog();
            lResale.Text = Default.sInterface_footnote.ToString().Trim();
            this.Show();
        }

        private void Debugmode_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!Default.gAppFlagLockedmode)
            {
                return;
            }

            // The debug level is written to the Entity table at once, without Save, and only when
            // it actually changed. DSDebugvalidate then runs.
            if (Default.vEntity_DebugLevel != Debugmode.SelectedIndex)
            {
                Default.vEntity_DebugLevel = Debugmode.SelectedIndex;
                Default.MetaDataSystem_ExecuteNonQuery("UPDATE [Entity] SET DebugLevel = '" + Default.vEntity_DebugLevel.ToString() + "' WHERE Entity_Key = " + Default.vEntity_Key + ";", 0, true, true);
                Default.DSDebugvalidate();
            }
        }

        private void CtrlBtDeploy_Click(object sender, EventArgs e)
        {
            // The deploy script runs only after a successful save.
            if (this.Save_Info())
            {
                Default.DeployScript();
            }
        }

        private void cLicense_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Writes at once, without Save. The code is the item's first two upper-case letters.
            // Analytics_Key is 2 for index 1 ("VAR" → "VA") and 1 for every other item.
            Default.MetaDataSystem_ExecuteNonQuery("UPDATE [Entity] SET ETL_License = '" + cLicense.Items[cLicense.SelectedIndex].ToString().ToUpper().Substring(0,2) + "',Analytics_Key = "+((cLicense.SelectedIndex == 1)?2:1).ToString()+" WHERE Entity_Key = " + Default.vEntity_Key + ";", 0, true, true);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // A successful save sets gAppFlagNewEntity to 1. The registration mail is sent whether
            // or not the save succeeded.
            if (this.Save_Info())
            {
                Default.gAppFlagNewEntity = 1;
            }

            Default.SendMailRegister(Default.vEntity_Key);
        }

        private void tNotificationandAccessControl_Tick(object sender, EventArgs e)
        {
            try
            {
                // Does nothing unless this page is the active UI area.
                if(Default.GALVAZAActivete_ID != UIBlockUse.ClientInformation.ToString())
                {
                    return;
                }

                if (Default.UserUIWDScBlockUse.Contains($"|{UIBlockUse.Main}|") || Default.UserUIWDScBlockUse.Contains($"|{UIBlockUse.ClientInformation}|"))
                {
                    bSave.Enabled = false;
                }

                // While the watchdog is off, the tick runs at half its interval; for example,
                // 10000 ms gives 5000 ms. Otherwise the tick matches the watchdog interval. An
                // invalid interval throws, and the empty catch ignores it.
                if (!Default.AsyncUICntrlUserWatchDog.Enabled)
                {
                    tNotificationandAccessControl.Interval = (int)Default.AsyncUICntrlUserWatchDog.Interval / 2;
                    return;
                }

                if (tNotificationandAccessControl.Interval != Default.AsyncUICntrlUserWatchDog.Interval)
                {
                    tNotificationandAccessControl.Interval = (int)Default.AsyncUICntrlUserWatchDog.Interval;
                }
            }
            catch 
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the designer components, including the timer, only on an explicit dispose.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Several controls sit beyond the 578-pixel client width with Visible
        /// false. Load and FormClosing are wired here to Settings_Load and
        /// DSInformation_FormClosing.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DSInformation));
            bCancel = new Button();
            bSave = new Button();
            panel1 = new Panel();
            tSsystem = new TextBox();
            label5 = new Label();
            tUrl = new TextBox();
            label4 = new Label();
            tCsite = new TextBox();
            label3 = new Label();
            label2 = new Label();
            tCname = new TextBox();
            label1 = new Label();
            tSend = new TextBox();
            label6 = new Label();
            tSubject = new TextBox();
            label7 = new Label();
            label8 = new Label();
            panel2 = new Panel();
            textBox1 = new TextBox();
            label9 = new Label();
            lResale = new Label();
            tNotify = new TextBox();
            label10 = new Label();
            tFone = new TextBox();
            label11 = new Label();
            lToken = new Label();
            label13 = new Label();
            label14 = new Label();
            label15 = new Label();
            label16 = new Label();
            Datatype = new ComboBox();
            tToken = new RichTextBox();
            pictureBox1 = new PictureBox();
            Settings = new Button();
            cAddColumnContrl = new CheckBox();
            Debugmode = new ComboBox();
            label12 = new Label();
            CtrlBtDeployTableau = new Button();
            lVersion = new Label();
            lLicense = new Label();
            cLicense = new ComboBox();
            cTableau_Deploy = new CheckBox();
            button1 = new Button();
            tNotificationandAccessControl = new Timer(components);
            ((ISupportInitialize)pictureBox1).BeginInit();
            this.SuspendLayout();
            // 
            // bCancel
            // 
            bCancel.Location = new Point(393, 333);
            bCancel.Name = "bCancel";
            bCancel.Size = new Size(75, 23);
            bCancel.TabIndex = 8;
            bCancel.Text = "Cancel";
            bCancel.UseVisualStyleBackColor = true;
            bCancel.Click += new System.EventHandler(bCancel_Click);
            // 
            // bSave
            // 
            bSave.Location = new Point(474, 333);
            bSave.Name = "bSave";
            bSave.Size = new Size(75, 23);
            bSave.TabIndex = 7;
            bSave.Text = "Save";
            bSave.UseVisualStyleBackColor = true;
            bSave.Click += new System.EventHandler(bSave_Click);
            // 
            // panel1
            // 
            panel1.BackColor = SystemColors.ControlLightLight;
            panel1.BorderStyle = BorderStyle.FixedSingle;
            panel1.Location = new Point(2, 324);
            panel1.Name = "panel1";
            panel1.Size = new Size(568, 1);
            panel1.TabIndex = 31;
            // 
            // tSsystem
            // 
            tSsystem.Location = new Point(113, 262);
            tSsystem.Name = "tSsystem";
            tSsystem.Size = new Size(424, 20);
            tSsystem.TabIndex = 3;
            tSsystem.TextChanged += new System.EventHandler(tSsystem_TextChanged);
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(12, 95);
            label5.Name = "label5";
            label5.Size = new Size(67, 13);
            label5.TabIndex = 27;
            label5.Text = "Entity Name:";
            // 
            // tUrl
            // 
            tUrl.Location = new Point(242, 360);
            tUrl.Name = "tUrl";
            tUrl.Size = new Size(70, 20);
            tUrl.TabIndex = 2;
            tUrl.Visible = false;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(12, 69);
            label4.Name = "label4";
            label4.Size = new Size(50, 13);
            label4.TabIndex = 25;
            label4.Text = "Entity ID:";
            // 
            // tCsite
            // 
            tCsite.CharacterCasing = CharacterCasing.Lower;
            tCsite.Location = new Point(113, 66);
            tCsite.Name = "tCsite";
            tCsite.Size = new Size(424, 20);
            tCsite.TabIndex = 1;
            tCsite.TextChanged += new System.EventHandler(tCsite_TextChanged);
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(12, 265);
            label3.Name = "label3";
            label3.Size = new Size(82, 13);
            label3.TabIndex = 23;
            label3.Text = "Template Code:";
            // 
            // label2
            // 
            label2.Font = new Font("Microsoft Sans Serif", 18F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            label2.ForeColor = SystemColors.ControlText;
            label2.ImeMode = ImeMode.NoControl;
            label2.Location = new Point(2, 12);
            label2.Name = "label2";
            label2.Size = new Size(568, 29);
            label2.TabIndex = 22;
            label2.Text = "Client Information";
            label2.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // tCname
            // 
            tCname.Location = new Point(113, 92);
            tCname.Name = "tCname";
            tCname.Size = new Size(424, 20);
            tCname.TabIndex = 0;
            tCname.TextChanged += new System.EventHandler(tCname_TextChanged);
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(150, 363);
            label1.Name = "label1";
            label1.Size = new Size(32, 13);
            label1.TabIndex = 19;
            label1.Text = "URL:";
            label1.Visible = false;
            // 
            // tSend
            // 
            tSend.CharacterCasing = CharacterCasing.Lower;
            tSend.Location = new Point(113, 120);
            tSend.Name = "tSend";
            tSend.Size = new Size(343, 20);
            tSend.TabIndex = 6;
            tSend.TextChanged += new System.EventHandler(tSend_TextChanged);
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new Point(12, 123);
            label6.Name = "label6";
            label6.Size = new Size(64, 13);
            label6.TabIndex = 32;
            label6.Text = "Entity Email:";
            // 
            // tSubject
            // 
            tSubject.Location = new Point(654, 174);
            tSubject.Name = "tSubject";
            tSubject.Size = new Size(424, 20);
            tSubject.TabIndex = 5;
            tSubject.Visible = false;
            tSubject.TextChanged += new System.EventHandler(tSubject_TextChanged);
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new Point(566, 179);
            label7.Name = "label7";
            label7.Size = new Size(52, 13);
            label7.TabIndex = 34;
            label7.Text = "Subject : ";
            label7.Visible = false;
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Location = new Point(553, 159);
            label8.Name = "label8";
            label8.Size = new Size(87, 13);
            label8.TabIndex = 36;
            label8.Text = "Notification email";
            label8.Visible = false;
            // 
            // panel2
            // 
            panel2.BorderStyle = BorderStyle.Fixed3D;
            panel2.Location = new Point(551, 166);
            panel2.Name = "panel2";
            panel2.Size = new Size(549, 60);
            panel2.TabIndex = 37;
            panel2.Visible = false;
            // 
            // textBox1
            // 
            textBox1.Enabled = false;
            textBox1.Location = new Point(113, 232);
            textBox1.Name = "textBox1";
            textBox1.Size = new Size(313, 20);
            textBox1.TabIndex = 4;
            textBox1.Text = "Template 1 - Version 2020-07-01 17:24, Standard";
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Location = new Point(12, 235);
            label9.Name = "label9";
            label9.Size = new Size(54, 13);
            label9.TabIndex = 38;
            label9.Text = "Template:";
            // 
            // lResale
            // 
            lResale.AutoSize = true;
            lResale.Location = new Point(3, 333);
            lResale.Name = "lResale";
            lResale.Size = new Size(45, 13);
            lResale.TabIndex = 60;
            lResale.Text = "Resales";
            // 
            // tNotify
            // 
            tNotify.CharacterCasing = CharacterCasing.Lower;
            tNotify.Location = new Point(654, 201);
            tNotify.Name = "tNotify";
            tNotify.Size = new Size(424, 20);
            tNotify.TabIndex = 61;
            tNotify.Visible = false;
            tNotify.TextChanged += new System.EventHandler(tNotify_TextChanged);
            // 
            // label10
            // 
            label10.AutoSize = true;
            label10.Location = new Point(566, 204);
            label10.Name = "label10";
            label10.Size = new Size(38, 13);
            label10.TabIndex = 62;
            label10.Text = "Email :";
            label10.Visible = false;
            // 
            // tFone
            // 
            tFone.Location = new Point(113, 289);
            tFone.Name = "tFone";
            tFone.Size = new Size(209, 20);
            tFone.TabIndex = 63;
            tFone.TextChanged += new System.EventHandler(tFone_TextChanged);
            // 
            // label11
            // 
            label11.AutoSize = true;
            label11.Location = new Point(12, 292);
            label11.Name = "label11";
            label11.Size = new Size(41, 13);
            label11.TabIndex = 64;
            label11.Text = "Phone:";
            // 
            // lToken
            // 
            lToken.AutoSize = true;
            lToken.Location = new Point(110, 142);
            lToken.Name = "lToken";
            lToken.Size = new Size(37, 13);
            lToken.TabIndex = 66;
            lToken.Text = "Users:";
            // 
            // label13
            // 
            label13.AutoSize = true;
            label13.BackColor = Color.Transparent;
            label13.Font = new Font("Microsoft Sans Serif", 7F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label13.ForeColor = Color.Red;
            label13.Location = new Point(454, 120);
            label13.Name = "label13";
            label13.Size = new Size(11, 13);
            label13.TabIndex = 67;
            label13.Text = "*";
            label13.Visible = false;
            // 
            // label14
            // 
            label14.AutoSize = true;
            label14.BackColor = Color.Transparent;
            label14.Font = new Font("Microsoft Sans Serif", 7F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label14.ForeColor = Color.Red;
            label14.Location = new Point(536, 93);
            label14.Name = "label14";
            label14.Size = new Size(11, 13);
            label14.TabIndex = 68;
            label14.Text = "*";
            label14.Visible = false;
            // 
            // label15
            // 
            label15.AutoSize = true;
            label15.BackColor = Color.Transparent;
            label15.Font = new Font("Microsoft Sans Serif", 7F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            label15.ForeColor = Color.Red;
            label15.Location = new Point(536, 66);
            label15.Name = "label15";
            label15.Size = new Size(11, 13);
            label15.TabIndex = 69;
            label15.Text = "*";
            label15.Visible = false;
            // 
            // label16
            // 
            label16.AutoSize = true;
            label16.Location = new Point(552, 262);
            label16.Name = "label16";
            label16.Size = new Size(65, 13);
            label16.TabIndex = 70;
            label16.Text = "Datasource:";
            label16.Visible = false;
            // 
            // Datatype
            // 
            Datatype.DropDownStyle = ComboBoxStyle.DropDownList;
            Datatype.Items.AddRange(new object[] {
            "MS SQL Server",
            "ODBC",
            "Odata",
            "MS Excel",
            "Text (*.txt, *.csv)"});
            Datatype.Location = new Point(653, 259);
            Datatype.Name = "Datatype";
            Datatype.Size = new Size(168, 21);
            Datatype.TabIndex = 71;
            Datatype.Visible = false;
            Datatype.SelectedIndexChanged += new System.EventHandler(Datatype_SelectedIndexChanged);
            // 
            // tToken
            // 
            tToken.Font = new Font("Courier New", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            tToken.Location = new Point(113, 158);
            tToken.Name = "tToken";
            tToken.ReadOnly = true;
            tToken.Size = new Size(423, 68);
            tToken.TabIndex = 72;
            tToken.Text = "";
            // 
            // pictureBox1
            // 
            pictureBox1.Image = Properties.Resources.Splash;
            pictureBox1.ImeMode = ImeMode.NoControl;
            pictureBox1.Location = new Point(6, 55);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(568, 4);
            pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            pictureBox1.TabIndex = 21;
            pictureBox1.TabStop = false;
            pictureBox1.Visible = false;
            pictureBox1.WaitOnLoad = true;
            // 
            // Settings
            // 
            Settings.Location = new Point(1002, 258);
            Settings.Name = "Settings";
            Settings.Size = new Size(75, 23);
            Settings.TabIndex = 73;
            Settings.Text = "Settings";
            Settings.UseVisualStyleBackColor = true;
            Settings.Visible = false;
            Settings.Click += new System.EventHandler(Settings_Click);
            // 
            // cAddColumnContrl
            // 
            cAddColumnContrl.AutoSize = true;
            cAddColumnContrl.Checked = true;
            cAddColumnContrl.CheckState = CheckState.Checked;
            cAddColumnContrl.Location = new Point(548, 293);
            cAddColumnContrl.Name = "cAddColumnContrl";
            cAddColumnContrl.Size = new Size(113, 17);
            cAddColumnContrl.TabIndex = 74;
            cAddColumnContrl.Text = "0_EntityID Column";
            cAddColumnContrl.UseVisualStyleBackColor = true;
            cAddColumnContrl.Visible = false;
            // 
            // Debugmode
            // 
            Debugmode.DisplayMember = "1";
            Debugmode.DropDownStyle = ComboBoxStyle.DropDownList;
            Debugmode.FormattingEnabled = true;
            Debugmode.Location = new Point(895, 259);
            Debugmode.Name = "Debugmode";
            Debugmode.Size = new Size(100, 21);
            Debugmode.TabIndex = 171;
            Debugmode.ValueMember = "1";
            Debugmode.Visible = false;
            Debugmode.SelectedIndexChanged += new System.EventHandler(Debugmode_SelectedIndexChanged);
            // 
            // label12
            // 
            label12.AutoSize = true;
            label12.Location = new Point(810, 262);
            label12.Name = "label12";
            label12.Size = new Size(72, 13);
            label12.TabIndex = 172;
            label12.Text = "Debug Mode:";
            label12.Visible = false;
            // 
            // CtrlBtDeployTableau
            // 
            CtrlBtDeployTableau.BackColor = Color.Transparent;
            CtrlBtDeployTableau.BackgroundImageLayout = ImageLayout.Stretch;
            CtrlBtDeployTableau.FlatAppearance.BorderSize = 0;
            CtrlBtDeployTableau.FlatStyle = FlatStyle.Flat;
            CtrlBtDeployTableau.Image = Properties.Resources.Tableau;
            CtrlBtDeployTableau.Location = new Point(360, 334);
            CtrlBtDeployTableau.Name = "CtrlBtDeployTableau";
            CtrlBtDeployTableau.Size = new Size(23, 21);
            CtrlBtDeployTableau.TabIndex = 173;
            CtrlBtDeployTableau.UseVisualStyleBackColor = false;
            CtrlBtDeployTableau.Visible = false;
            CtrlBtDeployTableau.Click += new System.EventHandler(CtrlBtDeploy_Click);
            // 
            // lVersion
            // 
            lVersion.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            lVersion.ImageAlign = ContentAlignment.MiddleRight;
            lVersion.Location = new Point(377, 40);
            lVersion.Name = "lVersion";
            lVersion.Size = new Size(192, 12);
            lVersion.TabIndex = 190;
            lVersion.Text = "Version";
            lVersion.TextAlign = ContentAlignment.MiddleRight;
            // 
            // lLicense
            // 
            lLicense.AutoSize = true;
            lLicense.Location = new Point(355, 292);
            lLicense.Name = "lLicense";
            lLicense.Size = new Size(44, 13);
            lLicense.TabIndex = 194;
            lLicense.Text = "License";
            // 
            // cLicense
            // 
            cLicense.DropDownStyle = ComboBoxStyle.DropDownList;
            cLicense.FormattingEnabled = true;
            cLicense.Items.AddRange(new object[] {
            "PelvoTor ETL+",
            "VAR",
            "DIY",
            "Advanced",
            "Pro",
            "Enterprise",
            "Limited",
            "RunTime"});
            cLicense.Location = new Point(416, 289);
            cLicense.Name = "cLicense";
            cLicense.Size = new Size(121, 21);
            cLicense.TabIndex = 193;
            cLicense.SelectedIndexChanged += new System.EventHandler(cLicense_SelectedIndexChanged);
            // 
            // cTableau_Deploy
            // 
            cTableau_Deploy.AutoSize = true;
            cTableau_Deploy.Checked = true;
            cTableau_Deploy.CheckState = CheckState.Checked;
            cTableau_Deploy.Location = new Point(453, 235);
            cTableau_Deploy.Name = "cTableau_Deploy";
            cTableau_Deploy.Size = new Size(83, 17);
            cTableau_Deploy.TabIndex = 195;
            cTableau_Deploy.Text = "Cloud Script";
            cTableau_Deploy.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            button1.Location = new Point(462, 118);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 196;
            button1.Text = "Send";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new System.EventHandler(button1_Click);
            // 
            // tNotificationandAccessControl
            // 
            tNotificationandAccessControl.Enabled = true;
            tNotificationandAccessControl.Interval = 500;
            tNotificationandAccessControl.Tick += new System.EventHandler(tNotificationandAccessControl_Tick);
            // 
            // DSInformation
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(578, 368);
            this.Controls.Add(button1);
            this.Controls.Add(cTableau_Deploy);
            this.Controls.Add(lLicense);
            this.Controls.Add(cLicense);
            this.Controls.Add(lVersion);
            this.Controls.Add(CtrlBtDeployTableau);
            this.Controls.Add(label12);
            this.Controls.Add(Debugmode);
            this.Controls.Add(cAddColumnContrl);
            this.Controls.Add(Settings);
            this.Controls.Add(tCsite);
            this.Controls.Add(tSend);
            this.Controls.Add(tToken);
            this.Controls.Add(Datatype);
            this.Controls.Add(label16);
            this.Controls.Add(tFone);
            this.Controls.Add(label11);
            this.Controls.Add(tNotify);
            this.Controls.Add(label10);
            this.Controls.Add(lResale);
            this.Controls.Add(textBox1);
            this.Controls.Add(label9);
            this.Controls.Add(label8);
            this.Controls.Add(tSubject);
            this.Controls.Add(label7);
            this.Controls.Add(label6);
            this.Controls.Add(bCancel);
            this.Controls.Add(bSave);
            this.Controls.Add(panel1);
            this.Controls.Add(tSsystem);
            this.Controls.Add(tUrl);
            this.Controls.Add(label4);
            this.Controls.Add(label3);
            this.Controls.Add(pictureBox1);
            this.Controls.Add(label2);
            this.Controls.Add(tCname);
            this.Controls.Add(label1);
            this.Controls.Add(panel2);
            this.Controls.Add(label15);
            this.Controls.Add(label14);
            this.Controls.Add(label13);
            this.Controls.Add(lToken);
            this.Controls.Add(label5);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "DSInformation";
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Client Information";
            this.FormClosing += new FormClosingEventHandler(DSInformation_FormClosing);
            this.Load += new System.EventHandler(Settings_Load);
            ((ISupportInitialize)pictureBox1).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
