/*
 * Supplies rows from a DataTable, an IDataReader or an OracleDataReader to a direct-path bulk
 * copy, turning each source value into the bytes stored in a BulkCopyBindingRow. Initialize builds
 * one input OracleParameter per destination column and must run before GetRows. GetRows asks the
 * concrete source to PopulateRows, which puts either a scalar or an object array in each
 * parameter's Value, and PreBind converts those values into bytes, with a null flag and a length
 * per column. Each source keeps two flags across calls: m_bAllRowsRead once the source is
 * exhausted, and m_bMoveToNextRow when CanReadNext has already advanced to a row that the next
 * read must consume instead of moving on. Describe info returned by PreBind is cached per column
 * and passed to later PreBind calls.
 */
using System;
using System.Collections;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using OracleInternal.Common;
using OracleInternal.ServiceObjects;

namespace OracleInternal.BulkCopy
{
    /// <summary>
    /// Shared conversion path for sources that yield .NET or ODP.NET values; subclasses supply the
    /// row reading, the batch size and the source column information.
    /// </summary>
    internal abstract class BulkCopySourceDotNetTypes : BulkCopyDataSource
    {
        // column buffer
        protected OracleParameterCollection m_columns;
        /// <summary>
        /// Describe info per destination column, allocated by Initialize with one slot per column,
        /// filled from PreBind's output and handed back to PreBind on later rows and batches.
        /// </summary>
        ColumnDescribeInfo[] m_cachedParamMetadata;

        // constructor
        internal BulkCopySourceDotNetTypes(OracleBulkCopy bulkCopy, int requestedBatchSize) : base(bulkCopy, requestedBatchSize)
        {
            m_columns = new OracleParameterCollection();
        }

        // *********** Methods that get values for direct-path *********************

        // get the bind values for one row
        private int GetOneRow(OracleBulkCopyColumnMappingCollection internalColumnMappings,
                              int rowIndex,
                              BulkCopyRows bulkCopyRows)
        {
            // Reads one row into the parameters' scalar Value; a result of zero or less means the
            // source is exhausted, and no binding row is touched.
            if (PopulateRows(internalColumnMappings, 1) <= 0)
            { // no more to be read
                return 0;
            }

            // GetRows passes 0 as rowIndex, so a single-row call fills the first binding row.
            BulkCopyBindingRow bindingRow = GetBindingRow(rowIndex, bulkCopyRows);
            OracleConnectionImpl connection = m_bulkCopy.Connection.m_oracleConnectionImpl;

            ColumnDescribeInfo srcColumnInfo = null;
            int binderIndex = 0;
            bool bIsUdt = false;
            ColumnDescribeInfo[] srcColumns = m_cachedParamMetadata;

            // Go Through all the columns for the current row and prebind
            foreach (OracleParameter col in m_columns)
            {
                // GetArrayRows sets m_bArrayBind to true on every parameter, so it is reset here
                // before PreBind sees the scalar Value.
                col.m_bArrayBind = false;

                object tmpValue;

                // An array count of 0 makes PreBind convert the scalar Value; the converted bytes
                // come back in tmpValue and the describe info in srcColumnInfo, while any cached
                // describe info for this column is passed in.
                col.PreBind(connection, (srcColumns != null && srcColumns.Length > binderIndex) ? srcColumns[binderIndex] : null, ref bIsUdt, 0, out srcColumnInfo, out tmpValue, false, SqlStatementType.DML);

                // A null value is marked only by the indicator, with a null buffer and zero
                // length.
                if (col.IsBindNullValue())
                { // bind value is NULL
                    bindingRow.m_col_nullIndicators[binderIndex] = true;
                    bindingRow.m_columnsBindValues[binderIndex] = null;
                    bindingRow.m_bindValuesLen[binderIndex] = 0;
                }
                else
                {
                    bindingRow.m_col_nullIndicators[binderIndex] = false;

                    // A non-null value whose conversion produced no bytes is stored with its
                    // indicator false, a null buffer and zero length, which differs from a SQL
                    // NULL.
                    if (tmpValue != null)
                    {
                        // For a scalar bind PreBind's output is treated as one byte array, and its
                        // length becomes the column length.
                        byte[] columnValue = (byte[])tmpValue;
                        // store the converted and pickled value to Eachrow
                        bindingRow.m_columnsBindValues[binderIndex] = columnValue;
                        bindingRow.m_bindValuesLen[binderIndex] = columnValue.Length;
                    }
                    else
                    {
                        bindingRow.m_columnsBindValues[binderIndex] = null;
                        bindingRow.m_bindValuesLen[binderIndex] = 0;
                    }
                }

                // Only the first describe info per column is kept; later rows reuse it through the
                // PreBind argument above.
                if (srcColumns[binderIndex] == null)
                {
                    srcColumns[binderIndex] = srcColumnInfo;
                }
                binderIndex++;
            }

            // Counts one row per successful single-row read, on the same counter the array path
            // adds its batch sizes to.
            bulkCopyRows.m_numOfRowsProcessed++;
            return 1;
        }

        // A BLOB destination column is bound as long raw. If the source column
        // holds strings, the long raw binding has to be converted to a nchar.
        private void CheckSourceValues(int numOfRows)
        {
            for (int index = 0; index < m_columns.Count; index++)
            {
                // if the destination data type is BLOB (bound as long raw)
                // The source CLR type needs to be checked
                if (m_columnsMetaData[index].m_dataType == 113)
                {
                    // Only a parameter still typed LongRaw is switched to NChar, when the source
                    // column at the same index holds strings; once switched, later batches leave
                    // it as NChar.
                    if ((m_columns[index].OracleDbType == OracleDbType.LongRaw))
                    {
                        // check if the source type is typeof(String)
                        if (GetSrcColumnType(index) == typeof(String))
                        {
                            m_columns[index].OracleDbType = OracleDbType.NChar;
                        }
                    }
                }
            }
        }

        // Get the rows for array insert
        private int GetArrayRows(OracleBulkCopyColumnMappingCollection internalColumnMappings,
                                 int numOfRows,
                                 BulkCopyRows bulkCopyRows)
        {
            int actualNumOfRows = 0;
            int rowIndex = 0;
            BulkCopyBindingRow bindingRow = null;
            ColumnDescribeInfo srcColumnInfo = null;


            // PopulateRows may return fewer rows than requested at the end of the source, and
            // every later step uses that actual count. Example: asking for 1000 rows with 250 left
            // gives actualNumOfRows 250, and only binding rows 0 to 249 are filled.
            actualNumOfRows = PopulateRows(internalColumnMappings, numOfRows);

            if (actualNumOfRows <= 0)
            { // no more to be read
                return 0;
            }

            // The source types are checked against the destination types:
            // string values cannot be bound as long raw
            CheckSourceValues(actualNumOfRows);

            // One slot per parameter, each receiving the per-row byte arrays PreBind produces for
            // that column.
            object[] columnBindValues = new object[m_columns.Count];
            OracleConnectionImpl connection = m_bulkCopy.Connection.m_oracleConnectionImpl;

            // arrays of values that are returned from PreBind
            object columnValueArray = null;

            ColumnDescribeInfo[] srcColumns = m_cachedParamMetadata;

            // PreBind each parameter
            {
                bool bIsUdt = false;

                int columnIndex;

                for (columnIndex = 0; columnIndex < m_columns.Count; columnIndex++)
                {
                    // Array mode together with the row count makes PreBind convert the whole
                    // object array held in Value.
                    m_columns[columnIndex].m_bArrayBind = true;
                    m_columns[columnIndex].PreBind(connection, (srcColumns != null && srcColumns.Length > columnIndex) ? srcColumns[columnIndex] : null, ref bIsUdt, actualNumOfRows, out srcColumnInfo, out columnValueArray, false, SqlStatementType.DML);
                    columnBindValues[columnIndex] = columnValueArray;
                    // As in GetOneRow, the first describe info per column is cached for later
                    // batches.
                    if (srcColumns[columnIndex] == null)
                    {
                        srcColumns[columnIndex] = srcColumnInfo;
                    }

                    srcColumnInfo = null;
                }


                byte[] columnValue = null;

                // This pass transposes the column-major results of PreBind into row-major binding
                // rows: row r, column c takes element r of column c's byte array.
                for (; rowIndex < actualNumOfRows; rowIndex++)
                {
                    bindingRow = GetBindingRow(rowIndex, bulkCopyRows);
                    for (columnIndex = 0; columnIndex < m_columns.Count; columnIndex++)
                    {
                        // Nullness comes from the parameter's own per-row check rather than from
                        // the converted bytes.
                        if (m_columns[columnIndex].IsArrayBindNullValue(rowIndex))
                        { // bind value is NULL
                            bindingRow.m_col_nullIndicators[columnIndex] = true;
                            bindingRow.m_columnsBindValues[columnIndex] = null;
                            bindingRow.m_bindValuesLen[columnIndex] = 0;
                        }
                        else
                        {
                            bindingRow.m_col_nullIndicators[columnIndex] = false;

                            // For an array bind the PreBind result is treated as an array of byte
                            // arrays indexed by row.
                            columnValue = ((byte[][])columnBindValues[columnIndex])[rowIndex];

                            // Unlike the single-row path, a zero-length array here is also stored
                            // as a null buffer with length 0, while the null indicator stays
                            // false.
                            if (columnValue != null && columnValue.Length != 0)
                            {
                                // store the converted and pickled value to Eachrow
                                bindingRow.m_columnsBindValues[columnIndex] = columnValue;
                                bindingRow.m_bindValuesLen[columnIndex] = columnValue.Length;

                            }
                            else
                            {
                                bindingRow.m_columnsBindValues[columnIndex] = null;
                                bindingRow.m_bindValuesLen[columnIndex] = 0;
                            }
                        }
                    }
                }
            }

            // Example: batches of 10000 and 250 rows raise m_numOfRowsProcessed by 10250 in total.
            bulkCopyRows.m_numOfRowsProcessed += actualNumOfRows;
            return actualNumOfRows;
        }

        /********************* Initialization of bulk copy source *********************/

        // This method creates one input parameter per destination column,
        // typed after the column's ORATYPE_*
        public override void Initialize(ColumnDescribeInfo[] destinationColumnsMetaData)
        {
            // The metadata is kept for CheckSourceValues, and the describe cache gets one slot per
            // destination column; parameters are then appended in metadata order, which every
            // later index relies on.
            m_columnsMetaData = destinationColumnsMetaData;
            m_cachedParamMetadata = new ColumnDescribeInfo[m_columnsMetaData.Length];

            foreach (ColumnDescribeInfo columnMetadata in m_columnsMetaData)
            {
                OracleParameter colParameter = new OracleParameter();

                colParameter.ParameterName = columnMetadata.pColAlias;
                // The destination type code is looked up in the type table to pick the first
                // OracleDbType, which the switch below then adjusts.
                colParameter.OracleDbType = (OracleDbType)OraDb_DbTypeTable.oraTypeToOracleDbTypeMapping[columnMetadata.m_dataType];

                colParameter.m_bArrayBind = false;
                colParameter.Direction = ParameterDirection.Input;

                // national character set form
                bool bIsNChar = (columnMetadata.m_characterSetForm == 2);

                // Character and raw types take their size from the destination's maximum length
                // and numeric types take precision and scale; CLOB, NCLOB and JSON are bound as
                // NChar and BLOB as LongRaw, so no Clob, NClob or Blob parameter is created here.
                switch (colParameter.OracleDbType)
                {
                    case OracleDbType.Char:
                        // Example: a CHAR column with character set form 2 becomes an NChar
                        // parameter sized to the column's maximum length.
                        if (bIsNChar)
                        {
                            colParameter.OracleDbType = OracleDbType.NChar;
                        }

                        colParameter.Size = columnMetadata.m_maxLength;
                        break;
                    case OracleDbType.Varchar2:
                        if (bIsNChar)
                        {
                            colParameter.OracleDbType = OracleDbType.NVarchar2;
                        }

                        colParameter.Size = columnMetadata.m_maxLength;
                        break;

                    case OracleDbType.Clob:
                    case OracleDbType.NClob:
                        colParameter.OracleDbType = OracleDbType.NChar;
                        break;

                    case OracleDbType.Blob:
                        colParameter.OracleDbType = OracleDbType.LongRaw;
                        break;

                    case OracleDbType.Json:
                        colParameter.OracleDbType = OracleDbType.NChar;
                        break;

                    case OracleDbType.NChar:
                    case OracleDbType.NVarchar2:
                    case OracleDbType.Raw:
                        colParameter.Size = columnMetadata.m_maxLength;
                        break;

                    case OracleDbType.Byte:
                    case OracleDbType.Decimal:
                    case OracleDbType.Double:
                    case OracleDbType.Int16:
                    case OracleDbType.Int32:
                    case OracleDbType.Int64:
                    case OracleDbType.Single:
                    case OracleDbType.BinaryDouble:
                    case OracleDbType.BinaryFloat:
                        colParameter.Precision = (byte)columnMetadata.m_precision;
                        colParameter.Scale = (byte)columnMetadata.m_scale;
                        break;

                    case OracleDbType.TimeStampTZ:
                        colParameter.SkipConversionToLocalTime = true;
                        break;

                    case OracleDbType.BFile:
                    case OracleDbType.Date:
                    case OracleDbType.Long:
                    case OracleDbType.LongRaw:
                    case OracleDbType.IntervalDS:
                    case OracleDbType.IntervalYM:
                    case OracleDbType.TimeStamp:
                    case OracleDbType.TimeStampLTZ:
                        // Nothing to do
                        break;

                    // Any type not listed stops initialization with a not-supported error;
                    // parameters added for earlier columns stay in m_columns.
                    default:
                        // Shouldn't happen - unexpected
                        throw new OracleException(ResourceStringConstants.CMD_TYPE_NOT_SUPPORTED, string.Empty, string.Empty, OracleStringResourceManager.GetErrorMesg(ResourceStringConstants.CMD_TYPE_NOT_SUPPORTED), -1);
                }

                m_columns.Add(colParameter);
            }
        }


        /// <summary>
        /// A request for exactly one row goes through the scalar path into binding row 0; any other
        /// count goes through the array path, and a count of zero yields 0 rows.
        /// </summary>
        public override int GetRows(OracleBulkCopyColumnMappingCollection internalColumnMappings, int numOfRows, ref BulkCopyRows bulkCopyRows)
        {
            // 'Populate Rows
            if (numOfRows == 1)
            {
                return GetOneRow(internalColumnMappings, 0, bulkCopyRows);
            }
            else
            {
                return GetArrayRows(internalColumnMappings, numOfRows, bulkCopyRows);
            }
        }


    }

    /// <summary>
    /// Reads a DataTable through one row enumerator created in the constructor, so rows are
    /// consumed once, in table order; CheckRowState lets a subclass skip rows.
    /// </summary>
    internal class BulkCopySourceDataRows : BulkCopySourceDotNetTypes
    {
        // Members 
        internal DataTable m_dataSource;

        internal IEnumerator m_rowEnumerator;

        // Constructor
        internal BulkCopySourceDataRows(DataTable dt, OracleBulkCopy bulkCopy, int requestedBatchSize) : base(bulkCopy, requestedBatchSize)
        {
            m_dataSource = dt;
            m_rowEnumerator = m_dataSource.Rows.GetEnumerator();
        }

        // Methods
        public override int GetColumnCount()
        {
            return m_dataSource.Columns.Count;
        }

        public override int GetColumnOrdinal(string columnName)
        {
            return m_dataSource.Columns.IndexOf(columnName);
        }

        public override Type GetSrcColumnType(int columnIndex)
        {
            return m_dataSource.Columns[columnIndex].DataType;
        }

        public override int GetBatchSize()
        {
            // Example: with 2000 rows, a requested size of 500 gives 500, while 0 or 5000 gives
            // 2000.
            if (m_requestedBatchSize > 0 && m_requestedBatchSize < m_dataSource.Rows.Count)
            {
                return m_requestedBatchSize;
            }
            else
            {
                return m_dataSource.Rows.Count;
            }
        }

        /// <summary>
        /// Returns the next row accepted by CheckRowState, or null at the end. If CanReadNext has
        /// already advanced the enumerator, the first pass reuses that current row instead of
        /// moving. Example: CanReadNext stops on row 3 and sets the flag; ReadNext clears it and
        /// returns row 3, and the next call moves to row 4.
        /// </summary>
        private DataRow ReadNext()
        {
            DataRow dr = null;

            if (m_bAllRowsRead) { return null; }

            do
            {
                if (!(m_bMoveToNextRow))
                {
                    if (!(m_rowEnumerator.MoveNext()))
                    {
                        m_bAllRowsRead = true;
                        return null;
                    }
                }
                else
                {
                    m_bMoveToNextRow = false;
                }

                dr = (DataRow)m_rowEnumerator.Current;
            }
            while (!(CheckRowState(dr)));


            return dr;
        }

        /// <summary>
        /// Accepts every row; BulkCopySourceDataTable overrides it, and both ReadNext and
        /// CanReadNext skip the rows it rejects.
        /// </summary>
        internal virtual bool CheckRowState(DataRow dataRow)
        {
            return true;
        }


        /// <summary>
        /// Copies one row's mapped source columns into the parameters' scalar Value, a null cell
        /// arriving as DBNull.Value; mapping i feeds parameter i, so the mappings must follow
        /// destination column order.
        /// </summary>
        protected int PopulateOneRow(OracleBulkCopyColumnMappingCollection internalColumnMappings)
        {
            DataRow dr = ReadNext();

            if (dr == null)
            {
                return 0;
            }

            for (int index = 0; index < internalColumnMappings.Count; index++)
            {
                m_columns[index].Value = dr[internalColumnMappings[index].SourceOrdinal];
            }

            return 1;
        }

        /// <summary>
        /// Each parameter gets a fresh object array of the requested size before reading. Rows fill
        /// it from index 0 until the request is met or the source ends; the returned count is how
        /// many leading slots hold data, and trailing slots stay null.
        /// </summary>
        protected int PopulateArrayRows(OracleBulkCopyColumnMappingCollection internalColumnMappings, int numOfRows)
        {

            foreach (object columnParameter in m_columns)
            {
                ((OracleParameter)columnParameter).Value = new object[numOfRows];
            }
            {
                int numOfRowsInArray = 0;
                DataRow dr = null;

                for (; numOfRowsInArray < numOfRows; numOfRowsInArray++)
                {
                    dr = ReadNext();
                    if (dr == null)
                    { // no more data
                        break;
                    }

                    for (int index = 0; index < internalColumnMappings.Count; index++)
                    {
                        object[] dataArr = m_columns[index].Value as object[];
                        dataArr[numOfRowsInArray] = dr[internalColumnMappings[index].SourceOrdinal];
                    }
                }

                return numOfRowsInArray;
            }
        }

        /// <summary>
        /// Uses the same one-versus-many split as GetRows, so the shape of Value matches the
        /// PreBind mode GetRows chooses.
        /// </summary>
        public override int PopulateRows(OracleBulkCopyColumnMappingCollection internalColumnMappings, int numOfRow)
        {
            if (numOfRow == 1)
            {
                return PopulateOneRow(internalColumnMappings);
            }
            else
            {
                return PopulateArrayRows(internalColumnMappings, numOfRow);
            }

        }

        /// <summary>
        /// Peeks without consuming: it moves past rejected rows, stops on the next accepted one and
        /// sets m_bMoveToNextRow so ReadNext returns that row. Repeated calls before a read return
        /// true without moving again; once the enumerator ends, m_bAllRowsRead makes this return
        /// false and ReadNext return null from then on.
        /// </summary>
        public override bool CanReadNext()
        {
            if (m_bAllRowsRead) { return false; }

            if (m_bMoveToNextRow) { return true; }

            DataRow dr = null;
            do
            {
                if (!(m_rowEnumerator.MoveNext()))
                {
                    m_bAllRowsRead = true;
                    return false;
                }

                dr = (DataRow)m_rowEnumerator.Current;

            } while (!(CheckRowState(dr)));


            m_bMoveToNextRow = true;
            return true;
        }
    }

    /// <summary>
    /// DataRows source that also filters rows by their DataRowState.
    /// </summary>
    internal class BulkCopySourceDataTable : BulkCopySourceDataRows
    {
        // Members
        internal DataRowState m_rowState;

        // Constructor

        internal BulkCopySourceDataTable(DataTable dt, OracleBulkCopy bulkCopy, int requestedBatchSize, DataRowState rowState) : base(dt, bulkCopy, requestedBatchSize)
        {
            m_rowState = rowState;
        }

        internal BulkCopySourceDataTable(DataTable dt, OracleBulkCopy bulkCopy, int requestedBatchSize) : base(dt, bulkCopy, requestedBatchSize)
        {
            m_rowState = 0; // no row state filter: every row that is not deleted is copied
        }

        //Methods
        internal override bool CheckRowState(DataRow dataRow)
        {
            // Deleted rows are always rejected. A zero filter accepts every other row; otherwise a
            // row passes when its state shares a flag with the filter. Example: with Added |
            // Modified, an Added row passes and an Unchanged row is skipped.
            return (((dataRow.RowState & DataRowState.Deleted) == 0) && (m_rowState == 0 || ((dataRow.RowState & m_rowState) != 0)));
        }
    }

    /// <summary>
    /// Reads forward through an IDataReader, whose Read is the only way to advance, so the peek
    /// flag keeps CanReadNext from losing a row.
    /// </summary>
    internal class BulkCopySourceDataReader : BulkCopySourceDotNetTypes
    {
        // member
        internal IDataReader m_dataSource;

        // constructor
        internal BulkCopySourceDataReader(IDataReader reader, OracleBulkCopy bulkCopy, int requestedBatchSize) : base(bulkCopy, requestedBatchSize)
        {
            m_dataSource = reader;
        }

        // methods
        public override int GetColumnCount()
        {
            return m_dataSource.FieldCount;
        }

        public override int GetColumnOrdinal(string columnName)
        {
            return m_dataSource.GetOrdinal(columnName);
        }

        public override Type GetSrcColumnType(int columnIndex)
        {
            return m_dataSource.GetFieldType(columnIndex);
        }

        /// <summary>
        /// True when the reader sits on a row to consume: either the row CanReadNext already moved
        /// to, or one read now. After Read returns false, this source does not call it again.
        /// </summary>
        private bool ReadNext()
        {
            if (m_bAllRowsRead) { return false; }

            if (m_bMoveToNextRow)
            {
                m_bMoveToNextRow = false;
                return true;
            }
            else
            {
                if (m_dataSource.Read())
                {
                    return true;
                }
                else
                {
                    m_bAllRowsRead = true;
                    return false;
                }
            }
        }

        /// <summary>
        /// Example: a requested size of 0 gives 10000 from INTERNAL_BATCH_SIZE, while 500 gives
        /// 500, with no upper limit applied here.
        /// </summary>
        public override int GetBatchSize()
        {
            // there is no way to estimate the batch size of 
            // the IDataReader source
            if (m_requestedBatchSize > 0)
            {
                return m_requestedBatchSize;
            }
            else
            {
                return DirectPathDefine.INTERNAL_BATCH_SIZE;
            }
        }

        private int PopulateOneRow(OracleBulkCopyColumnMappingCollection internalColumnMappings)
        {
            if (!ReadNext())
            {
                return 0;
            }

            for (int index = 0; index < internalColumnMappings.Count; index++)
            {
                // GetValue returns DBNull.Value for a null field, which PreBind then sees as the
                // value.
                m_columns[index].Value = m_dataSource.GetValue(internalColumnMappings[index].SourceOrdinal);
            }

            return 1;
        }


        /// <summary>
        /// The count test comes before ReadNext in the loop condition, so a full batch never
        /// consumes an extra row. Example: with numOfRows 3, after the third row the test fails and
        /// the reader is not advanced.
        /// </summary>
        protected int PopulateArrayRows(OracleBulkCopyColumnMappingCollection internalColumnMappings, int numOfRows)
        {
            foreach (object param in m_columns)
            {
                ((OracleParameter)param).Value = new object[numOfRows];
            }
            {
                int numofRowInArray = 0;

                for (; numofRowInArray < numOfRows && ReadNext(); numofRowInArray++)
                {
                    for (int index = 0; index < internalColumnMappings.Count; index++)
                    {
                        object[] dataArr = m_columns[index].Value as object[];

                        dataArr[numofRowInArray] = m_dataSource.GetValue(internalColumnMappings[index].SourceOrdinal);
                    }
                }

                return numofRowInArray;
            }

        }

        public override int PopulateRows(OracleBulkCopyColumnMappingCollection internalColumnMappings, int numOfRow)
        {
            if (numOfRow == 1)
            {
                return PopulateOneRow(internalColumnMappings);
            }
            else
            {
                return PopulateArrayRows(internalColumnMappings, numOfRow);
            }
        }

        /// <summary>
        /// Advances the reader itself and records that in m_bMoveToNextRow, since a reader cannot
        /// step back; the next ReadNext then uses the current row without calling Read.
        /// </summary>
        public override bool CanReadNext()
        {
            if (m_bAllRowsRead) { return false; }

            if (m_bMoveToNextRow) { return true; }

            if (m_dataSource.Read())
            {
                m_bMoveToNextRow = true;
                return true;
            }
            else
            {
                m_bAllRowsRead = true;
                return false;
            }
        }
    }

    /// <summary>
    /// Same forward-only reading as the IDataReader source, but values are taken as ODP.NET Oracle
    /// types chosen from the reader's internal accessor type for each source column.
    /// </summary>
    internal class BulkCopySourceOracleDataReader : BulkCopySourceDotNetTypes
    {
        // member
        internal OracleDataReader m_dataSource;

        // constructor
        internal BulkCopySourceOracleDataReader(OracleDataReader reader, OracleBulkCopy bulkCopy, int requestedBatchSize) : base(bulkCopy, requestedBatchSize)
        {
            m_dataSource = reader;
        }

        // methods
        public override int GetColumnCount()
        {
            return m_dataSource.FieldCount;
        }

        public override int GetColumnOrdinal(string columnName)
        {
            return m_dataSource.GetOrdinal(columnName);
        }

        public override Type GetSrcColumnType(int columnIndex)
        {
            return m_dataSource.GetFieldType(columnIndex);
        }

        /// <summary>
        /// Same peek handling as the IDataReader source: a row reached by CanReadNext is consumed
        /// here without another Read.
        /// </summary>
        private bool ReadNext()
        {
            if (m_bAllRowsRead) { return false; }

            if (m_bMoveToNextRow)
            {
                m_bMoveToNextRow = false;
                return true;
            }
            else
            {
                if (m_dataSource.Read())
                {
                    return true;
                }
                else
                {
                    m_bAllRowsRead = true;
                    return false;
                }
            }
        }

        /// <summary>
        /// Same fallback to INTERNAL_BATCH_SIZE when no positive size was requested.
        /// </summary>
        public override int GetBatchSize()
        {
            // there is no way to estimate the batch size of 
            // the IDataReader source
            if (m_requestedBatchSize > 0)
            {
                return m_requestedBatchSize;
            }
            else
            {
                return DirectPathDefine.INTERNAL_BATCH_SIZE;
            }
        }

        private int PopulateOneRow(OracleBulkCopyColumnMappingCollection internalColumnMappings)
        {
            if (!ReadNext())
            {
                return 0;
            }

            for (int index = 0; index < internalColumnMappings.Count; index++)
            {
                int srcIndex = internalColumnMappings[index].SourceOrdinal;
                // The accessor type is looked up for each mapped source ordinal on every row; BLOB
                // and CLOB locator columns are fetched with GetOracleBinary and GetOracleString,
                // and all other types through GetOracleValue.
                OraType type = m_dataSource.m_readerImpl.m_accessors[srcIndex].m_internalType;
                // if it's Blob 
                if (type == OraType.ORA_OCIBLobLocator)
                {
                    m_columns[index].Value = m_dataSource.GetOracleBinary(srcIndex);
                }
                else if (type == OraType.ORA_OCICLobLocator)
                {
                    m_columns[index].Value = m_dataSource.GetOracleString(srcIndex);
                }
                else
                {
                    m_columns[index].Value = m_dataSource.GetOracleValue(srcIndex);
                }
            }

            return 1;
        }


        protected int PopulateArrayRows(OracleBulkCopyColumnMappingCollection internalColumnMappings, int numOfRows)
        {
            object[] dataArr;
            OraType type;
            int srcIndex;
            foreach (object param in m_columns)
            {
                ((OracleParameter)param).Value = new object[numOfRows];
            }
            {
                int numofRowInArray = 0;

                // As in the IDataReader source, the count test precedes ReadNext so no extra row
                // is consumed, and the same per-column type choice as PopulateOneRow is made for
                // each row.
                for (; numofRowInArray < numOfRows && ReadNext(); numofRowInArray++)
                {
                    for (int index = 0; index < internalColumnMappings.Count; index++)
                    {
                        dataArr = m_columns[index].Value as object[];
                        srcIndex = internalColumnMappings[index].SourceOrdinal;
                        type = m_dataSource.m_readerImpl.m_accessors[srcIndex].m_internalType;
                        // if it's Blob 
                        if (type == OraType.ORA_OCIBLobLocator)
                        {
                            dataArr[numofRowInArray] = m_dataSource.GetOracleBinary(srcIndex);
                        }
                        else if (type == OraType.ORA_OCICLobLocator)
                        {
                            dataArr[numofRowInArray] = m_dataSource.GetOracleString(srcIndex);
                        }
                        else
                        {
                            dataArr[numofRowInArray] = m_dataSource.GetOracleValue(srcIndex);
                        }

                    }
                }

                return numofRowInArray;
            }

        }

        public override int PopulateRows(OracleBulkCopyColumnMappingCollection internalColumnMappings, int numOfRow)
        {
            if (numOfRow == 1)
            {
                return PopulateOneRow(internalColumnMappings);
            }
            else
            {
                return PopulateArrayRows(internalColumnMappings, numOfRow);
            }
        }

        public override bool CanReadNext()
        {
            if (m_bAllRowsRead) { return false; }

            if (m_bMoveToNextRow) { return true; }

            if (m_dataSource.Read())
            {
                m_bMoveToNextRow = true;
                return true;
            }
            else
            {
                m_bAllRowsRead = true;
                return false;
            }
        }
    }

}
