using EvveRo.RENBELIX;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace EvveRo
{
    internal static partial class Default
    {
        #region Log

        private static readonly object DSLogLock = new object();

        /// <summary>
        /// Logs one message. header/description are the text and its detail ("_" or "" for none),
        /// contextname the product (and message box caption). withSql (or exitprocesserror) records
        /// the message in the cloud log [zLog_ETL] with ResultType = debuglevel; the local log file
        /// gets it when debugMode (the caller's debug flag) or the entity's HD log is on, and always
        /// for levels 1 to 59 (errors and events; 0 and 60 are traces, 100 user actions). commandLine
        /// adds the header to the run's Result file; withNotification shows it to a UI user.
        /// </summary>
        public static void DSUtilLog(string header, string description, string contextname, int debuglevel = 0, bool withSql = false, bool debugMode = false,
            bool commandLine = false, bool withNotification = false, bool exitprocesserror = false)
        {
            string detail = string.IsNullOrEmpty(description) || description == "_" || description == header ? "" : "\r\n\t\t" + description.Replace("\r\n", "\r\n\t\t");
            if (debugMode || gAppFlagDebugLogLocal_on || (debuglevel > 0 && debuglevel < 60))
                DSLogAppend(DSLogFileName(), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + header + detail);
            if (withSql || exitprocesserror)
                DSLogCloud(header, description, debuglevel);
            if (commandLine && !string.IsNullOrEmpty(FileNmResult))
                DSLogAppend(FileNmResult, header);
            if (withNotification && gAppCnstUIActive && !gAppCnstCLActive)
            {
                try { MessageBox.Show(header, contextname, MessageBoxButtons.OK, debuglevel == 0 ? MessageBoxIcon.Information : MessageBoxIcon.Warning); }
                catch { }
            }
        }

        // The same log under the other parameter names some callers write (Postgres/Oracle metadata,
        // Default.Settings.cs, Default.RefreshTable.cs). The level is long/short there so that positional calls
        // keep resolving to the method above.
        public static void DSUtilLog(string header, string description, string contextname, long loggingType, bool logWrite = false, bool isNotifications = false)
            => DSUtilLog(header, description, contextname, (int)loggingType, logWrite, isNotifications);

        public static void DSUtilLog(string header, string description, string contextname, long severity, bool sendMail, bool sendTcpMsg, bool commandLine = false, bool sendErrorAgRep = false)
            => DSUtilLog(header, description, contextname, (int)severity, sendMail, sendTcpMsg, commandLine, sendErrorAgRep);

        public static void DSUtilLog(string header, string description, string contextname, short debugLevel, bool sendMail, bool sendTcpMsg, bool commandLine = false, bool sendErrorAgRep = false)
            => DSUtilLog(header, description, contextname, (int)debugLevel, sendMail, sendTcpMsg, commandLine, sendErrorAgRep);

        public static void DSUtilLog(string header, string description, string contextname, bool strInfo_Level, bool flCleanInfrAlt = false)
            => DSUtilLog(header, description, contextname, 0, false, strInfo_Level, flCleanInfrAlt);

        /// <summary>The log file of this run (GetFilenames), else "Log ETL Environment.txt" in the work folder.</summary>
        private static string DSLogFileName()
        {
            if (!string.IsNullOrEmpty(FileNmAttLOG)) return FileNmAttLOG;
            return string.IsNullOrEmpty(PathDirectoryWork) ? null : PathDirectoryWork.TrimEnd('\\') + "\\Log ETL Environment.txt";
        }

        private static void DSLogAppend(string file, string text)
        {
            if (string.IsNullOrEmpty(file)) return;
            try { lock (DSLogLock) File.AppendAllText(file, text + "\r\n"); }
            catch { }
        }

        /// <summary>Writes one row into the metadata log table; a failure is not logged again.</summary>
        private static void DSLogCloud(string header, string description, int level)
        {
            if (string.IsNullOrEmpty(sMetaDataSystem_StringConnect)) return;
            Func<string, object> intOrNull = s => int.TryParse(s, out int i) ? (object)i : DBNull.Value;
            try
            {
                using (var cn = new SqlConnection(sMetaDataSystem_StringConnect))
                using (var cmd = new SqlCommand("INSERT INTO " + vMetaDataSystem_zLog_ETLName + " ([DeviceUserName],[Entity_Key],[EntityID],[RefreshRunID],[Job_Key],[User_Key],[Desc],[SDescription],[ResultType]) " +
                                                "VALUES (@DeviceUserName,@Entity_Key,@EntityID,@RefreshRunID,@Job_Key,@User_Key,@Desc,@SDescription,@ResultType)", cn))
                {
                    cmd.Parameters.AddWithValue("@DeviceUserName", (gAppEnv_DeviceUserName ?? "").Replace("''", "'"));
                    cmd.Parameters.AddWithValue("@Entity_Key", intOrNull(vEntity_Key));
                    cmd.Parameters.AddWithValue("@EntityID", string.IsNullOrEmpty(vEntity_EntityID) ? (object)DBNull.Value : vEntity_EntityID);
                    cmd.Parameters.AddWithValue("@RefreshRunID", Entity_Instance ?? "");
                    cmd.Parameters.AddWithValue("@Job_Key", intOrNull(DSCNTStpBatch));
                    cmd.Parameters.AddWithValue("@User_Key", intOrNull(vUser_Key));
                    cmd.Parameters.AddWithValue("@Desc", header ?? "");
                    cmd.Parameters.AddWithValue("@SDescription", description ?? "");
                    cmd.Parameters.AddWithValue("@ResultType", level);
                    cn.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            catch { }
        }

        /// <summary>Writes the text to the log file at once, whatever the debug settings.</summary>
        public static void DSlogNow(string text) => DSLogAppend(DSLogFileName(), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + text);

        /// <summary>Writes a debug trace line to the log file; callers check their debug flag first.</summary>
        public static void DSDebugMode(string text) => DSLogAppend(DSLogFileName(), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + "(Debug) " + text);

        /// <summary>
        /// Applies the entity's debug level (Settings: 0 cloud log only, 1 cloud and HD log, 2 and 3
        /// HD log levels 1 and 2) to the local debug flags.
        /// </summary>
        public static void DSDebugvalidate()
        {
            gAppFlagDebugLogLocal_on = vEntity_DebugLevel >= 1;
            gAppFlagDebugMapping_on = vEntity_DebugLevel >= 2;
            gAppFlagDebugFilelog_on = vEntity_DebugLevel >= 3;
        }

        /// <summary>Type, message, source and stack of the exception and of each inner exception.</summary>
        public static string GetExceptionInformation(Exception ex)
        {
            var sb = new StringBuilder();
            for (Exception e = ex; e != null; e = e.InnerException)
                sb.AppendLine(e.GetType().FullName + ": " + e.Message).AppendLine("   Source: " + e.Source + ", Method: " + e.TargetSite).AppendLine(e.StackTrace);
            return sb.ToString().TrimEnd();
        }

        #endregion

        #region SQL text helpers

        /// <summary>Wraps a name in SQL Server brackets unless it is bracketed already: Orders -> [Orders].</summary>
        public static string DSBracket(string s)
        {
            if (s == null) return null;
            string t = s.Trim();
            return t.StartsWith("[") && t.EndsWith("]") ? t : "[" + t + "]";
        }

        /// <summary>Removes every bracket: "[dbo].[Orders]" -> "dbo.Orders"; trimmed unless bTrim is false.</summary>
        public static string DSUnBracket(string s, bool bTrim = true)
        {
            if (s == null) return null;
            string t = s.Replace("[", "").Replace("]", "");
            return bTrim ? t.Trim() : t;
        }

        public static string DSLowerUnBracket(string s) => DSUnBracket(s)?.ToLower();

        /// <summary>"A, [B],C" -> "[A],[B],[C]"; commas inside brackets do not split.</summary>
        public static string DSSplitColumnCommaWithBracket(string s)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            var parts = new System.Collections.Generic.List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i <= s.Length; i++)
            {
                if (i == s.Length || (s[i] == ',' && depth == 0))
                {
                    string p = s.Substring(start, i - start).Trim();
                    if (p != "") parts.Add(DSBracket(p));
                    start = i + 1;
                }
                else if (s[i] == '[') depth++;
                else if (s[i] == ']' && depth > 0) depth--;
            }
            return string.Join(",", parts);
        }

        public static int DSCharOccur(string s, char c) => s == null ? 0 : s.Count(x => x == c);

        /// <summary>Number of non-overlapping occurrences of sub in s.</summary>
        public static int DSStringOccur(string s, string sub)
        {
            if (string.IsNullOrEmpty(s) || string.IsNullOrEmpty(sub)) return 0;
            int n = 0;
            for (int i = s.IndexOf(sub, StringComparison.Ordinal); i >= 0; i = s.IndexOf(sub, i + sub.Length, StringComparison.Ordinal)) n++;
            return n;
        }

        /// <summary>True when the SQL text has an AS alias (" AS ", " AS[", "]AS ", "]AS[").</summary>
        public static bool DSStringContainsAS(string s) => s != null && Regex.IsMatch(s, @"(\s|\])AS(\s|\[)", RegexOptions.IgnoreCase);

        /// <summary>Doubles single quotes so the value can stand inside a SQL string literal.</summary>
        public static string DSQuotMarks(this string s) => s?.Replace("'", "''");

        /// <summary>String.Replace with a StringComparison (net48 has none).</summary>
        public static string DSReplace(string str, string oldValue, string newValue, StringComparison comparison)
        {
            if (string.IsNullOrEmpty(str) || string.IsNullOrEmpty(oldValue)) return str;
            var sb = new StringBuilder();
            int pos = 0;
            for (int i = str.IndexOf(oldValue, comparison); i >= 0; i = str.IndexOf(oldValue, pos, comparison))
            {
                sb.Append(str, pos, i - pos).Append(newValue);
                pos = i + oldValue.Length;
            }
            return sb.Append(str, pos, str.Length - pos).ToString();
        }

        /// <summary>Removes double quotes (quoted identifiers, quoted names in address lists).</summary>
        public static string DSUnWithoutHarps(string s) => s?.Replace("\"", "");

        /// <summary>The text without quote marks (an address list may hold them), for the SQL-injection check.</summary>
        public static string DSWithoutHarps(string s) => s?.Replace("'", "").Replace("\"", "");

        /// <summary>Replaces tab characters with spaces.</summary>
        public static string ClearTabulator(this string s) => s?.Replace("\t", " ");

        private static void DSKeywordsReady()
        {
            lock (DSLogLock)
                if (DSKeyword.ResrvKeyWord.Count == 0) DSKeyword.BeginKeyWord();
        }

        /// <summary>
        /// A column or table name as it can stand in SQL Server text: bracketed when it is a reserved
        /// word, holds a special character or starts with a digit or '_' (DSKeyword lists), else as is.
        /// </summary>
        public static string DSValidColumn(string name)
        {
            if (string.IsNullOrEmpty(name) || name.StartsWith("[")) return name;
            DSKeywordsReady();
            bool plain = !DSKeyword.ResrvKeyWord.Contains(name.ToUpper()) && !DSKeyword.StartKeyWord.Contains(name.Substring(0, 1))
                         && !DSKeyword.SpecialKeyWord.Any(k => name.Contains(k));
            return plain ? name : DSBracket(name);
        }

        /// <summary>Password rule: at least 12 characters with upper case, lower case, number and special character.</summary>
        public static bool DSValidPass(string pass)
        {
            if (pass == null || pass.Length < 12) return false;
            DSKeywordsReady();
            Func<System.Collections.Generic.List<string>, bool> has = list => pass.Any(c => list.Contains(c.ToString()));
            return has(DSKeyword.PSWUpperChar) && has(DSKeyword.PSWLowerChar) && has(DSKeyword.PSWNumberChar) && has(DSKeyword.PSWSpecialChar);
        }

        /// <summary>False when the typed value holds an SQL-injection pattern or command (DSKeyword lists).</summary>
        public static bool DSFreeFrom_SQLInjection(string s)
        {
            if (string.IsNullOrEmpty(s)) return true;
            DSKeywordsReady();
            string u = s.ToUpper();
            return !DSKeyword.SQLInjectionKeyWord.Any(k => u.Contains(k)) && !DSKeyword.CMDInjectionKW.Any(k => u.Contains(k));
        }

        #endregion

        #region Interface, environment and process

        public static string sInterface_footnote = string.Empty;

        /// <summary>Builds the footnote the screens show: entity, data warehouse and version.</summary>
        public static void DSGetInterface_footnote()
        {
            string dw = string.Join(".", new[] { vDataWarehouse_ServerName, vDataWarehouse_DBName, vDataWarehouse_Schema }.Where(x => !string.IsNullOrEmpty(x)));
            sInterface_footnote = (string.IsNullOrEmpty(vEntity_Name_Entity) ? "" : vEntity_Name_Entity + (string.IsNullOrEmpty(vEntity_EntityID) ? "" : " (" + vEntity_EntityID + ")") + "   ")
                                  + (dw == "" ? "" : "DW: " + dw + "   ") + gAppCnstETLProdNam + " " + gAppCnstETLVerFull;
        }

        /// <summary>
        /// Prepares the warehouse log tables script (zLog_TableStats, zLog_ETL, zEntity) for the
        /// entity: EnvrmMKLogBs holds the template, EnvrmMKLogSt the script that the next statement
        /// load runs once on the warehouse, in its default schema.
        /// </summary>
        public static void DSGetEnvrmMKLogSt()
        {
            EnvrmMKLogBs = DSCNTCrtLogSt + gAppCstLineSkip + DSCNTCrtLogSm + gAppCstLineSkip + DSCNTrtTblEt;
            string schema = string.IsNullOrEmpty(vDataWarehouse_Schema_Default) ? "dbo" : vDataWarehouse_Schema_Default.Trim();
            EnvrmMKLogSt = EnvrmMKLogBs.Replace("zPelvoTor", schema).Replace("<@EntityID@>", (vEntity_EntityID ?? "").Trim()).Replace("<@Entity_Key@>", string.IsNullOrEmpty(vEntity_Key) ? "NULL" : vEntity_Key.Trim());
        }

        public static int savepLogin_Count = 0;
        public static DateTime savepLogin_WaitTime = DateTime.Now.AddMinutes(-5);
        public static int savepOnDemand_StartP = 0;
        public static int savepOnDemand_StartC = 0;
        public static int savepiRefresh_Type = 0;

        /// <summary>The data source of the table selected in the main screen.</summary>
        public static int CurrentDataSourceKeyDW { get => _currentDataSourceKey; set => _currentDataSourceKey = value; }

        /// <summary>Stages for RENBELIXMapping.DisplayInfoStructure: start the structure text, add to it.</summary>
        public enum ProgressControl { Increment = 0, Aggregate = 1 }

        /// <summary>The agent's application name: its exe sits beside this one under this name.</summary>
        public static string ApplicationAgentName => AppServiceAgentName;

        /// <summary>Ends the program: closes the forms, then the process with its background threads.</summary>
        public static void ETLExit()
        {
            Application.Exit();
            Environment.Exit(0);
        }

        [DllImport("user32.dll", EntryPoint = "SetWindowTextW", CharSet = CharSet.Unicode)]
        private static extern bool SetWindowTextW(IntPtr hWnd, string text);

        /// <summary>Sets a window title: Win32 on Windows; elsewhere only a form of this process.</summary>
        public static void SetWindowText(IntPtr hWnd, string text)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) { SetWindowTextW(hWnd, text); return; }
            Control c = Control.FromHandle(hWnd);
            if (c != null) c.Text = text;
        }

        /// <summary>True when a TCP listener can be started on the port.</summary>
        public static bool CanStartServer(int port)
        {
            try
            {
                var listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
                listener.Stop();
                return true;
            }
            catch (SocketException) { return false; }
        }

        /// <summary>True when no other entity in the metadata has this EntityID.</summary>
        public static bool CheckEntityID(string entityID)
        {
            using (var cn = new SqlConnection(sMetaDataSystem_StringConnect))
            using (var cmd = new SqlCommand("SELECT COUNT(*) FROM [Entity] WITH (NOLOCK) WHERE [EntityID] = @EntityID AND [Entity_Key] <> @Entity_Key", cn))
            {
                cmd.Parameters.AddWithValue("@EntityID", (entityID ?? "").Trim());
                cmd.Parameters.AddWithValue("@Entity_Key", int.TryParse(vEntity_Key, out int k) ? k : -1);
                cn.Open();
                return Convert.ToInt32(cmd.ExecuteScalar()) == 0;
            }
        }

        #endregion
    }
}
