namespace OracleInternal.MTS {
    /// <summary>
    /// Members start at 1, so default(EnlistedState) is 0, which matches no named member.
    /// </summary>
    internal enum EnlistedState {
        Local = 1,
        Distributed = 2,
    }

    internal enum MTSTxnType {
        /// <summary>
        /// None is 0 and is the value of an unset MTSTxnType.
        /// </summary>
        None = 0,
        Local = 1,
        Distributed = 2,
    }

    internal enum RMTxnState {
        /// <summary>
        /// Invalid is 0, so an RMTxnState that was never assigned reads as Invalid.
        /// </summary>
        Invalid = 0,
        Started = 1,
        Enlisted = 2,
        Preparing = 3,
        Prepared_OnePhase = 4,
        Prepared_ToCommit = 5,
        Prepared_ReadOnly = 6,
        Prepared_Failed = 7,
        Committing = 8,
        Committed = 9,
        Commit_Failed = 10,
        RollingBack = 11,
        RolledBack = 12,
        Rollback_Failed = 13,
    }

    internal enum DTCDebugEvent {
        FAILPHASE2 = 1,
        MTSConfig = 2,
    }

    internal enum TxnState {
        /// <summary>
        /// Command codes run from 0 to 8 with 6 unused. The states below start at 10, so a command
        /// and a state never share a value.
        /// </summary>
        K2CMDprepare = 0,               // Prepare command
        K2CMDrqcommit = 1,              // Request commit command      
        K2CMDcommit = 2,                // Commit command               
        K2CMDabort = 3,                 // Abort command
        K2CMDrdonly = 4,                // Read-only command
        K2CMDforget = 5,                // Release command
        K2CMDrecovered = 7,             // Informing Coordinator that the
                                        // branch has just recovered
        K2CMDtimeout = 8,               // Timed out, when the branch was
                                        // in prepared state

        /* txn states */
        Error = 10,
        NotStarted = 11,        /* Client not started transaction on server */
        Started = 12,           /* Client started the transaction */
        XStarted = 13,
        Detached = 14
    }

    internal enum TxnBranchState {
        /// <summary>
        /// NotValid is 0, so an unset branch state reads as NotValid.
        /// </summary>
        NotValid = 0,
        InUse = 1,
        Free = 2,
        Done = 3
    }
}
