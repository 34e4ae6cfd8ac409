/*
 * TNS packet kind codes with explicit values; no member has 8, 10 or 15 to 18, so casting such a
 * number gives an unnamed value.
 */
namespace OracleInternal.Network
{
    internal enum TNSPacketType
    {
        CONNECT     = 1,
        ACCEPT      = 2,
        ACK         = 3,
        REFUSE      = 4,
        REDIRECT    = 5,
        DATA        = 6,
        NULL        = 7,
        ABORT       = 9,
        RESEND      = 11,
        MARKER      = 12,
        ATTN        = 13,
        CTRL        = 14,
        HIGHEST     = 19
    }
}
