using System.Collections.Generic;
using System.Linq;

namespace P3.V4
{
    /// <summary>
    /// The bars that a track plays, with loop points; LoopEnd is inclusive and an unset loop spans
    /// all bars.
    /// </summary>
    public class Pattern
    {
        private List<Bar> _Bars = new List<Bar>();
        private int _LoopStart;
        // -1: unset, the loop ends at the last bar
        private int _LoopEnd = -1;

        public int Count
        {
            get { return _Bars.Count; }
            set
            {
                if (value < _Bars.Count)
                {
                    _Bars.RemoveRange(value, _Bars.Count - value);
                }
                while (_Bars.Count < value)
                {
                    _Bars.Add(new Bar());
                }
            }
        }

        public Bar this[int bar]
        {
            get { return _Bars[bar]; }
            set { _Bars[bar] = value; }
        }

        public void Add(Bar bar)
        {
            _Bars.Add(bar);
        }

        public int LoopStart
        {
            get { return _LoopStart; }
            set { _LoopStart = value; }
        }

        public int LoopEnd
        {
            get { return _LoopEnd < 0 ? Count - 1 : _LoopEnd; }
            set { _LoopEnd = value; }
        }

        /// <summary>
        /// The loop points as a Part packet keeps them: the start, and the end plus one (0 unset).
        /// </summary>
        internal byte[] LoopBytes
        {
            get { return new byte[] { (byte)_LoopStart, (byte)(_LoopEnd + 1) }; }
            set
            {
                _LoopStart = value[0];
                _LoopEnd = value[1] - 1;
            }
        }

        public Pattern DeepClone()
        {
            Pattern clone = new Pattern();
            foreach (Bar bar in _Bars)
            {
                clone.Add(new Bar(bar));
            }
            clone.LoopBytes = LoopBytes;
            return clone;
        }

        /// <summary>
        /// Equal bar for bar, with the same loop points.
        /// </summary>
        public bool IsEqualTo(Pattern other)
        {
            return Count == other.Count && LoopStart == other.LoopStart && LoopEnd == other.LoopEnd
                && _Bars.Zip(other._Bars, (a, b) => a.Data.SequenceEqual(b.Data)).All(same => same);
        }
    }
}
