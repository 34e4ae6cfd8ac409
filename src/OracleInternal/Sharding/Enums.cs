/*
 * Sharding method names and a public chunk status; implicit numbering makes NONE and Up the zero
 * defaults.
 */
using System.Runtime.InteropServices;

namespace OracleInternal.Sharding
{
    internal enum ShardingType
    {
        NONE,
        HASH,
        LIST,
        RANGE
    }

    [ComVisible(true)]
    public enum ChunkStatus
    {
        Up,
        ReadOnly,
        Down
    }
}
