// Stand-in for the Sanford.Multimedia.Midi library's MIDI output: its one port, "Device stand-in",
// hands what is sent to DeviceStandIn.
using System;

namespace Sanford.Multimedia.Midi
{
    public class OutputDevice
    {
        public OutputDevice(int deviceID)
        {
            if (deviceID < 0 || deviceID >= DeviceCount)
            {
                throw new ArgumentOutOfRangeException("deviceID");
            }
        }

        public static int DeviceCount { get { return 1; } }

        public static MidiOutCaps GetDeviceCapabilities(int deviceID)
        {
            MidiOutCaps caps = new MidiOutCaps();
            caps.name = DeviceStandIn.Name;
            return caps;
        }

        public void Send(SysExMessage message)
        {
            DeviceStandIn.Receive(message.GetBytes());
        }

        public void Close()
        {
        }
    }
}
