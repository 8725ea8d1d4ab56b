namespace MidiUtilities.Classes
{
    /// <summary>
    /// Holds the device settings; the setting stays null until assigned.
    /// </summary>
    public class DeviceConfigInst
    {
        private DeviceConfig _DeviceConfig;

        public DeviceConfig DeviceConfig { get { return _DeviceConfig; } set { _DeviceConfig = value; } }
    }
}
