using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;
using Npgsql;
using Xunit;

namespace EvveRo.Tests
{
    /// <summary>
    /// Sources of the outside kinds (Oracle, Google Sheets, OData; stand-ins in stubs/) defined in their forms, their
    /// catalogues read and one table loaded into the warehouse; and a job's desktop shortcut.
    /// </summary>
    public class OutsideKindTests
    {
        static readonly string PgPort = Environment.GetEnvironmentVariable("SQLSTANDIN_PGPORT") ?? "5433";
        static readonly string Root = FindRoot();

        [Fact]
        public void OracleSourceShowsItsTablesAndLoadsOne()
        {
            TestDatabase.Reset();
            string service = "ora_" + TestDatabase.WarehouseDb.Substring(3);
            Pg("postgres", "CREATE DATABASE " + service);
            Pg(service, File.ReadAllText(Path.Combine(Root, "stubs", "Oracle.ManagedDataAccess", "dictionary.sql")));
            Pg(service, @"CREATE SCHEMA hr; CREATE TABLE hr.emp(emp_id integer PRIMARY KEY, name varchar(40) NOT NULL, salary numeric(10,2), hired date);
                INSERT INTO hr.emp VALUES (1, 'Ann', 1200.50, '2024-01-02'), (2, 'Bob', 900, '2024-03-04'), (3, 'Cy', NULL, NULL);");

            int key = DefineSource(new CTDataSOracle(NewSlot(DataSource_Type.ORACLE)), ("tAlias", "OraHR"), ("tServerName", "/tmp"), ("tPort", PgPort),
                ("tService", service), ("Username", "postgres"), ("Password", "any"));

            GenericRoot root = Catalogue(key, "hr.emp");
            Assert.Equal(new[] { "emp_id", "name", "salary", "hired" }, root.tables["hr.emp"].fields.Select(f => f.name.Trim('[', ']')));
            Assert.True(root.tables["hr.emp"].fields[0].isPk);
            Assert.Equal(3, Load(key, "Emp", root.tables["hr.emp"].statement));
            Assert.Equal(1200.50m, TestDatabase.Scalar(TestDatabase.WarehouseDb, "SELECT salary FROM [dbo].[Emp] WHERE emp_id = 1"));
        }

        [Fact]
        public void GoogleSheetsSourceShowsItsSheetsAndLoadsOne()
        {
            TestDatabase.Reset();
            string books = Path.Combine(TestDatabase.WorkFolder, "gsheets");
            Directory.CreateDirectory(Path.Combine(books, "book1"));
            File.WriteAllText(Path.Combine(books, "book1", "Sales.csv"), "Region,Units,Amount\nNorth,3,10.5\nSouth,4,20.25\n\"East, far\",5,7\n");
            File.WriteAllText(Path.Combine(books, "book1", "Notes.csv"), "Text\nhello\n");
            Environment.SetEnvironmentVariable("EVVERO_GSHEETS_DIR", books);
            // The program reads the service account from its configuration (cypherInfo, which stays sealed) through
            // RENBELIXCrypto.ReadSection, whose parsed configuration is RENBELIXCrypto.jsonElement: the test puts a
            // configuration of its own there, holding an OAuth credential of its own.
            RENBELIXCrypto.jsonElement = JsonDocument.Parse(@"{""ds-etlplus-api-6fe985c1a9a8"": {""type"": ""authorized_user"",
                ""client_id"": ""evvero-tests"", ""client_secret"": ""local"", ""refresh_token"": ""local""}}").RootElement.Clone();
            try
            {
                int key = DefineSource(new CTDataSGSheet(NewSlot(DataSource_Type.GSHEET)), ("tAlias", "Book"), ("tSheetID", "book1"));

                GenericRoot root = Catalogue(key, "Sales");
                Assert.Contains("Notes", root.tables.Keys);
                Assert.Equal(new[] { "Region", "Units", "Amount" }, root.tables["Sales"].fields.Select(f => f.name.Trim('[', ']')));
                Assert.Equal(3, Load(key, "Sales", root.tables["Sales"].statement));
                Assert.Equal("East, far", TestDatabase.Scalar(TestDatabase.WarehouseDb, "SELECT Region FROM [dbo].[Sales] WHERE Units = 5"));
            }
            finally { RENBELIXCrypto.jsonElement = default; }
        }

        [Fact]
        public void ODataSourceShowsItsEntitySetsAndLoadsOne()
        {
            TestDatabase.Reset();
            string data = Path.Combine(TestDatabase.WorkFolder, "odata");
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(data, "Customers.csv"), "*CustomerId:Int32,Name,Balance:Decimal,LastModifiedDateTime:DateTimeOffset\n" +
                "1,Ann,10.5,2024-01-02T10:00:00Z\n2,Bob,20,2024-02-03T11:00:00Z\n3,Cy,,2024-03-04T12:00:00Z\n");
            File.WriteAllText(Path.Combine(data, "Orders.csv"), "*OrderId:Int32,CustomerId:Int32\n1,1\n");
            int port = FreePort();
            using (Process service = StartOData(port, data, "svc", "Pass#1"))
            {
                try
                {
                    int key = DefineSource(new CTDataSOdata(NewSlot(DataSource_Type.ODATA)), ("tAlias", "Crm"), ("tURL", $"http://127.0.0.1:{port}/odata"),
                        ("Username", "svc"), ("Password", "Pass#1"));

                    GenericRoot root = Catalogue(key, "");
                    Assert.Contains("Orders", root.tables.Keys);
                    Assert.Equal(new[] { "CustomerId", "Name", "Balance", "LastModifiedDateTime" }, root.tables["Customers"].fields.Select(f => f.name.Trim('[', ']')));
                    Assert.Equal(3, Load(key, "Customers", root.tables["Customers"].statement));
                    Assert.Equal("Bob", TestDatabase.Scalar(TestDatabase.WarehouseDb, "SELECT Name FROM [dbo].[Customers] WHERE CustomerId = 2"));
                }
                finally { service.Kill(); }
            }
        }

        [Fact]
        public void JobShortcutIsWrittenIntoTheWorkFolder()
        {
            TestDatabase.Reset();
            TestDatabase.Execute(TestDatabase.MetadataDb, @"INSERT INTO Job(Entity_Key, EntityID, Name_Job, [Enabled], [Status], JobType, DS_Agent, Frequency_Repeat_Every, Frequency_Monthly_Day)
                VALUES (1, N'ACME', N'Nightly', 1, 0, N'1', 0, 1, N'1')");

            Default.DSCreateMShortcut(false, true, "", "", "1");

            string[] lines = File.ReadAllLines(Path.Combine(TestDatabase.WorkFolder, "Nightly.lnk"));
            Assert.Contains("Target=" + Application.ExecutablePath, lines);
            Assert.Contains("Arguments=-e Acme Ltd -j 1 ", lines);
            Assert.Contains("WorkingDirectory=" + TestDatabase.WorkFolder, lines);
            Assert.False(File.Exists(Path.Combine(TestDatabase.WorkFolder, "Batch_1.lnk")));
        }

        // The "new source" slot (key 0) as the main window's add-source menu makes it.
        static int NewSlot(DataSource_Type type)
        {
            var ds = new DSDatasource { vDataSource_TypeID = (int)type, vDataSource_ORead = 2000, vDataSource_OPause = 2000 };
            foreach (var p in typeof(DSDatasource).GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite && p.GetValue(ds) == null))
                p.SetValue(ds, string.Empty);
            ds.vDataSource_Name = ds.vDataSource_Alias = Default.SDataSource_NewName + type;
            Default.dicDataSource[0] = ds;
            return 0;
        }

        // Loads the form, fills its controls and presses Connect (save, then the source is read again).
        static int DefineSource(Form form, params (string control, string text)[] controls)
        {
            using (form)
            {
                Call(form, "DataS_Load");
                foreach (var c in controls)
                    ((Control)form.GetType().GetField(c.control, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Text = c.text;
                Call(form, "bSaveall_Click");
                var ds = (DSDatasource)form.GetType().GetProperty("currDataSource").GetValue(form);
                Assert.True(ds.vDataSource_Key > 0);
                Assert.Equal(DataSourceStatus.Connected, ds.vDataSource_Status);
                return ds.vDataSource_Key;
            }
        }

        static void Call(Form form, string handler) =>
            form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, EventArgs.Empty });

        // The source's tables (as the tree lists them), then one table's columns.
        static GenericRoot Catalogue(int key, string table)
        {
            string processing = "";
            Default.ComandResult = "";
            GenericRoot root = DSControlMetaData.MountGenericRoot(ref processing, Default.dicDataSource[key], true, "");
            Assert.True(root.tables.Count > 1, Default.ComandResult);
            if (table != "")
                root = DSControlMetaData.MountGenericRoot(ref processing, Default.dicDataSource[key], false, table);
            Assert.Equal("", Default.ComandResult);
            return root;
        }

        // A statement of the source, loaded in full into the warehouse; gives the warehouse table's row count.
        static int Load(int key, string name, string sql)
        {
            TestDatabase.Execute(TestDatabase.MetadataDb, @"INSERT INTO [Statement](Entity_Key, StatementID, StatementDate, DataSource_Key, Name_Statement, SQLStatement, LoadType, isFreeze, [Enabled], [Status])
                SELECT 1, 1, StatementDate, @Key, @Name, @Sql, 1, 0, 1, 0 FROM Entity WHERE Entity_Key = 1", ("@Key", key), ("@Name", name), ("@Sql", sql));
            Default.GetRegister(true, 0, "");
            Default.ComandResult = "";
            bool loaded = Default.RefreshTable(1, "Test", "1");
            Assert.True(loaded, Default.ComandResult);
            return Convert.ToInt32(TestDatabase.Scalar(TestDatabase.WarehouseDb, $"SELECT COUNT(*) FROM [dbo].[{name}]"));
        }

        static void Pg(string db, string sql)
        {
            using (var conn = new NpgsqlConnection($"Host=/tmp;Port={PgPort};Username=postgres;Database={db};Pooling=false"))
            {
                conn.Open();
                new NpgsqlCommand(sql, conn).ExecuteNonQuery();
            }
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // The OData stand-in, built once (stubs/OData/bin/Release) when not built yet; waits until it answers.
        static Process StartOData(int port, string data, string user, string password)
        {
            string dll = Path.Combine(Root, "stubs", "OData", "bin", "Release", "net10.0", "EvveRo.ODataStandIn.dll");
            if (!File.Exists(dll))
                Run("dotnet", $"build \"{Path.Combine(Root, "stubs", "OData")}\" -c Release");
            Process service = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --port {port} --data \"{data}\" --user {user} --password {password}")
                { UseShellExecute = false, RedirectStandardOutput = true });
            service.StandardOutput.ReadLine();
            return service;
        }

        static void Run(string file, string args)
        {
            using (Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false }))
                Assert.True(p.WaitForExit(300000) && p.ExitCode == 0, file + " " + args);
        }

        static string FindRoot()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root);
            return root;
        }
    }
}
