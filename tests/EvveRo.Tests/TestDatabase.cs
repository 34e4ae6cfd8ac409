using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using EvveRo.RENBELIX;
using Xunit;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: EvveRo.Tests.MachineFiles]

namespace EvveRo.Tests
{
    /// <summary>
    /// A new metadata database and warehouse on the SQL Server stand-in (stubs/start.sh), with the
    /// schema of src/EvveRo/Schema/metadata.sql, one user, one entity (ACME) and its warehouse;
    /// the program's Default is pointed at them and the entity is loaded as the login loads it.
    /// </summary>
    public static class TestDatabase
    {
        public const string UserName = "ann@example.com", UserPassword = "Secret#Pass2026";
        public static readonly string Server = "127.0.0.1," + (Environment.GetEnvironmentVariable("SQLSTANDIN_PORT") ?? "1433");
        public static readonly string SqlUser = Environment.GetEnvironmentVariable("SQLSTANDIN_USER") ?? "sa";
        public static readonly string SqlPassword = Environment.GetEnvironmentVariable("SQLSTANDIN_PASSWORD") ?? "StandIn#2026";
        public static string MetadataDb, WarehouseDb, WorkFolder;

        public static string Connect(string db) => $"Data Source={Server};Initial Catalog={db};User ID={SqlUser};Password={SqlPassword};";

        public static void Execute(string db, string sql, params (string, object)[] parameters)
        {
            using (var conn = new SqlConnection(Connect(db)))
            {
                conn.Open();
                var cmd = new SqlCommand(sql, conn);
                foreach (var p in parameters) cmd.Parameters.AddWithValue(p.Item1, p.Item2);
                cmd.ExecuteNonQuery();
            }
        }

        public static object Scalar(string db, string sql)
        {
            using (var conn = new SqlConnection(Connect(db)))
            {
                conn.Open();
                return new SqlCommand(sql, conn).ExecuteScalar();
            }
        }

        /// <summary>Creates the databases, seeds them and loads entity ACME into Default.</summary>
        public static void Reset()
        {
            string stamp = DateTime.Now.ToString("MMddHHmmss") + Guid.NewGuid().ToString("N").Substring(0, 6);
            MetadataDb = "md_" + stamp;
            WarehouseDb = "dw_" + stamp;
            WorkFolder = Path.Combine(Path.GetTempPath(), "evvero-tests", stamp) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(WorkFolder);

            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "src", "EvveRo", "Schema", "metadata.sql"))) root = Path.GetDirectoryName(root);
            Execute(MetadataDb, File.ReadAllText(Path.Combine(root, "src", "EvveRo", "Schema", "metadata.sql")));
            Execute(WarehouseDb, "SELECT 1");

            var crypto = new RENBELIXCrypto();
            Execute(MetadataDb, @"
                INSERT INTO [User](UserName, UserToken, UserPasswordE, UserType, [Enabled], Entity_Default) VALUES (@User, N'TOKEN-1', @Password, 1, 1, 1);
                INSERT INTO DataWarehouse(ServerName, DBName, [Schema], Username, PasswordE, AuthenticationType, [Enabled], MultiTenant, CreatedAt, UpdatedAt)
                    VALUES (@Server, @Db, N'dbo', @SqlUser, @SqlPassword, 1, 1, 0, GETDATE(), GETDATE());
                INSERT INTO Entity(EntityID, Name_Entity, [Enabled], User_Owner_Key, DataWarehouse_Key, StatementDate, DebugLevel, [0_EntityID], ETL_License, EmailNotificationType)
                    VALUES (N'ACME', N'Acme Ltd', 1, 1, 1, GETDATE(), 0, 0, N'EN', 2);
                INSERT INTO EntityUser(User_Key, EntityID) VALUES (1, N'ACME');",
                ("@User", UserName), ("@Password", crypto.encrypt(UserPassword)), ("@Server", Server), ("@Db", WarehouseDb),
                ("@SqlUser", SqlUser), ("@SqlPassword", crypto.PSencrypt(SqlPassword)));

            Default.sMetaDataSystem_StringConnect = Connect(MetadataDb);
            Default.PathDirectoryWork = Default.PathDirectoryUAPP = WorkFolder;
            Default.gAppCnstCLActive = false;
            Default.DSCNTStpBatch = Default.ComandResult = Default.FileNmAttLOG = string.Empty;
            Default.dicRefreshSteps.Clear();
            Default.dicDataSource.Clear();
            Default.dicStatement.Clear();
            Default.vEntity_Key = Default.vUser_Key = "1";
            Default.GetRegister(true, 0, "");
        }
    }

    /// <summary>
    /// The program's per-machine files that a test may write (through the login, SaveParameters, StoreLoginInfo or a
    /// started EvveRo.exe): the parameter file and the saved login. Every test gets this machine's own back after it.
    /// </summary>
    public sealed class MachineFilesAttribute : BeforeAfterTestAttribute
    {
        public static string ParameterFile => Path.Combine(new RENBELIXCommonApplicationData(Default.Companyfolder, Default.Applicationfolder, true).ApplicationFolderPath, Default.fileConf);
        public static string LoginFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Default.Companyfolder, "DsUser2023.ds");
        Dictionary<string, byte[]> saved;

        public override void Before(MethodInfo test) => saved = new[] { ParameterFile, LoginFile }.ToDictionary(f => f, f => File.Exists(f) ? File.ReadAllBytes(f) : null);
        public override void After(MethodInfo test)
        {
            foreach (var f in saved) if (f.Value == null) File.Delete(f.Key); else File.WriteAllBytes(f.Key, f.Value);
        }

        /// <summary>Runs body as on a new install (no parameter file, no saved login); the files come back after the test.</summary>
        public static void OnNewInstall(Action body)
        {
            File.Delete(ParameterFile);
            File.Delete(LoginFile);
            body();
        }
    }
}
