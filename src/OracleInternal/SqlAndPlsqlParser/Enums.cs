/*
 * Token kinds and a logger level for the SQL and PL/SQL parser; UNKNOWN is zero, so default(Token)
 * is UNKNOWN.
 */
namespace OracleInternal.SqlAndPlsqlParser
{
    internal enum Token
    {
        UNKNOWN = 0,
        COMMENT,
        LINE_COMMENT,
        QUOTED_STRING,
        DQUOTED_STRING,
        WS,
        DIGITS,
        OPERATION,
        IDENTIFIER,
        AUXILIARY,
        PRE
    }
    
    internal enum LoggerLevel
    {
        WARNING
    }
}
