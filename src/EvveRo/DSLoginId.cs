/*
 * A login dialog: on load it pre-fills credentials from RENBELIXInitialFile.RecoverLoginInfo or
 * from Default's saved fields, lays the form out for an existing or a new user, and fills the
 * entity combo. Leaving the user name or password box calls Refresh_Click, which hands the
 * credentials to Default.ReloadListSite and then rebuilds the combo with Refresh_Site. Login_Click
 * throttles attempts, checks the inputs, stores the login, picks the entity key that matches the
 * chosen combo item and closes the form. Most state lives in static Default fields shared with the
 * rest of the program. cNewUser_Validated re-applies the layout after nearly every step, so it has
 * to stay idempotent.
 */
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects.Model;
using EvveRo.RENBELIX.Model;
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Windows.Forms;

namespace EvveRo
{
    public partial class DSLoginId : Form
    {
        public DSLoginId() { InitializeComponent(); }
        private void DSLoginId_Load(object sender, EventArgs e)
        {
            // Set before anything else, so every later gAppUIDominio test in this form sees false
            // unless some called method changes it.
            Default.gAppUIDominio = false;

            // Only the Validated subscription is toggled here. Changing Checked below still runs
            // cNewUser_Validated, because the designer wires it to CheckedChanged.
            cNewUser.Validated -= new System.EventHandler(cNewUser_Validated);
            // Puts the New User checkbox where the Remember checkbox sits; the two are shown or
            // hidden as alternatives.
            cNewUser.Location = new System.Drawing.Point(cRemember.Location.X, cRemember.Location.Y);
            cNewUser.Checked = true;

            Default.DSLicenseandAgree();
            lVersion.Text = Default.gAppCnstETLTopVrsn;

            // A login recovered from the initial file wins. Default.savepvUser_UserPassword is
            // used only when nothing was recovered.
            LoginModel loginRecovered = RENBELIXInitialFile.RecoverLoginInfo();

            bool infoStored = false;
            if (loginRecovered != null)
            {
                infoStored = true;
                tToken.Text            = loginRecovered.Token;
                Username.Text          = loginRecovered.Login;
                tTPassword.Text        = loginRecovered.Password;
                Default.DSUtilLog("Recover Login User:" + loginRecovered.Login + "/Entity PK: " + Default.savepSelect_Entity_Entity_Key + " ", "", Default.gAppCnstETLProdNam, (int)EvveRo.DSConstantsAndTypes.GLFactory.Constants.LogMessages.USER_LOGIN, false, Default.gAppFlagDebugLevel_on, false, false);

            }
            else if (!string.IsNullOrEmpty(Default.savepvUser_UserPassword))
            {
                infoStored    = true;
                tToken.Text   = Default.savepvUser_UserToken;
                Username.Text = Default.savepvUser_UserName;
                tTPassword.Text = Default.savepvUser_UserPassword;
            }

            // Either source counts as stored info. In that case the form opens in existing-user
            // mode with the token and repeat-password rows hidden.
            if (infoStored) 
            {
                // Moves the email and password rows down one row, to the coordinates that
                // cNewUser_Validated uses for existing users.
                Username.Location = new System.Drawing.Point(tTPassword.Location.X, tTPassword.Location.Y);
                tTPassword.Location = new System.Drawing.Point(tRPassword.Location.X, tRPassword.Location.Y);
                lmail.Location = new System.Drawing.Point(lPassword.Location.X, lPassword.Location.Y);
                lPassword.Location = new System.Drawing.Point(lRPassword.Location.X, lRPassword.Location.Y);

                cNewUser.Checked = false;
                tRPassword.Visible = false; tToken.Visible = false;
                lRPassword.Visible = false; lToken.Visible = false; cRemember.Visible = true; cNewUser.Visible = false;
                bRefresh.Enabled = true;

                // Both fields must be non-blank to auto-load the entity list. With an empty
                // password the combo stays empty, so the Count check below short-circuits.
                if (!string.IsNullOrEmpty(Username.Text.ToString().Trim()) && !string.IsNullOrEmpty(tTPassword.Text.ToString().Trim()))
                {
                    Refresh_Click(sender, e);                    
                }

                // Cleared after the refresh on purpose, so Refresh_Site could still use the saved
                // entity data before it is reset.
                Default.savepSelect_Entity_Name_Entity = string.Empty;
                Default.savepvUser_UserName            = string.Empty;

                // A non-admin whose only entity is the placeholder "default" gets refresh disabled
                // and the password cleared, so the password must be typed again.
                if (!Default.gAppUIAdmCtl && cSite.Items.Count == 1 && cSite.SelectedItem.ToString() == "default")
                {
                    bRefresh.Enabled = false;
                    tTPassword.Text = string.Empty;
                    cSite.SelectedIndex = 0;
                }
            }
            else 
            {
                // With no stored login, only the remembered token and user name are carried over;
                // the entity key is reset so no stale selection survives.
                if (!string.IsNullOrEmpty(Default.savepvUser_UserToken)) { tToken.Text = Default.savepvUser_UserToken; }
                if (!string.IsNullOrEmpty(Default.savepvUser_UserName))  { Username.Text = Default.savepvUser_UserName; }

                cRemember.Visible = false; cNewUser.Checked = false;
                Default.savepSelect_Entity_Entity_Key = string.Empty;
            }

            Default.savepvUser_UserToken = string.Empty;
            
            // Re-subscribes the handler and applies the layout once for the current Checked state.
            cNewUser.Validated += new System.EventHandler(cNewUser_Validated);
            cNewUser_Validated(sender, e);

            // Emptying Uservalidate makes the next Username_Validated treat any non-empty name as
            // new and reload it. For example, "a@b" differs from "", so Valid_UserNow runs.
            Default.Uservalidate = string.Empty;

            if (Default.gAppUIAdmCtl && !Default.gAppUIDominio) { tTPassword.Text = string.Empty; }

            Default.DSUtilLog("Load Login User:" + Default.savepvUser_UserName + "/Entity:" + Default.savepSelect_Entity_Name_Entity + " : " + Default.savepSelect_Entity_Entity_Key + " ", "", Default.gAppCnstETLProdNam, (int)EvveRo.DSConstantsAndTypes.GLFactory.Constants.LogMessages.USER_LOGIN, false, Default.gAppFlagDebugLevel_on, false, false);
        }

        /// <summary>
        /// Cancel ends the application through Default.ETLExit instead of just closing the dialog.
        /// </summary>
        private void button2_Click(object sender, EventArgs e){ Default.ETLExit(); }

        private void Login_Click(object sender, EventArgs e)
        {
            // The counter is incremented before any check, so every click counts. It returns to 0
            // only after a lockout starts, while a lockout is active, or after a successful pass
            // further down.
            Default.savepLogin_Count = Default.savepLogin_Count + 1;

            try
            {
                // The fourth counted click sets the wait time five minutes ahead and persists it
                // through SaveParameters. For example, counts 1, 2 and 3 pass, and on count 4 the
                // wait time becomes now plus 5 minutes.
                if (Default.savepLogin_Count > 3) 
                {
                    Default.savepLogin_WaitTime = DateTime.Now.AddMinutes(5);
                    Default.savepLogin_Count = 0;
                    RENBELIXParameters.SaveParameters();
                }

                // An unset wait time (DateTime's default) is treated as "now", so the comparison
                // below does not block.
                if (Default.savepLogin_WaitTime == default(DateTime)) { Default.savepLogin_WaitTime = DateTime.Now; }

                if (Default.savepLogin_WaitTime > DateTime.Now) 
                {
                    MessageBox.Show("Too many failed attempts. Please wait 6 minutes and retry.", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    Default.savepLogin_Count = 0; return;
                }
            }
            catch (Exception) { Default.savepLogin_WaitTime = DateTime.Now; }


            //Change Password - Valid Password Rule
            if (tRPassword.Visible) 
            {
                if (!Default.DSValidPass(tTPassword.Text.ToString().Trim()))
                {
                    MessageBox.Show("Password minimum criteria not met. Please create a password with at least 12 characters with upper case, lower case, number, and special character.", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1); return;
                }
                if (tRPassword.Text.ToString().Trim() != tTPassword.Text.ToString().Trim())
                {
                    MessageBox.Show("New and confirmed passwords are not matching. Please re-enter.", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1); return;
                }
            }

            //Check Content Password and Token
            if (string.IsNullOrEmpty(tTPassword.Text.ToString().Trim()))
            {
                MessageBox.Show("Please enter the Password.", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1); return;
            }
            // All three inputs must pass Default.DSFreeFrom_SQLInjection. Rejecting any one of
            // them stops the login before anything is stored.
            if (!Default.DSFreeFrom_SQLInjection(tTPassword.Text.ToString().Trim()))
            {
                MessageBox.Show("Password : This string will not be allowed, check the content.", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1); return;
            }
            if (!Default.DSFreeFrom_SQLInjection(Username.Text.ToString().Trim()))
            {
                MessageBox.Show("User Name : This string will not be allowed, check the content.", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1); return;
            }
            if (!Default.DSFreeFrom_SQLInjection(tToken.Text.ToString().Trim()))
            {
                MessageBox.Show("Token : This string will not be allowed, check the content.", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1); return;
            }
            // In existing-user mode the token is discarded. In new-user mode a token is required,
            // and an empty one is rejected with the message below.
            if (!tRPassword.Visible) { tToken.Text = null; }
            if (tRPassword.Visible && string.IsNullOrEmpty(tToken.Text.ToString().Trim()))
            {
                MessageBox.Show("This Token does not match check the content.", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1); return;
            }

            Default.savepvUser_UserToken = tToken.Text.ToString().Trim();
            Default.savepvUser_UserName = Username.Text.ToString().Trim();

            // The password is stored in the login file only when Remember is checked; otherwise an
            // empty string is written.
            Default.savepvUser_UserPassword = null;
            RENBELIXInitialFile.StoreLoginInfo(new LoginModel { Login = Username.Text, Password = cRemember.Checked ? tTPassword.Text : string.Empty, Token = tToken.Text });

            // The entity is chosen only when refresh is enabled and the site combo is visible with
            // a selection. Otherwise the previously selected entity key stays in effect.
            if (bRefresh.Enabled && cSite.Visible && cSite.SelectedIndex >= 0)
            {
                // Derives per-entity file names by inserting the selected name before ".txt". For
                // example, "x.txt" with entity "B" becomes "x B.txt".
                Default.FileCliAbout = Default.FileTClAbout.Replace(".txt", " " + cSite.SelectedItem.ToString() + ".txt");
                Default.FileClIAgree = Default.FileTCIAgree.Replace(".txt", " " + cSite.SelectedItem.ToString() + ".txt");

                // savepEdit_Entity_Name_Entity and savepEntity_Entity_Key are parallel lists. For
                // example, names ["A","B"] with keys ["10","20"]: selecting "B" gives i = 1 and
                // key "20".
                int i = Default.savepEdit_Entity_Name_Entity.IndexOf(cSite.SelectedItem.ToString());

                if (i >= 0)
                {
                    if (Default.savepEntity_Entity_Key.Count > i)
                    {
                        Default.savepSelect_Entity_Entity_Key = Default.savepEntity_Entity_Key[i].ToString().Trim();
                        Default.savepSelect_Entity_Name_Entity = Default.savepEdit_Entity_Name_Entity[i].ToString().Trim();
                    }
                }
                else
                {
                    // Falls back to the combo's own index only when no key is selected yet and
                    // both lists are long enough for that index.
                    if (Default.savepSelect_Entity_Entity_Key == "" && Default.savepEntity_Entity_Key.Count > cSite.SelectedIndex && Default.savepEdit_Entity_Name_Entity.Count > cSite.SelectedIndex)
                    {
                        Default.savepSelect_Entity_Entity_Key = Default.savepEntity_Entity_Key[cSite.SelectedIndex].ToString().Trim();
                        Default.savepSelect_Entity_Name_Entity = Default.savepEdit_Entity_Name_Entity[cSite.SelectedIndex].ToString().Trim();
                    }
                }
            }
            // Between here and the unconditional assignment at 525, Create_AGREEMENT and
            // SaveParameters run while savepvUser_UserPassword holds the password only if Remember
            // is checked.
            if (cRemember.Checked) { Default.savepvUser_UserPassword = tTPassword.Text.ToString().Trim(); }

            Default.Create_AGREEMENT();

            Default.savepLogin_Count = 0;
            RENBELIXParameters.SaveParameters();

            Default.savepvUser_UserPassword = tTPassword.Text.ToString().Trim();
            Default.savepvUser_UserName = Username.Text.ToString().Trim();
            // The form closes right after this flag is cleared. Any check of the credentials
            // themselves happens after the dialog returns.
            Default.gAppLoginFail = false;

            Default.DSUtilLog("Set Login User:" + Default.savepvUser_UserName + "/Entity:" + Default.savepSelect_Entity_Name_Entity + " : " + Default.savepSelect_Entity_Entity_Key + " ", "", Default.gAppCnstETLProdNam, (int)EvveRo.DSConstantsAndTypes.GLFactory.Constants.LogMessages.USER_LOGIN, false, Default.gAppFlagDebugLevel_on, false, false);

            this.Close();
        }

        private void DSLoginId_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        /// <summary>
        /// Lays the form out for either mode. New user shows the repeat password and the strength
        /// hint at the top rows. Existing user shows the entity combo and refresh button, with
        /// email and password one row lower. Admin mode then forces the "default" entity list.
        /// </summary>
        private void cNewUser_Validated(object sender, EventArgs e)
        {
            if (cNewUser.Checked) 
            {
                Username.Location        = new System.Drawing.Point(110, 71); 
                tTPassword.Location      = new System.Drawing.Point(110, 98);
                lmail.Location           = new System.Drawing.Point(8, 75);
                lPassword.Location       = new System.Drawing.Point(8, 102);
                tRPassword.Visible       = true;
                tToken.Visible           = true;
                lToken.Visible           = true;
                lRPassword.Visible       = true;
                cSite.Visible            = false;
                bRefresh.Visible         = false;
                lsite.Visible            = false;
                lMessagem.Visible        = true;
                // The token row was made visible a few lines above and is hidden again here, so
                // new-user mode ends with the token hidden.
                tToken.Visible           = false;
                lToken.Visible           = false;
                lTitle.Text              = "New User";
                lPassword.Text           = "New Password: ";
            }
            else 
            {
                Username.Location        = new System.Drawing.Point(110, 98); 
                tTPassword.Location      = new System.Drawing.Point(110, 124);
                lmail.Location           = new System.Drawing.Point(8, 102);
                lPassword.Location       = new System.Drawing.Point(8, 129);
                tRPassword.Visible       = false;
                tToken.Visible           = false;
                lRPassword.Visible       = false;
                lToken.Visible           = false;
                cSite.Visible            = true;
                bRefresh.Visible         = true;
                lsite.Visible            = true;
                lMessagem.Visible        = false;
                lTitle.Text              = "User Credentials";   
                lPassword.Text           = "Password: ";
            }

            if (Default.gAppUIAdmCtl) {
                UserAdm();
                // With admin control and no domain mode, Remember is forced off and locked, so the
                // password is not kept.
                if (!Default.gAppUIDominio) { cRemember.Checked = false; cRemember.Enabled = false; } 
                else
                {
                    cRemember.Enabled = true;
                }
            }
        }

        private void tTPassword_Validated(object sender, EventArgs e)
        {
            // The saved token is dropped only when no password is held in savepvUser_UserPassword
            // and the typed text differs from it.
            if (string.IsNullOrEmpty(Default.savepvUser_UserPassword) && tTPassword.Text != Default.savepvUser_UserPassword) { Default.savepvUser_UserToken = null; }

            //Change Password - Valid Password Rule
            if (tRPassword.Visible)
            {
                if (!Default.DSValidPass(tTPassword.Text.ToString().Trim()))
                {
                    MessageBox.Show("Password minimum criteria not met. Please create a password with at least 12 characters with upper case, lower case, number, and special character.", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1); return;
                }
            }

            // The entity reload happens only once both user name and password are filled.
            if (!string.IsNullOrEmpty(Username.Text.ToString().Trim()) && !string.IsNullOrEmpty(tTPassword.Text.ToString().Trim())) { Refresh_Click(sender, e); }
        }

        private void tRPassword_Validated(object sender, EventArgs e)
        {
            //Password need to match           
            if (tRPassword.Text.ToString().Trim() != tTPassword.Text.ToString().Trim())
            {
                MessageBox.Show("This password does not match check the content.", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
        }

        private void Username_Validated(object sender, EventArgs e)
        {
            // Only a user name that differs from the last validated one reaches Valid_UserNow.
            // Re-validating the same name skips straight to the refresh.
            if (Default.Uservalidate.ToString() != Username.Text)
            {
                Default.RLSTSiteUserN = Username.Text.Trim();
                Default.Valid_UserNow();

                // When Valid_UserNow flags the name as new, the form switches to new-user mode and
                // takes over the pending token, then clears the saved copy.
                if (Default.DSinfoNewUser) { tToken.Text = string.Empty; cNewUser.Checked = true; Default.savepSelect_Entity_Entity_Key = string.Empty; tToken.Text = Default.savepvUser_UserToken; Default.savepvUser_UserToken = string.Empty; }

                // A different previous user means the selected entity key belongs to someone else,
                // so it is cleared.
                if (!string.IsNullOrEmpty(Default.Uservalidate.ToString())) { Default.savepSelect_Entity_Entity_Key = string.Empty; }

                Default.Uservalidate = Username.Text;

                // A list with more than one entry is cleared because it belonged to the previous
                // user.
                if (cSite.Items.Count > 1) { cSite.Items.Clear(); }
            }

            if (!string.IsNullOrEmpty(Username.Text.ToString().Trim()) && !string.IsNullOrEmpty(tTPassword.Text.ToString().Trim())) { Refresh_Click(sender, e); }

            // Called last so the layout reflects a New User flag set above or by the refresh.
            cNewUser_Validated(sender, e);
        }

        /// <summary>
        /// Hands the current credentials to Default before ReloadListSite runs. Refresh_Site then
        /// reads the Default entity lists, and the layout is re-applied afterwards.
        /// </summary>
        private void Refresh_Click(object sender, EventArgs e)
        {
            Default.RLSTSiteUserN = Username.Text.Trim();
            Default.RLSTSiteUserP = tTPassword.Text.Trim();

            Default.ReloadListSite();
            Refresh_Site();

            cNewUser_Validated(sender, e);
        }

        /// <summary>
        /// Rebuilds the entity combo from savepEdit_Entity_Name_Entity for non-admins. It keeps the
        /// first occurrence of each non-blank name and pre-selects the entry whose key equals
        /// savepSelect_Entity_Entity_Key.
        /// </summary>
        private void Refresh_Site()
        {
            //New user
            if (lToken.Visible) { return; }

            cSite.Items.Clear();
            cSite.SelectedIndex = -1;

            if (Default.savepEdit_Entity_Name_Entity.Count > 0 && !Default.gAppUIAdmCtl)
            {
                try
                {
                    for (int i = 0; i < Default.savepEdit_Entity_Name_Entity.Count; i++)
                    {
                        //Remove duplicate Element
                        if (!string.IsNullOrEmpty(Default.savepEdit_Entity_Name_Entity[i].ToString().Trim()) && !cSite.Items.Contains(Default.savepEdit_Entity_Name_Entity[i].ToString()))
                        {
                            cSite.Items.Add(Default.savepEdit_Entity_Name_Entity[i].ToString());
                            try
                            {
                                // Errors from a key list shorter than the name list are swallowed,
                                // so that entry is just not pre-selected.
                                if (!string.IsNullOrEmpty(Default.savepSelect_Entity_Entity_Key) && Default.savepSelect_Entity_Entity_Key.ToString() == Default.savepEntity_Entity_Key[i].ToString()) { cSite.SelectedIndex = i; }
                            }
                            catch { }
                        }
                    }
                }
                catch { }
            }            

            // An empty result or admin control puts in the single "default" entry. After this line
            // the combo always holds at least one item, so selecting index 0 below is always
            // possible.
            if (cSite.Items.Count == 0 || Default.gAppUIAdmCtl) { UserAdm(); }

            cSite.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;

            // A single entity is selected and locked; more than one leaves the choice to the user.
            if (cSite.Items.Count == 1) { cSite.SelectedIndex = 0; cSite.Enabled = false; }
            else { cSite.Enabled = true; }

            if (cSite.SelectedIndex == -1) { cSite.SelectedIndex = 0; }
        }

        /// <summary>
        /// Opens the help page through the shell's default handler for the URL.
        /// </summary>
        private void bhelp_Click(object sender, EventArgs e)
        {
            ProcessStartInfo sInfo = new ProcessStartInfo("https://kb.vendor.example/etl-sign-in-page");
            Process.Start(sInfo);
        }

        private void bForgot_Click(object sender, EventArgs e)
        {
            // The user name match is case-insensitive on both sides. The inner join returns
            // nothing for a user whose default entity has no Entity row.
            string                  Forgot_User_Pass_SQL = @"SELECT usr.UserName, ent.EmailNotificationSubject, usr.UserPassword , usr.UserPasswordE
                                  FROM[User] usr
                                 INNER JOIN[Entity] ent ON usr.Entity_Default = ent.Entity_Key
                                  WHERE LOWER(usr.UserName) = LOWER(@UserName)";

            using (SqlConnection dbconnect = new SqlConnection(Default.sMetaDataSystem_StringConnect))
            {
                try
                {
                    dbconnect.Open();

                    SqlCommand     cmd = new SqlCommand(Forgot_User_Pass_SQL, dbconnect);
                    // The user name goes in as a parameter, not spliced into the SQL text.
                    cmd.Parameters.AddWithValue("@UserName", Username.Text);
                    SqlDataReader reader = cmd.ExecuteReader();

                    // Each matching row gets its own Yes/No prompt. Declining sends nothing for
                    // that row.
                    while (reader.Read())
                    {
                        DialogResult dr = MessageBox.Show(string.Format("E-mail the password to {0}?", reader["UserName"]), "Forgot password?", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                        if (dr == DialogResult.Yes)
                        {
                            var    Crypto = new RENBELIXCrypto();
                            // The emailed value is the decrypted UserPasswordE column; the plain
                            // UserPassword column is read but not used in the mail.
                            string Pass   = Crypto.Decrypt(reader["UserPasswordE"].ToString().Trim());

                            string UserName                = reader["UserName"].ToString();
                            string EmailNotificationSubject = "PelvoTor ETL+ Password";
                            string UserPassword            = reader["UserPassword"].ToString();
                            string mailBody                = "Here's your PelvoTor ETL + password:" +
                                            @"
                                            <br>
                                                " + Pass + @"
                                            <br><br>

                                            <div>
                                                For more information, visit ETL + User Guide at:<br>
                                                <a href='https://docs.vendor.example/etl-user-guide' target='blank'>
                                                    https://docs.vendor.example/etl-user-guide</a><br><br>
                                                Thank you! 
                                                <br>
                                                The PelvoTor Data Geek Team.
                                                <br>
                                                <br>
                                            </div>";

                            // The user name is passed as the recipient, so this only works where
                            // user names are email addresses, as the "Email:" label suggests.
                            SendMail(UserName, EmailNotificationSubject, Pass, mailBody);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Connection, query, decryption and prompt errors are all logged under the
                    // SQL-metadata connection error code, and the handler returns quietly.
                    Default.DSUtilLog("[DSLoginId ERROR: ]" + DSToolkit.LineNumber() + "\r\n" + Default.gAppCnstMessIPv4Metadata + "\r\n" + ex.Message, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, (int)DSConstantsAndTypes.GLFactory.Constants.LogMessages.ERR_CONNECTING_SQL_METADATA, true, false, false, false);
                    return;
                }
            }
        }

        private void SendMail(string UserName, string EmailNotificationSubject, string UserPassword, string mailBody)
        {
            try
            {
                MailMessage mail = new MailMessage()
                {

                    From = new MailAddress(Default.gAppCnstMailUsrName, Default.gAppCnstMailUsrDispay, new UTF7Encoding(true)),
                    Priority = MailPriority.Normal,
                    IsBodyHtml = true
                };
                mail.Subject = EmailNotificationSubject;
                mail.Body = mailBody;
                mail.To.Add(UserName);

                // The port is everything after the first two characters of gAppCnstMailType. For
                // example, a value of "ab587" gives port 587; a shorter or non-numeric value
                // throws and lands in the catch.
                SmtpClient smtp = new SmtpClient(Default.gAppCnstMailHost, Convert.ToInt32(Default.gAppCnstMailType.Substring(2)));
                NetworkCredential credentials = new NetworkCredential(Default.gAppCnstMailUsrName, Default.gAppCnstMailUsrPass, "");
                // SSL and the configured account's credentials are always used. The sender address
                // is that same account.
                smtp.EnableSsl = true;
                smtp.Credentials = credentials;
                smtp.Send(mail);
            }
            catch
            {
                MessageBox.Show("Sorry, an error occurred when trying to send an email. Contact the PelvoTor Support Team.", "Forgot password?", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Leave fires before Validated. Clearing a rejected name here means Username_Validated
        /// sees an empty box and skips the refresh.
        /// </summary>
        private void Username_Leave(object sender, EventArgs e)
        {
            if (!Default.DSFreeFrom_SQLInjection(Username.Text.ToString().Trim()))
            {
                MessageBox.Show("This string will not be allowed, check the content.", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1); Username.Text = string.Empty; return;
            }
        }

        /// <summary>
        /// Replaces whatever the combo held with a single selected "default" entry and shows the
        /// Remember checkbox.
        /// </summary>
        private void UserAdm()
        {
            cSite.Enabled = false;
            cSite.Items.Clear();
            cSite.Items.Add("default");
            cSite.SelectedIndex = 0;
            cRemember.Visible = true;
        }
    }
}
