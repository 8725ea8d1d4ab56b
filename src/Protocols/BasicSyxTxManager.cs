using System;
using System.Collections.Generic;
using MidiUtilities.Classes;
using Sanford.Multimedia.Midi;
using P3.Pkts;

namespace P3Tools2.Protocols
{
    /// <summary>
    /// Sends the queued SysEx packets one per timer tick, closing the device and raising TxComplete
    /// once the queue is empty.
    /// </summary>
    public class BasicSyxTxManager : MidiManager
    {
        private System.Windows.Forms.Timer _Tick = new System.Windows.Forms.Timer();
        private List<Pkt> _WorkingTxMsgs = new List<Pkt>();
        private List<Pkt> _TxMsgs = new List<P3.Pkts.Pkt>();

        public BasicSyxTxManager()
        {
            CommonInit();
        }

        public BasicSyxTxManager(DeviceDefinition device)
            : base(device)
        {
            CommonInit();
        }

        private void CommonInit()
        {
            // The setter rejects values not above TxIntervalMin, so this leaves the timer at its
            // own default interval.
            TxInterval = TxIntervalMin;
            _Tick.Tick += new EventHandler(Tick_Event);
        }

        public List<Pkt> TxMsgs
        {
            get { return _TxMsgs; }
            set
            {
                // The list can only be replaced while stopped; a running send works from its own
                // copy.
                if (!IsRunning)
                {
                    _TxMsgs = value;
                }
            }
        }

        public int TxInterval
        {
            // The timer runs 10 ms longer than the requested interval, so an interval of 40 sets a
            // 50 ms timer, and the getter subtracts the padding back out.
            get { return _Tick.Interval - 10; }
            set
            {
                // Both limits are exclusive: accepted values run from 1 to 999, and anything else
                // is ignored silently.
                if (!IsRunning && value > TxIntervalMin && value < TxIntervalMax)
                {
                    _Tick.Interval = value + 10;
                }
            }
        }

        public int TxIntervalMin
        {
            get
            {
                return 0;
            }
        }

        public int TxIntervalMax
        {
            get
            {
                return 1000;
            }

        }

        public delegate void SysExTxedEventHandler(object sender, EventArgs e);
        public event SysExTxedEventHandler SysExTxed;
        private void OnSysExTxed()
        {
            if (SysExTxed != null)
            {
                SysExTxed(this, new EventArgs());
            }
        }

        public delegate void TxCompleteEventHandler(object sender, TxCompleteEventArgs e);
        public event TxCompleteEventHandler TxComplete;
        private void OnTxComplete(TxCompleteStatus status)
        {
            if (TxComplete != null)
            {
                TxComplete(this, new TxCompleteEventArgs(status));
            }
        }

        public override void OpenDevice()
        {
            if (!IsRunning)
            {
                // Sending works from a copy, so the caller's list stays intact and can be sent
                // again.
                _WorkingTxMsgs.Clear();
                foreach (Pkt p in _TxMsgs)
                {
                    _WorkingTxMsgs.Add(p);
                }

                base.OpenDevice();

                // The first packet is sent at once; every later one waits for a tick.
                ActionSendNextSysEx();
            }
        }

        public override void CloseDevice()
        {
            if (IsRunning)
            {
                // The timer is stopped before closing so a pending tick cannot send to a closed
                // device.
                _Tick.Enabled = false;
                base.CloseDevice();
            }
        }

        private void ActionSendNextSysEx()
        {
            if (IsRunning)
            {
                if (_WorkingTxMsgs.Count > 0)
                {
                    SysExMessage sys = new SysExMessage(_WorkingTxMsgs[0].Bytes);
                    // Removing the packet before sending means a packet whose send throws is not
                    // sent again.
                    _WorkingTxMsgs.RemoveAt(0);
                    TxSysEx(sys);
                    OnSysExTxed();
                    // Sending always goes through this path, which is why the timer is enabled
                    // here.
                    _Tick.Enabled = true;
                }
                else
                {
                    CloseDevice();
                    OnTxComplete(TxCompleteStatus.OK);
                }
            }
        }
        // There seems to be no direct way to accurately guarantee that
        // MIDI messages are really transmitted
        // Most of the methods simply guarantee they will be scheduled
        // for transmission.  
        // Specifically Sleep(), and Thread.Sleep(), do not
        // garauntee that the operating system will run the thread
        // within any particular window of time.  The higher the priority
        // of the thread, the higher they percentage of the cpu it gets
        // but this problem remains.
        // Once many tx messages exist, it is easy to exceed the physical
        // transmission rate of the MIDI OUT port.  In this case, the
        // messages pile up in a queue to be transmitted later.
        // This can result in having transmitted all messages, but one or 
        // more messages having not been physically sent to the synth yet.
        // Meanwhile, the app is sitting there thinking the synth has all the messages.
        // The fudge factor is heuristically determined.
        private void Tick_Event(object sender, EventArgs e)
        {
            // The timer is disabled first so only one packet is in flight at a time; the send path
            // turns it back on.
            _Tick.Enabled = false;
            ActionSendNextSysEx();
        }
    }
}
