using System;
using System.Linq;
using System.Reflection;
using EvveRo.RENBELIX.Model;
using Xunit;

namespace EvveRo.Tests
{
    public class LoadTests
    {
        static object Call(object target, string name, params object[] args) =>
            (target as Type ?? target.GetType()).GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .Invoke(target is Type ? null : target, args);
        static void Set(object form, string control, string text) =>
            ((System.Windows.Forms.Control)form.GetType().GetField(control, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).Text = text;

        /// <summary>A SQL Server source (database SrcDb, table dbo.Orders) saved through CTDataSSQL as the Add source menu opens it.</summary>
        static int DefineSource(string srcDb)
        {
            TestDatabase.Execute(srcDb, @"CREATE TABLE dbo.Orders(OrderID int NOT NULL PRIMARY KEY, Customer nvarchar(50), Amount decimal(10,2), UpdatedAt datetime);
                INSERT INTO dbo.Orders VALUES (1, N'Ann', 10.50, '2026-01-01'), (2, N'Bob', 20.00, '2026-01-02'), (3, N'Cy', 30.25, '2026-01-03');");
            var ds = new DSDatasource { vDataSource_TypeID = 0, vDataSource_ORead = 2000, vDataSource_OPause = 2000, vDataSource_FileHeader = 1, vDataSource_CsvFileHeader = 1, vDataSource_DelimiterTableName = 1, vDataSource_DelimiterColumnName = 1 };
            foreach (var p in typeof(DSDatasource).GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite && p.GetValue(ds) == null))
                p.SetValue(ds, string.Empty);
            ds.vDataSource_DelimiterLeftChar = "["; ds.vDataSource_DelimiterRightChar = "]";
            Default.dicDataSource[0] = ds;
            var before = Default.dicDataSource.Keys.ToList();
            using (var form = new CTDataSSQL(0))
            {
                Call(form, "DataS_Load", form, EventArgs.Empty);
                Set(form, "tDNS", "Shop"); Set(form, "tServerName", TestDatabase.Server);
                Set(form, "Username", TestDatabase.SqlUser); Set(form, "Password", TestDatabase.SqlPassword);
                ((System.Windows.Forms.ComboBox)typeof(CTDataSSQL).GetField("Autentication", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).SelectedIndex = 1;
                Set(form, "cDBName", srcDb);
                Call(form, "bSave_Click", form, EventArgs.Empty);
            }
            Default.dicDataSource.Remove(0);
            return Default.dicDataSource.Keys.Except(before).Single();
        }

        [Fact]
        public void SqlServerSourceLoadsIntoTheWarehouse()
        {
            TestDatabase.Reset();
            string srcDb = "src_" + TestDatabase.MetadataDb.Substring(3);
            int dsKey = DefineSource(srcDb);
            Assert.Equal(0, Convert.ToInt32(TestDatabase.Scalar(TestDatabase.MetadataDb, "SELECT TypeID FROM DataSource WHERE DataSource_Key = " + dsKey)));

            Default.ComandResult = string.Empty;
            DSDatasource.MappingDatasource(false, dsKey, "", true).Wait();
            Assert.Equal("", Default.ComandResult);
            string tableKey = Default.metadataObj[dsKey].tables.Keys.Single(k => k.EndsWith("Orders", StringComparison.OrdinalIgnoreCase));
            DSDatasource.MappingDatasource(true, dsKey, tableKey, false).Wait();
            Assert.Equal("", Default.ComandResult);
            Assert.Contains("Orders", (string)TestDatabase.Scalar(TestDatabase.MetadataDb, "SELECT MetadataDictionary FROM DataSource WHERE DataSource_Key = " + dsKey));
            Assert.Equal(4, Default.metadataObj[dsKey].tables[tableKey].fields.Count);
        }
    }
}
