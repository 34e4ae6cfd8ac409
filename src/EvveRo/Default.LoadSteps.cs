/*
 * Runs every queued refresh step in dicRefreshSteps in order, updating shared progress fields
 * (step counter, percent, titles) that other code reads, and logging one summary line per step.
 * Type 1 steps load a statement into the warehouse through RefreshTable, with up to four attempts
 * per block and repeated passes while paged block loading reports a full page. Types 2 to 5 each
 * make a single refresh call and record OK or Failure. Much of the state is shared static fields:
 * ComandResult carries the latest error text, the DSCNT* fields carry paging counters, and
 * DSVariableArea carries the current object.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Data.Common;
using System.Data.SqlClient;
using System.Transactions;
using System.Net.Http;
 
using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX.VariableArea; 

using static System.String;


namespace EvveRo
{
    static partial class Default
    {
        /// <summary>
        /// Returns false only when cancellation is seen at the top of a step; every other way out
        /// of the loop, including cancellation seen after a step, returns true.
        /// </summary>
        public static bool LoadStepsNow()
        {
            // Collects the summary text for the current step; it is logged and cleared at the end
            // of each step, so one step's summary never leaks into the next.
            string _NotifyMessage = string.Empty;
            int numberofsteps = dicRefreshSteps.Count;
            // Zero-based index of the step being run, used for both the step counter and the
            // percent values.
            double currentstep = 0;
            double _workint;
            
            foreach (var c in dicRefreshSteps)
            {
                // Percent shown while a step runs sits 80% of the way into that step, e.g. the
                // first of 4 steps gives (0 + 0.80) / 4 * 100 = 20.
                _workint = (Convert.ToDouble((currentstep + 0.80)) / numberofsteps) * 100;
                DSTskDispStep = String.Format("{0}/{1}", (1 + currentstep), numberofsteps);
                // Padding to at least five characters and cutting to five keeps the percent short,
                // e.g. "20    " becomes "20" and "33.333333" becomes "33.33".
                DSTskDispPerc = string.Format("{0}    ", _workint).Substring(0, 5).Trim() + "%";
                DSTskTitleSup = c.Value.ObjectName;
                DSTskTitleInf = string.Empty;

                // Clears the previous step's error text and result count so that neither is
                // reported against this step.
                DSinfo_BASCNT = ComandResult = string.Empty;
                bDSLoadForceVMaxAll = false;

                // Cancellation seen here ends the whole run with false, before any work for this
                // step.
                if (cancelToken.IsCancellationRequested) { return false; }

                // The object id is replaced only for checked steps; an unchecked step keeps
                // whatever id the previous step left in DSVariableArea.
                if (c.Value.Checkd)
                {
                    DSVariableArea.ObjectId = c.Value.ObjectID;
                }

                DSVariableArea.ObjectType = c.Value.ObjectType;

                switch (c.Value.ObjectType)
                {
                    case 1:
                        #region STATEMENT
                        var statement = dicStatement[c.Value.ObjectID];
                        // Builds the connection string once and caches it on the data source
                        // entry, so later statements on the same source reuse it.
                        if (String.IsNullOrEmpty(dicDataSource[statement.vStatement_DataSource_Key].vDataSource_StringConnection))
                        {
                            dicDataSource[statement.vStatement_DataSource_Key].vDataSource_StringConnection = DSToolkit.MountStringConnection(dicDataSource[statement.vStatement_DataSource_Key]);
                        }
                        // A pending log statement is written to the warehouse once and then
                        // cleared, so it is not written again by the next statement.
                        if (!string.IsNullOrEmpty(EnvrmMKLogSt)) // Env Make make Log
                        {
                            DataWarehouseNonQuery(EnvrmMKLogSt, 1000, true, true);
                            EnvrmMKLogSt = string.Empty;
                        }

                        // Resets the paging counters for this statement: blocks done, rows loaded,
                        // and the skip flag.
                        DSCNTODaBloc = 0;
                        DSCNTODCoutL = 0;
                        DSCNTODFSkip = false;
                        DSCNTODBlcPS = DSCNTODBlocS;
                        DSCNTODBlcFS = dicDataSource[statement.vStatement_DataSource_Key].vDataSource_ORead;
                        // Total rows per block pass is the data source read factor times the block
                        // size, e.g. 5 × 1000 = 5000.
                        DSCNTBLOCKFT = DSCNTODBlcFS * DSCNTODBlcPS;

                        DSTskTitleInf = statement.vStatement_Name_Statement;

                        ComTablename = string.Empty;
                        gAppCstWannelist = string.Empty;
                        statement.Work_LoadTempStructure = DSOdt_DTCNT = string.Empty;

                        DSCNTODFgBlc = DSCNTODBLOCD = statement.Work_Ctrl_RemapReset = statement.Work_Ctrl_Remapping = false;
                        DSCNTOdatEOF = DSCNTOdatExt = true;
                        DTBSDateSTARP = string.Empty;

                        // Attempt counter shared across passes of the while loop; it is reset to 0
                        // only after a full page block succeeds, so each block gets a fresh set of
                        // up to four attempts.
                        int retry = 0;
                        dicDataSource[statement.vStatement_DataSource_Key].vDataSource_OdataLoadDSCharOffset = string.Empty;

                        bool _checkio;
                        string OptiLastWord;

                        // Each pass loads one block; the loop repeats only while paged loading
                        // reports a full block, and otherwise ends after one pass.
                        while (true)
                        {
                            _checkio = false;
                            ComandResult = string.Empty;

                            // A source already marked Unavailable that does not pass
                            // VerifyOutdated gets an error message seeded into ComandResult before
                            // the attempts start.
                            if (dicDataSource[statement.vStatement_DataSource_Key].vDataSource_Status == DataSourceStatus.Unavailable
                                && !DSDatasource.VerifyOutdated(statement.vStatement_DataSource_Key))
                            {
                                ComandResult += String.Format("||[DS ERROR: 0404,{1}] There was an error communicating with the data source({0}).Check your credentials and try again.If this error persists, contact your data base administrator.", dicDataSource[statement.vStatement_DataSource_Key].vDataSource_Name, DSToolkit.LineNumber());
                            }
                            
                            // Resumes from the shared counter, so attempts already used in this
                            // pass are not given again.
                            for (int i = retry; i < 4; i++)
                            {
                                retry += 1;
                                if (cancelToken.IsCancellationRequested) 
                                {
                                    break; 
                                }

                                string _info = "Retry # " + i.ToString().Trim();
                                if (DSCNTODFgBlc && string.IsNullOrEmpty(ComandResult)) { _info = "Next block of data"; }

                                // From the second attempt on, the previous attempt's error is
                                // logged, the code waits three seconds, and remapping flags are
                                // raised; the first attempt starts with remapping off.
                                if (i > 0)
                                {
                                    // A result carrying the Odata[0200] marker stops further
                                    // attempts at once.
                                    if (ComandResult.Contains("Odata[0200]")) { break; }

                                    if (!string.IsNullOrEmpty(ComandResult))
                                    {
                                        DSUtilLog("         " + statement.vStatement_Name_Statement + "  " + _info + "  \r\n" +
                                                 "                                       " + ComandResult.Trim().Replace("\r\n", "") + "\r\n" +
                                                 "\t\t\t\t\t\t\t\t\t   " + DSCNTGetDSStCMD + "\r\n" +
                                                 "\t\t\t\t\t\t\t\t\t   [" + vDataWarehouse_Out_Schema.ToString().Trim() + "].[" + DSinfo_Name_Statement + "] (" + statement.Work_LoadTempStructure, "_", gAppCnstETLProdNam, 20, true, gAppFlagDebugLevel_on, false, false);
                                    }

                                    DSTskEvCpLine = "         " + _info + " - " + statement.vStatement_Name_Statement;
                                    Thread.Sleep(3000);

                                    if (!string.IsNullOrEmpty(ComandResult))
                                    {
                                        // The first failure turns on remapping only; a later
                                        // failure, or any failure after the second attempt, also
                                        // requests a remap reset.
                                        if (statement.Work_Ctrl_Remapping || i > 1) { statement.Work_Ctrl_RemapReset = true; }

                                        statement.Work_Ctrl_Remapping = true;
                                    }

                                }
                                else
                                {
                                    statement.Work_Ctrl_RemapReset = statement.Work_Ctrl_Remapping = false;
                                }

                                // With no known columns the statement is always remapped and
                                // reset, whatever the attempt number.
                                if (statement.vStamentColumnsList.Count == 0)
                                {
                                    statement.Work_Ctrl_RemapReset = statement.Work_Ctrl_Remapping = true;
                                }

                                ComandResult = String.Empty;
                                // ComandResult is cleared first, so anything in it afterwards
                                // comes from this RefreshTable call.
                                _checkio = RefreshTable(c.Value.ObjectID, c.Value.ObjectName, c.Value.LoadType);

                                if (!string.IsNullOrEmpty(ComandResult))
                                {
                                    // Appending "||" marks an error as final; the check at the
                                    // "||" test below then strips the marker and stops retrying.
                                    if (i > 2 && ComandResult.ToString().Contains("01052") && !ComandResult.ToString().Contains("||")) { ComandResult += "||"; }

                                    // On the fourth attempt (i = 3), or when the object name is
                                    // invalid, the error is always made final.
                                    if (i > 2 || ComandResult.ToString().Contains("Invalid object name"))
                                    { if (!ComandResult.ToString().Contains("||")) { ComandResult += "||"; } }

                                    // Errors with the 0303 or 0404 markers mark an available
                                    // source as Unavailable, which makes the step skip after the
                                    // attempt loop.
                                    if (dicDataSource[statement.vStatement_DataSource_Key].vDataSource_Status != DataSourceStatus.Unavailable)
                                    {
                                        if (ComandResult.ToString().Contains("0303") || ComandResult.ToString().Contains("0404"))
                                            dicDataSource[statement.vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.Unavailable;
                                    }

                                    if (ComandResult.Contains("||"))
                                    {
                                        ComandResult = ComandResult.Replace("||", "");
                                        _checkio = false;
                                        break;
                                    }

                                    // A column-length error after the second attempt turns on
                                    // forcing all columns to maximum size, once per step, since
                                    // the flag is cleared only at the start of each step.
                                    if (!bDSLoadForceVMaxAll && i > 1 && ComandResult.ToString().Contains("invalid") && ComandResult.ToString().Contains("column") && ComandResult.ToString().Contains("length")) 
                                    {
                                        bDSLoadForceVMaxAll = true;
                                        // Stepping i back gives the forced-size load a retry under
                                        // the same attempt number, and the cleared error keeps it
                                        // from being treated as a failure.
                                        i -= 1;
                                        ComandResult = string.Empty;
                                    }

                                }

                                if (_checkio) { break; }
                                if (cancelToken.IsCancellationRequested) { break; }

                            }

                            DSCNTMkTgSQLCMD = string.Empty;
                            OptiLastWord = "loaded";
                            // A frozen-table marker or an Unavailable source skips the rest of
                            // this statement, reporting the skip reason in place of a row count.
                            if (ComandResult.ToString().Contains("8235") || dicDataSource[statement.vStatement_DataSource_Key].vDataSource_Status == DataSourceStatus.Unavailable)
                            {
                                if (ComandResult.ToString().Contains("8235")) { OptiLastWord = " Skip, This table is frozen."; } else { OptiLastWord = " Skip, This data source(" + dicDataSource[statement.vStatement_DataSource_Key].vDataSource_Name + ") Unavailable."; }
                                _NotifyMessage = c.Value.ObjectName + OptiLastWord;
                                
                                ComandResult = ComandResult.Replace("8235", "");
                                // With the UI active the error text is dropped, so the summary at
                                // the end of the step shows only the skip reason.
                                if (gAppCnstUIActive) { ComandResult = string.Empty; }
                                goto NEXTREFRESH;
                            }

                            // Later checks override earlier ones, e.g. a refresh type of "replace
                            // full" ends as "loaded".
                            if (DSCNTInfRfrshTp.ToLower().Contains("replace")) OptiLastWord = "replaced";
                            if (DSCNTInfRfrshTp.ToLower().Contains("upsert")) OptiLastWord = "upserted";
                            if (DSCNTInfRfrshTp.ToLower().Contains("append")) OptiLastWord = "appended";
                            if (DSCNTInfRfrshTp.ToLower().Contains("*") || DSCNTInfRfrshTp.ToLower().Contains("full")) OptiLastWord = "loaded";

                            if (cancelToken.IsCancellationRequested) { goto NEXTREFRESH; }

                            // Another pass runs only in block mode, when the last block returned
                            // exactly a full page and the attempt succeeded; a short page or a
                            // failure ends the statement.
                            if (DSCNTODFgBlc && DSCNTODBlcPS == DSCNTODCoutB && _checkio)
                            {
                                DSCNTODaBloc += 1;
                                if (gAppCnstUIActive && !DSCNTODFSkip) { DSTskTitleInf = c.Value.ObjectName + gAppCstLineBreak + DSCNTODCoutL.ToString("#,##0") + " rows " + OptiLastWord; }

                                DSUtilLog("            End of Page Block " + DSCNTODaBloc.ToString() + ", partial total of " + DSCNTODCoutL.ToString("#,##0") + " rows " + OptiLastWord, "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on, false, false);
                                retry = 0;
                                continue;
                            }
                            else { break; }

                        }

                        // The UI summary shows the row count only when rows were loaded and the
                        // last attempt succeeded.
                        if (DSCNTODCoutL > 0 & _checkio && gAppCnstUIActive)
                        {
                            _NotifyMessage = c.Value.ObjectName + "     (" + DSCNTODCoutL.ToString("#,##0") + " rows " + OptiLastWord + ")";
                        }
                        else
                        {
                            // Without the UI, success shows the row count (possibly 0) and failure
                            // shows " - Failure".
                            _NotifyMessage = c.Value.ObjectName + (_checkio ? "     (" + DSCNTODCoutL.ToString("#,##0") + " rows " + OptiLastWord + ")" : " - Failure");
                        }

                        #endregion
                        break;

                    case 2:
                        // Types 2 to 5 each make one call and append OK or Failure to the summary;
                        // any other type adds nothing and leaves the summary empty.
                        _NotifyMessage += "Tableau Extract: " + c.Value.ObjectName + " - " + (RefreshTableau(c.Value.ObjectName, c.Value.Parameter) ? "OK" : "Failure");
                        break;

                    case 3:
                        _NotifyMessage += "Script Refresh: " + c.Value.ObjectName + " - " + (RefreshScript(c.Value.ObjectName) ? "OK" : "Failure");
                        break;

                    case 4:
                        _NotifyMessage += "Command Line: " + c.Value.ObjectName + " - " + (RefreshCommandLine(c.Value.ObjectName, c.Value.Parameter) ? "OK" : "Failure");
                        break;

                    case 5:
                        _NotifyMessage += "Download to CSV:  " + c.Value.ObjectName + " - " + (RefreshDownloadCSV(c.Value.ObjectName, c.Value.Parameter) ? "OK" : "Failure");
                        break;
                }


                // Target for skipped statements as well as the normal end of every step.
                NEXTREFRESH:

                if (cancelToken.IsCancellationRequested) 
                {
                    DSTskDispPerc = "";
                    DSCNTMkTgSQLCMD = string.Empty;
                    break; 
                }

                // Percent after the step finishes, e.g. the first of 3 steps gives 1 / 3 * 100 =
                // 33.333…, shown as "33.33%".
                _workint = (Convert.ToDouble((currentstep + 1)) / numberofsteps) * 100;
                DSTskDispPerc = ((_workint.ToString() + "    ").Substring(0, 5).Trim()) + "%";

                // Steps with nothing to report, such as an unknown type, add no line to the event
                // text or the log.
                if (_NotifyMessage != "")
                {
                    DSTskEvTbLine += "\r\n " + _NotifyMessage;
                    // The error text is added to the logged line only; the event text above
                    // already got the summary without it.
                    if (ComandResult != "") { _NotifyMessage += "\r\n                             " + ComandResult; }
                    // Adds spacing in front of the row count for the log line only.
                    DSUtilLog(_NotifyMessage.Replace("(" + DSCNTODCoutL.ToString("#,##0"), "          (" + DSCNTODCoutL.ToString("#,##0")), "_", gAppCnstETLProdNam, 1, true, false, false, false);
                    _NotifyMessage = string.Empty;

                }

                // Forces a garbage collection after each step so memory from the finished step is
                // reclaimed before the next one starts.
                GC.Collect();
                currentstep += 1;

                // When this flag is set, the run stops after the current step and still returns
                // true.
                if (gAppCnstFailIPv4Metadata) { break; }
            }

            return true;
        }


    }
}
