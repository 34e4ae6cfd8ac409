/*
 * Starts the program: it turns the command line into switches and Default flags, records the
 * process ID and bitness, prepares the work and scratch folders, and loads the program-data
 * parameters. It then makes sure a metadata connection string exists and exits when none is given.
 * After that it takes one path: -ue runs the upgrade and exits; otherwise an entity comes from -e
 * or, with no job, from the login dialog. After GetRegister, -rd maps one source and exits, a job
 * refreshes on a background thread under the taskbar icon, and any other run opens the main
 * window.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using EvveRo.GALVAZA.Settings;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;

namespace EvveRo
{
    internal static class Program
    {
        /// <summary>
        /// Reads the switches the program writes into its own command lines: "-e entity -j job [-d]"
        /// (desktop shortcut, agent), "entityID 0 job" (scheduled task), "-rd dataSourceKey",
        /// "-e entity -ui log", "-ue -dv device -ex exe" and "-uc device" (upgrade).
        /// </summary>
        public static Dictionary<string, string> ReadArguments(string[] args)
        {
            // Keys are the lower-cased switches, and each value is the words after its switch
            // joined by single spaces, or empty for a bare switch. Example: -E Big Shop -j 7 -d
            // gives -e = "Big Shop", -j = "7" and -d = "".
            var switches = new Dictionary<string, string>();
            // The scheduled-task form needs exactly three words, the first not a switch and the
            // second literally 0, so E1 0 7 becomes -e E1 -j 7.
            if (args.Length == 3 && !args[0].StartsWith("-") && args[1] == "0")
                args = new[] { "-e", args[0], "-j", args[2] };
            string current = null;
            foreach (string arg in args)
            {
                // Words before the first switch are dropped because current is still null. A
                // repeated switch starts again from empty, so its last occurrence wins.
                if (arg.StartsWith("-")) { current = arg.ToLower(); switches[current] = string.Empty; }
                else if (current != null) switches[current] = (switches[current] + " " + arg).Trim();
            }
            Default.ArgUICode = switches.TryGetValue("-ui", out string ui) ? ui : string.Empty;
            Default.gAppFlagDebugLevel_on = switches.ContainsKey("-d");
            // The mere presence of -j marks a command-line run, even when it has no value.
            if (switches.TryGetValue("-j", out string job))
            {
                Default.DSCNTStpBatch = job;
                Default.gAppCnstCLActive = true;
            }
            return switches;
        }

        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // This must come first because the branches below read gAppCnstCLActive, which
            // ReadArguments sets.
            var switches = ReadArguments(args);
            switches.TryGetValue("-e", out string entity);
            Default.EnvrmProcessID = Process.GetCurrentProcess().Id.ToString();
            Default.EnvrmPltfmBits = Environment.Is64BitProcess ? 64 : 32;

            try { Default.SetPathDirectoryWork(); }
            catch (ArgumentOutOfRangeException)
            {
                // Mono has no common documents: the work folder goes beside the program data.
                Default.PathDirectoryWork = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Default.Companyfolder) + "\\";
                Default.CreateFolders(Default.PathDirectoryWork);
            }
            // GetFilenames empties this scratch folder; logs stay in the work folder.
            Default.CreateFolders(Default.PathDirectoryUAPP = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Default.Companyfolder) + "\\");
            RENBELIXParameters.GetProgramDataParams(new RENBELIXCommonApplicationData(Default.Companyfolder, Default.Applicationfolder, true));

            if (string.IsNullOrEmpty(Default.saveAlternativeMetadata))
                new DSAlternativeMetadata().ShowDialog();
            if (string.IsNullOrEmpty(Default.saveAlternativeMetadata))
                return;
            Default.sMetaDataSystem_StringConnect = Default.saveAlternativeMetadata;
            // Any letter case of true also points the warehouse at the same connection; null or
            // any other value keeps the warehouse's current string.
            if (Default.saveIsAlternativeMetadata != null && Default.saveIsAlternativeMetadata.ToLower() == "true")
                Default.vDataWarehouse_StringConnect = Default.saveAlternativeMetadata;

            // This is checked before entity selection and login, so an upgrade needs neither;
            // device or exe is null when its switch is missing.
            if (switches.ContainsKey("-ue"))
            {
                switches.TryGetValue("-dv", out string device);
                switches.TryGetValue("-ex", out string exe);
                Default.SRV_Update_ETL(device, exe, Environment.Is64BitProcess ? 64 : 32, entity, "");
                return;
            }

            // An entity named with -e wins. With a job but no entity, neither branch runs and
            // vEntity_Key keeps whatever it already holds.
            if (!string.IsNullOrEmpty(entity))
            {
                if (!SelectEntity(entity))
                {
                    Default.DSUtilLog("Entity " + entity + " not found", "_", Default.gAppCnstETLProdNam, 1);
                    return;
                }
            }
            else if (!Default.gAppCnstCLActive)
            {
                Default.gAppCnstUIActive = true;
                new DSLoginId().ShowDialog();
                if (Default.gAppLoginFail)
                    return;
                Default.vEntity_Key = Default.savepSelect_Entity_Entity_Key;
            }

            Default.GetRegister(true, 0, "");

            // This is reached only after an entity is chosen, so -rd on its own goes through login
            // first; int.Parse throws on a non-numeric key, and Wait blocks until the mapping
            // ends.
            if (switches.TryGetValue("-rd", out string dataSourceKey))
            {
                DSDatasource.MappingDatasource(false, int.Parse(dataSourceKey)).Wait();
                return;
            }

            if (Default.gAppCnstCLActive)
            {
                new Thread(() => { Default.RefreshOnDemand(); Default.DSTskbrLGMode = -1; }) { IsBackground = true }.Start();
                // DSMScheduler shows the progress; DSTaskbar ends the run at DSTskbrLGMode -1.
                new DSMScheduler().Show();
                Application.Run(new NotifyIcon.DSTaskbar());
                return;
            }

            Default.gAppCnstUIActive = true;
            Default.AsyncUICntrlUserWatchDog_Clock();
            Default.AsyncUICntrlEnableTableItems_Clock();
            Default.AsyncUICntrlEnableDataSource_Clock();
            Default.AsyncUICntrlEnableAgentAtive_Clock();
            Application.Run(new DSMain());
        }

        /// <summary>Makes the entity named on the command line (its EntityID or name) the current one.</summary>
        private static bool SelectEntity(string entity)
        {
            using (var conn = new SqlConnection(Default.sMetaDataSystem_StringConnect))
            {
                conn.Open();
                // Only enabled rows are searched, matched either by EntityID or by name against
                // the trimmed argument.
                var cmd = new SqlCommand("SELECT TOP 1 Entity_Key, EntityID, Name_Entity FROM [Entity] WHERE [Enabled] = 1 AND (EntityID = @Entity OR Name_Entity = @Entity)", conn);
                cmd.Parameters.AddWithValue("@Entity", entity.Trim());
                using (var reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                        return false;
                    Default.vEntity_Key = Default.savepSelect_Entity_Entity_Key = reader[0].ToString();
                    Default.vEntity_EntityID = reader[1].ToString().Trim();
                    Default.savepSelect_Entity_Name_Entity = reader[2].ToString().Trim();
                    return true;
                }
            }
        }
    }
}
