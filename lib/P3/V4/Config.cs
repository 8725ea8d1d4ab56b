using P3.Pkts;

namespace P3.V4
{
    /// <summary>
    /// A unit's settings, as one Config packet.
    /// </summary>
    public class Config : Pkt
    {
        public Config(Pkt pkt)
            : base(pkt.Bytes)
        {
        }
    }
}
