using System.Collections.Concurrent;
using System.IO;

namespace OracleInternal.Json.Binary
{
// Pool the states to minimize the GC pressure while serializing
// the oson streams.

internal class OsonGeneratorStatePool
{
    // weak reference referencing the queue of OsonGeneratorState.
    // when GC collects the queue the pool starts over empty
    internal volatile System.WeakReference<ConcurrentQueue<OsonGeneratorState>> m_queue;

    // Takes a pooled state from the queue if one is available,
    // otherwise creates a new state for the given stream.
    internal OsonGeneratorState GetState(Stream outStream)
    {
        // A null queue means nothing was pooled yet or the GC reclaimed it; either way a fresh
        // state is built.
        ConcurrentQueue<OsonGeneratorState> queue = GetQueue();
        OsonGeneratorState state = null;
        if (queue != null)
        {
            queue.TryDequeue(out state);
        }
        if (state == null)
        {
            // A new state is handed this pool so it can later be returned with PutState.
            state = new OsonGeneratorState(this, outStream);
        }
        return state;
    }

    // return the state back to the pool so that it can
    // be reused
    internal void PutState(OsonGeneratorState state)
    {
        // The queue is read once into a local so it stays strongly reachable while the state is
        // enqueued.
        ConcurrentQueue<OsonGeneratorState> queue = GetQueue();
        if (queue != null)
        {
            queue.Enqueue(state);
        }
        else
        {
            queue = new ConcurrentQueue<OsonGeneratorState>();
            queue.Enqueue(state);
            // When two threads race here one new queue may replace the other, dropping its pooled
            // states; that only costs a reallocation.
            m_queue = new System.WeakReference<ConcurrentQueue<OsonGeneratorState>>(queue);
        }
    }

    internal ConcurrentQueue<OsonGeneratorState> GetQueue()
    {
        ConcurrentQueue<OsonGeneratorState> queue = null;
        // m_queue is copied once so a concurrent replacement cannot swap the reference between the
        // null check and TryGetTarget.
        System.WeakReference<ConcurrentQueue<OsonGeneratorState>> weakRef = m_queue;
        weakRef?.TryGetTarget(out queue);
        return queue;
    }
}

}
