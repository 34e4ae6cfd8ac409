/*
 * Tests of the main window DSMain, shown on the test thread with one SQL Server source and two
 * statements, and driven through its private controls and handlers by reflection. Seed writes the
 * rows straight into the databases and loads them into Default as the login does. Open shows the
 * window and installs WindowThreadContext, so the window's awaited work resumes on this thread.
 * Pump spins the message loop until that work finishes. Answer runs an action while timers answer
 * message boxes and drive the program's own modal dialogs. Each test then checks the trees and
 * controls, the metadata database, or Default.dicStatement after Save all.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using Xunit;

namespace EvveRo.Tests
{
    /// <summary>The main window (DSMain) on entity ACME with a SQL Server source "Shop" (key 2) and its tables Orders and Totals.</summary>
    public class MainWindowTests
    {
        /// <summary>
        /// Searching every binding lets the helpers reach private fields and handlers, instance or
        /// static.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        static T Get<T>(object o, string name) => (T)o.GetType().GetField(name, Any).GetValue(o);
        static object Call(object o, string name, params object[] args) => o.GetType().GetMethod(name, Any).Invoke(o, args);
        static void Click(object o, string handler) => Call(o, handler, o, EventArgs.Empty);
        /// <summary>
        /// Any scalar from the metadata database is returned as text, and a NULL becomes an empty
        /// string.
        /// </summary>
        static string Db(string sql) => Convert.ToString(TestDatabase.Scalar(TestDatabase.MetadataDb, sql));

        /// <summary>Source database with dbo.Orders, the source row and two statements of the entity's version, loaded as the login loads them.</summary>
        internal static void Seed()
        {
            // Databases are reset first, so keys start fresh.
            TestDatabase.Reset();
            string src = "src_" + TestDatabase.MetadataDb.Substring(3);
            TestDatabase.Execute(src, @"CREATE TABLE dbo.Orders(OrderID int NOT NULL PRIMARY KEY, Customer nvarchar(50), Amount decimal(10,2), UpdatedAt datetime);
                INSERT INTO dbo.Orders VALUES (1, N'Ann', 10.50, '2026-01-01'), (2, N'Bob', 20.00, '2026-01-02'), (3, N'Cy', 30.25, '2026-01-03');");
            // The entity's StatementDate equals both statements' date, which makes them its
            // current version. The tests expect the new source at key 2. Its password is stored
            // encrypted through PSencrypt.
            TestDatabase.Execute(TestDatabase.MetadataDb, @"UPDATE Entity SET StatementDate = '2026-01-05 10:00:00';
                INSERT INTO DataSource(Entity_Key, [Name], TypeID, TypeDesc, [Enabled], ServerName, DBName, Username, PasswordE, AuthenticationType, [Schema], CreatedAt, UpdatedAt)
                    VALUES (1, N'Shop', 0, N'MS SQL Server', 1, @Server, @Db, @User, @Password, 1, NULL, GETDATE(), GETDATE());
                INSERT INTO [Statement](Entity_Key, StatementID, StatementDate, DataSource_Key, Name_Statement, SQLStatement, SourceTargetColumns, StructuralModification, LoadType,
                    LoadPKColumns, ActiveFilterColumns, ReplaceFilterColumns, UpsertFilterColumns, LoadConstant, isFreeze, DsTableName, DsSchemaName, [Enabled], [Status], UpdatedAt)
                VALUES (1, 1, '2026-01-05 10:00:00', 2, N'Orders', N'SELECT OrderID, Customer, Amount, UpdatedAt FROM dbo.Orders', N'', 1, 1, N'', N'', N'', N'', N'', 0, N'Orders', N'dbo', 1, 0, GETDATE()),
                       (1, 2, '2026-01-05 10:00:00', 2, N'Totals', N'SELECT Customer, SUM(Amount) AS Total FROM dbo.Orders GROUP BY Customer', N'', 1, 1, N'', N'', N'', N'', N'', 0, N'Orders', N'dbo', 1, 0, GETDATE());",
                ("@Server", TestDatabase.Server), ("@Db", src), ("@User", TestDatabase.SqlUser), ("@Password", new RENBELIXCrypto().PSencrypt(TestDatabase.SqlPassword)));
            Default.vUser_Key = "1";
            // With UI and command-line flags off and no UI code, the window opens in its normal
            // mode.
            Default.gAppCnstUIActive = Default.gAppCnstCLActive = false;
            Default.ArgUICode = string.Empty;
            Default.GetRegister(true, 0, "");
        }

        /// <summary>
        /// Posts the window's await continuations to the thread that shows it, as Application.Run does for the program's one
        /// UI thread. Mono's own WindowsFormsSynchronizationContext posts through a single control, made by the first thread
        /// of the process that makes a control: in the tests that may be another test's thread, which no longer pumps, and the
        /// window's awaited refresh or load then never ends.
        /// </summary>
        sealed class WindowThreadContext : System.Threading.SynchronizationContext
        {
            /// <summary>
            /// CreateControl gives the poster a handle on the thread that builds the context.
            /// BeginInvoke then queues each continuation to that thread's message queue, where it
            /// runs only when the queue is pumped.
            /// </summary>
            readonly Control poster = new Control();
            public WindowThreadContext() => poster.CreateControl();
            public override void Post(System.Threading.SendOrPostCallback d, object state) => poster.BeginInvoke(d, state);
        }

        /// <summary>The main window as Main opens it, with the table of statement stmId selected (0: none).</summary>
        static DSMain Open(int stmId = 0)
        {
            var form = new DSMain();
            // Show followed by DoEvents lets the window's load run before the context is installed
            // for this thread.
            form.Show();
            Application.DoEvents();
            System.Threading.SynchronizationContext.SetSynchronizationContext(new WindowThreadContext());
            // With stmId 0 the selection is left as it is. Otherwise the table node named stmId at
            // tree level 1, under its source node, is selected, and First throws if there is none.
            if (stmId > 0)
                Get<TreeView>(form, "tvwDWTables").SelectedNode = Get<TreeView>(form, "tvwDWTables").Nodes.Find(stmId.ToString(), true).First(n => n.Level == 1);
            return form;
        }

        /// <summary>
        /// Runs act while one timer acts once on the first modal form of the program (dialog) and another answers each
        /// message or input box in turn (a button text, or "=text" for an input box's text then OK); returns the boxes' texts.
        /// </summary>
        internal static List<string> Answer(Action act, Action<Form> dialog, params string[] answers)
        {
            // seen collects each box's title and text for the test to assert on.
            var seen = new List<string>();
            var queue = new Queue<string>(answers);
            DateTime start = DateTime.Now;
            // Both timers run on this thread, so they tick only while act pumps messages through a
            // modal loop or DoEvents.
            var boxes = new Timer { Interval = 50 };
            var actor = new Timer { Interval = 50 };
            boxes.Tick += (s, e) =>
            {
                // After 60 seconds every modal form is recorded as "timeout" and closed, so a
                // stuck dialog cannot hang the test.
                if ((DateTime.Now - start).TotalSeconds > 60)
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) { seen.Add("timeout: " + f.Text); f.Close(); }
                // Forms from other assemblies are the message and input boxes. Each is answered
                // from the queue in order. For example, answers "Yes","No" click Yes, then No, and
                // then Cancel for any further box.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.GetType().Assembly != typeof(DSMain).Assembly).ToList())
                {
                    // A box's msgbox_text field is used if it has one. Otherwise its labels' texts
                    // are joined.
                    seen.Add(f.Text + ": " + (f.GetType().GetField("msgbox_text", Any)?.GetValue(f) ?? string.Join(" ", AllControls(f).OfType<Label>().Select(l => l.Text))));
                    string answer = queue.Count > 0 ? queue.Dequeue() : "Cancel";
                    // An "=text" answer fills the box's first TextBox and then clicks OK. A box
                    // without the named button is simply closed.
                    if (answer.StartsWith("="))
                    {
                        AllControls(f).OfType<TextBox>().First().Text = answer.Substring(1);
                        answer = "OK";
                    }
                    var button = AllControls(f).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == answer);
                    if (button != null) button.PerformClick(); else f.Close();
                }
            };
            actor.Tick += (s, e) =>
            {
                // The actor waits for the first visible modal form of the program's own assembly,
                // stops itself so it acts only once, and then hands that form to dialog.
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible && f.GetType().Assembly == typeof(DSMain).Assembly);
                if (form == null) return;
                actor.Stop();
                dialog(form);
            };
            boxes.Start();
            if (dialog != null) actor.Start();
            try { act(); }
            finally { boxes.Stop(); actor.Stop(); }
            return seen;
        }

        /// <summary>Lets the window's awaited work run until done (at most 2 minutes).</summary>
        static void Pump(Func<bool> done)
        {
            DateTime start = DateTime.Now;
            // The loop pumps every 20 ms until done or 2 minutes pass. A timeout fails with the
            // current ComandResult in the message.
            while (!done() && (DateTime.Now - start).TotalMinutes < 2)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            Assert.True(done(), "timed out: " + Default.ComandResult);
        }

        /// <summary>
        /// Yields all descendant controls depth-first, each parent before its children.
        /// </summary>
        static IEnumerable<Control> AllControls(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(AllControls(x)));

        [Fact]
        public void OpensWithTheEntitysSourcesAndTables()
        {
            Seed();
            using (var form = Open(1))
            {
                var sources = Get<TreeView>(form, "tvwSourceTables").Nodes.Cast<TreeNode>().Select(n => n.Name + ":" + n.Text).OrderBy(n => n);
                var tables = Get<TreeView>(form, "tvwDWTables").Nodes.Cast<TreeNode>().Select(n => n.Name + ":" + string.Join(",", n.Nodes.Cast<TreeNode>().Select(t => t.Name + "=" + t.Text)));
                // Node 1 is the warehouse, shown by its configured name, and node 2 is the seeded
                // source.
                Assert.Equal(new[] { "1:" + Default.EnvrmDSDWNam, "2:Shop" }, sources);
                // Both statements are listed under source node 2. Selecting statement 1 loads its
                // query and name and checks rLTRPC for load type 1.
                Assert.Equal(new[] { "2:1=Orders,2=Totals" }, tables);
                Assert.Equal("SELECT OrderID, Customer, Amount, UpdatedAt FROM dbo.Orders", Get<RichTextBox>(form, "TQuery").Text);
                Assert.Equal("Orders", Get<TextBox>(form, "tQname").Text);
                Assert.True(Get<RadioButton>(form, "rLTRPC").Checked);
            }
        }

        [Fact]
        public void EditedTableIsSavedAsANewVersionAndReadBack()
        {
            Seed();
            const string sql = "SELECT OrderID, Customer, Amount, UpdatedAt FROM dbo.Orders WHERE Amount > 15";
            using (var form = Open(1))
            {
                Get<RichTextBox>(form, "TQuery").Text = sql;
                // The date-based load type with column UpdatedAt is chosen, and the later reread
                // expects LoadType "2".
                Get<RadioButton>(form, "rLTRWC").Checked = true;
                Get<ComboBox>(form, "cUpdatedate").SelectedItem = "UpdatedAt";
                // Moving to another table asks to confirm the edits into memory.
                var tables = Get<TreeView>(form, "tvwDWTables");
                // Exactly one confirmation must appear, answered Yes, and the selection then moves
                // to Totals.
                Assert.Single(Answer(() => tables.SelectedNode = tables.Nodes.Find("2", true).First(n => n.Level == 1), null, "Yes"));
                Assert.Equal("Totals", Get<TextBox>(form, "tQname").Text);
                Click(form, "bSaveall_Click");
                // The Save all button is disabled once nothing is left to save.
                Assert.False(Get<Button>(form, "bSaveall").Enabled);
            }
            // Two distinct dates mean the seeded version plus the new one written by Save all.
            Assert.Equal("2", Db("SELECT COUNT(DISTINCT StatementDate) FROM [Statement]"));
            // The entity's date in ISO style 126, with the T replaced by a space, must equal the
            // version held in memory.
            Assert.Equal(Default.vEntity_Version, Db("SELECT Replace(convert(char(23), StatementDate, 126), 'T', ' ') FROM Entity"));
            Default.GetRegister(true, 0, "");
            var stm = Default.dicStatement[1];
            // The filter column and the constant Max([UpdatedAt]) are derived from the chosen date
            // column.
            Assert.Equal((sql, "2", "UpdatedAt", "Max([UpdatedAt])"), (stm.vStatement_SQLStatement, stm.vStatement_LoadType, stm.vStatement_ActiveFilterColumns, stm.vStatement_LoadConstant));
            Assert.Equal("Totals", Default.dicStatement[2].vStatement_Name_Statement);
        }

        [Fact]
        public void UpsertWithoutAKeyIsNotSaved()
        {
            Seed();
            using (var form = Open(2))
            {
                // Upsert is chosen with no key columns defined.
                Get<RadioButton>(form, "rLTUPD").Checked = true;
                Click(form, "bSaveall_Click");
                // The PKRequired label shows, and Save all writes no new version, so only one date
                // remains and LoadType stays "1".
                Assert.True(Get<Label>(form, "PKRequired").Visible);
            }
            Assert.Equal("1", Db("SELECT COUNT(DISTINCT StatementDate) FROM [Statement]"));
            Assert.Equal("1", Default.dicStatement[2].vStatement_LoadType);
        }

        [Fact]
        public void TablesAreDuplicatedRenamedAndDeleted()
        {
            Seed();
            List<string> boxes;
            using (var form = Open(2))
            {
                // Duplicate copies statement 2 as statement 3. Rename's input box is answered with
                // Summary.
                Click(form, "Duplicate_Click");
                boxes = Answer(() => Click(form, "Rename_Click"), null, "=Summary");
                Get<TreeView>(form, "tvwDWTables").SelectedNode = Get<TreeView>(form, "tvwDWTables").Nodes.Find("1", true).First(n => n.Level == 1);
                // Deleting statement 1 shows two boxes, answered Yes then No. With the rename box
                // that makes three boxes in all.
                boxes.AddRange(Answer(() => Click(form, "bDelete_Click"), null, "Yes", "No"));
                Assert.Equal(new[] { "2=Totals", "3=Summary" }, Get<TreeView>(form, "tvwDWTables").Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Name + "=" + n.Text));
                Click(form, "bSaveall_Click");
            }
            Assert.Equal(3, boxes.Count);
            // After Save all, no enabled row for statement 1 remains.
            Assert.Equal("0", Db("SELECT COUNT(*) FROM [Statement] WHERE StatementID = 1 AND [Enabled] = 1"));
            Default.GetRegister(true, 0, "");
            // The duplicate keeps statement 2's SQL under its new name.
            Assert.Equal(new[] { "2=Totals|" + Default.dicStatement[2].vStatement_SQLStatement, "3=Summary|" + Default.dicStatement[2].vStatement_SQLStatement },
                Default.dicStatement.Select(s => s.Key + "=" + s.Value.vStatement_Name_Statement + "|" + s.Value.vStatement_SQLStatement));
        }

        [Fact]
        public void RefreshedSourceListsItsTablesAndOneIsAdded()
        {
            Seed();
            using (var form = Open(1))
            {
                var sources = Get<TreeView>(form, "tvwSourceTables");
                sources.SelectedNode = sources.Nodes["2"];
                Click(form, "bDsRefresh_Click");
                // The refresh is awaited, so the test pumps until the cursor is back to the
                // default and the source's metadata is loaded.
                Pump(() => form.Cursor == Cursors.Default && Default.metadataObj.ContainsKey(2));
                Assert.Equal(new[] { "Orders" }, sources.Nodes["2"].Nodes.Cast<TreeNode>().Select(n => n.Text));
                sources.SelectedNode = sources.Nodes["2"].Nodes[0];
                Click(form, "bDsAddTable_Click");
                // Adding a table is also awaited. It is done once statement 3 exists.
                Pump(() => Default.dicStatement.ContainsKey(3));
                // The new statement is named Orders_1 rather than Orders, a name statement 1
                // already uses.
                Assert.Equal("3=Orders_1", Get<TreeView>(form, "tvwDWTables").SelectedNode.Name + "=" + Get<TreeView>(form, "tvwDWTables").SelectedNode.Text);
                Click(form, "bSaveall_Click");
            }
            // The saved SQL lists bracketed columns. Line breaks are replaced by spaces before
            // comparing.
            Assert.Equal("Orders_1|SELECT [OrderID],[Customer],[Amount],[UpdatedAt] FROM [Orders]", Db("SELECT Name_Statement + '|' + SQLStatement FROM [Statement] s JOIN Entity e ON e.StatementDate = s.StatementDate WHERE StatementID = 3").Replace("\r\n", " "));
        }

        [Fact]
        public void DesignedColumnTypeChangesTheTablesColumns()
        {
            Seed();
            using (var form = Open(1))
            {
                Get<TreeView>(form, "tvwSourceTables").SelectedNode = Get<TreeView>(form, "tvwSourceTables").Nodes["2"];
                Click(form, "bDsRefresh_Click");
                Pump(() => form.Cursor == Cursors.Default && Default.metadataObj.ContainsKey(2));
                Click(form, "Show_Columns_Click");
                // The column list is filled asynchronously, so the test pumps until all four
                // source columns are present.
                Pump(() => Default.dicStatement[1].vStamentColumnsList.Count == 4);
                var boxes = Answer(() => Click(form, "Design_Click"), design =>
                {
                    var grid = Get<DataGridView>(design, "dgvFields");
                    // The row is found by its field name rather than by position.
                    var row = grid.Rows.Cast<DataGridViewRow>().First(r => r.Cells["fieldCol"].Value.ToString() == "Customer");
                    // The type typed in the grid's combo, as its editing control leaves it.
                    Call(design, "ComboBox_LostFocus", new ComboBox { Name = row.Index.ToString(), Text = "varchar(20)" }, EventArgs.Empty);
                    Get<Button>(design, "btnConfirmEdit").PerformClick();
                }, "Yes");
                // Confirming shows one box, answered Yes, and leaves Save all enabled.
                Assert.Single(boxes);
                Assert.True(Get<Button>(form, "bSaveall").Enabled);
            }
            var stm = Default.dicStatement[1];
            var column = stm.vStamentColumnsList.Single(c => c.TargetColumnName == "Customer");
            Assert.Equal(("varchar(20)", "CAST([Customer] AS varchar(20))"), (column.TargetType, column.TransformSQL));
            // SourceTargetColumns holds ';'-separated entries with '|'-separated fields. Prefixing
            // ';' also matches the first entry.
            Assert.Contains(";Customer|varchar(20)|CAST([Customer] AS varchar(20))|", ";" + stm.vStatement_SourceTargetColumns);
            Assert.True(stm.Work_UI_IsStructModify);
        }

        [Fact]
        public void CsvSourceSavedForLaterIsListedUnderItsAlias()
        {
            Seed();
            // The folder does not exist, so Connect fails and the source can only be saved for
            // later.
            string folder = System.IO.Path.Combine(TestDatabase.WorkFolder, "nowhere");
            using (var form = Open())
            {
                // Add → Text (CSV), a folder that isn't there, Connect; OK to the failure, Yes to saving it for later.
                var boxes = Answer(() => Get<ToolStripMenuItem>(form, "AText").PerformClick(), csv =>
                {
                    Get<TextBox>(csv, "FilePath").Text = folder;
                    Get<TextBox>(csv, "tDNS").Text = "Later CSV";
                    Click(csv, "bSaveN_Click");
                }, "OK", "Yes");
                // Two boxes appear, the failure and the save-for-later question, answered OK and
                // Yes.
                Assert.Equal(2, boxes.Count);
                Assert.Contains("Later CSV", Get<TreeView>(form, "tvwSourceTables").Nodes.Cast<TreeNode>().Select(n => n.Text));
            }
            Assert.Equal(folder, Db("SELECT CsvFilePath FROM DataSource WHERE [Name] = N'Later CSV'"));
        }

        [Fact]
        public void UploadNowLoadsTheTableAndPreviewShowsIt()
        {
            Seed();
            using (var form = Open(1))
            {
                // The upload is done when the processing panel is hidden again.
                Click(form, "b_Upload_Click");
                Pump(() => !Get<Panel>(form, "PProcessing").Visible);
                Assert.Equal(3, TestDatabase.Scalar(TestDatabase.WarehouseDb, "SELECT COUNT(*) FROM Orders"));
                Click(form, "Preview_Click");
                var rows = Get<DataGridView>(form, "PreviewShow").Rows.Cast<DataGridViewRow>();
                // Customers are sorted, so the check does not depend on row order.
                Assert.Equal("Ann,Bob,Cy", string.Join(",", rows.Select(r => r.Cells["Customer"].Value).OrderBy(c => c)));
            }
        }

        [Fact]
        public void LogViewShowsTheEtlLogAndTableStats()
        {
            Seed();
            // Creates the log tables from the program's scripts, with their schema name replaced
            // by dbo.
            Assert.True(Default.MetaDataSystem_ExecuteNonQuery((Default.DSCNTCrtLogSt + "\r\n" + Default.DSCNTCrtLogSm).Replace("zPelvoTor", "dbo"), 1500, true));
            TestDatabase.Execute(TestDatabase.MetadataDb, @"
                INSERT INTO zLog_ETL(Entity_Key, EntityID, RefreshRunID, Job_Key, [Desc], ResultType, [DateTime]) VALUES (1, N'ACME', N'R1', 1, N'Job started', 4, GETDATE()), (1, N'ACME', N'R1', 1, N'Orders loaded', 2, GETDATE());
                INSERT INTO zLog_TableStats(Entity_Key, TableName, RefreshRunID, DTBegin, DTEnd, RowsInserted, RefreshCriteria) VALUES (1, N'Orders', N'R1', GETDATE(), GETDATE(), 3, N'Replace all');");
            // UI code "log" opens the window directly in its log view, whose grid shows the ETL
            // steps.
            Default.ArgUICode = "log";
            var shown = new List<string>();
            using (var form = Open())
            {
                var grid = Get<DataGridView>(form, "PreviewShow");
                shown.Add(string.Join("|", grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Steps"].Value.ToString().Trim())));
                // The summary option followed by the log button switches the grid to the table
                // statistics.
                Get<RadioButton>(form, "rLogSummary").Checked = true;
                Click(form, "bLog_Click");
                shown.Add(string.Join("|", grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["TableName"].Value + ":" + r.Cells["RowsLoaded"].Value)));
            }
            // The UI code is cleared so that later windows open normally.
            Default.ArgUICode = string.Empty;
            Assert.Equal(new[] { "Job started|Orders loaded", "Orders:3" }, shown);
        }
    }
}
