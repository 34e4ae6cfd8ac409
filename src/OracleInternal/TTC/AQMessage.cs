/*
 * Reads one AQ message from the TTC stream held by the marshalling engine, field by field in wire
 * order. Every value is discarded, so the only effect is to move the stream past the message.
 * Receive must run exactly when the stream is at the message start, because later reads depend on
 * the position it leaves.
 */
namespace OracleInternal.TTC
{

class AQMessage
{
	MarshallingEngine m_mEngine;

	// Constructor
	internal AQMessage(MarshallingEngine mEngine)
	{
		m_mEngine = mEngine;
	}


	/*
	receive the AQ message.
     */
	internal void Receive()
	{
		// These three SB4 values are read only to advance the stream.
		m_mEngine.UnmarshalSB4();
		m_mEngine.UnmarshalSB4();
		m_mEngine.UnmarshalSB4();
		
		// Each length-prefixed block reads its bytes only when the UB4 length is positive, so a
		// zero length consumes nothing further.
		int objProperty_len	= (int)m_mEngine.UnmarshalUB4(false);
		if (objProperty_len > 0) {
			byte[] objProperty_bytes = new byte[objProperty_len];
			int[] objProperty_offset_ref = new int[1];
			m_mEngine.UnmarshalCLR(objProperty_bytes, 
				0, objProperty_offset_ref, objProperty_bytes.Length);
			int offset = objProperty_offset_ref[0];
		}

		m_mEngine.UnmarshalSB4();
		int privatekey_len = (int)m_mEngine.UnmarshalUB4(false);
		if (privatekey_len > 0) {
			byte[] privatekey_bytes = new byte[privatekey_len];
			int[] privatekey_offset_ref = new int[1];
			m_mEngine.UnmarshalCLR(privatekey_bytes, 0,  
				privatekey_offset_ref, privatekey_bytes.Length);
			int privatekey_offset = privatekey_offset_ref[0];
		}


		m_mEngine.UnmarshalSB4();

		// message properties
		int msgprop_len = m_mEngine.UnmarshalSB4();
		if (msgprop_len > 0) {
			// Only 7 bytes are read here, whatever positive value msgprop_len holds.
			byte[] msgprop_bytes = new byte[7];
			int[] msgprop_offset_ref = new int[1];
			m_mEngine.UnmarshalCLR(msgprop_bytes, 0, 
				msgprop_offset_ref, 7);
		}

		// Fields gated on NegotiatedTTCVersion are present only at that version, and reading them
		// unconditionally would misalign every later read.
		if (m_mEngine.NegotiatedTTCVersion >= 3)
		{
			int err_len = (int)m_mEngine.UnmarshalUB4(false);
			if (err_len > 0) {
				byte[] err_bytes = new byte[err_len];
				int[] err_offset_ref = new int[1];
				m_mEngine.UnmarshalCLR(err_bytes, 0, 
					err_offset_ref, err_bytes.Length);
			}
		}

		int numExt = (int)m_mEngine.UnmarshalUB4(false);
		if (numExt > 0)
		{
			byte [][]rawStruct = new byte[numExt][];
			int [] structLength  = new int[numExt];
			
			byte[][] frmArray = new byte[numExt][];
			int[] frmLengths = new int[numExt];

			// The four arrays are sized by numExt, and UnmarshalKPDKV fills them.
			m_mEngine.UnmarshalKPDKV(rawStruct, structLength , 
				frmArray, frmLengths);
		}

		if (m_mEngine.NegotiatedTTCVersion >= 3) 
		{
			m_mEngine.UnmarshalUB4(false);
			m_mEngine.UnmarshalUB4(false);

			m_mEngine.UnmarshalUB4(false);

			// A fourth trailing UB4 is read only at TTC version 4 or above.
			if (m_mEngine.NegotiatedTTCVersion >= 4)
				m_mEngine.UnmarshalUB4(false);
		}	
	}

}
}
