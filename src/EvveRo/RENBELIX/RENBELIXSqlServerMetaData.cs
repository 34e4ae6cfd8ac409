/*
 * Reads SQL Server table and column metadata into a GenericRoot, either from the catalog views
 * over root.ConnString or from the column definitions of a DSStatement. The column-reading paths
 * register DsTable entries in root.tables and turn each column into a DsField with type text,
 * size, precision, scale and key order. BuildSelectCommandLine then builds each table's select
 * command from its dictionary key. The readers share state in Default: DSTskTitleInf and
 * DSTskEvTbLine carry progress text, and cancelToken is checked between tables or rows, turning a
 * cancel into an early return of the partly filled root. A failed connection leaves a "||" message
 * in ComandResult, and exceptions reaching a method's outer catch are logged while root is still
 * returned.
 */
using EvveRo.RENBELIX.Model;
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using EvveRo.RENBELIX.DatabaseObjects;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// Holds only static methods and relies on BaseMetaData for InsertTableInRoot,
    /// BuildSelectCommandLine, IsDataWarehouseMultitenant and IsSchemaIgnorable.
    /// </summary>
    class RENBELIXSqlServerMetaData : BaseMetaData
    {

        #region Get SQLServer MetaData
        /// <summary>
        /// Registers the table named by _tableName in root, then lets the caller's action fill the
        /// table's fields before the select command is built. Cancellation and errors end the work
        /// early, but root is still returned in every path.
        /// </summary>
        internal static GenericRoot GetSQLServerMetaDataAux(GenericRoot root, String _tableName, MountTableFieldsFromMapping action)
        {
            String _rootTableName;

            try
            {
                _rootTableName = "";
                string[] tableschema = null;
                if (_tableName.Trim() != "")
                    tableschema = _tableName.Split('.');
                // The name is split on '.', so "sales.orders" gives schema "sales", name "orders"
                // and showName "[sales].[orders]", while "orders" gives an empty schema and
                // showName "[orders]".
                DsTable table = new DsTable { name = (tableschema.Length > 1 ? tableschema[1] : tableschema[0]), schema = (tableschema.Length > 1 ? tableschema[0] : "") };
                table.showName = String.IsNullOrEmpty(table.schema) ? String.Format("[{0}]", table.name) : String.Format("[{0}].[{1}]", table.schema, table.name);
                // With PK equal to 1, tables whose display name contains "zpelvotor" are not
                // inserted. In every other case the table is always inserted.
                if ((root.PK == 1 && !table.showName.ToLower().Contains("zpelvotor")) || root.PK != 1)
                    _rootTableName = BaseMetaData.InsertTableInRoot(root, table);

                // Progress text changes only when this table differs from the one last announced
                // in Default.DSTskTitleInf, which the other readers in this class also update.
                // DSTskEvTbLine ends holding the "Reading information..." message for the new
                // table.
                if (Default.DSTskTitleInf != table.showName)
                {
                    Default.DSTskTitleInf = table.showName;
                    Default.DSTskEvTbLine += "\r\n " + Default.DSTskTitleInf;
                    Default.DSTskEvTbLine = String.Format("Reading information from table {0} structures...", Default.DSTskTitleInf);
                }
                
                // A cancel request becomes an early return: root keeps the table registered above,
                // but its fields are not mapped and no select command is built.
                try { Default.cancelToken.Token.ThrowIfCancellationRequested(); }
                catch (Exception cex) { return root; }
                Default.DSTskEvTbLine = "";
                // The action runs only when root holds at least one table; with an empty
                // dictionary the fields are never mapped.
                if (root.tables.Count > 0)
                {
                    if (Default.DSTskTitleInf != table.showName)
                    {
                        Default.DSTskTitleInf = table.showName;
                        Default.DSTskEvTbLine += "\r\n " + Default.DSTskTitleInf;
                        Default.DSTskEvTbLine = String.Format("Reading information from table {0} structures...", Default.DSTskTitleInf);
                    }
                    try { Default.cancelToken.Token.ThrowIfCancellationRequested(); }
                    catch (Exception cex) { return root; }
                    // The action receives the DsTable created above, and its return value replaces
                    // the local reference. The select command is then built under the key returned
                    // by InsertTableInRoot, which stays empty when the table was skipped.
                    table = action(table);
                    root = BuildSelectCommandLine(root, _rootTableName);
                }
            }
            catch (Exception exc)
            {
                // Any failure, including one thrown inside the action, is logged through DSUtilLog
                // and root is returned as it stands.
                Default.DSUtilLog("[DS ERROR: ERL " + DSToolkit.LineNumber(101).ToString() + "] - " + exc.Message, Default.GetExceptionInformation(exc).ToString(), Default.gAppCnstETLProdNam, 1);
            }
            return root;
        }

        /// <summary>
        /// Builds a table's fields from a DSStatement's column list instead of querying the
        /// database. Each DSStatementColumns entry becomes one DsField, in list order, through the
        /// action given to GetSQLServerMetaDataAux.
        /// </summary>
        internal static GenericRoot GetSQLServerMetaData(GenericRoot root, DSStatement stmCurr, String _tableName)
        {
            root = GetSQLServerMetaDataAux(root, _tableName, (table) =>
            {
                String[] mtd = new String[] { };
                String size = ""; String precision = ""; String scale = "";
                foreach (DSStatementColumns def in stmCurr.vStamentColumnsList)
                {
                    // TargetType is lower-cased and split on '(', so "decimal(18,2)" gives
                    // ["decimal", "18,2)"] and "int" gives ["int"]; the closing parenthesis is
                    // trimmed off when the size is read.
                    mtd = def.TargetType.ToLower().Split('(');
                    int parsedSize;

                    // For types other than nchar/varchar, the size is the text in the parentheses,
                    // or "0" when there is none or it is blank. For nchar/varchar, only "max" or a positive
                    // integer is taken. Otherwise the value from the previous column is kept.
                    if (!mtd[0].ToLower().Equals("nchar") && !mtd[0].ToString().ToLower().Equals("varchar"))
                        size = (mtd.Length > 1 ? mtd[1].TrimEnd(')').Trim() == String.Empty ? "0" : mtd[1].TrimEnd(')').Trim() : "0");
                    else if (mtd.Length > 1 && mtd[1].TrimEnd(')').Trim().ToLower() == "max")
                        size = "max";
                    else if (mtd.Length > 1 && int.TryParse(mtd[1].TrimEnd(')').ToString(), out parsedSize) && parsedSize > 0)
                        size = parsedSize.ToString();

                    if (String.IsNullOrEmpty(size))
                        size = "0";

                    // A size containing a comma or dot is read as precision,scale. For example,
                    // "18,2" or "18.2" gives precision "18" and scale "2", and a blank part
                    // becomes "0".
                    if (size.Replace('.', ',').Contains(","))
                    {
                        string[] arrvals = size.Replace('.', ',').Split(',');
                        precision = arrvals[0].Trim() == String.Empty ? "0" : arrvals[0].Trim();
                        scale = arrvals[1].Trim() == String.Empty ? "0" : arrvals[1].Trim();
                    }

                    // The type is the bare name before the parenthesis. A SourceType with empty
                    // "()" becomes "(-1)" when the size is "max", so SourceType "varchar()" with
                    // TargetType "varchar(max)" gives sourceType "varchar(-1)".
                    DsField col = new DsField
                    {
                        name = Default.DSValidColumn(def.SourceColumnName),
                        type = mtd[0].Trim(),
                        size = size,
                        precision = precision,
                        scale = scale,
                        sourceType = ((def.SourceType.Contains("()") && size.ToLower() == "max") ? def.SourceType.Replace("()", "(-1)") : def.SourceType),
                        isPk = def.SourcePK
                    };

                    // A key column whose name matches an existing field (both compared through
                    // Default.DSLowerUnBracket) replaces that field in place and keeps its
                    // position. Non-key columns, and key columns without a match, are appended, so
                    // repeated non-key names stay in the list.
                    if (col.isPk == true && table.fields.Exists(f => Default.DSLowerUnBracket(f.name).Equals(Default.DSLowerUnBracket(col.name))) == true)
                        table.fields[table.fields.FindIndex(f => Default.DSLowerUnBracket(f.name).Equals(Default.DSLowerUnBracket(col.name)))] = col;
                    else
                        table.fields.Add(col);
                }
                return table;
            });
            return root;
        }

        /// <summary>
        /// Lower-case SQL Server type names accepted by ValidateTypeColumn. A catalog column whose
        /// type is not listed, such as a user-defined alias type from sys.types, is given the type
        /// "varchar". The property is public and settable, so replacing the array changes that
        /// mapping for every reader in this class.
        /// </summary>
        public static String[] columntypesSqlServer { get; set; } = new string[] { "bigint","binary","bit","char","date","datetime","datetime2","datetimeoffset","decimal","float","geography","geometry","hierarchyid","image","int","money","nchar","ntext","numeric","nvarchar","real","smalldatetime","smallint","smallmoney","sql_variant","text","time","timestamp","tinyint","uniqueidentifier","varbinary","varchar","xml" };

        /// <summary>
        /// Lists tables from INFORMATION_SCHEMA.TABLES and registers them in root. It then runs one
        /// column query per table on the same connection to load columns, key flags and key order,
        /// building each table's select command afterwards. A blank _tableName loads every listed
        /// table; otherwise only the matching one is loaded.
        /// </summary>
        internal static GenericRoot GetSQLServerMetaData(GenericRoot root, String _tableName)
        {

            // Establish a connection           
            try
            {
                // The "||" marker is written to Default.ComandResult when a connection cannot be
                // opened, so after one failed read both this method and GetSQLServerTablesMetaData
                // return root untouched.
                if (Default.ComandResult.Contains("||"))
                    return root;

                String sql = "SELECT TABLE_CATALOG,TABLE_SCHEMA,TABLE_NAME,TABLE_TYPE FROM INFORMATION_SCHEMA.TABLES";
                String _rootTableName = "";
                String filterValue = null;

                // The filter is passed as a parameter, and both sides are lower-cased, so
                // "Sales.Orders" matches schema Sales with table Orders. A name containing a dot
                // is compared against schema.table; one without a dot is compared against the
                // table name only.
                if (_tableName.Trim() != "")
                {
                    filterValue = _tableName.ToLower();
                    if (_tableName.Split('.').Length > 1)
                        sql += " WHERE LOWER(TABLE_SCHEMA) + '.' + LOWER(TABLE_NAME) = @FilterValue";
                    else
                        sql += " WHERE LOWER(TABLE_NAME) = @FilterValue";
                }
                else if (root.isDW == true && Default.vDataWarehouse_MultiTenant.ToString().Contains("1"))
                {
                    filterValue = Default.WhatismySchemaName(Default.dicDataSource[1].vDataSource_Schema) ?? String.Empty;
                    sql += " WHERE LOWER(TABLE_SCHEMA) = @FilterValue";
                }

                // ORDER BY is appended after any WHERE clause, so the statement is valid in all
                // three filter cases.
                sql += " Order By TABLE_SCHEMA,TABLE_TYPE,TABLE_NAME";

                using (SqlConnection conn = new SqlConnection(root.ConnString))
                {
                    // A failed open records the driver message in ComandResult behind the "||"
                    // prefix and returns root without calling DSUtilLog.
                    try { conn.Open(); }
                    catch (Exception ex)
                    {
                        Default.ComandResult = String.Format("||[DS ERROR: SQLServer 0404,{0}] There was an error communicating with the data source (<Alias>). \r\n" +
                        "                        Check your credentials and try again. If this error persists, contact your data base administrator. - {1}", DSToolkit.LineNumber(195), ex.Message);

                        return root;
                    }

                    SqlCommand command = new SqlCommand(sql, conn);
                    if (filterValue != null)
                        command.Parameters.AddWithValue("@FilterValue", filterValue);
                    // This first pass only registers table entries without columns. The reader is
                    // closed before the column queries because they reuse the same connection, and
                    // SqlClient allows one open reader per connection unless multiple active
                    // result sets are enabled.
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        DsTable table = new DsTable { name = reader["TABLE_NAME"].ToString(), schema = reader["TABLE_SCHEMA"].ToString(), fields = new List<DsField>() };
                        table.showName = String.IsNullOrEmpty(table.schema) ? String.Format("[{0}]", table.name) : String.Format("[{0}].[{1}]", table.schema, table.name);
                        if ((root.PK == 1 && !table.showName.ToLower().Contains("zpelvotor")) || root.PK != 1)
                            _rootTableName = BaseMetaData.InsertTableInRoot(root, table);
                        if (Default.DSTskTitleInf != table.showName)
                        {
                            Default.DSTskTitleInf = table.showName;
                            Default.DSTskEvTbLine += "\r\n " + Default.DSTskTitleInf;
                            Default.DSTskEvTbLine = String.Format("Reading information from table {0} structures...", Default.DSTskTitleInf);
                        }

                        // Cancelling while tables are listed returns root with only the tables
                        // registered so far, none of them with columns.
                        try { Default.cancelToken.Token.ThrowIfCancellationRequested(); }
                        catch (Exception cex) { return root; }
                    }
                    reader.Close();

                    Default.DSTskEvTbLine = "";
                    if (root.tables.Count > 0)
                    {
                        foreach (var item in root.tables)
                        {
                            // With no table name, every entry in root.tables is processed, because
                            // _rootTableName is set to each entry's own unbracketed name just
                            // before the comparison. With a table name, only the entry equal to
                            // the value from InsertTableInRoot is processed.
                            if (_tableName == String.Empty)
                                _rootTableName = Default.DSUnBracket(item.Value.showName);
                            if (_rootTableName == Default.DSUnBracket(item.Value.showName))
                            {
                                // The object name is placed in the script as a literal after
                                // Default.DSQuotMarks. The query returns one row per column in
                                // column_id order. primary_key is set and KeyOrderNr holds the
                                // ordinal for columns in the table's primary key index; other
                                // columns get 0.
                                sql = "Declare @ObjectName varchar(max) = '" + Default.DSQuotMarks(_rootTableName) + "',@True bit = 1 ,@False bit = 0;\r\n" +
                                @"                                                        With PKlist as (
            SELECT s.name as SchemaName, t.name as TableName, tc.name as ColumnName, ic.key_ordinal as KeyOrderNr
                        from sys.schemas s
                            inner join sys.tables t on s.schema_id=t.schema_id
                            inner join sys.indexes i on t.object_id=i.object_id
                            inner join sys.index_columns ic on i.object_id=ic.object_id and i.index_id=ic.index_id
                            inner join sys.columns tc on ic.object_id=tc.object_id and ic.column_id=tc.column_id
                        where i.is_primary_key=1 and i.object_id = OBJECT_ID(@ObjectName) ),
            FieldsList as ( 
            SELECT distinct c.object_id,c.name as column_name,t.Name as data_type,c.max_length as max_length,c.precision,
                c.scale ,c.is_nullable, c.column_id, sc.TABLE_CATALOG,sc.TABLE_SCHEMA,sc.TABLE_NAME,sc.TABLE_TYPE
                FROM sys.columns c  
				inner join INFORMATION_SCHEMA.TABLES sc on LOWER(sc.TABLE_SCHEMA) + '.' + LOWER(sc.TABLE_NAME) = @ObjectName
                INNER JOIN  sys.types t ON c.user_type_id = t.user_type_id
                WHERE c.object_id = OBJECT_ID(@ObjectName))
                select f.object_id,f.column_name,f.data_type,f.max_length,f.precision,
                f.scale ,f.is_nullable, f.column_id,CASE WHEN ISNULL(p.KeyOrderNr, 0) > 0 Then @True Else @False End as 'primary_key',ISNULL(p.KeyOrderNr, 0) as KeyOrderNr,
				f.TABLE_CATALOG,f.TABLE_SCHEMA,f.TABLE_NAME,f.TABLE_TYPE
                from FieldsList f LEFT JOIN PKlist p on f.column_name = p.ColumnName Order By column_id,KeyOrderNr;";

                                SqlCommand command1 = null;

                                DsTable table = item.Value;
                                command1 = new SqlCommand(sql, conn);

                                if (Default.DSTskTitleInf != table.showName)
                                {
                                    Default.DSTskTitleInf = table.showName;
                                    Default.DSTskEvTbLine += "\r\n " + Default.DSTskTitleInf;
                                    Default.DSTskEvTbLine = String.Format("Reading information from table {0} structures...", Default.DSTskTitleInf);
                                }
                                try { Default.cancelToken.Token.ThrowIfCancellationRequested(); }
                                catch (Exception cex) { return root; }
                                SqlDataReader reader1 = command1.ExecuteReader();

                                String valueCol = "";
                                String strtempname = "";
                                // Existing fields are cleared first, so reading a table again
                                // replaces its column list instead of adding to it.
                                table.fields.Clear();
                                while (reader1.Read())
                                {
                                    strtempname = reader1["column_name"].ToString().Trim();
                                    //Map the data types
                                    bool _mapWithoutSize = RENBELIXMapping.GetTypeWithoutSize(reader1["data_type"].ToString());
                                    String typeName = reader1["data_type"].ToString().ToLower();
                                    // Type names are compared in lower case. An unlisted type
                                    // still goes through the size logic, but its type text ends up
                                    // as plain "varchar".
                                    bool _validateTypeCol = ValidateTypeColumn(typeName);
                                    // Size text depends on the type. Types the mapping reports as
                                    // taking precision get "precision,scale", such as "18,2".
                                    // Types it reports as sizeless get "-1". The rest take
                                    // max_length, with -1 shown as "max".
                                    if (RENBELIXMapping.GetTypeWithPrecision(typeName))
                                        valueCol = reader1["precision"].ToString() + "," + reader1["scale"].ToString();
                                    else
                                    {
                                        if (_mapWithoutSize == true)
                                            valueCol = "-1";
                                        else
                                            valueCol = (reader1["max_length"].ToString() == "-1" ? "max" : reader1["max_length"].ToString());

                                        // max_length counts bytes, and nvarchar and nchar use two
                                        // bytes per character, so a max_length of 100 becomes a
                                        // size of 50; "max" is left unchanged.
                                        if(_validateTypeCol && typeName.StartsWith("n") && valueCol != "max")
                                        {
                                            if (typeName == "nvarchar" || typeName == "nchar")
                                            {
                                                valueCol = (int.Parse(valueCol) / 2).ToString();
                                            }

                                        }
                                    }

                                    // A listed, sized type gets its size in parentheses, so
                                    // nvarchar with max_length 100 gives "nvarchar(50)" and with
                                    // -1 gives "nvarchar(max)", while a sizeless type stays bare.
                                    // The same text is stored as both type and sourceType.
                                    String DsTypeChoosed = _validateTypeCol ? reader1["data_type"].ToString().Trim() + ((valueCol != String.Empty && _mapWithoutSize != true) ? "(" + valueCol + ")" : "") : "varchar";

                                    DsField col = new DsField
                                    {
                                        name = Default.DSValidColumn(strtempname),
                                        type = DsTypeChoosed,
                                        size = valueCol,
                                        precision = reader1["precision"].ToString().Trim(),
                                        scale = reader1["scale"].ToString().Trim(),
                                        isPk = (bool)reader1["primary_key"],
                                        sourceType = DsTypeChoosed,
                                        PkOrder = (!String.IsNullOrEmpty(reader1["KeyOrderNr"].ToString()) ? int.Parse(reader1["KeyOrderNr"].ToString()) : 0)
                                    };
                                    table.fields.Add(col);
                                    // Key columns are also added to table.key.PropertyRef under
                                    // their key order. Any exception from that call is swallowed,
                                    // so the column stays in fields.
                                    try
                                    {
                                        if (col.isPk)
                                            table.key.PropertyRef.Add(col.PkOrder, col.name);
                                    }
                                    catch { }
                                }
                                // The column reader is closed before the next table's query runs
                                // on the shared connection, and the select command is then built
                                // under the entry's dictionary key.
                                reader1.Close();
                                root = BuildSelectCommandLine(root, item.Key);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors are logged as fatal, and root is returned with whatever tables and
                // columns were read before the failure.
                Default.DSUtilLog("[DS FATAL ERROR: ERL " + DSToolkit.LineNumber(340).ToString() + "] - " + exc.Message, Default.GetExceptionInformation(exc).ToString(), Default.gAppCnstETLProdNam, 0, false);
            }
            return root;
        }


        /// <summary>
        /// Loads tables and views with their columns and key order in a single query and builds the
        /// entries in one pass over the rows, instead of one query per table. Unlike the other
        /// catalog readers, it does not check ComandResult before connecting.
        /// </summary>
        internal static GenericRoot GetSQLServerMetaDataLight(GenericRoot root, String _tableName)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(root.ConnString))
                {

                    // Every column of every user table is returned, left-joined to the primary key
                    // columns, so KeyOrderNr is 0 for columns outside the key.
                    string sql = @"SELECT t.object_id,c.name as column_name,ty.name as data_type,c.max_length,c.precision,
   			                                c.scale ,c.is_nullable, c.column_id,t.name as TableName, s.name as SchemaName, ISNULL(keys.KeyOrderNr,0) as KeyOrderNr
                                        FROM sys.tables t
                                             inner join sys.schemas s on s.schema_id=t.schema_id
                                             inner join sys.columns c on t.object_id=c.object_id 
							                 inner join sys.types ty ON c.user_type_id = ty.user_type_id
							                 left join (select distinct tc1.column_id, ic.key_ordinal as KeyOrderNr, t1.object_id
                                                        from sys.tables t1
                                                        inner join sys.schemas s1 on s1.schema_id=t1.schema_id
                                                        inner join sys.indexes i on t1.object_id=i.object_id
                                                        inner join sys.index_columns ic on i.object_id=ic.object_id and i.index_id=ic.index_id
                                                        inner join sys.columns tc1 on ic.object_id=tc1.object_id and ic.column_id=tc1.column_id
                                                        where i.is_primary_key=1 and i.object_id = t1.object_id) keys on keys.column_id = c.column_id and t.object_id = keys.object_id";

                    String _rootTableName = "";
                    String filterValue = null;
                    // Filtering works as in GetSQLServerMetaData, but on s.name and t.name from
                    // the sys catalog views.
                    if (_tableName.Trim() != "")
                    {
                        filterValue = _tableName.ToLower();
                        if (_tableName.Split('.').Length > 1)
                            sql += " WHERE LOWER(s.name) + '.' + LOWER(t.name) = @FilterValue";
                        else
                            sql += " WHERE LOWER(t.name) = @FilterValue";
                    }
                    else if (root.isDW == true && Default.vDataWarehouse_MultiTenant.ToString().Contains("1"))
                    {
                        // Here an empty schema name from WhatismySchemaName falls back to "dbo"
                        // rather than staying empty.
                        string DW = (Default.WhatismySchemaName(Default.dicDataSource[1].vDataSource_Schema) == string.Empty ? "dbo" : Default.WhatismySchemaName(Default.dicDataSource[1].vDataSource_Schema));
                        filterValue = DW ?? String.Empty;
                        sql += " WHERE LOWER(s.name) = @FilterValue";
                    }

                    // The query is repeated with every "sys.tables" replaced by "sys.views",
                    // including the key subquery, and joined with UNION ALL. The WHERE clause was
                    // appended earlier, so it applies to both halves and one @FilterValue
                    // parameter serves both, while the ORDER BY sorts the combined rows.
                    sql = @"
                        " + sql + @"
                        Union All
                        " + sql.Replace("sys.tables", "sys.views") + @" 
                            ORDER BY s.name,t.name, column_id, KeyOrderNr";

                    // The whole SQL is logged with a flag that is true only when debugging is on
                    // and the entity debug level is 10.
                    Default.DSUtilLog("Mapping SQL Server MetaData " + sql, "", Default.gAppCnstETLProdNam, 0, false, (Default.gAppFlagDebugLevel_on && Default.vEntity_DebugLevel == 10));

                    try { conn.Open();  }
                    catch (Exception ex)
                    {
                        Default.ComandResult = String.Format("||[DS ERROR: SQLServer 0404,{0}] There was an error communicating with the data source (<Alias>). \r\n" +
                            "                        Check your credentials and try again. If this error persists, contact your data base administrator. - {1}", DSToolkit.LineNumber(401), ex.Message);

                        return root;                        
                    }

                    SqlCommand command1 = new SqlCommand(sql, conn);
                    if (filterValue != null)
                        command1.Parameters.AddWithValue("@FilterValue", filterValue);
                    SqlDataReader reader1 = command1.ExecuteReader();

                    // tableName holds the display name of the table whose rows are being read.
                    // Rows are sorted by schema, table and column, so a change in display name
                    // marks the start of the next table.
                    String tableName = "";
                    String tableShowName = "";
                    DsTable table = null;
                    while (reader1.Read())
                    {
                        tableShowName = String.IsNullOrEmpty(reader1["SchemaName"].ToString()) ? String.Format("[{0}]", reader1["TableName"]) : String.Format("[{0}].[{1}]", reader1["SchemaName"], reader1["TableName"]);

                        // At a table change, the previous table's select command is built while
                        // _rootTableName still holds that table's key, before the new table is
                        // registered.
                        if (tableName != tableShowName)
                        {
                            if (table != null)
                                root = BuildSelectCommandLine(root, _rootTableName);

                            table = new DsTable { name = reader1["TableName"].ToString(), schema = reader1["SchemaName"].ToString(), fields = new List<DsField>() };
                            table.showName = String.IsNullOrEmpty(table.schema) ? String.Format("[{0}]", table.name) : String.Format("[{0}].[{1}]", table.schema, table.name);

                            Default.DSUtilLog("                          " + table.showName, "", Default.gAppCnstETLProdNam, 0, false, (Default.gAppFlagDebugLevel_on && Default.vEntity_DebugLevel == 10));

                            ShowMessageInLoading(table);

                            tableName = table.showName;

                            // _rootTableName starts as the unbracketed display name and is
                            // replaced by InsertTableInRoot's result only when the PK rule lets
                            // the table into root.
                            _rootTableName = Default.DSUnBracket(table.showName);

                            if ((root.PK == 1 && !table.showName.ToLower().Contains("zpelvotor")) || root.PK != 1)
                                _rootTableName = BaseMetaData.InsertTableInRoot(root, table);
                        }

                        // With no table name, the key is re-derived from each row; when the
                        // unbracketed name starts with "dbo.", that prefix is removed, so
                        // "dbo.orders" becomes "orders".
                        if (_tableName == String.Empty)
                        {
                            _rootTableName = Default.DSUnBracket(tableShowName);
                            if (_rootTableName.StartsWith("dbo."))
                                _rootTableName = _rootTableName.Replace("dbo.", "");
                        }

                        // Only rows whose name, with "dbo." removed, equals _rootTableName become
                        // fields; other rows only pass the cancellation check.
                        if (_rootTableName == Default.DSUnBracket(tableShowName).Replace("dbo.", ""))
                        {
                            //Map the data types
                            String valueCol8 = "";
                            String strtempname8 = "";
                            strtempname8 = reader1["column_name"].ToString().Trim();
                            bool _mapWithoutSize = RENBELIXMapping.GetTypeWithoutSize(reader1["data_type"].ToString());
                            String typeName = reader1["data_type"].ToString().ToLower();
                            bool _validateTypeCol = ValidateTypeColumn(typeName);

                            // Size, type and sourceType are derived as in GetSQLServerMetaData, so
                            // nvarchar with max_length 100 again gives size 50 and type
                            // "nvarchar(50)".
                            if (RENBELIXMapping.GetTypeWithPrecision(typeName))
                                valueCol8 = reader1["precision"].ToString() + "," + reader1["scale"].ToString();
                            else
                            {
                                if (_mapWithoutSize == true)
                                    valueCol8 = "-1";
                                else
                                    valueCol8 = (reader1["max_length"].ToString() == "-1" ? "max" : reader1["max_length"].ToString());

                                if (_validateTypeCol && typeName.StartsWith("n") && valueCol8 != "max")
                                {
                                    if (typeName == "nvarchar" || typeName == "nchar")
                                    {
                                        valueCol8 = (int.Parse(valueCol8) / 2).ToString();
                                    }
                                }
                            }

                            String DsTypeChoosed = _validateTypeCol ? reader1["data_type"].ToString().Trim() + ((valueCol8 != String.Empty && _mapWithoutSize != true) ? "(" + valueCol8 + ")" : "") : "varchar";

                            DsField col = new DsField
                            {
                                name = Default.DSValidColumn(strtempname8),
                                type = DsTypeChoosed,
                                size = valueCol8,
                                precision = reader1["precision"].ToString().Trim(),
                                scale = reader1["scale"].ToString().Trim(),
                                sourceType = DsTypeChoosed,
                                PkOrder = (!String.IsNullOrEmpty(reader1["KeyOrderNr"].ToString()) ? int.Parse(reader1["KeyOrderNr"].ToString()) : 0)
                            };
                            // Here the key flag comes from the key ordinal instead of a bit
                            // column. An exception from PropertyRef.Add is not caught locally, so
                            // it ends the whole read through the outer catch.
                            col.isPk = col.PkOrder > 0;
                            if (col.isPk)
                                table.key.PropertyRef.Add(col.PkOrder, col.name);

                            // Each mapped column is logged with its type, size, precision and
                            // scale under the same debug-level flag as the query.
                            Default.DSUtilLog("                              " + col.name + "     " + col.type + "(" + valueCol8 + ")" + " |" + col.size + "|" + col.precision + "|" + col.scale, "", Default.gAppCnstETLProdNam, 0, false, (Default.gAppFlagDebugLevel_on && Default.vEntity_DebugLevel == 10));
                            table.fields.Add(col);
                        }
                        // Cancelling mid-read returns root with the current table registered but
                        // without its select command.
                        try { Default.cancelToken.Token.ThrowIfCancellationRequested(); }
                        catch (Exception cex) { return root;  }
                    }

                    // The last table has no following table to trigger its select command, so it
                    // is built here. This happens only when the key is in root, the table has
                    // fields and its statement is still empty.
                    if (root.tables.ContainsKey(_rootTableName) && root.tables[_rootTableName].fields.Count > 0 && String.IsNullOrEmpty(root.tables[_rootTableName].statement))
                        root = BuildSelectCommandLine(root, _rootTableName);
                }
            }
            catch (Exception exc)
            {
                Default.DSUtilLog("[DS FATAL ERROR: ERL " + DSToolkit.LineNumber(510).ToString() + "] - " + exc.Message, Default.GetExceptionInformation(exc).ToString(), Default.gAppCnstETLProdNam, 0, false);
            }
            return root;
        }

        /// <summary>
        /// Announces a table in the progress text only when it differs from Default.DSTskTitleInf,
        /// the same check the other readers do inline.
        /// </summary>
        private static void ShowMessageInLoading(DsTable table)
        {
            if (Default.DSTskTitleInf != table.showName)
            {
                Default.DSTskTitleInf = table.showName;
                Default.DSTskEvTbLine += "\r\n " + Default.DSTskTitleInf;
                Default.DSTskEvTbLine = String.Format("Reading information from table {0} structures...", Default.DSTskTitleInf);
            }
        }

        /// <summary>
        /// Matches case-sensitively against columntypesSqlServer, so callers pass the type name
        /// lower-cased; for example, "sysname" is not listed and yields false.
        /// </summary>
        private static bool ValidateTypeColumn(String type)
        {
            return columntypesSqlServer.Contains(type);
        }
        #endregion Get SQLServer MetaData

        #region Get Tables From SQLServer
        /// <summary>
        /// Fills root.tables with the entries of INFORMATION_SCHEMA.TABLES, which include views, as
        /// entries without columns. It builds no select commands and removes no existing keys.
        /// </summary>
        internal static GenericRoot GetSQLServerTablesMetaData(GenericRoot root)
        {
            try
            {
                if (Default.ComandResult.Contains("||"))
                    return root;

                String sql = "SELECT TABLE_CATALOG,TABLE_SCHEMA,TABLE_NAME,TABLE_TYPE FROM INFORMATION_SCHEMA.TABLES";
                String filterValue = null;

                // A multi-tenant warehouse lists only the tenant schema; otherwise every schema is
                // read.
                if (root.isDW == true && Default.vDataWarehouse_MultiTenant.ToString().Contains("1"))
                {
                    filterValue = Default.WhatismySchemaName(Default.dicDataSource[1].vDataSource_Schema) ?? String.Empty;
                    sql += " WHERE LOWER(TABLE_SCHEMA) = @FilterValue";
                }

                using (SqlConnection conn = new SqlConnection(root.ConnString))
                {
                    try { conn.Open();  }
                    catch (Exception ex)
                    {
                        Default.ComandResult = String.Format("||[DS ERROR: SQLServer 0404,{0}] There was an error communicating with the data source (<Alias>). \r\n" +
                        "                        Check your credentials and try again. If this error persists, contact your data base administrator. - {1}", DSToolkit.LineNumber(552), ex.Message);
                        return root;
                    }

                    SqlCommand command = new SqlCommand(sql, conn);
                    if (filterValue != null)
                        command.Parameters.AddWithValue("@FilterValue", filterValue);
                    SqlDataReader reader = command.ExecuteReader();

                    while (reader.Read())
                    {
                        DsTable table = new DsTable { name = reader["TABLE_NAME"].ToString(), schema = reader["TABLE_SCHEMA"].ToString(), fields = new List<DsField>() };
                        table.showName = String.IsNullOrEmpty(table.schema) ? String.Format("[{0}]", table.name) : String.Format("[{0}].[{1}]", table.schema, table.name);

                        // Ignorable schemas are skipped only for a multi-tenant warehouse. Schemas
                        // containing "zpelvotor" are skipped for any warehouse.
                        if (!(BaseMetaData.IsDataWarehouseMultitenant() && root.isDW && BaseMetaData.IsSchemaIgnorable(table)))
                        {
                            if (!(root.isDW && ((String)table.schema).ToLower().Contains("zpelvotor")))
                            {
                                // Entries are keyed by the unbracketed display name, and when that
                                // starts with "dbo." the prefix is removed, so "dbo.orders" is
                                // stored as "orders".
                                String _rootTableName = Default.DSUnBracket(table.showName);
                                if (_rootTableName.StartsWith("dbo."))
                                    _rootTableName = _rootTableName.Replace("dbo.", "");
                                // An existing key is overwritten by the new entry, whose field
                                // list is empty, so columns read earlier for that table are no
                                // longer in root.
                                if (root.tables.ContainsKey(_rootTableName))
                                    root.tables[_rootTableName] = table;
                                else
                                    root.tables.Add(_rootTableName, table);

                                if (Default.DSTskTitleInf != table.showName)
                                {
                                    Default.DSTskTitleInf = table.showName;
                                    Default.DSTskEvTbLine += "\r\n " + Default.DSTskTitleInf;
                                    Default.DSTskEvTbLine = String.Format("Reading information from table {0} structures...", Default.DSTskTitleInf);
                                }
                                // Cancelling returns root with the tables added so far and leaves
                                // the progress line as last set, since it is cleared only after a
                                // full read.
                                try { Default.cancelToken.Token.ThrowIfCancellationRequested(); }
                                catch (Exception cex) { return root; }
                            }
                        }
                    }
                }
                Default.DSTskEvTbLine = "";
            }
            catch (Exception exc)
            {
                // Errors are logged, and root is returned with the tables added before the
                // failure.
                Default.DSUtilLog("[DS ERROR: ERL " + DSToolkit.LineNumber(604).ToString() + "] - " + exc.Message, Default.GetExceptionInformation(exc).ToString(), Default.gAppCnstETLProdNam, 1);
            }
            return root;
        }
        #endregion Get Tables From SQLServer
    }
}
