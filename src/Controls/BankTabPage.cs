/*
 * Shows one Bank as a BankGrid: a top header row of bar numbers, a left header column of track
 * headers, and one row for each of the 8 tracks of each of the 8 parts, 64 rows in all. The grid
 * is created empty in the constructor and is filled only when the Bank property is set, which
 * calls RenderGrid. RenderGrid resizes the grid, then reuses every cell that already has the right
 * type, calling RenderCell on reused track and bar cells, and allocates new cells only where the
 * type differs. The column count follows the bank's longest pattern, with a floor of 16 bars, and
 * OnResize keeps the grid filling the page with equal margins.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using P3.V4;
using Utilities;
using Math = System.Math;

namespace P3Tools2.Controls
{
    public class BankTabPage : TabPage
    {
        // 1 for the header row (on top)
        private const int RowHeaderCount = 1;

        // for the track headers (to the left)
        private const int ColHeaderCount = 1;

        // the maximum number of Bars per Pattern
        private const int MaxBarsPerPattern = 16;

        // the maximum number of Parts per Bank
        private const int MaxPartsPerBank = 8;

        // the maximum tracks per part
        public const int MaxTracksPerPart = 8;

        /// <summary>
        /// Only stored here; the context menu handlers in BarCellController reach it through
        /// grid.BankTabPage and call its Refresh after each edit.
        /// </summary>
        private VisualP3Manager _VisualP3Manager;

        private Bank _Bank;
        private BankGrid _Grid;

        public BankTabPage()
        {
            InitGrid();
        }

        /// <summary>
        /// Only stores the bank; nothing is rendered until the Bank property is set.
        /// </summary>
        public BankTabPage(Bank bank)
        {
            _Bank = bank;
            InitGrid();
        }

        private void InitGrid()
        {
            // Passing this page lets cell handlers find their way back to it through
            // BankGrid.BankTabPage.
            _Grid = new BankGrid(this);
            Controls.Add(_Grid);
        }

        public VisualP3Manager VisualP3Manager
        {
            get { return _VisualP3Manager; }
            set { _VisualP3Manager = value; }
        }

        public Bank Bank
        {
            get
            {
                return _Bank;
            }
            // Setting the property always re-renders, even when the same bank is assigned again.
            set
            {
                _Bank = value;
                RenderGrid();
            }
        }

        public BankGrid Grid
        {
            get { return _Grid; }
        }

        /// <summary>
        /// Renders the GridBank based on the View and BankNum
        /// </summary>
        private void RenderGrid()
        {
            // Runs with the page's Font before any cell is built or re-rendered.
            Singleton<ViewCtrlrCache>.Instance.Initialize(Font);

            // For a bank whose longest pattern is 24 bars this gives 1 + 64 = 65 rows and 1 + 24 =
            // 25 columns; with no bank it gives 65 by 17.
            _Grid.Redim(TotalRows(), TotalColumns());
            _Grid.FixedColumns = ColHeaderCount;
            _Grid.FixedRows = RowHeaderCount;

            int row = 0;
            int col = 0;

            //----------------------------------------------------
            // top left corner cell
            //----------------------------------------------------
            if (!(_Grid[row, col] is HdrCell))
            {
                _Grid[row, col] = new HdrCell(this);
            }

            // With no bank the corner cell and the tab Text keep whatever they held before.
            if (_Bank != null)
            {
                // BankNum is zero-based, so bank 0 is shown as "Bank 1".
                var hdr = string.Format("Bank {0}", _Bank.BankNum + 1);
                ((HdrCell) _Grid[row, col]).Value = hdr;
                Text = hdr;
            }

            //----------------------------------------------------
            // row[0] barnum headers
            //----------------------------------------------------
            col = 1;
            for (; col < _Grid.Columns.Count; col++)
            {
                if (!(_Grid[row, col] is BarHdrCell))
                {
                    // Column 0 is the track header column, so grid column 1 shows bar 0.
                    _Grid[row, col] = new BarHdrCell(this, col - 1);
                }
            }
            row++;


            //----------------------------------------------------
            // subsequent TrackOfPart rows...
            //----------------------------------------------------
            for (int part = 0; part < MaxPartsPerBank; part++)
            {
                // Rows are filled part by part, so a track lands on row 1 + part * 8 +
                // trackOfPart; part 2, track 3 is row 20.
                for (int trackOfPart = 0; trackOfPart < MaxTracksPerPart; trackOfPart++)
                {
                    col = 0;
                    for (; col < _Grid.ColumnsCount; col++)
                    {

                        if (col == 0)
                        {
                            if (!(_Grid[row, col] is TrackHdrCell))
                            {
                                _Grid[row, col] = new TrackHdrCell(this, part, trackOfPart);
                            }
                            else
                            {
                                ((TrackHdrCell) _Grid[row, col]).RenderCell();
                            }
                        }
                        else
                        {
                            if (!(_Grid[row, col] is BarCell))
                            {
                                // As in the header row, col - 1 is the zero-based bar number.
                                _Grid[row, col] = new BarCell(this, part, trackOfPart, col - 1);
                            }

                            // it's cheaper to call this method again, if possible, than allocate another cell
                            else
                            {
                                ((BarCell) _Grid[row, col]).RenderCell();
                            }
                        }
                    }
                    row++;
                }
            }

            //----------------------------------------------------
            //resize col 0 to fit track text
            //----------------------------------------------------
            _Grid.Columns[0].Width = 120;
        }

        private int TotalColumns()
        {
            return ColHeaderCount + TotalBankColumns();
        }

        private int TotalRows()
        {
            return RowHeaderCount + TotalBankRows();
        }

        private int TotalBankColumns()
        {
            int max = MaxBarsPerPattern; // Universal Patterns are 16 bars long

            // Without a bank the grid shows the 16-bar minimum.
            if (_Bank != null)
            {
                // Extended Patterns can be as little as 1 bar and as large as 128 bars
                max = Math.Max(MaxBarsPerPattern, _Bank.LengthOfLongestPattern);
            }

            return max;
        }

        private int TotalBankRows()
        {
            // 8 tracks times 8 parts gives 64 track rows.
            const int count = MaxTracksPerPart*MaxPartsPerBank;
            return count;
        }

        protected override void OnResize(System.EventArgs eventargs)
        {
            base.OnResize(eventargs);

            // Subtracting twice the left offset leaves the same margin on the right as on the
            // left; with Left 3 on a 500-pixel page the grid is 494 wide.
            _Grid.Width = Width - (_Grid.Left*2);
            _Grid.Height = Height - (_Grid.Top*2);
        }
    }
}
