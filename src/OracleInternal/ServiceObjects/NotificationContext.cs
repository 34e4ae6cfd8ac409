using Oracle.ManagedDataAccess.Client;
using OracleInternal.Common;
using OracleInternal.I18N;
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace OracleInternal.ServiceObjects
{
    /// <summary>
    /// Holds one server change notification, and through its static members the queues and the
    /// single background worker that pass notifications to the upper layer.
    /// </summary>
    internal class NotificationContext
    {
        internal long m_regIdFromServer;
        internal int m_payloadType;
        internal int m_payloadFlag;
        internal byte[] m_payLoad;
        internal bool m_bLastNotification;
        internal Conv m_dbCharSetConv;
        internal OracleConnectionImpl m_orclConnImpl;

        /// <summary>
        /// The payload array is stored as given, without copying.
        /// </summary>
        internal NotificationContext(OracleConnectionImpl orclConnImpl, long regId, Conv dbCharSetConv, int payloadType, int payloadFlag, byte[] payload, bool bLastNotification)
        {
            m_orclConnImpl = orclConnImpl;
            m_regIdFromServer = regId;
            m_dbCharSetConv = dbCharSetConv;
            m_payloadType = payloadType;
            m_payloadFlag = payloadFlag;
            m_payLoad = payload;
            m_bLastNotification = bLastNotification;
        }

        internal static bool m_bStartedNotifPropogationThread = false;
        /// <summary>
        /// Guards only the start of the worker, not the queues.
        /// </summary>
        internal static object syncObject = new Object();
        internal static ConcurrentQueue<NotificationContext> m_lstOfNormalNotifs = new ConcurrentQueue<NotificationContext>();
        /// <summary>
        /// Drained ahead of the normal queue on every pass of the worker.
        /// </summary>
        internal static ConcurrentQueue<NotificationContext> m_lstOfTimeoutNotifs = new ConcurrentQueue<NotificationContext>();

        internal static ManualResetEventSlim m_dataAvailableEvnt = new ManualResetEventSlim(false);
        internal static ManualResetEventSlim m_dataEnqueuedEvnt = new ManualResetEventSlim(false);


        // This function is used to enqueue the notification context and
        // allow a new thread to propagate the notifications to upper layer
        // and not block this thread
        internal static void EnqueueNotification(OracleConnectionImpl orclConnImpl, long regIdFromServer, Conv dbCharSetConv, int payloadType, int payloadFlag, byte[] rawPayload, bool bLastNotification)
        {
            NotificationContext ntfCtx = new NotificationContext(orclConnImpl, regIdFromServer, dbCharSetConv, payloadType, payloadFlag, rawPayload, bLastNotification);

            if (ProviderConfig.m_bTraceLevelPrivate) 
                Trace.Write(OracleTraceLevel.Private, (OracleTraceTag) 0x20100, OracleTraceClassName.NotificationContext, OracleTraceFuncName.EnqueueNotification, "Enqueue NtfCtx Hash=" + ntfCtx.GetHashCode().ToString() + " for SvrRegId=" + regIdFromServer.ToString());
            m_lstOfNormalNotifs.Enqueue(ntfCtx);

            // Set only after the enqueue, so a worker woken by this event always finds the item,
            // and an item added just after the worker's Reset is still signalled.
            if (!m_dataEnqueuedEvnt.IsSet)
                m_dataEnqueuedEvnt.Set();

            // if notification propogation thread is not active, start it so that notifications
            // can be sent to upper layer
            if (!m_bStartedNotifPropogationThread)
            {
                // The flag is checked again under the lock so that two threads enqueueing at once
                // start only one worker.
                lock (syncObject)
                {
                    if (!m_bStartedNotifPropogationThread)
                    {
                        // Set before the work item is queued, so later callers skip starting
                        // another worker while this one starts.
                        m_bStartedNotifPropogationThread = true;
                        if (ProviderConfig.m_bTraceLevelPrivate)
                            Trace.Write(OracleTraceLevel.Private, (OracleTraceTag) 0x20100, OracleTraceClassName.NotificationContext, OracleTraceFuncName.EnqueueNotification, "Spawn new thread for propagating CQN notification");
                        ThreadPool.QueueUserWorkItem(state =>
                        {
                            NotificationContext.PropagateNotifications();
                        });
                    }
                }
            }
        }

        // this function is executed in a separate thread
        // and is used to send notifications to upper layers
        internal static void PropagateNotifications()
        {
            if (ProviderConfig.m_bTraceLevelPrivate) Trace.Write(OracleTraceLevel.Private, (OracleTraceTag)0x20100, OracleTraceClassName.NotificationContext, OracleTraceFuncName.PropagateNotifications);
            try
            {
                bool bDidOp = false;
                while (true)
                {
                    bDidOp = false;
                    NotificationContext ntfCtx = null;
                    // If there any timeout notifications,send them as soon as these notifications
                    // are avaialble so that client is quickly notified of any timeouts
                    while (!m_lstOfTimeoutNotifs.IsEmpty)
                    {
                        m_lstOfTimeoutNotifs.TryDequeue(out ntfCtx);
                        if (ProviderConfig.m_bTraceLevelPrivate)
                        {
                            Trace.Write(OracleTraceLevel.Private, (OracleTraceTag)0x20100, OracleTraceClassName.NotificationContext, OracleTraceFuncName.EnqueueNotification, "Process Timeout NtfCtx Hash=" + ntfCtx.GetHashCode().ToString() + " for SvrRegId=" + ntfCtx.m_regIdFromServer.ToString() + " and propagate to client app");
                        }
                        OracleNotificationManager.s_sendNtfDetailsToUpperLayer(ntfCtx);
                        bDidOp = true;
                    }


                    // Only one normal notification is taken per pass, so timeouts queued meanwhile
                    // are sent before the next normal one.
                    if (!m_lstOfNormalNotifs.IsEmpty)
                    {
                        m_lstOfNormalNotifs.TryDequeue(out ntfCtx);
                        if (ProviderConfig.m_bTraceLevelPrivate)
                        {
                            Trace.Write(OracleTraceLevel.Private, (OracleTraceTag)0x20100, OracleTraceClassName.NotificationContext, OracleTraceFuncName.EnqueueNotification, "Process NtfCtx Hash=" + ntfCtx.GetHashCode().ToString() + " for SvrRegId=" + ntfCtx.m_regIdFromServer.ToString() + " and propagate to client app");
                        }
                        OracleNotificationManager.s_sendNtfDetailsToUpperLayer(ntfCtx);
                        bDidOp = true;
                    }

                    // If there is no data to process,reset
                    // the resume event and wait for someone to
                    // re-trigger this event after enqueuing notification
                    if (!bDidOp)
                    {
                        // The counts are checked again after the Reset because a producer may have
                        // enqueued and set the event just before it. Without this re-check the
                        // worker could wait while items are pending.
                        m_dataEnqueuedEvnt.Reset();
                        // somebody might still have pending notifications to process, in this case
                        // retrigger the event and continue to process messages,if no other
                        // producer wants to enqueue messages then exit this function
                        if (m_lstOfNormalNotifs.Count == 0 && m_lstOfTimeoutNotifs.Count == 0)
                        {
                            // Waits with no timeout until a producer sets the event. If both
                            // queues are empty on waking, the worker exits.
                            m_dataEnqueuedEvnt.Wait();
                            if (m_lstOfNormalNotifs.Count != 0)
                                continue;
                            else if (m_lstOfTimeoutNotifs.Count != 0)
                                continue;
                            else
                                break;
                        }
                        else // there are still notifications to process,re-trigger the event and continue to process
                        {
                            m_dataEnqueuedEvnt.Set();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from the upper layer ends the worker. Items still queued are taken
                // by a new worker started on exit.
                OracleException.HandleError(OracleTraceLevel.Private, (OracleTraceTag)0x10040000, OracleTraceClassName.NotificationContext, OracleTraceFuncName.PropagateNotifications, ex);
            }
            finally
            {
                // Cleared on every exit, including after an exception, so the next
                // EnqueueNotification starts a fresh worker.
                m_bStartedNotifPropogationThread = false;
                // A producer may have enqueued while the flag was still set and so started no
                // worker; start one here for any items still pending.
                Thread.MemoryBarrier();
                if (!m_lstOfNormalNotifs.IsEmpty || !m_lstOfTimeoutNotifs.IsEmpty)
                {
                    lock (syncObject)
                    {
                        if (!m_bStartedNotifPropogationThread)
                        {
                            m_bStartedNotifPropogationThread = true;
                            ThreadPool.QueueUserWorkItem(state =>
                            {
                                NotificationContext.PropagateNotifications();
                            });
                        }
                    }
                }
                if (ProviderConfig.m_bTraceLevelPrivate) Trace.Write(OracleTraceLevel.Private, (OracleTraceTag)0x20400, OracleTraceClassName.NotificationContext, OracleTraceFuncName.PropagateNotifications);
            }
        }
    }
}
