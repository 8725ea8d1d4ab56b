using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MidiUtilities.Classes;
using P3.Pkts;
using Sanford.Multimedia.Midi;
using Utilities;

namespace P3Tools2.Tests
{
    internal static class Helpers
    {
        public static DeviceDefinition StandIn
        {
            get { return new DeviceDefinition(DeviceStandIn.Name, 0, 0); }
        }

        /// <summary>
        /// Replies and timers run on this thread's message loop, as in the program.
        /// </summary>
        public static void UseWinFormsContext()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        }

        /// <summary>
        /// Runs this thread's messages until the condition holds or the time is up.
        /// </summary>
        public static bool PumpUntil(Func<bool> condition, int milliseconds = 20000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(2);
            }
            return condition();
        }

        /// <summary>
        /// Answers the next file dialog with the path. Under Mono the dialog is an open form with a
        /// file-name combo box and a button named for what it does.
        /// </summary>
        public static void AnswerFileDialog(string path, string button)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    Button ok = form.Controls.OfType<Button>().FirstOrDefault(b => b.Text == button);
                    ComboBox name = form.Controls.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                    if (ok != null && name != null)
                    {
                        timer.Dispose();
                        name.Text = path;
                        ok.PerformClick();
                    }
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Writes the packets as a .syx file and points the device stand-in's dump at it.
        /// </summary>
        public static string SetDeviceDump(IEnumerable<Pkt> pkts)
        {
            string path = Path.GetTempFileName();
            File.Delete(path);
            foreach (Pkt pkt in pkts)
            {
                FileAccessUtils.AppendByteArrayToFile(path, pkt.Bytes);
            }
            Environment.SetEnvironmentVariable("P3_DEVICE_DUMP", path);
            return path;
        }

        public static void NoDeviceDump()
        {
            Environment.SetEnvironmentVariable("P3_DEVICE_DUMP", null);
        }

        /// <summary>
        /// A well formed Bar with a right checksum and an Ack's payload size.
        /// </summary>
        public static Pkt NackedBar()
        {
            byte[] bytes = new Pkt(PacketType.Ack).Bytes;
            bytes[5] = (byte)PacketType.Bar;
            bytes[bytes.Length - 2] = (byte)((bytes[bytes.Length - 2] + PacketType.Bar - PacketType.Ack) & 0x7F);
            return new Pkt(bytes);
        }

        /// <summary>
        /// A packet of the type whose checksum is wrong.
        /// </summary>
        public static Pkt Broken(PacketType type)
        {
            byte[] bytes = new Pkt(type).Bytes;
            bytes[bytes.Length - 2] ^= 1;
            return new Pkt(bytes);
        }

        public static byte[][] Bytes(IEnumerable<Pkt> pkts)
        {
            List<byte[]> result = new List<byte[]>();
            foreach (Pkt pkt in pkts)
            {
                result.Add(pkt.Bytes);
            }
            return result.ToArray();
        }
    }
}
