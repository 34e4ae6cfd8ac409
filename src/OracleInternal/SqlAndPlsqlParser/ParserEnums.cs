/*
 * Bit constants for grammar flags that match the members of a [Flags] symbol enum, a struct
 * pairing a rule head symbol with leading right-hand-side symbols, and public parser exception
 * kinds and errors.
 */
using System;
using System.Runtime.InteropServices;

namespace OracleInternal.SqlAndPlsqlParser
{
    // Defines grammar flag values used for binary format
    // (see ParserGrammarFlagFunctions class).  The high
    // 24 bits are currently reserved, and the low 8 bits
    // are used by the function.
    internal static class ParserGrammarConstants
    {
        /// <summary>
        /// Equals IS_KEYWORD in ParserGrammarSymbolFlags; c_ReservedWord equals IS_RESERVED_WORD.
        /// </summary>
        public const int c_Keyword                 = 0x0010;
        public const int c_ReservedWord            = 0x0020;
        /// <summary>
        /// Union of the two bits above, 0x0010 | 0x0020 = 0x0030, so masking with it is nonzero
        /// when either bit is set.
        /// </summary>
        public const int c_ReservedWordOrKeyword   = 0x0030;

        public const int c_SqlGrammar              = 0x0100;
        public const int c_PlsqlGrammar            = 0x0200;
        /// <summary>
        /// Union of the SQL and PL/SQL bits, 0x0100 | 0x0200 = 0x0300, matching IS_SQL_SPECIAL_WORD
        /// and IS_PLSQL_SPECIAL_WORD.
        /// </summary>
        public const int c_SqlOrPlsqlGrammar       = 0x0300;

        /// <summary>
        /// Union of IS_ON_LEFT_HAND_SIDE and IS_ON_RIGHT_HAND_SIDE, 0x0002 | 0x0004 = 0x0006.
        /// </summary>
        public const int c_IsOnLeftAndRightSide    = 0x0006;
    }


    /// <summary>
    /// Both fields are references, so a default instance holds null for the head and the symbol
    /// array.
    /// </summary>
    internal struct OracleMbEarleyRulesPriorityDescriptor
    {
        public string m_vHeadSymbol;


        public string[] m_vFirstRHSSymbols;
    }


    /// <summary>
    /// Members are single bits combined with |; no member is zero, so an empty set is the unnamed
    /// value 0.
    /// </summary>
    [Flags]
    internal enum ParserGrammarSymbolFlags
    {
        IS_TERMINAL                 =   0x0001,
        IS_ON_LEFT_HAND_SIDE        =   0x0002,
        IS_ON_RIGHT_HAND_SIDE       =   0x0004,
        IS_KEYWORD                  =   0x0010,
        IS_RESERVED_WORD            =   0x0020,
        IS_SQL_SPECIAL_WORD         =   0x0100,
        IS_PLSQL_SPECIAL_WORD       =   0x0200,
    }


    [ComVisible(true)]
    public enum ParserExceptionType
    {
        Parser,
        StringTokenizer,
        Grammar,        
    }


    [ComVisible(true)]
    public enum ParserExceptionError
    {      
        Type,
        NullTokenOrPattern,
        RuleTupleNullSymbols,
        FollowUpTokens,
        NoParseFollowUp,
        DifferentGrammarsTuples,
        MismatchedTuplesComparison,
        ParseTreeBuildError,
    }
}
