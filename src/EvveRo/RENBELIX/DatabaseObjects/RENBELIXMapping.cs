using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using EvveRo.RENBELIX.Model;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    /// <summary>
    /// Column mapping of a statement: its source columns (vStamentColumnsList), the control column
    /// list "[a],[b]" (Work_CtrlColumnSList / Work_CtrlColumnName / Work_CtrlColumnType) and the
    /// Work_Load* texts that RefreshTable puts into CREATE TABLE and INSERT ... SELECT.
    /// </summary>
    public static class RENBELIXMapping
    {
        // Clause words that Light_Statement writes in upper case (the callers look for " AS ", "FROM", "ORDER BY"...).
        static readonly string[] ClauseWords = { "SELECT", "FROM", "WHERE", "JOIN", "INNER", "LEFT", "RIGHT", "OUTER", "FULL", "CROSS", "ON", "AS", "GROUP", "ORDER", "BY", "HAVING", "UNION", "ALL", "DISTINCT", "TOP", "WITH", "INTO" };
        static readonly string[] Keywords = ClauseWords.Concat(new[] { "AND", "OR", "NOT", "IN", "IS", "NULL", "CASE", "WHEN", "THEN", "ELSE", "END", "LIKE", "BETWEEN", "ASC", "DESC", "EXISTS" }).ToArray();
        static readonly string[] SizelessTypes = { "bigint", "int", "integer", "smallint", "tinyint", "mediumint", "bit", "bool", "boolean", "date", "datetime", "smalldatetime", "datetimeoffset", "time", "timestamp", "timestamptz", "year", "money", "smallmoney", "float", "real", "double", "double precision", "single", "text", "ntext", "tinytext", "mediumtext", "longtext", "image", "xml", "json", "jsonb", "uniqueidentifier", "uuid", "sql_variant", "geography", "geometry", "hierarchyid", "int2", "int4", "int8", "float4", "float8", "serial", "bigserial", "bytea", "clob", "nclob", "blob", "tinyblob", "mediumblob", "longblob", "long", "binary_float", "binary_double", "rowversion", "sysname" };
        static readonly StringBuilder InfoStructure = new StringBuilder();
        static readonly HashSet<string> MappedNow = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        #region text helpers
        static string Unb(string s) => (s ?? "").Trim().Trim('[', ']', '"', '`', '\'').Trim();

        static string Br(string s) => "[" + Unb(s) + "]";

        static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$';

        /// <summary>Walks s and gives, for every position, whether it lies at parenthesis depth 0 outside quotes and brackets.</summary>
        static bool[] TopLevel(string s)
        {
            var top = new bool[s.Length];
            int depth = 0; char close = '\0';
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (close != '\0') { top[i] = false; if (c == close) close = '\0'; continue; }
                if (c == '\'') close = '\''; else if (c == '[') close = ']'; else if (c == '"') close = '"'; else if (c == '`') close = '`';
                else if (c == '(') depth++; else if (c == ')') depth--;
                top[i] = depth == 0 && close == '\0' && c != '(' && c != ')';
            }
            return top;
        }

        /// <summary>First case-insensitive whole-word occurrence of word at depth 0, or -1.</summary>
        static int IndexOfWord(string s, string word, int start = 0)
        {
            if (string.IsNullOrEmpty(s) || string.IsNullOrEmpty(word)) return -1;
            var top = TopLevel(s);
            for (int i = s.IndexOf(word, start, StringComparison.OrdinalIgnoreCase); i >= 0; i = s.IndexOf(word, i + 1, StringComparison.OrdinalIgnoreCase))
            {
                int e = i + word.Length;
                if (top[i] && (i == 0 || !IsWordChar(s[i - 1]) || !IsWordChar(word[0])) && (e >= s.Length || !IsWordChar(s[e]) || !IsWordChar(word[word.Length - 1])))
                    return i;
            }
            return -1;
        }

        /// <summary>Splits s at the separator where it stands at depth 0 outside quotes and brackets.</summary>
        static List<string> SplitTopLevel(string s, char sep)
        {
            var parts = new List<string>();
            if (string.IsNullOrEmpty(s)) return parts;
            var top = TopLevel(s);
            int last = 0;
            for (int i = 0; i < s.Length; i++)
                if (s[i] == sep && top[i]) { parts.Add(s.Substring(last, i - last)); last = i + 1; }
            parts.Add(s.Substring(last));
            return parts;
        }

        /// <summary>Name of one select-list item: its alias (AS x, "expr x", x = expr) or the last part of the column name.</summary>
        static string ItemName(string item)
        {
            item = item.Trim();
            int asIdx = -1;
            for (int i = IndexOfWord(item, "AS"); i >= 0; i = IndexOfWord(item, "AS", i + 2)) asIdx = i;
            if (asIdx > 0) return Unb(item.Substring(asIdx + 2));
            int eq = SplitTopLevel(item, '=').Count > 1 ? item.IndexOf('=') : -1;
            if (eq > 0 && Regex.IsMatch(Unb(item.Substring(0, eq)), @"^[\w@#$ ]+$")) return Unb(item.Substring(0, eq));
            var words = SplitTopLevel(item, ' ').Where(w => w.Trim() != "").ToList();
            if (words.Count > 1)
            {
                string prev = words[words.Count - 2].Trim(), lastW = words[words.Count - 1].Trim();
                if (!Regex.IsMatch(prev, @"[-+*/%=<>|&^,]$") && !Keywords.Contains(lastW.ToUpper()) && (Regex.IsMatch(lastW, @"^[\[""'`]") || Regex.IsMatch(Unb(lastW), @"^[^\s()'+\-*/]+$")))
                    return Unb(lastW);
            }
            return CleanName(item);
        }
        #endregion

        /// <summary>
        /// Lightened form of a statement: comments removed, line breaks and tabs turned into single
        /// spaces, SQL clause words in upper case (outside quotes and brackets, and not in the query
        /// part after '?' of an OData address), no trailing ';'.
        /// </summary>
        public static string Light_Statement(string sqlStatement)
        {
            if (string.IsNullOrEmpty(sqlStatement)) return string.Empty;
            var sb = new StringBuilder();
            string s = sqlStatement;
            char close = '\0';
            bool query = false;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (close != '\0') { sb.Append(c); if (c == close) close = '\0'; continue; }
                if (c == '?') query = true;
                if (c == '-' && i + 1 < s.Length && s[i + 1] == '-') { while (i < s.Length && s[i] != '\n') i++; c = ' '; }
                else if (c == '/' && i + 1 < s.Length && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? s.Length : e + 1; c = ' '; }
                else if (c == '\'' || c == '"' || c == '`') close = c; else if (c == '[') close = ']';
                if (c == '\r' || c == '\n' || c == '\t') c = ' ';
                if (c == ' ' && sb.Length > 0 && sb[sb.Length - 1] == ' ') continue;
                if (IsWordChar(c) && (sb.Length == 0 || !IsWordChar(sb[sb.Length - 1])))
                {
                    int e = i; while (e < s.Length && IsWordChar(s[e])) e++;
                    string w = s.Substring(i, e - i);
                    sb.Append(!query && ClauseWords.Contains(w.ToUpper()) ? w.ToUpper() : w);
                    i = e - 1; continue;
                }
                sb.Append(c);
            }
            return sb.ToString().Trim().TrimEnd(';').Trim();
        }

        /// <summary>Text after the first top-level occurrence of word; the whole text when the word is absent.</summary>
        public static string TruncateAfterWord(string text, string word)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            int i = IndexOfWord(text, word.Trim());
            return i < 0 ? text.Trim() : text.Substring(i + word.Trim().Length).Trim();
        }

        /// <summary>Text before the first top-level occurrence of word; the whole text when the word is absent.</summary>
        public static string TruncateBeforeWord(string text, string word)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            int i = IndexOfWord(text, word.Trim());
            return i < 0 ? text.Trim() : text.Substring(0, i).Trim();
        }

        /// <summary>Control column list "[a],[b]" read from the SELECT list by syntax; empty when the list holds a '*'.</summary>
        public static string GetColumnList_byStatement(string sqlStatement, DSStatement stmCurr)
        {
            string s = Light_Statement(sqlStatement);
            int sel = IndexOfWord(s, "SELECT");
            if (sel < 0) return string.Empty;
            int from = IndexOfWord(s, "FROM", sel);
            string list = (from < 0 ? s.Substring(sel + 6) : s.Substring(sel + 6, from - sel - 6)).Trim();
            list = Regex.Replace(list, @"^(DISTINCT\s+|ALL\s+)?(TOP\s*(\(\s*\d+\s*\)|\d+)(\s+PERCENT)?(\s+WITH TIES)?\s+)?", "", RegexOptions.IgnoreCase);
            var names = new List<string>();
            foreach (var item in SplitTopLevel(list, ','))
            {
                if (item.Trim() == "*" || item.Trim().EndsWith(".*")) return string.Empty;
                string n = ItemName(item);
                if (n != "" && !names.Contains(n, StringComparer.OrdinalIgnoreCase)) names.Add(n);
            }
            return string.Join(",", names.Select(Br));
        }

        /// <summary>Control column list "[a],[b]" from the statement's column mapping held in memory.</summary>
        public static string GetColumnList_byMemo(DSStatement stmCurr)
        {
            return string.Join(",", stmCurr.vStamentColumnsList.Where(c => !string.IsNullOrEmpty(c.SourceColumnName))
                .Select(c => Br(c.SourceColumnName)).Distinct(StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Control column list "[a],[b]" by execution: the columns the source returns for the
        /// statement (schema only), or for file/service sources the dictionary table's fields.
        /// </summary>
        public static string GetColumnList(string sqlStatement, DSStatement stmCurr)
        {
            var names = new List<string>();
            try
            {
                DSDatasource dsd = Default.dicDataSource[stmCurr.vStatement_DataSource_Key];
                string sql = Light_Statement(sqlStatement);
                DataTable schema = new DataTable();
                switch ((DataSource_Type)dsd.vDataSource_TypeID)
                {
                    case DataSource_Type.MSSQL:
                    case DataSource_Type.ODBC:
                    case DataSource_Type.ACCESS:
                        using (DbConnection conn = dsd.vDataSource_TypeID == (int)DataSource_Type.MSSQL ? new SqlConnection(GetStringConnect(dsd.vDataSource_Key))
                               : dsd.vDataSource_TypeID == (int)DataSource_Type.ODBC ? (DbConnection)new OdbcConnection(GetStringConnect(dsd.vDataSource_Key)) : new OleDbConnection(GetStringConnect(dsd.vDataSource_Key)))
                        {
                            conn.Open();
                            var cmd = conn.CreateCommand();
                            cmd.CommandText = sql;
                            cmd.CommandTimeout = 0;
                            using (var rd = cmd.ExecuteReader(CommandBehavior.SchemaOnly))
                                for (int i = 0; i < rd.FieldCount; i++) names.Add(rd.GetName(i));
                        }
                        break;
                    case DataSource_Type.MYSQL:
                        RENBELIXMySqlLoad.GetDataTableFromStatement(sql.Replace("[", "`").Replace("]", "`"), ref schema, dsd.vDataSource_Key);
                        break;
                    case DataSource_Type.POSTGRES:
                        RENBELIXPostgresLoad.GetDataTableFromStatement(Default.DSUnBracket(sql), ref schema, dsd.vDataSource_Key);
                        break;
                    default:
                        string byStatement = GetColumnList_byStatement(sql, stmCurr);
                        if (!string.IsNullOrEmpty(byStatement)) return byStatement;
                        string key = DSStatement.GetOriginalTableFromStatement(stmCurr);
                        if (Default.metadataObj.ContainsKey(dsd.vDataSource_Key) && !Default.metadataObj[dsd.vDataSource_Key].tables.ContainsKey(key) && !string.IsNullOrEmpty(Default.InsTablename))
                            key = Default.InsTablename;
                        if (Default.metadataObj.ContainsKey(dsd.vDataSource_Key) && Default.metadataObj[dsd.vDataSource_Key].tables.ContainsKey(key))
                            names.AddRange(Default.metadataObj[dsd.vDataSource_Key].tables[key].fields.Select(f => f.name));
                        else
                            return GetColumnList_byMemo(stmCurr);
                        break;
                }
                if (schema.Columns.Contains("ColumnName"))
                    foreach (DataRow r in schema.Rows) names.Add(r["ColumnName"].ToString());
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("              " + stmCurr.vStatement_Name_Statement + ", Column list by execution : " + ex.Message, "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on);
                return string.Empty;
            }
            return string.Join(",", names.Where(n => Unb(n) != "").Select(Br).Distinct(StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Builds the control column list of a statement from its SQL text (syntax only) and the
        /// control names and types from it. The list is left empty when the SELECT holds a '*'.
        /// </summary>
        public static void BuildColumnList(string sqlStatement, DSStatement stmCurr)
        {
            stmCurr.Work_CtrlColumnSList = GetColumnList_byStatement(sqlStatement, stmCurr);
            if (!string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList))
                BuildCtrlColumn(stmCurr);
        }

        /// <summary>Control names (unbracketed) and basic types (C/N/I/L/T/D) from Work_CtrlColumnSList.</summary>
        public static void BuildCtrlColumn(DSStatement stmCurr)
        {
            stmCurr.Work_CtrlColumnName = SplitTopLevel(stmCurr.Work_CtrlColumnSList ?? "", ',').Select(CleanName).Where(n => n != "").ToList();
            stmCurr.Work_CtrlColumnType = stmCurr.Work_CtrlColumnName.Select(n => CtrlType(stmCurr, n)).ToList();
            stmCurr.Work_Ctrl_ColumnReset = false;
        }

        /// <summary>A list item without its table prefix and brackets: "t.[Col A]" gives "Col A".</summary>
        static string CleanName(string item)
        {
            var parts = SplitTopLevel((item ?? "").Trim(), '.');
            return Unb(parts[parts.Count - 1]);
        }

        static DSStatementColumns FindColumn(DSStatement stmCurr, string name) =>
            stmCurr.vStamentColumnsList.FirstOrDefault(c => Unb(c.SourceColumnName).Equals(Unb(name), StringComparison.OrdinalIgnoreCase))
            ?? stmCurr.vStamentColumnsList.FirstOrDefault(c => Unb(c.TargetColumnName).Equals(Unb(name), StringComparison.OrdinalIgnoreCase));

        static string CtrlType(DSStatement stmCurr, string name)
        {
            var col = FindColumn(stmCurr, name);
            if (col == null) return "C";
            return !string.IsNullOrEmpty(col.SourceTypeMirrored) ? col.SourceTypeMirrored : GetBasicFormat(string.IsNullOrEmpty(col.TargetType) ? col.SourceType : col.TargetType);
        }

        /// <summary>Empties the control names and types and asks for them to be rebuilt; the column list text stays.</summary>
        public static void ClearCtrlColumn(DSStatement stmCurr)
        {
            stmCurr.Work_CtrlColumnName.Clear();
            stmCurr.Work_CtrlColumnType.Clear();
            stmCurr.Work_Ctrl_ColumnReset = true;
        }

        /// <summary>
        /// Cleans the control list (no table prefix, brackets, blanks or repeats), rewrites the
        /// list "[a],[b]", the names and the types from it and, when sortColumns is set, puts the mapped
        /// columns in the order of the list.
        /// </summary>
        public static void PolishingCtrlColumn(DSStatement stmCurr, bool sortColumns = true)
        {
            var source = !string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList) ? SplitTopLevel(stmCurr.Work_CtrlColumnSList, ',') : stmCurr.Work_CtrlColumnName.Select(Br).ToList();
            var names = new List<string>();
            foreach (string clean in source.Select(CleanName))
                if (clean != "" && !names.Contains(clean, StringComparer.OrdinalIgnoreCase)) names.Add(clean);
            stmCurr.Work_CtrlColumnName = names;
            stmCurr.Work_CtrlColumnType = names.Select(n => CtrlType(stmCurr, n)).ToList();
            if (names.Count > 0) stmCurr.Work_CtrlColumnSList = string.Join(",", names.Select(Br));
            if (sortColumns && names.Count > 0)
            {
                var ordered = names.Select(n => FindColumn(stmCurr, n)).Where(c => c != null).Distinct().ToList();
                for (int i = 0; i < ordered.Count; i++) { ordered[i].Ctrl_SortMapping = i + 1; ordered[i].Ctrl_Exist = true; }
                var rest = stmCurr.vStamentColumnsList.Where(c => !ordered.Contains(c)).ToList();
                stmCurr.vStamentColumnsList.Clear();
                stmCurr.vStamentColumnsList.AddRange(ordered.Concat(rest));
            }
        }

        /// <summary>True when column is one of the comma separated names in columnList (case and brackets ignored).</summary>
        public static bool GetColumnContainedIn(string columnList, string column)
        {
            if (string.IsNullOrEmpty(columnList) || string.IsNullOrEmpty(column)) return false;
            return SplitTopLevel(columnList, ',').Any(c => Unb(c).Equals(Unb(column), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Gives each mapped column its target key position from vStatement_LoadPKColumns (0 when not a key).</summary>
        public static void BuildTargetPKSequence(DSStatement stmCurr)
        {
            var keys = SplitTopLevel(stmCurr.vStatement_LoadPKColumns ?? "", ',').Select(Unb).Where(k => k != "").ToList();
            foreach (var col in stmCurr.vStamentColumnsList)
            {
                int pos = keys.FindIndex(k => k.Equals(Unb(col.TargetColumnName), StringComparison.OrdinalIgnoreCase) || k.Equals(Unb(col.SourceColumnName), StringComparison.OrdinalIgnoreCase)) + 1;
                col.TargetPKSequence = pos;
                col.TargetPK = pos > 0;
            }
        }

        static string BaseType(string type) => (type ?? "").ToLower().Replace("system.", "").Split('(')[0].Trim();

        /// <summary>True for types written without a size, e.g. int, datetime, text, uniqueidentifier.</summary>
        public static bool GetTypeWithoutSize(string type) => SizelessTypes.Contains(BaseType(type));

        /// <summary>True for types sized by precision and scale (decimal, numeric, number).</summary>
        public static bool GetTypeWithPrecision(string type) => new[] { "decimal", "numeric", "number", "dec" }.Contains(BaseType(type));

        /// <summary>Basic format letter of a type: L logical, I integer, N numeric, D date, T date and time, C character.</summary>
        public static string GetBasicFormat(string type)
        {
            string t = BaseType(type);
            if (new[] { "bit", "bool", "boolean" }.Contains(t)) return "L";
            if (t.Contains("int") || t == "serial" || t == "bigserial" || t == "long" || t == "byte" || t == "sbyte") return "I";
            if (GetTypeWithPrecision(t) || new[] { "float", "real", "double", "double precision", "single", "money", "smallmoney", "float4", "float8", "binary_float", "binary_double" }.Contains(t)) return "N";
            if (t == "date") return "D";
            if (t.Contains("date") || t.StartsWith("time")) return "T";
            return "C";
        }

        /// <summary>Warehouse type from a type name and its size, precision and scale: e.g. varchar + 50 gives varchar(50), -1 gives varchar(max).</summary>
        static string ComposeType(string type, int size, int precision, int scale)
        {
            string t = (type ?? "").Trim().ToLower().Replace("system.", "");
            if (t == "") return "varchar(max)";
            if (t.Contains("(")) return t.Replace("(-1)", "(max)");
            if (GetTypeWithPrecision(t)) return precision > 0 ? t + "(" + precision + (scale > 0 ? "," + scale : "") + ")" : t;
            if ((t.Contains("char") || t.Contains("binary")) && !GetTypeWithoutSize(t))
                return t + "(" + (size <= 0 || size > (t.StartsWith("n") ? 4000 : 8000) ? "max" : size.ToString()) + ")";
            return t;
        }

        /// <summary>
        /// Maps one source column into the statement: updates its entry in vStamentColumnsList (a
        /// user's target type, name and transformation stay) or adds a new one, and appends it to
        /// the temporary/final structures. Called by each source loader for every column it reads.
        /// </summary>
        public static void MappingColumns(ref DSStatement stmCurr, int columnOrder, string columnName, string columnTypeNative, string columnTypeFinal, int columnSize, int columnPrecision, int columnScale, bool columnIsPK, int columnPKOrder)
        {
            string name = Unb(columnName);
            if (name == "") return;
            if (Default.dicDataSource.ContainsKey(stmCurr.vStatement_DataSource_Key) && Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID == (int)DataSource_Type.MSSQL
                && (BaseType(columnTypeFinal) == "nvarchar" || BaseType(columnTypeFinal) == "nchar") && columnSize > 0)
                columnSize /= 2; // sys.columns gives nchar/nvarchar lengths in bytes
            string dwType = ComposeType(columnTypeFinal, columnSize, columnPrecision, columnScale);
            if (dwType == "timestamp") dwType = "varchar(23)";
            string srcType = ComposeType(columnTypeNative, columnSize, columnPrecision, columnScale);
            var col = stmCurr.vStamentColumnsList.FirstOrDefault(c => Unb(c.SourceColumnName).Equals(name, StringComparison.OrdinalIgnoreCase));
            if (col == null)
            {
                int.TryParse(Default.vEntity_Key, out int entityKey);
                col = new DSStatementColumns
                {
                    SourceColumnName = name, TargetColumnName = name, TargetType = dwType, TempType = dwType, TransformSQL = string.Empty,
                    TargetIsNulls = true, TargetPK = columnPKOrder > 0, TargetPKSequence = columnPKOrder, Entity_Key = entityKey,
                    StatementID = stmCurr.vStatement_ID, Load_ReplaceFilter = 0, Load_UpsertFilter = 0
                };
                stmCurr.vStamentColumnsList.Add(col);
            }
            else
            {
                if (string.IsNullOrEmpty(col.TargetType) || string.Equals(col.TargetType, col.TempType, StringComparison.OrdinalIgnoreCase)) col.TargetType = dwType;
                if (string.IsNullOrEmpty(col.TargetColumnName)) col.TargetColumnName = name;
                col.TempType = dwType;
            }
            col.SourceType = srcType;
            col.SourceTypeMirrored = GetBasicFormat(dwType);
            col.SourcePK = columnIsPK || columnPKOrder > 0;
            col.SourcePKSequence = columnPKOrder;
            col.ColumnID = columnOrder;
            col.Ctrl_Exist = true;
            if (col.Ctrl_SortMapping == 0) col.Ctrl_SortMapping = columnOrder;
            MappedNow.Add(name);
            if (!stmCurr.Work_LoadFinalStructureinDW.Contains(Br(col.TargetColumnName) + " "))
                AppendStructure(stmCurr, col);
            DisplayInfoStructure(1, string.Format("{0,4} {1} | {2} | {3}{4}", columnOrder, Br(name), srcType, col.TargetType, col.SourcePK ? " | PK " + columnPKOrder : ""));
        }

        static void AppendStructure(DSStatement stmCurr, DSStatementColumns col)
        {
            string name = Br(string.IsNullOrEmpty(col.TargetColumnName) ? col.SourceColumnName : col.TargetColumnName);
            string temp = col.TempForceVMax ? "varchar(max)" : (string.IsNullOrEmpty(col.TempType) ? (string.IsNullOrEmpty(col.TargetType) ? "varchar(max)" : col.TargetType) : col.TempType);
            string target = string.IsNullOrEmpty(col.TargetType) ? temp : col.TargetType;
            string move = !string.IsNullOrEmpty(col.TransformSQL) ? col.TransformSQL
                        : temp.Equals(target, StringComparison.OrdinalIgnoreCase) ? name : "CAST(" + name + " AS " + target + ")";
            string sep(string s) => string.IsNullOrEmpty(s) ? "" : ",";
            stmCurr.Work_LoadTempStructure += sep(stmCurr.Work_LoadTempStructure) + name + " " + temp + " NULL";
            stmCurr.Work_LoadFinalStructureinDW += sep(stmCurr.Work_LoadFinalStructureinDW) + name + " " + target + (col.TargetIsNulls || !col.TargetPK ? " NULL" : " NOT NULL");
            stmCurr.Work_LoadInsertColumns += sep(stmCurr.Work_LoadInsertColumns) + name;
            stmCurr.Work_LoadTMP2FinalTransformations += sep(stmCurr.Work_LoadTMP2FinalTransformations) + move;
        }

        static bool InCtrlList(DSStatement stmCurr, DSStatementColumns col) =>
            string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList) || GetColumnContainedIn(stmCurr.Work_CtrlColumnSList, col.SourceColumnName) || GetColumnContainedIn(stmCurr.Work_CtrlColumnSList, col.TargetColumnName);

        /// <summary>
        /// Rebuilds the temporary and final structures, insert list, transformations and key list
        /// (Work_Load*) from the mapped columns held in memory that belong to the control list.
        /// </summary>
        public static void CreateMappingColumns(ref DSStatement stmCurr)
        {
            DSStatement stm = stmCurr;
            stmCurr.Work_LoadTempStructure = stmCurr.Work_LoadFinalStructureinDW = stmCurr.Work_LoadInsertColumns = stmCurr.Work_LoadTMP2FinalTransformations = string.Empty;
            var cols = stmCurr.vStamentColumnsList.Where(c => !string.IsNullOrEmpty(c.SourceColumnName) && InCtrlList(stm, c)).ToList();
            if (cols.Count == 0) cols = stmCurr.vStamentColumnsList.Where(c => !string.IsNullOrEmpty(c.SourceColumnName)).ToList();
            // Columns follow the statement's list (the order the source returns them in), then the source column order.
            var list = SplitTopLevel(stmCurr.Work_CtrlColumnSList ?? "", ',').Select(Unb).ToList();
            int Pos(DSStatementColumns c) { int i = list.FindIndex(n => n.Equals(Unb(c.SourceColumnName), StringComparison.OrdinalIgnoreCase) || n.Equals(Unb(c.TargetColumnName), StringComparison.OrdinalIgnoreCase)); return i < 0 ? int.MaxValue : i; }
            cols = cols.OrderBy(Pos).ThenBy(c => c.ColumnID).ToList();
            foreach (var col in cols) AppendStructure(stmCurr, col);
            var keys = cols.Where(c => c.TargetPK && c.TargetPKSequence > 0).OrderBy(c => c.TargetPKSequence).Select(c => c.TargetColumnName).ToList();
            if (keys.Count == 0) keys = cols.Where(c => c.SourcePK).OrderBy(c => c.SourcePKSequence).Select(c => c.TargetColumnName).ToList();
            stmCurr.Work_LoadPKColumns = string.Join(",", keys.Select(Br));
            Default.DSCNTGetTConvet = string.Join(";", cols.Select(c => Br(c.TargetColumnName) + "|" + c.TargetType + "|" + c.TransformSQL + "|" + (c.TargetPK ? "1" : "0")));
        }

        /// <summary>
        /// Maps the statement's table: when a remap is asked for (or nothing is mapped yet) the
        /// source columns are read again through the loader of the source kind (or the dictionary
        /// of file and service sources); the Work_Load* structures are then rebuilt. Returns false
        /// when the mapping failed or produced no column.
        /// </summary>
        public static bool NMappingTable(ref DSStatement stmCurr)
        {
            Default.bDSMappedTable = true;
            DSDatasource dsd = Default.dicDataSource[stmCurr.vStatement_DataSource_Key];
            try
            {
                if (stmCurr.Work_Ctrl_Remapping || stmCurr.Work_Ctrl_RemapReset || stmCurr.vStamentColumnsList.Count == 0 || string.IsNullOrEmpty(stmCurr.Work_LoadTempStructure))
                {
                    if (string.IsNullOrEmpty(stmCurr.Work_StatementTemp))
                        stmCurr.Work_StatementTemp = string.IsNullOrEmpty(stmCurr.Work_LoadStatement) ? Light_Statement(stmCurr.vStatement_SQLStatement) : stmCurr.Work_LoadStatement;
                    if (string.IsNullOrEmpty(stmCurr.Work_LoadStatement)) stmCurr.Work_LoadStatement = stmCurr.Work_StatementTemp;
                    stmCurr.Work_LoadTempStructure = stmCurr.Work_LoadFinalStructureinDW = stmCurr.Work_LoadInsertColumns = stmCurr.Work_LoadTMP2FinalTransformations = string.Empty;
                    MappedNow.Clear();
                    if (string.IsNullOrEmpty(Default.DSinfo_Name_Statement)) Default.DSinfo_Name_Statement = Default.DSUnBracket(stmCurr.vStatement_Name_Statement);
                    switch ((DataSource_Type)dsd.vDataSource_TypeID)
                    {
                        case DataSource_Type.MSSQL: DSCMSSQLServerLoad.NCreateMappingColumns(ref stmCurr); break;
                        case DataSource_Type.ODBC: DSCODBCLoad.NCreateMappingColumns(ref stmCurr); break;
                        case DataSource_Type.POSTGRES: RENBELIXPostgresLoad.NCreateMappingColumns(ref stmCurr); break;
                        case DataSource_Type.MYSQL: RENBELIXMySqlLoad.NCreateMappingColumns(ref stmCurr); break;
                        case DataSource_Type.ORACLE: RENBELIXOracleLoad.NCreateMappingColumns(ref stmCurr); break;
                        case DataSource_Type.ACCESS: MappingFromOleDb(ref stmCurr, dsd); break;
                        default: MappingFromDictionary(ref stmCurr, dsd); break;
                    }
                    // Columns the source no longer returns leave the mapping; a read that returned none failed.
                    if (MappedNow.Count > 0)
                        stmCurr.vStamentColumnsList.RemoveAll(c => !MappedNow.Contains(Unb(c.SourceColumnName)));
                    else
                        Default.bDSMappedTable = false;
                }
                CreateMappingColumns(ref stmCurr);
                if (!string.IsNullOrEmpty(stmCurr.vStatement_LoadType) && stmCurr.vStatement_LoadType.Trim() != "0" && stmCurr.vStatement_LoadType.Trim() != "1")
                    GetDeltaControl(stmCurr);
            }
            catch (Exception ex)
            {
                Default.ComandResult += "[DS ERROR : 0105." + DSToolkit.LineNumber() + "] The table mapping failed: " + Default.DSinfo_TableName + " - " + ex.Message + "\r\n";
                Default.bDSMappedTable = false;
            }
            return Default.bDSMappedTable && stmCurr.vStamentColumnsList.Count > 0 && !string.IsNullOrEmpty(stmCurr.Work_LoadFinalStructureinDW);
        }

        /// <summary>Maps the fields of the statement's table in the source dictionary (OData, Google Sheets, Excel, CSV, Access).</summary>
        static void MappingFromDictionary(ref DSStatement stmCurr, DSDatasource dsd)
        {
            string original = DSStatement.GetOriginalTableFromStatement(stmCurr);
            var keys = new[] { original, Unb(original), Unb(original.Substring(original.LastIndexOf('.') + 1)), Unb(Default.InsTablename) }.Where(k => k != "").ToList();
            GenericRoot root = Default.metadataObj.ContainsKey(dsd.vDataSource_Key) ? Default.metadataObj[dsd.vDataSource_Key] : null;
            string key = root == null ? keys[0] : keys.FirstOrDefault(k => root.tables.ContainsKey(k)) ?? keys[0];
            if (root == null || !root.tables.ContainsKey(key) || root.tables[key].fields.Count == 0)
            {
                if (root == null)
                {
                    int.TryParse(Default.vEntity_Key, out int entityKey);
                    root = new GenericRoot { alias = dsd.vDataSource_Name, PK = dsd.vDataSource_Key, Entity_Key = entityKey, database = DSToolkit.GetDbNameValue(dsd), isDW = dsd.vDataSource_isDW, user = dsd.vDataSource_Username };
                }
                root.ConnString = GetStringConnect(dsd.vDataSource_Key);
                switch ((DataSource_Type)dsd.vDataSource_TypeID)
                {
                    case DataSource_Type.ODATA:
                        root.ConnString += "/$metadata";
                        root = DSCODataMetaData.GetODataMetaData(dsd.vDataSource_Username.Trim() + ":" + dsd.vDataSource_Password.Trim(), dsd.vDataSource_OSchema, root);
                        break;
                    case DataSource_Type.GSHEET: root = DSCGSheetMetaData.GetGSheetMetaData(root, key); break;
                    case DataSource_Type.CSV: root = RENBELIXCsvTextMetadata.GetCsvMetaData(root, key); break;
                    default: root = RENBELIXSpreadsheetMetadata.GetCsvExcelMetaData(root, key); break;
                }
                Default.metadataObj[dsd.vDataSource_Key] = root;
                key = keys.FirstOrDefault(k => root.tables.ContainsKey(k)) ?? key;
            }
            if (!root.tables.ContainsKey(key) || root.tables[key].fields.Count == 0)
            {
                Default.ComandResult += "||[DS ERROR : 01052." + DSToolkit.LineNumber() + "] The table mapping failed: " + Default.DSinfo_TableName + " - the table " + key + " was not found in the source " + dsd.vDataSource_Name + ".\r\n";
                Default.bDSMappedTable = false;
                return;
            }
            DisplayInfoStructure(0, "");
            int order = 0;
            foreach (var f in root.tables[key].fields)
            {
                int.TryParse(f.size, out int size); int.TryParse(f.precision, out int precision); int.TryParse(f.scale, out int scale);
                MappingColumns(ref stmCurr, ++order, f.name, string.IsNullOrEmpty(f.sourceType) ? f.type : f.sourceType, f.type, size, precision, scale, f.isPk, f.PkOrder);
            }
            DisplayInfoStructure(2, "");
        }

        /// <summary>Maps the columns an Access statement returns (OleDb schema, ACE engine), typed through SetGenericTypeToDW.</summary>
        static void MappingFromOleDb(ref DSStatement stmCurr, DSDatasource dsd)
        {
            DataTable schema;
            using (var conn = new OleDbConnection(GetStringConnect(dsd.vDataSource_Key)))
            {
                conn.Open();
                using (var rd = new OleDbCommand(stmCurr.Work_StatementTemp, conn).ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo))
                    schema = rd.GetSchemaTable();
            }
            DisplayInfoStructure(0, "");
            int order = 0;
            foreach (DataRow r in schema.Rows)
            {
                string length = r["ColumnSize"].ToString(), precision = r["NumericPrecision"].ToString(), scale = r["NumericScale"].ToString();
                string net = ((Type)r["DataType"]).FullName;
                string dwType = DSToolkit.SetGenericTypeToDW(ref length, ref precision, out bool isDefault, scale == "" ? "0" : scale, net);
                bool isKey = r["IsKey"] != DBNull.Value && (bool)r["IsKey"];
                order++;
                MappingColumns(ref stmCurr, order, r["ColumnName"].ToString(), net.Replace("System.", ""), dwType, int.TryParse(length, out int l) ? l : 0, int.TryParse(precision, out int p) ? p : 0, int.TryParse(scale, out int sc) ? sc : 0, isKey, isKey ? order : 0);
            }
            DisplayInfoStructure(2, "");
        }

        /// <summary>
        /// Delta control of a Replace/Upsert load: picks the statement's control column and sets
        /// the Default.DSCNTGetTgt* texts (type, char length, MAX function, empty test and the
        /// conversions to and from char) and DSCNTGetSrcType used to read and filter the last value.
        /// </summary>
        public static void GetDeltaControl(DSStatement stmCurr)
        {
            string column = stmCurr.vStatement_LoadType == "2" ? stmCurr.vStatement_ReplaceFilterColumns : stmCurr.vStatement_LoadType == "3" ? stmCurr.vStatement_UpsertFilterColumns : null;
            if (string.IsNullOrEmpty(column)) column = stmCurr.vStatement_ActiveFilterColumns;
            column = (column ?? "").Trim();
            stmCurr.Work_DeltaColumnCntrl = column;
            var col = column == "" ? null : FindColumn(stmCurr, column);
            Default.DSCNTGetTgtCLNm = col == null ? string.Empty : Br(col.TargetColumnName);
            Default.DSCNTGetSrcType = col == null ? string.Empty : (col.SourceType ?? "");
            Default.DSCNTGetTgtType = col == null ? string.Empty : (string.IsNullOrEmpty(col.TargetType) ? col.TempType : col.TargetType);
            if (col == null)
            {
                Default.DSCNTGetTgtCLen = Default.DSCNTGetTgtFUNC = Default.DSCNTGetTgtNull = Default.DSCNTGetTgtCNVT = Default.DSCNTGetTgtRNVT = string.Empty;
                return;
            }
            string f = GetBasicFormat(Default.DSCNTGetTgtType);
            Default.DSCNTGetTgtFUNC = "Max(" + Default.DSCNTGetTgtCLNm + ")";
            if (f == "T" || f == "D")
            {
                Default.DSCNTGetTgtCLen = "19";
                Default.DSCNTGetTgtNull = "= '1900-01-01'";
                Default.DSCNTGetTgtCNVT = "CONVERT(Char(19),@DV_LMDT,126)";
                Default.DSCNTGetTgtRNVT = "CONVERT(" + Default.DSCNTGetTgtType + ",@DVC_LMDT,126)";
            }
            else if (f == "N" || f == "I" || f == "L")
            {
                Default.DSCNTGetTgtCLen = "50";
                Default.DSCNTGetTgtNull = "= 0";
                Default.DSCNTGetTgtCNVT = "CONVERT(Char(50),@DV_LMDT)";
                Default.DSCNTGetTgtRNVT = "CONVERT(" + Default.DSCNTGetTgtType + ",@DVC_LMDT)";
            }
            else
            {
                var m = Regex.Match(Default.DSCNTGetTgtType, @"\((\d+)\)");
                Default.DSCNTGetTgtCLen = m.Success && int.Parse(m.Groups[1].Value) <= 8000 ? m.Groups[1].Value : "8000";
                Default.DSCNTGetTgtNull = "= ''";
                Default.DSCNTGetTgtCNVT = "@DV_LMDT";
                Default.DSCNTGetTgtRNVT = "@DVC_LMDT";
            }
        }

        /// <summary>
        /// The WHERE condition on the delta column that a load keeps from value on: dates
        /// "&gt;= CONVERT(DATETIME,'v',126)", numbers "&gt;= v", anything else "&gt;= 'v'".
        /// </summary>
        public static string LoadCondition(string targetType, string value)
        {
            string f = GetBasicFormat(targetType);
            value = (value ?? "").Trim();
            if (f == "T" || f == "D")
                return ">= CONVERT(DATETIME,'" + (value == "" ? "1900-01-01" : value.Replace(" ", "T").Replace("'", "''")) + "',126)";
            if (f == "N" || f == "I" || f == "L")
                return ">= " + (value == "" ? "0" : value.Replace(",", "."));
            return ">= '" + value.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Makes sure the statement's table is in the source dictionary with its fields (reading it
        /// from the source when missing) and, when the statement has no column mapping yet, takes
        /// the columns from it.
        /// </summary>
        public static void ValidTableInDictionary(DSStatement stmCurr, DSDatasource dsd)
        {
            string key = DSStatement.GetOriginalTableFromStatement(stmCurr);
            if (!Default.metadataObj.ContainsKey(dsd.vDataSource_Key) || !Default.metadataObj[dsd.vDataSource_Key].tables.ContainsKey(key) || Default.metadataObj[dsd.vDataSource_Key].tables[key].fields.Count == 0)
            {
                string lProcessing = string.Empty;
                if (dsd.vDataSource_TypeID == (int)DataSource_Type.GSHEET)
                    DSControlMetaData.MountGenericRoot4GSheet(false, ref lProcessing, dsd, key);
                else
                    DSControlMetaData.MountGenericRoot(ref lProcessing, dsd, false, key);
            }
            if (Default.metadataObj.ContainsKey(dsd.vDataSource_Key) && Default.metadataObj[dsd.vDataSource_Key].tables.ContainsKey(key))
            {
                DsTable table = Default.metadataObj[dsd.vDataSource_Key].tables[key];
                if (table.fields.Count > 0 && stmCurr.vStamentColumnsList.Count == 0)
                    stmCurr.InsertFieldsInStmColList(table, stmCurr);
            }
            else
                Default.DSUtilLog("              " + stmCurr.vStatement_Name_Statement + ": table " + key + " not found in the dictionary of " + dsd.vDataSource_Name, "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on);
        }

        /// <summary>Connection string of a data source by key, built through MountStringConnection when not yet set.</summary>
        public static string GetStringConnect(int DataSource_Key)
        {
            if (!Default.dicDataSource.ContainsKey(DataSource_Key)) return string.Empty;
            DSDatasource dsd = Default.dicDataSource[DataSource_Key];
            if (string.IsNullOrEmpty(dsd.vDataSource_StringConnection))
                dsd.vDataSource_StringConnection = DSToolkit.MountStringConnection(dsd);
            return dsd.vDataSource_StringConnection;
        }

        /// <summary>
        /// Mapping display: stage 0 starts the column table of the statement, stage 1 adds one
        /// column line (text), stage 2 writes the table to the mapping log.
        /// </summary>
        public static void DisplayInfoStructure(int stage, string text)
        {
            lock (InfoStructure)
            {
                if (stage == 0)
                {
                    InfoStructure.Clear();
                    InfoStructure.AppendLine("              Mapping " + Default.DSinfo_TableName + " (column | source type | warehouse type | key)");
                }
                else if (stage == 1)
                {
                    if (!string.IsNullOrEmpty(text)) InfoStructure.AppendLine("              " + text);
                }
                else
                {
                    if (!string.IsNullOrEmpty(text)) InfoStructure.AppendLine("              " + text);
                    Default.DSUtilLog(InfoStructure.ToString().TrimEnd(), "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on);
                    InfoStructure.Clear();
                }
            }
        }
    }
}
