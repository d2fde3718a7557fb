/*
 * Drives MergeLogicCore directly on a grid that starts as two rows of three cells, covering
 * merges, moves, reservations, queued and bonus drops, and grid growth. NewCore's callbacks record
 * each added cell in _added and each reported unlock in _unlocked, so tests assert on those lists
 * beside the cells read back. Cores built within one test share what earlier ones saved.
 */
using System.Collections.Generic;
using Merge;
using Xunit;

namespace MergeFight.Tests {
    public class MergeLogicCoreTests {
        private readonly List<MergeGridPosition> _added = new List<MergeGridPosition>();
        private readonly List<(MergeGridPosition, int)> _unlocked = new List<(MergeGridPosition, int)>();

        public MergeLogicCoreTests() {
            UnityEngine.Engine.Reset();
        }

        /// <summary>
        /// The gem array holds only nulls, so its length is what the tests vary; boxesToBonus is
        /// the number of boxes that must drop before a bonus is offered.
        /// </summary>
        private MergeLogicCore NewCore(int gems = 6, int boxesToBonus = 5) {
            return new MergeLogicCore(null, new MergeItemScriptable[gems], boxesToBonus, 9, 4, p => _added.Add(p), (p, l) => _unlocked.Add((p, l)));
        }

        private static MergeGridPosition At(int row, int column) => new MergeGridPosition(row, column);
        private static MergeCellVO Cell(MergeCellType type, int level = -1) => new MergeCellVO(type, level);

        [Fact]
        public void MergingTwoEqualGemsLeavesTheNextLevelAtTheTarget() {
            var core = NewCore();
            core.SetItemInCell(0, 0, Cell(MergeCellType.ITEM, 1));
            core.SetItemInCell(1, 2, Cell(MergeCellType.ITEM, 1));
            // Setting the level-1 gems may already report unlocks; clearing here leaves only what
            // the merge reports.
            _unlocked.Clear();

            // The first position is the dragged cell and the second the target: the merged gem
            // lands at (1,2) and (0,0) empties.
            Assert.Equal(MergeResult.SUCCESS, core.MergeCells(At(0, 0), At(1, 2), out MergeCellVO merged));

            Assert.Equal(Cell(MergeCellType.ITEM, 2), merged);
            Assert.Equal(Cell(MergeCellType.ITEM, 2), core.GetMergeCellVOAt(1, 2));
            Assert.Equal(MergeCellType.EMPTY, core.GetMergeCellVOAt(0, 0).type);
            Assert.Equal(2, core.ItemsHighestLevel);
            // Level 1 plus 1 gives 2, which raises the highest level and is reported once, at the
            // target.
            Assert.Equal(new[] { (At(1, 2), 2) }, _unlocked);
        }

        [Theory]
        [InlineData(MergeCellType.ITEM, 1, MergeCellType.ITEM, 2, MergeResult.LEVELS_DONT_MATCH)]
        [InlineData(MergeCellType.ITEM, 2, MergeCellType.ITEM, 2, MergeResult.NO_HIGHER_LEVEL)]
        [InlineData(MergeCellType.BOX, 1, MergeCellType.BOX, 1, MergeResult.TYPES_DONT_MERGE)]
        public void RefusedMergesLeaveBothCellsAsTheyWere(MergeCellType fromType, int fromLevel, MergeCellType toType, int toLevel, MergeResult expected) {
            // With three gems a level-2 pair has nowhere to go, hence NO_HIGHER_LEVEL; boxes never
            // merge whatever their level.
            var core = NewCore(gems: 3);
            core.SetItemInCell(0, 0, Cell(fromType, fromLevel));
            core.SetItemInCell(0, 1, Cell(toType, toLevel));

            Assert.Equal(expected, core.MergeCells(At(0, 0), At(0, 1), out _));

            Assert.Equal(Cell(fromType, fromLevel), core.GetMergeCellVOAt(0, 0));
            Assert.Equal(Cell(toType, toLevel), core.GetMergeCellVOAt(0, 1));
        }

        [Fact]
        public void MovingToAnEmptyCellLeavesTheSourceEmpty() {
            var core = NewCore();
            core.SetItemInCell(0, 0, Cell(MergeCellType.ITEM, 1));

            Assert.True(core.MoveItem(At(0, 0), At(1, 1)));

            Assert.Equal(MergeCellType.EMPTY, core.GetMergeCellVOAt(0, 0).type);
            Assert.Equal(Cell(MergeCellType.ITEM, 1), core.GetMergeCellVOAt(1, 1));
        }

        [Fact]
        public void MovingOntoAnOccupiedCellSwapsTheTwo() {
            var core = NewCore();
            core.SetItemInCell(0, 0, Cell(MergeCellType.ITEM, 1));
            core.SetItemInCell(1, 1, Cell(MergeCellType.BOX, 0));

            Assert.True(core.MoveItem(At(0, 0), At(1, 1)));

            Assert.Equal(Cell(MergeCellType.BOX, 0), core.GetMergeCellVOAt(0, 0));
            Assert.Equal(Cell(MergeCellType.ITEM, 1), core.GetMergeCellVOAt(1, 1));
        }

        [Fact]
        public void ReservedCellsAreNotGivenToDropsNorTakenByItems() {
            var core = NewCore();
            var reserved = new HashSet<MergeGridPosition>();
            // The grid starts at 2 by 3 cells, so five reservations leave one free cell.
            for (int i = 0; i < 5; i++) {
                reserved.Add(core.ReserveCell());
            }
            Assert.Equal(5, reserved.Count);
            core.RequestNextDrop(MergeCellType.ORDER, 3);

            // GetItemDrop only picks a cell and names what should go there; the drop is placed by
            // the SetItemInCell call that follows.
            MergeGridPosition free = core.GetItemDrop(out _);
            Assert.DoesNotContain(free, reserved);
            Assert.True(core.SetItemInCell(free.row, free.column, Cell(MergeCellType.ORDER, 3)));

            // Five reserved cells plus one placed order fill all six cells, so a further
            // reservation gets (-1, -1).
            Assert.True(core.IsGridFull());
            Assert.Equal(At(-1, -1), core.ReserveCell());
            MergeGridPosition taken = new List<MergeGridPosition>(reserved)[0];
            // A reserved cell refuses both a direct set and a move onto it, even while the grid is
            // full.
            Assert.False(core.SetItemInCell(taken.row, taken.column, Cell(MergeCellType.BOX, 0)));
            Assert.False(core.MoveItem(free, taken));

            // Cancelling frees exactly that cell, so it is the only place left for the next drop.
            core.CancelReservation(taken);
            core.RequestNextDrop(MergeCellType.GIFT, 1);
            Assert.Equal(taken, core.GetItemDrop(out _));
        }

        [Fact]
        public void QueuedDropsComeFirstInOrderAndLeaveTheQueueOncePlaced() {
            // With boxesToBonus at 0 a bonus is due at once, yet queued drops are handed out
            // first, in the order they were requested.
            var core = NewCore(boxesToBonus: 0);
            core.SetItemInCell(0, 0, Cell(MergeCellType.ITEM, 5));
            core.RequestNextDrop(MergeCellType.ORDER, 3);
            core.RequestNextDrop(MergeCellType.GIFT, 1);

            MergeGridPosition at = core.GetItemDrop(out MergeCellVO first);
            Assert.Equal(Cell(MergeCellType.ORDER, 3), first);
            // Placing a drop is what takes it off the queue, so the next call moves on to the
            // gift.
            core.SetItemInCell(at.row, at.column, first);

            at = core.GetItemDrop(out MergeCellVO second);
            Assert.Equal(Cell(MergeCellType.GIFT, 1), second);
            core.SetItemInCell(at.row, at.column, second);

            core.GetItemDrop(out MergeCellVO third);
            Assert.Equal(MergeCellType.BONUS, third.type);
        }

        [Fact]
        public void ABonusDropsOnceEnoughBoxesDroppedEvenAcrossARestart() {
            // Two boxes are needed: one set before the core is rebuilt and one after, so the count
            // must survive the rebuild, which reads back the saved gem and box.
            var core = NewCore(boxesToBonus: 2);
            core.SetItemInCell(0, 0, Cell(MergeCellType.ITEM, 5));
            core.SetItemInCell(0, 1, Cell(MergeCellType.BOX, 0));

            core = NewCore(boxesToBonus: 2);
            core.SetItemInCell(0, 2, Cell(MergeCellType.BOX, 0));
            MergeGridPosition at = core.GetItemDrop(out MergeCellVO drop);

            Assert.Equal(Cell(MergeCellType.BONUS, 2), drop);
            // The bonus cell is chosen but stays empty until the caller places the drop.
            Assert.Equal(MergeCellType.EMPTY, core.GetMergeCellVOAt(at.row, at.column).type);
        }

        [Fact]
        public void OpeningABonusMakesAGemOfItsLevel() {
            var core = NewCore();
            core.SetItemInCell(1, 0, Cell(MergeCellType.BONUS, 3));
            MergeCellType opened = MergeCellType.NONE;

            Assert.True(core.ActivateItemAt(1, 0, ref opened));

            Assert.Equal(MergeCellType.BONUS, opened);
            Assert.Equal(Cell(MergeCellType.ITEM, 3), core.GetMergeCellVOAt(1, 0));
            Assert.Equal(3, core.ItemsHighestLevel);
            Assert.Equal(new[] { (At(1, 0), 3) }, _unlocked);
            // The cell now holds an item, which cannot be activated, so a second call fails.
            Assert.False(core.ActivateItemAt(1, 0, ref opened));
        }

        [Fact]
        public void BoughtTilesGrowTheGridFromTheMiddleOfTheLastRowThenAddAColumn() {
            var core = NewCore();

            // Seven bought tiles, traced from the 2 by 3 start: three open a new row 2 at its
            // middle, left and right; three add column 3 at rows 1, 2 and 0; the seventh starts
            // row 3 at column 2.
            for (int i = 0; i < 7; i++) {
                core.AddExtraCell();
            }

            Assert.Equal(new[] { At(2, 1), At(2, 0), At(2, 2), At(1, 3), At(2, 3), At(0, 3), At(3, 2) }, _added);
            Assert.Equal((4, 4), (core.NumRows, core.NumColumns));
            foreach (MergeGridPosition p in _added) {
                Assert.Equal(MergeCellType.EMPTY, core.GetMergeCellVOAt(p.row, p.column).type);
            }
            // Cells beyond the opened ones in a grown row stay NONE rather than EMPTY.
            Assert.Equal(MergeCellType.NONE, core.GetMergeCellVOAt(3, 0).type);
        }
    }
}
