/*
 * Moves one statement's settings between the statement dictionary and the editor controls, and
 * supports the tree views and column lists around it. TransferMemo2UI reads dicStatement[stmId]
 * and its data source into the name, SQL, schema label, PK, filter-column combo, load-constant
 * combo and load-type radio buttons. TransferUI2Memo writes those controls back and, when the
 * statement was modified and parsing is on, rebuilds the column lists and mappings. The two
 * methods share sUICTUpsert, sUICTReplace, LlControl and bFreeze as the editor's copies of the
 * filter lists, the load type and the freeze flag. Combo refills are wrapped in the
 * DisableCOptionSelectedIndexChangedRun and EnableCOptionSelectedIndexChangedRun pair. The other
 * helpers clear trees, show tooltips for disabled buttons, convert JSON to a DataTable and turn
 * stored column strings into SourceTargetNew lists, recording each column's type in
 * editedTypeColumns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX.VariableArea;
using Timer = System.Windows.Forms.Timer;
using static EvveRo.Default;

namespace EvveRo
{
    /// <summary>
    ///     Description of DSInterfaceCode.
    /// </summary>
    public partial class DSMain
    {
        /// <summary>
        /// Fills the editor from dicStatement[stmId] and also normalises the stored statement along
        /// the way. Blank filter lists become empty strings, a missing active filter column is
        /// seeded from the replace or upsert list, and a constant equal to gAppCstSMaxcommandSQL is
        /// replaced with the text that MaxFunctionUpdatedate builds. Any exception is logged with
        /// code 4680 and leaves the controls partly filled. This includes a missing statement or
        /// data-source key and a non-numeric load type.
        /// </summary>
        private void TransferMemo2UI(int stmId)
        {
            try
            {
                var statement = dicStatement[stmId];
                DSVariableArea.ObjectId = stmId;
                DSVariableArea.ObjectType = (int) MetadataType01.Statement;
                tQname.Text = dicStatement[stmId].vStatement_Name_Statement;
                TQuery.Clear();
                TQuery.Text = dicStatement[stmId].vStatement_SQLStatement;

                var schemaName = string.Empty;

                var dsPosition = dicStatement[stmId].vStatement_DataSource_Key;

                // The schema is looked up only when the multi-tenant value's text contains the
                // character 0, so a value such as 10 also qualifies. Otherwise the schema stays
                // empty and the label shows no schema part.
                if (vDataWarehouse_MultiTenant.ToString().Contains("0"))
                    schemaName = WhatismySchemaName(dicDataSource[dsPosition].vDataSource_Schema);

                // The label prefix has two parts: the data source name plus " - ", added only when
                // more than one data source exists, and then "schema." when a schema was found.
                // For example, with two sources, source name Sales and schema dbo, a statement
                // named Orders is shown as (Sales - dbo.Orders).
                schemaName = (dicDataSource.Count > 1
                                 ? dicDataSource[dsPosition].vDataSource_Name.Trim() + " - "
                                 : "") +
                             (!string.IsNullOrEmpty(schemaName) ? schemaName + "." : "");
                lSchemaname.Text = "(" + schemaName + dicStatement[stmId].vStatement_Name_Statement + ")";

                // Clears the editor's filter copies, the PK box and the constant text before they
                // are reloaded. SetPksList then refills tPK from the stored PK columns.
                DisableCOptionSelectedIndexChangedRun();
                sUICTUpsert = sUICTReplace = tPK.Text = cOptionValue.Text = string.Empty;
                cUpdatedate.SelectedIndex = -1;
                SetPksList(stmId);

                if (string.IsNullOrEmpty(statement.vStatement_UpsertFilterColumns))
                    statement.vStatement_UpsertFilterColumns = string.Empty;

                if (string.IsNullOrEmpty(statement.vStatement_ReplaceFilterColumns))
                    statement.vStatement_ReplaceFilterColumns = string.Empty;

                sUICTUpsert = statement.vStatement_UpsertFilterColumns;
                sUICTReplace = statement.vStatement_ReplaceFilterColumns;

                // A constant stored as the raw max-command template is replaced by the template
                // filled with the filter column currently shown. If cUpdatedate has no text at
                // this point, the constant becomes an empty string.
                if (dicStatement[stmId].vStatement_LoadConstant.Trim() ==
                    gAppCstSMaxcommandSQL.Trim())
                    dicStatement[stmId].vStatement_LoadConstant = MaxFunctionUpdatedate();

                // The replace list is tried first. The upsert check below runs only if the active
                // column is still empty, so when both lists are set the replace list wins and
                // sUICTReplace takes its value.
                if (string.IsNullOrEmpty(dicStatement[stmId].vStatement_ActiveFilterColumns)
                    && !string.IsNullOrEmpty(dicStatement[stmId].vStatement_ReplaceFilterColumns))
                    sUICTReplace = dicStatement[stmId].vStatement_ActiveFilterColumns =
                        dicStatement[stmId].vStatement_ReplaceFilterColumns;

                if (string.IsNullOrEmpty(dicStatement[stmId].vStatement_ActiveFilterColumns)
                    && !string.IsNullOrEmpty(dicStatement[stmId].vStatement_UpsertFilterColumns))
                    sUICTUpsert = dicStatement[stmId].vStatement_ActiveFilterColumns =
                        dicStatement[stmId].vStatement_UpsertFilterColumns;

                // Once an active filter column is known, whichever of the upsert and replace lists
                // is still empty inherits it. This happens in both the stored statement and the
                // editor copies.
                if (!string.IsNullOrEmpty(dicStatement[stmId].vStatement_ActiveFilterColumns))
                {
                    if (string.IsNullOrEmpty(sUICTUpsert))
                        sUICTUpsert = dicStatement[stmId].vStatement_UpsertFilterColumns =
                            dicStatement[stmId].vStatement_ActiveFilterColumns;

                    if (string.IsNullOrEmpty(sUICTReplace))
                        sUICTReplace = dicStatement[stmId].vStatement_ReplaceFilterColumns =
                            dicStatement[stmId].vStatement_ActiveFilterColumns;
                }

                if (string.IsNullOrEmpty(sUICTUpsert))
                    sUICTUpsert = string.Empty;

                if (string.IsNullOrEmpty(sUICTReplace))
                    sUICTReplace = string.Empty;

                // LlControl is set from this statement only further down, so this check uses the
                // value it held before the call.
                PKRequired.Visible = LlControl == (int) LoadType.Upsert && string.IsNullOrEmpty(tPK.Text);

                // The combo rebuild runs only when the statement has an active filter column that
                // differs from the text currently in the filter-column combo.
                if (!string.IsNullOrEmpty(dicStatement[stmId].vStatement_ActiveFilterColumns) &&
                    cUpdatedate.Text != dicStatement[stmId].vStatement_ActiveFilterColumns)
                {
                    // Validates the control columns against the light form of the SQL. When no
                    // light form is stored, one is built with Light_Statement.
                    ValidCtrColumnLst(statement, string.IsNullOrEmpty(statement.vStatement_SQLStatement_Light)
                        ? RENBELIXMapping.Light_Statement(statement.vStatement_SQLStatement)
                        : statement.vStatement_SQLStatement_Light);

                    // For replace and upsert loads, logs the active, replace and upsert lists at
                    // debug level. A load type of 3 is labelled Upsert and any other value
                    // Replace.
                    if (int.Parse(dicStatement[stmId].vStatement_LoadType) == (int) LoadType.Replace ||
                        int.Parse(dicStatement[stmId].vStatement_LoadType) == (int) LoadType.Upsert)
                        DSUtilLog(
                            "   " + dicStatement[stmId].vStatement_Name_Statement +
                            ", Transfer Memo2UI  Load Control with (Ative," +
                            (int.Parse(dicStatement[stmId].vStatement_LoadType) == 3 ? "Upsert" : "Replace") +
                            " ->'" +
                            dicStatement[stmId].vStatement_ActiveFilterColumns + "'/ Replace ->'" +
                            dicStatement[stmId].vStatement_ReplaceFilterColumns + "'/Upsert ->'" +
                            dicStatement[stmId].vStatement_UpsertFilterColumns + ")'", "_",
                            gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on, false, false);

                    // Both combos are emptied before refilling. LoadUpdatedate_SelectedIndex
                    // supplies the filter-column items, and UpdatedateSelected then selects the
                    // active column.
                    cOptionValue.Items.Clear();
                    cOptionValue.SelectedIndex = -1;
                    cOptionValue.Text             = string.Empty;
                    ClearUpdatedate_SelectedIndex();

                    if (!string.IsNullOrEmpty(dicStatement[stmId].vStatement_ActiveFilterColumns))
                    {
                        LoadUpdatedate_SelectedIndex(stmId);
                        UpdatedateSelected(stmId, dicStatement[stmId].vStatement_ActiveFilterColumns);
                    }

                    DisableCOptionSelectedIndexChangedRun();

                    // The stored constant is added and selected. When it was blank it is not
                    // added, so IndexOf returns -1 and the selection is cleared.
                    if (!string.IsNullOrEmpty(dicStatement[stmId].vStatement_LoadConstant.Trim()))
                        cOptionValue.Items.Add(dicStatement[stmId].vStatement_LoadConstant.Trim());

                    cOptionValue.SelectedIndex =
                        cOptionValue.Items.IndexOf(dicStatement[stmId].vStatement_LoadConstant.Trim());

                    // MaxFunctionUpdatedate now reflects the filter column just selected. Its
                    // expression is added only if not already present, then the list is sorted and
                    // the entry matching the current text is reselected.
                    var maxFunctionUpdateDate = MaxFunctionUpdatedate();

                    if (!string.IsNullOrEmpty(dicStatement[stmId].vStatement_ActiveFilterColumns))
                    {
                        if (cOptionValue.Items.IndexOf(maxFunctionUpdateDate) < 0)
                            cOptionValue.Items.Add(maxFunctionUpdateDate);

                        cOptionValue.Sorted = true;
                        cOptionValue.SelectedIndex =
                            cOptionValue.Items.IndexOf(cOptionValue.Text);
                    }
                }

                // The stored load type must parse as an integer. Otherwise int.Parse throws and
                // control goes to the catch, after the combos have already been rebuilt.
                LlControl = int.Parse(dicStatement[stmId].vStatement_LoadType);
                LastSelectedID = dicStatement[stmId].vStatement_ID;

                // All four radio buttons are enabled and unchecked so that the switch below leaves
                // exactly one of them checked.
                rLTRPC.Enabled = rLTRWC.Enabled = rLTUPD.Enabled = rLTAPP.Enabled = true; 
                rLTRPC.Checked = rLTRWC.Checked = rLTUPD.Checked = rLTAPP.Checked = false; 

                // This is a second substitution: once a filter column is shown, a constant that is
                // blank or still the raw template becomes the generated max expression. It is
                // added to the combo if missing before the combo text is set.
                if (!string.IsNullOrEmpty(cUpdatedate.Text))
                    if (dicStatement[stmId].vStatement_LoadConstant.Trim() ==
                        gAppCstSMaxcommandSQL.Trim() ||
                        string.IsNullOrEmpty(dicStatement[stmId].vStatement_LoadConstant.Trim()))
                        dicStatement[stmId].vStatement_LoadConstant = MaxFunctionUpdatedate();

                if (!string.IsNullOrEmpty(dicStatement[stmId].vStatement_LoadConstant) &&
                    !cOptionValue.Items.Contains(dicStatement[stmId].vStatement_LoadConstant))
                    cOptionValue.Items.Add(dicStatement[stmId].vStatement_LoadConstant);

                cOptionValue.Text = dicStatement[stmId].vStatement_LoadConstant.Trim();

                // Load type 2 checks rLTRWC. Type 3 checks rLTUPD and shows the PK edit control,
                // and type 4 checks rLTAPP. Any other value, including 0 or 1, checks rLTRPC.
                switch (LlControl)
                {
                    case 2:

                        rLTRWC.Checked = true;
                        break;

                    case 3:

                        rLTUPD.Checked = true;
                        tEditPK.Visible = true;
                        break;

                    case 4:

                        rLTAPP.Checked = true;
                        break;

                    default:

                        rLTRPC.Checked = true;
                        break;
                }

                // These last steps run only if every earlier step succeeded: the freeze flag, the
                // re-enabled selection handling and the cleared notification.
                bFreeze = dicStatement[stmId].Work_Ctrl_isFreeze == 1;
                EnableCOptionSelectedIndexChangedRun();
                lNotification.Text = string.Empty;
            }
            catch (Exception Ex)
            {
                DSUtilLog(
                    "[DS ERROR: ERL 4680] - Memo2UI - " + Ex.Message,
                    GetExceptionInformation(Ex).ToString(), gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on,
                    false, true);
            }
        }

        private string MaxFunctionUpdatedate() =>
            !string.IsNullOrEmpty(cUpdatedate.Text)
                ? gAppCstSMaxcommandSQL.Replace("<@CTLS_LSDT@>", DSUnBracket(cUpdatedate.Text))
                : "";

        /// <summary>
        /// Writes the editor back into dicStatement[stmID]: the SQL and its light form, name, PK
        /// columns, active filter, load type, constant and freeze flag. It then sets each column's
        /// filter position, value and operator. When IsParse is on and StatementModify is 1, the
        /// columns and control columns are rebuilt, and InvokeMappingFromStm remaps the statement
        /// against its data source. Structural changes are applied last, and exceptions are logged
        /// with code 4630.
        /// </summary>
        private void TransferUI2Memo(int stmID)
        {
            try
            {
                var isRemapReset = false;
                var statement = dicStatement[stmID];
                var datasource = dicDataSource[statement.vStatement_DataSource_Key];
                statement.Work_Ctrl_RemapReset = isRemapReset;

                if (StatementModify == 1) isRemapReset              = true;
                statement.vStatement_SQLStatement                   = TQuery.Text;
                // One light form of the SQL just read from TQuery is shared by the load statement,
                // the temporary statement and the stored light copy, so all three match.
                statement.Work_LoadStatement                        = statement.Work_StatementTemp = statement.vStatement_SQLStatement_Light =
                    RENBELIXMapping.Light_Statement(statement.vStatement_SQLStatement);
                statement.Work_UI_IsEditing                         = true;
                // For a modified statement, the control columns are cleared and, with parsing on,
                // rebuilt from the light SQL. The control-column string is then taken from the
                // column list, and mapping columns are created.
                if (isRemapReset)
                {
                    statement.Work_CtrlColumnSList    = string.Empty;
                    RENBELIXMapping.ClearCtrlColumn(statement);

                    if (IsParse && string.IsNullOrEmpty(statement.Work_CtrlColumnSList))
                        RENBELIXMapping.BuildColumnList(statement.vStatement_SQLStatement_Light, statement);

                    if (statement != null && statement.vStamentColumnsList.Count > 0)
                    {
                        statement.Work_CtrlColumnSList =
                            RENBELIXMapping.GetColumnList_byStatement(statement.vStatement_SQLStatement_Light, statement);

                        if (IsParse) RENBELIXMapping.CreateMappingColumns(ref statement);
                    }
                }

                if (IsParse && StatementModify == 1)
                {
                    statement.Work_Ctrl_RemapReset = isRemapReset = true;
                    ValidCtrColumnLst(statement, statement.vStatement_SQLStatement_Light);
                }

                // An empty control-column string is filled whether or not parsing is on, so the
                // Ctrl_Exist checks in the loop below always have a list to search.
                if (string.IsNullOrEmpty(statement.Work_CtrlColumnSList))
                    statement.Work_CtrlColumnSList = RENBELIXMapping.GetColumnList_byStatement(
                        statement.vStatement_SQLStatement_Light, statement);

                if (IsParse)
                {
                    
                    ValidCtrColumnLst(statement,
                        RENBELIXMapping.Light_Statement(statement.vStatement_SQLStatement_Light));
                    
                    // Control columns are rebuilt and polished only when Work_Ctrl_ColumnReset is
                    // set on the statement.
                    if (statement.Work_Ctrl_ColumnReset)
                    {
                        RENBELIXMapping.BuildCtrlColumn(statement);
                        RENBELIXMapping.PolishingCtrlColumn(statement);
                    }
                }

               

                statement.vStatement_Name_Statement = tQname.Text;
                statement.vStatement_LoadPKColumns  = tPK.Text;
                statement.vStatement_ActiveFilterColumns =
                    cUpdatedate.Text;
                statement.vStatement_LoadType            = LlControl.ToString();
                statement.vStatement_LoadConstant        = cOptionValue.Text.Trim();
                statement.Work_Ctrl_isFreeze             = bFreeze ? 1 : 0;
                statement.vStatement_ActiveFilterColumns =
                    cUpdatedate.Text;
                // The editor's filter copies are stored first. The list matching the chosen load
                // type is then overwritten by the active column, so the other list keeps its
                // earlier value.
                statement.vStatement_UpsertFilterColumns = sUICTUpsert;
                statement.vStatement_ReplaceFilterColumns = sUICTReplace;

                if (LlControl == (int) LoadType.Replace)
                    statement.vStatement_ReplaceFilterColumns =
                        statement.vStatement_ActiveFilterColumns;

                if (LlControl == (int) LoadType.Upsert)
                    statement.vStatement_UpsertFilterColumns = statement.vStatement_ActiveFilterColumns;

                if (string.IsNullOrEmpty(statement.vStatement_ActiveFilterColumns))
                    statement.vStatement_ActiveFilterColumns = string.Empty;

                if (string.IsNullOrEmpty(statement.vStatement_ReplaceFilterColumns))
                    statement.vStatement_ReplaceFilterColumns = string.Empty;

                if (string.IsNullOrEmpty(statement.vStatement_UpsertFilterColumns))
                    statement.vStatement_UpsertFilterColumns = string.Empty;

                DSinfo_LoadConstant = cOptionValue.Text.Trim();
                var w = string.Empty;

                var schema = WhatismySchemaName(datasource.vDataSource_Schema);
                schema = string.IsNullOrEmpty(schema) ? "" : "[" + schema.Trim() + "].";
                var statementName = DSUnBracket(statement.vStatement_Name_Statement);
                pLTControls.Enabled     = pLtype.Enabled =  true;
                
                // The active filter text is uppercased once. Each column is compared by its
                // bracketed, uppercased and trimmed source name.
                var activeFilterColumns = DSSplitColumnCommaWithBracket(statement.vStatement_ActiveFilterColumns.ToUpper());
                foreach (var stmColumn in statement.vStamentColumnsList.ToList())
                {
                    // A column missing from the replace or upsert list has that filter position
                    // reset to 0, while listed columns keep their stored position. Filter value
                    // and operator are cleared on every column before the active one is set.
                    if (!DSSplitColumnCommaWithBracket(dicStatement[stmID].vStatement_ReplaceFilterColumns.ToUpper())
                        .Contains(DSBracket(stmColumn.SourceColumnName.ToUpper().Trim())))
                        stmColumn.Load_ReplaceFilter = 0;

                    if (!DSSplitColumnCommaWithBracket(dicStatement[stmID].vStatement_UpsertFilterColumns.ToUpper())
                        .Contains(DSBracket(stmColumn.SourceColumnName.ToUpper().Trim())))
                        stmColumn.Load_UpsertFilter = 0;

                    stmColumn.Load_FilterValue = string.Empty;
                    stmColumn.Load_FilterOperator = string.Empty;

                    // The match is case-insensitive and ignores brackets. The position is one plus
                    // the number of commas before the first occurrence of the column's bracketed
                    // name in the active list. For example, in [A],[B] the text before [B]'s
                    // opening bracket holds one comma, so column B gets position 2. That column's
                    // value becomes the trimmed constant and its operator >=.
                    if (!string.IsNullOrEmpty(cUpdatedate.Text) &&
                        DSLowerUnBracket(stmColumn.SourceColumnName) ==
                        DSLowerUnBracket(cUpdatedate.Text))
                    {
                        w = activeFilterColumns.Substring(0,
                            activeFilterColumns.IndexOf(
                                DSBracket(stmColumn.SourceColumnName.ToUpper().Trim())) + 1);
                        var position = DSCharOccur(w, ',') + 1;

                        if (LlControl == (int)LoadType.Replace)
                            stmColumn.Load_ReplaceFilter = position;

                        if (LlControl == (int)LoadType.Upsert)
                            stmColumn.Load_UpsertFilter = position;

                        stmColumn.Load_FilterValue = cOptionValue.Text.Trim();
                        stmColumn.Load_FilterOperator = ">=";
                    }

                    // Ctrl_Exist is only ever switched on here, when the bracketed source name
                    // appears in the control-column string. A true value is kept.
                    if (!stmColumn.Ctrl_Exist)
                         stmColumn.Ctrl_Exist = statement.Work_CtrlColumnSList.Contains(DSBracket(stmColumn.SourceColumnName));
                }
                // A full rebuild needs both parsing on and a modified statement. It also requires
                // a remap reset or a statement with no columns. The columns are discarded, rebuilt
                // from the light SQL and mapped against the data source, which
                // InvokeMappingFromStm receives by reference.
                if (isRemapReset || statement != null && statement.vStamentColumnsList.Count == 0)
                {
                    if (IsParse && StatementModify == 1)
                    {
                        statement.vStamentColumnsList.Clear();
                        statement.Work_CtrlColumnSList = string.Empty;
                        RENBELIXMapping.ClearCtrlColumn(statement);
                        RENBELIXMapping.BuildColumnList(statement.vStatement_SQLStatement_Light, statement);

                        DSControlMetaData.InvokeMappingFromStm(ref datasource, ref statement, isRemapReset);
                    }
                }

                if (IsStructuralModification(statement.vStatement_ID)) MakeStructuralModification(statement.vStatement_ID);
            }
            catch (Exception Ex)
            {
                DSUtilLog("[DS ERROR: ERL 4630 ] - " + Ex.Message, GetExceptionInformation(Ex).ToString(),
                    gAppCnstETLProdNam, 0, false, gAppFlagDebugLevel_on, false, false);
            }
        }

        /// <summary>
        /// Keeps the stored name and the name box the same.
        /// </summary>
        private void TransferRename(int iTR, string Name)
        {
            dicStatement[iTR].vStatement_Name_Statement = Name;
            tQname.Text = Name;
        }

        /// <summary>
        /// Refills cUpdatedate with the fields ExtractFieldsFromQuery finds for statement iLUd,
        /// then restores the previously selected text. Both branches extract afresh and overwrite
        /// QlStatement_ExtractFields, so the cache is refreshed on every call. Fields that are
        /// blank after trimming and DSUnBracket are skipped. Nothing is added when IsParse is
        /// false.
        /// </summary>
        private void LoadUpdatedate_SelectedIndex(int iLUd)
        {
            try
            {
                // The selected text is saved first because ClearUpdatedate_SelectedIndex empties
                // the items.
                var ss = cUpdatedate.SelectedText;
                ClearUpdatedate_SelectedIndex();
                DisableCOptionSelectedIndexChangedRun();

                if (IsParse)
                {
                    if (!QlStatement_ExtractFields.ContainsKey(iLUd) ||
                        QlStatement_ExtractFields.ContainsKey(iLUd) && QlStatement_ExtractFields[iLUd] == null)
                    {
                        var ef = ExtractFieldsFromQuery(iLUd);
                        QlStatement_ExtractFields[iLUd] = ef;
                        foreach (var sString in ef)
                            if (!string.IsNullOrEmpty(DSUnBracket(sString.Trim())))
                                cUpdatedate.Items.Add((DSUnBracket(sString.Trim())));
                    }
                    else
                    {
                        var ef = ExtractFieldsFromQuery(iLUd);
                        QlStatement_ExtractFields[iLUd] = ef;
                        foreach (var item in QlStatement_ExtractFields[iLUd])
                            if (!string.IsNullOrEmpty(DSUnBracket(item.Trim())))
                                cUpdatedate.Items.Add(DSUnBracket(item.Trim()));
                    }
                }

                cUpdatedate.DropDownStyle = ComboBoxStyle.DropDownList;
                cUpdatedate.Refresh();

                if (!string.IsNullOrEmpty(ss)) cUpdatedate.SelectedText = ss;
            }
            finally
            {
                // Selection handling is re-enabled even when extraction throws. The exception
                // itself still reaches the caller.
                EnableCOptionSelectedIndexChangedRun();
            }
        }

        /// <summary>
        /// Deselects before clearing the items, with selection handling disabled around both steps.
        /// </summary>
        private void ClearUpdatedate_SelectedIndex()
        {
            DisableCOptionSelectedIndexChangedRun();
            cUpdatedate.SelectedIndex = -1;
            cUpdatedate.Items.Clear();
            EnableCOptionSelectedIndexChangedRun();
        }

        private void RemoveStatementFromQLs(int iRSF)
        {
            dicStatement.Remove(iRSF);
        }

        /// <summary>
        /// Disabled controls raise no mouse events, so the parent's mouse handler finds the child
        /// under the pointer and shows that child's tooltip itself. toolTipBtn.Tag holds the
        /// control whose tip is open. This means the tip is shown once per hover and hidden when
        /// the pointer reaches an enabled control or an empty area.
        /// </summary>
        private void ShowTootTipInDisabledButton(object sender, MouseEventArgs e)
        {
            var control = sender as Control;
            if (control == null) return;

            var hovered = control.GetChildAtPoint(e.Location);
            if (hovered != null && !hovered.Enabled)
            {
                if (hovered.Visible && toolTipBtn.Tag == null)
                {
                    var s = toolTipBtn.GetToolTip(hovered);
                    toolTipBtn.Tag = hovered;
                    // Shows the tip at the control's right edge, 8 pixels below its bottom edge.
                    toolTipBtn.Show(s, hovered, hovered.Width, hovered.Height + 8);
                }
            }
            else
            {
                hovered = toolTipBtn.Tag as Control;
                if (hovered != null)
                {
                    toolTipBtn.Tag = null;
                    toolTipBtn.Hide(hovered);
                }
            }
        }

        /// <summary>
        /// Clears both the source-table and warehouse-table trees. Only the warehouse clear is
        /// wrapped in its selection-run pair.
        /// </summary>
        private void AllClearNodes()
        {
            ClearDSNodes();
            ClearDWNodes();
        }

        private void ClearDSNodes()
        {
            tvwSourceTables.Nodes.Clear();
        }

        private void ClearDWNodes()
        {
            DisableTwDWTablesSelectRun();
            tvwDWTables.Nodes.Clear();
            EnableTwDWTablesSelectRun();
        }

        /// <summary>
        /// Parses a JSON array of objects into a DataTable whose columns are the first object's
        /// keys in sorted order. An object with no keys stops the loop, and a key absent from the
        /// first object makes dr[key] throw. Every failure, including invalid JSON, is swallowed
        /// and the rows added so far are returned. For example, [{"b":1,"a":2}] gives columns a and
        /// b and one row.
        /// </summary>
        public DataTable JsonToDataTable(string json)
        {
            var tb      = new DataTable();
            // The length limit is raised to int.MaxValue because JavaScriptSerializer rejects
            // input longer than its default limit.
            var builder = new JavaScriptSerializer {MaxJsonLength = int.MaxValue};

            try
            {
                var rows = builder.Deserialize<ArrayList>(json);
                if (rows.Count > 0)
                    foreach (Dictionary<string, object> row in rows)
                    {
                        if (row.Keys.Count() == 0) break;

                        if (tb.Columns.Count == 0)
                        {
                            var lst = row.Keys.ToList();
                            lst.Sort();
                            foreach (var key in lst) tb.Columns.Add(key);
                        }

                        var dr = tb.NewRow();
                        foreach (var key in row.Keys) dr[key] = row[key];
                        tb.Rows.Add(dr);
                    }
            }
            catch
            {
                // ignored
            }

            return tb;
        }

        /// <summary>
        /// Builds statement stmId's column list from its stored vStatement_SourceTargetColumns
        /// string. Failures are logged with code 4207, and the entries parsed before the failure
        /// are returned.
        /// </summary>
        private static List<SourceTargetNew> UpdateTreeviewTableColumns(int stmId)
        {
            var lstst = new List<SourceTargetNew>();

            try
            {
                AdjustSourceTargetColumns(stmId, dicStatement[stmId].vStatement_SourceTargetColumns, lstst);
            }
            catch (Exception Ex)
            {
                DSUtilLog(
                    $"DS Error [4207,{DSToolkit.LineNumber()}] An unexpected behavior happened! Contact support@vendor.example for assistance.",
                    GetExceptionInformation(Ex).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on,
                    false, true);
            }

            return lstst;
        }

        /// <summary>
        /// Creates entries only for columns that have a transform expression or are source PKs.
        /// Source name and type are preferred over the target ones, isVMax is always 0, and both PK
        /// flags follow SourcePK. editedTypeColumns is cleared first and then maps stmId_fieldName
        /// to each entry's type. Failures are logged with code 4206 and return the list so far.
        /// </summary>
        private static List<SourceTargetNew> UpdateTreeviewTableColumnsFromStmColumns(
            int stmId, List<DSStatementColumns> stmColumns)
        {
            var lstst = new List<SourceTargetNew>();

            try
            {
                editedTypeColumns.Clear();

                foreach (var col in stmColumns)
                    if (!string.IsNullOrEmpty(col.TransformSQL) || col.SourcePK)
                    {
                        var st = new SourceTargetNew
                        {
                            fieldName  = col.SourceColumnName ?? col.TargetColumnName,
                            columnType = col.SourceType       ?? col.TargetType,
                            xpress     = col.TransformSQL,
                            isPk       = col.SourcePK ? "1" : "0",
                            isVMax     = "0",
                            isPkDw     = col.SourcePK ? "1" : "0"
                        };
                        st.fieldName = DSUnBracket(st.fieldName);
                        editedTypeColumns.Add(DSUnBracket(stmId + "_" + st.fieldName), st.columnType);
                        lstst.Add(st);
                    }
            }
            catch (Exception Ex)
            {
                DSUtilLog(
                    $"DS Error [4206,{DSToolkit.LineNumber()}] An unexpected behavior happened! Contact support@vendor.example for assistance.",
                    GetExceptionInformation(Ex).ToString(), gAppCnstETLProdNam, 1, false, gAppFlagDebugLevel_on,
                    false, true);
            }

            return lstst;
        }

        /// <summary>
        /// Parses fields as ;-separated records, each split on | into name, type, expression, PK,
        /// VMax and warehouse PK, and skips blank records. A five-part record reuses the PK part as
        /// the warehouse PK, so Id|int||1|0 sets both isPk and isPkDw to 1. Records with fewer than
        /// five parts throw, and a null fields throws on Split.
        /// </summary>
        private static void AdjustSourceTargetColumns(int stmId, string fields, List<SourceTargetNew> listST)
        {
            editedTypeColumns.Clear();
            var lines = fields.Split(';');

            foreach (var svalue in lines)
            {
                if (svalue.Trim() == "") continue;

                var line = svalue.Split('|').ToList();
                if (line.Count < 6) line.Add(line[3]);

                var st = new SourceTargetNew
                {
                    fieldName  = DSUnBracket(line[0]),
                    columnType = line[1],
                    xpress     = line[2],
                    isPk       = line[3],
                    isVMax     = line[4],
                    isPkDw     = line[5]
                };

                editedTypeColumns.Add(DSUnBracket(stmId + "_" + st.fieldName), st.columnType);
                listST.Add(st);
            }
        }

        /// <summary>
        /// Shows the stored PK columns after DSUnBracket, with trailing commas removed.
        /// </summary>
        private void SetPksList(int stmId)
        {
            tPK.Text = DSUnBracket(dicStatement[stmId].vStatement_LoadPKColumns).TrimEnd(',');
        }

        /// <summary>
        /// A source counts as connected in either of two cases. Its loaded metadata has at least
        /// one table, or SourceTableForDW has a child-bearing node keyed by its id. Because
        /// &amp;&amp; binds tighter than ||, each pair is checked as one unit.
        /// </summary>
        private bool VerifyDataSourceIsConnected(int dspk)
        {
            return metadataObj.ContainsKey(dspk) && metadataObj[dspk].tables.Count > 0
                   || DSDesign.SourceTableForDW.Nodes.ContainsKey(dspk.ToString())
                   && DSDesign.SourceTableForDW.Nodes[dspk.ToString()].Nodes.Count > 0;
        }

        /// <summary>
        /// Rebuilds a warehouse table node's column children from MountDesignData and expands the
        /// node. The level check reads the tree's selected node, not the parameter. The tree is
        /// sorted and the node reselected with selection handling disabled. Each row's fieldCol,
        /// dwCol, PK and PKTarget values become a DsField, where a PK value above 0 counts as true.
        /// A non-numeric PK value throws and is logged with code 5800.
        /// </summary>
        private void ExpandTableDWfromStatement(TreeNode selectedNode, SortedList<int, string> _keysOrder)
        {
            try
            {
                if (tvwDWTables.SelectedNode.Level != 1)
                    return; // Expanding only when the level is 1, otherwise is expanding forever

                var fields = DSDesign.MountDesignData(int.Parse(selectedNode.Name), _keysOrder);
                // Existing children are removed so that repeated expansion does not duplicate the
                // columns.
                if (selectedNode.GetNodeCount(false) > 0) selectedNode.Nodes.Clear();

                DisableTwDWTablesSelectRun();
                tvwDWTables.TreeViewNodeSorter = new NodeSorter();
                tvwDWTables.Sort();
                tvwDWTables.SelectedNode = selectedNode;
                EnableTwDWTablesSelectRun();

                foreach (DataRow row in fields.Rows)
                {
                    var field = new DsField {
                        name     = row["fieldCol"].ToString().Trim(),
                        type     = row["dwCol"].ToString(), isPk = int.Parse(row["PK"].ToString()) > 0,
                        isPkDw   = int.Parse(row["PKTarget"].ToString()) > 0
                    };
                    var newNode = FillTreeviewWithColumns(selectedNode, field);
                    selectedNode.Nodes.Add(newNode);
                }

                selectedNode.Expand();
            }
            catch (Exception ex)
            {
                DSUtilLog(
                    $"DS Error [5800,{DSToolkit.LineNumber()}].{ex.Message}",
                    GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, false, false, false, true);
            }
        }
    }
}
