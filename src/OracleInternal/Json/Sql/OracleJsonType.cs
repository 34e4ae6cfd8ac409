#nullable disable

using System;

namespace OracleInternal.Json.Sql
{
    /// <summary>
    /// Represents the types of OracleJsonValue.
    /// </summary>
    internal enum OracleJsonType
    {
        /// <summary>
        /// Represents the JSON Array.
        /// Corresponds to <see cref="OracleJsonArray" />.
        /// </summary>
        ARRAY,


        /// <summary>
        /// Represents the JSON Object.
        /// Corresponds to <see cref="OracleJsonObject" />.
        /// </summary>
        OBJECT,


        /// <summary>
        /// Represents the JSON null.
        /// Corresponds to <see cref="OracleJsonNull" />.
        /// </summary>
        NULL,


        /// <summary>
        /// Represents the JSON true value.
        /// Corresponds to <see cref="OracleJsonBool.True" />.
        /// </summary>
        TRUE,


        /// <summary>
        /// Represents the JSON false value.
        /// Corresponds to <see cref="OracleJsonBool.False" />.
        /// </summary>
        FALSE,


        /// <summary>
        /// Represents JSON string.
        /// Corresponds to <see cref="OracleJsonString" />.
        /// </summary>
        STRING,


        /// <summary>
        /// Corresponds to <see cref="OracleJsonDecimal" />.
        /// </summary>
        DECIMAL,


        /// <summary>
        /// Represents JSON number.
        /// Corresponds to <see cref="OracleJsonFloat" />.
        /// </summary>
        FLOAT,


        /// <summary>
        /// Represents OracleJsonValue.OracleJsonType of 'binary_double'.
        /// Corresponds to <see cref="OracleJsonDouble" />.
        /// </summary>
        DOUBLE,


        /// <summary>
        /// Represents OracleJsonValue.OracleJsonType of 'timestamp'.
        /// Corresponds to <see cref="OracleJsonTimestamp" />.
        /// </summary>
        TIMESTAMP,


        /// <summary>
        /// Represents OracleJsonValue.OracleJsonType of 'timestamptz'.
        /// Corresponds to <see cref="OracleJsonTimestamp" />.
        /// </summary>
        TIMESTAMPTZ,


        /// <summary>
        /// Represents OracleJsonValue.OracleJsonType of 'date'.
        /// Corresponds to <see cref="OracleJsonDate" />.
        /// </summary>
        DATE,


        /// <summary>
        /// Represents OracleJsonValue.OracleJsonType of 'intervalym'.
        /// Corresponds to <see cref="OracleJsonIntervalYM" />.
        /// </summary>
        INTERVALYM,


        /// <summary>
        /// Represents OracleJsonValue.OracleJsonType of 'intervalds'.
        /// Corresponds to <see cref="OracleJsonIntervalDS" />.
        /// </summary>
        INTERVALDS,


        /// <summary>
        /// Represents OracleJsonValue.OracleJsonType of 'binary'.
        /// Corresponds to <see cref="OracleJsonBinary" />.
        /// </summary>
        BINARY,

    }
}
