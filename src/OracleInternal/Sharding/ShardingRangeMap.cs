/*
 * Routes sharding keys to chunks through four range maps, picked by whether the routing key is
 * hash-based and whether super sharding keys are present. Hash-based ranges are bounded by the low
 * and high keys' ShardKeyOraHash values; other ranges are bounded by the key values themselves.
 * Put, Replace and Remove pick a map from the RoutingKey's types. The key-pair Get hashes through
 * the shared ShardRoutingCache only when a hash map is consulted, and it merges hash and value
 * results when both kinds are populated. Clear empties every map.
 */
using System;
using System.Collections.Generic;

namespace OracleInternal.Sharding
{
  // this class encapsulates a tree map of key ranges
  // the key ranges are mapped to their corresponding chunks
  // in the absence of super key, hash and consistent hash based key ranges are
  // stored in defaultHashRangeMap.
  // in the presence of super key, hash and consistent hash based key ranges are
  // stored in hashRangeMap. super key based range map is stored in rangeMap
  class ShardingRangeMap
  {
    /// <summary>
    /// Supplies the ShardKeyOraHash of a single lookup key in Get, because hash range maps are
    /// keyed by that long value rather than by the key.
    /// </summary>
    ShardRoutingCache m_shardRoutingCache;

    /// <summary>
    /// Outer map keyed by super sharding key ranges, whose values are inner hash range maps; Put
    /// creates an inner map on first use for a super key range.
    /// </summary>
    RangeMap<OracleShardingKeyImpl, RangeMap<long, Chunk>> hashRangeMap = new RangeMap<OracleShardingKeyImpl, RangeMap<long, Chunk>>();

    RangeMap<long, Chunk> defaultHashRangeMap = new RangeMap<long, Chunk>();

    /// <summary>
    /// Like hashRangeMap, but its inner maps are ordered by sharding key values instead of hashes.
    /// </summary>
    RangeMap<OracleShardingKeyImpl, RangeMap<OracleShardingKeyImpl, Chunk>> rangeMap = new RangeMap<OracleShardingKeyImpl, RangeMap<OracleShardingKeyImpl, Chunk>>();

    /// <summary>
    /// Filled by Put for non-hash routing keys that come without a super key.
    /// </summary>
    RangeMap<OracleShardingKeyImpl, Chunk> defaultRangeMap = new RangeMap<OracleShardingKeyImpl, Chunk>();

    internal ShardingRangeMap(ShardRoutingCache shardRoutingCache)
    {
      m_shardRoutingCache = shardRoutingCache;
    }

    // method to add a new key range and the corresponding chunk
    internal void Put(RoutingKey routingKey, Chunk chunk)
    {
      // A hash routing key gives one low/high pair whose hashes bound the range; other routing
      // keys may hold several ranges in Keys.
      if(routingKey.ShardingKeys is HashRangeShardingKeys)
      {
        HashRangeShardingKeys hashKeys = routingKey.ShardingKeys as HashRangeShardingKeys;

        if(routingKey.SuperShardingKeys == null)
        {
          defaultHashRangeMap.Put(hashKeys.KeyLow.ShardKeyOraHash, hashKeys.KeyHigh.ShardKeyOraHash, chunk);
        
          return;
        }

        // The same hash range and chunk is added under every super key range the routing key
        // holds.
        foreach(Tuple<OracleShardingKeyImpl, OracleShardingKeyImpl> entry in routingKey.SuperShardingKeys.Keys)
        {
          // Only the first inner map returned is extended; when none is returned, a new inner map
          // holding just this range is registered under the super key range.
          List<RangeMap<long, Chunk>> ranges = hashRangeMap.Get(entry.Item1, entry.Item2);

          if(ranges == null || ranges.Count == 0)
          {
            RangeMap<long, Chunk> range = new RangeMap<long, Chunk>();

            range.Put(hashKeys.KeyLow.ShardKeyOraHash, hashKeys.KeyHigh.ShardKeyOraHash, chunk);

            hashRangeMap.Put(entry.Item1, entry.Item2, range);
          }
          else
          {
            ranges[0].Put(hashKeys.KeyLow.ShardKeyOraHash, hashKeys.KeyHigh.ShardKeyOraHash, chunk);
          }
        }
      }
      else
      {
        if (routingKey.SuperShardingKeys == null)
        {
          // Every sharding key range in the routing key maps to the same chunk.
          foreach (Tuple<OracleShardingKeyImpl, OracleShardingKeyImpl> entry in routingKey.ShardingKeys.Keys)
          {
            defaultRangeMap.Put(entry.Item1, entry.Item2, chunk);
          }
        }
        else
        {
          throw new NotImplementedException();
        }
      }
    }

    // method to lookup for a key and retrieve its corresponding chunks
    internal List<Chunk> Get(OracleShardingKeyImpl superShardingKey, OracleShardingKeyImpl shardingKey)
    {
      if (OracleInternal.Common.ProviderConfig.m_bTraceLevelPrivate)
      {
        OracleInternal.Common.Trace.Write(OracleInternal.Common.OracleTraceLevel.Private, OracleInternal.Common.OracleTraceTag.Entry | OracleInternal.Common.OracleTraceTag.Sharding, OracleInternal.Common.OracleTraceClassName.ShardingRangeMap, OracleInternal.Common.OracleTraceFuncName.Get);
      }

      // Stays 0 on paths that never hash, such as a lookup in value ranges only.
      long shardKeyOraHash = 0;
      List<Chunk> ret;
      try
      {
        // The maps consulted depend on which ones are populated, so hashing is skipped when no
        // hash map could match.
        if (superShardingKey == null)
        {
          // Example: with only hash ranges loaded, defaultRangeMap.Count is 0, so the key is
          // hashed and looked up in defaultHashRangeMap alone; with both maps empty this branch
          // still runs.
          if (defaultRangeMap.Count == 0)
          {
            shardKeyOraHash = m_shardRoutingCache.GetShardKeyOraHash(shardingKey);
            ret = defaultHashRangeMap.Get(shardKeyOraHash);
          }
          else if (defaultHashRangeMap.Count == 0)
          {
            ret = defaultRangeMap.Get(shardingKey);
          }
          else
          {
            // Both kinds of ranges exist, so the key is looked up in each and the results are
            // concatenated, hash chunks first, without removing duplicates.
            shardKeyOraHash = m_shardRoutingCache.GetShardKeyOraHash(shardingKey);
            
            List<Chunk> hashlist = defaultHashRangeMap.Get(shardKeyOraHash);
            List<Chunk> rangelist = defaultRangeMap.Get(shardingKey);

            List<Chunk> list = new List<Chunk>();

            list.AddRange(hashlist);
            list.AddRange(rangelist);

            ret = list;
          }
        }
        else
        {
          List<RangeMap<long, Chunk>> hashlist = null;
          List<RangeMap<OracleShardingKeyImpl, Chunk>> rangelist = null;

          // On the single-map super key paths, a super key with no inner map yields null rather
          // than an empty list.
          if (rangeMap.Count == 0)
          {
            hashlist = hashRangeMap.Get(superShardingKey);

            if (hashlist == null || hashlist.Count == 0)
            {
              ret = null;
            }
            else
            {
              shardKeyOraHash = m_shardRoutingCache.GetShardKeyOraHash(shardingKey);

              ret = hashlist[0].Get(shardKeyOraHash);
            }
          }
          else if (hashRangeMap.Count == 0)
          {
            rangelist = rangeMap.Get(superShardingKey);

            if (rangelist == null || rangelist.Count == 0)
            {
              ret = null;
            }
            else
            {
              ret = rangelist[0].Get(shardingKey);
            }
          }
          else
          {
            // With both super key maps populated, a missing inner map counts as no chunks, so the
            // other map's result is still returned.
            List<Chunk> hashLookupResult = null;
            List<Chunk> rangeMapLookupResult = null;

            hashlist = hashRangeMap.Get(superShardingKey);

            if(hashlist == null || hashlist.Count == 0)
            {
              hashLookupResult = new List<Chunk>();
            }
            else
            {
              shardKeyOraHash = m_shardRoutingCache.GetShardKeyOraHash(shardingKey);

              hashLookupResult = hashlist[0].Get(shardKeyOraHash);
            }

            rangelist = rangeMap.Get(superShardingKey);

            if (rangelist == null || rangelist.Count == 0)
            {
              rangeMapLookupResult = new List<Chunk>();
            }
            else
            {
              rangeMapLookupResult = rangelist[0].Get(shardingKey);
            }

            List <Chunk> list = new List<Chunk>();

            list.AddRange(hashLookupResult);
            list.AddRange(rangeMapLookupResult);

            ret = list;
          }
        }
      }
      finally
      {
        // Logging sits in finally, so the key pair is written out even when a lookup throws.
        if (OracleInternal.Common.ProviderConfig.m_bTraceLevelPrivate)
        {
          OracleInternal.Common.Trace.Write(OracleInternal.Common.OracleTraceLevel.Private, OracleInternal.Common.OracleTraceTag.Sharding, OracleInternal.Common.OracleTraceClassName.ShardingRangeMap, OracleInternal.Common.OracleTraceFuncName.Get,
            string.Format("Super Sharding Key = {0}, Sharding Key = {1}", (superShardingKey == null ? "<none>" : superShardingKey.ToString()), shardingKey.ToString()));
        }

        if (OracleInternal.Common.ProviderConfig.m_bTraceLevelPrivate)
        {
          OracleInternal.Common.Trace.Write(OracleInternal.Common.OracleTraceLevel.Private, OracleInternal.Common.OracleTraceTag.Exit | OracleInternal.Common.OracleTraceTag.Sharding, OracleInternal.Common.OracleTraceClassName.ShardingRangeMap, OracleInternal.Common.OracleTraceFuncName.Get);
        }
      }
      // May be null on the super key paths when no inner map matched.
      return ret;
    }

    /// <summary>
    /// Looks up by a whole range rather than by one key: for a hash routing key without a super
    /// key, it asks the default hash map with the low and high keys' hashes as bounds.
    /// </summary>
    internal List<Chunk> Get(RoutingKey routingKey)
    {
      if(routingKey.ShardingKeys is HashRangeShardingKeys)
      {
        HashRangeShardingKeys hashKeys = routingKey.ShardingKeys as HashRangeShardingKeys;

        if(routingKey.SuperShardingKeys == null)
        {
          return defaultHashRangeMap.Get(hashKeys.KeyLow.ShardKeyOraHash, hashKeys.KeyHigh.ShardKeyOraHash);
        }
        else
        {
          throw new NotImplementedException();
        }
      }
      else
      {
        if (routingKey.SuperShardingKeys == null)
        {
          throw new NotImplementedException();
        }
        else
        {
          throw new NotImplementedException();
        }
      }
    }

    // method to modify an existing key range
    internal void Replace(RoutingKey routingKey, Chunk oldChunk, Chunk newChunk)
    {
      if (routingKey.ShardingKeys is HashRangeShardingKeys)
      {
        HashRangeShardingKeys hashKeys = routingKey.ShardingKeys as HashRangeShardingKeys;

        if (routingKey.SuperShardingKeys == null)
        {
          // Swaps oldChunk for newChunk on the range bounded by the two keys' hashes.
          defaultHashRangeMap.Replace(hashKeys.KeyLow.ShardKeyOraHash, hashKeys.KeyHigh.ShardKeyOraHash, oldChunk, newChunk);
        }
        else
        {
          throw new NotImplementedException();
        }
      }
      else
      {
        if (routingKey.SuperShardingKeys == null)
        {
          throw new NotImplementedException();
        }
        else
        {
          throw new NotImplementedException();
        }
      }
    }

    // method to remove a key range from the map
    internal void Remove(RoutingKey routingKey, Chunk chunk)
    {
      if (routingKey.ShardingKeys is HashRangeShardingKeys)
      {
        HashRangeShardingKeys hashKeys = routingKey.ShardingKeys as HashRangeShardingKeys;

        if (routingKey.SuperShardingKeys == null)
        {
          defaultHashRangeMap.Remove(hashKeys.KeyLow.ShardKeyOraHash, hashKeys.KeyHigh.ShardKeyOraHash, chunk);
        }
        else
        {
          // Removes the range from each inner hash map found for the routing key's super key
          // ranges, skipping ranges with no inner map; an inner map stays registered even if it
          // becomes empty.
          foreach (Tuple<OracleShardingKeyImpl, OracleShardingKeyImpl> entry in routingKey.SuperShardingKeys.Keys)
          {
            List<RangeMap<long, Chunk>> ranges = hashRangeMap.Get(entry.Item1, entry.Item2);

            if (ranges != null && 0 < ranges.Count)
            {
              ranges[0].Remove(hashKeys.KeyLow.ShardKeyOraHash, hashKeys.KeyHigh.ShardKeyOraHash, chunk);
            }
          }
        }
      }
      else
      {
        if (routingKey.SuperShardingKeys == null)
        {
          // Mirrors Put by removing each sharding key range paired with the chunk.
          foreach(Tuple<OracleShardingKeyImpl, OracleShardingKeyImpl> entry in routingKey.ShardingKeys.Keys)
          {
            defaultRangeMap.Remove(entry.Item1, entry.Item2, chunk);
          }
        }
        else
        {
          throw new NotImplementedException();
        }
      }
    }

    /// <summary>
    /// Empties all four maps while keeping m_shardRoutingCache, so the same instance can be
    /// refilled through Put.
    /// </summary>
    internal void Clear()
    {
      hashRangeMap.Clear();
      defaultHashRangeMap.Clear();

      rangeMap.Clear();
      defaultRangeMap.Clear();
    }
  }
}
