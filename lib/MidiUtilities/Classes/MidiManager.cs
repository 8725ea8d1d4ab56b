/*
 * Base class for a device job. OpenDevice opens output and input on the Device's ports, subscribes
 * to SysEx and starts recording, and CloseDevice undoes these steps. Subclasses send with TxSysEx
 * and override ActionSysExMessageReceived. Each received message blinks RxLed and is compared with
 * the previous one before it is passed on. _IsRunning gates both sending and receiving, so calls
 * made before OpenDevice or after CloseDevice do nothing.
 */
using System.Linq;
using DKJControls;
using Sanford.Multimedia.Midi;

namespace MidiUtilities.Classes
{
    /// <summary>
    /// Opens a device's MIDI input and output, sends SysEx, and hands each SysEx received while
    /// running to ActionSysExMessageReceived on the thread that opened the device.
    /// </summary>
    public class MidiManager
    {
        private DeviceDefinition _Device;
        private SustainLed _TxLed;
        private SustainLed _RxLed;
        private InputDevice _InDevice;
        private OutputDevice _OutDevice;
        private bool _IsRunning;
        private bool _IsRetransmission;
        /// <summary>
        /// Bytes of the last SysEx received since OpenDevice; null until the first one arrives.
        /// </summary>
        private byte[] _LastRx;

        public MidiManager()
        {
        }

        public MidiManager(DeviceDefinition device)
        {
            _Device = device;
        }

        #region Public Properties
        public DeviceDefinition Device
        {
            get { return _Device; }
            set { _Device = value; }
        }

        public SustainLed TxLed
        {
            get { return _TxLed; }
            set { _TxLed = value; }
        }

        public SustainLed RxLed
        {
            get { return _RxLed; }
            set { _RxLed = value; }
        }

        public bool IsRunning { get { return _IsRunning; } }
        #endregion

        /// <summary>
        /// True while handling a message whose bytes equal the one received just before it.
        /// </summary>
        protected bool IsRetransmission { get { return _IsRetransmission; } }

        #region Public Methods
        /// <summary>
        /// Opens the device's input and output and listens; without a device nothing opens.
        /// </summary>
        public virtual void OpenDevice()
        {
            // A second OpenDevice while running does nothing. Without a device IsRunning stays
            // false, which is how callers learn that nothing opened.
            if (!_IsRunning && _Device != null)
            {
                _OutDevice = new OutputDevice(_Device.OutputPort);
                _InDevice = new InputDevice(_Device.InputPort);
                _InDevice.SysExMessageReceived += InDevice_SysExMessageReceived;
                // Cleared so that the first message of a new session is never taken as a
                // retransmission.
                _LastRx = null;
                // Set before recording starts, so a message that arrives at once is not dropped by
                // the handler's _IsRunning check.
                _IsRunning = true;
                _InDevice.StartRecording();
            }
        }

        public virtual void CloseDevice()
        {
            if (_IsRunning)
            {
                // Cleared first so that a message delivered during shutdown is ignored by the
                // handler.
                _IsRunning = false;
                _InDevice.SysExMessageReceived -= InDevice_SysExMessageReceived;
                _InDevice.StopRecording();
                _InDevice.Close();
                _OutDevice.Close();
            }
        }
        #endregion

        #region Protected Methods
        protected void TxSysEx(SysExMessage msg)
        {
            if (_IsRunning)
            {
                _OutDevice.Send(msg);
                // Both lamps are optional; without one the send or receive still happens.
                if (_TxLed != null)
                {
                    _TxLed.Blink();
                }
            }
        }

        protected virtual void ActionSysExMessageReceived(SysExMessage msg)
        {
        }
        #endregion

        private void InDevice_SysExMessageReceived(object sender, SysExMessageEventArgs e)
        {
            if (_IsRunning)
            {
                if (_RxLed != null)
                {
                    _RxLed.Blink();
                }
                byte[] bytes = e.Message.GetBytes();
                // Compared by content. For A, A, A, B the second and third A are retransmissions
                // and B is not, because _LastRx moves on with every message.
                _IsRetransmission = _LastRx != null && bytes.SequenceEqual(_LastRx);
                _LastRx = bytes;
                ActionSysExMessageReceived(e.Message);
                // Reset after the call, so IsRetransmission is true only while the override is
                // running.
                _IsRetransmission = false;
            }
        }
    }
}
