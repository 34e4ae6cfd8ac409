/*
 * Reads table, view and column metadata from an ODBC data source into a GenericRoot and writes a
 * SELECT statement for each table. GetOdbcMetaData opens a connection and lists tables and views,
 * optionally narrowed to one name. It then reads columns for the matching entries and hands the
 * root to BuildSelectCommandLineODBC, which calls JoinnigFieldsODBC per table.
 * GetOdbcTablesMetaData lists tables and views only, with empty field lists and no statements.
 * Both rely on shared state in Default: ComandResult as a stop marker, the progress strings
 * DSTskTitleInf and DSTskEvTbLine, and cancelToken, which ends a run early and returns whatever
 * the root holds so far.
 */
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Text;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// All members are static. State is carried only by the GenericRoot that is passed in and
    /// returned, and by the shared fields on Default.
    /// </summary>
    class RENBELIXOdbcMetaData : BaseMetaData
    {
        // Mono's System.Data lacks the ODBC schema collections that GetSchema reads; the stand-in
        // embedded from stubs/OdbcMetaData is handed over when it is asked for (not on .NET).
        static RENBELIXOdbcMetaData()
        {
            // A static constructor runs once, before the class is first used, so the handler is
            // added to the AppDomain only once. Any other resource name gets null, which leaves
            // resolution to other handlers or lets it fail as usual.
            AppDomain.CurrentDomain.ResourceResolve += (s, e) => e.Name == "System.Data.Odbc.OdbcMetaData.xml" ? typeof(RENBELIXOdbcMetaData).Assembly : null;
        }

        /// <summary>
        /// Returns the same root it was given, filled with tables, views, fields and statements. On
        /// a connection failure, cancellation or a caught error, it returns whatever was gathered
        /// up to that point.
        /// </summary>
        public static GenericRoot GetOdbcMetaData(GenericRoot root, string _tableName)
        {
            // A failed connect (see the catch on cnn.Open) writes a message starting with "||"
            // into ComandResult. That makes this call, and every later call to either loader,
            // return the root untouched.
            if (Default.ComandResult.Contains("||")) { return root; }//Stopper code
            // These are the ODBC catalog column names read from each schema row for the object
            // name and its owning schema.
            string tableName = "TABLE_NAME", tableSchema = "TABLE_SCHEM";
            // When true, names pass through Default.DSValidColumn. IsMongoDb can turn it off, in
            // which case names are used as the driver returns them.
            bool Flgmark = true;
            string tp = _tableName;
            try
            {
                if (_tableName != string.Empty)
                {
                    string[] arr = _tableName.Split('.');
                    // Only the part after the first dot is kept as the name used for restrictions
                    // and matching. For example, "sales.Orders" gives "Orders", "a.b.c" gives "b",
                    // and "Orders" stays "Orders".
                    tp = arr.Length <= 1 ? arr[0] : arr[1];
                }
                StringBuilder sb = new StringBuilder();

                using (OdbcConnection cnn = new OdbcConnection(root.ConnString))
                {
                    // The connection error is not thrown. It is stored in ComandResult with the
                    // "||" prefix and the untouched root is returned.
                    try { cnn.Open(); } catch (Exception er_) { Default.ComandResult = string.Format("||[DS ERROR: ODBC 0404,{0}] There was an error communicating with the data source (<Alias>). Check your credentials and try again. If this error persists, contact your data base administrator.\r\n\r\n- {1}", DSToolkit.LineNumber(), er_.Message); return root; }
                    Flgmark = IsMongoDb(Flgmark, cnn);

                    DataTable dtbSchema = null;
                    // The slots follow the ODBC catalog order of catalog, schema and table. A null
                    // slot leaves that part unrestricted.
                    string[] restrictions = new string[3];

                    // For Oracle drivers the schema slot is set to the connecting user, so only
                    // that user's objects are listed. Other drivers get no schema filter.
                    if (IsOracle(cnn))
                    {
                        restrictions[1] = root.user; //set the user id in the restriction
                        if (_tableName != "") { restrictions[2] = tp; } //set the tablename in the restriction
                        dtbSchema = cnn.GetSchema("Tables", restrictions);
                    }
                    else 
                    { 
                        // An empty name lists every table. Otherwise only the table slot is
                        // restricted, to tp.
                        if (_tableName == "")
                            dtbSchema = cnn.GetSchema("Tables"); 
                        else
                        { 
                            restrictions[2] = tp; //set the tablename in the restriction
                            dtbSchema = cnn.GetSchema("Tables", restrictions); 
                        }
                    }
                    // The second column of each row, normally the schema, is compared
                    // case-insensitively. Rows whose value is "sys" or "system" are skipped.
                    foreach (DataRow item in dtbSchema.Rows)
                    {                        
                        //get the Tables except of system ones
                        if (item.ItemArray[1].ToString().ToLower() == "sys" || item.ItemArray[1].ToString().ToLower() == "system")
                        {

                        }
                        else
                        {
                            DsTable table = new DsTable();
                            table.name = item[tableName].ToString().Trim();

                            // Some drivers return no schema column, and then table.schema stays
                            // unset and the show name is the bare table name.
                            if (dtbSchema.Columns.Contains(tableSchema)) //check if the schema column exists
                            {
                                table.schema = item[tableSchema].ToString().Trim();
                                
                            }

                            table.fields = new List<DsField>();

                            // The show name is "schema.name", or just "name" when the schema is
                            // empty, with each part passed through DSValidColumn when Flgmark is
                            // set. For example, schema "dbo" and name "Orders" with Flgmark false
                            // give "dbo.Orders".
                            string tbShowName = string.IsNullOrEmpty(table.schema) ? (Flgmark ? Default.DSValidColumn(table.name) : table.name) : (Flgmark ? Default.DSValidColumn(table.schema) + "." + Default.DSValidColumn(table.name) : table.schema + "." + table.name);
                            
                            table.showName = tbShowName;
                            // The progress text is only rewritten when the table changes. The
                            // second assignment replaces the first, so DSTskEvTbLine ends up
                            // holding the single "Reading information from table ..." line.
                            if (Default.DSTskTitleInf != table.showName)
                            {
                                Default.DSTskTitleInf = table.showName;
                                Default.DSTskEvTbLine = Default.DSTskEvTbLine + "\r\n " + Default.DSTskTitleInf;
                                Default.DSTskEvTbLine = "Reading information from table " + Default.DSTskTitleInf + " structures...";
                            }
                            // A cancelled token throws, and the catch returns at once. Tables
                            // inserted so far stay in root, but no columns are read and no
                            // statements are built.
                            try { var token = Default.cancelToken.Token; token.ThrowIfCancellationRequested(); }
                            catch (Exception) { return root; }

                            if (Default.gAppFlagDebugMapping_on)
                            {
                                Default.DSDebugMode("                - " + table.showName);
                            }
                            
                            // Adding the entry to the root dictionary is left to
                            // InsertTableInRoot, unlike the view listing in GetOdbcTablesMetaData,
                            // which writes root.tables directly.
                            var err = InsertTableInRoot(root, table);                            
                        }
                    }

                    //View building
                    DataTable dtbSchemaViews = null;
                    // Views are listed with the same restrictions array, so the schema and name
                    // filters chosen for tables apply here too.
                    if (IsOracle(cnn))
                    {
                        restrictions[1] = root.user; //set the user id in the restriction
                        if (_tableName != "") { restrictions[2] = tp; } //set the tablename in the restriction
                        dtbSchemaViews = cnn.GetSchema("Views", restrictions);
                    }
                    else
                    {
                        if (_tableName == "")
                            dtbSchemaViews = cnn.GetSchema("Views");
                        else
                        {
                            restrictions[2] = tp; //set the tablename in the restriction
                            dtbSchemaViews = cnn.GetSchema("Views", restrictions);
                        }
                    }
                    // The skip list for views differs from the one for tables:
                    // "information_schema" is skipped instead of "system".
                    foreach (DataRow item in dtbSchemaViews.Rows)
                    {
                        //get the Views except of system ones
                        if (item.ItemArray[1].ToString().ToLower() == "sys" || item.ItemArray[1].ToString().ToLower() == "information_schema")
                        { }
                        else
                        {
                            DsTable table = new DsTable();
                            table.name = item[tableName].ToString().Trim();

                            // The schema-column check reads the Tables result rather than the
                            // Views one. The view's schema is taken only when the Tables result
                            // has that column.
                            if (dtbSchema.Columns.Contains(tableSchema)) //check if the schema column exists
                            {
                                table.schema = item[tableSchema].ToString().Trim();

                            }

                            table.fields = new List<DsField>();

                            string tbShowName = string.IsNullOrEmpty(table.schema) ? (Flgmark ? Default.DSValidColumn(table.name) : table.name) : (Flgmark ? Default.DSValidColumn(table.schema) + "." + Default.DSValidColumn(table.name) : table.schema + "." + table.name);

                            table.showName = tbShowName;
                            if (Default.DSTskTitleInf != table.showName)
                            {
                                Default.DSTskTitleInf = table.showName;
                                Default.DSTskEvTbLine = Default.DSTskEvTbLine + "\r\n " + Default.DSTskTitleInf;
                                Default.DSTskEvTbLine = "Reading information from table " + Default.DSTskTitleInf + " structures...";
                            }
                            try { var token = Default.cancelToken.Token; token.ThrowIfCancellationRequested(); }
                            catch (Exception) { return root; }

                            if (Default.gAppFlagDebugMapping_on)
                            {
                                Default.DSDebugMode("                - " + table.showName);
                            }

                            var err = InsertTableInRoot(root, table);
                        }
                    }

                    // Progress text is cleared so that the column pass below starts reporting from
                    // the first table again.
                    Default.DSTskEvTbLine = string.Empty;
                    Default.DSTskTitleInf = string.Empty;
                    //reading columns from table
                    string msg = string.Empty;

                    // These hold the numbers parsed from each column row. They are passed by ref
                    // to SetOdbcTypeToDW, and msg is shared with it across all columns.
                    int precision = 0, scale = 0, size = 0;
                    // IsMongoDb is passed the current Flgmark, which it returns unchanged unless a
                    // marker matches. If reading ServerVersion throws, it returns true.
                    Flgmark = IsMongoDb(Flgmark, cnn);
                    // Every entry in root.tables is visited, including any that were already in
                    // the root passed in.
                    foreach (var item in root.tables)
                    {
                        try
                        {
                            // With no name requested, tp is set to each entry's own name so that
                            // every entry matches the check below. With a name, only entries whose
                            // name equals tp get columns.
                            if (_tableName == string.Empty)
                            {
                                tp = item.Value.name;
                            }

                            try //check the _table name
                            {
                                if (tp == item.Value.name)
                                {
                                    DataTable tbColumn;

                                    // Columns are requested by table name and, when known, by
                                    // schema, with the catalog left open.
                                    tbColumn = cnn.GetSchema("Columns", new string[] { null, string.IsNullOrEmpty(item.Value.schema) ? null : item.Value.schema, tp });
                                    // Each row describes one column of the table.
                                    foreach (DataRow row in tbColumn.Rows)
                                    {
                                       
                                        try
                                        {
                                            // Fallbacks are chosen by which catalog columns the
                                            // driver returns. Size comes from COLUMN_SIZE, else
                                            // PRECISION, else "255". Precision comes from
                                            // BUFFER_LENGTH, else LENGTH, else "0". Scale comes
                                            // from a non-empty DECIMAL_DIGITS, else a non-empty
                                            // SCALE, else "0". For example, COLUMN_SIZE 10,
                                            // BUFFER_LENGTH 12 and a null DECIMAL_DIGITS, with no
                                            // SCALE column, give size 10, precision 12 and scale
                                            // 0.
                                            DsField mappingField = new DsField()
                                            {
                                                name = Flgmark ? Default.DSValidColumn(row["COLUMN_NAME"].ToString().Trim()) : row["COLUMN_NAME"].ToString().Trim(),
                                                size = (tbColumn.Columns.Contains("COLUMN_SIZE") ? row["COLUMN_SIZE"].ToString() :
                                                            tbColumn.Columns.Contains("PRECISION") ? row["PRECISION"].ToString() : "255"),
                                                precision = (tbColumn.Columns.Contains("BUFFER_LENGTH") ? row["BUFFER_LENGTH"].ToString() :
                                                            tbColumn.Columns.Contains("LENGTH") ? row["LENGTH"].ToString() : "0"),
                                                scale = (tbColumn.Columns.Contains("DECIMAL_DIGITS") && !string.IsNullOrEmpty(row["DECIMAL_DIGITS"].ToString()) ? row["DECIMAL_DIGITS"].ToString() :
                                                            tbColumn.Columns.Contains("SCALE") && !string.IsNullOrEmpty(row["SCALE"].ToString()) ? row["SCALE"].ToString() : "0"),
                                            };
                                            //source native type name
                                            mappingField.sourceType = row["TYPE_NAME"].ToString();
                                            // int.Parse throws on an empty string, which is what a
                                            // null catalog value gives through ToString. The catch
                                            // below then drops this column before it is added.
                                            precision = int.Parse(mappingField.precision);
                                            scale = int.Parse(mappingField.scale);
                                            size = int.Parse(mappingField.size);

                                            // Only the returned type is stored on the field. The
                                            // ref values are not copied back into mappingField
                                            // here.
                                            mappingField.type = DSCODBCLoad.SetOdbcTypeToDW(mappingField.name, ref size, ref precision, ref scale, ref msg, mappingField.sourceType);

                                            // A field is only added after every parse and the type
                                            // mapping succeed.
                                            item.Value.fields.Add(mappingField);
                                        }
                                        catch (Exception)
                                        {
                                            // On a failure the whole column result set is written
                                            // to the log, and the loop moves on to the next column
                                            // row.
                                            StoreLog(sb, cnn, tbColumn);
                                            continue;
                                        }

                                        //table message keep alive
                                        if (Default.DSTskTitleInf != item.Value.showName)
                                        {
                                            Default.DSTskTitleInf = item.Value.showName;
                                            Default.DSTskEvTbLine = Default.DSTskEvTbLine + "\r\n " + Default.DSTskTitleInf;
                                            Default.DSTskEvTbLine = "Reading information from table " + Default.DSTskTitleInf + " structures...";
                                        }

                                        //detect cancellationpending and stop operation 
                                        try { var token = Default.cancelToken.Token; token.ThrowIfCancellationRequested(); }
                                        catch (Exception) { return root; }
                                    }

                                }
                            }
                            catch (Exception err)
                            {
                                // A failure while reading one table's columns is logged, and the
                                // loop continues with the next table.
                                Default.DSUtilLog("Undetermined failure in mapping the columns of table(" + tp + ").", Default.GetExceptionInformation(err).ToString(), Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, false, true);

                            }
                        }
                        catch (Exception err)
                        {
                            Default.DSUtilLog("Undetermined failure in mapping the columns of a table.", Default.GetExceptionInformation(err).ToString(), Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, false, true);
                        }
                    }
                }

                // When one table was requested, statements are built per key. Otherwise they are
                // built for all tables in a single call.
                if (_tableName != string.Empty)
                {
                    //load statements
                    try
                    {
                        foreach (var table in root.tables.ToList())
                        {
                            // The key is the unbracketed show name with the "dbo." text removed.
                            // For example, "[dbo].[Orders]" becomes "Orders" once DSUnBracket has
                            // stripped the brackets.
                            string tableKey = Default.DSUnBracket(table.Value.showName, false);
                            if (tableKey.StartsWith("dbo.")) { tableKey = tableKey.Replace("dbo.", ""); }
                            // A key not present in root.tables makes the indexer throw inside
                            // BuildSelectCommandLineODBC, where it is logged and no statement is
                            // set for that table.
                            root = BuildSelectCommandLineODBC(root, tableKey); //Statements are builded for each table
                        }
                    }
                    catch (Exception er)
                    {
                        Default.DSUtilLog("[DS ERROR: root 201 " + DSToolkit.LineNumber() + "] - " + er.Message, Default.GetExceptionInformation(er).ToString(), Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, false, true);
                    }
                }
                else
                {
                    root = BuildSelectCommandLineODBC(root); //Statements are builded for each table
                }
            }
            catch (Exception err)
            {
                // Any error not caught further in is logged, and the partly filled root is still
                // returned.
                Default.DSUtilLog("[DS ERROR: ODBC 0131 " + DSToolkit.LineNumber() + "] - " + err.Message,Default.GetExceptionInformation(err).ToString(), Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, false, true);
            }

            return root;
        }
        /// <summary>
        /// An empty tablekey builds statements for every table. Otherwise only
        /// root.tables[tablekey] gets one.
        /// </summary>
        static GenericRoot BuildSelectCommandLineODBC(GenericRoot root, string tablekey = "")
        {
            StringBuilder sbCmdLine = new StringBuilder();
            // The delimiter settings are read from Default.dicDataSource before the try. A root.PK
            // missing from that dictionary therefore throws to the caller.
            bool delimiterColumn = Default.dicDataSource[root.PK].vDataSource_DelimiterColumnName == 1;
            bool delimiterTable = Default.dicDataSource[root.PK].vDataSource_DelimiterTableName == 1;
            // An empty configured delimiter falls back to square brackets.
            string delimiterLeft = string.IsNullOrEmpty(Default.dicDataSource[root.PK].vDataSource_DelimiterLeftChar) ? "[" : Default.dicDataSource[root.PK].vDataSource_DelimiterLeftChar;
            string delimiterRight = string.IsNullOrEmpty(Default.dicDataSource[root.PK].vDataSource_DelimiterRightChar) ? "]" : Default.dicDataSource[root.PK].vDataSource_DelimiterRightChar;
                       
            try
            {
                if (string.IsNullOrEmpty(tablekey))
                {
                    // One builder is shared by all tables. JoinnigFieldsODBC clears it after each
                    // table, which keeps one table's text out of the next statement.
                    foreach (var element in root.tables)
                    {
                        JoinnigFieldsODBC(sbCmdLine, element.Value, delimiterLeft, delimiterRight, delimiterColumn, delimiterTable);
                    }
                }
                else
                {
                    DsTable table = root.tables[tablekey];
                    JoinnigFieldsODBC(sbCmdLine, table, delimiterLeft, delimiterRight, delimiterColumn, delimiterTable);
                }
            }
            catch (Exception er)
            {
                Default.DSUtilLog("[DS ERROR: ERL 316*] - " + er.Message + " - " + er.StackTrace, Default.GetExceptionInformation(er).ToString(), Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, false, false);
            }

            return root;
        }
        /// <summary>
        /// Writes table.statement as a SELECT of every field followed by a FROM clause. Each column
        /// is placed on its own indented line.
        /// </summary>
        private static void JoinnigFieldsODBC(StringBuilder sbCmdLine, DsTable table, string delimiterLeft, string delimiterRight, bool delimiterColumn, bool delimiterTable)
        {
            try
            {
                sbCmdLine.AppendLine("SELECT ");

                //the fields may need to be sorted
                if (Default.vStatement_Sort) { table.fields.Sort(); }
                foreach (var field in table.fields)
                {
                    // With column delimiting on, the configured characters wrap each name. With it
                    // off, square brackets are still used.
                    if (delimiterColumn)
                    {
                        sbCmdLine.Append("          " + delimiterLeft);
                        sbCmdLine.Append(field.name);
                        sbCmdLine.AppendLine(delimiterRight + ",");
                    }
                    else
                    {
                        sbCmdLine.Append("          [");
                        sbCmdLine.Append(field.name);
                        sbCmdLine.AppendLine("],");
                    }
                }

                // Trimming removes the trailing line break, and TrimEnd then drops the comma after
                // the last column. For columns a and b this gives "SELECT", then "[a],", then
                // "[b]" on the last line.
                var st = sbCmdLine.ToString().Trim().TrimEnd(',');
                // The builder is refilled with only the trimmed column list, so the FROM clause is
                // appended to clean text.
                sbCmdLine.Clear();
                sbCmdLine.AppendLine(st);
                sbCmdLine.AppendLine("  FROM ");
                sbCmdLine.Append(" ");
                if (delimiterTable)
                {
                    sbCmdLine.Append("          " + delimiterLeft);
                    string tmptbl = table.schema + "." + table.name;
                    // Only the first "schema." becomes "schema].[". For example, "dbo.Orders"
                    // wrapped in brackets gives "[dbo].[Orders]". The inner separator uses the
                    // configured delimiters.
                    sbCmdLine.Append(string.IsNullOrEmpty(table.schema) ? table.name : tmptbl.Replace(table.schema + ".", table.schema + delimiterRight + "." + delimiterLeft)); //bug fix for cases when the schema is similar to tablename. Eg [AdventureWorksCompany]
                    sbCmdLine.AppendLine(delimiterRight);
                }
                else
                {
                    // With table delimiting off, square brackets are used whatever the configured
                    // characters are, and no line break follows the closing bracket.
                    sbCmdLine.Append("          [");
                    string tmptbl = table.schema + "." + table.name;
                    sbCmdLine.Append(string.IsNullOrEmpty(table.schema) ? table.name : tmptbl.Replace(table.schema + ".", table.schema + "].[")); //bug fix for cases when the schema is similar to tablename. Eg [AdventureWorksCompany]
                    sbCmdLine.Append("]");
                }

                st = sbCmdLine.ToString();
                // Doubled brackets from names that already carry brackets are collapsed, for
                // example "[[Orders]]" to "[Orders]". A "[dbo]." prefix is removed. These
                // replacements only apply to square brackets.
                table.statement = st.Replace("[[", "[").Replace("]]", "]").Replace("[dbo].", "");

                // Clearing here leaves the shared builder empty for the next table.
                sbCmdLine.Clear();
            }
            catch (Exception)
            {
                // Any exception while building, including one from Sort, leaves a bracketed
                // "Select * From" statement for the table instead.
                table.statement = (@"Select * From [" + (string.IsNullOrEmpty(table.schema) ? table.name : table.schema + @"].[" + table.name) + "]").Replace("[[", "[").Replace("]]", "]").Replace("[dbo].", "");
                sbCmdLine.Clear();
            }
        }
        /// <summary>
        /// Lists tables and views into root with empty field lists, without reading columns or
        /// building statements. It uses the same stop marker, cancellation and progress text as
        /// GetOdbcMetaData.
        /// </summary>
        internal static GenericRoot GetOdbcTablesMetaData(GenericRoot root)
        {
            if (Default.ComandResult.Contains("||")) { return root; }//Stopper code



            bool Flgmark = true;

            string tableName = "TABLE_NAME", tableSchema = "TABLE_SCHEM";
            StringBuilder sb = new StringBuilder();



            try

            {
                using (OdbcConnection cnn = new OdbcConnection(root.ConnString))
                {

                    try { cnn.Open(); } catch (Exception er_) { Default.ComandResult = string.Format("||[DS ERROR: ODBC 0404,{0}] There was an error communicating with the data source (<Alias>). Check your credentials and try again. If this error persists, contact your data base administrator.\r\n\r\n- {1}", DSToolkit.LineNumber(), er_.Message); return root; }



                    Flgmark = IsMongoDb(Flgmark, cnn);



                    DataTable dtbSchema = null;

                    string[] restrictions = new string[3];



                    if (IsOracle(cnn))
                    {

                        // Oracle listings are limited to the connecting user's schema. Other
                        // drivers pass an all-null restriction array, which lists everything.
                        restrictions[1] = root.user;
                        dtbSchema = cnn.GetSchema("Tables", restrictions);

                    }
                    else
                    {

                        dtbSchema = cnn.GetSchema("Tables", restrictions);



                    }



                    foreach (DataRow item in dtbSchema.Rows)
                    {

                        // Only "sys" is skipped here. Rows with "system" in the second column are
                        // kept, unlike in GetOdbcMetaData.
                        if (item.ItemArray[1].ToString().ToLower() == "sys")
                        {

                        }
                        else
                        {
                            try
                            {
                                DsTable table = new DsTable();
                                table.name = item[tableName].ToString().Trim();

                                if (dtbSchema.Columns.Contains(tableSchema))
                                {
                                    table.schema = item[tableSchema].ToString().Trim();





                                }



                                table.fields = new List<DsField>();



                                // Show names are built with the same rule as in GetOdbcMetaData:
                                // "schema.name", or "name", with DSValidColumn applied when
                                // Flgmark is set.
                                string tbShowName = string.IsNullOrEmpty(table.schema) ? (Flgmark ? Default.DSValidColumn(table.name) : table.name) : (Flgmark ? Default.DSValidColumn(table.schema) + "." + Default.DSValidColumn(table.name) : table.schema + "." + table.name);



                                table.showName = tbShowName;

                                if (Default.DSTskTitleInf != table.showName)
                                {
                                    Default.DSTskTitleInf = table.showName;
                                    Default.DSTskEvTbLine = Default.DSTskEvTbLine + "\r\n " + Default.DSTskTitleInf;
                                    Default.DSTskEvTbLine = "Reading information from table " + Default.DSTskTitleInf + " structures...";

                                }
                                try { var token = Default.cancelToken.Token; token.ThrowIfCancellationRequested(); }
                                catch (Exception) { return root; }



                                if (Default.gAppFlagDebugMapping_on)
                                {

                                    Default.DSDebugMode("                - " + table.showName);

                                }


                                try
                                {
                                    var err = InsertTableInRoot(root, table);

                                }
                                catch (Exception)
                                {
                                    // A failed insert logs the whole Tables result set and
                                    // continues with the next row.
                                    StoreLog(sb, cnn, dtbSchema);
                                }

                            }
                            catch (Exception)
                            {

                                StoreLog(sb, cnn, dtbSchema);
                            }





                        }

                    }
                    //View-one
                    DataTable dtbSchemasView = null;

                    if (IsOracle(cnn))
                    {
                        restrictions[1] = root.user;
                        dtbSchemasView = cnn.GetSchema("Views", restrictions);
                    }
                    else
                    {
                        // Views use the same restriction array as tables: the user's schema for
                        // Oracle, and no filter for other drivers.
                        dtbSchemasView = cnn.GetSchema("Views", restrictions);
                    }

                    foreach (DataRow item in dtbSchemasView.Rows)
                    {
                        if ((item.ItemArray[1].ToString().ToLower() == "sys" || item.ItemArray[1].ToString().ToLower() == "information_schema"))
                        {
                            //Don't use
                        }
                        else
                        {
                            try
                            {
                                DsTable table = new DsTable();
                                table.name = item[tableName].ToString().Trim();

                                if (dtbSchema.Columns.Contains(tableSchema))
                                {
                                    table.schema = item[tableSchema].ToString().Trim();
                                }

                                table.fields = new List<DsField>();
                                string tbShowName = string.IsNullOrEmpty(table.schema) ? (Flgmark ? Default.DSValidColumn(table.name) : table.name) : (Flgmark ? Default.DSValidColumn(table.schema) + "." + Default.DSValidColumn(table.name) : table.schema + "." + table.name);
                                table.showName = tbShowName;

                                if (Default.DSTskTitleInf != table.showName)
                                {
                                    Default.DSTskTitleInf = table.showName;
                                    Default.DSTskEvTbLine = Default.DSTskEvTbLine + "\r\n " + Default.DSTskTitleInf;
                                    Default.DSTskEvTbLine = "Reading information from table " + Default.DSTskTitleInf + " structures...";

                                }
                                try { var token = Default.cancelToken.Token; token.ThrowIfCancellationRequested(); }
                                catch (Exception) { return root; }



                                if (Default.gAppFlagDebugMapping_on)
                                {

                                    Default.DSDebugMode("                - " + table.showName);

                                }
                                try
                                {
                                    // Views are keyed by their unbracketed bare name without the
                                    // schema. A view whose key is already present replaces that
                                    // entry rather than raising a duplicate-key error.
                                    string viewKey = Default.DSUnBracket(table.name, false);
                                    if (root.tables.ContainsKey(viewKey))
                                    {
                                        root.tables[viewKey] = table;
                                    }
                                    else
                                    {
                                        root.tables.Add(viewKey, table);
                                    }
                                }
                                catch (Exception)
                                {
                                    StoreLog(sb, cnn, dtbSchemasView);
                                }

                            }
                            catch (Exception)
                            {

                                // Any failure building a view entry logs the whole Views result
                                // set, and the loop carries on with the next row.
                                StoreLog(sb, cnn, dtbSchemasView);
                            }
                        }
                    }
                }

                // This is reached after a full listing or after a caught error. Returns on
                // cancellation or a connect failure skip it and leave the progress text set.
                Default.DSTskEvTbLine = string.Empty;

                Default.DSTskTitleInf = string.Empty;



            }

            catch (Exception err)

            {
                Default.DSUtilLog("[DS ERROR: ODBC 0212 " + DSToolkit.LineNumber() + "] - " + err.Message, Default.GetExceptionInformation(err).ToString(), Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, false, true);

            }



            return root;

        }
        /// <summary>
        /// This is a case-insensitive substring test on the driver file name, so any driver name
        /// containing "ora" counts as Oracle.
        /// </summary>
        public static bool IsOracle(OdbcConnection conn)
        {
            return conn.Driver.ToLower().Contains("ora");
        }
        /// <summary>
        /// The log text builds up in sb and sb is never cleared, so each call re-logs everything
        /// appended by earlier calls with the same builder. When dt has no rows, only the earlier
        /// text is logged.
        /// </summary>
        static void StoreLog(StringBuilder sb, OdbcConnection cnn, DataTable dt)
        {
            if (dt.Rows.Count > 0)
            {

                sb.Append("Line number:"); sb.AppendLine(DSToolkit.LineNumber().ToString());
                sb.Append("Driver version:");
                // The driver name is lower-cased and ".dll" is removed before the server version
                // is appended.
                sb.AppendLine(cnn.Driver.ToLower().Replace(".dll", "") + " - " + cnn.ServerVersion);
                // A header of column names is written, then a rule line, then one "|"-separated
                // line per row.
                foreach (DataColumn column in dt.Columns)
                {
                    sb.Append(column.ColumnName);
                    sb.Append(" | ");
                }

                sb.AppendLine(" ");
                sb.AppendLine("-----------------------------------------------------------------------------------------");
                foreach (DataRow aRow in dt.Rows)
                {
                    foreach (object aColumn in aRow.ItemArray)
                    {
                        sb.Append(aColumn);
                        sb.Append(" | ");
                    }

                    sb.AppendLine();
                }
            }

            Default.DSlogNow(sb.ToString());

        }

        /// <summary>
        /// Returns false when the server version text contains either tested marker, otherwise the
        /// incoming value. If reading ServerVersion throws, the result is true whatever value was
        /// passed in.
        /// </summary>
        private static bool IsMongoDb(bool Flgmark, OdbcConnection cnn)
        {
            try
            {
                //Mongo engine & Simba driver
                if (cnn.ServerVersion.ToString().ToLower().Contains("mongo"))
                {
                    Flgmark = false;
                }
                else if (cnn.ServerVersion.ToString().ToLower().Contains("simba"))
                {
                    Flgmark = false;
                }
            }
            catch (Exception)
            {
                Flgmark = true;
            }

            return Flgmark;
        }


    }
}
