/*
 * Shows a Config's Data as read-only hex in a monospace text box. It rebuilds the whole text each
 * time Config is set.
 */
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using P3.V4;

namespace P3Tools2.Controls
{
    /// <summary>
    /// The first tab of a unit: its Config's bytes, sixteen to a line.
    /// </summary>
    public class ConfigTabPage : TabPage
    {
        private Config _Config;
        private TextBox _Bytes = new TextBox();

        public ConfigTabPage()
        {
            Text = "Config";
            _Bytes.Multiline = true;
            _Bytes.ReadOnly = true;
            _Bytes.ScrollBars = ScrollBars.Vertical;
            _Bytes.Font = new Font(FontFamily.GenericMonospace, 9f);
            _Bytes.Dock = DockStyle.Fill;
            Controls.Add(_Bytes);
        }

        public Config Config
        {
            get { return _Config; }
            set
            {
                _Config = value;
                StringBuilder text = new StringBuilder();
                // A null Config empties the box.
                if (_Config != null)
                {
                    for (int idx = 0; idx < _Config.Data.Length; idx++)
                    {
                        // Each line starts with the offset of its first byte. Index 0 writes "000:
                        // XX", 16 writes a line break then "016: XX", and every other index writes
                        // " XX".
                        text.AppendFormat(idx % 16 == 0 ? "{0}{1:D3}: {2:X2}" : " {2:X2}", idx == 0 ? "" : "\r\n", idx, _Config.Data[idx]);
                    }
                }
                _Bytes.Text = text.ToString();
            }
        }
    }
}
