/*
 * Holds one unit's memory as a Config packet and 16 banks. The indexer stamps each stored bank
 * with its number and its owner. PacketSequence flattens the whole unit in Config-then-banks
 * order, and enumeration walks the banks 0 to 15.
 */
using System.Collections;
using System.Collections.Generic;
using P3.Pkts;

namespace P3.V4
{
    /// <summary>
    /// A unit's memory: its Config and 16 banks, 0 to 15.
    /// </summary>
    public class P3 : IEnumerable<Bank>
    {
        private Bank[] _Banks = new Bank[16];
        /// <summary>
        /// Starts from a new Config packet of PacketType.Config until a real one is assigned.
        /// </summary>
        private Config _Config = new Config(new Pkt(PacketType.Config));
        private int _P3Num;

        public P3()
        {
            for (int bank = 0; bank < _Banks.Length; bank++)
            {
                // Goes through the indexer so that each bank gets its number and its owner.
                this[bank] = new Bank();
            }
        }

        public int P3Num
        {
            get { return _P3Num; }
            set { _P3Num = value; }
        }

        public Config Config
        {
            get { return _Config; }
            set { _Config = value; }
        }

        /// <summary>
        /// Set: the bank takes that number and this owner.
        /// </summary>
        public Bank this[int bank]
        {
            get { return _Banks[bank]; }
            set
            {
                // Byte 8 of the bank's bytes carries its number: storing at index 3 sets Bytes[8]
                // to 3, whatever number the bank had before.
                value.Bytes[8] = (byte)bank;
                value.P3 = this;
                _Banks[bank] = value;
            }
        }

        /// <summary>
        /// The Config packet, then each bank's PacketSequence.
        /// </summary>
        public List<Pkt> PacketSequence
        {
            get
            {
                List<Pkt> sequence = new List<Pkt>();
                // The Config is added as a Pkt, ahead of all bank packets.
                sequence.Add(_Config);
                foreach (Bank bank in _Banks)
                {
                    sequence.AddRange(bank.PacketSequence);
                }
                return sequence;
            }
        }

        public IEnumerator<Bank> GetEnumerator()
        {
            // The array is cast to IEnumerable<Bank> for a generic enumerator, since an array's
            // own GetEnumerator is non-generic.
            return ((IEnumerable<Bank>)_Banks).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
