/*
 * Tests the V4 bank model's master and ghost tracks: a ghost shares its master's Pattern object,
 * and pastes, deletes, master swaps, Optimize and DeepClone must keep that sharing consistent.
 * CountOfBars counts a shared pattern once. Each test starts from BankWithMasterAndTwoGhosts and
 * reads the layout through Masters.
 */
using System.Linq;
using P3.V4;
using Xunit;

namespace P3Tools2.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// Bank 0 of a new unit: P1 T1 a master of two bars, P1 T2 and P2 T1 its ghosts, P3 T1 a
        /// master of one bar.
        /// </summary>
        internal static Bank BankWithMasterAndTwoGhosts()
        {
            P3.V4.P3 p3 = new P3.V4.P3();
            Bank bank = p3[0];
            bank.Patterns[0].Add(NewBar(1));
            bank.Patterns[0].Add(NewBar(2));
            // Patterns[16] is P3 T1's pattern, since tracks are numbered eight per part.
            bank.Patterns[16].Add(NewBar(3));
            bank[0][1].PastePatternAsGhostWithMove(bank[0][0]);
            bank[1][0].PastePatternAsGhostWithMove(bank[0][0]);
            return bank;
        }

        /// <summary>
        /// Data[19] is the value the tests read back to tell bars apart.
        /// </summary>
        internal static Bar NewBar(byte note)
        {
            Bar bar = new Bar();
            bar.Data[19] = note;
            return bar;
        }

        /// <summary>
        /// Gives, for the 24 tracks of parts 1 to 3 in order, the number PartNum*8+TrackNum of each
        /// track's master; a track that is its own master lists itself. For the starting bank the
        /// result begins 0 0 2 and has 0 at position 8, because tracks 1 and 8 follow track 0.
        /// </summary>
        private static string Masters(Bank bank)
        {
            return string.Join(" ", Enumerable.Range(0, 24).Select(t => bank[t / 8][t % 8].MasterTrack)
                .Select(m => m.Part.PartNum * 8 + m.TrackNum));
        }

        [Fact]
        public void PastingAsGhostSharesThePatternAndCountsItOnce()
        {
            Bank bank = BankWithMasterAndTwoGhosts();

            Assert.Equal("0 0 2 3 4 5 6 7 0 9 10 11 12 13 14 15 16 17 18 19 20 21 22 23", Masters(bank));
            Assert.True(bank[1][0].IsGhost);
            Assert.Same(bank[0][0].Pattern, bank[1][0].Pattern);
            // Three bars: two in the shared pattern, counted once, and one in P3 T1.
            Assert.Equal(3, bank.CountOfBars);
        }

        [Fact]
        public void MakeMeMasterMovesThePatternAndTheOthersGhostIt()
        {
            Bank bank = BankWithMasterAndTwoGhosts();
            Pattern pattern = bank[0][0].Pattern;

            bank[1][0].MakeMeMaster();

            // Track 8 now owns the same pattern object and tracks 0 and 1 ghost it; the bar count
            // is unchanged.
            Assert.Equal("8 8 2 3 4 5 6 7 8 9 10 11 12 13 14 15 16 17 18 19 20 21 22 23", Masters(bank));
            Assert.Same(pattern, bank[1][0].Pattern);
            Assert.Equal(3, bank.CountOfBars);
        }

        [Fact]
        public void DeletingAMasterLeavesThePatternToItsFirstGhost()
        {
            Bank bank = BankWithMasterAndTwoGhosts();

            bank[0][0].DeletePattern();

            // Track 1, the first ghost in track order, becomes master and track 8 follows it.
            // Track 0 keeps an empty pattern of its own.
            Assert.Equal("0 1 2 3 4 5 6 7 1 9 10 11 12 13 14 15 16 17 18 19 20 21 22 23", Masters(bank));
            Assert.Equal(0, bank[0][0].Pattern.Count);
            Assert.Equal(2, bank[0][1].Pattern.Count);
            Assert.Equal(3, bank.CountOfBars);
        }

        [Fact]
        public void PastingAsNewWithMoveCopiesAndTheGhostsKeepTheOldPattern()
        {
            Bank bank = BankWithMasterAndTwoGhosts();

            bank[0][0].PastePatternAsNewWithMove(bank[2][0]);

            Assert.Equal("0 1 2 3 4 5 6 7 1 9 10 11 12 13 14 15 16 17 18 19 20 21 22 23", Masters(bank));
            Assert.NotSame(bank[2][0].Pattern, bank[0][0].Pattern);
            Assert.Equal(3, bank[0][0].Pattern[0].Data[19]);
            // Four bars: track 0's copy of P3 T1's bar, the two-bar pattern now owned by track 1,
            // and the original on track 16.
            Assert.Equal(4, bank.CountOfBars);
        }

        [Fact]
        public void PastingAsNewWithAdoptGivesTheGhostsTheCopy()
        {
            Bank bank = BankWithMasterAndTwoGhosts();

            bank[0][0].PastePatternAsNewWithAdopt(bank[2][0]);

            Assert.Equal("0 0 2 3 4 5 6 7 0 9 10 11 12 13 14 15 16 17 18 19 20 21 22 23", Masters(bank));
            Assert.Equal(3, bank[1][0].Pattern[0].Data[19]);
            // Adopt takes the ghosts along to the copy, so the two-bar pattern is gone. That
            // leaves the copy shared by tracks 0, 1 and 8 plus track 16's bar: 2 bars.
            Assert.Equal(2, bank.CountOfBars);
        }

        [Fact]
        public void PastingAsGhostWithMoveOrAdoptDecidesWhoFollows()
        {
            Bank moved = BankWithMasterAndTwoGhosts();
            Bank adopted = BankWithMasterAndTwoGhosts();

            moved[0][0].PastePatternAsGhostWithMove(moved[2][0]);
            adopted[0][0].PastePatternAsGhostWithAdopt(adopted[2][0]);

            // Move leaves tracks 1 and 8 on the old two-bar pattern, giving 1 + 2 = 3 bars. Adopt
            // makes every track ghost track 16, giving 1 bar.
            Assert.Equal("16 1 2 3 4 5 6 7 1 9 10 11 12 13 14 15 16 17 18 19 20 21 22 23", Masters(moved));
            Assert.Equal(3, moved.CountOfBars);
            Assert.Equal("16 16 2 3 4 5 6 7 16 9 10 11 12 13 14 15 16 17 18 19 20 21 22 23", Masters(adopted));
            Assert.Equal(1, adopted.CountOfBars);
        }

        [Fact]
        public void PastingAsGhostFromAnotherBankPastesACopy()
        {
            Bank bank = BankWithMasterAndTwoGhosts();
            Bank other = BankWithMasterAndTwoGhosts();

            bank[3][0].PastePatternAsGhostWithMove(other[0][1]);

            // A pattern can't be shared across banks, so the paste gives an independent master
            // copy of other's two-bar pattern: 3 + 2 = 5 bars.
            Assert.False(bank[3][0].IsGhost);
            Assert.NotSame(other[0][0].Pattern, bank[3][0].Pattern);
            Assert.Equal(5, bank.CountOfBars);
        }

        [Fact]
        public void OptimizeMakesAnEqualMasterAGhostWithItsGhosts()
        {
            Bank bank = BankWithMasterAndTwoGhosts();
            bank[4][0].PastePatternAsNewWithMove(bank[0][0]);
            bank[4][1].PastePatternAsGhostWithMove(bank[4][0]);
            bank[5][0].PastePatternAsNewWithMove(bank[0][0]);
            // A different LoopStart makes bank[5][0]'s copy unequal to the original, so Optimize
            // must leave it as a master.
            bank[5][0].Pattern.LoopStart = 1;

            bank.Optimize();

            Assert.Same(bank[0][0].Pattern, bank[4][0].Pattern);
            Assert.Same(bank[0][0], bank[4][1].MasterTrack);
            Assert.False(bank[5][0].IsGhost);
            // Bank[4][0]'s copy is folded into the shared pattern, leaving 3 bars plus
            // bank[5][0]'s two.
            Assert.Equal(5, bank.CountOfBars);
        }

        [Fact]
        public void DeepCloneSharesNothing()
        {
            Bank bank = BankWithMasterAndTwoGhosts();
            // LoopEnd is changed before cloning so the check covers loop points too. The edits
            // made after cloning must not reach the clone, which keeps its own master and ghost
            // sharing.
            bank[0][0].Pattern.LoopEnd = 0;

            Bank clone = bank.DeepClone();
            bank[0][0].Pattern[0].Data[19] = 99;
            bank[1][0].DeletePattern();

            Assert.Equal(1, clone[0][0].Pattern[0].Data[19]);
            Assert.Equal(0, clone[0][0].Pattern.LoopEnd);
            Assert.Same(clone[0][0].Pattern, clone[1][0].Pattern);
            Assert.NotSame(bank[0][0], clone[0][0]);
        }

        [Fact]
        public void PatternCountShortensOrLengthensWithEmptyBars()
        {
            Pattern pattern = BankWithMasterAndTwoGhosts()[0][0].Pattern;

            // Shortening to 1 keeps the first bar and pulls LoopEnd in to index 0. Lengthening to
            // 3 appends empty bars, with Data[19] at 0, and LoopEnd follows to index 2.
            pattern.Count = 1;
            Assert.Equal(1, pattern[0].Data[19]);
            Assert.Equal(0, pattern.LoopEnd);

            pattern.Count = 3;
            Assert.Equal(0, pattern[2].Data[19]);
            Assert.Equal(2, pattern.LoopEnd);
        }
    }
}
