/*
 * Collects each SysEx message that arrives while the device runs as a Pkt, in a list callers read
 * through RxMsgs. Opening a stopped device clears that list first.
 */
using System.Collections.Generic;
using System.Text;
using Sanford.Multimedia.Midi;
using MidiUtilities.Classes;
using P3.Pkts;

namespace P3Tools2.Protocols
{
    public class BasicSyxRxManager : MidiManager
    {
        private List<Pkt> _RxMsgs = new List<Pkt>();

        public BasicSyxRxManager():base()
        {
        }

        public BasicSyxRxManager(DeviceDefinition device)
            : base(device)
        {
        }


        #region Public Properties
        public List<Pkt> RxMsgs { get { return _RxMsgs; } }
        #endregion

        #region Public Methods
        public override void OpenDevice()
        {
            // The list is cleared only when the device is not running, so a repeated open keeps
            // collected packets.
            if (!IsRunning)
            {
                _RxMsgs.Clear();
                base.OpenDevice();
            }
        }
        #endregion

        #region Protected Methods
        protected override void ActionSysExMessageReceived(Sanford.Multimedia.Midi.SysExMessage msg)
        {
            if (IsRunning)
            {
                // Packets are stored without checking their validation state or type.
                Pkt pkt = new Pkt(msg.GetBytes());
                _RxMsgs.Add(pkt);
            }
        }
        #endregion
    }
}
