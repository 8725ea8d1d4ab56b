/*
 * A drop-down that pairs each MIDI input port with an output port of the same name. Items are
 * DeviceDefinition objects, and selection is read and written by device name.
 */
using System.Windows.Forms;
using MidiUtilities.Classes;
using Sanford.Multimedia.Midi;

namespace MidiUtilities.Controls
{
    /// <summary>
    /// Lists one device per MIDI input port that has an output port of the same name.
    /// </summary>
    public class DeviceSelectorCombo : ComboBox
    {
        public void Populate()
        {
            Items.Clear();
            // Inputs with no output of the same name are left out of the list.
            for (int inPort = 0; inPort < InputDevice.DeviceCount; inPort++)
            {
                string name = InputDevice.GetDeviceCapabilities(inPort).name;
                for (int outPort = 0; outPort < OutputDevice.DeviceCount; outPort++)
                {
                    if (OutputDevice.GetDeviceCapabilities(outPort).name == name)
                    {
                        Items.Add(new DeviceDefinition(name, inPort, outPort));
                        // Only the first output with the matching name is paired with this input.
                        break;
                    }
                }
            }
        }

        public void SetSelectedDevice(string name)
        {
            // Without a match the selection is left as it was. If several devices share the name,
            // the last one wins because the loop does not stop.
            foreach (DeviceDefinition device in Items)
            {
                if (device.Name == name)
                {
                    SelectedItem = device;
                }
            }
        }

        /// <summary>
        /// Null when none is selected.
        /// </summary>
        public DeviceDefinition GetSelectedDevice()
        {
            return SelectedItem as DeviceDefinition;
        }

        public string GetSelectedDeviceName()
        {
            DeviceDefinition device = GetSelectedDevice();
            // Gives null when nothing is selected.
            return device == null ? null : device.Name;
        }
    }
}
