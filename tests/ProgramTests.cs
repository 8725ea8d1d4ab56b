/*
 * Drives MainForm and its controls as a user would. It covers the starting layout of two units,
 * saving a unit to a .syx file and reading it back through SysExUtils and V4PktProcessor, and the
 * Make Master item of a bar cell's menu with the grid headers, cell views and bank status that
 * follow it. It also covers CursorManager's stack of cursors.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MidiUtilities.Classes;
using P3.V4;
using P3Tools2.Classes;
using P3Tools2.Controls;
using P3Tools2.Forms;
using Utilities;
using Xunit;

namespace P3Tools2.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void MainFormStartsWithTwoUnitsOfAConfigAndSixteenBankTabs()
        {
            using (MainForm form = new MainForm())
            {
                Assert.Equal(2, form.VisualP3Manager.Count);
                // Each unit has 17 tab pages: the config page at index 0, then banks 1 to 16.
                Assert.All(form.VisualP3Manager.Tabs, tab => Assert.Equal(17, tab.TabPages.Count));
                Assert.IsType<ConfigTabPage>(form.VisualP3Manager.Tabs[1].TabPages[0]);
                Assert.Equal("Bank 16", form.VisualP3Manager.Tabs[1].TabPages[16].Text);
                Assert.Equal(0, form.VisualP3Manager.SelectedIndex);
            }
        }

        [Fact]
        public void SaveWritesTheSelectedUnitToAFileThatReadsBackAsTheSameUnit()
        {
            using (MainForm form = new MainForm())
            {
                P3.V4.P3 p3 = new P3.V4.P3();
                p3[2] = ModelTests.BankWithMasterAndTwoGhosts();
                form.VisualP3Manager[0] = p3;
                string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".syx");

                Helpers.AnswerFileDialog(path, "Save");
                form.mnuSave.PerformClick();

                // Equal bytes, plus a ghost link found in bank 2 after reading the file back, show
                // that master and ghost sharing survives a save.
                P3.V4.P3 back = new V4PktProcessor().Process(SysExUtils.SplitBytesIntoPkts(File.ReadAllBytes(path)));
                Assert.Equal(Helpers.Bytes(p3.PacketSequence), Helpers.Bytes(back.PacketSequence));
                Assert.Same(back[2][0][0], back[2][1][0].MasterTrack);
            }
        }

        [Fact]
        public void MakeMasterFromTheBarCellMenuChangesTheBankGridAndStatus()
        {
            using (MainForm form = new MainForm())
            {
                P3.V4.P3 p3 = new P3.V4.P3();
                p3[0] = ModelTests.BankWithMasterAndTwoGhosts();
                form.VisualP3Manager[0] = p3;
                // Page 0 is the config, so page 1 holds bank 1. Grid cells are indexed by track
                // number plus 1, then row, with row 0 holding the track headers.
                BankGrid grid = ((BankTabPage)form.VisualP3Manager.Tabs[0].TabPages[1]).Grid;
                // P2 T1, bar 1: a ghost of P1 T1
                BarCell cell = (BarCell)grid[1 + 8, 1];
                // A ghost's header names its master in brackets.
                Assert.Equal("P:2 T:1   [P:1 T:1]", ((TrackHdrCell)grid[1 + 8, 0]).Value);

                // BuildMenu is non-public, so it is called through reflection.
                MethodInfo buildMenu = typeof(BarCellController).GetMethod("BuildMenu", BindingFlags.NonPublic | BindingFlags.Instance);
                ContextMenuStrip menu = (ContextMenuStrip)buildMenu.Invoke(new BarCellController(cell), null);
                menu.Items.OfType<ToolStripMenuItem>().Single(item => item.Text == "Make Master").PerformClick();

                Assert.False(p3[0][1][0].IsGhost);
                Assert.Same(p3[0][1][0], p3[0][0][0].MasterTrack);
                Assert.Equal("P:1 T:1   [P:2 T:1]", ((TrackHdrCell)grid[1, 0]).Value);
                Assert.Equal("P:2 T:1", ((TrackHdrCell)grid[1 + 8, 0]).Value);
                // The views swap: P1 T1's first bar now shows the ghost loop view and P2 T1's the
                // master one. The bank status still counts 3 bars.
                Assert.Same(Singleton<ViewCtrlrCache>.Instance.ViewGhostBarLoopCell, grid[1, 1].View);
                Assert.Same(Singleton<ViewCtrlrCache>.Instance.ViewMasterBarLoopCell, cell.View);
                Assert.Equal("B1: 3", form.bankStatus1.Controls[0].Text);
            }
        }

        [Fact]
        public void RestoringACursorBringsBackTheOneBeforeItAndDropsLaterOnes()
        {
            using (Form form = new Form())
            {
                CursorManager cursorManager = new CursorManager(form);
                int wait = cursorManager.SetCursor(Cursors.WaitCursor);
                cursorManager.SetCursor(Cursors.Hand);

                // Restoring wait brings back the cursor that was in place before it, Default, and
                // drops the Hand set later. A second restore with the same id finds nothing and
                // leaves Cross as it is.
                cursorManager.RestoreCursor(wait);
                Assert.Equal(Cursors.Default, form.Cursor);
                form.Cursor = Cursors.Cross;
                cursorManager.RestoreCursor(wait);
                Assert.Equal(Cursors.Cross, form.Cursor);
            }
        }
    }
}
