/*
 * Checks each source kind that has a reachable server, driver or file by building source data,
 * defining the source through its Windows Forms form, reading its catalogue and loading one table
 * into the warehouse, then checking rows and values there. Every test body runs inside Within,
 * which resets the metadata and warehouse databases first. DefineSource returns the new source
 * key, ReadCatalogue stores its dictionary, and Load inserts a statement row and hands it to
 * Refresh, which builds one refresh step and runs it. Refresh expects exactly one statement in
 * Default.dicStatement, so a test defines one source and one statement. Pg and My run setup SQL
 * directly against PostgreSQL and MySQL/MariaDB.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EvveRo.RENBELIX.Model;
using MySql.Data.MySqlClient;
using Npgsql;
using Xunit;

namespace EvveRo.Tests
{
    /// <summary>
    /// The source kinds with a real server or driver here (stubs/start.sh): each source is defined
    /// through its own form, its catalogue read, and one table loaded into the warehouse.
    /// </summary>
    public class SourceKindTests
    {
        /// <summary>
        /// Connection settings come from environment variables, falling back to fixed defaults when
        /// a variable is unset; they are read once, when the class is first used.
        /// </summary>
        static readonly string PgPort = Environment.GetEnvironmentVariable("SQLSTANDIN_PGPORT") ?? "5433";
        static readonly string MyPort = Environment.GetEnvironmentVariable("MARIADB_PORT") ?? "3307";
        static readonly string MyUser = Environment.GetEnvironmentVariable("MARIADB_USER") ?? "evvero";
        static readonly string MyPassword = Environment.GetEnvironmentVariable("MARIADB_PASSWORD") ?? "Source#2026";

        /// <summary>
        /// Runs a test body on its own STA thread after a fresh TestDatabase.Reset (with the user
        /// logged in, as the login leaves vUser_Key); fails after 3 minutes, as a message box would block.
        /// </summary>
        static void Within(Action body)
        {
            Exception error = null;
            // Reset runs on this thread too, so Default is prepared on the same thread the forms
            // use. Any exception is caught and kept, because an unhandled exception on another
            // thread would end the whole process instead of failing one test.
            var t = new Thread(() => { try { TestDatabase.Reset(); Default.vUser_Key = "1"; body(); } catch (Exception e) { error = e; } }) { IsBackground = true };
            // Windows Forms forms and dialogs expect a single-threaded apartment, which must be
            // set before Start.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            // The thread is a background thread, so if it hangs behind a dialog past the
            // three-minute timeout it does not keep the test process alive.
            Assert.True(t.Join(180000), "timed out (a message box may be open)");
            // Rethrows on the test's own thread, keeping the original exception and its stack as
            // the inner exception.
            if (error != null) throw new Exception(error.Message, error);
        }

        /// <summary>
        /// Opens the kind's form on a new source (the "new" slot 0, as DSMain's add-source menu makes
        /// it), fills its controls (a null value runs that handler instead, as the user's action would)
        /// and presses its save handler; returns the key of the source it saved.
        /// </summary>
        static int DefineSource(DataSource_Type type, Func<int, Form> open, string load, string save, params (string, object)[] controls)
        {
            // The in-memory record a new source starts from, with its header and delimiter flags
            // set to 1.
            var ds = new DSDatasource { vDataSource_TypeID = (int)type, vDataSource_ORead = 2000, vDataSource_OPause = 2000, vDataSource_FileHeader = 1, vDataSource_CsvFileHeader = 1, vDataSource_DelimiterTableName = 1, vDataSource_DelimiterColumnName = 1 };
            // Any writable string property still null is set to "", so the form reads empty text
            // rather than null.
            foreach (var p in typeof(DSDatasource).GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite && p.GetValue(ds) == null))
                p.SetValue(ds, string.Empty);
            // Name and alias are both the new-source prefix followed by the enum name, for example
            // the prefix plus "MYSQL".
            ds.vDataSource_Name = ds.vDataSource_Alias = Default.SDataSource_NewName + type;
            ds.vDataSource_DelimiterLeftChar = "[";
            ds.vDataSource_DelimiterRightChar = "]";
            // The form is opened on key 0, so the record goes in that slot. The keys are
            // snapshotted first so the saved source's key can be found afterwards.
            Default.dicDataSource[0] = ds;
            var before = Default.dicDataSource.Keys.ToList();
            using (var form = open(0))
            {
                Call(form, load);
                foreach (var (name, value) in controls)
                {
                    // A null value names a handler to invoke. The MySQL test runs
                    // "comboBox1_Enter" and then "bRefresh_Click" so the database list is filled
                    // before "cDBName" is chosen from it.
                    if (value == null) { Call(form, name); continue; }
                    // Looks up a private instance field. A wrong name gives null here and then a
                    // NullReferenceException.
                    var c = form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                    // A combo box selects by item equality. A list box selects the first item
                    // whose text starts with the value plus a space, as the ODBC test does with
                    // its DSN name. A missing item leaves index -1, which the assert below
                    // reports.
                    if (c is ComboBox combo) combo.SelectedIndex = combo.Items.IndexOf(value);
                    else if (c is ListBox list) list.SelectedIndex = list.Items.Cast<object>().ToList().FindIndex(i => i.ToString().StartsWith((string)value + " "));
                    else ((Control)c).Text = (string)value;
                    Assert.True(!(c is ListControl lc) || lc.SelectedIndex >= 0, value + " is not listed in " + name);
                }
                // Save runs only after every control is set, in the order the caller listed them.
                Call(form, save);
            }
            // With slot 0 removed, the saved source is the only key not in the snapshot. Single
            // throws if the save added no key or more than one.
            Default.dicDataSource.Remove(0);
            int key = Default.dicDataSource.Keys.Except(before).Single();
            // The saved row in the metadata DataSource table must carry the kind's TypeID.
            Assert.Equal((int)type, Convert.ToInt32(TestDatabase.Scalar(TestDatabase.MetadataDb, "SELECT TypeID FROM DataSource WHERE DataSource_Key = " + key)));
            return key;
        }

        /// <summary>
        /// The handlers are private instance methods with a (sender, EventArgs) signature, called
        /// with a null sender. An exception inside one reaches the caller wrapped in a
        /// TargetInvocationException.
        /// </summary>
        static void Call(object target, string method) =>
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { null, EventArgs.Empty });

        /// <summary>Reads the source's catalogue as the -rd switch does and returns the stored dictionary.</summary>
        static string ReadCatalogue(int dsKey)
        {
            // Cleared so the asserts below see only this read's messages.
            Default.ComandResult = string.Empty;
            // Runs the read on a thread-pool thread and blocks until it ends. A failure surfaces
            // wrapped in an AggregateException.
            System.Threading.Tasks.Task.Run(() => DSDatasource.MappingDatasource(false, dsKey)).Wait();
            Assert.DoesNotContain("||", Default.ComandResult);
            // If the read stored nothing, the column is DBNull and the string cast throws
            // InvalidCastException.
            return (string)TestDatabase.Scalar(TestDatabase.MetadataDb, "SELECT MetadataDictionary FROM DataSource WHERE DataSource_Key = " + dsKey);
        }

        /// <summary>
        /// Saves one statement (warehouse table) on the source as the editor saves it, and runs it as
        /// "Upload now" does (a one-step refresh through Default.RefreshOnDemand); returns the
        /// warehouse row count of the table.
        /// </summary>
        static int Load(int dsKey, string name, string sql)
        {
            // The statement takes its StatementDate from entity 1 and uses the name as both
            // Name_Statement and DsTableName, with load type 1. If entity 1 is missing, no row is
            // inserted and Single in Refresh throws.
            TestDatabase.Execute(TestDatabase.MetadataDb, @"INSERT INTO [Statement](Entity_Key, StatementID, StatementDate, DataSource_Key, Name_Statement, SQLStatement, SourceTargetColumns,
                    StructuralModification, LoadType, LoadPKColumns, ActiveFilterColumns, ReplaceFilterColumns, UpsertFilterColumns, LoadConstant, isFreeze, DsTableName, DsSchemaName, [Enabled], [Status], UpdatedAt)
                SELECT 1, 1, StatementDate, @DS, @Name, @SQL, '', 0, 1, '', '', '', '', '', 0, @Name, '', 1, 0, GETDATE() FROM Entity WHERE Entity_Key = 1",
                ("@DS", dsKey), ("@Name", name), ("@SQL", sql));
            return Refresh(name);
        }

        /// <summary>The one-step refresh of statement 1 in its own load type, as "Upload now" runs it; returns the warehouse row count of the table.</summary>
        static int Refresh(string name)
        {
            // GetRegister runs before the step is built. The PostgreSQL test relies on this to
            // pick up the LoadType it writes straight into the table.
            Default.GetRegister(false, 0, "");
            Default.dicRefreshSteps.Clear();
            // One checked step for object 1 of type 1, carrying the load type of the single
            // statement. Single throws if there are none or several.
            Default.dicRefreshSteps.Add(11, new DSRefeshsteps { ObjectID = 1, ObjectType = 1, ObjectName = name, Parameter = string.Empty, Checkd = true, LoadType = Default.dicStatement.Values.Single().vStatement_LoadType });
            Default.DSCNTStpBatch = Default.ComandResult = string.Empty;
            Default.gAppCnstCLActive = true;
            // The flag is on only for this refresh, and the finally turns it off even when
            // RefreshOnDemand throws.
            try { Default.RefreshOnDemand(); } finally { Default.gAppCnstCLActive = false; }
            // If the load never created dbo.<name>, this query throws a SqlException, which the
            // unreachable-source test expects.
            return Convert.ToInt32(TestDatabase.Scalar(TestDatabase.WarehouseDb, "SELECT COUNT(*) FROM [dbo].[" + name + "]"));
        }

        static void Pg(string db, string sql)
        {
            // Host=/tmp tells Npgsql to use the Unix-domain socket in that directory, and Port
            // picks the socket file. No password is given.
            using (var conn = new NpgsqlConnection($"Host=/tmp;Port={PgPort};Username=postgres;Database={db}"))
            {
                conn.Open();
                // One string may hold several statements separated by semicolons, as the callers
                // pass.
                new NpgsqlCommand(sql, conn).ExecuteNonQuery();
            }
        }

        static void My(string sql)
        {
            // No database is named in the connection, so statements must qualify tables, as in
            // {db}.parts.
            using (var conn = new MySqlConnection($"Server=127.0.0.1;Port={MyPort};Uid={MyUser};Pwd={MyPassword}"))
            {
                conn.Open();
                new MySqlCommand(sql, conn).ExecuteNonQuery();
            }
        }

        [Fact]
        public void MySqlSourceLoadsATable()
        {
            Within(() =>
            {
                // The database name carries the metadata database's stamp, so each run gets its
                // own.
                string db = "src_" + TestDatabase.MetadataDb;
                My($"CREATE DATABASE {db}; CREATE TABLE {db}.parts(id int PRIMARY KEY, name varchar(40), price decimal(10,2)); INSERT INTO {db}.parts VALUES (1,'bolt',1.50),(2,'nut',0.25)");
                int key = DefineSource(DataSource_Type.MYSQL, k => new CTDataSMySql(k), "DataS_Load", "bSaveall_Click", ("tDNS", "Parts MySQL"),
                    ("tServerName", "127.0.0.1"), ("tPort", MyPort), ("Username", MyUser), ("Password", MyPassword), ("comboBox1_Enter", null), ("bRefresh_Click", null), ("cDBName", db));
                Assert.Contains("parts", ReadCatalogue(key));
                // 1.50 + 0.25 gives the 1.75 summed below.
                Assert.Equal(2, Load(key, "parts", $"SELECT [id],[name],[price] FROM [{db}].[parts]"));
                Assert.Equal(1.75m, TestDatabase.Scalar(TestDatabase.WarehouseDb, "SELECT SUM(price) FROM dbo.parts"));
            });
        }

        [Fact]
        public void CsvSourceLoadsATable()
        {
            Within(() =>
            {
                string folder = Directory.CreateDirectory(Path.Combine(TestDatabase.WorkFolder, "texts")).FullName;
                // Three data rows follow the header. The row with id 2 has a quoted field
                // containing the ";" delimiter, which must arrive as one value.
                File.WriteAllText(Path.Combine(folder, "orders.csv"), "id;customer;amount\r\n1;Ann;10.5\r\n2;\"Bob; Jr\";20\r\n3;Cy;30.25\r\n");
                int key = DefineSource(DataSource_Type.CSV, k => new CTDataSTextCSV(k), "DataText_Load_1", "bSave_Click",
                    ("FilePath", folder), ("tDNS", "Orders CSV"), ("CDelimited", ";"));
                // The catalogue names the file orders#csv, and the statement reads from that name.
                Assert.Contains("orders#csv", ReadCatalogue(key));
                Assert.Equal(3, Load(key, "orders", "SELECT [id],[customer],[amount] FROM [orders#csv]"));
                Assert.Equal("Bob; Jr", TestDatabase.Scalar(TestDatabase.WarehouseDb, "SELECT customer FROM dbo.orders WHERE id = 2"));
            });
        }

        /// <summary>A one-sheet .xlsx (inline strings and numbers), zipped from its XML parts.</summary>
        static void WriteXlsx(string path, string sheet, params object[][] rows)
        {
            // The column letter is 'A' plus the index, so at most 26 columns. For example, 101 at
            // c=0 on row 2 gives <c r="A2"><v>101</v></c>. Strings are placed inside <t> as they
            // are, so they must hold no XML special characters.
            string Cell(object v, int c, int r) => v is string t ? $"<c r=\"{(char)('A' + c)}{r}\" t=\"inlineStr\"><is><t>{t}</t></is></c>" : $"<c r=\"{(char)('A' + c)}{r}\"><v>{v}</v></c>";
            // The smallest package with one sheet: the content types, the root relationship to the
            // workbook, the workbook naming the sheet, and its relationship to sheet1.xml.
            var parts = new[]
            {
                ("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>"),
                ("_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>"),
                ("xl/workbook.xml", $"<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets><sheet name=\"{sheet}\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>"),
                ("xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>"),
                ("xl/worksheets/sheet1.xml", "<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>"
                    + string.Concat(rows.Select((row, r) => $"<row r=\"{r + 1}\">" + string.Concat(row.Select((v, c) => Cell(v, c, r + 1))) + "</row>")) + "</sheetData></worksheet>")
            };
            // Create mode needs a path that does not exist yet. The folder is new after every
            // Reset.
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
                foreach (var (name, xml) in parts)
                    using (var w = new StreamWriter(zip.CreateEntry(name).Open())) w.Write(xml);
        }

        [Fact]
        public void ExcelSourceLoadsATable()
        {
            Within(() =>
            {
                string file = Path.Combine(TestDatabase.WorkFolder, "stock.xlsx");
                // A header row and two data rows, so qty sums to 40 + 7 = 47.
                WriteXlsx(file, "Stock", new object[] { "sku", "label", "qty" }, new object[] { 101, "bolt", 40 }, new object[] { 102, "nut", 7 });
                int key = DefineSource(DataSource_Type.EXCEL, k => new CTDataSExcel(k), "DataExcel_Load_1", "bSave_Click", ("FilePath", file), ("tDNS", "Stock Excel"));
                // The sheet is catalogued as its name followed by "$", which is also the name the
                // statement reads.
                Assert.Contains("Stock$", ReadCatalogue(key));
                Assert.Equal(2, Load(key, "stock", "SELECT [sku],[label],[qty] FROM [Stock$]"));
                Assert.Equal(47, Convert.ToInt32(TestDatabase.Scalar(TestDatabase.WarehouseDb, "SELECT SUM(qty) FROM dbo.stock")));
            });
        }

        [Fact]
        public void OdbcSourceLoadsATable()
        {
            Within(() =>
            {
                // Substring(3) drops "md_", leaving the per-run stamp, so the table name does not
                // clash with other runs in the shared database.
                string table = "tools_" + TestDatabase.MetadataDb.Substring(3);  // in the DSN's database, made by stubs/start.sh
                // The second row has a NULL date, so the load must carry nulls through.
                Pg("evvero_odbc", $"CREATE TABLE public.{table}(id int PRIMARY KEY, name varchar(40), made date); INSERT INTO public.{table} VALUES (1,'saw','2026-01-02'),(2,'drill',NULL)");
                // Unlike the per-run databases, this table sits in a shared database, so it is
                // dropped even when an assert fails.
                try
                {
                    // "lSelect" is a list box, so the DSN named by the port is picked by its
                    // leading text.
                    int key = DefineSource(DataSource_Type.ODBC, k => new CTDataSODBC_DNSs(k), "ODBCLSDNS_Load", "bSaveall_Click", ("lSelect", "EvveRoODBC" + PgPort), ("tAlias", "Tools ODBC"));
                    Assert.Contains(table, ReadCatalogue(key));
                    // psqlODBC takes no [ ] (DSCODBCLoad rewrites them only for a few drivers): the statement is written plain.
                    Assert.Equal(2, Load(key, table, $"SELECT id, name, made FROM public.{table}"));
                }
                finally { Pg("evvero_odbc", "DROP TABLE public." + table); }
            });
        }

        /// <summary>A new PostgreSQL database with public.items (three rows), defined as the source "Parts PG" in its form.</summary>
        static (string db, int key) PartsSource()
        {
            string db = "src_" + TestDatabase.MetadataDb;
            // Run from the postgres database, because the new database cannot be connected to
            // before it exists.
            Pg("postgres", "CREATE DATABASE " + db);
            Pg(db, "CREATE TABLE public.items(id int PRIMARY KEY, name varchar(40), amount numeric(10,2)); INSERT INTO public.items VALUES (1,'bolt',1.50),(2,'nut',0.25),(3,'gear',12.00)");
            return (db, DefineSource(DataSource_Type.POSTGRES, k => new CTDataSPostgres(k), "DataS_Load", "bSaveall_Click",
                ("tAlias", "Parts PG"), ("tServerName", "/tmp"), ("tPort", PgPort), ("Username", "postgres"), ("Password", "any"), ("Database", db)));
        }

        [Fact]
        public void PostgreSqlSourceLoadsATable()
        {
            Within(() =>
            {
                var (db, key) = PartsSource();
                string catalogue = ReadCatalogue(key);
                Assert.Contains("items", catalogue);
                // The regex allows whitespace around the colon.
                Assert.Matches("\"isPk\"\\s*:\\s*true", catalogue); // id, the table's primary key
                // 1.50 + 0.25 + 12.00 gives the 13.75 summed below.
                Assert.Equal(3, Load(key, "items", "SELECT [id],[name],[amount] FROM [public].[items]"));
                Assert.Equal(13.75m, TestDatabase.Scalar(TestDatabase.WarehouseDb, "SELECT SUM(amount) FROM dbo.items"));

                // Incremental by a text column (replace, type 2): the rows from the last loaded name on are read again,
                // also when that name holds an apostrophe and brackets.
                TestDatabase.Execute(TestDatabase.MetadataDb, "UPDATE [Statement] SET LoadType = 2, ReplaceFilterColumns = N'[name]'");
                // The doubled apostrophe is SQL escaping, so the stored name is nut's [x].
                Pg(db, "INSERT INTO public.items VALUES (4, 'nut''s [x]', 1.00)");
                Assert.Equal(4, Refresh("items"));
                Pg(db, "UPDATE public.items SET amount = 2.00 WHERE id = 4");
                // The row's amount changed to 2.00 in the source. The count stays 4, not 5, and
                // the row carries the new amount, so the re-read replaced it.
                Assert.Equal(4, Refresh("items"));
                // An empty result means the refresh reported nothing.
                Assert.Equal("", Default.ComandResult);
                Assert.Equal(2.00m, TestDatabase.Scalar(TestDatabase.WarehouseDb, "SELECT amount FROM dbo.items WHERE id = 4"));
            });
        }

        [Fact]
        public void PostgreSqlQueryFailingWhileReadingRowsIsReportedAndNotCopied()
        {
            Within(() =>
            {
                var (db, key) = PartsSource();
                // q is 12 / (4 - id): ids 1, 2 and 3 give 4, 6 and 12. Once a row with id 4
                // exists, it divides by zero.
                Assert.Equal(3, Load(key, "items", "SELECT [id],[name],12 / (4 - [id]) AS [q] FROM [public].[items]"));
                // A fourth row fails the query (division by zero) after the first three were read: the warehouse keeps its rows.
                Pg(db, "UPDATE public.items SET name = 'bolt2' WHERE id = 1; INSERT INTO public.items VALUES (4,'cog',1)");
                // Still three rows, and the row with id 1 still reads "bolt" despite the source
                // update, so nothing from the failed refresh was copied.
                Assert.Equal(3, Refresh("items"));
                Assert.Contains("division by zero", Default.ComandResult);
                Assert.Equal("bolt", TestDatabase.Scalar(TestDatabase.WarehouseDb, "SELECT name FROM dbo.items WHERE id = 1"));
            });
        }

        [Fact]
        public void UnreachableSourceReportsTheCommunicationErrorAndLoadsNothing()
        {
            Within(() =>
            {
                // The server is reachable but the database does not exist.
                int key = DefineSource(DataSource_Type.POSTGRES, k => new CTDataSPostgres(k), "DataS_Load", "bSaveall_Click",
                    ("tAlias", "Gone PG"), ("tServerName", "/tmp"), ("tPort", PgPort), ("Username", "postgres"), ("Password", "any"), ("Database", "no_such_db"));
                Default.ComandResult = string.Empty;
                // Same call as ReadCatalogue, but without its asserts, since this read is expected
                // to fail.
                System.Threading.Tasks.Task.Run(() => DSDatasource.MappingDatasource(false, key)).Wait();
                Assert.Contains("0404", Default.ComandResult);
                // The failed read leaves MetadataDictionary NULL.
                Assert.Equal(DBNull.Value, TestDatabase.Scalar(TestDatabase.MetadataDb, "SELECT MetadataDictionary FROM DataSource WHERE DataSource_Key = " + key));
                // No dbo.items table was created, so the warehouse count in Refresh throws.
                Assert.Throws<System.Data.SqlClient.SqlException>(() => Load(key, "items", "SELECT [id] FROM [public].[items]"));
                // The in-memory record of the source is marked Unavailable.
                Assert.Equal(DataSourceStatus.Unavailable, Default.dicDataSource[key].vDataSource_Status);
            });
        }
    }
}
