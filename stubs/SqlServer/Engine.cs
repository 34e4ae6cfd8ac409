// SQL Server stand-in: runs a T-SQL batch. Control flow (DECLARE/SET, IF/WHILE, TRY/CATCH, EXEC, WAITFOR, transactions,
// USE, CREATE DATABASE, sp_rename, insert bulk) is done here; every query and change is done by PostgreSQL and its results
// are sent back as TDS tokens.
using System.Data;
using System.Globalization;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;

namespace SqlServerStandIn;

/// <summary>
/// Runs each T-SQL batch by parsing it with ScriptDom and walking its statements in Exec. Variables
/// live in a Ctx, and BREAK, CONTINUE, RETURN and cancellation travel up the call stack as
/// exception signals. Any other statement is translated to one PostgreSQL statement and run through
/// Guarded, which wraps it in a savepoint inside a user transaction and maps SQLSTATE codes to SQL
/// Server error numbers. Run and SendResult then stream the rows or the row count back as TDS
/// tokens.
/// </summary>
sealed class SqlError : Exception { public int Number; public SqlError(int n, string m) : base(m) { Number = n; } }
sealed class BreakSignal : Exception { }
sealed class ContinueSignal : Exception { }
sealed class ReturnSignal : Exception { }
sealed class CancelSignal : Exception { }

sealed class Var { public string Type; public object Value; public Var(string t, object v) { Type = t; Value = v; } }

sealed class Ctx
{
    public Dictionary<string, Var> Vars = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, string> Spell = new();
    public SqlError Error;
    public Var GetVar(string n) => Vars.TryGetValue(n, out var v) ? v : throw new SqlError(137, $"Must declare the scalar variable \"{n}\".");
    public string VarLiteral(string n)
    {
        var v = GetVar(n);
        // String values go in untyped, so PostgreSQL converts them as the context needs (T-SQL's implicit conversion).
        if (v.Type.StartsWith("varchar") || v.Type.StartsWith("char") || v.Type == "text")
            return v.Value == null ? "NULL" : v.Value is string vs ? Translator.Lit(vs) : "CAST(" + Translator.Lit(Convert.ToString(v.Value, CultureInfo.InvariantCulture)) + " AS text)";
        string lit = v.Value switch
        {
            null => "NULL",
            string s => Translator.Lit(s),
            bool b => b ? "true" : "false",
            DateTime d => "'" + d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture) + "'",
            DateTimeOffset o => "'" + o.ToString("yyyy-MM-dd HH:mm:ss.ffffffzzz", CultureInfo.InvariantCulture) + "'",
            TimeSpan t => "'" + t.ToString("c", CultureInfo.InvariantCulture) + "'",
            byte[] bytes => "'\\x" + Convert.ToHexString(bytes) + "'::bytea",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => Translator.Lit(v.Value.ToString())
        };
        return "CAST(" + lit + " AS " + v.Type + ")";
    }
}

sealed partial class Session
{
    NpgsqlConnection pg; NpgsqlTransaction tx; volatile NpgsqlCommand current;
    string dbName, loginUser;
    bool nocount, fmtOnly, inRpc;
    long lastRowCount; int lastError;
    Dictionary<string, string> names; bool namesDirty = true;
    public string DbName => dbName;
    public string LoginUser => loginUser;

    void OpenDatabase(string name)
    {
        if (tx != null) throw new SqlError(226, "USE is not allowed inside a user transaction.");
        string pgName = Program.PgDatabase(name, true);
        var c = new NpgsqlConnection(Program.PgBase + ";Database=" + pgName + ";Search Path=dbo,sys,public;Pooling=false");
        try { c.Open(); }
        catch (PostgresException e) when (e.SqlState == "3D000")
        {   // dropped from elsewhere since it was cached: make it again
            Program.ForgetDatabase(name); pgName = Program.PgDatabase(name, true);
            c = new NpgsqlConnection(c.ConnectionString); c.Open();
        }
        if (Program.TakeFresh(pgName)) c.ReloadTypes(); // a database made again under the same name has new type ids (citext)
        pg?.Dispose(); pg = c; dbName = pgName; namesDirty = true;
    }

    static string Message(Exception e) => e switch
    {
        PostgresException pe => pe.MessageText + (pe.Detail != null && pe.SqlState != "P0001" ? " (" + pe.Detail + ")" : ""),
        SqlError se => se.Message,
        _ => e.Message
    };

    public string GlobalVar(string name) => name.ToLowerInvariant() switch
    {
        "@@rowcount" => lastRowCount.ToString(),
        "@@error" => lastError.ToString(),
        "@@trancount" => tx != null ? "1" : "0",
        "@@fetch_status" => "-1",
        "@@servername" => Translator.Lit(ServerName),
        "@@version" => Translator.Lit("Microsoft SQL Server 2019 (stand-in on " + pg.PostgreSqlVersion + ")"),
        "@@spid" => spid.ToString(),
        "@@identity" => "sys.scope_identity()",
        "@@language" => "'us_english'",
        _ => throw new SqlError(50000, "Unsupported global variable " + name)
    };

    // ---- batch ----
    void Batch(string sql, Dictionary<string, Var> vars, bool rpc)
    {
        Program.Log($"[{spid}] {(rpc ? "RPC" : "SQL")} {dbName}: {sql}" + (vars != null && vars.Count > 0 ? "  -- " + string.Join(", ", vars.Select(v => v.Key + "=" + v.Value.Value)) : ""));
        inRpc = rpc; fmtOnly = false; foreignReady.Clear();
        bool failed = false;
        var ctx = new Ctx(); if (vars != null) ctx.Vars = vars;
        try { RunText(sql, ctx); }
        catch (SqlError e) { failed = true; lastError = e.Number; Program.Log($"[{spid}] error {e.Number}: {e.Message}"); w.Error(false, e.Number, 16, e.Message); }
        catch (ReturnSignal) { }
        catch (CancelSignal) { }
        if (rpc) { w.B(0x79); w.I32(failed ? -6 : 0); w.Done(0xFE, failed ? 2 : 0, 0xE0, 0); }
        else w.Done(0xFD, failed ? 2 : 0, 0, 0);
        w.Flush(true);
    }

    void RunText(string sql, Ctx ctx)
    {
        var parser = new TSql160Parser(true);
        var script = parser.Parse(new StringReader(sql), out var errors) as TSqlScript;
        if (errors.Count > 0)
        {
            var e = errors[0];
            throw new SqlError(102, $"Incorrect syntax near line {e.Line}, column {e.Column}: {e.Message}");
        }
        foreach (var b in script.Batches)
            foreach (var st in b.Statements) Exec(st, ctx, script.ScriptTokenStream);
    }

    Ctx curCtx;
    void Exec(TSqlStatement st, Ctx ctx, IList<TSqlParserToken> toks)
    {
        if (attention) throw new CancelSignal();
        curCtx = ctx;
        switch (st)
        {
            case DeclareVariableStatement d:
                foreach (var v in d.Declarations)
                {
                    string vt = Translator.MapType(v.DataType);
                    ctx.Vars[v.VariableName.Value] = new Var(vt, null);
                    if (v.Value != null) ctx.Vars[v.VariableName.Value].Value = Eval(v.Value, vt, ctx, toks);
                }
                return;
            case SetVariableStatement sv:
                {
                    var v = ctx.GetVar(sv.Variable.Name);
                    if (sv.Expression == null) throw new SqlError(50000, "Unsupported SET form.");
                    if (sv.AssignmentKind == AssignmentKind.Equals) v.Value = Eval(sv.Expression, v.Type, ctx, toks);
                    else
                    {
                        var tr = new Translator(this, ctx, toks);
                        string op = sv.AssignmentKind switch { AssignmentKind.SubtractEquals => "-", AssignmentKind.MultiplyEquals => "*", AssignmentKind.DivideEquals => "/", _ => "+" };
                        v.Value = Scalar("SELECT CAST((" + ctx.VarLiteral(sv.Variable.Name) + " " + op + " (" + tr.Tr(sv.Expression) + ")) AS " + v.Type + ")");
                    }
                    return;
                }
            case IfStatement ifs:
                if (EvalBool(ifs.Predicate, ctx, toks)) Exec(ifs.ThenStatement, ctx, toks);
                else if (ifs.ElseStatement != null) Exec(ifs.ElseStatement, ctx, toks);
                return;
            case WhileStatement ws:
                while (EvalBool(ws.Predicate, ctx, toks))
                {
                    if (attention) throw new CancelSignal();
                    try { Exec(ws.Statement, ctx, toks); }
                    catch (BreakSignal) { break; }
                    catch (ContinueSignal) { }
                }
                return;
            case BeginEndBlockStatement be:
                foreach (var s in be.StatementList.Statements) Exec(s, ctx, toks);
                return;
            case TryCatchStatement tc:
                try { foreach (var s in tc.TryStatements.Statements) Exec(s, ctx, toks); }
                catch (SqlError e)
                {
                    Program.Log($"[{spid}] caught {e.Number}: {e.Message}");
                    var saved = ctx.Error; ctx.Error = e; lastError = e.Number;
                    try { foreach (var s in tc.CatchStatements.Statements) Exec(s, ctx, toks); }
                    finally { ctx.Error = saved; }
                }
                return;
            case BreakStatement: throw new BreakSignal();
            case ContinueStatement: throw new ContinueSignal();
            case ReturnStatement: throw new ReturnSignal();
            case WaitForStatement wf:
                {
                    var txt = wf.Parameter is StringLiteral sl ? sl.Value : Convert.ToString(Eval((ScalarExpression)wf.Parameter, "text", ctx, toks));
                    var until = DateTime.Now + (wf.WaitForOption == WaitForOption.Delay ? TimeSpan.Parse(txt, CultureInfo.InvariantCulture) : (DateTime.Today + TimeSpan.Parse(txt, CultureInfo.InvariantCulture) - DateTime.Now));
                    while (DateTime.Now < until) { if (attention) throw new CancelSignal(); Thread.Sleep(50); }
                    return;
                }
            case PrintStatement ps:
                w.Error(true, 0, 0, Convert.ToString(Eval(ps.Expression, "text", ctx, toks)) ?? ""); return;
            case PredicateSetStatement pss:
                if ((pss.Options & SetOptions.NoCount) != 0) nocount = pss.IsOn;
                if ((pss.Options & SetOptions.FmtOnly) != 0) fmtOnly = pss.IsOn;
                return;
            // These options are accepted and have no effect here, while SQL Server applies them.
            // For example, SET ROWCOUNT in SQL Server limits the rows that later statements return
            // or change, and SET IDENTITY_INSERT ON allows explicit values in an identity column.
            case SetCommandStatement: case SetTransactionIsolationLevelStatement: case SetIdentityInsertStatement: case SetOnOffStatement:
            case AlterDatabaseStatement: case SetTextSizeStatement: case SetRowCountStatement:
                return; // session options without effect on PostgreSQL
            case BeginTransactionStatement: BeginTx(); return;
            case CommitTransactionStatement: EndTx(true); return;
            case RollbackTransactionStatement rt:
                if (rt.Name != null && tx != null) { tx.Rollback(rt.Name.Value.ToLowerInvariant()); return; }
                EndTx(false); return;
            case SaveTransactionStatement stx: if (tx != null) tx.Save(stx.Name.Value.ToLowerInvariant()); return;
            case UseStatement us:
                {
                    string old = dbName;
                    OpenDatabase(us.DatabaseName.Value);
                    w.EnvChange(1, dbName, old);
                    return;
                }
            case CreateDatabaseStatement cd:
                {
                    if (Program.PgDatabase(cd.DatabaseName.Value, false) != null) throw new SqlError(1801, $"Database '{cd.DatabaseName.Value}' already exists. Choose a different database name.");
                    Program.PgDatabase(cd.DatabaseName.Value, true);
                    return;
                }
            case DropDatabaseStatement dd:
                foreach (var dbn in dd.Databases)
                {
                    string pgn = Program.PgDatabase(dbn.Value, false) ?? (dd.IsIfExists ? null : throw new SqlError(3701, $"Cannot drop the database '{dbn.Value}', because it does not exist."));
                    if (pgn == null) continue;
                    using var c = new NpgsqlConnection(Program.PgBase + ";Database=postgres;Pooling=false"); c.Open();
                    using (var cmd = new NpgsqlCommand("DROP DATABASE \"" + pgn.Replace("\"", "\"\"") + "\" WITH (FORCE)", c)) cmd.ExecuteNonQuery();
                    Program.ForgetDatabase(dbn.Value);
                }
                return;
            case ExecuteStatement ex: Execute(ex, ctx, toks); return;
            case InsertBulkStatement ib:
                {
                    var tr = new Translator(this, ctx, toks);
                    bulk = new BulkTarget { Table = tr.Name(ib.To), Columns = ib.ColumnDefinitions.Select(c => c.Column.ColumnIdentifier.Value).ToList() };
                    Done(0, 0, false);
                    return;
                }
            case SelectStatement sel when sel.QueryExpression is QuerySpecification qs && qs.SelectElements.Any(e => e is SelectSetVariable):
                {
                    var tr = new Translator(this, ctx, toks);
                    var sql = tr.Statement(sel);
                    var vars = qs.SelectElements.OfType<SelectSetVariable>().Select(x => ctx.GetVar(x.Variable.Name)).ToList();
                    Run(sql, 0xC1, false, r => { for (int i = 0; i < vars.Count; i++) vars[i].Value = r.IsDBNull(i) ? null : r.GetValue(i); }, tr);
                    return;
                }
        }
        // Everything else is one PostgreSQL statement.
        var t = new Translator(this, ctx, toks);
        if (st is SelectStatement s2 && s2.Into != null) t.Into = s2.Into;
        string pgSql = t.Statement(st);
        int curCmd = st switch { SelectStatement => 0xC1, InsertStatement => 0xC3, DeleteStatement => 0xC4, UpdateStatement => 0xC5, _ => 0 };
        bool created = st is CreateTableStatement or AlterTableAddTableElementStatement or CreateSchemaStatement or CreateIndexStatement || (st is SelectStatement s3 && s3.Into != null);
        Run(pgSql, curCmd, curCmd != 0, null, t);
        if (created)
        {
            var created2 = new List<string>(t.Created);
            if (st is SelectStatement s4) { created2.Add(s4.Into.BaseIdentifier.Value); created2.AddRange(t.Spell.Values); }
            if (st is CreateSchemaStatement cs) created2.Add(cs.Name.Value);
            if (st is CreateIndexStatement ci) created2.Add(ci.Name.Value);
            RecordNames(created2);
        }
    }

    void RecordNames(IEnumerable<string> list)
    {
        foreach (var n in list.Where(n => !string.IsNullOrEmpty(n) && n != n.ToLowerInvariant()).Distinct())
        {
            using var cmd = new NpgsqlCommand("INSERT INTO sys.names VALUES (lower(@n), @n) ON CONFLICT (lname) DO UPDATE SET name = excluded.name", pg);
            cmd.Parameters.AddWithValue("n", n);
            Guarded(() => cmd.ExecuteNonQuery());
        }
        namesDirty = true;
    }

    string DisplayName(string pgName, Translator t)
    {
        if (pgName == "?column?") return "";
        if (t != null && t.Spell.TryGetValue(pgName, out var sp)) return sp;
        return names.TryGetValue(pgName, out var n) ? n : pgName;
    }
    void LoadNames()
    {
        if (namesDirty)
        {
            names = new Dictionary<string, string>();
            using var cmd = new NpgsqlCommand("SELECT lname, name FROM sys.names", pg);
            using var r = cmd.ExecuteReader();
            while (r.Read()) names[r.GetString(0)] = r.GetString(1);
            namesDirty = false;
        }
    }

    // ---- other databases: their schema imported through postgres_fdw into a per-session local schema ----
    readonly HashSet<string> foreignReady = new();
    public string ForeignSchema(string db, string schema)
    {
        string pgDb = Program.PgDatabase(db, false) ?? throw new SqlError(911, $"Database '{db}' does not exist. Make sure that the name is entered correctly.");
        string local = $"xdb:{spid}:{pgDb}:{schema}".ToLowerInvariant();
        if (local.Length > 63) local = local[..63];
        if (foreignReady.Add(local))
        {
            string srv = "xdb_" + Convert.ToHexString(Encoding.UTF8.GetBytes(pgDb.ToLowerInvariant())).ToLowerInvariant();
            if (srv.Length > 63) srv = srv[..63];
            string Q(string x) => "\"" + x.Replace("\"", "\"\"") + "\"";
            string L(string x) => "'" + x.Replace("'", "''") + "'";
            var b = new NpgsqlConnectionStringBuilder(Program.PgBase);
            string sql = $"DO $x$ BEGIN IF NOT EXISTS (SELECT 1 FROM pg_foreign_server WHERE srvname = {L(srv)}) THEN " +
                $"CREATE SERVER {Q(srv)} FOREIGN DATA WRAPPER postgres_fdw OPTIONS (host {L(b.Host)}, port {L(b.Port.ToString())}, dbname {L(pgDb)}); " +
                $"CREATE USER MAPPING FOR CURRENT_USER SERVER {Q(srv)} OPTIONS (user {L(b.Username)}, password_required 'false'); END IF; END $x$; " +
                $"DROP SCHEMA IF EXISTS {Q(local)} CASCADE; CREATE SCHEMA {Q(local)}; IMPORT FOREIGN SCHEMA {Q(schema.ToLowerInvariant())} FROM SERVER {Q(srv)} INTO {Q(local)};";
            Program.Log($"[{spid}]   pg: {sql}");
            Guarded(() => { using var cmd = new NpgsqlCommand(sql, pg, tx); cmd.ExecuteNonQuery(); });
        }
        return local;
    }

    // ---- EXEC ----
    void Execute(ExecuteStatement ex, Ctx ctx, IList<TSqlParserToken> toks)
    {
        var ent = ex.ExecuteSpecification.ExecutableEntity;
        if (ent is ExecutableStringList sl)
        {
            var sb = new StringBuilder();
            foreach (var part in sl.Strings) sb.Append(Convert.ToString(Eval(part, "text", ctx, toks)));
            var inner = new Ctx { Error = ctx.Error };
            RunText(sb.ToString(), inner);
            return;
        }
        var pr = (ExecutableProcedureReference)ent;
        string proc = pr.ProcedureReference?.ProcedureReference?.Name?.BaseIdentifier?.Value?.ToLowerInvariant()
            ?? (pr.ProcedureReference?.ProcedureVariable != null ? Convert.ToString(ctx.GetVar(pr.ProcedureReference.ProcedureVariable.Name).Value)?.ToLowerInvariant() : null);
        var args = pr.Parameters.Select(p => p.ParameterValue == null ? null : Eval(p.ParameterValue, "text", ctx, toks)).ToList();
        switch (proc)
        {
            case "sp_rename":
                {
                    string obj = Convert.ToString(args[0]), nn = Convert.ToString(args[1]), kind = args.Count > 2 ? Convert.ToString(args[2])?.ToUpperInvariant() : null;
                    var parts = Scalar("SELECT sys.name_parts(" + Translator.Lit(obj) + ")") as string[];
                    string Q(string x) => "\"" + x.Replace("\"", "\"\"") + "\"";
                    string sql;
                    if (kind == "COLUMN")
                    {
                        string table = string.Join(".", parts.Take(parts.Length - 1).Where(x => x != "").Select(Q));
                        sql = $"ALTER TABLE {table} RENAME COLUMN {Q(parts[^1])} TO {Translator.QuoteId(nn)}";
                    }
                    else if (kind == "INDEX") sql = $"ALTER INDEX {string.Join(".", parts.Where(x => x != "").Select(Q))} RENAME TO {Translator.QuoteId(nn)}";
                    else
                    {
                        // Without COLUMN or INDEX, the rename is always issued as ALTER TABLE
                        // here. SQL Server's sp_rename also handles other object kinds, such as
                        // DATABASE or USERDATATYPE, in their own way.
                        int oid = Convert.ToInt32(Scalar("SELECT coalesce(sys.object_id(" + Translator.Lit(obj) + "), 0)"));
                        if (oid == 0) throw new SqlError(15248, $"Either the parameter @objname is ambiguous or the claimed @objtype ({kind}) is wrong.");
                        sql = $"ALTER TABLE {string.Join(".", parts.Where(x => x != "").Select(Q))} RENAME TO {Translator.QuoteId(nn)}";
                    }
                    Run(sql, 0, false, null, null);
                    RecordNames(new[] { nn });
                    w.Error(true, 15477, 10, "Caution: Changing any part of an object name could break scripts and stored procedures.");
                    return;
                }
            case "sp_executesql":
                {
                    var inner = new Ctx { Error = ctx.Error };
                    if (args.Count > 1 && args[1] is string decl)
                    {
                        var declared = ParseParamDecl(decl);
                        int i = 2;
                        foreach (var p in pr.Parameters.Skip(2))
                        {
                            string n = p.Variable?.Name ?? declared.Keys.ElementAt(i - 2);
                            string ty = declared.TryGetValue(n, out var dt) ? dt : "text";
                            inner.Vars[n] = new Var(ty, p.ParameterValue == null ? null : Eval(p.ParameterValue, ty, ctx, toks));
                            i++;
                        }
                    }
                    RunText(Convert.ToString(args[0]), inner);
                    return;
                }
            case "sp_tablecollations_100": case "sp_tablecollations_90":
                Run("SELECT * FROM sys.sp_tablecollations_100(" + Translator.Lit(Convert.ToString(args[0])) + ")", 0xC1, true, null, null);
                return;
            // Only sp_rename, sp_executesql and sp_tablecollations_100/_90 are known here. Any
            // other procedure, including SQL Server system procedures such as sp_help, raises
            // error 2812 here, while SQL Server runs them.
            default:
                throw new SqlError(2812, $"Could not find stored procedure '{proc}'.");
        }
    }

    // ---- evaluation and running ----
    object Eval(ScalarExpression e, string type, Ctx ctx, IList<TSqlParserToken> toks)
    {
        if (e is StringLiteral sl && type == "text") return sl.Value;
        var tr = new Translator(this, ctx, toks);
        return Scalar("SELECT CAST((" + tr.Tr(e) + ") AS " + type + ")");
    }
    bool EvalBool(BooleanExpression b, Ctx ctx, IList<TSqlParserToken> toks)
    {
        var tr = new Translator(this, ctx, toks);
        return Convert.ToBoolean(Scalar("SELECT CASE WHEN " + tr.Tr(b) + " THEN true ELSE false END"));
    }
    object Scalar(string sql)
    {
        object res = null;
        Program.Log($"[{spid}]   pg: {sql}");
        Guarded(() =>
        {
            using var cmd = new NpgsqlCommand(sql, pg, tx);
            current = cmd;
            res = cmd.ExecuteScalar();
            current = null;
        });
        return res is DBNull ? null : res;
    }

    /// <summary>Runs fn on PostgreSQL; inside a user transaction a savepoint keeps a failed statement from ending it.</summary>
    void Guarded(Action fn)
    {
        bool sp = tx != null;
        try
        {
            if (sp) tx.Save("tsql_stmt");
            fn();
            if (sp) tx.Release("tsql_stmt");
        }
        catch (PostgresException e)
        {
            current = null;
            if (sp) try { tx.Rollback("tsql_stmt"); } catch { }
            if (attention && e.SqlState == "57014") throw new CancelSignal();
            int num = e.SqlState switch { "42P01" => 208, "42703" => 207, "42P07" => 2714, "23505" => 2627, "22001" => 8152, "23502" => 515, "42601" => 102, "22012" => 8134, _ => 50000 };
            var m = System.Text.RegularExpressions.Regex.Match(e.MessageText, "\"([^\"]+)\"");
            string nm = !m.Success ? null : curCtx != null && curCtx.Spell.TryGetValue(m.Groups[1].Value.Split('.').Last(), out var spl) ? spl
                : names != null && names.TryGetValue(m.Groups[1].Value, out var dn) ? dn : m.Groups[1].Value;
            string msg = num switch
            {
                208 when nm != null => $"Invalid object name '{nm}'.",
                207 when nm != null => $"Invalid column name '{nm}'.",
                2714 when nm != null => $"There is already an object named '{nm}' in the database.",
                8134 => "Divide by zero error encountered.",
                _ => Message(e)
            };
            throw new SqlError(num, msg);
        }
        catch (NpgsqlException e) when (attention) { current = null; throw new CancelSignal(); }
        catch (InvalidCastException e) { throw new SqlError(245, e.Message); }
        catch (OverflowException e) { throw new SqlError(8115, e.Message); }
    }

    void Done(int curCmd, long rows, bool count)
    {
        int status = 1 | (count && !nocount ? 0x10 : 0);
        w.Done(inRpc ? (byte)0xFF : (byte)0xFD, status, curCmd, count ? rows : 0);
    }

    void Run(string sql, int curCmd, bool countable, Action<NpgsqlDataReader> assign, Translator t)
    {
        Program.Log($"[{spid}]   pg: {sql}");
        long rows = 0; bool hadResult = false;
        if (assign == null) Guarded(LoadNames);
        Guarded(() =>
        {
            using var cmd = new NpgsqlCommand(sql, pg, tx);
            current = cmd;
            bool schemaOnly = fmtOnly && assign == null;
            using var r = cmd.ExecuteReader(schemaOnly ? CommandBehavior.SchemaOnly : CommandBehavior.Default);
            if (r.FieldCount > 0)
            {
                hadResult = true;
                if (assign != null) { while (r.Read()) { assign(r); rows++; } }
                else rows = SendResult(r, t, schemaOnly);
            }
            else rows = r.RecordsAffected;
            while (r.NextResult()) { }
            current = null;
        });
        lastRowCount = rows < 0 ? 0 : rows;
        if (assign != null) return;
        if (hadResult || countable) Done(curCmd, rows, rows >= 0);
        else Done(curCmd, 0, false);
    }

    long SendResult(NpgsqlDataReader r, Translator t, bool schemaOnly)
    {
        int n = r.FieldCount;
        var cols = new TdsType[n];
        bool buffer = false;
        System.Collections.ObjectModel.ReadOnlyCollection<Npgsql.Schema.NpgsqlDbColumn> schema = schemaOnly ? r.GetColumnSchema() : null;
        for (int i = 0; i < n; i++)
        {
            cols[i] = MapColumn(r.GetDataTypeName(i));
            cols[i].Name = DisplayName(r.GetName(i), t);
            if (schema != null && schema[i].IsIdentity == true) cols[i].Identity = true;
            if (cols[i].Type == 0x6A && cols[i].Prec == 0) buffer = true;
        }
        List<object[]> rows = null;
        if (buffer)
        {
            rows = new List<object[]>();
            while (r.Read()) { var vals = new object[n]; for (int i = 0; i < n; i++) vals[i] = ReadCol(r, i, cols[i]); rows.Add(vals); }
            for (int i = 0; i < n; i++)
                if (cols[i].Type == 0x6A && cols[i].Prec == 0)
                {
                    cols[i].Prec = 38;
                    cols[i].Scale = (byte)Math.Min(18, rows.Select(x => x[i] is decimal d ? d.Scale : 0).DefaultIfEmpty(0).Max());
                }
        }
        w.B(0x81); w.U16(n);
        foreach (var c in cols)
        {
            w.U32(0); w.U16(0x01 | 0x08 | (c.Identity ? 0x10 : 0));
            c.WriteInfo(w); w.BVarChar(c.Name);
        }
        long count = 0;
        Action<object[]> Row0 = null, Row = null;
        Row = vals =>
        {
            w.B(0xD1);
            for (int i = 0; i < n; i++) cols[i].WriteValue(w, vals[i]);
            count++;
            if (w.Length > 65536) { if (printRows) w.Discard(); else w.Flush(false); }
        };
        if (printRows) { Console.WriteLine(string.Join("\t", cols.Select(c => c.Name))); Row0 = Row; Row = v => { Console.WriteLine(string.Join("\t", v.Select(x => x is DBNull || x == null ? "NULL" : Convert.ToString(x, CultureInfo.InvariantCulture)))); Row0(v); }; }
        if (rows != null) foreach (var v in rows) Row(v);
        else if (!schemaOnly)
            while (r.Read())
            {
                if (attention) { try { current?.Cancel(); } catch { } throw new CancelSignal(); }
                var vals = new object[n]; for (int i = 0; i < n; i++) vals[i] = ReadCol(r, i, cols[i]); Row(vals);
            }
        return count;
    }

    static object ReadCol(NpgsqlDataReader r, int i, TdsType c)
    {
        if (r.IsDBNull(i)) return null;
        if (c.Type == 0xE7 && c.Plp && c.Collation == null)
            return r.GetFieldType(i) == typeof(string) ? r.GetString(i) : Convert.ToString(r.GetValue(i), CultureInfo.InvariantCulture);
        var v = r.GetValue(i);
        return v switch { string[] arr => string.Join(",", arr), Array a when v is not byte[] => string.Join(",", a.Cast<object>()), _ => v };
    }

    static TdsType MapColumn(string pgType)
    {
        string t = pgType.ToLowerInvariant(); int p = t.IndexOf('('); string b = p < 0 ? t : t[..p]; string args = p < 0 ? null : t[(p + 1)..t.IndexOf(')')];
        if (t.EndsWith("[]")) b = "array";
        switch (b)
        {
            case "integer": return new TdsType { Type = 0x26, MaxLen = 4 };
            case "bigint": case "oid": return new TdsType { Type = 0x26, MaxLen = 8 };
            case "smallint": return new TdsType { Type = 0x26, MaxLen = 2 };
            case "boolean": return new TdsType { Type = 0x68, MaxLen = 1 };
            case "real": return new TdsType { Type = 0x6D, MaxLen = 4 };
            case "double precision": return new TdsType { Type = 0x6D, MaxLen = 8 };
            case "numeric":
                if (args != null) { var a = args.Split(','); return new TdsType { Type = 0x6A, Prec = (byte)Math.Min(38, int.Parse(a[0])), Scale = (byte)(a.Length > 1 ? int.Parse(a[1]) : 0) }; }
                return new TdsType { Type = 0x6A };
            case "timestamp without time zone": case "timestamp with time zone": case "timestamp": return new TdsType { Type = 0x6F, MaxLen = 8 };
            case "date": return new TdsType { Type = 0x28 };
            case "time without time zone": case "time": return new TdsType { Type = 0x29, Scale = 7 };
            case "uuid": return new TdsType { Type = 0x24, MaxLen = 16 };
            case "bytea": return new TdsType { Type = 0xA5, Plp = true };
            case "character varying":
                if (args != null && int.TryParse(args, out int vl) && vl <= 4000) return new TdsType { Type = 0xE7, MaxLen = Math.Max(2, vl * 2), Collation = TdsWriter.Collation };
                return new TdsType { Type = 0xE7, Plp = true, Collation = TdsWriter.Collation };
            case "character":
                if (args != null && int.TryParse(args, out int cl) && cl <= 4000) return new TdsType { Type = 0xEF, MaxLen = cl * 2, Collation = TdsWriter.Collation };
                return new TdsType { Type = 0xE7, Plp = true, Collation = TdsWriter.Collation };
            case "text": case "citext": case "name": case "unknown":
                return new TdsType { Type = 0xE7, Plp = true, Collation = TdsWriter.Collation };
            default: return new TdsType { Type = 0xE7, Plp = true };
        }
    }
}
