/*
 * Checks that SysExUtils.SplitBytesIntoPkts extracts the whole, valid packets from a raw MIDI byte
 * stream and skips everything else.
 */
using System.Collections.Generic;
using System.Linq;
using MidiUtilities.Classes;
using P3.Pkts;
using Xunit;

namespace P3Tools2.Tests
{
    public class MidiTests
    {
        [Fact]
        public void SplitBytesIntoPktsFindsEachPacketBetweenJunk()
        {
            // Junk sits at each point a parser could trip on: a lone F7 before the first packet, a
            // stray byte between packets, and an F0 with no end at the tail.
            byte[] stream = new byte[] { 0x01, 0xF7 }.Concat(new Pkt(PacketType.Ack).Bytes).Concat(new byte[] { 0x55 })
                .Concat(new Pkt(PacketType.Bar).Bytes).Concat(new Pkt(PacketType.WriteAck).Bytes).Concat(new byte[] { 0xF0, 0x01 }).ToArray();

            List<Pkt> pkts = SysExUtils.SplitBytesIntoPkts(stream);

            Assert.Equal(new[] { PacketType.Ack, PacketType.Bar, PacketType.WriteAck }, pkts.Select(p => p.PacketType).ToArray());
            Assert.All(pkts, p => Assert.Equal(ValidationState.OK, p.ValidationState));
        }
    }
}
