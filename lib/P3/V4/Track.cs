using System.Collections.Generic;
using System.Linq;

namespace P3.V4
{
    /// <summary>
    /// A track of a part. It plays the pattern in its own slot of the bank (a master), or the one
    /// in another track's slot (a ghost); a ghost's own slot stays empty.
    /// </summary>
    public class Track
    {
        private Part _Part;
        private int _TrackNum;

        public Track(Part part, int trackNum)
        {
            _Part = part;
            _TrackNum = trackNum;
        }

        public Part Part { get { return _Part; } }
        public int TrackNum { get { return _TrackNum; } }

        public Pattern Pattern { get { return Bank.Patterns[Slot]; } }

        public bool IsGhost { get { return Slot != OwnSlot; } }

        /// <summary>
        /// The track whose slot holds the pattern this track plays.
        /// </summary>
        public Track MasterTrack { get { return Bank.TrackAt(Slot); } }

        internal int OwnSlot { get { return _Part.PartNum * 8 + _TrackNum; } }

        internal int Slot
        {
            get { return _Part.GetSlot(_TrackNum); }
            set { _Part.SetSlot(_TrackNum, value); }
        }

        private Bank Bank { get { return _Part.Bank; } }

        private List<Track> Ghosts
        {
            get { return Bank.Tracks.Where(t => t != this && t.Slot == OwnSlot).ToList(); }
        }

        #region Edits
        /// <summary>
        /// This track plays nothing: a ghost just lets go; a master's ghosts keep the pattern, which
        /// moves to the first of them, and the others ghost that one.
        /// </summary>
        public void DeletePattern()
        {
            if (!IsGhost)
            {
                List<Track> ghosts = Ghosts;
                if (ghosts.Count > 0)
                {
                    Bank.Patterns[ghosts[0].OwnSlot] = Pattern;
                    foreach (Track ghost in ghosts)
                    {
                        ghost.Slot = ghosts[0].OwnSlot;
                    }
                }
                Bank.Patterns[OwnSlot] = new Pattern();
            }
            Slot = OwnSlot;
        }

        public void PastePatternAsNewWithMove(Track src)
        {
            Pattern copy = src.Pattern.DeepClone();
            DeletePattern();
            Bank.Patterns[OwnSlot] = copy;
        }

        /// <summary>
        /// This track's ghosts play the copy too.
        /// </summary>
        public void PastePatternAsNewWithAdopt(Track src)
        {
            Pattern copy = src.Pattern.DeepClone();
            if (IsGhost)
            {
                DeletePattern();
            }
            Bank.Patterns[OwnSlot] = copy;
        }

        /// <summary>
        /// This track plays src's pattern; from another bank it gets a copy.
        /// </summary>
        public void PastePatternAsGhostWithMove(Track src)
        {
            if (src.Bank != Bank)
            {
                PastePatternAsNewWithMove(src);
                return;
            }
            DeletePattern();
            Slot = src.MasterTrack.OwnSlot;
        }

        /// <summary>
        /// This track and its ghosts all play src's pattern; from another bank they get a copy.
        /// </summary>
        public void PastePatternAsGhostWithAdopt(Track src)
        {
            if (src.Bank != Bank)
            {
                PastePatternAsNewWithAdopt(src);
                return;
            }
            int target = src.MasterTrack.OwnSlot;
            if (target != OwnSlot)
            {
                if (!IsGhost)
                {
                    foreach (Track ghost in Ghosts)
                    {
                        ghost.Slot = target;
                    }
                    Bank.Patterns[OwnSlot] = new Pattern();
                }
                Slot = target;
            }
        }

        /// <summary>
        /// A ghost takes its pattern into its own slot; the old master and the other ghosts now
        /// ghost this track.
        /// </summary>
        public void MakeMeMaster()
        {
            if (IsGhost)
            {
                int oldSlot = Slot;
                Bank.Patterns[OwnSlot] = Bank.Patterns[oldSlot];
                Bank.Patterns[oldSlot] = new Pattern();
                foreach (Track track in Bank.Tracks.Where(t => t.Slot == oldSlot).ToList())
                {
                    track.Slot = OwnSlot;
                }
            }
        }
        #endregion
    }
}
