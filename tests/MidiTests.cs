using System;
using System.Collections.Generic;
using System.Linq;
using MidiUtilities.Classes;
using P3.Pkts;
using Sanford.Multimedia.Midi;
using Xunit;

namespace P3Tools2.Tests
{
    public class MidiTests
    {
        [Fact]
        public void SplitBytesIntoPktsFindsEachPacketBetweenJunk()
        {
            byte[] stream = new byte[] { 0x01, 0xF7 }.Concat(new Pkt(PacketType.Ack).Bytes).Concat(new byte[] { 0x55 })
                .Concat(new Pkt(PacketType.Bar).Bytes).Concat(new Pkt(PacketType.WriteAck).Bytes).Concat(new byte[] { 0xF0, 0x01 }).ToArray();

            List<Pkt> pkts = SysExUtils.SplitBytesIntoPkts(stream);

            Assert.Equal(new[] { PacketType.Ack, PacketType.Bar, PacketType.WriteAck }, pkts.Select(p => p.PacketType).ToArray());
            Assert.All(pkts, p => Assert.Equal(ValidationState.OK, p.ValidationState));
        }

        private class RetransOnceManager : MidiManager
        {
            public List<Tuple<byte[], bool>> Rxed = new List<Tuple<byte[], bool>>();

            public RetransOnceManager()
                : base(Helpers.StandIn)
            {
            }

            protected override void ActionSysExMessageReceived(SysExMessage msg)
            {
                Rxed.Add(Tuple.Create(msg.GetBytes(), IsRetransmission));
                TxSysEx(new SysExMessage(new Pkt(Rxed.Count == 1 ? PacketType.Retrans : PacketType.Ack).Bytes));
            }
        }

        [Fact]
        public void ARetransReplyGetsTheSamePacketAgainThenTheRestOfTheDump()
        {
            Helpers.UseWinFormsContext();
            Helpers.SetDeviceDump(Enumerable.Range(0, 3).Select(n =>
            {
                Pkt bar = new Pkt(PacketType.Bar);
                bar.Bytes[9] = (byte)n;
                return bar;
            }));
            RetransOnceManager manager = new RetransOnceManager();

            manager.OpenDevice();
            Helpers.PumpUntil(() => manager.Rxed.Count >= 4);
            Helpers.PumpUntil(() => false, 300);
            manager.CloseDevice();

            Assert.Equal(new[] { 0, 0, 1, 2 }, manager.Rxed.Select(r => (int)r.Item1[9]));
            Assert.Equal(new[] { false, true, false, false }, manager.Rxed.Select(r => r.Item2));
        }
    }
}
