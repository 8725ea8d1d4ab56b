/*
 * Runs the device jobs (receive, transmit, SysEx send and receive, firmware receive) from start to
 * finish against DeviceStandIn, either through MainForm menu clicks or directly through the
 * protocol managers. Each test sets the packets the device plays back with Helpers.SetDeviceDump,
 * starts the job, and pumps the WinForms loop with Helpers.PumpUntil until a status text or
 * completion event shows up. It then compares the result with the dump, or with the packets logged
 * in DeviceStandIn.Received. That log is static, so each test counts from a snapshot taken just
 * before the job and never from zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using MidiUtilities.Classes;
using P3.Pkts;
using P3Tools2.Classes;
using P3Tools2.Forms;
using P3Tools2.Protocols;
using Sanford.Multimedia.Midi;
using Utilities;
using Xunit;

namespace P3Tools2.Tests
{
    /// <summary>
    /// The device jobs, run against the device stand-in.
    /// </summary>
    public class DeviceJobTests
    {
        public DeviceJobTests()
        {
            // Every test gets a WinForms context for form and manager events and starts with no
            // dump set, so nothing left over from an earlier test is played back.
            Helpers.UseWinFormsContext();
            Helpers.NoDeviceDump();
        }

        /// <summary>
        /// Runs a receive the way a user would: it selects DeviceStandIn, clicks Receive and waits
        /// up to 60000 ms for the status label to read Complete. The label text is the failure
        /// message, so a timeout shows the state where the job stopped. The caller must dispose the
        /// returned form.
        /// </summary>
        private static MainForm ReceiveThroughMainForm(IEnumerable<Pkt> dump)
        {
            Helpers.SetDeviceDump(dump);
            MainForm form = new MainForm();
            form.deviceSelectorCombo1.SetSelectedDevice(DeviceStandIn.Name);
            form.mnuReceive.PerformClick();
            Assert.True(Helpers.PumpUntil(() => form.lblStatus.Text == "Complete", 60000), form.lblStatus.Text);
            return form;
        }

        [Fact]
        public void ReceiveFillsTheSelectedUnitWithTheDumpedUnit()
        {
            // Bank 3 gets the master and ghost layout and the config a non-zero first byte, so the
            // comparison covers more than an empty unit.
            P3.V4.P3 source = new P3.V4.P3();
            source[3] = ModelTests.BankWithMasterAndTwoGhosts();
            source.Config.Data[0] = 9;

            using (MainForm form = ReceiveThroughMainForm(source.PacketSequence))
            {
                // Equal bytes across the whole packet sequence show that the received unit
                // replaced unit 0, the one selected when the form opens.
                Assert.Equal(Helpers.Bytes(source.PacketSequence), Helpers.Bytes(form.VisualP3Manager[0].PacketSequence));
                // B4: 3 counts the bank's three bars: the two-bar pattern that P1 T1 shares with
                // its ghosts, counted once, plus P3 T1's single bar.
                Assert.Equal("B4: 3", form.bankStatus1.Controls[3].Text);
            }
        }

        [Fact]
        public void ReceiveConvertsAnOlderFormatDumpIntoBanks()
        {
            List<Pkt> dump = new List<Pkt>();
            // Builds an older-format dump: a config, the bank FTS, an empty parts playlist, then
            // pattern packets for tracks 0 to 6 only.
            Pkt config = new Pkt(PacketType.V3Config);
            config.Data[0] = 1;
            config.Data[139] = 2;
            Pkt bankFts = new Pkt(PacketType.BankFTS);
            bankFts.Data[0] = 120;
            dump.Add(config);
            dump.Add(bankFts);
            dump.Add(new Pkt(PacketType.PartsPlaylist));
            // Track 8's pattern packet is missing: it converts as a free track.
            for (int track = 0; track < 7; track++)
            {
                // Every track plays its pattern 0; only track 1's differs from a free pattern.
                Pkt pattern = new Pkt(PacketType.Pattern);
                // Bytes[8], part of the packet address, carries the track number.
                pattern.Bytes[8] = (byte)track;
                for (int j = 0; j < 48; j++)
                {
                    // The first 48 data bytes form three runs of 16: 60, then 127, then 6.
                    pattern.Data[j] = (byte)(j < 16 ? 60 : j < 32 ? 127 : 6);
                }
                pattern.Data[128] = 15;
                pattern.Data[0] = (byte)(track == 0 ? 61 : 60);
                dump.Add(pattern);
            }

            using (MainForm form = ReceiveThroughMainForm(dump))
            {
                P3.V4.Bank bank = form.VisualP3Manager[0][0];
                // The FTS value 120 from the bank packet ends up in the bank's Data[1].
                Assert.Equal(120, bank.Data[1]);
                // Only track 0's pattern differs from a free one, so its single bar is the only
                // one the bank counts.
                Assert.Equal(1, bank.CountOfBars);
                // Track 0's first pattern byte, changed to 61 above, comes back as Data[19] of the
                // first bar, the offset NewBar also uses.
                Assert.Equal(61, bank[0][0].Pattern[0].Data[19]);
            }

            // The dump and the upgraded packets outlive the converter.
            int count = dump.Count;
            // The converter is made and dropped inside Upgrade, so nothing here refers to it while
            // the collection and pending finalizers run. Afterwards the input list must keep its
            // count and the output must still hold packets.
            List<Pkt> upgraded = Upgrade(dump);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.Equal(count, dump.Count);
            Assert.NotEmpty(upgraded);
        }

        /// <summary>
        /// NoInlining keeps the V3ToV4 instance in this method's own frame, so it is unreachable
        /// once this method returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<Pkt> Upgrade(List<Pkt> dump)
        {
            return new V3ToV4(dump).PacketSequence;
        }

        /// <summary>
        /// Loads a file without showing a dialog: it writes the path into the private
        /// openFileDialog1 through reflection, then calls ActionFormLoadFile as if the dialog had
        /// returned that name.
        /// </summary>
        private class DataTxForm : frmDataTx
        {
            public void LoadFile(string path)
            {
                ((OpenFileDialog)typeof(frmDataTx).GetField("openFileDialog1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this)).FileName = path;
                ActionFormLoadFile();
            }
        }

        [Fact]
        public void TransmitSendsTheAllowedPacketsAndInFirmwareModeTheInvalidOnesToo()
        {
            // Both configs are read and DeviceStandIn is made the selected device in the device
            // config singleton before any form is built.
            ConfigUtils.ReadBasicConfig();
            ConfigUtils.ReadDeviceConfig();
            Singleton<DeviceConfigInst>.Instance.DeviceConfig.SelectedDevice = DeviceStandIn.Name;
            Pkt broken = Helpers.Broken(PacketType.FirmwareBulkDump);
            // The returned path is used as a .syx file holding four valid packets and one broken
            // FirmwareBulkDump. NoDeviceDump then clears the dump, so the device plays nothing
            // back during the transmit.
            string path = Helpers.SetDeviceDump(new[] { PacketType.FirmwareBulkDump, PacketType.Bar, PacketType.SD_DataFileDump, PacketType.EnableOSMode }
                .Select(type => new Pkt(type)).Concat(new[] { broken }));
            Helpers.NoDeviceDump();

            foreach (bool firmwareMode in new[] { false, true })
            {
                using (DataTxForm form = new DataTxForm())
                {
                    form.FirmwareMode = firmwareMode;
                    form.Show();
                    int txed = 0;
                    TxCompleteStatus? status = null;
                    // The handlers are attached before LoadFile, which starts the transfer. Txed
                    // counts each packet sent and TxComplete records the final status.
                    form.Manager.Txed += delegate { txed++; };
                    form.Manager.TxComplete += delegate(object sender, TxCompleteEventArgs e) { status = e.Status; };

                    form.LoadFile(path);

                    Assert.True(Helpers.PumpUntil(() => status.HasValue));
                    Assert.Equal(TxCompleteStatus.OK, status);
                    // Three of the five packets go out normally. Firmware mode also sends the
                    // broken one, which makes four.
                    Assert.Equal(firmwareMode ? 4 : 3, txed);
                }
            }
        }

        [Fact]
        public void SysExSendSendsTheKeptPacketsOfASyxFile()
        {
            // Two files are written, one of ConfigArrayPkt, Bar and PresetNamesPkt and one of a
            // single Bar. The dump is then cleared so the device only receives.
            string kept = Helpers.SetDeviceDump(new[] { PacketType.ConfigArrayPkt, PacketType.Bar, PacketType.PresetNamesPkt }.Select(type => new Pkt(type)));
            string none = Helpers.SetDeviceDump(new[] { new Pkt(PacketType.Bar) });
            Helpers.NoDeviceDump();
            using (MainForm form = new MainForm())
            {
                form.deviceSelectorCombo1.SetSelectedDevice(DeviceStandIn.Name);
                int before = DeviceStandIn.Received.Count;

                // Prepares the reply to the next Open dialog that the menu shows.
                Helpers.AnswerFileDialog(kept, "Open");
                form.mnuSysExSend.PerformClick();
                Assert.True(Helpers.PumpUntil(() => form.lblStatus.Text == "Complete"), form.lblStatus.Text);
                // Only the config array and the preset names reach the device, in file order; the
                // Bar is dropped.
                Assert.Equal(new[] { PacketType.ConfigArrayPkt, PacketType.PresetNamesPkt }, DeviceStandIn.Received.Skip(before).Select(b => new Pkt(b).PacketType).ToArray());

                // A file with no kept packet ends inside the start, and nothing is sent.
                before = DeviceStandIn.Received.Count;
                Helpers.AnswerFileDialog(none, "Open");
                form.mnuSysExSend.PerformClick();
                // The status is read straight after the click, with no pumping, so Complete must
                // already be set when PerformClick returns.
                Assert.Equal("Complete", form.lblStatus.Text);
                Assert.Equal(before, DeviceStandIn.Received.Count);
            }
        }

        [Fact]
        public void SysExReceiveCapturesTheDump()
        {
            Pkt[] dump = new[] { PacketType.Bank, PacketType.Ack, PacketType.FirmwareBulkDump }.Select(type => new Pkt(type)).ToArray();
            Helpers.SetDeviceDump(dump);
            // BasicSyxRxManager keeps every packet in arrival order, including the Ack.
            BasicSyxRxManager manager = new BasicSyxRxManager(Helpers.StandIn);

            manager.OpenDevice();
            Helpers.PumpUntil(() => manager.RxMsgs.Count >= 3);
            // Pumps a further 300 ms with a condition that is never true, so any extra packet
            // would be captured before the device closes.
            Helpers.PumpUntil(() => false, 300);
            manager.CloseDevice();

            Assert.Equal(Helpers.Bytes(dump), Helpers.Bytes(manager.RxMsgs));
        }

        [Fact]
        public void FirmwareReceiveTestKeepsNewPacketsAndNotRetransmissions()
        {
            Pkt first = new Pkt(PacketType.FirmwareBulkDump);
            Pkt second = new Pkt(PacketType.SD_DataFileDump);
            // The first packet arrives twice. The manager must keep it once and raise Rxed once
            // per kept packet, but still answer every arrival with Ack90, which is why three
            // replies are awaited.
            Helpers.SetDeviceDump(new[] { first, first, second });
            FwSyxRxManager manager = new FwSyxRxManager(Helpers.StandIn);
            int rxed = 0;
            manager.Rxed += delegate { rxed++; };
            int before = DeviceStandIn.Received.Count;

            manager.OpenDevice();
            Helpers.PumpUntil(() => DeviceStandIn.Received.Count - before >= 3);
            manager.CloseDevice();

            Assert.Equal(Helpers.Bytes(new[] { first, second }), Helpers.Bytes(manager.RxMsgs));
            Assert.Equal(2, rxed);
            Assert.All(DeviceStandIn.Received.Skip(before), b => Assert.Equal(PacketType.Ack90, new Pkt(b).PacketType));
        }

        /// <summary>
        /// Runs ProtocolRxManager over a dump until RxComplete fires. It returns the final status
        /// and, through replies, the types of the packets the manager sent to the device, in order.
        /// </summary>
        private static RxCompleteStatus? ReceiveRaw(Pkt[] dump, out PacketType[] replies)
        {
            Helpers.SetDeviceDump(dump);
            ProtocolRxManager manager = new ProtocolRxManager(Helpers.StandIn);
            RxCompleteStatus? status = null;
            manager.RxComplete += delegate(object sender, RxCompleteEventArgs e) { status = e.Status; };
            int before = DeviceStandIn.Received.Count;

            manager.OpenDevice();
            Helpers.PumpUntil(() => status.HasValue);

            replies = DeviceStandIn.Received.Skip(before).Select(b => new Pkt(b).PacketType).ToArray();
            return status;
        }

        [Fact]
        public void ReceiveAnswersNackOrRetransUntilTheRetransmissionsRunOut()
        {
            PacketType[] replies;

            // A bar with a right checksum but the wrong size is answered with Nack, and one with a
            // bad checksum with Retrans. Each is answered five times before the receive ends with
            // RetransExceeded.
            Assert.Equal(RxCompleteStatus.RetransExceeded, ReceiveRaw(new[] { Helpers.NackedBar() }, out replies));
            Assert.Equal(Enumerable.Repeat(PacketType.Nack, 5).ToArray(), replies);
            Assert.Equal(RxCompleteStatus.RetransExceeded, ReceiveRaw(new[] { Helpers.Broken(PacketType.Bar) }, out replies));
            Assert.Equal(Enumerable.Repeat(PacketType.Retrans, 5).ToArray(), replies);
        }

        [Fact]
        public void ReceiveEndsWithUnexpectedPacketOnAnAck()
        {
            PacketType[] replies;

            // The Bank is acknowledged with the single Ack in replies. An Ack arriving as data
            // then ends the receive.
            Assert.Equal(RxCompleteStatus.UnexpectedPacket, ReceiveRaw(new[] { new Pkt(PacketType.Bank), new Pkt(PacketType.Ack) }, out replies));
            Assert.Equal(new[] { PacketType.Ack }, replies);
        }

        [Fact]
        public void TransmitEndsWithRetransExceededWhenTheDeviceNeverAnswers()
        {
            // The device, like the unit, does not answer a reply.
            ProtocolTxManager manager = new ProtocolTxManager(Helpers.StandIn);
            manager.TxMsgs.Add(new Pkt(PacketType.Ack));
            TxCompleteStatus? status = null;
            manager.TxComplete += delegate(object sender, TxCompleteEventArgs e) { status = e.Status; };

            // Each transfer starts again with the first timeout and all the retries.
            for (int transfer = 0; transfer < 3; transfer++)
            {
                status = null;
                int before = DeviceStandIn.Received.Count;

                manager.OpenDevice();
                Helpers.PumpUntil(() => status.HasValue);

                // The same status and five sends on every round show that OpenDevice resets the
                // timeout and retry count.
                Assert.Equal(TxCompleteStatus.RetransExceeded, status);
                Assert.Equal(5, DeviceStandIn.Received.Count - before);
            }

            // With the timeout disabled, a packet that arrives brings no resend.
            Helpers.SetDeviceDump(new[] { new Pkt(PacketType.Bank) });
            manager.TimeoutDisabled = true;
            int sent = DeviceStandIn.Received.Count;
            manager.OpenDevice();
            Helpers.PumpUntil(() => false, 1000);
            manager.CloseDevice();
            // Only the first send of the Ack is logged; the arriving Bank caused no resend.
            Assert.Equal(sent + 1, DeviceStandIn.Received.Count);
        }
    }
}
