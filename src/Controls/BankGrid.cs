namespace P3Tools2.Controls
{
    using SourceGrid;

    /// <summary>
    /// The grid of one bank tab, which knows its BankTabPage.
    /// </summary>
    public class BankGrid : Grid
    {
        private BankTabPage _BankTabPage;

        public BankGrid(BankTabPage bankTabPage)
        {
            _BankTabPage = bankTabPage;
        }

        public BankTabPage BankTabPage
        {
            get { return _BankTabPage; }
        }
    }
}
