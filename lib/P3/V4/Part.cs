using P3.Pkts;

namespace P3.V4
{
    /// <summary>
    /// One part of a bank: Data[0..6] its own settings, then three bytes a track: the slot of the
    /// pattern it plays (0 its own slot, else the slot plus one) and that pattern's loop points.
    /// </summary>
    public class Part : Pkt
    {
        private const int TrackDataStart = 7;
        private const int TrackDataSize = 3;

        private Bank _Bank;
        private Track[] _Tracks = new Track[8];

        public Part(Pkt pkt)
            : base(pkt.Bytes)
        {
            for (int track = 0; track < _Tracks.Length; track++)
            {
                _Tracks[track] = new Track(this, track);
            }
        }

        public int PartNum { get { return Bytes[8]; } }

        public Bank Bank
        {
            get { return _Bank; }
            internal set { _Bank = value; }
        }

        public Track this[int track]
        {
            get { return _Tracks[track]; }
        }

        internal int GetSlot(int track)
        {
            byte slot = Data[TrackDataStart + track * TrackDataSize];
            return slot == 0 ? _Tracks[track].OwnSlot : slot - 1;
        }

        internal void SetSlot(int track, int slot)
        {
            Data[TrackDataStart + track * TrackDataSize] = (byte)(slot == _Tracks[track].OwnSlot ? 0 : slot + 1);
        }

        internal byte[] GetLoopBytes(int track)
        {
            int idx = TrackDataStart + track * TrackDataSize + 1;
            return new byte[] { Data[idx], Data[idx + 1] };
        }

        internal void SetLoopBytes(int track, byte[] loop)
        {
            loop.CopyTo(Data, TrackDataStart + track * TrackDataSize + 1);
        }
    }
}
