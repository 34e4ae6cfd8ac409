/*
 * Controls the agent Windows service and replaces its executable from a download. Update stops the
 * service, calls Download_PelvoTorAgent and then restarts it. The download URL comes from
 * Default.dicPubKey, a shared dictionary that GetPubKeyInDB fills from the PublicKey table, so
 * that entry must be loaded before a download. The install folder is read from the registry
 * through GetRegistryKey and GetRegistryValue. UpdatePubKeyInDB writes a key back to the same
 * table.
 */
using EvveRo.RENBELIX.DatabaseObjects.Model;
using EvveRo.RENBELIX.Model;
using Microsoft.Win32;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Forms;

namespace EvveRo.RENBELIX
{
    public static class DSAgentServiceControl
    {
        /// <summary>
        /// Executable version
        /// </summary>
    public static string AgentServiceVersion
        {
            // Reads the FileVersion resource of the file at the executing assembly's Location, so
            // the value is the version stamped on the binary, not the assembly version.
            get
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
                return fileVersionInfo.FileVersion;
            }
        }

        public static bool CheckIfAgentServiceIsRunning()
        {
            // Delegates the check to Default.DSThisRunningApplication, passing the agent's name
            // array.
            return Default.DSThisRunningApplication(Default.AppServiceAgentNameArray);
        }

        public static void StartWindowsService()
        {
            try
            {
                // Returns early when the agent already counts as running, so a running service is
                // never restarted.
                if (CheckIfAgentServiceIsRunning()) return;
                using(var serviceController =new ServiceController(Default.AppServiceAgentName))
                {
                    // The same 10-second limit applies to each of the two waits below.
                    // WaitForStatus throws a timeout exception when the limit passes, and the
                    // catch below logs it.
                    TimeSpan timeSpan = TimeSpan.FromMilliseconds(10000);
                    if (serviceController.Status != ServiceControllerStatus.Running)
                    {
                        serviceController.Close();
                        serviceController.WaitForStatus(ServiceControllerStatus.Stopped, timeSpan);
                        // Start is called only after the wait for Stopped succeeds. A service
                        // still in a pending state makes that wait time out, so Start is skipped.
                        serviceController.Start();
                        serviceController.WaitForStatus(ServiceControllerStatus.Running, timeSpan);
                    }
                }
            }
            catch
            {
                // Every failure, including a missing service or a timeout, is only logged and is
                // never rethrown to the caller.
                Default.DSUtilLog("      Error starting the " + Default.AppServiceAgentName + ".", "_", Default.gAppCnstETLProdNam, 1, true, Default.gAppFlagDebugMapping_on, false, true);
            }

        }
        public static void StopWindowsService()
        {
            // Calls Default.DsKillApp before the service-controller stop, which then runs only if
            // the service still reports that it can stop.
            Default.DsKillApp(Default.AppServiceAgentName);
            try
            {
                using (var serviceController = new ServiceController(Default.AppServiceAgentName))
                {
                    // Waits only one second for Stopped. A timeout throws, and the empty catch
                    // discards it like any other error.
                    TimeSpan timeSpan = TimeSpan.FromMilliseconds(1000);
                    if (serviceController.CanStop && serviceController.Status != ServiceControllerStatus.Stopped)
                    {
                        serviceController.Stop();
                        serviceController.WaitForStatus(ServiceControllerStatus.Stopped, timeSpan);
                    }
                }
            } catch { }
        }
        /// <summary>
        /// Initialised once, on first use of the class. ReadSection returns an empty string on
        /// failure, and then this holds only the bare file name.
        /// </summary>
        public static string FileDownAgent =  RENBELIXCrypto.ReadSection("DSUrl") + "PelvoTorAgentService.exe";

        public static void Update()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    // The user is asked only when the UI is active. Without a UI the update goes
                    // ahead without asking, and any answer other than Yes leaves the service
                    // untouched.
                    if (Default.gAppCnstUIActive && MessageBox.Show("New update available for PelvoTor Agent Service! Do you want install it?",
                        "PelvoTor Update Warning", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) != DialogResult.Yes)
                        return;

                    // The stop must come first because the running executable cannot be deleted.
                    // Start comes last so that the new file is the one that gets launched.
                    DSAgentServiceControl.StopWindowsService();
                    Download_PelvoTorAgent();
                    DSAgentServiceControl.StartWindowsService();
                }
            }
            catch
            {
                Default.DSUtilLog("      Error verifying to Update DsAgent Service.", "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, true);
            }

        }

        public static void Download_PelvoTorAgent()
        {
            try
            {
                // The installed executable sits in the registry InstallPath folder, or in
                // Default.PathDirectoryAPPD when that value cannot be read.
                var installPath = GetRegistryValue()+"\\PelvoTorAgentService.exe";
                // The download goes to the work directory first, so the installed file is replaced
                // only after a complete download.
                var destinationPath = Default.PathDirectoryWork + "PelvoTorAgentService.exe";
                using (WebClient client = new WebClient())
                {
                    try
                    {
                        // The callback is added to the process-wide ServicePointManager for this
                        // download only. The finally block removes it, so it does not apply to
                        // later requests.
                        ServicePointManager.ServerCertificateValidationCallback += Default.SelfSignedForServerHost;

                        // Sets the shared Default.aliasToDownload before the lookup. An alias that
                        // is missing from dicPubKey throws KeyNotFoundException, and the inner
                        // catch logs it.
                        Default.aliasToDownload = "pelvotoragentservice";

                        var address = new Uri(Default.dicPubKey[Default.aliasToDownload].URL);
                        client.DownloadFile(address, destinationPath);

                        if (File.Exists(destinationPath))
                        {
                            try
                            {
                                // A delete failure, such as a file that is in use, is only logged.
                                // The existence check below then sees the old file and skips the
                                // move.
                                File.Delete(installPath);

                            }
                            catch
                            {
                                Default.DSUtilLog("      Error trying delete AgentService file.", "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, true);
                            }

                            // File.Move throws when the target exists, so the move happens only
                            // once the old executable is really gone.
                            if (!File.Exists(installPath))
                            {
                                File.Move(destinationPath, installPath);
                                try
                                {
                                    if (File.Exists(installPath))
                                    {
                                        FileAttributes attributes = File.GetAttributes(installPath);
                                        // Tests the Hidden flag by text: attributes.ToString()
                                        // gives a list such as "Hidden, Archive". The Hidden bit
                                        // is added only when it is missing, and any failure here
                                        // is ignored.
                                        if (!attributes.ToString().Contains(FileAttributes.Hidden.ToString()))
                                        {
                                            attributes = attributes | FileAttributes.Hidden;
                                            File.SetAttributes(installPath, attributes);
                                        }
                                    }
                                }
                                catch
                                {
                                }



                            }
                            else
                            {
                                Default.DSUtilLog("      Error trying to move AgentService file.", "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, true);
                            }
                        }
                        else
                        {
                            // This branch logs with the last flag set to false, unlike the delete
                            // and move failures.
                            Default.DSUtilLog("      Error trying to download AgentService file.", "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);
                        }

                    }
                    catch (Exception e)
                    {
                        Default.DSUtilLog("      Error trying to download or move AgentService file."+e.Message, "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);
                    }
                    finally
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= Default.SelfSignedForServerHost;
                    }
                }
            }
            catch
            {
                Default.DSUtilLog("      Error trying to download AgentService file.", "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, true);
            }
        }

        /// <summary>
        /// Downloads the file registered under the given alias in dicPubKey into the work directory
        /// with the given name. Unlike the agent download, it moves nothing.
        /// </summary>
        public static void Download_SomeFile(string _filename, string _aliasToDownload)
        {
            try
            {
                var destinationPath = Default.PathDirectoryWork + _filename;
                using (WebClient client = new WebClient())
                {
                    try
                    {
                        // Uses Default.SelfSignedForServerHostMock instead of the agent's
                        // callback. The finally block removes it again.
                        ServicePointManager.ServerCertificateValidationCallback += Default.SelfSignedForServerHostMock;
                        var address = new Uri(Default.dicPubKey[_aliasToDownload].URL);
                        // Pauses one second before and one second after the transfer, which adds
                        // two seconds to every call.
                        System.Threading.Thread.Sleep(1000);
                        client.DownloadFile(address, destinationPath);
                        System.Threading.Thread.Sleep(1000);
                    }
                    catch (Exception e)
                    {
                        Default.DSUtilLog("      Error trying to download mock file." + e.Message, "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);
                    }
                    finally
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= Default.SelfSignedForServerHostMock;
                    }
                }
            }
            catch
            {
                // The outer catch only sees failures outside the inner try, such as creating the
                // WebClient. The inner catch logs download errors.
                Default.DSUtilLog("      Error trying to update public keys.", "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, true);
            }
        }

        /// <summary>
        /// Picks the 64-bit registry view on a 64-bit OS, so a 32-bit process reads the real HKLM
        /// keys and is not redirected to the WOW6432Node copies.
        /// </summary>
        public static RegistryKey GetRegistryKey(string keyPath)
        {
            RegistryKey registryKey = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                                                    Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);

            if (!string.IsNullOrEmpty(keyPath))
            {
                // OpenSubKey returns null when the key is absent. Callers must check for null and
                // dispose the key they get.
                return registryKey.OpenSubKey(keyPath);
            }
            // An empty or null path returns the HKLM base key itself.
            return registryKey;
        }

        public static String GetRegistryValue()
        {
            // Default.PathDirectoryAPPD is the fallback folder, returned unchanged on any failure.
            string nameKeyPath = "InstallPath", folderInstall = Default.PathDirectoryAPPD;

            try
            {
                using (var RegistryKey = GetRegistryKey("SOFTWARE\\PelvoTor"))
                {
                    if (RegistryKey != null)
                    {
                        // When the key exists but InstallPath does not, GetValue returns null and
                        // ToString throws. The empty catch then keeps the fallback.
                        folderInstall = RegistryKey.GetValue(nameKeyPath).ToString();
                    }
                }
            }
            catch
            {
            }
            return folderInstall;
        }


        /// <summary>
        /// An empty alias loads every row. Any other value loads only rows whose Alias matches the
        /// lowercased argument.
        /// </summary>
        public static void GetPubKeyInDB(string alias = "")
        {
            try
            {
                // Clears the shared dictionary before the query. A failed query or read leaves it
                // empty or partly filled, and later lookups by alias then fail.
                Default.dicPubKey.Clear();
                string sSQL = "SELECT [Alias],[URL],[PublicKeyString] as PublicKey FROM [PublicKey]";
                sSQL += (alias == "" ? "" : " WHERE [Alias] = @alias");

                using (var conn = new SqlConnection(Default.sMetaDataSystem_StringConnect))
                using (var cmdGetAssembly = new SqlCommand(sSQL, conn) { CommandTimeout = 0 })
                {
                    if (alias != "")
                        cmdGetAssembly.Parameters.AddWithValue("@alias", alias.ToLower());

                    conn.Open();

                    using (var reader = cmdGetAssembly.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var pk = new DSPublicKey()
                            {
                                Alias = reader["Alias"].ToString().Trim(),
                                URL = reader["URL"].ToString().Trim(),
                                PublicKey = reader["PublicKey"].ToString(),

                            };
                            // Keys are the trimmed Alias values. A duplicate alias makes Add
                            // throw, the catch logs it, and the rows read before it stay in the
                            // dictionary.
                            Default.dicPubKey.Add(pk.Alias, pk);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("[DS ERROR: GetPubKeyInDB {0}] - {1}", DSToolkit.LineNumber(), ex.Message),
                    Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, false, false);
            }
        }
        public static void UpdatePubKeyInDB(DSPublicKey pubkey)
        {

            try
            {
                // Both values pass through EscapeSqlLiteral and are then embedded as quoted
                // literals.
                string sSQL = "UPDATE [PublicKey] SET [PublicKeyString] = '" + EscapeSqlLiteral(pubkey.PublicKey) + "' WHERE [Alias] = '" + EscapeSqlLiteral(pubkey.Alias) + "'";

                Default.MetaDataSystem_ExecuteNonQuery(sSQL, 0, true, true);

            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("[DS ERROR: UpdatePubKeyInDB {0}] - {1}", DSToolkit.LineNumber(), ex.Message),
                    Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, false, false);
            }
        }

        /// <summary>
        /// Doubles every single quote so the value stays inside one T-SQL string literal. For
        /// example, it's becomes it''s. Null stays null, which then concatenates as an empty
        /// literal.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

    }
}
