/*
 * Drives the program's WinForms windows by reflection against a freshly reset test database. Each
 * test opens a window, often modally, and lets Drive's timer find it, fill its private controls
 * and call its private handlers before closing it. The test then checks the rows written to the
 * metadata or warehouse database. Drive's watchdog closes every message box and returns their
 * texts, so most tests pass only when no box appeared. All tests share Default's static state, so
 * Reset or MainWindowTests.Seed runs first, and values changed for one test are restored
 * afterwards, mostly in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EvveRo.RENBELIX.Model;
using Xunit;

namespace EvveRo.Tests
{
    public class FormTests
    {
        /// <summary>
        /// Both public and private instance members, because the controls and event handlers
        /// reached here are private fields and methods of the forms.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>Runs open (which may show a modal form) while a timer acts once on the first shown form of type formType and
        /// another closes every message box (their texts are returned) and, after 60 s, every form.</summary>
        static List<string> Drive(Type formType, Action open, Action<Form> act)
        {
            var boxes = new List<string>();
            DateTime start = DateTime.Now;
            // Both timers are WinForms timers on the test thread, so they keep ticking inside the
            // modal loop that open() starts, which is how act reaches a form shown by ShowDialog.
            var actor = new Timer { Interval = 50 };
            var watchdog = new Timer { Interval = 50 };
            actor.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => formType.IsInstanceOfType(f) && f.Visible);
                if (form == null) return;
                // Stopped before act runs, so act runs exactly once even when act itself starts a
                // nested modal loop, such as an inner Drive, during which this timer would tick
                // again.
                actor.Stop();
                act(form);
            };
            watchdog.Tick += (s, e) =>
            {
                // ToList takes a snapshot, because Close removes forms from OpenForms while the
                // loop is still walking it.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f.GetType().FullName.Contains("MessageBox"))
                    {
                        // The message text comes from a private msgbox_text field; where the box
                        // type has no such field, the ?. gives null and only the caption and ": "
                        // are recorded.
                        boxes.Add(f.Text + ": " + f.GetType().GetField("msgbox_text", Any)?.GetValue(f));
                        f.Close();
                    }
                    else if ((DateTime.Now - start).TotalSeconds > 60)
                    {
                        boxes.Add("timeout: " + f.Name);
                        f.Close();
                    }
            };
            actor.Start();
            watchdog.Start();
            // The finally stops both timers even when open throws, so neither ticks into the next
            // test.
            try { open(); }
            finally { actor.Stop(); watchdog.Stop(); }
            return boxes;
        }

        /// <summary>
        /// Throws NullReferenceException when the form has no field of that name, which fails the
        /// test at the misspelled control.
        /// </summary>
        static object Field(object o, string name) => o.GetType().GetField(name, Any).GetValue(o);
        static void Set(object o, string control, string text) => ((Control)Field(o, control)).Text = text;
        /// <summary>
        /// The handler gets the form itself as sender and EventArgs.Empty, so only handlers with
        /// the (object, EventArgs) signature can be called this way.
        /// </summary>
        static void Call(object o, string handler) => o.GetType().GetMethod(handler, Any).Invoke(o, new object[] { o, EventArgs.Empty });

        /// <summary>The test entity in the windowed (not command-line) mode, with the process id Main sets and the edit lock free.</summary>
        static void Reset()
        {
            TestDatabase.Reset();
            Default.gAppCnstCLActive = false;
            // Clears the command-line batch and UI code, so nothing left by an earlier test is
            // taken as a batch to run.
            Default.DSCNTStpBatch = Default.ArgUICode = string.Empty;
            Default.EnvrmProcessID = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
            Default.gAppFlagLockedmode = true;
        }

        [Fact]
        public void EachSourceFormSavesItsKind()
        {
            Reset();
            string folder = TestDatabase.WorkFolder;
            // Each row holds the source type, the control that takes the source's name, the save
            // handler, and fill as flat pairs of control name and text.
            var kinds = new (DataSource_Type type, string alias, string handler, string[] fill)[]
            {
                (DataSource_Type.MSSQL, "tDNS", "button1_Click", new[] { "tServerName", TestDatabase.Server, "cDBName", TestDatabase.WarehouseDb }),
                (DataSource_Type.ODBC, "tAlias", "bSaveN_Click", new string[0]),
                (DataSource_Type.ODATA, "tAlias", "bSaveN_Click", new[] { "tURL", "http://127.0.0.1:8099/odata" }),
                (DataSource_Type.EXCEL, "tDNS", "bSaveN_Click", new[] { "FilePath", folder + "book.xlsx" }),
                (DataSource_Type.CSV, "tDNS", "bSaveN_Click", new[] { "FilePath", folder }),
                (DataSource_Type.ACCESS, "tDNS", "bSaveN_Click", new[] { "FilePath", folder + "base.accdb" }),
                (DataSource_Type.POSTGRES, "tAlias", "bSaveN_Click", new[] { "tServerName", "127.0.0.1", "Database", "pg" }),
                (DataSource_Type.GSHEET, "tAlias", "bSaveN_Click", new[] { "tSheetID", "sheet1", "tRange", "Sheet1" }),
                (DataSource_Type.MYSQL, "tDNS", "bSaveN_Click", new[] { "tServerName", "127.0.0.1", "cDBName", "my" }),
                (DataSource_Type.ORACLE, "tAlias", "bSaveN_Click", new[] { "tServerName", "127.0.0.1", "tService", "ora" }),
            };
            // Indexed by forms[(int)kind.type], so the order must follow the DataSource_Type
            // values; MSSQL, whose TypeID is 0, comes first.
            var forms = new[] { typeof(CTDataSSQL), typeof(CTDataSODBC_DNSs), typeof(CTDataSOdata), typeof(CTDataSExcel), typeof(CTDataSTextCSV), typeof(CTDataAccess),
                typeof(CTDataSPostgres), typeof(CTDataSGSheet), typeof(CTDataSMySql), typeof(CTDataSOracle) };
            var failures = new List<string>();
            foreach (var kind in kinds)
            {
                // A new source in the "new" slot (key 0), as DSMain's add-source menus make it.
                var ds = new DSDatasource { vDataSource_TypeID = (int)kind.type };
                // Every writable string property is set to empty, so the form's load code meets
                // empty strings rather than nulls.
                foreach (var p in typeof(DSDatasource).GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite))
                    p.SetValue(ds, string.Empty);
                ds.vDataSource_Name = ds.vDataSource_Alias = Default.SDataSource_NewName + kind.type;
                ds.vDataSource_ODBC_DNS = "TestDSN";
                Default.dicDataSource[0] = ds;
                // The saved row is later found by this name, for example "SrcCSV" for the CSV
                // kind.
                string name = "Src" + kind.type;
                try
                {
                    var boxes = Drive(forms[(int)kind.type], () => Default.ConfigDTSource(kind.type, 0), form =>
                    {
                        // The form's changeDsButton1 holds a context menu dsMenu whose items carry
                        // a source type in Tag. It must offer every other kind, in the same order
                        // as kinds, and never the form's own kind.
                        var menu = (ContextMenuStrip)Field(Field(form, "changeDsButton1"), "dsMenu");
                        var offered = menu.Items.Cast<ToolStripItem>().Select(i => (DataSource_Type)i.Tag);
                        if (!offered.SequenceEqual(kinds.Select(k => k.type).Where(t => t != kind.type))) failures.Add($"{kind.type}: offers {string.Join(",", offered)}");
                        // Walks fill two entries at a time; for the MSSQL row, i = 0 sets
                        // tServerName and i = 2 sets cDBName.
                        for (int i = 0; i < kind.fill.Length; i += 2) Set(form, kind.fill[i], kind.fill[i + 1]);
                        Set(form, kind.alias, name);
                        Call(form, kind.handler);
                        form.Close();
                    });
                    // A kind passes only when no message box appeared and the stored TypeID equals
                    // its enum value, for example (int)DataSource_Type.CSV for the CSV row.
                    object typeId = TestDatabase.Scalar(TestDatabase.MetadataDb, $"SELECT TypeID FROM DataSource WHERE Name = '{name}'");
                    if (boxes.Count > 0 || !Equals(typeId, (int)kind.type)) failures.Add($"{kind.type}: TypeID {typeId}; {string.Join(" | ", boxes)}");
                }
                catch (Exception ex) { failures.Add($"{kind.type}: {ex.GetBaseException().Message}"); }
                // Runs after the catch, so slot 0 is cleared for the next kind even when this one
                // failed.
                Default.dicDataSource.Remove(0);
            }
            Assert.True(failures.Count == 0, string.Join("\n", failures));
        }

        [Fact]
        public void MySqlFormKeepsASaveTheEditLockBlocksOpenAndUnconnected()
        {
            Reset();
            var ds = new DSDatasource { vDataSource_TypeID = (int)DataSource_Type.MYSQL };
            foreach (var p in typeof(DSDatasource).GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite))
                p.SetValue(ds, string.Empty);
            ds.vDataSource_Name = ds.vDataSource_Alias = Default.SDataSource_NewName + DataSource_Type.MYSQL;
            Default.dicDataSource[0] = ds;
            // Reset to empty in the finally below, so later tests find the entity unblocked.
            Default.UserUIWDScBlockUse = "|Main|";   // another user saved the entity meanwhile
            var results = new List<DialogResult>();
            List<string> boxes;
            try
            {
                boxes = Drive(typeof(CTDataSMySql), () => Default.ConfigDTSource(DataSource_Type.MYSQL, 0), form =>
                {
                    foreach (var (control, text) in new[] { ("tDNS", "Parts"), ("tServerName", "127.0.0.1"), ("tPort", "3307"), ("cDBName", "my") })
                        Set(form, control, text);
                    // Connect, then Save: each leaves the form open (no dialog result) with the user's settings.
                    foreach (string button in new[] { "BCommit", "BSave" })
                    {
                        ((Button)Field(form, button)).PerformClick();
                        // DialogResult is read after each click; "None" for both clicks means
                        // neither Connect nor Save closed the form.
                        results.Add(form.DialogResult);
                    }
                    form.Close();
                });
            }
            finally { Default.UserUIWDScBlockUse = string.Empty; Default.dicDataSource.Remove(0); }
            // With the block set, every box must say the entity cannot be saved, nothing is
            // confirmed, the source is not connected, and no DataSource row is written.
            Assert.Equal("None None", string.Join(" ", results));
            Assert.All(boxes, b => Assert.Contains("cannot be saved", b));
            Assert.False(Default.ConfirmReturn);
            Assert.NotEqual(DataSourceStatus.Connected, ds.vDataSource_Status);
            Assert.Equal(0, TestDatabase.Scalar(TestDatabase.MetadataDb, "SELECT COUNT(*) FROM DataSource"));
        }

        [Fact]
        public void JobWindowListsTheJobAndSavesItsStepsAndSchedule()
        {
            Reset();
            // Job Nightly starts at 08:00 and repeats every 1. Of its two Type 4 scripts, only
            // Backup has a step, so the tree should show Backup checked and Cleanup unchecked.
            TestDatabase.Execute(TestDatabase.MetadataDb, @"
                INSERT INTO Job(Entity_Key, EntityID, Name_Job, [Enabled], [Status], JobType, Loadtype, AllTables, DS_Agent, DeviceName, Frequency_BgTime, Frequency_Repeat_Every)
                    VALUES (1, N'ACME', N'Nightly', 1, 0, N'E', 0, 0, 1, N'', N'08:00:00', 1);
                INSERT INTO Script(Entity_Key, [Type], ScriptName, SPParameters, [Status]) VALUES (1, 4, N'Backup', N'Backup,/bin/true,,', 0), (1, 4, N'Cleanup', N'Cleanup,/bin/true,,', 0);
                INSERT INTO JobStep(Entity_Key, Job_Key, LineID, [Type], Script_Key, [Status], [Enabled]) VALUES (1, 1, 1, 4, 1, 0, 1);");
            DateTime before = DateTime.Now;
            string listed = null;
            var boxes = Drive(typeof(DSMScheduler), () => new DSMScheduler().ShowDialog(), form =>
            {
                var nodes = ((TreeView)Field(form, "CtrlTVNodes")).Nodes.Cast<TreeNode>();
                // Built from the first grid row's first cell and each tree node's text, with "+"
                // for checked and "-" for unchecked nodes.
                listed = ((DataGridView)Field(form, "BatchList")).Rows[0].Cells[0].Value + ": " + string.Join(", ", nodes.Select(n => n.Text + (n.Checked ? "+" : "-")));
                // Checking Cleanup should add a second enabled step when the schedule is
                // committed; the assertion below expects 2.
                nodes.First(n => n.Text == "Cleanup").Checked = true;
                ((NumericUpDown)Field(form, "nRecurEvery")).Value = 30;
                ((CheckBox)Field(form, "Repeat_task")).Checked = true;
                Call(form, "DSDWCommitEntitySchedule");
                form.Close();
            });
            Assert.Empty(boxes);
            Assert.Equal("Nightly: Backup+, Cleanup-", listed);
            Assert.Equal(2, TestDatabase.Scalar(TestDatabase.MetadataDb, "SELECT COUNT(*) FROM JobStep WHERE Job_Key = 1 AND [Enabled] = 1"));
            Assert.Equal(30, TestDatabase.Scalar(TestDatabase.MetadataDb, "SELECT Frequency_Recur_Every FROM Job"));
            // Every 30 minutes from 08:00: the next half hour after now; the agent is asked for it (RequestCode 2).
            var next = (DateTime)TestDatabase.Scalar(TestDatabase.MetadataDb, "SELECT NextDateTimeStart FROM Job");
            Assert.True(next > before && next <= DateTime.Now.AddMinutes(30) && next.Minute % 30 == 0 && next.Second == 0, next.ToString("s"));
            // The same next start must be written to the agent's request row for job 1.
            Assert.Equal(next, TestDatabase.Scalar(TestDatabase.MetadataDb, "SELECT NextRun_DT FROM AgentProtocol WHERE Job_Key = 1 AND RequestCode = 2"));
        }

        [Fact]
        public void JobsAreAddedDuplicatedAndDeletedAndTheAddedOneGetsItsShortcut()
        {
            Reset();
            TestDatabase.Execute(TestDatabase.MetadataDb, @"INSERT INTO Job(Entity_Key, EntityID, Name_Job, [Enabled], [Status], JobType, Loadtype, AllTables, DS_Agent) VALUES (1, N'ACME', N'Nightly', 1, 0, N'F', 0, 0, 0);
                INSERT INTO Script(Entity_Key, [Type], ScriptName, SPParameters, [Status]) VALUES (1, 4, N'Backup', N'Backup,/bin/true,,', 0);
                INSERT INTO JobStep(Entity_Key, Job_Key, LineID, [Type], Script_Key, [Status], [Enabled]) VALUES (1, 1, 1, 4, 1, 0, 1);");
            string listed = null;
            // Three answers are passed, and the test expects three entries back, one for each of
            // the add, duplicate and delete actions.
            var boxes = MainWindowTests.Answer(() => new DSMScheduler().ShowDialog(), form =>
            {
                var jobs = (DataGridView)Field(form, "BatchList");
                // The grid starts with Nightly; adding creates Weekly.
                Call(form, "bAdd1_Click");
                jobs.CurrentCell = jobs.Rows[0].Cells[0];
                // Row 0 is still Nightly, so the duplicate is named "Nightly 2".
                Call(form, "bDuplicata_Click");
                jobs.CurrentCell = jobs.Rows[0].Cells[0];
                // Row 0 is deleted again. The list then reads "Weekly, Nightly 2", yet Nightly's
                // row stays in Job with Status 1, as asserted below.
                Call(form, "bDelete_Click");
                listed = string.Join(", ", jobs.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));
                // After the delete, row 0 is Weekly, so the shortcut file created is Weekly.lnk.
                jobs.CurrentCell = jobs.Rows[0].Cells[0];
                Call(form, "bCreatShot_Click");
                form.Close();
            }, "=Weekly", "=Nightly 2", "Yes");
            Assert.Equal(3, boxes.Count);
            Assert.Equal("Weekly, Nightly 2", listed);
            Assert.Equal("1", Convert.ToString(TestDatabase.Scalar(TestDatabase.MetadataDb, "SELECT [Status] FROM Job WHERE Name_Job = N'Nightly'")));
            // The duplicate job must carry a copy of the original step: script type 4, script key
            // 1.
            Assert.Equal("4:1", TestDatabase.Scalar(TestDatabase.MetadataDb, "SELECT CONCAT(s.[Type], ':', s.Script_Key) FROM JobStep s JOIN Job j ON j.Job_Key = s.Job_Key WHERE j.Name_Job = N'Nightly 2'"));
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(TestDatabase.WorkFolder, "Weekly.lnk")));
        }

        [Fact]
        public void StepsAddedInThePanelRunInTheJob()
        {
            MainWindowTests.Seed();
            // The source database's name is the metadata database's name with its first three
            // characters replaced by "src_". The customer value gets a comma so the CSV export
            // must quote it.
            TestDatabase.Execute("src_" + TestDatabase.MetadataDb.Substring(3), "UPDATE dbo.Orders SET Customer = N'Ann, Ltd' WHERE OrderID = 1");
            // Set as Reset does, because this test seeds through MainWindowTests.Seed rather than
            // Reset.
            Default.EnvrmProcessID = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
            Default.gAppFlagLockedmode = true;
            // Job 1 starts with one step of type 1 on statement 1; the panel adds the other steps.
            TestDatabase.Execute(TestDatabase.MetadataDb, @"INSERT INTO Job(Entity_Key, EntityID, Name_Job, [Enabled], [Status], JobType, Loadtype, AllTables, DS_Agent) VALUES (1, N'ACME', N'Nightly', 1, 0, N'F', 0, 0, 0);
                INSERT INTO JobStep(Entity_Key, Job_Key, LineID, [Type], Statement_ID, [Status], [Enabled]) VALUES (1, 1, 1, 1, 1, 0, 1);");
            string marker = TestDatabase.WorkFolder + "ran";
            var boxes = Drive(typeof(DSMScheduler), () => new DSMScheduler().ShowDialog(), form =>
            {
                // Adds a CSV export step for Orders, then switches to a command-line step.
                Call(form, "ExportCSV_Click");
                ((ComboBox)Field(form, "cTablename")).SelectedItem = "Orders";
                Call(form, "bAddItem_Click");
                Call(form, "Command_Line_Click");
                // Choosing a command-line step must show the program box, which here takes the
                // executable path.
                Assert.True(((TextBox)Field(form, "tProject_Name")).Visible);
                // The step runs touch with the marker path as its argument, so the file appears
                // only if the step actually runs.
                Set(form, "tTableauDS", "Mark"); Set(form, "tProject_Name", "/usr/bin/touch"); Set(form, "tProjectParent", marker);
                Call(form, "bAddItem_Click");
                form.Close();
            });
            Assert.Empty(boxes);
            // Runs batch 1 the way the command line does; the finally restores windowed mode even
            // if the run throws.
            Default.gAppCnstCLActive = true;
            Default.DSCNTStpBatch = "1";
            try { Default.RefreshOnDemand(); }
            finally { Default.gAppCnstCLActive = false; Default.DSCNTStpBatch = string.Empty; }
            // The export lands in DS_Downloads as dbo.Orders.csv, with the comma-containing
            // customer value enclosed in quotes.
            Assert.Contains("\"Ann, Ltd\"", System.IO.File.ReadAllText(System.IO.Path.Combine(TestDatabase.WorkFolder, "DS_Downloads", "dbo.Orders.csv")));
            Assert.True(System.IO.File.Exists(marker));
        }

        [Fact]
        public void WarehouseIsCreatedListedAndChosen()
        {
            Reset();
            // Both flags are set so the warehouse list lets the test create a database; they are
            // cleared after Drive returns.
            Default.gAppUIDominio = Default.gAppUIAdmCtl = true;
            string newDb = "dwnew_" + TestDatabase.MetadataDb.Substring(3);
            var listed = new List<int>();
            List<string> inner = null;
            // bNew_Click opens CTDataWSQL modally inside the outer act, so the inner Drive's
            // timers tick within that nested loop.
            var boxes = Drive(typeof(CTDataWarehouse), () => new CTDataWarehouse().ShowDialog(), list =>
            {
                var grid = (DataGridView)Field(list, "dgDWS");
                // The row count is taken before and after creation; it must go from 1 to 2.
                listed.Add(grid.Rows.Count);
                inner = Drive(typeof(CTDataWSQL), () => Call(list, "bNew_Click"), form =>
                {
                    ((ComboBox)Field(form, "Autentication")).SelectedIndex = 1;
                    foreach (var (control, text) in new[] { ("tServerName", TestDatabase.Server), ("Username", TestDatabase.SqlUser), ("Password", TestDatabase.SqlPassword), ("cDBName", newDb) })
                        Set(form, control, text);
                    Call(form, "bCreatenow_Click");
                });
                listed.Add(grid.Rows.Count);
                // Warehouse 1 is selected and confirmed, so the entity keeps key 1 and the
                // connection string still names the test warehouse.
                grid.Rows.Cast<DataGridViewRow>().First(r => r.Cells["DataWarehouse_key"].Value.ToString() == "1").Selected = true;
                Call(list, "bConfirm_Click");
            });
            Default.gAppUIDominio = Default.gAppUIAdmCtl = false;
            Assert.Empty(boxes.Concat(inner));
            Assert.Equal(new[] { 1, 2 }, listed);
            Assert.Equal(1, TestDatabase.Scalar(TestDatabase.MetadataDb, $"SELECT COUNT(*) FROM sys.databases WHERE name = '{newDb}'"));
            Assert.Equal(2, TestDatabase.Scalar(TestDatabase.MetadataDb, $"SELECT DataWarehouse_Key FROM DataWarehouse WHERE DBName = '{newDb}'"));
            Assert.Equal(1, TestDatabase.Scalar(TestDatabase.MetadataDb, "SELECT DataWarehouse_Key FROM Entity"));
            Assert.Contains(TestDatabase.WarehouseDb, Default.vDataWarehouse_StringConnect);
        }

        [Fact]
        public void SettingsAndClientInformationAreSavedToTheEntity()
        {
            Reset();
            Assert.True(Default.MetaDataSystem_ExecuteNonQuery(Default.DSCNTCrtTblMS)); // zEntityAttribute, as the first load makes it
            List<string> inner = null;
            var boxes = Drive(typeof(DSSettings), () => new DSSettings().ShowDialog(), settings =>
            {
                ((ComboBox)Field(settings, "Debugmode")).SelectedIndex = 2;
                Set(settings, "tSubject", "Nightly loads");
                // Setting Text raises no Leave event, so each Leave handler that stores the value
                // is called directly.
                Call(settings, "tSubject_Leave");
                Set(settings, "tNotify", "ops@example.com");
                Call(settings, "tNotify_Leave");
                ((ComboBox)Field(settings, "cbPnLType")).SelectedIndex = 0;
                // bClientInfo_Click opens DSInformation modally from within the settings form, so
                // the inner Drive fills and saves it there.
                inner = Drive(typeof(DSInformation), () => Call(settings, "bClientInfo_Click"), info =>
                {
                    Set(info, "tCname", "Acme Holdings");
                    Set(info, "tSend", "ann@example.com");
                    Call(info, "bSave_Click");
                });
                settings.Close();
            });
            Assert.Empty(boxes.Concat(inner));
            // One concatenated row checks all saved values at once: debug level, subject,
            // notification address, client name, client address, and the PnL type read from
            // zEntityAttribute.
            Assert.Equal("2|Nightly loads|ops@example.com|Acme Holdings|ann@example.com|E", TestDatabase.Scalar(TestDatabase.MetadataDb,
                "SELECT CONCAT(DebugLevel, '|', EmailNotificationSubject, '|', EmailNotification, '|', Name_Entity, '|', EntityEmailUsername, '|', (SELECT PnLType FROM zEntityAttribute)) FROM Entity"));
        }

    }
}
