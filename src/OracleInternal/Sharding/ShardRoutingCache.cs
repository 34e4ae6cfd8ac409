/*
 * Keeps an in-memory routing table that maps sharding keys to chunks and chunks to the database
 * instances that serve them, so a connection request can be sent to a suitable instance. A
 * connection to an instance not seen before loads the sharding metadata and then that instance's
 * chunk rows, and the routing key built from each row is stored in several linked dictionaries and
 * in the range map. Chunk events (add, drop, merge, split, migrate, invalidate) and routing errors
 * then edit those dictionaries in place, and lookups read them to return instance names for a key.
 * All of that shared state sits behind one ReaderWriterLockSlim: event handlers take the write
 * lock, lookups take the read lock, and a timed-out lock makes the call do nothing or return null.
 * Metadata must be loaded before chunk rows, because building and decoding routing keys depends on
 * the sharding types it holds.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Oracle.ManagedDataAccess.Client;
using OracleInternal.Common;
using OracleInternal.ConnectionPool;
using OracleInternal.ServiceObjects;

namespace OracleInternal.Sharding
{
    /// <summary>
    /// The maps are kept in step by pairing calls: Put and Remove maintain the key-to-chunk side
    /// (range map, keysToChunks, chunksToKeys), while AddToInstanceRelatedCaches and
    /// RemoveFromInstanceRelatedCaches maintain the per-instance side. Every handler that drops an
    /// instance from a chunk also drops that chunk from routing once its instance set becomes
    /// empty.
    /// </summary>
    internal class ShardRoutingCache
    {
        /// <summary>
        /// Holds the sharding and super-sharding types and the key column layout.
        /// FetchShardingMetadata returns early once ShardingType is no longer NONE, so it is
        /// queried only once until ClearCache replaces it. Every event handler checks its type
        /// before acting.
        /// </summary>
        private ShardingMetadata shardingMetadata;
        /// <summary>
        /// Receives every Put and Remove and answers key lookups through GetChunks. It is given a
        /// reference to this cache when constructed, so ClearCache clears it instead of replacing
        /// it.
        /// </summary>
        private ShardingRangeMap shardingRangeMap;
        /// <summary>
        /// Exact routing key to chunk. It holds at most one chunk per key, because Put uses
        /// Dictionary.Add, and Update consults it through Get before any new key is added.
        /// </summary>
        private Dictionary<RoutingKey, Chunk> keysToChunks;
        /// <summary>
        /// Reverse of keysToChunks. Remove reads it to find every routing key a chunk owns, so both
        /// maps and the range map can be emptied together.
        /// </summary>
        private Dictionary<Chunk, HashSet<RoutingKey>> chunksToKeys;
        /// <summary>
        /// Keyed by (instance, chunk Name). It gives the routing keys that the instance serves for
        /// that chunk. GetRoutingKeysForVersionedChunk and OnDropChunkValues read it.
        /// </summary>
        private Dictionary<Tuple<string, string>, HashSet<RoutingKey>> instsAndChunkNamesToKeys;
        /// <summary>
        /// Keyed by (instance, chunk AbsoluteName), unlike the map above, which uses Name. It gives
        /// the chunk objects behind that pair. GetMatchingChunk resolves event and error chunk
        /// names through it.
        /// </summary>
        private Dictionary<Tuple<string, string>, HashSet<Chunk>> instsAndChunkAbsNamesToChunks;
        /// <summary>
        /// Instances whose topology has already been loaded. OnConnectionCreation skips any
        /// instance listed here. Removing an instance makes the next connection created to it load
        /// its chunks again.
        /// </summary>
        private List<string> m_instances;
        /// <summary>
        /// One lock guards every field above. Readers share it, and each event handler takes it
        /// exclusively.
        /// </summary>
        private ReaderWriterLockSlim rwLock;
        /// <summary>
        /// Milliseconds (120000 ms is two minutes). Each TryEnter call returns false after this
        /// wait, and the calling method then skips its work or returns null without raising an
        /// error.
        /// </summary>
        private const int rwLockTimeout = 120000;

        // ********************************* METHODS ********************************************
        internal ShardRoutingCache()
        {
            // shardingRangeMap is given this instance, so it is created after the metadata object
            // and before any keys are stored.
            shardingMetadata = new ShardingMetadata();
            shardingRangeMap = new ShardingRangeMap(this);
            keysToChunks = new Dictionary<RoutingKey, Chunk>();
            chunksToKeys = new Dictionary<Chunk, HashSet<RoutingKey>>();
            instsAndChunkNamesToKeys = new Dictionary<Tuple<string, string>, HashSet<RoutingKey>>();
            instsAndChunkAbsNamesToChunks = new Dictionary<Tuple<string, string>, HashSet<Chunk>>();
            m_instances = new List<string>();
            rwLock = new ReaderWriterLockSlim();
        }

        /// <summary>
        /// Lets pool code pass an internal connection. It wraps connImpl in a temporary,
        /// open-looking OracleConnection so that the commands issued by the loaders can run over
        /// it. It uses the server version cached on the pool manager when one is set, and otherwise
        /// asks the connection.
        /// </summary>
        internal void OnConnectionCreation(OracleInternal.ServiceObjects.OracleConnectionImpl connImpl)
        {
            OracleConnection conn = new OracleConnection();
            conn.m_oracleConnectionImpl = connImpl;
            conn.m_connectionState = System.Data.ConnectionState.Open;
            if (connImpl.m_pm.m_serverVersion != null)
            {
                conn.m_serverVersion = connImpl.m_pm.m_serverVersion;
            }
            else
            {
                conn.m_serverVersion = connImpl.GetServerVersion();
            }

            // The finally block detaches connImpl, marks the wrapper Closed and clears its version
            // before Dispose. The wrapper is therefore disposed without referencing the caller's
            // internal connection, which stays with the caller even if loading throws.
            try
            {
                OnConnectionCreation(conn);
            }
            finally
            {
                conn.m_oracleConnectionImpl = null;
                conn.m_connectionState = System.Data.ConnectionState.Closed;
                conn.m_serverVersion = null;
                conn.Dispose();
            }
        }

        /// <summary>
        /// Loads the metadata and topology once per instance name. Holding the upgradeable lock
        /// lets plain readers continue while the list is checked, and only one thread at a time can
        /// hold that lock. The write lock is taken only when the instance is new, and the check is
        /// repeated under it before any loading happens.
        /// </summary>
        internal void OnConnectionCreation(OracleConnection conn)
        {
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Entry, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.OnConnectionCreation);
            }
            // If this lock times out, nothing is loaded and the instance stays out of m_instances,
            // so a later connection to it will try again.
            if (rwLock.TryEnterUpgradeableReadLock(rwLockTimeout))
            {
                try
                {
                    if (!m_instances.Contains(conn.InstanceName))
                    {
                        if (rwLock.TryEnterWriteLock(rwLockTimeout))
                        {
                            try
                            {
                                if (!m_instances.Contains(conn.InstanceName))
                                {
                                    // Only the part after a single '%' is used as the service
                                    // name. For example, "a%b" splits into two tokens and gives
                                    // "b", "svc" gives "svc", and "a%b%c" gives three tokens and
                                    // so falls back to "a".
                                    string[] tokens = conn.ServiceName.Split('%');
                                    string realServiceName = tokens.Length == 2 ? tokens[1] : tokens[0];

                                    // Retrieve sharding metadata
                                    FetchShardingMetadata(conn, realServiceName);

                                    // Retrieve chunk topology
                                    if (!(BuildTopologyForInstance(conn, realServiceName)))
                                    {
                                        //Need to clear the cache and try once more. 
                                        ClearCache();
                                        //1.Get metadata 
                                        FetchShardingMetadata(conn, realServiceName);
                                        //2.Get chunks
                                        BuildTopologyForInstance(conn, realServiceName);
                                    }
                                    // If the first topology build failed, the lines above call
                                    // ClearCache, which drops every instance's chunks and the
                                    // metadata, then fetch both again and build once more. The
                                    // result of that second build is not checked. The instance is
                                    // recorded in either case, so no further reload happens for it
                                    // until an event or error removes it from m_instances.
                                    m_instances.Add(conn.InstanceName);
                                }
                            }
                            finally
                            {
                                rwLock.ExitWriteLock();
                            }
                        }
                    }
                }
                finally
                {
                    rwLock.ExitUpgradeableReadLock();
                }
            }
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Exit, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.OnConnectionCreation);
            }
        }

        /// <summary>
        /// Reacts to a routing error on a chunk by removing the chunk from every instance that
        /// lists it and from all routing maps. Each of those instances is also dropped from
        /// m_instances, so the next connection to any of them reloads its topology. A null
        /// instanceName makes GetMatchingChunk search every instance. The name is upper-cased
        /// before lookup, as the event handlers do.
        /// </summary>
        internal void OnErrorInvalidateChunk(string instanceName, string chunkName)
        {
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Entry, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.OnErrorInvalidateChunk);
            }
            if (rwLock.TryEnterWriteLock(rwLockTimeout))
            {
                try
                {
                    // An empty name leaves the cache untouched. The return still passes through
                    // the finally block, so the write lock is released.
                    if (String.IsNullOrEmpty(chunkName))
                    {
                        return;
                    }
                    Chunk chunk = GetMatchingChunk(instanceName, chunkName.ToUpper());
                    if (chunk == null)
                    {
                        return;
                    }

                    //Clone of chunk.AllInstances
                    List<string> listInstances = new List<string>(chunk.AllInstances);

                    // The loop runs over the copy made above, because RemoveInstance changes
                    // chunk.AllInstances, and changing a HashSet while enumerating it throws
                    // InvalidOperationException.
                    foreach (string instance in listInstances)
                    {
                        chunk.RemoveInstance(instance);
                        RemoveFromInstanceRelatedCaches(instance, chunk);
                        m_instances.Remove(instance);
                    }

                    // Runs after the per-instance entries are gone. It drops every routing key of
                    // the chunk from the range map and both key dictionaries, so no later lookup
                    // can return this chunk.
                    Remove(chunk);
                }
                finally
                {
                    rwLock.ExitWriteLock();
                }
            }
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Exit, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.OnErrorInvalidateChunk);
            }
        }

        /// <summary>
        /// Narrower than OnErrorInvalidateChunk: only the reporting instance is detached from the
        /// chunk. The chunk leaves routing only when no instance remains, and m_instances is left
        /// alone, so no reload is triggered.
        /// </summary>
        internal void OnErrorInvalidateChunkForInstance(string instanceName, string chunkName)
        {
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Entry, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.OnErrorInvalidateChunkForInstance);
            }
            if (rwLock.TryEnterWriteLock(rwLockTimeout))
            {
                try
                {
                    if (String.IsNullOrEmpty(chunkName))
                    {
                        return;
                    }
                    Chunk chunk = GetMatchingChunk(instanceName, chunkName.ToUpper());
                    if (chunk == null)
                    {
                        return;
                    }
                    if (!chunk.HasInstance(instanceName))
                    {
                        return;
                    }
                    chunk.RemoveInstance(instanceName);
                    RemoveFromInstanceRelatedCaches(instanceName, chunk);
                    if (chunk.AllInstances.Count == 0)
                    {
                        Remove(chunk);
                    }
                }
                finally
                {
                    rwLock.ExitWriteLock();
                }
            }
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Exit, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.OnErrorInvalidateChunkForInstance);
            }
        }

        /// <summary>
        /// Applies to LIST and RANGE sharding only. The event's Base64 key values are decoded into
        /// a routing key, and the named chunk is created or reused for it. If decoding yields null,
        /// or the key already belongs to a chunk with another name, Update returns null and the
        /// event changes nothing.
        /// </summary>
        internal void OnAddChunk(OracleChunkEventArgs chunkEventArgs)
        {
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Entry, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.OnAddChunk);
            }
            if (rwLock.TryEnterWriteLock(rwLockTimeout))
            {
                try
                {
                    if (shardingMetadata.ShardingType != ShardingType.LIST && shardingMetadata.ShardingType != ShardingType.RANGE)
                    {
                        return;
                    }
                    RoutingKey routingKey = DecodeUserShardingKeys(chunkEventArgs.ShardingKeys);
                    Chunk chunk = Update(routingKey, chunkEventArgs.Chunk.ToUpper());
                    if (chunk != null)
                    {
                        // The instance is added as Up with the priority carried by the event. The
                        // per-instance maps are updated so that later events for this instance and
                        // chunk can find the key and the chunk.
                        chunk.AddInstance(chunkEventArgs.Instance, chunkEventArgs.Priority, ChunkStatus.Up);
                        AddToInstanceRelatedCaches(chunkEventArgs.Instance, chunk, routingKey);
                    }
                }
                finally
                {
                    rwLock.ExitWriteLock();
                }
            }
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Exit, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.OnAddChunk);
            }
        }

        /// <summary>
        /// LIST only. It adds new values to a chunk for one instance by building a routing key that
        /// holds the chunk's current values plus the event's values. For example, a chunk serving
        /// {A, B} that receives {C} is re-registered under {A, B, C}. The instance keeps its
        /// earlier priority and status.
        /// </summary>
        internal void OnAddChunkValues(OracleChunkEventArgs chunkEventArgs)
        {
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Entry, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.OnAddChunkValues);
            }
            if (rwLock.TryEnterWriteLock(rwLockTimeout))
            {
                try
                {
                    if (shardingMetadata.ShardingType != ShardingType.LIST)
                    {
                        return;
                    }
                    Chunk chunk = GetMatchingChunk(chunkEventArgs.Instance, chunkEventArgs.Chunk.ToUpper());
                    if (chunk == null)
                    {
                        // If the chunk is unknown for this instance, the cache cannot merge the
                        // values. The instance is dropped from m_instances so its next connection
                        // reloads the topology instead.
                        m_instances.Remove(chunkEventArgs.Instance);
                        return;
                    }
                    int instancePriority = chunk.GetInstancePriority(chunkEventArgs.Instance);
                    ChunkStatus instStatus = chunk.GetInstanceStatus(chunkEventArgs.Instance);

                    RoutingKey currentRoutingKey = GetRoutingKeysForVersionedChunk(chunkEventArgs.Instance, chunkEventArgs.Chunk.ToUpper());
                    RoutingKey newRoutingKey = DecodeUserShardingKeys(chunkEventArgs.ShardingKeys);
                    // Only Item1 of each key tuple is copied into the combined list, first the
                    // existing values and then the new ones. The capacity is their summed count.
                    List<OracleShardingKeyImpl> shardKeys = new List<OracleShardingKeyImpl>(currentRoutingKey.ShardingKeys.Keys.Count + newRoutingKey.ShardingKeys.Keys.Count);
                    foreach (Tuple<OracleShardingKeyImpl, OracleShardingKeyImpl> tuple in currentRoutingKey.ShardingKeys.Keys)
                    {
                        shardKeys.Add(tuple.Item1);
                    }
                    foreach (Tuple<OracleShardingKeyImpl, OracleShardingKeyImpl> tuple in newRoutingKey.ShardingKeys.Keys)
                    {
                        shardKeys.Add(tuple.Item1);
                    }

                    // The super-sharding part is taken from the existing key. Keys decoded from
                    // events carry no super keys, so that part of newRoutingKey is not used.
                    RoutingKey routingKey = new RoutingKey(new ListShardingKeys(shardKeys), currentRoutingKey.SuperShardingKeys);

                    // The instance is detached before the new key is registered. The old chunk's
                    // keys leave routing only when no other instance still serves it. Otherwise
                    // the old key stays mapped, and Update below stores the combined key against a
                    // fresh Chunk object with the same name.
                    chunk.RemoveInstance(chunkEventArgs.Instance);
                    RemoveFromInstanceRelatedCaches(chunkEventArgs.Instance, chunk);
                    if (chunk.AllInstances.Count == 0)
                    {
                        Remove(chunk);
                    }

                    Chunk newChunk = Update(routingKey, chunkEventArgs.Chunk.ToUpper());
                    if (newChunk != null)
                    {
                        newChunk.AddInstance(chunkEventArgs.Instance, instancePriority, instStatus);
                        AddToInstanceRelatedCaches(chunkEventArgs.Instance, newChunk, routingKey);
                    }
                }
                finally
                {
                    rwLock.ExitWriteLock();
                }
            }
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Exit, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.OnAddChunkValues);
            }
        }

        /// <summary>
        /// Handles a dropped chunk for LIST or RANGE sharding. Unlike the handlers that wait for an
        /// empty instance set, this one removes the chunk's routing keys at once, even if other
        /// instances are still listed on it. It then detaches only the reporting instance.
        /// </summary>
        internal void OnDropChunk(OracleChunkEventArgs chunkEventArgs)
        {
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Entry, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.OnDropChunk);
            }
            if (rwLock.TryEnterWriteLock(rwLockTimeout))
            {
                try
                {
                    if (shardingMetadata.ShardingType != ShardingType.LIST && shardingMetadata.ShardingType != ShardingType.RANGE)
                    {
                        return;
                    }
                    Chunk chunk = GetMatchingChunk(chunkEventArgs.Instance, chunkEventArgs.Chunk.ToUpper());
                    if (chunk == null)
                    {
                        return;
                    }
                    Remove(chunk);

                    chunk.RemoveInstance(chunkEventArgs.Instance);
                    RemoveFromInstanceRelatedCaches(chunkEventArgs.Instance, chunk);
                }
                finally
                {
                    rwLock.ExitWriteLock();
                }
            }
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Exit, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.OnDropChunk);
            }
        }

        /// <summary>
        /// LIST only. It removes one set of values from a chunk. For example, if the instance maps
        /// the chunk to keys {k1, k2, k3} and k2 is dropped, the set becomes {k1, k3}. Remove then
        /// clears all of the chunk's keys from routing, and k1 and k3 are put back against the same
        /// chunk object. The dropped key is matched by RoutingKey equality through the HashSet.
        /// </summary>
        internal void OnDropChunkValues(OracleChunkEventArgs chunkEventArgs)
        {
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Entry, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.OnDropChunkValues);
            }
            if (rwLock.TryEnterWriteLock(rwLockTimeout))
            {
                try
                {
                    if (shardingMetadata.ShardingType != ShardingType.LIST)
                    {
                        return;
                    }
                    // Convert.FromBase64String throws FormatException on malformed input. The
                    // catch below handles only KeyNotFoundException, so such an error leaves this
                    // method after the finally block releases the lock.
                    RoutingKey droppedKey = DecodeUserShardingKeys(chunkEventArgs.ShardingKeys);
                    try
                    {
                        Tuple<string, string> instanceAndChunk = new Tuple<string, string>(chunkEventArgs.Instance, chunkEventArgs.Chunk.ToUpper());
                        HashSet<RoutingKey> routingKeys = instsAndChunkNamesToKeys[instanceAndChunk];
                        routingKeys.Remove(droppedKey);
                        Chunk chunk = GetMatchingChunk(chunkEventArgs.Instance, chunkEventArgs.Chunk.ToUpper());
                        Remove(chunk);
                        foreach (RoutingKey routingKey in routingKeys)
                        {
                            Put(routingKey, chunk);
                        }
                    }
                    catch (KeyNotFoundException)
                    {
                        // There is no key set for this (instance, chunk) pair, so the instance is
                        // dropped from m_instances and its topology is reloaded on its next
                        // connection.
                        m_instances.Remove(chunkEventArgs.Instance);
                    }
                }
                finally
                {
                    rwLock.ExitWriteLock();
                }
            }
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Exit, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.OnDropChunkValues);
            }
        }

        /// <summary>
        /// Merges the chunk named Chunk into the one named ToChunk for one instance, for LIST or
        /// RANGE sharding. The merged key is stored under the ToChunk name, with the source chunk's
        /// priority for this instance and status Up. HASH sharding stops at the type check.
        /// </summary>
        internal void OnMergeChunk(OracleChunkEventArgs chunkEventArgs)
        {
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Entry, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.OnMergeChunk);
            }
            if (rwLock.TryEnterWriteLock(rwLockTimeout))
            {
                try
                {
                    if (shardingMetadata.ShardingType != ShardingType.LIST && shardingMetadata.ShardingType != ShardingType.RANGE)
                    {
                        return;
                    }
                    RoutingKey toMergeKey = GetRoutingKeysForVersionedChunk(chunkEventArgs.Instance, chunkEventArgs.Chunk.ToUpper());
                    RoutingKey destChunkKey = GetRoutingKeysForVersionedChunk(chunkEventArgs.Instance, chunkEventArgs.ToChunk.ToUpper());
                    Chunk toMergeChunk = GetMatchingChunk(chunkEventArgs.Instance, chunkEventArgs.Chunk.ToUpper());
                    Chunk destChunk = GetMatchingChunk(chunkEventArgs.Instance, chunkEventArgs.ToChunk.ToUpper());
                    // If either chunk is unknown for this instance, the merge cannot be computed.
                    // The instance is detached from whichever chunk is known, that chunk is
                    // dropped when left with no instances, and the instance is removed from
                    // m_instances so the next connection reloads it.
                    if (toMergeChunk == null || destChunk == null)
                    {
                        if (toMergeChunk != null)
                        {
                            toMergeChunk.RemoveInstance(chunkEventArgs.Instance);
                            RemoveFromInstanceRelatedCaches(chunkEventArgs.Instance, toMergeChunk);
                            if (toMergeChunk.AllInstances.Count == 0)
                            {
                                Remove(toMergeChunk);
                            }
                        }
                        if (destChunk != null)
                        {
                            destChunk.RemoveInstance(chunkEventArgs.Instance);
                            RemoveFromInstanceRelatedCaches(chunkEventArgs.Instance, destChunk);
                            if (destChunk.AllInstances.Count == 0)
                            {
                                Remove(destChunk);
                            }
                        }
                        m_instances.Remove(chunkEventArgs.Instance);
                        return;
                    }
                    // The priority is read before the instance is detached from the source chunk,
                    // after which it could no longer be looked up.
                    int instancePriority = toMergeChunk.GetInstancePriority(chunkEventArgs.Instance);
                    RoutingKey newRoutingKey = null;
                    if (ShardingType.LIST == shardingMetadata.ShardingType)
                    {
                        // For LIST, the merged key is the union of both chunks' values, source
                        // first. For example, {A} merged into {B, C} gives {A, B, C}.
                        List<OracleShardingKeyImpl> shardKeys = new List<OracleShardingKeyImpl>(toMergeKey.ShardingKeys.Keys.Count + destChunkKey.ShardingKeys.Keys.Count);
                        foreach (Tuple<OracleShardingKeyImpl, OracleShardingKeyImpl> tuple in toMergeKey.ShardingKeys.Keys)
                        {
                            shardKeys.Add(tuple.Item1);
                        }
                        foreach (Tuple<OracleShardingKeyImpl, OracleShardingKeyImpl> tuple in destChunkKey.ShardingKeys.Keys)
                        {
                            shardKeys.Add(tuple.Item1);
                        }
                        newRoutingKey = new RoutingKey(new ListShardingKeys(shardKeys), toMergeKey.SuperShardingKeys);
                    }
                    else if (ShardingType.RANGE == shardingMetadata.ShardingType)
                    {
                        // For RANGE, the merged key takes destChunkKey's Item2 as its first
                        // constructor argument and toMergeKey's Item1 as its second. In
                        // MakeRoutingKey the first argument is the high bound and the second the
                        // low bound, so the range runs from the source chunk's Item1 bound to the
                        // destination's Item2 bound.
                        OracleShardingKeyImpl item1 = toMergeKey.ShardingKeys.Keys[0].Item1;
                        newRoutingKey = new RoutingKey(new RangeShardingKeys(destChunkKey.ShardingKeys.Keys[0].Item2, item1), toMergeKey.SuperShardingKeys);
                    }

                    // Both old chunks are detached from this instance. Each one leaves routing
                    // only if no other instance still serves it. This happens before Update, so
                    // the merged key does not collide with a stale mapping for the same chunk.
                    toMergeChunk.RemoveInstance(chunkEventArgs.Instance);
                    RemoveFromInstanceRelatedCaches(chunkEventArgs.Instance, toMergeChunk);
                    destChunk.RemoveInstance(chunkEventArgs.Instance);
                    RemoveFromInstanceRelatedCaches(chunkEventArgs.Instance, destChunk);
                    if (toMergeChunk.AllInstances.Count == 0)
                    {
                        Remove(toMergeChunk);
                    }
                    if (destChunk.AllInstances.Count == 0)
                    {
                        Remove(destChunk);
                    }

                    Chunk newChunk = Update(newRoutingKey, chunkEventArgs.ToChunk.ToUpper());
                    if (newChunk != null)
                    {
                        newChunk.AddInstance(chunkEventArgs.Instance, instancePriority, ChunkStatus.Up);
                        AddToInstanceRelatedCaches(chunkEventArgs.Instance, newChunk, newRoutingKey);
                    }
                }
                finally
                {
                    rwLock.ExitWriteLock();
                }
            }
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Exit, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.OnMergeChunk);
            }
        }

        /// <summary>
        /// For LIST or RANGE sharding, removes the chunk's keys from routing regardless of other
        /// instances. The instance is removed from m_instances even when the chunk is not found, so
        /// its next connection rebuilds the topology.
        /// </summary>
        internal void OnInvalidateChunk(OracleChunkEventArgs chunkEventArgs)
        {
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Entry, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.OnInvalidateChunk);
            }
            if (rwLock.TryEnterWriteLock(rwLockTimeout))
            {
                try
                {
                    if (shardingMetadata.ShardingType != ShardingType.LIST && shardingMetadata.ShardingType != ShardingType.RANGE)
                    {
                        return;
                    }
                    // Remove it from the cache immediately as opposed to just clearing its instances
                    // This will trigger Retrieval of Chunk Topology
                    Chunk chunk = GetMatchingChunk(chunkEventArgs.Instance, chunkEventArgs.Chunk.ToUpper());
                    if (chunk != null)
                    {
                        Remove(chunk);

                        chunk.RemoveInstance(chunkEventArgs.Instance);
                        RemoveFromInstanceRelatedCaches(chunkEventArgs.Instance, chunk);
                    }
                    m_instances.Remove(chunkEventArgs.Instance);
                }
                finally
                {
                    rwLock.ExitWriteLock();
                }
            }
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Exit, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.OnInvalidateChunk);
            }
        }

        /// <summary>
        /// Handles chunk migration. An Unavailable status marks the chunk read-only on the
        /// reporting instance, which GetAllPriorityInstances then reports as excluded unless
        /// read-only chunks are acceptable. An Up status attaches the reporting instance to the
        /// chunk as Up. Any other status is ignored.
        /// </summary>
        internal void OnMigrateChunk(OracleChunkEventArgs chunkEventArgs)
        {
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Entry, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.OnMigrateChunk);
            }
            if (rwLock.TryEnterWriteLock(rwLockTimeout))
            {
                try
                {
                    if (String.IsNullOrEmpty(chunkEventArgs.Chunk))
                    {
                        return;
                    }

                    if (chunkEventArgs.Status != OracleChunkEventStatus.Unavailable &&
                        chunkEventArgs.Status != OracleChunkEventStatus.Up)
                    {
                        return;
                    }

                    if (chunkEventArgs.Status == OracleChunkEventStatus.Unavailable)
                    {
                        Chunk chunk = GetMatchingChunk(chunkEventArgs.Instance, chunkEventArgs.Chunk.ToUpper());
                        if (chunk == null)
                        {
                            return;
                        }
                        if (!chunk.HasInstance(chunkEventArgs.Instance))
                        {
                            return;
                        }
                        // The instance stays attached to the chunk. Only its status changes, so
                        // the chunk remains routable and its keys stay in the maps.
                        chunk.SetInstanceStatus(chunkEventArgs.Instance, ChunkStatus.ReadOnly);
                    }
                    else if (chunkEventArgs.Status == OracleChunkEventStatus.Up)
                    {
                        // Passing a null instance makes the key lookup search every instance's
                        // entries for this chunk name, because the arriving instance has no entry
                        // yet. If no instance knows the chunk, the arriving instance is dropped
                        // from m_instances so that it reloads.
                        RoutingKey routingKey = GetRoutingKeysForVersionedChunk(null, chunkEventArgs.Chunk.ToUpper());
                        if (routingKey == null)
                        {
                            m_instances.Remove(chunkEventArgs.Instance);
                            return;
                        }
                        // The chunk is resolved through the routing key, not by name, so the
                        // instance is attached to the chunk object that lookups actually return.
                        Chunk chunk = Get(routingKey);
                        if (chunk == null)
                        {
                            return;
                        }
                        chunk.AddInstance(chunkEventArgs.Instance, chunkEventArgs.Priority, ChunkStatus.Up);
                        AddToInstanceRelatedCaches(chunkEventArgs.Instance, chunk, routingKey);
                    }
                }
                finally
                {
                    rwLock.ExitWriteLock();
                }
            }
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Exit, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.OnMigrateChunk);
            }
        }

        /// <summary>
        /// Acts only on a Down status. It detaches the reporting instance from the chunk and
        /// removes the chunk from routing once no instance remains.
        /// </summary>
        internal void OnRemoveChunk(OracleChunkEventArgs chunkEventArgs)
        {
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Entry, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.OnRemoveChunk);
            }
            if (rwLock.TryEnterWriteLock(rwLockTimeout))
            {
                try
                {
                    if (String.IsNullOrEmpty(chunkEventArgs.Chunk))
                    {
                        return;
                    }
                    if (chunkEventArgs.Status != OracleChunkEventStatus.Down)
                    {
                        return;
                    }
                    Chunk chunk = GetMatchingChunk(chunkEventArgs.Instance, chunkEventArgs.Chunk.ToUpper());
                    if (chunk == null)
                    {
                        return;
                    }
                    if (!chunk.HasInstance(chunkEventArgs.Instance))
                    {
                        return;
                    }
                    chunk.RemoveInstance(chunkEventArgs.Instance);
                    RemoveFromInstanceRelatedCaches(chunkEventArgs.Instance, chunk);

                    if (chunk.AllInstances.Count == 0)
                    {
                        Remove(chunk);
                    }
                }
                finally
                {
                    rwLock.ExitWriteLock();
                }
            }
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Exit, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.OnRemoveChunk);
            }
        }

        /// <summary>
        /// Splits a chunk into the original name and NewChunk for one instance. Both parts inherit
        /// the instance's priority and status. The action is taken only when the status is Split
        /// and the instance is attached to the chunk. If the chunk is unknown for the instance, the
        /// instance is dropped from m_instances for a reload.
        /// </summary>
        internal void OnSplitChunk(OracleChunkEventArgs chunkEventArgs)
        {
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Entry, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.OnSplitChunk);
            }
            if (rwLock.TryEnterWriteLock(rwLockTimeout))
            {
                try
                {
                    if (String.IsNullOrEmpty(chunkEventArgs.Chunk))
                    {
                        return;
                    }
                    Chunk oldChunk = GetMatchingChunk(chunkEventArgs.Instance, chunkEventArgs.Chunk.ToUpper());
                    if (oldChunk == null)
                    {
                        m_instances.Remove(chunkEventArgs.Instance);
                        return;
                    }
                    if (chunkEventArgs.Status == OracleChunkEventStatus.Split && oldChunk.HasInstance(chunkEventArgs.Instance))
                    {
                        RoutingKey newRoutingKey1 = null;
                        RoutingKey newRoutingKey2 = null;
                        // Get a routing key that matches both the instance and chunk name passed in, not just any routing key with that chunk name
                        RoutingKey oldRoutingKey = GetRoutingKeysForVersionedChunk(chunkEventArgs.Instance, chunkEventArgs.Chunk.ToUpper());

                        int instancePriority = oldChunk.GetInstancePriority(chunkEventArgs.Instance);
                        ChunkStatus instStatus = oldChunk.GetInstanceStatus(chunkEventArgs.Instance);

                        if (shardingMetadata.ShardingType == ShardingType.HASH)
                        {
                            // For HASH sharding, the split point is built as a decimal sharding
                            // key from the event's hash value, with that same value set as its
                            // hash. The old hash range must come back as exactly two ranges, or
                            // the event is abandoned before any map is changed.
                            OracleShardingKeyImpl keyToSplitAt = new OracleShardingKeyImpl();
                            keyToSplitAt.SetShardingKey(OracleDbType.Decimal, chunkEventArgs.Hash);
                            keyToSplitAt.ShardKeyOraHash = chunkEventArgs.Hash;
                            keyToSplitAt.Build();
                            // The cast holds for keys built by MakeRoutingKey, which creates
                            // HashRangeShardingKeys for HASH sharding.
                            List<ShardingKeys> newKeys = ((HashRangeShardingKeys)oldRoutingKey.ShardingKeys).Split(keyToSplitAt);
                            if (newKeys.Count != 2)
                            {
                                Cleanup();
                                return;
                            }
                            newRoutingKey1 = new RoutingKey(newKeys[0], oldRoutingKey.SuperShardingKeys);
                            newRoutingKey2 = new RoutingKey(newKeys[1], oldRoutingKey.SuperShardingKeys);
                        }
                        else if (shardingMetadata.ShardingType == ShardingType.RANGE)
                        {
                            // For RANGE, SplitVals decodes to a single value, which
                            // DecodeUserShardingKeys returns as a list-type key, and its Item1
                            // becomes the split point. The first part keeps the old Item1 bound
                            // and ends at the split point. The second part runs from the split
                            // point to the old Item2 bound, using the same (high, low) argument
                            // order as MakeRoutingKey.
                            RoutingKey newMaxRoutingKey = DecodeUserShardingKeys(chunkEventArgs.SplitVals);
                            OracleShardingKeyImpl midKey = newMaxRoutingKey.ShardingKeys.Keys[0].Item1;
                            OracleShardingKeyImpl key3 = oldRoutingKey.ShardingKeys.Keys[0].Item1;
                            OracleShardingKeyImpl key4 = oldRoutingKey.ShardingKeys.Keys[0].Item2;
                            newRoutingKey1 = new RoutingKey(new RangeShardingKeys(midKey, key3), oldRoutingKey.SuperShardingKeys);
                            newRoutingKey2 = new RoutingKey(new RangeShardingKeys(key4, midKey), oldRoutingKey.SuperShardingKeys);
                        }
                        else if (shardingMetadata.ShardingType == ShardingType.LIST)
                        {
                            // Derive the new routing key from chunkEventArgs.SplitVals
                            newRoutingKey2 = DecodeUserShardingKeys(chunkEventArgs.SplitVals);
                            // For LIST, the values named in SplitVals go to the new chunk and the
                            // old chunk keeps the rest. For example, {A, B, C} split with {C}
                            // gives {A, B} under the old name and {C} under NewChunk.
                            List<OracleShardingKeyImpl> newKeys = new List<OracleShardingKeyImpl>();
                            foreach (Tuple<OracleShardingKeyImpl, OracleShardingKeyImpl> tuple in oldRoutingKey.ShardingKeys.Keys)
                            {
                                OracleShardingKeyImpl key = tuple.Item1;
                                if (!newRoutingKey2.ShardingKeys.Contains(key))
                                {
                                    newKeys.Add(key);
                                }
                            }
                            newRoutingKey1 = new RoutingKey(new ListShardingKeys(newKeys), oldRoutingKey.SuperShardingKeys);
                        }
                        else
                        {
                            // Any other sharding type leaves the cache untouched. The return still
                            // goes through the finally block, which releases the lock.
                            return;
                        }
                        // The old mapping is detached before the two new keys are registered, so
                        // Update does not find the old chunk under overlapping keys.
                        oldChunk.RemoveInstance(chunkEventArgs.Instance);
                        RemoveFromInstanceRelatedCaches(chunkEventArgs.Instance, oldChunk);
                        if (oldChunk.AllInstances.Count == 0)
                        {
                            Remove(oldChunk);
                        }

                        Chunk newChunk1 = Update(newRoutingKey1, chunkEventArgs.Chunk.ToUpper());
                        if (newChunk1 != null)
                        {
                            newChunk1.AddInstance(chunkEventArgs.Instance, instancePriority, instStatus);
                            AddToInstanceRelatedCaches(chunkEventArgs.Instance, newChunk1, newRoutingKey1);
                        }

                        Chunk newChunk2 = Update(newRoutingKey2, chunkEventArgs.NewChunk.ToUpper());
                        if (newChunk2 != null)
                        {
                            newChunk2.AddInstance(chunkEventArgs.Instance, instancePriority, instStatus);
                            AddToInstanceRelatedCaches(chunkEventArgs.Instance, newChunk2, newRoutingKey2);
                        }
                    }

                    Cleanup();
                }
                finally
                {
                    rwLock.ExitWriteLock();
                }
            }
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Exit, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.OnSplitChunk);
            }
        }


        /// <summary>
        /// Main routing lookup. It finds the chunks for the given keys and collects each chunk's
        /// highest-priority instances, splitting them into read-only ones and all others. The
        /// included array lists the non-read-only instances first, then the read-only ones when
        /// bReadOnlyChunkOK is true. When it is false, the read-only instances go to
        /// excludedInstances instead. includedInstanceInfos runs parallel to the included array.
        /// </summary>
        internal string[] GetAllPriorityInstances(OracleShardingKeyImpl superShardingKey,
                                               OracleShardingKeyImpl shardingKey,
                                               bool bReadOnlyChunkOK,
                                               ref string chunkName,
                                               ref string[] excludedInstances,
                                               ref InstanceInfo[] includedInstanceInfos)
        {
            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Entry, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.GetAllPriorityInstances);
            }
            // The outputs are reset before the lock is taken, so they are all null whenever the
            // method returns null: lock timeout, invalid keys, or no chunk list.
            chunkName = null;
            excludedInstances = null;
            includedInstanceInfos = null;
            if (rwLock.TryEnterReadLock(rwLockTimeout))
            {
                try
                {
                    if (!ValidateShardKeys(superShardingKey, shardingKey))
                    {
                        return null;
                    }
                    List<Chunk> chunks = GetChunks(superShardingKey, shardingKey);
                    if (chunks == null)
                    {
                        return null;
                    }

                    List<InstanceInfo> readWriteInstances = new List<InstanceInfo>();
                    List<InstanceInfo> readOnlyInstances = new List<InstanceInfo>();
                    List<string> listReadWriteInstances = new List<string>();
                    List<string> listReadOnlyInstances = new List<string>();
                    foreach (Chunk chunk in chunks)
                    {
                        // chunkName reports only the first matched chunk's AbsoluteName, even when
                        // several chunks match.
                        if (chunkName == null)
                        {
                            chunkName = chunk.AbsoluteName;
                        }
                        // Get all highest priority instances of this chunk
                        List<string> chunkHighestPriorityInstances = chunk.AllHighestPriorityInstances;
                        if (chunkHighestPriorityInstances != null && chunkHighestPriorityInstances.Count > 0)
                        {
                            foreach (string instance in chunkHighestPriorityInstances)
                            {
                                ChunkStatus chunkInstanceStatus = chunk.GetInstanceStatus(instance);
                                int chunkInstancePriority = chunk.GetInstancePriority(instance);
                                if (ChunkStatus.ReadOnly == chunkInstanceStatus)
                                {
                                    readOnlyInstances.Add(new InstanceInfo(instance, chunk.AbsoluteName, chunkInstanceStatus, chunkInstancePriority));
                                    listReadOnlyInstances.Add(instance);
                                }
                                else
                                {
                                    readWriteInstances.Add(new InstanceInfo(instance, chunk.AbsoluteName, chunkInstanceStatus, chunkInstancePriority));
                                    listReadWriteInstances.Add(instance);
                                }
                            }
                        }
                    }

                    string[] includedInstances = null;
                    // Example: highest-priority instances I1 (Up) and I2 (ReadOnly). With
                    // bReadOnlyChunkOK set, included is [I1, I2] and excluded is null. Without it,
                    // included is [I1] and excluded is [I2]. An instance listed on two matched
                    // chunks appears twice.
                    if (bReadOnlyChunkOK)
                    {
                        includedInstances = new string[listReadWriteInstances.Count + listReadOnlyInstances.Count];
                        excludedInstances = null;
                        includedInstanceInfos = new InstanceInfo[listReadWriteInstances.Count + listReadOnlyInstances.Count];
                    }
                    else
                    {
                        includedInstances = new string[listReadWriteInstances.Count];
                        excludedInstances = new string[listReadOnlyInstances.Count];
                        includedInstanceInfos = new InstanceInfo[listReadWriteInstances.Count];
                    }
                    listReadWriteInstances.CopyTo(includedInstances);
                    readWriteInstances.CopyTo(includedInstanceInfos);
                    if (bReadOnlyChunkOK)
                    {
                        // Append the read-only instances after the read-write ones
                        listReadOnlyInstances.CopyTo(includedInstances, listReadWriteInstances.Count);
                        readOnlyInstances.CopyTo(includedInstanceInfos, readWriteInstances.Count);
                    }
                    else
                    {
                        listReadOnlyInstances.CopyTo(excludedInstances);
                    }

                    // If chunks matched but none has a highest-priority instance, this is an empty
                    // array, not null.
                    return includedInstances;
                }
                finally
                {
                    rwLock.ExitReadLock();
                    if (ProviderConfig.m_bTraceLevelPrivate)
                    {
                        Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Exit, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.GetAllPriorityInstances);
                    }
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns every instance attached to the matching chunks, whatever their priority or
        /// status. It returns null on lock timeout or invalid keys, but an empty list when no
        /// chunks match, so callers can tell the two cases apart. Instances shared by several
        /// chunks are listed once per chunk.
        /// </summary>
        internal List<string> GetAllInstances(OracleShardingKeyImpl superShardingKey,
                                               OracleShardingKeyImpl shardingKey)
        {
            if (rwLock.TryEnterReadLock(rwLockTimeout))
            {
                try
                {
                    if (!ValidateShardKeys(superShardingKey, shardingKey))
                    {
                        return null;
                    }
                    List<string> instances = new List<string>();
                    List<Chunk> chunks = GetChunks(superShardingKey, shardingKey);
                    if (chunks == null)
                    {
                        return instances;
                    }
                    foreach (Chunk chunk in chunks)
                    {
                        HashSet<string> chunkInstances = chunk.AllInstances;
                        if (chunkInstances != null && chunkInstances.Count > 0)
                        {
                            instances.AddRange(chunkInstances);
                        }
                    }
                    return instances;
                }
                finally
                {
                    rwLock.ExitReadLock();
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Validates if shard keys are not null, and if they are valid against underlying sharding metadata
        /// </summary>
        /// <param name="superShardingKey">Super ShardingKey</param>
        /// <param name="shardingKey">shardingKey</param>
        /// <returns></returns>
        private bool ValidateShardKeys(OracleShardingKeyImpl superShardingKey,
                                               OracleShardingKeyImpl shardingKey)
        {
            // The sharding key is required and must be valid against the loaded metadata. The
            // super-sharding key may be null, but if it is given it must also pass.
            if (shardingKey == null ||
                !shardingKey.IsValid(shardingMetadata))
            {
                return false;
            }

            if (superShardingKey != null &&
                !superShardingKey.IsValid(shardingMetadata))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Empties the routing maps and instance list and resets the metadata to a default object,
        /// so FetchShardingMetadata queries again. This method takes no lock itself. Its shown
        /// caller already holds the write lock.
        /// </summary>
        internal void ClearCache()
        {
            shardingMetadata = new ShardingMetadata();
            shardingRangeMap.Clear();
            keysToChunks.Clear();
            chunksToKeys.Clear();
            instsAndChunkNamesToKeys.Clear();
            instsAndChunkAbsNamesToChunks.Clear();
            m_instances.Clear();
        }

        private List<Chunk> GetChunks(OracleShardingKeyImpl superShardingKey,
                                               OracleShardingKeyImpl shardingKey)
        {
            // The range map decides which stored keys cover the given key pair. It returns null
            // when nothing matches, and both lookup methods above check for that.
            return shardingRangeMap.Get(superShardingKey, shardingKey);
        }

        /// <summary>
        /// Only HASH sharding computes a hash from the key and the metadata. Every other type,
        /// including one not yet loaded, gives DEFAULT_ORA_HASH.
        /// </summary>
        internal long GetShardKeyOraHash(OracleShardingKeyImpl key)
        {
            if (shardingMetadata.ShardingType == ShardingType.HASH)
            {
                return key.ComputeShardKeyOraHash(shardingMetadata);
            }
            else
            {
                return OracleShardingKeyImpl.DEFAULT_ORA_HASH;
            }
        }

        /// <summary>
        /// A missing pair yields a new empty set instead of null, so GetMatchingChunk can enumerate
        /// it directly. A found set is the live one stored in the map.
        /// </summary>
        private HashSet<Chunk> GetChunks(string instanceName, string chunkAbsName)
        {
            Tuple<string, string> instanceAndChunk = new Tuple<string, string>(instanceName, chunkAbsName);
            HashSet<Chunk> chunks = null;
            try
            {
                chunks = instsAndChunkAbsNamesToChunks[instanceAndChunk];
            }
            catch (KeyNotFoundException)
            {
                chunks = new HashSet<Chunk>();
            }
            return chunks;
        }

        /// <summary>
        /// Scans every (instance, absolute name) entry and unions the chunk sets whose name
        /// matches, so the cost grows with the number of entries. The comparison is ordinal and
        /// case-sensitive, which is why callers pass upper-cased names.
        /// </summary>
        private HashSet<Chunk> GetChunks(string chunkAbsName)
        {
            HashSet<Chunk> chunks = new HashSet<Chunk>();
            foreach (KeyValuePair<Tuple<string, string>, HashSet<Chunk>> entry in instsAndChunkAbsNamesToChunks)
            {
                if (entry.Key.Item2.Equals(chunkAbsName))
                {
                    chunks.UnionWith(entry.Value);
                }
            }
            return chunks;
        }

        /// <summary>
        /// Returns the first chunk of the set for the pair, or null when it is empty. A null
        /// instanceName searches all instances. When a pair maps to several chunk objects, which
        /// one is returned depends on the HashSet's enumeration order.
        /// </summary>
        private Chunk GetMatchingChunk(string instanceName, string chunkAbsName)
        {
            Chunk chunk = null;
            HashSet<Chunk>.Enumerator chunkByInstance = instanceName == null ? (this.GetChunks(chunkAbsName)).GetEnumerator() : (this.GetChunks(instanceName, chunkAbsName)).GetEnumerator();
            if (chunkByInstance.MoveNext())
            {
                chunk = chunkByInstance.Current;
            }
            return chunk;
        }


        /// <summary>
        /// Reads this instance's chunk rows and, for each one, builds its routing key, finds or
        /// creates the chunk, and attaches the instance with the row's priority, status and ids.
        /// Any row whose key cannot be built, or that conflicts with an existing key, aborts the
        /// loop, and the method returns false. Rows applied before the failure stay in the maps,
        /// which is why the caller clears the cache before retrying. An empty or failed query
        /// returns true with nothing added.
        /// </summary>
        private bool BuildTopologyForInstance(OracleConnection connection, string serviceName)
        {
            bool status = true;

            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Entry, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.BuildTopologyForInstance);
            }
            try
            {
                string instanceName = connection.InstanceName;

                foreach (Chunk.Metadata metadata in FetchInstanceChunksMetadata(connection, serviceName))
                {
                    RoutingKey routingKey = MakeRoutingKey(metadata);
                    string chunkName = metadata.ChunkName;
                    if (ProviderConfig.m_bTraceLevelPrivate)
                    {
                        // With tracing on, a null routing key throws at ToString here instead of
                        // later. That exception lands in the same catch and also gives false.
                        Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.BuildTopologyForInstance, new string[] { "Chunk = " + metadata.ChunkName + ", " + routingKey.ToString() + ", instance = " + instanceName + ", priority = " + metadata.Priority + ", status = " + metadata.Status });
                    }
                    Chunk chunk = Update(routingKey, chunkName);

                    if (chunk != null)
                    {
                        chunk.AddInstance(instanceName, metadata.Priority, metadata.Status);
                        chunk.Id = metadata.ChunkId;
                        chunk.UniqueId = metadata.ChunkUniqueId;
                        AddToInstanceRelatedCaches(instanceName, chunk, routingKey);
                        // A chunk read with ReadOnly status also raises a chunk-up event through
                        // the dispenser's static event list, keyed by database, instance and
                        // absolute chunk name.
                        if (ChunkStatus.ReadOnly == metadata.Status)
                        {
                            OracleConnectionDispenser<OraclePoolManager, OraclePool, OracleConnectionImpl>.
                                m_sChunkUpEvents.CreateEvent(connection.DatabaseName, instanceName, chunk.AbsoluteName);
                        }
                    }
                    else
                    {
                        // incomplete chunk data, impossible to build the topology
                        throw new Exception();
                    }
                }
            }
            catch (Exception)
            {
                // chunk data invalid
                status = false;
            }

            if (ProviderConfig.m_bTraceLevelPrivate)
            {
                Trace.Write(OracleTraceLevel.Private, OracleTraceTag.Sharding | OracleTraceTag.Exit, OracleTraceClassName.ShardRoutingCache, OracleTraceFuncName.BuildTopologyForInstance);
            }

            return status;
        }

        /// <summary>
        /// Finds or creates the chunk for a key. If the key is unmapped, a new Chunk is stored
        /// through Put and returned. If it is mapped to a chunk with the same name, that chunk is
        /// returned. If it is mapped to a differently named chunk, null is returned and callers
        /// skip the entry. For example, a key held by "C1" returns null for "C2", and returns the
        /// existing chunk for "C1". A null key or empty name also gives null.
        /// </summary>
        private Chunk Update(RoutingKey routingKey, string chunkName)
        {
            if (routingKey == null || string.IsNullOrEmpty(chunkName))
            {
                return null;
            }
            Chunk chunkToAdd = new Chunk(chunkName);
            Chunk currentChunk = this.Get(routingKey);
            if (currentChunk != null && !currentChunk.Name.Equals(chunkName))
            {
                return null;
            }
            else if (currentChunk == null)
            {
                this.Put(routingKey, chunkToAdd);
                return chunkToAdd;
            }
            else
            {
                return currentChunk;
            }
        }

        /// <summary>
        /// Finds a routing key for a chunk by its plain Name. With an instance, it reads that
        /// instance's set directly, and a missing entry raises KeyNotFoundException, which is
        /// turned into null. With a null instance, it unions the sets of all instances. An empty
        /// set also gives null. Otherwise the first key in enumeration order is returned.
        /// </summary>
        private RoutingKey GetRoutingKeysForVersionedChunk(string instanceName, string chunkName)
        {
            try
            {
                Tuple<string, string> instanceAndChunk = new Tuple<string, string>(instanceName, chunkName);
                HashSet<RoutingKey> routingKeys = null;
                if (instanceName == null)
                {
                    routingKeys = new HashSet<RoutingKey>();
                    foreach (KeyValuePair<Tuple<string, string>, HashSet<RoutingKey>> entry in instsAndChunkNamesToKeys)
                    {
                        if (entry.Key.Item2.Equals(chunkName))
                        {
                            routingKeys.UnionWith(entry.Value);
                        }
                    }
                }
                else
                {
                    routingKeys = instsAndChunkNamesToKeys[instanceAndChunk];
                }
                {
                    RoutingKey matchingRoutingKey = null;
                    HashSet<RoutingKey>.Enumerator routingKeysForVersionedChunks = routingKeys.GetEnumerator();
                    if (routingKeysForVersionedChunks.MoveNext())
                    {
                        matchingRoutingKey = routingKeysForVersionedChunks.Current;
                    }
                    return matchingRoutingKey;
                }
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Registers a key in all three key structures. Dictionary.Add throws ArgumentException if
        /// the key is already mapped, so callers either check through Update first or, as
        /// OnDropChunkValues does, call Remove before putting keys back.
        /// </summary>
        private void Put(RoutingKey routingKey, Chunk chunk)
        {
            shardingRangeMap.Put(routingKey, chunk);
            keysToChunks.Add(routingKey, chunk);
            HashSet<RoutingKey> routingKeys = null;
            try
            {
                routingKeys = chunksToKeys[chunk];
            }
            catch (KeyNotFoundException)
            {
                routingKeys = new HashSet<RoutingKey>();
                chunksToKeys[chunk] = routingKeys;
            }
            routingKeys.Add(routingKey);
        }

        /// <summary>
        /// Records the instance on both per-instance maps: the routing key under (instance, Name)
        /// and the chunk under (instance, AbsoluteName). Missing sets are created on first use, and
        /// HashSet.Add ignores repeats.
        /// </summary>
        private void AddToInstanceRelatedCaches(string instanceName, Chunk chunk, RoutingKey routingKey)
        {
            Tuple<string, string> instanceAndChunk = new Tuple<string, string>(instanceName, chunk.Name);
            HashSet<RoutingKey> routingKeys = null;
            try
            {
                routingKeys = instsAndChunkNamesToKeys[instanceAndChunk];
            }
            catch (KeyNotFoundException)
            {
                routingKeys = new HashSet<RoutingKey>();
                instsAndChunkNamesToKeys[instanceAndChunk] = routingKeys;
            }
            routingKeys.Add(routingKey);

            Tuple<string, string> instanceAndAbsChunk = new Tuple<string, string>(instanceName, chunk.AbsoluteName);
            HashSet<Chunk> absChunks = null;
            try
            {
                absChunks = instsAndChunkAbsNamesToChunks[instanceAndAbsChunk];
            }
            catch (KeyNotFoundException)
            {
                absChunks = new HashSet<Chunk>();
                instsAndChunkAbsNamesToChunks[instanceAndAbsChunk] = absChunks;
            }
            absChunks.Add(chunk);
        }

        private void PutNameToKey(string instanceName, Chunk chunk, RoutingKey routingKey)
        {
            Tuple<string, string> instanceAndChunk = new Tuple<string, string>(instanceName, chunk.Name);
            HashSet<RoutingKey> routingKeys = null;
            try
            {
                routingKeys = instsAndChunkNamesToKeys[instanceAndChunk];
            }
            catch (KeyNotFoundException)
            {
                routingKeys = new HashSet<RoutingKey>();
                instsAndChunkNamesToKeys[instanceAndChunk] = routingKeys;
            }
            routingKeys.Add(routingKey);
        }

        private void PutNameToChunk(string instanceName, Chunk chunk)
        {
            Tuple<string, string> instanceAndChunk = new Tuple<string, string>(instanceName, chunk.AbsoluteName);
            HashSet<Chunk> chunks = null;
            try
            {
                chunks = instsAndChunkAbsNamesToChunks[instanceAndChunk];
            }
            catch (KeyNotFoundException)
            {
                chunks = new HashSet<Chunk>();
                instsAndChunkAbsNamesToChunks[instanceAndChunk] = chunks;
            }
            chunks.Add(chunk);
        }

        private void Replace(RoutingKey routingKey, Chunk oldChunk, Chunk newChunk)
        {
            if (routingKey == null || oldChunk == null || newChunk == null)
            {
                throw new ArgumentNullException();
            }
            shardingRangeMap.Replace(routingKey, oldChunk, newChunk);
        }

        /// <summary>
        /// Translates a missing key into null, which Update treats as "not mapped yet".
        /// </summary>
        private Chunk Get(RoutingKey routingKey)
        {
            try
            {
                return keysToChunks[routingKey];
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Takes the chunk's keys out of the range map and keysToChunks, then drops its reverse
        /// entry. The per-instance maps are not touched here, so callers clear those separately. A
        /// chunk that is already gone, including a null one, is ignored through the caught
        /// exception.
        /// </summary>
        private void Remove(Chunk chunk)
        {
            try
            {
                HashSet<RoutingKey> routingKeys = chunksToKeys[chunk];
                foreach (RoutingKey routingKey in routingKeys)
                {
                    shardingRangeMap.Remove(routingKey, chunk);
                    keysToChunks.Remove(routingKey);
                }
                routingKeys.Clear();
                chunksToKeys.Remove(chunk);
            }
            catch (KeyNotFoundException)
            {
            }
        }

        /// <summary>
        /// Clears both per-instance entries for the pair. Entries that do not exist are ignored by
        /// the two helpers below.
        /// </summary>
        private void RemoveFromInstanceRelatedCaches(string instanceName, Chunk chunk)
        {
            RemoveNameToKey(instanceName, chunk);
            RemoveNameToChunk(instanceName, chunk);
        }

        private void RemoveNameToKey(string instanceName, Chunk chunk)
        {
            try
            {
                Tuple<string, string> instanceAndChunk = new Tuple<string, string>(instanceName, chunk.Name);
                // The set is cleared before its entry is removed, so any code still holding that
                // set object also sees it empty.
                instsAndChunkNamesToKeys[instanceAndChunk].Clear();
                instsAndChunkNamesToKeys.Remove(instanceAndChunk);
            }
            catch (KeyNotFoundException)
            {
            }
        }

        private void RemoveNameToChunk(string instanceName, Chunk chunk)
        {
            try
            {
                Tuple<string, string> instanceAndAbsChunk = new Tuple<string, string>(instanceName, chunk.AbsoluteName);
                instsAndChunkAbsNamesToChunks[instanceAndAbsChunk].Clear();
                instsAndChunkAbsNamesToChunks.Remove(instanceAndAbsChunk);
            }
            catch (KeyNotFoundException)
            {
            }
        }

        private void Cleanup()
        {
        }

        // Construct RoutingKey from Metadata
        private RoutingKey MakeRoutingKey(Chunk.Metadata chunkInfo)
        {
            // Builds the super-sharding part first and then the sharding part, both from the types
            // in the loaded metadata. The third DecodeKeys argument is true for group columns and
            // false for shard columns. The fourth is true for the high bound and false for the low
            // bound.
            List<OracleShardingKeyImpl> keysLow = null;
            List<OracleShardingKeyImpl> keysHigh = null;
            ShardingType superShardingType = shardingMetadata.SuperShardingType;
            SuperShardingKeys superShardingKeys = null;
            // No super-sharding leaves the super part null. LIST uses only the high group key.
            // RANGE uses the first element of each bound. Any other super type, or a failed
            // decode, returns null, which makes Update return null and BuildTopologyForInstance
            // report failure.
            if (ShardingType.NONE == superShardingType)
            {
                superShardingKeys = null;
            }
            else if (ShardingType.LIST == superShardingType)
            {
                keysHigh = OracleShardingKeyImpl.DecodeKeys(chunkInfo.GroupKeyHigh, shardingMetadata, true, true);
                if (keysHigh == null)
                {
                    return null;
                }
                superShardingKeys = new ListSuperShardingKeys(keysHigh);
            }
            else if (ShardingType.RANGE == superShardingType)
            {
                keysHigh = OracleShardingKeyImpl.DecodeKeys(chunkInfo.GroupKeyHigh, shardingMetadata, true, true);
                keysLow = OracleShardingKeyImpl.DecodeKeys(chunkInfo.GroupKeyLow, shardingMetadata, true, false);
                if (keysHigh == null || keysLow == null)
                {
                    return null;
                }
                superShardingKeys = new RangeSuperShardingKeys(keysHigh[0], keysLow[0]);
            }
            else
            {
                return null;
            }

            ShardingKeys shardKeys = null;
            ShardingType shardingType = shardingMetadata.ShardingType;
            // LIST keys come from ShardKeyHigh only. RANGE and HASH each take the first decoded
            // element of both bounds, passed as (high, low). Any other type, including NONE when
            // metadata failed to load, gives null.
            if (shardingType == ShardingType.LIST)
            {
                keysHigh = OracleShardingKeyImpl.DecodeKeys(chunkInfo.ShardKeyHigh, shardingMetadata, false, true);
                if (keysHigh == null)
                {
                    return null;
                }
                shardKeys = new ListShardingKeys(keysHigh);
            }
            else if (shardingType == ShardingType.RANGE)
            {
                keysHigh = OracleShardingKeyImpl.DecodeKeys(chunkInfo.ShardKeyHigh, shardingMetadata, false, true);
                keysLow = OracleShardingKeyImpl.DecodeKeys(chunkInfo.ShardKeyLow, shardingMetadata, false, false);
                if (keysHigh == null || keysLow == null)
                {
                    return null;
                }
                shardKeys = new RangeShardingKeys(keysHigh[0], keysLow[0]);
            }
            else if (shardingType == ShardingType.HASH)
            {
                keysHigh = OracleShardingKeyImpl.DecodeKeys(chunkInfo.ShardKeyHigh, shardingMetadata, false, true);
                keysLow = OracleShardingKeyImpl.DecodeKeys(chunkInfo.ShardKeyLow, shardingMetadata, false, false);
                if (keysHigh == null || keysLow == null)
                {
                    return null;
                }
                shardKeys = new HashRangeShardingKeys(keysHigh[0], keysLow[0]);
            }
            else
            {
                return null;
            }

            return new RoutingKey(shardKeys, superShardingKeys);
        }

        /// <summary>
        /// Decodes the key strings carried by chunk events. Each string is either MAXVALUE or
        /// MINVALUE, matched ignoring case, which becomes an empty byte array, or Base64 text,
        /// which is decoded to bytes. The key returned never has a super-sharding part. HASH and
        /// any other type give null.
        /// </summary>
        private RoutingKey DecodeUserShardingKeys(string[] sKeys)
        {
            SuperShardingKeys superKeys = null;
            ShardingType shardingType = shardingMetadata.ShardingType;

            List<byte[]> keyBytes = new List<byte[]>();
            foreach (string key in sKeys)
            {
                if (key.Equals("MAXVALUE", StringComparison.InvariantCultureIgnoreCase) || key.Equals("MINVALUE", StringComparison.InvariantCultureIgnoreCase))
                {
                    keyBytes.Add(new byte[0]);
                }
                else
                {
                    keyBytes.Add(Convert.FromBase64String(key));
                }
            }

            ShardingKeys shardKeys = null;
            // LIST turns every value into one list key. For RANGE, a single value becomes a
            // one-element list key, as used for split points, and two values become a range with
            // the first as the low bound and the second as the high bound. For example, a Base64
            // value followed by MAXVALUE gives a range whose high bound comes from an empty byte
            // array. Any other count gives null.
            if (ShardingType.LIST == shardingType)
            {
                List<OracleShardingKeyImpl> decodedKeys = OracleShardingKeyImpl.DecodeKeys(keyBytes, shardingMetadata, false, false);
                if (decodedKeys == null)
                {
                    return null;
                }
                shardKeys = new ListShardingKeys(decodedKeys);
            }
            else if (ShardingType.RANGE == shardingType)
            {
                switch (keyBytes.Count)
                {
                    case 1:
                        List<OracleShardingKeyImpl> decodedKeys = OracleShardingKeyImpl.DecodeKeys(keyBytes, shardingMetadata, false, false);
                        if (decodedKeys == null)
                        {
                            return null;
                        }
                        shardKeys = new ListShardingKeys(decodedKeys);
                        break;
                    case 2:
                        List<OracleShardingKeyImpl> lowKeys = OracleShardingKeyImpl.DecodeKeys(keyBytes.GetRange(0, 1), shardingMetadata, false, false);
                        List<OracleShardingKeyImpl> highKeys = OracleShardingKeyImpl.DecodeKeys(keyBytes.GetRange(1, 1), shardingMetadata, false, true);

                        if (lowKeys == null || highKeys == null || lowKeys.Count == 0 || highKeys.Count == 0)
                        {
                            return null;
                        }
                        shardKeys = new RangeShardingKeys(highKeys[0], lowKeys[0]);
                        break;
                    default:
                        return null;
                }
            }
            else
            {
                return null;
            }

            return new RoutingKey(shardKeys, superKeys);
        }

        private List<Chunk.Metadata> FetchInstanceChunksMetadata(OracleConnection conn, string serviceName)
        {
            List<Chunk.Metadata> chunkLocations = new List<Chunk.Metadata>();
            string commandText = "";
            if (int.Parse(conn.ServerVersion.Split('.')[0]) < 19)
            {
                commandText = "SELECT CHUNK_NAME, SHARD_KEY_LOW, SHARD_KEY_HIGH, GROUP_KEY_LOW, \n" +
                     "                      GROUP_KEY_HIGH, PRIORITY, CHUNK_ID, SHARD_NAME, CHUNK_UNIQUE_ID, STATE  \n" +
                     "                      FROM LOCAL_CHUNKS \n" +
                     "                      WHERE SHARD_KEY_LOW is not NULL AND SHARD_KEY_HIGH IS NOT NULL AND CHUNK_NAME is not NULL";
            }
            else
            {
                commandText = "SELECT CHUNK_NAME, SHARD_KEY_LOW, SHARD_KEY_HIGH, GROUP_KEY_LOW , GROUP_KEY_HIGH, PRIORITY, CHUNK_ID, SHARD_NAME, CHUNK_UNIQUE_ID, STATE " +
                     "FROM LOCAL_CHUNKS WHERE TABFAM_ID=(SELECT TABFAM_ID FROM  LOCAL_TABLE_FAMILY_SERVICES WHERE SERVICE_NAME=:1) " +
                     "AND SHARD_KEY_LOW is not NULL AND SHARD_KEY_HIGH IS NOT NULL AND CHUNK_NAME is not NULL";
            }

            OracleCommand cmd = null;
            OracleDataReader reader = null;
            try
            {
                cmd = new OracleCommand(commandText, conn);
                cmd.Parameters.Add("prmServiceName", OracleDbType.Varchar2, serviceName, System.Data.ParameterDirection.Input);
                // The key bounds are read as BLOBs, and this setting prefetches up to 2048 bytes
                // of each LOB value together with its row.
                cmd.InitialLOBFetchSize = 2048;
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    Chunk.Metadata location = new Chunk.Metadata();
                    // Null columns become null, or 0 for numbers. Status is the column's integer
                    // cast to ChunkStatus. Rows read before an error stay in the returned list,
                    // because both catch blocks swallow the exception.
                    location.ChunkName = reader.IsDBNull(0) ? null : reader.GetString(0);
                    location.ShardKeyLow = reader.IsDBNull(1) ? null : reader.GetOracleBlob(1);
                    location.ShardKeyHigh = reader.IsDBNull(2) ? null : reader.GetOracleBlob(2);
                    location.GroupKeyLow = reader.IsDBNull(3) ? null : reader.GetOracleBlob(3);
                    location.GroupKeyHigh = reader.IsDBNull(4) ? null : reader.GetOracleBlob(4);
                    location.Priority = reader.IsDBNull(5) ? 0 : reader.GetInt32(5);
                    location.ChunkId = reader.IsDBNull(6) ? 0 : reader.GetInt32(6);
                    location.ShardName = reader.IsDBNull(7) ? null : reader.GetString(7);
                    location.ChunkUniqueId = reader.IsDBNull(8) ? 0 : reader.GetInt32(8);
                    location.Status = (ChunkStatus)(reader.IsDBNull(9) ? 0 : reader.GetInt32(9));
                    chunkLocations.Add(location);
                }
            }
            catch (System.InvalidOperationException)
            {
                // No results
            }
            catch (System.Exception)
            {
                // Metadata is invalid, table might not exist							
            }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                    reader = null;
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                    cmd = null;
                }
            }
            return chunkLocations;
        }

        /// <summary>
        /// Loads the sharding types from the first LOCAL_CHUNK_TYPES row, then the key column
        /// layout, and replaces shardingMetadata only after both reads succeed. If there is no row
        /// or an error occurs, the old metadata is kept, so a NONE type is queried again on the
        /// next call. The major-version choice of query matches FetchInstanceChunksMetadata.
        /// </summary>
        private void FetchShardingMetadata(OracleConnection conn, string serviceName)
        {
            // return if shardingMetadata has been intialized properly already
            if (shardingMetadata != null && shardingMetadata.ShardingType != ShardingType.NONE)
            {
                return;
            }

            string chunkTypeText = "";
            string chunkColumnsText = "";

            if (int.Parse(conn.ServerVersion.Split('.')[0]) < 19)
            {
                chunkTypeText = "SELECT GROUP_TYPE, SHARD_TYPE \n" +
                                "                                FROM LOCAL_CHUNK_TYPES";
                chunkColumnsText = "SELECT SHARD_LEVEL, COL_IDX_IN_KEY, EFF_TYPE , CHARACTER_SET \n" +
                                   "                                    FROM LOCAL_CHUNK_COLUMNS";
            }
            else
            {
                chunkTypeText = "SELECT GROUP_TYPE, SHARD_TYPE " +
                                "FROM LOCAL_CHUNK_TYPES " +
                                " WHERE TABFAM_ID=(SELECT TABFAM_ID FROM LOCAL_TABLE_FAMILY_SERVICES WHERE SERVICE_NAME=:1)";

                chunkColumnsText = "SELECT SHARD_LEVEL, COL_IDX_IN_KEY, EFF_TYPE, CHARACTER_SET FROM LOCAL_CHUNK_COLUMNS " +
                    "WHERE TABFAM_ID=(SELECT TABFAM_ID FROM LOCAL_TABLE_FAMILY_SERVICES WHERE SERVICE_NAME=:1)";
            }

            OracleCommand cmd = null;
            OracleDataReader reader = null;
            OracleCommand cmd2 = null;
            OracleDataReader reader2 = null;
            try
            {
                cmd = new OracleCommand(chunkTypeText, conn);
                cmd.Parameters.Add("prmServiceName", OracleDbType.Varchar2, serviceName, System.Data.ParameterDirection.Input);
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    // GROUP_TYPE gives the super-sharding type and SHARD_TYPE the sharding type.
                    // Both are parsed into ShardingType ignoring case, and null or unknown text
                    // becomes NONE.
                    string superShardingTypeString = reader.IsDBNull(0) ? "NONE" : reader.GetString(0);
                    ShardingType superShardingType = ShardingType.NONE;
                    if (!Enum.TryParse(superShardingTypeString, true, out superShardingType))
                    {
                        superShardingType = ShardingType.NONE;
                    }
                    string shardingTypeString = reader.IsDBNull(1) ? "NONE" : reader.GetString(1);
                    ShardingType shardingType = ShardingType.NONE;
                    if (!Enum.TryParse(shardingTypeString, true, out shardingType))
                    {
                        shardingType = ShardingType.NONE;
                    }

                    List<SubKeyMetadata> shardKeys = new List<SubKeyMetadata>();
                    List<SubKeyMetadata> superKeys = new List<SubKeyMetadata>();
                    cmd2 = new OracleCommand(chunkColumnsText, conn);
                    cmd2.Parameters.Add("prmServiceName", OracleDbType.Varchar2, serviceName, System.Data.ParameterDirection.Input);
                    reader2 = cmd2.ExecuteReader();
                    while (reader2.Read())
                    {
                        // The first three columns are read without a null check, so a null there
                        // throws, the catch swallows it, and the metadata is not replaced. A null
                        // character set becomes 0.
                        int shardingLevel = reader2.GetInt32(0);
                        int colIdxInKey = reader2.GetInt32(1);
                        int externalType = reader2.GetInt32(2);
                        int encodingCharSet = reader2.IsDBNull(3) ? 0 : reader2.GetInt32(3);
                        SubKeyMetadata subkey = new SubKeyMetadata(colIdxInKey, OracleShardingKeyImpl.getExternalType(externalType), encodingCharSet);

                        // The level decides whether a column belongs to the super-sharding key or
                        // the sharding key. Rows at any other level are read but dropped.
                        if (shardingLevel == ShardingMetadata.SUPER_SHARDING_KEY_LEVEL)
                        {
                            superKeys.Add(subkey);
                            continue;
                        }
                        else if (shardingLevel == ShardingMetadata.SHARDING_KEY_LEVEL)
                        {
                            shardKeys.Add(subkey);
                            continue;
                        }
                    }

                    // Both lists are sorted with SubKeyMetadata's own comparison before the new
                    // metadata is built, so the column order does not depend on the order the rows
                    // arrive in.
                    shardKeys.Sort();
                    superKeys.Sort();
                    shardingMetadata = new ShardingMetadata(shardingType, superShardingType, shardKeys, superKeys);
                }
            }
            catch (System.InvalidOperationException)
            {
                // No results								
            }
            catch (System.Exception)
            {
                // Metadata is invalid, table might not exist
            }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                    reader = null;
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                    cmd = null;
                }
                if (reader2 != null)
                {
                    reader2.Dispose();
                    reader2 = null;
                }
                if (cmd2 != null)
                {
                    cmd2.Dispose();
                    cmd2 = null;
                }
            }
        }
    }
}
