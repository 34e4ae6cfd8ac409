/*
 * Collects host diagnostics, prepares the shared working folder, downloads files over HTTPS with a
 * custom certificate check, and starts, stops or schedules companion processes. The methods share
 * static state from the partial class, such as PathDirectoryWork, AppServiceAgentName,
 * pubkeyToUpdate and dicPubKey, and most report problems through DSUtilLog instead of throwing.
 * SetPathDirectoryWork relies on CreateFolders to build its path. DownloadFileSecure adds
 * SelfSignedForServerHostEasy to the global certificate callback only for one download. The
 * scheduling method creates a Windows task, queries it back to judge success, runs it, and then
 * calls StartDsAgent, which uses the AppServiceAgentName that DSThisRunningApplication stores.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Text;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using System.Linq;
using EvveRo.RENBELIX;
using static EvveRo.RENBELIX.RENBELIXParameters;
using static EvveRo.RENBELIX.RENBELIXCrypto;
using System.Net.Sockets;
using EvveRo.RENBELIX.DatabaseObjects.Model;
using System.Windows;
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using static EvveRo.RENBELIX.Model.DSToolkit;

namespace EvveRo
{
	internal static partial class Default
	{
		/// <summary>
		/// Writes a system report to the log only when debug logging is on. Each section has its
		/// own try, so a failure in one section, such as a blocked ping, does not skip the rest,
		/// and the outer catch sees only errors raised outside those blocks.
		/// </summary>
		public static void GetInfoDrives()
		{
			if (gAppFlagDebugLevel_on)
			{
				try
				{
					DSUtilLog("System Information", "_", gAppCnstETLProdNam);

					// version
					try
					{
						OperatingSystem os = Environment.OSVersion;
						Version vs = os.Version;
						DSUtilLog(String.Format("OS Version: {0}({1}.{2}.{3}),{4} ", os, vs.Major, vs.Minor, vs.Build, Environment.SystemDirectory), "_", gAppCnstETLProdNam);
					}
					catch { }


					// user, entity, domain and version information
					try { DSUtilLog("     Processor ID :" + EnvrmIdPrcss + ", PID :" + EnvrmProcessID + ", Domain Name :" + EnvrmDomnNam + ", Name :" + EnvrmFullNam + ", Full Name :" + gAppEnv_DeviceUserName + ", Installed Culture :" + System.Globalization.CultureInfo.InstalledUICulture.NativeName, "_", gAppCnstETLProdNam); } catch { }
					try { DSUtilLog(String.Format("Kernel Version ETL {0}, .Net Framework {1}, Platform {2}-bit.", gAppCnstETLVersion, GetRunningFrameworkVersion(), EnvrmPltfmBits), "_", gAppCnstETLProdNam); } catch { }


					// ping PelvoTor for ip4 internet validation
					// fastest way to test connectivity is by
					// pinging PelvoTor for connection validation
					try
					{
						// Ping.Send blocks until its default timeout runs out. Any exception, such
						// as a failed name lookup, is logged as Failure, the same as a reply whose
						// status is not Success.
						Ping pingPelvoTor = new Ping();
						PingReply pingPelvoTorResp = pingPelvoTor.Send("pelvotor.com");
						DSUtilLog("Testing active internet connection. Pinging pelvotor.com: "
							+ (pingPelvoTorResp.Status == IPStatus.Success ? "Successful" : "Failure")
							, "_", gAppCnstETLProdNam);
					}
					catch
					{
						DSUtilLog("Testing active internet connection. Pinging pelvotor.com: Failure", "_", gAppCnstETLProdNam);
					}


					// getting active ports
					try
					{
						//Create a list of integers that will hold our return data
						var connectionports = (from n in IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
											   select n.LocalEndPoint.Port).Distinct().OrderBy(x => x).ToList();

						// Both port lists are deduplicated and sorted, so the logged sets are
						// stable and easy to read. Connection ports are the local side of
						// established TCP connections.
						var listenerports = (from n in IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners()
											 select n.Port).Distinct().OrderBy(x => x).ToList();

						DSUtilLog("Testing active Port", "", gAppCnstETLProdNam);
						DSUtilLog("      Listeners:", "", gAppCnstETLProdNam);
						DSUtilLog("      " + String.Join(",  ", listenerports), "", gAppCnstETLProdNam);

						// CanStartServer is tried on each port that is already in use, and a line
						// is logged only when a listener can still be opened there.
						foreach (int port in listenerports)
							if (CanStartServer(port))
								DSUtilLog("      TCP Listener starts correctly on port: " + port.ToString(), "", gAppCnstETLProdNam);

						DSUtilLog("      Connections:", "", gAppCnstETLProdNam);
						DSUtilLog("      " + String.Join(",  ", connectionports), "", gAppCnstETLProdNam);

						foreach (int port in connectionports)
							if (CanStartServer(port))
								DSUtilLog("      TCP Listener starts correctly on port: " + port.ToString(), "", gAppCnstETLProdNam);

						// Merging the listener ports into the connection list lets Max and
						// Contains below cover both sets; any duplicates this adds do not affect
						// those checks.
						connectionports.AddRange(listenerports);

						// Available ports start from the bottom.
						for (int i = connectionports.Max(); i >= 1024; i--)
						{
							// Scans downward from the highest active port to 1024, skipping the
							// fixed ranges and single ports in this condition and every port
							// already seen active; each remaining port is probed and only failures
							// are logged. If no ports are active, Max throws on the empty list,
							// the catch below absorbs it, and the scan is skipped; if the highest
							// port is under 1024 the loop never runs.
							if (!(i >= 50000 && i <= 50059 || i >= 80 && i <= 80 || i >= 5357 && i <= 5357 || i >= 8884 && i <= 8884 || i >= 50866 && i <= 50965 || i >= 50966 && i <= 51065 || i >= 52658 && i <= 52757 || i >= 52858 && i <= 52957 || i >= 53058 && i <= 53157 || i >= 53158 && i <= 53257 || i >= 53258 && i <= 53357 || i >= 53358 && i <= 53457 || i >= 53629 && i <= 53728 || i >= 54830 && i <= 54929 || i >= 55030 && i <= 55129 || i >= 55130 && i <= 55229 || i >= 55230 && i <= 55329 || i >= 55330 && i <= 55429 || i >= 55430 && i <= 55529 || i >= 55530 && i <= 55629 || i == 64120 || i == 64121 || i == 64122))
							{
								if (!connectionports.Contains(i))
									if (!CanStartServer(i))
										DSUtilLog("      TcpListener cannot start on port: " + i.ToString(), "", gAppCnstETLProdNam);
							}
						}
					}
					catch { }


					// drives - available space and formats
					try
					{
						// Every drive gets its name and type logged, but label, format and space
						// are read only when IsReady is true, because those properties throw for a
						// drive without media. Sizes use thousands separators, so 1234567 prints
						// as 1,234,567 bytes.
						foreach (DriveInfo driveInstance in DriveInfo.GetDrives())
						{
							DSUtilLog("    Drive " + driveInstance.Name, "_", gAppCnstETLProdNam);
							DSUtilLog(String.Format("      Drive type: {0}", driveInstance.DriveType), "_", gAppCnstETLProdNam);
							if (driveInstance.IsReady == true)
							{
								DSUtilLog("      Volume label: " + driveInstance.VolumeLabel, "_", gAppCnstETLProdNam);
								DSUtilLog("      File system : " + driveInstance.DriveFormat, "_", gAppCnstETLProdNam);
								DSUtilLog(String.Format("      Available space to current user: {0:#,##0} bytes", driveInstance.AvailableFreeSpace), "_", gAppCnstETLProdNam);
								DSUtilLog(String.Format("      Total available space: {0:#,##0} bytes", driveInstance.TotalFreeSpace), "_", gAppCnstETLProdNam);
								DSUtilLog(String.Format("      Total size of drive: {0:#,##0} bytes", driveInstance.TotalSize), "_", gAppCnstETLProdNam);
							}
						}

					}
					catch { }
				
				}
				catch (Exception ex)
				{
					DSUtilLog("ETL Environment Error: " + ex.Message, "_", gAppCnstETLProdNam);
				}
			}

		}

		/// <summary>
		/// Builds a backslash-separated path one segment at a time, creating each missing folder
		/// and adding a Modify rule for the built-in Users group. Empty segments from a leading,
		/// trailing or doubled backslash are skipped. For C:\A\B\ the checks run on "C:", then
		/// "C:\A", then "C:\A\B". Only folders this call creates get the rule; existing folders are
		/// left unchanged.
		/// </summary>
		public static void CreateFolders(string Path)
		{
			SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null); // Creates and configures permissions to 'Users', without creating an unmanaged resource pointer.

			string sCurrentFolder = string.Empty;

			foreach (string folder in Path.Split('\\'))
			{
				if (folder != "")
				{
					if (!Directory.Exists(sCurrentFolder + folder))
					{
						DirectoryInfo directoryInfo = Directory.CreateDirectory(sCurrentFolder + folder);

						try
						{
							DirectorySecurity ds = directoryInfo.GetAccessControl();
							// InheritOnly makes the rule apply to the files and subfolders created
							// inside the new folder rather than to the folder itself.
							AccessRule accessRule = new FileSystemAccessRule(everyone, FileSystemRights.Modify, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);

							// The out flag reports whether the rule was merged into the
							// descriptor; SetAccessControl below is the call that writes the
							// change to disk.
							ds.ModifyAccessRule(AccessControlModification.Add, accessRule, out bool Result);
							directoryInfo.SetAccessControl(ds);
						}
						catch (PlatformNotSupportedException)
						{
							// Mono has no Windows access lists: the folder keeps the system's permissions.
						}
					}
					// A backslash is appended after each segment so the next Exists and
					// CreateDirectory calls receive a full path.
					sCurrentFolder += folder + '\\';
				}
			}
		}


		/// <summary>
		/// Registers an hourly SchTasks.exe task that runs targetFileLocation at the highest run
		/// level, under the given account when a password is supplied. It then queries the task to
		/// confirm it exists, runs it once if so, starts the agent and logs a summary. Any
		/// exception not handled inside ends in one error log that asks for administrator rights.
		/// </summary>
		public static void PelvotorAgent_AtiveServer(string shortcutName, string targetFileLocation, string MkBtchSchAsUser, string MkBtchSchAsPasw)
		{
			try
			{
				string quot = "\"";
                string SchTskCreate = string.Empty;
                ProcessStartInfo cmd = new ProcessStartInfo();
                cmd.UseShellExecute = true;  // must be true to use 'runas'
                cmd.WindowStyle = ProcessWindowStyle.Hidden;
				cmd.FileName = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\SchTasks.exe";
                // Produces, for example, /Create /SC hourly /ST 00:01 /TN "Name" /f /ru "user" /rp
                // "pass" /rl HIGHEST /TR "\"C:\x.exe\"". The /ru and /rp part is added only when a
                // password is given, /f replaces an existing task of the same name, and the
                // escaped inner quotes keep a target path with spaces together.
                cmd.Arguments = "/Create /SC hourly /ST 00:01 /TN " + quot + shortcutName + quot + " /f " +
                    (string.IsNullOrEmpty(MkBtchSchAsPasw) ? "" :
                    " /ru " + quot + MkBtchSchAsUser + quot + " /rp " + quot + MkBtchSchAsPasw + quot) +
                    " /rl HIGHEST /TR " + quot + @"\" + quot + targetFileLocation + @"\" + quot + quot + " ";

				cmd.CreateNoWindow = true;
				// With shell execute on, the runas verb asks Windows to start SchTasks.exe
				// elevated.
				cmd.Verb = "runas";
				{
                    DSUtilLog(SchTskCreate, "_", gAppCnstETLProdNam, 0, true, gAppFlagDebugLevel_on); SchTskCreate = cmd.FileName + " " + cmd.Arguments;
                    // The user name and password are replaced with ******** before the command
                    // line is logged.
                    if (!string.IsNullOrEmpty(MkBtchSchAsPasw)) 
                        SchTskCreate = SchTskCreate.Replace(MkBtchSchAsUser, "********").Replace(MkBtchSchAsPasw, "********");
                    DSUtilLog(SchTskCreate, "_", gAppCnstETLProdNam, 0, true, gAppFlagDebugLevel_on);
                    // Waiting for the create command to finish ensures the query below runs after
                    // the task has been written.
                    using (Process proc = Process.Start(cmd)) { proc.WaitForExit(); proc.Close(); }
				}
                //result to log
                {
                    // The query reuses the same start info but turns shell execute off, because
                    // output redirection requires that.
                    cmd.UseShellExecute = false;
                    cmd.RedirectStandardError = true;
                    cmd.StandardErrorEncoding = Encoding.UTF8;
                    cmd.RedirectStandardOutput = true;
                    cmd.StandardOutputEncoding = Encoding.UTF8;
                    cmd.RedirectStandardInput = true;
                    // /FO list prints one "Name: Value" pair per line.
                    cmd.Arguments = "/Query /TN " + quot + shortcutName + quot + " /FO list ";
                    using (Process proc = Process.Start(cmd))
                    {
                        string SchTskResult = string.Empty, SchTskqueryDetails ;
                        using (StreamReader reader = proc.StandardOutput)
                        {
                            SchTskqueryDetails = reader.ReadToEnd();
                            string qryScheduleTaskErrors = proc.StandardOutput.ReadToEnd() + proc.StandardError.ReadToEnd();

                            if (SchTskqueryDetails.Contains("\r\n")) 
                                SchTskqueryDetails = SchTskqueryDetails.Substring(SchTskqueryDetails.IndexOf("\r\n", 2) + "\r\n".Length);
                            // Repeats until no colon is followed by two spaces, so padded values
                            // such as "Status:      Ready" shrink one space per pass to "Status:
                            // Ready".
                            while (SchTskqueryDetails.Contains(":  ")) 
                                SchTskqueryDetails = SchTskqueryDetails.Replace(":  ", ": ");

                            proc.WaitForExit();
                            proc.Close();

                            // show a better error action identification
                            if(SchTskqueryDetails.Trim()=="") SchTskResult = "Schedule Creation failed. Run ETL+ \"As Admin\" and repeat this step.\r\n" + shortcutName + "\r\n" + 
                                            "Details: \r\n\r\n" + qryScheduleTaskErrors + "\r\n";
                            else
                            {
                                // This branch runs only when the query printed something, which is
                                // taken to mean the task exists; empty output is reported as a
                                // failure together with the captured error text. Remaining
                                // six-space runs are removed before the details are logged.
                                SchTskResult = "Task Scheduled successfully!\r\n" + shortcutName + "\r\n" +  "Details: \r\n" + SchTskqueryDetails.Replace("      ", "") + "\r\n"; 
                                try
                                {
                                    // run task after created
                                    ProcessStartInfo cmdt = new ProcessStartInfo()
								    {
									    UseShellExecute = true,  // must be true to use 'runas'
									    WindowStyle = ProcessWindowStyle.Hidden,
									    FileName = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\SchTasks.exe",
									    Arguments = "/Run /TN " + quot + shortcutName + quot,
									    CreateNoWindow = true,
									    Verb = "runas"
								    };

                                    SchTskCreate = cmdt.FileName + " " + cmdt.Arguments;
                                    if (!string.IsNullOrEmpty(MkBtchSchAsPasw)) 
                                        SchTskCreate = SchTskCreate.Replace(MkBtchSchAsUser, "********").Replace(MkBtchSchAsPasw, "********");
                                    DSUtilLog(SchTskCreate, "_", gAppCnstETLProdNam, 0, true, gAppFlagDebugLevel_on);
                                    // The task is run once right away rather than waiting for its
                                    // first hourly trigger. A failure here is logged but does not
                                    // change the success message.
                                    using (Process proct = Process.Start(cmdt)) { proct.WaitForExit(); proct.Close(); }
                                }
                                catch (Exception certEx)
                                {
                                    DSUtilLog(certEx.Message, GetExceptionInformation(certEx).ToString(), gAppCnstETLProdNam, severity: 1, sendMail: false, sendTcpMsg: gAppFlagDebugLevel_on, gAppCnstCLActive, sendErrorAgRep: true);
                                }
                            }
                        }

                        // The agent is started with no arguments after the query, whether or not
                        // the query found the task.
                        StartDsAgent("");
						// Padding is inserted after every line break so that continuation lines in
						// the summary line up under the first line in the log.
						DSUtilLog("   " + SchTskResult.Replace("\r\n", "\r\n                             "), "_", gAppCnstETLProdNam, 0, true, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                    }
                }
			}
			catch (Exception ex)
			{
				DSUtilLog("Schedule creation failed. Run ETL+ \"As Admin\" and repeat this step. - " + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, severity: 1, sendMail: true, sendTcpMsg: gAppFlagDebugLevel_on);
			}
		}

		/// <summary>
		/// Returns true only when the first installed service whose name appears in ProductName is
		/// running, and stores that service name in AppServiceAgentName for StartDsAgent. Services
		/// are checked in GetServices order, so when several match, only the first counts. When
		/// none match, the result is false and AppServiceAgentName keeps its previous value.
		/// </summary>
		public static bool DSThisRunningApplication(string[] ProductName)
		{
			bool result = false;
			try
			{
				ServiceController[] services = ServiceController.GetServices();

				for (int ii = 0; ii < services.Length; ii++)
				{
					if (ProductName.Contains(services[ii].ServiceName))
					{
						AppServiceAgentName = services[ii].ServiceName;
						result = (services[ii].Status == ServiceControllerStatus.Running);
						break;
					}
				}
			}
			catch
			{
                // A failure to enumerate services is logged and the method returns false.
                DSUtilLog("Agent process not found!", "_", gAppCnstETLProdNam, debugLevel: 0, sendMail: false, sendTcpMsg: gAppFlagDebugMapping_on, false, sendErrorAgRep: true);
			}
			return result;
		}

		/// <summary>
		/// Sets PathDirectoryWork to a Companyfolder subfolder in the parent of the public
		/// Documents folder and creates it if missing. For example, C:\Users\Public\Documents
		/// becomes C:\Users\Public\&lt;Companyfolder&gt;\.
		/// </summary>
		public static void SetPathDirectoryWork()
		{
			string currDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
			// Cutting at the last backslash drops the final folder name, which leaves the parent
			// path.
			currDir = currDir.Substring(0, currDir.LastIndexOf(@"\"));
			string DefaultDsPath = currDir + @"\" + Companyfolder + @"\";

			if (!(DefaultDsPath.EndsWith(@"\")))
				DefaultDsPath += @"\";

			PathDirectoryWork = DefaultDsPath;

			if (!Directory.Exists(PathDirectoryWork))
				CreateFolders(PathDirectoryWork.ToString());
		}
		/// <summary>
		/// Downloads only when pathDestiny does not exist yet. The remote name is the last
		/// backslash segment of pathDestiny, appended to the base address from
		/// ReadSection(pathOrigin), so C:\Work\a.cfg requests that base address plus a.cfg, which
		/// means the base must end with a slash. If the file exists afterward, parameters are saved
		/// and file names are reloaded.
		/// </summary>
		public static void DownloadFileSecure(string pathDestiny, string pathOrigin)
		{
			string local_filename = pathDestiny;
			string rmt_filename = pathDestiny.Split(char.Parse(@"\")).Last();

			if (!System.IO.File.Exists(local_filename))
			{
				try
				{
					{
						using (WebClient Client = new WebClient())
						{
							try
							{
								// pelvotor.com , your Web server 
								ServicePointManager.ServerCertificateValidationCallback = (ServicePointManager.ServerCertificateValidationCallback + SelfSignedForServerHostEasy);
								string serverName = ReadSection(pathOrigin);
								// An empty section value skips the download without an error, and
								// the log line below is still written.
								if (!string.IsNullOrEmpty(serverName))
								{
                                    Uri urlAddress = new Uri(serverName + rmt_filename);
                                    Client.DownloadFile(urlAddress, local_filename);
								}
							}
							finally
							{
								// Remove the cert validation once the download has been performed
								ServicePointManager.ServerCertificateValidationCallback = (ServicePointManager.ServerCertificateValidationCallback - SelfSignedForServerHostEasy);
							}
						}
						DSUtilLog("                Environment Change " + gAppEnv_DeviceUserName + ", Log and working file folders are now in " + PathDirectoryWork + "", "_", gAppCnstETLProdNam, debugLevel: 0, sendMail: false, sendTcpMsg: gAppFlagDebugMapping_on);
					}
				}
				catch (Exception wex)
				{
					DSUtilLog("[DS ERROR : UPG 0005] Failed to establish the working directory(" + PathDirectoryWork + "), if the failure persists, contact support@pelvotor.com for assistance. Device(" + gAppEnv_DeviceUserName + ") Version(" + gAppCnstETLVersion + "). -->" + local_filename + "", GetExceptionInformation(wex).ToString(), gAppCnstETLProdNam, severity: 1, sendMail: false, sendTcpMsg: gAppFlagDebugLevel_on);
				}

				// Checked again because the download may have failed or been skipped; only a file
				// that is now present triggers saving and reloading.
				if (System.IO.File.Exists(local_filename))
				{
					RENBELIXParameters.SaveParameters();
					GetFilenames("");
				}
			}
		}

		/// <summary>
		/// Accepts a certificate only when it and its chain are present and the platform reports no
		/// policy errors, the sender is an HttpWebRequest to the DSHostUrl host, and the
		/// certificate's public key string equals the one stored in dicPubKey under
		/// aliasToDownload. A missing alias or any other exception gives false.
		/// </summary>
		public static bool SelfSignedForServerHost(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			bool result = false;

			try
			{
				if (certificate == null) return false;
				else if (chain == null) return false;
				else if (sslPolicyErrors != SslPolicyErrors.None) return false;

				var pubKey = dicPubKey[aliasToDownload].PublicKey;
				var publicKey = certificate.GetPublicKeyString();

				result
					= sender is HttpWebRequest request && request.RequestUri.Host == ReadSection("DSHostUrl") && certificate is X509Certificate2
					&& publicKey == pubKey;
			}
			catch
			{
				result = false;
			}

			return result;
		}

		/// <summary>
		/// Accepts any certificate that has no policy errors, with no host or key comparison, and
		/// stores its public key string in pubkeyToUpdate for UpdatePublicKey to write to the
		/// database. It returns true whenever that string is non-empty and false on any exception.
		/// </summary>
		public static bool SelfSignedForServerHostMock(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			try
			{
				if (certificate == null) return false;
				else if (chain == null) return false;
				else if (sslPolicyErrors != SslPolicyErrors.None) return false;

				var publicKey = certificate.GetPublicKeyString();
				pubkeyToUpdate = publicKey;

				return publicKey != "";
			}
			catch { }

			return false;
		}


		/// <summary>
		/// Applies the same null, policy-error and host checks as SelfSignedForServerHost but does
		/// not compare public keys. ReadSection is called again on every validation.
		/// </summary>
		public static bool SelfSignedForServerHostEasy(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			if (certificate == null) return false;
			else if (chain == null) return false;
			else if (sslPolicyErrors != SslPolicyErrors.None) return false;

			return (sender is HttpWebRequest request
				&& request.RequestUri.Host == ReadSection("DSHostUrl")
				&& certificate is X509Certificate2);
		}

		/// <summary>
		/// Kills the first running process whose name matches sApplicationName, ignoring case,
		/// waits for it to exit and then stops searching. ProcessName carries no .exe extension, so
		/// the argument must not include one for a match. Every error is swallowed, so a missing
		/// process or denied access has no visible effect.
		/// </summary>
		public static void DsKillApp(string sApplicationName)
		{
			try
			{
                Process[] ps = Process.GetProcesses();

				for (int ii = 0; ii < ps.Length; ii++)
				{
                    if (ps[ii].ProcessName.ToLower() == sApplicationName.ToLower())
					{
						try
						{
                            ps[ii].Kill();
                            ps[ii].WaitForExit();
                            ps[ii].Dispose();
						}
						catch
						{
						}
						break;
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Starts the file at this assembly's path with every occurrence of Application.ProductName
		/// replaced by AppServiceAgentName. With those names set to Prod and Agent,
		/// C:\Prod\Prod.exe becomes C:\Agent\Agent.exe. The process is not awaited; on failure it
		/// is disposed and the error is logged and mailed.
		/// </summary>
		public static void StartDsAgent(string execparam)
		{
			Process proc = new Process();

			try
			{
				proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				proc.StartInfo.FileName = Assembly.GetExecutingAssembly().Location.Replace(Application.ProductName, AppServiceAgentName);

				//  required 
				proc.StartInfo.UseShellExecute = false;
				proc.StartInfo.CreateNoWindow = true;
				proc.StartInfo.RedirectStandardOutput = true;
				if (!string.IsNullOrEmpty(execparam))
				{
                    proc.StartInfo.Arguments = execparam;
                }

                proc.StartInfo.Verb = "runas"; 

                DSUtilLog("              Run -> " + proc.StartInfo.FileName + " with " + proc.StartInfo.Arguments, "_", gAppCnstETLProdNam, debugLevel: 0, sendMail: false, sendTcpMsg: gAppFlagDebugMapping_on);
				proc.Start();
			}
			catch (Exception ex)
			{
				proc.Dispose();
				DSUtilLog("[DS ERROR: ERL " + LineNumber().ToString() + "] - " + ex.Message + " ", GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, severity: 1, sendMail: true, sendTcpMsg: gAppFlagDebugLevel_on);
			}
		}

		/// <summary>
		/// Starts this program, or an alternate executable, hidden with the given arguments, and
		/// can rename its main window. If an alternate path does not exist, it is retried with .exe
		/// appended; if that also fails, an error is logged and nothing starts.
		/// </summary>
		public static void StartDsInstance(string execparam, string AlternateExecutableFullName = "", string AlternateAliasName = "")
		{
			Process proc = new Process();

			if (string.IsNullOrEmpty(AlternateExecutableFullName)) { AlternateExecutableFullName = Application.ExecutablePath; }
			else if (!File.Exists(AlternateExecutableFullName))
			{
				if (!File.Exists(AlternateExecutableFullName + ".exe"))
				{
					DSUtilLog($"[DS ERROR: Start Instance {LineNumber()}] - {AlternateExecutableFullName}\\{AlternateAliasName}.exe not found", "", gAppCnstETLProdNam, severity: 1, sendMail: true, sendTcpMsg: false);
					return;
				}
				else AlternateExecutableFullName = AlternateExecutableFullName + ".exe";
			}
			DSUtilLog("              Run -> " + AlternateExecutableFullName + " with " + execparam, "_", gAppCnstETLProdNam, debugLevel: 0, sendMail: false, sendTcpMsg: gAppFlagDebugMapping_on);

			// Parameters are saved before the new process starts.
			RENBELIXParameters.SaveParameters();
			try
			{
				proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				proc.StartInfo.FileName = AlternateExecutableFullName;

				//  required 
				proc.StartInfo.UseShellExecute = false;
				proc.StartInfo.CreateNoWindow = true;
				proc.StartInfo.RedirectStandardOutput = true;
				if (!string.IsNullOrEmpty(execparam))
				{
                    proc.StartInfo.Arguments = execparam;
                }

                proc.StartInfo.Verb = "runas"; 

				proc.Start();
				try
				{
					if (!string.IsNullOrEmpty(AlternateAliasName))
					{
						// SpinUntil waits, for a limited time, until the new process shows a
						// main window or exits before renaming it.
						SpinWait.SpinUntil(() => proc.HasExited || proc.MainWindowHandle != IntPtr.Zero, 10000);

						// The wait also ends when the process exits or after 10 seconds, so
						// renaming happens only if the process is still alive. Errors here are
						// ignored so that a window problem does not count as a start failure.
						if (!proc.HasExited)
							SetWindowText(proc.MainWindowHandle, AlternateAliasName);
					}
				}
				catch { }
			}
			catch (Exception ex)
			{
				DSUtilLog($"[DS ERROR: Start Instance {LineNumber()}] - {ex.Message}, {AlternateExecutableFullName} with {execparam}", GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, severity: 1, sendMail: true, sendTcpMsg: gAppFlagDebugLevel_on);
				try { proc.Dispose(); }
				catch { }
			}
		}

		/// <summary>
		/// Updates database with the new public key downloaded from the server
		/// </summary>
		public static void UpdatePublicKey()
		{
			// The database call runs before the loop, which iterates a ToList snapshot of
			// dicPubKey.
			EvveRo.RENBELIX.DSAgentServiceControl.GetPubKeyInDB("");

			// VER01 - download new public key certificate
			foreach (var item in dicPubKey.ToList())
			{
				// Retrieve new public key certificate file 
				string[] fn = item.Value.URL.Split('/'); ;
				// The file name is the last segment of the entry's URL; for example, a/b/key.cer
				// gives key.cer.
				EvveRo.RENBELIX.DSAgentServiceControl.Download_SomeFile(fn[fn.Length - 1], item.Value.Alias);

				// pubkeyToUpdate is static and is not cleared here, so whatever it holds after
				// each download is written to that entry.
				if (!string.IsNullOrEmpty(pubkeyToUpdate))
				{
					item.Value.PublicKey = pubkeyToUpdate;
					EvveRo.RENBELIX.DSAgentServiceControl.UpdatePubKeyInDB(item.Value);
				}
			}
		}

		/// <summary>
		/// Runs the agent update, then logs success or failure based only on whether the agent
		/// service is running afterward.
		/// </summary>
		public static void SRV_Update_Agent(string EntityID, string EntityKey)
		{
			EvveRo.RENBELIX.DSAgentServiceControl.Update();
			if (EvveRo.RENBELIX.DSAgentServiceControl.CheckIfAgentServiceIsRunning())
				DSUtilLog(gAppEnv_DeviceUserName + ": DsAgent Service upgraded successfully completed.", "", gAppCnstETLProdNam, 0, true, false, true);
			else
				DSUtilLog(gAppEnv_DeviceUserName + ": DsAgent Service upgraded failue.", "", gAppCnstETLProdNam, 1, true, false, true);
		}
	}
}
