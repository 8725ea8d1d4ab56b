// Stand-in for the P3 unit behind the port pair "Device stand-in"; no hardware is here. It answers
// each packet the program sends with WriteAck, except replies and except while it sends a dump.
// Where the environment variable P3_DEVICE_DUMP names a .syx file, and the program has opened the
// input and sent nothing for 300 ms, it sends that file's packets one at a time: the next after the
// program's reply or after 100 ms without one, the same again after a Retrans or Nack; then it
// falls silent. Every answer is posted, never given from inside the program's send.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using P3.Pkts;

namespace Sanford.Multimedia.Midi
{
    public static class DeviceStandIn
    {
        public const string Name = "Device stand-in";

        private static List<byte[]> _Received = new List<byte[]>();
        private static InputDevice _Input;
        private static List<byte[]> _Dump;
        // -1 while the dump waits for the program's silence
        private static int _DumpIndex;
        private static Timer _Timer;
        private static Action _Pending;

        /// <summary>
        /// What the program has sent, oldest first.
        /// </summary>
        public static List<byte[]> Received { get { return _Received; } }

        /// <summary>
        /// Called on the thread that listens; the stand-in's timer runs on its message loop.
        /// </summary>
        internal static void Listen(InputDevice input)
        {
            if (_Timer != null)
            {
                _Timer.Dispose();
            }
            _Timer = new Timer();
            _Timer.Tick += new EventHandler(Timer_Tick);
            _Input = input;
            _Dump = null;
            string path = Environment.GetEnvironmentVariable("P3_DEVICE_DUMP");
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                _Dump = SplitPackets(File.ReadAllBytes(path));
                _DumpIndex = -1;
                Schedule(300, StartDump);
            }
        }

        internal static void StopListening(InputDevice input)
        {
            if (_Input == input)
            {
                _Input = null;
                _Dump = null;
                _Timer.Stop();
            }
        }

        internal static void Receive(byte[] bytes)
        {
            _Received.Add(bytes);
            PacketType type = new Pkt(bytes).PacketType;
            if (_Dump != null && _DumpIndex >= 0)
            {
                if (type != PacketType.Retrans && type != PacketType.Nack)
                {
                    _DumpIndex++;
                }
                Schedule(0, SendDumpPacket);
                return;
            }
            if (_Dump != null)
            {
                Schedule(300, StartDump);
            }
            if (_Input != null && !IsReply(type))
            {
                _Input.Post(new Pkt(PacketType.WriteAck).Bytes);
            }
        }

        private static bool IsReply(PacketType type)
        {
            switch (type)
            {
                case PacketType.Ack:
                case PacketType.Nack:
                case PacketType.Retrans:
                case PacketType.Ack90:
                case PacketType.Nack2E:
                case PacketType.SuppressResponse9E:
                case PacketType.WriteAck:
                case PacketType.BankWriteAck:
                case PacketType.BankDataNak:
                    return true;
                default:
                    return false;
            }
        }

        private static void StartDump()
        {
            _DumpIndex = 0;
            SendDumpPacket();
        }

        private static void SendDumpPacket()
        {
            if (_DumpIndex < _Dump.Count)
            {
                _Input.Post(_Dump[_DumpIndex]);
                Schedule(100, delegate
                {
                    _DumpIndex++;
                    SendDumpPacket();
                });
            }
            else
            {
                _Dump = null;
            }
        }

        /// <summary>
        /// Runs the action after ms on the listening thread's message loop, unless something else
        /// is scheduled or the input stops listening in between.
        /// </summary>
        private static void Schedule(int ms, Action action)
        {
            _Timer.Stop();
            _Pending = action;
            _Timer.Interval = Math.Max(ms, 1);
            _Timer.Start();
        }

        private static void Timer_Tick(object sender, EventArgs e)
        {
            _Timer.Stop();
            if (_Input != null && _Dump != null)
            {
                _Pending();
            }
        }

        private static List<byte[]> SplitPackets(byte[] bytes)
        {
            List<byte[]> result = new List<byte[]>();
            int start = -1;
            for (int i = 0; i < bytes.Length; i++)
            {
                if (bytes[i] == 0xF0)
                {
                    start = i;
                }
                else if (bytes[i] == 0xF7 && start >= 0)
                {
                    byte[] packet = new byte[i - start + 1];
                    Array.Copy(bytes, start, packet, 0, packet.Length);
                    result.Add(packet);
                    start = -1;
                }
            }
            return result;
        }
    }
}
