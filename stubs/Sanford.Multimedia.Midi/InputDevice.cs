// Stand-in for the Sanford.Multimedia.Midi library's MIDI input: its one port, "Device stand-in",
// receives from DeviceStandIn. Messages are raised on the SynchronizationContext that the device
// was made on.
using System;
using System.Threading;

namespace Sanford.Multimedia.Midi
{
    public class InputDevice
    {
        private SynchronizationContext _Context;
        private bool _Recording;

        public InputDevice(int deviceID)
        {
            if (deviceID < 0 || deviceID >= DeviceCount)
            {
                throw new ArgumentOutOfRangeException("deviceID");
            }
            _Context = SynchronizationContext.Current ?? new SynchronizationContext();
        }

        public event EventHandler<SysExMessageEventArgs> SysExMessageReceived;

        public static int DeviceCount { get { return 1; } }

        public static MidiInCaps GetDeviceCapabilities(int deviceID)
        {
            MidiInCaps caps = new MidiInCaps();
            caps.name = DeviceStandIn.Name;
            return caps;
        }

        public void StartRecording()
        {
            _Recording = true;
            DeviceStandIn.Listen(this);
        }

        public void StopRecording()
        {
            _Recording = false;
            DeviceStandIn.StopListening(this);
        }

        public void Close()
        {
            StopRecording();
        }

        /// <summary>
        /// Raises the message later, on the device's own context.
        /// </summary>
        internal void Post(byte[] bytes)
        {
            _Context.Post(delegate
            {
                EventHandler<SysExMessageEventArgs> handler = SysExMessageReceived;
                if (_Recording && handler != null)
                {
                    handler(this, new SysExMessageEventArgs(new SysExMessage(bytes)));
                }
            }, null);
        }
    }
}
