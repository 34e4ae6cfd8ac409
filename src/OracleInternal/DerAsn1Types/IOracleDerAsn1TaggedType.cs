namespace OracleInternal.DerAsn1Types
{
    /// <summary>
    /// Lets a type carry its tag number, readable and writable as an int.
    /// </summary>
    internal interface IOracleDerAsn1TaggedType
    {
        int TagValue { get; set; }
    }
}
