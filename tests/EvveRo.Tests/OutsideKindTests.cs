/*
 * Drives the desktop program end to end for the Oracle, Google Sheets and OData source kinds: each
 * source is defined through its form by reflection, its catalogue is read twice through
 * MountGenericRoot, and one statement is loaded into the warehouse and refreshed incrementally
 * through RefreshOnDemand. The Oracle source is given the socket folder and port of a PostgreSQL
 * server prepared through Npgsql; the sheets test writes CSV folders and sets EVVERO_GSHEETS_DIR;
 * the OData source calls a local service process. The last two tests have DSCreateMShortcut write
 * a job's shortcut or scheduled task and read its command line back through Program.ReadArguments.
 * All steps share static state in Default, and every test starts with TestDatabase.Reset.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using System.Threading;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;
using Npgsql;
using Xunit;

namespace EvveRo.Tests
{
    /// <summary>
    /// Sources of the outside kinds (Oracle, Google Sheets, OData; stand-ins in stubs/) defined in their forms, their
    /// catalogues read and one table loaded into the warehouse; and a job's desktop shortcut and scheduled task.
    /// </summary>
    public class OutsideKindTests
    {
        /// <summary>
        /// The same port serves Pg below and is typed into the Oracle form as the source's port.
        /// </summary>
        static readonly string PgPort = Environment.GetEnvironmentVariable("SQLSTANDIN_PGPORT") ?? "5433";
        static readonly string Root = FindRoot();

        [Fact]
        public void OracleSourceShowsItsTablesAndLoadsOne()
        {
            Within(300, () =>
            {
                TestDatabase.Reset();
                // The database is named ora_ followed by the warehouse database name without its
                // first three characters.
                string service = "ora_" + TestDatabase.WarehouseDb.Substring(3);
                // The database is created through the postgres database, since it must exist
                // before the next two calls connect to it.
                Pg("postgres", "CREATE DATABASE " + service);
                Pg(service, File.ReadAllText(Path.Combine(Root, "stubs", "Oracle.ManagedDataAccess", "dictionary.sql")));
                Pg(service, @"CREATE SCHEMA hr; CREATE TABLE hr.emp(emp_id integer PRIMARY KEY, name varchar(40) NOT NULL, salary numeric(10,2), hired date);
                    INSERT INTO hr.emp VALUES (1, 'Ann', 1200.50, '2024-01-02'), (2, 'Bob', 900, '2024-03-04'), (3, 'Cy', NULL, NULL);");

                // The server field holds /tmp, the socket folder that Pg connects through, so the
                // program reaches the same server and database.
                int key = DefineSource(new CTDataSOracle(NewSlot(DataSource_Type.ORACLE)), ("tAlias", "OraHR"), ("tServerName", "/tmp"), ("tPort", PgPort),
                    ("tService", service), ("Username", "postgres"), ("Password", "any"));

                GenericRoot root = Catalogue(key, "hr.emp");
                Assert.Equal(new[] { "emp_id", "name", "salary", "hired" }, root.tables["hr.emp"].fields.Select(f => f.name.Trim('[', ']')));
                // emp_id is the table's primary key, and the catalogue must report it on the first
                // field.
                Assert.True(root.tables["hr.emp"].fields[0].isPk);
                Assert.Equal(3, Load(key, "Emp", root.tables["hr.emp"].statement));
                Assert.Equal(1200.50m, TestDatabase.Scalar(TestDatabase.WarehouseDb, "SELECT salary FROM [dbo].[Emp] WHERE emp_id = 1"));

                // Incremental by a text column (replace, type 2): the rows from the last loaded name on, which holds an apostrophe.
                TestDatabase.Execute(TestDatabase.MetadataDb, "UPDATE [Statement] SET LoadType = 2, ReplaceFilterColumns = N'[name]'");
                // With type 2 on [name], the refresh reads rows whose name is at or above the
                // highest name loaded so far; the new name sorts above it and holds an apostrophe,
                // so it arrives only if the condition's quoting doubles it, giving 4 rows.
                Pg(service, "INSERT INTO hr.emp VALUES (4, 'O''Brien', 100, NULL)");
                Assert.Equal(4, Refresh("Emp"));
                // The updated row is still at or above the last loaded name, so it is read again
                // and replaces its copy: the count stays 4 and the salary becomes 200.
                Pg(service, "UPDATE hr.emp SET salary = 200 WHERE emp_id = 4");
                Assert.Equal(4, Refresh("Emp"));
                Assert.Equal(200m, TestDatabase.Scalar(TestDatabase.WarehouseDb, "SELECT salary FROM [dbo].[Emp] WHERE emp_id = 4"));
            });
        }

        [Fact]
        public void GoogleSheetsSourceShowsItsSheetsAndLoadsOne()
        {
            Within(300, () =>
            {
                TestDatabase.Reset();
                // Each subfolder is one spreadsheet, named by the sheet id given in the form, and
                // each CSV in it is one sheet.
                string books = Path.Combine(TestDatabase.WorkFolder, "gsheets");
                Directory.CreateDirectory(Path.Combine(books, "book1"));
                // The quoted East, far holds the delimiter and must reach the warehouse as one
                // value, as asserted below.
                File.WriteAllText(Path.Combine(books, "book1", "Sales.csv"), "Region,Units,Amount\nNorth,3,10.5\nSouth,4,20.25\n\"East, far\",5,7\n");
                File.WriteAllText(Path.Combine(books, "book1", "Notes.csv"), "Text\nhello\n");
                Environment.SetEnvironmentVariable("EVVERO_GSHEETS_DIR", books);
                // The program reads the service account from its configuration (cypherInfo, which stays sealed) through
                // RENBELIXCrypto.ReadSection, whose parsed configuration is RENBELIXCrypto.jsonElement: the test puts a
                // configuration of its own there, holding an OAuth credential of its own.
                RENBELIXCrypto.jsonElement = JsonDocument.Parse(@"{""ds-etlplus-api-6fe985c1a9a8"": {""type"": ""authorized_user"",
                    ""client_id"": ""evvero-tests"", ""client_secret"": ""local"", ""refresh_token"": ""local""}}").RootElement.Clone();
                // The finally puts jsonElement back to default, so the configuration set here does
                // not reach later tests.
                try
                {
                    int key = DefineSource(new CTDataSGSheet(NewSlot(DataSource_Type.GSHEET)), ("tAlias", "Book"), ("tSheetID", "book1"));

                    GenericRoot root = Catalogue(key, "Sales");
                    Assert.Contains("Notes", root.tables.Keys);
                    Assert.Equal(new[] { "Region", "Units", "Amount" }, root.tables["Sales"].fields.Select(f => f.name.Trim('[', ']')));
                    Assert.Equal(3, Load(key, "Sales", root.tables["Sales"].statement));
                    Assert.Equal("East, far", TestDatabase.Scalar(TestDatabase.WarehouseDb, "SELECT Region FROM [dbo].[Sales] WHERE Units = 5"));

                    // The preview of an id stored with its own range reads that range: the header and one row.
                    var dt = new System.Data.DataTable();
                    string error = null;
                    // The id carries its range after the bar: Sales!A1:C2 covers the header row
                    // and row 2, so the table gets exactly one row. The first callback is empty;
                    // the second stores any error message for the assert below.
                    EvveRo.RENBELIX.DatabaseObjects.DSCGSheetLoad.PreviewDataSource("book1|Sales!A1:C2", "Sales", ref dt, () => { }, m => error = m,
                        new DSStatement { vStatement_DataSource_Key = key, vStatement_SQLStatement = root.tables["Sales"].statement });
                    Assert.Null(error);
                    Assert.Equal(1, dt.Rows.Count);
                }
                finally { RENBELIXCrypto.jsonElement = default; }
            });
        }

        [Fact]
        public void ODataSourceShowsItsEntitySetsAndLoadsOne()
        {
            Within(300, () =>
            {
                TestDatabase.Reset();
                string data = Path.Combine(TestDatabase.WorkFolder, "odata");
                Directory.CreateDirectory(data);
                // Column names may carry a type after a colon and the first a leading asterisk;
                // the catalogue must list the bare names. The third row's empty Balance loads as a
                // missing value.
                File.WriteAllText(Path.Combine(data, "Customers.csv"), "*CustomerId:Int32,Name,Balance:Decimal,LastModifiedDateTime:DateTimeOffset\n" +
                    "1,Ann,10.5,2024-01-02T10:00:00Z\n2,Bob,20,2024-02-03T11:00:00Z\n3,Cy,,2024-03-04T12:00:00Z\n");
                File.WriteAllText(Path.Combine(data, "Orders.csv"), "*OrderId:Int32,CustomerId:Int32\n1,1\n");
                int port = FreePort();
                // The service is killed in the finally, and the using disposes the process handle.
                using (Process service = StartOData(port, data, "svc", "Pass#1"))
                {
                    try
                    {
                        int key = DefineSource(new CTDataSOdata(NewSlot(DataSource_Type.ODATA)), ("tAlias", "Crm"), ("tURL", $"http://127.0.0.1:{port}/odata"),
                            ("Username", "svc"), ("Password", "Pass#1"));

                        GenericRoot root = Catalogue(key, "Customers");
                        Assert.Contains("Orders", root.tables.Keys);
                        Assert.Equal(new[] { "CustomerId", "Name", "Balance", "LastModifiedDateTime" }, root.tables["Customers"].fields.Select(f => f.name.Trim('[', ']')));
                        Assert.Equal(3, Load(key, "Customers", root.tables["Customers"].statement));
                        Assert.Equal("Bob", TestDatabase.Scalar(TestDatabase.WarehouseDb, "SELECT Name FROM [dbo].[Customers] WHERE CustomerId = 2"));

                        // Incremental by the key (replace, type 2) of a statement with a WHERE of its own: the rows from the last key on.
                        TestDatabase.Execute(TestDatabase.MetadataDb, "UPDATE [Statement] SET LoadType = 2, ReplaceFilterColumns = N'[CustomerId]', DsTableName = N'Customers', SQLStatement = SQLStatement + N' WHERE CustomerId gt 0'");
                        File.AppendAllText(Path.Combine(data, "Customers.csv"), "4,Di,40,2024-04-05T10:00:00Z\n");
                        // The last loaded key is 3, so rows with key 3 and up are read: 3 is
                        // replaced and 4 added, giving 4 rows.
                        Assert.Equal(4, Refresh("Customers"));
                    }
                    finally { service.Kill(); }
                }
            });
        }

        [Fact]
        public void JobShortcutIsWrittenIntoTheWorkFolder()
        {
            TestDatabase.Reset();
            TestDatabase.Execute(TestDatabase.MetadataDb, @"INSERT INTO Job(Entity_Key, EntityID, Name_Job, [Enabled], [Status], JobType, DS_Agent, Frequency_Repeat_Every, Frequency_Monthly_Day)
                VALUES (1, N'ACME', N'Nightly', 1, 0, N'1', 0, 1, N'1')");

            // With the flags false, true the job is written as a shortcut file named after the job
            // into the work folder.
            Default.DSCreateMShortcut(false, true, "", "", "1");

            // The .lnk file is read as text lines of the form name=value.
            string[] lines = File.ReadAllLines(Path.Combine(TestDatabase.WorkFolder, "Nightly.lnk"));
            Assert.Contains("Target=" + Application.ExecutablePath, lines);
            Assert.Contains("WorkingDirectory=" + TestDatabase.WorkFolder, lines);
            // The shortcut's command line, as the program reads it, runs job 1 of the entity.
            var switches = Program.ReadArguments(lines.Single(l => l.StartsWith("Arguments=")).Substring(10).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            // The -e switch holds a value different from the EntityID ACME stored on the job,
            // while the task below passes ACME.
            Assert.Equal("Acme Ltd", switches["-e"]);
            Assert.Equal("1", switches["-j"]);
            Assert.False(File.Exists(Path.Combine(TestDatabase.WorkFolder, "Batch_1.lnk")));
        }

        [Fact]
        public void JobTaskIsRecordedByTheSchTasksStandIn()
        {
            TestDatabase.Reset();
            // The database name makes the task's name, and so its file, differ from one test
            // database to the next.
            string name = "Nightly " + TestDatabase.MetadataDb;
            TestDatabase.Execute(TestDatabase.MetadataDb, @"INSERT INTO Job(Entity_Key, EntityID, Name_Job, [Enabled], [Status], JobType, DS_Agent, Frequency_BgTime,
                Frequency_Interval, Frequency_Repeat_Every, Frequency_Monthly_Day, Frequency_Recur_Every, Frequency_Duration, Frequency_Stop_Running)
                VALUES (1, N'ACME', @Name, 1, 0, N'1', 0, N'00:00:00', N'D', 2, N'1', 30, 90, 1)", ("@Name", name));
            // DSCreateMShortcut with the task flag leaves its record in this folder, one file per
            // task name.
            string file = Path.Combine(Environment.GetEnvironmentVariable("EVVERO_STATE") ?? "/tmp/evvero-state", "schtasks", name + ".task");

            Assert.StartsWith("Task Scheduled successfully!", Default.DSCreateMShortcut(true, false, "", "", "1"));
            string[] lines = File.ReadAllLines(file);
            // The first line is skipped; the next six follow the job row: interval D gives
            // SC=Daily, Repeat_Every 2 gives MO=2, Recur_Every 30 gives RI=30, Duration 90 gives
            // the four-digit DU=0090, and Stop_Running 1 gives K=yes.
            Assert.Equal(new[] { "TaskName=" + name, "SC=Daily", "MO=2", "RI=30", "DU=0090", "K=yes" }, lines.Skip(1).Take(6));
            // 00:00 has passed today: the first run is tomorrow, in the culture's short date
            Assert.Equal(DateTime.Today.AddDays(1), DateTime.Parse(lines[7].Substring(3)));
            // Begin time 00:00:00 is cut to hours and minutes, and no user is given to run the
            // task.
            Assert.Equal(new[] { "ST=00:00", "RL=HIGHEST", "RunAsUser=" }, lines.Skip(8).Take(3));
            string run = lines.Single(l => l.StartsWith("TaskToRun=")).Substring(10);
            // The task passes the executable, the job's EntityID, 0 and the job key, each in
            // quotes.
            Assert.Equal("\"" + Application.ExecutablePath + "\" \"ACME\" \"0\" \"1\"", run);

            // Saved again (/Delete, then /Create) with a begin date to come: the task's file is the new schedule's.
            TestDatabase.Execute(TestDatabase.MetadataDb, "UPDATE Job SET Frequency_Interval = @Interval, Frequency_BgDate = @Date, Frequency_BgTime = N'03:30:00'",
                ("@Interval", "W"), ("@Date", DateTime.Today.AddDays(6)));
            Assert.StartsWith("Task Scheduled successfully!", Default.DSCreateMShortcut(true, false, "", "", "1"));
            lines = File.ReadAllLines(file);
            Assert.Equal("SC=Weekly", lines[2]);
            // A begin date still to come is taken as the first run date as stored, unlike the past
            // time above.
            Assert.Equal(DateTime.Today.AddDays(6), DateTime.Parse(lines.Single(l => l.StartsWith("SD=")).Substring(3)));
            Assert.Equal("ST=03:30", lines.Single(l => l.StartsWith("ST=")));
            // The file is deleted so the record does not outlive the test.
            File.Delete(file);

            // The task's command line, as the program reads it, runs job 1 of the entity.
            var switches = Program.ReadArguments(run.Split('"').Where((s, i) => i % 2 == 1).Skip(1).ToArray());
            // Splitting on quotes leaves the quoted parts at odd positions (executable, ACME, 0,
            // 1); skipping the executable passes ACME 0 1, which ReadArguments reads as -e ACME
            // and -j 1.
            Assert.Equal("ACME", switches["-e"]);
            Assert.Equal("1", switches["-j"]);
        }

        // Runs a test on its own STA thread and fails, rather than hangs, past the time given.
        static void Within(int seconds, Action body)
        {
            Exception error = null;
            // A background thread does not keep the test process alive if the body hangs; STA is
            // set for the forms, message boxes and WinForms timer the body uses.
            var thread = new Thread(() => { try { body(); } catch (Exception e) { error = e; } }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(seconds * 1000), "timed out");
            // ExceptionDispatchInfo rethrows the body's exception on the test thread with its
            // original stack trace.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        // The "new source" slot (key 0) as the main window's add-source menu makes it.
        static int NewSlot(DataSource_Type type)
        {
            var ds = new DSDatasource { vDataSource_TypeID = (int)type, vDataSource_ORead = 2000, vDataSource_OPause = 2000 };
            // Every writable string property left null is set to empty before the form reads the
            // slot.
            foreach (var p in typeof(DSDatasource).GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite && p.GetValue(ds) == null))
                p.SetValue(ds, string.Empty);
            ds.vDataSource_Name = ds.vDataSource_Alias = Default.SDataSource_NewName + type;
            // Key 0 marks the unsaved slot; the form is built on it through the returned 0.
            Default.dicDataSource[0] = ds;
            Default.vUser_Key = "1";   // ann, as the login leaves it
            return 0;
        }

        // Loads the form, fills its controls and presses Connect (save, then the source is read again).
        static int DefineSource(Form form, params (string control, string text)[] controls)
        {
            using (form)
            {
                // DataS_Load runs first so the texts set next are not overwritten when the form
                // loads the slot.
                Call(form, "DataS_Load");
                foreach (var c in controls)
                    ((Control)form.GetType().GetField(c.control, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Text = c.text;
                // Any message box shown while saving fails the test, with the box's text as the
                // failure message.
                string shown = WithoutMessageBoxes(() => Call(form, "bSaveall_Click"));
                Assert.True(shown == "", shown);
                var ds = (DSDatasource)form.GetType().GetProperty("currDataSource").GetValue(form);
                // A key above 0 shows the save moved the source from slot 0 to a stored record.
                Assert.True(ds.vDataSource_Key > 0);
                Assert.Equal(DataSourceStatus.Connected, ds.vDataSource_Status);
                return ds.vDataSource_Key;
            }
        }

        // Runs a handler; a message box it shows (they block under Mono) is closed, and its text given back.
        static string WithoutMessageBoxes(Action action)
        {
            string shown = "";
            // The timer ticks on this thread's message loop, so it fires while a message box runs
            // its modal loop and can close it.
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    // ToList takes a copy first, since closing a box changes
                    // Application.OpenForms.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        // The box's text is gathered from the string fields the box class
                        // declares.
                        shown += string.Join(" ", box.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                            .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box))) + "\n";
                        box.Close();
                    }
                };
                timer.Start();
                action();
            }
            return shown;
        }

        /// <summary>
        /// Handlers get the form as sender and empty event arguments.
        /// </summary>
        static void Call(Form form, string handler) =>
            form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, EventArgs.Empty });

        // The source's tables (as the tree lists them), then the columns of one of them.
        static GenericRoot Catalogue(int key, string table)
        {
            string processing = "";
            Default.ComandResult = "";
            // The first call, with true, lists the tables; a missing table fails with ComandResult
            // and the listed keys as the message.
            GenericRoot root = DSControlMetaData.MountGenericRoot(ref processing, Default.dicDataSource[key], true, "");
            Assert.True(root.tables.ContainsKey(table), Default.ComandResult + string.Join(",", root.tables.Keys));
            // The second call, with false and the table name, fills that table's fields and
            // statement; ComandResult must stay empty.
            root = DSControlMetaData.MountGenericRoot(ref processing, Default.dicDataSource[key], false, table);
            Assert.Equal("", Default.ComandResult);
            return root;
        }

        // A statement of the source, run in full as "Upload now" runs it (a one-step refresh); gives the warehouse table's row count.
        static int Load(int key, string name, string sql)
        {
            TestDatabase.Execute(TestDatabase.MetadataDb, @"INSERT INTO [Statement](Entity_Key, StatementID, StatementDate, DataSource_Key, Name_Statement, SQLStatement, LoadType, isFreeze, [Enabled], [Status])
                SELECT 1, 1, StatementDate, @Key, @Name, @Sql, 1, 0, 1, 0 FROM Entity WHERE Entity_Key = 1", ("@Key", key), ("@Name", name), ("@Sql", sql));
            return Refresh(name);
        }

        // The one-step refresh of statement 1 in its own load type; gives the warehouse table's row count.
        static int Refresh(string name)
        {
            Default.GetRegister(false, 0, "");
            Default.dicRefreshSteps.Clear();
            // Single() requires dicStatement to hold exactly one statement; the step copies its
            // load type, so a test's UPDATE of LoadType takes effect.
            Default.dicRefreshSteps.Add(11, new DSRefeshsteps { ObjectID = 1, ObjectType = 1, ObjectName = name, Parameter = "", Checkd = true, LoadType = Default.dicStatement.Values.Single().vStatement_LoadType });
            Default.DSCNTStpBatch = Default.ComandResult = "";
            // The flag is on only for the refresh and is cleared in the finally even if the
            // refresh throws.
            Default.gAppCnstCLActive = true;
            try { Default.RefreshOnDemand(); } finally { Default.gAppCnstCLActive = false; }
            Assert.DoesNotContain("||", Default.ComandResult);
            return Convert.ToInt32(TestDatabase.Scalar(TestDatabase.WarehouseDb, $"SELECT COUNT(*) FROM [dbo].[{name}]"));
        }

        static void Pg(string db, string sql)
        {
            // Host=/tmp connects through the server's socket folder; with pooling off each
            // connection is really closed on dispose.
            using (var conn = new NpgsqlConnection($"Host=/tmp;Port={PgPort};Username=postgres;Database={db};Pooling=false"))
            {
                conn.Open();
                new NpgsqlCommand(sql, conn).ExecuteNonQuery();
            }
        }

        static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port, which is read and released for the
            // service.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // The OData stand-in (built into stubs/OData/bin/Release when not built yet), once it listens.
        static Process StartOData(int port, string data, string user, string password)
        {
            string dll = Path.Combine(Root, "stubs", "OData", "bin", "Release", "net10.0", "EvveRo.ODataStandIn.dll");
            if (!File.Exists(dll))
                using (Process build = Process.Start(new ProcessStartInfo("dotnet", $"build \"{Path.Combine(Root, "stubs", "OData")}\" -c Release") { UseShellExecute = false }))
                    Assert.True(build.WaitForExit(300000) && build.ExitCode == 0, "stubs/OData did not build");
            Process service = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --port {port} --data \"{data}\" --user {user} --password {password}")
                { UseShellExecute = false, RedirectStandardOutput = true });
            // ReadLine blocks until the service writes its first line; the rest of its output is
            // then read in the background so the pipe never fills and stalls the process.
            service.StandardOutput.ReadLine();   // it listens; its request log is drained from here on
            System.Threading.Tasks.Task.Run(() => service.StandardOutput.ReadToEnd());
            return service;
        }

        static string FindRoot()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root);
            return root;
        }
    }
}
