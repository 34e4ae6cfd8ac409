/*
 * Runs one job end to end: it reads the job's row from the metadata database, lists the statements
 * in dicStatement and the active scripts as candidate steps, and keeps those named by the job's
 * enabled JobStep rows (or every candidate when the job's AllTables flag is "1"). It then orders
 * them by LineID and runs each in turn. The candidates are carried as six parallel lists built
 * from semicolon-joined strings, where position i in each list describes the same step, so every
 * removal and swap touches all six together. Statement steps run RefreshTable inside a
 * retry-and-paging loop that relies on static counters of Default and on markers inside
 * ComandResult; the other step types call their own refresh routine once. Progress, titles and
 * result lines are published through static fields for the UI and the log, and ReleaseAccess_Job
 * runs only when the step loop ends without an early return. Two small helpers trim an exception's
 * text to its line number and start a 5-second timer.
 */
#region

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX.VariableArea;

#endregion

namespace EvveRo
{
    internal static partial class Default
    {
        /// <summary>
        /// Loop-processing the steps to be created or data to be extracted.
        /// </summary>
        /// <param name="Job_Job_Key"></param>
        /// <returns>Boolean</returns>
        public static bool LoadJob(int Job_Job_Key)
        {
            // Only the normal end of the method sets UserUIRefreshOn back to false; each return
            // false below leaves it true as set here.
            TurnOffBuildColumnsList(true);
            UserUIRefreshOn = true;
            // Type digit that prefixes every statement entry, so statement ID 17 becomes the key
            // "117"; script entries use their own Type column as the prefix instead.
            string sStatementType = "1";
            DSTskEvCpLine = string.Empty;
            string _Job_Nam = string.Empty;
            string _Metatype = string.Empty;
            string AllTables = string.Empty;
            // Six accumulators, one per attribute of a candidate step: name, type key, step type,
            // parameter, selection flag and order. Each is joined with ";" and split into a list
            // after the read, and entry i of each list must describe the same step.
            string sObjLstNam = string.Empty;
            string sObjLstTyp = string.Empty;
            string sObjLstStp = string.Empty;
            string sObjLstPrm = string.Empty;
            string sObjLstSei = string.Empty;
            string sObjLstSet = string.Empty;
            try
            {
                using (SqlConnection DBInfo = new SqlConnection(sMetaDataSystem_StringConnect))
                {
                    try
                    {
                        DBInfo.Open();

                        #region Creates the list of the Statement/Scripts to be loaded.

                        // CommandTimeout 0 lets the query wait without limit. The same command,
                        // with both parameters still attached, is reused for the Script query
                        // below.
                        var mt = new SqlCommand("", DBInfo);
                        mt.CommandTimeout = 0;
                        mt.CommandText =
                            @"Select [Name_Job], [JobType], ISNULL([Loadtype],0),[AllTables],ISNULL([Enabled],0) FROM [Job] WITH (NOLOCK) 
                                        Where Entity_Key = @Entity_Key  and [Job_Key] = @Job_Key and  Status = 0";
                        // A null entity key is sent as an empty string, so the query then matches
                        // only rows whose Entity_Key equals ''.
                        mt.Parameters.AddWithValue("@Entity_Key", (object)vEntity_Key ?? string.Empty);
                        mt.Parameters.AddWithValue("@Job_Key", Job_Job_Key.ToString());
                        // Counts failed read attempts; the catch below sleeps 700 ms and retries
                        // the whole block until the third failure.
                        int nCnt = 0;
                        while (true)
                        {
                            try
                            {
                                var rd = mt.ExecuteReader();
                                while (rd.Read())
                                {
                                    // Enabled is ISNULL'd to 0, so a NULL flag counts as disabled;
                                    // the job still runs when ArgUICode is set. A non-numeric
                                    // value makes int.Parse throw, which lands in the retry catch
                                    // rather than this check.
                                    if (int.Parse(rd.GetValue(4).ToString().Trim()) != 1 && string.IsNullOrEmpty(ArgUICode))
                                    {
                                        ComandResult = "[DS ERROR: 11900] -  " + "Job " + Job_Job_Key + ", " +
                                                       "Disabled: exiting Job.";
                                        DSUtilLog(ComandResult, "_", gAppCnstETLProdNam, 1, true);
                                        return false;
                                    }

                                    _Job_Nam = rd.GetValue(0).ToString().Trim();
                                    // The JobType column is read and its value is discarded.
                                    rd.GetValue(1).ToString().Trim();
                                    // Loadtype becomes the load type handed to RefreshTable and
                                    // stored on every refresh step.
                                    _Metatype = rd.GetValue(2).ToString().Trim();
                                    AllTables = rd.GetValue(3).ToString().Trim();
                                }

                                rd.Close();
                                // Both values stay empty only when no Job row matched (wrong
                                // entity or key, or Status not 0), and that case exits with 11800.
                                if (string.IsNullOrEmpty(_Job_Nam) && string.IsNullOrEmpty(_Metatype))
                                {
                                    ComandResult = "[DS ERROR: 11800] -  " + "Job " + Job_Job_Key + ", " +
                                                   "initialization failed. " + "Requested resource currently unavailable, check Settings.";
                                    DSUtilLog(ComandResult, "_", gAppCnstETLProdNam, 1, true);
                                    return false;
                                }
                                try
                                {
                                    string _LoadType = "0";

                                    #region Verify the existence of creating dependent objects

                                    // AllTables is kept as read, because the JobStep pass below
                                    // uses it again to decide whether steps without a JobStep row
                                    // are run.
                                    if (AllTables == "1")
                                    {
                                        _LoadType = "1";
                                    }

                                    int iCnt = 0;
                                    var l_LoadObject = new List<string>();
                                    string sSchemaNameDS = string.Empty;
                                    // Only when more than one data source exists is each statement
                                    // name prefixed with its data source alias, so names stay
                                    // unique across sources.
                                    foreach (KeyValuePair<int, DSStatement> kvp in Default.dicStatement)
                                    {
                                        if (Default.dicDataSource.Count > 1)
                                        {
                                            // For example, alias "Sales" and statement "Orders"
                                            // with ID 17 produce the entry "Sales.Orders|17".
                                            sSchemaNameDS = Default.dicDataSource[kvp.Value.vStatement_DataSource_Key].vDataSource_Alias + ".";
                                        }

                                        // ";" is the separator of the parallel lists built below,
                                        // so any semicolon inside a statement name is swapped for
                                        // "&#59". Otherwise the later Split would shift every list
                                        // by one.
                                        l_LoadObject.Add(string.Format("{0}{1}|{2}", sSchemaNameDS, kvp.Value.vStatement_Name_Statement.Replace(";", "&#59"), kvp.Value.vStatement_ID));
                                    }
                                    // Sorting by the displayed name fixes each statement's list
                                    // position. That position later serves as the order of any
                                    // statement that has no JobStep row. The default string
                                    // comparer is culture-sensitive.
                                    l_LoadObject.Sort();
                                    string tmp_ObjLstSep = string.Empty;
                                    try
                                    {
                                        foreach (string StrLoadObject in l_LoadObject)
                                        {
                                            // Element 0 is the display name and element 1 is the
                                            // statement ID.
                                            string[] Ary_sLoadObject = StrLoadObject.Split('|');
                                            sObjLstNam = sObjLstNam + tmp_ObjLstSep + Ary_sLoadObject[0].Trim();
                                            // The type key is "1" followed by the ID, for example
                                            // "117"; JobStep rows find their entry by this exact
                                            // string.
                                            sObjLstTyp = sObjLstTyp + tmp_ObjLstSep + sStatementType + Ary_sLoadObject[1].Trim();
                                            sObjLstStp = sObjLstStp + tmp_ObjLstSep + sStatementType;
                                            // Statements have no parameter, but an empty slot is
                                            // still added so the parameter list stays aligned with
                                            // the others.
                                            sObjLstPrm = sObjLstPrm + tmp_ObjLstSep;
                                            sObjLstSet = sObjLstSet + tmp_ObjLstSep + _LoadType;
                                            // Placeholder only: every order slot is overwritten
                                            // with "-1" before the JobStep rows are applied.
                                            sObjLstSei = sObjLstSei + tmp_ObjLstSep + sStatementType + iCnt;
                                            iCnt++;
                                            // The separator is switched on after the first
                                            // element, so none of the strings starts with ";".
                                            if (string.IsNullOrEmpty(tmp_ObjLstSep))
                                            {
                                                tmp_ObjLstSep = ";";
                                            }
                                        }

                                        #endregion

                                        #region Add Script list to arrays

                                        try
                                        {
                                            // Scripts are appended after the statements and reuse
                                            // the same separator state, so the lists simply
                                            // continue; they arrive grouped by Type and then by
                                            // Script_Key.
                                            mt.CommandText =
                                                @"Select [Script_Key],ISNULL([Type],0),ISNULL([ScriptName],''),ISNULL([SPName],''),ISNULL([Desc],''),ISNULL([SPParameters],'') FROM [Script]
                                        Where Entity_Key = @Entity_Key and Status = 0 ORDER BY Entity_Key,Type,Script_Key;";
                                            var rdScript = mt.ExecuteReader();
                                            while (rdScript.Read())
                                            {
                                                sObjLstNam += string.Format("{0}{1}", tmp_ObjLstSep, rdScript.GetValue(2).ToString().Replace(";", "&#59"));
                                                // The script key is Type followed by Script_Key, so
                                                // Type 3 and key 42 give "342". Its first character
                                                // later selects the switch case for the step.
                                                sObjLstTyp += string.Format("{0}{1}{2}", tmp_ObjLstSep, rdScript.GetValue(1), rdScript.GetValue(0));
                                                sObjLstStp += string.Format("{0}{1}", tmp_ObjLstSep, rdScript.GetValue(1));
                                                // SPParameters is escaped the same way as the names,
                                                // so a ";" inside a parameter does not add a list
                                                // element.
                                                sObjLstPrm += string.Format("{0}{1}", tmp_ObjLstSep, rdScript.GetValue(5).ToString().Replace(";", "&#59"));
                                                // Scripts start unselected; only a matching JobStep
                                                // row or AllTables = "1" selects them.
                                                sObjLstSet += tmp_ObjLstSep + "0";
                                                sObjLstSei += string.Format("{0}{1}", tmp_ObjLstSep, iCnt);
                                                iCnt++;
                                                if (string.IsNullOrEmpty(tmp_ObjLstSep))
                                                {
                                                    tmp_ObjLstSep = ";";
                                                }
                                            }

                                            rdScript.Close();
                                        }
                                        catch (Exception ex)
                                        {
                                            // The nested catches (9185.1 to 9185.3) return at once
                                            // without retrying, and their codes show which stage
                                            // failed. Only exceptions from the Job query or its
                                            // reading reach the retry catch below.
                                            DSUtilLog("[DS ERROR : Job 9185.1] Job not found or inactive at the moment.", GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, true, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                                            return false;
                                        }
                                        #endregion
                                    }
                                    catch (Exception ex)
                                    {
                                        DSUtilLog("[DS ERROR : Job 9185.2] Job not found or inactive at the moment.", GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, true, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                                        return false;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    DSUtilLog("[DS ERROR : Job 9185.3] Job not found or inactive at the moment.", GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, true, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                                    return false;
                                }
                                // Leaves the retry loop once the lists are fully built.
                                break;
                            }
                            catch (Exception ex)
                            {
                                // Worked trace: the first and second failures sleep 700 ms and
                                // retry; the third sets nCnt to 3, which fails the check, so
                                // 9185.4 is logged after a final 700 ms sleep.
                                nCnt++;
                                Thread.Sleep(700);
                                if (nCnt < 3)
                                {
                                    continue;
                                }

                                DSUtilLog("[DS ERROR : Job 9185.4] Job not found or inactive at the moment.", GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, true, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                                return false;
                            }
                        }

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        DSUtilLog("   [DS ERROR : 0400M ] - " + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, true, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                DSUtilLog("[DS ERROR : Job 9185] Job not found or inactive at the moment.", GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, true, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                return false;
            }

            // Splitting turns each accumulator into one list; because ";" inside names and
            // parameters was escaped, all six lists have the same length. An empty accumulator
            // splits into a single empty element.
            List<string> ary_sStIaOut = sObjLstNam.Split(';').ToList();
            List<string> lary_sStOtype = sObjLstTyp.Split(';').ToList();
            List<string> lary_sStIdSel = sObjLstStp.Split(';').ToList();
            List<string> lary_sStOparm = sObjLstPrm.Split(';').ToList();
            List<string> ary_sStIdOut = sObjLstSei.Split(';').ToList();
            List<string> ary_sStIdSet = sObjLstSet.Split(';').ToList();

            try
            {
                using (SqlConnection DBRead = new SqlConnection(sMetaDataSystem_StringConnect))
                {
                    #region Sort tasks for near-optimal order of execution.

                    // A failed Open is only logged here. The ExecuteReader call below then throws
                    // on the closed connection, and the outer catch logs 9270 and returns false.
                    try
                    {
                        DBRead.Open();
                    }
                    catch (Exception ex)
                    {
                        DSUtilLog("   [DS ERROR : 0400M ] - " + ex.Message, GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                    }
                    var dad = new SqlCommand("", DBRead);
                    dad.CommandTimeout = 0;
                    dad.CommandText =
                        @"
                                SELECT [Job_Key],[Statement_ID] ,[Script_Key] ,[LineID] ,[Type] FROM [JobStep] 
                                       Where JobStep.Entity_Key = @Entity_Key and JobStep.Job_Key = @Job_Key and 
                                             JobStep.Status = 0 and [Enabled] = 1 Order by [Entity_Key],[Job_Key],[LineID],[Type],[Statement_ID],[Script_Key]";
                    dad.Parameters.AddWithValue("@Entity_Key", (object)vEntity_Key ?? string.Empty);
                    dad.Parameters.AddWithValue("@Job_Key", Job_Job_Key);
                    var rdr = dad.ExecuteReader();
                    int aray = 0;
                    // "-1" marks an entry that no JobStep row has claimed yet, and "0" marks it
                    // unselected; these two markers drive the passes below.
                    for (int aray_z = 0; aray_z < ary_sStIdOut.Count; aray_z++)
                    {
                        ary_sStIdOut[aray_z] = "-1";
                        ary_sStIdSet[aray_z] = "0";
                    }

                    while (rdr.Read())
                    {
                        // Type 1 rows match statements by Statement_ID, and other rows match
                        // scripts by Script_Key. A row with Type 1 and Statement_ID 17 looks up
                        // "117", and Type 3 with Script_Key 42 looks up "342". A key not in the
                        // list gives -1 and the row is ignored.
                        if (rdr.GetValue(4).ToString().Trim() == "1")
                        {
                            aray = lary_sStOtype.IndexOf(rdr.GetValue(4).ToString().Trim() + rdr.GetValue(1).ToString().Trim());
                        }
                        else
                        {
                            aray = lary_sStOtype.IndexOf(rdr.GetValue(4).ToString().Trim() + rdr.GetValue(2).ToString().Trim());
                        }
                        if (AllTables == "1" && aray >= 0)
                        {
                            ary_sStIdSet[aray] = "1";
                        }

                        if (aray >= 0)
                        {
                            ary_sStIdSet[aray] = "1";
                            // Rows arrive ordered by LineID, so when several rows hit the same
                            // entry, the last one read (the highest LineID) sets its order.
                            if (ary_sStIdOut[aray] != rdr.GetValue(3).ToString().Trim())
                            {
                                ary_sStIdOut[aray] = rdr.GetValue(3).ToString().Trim();
                            }
                        }
                    }

                    rdr.Close();
                    // Entries no JobStep row claimed take their list index as their order and are
                    // selected only if AllTables is "1". For example, the fifth entry gets order
                    // "4" and sorts numerically among the LineIDs.
                    for (int aray_z = 0; aray_z < ary_sStIdOut.Count; aray_z++)
                    {
                        if (ary_sStIdOut[aray_z] == "-1")
                        {
                            ary_sStIdOut[aray_z] = aray_z.ToString();
                            ary_sStIdSet[aray_z] = AllTables;
                        }
                    }

                    // Walking backwards lets RemoveAt drop entry i from all six lists without
                    // shifting the indexes still to be visited. The Join/Split round-trip returns
                    // the same elements, because no element contains ";".
                    for (int i = ary_sStIdOut.Count - 1; i >= 0; i--)
                    {
                        if (ary_sStIdSet[i] != "1")
                        {
                            List<string> ary = new List<string>(lary_sStOtype);
                            ary.RemoveAt(i);
                            lary_sStOtype = string.Join(";", ary).Split(';').ToList();
                            ary = new List<string>(ary_sStIaOut);
                            ary.RemoveAt(i);
                            ary_sStIaOut = string.Join(";", ary).Split(';').ToList();
                            ary = new List<string>(ary_sStIdOut);
                            ary.RemoveAt(i);
                            ary_sStIdOut = string.Join(";", ary).Split(';').ToList();
                            ary = new List<string>(ary_sStIdSet);
                            ary.RemoveAt(i);
                            ary_sStIdSet = string.Join(";", ary).Split(';').ToList();
                            ary = new List<string>(lary_sStOparm);
                            ary.RemoveAt(i);
                            lary_sStOparm = string.Join(";", ary).Split(';').ToList();
                            ary = new List<string>(lary_sStIdSel);
                            ary.RemoveAt(i);
                            lary_sStIdSel = string.Join(";", ary).Split(';').ToList();
                        }
                    }

                    // Bubble sort that repeats passes until one makes no swap. It orders by
                    // numeric order value, and every swap moves the entry in all six lists so they
                    // stay aligned.
                    bool swapped = true;
                    while (swapped)
                    {
                        swapped = false;
                        for (int i = 0; i < ary_sStIdOut.Count - 1; i++)
                        {
                            if (int.Parse(ary_sStIdOut[i]) > int.Parse(ary_sStIdOut[i + 1]))
                            {
                                swapped = true;
                                string temp_sStIaOut = ary_sStIaOut[i + 1];
                                string temp_sStIiFull = ary_sStIdOut[i + 1];
                                string temp2 = lary_sStIdSel[i + 1];
                                string temp_Out_rSet = ary_sStIdSet[i + 1];
                                string temp_Out_rTyp = lary_sStOtype[i + 1];
                                string temp_Out_rPrm = lary_sStOparm[i + 1];
                                ary_sStIaOut[i + 1] = ary_sStIaOut[i];
                                ary_sStIdOut[i + 1] = ary_sStIdOut[i];
                                lary_sStIdSel[i + 1] = lary_sStIdSel[i];
                                ary_sStIdSet[i + 1] = ary_sStIdSet[i];
                                lary_sStOtype[i + 1] = lary_sStOtype[i];
                                lary_sStOparm[i + 1] = lary_sStOparm[i];
                                ary_sStIaOut[i] = temp_sStIaOut;
                                ary_sStIdOut[i] = temp_sStIiFull;
                                lary_sStIdSel[i] = temp2;
                                ary_sStIdSet[i] = temp_Out_rSet;
                                lary_sStOtype[i] = temp_Out_rTyp;
                                lary_sStOparm[i] = temp_Out_rPrm;
                            }
                            else if (int.Parse(ary_sStIdOut[i]) == int.Parse(ary_sStIdOut[i + 1]))
                            {
                                // Ties in the order value are broken by the numeric type key. With
                                // orders 5 and 5 and keys "342" and "117", 342 > 117 swaps them,
                                // so statement 17 runs before script 42.
                                if (int.Parse(lary_sStOtype[i]) > int.Parse(lary_sStOtype[i + 1]))
                                {
                                    swapped = true;
                                    string temp_sStIaOut = ary_sStIaOut[i + 1];
                                    string temp_sStIiFull = ary_sStIdOut[i + 1];
                                    string temp2 = lary_sStIdSel[i + 1];
                                    string temp_Out_rSet = ary_sStIdSet[i + 1];
                                    string temp_Out_rTyp = lary_sStOtype[i + 1];
                                    string temp_Out_rPrm = lary_sStOparm[i + 1];
                                    ary_sStIaOut[i + 1] = ary_sStIaOut[i];
                                    ary_sStIdOut[i + 1] = ary_sStIdOut[i];
                                    lary_sStIdSel[i + 1] = lary_sStIdSel[i];
                                    ary_sStIdSet[i + 1] = ary_sStIdSet[i];
                                    lary_sStOtype[i + 1] = lary_sStOtype[i];
                                    lary_sStOparm[i + 1] = lary_sStOparm[i];
                                    ary_sStIaOut[i] = temp_sStIaOut;
                                    ary_sStIdOut[i] = temp_sStIiFull;
                                    lary_sStIdSel[i] = temp2;
                                    ary_sStIdSet[i] = temp_Out_rSet;
                                    lary_sStOtype[i] = temp_Out_rTyp;
                                    lary_sStOparm[i] = temp_Out_rPrm;
                                }
                            }
                        }
                    }

                    // After sorting, order values become 0..n-1, so from here on only the position
                    // and the count matter, for example for the "3/7" progress text.
                    for (int aray_z = 0; aray_z < ary_sStIdOut.Count; aray_z++)
                    {
                        ary_sStIdOut[aray_z] = aray_z.ToString();
                    }

                    #endregion Sort tasks for near-optimal order of execution.

                    #region Creates a data loading loop

                    DSGetEnvrmMKLogSt();

                    // Falls back to vDataWarehouse_StringConnect when the working warehouse
                    // connection string is empty.
                    if (string.IsNullOrEmpty(sDataWarehouse_StringConnect))
                    {
                        Default.sDataWarehouse_StringConnect = Default.vDataWarehouse_StringConnect;
                    }
                    string display = string.Empty;
                    #region Refresh Object List

                    //Mount List of Objects to be tested
                    DS_Site_SchTskName = _Job_Nam;
                    RefreshJob();
                    #endregion

                    // The refresh-step dictionary is rebuilt from the kept steps, with "&#59"
                    // turned back into ";" in names and parameters.
                    Default.dicRefreshSteps.Clear();
                    for (int counter = 0; counter < lary_sStOtype.Count; counter++)
                    {
                        try
                        {
                            DSRefeshsteps Refreshsteps = new DSRefeshsteps();
                            Refreshsteps.ObjectID = int.Parse(lary_sStOtype[counter]);
                            Refreshsteps.ObjectType = int.Parse(lary_sStIdSel[counter]);
                            Refreshsteps.ObjectName = ary_sStIaOut[counter].Replace("&#59", ";");
                            Refreshsteps.Parameter = lary_sStOparm[counter].Replace("&#59", ";");
                            Refreshsteps.Checkd = (ary_sStIdSet[counter] == "1");
                            Refreshsteps.LoadType = _Metatype;
                            try
                            {
                                // The key is step type followed by type key, so "1" and "117" give
                                // 1117. Duplicate keys and unparsable values are dropped by the
                                // empty catches, so the dictionary can hold fewer entries than the
                                // lists.
                                Default.dicRefreshSteps.Add(int.Parse(lary_sStIdSel[counter] + lary_sStOtype[counter]), Refreshsteps);
                            }
                            catch { }
                        }
                        catch
                        {
                        }
                    }

                    for (int i = 0; i < ary_sStIdOut.Count; i++)
                    {
                        double percentage = 0;
                        // The bar runs slightly ahead while a step is working. With 5 steps and i
                        // = 0, 0.8 / 5 * 100 = 16, shown next to "1/5"; after the step, the value
                        // is recomputed as 20.
                        percentage = Convert.ToDouble(i + 0.8) / ary_sStIdOut.Count * 100;
                        Default.DSTskDispStep = (1 + i).ToString() + "/" + ary_sStIdOut.Count.ToString();
                        // The number is padded with four spaces, cut to five characters and
                        // trimmed. For example, 26.666… becomes "26.66%" and 16 becomes "16%".
                        Default.DSTskDispPerc = (percentage.ToString() + "    ").Substring(0, 5).Trim() + "%";
                        DSTskTitleSup = _Job_Nam;
                        DSTskTitleInf = string.Empty;
                        DSinfo_BASCNT = string.Empty;
                        ComandResult = string.Empty;
                        // Resetting this flag per step lets the column-length fallback in the
                        // retry loop fire at most once per step.
                        bDSLoadForceVMaxAll = false;
                        try
                        {
                            // Cancellation seen before a step returns false at once, which skips
                            // ReleaseAccess_Job and the final resets.
                            cancelToken.Token.ThrowIfCancellationRequested();
                        }
                        catch
                        { return false; }
                        // ObjectId is the whole numeric key and ObjectType is its first digit; for
                        // "117" that gives 117 and 1.
                        DSVariableArea.ObjectId = int.Parse(lary_sStOtype[i]);
                        DSVariableArea.ObjectType = int.Parse(lary_sStOtype[i].Substring(0, 1));

                        if (ary_sStIdSet[i] == "1")
                        {
                            // The key's first digit picks the handler: 1 statement, 2 Tableau
                            // extract, 3 script, 4 command line, 5 download to CSV. Any other
                            // digit runs nothing and leaves no display line.
                            switch (int.Parse(lary_sStOtype[i].Substring(0, 1)))
                            {
                                case 1:
                                    {
                                        // The statement ID is the key without its first digit, so
                                        // "117" gives 17. A missing ID throws
                                        // KeyNotFoundException, which ends the job through the
                                        // 9270 catch.
                                        DSStatement Statement = Default.dicStatement[int.Parse(lary_sStOtype[i].Substring(1))];
                                        // When the data source has no connection string yet, it is
                                        // built with MountStringConnection first.
                                        if (string.IsNullOrEmpty(Default.dicDataSource[Statement.vStatement_DataSource_Key].vDataSource_StringConnection))
                                        {
                                            DSDatasource DataSource = Default.dicDataSource[Statement.vStatement_DataSource_Key];
                                            DataSource.vDataSource_StringConnection = EvveRo.RENBELIX.Model.DSToolkit.MountStringConnection(DataSource);
                                        }
                                        // Any pending EnvrmMKLogSt text is sent to the warehouse
                                        // and then cleared, so it is sent only once.
                                        if (!string.IsNullOrEmpty(EnvrmMKLogSt)) { DataWarehouseNonQuery(EnvrmMKLogSt, 1000, true, true); EnvrmMKLogSt = string.Empty; }
                                        // Paging counters restart for each statement. The page
                                        // size comes from DSCNTODBlocS, the factor from the
                                        // source's vDataSource_ORead, and DSCNTBLOCKFT is their
                                        // product; for example, 1000 and 5 give 5000.
                                        DSCNTODaBloc = 0;
                                        DSCNTODCoutL = 0;
                                        DSCNTODFSkip = false;
                                        DSCNTODBlcPS = DSCNTODBlocS;
                                        DSCNTODBlcFS = Default.dicDataSource[Statement.vStatement_DataSource_Key].vDataSource_ORead;
                                        DSCNTBLOCKFT = DSCNTODBlcFS * DSCNTODBlcPS;

                                        DSTskTitleInf = ary_sStIaOut[i];

                                        ComTablename = string.Empty;
                                        gAppCstWannelist = string.Empty;
                                        // These per-statement work fields are cleared so nothing
                                        // carries over from the previous statement.
                                        Statement.Work_LoadTempStructure = string.Empty;
                                        DSCNTOdatEOF = DSCNTOdatExt = true;
                                        DTBSDateSTARP = string.Empty;
                                        int er = 0;
                                        Default.dicDataSource[Statement.vStatement_DataSource_Key].vDataSource_OdataLoadDSCharOffset = string.Empty;
                                        DSOdt_DTCNT = string.Empty;
                                        DSCNTODFgBlc = DSCNTODBLOCD = false;
                                        Statement.Work_Ctrl_RemapReset = Statement.Work_Ctrl_Remapping = false;
                                        bool retVal = false;
                                        string sSteploaed = "loaded";
                                        bool bStepSkipped = false;
                                        // One pass of this loop covers one page block, and the
                                        // loop continues only when the check at its end asks for
                                        // another block.
                                        while (true)
                                        {
                                            retVal = false;
                                            ComandResult = string.Empty;

                                            #region Check Data Source Availability
                                            // When the source is already marked Unavailable and
                                            // VerifyOutdated returns false, the pass starts with a
                                            // 0404 message in ComandResult.
                                            if (Default.dicDataSource[Statement.vStatement_DataSource_Key].vDataSource_Status == DataSourceStatus.Unavailable && !DSDatasource.VerifyOutdated(Statement.vStatement_DataSource_Key))
                                            {
                                                ComandResult += $"||[DS ERROR: 0404,{DSToolkit.LineNumber(12673)}] " + $"There was an error communicating with the data source({Default.dicDataSource[Statement.vStatement_DataSource_Key].vDataSource_Name}).Check your credentials and try again.If this error persists, contact your data base administrator.";

                                            }
                                            #endregion Check Data Source Availability

                                            // er counts attempts within a pass and is 0 when each
                                            // pass begins, so up to four attempts (i2 = 0..3) run
                                            // per block.
                                            for (int i2 = er; i2 < 4; i2++)
                                            {
                                                er++;
                                                try
                                                {
                                                    cancelToken.Token.ThrowIfCancellationRequested();
                                                }
                                                catch { break; }
                                                string RetryCode = "Retry # " + i2.ToString().Trim();
                                                //next block
                                                if (DSCNTODFgBlc && string.IsNullOrEmpty(ComandResult)) { RetryCode = "Next block of data"; }
                                                if (i2 > 0)
                                                {
                                                    // From the second attempt on, ComandResult still
                                                    // holds the previous attempt's message;
                                                    // "Odata[0200]" in it ends the retries.
                                                    if (ComandResult.Contains("Odata[0200]"))
                                                    {
                                                        break;
                                                    }
                                                    else if (!string.IsNullOrEmpty(ComandResult))
                                                    {
                                                        // The retry log entry holds the step name, the retry
                                                        // label and the message with its line breaks
                                                        // removed, followed by tab-indented lines with
                                                        // DSCNTGetDSStCMD and the target schema, table and
                                                        // temp structure.
                                                        string I = "         " + ary_sStIaOut[i] + "  " + RetryCode + "  \r\n                                       " +
                                                                   ComandResult.Trim().Replace("\r\n", "");
                                                        I += "\r\n" +
                                                             "\t\t\t\t\t\t\t\t\t   " + DSCNTGetDSStCMD + "\r\n" +
                                                             "\t\t\t\t\t\t\t\t\t   " +
                                                             "[" + vDataWarehouse_Out_Schema.ToString().Trim() + "].[" +
                                                             DSinfo_Name_Statement + "] (" + Statement.Work_LoadTempStructure;
                                                        DSUtilLog(I, "_", gAppCnstETLProdNam, 20, true,
                                                            gAppFlagDebugLevel_on);
                                                    }

                                                    DSTskEvCpLine = "         " + RetryCode + " - " + ary_sStIaOut[i];
                                                    // Every attempt after the first waits 3 seconds.
                                                    Thread.Sleep(3000);
                                                    // Failed attempts raise the remap level step by
                                                    // step. At i2 = 1, Work_Ctrl_Remapping is set; at i2
                                                    // = 2, or whenever remapping was already on,
                                                    // Work_Ctrl_RemapReset is set as well.
                                                    if (!string.IsNullOrEmpty(ComandResult))
                                                    {
                                                        if (Statement.Work_Ctrl_Remapping || i2 > 1)
                                                        {
                                                            Statement.Work_Ctrl_RemapReset = true;
                                                        }
                                                        Statement.Work_Ctrl_Remapping = true;
                                                    }
                                                }
                                                else
                                                {
                                                    // The first attempt of each pass starts with both
                                                    // remap flags off.
                                                    Statement.Work_Ctrl_RemapReset = Statement.Work_Ctrl_Remapping = false;
                                                }

                                                // A statement without a column list forces both
                                                // remap flags, even on the first attempt.
                                                if (Statement.vStamentColumnsList.Count == 0)
                                                {
                                                    Statement.Work_Ctrl_RemapReset = Statement.Work_Ctrl_Remapping = true;
                                                }
                                                // Cleared so that after the call ComandResult holds
                                                // only what RefreshTable reported.
                                                ComandResult = string.Empty;
                                                retVal = RefreshTable(int.Parse(lary_sStOtype[i].Substring(1)), ary_sStIaOut[i], _Metatype);
                                                if (!string.IsNullOrEmpty(ComandResult))
                                                {
                                                    // Appending "||" marks the error as final. This
                                                    // happens for any error on the fourth attempt (i2 =
                                                    // 3), and at any attempt when the message contains
                                                    // "Invalid object name".
                                                    if (i2 > 2 &&
                                                        (ComandResult.ToString().Contains("01052")) &&
                                                        !(ComandResult.ToString().Contains("||")))
                                                    {
                                                        ComandResult += "||";
                                                    }

                                                    if (i2 > 2 || (ComandResult.ToString().Contains("Invalid object name")))
                                                    {
                                                        if (!(ComandResult.ToString().Contains("||")))
                                                        {
                                                            ComandResult += "||";
                                                        }
                                                    }
                                                    // A message containing 0303 or 0404 marks the shared
                                                    // data source Unavailable, even for a final error.
                                                    // Later statements on that source are then labelled
                                                    // as skipped after their retry loop while the status
                                                    // stays so.
                                                    if (Default.dicDataSource[Statement.vStatement_DataSource_Key].vDataSource_Status != DataSourceStatus.Unavailable)
                                                    {
                                                        if ((ComandResult.ToString().Contains("0303")) ||
                                                        (ComandResult.ToString().Contains("0404")))
                                                        {
                                                            Default.dicDataSource[Statement.vStatement_DataSource_Key].vDataSource_Status =
                                                                DataSourceStatus.Unavailable;
                                                        }
                                                    }
                                                    // The marker is removed before the message is
                                                    // logged, and the attempt counts as failed with no
                                                    // further retries.
                                                    if (ComandResult.Contains("||"))
                                                    {
                                                        ComandResult = ComandResult.Replace("||", "");
                                                        retVal = false;
                                                        break;
                                                    }

                                                    // From the third attempt (i2 > 1), a message
                                                    // containing "invalid", "column" and "length"
                                                    // (case-sensitive) turns on bDSLoadForceVMaxAll.
                                                    // i2-- gives one uncounted extra attempt: for
                                                    // example, a failure at i2 = 2 runs i2 = 2 again
                                                    // with the flag set. Clearing the message means that
                                                    // extra attempt is not logged and does not raise the
                                                    // remap level.
                                                    if ((!bDSLoadForceVMaxAll) && i2 > 1 && (ComandResult.ToString().Contains("invalid") && ComandResult.ToString().Contains("column") && ComandResult.ToString().Contains("length")))
                                                    {
                                                        bDSLoadForceVMaxAll = true;
                                                        i2--;
                                                        ComandResult = string.Empty;
                                                    }
                                                }
                                                // Success ends the retries; after a failure,
                                                // cancellation is checked before the next attempt.
                                                if (retVal)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    try
                                                    {
                                                        cancelToken.Token.ThrowIfCancellationRequested();
                                                    }
                                                    catch { break; }
                                                }
                                            }
                                            DSCNTMkTgSQLCMD = string.Empty;
                                            sSteploaed = "loaded";
                                            // "8235" labels the table as frozen, and an
                                            // Unavailable source labels the step as skipped;
                                            // either one ends paging for this statement. The
                                            // marker is removed, and when the UI is active the
                                            // message is dropped so it is not appended to the log
                                            // line.
                                            if ((ComandResult.ToString().Contains("8235")) || Default.dicDataSource[Statement.vStatement_DataSource_Key].vDataSource_Status == DataSourceStatus.Unavailable)
                                            {
                                                if (ComandResult.ToString().Contains("8235"))
                                                {
                                                    sSteploaed = " Skip, This table is frozen.";
                                                }
                                                else
                                                {
                                                    sSteploaed = " Skip, This data source(" + Default.dicDataSource[Statement.vStatement_DataSource_Key].vDataSource_Name + ") Unavailable.";
                                                }
                                                display = ary_sStIaOut[i] + sSteploaed;
                                                ComandResult = ComandResult.Replace("8235", "");
                                                if (gAppCnstUIActive)
                                                {
                                                    ComandResult = string.Empty;
                                                }
                                                bStepSkipped = true;
                                                break;
                                            }
                                            // The verb for the result line comes from
                                            // DSCNTInfRfrshTp, compared in lowercase, and a later
                                            // check wins over an earlier one. For example, "Append
                                            // Full" ends as "loaded", because the "full" or "*"
                                            // check runs last.
                                            if (DSCNTInfRfrshTp.ToLower().Contains("replace"))
                                            {
                                                sSteploaed = "replaced";
                                            }

                                            if (DSCNTInfRfrshTp.ToLower().Contains("upsert"))
                                            {
                                                sSteploaed = "upserted";
                                            }

                                            if (DSCNTInfRfrshTp.ToLower().Contains("append"))
                                            {
                                                sSteploaed = "appended";
                                            }

                                            if (DSCNTInfRfrshTp.ToLower().Contains("*") || DSCNTInfRfrshTp.ToLower().Contains("full"))
                                            {
                                                sSteploaed = "loaded";
                                            }

                                            // Cancellation between blocks marks the statement as
                                            // skipped, so no result line is produced for it.
                                            try
                                            {
                                                cancelToken.Token.ThrowIfCancellationRequested();
                                            }
                                            catch
                                            { bStepSkipped = true; break; }
                                            // Another block is fetched only while paging is on
                                            // (DSCNTODFgBlc), DSCNTODCoutB equals the page size
                                            // DSCNTODBlcPS (for example, both 1000) and the block
                                            // succeeded. "&" on two bools evaluates both sides and
                                            // gives the same result as "&&".
                                            if (!(((DSCNTODFgBlc) && (DSCNTODBlcPS == DSCNTODCoutB)) & (retVal)))
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                DSCNTODaBloc++;
                                                if (Default.gAppCnstUIActive)
                                                {
                                                    if (!DSCNTODFSkip)
                                                        DSTskTitleInf = ary_sStIaOut[i] + "\r\n" + DSCNTODCoutL.ToString("#,##0") + " rows " + sSteploaed;
                                                }
                                                DSUtilLog("            End of Page Block " + DSCNTODaBloc.ToString() + ", partial total of " + DSCNTODCoutL.ToString("#,##0") + " rows " + sSteploaed, "_", gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on);
                                                // Resetting er gives every new block a fresh budget
                                                // of four attempts.
                                                er = 0;
                                            }
                                        }

                                        // The result line shows the name followed by the formatted
                                        // row count and verb on success, for example "Sales.Orders
                                        // (12,345 rows loaded)", or " - Failure" otherwise.
                                        if (!bStepSkipped)
                                        {
                                            if (DSCNTODCoutL > 0 & retVal && gAppCnstUIActive)
                                            {
                                                display = ary_sStIaOut[i] + "     (" + DSCNTODCoutL.ToString("#,##0") + " rows " + sSteploaed + ")";
                                            }
                                            else
                                            {
                                                display = ary_sStIaOut[i] + ((retVal) ? "     (" + DSCNTODCoutL.ToString("#,##0") + " rows " + sSteploaed + ")" : " - Failure");
                                            }
                                        }
                                        break;
                                    }
                                // Non-statement steps call their handler once, without retry or
                                // paging, and their outcome is appended to display.
                                case 2:
                                    if (RefreshTableau(ary_sStIaOut[i].Replace("&#59", ";"), lary_sStOparm[i].Replace("&#59", ";")))
                                    {
                                        display = display + "Tableau Extract: " + ary_sStIaOut[i] + " - OK";
                                    }
                                    else
                                    {
                                        display = display + "Tableau Extract: " + ary_sStIaOut[i] + " - Failure";
                                    }
                                    break;
                                case 3:
                                    if (RefreshScript(ary_sStIaOut[i].Replace("&#59", ";")))
                                    {
                                        display = display + "Script Refresh: " + ary_sStIaOut[i] + " - OK";
                                    }
                                    else
                                    {
                                        display = display + "Script Refresh: " + ary_sStIaOut[i] + " - Failure";
                                    }
                                    break;
                                case 4:
                                    if (RefreshCommandLine(ary_sStIaOut[i].Replace("&#59", ";"), lary_sStOparm[i].Replace("&#59", ";")))
                                    {
                                        display = display + "Command Line: " + ary_sStIaOut[i] + " - OK";
                                    }
                                    else
                                    {
                                        display = display + "Command Line: " + ary_sStIaOut[i] + " - Failure";
                                    }
                                    break;

                                case 5:
                                    if (RefreshDownloadCSV(ary_sStIaOut[i].Replace("&#59", ";"), lary_sStOparm[i].Replace("&#59", ";")))
                                    {
                                        display = display + "Download to CSV: " + ary_sStIaOut[i] + " - OK";
                                    }
                                    else
                                    {
                                        display = display + "Download to CSV: " + ary_sStIaOut[i] + " - Failure";
                                    }
                                    break;

                            }
                        }

                        try
                        {
                            // Cancellation after a step clears the progress text and leaves the
                            // loop, so the method still runs ReleaseAccess_Job and returns true.
                            cancelToken.Token.ThrowIfCancellationRequested();
                        }
                        catch
                        { DSTskDispPerc = string.Empty; DSCNTMkTgSQLCMD = string.Empty; break; }
                        // Final progress for the step: with 5 steps, i = 0 gives 20.
                        percentage = Convert.ToDouble(i + 1) / ary_sStIdOut.Count() * 100;
                        Default.DSTskDispPerc = (percentage.ToString() + "    ").Substring(0, 5).Trim() + "%";
                        if (display != "")
                        {
                            // DSTskEvTbLine collects one line per step for the whole job, while
                            // the error message is added only to the logged copy of display.
                            DSTskEvTbLine = DSTskEvTbLine + "\r\n " + display;
                            if (ComandResult != "") display += "\r\n" + "                             " + ComandResult;
                            // Inserts ten spaces before "(" plus the current row count to indent
                            // the count in the log; text without that exact count is logged
                            // unchanged.
                            DSUtilLog(display.Replace("(" + DSCNTODCoutL.ToString("#,##0"), "          (" + DSCNTODCoutL.ToString("#,##0")), "_", gAppCnstETLProdNam, 1, true);
                            display = string.Empty;
                        }
                        // A full garbage collection is forced after each step.
                        GC.Collect();

                        // When gAppCnstFailIPv4Metadata is set, the remaining steps are not run,
                        // and the method still releases access and returns true.
                        if (Default.gAppCnstFailIPv4Metadata)
                        {
                            break;
                        }
                    }

                    #endregion Creates a data loading loop
                }
            }
            catch (Exception ex)
            {
                // Clears the progress text; ExceptionLineInfo adds the source line number to the
                // 9270 message.
                DSTskDispPerc = " ";
                DSUtilLog("[DS ERROR : Job 9270] - " + ex.Message + ExceptionLineInfo(ex),
                    GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on, gAppCnstCLActive, true);
                return false;
            }

            #region DS_Cl_

            // This is reached only when the step loop finishes or breaks; every return false above
            // skips it.
            ReleaseAccess_Job();
            #endregion

            DSTskDispPerc = " ";
            UserUIRefreshOn = false;
            return true;
        }


        private static string ExceptionLineInfo(Exception ex)
        {
            string s = ex.ToString();
            int start = s.IndexOf("line");
            if (start < 0) return string.Empty;
            s = s.Substring(start);
            int end = s.IndexOf("\r\n");
            return (end < 0 ? s : s.Substring(0, end)).Replace("line ", "");
        }

        /// <summary>
        /// Enables the Table list to be inquired and related resources to be turned on
        /// and off as required
        /// </summary>
        public static void AsyncUICntrlEnableTableItems_Clock()
        {
            // Each call attaches the handler again, so after two calls every 5-second tick runs
            // AsyncUICntrlEnableTableItems_OnTimedEvent twice.
            AsyncUICntrlEnableTableItems.Interval = 5000; //5 seconds 
            AsyncUICntrlEnableTableItems.Enabled = true;
            AsyncUICntrlEnableTableItems.Elapsed += AsyncUICntrlEnableTableItems_OnTimedEvent;
            AsyncUICntrlEnableTableItems.Start();
        }

    }
}
