using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EvveRo.RENBELIX.Model;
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
        static readonly string PgPort = Environment.GetEnvironmentVariable("SQLSTANDIN_PGPORT") ?? "5433";

        /// <summary>Runs body on its own STA thread and fails after the timeout (a message box would block).</summary>
        static void Within(int seconds, Action body)
        {
            Exception error = null;
            var t = new Thread(() => { try { body(); } catch (Exception e) { error = e; } }) { IsBackground = true };
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            Assert.True(t.Join(seconds * 1000), "timed out (a message box may be open)");
            if (error != null) throw new Exception(error.Message, error);
        }

        /// <summary>
        /// Opens the kind's form on a new source (the "new" slot 0, as DSMain's add-source menu
        /// makes it), fills its controls and presses its save-and-connect handler; returns the new key.
        /// </summary>
        static int DefineSource(DataSource_Type type, Form form, string load, string save, params (string, object)[] controls)
        {
            Call(form, load);
            foreach (var (name, value) in controls)
            {
                var c = form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                if (c is CheckBox box) box.Checked = (bool)value; else if (c is ComboBox combo && value is int i) combo.SelectedIndex = i; else ((Control)c).Text = (string)value;
            }
            Call(form, save);
            form.Dispose();
            return Default.dicDataSource.Keys.Max();
        }

        static void T(string m) => System.IO.File.AppendAllText("/tmp/t3/trace.txt", DateTime.Now.ToString("HH:mm:ss ") + m + "\n");
        static void Call(object target, string method) { T("call " + method);
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { null, EventArgs.Empty }); T("done " + method); }

        static void NewSlot(DataSource_Type type)
        {
            var ds = new DSDatasource { vDataSource_TypeID = (int)type, vDataSource_ORead = 2000, vDataSource_OPause = 2000, vDataSource_FileHeader = 1, vDataSource_CsvFileHeader = 1, vDataSource_DelimiterTableName = 1, vDataSource_DelimiterColumnName = 1 };
            foreach (var p in typeof(DSDatasource).GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite && p.GetValue(ds) == null))
                p.SetValue(ds, string.Empty);
            ds.vDataSource_Name = ds.vDataSource_Alias = Default.SDataSource_NewName + type;
            ds.vDataSource_DelimiterLeftChar = "[";
            ds.vDataSource_DelimiterRightChar = "]";
            Default.dicDataSource[0] = ds;
        }

        /// <summary>Reads the source's catalogue as the -rd switch does and returns the stored dictionary.</summary>
        static string ReadCatalogue(int dsKey)
        {
            Default.ComandResult = string.Empty;
            DSDatasource.MappingDatasource(false, dsKey).Wait();
            Assert.DoesNotContain("||", Default.ComandResult);
            return (string)TestDatabase.Scalar(TestDatabase.MetadataDb, "SELECT MetadataDictionary FROM DataSource WHERE DataSource_Key = " + dsKey);
        }

        /// <summary>
        /// Saves one statement (warehouse table) on the source as the editor saves it, and runs it as
        /// "Upload now" does (a one-step refresh through Default.RefreshOnDemand); returns the
        /// warehouse row count of the table.
        /// </summary>
        static int Load(int dsKey, string name, string sql, int loadType = 1)
        {
            TestDatabase.Execute(TestDatabase.MetadataDb, @"INSERT INTO [Statement](Entity_Key, StatementID, StatementDate, DataSource_Key, Name_Statement, SQLStatement, SourceTargetColumns,
                    StructuralModification, LoadType, LoadPKColumns, ActiveFilterColumns, ReplaceFilterColumns, UpsertFilterColumns, LoadConstant, isFreeze, DsTableName, DsSchemaName, [Enabled], [Status], UpdatedAt)
                SELECT 1, 1, StatementDate, @DS, @Name, @SQL, '', 0, @LoadType, '', '', '', '', '', 0, @Name, '', 1, 0, GETDATE() FROM Entity WHERE Entity_Key = 1",
                ("@DS", dsKey), ("@Name", name), ("@SQL", sql), ("@LoadType", loadType));
            Default.GetRegister(false, 0, "");
            Default.dicRefreshSteps.Clear();
            Default.dicRefreshSteps.Add(11, new DSRefeshsteps { ObjectID = 1, ObjectType = 1, ObjectName = name, Parameter = string.Empty, Checkd = true, LoadType = loadType.ToString() });
            Default.DSCNTStpBatch = Default.ComandResult = string.Empty;
            Default.gAppCnstCLActive = true;
            try { Default.RefreshOnDemand(); } finally { Default.gAppCnstCLActive = false; }
            return Convert.ToInt32(TestDatabase.Scalar(TestDatabase.WarehouseDb, "SELECT COUNT(*) FROM [dbo].[" + name + "]"));
        }

        static void Pg(string db, string sql)
        {
            using (var conn = new NpgsqlConnection($"Host=/tmp;Port={PgPort};Username=postgres;Database={db}"))
            {
                conn.Open();
                new NpgsqlCommand(sql, conn).ExecuteNonQuery();
            }
        }

        [Fact]
        public void PostgreSqlSourceLoadsATable()
        {
            Within(180, () =>
            {
                T("start"); TestDatabase.Reset(); Default.gAppFlagDebugLogLocal_on = true; T("reset " + TestDatabase.WorkFolder);
                string db = "src_" + TestDatabase.MetadataDb;
                Pg("postgres", "CREATE DATABASE " + db);
                Pg(db, "CREATE TABLE public.items(id int PRIMARY KEY, name varchar(40), amount numeric(10,2)); INSERT INTO public.items VALUES (1,'bolt',1.50),(2,'nut',0.25),(3,'gear',12.00)");
                NewSlot(DataSource_Type.POSTGRES);
                int key = DefineSource(DataSource_Type.POSTGRES, new CTDataSPostgres(0), "DataS_Load", "bSaveall_Click",
                    ("tAlias", "Parts PG"), ("tServerName", "/tmp"), ("tPort", PgPort), ("Username", "postgres"), ("Password", "any"), ("Database", db));
                Assert.Equal(6, Default.dicDataSource[key].vDataSource_TypeID);
                Assert.Contains("items", ReadCatalogue(key));
                Assert.Equal(3, Load(key, "items", "SELECT [id],[name],[amount] FROM [public].[items]"));
            });
        }
    }
}
