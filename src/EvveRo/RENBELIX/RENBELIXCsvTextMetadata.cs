/*
 * Builds the table dictionary of a text-file source and reads its rows. GetCsvMetaData lists the
 * files through GetCsvTablesMetaData when the root has none or lacks the requested table. Then,
 * for each chosen table, it samples rows with ReadCsv, types the columns with the spreadsheet
 * helper's FieldsFromData and builds the select with BuildSelectCommandLine. Both entry points
 * return at once when Default.ComandResult already holds a "||" error, and they record their own
 * failures there. ReadCsv parses delimited text with quote handling, or cuts fixed-width lines by
 * widths taken from schema.ini.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using EvveRo.RENBELIX.Model;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// Dictionary of a text (CSV) source: every .csv/.txt/.tab file of the source folder is a table
    /// named as the text driver names it ("file#csv"), read by plain parsing with the header,
    /// format (0 delimited, 1 fixed, 2 tab delimited) and delimiter saved on the source.
    /// </summary>
    class RENBELIXCsvTextMetadata : BaseMetaData
    {
        /// <summary>
        /// Compared with the lowercased extension, so upper-case names such as DATA.CSV are listed
        /// too.
        /// </summary>
        static readonly string[] Extensions = { ".csv", ".txt", ".tab", ".asc" };

        /// <summary>
        /// The saved path may name one file or a folder. A file path gives its folder, so files
        /// named by tables resolve next to it; a folder path is trimmed first.
        /// </summary>
        static string Folder(DSDatasource dsd) => File.Exists(dsd.vDataSource_CsvFilePath) ? Path.GetDirectoryName(dsd.vDataSource_CsvFilePath) : dsd.vDataSource_CsvFilePath.Trim();

        /// <summary>Lists the text files of the source as tables without fields.</summary>
        internal static GenericRoot GetCsvTablesMetaData(GenericRoot root)
        {
            try
            {
                // A "||" in ComandResult marks an earlier failure. The root is returned unchanged
                // so that error is not overwritten.
                if (Default.ComandResult.Contains("||")) return root;
                DSDatasource dsd = Default.dicDataSource[root.PK];
                // A saved file path lists only that file; a folder lists its matching files,
                // sorted by full path.
                var files = File.Exists(dsd.vDataSource_CsvFilePath) ? new[] { dsd.vDataSource_CsvFilePath }
                    : Directory.GetFiles(Folder(dsd)).Where(f => Extensions.Contains(Path.GetExtension(f).ToLower())).OrderBy(f => f).ToArray();
                foreach (string file in files)
                    RENBELIXSpreadsheetMetadata.AddTable(root, Path.GetFileName(file).Replace(".", "#"));
            }
            catch (Exception exc)
            {
                Default.ComandResult = string.Format("||[DS ERROR: Text 0404,{0}] There was an error reading the data source (<Alias>). - {1}", DSToolkit.LineNumber(), exc.Message);
                Default.DSUtilLog(Default.ComandResult, Default.GetExceptionInformation(exc).ToString(), Default.gAppCnstETLProdNam, 1);
            }
            return root;
        }

        /// <summary>Reads the fields of the file _tableName, or of every file when it is empty.</summary>
        internal static GenericRoot GetCsvMetaData(GenericRoot root, string _tableName)
        {
            try
            {
                if (Default.ComandResult.Contains("||")) return root;
                // Brackets are stripped so that "[sales#csv]" matches the key sales#csv.
                _tableName = (_tableName ?? "").Replace("[", "").Replace("]", "");
                if (root.tables.Count == 0 || (_tableName != "" && !root.tables.ContainsKey(_tableName)))
                    root = GetCsvTablesMetaData(root);
                // A name that is still missing after listing and holds a dot, such as x.sales#csv,
                // keeps only the part after the last dot.
                if (_tableName.Contains(".") && !root.tables.ContainsKey(_tableName))
                    _tableName = _tableName.Substring(_tableName.LastIndexOf('.') + 1);
                foreach (var item in root.tables.ToList())
                {
                    if (_tableName != "" && !item.Key.Equals(_tableName, StringComparison.OrdinalIgnoreCase)) continue;
                    Default.DSTskEvTbLine = "Reading information from table " + item.Value.showName + " structures...";
                    // Reads at most 200 data rows plus a header, so the field types reflect only
                    // the start of the file.
                    item.Value.fields = RENBELIXSpreadsheetMetadata.FieldsFromData(ReadCsv(Default.dicDataSource[root.PK], item.Value.name, 200));
                    root = BuildSelectCommandLine(root, item.Key);
                    // Cancellation ends the loop quietly with the tables read so far and leaves
                    // ComandResult without an error.
                    try { Default.cancelToken.Token.ThrowIfCancellationRequested(); } catch (Exception) { return root; }
                }
                Default.DSTskEvTbLine = string.Empty;
            }
            catch (Exception exc)
            {
                Default.ComandResult = string.Format("||[DS ERROR: Text 0404,{0}] There was an error reading the data source (<Alias>). - {1}", DSToolkit.LineNumber(), exc.Message);
                Default.DSUtilLog(Default.ComandResult, Default.GetExceptionInformation(exc).ToString(), Default.gAppCnstETLProdNam, 1);
            }
            return root;
        }

        /// <summary>
        /// Rows of the text file of tableName ("file#csv" or "file.csv") as a table of strings, at
        /// most maxRows rows (0 reads all).
        /// </summary>
        internal static DataTable ReadCsv(DSDatasource dsd, string tableName, int maxRows)
        {
            // Turns '#' back into '.' and looks for the file in the source folder, so sales#csv is
            // read as sales.csv in that folder.
            string path = Path.Combine(Folder(dsd), Default.DSUnBracket(tableName).Replace("#", "."));
            string text;
            // Reads as UTF-8 unless a byte order mark names another encoding; the whole file is
            // read even when only a few rows are wanted.
            using (var sr = new StreamReader(path, Encoding.UTF8, true)) text = sr.ReadToEnd();
            var rows = new List<object[]>();
            if (dsd.vDataSource_CsvFileType == 1)
            {
                var widths = FixedWidths(Path.Combine(Path.GetDirectoryName(path), "schema.ini"), Path.GetFileName(path));
                // Blank lines are skipped, and maxRows + 1 lines are kept, so a header still
                // leaves maxRows data rows.
                foreach (var line in text.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Trim() != "").Take(maxRows <= 0 ? int.MaxValue : maxRows + 1))
                {
                    int pos = 0;
                    // Each width advances pos, and a short line gives empty cells for the rest.
                    // For example, widths 3 and 4 on "abcde" yield "abc" and "de". Without widths
                    // from schema.ini, the whole line is one cell.
                    rows.Add(widths.Count == 0 ? new object[] { line } : widths.Select(w => { string v = pos < line.Length ? line.Substring(pos, Math.Min(w, line.Length - pos)).Trim() : ""; pos += w; return (object)v; }).ToArray());
                }
            }
            else
            {
                // Format 2 uses a tab; otherwise the first character of the saved delimiter is
                // used, or a comma when none is saved.
                char sep = dsd.vDataSource_CsvFileType == 2 ? '\t' : string.IsNullOrEmpty(dsd.vDataSource_CsvFileDelimiter) ? ',' : dsd.vDataSource_CsvFileDelimiter[0];
                var cells = new List<object>(); var cell = new StringBuilder(); bool quoted = false;
                // Runs one step past the end, where a virtual '\n' closes the last row. The loop
                // stops once maxRows + 1 rows are kept.
                for (int i = 0; i <= text.Length && (maxRows <= 0 || rows.Count <= maxRows); i++)
                {
                    char c = i < text.Length ? text[i] : '\n';
                    // Inside quotes, separators and newlines stay in the cell, and a doubled quote
                    // is one literal quote ("a""b" gives a"b). A quote opens quoting only when the
                    // cell so far is blank, so a quote in mid-cell is kept as text.
                    if (quoted)
                    {
                        if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { cell.Append('"'); i++; }
                        else if (c == '"') quoted = false;
                        else cell.Append(c);
                    }
                    else if (c == '"' && cell.ToString().Trim() == "") { cell.Clear(); quoted = true; }
                    else if (c == sep) { cells.Add(cell.ToString()); cell.Clear(); }
                    else if (c == '\n')
                    {
                        // Drops the '\r' of CRLF line endings.
                        cells.Add(cell.ToString().TrimEnd('\r')); cell.Clear();
                        // A line that yields a single empty cell is blank and is not added.
                        if (cells.Count > 1 || cells[0].ToString() != "") rows.Add(cells.ToArray());
                        cells.Clear();
                    }
                    else cell.Append(c);
                }
            }
            // Header flag 1 makes the first kept row the column names.
            return RENBELIXSpreadsheetMetadata.BuildTable(rows, dsd.vDataSource_CsvFileHeader == 1);
        }

        /// <summary>Column widths of a fixed-width file from its schema.ini section ("ColN=Name Type Width W").</summary>
        static List<int> FixedWidths(string iniPath, string fileName)
        {
            var widths = new List<int>();
            if (!File.Exists(iniPath)) return widths;
            bool inSection = false;
            foreach (var line in File.ReadAllLines(iniPath).Select(l => l.Trim()))
            {
                // A section header turns reading on only for the file's own name, e.g.
                // [sales.csv]; Col lines of other sections are ignored.
                if (line.StartsWith("[")) { inSection = line.Trim('[', ']').Equals(fileName, StringComparison.OrdinalIgnoreCase); continue; }
                var parts = line.Split(' ');
                int w = Array.FindIndex(parts, p => p.Equals("Width", StringComparison.OrdinalIgnoreCase));
                // A Col line adds a width only when "Width" is followed by a number, so
                // "Col2=Amount Text Width 10" adds 10. Widths are taken in file order, not by
                // their Col number.
                if (inSection && line.StartsWith("Col", StringComparison.OrdinalIgnoreCase) && w > 0 && w + 1 < parts.Length && int.TryParse(parts[w + 1], out int n))
                    widths.Add(n);
            }
            return widths;
        }
    }
}
