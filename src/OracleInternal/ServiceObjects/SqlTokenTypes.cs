namespace OracleInternal.ServiceObjects
{
    // Macro token types recognized in a SQL statement
    internal enum SqlMacTokTyp
    {
        /// <summary>
        /// A_SELECT is 0, so an unset macro token reads as A_SELECT, not A_UNKNOWN.
        /// </summary>
        A_SELECT,
        A_ALL,
        A_UNIQUE,
        A_DISTINCT,
        A_AS,
        A_FROM,
        A_COLUMN,
        A_COLALIAS,
        A_TABLE,
        A_TABALIAS,
        A_COMMA,
        A_AFTERFROM,
        A_PSEUDOCOL,
        A_OTHERS,
        A_UNKNOWN,
        A_CASE
    }

    // Micro token types recognized in a SQL statement
    internal enum SqlMicTokTyp
    {
        /// <summary>
        /// I_UNKNOWN is 0 and is the value of an unset micro token.
        /// </summary>
        I_UNKNOWN,
        I_COMMA,
        I_DOT,
        I_AT,
        I_BPAREN,
        I_EPAREN,
        I_COMMENT,
        I_ASTERISK,
        I_NUMLIT,
        I_NCHARLIT,
        I_CHARLIT,
        I_VARCHAR,
        I_OPER,
        I_HINT,
        I_ERROR,
        I_FINITO
    }

    // States of the SQL statement scanner
    internal enum SqlState
    {
        /// <summary>
        /// S_BEGSQL is 0, so a fresh scanner state is S_BEGSQL. S_INJOIN is 9, after S_UNKNOWN.
        /// </summary>
        S_BEGSQL,
        S_SELECT,
        S_INCOLUMN,
        S_NEWCOLUMN,
        S_FROM,
        S_INTABLE,
        S_NEWTABLE,
        S_ENDSQL,
        S_UNKNOWN,
        S_INJOIN
    }
}
