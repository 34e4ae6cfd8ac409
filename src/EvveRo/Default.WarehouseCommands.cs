/*
 * Runs data-warehouse maintenance work: external command lines, refresh and deploy requests queued
 * as rows in zScriptCommand, table row counts, and SQL commands with retries and error
 * classification. The Tableau and script requests insert a row keyed by Entity_Instance, then
 * block in a T-SQL polling batch until no row for that run has Status below 2, trying that batch
 * up to 11 times. The two execute methods share ExecDW_Result, which they clear on entry and fill
 * with "[DS ERROR ...]" text, so callers can read the failure detail after a false return. The
 * scalar helpers each open their own connection from sDataWarehouse_StringConnect, while
 * DataWarehouse_ExecuteTRANS works on the shared sDataWarehouse_SqlConnection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms; // Added to allow the use of Message Boxes.
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using System.IO;

namespace EvveRo
{
    internal static partial class Default
    {

        #region "DataWarehouse Maintenance Procedures"


        /// <summary>
        /// Parameters is split on every comma: item 0 is ignored, item 1 is the program, item 2 its
        /// arguments and item 3 its working directory. For example "x,tool.exe,-a,C:\w" starts
        /// tool.exe with "-a" in C:\w. Fewer than four items makes the indexing throw inside the
        /// try, which logs the error and returns false. A comma inside the arguments shifts every
        /// later item.
        /// </summary>
        public static bool RefreshCommandLine(this string CommandName, string Parameters)
        {
            var returnResult = false;
            // An empty or blank name or parameter string returns false before anything is logged,
            // started or recorded in the status fields.
            if ((CommandName.ToString().Trim() == "") || (Parameters.ToString().Trim() == ""))
            {
                return returnResult;
            }
            else
            {

                // The shared status fields name the running task before the process starts, so
                // they still hold this task while the call blocks.
                DSTskEvCpLine = "         Command Line Running - " + CommandName;
                DSTskTitleInf = CommandName.ToString().Trim();

                try
                {

                   var String_Occurrence = new List<string>();
                    String_Occurrence = Parameters.ToString().Split(',').ToList();


                    Process pro = new Process();

                    // The "runas" verb is only honoured when UseShellExecute is true. Under shell
                    // execution, CreateNoWindow has no effect.
                    pro.StartInfo.UseShellExecute = true;
                    pro.StartInfo.FileName = String_Occurrence[1].ToString();
                    pro.StartInfo.CreateNoWindow = true;
                    pro.StartInfo.Verb = "runas";
                    // An empty argument or directory item leaves the StartInfo default in place
                    // rather than setting an empty value.
                    if (String_Occurrence[2].ToString() != "")
                        pro.StartInfo.Arguments = String_Occurrence[2].ToString();
                    if (String_Occurrence[3].ToString() != "")
                        pro.StartInfo.WorkingDirectory = String_Occurrence[3].ToString();

                    pro.Start();
                    // WaitForExit has no timeout, so the caller blocks until the program ends. The
                    // method then returns true whatever exit code the program returned.
                    pro.WaitForExit();
                    pro.Close();
                    returnResult = true;
                }
                catch (Exception ex)
                {
                    // Any failure is logged with the command name and the exception detail, and
                    // returnResult stays false.
                    DSUtilLog(" Command Line: " + CommandName + " - Process failed! [" + ex.Message + "]",
                        Default.GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1,
                        false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                }


            }



            return returnResult;
        }


        /// <summary>
        /// Queues a call to [SP_Analytics_Refresh_202201] as a zScriptCommand row, with
        /// vEntity_EntityID prepended to the comma-separated arguments, then waits for the row to
        /// finish the same way RefreshScript does.
        /// </summary>
        public static bool RefreshTableau(this string TableauName, string Parameters)
        {
            var returnResult = false;

            if ((TableauName.ToString().Trim() == "") || (Parameters.ToString().Trim() == ""))
            {
                return returnResult;
            }
            else
            {

                // With entity "E", parameters "A," become "E,A," and then "E,A,NULL". The trailing
                // item is therefore the text NULL, which the next step handles like any other
                // non-empty item.
                Parameters = vEntity_EntityID + "," + Parameters;
                if (Parameters.EndsWith(","))
                {
                    Parameters = Parameters + "NULL";
                }

                DSTskEvCpLine = "         Tableau Running - " + TableauName;
                DSTskTitleInf = TableauName;

                // Empty items become a bare NULL. Every other item is quoted twice: once for the
                // literal inside the stored procedure call and once for the N'...' literal of the
                // INSERT, with '' marks that the INSERT stores as single quotes. For example,
                // O'Brien is sent as ''O''''Brien'' and stored in SP_Command as 'O''Brien'.
                var spArguments = string.Join(",", Parameters.Split(',')
                    .Select(v => v == "" ? "NULL" : "''" + QuoteSqlText(QuoteSqlText(v)) + "''"));

                // The row stores Entity_Instance as RefreshRunID, the entity id as Name, Enabled
                // 1, Status 0 and the request time. The polling below finds the row again by
                // RefreshRunID alone.
                returnResult = MetaDataSystem_ExecuteNonQuery(
                    "INSERT[zScriptCommand]([RefreshRunID], [Name], [Type], [Command], [SP_Command], [Enabled], [Status], [DTRequest], [DescLog])" +
                    "\r\nVALUES(N'" + Entity_Instance + "', N'" + vEntity_EntityID + "', 0, N'Exec'," +
                    " N'[SP_Analytics_Refresh_202201] " +
                    spArguments
                    + "', 1, 0, GetDate(), N' Tableau Refresh : " + QuoteSqlText(TableauName) + "')",
                    0, true, true);

                // When the insert fails, the method returns false at once, with no waiting and no
                // warning.
                if (returnResult)
                {
                    // Up to 11 polling batches run, each with a 1800-second timeout, or 5 seconds
                    // when EnvrmIdPrcss equals the listed value. That gives a worst case of 11 ×
                    // 1800 = 19800 seconds. When the eleventh batch also fails (i == 10), a
                    // warning is logged and false is returned.
                    for (var i = 0; i < 11; i++)
                    {
                        // The first WHILE spins with no delay until any row with this RefreshRunID
                        // exists. The second loop re-reads the key every 3 seconds while a row for
                        // the run still has Status 0 or 1. Because the SELECT leaves @isExists at
                        // 0 when nothing matches, the batch ends once every row for the run has
                        // reached Status 2 or higher.
                        returnResult = MetaDataSystem_ExecuteNonQueryt(@"
                         DECLARE @isExists INT = 0
                         Set @isExists = 0;
                         WHILE @isExists = 0
                             SELECT @isExists = zScriptCommand_Key FROM[zScriptCommand] Where RefreshRunID = '" +
                            Entity_Instance + @"'
                         WHILE @isExists > 0
                         BEGIN
                            Set @isExists = 0 ; WAITFOR DELAY '00:00:03'; SELECT @isExists = zScriptCommand_Key FROM[zScriptCommand] Where RefreshRunID = '" +
                            Entity_Instance + @"' and Status< 2 ;
                         END",
                            EnvrmIdPrcss == "1F8BFBFF000906EA" ? 5 : 1800, true);

                        // A successful batch means the request left the pending statuses, so no
                        // further attempts are made.
                        if (returnResult)
                            break;
                        if (i >= 10)
                        {
                            DSUtilLog("Warning Long Tableau " + TableauName + " in progress.", "", gAppCnstETLProdNam, 0, true);
                            break;
                        }
                    }
                }


            }
            return returnResult;
        }
        /// <summary>
        /// Queues [SP Generic Batch File] with the argument entityId_ScriptName (entity "E" and
        /// script "S" give 'E_S'). It then waits with the same 11-attempt polling as
        /// RefreshTableau.
        /// </summary>
        public static bool RefreshScript(this string ScriptName)
        {
            var returnResult = false;
            // A blank script name returns false without queuing anything or touching the status
            // fields.
            if ((ScriptName.ToString().Trim() == ""))
            {
                return returnResult;
            }
            else
            {
                DSTskEvCpLine = "         Script Running - " + ScriptName;
                DSTskTitleInf = ScriptName.ToString().Trim();
                // The combined name is quoted twice, for the nested literal inside the stored
                // command, exactly as the Tableau arguments are. The description column quotes it
                // only once because it is a single literal.
                returnResult = MetaDataSystem_ExecuteNonQuery(
                    "INSERT[zScriptCommand]([RefreshRunID], [Name], [Type], [Command], [SP_Command], [Enabled], [Status], [DTRequest], [DescLog])" +
                    "\r\nVALUES(N'" + Entity_Instance + "', N'" + vEntity_EntityID + "', 0, N'Exec'," +
                    " N'[SP Generic Batch File] ''" + QuoteSqlText(QuoteSqlText(vEntity_EntityID + "_" + ScriptName)) +
                    "''', 1, 0, GetDate(), N' Script Refresh : " + QuoteSqlText(ScriptName) + "')",
                    0, true, true);


                // Polling only starts after a successful insert; the timeouts, attempt count and
                // final warning match RefreshTableau.
                if (returnResult)
                {
                    for (var i = 0; i < 11; i++)
                    {
                        // The batch waits first for the row to appear and then for every row of
                        // this RefreshRunID to reach Status 2 or above, checking every 3 seconds.
                        returnResult = MetaDataSystem_ExecuteNonQueryt(@"
                         DECLARE @isExists INT = 0
                         Set @isExists = 0;
                         WHILE @isExists = 0
                            SELECT @isExists = zScriptCommand_Key FROM[zScriptCommand]
                                 Where RefreshRunID = '" + Entity_Instance + @"'
                         WHILE @isExists > 0
                         BEGIN
                            Set @isExists = 0 ; WAITFOR DELAY '00:00:03'; SELECT @isExists = zScriptCommand_Key FROM[zScriptCommand] Where RefreshRunID = '" +
                            Entity_Instance + @"' and Status < 2 ;
                         END",
                            EnvrmIdPrcss == "1F8BFBFF000906EA" ? 5 : 1800, true);

                        if (returnResult)
                            break;
                        // After the eleventh unsuccessful batch (i == 10), a warning is logged and
                        // false is returned, even though the request row stays queued.
                        if (i >= 10)
                        {
                            DSUtilLog("Warning Long Script " + ScriptName + " in progress.", "", gAppCnstETLProdNam, 0, true);
                            break;
                        }
                    }
                }


            }
            return returnResult;
        }


        /// <summary>
        /// Doubles every apostrophe so the text fits inside a T-SQL string literal, and turns null
        /// into an empty string. "a'b" becomes "a''b", and applying it twice gives "a''''b" for a
        /// literal nested inside another literal.
        /// </summary>
        private static string QuoteSqlText(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Queues a [SP TableauDeploy] request for the current entity and returns whether the
        /// insert succeeded. Unlike the refresh methods, it does not poll for completion. The
        /// timeout is 3600 seconds, or 5 when EnvrmIdPrcss equals the listed value.
        /// </summary>
        public static bool DeployScript()
        {
            DSTskEvCpLine = "         Deploy Running";
            DSTskTitleInf = "         Deploy Tableau";

            // MessageBox.Show is modal, so nothing below runs, and no request is queued, until the
            // user dismisses the box.
            System.Windows.Forms.MessageBox.Show("Tableau Site deployment started.", gAppCnstETLProdNam.ToString(),
                System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Information,
                MessageBoxDefaultButton.Button1);

            EditClienmodel = 2;
            User_UnLock(vEntity_Key);
            // EditClienmodel is set and User_UnLock is called before the insert, so both hold even
            // when the insert fails. The entity id goes into the literals without QuoteSqlText.
            return MetaDataSystem_ExecuteNonQueryt(
                "DECLARE @isExists INT = 0 \r\n" +
                "INSERT[zScriptCommand]([RefreshRunID], [Name], [Type], [Command], [SP_Command], [Enabled], [Status], [DTRequest], [DescLog])" +
                "\r\nVALUES(N'" + Entity_Instance + "', N'" + vEntity_EntityID + "', 0, N'Exec', N'[SP TableauDeploy] ''" +
                vEntity_EntityID + "''', 1, 0, GetDate(), N'Deploy Script - " + vEntity_EntityID + "')" +
                "\r\n", EnvrmIdPrcss == "1F8BFBFF000906EA" ? 5 : 3600, true);
        }

        /// <summary>
        /// Returns a table's row count through up to three queries, each tried only when the
        /// previous one returned 0. The first reads partition metadata, the second runs count(*)
        /// guarded by a name-and-schema check, and the third runs count(*) guarded by OBJECT_ID
        /// with type U. A missing table, an empty table and a failed query all end as 0, so an
        /// empty table costs three queries.
        /// </summary>
        public static int DataWarehouse_Count(string Counttablename, string CountSchemaname)
        {
            // Both names pass through DSQuotMarks before being placed in string literals and
            // bracketed identifiers.
            Counttablename = Counttablename.DSQuotMarks();
            CountSchemaname = CountSchemaname.DSQuotMarks();

            // Only index_id 0 and 1 are summed, so each row is counted once in its heap or
            // clustered index and not again for each nonclustered index. SUM over no partitions
            // yields NULL, and DataWarehouse_ExecuteScalar returns 0 for that failed conversion
            // because the text names sys.partitions.
            var returnResult = DataWarehouse_ExecuteScalar(" " +
          @"
                                     IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'" +
          Counttablename +
          "' and schema_Name(schema_id) = N'" + CountSchemaname + "')" + @"
                                        SELECT SUM(p.rows) FROM sys.partitions AS p WITH (NOLOCK)
                                                INNER JOIN sys.tables AS t WITH (NOLOCK) ON p.[object_id] = t.[object_id] 
                                                INNER JOIN sys.schemas AS s WITH (NOLOCK) ON s.[schema_id] = t.[schema_id] 
                                                    WHERE t.name = N'"
          + Counttablename + @"' AND 
                                                          s.name = N'" + CountSchemaname + @"'AND p.index_id IN (0,1);"
              , 1500);
            // The exact count(*) runs whenever the metadata query gave 0, which includes a
            // timeout, an error or a missing table. It has its own 3600-second timeout.
            if (returnResult == 0)
            {
                returnResult = DataWarehouse_ExecuteScalar(
                    "IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'" + Counttablename +
                    "' and schema_Name(schema_id) = N'" + CountSchemaname + "') " +
                    "Select count(*)  From [" + CountSchemaname + "].[" + Counttablename + "] WITH (NOLOCK) ;", 3600);
            }

            // The third query is the only one restricted to user tables (type U) and resolved
            // through OBJECT_ID, so a table whose name check failed above can still be counted
            // here.
            if (returnResult == 0)
            {
                returnResult = DataWarehouse_ExecuteScalar(
                    "IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE object_id = OBJECT_ID(N'[" +
                    CountSchemaname + "].[" + Counttablename + "]') AND type in (N'U')) " +
                    "Select count(*)  From [" + CountSchemaname + "].[" + Counttablename + "] WITH (NOLOCK) ;", 3600);
            }

            return returnResult;
        }

        /// <summary>
        /// Runs a non-query with timeout iTimeout. The do/while(true) body runs once, and each
        /// continue starts another attempt, with a 3-second pause from the second attempt on.
        /// Success returns true. Failure returns false and leaves the classified message in
        /// ExecDW_Result, or in ComandResult for credential errors. CommandText changes made before
        /// any reconnect are made on the caller's command object.
        /// </summary>
        public static bool DataWarehouse_Execute(this SqlCommand CommandCGR, int linereference, int iTimeout = 0)
        {
            ExecDW_Result = string.Empty;
            // An empty command counts as success without touching the database. The
            // gAppCnstFailIPDWarehouse flag fails every call before execution.
            if (CommandCGR.CommandText == "")
                return true;
            if (gAppCnstFailIPDWarehouse)
                return false;

            // numretry holds the command's original timeout so it can be restored after a
            // successful run. During the run, iTimeout applies, and 0 means SqlCommand waits
            // without limit.
            int numretry = CommandCGR.CommandTimeout;
            int numretry_anotherSwitch = 0;

            bool returnResult;
            do
            {
                // The message is cleared on every attempt, so after a retry only the last
                // attempt's text is left in ExecDW_Result.
                ExecDW_Result = string.Empty;
                try
                {
                    numretry_anotherSwitch++;
                    try
                    {
                        if (numretry_anotherSwitch > 1)
                        {
                            Thread.Sleep(3000);
                        }
                        CommandCGR.CommandTimeout = iTimeout;
                        // Any exception other than InvalidOperationException is rethrown by the
                        // bare catch below to the outer classifier. The original timeout is then
                        // not restored on the command.
                        CommandCGR.ExecuteNonQuery();
                        CommandCGR.CommandTimeout = numretry;
                        returnResult = true;
                    }
                    catch (InvalidOperationException ex)
                    {
                        // An InvalidOperationException is logged, and the shared
                        // sDataWarehouse_SqlConnection is replaced with a new open connection. The
                        // command is rebuilt from its text alone, with a 1800-second timeout, and
                        // retried while fewer than 5 attempts have run. If Open throws, that
                        // exception goes to the outer classifier.
                        DSUtilLog(
                            string.Format("[DS ERROR: InvalidOperationException,{0}] {1} : {2}",
                                linereference, ex.Message, CommandCGR.CommandText), "_",
                            gAppCnstETLProdNam, 50, true);

                        sDataWarehouse_SqlConnection = new SqlConnection(sDataWarehouse_StringConnect);
                        sDataWarehouse_SqlConnection.Open();
                        CommandCGR = new SqlCommand(CommandCGR.CommandText, sDataWarehouse_SqlConnection)
                        { CommandTimeout = 1800 };
                        returnResult = false;
                        // On the fifth InvalidOperationException the code falls through, restores
                        // the timeout, skips the outer catch and reaches the final break,
                        // returning false with ExecDW_Result left empty.
                        if (numretry_anotherSwitch < 5)
                            continue;
                    }

                    catch
                    {
                        throw;
                    }

                    CommandCGR.CommandTimeout = numretry;
                }



                catch (Exception ex)
                {
                    // The checks run in a fixed order, and the first match decides the outcome:
                    // credential words, then truncation or conversion on a changed-column list,
                    // then column or object errors, then the retry group, and finally every other
                    // error.
                    returnResult = false;

                    // A lowercased message containing "database", "user", "pass" or "logon" is
                    // treated as a connection failure. It ends the call at once with no retry and
                    // writes its text to ComandResult, not to ExecDW_Result.
                    if ((ex.Message.ToLower().Contains("database")) ||
                        (ex.Message.ToLower().Contains("user")) ||
                        (ex.Message.ToLower().Contains("pass")) ||
                            (ex.Message.ToLower().Contains("logon")))
                    {
                        ComandResult = "||[DS ERROR: DW404," + EvveRo.RENBELIX.Model.DSToolkit.LineNumber().ToString() +
                                       "] Connection to data warehouse failed.Please check the credentials";
                        return false;
                    }

                    // Applies only when a table is named and DS_ChangLstColumn holds more than
                    // semicolons. The Substring drops the first and last characters, so ";A;B;" is
                    // listed as "A;B".
                    if (DSinfo_TableName != "" && DS_ChangLstColumn.Replace(";", "").Trim() != "") // 10423
                    {
                        if (ex.Message.ToUpper().Contains("TRUNC") || ex.Message.ToUpper().Contains("CONVER"))
                        {
                            ExecDW_Result =
                                ExecDW_Result +
                                    $"||\r\n[DS ERROR : 10423,{linereference}] ({DSinfo_TableName}) {ex.Message}; " +
                                    "\r\nCheck the definitions of the following column(s): " +
                                    $"{DS_ChangLstColumn.Substring(1, DS_ChangLstColumn.Length - 2)}, " +
                                    "\r\nthere may be a handling error as the format or size of any of these fields needs fine tuning.\r\n";

                            DSUtilLog(
                                "[DS ERROR: DW9860," + linereference.ToString() + "] " + DSinfo_TableName + " \r\n" +
                                ExecDW_Result + "\r\n" + CommandCGR.CommandText,
                                "_", gAppCnstETLProdNam, 40, true);
                            // Jumping to Finish_1 skips every later check and retry, so truncation
                            // and conversion errors fail on the first attempt.
                            goto Finish_1;
                        }
                    }


                    // Column errors, and object errors whose message names DSinfo_TableName, fail
                    // without retry and produce 10363. When DSinfo_TableName is empty,
                    // Contains("") is true, so any message mentioning "object" matches.
                    if (ex.Message.Contains("column") ||
                        (ex.Message.Contains("object") && ex.Message.Contains(DSinfo_TableName)))
                    {
                        if (ex.Message.Contains("column"))
                        {
                            ExecDW_Result = ExecDW_Result +
                                            "||[DS ERROR : 10363," + linereference.ToString() + "](" +
                                            DSinfo_TableName + ")" +
                                            "Check the definitions of the following column(s): \r\n" + ex.Message +
                                            " \r\n";
                        }
                        else
                        {
                            ExecDW_Result = ExecDW_Result +
                                            "||[DS ERROR : 10363," + linereference.ToString() + "](" +
                                            DSinfo_TableName + ")" + "Check column definitions, could not build the " +
                                            DSinfo_TableName + " data warehouse table, some adjustment is needed: \r\n" +
                                            ex.Message + " \r\n";
                        }

                        DSUtilLog(
                            "[DS ERROR: DW9860," + linereference.ToString() + "] " + DSinfo_TableName + " \r\n" +
                            ex.Message + "\r\n" + CommandCGR.CommandText, "_", gAppCnstETLProdNam, 40, true);
                    }
                    else
                    if (ex.Message.ToLower().Contains("timeout") || //10424
                        ex.Message.ToLower().Contains("deadlocked") ||
                            CommandCGR.CommandText.Contains(gAppCstSlashAsterisk) ||
                            CommandCGR.CommandText.Contains(gAppCstAsteriskSlash) ||
                            (ex.Message.Contains(DSinfo_Name_Statement) && ex.Message.Contains("Invalid object name")) ||
                            CommandCGR.CommandText.Contains("IF NOT EXISTS"))
                    {
                        // This group covers timeouts, deadlocks, an invalid object named by
                        // DSinfo_Name_Statement, and any command containing the
                        // gAppCstSlashAsterisk or gAppCstAsteriskSlash markers or "IF NOT EXISTS".
                        // Before the retry, the markers are swapped for their ...SQL counterparts.
                        if (CommandCGR.CommandText.Contains(gAppCstSlashAsterisk) ||
                            CommandCGR.CommandText.Contains(gAppCstAsteriskSlash))
                        {
                            CommandCGR.CommandText = CommandCGR.CommandText
                                .Replace(gAppCstAsteriskSlash, gAppCstAsteriskSlashSQL)
                                .Replace(gAppCstSlashAsterisk, gAppCstSlashAsteriskSQL);
                        }

                        if (CommandCGR.CommandText.Contains("IF NOT EXISTS"))
                        {
                            // Prefixing "--" comments out the guard line, so the retry runs the
                            // guarded statement unconditionally. The text still contains "IF NOT
                            // EXISTS", so each later attempt adds two more dashes and keeps taking
                            // this branch instead of the invalid-column one.
                            CommandCGR.CommandText = CommandCGR.CommandText.Replace("IF NOT EXISTS", "--IF NOT EXISTS");
                        }
                        else
                        if (ex.Message.ToLower().Contains("invalid column name"))
                        {
                            // An invalid column name in a command without the guard is logged as
                            // DW10466 and recorded as 10465 before the retry.
                            DSUtilLog(
                                "[DS ERROR: DW10466," + linereference.ToString() + "]" + ex.Message,
                                Default.GetExceptionInformation(ex) + "\r\n" + CommandCGR.CommandText,
                                gAppCnstETLProdNam, 40, true);

                            ExecDW_Result = ExecDW_Result +
                                            "||[DS ERROR : 10465," + linereference.ToString() +
                                            "] (" + DSinfo_TableName +
                                            ") Either fix the invalid column(s), or Refresh All the data.\r\n" +
                                            "See these item(s):\r\n" + ex.Message;
                        }

                        // The group allows up to 5 attempts in all. After the fifth, the message
                        // depends on the last error. A guarded command with no "timestamp" in the
                        // message gives 10412 for DSinfo_JobType 1, or 10414 unless the error is
                        // truncation or conversion. A timestamp error gives 10050, and anything
                        // else gives 10053.
                        if (numretry_anotherSwitch < 5)
                        {
                            continue;
                        }
                        else if (CommandCGR.CommandText.Contains("IF NOT EXISTS") &&
                                 !ex.Message.ToLower().Contains("timestamp"))

                        {
                            if (DSinfo_JobType == 1)
                            {
                                ExecDW_Result = ExecDW_Result +
                                                "||[DS ERROR : 10412," +
                                                linereference.ToString() + "] (" + DSinfo_TableName +
                                                "" +
                                                ")Check the syntax of the SQL Statement, there may be an error or the datasource does not support the command or function.\r\n";
                            }
                            else
                            if (!ex.Message.ToUpper().Contains("TRUNC") && !ex.Message.ToUpper().Contains("CONVER"))
                            {
                                ExecDW_Result = ExecDW_Result +
                                                "||[DS ERROR : 10414," +
                                                linereference.ToString() + "] (" + DSinfo_TableName +
                                                ")Either fix the invalid column(s), or Refresh All the data.\r\n";
                            }
                        }
                        else if (ex.Message.ToLower().Contains("timestamp"))
                        {
                            ExecDW_Result = ExecDW_Result + "||[DS ERROR : 10050," +
                                                            linereference.ToString() + "] (" +
                                                            DSinfo_TableName +
                                                            ") MS SQL cannot insert records because of a field with a timestamp format. Remove that field or transform it to another format. \r\n";
                        }
                        else
                        {
                            ExecDW_Result = ExecDW_Result + "||[DS ERROR : 10053," +
                                                            linereference.ToString() + "] (" +
                                                            Entity_Instance.Trim() +
                                                            ") Two or more ETL+ tried to refresh the " +
                                                            DSinfo_TableName +
                                                            " data warehouse table at the same time. This can cause data consistency issues. Please run a full refresh for " +
                                                            "this table again. \r\n";
                        }

                        // Only the final attempt of this group is logged, as DW10424 with the full
                        // exception detail and command text.
                        DSUtilLog(
                            "[DS ERROR: DW10424," + linereference.ToString() + "] " + ex.Message,
                            Default.GetExceptionInformation(ex) + "\r\n" + CommandCGR.CommandText, gAppCnstETLProdNam,
                            40, true);
                    }
                    else
                    {
                        // Errors outside every group above are retried until 3 attempts have run.
                        // The last one is then recorded as 10428 for column errors, 10136 when a
                        // table name is known, and 10141 otherwise.
                        if (numretry_anotherSwitch < 3)
                            continue;
                        if (ex.Message.Contains("column"))
                        {
                            ExecDW_Result = ExecDW_Result + "||[DS ERROR : 10428," +
                                                            linereference + "] " + DSinfo_TableName + " \r\n" +
                                                            ex.Message +
                                                            " \r\n";
                            DSUtilLog(
                                "[DS ERROR: DW9860," + linereference + "] " + DSinfo_TableName + " \r\n" + ex.Message,
                                Default.GetExceptionInformation(ex) + "\r\n" + CommandCGR.CommandText, gAppCnstETLProdNam,
                                40, true);
                        }
                        else if (DSinfo_TableName != "")
                        {
                            ExecDW_Result = ExecDW_Result + "[DS ERROR : 10136," +
                                                            linereference + "] " + DSinfo_TableName + " \r\n" +
                                                            ex.Message +
                                                            " \r\n";
                            DSUtilLog(
                                "[DS ERROR: DW9860," + linereference + "] " + DSinfo_TableName + " \r\n" + ex.Message,
                                Default.GetExceptionInformation(ex) + "\r\n" + CommandCGR.CommandText, gAppCnstETLProdNam,
                                40, true);
                        }
                        else
                        {
                            ExecDW_Result = ExecDW_Result + "[DS ERROR : 10141," + linereference + "] " + ex.Message;
                            
                            DSUtilLog(
                                "[DS ERROR: DW9860," + linereference + "] " + ex.Message,
                                Default.GetExceptionInformation(ex) + "\r\n" + CommandCGR.CommandText, gAppCnstETLProdNam,
                                40, true);
                        }
                    }


                // Finish_1 receives the goto from the truncation check and falls through to the
                // break, so the call ends without a retry.
                Finish_1: ;
                }

                // Any pass that does not hit a continue ends the loop here, whether it succeeded
                // or its failure was classified.
                break;
            } while (true);


            return returnResult;
        }

        /// <summary>
        /// Runs the command once inside a transaction on the shared sDataWarehouse_SqlConnection,
        /// which must already be open for BeginTransaction to succeed. On failure it rolls back and
        /// classifies the error the same way as DataWarehouse_Execute. Only the retry group is
        /// tried again: up to 5 more times, each in a new transaction after a 3-second pause.
        /// </summary>
        public static bool DataWarehouse_ExecuteTRANS(this SqlCommand CommandCGR, int linereference, int iTimeout = 0)
        {
            ExecDW_Result = string.Empty;
            if (CommandCGR.CommandText == "")
                return true;
            if (gAppCnstFailIPDWarehouse)
                return false;

            var returnResult = false;
            int numretry;
            numretry = CommandCGR.CommandTimeout;

            try
            {
                // Disposing the transaction without a commit rolls it back, so leaving the using
                // block on an exception leaves nothing partly applied.
                using (var transaction = sDataWarehouse_SqlConnection.BeginTransaction())
                {
                    try
                    {
                        CommandCGR.CommandTimeout = iTimeout;
                        CommandCGR.Transaction = transaction;
                        CommandCGR.ExecuteNonQuery();
                        CommandCGR.CommandTimeout = numretry;
                        transaction.Commit();
                        returnResult = true;
                    }
                    catch
                    {
                        // Attempt to roll back the transaction. 
                        try
                        {
                            // A rollback failure is swallowed so that the original exception, not
                            // the rollback error, reaches the classifier below.
                            transaction.Rollback();
                        }
                        catch
                        {
                        }

                        throw;
                    }

                    CommandCGR.CommandTimeout = numretry;
                }
            }
            catch (Exception ex)
            {
                returnResult = false;

                // Truncation or conversion errors on a changed-column list produce 10423 and go
                // straight to Finish_1 with no retry, exactly as in DataWarehouse_Execute.
                if (DSinfo_TableName != "" && DS_ChangLstColumn.Replace(";", "").Trim() != "") // 10423
                {
                    if (ex.Message.ToUpper().Contains("TRUNC") || ex.Message.ToUpper().Contains("CONVER"))
                    {
                        ExecDW_Result =
                            ExecDW_Result +
                                $"||\r\n[DS ERROR : 10423,{linereference}] ({DSinfo_TableName}) {ex.Message}; " +
                                "\r\nCheck the definitions of the following column(s): " +
                                $"{DS_ChangLstColumn.Substring(1, DS_ChangLstColumn.Length - 2)}, " +
                                "\r\nthere may be a handling error as the format or size of any of these fields needs fine tuning.\r\n";

                        DSUtilLog(
                            "[DS ERROR: DW9860," + linereference.ToString() + "] " + DSinfo_TableName + " \r\n" +
                            ExecDW_Result + "\r\n" + CommandCGR.CommandText,
                            "_", gAppCnstETLProdNam, 40, true);
                        goto Finish_1;
                    }
                }


                // Column and object errors produce 10363 and are not retried; an empty
                // DSinfo_TableName again matches any message containing "object".
                if (ex.Message.Contains("column") ||
                    (ex.Message.Contains("object") && ex.Message.Contains(DSinfo_TableName)))
                {
                    if (ex.Message.Contains("column"))
                    {
                        ExecDW_Result = ExecDW_Result +
                                        "||[DS ERROR : 10363," + linereference.ToString() + "](" + DSinfo_TableName +
                                        ")" +
                                        "Check the definitions of the following column(s): \r\n" + ex.Message + " \r\n";
                    }
                    else
                    {
                        ExecDW_Result = ExecDW_Result +
                                        "||[DS ERROR : 10363," + linereference.ToString() + "](" + DSinfo_TableName +
                                        ")" + "Check column definitions, could not build the " + DSinfo_TableName +
                                        " data warehouse table, some adjustment is needed: \r\n" + ex.Message + " \r\n";
                    }

                    DSUtilLog("[DS ERROR: DW9860," + linereference.ToString() + "] " + DSinfo_TableName + " \r\n" +
                              ex.Message + "\r\n" + CommandCGR.CommandText, "_", gAppCnstETLProdNam, 40, true);
                }
                else
                //10424
                if (ex.Message.ToLower().Contains("timeout") ||
                    ex.Message.ToLower().Contains("deadlocked") ||
                        CommandCGR.CommandText.Contains(gAppCstSlashAsterisk) ||
                        CommandCGR.CommandText.Contains(gAppCstAsteriskSlash) ||
                        (ex.Message.Contains(DSinfo_Name_Statement) && ex.Message.Contains("Invalid object name")) ||
                        CommandCGR.CommandText.Contains("IF NOT EXISTS"))
                {
                    // The comment markers are swapped for their ...SQL forms once, before the
                    // retry loop, so every retry runs the changed text.
                    if (CommandCGR.CommandText.Contains(gAppCstSlashAsterisk) ||
                        CommandCGR.CommandText.Contains(gAppCstAsteriskSlash))
                    {
                        CommandCGR.CommandText = CommandCGR.CommandText.Replace(gAppCstAsteriskSlash, gAppCstAsteriskSlashSQL)
                            .Replace(gAppCstSlashAsterisk, gAppCstSlashAsteriskSQL);
                    }


                    // The retries keep the iTimeout set for the first try, because that try threw
                    // before the timeout was restored. The third retry (i == 2) comments out "IF
                    // NOT EXISTS", so the first two retries run the guarded text unchanged.
                    for (var i = 0; i < 5; i++)
                    {
                        if (i == 2)
                        {
                            if (CommandCGR.CommandText.Contains("IF NOT EXISTS"))
                            {
                                CommandCGR.CommandText = CommandCGR.CommandText.Replace("IF NOT EXISTS", "--IF NOT EXISTS");
                            }
                        }

                        Thread.Sleep(3000);
                        try
                        {
                            using (var transaction = sDataWarehouse_SqlConnection.BeginTransaction())
                            {
                                try
                                {
                                    CommandCGR.Transaction = transaction;
                                    CommandCGR.ExecuteNonQuery();
                                    CommandCGR.CommandTimeout = numretry;
                                    transaction.Commit();
                                    returnResult = true;
                                }
                                catch
                                {
                                    // Attempt to roll back the transaction. 
                                    try
                                    {
                                        transaction.Rollback();
                                    }
                                    catch
                                    {
                                    }

                                    throw;
                                }
                            }


                            break;
                        }
                        catch (Exception ex1)
                        {
                            // The loop stops with a message when the new error is not a timeout or
                            // deadlock and the first error was not the invalid-object case, or on
                            // the last retry (i == 4). The message is chosen from the first
                            // exception but logged with the retry's exception.
                            if ((!ex1.Message.ToLower().Contains("timeout") &&
                                !ex1.Message.ToLower().Contains("deadlocked") &&
                                !(ex.Message.Contains(DSinfo_Name_Statement) &&
                                ex.Message.Contains("Invalid object name"))) ||
                                i == 4)
                            {
                                if (CommandCGR.CommandText.Contains("IF NOT EXISTS") && i != 5 &&
                                    !ex.Message.ToLower().Contains("timestamp"))

                                {
                                    if (DSinfo_JobType == 1)
                                    {
                                        ExecDW_Result = ExecDW_Result +
                                                        "||[DS ERROR : 10412," +
                                                        linereference.ToString() + "] (" + DSinfo_TableName +
                                                        "" +
                                                        ")Check the syntax of the SQL Statement, there may be an error or the datasource does not support the command or function.\r\n";
                                    }
                                    else
                                    if (!ex.Message.ToUpper().Contains("TRUNC") &&
                                        !ex.Message.ToUpper().Contains("CONVER"))
                                    {
                                        ExecDW_Result = ExecDW_Result +
                                                        "||[DS ERROR : 10414," +
                                                        linereference.ToString() + "] (" + DSinfo_TableName +
                                                        ")Either fix the invalid column(s), or Refresh All the data.\r\n";
                                    }
                                }
                                else if (ex.Message.ToLower().Contains("timestamp"))
                                {
                                    ExecDW_Result = ExecDW_Result + "||[DS ERROR : 10050," +
                                                    linereference.ToString() + "] (" + DSinfo_TableName +
                                                    ") MS SQL cannot insert records because of a field with a timestamp format. Remove that field or transform it to another format. \r\n";
                                }
                                else
                                {
                                    ExecDW_Result = ExecDW_Result + "||[DS ERROR : 10053," +
                                                    linereference.ToString() + "] (" + Entity_Instance.Trim() +
                                                    ") Two or more ETL+ tried to refresh the " + DSinfo_TableName +
                                                    " data warehouse table at the same time. This can cause data consistency issues. Please run a full refresh for " +
                                                    "this table again. \r\n";
                                }

                                DSUtilLog(
                                    "[DS ERROR: DW10424," + linereference.ToString() + "] " + ex1.Message,
                                    Default.GetExceptionInformation(ex1) + "\r\n" + CommandCGR.CommandText,
                                    gAppCnstETLProdNam,
                                    40, true);
                                break;
                            }

                            // A retry that fails with an invalid column name, but not in a way
                            // that matched the stop rule above, ends the loop with 10465 instead
                            // of trying again.
                            if (ex1.Message.ToLower().Contains("invalid column name"))
                            {
                                DSUtilLog(
                                    "[DS ERROR: DW10466," + linereference.ToString() + "]" + ex1.Message,
                                    Default.GetExceptionInformation(ex1) + "\r\n" + CommandCGR.CommandText,
                                    gAppCnstETLProdNam, 40, true);
                                ExecDW_Result = ExecDW_Result +
                                                "||[DS ERROR : 10465," + linereference.ToString() +
                                                "] (" + DSinfo_TableName +
                                                ") Either fix the invalid column(s), or Refresh All the data.\r\n" +
                                                "See these item(s):\r\n" + ex1.Message;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Errors outside the retry group are recorded once, as 10428, 10136 or 10141,
                    // chosen the same way as in DataWarehouse_Execute but with no retry.
                    if (ex.Message.Contains("column"))
                    {
                        ExecDW_Result = ExecDW_Result + "||[DS ERROR : 10428," +
                                        linereference.ToString() + "] " + DSinfo_TableName + " \r\n" + ex.Message +
                                        " \r\n";
                        DSUtilLog(
                            "[DS ERROR: DW9860," + linereference.ToString() + "] " + DSinfo_TableName + " \r\n" +
                            ex.Message, Default.GetExceptionInformation(ex) + "\r\n" + CommandCGR.CommandText,
                            gAppCnstETLProdNam, 40, true);
                    }
                    else if (DSinfo_TableName != "")
                    {
                        ExecDW_Result = ExecDW_Result + "[DS ERROR : 10136," +
                                        linereference.ToString() + "] " + DSinfo_TableName + " \r\n" + ex.Message +
                                        " \r\n";
                        DSUtilLog(
                            "[DS ERROR: DW9860," + linereference.ToString() + "] " + DSinfo_TableName + " \r\n" +
                            ex.Message, Default.GetExceptionInformation(ex) + "\r\n" + CommandCGR.CommandText,
                            gAppCnstETLProdNam, 40, true);
                    }
                    else
                    {
                        ExecDW_Result = ExecDW_Result + "[DS ERROR : 10141," + linereference.ToString() + "] " +
                                        ex.Message;
                        DSUtilLog("[DS ERROR: DW9860," + linereference.ToString() + "] " + ex.Message,
                            Default.GetExceptionInformation(ex) + "\r\n" + CommandCGR.CommandText, gAppCnstETLProdNam,
                            40, true);
                    }
                }


            Finish_1: ;
            }

            return returnResult;
        }


        /// <summary>
        /// Runs a scalar query on its own connection, which the using block disposes, and returns
        /// the result as an int. A null result converts to 0. A DBNull result, a non-numeric value
        /// or a value beyond the int range throws and is caught, so 0 can mean a real zero, no
        /// result or a failure.
        /// </summary>
        public static int DataWarehouse_ExecuteScalar(this string sExScalar_Command, int iTimeout = 0)
        {
            if (sExScalar_Command.ToString().Trim() == "")
                return 0;
            var returnResult = 0;
            using (var _sDWhouse_SqlConnection = new SqlConnection(sDataWarehouse_StringConnect))
            {
                try
                {
                    _sDWhouse_SqlConnection.Open();

                    var _CommX = new SqlCommand(sExScalar_Command, _sDWhouse_SqlConnection)
                    { CommandTimeout = iTimeout };
                    returnResult = Convert.ToInt32(_CommX.ExecuteScalar());
                }
                catch (Exception ex)
                {
                    // Count and partition-sum queries fail silently with 0 so that
                    // DataWarehouse_Count can go on to its next query without logging.
                    if (sExScalar_Command.ToLower().Contains("count(*)") ||
                        sExScalar_Command.ToLower().Contains("sys.partitions"))
                    {
                        return 0;
                    }

                    if (!ex.Message.ToLower().Contains("timeout") || !ex.Message.ToLower().Contains("deadlocked"))
                    {
                        DSUtilLog(
                            "[DS ERROR: DW404," + EvveRo.RENBELIX.Model.DSToolkit.LineNumber().ToString() +
                            "]" + gAppCnstMessIPv4DataWarehouse + "\r\n" +
                            ex.Message + "\r\n" + sExScalar_Command, GetExceptionInformation(ex) +
                            "\r\n" + sExScalar_Command, gAppCnstETLProdNam, 40,
                            true);
                    }
                    else
                    {
                        DSUtilLog(
                            "[DS ERROR: DW404," + EvveRo.RENBELIX.Model.DSToolkit.LineNumber().ToString() +
                            "] ETL + cloud log conflict. Two or more ETL+are running the same Refresh Schedule at the same time." +
                            "The data refresh might be ok.", "_",
                            gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                    }


                    // Every other failure also gets a DW10473 entry with the command text, after
                    // the entry written just above.
                    DSUtilLog("[DS ERROR: DW10473]" + ex.Message + "\r\n" + sExScalar_Command,
                        GetExceptionInformation(ex) +
                        "\r\n" + sExScalar_Command, gAppCnstETLProdNam, 40,
                        true);
                    returnResult = 0;
                }
            }

            return returnResult;
        }

        /// <summary>
        /// ExecuteScalar as Object result
        /// </summary>
        public static object DataWarehouse_ExecuteScalar_Obj(this string sExScalar_Command, int iTimeout = 0)
        {
            // The empty-string default is what a caller gets after an error. A query with no rows
            // returns null from ExecuteScalar, and a NULL first cell returns DBNull, so the three
            // cases stay distinct.
            var returnResult = (object)"";
            SqlConnection _sDWhouse_SqlConnection = null;
            try
            {
                using (_sDWhouse_SqlConnection = new SqlConnection(sDataWarehouse_StringConnect))
                {
                    _sDWhouse_SqlConnection.Open();

                    var _CommX = new SqlCommand(sExScalar_Command, _sDWhouse_SqlConnection)
                    { CommandTimeout = iTimeout };
                    returnResult = _CommX.ExecuteScalar();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the caller sees only the empty-string
                // result.
                DSUtilLog("[DS ERROR: DW104744]" + ex.Message + "\r\n" + sExScalar_Command,
                    GetExceptionInformation(ex), gAppCnstETLProdNam, 40, true);
            }
            finally
            {
                if (_sDWhouse_SqlConnection != null && _sDWhouse_SqlConnection.State == ConnectionState.Open)
                    _sDWhouse_SqlConnection.Close();
            }

            return returnResult;
        }

        #endregion
    }
}
