/*
 * Types describing ANSI join clauses for the local parser: an interface exposing outer, natural
 * and outer-join-kind settings, and enums for apply kind, condition-less joins, condition
 * presence, clause kind, ON or USING, and table-primary kind. Every enum here starts with None at
 * zero, so an unassigned field reads as None.
 */
namespace OracleInternal.SqlAndPlsqlParser.LocalParsing.Ansi
{
    internal interface IOracleLpAnsiOuterJoinClauseBase
    {
        bool Outer { get; set; }


        OracleLpOuterJoinType Type { get; set; }


        bool Natural { get; set; }        
    }

    internal enum OracleLpCrossOuterApplyType
    {
        None,
        Cross,
        Outer
    }


    internal enum OracleLpInnerCrossJoinNoConditionType
    {
        None,
        Cross,
        Natural,
        NaturalInner
    }


    internal enum OracleLpJoinClauseConditionalType
    {
        None,
        NoCondition,
        OnUsingCondition
    }


    /// <summary>
    /// Code inside this Ansi namespace resolves the unqualified name to this enum, where None is 0
    /// and Inner is 1; the same-named enum one namespace up has no None, so there Inner is 0.
    /// </summary>
    internal enum OracleLpJoinClauseType
    {
        None,
        Inner,
        Outer,
        CrossOuterApply
    }


    internal enum OracleLpJoinConditionType
    {
        None,
        On,
        Using
    }


    internal enum OracleLpOuterJoinType
    {
        None,
        Full,
        Left,
        Right
    }

    internal enum OracleLpTablePrimaryElementType
    {
        None,
        QueryTableExpression,
        ContainersClause,
        JsonTable
    }
}
