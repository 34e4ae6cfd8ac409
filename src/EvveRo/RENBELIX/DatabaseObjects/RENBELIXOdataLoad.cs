/*
 * Copies the rows of one statement's table from an OData service into a data-warehouse target
 * table as batches of INSERT statements. ExecuteBulkCopy builds the request URL from the table
 * name or from SQL-like load text, rewriting WHERE, ORDER BY and comparison operators into
 * $filter, $orderby and OData operators, then adds $top paging. It then loops: it requests a page,
 * with a $skip offset when one is set, parses it as XML entries or a JSON "value" array, turns
 * each record into an INSERT, executes it and advances the offset until a short page, an error,
 * cancellation or a block limit stops it. MountControls writes a placeholder control-column filter
 * and ordering into the shared static strings, and ExecuteBulkCopy appends ComTablename to its
 * query. The remaining helpers sample one date from the service to work out the time-zone suffix
 * appended to DateTime literals. Nearly all state is kept in static fields of Default, so values
 * left there by earlier calls change later behaviour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Xml;
using EvveRo.RENBELIX.Model;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    /// <summary>
    /// Stateless holder for the OData load routines: everything they read or change is either the
    /// statement passed by reference or a static field of Default.
    /// </summary>
    public class RENBELIXOdataLoad
    {
        #region Delegates
        public delegate void DoException(string message);
        public delegate void DoPreview();
        #endregion
        /// <summary>
        /// LocalComandResult is taken by value and used as a local error accumulator: an empty
        /// value at the end means success and sets DSBulkCopyConfirm to 1, while any text is
        /// appended to Default.ComandResult. DSBulkCopyConfirm is expected to be 0 on entry,
        /// because rows are only loaded while it is 0, and cancellation or fatal errors set it to
        /// -1. stmCurr is passed by ref because its table name and key-column text are rewritten
        /// here.
        /// </summary>
        public static void ExecuteBulkCopy(ref DSStatement stmCurr, string LocalComandResult, string LoadName, ref int DSBulkCopyConfirm)
        {
            // Any exception that escapes the paging loop lands in the outer catch, which adds an
            // "Odata [0106]" message to Default.ComandResult, clears bDSMappedTable and returns
            // without changing DSBulkCopyConfirm.
            try
            {
                // bflag means $top/$skip paging is active; paging is switched off when paging is
                // abandoned or a warehouse write fails, and then the loop ends after the current
                // page.
                bool bflag = false;
                // bFirstRead is recomputed after every page: it is true while nPJ is between 1 and
                // 4, which makes the loop ask for the same page again instead of advancing $skip.
                bool bFirstRead = false;
                // nPJ counts consecutive failed or empty re-reads of one page; a successful batch
                // write resets it to 0.
                int nPJ = 0;
                // nRetry counts failed requests for the current page; it is reset to 0 after every
                // successful response, so the thresholds 1, 3 and 4 below apply per page.
                int nRetry = 0;
                // nest counts reconnection attempts after "remote" errors for the current page; at
                // most three are made before the error falls through to the other handlers.
                int nest = 0;
                // nRowsLoaded counts rows since the last pause or flush in the XML path and drives
                // the pause used when paging is off.
                long nRowsLoaded = 0;
                // qtCommit is the number of rows turned into INSERTs from the current page;
                // comparing it with the page size detects the last page.
                long qtCommit = 0;
                // count is the number of entries started since the last mid-page flush in the XML
                // path; it is compared with SetSQLRowsMax.
                long count = 0;
                // With 5 * 1024 = 5120, the XML path executes the pending INSERT batch mid-page
                // once 5120 entries have been read since the last flush.
                long SetSQLRowsMax = 5 * 1024;
                // SetSQLRowsMaxConst starts at 5120 and is set to the page size after each full
                // page; for unpaged reads it sets how many rows are read between SLTime pauses.
                long SetSQLRowsMaxConst = 5 * 1024;
                string DoCmdEmpty = string.Empty;
                // The "?" that starts a URL query string; it is used to decide whether $top must
                // open the query or be appended to it.
                string fvarQuery = "?";
                string fvarValues = string.Empty;
                // In the XML feed each record is an "entry" element and each column value is a
                // "d:"-prefixed property element, so these two strings drive the row parser.
                string CtrlTablesField = "entry";
                string ReferenceField = "d:";
                string ComaChar = ",";
                string ColumsNullListt = string.Empty;
                // A LocalComandResult equal to exactly this text counts as no error: it is cleared
                // after a successful batch and again before the end-of-page checks.
                DoCmdEmpty = "[DS ERROR : 3710] Attention! Failure load this table, check the availability of the data.";
                // nReadBocks is the page size: it becomes the $top value, the step added to $skip
                // after each full page, and the limit below which a page is taken as the last one.
                long nReadBocks = Default.DSCNTODBlcFS;
                // SLTime is the configured pause in milliseconds between page requests and between
                // unpaged row groups.
                int SLTime = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OPause;
                // exet marks when the current page or batch started; exet2 and timeDiff measure
                // the time elapsed since then, which the throttle before the next request uses.
                DateTime exet = DateTime.Now;
                DateTime exet2 = DateTime.Now;

                // Format user and pass information for odata
                string encdodata = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Username.Trim() + ":" + Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Password.Trim();
                // The "user:password" pair is Base64-encoded with Encoding.Default, the system
                // ANSI code page, and sent below as "<OSchema> <base64>" in the Authorization
                // header, for example with a scheme of "Basic".
                encdodata = Convert.ToBase64String(Encoding.Default.GetBytes(encdodata));

                // OdataInsertBlock holds the pending INSERT statements, joined by line breaks,
                // until they are executed; Holder_Query holds a copy while a batch is being sent,
                // and it is cleared again afterwards.
                string OdataInsertBlock = string.Empty;
                string Holder_Query = string.Empty;

                #region "Odata control variable DS  2022.4.1"
                // Turns on the extraction-window check near the end of the loop; that check turns
                // this flag off when it finds no reason to widen the block.
                Default.DSCNTOdatExt = true;
                #endregion
                string curTag = string.Empty;
                string odataComandpk = String.Empty;
                // The request starts from the table's name in the data source's metadata; the text
                // after FROM in the load statement is used only when that name is empty.
                string strOdataCommand = Default.metadataObj[stmCurr.vStatement_DataSource_Key].tables[Default.InsTablename].name;
                string row = String.Empty;
                #region "Check TableName"
                if (String.IsNullOrEmpty(strOdataCommand))
                {
                    // The derived name is written back to InsTablename and to the statement, so
                    // later code that reads InsTablename, such as the messages and the date probe,
                    // uses the same name.
                    strOdataCommand = Default.DSUnBracket(RENBELIXMapping.TruncateAfterWord(stmCurr.Work_LoadStatement, "FROM"), false);
                    Default.InsTablename = strOdataCommand;
                    stmCurr.vStatement_DsTableName = strOdataCommand;
                }
                #endregion
                #region "Get Odata Host"
                string hostdodata = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OURL.Trim();
                // Check the url is end with
                if (!hostdodata.EndsWith("/"))
                {
                    // Without the trailing slash, joining the host with the resource would merge
                    // the last path segment with the table name, for example ".../svc" + "Orders"
                    // giving ".../svcOrders".
                    hostdodata = hostdodata.Trim() + "/";
                }
                #endregion

                string odataCommand = string.Empty;
                // Brackets are removed from the key-column list so that it can be placed directly
                // after "$orderby=" in the URL.
                stmCurr.Work_LoadPKColumns = Default.DSUnBracket(stmCurr.Work_LoadPKColumns, false).Trim();
                // Both branches add "$top=<page size> " unless $top is already present. Only this
                // branch adds ordering: either the prepared ComTablename text, which holds the
                // control filter and ordering, or "&$orderby=" plus the key columns. For example,
                // "Orders" with a page size of 1000 and key "OrderID" becomes "Orders?$top=1000
                // &$orderby=OrderID". The trailing space after the number is matched by the $top
                // rewrites further down.
                if ((!string.IsNullOrEmpty(stmCurr.Work_LoadPKColumns) || !string.IsNullOrEmpty(Default.ComTablename)))
                {
                    if (!strOdataCommand.Contains("$top"))
                    {
                        if (!strOdataCommand.Contains(fvarQuery))
                        {
                            strOdataCommand = strOdataCommand + fvarQuery + "$top=" + nReadBocks.ToString() + " ";
                        }
                        else
                        {
                            strOdataCommand = strOdataCommand + "$top=" + nReadBocks.ToString() + " ";
                        }
                    }

                    if (!string.IsNullOrEmpty(Default.ComTablename))
                    {
                        strOdataCommand = strOdataCommand + Default.ComTablename;
                    }
                    else
                    {
                        strOdataCommand = strOdataCommand + "&$orderby=" + stmCurr.Work_LoadPKColumns;
                    }

                    bflag = true;
                }
                else
                {
                    if (!strOdataCommand.Contains("$top"))
                    {
                        if (!strOdataCommand.Contains(fvarQuery))
                        {
                            strOdataCommand = strOdataCommand + fvarQuery + "$top=" + nReadBocks.ToString() + " ";
                        }
                        else
                        {
                            strOdataCommand = strOdataCommand + "$top=" + nReadBocks.ToString() + " ";
                        }
                    }
                    // Paging starts switched on in both branches; it is switched off later for
                    // tables without key or control columns and on several error paths.
                    bflag = true;
                }
                // Mixed-case And/Or next to spaces or parentheses are lowered to the OData logical
                // operators; DSReplace is called with a case-insensitive comparison.
                strOdataCommand = Default.DSReplace(strOdataCommand, ")And ", ")and ", StringComparison.CurrentCultureIgnoreCase);
                strOdataCommand = Default.DSReplace(strOdataCommand, " And(", " and(", StringComparison.CurrentCultureIgnoreCase);
                strOdataCommand = Default.DSReplace(strOdataCommand, ")And(", ")and(", StringComparison.CurrentCultureIgnoreCase);
                strOdataCommand = Default.DSReplace(strOdataCommand, " And ", " and ", StringComparison.CurrentCultureIgnoreCase);
                strOdataCommand = Default.DSReplace(strOdataCommand, ")Or ", ")or ", StringComparison.CurrentCultureIgnoreCase);
                strOdataCommand = Default.DSReplace(strOdataCommand, " Or(", " or(", StringComparison.CurrentCultureIgnoreCase);
                strOdataCommand = Default.DSReplace(strOdataCommand, ")Or(", ")or(", StringComparison.CurrentCultureIgnoreCase);
                strOdataCommand = Default.DSReplace(strOdataCommand, " or ", " or ", StringComparison.CurrentCultureIgnoreCase);
                // SQL clause keywords become OData query options: " WHERE " becomes "&$filter="
                // and " ORDER BY " becomes "&$orderby=", including the bracketed forms written
                // without a space.
                strOdataCommand = Default.DSReplace(strOdataCommand, " ORDER BY ", "&$orderby=", StringComparison.CurrentCultureIgnoreCase);
                strOdataCommand = Default.DSReplace(strOdataCommand, " WHERE ", "&$filter=", StringComparison.CurrentCultureIgnoreCase);
                strOdataCommand = Default.DSReplace(strOdataCommand, "ORDER BY[", "&$orderby=[", StringComparison.CurrentCultureIgnoreCase);
                strOdataCommand = Default.DSReplace(strOdataCommand, "WHERE[", "&$filter=[", StringComparison.CurrentCultureIgnoreCase);
                // Comparison operators are translated only when a single space stands on each
                // side, for example "Amount > 5" becomes "Amount gt 5"; "!=", "#" and "<>" all
                // become "ne". Forms without spaces such as "a>5" are left as they are.
                strOdataCommand = strOdataCommand.Replace(" < ", " lt ").Replace(" > ", " gt ").Replace(" >= ", " ge ");
                strOdataCommand = strOdataCommand.Replace(" <= ", " le ").Replace(" <> ", " ne ").Replace(" = ", " eq ");
                strOdataCommand = strOdataCommand.Replace(" != ", " ne ").Replace(" # ", " ne ").Replace(" <> ", " ne ");
                strOdataCommand = Default.DSUnBracket(strOdataCommand, false);
                string httpresults = string.Empty;
                string holdErrortag = string.Empty;
                bool bCheckOrder = true;
                bool bFirstFault = true;
                bool gflag = true;
                string endChars = string.Empty;
                string myAttrType = string.Empty;
                // endChars is the time-zone suffix appended to DateTime literals. With no captured
                // control value (DSOdt_DTCNT is empty) it comes from the data source's cached
                // offset. That cache is filled by probing the service only when the command holds
                // a DateTime' literal and nothing is cached yet.
                if (string.IsNullOrEmpty(Default.DSOdt_DTCNT))
                {
                    if (strOdataCommand.Contains("DateTime'") && string.IsNullOrEmpty(Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OdataLoadDSCharOffset))
                    {
                        // First probe: the newest row by the control column, sorted descending,
                        // read with Gettimezonex so that a real offset such as "+02:00" is kept.
                        endChars = GetEndCharsDate(hostdodata.Trim() + Default.InsTablename + "?$top=1&$select=" + Default.DSUnBracket(stmCurr.Work_DeltaColumnCntrl.Replace(", ", "],["), false) + "&$orderby=" + Default.DSUnBracket(stmCurr.Work_DeltaColumnCntrl.Replace(", ", "],["), false) + " desc", Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Username.Trim() + ":" + Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Password.Trim(), Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OSchema.ToString().Trim(), true);
                        if (string.IsNullOrEmpty(endChars))
                        {
                            // Second probe, used only when the first gives nothing: any single row
                            // of the control column without ordering, read with Gettimezone, which
                            // gives only "Z" or an empty string.
                            endChars = GetEndCharsDate(hostdodata.Trim() + Default.InsTablename + "?$top=1&$select=" + Default.DSUnBracket(stmCurr.Work_DeltaColumnCntrl.Replace(", ", "],["), false), Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Username.Trim() + ":" + Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Password.Trim(), Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OSchema.ToString().Trim(), false);
                        }
                        if (string.IsNullOrEmpty(endChars))
                        {
                            // Last probe: a fixed "Currency" entity set and its
                            // LastModifiedDateTime column. An empty result from all three probes
                            // leaves endChars empty.
                            endChars = GetEndCharsDate(hostdodata.Trim() + "Currency?$top=1&$select=LastModifiedDateTime", Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Username.Trim() + ":" + Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Password.Trim(), Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OSchema.ToString().Trim(), false);
                        }
                        // Caches the probe result on the data source, so later statements on the
                        // same source skip the probes.
                        Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OdataLoadDSCharOffset = endChars;
                    }
                    endChars = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OdataLoadDSCharOffset;
                }
                else
                {
                    // When a control value was captured earlier, its own suffix is used and also
                    // cached on the data source.
                    Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OdataLoadDSCharOffset = endChars = Gettimezonex(Default.DSOdt_DTCNT);
                }

                // Each DateTime'value' literal becomes value followed by the suffix. "DateTime'"
                // is 9 characters long, so Substring(dtind + 9) starts at the value; the closing
                // quote is then dropped. For example, DateTime'<value>' with endChars "Z" becomes
                // <value>Z. A literal without a closing quote makes IndexOf return -1, and the
                // Substring call then throws into the outer catch.
                if (strOdataCommand.Contains("DateTime'") && !string.IsNullOrEmpty(endChars))
                {
                    while (strOdataCommand.Contains("DateTime'"))
                    {
                        int dtind = strOdataCommand.IndexOf("DateTime'");
                        string pat = strOdataCommand.Substring(0, dtind);
                        string SuffXChare = strOdataCommand.Substring(dtind + 9);
                        dtind = SuffXChare.IndexOf("'");
                        SuffXChare = SuffXChare.Substring(0, dtind) + endChars + SuffXChare.Substring(dtind + 1);
                        strOdataCommand = pat + SuffXChare;
                    }
                }
                #region "Control other extraction methods"
                // Job types 2 and 3 are the ones with a control column: the message further down
                // names the 'Field' for type 2 and the 'Column with Last Modified Value' for type
                // 3.
                if (Default.DSinfo_JobType == 2 || Default.DSinfo_JobType == 3)
                {

                    decimal totalrecords = 0;
                    // The scalar query declares @count as 0 and selects it, with a one-hour
                    // timeout.
                    totalrecords = Convert.ToDecimal(Default.DataWarehouse_ExecuteScalar(@"DECLARE @count int = 0;
                                                    Select @count;", 3600));
                    // Expanding the page needs a positive count and block mode switched on by
                    // MountControls.
                    if (totalrecords > 0 && Default.DSCNTODFgBlc == true)
                    {
                        #region "LMDT BLOCK"
                        if (!Default.DSCNTODFgBlc)
                        {
                            totalrecords = Convert.ToDecimal(Default.DataWarehouse_ExecuteScalar(@"
                                            DECLARE @count int = 0;
                                            Select @count;", 3600));

                            if (!string.IsNullOrEmpty(Default.DSinfo_DTCNT))
                            {
                                int azo = Default.DSCNTODBlcFS;
                                if (totalrecords >= Convert.ToDecimal(Default.DSCNTBLOCKFT))
                                {
                                    // The page grows to (ceiling(count / block size) + 1) times
                                    // the page size. For example, with 25,000 rows, a block of
                                    // 10,000 and a page of 1,000, the result is (3 + 1) * 1,000 =
                                    // 4,000. When the new page reaches the block size, the block
                                    // is raised to 110 percent of the page.
                                    nReadBocks = (long)(((double)Math.Ceiling(totalrecords / Default.DSCNTBLOCKFT) + 1) * nReadBocks);
                                    Default.DSCNTODBlcFS = (int)nReadBocks;
                                    if (Default.DSCNTODBlcFS >= Default.DSCNTBLOCKFT)
                                    {
                                        Default.DSCNTBLOCKFT = (int)(Default.DSCNTODBlcFS * 1.1);
                                    }

                                    if (Default.DSinfo_LoadConstant != "")
                                    {
                                        Default.DSUtilLog(Default.DSinfo_Name_Statement + ": There are more than " + totalrecords.ToString("#,##0") + " rows where (" + stmCurr.Work_DeltaColumnCntrl + Default.DSinfo_FDTCNT + "). Expanding the extraction page to " + Default.DSCNTODBlcFS.ToString("#,##0") + " rows, block (" + Default.DSCNTBLOCKFT.ToString("#,##0") + " rows).", "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);
                                    }
                                    else
                                    {
                                        Default.ComandResult = LoadName + " - The delta extraction filter requires an Extraction Block expansion from " + Default.DSCNTODBlcFS.ToString("#,##0") + " to " + nReadBocks.ToString("#,##0") + " rows.\r\n";
                                    }
                                    // The $top value in the URL is rewritten in both of its forms,
                                    // followed by a space or by "&", so that the request uses the
                                    // expanded page size.
                                    strOdataCommand = strOdataCommand.Replace("$top=" + azo.ToString().Trim() + " ", "$top=" + nReadBocks.ToString().Trim() + " ");
                                    strOdataCommand = strOdataCommand.Replace("$top=" + azo.ToString().Trim() + "&", "$top=" + nReadBocks.ToString().Trim() + "&");
                                }
                            }
                            else
                            {
                                // Without expansion, the number of pages per block falls back to
                                // the configured default DSCNTODBlocS.
                                Default.DSCNTODBlcPS = Default.DSCNTODBlocS;
                            }


                        }
                        else if (string.IsNullOrEmpty(Default.DSinfo_DTCNT))
                        {
                            Default.DSCNTODBlcPS = Default.DSCNTODBlocS;
                        }
                        #endregion
                    }
                }
                #endregion

                // Makes sure the XML or JSON format is logged only once per call.
                bool bLogFormat = true;
                nest = 0;
                // Each pass requests one page or retries one; the loop ends only through break,
                // after cancellation, a final error, a short page, the block limit or paging being
                // switched off.
                while (true)
                {
                    if (nRetry > 0)
                    {
                        Default.DSTskEvCpLine = "         Retry #" + nRetry.ToString().Trim() + " - " + LoadName.ToString();
                    }
                    // ThrowIfCancellationRequested throws once the shared token is cancelled; each
                    // catch of this kind turns that into DSBulkCopyConfirm = -1 and leaves the
                    // page loop.
                    try
                    {
                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                    }
                    catch
                    {
                        DSBulkCopyConfirm = -1;
                        break;
                    }
                    try
                    {
                        //Prepare command
                        odataComandpk = strOdataCommand;
                        // With neither a key nor a control column the bare table name is requested
                        // without ordering or paging, and the loop ends after this single
                        // response.
                        if (string.IsNullOrEmpty(stmCurr.Work_LoadPKColumns) && string.IsNullOrEmpty(stmCurr.Work_DeltaColumnCntrl))
                        {
                            odataComandpk = Default.metadataObj[stmCurr.vStatement_DataSource_Key].tables[Default.InsTablename].name;
                            bCheckOrder = false;
                            bflag = false;
                        }
                        else
                        {
                            if (bflag)
                            {
                                // The offset goes in front of $top. For example, with a skip of
                                // 2000, "Orders?$top=1000 ..." becomes
                                // "Orders?$skip=2000&$top=1000 ...". The "&$top" form is used when
                                // another option, such as an inserted $select, already opens the
                                // query.
                                if (Default.DSOdt_SkipCnt > 0)
                                {
                                    if (gflag)
                                    {
                                        odataComandpk = odataComandpk.Replace(fvarQuery + "$top", fvarQuery + "$skip=" + Default.DSOdt_SkipCnt.ToString().Trim() + "&$top");
                                    }
                                    else if (odataComandpk.Contains(fvarQuery + "$top"))
                                    {
                                        odataComandpk = odataComandpk.Replace(fvarQuery + "$top", fvarQuery + "$skip=" + Default.DSOdt_SkipCnt.ToString().Trim() + "&$top");
                                    }
                                    else
                                    {
                                        odataComandpk = odataComandpk.Replace("&$top", "&$skip=" + Default.DSOdt_SkipCnt.ToString().Trim() + "&$top");
                                    }
                                }
                            }
                        }
                        odataCommand = hostdodata + odataComandpk;
                        HttpWebRequest httpRequest = null;
                        WebResponse httpResponse = null;
                        TimeSpan timeDiff;

                        try
                        {
                            try
                            {
                                Default.cancelToken.Token.ThrowIfCancellationRequested();
                            }
                            catch
                            {
                                DSBulkCopyConfirm = -1;
                                break;
                            }
                            // Create and configure HTTP Request 
                            try
                            {
                                Default.cancelToken.Token.ThrowIfCancellationRequested();
                            }
                            catch
                            {
                                DSBulkCopyConfirm = -1;
                                break;
                            }
                            // Each request has a 300,000 ms (five-minute) timeout and a fresh
                            // connection (KeepAlive off), and it carries the Authorization header
                            // built above.
                            httpRequest = (HttpWebRequest)WebRequest.Create(odataCommand);
                            httpRequest.Timeout = 300000;
                            httpRequest.KeepAlive = false;
                            httpRequest.Headers["Authorization"] = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OSchema.ToString().Trim() + " " + encdodata;
                            Default.DSUtilLog("            " + httpRequest.RequestUri.ToString(), "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);
                            // Get HTTP Response 
                            httpResponse = httpRequest.GetResponse();
                            // The response format is chosen from the upper-cased Content-Type: a
                            // header containing XML or HTML means the XML feed parser, anything
                            // else means JSON. A response without that header makes this line
                            // throw into the request catch below.
                            httpresults = httpResponse.Headers["Content-Type"].ToString().ToUpper();
                            try
                            {
                                Default.cancelToken.Token.ThrowIfCancellationRequested();
                            }
                            catch
                            {
                                DSBulkCopyConfirm = -1;
                                break;
                            }
                            // gflag starts true, meaning XML; it turns false at the first response
                            // of another type, and nothing in this method sets it back to true.
                            if (gflag && (!httpresults.Contains("XML") && !httpresults.Contains("HTML")))
                            {
                                gflag = false;
                            }
                            if (!gflag)
                            {
                                // In JSON mode, for a retried request with paging off and no
                                // ordering, jobs other than types 2 and 3 end the loop here
                                // without loading the response.
                                if (!bflag && !strOdataCommand.Contains("$orderby"))
                                {
                                    if (Default.DSinfo_JobType != 2 && Default.DSinfo_JobType != 3)
                                    {
                                        if (nRetry > 0)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                            // On the first XML page, when paging is on but no "&$orderby=" was
                            // given, the command is cut back to the bare table name before "?$top"
                            // and paging is switched off. The response already received is still
                            // processed. The cut throws if "?$top" is absent, for example when the
                            // query already had a "?".
                            if (Default.DSOdt_SkipCnt == 0 && bCheckOrder && (bflag && (httpresults.Contains("XML") && !strOdataCommand.Contains("&$orderby=") )))
                            {
                                Default.DSCNTODFSkip = true;
                                holdErrortag = string.Empty;
                                bflag = false;
                                strOdataCommand = strOdataCommand.Substring(0, strOdataCommand.IndexOf("?$top"));
                            }
                            if (gflag && (!httpresults.Contains("XML") && !httpresults.Contains("HTML")))
                            {//JSON FORMAT
                                gflag = false;

                                // The same DateTime literal rewrite as before the loop, so that a
                                // JSON endpoint gets plain values followed by the suffix.
                                while (strOdataCommand.Contains("DateTime'"))
                                {
                                    int dtind = strOdataCommand.IndexOf("DateTime'");
                                    string pat = strOdataCommand.Substring(0, dtind);
                                    string SuffXChare = strOdataCommand.Substring(dtind + 9);
                                    dtind = SuffXChare.IndexOf("'");
                                    SuffXChare = SuffXChare.Substring(0, dtind) + endChars + SuffXChare.Substring(dtind + 1);
                                    strOdataCommand = pat + SuffXChare;
                                }
                                // Limits a JSON request to the control columns by inserting
                                // "$select=A,B,C" before $top, then drops this response and asks
                                // again with the new URL.
                                if (strOdataCommand.Contains("?$top"))
                                {
                                    foreach (String ColsName in stmCurr.Work_CtrlColumnName)
                                    {
                                        holdErrortag = holdErrortag + "," + ColsName;
                                    }
                                    holdErrortag = "$select=" + holdErrortag.Substring(1);
                                    strOdataCommand = strOdataCommand.Replace(fvarQuery + "$top", fvarQuery + holdErrortag + "&$top");
                                }
                                if (!gflag)
                                {
                                    httpResponse.Close();
                                    continue;
                                }
                            }
                            // Throttle between pages: when a later page comes back sooner than
                            // SLTime after exet, the thread sleeps for the remaining time. This
                            // uses only the Milliseconds component of the elapsed time; for
                            // example, with SLTime 500 and 200 ms elapsed it sleeps 300 ms.
                            if (bflag && Default.DSOdt_SkipCnt > 0)
                            {
                                #region "Avoid worng record by consecutive page flood #2"
                                exet2 = DateTime.Now;
                                timeDiff = exet2.Subtract(exet);
                                if (timeDiff.Milliseconds < SLTime)
                                {
                                    Thread.Sleep(SLTime - timeDiff.Milliseconds);
                                }
                                #endregion
                            }
                        }
                        catch (Exception e)
                        {
                            // Errors whose message mentions "remot" (as in remote), other than
                            // HTTP 500, get up to three reconnection attempts. Each waits 15000 -
                            // nRetry * 3000 ms, so 15 s at nRetry 0 and 12 s at nRetry 1, and the
                            // status line shows the attempt number meanwhile.
                            if (e.Message.Contains("remot") && !e.Message.Contains("(500)") && nest < 3)
                            {
                                nest++;
                                string hle = Default.DSTskEvCpLine;
                                Default.DSTskEvCpLine = string.Format("{0}, Reestablishing the connection #{1}", Default.DSTskEvCpLine, nest);
                                Thread.Sleep(15000 - nRetry * 3000);
                                Default.DSTskEvCpLine = hle;
                                continue;
                            }
                            // The handlers below run in order, and the first one that matches
                            // decides between retrying with a changed URL, stopping with a
                            // message, or ending silently.
                            Default.DSUtilLog("            " + odataCommand + ", " + Default.DSinfo_Name_Statement + " failed command." + e.Message, "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);
                            nRetry++;
                            // If a $select list was added for JSON, the failure removes it and the
                            // request is made again without it.
                            if (!gflag && !string.IsNullOrEmpty(holdErrortag))
                            {
                                if (strOdataCommand.Contains(fvarQuery + holdErrortag))
                                {
                                    strOdataCommand = strOdataCommand.Replace(fvarQuery + holdErrortag + "&$top", fvarQuery + "$top");
                                    holdErrortag = string.Empty;
                                }
                                continue;
                            }
                            // On the first failure with a 500 or a time-out, when nothing has been
                            // loaded yet, the text after the last comma of the whole URL is
                            // dropped and the retry counter restarts. For example, "&$orderby=A,B"
                            // becomes "&$orderby=A"; a simpler sort may then succeed.
                            if (nRetry == 1 && strOdataCommand.Contains("$orderby") && strOdataCommand.Contains(","))
                            {
                                if (e.Message.Contains("500") || e.Message.ToLower().Contains("timed out"))
                                {
                                    if (qtCommit == 0 && Default.DSOdt_SkipCnt == 0)
                                    {
                                        strOdataCommand = strOdataCommand.Substring(0, strOdataCommand.LastIndexOf(","));
                                        nRetry = 0;
                                        continue;
                                    }
                                }
                            }
                            // HTTP 400 handling: first the same trimming of the sort list, then,
                            // on the first failure, a rewrite of any remaining DateTime literals.
                            // Finally, if nothing has been loaded yet, the last comma-separated
                            // part is trimmed on every later 400 as well.
                            if (e.Message.Contains("400"))
                            {
                                if ((nRetry == 1 && strOdataCommand.Contains("$orderby")) && strOdataCommand.Contains(",") && Default.DSStringOccur(strOdataCommand, ",") >= 1 && qtCommit == 0 && Default.DSOdt_SkipCnt == 0)
                                {
                                    strOdataCommand = strOdataCommand.Substring(0, strOdataCommand.LastIndexOf(","));
                                    nRetry = 0;
                                    continue;
                                }
                                if ((nRetry == 1 && strOdataCommand.Contains("DateTime'")))
                                {
                                    while (strOdataCommand.Contains("DateTime'"))
                                    {
                                        int dtind = strOdataCommand.IndexOf("DateTime'");
                                        string pat = strOdataCommand.Substring(0, dtind);
                                        string SuffXChare = strOdataCommand.Substring(dtind + 9);
                                        dtind = SuffXChare.IndexOf("'");
                                        SuffXChare = SuffXChare.Substring(0, dtind) + endChars + SuffXChare.Substring(dtind + 1);
                                        strOdataCommand = pat + SuffXChare;
                                    }
                                    continue;
                                }
                                if ((qtCommit == 0 && Default.DSOdt_SkipCnt == 0 && strOdataCommand.Contains("$orderby")) && strOdataCommand.Contains(","))
                                {
                                    strOdataCommand = strOdataCommand.Substring(0, strOdataCommand.LastIndexOf(","));
                                    continue;
                                }
                            }
                            // After more than two failed 500 requests in a block-skip load with
                            // ordering, rows already present in the statement's _Temp2 table allow
                            // a forced logical end of file. Block mode is switched off and EOF is
                            // set, so the load can go on with the rows already read.
                            if ((nRetry > 2 && Default.DSCNTODFSkip) && (e.Message.Contains("500") && strOdataCommand.Contains("$orderby")))
                            {
                                string wsl = Default.DSUnBracket(Default.vDataWarehouse_Out_Schema.ToString().Trim(), false);
                                if (Default.DataWarehouse_Count(Default.DSUnBracket(Default.DSinfo_Name_Statement, false) + "_Temp2", wsl) > 0)
                                {
                                    Default.DSUtilLog("              " + stmCurr.vStatement_Name_Statement + ", Inability to read more rows in this table, forcing a logical EOF, to continue with controlled load.", e.Message, Default.gAppCnstETLProdNam, 0, true, Default.gAppFlagDebugMapping_on, false, false);
                                    Default.DSCNTODFgBlc = false;
                                    Default.DSCNTOdatEOF = true;
                                    Thread.Sleep(200);
                                    break;
                                }

                            }
                            // More than three 500 errors without ordering, on a table that has a
                            // control column, end the load with an Odata[0101] message. The
                            // message names the table and the control and key columns. FIK is the
                            // key list with the control column removed, for example key
                            // "Id,Modified" with control column "Modified" gives "Id".
                            if ((nRetry > 3 && e.Message.Contains("500")) && !strOdataCommand.Contains("$orderby") && !string.IsNullOrEmpty(stmCurr.Work_DeltaColumnCntrl))
                            {

                                string FIK = stmCurr.Work_LoadPKColumns.Replace("," + stmCurr.Work_DeltaColumnCntrl, "").Replace(stmCurr.Work_DeltaColumnCntrl + ",", "").Replace(stmCurr.Work_DeltaColumnCntrl, "");
                                string MSG = "Check if the table '" + Default.InsTablename + "' or the column selected in the filed " + (Default.DSinfo_JobType == 2 ? "'Field' " + stmCurr.Work_DeltaColumnCntrl : (Default.DSinfo_JobType == 3 ? "'Column with Last Modified Value' " + stmCurr.Work_DeltaColumnCntrl + " or the columns selected in the field 'Unique Key' " + FIK : "")) + " are available for data extraction. " + e.Message;
                                // Single quotes in the message are turned into double quotes
                                // before it is logged and kept as the result.
                                MSG = MSG.Replace("'", "\"");
                                Default.DSUtilLog(MSG, e.Message, Default.gAppCnstETLProdNam, 0, true, Default.gAppFlagDebugMapping_on, false, false);
                                LocalComandResult = LocalComandResult + "||Odata[0101] - " + MSG;
                                DSBulkCopyConfirm = -1;
                                break;
                            }
                            // A remote-server message with no parenthesis, so without a status
                            // such as "(500)", ends the load. More than two reconnection attempts
                            // select the "not available at the moment" wording, otherwise the
                            // wording says the contents are not available for this user.
                            if (e.Message.Contains("remot") && !e.Message.Contains(")") && e.Message.Contains("serv"))
                            {
                                LocalComandResult = LocalComandResult + string.Format("||Odata[0100.{0}] - The contents of table {1} {2}{3}{4}", DSToolkit.LineNumber(), Default.InsTablename, (nest > 2 ? "is not available at the moment." : "are not available for this user."), Default.gAppCstLineBreak, e.Message);
                                DSBulkCopyConfirm = -1;
                                break;
                            }
                            // Any other error except 404 and 403 is retried after 200 ms while
                            // nRetry is below 4, so nRetry values 1 to 3 retry and the fourth
                            // failure falls through.
                            if (nRetry < 4 && (!e.Message.Contains("404") && !e.Message.Contains("403")))
                            {
                                Thread.Sleep(200);
                                continue;
                            }
                            // With nothing loaded yet, a sort list that still has several columns
                            // loses its last column, and the request is made again.
                            if (qtCommit == 0 && Default.DSOdt_SkipCnt == 0 && strOdataCommand.Contains("$orderby") && strOdataCommand.Substring(strOdataCommand.LastIndexOf("&$orderby")).Contains(","))
                            {
                                strOdataCommand = strOdataCommand.Substring(0, strOdataCommand.LastIndexOf(","));
                                continue;
                            }
                            // A sort on a single column is replaced by the key columns when that
                            // column is the control column; otherwise the whole $orderby is
                            // dropped before the next attempt.
                            if ((qtCommit == 0 && Default.DSOdt_SkipCnt == 0 && strOdataCommand.Contains("$orderby")))
                            {
                                if (strOdataCommand.Substring(strOdataCommand.LastIndexOf("&$orderby")).Contains(stmCurr.Work_DeltaColumnCntrl) && stmCurr.Work_DeltaColumnCntrl != "")
                                {
                                    strOdataCommand = strOdataCommand.Substring(0, strOdataCommand.LastIndexOf("&$orderby")) + strOdataCommand.Substring(strOdataCommand.LastIndexOf("&$orderby")).Replace(stmCurr.Work_DeltaColumnCntrl, stmCurr.Work_LoadPKColumns);
                                }
                                else
                                {
                                    strOdataCommand = strOdataCommand.Substring(0, strOdataCommand.LastIndexOf("&$orderby"));
                                }
                                continue;
                            }
                            // The last handler records an Odata[0100] message and -1, except when
                            // either text mentions " large", or when a time-out occurs on a
                            // request without $orderby, which just stops. The "||" separator is
                            // left out when the command has a filter, unless the message names a
                            // remote server.
                            if (!LocalComandResult.ToLower().Contains(" large") && !e.Message.ToLower().Contains(" large"))
                            {
                                if (!e.Message.ToLower().Contains(" timed out") || strOdataCommand.Contains("$orderby"))
                                {
                                    LocalComandResult = LocalComandResult + string.Format("{0}Odata[0100.{1}] - The contents of table {2} are not available for this user. {3}{4}", ((strOdataCommand.Contains("&$filter") && (!e.Message.Contains("remot") || !e.Message.Contains("serv"))) ? "" : "||"), DSToolkit.LineNumber(), Default.InsTablename, Default.gAppCstLineBreak, e.Message);
                                    DSBulkCopyConfirm = -1;
                                }
                            }
                            break;
                        }
                        // A successful response starts the page with fresh retry, row and batch
                        // counters.
                        nRetry = 0;
                        qtCommit = 0;
                        nest = 0;
                        OdataInsertBlock = string.Empty;
                        Holder_Query = string.Empty;
                        #region "Cancel button"
                        try
                        {
                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                        }
                        catch
                        {
                            DSBulkCopyConfirm = -1;
                        }
                        #endregion
                        // A page is loaded only while the result flag is still 0; any cancellation
                        // detected just above skips the load.
                        if (DSBulkCopyConfirm == 0)
                        {
                            if (gflag && (!httpresults.Contains("XML") && !httpresults.Contains("HTML")))
                            {
                                gflag = false;
                            }
                            if (gflag)
                            {
                                if (bLogFormat)
                                {
                                    bLogFormat = false;
                                    Default.DSUtilLog("OData V3 - XML Load", "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);
                                }
                                #region "Create XML Load - OData V3"
                                // CheckCharacters is false, so characters that are not valid in
                                // XML inside a value do not stop the reader.
                                XmlUrlResolver xurlres = new XmlUrlResolver();
                                XmlReaderSettings readerSettingshSource = new XmlReaderSettings
                                {
                                    XmlResolver = xurlres,
                                    CheckCharacters = false,
                                };
                                Stream OdataStream = httpResponse.GetResponseStream();
                                XmlReader readerhSource = XmlReader.Create(OdataStream, readerSettingshSource);
                                #endregion
                                #region "Throwing the stream Odata != DataTable"
                                // Errors raised by the reader itself, such as a broken stream in
                                // mid-page, go to the catch below, which keeps the rows read so
                                // far and decides whether to re-read, skip or fail.
                                try
                                {
                                    exet = DateTime.Now;
                                    exet2 = DateTime.Now;
                                    // A small state machine over XML nodes: curTag is "" before
                                    // the first entry, "entry" inside it until the first property,
                                    // and the "d:" property name while a value is expected. A new
                                    // entry element that arrives after a property finishes the row
                                    // built so far.
                                    while (readerhSource.Read())
                                    {
                                        try
                                        {
                                            switch (readerhSource.NodeType)
                                            {
                                                //Only elements have
                                                case XmlNodeType.Element:
                                                    //Tag "d:element" the content of "#text" is set
                                                    if ((readerhSource.Name == CtrlTablesField))
                                                    {
                                                        //If it is the start of a line
                                                        if (curTag == "" || curTag.Contains(ReferenceField))
                                                        {
                                                            // A non-empty row means the previous entry is
                                                            // complete, so it is turned into an INSERT before
                                                            // the new entry starts.
                                                            if (row != "")
                                                            {
                                                                #region "Avoid worng record by consecutive page flood"
                                                                exet2 = DateTime.Now;
                                                                timeDiff = exet2.Subtract(exet);
                                                                #endregion
                                                                foreach (string ColunmName in stmCurr.Work_CtrlColumnName)
                                                                {
                                                                    //If that column is not in this line, you have to add a blank to make the "batch" work.
                                                                    if (!ColumsNullListt.Contains("[" + ColunmName + "]") && stmCurr.Work_LoadPKColumns.Contains("[" + ColunmName + "]"))
                                                                    {
                                                                        ColumsNullListt = ColumsNullListt + ComaChar + "[" + ColunmName + "]";
                                                                        int ind = stmCurr.Work_CtrlColumnName.FindIndex(element => element.Equals(ColunmName, StringComparison.CurrentCultureIgnoreCase));
                                                                        if (ind >= 0)
                                                                        {
                                                                            myAttrType = stmCurr.Work_CtrlColumnType[ind];
                                                                            if (myAttrType == "N" || myAttrType == "I" || myAttrType == "L")
                                                                            {
                                                                                fvarValues = "0";
                                                                            }
                                                                            else
                                                                            {
                                                                                fvarValues = "''";
                                                                            }
                                                                            row = row + ComaChar + fvarValues;
                                                                        }
                                                                    }
                                                                }
                                                                #region "Tratar o gerenciador de inserção"                                                            
                                                                //Prepare the statement
                                                                OdataInsertBlock = OdataInsertBlock + Default.gAppCstLineBreak + "INSERT INTO " + Default.DSCNTOutTgtName + " (" + ColumsNullListt + ") VALUES (" + row + ");";
                                                                row = string.Empty;
                                                                ColumsNullListt = string.Empty;
                                                                // qtCommit counts the rows of this page, while
                                                                // DSCNTODCoutL is the running total for the whole
                                                                // load that the progress title shows.
                                                                qtCommit++;
                                                                Default.DSCNTODCoutL++;
                                                                //If the current statement's size < SetSQLRowsMax, go to next or, when the window size is reached,
                                                                //the block is sent;
                                                                if (SetSQLRowsMax <= count)
                                                                {
                                                                    while (Holder_Query != string.Empty)
                                                                    {
                                                                        Thread.Sleep(100);
                                                                    }
                                                                    // Doubled brackets are collapsed, for example
                                                                    // "[[Id]]" becomes "[Id]", for column names that
                                                                    // already carried brackets.
                                                                    OdataInsertBlock = OdataInsertBlock.Replace("[[", "[").Replace("]]", "]");
                                                                    Holder_Query = OdataInsertBlock;
                                                                    Default.sDataWarehouse_SqlCommand.CommandText = OdataInsertBlock.Replace("[[", "[").Replace("]]", "]") ?? "";
                                                                    // A failed execute checks sys.objects for the target
                                                                    // table. When the table is missing and no DW404
                                                                    // error has been recorded yet, an access-denied
                                                                    // message is added. The execution result is always
                                                                    // appended, and paging is switched off, so the loop
                                                                    // stops after this page.
                                                                    if (Default.DataWarehouse_Execute(Default.sDataWarehouse_SqlCommand, DSToolkit.LineNumber(), 1600))
                                                                    {
                                                                        Default.sDataWarehouse_SqlCommand.CommandText = string.Empty;
                                                                    }
                                                                    else
                                                                    {
                                                                        if (!Default.ComandResult.Contains("DW404") && Default.DataWarehouse_ExecuteScalar("SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE object_id = OBJECT_ID(N'" + Default.DSCNTOutTgtName + "') AND type in (N'U')", 1500) == 0)
                                                                        {
                                                                            LocalComandResult = LocalComandResult + "||[DS ERROR: DW404,WOdata] Failed to load the table " + Default.DSCNTOutTgtName + " into the target database. The access was denied. Contact Pelvotor support.Contact support@vendor.example for assistance.\r\n";
                                                                        }
                                                                        LocalComandResult = LocalComandResult + Default.ExecDW_Result;
                                                                        bFirstRead = false;
                                                                        bflag = false;

                                                                    }
                                                                    // In block mode each executed batch counts toward
                                                                    // DSCNTODCoutB; the block ends when that count
                                                                    // reaches DSCNTODBlcPS.
                                                                    if (Default.DSCNTODFgBlc)
                                                                    {
                                                                        Default.DSCNTODCoutB = Default.DSCNTODCoutB + 1;
                                                                    }
                                                                    // When paging runs with a carried-over offset
                                                                    // (DSOdt_SkipCnt2), the title shows that offset plus
                                                                    // the current skip plus this page's rows; otherwise
                                                                    // it shows the running total.
                                                                    Default.DSTskTitleInf = LoadName.ToString() + "\r\n" + ((bflag && Default.DSOdt_SkipCnt2 > 0) ? Default.DSOdt_SkipCnt2 + Default.DSOdt_SkipCnt + qtCommit : Default.DSCNTODCoutL).ToString("#,##0") + " rows loaded";
                                                                    Holder_Query = string.Empty;
                                                                    nPJ = 0;
                                                                    OdataInsertBlock = string.Empty;
                                                                    row = string.Empty;
                                                                    ColumsNullListt = string.Empty;
                                                                    exet2 = DateTime.Now;
                                                                    timeDiff = exet2.Subtract(exet);
                                                                    count = 0;
                                                                    nRowsLoaded = 0;
                                                                    exet = DateTime.Now;
                                                                }
                                                                else
                                                                {
                                                                    // When reading without paging, the thread pauses for
                                                                    // SLTime after each group of SetSQLRowsMaxConst
                                                                    // rows, to spread the load on the service.
                                                                    if (!bflag && SetSQLRowsMaxConst <= nRowsLoaded)
                                                                    {
                                                                        SetSQLRowsMax = SetSQLRowsMaxConst;
                                                                        nRowsLoaded = 0;
                                                                        Thread.Sleep(SLTime);
                                                                    }
                                                                }
                                                                Default.DSCNTOdatEOF = false;
                                                                #endregion
                                                                #region "Cancel button"
                                                                // Inside the switch, this break leaves only the
                                                                // switch; the cancellation check after the switch
                                                                // then ends the read loop.
                                                                try
                                                                {
                                                                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                                                                }
                                                                catch
                                                                {
                                                                    break;
                                                                }
                                                                #endregion
                                                            }
                                                            nRowsLoaded++;
                                                            count++;
                                                        }
                                                    }
                                                    //Read the column name
                                                    if (readerhSource.Name == CtrlTablesField)
                                                    {
                                                        //The tag is already set up
                                                        if (curTag == readerhSource.Name || curTag.Contains(ReferenceField))
                                                        {
                                                            curTag = "";
                                                        }
                                                        else
                                                        {
                                                            curTag = readerhSource.Name;
                                                        }
                                                    }
                                                    else if (readerhSource.Name.Contains(ReferenceField))
                                                    {
                                                        curTag = readerhSource.Name;
                                                    }
                                                    break;
                                                //Statement content
                                                case XmlNodeType.Text: //Display the text in each element.
                                                    //Get the content
                                                    if (curTag != "" && curTag.Contains(ReferenceField))
                                                    {
                                                        // The column name is the element name without the
                                                        // "d:" prefix, upper-cased, and it is matched
                                                        // without regard to case against the control column
                                                        // list. Properties that are not in the list are
                                                        // skipped with continue.
                                                        string GetColunmValue = curTag.Replace(ReferenceField, "").ToUpper();
                                                        int ind = stmCurr.Work_CtrlColumnName.FindIndex(element => element.Equals(GetColunmValue, StringComparison.CurrentCultureIgnoreCase));
                                                        // Get index of value in list
                                                        if (ind < 0)
                                                        {
                                                            continue;
                                                        }
                                                        string val = readerhSource.Value.ToString().TrimEnd();
                                                        val = Default.DSQuotMarks(val.TrimEnd());
                                                        // Only values longer than 250 characters are cut
                                                        // here. For a target type such as "nvarchar(100)"
                                                        // the number in parentheses is parsed and the value
                                                        // is cut to 100. Types containing max or text are
                                                        // kept whole. A type that cannot be parsed, such as
                                                        // "char" without a length, falls back to 250
                                                        // characters.
                                                        if (val.Length > 250)
                                                        {
                                                            try
                                                            {
                                                                switch (stmCurr.vStamentColumnsList[ind].TargetType.ToLower())
                                                                {
                                                                    case var expression when expression.Contains("max"):
                                                                        break;
                                                                    case var expression when expression.Contains("text"):
                                                                        break;
                                                                    case var expression when expression.Contains("char"):
                                                                        int replacementLength = int.Parse(expression.Substring(expression.LastIndexOf("(") + 1).Replace(")", ""));
                                                                        if (val.Length > replacementLength)
                                                                        {
                                                                            val = val.Substring(0, replacementLength);
                                                                        }
                                                                        break;
                                                                }
                                                            }
                                                            catch
                                                            {
                                                                val = val.Substring(0, 250);
                                                            }
                                                        }
                                                        fvarValues = val;
                                                        myAttrType = stmCurr.Work_CtrlColumnType[ind];
                                                        // Formats SQL literals by type code. For C and any
                                                        // unknown code the value is quoted. For N and I,
                                                        // true/false become 1/0 and NumericLiteral decides
                                                        // whether the value is quoted. For L, only "true"
                                                        // gives 1 and everything else gives 0. T and D are
                                                        // handled as dates.
                                                        switch (myAttrType)
                                                        {
                                                            case "C":
                                                                fvarValues = "'" + fvarValues.TrimEnd() + "'";
                                                                break;
                                                            case "N":
                                                            case "I":
                                                                if (fvarValues.ToLower() == "true")
                                                                {
                                                                    fvarValues = "1";
                                                                }
                                                                else
                                                                {
                                                                    if (fvarValues.ToLower() == "false")
                                                                    {
                                                                        fvarValues = "0";
                                                                    }
                                                                }
                                                                fvarValues = NumericLiteral(fvarValues);
                                                                break;
                                                            case "L":
                                                                fvarValues = fvarValues.ToLower() == "true" ? "1" : "0";
                                                                break;
                                                            case "T":
                                                            case "D":
                                                                fvarValues = fvarValues.Trim();
                                                                // The first date seen fills an empty suffix through
                                                                // Gettimezone, and the suffix is cached on the data
                                                                // source. A value in the control column is also
                                                                // stored in DSOdt_DTCNT, so that the last one seen
                                                                // is available for the next run.
                                                                if (string.IsNullOrEmpty(endChars))
                                                                {
                                                                    Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OdataLoadDSCharOffset = endChars = Gettimezone(fvarValues);
                                                                }
                                                                if (Default.DSLowerUnBracket(stmCurr.Work_CtrlColumnName[ind]) == Default.DSLowerUnBracket(stmCurr.Work_DeltaColumnCntrl))
                                                                {
                                                                    Default.DSOdt_DTCNT = fvarValues;
                                                                }
                                                                // A value of the form
                                                                // yyyy-MM-ddTHH:mm:ss.ffffff+hh:mm is cut to its
                                                                // first 23 characters, yyyy-MM-ddTHH:mm:ss.fff, and
                                                                // every T then becomes a space before quoting.
                                                                if (fvarValues.Length > 23)
                                                                {
                                                                    fvarValues = fvarValues.Substring(0, 23);
                                                                }
                                                                fvarValues = "'" + fvarValues.TrimEnd().Replace("T", " ") + "'";
                                                                break;
                                                            default:
                                                                fvarValues = "'" + fvarValues.TrimEnd() + "'";
                                                                break;
                                                        }
                                                        // The column list and the value list grow in step,
                                                        // so the nth bracketed name always matches the nth
                                                        // value in the INSERT.
                                                        if (row == string.Empty)
                                                        {
                                                            ColumsNullListt = "[" + stmCurr.Work_CtrlColumnName[ind] + "]";
                                                            row = fvarValues;
                                                        }
                                                        else
                                                        {
                                                            ColumsNullListt = ColumsNullListt + ComaChar + "[" + stmCurr.Work_CtrlColumnName[ind] + "]";
                                                            row = row + ComaChar + fvarValues;
                                                        }
                                                    }
                                                    break;
                                            }
                                            #region "Cancel button"
                                            try
                                            {
                                                Default.cancelToken.Token.ThrowIfCancellationRequested();
                                            }
                                            catch
                                            {
                                                break;
                                            }
                                            #endregion
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    // Rows are normally written only when the next entry starts,
                                    // so the last entry of the page is finished here, after the
                                    // reader reaches the end.
                                    if (row != "")
                                    {
                                        foreach (string ColunmName in stmCurr.Work_CtrlColumnName)
                                        {
                                            //If that column is not in this line, you have to add a blank to make the "batch" work.
                                            if (!ColumsNullListt.Contains("[" + ColunmName + "]") && stmCurr.Work_LoadPKColumns.Contains("[" + ColunmName + "]"))
                                            {
                                                ColumsNullListt = ColumsNullListt + ComaChar + "[" + ColunmName + "]";
                                                int ind = stmCurr.Work_CtrlColumnName.FindIndex(element => element.Equals(ColunmName, StringComparison.CurrentCultureIgnoreCase));
                                                if (ind < 0)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    myAttrType = stmCurr.Work_CtrlColumnType[ind];
                                                    if (myAttrType == "N" || myAttrType == "I" || myAttrType == "L")
                                                    {
                                                        fvarValues = "0";
                                                    }
                                                    else
                                                    {
                                                        fvarValues = "''";
                                                    }
                                                    row = row + ComaChar + fvarValues;
                                                }
                                            }
                                        }
                                        #region "Cancel button"
                                        try
                                        {
                                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                                        }
                                        catch
                                        {
                                            DSBulkCopyConfirm = -1;
                                            bFirstRead = false;
                                            bflag = false;
                                            OdataInsertBlock = string.Empty;
                                            break;
                                        }
                                        #endregion
                                        OdataInsertBlock = OdataInsertBlock + Default.gAppCstLineBreak + "INSERT INTO " + Default.DSCNTOutTgtName + " (" + ColumsNullListt + ") VALUES (" + row + ");";
                                        while (Holder_Query != string.Empty)
                                        {
                                            Thread.Sleep(100);
                                        }
                                        row = string.Empty;
                                        qtCommit++;
                                        Default.DSCNTODCoutL++;
                                    }
                                    // Executes whatever is left of the page's batch, with the same
                                    // failure handling as the mid-page flush.
                                    if (OdataInsertBlock != string.Empty)
                                    {
                                        OdataInsertBlock = OdataInsertBlock.Replace("[[", "[").Replace("]]", "]");
                                        Default.sDataWarehouse_SqlCommand.CommandText = OdataInsertBlock.Replace("[[", "[").Replace("]]", "]") ?? "";
                                        Default.sDataWarehouse_SqlCommand.CommandText = OdataInsertBlock.Replace("[[", "[").Replace("]]", "]") ?? "";
                                        if (Default.DataWarehouse_Execute(Default.sDataWarehouse_SqlCommand, DSToolkit.LineNumber(), 1600))
                                        {
                                            if (LocalComandResult == DoCmdEmpty)
                                            {
                                                LocalComandResult = string.Empty;
                                            }
                                            if (nPJ > 0)
                                            {
                                                nPJ = 0;
                                            }
                                            Default.sDataWarehouse_SqlCommand.CommandText = string.Empty;
                                        }
                                        else
                                        {
                                            if (!Default.ComandResult.Contains("DW404") && Default.DataWarehouse_ExecuteScalar("SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE object_id = OBJECT_ID(N'" + Default.DSCNTOutTgtName + "') AND type in (N'U')", 1500) == 0)
                                            {
                                                LocalComandResult = LocalComandResult + "||[DS ERROR: DW404,WOdata] Failed to load the table " + Default.DSCNTOutTgtName + " into the target database. The access was denied. Contact Pelvotor support.Contact support@vendor.example for assistance.\r\n";
                                            }
                                            LocalComandResult = LocalComandResult + Default.ExecDW_Result;
                                            bFirstRead = false;
                                            bflag = false;

                                        }
                                        if (Default.DSCNTODFgBlc)
                                        {
                                            Default.DSCNTODCoutB = Default.DSCNTODCoutB + 1;
                                        }
                                        Default.DSTskTitleInf = LoadName.ToString() + "\r\n" + ((bflag && Default.DSOdt_SkipCnt2 > 0) ? Default.DSOdt_SkipCnt2 + Default.DSOdt_SkipCnt + qtCommit : Default.DSCNTODCoutL).ToString("#,##0") + " rows loaded";
                                        // In block-skip mode a page holding at least a whole
                                        // block's rows sets the block counter to its limit, which
                                        // ends the block at the check below.
                                        if (Default.DSCNTODFSkip && qtCommit >= Default.DSCNTBLOCKFT)
                                        {
                                            Default.DSCNTODCoutB = Default.DSCNTODBlcPS;
                                        }
                                        // A page with fewer rows than the block page size
                                        // DSCNTODBlcFS means the source is exhausted: block mode
                                        // is switched off and EOF is set.
                                        if (qtCommit < Default.DSCNTODBlcFS)
                                        {
                                            Default.DSCNTODFgBlc = false;
                                            Default.DSCNTOdatEOF = true;
                                        }
                                        string hgth = string.Empty;
                                        ColumsNullListt = hgth;
                                        row = hgth;
                                        OdataInsertBlock = hgth;
                                        #region "Cancel button"
                                        try
                                        {
                                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                                        }
                                        catch
                                        {
                                            break;
                                        }
                                        #endregion
                                    }
                                    // Any recorded error stops the page loop; reaching the block's
                                    // page limit also stops it and switches paging off.
                                    if (LocalComandResult == DoCmdEmpty)
                                    {
                                        LocalComandResult = string.Empty;
                                    }
                                    if (LocalComandResult != string.Empty)
                                    {
                                        break;
                                    }
                                    if (Default.DSCNTODBlcPS <= Default.DSCNTODCoutB)
                                    {
                                        bFirstRead = false;
                                        bflag = false;
                                        break;
                                    }
                                }
                                catch (Exception fe)
                                {
                                    // The log shows roughly where the stream broke as the
                                    // carried-over offset plus the rows read on this page, and it
                                    // cuts the message before any "at System" stack text.
                                    Default.DSUtilLog("           Handling failure to communicate with server,located on record number.:" + (Default.DSOdt_SkipCnt2 + qtCommit).ToString() + " - error(" + (fe.Message.Contains("at System") ? fe.Message.Substring(0, fe.Message.IndexOf("at System")) : fe.Message) + ")", Default.GetExceptionInformation(fe).ToString(), Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);
                                    // The sort and filter markers may appear with or without a
                                    // leading "&", depending on whether they opened the query; the
                                    // cuts below use whichever form is present.
                                    string orderTag = strOdataCommand.Contains("&$orderby") ? "&$orderby" : "$orderby";
                                    string filterTag = strOdataCommand.Contains("&$filter") ? "&$filter" : "$filter";
                                    bool connectionClosed = fe.Message.Contains("connection") && fe.Message.Contains("forcibly") && fe.Message.Contains("closed");
                                    if (fe.Message.Contains("400") && nRetry == 1 && strOdataCommand.Contains(orderTag) && strOdataCommand.Contains(",") && Default.DSStringOccur(strOdataCommand, ",") >= 1 && qtCommit == 0 && Default.DSOdt_SkipCnt == 0)
                                    {
                                        strOdataCommand = strOdataCommand.Substring(0, strOdataCommand.LastIndexOf(","));
                                        nRetry = 0;
                                        continue;
                                    }
                                    // The first "connection forcibly closed" fault before anything
                                    // has been loaded resets the block sizes to the configured
                                    // values. For job types 2 and 3 the page becomes the source's
                                    // read size and the block becomes page × pages, for example
                                    // 500 × 10 = 5,000. The request is then simplified once and
                                    // tried again.
                                    if (bFirstFault && OdataInsertBlock == string.Empty && Default.DSOdt_SkipCnt == 0 && connectionClosed)
                                    {
                                        Default.DSCNTODBlcPS = Default.DSCNTODBlocS;
                                        if (Default.DSinfo_JobType == 2 || Default.DSinfo_JobType == 3)
                                        {
                                            Default.DSCNTODBlcFS = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_ORead;
                                            Default.DSCNTBLOCKFT = Default.DSCNTODBlcFS * Default.DSCNTODBlcPS;
                                        }
                                        if (Default.DSOdt_SkipCnt + qtCommit == 0)
                                        {
                                            bFirstFault = false;
                                            bCheckOrder = false;
                                            nRetry = 0;
                                            // The simplification cuts the URL at the last
                                            // $orderby; if a filter comes before it, the filter is
                                            // cut too in the same step. Only a URL with neither
                                            // gets its "?$top" paging removed.
                                            if (strOdataCommand.Contains(orderTag))
                                            {
                                                strOdataCommand = strOdataCommand.Substring(0, strOdataCommand.LastIndexOf(orderTag));
                                                if (!strOdataCommand.Contains(filterTag))
                                                {
                                                    continue;
                                                }
                                            }
                                            if (strOdataCommand.Contains(filterTag))
                                            {
                                                strOdataCommand = strOdataCommand.Substring(0, strOdataCommand.LastIndexOf(filterTag));
                                                continue;
                                            }
                                            if (strOdataCommand.Contains("?$top"))
                                            {
                                                strOdataCommand = strOdataCommand.Substring(0, strOdataCommand.LastIndexOf("?$top"));
                                                Default.DSCNTODFSkip = false;
                                                bflag = false;
                                                continue;
                                            }
                                        }
                                    }
                                    // When rows are pending, an offset is set, or the sort list
                                    // cannot be trimmed further, the fault becomes one of three
                                    // outcomes: a re-read of the same page, a wait and retry, or
                                    // an error.
                                    if (OdataInsertBlock != string.Empty || Default.DSOdt_SkipCnt != 0 || !strOdataCommand.Contains(orderTag) || !strOdataCommand.Contains(","))
                                    {
                                        // With nothing pending on a later page, nPJ becomes 1,
                                        // which makes the step after this page request the same
                                        // offset again instead of advancing.
                                        if (OdataInsertBlock == string.Empty && Default.DSOdt_SkipCnt > 0 && nPJ == 0)
                                        {
                                            nPJ++;
                                        }
                                        else
                                        {
                                            // A dropped connection after some rows were loaded
                                            // waits 3 s and counts a retry, without recording an
                                            // error.
                                            if (connectionClosed && Default.DSOdt_SkipCnt + qtCommit > 0)
                                            {
                                                nRetry++;
                                                odataCommand = string.Empty;
                                                Thread.Sleep(3000);
                                            }
                                            else
                                            {
                                                // Otherwise the fault is recorded as error 0022 with
                                                // the row position. A half-read row is not executed;
                                                // its INSERT text is added to the result instead,
                                                // padded with defaults for missing key columns.
                                                LocalComandResult = LocalComandResult + fe.Message + Convert.ToChar(13).ToString() + " OData [DS ERROR : 0022]- Fault located on record number.: " + (Default.DSOdt_SkipCnt + qtCommit).ToString();
                                                odataCommand = string.Empty;
                                                if (row != string.Empty)
                                                {
                                                    LocalComandResult = LocalComandResult + Default.gAppCstLineBreak + "Failed to read this line, not included in base, see contents:" + Default.gAppCstLineBreak + " INSERT INTO " + Default.DSCNTOutTgtName + " " + Default.gAppCstLineBreak + " (" + ColumsNullListt + ") VALUES " + Default.gAppCstLineBreak + " (" + row + ")";
                                                    foreach (string ColunmName in stmCurr.Work_CtrlColumnName)
                                                    {
                                                        if (!ColumsNullListt.Contains("[" + ColunmName + "]") && stmCurr.Work_LoadPKColumns.Contains("[" + ColunmName + "]"))
                                                        {
                                                            ColumsNullListt = ColumsNullListt + ComaChar + "[" + ColunmName + "]";
                                                            int ind = stmCurr.Work_CtrlColumnName.FindIndex(element => element.Equals(ColunmName, StringComparison.CurrentCultureIgnoreCase));
                                                            if (ind < 0)
                                                            {
                                                                break;
                                                            }
                                                            myAttrType = stmCurr.Work_CtrlColumnType[ind];
                                                            if (myAttrType == "N" || myAttrType == "I" || myAttrType == "L")
                                                            {
                                                                fvarValues = "0";
                                                            }
                                                            else
                                                            {
                                                                fvarValues = "''";
                                                            }
                                                            row = row + ComaChar + fvarValues;
                                                        }
                                                    }
                                                    #region "Cancel button"
                                                    try
                                                    {
                                                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                                                    }
                                                    catch
                                                    {
                                                        DSBulkCopyConfirm = -1;
                                                        bFirstRead = false;
                                                        bflag = false;
                                                        OdataInsertBlock = string.Empty;
                                                        break;
                                                    }
                                                    #endregion
                                                    LocalComandResult = LocalComandResult + Default.gAppCstLineBreak + "INSERT INTO " + Default.DSCNTOutTgtName + " (" + ColumsNullListt + ") VALUES (" + row + ");";
                                                    while (Holder_Query != string.Empty)
                                                    {
                                                        Thread.Sleep(100);
                                                    }
                                                    row = string.Empty;
                                                    Default.DSCNTODCoutL++;
                                                }
                                            }
                                            // Rows read before the fault are still written. On
                                            // success with paging active, the offset advances by
                                            // the rows actually read rather than by a full page,
                                            // for example from 3000 to 3420 after 420 rows. The
                                            // recorded fault text is cleared, and the next page is
                                            // requested.
                                            if (OdataInsertBlock != string.Empty)
                                            {
                                                OdataInsertBlock = OdataInsertBlock.Replace("[[", "[").Replace("]]", "]");
                                                Default.sDataWarehouse_SqlCommand.CommandText = OdataInsertBlock.Replace("[[", "[").Replace("]]", "]");
                                                if (Default.DataWarehouse_Execute(Default.sDataWarehouse_SqlCommand, DSToolkit.LineNumber(), 1600))
                                                {
                                                    if (LocalComandResult == DoCmdEmpty)
                                                    {
                                                        LocalComandResult = string.Empty;
                                                    }
                                                    if (nPJ > 0)
                                                    {
                                                        nPJ = 0;
                                                    }
                                                    Default.sDataWarehouse_SqlCommand.CommandText = string.Empty;
                                                    if (!bFirstRead && bflag)
                                                    {
                                                        // When the reader has reached the end and either an
                                                        // error is pending or the page was short, the load
                                                        // stops instead of advancing.
                                                        if (readerhSource.EOF)
                                                        {
                                                            if (LocalComandResult != string.Empty)
                                                            {
                                                                break;
                                                            }
                                                            if (qtCommit < nReadBocks)
                                                            {
                                                                break;
                                                            }
                                                        }
                                                        Default.DSOdt_SkipCnt = Default.DSOdt_SkipCnt + qtCommit;
                                                        LocalComandResult = string.Empty;
                                                        curTag = string.Empty;
                                                        qtCommit = 0;
                                                        OdataInsertBlock = Holder_Query = row = ColumsNullListt = string.Empty;
                                                        count = nRowsLoaded = 0;
                                                        exet = DateTime.Now;
                                                        continue;
                                                    }
                                                }
                                                else
                                                {
                                                    if (!Default.ComandResult.Contains("DW404") && Default.DataWarehouse_ExecuteScalar("SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE object_id = OBJECT_ID(N'" + Default.DSCNTOutTgtName + "') AND type in (N'U')", 1500) == 0)
                                                    {
                                                        LocalComandResult = LocalComandResult + "||[DS ERROR: DW404,WOdata] Failed to load the table " + Default.DSCNTOutTgtName + " into the target database. The access was denied. Contact Pelvotor support.Contact support@vendor.example for assistance.\r\n";
                                                    }
                                                    LocalComandResult = LocalComandResult + Default.ExecDW_Result;
                                                    bFirstRead = false;
                                                    bflag = false;
                                                }
                                                // The same block counting, progress title and EOF
                                                // rules as for a page read without a fault.
                                                if (Default.DSCNTODFgBlc)
                                                {
                                                    Default.DSCNTODCoutB = Default.DSCNTODCoutB + 1;
                                                }
                                                Default.DSTskTitleInf = LoadName.ToString() + "\r\n" + ((bflag && Default.DSOdt_SkipCnt2 > 0) ? Default.DSOdt_SkipCnt2 + Default.DSOdt_SkipCnt + qtCommit : Default.DSCNTODCoutL).ToString("#,##0") + " rows loaded";
                                                if (Default.DSCNTODFSkip && qtCommit >= Default.DSCNTBLOCKFT)
                                                {
                                                    Default.DSCNTODCoutB = Default.DSCNTODBlcPS;
                                                }
                                                if (qtCommit < Default.DSCNTODBlcFS)
                                                {
                                                    Default.DSCNTODFgBlc = false;
                                                    Default.DSCNTOdatEOF = true;
                                                }
                                                string hgth = string.Empty;
                                                ColumsNullListt = hgth;
                                                row = hgth;
                                                OdataInsertBlock = hgth;
                                                #region "Cancel button"
                                                try
                                                {
                                                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                                                }
                                                catch
                                                {
                                                    break;
                                                }
                                                #endregion
                                            }
                                        }
                                    }
                                }
                                #endregion
                            }
                            else
                            {
                                if (bLogFormat)
                                {
                                    bLogFormat = false;
                                    Default.DSUtilLog("OData V4 - JSON Load", "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);
                                }
                                // The whole JSON body is read into memory, and MaxJsonLength is
                                // raised to Int32.MaxValue so that the serializer's default length
                                // limit does not reject large pages.
                                using (Stream OdataStream = httpResponse.GetResponseStream())
                                using (StreamReader reader = new StreamReader(OdataStream))
                                {
                                    string jsonForResults = reader.ReadToEnd();

                                    List<string> rows = new List<string>();
                                    StringBuilder Columns = new StringBuilder();
                                    StringBuilder ColValues = new StringBuilder();
                                    StringBuilder ttr = new StringBuilder();
                                    StringBuilder ThrowingStmt = new StringBuilder();

                                    Dictionary<string, object> djason;
                                    JavaScriptSerializer oJS = new JavaScriptSerializer();
                                    oJS.MaxJsonLength = Int32.MaxValue;
                                    djason = oJS.Deserialize<Dictionary<string, object>>(jsonForResults);
                                    // Only the top-level "value" array is loaded, which is where
                                    // OData V4 puts the records; other keys such as the context
                                    // are ignored. The cast throws if "value" is not an array.
                                    foreach (KeyValuePair<string, object> entry in djason)
                                    {
                                        #region "Cancel button"
                                        try
                                        {
                                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                                        }
                                        catch
                                        {
                                            DSBulkCopyConfirm = -1;
                                            bFirstRead = false;
                                            bflag = false;
                                            OdataInsertBlock = string.Empty;
                                            break;
                                        }
                                        #endregion
                                        if (DSBulkCopyConfirm == 0)
                                        {
                                            if (entry.Key == "value")
                                            {
                                                ArrayList valueArray = (ArrayList)entry.Value;
                                                foreach (Dictionary<string, object> obj in valueArray)
                                                {
                                                    #region "Cancel button"
                                                    try
                                                    {
                                                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                                                    }
                                                    catch
                                                    {
                                                        DSBulkCopyConfirm = -1;
                                                        bFirstRead = false;
                                                        bflag = false;
                                                        OdataInsertBlock = string.Empty;
                                                        break;
                                                    }
                                                    #endregion
                                                    if (DSBulkCopyConfirm == 0)
                                                    {
                                                        ThrowingStmt.Append("INSERT INTO ");
                                                        ThrowingStmt.Append(Default.DSCNTOutTgtName);
                                                        ThrowingStmt.Append(" (");

                                                        // Each JSON property is matched without regard to
                                                        // case against the control columns. Unknown
                                                        // properties and properties whose value is null are
                                                        // left out of that row's INSERT; unlike the XML
                                                        // path, no defaults are added for missing key
                                                        // columns.
                                                        foreach (var item in obj)
                                                        {

                                                            try
                                                            {
                                                                int ind = stmCurr.Work_CtrlColumnName.FindIndex(element => element.Equals(item.Key, StringComparison.CurrentCultureIgnoreCase));
                                                                // Get index of value in list
                                                                if (ind >= 0)
                                                                {

                                                                    if (item.Value != null)
                                                                    {
                                                                        string val = item.Value.ToString().TrimEnd();
                                                                        val = Default.DSQuotMarks(val.TrimEnd());
                                                                        if (val.Length > 250)
                                                                        {
                                                                            try
                                                                            {
                                                                                switch (stmCurr.vStamentColumnsList[ind].TargetType.ToLower())
                                                                                {
                                                                                    case var expression when expression.Contains("max"):
                                                                                        break;
                                                                                    case var expression when expression.Contains("text"):
                                                                                        break;
                                                                                    case var expression when expression.Contains("char"):
                                                                                        int replacementLength = int.Parse(expression.Substring(expression.LastIndexOf("(") + 1).Replace(")", ""));
                                                                                        if (val.Length > replacementLength)
                                                                                        {
                                                                                            val = val.Substring(0, replacementLength);
                                                                                        }
                                                                                        break;
                                                                                }
                                                                            }
                                                                            catch
                                                                            {
                                                                                val = val.Substring(0, 250);
                                                                            }
                                                                        }
                                                                        fvarValues = val;

                                                                        myAttrType = stmCurr.Work_CtrlColumnType[ind];
                                                                        switch (myAttrType)
                                                                        {
                                                                            case "C":
                                                                                fvarValues = "'" + fvarValues.TrimEnd() + "'";
                                                                                break;
                                                                            case "N":
                                                                            case "I":
                                                                                if (fvarValues.ToLower() == "true")
                                                                                {
                                                                                    fvarValues = "1";
                                                                                }
                                                                                else
                                                                                {
                                                                                    if (fvarValues.ToLower() == "false")
                                                                                    {
                                                                                        fvarValues = "0";
                                                                                    }
                                                                                }
                                                                                fvarValues = fvarValues.Replace(",", ".");
                                                                                fvarValues = NumericLiteral(fvarValues);
                                                                                break;
                                                                            case "L":
                                                                                fvarValues = fvarValues.ToLower() == "true" ? "1" : "0";
                                                                                break;
                                                                            case "T":
                                                                            case "D":
                                                                                fvarValues = fvarValues.Trim();
                                                                                if (string.IsNullOrEmpty(endChars))
                                                                                {
                                                                                    Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_OdataLoadDSCharOffset = endChars = Gettimezone(fvarValues);
                                                                                }
                                                                                if (Default.DSLowerUnBracket(item.Key) == Default.DSLowerUnBracket(stmCurr.Work_DeltaColumnCntrl))
                                                                                {
                                                                                    Default.DSOdt_DTCNT = fvarValues;
                                                                                }
                                                                                // Long offsets are folded into milliseconds. For
                                                                                // example, yyyy-MM-ddTHH:mm:ss.ff+hh:mm cut to 23
                                                                                // characters ends in "+", which becomes "0" and
                                                                                // gives a three-digit fraction. Without a fraction,
                                                                                // as in yyyy-MM-ddTHH:mm:ss-hh:mm, the value is cut
                                                                                // further to its first 19 characters, yyyy-MM-dd
                                                                                // HH:mm:ss.
                                                                                if (fvarValues.Length > 23)
                                                                                {
                                                                                    fvarValues = fvarValues.Substring(0, 23);
                                                                                    if (fvarValues.Substring(10).Contains("-"))
                                                                                    {
                                                                                        fvarValues = fvarValues.Substring(0, 10) + fvarValues.Substring(10).Replace("-", "0").Replace("T", " ");
                                                                                    }
                                                                                    if (fvarValues.Substring(10).Contains("+"))
                                                                                    {
                                                                                        fvarValues = fvarValues.Substring(0, 10) + fvarValues.Substring(10).Replace("+", "0").Replace("T", " ");
                                                                                    }
                                                                                    if (!fvarValues.Substring(10).Contains("."))
                                                                                    {
                                                                                        fvarValues = fvarValues.Substring(0, 19);
                                                                                    }
                                                                                }
                                                                                // Removes a UTC "Z" marker left in shorter values
                                                                                // before the value is quoted.
                                                                                if (fvarValues.Contains("Z"))
                                                                                {
                                                                                    fvarValues = fvarValues.Replace("Z", "");
                                                                                }
                                                                                fvarValues = "'" + fvarValues.TrimEnd().Replace("T", " ") + "'";
                                                                                break;
                                                                            default:
                                                                                fvarValues = "'" + Default.DSQuotMarks(fvarValues.TrimEnd()) + "'";
                                                                                break;

                                                                        }
                                                                        ttr.Append("[");
                                                                        ttr.Append(stmCurr.Work_CtrlColumnName[ind]);
                                                                        ttr.Append("],");

                                                                        ColValues.Append(fvarValues);
                                                                        ColValues.Append(",");
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception e3)
                                                            {
                                                                // A failure on one property is logged and only that
                                                                // property is lost; the rest of the row is still
                                                                // written.
                                                                Default.DSUtilLog("[DS ERROR: ERL 31," + DSToolkit.LineNumber().ToString() + "] - " + e3.Message, Default.GetExceptionInformation(e3).ToString(), Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, false);
                                                            }
                                                        }
                                                        // An object with no usable column adds no statement
                                                        // and does not count in qtCommit, but it still
                                                        // counts in the running total DSCNTODCoutL.
                                                        if (ttr.ToString() != "")
                                                        {
                                                            qtCommit++;
                                                            ThrowingStmt.Append(ttr.ToString().TrimEnd(new char[] { ',' }));
                                                            ThrowingStmt.Append(") VALUES (");
                                                            ThrowingStmt.Append(ColValues.ToString().TrimEnd(new char[] { ',' }));
                                                            ThrowingStmt.Append(")");

                                                            rows.Add(ThrowingStmt.ToString());
                                                            // Columns gathers the page's statements, each ending
                                                            // with ";" and a line break, so the whole JSON page
                                                            // is sent to the warehouse as one command.
                                                            Columns.Append(ThrowingStmt.ToString());
                                                            Columns.Append(";\r\n");
                                                        }
                                                        Default.DSCNTODCoutL++;
                                                    }
                                                    ttr.Clear();
                                                    ColValues.Clear();
                                                    ThrowingStmt.Clear();
                                                }
                                            }
                                        }
                                    }

                                    Default.sDataWarehouse_SqlCommand.CommandText = string.Empty;
                                    #region "Cancel button"
                                    try
                                    {
                                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                                    }
                                    catch
                                    {
                                        DSBulkCopyConfirm = -1;
                                        bFirstRead = false;
                                        bflag = false;
                                        OdataInsertBlock = string.Empty;
                                        break;
                                    }
                                    #endregion
                                    // Replace on the StringBuilder collapses doubled brackets in
                                    // place before its text becomes the command.
                                    Default.sDataWarehouse_SqlCommand.CommandText = string.Format("{0}", Columns.Replace("[[", "[").Replace("]]", "]"));

                                    if (DSBulkCopyConfirm == 0)
                                    {
                                        if (Default.DataWarehouse_Execute(Default.sDataWarehouse_SqlCommand, DSToolkit.LineNumber(), 1600))
                                        {
                                            Default.sDataWarehouse_SqlCommand.CommandText = string.Empty;
                                        }
                                        else
                                        {
                                            if (!Default.ComandResult.Contains("DW404") && Default.DataWarehouse_ExecuteScalar("SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE object_id = OBJECT_ID(N'" + Default.DSCNTOutTgtName + "') AND type in (N'U')", 1500) == 0)
                                            {
                                                LocalComandResult = LocalComandResult + "||[DS ERROR: DW404,WOdata] Failed to load the table " + Default.DSCNTOutTgtName + " into the target database. The access was denied. Contact Pelvotor support.Contact support@vendor.example for assistance.\r\n";
                                            }
                                            LocalComandResult = LocalComandResult + Default.ExecDW_Result;
                                            bFirstRead = false;
                                            bflag = false;

                                        }
                                        if (Default.DSCNTODFgBlc)
                                        {
                                            Default.DSCNTODCoutB = Default.DSCNTODCoutB + 1;
                                        }
                                        Default.DSTskTitleInf = LoadName.ToString() + "\r\n" + ((bflag && Default.DSOdt_SkipCnt2 > 0) ? Default.DSOdt_SkipCnt2 + Default.DSOdt_SkipCnt + qtCommit : Default.DSCNTODCoutL).ToString("#,##0") + " rows loaded";
                                        if (Default.DSCNTODFSkip && qtCommit >= Default.DSCNTBLOCKFT)
                                        {
                                            Default.DSCNTODCoutB = Default.DSCNTODBlcPS;
                                        }
                                        // As in the XML path, a page shorter than DSCNTODBlcFS
                                        // ends block mode and sets EOF.
                                        if (qtCommit < Default.DSCNTODBlcFS)
                                        {
                                            Default.DSCNTODFgBlc = false;
                                            Default.DSCNTOdatEOF = true;
                                        }
                                        Holder_Query = string.Empty;
                                        nPJ = 0;
                                    }
                                    string hgth = string.Empty;
                                    ColumsNullListt = hgth;
                                    row = hgth;
                                    OdataInsertBlock = hgth;
                                    #region "Avoid worng record by consecutive page flood"
                                    exet2 = DateTime.Now;
                                    timeDiff = exet2.Subtract(exet);
                                    #endregion
                                    nRowsLoaded = 0; count = 0;
                                    exet = DateTime.Now;
                                    #region "Cancel button"
                                    try
                                    {
                                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                                    }
                                    catch
                                    {
                                        break;
                                    }

                                    #endregion
                                    // Stops on any recorded error or when the block's page limit
                                    // is reached, matching the XML path.
                                    if (LocalComandResult != string.Empty)
                                    {
                                        break;
                                    }
                                    if (Default.DSCNTODBlcPS <= Default.DSCNTODCoutB)
                                    {
                                        bFirstRead = false;
                                        bflag = false;
                                        break;
                                    }
                                }
                            }
                        }
                        #region "Block 2"
                        // The page number is 1 + offset / page size with integer division, for
                        // example 1 + 3000 / 1000 = 4.
                        Default.DSUtilLog(string.Format("            Page # {0} - {1} {2:#,##0} rows loaded.", 1 + (Default.DSOdt_SkipCnt2 + Default.DSOdt_SkipCnt) / nReadBocks, Default.InsTablename, (bflag && Default.DSOdt_SkipCnt2 > 0) ? Default.DSOdt_SkipCnt2 + Default.DSOdt_SkipCnt + qtCommit : Default.DSCNTODCoutL), "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);
                        bFirstRead = false;
                        // An nPJ of 1 to 4 re-reads the current page. nPJ rises on each re-read,
                        // so after four repeats it reaches 5 and the normal advance rules apply.
                        if ((nPJ > 0 && nPJ < 5))
                        {
                            bFirstRead = true;
                        }
                        // The normal advance stops when paging is off, an error is recorded, or
                        // the page held fewer than nReadBocks rows (for example 640 out of 1000).
                        // Otherwise $skip moves on by one full page.
                        if (!bFirstRead)
                        {
                            if (!bflag)
                            {
                                break;
                            }
                            if (LocalComandResult != string.Empty)
                            {
                                break;
                            }
                            if (qtCommit < nReadBocks)
                            {
                                break;
                            }
                            Default.DSOdt_SkipCnt = Default.DSOdt_SkipCnt + nReadBocks;
                            SetSQLRowsMaxConst = nReadBocks;
                            OdataInsertBlock = ColumsNullListt = row = Holder_Query = curTag = string.Empty;
                            count = qtCommit = nRowsLoaded = 0;
                            exet = DateTime.Now;
                        }
                        else
                        {
                            nPJ++;
                            OdataInsertBlock = ColumsNullListt = row = Holder_Query = curTag = string.Empty;
                            count = qtCommit = nRowsLoaded = 0;
                            exet = DateTime.Now;
                        }
                        #endregion
                        #region "Periodic update of the extraction window"
                        if (bflag)
                        {
                            if (Default.DSinfo_JobType == 2 || Default.DSinfo_JobType == 3)
                            {
                                #region "Correction for LMDT and extraction window"
                                // For delta jobs the block window is checked when the offset is
                                // more than four pages but less than one page before the block
                                // end. For example, with a block of 10,000 and a page of 1,000,
                                // this means offsets between 6,000 and 9,000, exclusive.
                                if (Default.DSCNTOdatExt && Default.DSOdt_SkipCnt > Default.DSCNTBLOCKFT - nReadBocks * 4 && Default.DSOdt_SkipCnt < Default.DSCNTBLOCKFT - (nReadBocks))
                                {
                                    string mnClFstMntLDT = string.Empty;
                                    string mnClLstMntLDT = string.Empty;
                                    #region "Get current LMDT + 18s n database target"

                                    try
                                    {
                                        // Reads the smallest and the largest control value stored
                                        // so far in the statement's _Temp table, or the load
                                        // constant when that table does not exist, converted to
                                        // text by the target's conversion expression.
                                        mnClFstMntLDT = Default.DataWarehouse_ExecuteScalar_Obj(@"
                                    SET DATEFORMAT ymd;
                                    DECLARE @DVC_LMDT Char(" + Default.DSCNTGetTgtCLen + ") = NULL,@DV_LMDT " + Default.DSCNTGetTgtType + @" = NULL,@DV_Count int = 0;
                                    IF EXISTS(SELECT 1 FROM sys.objects WITH(NOLOCK) WHERE name = N'" + Default.DSinfo_Name_Statement + @"_Temp' and schema_Name(schema_id) = N'" + Default.vDataWarehouse_Out_Schema + @"') 
                                    BEGIN
                                       Set @DV_LMDT = (Select top 1(Min(" + Default.DSBracket(stmCurr.Work_DeltaColumnCntrl) + @")) from[" + Default.vDataWarehouse_Out_Schema + "].[" + Default.DSinfo_Name_Statement + @"_Temp]);
                                       IF(@DV_LMDT " + Default.DSCNTGetTgtNull + @") Set @DV_LMDT = null;
                                    END
                                    ELSE Set @DV_LMDT = (" + (string.IsNullOrEmpty(Default.DSinfo_LoadConstant) ? "NULL" : Default.DSinfo_LoadConstant) + @")
                                    IF(@DV_LMDT " + Default.DSCNTGetTgtNull + @" or @DV_LMDT is null)  Set @DVC_LMDT = Null;
                                    Select @DVC_LMDT = (" + Default.DSCNTGetTgtCNVT + @")
                                    Select @DVC_LMDT", 0).ToString();
                                        mnClLstMntLDT = Default.DataWarehouse_ExecuteScalar_Obj(@"
                                    SET DATEFORMAT ymd;
                                    DECLARE @DVC_LMDT Char(" + Default.DSCNTGetTgtCLen + ") = NULL,@DV_LMDT " + Default.DSCNTGetTgtType + @" = NULL,@DV_Count int = 0;
                                    IF EXISTS(SELECT 1 FROM sys.objects WITH(NOLOCK) WHERE name = N'" + Default.DSinfo_Name_Statement + @"_Temp' and schema_Name(schema_id) = N'" + Default.vDataWarehouse_Out_Schema + @"') 
                                    BEGIN
                                       Set @DV_LMDT = (Select top 1(Max(" + Default.DSBracket(stmCurr.Work_DeltaColumnCntrl) + @")) from[" + Default.vDataWarehouse_Out_Schema + "].[" + Default.DSinfo_Name_Statement + @"_Temp]);
                                       IF(@DV_LMDT " + Default.DSCNTGetTgtNull + @") Set @DV_LMDT = null;
                                    END
                                    ELSE Set @DV_LMDT = (" + (string.IsNullOrEmpty(Default.DSinfo_LoadConstant) ? "NULL" : Default.DSinfo_LoadConstant) + @")
                                    IF(@DV_LMDT " + Default.DSCNTGetTgtNull + @" or @DV_LMDT is null)  Set @DVC_LMDT = Null;
                                    Select @DVC_LMDT = (" + Default.DSCNTGetTgtCNVT + @")
                                    Select @DVC_LMDT", 0).ToString();
                                        // The window is widened when all loaded rows share one
                                        // control value, or when the last value equals the stored
                                        // start value, because advancing $skip would then not move
                                        // past that value.
                                        Default.DSCNTOdatExt = false;
                                        if (Default.DSCNTGetTgtType.ToLower().Contains("datetime"))
                                        {
                                            if (string.IsNullOrEmpty(mnClLstMntLDT))
                                            {
                                                // An empty maximum on a datetime target is replaced
                                                // by a fixed minimum datetime literal, so that the
                                                // date comparison below can parse it.
                                                mnClLstMntLDT = "1754-01-01 00:00:00.000";
                                            }
                                        }
                                        if (mnClLstMntLDT == mnClFstMntLDT || Default.DSinfo_DTCNT == mnClLstMntLDT)
                                        {
                                            Default.DSCNTOdatExt = true;
                                        }
                                        if (!string.IsNullOrEmpty(Default.DSinfo_DTCNT) && !string.IsNullOrEmpty(mnClLstMntLDT) && Default.DSCNTGetTgtType.ToLower().Contains("datetime") && DateTime.Parse(Default.DSinfo_DTCNT) > DateTime.Parse(mnClLstMntLDT))
                                        {
                                            Default.DSCNTOdatExt = true;
                                        }
                                        // Otherwise _Temp2 is counted: nVlOcore is the number of
                                        // rows matching the load condition for the earliest value,
                                        // and tct is the total row count. The running total
                                        // becomes tct - nVlOcore, and _Temp is counted instead
                                        // when _Temp2 is empty or the block is too small.
                                        if (!Default.DSCNTOdatExt)
                                        {
                                            int nVlOcore = 0;
                                            nVlOcore = Default.DataWarehouse_ExecuteScalar(@"
                                        SELECT count(*) FROM[" + Default.vDataWarehouse_Out_Schema.ToString().Trim() + "].[" + Default.DSinfo_Name_Statement + @"_Temp2] WITH (NOLOCK)
                                                    WHERE" + Default.DSSplitColumnCommaWithBracket(stmCurr.Work_DeltaColumnCntrl) + @" " + RENBELIXMapping.LoadCondition(Default.DSCNTGetTgtType.ToUpper(), mnClFstMntLDT), 500);
                                            int tct = Default.DataWarehouse_Count(Default.DSUnBracket(Default.DSinfo_Name_Statement, false) + "_Temp2", Default.vDataWarehouse_Out_Schema.ToString().Trim());

                                            int atorct = 0;
                                            if (tct > 0)
                                            {
                                                if (Default.DSinfo_DTCNT != mnClFstMntLDT && nVlOcore == tct)
                                                {
                                                    tct = 0;
                                                }
                                                Default.DSCNTODCoutL = tct - nVlOcore;
                                            }

                                            if (tct == 0 || Default.DSCNTODBlcFS * Default.DSCNTODBlocS < Default.DSCNTBLOCKFT)
                                            {
                                                atorct = Default.DataWarehouse_Count(Default.DSUnBracket(Default.DSinfo_Name_Statement, false) + "_Temp", Default.vDataWarehouse_Out_Schema.ToString().Trim());
                                            }
                                            if (tct == 0 || atorct > Default.DSCNTODBlcFS * Default.DSCNTODBlocS)
                                            {
                                                nVlOcore = 0;
                                                nVlOcore = Default.DataWarehouse_ExecuteScalar(@"
                                        SELECT count(*) FROM[" + Default.vDataWarehouse_Out_Schema.ToString().Trim() + "].[" + Default.DSinfo_Name_Statement + @"_Temp] WITH (NOLOCK)
                                                    WHERE" + Default.DSSplitColumnCommaWithBracket(stmCurr.Work_DeltaColumnCntrl) + @" " + RENBELIXMapping.LoadCondition(Default.DSCNTGetTgtType.ToUpper(), mnClFstMntLDT), 500);
                                                if (atorct == 0 || atorct == nVlOcore)
                                                {
                                                    nVlOcore = 0;
                                                    nVlOcore = Default.DataWarehouse_ExecuteScalar(@"
                                        SELECT count(*) FROM[" + Default.vDataWarehouse_Out_Schema.ToString().Trim() + "].[" + Default.DSinfo_Name_Statement + @"_Temp] WITH (NOLOCK)
                                                    WHERE" + Default.DSSplitColumnCommaWithBracket(stmCurr.Work_DeltaColumnCntrl) + @" " + RENBELIXMapping.LoadCondition(Default.DSCNTGetTgtType.ToUpper(), mnClLstMntLDT), 500);
                                                    if (tct == 0)
                                                    { tct = atorct; }
                                                }
                                            }
                                            // Widens the window when more than 70 percent of the
                                            // counted rows match the load condition, for example
                                            // 80 of 100 rows.
                                            if (nVlOcore > tct * 0.7)
                                            {
                                                Default.DSCNTOdatExt = true;
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        Default.DSCNTOdatExt = true;
                                        Default.DSUtilLog(
                                            "            Failed to determine the block advance control, continues reading on the following pages without moving the block.",
                                            "_", Default.gAppCnstETLProdNam, 0, false,
                                            Default.gAppFlagDebugLevel_on, false, false);
                                    }
                                    #endregion
                                    // The pages per block grow by one eighth with integer division
                                    // (16 becomes 18, while 7 stays 7), and the block size is
                                    // recomputed as page × pages. Once the check leaves the flag
                                    // false, the condition above keeps the check from running
                                    // again in this call.
                                    if (Default.DSCNTOdatExt)
                                    {
                                        Default.DSCNTODBlcPS = Default.DSCNTODBlcPS + Default.DSCNTODBlcPS / 8;
                                        Default.DSCNTBLOCKFT = Default.DSCNTODBlcFS * Default.DSCNTODBlcPS;
                                        Default.DSUtilLog("            Extended page block (" + Default.DSCNTBLOCKFT.ToString("#,##0") + " Rows.) control(" + stmCurr.Work_DeltaColumnCntrl + ") of kept same values(" + mnClFstMntLDT + ").",
                                            "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, false, false);
                                        Default.DSCNTOdatExt = true;
                                    }

                                }
                                #endregion
                            }
                        }
                        #endregion
                        // Pauses between pages so that consecutive requests do not flood the
                        // service.
                        Thread.Sleep(SLTime);
                    }
                    catch (Exception error)
                    {
                        Default.DSUtilLog("            " + odataCommand + ", " + Default.DSinfo_Name_Statement + " failed command." + error.Message, "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);
                        // nPJ counts the failed reads in a row: a page that keeps failing is asked
                        // for again at most five times, then the load ends with the error below.
                        if (Default.DSOdt_SkipCnt > 0 & bFirstRead && nPJ < 5)
                        {
                            nPJ = nPJ + 1;
                            continue;
                        }
                        else
                        {
                            if (qtCommit == 0 && nPJ < 5)
                            {
                                nPJ = nPJ + 1;
                                continue;
                            }
                            else
                            {
                                // Error 0021 records the exception message and the failing URL,
                                // each on a new line after a carriage return, and ends the load.
                                LocalComandResult = LocalComandResult + error.Message + Convert.ToChar(13).ToString() + " OData [DS ERROR : 0021] - Connection fail" + Convert.ToChar(13).ToString() + odataCommand;
                                odataCommand = string.Empty;
                                break;
                            }
                        }

                    }
                }
                #region "Classification of controlled extraction as none more a blocks"
                // A final page shorter than DSCNTODBlcFS also counts as end of data after the loop
                // ends.
                if (qtCommit < Default.DSCNTODBlcFS)
                {
                    Default.DSCNTODFgBlc = false;
                    Default.DSCNTOdatEOF = true;
                }
                #endregion
                // At EOF in block mode with a carried-over offset, rows in _Temp2 matching the
                // delta filter are subtracted from the running total; a failure in this count is
                // ignored. Without EOF the log reports end of block (EOB) instead.
                if (Default.DSCNTOdatEOF)
                {
                    try
                    {
                        int fnotc = 0;
                        if (Default.DSOdt_SkipCnt2 > 0 && Default.DSCNTODBLOCD)
                        {
                            fnotc = Default.DataWarehouse_ExecuteScalar(@"
                                        SELECT count(*) FROM[" + Default.vDataWarehouse_Out_Schema.ToString().Trim() + "].[" + Default.DSinfo_Name_Statement + @"_Temp2] WITH (NOLOCK) WHERE " + Default.DSSplitColumnCommaWithBracket(stmCurr.Work_DeltaColumnCntrl) + " " + Default.DSinfo_FDTCNT, 500);
                        }
                        Default.DSCNTODCoutL = Default.DSCNTODCoutL - fnotc;
                    }
                    catch
                    { }
                    Default.DSUtilLog(string.Format("            EOF - {0} {1:#,##0} rows loaded.", Default.InsTablename, (bflag && Default.DSOdt_SkipCnt2 > 0) ? Default.DSOdt_SkipCnt2 + Default.DSOdt_SkipCnt + qtCommit : Default.DSCNTODCoutL), "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);
                }
                else
                {
                    Default.DSUtilLog(string.Format("            Page # {0} - {1} {2:#,##0} rows loaded.", 1 + (Default.DSOdt_SkipCnt2 + Default.DSOdt_SkipCnt) / nReadBocks, Default.InsTablename, (bflag && Default.DSOdt_SkipCnt2 > 0) ? Default.DSOdt_SkipCnt2 + Default.DSOdt_SkipCnt + qtCommit : Default.DSCNTODCoutL), "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);
                    Default.DSUtilLog(string.Format("            EOB - {0} {1:#,##0} rows loaded.", Default.InsTablename, (bflag && Default.DSOdt_SkipCnt2 > 0) ? Default.DSOdt_SkipCnt2 + Default.DSOdt_SkipCnt + qtCommit : Default.DSCNTODCoutL), "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on, false, false);
                }
            }
            catch (Exception error)
            {
                // Throws and error message when the read process has an exception
                Default.ComandResult = Default.ComandResult + "Odata [0106] - General connection failure:" + Default.DSinfo_TableName + " - " + error.Message + "\r\n";
                if (!string.IsNullOrEmpty(LocalComandResult))
                {
                    Default.ComandResult = Default.ComandResult + " - " + LocalComandResult + "\r\n";
                }
                Default.bDSMappedTable = false;
                return;
            }
            // Success means no error text was gathered; any text is passed to
            // Default.ComandResult, and it is logged with the table structures unless it is an
            // Odata[0100 or Odata[0200] message.
            if (string.IsNullOrEmpty(LocalComandResult))
            {
                DSBulkCopyConfirm = 1;
            }
            else
            {
                try
                {
                    Default.ComandResult = Default.ComandResult + LocalComandResult + "\r\n";
                    if (LocalComandResult.Contains("Odata[0100") || LocalComandResult.Contains("Odata[0200]"))
                    { }
                    else
                    {
                        Default.DSUtilLog("[DS ERROR : 4304,Odata]  " + LocalComandResult + "\r\n" + stmCurr.Work_LoadTempStructure + "\r\n" + stmCurr.Work_LoadFinalStructureinDW, "Statement : " + Default.DSCNTGetDSStCMD + "\r\nSql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure + ")\r\n" +
                                        "               Data Warehouse(" + stmCurr.Work_LoadFinalStructureinDW + ") \r\n" +
                                        "               Transformation(" + stmCurr.Work_LoadTMP2FinalTransformations + ") "
                                        , Default.gAppCnstETLProdNam, 40, true, Default.gAppFlagDebugLevel_on, false, false);
                    }
                }
                catch { }
            }
            // A non-empty list of oversized fields adds a warning that those fields are cut to
            // 500,000 characters per line.
            if (Default.gAppCstWannelist != "")
            {
                Default.ComandResult = Default.ComandResult + "\r\n" + Default.DSinfo_TableName + ", the field(s): " + Default.gAppCstWannelist + " exceeds 500,000 characters per line, need the need to use the field(s) or reduce the size of the field(s) in the DW for better load performance and searches. In this load, these fields will be truncated to 500,000 characters.";
            }
        }

        public static void MountControls(ref DSStatement stmCurr)
        {
            Default.DSCNTODBLOCD = Default.DSCNTODFgBlc = Default.DSCNTOdatEOF = false;
            #region "Block 1"            
            string GetCTFI = string.Empty;
            // The control filter is built by source type: dates become " <@CTLS_LSDT@> >=
            // DateTime'<value>'", numeric types an unquoted value, and everything else a quoted
            // value with single quotes doubled. The spaced " >= " later becomes " ge ".
            if (!String.IsNullOrEmpty(Default.DSinfo_DTCNT))
            {
                switch (Default.DSCNTGetSrcType.ToUpper())
                {
                    case var expression when expression.Contains("DATE"):
                        if (string.IsNullOrEmpty(Default.DSinfo_DTCNT))
                        {
                            Default.DSinfo_DTCNT = "1900-01-01";
                        }
                        GetCTFI = " <@CTLS_LSDT@> >= DateTime'" + Default.DSinfo_DTCNT + "'";
                        break;
                    case var expression when (expression.Contains("BIT") || expression.Contains("FLOAT") || expression.Contains("MONEY") || expression.Contains("DECIMAL") || expression.Contains("INT")):
                        if (string.IsNullOrEmpty(Default.DSinfo_DTCNT))
                        {
                            Default.DSinfo_DTCNT = "0";
                        }
                        GetCTFI = " <@CTLS_LSDT@> >= " + Default.DSinfo_DTCNT + " ";

                        break;
                    default:
                        GetCTFI = " <@CTLS_LSDT@> >= '" + Default.DSinfo_DTCNT.Replace("'", "''") + "'";
                        break;
                }
            }
            
            string GetCTC;
            // For OData-style text an existing sort gets the placeholder in front, so
            // "$orderby=Id" becomes "$orderby=<@CTLS_LSDT@>,Id". An existing filter is wrapped as
            // "$filter=(<control filter>) and (<old filter>)", and the sort is re-attached at the
            // end.
            if (Default.DSCNTGetDSStCMD.ToLower().Contains("$orderby=") || Default.DSCNTGetDSStCMD.ToLower().Contains("$filter="))
            {
                if (Default.DSCNTGetDSStCMD.ToLower().Contains("$orderby="))
                {
                    GetCTC = Default.DSCNTGetDSStCMD.Substring(Default.DSCNTGetDSStCMD.ToLower().IndexOf("$orderby="));
                    GetCTC = GetCTC.Replace("$orderby=", "$orderby=<@CTLS_LSDT@>,");
                    Default.DSCNTGetDSStCMD = Default.DSCNTGetDSStCMD.Substring(0, Default.DSCNTGetDSStCMD.ToLower().IndexOf("$orderby="));
                }
                else
                {
                    GetCTC = "&$orderby=<@CTLS_LSDT@>";
                }
                if (Default.DSCNTGetDSStCMD.ToLower().Contains("$filter="))
                {
                    Default.DSCNTGetDSStCMD = Default.DSCNTGetDSStCMD.Substring(0, Default.DSCNTGetDSStCMD.ToLower().IndexOf("$filter=")) + "$filter=(" + GetCTFI + ") and (" + Default.DSCNTGetDSStCMD.Substring(((Default.DSCNTGetDSStCMD.ToLower().IndexOf("$filter=")) + 8)) + ")";
                }
                else
                {
                    Default.DSCNTGetDSStCMD = Default.DSCNTGetDSStCMD + "&$filter=" + GetCTFI;
                }

            }
            else
            {
                // For SQL-style text the same is done with ORDER BY and WHERE, but the WHERE
                // condition is only added when a start value exists.
                if (Default.DSCNTGetDSStCMD.ToUpper().Contains(" ORDER BY "))
                {
                    GetCTC = Default.DSCNTGetDSStCMD.Substring(Default.DSCNTGetDSStCMD.ToUpper().IndexOf(" ORDER BY "));
                    GetCTC = GetCTC.Replace(" ORDER BY ", " ORDER BY <@CTLS_LSDT@>,");
                    Default.DSCNTGetDSStCMD = Default.DSCNTGetDSStCMD.Substring(0, Default.DSCNTGetDSStCMD.ToUpper().IndexOf(" ORDER BY "));
                }
                else
                {
                    GetCTC = " ORDER BY <@CTLS_LSDT@>";
                }
                if (!string.IsNullOrEmpty(Default.DSinfo_DTCNT))
                {
                    if (Default.DSCNTGetDSStCMD.ToUpper().Contains(" WHERE "))
                    {
                        Default.DSCNTGetDSStCMD = Default.DSCNTGetDSStCMD.Substring(0, Default.DSCNTGetDSStCMD.ToUpper().IndexOf(" WHERE ")) + " WHERE (" + GetCTFI + ") and (" + Default.DSCNTGetDSStCMD.Substring(((Default.DSCNTGetDSStCMD.ToUpper().IndexOf(" WHERE ")) + 6)) + ")";
                    }
                    else
                    {
                        Default.DSCNTGetDSStCMD = Default.DSCNTGetDSStCMD + " WHERE " + GetCTFI;
                    }
                }

            }
            Default.DSCNTGetDSStCMD = Default.DSCNTGetDSStCMD + " " + GetCTC.Trim();

            // When the command refers to the load table, the same control ordering and filter are
            // written into ComTablename, the suffix that ExecuteBulkCopy appends to its query.
            if (Default.DSCNTGetDSStCMD.Contains(Default.InsTablename))
            {
                if (Default.ComTablename.Contains("$orderby="))
                {
                    GetCTC = Default.ComTablename.Substring(Default.ComTablename.ToLower().IndexOf("$orderby="));
                    GetCTC = GetCTC.Replace("$orderby=", "$orderby=<@CTLS_LSDT@>,");
                    Default.ComTablename = Default.ComTablename.Substring(0, Default.ComTablename.ToLower().IndexOf("$orderby="));
                }
                else
                {
                    GetCTC = "&$orderby=<@CTLS_LSDT@>";
                }
                if (!string.IsNullOrEmpty(Default.DSinfo_DTCNT))
                {
                    if (Default.ComTablename.Contains("$filter="))
                    {
                        Default.ComTablename = Default.ComTablename.Substring(0, Default.ComTablename.ToLower().IndexOf("$filter=")) + "$filter=(" + GetCTFI + ") and (" + Default.ComTablename.Substring(((Default.ComTablename.ToLower().IndexOf("$filter=")) + 8)) + ")";
                    }
                    else
                    {
                        Default.ComTablename = Default.ComTablename + "&$filter=" + GetCTFI;
                    }
                }
                Default.ComTablename = Default.ComTablename + " " + GetCTC.Trim();
            }
            // The key columns are appended to the sort, for example giving
            // "&$orderby=<@CTLS_LSDT@>,Id", so that rows sharing a control value keep a stable
            // order across pages. When the key already includes the control column, a warning is
            // logged and the placeholder is removed from the sort.
            if (!string.IsNullOrEmpty(stmCurr.Work_LoadPKColumns))
            {
                if (!string.IsNullOrEmpty(GetCTC))
                {
                    Default.ComTablename = Default.ComTablename + "," + stmCurr.Work_LoadPKColumns;
                    if (Default.DSSplitColumnCommaWithBracket(stmCurr.Work_LoadPKColumns).Contains(Default.DSBracket(stmCurr.Work_DeltaColumnCntrl)))
                    {
                        Default.DSUtilLog("Warning, the use of a control column can compromise the loading process.", "_", Default.gAppCnstETLProdNam, 40, false, Default.gAppFlagDebugMapping_on, false, false);
                        Default.ComTablename = Default.DSUnBracket(Default.ComTablename.Replace("<@CTLS_LSDT@>,", ""), false);
                    }
                    Default.ComTablename = Default.DSUnBracket(Default.ComTablename, false);
                }
            }
            #endregion
            Default.DSCNTODFgBlc = Default.DSCNTODBLOCD = true;
        }
        /// <summary>
        /// Keeps a value unquoted only if it parses as an invariant-culture decimal with an
        /// optional sign, decimal point or exponent, such as "-12.5" or "1E3". Anything else,
        /// including "1,000", " 5" and the empty string, is returned in single quotes.
        /// </summary>
        private static string NumericLiteral(string value)
        {
            decimal parsed;
            if (decimal.TryParse(value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out parsed))
            {
                return value;
            }
            return "'" + value + "'";
        }
        /// <summary>
        /// Reads the second top-level property of a JSON object, such as "value" after the context
        /// entry of an OData V4 reply. That property must be an array, and the first property value
        /// of its first element is returned as text. Any other shape, an empty array or a parse
        /// error gives "".
        /// </summary>
        public static string GetFirstValueInJsonArray(string text)
        {
            try
            {
                JavaScriptSerializer js = new JavaScriptSerializer();
                object obj = js.Deserialize<object>(text);

                int index = 0;
                foreach (object item in ((Dictionary<string, object>)obj).Values)
                {
                    if (index == 1)
                    {
                        foreach (object it in ((Dictionary<string, object>)((object[])item)[0]).Values)
                        {
                            return it.ToString();
                        }
                    }
                    index++;
                }
            }
            catch (Exception)
            {
            }
            return "";
        }
        /// <summary>
        /// Requests one sample row and returns the time-zone suffix of its first value. Laternative
        /// chooses Gettimezonex, which keeps offsets such as "-03:00", over Gettimezone. The
        /// request never times out (-1), and any failure while getting or reading the response
        /// gives "".
        /// </summary>
        public static string GetEndCharsDate(string url, string authInfo, string scheme, bool Laternative)
        {
            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
            authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
            httpRequest.Timeout = -1;
            httpRequest.KeepAlive = false;
            httpRequest.Headers["Authorization"] = scheme + " " + authInfo;
            string result = string.Empty;
            try
            {
                using (HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse())
                using (StreamReader reader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    string json = reader.ReadToEnd();
                    if (Laternative)
                    {
                        result = Gettimezonex(GetFirstValueInJsonArray(json));
                    }
                    else
                    {
                        result = Gettimezone(GetFirstValueInJsonArray(json));
                    }
                }
            }
            catch
            {
                result = string.Empty;
            }
            return result;
        }
        /// <summary>
        /// Looks only past the first 19 characters (yyyy-MM-ddTHH:mm:ss). It returns "Z" when
        /// present, otherwise the text from the last "-" or "+", for example "+00:00". Input
        /// shorter than 20 characters, or null, gives "".
        /// </summary>
        public static string Gettimezonex(string fiedDateTime)
        {
            //Expected values "2021-11-02T12:42:22.660373+00:00",.
            string result = string.Empty;
            try
            {
                if (fiedDateTime.ToString().Length < 20)
                {
                    result = string.Empty;
                }
                else
                {
                    if (fiedDateTime.ToString().Substring(19).Contains("Z"))
                    {
                        result = "Z";
                    }
                    else
                    {
                        if (fiedDateTime.ToString().Substring(19).Contains("-"))
                        {
                            result = fiedDateTime.ToString().Substring(fiedDateTime.LastIndexOf("-"));
                        }
                        else
                        {
                            if (fiedDateTime.ToString().Substring(19).Contains("+"))
                            {
                                result = fiedDateTime.ToString().Substring(fiedDateTime.LastIndexOf("+"));
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return result;
        }
        /// <summary>
        /// The same search as Gettimezonex, but any suffix found is replaced by "Z", so the result
        /// is only ever "Z" or "".
        /// </summary>
        public static string Gettimezone(string fiedDateTime)
        {
            //Expected values "2021-11-02T12:42:22.660373+00:00",.
            string result = string.Empty;
            try
            {
                if (fiedDateTime.ToString().Length < 20)
                {
                    result = string.Empty;
                }
                else
                {
                    if (fiedDateTime.ToString().Substring(19).Contains("Z"))
                    {
                        result = "Z";
                    }
                    else
                    {
                        if (fiedDateTime.ToString().Substring(19).Contains("-"))
                        {
                            result = fiedDateTime.ToString().Substring(fiedDateTime.LastIndexOf("-"));
                        }
                        else
                        {
                            if (fiedDateTime.ToString().Substring(19).Contains("+"))
                            {
                                result = fiedDateTime.ToString().Substring(fiedDateTime.LastIndexOf("+"));
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            if (!string.IsNullOrEmpty(result))
            {
                result = "Z";
            }
            return result;
        }
    }
}
