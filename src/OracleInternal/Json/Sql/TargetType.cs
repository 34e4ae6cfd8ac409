#nullable disable


namespace OracleInternal.Json.Sql
{
    /// <summary>
    /// The JSON target type.
    /// </summary>
    internal enum TargetType
    {
        /// <summary>
        /// Convert JSON number to integer.
        /// </summary>
        INT,

        /// <summary>
        /// Convert JSON number to long type.
        /// </summary>
        LONG,

        /// <summary>
        /// Convert JSON number to decimal type.
        /// </summary>
        DECIMAL,

        /// <summary>
        /// No specific output type is specified.
        /// </summary>
        NONE
    }
}
