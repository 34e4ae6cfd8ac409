// Stand-in for Oracle.ManagedDataAccess.Client (skeleton; being filled in).
namespace Oracle.ManagedDataAccess.Client
{
    public class OracleConnection { }
    public class OracleCommand { }
    public class OracleDataReader { }
    public class OracleDataAdapter { }
    public class OracleParameter { }
    public enum OracleDbType { }
}
