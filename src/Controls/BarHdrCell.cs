namespace P3Tools2.Controls
{
    using Utilities;

    /// <summary>
    /// Header cell of one bar column, showing the bar number one-based.
    /// </summary>
    public class BarHdrCell : HdrCell
    {
        public BarHdrCell(BankTabPage bankPage, int barNum)
            : base(bankPage)
        {
            Value = barNum + 1;
        }

        public override void SetDefaultView()
        {
            View = Singleton<ViewCtrlrCache>.Instance.ViewBarHdrCell;
        }
    }
}
