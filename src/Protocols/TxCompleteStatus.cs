/*
 * Completion outcomes with the same values and display texts as RxCompleteStatus.
 */
using Utilities;

namespace P3Tools2.Protocols
{
    public enum TxCompleteStatus
    {
        [AltString("Complete")]
        OK,
        [AltString("Failed - Unexpected Packet")]
        UnexpectedPacket,
        [AltString("Failed - Retransmissions exceeded")]
        RetransExceeded
    }
}
