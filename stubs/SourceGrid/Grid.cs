// Stand-in for SourceGrid's Grid, which NuGet does not serve here: only the members that the
// program calls. It draws its cells, keeps its fixed rows and columns in place while the rest
// scrolls, and hands mouse-downs to the clicked cell's controllers.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SourceGrid.Cells.Controllers;

namespace SourceGrid
{
    public struct Position
    {
        private int _Row;
        private int _Column;

        public Position(int row, int column)
        {
            _Row = row;
            _Column = column;
        }

        public int Row { get { return _Row; } }
        public int Column { get { return _Column; } }
    }

    /// <summary>
    /// The grid that hands a cell's event to its controllers.
    /// </summary>
    public class CellContext
    {
        private Grid _Grid;

        public CellContext(Grid grid)
        {
            _Grid = grid;
        }

        public Grid Grid { get { return _Grid; } }
    }

    public class RowInfo
    {
        private int _Index;
        private int _Height = 20;

        internal RowInfo(int index)
        {
            _Index = index;
        }

        public int Index { get { return _Index; } }
        public int Height { get { return _Height; } }
    }

    public class ColumnInfo
    {
        private int _Index;
        private int _Width = 50;

        internal ColumnInfo(int index)
        {
            _Index = index;
        }

        public int Index { get { return _Index; } }
        public int Width { get { return _Width; } set { _Width = value; } }
    }

    public class Selection
    {
        private Grid _Grid;
        private Position? _ActivePosition;

        internal Selection(Grid grid)
        {
            _Grid = grid;
        }

        public Position? ActivePosition { get { return _ActivePosition; } }

        /// <summary>
        /// resetSelection is ignored here and the result is always true; SourceGrid's Focus clears
        /// the current selection when resetSelection is true and returns false when the cell can't
        /// take focus.
        /// </summary>
        public bool Focus(Position position, bool resetSelection)
        {
            _ActivePosition = position;
            _Grid.Invalidate();
            return true;
        }
    }

    public class Grid : Panel
    {
        private List<RowInfo> _Rows = new List<RowInfo>();
        private List<ColumnInfo> _Columns = new List<ColumnInfo>();
        private Dictionary<Position, Cells.Cell> _Cells = new Dictionary<Position, Cells.Cell>();
        private int _FixedRows;
        private int _FixedColumns;
        private Selection _Selection;
        private Cells.Views.Cell _DefaultView = new Cells.Views.Cell();

        public Grid()
        {
            _Selection = new Selection(this);
            AutoScroll = true;
            DoubleBuffered = true;
            BackColor = SystemColors.AppWorkspace;
        }

        public List<ColumnInfo> Columns { get { return _Columns; } }
        public int ColumnsCount { get { return _Columns.Count; } }
        public int FixedRows { get { return _FixedRows; } set { _FixedRows = value; Invalidate(); } }
        public int FixedColumns { get { return _FixedColumns; } set { _FixedColumns = value; Invalidate(); } }
        public Selection Selection { get { return _Selection; } }

        public Cells.Cell this[int row, int column]
        {
            get
            {
                Cells.Cell cell;
                _Cells.TryGetValue(new Position(row, column), out cell);
                return cell;
            }
            set
            {
                _Cells[new Position(row, column)] = value;
                value.Place(this, _Rows[row], _Columns[column]);
                InvalidateCell(value);
            }
        }

        /// <summary>
        /// Sets the row and column counts; cells inside the new size are kept.
        /// </summary>
        public void Redim(int rows, int columns)
        {
            while (_Rows.Count < rows)
            {
                _Rows.Add(new RowInfo(_Rows.Count));
            }
            _Rows.RemoveRange(rows, _Rows.Count - rows);
            while (_Columns.Count < columns)
            {
                _Columns.Add(new ColumnInfo(_Columns.Count));
            }
            _Columns.RemoveRange(columns, _Columns.Count - columns);
            foreach (Position pos in _Cells.Keys.Where(p => p.Row >= rows || p.Column >= columns).ToList())
            {
                _Cells.Remove(pos);
            }
            Invalidate();
        }

        public void InvalidateCell(Cells.Cell cell)
        {
            Invalidate(CellRectangle(cell.Row.Index, cell.Column.Index));
        }

        /// <summary>
        /// Where a cell is drawn: the fixed rows and columns stay put while the rest scrolls.
        /// </summary>
        private Rectangle CellRectangle(int row, int column)
        {
            int x = _Columns.Take(column).Sum(c => c.Width);
            int y = _Rows.Take(row).Sum(r => r.Height);
            if (column >= _FixedColumns)
            {
                x += AutoScrollPosition.X;
            }
            if (row >= _FixedRows)
            {
                y += AutoScrollPosition.Y;
            }
            return new Rectangle(x, y, _Columns[column].Width, _Rows[row].Height);
        }

        /// <summary>
        /// The cell under a point, fixed cells first since they are drawn over the rest.
        /// </summary>
        private Position? HitTest(Point point)
        {
            foreach (Position pos in DrawOrder().Reverse())
            {
                if (CellRectangle(pos.Row, pos.Column).Contains(point))
                {
                    return pos;
                }
            }
            return null;
        }

        /// <summary>
        /// The scrolling cells, then the fixed rows and columns, then the fixed corner.
        /// </summary>
        private IEnumerable<Position> DrawOrder()
        {
            return _Cells.Keys.OrderBy(p => (p.Row < _FixedRows ? 1 : 0) + (p.Column < _FixedColumns ? 1 : 0));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Column widths may have changed since the last paint.
            Size size = new Size(_Columns.Sum(c => c.Width), _Rows.Sum(r => r.Height));
            if (AutoScrollMinSize != size)
            {
                AutoScrollMinSize = size;
            }
            base.OnPaint(e);
            foreach (Position pos in DrawOrder())
            {
                Rectangle rect = CellRectangle(pos.Row, pos.Column);
                if (rect.IntersectsWith(e.ClipRectangle))
                {
                    Cells.Cell cell = _Cells[pos];
                    (cell.View ?? _DefaultView).Draw(e.Graphics, rect, cell.Value, Font);
                }
            }
            if (_Selection.ActivePosition.HasValue && _Cells.ContainsKey(_Selection.ActivePosition.Value))
            {
                Rectangle rect = CellRectangle(_Selection.ActivePosition.Value.Row, _Selection.ActivePosition.Value.Column);
                using (Pen pen = new Pen(Color.Black, 2f))
                {
                    e.Graphics.DrawRectangle(pen, rect.X + 1, rect.Y + 1, rect.Width - 3, rect.Height - 3);
                }
            }
        }

        protected override void OnScroll(ScrollEventArgs se)
        {
            base.OnScroll(se);
            Invalidate();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            Invalidate();
        }

        /// <summary>
        /// Focuses the clicked cell, unless it is Unselectable, and hands the event to its
        /// controllers.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Position? pos = HitTest(e.Location);
            if (pos.HasValue)
            {
                Cells.Cell cell = _Cells[pos.Value];
                if (!cell.Controllers.Any(c => c is Unselectable))
                {
                    _Selection.Focus(pos.Value, true);
                }
                foreach (ControllerBase controller in cell.Controllers.ToList())
                {
                    controller.OnMouseDown(new CellContext(this), e);
                }
            }
        }
    }
}
