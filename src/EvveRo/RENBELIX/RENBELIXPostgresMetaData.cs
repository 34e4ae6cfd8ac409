/*
 * Reads PostgreSQL metadata from INFORMATION_SCHEMA into a GenericRoot, in the same shape as the
 * Oracle reader. GetPostgresMetaData lists tables and views, optionally only one requested name,
 * then loads columns, mapped types, sizes and primary-key flags. GetPostgresTablesMetaData only
 * lists tables, with warehouse schema filtering both in SQL and per row. Both open one
 * NpgsqlConnection from root.ConnString, return at once when Default.ComandResult holds "||", and
 * set such a value when the connection cannot open. A failure on one table or column is logged and
 * skipped so the rest continue, and a cancellation returns root as filled so far.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.Model;
using Npgsql;

namespace EvveRo.RENBELIX
{
    class RENBELIXPostgresMetaData:BaseMetaData
    {
        /// <summary>
        /// Registers tables and views through InsertTableInRoot, then reads columns for every entry
        /// when _tableName is empty. Otherwise only the entry whose unbracketed showName equals
        /// keyTbl gets columns. Unlike the Oracle reader, the column pass does not stop at the
        /// first match.
        /// </summary>
        internal static GenericRoot GetPostgresMetaData(GenericRoot root, string _tableName)
        {
            try
            {
                if (Default.ComandResult.Contains("||")) return root;
                #region - Main -

                string Sql = @"SELECT TABLE_CATALOG,TABLE_SCHEMA,TABLE_NAME,TABLE_TYPE 
                                FROM INFORMATION_SCHEMA.TABLES 
                                WHERE LOWER(TABLE_SCHEMA) <> 'information_schema' AND LOWER(TABLE_SCHEMA) <> 'pg_catalog'";
                // Set in the listing loop; when a name is requested, the last key inserted selects
                // the table for the column pass.
                string keyTbl = string.Empty;
                if (_tableName.Trim() != "")
                {
                    string[] _tableNameSchema = _tableName.Split('.');
                    // With a dot, "Public.Orders" is lower-cased to "public.orders" and compared
                    // to schema||'.'||name. Without one only the table name is compared, and
                    // matches in several schemas all return.
                    if (_tableNameSchema.Length > 1)
                    {
                        Sql += " AND LOWER(TABLE_SCHEMA) || '.' || LOWER(TABLE_NAME) = @tableName";
                    }
                    else
                        Sql += " AND LOWER(TABLE_NAME) = @tableName";
                }

                using (NpgsqlConnection connection = new NpgsqlConnection(root.ConnString))
                {
                    try
                    {
                        connection.Open();
                    }
                    catch (Exception err)
                    {
                        Default.ComandResult = string.Format("||[DS ERROR: Postgres 0404,{0}] There was an error communicating with the data source (<Alias>). Check your credentials and try again. If this error persists, contact your data base administrator.\r\n\r\n- {1}", DSToolkit.LineNumber(), err.Message);
                        return root;
                    }
                    // The parameter is bound only when the filter was appended; a whitespace-only
                    // name adds neither.
                    NpgsqlCommand command = new NpgsqlCommand(Sql, connection);
                    if (_tableName.Trim() != "")
                        command.Parameters.AddWithValue("tableName", _tableName.ToLower());
                    NpgsqlDataReader dataReader = command.ExecuteReader(CommandBehavior.Default);

                    #region - Get -
                    while (dataReader.Read())
                    {
                        DsTable dsTable = new DsTable()
                        {
                            name = dataReader["TABLE_NAME"].ToString(),
                            schema = dataReader["TABLE_SCHEMA"].ToString(),
                            fields = new List<DsField>()
                        };
                        // An error while registering one table is logged with its name, and the
                        // loop moves to the next row.
                        try
                        {
                            dsTable.showName = string.IsNullOrEmpty(dsTable.schema) ? "[" + dsTable.name + "]" : "[" + dsTable.schema + "].[" + dsTable.name + "]";

                            // When PK is 1, names containing "zpelvotor" are skipped; keyTbl keeps
                            // the last inserted key for the column pass.
                            if (root.PK != 1 || (root.PK == 1 && !dsTable.showName.ToLower().Contains("zpelvotor")))
                                keyTbl = InsertTableInRoot(root, dsTable);

                            if (Default.DSTskTitleInf != dsTable.showName)
                            {
                                Default.DSTskTitleInf = dsTable.showName;
                                Default.DSTskEvTbLine += "\r\n " + Default.DSTskTitleInf;
                                Default.DSTskEvTbLine = "Reading information from table " + Default.DSTskTitleInf + " structures...";
                            }
                            try { Default.cancelToken.Token.ThrowIfCancellationRequested(); } catch (Exception ex) {  return root; }

                        }
                        catch (Exception ex) { Default.DSUtilLog(string.Format("[DS ERROR: GetPostgresMetaData line: {0}, table: {1}] - ", DSToolkit.LineNumber(), dsTable.name) + ex.Message, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, loggingType: 0, logWrite: false, isNotifications: Default.gAppFlagDebugLevel_on); }
                    }
                    #endregion - Get -

                    // Npgsql allows one open reader per connection, so this reader must close
                    // before the column queries reuse the connection.
                    dataReader.Close();
                    Default.DSTskEvTbLine = string.Empty;

                    if (root.tables.Count > 0)
                    {
                        #region - Extra Main -
                        foreach (var table in root.tables)
                        {
                            // An empty name makes every entry its own key, including entries
                            // already in root before this call. A whitespace-only name keeps the
                            // last inserted key, so only that table gets columns.
                            if (_tableName == string.Empty)
                            {
                                keyTbl = Default.DSUnBracket(table.Value.showName);
                            }
                            if (keyTbl == Default.DSUnBracket(table.Value.showName))
                            {

                                // primary_key is a boolean comparing this column with the key
                                // column of the table's PRIMARY KEY constraint, and null when the
                                // table has none. data_type is udt_name, the internal type name
                                // such as int4. max_length falls back to the octet length.
                                Sql = @"SELECT 
                                    c.dtd_identifier as object_id, c.column_name, c.udt_name as data_type, 
                                    COALESCE(c.character_maximum_length,c.character_octet_length) as max_length,
                                    c.numeric_precision as precision, c.numeric_scale as scale,c.is_nullable, 
                                    c.ordinal_position as column_id 
									,(SELECT kcu.column_name = c.column_name 
									FROM information_schema.table_constraints tco  
                                JOIN information_schema.key_column_usage kcu on 
                                    kcu.constraint_name = tco.constraint_name 
                                    and kcu.constraint_schema = tco.constraint_schema 
                                    and kcu.constraint_name = tco.constraint_name
							WHERE tco.table_catalog = c.table_catalog 
								AND tco.table_name = c.table_name 
								AND tco.constraint_type = 'PRIMARY KEY') as primary_key
	                            FROM INFORMATION_SCHEMA.columns c
                                WHERE 
	                                LOWER(c.table_schema) <> 'information_schema'
                                    AND LOWER(c.table_schema) <> 'pg_catalog' AND
                                    LOWER(c.table_schema) || '.' || LOWER(c.table_name) = @tableName";
                                NpgsqlCommand commmandDetail = null;
                                DsTable dsTable = table.Value;
                                commmandDetail = new NpgsqlCommand(Sql, connection);
                                // The parameter is the unbracketed "schema.name" lower-cased,
                                // as the SQL lower-cases both columns.
                                commmandDetail.Parameters.AddWithValue("tableName", Default.DSUnBracket(dsTable.showName).ToLower());

                                if (Default.DSTskTitleInf != dsTable.showName)
                                {
                                    Default.DSTskTitleInf = dsTable.showName;
                                    Default.DSTskEvTbLine += "\r\n " + Default.DSTskTitleInf;
                                    Default.DSTskEvTbLine = "Reading information from table " + Default.DSTskTitleInf + " structures...";
                                }
                                try { Default.cancelToken.Token.ThrowIfCancellationRequested(); } catch (Exception ex) {  return root; }

                                NpgsqlDataReader dataReaderDetail = commmandDetail.ExecuteReader(CommandBehavior.Default);

                                string size = string.Empty;
                                string precision = "";
                                string scale = string.Empty;
                                string dteColumn = string.Empty;

                                while (dataReaderDetail.Read())
                                {
                                    dteColumn = dataReaderDetail["column_name"].ToString().Trim();
                                    // A failure on one column is logged with the table and column
                                    // names, and that column is left out while the loop goes on.
                                    try
                                    {
                                        // Null precision and scale stay empty here instead of "0",
                                        // so the first branch tests emptiness. An integer column
                                        // reports precision 32 and scale 0 and takes the second
                                        // branch, giving size "32"; numeric(15,4) gives "15,4".
                                        precision = dataReaderDetail["precision"].ToString().Trim();
                                        scale = dataReaderDetail["scale"].ToString().Trim();

                                        if (string.IsNullOrEmpty(scale) && string.IsNullOrEmpty(precision))
                                        {
                                            size = dataReaderDetail["max_length"].ToString();
                                        }
                                        else if (!string.IsNullOrEmpty(precision) && scale == "0")
                                        {
                                            size = precision;
                                        }
                                        else if (!string.IsNullOrEmpty(scale) && !string.IsNullOrEmpty(precision) && int.Parse(scale) > 0 && int.Parse(precision) > 0)
                                        {
                                            size = precision + "," + scale;
                                        }


                                        // SetTypeToDW may rewrite size, precision and scale
                                        // through ref before they are stored. A null primary_key
                                        // reads as an empty string and gives isPk false.
                                        DsField dsField = new DsField
                                        {
                                            name = Default.DSValidColumn(dteColumn),
                                            type = RENBELIXPostgresLoad.SetTypeToDW(ref size, ref precision, ref scale, out bool isDefault, dataReaderDetail["data_type"].ToString().Trim()),
                                            precision = precision,
                                            scale = scale,
                                            isPk = !string.IsNullOrEmpty(dataReaderDetail["primary_key"].ToString()) ? (bool)dataReaderDetail["primary_key"] : false,
                                        };

                                        // Only parenthesised mapped types keep the size; others
                                        // get an empty size, not "0" as in the Oracle reader.
                                        dsField.size = dsField.type.Contains("(") ? size : "";
                                        // Appends "(size)" unless size is "-1" or empty, or
                                        // GetTypeWithoutSize says the mapped type takes none.
                                        // numeric(15,4) becomes "numeric(15,4)" when SetTypeToDW
                                        // leaves size as "15,4".
                                        dsField.sourceType = dataReaderDetail["data_type"].ToString().Trim() + ((size != "-1" && size != "" && !RENBELIXMapping.GetTypeWithoutSize(dsField.type)) ? "(" + size + ")" : "");


                                        // As in the Oracle reader, only a key row replaces a field
                                        // with the same name; other rows are appended.
                                        if (dsField.isPk && dsTable.fields.Exists(f => Default.DSLowerUnBracket(f.name).Equals(Default.DSLowerUnBracket(dsField.name))))
                                        {
                                            dsTable.fields[dsTable.fields.FindIndex(f => Default.DSLowerUnBracket(f.name).Equals(Default.DSLowerUnBracket(dsField.name)))] = dsField;
                                        }
                                        else
                                        {
                                            dsTable.fields.Add(dsField);
                                        }


                                        // Cancelling here leaves the current table with only the
                                        // columns read so far, and its statement is not built.
                                        try { Default.cancelToken.Token.ThrowIfCancellationRequested(); } catch (Exception ex) {  return root; }
                                    }
                                    catch (Exception ex) { Default.DSUtilLog(string.Format("[DS ERROR: GetPostgresMetaData line: {0}, table: {1}, column: {2}] - ", DSToolkit.LineNumber(), dsTable.name, dteColumn) + ex.Message, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, loggingType: 0, logWrite: false, isNotifications: Default.gAppFlagDebugLevel_on); }
                                }
                                // Closed before the next table's command, since the connection
                                // allows only one open reader.
                                dataReaderDetail.Close();

                                // Runs once the field list is complete. Its returned root replaces
                                // the local variable, while the foreach keeps enumerating the
                                // dictionary it began with.
                                root = BaseMetaData.BuildSelectCommandLine(root, table.Key);
                                root.tables[table.Key].statement = root.tables[table.Key].statement;
                            }
                        }
                        #endregion - Extra Main -
                    }
                }

                #endregion - Main -

                return root;
            }
            catch (Exception err)
            {
                // Logged with loggingType 1 and logWrite true; root is returned as filled before
                // the failure.
                Default.DSUtilLog("[DS ERROR: ERL " + DSToolkit.LineNumber().ToString() + ",Postgres] - " + err.Message, Default.GetExceptionInformation(err).ToString(), Default.gAppCnstETLProdNam, loggingType: 1, logWrite: true, isNotifications: Default.gAppFlagDebugLevel_on);
                return root;
            }
        }

        #region - Get All Tables -
        /// <summary>
        /// Lists tables and views into root.tables via InsertTableInRoot without reading columns.
        /// </summary>
        internal static GenericRoot GetPostgresTablesMetaData(GenericRoot root)
        {
            try
            {
                if (Default.ComandResult.Contains("||")) return root;
                #region - Main -

                string Sql = @"SELECT TABLE_CATALOG,TABLE_SCHEMA,TABLE_NAME,TABLE_TYPE 
                                    FROM INFORMATION_SCHEMA.TABLES WHERE LOWER(TABLE_SCHEMA) <> 'information_schema' AND LOWER(TABLE_SCHEMA) <> 'pg_catalog'";
                string schemaName = null;
                // Contains("1") is a looser test than the Trim() == "1" used per row below. The
                // schema comes from the data source keyed 1, and a null result becomes an empty
                // string.
                if (root.isDW && Default.vDataWarehouse_MultiTenant.ToString().Contains("1"))
                {
                    Sql += " AND LOWER(TABLE_SCHEMA) = @schemaName";
                    schemaName = Default.WhatismySchemaName(Default.dicDataSource[1].vDataSource_Schema) ?? string.Empty;
                }

                using (NpgsqlConnection connection = new NpgsqlConnection(root.ConnString))
                {
                    try
                    {
                        connection.Open();
                    }
                    catch(Exception err)
                    {
                        Default.ComandResult = string.Format("||[DS ERROR: Postgres 0404,{0}] There was an error communicating with the data source (<Alias>). Check your credentials and try again. If this error persists, contact your data base administrator.\r\n\r\n- {1}", DSToolkit.LineNumber(), err.Message);
                        return root;
                    }
                    NpgsqlCommand command = new NpgsqlCommand(Sql, connection);
                    // Bound only when the schema filter was appended to the SQL.
                    if (schemaName != null)
                        command.Parameters.AddWithValue("schemaName", schemaName);
                    NpgsqlDataReader dataReader = command.ExecuteReader(CommandBehavior.Default);

                    #region - Get -
                    while (dataReader.Read())
                    {
                        DsTable dsTable = new DsTable()
                        {
                            name = dataReader["TABLE_NAME"].ToString(),
                            schema = dataReader["TABLE_SCHEMA"].ToString(),
                            fields = new List<DsField>()
                        };
                        try
                        {
                            dsTable.showName = string.IsNullOrEmpty(dsTable.schema) ? "[" + dsTable.name + "]" : "[" + dsTable.schema + "].[" + dsTable.name + "]";

                            // Skips multi-tenant schemas other than "dbo" and the entity's own
                            // schema, and any "zpelvotor" schema in the warehouse.
                            if ((Default.vDataWarehouse_MultiTenant.ToString().Trim() == "1" && root.isDW && (dsTable.schema.ToLower() != "dbo" && dsTable.schema.ToLower() != Default.vEntity_EntityID.ToString().Trim().ToLower())) || (root.isDW && dsTable.schema.ToLower().Contains("zpelvotor")))
                            {
                                continue;
                            }

                            // The returned key is not used because no column pass follows.
                            InsertTableInRoot(root, dsTable);
                            if (Default.DSTskTitleInf != dsTable.showName)
                            {
                                Default.DSTskTitleInf = dsTable.showName;
                                Default.DSTskEvTbLine += "\r\n " + Default.DSTskTitleInf;
                                Default.DSTskEvTbLine = "Reading information from table " + Default.DSTskTitleInf + " structures...";
                            }

                            // Returning here skips clearing DSTskEvTbLine after the loop.
                            try { Default.cancelToken.Token.ThrowIfCancellationRequested(); } catch (Exception ex) {  return root; }

                        }
                        catch (Exception ex) { Default.DSUtilLog(string.Format("[DS ERROR: GetPostgresTablesMetaData line: {0}, table: {1}] - ", DSToolkit.LineNumber(), dsTable.name) + ex.Message, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, loggingType: 0, logWrite: false, isNotifications: Default.gAppFlagDebugLevel_on); }
                    }
                }
                Default.DSTskEvTbLine = string.Empty;
                #endregion - Get -

                #endregion - Main -
            }
            catch (Exception err)
            {
                // Logs with loggingType 1 and logWrite true, then falls through to return root as
                // filled so far.
                Default.DSUtilLog("[DS ERROR: ERL " + DSToolkit.LineNumber().ToString() + ",Postgres] - " + err.Message, Default.GetExceptionInformation(err).ToString(), Default.gAppCnstETLProdNam, loggingType: 1, logWrite: true, isNotifications: Default.gAppFlagDebugLevel_on);
            }

            return root;
        }
        #endregion
    }
}
