/*
 * Two manager subclasses, one deriving from DTCPSPEManager and one from FWPSPEManager, override
 * the same two hooks with identical bodies. Their constructors pass every argument straight to the
 * base class. InitialPSPEConn hands setup of the first connection in a transaction to the object
 * held in the connection's m_pm field. ResetForPromotedTxn gives the connection back to the
 * connection dispenser through PutFromPSPE.
 */
using System.Transactions;
using System.EnterpriseServices;

using OracleInternal.ServiceObjects;
using OracleInternal.ConnectionPool;

namespace OracleInternal.MTS
{
	internal class CCPDTCPSPEManager : DTCPSPEManager
	{
		internal CCPDTCPSPEManager(OracleConnectionImpl connImpl,
															 Transaction txn, MTSTxnRM txnRM, 
															 MTSTxnBranch txnBranch)
											: base(connImpl, txn, txnRM, txnBranch) {
		}

		internal override void InitialPSPEConn(Transaction txn, 
																			OracleConnectionImpl connImpl)
		{	
			// The connection is passed both as the receiver's owner and as an argument, so the
			// m_pm object works on this exact connection for the given transaction.
			connImpl.m_pm.InitializePSPEConn(txn, connImpl);
		}

		internal override void ResetForPromotedTxn(OracleConnectionImpl connImpl, 
																				 Transaction txn, 
																				 string txnLocalId)
		{
			// Only the transaction and connection reach PutFromPSPE, on the dispenser specialized
			// for OraclePoolManager, OraclePool and OracleConnectionImpl; txnLocalId plays no part
			// in the result.
			OracleConnectionDispenser<OraclePoolManager,
				OraclePool, OracleConnectionImpl>.PutFromPSPE(
				txn, connImpl);

		} // method ResetForPromotedTxn
	}

/////////////////////////////////////////////////////////////////////////////
//class CCPDTCPSPEManager
/////////////////////////////////////////////////////////////////////////////

/////////////////////////////////////////////////////////////////////////////
//class CCPFWPSPEManager
/////////////////////////////////////////////////////////////////////////////

	internal class CCPFWPSPEManager : FWPSPEManager
	{
		internal CCPFWPSPEManager(OracleConnectionImpl connImpl, 
															 Transaction txn, MTSTxnRM txnRM, 
															 MTSTxnBranch txnBranch)
											: base(connImpl, txn, txnRM, txnBranch) {
		}
		
		internal override void InitialPSPEConn(Transaction txn, 
																			OracleConnectionImpl connImpl)
		{	
			// Same delegation as the DTC variant, so both managers set up the first connection
			// identically.
			connImpl.m_pm.InitializePSPEConn(txn, connImpl);
		}

		internal override void ResetForPromotedTxn(OracleConnectionImpl connImpl, 
																				 Transaction txn, 
																				 string txnLocalId)
		{
			OracleConnectionDispenser<OraclePoolManager,
				OraclePool, OracleConnectionImpl>.PutFromPSPE(
				txn, connImpl);

		} // method ResetForPromotedTxn
	}

/////////////////////////////////////////////////////////////////////////////
//class CCPFWPSPEManager
/////////////////////////////////////////////////////////////////////////////
}
