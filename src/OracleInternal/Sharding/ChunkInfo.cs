/*
 * Holds plain data records for a chunk and the instances that serve it. Each instance record pairs
 * an instance name with a chunk name, that chunk's status and a priority. A chunk record carries
 * its name and a list of such instance records.
 */
using System.Collections.Generic;

using OracleInternal.Common;

namespace OracleInternal.Sharding
{
  class InstanceInfo
  {
    internal InstanceInfo(string instanceName, string chunkName, OracleInternal.Sharding.ChunkStatus chunkStatus, int chunkPriority)
    {
      InstanceName = instanceName;
      ChunkName = chunkName;
      Status = chunkStatus;

      Priority = chunkPriority;
    }

    internal string InstanceName { get; set; }
    internal string ChunkName { get; set; }

    internal OracleInternal.Sharding.ChunkStatus Status { get; set; }

    internal int Priority { get; set; }
  }

  class ChunkInfo
  {
    internal ChunkInfo(string chunkName, List<InstanceInfo> priorityInstances)
    {
      ChunkName = chunkName;
      PriorityInstances = priorityInstances;
    }

    internal List<InstanceInfo> PriorityInstances { get; set; }

    internal string ChunkName { get; set; }
  }
}
