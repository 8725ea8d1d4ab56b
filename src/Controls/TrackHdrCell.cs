/*
 * Builds the text of a grid header cell that names one part and track, shown 1-based, and for a
 * ghost track also names its master track's part and track. The Bank, Part, Track and Pattern
 * properties resolve each other in a chain from the owning bank page, and each returns null as
 * soon as any link is missing. RenderCell recomputes the text and redraws the cell only when the
 * text has changed.
 */
using SourceGrid.Cells;
using SourceGrid.Cells.Views;
using SourceGrid.Cells.Controllers;
using System.Windows.Forms;
using P3;
using P3.V4;
using P3Tools2.Controls;
using Utilities;
using DKJControls;

namespace P3Tools2.Controls
{
    public class TrackHdrCell : HdrCell
    {
        /// <summary>
        /// A value of -1 marks the index as unset, and SetDefaultView then leaves the view
        /// unchanged.
        /// </summary>
        private int _PartNum = -1;
        private int _TrackNum = -1;

        public TrackHdrCell(BankTabPage bankPage, int partNum, 
            int trackNum)
            : base(bankPage)
        {
            _PartNum = partNum;
            _TrackNum = trackNum;
            SetDefaultView();
            Value = GetCellValue();
        }

        public override void SetDefaultView()
        {
            if (_PartNum >= 0)
            {
                View = Singleton<ViewCtrlrCache>.Instance.ViewTrackHdrCell(_PartNum);
            }
        }

        public void RenderCell()
        {
            string oldValue = Value.ToString();
            string newValue = GetCellValue();
            // Comparing the old and new text avoids invalidating, and so repainting, a cell whose
            // label is the same.
            if (oldValue != newValue)
            {
                Value = newValue;
                Grid.InvalidateCell(this);
            }
        }

        private string GetCellValue()
        {
            string s = "";

            P3.V4.Track trk = Track;

            // A missing track is labelled like a normal one; for example, part index 0 and track
            // index 2 give "P:1 T:3".
            if (trk == null || !trk.IsGhost)
            {
                s = string.Format("P:{0} T:{1}", 
                    _PartNum + 1, _TrackNum + 1);
            }
            else
            {
                P3.V4.Track masterTrack = trk.MasterTrack;
                // A ghost track without a master track leaves the label as an empty string.
                if (masterTrack != null)
                {
                    // For example, if the ghost track is at indexes 0 and 2 and its master at 1
                    // and 0, the label is "P:1 T:3   [P:2 T:1]".
                    s = string.Format("P:{0} T:{1}   [P:{2} T:{3}]",
                        _PartNum + 1, _TrackNum + 1,
                        masterTrack.Part.PartNum + 1,
                        masterTrack.TrackNum + 1);                      
                }
            }

            return s;
        }

        public P3.V4.Bank Bank
        {
            get
            {
                P3.V4.Bank value = null;

                BankTabPage page = BankPage;
                if (page != null)
                {
                    value = page.Bank;
                }

                return value;
            }
        }

        public P3.V4.Part Part
        {
            get
            {
                P3.V4.Part value = null;
                P3.V4.Bank bank = Bank;
                if (bank != null)
                {
                    value = bank[_PartNum];
                }

                return value;
            }
        }

        public P3.V4.Track Track
        {
            get
            {
                P3.V4.Track value = null;
                P3.V4.Part part = Part;
                if (part != null)
                {
                    value = part[_TrackNum];
                }

                return value;
            }
        }

        public P3.V4.Pattern Pattern
        {
            get
            {
                P3.V4.Pattern value = null;
                P3.V4.Track track = Track;
                if (track != null)
                {
                    value = track.Pattern;
                }
                return value;
            }
        }
    }
}
