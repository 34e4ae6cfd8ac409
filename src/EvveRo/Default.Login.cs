/*
 * Contains the login-time helpers for the ETL client: checking a user against the metadata SQL
 * Server, fetching a helper installer, preparing per-site output file names, configuring a data
 * source through its editor dialog, and reporting the runtime version. They share static state
 * kept on the partial Default class. The user is checked first (Valid_UserNow or Valid_UserNow2),
 * which sets DSinfoNewUser, savepvUser_UserToken and vUser_Key and then calls Download_LICENSE.
 * gAppCnstFailIPv4Metadata acts as a latch so a lost metadata connection is logged only once until
 * something clears it. GetFilenames rebuilds every output path and clears old output before a run,
 * and ConfigDTSource writes a description back into the dicDataSource entry that its dialog
 * edited.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceProcess;
using System.Net.Security;

namespace EvveRo
{
    internal static partial class Default
    {
        /// <summary>
        /// Downloads the installer into PathDirectoryWork, runs it elevated and then deletes it
        /// again. Returns false only when the delete-download step throws (for example a failed
        /// DownloadFile); a failed launch or a non-zero exit code is only logged or recorded, and
        /// the method still returns true.
        /// </summary>
        public static bool Download_PelvoTorIP()
        {
            try
            {
                // The leading backslash is needed because PathDirectoryWork is joined by plain
                // concatenation; GetFilenames is what adds a trailing backslash to it.
                string NmfileExb = "\\PelvoTor IP.exe";
                try
                {
                    // Any old copy is removed so a fresh download replaces it. If the delete
                    // fails, the error is swallowed, the file still exists, the download below is
                    // skipped and the old copy is the one that gets run.
                    if (File.Exists(PathDirectoryWork + NmfileExb))
                    {
                        File.Delete(PathDirectoryWork + NmfileExb);
                    }
                }
                catch { }    if (!File.Exists(PathDirectoryWork + NmfileExb))
                {
                    // FthrDownload stays false while the download runs and becomes true only when
                    // DownloadFile returns without throwing. On a failure the outer catch logs and
                    // returns false with the flag still false.
                    FthrDownload = false;
                    using (WebClient webDflt = new WebClient())
                    {
                        try
                        {
                            // These ServicePointManager settings are process-wide, so they also
                            // apply to any other request made in the process while this download
                            // runs.
                            ServicePointManager.Expect100Continue = true;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
                            // SelfSignedForServerHost is added just for this download and removed
                            // in the finally block, so it is detached whether DownloadFile
                            // succeeds or throws.
                            ServicePointManager.ServerCertificateValidationCallback += SelfSignedForServerHost;

                            // FileDowDSWIP must be an absolute URI; otherwise the Uri constructor
                            // throws and the outer catch returns false.
                            Uri _url = new Uri(FileDowDSWIP);
                            webDflt.DownloadFile(_url, PathDirectoryWork + NmfileExb);
                        }
                        finally
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= SelfSignedForServerHost;
                        }
                        FthrDownload = true;
                    }
                }

                try
                {
                    System.Diagnostics.Process cmd = new System.Diagnostics.Process();

                    // UseShellExecute must be true for the "runas" verb to take effect, so Windows
                    // shows an elevation prompt before the installer starts; "/quiet" is passed to
                    // the installer unchanged.
                    cmd.StartInfo = new System.Diagnostics.ProcessStartInfo

                    {
                        UseShellExecute = true,

                        FileName = PathDirectoryWork + NmfileExb,
                        CreateNoWindow = true,
                        Verb = "runas",
                        Arguments = @"/quiet"
                    };

                    cmd.Start();
                    // Blocks the calling thread until the installer exits, so the ExitCode read
                    // next is final.
                    cmd.WaitForExit();                    
                    // An exit code of 1 clears the metadata-failure latch, so the next failed
                    // metadata connection in Valid_UserNow or Valid_UserNow2 is logged again.
                    if (cmd.ExitCode == 1)
                    { gAppCnstFailIPv4Metadata = false; }
                    cmd.Close();
                }
                catch (Exception ex)
                {
                    // A launch failure, such as a refused elevation prompt, is logged here and
                    // does not change the method's true result.
                    DSUtilLog(ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                }                
                try
                {
                    // The installer is removed after every attempt. A failed delete is ignored,
                    // and the next call tries to delete it again before downloading.
                    if (File.Exists(PathDirectoryWork + NmfileExb)) { File.Delete(PathDirectoryWork + NmfileExb); }
                }
                catch (Exception) { }
            }
            catch (Exception ex)
            {
                DSUtilLog("[DS ERROR: ERL 22," + RENBELIX.Model.DSToolkit.LineNumber(6890) + "] - " + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, false);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Logs a user in by name and password. The trimmed password is encrypted with
        /// RENBELIXCrypto and matched against the stored UserPasswordE of an enabled user row.
        /// </summary>
        public static void Valid_UserNow2()
        {
            try
            {
                // DSinfoNewUser and vUser_Key are reset before any database work, so a caller sees
                // false and "-1" unless a matching row is read.
                DSinfoNewUser = false;
                using (SqlConnection sConn = new SqlConnection(sMetaDataSystem_StringConnect))
                {
                    try
                    {
                        sConn.Open();
                        // A successful open clears the latch. The catch below logs only when the
                        // latch is clear and then sets it, so repeated failures produce one log
                        // entry until a success or an installer exit code of 1 clears it.
                        gAppCnstFailIPv4Metadata = false;
                    }
                    catch (Exception ex)
                    {
                        if (!gAppCnstFailIPv4Metadata)
                        {
                            DSUtilLog("[DS ERROR: N400V]" + gAppCnstMessIPv4Metadata + "\r\n" + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                            gAppCnstFailIPv4Metadata = true;
                        }
                        // Returning here skips Download_LICENSE, because the license step runs
                        // only after a connection that did not throw.
                        return;
                    }

                    // The password is encrypted on the client, so the query compares ciphertext
                    // with ciphertext; this depends on encrypt producing the same output for the
                    // same input on every call.
                    RENBELIX.RENBELIXCrypto crp = new RENBELIX.RENBELIXCrypto(); string sUserPWE = crp.encrypt(savepvUser_UserPassword.ToString().Trim());
                    string sSQL = @"
                        SELECT top 1 [User].UserToken,[User].User_Key FROM [User] 
                                WHERE [Enabled] = 1 and UserName = @UserName and [UserPasswordE] = @UserPasswordE";
                    // The entity name and id collections are emptied on every login attempt, even
                    // when no user row is found.
                    savepEdit_Entity_Name_Entity.Clear(); savepEntity_EntityID.Clear();

                    SqlCommand sCmd = new SqlCommand(sSQL, sConn);
                    sCmd.Parameters.AddWithValue("@UserName", savepvUser_UserName.ToString().Trim());
                    // The null check sends an empty string instead of a null parameter value when
                    // encrypt returns null.
                    sCmd.Parameters.AddWithValue("@UserPasswordE", (object)sUserPWE ?? string.Empty);
                    // A CommandTimeout of 0 lets the query wait with no limit. vUser_Key is set to
                    // "-1" as the "no user found" marker before the read.
                    sCmd.CommandTimeout = 0; vUser_Key = "-1";
                    SqlDataReader sReader = sCmd.ExecuteReader();
                    // The loop body runs at most once: TOP 1 plus the break take only the first
                    // row. Column 0 becomes the token and column 1 becomes the user key.
                    while (sReader.Read())
                    {
                        savepvUser_UserToken = sReader.GetValue(0).ToString().Trim();
                        DSinfoNewUser = true; vUser_Key = sReader.GetValue(1).ToString().Trim();
                        break;
                    }
                    sReader.Close();
                }
            }
            catch (Exception ex)
            {
                DSUtilLog("[DS ERROR: ERL 23,] - " + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, false); return;
            }
            // Download_LICENSE runs whenever the query completed, even if no row matched; callers
            // tell the cases apart by DSinfoNewUser and vUser_Key.
            Download_LICENSE();
            return;
        }
        /// <summary>
        /// Logs in by user name alone. A user qualifies only when UserPasswordE is null, UserType
        /// is below 80 and the user is linked through EntityUser to at least one enabled Entity.
        /// The name comes from RLSTSiteUserN instead of savepvUser_UserName.
        /// </summary>
        public static void Valid_UserNow()
        {
            try
            {
                DSinfoNewUser = false;
                using (SqlConnection sConn = new SqlConnection(sMetaDataSystem_StringConnect))
                {
                    try
                    {
                        sConn.Open();
                        gAppCnstFailIPv4Metadata = false;
                    }
                    catch (Exception ex)
                    {
                        if (!gAppCnstFailIPv4Metadata)
                        {
                            DSUtilLog("[DS ERROR: N400V]" + gAppCnstMessIPv4Metadata + "\r\n" + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                            gAppCnstFailIPv4Metadata = true;
                        }
                        return;
                    }
                    
                    // Both halves of the UNION select the same columns under the same conditions,
                    // one by a join and one by EXISTS. UNION removes duplicate rows, and the
                    // reader below keeps only the first row.
                    string sSQL = @"
                            SELECT top 1 [User].UserToken,[User].User_Key  FROM [User] INNER JOIN EntityUser ON [User].User_Key = EntityUser.User_Key 
                                         INNER JOIN Entity ON EntityUser.EntityID = Entity.EntityID WHERE Entity.Enabled = 1 and [User].UserType < 80 and 
                                                    [User].UserName = @UserName and [User].UserPasswordE is null
                            Union
						    SELECT top 1 [User].UserToken,[User].User_Key  FROM [User]  WHERE  
                                                    [User].UserName = @UserName and [User].UserPasswordE is null and [User].UserType < 80 and 
                                                    EXISTS (SELECT 1 FROM EntityUser INNER JOIN Entity ON EntityUser.EntityID = Entity.EntityID 
                                                            WHERE EntityUser.User_Key = [User].User_Key and Entity.Enabled = 1)";

                    savepEdit_Entity_Name_Entity.Clear(); savepEntity_EntityID.Clear();

                    SqlCommand sCmd = new SqlCommand(sSQL, sConn);
                    // Only @UserName is bound, because this query matches rows whose stored
                    // password is null.
                    sCmd.Parameters.AddWithValue("@UserName", RLSTSiteUserN.ToString().Trim());
                    // vUser_Key stays "-1" and DSinfoNewUser stays false when no row comes back.
                    // Download_LICENSE at the end still runs in that case.
                    sCmd.CommandTimeout = 0; vUser_Key = "-1";
                    SqlDataReader sReader = sCmd.ExecuteReader();
                    while (sReader.Read())
                    {
                        savepvUser_UserToken = sReader.GetValue(0).ToString().Trim();
                        vUser_Key = sReader.GetValue(1).ToString().Trim();
                        DSinfoNewUser = true;
                        break;
                    }
                    sReader.Close();
                }
            }
            catch (Exception ex)
            {
                DSUtilLog("[DS ERROR: ERL 24,] - " + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, false); return;
            }
            Download_LICENSE();
            return;
        }
        /// <summary>
        /// Builds every output, log and summary file path for one client site and clears leftover
        /// output from PathDirectoryUAPP. Deletion can fail while another process holds a file, so
        /// the whole body is retried with a 3-second wait.
        /// </summary>
        private static void GetFilenames(string F_ClientSite = "")
        {
            // Without a batch id the site name is "ETL Environment"; with one it is
            // DSinfo_ClientSite, the batch id and Entity_Instance joined by underscores.
            if (string.IsNullOrEmpty(F_ClientSite))
            { F_ClientSite = string.IsNullOrEmpty(DSCNTStpBatch) ? "ETL Environment" : DSinfo_ClientSite + "_" + DSCNTStpBatch.ToString().Trim() + "_" + Entity_Instance.ToString().Trim(); }
            // Prepends a space so names read "attachment ETL Environment.txt" rather than
            // "attachmentETL Environment.txt". TrimEnd leaves a blank site name as an empty
            // string, so "attachment.txt" is built instead.
            F_ClientSite = (" " + F_ClientSite).TrimEnd();

            // Every path below is built by concatenation, so both directories must end with a
            // backslash.
            if (!PathDirectoryWork.EndsWith("\\")) { PathDirectoryWork += "\\"; }
            if (!PathDirectoryUAPP.EndsWith("\\")) { PathDirectoryUAPP += "\\"; }

            // Execute 10 times to get avoid a possible Lock
            for (int iLockTin = 0; iLockTin < 10; iLockTin++)
            {
                int iErrLine;
                try
                {
                    // The first set of names points into PathDirectoryWork. Only the shortcut and
                    // the two Refresh Summary files are deleted there before the names are rebuilt
                    // for PathDirectoryUAPP.
                    FileNmCTLINK = Application.ExecutablePath.Replace(".exe", "_" + F_ClientSite.Trim() + ".ink");
                    FileNmAttTxt = PathDirectoryWork + "attachment" + F_ClientSite + ".txt";
                    FileNmAttCSV = PathDirectoryWork + "attachment" + F_ClientSite + ".csv";
                    FileNmAttHTM = PathDirectoryWork + "attachment" + F_ClientSite + ".html";
                    FileNmAttSCS = PathDirectoryWork + "Refresh Summary" + F_ClientSite + ".csv";
                    FileNmAttSHT = PathDirectoryWork + "Refresh Summary" + F_ClientSite + ".html";
                    FileNmAttLOT = PathDirectoryWork + "Log output" + F_ClientSite + ".txt";
                    FileNmAttLOG = PathDirectoryWork + "Log" + F_ClientSite + ".txt";
                    FileNmAttLGO = PathDirectoryWork + "Log geral" + F_ClientSite + ".txt";
                    FileNmResult = PathDirectoryWork + "Result" + F_ClientSite + ".dat";
                    FileNmSendLg = PathDirectoryWork + "SendLog" + F_ClientSite + ".txt";
                    FileTClAbout = PathDirectoryWork + "About.txt";
                    FileTCIAgree = PathDirectoryWork + "EULA.txt";

                    try
                    {
                        if (File.Exists(FileNmCTLINK))
                        {
                            File.Delete(FileNmCTLINK);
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
                    catch (Exception EtExt)
                    {
                        // On passes 0 to 7 a failed delete waits 3 seconds and restarts the loop.
                        // On pass 8 it logs and stops, so the body runs at most nine times.
                        if (iLockTin < 8)
                        {
                            System.Threading.Thread.Sleep(3000); continue;
                        }
                        iErrLine = RENBELIX.Model.DSToolkit.LineNumber(7047);
                        DSUtilLog("[DS ERROR: ERL 26," + iErrLine + "] - " + EtExt.Message, GetExceptionInformation(EtExt).ToString(), gAppCnstETLProdNam, 0, false, gAppFlagDebugFilelog_on, false, false);
                        break;
                    }

                    // This rebuild uses F_ClientSite untrimmed, so the shortcut becomes "<exe>_
                    // ETL Environment.ink" with the space kept. Replacing PathDirectoryWork with
                    // PathDirectoryUAPP changes the path only when the executable sits under the
                    // work directory.
                    FileNmCTLINK = Application.ExecutablePath.Replace(".exe", "_" + F_ClientSite + ".ink").Replace(PathDirectoryWork, PathDirectoryUAPP);
                    FileNmAttTxt = PathDirectoryUAPP + "attachment" + F_ClientSite + ".txt";
                    FileNmAttCSV = PathDirectoryUAPP + "attachment" + F_ClientSite + ".csv";
                    FileNmAttHTM = PathDirectoryUAPP + "attachment" + F_ClientSite + ".html";
                    FileNmAttSCS = PathDirectoryUAPP + "Refresh Summary" + F_ClientSite + ".csv";
                    FileNmAttSHT = PathDirectoryUAPP + "Refresh Summary" + F_ClientSite + ".html";
                    // Both log files stay under PathDirectoryWork, and FileNmAttLOT is not
                    // reassigned here, so it keeps its work-directory path.
                    FileNmAttLOG = PathDirectoryWork + "Log" + F_ClientSite + ".txt";
                    FileNmAttLGO = PathDirectoryWork + "Log geral" + F_ClientSite + ".txt";
                    FileNmResult = PathDirectoryUAPP + "Result" + F_ClientSite + ".dat";
                    FileNmSendLg = PathDirectoryUAPP + "SendLog" + F_ClientSite + ".txt";
                    FileTClAbout = PathDirectoryUAPP + "About.txt";
                    FileTCIAgree = PathDirectoryUAPP + "EULA.txt";
                    // Every .txt, .dat, .html, .csv and .ink file in PathDirectoryUAPP is deleted,
                    // not only the current site's. Each extension has its own silent catch, so the
                    // first failure stops only that extension's loop. If GetFiles itself throws,
                    // for example because the directory is missing, control goes to the outer
                    // catch and its retry.
                    string[] vetArrStr = Directory.GetFiles(PathDirectoryUAPP, "*.txt");
                    try
                    {
                        foreach (string vEm in vetArrStr)
                        {
                            if (File.Exists(vEm))
                            {
                                File.Delete(vEm);
                            }
                        }
                    }
                    catch
                    { }
                    vetArrStr = Directory.GetFiles(PathDirectoryUAPP, "*.dat");
                    try
                    {
                        foreach (string vEm in vetArrStr)
                        {
                            if (File.Exists(vEm))
                            {
                                File.Delete(vEm);
                            }
                        }
                    }
                    catch
                    { }
                    vetArrStr = Directory.GetFiles(PathDirectoryUAPP, "*.html");
                    try
                    {
                        foreach (string vEm in vetArrStr)
                        {
                            if (File.Exists(vEm))
                            {
                                File.Delete(vEm);
                            }
                        }
                    }
                    catch { }
                    vetArrStr = Directory.GetFiles(PathDirectoryUAPP, "*.csv");
                    try
                    {
                        foreach (string vEm in vetArrStr)
                        {
                            if (File.Exists(vEm))
                            {
                                File.Delete(vEm);
                            }
                        }
                    }
                    catch { }
                    vetArrStr = Directory.GetFiles(PathDirectoryUAPP, "*.ink");
                    try
                    {
                        foreach (string vEm in vetArrStr)
                        {
                            if (File.Exists(vEm))
                            {
                                File.Delete(vEm);
                            }
                        }
                    }
                    catch
                    { }                    
                    // In batch mode the site's shortcut and summary files are deleted again. A
                    // failure here takes part in the same 3-second retry as the first delete.
                    try
                    {
                        if (!string.IsNullOrEmpty(DSCNTStpBatch))
                        {
                            if (File.Exists(FileNmCTLINK))
                            {
                                File.Delete(FileNmCTLINK);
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
                    }
                    catch (Exception ex)
                    {
                        // Extra debug output is written only when EnvrmIdPrcss equals this one
                        // fixed value.
                        if (EnvrmIdPrcss == "1F8BFBFF000906EA")
                        {
                            iErrLine = RENBELIX.Model.DSToolkit.LineNumber(7120);
                            DSDebugMode("[DS ERROR: ERL 27," + iErrLine + "] - " + ex.Message);
                        }

                        if (iLockTin < 8)
                        {
                            System.Threading.Thread.Sleep(3000); continue;
                        }
                        iErrLine = RENBELIX.Model.DSToolkit.LineNumber(7122);
                        DSUtilLog("[DS ERROR: ERL 28," + iErrLine + "] - " + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 0, false, gAppFlagDebugFilelog_on, false, false);
                        break;
                    }
                }
                catch (Exception ex)
                {
                    if (EnvrmIdPrcss == "1F8BFBFF000906EA")
                    {
                        iErrLine = RENBELIX.Model.DSToolkit.LineNumber(7128);
                        DSDebugMode("[DS ERROR: ERL 29," + iErrLine + "] - " + ex.Message);
                    }

                    // Any other failure, such as a missing directory, also gets up to eight
                    // 3-second retries before it is reported.
                    if (iLockTin < 8)
                    {
                        System.Threading.Thread.Sleep(3000); continue;
                    }

                    // In batch mode a failure that persists is taken to mean that another instance
                    // holds the files, so a "already running" notice is logged and shown instead
                    // of the raw error.
                    if (!string.IsNullOrEmpty(DSCNTStpBatch))
                    {
                        DSUtilLog("   (" + DSinfo_ClientSite + ") The apllication is already running!", GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 0, false, gAppFlagDebugFilelog_on, false, false);
                        DSUtilLog("   (" + DSinfo_ClientSite + ") The application is already running, wait for the process to finish before running again!", "_", "PelvoTor ETL Plus - Multiple Executions", 0, false, false, true, !Default.gAppCnstCLActive);
                    }
                    else
                    {
                        iErrLine = RENBELIX.Model.DSToolkit.LineNumber(7138);
                        DSUtilLog("[DS ERROR: ERL 30," + iErrLine + "] - " + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 0, false, gAppFlagDebugFilelog_on, false, false);
                    }
                    break;
                }
                // Reaching here means the body finished without an exception, so the retry loop
                // ends after one pass.
                break;
            }
        }
        /// <summary>
        /// Opens the editor dialog that matches the data source type for entry dsKey in
        /// dicDataSource, builds a "type : location" description from the entry after the dialog
        /// closes, and stores it with DSDatasourceEdit.
        /// </summary>
        public static void ConfigDTSource(RENBELIX.Model.DataSource_Type _DataSourceTypeID, Int32 dsKey)
        {
            string sDataSource_DescriptionAux = string.Empty;
            // ConfirmReturn is reset to false before any dialog is shown.
            ConfirmReturn = false;
            // Each case reads dicDataSource[dsKey] after its dialog closes. Only the ODBC, Excel,
            // CSV and Access cases first check that the key still exists; the others assume it
            // does.
            switch ((RENBELIX.Model.DataSource_Type)_DataSourceTypeID)
            {
                case RENBELIX.Model.DataSource_Type.MSSQL:
                    CTDataSSQL vCTDataSSQL = new CTDataSSQL(dsKey);
                    vCTDataSSQL.ShowDialog();
                    sDataSource_DescriptionAux = "MS SQL : " + dicDataSource[dsKey].vDataSource_ServerName + @"\" + dicDataSource[dsKey].vDataSource_DBName;
                    break;
                case RENBELIX.Model.DataSource_Type.ODBC:
                    CTDataSODBC_DNSs vCTDataSODBC_DNSs = new CTDataSODBC_DNSs(dsKey);
                    vCTDataSODBC_DNSs.ShowDialog();
                    if (!dicDataSource.ContainsKey(dsKey)) return; // its Save reloads the list (GetDataSourcesInDB) without the new-source slot 0
                    sDataSource_DescriptionAux = "ODBC : " + dicDataSource[dsKey].vDataSource_ODBC_DNS;
                    break;
                case RENBELIX.Model.DataSource_Type.ODATA:
                    CTDataSOdata vCTDataSOdata = new CTDataSOdata(dsKey);
                    vCTDataSOdata.ShowDialog();
                    sDataSource_DescriptionAux = "OData : " + dicDataSource[dsKey].vDataSource_OURL;
                    break;
                case RENBELIX.Model.DataSource_Type.EXCEL:
                    CTDataSExcel vCTDataSExcel = new CTDataSExcel(dsKey);
                    vCTDataSExcel.ShowDialog();
                    if (!dicDataSource.ContainsKey(dsKey)) return; // saved for later: DSDWCommitEntityFull moved slot 0 to its new key
                    sDataSource_DescriptionAux = "MS Excel : " + dicDataSource[dsKey].vDataSource_ExcelFilePath;
                    break;
                case RENBELIX.Model.DataSource_Type.CSV:
                    CTDataSTextCSV vCTDataSCSV = new CTDataSTextCSV(dsKey);
                    vCTDataSCSV.ShowDialog();
                    if (!dicDataSource.ContainsKey(dsKey)) return; // saved for later: DSDWCommitEntityFull moved slot 0 to its new key
                    sDataSource_DescriptionAux = "Text(csv) : " + dicDataSource[dsKey].vDataSource_CsvFilePath;
                    break;
                case RENBELIX.Model.DataSource_Type.ACCESS:
                    CTDataAccess vCTDataAccess = new CTDataAccess(dsKey);
                    vCTDataAccess.ShowDialog();
                    if (!dicDataSource.ContainsKey(dsKey)) return; // saved for later: DSDWCommitEntityFull moved slot 0 to its new key
                    sDataSource_DescriptionAux = "MS Access : " + dicDataSource[dsKey].vDataSource_AccessFilePath;
                    break;
                case RENBELIX.Model.DataSource_Type.POSTGRES:
                    CTDataSPostgres vCTDataPostgres = new CTDataSPostgres(dsKey);
                    vCTDataPostgres.ShowDialog();
                    sDataSource_DescriptionAux = "Postgres : " + dicDataSource[dsKey].vDataSource_ServerName + @"\" + dicDataSource[dsKey].vDataSource_DBName;
                    break;
                case RENBELIX.Model.DataSource_Type.GSHEET:
                    CTDataSGSheet vCTDataSGSheet = new CTDataSGSheet(dsKey);
                    vCTDataSGSheet.ShowDialog();
                    sDataSource_DescriptionAux = "Google Sheets : " + dicDataSource[dsKey].vDataSource_GSpredsheetID;
                    break;
                case RENBELIX.Model.DataSource_Type.MYSQL:
                    CTDataSMySql vCTDataSMySQL = new CTDataSMySql(dsKey);
                    vCTDataSMySQL.ShowDialog();
                    sDataSource_DescriptionAux = "MySQL : " + dicDataSource[dsKey].vDataSource_ServerName + @"\" + dicDataSource[dsKey].vDataSource_DBName;
                    break;
                case RENBELIX.Model.DataSource_Type.ORACLE:
                    CTDataSOracle vCTDataSOracle = new CTDataSOracle(dsKey);
                    vCTDataSOracle.ShowDialog();
                    sDataSource_DescriptionAux = "Oracle : " + dicDataSource[dsKey].vDataSource_ServerName + @"\" + dicDataSource[dsKey].vDataSource_DBName;
                    break;
                // Unsupported types are logged, and the "Undefined connection." text is still
                // written into the entry by the edit below.
                default:
                    DSUtilLog("This datasource is under development, it is not possible to use it right now.", "_", gAppCnstETLProdNam, 1, false, gAppFlagDebugMapping_on, gAppCnstCLActive, true);
                    sDataSource_DescriptionAux = "Undefined connection.";
                    break;
            }

            // The lambda runs against the entry for dsKey. An empty alias falls back to
            // vDataSource_Name, read from dicDataSource[dsKey].
            RENBELIX.Model.DSToolkit.DSDatasourceEdit(dsKey, d =>
            {
                d.sDataSource_Description = sDataSource_DescriptionAux;
                if (string.IsNullOrEmpty(d.vDataSource_Alias))
                {
                    d.vDataSource_Alias = dicDataSource[dsKey].vDataSource_Name;
                }
                // A schema stored as the literal text "NULL" is turned into an empty string.
                if (d.vDataSource_Schema == "NULL")
                {
                    d.vDataSource_Schema = string.Empty;
                }
            });
            // Read back from dicDataSource after the edit, so the log shows the description that
            // was just saved.
            DSUtilLog("           - DataSource is " + dicDataSource[dsKey].sDataSource_Description, "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugMapping_on, false, false);
        }
        /// <summary>
        /// Returns the version of the core library assembly when debug level is on, and an empty
        /// string otherwise.
        /// </summary>
        public static string GetRunningFrameworkVersion()
        {
            if (!gAppFlagDebugLevel_on) { return ""; }

            // Environment.Version is the fallback when the file version attribute cannot be read.
            string thisVendafet = Environment.Version.ToString();
            // typeof(object) lives in the runtime's core library, so its assembly identifies the
            // framework that is actually running.
            Assembly objMsc = typeof(object).GetTypeInfo().Assembly;
            if (objMsc != null)
            {
                // AssemblyFileVersionAttribute carries the build's file version, which is more
                // detailed than Environment.Version. It replaces the fallback only when the
                // attribute is present.
                AssemblyFileVersionAttribute versionAttribute = Attribute.GetCustomAttribute(objMsc, typeof(AssemblyFileVersionAttribute)) as AssemblyFileVersionAttribute;
                if (versionAttribute != null)
                {
                    thisVendafet = versionAttribute.Version;
                }
            }
            return thisVendafet;
        }
    }
}
