/*
 * Reads Oracle catalog metadata into a GenericRoot. GetOracleMetaData lists tables and views,
 * optionally only one requested name, and then loads each selected table's columns, mapped types,
 * sizes, nullability and primary-key order. GetOracleTablesMetaData only lists tables and views
 * and applies warehouse schema filtering. Both open one OracleConnection from root.ConnString and
 * share state through Default: a ComandResult containing "||" makes them return root untouched,
 * and a failed open writes such a value. Progress text goes to DSTskTitleInf and DSTskEvTbLine. A
 * cancellation on cancelToken ends either method early with whatever root already holds.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Linq;

using EvveRo.RENBELIX.Model;
using Oracle.ManagedDataAccess.Client;
using EvveRo.RENBELIX.DatabaseObjects;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// Has no fields; its static methods keep their state in the root they are given and in
    /// Default.
    /// </summary>
    class RENBELIXOracleMetaData : BaseMetaData
    {
        /// <summary>
        /// Fills root.tables with tables and views whose owner is outside the excluded list, then
        /// reads columns. With an empty _tableName every entry gets columns. Otherwise only the
        /// entry whose unbracketed showName equals keyTbl does, and keyTbl is the key returned by
        /// the last InsertTableInRoot call. Root is returned on every path, including errors and
        /// cancellation.
        /// </summary>
        internal static GenericRoot GetOracleMetaData(GenericRoot root, string _tableName)
        {
            // Counts entries visited in the column pass and is used only in the error log, to show
            // how far the pass got.
            int ixx = 0;
            try
            {
                // A "||" marks an earlier connection failure (see the open handlers below), so
                // nothing is queried.
                if (Default.ComandResult.Contains("||")) return root;

                string owner = root.user;

                // Consulta modificada para incluir tanto tablas como vistas
                string connectSQLTable = @"SELECT t.OWNER, t.TABLE_NAME FROM all_tables t WHERE t.OWNER NOT IN ('SYS','SYSTEM','MDSYS','CTXSYS','XDB')";

                // Each half of the UNION has its own WHERE, so the name filter below is appended
                // to both strings before they are joined. The view half excludes more owners than
                // the table half.
                string connectSQLView = @" UNION SELECT v.OWNER, v.VIEW_NAME as TABLE_NAME FROM all_views v WHERE v.OWNER NOT IN ('SYS','SYSTEM','CTXSYS','GSMADMIN_INTERNAL','ORDDATA','MDSYS','OLAPSYS','LBACSYS','XDB','WMSYS','ORDSYS')";

                string[] _tableNameSchema = null;
                string keyTbl = string.Empty;
                string tableNameParam = null;
                // A whitespace-only name skips the filter here, but it is not string.Empty at the
                // column pass. keyTbl then stays the last inserted key, so only that table gets
                // columns.
                if (_tableName.Trim() != "")
                {
                    _tableNameSchema = _tableName.Split('.');
                    // A dot selects the owner-qualified match: "hr.emp" binds as "HR.EMP" against
                    // UPPER(OWNER)||'.'||UPPER(TABLE_NAME). Without a dot only the name is
                    // compared, so a name present in several schemas returns several rows.
                    if (_tableNameSchema.Length > 1)
                    {
                        connectSQLTable += " AND UPPER(t.OWNER) ||'.'|| UPPER(t.TABLE_NAME)=:tableName";
                        connectSQLView += " AND UPPER(v.OWNER) ||'.'|| UPPER(v.VIEW_NAME)=:tableName";
                        tableNameParam = _tableName.ToUpper();
                    }
                    else
                    {
                        connectSQLTable += " AND UPPER(t.TABLE_NAME)=:tableName";
                        connectSQLView += " AND UPPER(v.VIEW_NAME)=:tableName";
                        tableNameParam = _tableNameSchema[0].ToUpper();
                    }
                }

                // Combinar la consulta de tablas y vistas
                string connectSQL = connectSQLTable + connectSQLView;

                // One connection serves the list query and every column query; the using disposes
                // it on each return inside.
                using (OracleConnection connection = new OracleConnection(root.ConnString))
                {
                    try
                    {
                        connection.Open();
                    }
                    catch (Exception err)
                    {
                        // The leading "||" is what the early-return checks in these methods look
                        // for, so later calls do nothing until ComandResult changes.
                        Default.ComandResult = string.Format("||[DS ERROR: Oracle 0404,{0}] There was an error communicating with the data source (<Alias>). Check your credentials and try again. If this error persists, contact your data base administrator.\r\n\r\n- {1}", DSToolkit.LineNumber(), err.Message);
                        return root;
                    }
                    OracleCommand command = new OracleCommand(connectSQL, connection);
                    if (tableNameParam != null)
                    {
                        // :tableName appears once in each UNION half. ODP.NET binds by position
                        // unless BindByName is set, so this lets one named parameter fill both
                        // places.
                        command.BindByName = true;
                        command.Parameters.Add(new OracleParameter("tableName", tableNameParam));
                    }
                    OracleDataReader dataReader = command.ExecuteReader();

                    while (dataReader.Read())
                    {
                        DsTable dsTable = new DsTable()
                        {
                            name = dataReader["TABLE_NAME"].ToString(),
                            schema = dataReader["OWNER"].ToString(),
                            fields = new List<DsField>()
                        };

                        // showName is the bracketed display form, "[HR].[EMP]", or "[EMP]" when
                        // the owner is empty; later matching uses its unbracketed form.
                        dsTable.showName = string.IsNullOrEmpty(dsTable.schema) ? "[" + dsTable.name + "]" : "[" + dsTable.schema + "].[" + dsTable.name + "]";

                        // Excluir tablas internas cuando sea necesario
                        if (root.PK != 1 || (root.PK == 1 && !dsTable.showName.ToLower().Contains("zpelvotor")))
                        {
                            // A table is skipped only when root.PK is 1 and its display name
                            // contains "zpelvotor". keyTbl keeps the key of the last table
                            // inserted, which selects the column pass when a name was requested.
                            keyTbl = InsertTableInRoot(root, dsTable);
                        }

                        // Progress is republished only when the table changes; DSTskEvTbLine ends
                        // as the "Reading information..." text for this table.
                        if (Default.DSTskTitleInf != dsTable.showName)
                        {
                            Default.DSTskTitleInf = dsTable.showName;
                            Default.DSTskEvTbLine += "\r\n " + Default.DSTskTitleInf;
                            Default.DSTskEvTbLine = "Reading information from table " + Default.DSTskTitleInf + " structures...";
                        }

                        try
                        {
                            // Cancellation becomes an early return: root keeps the tables inserted
                            // so far, and none of them get columns.
                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                        }
                        catch (Exception ex)
                        {
                            return root;
                        }
                    }

                    dataReader.Close();
                    Default.DSTskEvTbLine = string.Empty;

                    if (root.tables.Count > 0)
                    {
                        foreach (var table in root.tables)
                        {
                            ixx++;
                            // An empty request makes each entry its own key, so every table in
                            // root.tables gets its columns read, including entries present before
                            // this call.
                            if (_tableName == string.Empty)
                            {
                                keyTbl = Default.DSUnBracket(table.Value.showName);
                            }
                            if (keyTbl == Default.DSUnBracket(table.Value.showName))
                            {
                                // The left joins keep every visible column (HIDDEN_COLUMN = 'NO')
                                // and attach PK and position only when the column belongs to the
                                // table's 'P' constraint. :keyTbl must be "OWNER.NAME", because
                                // both the columns and the constraint are matched on the
                                // upper-cased owner-dot-name. BindByName lets one parameter serve
                                // both places.
                                connectSQL = @"SELECT  
                                    c.column_name,
                                    c.data_type,
                                    c.DATA_LENGTH AS max_length,
                                    c.DATA_PRECISION AS precision,
                                    c.DATA_SCALE AS scale,
                                    c.nullable,
                                    cc.column_name as PK,
                                    cc.position
                                FROM ALL_TAB_COLS c 
                                LEFT JOIN all_constraints i ON 
                                UPPER(i.OWNER) ||'.'|| UPPER(i.TABLE_NAME) = :keyTbl AND 
                                i.CONSTRAINT_TYPE = 'P' 
                                LEFT JOIN all_cons_columns cc ON cc.constraint_name = i.constraint_name AND UPPER(c.column_name) = UPPER(cc.column_name)
                                WHERE 
	                                UPPER(c.OWNER) ||'.'|| UPPER(c.TABLE_NAME) = :keyTbl AND c.HIDDEN_COLUMN = 'NO'";

                                OracleCommand commmandDetail = null;
                                DsTable dsTable = table.Value;
                                commmandDetail = new OracleCommand(connectSQL, connection);
                                commmandDetail.BindByName = true;
                                // Upper-cased to match the UPPER() expressions in the query.
                                commmandDetail.Parameters.Add(new OracleParameter("keyTbl", keyTbl.ToUpper()));
                                if (Default.DSTskTitleInf != dsTable.showName)
                                {
                                    Default.DSTskTitleInf = dsTable.showName;
                                    Default.DSTskEvTbLine += "\r\n " + Default.DSTskTitleInf;
                                    Default.DSTskEvTbLine = "Reading information from table " + Default.DSTskTitleInf + " structures...";
                                }

                                try
                                {
                                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                                }
                                catch (Exception)
                                {
                                    return root;
                                }

                                OracleDataReader dataReaderDetail = commmandDetail.ExecuteReader();

                                string size = string.Empty;
                                string precision = "";
                                string scale = string.Empty;
                                string dteColumn = string.Empty;
                                while (dataReaderDetail.Read())
                                {
                                    dteColumn = dataReaderDetail["column_name"].ToString().Trim();

                                    RENBELIXMapping.GetTypeWithoutSize(dataReaderDetail["data_type"].ToString());

                                    // Null DATA_PRECISION and DATA_SCALE read as empty strings and
                                    // become "0", so the size branches below compare against "0".
                                    // VARCHAR2(50) has both at "0" and takes max_length, giving
                                    // size "50".
                                    precision = !string.IsNullOrEmpty(dataReaderDetail["precision"].ToString()) ? dataReaderDetail["precision"].ToString() : "0";

                                    scale = !string.IsNullOrEmpty(dataReaderDetail["scale"].ToString()) ? dataReaderDetail["scale"].ToString() : "0";

                                    // Gestionar correctamente NUMBER con precisión pero sin escala (caso NUM NUMBER(15))
                                    if (scale == "0" && precision == "0")
                                    {
                                        // Caso general: tipos con longitud fija
                                        size = !string.IsNullOrEmpty(dataReaderDetail["max_length"].ToString()) ? dataReaderDetail["max_length"].ToString() : "0";
                                    }
                                    else if (!string.IsNullOrEmpty(precision) && scale == "0")
                                    {
                                        // Caso especial: NUMBER(precisión) sin escala - NUMBER(15)
                                        size = precision;
                                    }
                                    else if (!string.IsNullOrEmpty(scale) && !string.IsNullOrEmpty(precision) && int.Parse(scale) > 0 && int.Parse(precision) > 0)
                                    {
                                        // Caso normal: NUMBER(precisión,escala) - NUMBER(15,4)
                                        size = precision + "," + scale;
                                    }

                                    // The initializers run in order, so SetOracleTypeToDW may
                                    // rewrite size, precision and scale through ref before
                                    // precision, scale and sourceType read them. Nullable is true
                                    // for 'Y' or empty. PkOrder is the 1-based position in the
                                    // key, and 0 for other columns.
                                    DsField dsField = new DsField
                                    {
                                        name = Default.DSValidColumn(dteColumn),
                                        type = RENBELIXOracleLoad.SetOracleTypeToDW(ref size, ref precision, ref scale,
                                            out bool isDefault, dataReaderDetail["data_type"].ToString().Trim()),
                                        isDefault = isDefault,
                                        precision = precision,
                                        scale = scale,
                                        isNull = string.IsNullOrEmpty(dataReaderDetail["nullable"].ToString()) ||
                                            dataReaderDetail["nullable"].ToString().ToUpper().Equals("Y"),
                                        isPk = !string.IsNullOrEmpty(dataReaderDetail["PK"].ToString()),
                                        PkOrder = !string.IsNullOrEmpty(dataReaderDetail["PK"].ToString()) ? int.Parse(dataReaderDetail["position"].ToString()) : 0,
                                        sourceType = dataReaderDetail["data_type"].ToString().Trim() + (!string.IsNullOrEmpty(size) ? "(" + size + ")" : "")
                                    };
                                    // Only parenthesised mapped types keep the computed size.
                                    // Otherwise size becomes the type text itself, or "0" when the
                                    // type is empty.
                                    dsField.size = dsField.type.Contains("(") ? size : (!string.IsNullOrEmpty(dsField.type) ? dsField.type : "0");

                                    // Only a key row replaces an existing field with the same
                                    // lower-cased, unbracketed name; any other row is appended.
                                    if (dsField.isPk && dsTable.fields.Exists(f => Default.DSLowerUnBracket(f.name).Equals(Default.DSLowerUnBracket(dsField.name))))
                                    {
                                        dsTable.fields[dsTable.fields.FindIndex(f => Default.DSLowerUnBracket(f.name).Equals(Default.DSLowerUnBracket(dsField.name)))] = dsField;
                                    }
                                    else
                                    {
                                        dsTable.fields.Add(dsField);
                                    }
                                }
                                // Closed before the statement is built and before the next table's
                                // command runs on this connection.
                                dataReaderDetail.Close();

                                // Runs once the field list is complete. Its returned root replaces
                                // the local variable, while the foreach keeps enumerating the
                                // dictionary it started on.
                                root = BaseMetaData.BuildSelectCommandLine(root, table.Key);
                                root.tables[table.Key].statement = root.tables[table.Key].statement;

                                // A requested name ends the pass at the first table that matches
                                // it exactly (case-sensitive), so later entries are not visited.
                                if (Default.DSUnBracket(_tableName) == Default.DSUnBracket(table.Value.showName))
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                return root;
            }
            catch (Exception err)
            {
                // Logs the ixx count with loggingType 0 and logWrite false, then returns root as
                // filled so far.
                Default.DSUtilLog($"[DS ERROR: ERL {DSToolkit.LineNumber()}] - {err.Message} {ixx}", Default.GetExceptionInformation(err).ToString(), Default.gAppCnstETLProdNam, loggingType: 0, logWrite: false, isNotifications: Default.gAppFlagDebugLevel_on);
                return root;
            }
        }

        /// <summary>
        /// Lists Oracle tables and views into root.tables without reading columns. It uses its own
        /// keying instead of InsertTableInRoot: the unbracketed showName with "dbo." removed,
        /// overwriting any entry already under that key.
        /// </summary>
        internal static GenericRoot GetOracleTablesMetaData(GenericRoot root)
        {
            try
            {
                if (Default.ComandResult.Contains("||")) return root;


                // Consulta modificada para incluir tanto tablas como vistas
                string connectSQLTable = @"SELECT t.OWNER, t.TABLE_NAME FROM all_tables t WHERE t.OWNER NOT IN ('SYS','SYSTEM','MDSYS','CTXSYS','XDB')";

                string connectSQLView = @" UNION SELECT v.OWNER, v.VIEW_NAME as TABLE_NAME FROM all_views v WHERE v.OWNER NOT IN ('SYS','SYSTEM','CTXSYS','GSMADMIN_INTERNAL','ORDDATA','MDSYS','OLAPSYS','LBACSYS','XDB','WMSYS','ORDSYS')";

                // Combinar la consulta de tablas y vistas
                string connectSQL = connectSQLTable + connectSQLView;


                using (OracleConnection connection = new OracleConnection(root.ConnString))
                {
                    try
                    {
                        connection.Open();
                    }
                    catch (Exception err)
                    {
                        Default.ComandResult = string.Format("||[DS ERROR: Oracle 0404,{0}] There was an error communicating with the data source (<Alias>). Check your credentials and try again. If this error persists, contact your data base administrator.\r\n\r\n- {1}", DSToolkit.LineNumber(), err.Message);
                        return root;
                    }

                    // No name filter applies here, so the query takes no parameters.
                    OracleCommand command = new OracleCommand(connectSQL, connection);
                    OracleDataReader dataReader = command.ExecuteReader();

                    while (dataReader.Read())
                    {
                        DsTable dsTable = new DsTable()
                        {
                            name = dataReader["TABLE_NAME"].ToString(),
                            schema = dataReader["OWNER"].ToString(),
                            fields = new List<DsField>()
                        };

                        dsTable.showName = string.IsNullOrEmpty(dsTable.schema) ? "[" + dsTable.name + "]" : "[" + dsTable.schema + "].[" + dsTable.name + "]";

                        // In a multi-tenant warehouse only the schemas "dbo" and the current
                        // entity ID are kept. Both are compared lower-cased against the owner as
                        // Oracle stores it.
                        if (Default.vDataWarehouse_MultiTenant.ToString().Trim() == "1" && root.isDW && dsTable.schema.ToLower() != "dbo" && dsTable.schema.ToLower() != Default.vEntity_EntityID.ToString().Trim().ToLower())
                        {
                            continue;
                        }
                        else
                        {
                            // The else branch means a "zpelvotor" schema is skipped only when the
                            // multi-tenant test above did not already apply.
                            if (root.isDW && dsTable.schema.ToLower().Contains("zpelvotor"))
                            {
                                continue;
                            }
                        }

                        string key = Default.DSUnBracket(dsTable.showName);
                        // String.Replace removes every "dbo." occurrence, not only the leading
                        // one; "dbo.orders" becomes "orders".
                        if (key.StartsWith("dbo."))
                        {
                            key = key.Replace("dbo.", "");
                        }
                        // A repeated key overwrites the earlier entry, so the last row read wins.
                        if (root.tables.ContainsKey(key))
                        {
                            root.tables[key] = dsTable;
                        }
                        else
                        {
                            root.tables.Add(key, dsTable);
                        }

                        if (Default.DSTskTitleInf != dsTable.showName)
                        {
                            Default.DSTskTitleInf = dsTable.showName;
                            Default.DSTskEvTbLine += "\r\n " + Default.DSTskTitleInf;
                            Default.DSTskEvTbLine = "Reading information from table " + Default.DSTskTitleInf + " structures...";
                        }

                        // Returning here skips clearing DSTskEvTbLine after the loop, so the last
                        // progress text stays set.
                        try
                        {
                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                        }
                        catch (Exception ex)
                        {
                            return root;
                        }
                    }
                }

                Default.DSTskEvTbLine = string.Empty;
            }
            catch (Exception err)
            {
                // Logged with loggingType 1 and logWrite true, unlike the column method. Execution
                // then falls through to the shared return.
                Default.DSUtilLog("[DS ERROR: ERL " + DSToolkit.LineNumber().ToString() + "] - " + err.Message, Default.GetExceptionInformation(err).ToString(), Default.gAppCnstETLProdNam, 1, true, Default.gAppFlagDebugLevel_on);
            }


            return root;
        }
    }
}
