using System.Collections.Generic;
using System.Windows.Forms;
using MidiUtilities.Classes;
using P3.Pkts;
using Sanford.Multimedia.Midi;

namespace P3Tools2.Protocols
{
    public class ProtocolTxManager : MidiManager
    {
        /// <summary>
        /// _Tick is the retransmit timeout, initially 250ms
        /// </summary>
        private Timer _Tick = new Timer();

        private SysExMessage _CurrentMsg;
        private List<Pkt> _WorkingTxMsgs = new List<Pkt>();
        private int _TxCount;
        private int _ReTxCount;
        private List<Pkt> _TxMsgs = new List<Pkt>();
        private bool _TimeoutDisabled;

        public ProtocolTxManager()
        {
            CommonInit();
        }

        public ProtocolTxManager(DeviceDefinition device)
            : base(device)
        {
            CommonInit();
        }

        private void CommonInit()
        {
            _Tick.Interval = 250;
            _Tick.Tick += Tick_Event;
        }

        public List<Pkt> TxMsgs
        {
            get { return _TxMsgs; }
            // The list is only replaced while no transfer runs. When a transfer is running the
            // assignment is silently ignored.
            set { if (!IsRunning)_TxMsgs = value; }
        }

        public delegate void TxCompleteEventHandler(object sender, TxCompleteEventArgs e);

        private event TxCompleteEventHandler TxCompleteEvent;
        public event TxCompleteEventHandler TxComplete
        {
            // Using a synchronized method for adding event handlers, Visual Studio will generate a lock usage pattern that uses the lock statement (C#) within each add_ and remove_ procedure, using the instance to the object for C# or the Lock field of the Me object for Visual Basic as the synchronization object.
            // http://msdn2.microsoft.com/en-us/library/6b3etkxe.aspx
            add
            {
                lock (this)
                {
                    TxCompleteEvent += value;
                }
            }
            remove
            {
                lock (this)
                {
                    TxCompleteEvent -= value;
                }
            }
        }

        private void OnTxComplete(TxCompleteStatus status)
        {
            // The delegate is copied to a local first, so a handler removed on another thread
            // cannot null it between the check and the call.
            var listeners = TxCompleteEvent;
            if (listeners != null)
            {
                listeners(this, new TxCompleteEventArgs(status));
            }
        }

        public delegate void SysExTxedEventHandler(object sender, System.EventArgs e);

        private event SysExTxedEventHandler SysExTxedEvent;
        public event SysExTxedEventHandler Txed
        {
            // Using a synchronized method for adding event handlers, Visual Studio will generate a lock usage pattern that uses the lock statement (C#) within each add_ and remove_ procedure, using the instance to the object for C# or the Lock field of the Me object for Visual Basic as the synchronization object.
            // http://msdn2.microsoft.com/en-us/library/6b3etkxe.aspx
            add
            {
                lock (this)
                {
                    SysExTxedEvent += value;
                }
            }
            remove
            {
                lock (this)
                {
                    SysExTxedEvent -= value;
                }
            }
        }

        private void OnSysExTxed()
        {
            var listeners = SysExTxedEvent;
            if (listeners != null)
            {
                listeners(this, new System.EventArgs());
            }
        }

        public bool TimeoutDisabled
        {
            get { return _TimeoutDisabled; }
            set { _TimeoutDisabled = value; }
        }

        public override void OpenDevice()
        {
            if (!IsRunning)
            {
                _WorkingTxMsgs.Clear();

                // The working copy is consumed as packets are sent, so TxMsgs itself stays intact
                // for a later run.
                foreach (Pkt pkt in _TxMsgs)
                {
                    _WorkingTxMsgs.Add(pkt);
                }

                base.OpenDevice();
                ActionSendNextSysEx();

            }
        }

        public override void CloseDevice()
        {
            _Tick.Enabled = false;

            if (IsRunning)
            {
                base.CloseDevice();
            }
        }

        private void ActionSendNextSysEx()
        {

            if (IsRunning)
            {

                // The retry count is per packet, so each new packet gets a full set of retries.
                _ReTxCount = 0;
                _Tick.Interval = 250;

                if (_WorkingTxMsgs.Count > 0)
                {
                    _TxCount++;

                    // Packets are sent one at a time from a copy of TxMsgs. The next packet goes
                    // only after an ack arrives, so the list order is the send order.
                    _CurrentMsg = new SysExMessage(_WorkingTxMsgs[0].Bytes);
                    _WorkingTxMsgs.RemoveAt(0);

                    TxSysEx(_CurrentMsg);
                    OnSysExTxed();

                    // With the timeout disabled, a lost reply never triggers a resend, and the
                    // transfer waits for the device indefinitely.
                    if (!_TimeoutDisabled)
                    {
                        _Tick.Enabled = true;
                    }
                }
                else
                {
                    // An empty queue counts as success, including when TxMsgs had no packets at
                    // all.
                    CloseDevice();
                    OnTxComplete(TxCompleteStatus.OK);
                }
            }
        }

        private void ActionReSendSysEx()
        {

            if (IsRunning)
            {

                _ReTxCount++;

                // Retries stop at the fifth attempt or once the timeout has grown past 600ms. The
                // interval starts at 250ms for each packet and gains 50ms from the second retry on.
                if (_ReTxCount < 5 && _Tick.Interval <= 600)
                {

                    // The first retry reuses the current interval. Only later retries back off by
                    // 50ms each.
                    if (_ReTxCount > 1)
                    {
                        _Tick.Interval += 50;
                    }

                    TxSysEx(_CurrentMsg);

                    if (!_TimeoutDisabled)
                    {
                        _Tick.Enabled = true;
                    }
                }
                else
                {
                    CloseDevice();
                    OnTxComplete(TxCompleteStatus.RetransExceeded);
                }
            }
        }

        protected override void ActionSysExMessageReceived(SysExMessage msg)
        {
            // The timeout stops on every incoming SysEx, so it cannot fire a resend while the
            // reply is being handled.
            _Tick.Enabled = false;

            if (IsRunning)
            {
                var pktReceived = new Pkt(msg.GetBytes());

                switch (pktReceived.PacketType)
                {

                    // These packet types never belong in a transmit exchange. Getting one ends the
                    // whole transfer with UnexpectedPacket.
                    case PacketType.BankRequest:
                    case PacketType.BankSend:
                    case PacketType.BankData:
                    case PacketType.BankDataAck:
                    case PacketType.BankSendComp:
                    case PacketType.InfoRequest:
                    case PacketType.InfoDownload:
                    case PacketType.InfoDownloadAck:
                    case PacketType.InfoRequestAck:
                    case PacketType.SongRequest:
                    case PacketType.TransferStart:
                    case PacketType.ForceToSong:
                    case PacketType.TransferComp:
                        CloseDevice();
                        OnTxComplete(TxCompleteStatus.UnexpectedPacket);
                        break;

                    case PacketType.WriteAck:
                    case PacketType.BankWriteAck:
                    // A Nak also moves on to the next packet rather than resending the current
                    // one.
                    case PacketType.BankDataNak:
                        ActionSendNextSysEx();
                        break;


                    // Any other reply is ignored and the timeout is restarted, unless disabled, so
                    // the current packet can still be resent.
                    default:
                        if (!_TimeoutDisabled)
                        {
                            _Tick.Enabled = true;
                        }
                        break;
                }
            }
        }

        private void Tick_Event(object sender, System.EventArgs e)
        {
            // Disabled first so the tick fires once per timeout; resend or completion turns it
            // back on as needed.
            _Tick.Enabled = false;
            ActionReSendSysEx();
        }
    }
}
