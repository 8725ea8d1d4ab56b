/*
 * Outcomes of a receive session, each with display text in AltString.
 */
using Utilities;

namespace P3Tools2.Protocols
{
    public enum RxCompleteStatus
    {
        [AltString("Complete")]
        OK,
        [AltString("Failed - Unexpected Packet")]
        UnexpectedPacket,
        [AltString("Failed - Retransmissions exceeded")]
        RetransExceeded
    }
}
