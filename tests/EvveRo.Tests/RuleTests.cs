/*
 * Checks the shared helpers the jobs use: bracket quoting and splitting of SQL names, the
 * injection check on free text, how the warehouse connection string is built from its
 * DataWarehouse row, and the round trip of the parameter file and the saved login. The connection
 * test resets the test databases through TestDatabase first. The file tests run their bodies
 * through MachineFilesAttribute.OnNewInstall and compare what comes back with what was stored.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using EvveRo.RENBELIX;
using Xunit;

namespace EvveRo.Tests
{
    /// <summary>The shared rules the jobs rest on: SQL text helpers, the warehouse connection, the program's own files.</summary>
    public class RuleTests
    {
        [Fact]
        public void BracketHelpersQuoteAndSplitNames()
        {
            // DSBracket trims the name before wrapping it, and a name already in brackets comes
            // back unchanged rather than bracketed twice.
            Assert.Equal("[Order Lines]", Default.DSBracket(" Order Lines "));
            Assert.Equal("[Orders]", Default.DSBracket("[Orders]"));
            // DSUnBracket drops every bracket and the outer spaces, so a two-part name keeps its
            // dot; with false as its second argument the spaces around the brackets stay.
            Assert.Equal("dbo.Order Lines", Default.DSUnBracket(" [dbo].[Order Lines] "));
            Assert.Equal(" a ", Default.DSUnBracket(" [a] ", false));
            Assert.Equal("dbo.orders", Default.DSLowerUnBracket("[dbo].[Orders]"));
            // A comma inside brackets belongs to the name, so "[Line, No]" stays one column, and
            // an empty item between two commas is dropped.
            Assert.Equal("[Id],[Line, No],[Name]", Default.DSSplitColumnCommaWithBracket("Id ,[Line, No], Name"));
            Assert.Equal("[Id],[Line]", Default.DSSplitColumnCommaWithBracket("[Id] ,, [Line]"));
        }

        [Theory]
        [InlineData("Acme Ltd", true)]
        [InlineData("https://www.acme.example/sales?x=1", true)]
        [InlineData("x'; drop table [User]", false)]
        [InlineData("Acme -- comment", false)]
        [InlineData("a; delete from t", false)]
        [InlineData("char(65)", false)]
        public void SqlInjectionCheckRejectsCommandsAndComments(string text, bool free)
        {
            // Plain names and a URL with slashes and a query string pass. A quote followed by a
            // semicolon, a -- comment, a semicolon before a command and char( are all rejected.
            Assert.Equal(free, Default.DSFreeFrom_SQLInjection(text));
        }

        [Fact]
        public void WarehouseConnectionStringComesFromItsRow()
        {
            TestDatabase.Reset();
            // Both values are blanked first, so the asserts below can only pass if
            // SetDataWarehouse and ConstructorDwStringConnection fill them from warehouse row 1.
            Default.vDataWarehouse_ServerName = Default.vDataWarehouse_Password = "";
            Default.SetDataWarehouse("1");
            Default.ConstructorDwStringConnection();
            Assert.Equal(TestDatabase.SqlPassword, Default.vDataWarehouse_Password);
            using (var cn = new SqlConnection(Default.sDataWarehouse_StringConnect))
            {
                cn.Open();
                Assert.Equal(TestDatabase.WarehouseDb, new SqlCommand("SELECT DB_NAME()", cn).ExecuteScalar());
            }

            // With AuthenticationType 0 the row's credentials are left out and the string uses
            // integrated security. The exact text below pins that down, including the spaces
            // around the catalogue's equals sign.
            TestDatabase.Execute(TestDatabase.MetadataDb, "UPDATE DataWarehouse SET AuthenticationType = 0");
            Default.SetDataWarehouse("1");
            Default.ConstructorDwStringConnection();
            Assert.Equal($"Data Source={TestDatabase.Server};Initial Catalog = {TestDatabase.WarehouseDb};Integrated Security=SSPI;Persist Security Info=False;", Default.vDataWarehouse_StringConnect);
        }

        [Fact]
        public void ParameterFileRoundTripsEncrypted()
        {
            var cad = new RENBELIXCommonApplicationData(Default.Companyfolder, Default.Applicationfolder, true);
            // SaveParameters saves the settings too: the test host's own user.config folder goes afterwards.
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Snapshot of the existing folders, taken so that only folders made during the test
            // are deleted at the end.
            var folders = Directory.GetDirectories(local);
            MachineFilesAttribute.OnNewInstall(() =>
            {
                Default.savepSelect_Entity_Entity_Key = "7";
                Default.savepSelect_Entity_Name_Entity = "Acme Ltd";
                Default.savepvUser_UserName = TestDatabase.UserName;
                Default.savepvUser_UserPassword = "pw-enc";
                Default.savepvUser_UserToken = "TOKEN-9";
                Default.savepiRefresh_Type = 2;
                Default.PathDirectoryWork = "/tmp/evvero-work/";
                Assert.True(RENBELIXParameters.SaveParameters());
                string stored = File.ReadAllText(Path.Combine(cad.ApplicationFolderPath, Default.fileConf));
                // The stored text must not hold the user name as it was typed.
                Assert.DoesNotContain(TestDatabase.UserName, stored);

                // Every value is overwritten before the read, so the tuple assert proves that
                // GetProgramDataParams restored them from the file.
                Default.savepSelect_Entity_Entity_Key = Default.savepSelect_Entity_Name_Entity = Default.PathDirectoryWork = "";
                Default.savepvUser_UserName = "someone@else";
                Default.savepvUser_UserPassword = Default.savepvUser_UserToken = "";
                Default.savepiRefresh_Type = 0;
                RENBELIXParameters.GetProgramDataParams(cad);
                Assert.Equal(("7", "Acme Ltd", TestDatabase.UserName, "pw-enc", "TOKEN-9", 2, "/tmp/evvero-work/"),
                    (Default.savepSelect_Entity_Entity_Key, Default.savepSelect_Entity_Name_Entity, Default.savepvUser_UserName,
                     Default.savepvUser_UserPassword, Default.savepvUser_UserToken, Default.savepiRefresh_Type, Default.PathDirectoryWork));
            });
            // Only new folders that hold an EvveRo.Tests_* subfolder are removed, and the rest of
            // LocalApplicationData is left as it was.
            foreach (string d in Directory.GetDirectories(local).Except(folders).Where(d => Directory.GetDirectories(d, "EvveRo.Tests_*").Any()))
                Directory.Delete(d, true);
        }

        [Fact]
        public void SavedLoginIsRecovered()
        {
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + Default.Companyfolder;
            MachineFilesAttribute.OnNewInstall(() =>
            {
                RENBELIXInitialFile.StoreLoginInfo(new LoginModel { Login = TestDatabase.UserName, Password = TestDatabase.UserPassword, Token = "TOKEN-1" });
                // The password must not be readable in the login file under the company folder,
                // yet the recovered model must still match all three stored values.
                Assert.DoesNotContain(TestDatabase.UserPassword, File.ReadAllText(Path.Combine(dir, "DsUser2023.ds")));
                LoginModel back = RENBELIXInitialFile.RecoverLoginInfo();
                Assert.Equal((TestDatabase.UserName, TestDatabase.UserPassword, "TOKEN-1"), (back.Login, back.Password, back.Token));
            });
        }
    }
}
