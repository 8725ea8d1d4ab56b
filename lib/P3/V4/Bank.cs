/*
 * Holds a bank as 8 Part packets plus 64 Pattern slots, each slot a list of Bar packets. Each
 * part's payload records, for every track, which slot it plays and that pattern's loop points.
 * Assigning a part through the indexer copies those loop points into the patterns, and
 * PacketSequence copies them back before the parts are sent. Patterns fill from received bars
 * through StoreBarInPattern, and Optimize and the Track edits move patterns between slots.
 */
using System.Collections.Generic;
using System.Linq;
using P3.Pkts;

namespace P3.V4
{
    /// <summary>
    /// One of a unit's 16 banks: 8 parts of 8 tracks, and 64 pattern slots, index part*8+track.
    /// </summary>
    public class Bank : Pkt
    {
        private Part[] _Parts = new Part[8];
        private Pattern[] _Patterns = new Pattern[64];
        private P3 _P3;

        public Bank()
            : base(PacketType.Bank)
        {
            Init();
        }

        public Bank(Pkt pkt)
            : base(pkt.Bytes)
        {
            Init();
        }

        private void Init()
        {
            // The patterns must exist before the parts are set, because the indexer writes loop
            // points into them.
            for (int slot = 0; slot < _Patterns.Length; slot++)
            {
                _Patterns[slot] = new Pattern();
            }
            for (int part = 0; part < _Parts.Length; part++)
            {
                this[part] = new Part(new Pkt(PacketType.Part));
            }
        }

        /// <summary>
        /// Read from the address byte, which Encode never overwrites.
        /// </summary>
        public int BankNum { get { return Bytes[8]; } }

        public P3 P3
        {
            get { return _P3; }
            internal set { _P3 = value; }
        }

        /// <summary>
        /// Set: the part takes that number, and the loop points it holds for its masters' patterns.
        /// </summary>
        public Part this[int part]
        {
            get { return _Parts[part]; }
            set
            {
                // Must come before the loop, since each track's OwnSlot is computed from this
                // PartNum.
                value.Bytes[8] = (byte)part;
                value.Bank = this;
                _Parts[part] = value;
                for (int track = 0; track < 8; track++)
                {
                    // Only a master reads its loop points from here, because a ghost's own slot is
                    // kept empty.
                    if (!value[track].IsGhost)
                    {
                        _Patterns[value[track].OwnSlot].LoopBytes = value.GetLoopBytes(track);
                    }
                }
            }
        }

        public Pattern[] Patterns { get { return _Patterns; } }

        internal IEnumerable<Track> Tracks
        {
            // Part-major order, so the nth track is the one whose own slot is n.
            get { return _Parts.SelectMany(part => Enumerable.Range(0, 8).Select(track => part[track])); }
        }

        internal Track TrackAt(int slot)
        {
            // Slot 19, for example, is part 2, track 3.
            return _Parts[slot / 8][slot % 8];
        }

        /// <summary>
        /// The bar's address bytes say which slot (Bytes[8]) and bar (Bytes[9]).
        /// </summary>
        public void StoreBarInPattern(Bar bar)
        {
            // The modulo keeps an out-of-range address inside the array; 70 lands in slot 6.
            Pattern pattern = _Patterns[bar.Bytes[8] % _Patterns.Length];
            int barNum = bar.Bytes[9];
            if (pattern.Count <= barNum)
            {
                // Growing the count pads with zeroed bars, so bar 5 of an empty pattern leaves
                // bars 0 to 4 blank.
                pattern.Count = barNum + 1;
            }
            pattern[barNum] = bar;
        }

        /// <summary>
        /// The Bank packet, the Bar packets, the 8 Part packets, then a BankConfig that closes the
        /// bank.
        /// </summary>
        public List<Pkt> PacketSequence
        {
            get
            {
                List<Pkt> sequence = new List<Pkt>();
                sequence.Add(this);
                for (int slot = 0; slot < _Patterns.Length; slot++)
                {
                    for (int barNum = 0; barNum < _Patterns[slot].Count; barNum++)
                    {
                        Bar bar = _Patterns[slot][barNum];
                        // The address bytes are rewritten from the bar's position, so moved or
                        // padded bars go out correctly.
                        bar.Bytes[8] = (byte)slot;
                        bar.Bytes[9] = (byte)barNum;
                        sequence.Add(bar);
                    }
                }
                foreach (Part part in _Parts)
                {
                    for (int track = 0; track < 8; track++)
                    {
                        // A ghost takes its master's loop points, because Pattern resolves through
                        // its slot.
                        part.SetLoopBytes(track, part[track].Pattern.LoopBytes);
                    }
                    sequence.Add(part);
                }
                Pkt bankConfig = new Pkt(PacketType.BankConfig);
                bankConfig.Bytes[8] = (byte)BankNum;
                sequence.Add(bankConfig);
                return sequence;
            }
        }

        public int LengthOfLongestPattern
        {
            get { return _Patterns.Max(pattern => pattern.Count); }
        }

        /// <summary>
        /// A pattern shared by ghosts counts once.
        /// </summary>
        public int CountOfBars
        {
            // Ghosts add nothing, because their own slots stay empty.
            get { return _Patterns.Sum(pattern => pattern.Count); }
        }

        /// <summary>
        /// A master whose pattern equals that of an earlier master becomes its ghost, with its own
        /// ghosts.
        /// </summary>
        public void Optimize()
        {
            for (int slot = 0; slot < _Patterns.Length; slot++)
            {
                // The condition is checked on every pass, so once this slot is merged and emptied,
                // the inner loop stops.
                for (int earlier = 0; earlier < slot && IsMasterSlot(slot); earlier++)
                {
                    if (IsMasterSlot(earlier) && _Patterns[earlier].IsEqualTo(_Patterns[slot]))
                    {
                        // ToList takes a snapshot, since setting Slot changes what the Where would
                        // match.
                        foreach (Track track in Tracks.Where(t => t.Slot == slot).ToList())
                        {
                            track.Slot = earlier;
                        }
                        _Patterns[slot] = new Pattern();
                    }
                }
            }
        }

        private bool IsMasterSlot(int slot)
        {
            // A slot counts as a master only if it has bars and its own track plays it.
            return _Patterns[slot].Count > 0 && !TrackAt(slot).IsGhost;
        }

        /// <summary>
        /// A copy that shares nothing with this bank.
        /// </summary>
        public Bank DeepClone()
        {
            // The Pkt constructor clones the bytes, and Init gives the clone fresh parts and
            // patterns.
            Bank clone = new Bank(this);
            for (int part = 0; part < _Parts.Length; part++)
            {
                clone[part] = new Part(_Parts[part]);
            }
            for (int slot = 0; slot < _Patterns.Length; slot++)
            {
                // Runs after the parts are set, so these copies replace the patterns the indexer
                // wrote loop points into.
                clone._Patterns[slot] = _Patterns[slot].DeepClone();
            }
            return clone;
        }
    }
}
