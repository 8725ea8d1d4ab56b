using P3.Pkts;

namespace P3.V4
{
    /// <summary>
    /// One bar of a pattern; its address bytes name the pattern slot (Bytes[8]) and the bar
    /// number (Bytes[9]).
    /// </summary>
    public class Bar : Pkt
    {
        public Bar()
            : base(PacketType.Bar)
        {
        }

        public Bar(Pkt pkt)
            : base(pkt.Bytes)
        {
        }
    }
}
