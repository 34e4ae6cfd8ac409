/*
 * Keeps a statement's column list filled, records and lists the agent devices of the current
 * entity in the metadata database, and loads that entity's jobs with Status 0 into parallel lists.
 * It also computes a job's next start time and stores it in the agent protocol, and exports a
 * data-warehouse table to a CSV file. The methods share static state of the partial class Default,
 * such as vEntity_Key, the connection strings, lDevices, the vRefreshSchedule_* lists,
 * DSCNTStpBatch and ComandResult. SetAgentDevice writes and then calls GetAgentDevice to reload
 * lDevices; RefreshDownloadCSV resolves a table name and hands it to Exportfile, which formats
 * values through CsvField. Most failures are caught and either logged or left in ComandResult
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.Model;
using static EvveRo.RENBELIX.DSAgentServiceControl;
using static EvveRo.RENBELIX.Model.DSToolkit;

namespace EvveRo
{
    internal static partial class Default
    {
        #region [ Workroom ]

        /// <summary>
        /// Makes sure stmCurr.Work_CtrlColumnSList holds a column list, trying several strategies
        /// in turn until one gives a non-empty result. It returns false for a null statement, when
        /// no SQL text is available, or when every strategy leaves the list empty. It returns true
        /// when a list was already present or has just been built.
        /// </summary>
        public static bool ValidCtrColumnLst(DSStatement stmCurr, string SQLStatement = "")
        {
            // When a cached list exists and the statement has more than one column, the list is
            // kept only if DSStringOccur counts exactly as many "],[" separators as there are
            // entries in vStamentColumnsList; otherwise it is cleared, which makes the rebuild
            // below run.
            if(stmCurr != null) 
            {
                // Validation
                if (!string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList))
                    if (stmCurr.vStamentColumnsList.Count > 1)
                        if (DSStringOccur(stmCurr.Work_CtrlColumnSList, @"],[") != stmCurr.vStamentColumnsList.Count)
                            stmCurr.Work_CtrlColumnSList = string.Empty;

                // Everything up to the final return runs only when the list is empty, either from
                // the start or after the validation above cleared it.
                if (string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList))
                {
                    // An explicit SQLStatement argument takes precedence; the statement's stored
                    // SQL is only a fallback.
                    if (string.IsNullOrEmpty(SQLStatement))
                        SQLStatement = stmCurr.vStatement_SQLStatement;

                    // With no SQL text there is nothing to analyse, so the list stays empty.
                    if (string.IsNullOrEmpty(SQLStatement)) return false;

                    // This branch runs only when column entries exist but the first one has no
                    // target column name. If DSStringContainsAS reports true for the SQL, the
                    // entries may be rebuilt. Otherwise the list comes from memory when the
                    // control-name count matches the column count, or when there is a single empty
                    // name; in any other case it is parsed from the SQL syntax.
                    if (stmCurr.vStamentColumnsList.Count > 0)
                        if (string.IsNullOrEmpty(stmCurr.vStamentColumnsList[0].TargetColumnName))
                            if (DSStringContainsAS(SQLStatement))
                            {
                                // Existing control names keep the current column entries, so a
                                // rebuild happens only when there are no names or the first one is
                                // empty.
                                if (stmCurr.Work_CtrlColumnName.Count == 0 || string.IsNullOrEmpty(stmCurr.Work_CtrlColumnName[0]))
                                {
                                    stmCurr.vStamentColumnsList.Clear();
                                    // BuildColumnList refills the entries from the Light_Statement
                                    // form of the SQL. Work_CtrlColumnSList is still empty at this
                                    // point, so the execution-based step below runs next.
                                    RENBELIXMapping.BuildColumnList(RENBELIXMapping.Light_Statement(SQLStatement), stmCurr);
                                }
                            }
                            else
                            if (stmCurr.Work_CtrlColumnName.Count == stmCurr.vStamentColumnsList.Count ||
                                stmCurr.Work_CtrlColumnName.Count == 1 && string.IsNullOrEmpty(stmCurr.Work_CtrlColumnName[0]))
                            {
                                // Memory to list
                                stmCurr.Work_CtrlColumnSList = RENBELIXMapping.GetColumnList_byMemo(stmCurr);
                            }
                            else
                            {
                                // Analyzing the list of columns by syntax only
                                stmCurr.Work_CtrlColumnSList = RENBELIXMapping.GetColumnList_byStatement(SQLStatement, stmCurr);
                            }

                    // The fallbacks are chained: execution-based GetColumnList runs first, then
                    // syntax analysis of the Light_Statement form. Each step runs only if the
                    // previous ones left the list empty.
                    if (string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList))
                        // Analyzing the list of columns by execution
                        stmCurr.Work_CtrlColumnSList = RENBELIXMapping.GetColumnList(SQLStatement, stmCurr);

                    if (string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList))
                        // Analyzing the list of columns by syntax only
                        stmCurr.Work_CtrlColumnSList = RENBELIXMapping.GetColumnList_byStatement(
                            RENBELIXMapping.Light_Statement(SQLStatement), stmCurr);

                    // Every strategy failed. The failure is logged under the debug-mapping flag
                    // and the list stays empty.
                    if (string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList))
                    {
                        DSUtilLog("              " + stmCurr.vStatement_Name_Statement + @", Column list : Failure", "_",
                                  gAppCnstETLProdNam, 0, false, gAppFlagDebugMapping_on);
                        return false;
                    }

                    // Missing control names force a reset, so the names are regenerated from the
                    // list that was just obtained.
                    if (stmCurr.Work_CtrlColumnName.Count == 0 || string.IsNullOrEmpty(stmCurr.Work_CtrlColumnName[0]))
                        stmCurr.Work_Ctrl_ColumnReset = true;

                    // The reset flag may also be set before this method runs. When it is set,
                    // BuildCtrlColumn and then PolishingCtrlColumn run in that order, and the
                    // resulting list is logged.
                    if (stmCurr.Work_Ctrl_ColumnReset)
                    {
                        // Rebuild the names from the list of columns.
                        RENBELIXMapping.BuildCtrlColumn(stmCurr);
                        RENBELIXMapping.PolishingCtrlColumn(stmCurr);
                        DSUtilLog("              " + stmCurr.vStatement_Name_Statement + @", Column list : " +
                            stmCurr.Work_CtrlColumnSList, "_", gAppCnstETLProdNam, 0, false,
                                  gAppFlagDebugMapping_on);
                    }
                }
                    // Reached when the cached list was valid or one of the strategies filled it.
                    return true;
            }
            // A null statement is treated as a failure.
            return false;
        }

        /// <summary>
        /// Clears the warehouse connection string and drops entry 1 from dicDataSource, then
        /// resolves the schema name from vDataWarehouse_Schema. The resolved name is stored both as
        /// EnvrmDSDWShm and as the default schema. ConstructorDwStringConnection and then
        /// AssignVirtualDw run after that, in this order.
        /// </summary>
        public static void ActivateDataWarehouse()
        {
            // Initializing the data warehouse class
            vDataWarehouse_StringConnect = string.Empty;
            dicDataSource.Remove(1);
            EnvrmDSDWShm =  vDataWarehouse_Schema_Default = WhatismySchemaName(vDataWarehouse_Schema);
            ConstructorDwStringConnection();
            AssignVirtualDw();
        }

        /// <summary>
        /// Stores the device name of dicDataSource[dsKey] on its DataSource row. When that name is
        /// not empty, it also adds an Agent row for the current entity and device unless one
        /// already exists. lDevices is reloaded afterwards. The user watchdog is switched off for
        /// the duration of this work, and any exception is swallowed without logging.
        /// </summary>
        public static void SetAgentDevice(int dsKey)
        {
            string DSCmdText;

            try
            {
                if (UserUIWDogEnabled) AsyncUICntrlUserWatchDog_Off();

                // The device name and entity ID pass through SqlText so that embedded quotes are
                // doubled inside the T-SQL literals. Placeholder {6} is an empty string when the
                // device name is empty, so in that case only the DataSource update runs.
                DSCmdText =
                    string.Format(@"
                                Declare @DS_Key int = {0}; 
                                --UPDATE [EntityUserSession] SET[UpdatedAt] = GETDATE()  WHERE[RunID] = '{1}';
                                --UPDATE [Entity] SET [Page_Source_SavedAt] = Getdate(),[Page_Source_EditingUser] = {2},UpdatedAt = getdate() WHERE Entity_Key = {3};
                                --UPDATE [DataSource] SET [DeviceName] = '{4}' ,UpdatedAt = getdate() where [DataSource_key] = @DS_Key;
                                UPDATE [DataSource] SET [DeviceName] = '{5}'  where [DataSource_key] = @DS_Key;
                                {6}",
                        dsKey,
                        EnvrmProcessID, vUser_Key.Trim(), vEntity_Key,
                        SqlText(dicDataSource[dsKey].vDeviceName),
                        SqlText(dicDataSource[dsKey].vDeviceName),
                        string.IsNullOrEmpty(dicDataSource[dsKey].vDeviceName)
                            ? ""
                            : @" -- Activation of the local Agent on this entity
                                If Not Exists(Select 1 from [Agent] WITH (NOLOCK) where [Entity_Key] = " + vEntity_Key +
                              @" and [DeviceName] = '" + SqlText(dicDataSource[dsKey].vDeviceName) +
                              @"') 
                                   INSERT INTO [Agent] ([Entity_Key],[EntityID],[DeviceName],[RemoteAccess],[Status],[Enabled]) " +
                              @" VALUES(" + vEntity_Key + ",'" + SqlText(vEntity_EntityID) + "','" +
                              SqlText(dicDataSource[dsKey].vDeviceName) + @"', 1, 1, 1)");
                // The DataSource update and the conditional Agent insert are sent to the metadata
                // database as one batch.
                MetaDataSystem_ExecuteNonQuery(DSCmdText, 100, false, true);

                // Reloads lDevices and sDeviceDefault so they include the agent that may just have
                // been inserted.
                GetAgentDevice();

                if (UserUIWDogEnabled) AsyncUICntrlUserWatchDog_On();
            }
            catch
            {
                /*continue*/
            }
        }

        /// <summary>
        /// Rebuilds lDevices from the metadata database, then sets sDeviceDefault. sDeviceDefault
        /// is the Agent row for this entity whose LastRefreshBg is newest and less than 60 seconds
        /// old, or an empty string when no agent refreshed within that window. Any exception is
        /// logged, and lDevices keeps whatever was read before the failure.
        /// </summary>
        public static void GetAgentDevice()
        {
            // Agents connected to the entity
            try
            {
                // Cleared first, so on failure the list holds only the devices read before the
                // error, or none.
                lDevices.Clear();
                var wEnvrmMchnNam = "";

                // What is the current host name ?
                ServiceController[] Running;
                Running = ServiceController.GetServices();
                // The local machine name is added only when CheckIfAgentServiceIsRunning returns
                // true and a service named AppServiceAgentName is installed. Otherwise
                // wEnvrmMchnNam stays empty and the query omits its UNION.
                if (CheckIfAgentServiceIsRunning())
                    foreach (var item in Running)
                        if (item.ServiceName == AppServiceAgentName)
                        {
                            wEnvrmMchnNam = EnvrmMchnNam;
                            break;
                        }

                // Get agent list for this entity / instance
                using (var conntest = new SqlConnection(sMetaDataSystem_StringConnect))
                {
                    // An open failure is only logged. The reader call below then fails on the
                    // unopened connection and is handled by the outer catch, which logs a second
                    // time.
                    try
                    {
                        conntest.Open();
                    }
                    catch (Exception ex)
                    {
                        DSUtilLog(@"   [DS ERROR : 0400W ] - " + ex.Message, GetExceptionInformation(ex).ToString(),
                                  gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                    }

                    var sqlcmd = new SqlCommand("", conntest);
                    sqlcmd.CommandTimeout = 0;

                    // The query unions three sources: the device matching EnvrmFullNam, every
                    // device registered for the entity, and optionally the local machine name.
                    // Duplicates are removed. Example: the entity has agents A and B, the full
                    // name is A, and the service runs on machine C; the result is A, B, C.
                    sqlcmd.CommandText = @"
                        With RefreshRunIDG as (SELECT top 1 [DeviceName] FROM [Agent] Where [DeviceName] = @DeviceName 
                                               UNION 
                                               SELECT [DeviceName] FROM[Agent] where Entity_Key = " + vEntity_Key +
                                      @"
                                                                     " +
                                      (wEnvrmMchnNam != ""
                                          ? "UNION SELECT @MachineName AS [DeviceName]"
                                          : "") + ")" + @"
                        Select Distinct [DeviceName] From RefreshRunIDG";
                    // A null full name is sent as an empty string, so the parameter always carries
                    // a value.
                    sqlcmd.Parameters.AddWithValue("@DeviceName", EnvrmFullNam ?? "");
                    sqlcmd.Parameters.AddWithValue("@MachineName", wEnvrmMchnNam);

                    var dr = sqlcmd.ExecuteReader();

                    while (dr.Read()) lDevices.Add(dr.GetValue(0).ToString().Trim());

                    // The reader is closed explicitly; the connection itself is disposed when the
                    // using block ends.
                    dr.Close();
                }

                // Get agent priority 
                sDeviceDefault = MetaDataSystem_ExecuteScalar_String(
                    @"
                    If Exists(SELECT top 1 [DeviceName] FROM [Agent] where Entity_Key = " + vEntity_Key +
                    @" and LastRefreshBg is not null and (DATEDIFF(ss, isnull(LastRefreshBg, GETDATE() - 1), GETDATE()) < 60))
                    SELECT top 1 [DeviceName] FROM [Agent] where Entity_Key = " + vEntity_Key +
                    @" and LastRefreshBg is not null and (DATEDIFF(ss, isnull(LastRefreshBg, GETDATE() - 1), GETDATE()) < 60) order by LastRefreshBg desc
                    ELSE
                    SELECT '';", false);
            }
            catch (Exception ex)
            {
                // Logs any failure from the device query or the priority lookup without
                // rethrowing.
                DSUtilLog(
                          @"[DS Error Fail Getting Agent, " + LineNumber(10703) + "] - " + ex.Message,
                          GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on,
                          gAppCnstCLActive, true);
            }
        }

        /// <summary>
        /// Loads the entity's jobs with Status 0 into six parallel lists that share the same index,
        /// ordered by Job_Key. It does this only while vRefreshSchedule_Job_Key is empty, so later
        /// calls do nothing until that list is cleared. If DSCNTStpBatch names a loaded job, the
        /// job's title and refresh type are then set.
        /// </summary>
        public static void GetBatch()
        {
            if (vRefreshSchedule_Job_Key.Count == 0)
            {
                // The other five lists are cleared together with the key list so their indexes
                // stay aligned.
                vRefreshSchedule_Job_Key.Clear();
                vRefreshSchedule_Name_RefreshSch.Clear();
                vRefreshSchedule_JobType.Clear();
                vRefreshSchedule_Alltables.Clear();
                vRefreshSchedule_DefaultRefresh.Clear();
                vRefreshSchedule_TableauSubset.Clear();

                try
                {
                    using (var conntest = new SqlConnection(sMetaDataSystem_StringConnect))
                    {
                        try
                        {
                            conntest.Open();
                            // The failure flag is reset after a successful open, so the next
                            // connection failure is logged again.
                            gAppCnstFailIPv4Metadata = false;
                        }
                        catch (Exception ex)
                        {
                            // While the flag is set, repeated connection failures return silently
                            // instead of logging each time.
                            if (!gAppCnstFailIPv4Metadata)
                            {
                                DSUtilLog(@"[DS ERROR: 0400A] - " + gAppCnstMessIPv4Metadata + @"
" + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false,
                                          gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                                gAppCnstFailIPv4Metadata = true;
                            }

                            return;
                        }

                        var sqlcmd = new SqlCommand("", conntest);
                        sqlcmd.CommandTimeout = 0;

                        // The last two selected columns are the constant 0, so every
                        // DefaultRefresh and TableauSubset entry is the string "0". A null
                        // AllTables value becomes 0.
                        sqlcmd.CommandText =
                            @"Select Job_Key,Name_Job,JobType,Isnull(AllTables,0), 0,0  From Job where Entity_Key = @Entity_Key and Status = 0 " +
                            "ORDER BY Entity_Key,Job_Key";
                        sqlcmd.Parameters.AddWithValue("@Entity_Key", vEntity_Key.ToString());

                        var dr = sqlcmd.ExecuteReader();

                        while (dr.Read())
                        {
                            // Job_Key must parse as an int; a parse failure ends the read in the
                            // catch below.
                            vRefreshSchedule_Job_Key.Add(int.Parse(dr.GetValue(0).ToString()));

                            vRefreshSchedule_Name_RefreshSch.Add(dr.GetValue(1).ToString().Trim());

                            vRefreshSchedule_JobType.Add(dr.GetValue(2).ToString().Trim());

                            vRefreshSchedule_Alltables.Add(dr.GetValue(3).ToString().Trim());

                            vRefreshSchedule_DefaultRefresh.Add(dr.GetValue(4).ToString().Trim());

                            vRefreshSchedule_TableauSubset.Add(dr.GetValue(5).ToString().Trim());
                        }


                        dr.Close();
                    }
                }
                catch (Exception ex)
                {
                    // A failure during reading leaves the lists partly filled. Because the key
                    // list is then non-empty, later calls will not reload it.
                    DSUtilLog(@"[DS ERROR: 0400B." + LineNumber(10756) + "] - " + ex.Message, GetExceptionInformation(ex).ToString(),
                              gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                    return;
                }

                // DSCNTStpBatch must parse as an int here, and this parse is not inside the try
                // block. A key that is not among the loaded jobs changes nothing.
                if (!string.IsNullOrEmpty(DSCNTStpBatch))
                {
                    var y = vRefreshSchedule_Job_Key.IndexOf(int.Parse(DSCNTStpBatch));
                    if (y > -1)
                    {
                        DSCNTStpBatch = vRefreshSchedule_Job_Key[y].ToString();
                        DSTskTitleSup = vRefreshSchedule_Name_RefreshSch[y].ToString();
                        // The job type letter maps to savepiRefresh_Type: "F" gives 1, "D" gives
                        // 2, "T" gives 3, and any other value also gives 1.
                        switch (vRefreshSchedule_JobType[y])
                        {
                            case "F":
                                savepiRefresh_Type = 1;
                                break;

                            case "D":
                                savepiRefresh_Type = 2;
                                break;

                            case "T":
                                savepiRefresh_Type = 3;
                                break;
                            default:
                                savepiRefresh_Type = 1;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds and runs one T-SQL batch for a job. The batch computes the job's next start,
        /// writes it to Job.NextDateTimeStart, looks up a matching agent, creates or updates the
        /// job's AgentProtocol row with RequestCode 2, and stamps UpdatedAt on both tables.
        /// </summary>
        public static void JobScheduleNextStart(string BNDTSEntity_Key, string BNDTSBatchID, string BNDTSDeviceName = "")
        {
            // The entity and job keys are parsed as invariant integers and printed back, so only
            // digits reach the script; a non-numeric key throws FormatException before anything
            // runs. The device name, entity ID and instance are placed in literals through
            // SqlText.
            string BNDTSRq;
            // The time of day defaults to 03:30:00 and gets a leading zero when shorter than 8
            // characters, so "3:30:00" becomes "03:30:00". @StartDay is today at that time. For
            // recurring jobs, the start is advanced in steps of Frequency_Recur_Every minutes
            // until it passes now. Once the span exceeds Frequency_Duration hours, the next start
            // moves to a later day's start time. Example: recur every 60, start 03:30, now 10:15
            // gives 10:30. With duration 2, the span of 420 minutes exceeds 120, so the next start
            // becomes tomorrow at 03:30. Daily jobs whose start has passed move ahead by
            // Increment_Factor days.
            BNDTSRq =
                @"
                    DECLARE @NextDateTimeStart DATETIME = NULL
                            , @Frequency_Repeat_Every int,@Agent_Key int = 0
                            , @Increment_Factor int = 0
                            , @i int = 0
                            , @Frequency_Recur_Every int = 0, @Frequency_Duration int
                            , @LatestDateTimeStart  DATETIME
                            , @BgDateTimeStart DATETIME
                            , @Frequency_BgTime NCHAR(15)
                            ,@AGDeviceName NCHAR(100),@AGStatus int = 0,@AGEnabled int = 0
                            , @DSFrequency_BgDate  DATETIME
							, @StartDay  DATETIME
							, @DSEntity_Key int =  " +
                int.Parse(BNDTSEntity_Key, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + @"
							, @DSJob_Key  int = " +
                int.Parse(BNDTSBatchID, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + @"
							, @DSGETDATE DATETIME = GETDATE() --;'2022-08-01T00:19:52.91'
							;

							-- Initialization of variables from the Job
            				SELECT @Frequency_Repeat_Every = isnull(Frequency_Repeat_Every,1), @Frequency_Recur_Every = isnull(Frequency_Recur_Every,0)
                            , @Frequency_BgTime = LTRIM(RTRIM(isnull(Frequency_BgTime,'03:30:00')))
                            , @LatestDateTimeStart = LatestDateTimeStart 
                            , @BgDateTimeStart = CASE WHEN ISDATE(CONVERT(VARCHAR,isnull(Frequency_BgDate,  @DSGETDATE), 23) + ' ' + LTRIM(RTRIM(Frequency_BgDate))) = 1  
                               THEN 
                               CASE WHEN CONVERT(date, @DSGETDATE) > isnull(Frequency_BgDate,  @DSGETDATE-1)  
                               THEN CAST(CONVERT(VARCHAR, @DSGETDATE, 23) + ' ' + LTRIM(RTRIM(Frequency_BgTime)) AS datetime) 
                               ELSE  CAST(CONVERT(VARCHAR,isnull(Frequency_BgDate,  @DSGETDATE), 23) + ' ' + LTRIM(RTRIM(Frequency_BgTime)) AS datetime) END 
                               ELSE  CASE WHEN LatestDateTimeStart is not null  THEN LatestDateTimeStart ELSE NULL END END
                            ,@DSFrequency_BgDate = CAST(CONVERT(VARCHAR,isnull(Frequency_BgDate,  @DSGETDATE), 23) + ' ' + LTRIM(RTRIM(Frequency_BgTime)) AS datetime)
                            , @Frequency_Duration = isnull(Frequency_Duration,0)  FROM [Job] Where Entity_Key =@DSEntity_Key and Job_Key = @DSJob_Key and Status = 0

                            -- Variable adjustments
							If len(@Frequency_BgTime) < 8 SET @Frequency_BgTime = '0'+ @Frequency_BgTime;
                            If @BgDateTimeStart > @LatestDateTimeStart SET @LatestDateTimeStart = @BgDateTimeStart;

							If @DSFrequency_BgDate> @DSGETDATE Select @DSGETDATE = CAST(CONVERT(VARCHAR,@DSFrequency_BgDate, 23) AS datetime), @NextDateTimeStart = @DSFrequency_BgDate 
	  
							IF @LatestDateTimeStart >=  @DSFrequency_BgDate Set @LatestDateTimeStart =  @DSFrequency_BgDate

                            Select @Increment_Factor = @Frequency_Repeat_Every, @StartDay = CONVERT(datetime, CONVERT(CHAR(10), CONVERT(date, @DSGETDATE)) + 'T' + LTRIM(RTRIM(@Frequency_BgTime)));;

                            IF @StartDay > @DSGETDATE  Set @Increment_Factor = @Frequency_Repeat_Every - 1; 
							Select @NextDateTimeStart = @StartDay, @LatestDateTimeStart = @StartDay

							-- Calculations
										
                            IF @Frequency_Recur_Every > 0
                            BEGIN  -- Repeat task every
						    -- Determining the last base calculation
			 
								IF @StartDay < @DSGETDATE
									Set @LatestDateTimeStart = @StartDay
								ELSE
									IF @DSGETDATE > @DSFrequency_BgDate Set @LatestDateTimeStart = DATEADD(day,-1,@StartDay)
		   

							   SET @NextDateTimeStart = @LatestDateTimeStart; 
								-- Recalculating according to repetition
								WHILE(1 = 1)
								BEGIN
									IF @DSGETDATE < @NextDateTimeStart BREAK;  
									SET @NextDateTimeStart = DATEADD(MINUTE, @Frequency_Recur_Every, @NextDateTimeStart); 
								END
								-- When the duration of the process has been reached, the next one will be on the daily start
								-- Stop for duration, starts at the next Recurrence of the event, consider a duration in minutes
                                IF @LatestDateTimeStart < @NextDateTimeStart AND @Frequency_Duration > 0 AND (@Frequency_Duration*60) < DATEdiff(minute,@LatestDateTimeStart,  @NextDateTimeStart) 	
									SET @NextDateTimeStart = CONVERT(datetime, CONVERT(CHAR(10), CONVERT(date, @DSGETDATE + @Increment_Factor)) + 'T' + LTRIM(RTRIM(@Frequency_BgTime))); 

                            END
								
                            ELSE -- Recurs every
                            	IF @NextDateTimeStart < @DSGETDATE  Set @NextDateTimeStart = DATEADD(day,@Increment_Factor,@NextDateTimeStart);
                            
							-- Stop for duration, starts at the next Recurrence of the event, consider a duration in minutes.
																													   
                            If (@Frequency_Recur_Every > 0) AND (@Frequency_Duration > 0) AND (@Frequency_Duration*60) < DATEdiff(minute, @StartDay,  @NextDateTimeStart)
                                     SET @NextDateTimeStart = CONVERT(datetime, CONVERT(CHAR(10), CONVERT(date, @DSGETDATE + @Increment_Factor)) + 'T' + LTRIM(RTRIM(@Frequency_BgTime)))

                            UPDATE[Job] SET NextDateTimeStart = @NextDateTimeStart where Entity_Key =@DSEntity_Key and Job_Key = @DSJob_Key and Status = 0

                            Select top 1 @Agent_Key = Agent.Agent_Key FROM Agent INNER JOIN  AgentProtocol ON Agent.Entity_Key = AgentProtocol.Entity_Key 
                                    Where Agent.Entity_Key =@DSEntity_Key and (Agent.Job_Key is null or Agent.Job_Key = @DSJob_Key)  and Agent.[DeviceName] = '" +
                SqlText(BNDTSDeviceName) + @"' 
                                    Order By Agent.[Activation] Desc

                            Select @AGDeviceName = isnull(DeviceName,'" + SqlText(BNDTSDeviceName) + @"') ,@AGStatus = Status,@AGEnabled = Enabled 
                                        From [Job] where Entity_Key =@DSEntity_Key and Job_Key = @DSJob_Key;
                            set @AGStatus = 1;
                            
                            If Exists(select 1 from [AgentProtocol]where Entity_Key =@DSEntity_Key and Job_Key = @DSJob_Key and RequestCode = 2 )
                               UPDATE[AgentProtocol] SET NextRun_DT = @NextDateTimeStart,ReceivedAt_DT = @DSGETDATE, End_All_PID = null,DeviceName = @AGDeviceName,
                                        Status = @AGStatus, Enabled = @AGEnabled ,Agent_Key = @Agent_Key
                                        Where Entity_Key =@DSEntity_Key and Job_Key = @DSJob_Key and RequestCode = 2
                            else
                                INSERT INTO [AgentProtocol]
                                  ([Entity_Key],[Job_Key],[EntityID],[NextRun_DT],[ReceivedAt_DT],[LastRun_DT],[RequestCode],[RequestCommand],[RefreshRunID]
                                  ,[DeviceName],Agent_Key,[Status]
                                  ,[Enabled])
                                   SELECT [Entity_Key],[Job_Key],[EntityID],@NextDateTimeStart,GETDATE(),[NowDateTimeUpdate],2,'-e " +
                SqlText(vEntity_EntityID.ToString().Trim()) + " -j " + SqlText(BNDTSBatchID) + @"', '" +
                SqlText(Entity_Instance) + @"',[DeviceName],@Agent_Key,1,[Enabled]  
                                            FROM [Job] where Entity_Key = @DSEntity_Key and Job_Key = @DSJob_Key and Status = 0 And DS_Agent = 1
                    UPDATE[Job]           SET UpdatedAt = getdate() where Entity_Key =@DSEntity_Key and Job_Key = @DSJob_Key;
                    UPDATE[AgentProtocol] SET UpdatedAt = getdate() where Entity_Key =@DSEntity_Key and Job_Key = @DSJob_Key;";
            // @AGStatus is forced to 1 whatever the job's Status is. A new AgentProtocol row is
            // inserted only from a Job row that has Status 0 and DS_Agent = 1, with the command
            // "-e <EntityID> -j <job key>".
            MetaDataSystem_ExecuteNonQuery(BNDTSRq, 0, true, true);
        }

        /// <summary>
        /// A null value stays null; otherwise each single quote is doubled so the text can sit
        /// inside a quoted T-SQL literal. Example: O'Neil becomes O''Neil.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Wraps a CSV field in double quotes, doubling inner quotes, when it holds the separator,
        /// a quote or a line break.
        /// </summary>
        private static string CsvField(string value, string separator)
        {
            // Example with separator ",": the value a,"b becomes "a,""b". The value must not be
            // null; Exportfile calls this only for values that are not DBNull.
            if (value.Contains(separator) || value.Contains("\"") || value.Contains("\r") || value.Contains("\n"))
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            return value;
        }

        #endregion

        #region [ Statements to movies ]

        /// <summary>
        /// The first comma-separated item of Parameters, minus its first character, is parsed as a
        /// long StatementID, so "S42,x" gives 42. The enabled statement with that ID and the
        /// current entity version supplies the Name_Statement, which is exported as [schema].[name]
        /// from the warehouse default schema. The method returns true once Exportfile returns, even
        /// if Exportfile only reported a problem in ComandResult.
        /// </summary>
        public static bool RefreshDownloadCSV(this string CommandName, string Parameters)
        {
            bool DSEtIEnvAlarmTrip;
            var csvtext = string.Empty;
            DSEtIEnvAlarmTrip = false;

            // Blank command or parameters return false before the task texts are changed.
            if (CommandName.ToString().Trim() == "" || Parameters.ToString().Trim() == "") return DSEtIEnvAlarmTrip;

            DSTskEvCpLine = "         Download to CSV Running - " + CommandName;
            DSTskTitleInf = CommandName.ToString().Trim();

            try
            {
                var wid2 = Parameters.ToString()
                                 .Split(',')
                                 .ToList();

                // CSV file name to save
                csvtext = MetaDataSystem_ExecuteScalar_Obj(
                                                           @"SELECT [Name_Statement] FROM [Statement] WHERE  Entity_Key = " +
                                                           vEntity_Key.Trim() +
                                                           @" and Enabled = 1 AND StatementID = " +
                                                           long.Parse(wid2[0].ToString().Substring(1), NumberStyles.Integer,
                                                                      CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) +
                                                           @" AND[StatementDate]= '" + SqlText(vEntity_Version) + "'", 0).ToString();

                // No matching statement name means nothing to export.
                if (csvtext == "") return false;

                // The schema is resolved again so the table is looked up in the current default
                // warehouse schema.
                vDataWarehouse_Schema_Default = WhatismySchemaName(vDataWarehouse_Schema);

                Exportfile(DSBracket(vDataWarehouse_Schema_Default) + "." + DSBracket(csvtext.ToString().Trim()));
                DSEtIEnvAlarmTrip = true;
            }
            catch (Exception ex)
            {
                // Parse, lookup and export exceptions all end here, are logged with the statement
                // name, and the method returns false.
                ComandResult = @" Download to CSV: " + csvtext.ToString() + @" - Process failed!";
                DSUtilLog(ComandResult + @" [" + ex.Message + @"]", @"_", gAppCnstETLProdNam, 1, false,
                          gAppFlagDebugLevel_on, gAppCnstCLActive, true);
            }

            return DSEtIEnvAlarmTrip;
        }

        /// <summary>
        /// First checks that the warehouse connection opens. If it does not, the method either logs
        /// and shows the CTDataWarehouse dialog (UI active, admin control set, no ArgUICode) or
        /// only sets ComandResult. A non-empty table is then loaded whole into a DataTable and
        /// written to PathDirectoryWork\DS_Downloads\&lt;table&gt;.csv, with a header row of column
        /// names followed by one line per row.
        /// </summary>
        public static void Exportfile(string DwTablename)
        {
            try
            {
                // An empty connection string skips the test connection and goes to the else
                // branch, which logs and returns.
                if (!string.IsNullOrEmpty(vDataWarehouse_StringConnect))
                    try
                    {
                        using (var conntest = new SqlConnection(vDataWarehouse_StringConnect))
                        {
                            conntest.Open();
                            conntest.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // The catch covers only the test open; it clears EnvrmMKLogBs and stops
                        // the export.
                        EnvrmMKLogBs = string.Empty;

                        if (gAppCnstUIActive && gAppUIAdmCtl && string.IsNullOrEmpty(ArgUICode))
                        {
                            DSUtilLog(
                                      @"Connection to data warehouse failed.Please check the credentials: " + @"
" + ex.Message + @"

[DS ERROR: DW404," + LineNumber(10926) + "] " + gAppCnstMessIPv4DataWarehouse, "_",
                                      gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);

                            var dscdw = new CTDataWarehouse();
                            dscdw.ShowDialog();
                        }
                        else
                        {
                            ComandResult = @"||[DS ERROR: DW404," + LineNumber(10931) +
                                "] Connection to data warehouse failed.Please check the credentials";
                        }

                        return;
                    }
                else
                {
                    EnvrmMKLogBs = string.Empty;

                    DSUtilLog(@"[DS ERROR: DW404," + LineNumber(10939) + "] " + gAppCnstMessIPv4DataWarehouse,
                              vDataWarehouse_StringConnect, gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on,
                              gAppCnstCLActive, true);
                    return;
                }

                // sDataWarehouse_StringConnect is filled from the tested string when it is empty.
                if (string.IsNullOrEmpty(sDataWarehouse_StringConnect))
                    sDataWarehouse_StringConnect = vDataWarehouse_StringConnect;


                using (var conntest = new SqlConnection(vDataWarehouse_StringConnect))
                {
                    conntest.Open();
                    // The row count runs with a 3600 timeout. An empty table writes no file and
                    // leaves a "no content" message.
                    if (DataWarehouse_ExecuteScalar(@"Select count(*)  From " + DwTablename + @" WITH (NOLOCK); ", 3600) > 0)
                    {
                        var SQLQuery = new SqlCommand("Select * from " + DwTablename + " WITH (NOLOCK)", conntest);
                        SQLQuery.CommandTimeout = 0;
                        var dt = new System.Data.DataTable();
                        using (var sda = new SqlDataAdapter(SQLQuery))
                        {
                            sda.Fill(dt);
                        }

                        string LimitSign;
                        LimitSign = ",";
                        if (!Directory.Exists(PathDirectoryWork + @"\DS_Downloads\"))
                            CreateFolders(PathDirectoryWork + @"\DS_Downloads\");

                        var csvpath = PathDirectoryWork + @"\DS_Downloads\" + DSUnBracket(DwTablename) + @".csv";
                        // If the old file cannot be deleted, ComandResult records that it is in
                        // use. The StreamWriter below then tries to overwrite it, and if that
                        // throws, the outer catch replaces the message.
                        if (File.Exists(csvpath))
                            try
                            {
                                File.Delete(csvpath);
                            }
                            catch
                            {
                                ComandResult = DSUnBracket(DwTablename) +
                                               @" - File is in use by another application or instance, try again later.";
                            }

                        // Append is false, so any existing file is truncated.
                        using (var sw = new StreamWriter(csvpath, false))
                        {
                            var iColCount = dt.Columns.Count;
                            for (var i = 0; i < iColCount; i++)
                            {
                                // Header cells are written from each column's ToString and are not
                                // passed through CsvField.
                                sw.Write(dt.Columns[i]);
                                if (i < iColCount - 1)
                                    sw.Write(LimitSign);
                            }

                            sw.Write(sw.NewLine);

                            foreach (DataRow dr in dt.Rows)
                            {
                                for (var i = 0; i < iColCount; i++)
                                {
                                    // Null values become empty fields between separators. Values
                                    // holding a separator, quote or line break are quoted.
                                    if (!Convert.IsDBNull(dr[i]))
                                        sw.Write(CsvField(dr[i].ToString(), LimitSign));
                                    // A separator follows every field except the last, so null
                                    // values still keep their position. Example: with three
                                    // columns and a null middle value, the line is a,,c.
                                    if (i < iColCount - 1)
                                        sw.Write(LimitSign);
                                }

                                sw.Write(sw.NewLine);
                            }

                            sw.Close();
                        }

                        conntest.Close();
                        // The success message is logged only when DSCNTStpBatch is empty.
                        if (string.IsNullOrEmpty(DSCNTStpBatch.ToString()))
                            DSUtilLog(DSUnBracket(DwTablename) + @".csv downloaded to " + PathDirectoryWork +
                                      @"\DS_Downloads\", @"_", gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on,
                                      gAppCnstCLActive, true);
                    }
                    else
                    {
                        ComandResult = DSUnBracket(DwTablename) + @" - This file has no content.";
                    }
                }
            }
            catch
            {
                // Any failure after the connection check replaces ComandResult with a
                // generation-failed message.
                ComandResult = DSUnBracket(DwTablename) + @" - File Generation failed[" +
                               LineNumber(11013) + @"]";
            }

            // Whatever message is in ComandResult is logged at the end, but only when
            // DSCNTStpBatch is empty.
            if (ComandResult != "" && string.IsNullOrEmpty(DSCNTStpBatch.ToString()))
                DSUtilLog(ComandResult, @"_", gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive,
                          true);
        }

        #endregion
    }
}
