// SQL Server stand-in: translates one parsed T-SQL statement (ScriptDom tree) into PostgreSQL SQL. Unhandled nodes are
// copied token by token with their children translated; names are folded to lower case and quoted (case-insensitive as in
// SQL Server; sys.names keeps the case they were created with); variables become typed literals.
using System.Collections;
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

sealed class Translator
{
    readonly Session s; readonly Ctx ctx; readonly IList<TSqlParserToken> tokens;
    readonly Dictionary<int, (int end, string text)> overrides = new();
    public readonly Dictionary<string, string> Spell;
    public SchemaObjectName Into;

    public Translator(Session s, Ctx ctx, IList<TSqlParserToken> tokens) { this.s = s; this.ctx = ctx; this.tokens = tokens; Spell = ctx.Spell; }

    public static string QuoteId(string name) => "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
    public static string Lit(string v) => v == null ? "NULL" : "'" + v.Replace("'", "''") + "'";
    string Id(string name) { if (!string.IsNullOrEmpty(name)) Spell.TryAdd(name.ToLowerInvariant(), name); return QuoteId(name); }

    public string Statement(TSqlFragment f) { var t = Tr(f).Trim(); while (t.EndsWith(";")) t = t[..^1].TrimEnd(); return t; }

    public string Tr(TSqlFragment f)
    {
        switch (f)
        {
            case null: return "";
            case Identifier id: return Id(id.Value);
            case SchemaObjectName so: return Name(so);
            case MultiPartIdentifier mp: return string.Join(".", mp.Identifiers.Select(Tr));
            case VariableReference v: return ctx.VarLiteral(v.Name);
            case GlobalVariableExpression g: return s.GlobalVar(g.Name);
            case StringLiteral sl: return Lit(sl.Value);
            case BinaryLiteral bl: return "'\\x" + bl.Value.Substring(2) + "'::bytea";
            case MoneyLiteral ml: return ml.Value.TrimStart('$');
            case NullLiteral: return "NULL";
            case DefaultLiteral: return "DEFAULT";
            case Literal l: return l.Value;
            case NamedTableReference t: return Name(t.SchemaObject) + (t.Alias != null ? " AS " + Id(t.Alias.Value) : "");
            case DataTypeReference dt: return MapType(dt);
            case FunctionCall fc: return Func(fc);
            case CastCall cc: return Cast(cc.Parameter, cc.DataType, null);
            case ConvertCall cv: return Cast(cv.Parameter, cv.DataType, cv.Style);
            case TryCastCall tc: return TryCast(tc.Parameter, tc.DataType, null);
            case TryConvertCall tv: return TryCast(tv.Parameter, tv.DataType, tv.Style);
            case IIfCall ii: return "CASE WHEN " + Tr(ii.Predicate) + " THEN " + Tr(ii.ThenExpression) + " ELSE " + Tr(ii.ElseExpression) + " END";
            case QuerySpecification q: return Query(q);
            case SelectScalarExpression se:
                {
                    string e = Tr(se.Expression);
                    if (se.ColumnName != null) return e + " AS " + (se.ColumnName.Identifier != null ? Id(se.ColumnName.Identifier.Value) : Id(se.ColumnName.Value));
                    return se.Expression is ColumnReferenceExpression ? e : e + " AS \"?column?\"";
                }
            case SelectSetVariable sv:
                {
                    var v = ctx.GetVar(sv.Variable.Name);
                    string e = Tr(sv.Expression);
                    if (sv.AssignmentKind != AssignmentKind.Equals) e = ctx.VarLiteral(sv.Variable.Name) + " " + AssignOp(sv.AssignmentKind) + " (" + e + ")";
                    return "CAST((" + e + ") AS " + v.Type + ")";
                }
            case LikePredicate lp:
                // LIKE becomes ILIKE, so matching is always case-insensitive and a bracket set
                // such as [a-c] is taken literally. In SQL Server, case follows the collation and
                // brackets form a character class.
                return Tr(lp.FirstExpression) + (lp.NotDefined ? " NOT" : "") + " ILIKE " + Tr(lp.SecondExpression) + (lp.EscapeExpression != null ? " ESCAPE " + Tr(lp.EscapeExpression) : "");
            case InsertSpecification ins: return Insert(ins);
            case UpdateSpecification up: return Update(up);
            case DeleteSpecification de: return Delete(de);
            case BinaryQueryExpression bq: return Union(bq);
            case CreateTableStatement ct: return CreateTable(ct);
            case AlterTableAddTableElementStatement at:
                return "ALTER TABLE " + Name(at.SchemaObjectName) + " " + string.Join(", ",
                    at.Definition.ColumnDefinitions.Select(c => "ADD COLUMN " + ColumnDef(c)).Concat(at.Definition.TableConstraints.Select(c => "ADD " + TableConstraint(c))).Where(x => x != "ADD "));
            case AlterTableDropTableElementStatement ad:
                return "ALTER TABLE " + Name(ad.SchemaObjectName) + " " + string.Join(", ", ad.AlterTableDropTableElements.Select(e =>
                    (e.TableElementType == TableElementType.Constraint ? "DROP CONSTRAINT " : "DROP COLUMN ") + (e.IsIfExists ? "IF EXISTS " : "") + Id(e.Name.Value)));
            case AlterTableAlterColumnStatement ac:
                {
                    var ty = ac.DataType != null ? MapType(ac.DataType) : null;
                    return "ALTER TABLE " + Name(ac.SchemaObjectName) + " ALTER COLUMN " + Id(ac.ColumnIdentifier.Value) + " TYPE " + ty + " USING " + Id(ac.ColumnIdentifier.Value) + "::" + ty;
                }
            case CreateIndexStatement ci:
                // Sort order, INCLUDE columns and an index filter are not carried over, unlike SQL
                // Server, which builds the index with them.
                return "CREATE " + (ci.Unique ? "UNIQUE " : "") + "INDEX " + Id(ci.Name.Value) + " ON " + Name(ci.OnName) + " (" + string.Join(", ", ci.Columns.Select(c => Tr(c.Column.MultiPartIdentifier.Identifiers.Last()))) + ")";
            case DropIndexStatement di:
                return "DROP INDEX IF EXISTS " + string.Join(", ", di.DropIndexClauses.OfType<DropIndexClause>().Select(c =>
                    (c.Object?.SchemaIdentifier != null ? Id(c.Object.SchemaIdentifier.Value) + "." : "") + Id(c.Index.Value)));
            case CreateSchemaStatement cs: return "CREATE SCHEMA " + Id(cs.Name.Value);
            case AlterSchemaStatement asch: return "ALTER TABLE " + Name(asch.ObjectName) + " SET SCHEMA " + Id(asch.Name.Value);
            case DropSchemaStatement ds: return "DROP SCHEMA " + (ds.IsIfExists ? "IF EXISTS " : "") + Id(ds.Schema.BaseIdentifier.Value);
            // Table hints such as NOLOCK are dropped and have no effect, unlike SQL Server, which
            // applies them.
            case TableHint: return "";
            case ExistsPredicate ep: return "EXISTS (" + Tr(ep.Subquery.QueryExpression) + ")";
        }
        return Generic(f);
    }

    static string AssignOp(AssignmentKind k) => k switch
    {
        AssignmentKind.AddEquals => "+", AssignmentKind.SubtractEquals => "-", AssignmentKind.MultiplyEquals => "*", AssignmentKind.DivideEquals => "/",
        AssignmentKind.ModEquals => "%", _ => "+"
    };

    // ---- generic copy: tokens of f, children translated ----
    static readonly ConcurrentDictionary<Type, PropertyInfo[]> props = new();
    static IEnumerable<TSqlFragment> Children(TSqlFragment f)
    {
        var ps = props.GetOrAdd(f.GetType(), t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetIndexParameters().Length == 0 && p.Name != "ScriptTokenStream" &&
                        (typeof(TSqlFragment).IsAssignableFrom(p.PropertyType) || (typeof(IEnumerable).IsAssignableFrom(p.PropertyType) && p.PropertyType != typeof(string)))).ToArray());
        foreach (var p in ps)
        {
            var v = p.GetValue(f);
            if (v is TSqlFragment c) yield return c;
            else if (v is IEnumerable e && v is not string) foreach (var x in e) if (x is TSqlFragment cx) yield return cx;
        }
    }

    string Generic(TSqlFragment f)
    {
        if (f.FirstTokenIndex < 0) return "";
        var kids = Children(f).Where(c => c.FirstTokenIndex >= f.FirstTokenIndex && c.LastTokenIndex <= f.LastTokenIndex && c.FirstTokenIndex >= 0)
            .OrderBy(c => c.FirstTokenIndex).ThenByDescending(c => c.LastTokenIndex).ToList();
        var sb = new StringBuilder(); int i = f.FirstTokenIndex, k = 0;
        while (i <= f.LastTokenIndex)
        {
            if (overrides.TryGetValue(i, out var ov)) { sb.Append(' ').Append(ov.text).Append(' '); i = ov.end + 1; continue; }
            while (k < kids.Count && kids[k].FirstTokenIndex < i) k++;
            if (k < kids.Count && kids[k].FirstTokenIndex == i) { sb.Append(' ').Append(Tr(kids[k])).Append(' '); i = kids[k].LastTokenIndex + 1; k++; continue; }
            sb.Append(Raw(tokens[i])); i++;
        }
        return sb.ToString();
    }

    string Raw(TSqlParserToken t) => t.TokenType switch
    {
        TSqlTokenType.SingleLineComment or TSqlTokenType.MultilineComment => " ",
        TSqlTokenType.QuotedIdentifier => Id(t.Text.Length >= 2 ? t.Text.Substring(1, t.Text.Length - 2).Replace("]]", "]").Replace("\"\"", "\"") : t.Text),
        TSqlTokenType.AsciiStringLiteral => t.Text,
        TSqlTokenType.UnicodeStringLiteral => t.Text.Substring(1),
        TSqlTokenType.Variable => ctx.VarLiteral(t.Text),
        TSqlTokenType.Exists => " ",
        _ => t.Text
    };

    // ---- names ----
    public string Name(SchemaObjectName so)
    {
        string b = so.BaseIdentifier?.Value, sch = so.SchemaIdentifier?.Value, db = so.DatabaseIdentifier?.Value;
        if (b == null) return "";
        if (b.StartsWith("#")) return Id(b);
        string lsch = sch?.ToLowerInvariant();
        if (lsch == "sys") return "sys." + Id(b);
        if (lsch == "information_schema") return "tsql_information_schema." + Id(b);
        if (!string.IsNullOrEmpty(db) && !db.Equals("tempdb", StringComparison.OrdinalIgnoreCase) && !db.Equals(s.DbName, StringComparison.OrdinalIgnoreCase))
            return "\"" + s.ForeignSchema(db, string.IsNullOrEmpty(sch) ? "dbo" : sch).Replace("\"", "\"\"") + "\"." + Id(b);
        if (string.IsNullOrEmpty(sch)) return Id(b);
        return Id(sch) + "." + Id(b);
    }
    public string NameOf(SchemaObjectName so) => so.BaseIdentifier?.Value;

    // ---- types ----
    public static string MapType(DataTypeReference dt)
    {
        string name; string a1 = null, a2 = null;
        if (dt is SqlDataTypeReference sd)
        {
            name = sd.SqlDataTypeOption.ToString().ToLowerInvariant();
            if (sd.Parameters.Count > 0) a1 = sd.Parameters[0] is MaxLiteral ? "max" : sd.Parameters[0].Value;
            if (sd.Parameters.Count > 1) a2 = sd.Parameters[1].Value;
        }
        else name = (dt.Name?.BaseIdentifier?.Value ?? "text").ToLowerInvariant();
        return MapType(name, a1, a2);
    }

    public static string MapType(string name, string a1, string a2)
    {
        int.TryParse(a1, out int n1); int.TryParse(a2, out int n2);
        switch (name)
        {
            case "int": case "integer": return "integer";
            case "bigint": return "bigint";
            // tinyint becomes smallint, so negative values and values above 255 are accepted,
            // while SQL Server rejects them.
            case "smallint": case "tinyint": return "smallint";
            case "bit": return "boolean";
            case "decimal": case "numeric": case "dec": return a1 == null ? "numeric(18,0)" : $"numeric({n1},{n2})";
            case "money": return "numeric(19,4)";
            case "smallmoney": return "numeric(10,4)";
            case "float": return a1 != null && n1 <= 24 ? "real" : "double precision";
            case "real": return "real";
            // datetime keeps exact milliseconds here, while SQL Server rounds datetime to steps of
            // .000, .003 and .007 seconds.
            case "datetime": return "timestamp(3)";
            case "smalldatetime": return "timestamp(0)";
            case "datetime2": return a1 == null ? "timestamp(6)" : $"timestamp({Math.Min(n1, 6)})";
            case "datetimeoffset": return "timestamptz";
            case "date": return "date";
            case "time": return "time";
            case "char": case "nchar": case "character": return a1 == "max" ? "text" : $"char({(a1 == null ? 1 : n1)})";
            case "varchar": case "nvarchar": return a1 == null ? "varchar" : a1 == "max" ? "text" : $"varchar({n1})";
            case "uniqueidentifier": return "uuid";
            // timestamp and rowversion become a plain bytea with no value filled in, while SQL
            // Server sets a new row version on every insert and update.
            case "binary": case "varbinary": case "image": case "timestamp": case "rowversion": return "bytea";
            case "sysname": return "varchar(128)";
            default: return "text";
        }
    }
    /// <summary>Maps a T-SQL type written as text, e.g. "nvarchar(4000)" or "decimal(18, 2)".</summary>
    public static string MapTypeName(string t)
    {
        t = t.Trim(); int p = t.IndexOf('(');
        string name = (p < 0 ? t : t[..p]).Trim().Trim('[', ']').ToLowerInvariant();
        string a1 = null, a2 = null;
        if (p >= 0) { var args = t[(p + 1)..].TrimEnd(')', ' ').Split(','); a1 = args[0].Trim().ToLowerInvariant(); if (args.Length > 1) a2 = args[1].Trim(); }
        return MapType(name, a1, a2);
    }
    static bool IsCharType(string pg) => pg.StartsWith("varchar") || pg.StartsWith("char") || pg == "text";

    string Cast(ScalarExpression p, DataTypeReference dt, ScalarExpression style)
    {
        string ty = MapType(dt);
        if (p is BinaryLiteral bl && IsCharType(ty))
        {
            var bytes = Convert.FromHexString(bl.Value.Substring(2));
            bool unicode = dt is SqlDataTypeReference sd && (sd.SqlDataTypeOption is SqlDataTypeOption.NVarChar or SqlDataTypeOption.NChar);
            return Lit((unicode ? Encoding.Unicode : Encoding.Latin1).GetString(bytes).TrimEnd('\0'));
        }
        if (style != null && IsCharType(ty)) return "CAST(sys.convert_style(" + Tr(p) + ", " + Tr(style) + ") AS " + ty + ")";
        return "CAST(" + Tr(p) + " AS " + ty + ")";
    }

    string TryCast(ScalarExpression p, DataTypeReference dt, ScalarExpression style)
    {
        string ty = MapType(dt);
        if (IsCharType(ty)) return Cast(p, dt, style);
        return "CAST(sys.try_cast(CAST(" + Tr(p) + " AS text), CAST(NULL AS " + ty + ")) AS " + ty + ")";
    }

    // ---- functions ----
    string Arg(FunctionCall fc, int i) => i < fc.Parameters.Count ? Tr(fc.Parameters[i]) : "NULL";
    string Unit(ScalarExpression e) => e switch
    {
        ColumnReferenceExpression c => c.MultiPartIdentifier.Identifiers.Last().Value, StringLiteral sl => sl.Value, _ => tokens[e.FirstTokenIndex].Text
    };

    string Func(FunctionCall fc)
    {
        string name = fc.FunctionName.Value.ToLowerInvariant();
        string all() => string.Join(", ", fc.Parameters.Select(Tr));
        string over = fc.OverClause != null ? " " + Tr(fc.OverClause) : "";
        if (fc.CallTarget != null) return Generic(fc);
        switch (name)
        {
            case "isnull":
                if (fc.Parameters.Count == 2 && fc.Parameters[0] is NullLiteral) return Arg(fc, 1);
                return (fc.Parameters.Count == 2 && fc.Parameters[1] is IntegerLiteral il && (il.Value == "0" || il.Value == "1") ? "sys.isnull_b(" : "sys.isnull(") + all() + ")";
            case "getdate": case "sysdatetime": case "current_timestamp": return "sys.getdate()";
            case "getutcdate": case "sysutcdatetime": return "(clock_timestamp() AT TIME ZONE 'UTC')::timestamp(3)";
            case "len": return "sys.len(CAST(" + Arg(fc, 0) + " AS text))";
            // For nvarchar, SQL Server counts two bytes per character, while octet_length counts
            // the bytes of the text in the PostgreSQL database encoding.
            case "datalength": return "octet_length(CAST(" + Arg(fc, 0) + " AS text))";
            case "charindex": return "sys.charindex(" + string.Join(", ", fc.Parameters.Select((x, i) => i < 2 ? "CAST(" + Tr(x) + " AS text)" : Tr(x))) + ")";
            case "datediff": case "datediff_big": return "sys.datediff(" + Lit(Unit(fc.Parameters[0])) + ", CAST(" + Arg(fc, 1) + " AS timestamp), CAST(" + Arg(fc, 2) + " AS timestamp))";
            case "dateadd": return "sys.dateadd(" + Lit(Unit(fc.Parameters[0])) + ", " + Arg(fc, 1) + ", CAST(" + Arg(fc, 2) + " AS timestamp))";
            case "datepart": return "sys.datepart(" + Lit(Unit(fc.Parameters[0])) + ", CAST(" + Arg(fc, 1) + " AS timestamp))";
            case "year": case "month": case "day": return "CAST(extract(" + name + " FROM CAST(" + Arg(fc, 0) + " AS timestamp)) AS int)";
            case "isdate": case "isnumeric": return "sys." + name + "(CAST(" + Arg(fc, 0) + " AS text))";
            case "object_id": case "object_name": case "schema_name": case "schema_id": case "quotename": case "ident_current": case "scope_identity": case "db_name":
                return "sys." + name + "(" + string.Join(", ", fc.Parameters.Select(x => name is "object_name" or "schema_name" ? Tr(x) : "CAST(" + Tr(x) + " AS text)")) + ")";
            case "newid": return "gen_random_uuid()";
            case "replicate": return "repeat(CAST(" + Arg(fc, 0) + " AS text), " + Arg(fc, 1) + ")";
            case "space": return "repeat(' ', " + Arg(fc, 0) + ")";
            case "char": case "nchar": return "chr(" + Arg(fc, 0) + ")";
            case "unicode": return "ascii(" + Arg(fc, 0) + ")";
            case "ltrim": case "rtrim": case "upper": case "lower": case "reverse": return name + "(CAST(" + Arg(fc, 0) + " AS text))";
            case "replace": return "replace(CAST(" + Arg(fc, 0) + " AS text), " + Arg(fc, 1) + ", " + Arg(fc, 2) + ")";
            // The length and decimal arguments are ignored and no padding is added, while SQL
            // Server's STR right-aligns in 10 characters by default and rounds to a whole number.
            case "str": return "CAST(" + Arg(fc, 0) + " AS text)";
            // A third argument is ignored, so ROUND(x, n, 1) rounds here where SQL Server
            // truncates.
            case "round": return "round(CAST(" + Arg(fc, 0) + " AS numeric), " + (fc.Parameters.Count > 1 ? Arg(fc, 1) : "0") + ")";
            case "count_big": name = "count"; break;
            case "string_agg": return "string_agg(CAST(" + Arg(fc, 0) + " AS text), " + Arg(fc, 1) + ")" + over;
            case "error_message": return Lit(ctx.Error?.Message);
            case "error_number": return ctx.Error == null ? "NULL" : ctx.Error.Number.ToString();
            // While an error is set, ERROR_LINE is always 1 and ERROR_SEVERITY always 16,
            // ERROR_STATE is always 1, and ERROR_PROCEDURE is always NULL. SQL Server instead
            // reports the failing line, the raised severity and state, and the procedure name.
            case "error_line": return ctx.Error == null ? "NULL" : "1";
            case "error_severity": return ctx.Error == null ? "NULL" : "16";
            case "error_state": return ctx.Error == null ? "NULL" : "1";
            case "error_procedure": return "NULL";
            case "serverproperty":
                {
                    string p = (fc.Parameters[0] as StringLiteral)?.Value?.ToLowerInvariant();
                    return Lit(p switch { "machinename" or "computernamephysicalnetbios" => Environment.MachineName, "servername" => s.ServerName, "productversion" => "15.0.2000.5",
                        "edition" => "Developer Edition (64-bit)", "engineedition" => "3", "collation" => "SQL_Latin1_General_CP1_CI_AS", _ => null });
                }
            case "host_name": return Lit(Environment.MachineName);
            case "suser_sname": case "suser_name": case "user_name": case "system_user": case "current_user": return Lit(s.LoginUser);
            case "format":
                {
                    if (fc.Parameters.Count > 1 && fc.Parameters[1] is StringLiteral fmt && fmt.Value.IndexOfAny(new[] { 'y', 'd', 'H', 'h', 'm', 's' }) >= 0 && !fmt.Value.StartsWith("N"))
                        return "to_char(CAST(" + Arg(fc, 0) + " AS timestamp), " + Lit(DotNetToPgFormat(fmt.Value)) + ")";
                    // Other formats, such as N2 or C, and any culture argument only cast the value
                    // to text, while SQL Server applies the number format.
                    return "CAST(" + Arg(fc, 0) + " AS text)";
                }
        }
        string distinct = fc.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "";
        if (name == "count") return "CAST(count(" + distinct + all() + ")" + over + " AS int)"; // T-SQL COUNT is int
        return name + "(" + distinct + all() + ")" + over;
    }

    static string DotNetToPgFormat(string f)
    {
        var sb = new StringBuilder(); int i = 0;
        (string net, string pg)[] map = { ("yyyy", "YYYY"), ("yy", "YY"), ("MMMM", "FMMonth"), ("MMM", "Mon"), ("MM", "MM"), ("M", "FMMM"), ("dddd", "FMDay"), ("ddd", "Dy"),
            ("dd", "DD"), ("d", "FMDD"), ("HH", "HH24"), ("H", "FMHH24"), ("hh", "HH12"), ("h", "FMHH12"), ("mm", "MI"), ("m", "FMMI"), ("ss", "SS"), ("s", "FMSS"),
            ("fff", "MS"), ("tt", "AM") };
        while (i < f.Length)
        {
            var m = map.FirstOrDefault(x => string.CompareOrdinal(f, i, x.net, 0, x.net.Length) == 0);
            if (m.net != null) { sb.Append(m.pg); i += m.net.Length; continue; }
            char c = f[i++];
            if (char.IsLetter(c)) sb.Append('"').Append(c).Append('"'); else sb.Append(c);
        }
        return sb.ToString();
    }

    // ---- queries ----
    string Query(QuerySpecification q)
    {
        if (q.TopRowFilter != null) overrides[q.TopRowFilter.FirstTokenIndex] = (q.TopRowFilter.LastTokenIndex, "");
        if (Into != null)
        {
            for (int i = q.FirstTokenIndex; i <= q.LastTokenIndex; i++)
                if (tokens[i].TokenType == TSqlTokenType.Into)
                {
                    overrides[i] = (Into.LastTokenIndex, "INTO " + (NameOf(Into).StartsWith("#") ? "TEMP " : "") + Name(Into));
                    Into = null; break;
                }
        }
        string body = Generic(q);
        if (q.TopRowFilter != null) body += " LIMIT " + Tr(q.TopRowFilter.Expression);
        return wrap.Contains(q) ? "(" + body + ")" : body;
    }

    readonly HashSet<QuerySpecification> wrap = new();
    string Union(BinaryQueryExpression bq)
    {
        // A branch with TOP or ORDER BY needs parentheses in PostgreSQL.
        foreach (var side in new[] { bq.FirstQueryExpression, bq.SecondQueryExpression })
            if (side is QuerySpecification qs0 && (qs0.TopRowFilter != null || qs0.OrderByClause != null)) wrap.Add(qs0);
        // ORDER BY on a UNION may only name output columns: qualified names become the column's position.
        if (bq.OrderByClause != null)
        {
            var first = bq.FirstQueryExpression; while (first is BinaryQueryExpression b2) first = b2.FirstQueryExpression;
            while (first is QueryParenthesisExpression qp) first = qp.QueryExpression;
            if (first is QuerySpecification qs)
                foreach (var e in bq.OrderByClause.OrderByElements)
                    if (e.Expression is ColumnReferenceExpression cr && cr.MultiPartIdentifier.Count > 1)
                    {
                        string want = string.Join(".", cr.MultiPartIdentifier.Identifiers.Select(x => x.Value.ToLowerInvariant()));
                        for (int i = 0; i < qs.SelectElements.Count; i++)
                            if (qs.SelectElements[i] is SelectScalarExpression se && se.Expression is ColumnReferenceExpression c2 &&
                                string.Join(".", c2.MultiPartIdentifier.Identifiers.Select(x => x.Value.ToLowerInvariant())) == want)
                            { overrides[cr.FirstTokenIndex] = (cr.LastTokenIndex, (i + 1).ToString()); break; }
                    }
        }
        return Generic(bq);
    }

    string Insert(InsertSpecification ins)
    {
        string target = ins.Target is NamedTableReference nt ? Name(nt.SchemaObject) : Tr(ins.Target);
        string cols = ins.Columns.Count > 0 ? " (" + string.Join(", ", ins.Columns.Select(c => Tr(c.MultiPartIdentifier.Identifiers.Last()))) + ")" : "";
        string src = ins.InsertSource switch
        {
            ValuesInsertSource v when v.IsDefaultValues => "DEFAULT VALUES",
            ValuesInsertSource v => "VALUES " + string.Join(", ", v.RowValues.Select(r => "(" + string.Join(", ", r.ColumnValues.Select(Tr)) + ")")),
            SelectInsertSource si => Tr(si.Select),
            _ => throw new SqlError(50000, "INSERT … EXEC is not supported by the stand-in.")
        };
        return "INSERT INTO " + target + cols + " " + src;
    }

    // Flattens FROM a JOIN b ON c … into tables and conditions (inner joins only).
    void Flatten(TableReference t, List<TableReference> tabs, List<string> conds)
    {
        switch (t)
        {
            case QualifiedJoin qj when qj.QualifiedJoinType == QualifiedJoinType.Inner:
                Flatten(qj.FirstTableReference, tabs, conds); Flatten(qj.SecondTableReference, tabs, conds); conds.Add(Tr(qj.SearchCondition)); break;
            case UnqualifiedJoin uj when uj.UnqualifiedJoinType == UnqualifiedJoinType.CrossJoin:
                Flatten(uj.FirstTableReference, tabs, conds); Flatten(uj.SecondTableReference, tabs, conds); break;
            case JoinParenthesisTableReference jp: Flatten(jp.Join, tabs, conds); break;
            case NamedTableReference or QueryDerivedTable: tabs.Add(t); break;
            // Outer joins and APPLY in UPDATE or DELETE … FROM raise error 50000 here, while SQL
            // Server accepts them.
            default: throw new SqlError(50000, "This join form in UPDATE/DELETE … FROM is not supported by the stand-in.");
        }
    }

    (string main, string others, List<string> conds) TargetAndFrom(TableReference target, FromClause from)
    {
        var tnt = target as NamedTableReference ?? throw new SqlError(50000, "Unsupported UPDATE/DELETE target.");
        if (from == null) return (Tr(tnt), null, new List<string>());
        var tabs = new List<TableReference>(); var conds = new List<string>();
        foreach (var t in from.TableReferences) Flatten(t, tabs, conds);
        string tname = NameOf(tnt.SchemaObject).ToLowerInvariant();
        int m = tabs.FindIndex(x => x is NamedTableReference n && n.Alias != null && n.Alias.Value.ToLowerInvariant() == tname && tnt.SchemaObject.SchemaIdentifier == null);
        if (m < 0) m = tabs.FindIndex(x => x is NamedTableReference n && Name(n.SchemaObject) == Name(tnt.SchemaObject));
        if (m < 0) m = tabs.FindIndex(x => x is NamedTableReference n && NameOf(n.SchemaObject).ToLowerInvariant() == tname);
        if (m < 0) throw new SqlError(4104, $"The target '{NameOf(tnt.SchemaObject)}' is not in the FROM clause.");
        string main = Tr(tabs[m]);
        var rest = tabs.Where((x, i) => i != m).Select(Tr).ToList();
        return (main, rest.Count > 0 ? string.Join(", ", rest) : null, conds);
    }

    string Delete(DeleteSpecification d)
    {
        var (main, others, conds) = TargetAndFrom(d.Target, d.FromClause);
        if (d.WhereClause != null) conds.Add(Tr(d.WhereClause.SearchCondition));
        return "DELETE FROM " + main + (others != null ? " USING " + others : "") + (conds.Count > 0 ? " WHERE " + string.Join(" AND ", conds.Select(c => "(" + c + ")")) : "");
    }

    string Update(UpdateSpecification u)
    {
        var (main, others, conds) = TargetAndFrom(u.Target, u.FromClause);
        var sets = new List<string>();
        foreach (var sc in u.SetClauses)
        {
            if (sc is not AssignmentSetClause a || a.Column == null) throw new SqlError(50000, "This SET form is not supported by the stand-in.");
            string col = Tr(a.Column.MultiPartIdentifier.Identifiers.Last());
            string val = Tr(a.NewValue);
            sets.Add(col + " = " + (a.AssignmentKind == AssignmentKind.Equals ? val : col + " " + AssignOp(a.AssignmentKind) + " (" + val + ")"));
        }
        if (u.WhereClause != null) conds.Add(Tr(u.WhereClause.SearchCondition));
        return "UPDATE " + main + " SET " + string.Join(", ", sets) + (others != null ? " FROM " + others : "") + (conds.Count > 0 ? " WHERE " + string.Join(" AND ", conds.Select(c => "(" + c + ")")) : "");
    }

    // ---- DDL ----
    public List<string> Created = new();
    string CreateTable(CreateTableStatement ct)
    {
        string b = NameOf(ct.SchemaObjectName);
        Created.Add(b);
        var parts = ct.Definition.ColumnDefinitions.Select(ColumnDef).Concat(ct.Definition.TableConstraints.Select(TableConstraint)).Where(x => x != "");
        return "CREATE " + (b.StartsWith("#") ? "TEMP " : "") + "TABLE " + Name(ct.SchemaObjectName) + " (" + string.Join(", ", parts) + ")";
    }

    string ColumnDef(ColumnDefinition c)
    {
        Created.Add(c.ColumnIdentifier.Value);
        var sb = new StringBuilder(Id(c.ColumnIdentifier.Value) + " ");
        // A computed column becomes a plain text column without its expression, so its value is
        // not derived from other columns as in SQL Server.
        if (c.ComputedColumnExpression != null) return Id(c.ColumnIdentifier.Value) + " text";
        sb.Append(c.DataType != null ? MapType(c.DataType) : "text");
        if (c.IdentityOptions != null)
        {
            // BY DEFAULT lets an INSERT supply the identity value, which SQL Server refuses unless
            // IDENTITY_INSERT is ON.
            sb.Append(" GENERATED BY DEFAULT AS IDENTITY");
            if (c.IdentityOptions.IdentitySeed != null) sb.Append(" (START WITH " + Tr(c.IdentityOptions.IdentitySeed) + (c.IdentityOptions.IdentityIncrement != null ? " INCREMENT BY " + Tr(c.IdentityOptions.IdentityIncrement) : "") + ")");
        }
        if (c.DefaultConstraint != null) sb.Append(" DEFAULT " + Tr(c.DefaultConstraint.Expression));
        // Column-level FOREIGN KEY constraints match no case and are dropped, unlike SQL Server,
        // which enforces them.
        foreach (var k in c.Constraints)
        {
            switch (k)
            {
                case NullableConstraintDefinition n: if (c.IdentityOptions == null || !n.Nullable) sb.Append(n.Nullable ? " NULL" : " NOT NULL"); break;
                case UniqueConstraintDefinition uq: sb.Append(uq.IsPrimaryKey ? " PRIMARY KEY" : " UNIQUE"); break;
                case DefaultConstraintDefinition dc: sb.Append(" DEFAULT " + Tr(dc.Expression)); break;
                case CheckConstraintDefinition ck: sb.Append(" CHECK (" + Tr(ck.CheckCondition) + ")"); break;
            }
        }
        return sb.ToString();
    }

    string TableConstraint(ConstraintDefinition c) => c switch
    {
        UniqueConstraintDefinition u => (u.IsPrimaryKey ? "PRIMARY KEY" : "UNIQUE") + " (" + string.Join(", ", u.Columns.Select(x => Tr(x.Column.MultiPartIdentifier.Identifiers.Last()))) + ")",
        CheckConstraintDefinition ck => "CHECK (" + Tr(ck.CheckCondition) + ")",
        DefaultConstraintDefinition => "",
        _ => ""
    };
}
