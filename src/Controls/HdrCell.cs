namespace P3Tools2.Controls
{
    using Utilities;

    /// <summary>
    /// A header cell of a bank grid: drawn as a header, and never selected.
    /// </summary>
    public class HdrCell : BankCell
    {
        public HdrCell(BankTabPage bankPage)
            : base(bankPage)
        {
        }

        public override void SetDefaultController()
        {
            AddController(Singleton<ViewCtrlrCache>.Instance.CtrlrUnselectable);
        }

        public override void SetDefaultView()
        {
            View = Singleton<ViewCtrlrCache>.Instance.ViewHdrCell;
        }
    }
}
