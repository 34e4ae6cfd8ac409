/*
 * Reads Google Sheets through the Sheets v4 API with a read-only service-account credential and
 * turns them into table metadata and DataTables. A data source string holds the spreadsheet id,
 * optionally followed by '|' and a range. AssembleSpredsheetIdAndRange splits that string,
 * GetGServiceWithGCredentials builds a fresh service, and GetRequest runs the call, turning any
 * failure into null. Metadata methods sample the first rows of each sheet and infer column types
 * with a widening rule. Load methods page through rows or read values into typed DataTables.
 * Errors are logged, and Default.ComandResult is written only while empty, so the first error of a
 * run is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Globalization;
using Google.Apis.Sheets.v4;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Sheets.v4.Data;
using Color = System.Drawing.Color;
using System.Threading;
using System.IO;
using EvveRo.RENBELIX.Model;
using Google.Apis.Util.Store;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// All members are static, and the class keeps no state besides the three static settings
    /// below; run-wide state such as ComandResult, metadataObj and the cancel token lives in
    /// Default.
    /// </summary>
    class DSCGSheetMetaData : BaseMetaData
    {
        /// <summary>
        /// Credentials are scoped to read-only access, so every service built here can read
        /// spreadsheets but cannot write to them.
        /// </summary>
        static readonly string[] _scopes = { SheetsService.Scope.SpreadsheetsReadonly };
        /// <summary>
        /// Passed as ApplicationName to each SheetsService built in GetGServiceWithGCredentials.
        /// </summary>
        static string _applicationName = "ETL+ Google Sheets DS Analytics";
        /// <summary>
        /// Page size for GetConnectionGSheetLoad: the first page ends at this row, each later page
        /// covers this many rows, and a page with fewer rows than this ends the paging.
        /// </summary>
        static int spread = 250;        // Number of rows to grab per request

        /// <summary>
        /// Fetches the spreadsheet with properties only and no cell values, so callers get the
        /// sheets and their titles. A range after '|' narrows the request. Returns null when the
        /// call fails, because GetRequest turns a failure into null.
        /// </summary>
        static public Spreadsheet GetConnectionGSheetTables(string GSpredsheetID)
        {
            string spredsheetId;
            string rangesId;
            Spreadsheet gsheet;

            try
            {
                AssembleSpredsheetIdAndRange(GSpredsheetID, out spredsheetId, out rangesId);

                SpreadsheetsResource.GetRequest request = GetGServiceWithGCredentials().Spreadsheets.Get(spredsheetId);
                // GetGServiceWithGCredentials builds a new service, with its own HttpClient, on
                // each call, so this 30-minute timeout applies to this request only.
                request.Service.HttpClient.Timeout = TimeSpan.FromMinutes(30);

                request.PrettyPrint = false;
                // Without grid data the response carries sheet properties such as titles but no
                // cell values, which keeps it small.
                request.IncludeGridData = false;
                // An empty Ranges list asks for the whole spreadsheet, while a single entry limits
                // the response to that range.
                request.Ranges = string.IsNullOrEmpty(rangesId) ? new List<string>() { } : new List<string>() { rangesId };
                gsheet = GetRequest(request);
            }
            catch (Exception excpt)
            {
                gsheet = null;
                // Error Const
                if (string.IsNullOrEmpty(Default.ComandResult))
                {
                    // The message is stored only if ComandResult is still empty, so an earlier
                    // error from the same run is not overwritten; the full exception details go to
                    // the log either way.
                    Default.ComandResult = "[DS ERROR: ERL GetConnectionGSheetTables " + DSToolkit.LineNumber() + "] - " + excpt.Message;
                    Default.DSUtilLog(Default.ComandResult, Default.GetExceptionInformation(excpt).ToString(),
                        Default.gAppCnstETLProdNam, 1, true, Default.gAppFlagDebugLevel_on, false, false);
                }
            }
            return gsheet;
        }

        /// <summary>
        /// Loads the grid data of one sheet and merges pages of rows into the first response, so
        /// callers get one Spreadsheet whose first sheet holds every row. When the configured range
        /// contains ':', rows come in pages of spread rows; otherwise the whole sheet comes in one
        /// request. A response with no sheets returns what has been merged so far, which is null on
        /// the first page.
        /// </summary>
        static public Spreadsheet GetConnectionGSheetLoad(string GSpredsheetID, string tableName)
        {
            Spreadsheet spredsheet = null;

            try
            {
                string spredsheetId;
                string rangesId;
                AssembleSpredsheetIdAndRange(GSpredsheetID, out spredsheetId, out rangesId);
                // Paging only happens when the configured range holds ':'. In that case the
                // configured range is replaced by tableName!A1:250. Without ':' the whole sheet is
                // asked for in one request, and that single response is the only page.
                if (rangesId.Contains(':'))
                {
                    // Only the sheet name is taken from tableName, and the configured range is
                    // replaced entirely: with tableName 'Orders' any range holding ':' becomes
                    // 'Orders!A1:250'.
                    rangesId = tableName + string.Format("!A1:{0}", spread);
                }
                else
                {
                    // The range is just the sheet title; with no '!' in it, the check at the end
                    // of the loop stops after one request.
                    rangesId = tableName;
                }
                SheetsService service = GetGServiceWithGCredentials();

                SpreadsheetsResource.GetRequest request = null;
                request = service.Spreadsheets.Get(spredsheetId);
                request.Service.HttpClient.Timeout = TimeSpan.FromMinutes(30);

                // Grid data is needed here because the rows themselves are the result.
                request.IncludeGridData = true;

                request.PrettyPrint = false;

                // A single-entry list whose first entry is rewritten for each page and handed back
                // to the same request on each pass.
                List<string> _ranges = new List<string>() { rangesId };

                while (true)
                {
                    request.Ranges = _ranges;
                    // GetRequest returns null on failure; reading Sheets on a null response then
                    // throws, and the catch below returns null.
                    Spreadsheet gsheet = GetRequest(request);

                    // A response with no Sheets ends the method early, and an empty page after the
                    // first ends the loop. An empty first page falls through and is treated as the
                    // final, short page.
                    if (gsheet.Sheets == null || gsheet.Sheets[0].Data == null || gsheet.Sheets[0].Data[0].RowData == null || gsheet.Sheets[0].Data[0].RowData.Count <= 0)
                    {
                        if (gsheet != null && gsheet.Sheets == null)
                            return spredsheet;
                        if (spredsheet != null)
                            break;
                    }
                    // The first response becomes the result object, and later pages contribute
                    // only their rows.
                    if (spredsheet == null)
                        spredsheet = gsheet;
                    else
                    {
                        // Rows from later pages are appended in order to the first sheet's first
                        // grid, so row order matches the sheet: rows 1-250, then 251-500, and so
                        // on.
                        foreach (RowData row in gsheet.Sheets[0].Data[0].RowData)
                            spredsheet.Sheets[0].Data[0].RowData.Add(row);
                    }
                    // A short page means there are no more rows. For a 600-row sheet the pages
                    // hold 250, 250 and 100 rows, and the 100-row page stops the loop.
                    if (gsheet.Sheets[0].Data[0].RowData.Count < spread || !_ranges[0].Contains('!'))
                        break;

                    // Moves the window down by spread rows: 'Orders!A1:250' becomes
                    // 'Orders!A251:500', then 'Orders!A501:750'.
                    _ranges[0] = GetIncrementedRangeByValue(spread, _ranges[0]);
                }
            }
            catch (Exception excpt)
            {
                // A failure discards any rows merged so far, so callers get null rather than a
                // partial sheet.
                spredsheet = null;
                if (string.IsNullOrEmpty(Default.ComandResult))
                {
                    Default.ComandResult = "[DS ERROR: ERL GetConnectionGSheetLoad " + DSToolkit.LineNumber() + "] - " + excpt.Message;
                    Default.DSUtilLog(Default.ComandResult, Default.GetExceptionInformation(excpt).ToString(),
                        Default.gAppCnstETLProdNam, 1, true, Default.gAppFlagDebugLevel_on, false, false);
                }
            }
            return spredsheet;
        }

        /// <summary>
        /// Reads cell values rather than grid data through the values endpoint, and GetGSRequest
        /// builds a DataTable from them whose columns come from the statement's column list.
        /// Without ':' in the configured range the whole sheet is read. On failure an empty
        /// DataTable is returned rather than null.
        /// </summary>
        static public DataTable GetGSheetLoad(string GSpredsheetID, string tableName, DSStatement stmCurr)
        {
            DataTable dtb = null;
            string spredsheetId;
            string rangesId;
            try
            {
                AssembleSpredsheetIdAndRange(GSpredsheetID, out spredsheetId, out rangesId);
                if (rangesId.Contains(':'))
                {
                    // For a configured range 'A1:D' and tableName 'Orders', the request range is
                    // 'Orders!A1:D'.
                    rangesId = tableName + "!" + rangesId;
                }
                else
                {
                    rangesId = tableName;
                }
                SheetsService service = GetGServiceWithGCredentials();
                SpreadsheetsResource.ValuesResource.GetRequest request =
                    service.Spreadsheets.Values.Get(spredsheetId, rangesId);
                // Work_CtrlColumnSList is split on commas; GetGSRequest creates one column per
                // entry and fills only the columns that match a sheet header.
                dtb = GetGSRequest(request, stmCurr.Work_CtrlColumnSList);
            }
            catch (Exception excpt)
            {
                // Error Const
                dtb = new DataTable();
                if (string.IsNullOrEmpty(Default.ComandResult))
                {
                    Default.ComandResult = "[DS ERROR: ERL GetGSheetLoad " + DSToolkit.LineNumber() + "] - " + excpt.Message;
                    Default.DSUtilLog(Default.ComandResult, Default.GetExceptionInformation(excpt).ToString(),
                        Default.gAppCnstETLProdNam, 1, true, Default.gAppFlagDebugLevel_on, false, false);
                }
            }
            return dtb;
        }

        /// <summary>
        /// Fetches grid data for a preview. Without ':' in the configured range, it reads rows 1 to
        /// 100 of tableName; a range with ':' is sent exactly as configured, without tableName
        /// added. Returns null on failure.
        /// </summary>
        static public Spreadsheet GetConnectionGSheetPreview(string GSpredsheetID, string tableName)
        {
            string spredsheetId;
            string rangesId;
            Spreadsheet gsheet;

            try
            {
                AssembleSpredsheetIdAndRange(GSpredsheetID, out spredsheetId, out rangesId);
                if (!rangesId.Contains(':'))
                {
                    // For tableName 'Orders' the range becomes 'Orders!A1:100'.
                    rangesId = tableName + "!A1:100";
                }
                SpreadsheetsResource.GetRequest request = GetGServiceWithGCredentials().Spreadsheets.Get(spredsheetId);
                request.Service.HttpClient.Timeout = TimeSpan.FromMinutes(30);

                request.PrettyPrint = false;
                request.IncludeGridData = true;
                request.Ranges = string.IsNullOrEmpty(rangesId) ? new List<string>() { } : new List<string>() { rangesId };
                gsheet = GetRequest(request);
            }
            catch (Exception excpt)
            {
                gsheet = null;
                // Error Const
                if (string.IsNullOrEmpty(Default.ComandResult))
                {
                    Default.ComandResult = "[DS ERROR: ERL GetConnectionGSheetPreview " + DSToolkit.LineNumber() + "] - " + excpt.Message;
                    Default.DSUtilLog(Default.ComandResult, Default.GetExceptionInformation(excpt).ToString(),
                        Default.gAppCnstETLProdNam, 1, true, Default.gAppFlagDebugLevel_on, false, false);
                }
            }
            return gsheet;
        }
        /// <summary>
        /// Works like the preview request but reads only the first ten rows, which
        /// GetGSheetMetaData uses to read the header and sample a few data rows for types.
        /// </summary>
        static public Spreadsheet GetConnectionGSheetMetadata(string GSpredsheetID, string tablename)
        {
            string spredsheetId;
            string rangesId;
            Spreadsheet gsheet;

            try
            {
                AssembleSpredsheetIdAndRange(GSpredsheetID, out spredsheetId, out rangesId);
                if (!rangesId.Contains(':'))
                {
                    // For tablename 'Orders' the range is 'Orders!A1:10', which is the header plus
                    // up to nine data rows.
                    rangesId = tablename + "!A1:10";
                }
                SpreadsheetsResource.GetRequest request = GetGServiceWithGCredentials().Spreadsheets.Get(spredsheetId);
                request.Service.HttpClient.Timeout = TimeSpan.FromMinutes(30);

                request.PrettyPrint = false;
                request.IncludeGridData = true;
                request.Ranges = string.IsNullOrEmpty(rangesId) ? new List<string>() { } : new List<string>() { rangesId };
                gsheet = GetRequest(request);

            }
            catch (Exception excpt)
            {
                gsheet = null;
                // Error Const
                if (string.IsNullOrEmpty(Default.ComandResult))
                {
                    Default.ComandResult = "[DS ERROR: ERL GetConnectionGSheetMetadata " + DSToolkit.LineNumber() + "] - " + excpt.Message;
                    Default.DSUtilLog(Default.ComandResult, Default.GetExceptionInformation(excpt).ToString(),
                        Default.gAppCnstETLProdNam, 1, true, Default.gAppFlagDebugLevel_on, false, false);
                }
            }
            return gsheet;
        }
        /// <summary>
        /// Builds metadata for every sheet in two passes. A first request without grid data lists
        /// the sheets, then one request per sheet fetches its first 20 rows and puts that sheet
        /// into the result at the same index. If a per-sheet request fails, the property-only sheet
        /// stays in place and carries no cell data, so no fields are built from it.
        /// </summary>
        static public Spreadsheet GetConnectionGSheetMetadata(string GSpredsheetID)
        {
            string spredsheetId;
            string rangesId;
            SpreadsheetsResource.GetRequest request;
            Spreadsheet spredsheet;

            try
            {
                AssembleSpredsheetIdAndRange(GSpredsheetID, out spredsheetId, out rangesId);
                SheetsService service = GetGServiceWithGCredentials();
                request = null;
                request = service.Spreadsheets.Get(spredsheetId);
                request.Service.HttpClient.Timeout = TimeSpan.FromMinutes(30);
                request.PrettyPrint = false;
                request.IncludeGridData = false;
                // A configured range narrows only this first pass; the per-sheet requests below
                // replace it.
                request.Ranges = string.IsNullOrEmpty(rangesId) ? new List<string>() { } : new List<string>() { rangesId };
                spredsheet = GetRequest(request);
                if (spredsheet != null && spredsheet.Sheets != null)
                {
                    int sheetCount = 0;
                    // Sheets is copied with ToList because the loop writes into spredsheet.Sheets
                    // by index, and changing a List while a foreach enumerates that same List
                    // throws.
                    foreach (Sheet sheet in spredsheet.Sheets.ToList())     // corrige desatualizacao de objeto
                    {
                        // The same request object is reused, so its Ranges and IncludeGridData are
                        // overwritten for each sheet. The title is lowercased first, so 'Orders'
                        // gives 'orders!A1:20'.
                        rangesId = sheet.Properties.Title.ToLower() + "!A1:20";
                        request.Ranges = new List<string>() { rangesId };
                        request.IncludeGridData = true;
                        Spreadsheet localSpredsheet = GetRequest(request);
                        if (localSpredsheet != null)
                        {
                            Sheet localSpredsheetSheet = localSpredsheet.Sheets[0];
                            // The copy has the same length and order as spredsheet.Sheets, so
                            // sheetCount points at the same sheet in both.
                            spredsheet.Sheets[sheetCount] = localSpredsheetSheet;
                        }
                        // Incremented even when the request fails, so each later sheet still lands
                        // at its own index.
                        sheetCount++;
                    }
                }
            }
            catch (Exception excpt)
            {
                spredsheet = null;
                // Error Const
                if (string.IsNullOrEmpty(Default.ComandResult))
                {
                    Default.ComandResult = "[DS ERROR: ERL GetConnectionGSheetMetadata " + DSToolkit.LineNumber() + "] - " + excpt.Message;
                    Default.DSUtilLog(Default.ComandResult, Default.GetExceptionInformation(excpt).ToString(),
                        Default.gAppCnstETLProdNam, 1, true, Default.gAppFlagDebugLevel_on, false, false);
                }
            }
            return spredsheet;
        }

        /// <summary>
        /// Keeps the sheet and start cell of an A1 range and replaces the end row with
        /// incrementValue, keeping the end column letters: 'Sheet1!A1:Z100' with 250 gives
        /// 'Sheet1!A1:Z250'. A range without '!' is returned unchanged.
        /// </summary>
        static private string GetStartRangeByValue(int incrementValue, string _range)
        {
            string[] rangeArray;
            rangeArray = _range.Split('!');
            string startAux = "";
            string rangeStart = String.Empty;
            string endAux = "";
            string rangeEnd = String.Empty;
            if (rangeArray.Length > 1)
            {
                string[] splRange = rangeArray[1].Split(':');
                for (int i = 0; i < splRange[0].Length; i++)
                {
                    if (char.IsDigit(splRange[0][i]))
                        startAux = splRange[0][i] + startAux;
                    else
                        rangeStart = splRange[0][i] + rangeStart;
                }
                // The end cell is split into letters and digits by appending, so both keep their
                // order.
                for (int i = 0; i < splRange[1].Length; i++)
                {
                    if (char.IsDigit(splRange[1][i]))
                        endAux = endAux + splRange[1][i];
                    else
                        rangeEnd = rangeEnd + splRange[1][i];
                }
                // int.Parse needs at least one digit in the start cell and throws otherwise.
                _range = rangeArray[0] + string.Format("!{0}{1}:{2}{3}", rangeStart, int.Parse(startAux), rangeEnd, incrementValue);
            }
            return _range;
        }

        /// <summary>
        /// Moves an A1 range one window down. The new start row is the old end row plus one, and
        /// the new end row is the old end row plus incrementValue. With 250, 'Orders!A1:250' gives
        /// 'Orders!A251:500'. A range without '!' is returned unchanged.
        /// </summary>
        static private string GetIncrementedRangeByValue(int incrementValue, string _range)
        {
            string[] rangeArray;
            rangeArray = _range.Split('!');
            string startAux = "";
            string rangeStart = String.Empty;
            string endAux = "";
            string rangeEnd = String.Empty;
            // Without '!' there is no row part to shift; GetConnectionGSheetLoad also stops paging
            // in that case before it would call here.
            if (rangeArray.Length > 1)
            {
                string[] splRange = rangeArray[1].Split(':');
                for (int i = 0; i < splRange[0].Length; i++)
                {
                    if (char.IsDigit(splRange[0][i]))
                        startAux = splRange[0][i] + startAux;
                    else
                        rangeStart = splRange[0][i] + rangeStart;
                }
                for (int i = 0; i < splRange[1].Length; i++)
                {
                    if (char.IsDigit(splRange[1][i]))
                        endAux = endAux + splRange[1][i];
                    else
                        rangeEnd = rangeEnd + splRange[1][i];
                }
                // Only endAux feeds both new rows, so the old start row plays no part; endAux must
                // hold digits or int.Parse throws.
                _range = rangeArray[0] + string.Format("!{0}{1}:{2}{3}", rangeStart, int.Parse(endAux) + 1, rangeEnd, int.Parse(endAux) + incrementValue);
            }
            return _range;
        }

        /// <summary>
        /// Builds a new SheetsService on each call from service-account JSON content. With no
        /// argument, the JSON is read through RENBELIXCrypto.ReadSection under a fixed section
        /// name. If the JSON cannot be parsed, getGoogleCredentialFromString logs the error and
        /// returns null, and that null is passed on as the HttpClientInitializer.
        /// </summary>
        static private SheetsService GetGServiceWithGCredentials(string credJsonFile = "")
        {
            if (credJsonFile == "")
                credJsonFile = RENBELIXCrypto.ReadSection("ds-etlplus-api-6fe985c1a9a8");
            GoogleCredential _credential = getGoogleCredentialFromString(credJsonFile);
            // Create Google Sheets API service.
            SheetsService _service = new SheetsService(new Google.Apis.Services.BaseClientService.Initializer()
            {
                HttpClientInitializer = _credential,
                ApplicationName = _applicationName,
            });

            return _service;
        }

        /// <summary>
        /// Splits a data source string on '|'. The text before the first '|' is the spreadsheet id,
        /// and the text between the first and second '|' is the range; anything after a second '|'
        /// is ignored. 'abc|Orders!A1:D' gives 'abc' and 'Orders!A1:D', while 'abc', 'abc|' and
        /// 'abc|  ' all give an empty range. A non-blank range is returned untrimmed.
        /// </summary>
        public static void AssembleSpredsheetIdAndRange(string _spredsheetId, out string spredsheetId, out string rangesId)
        {
            string[] _sheetAndRange = _spredsheetId.Split('|');
            rangesId = string.Empty;
            if (_sheetAndRange.Length > 1 && _sheetAndRange[1].Trim() != String.Empty)
            {
                rangesId = _sheetAndRange[1];
            }
            spredsheetId = _sheetAndRange[0];
        }

        /// <summary>
        /// Turns a 1-based column number into spreadsheet letters: 1 gives 'A', 26 gives 'Z', 27
        /// gives 'AA'. For 28, modulo 1 adds 'B' and the number becomes 1; then modulo 0 puts 'A'
        /// in front, giving 'AB'. Zero or a negative number gives an empty string.
        /// </summary>
        public static string GetExcelColumnName(int columnNumber)
        {
            string columnName = String.Empty;
            while (columnNumber > 0)
            {
                // Subtracting 1 first maps 1..26 to 0..25, so Z is reached without needing a zero
                // digit.
                int modulo = (columnNumber - 1) % 26;
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                columnNumber = (int)((columnNumber - modulo) / 26);
            }
            return columnName;
        }

        /// <summary>
        /// Loads a service-account credential from a JSON file path and scopes it to read-only
        /// access; any failure is logged and null is returned.
        /// </summary>
        private static Google.Apis.Auth.OAuth2.GoogleCredential getGoogleCredential(string _credentialsJson)
        {
            Google.Apis.Auth.OAuth2.GoogleCredential _googleCredential = null;
            try
            {
                // Load client secrets.
                using (var stream = new FileStream(_credentialsJson, FileMode.Open, FileAccess.Read))
                {
                    _googleCredential = GoogleCredential.FromStream(stream)
                        .CreateScoped(_scopes);
                }
            }
            catch (Exception excpt)
            {
                // Error Const
                if (string.IsNullOrEmpty(Default.ComandResult))
                {
                    Default.ComandResult = "||[DS ERROR: ERL getGoogleCredential " + DSToolkit.LineNumber() + "] - " + excpt.Message;
                    Default.DSUtilLog(Default.ComandResult, Default.GetExceptionInformation(excpt).ToString(),
                        Default.gAppCnstETLProdNam, 1, true, Default.gAppFlagDebugLevel_on, false, false);
                }
            }
            return _googleCredential;
        }

        /// <summary>
        /// Works like getGoogleCredential but takes the JSON content itself rather than a file
        /// path; this is the form that GetGServiceWithGCredentials uses.
        /// </summary>
        private static Google.Apis.Auth.OAuth2.GoogleCredential getGoogleCredentialFromString(string Json)
        {
            Google.Apis.Auth.OAuth2.GoogleCredential _googleCredential = null;

            try
            {
                _googleCredential = GoogleCredential.FromJson(Json)
                    .CreateScoped(_scopes);
            }
            catch (Exception excpt)
            {
                if (string.IsNullOrEmpty(Default.ComandResult))
                {
                    Default.ComandResult = "||[DS ERROR: ERL getGoogleCredential " + DSToolkit.LineNumber() + "] - " + excpt.Message;
                    Default.DSUtilLog(Default.ComandResult, Default.GetExceptionInformation(excpt).ToString(),
                        Default.gAppCnstETLProdNam, 1, true, Default.gAppFlagDebugLevel_on, false, false);
                }
            }
            return _googleCredential;
        }

        /// <summary>
        /// Runs the interactive OAuth flow for an installed app with a client secrets file and
        /// blocks on .Result until the flow completes. Errors are not caught here, so they reach
        /// the caller.
        /// </summary>
        private static Google.Apis.Auth.OAuth2.UserCredential getUserCredential(string _credentialsJson, string _token)
        {
            Google.Apis.Auth.OAuth2.UserCredential _googleCredential;
            using (var stream = new FileStream(_credentialsJson, FileMode.Open, FileAccess.Read))
            {
                // The file token.json stores the user's access and refresh tokens, and is created
                // automatically when the authorization flow completes for the first time.
                string credPath = "token.json";
                // With its second argument true, FileDataStore uses credPath as given, relative to
                // the working directory, instead of a folder under the user's application data.
                // Tokens are stored under the key 'user', so a later call can reuse them.
                _googleCredential =
                    Google.Apis.Auth.OAuth2.GoogleWebAuthorizationBroker.AuthorizeAsync(
                        Google.Apis.Auth.OAuth2.GoogleClientSecrets.FromStream(stream).Secrets,
                        _scopes,
                        "user",
                        CancellationToken.None,
                        new FileDataStore(credPath, true)).Result;
                Console.WriteLine("Credential file saved to: " + credPath);
            }
            return _googleCredential;
        }

        /// <summary>
        /// Runs a values request and builds a DataTable from it. Columns come from columnList, not
        /// from the sheet, and the first row of values is the header that maps sheet positions to
        /// those columns by name. Up to 21 data rows set each column's type, then every data row is
        /// copied in with its values parsed to that type. Any failure gives an empty DataTable.
        /// </summary>
        public static DataTable GetGSRequest(SpreadsheetsResource.ValuesResource.GetRequest requestValues, string columnList)
        {
            DataTable _dtb = new DataTable();


            try
            {
                ValueRange response = requestValues.Execute();

                // Raw header positions to leave out; data cells are skipped by the same positions.
                List<int> skipColumns = new List<int>();

                IList<IList<Object>> values = response.Values;
                string [] _columnList = columnList.Split(',');
                foreach (string col in _columnList)
                {
                    // Entries containing a space are kept as given and others are unbracketed,
                    // which is the same rule RetrieveColName applies to header names, so both
                    // sides compare in the same form.
                    string colAux = (col.Contains(" ") ? col : Default.DSUnBracket(col, false));
                    _dtb.Columns.Add(colAux);
                }
                // values[0] is read before the count check below, so a response with no values
                // ends in the catch and yields an empty DataTable.
                var headerRow = values[0];
                List<string> headerUserColumns = new List<string>();
                int _sql_idx = 0;
                foreach (string headerCol in headerRow)
                {
                    // Header names lose their line breaks; a name with a space is trimmed and
                    // bracketed, and others are unbracketed. Empty names and repeats of a kept
                    // name have their position added to skipColumns. For headers 'Id', '', 'Name',
                    // 'Id', positions 1 and 3 are skipped and headerUserColumns holds 'Id' and
                    // 'Name'.
                    string colHeader = headerCol.Contains(" ") ? Default.DSBracket(headerCol.Trim().Replace("\n", "")) : Default.DSUnBracket(headerCol.Replace("\n", ""), false);
                    if (headerUserColumns.Contains(colHeader) || string.IsNullOrEmpty(colHeader))
                        skipColumns.Add(_sql_idx);
                    else
                        headerUserColumns.Add(colHeader);
                    _sql_idx++;
                }
                if (values != null && values.Count > 0)
                {
                    // en-US fixes ',' as the thousands separator and '.' as the decimal point, so
                    // '1,234' parses as the int 1234 and '12.5' as a decimal, whatever the machine
                    // culture.
                    CultureInfo _cultureInfo = new System.Globalization.CultureInfo("en-US");

                    #region growing table - extended cols by data content

                    //--- dimensiona a tabela de acordo com as primeiras linhas de dados onde é estabelecido os tipos dos campos da tabela 
                    for (var i = 0; i < values.Count; i++)
                    {
                        // Row 0 is the header; the loop samples rows 1 to 21 and then stops.
                        if (i > 0)
                        {
                            IList<object> row = values[i];
                            int _idx = 0;
                            string _type;

                            foreach (object cellValue in row)
                            {
                                if (skipColumns.Contains(_idx) || row.Count <= _idx || headerRow.Count <= _idx) { /* SKIP COL */ }
                                else
                                {
                                    var value = row[_idx] != null ? row[_idx].ToString() : null;
                                    int iii = 0; decimal ddd = 0;
                                    // Each cell gets a candidate type in this order: null is
                                    // varchar(max), an integer with optional thousands separators
                                    // is int, any other number is numeric(30,4), a date is
                                    // varchar(30), and anything else is varchar(max). So '42' is
                                    // int, '4.2' is numeric and 'abc' is varchar(max).
                                    _type =
                                        value == null ? "varchar(max)" : int.TryParse(value, NumberStyles.AllowThousands, _cultureInfo, out iii) ? "int" :
                                        decimal.TryParse(value, NumberStyles.Number, _cultureInfo, out ddd) ? "numeric(30,4)" :
                                        DateTime.TryParse(value, out DateTime ttt2) ? "varchar(30)" :
                                        value.Length >= 255 ? "varchar(max)" :
                                        "varchar(max)";

                                    string dataType = _type.Split('(')[0];
                                    // Only int and numeric become non-string CLR types; dates stay
                                    // strings, so no column is typed DateTime here.
                                    var varType =
                                        dataType == "int" ? typeof(int) :
                                        dataType == "datetime" ? typeof(string) :
                                        dataType == "numeric" ? typeof(decimal) :
                                        typeof(string);
                                    // headerUserColumns has no skipped headers, so the number of
                                    // skipped positions before _idx is taken off to index it.
                                    string _coluna = RetrieveColName(headerUserColumns, _idx - skipColumns.Count(s => s < _idx));
                                    // Row 1 sets the type of each matched column, and later rows
                                    // only widen it: from a number to string when text appears, or
                                    // from int to decimal. A blank cell fails the number tests too
                                    // and widens a column to string. Columns not in columnList are
                                    // ignored. DataType can still change here because the table
                                    // has no rows yet, which is why filling happens in a separate
                                    // pass.
                                    if (_dtb.Columns.Contains(_coluna) && (i == 1 || (_dtb.Columns[_coluna].DataType != typeof(string) && _type.Contains("varchar") || _dtb.Columns[_coluna].DataType == typeof(int) && _type.Contains("numeric"))))
                                        _dtb.Columns[_coluna].DataType = varType;
                                }
                                _idx++;
                            }
                        }
                        if (i > 20)
                            break;
                    }
                    #endregion
                }

                #region fills the filled and formatted data table
                if (values != null && values.Count > 0)
                {
                    CultureInfo _cultureInfo = new System.Globalization.CultureInfo("en-US");
                    // In this second pass every data row, not just the sampled ones, is converted
                    // to the column types fixed above.
                    for (int i = 0; i < values.Count; i++)
                    {
                        if (i > 0)  // remove header do database
                        {
                            IList<Object> row = values[i];
                            DataRow newrow = _dtb.NewRow();
                            for (int x = 0; x < row.Count; x++)
                            {
                                // Cells to the right of the last header cell are dropped.
                                if (x >= headerRow.Count)
                                    break;
                                if (skipColumns.Contains(x) || row.Count <= x) { /* SKIP COL */ }
                                else
                                {
                                    string value = row[x] != null ? row[x].ToString() : null;
                                    // With headers 'Id', '', 'Name', the cell at position 2 has
                                    // one skipped position before it, so it maps to
                                    // headerUserColumns[1], which is 'Name'.
                                    string _coluna = RetrieveColName(headerUserColumns, x - skipColumns.Count(s => s < x));
                                    try
                                    {
                                        if (_dtb.Columns.Contains(_coluna))
                                        switch (_dtb.Columns[_coluna].DataType.Name)
                                        {
                                            // Text that does not parse becomes 0 in an int column
                                            // and 0m in a decimal column rather than null; for
                                            // example, 'abc' past the sampled rows in an int
                                            // column is stored as 0.
                                            case "Int32":
                                                if (int.TryParse(value, NumberStyles.AllowThousands, _cultureInfo, out int iii))
                                                    newrow[_coluna] = iii;
                                                else
                                                    newrow[_coluna] = 0;
                                                break;
                                            case "Decimal":
                                                if (decimal.TryParse(value, NumberStyles.Number, _cultureInfo, out decimal ddd))
                                                    newrow[_coluna] = ddd;
                                                else
                                                    newrow[_coluna] = 0m;
                                                break;
                                            case "DateTime":
                                                if (DateTime.TryParse(value, out DateTime ttt))
                                                    newrow[_coluna] = ttt;
                                                else
                                                    newrow[_coluna] = DBNull.Value;
                                                break;
                                            default:
                                                newrow[_coluna] = value;
                                                break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Rethrowing sends the error to the outer catch, which
                                        // returns an empty DataTable instead of a partial one.
                                        throw ex;
                                    }
                                }
                            }
                            // Every data row is added, including a row whose cells were all
                            // skipped, which then holds only the columns' default DBNull.
                            if (i != 0)
                                _dtb.Rows.Add(newrow);
                        }
                    }
                }
                else
                {
                    Console.WriteLine("Não foram encontrados dados na planilha.");
                }
                #endregion
            }
            catch (Exception excpt)
            {
                _dtb = new DataTable();
                // Unlike the Spreadsheet methods, this logs the error without storing the message
                // in ComandResult.
                Default.DSUtilLog("[DS ERROR: ERL GetRequest " + DSToolkit.LineNumber() + "] - " + excpt.Message, Default.GetExceptionInformation(excpt).ToString(),
                    Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, false, false);
            }
            return _dtb;
        }

        /// <summary>
        /// Maps a position among the kept headers to a DataTable column name by the same rule as
        /// columnList: line breaks are removed, names with a space are bracketed and others are
        /// unbracketed. idx must already exclude skipped positions, or it points at the wrong
        /// header or past the end of the list.
        /// </summary>
        static string RetrieveColName(List<string> HeaderRow, int idx)
        {
            return (HeaderRow[idx].ToString().Contains(" ") ? Default.DSBracket(HeaderRow[idx].ToString().Replace("\n", "")) : Default.DSUnBracket(HeaderRow[idx].ToString().Replace("\n", ""), false));
        }

        /// <summary>
        /// Executes a spreadsheet request synchronously and returns null after logging any failure;
        /// ComandResult is not touched, so callers see only the null.
        /// </summary>
        public static Spreadsheet GetRequest(SpreadsheetsResource.GetRequest request)
        {
            Spreadsheet resp;
            try
            {
                resp = request.Execute();
            }
            catch (Exception excpt)
            {
                resp = null;
                Default.DSUtilLog("[DS ERROR: ERL GetRequest " + DSToolkit.LineNumber() + "] - " + excpt.Message, Default.GetExceptionInformation(excpt).ToString(),
                    Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, false, false);
            }
            return resp;
        }

        /// <summary>
        /// Builds a DataTable from grid data already fetched for one sheet. Only sheet columns
        /// named in the statement's SELECT are kept, in SELECT order, typed from stored metadata.
        /// Metadata for the table is loaded on demand if missing, and an empty table is returned if
        /// it is still missing. Cells are matched by their position under the header row, so the
        /// sheet's column order need not match the SELECT.
        /// </summary>
        public static DataTable FillDataTableFromGoogleSheets(string tablename, ref Spreadsheet gsheet, DSStatement stmCurr)
        {
            // Cria tabela Virtual
            DataTable dtbVirtual = new DataTable();

            try
            {
                // The checks run left to right, so each dictionary lookup happens only after the
                // previous check showed its key exists.
                if (Default.metadataObj.Count == 0 || !Default.metadataObj.ContainsKey(stmCurr.vStatement_DataSource_Key) || Default.metadataObj[stmCurr.vStatement_DataSource_Key].tables.Count() == 0 ||
                    !Default.metadataObj[stmCurr.vStatement_DataSource_Key].tables.ContainsKey(tablename) || Default.metadataObj[stmCurr.vStatement_DataSource_Key].tables[tablename].fields.Count() == 0)
                {
                    // Loads metadata for this table and data source only; the same check runs
                    // again afterwards because the load may still not produce the table or its
                    // fields.
                    DSControlMetaData.LoadGSheetMetadataObject(false, tablename, new int[] { stmCurr.vStatement_DataSource_Key });
                }

                // Verifica Metadados no Grupo
                if (Default.metadataObj.Count == 0 || !Default.metadataObj.ContainsKey(stmCurr.vStatement_DataSource_Key) || Default.metadataObj[stmCurr.vStatement_DataSource_Key].tables.Count() == 0 ||
                    !Default.metadataObj[stmCurr.vStatement_DataSource_Key].tables.ContainsKey(tablename) || Default.metadataObj[stmCurr.vStatement_DataSource_Key].tables[tablename].fields.Count() == 0)
                {
                    return dtbVirtual; // SERA ADD NOVOS
                }

                // The table key was confirmed above, so t.Value is the stored DsTable, and its
                // field types drive the column types below.
                KeyValuePair<string, DsTable> t = Default.metadataObj[stmCurr.vStatement_DataSource_Key].tables.FirstOrDefault(item => item.Key == tablename);
                DsTable tableAux = t.Value;

                // Sheets are matched by exact title, case included; if none matches,
                // FirstOrDefault gives null and the access throws into the outer catch, which
                // returns the empty table.
                GridData xxx = gsheet.Sheets.FirstOrDefault(p => p.Properties.Title == tablename).Data[0];
                int countRows = xxx.RowData.Count;
                List<int> skipColumns = new List<int>();

                // Todas as colunas da cabeçalho do SELECT
                List<string> columnsOrderedByStatement = EvveRo.RENBELIX.DatabaseObjects.RENBELIXMapping.GetColumnList(stmCurr.vStatement_SQLStatement, stmCurr).Split(',').ToList();

                // Colunas relacionados no XLS que estão no SELECT, mas fora da ordem compativel → Reordenadas a partir das colunas do SELECT
                RowData rowWithHeaders = xxx.RowData[0];
                // A header cell is kept when its trimmed, line-break-free text, once bracketed,
                // appears in the statement's column list, and the kept cells are sorted by their
                // position there. With a list holding [Name] then [Id] and headers 'Id', 'Age',
                // 'Name', the columns become [Name] and [Id], and 'Age' is dropped.
                List<CellData> rowHeaderListOrdered = rowWithHeaders.Values.ToList().FindAll(f => f.FormattedValue != null && columnsOrderedByStatement.Contains(Default.DSBracket(f.FormattedValue.Trim().Replace("\n", ""))))
                    .OrderBy(o => columnsOrderedByStatement.IndexOf(Default.DSBracket(o.FormattedValue.Trim().Replace("\n", "")))).ToList();

                // Colunas Validas
                try
                {
                    foreach (CellData headerCol in rowHeaderListOrdered)
                    {
                        if (!dtbVirtual.Columns.Contains(Default.DSBracket(headerCol.FormattedValue.Replace("\n", "").Trim())))
                        {
                            int _skipIdx = 0;
                            if (headerCol.FormattedValue == null || string.IsNullOrEmpty(headerCol.FormattedValue.Trim()))
                            {
                                skipColumns.Add(_skipIdx);
                                _skipIdx++;
                            }
                            else
                            {
                                _skipIdx++;
                                // The metadata field is found by bracketed name. If a header has
                                // no field, fieldXLS is null and the next line throws into the
                                // inner catch, which logs the error and leaves the columns built
                                // so far.
                                DsField fieldXLS = tableAux.fields.Find(f => Default.DSBracket(f.name.Trim()) == Default.DSBracket(headerCol.FormattedValue.Trim().Replace("\n", "")));
                                string dataType = fieldXLS.type.Split('(')[0];
                                // Uses the same mapping as GetGSRequest: int and numeric become
                                // int and decimal, and everything else, dates included, becomes a
                                // string column.
                                var dataTypeVar =
                                    dataType == "int" ? typeof(int) :
                                    dataType == "datetime" ? typeof(string) :
                                    dataType == "numeric" ? typeof(decimal) :
                                    typeof(string);
                                dtbVirtual.Columns.Add(Default.DSBracket(fieldXLS.name.Trim()), dataTypeVar);
                            }
                        }
                    }

                    #region fills the filled and formatted data table
                    // Row 0 is the header, and rows with no Values at all add no DataRow.
                    for (int rowcount = 1; rowcount < countRows; rowcount++)
                    {
                        if (xxx.RowData[rowcount].Values != null)
                        {
                            DataRow newrow = dtbVirtual.NewRow();
                            int idxx = 0;
                            foreach (CellData cell in xxx.RowData[rowcount].Values)
                            {
                                // The column is found by the cell's position in the raw header
                                // row, not in the reordered list, so each cell lands under its own
                                // header whatever the SELECT order.
                                if (!skipColumns.Contains(idxx) && idxx < rowWithHeaders.Values.Count && rowWithHeaders.Values[idxx].FormattedValue != null)
                                {
                                    string FormmatedValue = Default.DSBracket(rowWithHeaders.Values[idxx].FormattedValue.Replace("\n", "").Trim());
                                    if (cell.FormattedValue != null)
                                        try
                                        {
                                            // The DataColumnCollection name indexer returns null
                                            // for an unknown name, so cells under headers outside
                                            // the SELECT are passed over.
                                            if (dtbVirtual.Columns[FormmatedValue] != null)
                                            {
                                                if (dtbVirtual.Columns[FormmatedValue].DataType.Name == "DateTime")
                                                {
                                                    // A DateTime column is parsed with the culture built
                                                    // from the spreadsheet's own locale setting.
                                                    CultureInfo culture = CultureInfo.CreateSpecificCulture(gsheet.Properties.Locale);
                                                    newrow[FormmatedValue] = DateTime.Parse(cell.FormattedValue.Trim(), culture);
                                                }
                                                else if (dtbVirtual.Columns[FormmatedValue].DataType == typeof(int))
                                                    newrow[FormmatedValue] = int.Parse(cell.FormattedValue.Trim(), NumberStyles.Integer | NumberStyles.AllowThousands, new CultureInfo("en-US"));
                                                else
                                                    newrow[FormmatedValue] = cell.FormattedValue.Trim();
                                            }
                                        }
                                        catch
                                        {
                                            // A parse or conversion failure stores DBNull in that
                                            // cell only, and the rest of the row is still filled.
                                            newrow[FormmatedValue] = DBNull.Value;
                                        }
                                    else if (cell.FormattedValue == null && (!string.IsNullOrEmpty(DBNull.Value.ToString())))
                                        newrow[FormmatedValue] = DBNull.Value;
                                }

                                idxx++;
                            }
                            dtbVirtual.Rows.Add(newrow);
                        }
                    }
                    #endregion
                }
                catch (Exception excpt)
                {
                    // Errors while building columns or rows are logged under code 0400A, and the
                    // table built up to that point is still returned.
                    Default.DSUtilLog("[DS ERROR: 0400A] - " + Default.gAppCnstMessIPv4Metadata + Default.gAppCstLineSkip + excpt.Message, Default.GetExceptionInformation(excpt).ToString(),
                    Default.gAppCnstETLProdNam, 1, true, Default.gAppFlagDebugLevel_on,
                    Default.gAppCnstCLActive, true);
                }
            }
            catch (Exception excpt)
            {
                
                // Error Const
                if (string.IsNullOrEmpty(Default.ComandResult))
                {
                    Default.ComandResult = "[DS ERROR: ERL FillDataTableFromGoogleSheets " + DSToolkit.LineNumber() + "] - " + excpt.Message;
                    Default.DSUtilLog(Default.ComandResult, Default.GetExceptionInformation(excpt).ToString(),
                        Default.gAppCnstETLProdNam, 1, true, Default.gAppFlagDebugLevel_on, false, false);
                }
            }
            return dtbVirtual;
        }


        internal static GenericRoot GetGSheetMetaData(GenericRoot root, string _tableName)
        {
            try
            {
                Spreadsheet sheetConn = null;
                // A PK missing from dicDataSource throws here, and the catch returns root
                // unchanged.
                DSDatasource dataSource = Default.dicDataSource[root.PK];

                if (_tableName.Trim() != "")
                {
                    // With a name, only that sheet's first ten rows are fetched; without one, the
                    // first twenty rows of every sheet are fetched.
                    sheetConn = GetConnectionGSheetMetadata(dataSource.vDataSource_GSpredsheetID, _tableName);
                }
                else
                {
                    sheetConn = GetConnectionGSheetMetadata(dataSource.vDataSource_GSpredsheetID);
                }

                int lineCounter = 0;

                if (sheetConn != null && sheetConn.Sheets != null)
                {
                    foreach (Sheet sheet in sheetConn.Sheets)
                    {
                        // lineCounter restarts for every sheet, and 1 means the next row with
                        // values is read as the header.
                        lineCounter = 1;

                        // Titles are compared case-insensitively, so 'orders' matches a sheet
                        // titled 'Orders'.
                        if ((_tableName == "" || sheet.Properties.Title.ToLower().Equals(_tableName.ToLower())))
                        {
                            // Sheets have no schema, so showName is always the bracketed title,
                            // such as '[Orders]'.
                            DsTable table = new DsTable { name = sheet.Properties.Title, schema = "", fields = new List<DsField>() };
                            table.showName = string.IsNullOrEmpty(table.schema) ? "[" + table.name + "]" : "[" + table.schema + "].[" + table.name + "]";

                            string nameReference = Default.DSUnBracket(table.showName, false);

                            // Ajusta descrever tabelas dbo como nomes sem schema
                            if (nameReference.StartsWith("dbo."))
                                nameReference = nameReference.Replace("dbo.", "");

                            // An existing entry with the same name is replaced, so re-reading a
                            // sheet drops the fields built for it before.
                            if (root.tables.ContainsKey(nameReference))
                                root.tables[nameReference] = table;
                            else
                                root.tables.Add(nameReference, table);


                            #region Hide Unuseful Processing Info

                            if (Default.DSTskTitleInf != table.showName)
                            {
                                Default.DSTskTitleInf = table.showName;
                                Default.DSTskEvTbLine += Default.gAppCstLineSkip + " " + Default.DSTskTitleInf;
                                Default.DSTskEvTbLine = "Reading information from table " + Default.DSTskTitleInf + " structures...";
                            }
                            try
                            {
                                // Cancellation is checked once per table; the table just added
                                // stays in root without fields, and later sheets are not read.
                                Default.cancelToken.Token.ThrowIfCancellationRequested();
                            }
                            catch (Exception ex1)
                            { /* só força execução para ser interrompida */ return root; }
                            #endregion

                            // skipCols holds header positions with no usable name, meaning empty
                            // cells and names already taken, while colIdx walks the raw positions
                            // of the header row.
                            List<int> skipCols = new List<int>();
                            int colIdx = 0;
                            if (sheet != null && sheet.Data != null && sheet.Data.Count > 0 && sheet.Data[0].RowData != null)
                                foreach (RowData row in sheet.Data[0].RowData)
                                {
                                    // The first row with values is the header. If the first row
                                    // has no values, it falls to the else branch at lineCounter 1,
                                    // which is outside the 2-20 window, so the loop stops and the
                                    // table gets no fields.
                                    if (row.Values != null && lineCounter == 1)         // PARA COMPATIBILIZAR COMPOR ESTRUTURAS OBJETOs
                                    {
                                        foreach (CellData col in row.Values)
                                        {
                                            if (col.FormattedValue != null)
                                            {
                                                // DSValidColumn turns the header text into the field
                                                // name; a name whose bracketed form matches an
                                                // existing field counts as a duplicate, and its
                                                // position is skipped.
                                                string nameAux = Default.DSValidColumn(col.FormattedValue.Replace("\n", "").Trim());
                                                if (!table.fields.Exists(f => Default.DSBracket(f.name) == Default.DSBracket(nameAux)))
                                                {
                                                    DsField DsFd = new DsField
                                                    {
                                                        name = nameAux.Trim(),
                                                        type = "varchar(max)",
                                                        size = "-1",
                                                        precision = "0",
                                                        scale = "0",
                                                        isPk = false,
                                                    };
                                                    DsFd.sourceType = DsFd.type;
                                                    table.fields.Add(DsFd);
                                                }
                                                else
                                                    skipCols.Add(colIdx);
                                            }
                                            else skipCols.Add(colIdx);
                                            colIdx++;
                                        }
                                        lineCounter++;
                                    }
                                    else        // PARA OPTIMIZAR CRESCIMENTO CAMPOS POR LINHA
                                    {
                                        if (lineCounter >= 2 && lineCounter <= 20)
                                        {
                                            // colIdx restarts at each data row so it matches
                                            // header positions, while _idx counts only kept
                                            // columns and so indexes table.fields. With headers
                                            // 'Id', '', 'Name', the cell at colIdx 2 updates
                                            // fields[1].
                                            colIdx = 0;
                                            CultureInfo _culture = new System.Globalization.CultureInfo("en-US");
                                            string _precision = "0";
                                            string _scale = "0";
                                            string _size = "0";
                                            int iii = 0;
                                            decimal ddd = 0;
                                            int _idx = 0;
                                            if (row.Values != null)
                                            {
                                                foreach (CellData col in row.Values)
                                                {
                                                    if (_idx >= table.fields.Count) // POR QUE EXITE PLANILHAS COM COLUNAS INFINITAS COM FORMATAÇÃO??!!!
                                                        break;
                                                    if (!skipCols.Contains(colIdx))
                                                    {
                                                        string _type;
                                                        // Candidate types are tried in order: empty text is
                                                        // varchar(max), then int, then numeric(30,4), then a
                                                        // date as varchar(30), then text of 255 characters
                                                        // or more as varchar(max), and shorter text as
                                                        // varchar(255). So '42' gives int, '4.2' gives
                                                        // numeric(30,4) and 'abc' gives varchar(255).
                                                        if (string.IsNullOrEmpty(col.FormattedValue))  // null column empty
                                                        {
                                                            _type = "varchar(max)";
                                                            _size = "-1";
                                                        }
                                                        else if (int.TryParse(col.FormattedValue, NumberStyles.AllowThousands, _culture, out iii))
                                                        {
                                                            _type = "int";
                                                            _size = "0";
                                                        }
                                                        else if (decimal.TryParse(col.FormattedValue, NumberStyles.Number, _culture, out ddd))
                                                        {
                                                            _type = "numeric(30,4)";
                                                            _size = "0";
                                                            _precision = "30";
                                                            _scale = "4";
                                                        }
                                                        else if (DateTime.TryParse(col.FormattedValue, out DateTime ttt))
                                                        {
                                                            _type = "varchar(30)";
                                                            _size = "30";
                                                        }
                                                        else if (col.FormattedValue.Length >= 255)
                                                        {
                                                            _type = "varchar(max)";
                                                            _size = "-1";
                                                        }
                                                        else
                                                        {
                                                            _type = "varchar(255)";
                                                            _size = "-1";
                                                        }
                                                        DsField fieldla = table.fields[_idx];
                                                        // The second row sets the type. After that a field
                                                        // only widens, as in GetGSRequest: a non-string
                                                        // becomes a string when text appears, int becomes
                                                        // numeric, and a shorter varchar becomes a longer
                                                        // one. The type and the size, precision
                                                        // and scale are written together so they stay
                                                        // consistent.
                                                        if (lineCounter == 2 ||
                                                            !fieldla.type.Contains("varchar") && _type.Contains("varchar") ||
                                                            fieldla.type.Contains("int") && _type.Contains("numeric") ||
                                                            fieldla.type == "varchar(30)" && _type != "varchar(30)" && _type.Contains("varchar") ||
                                                            fieldla.type == "varchar(255)" && _type == "varchar(max)")
                                                        {
                                                            fieldla.type = _type;
                                                            fieldla.size = _size;
                                                            fieldla.precision = _precision;
                                                            fieldla.scale = _scale;
                                                            fieldla.sourceType = fieldla.type;
                                                            table.fields[_idx] = fieldla;
                                                        }
                                                        _idx++;

                                                    }
                                                    colIdx++;
                                                }
                                                // lineCounter rises only for rows that have values,
                                                // so the 20-line window counts only non-empty rows.
                                                lineCounter++;
                                            }
                                        }
                                        else
                                            break;
                                    }
                                }
                            // Called once per table after its fields are typed, and the root it
                            // returns carries on to the next sheet.
                            root = BuildSelectCommandLine(root, nameReference);
                        }
                    }
                }

            }
            catch (Exception excpt)
            {
                if (string.IsNullOrEmpty(Default.ComandResult))
                {
                    Default.ComandResult = "[DS ERROR: ERL GetGSheetMetaData  " + DSToolkit.LineNumber() + "] - " + excpt.Message;
                    Default.DSUtilLog(Default.ComandResult, Default.GetExceptionInformation(excpt).ToString(),
                        Default.gAppCnstETLProdNam, 0, true, Default.gAppFlagDebugLevel_on, false, false);
                }
            }
            return root;
        }

        /// <summary>
        /// Lists every sheet of the data source as a table with no fields, using a request without
        /// cell data. Tables already in root.tables under the same name are replaced. As in
        /// GetGSheetMetaData, a cancellation request returns root with the tables added so far.
        /// </summary>
        internal static GenericRoot GetGSheetTablesMetaData(GenericRoot root)
        {
            try
            {
                // Trailing '|' characters are removed before the id and range are split.
                Spreadsheet sheetConn = GetConnectionGSheetTables(root.ConnString.TrimEnd('|'));
                if (sheetConn != null && sheetConn.Sheets != null)
                {
                    foreach (Sheet sheet in sheetConn.Sheets)
                    {
                        DsTable table = new DsTable { name = sheet.Properties.Title, schema = "", fields = new List<DsField>() };
                        table.showName = string.IsNullOrEmpty(table.schema) ? "[" + table.name + "]" : "[" + table.schema + "].[" + table.name + "]";
                        // The table is left out of root when multi-tenancy is '1', the root is a
                        // warehouse, and the schema, compared in lower case, is neither dbo nor
                        // the current entity id.
                        if (!(Default.vDataWarehouse_MultiTenant.ToString().Trim() == "1" && root.isDW && (table.schema.ToLower() != "dbo" && table.schema.ToLower() != Default.vEntity_EntityID.ToString().Trim().ToLower())))
                        {
                            // A warehouse root also leaves out tables whose lowercased schema
                            // contains this text.
                            if (!(root.isDW && table.schema.ToLower().Contains("zpelvotor")))
                            {
                                string nameReference = Default.DSUnBracket(table.showName, false);

                                // Ajusta descrever tabelas dbo como nomes sem schema
                                if (nameReference.StartsWith("dbo."))
                                    nameReference = nameReference.Replace("dbo.", "");

                                if (root.tables.ContainsKey(nameReference))
                                    root.tables[nameReference] = table;
                                else
                                    root.tables.Add(nameReference, table);

                                #region Hide Unuseful Processing Info

                                if (Default.DSTskTitleInf != table.showName)
                                {
                                    Default.DSTskTitleInf = table.showName;
                                    Default.DSTskEvTbLine += Default.gAppCstLineSkip + " " + Default.DSTskTitleInf;
                                    Default.DSTskEvTbLine = "Reading information from table " + Default.DSTskTitleInf + " structures...";
                                }
                                try
                                {
                                    // Checked once per sheet; on cancellation the tables listed so
                                    // far stay in root.
                                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                                }
                                catch (Exception ex1)
                                { /* só força execução para ser interrompida */ return root; }
                                #endregion
                            }
                        }
                    }
                }
            }
            catch (Exception excpt)
            {
                if (string.IsNullOrEmpty(Default.ComandResult))
                {
                    Default.ComandResult = "[DS ERROR: ERL GetGSheetTablesMetaData  " + DSToolkit.LineNumber() + "] - " + excpt.Message;
                    Default.DSUtilLog(Default.ComandResult, Default.GetExceptionInformation(excpt).ToString(),
                        Default.gAppCnstETLProdNam, 0, true, Default.gAppFlagDebugLevel_on, false, false);
                }
            }
            return root;
        }
    }
}
