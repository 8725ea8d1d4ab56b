// Stand-in for the Sanford.Multimedia.Midi library, which NuGet does not serve here: only the
// members that MidiUtilities calls, under the library's names.
namespace Sanford.Multimedia.Midi
{
    /// <summary>
    /// A system exclusive message, F0 to F7.
    /// </summary>
    public class SysExMessage
    {
        private byte[] _Bytes;

        public SysExMessage(byte[] bytes)
        {
            _Bytes = (byte[])bytes.Clone();
        }

        public byte[] GetBytes()
        {
            return (byte[])_Bytes.Clone();
        }
    }

    public class SysExMessageEventArgs : System.EventArgs
    {
        private SysExMessage _Message;

        public SysExMessageEventArgs(SysExMessage message)
        {
            _Message = message;
        }

        public SysExMessage Message { get { return _Message; } }
    }

    public struct MidiInCaps
    {
        public string name;
    }

    public struct MidiOutCaps
    {
        public string name;
    }
}
