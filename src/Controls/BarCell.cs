/*
 * Represents one bar slot of a bank grid and picks its look from its part, track and bar numbers.
 * The Bank, Part, Track, Pattern and Bar properties walk down from the owning page one level at a
 * time. Each yields null when the level above is null, so a missing link anywhere ends in a null
 * Bar. GetView turns that result into one of the shared views held by the ViewCtrlrCache
 * singleton. RenderCell recomputes the view and repaints the cell only when it changes.
 */
namespace P3Tools2.Controls
{
    using System;
    using P3.V4;
    using SourceGrid;
    using SourceGrid.Cells.Views;
    using Utilities;

    public class BarCell : BankCell
    { // derivative of BankCell specialized for a Bar in a Track in a Part in a Bank
        /// <summary>
        /// These start at -1 and are set once, in the constructor. They are still -1 while the base
        /// constructor runs, because it calls SetDefaultController before this constructor's body
        /// assigns them.
        /// </summary>
        private int _PartNum = -1;
        private int _TrackNum = -1;
        private int _BarNum = -1;

        public BarCell(BankTabPage bankPage, int partNum, int trackNum, int barNum)
            : base(bankPage)
        {
            _PartNum = partNum;
            _TrackNum = trackNum;
            _BarNum = barNum;
            // The view is chosen here rather than in SetDefaultView because GetView needs the
            // numbers stored just above.
            View = GetView();
        }

        public int PartNum { get { return _PartNum; } }
        public int TrackNum { get { return _TrackNum; } }
        public int BarNum { get { return _BarNum; } }

        public override void SetDefaultController()
        {
            this.AddController(new BarCellController(this));
        }

        public void RenderCell()
        {
            SourceGrid.Cells.Views.Cell newView = GetView();
            // Views are shared cache objects, so a reference comparison is enough. An unchanged
            // view causes no reassignment and no repaint.
            if (View != newView)
            {
                View = newView;
                Grid.InvalidateCell(this);
            }
        }

        private Cell GetView()
        {
            Cell view = null;
            // A non-null Bar means Track and Pattern were found too, so both are used below
            // without further checks.
            if (Bar != null)
            {
                Pattern pattern = Pattern;
                // The loop range is inclusive at both ends. With LoopStart 2 and LoopEnd 5, bars 2
                // to 5 get a loop view and bar 6 gets a plain one.
                if (_BarNum >= pattern.LoopStart && _BarNum <= pattern.LoopEnd)
                {
                    if (Track.IsGhost)
                    {
                        view = Singleton<ViewCtrlrCache>.Instance.ViewGhostBarLoopCell;
                    }
                    else
                    {
                        view = Singleton<ViewCtrlrCache>.Instance.ViewMasterBarLoopCell;
                    }
                }
                else
                {
                    if (Track.IsGhost)
                    {
                        view = Singleton<ViewCtrlrCache>.Instance.ViewGhostBarCell;
                    }
                    else
                    {
                        view = Singleton<ViewCtrlrCache>.Instance.ViewMasterBarCell;
                    }
                }
            }
            else
            {
                // When there is no bar at this position, for example bar 8 of a 6-bar pattern, the
                // cell shows its part's background colour instead.
                view = Singleton<ViewCtrlrCache>.Instance.ViewTrackBackgroundCell(_PartNum);
            }
            return view;
        }


        public Bank Bank
        {
            get
            {
                Bank bank = null;
                BankTabPage bankPage = this.BankPage;
                if (bankPage != null)
                {
                    bank = bankPage.Bank;
                }
                return bank;
            }
        }

        public Part Part
        {
            get
            {
                Part part = null;
                Bank bank = Bank;
                if (bank != null)
                {
                    part = bank[_PartNum];
                }
                return part;
            }
        }

        public Track Track
        {
            get
            {
                Track track = null;
                Part part = Part;
                if (part != null)
                {
                    track = part[_TrackNum];
                }
                return track;
            }
        }

        public Pattern Pattern
        {
            get
            {
                Pattern pattern = null;
                Track track = Track;
                if (track != null)
                {
                    pattern = track.Pattern;
                }
                return pattern;
            }
        }

        public Bar Bar
        {
            get
            {
                Bar bar = null;
                Pattern pattern = Pattern;
                // Bar numbers at or beyond the pattern length yield null rather than indexing past
                // the end.
                if (pattern != null && _BarNum < pattern.Count)
                {
                    bar = pattern[_BarNum];
                }
                return bar;
            }
        }
    }
}
