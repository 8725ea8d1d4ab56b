using System;

namespace MidiUtilities.Classes
{
    /// <summary>
    /// The device settings, persisted as a whole: the name of the selected device.
    /// </summary>
    [Serializable()]
    public class DeviceConfig
    {
        private string _SelectedDevice;

        public string SelectedDevice
        {
            get { return _SelectedDevice; }
            set { _SelectedDevice = value; }
        }
    }
}
