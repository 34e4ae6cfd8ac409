using System;

namespace OracleInternal.ConnectionPool
{
    //used in both OCPPool and OCPStatelessSharedPool
    internal enum ComparisonType
    {
        /// <summary>
        /// Default is 0, so an unset ComparisonType reads as Default.
        /// </summary>
        Default = 0,
        UserId,
        Password,
        ProxyPassword
    }

    /// <summary>
    /// Determines the type of connection pool connection. 
    /// </summary>
    internal enum ConnectionPoolType : byte
    {
        /// <summary>
        /// The byte base type limits members to values 0 to 255.
        /// </summary>
        Unknown = 0, //tcp, bequeath, etc.
        OCP = 1, //oci connection pool.
        CCP = 2 //connection concentrator pool.
    }

    //Determines which object type requests the delete or that a delete is being requested.
    internal enum DeletionRequestor
    {
        /// <summary>
        /// None is 0, which is also the value of an unset DeletionRequestor.
        /// </summary>
        None = 0,
        ClearPool,
        ConnectionLifetime,
        PoolRegulator,
        HA,
        Put,
    }

    //The IOraclePoolResource interface defines the methods that are used to create connections
    //for the various pool implementations and to destroy connections when their lifetime is over.
    internal interface IOraclePoolResource
    {
        void Connect(ConnectionString cs, bool bOpenEndUserSession,
            Oracle.ManagedDataAccess.Client.OracleConnection connRefForCriteria, string instanceName = null);
        /// <summary>
        /// s2cSessionFlags is passed by ref, so the call can overwrite the caller's variable.
        /// </summary>
        void AttachServerProcess(Int64 sessionFlags, bool bUseDRCPMultiTag, ref Int64 s2cSessionFlags);
        void DetachServerProcess(string drcpTagName, bool bUseDRCPMultiTag);
        void DisConnect(Oracle.ManagedDataAccess.Client.OracleConnection connRefForCriteria);
    }

    //Determines the connection-pool connection dispension strategy. 
    internal enum PoolManagerDispenseType
    {
        RoundRobin,
        RLB,
        DistribTransNodeAffnity,
    }

    internal enum RLBFlag
    {
        /// <summary>
        /// GOOD is 0, so an unset RLBFlag reads as GOOD.
        /// </summary>
        GOOD = 0,
        BLOCKED,
        VIOLATING,
        NO_DATA,
        UNKNOWN
    }
}
