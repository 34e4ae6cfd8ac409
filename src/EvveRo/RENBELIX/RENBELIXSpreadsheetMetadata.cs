/*
 * Builds the table dictionary of Excel and Access sources. GetCsvExcelMetaData lists sheets or
 * tables through GetCsvExcelTablesMetaData when needed. Then, for each chosen table, it either
 * reads Access column types from the OleDb schema or samples up to 200 rows with ReadExcel and
 * types them with FieldsFromData, and it ends with BuildSelectCommandLine. AddTable, BuildTable
 * and FieldsFromData are also used by the text-file reader. Progress text goes to
 * Default.DSTskTitleInf and DSTskEvTbLine, and errors go to Default.ComandResult with a "||"
 * marker that makes later calls return at once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Linq;
using EvveRo.RENBELIX.Model;
using ExcelDataReader;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// Dictionary of Excel workbooks (read with ExcelDataReader; every sheet is a table named
    /// "Sheet$" as the ACE driver names it) and of Access databases (through OleDb and the ACE
    /// engine, which only exists on Windows).
    /// </summary>
    class RENBELIXSpreadsheetMetadata : BaseMetaData
    {
        /// <summary>
        /// A root whose PK is not in dicDataSource counts as Excel. The Excel branch then fails on
        /// the dictionary lookup and ends in the catch.
        /// </summary>
        static bool IsAccess(GenericRoot root) => Default.dicDataSource.ContainsKey(root.PK) && Default.dicDataSource[root.PK].vDataSource_TypeID == (int)DataSource_Type.ACCESS;

        /// <summary>Lists the sheets (or Access tables and views) as tables without fields.</summary>
        internal static GenericRoot GetCsvExcelTablesMetaData(GenericRoot root)
        {
            try
            {
                if (Default.ComandResult.Contains("||")) return root;
                IEnumerable<string> names;
                if (IsAccess(root))
                    using (var conn = new OleDbConnection(root.ConnString))
                    {
                        conn.Open();
                        // Only TABLE and VIEW rows are kept, so other schema rows such as system
                        // tables are not listed.
                        names = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null).Rows.Cast<DataRow>()
                            .Where(r => r["TABLE_TYPE"].ToString() == "TABLE" || r["TABLE_TYPE"].ToString() == "VIEW").Select(r => r["TABLE_NAME"].ToString()).ToList();
                    }
                else
                    names = ExcelSheets(Default.dicDataSource[root.PK].vDataSource_ExcelFilePath);
                foreach (string name in names)
                    AddTable(root, name);
            }
            catch (Exception exc)
            {
                Default.ComandResult = string.Format("||[DS ERROR: File 0404,{0}] There was an error reading the data source (<Alias>). - {1}", DSToolkit.LineNumber(), exc.Message);
                Default.DSUtilLog(Default.ComandResult, Default.GetExceptionInformation(exc).ToString(), Default.gAppCnstETLProdNam, 1);
            }
            return root;
        }

        /// <summary>Reads the fields of the sheet/table _tableName, or of every one when it is empty.</summary>
        internal static GenericRoot GetCsvExcelMetaData(GenericRoot root, string _tableName)
        {
            try
            {
                if (Default.ComandResult.Contains("||")) return root;
                _tableName = (_tableName ?? "").Replace("[", "").Replace("]", "");
                // Lists the sheets or tables again when none are listed yet or the requested one
                // is unknown; bracketed names were already stripped.
                if (root.tables.Count == 0 || (_tableName != "" && !root.tables.ContainsKey(_tableName)))
                    root = GetCsvExcelTablesMetaData(root);
                // A dotted name that is still unknown keeps only its part after the last dot.
                if (_tableName.Contains(".") && !root.tables.ContainsKey(_tableName))
                    _tableName = _tableName.Substring(_tableName.LastIndexOf('.') + 1);
                foreach (var item in root.tables.ToList())
                {
                    if (_tableName != "" && !item.Key.Equals(_tableName, StringComparison.OrdinalIgnoreCase)) continue;
                    DsTable table = item.Value;
                    ShowTable(table);
                    // Access columns take their declared types. Excel types are guessed from the
                    // first 200 data rows of the sheet, using the source's header flag.
                    table.fields = IsAccess(root) ? AccessFields(root.ConnString, table.name)
                        : FieldsFromData(ReadExcel(Default.dicDataSource[root.PK].vDataSource_ExcelFilePath, Default.dicDataSource[root.PK].vDataSource_FileHeader == 1, table.name, 200));
                    root = BuildSelectCommandLine(root, item.Key);
                    // Cancellation returns the tables read so far without recording an error.
                    try { Default.cancelToken.Token.ThrowIfCancellationRequested(); } catch (Exception) { return root; }
                }
                Default.DSTskEvTbLine = string.Empty;
            }
            catch (Exception exc)
            {
                Default.ComandResult = string.Format("||[DS ERROR: File 0404,{0}] There was an error reading the data source (<Alias>). - {1}", DSToolkit.LineNumber(), exc.Message);
                Default.DSUtilLog(Default.ComandResult, Default.GetExceptionInformation(exc).ToString(), Default.gAppCnstETLProdNam, 1);
            }
            return root;
        }

        internal static void AddTable(GenericRoot root, string name)
        {
            // The table starts with an empty schema and no fields until GetCsvExcelMetaData fills
            // them; showName brackets the name, so Sheet1$ shows as [Sheet1$].
            var table = new DsTable { name = name, schema = "", fields = new List<DsField>() };
            table.showName = "[" + name + "]";
            InsertTableInRoot(root, table);
            ShowTable(table);
        }

        static void ShowTable(DsTable table)
        {
            // Progress text changes only when the table changes, so repeated calls for one table
            // leave the line as it is.
            if (Default.DSTskTitleInf != table.showName)
            {
                Default.DSTskTitleInf = table.showName;
                Default.DSTskEvTbLine = "Reading information from table " + Default.DSTskTitleInf + " structures...";
            }
        }

        static IExcelDataReader OpenExcel(string path, out Stream stream)
        {
            // FileShare.ReadWrite lets the workbook be read while another program holds it open
            // for writing.
            stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return ExcelReaderFactory.CreateReader(stream);
        }

        static List<string> ExcelSheets(string path)
        {
            var names = new List<string>();
            // The reader starts on the first sheet, and NextResult moves to the next one and
            // returns false after the last.
            using (var reader = OpenExcel(path, out Stream stream))
            using (stream)
                do { names.Add(reader.Name + "$"); } while (reader.NextResult());
            return names;
        }

        /// <summary>
        /// Rows of one sheet ("Sheet" or "Sheet$") as a table of objects, at most maxRows rows
        /// (0 reads all). Columns come from the header row, or are F1..Fn without a header.
        /// </summary>
        internal static DataTable ReadExcel(string path, bool header, string sheet, int maxRows)
        {
            // Strips quotes and the trailing '$', so "'Sales$'" becomes Sales, which is how
            // reader.Name gives the sheet.
            string wanted = sheet.Trim().Trim('\'').TrimEnd('$');
            using (var reader = OpenExcel(path, out Stream stream))
            using (stream)
            {
                do
                {
                    // In a do-while, continue jumps to the condition, so sheets that do not match
                    // are skipped through NextResult.
                    if (!reader.Name.Equals(wanted, StringComparison.OrdinalIgnoreCase)) continue;
                    var rows = new List<object[]>();
                    // Keeps maxRows + 1 rows, the header plus maxRows data rows; maxRows of 0 or
                    // less reads every row.
                    while (reader.Read() && (maxRows <= 0 || rows.Count < maxRows + 1))
                    {
                        var values = new object[reader.FieldCount];
                        for (int i = 0; i < values.Length; i++) values[i] = reader.GetValue(i);
                        rows.Add(values);
                    }
                    return BuildTable(rows, header);
                } while (reader.NextResult());
            }
            // Reached only when no sheet name matches.
            throw new Exception("The sheet " + sheet + " was not found in " + path);
        }

        /// <summary>Turns raw rows into a DataTable; blank trailing columns and fully blank rows are dropped.</summary>
        internal static DataTable BuildTable(List<object[]> rows, bool header)
        {
            var dt = new DataTable();
            bool Blank(object v) => v == null || v == DBNull.Value || v.ToString().Trim() == "";
            // The width is the longest row after its trailing blank cells are dropped, so rows [a,
            // b, ""] and [c] give width 2.
            int width = rows.Count == 0 ? 0 : rows.Max(r => { int w = r.Length; while (w > 0 && Blank(r[w - 1])) w--; return w; });
            for (int i = 0; i < width; i++)
            {
                // A blank or missing header cell becomes F plus its position, so the third column
                // becomes F3.
                string name = header && rows.Count > 0 && i < rows[0].Length && !Blank(rows[0][i]) ? Default.DSValidColumn(rows[0][i].ToString().Replace("\n", " ").Trim()) : "F" + (i + 1);
                // A name that is already used, such as a second "Amount", is replaced by F plus
                // its position.
                dt.Columns.Add(dt.Columns.Contains(name) ? "F" + (i + 1) : name, typeof(object));
            }
            // Skips the header row and any row that is blank within the width. Blank cells in kept
            // rows become DBNull, so FieldsFromData ignores them.
            foreach (var r in rows.Skip(header ? 1 : 0).Where(r => r.Take(width).Any(v => !Blank(v))))
                dt.Rows.Add(Enumerable.Range(0, width).Select(i => i < r.Length && !Blank(r[i]) ? r[i] : DBNull.Value).ToArray());
            return dt;
        }

        /// <summary>
        /// Fields of a read table, typed from its values: all dates datetime, all booleans bit,
        /// all whole numbers int/bigint, other numbers float, anything else varchar(max).
        /// </summary>
        internal static List<DsField> FieldsFromData(DataTable dt)
        {
            var fields = new List<DsField>();
            var inv = CultureInfo.InvariantCulture;
            foreach (DataColumn c in dt.Columns)
            {
                // Only non-null values decide the type, so an all-blank column stays varchar(max).
                var values = dt.Rows.Cast<DataRow>().Select(r => r[c]).Where(v => v != DBNull.Value).ToList();
                string type = "varchar(max)";
                // Checks run in order: date, bool, whole number, then any number. Values 1 and 2.5
                // fail the whole-number test and become float. Values 3 and 5000000000 become
                // bigint, since the second exceeds the int range.
                if (values.Count > 0)
                {
                    // Strings that parse as numbers are kept out of datetime, so a column of "12"
                    // values is not typed as dates; parsing uses the invariant culture.
                    if (values.All(v => v is DateTime || (v is string s && !decimal.TryParse(s, NumberStyles.Float, inv, out _) && DateTime.TryParse(s, inv, DateTimeStyles.None, out _))))
                        type = "datetime";
                    else if (values.All(v => v is bool))
                        type = "bit";
                    else if (values.All(v => decimal.TryParse(Convert.ToString(v, inv), NumberStyles.Float, inv, out decimal d) && d == Math.Truncate(d)))
                        type = values.All(v => long.TryParse(Convert.ToString(v, inv), NumberStyles.Integer, inv, out long l) && l >= int.MinValue && l <= int.MaxValue) ? "int" : "bigint";
                    else if (values.All(v => !(v is bool) && decimal.TryParse(Convert.ToString(v, inv), NumberStyles.Float, inv, out _)))
                        type = "float";
                }
                // Size -1 marks varchar(max), and every other type gets 0.
                fields.Add(new DsField { name = c.ColumnName, type = type, sourceType = type, size = type.Contains("(") ? "-1" : "0", precision = "0", scale = "0", isNull = true });
            }
            return fields;
        }

        /// <summary>Columns of an Access table with their warehouse types and primary key order.</summary>
        static List<DsField> AccessFields(string connString, string tableName)
        {
            var fields = new List<DsField>();
            using (var conn = new OleDbConnection(connString))
            {
                conn.Open();
                // Key columns are ordered by ORDINAL, so PkOrder follows the key's own column
                // order.
                var keys = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Primary_Keys, new object[] { null, null, tableName }).Rows.Cast<DataRow>()
                    .OrderBy(r => Convert.ToInt32(r["ORDINAL"])).Select(r => r["COLUMN_NAME"].ToString()).ToList();
                foreach (DataRow r in conn.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, tableName, null }).Rows.Cast<DataRow>().OrderBy(r => Convert.ToInt32(r["ORDINAL_POSITION"])))
                {
                    // TryParse leaves 0 when the schema value is DBNull, because that converts to
                    // an empty string.
                    int.TryParse(r["CHARACTER_MAXIMUM_LENGTH"].ToString(), out int len);
                    int.TryParse(r["NUMERIC_PRECISION"].ToString(), out int prec);
                    int.TryParse(r["NUMERIC_SCALE"].ToString(), out int scale);
                    var oleType = (OleDbType)Convert.ToInt32(r["DATA_TYPE"]);
                    string type;
                    switch (oleType)
                    {
                        case OleDbType.Integer: type = "int"; break;
                        case OleDbType.SmallInt: type = "smallint"; break;
                        case OleDbType.UnsignedTinyInt: case OleDbType.TinyInt: type = "tinyint"; break;
                        case OleDbType.BigInt: type = "bigint"; break;
                        case OleDbType.Boolean: type = "bit"; break;
                        case OleDbType.Currency: type = "money"; break;
                        case OleDbType.Double: type = "float"; break;
                        case OleDbType.Single: type = "real"; break;
                        // A precision of 0 falls back to 18, so a decimal with scale 2 and no
                        // precision becomes decimal(18,2).
                        case OleDbType.Decimal: case OleDbType.Numeric: type = "decimal(" + (prec > 0 ? prec : 18) + "," + scale + ")"; break;
                        case OleDbType.Date: case OleDbType.DBDate: case OleDbType.DBTimeStamp: type = "datetime"; break;
                        case OleDbType.Guid: type = "uniqueidentifier"; break;
                        case OleDbType.Binary: case OleDbType.VarBinary: case OleDbType.LongVarBinary: type = "varbinary(max)"; break;
                        // Text and any other type become nvarchar of their length up to 4000, or
                        // nvarchar(max) beyond that or without a length; length 255 gives
                        // nvarchar(255).
                        default: type = len > 0 && len <= 4000 ? "nvarchar(" + len + ")" : "nvarchar(max)"; break;
                    }
                    string name = r["COLUMN_NAME"].ToString();
                    // IndexOf plus one gives a 1-based key position, and 0 means the column is not
                    // in the key.
                    int pk = keys.IndexOf(name) + 1;
                    // The key lookup uses the raw Access column name, while the stored name goes
                    // through DSValidColumn.
                    fields.Add(new DsField { name = Default.DSValidColumn(name), type = type, sourceType = oleType.ToString().ToLower(), size = len > 0 ? len.ToString() : "0", precision = prec.ToString(), scale = scale.ToString(), isPk = pk > 0, PkOrder = pk, isNull = true });
                }
            }
            return fields;
        }
    }
}
