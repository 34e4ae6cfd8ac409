/*
 * Reads one notification payload for a server registration from the connection's marshalling
 * engine and hands it to NotificationContext. Receive reads four UB4 header fields in order: type,
 * flag, chunk number and length. It reads the payload bytes only when the length is positive, then
 * enqueues type, flag and payload together with the database character set converter. It ends by
 * consuming one trailing UB4. With private tracing on, it logs entry, the header values and exit.
 */
namespace OracleInternal.TTC
{
using OracleInternal.Common;
using OracleInternal.ServiceObjects;

class NotificationMessagePayload
{
    /// <summary>
    /// Supplies the marshalling engine for every read and is also the connection passed to
    /// EnqueueNotification.
    /// </summary>
    private OracleConnectionImpl m_orclConnImpl;

    internal NotificationMessagePayload(OracleConnectionImpl orclConnImpl)
    {
        m_orclConnImpl = orclConnImpl;
    }

    // Receive notification messages for the given server registration ID
    internal void Receive(long regIdFromServer)
    {
        // Trace relevant info
        if (ProviderConfig.m_bTraceLevelPrivate)
            Trace.Write(OracleTraceLevel.Private,
                        OracleTraceTag.Entry | OracleTraceTag.TTC,
                        OracleTraceClassName.NotificationMessagePayload,
                        OracleTraceFuncName.Receive,
                        "Receiving payload for SvrRegId=" + regIdFromServer.ToString());


        // Nothing is caught here: the finally block writes the exit trace whether the reads
        // succeed or throw, and any exception still reaches the caller.
        try
        {

            // Extract payLoad type
            int payLoadType = (int)m_orclConnImpl.m_marshallingEngine.UnmarshalUB4(false);

            // Extract payLoad flag
            int payLoadFlag = (int)m_orclConnImpl.m_marshallingEngine.UnmarshalUB4(false);

            // Extract chunk number
            int chunkNumber = (int)m_orclConnImpl.m_marshallingEngine.UnmarshalUB4(false);

            // Extract payload length
            int payloadLength = (int)m_orclConnImpl.m_marshallingEngine.UnmarshalUB4(false);

            // Stays null for a zero or negative length, and that null is what gets enqueued; the
            // trace in the else branch treats this case as a timeout notification.
            byte[] rawPayLoad = null;

            // Read the payload if not NULL
            if (payloadLength > 0)
            {
                rawPayLoad = new byte[payloadLength];
                // The single element is read back after UnmarshalCLR returns.
                int[] arrayOffset = new int[1];
                m_orclConnImpl.m_marshallingEngine.UnmarshalCLR(rawPayLoad,
                                                                0,
                                                                arrayOffset,
                                                                rawPayLoad.Length);
                // payloadLength is overwritten with the value UnmarshalCLR left in element 0.
                payloadLength = arrayOffset[0];

            }
            else
            {
                // Trace relevant info
                if (ProviderConfig.m_bTraceLevelPrivate)
                    Trace.Write(OracleTraceLevel.Private,
                                OracleTraceTag.TTC,
                                OracleTraceClassName.NotificationMessagePayload,
                                OracleTraceFuncName.Receive,
                                "Empty Payload Received -> Timeout Notification");
            }

            // Trace relevant info
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                // The logged length comes from the array itself, so a null payload logs 0 rather
                // than the header's length value.
                string logString = string.Format("Enqueue Notification [regIdFromServer:{0}, " +
                                                 "chunkNumber:{1}, " +
                                                 "payloadType:{2}, payloadFlag:{3}, " +
                                                 "rawPayload lemgth:{4}",
                                                 regIdFromServer,
                                                 chunkNumber,
                                                 payLoadType, payLoadFlag,
                                                 rawPayLoad != null ?
                                                 rawPayLoad.Length : 0);
                Trace.Write(OracleTraceLevel.Private,
                            OracleTraceTag.TTC,
                            OracleTraceClassName.NotificationMessagePayload,
                            OracleTraceFuncName.Receive,
                            logString);
            }
            // Enqueue payload for further processing
            NotificationContext.EnqueueNotification(m_orclConnImpl,
                                                    regIdFromServer,
                                                    m_orclConnImpl.m_marshallingEngine.m_dbCharSetConv,
                                                    payLoadType,
                                                    payLoadFlag,
                                                    rawPayLoad,
                                                    false);

            // Read the trailing piece
            m_orclConnImpl.m_marshallingEngine.UnmarshalUB4(false);
        }
        finally
        {
            // Trace exit
            if (ProviderConfig.m_bTraceLevelPrivate)
                Trace.Write(OracleTraceLevel.Private,
                            OracleTraceTag.Exit | OracleTraceTag.TTC,
                            OracleTraceClassName.NotificationMessagePayload,
                            OracleTraceFuncName.Receive);
        }
    }
}
}
