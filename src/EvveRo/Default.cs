/*
 * Replaces the running executable with a newer copy and restarts it. The Windows service is
 * stopped first. With no device name, the current executable is copied to an alternate name in its
 * own folder, which is started with upgrade switches, and the method ends. Otherwise a new
 * executable is downloaded from the URL for the selected alias to a timestamped file in the work
 * folder. Processes named like the target are killed, and the installed file is moved to
 * OldVersions. The download is then moved into place, with a rollback if that move fails.
 * Mboxtimer_Tick turns off its timer and sends one Escape keystroke.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using DSPublicKey = EvveRo.RENBELIX.DatabaseObjects.Model.DSPublicKey;
using System.Net;
using EvveRo.RENBELIX;
namespace EvveRo
{
    static partial class Default
    {
        public static void SRV_Update_ETL(string Devicename, string AlternateName, Int32 DSUL_Type, string EntityID, string EntityKey)
        {
            try
            {
                // Ensures the backup folder exists before any old executable is moved into it.
                if (!Directory.Exists(PathDirectoryWork + @"OldVersions\"))
                {
                    CreateFolders(PathDirectoryWork + @"OldVersions\");
                }                
                if (string.IsNullOrEmpty(AlternateName))
                {
                    // With no name given, the running executable's file name is replaced by "ETL+
                    // upgrade.exe"; for example, "C:\App\etl.exe" becomes "C:\App\ETL+
                    // upgrade.exe".
                    AlternateName = System.Windows.Forms.Application.ExecutablePath.Replace(System.Diagnostics.Process.GetCurrentProcess().ProcessName + ".exe", "ETL+ upgrade.exe");
                }
                else if (!string.IsNullOrEmpty(AlternateName) && !AlternateName.ToLower().Contains(".exe"))
                {
                    // A name without ".exe" is turned into a full path next to the running
                    // executable with that extension added.
                    AlternateName = System.Windows.Forms.Application.ExecutablePath.Replace(System.Diagnostics.Process.GetCurrentProcess().ProcessName.ToString() + ".exe", AlternateName + ".exe");
                }
                var fileName = Application.ExecutablePath;
                var wkPath = fileName.Substring(0, fileName.LastIndexOf(@"\"));
                // Reduces the name to a bare file name without extension; for example,
                // "C:\App\ETL+ upgrade.exe" becomes "ETL+ upgrade".
                if (AlternateName.Contains(@"\")) AlternateName = AlternateName.Substring(AlternateName.LastIndexOf(@"\") + 1);
                if (AlternateName.ToLower().EndsWith(".exe")) AlternateName = AlternateName.Substring(0, AlternateName.Length - 4);
                // The service is stopped before any executable file is deleted, moved or replaced.
                DSAgentServiceControl.StopWindowsService();
                var tFile = wkPath + @"\" + AlternateName + ".exe";
                // With no device name, the method only clones the current executable and hands
                // control to it.
                if (string.IsNullOrEmpty(Devicename))
                {
                    try
                    {
                        // An existing copy is deleted first, because File.Copy without overwrite
                        // throws when the target exists.
                        if (File.Exists(tFile))
                        {
                            try
                            {
                                File.Delete(tFile);
                            }
                            catch { }
                        }
                        // If the delete failed, the file is still present, and this falls through
                        // to the UPG 0006 log.
                        if (!File.Exists(tFile))
                        {
                            File.Copy(Application.ExecutablePath, tFile);

                            // Starts the copy with "-e <entity>" (when an entity name is saved),
                            // "-ue", "-dv <device user>" and "-ex <current process name>".
                            StartDsInstance(((string.IsNullOrEmpty(savepSelect_Entity_Name_Entity) ? "" : "-e " + savepSelect_Entity_Name_Entity + " ") + "-ue -dv " + gAppEnv_DeviceUserName + " -ex " + System.Diagnostics.Process.GetCurrentProcess().ProcessName), tFile, "");
                        }
                        else
                        {
                            DSUtilLog("[DS ERROR : UPG 0006] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", "", gAppCnstETLProdNam, 1, true, false, true, false);
                        }
                    }
                    catch
                    {
                        DSUtilLog("[DS ERROR : UPG 0005] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", "", gAppCnstETLProdNam, 1, true, false, true, false);
                    }

                    return;
                }
                System.Threading.Thread.Sleep(5000);
                // The version is looked up only when it is not yet known: first by EntityKey, then
                // by EntityID, then by vEntity_Key. It is used only in the success log message.
                if (string.IsNullOrEmpty(vEntity_MetadataETLVersion))
                {
                    if (!string.IsNullOrEmpty(EntityKey))
                    {
                        vEntity_MetadataETLVersion = MetaDataSystem_ExecuteScalar_String("SELECT Top 1 isnull([MetadataETLVersion],'') FROM Entity WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = '" + EntityKey.Replace("'", "''") + "'", true);
                    }
                    else if (!string.IsNullOrEmpty(EntityID))
                    {
                        vEntity_MetadataETLVersion = MetaDataSystem_ExecuteScalar_String("SELECT Top 1 isnull([MetadataETLVersion],'') FROM Entity WHERE Entity.[Enabled] = 1 AND Entity.EntityID = '" + EntityID.Replace("'", "''") + "'", true);
                    }
                    else if (!string.IsNullOrEmpty(vEntity_Key))
                    {
                        vEntity_MetadataETLVersion = MetaDataSystem_ExecuteScalar_String("SELECT Top 1 isnull([MetadataETLVersion],'') FROM Entity WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = " + vEntity_Key, true);
                    }
                }

                string dFile = AlternateName;
                #region setup
                // Picks the download alias with the "32" suffix when DSUL_Type is 32, and the
                // plain alias otherwise.
                aliasToDownload = DSUL_Type == 32 ? "pelvotoretlplus32" : "pelvotoretlplus";
                // A missing alias throws KeyNotFoundException, which the outermost handler logs as
                // UPG 0004.
                var url = dicPubKey[aliasToDownload].URL;

                #endregion

                try
                {
                    string sDevicename2 = AlternateName.Replace(" ", "_");
                    // Adds a timestamp in the form "_yyyyMMdd_HHmmss.fff" to the space-free name,
                    // so each download and backup file name is unique.
                    string devName = sDevicename2 + DateTime.Now.ToString("_yyyyMMdd_HHmmss.fff");
                    // The install target is the folder read from the registry, not the folder of
                    // the running executable.
                    string local = RENBELIX.DSAgentServiceControl.GetRegistryValue() + @"\" + dFile + ".exe";
                    string local_dw = PathDirectoryWork + devName + ".exe";
                    string local_dw_old = PathDirectoryWork + @"OldVersions\" + devName + "_Old.exe";
                    try
                    {
                        if (System.IO.File.Exists(local_dw))
                        {
                            System.IO.File.Delete(local_dw);
                        }
                    }
                    catch { }
                    if (!System.IO.File.Exists(local_dw))
                    {
                        // atualiza o file exe e recoloca tudo aqui
                        try
                        {
                            using (var client = new WebClient())
                            {
                                try
                                {
                                    // The certificate callback is added only for this download and
                                    // removed in the finally block, even if the download throws.
                                    ServicePointManager.ServerCertificateValidationCallback += SelfSignedForServerHost;
                                    Uri uri = new Uri(url);
                                    client.DownloadFile(uri, local_dw);
                                }
                                finally
                                {
                                    ServicePointManager.ServerCertificateValidationCallback -= SelfSignedForServerHost;
                                }
                            }
                        }
                        catch (Exception e2)
                        {
                            DSUtilLog("[DS ERROR : UPG 0004] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ") (" + url + ")", GetExceptionInformation(e2).ToString(), gAppCnstETLProdNam, 1, true, false, true, false);
                            return;
                        }
                    }
                    else
                    {
                        // The old download could not be deleted; after logging, the method goes on
                        // with that existing file.
                        DSUtilLog("[DS ERROR : UPG 0001] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", "", gAppCnstETLProdNam, 1, true, false, true, false);
                    }
                    if (System.IO.File.Exists(local_dw))
                    {
                        try
                        {
                            Process[] processlist3 = Process.GetProcesses();
                            for (int i = 0; i < processlist3.Length; i++)
                            {
                                // Kills every process whose name equals or starts with the target
                                // name, and waits for each one to exit.
                                if (processlist3[i].ProcessName.ToLower().ToString() == dFile.ToLower().ToString() || processlist3[i].ProcessName.ToLower().ToString().StartsWith(dFile.ToLower().ToString()))
                                {
                                    processlist3[i].Kill();
                                    processlist3[i].WaitForExit();
                                    processlist3[i].Dispose();
                                }
                                // Tries to move the installed file to the backup on each pass;
                                // once the move succeeds, File.Exists is false and later passes
                                // skip it.
                                if (File.Exists(local))
                                {
                                    try
                                    {
                                        File.Move(local, local_dw_old);
                                    }
                                    catch { }
                                }
                            }
                        }
                        catch (Exception e3)
                        {
                            DSUtilLog("[DS ERROR : UPG 0011] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", GetExceptionInformation(e3).ToString(), gAppCnstETLProdNam, 1, true, false, true, false);
                        }
                        // Tries the backup move again after the loop, in case the loop threw or no
                        // pass moved the file.
                        if (File.Exists(local))
                        {
                            try
                            {
                                File.Move(local, local_dw_old);
                            }
                            catch { }
                        }
                        // When no installed file was backed up, the running executable is saved as
                        // the backup, so a rollback copy always tries to exist.
                        if (!File.Exists(local_dw_old))
                        {
                            try
                            {
                                File.Copy(Application.ExecutablePath, local_dw_old);
                            }
                            catch { }
                        }
                        if (File.Exists(local_dw))
                        {
                            try
                            {
                                // If moving the download into place fails, the backup is moved
                                // back, but only when the target is still absent, and the method
                                // returns without restarting.
                                File.Move(local_dw, local);
                            }
                            catch (Exception e1)
                            {
                                DSUtilLog("[DS ERROR : UPG 0009] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", GetExceptionInformation(e1).ToString(), gAppCnstETLProdNam, 1, true, false, true, false);
                                try
                                {
                                    if (!File.Exists(local) && File.Exists(local_dw_old))
                                        File.Move(local_dw_old, local);
                                }
                                catch { }
                                return;
                            }
                        }
                    }
                    else
                    {
                        DSUtilLog("[DS ERROR : UPG 0002] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", "", gAppCnstETLProdNam, 1, true, false, true, false);
                        return;
                    }
                    try
                    {
                        // Normally the download was already moved into place, so this only removes
                        // a leftover file.
                        if (System.IO.File.Exists(local_dw))
                            System.IO.File.Delete(local_dw);
                    }
                    catch { }

                }
                catch (Exception e)
                {
                    DSUtilLog("[DS ERROR : UPG 0003] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", GetExceptionInformation(e).ToString() + url, gAppCnstETLProdNam, 1, true, false, true, false);
                    return;
                }
                DSUtilLog(gAppEnv_DeviceUserName + ": ETL+ upgraded " + (string.IsNullOrEmpty(vEntity_MetadataETLVersion) ? "" : "to  " + vEntity_MetadataETLVersion + " ") + " (from " + gAppCnstETLVersion + ")", "", gAppCnstETLProdNam, 0, true, false, true, false);
                // Starts the upgraded executable with "-uc <device user>", plus "-e <entity>" when
                // an entity name is saved.
                StartDsInstance(((string.IsNullOrEmpty(savepSelect_Entity_Name_Entity) ? "" : "-e " + savepSelect_Entity_Name_Entity + " ") + "-uc " + gAppEnv_DeviceUserName), tFile, "");

            }
            catch (Exception e)
            {
                DSUtilLog("[DS ERROR : UPG 0004] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", GetExceptionInformation(e).ToString(), gAppCnstETLProdNam, 1, true, false, true, false);
            }
        }
        private static void Mboxtimer_Tick(object sender, EventArgs e)
        {
            // Disabling the timer makes the keystroke below fire only once per start of the timer.
            Mboxtimer.Enabled = false; //no point in calling the Elapsed event again
                       // Sends Escape to whichever window has focus when the timer fires.
                       System.Windows.Forms.SendKeys.Send("{ESC}");
        }
    }
}
