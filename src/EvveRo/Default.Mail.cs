/*
 * Reads an entity and its linked users from the metadata database, then emails registration or
 * deletion notices over SMTP. The first query takes the entity's name, identifier and owner email.
 * The second fills three parallel lists (user email, token, send flag) that share one index. The
 * SMTP host, port, SSL switch and credentials come from the global mail settings.
 * gAppFlagNewEntity and EditClienmodel decide which mails go out, and gAppFlagNewEntity is reset
 * to 0 just before the summary mail is sent.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Net.Mail;
using System.Text;

namespace EvveRo
{
    static partial class Default
    {
        
        // Method Metadata  BEGIN
        public static void SendMailRegister(this string sEntity_Key)
        {
            // Cleared on entry; nothing in this method sets it again.
            gAppFlagSndReg = false;
            string EntityName = string.Empty;
            string eMail = string.Empty;
            string sDSToken = string.Empty;
            string sDSIdentifier = string.Empty;
            string EntityEmailNotification = string.Empty;
            string vEmailList = string.Empty;
            string sDSIdentifier2 = string.Empty;
            // DSTokenList, DSTokenEmailList and txf2send get one entry per user row, so index i in
            // each refers to the same user.
            ArrayList DSTokenList = new ArrayList();
            ArrayList DSTokenEmailList = new ArrayList();
            ArrayList txf2send = new ArrayList();
           
            try
            {
                using (System.Data.SqlClient.SqlConnection cnnReader = new System.Data.SqlClient.SqlConnection(sMetaDataSystem_StringConnect))
                {
                    try
                    {
                        cnnReader.Open();
                        // Clears the failure latch after a good open, so the next failure is
                        // logged again.
                        gAppCnstFailIPv4Metadata = false;
                    }
                    catch (Exception e)
                    {
                        // Only the first failure in a run of failures is logged. Execution goes on
                        // with an unopened connection, so the query below throws, and the outer
                        // handler logs that and returns.
                        if (!gAppCnstFailIPv4Metadata)
                        {
                            DSUtilLog("[DS ERROR: N400G]" + gAppCnstMessIPv4Metadata + "\r\n" + e.Message, GetExceptionInformation(e).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                            gAppCnstFailIPv4Metadata = true;
                        }
                    }
                    if (!string.IsNullOrEmpty(sEntity_Key))
                    {
                        var sqlCommand = new System.Data.SqlClient.SqlCommand("", cnnReader) { CommandTimeout = 0, CommandText = "SELECT Entity.Name_Entity, Entity.EntityID, Entity.EmailNotification,Entity.User_Owner_Key, UserName, Entity.[StatementDate],Entity.[SourceSystem] FROM Entity INNER JOIN [User] ON Entity.User_Owner_Key = [User].User_Key WHERE Entity.Entity_Key = @EntityKey" };
                        sqlCommand.Parameters.AddWithValue("@EntityKey", sEntity_Key);
                        var sqlReader = sqlCommand.ExecuteReader();
                        {
                            while (sqlReader.Read())
                            {
                                // Gives the display form "name - (id)"; for example, name "Alpha"
                                // and identifier "42" give "Alpha - (42)".
                                EntityName = sqlReader.GetValue(0).ToString().Trim() + " - (" + sqlReader.GetValue(1).ToString().Trim() + ")";
                                sDSIdentifier = sqlReader.GetValue(1).ToString().Trim();
                                EntityEmailNotification = sqlReader.GetValue(2).ToString().Trim();
                                string User_Owner_Key = sqlReader.GetValue(3).ToString().Trim();
                                eMail = sqlReader.GetValue(4).ToString().Trim();
                                string StatementDate = sqlReader.GetValue(5).ToString().Trim();
                                string SourceSystem = sqlReader.GetValue(6).ToString().Trim();
                                // Only the first matching row is read.
                                break;
                            }
                            sqlReader.Close();
                            // Matches every user whose trimmed UserName appears anywhere inside
                            // the entity's EntityEmailUsername text, so several users can match
                            // one entity.
                            sqlCommand.CommandText = "SELECT UserName,UserToken,UserPassword,UserPasswordE FROM Entity INNER JOIN [User]  ON Entity.EntityEmailUsername LIKE CONCAT('%', RTRIM(UserName), '%') WHERE Entity.Entity_Key = @EntityKey";
                            sqlReader = sqlCommand.ExecuteReader();
                            {
                                while (sqlReader.Read())
                                {
                                    DSTokenEmailList.Add(sqlReader.GetValue(0).ToString().Trim());
                                    DSTokenList.Add(sqlReader.GetValue(1).ToString().Trim());
                                    // The send flag is "1" when UserPassword is empty; later it
                                    // allows a per-user mail even when gAppFlagNewEntity is not 1.
                                    if (string.IsNullOrEmpty(sqlReader.GetValue(2).ToString())) { txf2send.Add("1"); }
                                    else { txf2send.Add("0"); }
                                    // Builds a semicolon-separated list, for example "a@x;b@y;".
                                    vEmailList = vEmailList + sqlReader.GetValue(0).ToString().Trim() + ";";
                                }
 
                            }
                            sqlReader.Close();
                        }

                        // This becomes the default subject; the deletion branch replaces it.
                        sDSIdentifier2 = "PelvoTor Product Registration: " + sDSIdentifier;
                    }

                }

            }
            catch (Exception e)
            {
                // Any database error ends the method without sending mail.
                DSUtilLog("[DS ERROR: ERL 7," + RENBELIX.Model.DSToolkit.LineNumber(5184).ToString() + "] - " + e.Message, GetExceptionInformation(e).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, false);
                return;
            }

            // An empty EntityName means the first query returned no row, so nothing is sent.
            if (EntityName.ToString().Trim() == "") { return; }


            int mEmailCount = 0;
            string sSmtpEnableSSL = string.Empty;

            // The fallback subject is written back to the global, so later calls see it too.
            if (string.IsNullOrEmpty(gAppCnstMailSubject))
            {
                gAppCnstMailSubject = vEntity_EmailNotificationSubject;
            }
            string settingTimeout = gAppCnstMailTimeout;
            string settingType = gAppCnstMailType;
            string settingHost = gAppCnstMailHost;
            string settingSubject = gAppCnstMailSubject;
            string settingUser = gAppCnstMailUsrName;
            string settingDispay = gAppCnstMailUsrDispay;
            string settingPassword = gAppCnstMailUsrPass;
            try
            {
                // Only checks that the timeout parses as a 16-bit integer; text that is not
                // numeric or is above 32767 throws, and the method returns without sending.
                int timeout = Convert.ToInt16(settingTimeout) / 60;
            }
            catch (Exception e1)
            {
                DSUtilLog("[DS ERROR: ERL 8," + RENBELIX.Model.DSToolkit.LineNumber(5221).ToString() + "] - " + e1.Message, GetExceptionInformation(e1).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, false);
                return;
            }

            try
            {
                // settingType is read as type digit, SSL digit, then port; for example, "01587"
                // gives type "0", SSL "1" and port 587. A one-character value uses no SSL and port
                // 25. A two-character value makes the port parse throw. The SSL digit is then
                // already set, but the port stays 0.
                if (settingType.Length > 1)
                {
                    sSmtpEnableSSL = settingType.Substring(1, 1);
                    mEmailCount = Convert.ToInt32(settingType.Substring(2));
                    settingType = settingType.Substring(0, 1);
                }
                else
                {
                    sSmtpEnableSSL = "0"; mEmailCount = 25;
                }
            }
            catch (Exception e2)
            {
                DSUtilLog("[DS ERROR: ERL 9," + RENBELIX.Model.DSToolkit.LineNumber(5252).ToString() + "] - " + e2.Message, GetExceptionInformation(e2).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, false);
            }

            try
            {
                // One message object is reused for every mail, so its To list and Body are reset
                // before each send.
                using (System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage()
                {
                    From = new System.Net.Mail.MailAddress(settingUser, settingDispay, new System.Text.UTF7Encoding(true)),
                    Priority = System.Net.Mail.MailPriority.Normal,
                    IsBodyHtml = false,
                })
                {
                    if (settingType != "0") { settingType = "1"; }
                    msg.Subject = sDSIdentifier2;

                    // mEmailCount holds the port here; the loop below reuses it as the list index.
                    System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient(settingHost, mEmailCount);
                    if (sSmtpEnableSSL == "1")
                    {
                        System.Net.NetworkCredential netCred = new System.Net.NetworkCredential(settingUser, settingPassword, "");
                        client.EnableSsl = true;
                        client.Credentials = netCred;
                        try
                        {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback -= SelfSignedForServerHostEasy;
                        }
                        catch { }
                    }
                    else
                    {
                        client.Credentials = new System.Net.NetworkCredential(settingUser, settingPassword);
                    }
                    string email2s = "";
                    // When gAppFlagNewEntity is 0 or less, the user lists are emptied, so no
                    // per-user mails are sent.
                    if (gAppFlagNewEntity < 1 ) 
                    {
                        DSTokenEmailList.Clear();
                        DSTokenList.Clear();
                        txf2send.Clear();
                    }
                  // For a deletion, the subject and body change, and the lists are emptied so that
                  // only the summary mail can go out.
                  if (gAppFlagNewEntity == 3 || EditClienmodel == 3)
                    {
                        msg.Body = "The " + EntityName + " was successfully deleted.\r\n\r\n";
                        sDSIdentifier2 = "PelvoTor Product Deleted: " + sDSIdentifier;
                        msg.Subject = sDSIdentifier2;
                        DSTokenEmailList.Clear();
                        DSTokenList.Clear();
                        txf2send.Clear();
                    }
                    txf2send.Add("0");

                    for (mEmailCount = 0; mEmailCount < DSTokenEmailList.Count; mEmailCount++)
                    {
                        // Entries without "@" are skipped, and no token line is added for them.
                        if (DSTokenEmailList[mEmailCount].ToString().Contains("@"))
                        {
                            try
                            {
                                // Clears the recipients from the previous pass before adding this
                                // user and the two fixed addresses.
                                msg.To.Clear();
                                msg.To.Add(DSTokenEmailList[mEmailCount].ToString().Trim());
                                msg.To.Add("support@vendor.example");
                                msg.To.Add("sales@vendor.example");
                                // The placeholders take the user's email, the entity identifier
                                // and that user's token, all at the same index.
                                msg.Body = string.Format("Congratulations!\r\n\r\n\r\nYou've been assigned a new PelvoTor ETL+ entity.\r\n\r\n\r\n1. To maintain your PelvoTor ETL+ data extraction process, you'll need the following product and registration information:\r\n- PelvoTor ETL+ download link: https://kb.vendor.example/ds/etl-download-links\r\n- Email: {0}\r\n- Entity ID: {1}\r\n- Token: {2}\r\n\r\nKnowledge base and User Guide: https://kb.vendor.example/ds/etl-user-guide\r\nPelvoTor training: https://kb.vendor.example/ds/training\r\nFor tech support, please email us at support@vendor.example\r\n\r\n2. After PelvoTor ETL+ has been deployed, if applicable, you'll receive another email with instructions to log to your PelvoTor Analytics portal. Stay tuned!\r\n\r\nThank you for your business!\r\n\r\nThe PelvoTor Data Geek Team", DSTokenEmailList[mEmailCount], sDSIdentifier, DSTokenList[mEmailCount]);
                                // Sends when the entity is new, or when this user's stored
                                // password was empty.
                                if (gAppFlagNewEntity == 1 || txf2send[mEmailCount].ToString().Trim() == "1")
                                {
                                    try
                                    {
                                        client.Send(msg);
                                    }
                                    catch (Exception exa)
                                    {
                                        DSUtilLog("[DS ERROR: Snd2390] - Failed to send Notification email" + DSTokenEmailList[mEmailCount].ToString().Trim() + ", the server response was:" + exa.Message, GetExceptionInformation(exa).ToString(), gAppCnstETLProdNam, 1, true, false, true, false);
                                    }
                                }
                                // Collects email and token lines for the summary body, whether or
                                // not this user's mail was sent.
                                if (DSTokenList[mEmailCount].ToString().Trim() != "")
                                {
                                    email2s = email2s + "- Email: " + DSTokenEmailList[mEmailCount].ToString().Trim() + "\r\n- PelvoTor Token: " + DSTokenList[mEmailCount].ToString().Trim() + "\r\n";
                                }
                            }
                            catch (Exception ex)
                            {
                                // Catches errors from building this user's message, such as a
                                // malformed address in To.Add, so the loop goes on to the next
                                // user.
                                DSUtilLog("[DS ERROR: Snd4616] - Failed to send Notification email" + DSTokenEmailList[mEmailCount].ToString().Trim() + ", the server response was:" + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, true, false, true, false);
                            }
                        }
                    }

                    msg.To.Clear();
                    // The owner's address is added only for a new entity or a deletion; the fixed
                    // sales address is always added.
                    if (gAppFlagNewEntity == 1 || EditClienmodel == 3)
                        msg.To.Add(eMail.ToString().Trim());
                    msg.To.Add("sales@vendor.example");
                    msg.Body = "PelvoTor : Message for Resale \r\n \r\nYour " + EntityName + " has been successfully registered!...";
                    // For an update (flag 0), the method returns here, so no summary mail is sent.
                    if (gAppFlagNewEntity == 0)
                    {
                        msg.Body = "The " + EntityName + " was successfully upserted.\r\n\r\n";
                        return;
                    }
                    else if (gAppFlagNewEntity == 3 || EditClienmodel == 3)
                    {
                        msg.Body = "The " + EntityName + " was successfully deleted.\r\n\r\n";
                    }
                    else
                    {
                        msg.Body = "The " + EntityName + " was successfully created.\r\n\r\n";
                    }
                    // Appends the identifier and the email/token lines collected in the loop.
                    msg.Body = msg.Body + "- PelvoTor ID: " + sDSIdentifier + "\r\n" + email2s + "\r\n\r\n";
                    try
                    {
                        // The flag is reset before sending, so a failed send still leaves it at 0.
                        gAppFlagNewEntity = 0;
                        client.Send(msg);
                    }
                    catch (Exception ex)
                    {
                        DSUtilLog("[DS ERROR: Snd2420] - Failed to send Notification email, the server response was:" + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, true, false, true, false);
                    }
                    msg.To.Clear();
                }

            }
            catch (Exception e2)
            {
                // Catches errors from building the message or the SMTP client, for example an
                // invalid sender address.
                DSUtilLog("[DS ERROR: ERL 10," + RENBELIX.Model.DSToolkit.LineNumber(5373).ToString() + "] - " + e2.Message, GetExceptionInformation(e2).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, false);
            }

        }
        
        // Method Metadata  END
    }
}
