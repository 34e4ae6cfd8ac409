/*
 * Gives data type names fixed integer codes, each set explicitly, so a member's number doesn't
 * depend on where it is declared, and the list isn't in ascending order.
 */
using System;
using System.Numerics;
using System.Runtime.CompilerServices;
using InternalDecimal = System.Decimal;

namespace OracleInternal.Common
{
internal enum OraType
{
    ORA_CHARN = 1,
    ORA_NUMBER = 2,
    /// <summary>
    /// SB1, SB2 and SB4 all equal 3, so they compare equal, a switch can list only one of them, and
    /// turning 3 back into a name yields only one of the three.
    /// </summary>
    ORA_SB1 = 3,
    ORA_SB2 = 3,
    ORA_SB4 = 3,
    ORA_FLOAT = 4,
    ORA_NULLSTR = 5,
    ORA_VARNUM = 6,
    ORA_LONG = 8,
    ORA_VARCHAR = 9,
    ORA_ROWID = 11,
    ORA_DATE = 12,
    ORA_VARRAW = 15,
    ORA_IBFLOAT = 100,
    ORA_IBDOUBLE = 101,
    ORA_RAW = 23,
    ORA_LONGRAW = 24,
    ORA_UINT = 68,
    ORA_LONGVARCHAR = 94,
    ORA_LONGVARRAW = 95,
    ORA_CHAR = 96,
    ORA_CHARZ = 97,
    ORA_OCIRowid = 104,
    ORA_UROWID = 208,
    /// <summary>
    /// NDT shares 108 with OCIXMLType below, with the same equality and switch consequences.
    /// </summary>
    ORA_NDT = 108,
    ORA_INTY = 109,
    ORA_OCIRef = 110,
    ORA_IRef = 111,
    ORA_OCICLobLocator = 112,
    ORA_OCIBLobLocator = 113,
    ORA_OCIBFileLocator = 114,
    ORA_OCIString = 155,
    ORA_OCIDate = 156,
    ORA_RESULTSET = 116,
    ORA_TIME_TZ = 186,
    ORA_TIMESTAMP = 187,
    ORA_TIMESTAMP_TZ = 188,
    ORA_INTERVAL_YM = 189,
    ORA_INTERVAL_DS = 190,
    ORA_TIMESTAMP_LTZ = 232,
    ORA_OCIXMLType = 108,
    ORA_BFLOAT = 21,
    ORA_BDOUBLE = 22,
    ORA_BOOLEAN = 252,
    ORA_OCIJSON = 119,
    ORA_NCO = 122,
    ORA_INTERVAL_YM_DTY = 182,
    ORA_INTERVAL_DS_DTY = 183,
    /// <summary>
    /// These codes differ from the plain timestamp and interval codes above (for example 180 versus
    /// 187), so each pair is two distinct values that must be handled separately.
    /// </summary>
    ORA_TIMESTAMP_DTY = 180,
    ORA_TIMESTAMP_TZ_DTY = 181,
    ORA_TIMESTAMP_LTZ_DTY = 231,
    ORA_REFCURSOR = 102
}
}
