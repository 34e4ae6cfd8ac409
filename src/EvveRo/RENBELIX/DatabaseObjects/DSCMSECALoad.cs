/*
 * Loads Access, text and Excel rows into the warehouse table Default.DSCNTOutTgtName.
 * MountControls, if called first, rewrites the source command and parks the delta column, last
 * value and kind in static fields tagged with the statement ID; the next ExecuteBulkCopy takes and
 * clears them. Access rows come through the rewritten SQL, while file rows are read whole and cut
 * in memory by FilterRows. Each kept row is converted into the destination's column types and
 * written in one SqlBulkCopy.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using EvveRo.RENBELIX.Model;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    /// <summary>
    /// Loads Excel (EXCEL), text (CSV) and Access (ACCESS) sources into the warehouse temporary
    /// table. Excel and text files are read by RENBELIXSpreadsheetMetadata / RENBELIXCsvTextMetadata;
    /// Access runs the statement through OleDb and the ACE engine (Windows only).
    /// </summary>
    public static class DSCMSECALoad
    {
        /// <summary>
        /// These fields are shared between one MountControls call and the next ExecuteBulkCopy; a
        /// second MountControls before that overwrites the first.
        /// </summary>
        static string DeltaColumn = string.Empty, DeltaValue = string.Empty, DeltaKind = string.Empty;
        static int DeltaStatement = -1;

        /// <summary>
        /// Adds the incremental condition "delta column &gt;= last loaded value" to
        /// Default.DSCNTGetDSStCMD (Access SQL: dates as #...#), ordered by that column, and keeps
        /// the same condition for the file sources, which are filtered while read.
        /// </summary>
        public static void MountControls(ref DSStatement stmCurr)
        {
            string srcType = Default.DSCNTGetSrcType.ToUpper();
            // The kind is chosen by substrings of the source type, with DATE and TIME tested
            // before the numeric words: datetime2 gives D, bigint or money gives N, and nvarchar
            // gives C.
            DeltaKind = srcType.Contains("DATE") || srcType.Contains("TIME") ? "D"
                      : srcType.Contains("BIT") || srcType.Contains("FLOAT") || srcType.Contains("MONEY") || srcType.Contains("DECIMAL") || srcType.Contains("NUMERIC") || srcType.Contains("INT") || srcType.Contains("REAL") || srcType.Contains("DOUBLE") ? "N" : "C";
            // With no last value, the mark becomes the lowest of its kind (a fixed early date, 0,
            // or an empty string, which every text sorts at or after) and is written back to
            // Default.DSinfo_DTCNT.
            if (string.IsNullOrEmpty(Default.DSinfo_DTCNT))
                Default.DSinfo_DTCNT = DeltaKind == "D" ? "1900-01-01" : DeltaKind == "N" ? "0" : string.Empty;
            DeltaColumn = stmCurr.Work_DeltaColumnCntrl;
            DeltaStatement = stmCurr.vStatement_ID;
            DeltaValue = Default.DSinfo_DTCNT;
            // Literals follow Access SQL: a date mark has every T turned into a space and is
            // wrapped in #, a number goes in bare, and text is quoted with its quotes doubled, so
            // a'b becomes 'a''b'.
            string value = DeltaKind == "D" ? "#" + Default.DSinfo_DTCNT.Replace("T", " ") + "#" : DeltaKind == "N" ? Default.DSinfo_DTCNT : "'" + Default.DSinfo_DTCNT.Replace("'", "''") + "'";
            // The column appears only as the token [<@CTLS_LSDT@>], while the real name stays in
            // DeltaColumn for the file filter. Because the test is >=, rows equal to the mark are
            // kept.
            Default.DSCNTGetDSStCMD = "SELECT * FROM (" + Default.DSCNTGetDSStCMD + ") AS DSRESULT WHERE [<@CTLS_LSDT@>] >= " + value + " ORDER BY [<@CTLS_LSDT@>]";
        }

        /// <summary>
        /// Reads the source rows of the statement and writes them with SqlBulkCopy into
        /// Default.DSCNTOutTgtName. DSBulkCopyConfirm ends 1 when the rows are loaded and -1 after a
        /// warehouse connection failure or cancellation; errors are appended to Default.ComandResult.
        /// </summary>
        public static void ExecuteBulkCopy(ref DSStatement stmCurr, string LocalComandResult, string LoadName, ref int DSBulkCopyConfirm)
        {
            // This lookup lies outside the try, so a missing source key reaches the caller as an
            // exception instead of being written to Default.ComandResult.
            DSDatasource dsd = Default.dicDataSource[stmCurr.vStatement_DataSource_Key];
            // The pending delta is read and cleared before any work, so it never carries into a
            // later call. A delta tagged with another statement ID is ignored.
            string deltaColumn = DeltaStatement == stmCurr.vStatement_ID ? DeltaColumn : string.Empty, deltaValue = DeltaValue, deltaKind = DeltaKind;
            DeltaColumn = DeltaValue = DeltaKind = string.Empty;
            DeltaStatement = -1;
            try
            {
                using (SqlConnection dstSqlConn = new SqlConnection(Default.sDataWarehouse_StringConnect))
                {
                    try
                    {
                        dstSqlConn.Open();
                        if (dsd.vDataSource_Status != DataSourceStatus.Connected) dsd.vDataSource_Status = DataSourceStatus.Connected;
                    }
                    catch (Exception ex)
                    {
                        LocalComandResult += "[DS ERROR : 0307.7407] " + Default.DSinfo_TableName + " - " + ex.Message + "\r\n\r\n" + Default.DSCNTMkTgSQLCMD + "\r\n";
                        Default.ComandResult += LocalComandResult;
                        DSBulkCopyConfirm = -1;
                        return;
                    }
                    try { Default.cancelToken.Token.ThrowIfCancellationRequested(); } catch (Exception) { DSBulkCopyConfirm = -1; return; }

                    Default.DSUtilLog("Command -> " + Default.DSCNTGetDSStCMD, "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on);
                    DataTable source = new DataTable();
                    string table = Default.DSUnBracket(string.IsNullOrEmpty(stmCurr.vStatement_DsTableName) ? Default.InsTablename : stmCurr.vStatement_DsTableName);
                    switch ((DataSource_Type)dsd.vDataSource_TypeID)
                    {
                        case DataSource_Type.ACCESS:
                            using (var adapter = new OleDbDataAdapter(Default.DSCNTGetDSStCMD, RENBELIXMapping.GetStringConnect(dsd.vDataSource_Key)))
                            {
                                // A timeout of 0 lets the Access query run without limit. Its
                                // command already holds the delta condition, so these rows skip
                                // FilterRows.
                                adapter.SelectCommand.CommandTimeout = 0;
                                adapter.Fill(source);
                            }
                            break;
                        case DataSource_Type.CSV:
                            source = RENBELIXCsvTextMetadata.ReadCsv(dsd, table, 0);
                            break;
                        default:
                            source = RENBELIXSpreadsheetMetadata.ReadExcel(dsd.vDataSource_ExcelFilePath, dsd.vDataSource_FileHeader == 1, table, 0);
                            break;
                    }
                    if (dsd.vDataSource_TypeID != (int)DataSource_Type.ACCESS)
                        source = FilterRows(source, stmCurr, deltaColumn, deltaValue, deltaKind);

                    // The destination takes the shape of the temporary table's insert columns; each
                    // is filled from the mapped source column of the same target name.
                    DataTable dtDestination = new DataTable();
                    // WHERE 1 = 0 returns no rows but gives the insert columns' names and types in
                    // their listed order, which is the index order that nr[i] fills.
                    using (var shape = new SqlDataAdapter(new SqlCommand("SELECT " + stmCurr.Work_LoadInsertColumns + " FROM " + Default.DSCNTOutTgtName + " WHERE 1 = 0", dstSqlConn)))
                        shape.Fill(dtDestination);
                    var mapped = stmCurr.vStamentColumnsList;
                    var sourceOf = dtDestination.Columns.Cast<DataColumn>().Select(dc =>
                    {
                        // A target with a mapping takes its SourceColumnName; any other target
                        // takes the source column of its own name. Names compare without brackets
                        // or case, and when no source column matches, the entry is null and the
                        // column stays DBNull.
                        var map = mapped.FirstOrDefault(c => Default.DSUnBracket(c.TargetColumnName ?? "").Equals(dc.ColumnName, StringComparison.OrdinalIgnoreCase));
                        string src = map == null ? dc.ColumnName : Default.DSUnBracket(map.SourceColumnName);
                        return source.Columns.Cast<DataColumn>().FirstOrDefault(sc => sc.ColumnName.Equals(src, StringComparison.OrdinalIgnoreCase));
                    }).ToArray();
                    // This counts kept rows from 1 for the error text, so after filtering it is a
                    // row position, not the line in the file.
                    int line = 0;
                    foreach (DataRow row in source.Rows)
                    {
                        line++;
                        DataRow nr = dtDestination.NewRow();
                        for (int i = 0; i < sourceOf.Length; i++)
                            if (sourceOf[i] != null && row[sourceOf[i]] != DBNull.Value)
                            {
                                try { nr[i] = ConvertValue(row[sourceOf[i]], dtDestination.Columns[i].DataType); }
                                catch (Exception)
                                {
                                    // The first bad value stops the whole load before anything is
                                    // written, since the bulk copy comes after the loop; the outer
                                    // catch records the message.
                                    throw new Exception(string.Format("Line {0}, column {1}: the value '{2}' is not a valid {3}.", line, dtDestination.Columns[i].ColumnName, row[sourceOf[i]], dtDestination.Columns[i].DataType.Name));
                                }
                            }
                        dtDestination.Rows.Add(nr);
                    }

                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(dstSqlConn))
                    {
                        bulkCopy.DestinationTableName = Default.DSCNTOutTgtName;
                        bulkCopy.BatchSize = Default.gAppCnstETL_Defaut_Lines_BatchSize;
                        bulkCopy.BulkCopyTimeout = 0;
                        bulkCopy.WriteToServer(dtDestination);
                    }
                    DSBulkCopyConfirm = (int)DSBulkCopyStatus.FINISHED_JOB;
                    Default.DSUtilLog("            " + Default.InsTablename + " " + dtDestination.Rows.Count.ToString("#,##0") + " rows loaded.", "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on);
                }
            }
            catch (Exception ex)
            {
                LocalComandResult = string.Format("[DS ERROR : 0311.{0},{1}] {2} - {3}", DSToolkit.LineNumber(), (DataSource_Type)dsd.vDataSource_TypeID, Default.DSinfo_TableName, ex.Message) + "\r\n";
                Default.ComandResult += LocalComandResult;
                Default.DSUtilLog("[DS ERROR : 4304] " + LocalComandResult + "\r\n" + stmCurr.Work_LoadTempStructure + "\r\n" + stmCurr.Work_LoadFinalStructureinDW,
                    "Statement : " + Default.DSCNTGetDSStCMD, Default.gAppCnstETLProdNam, 40, true, Default.gAppFlagDebugLevel_on);
            }
        }

        /// <summary>
        /// Rows of a read file kept by the statement's WHERE (applied as a DataView filter when it
        /// fits that syntax) and by the delta condition of MountControls.
        /// </summary>
        static DataTable FilterRows(DataTable source, DSStatement stmCurr, string deltaColumn, string deltaValue, string deltaKind)
        {
            string stm = RENBELIXMapping.Light_Statement(stmCurr.Work_LoadStatement);
            string where = RENBELIXMapping.TruncateAfterWord(stm, "WHERE");
            // The WHERE text is used only when TruncateAfterWord returned something other than the
            // whole trimmed statement.
            if (where != stm.Trim())
            {
                where = RENBELIXMapping.TruncateBeforeWord(RENBELIXMapping.TruncateBeforeWord(RENBELIXMapping.TruncateBeforeWord(where, "ORDER BY"), "GROUP BY"), "UNION");
                try
                {
                    var text = source.Clone();
                    // Every value is copied as invariant text, so the row filter compares strings
                    // whatever the source types; DBNull stays null.
                    foreach (DataColumn c in text.Columns) c.DataType = typeof(string);
                    foreach (DataRow r in source.Rows) text.Rows.Add(r.ItemArray.Select(v => v == DBNull.Value ? v : Convert.ToString(v, CultureInfo.InvariantCulture)).ToArray());
                    var view = new DataView(text) { RowFilter = where };
                    var keep = new System.Collections.Generic.HashSet<int>(view.Cast<DataRowView>().Select(v => text.Rows.IndexOf(v.Row)));
                    var filtered = source.Clone();
                    for (int i = 0; i < source.Rows.Count; i++) if (keep.Contains(i)) filtered.ImportRow(source.Rows[i]);
                    source = filtered;
                }
                catch (Exception ex)
                {
                    // A filter the DataView can't parse or evaluate leaves every row in, and the
                    // load goes on.
                    Default.DSUtilLog("            [DS Warning] " + Default.DSinfo_TableName + " - the WHERE condition was not applied to the file rows: " + ex.Message, "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on);
                }
            }
            // With no delta, or a delta column the file doesn't have, all rows are kept; otherwise
            // rows whose delta value is DBNull are dropped.
            if (string.IsNullOrEmpty(deltaColumn)) return source;
            var col = source.Columns.Cast<DataColumn>().FirstOrDefault(c => c.ColumnName.Equals(Default.DSUnBracket(deltaColumn), StringComparison.OrdinalIgnoreCase));
            if (col == null) return source;
            var result = source.Clone();
            foreach (DataRow r in source.Rows.Cast<DataRow>().Where(r => r[col] != DBNull.Value && AtOrAfter(r[col], deltaValue, deltaKind)))
                result.ImportRow(r);
            return result;
        }

        static bool AtOrAfter(object value, string mark, string kind)
        {
            var inv = CultureInfo.InvariantCulture;
            if (kind == "D")
            {
                DateTime dv;
                // Date values are used as they are and other values are parsed as invariant text;
                // a value or mark that won't parse drops the row.
                if (value is DateTime d0) dv = d0; else if (!DateTime.TryParse(Convert.ToString(value, inv), inv, DateTimeStyles.None, out dv)) return false;
                return DateTime.TryParse(mark, inv, DateTimeStyles.None, out DateTime dm) && dv >= dm;
            }
            if (kind == "N")
                return decimal.TryParse(Convert.ToString(value, inv), NumberStyles.Float, inv, out decimal nv) && decimal.TryParse(mark, NumberStyles.Float, inv, out decimal nm) && nv >= nm;
            // Text compares by ordinal character codes, so it is case-sensitive and B sorts before
            // a.
            return string.CompareOrdinal(Convert.ToString(value, inv), mark) >= 0;
        }

        static object ConvertValue(object value, Type type)
        {
            var inv = CultureInfo.InvariantCulture;
            // Strings pass through untrimmed. For every other type, text is trimmed and blank text
            // becomes DBNull.
            if (type == typeof(string)) return Convert.ToString(value, inv);
            if (value is string s)
            {
                s = s.Trim();
                if (s == "") return DBNull.Value;
                if (type == typeof(DateTime)) return DateTime.Parse(s, inv);
                // Only 1, true or yes, in any letter case, give true; any other text gives false
                // and never throws.
                if (type == typeof(bool)) return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) || s.Equals("yes", StringComparison.OrdinalIgnoreCase);
                if (type == typeof(Guid)) return Guid.Parse(s);
                // Other types parse with invariant rules, so 3.5 becomes a decimal 3.5 and abc
                // throws, which ExecuteBulkCopy reports with its line and column.
                return Convert.ChangeType(s, type, inv);
            }
            // Non-string values convert directly: a double 2.5 bound for an int column becomes 2,
            // because Convert rounds halves to even.
            return Convert.ChangeType(value, type, inv);
        }
    }
}
