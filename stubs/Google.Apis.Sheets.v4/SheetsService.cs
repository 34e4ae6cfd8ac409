// Stand-in for Google.Apis.Sheets.v4 (Google's Sheets API client, not served here, and Google's service can't be
// reached from here). Only the members EvveRo calls (DSCGSheetMetaData, DSCGSheetLoad), written from those callers.
// The served Google.Apis and Google.Apis.Auth packages give the real BaseClientService, GoogleCredential,
// UserCredential, GoogleWebAuthorizationBroker, GoogleClientSecrets and FileDataStore. Each spreadsheet id is served
// from local files: <EVVERO_GSHEETS_DIR>/<spreadsheetId>/<SheetTitle>.csv, one CSV per sheet (the folder defaults to
// "gsheets" beside the program), cells as they are displayed; A1 ranges ("Sheet!A1:Z250", "Sheet!A1:250", "Sheet")
// pick the cells. EVVERO_GSHEETS_LOCALE gives the spreadsheets' locale (default en_US).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Google.Apis.Services;
using Google.Apis.Sheets.v4.Data;

namespace Google.Apis.Sheets.v4
{
    public class SheetsService : BaseClientService
    {
        public SheetsService(Initializer initializer) : base(initializer) { Spreadsheets = new SpreadsheetsResource(this); }

        public class Scope
        {
            /// <summary>See all your Google Sheets spreadsheets.</summary>
            public static string SpreadsheetsReadonly = "https://www.googleapis.com/auth/spreadsheets.readonly";
        }

        public virtual SpreadsheetsResource Spreadsheets { get; }
        public override string Name => "sheets";
        public override string BaseUri => "https://sheets.googleapis.com/";
        public override string BasePath => "";
        public override IList<string> Features => new string[0];

        // The request runs only with the credential the initializer was given, as Google refuses one without it.
        internal LocalSpreadsheet Open(string spreadsheetId)
        {
            if (HttpClientInitializer == null)
                throw new GoogleApiException(Name, "The request is missing a valid API key. [403]");
            string root = Environment.GetEnvironmentVariable("EVVERO_GSHEETS_DIR");
            if (string.IsNullOrEmpty(root)) root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gsheets");
            string folder = Path.Combine(root, spreadsheetId ?? "");
            if (string.IsNullOrEmpty(spreadsheetId) || spreadsheetId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !Directory.Exists(folder))
                throw new GoogleApiException(Name, "Requested entity was not found. [404]");
            return new LocalSpreadsheet(folder);
        }
    }

    public class SpreadsheetsResource
    {
        readonly SheetsService service;
        public SpreadsheetsResource(SheetsService service) { this.service = service; Values = new ValuesResource(service); }

        public virtual ValuesResource Values { get; }
        public virtual GetRequest Get(string spreadsheetId) => new GetRequest(service, spreadsheetId);

        public class GetRequest
        {
            readonly SheetsService service;
            readonly string spreadsheetId;
            public GetRequest(SheetsService service, string spreadsheetId) { this.service = service; this.spreadsheetId = spreadsheetId; }

            public IClientService Service => service;
            public virtual bool? PrettyPrint { get; set; }
            public virtual bool? IncludeGridData { get; set; }
            public virtual IList<string> Ranges { get; set; }

            /// <summary>The spreadsheet's sheets (only those the Ranges name, when given), each with the cells of
            /// its ranges when IncludeGridData is set.</summary>
            public Spreadsheet Execute()
            {
                LocalSpreadsheet book = service.Open(spreadsheetId);
                var picked = new List<(LocalSheet sheet, List<GridRange> ranges)>();
                List<string> ranges = Ranges?.ToList() ?? new List<string>();
                if (ranges.Count == 0)
                    picked.AddRange(book.Sheets.Select(s => (s, new List<GridRange> { GridRange.Whole(s) })));
                foreach (string text in ranges)
                {
                    GridRange range = book.Parse(text);
                    var entry = picked.FirstOrDefault(p => p.sheet == range.Sheet);
                    if (entry.sheet == null) picked.Add((range.Sheet, new List<GridRange> { range }));
                    else entry.ranges.Add(range);
                }
                return new Spreadsheet
                {
                    Properties = new SpreadsheetProperties { Locale = book.Locale },
                    Sheets = picked.OrderBy(p => book.Sheets.IndexOf(p.sheet)).Select(p => new Sheet
                    {
                        Properties = new SheetProperties { Title = p.sheet.Title },
                        Data = IncludeGridData == true ? p.ranges.Select(ToGrid).ToList() : null
                    }).ToList()
                };
            }

            // Empty cells have no FormattedValue, trailing empty cells and rows are left out, and a row with no
            // value has no Values, as the API answers.
            static GridData ToGrid(GridRange range)
            {
                var rows = range.Rows().Select(cells => new RowData
                {
                    Values = cells.Count == 0 ? null : cells.Select(v => new CellData { FormattedValue = v == "" ? null : v }).ToList()
                }).ToList();
                return new GridData { RowData = rows };
            }
        }

        public class ValuesResource
        {
            readonly SheetsService service;
            public ValuesResource(SheetsService service) { this.service = service; }

            public virtual GetRequest Get(string spreadsheetId, string range) => new GetRequest(service, spreadsheetId, range);

            public class GetRequest
            {
                readonly SheetsService service;
                readonly string spreadsheetId, range;
                public GetRequest(SheetsService service, string spreadsheetId, string range) { this.service = service; this.spreadsheetId = spreadsheetId; this.range = range; }

                /// <summary>The displayed values of the range, row by row; Values is null when the range holds none.</summary>
                public ValueRange Execute()
                {
                    GridRange grid = service.Open(spreadsheetId).Parse(range);
                    List<IList<object>> rows = grid.Rows().Select(r => (IList<object>)r.Cast<object>().ToList()).ToList();
                    return new ValueRange { Values = rows.Count == 0 ? null : rows };
                }
            }
        }
    }

    /// <summary>One spreadsheet folder: a sheet per CSV file, in file-name order.</summary>
    class LocalSpreadsheet
    {
        public readonly List<LocalSheet> Sheets;
        public readonly string Locale = Environment.GetEnvironmentVariable("EVVERO_GSHEETS_LOCALE") ?? "en_US";

        public LocalSpreadsheet(string folder)
        {
            Sheets = Directory.GetFiles(folder, "*.csv").OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => new LocalSheet(Path.GetFileNameWithoutExtension(f), f)).ToList();
        }

        /// <summary>"[Sheet!]Start[:End]" with quoted sheet names; a name alone is the whole sheet, and no sheet
        /// name means the first sheet. Sheet names match regardless of case.</summary>
        public GridRange Parse(string text)
        {
            string sheetName = null, cells = text ?? "";
            int bang = cells.LastIndexOf('!');
            if (bang >= 0) { sheetName = cells.Substring(0, bang); cells = cells.Substring(bang + 1); }
            else if (Find(cells) != null) { sheetName = cells; cells = ""; }
            if (sheetName != null && sheetName.Length > 1 && sheetName.StartsWith("'") && sheetName.EndsWith("'"))
                sheetName = sheetName.Substring(1, sheetName.Length - 2).Replace("''", "'");
            LocalSheet sheet = sheetName == null ? Sheets.FirstOrDefault() : Find(sheetName);
            var m = Regex.Match(cells, @"^\s*([A-Za-z]*)(\d*)\s*(?::\s*([A-Za-z]*)(\d*)\s*)?$");
            if (sheet == null || !m.Success || (cells.Trim() != "" && m.Groups[1].Value + m.Groups[2].Value == ""))
                throw new GoogleApiException("sheets", "Unable to parse range: " + text + " [400]");
            var range = GridRange.Whole(sheet);
            if (cells.Trim() == "") return range;
            range.FirstColumn = Column(m.Groups[1].Value, 0);
            range.FirstRow = m.Groups[2].Value == "" ? 0 : int.Parse(m.Groups[2].Value) - 1;
            if (m.Groups[3].Success && m.Groups[3].Value + m.Groups[4].Value != "")
            {
                range.LastColumn = Column(m.Groups[3].Value, int.MaxValue);
                range.LastRow = m.Groups[4].Value == "" ? int.MaxValue : int.Parse(m.Groups[4].Value) - 1;
            }
            else if (!m.Groups[3].Success)
            {
                // a single cell, or a whole column ("A") or row ("5")
                range.LastColumn = m.Groups[1].Value == "" ? int.MaxValue : range.FirstColumn;
                range.LastRow = m.Groups[2].Value == "" ? int.MaxValue : range.FirstRow;
            }
            return range;
        }

        LocalSheet Find(string title) => Sheets.FirstOrDefault(s => string.Equals(s.Title, title, StringComparison.OrdinalIgnoreCase));

        static int Column(string letters, int none)
        {
            if (letters == "") return none;
            int n = 0;
            foreach (char c in letters.ToUpperInvariant()) n = n * 26 + (c - 'A' + 1);
            return n - 1;
        }
    }

    class LocalSheet
    {
        public readonly string Title;
        readonly string path;
        List<List<string>> cells;
        public LocalSheet(string title, string path) { Title = title; this.path = path; }

        /// <summary>The CSV's rows of cells (RFC 4180: quoted fields may hold commas, quotes and line breaks).</summary>
        public List<List<string>> Cells => cells ?? (cells = Read(path));

        static List<List<string>> Read(string path)
        {
            var cells = new List<List<string>>();
            string text = File.ReadAllText(path, Encoding.UTF8);
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"') field.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else quoted = false;
                }
                else if (c == '"') quoted = true;
                else if (c == ',') { row.Add(field.ToString()); field.Clear(); }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    row.Add(field.ToString()); field.Clear();
                    cells.Add(row); row = new List<string>();
                }
                else field.Append(c);
            }
            if (field.Length > 0 || row.Count > 0) { row.Add(field.ToString()); cells.Add(row); }
            return cells;
        }
    }

    class GridRange
    {
        public LocalSheet Sheet;
        public int FirstRow, LastRow = int.MaxValue, FirstColumn, LastColumn = int.MaxValue;
        public static GridRange Whole(LocalSheet sheet) => new GridRange { Sheet = sheet };

        /// <summary>The range's rows of displayed values, without trailing empty cells or rows.</summary>
        public List<List<string>> Rows()
        {
            var rows = new List<List<string>>();
            List<List<string>> all = Sheet.Cells;
            for (int r = FirstRow; r <= LastRow && r < all.Count; r++)
            {
                List<string> source = all[r];
                var row = new List<string>();
                for (int c = FirstColumn; c <= LastColumn && c < source.Count; c++) row.Add(source[c]);
                while (row.Count > 0 && row[row.Count - 1] == "") row.RemoveAt(row.Count - 1);
                rows.Add(row);
            }
            while (rows.Count > 0 && rows[rows.Count - 1].Count == 0) rows.RemoveAt(rows.Count - 1);
            return rows;
        }
    }
}

namespace Google.Apis.Sheets.v4.Data
{
    public class Spreadsheet
    {
        public virtual SpreadsheetProperties Properties { get; set; }
        public virtual IList<Sheet> Sheets { get; set; }
    }
    public class SpreadsheetProperties { public virtual string Locale { get; set; } }
    public class Sheet
    {
        public virtual SheetProperties Properties { get; set; }
        public virtual IList<GridData> Data { get; set; }
    }
    public class SheetProperties { public virtual string Title { get; set; } }
    public class GridData { public virtual IList<RowData> RowData { get; set; } }
    public class RowData { public virtual IList<CellData> Values { get; set; } }
    public class CellData { public virtual string FormattedValue { get; set; } }
    public class ValueRange { public virtual IList<IList<object>> Values { get; set; } }
}
