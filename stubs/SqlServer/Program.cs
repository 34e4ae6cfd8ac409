// SQL Server stand-in for EvveRo: a small TDS server (the protocol System.Data.SqlClient speaks) that does all its
// work in PostgreSQL through Npgsql. One PostgreSQL database per SQL Server database; T-SQL is translated (Translate.cs)
// and its control flow run here (Engine.cs). Settings (environment):
//   SQLSTANDIN_PORT (1433), SQLSTANDIN_PORT2 (port + 1000: the same databases served as a second server, @@SERVERNAME
//   <machine>\SOURCE), SQLSTANDIN_USER (sa), SQLSTANDIN_PASSWORD (StandIn#2026),
//   SQLSTANDIN_PGHOST (/tmp), SQLSTANDIN_PGPORT (5433), SQLSTANDIN_PGUSER (postgres), SQLSTANDIN_LOG (file for a trace of batches).
using System.Net;
using System.Net.Sockets;
using System.Text;
using Npgsql;

namespace SqlServerStandIn;

static class Program
{
    public static string User = Env("SQLSTANDIN_USER", "sa"), Password = Env("SQLSTANDIN_PASSWORD", "StandIn#2026");
    public static string PgBase = $"Host={Env("SQLSTANDIN_PGHOST", "/tmp")};Port={Env("SQLSTANDIN_PGPORT", "5433")};Username={Env("SQLSTANDIN_PGUSER", "postgres")};Include Error Detail=true;Timeout=30;Command Timeout=0";
    static readonly string LogFile = Environment.GetEnvironmentVariable("SQLSTANDIN_LOG");
    static readonly object logLock = new();
    static readonly Dictionary<string, string> dbNames = new(StringComparer.OrdinalIgnoreCase);
    static readonly HashSet<string> setUp = new();
    static int spid = 50;

    static string Env(string n, string d) => string.IsNullOrEmpty(Environment.GetEnvironmentVariable(n)) ? d : Environment.GetEnvironmentVariable(n);

    public static void Log(string s)
    {
        if (LogFile == null) return;
        lock (logLock) File.AppendAllText(LogFile, DateTime.Now.ToString("HH:mm:ss.fff ") + s + "\n");
    }

    static int Main(string[] args)
    {
        if (args.Length == 3 && args[0] == "--run") return Session.RunScript(args[1], File.ReadAllText(args[2]));
        int port = int.Parse(Env("SQLSTANDIN_PORT", "1433"));
        // A second port answers as another server (a named instance, for a source that is not on the warehouse's server).
        int port2 = int.Parse(Env("SQLSTANDIN_PORT2", (port + 1000).ToString()));
        new Thread(() => { try { Listen(port2, Environment.MachineName + "\\SOURCE"); } catch (Exception e) { Console.WriteLine($"Port {port2} not served: {e.Message}"); } }) { IsBackground = true }.Start();
        Listen(port, Environment.MachineName);
        return 0;
    }

    static void Listen(int port, string serverName)
    {
        var l = new TcpListener(IPAddress.Loopback, port);
        l.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port} as {serverName}");
        while (true)
        {
            var c = l.AcceptTcpClient();
            c.NoDelay = true;
            int id = Interlocked.Increment(ref spid);
            new Thread(() => { try { new Session(c, id, serverName).Run(); } catch (Exception e) { Log("session " + id + " ended: " + e.Message); } finally { c.Close(); } }) { IsBackground = true }.Start();
        }
    }

    /// <summary>The PostgreSQL database standing for a SQL Server database; made (with setup.sql) on first use.</summary>
    public static string PgDatabase(string name, bool create)
    {
        if (string.IsNullOrWhiteSpace(name)) name = "master";
        lock (dbNames)
        {
            if (!dbNames.TryGetValue(name, out var pgName))
            {
                using var c = new NpgsqlConnection(PgBase + ";Database=postgres;Pooling=false");
                c.Open();
                using (var cmd = new NpgsqlCommand("SELECT datname FROM pg_database WHERE lower(datname) = lower(@n)", c))
                {
                    cmd.Parameters.AddWithValue("n", name);
                    pgName = cmd.ExecuteScalar() as string;
                }
                if (pgName == null)
                {
                    if (!create) return null;
                    using var cmd = new NpgsqlCommand("CREATE DATABASE \"" + name.Replace("\"", "\"\"") + "\"", c);
                    cmd.ExecuteNonQuery();
                    pgName = name;
                    lock (fresh) fresh.Add(pgName);
                }
                dbNames[name] = pgName;
            }
            if (!setUp.Contains(pgName))
            {
                using var c = new NpgsqlConnection(PgBase + ";Database=" + pgName + ";Pooling=false");
                c.Open();
                var script = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "setup.sql"));
                using (var cmd = new NpgsqlCommand(script, c)) cmd.ExecuteNonQuery();
                using (var cmd = new NpgsqlCommand("INSERT INTO sys.names VALUES (lower(@n), @n) ON CONFLICT (lname) DO UPDATE SET name = excluded.name", c))
                { cmd.Parameters.AddWithValue("n", pgName); cmd.ExecuteNonQuery(); }
                setUp.Add(pgName);
            }
            return pgName;
        }
    }
    static readonly HashSet<string> fresh = new();
    public static bool TakeFresh(string pgName) { lock (fresh) return fresh.Remove(pgName); }
    public static void ForgetDatabase(string name) { lock (dbNames) { if (dbNames.Remove(name, out var pg)) setUp.Remove(pg); } }
}
