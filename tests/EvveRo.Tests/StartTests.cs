/*
 * Covers the program's start: parsing of the command-line switches, a job run and a dictionary
 * request made by launching EvveRo.exe under mono, the log mode of the main form, the login form
 * with its licence step, and the dialog that saves the metadata connection. The switches and mode
 * flags live in static fields of Default, so the constructor and Dispose clear them around every
 * test. Forms are driven through reflection helpers that reach private fields, methods and
 * handlers. SeedJob sets up a source, a statement and a job, and RunProgram then runs the real
 * executable against them.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EvveRo.GALVAZA.Settings;
using EvveRo.RENBELIX;
using Xunit;

namespace EvveRo.Tests
{
    /// <summary>The start (Program.Main's switches and modes), the login and the metadata-connection dialog.</summary>
    public class StartTests : IDisposable
    {
        /// <summary>
        /// Covers public and non-public, instance and static members, so one lookup finds any
        /// member the tests reach.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// Passing a Type calls a static method on it with no target; any other object becomes the
        /// target of an instance call.
        /// </summary>
        static object Call(object o, string name, params object[] args) => (o as Type ?? o.GetType()).GetMethod(name, Any).Invoke(o is Type ? null : o, args);
        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, Any).GetValue(o);
        /// <summary>
        /// Handlers get the form itself as sender and EventArgs.Empty as arguments.
        /// </summary>
        static void Handler(object form, string name) => Call(form, name, form, EventArgs.Empty);

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so the statics are
        /// cleared both before and after every test.
        /// </summary>
        public StartTests() => Dispose();
        public void Dispose()
        {
            Default.ArgUICode = Default.DSCNTStpBatch = string.Empty;
            Default.gAppCnstCLActive = Default.gAppCnstUIActive = Default.gAppFlagDebugLevel_on = false;
        }

        /// <summary>The program as a user starts it (mono EvveRo.exe switches) with the metadata connection saved; its exit code.</summary>
        static int RunProgram(string switches)
        {
            // The metadata connection is saved to the parameter file first, so the program it
            // starts can find the metadata when it reads that file.
            Default.saveAlternativeMetadata = TestDatabase.Connect(TestDatabase.MetadataDb);
            Default.saveIsAlternativeMetadata = string.Empty;
            Assert.True(RENBELIXParameters.SaveParameters());
            var start = new ProcessStartInfo("mono", "EvveRo.exe " + switches) { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false, RedirectStandardError = true };
            // MONO_IOMAP=all makes Mono ignore case in file paths and accept backslashes.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var program = Process.Start(start))
            {
                // Standard error is read asynchronously before the wait, so a full pipe cannot
                // stall the child while the test is waiting on it.
                var errors = program.StandardError.ReadToEndAsync();
                // After two minutes the process is killed and the test fails.
                if (!program.WaitForExit(120000)) { program.Kill(); Assert.Fail("EvveRo.exe " + switches + " did not end"); }
                // A non-zero exit fails with the child's standard error as the message, so the
                // method only ever returns 0.
                Assert.True(program.ExitCode == 0, errors.Result);
                return program.ExitCode;
            }
        }

        /// <summary>
        /// A SQL Server source (database src_*, table dbo.Orders with 3 rows) stored as the program stores it (key 2, the
        /// first after the warehouse's own), statement 1 loading it in full, and job 1 with that statement as its one step.
        /// </summary>
        static string SeedJob()
        {
            // The source database name is the metadata name with its first two characters replaced
            // by src.
            string srcDb = "src" + TestDatabase.MetadataDb.Substring(2);
            TestDatabase.Execute(srcDb, @"CREATE TABLE dbo.Orders(OrderID int NOT NULL PRIMARY KEY, Customer nvarchar(50), Amount decimal(10,2));
                INSERT INTO dbo.Orders VALUES (1, N'Ann', 10.50), (2, N'Bob', 20.00), (3, N'Cy', 30.25);");
            // The source becomes the second DataSource row, the key that the statement and the -rd
            // 2 request use, and its password is stored encrypted with PSencrypt. The entity's
            // StatementDate is set to match the statement's date, and job step 1 points at
            // statement 1.
            TestDatabase.Execute(TestDatabase.MetadataDb, @"UPDATE Entity SET StatementDate = '2026-01-01' WHERE Entity_Key = 1;
                INSERT INTO DataSource(Entity_Key, [Name], TypeID, TypeDesc, [Enabled], ServerName, DBName, Username, PasswordE, AuthenticationType, [Schema], isDW,
                    DelimiterLeftChar, DelimiterRightChar, DelimiterTableName, DelimiterColumnName, CreatedAt, UpdatedAt)
                    VALUES (1, N'Shop', 0, N'MS SQL Server', 1, @Server, @Db, @User, @Password, 1, N'dbo', 0, N'[', N']', 1, 1, GETDATE(), GETDATE());
                INSERT INTO [Statement](Entity_Key, StatementID, StatementDate, DataSource_Key, Name_Statement, SQLStatement, SourceTargetColumns, StructuralModification,
                    LoadType, LoadPKColumns, ActiveFilterColumns, ReplaceFilterColumns, UpsertFilterColumns, LoadConstant, isFreeze, DsTableName, DsSchemaName, [Enabled], [Status], UpdatedAt)
                    VALUES (1, 1, '2026-01-01', 2, N'Orders', N'SELECT * FROM [dbo].[Orders]', N'', 0, 1, N'', N'', N'', N'', N'', 0, N'Orders', N'dbo', 1, 0, GETDATE());
                INSERT INTO Job(Entity_Key, EntityID, Name_Job, [Enabled], [Status], JobType, Loadtype, AllTables, DS_Agent, UpdatedAt) VALUES (1, N'ACME', N'Nightly', 1, 0, N'1', 0, 0, 0, GETDATE());
                INSERT INTO JobStep(Entity_Key, Job_Key, LineID, [Type], Statement_ID, Script_Key, [Status], [Enabled]) VALUES (1, 1, 1, 1, 1, NULL, 0, 1);",
                ("@Server", TestDatabase.Server), ("@Db", srcDb), ("@User", TestDatabase.SqlUser), ("@Password", new RENBELIXCrypto().PSencrypt(TestDatabase.SqlPassword)));
            return srcDb;
        }

        [Fact]
        public void ReadArgumentsTakesEveryCommandLineTheProgramWrites()
        {
            // Desktop shortcut: the entity's name (words), the job, debug.
            var args = Program.ReadArguments(new[] { "-e", "Acme", "Ltd", "-j", "7", "-d" });
            // The words after -e, up to the next switch, are joined with spaces into one entity
            // name.
            Assert.Equal("Acme Ltd", args["-e"]);
            Assert.True(Default.gAppCnstCLActive && Default.gAppFlagDebugLevel_on && Default.DSCNTStpBatch == "7" && Default.ArgUICode == "");
            // Scheduled task: "EntityID" "0" "job".
            Dispose();
            // Without switches the arguments are positional: the entity id, a 0, then the job,
            // which is set to run from the command line.
            args = Program.ReadArguments(new[] { "ACME", "0", "8" });
            Assert.True(args["-e"] == "ACME" && Default.DSCNTStpBatch == "8" && Default.gAppCnstCLActive && !Default.gAppFlagDebugLevel_on);
            // Log viewer, dictionary request, upgrade: no job run.
            Dispose();
            args = Program.ReadArguments(new[] { "-e", "ACME", "-ui", "log" });
            // A -ui mode sets ArgUICode and leaves no job to run.
            Assert.True(Default.ArgUICode == "log" && !Default.gAppCnstCLActive && Default.DSCNTStpBatch == "");
            Assert.Equal("2", Program.ReadArguments(new[] { "-e", "ACME", "-rd", "2" })["-rd"]);
            // -ue takes no value, while -dv and -ex each take the next word.
            args = Program.ReadArguments(new[] { "-e", "ACME", "-ue", "-dv", "ann", "-ex", "EvveRo" });
            Assert.True(args.ContainsKey("-ue") && args["-dv"] == "ann" && args["-ex"] == "EvveRo" && !Default.gAppCnstCLActive);
        }

        [Fact]
        public void JobRunFromTheCommandLineLoadsTheWarehouseAndEnds()
        {
            TestDatabase.Reset();
            SeedJob();
            MachineFilesAttribute.OnNewInstall(() => Assert.Equal(0, RunProgram("-e ACME -j 1")));
            Assert.Equal(3, Convert.ToInt32(TestDatabase.Scalar(TestDatabase.WarehouseDb, "SELECT COUNT(*) FROM dbo.Orders")));
            // 10.50 + 20.00 + 30.25 = 60.75, which shows all three rows arrived with their
            // amounts.
            Assert.Equal(60.75m, Convert.ToDecimal(TestDatabase.Scalar(TestDatabase.WarehouseDb, "SELECT SUM(Amount) FROM dbo.Orders")));
        }

        [Fact]
        public void DictionaryRequestStoresTheSourceTables()
        {
            TestDatabase.Reset();
            SeedJob();
            // -rd 2 asks for the dictionary of source key 2, the SQL Server source that SeedJob
            // made.
            MachineFilesAttribute.OnNewInstall(() => Assert.Equal(0, RunProgram("-e ACME -rd 2")));
            Assert.Contains("Orders", (string)TestDatabase.Scalar(TestDatabase.MetadataDb, "SELECT MetadataDictionary FROM DataSource WHERE DataSource_Key = 2"));
        }

        [Fact]
        public void LogModeOpensTheEtlLog()
        {
            TestDatabase.Reset();
            // The metadata log tables as a first load makes them, and a job's line in them.
            Default.MetaDataSystem_ExecuteNonQuery((Default.DSCNTCrtLogSt + "\r\n" + Default.DSCNTCrtLogSm + "\r\n" + Default.DSCNTCrtTblMS).Replace("zPelvoTor", "dbo"), 1500, true);
            Default.DSCNTStpBatch = "1";
            // The log line is written while DSCNTStpBatch names job 1.
            Default.DSUtilLog("Shop.Orders (3 rows loaded)", "_", Default.gAppCnstETLProdNam, 1, true);

            Program.ReadArguments(new[] { "-e", "ACME", "-ui", "log" });
            // SelectEntity is private and static, so it is reached through the Type form of Call;
            // it must find the entity by its id.
            Assert.True((bool)Call(typeof(Program), "SelectEntity", "ACME"));
            Default.GetRegister(true, 0, "");
            using (var main = new DSMain())
            {
                Handler(main, "FQuery_Load");
                // FQuery_Load in log mode shows the ETL log rather than a preview, and the line
                // written above must appear in its Steps column.
                Assert.Equal("ETL Log", Field<Label>(main, "llPreviewMode").Text);
                var rows = Field<DataGridView>(main, "PreviewShow").Rows.Cast<DataGridViewRow>();
                Assert.Contains(rows, r => r.Cells["Steps"].Value.ToString().Contains("3 rows loaded"));
            }
        }

        [Fact]
        public void LoginAfterTheLicenceIsAgreedListsTheUsersEntity()
        {
            TestDatabase.Reset();
            string eula = Path.Combine(TestDatabase.WorkFolder, "download", "PELVOTOR_ETL_EULA.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(eula));
            File.WriteAllText(eula, "End user licence agreement of the test.");
            // The licence text comes from a local file URI. The agreement, the saved login and the
            // saved entity are then blanked, so the test starts without a prior agreement.
            Default.FileDowAgree = new Uri(eula).AbsoluteUri;
            Default.FileTCIAgree = Default.savepvUser_UserName = Default.savepvUser_UserPassword = Default.savepvUser_UserToken = Default.savepSelect_Entity_Entity_Key = string.Empty;
            Properties.Settings.Default.txDoc_IAgree = string.Empty;
            Default.gAppLoginFail = true;
            Default.gAppCnstUIActive = true;
            var sites = new System.Collections.Generic.List<string>();
            var begun = DateTime.Now;
            MachineFilesAttribute.OnNewInstall(() =>
            {
                using (var login = new DSLoginId())
                using (var answer = new Timer { Interval = 100 })
                using (var user = new Timer { Interval = 100 })
                {
                    // The user agrees to the licence and answers message boxes (Mono validates the hidden re-enter box on
                    // closing); types the e-mail and password, leaving each box, and logs in.
                    answer.Tick += (s, e) =>
                    {
                        // Every 100 ms this timer closes any open message box and presses Agree on
                        // the licence form. After 60 seconds it closes every open form, so
                        // ShowDialog returns.
                        foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().FullName.Contains("MessageBox")).ToList()) box.Close();
                        var licence = Application.OpenForms.OfType<DSLicense>().FirstOrDefault();
                        if (licence != null) Field<Button>(licence, "bAgree").PerformClick();
                        if ((DateTime.Now - begun).TotalSeconds > 60) foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close();
                    };
                    user.Tick += (s, e) =>
                    {
                        // The user timer stops itself at once, so the typing and the login happen
                        // only once.
                        user.Stop();
                        Field<TextBox>(login, "Username").Text = TestDatabase.UserName;
                        // Each Validated handler is run by hand after its text is set, as leaving
                        // the box would run it.
                        Handler(login, "Username_Validated");
                        Field<TextBox>(login, "tTPassword").Text = TestDatabase.UserPassword;
                        Handler(login, "tTPassword_Validated");
                        // The entity list is copied from cSite once both fields are validated and
                        // before the login is pressed.
                        sites.AddRange(Field<ComboBox>(login, "cSite").Items.Cast<object>().Select(i => i.ToString()));
                        Handler(login, "Login_Click");
                    };
                    answer.Start();
                    // The user timer starts only after the form is shown, so its controls exist
                    // when the text is typed.
                    login.Shown += (s, e) => user.Start();
                    login.ShowDialog();
                }
            });
            // Agreeing stores the licence text in the settings, the same text the file holds.
            Assert.Equal("End user licence agreement of the test.", Properties.Settings.Default.txDoc_IAgree);
            Assert.Equal(new[] { "Acme Ltd" }, sites);
            Assert.False(Default.gAppLoginFail);
            // Main then loads the chosen entity with its warehouse.
            Default.vEntity_Key = Default.savepSelect_Entity_Entity_Key;
            Default.GetRegister(true, 0, "");
            Assert.Equal("ACME", Default.vEntity_EntityID);
            Assert.Contains(TestDatabase.WarehouseDb, Default.vDataWarehouse_StringConnect);
        }

        [Fact]
        public void MetadataDialogSavesTheConnectionForTheNextStart()
        {
            TestDatabase.Reset();
            MachineFilesAttribute.OnNewInstall(() =>
            {
                Default.saveAlternativeMetadata = Default.saveIsAlternativeMetadata = string.Empty;
                using (var dialog = new DSAlternativeMetadata())
                {
                    Handler(dialog, "DSAlternativeMetadata_Load");
                    // Windows authentication is switched off before the SQL credentials are typed
                    // in.
                    Field<RadioButton>(dialog, "AutenticationW").Checked = false;
                    Field<TextBox>(dialog, "tServerName").Text = TestDatabase.Server;
                    Field<TextBox>(dialog, "tUsername").Text = TestDatabase.SqlUser;
                    Field<TextBox>(dialog, "tPassword").Text = TestDatabase.SqlPassword;
                    Field<TextBox>(dialog, "tDataBase").Text = TestDatabase.MetadataDb;
                    Handler(dialog, "button2_Click");
                }
                // The next start reads the parameter file and connects with the saved string.
                Default.saveAlternativeMetadata = string.Empty;
                RENBELIXParameters.GetProgramDataParams(new RENBELIXCommonApplicationData(Default.Companyfolder, Default.Applicationfolder, true));
                Default.sMetaDataSystem_StringConnect = Default.saveAlternativeMetadata;
                using (var conn = new SqlConnection(Default.sMetaDataSystem_StringConnect))
                {
                    conn.Open();
                    // The saved string must reach the metadata database and read back its entity
                    // row.
                    Assert.Equal("ACME", new SqlCommand("SELECT EntityID FROM Entity", conn).ExecuteScalar());
                }
                // Opened again, the dialog shows what was saved.
                using (var dialog = new DSAlternativeMetadata())
                {
                    Handler(dialog, "DSAlternativeMetadata_Load");
                    // On reopening, the dialog must show SQL authentication and every text box
                    // filled from the saved connection.
                    Assert.True(Field<RadioButton>(dialog, "AutenticationSQL").Checked);
                    Assert.Equal(new[] { TestDatabase.Server, TestDatabase.SqlUser, TestDatabase.SqlPassword, TestDatabase.MetadataDb },
                        new[] { "tServerName", "tUsername", "tPassword", "tDataBase" }.Select(n => Field<TextBox>(dialog, n).Text));
                }
            });
        }
    }
}
