// SQL Server stand-in: one client connection — pre-login, LOGIN7, and dispatch of batches, RPCs, transaction
// requests, bulk loads and attention.
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using Npgsql;

namespace SqlServerStandIn;

sealed partial class Session
{
    readonly TcpClient client; readonly Stream net; readonly TdsReader rd; readonly TdsWriter w;
    readonly int spid; readonly object sendLock = new();
    readonly BlockingCollection<(byte type, byte status, byte[] data)> queue = new();
    volatile bool busy, attention;
    string loginDb;

    public readonly string ServerName = Environment.MachineName;
    public Session(TcpClient c, int spid, string serverName)
    {
        client = c; net = c.GetStream(); this.spid = spid; ServerName = serverName;
        rd = new TdsReader(net); w = new TdsWriter(net, sendLock);
    }

    /// <summary>Runs a T-SQL script through the same translation (start.sh sql DB FILE); prints its result sets.</summary>
    public static int RunScript(string db, string sql)
    {
        var s = new Session(db);
        try
        {
            var ctx = new Ctx();
            s.RunText(sql, ctx);
            return 0;
        }
        catch (SqlError e) { Console.Error.WriteLine($"Msg {e.Number}: {e.Message}"); return 1; }
        finally { s.pg?.Dispose(); }
    }
    Session(string db)
    {
        spid = 1; net = new MemoryStream(); w = new TdsWriter(net, sendLock); loginUser = Program.User;
        OpenDatabase(db); loginDb = dbName; printRows = true;
    }
    bool printRows;

    public void Run()
    {
        var reader = new Thread(ReadLoop) { IsBackground = true };
        reader.Start();
        try
        {
            foreach (var m in queue.GetConsumingEnumerable())
            {
                busy = true;
                try { Handle(m.type, m.status, m.data); }
                catch (IOException) { return; }
                catch (Exception e) when (e is not IOException)
                {
                    Program.Log($"[{spid}] internal: {e}");
                    try { w.Error(false, 50000, 16, "Stand-in internal error: " + e.Message); w.Done(0xFD, 2, 0, 0); w.Flush(true); } catch { return; }
                }
                lock (sendLock)
                {
                    busy = false;
                    if (attention) { attention = false; w.Done(0xFD, 0x20, 0, 0); w.Flush(true); }
                }
            }
        }
        finally
        {
            try
            {
                if (tx != null) tx.Rollback();
                using var c = new NpgsqlCommand($"DO $x$ DECLARE n text; BEGIN FOR n IN SELECT nspname FROM pg_namespace WHERE nspname LIKE 'xdb:{spid}:%' LOOP EXECUTE 'DROP SCHEMA ' || quote_ident(n) || ' CASCADE'; END LOOP; END $x$", pg);
                if (pg != null) c.ExecuteNonQuery();
            }
            catch { }
            try { pg?.Dispose(); } catch { }
        }
    }

    void ReadLoop()
    {
        try
        {
            while (true)
            {
                var m = rd.ReadMessage();
                if (m == null) break;
                if (m.Value.type == 6)
                {
                    Program.Log($"[{spid}] attention (busy={busy})");
                    lock (sendLock)
                    {
                        if (busy) { attention = true; try { current?.Cancel(); } catch { } }
                        else { w.Done(0xFD, 0x20, 0, 0); w.Flush(true); }
                    }
                    continue;
                }
                queue.Add(m.Value);
            }
        }
        catch { }
        queue.CompleteAdding();
    }

    void Handle(byte type, byte status, byte[] data)
    {
        if ((status & 0x18) != 0 && pg != null) ResetConnection();
        switch (type)
        {
            // The client's pre-login packet is never read, so its encryption and instance options
            // are ignored; SQL Server reads them and answers what the client asked for.
            case 0x12: PreLogin(); break;
            case 0x10: Login(data); break;
            case 0x01: { int h = SkipHeaders(data); Batch(Encoding.Unicode.GetString(data, h, data.Length - h), null, false); break; }
            case 0x03: Rpc(data); break;
            case 0x0E: TransactionRequest(data); break;
            case 0x07: BulkLoad(data); break;
            default: w.Error(false, 50000, 16, "Unsupported TDS message type " + type); w.Done(0xFD, 2, 0, 0); w.Flush(true); break;
        }
    }

    static int SkipHeaders(byte[] d) => d.Length >= 4 && BinaryPrimitives.ReadInt32LittleEndian(d) is int n && n >= 4 && n <= d.Length && n < 1024 ? n : 0;

    void PreLogin()
    {
        // VERSION 15.0.2000, ENCRYPTION = NOT_SUP, INSTOPT, THREADID, MARS off
        var opts = new (byte tok, byte[] val)[] {
            (0, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, Array.Empty<byte>()), (4, new byte[] { 0 }) };
        int off = opts.Length * 5 + 1; var ms = new MemoryStream();
        foreach (var (tok, val) in opts) { ms.WriteByte(tok); ms.WriteByte((byte)(off >> 8)); ms.WriteByte((byte)off); ms.WriteByte((byte)(val.Length >> 8)); ms.WriteByte((byte)val.Length); off += val.Length; }
        ms.WriteByte(0xFF);
        foreach (var (_, val) in opts) ms.Write(val);
        w.SendRaw(4, ms.ToArray());
    }

    void Login(byte[] d)
    {
        string Str(int pos) { int o = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(pos)), n = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(pos + 2)); return Encoding.Unicode.GetString(d, o, n * 2); }
        int packetSize = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(8));
        string user = Str(40), db = Str(68);
        int po = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(44)), pn = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(46));
        var pw = new byte[pn * 2];
        for (int i = 0; i < pw.Length; i++) { byte b = (byte)(d[po + i] ^ 0xA5); pw[i] = (byte)((b << 4) | (b >> 4)); }
        string password = Encoding.Unicode.GetString(pw);
        Program.Log($"[{spid}] login user={user} db={db}");
        // Only the one configured user and password are accepted, and the remaining LOGIN7 fields
        // go unread; SQL Server checks the login against its own principals.
        if (!string.Equals(user, Program.User, StringComparison.OrdinalIgnoreCase) || password != Program.Password)
        {
            w.Error(false, 18456, 14, $"Login failed for user '{user}'."); w.Done(0xFD, 2, 0, 0); w.Flush(true);
            throw new IOException("login failed");
        }
        loginUser = user;
        try { OpenDatabase(string.IsNullOrEmpty(db) ? "master" : db); }
        catch (Exception e)
        {
            w.Error(false, 4060, 11, $"Cannot open database \"{db}\" requested by the login. The login failed. ({e.Message})"); w.Done(0xFD, 2, 0, 0); w.Flush(true);
            throw new IOException("login failed");
        }
        loginDb = dbName;
        w.EnvChange(1, dbName, "master");
        w.EnvChangeBin(7, TdsWriter.Collation, Array.Empty<byte>());
        w.EnvChange(2, "us_english", "");
        w.LoginAck();
        if (packetSize >= 512 && packetSize <= 32767) { w.EnvChange(4, packetSize.ToString(), "4096"); }
        w.Done(0xFD, 0, 0, 0);
        w.Flush(true);
        if (packetSize >= 512 && packetSize <= 32767) w.PacketSize = packetSize;
    }

    void ResetConnection()
    {
        try { if (tx != null) { tx.Rollback(); tx = null; } } catch { tx = null; }
        try { using var c = new NpgsqlCommand("DISCARD TEMP", pg); c.ExecuteNonQuery(); } catch { }
        if (!string.Equals(dbName, loginDb, StringComparison.OrdinalIgnoreCase)) OpenDatabase(loginDb);
        nocount = false; fmtOnly = false; bulk = null;
    }

    void Rpc(byte[] d)
    {
        var r = new BinaryReader(new MemoryStream(d, SkipHeaders(d), d.Length - SkipHeaders(d)), Encoding.Unicode);
        int nameLen = r.ReadUInt16(); string proc; int procId = 0;
        // Only procedure ID 10 is mapped to a name here; SQL Server also accepts the other
        // well-known IDs such as sp_prepare and sp_execute, which in this stub become an unknown
        // proc#N name.
        if (nameLen == 0xFFFF) { procId = r.ReadUInt16(); proc = procId == 10 ? "sp_executesql" : "proc#" + procId; }
        else proc = Encoding.Unicode.GetString(r.ReadBytes(nameLen * 2));
        // Option flags such as WithRecompile and NoMetaData are read and ignored here, while SQL
        // Server acts on them.
        r.ReadUInt16(); // option flags
        var prms = new List<(string name, TdsType type, object value)>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            string name = TdsType.ReadBVar(r); r.ReadByte();
            var t = TdsType.ReadInfo(r);
            prms.Add((name, t, t.ReadValue(r)));
        }
        if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) && !proc.EndsWith(".sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            // Any other procedure name: run it as EXEC <proc> @p = value, …
            var vars0 = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
            var call = new StringBuilder("EXEC " + proc);
            for (int i = 0; i < prms.Count; i++)
            {
                string n = string.IsNullOrEmpty(prms[i].name) ? "@__p" + i : prms[i].name;
                vars0[n] = new Var(Translator.MapTypeName(prms[i].type.SqlTypeName()), prms[i].value is DBNull ? null : prms[i].value);
                call.Append(i == 0 ? " " : ", ").Append(string.IsNullOrEmpty(prms[i].name) ? n : prms[i].name + " = " + prms[i].name);
            }
            Batch(call.ToString(), vars0, true);
            return;
        }
        string stmt = prms.Count > 0 ? prms[0].value as string : "";
        var vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
        if (prms.Count > 1 && prms[1].value is string decl)
        {
            var declared = ParseParamDecl(decl);
            for (int i = 2; i < prms.Count; i++)
            {
                string n = prms[i].name;
                string pgType = declared.TryGetValue(n, out var dt) ? dt : Translator.MapTypeName(prms[i].type.SqlTypeName());
                vars[n] = new Var(pgType, prms[i].value is DBNull ? null : prms[i].value);
            }
        }
        Batch(stmt, vars, true);
    }

    static Dictionary<string, string> ParseParamDecl(string decl)
    {
        var res = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        int depth = 0, start = 0;
        var parts = new List<string>();
        for (int i = 0; i < decl.Length; i++)
        {
            if (decl[i] == '(') depth++; else if (decl[i] == ')') depth--;
            else if (decl[i] == ',' && depth == 0) { parts.Add(decl.Substring(start, i - start)); start = i + 1; }
        }
        parts.Add(decl.Substring(start));
        foreach (var p in parts)
        {
            var s = p.Trim(); int sp = s.IndexOfAny(new[] { ' ', '\t' });
            if (sp < 0) continue;
            string type = s.Substring(sp + 1).Trim();
            if (type.EndsWith(" output", StringComparison.OrdinalIgnoreCase)) type = type[..^7].Trim();
            if (type.EndsWith(" out", StringComparison.OrdinalIgnoreCase)) type = type[..^4].Trim();
            res[s.Substring(0, sp)] = Translator.MapTypeName(type);
        }
        return res;
    }

    static readonly byte[] txDesc = { 1, 0, 0, 0, 0, 0, 0, 0 };
    void TransactionRequest(byte[] d)
    {
        int h = SkipHeaders(d);
        int req = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(h));
        try
        {
            switch (req)
            {
                // The isolation level and transaction name in the begin request are ignored; SQL
                // Server applies the requested isolation level.
                case 5: BeginTx(); break;
                case 7: case 8:
                    {
                        bool commit = req == 7;
                        // A named rollback still rolls back the whole transaction, because the
                        // name is only skipped to reach the begin-again flag; SQL Server rolls
                        // back to the named savepoint instead.
                        int nlen = d[h + 2]; bool beginAgain = d.Length > h + 3 + nlen * 2 && d[h + 3 + nlen * 2] != 0;
                        EndTx(commit);
                        if (beginAgain) BeginTx();
                        break;
                    }
                // The savepoint is always named from the spid, not from the name carried in the
                // request as SQL Server uses it.
                case 9: { if (tx != null) tx.Save("sp_" + spid); break; }
                default: break;
            }
        }
        catch (Exception e) { w.Error(false, 3902, 16, Message(e)); w.Done(0xFD, 2, 0, 0); w.Flush(true); return; }
        w.Done(0xFD, 0, 0, 0); w.Flush(true);
    }

    void BeginTx()
    {
        if (tx == null) tx = pg.BeginTransaction();
        // Every transaction gets the same descriptor, whereas SQL Server hands out a distinct
        // descriptor per transaction.
        w.EnvChangeBin(8, txDesc, Array.Empty<byte>());
    }
    void EndTx(bool commit)
    {
        if (tx == null) throw new SqlError(3902, commit ? "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION." : "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        try { if (commit) tx.Commit(); else tx.Rollback(); }
        finally { tx = null; }
        w.EnvChangeBin(commit ? (byte)9 : (byte)10, Array.Empty<byte>(), txDesc);
    }

    // ---- SqlBulkCopy: "insert bulk" (Engine.cs) names the table and columns; the bulk message brings the rows ----
    sealed class BulkTarget { public string Table; public List<string> Columns; }
    BulkTarget bulk;

    void BulkLoad(byte[] d)
    {
        var r = new BinaryReader(new MemoryStream(d), Encoding.Unicode);
        long rows = 0;
        try
        {
            if (bulk == null) throw new SqlError(4804, "Bulk data received without a preceding insert bulk statement.");
            List<TdsType> cols = null;
            NpgsqlCopyTextWriter copy = null;
            var sb = new StringBuilder();
            try
            {
                while (r.BaseStream.Position < r.BaseStream.Length)
                {
                    byte tok = r.ReadByte();
                    if (tok == 0x81)
                    {
                        int n = r.ReadUInt16(); cols = new List<TdsType>();
                        for (int i = 0; i < n; i++)
                        {
                            r.ReadUInt32(); r.ReadUInt16(); var t = TdsType.ReadInfo(r);
                            if (t.Type is 0x63 or 0x23 or 0x22) { int parts = r.ReadByte(); for (int k = 0; k < parts; k++) TdsType.ReadUsVar(r); }
                            t.Name = TdsType.ReadBVar(r); cols.Add(t);
                        }
                        var names = string.Join(", ", cols.Select(c => Translator.QuoteId(c.Name)));
                        copy = (NpgsqlCopyTextWriter)pg.BeginTextImport($"COPY {bulk.Table} ({names}) FROM STDIN");
                    }
                    else if (tok == 0xD1)
                    {
                        sb.Clear();
                        for (int i = 0; i < cols.Count; i++)
                        {
                            if (i > 0) sb.Append('\t');
                            sb.Append(CopyText(cols[i].ReadValue(r)));
                        }
                        sb.Append('\n'); copy.Write(sb.ToString()); rows++;
                    }
                    else if (tok == 0xFD) { r.ReadBytes(12); }
                    else throw new SqlError(4804, "Unexpected token in bulk data: 0x" + tok.ToString("X2"));
                }
            }
            finally { copy?.Dispose(); }
        }
        catch (Exception e)
        {
            bulk = null;
            w.Error(false, e is SqlError se ? se.Number : 4866, 16, Message(e)); w.Done(0xFD, 2, 0, 0); w.Flush(true);
            return;
        }
        bulk = null;
        w.Done(0xFD, 0x10, 0xC3, rows); w.Flush(true);
    }

    static string CopyText(object v)
    {
        switch (v)
        {
            case null: case DBNull: return "\\N";
            case string s: return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
            case bool b: return b ? "t" : "f";
            case DateTime dt: return dt.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", System.Globalization.CultureInfo.InvariantCulture);
            case DateTimeOffset o: return o.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFFzzz", System.Globalization.CultureInfo.InvariantCulture);
            case byte[] bytes: return "\\\\x" + Convert.ToHexString(bytes);
            case IFormattable f: return f.ToString(null, System.Globalization.CultureInfo.InvariantCulture);
            default: return v.ToString();
        }
    }
}
