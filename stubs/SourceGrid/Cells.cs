// Stand-in for SourceGrid's cells, views and controllers, which NuGet does not serve here: only
// the members that the program calls.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevAge.Drawing;

namespace SourceGrid.Cells.Views
{
    /// <summary>
    /// How a cell is drawn: background, border, font, text colour and alignment.
    /// </summary>
    public class Cell
    {
        private Color _BackColor = Color.White;
        private Color _ForeColor = Color.Black;
        private System.Drawing.Font _Font;
        private RectangleBorder _Border;
        private DevAge.Drawing.ContentAlignment _TextAlignment = DevAge.Drawing.ContentAlignment.MiddleLeft;

        public Cell()
        {
        }

        /// <summary>
        /// A view that starts as a copy of another's settings.
        /// </summary>
        public Cell(Cell other)
        {
            _BackColor = other._BackColor;
            _ForeColor = other._ForeColor;
            _Font = other._Font;
            _Border = other._Border;
            _TextAlignment = other._TextAlignment;
        }

        public Color BackColor { get { return _BackColor; } set { _BackColor = value; } }
        public System.Drawing.Font Font { get { return _Font; } set { _Font = value; } }
        public RectangleBorder Border { get { return _Border; } set { _Border = value; } }
        public DevAge.Drawing.ContentAlignment TextAlignment { get { return _TextAlignment; } set { _TextAlignment = value; } }

        public void Draw(Graphics g, Rectangle rect, object value, System.Drawing.Font defaultFont)
        {
            using (Brush back = new SolidBrush(_BackColor))
            {
                g.FillRectangle(back, rect);
            }
            if (_Border != null)
            {
                _Border.Draw(g, rect);
            }
            if (value != null)
            {
                TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine
                    | (_TextAlignment == DevAge.Drawing.ContentAlignment.MiddleCenter ? TextFormatFlags.HorizontalCenter : TextFormatFlags.Left);
                TextRenderer.DrawText(g, value.ToString(), _Font ?? defaultFont, rect, _ForeColor, flags);
            }
        }
    }
}

namespace SourceGrid.Cells.Controllers
{
    /// <summary>
    /// Receives a cell's mouse events; the base does nothing.
    /// </summary>
    public class ControllerBase
    {
        public virtual void OnMouseDown(CellContext sender, MouseEventArgs e)
        {
        }
    }

    /// <summary>
    /// Keeps the focus from moving to the cell when it is clicked.
    /// </summary>
    public class Unselectable : ControllerBase
    {
    }
}

namespace SourceGrid.Cells
{
    using SourceGrid.Cells.Controllers;

    /// <summary>
    /// A grid cell: a value, the view that draws it and the controllers that get its mouse events.
    /// </summary>
    public class Cell
    {
        private object _Value;
        private Views.Cell _View;
        private List<ControllerBase> _Controllers = new List<ControllerBase>();
        private Grid _Grid;
        private RowInfo _Row;
        private ColumnInfo _Column;

        public object Value { get { return _Value; } set { _Value = value; } }
        public Views.Cell View { get { return _View; } set { _View = value; } }

        public Grid Grid { get { return _Grid; } }
        public RowInfo Row { get { return _Row; } }
        public ColumnInfo Column { get { return _Column; } }

        internal List<ControllerBase> Controllers { get { return _Controllers; } }

        public void AddController(ControllerBase controller)
        {
            _Controllers.Add(controller);
        }

        internal void Place(Grid grid, RowInfo row, ColumnInfo column)
        {
            _Grid = grid;
            _Row = row;
            _Column = column;
        }
    }
}
