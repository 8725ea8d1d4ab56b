/*
 * A flow panel of 16 labels, one per bank, each showing that bank's count of bars. Every label
 * starts at zero.
 */
using System.Windows.Forms;

namespace P3Tools2.Controls
{
    /// <summary>
    /// Shows each bank's count of bars.
    /// </summary>
    public class BankStatus : FlowLayoutPanel
    {
        private const int BankCount = 16;

        private Label[] _Labels = new Label[BankCount];

        public BankStatus()
        {
            for (int bank = 0; bank < BankCount; bank++)
            {
                _Labels[bank] = new Label();
                _Labels[bank].AutoSize = true;
                Controls.Add(_Labels[bank]);
                SetActualBarCount(bank, 0);
            }
        }

        public void SetActualBarCount(int bank, int count)
        {
            // Banks are numbered from one on screen: bank 0 with count 5 shows "B1: 5".
            _Labels[bank].Text = string.Format("B{0}: {1}", bank + 1, count);
        }
    }
}
