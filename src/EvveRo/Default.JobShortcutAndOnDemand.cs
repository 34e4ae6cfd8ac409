/*
 * Reads the current entity's enabled jobs from the metadata SQL database and, per job, can write a
 * launch shortcut that reruns this executable and register a Windows Task Scheduler entry through
 * SchTasks.exe, returning a text report of each scheduling outcome. It also runs a first-use
 * license and agreement step, and two on-demand refresh paths. Those paths share one sequence:
 * ROnDemandBegin must return true before any refresh work starts, the work runs (RefreshProcess,
 * or the asynchronous ReadDataSource), and ROnDemandEnd deletes the run's working files. Every
 * method shares the partial class's static fields: connection strings, entity keys, UI and mode
 * flags, saved credentials and the cancellation source.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Collections;
using System.DirectoryServices.ActiveDirectory;
using System.Runtime.InteropServices;
using System.Data.SqlTypes;
using System.Linq;

namespace EvveRo
{
    static partial class Default
    {
        /// <summary>
        /// Turns the matching job rows into shortcuts (when RENBELIXShortcut is true) and scheduled
        /// tasks (when DSCWTSchedule is true). An empty Job_Key selects every enabled job of the
        /// entity; a non-empty one narrows the query to that job. The return value gathers one
        /// success or failure block per scheduled job, so it stays empty when scheduling is not
        /// requested, no rows match, or an error stops the run first. A non-empty MkBtchSchAsUser
        /// is used as the task's run-as account and is saved afterwards if it differs from the
        /// stored one.
        /// </summary>
        static public string DSCreateMShortcut(Boolean DSCWTSchedule, Boolean RENBELIXShortcut, string MkBtchSchAsUser, string MkBtchSchAsPasw, string Job_Key)
        {
            string RemResult = string.Empty;
            // These lists run in parallel: each row read adds exactly one item to every list, so
            // one index always refers to the same job in all of them.
            ArrayList nameX = new ArrayList();
            ArrayList enabledX = new ArrayList();
            ArrayList job_TypeX = new ArrayList();
            ArrayList frequency_TypeX = new ArrayList();
            ArrayList frequency_BgDateX = new ArrayList();
            ArrayList frequency_BgTimeX = new ArrayList();
            ArrayList frequency_IntervalX = new ArrayList();
            ArrayList frequency_Repeat_EveryX = new ArrayList();
            ArrayList frequency_Monthly_DayX = new ArrayList();
            ArrayList frequency_WeeklyX = new ArrayList();
            ArrayList frequency_MonthlyX = new ArrayList();
            ArrayList frequency_DailyX = new ArrayList();
            ArrayList job_KeyX = new ArrayList();
            ArrayList frequency_Recur_EveryX = new ArrayList();
            ArrayList frequency_DurationX = new ArrayList();
            ArrayList frequency_Stop_RunningX = new ArrayList();
            ArrayList pathX = new ArrayList();
            try
            {
                // The connection is disposed when the using block ends; it is only needed for the
                // read, and the shortcut and schedule loops run from the lists.
                using (SqlConnection gAppCnstConnMetaData = new SqlConnection(sMetaDataSystem_StringConnect))
                {
                    //Set Flags
                    try
                    {
                        // Connection to metadata
                        gAppCnstConnMetaData.Open();
                        // The flag is cleared on every successful open, so a later failure is
                        // logged again; while it stays set, repeated failures are not logged a
                        // second time.
                        gAppCnstFailIPv4Metadata = false;
                    }
                    catch (Exception ex)
                    {
                        // Execution carries on after a failed open, and ExecuteReader then throws
                        // on the closed connection, which the outer catch logs as 0400L.
                        if (gAppCnstFailIPv4Metadata == false)
                        {
                            DSUtilLog("[DS ERROR: N400K]" + gAppCnstMessIPv4Metadata + "\r\n" + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                            gAppCnstFailIPv4Metadata = true;
                        }
                    }
                    SqlCommand command = new SqlCommand("", gAppCnstConnMetaData);
                    // A CommandTimeout of 0 puts no time limit on the query.
                    command.CommandTimeout = 0;
                    // Only rows with Status 0 and Enabled 1 are read. The DS_Agent = 0 filter
                    // applies only when shortcuts are not requested, so shortcut runs also include
                    // agent jobs. isnull turns the last three columns into 0 when empty, which
                    // keeps the int.Parse calls in the schedule loop from failing on them.
                    command.CommandText = "Select[Name_Job],[Enabled],[JobType],[Frequency_Type],[Frequency_BgDate],[Frequency_BgTime],[Frequency_Interval],[Frequency_Repeat_Every],[Frequency_Monthly_Day],[Frequency_Weekly],[Frequency_Monthly],[Frequency_Daily],Job_Key,isnull([Frequency_Recur_Every],0),isnull([Frequency_Duration],0),isnull([Frequency_Stop_Running],0) From[Job] where Entity_Key = @Entity_Key and Status = 0 and [Enabled] = 1 " + ((string.IsNullOrEmpty(Job_Key)) ? "" : "and [Job_Key] = @Job_Key ") + ((RENBELIXShortcut == true) ? "" : "and [DS_Agent] = 0") + " ORDER BY Entity_Key,Job_Key";
                    // The entity key and the optional job key are passed as parameters rather than
                    // pasted into the SQL text; @Job_Key is added only when the query text
                    // references it.
                    command.Parameters.AddWithValue("@Entity_Key", vEntity_Key.ToString());
                    if (!string.IsNullOrEmpty(Job_Key))
                    {
                        command.Parameters.AddWithValue("@Job_Key", Job_Key);
                    }
                    SqlDataReader dataReader = command.ExecuteReader();
                    while (dataReader.Read())
                    {
                        nameX.Add(dataReader.GetValue(0).ToString().Trim());
                        // int.Parse throws on a non-numeric value, and that aborts the whole
                        // method through the outer catch, not just the one row.
                        enabledX.Add(int.Parse(dataReader.GetValue(1).ToString().Trim()));
                        job_TypeX.Add(dataReader.GetValue(2).ToString().Trim());
                        frequency_TypeX.Add(dataReader.GetValue(3).ToString().Trim());
                        // The begin date is stored as yyyy-MM-dd text; the schedule loop treats an
                        // empty value as today.
                        frequency_BgDateX.Add(string.Format("{0:yyyy-MM-dd}", dataReader.GetValue(4)).Trim());
                        frequency_BgTimeX.Add(dataReader.GetValue(5).ToString().Trim());
                        frequency_IntervalX.Add(dataReader.GetValue(6).ToString().Trim());
                        frequency_Repeat_EveryX.Add(int.Parse(dataReader.GetValue(7).ToString().Trim()));
                        // Column 8 holds two values: its first character goes to the monthly-day
                        // list and the rest to the path list. For example, "1ABC" gives "1" and
                        // "ABC". An empty value makes Substring(0, 1) throw, which aborts the
                        // read.
                        frequency_Monthly_DayX.Add(dataReader.GetValue(8).ToString().Trim().Substring(0, 1));
                        pathX.Add(dataReader.GetValue(8).ToString().Trim().Substring(1));
                        frequency_WeeklyX.Add(dataReader.GetValue(9).ToString().Trim());
                        frequency_MonthlyX.Add(dataReader.GetValue(10).ToString().Trim());
                        frequency_DailyX.Add(dataReader.GetValue(11).ToString().Trim());
                        job_KeyX.Add(dataReader.GetValue(12).ToString().Trim());
                        frequency_Recur_EveryX.Add(dataReader.GetValue(13).ToString().Trim());
                        frequency_DurationX.Add(dataReader.GetValue(14).ToString().Trim());
                        frequency_Stop_RunningX.Add(dataReader.GetValue(15).ToString().Trim());
                    }
                    // The reader is closed here because it is not wrapped in a using block.
                    dataReader.Close();
                    if (RENBELIXShortcut)
                    {
                        //Create shortscut
                        for (int wsC = 0; wsC < nameX.Count; wsC++)
                        {
                            try
                            {
                                // Shortcuts are written to PathDirectoryWork, not the desktop.
                                String desktopPath = PathDirectoryWork;
                                Environment.GetFolderPath(Environment.SpecialFolder.Desktop).ToString();
                                String brLinkPath = String.Empty;
                                String wsLinkPath = String.Empty;
                                // Rows with a blank name get no shortcut.
                                if (nameX[wsC].ToString().Trim() != "")
                                {
#pragma warning disable CA1416 // Validate platform compatibility
                                    // The shortcut is first saved as Batch_<job key>.lnk, then
                                    // renamed to <job name>.lnk further down, so the two paths are
                                    // handled as a pair.
                                    brLinkPath = desktopPath + "\\Batch_" + job_KeyX[wsC].ToString().Trim() + ".lnk";
                                    wsLinkPath = desktopPath + "\\" + nameX[wsC].ToString().Trim() + ".lnk";
                                    // A failed delete is swallowed here; the existence check that
                                    // follows then skips creation instead of overwriting a file
                                    // that is still there.
                                    try
                                    {
                                        // Delete previous shortcut, if it afready exsist
                                        if (System.IO.File.Exists(brLinkPath))
                                        {
                                            System.IO.File.Delete(brLinkPath);
                                        }
                                        if (System.IO.File.Exists(wsLinkPath))
                                        {
                                            System.IO.File.Delete(wsLinkPath);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // Ingotre
                                    }
                                    // A new shortcut is built only when neither name is left on
                                    // disk. If only the Batch_ file remains, creation is skipped
                                    // and that file is renamed below.
                                    if (!System.IO.File.Exists(brLinkPath) && !System.IO.File.Exists(wsLinkPath))
                                    {
                                        IWshRuntimeLibrary.IWshShortcut wsShortcut = (IWshRuntimeLibrary.IWshShortcut)new IWshRuntimeLibrary.WshShell().CreateShortcut(brLinkPath);
#pragma warning restore CA1416 // Validate platform compatibility
                                        // The launch arguments name the entity with -e and the job
                                        // with -j, and add -d when debug is on. For entity
                                        // "Sales", key 12 and debug off, this gives "-e Sales -j
                                        // 12 ".
                                        wsShortcut.Arguments = "-e " + savepSelect_Entity_Name_Entity.ToString().Trim() + " -j " + job_KeyX[wsC].ToString().Trim() + " " + ((gAppFlagDebugLevel_on == true) ? " -d " : ""); // arguments
                                        wsShortcut.TargetPath = Application.ExecutablePath; // path to file
                                        wsShortcut.WindowStyle = 1; // Normal windows state
                                        wsShortcut.Description = nameX[wsC].ToString().Trim();
                                        wsShortcut.WorkingDirectory = desktopPath;
                                        wsShortcut.Save();
                                        // Flgschtasks is a shared static flag that records that at
                                        // least one shortcut was created during this run.
                                        Flgschtasks = 1;
                                        DSUtilLog("   Create Shortcut - " + nameX[wsC].ToString().Trim(), "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on, false, false);
                                    }
                                    // Move throws if the Batch_ file is missing. The per-job catch
                                    // logs that and the loop moves on to the next job.
                                    if (!System.IO.File.Exists(wsLinkPath))
                                    {
                                        System.IO.File.Move(brLinkPath, wsLinkPath);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors are caught per job, so one failed shortcut does not stop
                                // the others.
                                DSUtilLog("Shortcut Creation Failed: \r\n" + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                            }
                        }
                    }
#pragma warning disable CA1416 // Validate platform compatibility
                    if (DSCWTSchedule)
                    {
#pragma warning restore CA1416 // Validate platform compatibility
                        // One SchTasks delete, create and query round is run per job; each round
                        // adds a block to RemResult.
                        for (int wsC = 0; wsC < nameX.Count; wsC++)
                        {
                            try
                            {
                                //Create Schedule
                                if (System.IO.File.Exists(Application.ExecutablePath.Replace(".exe", "_schtasks.bat")))
                                {
                                    System.IO.File.Delete(Application.ExecutablePath.Replace(".exe", "_schtasks.bat"));
                                }
                                if (nameX[wsC].ToString().Trim() != "")
                                {
                                    DSUtilLog("   WSTasks - " + nameX[wsC].ToString().Trim(), "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on, false, false);
                                    try
                                    {
                                        {
                                            // driverArguments builds the /Delete command for the
                                            // same task name, so any old task is removed before
                                            // /Create.
                                            string driverArguments = "/Delete ";
                                            string wsArguments = string.Empty;
                                            string wsTime = frequency_BgTimeX[wsC].ToString().Trim().Substring(0, 5);
                                            if (wsTime.EndsWith(":"))
                                            {
                                                wsTime.Substring(0, 4);
                                            }
                                            wsArguments = "/Create /SC ";
                                            // The interval code picks the /SC schedule type: T is
                                            // Minute, H Hourly, D Daily, W Weekly and M Monthly.
                                            // Any other code falls back to Daily, so "W" gives
                                            // "/Create /SC Weekly".
                                            switch (frequency_IntervalX[wsC].ToString().Trim())
                                            {
                                                case "T":
                                                    wsArguments += "Minute";
                                                    break;
                                                case "H":
                                                    wsArguments += "Hourly";
                                                    break;
                                                case "D":
                                                    wsArguments += "Daily";
                                                    break;
                                                case "W":
                                                    wsArguments += "Weekly";
                                                    break;
                                                case "M":
                                                    wsArguments += "Monthly";
                                                    break;
                                                default:
                                                    wsArguments += "Daily";
                                                    break;
                                            }
                                            // /MO (the modifier, every N units) is added only for
                                            // a positive repeat count.
                                            if (int.Parse(frequency_Repeat_EveryX[wsC].ToString()) > 0)
                                            {
                                                wsArguments += " /MO " + frequency_Repeat_EveryX[wsC].ToString();
                                            }
                                            // Repetition options are nested: /DU needs a positive
                                            // /RI, and /K needs a positive /DU, so /K never
                                            // appears without both. The duration is padded to four
                                            // digits, for example 90 becomes "0090".
                                            if (int.Parse(frequency_Recur_EveryX[wsC].ToString()) > 0)
                                            {
                                                wsArguments += " /RI " + frequency_Recur_EveryX[wsC].ToString();
                                                if (int.Parse(frequency_DurationX[wsC].ToString()) > 0)
                                                {
                                                    wsArguments += " /DU " + int.Parse(frequency_DurationX[wsC].ToString()).ToString("0000");
                                                    if (int.Parse(frequency_Stop_RunningX[wsC].ToString()) > 0)
                                                    {
                                                        wsArguments += " /K ";
                                                    }
                                                }
                                            }
                                            // In install-config mode the stored start is replaced
                                            // with today and the site's configured time (its first
                                            // five characters). The loop also stops after the
                                            // first job in this mode.
                                            if (gAppFlagInstall_Config_Mode)
                                            {
                                                frequency_BgDateX[wsC] = DateTime.Now.ToString("yyyy-MM-dd");
                                                frequency_BgTimeX[wsC] = DS_Site_SchTskTime.ToString().Trim().Substring(0, 5);
                                            }
                                            else
                                            {
                                                // An empty begin date, or one earlier than now,
                                                // becomes today. A date that DateTime.Parse cannot
                                                // read throws and skips this job through the catch
                                                // below.
                                                if (string.IsNullOrEmpty(frequency_BgDateX[wsC].ToString()) || DateTime.Parse(frequency_BgDateX[wsC].ToString()) < DateTime.Now)
                                                {
                                                    frequency_BgDateX[wsC] = DateTime.Now.ToString("yyyy-MM-dd");
                                                }
                                            }
                                            // The start is built from date plus time. The time is
                                            // cut to five characters, or to four when the fifth is
                                            // ':'. For example, "9:30:00" gives "9:30" and
                                            // "09:30:00" gives "09:30". If that moment has already
                                            // passed (08:00 when it is now 10:00), the start moves
                                            // to tomorrow.
                                            if (DateTime.Parse(frequency_BgDateX[wsC].ToString() + " " + ((frequency_BgTimeX[wsC].ToString().Trim().Substring(0, 5).EndsWith(":")) ? frequency_BgTimeX[wsC].ToString().Trim().Substring(0, 4) : frequency_BgTimeX[wsC].ToString().Trim().Substring(0, 5))) < DateTime.Now)
                                            {
                                                frequency_BgDateX[wsC] = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
                                            }
                                            // /SD is added only when the start date is not today.
                                            if (frequency_BgDateX[wsC].ToString().Trim() != DateTime.Now.ToString("yyyy-MM-dd").Trim())
                                            {
                                                // The /SD date order follows the first letter of the
                                                // current culture's short date pattern. Y keeps
                                                // yyyy-MM-dd, M rearranges it to MM/dd/yyyy, and D
                                                // to dd/MM/yyyy. Any other first letter adds no /SD
                                                // at all.
                                                switch (System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.ToUpper().Substring(0, 1))
                                                {
                                                    case "Y":
                                                        wsArguments += " /SD " + frequency_BgDateX[wsC];
                                                        break;
                                                    case "M":
                                                        wsArguments += " /SD " + frequency_BgDateX[wsC].ToString().Trim().Substring(5, 2) + "/" + frequency_BgDateX[wsC].ToString().Trim().Substring(8, 2) + "/" + frequency_BgDateX[wsC].ToString().Trim().Substring(0, 4);
                                                        break;
                                                    case "D":
                                                        wsArguments += " /SD " + frequency_BgDateX[wsC].ToString().Trim().Substring(8, 2) + "/" + frequency_BgDateX[wsC].ToString().Trim().Substring(5, 2) + "/" + frequency_BgDateX[wsC].ToString().Trim().Substring(0, 4);
                                                        break;
                                                }
                                            }
                                            // /ST uses the same four-or-five-character time rule
                                            // as above. The task name is quoted so names with
                                            // spaces stay one argument, and /f replaces an
                                            // existing task of that name.
                                            wsArguments = wsArguments + " /ST " + ((frequency_BgTimeX[wsC].ToString().Trim().Substring(0, 5).EndsWith(":")) ? frequency_BgTimeX[wsC].ToString().Trim().Substring(0, 4) : frequency_BgTimeX[wsC].ToString().Trim().Substring(0, 5)) + "  /TN \"" + nameX[wsC].ToString().Trim() + "\"  /f "; // task name
                                            driverArguments = driverArguments + "  /TN \"" + nameX[wsC].ToString().Trim() + "\"  /F "; // task name

                                            // Credentials are added only for a non-blank user: /ru
                                            // and /rp on create (the account the task runs as), /U
                                            // and /P on delete.
                                            if (MkBtchSchAsUser.Trim() != "")
                                            {
                                                wsArguments = wsArguments + " /ru \"" + MkBtchSchAsUser + "\" /rp \"" + MkBtchSchAsPasw + "\" ";
                                                driverArguments = driverArguments + " /U \"" + MkBtchSchAsUser + "\" /P \"" + MkBtchSchAsPasw + "\" ";
                                            }
                                            // /rl HIGHEST asks for the task to run at the highest
                                            // run level.
                                            wsArguments += " /rl HIGHEST";
                                            // /TR is the command the task runs: the quoted
                                            // executable path, then the entity ID, "0" and the job
                                            // key, each in escaped quotes. This argument form
                                            // differs from the -e/-j form the shortcuts use.
                                            wsArguments = wsArguments + " /TR \"\\\"" + Application.ExecutablePath.ToString() + "\\\" \\\"" + vEntity_EntityID.ToString().Trim() + "\\\" \\\"0\\\" \\\"" + job_KeyX[wsC].ToString().Trim() + "\\\"\"";
                                            try
                                            {
                                                // linha holds a printable copy of each SchTasks
                                                // command line, used for logging.
                                                string linha = string.Empty;
                                                try
                                                {
                                                    // Delete previous schedule, if any
                                                    ProcessStartInfo wsStart = new ProcessStartInfo
                                                    {
                                                        UseShellExecute = true,
                                                        WindowStyle = ProcessWindowStyle.Hidden,
                                                        FileName = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\SchTasks.exe",
                                                        Arguments = driverArguments,
                                                        CreateNoWindow = true,
                                                        Verb = "runas"
                                                    };

                                                    // The delete command line is recorded before it
                                                    // runs; it is logged just before the create command.
                                                    linha = wsStart.FileName + " " + wsStart.Arguments;
                                                    if (!string.IsNullOrEmpty(MkBtchSchAsPasw))
                                                    {
                                                        // Masking happens only when a password is given. It
                                                        // hides both the user name and the password, so
                                                        // neither appears in the logged line.
                                                        linha = linha.Replace(MkBtchSchAsUser, "********").Replace(MkBtchSchAsPasw, "********");
                                                    }
                                                    // The runas verb needs UseShellExecute set to true.
                                                    // A failed delete, for example when no earlier task
                                                    // exists, is only logged and creation still goes
                                                    // ahead.
                                                    using (Process process = Process.Start(wsStart))
                                                    {
                                                        process.WaitForExit();
                                                        process.Close();
                                                    }
                                                }
                                                catch (Exception E)
                                                {
                                                    DSUtilLog(E.Message, GetExceptionInformation(E).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                                                }
                                                {
                                                    // Create new schedule
                                                    ProcessStartInfo wsStart = new ProcessStartInfo
                                                    {
                                                        UseShellExecute = true,
                                                        WindowStyle = ProcessWindowStyle.Hidden,
                                                        FileName = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\SchTasks.exe",
                                                        Arguments = wsArguments,
                                                        CreateNoWindow = true,
                                                        Verb = "runas"
                                                    };

                                                    // Logs the masked delete command line from above,
                                                    // then rebuilds linha for the create command.
                                                    DSUtilLog(linha, "_", gAppCnstETLProdNam, 0, true, gAppFlagDebugLevel_on, false, false);
                                                    linha = wsStart.FileName + " " + wsStart.Arguments;
                                                    if (!string.IsNullOrEmpty(MkBtchSchAsPasw))
                                                    {
                                                        linha = linha.Replace(MkBtchSchAsUser, "********").Replace(MkBtchSchAsPasw, "********");
                                                    }
                                                    DSUtilLog(linha, "_", gAppCnstETLProdNam, 0, true, gAppFlagDebugLevel_on, false, false);
                                                    // The create step's exit code is not read; success
                                                    // is judged afterwards from the query output.
                                                    using (Process process = Process.Start(wsStart))
                                                    {
                                                        process.WaitForExit();
                                                        process.Close();
                                                    }
                                                    // Redirecting the output streams requires
                                                    // UseShellExecute set to false, so the same start
                                                    // info is switched over and reused to query the task
                                                    // just created, in list format.
                                                    wsStart.UseShellExecute = false;
                                                    wsStart.RedirectStandardError = true;
                                                    wsStart.StandardErrorEncoding = System.Text.Encoding.UTF8;
                                                    wsStart.RedirectStandardOutput = true;
                                                    wsStart.StandardOutputEncoding = System.Text.Encoding.UTF8;
                                                    wsStart.RedirectStandardInput = true;
                                                    wsStart.Arguments = "/Query /TN \"" + nameX[wsC].ToString().Trim() + "\" /FO list ";
                                                    using (Process process = Process.Start(wsStart))
                                                    {
                                                        using (StreamReader reader = process.StandardOutput)
                                                        {
                                                            // Standard output is read to its end before standard
                                                            // error, and stderr is kept for the failure message.
                                                            string result = reader.ReadToEnd();
                                                            process.StandardOutput.ReadToEnd();
                                                            var wsOut = process.StandardError.ReadToEnd();
                                                            // Cuts everything up to and including the first line
                                                            // break found from position 2 on, which drops the
                                                            // header lines at the top of the list output.
                                                            if (result.Contains("\r\n"))
                                                            {
                                                                result = result.Substring(result.IndexOf("\r\n", 2) + 2);
                                                            }
                                                            // Collapses the padding after each label colon. For
                                                            // example, "Status:     Ready" becomes "Status:
                                                            // Ready".
                                                            while (result.Contains(":  "))
                                                            {
                                                                result = result.Replace(":  ", ": ");
                                                            }
                                                            // An empty query result means the task was not
                                                            // found. The job's block then reports failure
                                                            // together with SchTasks' error text; otherwise it
                                                            // reports success with the cleaned details.
                                                            if (result.Trim() == "")
                                                            {
                                                                RemResult = RemResult + "Schedule Creation failed. Run ETL+ \"As Admin\" and repeat this step.\r\n" + nameX[wsC].ToString().Trim() + "\r\nDetails: \r\n\r\n" + wsOut + "\r\n";
                                                            }
                                                            else
                                                            {
                                                                RemResult = RemResult + "Task Scheduled successfully!\r\n" + nameX[wsC].ToString().Trim() + "\r\nDetails: \r\n" + result.Replace("      ", "") + "\r\n";
                                                            }
                                                        }
                                                        process.WaitForExit();
                                                        process.Close();
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                DSUtilLog("Schedule creation failed. Run ETL+ \"As Admin\" and repeat this step. - " + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, true, gAppFlagDebugLevel_on, false, false);
                                                DSUtilLog("Schedule creation failed. Run ETL+ \"As Admin\" and repeat this step.", GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, true, false, gAppCnstCLActive, true);
                                                // This break leaves the whole job loop, so no later
                                                // job is scheduled after a process-start failure.
                                                // The two log calls above it write the detailed and
                                                // the short message under different output flags.
                                                break;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Catches errors from building the arguments, such as a
                                        // bad Substring or Parse. Only this job is skipped; the
                                        // loop continues.
                                        DSUtilLog("Task Scheduler failed to start: \r\n" + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, true, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                                    }
                                    finally
                                    {
                                        if (System.IO.File.Exists(Application.ExecutablePath.Replace(".exe", "_schtasks.bat")))
                                        {
                                            System.IO.File.Delete(Application.ExecutablePath.Replace(".exe", "_schtasks.bat"));
                                        }
                                    }
                                }
                            }
                            catch (Exception E)
                            {
                                DSUtilLog("Task Scheduler failed to start: \r\n" + E.Message, GetExceptionInformation(E).ToString(), gAppCnstETLProdNam, 1, true, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                            }
                            // In install-config mode only the first job is scheduled.
                            if (gAppFlagInstall_Config_Mode)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DSUtilLog("[DS ERROR: 0400L] - " + ex.Message, "_", gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
            }
            // Runs even when the work above failed. A supplied user is saved with its password,
            // but only when either one differs from the stored values, which avoids rewriting
            // parameters that have not changed.
            if (string.IsNullOrEmpty(MkBtchSchAsUser) == false)
            {
                if (savepWTS_User.Trim() != MkBtchSchAsUser.Trim() || savepWTS_Password.Trim() != MkBtchSchAsPasw.Trim())
                {
                    savepWTS_User = MkBtchSchAsUser;
                    savepWTS_Password = MkBtchSchAsPasw;
                    RENBELIX.RENBELIXParameters.SaveParameters();
                }

            }
            return RemResult;
        }
        /// <summary>
        /// Does its work only while the txDoc_IAgree setting is empty. It downloads the license,
        /// creates the agreement, removes four temporary documents once txDoc_About is set, shows
        /// the license dialog outside install-config mode, and clears the selected entity key. Any
        /// exception is logged as a local-access problem and ends the method.
        /// </summary>
        static public void DSLicenseandAgree()
        {
            try
            {
                if (string.IsNullOrEmpty(global::EvveRo.Properties.Settings.Default.txDoc_IAgree))
                {
                    Download_LICENSE();
                    Create_AGREEMENT();

                    // Clean temporary files used in the process of creating and ser up the application
                    if (!string.IsNullOrEmpty(global::EvveRo.Properties.Settings.Default.txDoc_About))
                    {
                        if (System.IO.File.Exists(FileTCIAgree))
                        {
                            System.IO.File.Delete(FileTCIAgree);
                        }
                        if (System.IO.File.Exists(FileTClAbout))
                        {
                            System.IO.File.Delete(FileTClAbout);
                        }
                        if (System.IO.File.Exists(FileCliAbout))
                        {
                            System.IO.File.Delete(FileCliAbout);
                        }
                        if (System.IO.File.Exists(FileClIAgree))
                        {
                            System.IO.File.Delete(FileClIAgree);
                        }
                    }

                    // The dialog is modal, so the method waits for the user to close it before
                    // clearing the selected entity key.
                    if (!gAppFlagInstall_Config_Mode)
                    {
                        DSLicense _DSAboutBox = new DSLicense();
                        _DSAboutBox.ShowDialog();
                    }
                    savepSelect_Entity_Entity_Key = string.Empty;
                }
            }
            catch (Exception ex)
            {
                DSUtilLog("PelvoTor ETL+ requires local access. User " + gAppEnv_DeviceUserName + " is unavailable, please update. Contact helpdesk@support-desk.example for assistance.", GetExceptionInformation(ex).ToString(), "Login PelvoTor", 0, true, false, gAppCnstCLActive, true);
                return;
            }
        }
        /// <summary>
        /// Synchronous refresh: ROnDemandBegin must succeed before RefreshProcess runs, and
        /// afterwards ROnDemandEnd and ReleaseAccess_Allowed run in that order. When Begin fails,
        /// the method logs and returns, so neither cleanup step runs.
        /// </summary>
        static public void RefreshOnDemand()
        {
            try
            {
                if (!ROnDemandBegin())
                {
                    DSUtilLog("Refresh On Demand [General Job Initialization Failure  " + RENBELIX.Model.DSToolkit.LineNumber().ToString() + "]", "_", gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, true, gAppCnstUIActive);
                    return;
                }
                RefreshProcess();
                ROnDemandEnd();
                // Release before access.
                ReleaseAccess_Allowed("");
            }
            catch (Exception ex)
            {
                DSUtilLog("Refresh On Demand [General Job Initialization Failure  " + RENBELIX.Model.DSToolkit.LineNumber().ToString() + "]" + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, true, gAppCnstUIActive);
            }
        }
        /// <summary>
        /// Asynchronous refresh. Installation_Update(1) is called outside the try, so its
        /// exceptions reach the awaiting caller. Everything after it is caught and logged here.
        /// </summary>
        static public async Task RefreshOnDemandAsync()
        {
            Installation_Update(1);
            try
            {
                // The previous cancellation source is disposed and a new one is stored, so each
                // run starts with an uncancelled token.
                cancelToken.Dispose();
                cancelToken = new CancellationTokenSource();
                if (!ROnDemandBegin())
                {
                    // A failed Begin is logged here only when a batch name is set; otherwise the
                    // method returns without logging.
                    if (!string.IsNullOrEmpty(DSCNTStpBatch))
                    {
                        DSUtilLog(string.Format("Refresh On Demand [General Job Initialization Failure  {0}", RENBELIX.Model.DSToolkit.LineNumber()), "_", gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, true, gAppCnstUIActive);
                    }
                    return;
                }
                RENBELIX.DSControlMetaData vRENBELIXMetaDataControl = new RENBELIX.DSControlMetaData();
                // The refresh itself runs as the metadata control's asynchronous ReadDataSource,
                // and End runs only after it completes without throwing.
                await vRENBELIXMetaDataControl.ReadDataSource();
                ROnDemandEnd();
            }
            catch (Exception ex)
            {
                DSUtilLog(string.Format("Refresh On Demand [General Job Initialization Failure {0}]", RENBELIX.Model.DSToolkit.LineNumber()) + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, true, gAppCnstUIActive);
            }
        }
        /// <summary>
        /// Returns true only if all checks pass: the gAppCnstCLActive flag is set, a data warehouse
        /// connection string exists, GetBatch leaves either a batch name or at least one refresh
        /// step, and a test connection opens. Each failed check returns false.
        /// </summary>
        static public Boolean ROnDemandBegin()
        {
            DSUtilLog("Refresh On Demand [RL " + RENBELIX.Model.DSToolkit.LineNumber().ToString() + "]", "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on, false, false);
            if (!gAppCnstCLActive)
            {
                return false;
            }
            // ActivateDataWarehouse is called when either the connection string or the server name
            // is empty, so it can be called twice. If the string is still empty afterwards, the
            // method stops.
            if (string.IsNullOrEmpty(vDataWarehouse_StringConnect))
            {
                ActivateDataWarehouse();
            }
            if (string.IsNullOrEmpty(vDataWarehouse_ServerName))
            {
                ActivateDataWarehouse();
            }
            if (string.IsNullOrEmpty(vDataWarehouse_StringConnect))
            {
                return false;
            }
            GetBatch();
            // When EnvrmIdPrcss equals this exact value, the refresh type is forced to 2.
            if (EnvrmIdPrcss == "1F8BFBFF000906EA")
            {
                savepiRefresh_Type = 2;
            }
            if (string.IsNullOrEmpty(DSCNTStpBatch) && dicRefreshSteps.Count == 0)
            {
                return false;
            }
            // Test vDataWarehouse Connection String
            if (!string.IsNullOrEmpty(vDataWarehouse_StringConnect))
            {
                try
                {
                    // The connection is opened and closed only to prove the credentials work; no
                    // query runs.
                    using (SqlConnection gAppCnstConnDataWarehouse = new SqlConnection(vDataWarehouse_StringConnect))
                    {
                        gAppCnstConnDataWarehouse.Open();
                        gAppCnstConnDataWarehouse.Close();
                    };
                }
                catch (Exception ex)
                {
                    // On a failed test, EnvrmMKLogBs is cleared. With the UI active, admin control
                    // on and no ArgUICode, the error is logged and the data warehouse dialog
                    // opens. Otherwise the error goes into ComandResult prefixed with "||".
                    EnvrmMKLogBs = string.Empty;
                    if (gAppCnstUIActive && gAppUIAdmCtl && string.IsNullOrEmpty(ArgUICode))
                    {
                        DSUtilLog("Connection to data warehouse failed.Please check the credentials: \r\n" + ex.Message + "\r\n\r\n[DS ERROR: DW404," + RENBELIX.Model.DSToolkit.LineNumber().ToString() + "] " + gAppCnstMessIPv4DataWarehouse, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                        CTDataWarehouse _CTDataWarehouse = new CTDataWarehouse();
                        _CTDataWarehouse.ShowDialog();
                    }
                    else
                    {
                        ComandResult = "||[DS ERROR: DW404," + RENBELIX.Model.DSToolkit.LineNumber().ToString() + "] Connection to data warehouse failed.Please check the credentials";
                    }
                    return false;
                }
            }
            else
            {
                EnvrmMKLogBs = string.Empty;
                DSUtilLog("[DS ERROR: DW404," + RENBELIX.Model.DSToolkit.LineNumber().ToString() + "] " + gAppCnstMessIPv4DataWarehouse, MaskConnectionSecret(vDataWarehouse_StringConnect), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Deletes the four per-run working files if they exist. A failed delete is logged under
        /// the file-log debug flag and does not stop the method, and the closing "End" line is
        /// logged in every case.
        /// </summary>
        static public void ROnDemandEnd()
        {
            try
            {
                if (File.Exists(FileNmAttSHT))
                {
                    System.IO.File.Delete(FileNmAttSHT);
                }
                if (File.Exists(FileNmAttSCS))
                {
                    System.IO.File.Delete(FileNmAttSCS);
                }
                if (File.Exists(FileNmSendLg))
                {
                    System.IO.File.Delete(FileNmSendLg);
                }
                if (File.Exists(FileNmResult))
                {
                    System.IO.File.Delete(FileNmResult);
                }
            }
            catch (Exception ex)
            {
                DSUtilLog("[DS ERROR: ERL 31," + RENBELIX.Model.DSToolkit.LineNumber().ToString() + "] - " + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 0, false, gAppFlagDebugFilelog_on, false, false);
            }
            DSUtilLog("End  [RL " + RENBELIX.Model.DSToolkit.LineNumber().ToString() + "]", "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on, false, false);
        }
    }
}
