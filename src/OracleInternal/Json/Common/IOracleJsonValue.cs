#nullable disable

using OracleInternal.Json.Sql;

namespace OracleInternal.Json.Common
{
    /// <summary>
    /// The interface definition for a JSON value, the common abstract type for
    /// any JSON value.
    ///
    /// A Json value is an instance of:
    /// - <see cref="OracleJsonArray" />                    An array that represents ordered list
    /// - <see cref="OracleJsonObject" />                   An JSON object that represents an dictionary
    /// - <see cref="OracleJsonString" />                   A string
    /// - <see cref="OracleJsonDecimal" />                  A number that is defined in Sql2016 spec
    /// - <see cref="OracleJsonDate" />                     A date that is defined in JSON Simple Object data model spec
    /// - <see cref="OracleJsonTimestamp" />                A timestamp that is defined in JSON Simple Object data model spec
    /// - <see cref="OracleJsonBool.True" />                A true boolean value
    /// - <see cref="OracleJsonBool.False" />               A false boolean value
    /// - <see cref="OracleJsonNull" />                     A null value
    /// - <see cref="OracleJsonBinary" />                   A binary data
    /// - <see cref="OracleJsonDouble" />                   A double that is OBject Representation (OBR) type of 'float'
    /// - <see cref="OracleJsonFloat" />                    A float' that is OBR type of 'binary_float'
    /// - <see cref="OracleJsonIntervalDS" />               OBR type of 'interval day to second'
    /// - <see cref="OracleJsonIntervalYM" />               OBR type of 'interval year to month'
    /// - <see cref="OracleJsonTimestampTz" />              OBR type of 'timestamp with time zone'
    ///
    /// </summary>
    internal interface IOracleJsonValue
    {
        /// <summary>
        /// Gets the associated OracleJsonType.
        /// </summary>
        /// <returns><see cref="OracleJsonType" />. </returns>
        OracleJsonType GetOracleJsonType();


        /// <summary>
        /// Generates a JSON string for this OracleJsonValue.
        /// </summary>
        /// <returns>JSON string. </returns>
        string ToJsonString();


        /// <summary>
        /// Converts this OracleJsonValue to IOracleJsonObject
        /// </summary>
        /// <returns>The <see cref="IOracleJsonObject" />.</returns>
        /// <exception cref="System.InvalidCastException" />
        /// Thrown an cast exception for this class is not subclass of IOracleJsonObject
        IOracleJsonObject AsJsonObject();


        /// <summary>
        /// Converts this OracleJsonValue to OracleJsonArray
        /// </summary>
        /// <returns>The <see cref="OracleJsonArray" />.</returns>
        /// <exception cref="System.InvalidCastException" />
        /// Thrown an cast exception for this class is not subclass of IOracleJsonArray
        IOracleJsonArray AsJsonArray();


        /// <summary>
        /// Converts this OracleJsonValue to <see cref="OracleJsonString" />
        ///
        /// A string represents a sequence of characters
        /// </summary>
        /// <returns>The <see cref="OracleJsonString" />.</returns>
        /// <exception cref="System.InvalidCastException" />
        /// Thrown an cast exception for this class is not subclass of OracleJsonString
        OracleJsonString AsJsonString();


        /// <summary>
        /// Converts this OracleJsonValue to <see cref="OracleJsonDecimal" />
        ///
        /// Equivalent in database type 'NUMBER' with default precision and scale
        /// </summary>
        /// <returns>The <see cref="OracleJsonDecimal" />.</returns>
        /// <exception cref="System.InvalidCastException" />
        /// Thrown an cast exception for this class is not subclass of OracleJsonDecimal
        OracleJsonDecimal AsJsonDecimal();


        /// <summary>
        /// Converts this OracleJsonValue to <see cref="OracleJsonDouble" />
        ///
        /// Defined with Double Precision IEEE754 binary64
        /// </summary>
        /// <returns>The <see cref="OracleJsonDouble" />.</returns>
        /// <exception cref="System.InvalidCastException" />
        /// Thrown an cast exception for this class is not subclass of OracleJsonDouble
        OracleJsonDouble AsJsonDouble();


        /// <summary>
        /// Converts this OracleJsonValue to <see cref="OracleJsonFloat" />
        ///
        /// Defined with Binary Float IEEE754 binary32
        /// </summary>
        /// <returns>The <see cref="OracleJsonFloat" />.</returns>
        /// <exception cref="System.InvalidCastException" />
        /// Thrown an cast exception for this class is not subclass of OracleJsonFloat
        OracleJsonFloat AsJsonFloat();

       /// <summary>
        /// Converts this OracleJsonValue to <see cref="OracleJsonNumber" />
        /// </summary>
        /// <returns>The <see cref="OracleJsonNumber" />.</returns>
        /// <exception cref="System.InvalidCastException" />
        /// Thrown an cast exception for this class is not subclass of OracleJsonNumber

        OracleJsonNumber AsJsonNumber();


        /// <summary>
        /// Converts this OracleJsonValue to <see cref="OracleJsonIntervalDS" />
        ///
        /// A time duration in days, hours, minutes, and seconds
        ///
        /// Equivalent in database type 'INTERVAL DAY TO SECOND' with default precisions.
        /// </summary>
        /// <returns>The <see cref="OracleJsonIntervalDS" />.</returns>
        /// <exception cref="System.InvalidCastException" />
        /// Thrown an cast exception for this class is not subclass of OracleJsonIntervalDS
        OracleJsonIntervalDS AsJsonIntervalDS();


        /// <summary>
        /// Converts this OracleJsonValue to <see cref="OracleJsonIntervalYM" />
        ///
        /// A time duration in years and months
        ///
        /// Equivalent in database type 'INTERVAL YEAR TO MONTH' with default precisions.
        /// </summary>
        /// <returns>The <see cref="OracleJsonIntervalYM" />.</returns>
        /// <exception cref="System.InvalidCastException" />
        /// Thrown an cast exception for this class is not subclass of OracleJsonIntervalYM
        OracleJsonIntervalYM AsJsonIntervalYM();


        /// <summary>
        /// Converts this OracleJsonValue to <see cref="OracleJsonTimestamp" />
        ///
        /// Represents a timestamp like Date, Year, Month, etc.
        /// Equivalent in database type 'TIMESTAMP WITH TIME ZONE' with default precisions
        /// <exception cref="System.InvalidCastException" />
        /// Thrown an cast exception for this class is not subclass of OracleJsonTimestamp
        /// </summary>
        /// <returns>The <see cref="OracleJsonTimestamp" />.</returns>
        OracleJsonTimestamp AsJsonTimestamp();

        /// <summary>
        /// Converts this OracleJsonValue to <see cref="OracleJsonDate" />
        ///
        /// Represents a timestamp like Date, Year, Month, etc.
        /// Equivalent in database type 'TIMESTAMP WITH TIME ZONE' with default precisions
        /// <exception cref="System.InvalidCastException" />
        /// Thrown an cast exception for this class is not subclass of OracleJsonDate
        /// </summary>
        /// <returns>The <see cref="OracleJsonDate" />.</returns>
        OracleJsonDate AsJsonDate();

        /// <summary>
        /// Converts this OracleJsonValue to OracleJsonBinary
        /// </summary>
        /// <returns>The <see cref="OracleJsonBinary" />.</returns>
        /// <exception cref="System.InvalidCastException" />
        /// Thrown an cast exception for this class is not subclass of OracleJsonBinary
        OracleJsonBinary AsJsonBinary();

    }
}
