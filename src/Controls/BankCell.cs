namespace P3Tools2.Controls
{
    using SourceGrid;
    using SourceGrid.Cells;

    /// <summary>
    /// Template class to construct Grid Bank cell types
    /// </summary>
    /// <remarks>
    /// Implements most common cell interfaces
    /// See the SourceGrid docs for details
    /// </remarks>
    public class BankCell : Cell
    {
        #region class BankCell

        BankTabPage _BankPage;

        #region public members

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bankPage">The BankTabPage instance that this cell belongs to</param>
        public BankCell(BankTabPage bankPage)
        {
            // The page is stored before the virtual setup calls, so derived overrides can already
            // read BankPage.
            this._BankPage = bankPage;

            // Apply controller, view and other behavior settings
            this.SetDefaultController();
            // These virtual calls run before a derived constructor body, so derived fields are
            // still at their defaults here.
            this.SetDefaultView();
        }


        /// <summary>
        /// The BankTapPage instance that this cell belongs to
        /// </summary>
        public BankTabPage BankPage
        {
            get
            {
                return _BankPage;
            }
        }




        /// <summary>
        /// Overridden by derived cells to attach their controllers; the base version does nothing.
        /// </summary>
        public virtual void SetDefaultController()
        {
        }


        public virtual void SetDefaultView()
        {
        }


        #endregion public members


        #endregion class BankCell
    }
}
