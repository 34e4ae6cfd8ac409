/*
 * Runs SQL text against two SQL Server databases whose connection strings sit in shared static
 * fields of Default: sDataWarehouse_StringConnect for the warehouse and
 * sMetaDataSystem_StringConnect for metadata. The file also holds helpers for schema names,
 * duplicate data-source names, name validation and version numbers. The non-query runners first
 * rewrite the command text, then open a new connection on each attempt and run the batch in a
 * transaction. On failure they retry after a 3-second pause, then log through DSUtilLog and report
 * false. gAppCnstFailIPv4Metadata is cleared whenever a metadata connection opens and set once a
 * level-1 failure notice has been shown, so that notice comes back only after a successful open in
 * between. ComandResult carries a "||"-prefixed error text that later warehouse failures read to
 * stop logging.
 */
using EvveRo;
using System.Data.SqlClient;
using Microsoft.Win32;
using System;
using System.Data;
using System.Data.Common;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Security.Policy;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Management;
using System.Security.Principal;
using System.ServiceProcess;
using System.Net.NetworkInformation;
using EvveRo.Properties;
using System.Net.Sockets;

namespace EvveRo
{
    internal static partial class Default
    {
        /// <summary>
        /// Runs one batch against the data warehouse, as an extension on the SQL text, and returns
        /// true only once the transaction commits. With Retrytabled, a failure inside the
        /// connection is retried until three attempts have run. With Retrytabled false, the first
        /// such failure falls to Fim and returns false with nothing logged. iTimeout goes to
        /// CommandTimeout, where 0 means no time limit.
        /// </summary>
        public static bool DataWarehouseNonQuery(this string sNonQuery_Command, int iTimeout = 0, bool logable = true, bool Retrytabled = true)
        {

            if (sNonQuery_Command.ToString().Trim() == "") return false;

            // When no warehouse string is set yet, the one in vDataWarehouse_StringConnect is
            // copied in, so this and later calls use it.
            if (string.IsNullOrEmpty(sDataWarehouse_StringConnect) & !string.IsNullOrEmpty(vDataWarehouse_StringConnect))
            {
                sDataWarehouse_StringConnect = vDataWarehouse_StringConnect;
            }
            // With no connection string in either field, nothing runs and false is returned.
            if (string.IsNullOrEmpty(sDataWarehouse_StringConnect)) return false;

          

            // The three rewrites collapse doubled brackets but keep the quoted literals '[[' and
            // ']]'. Those literals are first swapped for char(...) text, then the doubled brackets
            // collapse, then the literals are put back. For example, SELECT [[Name]] FROM t WHERE
            // c = '[[' becomes SELECT [Name] FROM t WHERE c = '[['.
            sNonQuery_Command = sNonQuery_Command.Replace("'[['", "char(91) + char(91)").Replace("']]'", "char(93) + char(93)");
            sNonQuery_Command = sNonQuery_Command.Replace("[[", "[").Replace("]]", "]");
            sNonQuery_Command = sNonQuery_Command.Replace("char(91) + char(91)", "'[['").Replace("char(93) + char(93)", "']]'");

            bool functionReturnValue = false;

            // Counts attempts and is incremented each time control passes ReTry. The first pass
            // therefore runs with 1, and the 3-second wait applies from the second pass on.
            int ReTryDB = 0;
        ReTry:

            ReTryDB = ReTryDB + 1;

            if (ReTryDB > 1)
            {
                Thread.Sleep(3000);
            }

            try
            {
                // A new connection is built from sDataWarehouse_StringConnect on every attempt, so
                // a change to that field between attempts is used by the next one.
                using (SqlConnection NonQuery_Connection = new SqlConnection(sDataWarehouse_StringConnect))
                {
                    try
                    {
                        NonQuery_Connection.Open();

                        using (SqlTransaction Command_Transaction = NonQuery_Connection.BeginTransaction())
                        {
                            try
                            {
                                SqlCommand NonQuery_Command = new SqlCommand(sNonQuery_Command, NonQuery_Connection);

                                NonQuery_Command.CommandTimeout = iTimeout;

                                NonQuery_Command.Transaction = Command_Transaction;
                              
                                NonQuery_Command.ExecuteNonQuery();

                                // The result is set after Commit, so a failed commit leaves it
                                // false.
                                Command_Transaction.Commit();

                                functionReturnValue = true;
                            }
                            catch
                            {
                                // A failure in execute or commit tries a rollback and ignores a
                                // failed rollback. It then rethrows, so the catch below decides
                                // about retrying with the original exception.
                                try
                                {
                                    Command_Transaction.Rollback();
                                }
                                catch // ignore
                                {
                                }
                                throw;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // With Retrytabled false this block is skipped and control falls to Fim,
                        // so the method returns false without any log entry.
                        if (Retrytabled)
                        {
                            // ReTryDB is 1, 2 or 3 here. Only 1 and 2 loop back, so three attempts
                            // run before anything is logged.
                            if (ReTryDB < 3)
                            {
                                goto ReTry;
                            }
                            else
                            {
                                EnvrmMKLogBs = string.Empty;
                                // A ComandResult that already holds a '||' error, such as the one
                                // set below when no dialog can be shown, turns logging off for
                                // this failure.
                                if (ComandResult.Contains("||")  & logable) logable = false;

               

                                if (logable)
                                {
                                    // Treats the failure as a credential or connection problem
                                    // when the lower-cased message contains database, user, pass
                                    // or logon. This is a plain substring match, so any message
                                    // mentioning, for example, a user takes this path.
                                    if (ex.Message.ToLower().Contains("database") || ex.Message.ToLower().Contains("user") || ex.Message.ToLower().Contains("pass") || ex.Message.ToLower().Contains("logon"))
                                    {
                                        // The dialog appears only with the UI active, in admin
                                        // mode and with no ArgUICode. In every other case the
                                        // error text is stored in ComandResult with the '||'
                                        // marker.
                                        if (gAppCnstUIActive == true && gAppUIAdmCtl == true && string.IsNullOrEmpty(ArgUICode))
                                        {
                                            DSUtilLog("Connection to data warehouse failed.Please check the credentials: \r\n" + ex.Message + "\r\n\r\n[DS ERROR: DW404," + RENBELIX.Model.DSToolkit.LineNumber().ToString() + "] " + gAppCnstMessIPv4DataWarehouse, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, logable, gAppFlagDebugLevel_on, gAppCnstCLActive, logable);

                                            // Shows the warehouse connection dialog modally and
                                            // retries after it closes. Trace: attempts 1 to 3 fail
                                            // and the dialog opens; attempt 4 fails and it opens
                                            // again; attempt 5 fails, it opens a third time,
                                            // ReTryDB is 5 and control leaves through Fim. That
                                            // makes at most three dialogs and five attempts.
                                            CTDataWarehouse ctdw = new CTDataWarehouse();

                                            ctdw.ShowDialog();

                                            if (ReTryDB >= 5)
                                            {
                                                goto Fim;
                                            }

                                            goto ReTry;
                                        }
                                        else
                                        {
                                            ComandResult = "||[DS ERROR: DW404," + RENBELIX.Model.DSToolkit.LineNumber().ToString() + "] Connection to data warehouse failed.Please check the credentials";
                                        }
                                    }
                                    else if (sNonQuery_Command.ToUpper().Contains("zLog_ETL".ToUpper()))
                                    {
                                        // Reached for failing commands that name zLog_ETL in any
                                        // letter case. EnvrmMKLogBs is emptied here, so the check
                                        // further down reacts only to a value set by the calls in
                                        // between.
                                        EnvrmMKLogBs = string.Empty;

                                        // The message is lower-cased and compared with a
                                        // lower-case literal.
                                        if (ex.Message.ToLower().Contains("invalid column name"))
                                        {
                                            // On an invalid-column error, resolves the schema and
                                            // resets DSCNTCTblCrt. It then drops zLog_ETL in that
                                            // schema if it exists, through
                                            // MetaDataSystem_ExecuteNonQuery, which opens
                                            // sMetaDataSystem_StringConnect.
                                            vDataWarehouse_Schema_Default = Default.WhatismySchemaName(vDataWarehouse_Schema);

                                            DSCNTCTblCrt = false;

                                            MetaDataSystem_ExecuteNonQuery("IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE schema_Name(schema_id) = N'" + vDataWarehouse_Schema_Default.ToString().Trim() + "' and name = N'zLog_ETL') Drop TABLE[" + vDataWarehouse_Schema_Default.ToString().Trim() + "].[zLog_ETL]", 0, true,true);

                                        }


                                        // EnvrmMKLogBs was emptied just above, so
                                        // DSGetEnvrmMKLogSt runs only when a call in this branch
                                        // has filled it again.
                                        if (!string.IsNullOrEmpty(EnvrmMKLogBs))
                                        {
                                            DSGetEnvrmMKLogSt();
                                        }

                                        DSUtilLog("[DS ERROR: DW10285]" + ex.Message, GetExceptionInformation(ex).ToString() + "\r\n" + sNonQuery_Command, gAppCnstETLProdNam, 40, logable, gAppFlagDebugLevel_on, false, false);
                                    }
                                    else
                                    {
                                        // Any other failure is logged twice, under DW404 with the
                                        // warehouse message and under DW10499, both with the
                                        // command text attached.
                                        DSUtilLog("[DS ERROR: DW404," + RENBELIX.Model.DSToolkit.LineNumber().ToString() + "]" + gAppCnstMessIPv4DataWarehouse + "\r\n" + ex.Message + "\r\n" + sNonQuery_Command, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 40, logable, gAppFlagDebugLevel_on, false, false);
                                        DSUtilLog("[DS ERROR: DW10499]" + ex.Message, GetExceptionInformation(ex).ToString() + "\r\n" + sNonQuery_Command, gAppCnstETLProdNam, 40, logable, gAppFlagDebugLevel_on, false, false);
                                    }
                                        
                                }
                            }
                        }


                    // Each failure that is not sent back to ReTry, including the dialog path after
                    // five attempts, ends here and reports false.
                    Fim:
                        functionReturnValue = false;

                    }

                } 
                
            }
            catch (Exception ex)
            {
                // Handles exceptions thrown outside the inner catch, such as a connection string
                // the SqlConnection constructor rejects. These are retried until ReTryDB reaches
                // 3, whatever Retrytabled says, and only then logged.
                if (ReTryDB < 3)
                {
                    goto ReTry;
                }

                DSUtilLog("[DS ERROR: DW404," + RENBELIX.Model.DSToolkit.LineNumber().ToString() + "]" + Default.gAppCnstMessIPv4DataWarehouse, GetExceptionInformation(ex).ToString() + "\r\n" + ex.Message + "\r\n" + sNonQuery_Command, gAppCnstETLProdNam, 40, logable, gAppFlagDebugLevel_on, false, logable);

            }
            // True when some attempt committed, even if earlier attempts failed.
            return functionReturnValue;

        }

        



        /// <summary>
        /// Runs a batch on the metadata database in a transaction and returns true only after a
        /// commit. Unlike MetaDataSystem_ExecuteNonQuery it has no logable switch. Execute or
        /// commit failures loop back while attempts remain, and messages containing 'inst' are
        /// dropped without a log entry.
        /// </summary>
        public static bool MetaDataSystem_ExecuteNonQueryt(this string sNonQuery_Command, int iTimeout = 0, bool Retrytabled = true)
        {
            if (sNonQuery_Command.ToString().Trim() == "")
                return false;

            sNonQuery_Command = sNonQuery_Command.Replace("'[['", "char(91) + char(91)").Replace("']]'", "char(93) + char(93)");
            sNonQuery_Command = sNonQuery_Command.Replace("[[", "[").Replace("]]", "]");
            sNonQuery_Command = sNonQuery_Command.Replace("char(91) + char(91)", "'[['").Replace("char(93) + char(93)", "']]'");

            // Commands containing [Statement] keep their quoted text as is. Otherwise each 'NULL'
            // literal becomes SQL NULL and each empty string between commas becomes NULL. The
            // loops are needed because Replace skips overlapping matches: ,'','', becomes
            // ,NULL,'', after one pass and ,NULL,NULL, after the second.
            if (!sNonQuery_Command.Contains("[Statement]"))
            {
                while (sNonQuery_Command.Contains("'NULL'"))
                    sNonQuery_Command = sNonQuery_Command.Replace("'NULL'", "NULL");

                while (sNonQuery_Command.Contains(",'',"))
                    sNonQuery_Command = sNonQuery_Command.Replace(",'',", ",NULL,");
            }

            var ret = false;

            int ReTryDB = 0;

        ReTry:
            try
            {
                // The counter grows inside the try, so a pass that fails before opening still
                // counts as an attempt.
                ReTryDB = ReTryDB + 1;
                using (SqlConnection NonQuery_Connection = new SqlConnection(sMetaDataSystem_StringConnect))
                {
                    try
                    {
                        // The 3-second pause comes before Open, on the second attempt and later
                        // ones.
                        if (ReTryDB > 1) Thread.Sleep(3000);

                        NonQuery_Connection.Open();

                        // A successful open clears the shared failure flag, which re-arms the
                        // one-time MD404 notice for the next outage.
                        gAppCnstFailIPv4Metadata = false;

                        using (SqlTransaction Command_Transaction = NonQuery_Connection.BeginTransaction())
                        {
                            try
                            {
                                SqlCommand NonQuery_Command = new SqlCommand(sNonQuery_Command, NonQuery_Connection);

                                NonQuery_Command.CommandTimeout = iTimeout;

                                NonQuery_Command.Transaction = Command_Transaction;

                                NonQuery_Command.ExecuteNonQuery();

                                Command_Transaction.Commit();

                                ret = true;
                            }
                            catch (Exception)
                            {
                                // While attempts remain, an execute or commit failure jumps
                                // straight back to ReTry. Leaving the using blocks disposes the
                                // transaction and the connection. Only the last attempt rolls back
                                // explicitly and rethrows to the catch below.
                                if (Retrytabled)
                                {
                                    if (ReTryDB < 3)
                                    {
                                        goto ReTry;
                                    }


                                }


                                try
                                {
                                    Command_Transaction.Rollback();
                                }
                                catch (Exception)
                                {
                                }

                                throw;
                            }

                        }



                    }
                    catch (Exception ex)
                    {

                        // Messages containing 'inst' end here with no log and no retry, and false
                        // is returned.
                        if (ex.Message.ToLower().Contains("inst"))
                        {
                            // ignorar provisoriamente
                        }
                        else
                         if ((ex.Message.ToLower().Contains("expired") || ex.Message.ToLower().Contains("timeout") || ex.Message.ToLower().Contains("deadlocked") || ex.Message.ToLower().Contains("transport")))
                        {
                            // Timeout-type messages raise a positive timeout to 3000 seconds, or
                            // by one second if it is already at least 3000, before retrying. For
                            // example, 30 becomes 3000 and 3000 becomes 3001. A timeout of 0 stays
                            // 0 and keeps the wait unlimited.
                            if (iTimeout > 0)
                            {
                                if (iTimeout < 3000)
                                {
                                    iTimeout = 3000;
                                }
                                else
                                {
                                    iTimeout++;
                                }
                            }

                            if (Retrytabled)
                            {
                                if (ReTryDB < 3)
                                {
                                    goto ReTry;
                                }
                            }


                            // Once retries are used up or disabled, timeout-type failures go to
                            // Fim and return false without a log entry.
                            goto Fim;
                        }
                        else
                        {

                            if (Retrytabled)
                            {
                                if (ReTryDB < 3)
                                {
                                    goto ReTry;
                                }

                            }


                            // With a positive timeout, only messages worded as an expired timeout,
                            // in English or Portuguese, get a Timeout entry. With timeout 0, the
                            // MD404 entry is written and the level-1 notice is shown once, until a
                            // later open clears gAppCnstFailIPv4Metadata.
                            if (iTimeout > 0)
                            {
                                if ((ex.Message.ToLower().Contains("expired") && ex.Message.ToLower().Contains("timeout")) || (ex.Message.ToLower().Contains("expirado") && ex.Message.ToLower().Contains("tempo")))
                                {
                                    DSUtilLog("[DS ERROR: Timeout]" + ex.Message + "\r\n" + sNonQuery_Command, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 40, true, false, false, false);

                                }
                            }
                            else
                            {
                                DSUtilLog("[DS ERROR: MD404]" + gAppCnstMessIPv4Metadata + "\r\n" + ex.Message + "\r\n" + sNonQuery_Command, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 40, true, false, false, false);
                                if (!gAppCnstFailIPv4Metadata)
                                {
                                    DSUtilLog("[DS ERROR: MD404]" + gAppCnstMessIPv4Metadata, "_", gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);

                                    gAppCnstFailIPv4Metadata = true;
                                }
                            }

                            // The DW10532 entry is written for every failure in this branch and
                            // records the command length beside the text.
                            DSUtilLog("[DS ERROR: DW10532]" + ex.Message + "\r\n Command with (" + sNonQuery_Command.Length.ToString()  + ") \r\n" + sNonQuery_Command, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 40, true, false, false, false);

                            ret = false;
                        }



                    Fim:
                        ;



                    }
                }
            }
            catch (Exception ex)
            {

                // Exceptions that escape the inner catch, for example from the SqlConnection
                // constructor, are logged without a retry.
                DSUtilLog("[DS ERROR: MD404]" + gAppCnstMessIPv4Metadata + "\r\n" + ex.Message + "\r\n" + sNonQuery_Command, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 40, true, false, false, false);

                if (!gAppCnstFailIPv4Metadata)
                {
                    DSUtilLog("[DS ERROR: MD404]" + gAppCnstMessIPv4Metadata, "_", gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);

                    gAppCnstFailIPv4Metadata = true;

                }

            }

            return ret;
        }

        /// <summary>
        /// Runs a batch on the metadata database in a transaction and returns true once it commits.
        /// Execute or commit failures are retried in the inner catch. Failures in Open skip that
        /// catch and are retried in the outer one, with 3-second pauses and up to ReTryDB 3. With
        /// logable false nothing is retried or logged, and credential-type errors stop the ETL
        /// refresh.
        /// </summary>
        public static bool MetaDataSystem_ExecuteNonQuery(this string sNonQuery_Command, int iTimeout = 0, bool logable = true, bool Retrytabled = true)
        {
            if (sNonQuery_Command.ToString().Trim() == "")
                return false;

            var ret = false;

            // Same NULL rewrite as in MetaDataSystem_ExecuteNonQueryt, run here before the bracket
            // collapse.
            if (!sNonQuery_Command.Contains("[Statement]"))
            {
                while (sNonQuery_Command.Contains("'NULL'"))
                    sNonQuery_Command = sNonQuery_Command.Replace("'NULL'", "NULL");

                while (sNonQuery_Command.Contains(",'',"))
                    sNonQuery_Command = sNonQuery_Command.Replace(",'',", ",NULL,");
            }

            sNonQuery_Command = sNonQuery_Command.Replace("'[['", "char(91) + char(91)").Replace("']]'", "char(93) + char(93)");
            sNonQuery_Command = sNonQuery_Command.Replace("[[", "[").Replace("]]", "]");
            sNonQuery_Command = sNonQuery_Command.Replace("char(91) + char(91)", "'[['").Replace("char(93) + char(93)", "']]'");



            int ReTryDB = 0;

        ReTry:
            try
            {
                ReTryDB = ReTryDB + 1;
                using (SqlConnection NonQuery_Connection = new SqlConnection(sMetaDataSystem_StringConnect))
                {
                    try
                    {
                        if (ReTryDB > 1) Thread.Sleep(3000);

                        NonQuery_Connection.Open();

                        gAppCnstFailIPv4Metadata = false;

                        using (SqlTransaction Command_Transaction = NonQuery_Connection.BeginTransaction())
                        {
                            try
                            {
                                SqlCommand NonQuery_Command = new SqlCommand(sNonQuery_Command, NonQuery_Connection);

                                NonQuery_Command.CommandTimeout = iTimeout;

                                NonQuery_Command.Transaction = Command_Transaction;

                                NonQuery_Command.ExecuteNonQuery();

                                Command_Transaction.Commit();

                                ret = true;
                            }
                            catch (Exception)
                            {
                                // With logable false there is no explicit rollback and no retry.
                                // The exception goes straight to the catch below, and disposing
                                // the transaction on the way out discards the work.
                                if (logable == true)
                                {
                                    try
                                    {
                                        Command_Transaction.Rollback();
                                    }
                                    catch // ignore; or log and/or swallow
                                    {
                                    }

                                    if (Retrytabled)
                                    {
                                        if (ReTryDB < 3)
                                        {
                                            goto ReTry;
                                        }

                                    }

                                }

                                throw;
                            }

                        }
                    }
                    catch (Exception ex)
                    {

                        // Messages naming database, user, inst, pass or logon count as connection
                        // or credential failures. The '||' text goes to ComandResult unless it
                        // already holds gAppCnstMessIPv4Metadata. Logging is then turned off for
                        // the rest of the call, gAppCnstFailIPv4Metadata ends up set, and
                        // ETLStopRefresh runs. Such failures return false without a further retry.
                        if (ex.Message.ToLower().Contains("database") || ex.Message.ToLower().Contains("ConnectRetry") || ex.Message.ToLower().Contains("user") || ex.Message.ToLower().Contains("inst") || ex.Message.ToLower().Contains("pass") || ex.Message.ToLower().Contains("logon"))
                        {
                            if (!ComandResult.Contains(gAppCnstMessIPv4Metadata))
                                ComandResult = "||[DS ERROR: MD404," + RENBELIX.Model.DSToolkit.LineNumber().ToString() + "] The connection to the System database failed.Please check the credentials";

                            logable = false;
                            if (!gAppCnstFailIPv4Metadata || !sNonQuery_Command.Contains("aa_metadata_dw3"))
                            {
                                gAppCnstFailIPv4Metadata = true;
                            }

                            ETLStopRefresh();

                        }
                        if (logable)
                        {
                            // On a timeout or deadlock, the timeout is raised as in
                            // MetaDataSystem_ExecuteNonQueryt and the batch retried while attempts
                            // remain. After that an MD12250 entry is logged.
                            if (ex.Message.ToLower().Contains("timeout") || ex.Message.ToLower().Contains("deadlocked"))
                            {
                                if (iTimeout > 0)
                                {
                                    if (iTimeout < 3000)
                                    {
                                        iTimeout = 3000;
                                    }
                                    else
                                    {
                                        iTimeout++;
                                    }
                                }



                                if (Retrytabled)
                                {
                                    if (ReTryDB < 3)
                                    {
                                        goto ReTry;
                                    }

                                }

                                DSUtilLog("[DS ERROR: MD12250] ETL + can't connect to PelvoTor ETL+ cloud metadata. Please check your internet connection. \r\n" + ex.Message + "\r\n" + sNonQuery_Command, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 40, true, false, false, false);

                                ret = false;
                            }
                            else
                            {
                                if (Retrytabled)
                                {
                                    if (ReTryDB < 3)
                                    {
                                        goto ReTry;
                                    }

                                }

                                DSUtilLog("[DS ERROR: MD10552]" + gAppCnstMessIPv4Metadata + "\r\n" + ex.Message + "\r\n" + sNonQuery_Command, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 40, true, false, false, false);

                                // The level-1 notice repeats on each failure of a command whose
                                // text lacks aa_metadata_dw3. For commands containing it, the
                                // notice shows once until an open clears gAppCnstFailIPv4Metadata.
                                if (!gAppCnstFailIPv4Metadata || !sNonQuery_Command.Contains("aa_metadata_dw3"))
                                {
                                    DSUtilLog("[DS ERROR: MD10552]" + gAppCnstMessIPv4Metadata, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                                    gAppCnstFailIPv4Metadata = true;
                                }

                                ret = false;
                            }
                        }
                        else
                        {
                            // With logging off, failures return false silently.
                            ret = false;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions escaping the inner catch, such as from the SqlConnection constructor,
                // are logged here without a retry.
                DSUtilLog("[DS ERROR: MD404]" + gAppCnstMessIPv4Metadata + "\r\n" + ex.Message + "\r\n" + sNonQuery_Command, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 40, true, false, false, false);

                if (!gAppCnstFailIPv4Metadata)
                {
                    DSUtilLog("[DS ERROR: MD404]" + gAppCnstMessIPv4Metadata, "_", gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                    gAppCnstFailIPv4Metadata = true;
                }

            }
            return ret;
        }

        /// <summary>
        /// Runs the batch once on the metadata connection, with no transaction, no retry and no
        /// time limit. Only the execute is awaited; Open runs synchronously on the caller's thread.
        /// On failure it logs MD10580 and returns false, and the level-1 notice appears once per
        /// outage through gAppCnstFailIPv4Metadata.
        /// </summary>
        public async static Task<bool> MetaDataSystem_ExecuteNonQueryAsync(this string sNonQuery_Command)
        {

            if (sNonQuery_Command.ToString().Trim() == "") return false;

            var __ExDBReturn = false;

            using (SqlConnection NonQuery_Connection = new SqlConnection(sMetaDataSystem_StringConnect))
            {
                try
                {

                    NonQuery_Connection.Open();

                    gAppCnstFailIPv4Metadata = false;

                    SqlCommand NonQuery_Command = new SqlCommand(sNonQuery_Command, NonQuery_Connection);

                    NonQuery_Command.CommandTimeout = 0;

                    await NonQuery_Command.ExecuteNonQueryAsync();

                    __ExDBReturn = true;

                }
                catch (Exception ex)
                {
                    DSUtilLog("[DS ERROR: MD10580]" + gAppCnstMessIPv4Metadata + "\r\n" + ex.Message + "\r\n" + sNonQuery_Command, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 40, true, false, false, false);

                    if (!gAppCnstFailIPv4Metadata)
                    {
                        DSUtilLog("[DS ERROR: MD10580]" + gAppCnstMessIPv4Metadata, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);

                        gAppCnstFailIPv4Metadata = true;
                    }

                    __ExDBReturn = false;

                }
            }

            return __ExDBReturn;
        }

        /// <summary>
        /// Returns the first column of the first row as an int. It returns 0 on empty input, on
        /// error, and when there is no row, since Convert.ToInt32 of null is 0. A 0 result
        /// therefore cannot tell failure from a real zero. A SQL NULL or non-numeric value throws
        /// inside Convert and is logged as MD10600. The command timeout is 1500 seconds.
        /// </summary>
        public static int MetaDataSystem_ExecuteScalar(this string sExScalar_Command)
        {

            if (sExScalar_Command.ToString().Trim() == "") return 0;

            int ReturnExecute_Scalar = 0;

            try
            {
                using (SqlConnection ExScalar_Connection = new SqlConnection(sMetaDataSystem_StringConnect))
                {
                    try
                    {

                        ExScalar_Connection.Open();

                        gAppCnstFailIPv4Metadata = false;

                        ReturnExecute_Scalar = Convert.ToInt32(new SqlCommand(sExScalar_Command, ExScalar_Connection) { CommandTimeout = 1500 }.ExecuteScalar());
                    }
                    catch (Exception ex)
                    {


                        ReturnExecute_Scalar = 0;

                        // A timeout or deadlock gets one more try after 3 seconds, with a
                        // 3000-second timeout. If that also fails, the first exception is the one
                        // that gets logged.
                        if (ex.Message.ToLower().Contains("timeout") || ex.Message.ToLower().Contains("deadlocked"))
                        {


                            try
                            {
                                Thread.Sleep(3000);

                                ExScalar_Connection.Open();

                                ReturnExecute_Scalar = Convert.ToInt32(new SqlCommand(sExScalar_Command, ExScalar_Connection) { CommandTimeout = 3000 }.ExecuteScalar());
                            }
                            catch // ignore
                            {
                                DSUtilLog("[DS ERROR: MD10600]" + gAppCnstMessIPv4Metadata + "\r\n" + ex.Message + "\r\n" + sExScalar_Command, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 40, true, false, false, false);
                            }


                        }
                        else
                        {
                            DSUtilLog("[DS ERROR: MD10600]" + gAppCnstMessIPv4Metadata + "\r\n" + ex.Message + "\r\n" + sExScalar_Command, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 40, true, false, false, false);
                        }
                    }
                }


                return ReturnExecute_Scalar;
            }
            catch (Exception ex)
            {
                // Reached for exceptions outside the inner catch, such as from the connection
                // constructor, and returns 0.
                DSUtilLog("[DS ERROR: MD404]" + gAppCnstMessIPv4Metadata + "\r\n" + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 40, true, false, false, false);

                if (!gAppCnstFailIPv4Metadata)
                {
                    DSUtilLog("[DS ERROR: MD404]" + gAppCnstMessIPv4Metadata, "_", gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);

                    gAppCnstFailIPv4Metadata = true;
                }

                return ReturnExecute_Scalar;


            }

        }

        /// <summary>
        /// Returns the first column of the first row as text, or an empty string on empty input or
        /// on any failure. A SQL NULL comes back empty through DBNull's ToString. A query with no
        /// rows makes ExecuteScalar return null, so the ToString call throws and is handled as a
        /// failure. logable false suppresses the MD10601 entries but not the MD404 ones.
        /// </summary>
        public static string MetaDataSystem_ExecuteScalar_String(this string sExScalar_Command, bool logable = true)
        {

            if (sExScalar_Command.ToString().Trim() == "") return "";

            string ReturnExecute_Scalar = string.Empty;

            try
            {
                using (SqlConnection ExScalar_Connection = new SqlConnection(sMetaDataSystem_StringConnect))
                {
                    try
                    {

                        ExScalar_Connection.Open();

                        gAppCnstFailIPv4Metadata = false;

                        ReturnExecute_Scalar = new SqlCommand(sExScalar_Command, ExScalar_Connection) { CommandTimeout = 1500 }.ExecuteScalar().ToString();
                    }
                    catch (Exception ex)
                    {
                        ReturnExecute_Scalar = string.Empty;

                        // Same single 3-second retry with a 3000-second timeout as in the int
                        // version.
                        if (ex.Message.ToLower().Contains("timeout") || ex.Message.ToLower().Contains("deadlocked"))
                        {

                            try
                            {
                                Thread.Sleep(3000);

                                ExScalar_Connection.Open();

                                ReturnExecute_Scalar = new SqlCommand(sExScalar_Command, ExScalar_Connection) { CommandTimeout = 3000 }.ExecuteScalar().ToString();
                            }
                            catch // ignore
                            {
                                if (logable)
                                {
                                    DSUtilLog("[DS ERROR: MD10601]" + gAppCnstMessIPv4Metadata + "\r\n" + ex.Message + "\r\n" + sExScalar_Command, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 40, true, false, false, false);
                                }
                            }


                        }
                        else
                        {
                            if (logable)
                            {
                                // login failures are only logged in debug mode
                                if (!(ex.Message.ToLower().Contains("login") && ex.Message.ToLower().Contains("failed")) || Default.gAppFlagDebugLevel_on)
                                {
                                    DSUtilLog("[DS ERROR: MD10601]" + gAppCnstMessIPv4Metadata + "\r\n" + ex.Message + "\r\n" + sExScalar_Command, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 40, true, false, false, false);
                                }
                            }
                        }
                    }
                }


                return ReturnExecute_Scalar;
            }
            catch (Exception ex)
            {
                DSUtilLog("[DS ERROR: MD404]" + gAppCnstMessIPv4Metadata + "\r\n" + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 40, true, false, false, false);

                if (!gAppCnstFailIPv4Metadata)
                {
                    DSUtilLog("[DS ERROR: MD404]" + gAppCnstMessIPv4Metadata, "_", gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);

                    gAppCnstFailIPv4Metadata = true;
                }

                return ReturnExecute_Scalar;


            }

        }

        /// <summary>
        /// Returns the raw scalar: null when there is no row or on any error, and DBNull.Value for
        /// a SQL NULL. There is no empty-text check and no retry, and iTimeout 0 waits without
        /// limit. Failures log DW104744 and leave the one-time notice flag alone.
        /// </summary>
        public static object MetaDataSystem_ExecuteScalar_Obj(this string sExScalar_Command, int iTimeout = 0)
        {

            object ReturnExecute_Scalar = null;

            SqlConnection sqlConn = null;

            try
            {
                using (sqlConn = new SqlConnection(sMetaDataSystem_StringConnect))
                {


                    sqlConn.Open();

                    gAppCnstFailIPv4Metadata = false;

                    SqlCommand sqlCommand = new SqlCommand(sExScalar_Command, sqlConn);

                    sqlCommand.CommandTimeout = iTimeout;

                    ReturnExecute_Scalar = sqlCommand.ExecuteScalar();
                }

            }
            catch (Exception ex)
            {
                DSUtilLog("[DS ERROR: DW104744]" + ex.Message + "\r\n" + sExScalar_Command,
                    GetExceptionInformation(ex).ToString(),
                    gAppCnstETLProdNam, 40, true, false, false, false);
            }
            finally
            {
                if (sqlConn != null && sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
            }

            return ReturnExecute_Scalar;
        }

        /// <summary>
        /// Picks a schema name. A non-empty DataSource_Schema wins, then vDataWarehouse_Schema,
        /// then vEntity_EntityID. When vDataWarehouse_MultiTenant's text contains a 1, the entity
        /// ID is used. Blank input and the text null in any case count as no schema. Example, not
        /// multi-tenant with warehouse schema dw: ' sales ' gives sales and 'NULL' gives dw.
        /// </summary>
        public static string WhatismySchemaName(string DataSource_Schema)
        {

            if (DataSource_Schema == null)
                DataSource_Schema = string.Empty;
            else
                DataSource_Schema = DataSource_Schema.ToString().Trim();

            String GetSchemaReturn = vEntity_EntityID.ToString().Trim();

            if (DataSource_Schema != null)
            {
                if (string.IsNullOrEmpty(DataSource_Schema.Trim()) || DataSource_Schema.Trim().ToLower() == "null")
                    DataSource_Schema = string.Empty;
            }

            try
            {
                // Any exception in these checks, such as a null field, falls back to the entity
                // ID.
                if (!vDataWarehouse_MultiTenant.ToString().Contains("1"))
                {

                    if (!string.IsNullOrEmpty(vDataWarehouse_Schema.ToString().Trim()))
                    {
                        GetSchemaReturn = vDataWarehouse_Schema.ToString().Trim();
                    }

                    if (!string.IsNullOrEmpty(DataSource_Schema.ToString().Trim()))
                    {
                        GetSchemaReturn = DataSource_Schema.ToString().Trim();
                    }

                }
            }
            catch (Exception)
            {

                GetSchemaReturn = vEntity_EntityID.ToString().Trim();
            }
            // Single quotes are removed because the result is spliced into quoted SQL, as the
            // zLog_ETL drop in DataWarehouseNonQuery does.
            GetSchemaReturn = GetSchemaReturn.Replace("'", "");
            return GetSchemaReturn;
        }

        public static bool Renameschema(string Origen, string Destino)
        {
            // Creates Destino if it is missing, moves every top-level object (parent_object_id 0)
            // from Origen into it, then drops Origen. Constraints and triggers follow their parent
            // object. The whole batch is one DataWarehouseNonQuery transaction, so any failing
            // step rolls everything back and yields false after the retries. One such failure is a
            // missing Origen, which makes DROP SCHEMA error.
            return DataWarehouseNonQuery(@"   DECLARE @dest SYSNAME = " + ToNVarCharLiteral(Destino) + @", @schema SYSNAME = " + ToNVarCharLiteral(Origen) + @", @obj NVARCHAR(300), @cmd NVARCHAR(1000);
   IF NOT EXISTS(SELECT name FROM sys.schemas WHERE name = @dest) 
   BEGIN
     SET @cmd = N'CREATE SCHEMA ' + QUOTENAME(@dest) + N' AUTHORIZATION [dbo]';
     EXEC(@cmd);
   END
   DECLARE RenameCursor      CURSOR for SELECT QUOTENAME(s.name) + '.' + QUOTENAME(o.name) AS 'Obj' FROM sys.objects o                      INNER JOIN sys.schemas s ON s.schema_id = o.schema_id WHERE s.name = @schema AND o.parent_object_id = 0;
   OPEN RenameCursor FETCH NEXT FROM RenameCursor INTO @obj 
   WHILE @@FETCH_STATUS = 0
   BEGIN
     SELECT @cmd = N'ALTER SCHEMA ' + QUOTENAME(@dest) + N' TRANSFER ' + @obj 
     EXEC(@cmd) 
     FETCH NEXT FROM RenameCursor INTO @obj
   END
   DEALLOCATE RenameCursor;
   SET @cmd = N'DROP SCHEMA ' + QUOTENAME(@schema);
   EXEC(@cmd);", 0, true, true);
        }

        /// <summary>
        /// Encodes the text as UTF-16 little-endian bytes and emits a binary literal cast to
        /// NVARCHAR(128). No quote or bracket from the value appears in the SQL text, so the
        /// bracket rewrite cannot change it. Example: 'ab' gives bytes 61 00 62 00 and
        /// CAST(0x61006200 AS NVARCHAR(128)). Null becomes an empty string, and the cast cuts
        /// values longer than 128 characters.
        /// </summary>
        private static string ToNVarCharLiteral(string value)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(value ?? string.Empty);
            return "CAST(0x" + BitConverter.ToString(bytes).Replace("-", "") + " AS NVARCHAR(128))";
        }

        /// <summary>
        /// Checks whether another enabled data source of the current entity already uses the name
        /// tDNS. The entity comes from vEntity_Key, sent as SQL NULL when that is null, and the row
        /// with key dsKey is left out. Only the stored name is trimmed and the compare is
        /// case-sensitive, so 'Sales' clashes with a stored 'Sales ' but not with 'sales'. The
        /// first clash shows a warning captioned text and returns true. Database errors are not
        /// caught here.
        /// </summary>
        public static bool SearchSameDsn(string tDNS, string text, int dsKey)
        {
            bool blnDupDsn = false;

            using (SqlConnection cnn = new SqlConnection(sMetaDataSystem_StringConnect))
            {
                cnn.Open();

                SqlCommand dCmdTmp = new SqlCommand(@"SELECT DataSource_Key, Name FROM [DataSource] WHERE Enabled = 1 AND 
                                         Entity_Key = @EntityKey AND DataSource_Key <> @DataSourceKey", cnn);
                dCmdTmp.Parameters.AddWithValue("@EntityKey", (object)Default.vEntity_Key ?? DBNull.Value);
                dCmdTmp.Parameters.AddWithValue("@DataSourceKey", dsKey);

                SqlDataReader dr = dCmdTmp.ExecuteReader();

                while (dr.Read())
                {
                    if (dr["Name"].ToString().Trim().Equals(tDNS))
                    {
                        MessageBox.Show("The name '" + tDNS + "' is already used in this Entity!", text,
                                        MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

                        blnDupDsn = true;

                        // The jump leaves the loop and the using block, which disposes the
                        // connection.
                        goto Fim;
                    }
                }

            }
        Fim:
            return blnDupDsn;
        }

        public static bool ValidTextName(string text)
        {
            // True when text has at least one character and each character is an A-Z letter, a
            // digit, whitespace (line breaks included) or one of the listed punctuation marks.
            // Characters such as ; : " < > [ ] make it false, as does an empty string, and a null
            // argument throws from Regex.IsMatch. Example: 'Sales 2024 (EU)' passes, 'a;b' does
            // not.
            Regex regex = new Regex(@"^[A-Za-z0-9*&!_^%$#!~@,=+\-,./\|}{)(~`'?\s]+$", RegexOptions.IgnoreCase);
            return regex.IsMatch(text);
        }

        /// <summary>
        /// Returns 1 when versionToCompare is newer than the running gAppCnstETLVersion, 0 when
        /// they are equal and -1 when it is older. Example: v2.10.0 against 2.9.5 compares 2 with
        /// 2, then 10 with 9, and returns 1. A part that is not a whole number makes long.Parse
        /// throw, and nothing here catches it.
        /// </summary>
        public static int CompareCurrentVersion(String versionToCompare)
        {
            int _Order = CompareVersionParts(versionToCompare, Default.gAppCnstETLVersion);

            if (_Order > 0)
                return 1;

            if (_Order == 0)
                return 0;

            return -1;
        }

        /// <summary>
        /// Compares two versions part by part as numbers, any "v" dropped: 1 if the left one is
        /// newer, 0 if equal, -1 if older. A missing or empty part counts as 0.
        /// </summary>
        private static int CompareVersionParts(string left, string right)
        {
            // Only a lowercase v is removed, so 'V1.2' throws. '1.2' and '1.2.0' compare equal.
            string[] leftParts = (left ?? string.Empty).Replace("v", "").Split('.');
            string[] rightParts = (right ?? string.Empty).Replace("v", "").Split('.');

            for (int i = 0; i < Math.Max(leftParts.Length, rightParts.Length); i++)
            {
                long l = i < leftParts.Length && leftParts[i] != "" ? long.Parse(leftParts[i]) : 0;
                long r = i < rightParts.Length && rightParts[i] != "" ? long.Parse(rightParts[i]) : 0;
                if (l != r)
                    return l > r ? 1 : -1;
            }
            return 0;
        }

        /// <summary>
        /// Drops every dot and lowercase v and parses the remaining digits as one number. Example:
        /// 'v2.10.3' gives 2103 and '2.9.15' gives 2915, so these numbers order like versions only
        /// when the parts have matching digit counts. Null or empty gives 0, and other text throws
        /// from long.Parse.
        /// </summary>
        public static long GetCurrentVersion(string version)
        {
            if (!string.IsNullOrEmpty(version))
                return long.Parse(version.Replace(".", "").Replace("v", ""));
            else
                return 0;
        }

    }
}
