using System.Linq;
using P3.Pkts;
using Utilities;
using Xunit;

namespace P3Tools2.Tests
{
    public class PktTests
    {
        [Fact]
        public void PacketParsedBackFromItsBytesKeepsTypeAddressAndData()
        {
            Pkt pkt = new Pkt(PacketType.Bar);
            pkt.Bytes[8] = 5;
            pkt.Bytes[9] = 3;
            pkt.Data[0] = 0xFF;
            pkt.Data[146] = 0x81;

            Pkt back = new Pkt(pkt.Bytes);

            Assert.Equal(ValidationState.OK, back.ValidationState);
            Assert.Equal(PacketType.Bar, back.PacketType);
            Assert.Equal(new byte[] { 5, 3 }, back.Bytes.Skip(8).Take(2).ToArray());
            Assert.Equal(pkt.Data, back.Data);
            Assert.True(back.Bytes.Skip(1).Take(back.Bytes.Length - 2).All(b => b < 0x80));
        }
    }
}
