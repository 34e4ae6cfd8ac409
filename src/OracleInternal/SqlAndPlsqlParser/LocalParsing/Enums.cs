/*
 * Shared vocabulary of the local SQL parser: interfaces for nodes with left and right condition
 * operands, for holders of column descriptors to resolve, and for gathering named-object
 * references from a statement, plus enums that classify statements, expressions, conditions,
 * joins, columns and errors. Enums marked public and ComVisible are visible outside the assembly.
 * No enum here sets explicit values, so each member equals its declaration index and inserting or
 * reordering members changes every later number.
 */
using System;
using System.Runtime.InteropServices;

namespace OracleInternal.SqlAndPlsqlParser.LocalParsing
{
    /// <summary>
    /// Both operands are settable, so an implementer's node can have either side replaced after
    /// construction.
    /// </summary>
    internal interface IOracleLpBinaryOperations
    {
        OracleLpCondition LeftOperand { get; set; }

        OracleLpCondition RightOperand { get; set; }
    }


    internal interface IOracleLpColumnDescriptorContainer
    {
        /// <summary>
        /// The list is get-only: callers can add or remove descriptors but cannot swap in a
        /// different list.
        /// </summary>
        System.Collections.Generic.List<OracleLpColumnDescriptor> ColumnDescriptors { get; }


        // Resolves column types for all the column descriptors for a given grammar object
        void Resolve();
    }


    internal interface IOracleLpNamedObjectContainer
    {
        // Retrieves named object references from a given statement
        void RetrieveNamedObjectReferences(OracleLpStatement statement);
    }


    internal enum OracleLpActiveObjectTypes
    {
        ODPContext,
        StatementText,
        StatementClause,
        Statement,
        Subquery,
        QueryBlock,
        FromListTerm,
        TableReference,
        TablePrimary,
        Condition,
        Column,
        Expression,
        ColumnMappedQueryName,
        QTENamedObject,
        AnsiJoinClause
    }


    internal enum OracleLpAnalyticFunctionArgumentModifier
    {
        NONE,
        ALL,
        DISTINCT
    }


    [ComVisible(true)]
    public enum OracleLpBindParameterType
    {
        NamedOrPositional,
        Positional        
    }


    [ComVisible(true)]
    public enum OracleLpCaseSensitivity
    {
        Unknown,
        Sensitive,
        Insensitive
    }
    

    internal enum OracleLpCollectionExpressionType
    {
        None,
        Subexpression,
        Subquery
    }
    

    /// <summary>
    /// The first six members share numbers with OracleLpSimpleExpressionType, for example Constant
    /// and CONSTANT are both 3; Expression, 6, has no counterpart there.
    /// </summary>
    [ComVisible(true)]
    public enum OracleLpColumnType
    {
        Unknown,
        Column,
        PseudoColumn,
        Constant,
        Sequence,
        Null,
        Expression
    }
    

    internal enum OracleLpCompoundExpressionBinaryOperator
    {
        UNDEFINED,
        MULTIPLY,
        DIVIDE,
        ADD,
        SUBTRACT,
        CONCATENATE
    }


    internal enum OracleLpCompoundExpressionType
    {
        UNDEFINED,
        UNARY,
        BINARY,
        EVALUATE
    }


    internal enum OracleLpCompoundExpressionUnaryOperator
    {
        UNDEFINED,
        PLUS,
        MINUS,
        PRIOR
    }
    

    /// <summary>
    /// NONE is last, at 9, so default(OracleLpConditionOperation) is AND, not NONE.
    /// </summary>
    internal enum OracleLpConditionOperation
    {
        AND,
        OR,
        EQUAL,
        LESSTHAN,
        LESSTHANEQUAL,
        GREATERTHAN,
        GREATERTHANEQUAL,
        EXISTS,
        LIKE,
        NONE
    }
    
    
    /// <summary>
    /// No member means unset; the zero default is ComparisionCondition.
    /// </summary>
    internal enum OracleLpConditionType
    {
        ComparisionCondition,
        CompoundCondition,
        BetweenCondition,
        GroupComparisonCondition,
        SimpleComparisionCondition,
        ConditionString
    }
    

    internal enum OracleLpCreateStatementType
    {
        Table,
        View,
        DatabaseLink,
        Index,
        Plsql,
        Role,
        Schema,
        Sequence,
        Synonym,
        User,
    }

    /// <summary>
    /// Same members and numbers as the enum of this name in the Ansi namespace, but the two are
    /// distinct types, so moving a value between them needs a cast.
    /// </summary>
    internal enum OracleLpCrossOuterApplyType
    {
        None,
        Cross,
        Outer
    }


    internal enum OracleLpDatetimeExpressionType
    {
        UNDEFINED,
        LOCAL,
        TIME_ZONE
    }


    [ComVisible(true)]
    public enum OracleLpExceptionError
    {      
        InvalidRuleHeadSymbol,
        InvalidRuleRHSSymbols,
        MissingParserSymbol,
        MissingRule,
        MissingTable_View_Query,
        MissingColumnFromReference,
        MissingColumnFromAllReferences,
        AmbiguousColumn
    }


    [ComVisible(true)]
    public enum OracleLpExceptionType
    {
        Generic,
        RuleMultiProcessor,
        MissingReference,
        AmbiguousDefinition
    }
    

    internal enum OracleLpExpressionEvaluationPrecedence
    {
        EVALUATE,
        DONT_EVALUATE
    }


    /// <summary>
    /// Sixteen members numbered 0 to 15; UNDEFINED is the zero default and STAR_EXPRESSION is 15.
    /// </summary>
    internal enum OracleLpExpressionType
    {
        UNDEFINED,
        BIND_VAR,
        CASE_EXPRESSION,
        COMPOUND_EXPRESSION,
        CURSOR_EXPRESSION,
        DATETIME_EXPRESSION,
        FUNCTION_EXPRESSION,
        INTERVAL_EXPRESSION,
        MODEL_EXPRESSION,
        MULTISET_EXPRESSION,
        OBJECT_ACCESS_EXPRESSION,
        SCALAR_SUBQUERY_EXPRESSION,
        PAR_EXPRESSION,
        SIMPLE_EXPRESSION,
        TYPE_CONSTRUCTOR_EXPRESSION,
        STAR_EXPRESSION
    }


    internal enum OracleLpFromListTermType
    {
        TableReference,
        JoinClause
    }

    /// <summary>
    /// Numbers differ from the Ansi OracleLpInnerCrossJoinNoConditionType: here 1 is Condition and
    /// 2 is Cross, while there 1 is Cross.
    /// </summary>
    internal enum OracleLpInnerCrossJoinType
    {
        None,
        Condition,
        Cross,
        Natural
    }


    internal enum OracleLpIntervalExpressionType
    {
        UNDEFINED,
        YEAR_TO_MONTH,
        DAY_TO_SECOND
    }


    /// <summary>
    /// Without a None member, Inner is 0 and the zero default; in the Ansi enum of this name Outer
    /// is 2, here it is 1.
    /// </summary>
    internal enum OracleLpJoinClauseType
    {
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


    internal enum OracleLpModelExpressionType
    {
        UNDEFINED,
        ANALYTIC_FUNCTION,
        AGGREGATE_FUNCTION,
        MEASURE_COLUMN
    }


    internal enum OracleLpOuterJoinType
    {
        None,
        Full,
        Left,
        Right
    }


    /// <summary>
    /// Same member order as the public OracleLpPseudoColumnType with UNDEFINED in place of Unknown,
    /// so every member has the same number in both, for example ROWNUM is 5.
    /// </summary>
    internal enum OracleLpPseudoColumnExpressionType
    {
        UNDEFINED,
        CONNECT_BY_ISCYCLE,
        CONNECT_BY_ISLEAF,
        CONNECT_BY_ROOT,
        LEVEL,
        ROWNUM,
        ROWID,
        COLUMN_VALUE,
        OBJECT_ID,
        OBJECT_VALUE,
        ORA_ROWSCN,
        XMLDATA
    }


    [ComVisible(true)]
    public enum OracleLpPseudoColumnType
    {
        Unknown,
        CONNECT_BY_ISCYCLE,
        CONNECT_BY_ISLEAF,
        CONNECT_BY_ROOT,
        LEVEL,
        ROWNUM,
        ROWID,
        COLUMN_VALUE,
        OBJECT_ID,
        OBJECT_VALUE,
        ORA_ROWSCN,
        XMLDATA
    }


    internal enum OracleLpQueryTableExpressionType
    {
        None,
        NamedObject,
        Subquery,
        TableCollectionExpression,
        XMLTable
    }


    internal enum OracleLpSelectTermType
    {
        SPECIFIC,
        ALL
    }
    

    /// <summary>
    /// NONE is the zero default, and it sits apart from ALL, which is 3.
    /// </summary>
    internal enum OracleLpSelectionType
    {
        NONE,
        DISTINCT,
        UNIQUE,
        ALL
    }


    internal enum OracleLpSequenceExpressionType
    {
        CURRVAL,
        NEXTVAL
    }
    

    /// <summary>
    /// NONE is the zero default; UNION_ALL is a separate member, 4, not a combination of UNION with
    /// anything.
    /// </summary>
    internal enum OracleLpSetOperator
    {
        NONE,
        INTERSECT,
        MINUS,
        UNION,
        UNION_ALL
    }


    internal enum OracleLpSimpleExpressionType
    {
        UNDEFINED,
        COLUMN,
        PSEUDOCOLUMN,
        CONSTANT,
        SEQUENCE,
        NULL
    }


    internal enum OracleLpStatementElementType
    {
        Statement,
        Subquery,
        QueryBlock,
        BindParameter,
        SelectClause,
        FromClause,
        SelectTerm,
        FromListTerm,
        TableReference,
        JoinClause,
        QueryTableExpression,
        Expression,
        Column,
        WithClause,
        SubqueryFactoringClause,
        SubqueryFactoringTerm,
        JoinedTable,
        TablePrimary,
        TablePrimaryElement,
        CollectionExpression
    }


    /// <summary>
    /// Unknown is the zero default; OpenCursor, the last member, is 14.
    /// </summary>
    [ComVisible(true)]
    public enum OracleLpStatementType
    {
        Unknown,
        Create,
        Insert,
        Update,
        Delete,
        Merge,
        Select,
        BlockStatement,
        Call,
        ExplainPlan,
        Execute,
        Fetch,
        Close,
        Open,
        OpenCursor      //cursor value
    }


    /// <summary>
    /// The only named value is None, 0; any other number cast in stays unnamed.
    /// </summary>
    internal enum OracleLpSubqueryContext
    {
        None
    }
    

    internal enum OracleLpSubqueryType
    {
        QueryBlock,
        SetExpression,
        Compound
    }


    /// <summary>
    /// Member names overlap the Ansi OracleLpTablePrimaryElementType, but that enum puts None
    /// first, so QueryTableExpression is 0 here and 1 there.
    /// </summary>
    internal enum OracleLpTableReferenceType
    {
        QueryTableExpression,
        ContainersClause,
        JsonTable
    }


    internal enum OracleLpTextFragmentReferenceType
    {
        TEXT,
        FRAGMENT
    }


    internal enum OracleLpTimeZoneExpressionType
    {
        UNDEFINED,
        DBTIMEZONE,
        EXPRESSION,
        STRING_LITERAL
    }
}
