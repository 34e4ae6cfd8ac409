/*
 * Runs loads end to end. A SQL Server source is saved through the source form, its catalogue is
 * read and mapped, and its Orders table is added as statement 1 and saved through the main window.
 * Job 1 then runs in command-line mode, and the warehouse's Orders rows are read back as
 * "id:amount". Helpers reach private members by reflection and share Default's static
 * dictionaries, so order matters: the source comes first, then mapping, then the statement.
 * SaveAll must follow every statement change so the next RunJob sees it.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using EvveRo.RENBELIX.Model;
using Xunit;

namespace EvveRo.Tests
{
    public class LoadTests
    {
        /// <summary>
        /// A Type target means a static method invoked with no instance; any other target is
        /// searched for an instance method. Throws when the name is not found.
        /// </summary>
        static object Call(object target, string name, params object[] args) =>
            (target as Type ?? target.GetType()).GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .Invoke(target is Type ? null : target, args);
        static void Set(object form, string control, string text) =>
            ((System.Windows.Forms.Control)form.GetType().GetField(control, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).Text = text;

        /// <summary>Runs an async job of the program off the test thread (whose forms' context is not pumped), within a time limit.</summary>
        static void Run(Func<Task> job) => Assert.True(Task.Run(job).Wait(TimeSpan.FromMinutes(3)), "timed out");

        /// <summary>The stand-in's second port, where it answers as another server than the warehouse's (stubs/SqlServer/Program.cs).</summary>
        static readonly string OtherServer = "127.0.0.1," + (Environment.GetEnvironmentVariable("SQLSTANDIN_PORT2") ?? (int.Parse(Environment.GetEnvironmentVariable("SQLSTANDIN_PORT") ?? "1433") + 1000).ToString());

        /// <summary>A SQL Server source (database SrcDb, table dbo.Orders) saved through CTDataSSQL as the Add source menu opens it.</summary>
        static int DefineSource(string srcDb, string server)
        {
            TestDatabase.Execute(srcDb, @"CREATE TABLE dbo.Orders(OrderID int NOT NULL PRIMARY KEY, Customer nvarchar(50), Amount decimal(10,2), UpdatedAt datetime);
                INSERT INTO dbo.Orders VALUES (1, N'Ann', 10.50, '2026-01-01'), (2, N'Bob', 20.00, '2026-01-02'), (3, N'Cy', 30.25, '2026-01-03');");
            // TypeID 0 is the SQL Server source type, matching the TypeID = 0 query in the last
            // test.
            var ds = new DSDatasource { vDataSource_TypeID = 0, vDataSource_ORead = 2000, vDataSource_OPause = 2000, vDataSource_FileHeader = 1, vDataSource_CsvFileHeader = 1, vDataSource_DelimiterTableName = 1, vDataSource_DelimiterColumnName = 1 };
            // Only null strings are emptied, so the square-bracket delimiters set next are the
            // only non-empty ones.
            foreach (var p in typeof(DSDatasource).GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite && p.GetValue(ds) == null))
                p.SetValue(ds, string.Empty);
            ds.vDataSource_DelimiterLeftChar = "["; ds.vDataSource_DelimiterRightChar = "]";
            Default.dicDataSource[0] = ds;
            // Keys are taken before saving; after the save, exactly one new key must exist, or
            // Single throws.
            var before = Default.dicDataSource.Keys.ToList();
            using (var form = new CTDataSSQL(0))
            {
                Call(form, "DataS_Load", form, EventArgs.Empty);
                Set(form, "tDNS", "Shop"); Set(form, "tServerName", server);
                Set(form, "Username", TestDatabase.SqlUser); Set(form, "Password", TestDatabase.SqlPassword);
                ((System.Windows.Forms.ComboBox)typeof(CTDataSSQL).GetField("Autentication", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).SelectedIndex = 1;
                Set(form, "cDBName", srcDb);
                Call(form, "bSave_Click", form, EventArgs.Empty);
            }
            Default.dicDataSource.Remove(0);
            return Default.dicDataSource.Keys.Except(before).Single();
        }

        /// <summary>The table added as a statement (as the main window's "add table" does) and saved through its Save all.</summary>
        static void AddStatement(int dsKey, DsTable table)
        {
            // Statement 1 is marked as being edited with its structure changed; the job's step
            // refers to it through Statement_ID 1.
            var stm = new DSStatement
            {
                vStatement_Key = 1, vStatement_ID = 1, vStatement_Entity_Key = 1, vStatement_DataSource_Key = dsKey, vStatement_Name_Statement = table.name,
                vStatement_SQLStatement = table.statement, vStatement_DsTableName = table.name, vStatement_DsSchemaName = table.schema, vStatement_LoadType = "1",
                vStatement_LoadPKColumns = "", vStatement_SourceTargetColumns = "", vStatement_LoadConstant = "",
                vStatement_ActiveFilterColumns = "", vStatement_ReplaceFilterColumns = "", vStatement_UpsertFilterColumns = "", Work_UI_IsEditing = true, Work_UI_IsStructModify = true
            };
            // Add throws if key 1 is already in the dictionary.
            Default.dicStatement.Add(1, stm);
            // Copies the table's columns into the statement's column list before the save.
            stm.InsertFieldsInStmColList(table, stm);
            SaveAll();
        }

        /// <summary>The main window's Save all (a new statement version), then the entity's statements read back as a run loads them.</summary>
        static void SaveAll()
        {
            using (var main = new DSMain())
            {
                // These private fields are set before PSaveAll is called, so the window saves as
                // though a statement had been edited.
                foreach (var (field, value) in new[] { ("StatementStatus", 1), ("Editmode", 2) })
                    typeof(DSMain).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(main, value);
                Call(main, "PSaveAll");
            }
            // Reloads the entity's registers, so Default.dicStatement holds what was just saved.
            Default.GetRegister(false, 0, "");
        }

        /// <summary>Job 1 run as the command line runs it; returns the warehouse rows as "id:amount" in id order.</summary>
        static string RunJob()
        {
            Default.gAppCnstCLActive = true;
            Default.DSCNTStpBatch = "1";
            // Cleared before the run; the program writes its run results to this field.
            Default.ComandResult = string.Empty;
            try { Default.RefreshOnDemand(); }
            finally { Default.gAppCnstCLActive = false; Default.DSCNTStpBatch = string.Empty; }
            using (var cn = new System.Data.SqlClient.SqlConnection(TestDatabase.Connect(TestDatabase.WarehouseDb)))
            {
                cn.Open();
                var r = new System.Data.SqlClient.SqlCommand("SELECT OrderID, Amount FROM [dbo].[Orders] ORDER BY OrderID", cn).ExecuteReader();
                var rows = new System.Collections.Generic.List<string>();
                while (r.Read()) rows.Add(r.GetInt32(0) + ":" + r.GetDecimal(1).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
                return string.Join(" ", rows);
            }
        }

        /// <summary>Answers "Yes" to every message box the action shows (they run their own loop on this thread).</summary>
        static void AnsweringYes(Action action)
        {
            // Message boxes run their own loop on this thread, and that loop lets this timer tick.
            // Each tick clicks every button on any open form whose text, with "&" removed, is
            // "Yes".
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (o, e) =>
                {
                    foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList())
                        foreach (var button in form.Controls.OfType<System.Windows.Forms.Button>().Where(b => b.Text.Replace("&", "") == "Yes"))
                            button.PerformClick();
                };
                timer.Start();
                action();
            }
        }

        /// <summary>A source defined, its catalogue read, and its table Orders added and saved as statement 1.</summary>
        static (string srcDb, int dsKey) SourceWithStatement(string server)
        {
            TestDatabase.Reset();
            Default.vUser_Key = "1";
            // Same naming as the form tests: the metadata database's name with its first three
            // characters replaced by "src_".
            string srcDb = "src_" + TestDatabase.MetadataDb.Substring(3);
            int dsKey = DefineSource(srcDb, server);
            Default.ComandResult = string.Empty;
            EvveRo.RENBELIX.DSControlMetaData.LoadMetadataObject(true, "", dsKey);
            // The mapping is asynchronous, so it is run through Run with the time limit. An empty
            // ComandResult afterwards means no error was reported.
            Run(() => DSDatasource.MappingDatasource(true, dsKey, "Orders", false));
            Assert.Equal("", Default.ComandResult);
            // The catalogue saved on the source row must include the quoted OrderID column.
            Assert.Contains("\"OrderID\"", (string)TestDatabase.Scalar(TestDatabase.MetadataDb, "SELECT MetadataDictionary FROM DataSource WHERE DataSource_Key = " + dsKey));
            AddStatement(dsKey, Default.metadataObj[dsKey].tables["Orders"]);
            Assert.Equal(1, Default.dicStatement.Keys.Single());
            // Job 1 gets a single enabled step of type 1 on statement 1, which RunJob then runs.
            TestDatabase.Execute(TestDatabase.MetadataDb, @"INSERT INTO Job(Entity_Key, EntityID, Name_Job, [Enabled], [Status], JobType, Loadtype, AllTables) VALUES (1, N'ACME', N'Nightly', 1, 0, N'1', 0, 0);
                INSERT INTO JobStep(Entity_Key, Job_Key, LineID, [Type], Statement_ID, [Status], [Enabled]) VALUES (1, 1, 1, 1, 1, 0, 1);");
            return (srcDb, dsKey);
        }

        [Fact]
        public void SqlServerSourceLoadsIntoTheWarehouse()
        {
            // The source is reached through the second port, so it sits on a different server from
            // the warehouse.
            var (srcDb, _) = SourceWithStatement(OtherServer);
            Assert.Equal("1:10.50 2:20.00 3:30.25", RunJob());

            // Incremental by date (replace, type 2): only rows from the warehouse's latest date on are read again.
            Default.dicStatement[1].vStatement_LoadType = "2";
            Default.dicStatement[1].vStatement_ReplaceFilterColumns = "[UpdatedAt]";
            SaveAll();
            // Row 1 changes its amount but keeps its older date, so it stays 10.50. Row 3 gets a
            // later date, and row 4 is new with a date past the warehouse's latest, so both are
            // read again.
            TestDatabase.Execute(srcDb, @"UPDATE dbo.Orders SET Amount = 11 WHERE OrderID = 1; UPDATE dbo.Orders SET Amount = 33, UpdatedAt = '2026-01-05' WHERE OrderID = 3;
                INSERT INTO dbo.Orders VALUES (4, N'Di', 40, '2026-01-04');");
            Assert.Equal("1:10.50 2:20.00 3:33.00 4:40.00", RunJob());

            // Upsert (type 3): rows from the warehouse's latest date on replace theirs by key.
            Default.dicStatement[1].vStatement_LoadType = "3";
            Default.dicStatement[1].vStatement_UpsertFilterColumns = "[UpdatedAt]";
            SaveAll();
            // Row 2 moves past the latest date, so the upsert replaces its row by key: 20.00
            // becomes 22.00.
            TestDatabase.Execute(srcDb, "UPDATE dbo.Orders SET Amount = 22, UpdatedAt = '2026-01-06' WHERE OrderID = 2;");
            Assert.Equal("1:10.50 2:22.00 3:33.00 4:40.00", RunJob());

            // A WITH query whose last SELECT is a subquery's: its columns come from the first candidate batch that compiles.
            Default.dicStatement[1].vStatement_LoadType = "1";
            Default.dicStatement[1].vStatement_SQLStatement = "WITH o AS (SELECT OrderID, Amount FROM dbo.Orders) SELECT * FROM (SELECT OrderID, Amount * 2 AS Amount FROM o) t";
            SaveAll();
            // A full reload (type 1) reads the current source amounts 11, 22, 33 and 40 and
            // doubles them, giving 22, 44, 66 and 80.
            Assert.Equal("1:22.00 2:44.00 3:66.00 4:80.00", RunJob());
        }

        [Fact]
        public void DeletingASourceDropsItsWarehouseTablesAndDisablesItsRows()
        {
            // Here the source is on the warehouse's own server.
            var (_, dsKey) = SourceWithStatement(TestDatabase.Server);
            Assert.NotEmpty(RunJob());
            using (var main = new DSMain())
            {
                Call(main, "AddDataSourceNodesUsingDicDatasource");
                var tree = (System.Windows.Forms.TreeView)typeof(DSMain).GetField("tvwSourceTables", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(main);
                // Tree nodes are keyed by the source key as a string; selecting one picks the
                // source to delete.
                tree.SelectedNode = tree.Nodes[dsKey.ToString()];
                AnsweringYes(() => Call(main, "DeleteDataSource"));
            }
            // After deletion, no warehouse table whose name starts with Orders may remain, and the
            // source and its statement rows stay in place with Enabled 0.
            Assert.Equal(0, Convert.ToInt32(TestDatabase.Scalar(TestDatabase.WarehouseDb, "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME LIKE 'Orders%'")));
            Assert.Equal("0 0", TestDatabase.Scalar(TestDatabase.MetadataDb, "SELECT CAST(MAX(d.[Enabled]) AS varchar) + ' ' + CAST(MAX(s.[Enabled]) AS varchar) FROM DataSource d JOIN [Statement] s ON s.DataSource_Key = d.DataSource_Key WHERE d.DataSource_Key = " + dsKey));
            Assert.False(Default.dicDataSource.ContainsKey(dsKey));
        }

        [Fact]
        public void MetadataHelpersAndTheSourceUpsertWriteTheRows()
        {
            TestDatabase.Reset();
            Default.vUser_Key = "1";
            // The client-side rewrites: 'NULL' and ,'', become NULL, [[ ]] collapse.
            Assert.True(Default.MetaDataSystem_ExecuteNonQuery("INSERT INTO [[DataSource]] ([Entity_Key],[Name],[DNS],[ServerName],[Enabled]) VALUES (1,'Odbc','','NULL',1)"));
            // Both the empty DNS and the text 'NULL' must have been stored as NULL, so each falls
            // back to 'none'.
            Assert.Equal("none/none", Default.MetaDataSystem_ExecuteScalar_String("SELECT ISNULL(DNS,'none') + '/' + ISNULL(ServerName,'none') FROM [DataSource] WHERE [Name] = 'Odbc'"));
            // A NULL scalar comes back from this helper as an empty string.
            Assert.Equal("", Default.MetaDataSystem_ExecuteScalar_String("SELECT DNS FROM [DataSource] WHERE [Name] = 'Odbc'"));

            // The source upsert batch: a second save of the same source updates its row.
            int dsKey = DefineSource("src_" + TestDatabase.MetadataDb.Substring(3), TestDatabase.Server);
            // A second save of the same source, under the new name Shop2.
            using (var form = new CTDataSSQL(dsKey))
            {
                Call(form, "DataS_Load", form, EventArgs.Empty);
                Set(form, "tDNS", "Shop2");
                Call(form, "bSave_Click", form, EventArgs.Empty);
            }
            // Exactly one row of type 0 must remain, now named Shop2, and the cached source must
            // carry the new name too.
            Assert.Equal("Shop2 MS SQL Server 1", TestDatabase.Scalar(TestDatabase.MetadataDb, "SELECT MAX([Name]) + ' ' + MAX(TypeDesc) + ' ' + CAST(COUNT(*) AS varchar) FROM DataSource WHERE TypeID = 0"));
            Assert.Equal("Shop2", Default.dicDataSource[dsKey].vDataSource_Name);
        }
    }
}
