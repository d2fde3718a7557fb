/*
 * Checks what MergeLogicCore and MergeDropQueue write out, by building a second instance after
 * changing the first and comparing, and what ascending clears; the engine reset per test keeps
 * each test's saves apart.
 */
using Merge;
using Xunit;

namespace MergeFight.Tests {
    public class MergeSaveTests {
        public MergeSaveTests() {
            UnityEngine.Engine.Reset();
        }

        private static MergeLogicCore NewCore() {
            return new MergeLogicCore(null, new MergeItemScriptable[6], 5, 9, 4, p => { }, (p, l) => { });
        }

        [Fact]
        public void TheGridComesBackAfterARestartWithoutItsReservations() {
            var core = NewCore();
            core.AddExtraCell();
            core.SetItemInCell(0, 0, new MergeCellVO(MergeCellType.ITEM, 2));
            core.SetItemInCell(0, 1, new MergeCellVO(MergeCellType.BOX, 1));
            core.SetItemInCell(0, 2, new MergeCellVO(MergeCellType.BONUS, 3));
            core.SetItemInCell(1, 0, new MergeCellVO(MergeCellType.GIFT, 0));
            core.SetItemInCell(1, 1, new MergeCellVO(MergeCellType.ORDER, 4));
            // The one reserved cell is on the grid now but must come back empty.
            MergeGridPosition reserved = core.ReserveCell();

            var reloaded = NewCore();

            // One bought tile turned the 2 by 3 grid into 3 by 3, and the reload keeps that size.
            Assert.Equal((3, 3), (reloaded.NumRows, reloaded.NumColumns));
            // Only the level-2 item counts towards the highest level; the level-3 bonus does not.
            Assert.Equal(2, reloaded.ItemsHighestLevel);
            for (int row = 0; row < 3; row++) {
                for (int column = 0; column < 3; column++) {
                    MergeCellVO expected = core.GetMergeCellVOAt(row, column);
                    if (row == reserved.row && column == reserved.column) {
                        expected = new MergeCellVO(MergeCellType.EMPTY, -1);
                    }
                    Assert.Equal(expected, reloaded.GetMergeCellVOAt(row, column));
                }
            }
        }

        [Fact]
        public void AscendingLeavesAGrownGridAtItsFirstSizeAndNoQueuedDrops() {
            var core = NewCore();
            core.AddExtraCell();
            core.RequestNextDrop(MergeCellType.ORDER, 3);

            // Ascending drops the bought tile and the queued order.
            core.AscendUp();

            var grid = Field(core, "_gridData");
            // The private grid data is read by reflection and its GetGrid array measured as rows
            // by columns.
            var cells = (int[,])grid.GetType().GetMethod("GetGrid").Invoke(grid, null);
            Assert.Equal((2, 3), (cells.GetLength(0), cells.GetLength(1)));
            Assert.Equal(0, ((MergeDropQueue)Field(core, "_dropQueue")).Count);
        }

        private static object Field(MergeLogicCore core, string name) =>
            typeof(MergeLogicCore).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(core);

        [Fact]
        public void TheDropQueueComesBackAfterARestartInOrder() {
            var queue = new MergeDropQueue();
            queue.Enqueue(new MergeCellVO(MergeCellType.ORDER, 3));
            queue.Enqueue(new MergeCellVO(MergeCellType.GIFT, 5));
            queue.Enqueue(new MergeCellVO(MergeCellType.ORDER, 3));
            // Remove takes out only the first of the two equal orders, leaving the gift ahead of
            // the remaining order.
            queue.Remove(new MergeCellVO(MergeCellType.ORDER, 3));

            // A fresh queue loads the saved entries in their order.
            var reloaded = new MergeDropQueue();

            Assert.Equal(2, reloaded.Count);
            Assert.Equal(new MergeCellVO(MergeCellType.GIFT, 5), reloaded.Get());
            reloaded.Remove(new MergeCellVO(MergeCellType.GIFT, 5));
            Assert.Equal(new MergeCellVO(MergeCellType.ORDER, 3), reloaded.Get());
        }
    }
}
