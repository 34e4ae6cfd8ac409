#nullable disable

namespace OracleInternal.Json.Sql
{
    /// <summary>
    /// Used by the native OSON code to determine what numeric type
    /// we want to push into the .NET NumberInfo.
    /// </summary>
    internal enum NumberType
    {
        /// <summary>
        /// NONE is 0, so an unset NumberType reads as NONE rather than SB4.
        /// </summary>
        NONE,
        SB4, // 32-bit numbers
        SB8, // 64-bit numbers
        DEC128 // DEC128 numbers
    }
}
