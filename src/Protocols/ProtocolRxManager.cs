/*
 * Receives SysEx packets from a MIDI device and answers each one. Valid data packets are acked,
 * stored in RxMsgs and announced through Rxed; bad ones get a Nack or a retransmit request. Every
 * reply starts a 2500 ms timer and every received message stops it, so the session ends with
 * RxComplete OK once the device has been silent that long after a reply. Unexpected control
 * packets, or too many retransmissions, close the device and end the session with a failure
 * status.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MidiUtilities.Classes;
using P3.Pkts;
using Sanford.Multimedia.Midi;

namespace P3Tools2.Protocols
{
    public class ProtocolRxManager : MidiManager
    {
        #region Events
        public delegate void PktRxedEventHandler(object sender, EventArgs e);
        public delegate void RxCompleteEventHandler(object sender, RxCompleteEventArgs e);
        #endregion

        #region Data
        /// <summary>
        /// Count of consecutive retransmissions; it is reset by any message the base does not
        /// report as a retransmission.
        /// </summary>
        private Int32 _ReRxCount = 0;
        /// <summary>
        /// This is a System.Windows.Forms timer, so Tick_Event runs on the UI message loop.
        /// </summary>
        private Timer _Tick = new Timer();
        private List<Pkt> _RxMsgs = new List<Pkt>();
        #endregion

        public ProtocolRxManager() : base()
        {
            CommonInit();
        }
        public ProtocolRxManager(DeviceDefinition device) : base(device)
        {
            CommonInit();
        }
        private void CommonInit()
        {
            _Tick.Interval = 2500;
            _Tick.Tick += new EventHandler(Tick_Event);
        }

        public List<Pkt> RxMsgs
        {
            get { return _RxMsgs; }
        }

        #region Events
        public event PktRxedEventHandler Rxed;
        private void OnPktRxed()
        {
            if (Rxed != null)
            {
                Rxed(this, new EventArgs());
            }
        }
        public event RxCompleteEventHandler RxComplete;
        private void OnRxComplete(RxCompleteStatus status)
        {
            if (RxComplete != null)
            {
                RxComplete(this, new RxCompleteEventArgs(status));
            }
        }
        #endregion

        #region MIDI
        public override void OpenDevice()
        {
            if (!IsRunning)
            {
                // The list is cleared only when opening a closed device, so each session starts
                // empty.
                _RxMsgs.Clear();
                base.OpenDevice();
            }
        }

        public override void CloseDevice()
        {
            // Stopping the timer first keeps a pending tick from reporting completion after the
            // close.
            _Tick.Enabled = false;
            if (IsRunning)
            {
                base.CloseDevice();
            }
        }

        /// <summary>
        /// If a coms port is active (open), sends a SysEx packet to the device
        /// </summary>
        /// <param name="pkt">The packet to send</param>
        private void ActionSendSysEx(Pkt pkt)
        {
            if (IsRunning)
            {
                TxSysEx(new SysExMessage(pkt.Bytes));

                // Arming the timer after each reply makes the 2500 ms wait count from the latest
                // reply.
                _Tick.Enabled = true;
            }
        }
        #endregion

        #region Packet Events
        protected override void ActionSysExMessageReceived(SysExMessage msg)
        {
            // Any received message stops the timeout, whether or not it is accepted.
            _Tick.Enabled = false;

            if (IsRunning)
            {
                if (!IsRetransmission)
                {
                    _ReRxCount = 0;
                }
                else
                {
                    _ReRxCount++;
                }

                // Up to four retransmissions in a row are tolerated; the fifth raises the count to
                // 5 and fails the session.
                if (_ReRxCount < 5)
                {
                    Pkt rx = new Pkt(msg.GetBytes());

                    switch (rx.PacketType)
                    {
                        case PacketType.PartsPlaylist:
                        case PacketType.BankFTS:
                        case PacketType.V3Config:
                        case PacketType.Pattern:
                        case PacketType.Config:
                        case PacketType.Bank:
                        case PacketType.Part:
                        case PacketType.Bar:
                            switch (rx.ValidationState)
                            {
                                // Only a validated packet is stored, and the ack goes out before
                                // it is stored and Rxed is raised.
                                case ValidationState.OK:
                                    Pkt ack = new Pkt(PacketType.Ack);
                                    ActionSendSysEx(ack);

                                    _RxMsgs.Add(rx);
                                    OnPktRxed();
                                    break;
                                case ValidationState.Nacked:
                                    Pkt nack = new Pkt(PacketType.Nack);
                                    ActionSendSysEx(nack);
                                    break;
                                // Error and any other state ask the device to resend.
                                case ValidationState.Error:
                                default:
                                    Pkt retrans = new Pkt(PacketType.Retrans);
                                    ActionSendSysEx(retrans);
                                    break;
                            }
                            break;
                        // BankConfig is acked and stored without checking its validation state.
                        case PacketType.BankConfig:
                            Pkt bankAck = new Pkt(PacketType.Ack);
                            ActionSendSysEx(bankAck);

                            _RxMsgs.Add(rx);
                            OnPktRxed();
                            break;
                        case PacketType.BankConfigCmds:
                        case PacketType.BankCmds:
                        case PacketType.Busy:
                        case PacketType.Mode:
                        case PacketType.Complete:
                        case PacketType.Nack:
                        case PacketType.Ack:
                        case PacketType.Retrans:
                        case PacketType.AckPrompt:
                        case PacketType.Error:
                        case PacketType.MemErase:
                            // These handshake and control types end the session as
                            // UnexpectedPacket.
                            CloseDevice();
                            OnRxComplete(RxCompleteStatus.UnexpectedPacket);
                            break;
                        case PacketType.SystemInit:
                        case PacketType.DeviceInfoPC:
                        case PacketType.DeviceInfoDevice:
                        case PacketType.ModelSpecific:
                        case PacketType.ModelSpecificDevice:
                        case PacketType.BlockTransferPC:
                        case PacketType.BlockTransferDevice:
                        case PacketType.FileTransferPC:
                        case PacketType.FileTransferDevice:
                        case PacketType.AllDone:
                        default:
                            // Any other type, including unlisted values, gets a retransmit request
                            // and the session continues.
                            Pkt nakd = new Pkt(PacketType.Retrans);
                            ActionSendSysEx(nakd);
                            break;
                    }
                }
                else
                {
                    CloseDevice();
                    OnRxComplete(RxCompleteStatus.RetransExceeded);
                }
            }
        }
        #endregion

        #region Tick/Timeout
        private void Tick_Event(Object sender, EventArgs e)
        {
            // This runs only after 2500 ms with no message since the last reply; reaching it while
            // open counts as a successful end.
            _Tick.Enabled = false;

            if (IsRunning)
            {
                CloseDevice();
                OnRxComplete(RxCompleteStatus.OK);
            }
        }
        #endregion
    }
}
