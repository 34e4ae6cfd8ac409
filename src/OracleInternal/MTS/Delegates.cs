/*
 * Handler signatures for the abort, commit, prepare and single-phase transaction events, each
 * taking a sender and its own event-args type.
 */
using System;
using System.Transactions;

namespace OracleInternal.MTS {
    internal delegate void OnAbortEventHandler(Object sender, OnAbortEventArgs e);
    internal delegate void OnCommitEventHandler(Object sender, OnCommitEventArgs e);
    internal delegate void OnPrepareEventHandler(Object sender, OnPrepareEventArgs e);
    internal delegate void OnSinglePhaseEventHandler(Object sender, OnSinglePhaseEventArgs e);
}
