/*
 * Runs the UI's timer-driven background work. A one-shot pass builds control column lists for each
 * statement in dicStatement. The shared BuildColumnsList field coordinates that pass: 0 means
 * armed, 1 running, 2 stop requested and 3 finished. A watchdog tick records this process's
 * session in the metadata database, lists other users on the same entity, blocks UI areas whose
 * pages someone else has saved, and reloads at most one busy data source dictionary. Each watchdog
 * tick disables its timer at the start and re-arms it in finally. A separate 30-second clock calls
 * RefreshJob.
 */
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Windows.Forms;
using System.CodeDom;
using System.Linq.Expressions;
using System.Security.Policy;
using System.Timers;

namespace EvveRo
{
    internal static partial class Default
    {
        /// <summary>
        /// Does work only when the timer fires in state 0. It makes two passes over dicStatement,
        /// and each pass stops as soon as BuildColumnsList is no longer 1, which is how
        /// TurnOffBuildColumnsList interrupts it. Any exception in either pass is swallowed and
        /// skips the rest of both passes. On every path the handler leaves the timer disabled and
        /// the state at 3.
        /// </summary>
        private static void AsyncUICntrlEnableTableItems_OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            if (AsyncUICntrlEnableTableItems.Enabled == true &&  BuildColumnsList == 0)
            {
                // The timer is disabled before any work, so one arming gives at most one pass even
                // if the work outlasts the interval.
                AsyncUICntrlEnableTableItems.Enabled = false;
                // With no data sources both passes are skipped, but the state still moves to 3
                // further down.
                if (dicDataSource.Count > 0)
                {
                    // The agent check is queried only while the flag is false; once it reports
                    // true it is not queried again here.
                    if (!DSAgentRunning)
                        DSAgentRunning = DSThisRunningApplication(AppServiceAgentNameArray);
                    // State 1 marks the pass as running. TurnOffBuildColumnsList waits on this
                    // value and changes it to 2 to ask the loops to stop.
                    BuildColumnsList = 1;
                    DSUtilLog("        Start of optimization of the active interface, columns with source definitions, transformations and destination.", "_", gAppCnstETLProdNam, 0,false, gAppFlagDebugLevel_on, false, false);
                    try
                    {
                        // The first pass is skipped when DSCNTCONVETVERS is set; the second pass
                        // then forces a remap of every eligible statement instead.
                        if (!DSCNTCONVETVERS)
                        {
                            // Holds the last data source name written to the log, so a source
                            // header is logged once per run of consecutive statements. For sources
                            // A, A, B it logs "A:", then both statements, then "B:". It starts
                            // empty, so the first logged statement also writes the fast-load
                            // header.
                            string DAsourceBBKP3 = string.Empty;
                            foreach (var DStatmentl in dicStatement)
                            {
                                // Stop check: any state other than 1 ends the pass at the next
                                // statement.
                                if (BuildColumnsList != 1)
                                    break;
                                DSStatement DDStatmentl = DStatmentl.Value;
                                // The first pass handles only statements that have no control list
                                // yet.
                                if (string.IsNullOrEmpty(DDStatmentl.Work_CtrlColumnSList))
                                {
                                    // The same light statement goes into the load, temp and light
                                    // fields. Light_Statement is computed only when no light
                                    // statement is cached yet, otherwise the cached one is reused.
                                    DDStatmentl.Work_LoadStatement = DDStatmentl.Work_StatementTemp = DDStatmentl.vStatement_SQLStatement_Light =
                                        string.IsNullOrEmpty(DDStatmentl.vStatement_SQLStatement_Light) ? RENBELIXMapping.Light_Statement(DDStatmentl.vStatement_SQLStatement) : DDStatmentl.vStatement_SQLStatement_Light;

                                    // Only statements whose column list is already filled take
                                    // this fast path; the rest are left for the second pass.
                                    if (DDStatmentl.vStamentColumnsList.Count > 0)
                                    {
                                        if (string.IsNullOrEmpty(DAsourceBBKP3))
                                            DSUtilLog("          Release of the table with the Dictionary ready, fast load", "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on, false, false);
                                        // The dicDataSource indexer throws when the statement's
                                        // data source key is missing, and the outer catch then
                                        // ends both passes.
                                        if (DAsourceBBKP3 != dicDataSource[DDStatmentl.vStatement_DataSource_Key].vDataSource_Name)
                                        {
                                            DAsourceBBKP3 = dicDataSource[DDStatmentl.vStatement_DataSource_Key].vDataSource_Name;
                                            DSUtilLog("         " + DAsourceBBKP3 + ":", "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on, false, false);
                                        }
                                        DSUtilLog("           " + DDStatmentl.vStatement_Name_Statement + ":", "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on, false, false);
                                        // Validation runs against the light statement. A control
                                        // list that is still empty afterwards is logged as a
                                        // failed optimization, and the statement stays eligible
                                        // for the second pass.
                                        ValidCtrColumnLst(DDStatmentl, DDStatmentl.vStatement_SQLStatement_Light);
                                        if(string.IsNullOrEmpty(DDStatmentl.Work_CtrlColumnSList))
                                            DSUtilLog("           " + DDStatmentl.vStatement_Name_Statement + ": Optimization failed!", "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on, false, false);
                                    }
                                }
                            }
                        }
                        // This tracker is separate from the first pass's, so the slow-load header
                        // is logged on its own.
                        string DAsourceBBKP = string.Empty;
                        foreach (var DStatmentB in dicStatement)
                        {
                            if (BuildColumnsList != 1)
                                break;
                            DSStatement DStatment = DStatmentB.Value;
                            // Publishes the name of every statement visited, including those that
                            // are skipped below.
                            DSTskEvCpLine = DStatment.vStatement_Name_Statement;
                            // Eligible statements still lack a control list and come from a data
                            // source that is neither Excel nor OData; those two types are never
                            // processed here.
                            if (string.IsNullOrEmpty(DStatment.Work_CtrlColumnSList) &&
                                dicDataSource[DStatment.vStatement_DataSource_Key].vDataSource_TypeID != ((int)DSDataSourceCoding.Excel) &&
                                dicDataSource[DStatment.vStatement_DataSource_Key].vDataSource_TypeID != ((int)DSDataSourceCoding.Odata))
                            {
                                // With the first pass skipped, every eligible statement is flagged
                                // for a remap.
                                if (DSCNTCONVETVERS)
                                    DStatment.Work_Ctrl_RemapReset = true;
                                // Work is done only when the data source has dictionary metadata
                                // and the statement is flagged for remap; other statements are
                                // left untouched.
                                if (!string.IsNullOrEmpty(dicDataSource[DStatment.vStatement_DataSource_Key].vDataSource_DictionaryMetadada) && DStatment.Work_Ctrl_RemapReset)
                                {
                                    if ((string.IsNullOrEmpty(DStatment.Work_CtrlColumnSList)))
                                        DStatment.Work_LoadStatement = DStatment.Work_StatementTemp = DStatment.vStatement_SQLStatement_Light =
                                            string.IsNullOrEmpty(DStatment.vStatement_SQLStatement_Light) ? RENBELIXMapping.Light_Statement(DStatment.vStatement_SQLStatement) : DStatment.vStatement_SQLStatement_Light;
                                    string L_textColumnStatement = string.Empty;
                                    // With no known columns, the control list is built from the
                                    // load statement and a copy is kept in L_textColumnStatement.
                                    // The remapping flags are raised only around NMappingTable and
                                    // cleared right after, so they are false again once this block
                                    // ends.
                                    if (DStatment.vStamentColumnsList.Count == 0)
                                    {
                                        L_textColumnStatement = DStatment.Work_CtrlColumnSList = RENBELIXMapping.GetColumnList_byStatement(DStatment.Work_LoadStatement, DStatment);
                                        DStatment.Work_Ctrl_Remapping = DStatment.Work_Ctrl_RemapReset = true;
                                        RENBELIXMapping.NMappingTable(ref DStatment);
                                        DStatment.Work_Ctrl_Remapping = DStatment.Work_Ctrl_RemapReset = false;
                                    }
                                    // Polishing runs for every remapped statement, whether its
                                    // columns were just built or already present.
                                    RENBELIXMapping.PolishingCtrlColumn(DStatment, false);
                                    // Logs the slow-load header only when the first source of this
                                    // pass is reached, then a name line each time the source
                                    // changes.
                                    if (DAsourceBBKP != dicDataSource[DStatment.vStatement_DataSource_Key].vDataSource_Name)
                                    {
                                        if (string.IsNullOrEmpty(DAsourceBBKP))
                                            DSUtilLog("          Forced load with tables without the Dictionary ready, slow load", "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on, false, false);
                                        DAsourceBBKP = dicDataSource[DStatment.vStatement_DataSource_Key].vDataSource_Name;
                                        DSUtilLog("         " + DAsourceBBKP + ":", "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on, false, false);
                                    }
                                    DSUtilLog("           " + DStatment.vStatement_Name_Statement + ":", "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on, false, false);
                                    // The load statement equals the light statement here, because
                                    // both were assigned together above.
                                    ValidCtrColumnLst(DStatment, DStatment.Work_LoadStatement);
                                    if (string.IsNullOrEmpty(DStatment.Work_CtrlColumnSList))
                                        DSUtilLog("           " + DStatment.vStatement_Name_Statement + ": Optimization failed!", "_", gAppCnstETLProdNam, 0,false, gAppFlagDebugLevel_on, false, false);
                                    // When validation empties the control list, the list built
                                    // above is put back and ClearCtrlColumn runs on it. If the
                                    // statement already had columns, the saved copy is empty, so
                                    // the list stays empty.
                                    if (string.IsNullOrEmpty(DStatment.Work_CtrlColumnSList))
                                    {
                                        DStatment.Work_CtrlColumnSList = L_textColumnStatement;
                                        RENBELIXMapping.ClearCtrlColumn(DStatment);
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }
                // State 3 marks the pass as finished. A stop request (state 2) becomes 3 here once
                // a loop breaks, which releases the wait in TurnOffBuildColumnsList.
                BuildColumnsList = 3;
                DSUtilLog("        End", "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on, false, false);
            }
            // These run on every tick, even when the guard failed. A tick in any state therefore
            // leaves the timer off and the state at 3.
            AsyncUICntrlEnableTableItems.Enabled = false;
            BuildColumnsList = 3;
        }
        /// <summary>
        /// Each call subscribes the handler again, so a second call makes the handler run twice per
        /// tick.
        /// </summary>
        public static void AsyncUICntrlEnableDataSource_Clock()
        {
            AsyncUICntrlEnableDataSource.Interval =  5 * 1000;
            AsyncUICntrlEnableDataSource.Enabled = true;
            AsyncUICntrlEnableDataSource.Elapsed += AsyncUICntrlEnableDataSource_OnTimedEvent;
            AsyncUICntrlEnableDataSource.Start();
        }
        /// <summary>
        /// The handler only disables its timer. Enabled is therefore true for about five seconds
        /// after the clock starts and stays false until something enables it again.
        /// </summary>
        private static void AsyncUICntrlEnableDataSource_OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            AsyncUICntrlEnableDataSource.Enabled = false;
        }
        /// <summary>
        /// Same one-shot five-second pattern as the data source clock, including the extra
        /// subscription on repeated calls.
        /// </summary>
        public static void AsyncUICntrlEnableAgentAtive_Clock()
        {
            AsyncUICntrlEnableAgentAtive.Interval = 5 * 1000;
            AsyncUICntrlEnableAgentAtive.Enabled = true;
            AsyncUICntrlEnableAgentAtive.Elapsed += AsyncUICntrlEnableAgentAtive_OnTimedEvent;
            AsyncUICntrlEnableAgentAtive.Start();
        }
        /// <summary>
        /// Disables the timer on its first tick, so Enabled reads true only during the first five
        /// seconds.
        /// </summary>
        private static void AsyncUICntrlEnableAgentAtive_OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            AsyncUICntrlEnableAgentAtive.Enabled = false;
        }
        /// <summary>
        /// Blocks the caller until no column-list pass is in progress. If the timer is armed but
        /// the pass has not started (state 0), it disarms the timer and jumps straight to 3. If the
        /// pass is running (state 1), it requests a stop with 2 and sleeps in one-second steps
        /// until the pass writes 3. In state 0 with the timer already off, it sleeps once for a
        /// second and returns with the state still 0. Exceptions are swallowed.
        /// </summary>
        private static void TurnOffBuildColumnsList(bool display = false)
        {
            try
            {
                if (AsyncUICntrlEnableTableItems.Enabled == true && BuildColumnsList == 0)
                {
                    AsyncUICntrlEnableTableItems.Enabled = false;
                    BuildColumnsList = 3;
                }
                if (BuildColumnsList != 3)
                {
                    do
                    {
                        // The stop request and its log line happen only once; later iterations
                        // just wait.
                        if (BuildColumnsList == 1)
                        {
                            DSUtilLog("G Turn Off Build Columns List", "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on, false, false);
                            BuildColumnsList = 2;
                            // When display is true, a waiting message is shown through
                            // DSTskEvCpLine while the loop sleeps.
                            if (display)
                                DSTskEvCpLine = "          There is a process being completed in the background. Waiting for resources to be released to initialize the new process...";
                        }
                        // Sleeps 1000 ms between checks; the loop exits as soon as the state is no
                        // longer 2.
                        System.Threading.Thread.Sleep((int)(1000 / 1));
                    } while (BuildColumnsList == 2);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Clears the notification and block-use strings and the flags on every call. The watchdog
        /// starts only when the UI is active. The first tick comes after 100 ms, and the handler
        /// then switches to UserUIInterval.
        /// </summary>
        public static void AsyncUICntrlUserWatchDog_Clock()
        {
            UserUIWDNotificatin = UserUIWDScBlockUse = String.Empty;
            UserUIWDogEnabled = UserUIRefreshOn = false;
            if (gAppCnstUIActive == true)
            {
                UserUIWDogEnabled = true;
                AsyncUICntrlUserWatchDog.Interval = 100;
                // AsyncUICntrlUserWatchDog_On also enables the timer only when an entity is loaded
                // and no refresh is running; the next line enables it anyway whenever the watchdog
                // is enabled.
                AsyncUICntrlUserWatchDog_On();
                AsyncUICntrlUserWatchDog.Elapsed += AsyncUICntrlUserWatchDog_OnTimedEvent;
                AsyncUICntrlUserWatchDog.Enabled = UserUIWDogEnabled;
                AsyncUICntrlUserWatchDog.Start();
            }
        }
        /// <summary>
        /// Disables the timer first, so a slow database round trip cannot overlap the next tick.
        /// </summary>
        private static void AsyncUICntrlUserWatchDog_OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            AsyncUICntrlUserWatchDog_Off();
            // This early return is outside the try, so finally does not re-arm the timer. The
            // watchdog stays off, set to UserUIMInterval, until AsyncUICntrlUserWatchDog_On is
            // called again.
            if (UserUIRefreshOn || gAppCnstUIActive == false || String.IsNullOrEmpty(vEntity_Key))
            {
                AsyncUICntrlUserWatchDog.Interval = UserUIMInterval;
                return;
            }
            try
            {
                if (AsyncUICntrlUserWatchDog.Interval != UserUIInterval)
                    AsyncUICntrlUserWatchDog.Interval = UserUIInterval;
                // One batch keeps this process's session row keyed by its process ID, refreshing
                // ActiveAt on every tick. It deletes sessions whose ActiveAt is more than 90
                // seconds old; a null ActiveAt is treated as tomorrow, which gives a negative age
                // that is never deleted. It then returns the "; "-joined names of other sessions
                // on the same entity seen within the last 15 seconds. A session last seen 20
                // seconds ago is kept but not listed. The result is empty when no one else is on
                // the entity.
                UserUIWDogActive = MetaDataSystem_ExecuteScalar_String(@"
                IF NOT EXISTS(SELECT * FROM[EntityUserSession] WHERE [RunID] = '" + EnvrmProcessID + @"')
                    INSERT INTO[EntityUserSession] ([Entity_Key],[EntityID],[User_Key],[RunID],[ActiveAt]) 
                        VALUES(" + vEntity_Key.Trim() + @", '" + vEntity_EntityID.ToString().Trim() + @"', " + vUser_Key.Trim() + @", '" + EnvrmProcessID + @"', GETDATE());
                ELSE
                    UPDATE[EntityUserSession] SET[ActiveAt] = GETDATE()  WHERE [RunID] = '" + EnvrmProcessID + @"';
                DELETE FROM[EntityUserSession] WHERE DATEDIFF(ss, isnull(ActiveAt, GETDATE() +1), GETDATE()) > 90;
                With UserAtive AS
                    (
                        SELECT  [User_Key], User_Name = (SELECT[UserName] FROM[User] (nolock) where[User_Key] = [EntityUserSession].[User_Key])  
                                FROM[EntityUserSession] (nolock) 
                                   Where  [RunID] <> '" + EnvrmProcessID + @"' and Entity_Key = " + vEntity_Key.Trim() + @" and DATEDIFF(ss, isnull(ActiveAt, GETDATE() +1), GETDATE())  BETWEEN 0 AND 15
                    )
                SELECT STRING_AGG([User_Name], '; ') FROM UserAtive ", false);
                // The entity may have been closed while the query ran.
                if (String.IsNullOrEmpty(vEntity_Key))
                    return;
                // The save check runs only when at least one other user is active on the entity.
                if (!String.IsNullOrEmpty(UserUIWDogActive))
                {
                    // Snapshot of the notification, so it is logged only when this tick changes
                    // it.
                    string DMessEndCtr = UserUIWDNotificatin;
                    // Style 126 with T replaced by a space gives text such as "yyyy-mm-dd
                    // hh:mi:ss.mmm". The detailed page read below runs only when this text differs
                    // from the cached vEntity_UpdatedAt.
                    string Entity_UpdatedAt = MetaDataSystem_ExecuteScalar_String(@"SET DATEFORMAT ymd;SELECT Top 1 Replace(convert(char(23), [UpdatedAt], 126), 'T', ' ') as UpdatedAt FROM Entity WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = " + vEntity_Key, false);
                    if (vEntity_UpdatedAt != Entity_UpdatedAt)
                    {
                        UserUIWDNotificatin = "";
                        try
                        {
                            using (SqlConnection Database = new SqlConnection(sMetaDataSystem_StringConnect))
                            {
                                try
                                {
                                    Database.Open();
                                    // A successful open clears the metadata failure flag, which
                                    // re-enables the data source step further down.
                                    gAppCnstFailIPv4Metadata = false;
                                }
                                catch (Exception ex)
                                {
                                    // On a failed open the notification is set and the flag goes
                                    // true. The error is logged only on the first failure in a
                                    // row; later failures stay silent until an open succeeds. The
                                    // returns here are inside the try, so finally still re-arms
                                    // the timer.
                                    UserUIWDNotificatin = "Metadata disconnected. Saving and remote exchanges are offline. Trying to reconnect.";
                                    if (String.IsNullOrEmpty(UserUIWDogActive))
                                        UserUIWDogActive = "_";
                                    if (!gAppCnstFailIPv4Metadata)
                                    {
                                        gAppCnstFailIPv4Metadata = true;
                                        if (UserUIWDogActive == "_" && String.IsNullOrEmpty(Entity_UpdatedAt))
                                        {
                                            UserUIWDogActive = "_";
                                            return;
                                        }
                                        ComandResult = "[DS ERROR: 0400E] -  " + gAppCnstMessIPv4Metadata + "; " + ex.Message;
                                        DSUtilLog(ComandResult, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 40, false, gAppFlagDebugLevel_on, gAppCnstCLActive, false);
                                    }
                                    return;
                                }
                                // A CommandTimeout of 0 lets the read wait without a time limit.
                                SqlCommand Cmd = new SqlCommand("", Database)
                                {
                                    CommandTimeout = 0
                                };
                                try
                                {
                                    // The reader indexes below depend on this column order: 0/1
                                    // ETL, 2/3 Source, 4/5 Job, 6/7 Setting, 8/9 ClientInfo, each
                                    // as saved-at and editing user, then 10 UpdatedAt.
                                    Cmd.CommandText = @"SET DATEFORMAT ymd;
                                                SELECT
                                                Replace(convert(char(23), [Page_ETL_SavedAt], 126), 'T', ' ') as ETL_SavedAt,User_ETL = (SELECT[UserName] FROM[User](nolock) where[User_Key] = Entity.Page_ETL_EditingUser), 
                                                Replace(convert(char(23), [Page_Source_SavedAt], 126), 'T', ' ') as Source_SavedAt,User_Source = (SELECT[UserName] FROM[User](nolock) where[User_Key] = Entity.Page_Source_EditingUser), 
                                                Replace(convert(char(23), [Page_Job_SavedAt], 126), 'T', ' ') as Job_SavedAt, User_Job = (SELECT[UserName] FROM[User](nolock) where[User_Key] = Entity.Page_Job_EditingUser) ,
                                                Replace(convert(char(23), [Page_Setting_SavedAt], 126), 'T', ' ') as Setting_SavedAt, User_Setting = (SELECT[UserName] FROM[User](nolock) where[User_Key] = Entity.Page_Setting_EditingUser) ,
                                                Replace(convert(char(23), [Page_ClientInfo_SavedAt], 126), 'T', ' ') as ClientInfo_SavedAt, User_ClientInfo = (SELECT[UserName] FROM[User](nolock)  where[User_Key] = Entity.Page_ClientInfo_EditingUser),
                                                Replace(convert(char(23), [UpdatedAt], 126), 'T', ' ') as UpdatedAt  
                                                FROM Entity(nolock) WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = @Entity_Key";
                                    Cmd.Parameters.AddWithValue("@Entity_Key", vEntity_Key.Trim());
                                    SqlDataReader Dr = Cmd.ExecuteReader();
                                    string DMessage = string.Empty;
                                    // Only the first row is used; the break at the end of the body
                                    // ends the loop.
                                    while (Dr.Read())
                                    {
                                        // A page counts as saved by someone else when its saved-at
                                        // differs from the cached value and an editing user name
                                        // is present. The ETL page adds only the Main block.
                                        if (vEntity_ETL_SavedAt != Dr.GetValue(0).ToString().Trim())
                                        {
                                            if (!string.IsNullOrEmpty(Dr.GetValue(1).ToString().Trim()))
                                            {
                                                DMessage = "Runtime mode! " + Dr.GetValue(1).ToString().Trim() + " has saved this entity. Close and reopen to change.";
                                                DMessage = Dr.GetValue(1).ToString().Trim() + " has saved this entity.Close and reopen the entity to enable the Save button.";
                                                // The notification is replaced only when it does not
                                                // already hold this text. Pages are checked in the
                                                // order ETL, Setting, ClientInfo, Job, Source, so
                                                // when several users saved different pages, the last
                                                // differing message wins.
                                                if (!UserUIWDNotificatin.Contains(DMessage))
                                                    UserUIWDNotificatin = DMessage;
                                                // Block tags are written as pipe-wrapped enum names,
                                                // and the Contains check keeps each tag from being
                                                // added twice.
                                                if (!UserUIWDScBlockUse.Contains($"|{UIBlockUse.Main}|"))
                                                    UserUIWDScBlockUse += $"|{UIBlockUse.Main}|";
                                                DSUtilLog(DMessage, $"Main  Instance : " + Entity_Instance.Trim() + $" PID :{EnvrmProcessID}", gAppCnstETLProdNam, 30, true, gAppFlagDebugLevel_on, gAppCnstCLActive, false);
                                            }
                                        }
                                        // A changed Settings page blocks Main and Settings.
                                        if (vEntity_Page_Setting_SavedAt != Dr.GetValue(6).ToString().Trim())
                                        {
                                            if (!string.IsNullOrEmpty(Dr.GetValue(7).ToString().Trim()))
                                            {
                                                DMessage = "Runtime mode! " + Dr.GetValue(7).ToString().Trim() + " has saved this entity. Close and reopen to change.";
                                                DMessage = Dr.GetValue(7).ToString().Trim() + " has saved this entity.Close and reopen the entity to enable the Save button.";
                                                if (!UserUIWDNotificatin.Contains(DMessage))
                                                    UserUIWDNotificatin = DMessage;
                                                if (!UserUIWDScBlockUse.Contains($"|{UIBlockUse.Main}|"))
                                                    UserUIWDScBlockUse += $"|{UIBlockUse.Main}|";
                                                if (!UserUIWDScBlockUse.Contains($"|{UIBlockUse.Settings}|"))
                                                    UserUIWDScBlockUse += $"|{UIBlockUse.Settings}|";
                                                DSUtilLog(DMessage, $"Settings Instance: " + Entity_Instance.Trim() + $" PID: {EnvrmProcessID}", gAppCnstETLProdNam, 30, true, gAppFlagDebugLevel_on, gAppCnstCLActive, false);
                                            }
                                        }
                                        // A changed ClientInfo page blocks Main and
                                        // ClientInformation.
                                        if (vEntity_ClientInfo_SavedAt != Dr.GetValue(8).ToString().Trim())
                                        {
                                            if (!string.IsNullOrEmpty(Dr.GetValue(9).ToString().Trim()))
                                            {
                                                DMessage = "Runtime mode! " + Dr.GetValue(9).ToString().Trim() + " has saved this entity. Close and reopen to change.";
                                                DMessage = Dr.GetValue(9).ToString().Trim() + " has saved this entity.Close and reopen the entity to enable the Save button.";
                                                if (!UserUIWDNotificatin.Contains(DMessage))
                                                    UserUIWDNotificatin = DMessage;
                                                if (!UserUIWDScBlockUse.Contains($"|{UIBlockUse.Main}|"))
                                                    UserUIWDScBlockUse += $"|{UIBlockUse.Main}|";
                                                if (!UserUIWDScBlockUse.Contains($"|{UIBlockUse.ClientInformation}|"))
                                                    UserUIWDScBlockUse += $"|{UIBlockUse.ClientInformation}|";
                                                DSUtilLog(DMessage, $"Information Instance: " + Entity_Instance.Trim() + $" PID: {EnvrmProcessID}", gAppCnstETLProdNam, 30, true, gAppFlagDebugLevel_on, gAppCnstCLActive, false);
                                            }
                                        }
                                        // A changed Job page blocks Main and Job.
                                        if (vEntity_Job_SavedAt != Dr.GetValue(4).ToString().Trim())
                                        {
                                            if (!string.IsNullOrEmpty(Dr.GetValue(5).ToString().Trim()))
                                            {
                                                DMessage = "Runtime mode! " + Dr.GetValue(5).ToString().Trim() + " has saved this entity. Close and reopen to change.";
                                                DMessage = Dr.GetValue(5).ToString().Trim() + " has saved this entity.Close and reopen the entity to enable the Save button.";
                                                if (!UserUIWDNotificatin.Contains(DMessage))
                                                    UserUIWDNotificatin = DMessage;
                                                if (!UserUIWDScBlockUse.Contains($"|{UIBlockUse.Main}|"))
                                                    UserUIWDScBlockUse += $"|{UIBlockUse.Main}|";
                                                if (!UserUIWDScBlockUse.Contains($"|{UIBlockUse.Job}|"))
                                                    UserUIWDScBlockUse += $"|{UIBlockUse.Job}|";
                                                DSUtilLog(DMessage, $"Job Scheduler Instance: " + Entity_Instance.Trim() + $" PID: {EnvrmProcessID}", gAppCnstETLProdNam, 30, true, gAppFlagDebugLevel_on, gAppCnstCLActive, false);
                                            }
                                        }
                                        // A changed Source page blocks Main and DataSource.
                                        if (vEntity_Source_SavedAt != Dr.GetValue(2).ToString().Trim())
                                        {
                                            if (!string.IsNullOrEmpty(Dr.GetValue(3).ToString().Trim()))
                                            {
                                                DMessage = "Runtime mode! " + Dr.GetValue(3).ToString().Trim() + " has saved this entity. Close and reopen to change.";
                                                DMessage = Dr.GetValue(3).ToString().Trim() + " has saved this entity.Close and reopen the entity to enable the Save button.";
                                                if (!UserUIWDNotificatin.Contains(DMessage))
                                                    UserUIWDNotificatin = DMessage;
                                                if (!UserUIWDScBlockUse.Contains($"|{UIBlockUse.Main}|"))
                                                    UserUIWDScBlockUse += $"|{UIBlockUse.Main}|";
                                                if (!UserUIWDScBlockUse.Contains($"|{UIBlockUse.DataSource}|"))
                                                    UserUIWDScBlockUse += $"|{UIBlockUse.DataSource}|";
                                                DSUtilLog(DMessage, $"DataSource Instance: " + Entity_Instance.Trim() + $" PID: {EnvrmProcessID}", gAppCnstETLProdNam, 30, true, gAppFlagDebugLevel_on, gAppCnstCLActive, false);
                                            }
                                        }
                                        // A blocked Main switches the entity license to
                                        // Transactional. Collapsing "||" turns "|Main||Settings|"
                                        // into "|Main|Settings|"; the pipes are shared between
                                        // tags, so Contains checks for "|Main|" still match.
                                        if (!String.IsNullOrEmpty(UserUIWDScBlockUse))
                                        {
                                            if (UserUIWDScBlockUse.Contains($"|{UIBlockUse.Main}|"))
                                                vEntity_License = (int)LicenseType.Transactional;
                                            UserUIWDScBlockUse = UserUIWDScBlockUse.Replace("||", "|");
                                        }
                                        // Caching UpdatedAt means later ticks skip this read until
                                        // the entity changes again.
                                        vEntity_UpdatedAt = Dr.GetValue(10).ToString().Trim();
                                        break;
                                    }
                                    // On the error path the reader is not closed here, but the
                                    // using block disposes the connection on both paths.
                                    Dr.Close();
                                }
                                catch (Exception ex)
                                {
                                    // A failed read is logged, and the tick continues to the data
                                    // source step.
                                    DSUtilLog(ComandResult, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 40, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any other failure is logged and the tick ends; finally still re-arms
                            // the timer.
                            DSUtilLog($"[DS ERROR: ERL 7,{DSToolkit.LineNumber(13267)}] - " + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, false);
                            return;
                        }
                    }
                    // The notification is logged only when this tick changed it.
                    if (DMessEndCtr != UserUIWDNotificatin)
                        DSUtilLog(UserUIWDNotificatin, "", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                }
                // The data source step is skipped while the metadata database is marked
                // unreachable.
                if (!gAppCnstFailIPv4Metadata)
                {
                    // Looks for a Busy data source with no pending return request in
                    // AgentProtocol. The two LIKE patterns match "-rd <key>" followed by a space
                    // or at the end, so key 1 does not match a command ending in "-rd 12". Every
                    // path in the body ends with break, so at most one data source is handled per
                    // tick.
                    foreach (KeyValuePair<int, DSDatasource> DirectiveDataSource in dicDataSource)
                        if (DirectiveDataSource.Value.vDataSource_Status == DataSourceStatus.Busy &&
                            MetaDataSystem_ExecuteScalar($@"Select 1 FROM[AgentProtocol] WITH (NOLOCK) where [RequestCode] = {((int)DSProtocolRequestCode.LTBReturnDataSource)} and ([RequestCommand] like '%-rd {DirectiveDataSource.Value.vDataSource_Key} %' or [RequestCommand] like '%-rd {DirectiveDataSource.Value.vDataSource_Key}');") == 0)
                        {
                            string LUpdateMDic = "";
                            if (gAppCnstFailIPv4Metadata)
                                break;
                            // The previous dictionary stamp is kept to detect a reload; a null
                            // stamp becomes "".
                            if (!String.IsNullOrEmpty(dicDataSource[DirectiveDataSource.Value.vDataSource_Key].vDataSource_UpdateMDic))
                                LUpdateMDic = dicDataSource[DirectiveDataSource.Value.vDataSource_Key].vDataSource_UpdateMDic.ToString();
                            else
                                dicDataSource[DirectiveDataSource.Value.vDataSource_Key].vDataSource_UpdateMDic = "";
                            // A warehouse source takes the newest DealingProtocol return as its
                            // dictionary. It is stamped with the server time and marked Recharged,
                            // and the consumed protocol rows are deleted.
                            if (dicDataSource[DirectiveDataSource.Value.vDataSource_Key].vDataSource_isDW)
                            {
                                string LNewDictionary = MetaDataSystem_ExecuteScalar_String($@"SELECT top 1 [Return] FROM [DealingProtocol] WITH(NOLOCK)  where [RequestCode] = {((int)DSProtocolRequestCode.LTBReturnDataSource)} and([RequestCommand] like '%-rd {DirectiveDataSource.Value.vDataSource_Key} %' or [RequestCommand] like '%-rd {DirectiveDataSource.Value.vDataSource_Key}')  order by [UpdatedAt] desc;", true);
                                if (gAppCnstFailIPv4Metadata)
                                    break;
                                dicDataSource[DirectiveDataSource.Value.vDataSource_Key].vDataSource_DictionaryMetadada = LNewDictionary;
                                // The stamp is the server's GETDATE as text in the same style 126
                                // format.
                                dicDataSource[DirectiveDataSource.Value.vDataSource_Key].vDataSource_UpdateMDic = LUpdateMDic =
                                    MetaDataSystem_ExecuteScalar_Obj(@"SET DATEFORMAT ymd;SELECT Replace(convert(char(23), ISNULL(Getdate(),''), 126), 'T', ' ');", 0).ToString();
                                dicDataSource[DirectiveDataSource.Value.vDataSource_Key].vDataSource_Status = DataSourceStatus.Recharged;
                                MetaDataSystem_ExecuteNonQuery($@"Delete[DealingProtocol] FROM[DealingProtocol] where[RequestCode] = {((int)DSProtocolRequestCode.LTBReturnDataSource)} and([RequestCommand] like '%-rd {DirectiveDataSource.Value.vDataSource_Key} %' or [RequestCommand] like '%-rd {DirectiveDataSource.Value.vDataSource_Key}') ;", 0, true, true);
                                break;
                            }
                            // Other sources are refilled, then the code waits in one-second steps
                            // until the status leaves Busy.
                            FillDictionaryDatasource(DirectiveDataSource.Value.vDataSource_Key);
                            if (gAppCnstFailIPv4Metadata)
                                break;
                            while (dicDataSource[DirectiveDataSource.Value.vDataSource_Key].vDataSource_Status == DataSourceStatus.Busy)
                                System.Threading.Thread.Sleep((int)(1000));
                            // The status is set back to Busy and becomes Recharged only when the
                            // dictionary stamp changed. An unchanged source therefore stays Busy
                            // and is retried on a later tick, and a reload also sets the "_"
                            // marker on UserUIWDogActive if it was empty.
                            dicDataSource[DirectiveDataSource.Value.vDataSource_Key].vDataSource_Status= DataSourceStatus.Busy;
                            if (LUpdateMDic != dicDataSource[DirectiveDataSource.Value.vDataSource_Key].vDataSource_UpdateMDic.ToString())
                            {
                                if (string.IsNullOrEmpty(UserUIWDogActive))
                                    UserUIWDogActive = "_";
                                dicDataSource[DirectiveDataSource.Value.vDataSource_Key].vDataSource_Status = DataSourceStatus.Recharged;
                            }
                            break;
                        }
                }
            }
            catch { }
            finally
            {
                // Arms the timer again, and keeps the interval at UserUIInterval, after every path
                // that entered the try block.
                AsyncUICntrlUserWatchDog_On();
                AsyncUICntrlUserWatchDog.Interval = UserUIInterval;
            }
        }
        /// <summary>
        /// Enables the timer only when the watchdog, the UI and an entity are all active and no
        /// refresh is running. It always resets the interval to 100 ms, so the next tick comes
        /// quickly and the handler then restores UserUIInterval.
        /// </summary>
        public static void AsyncUICntrlUserWatchDog_On()
        {
            if (UserUIWDogEnabled == true && gAppCnstUIActive == true && !String.IsNullOrEmpty(vEntity_Key) && !UserUIRefreshOn)
                AsyncUICntrlUserWatchDog.Enabled = UserUIWDogEnabled;
            AsyncUICntrlUserWatchDog.Interval = 100;
        }
        public static void AsyncUICntrlUserWatchDog_Off()
        {
            if (UserUIWDogEnabled == true && AsyncUICntrlUserWatchDog.Enabled == false)
                for (int i = 0; i < 5; i++)
                    if (AsyncUICntrlUserWatchDog.Enabled == true)
                        break;
            // Writes false and reads it back, repeating until the timer reports disabled.
            do
                AsyncUICntrlUserWatchDog.Enabled = false;
            while (AsyncUICntrlUserWatchDog.Enabled == true);
        }
        /// <summary>
        /// Maps an interface code to a block tag, the UIBlockUse enum name, and a display name.
        /// These tags match the pipe-delimited names the watchdog adds to UserUIWDScBlockUse. All
        /// data source screens share the DataSource tag. An unknown code clears both values.
        /// </summary>
        public static void AsyncUICntrlUserWatchDog_SetArea(int AreaCode)
        {
            switch (AreaCode)
            {
                case (int)InterfaceCode.MainForm:
                    GALVAZAActivete_ID = UIBlockUse.Main.ToString();
                    GALVAZAActiveteName = "Main";
                    break;
                case (int)InterfaceCode.MainSettings:
                    GALVAZAActivete_ID = UIBlockUse.Settings.ToString();
                    GALVAZAActiveteName = "Settings";
                    break;
                case (int)InterfaceCode.MainClienteInfo:
                    GALVAZAActivete_ID = UIBlockUse.ClientInformation.ToString();
                    GALVAZAActiveteName = "Client Information";
                    break;
                case (int)InterfaceCode.JobScheduler:
                    GALVAZAActivete_ID = UIBlockUse.Job.ToString();
                    GALVAZAActiveteName = "Job Scheduler";
                    break;
                case (int)InterfaceCode.Datawarehouse:
                    GALVAZAActivete_ID = UIBlockUse.DataWarehouse.ToString();
                    GALVAZAActiveteName = "DataWarehouse";
                    break;
                case (int)InterfaceCode.DtSrcMSsql:
                    GALVAZAActivete_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActiveteName = "DataSource MS SQL Server";
                    break;
                case (int)InterfaceCode.DtSrcODBC:
                    GALVAZAActivete_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActiveteName = "DataSource ODBC";
                    break;
                case (int)InterfaceCode.DtSrcOdata:
                    GALVAZAActivete_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActiveteName = "DataSource Odata";
                    break;
                case (int)InterfaceCode.DtSrcMSExcel:
                    GALVAZAActivete_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActiveteName = "DataSource MS Excel";
                    break;
                case (int)InterfaceCode.DtSrcCSV:
                    GALVAZAActivete_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActiveteName = "DataSource CSV";
                    break;
                case (int)InterfaceCode.DtSrcMSAccess:
                    GALVAZAActivete_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActiveteName = "DataSource MS Access";
                    break;
                case (int)InterfaceCode.DtSrcPostGres:
                    GALVAZAActivete_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActiveteName = "DataSource Postgres";
                    break;
                case (int)InterfaceCode.DtSrcGSheets:
                    GALVAZAActivete_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActiveteName = "DataSource GSheets";
                    break;
                case (int)InterfaceCode.DtSrcMySql:
                    GALVAZAActivete_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActiveteName = "DataSource MySQL";
                    break;
                case (int)InterfaceCode.DtSrcOracle:
                    GALVAZAActivete_ID = UIBlockUse.DataSource.ToString();
                    GALVAZAActiveteName = "DataSource Oracle";
                    break;
                default:
                    GALVAZAActivete_ID = String.Empty;
                    GALVAZAActiveteName = String.Empty;
                    break;
            }
        }
        /// <summary>
        /// Sets a 30-second interval. The handler is subscribed and the timer started only while
        /// the interval is not yet 30000 ms, so repeated calls do not add subscriptions; a later
        /// call on a disabled timer just enables it.
        /// </summary>
        public static void Refresh_Clock()
        {
            if (!RefreshClock.Enabled)
            {
                int ChechmTimeInt = (int)(30 * 1000);
                if (RefreshClock.Interval != ChechmTimeInt)
                {
                    RefreshClock.Interval = ChechmTimeInt;
                    RefreshClock.Elapsed += RefreshClock_OnTimedEvent;
                    RefreshClock.Start();
                }
                RefreshClock.Enabled = true;
            }
        }
        /// <summary>
        /// Unlike the other handlers, this one does not disable its timer, so it runs on every
        /// 30-second tick while the clock is enabled.
        /// </summary>
        private static void RefreshClock_OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            RefreshJob();
        }
    }
}
