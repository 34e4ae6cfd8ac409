/*
 * Checks the static rules of RENBELIXMapping and the file catalogue of DSControlMetaData against
 * hand-traced inputs. It covers statement normalising, select-list column naming, the delta column
 * picked by load type, source-to-warehouse type mapping, Oracle provider types, and the tables and
 * typed fields read from a CSV folder or a workbook. Several calls read the static
 * Default.dicDataSource, so a test registers its source under its own key (901 or 902) before the
 * call and removes it after. The workbook is built on the spot by Zip and Row.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.Model;
using Xunit;

namespace EvveRo.Tests
{
    /// <summary>The mapping rules every design and load rests on (RENBELIXMapping) and the CSV/Excel catalogues.</summary>
    public class MappingTests
    {
        [Theory]
        [InlineData("select a,\r\n\tb -- note\r\n from [Order Lines] o where o.x = 'from here';", "SELECT a, b FROM [Order Lines] o WHERE o.x = 'from here'")]
        [InlineData("/* head */ Select Top 10 * From t order by id", "SELECT TOP 10 * FROM t ORDER BY id")]
        [InlineData("Orders?$select=Id,From&$top=5", "Orders?$select=Id,From&$top=5")]
        public void LightStatementIsOneLineWithUpperClauses(string sql, string light)
        {
            Assert.Equal(light, RENBELIXMapping.Light_Statement(sql));
        }

        [Fact]
        public void ColumnListComesFromTheSelectList()
        {
            var stm = new DSStatement();
            stm.vStamentColumnsList.Add(new DSStatementColumns { SourceColumnName = "Total", TargetType = "bigint" });
            // Each name comes from one rule: the alias after AS, a bare alias after an expression
            // (SUM(o.Qty) Total), the prefix form Flag = CASE, a quoted or bracketed alias, or
            // else the part after the qualifier (o.[Order ID] gives Order ID). DISTINCT TOP 5 is
            // skipped, and the comma inside CONVERT(...) does not split the list.
            RENBELIXMapping.BuildColumnList(RENBELIXMapping.Light_Statement(
                "SELECT DISTINCT TOP 5 o.[Order ID], c.Name AS Customer, SUM(o.Qty) Total,\r\n Flag = CASE WHEN o.a > 1 THEN 1 ELSE 0 END,\r\n" +
                " CONVERT(varchar(10), o.[Date], 126) AS [Day], o.City AS 'Ship City', o.Zip [Ship Zip] FROM Orders o JOIN Customers c ON c.Id = o.CustId"), stm);
            Assert.Equal("[Order ID],[Customer],[Total],[Flag],[Day],[Ship City],[Ship Zip]", stm.Work_CtrlColumnSList);
            Assert.Equal(new[] { "Order ID", "Customer", "Total", "Flag", "Day", "Ship City", "Ship Zip" }, stm.Work_CtrlColumnName);
            Assert.Equal(new[] { "C", "C", "I", "C", "C", "C", "C" }, stm.Work_CtrlColumnType);

            // A star in the select list (o.*) leaves nothing to name, so the list comes back
            // empty.
            Assert.Equal("", RENBELIXMapping.GetColumnList_byStatement("SELECT o.*, c.Name FROM Orders o", stm));
        }

        /// <summary>
        /// The load type picks the delta column: type 2 the replace filter ([Changed], datetime), 3
        /// the upsert one ([Id], int), 1 the active one ([Code], nvarchar(10)). LoadCondition then
        /// shapes the last value by type: a datetime becomes an ISO 126 CONVERT, an integer stays
        /// bare, and text is quoted with its apostrophe doubled, so O'B gives 'O''B'.
        /// </summary>
        [Theory]
        [InlineData("2", "2024-01-02 03:04:05", "[Changed]", "19", ">= CONVERT(DATETIME,'2024-01-02T03:04:05',126)")]
        [InlineData("3", "41", "[Id]", "50", ">= 41")]
        [InlineData("1", "O'B", "[Code]", "10", ">= 'O''B'")]
        public void LoadConditionFollowsTheDeltaColumnOfTheLoadType(string loadType, string lastValue, string column, string charLength, string condition)
        {
            var stm = new DSStatement
            {
                vStatement_LoadType = loadType, vStatement_ReplaceFilterColumns = "[Changed]", vStatement_UpsertFilterColumns = "Id", vStatement_ActiveFilterColumns = "Code"
            };
            foreach (var (name, type) in new[] { ("Id", "int"), ("Code", "nvarchar(10)"), ("Changed", "datetime") })
                stm.vStamentColumnsList.Add(new DSStatementColumns { SourceColumnName = name, TargetColumnName = name, SourceType = type, TargetType = type });
            // GetDeltaControl leaves its results in static Default fields (column, length, MAX
            // expression, type), read by the next two lines.
            RENBELIXMapping.GetDeltaControl(stm);
            Assert.Equal((column, charLength, "Max(" + column + ")"), (Default.DSCNTGetTgtCLNm, Default.DSCNTGetTgtCLen, Default.DSCNTGetTgtFUNC));
            Assert.Equal(condition, RENBELIXMapping.LoadCondition(Default.DSCNTGetTgtType.ToUpper(), lastValue));
        }

        /// <summary>
        /// For an MSSQL source an nvarchar byte size is halved (100 gives nvarchar(50)), size -1
        /// becomes (max), decimal keeps precision and scale, int, date, bit and datetime2 carry no
        /// size, and timestamp maps to varchar(23). Each case also pins the format letter of the
        /// warehouse type and whether GetTypeWithoutSize and GetTypeWithPrecision accept the source
        /// type.
        /// </summary>
        [Theory]
        [InlineData("NVARCHAR", 100, 0, 0, "nvarchar(50)", "C", false, false)]
        [InlineData("varchar", -1, 0, 0, "varchar(max)", "C", false, false)]
        [InlineData("decimal", 9, 18, 2, "decimal(18,2)", "N", false, true)]
        [InlineData("int", 4, 10, 0, "int", "I", true, false)]
        [InlineData("datetime2", 8, 27, 7, "datetime2", "T", false, false)]
        [InlineData("date", 3, 10, 0, "date", "D", true, false)]
        [InlineData("bit", 1, 1, 0, "bit", "L", true, false)]
        [InlineData("timestamp", 8, 0, 0, "varchar(23)", "C", true, false)]
        public void SourceTypesMapToWarehouseTypes(string type, int size, int precision, int scale, string dwType, string format, bool sizeless, bool withPrecision)
        {
            // MappingColumns reaches the source kind through the statement's data source key, so
            // the source must be in the static dictionary during the call.
            Default.dicDataSource[901] = new DSDatasource { vDataSource_Key = 901, vDataSource_TypeID = (int)DataSource_Type.MSSQL };
            var stm = new DSStatement { vStatement_DataSource_Key = 901 };
            RENBELIXMapping.MappingColumns(ref stm, 1, "[Col]", type, type, size, precision, scale, false, 0);
            Default.dicDataSource.Remove(901);
            var col = stm.vStamentColumnsList.Single();
            Assert.Equal((dwType, format), (col.TargetType, col.SourceTypeMirrored));
            Assert.Equal("[Col] " + dwType + " NULL", stm.Work_LoadFinalStructureinDW);
            Assert.Equal((format, sizeless, withPrecision), (RENBELIXMapping.GetBasicFormat(dwType.ToUpper()), RENBELIXMapping.GetTypeWithoutSize(type), RENBELIXMapping.GetTypeWithPrecision(type)));
        }

        /// <summary>
        /// SetOracleTypeToDW takes a lowercased OracleDbType name and size, precision and scale by
        /// reference; isDefault stays false for both names mapped here.
        /// </summary>
        [Theory]
        [InlineData("LongRaw", "image")]
        [InlineData("Int16", "int")]
        public void OracleProviderTypesMapToWarehouseTypes(string providerType, string dwType)
        {
            // The Oracle load passes the lowercased name of the column's OracleDbType.
            string size = "5", precision = "5", scale = "0";
            Assert.Equal(dwType, RENBELIXOracleLoad.SetOracleTypeToDW(ref size, ref precision, ref scale, out bool isDefault, providerType.ToLower()));
            Assert.False(isDefault);
        }

        /// <summary>
        /// Each (entry, xml) pair becomes a zip entry in UTF-8 without a byte order mark, behind an
        /// XML declaration. Disposing each writer closes its entry and disposing the archive
        /// completes the file, so the package can be read only once this returns.
        /// </summary>
        static void Zip(string path, params (string, string)[] parts)
        {
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
                foreach (var (name, xml) in parts)
                    using (var w = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
                        w.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + xml);
        }

        /// <summary>
        /// Cell references run from column A by position, strings become inline strings so no
        /// shared-strings part is needed, and other values are plain values: Row(1, "Id", 5) gives
        /// &lt;row r="1"&gt;&lt;c r="A1"
        /// t="inlineStr"&gt;&lt;is&gt;&lt;t&gt;Id&lt;/t&gt;&lt;/is&gt;&lt;/c&gt;&lt;c
        /// r="B1"&gt;&lt;v&gt;5&lt;/v&gt;&lt;/c&gt;&lt;/row&gt;.
        /// </summary>
        static string Row(int r, params object[] cells) => $"<row r=\"{r}\">" + string.Concat(cells.Select((v, i) =>
            $"<c r=\"{(char)('A' + i)}{r}\"" + (v is string s ? $" t=\"inlineStr\"><is><t>{s}</t></is></c>" : $"><v>{v}</v></c>"))) + "</row>";

        /// <summary>
        /// The same three columns as a semicolon CSV and as a one-sheet workbook must each give one
        /// table: the file name with its dot as # (people.csv gives people#csv), or the sheet name
        /// followed by $. Id is typed int, Name varchar(max) and Amount float.
        /// </summary>
        [Theory]
        [InlineData(DataSource_Type.CSV, "people#csv")]
        [InlineData(DataSource_Type.EXCEL, "People$")]
        public void FileCatalogueListsTypedColumns(DataSource_Type type, string table)
        {
            TestDatabase.Reset();
            string dir = Path.Combine(TestDatabase.WorkFolder, "files");
            Directory.CreateDirectory(dir);
            var dsd = new DSDatasource { vDataSource_Key = 902, vDataSource_TypeID = (int)type, vDataSource_Name = "Files", vDataSource_Schema = "", vDataSource_Username = "" };
            if (type == DataSource_Type.CSV)
            {
                // The quoted field holds the delimiter, so it must stay one value for the table to
                // keep three columns.
                File.WriteAllText(Path.Combine(dir, "people.csv"), "Id;Name;Amount\r\n1;Ann;2.5\r\n2;\"Bob; Jr\";3\r\n");
                // A file that is not a CSV; the catalogue must not list it.
                File.WriteAllText(Path.Combine(dir, "notes.md"), "not a table");
                (dsd.vDataSource_CsvFilePath, dsd.vDataSource_CsvFileHeader, dsd.vDataSource_CsvFileDelimiter) = (dir, 1, ";");
            }
            else
            {
                const string ns = " xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"", rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
                (dsd.vDataSource_ExcelFilePath, dsd.vDataSource_FileHeader) = (Path.Combine(dir, "book.xlsx"), 1);
                // Content types, the package relationship to the workbook, the workbook naming the
                // sheet People under rId1, the relationship from rId1 to sheet1, and the sheet
                // with a header and two rows.
                Zip(dsd.vDataSource_ExcelFilePath,
                    ("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
                        "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>"),
                    ("_rels/.rels", $"<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"{rel}/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>"),
                    ("xl/workbook.xml", $"<workbook{ns} xmlns:r=\"{rel}\"><sheets><sheet name=\"People\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>"),
                    ("xl/_rels/workbook.xml.rels", $"<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"{rel}/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>"),
                    ("xl/worksheets/sheet1.xml", $"<worksheet{ns}><sheetData>{Row(1, "Id", "Name", "Amount")}{Row(2, 1, "Ann", 2.5)}{Row(3, 2, "Bob; Jr", 3)}</sheetData></worksheet>"));
            }
            Default.dicDataSource[902] = dsd;
            Default.ComandResult = "";
            string processing = "";
            GenericRoot root = DSControlMetaData.MountGenericRoot(ref processing, dsd, false, "");
            Default.dicDataSource.Remove(902);

            Assert.Equal(new[] { table }, root.tables.Keys);
            var fields = root.tables[table].fields;
            Assert.Equal(new[] { "Id|int", "Name|varchar(max)", "Amount|float" }, fields.Select(f => f.name + "|" + f.type));
            Assert.Equal("SELECT [Id],[Name],[Amount] FROM [" + table + "]", root.tables[table].statement);
        }
    }
}
