using System;

namespace P3.Pkts
{
    /// <summary>
    /// One SysEx message: F0, the maker and model prefix, the type code, the payload length in two
    /// 7-bit bytes, two address bytes, the payload with each 8-bit Data byte in 7-bit-safe form (a
    /// byte of high bits before each group of seven), a checksum byte and F7.
    /// </summary>
    public class Pkt
    {
        #region Data
        /// <summary>
        /// The header every packet starts with.
        /// </summary>
        public static readonly byte[] PktHdr = new byte[] { 0xF0, 0x00, 0x01, 0x50, 0x33 };

        // F0, prefix, type, two length bytes and two address bytes
        private const int HdrSize = 10;

        private byte[] _Bytes;
        private byte[] _Data = new byte[0];
        private PacketType _PacketType = PacketType.Unknown;
        private ValidationState _ValidationState = ValidationState.Error;
        // True where the layout and checksum were right, so Bytes is rebuilt from Data.
        private bool _Framed;
        #endregion

        /// <summary>
        /// Parses a received message; never throws. The bytes are copied.
        /// </summary>
        public Pkt(byte[] bytes)
        {
            _Bytes = (byte[])bytes.Clone();
            Parse();
        }

        /// <summary>
        /// A packet of the type with a zeroed payload of the type's size.
        /// </summary>
        public Pkt(PacketType type)
        {
            int size = Math.Max(PayloadSize(type), 0);
            _Bytes = new byte[HdrSize + EncodedLength(size) + 2];
            Array.Copy(PktHdr, _Bytes, PktHdr.Length);
            _Bytes[5] = (byte)type;
            _Bytes[6] = (byte)(size >> 7);
            _Bytes[7] = (byte)(size & 0x7F);
            _Bytes[_Bytes.Length - 1] = 0xF7;
            _Data = new byte[size];
            _PacketType = type;
            _ValidationState = ValidationState.OK;
            _Framed = true;
        }

        #region Public Properties
        /// <summary>
        /// The packet's own array; the payload and checksum are brought up to date from Data.
        /// </summary>
        public byte[] Bytes
        {
            get
            {
                if (_Framed)
                {
                    Encode();
                }
                return _Bytes;
            }
        }

        /// <summary>
        /// The decoded payload; writes into it stick.
        /// </summary>
        public byte[] Data { get { return _Data; } }

        public PacketType PacketType { get { return _PacketType; } }

        public ValidationState ValidationState { get { return _ValidationState; } }
        #endregion

        /// <summary>
        /// The fixed payload size of a type, or -1 where any size goes.
        /// </summary>
        public static int PayloadSize(PacketType type)
        {
            switch (type)
            {
                case PacketType.Config:
                case PacketType.V3Config:
                    return 140;
                case PacketType.Bank:
                    return 29;
                case PacketType.Part:
                    return 31;
                case PacketType.Bar:
                    return 147;
                case PacketType.BankConfig:
                    return 0;
                case PacketType.BankFTS:
                    return 41;
                case PacketType.PartsPlaylist:
                    return 142;
                case PacketType.Pattern:
                    return 138;
                default:
                    return -1;
            }
        }

        #region Private Methods
        private static int EncodedLength(int size)
        {
            return size + (size + 6) / 7;
        }

        private void Parse()
        {
            int n = _Bytes.Length;
            if (n < HdrSize + 2 || _Bytes[n - 1] != 0xF7)
            {
                return;
            }
            for (int i = 0; i < n - 1; i++)
            {
                if ((i < PktHdr.Length && _Bytes[i] != PktHdr[i]) || (i > 0 && _Bytes[i] > 0x7F))
                {
                    return;
                }
            }
            if (Enum.IsDefined(typeof(PacketType), (int)_Bytes[5]))
            {
                _PacketType = (PacketType)_Bytes[5];
            }
            int size = (_Bytes[6] << 7) | _Bytes[7];
            if (_PacketType == PacketType.Unknown || n != HdrSize + EncodedLength(size) + 2)
            {
                return;
            }

            _Data = new byte[size];
            for (int i = 0; i < size; i++)
            {
                int group = HdrSize + (i / 7) * 8;
                _Data[i] = (byte)(_Bytes[group + 1 + i % 7] | (((_Bytes[group] >> (i % 7)) & 1) << 7));
            }
            if (_Bytes[n - 2] == Checksum())
            {
                _Framed = true;
                int expected = PayloadSize(_PacketType);
                _ValidationState = (expected < 0 || expected == size) ? ValidationState.OK : ValidationState.Nacked;
            }
        }

        private void Encode()
        {
            for (int i = 0; i < _Data.Length; i++)
            {
                int group = HdrSize + (i / 7) * 8;
                int bit = 1 << (i % 7);
                _Bytes[group] = (byte)((_Data[i] & 0x80) != 0 ? _Bytes[group] | bit : _Bytes[group] & ~bit);
                _Bytes[group + 1 + i % 7] = (byte)(_Data[i] & 0x7F);
            }
            _Bytes[_Bytes.Length - 2] = Checksum();
        }

        /// <summary>
        /// The low 7 bits of the sum of the bytes from the type code to the end of the payload.
        /// </summary>
        private byte Checksum()
        {
            int sum = 0;
            for (int i = 5; i < _Bytes.Length - 2; i++)
            {
                sum += _Bytes[i];
            }
            return (byte)(sum & 0x7F);
        }
        #endregion
    }
}
