/*
 * Builds and holds one set of SourceGrid views, plus a controller, that grid cells share instead
 * of each creating their own; BarCell reaches it through Singleton<ViewCtrlrCache>.Instance.
 * Initialize must run first. Until then every view accessor returns null, and the indexed ones
 * throw on their null arrays. The build starts with a bordered base view, creates the header,
 * background and bar views from it, and gives each its own colour. The indexed accessors cycle
 * through the colour tables by part or track number, so consecutive parts or tracks take the
 * colours in turn.
 */
namespace P3Tools2.Controls
{
    using System.Drawing;
    using DevAge.Drawing;
    using SourceGrid;
    using SourceGrid.Cells.Views;
    using SourceGrid.Cells.Controllers;

    class ViewCtrlrCache
    {
        #region static
        /// <summary>
        /// The length of each colour table sets how many views its matching array gets, and so the
        /// cycle length of its accessor.
        /// </summary>
        static Color[] _TrackHdrColors = new Color[]
        {
            SystemColors.Control,
            Color.DarkGray
        };
        static Color[] _TrackBackgroundColors = new Color[]
        {
            Color.Beige,
            Color.LightGray
        };
        static Color[] _BarLoopColors = new Color[]
        {
            Color.IndianRed, Color.DarkOrange,
            Color.SeaGreen, Color.SteelBlue
        };
        static Color[] _BarColors = new Color[]
        {
            Color.LightCoral, Color.Orange,
            Color.LightGreen, Color.LightBlue
        };
        #endregion static

        // Views
        private Cell _ViewBankPageCell;
        private Cell _ViewHdrCell;
        private Cell _ViewBarHdrCell;
        /// <summary>
        /// Each array holds one view per entry of its matching colour table, at the same index.
        /// </summary>
        private Cell[] _ViewTrackHdrCell;
        private Cell[] _ViewTrackBackgroundCell;
        private Cell[] _ViewBarLoopCell;
        private Cell[] _ViewBarCell;
        private Cell _ViewGhostBarLoopCell;
        private Cell _ViewGhostBarCell;
        private Cell _ViewMasterBarLoopCell;
        private Cell _ViewMasterBarCell;
        // Controllers
        private Unselectable _CtrlrUnselectable = new Unselectable();

        public ViewCtrlrCache()
        { }

        /// <summary>
        /// Only the first call builds anything, detected by the still-null base view. Later calls,
        /// even with another font, leave the existing views unchanged.
        /// </summary>
        public void Initialize(Font font)
        {
            if (_ViewBankPageCell == null)
            {
                // A gray one-pixel line forms the border of the base view. Every other view here
                // is created from that base view, either directly or through the header view.
                BorderLine border = new BorderLine(Color.Gray, 1f);
                RectangleBorder gridCellBorder = new RectangleBorder(border, border);
                _ViewBankPageCell = new Cell();
                _ViewBankPageCell.Border = gridCellBorder;

                _ViewHdrCell = new Cell(_ViewBankPageCell);
                _ViewHdrCell.BackColor = SystemColors.Control;
                // Header text uses a bold variant of the supplied font, and the bar header also
                // centres its text.
                _ViewHdrCell.Font = new Font(font, FontStyle.Bold);
                _ViewBarHdrCell = new Cell(_ViewHdrCell);
                _ViewBarHdrCell.TextAlignment = DevAge.Drawing.ContentAlignment.MiddleCenter;
                _ViewTrackHdrCell = new Cell[_TrackHdrColors.Length];
                for (int idx = 0; idx < _ViewTrackHdrCell.Length; idx++)
                {
                    _ViewTrackHdrCell[idx] = new Cell(_ViewHdrCell);
                    _ViewTrackHdrCell[idx].BackColor = _TrackHdrColors[idx];
                }
                _ViewTrackBackgroundCell = new Cell[_TrackBackgroundColors.Length];
                for (int idx = 0; idx < _ViewTrackBackgroundCell.Length; idx++)
                {
                    _ViewTrackBackgroundCell[idx] = new Cell(_ViewBankPageCell);
                    _ViewTrackBackgroundCell[idx].BackColor = _TrackBackgroundColors[idx];
                }
                _ViewBarLoopCell = new Cell[_BarLoopColors.Length];
                for (int idx = 0; idx < _ViewBarLoopCell.Length; idx++)
                {
                    _ViewBarLoopCell[idx] = new Cell(_ViewBankPageCell);
                    _ViewBarLoopCell[idx].BackColor = _BarLoopColors[idx];
                }
                _ViewBarCell = new Cell[_BarColors.Length];
                for (int idx = 0; idx < _ViewBarCell.Length; idx++)
                {
                    _ViewBarCell[idx] = new Cell(_ViewBankPageCell);
                    _ViewBarCell[idx].BackColor = _BarColors[idx];
                }
                // These fixed-colour views are the ones BarCell uses for bars. It picks among them
                // by ghost flag and loop range, not by track number.
                _ViewGhostBarLoopCell = new Cell(_ViewBankPageCell);
                _ViewGhostBarLoopCell.BackColor = Color.MediumSeaGreen;
                _ViewGhostBarCell = new Cell(_ViewBankPageCell);
                _ViewGhostBarCell.BackColor = Color.LightGreen;
                _ViewMasterBarLoopCell = new Cell(_ViewBankPageCell);
                _ViewMasterBarLoopCell.BackColor = Color.LightCoral;
                _ViewMasterBarCell = new Cell(_ViewBankPageCell);
                _ViewMasterBarCell.BackColor = Color.LightSalmon;
            }
        }

        public Cell ViewBankPageCell { get { return _ViewBankPageCell; } }
        public Cell ViewHdrCell { get { return _ViewHdrCell; } }
        public Cell ViewBarHdrCell { get { return _ViewBarHdrCell; } }
        public Cell ViewTrackHdrCell(int partNum)
        {
            // The argument must be non-negative, since a negative remainder would index before the
            // array. For example, part 3 with two colours gives index 1, a DarkGray header.
            return _ViewTrackHdrCell[partNum % _ViewTrackHdrCell.Length];
        }
        public Cell ViewTrackBackgroundCell(int partNum)
        {
            // This cycles the same way as the header: part 4 gives index 0 (Beige) and part 5
            // gives index 1 (LightGray).
            return _ViewTrackBackgroundCell[partNum % _ViewTrackBackgroundCell.Length];
        }
        public Cell ViewBarLoopCell(int trackNum)
        {
            // This cycles through four colours: track 5 gives 5 % 4 = 1, DarkOrange.
            return _ViewBarLoopCell[trackNum % _ViewBarLoopCell.Length];
        }
        public Cell ViewBarCell(int trackNum)
        {
            // Indexes match ViewBarLoopCell, so track 5 gets Orange, the plain counterpart of its
            // DarkOrange loop colour.
            return _ViewBarCell[trackNum % _ViewBarCell.Length];
        }
        public Cell ViewGhostBarLoopCell { get { return _ViewGhostBarLoopCell; } }
        public Cell ViewGhostBarCell { get { return _ViewGhostBarCell; } }
        public Cell ViewMasterBarLoopCell { get { return _ViewMasterBarLoopCell; } }
        public Cell ViewMasterBarCell { get { return _ViewMasterBarCell; } }

        /// <summary>
        /// Every call returns the same controller instance, so cells that add it share one object.
        /// </summary>
        public Unselectable CtrlrUnselectable { get { return _CtrlrUnselectable; } }
    }
}
