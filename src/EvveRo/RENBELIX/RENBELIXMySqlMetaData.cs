/*
 * Reads MySQL table and column metadata from INFORMATION_SCHEMA into a GenericRoot.
 * GetMySqlMetaData lists tables, optionally narrowed to one name, then on the same connection
 * reads the columns of the chosen table, or of every table in root when no name is given, maps
 * each column's type and builds the table's select statement. GetMySqlTablesMetaData lists tables
 * only, with extra schema filters for a warehouse target. Both share state through Default: a '||'
 * prefix in ComandResult marks an earlier connection failure and makes later calls return at once,
 * progress text goes to DSTskTitleInf and DSTskEvTbLine, and a cancellation request returns the
 * root as filled so far.
 */
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.Model;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// Holds only static members, which fill the root they are given and return it.
    /// </summary>
    class RENBELIXMySqlMetaData : BaseMetaData
    {
        /// <summary>
        /// _tableName may be 'table' or 'schema.table' and is matched case-insensitively, while a
        /// blank name reads every table. Errors other than a connection failure are logged rather
        /// than thrown, and the root is returned either way.
        /// </summary>
        internal static GenericRoot GetMySqlMetaData(GenericRoot root, string _tableName)
        {
            try
            {
                // A '||' result is the mark left by a failed connection, so after one call fails,
                // each later call returns the root untouched.
                if (Default.ComandResult.Contains("||") == true)
                    return root;

                // Retrieve the list of all tables
                string qryTables = @"SELECT TABLE_CATALOG,TABLE_SCHEMA,TABLE_NAME,TABLE_TYPE 
                                FROM INFORMATION_SCHEMA.TABLES 
                                WHERE LOWER(TABLE_SCHEMA) NOT IN ('information_schema','sys','mysql','performance_schema')";

                // Holds the value InsertTableInRoot returned for the last table it added, and the
                // column pass uses it to pick which table to read when a name was given.
                string _tableActual = string.Empty;
                if (_tableName.Trim() != "")
                {
                    // A dotted name is matched against the lowercase 'schema.table', e.g.
                    // 'Sales.Orders' against 'sales.orders'. A bare name is matched against the
                    // table name alone, so tables of that name in several schemas all match.
                    if (_tableName.Split(new char[] { '.' }).Length > 1)
                    {
                        qryTables = qryTables + " AND CONCAT(LOWER(TABLE_SCHEMA),'.',LOWER(TABLE_NAME)) = @tableName";
                    }
                    else
                    {
                        qryTables = qryTables + " AND LOWER(TABLE_NAME) = @tableName";
                    }
                }

                // The using block disposes the connection on the normal path and on every early
                // return inside it.
                using (var conn = new MySqlConnection(root.ConnString))
                {
                    try
                    {
                        conn.Open();
                    }
                    catch (Exception tablesException)
                    {
                        // A connection failure is not logged; instead the '||' prefix carries the
                        // message and stops later calls at the check above.
                        Default.ComandResult = "||[DS ERROR: MySql 0404," + DSToolkit.LineNumber().ToString() + "] There was an error communicating with the data source (<Alias>). Check your credentials and try again. If this error persists, contact your data base administrator.\r\n\r\n- " + tablesException.Message;
                        return root;
                    }

                    MySqlCommand cmd = new MySqlCommand(qryTables, conn);
                    if (_tableName.Trim() != "")
                        cmd.Parameters.AddWithValue("@tableName", _tableName.ToLower());
                    MySqlDataReader rd = cmd.ExecuteReader();

                    while (rd.Read())
                    {
                        DsTable tb = new DsTable
                        {
                            name = rd["TABLE_NAME"].ToString(),
                            schema = rd["TABLE_SCHEMA"].ToString(),
                            fields = new List<DsField>()
                        };

                        // The display name is bracketed, e.g. schema 'sales' and table 'orders'
                        // give '[sales].[orders]', and an empty schema gives '[orders]'.
                        tb.showName = string.IsNullOrEmpty(tb.schema) ? "[" + tb.name + "]" : "[" + tb.schema + "].[" + tb.name + "]";

                        // When PK is 1, tables whose display name contains "zpelvotor" are
                        // skipped; otherwise the table is added and its key is remembered for the
                        // column pass below.
                        if (!(root.PK == 1 && (root.PK == 1 && tb.showName.ToLower().Contains("zpelvotor"))))
                            _tableActual = InsertTableInRoot(root, tb);

                        // The progress text is updated even for a table the filter above skipped.
                        if (Default.DSTskTitleInf != tb.showName)
                        {
                            Default.DSTskTitleInf = tb.showName;

                            Default.DSTskEvTbLine = Default.DSTskEvTbLine + "\r\n " + Default.DSTskTitleInf;
                            Default.DSTskEvTbLine = "Reading information from table " + Default.DSTskTitleInf + " structures...";
                        }

                        // Break the processing if cancellation requested
                        try
                        {
                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                        }
                        catch (Exception ex)
                        {
                            // A cancellation here returns the root with the tables listed so far
                            // and no columns read.
                            return root;
                        }
                    }
                    // The table reader has to be closed before the column commands below, since a
                    // MySQL connection serves one open reader at a time.
                    rd.Close();
                    // Clears the progress line between the table listing and the column pass.
                    Default.DSTskEvTbLine = string.Empty;

                    // Go through each table
                    if (root.tables.Count > 0)
                    {
                        // Walks every entry in root, including any that the caller put there
                        // before this call.
                        foreach (var tableaRoot in root.tables)
                        {
                            // With no name given, each table's unbracketed display name becomes
                            // the one to read, so every table passes the test below. With a name,
                            // only the entry matching the remembered value is read.
                            if (_tableName == string.Empty)
                            {
                                _tableActual = Default.DSUnBracket(tableaRoot.Value.showName);
                            }
                            if (_tableActual == Default.DSUnBracket(tableaRoot.Value.showName))
                            {
                                // Columns come from INFORMATION_SCHEMA.COLUMNS for the one table
                                // whose lowercase 'schema.table' equals @tableActual, and
                                // MAX_LENGTH falls back from character length to octet length when
                                // the former is null.
                                string qryFields = @"SELECT distinct
                                    c.column_name,
                                    c.data_type,
                                    c.column_key,
                                    COALESCE(c.character_maximum_length,c.character_octet_length) AS MAX_LENGTH,
                                    c.numeric_precision AS `PRECISION`,
                                    c.numeric_scale AS SCALE,
                                    c.is_nullable, 
                                    c.ordinal_position
                                FROM INFORMATION_SCHEMA.COLUMNS c
                                WHERE 
	                                LOWER(c.TABLE_SCHEMA) NOT IN ('information_schema','sys','mysql','performance_schema') AND
                                    CONCAT(LOWER(TABLE_SCHEMA),'.',LOWER(TABLE_NAME)) = @tableActual";

                                MySqlCommand cmdTablecolumns = null;
                                #region for each table fill colums

                                var table = tableaRoot.Value;
                                // Each table gets a new command on the same open connection.
                                cmdTablecolumns = new MySqlCommand(qryFields, conn);
                                cmdTablecolumns.Parameters.AddWithValue("@tableActual", _tableActual);

                                if (Default.DSTskTitleInf != table.showName)
                                {
                                    Default.DSTskTitleInf = table.showName;

                                    Default.DSTskEvTbLine = Default.DSTskEvTbLine + "\r\n " + Default.DSTskTitleInf;
                                    Default.DSTskEvTbLine = "Reading information from table " + Default.DSTskTitleInf + " structures...";
                                }

                                // Break the processing if cancellation requested
                                try
                                {
                                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                                }
                                catch (Exception ex)
                                {
                                    // A cancellation in the column pass leaves the tables already
                                    // read complete and the rest without columns.
                                    return root;
                                }

                                // This reader is closed after the loop, before the next table's
                                // command runs on the same connection.
                                MySqlDataReader rdCol = cmdTablecolumns.ExecuteReader();
                                string type = string.Empty;
                                string PRECISION = "";
                                string SCALE = string.Empty;
                                string column_name = string.Empty;
                                while (rdCol.Read())
                                {
                                    column_name = rdCol["column_name"].ToString().Trim();

                                    PRECISION = rdCol["precision"].ToString().Trim();
                                    SCALE = rdCol["scale"].ToString().Trim();

                                    // Size rule: with no precision or scale, the character length
                                    // is used (e.g. varchar 50 gives "50"); scale 0 gives the
                                    // precision ("10"); positive precision and scale give "10,2".
                                    // Any other case leaves type empty.
                                    type = string.Empty;
                                    if (string.IsNullOrEmpty(SCALE) && string.IsNullOrEmpty(PRECISION))
                                    {
                                        type = rdCol["max_length"].ToString();
                                    }
                                    else if (!string.IsNullOrEmpty(PRECISION) && SCALE == "0")
                                    {
                                        type = PRECISION;
                                    }
                                    else if (!string.IsNullOrEmpty(SCALE) && !string.IsNullOrEmpty(PRECISION) &&
                                        int.Parse(SCALE) > 0 && int.Parse(PRECISION) > 0)
                                    {
                                        type = PRECISION + "," + SCALE;
                                    }

                                    bool isDecimal = false;
                                    // The initializer runs in written order: SetTypeToDW gets
                                    // type, precision and scale by ref, so precision and scale
                                    // here take whatever values it left. isPk is true only for a
                                    // column_key of 'PRI' in any case, and values such as 'UNI' or
                                    // 'MUL' give false.
                                    DsField field = new DsField
                                    {
                                        name = Default.DSValidColumn(column_name),
                                        type = RENBELIXMySqlLoad.SetTypeToDW(ref type, ref PRECISION, ref SCALE, out isDecimal, rdCol["data_type"].ToString().Trim()),
                                        precision = PRECISION,
                                        scale = SCALE,
                                        isPk = !string.IsNullOrEmpty(rdCol["column_key"].ToString()) && (rdCol["column_key"].ToString().ToUpper() == "PRI")
                                    };
                                    // size keeps the size string, as left after mapping, only when
                                    // the mapped type contains a parenthesis; otherwise it stays
                                    // empty.
                                    field.size = field.type.Contains('(') ? type : "";
                                    // The size is appended in parentheses to the MySQL data type
                                    // when one was found, the data type has no '(' and
                                    // GetTypeWithoutSize is false. For example, 'decimal' with
                                    // '10,2' gives 'decimal(10,2)'.
                                    field.sourceType = rdCol["data_type"].ToString() + (type != "" && !rdCol["data_type"].ToString().Contains("(") && !RENBELIXMapping.GetTypeWithoutSize(rdCol["data_type"].ToString()) ? "(" + type + ")" : "");

                                    // A PK column whose name, after DSLowerUnBracket, already
                                    // appears in the list replaces that entry in place. Any other
                                    // column is appended, even when a field of the same name is
                                    // already present.
                                    if (field.isPk && table.fields.Exists(f => Default.DSLowerUnBracket(f.name).Equals(Default.DSLowerUnBracket(field.name))))
                                    {
                                        table.fields[table.fields.FindIndex(f => Default.DSLowerUnBracket(f.name).Equals(Default.DSLowerUnBracket(field.name)))] = field;
                                    }
                                    else
                                    {
                                        table.fields.Add(field);
                                    }
                                }

                                rdCol.Close();
                                #endregion
                                // Build the select command line
                                root = BuildSelectCommandLine(root, tableaRoot.Key);

                                root.tables[tableaRoot.Key].statement = root.tables[tableaRoot.Key].statement;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other error, such as a failed query, is logged with its line number, and the
                // root is returned as filled so far.
                Default.DSUtilLog("[DS ERROR: ERL " + DSToolkit.LineNumber().ToString() + "] - " + ex.Message, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, true, Default.gAppFlagDebugLevel_on, false, false);
            }

            return root;
        }
        /// <summary>
        /// Lists tables without reading columns, so each table added here keeps an empty field
        /// list. It uses the same '||' check, connection-failure message and cancellation handling
        /// as GetMySqlMetaData.
        /// </summary>
        internal static GenericRoot GetMySqlTablesMetaData(GenericRoot root)
        {
            try
            {
                if (Default.ComandResult.Contains("||") == true)
                    return root;

                // Retrieve the list of all tables
                string qryTables = @"SELECT TABLE_CATALOG,TABLE_SCHEMA,TABLE_NAME,TABLE_TYPE 
                                    FROM INFORMATION_SCHEMA.TABLES WHERE LOWER(TABLE_SCHEMA) NOT IN ('information_schema','sys','mysql','performance_schema')";

                bool filterSchema = false;
                string schemaName = string.Empty;
                // In a warehouse whose multi-tenant setting contains '1', the query is narrowed to
                // the schema of the data source stored under key 1. That value is compared with
                // LOWER(TABLE_SCHEMA), so only a lowercase form can match.
                if (root.isDW &&
                    Default.vDataWarehouse_MultiTenant.ToString().Contains("1"))
                {
                    filterSchema = true;
                    schemaName = Default.WhatismySchemaName(Default.dicDataSource[1].vDataSource_Schema);
                    qryTables = qryTables + " AND LOWER(TABLE_SCHEMA) = @schemaName";
                }

                using (var conn = new MySqlConnection(root.ConnString))
                {
                    try
                    {
                        conn.Open();
                    }
                    catch (Exception tablesException)
                    {
                        Default.ComandResult = "||[DS ERROR: MySql 0404," + DSToolkit.LineNumber().ToString() + "] There was an error communicating with the data source (<Alias>). Check your credentials and try again. If this error persists, contact your data base administrator.\r\n\r\n- " + tablesException.Message;
                        return root;
                    }

                    MySqlCommand cmd = new MySqlCommand(qryTables, conn);
                    if (filterSchema)
                        cmd.Parameters.AddWithValue("@schemaName", schemaName);
                    MySqlDataReader rd = cmd.ExecuteReader();

                    while (rd.Read())
                    {
                        DsTable tb = new DsTable
                        {
                            name = rd["TABLE_NAME"].ToString(),
                            schema = rd["TABLE_SCHEMA"].ToString(),
                            fields = new List<DsField>()
                        };

                        tb.showName = string.IsNullOrEmpty(tb.schema) ? "[" + tb.name + "]" : "[" + tb.schema + "].[" + tb.name + "]";

                        // In a multi-tenant warehouse only the "dbo" schema and the current
                        // entity's schema are kept; for a warehouse, schemas containing
                        // "zpelvotor" are always dropped.
                        if (!(Default.vDataWarehouse_MultiTenant.ToString().Trim() == "1" &&
                            root.isDW == true &&
                            (tb.schema.ToLower() != "dbo" && tb.schema.ToLower() != Default.vEntity_EntityID.ToString().Trim().ToLower())) &&
                            !(root.isDW == true && tb.schema.ToLower().Contains("zpelvotor")))
                        {
                            // The row filter tests for a multi-tenant setting that trims to
                            // exactly '1', while the query filter above tests for a '1' anywhere
                            // in it. The schema tests against 'dbo' and vEntity_EntityID ignore
                            // case.
                            InsertTableInRoot(root, tb);

                            // Progress and cancellation are checked only for tables that pass the
                            // filter.
                            if (Default.DSTskTitleInf != tb.showName)
                            {
                                Default.DSTskTitleInf = tb.showName;

                                Default.DSTskEvTbLine = Default.DSTskEvTbLine + "\r\n " + Default.DSTskTitleInf;
                                Default.DSTskEvTbLine = "Reading information from table " + Default.DSTskTitleInf + " structures...";
                            }

                            // Break the processing if cancellation requested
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
                }
                // The progress text is cleared only when the listing finishes, so a cancellation
                // leaves the last message in place.
                Default.DSTskEvTbLine = string.Empty;
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("[DS ERROR: ERL " + DSToolkit.LineNumber().ToString() + "] - " + ex.Message, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, true, Default.gAppFlagDebugLevel_on, false, false);
            }

            return root;
        }
    }
}
