namespace OracleInternal.ServiceObjects
{
  using System;
  using Oracle.ManagedDataAccess.Client;
  using OracleInternal;
  using OracleInternal.Network;
  using OracleInternal.TTC;
  using OracleInternal.Common;

#if NETCOREAPP
  using Task = System.Threading.Tasks.Task;
#else
  using System.Transactions;
#endif

  // In order to use Managed API directly instead of ODP.NET.  This class is used only in Managed.ODPNET.
  // This acts as the IOracleBulkCopyImpl since we have only one implementation of IOracleBulkCopyImpl,
  // there is no need to create IOracleBulkCopyImpl.
  // OracleBulkCopy -> OracleBulkCopyImpl
  // 23619468 - Keep the original format of this file to facilitate the merge.
  internal class OracleBulkCopyImpl
  {
    // OracleBulkCopy
    private OracleBulkCopy m_bulkCopy;
    private OracleConnectionImpl m_connImpl;

    internal static string ConvertToTTCDBObjName (string inputName)
    {
      // No db name conversion on vector has been made to keep it consistent with non DP bulk copy
      if (String.IsNullOrEmpty (inputName))
      {
        // Keep it as is.  This will raise an error
        return inputName;
      }
      else
      {
        // quoted name are case sensitive.  The server does not upper case a quoted db object name.
        // The quoted name and case are both kept in TTC.  The client will trim and remove the quotes before sending the name to the server.
        if (inputName.StartsWith("\"") && inputName.EndsWith("\""))
        {
          return inputName;
        }
        else
        {
          return inputName.ToUpperInvariant();
        }
      }
    }

    internal static string ConvertToDPDBObjName(string inputName)
    {
      if (String.IsNullOrEmpty(inputName))
      {
        // Keep it as is.  This will raise an error 
        return inputName;
      }
      else
      {
        // quoted name are case sensitive.  The server does not upper case a quoted db object name.
        // The quoted name and case are both kept in TTC.  The client will trim and remove the quotes before sending the name to the server.
        if (inputName.StartsWith("\"") && inputName.EndsWith("\""))
        {
          return inputName.Trim(new char[] { '\"' });
        }
        else
        {
          return inputName.ToUpperInvariant();
        }
      }
    }

    private string m_schemaName = string.Empty;
    private string m_tableName = string.Empty;
    private string m_partitionName = string.Empty;

    private bool m_resetAutoCommit = true;

    // Direct Path API components
    private TTCDirectPathPrepare m_ttcDPPrepare;
    private TTCDirectPathLoadStream m_ttcDPLoadStream;
    private TTCDirectPathMOP m_ttcDPMOP;
    private DirectPathContext m_DPContext;

    // Processing related
    private DirectPathStream m_stream = new DirectPathStream();
    private OracleInternal.BulkCopy.IBulkCopyDataSource m_dataSource;
    private OracleBulkCopyColumnMappingCollection m_internalColumnMappings;
    private int m_numOfRowsToNotify; // SQLBU# 17184333: this class is instantiated for each WriteToServer, so this is really the # of rows remaining to process
    private bool m_bAllFastColumns = false;

    internal OracleBulkCopyImpl(OracleBulkCopy bulkCopy)
    {
      m_bulkCopy = bulkCopy;
      m_connImpl = bulkCopy.Connection.m_oracleConnectionImpl;

      bool bMTSTxnEnlisted = ((m_connImpl.m_mtsTxnCtx != null) && (m_connImpl.m_mtsTxnCtx.m_txnType != MtsTxnCtx.TransactionType.None));
      bool bUseDriverTransaction = (bulkCopy.Connection.m_oraTransaction != null) || bMTSTxnEnlisted;

      m_DPContext = new DirectPathContext();
      m_ttcDPPrepare = new TTCDirectPathPrepare(m_connImpl.m_marshallingEngine, bUseDriverTransaction);
      m_ttcDPLoadStream = new TTCDirectPathLoadStream(m_connImpl.m_marshallingEngine);
      m_ttcDPMOP = new TTCDirectPathMOP(m_connImpl.m_marshallingEngine);
    }

    internal void Init (OracleInternal.BulkCopy.IBulkCopyDataSource dataSource, OracleBulkCopyColumnMappingCollection internalColumnMappings, string schemaName, string tableName, string partitionName)
    {
      m_dataSource = dataSource;
      m_internalColumnMappings = internalColumnMappings;
      m_schemaName = schemaName;
      m_tableName = tableName;
      m_partitionName = partitionName;
      m_numOfRowsToNotify = m_bulkCopy.NotifyAfter;
    }

    // Prepare DP load for a given list of columns
    internal ColumnDescribeInfo[] Prepare()
    {
      string[] ttcColumns = new string[m_internalColumnMappings.Count];
      string[] DPColumns = new string[m_internalColumnMappings.Count];
      string ttcTableName = string.Empty;
      string ttcPartitionName = string.Empty;
      int i = 0;

      // Determine ours column list based on doing a mapping or using the source columns
      foreach (OracleBulkCopyColumnMapping columnMapping in m_internalColumnMappings)
      {
        ttcColumns[i] = ConvertToTTCDBObjName(columnMapping.DestinationColumn);
        DPColumns[i] = ConvertToDPDBObjName(columnMapping.DestinationColumn);
        i++;
      }

      ttcTableName = ConvertToTTCDBObjName(m_tableName);
      ttcPartitionName = ConvertToTTCDBObjName(m_partitionName);

      // SQLBU# 16501857 - changing AUTOCOMMIT to false for bulk operations
      try
      {
        m_resetAutoCommit = m_connImpl.m_autoCommit;

        if (m_connImpl.m_autoCommit == true)
          m_connImpl.SetAutoCommit(false);

        // No reset needed on error.  A new connection will be made for a re-prepare.  We also do not expect inner exceptions thrown by TTC layer.
        m_ttcDPPrepare.Init(m_schemaName, ttcTableName, ttcPartitionName, ttcColumns);
        m_connImpl.m_connectionFreeToUseEvent.WaitOne();
        m_connImpl.AddAllPiggyBackRequests( true );
        // 17262231: Handle call Status AFTER accessing the memebers of m_ttcDPPrepare.
        m_ttcDPPrepare.Prepare(out m_DPContext);
      }
      finally
      {
        m_connImpl.m_connectionFreeToUseEvent.Set();
      }

      ColumnDescribeInfo[] adoColumns = m_ttcDPPrepare.m_columnsMetaData;

      if (adoColumns != null && adoColumns.Length > 0)
      {
        // Construct columnMetaData based on the server based column metadata
        m_DPContext.m_columnsMetaData = new ColumnDescribeInfo[DPColumns.Length];

        int j = 0;
        bool bFound = false;

        for (i = 0; i < DPColumns.Length; i++)
        {
          for (int k = 0; k < DPColumns.Length; k++)
          {
            if (String.Compare(adoColumns[i].pColAlias, DPColumns[k], StringComparison.CurrentCultureIgnoreCase) == 0)
            {	// Match
              bFound = true;
              break;
            }
          }

          // Make sure we have a match
          if (bFound == true)
          {
            m_DPContext.m_columnsMetaData[j++] = adoColumns[i];
            bFound = false;
          }
          else
            throw new InvalidOperationException(OracleStringResourceManager.GetErrorMesg (ResourceStringConstants.ODP_INVALID_VALUE, "Column mapping"));
        }

        m_bAllFastColumns = OracleInternal.BulkCopy.BulkCopyRows.IsAllFastType(m_DPContext.m_columnsMetaData);
      }
      else
        throw new InvalidOperationException(OracleStringResourceManager.GetErrorMesg(ResourceStringConstants.ODP_INVALID_VALUE, "Column mapping"));

      return m_DPContext.m_columnsMetaData;
    }

    /// Things going into a stream
    internal void LoadRows(OracleInternal.BulkCopy.BulkCopyRows rows)
    {
      OracleInternal.BulkCopy.DirectPathRow row = null;

      try
      {
        for (int i = 0; i < rows.m_numOfRowsProcessed; i++)
        {
          row = OracleInternal.BulkCopy.DirectPathStreamPlanner.CreateDirectPathRow(m_schemaName, m_tableName, m_DPContext, rows.m_bAllfastColumns, rows.m_bindingRows[i]);

          if (!m_stream.Add(row, rows.m_bindingRows[i]))
          {
            LoadStream(m_stream);
            m_stream.ResetForNextStream();
          }
        }
      }
      finally
      {
        rows.Reset();
      }
    }

    internal void LoadStream(DirectPathStream dpStream)
    {
      try
      {
        m_connImpl.m_connectionFreeToUseEvent.WaitOne();
        m_connImpl.AddAllPiggyBackRequests( true );
        m_ttcDPLoadStream.LoadStream(dpStream);
      }
      finally
      {
        m_connImpl.m_connectionFreeToUseEvent.Set();
      }
    }

    internal OracleInternal.BulkCopy.BulkCopyResult ProcessBatch(int numOfRows)
    {
      try
      {
        // 17275030: Init TTCDirectPathLoadStream on every batch iteration; getting array binding info updated.
        m_ttcDPLoadStream.Init(m_DPContext);
        return InternalProcessBatch(numOfRows, true);
      }
      catch (Exception ex)
      {
        Trace.Write(OracleTraceLevel.Private, OracleTraceTag.BulkCopy, OracleTraceClassName.OracleBulkCopyImpl, OracleTraceFuncName.ProcessBatch, new string[] { ex.Message });
        Abort();
        throw ex;
      }
    }

    /// <summary>
    /// Performs a batch insert with either the exposed batch size or a local server defined threshold (GetInternalBatchSize default 10,000).
    /// This control helps to manage memory size.
    /// </summary>
    /// <param name="reqBatchSize">user provided BatchSize</param>
    /// <returns>Internal Batch Size</returns>
    private int GetInternalBatchSize(int reqBatchSize)
    {
      if (reqBatchSize < 10000)
      {
        return reqBatchSize;
      }
      else
      {
        return 10000; // default to 10,000.
      }
    }

    internal OracleInternal.BulkCopy.BulkCopyResult InternalProcessBatch(int numOfRows, bool bUseArray)
    {
      int numOfRowsPopped = 0;
      int numOfRowsLeft = numOfRows;
      int realNumOfRowToPop = 0;
      bool bNotify = m_bulkCopy.NotifyAfter > 0; // m_numOfRowsToNotify matter only if we set m_bulkCopy.NotifyAfter and thats all we check
      bool bAllRowRead = false;

      OracleInternal.BulkCopy.BulkCopyRows rows = new OracleInternal.BulkCopy.BulkCopyRows(m_DPContext.m_columnsMetaData, m_bAllFastColumns);

      OracleInternal.BulkCopy.BulkCopyResult intResult = default(OracleInternal.BulkCopy.BulkCopyResult);

      while ((numOfRowsLeft > 0) && (!bAllRowRead == true))
      {
        // Trim the real number of rows to process
        // Consider CPU w/numOfRowsToNotify and Memory w/max buffer size
        if (bUseArray == true)
        {
          if (bNotify == true)
          {
            if (m_numOfRowsToNotify < numOfRowsLeft)
            {
              realNumOfRowToPop = m_numOfRowsToNotify;
            }
            else
            {
              realNumOfRowToPop = numOfRowsLeft;
            }
          }
          else
            realNumOfRowToPop = numOfRowsLeft;
        }
        else
        {
          realNumOfRowToPop = 1;
        }

        realNumOfRowToPop = GetInternalBatchSize(realNumOfRowToPop);

        // This will allow user cancellation since GetRow will check DataReader.Read
        numOfRowsPopped = m_dataSource.GetRows(m_internalColumnMappings, realNumOfRowToPop, ref rows);

        if (m_dataSource.CanReadNext() == false)
        {
          bAllRowRead = true;
          intResult |= OracleInternal.BulkCopy.BulkCopyResult.AllRowRead;
        }

        if (m_bulkCopy.TimeElapsed == true)
          return OracleInternal.BulkCopy.BulkCopyResult.Timeout;

        if (bNotify == true)
        {
          // We need to check on this after each GetRows as the incoming columnDescribe may not match NotifyAfter.
          m_numOfRowsToNotify -= numOfRowsPopped;

          if (m_numOfRowsToNotify <= 0)
          {
            bool bAbort = m_bulkCopy.FireRowsCopiedEvent(m_bulkCopy.NotifyAfter - (m_numOfRowsToNotify));
            m_numOfRowsToNotify = m_bulkCopy.NotifyAfter;

            if (bAbort == true)
              return OracleInternal.BulkCopy.BulkCopyResult.UserAbort;
          }
        }

        LoadRows(rows);
        numOfRowsLeft -= numOfRowsPopped;
      } // while

      // load the left over
      LoadStream(m_stream);
      m_stream.ResetForNextStream();

      intResult |= OracleInternal.BulkCopy.BulkCopyResult.Success;

      if (bAllRowRead == true)
        intResult |= OracleInternal.BulkCopy.BulkCopyResult.AllRowRead;

      return intResult;
    }

    // Commit the load
    internal void Commit()
    {
      m_ttcDPMOP.Init(m_DPContext);

      try
      {
        m_connImpl.m_connectionFreeToUseEvent.WaitOne();
        m_connImpl.AddAllPiggyBackRequests( true );
        m_ttcDPMOP.Commit();
      }
      finally
      {
        if (m_connImpl.m_autoCommit != m_resetAutoCommit)   // SQLBU# 17255392
        {
          m_connImpl.SetAutoCommit(m_resetAutoCommit);
        }

        m_connImpl.m_connectionFreeToUseEvent.Set();
      }
    }

    // Abort the load
    internal void Abort()
    {
      m_ttcDPMOP.Init(m_DPContext);

      try
      {
        m_connImpl.m_connectionFreeToUseEvent.WaitOne();
        m_connImpl.AddAllPiggyBackRequests( true );
        m_ttcDPMOP.Abort();
      }
      finally
      {
        if (m_connImpl.m_autoCommit != m_resetAutoCommit)   // SQLBU# 17255392
        {
          m_connImpl.SetAutoCommit(m_resetAutoCommit);
        }

        m_connImpl.m_connectionFreeToUseEvent.Set();
      }
    }
  }
}
