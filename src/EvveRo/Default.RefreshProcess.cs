/*
 * Runs one complete refresh against the data warehouse and reports the outcome through logs, files
 * and mail. RefreshProcess first makes sure a warehouse connection string exists and proves it by
 * opening a connection. It then calls RefreshTableAsync and runs a chain of warehouse commands
 * held in shared static fields (DSCNTMkTgSQLCMD, ComandEndRefres, ComandEndLog). Between those
 * commands it reads the run log from the metadata database, masks data source credentials in it,
 * writes it to files, builds optional attachment files from ComandFHTML, calls SendMailRefresh and
 * deletes the working files. ComandResult collects error text across all steps, and
 * gAppCnstFailIPDWarehouse limits most warehouse failure messages to one per run.
 */
using EvveRo.RENBELIX.Model;
using System;
using System.IO;
using SqlClient = System.Data.SqlClient;

namespace EvveRo
{
    internal static partial class Default
    {
        /// <summary>
        /// Takes no arguments and returns nothing; every input and result passes through static
        /// fields of the partial class. The steps run in a fixed order: setup, connection test,
        /// table refresh, start command, log read, log files, end command, attachments and mail,
        /// then the closing log command. Failures in setup, the connection test or opening the
        /// shared connection return early and skip the closing lines at the end. Most later
        /// failures are caught, recorded in ComandResult, and followed by the next step.
        /// </summary>
        public static void RefreshProcess()
        {
            // Joins several info fields with commas; the Replace collapses the gap left by an
            // empty field, e.g. "A, , B" becomes "A, B". Two adjacent empty fields still leave one
            // gap, because matches do not overlap.
            DSUtilLog("             REFRESH START: " + (gAppCnstETLProdNam + ", " + DSinfo_SRVNAME + ", " + DSinfo_DBNAME + ", " + DSinfo_PJTNAME + ", " + GetRunningFrameworkVersion() + ", " + gAppCnstETLVerFull + ".").Replace(", ,", ","), "_", gAppCnstETLProdNam, 0, withSql: false, gAppFlagDebugLevel_on);
            // The DW404 branch below stores a message starting with "||" when the connection test
            // fails and no dialog is shown. While ComandResult still holds such text, the whole
            // refresh is skipped, including the closing log lines.
            if (ComandResult.Contains("||"))
            {
                return;
            }
            try
            {
                if (string.IsNullOrEmpty(vDataWarehouse_ServerName))
                {
                    ActivateDataWarehouse();
                }
                // ActivateDataWarehouse is tried again whenever the connection string is still
                // empty. If the first call already filled the string, this check passes and there
                // is no second call. If the server name was set but the string was empty, this is
                // the only call.
                if (string.IsNullOrEmpty(vDataWarehouse_StringConnect))
                {
                    ActivateDataWarehouse();
                }
                // After both attempts, an empty connection string ends the run with error 6060 in
                // ComandResult; nothing is logged on this path.
                if (string.IsNullOrEmpty(vDataWarehouse_StringConnect))
                {
                    ComandResult = "[DS ERROR: 6060] - Initialization failed, Entity(" + vEntity_Key + ") Indeterminate DataWarehouse!";
                    return;
                }
                // Runs only once a connection string is known. An exception from it lands in the
                // catch below and is reported as the same 6060 initialization failure.
                Installation_Update(1);
            }
            catch (Exception ex2)
            {
                // Any setup exception gets the same text as an empty connection string, but this
                // path also logs the exception details with a notification.
                ComandResult = "[DS ERROR: 6060] - Initialization failed, Entity(" + vEntity_Key + ") Indeterminate DataWarehouse!";
                DSUtilLog(ComandResult, GetExceptionInformation(ex2).ToString(), gAppCnstETLProdNam, 1, withSql: false, gAppFlagDebugLevel_on, gAppCnstCLActive, withNotification: true);
                return;
            }
            try
            {
                DSUtilLog("   Refresh Process [RL " + DSToolkit.LineNumber(7848) + "]", "_", gAppCnstETLProdNam, 0, withSql: false, gAppFlagDebugLevel_on);
                if (!string.IsNullOrEmpty(vDataWarehouse_StringConnect))
                {
                    try
                    {
                        // Opens and closes a short-lived connection only to prove the string and
                        // credentials work before any refresh work starts. The using block
                        // disposes it even if Open throws.
                        using (SqlClient.SqlConnection sqlConnection = new SqlClient.SqlConnection(vDataWarehouse_StringConnect))
                        {
                            sqlConnection.Open();
                            sqlConnection.Close();
                        }
                    }
                    catch (Exception ex3)
                    {
                        EnvrmMKLogBs = string.Empty;
                        // A dialog is shown only when the UI is active, admin control is on and
                        // ArgUICode is empty. Otherwise the failure goes only into ComandResult,
                        // with the "||" prefix checked at the top of this method.
                        if (gAppCnstUIActive && gAppUIAdmCtl && string.IsNullOrEmpty(ArgUICode))
                        {
                            DSUtilLog("Connection to data warehouse failed.Please check the credentials: \r\n" + ex3.Message + "\r\n\r\n[DS ERROR: DW404," + DSToolkit.LineNumber(7860) + "] " + gAppCnstMessIPv4DataWarehouse, GetExceptionInformation(ex3).ToString() + "\r\n" + vDataWarehouse_ServerName, gAppCnstETLProdNam, 1, withSql: false, gAppFlagDebugLevel_on, gAppCnstCLActive, withNotification: true);
                            // The CTDataWarehouse dialog is modal. The method still returns after
                            // it closes, so any changed settings take effect only on a later call.
                            CTDataWarehouse cTDataWarehouse = new CTDataWarehouse();
                            cTDataWarehouse.ShowDialog();
                        }
                        else
                        {
                            ComandResult = "||[DS ERROR: DW404," + DSToolkit.LineNumber(7865) + "] Connection to data warehouse failed.Please check the credentials";
                        }
                        return;
                    }
                }
                else
                {
                    // The setup block already returns on an empty string, so this branch runs only
                    // if the string was emptied in between. The logged detail passes through
                    // MaskConnectionSecret.
                    EnvrmMKLogBs = string.Empty;
                    DSUtilLog("[DS ERROR: DW404," + DSToolkit.LineNumber(7873) + "] " + gAppCnstMessIPv4DataWarehouse, MaskConnectionSecret(vDataWarehouse_StringConnect), gAppCnstETLProdNam, 1, withSql: false, gAppFlagDebugLevel_on, gAppCnstCLActive, withNotification: true);
                    return;
                }
                // The tested string is copied to sDataWarehouse_StringConnect, which every later
                // warehouse connection in this method uses.
                sDataWarehouse_StringConnect = vDataWarehouse_StringConnect;
                try
                {
                    // Only exceptions that escape this call reach the catches below. Cancellation
                    // is logged as 777X and any other error as 777B, both without notification,
                    // and the run continues either way.
                    RefreshTableAsync();
                }
                catch (OperationCanceledException ex4)
                {
                    DSUtilLog("[DS ERROR: 777X] - " + ex4.Message, GetExceptionInformation(ex4).ToString(), gAppCnstETLProdNam, 1, withSql: false, gAppFlagDebugLevel_on, gAppCnstCLActive, withNotification: false);
                }
                catch (Exception ex5)
                {
                    DSUtilLog("[DS ERROR: 777B] - " + ex5.Message, GetExceptionInformation(ex5).ToString(), gAppCnstETLProdNam, 1, withSql: false, gAppFlagDebugLevel_on, gAppCnstCLActive, withNotification: false);
                }
                // Reached whether the table refresh succeeded or threw, because both catches fall
                // through to here.
                ReleaseAccess_Allowed("");
                try
                {
                    // This connection and command are kept in static fields and reused for the
                    // start, end and closing log commands below. CommandTimeout is in seconds, so
                    // 1800 allows 30 minutes.
                    sDataWarehouse_SqlConnection = new SqlClient.SqlConnection(sDataWarehouse_StringConnect);
                    sDataWarehouse_SqlConnection.Open();
                    sDataWarehouse_SqlCommand = new SqlClient.SqlCommand(DSCNTMkTgSQLCMD, sDataWarehouse_SqlConnection);
                    sDataWarehouse_SqlCommand.CommandTimeout = 1800;
                }
                catch (Exception)
                {
                    // On an open failure, the message is appended to ComandResult and logged only
                    // if the failure flag is not yet set. Either way the method returns, which
                    // skips the log and mail steps.
                    if (!gAppCnstFailIPDWarehouse)
                    {
                        string str = ComandResult;
                        ComandResult = str + "[DS ERROR : 8803a] - " + gAppCnstMessIPv4DataWarehouse + "\r\n";
                        DSUtilLog(ComandResult, "_", gAppCnstETLProdNam, 1, withSql: false, gAppFlagDebugLevel_on, gAppCnstCLActive, withNotification: false);
                        gAppCnstFailIPDWarehouse = true;
                    }
                    return;
                }
                // The start command runs only when DSCNTMkTgSQLCMD is not empty.
                // DataWarehouse_Execute returns false on failure and leaves its text in
                // ExecDW_Result.
                if (sDataWarehouse_SqlCommand.CommandText != "" && !DataWarehouse_Execute(sDataWarehouse_SqlCommand, DSToolkit.LineNumber(7915), 1600))
                {
                    ComandResult += ExecDW_Result;
                    // Failure text containing both "definition" and "column", in any case, is
                    // treated as a table construct failure. Each line break followed by "T" gets a
                    // prefix and a support line is appended. Clearing CommandText matters at the
                    // end-refresh step: if ComandEndRefres is empty, the same command would
                    // otherwise run there a second time.
                    if (ComandResult.ToLower().Contains("definition") && ComandResult.ToLower().Contains("column"))
                    {
                        ComandResult = ComandResult.Replace("\r\nT", "\r\nConstruct failure on table in data warehouse. T") + "Contact support@vendor.example for assistance.";
                        DSUtilLog(ComandResult, "_", gAppCnstETLProdNam, 1, withSql: false, gAppFlagDebugLevel_on, true, withNotification: false);
                        sDataWarehouse_SqlCommand.CommandText = string.Empty;
                    }
                    else if (!gAppCnstFailIPDWarehouse)
                    {
                        // Any other failure replaces ComandResult, rather than extending it, with
                        // error 0901, the first time the failure flag is set.
                        ComandResult = "[DS ERROR : 0901] " + gAppCnstMessIPv4DataWarehouse + "\r\n";
                        DSUtilLog(ComandResult, "_", gAppCnstETLProdNam, 1, withSql: false, gAppFlagDebugLevel_on, true, withNotification: false);
                        gAppCnstFailIPDWarehouse = true;
                    }
                }
                DSUtilLog("      Writing log", "_", gAppCnstETLProdNam, 0, withSql: false, gAppFlagDebugLevel_on);
                // DSinfo_LogDeta serves as a buffer twice: first for the run log text here, later
                // for the attachment text.
                DSinfo_LogDeta = string.Empty;
                try
                {
                    // ComandLoadLg runs against the metadata database, not the warehouse. The
                    // first column of each row becomes one line of the log.
                    if (ComandLoadLg != "")
                    {
                        using (SqlClient.SqlConnection sqlConnection2 = new SqlClient.SqlConnection(sMetaDataSystem_StringConnect))
                        {
                            try
                            {
                                sqlConnection2.Open();
                                // A successful open clears the metadata failure flag.
                                gAppCnstFailIPv4Metadata = false;
                                SqlClient.SqlCommand sqlCommand = new SqlClient.SqlCommand(ComandLoadLg, sqlConnection2);
                                sqlCommand.CommandTimeout = 1800;
                                SqlClient.SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
                                while (sqlDataReader.Read())
                                {
                                    DSinfo_LogDeta = DSinfo_LogDeta + sqlDataReader.GetValue(0) + "\r\n";
                                }
                                sqlDataReader.Close();
                            }
                            catch (Exception)
                            {
                                // A failed query here and a failure creating the connection (outer
                                // catch) give the same 0902 text, and only if no warehouse failure
                                // is flagged yet. The message replaces ComandResult and sets the
                                // warehouse flag, so later warehouse messages that check the flag
                                // are suppressed.
                                if (!gAppCnstFailIPDWarehouse)
                                {
                                    ComandResult = "[DS ERROR : 0902] ETL+ cloud log conflict. Two or more ETL+ are running the same Refresh Schedule at the same time. The data refresh might be ok. \r\n";
                                    gAppCnstFailIPDWarehouse = true;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    if (!gAppCnstFailIPDWarehouse)
                    {
                        ComandResult = "[DS ERROR : 0902] ETL+ cloud log conflict. Two or more ETL+ are running the same Refresh Schedule at the same time. The data refresh might be ok. \r\n";
                        gAppCnstFailIPDWarehouse = true;
                    }
                }
                try
                {
                    if (DSinfo_LogDeta != "")
                    {
                        // Masking uses the credentials of the current warehouse data source. With
                        // no data source, the log is written unmasked.
                        DSDatasource dSDatasource = DSToolkit.CurrentDataSourceDW();
                        if (dSDatasource != null)
                        {
                            string text = dSDatasource.vDataSource_Password?.Trim();
                            string text2 = dSDatasource.vDataSource_Username?.Trim();
                            // Strips "[RL 0]" tags and turns ".0]" into "]", so "[RL 12.0]"
                            // becomes "[RL 12]".
                            DSinfo_LogDeta = DSinfo_LogDeta.Replace("[RL 0]", "").Replace(".0]", "]");
                            // Masking happens only when a non-empty password is set and the log
                            // contains either the password or the username. With password "p1" and
                            // username "u1", the line "login u1 p1" becomes "login ***** *****".
                            if (!string.IsNullOrEmpty(text) && (DSinfo_LogDeta.Contains(text) || (text2 != null && DSinfo_LogDeta.Contains(text2))))
                            {
                                // The username is replaced only when it is non-empty, because
                                // String.Replace throws on an empty search value.
                                if (text2 != null && text2.Length > 0)
                                {
                                    DSinfo_LogDeta = DSinfo_LogDeta.Replace(text, "*****").Replace(text2, "*****");
                                }
                                else
                                {
                                    DSinfo_LogDeta = DSinfo_LogDeta.Replace(text, "*****");
                                }
                                // These four replacements put fixed text in place of the mask
                                // where it lands in known patterns: right after "@", before " IP"
                                // or " E", or between commas.
                                DSinfo_LogDeta = DSinfo_LogDeta.Replace("@*****.", "@pelvotor.");
                                DSinfo_LogDeta = DSinfo_LogDeta.Replace("***** IP", "PelvoTor IP");
                                DSinfo_LogDeta = DSinfo_LogDeta.Replace("***** E", "PelvoTor E");
                                DSinfo_LogDeta = DSinfo_LogDeta.Replace(", *****,", ", PelvoTor,");
                            }
                        }
                        string str;
                        // Each stream is emptied after opening, so no text from an older file
                        // remains. Both files receive the same masked log.
                        using (FileStream textWriterStream = new FileStream(FileNmAttLOT, FileMode.OpenOrCreate))
                        {
                            textWriterStream.SetLength(0);
                            using (StreamWriter streamWriter = new StreamWriter(textWriterStream))
                            {
                                str = DSinfo_LogDeta;
                                streamWriter.WriteLine(str);
                                streamWriter.Close();
                            }
                        }
                        using (FileStream textWriterStream2 = new FileStream(FileNmSendLg, FileMode.OpenOrCreate))
                        {
                            textWriterStream2.SetLength(0);
                            using (StreamWriter streamWriter2 = new StreamWriter(textWriterStream2))
                            {
                                str = DSinfo_LogDeta;
                                streamWriter2.WriteLine(str);
                                streamWriter2.Close();
                            }
                        }
                        // Only FileNmSendLg is marked hidden. Assigning Attributes replaces every
                        // other attribute with Hidden alone.
                        FileInfo fileInfo = new FileInfo(FileNmSendLg);
                        fileInfo.Attributes = FileAttributes.Hidden;
                        // EditLog is set to 1 only after a non-empty log has been written to both
                        // files. A failure anywhere in this block leaves EditLog unchanged and
                        // adds 0314A to ComandResult.
                        DSlogNow(DSinfo_LogDeta);
                        EditLog = 1;
                    }
                }
                catch (Exception ex9)
                {
                    DSUtilLog("[DS ERROR : 0314A] - Log Generation Failed.", GetExceptionInformation(ex9).ToString(), gAppCnstETLProdNam, 1, withSql: false, gAppFlagDebugLevel_on, gAppCnstCLActive, withNotification: false);
                    ComandResult = ComandResult + "[DS ERROR : 0314A." + DSToolkit.LineNumber(8023) + "] Log Generation Failed." + ex9.Message + "\r\n";
                }
                // When ComandEndRefres is set, it replaces the command text. When it is empty,
                // whatever remains in CommandText runs again: the start command, unless the
                // construct-failure branch cleared it.
                if (ComandEndRefres != "")
                {
                    sDataWarehouse_SqlCommand.CommandText = ComandEndRefres;
                }
                // Failure follows the same pattern as the start command. ExecDW_Result is
                // appended, then replaced by 0903 if this is the first flagged failure.
                if (sDataWarehouse_SqlCommand.CommandText != "" && !DataWarehouse_Execute(sDataWarehouse_SqlCommand, DSToolkit.LineNumber(8030), 1600))
                {
                    ComandResult += ExecDW_Result;
                    if (!gAppCnstFailIPDWarehouse)
                    {
                        ComandResult = "[DS ERROR : 0903] " + gAppCnstMessIPv4DataWarehouse + "\r\n";
                        DSUtilLog(ComandResult, "_", gAppCnstETLProdNam, 1, withSql: false, gAppFlagDebugLevel_on, true, withNotification: false);
                        gAppCnstFailIPDWarehouse = true;
                    }
                }
                if (gAppFlagDebugLevel_on && ComandResult != "")
                {
                    DSDebugMode(ComandResult);
                }
                try
                {
                    try
                    {
                        // Attachment files left over from an earlier run are removed first, so a
                        // leftover file is not attached when this run produces no rows for it.
                        // Delete errors are ignored.
                        if (File.Exists(FileNmAttSHT))
                        {
                            File.Delete(FileNmAttSHT);
                        }
                        if (File.Exists(FileNmAttSCS))
                        {
                            File.Delete(FileNmAttSCS);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // Attachment files are built only when vEntity_EmailNotificationType is below
                    // 2 and ComandFHTML holds a query.
                    if (vEntity_EmailNotificationType < 2 && ComandFHTML != "")
                    {
                        try
                        {
                            using (SqlClient.SqlConnection sqlConnection3 = new SqlClient.SqlConnection(sDataWarehouse_StringConnect))
                            {
                                try
                                {
                                    // If the open fails, the error is recorded once and execution
                                    // continues. ExecuteReader then throws, and that exception is
                                    // caught as 0904b.
                                    sqlConnection3.Open();
                                }
                                catch (Exception)
                                {
                                    if (!gAppCnstFailIPDWarehouse)
                                    {
                                        DSUtilLog("[DS ERROR : 0904] - " + gAppCnstMessIPv4DataWarehouse, "_", gAppCnstETLProdNam, 1, withSql: false, gAppFlagDebugLevel_on);
                                        ComandResult = ComandResult + "[DS ERROR : 0904] " + gAppCnstMessIPv4DataWarehouse + "\r\n";
                                        gAppCnstFailIPDWarehouse = true;
                                    }
                                }
                                DSinfo_LogDeta = string.Empty;
                                SqlClient.SqlCommand sqlCommand2 = new SqlClient.SqlCommand(ComandFHTML, sqlConnection3);
                                sqlCommand2.CommandTimeout = 1800;
                                SqlClient.SqlDataReader sqlDataReader2 = sqlCommand2.ExecuteReader();
                                // Rows are split by their first column: "1" appends to
                                // DSinfo_LogDeta (written to FileNmAttSHT) and "2" appends to
                                // DSinfo_LogDetb (written to FileNmAttSCS). Any other value is
                                // skipped. For rows (1,"a"), (2,"b"), (1,"c"), the first buffer
                                // gets "a\r\nc\r\n" and the second gets "b\r\n".
                                while (sqlDataReader2.Read())
                                {
                                    if (sqlDataReader2.GetValue(0).ToString() == "1")
                                    {
                                        DSinfo_LogDeta = DSinfo_LogDeta + sqlDataReader2.GetValue(1) + "\r\n";
                                    }
                                    if (sqlDataReader2.GetValue(0).ToString() == "2")
                                    {
                                        DSinfo_LogDetb = DSinfo_LogDetb + sqlDataReader2.GetValue(1) + "\r\n";
                                    }
                                }
                                // Each attachment file is written only if its text is non-empty,
                                // and is then marked hidden in the same way as the send log.
                                if (DSinfo_LogDeta != "")
                                {
                                    using (FileStream textWriterStream3 = new FileStream(FileNmAttSHT, FileMode.OpenOrCreate))
                                    {
                                        textWriterStream3.SetLength(0);
                                        using (StreamWriter streamWriter3 = new StreamWriter(textWriterStream3))
                                        {
                                            string str = DSinfo_LogDeta;
                                            streamWriter3.WriteLine(str);
                                        }
                                    }
                                    FileInfo fileInfo2 = new FileInfo(FileNmAttSHT);
                                    fileInfo2.Attributes = FileAttributes.Hidden;
                                }
                                if (DSinfo_LogDetb != "")
                                {
                                    using (FileStream textWriterStream4 = new FileStream(FileNmAttSCS, FileMode.OpenOrCreate))
                                    {
                                        textWriterStream4.SetLength(0);
                                        using (StreamWriter streamWriter4 = new StreamWriter(textWriterStream4))
                                        {
                                            string str = DSinfo_LogDetb;
                                            streamWriter4.WriteLine(str);
                                        }
                                    }
                                    FileInfo fileInfo3 = new FileInfo(FileNmAttSCS);
                                    fileInfo3.Attributes = FileAttributes.Hidden;
                                }
                            }
                        }
                        catch (Exception ex11)
                        {
                            // The 0904b message is logged and appended only when the failure flag
                            // is not set. This path does not set the flag itself.
                            if (!gAppCnstFailIPDWarehouse)
                            {
                                DSUtilLog("[DS ERROR : 0904b," + DSToolkit.LineNumber(8118) + "] - " + gAppCnstMessIPv4DataWarehouse + "," + ex11.Message, GetExceptionInformation(ex11).ToString(), gAppCnstETLProdNam, 1, withSql: false, gAppFlagDebugLevel_on);
                                ComandResult = ComandResult + "[DS ERROR : 0904b," + DSToolkit.LineNumber(8119) + "] " + gAppCnstMessIPv4DataWarehouse + "\r\n";
                            }
                        }
                    }
                    try
                    {
                        // Mail is sent before the six working files are deleted. If
                        // SendMailRefresh or any delete throws, the remaining deletes are skipped
                        // and the error is only logged.
                        SendMailRefresh();
                        if (File.Exists(FileNmAttLGO))
                        {
                            File.Delete(FileNmAttLGO);
                        }
                        if (File.Exists(FileNmAttLOT))
                        {
                            File.Delete(FileNmAttLOT);
                        }
                        if (File.Exists(FileNmSendLg))
                        {
                            File.Delete(FileNmSendLg);
                        }
                        if (File.Exists(FileNmResult))
                        {
                            File.Delete(FileNmResult);
                        }
                        if (File.Exists(FileNmAttSHT))
                        {
                            File.Delete(FileNmAttSHT);
                        }
                        if (File.Exists(FileNmAttSCS))
                        {
                            File.Delete(FileNmAttSCS);
                        }
                    }
                    catch (Exception ex12)
                    {
                        DSUtilLog("[DS ERROR: ERL 24," + DSToolkit.LineNumber(8138) + "] - " + ex12.Message, GetExceptionInformation(ex12).ToString(), gAppCnstETLProdNam, 1, withSql: false, gAppFlagDebugLevel_on);
                    }
                    // Unlike the earlier commands, the closing log command runs without first
                    // checking for empty text. Its failure writes 0905 but does not set the
                    // failure flag.
                    sDataWarehouse_SqlCommand.CommandText = ComandEndLog;
                    if (!DataWarehouse_Execute(sDataWarehouse_SqlCommand, DSToolkit.LineNumber(8144), 1600))
                    {
                        ComandResult += ExecDW_Result;
                        if (!gAppCnstFailIPDWarehouse)
                        {
                            ComandResult = "[DS ERROR : 0905] " + gAppCnstMessIPv4DataWarehouse + "\r\n";
                            DSUtilLog(ComandResult, "_", gAppCnstETLProdNam, 1, withSql: false, gAppFlagDebugLevel_on, true, withNotification: false);
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception escaping this block, including one from the closing log
                    // command, appends 0906 to ComandResult.
                    ComandResult = ComandResult + "[DS ERROR : 0906." + DSToolkit.LineNumber(8157) + "] It was not possible to write the Log of this refresh in ETL+.";
                }
            }
            catch (Exception ex13)
            {
                // Catches whatever escapes the inner handlers. It logs 8803 with a notification
                // but leaves ComandResult unchanged.
                DSUtilLog("Refresh Process[DS ERROR: 8803] \r\n" + ex13.Message, GetExceptionInformation(ex13).ToString(), gAppCnstETLProdNam, 1, withSql: false, gAppFlagDebugLevel_on, gAppCnstCLActive, withNotification: true);
                if (gAppFlagDebugLevel_on)
                {
                    DSDebugMode("Refresh Process [DS ERROR : 8803] \r\n" + ex13.Message);
                }
            }
            // Only paths that did not return early reach this point; here DSTskbrLGMode is reset
            // to -1.
            DSTskbrLGMode = -1;
            if (gAppFlagDebugLevel_on)
            {
                DSDebugMode("   End  [RL " + DSToolkit.LineNumber(8166) + "]");
            }
            if (gAppFlagDebugLevel_on && ComandResult != "")
            {
                DSDebugMode(ComandResult);
            }
            DSUtilLog("   End  [RL " + DSToolkit.LineNumber(8168) + "]", "_", gAppCnstETLProdNam, 0, withSql: false, gAppFlagDebugLevel_on);
            // The final log entry carries the collected ComandResult. Its last argument is true
            // only when debug is on and there is text to report.
            DSUtilLog(ComandResult, "_", gAppCnstETLProdNam, 0, withSql: false, gAppFlagDebugLevel_on && ComandResult != "");
        }
    }
}
