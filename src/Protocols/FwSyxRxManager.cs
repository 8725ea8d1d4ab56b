/*
 * Receives SysEx packets from a MIDI device, stores each new one, and answers it with a reply
 * packet whose kind depends on a running receipt count. Opening the device clears the stored
 * packets. Each first-time message is appended to RxMsgs and announced through Rxed.
 * Retransmissions, as flagged by the base class, are counted instead; a fifth one in a row closes
 * the device and raises RxComplete with RetransExceeded.
 */
namespace P3Tools2.Protocols
{
    using System;
    using System.Collections.Generic;
    using Sanford.Multimedia.Midi;
    using MidiUtilities.Classes;
    using P3.Pkts;

    public class FwSyxRxManager : MidiManager
    {
        private List<Pkt> _RxMsgs = new List<Pkt>();
        private int _RxCount = 0;
        private int _ReRxCount = 0;

        public FwSyxRxManager()
        { }

        public FwSyxRxManager(DeviceDefinition device) : base(device)
        {}

        public List<Pkt> RxMsgs { get { return _RxMsgs; } }

        public event SysExRxedEventHandler Rxed;
        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot lead to invoking a null delegate.
        /// </summary>
        private void OnSysExRxed()
        {
            SysExRxedEventHandler handler = this.Rxed;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        public event RxCompleteEventHandler RxComplete;
        private void OnRxComplete(RxCompleteStatus status)
        {
            RxCompleteEventHandler handler = this.RxComplete;
            if (handler != null)
            {
                handler(this, new RxCompleteEventArgs(status));
            }
        }

        /// <summary>
        /// Calls made while already running are ignored, so stored packets survive a repeated open.
        /// </summary>
        public override void OpenDevice()
        {
            if (!this.IsRunning)
            {
                _RxMsgs.Clear();
                base.OpenDevice();
            }
        }

        protected override void ActionSysExMessageReceived(SysExMessage msg)
        {
            if (this.IsRunning)
            {
                // Every receipt is counted, retransmissions included, so retransmissions shift
                // which reply the following packets get.
                _RxCount++;
                if (!this.IsRetransmission)
                {
                    _RxMsgs.Add(new Pkt(msg.GetBytes()));
                    OnSysExRxed();
                    // Any new message resets the retransmission run, so only consecutive
                    // retransmissions count toward the limit.
                    _ReRxCount = 0;
                }
                else
                {
                    _ReRxCount++;
                }

                // Because of that reset, four retransmissions in a row are still answered, and the
                // fifth ends reception.
                if (_ReRxCount < 5)
                {
                    // The reply repeats every 41 receipts. Receipt 48 gives 48 % 41 = 7 and gets
                    // the suppress-response packet; receipt 54 gets the NACK, receipt 60 gets
                    // nothing, and receipt 68 gets the fixed unknown packet. All others get an
                    // ACK.
                    if (_RxCount % 41 == 7)
                    {
                        // test no response
                        Pkt pkt = new Pkt(PacketType.SuppressResponse9E);
                        TxSysEx(new SysExMessage(pkt.Bytes));
                    }
                    else if (_RxCount % 41 == 13)
                    {
                        // test NACK
                        Pkt pkt = new Pkt(PacketType.Nack2E);
                        TxSysEx(new SysExMessage(pkt.Bytes));
                    }
                    else if (_RxCount % 41 == 19)
                    {
                        // test timeout
                    }
                    else if (_RxCount % 41 == 27)
                    {
                        // test unknown packet
                        byte[] pktBytes = new byte[] { 0xF0, 1, 1, 1, 0x10, 0xF7 };
                        SysExMessage sxMsg = new SysExMessage(pktBytes);
                        TxSysEx(sxMsg);
                    }
                    else
                    {
                        // test ACK
                        Pkt pkt = new Pkt(PacketType.Ack90);
                        TxSysEx(new SysExMessage(pkt.Bytes));
                    }
                }
                else
                {
                    CloseDevice();
                    OnRxComplete(RxCompleteStatus.RetransExceeded);
                }
            }
        }

        public delegate void SysExRxedEventHandler(object sender, EventArgs e);
        public delegate void RxCompleteEventHandler(object sender, RxCompleteEventArgs e);
    }
}
