/*
 * Checks the packet layer: a Pkt built from a type survives a round trip through its bytes, and
 * validation tells a bad checksum or a short unknown packet (Error) from a right checksum with the
 * wrong size (Nacked). It also checks the AltString and StringAsBytes helpers.
 */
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
            // Every byte between F0 and F7 stays below 0x80, so the data values 0xFF and 0x81 are
            // stored in 7-bit form, yet Data reads them back whole.
            Assert.True(back.Bytes.Skip(1).Take(back.Bytes.Length - 2).All(b => b < 0x80));
        }

        [Fact]
        public void ABadChecksumOrAShortUnknownPacketIsAnError()
        {
            Pkt badChecksum = Helpers.Broken(PacketType.Ack);
            // A short F0 to F7 frame that matches no packet type.
            Pkt shortUnknown = new Pkt(new byte[] { 0xF0, 1, 1, 1, 0x10, 0xF7 });

            Assert.Equal(ValidationState.Error, badChecksum.ValidationState);
            Assert.Equal(ValidationState.Error, shortUnknown.ValidationState);
            Assert.Equal(PacketType.Unknown, shortUnknown.PacketType);
        }

        [Fact]
        public void ARightChecksumWithTheWrongSizeForItsTypeIsNacked()
        {
            Pkt shortBar = Helpers.NackedBar();

            Assert.Equal(ValidationState.Nacked, shortBar.ValidationState);
            Assert.Equal(PacketType.Bar, shortBar.PacketType);
        }

        [Fact]
        public void GetAltStringGivesTheAttributeTextOrTheName()
        {
            // A member with an alternate-text attribute yields that text; one without yields its
            // name.
            Assert.Equal("Failed - Unexpected Packet", AltString.GetAltString(P3Tools2.Protocols.RxCompleteStatus.UnexpectedPacket));
            Assert.Equal("Nacked", AltString.GetAltString(ValidationState.Nacked));
        }

        [Fact]
        public void StringAsBytesReadsOneDumpLine()
        {
            Assert.Equal(new byte[] { 0xF0, 0x00, 0x7F, 0xF7 }, ArrayFuncs.StringAsBytes("F0 00 7f F7"));
        }
    }
}
