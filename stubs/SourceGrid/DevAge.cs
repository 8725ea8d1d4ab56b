// Stand-in for the drawing types of the DevAge library that ships with SourceGrid, which NuGet
// does not serve here: only the members that the program calls.
using System.Drawing;

namespace DevAge.Drawing
{
    public enum ContentAlignment
    {
        MiddleLeft,
        MiddleCenter
    }

    /// <summary>
    /// One border line: its colour and width.
    /// </summary>
    public class BorderLine
    {
        private Color _Color;
        private float _Width;

        public BorderLine(Color color, float width)
        {
            _Color = color;
            _Width = width;
        }

        public Color Color { get { return _Color; } }
        public float Width { get { return _Width; } }
    }

    /// <summary>
    /// A cell's border: each cell draws its bottom (horizontal) and right (vertical) line, so that
    /// neighbours share one line between them.
    /// </summary>
    public class RectangleBorder
    {
        private BorderLine _Horizontal;
        private BorderLine _Vertical;

        public RectangleBorder(BorderLine horizontal, BorderLine vertical)
        {
            _Horizontal = horizontal;
            _Vertical = vertical;
        }

        public void Draw(Graphics g, Rectangle rect)
        {
            using (Pen pen = new Pen(_Horizontal.Color, _Horizontal.Width))
            {
                g.DrawLine(pen, rect.Left, rect.Bottom - 1, rect.Right - 1, rect.Bottom - 1);
            }
            using (Pen pen = new Pen(_Vertical.Color, _Vertical.Width))
            {
                g.DrawLine(pen, rect.Right - 1, rect.Top, rect.Right - 1, rect.Bottom - 1);
            }
        }
    }
}
