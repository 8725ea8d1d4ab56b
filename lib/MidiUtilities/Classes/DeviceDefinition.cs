namespace MidiUtilities.Classes
{
    /// <summary>
    /// A MIDI device: its name and the numbers of its input and output ports.
    /// </summary>
    public class DeviceDefinition
    {
        private string _Name;
        private int _InputPort;
        private int _OutputPort;

        public DeviceDefinition(string name, int inputPort, int outputPort)
        {
            _Name = name;
            _InputPort = inputPort;
            _OutputPort = outputPort;
        }

        public string Name { get { return _Name; } }
        public int InputPort { get { return _InputPort; } }
        public int OutputPort { get { return _OutputPort; } }

        public override string ToString()
        {
            return _Name;
        }
    }
}
