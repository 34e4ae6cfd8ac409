namespace OracleInternal.ServiceObjects
{
  using Oracle.ManagedDataAccess.Client;
  using OracleInternal.Common;
  using OracleInternal.TTC;

  /// <summary>
  /// Prepare replaces this object, then every batch's stream setup and the final commit or abort
  /// read it.
  /// </summary>
  internal class DirectPathContext
  {
    // Always determine columndMetaData based on the very first: either dataReader or 
    // explicit parameters. Thereafter, all rows thrown at us by the user must take
    // the same format. If we don't know how to handle that columnsMetaData, we fail.
    internal ColumnDescribeInfo[] m_columnsMetaData = null;
    internal long m_tableCursor = 0;
    internal long m_sDBAOfBits = 0;
    internal long m_sDBABits = 0;
    internal long m_DBABits = 0;
  }
}
