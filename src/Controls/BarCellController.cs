/*
 * Gives each BarCell a right-click context menu and carries out the chosen edit on the bank model
 * behind it. OnMouseDown moves focus to the clicked cell, disposes the previous menu held in the
 * static _Menu, and shows a new menu built from the cell's current state. Copy items only record
 * the source cell and an Operation in Singleton<SharedData>.Instance; paste items, offered later
 * on another cell, read that source back, so a copy has to come first, and the source stays
 * recorded after a paste. Each handler that edits the model ends by calling
 * VisualP3Manager.Refresh through the grid's BankTabPage, while copy handlers change nothing and
 * do not refresh.
 */
using System.Windows.Forms;
using SourceGrid;
using SourceGrid.Cells;
using SourceGrid.Cells.Controllers;
using Utilities;

namespace P3Tools2.Controls
{
    internal class BarCellController : ControllerBase
    {
        /// <summary>
        /// The cell this controller acts on; handlers read its Track, Pattern, Bank and BarNum at
        /// click time, not when the menu was built.
        /// </summary>
        private BarCell _BarCell;
        // The menu of the last right-click on any bar cell; the next one disposes it.
        private static ContextMenuStrip _Menu;
        
        public BarCellController(BarCell barCell)
        {
            _BarCell = barCell;
        }

        ~BarCellController()
        {
            _BarCell = null;
        }

        public override void OnMouseDown(CellContext sender, MouseEventArgs e)
        {
            base.OnMouseDown(sender, e);
            // Only the right button opens a menu; other buttons get only the base handling.
            if (e.Button == MouseButtons.Right)
            {
                // Focus moves to the clicked cell first, so the selection shows which cell the
                // menu will act on.
                _BarCell.Grid.Selection.Focus(new Position(_BarCell.Row.Index, _BarCell.Column.Index), true);
                // _Menu is static and shared by all bar cells, so at most one menu built here
                // stays undisposed; it is replaced on each right-click.
                if (_Menu != null)
                {
                    _Menu.Dispose();
                }
                _Menu = BuildMenu();
                _Menu.Show(sender.Grid, new System.Drawing.Point(e.X, e.Y));
            }
        }

        private ContextMenuStrip BuildMenu()
        {
            // copy operations available if we're doing stuff from _BarCell
            bool IsCopyOpEnabled = Singleton<SharedData>.Instance.CopyCell != null && Singleton<SharedData>.Instance.Operation != Operation.NoOp;

            // hasBar gates the items that need a bar under the cursor: Copy Pattern, Set as Loop
            // Start and Loop End, Make Master and Delete Pattern.
            bool hasBar = _BarCell.Bar != null;
            // A track with a pattern of zero bars gets neither Set as Last Bar nor the adopt-ghost
            // paste variants.
            bool hasAnyPattern = _BarCell.Track.Pattern.Count > 0;
            // The adopt-ghost paste variants appear only when the destination track is not itself
            // a ghost and already has a pattern.
            bool canAdoptGhosts = !_BarCell.Track.IsGhost && hasAnyPattern;

            // paste operations available if we're doing stuff to another track than the copy source
            bool IsPasteOpEnabled = IsCopyOpEnabled
                                    && Singleton<SharedData>.Instance.CopyCell.Track != _BarCell.Track;

            // Items are grouped as Optimize, copy items, paste items, loop and length items, then
            // Make Master and Delete, each group after the first preceded by a separator.
            ContextMenuStrip menu = new ContextMenuStrip();

            var optimize = new ToolStripMenuItem("Optimize Bank");
            optimize.Click += optimizeBankItem_Click;
            menu.Items.Add(optimize);

            menu.Items.Add(new ToolStripSeparator());

            if (hasBar)
            {
                var copyPattern = new ToolStripMenuItem("Copy Pattern");
                copyPattern.Click += copyPatternItem_Click;
                menu.Items.Add(copyPattern);
            }

            var copyBank = new ToolStripMenuItem("Copy Bank");
            copyBank.Click += copyBankItem_Click;
            menu.Items.Add(copyBank);

            // add stuff
            if (IsCopyOpEnabled)
            {
                switch (Singleton<SharedData>.Instance.Operation)
                {
                    case Operation.CopyPattern:
                        // Pattern pastes are offered only on a track other than the copy source,
                        // so right-clicking the copied track itself shows no paste items.
                        if (IsPasteOpEnabled)
                        {
                            menu.Items.Add(new ToolStripSeparator());

                            var pastePatternAsNew = new ToolStripMenuItem("Paste Pattern as New");
                            pastePatternAsNew.Click += pastePatternAsNewWithMoveItem_Click;
                            menu.Items.Add(pastePatternAsNew);

                            if (canAdoptGhosts)
                            {
                                var pastePatternAsNewWithAdopt = new ToolStripMenuItem("Paste Pattern as New (Adopt Ghosts)");
                                pastePatternAsNewWithAdopt.Click += pastePatternAsNewWithAdoptItem_Click;
                                menu.Items.Add(pastePatternAsNewWithAdopt);
                            }

                            var pastePatternAsGhost = new ToolStripMenuItem("Paste Pattern as Ghost");
                            pastePatternAsGhost.Click += pastePatternAsGhostWithMoveItem_Click;
                            menu.Items.Add(pastePatternAsGhost);

                            if (canAdoptGhosts)
                            {
                                var pastePatternAsGhostWithAdopt = new ToolStripMenuItem("Paste Pattern as Ghost (Adopt Ghosts)");
                                pastePatternAsGhostWithAdopt.Click += pastePatternAsGhostWithAdoptItem_Click;
                                menu.Items.Add(pastePatternAsGhostWithAdopt);
                            }
                        }
                        break;

                    case Operation.CopyPart:
                        menu.Items.Add(new ToolStripSeparator());
                        // The Paste Part item is shown but its handler does nothing.
                        var pastePart = new ToolStripMenuItem("Paste Part - not yet");
                        pastePart.Click += pastePartItem_Click;
                        menu.Items.Add(pastePart);
                        break;
    
                    case Operation.CopyBank:
                        // Paste Bank appears only on a bank other than the one copied from.
                        if (Singleton<SharedData>.Instance.CopyCell.Bank != _BarCell.Bank)
                        {
                            menu.Items.Add(new ToolStripSeparator());
                            var pasteBank = new ToolStripMenuItem("Paste Bank");
                            pasteBank.Click += pasteBankItem_Click;
                            menu.Items.Add(pasteBank);
                        }
                        break;
                }
            }

            if (hasAnyPattern)
            {
                menu.Items.Add(new ToolStripSeparator());

                var setLastBarMenuItem = new ToolStripMenuItem("Set as Last Bar");
                setLastBarMenuItem.Click += lastBarItem_Click;
                menu.Items.Add(setLastBarMenuItem);

                if (hasBar)
                {
                    var setLoopStartMenuItem = new ToolStripMenuItem("Set as Loop Start");
                    setLoopStartMenuItem.Click += loopStartItem_Click;
                    menu.Items.Add(setLoopStartMenuItem);

                    var setLoopEndMenuItem = new ToolStripMenuItem("Set as Loop End");
                    setLoopEndMenuItem.Click += loopEndItem_Click;
                    menu.Items.Add(setLoopEndMenuItem);
                }
            }

            if (hasBar)
            {
                menu.Items.Add(new ToolStripSeparator());

                var makeMaster = new ToolStripMenuItem("Make Master");
                makeMaster.Click += makeMasterItem_Click;
                menu.Items.Add(makeMaster);

                var deletePattern = new ToolStripMenuItem("Delete Pattern");
                deletePattern.Click += deletePatternItem_Click;
                menu.Items.Add(deletePattern);
            }

            return menu;
        }

        private void loopEndItem_Click(object sender, System.EventArgs e)
        {
            // BarNum is the zero-based bar index of the clicked column, stored as-is for LoopEnd
            // and LoopStart.
            _BarCell.Pattern.LoopEnd = _BarCell.BarNum;
            BankGrid grid = (BankGrid)_BarCell.Grid;
            grid.BankTabPage.VisualP3Manager.Refresh();
        }

        private void loopStartItem_Click(object sender, System.EventArgs e)
        {
            _BarCell.Pattern.LoopStart = _BarCell.BarNum;
            BankGrid grid = (BankGrid)_BarCell.Grid;
            grid.BankTabPage.VisualP3Manager.Refresh();
        }

        private void lastBarItem_Click(object sender, System.EventArgs e)
        {
            // The pattern length becomes one more than the clicked index, so Set as Last Bar on
            // grid column 4 (BarNum 3) gives a 4-bar pattern.
            _BarCell.Pattern.Count = _BarCell.BarNum + 1;
            BankGrid grid = (BankGrid)_BarCell.Grid;
            grid.BankTabPage.VisualP3Manager.Refresh();
        }

        private void deletePatternItem_Click(object sender, System.EventArgs e)
        {
            _BarCell.Track.DeletePattern();
            BankGrid grid = (BankGrid)_BarCell.Grid;
            grid.BankTabPage.VisualP3Manager.Refresh();
        }

        private void optimizeBankItem_Click(object sender, System.EventArgs e)
        {
            _BarCell.Bank.Optimize();
            BankGrid grid = (BankGrid)_BarCell.Grid;
            grid.BankTabPage.VisualP3Manager.Refresh();
        }

        private void pasteBankItem_Click(object sender, System.EventArgs e)
        {
            // The source is whatever bank the recorded copy cell belongs to when this item is
            // clicked.
            var copyBank = Singleton<SharedData>.Instance.CopyCell.Bank;
            
            // A DeepClone of the source is written into the destination's P3 at the destination's
            // BankNum, replacing the bank that held that slot.
            var newBank = copyBank.DeepClone();
            var p3 = _BarCell.Bank.P3;
            var bankNum = _BarCell.Bank.BankNum;
            p3[bankNum] = newBank;
            
            BankGrid grid = (BankGrid)_BarCell.Grid;
            grid.BankTabPage.VisualP3Manager.Refresh();
        }

        private void pastePartItem_Click(object sender, System.EventArgs e)
        {
        }

        private void pastePatternAsNewWithMoveItem_Click(object sender, System.EventArgs e)
        {
            // The four pattern-paste handlers differ only in which Track method they call; the
            // destination is always this cell's track and the source is the recorded copy cell's
            // track.
            var copyTrackOfPart = Singleton<SharedData>.Instance.CopyCell.Track;
            var destTrackOfPart = _BarCell.Track;
            destTrackOfPart.PastePatternAsNewWithMove(copyTrackOfPart);

            BankGrid grid = (BankGrid)_BarCell.Grid;
            grid.BankTabPage.VisualP3Manager.Refresh();
        }

        private void pastePatternAsNewWithAdoptItem_Click(object sender, System.EventArgs e)
        {
            var copyTrackOfPart = Singleton<SharedData>.Instance.CopyCell.Track;
            var destTrackOfPart = _BarCell.Track;
            destTrackOfPart.PastePatternAsNewWithAdopt(copyTrackOfPart);

            BankGrid grid = (BankGrid)_BarCell.Grid;
            grid.BankTabPage.VisualP3Manager.Refresh();
        }

        private void pastePatternAsGhostWithMoveItem_Click(object sender, System.EventArgs e)
        {
            var copyTrackOfPart = Singleton<SharedData>.Instance.CopyCell.Track;
            var destTrackOfPart = _BarCell.Track;
            destTrackOfPart.PastePatternAsGhostWithMove(copyTrackOfPart);

            BankGrid grid = (BankGrid)_BarCell.Grid;
            grid.BankTabPage.VisualP3Manager.Refresh();
        }

        private void pastePatternAsGhostWithAdoptItem_Click(object sender, System.EventArgs e)
        {
            var copyTrackOfPart = Singleton<SharedData>.Instance.CopyCell.Track;
            var destTrackOfPart = _BarCell.Track;
            destTrackOfPart.PastePatternAsGhostWithAdopt(copyTrackOfPart);

            BankGrid grid = (BankGrid)_BarCell.Grid;
            grid.BankTabPage.VisualP3Manager.Refresh();
        }

        private void copyBankItem_Click(object sender, System.EventArgs e)
        {
            // Copy handlers only record the source cell and the operation; nothing is changed
            // until a paste, and later copies overwrite the record.
            Singleton<SharedData>.Instance.CopyCell = _BarCell;
            Singleton<SharedData>.Instance.Operation = Operation.CopyBank;
        }

        private void copyPartItem_Click(object sender, System.EventArgs e)
        {
            Singleton<SharedData>.Instance.CopyCell = _BarCell;
            Singleton<SharedData>.Instance.Operation = Operation.CopyPart;
        }

        private void copyPatternItem_Click(object sender, System.EventArgs e)
        {
            Singleton<SharedData>.Instance.CopyCell = _BarCell;
            Singleton<SharedData>.Instance.Operation = Operation.CopyPattern;
        }

        private void makeMasterItem_Click(object sender, System.EventArgs e)
        {
            // Acts on the whole track of the clicked cell, not on the single bar.
            _BarCell.Track.MakeMeMaster();
            BankGrid grid = (BankGrid)_BarCell.Grid;
            grid.BankTabPage.VisualP3Manager.Refresh();
        }
    }
}
