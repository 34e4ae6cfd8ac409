// Stand-in for Oracle.ManagedDataAccess.Client (ODP.NET): its .NET Framework build is not served here and no
// Oracle server runs here. Only the members EvveRo calls (RENBELIXOracleMetaData, RENBELIXOracleLoad), written
// from those callers. The SQL goes through Npgsql to the PostgreSQL database named by SERVICE_NAME at HOST:PORT
// of the connection string's descriptor; dictionary.sql beside this file gives that database the Oracle
// dictionary views the program reads. ":name" binds become Npgsql "@name" parameters.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleConnection : DbConnection
    {
        internal readonly NpgsqlConnection Inner = new NpgsqlConnection();
        string connectionString = "";

        public OracleConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get => connectionString;
            set { connectionString = value ?? ""; Inner.ConnectionString = ToNpgsql(connectionString); }
        }

        // "Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=h)(PORT=p))(CONNECT_DATA=(SERVICE_NAME=s)));User Id=u;
        // Password='pw'" or an easy-connect "Data Source=h[:p][/s]" becomes Host, Port, Database, Username, Password.
        static string ToNpgsql(string oracle)
        {
            if (oracle.Trim() == "") return "";
            var src = new DbConnectionStringBuilder { ConnectionString = oracle };
            var dst = new NpgsqlConnectionStringBuilder();
            foreach (string key in src.Keys)
            {
                string value = src[key].ToString();
                switch (key.ToLowerInvariant())
                {
                    case "data source":
                        if (value.Contains("("))
                        {
                            dst.Host = Part(value, "HOST") ?? "localhost";
                            dst.Port = int.Parse(Part(value, "PORT") ?? "1521");
                            dst.Database = Part(value, "SERVICE_NAME") ?? Part(value, "SID");
                        }
                        else
                        {
                            var m = Regex.Match(value, @"^\s*([^:/]+)(?::(\d+))?(?:/(.+?))?\s*$");
                            // A source that does not match this pattern throws ArgumentException
                            // as soon as the connection string is set. ODP.NET reports ORA-12154
                            // as an OracleException, and only when Open is called.
                            if (!m.Success) throw new ArgumentException("ORA-12154: could not resolve the connect identifier specified: " + value);
                            dst.Host = m.Groups[1].Value;
                            if (m.Groups[2].Success) dst.Port = int.Parse(m.Groups[2].Value);
                            if (m.Groups[3].Success) dst.Database = m.Groups[3].Value;
                        }
                        break;
                    case "user id": dst.Username = value; break;
                    case "password": dst.Password = value; break;
                    case "persist security info": dst.PersistSecurityInfo = bool.Parse(value); break;
                    case "connection timeout": dst.Timeout = int.Parse(value); break;
                    case "pooling": dst.Pooling = bool.Parse(value); break;
                }
            }
            return dst.ConnectionString;
        }

        static string Part(string descriptor, string name)
        {
            var m = Regex.Match(descriptor, @"\(\s*" + name + @"\s*=\s*([^)]+?)\s*\)", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value : null;
        }

        public override string Database => Inner.Database;
        public override string DataSource => Inner.Host;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public override void Open() => Inner.Open();
        public override void Close() => Inner.Close();
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => Inner.BeginTransaction(isolationLevel);
        protected override DbCommand CreateDbCommand() => new OracleCommand(null, this);
        protected override void Dispose(bool disposing) { if (disposing) Inner.Dispose(); base.Dispose(disposing); }
    }

    public sealed class OracleCommand : DbCommand
    {
        readonly NpgsqlCommand inner = new NpgsqlCommand { CommandTimeout = 0 };   // ODP.NET's default: no limit
        OracleConnection connection;

        public OracleCommand() { }
        public OracleCommand(string commandText, OracleConnection connection) { CommandText = commandText; Connection = connection; }

        /// <summary>True: ":name" placeholders take the parameter of that name; false (Oracle's default): they take
        /// the parameters in the order the placeholders appear.</summary>
        public bool BindByName { get; set; }
        public override string CommandText { get; set; }
        public override int CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }
        public override CommandType CommandType { get => inner.CommandType; set => inner.CommandType = value; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get => inner.UpdatedRowSource; set => inner.UpdatedRowSource = value; }
        public new OracleConnection Connection { get => connection; set { connection = value; inner.Connection = value?.Inner; } }
        protected override DbConnection DbConnection { get => Connection; set => Connection = (OracleConnection)value; }
        /// <summary>
        /// Parameters hands out Npgsql's own collection here, where ODP.NET gives an
        /// OracleParameterCollection, so the members and types seen through it are Npgsql's.
        /// </summary>
        public new NpgsqlParameterCollection Parameters => inner.Parameters;
        protected override DbParameterCollection DbParameterCollection => inner.Parameters;
        protected override DbTransaction DbTransaction { get => inner.Transaction; set => inner.Transaction = (NpgsqlTransaction)value; }

        public override void Cancel() => inner.Cancel();
        protected override DbParameter CreateDbParameter() => new OracleParameter();
        public override void Prepare() { Translate(); inner.Prepare(); }
        public override int ExecuteNonQuery() { Translate(); return inner.ExecuteNonQuery(); }
        public override object ExecuteScalar() { Translate(); return inner.ExecuteScalar(); }
        public new OracleDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);
        public new OracleDataReader ExecuteReader(CommandBehavior behavior) { Translate(); return new OracleDataReader(inner.ExecuteReader(behavior)); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader(behavior);
        protected override void Dispose(bool disposing) { if (disposing) inner.Dispose(); base.Dispose(disposing); }

        // Rewrites ":name" outside string literals and quoted names as "@name" (by position when BindByName is off).
        void Translate()
        {
            string sql = CommandText ?? "";
            var sb = new StringBuilder(sql.Length);
            int position = 0;
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'' || c == '"')
                {
                    int end = sql.IndexOf(c, i + 1);
                    if (end < 0) end = sql.Length - 1;
                    sb.Append(sql, i, end - i + 1);
                    i = end;
                }
                else if (c == ':' && i + 1 < sql.Length && (char.IsLetter(sql[i + 1]) || sql[i + 1] == '_')
                         && (i == 0 || (sql[i - 1] != ':' && !char.IsLetterOrDigit(sql[i - 1]))))
                {
                    int end = i + 1;
                    while (end < sql.Length && (char.IsLetterOrDigit(sql[end]) || sql[end] == '_' || sql[end] == '$' || sql[end] == '#')) end++;
                    string name = sql.Substring(i + 1, end - i - 1);
                    if (!BindByName && position < inner.Parameters.Count) name = inner.Parameters[position].ParameterName;
                    position++;
                    sb.Append('@').Append(name);
                    i = end - 1;
                }
                else sb.Append(c);
            }
            inner.CommandText = sb.ToString();
        }
    }

    public class OracleParameter : NpgsqlParameter
    {
        public OracleParameter() { }
        public OracleParameter(string parameterName, object obj) : base(parameterName.TrimStart(':'), obj) { }
    }

    /// <summary>The Oracle types a PostgreSQL column is reported as in GetSchemaTable's ProviderType.</summary>
    public enum OracleDbType { Blob, Boolean, Char, Clob, Date, Decimal, Double, Int32, Int64, TimeStamp, TimeStampTZ, Varchar2 }

    public sealed class OracleDataReader : DbDataReader
    {
        readonly NpgsqlDataReader inner;
        internal OracleDataReader(NpgsqlDataReader inner) { this.inner = inner; }

        public override object this[int ordinal] => inner[ordinal];
        public override object this[string name] => inner[name];
        public override int Depth => inner.Depth;
        public override int FieldCount => inner.FieldCount;
        public override bool HasRows => inner.HasRows;
        public override bool IsClosed => inner.IsClosed;
        public override int RecordsAffected => inner.RecordsAffected;
        public override bool GetBoolean(int ordinal) => inner.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => inner.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => inner.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => inner.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => inner.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => inner.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => inner.GetDouble(ordinal);
        public override IEnumerator GetEnumerator() => inner.GetEnumerator();
        public override Type GetFieldType(int ordinal) => inner.GetFieldType(ordinal);
        public override float GetFloat(int ordinal) => inner.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => inner.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => inner.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => inner.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => inner.GetInt64(ordinal);
        public override string GetName(int ordinal) => inner.GetName(ordinal);
        public override int GetOrdinal(string name) => inner.GetOrdinal(name);
        public override string GetString(int ordinal) => inner.GetString(ordinal);
        public override object GetValue(int ordinal) => inner.GetValue(ordinal);
        public override int GetValues(object[] values) => inner.GetValues(values);
        public override bool IsDBNull(int ordinal) => inner.IsDBNull(ordinal);
        public override bool NextResult() => inner.NextResult();
        public override bool Read() => inner.Read();
        public override void Close() => inner.Close();
        protected override void Dispose(bool disposing) { if (disposing) inner.Dispose(); base.Dispose(disposing); }

        /// <summary>Npgsql's schema table, with ProviderType given as the OracleDbType of each column's PostgreSQL
        /// type, and the sizes that type reports under Oracle (integers as NUMBER(10)/NUMBER(19)).</summary>
        public override DataTable GetSchemaTable()
        {
            DataTable schema = inner.GetSchemaTable();
            if (schema == null) return null;
            int providerOrdinal = schema.Columns["ProviderType"].Ordinal;
            schema.Columns.Remove("ProviderType");
            DataColumn provider = schema.Columns.Add("ProviderType", typeof(int));
            provider.SetOrdinal(providerOrdinal);
            foreach (DataRow row in schema.Rows)
            {
                string pgType = row["DataTypeName"].ToString().ToLowerInvariant();
                bool numeric = false;
                OracleDbType type;
                switch (Regex.Replace(pgType, @"\(.*\)", "").Trim())
                {
                    case "character varying": case "varchar": type = OracleDbType.Varchar2; Size(row, 4000); break;
                    case "character": case "char": case "bpchar": type = OracleDbType.Char; Size(row, 2000); break;
                    case "smallint": case "integer": case "int2": case "int4": type = OracleDbType.Int32; row["ColumnSize"] = 10; break;
                    case "bigint": case "int8": type = OracleDbType.Int64; row["ColumnSize"] = 19; break;
                    case "numeric":
                        // NUMBER(p,s) keeps its precision and scale; an unconstrained numeric is read as a double
                        numeric = !(row["NumericPrecision"] is DBNull) && Convert.ToInt32(row["NumericPrecision"]) > 0;
                        type = numeric ? OracleDbType.Decimal : OracleDbType.Double; row["ColumnSize"] = 22; break;
                    case "real": case "double precision": case "float4": case "float8": type = OracleDbType.Double; row["ColumnSize"] = 22; break;
                    case "boolean": case "bool": type = OracleDbType.Boolean; row["ColumnSize"] = 1; break;
                    case "date": type = OracleDbType.Date; row["ColumnSize"] = 7; break;
                    case "timestamp without time zone": case "timestamp": type = OracleDbType.TimeStamp; row["ColumnSize"] = 11; break;
                    case "timestamp with time zone": case "timestamptz": type = OracleDbType.TimeStampTZ; row["ColumnSize"] = 13; break;
                    case "bytea": type = OracleDbType.Blob; row["ColumnSize"] = -1; break;
                    default: type = OracleDbType.Clob; row["ColumnSize"] = -1; break;   // text, json, uuid, ...
                }
                // ProviderType holds this stub's enum, which has twelve members numbered 0 to 11.
                // ODP.NET's OracleDbType has many more members with other numeric values, so these
                // integers do not match what ODP.NET reports.
                row["ProviderType"] = (int)type;
                if (!numeric) { row["NumericPrecision"] = DBNull.Value; row["NumericScale"] = DBNull.Value; }
            }
            return schema;
        }

        // A character column without a declared length reports the Oracle type's largest one.
        static void Size(DataRow row, int largest)
        {
            if (row["ColumnSize"] is DBNull || Convert.ToInt32(row["ColumnSize"]) <= 0) row["ColumnSize"] = largest;
        }
    }

    public sealed class OracleDataAdapter : DbDataAdapter
    {
        public OracleDataAdapter(OracleCommand selectCommand) { SelectCommand = selectCommand; }
    }
}
