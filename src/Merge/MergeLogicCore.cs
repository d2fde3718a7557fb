/*
 * Keeps the merge grid in two parallel forms: the integer-encoded layout inside MergeGridData and
 * a decoded MergeCellData array indexed [row, column]. Changes go through SetCell or ClearCell so
 * both forms stay in step, with one exception: PLACEHOLDER reservations exist only in the decoded
 * array, because they cannot be encoded. New content flows from GetItemDrop, which picks the drop
 * and an empty cell, to SetItemInCell, which places it. BOX, BONUS, GIFT and ORDER cells become
 * ITEMs through ActivateItemAt. Equal ITEMs combine in MergeCells. The highest ITEM level is
 * tracked and reported to analytics and to a callback, and AddExtraCell grows the grid one cell at
 * a time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Galnovia.Interfaces;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Merge
{
    public class MergeLogicCore
    {
        private const string EARN_START_DATE_KEY_PREFIX = "earnStart_";
        private const string GRID_EXTENTION_KEY = "gridExtention";
        /// <summary>
        /// ObscuredPrefs key for the number of boxes placed since the last bonus drop.
        /// </summary>
        private const string NUM_BOXES_AFTER_BONUS_KEY = "numBoxesAfterBonus";
        private const string GENERATION_INTERVAL_MOD_START_DATE_KEY = "incomeGenerationIntervalModificationStartDate";
        private const string GENERATION_INTERVAL_MODIFIER_KEY = "incomeGenerationIntervalModifier";
        private const string GENERATION_INTERVAL_PERIOD_KEY = "incomeGenerationIntervalPeriod";

        private ICoroutable _coroutinesHost;
        private MergeItemScriptable[] _mergableItems;

        /// <summary>
        /// Stays -1 until the constructor reads the stored layout size; AddExtraCell raises this or
        /// _numColumns by one.
        /// </summary>
        private int _numRows = -1;
        private int _numColumns = -1;
        /// <summary>
        /// Number of BOX placements needed before GetItemDrop may offer a BONUS instead of a BOX.
        /// </summary>
        private int _numBoxesToBonus;
        /// <summary>
        /// Upper clamp for the level of a rolled bonus.
        /// </summary>
        private int _bonusMaxLevel;
        /// <summary>
        /// Subtracted from the highest item level to cap the random bonus level.
        /// </summary>
        private int _bonusMaxLevelOffset;
        private Action<MergeGridPosition> _onNewCellAdded;
        private Action<MergeGridPosition, int> _onNewItemLevelUnlocked;
        private MergeManager _mergeManager;
        private MergeGridData _gridData;
        /// <summary>
        /// Decoded mirror of _gridData; each cell must match its encoded value, except PLACEHOLDER
        /// cells, which are never written to _gridData.
        /// </summary>
        private MergeCellData[,] _allCellsData;
        private MergeDropQueue _dropQueue;
        /// <summary>
        /// Restored from ObscuredPrefs and saved again on each change: incremented for each BOX
        /// placed in SetItemInCell, reset to 0 when a bonus is rolled.
        /// </summary>
        private int _boxesDroppedAfterBonus;
        /// <summary>
        /// -1 while no ITEM cell exists; boxes and other closed types do not count until activated.
        /// </summary>
        private int _itemsHighestLevel;
        /// <summary>
        /// Highest valid level index, so levels run from 0 to mergeableItems.Length - 1.
        /// </summary>
        private int _maxItemLevel;
        /// <summary>
        /// Counts cells whose type is not NONE; AddExtraCell adds one per call.
        /// </summary>
        private int _numActiveCells;

        //housekeeping variables
        private List<MergeGridPosition> _emptyCells;

        /// <summary>
        /// Only the length of mergeableItems is used here. The grid is loaded from a new
        /// MergeGridData, and every encoded value is decoded into _allCellsData. Active cells and
        /// the highest ITEM level are counted during the same pass.
        /// </summary>
        public MergeLogicCore(ICoroutable coroutinesHost,
                              MergeItemScriptable[] mergeableItems,
                              int numBoxesToBonus,
                              int bonusMaxLevel,
                              int bonusMaxLevelOffset,
                              Action<MergeGridPosition> onNewCellAdded,
                              Action<MergeGridPosition, int> onNewItemLevelUnlocked)
        {
            _coroutinesHost = coroutinesHost;
            _bonusMaxLevelOffset = bonusMaxLevelOffset;
            _bonusMaxLevel = bonusMaxLevel;
            _numBoxesToBonus = numBoxesToBonus;
            _onNewCellAdded = onNewCellAdded;
            _onNewItemLevelUnlocked = onNewItemLevelUnlocked;
            _maxItemLevel = mergeableItems.Length - 1;
            _gridData = new MergeGridData();
            _dropQueue = new MergeDropQueue();
            // Restores the bonus progress across sessions; it defaults to 0 when nothing is saved.
            _boxesDroppedAfterBonus = ObscuredPrefs.GetInt(NUM_BOXES_AFTER_BONUS_KEY, 0);

            int[,] currentLayout = _gridData.GetGrid();
            _numRows = currentLayout.GetLength(0);
            _numColumns = currentLayout.GetLength(1);
            _numActiveCells = 0;
            _itemsHighestLevel = -1;

            _allCellsData = new MergeCellData[_numRows, _numColumns];
            for (int row = 0; row < _numRows; row++)
            {
                for (int column = 0; column < _numColumns; column++)
                {
                    int currentActiveValue = currentLayout[row, column];
                    MergeCellVO cellVo = GridCellValue2CellVO(currentActiveValue);

                    if (cellVo.type != MergeCellType.NONE)
                    {
                        _numActiveCells++;

                    }

                    // Only ITEM cells count, so a grid holding only boxes leaves the highest level
                    // at -1.
                    if (cellVo.type == MergeCellType.ITEM && cellVo.itemLevel > _itemsHighestLevel)
                    {
                        _itemsHighestLevel = cellVo.itemLevel;
                    }

                    _allCellsData[row, column] = new MergeCellData(cellVo);
                }
            }

            // Reported even when it is still -1 for a grid with no ITEM cells.
            GameAnalyticsWrapper.SetUserProperty_HighestMergeItemLevel(_itemsHighestLevel);
        }

        public int NumRows { get => _numRows; }
        public int NumColumns { get => _numColumns; }

        public int ItemsHighestLevel { get => _itemsHighestLevel; }

        /// <summary>
        /// Full means no EMPTY cell remains; NONE and PLACEHOLDER cells both count as occupied, so
        /// a reserved last cell already makes the grid full.
        /// </summary>
        public bool IsGridFull()
        {
            for (int row = 0; row < _numRows; row++)
            {
                for (int column = 0; column < _numColumns; column++)
                {
                    if (_allCellsData[row, column].cellVO.type == MergeCellType.EMPTY)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// True when every cell is EMPTY or NONE; a single PLACEHOLDER or any item type makes it
        /// non-empty.
        /// </summary>
        public bool IsGridEmpty()
        {
            for (int row = 0; row < _numRows; row++)
            {
                for (int column = 0; column < _numColumns; column++)
                {
                    if ((_allCellsData[row, column].cellVO.type != MergeCellType.EMPTY) && (_allCellsData[row, column].cellVO.type != MergeCellType.NONE))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public void CancelReservation(MergeGridPosition at)
        {
            // Only reservations made by ReserveCell can be cancelled; any other cell is left
            // untouched and an error is logged.
            if (_allCellsData[at.row, at.column].cellVO.type != MergeCellType.PLACEHOLDER)
            {
                UnityEngine.Debug.LogError("No reservation at requested cell");
                return;
            }

            // ClearCell also writes EMPTY into _gridData, which already holds EMPTY there because
            // ReserveCell skipped the encoded layout.
            ClearCell(at.row, at.column);
        }

        public int GetGridItemHighestLevel()
        {
            return _itemsHighestLevel;
        }

        #region LayoutManipulationOutsideMerging
        /// <summary>
        /// Decodes one stored value. EMPTY_CELL and NO_CELL are tested first, then ranges bounded
        /// by the offsets in ascending order: BOX, BONUS, GIFT, then ORDER with no upper bound.
        /// Anything else is a plain ITEM whose value is its level. For example, BONUS_ITEM_OFFSET +
        /// 3 becomes BONUS level 3.
        /// </summary>
        private MergeCellVO GridCellValue2CellVO(int gridCellValue)
        {
            MergeCellType type;
            int level = -1;

            if (gridCellValue == MergeGridData.CellType.EMPTY_CELL)
            {
                type = MergeCellType.EMPTY;
            }
            else if (gridCellValue == MergeGridData.CellType.NO_CELL)
            {
                type = MergeCellType.NONE;
            }
            else if (gridCellValue >= MergeGridData.CellType.BOX_ITEM_OFFSET && gridCellValue < MergeGridData.CellType.BONUS_ITEM_OFFSET)
            {
                level = gridCellValue - MergeGridData.CellType.BOX_ITEM_OFFSET;
                type = MergeCellType.BOX;
            }
            else if (gridCellValue >= MergeGridData.CellType.BONUS_ITEM_OFFSET && gridCellValue < MergeGridData.CellType.GIFT_ITEM_OFFSET)
            {
                level = gridCellValue - MergeGridData.CellType.BONUS_ITEM_OFFSET;
                type = MergeCellType.BONUS;
            }
            else if (gridCellValue >= MergeGridData.CellType.GIFT_ITEM_OFFSET && gridCellValue < MergeGridData.CellType.ORDERED_ITEM_OFFSET)
            {
                level = gridCellValue - MergeGridData.CellType.GIFT_ITEM_OFFSET;
                type = MergeCellType.GIFT;
            }
            else if (gridCellValue >= MergeGridData.CellType.ORDERED_ITEM_OFFSET)
            {
                level = gridCellValue - MergeGridData.CellType.ORDERED_ITEM_OFFSET;
                type = MergeCellType.ORDER;
            }
            else
            {
                level = gridCellValue;
                type = MergeCellType.ITEM;
            }

            return new MergeCellVO(type, level);
        }

        /// <summary>
        /// Marks a random EMPTY cell as PLACEHOLDER in the decoded array only (skipGridData true),
        /// because MergeCellVO2GridCellValue throws for placeholders. Drops, moves and IsGridFull
        /// then treat the cell as taken until CancelReservation clears it. Returns (-1, -1) when no
        /// empty cell exists.
        /// </summary>
        public MergeGridPosition ReserveCell()
        {
            MergeGridPosition cellAt = GetRandomEmptyCell();
            if (cellAt.column < 0)
            {
                return cellAt;
            }

            SetCell(cellAt.row, cellAt.column, new MergeCellVO(MergeCellType.PLACEHOLDER, -1), true);

            return cellAt;
        }

        public void RequestNextDrop(MergeCellType type, int level)
        {
            // Queued drops take priority over bonus and box drops in GetItemDrop.
            _dropQueue.Enqueue(new MergeCellVO(type, level));
        }

        /// <summary>
        /// Turns a closed BONUS, BOX, GIFT or ORDER cell into an ITEM of the same level. typeOpened
        /// is set to the original type before the check, so it is filled even when the call fails.
        /// </summary>
        public bool ActivateItemAt(int row, int column, ref MergeCellType typeOpened)
        {
            MergeCellVO cellVo = _allCellsData[row, column].cellVO;
            typeOpened = cellVo.type;
            if ((cellVo.type != MergeCellType.BONUS) && (cellVo.type != MergeCellType.BOX) && (cellVo.type != MergeCellType.GIFT) && (cellVo.type != MergeCellType.ORDER))
            {
                UnityEngine.Debug.LogError("Trying to activate item that cannot be activated. Requested cell is: " + cellVo.type);
                return false;
            }

            cellVo.type = MergeCellType.ITEM;
            SetCell(row, column, cellVo);

            // The opened item may become the new highest level; passing false keeps the merge
            // analytics event from firing.
            TryToSetItemsHighestLevel(cellVo.itemLevel, new MergeGridPosition(row, column), false);

            return true;
        }

        //for selling items
        public bool RemoveItemAt(int row, int column)
        {
            // No type check is made and the result is always true; the cell becomes EMPTY in both
            // grid forms.
            ClearCell(row, column);

            return true;
        }

        public bool SetItemInCell(int row, int column, MergeCellVO cellToBeSet)
        {
            // EMPTY and NONE can only be produced by the engine itself, through ClearCell and grid
            // growth.
            if ((cellToBeSet.type == MergeCellType.EMPTY) || (cellToBeSet.type == MergeCellType.NONE))
            {
                UnityEngine.Debug.LogError("Attempt to erase cell or convert it to empty one. Such operations are allowed only from within the engine.");
                return false;
            }

            // A reserved PLACEHOLDER cell is rejected too, so a caller that reserved the cell must
            // cancel the reservation before placing into it.
            if (_allCellsData[row, column].cellVO.type != MergeCellType.EMPTY)
            {
                UnityEngine.Debug.LogError("Item can only be set at empty position: " + row + " x " + column);
                return false;
            }

            // The placed value is removed from the drop queue here; the check skips the call when
            // the queue is empty.
            if (_dropQueue.Count > 0)
            {
                _dropQueue.Remove(cellToBeSet);
            }


            if (cellToBeSet.type == MergeCellType.BOX)
            {
                // Pre-increment, so the saved value already includes this box.
                ObscuredPrefs.SetInt(NUM_BOXES_AFTER_BONUS_KEY, ++_boxesDroppedAfterBonus);
            }

            SetCell(row, column, cellToBeSet);
            // Only ITEM placements can raise the highest level; closed types wait for
            // ActivateItemAt.
            if (cellToBeSet.type == MergeCellType.ITEM)
                TryToSetItemsHighestLevel(cellToBeSet.itemLevel, new MergeGridPosition(row, column), false);

            return true;
        }

        /// <summary>
        /// Chooses what to drop and where, in priority order. A queued request comes first. A bonus
        /// comes next once the highest level exceeds 3 and enough boxes were placed. Otherwise a
        /// box is dropped. The returned position is (-1, -1) when the grid has no EMPTY cell, but
        /// potentialDropData is filled in every case.
        /// </summary>
        public MergeGridPosition GetItemDrop(out MergeCellVO potentialDropData)
        {
            if (_dropQueue.Count > 0)
            {
                potentialDropData = _dropQueue.Get();
            }
            else if (_itemsHighestLevel > 3 && _boxesDroppedAfterBonus >= _numBoxesToBonus)
            {
                // The integer Range excludes its max. With highest level 7, offset 2 and
                // bonusMaxLevel 4, this gives Range(2, 6), so 2 to 5, and the clamp below turns 5
                // into 4.
                int starLevel = UnityEngine.Random.Range(2, _itemsHighestLevel - _bonusMaxLevelOffset + 1);
                starLevel = Mathf.Clamp(starLevel, 2, _bonusMaxLevel);
                potentialDropData = new MergeCellVO(MergeCellType.BONUS, starLevel);
                _boxesDroppedAfterBonus = 0;
                // The counter is reset and saved as soon as a bonus is chosen, before an empty
                // cell is looked up.
                ObscuredPrefs.SetInt(NUM_BOXES_AFTER_BONUS_KEY, _boxesDroppedAfterBonus);
            }
            else
            {
                // The box level is the current value of the base-box upgrade rounded to the
                // nearest int, e.g. 2.6 gives level 3.
                potentialDropData = new MergeCellVO(MergeCellType.BOX, Mathf.RoundToInt((float)ProgressInfo.GetUpgrade("UPGRADE_BASEBOXITEM").CurrentUpgradeValue));
            }

            return GetRandomEmptyCell();
        }

        /// <summary>
        /// Only the current level is checked against the maximum, not targetLevel. targetLevel is
        /// decoded as a raw stored value and then given the existing cell's type. For example, a
        /// BOX of level 2 with targetLevel 4 becomes a BOX of level 4.
        /// </summary>
        public bool UpgradeItemInGridToLevel(MergeGridPosition atPosition, int targetLevel)
        {
            MergeCellData cellFrom = _allCellsData[atPosition.row, atPosition.column];
            if (cellFrom.cellVO.itemLevel >= _maxItemLevel)
            {
                UnityEngine.Debug.LogError("Can't upgrade this item as it's already on highest possible level.");
                return false;
            }

            MergeCellVO cellDataUp = GridCellValue2CellVO(targetLevel);
            cellDataUp.type = cellFrom.cellVO.type;

            SetCell(atPosition.row, atPosition.column, cellDataUp);

            return true;
        }

        /// <summary>
        /// Collects EMPTY cells in row-major order and picks one uniformly. PLACEHOLDER cells are
        /// excluded. When none is found, it logs an error and returns (-1, -1), which callers test
        /// through a negative row or column.
        /// </summary>
        private MergeGridPosition GetRandomEmptyCell()
        {
            if (_emptyCells == null)
            {
                _emptyCells = new List<MergeGridPosition>();
            }
            else
            {
                _emptyCells.Clear();
            }
            for (int row = 0; row < _numRows; row++)
            {
                for (int column = 0; column < _numColumns; column++)
                {
                    if (_allCellsData[row, column].cellVO.type == MergeCellType.EMPTY)
                    {
                        _emptyCells.Add(new MergeGridPosition(row, column));
                    }
                }
            }

            int numEmptyCells = _emptyCells.Count;
            if (numEmptyCells == 0)
            {
                UnityEngine.Debug.LogError("No empty cell found");
                return new MergeGridPosition(-1, -1);
            }

            int randomIndex = UnityEngine.Random.Range(0, numEmptyCells);
            return _emptyCells[randomIndex];
        }
        #endregion //LayoutManageOutsideMerging

        //return value states whether new item was set as the new highest level item
        private bool TryToSetItemsHighestLevel(int levelOfNewItem, MergeGridPosition newItemPos, bool isFromMerge)
        {
            if (levelOfNewItem > _itemsHighestLevel)
            {
                _itemsHighestLevel = levelOfNewItem;
                GameAnalyticsWrapper.SetUserProperty_HighestMergeItemLevel(_itemsHighestLevel);
                if (isFromMerge)
                {
                    GameAnalyticsWrapper.Event_NewMergedItem(_itemsHighestLevel);
                }

                if (_itemsHighestLevel > 0)
                {
                    _onNewItemLevelUnlocked(newItemPos, _itemsHighestLevel);
                }

                return true;
            }

            return false;
        }

        #region LayoutManipulation
        /// <summary>
        /// First tries to revive a NONE cell in the bottom row, searching from the centre outward,
        /// then the rightmost column. Only when both are fully active does the grid grow. It adds a
        /// row when columns exceed rows, otherwise a column. For example, 4 rows by 5 columns
        /// becomes 5 by 5, and the next growth makes it 5 by 6.
        /// </summary>
        public void AddExtraCell()
        {
            // Counted before the search, so it increases by one on every path, including growth.
            _numActiveCells++;

            MergeGridPosition emptySpot = FindBlankCellIn(true);

            if (emptySpot.row == -1)
            {
                emptySpot = FindBlankCellIn(false);
            }

            if (emptySpot.row > -1)
            {
                CreateEmptyCellOnBlankSpot(emptySpot.row, emptySpot.column);
                _onNewCellAdded(emptySpot);
                return;
            }

            // One instance fills the whole new row or column.
            MergeCellData nothingData = new MergeCellData(new MergeCellVO(MergeCellType.NONE, -1));

            int origNumRows = _numRows;
            int origNumColumns = _numColumns;

            // add a row
            if (_numColumns - _numRows >= 1)
            {
                _numRows++;
                _gridData.AddRowToGrid();
                // The new cell sits mid-row, e.g. 5 columns gives column (int)(5 * 0.5) = 2.
                emptySpot = new MergeGridPosition(_numRows - 1, (int)(_numColumns * 0.5f));
            }
            else // add a column
            {
                _numColumns++;
                _gridData.AddColumnToGrid();
                emptySpot = new MergeGridPosition((int)(_numRows * 0.5f), _numColumns - 1);
            }

            // The old cells are copied into a larger array at the same indices; _gridData was
            // already resized by AddRowToGrid or AddColumnToGrid.
            MergeCellData[,] newActiveCellsData = new MergeCellData[_numRows, _numColumns];
            for (int i = 0; i < origNumRows; i++)
            {
                for (int j = 0; j < origNumColumns; j++)
                {
                    newActiveCellsData[i, j] = _allCellsData[i, j];
                }
            }
            _allCellsData = newActiveCellsData;

            // SetCell writes NO_CELL into _gridData for each new position as well, keeping both
            // forms in step before the middle cell is opened.
            if (_numRows > origNumRows)
            {
                for (int column = 0; column < _numColumns; column++)
                {
                    SetCell(_numRows - 1, column, nothingData);
                }
            }
            else
            {
                for (int row = 0; row < _numRows; row++)
                {
                    SetCell(row, _numColumns - 1, nothingData);
                }
            }

            CreateEmptyCellOnBlankSpot(emptySpot.row, emptySpot.column);
            _onNewCellAdded(emptySpot);
        }

        /// <summary>
        /// Opens only a NONE position; an existing cell is left as is and an error is logged.
        /// </summary>
        private void CreateEmptyCellOnBlankSpot(int row, int column)
        {
            MergeCellVO cellData = _allCellsData[row, column].cellVO;
            if (cellData.type != MergeCellType.NONE)
            {
                UnityEngine.Debug.LogError("Attempt to add new cell at the position that already exists. Existing cell type: " + cellData.type + " at: " + row + " x " + column);
                return;
            }

            cellData.type = MergeCellType.EMPTY;
            SetCell(row, column, cellData);
        }

        /// <summary>
        /// Searches the bottom row (rows true) or the rightmost column (rows false) for a NONE
        /// cell, starting from the centre and moving outward. Returns (-1, -1) when every position
        /// is active.
        /// </summary>
        private MergeGridPosition FindBlankCellIn(bool rows)
        {
            MergeGridPosition blankCell;

            bool isEven = ((rows ? _numColumns : _numRows) % 2) == 0;
            int centerIndex = (int)((rows ? _numColumns : _numRows) * 0.5f);

            //for odd number of rows or columns check center cell first
            if (isEven == false)
            {
                blankCell = rows ? new MergeGridPosition(_numRows - 1, centerIndex) : new MergeGridPosition(centerIndex, _numColumns - 1);

                if (_allCellsData[blankCell.row, blankCell.column].cellVO.type == MergeCellType.NONE)
                {
                    return blankCell;
                }
            }

            int higherIndex;
            int lowerIndex;

            int maxIndex = (rows ? _numColumns : _numRows);

            //for odd number amount of rows and columns center number already checked
            if (isEven == false) maxIndex--;

            // Index order traced: 5 columns gives centre 2, then 1, 3, 0 and 4; 4 columns gives 1,
            // 2, 0, then 3.
            for (int i = centerIndex; i < maxIndex; i++)
            {
                if (isEven)
                {
                    higherIndex = i;
                }
                else
                {
                    higherIndex = i + 1;
                }

                lowerIndex = centerIndex - (i - centerIndex) - 1;


                blankCell = rows ? new MergeGridPosition(_numRows - 1, lowerIndex) : new MergeGridPosition(lowerIndex, _numColumns - 1);

                if (_allCellsData[blankCell.row, blankCell.column].cellVO.type == MergeCellType.NONE)
                {
                    return blankCell;
                }

                blankCell = rows ? new MergeGridPosition(_numRows - 1, higherIndex) : new MergeGridPosition(higherIndex, _numColumns - 1);

                if (_allCellsData[blankCell.row, blankCell.column].cellVO.type == MergeCellType.NONE)
                {
                    return blankCell;
                }
            }

            return new MergeGridPosition(-1, -1);
        }

        public MergeCellVO GetMergeCellVOAt(int row, int column)
        {
            // Only upper bounds are checked; out-of-range requests get a NONE cell with level -1.
            if (row >= _numRows || column >= _numColumns)
            {
                UnityEngine.Debug.LogError("Trying to get access to cell that is outside the grid");
                return new MergeCellVO(MergeCellType.NONE, -1);
            }

            return _allCellsData[row, column].cellVO;
        }

        private void SetCell(int row, int column, MergeCellVO cellVO, bool skipGridData = false)
        {
            // Skipped only for PLACEHOLDER cells, which have no stored encoding.
            if (!skipGridData)
            {
                int itemValue = MergeCellVO2GridCellValue(cellVO);
                _gridData.SetCellValue(new MergeGridPosition(row, column), itemValue);
            }

            // A new MergeCellData wraps the value, whereas the other overload stores the given
            // instance itself.
            _allCellsData[row, column] = new MergeCellData(cellVO);
        }

        private void SetCell(int row, int column, MergeCellData cellData)
        {
            int itemValue = MergeCellVO2GridCellValue(cellData.cellVO);

            _gridData.SetCellValue(new MergeGridPosition(row, column), itemValue);
            _allCellsData[row, column] = cellData;
        }

        /// <summary>
        /// Inverse of GridCellValue2CellVO: each closed type adds its offset to the level, e.g. BOX
        /// level 3 becomes BOX_ITEM_OFFSET + 3, and an ITEM is stored as its bare level.
        /// </summary>
        private int MergeCellVO2GridCellValue(MergeCellVO cellVO)
        {
            if (cellVO.type == MergeCellType.EMPTY)
            {
                return MergeGridData.CellType.EMPTY_CELL;
            }

            if (cellVO.type == MergeCellType.NONE)
            {
                return MergeGridData.CellType.NO_CELL;
            }

            if (cellVO.type == MergeCellType.BOX)
            {
                return MergeGridData.CellType.BOX_ITEM_OFFSET + cellVO.itemLevel;
            }

            if (cellVO.type == MergeCellType.BONUS)
            {
                return MergeGridData.CellType.BONUS_ITEM_OFFSET + cellVO.itemLevel;
            }

            if (cellVO.type == MergeCellType.GIFT)
            {
                return MergeGridData.CellType.GIFT_ITEM_OFFSET + cellVO.itemLevel;
            }

            if (cellVO.type == MergeCellType.ORDER)
            {
                return MergeGridData.CellType.ORDERED_ITEM_OFFSET + cellVO.itemLevel;
            }

            if (cellVO.type == MergeCellType.PLACEHOLDER)
            {
                // This throw is why ReserveCell and SetCell bypass the encoded layout for
                // placeholders.
                throw new Exception("Should never attempt to convert this to savable data. This type is temporary for current session");
            }

            return cellVO.itemLevel;
        }

        #endregion //LayoutManipulation

        /// <summary>
        /// Swaps two cells. The source must hold an ITEM or a closed type, and the target must
        /// exist and not be reserved. Moving onto an EMPTY cell leaves the source EMPTY; moving
        /// onto an occupied cell exchanges the two contents without checking for a merge.
        /// </summary>
        public bool MoveItem(MergeGridPosition fromCell, MergeGridPosition toCell)
        {
            MergeCellData cellFrom = _allCellsData[fromCell.row, fromCell.column];
            MergeCellData cellTo = _allCellsData[toCell.row, toCell.column];

            if ((cellFrom.cellVO.type == MergeCellType.EMPTY) || (cellFrom.cellVO.type == MergeCellType.NONE) || (cellFrom.cellVO.type == MergeCellType.PLACEHOLDER))
            {
                UnityEngine.Debug.LogError("There is no item to move");
                return false;
            }

            if (cellTo.cellVO.type == MergeCellType.NONE)
            {
                UnityEngine.Debug.LogError("Can't move item to not existing cell");
                return false;
            }

            if (cellTo.cellVO.type == MergeCellType.PLACEHOLDER)
            {
                UnityEngine.Debug.LogError("Target cell has been reserved");
                return false;
            }

            // cellFrom was captured before this write, so the second SetCell still has the
            // source's contents and the swap completes.
            SetCell(fromCell.row, fromCell.column, _allCellsData[toCell.row, toCell.column]);
            SetCell(toCell.row, toCell.column, cellFrom);
            return true;
        }

        /// <summary>
        /// Combines two ITEMs of equal level below the maximum into one ITEM one level higher at
        /// toCell and clears fromCell. For example, two level-3 items give a level-4 item at the
        /// destination. On any failure the grid is unchanged and newCellData keeps its default
        /// value.
        /// </summary>
        public MergeResult MergeCells(MergeGridPosition fromCell, MergeGridPosition toCell, out MergeCellVO newCellData)
        {
            MergeCellData cellFrom = _allCellsData[fromCell.row, fromCell.column];
            MergeCellData cellTo = _allCellsData[toCell.row, toCell.column];

            newCellData = new MergeCellVO(); //check callers with results other than sucess! 

            // this shouldn't happen if callers check for sure as of now but just in case
            if (cellFrom.cellVO.type != MergeCellType.ITEM || cellTo.cellVO.type != MergeCellType.ITEM)
            {
                UnityEngine.Debug.LogError("Trying to merge " + cellFrom.cellVO.type + " with " + cellTo.cellVO.type);
                return MergeResult.TYPES_DONT_MERGE;
            }

            int levelFrom = cellFrom.cellVO.itemLevel;
            int levelTo = cellTo.cellVO.itemLevel;

            if (levelFrom != levelTo)
            {
                UnityEngine.Debug.LogError("Trying to merge items of different levels");
                return MergeResult.LEVELS_DONT_MATCH;
            }

            if (levelFrom >= _maxItemLevel)
            {
                UnityEngine.Debug.LogError("Cant merge this items as they already are on highest possible level. Congratulations");
                return MergeResult.NO_HIGHER_LEVEL;
            }

            int levelAfter = levelFrom + 1;

            // The bare level is decoded as a stored value, matching MergeCellVO2GridCellValue,
            // which stores an ITEM as its level.
            newCellData = GridCellValue2MergeCellVO(levelAfter);

            SetCell(toCell.row, toCell.column, newCellData); //save new data in destination cell
            ClearCell(fromCell.row, fromCell.column); //clear data in the base cell of dragged item


            // true marks this as a merge, so a new record also sends the merged-item analytics
            // event.
            TryToSetItemsHighestLevel(levelAfter, toCell, true);

            CheckForGridExtention();

            return MergeResult.SUCCESS;
        }

        private void CheckForGridExtention()
        {
        }

        /// <summary>
        /// Overwrites whatever the cell holds without checking its type, and changes cellVO on the
        /// existing MergeCellData rather than replacing the instance.
        /// </summary>
        private void ClearCell(int row, int column) //is identical to calling SetCell with empty cell data
        {
            _gridData.SetCellValue(new MergeGridPosition(row, column), MergeGridData.CellType.EMPTY_CELL);
            _allCellsData[row, column].cellVO = new MergeCellVO(MergeCellType.EMPTY, -1);
        }

        /// <summary>
        /// Decodes exactly as GridCellValue2CellVO does; MergeCells uses this copy.
        /// </summary>
        private MergeCellVO GridCellValue2MergeCellVO(int gridCellValue)
        {
            MergeCellType type;
            int level = -1;

            if (gridCellValue == MergeGridData.CellType.EMPTY_CELL)
            {
                type = MergeCellType.EMPTY;
            }
            else if (gridCellValue == MergeGridData.CellType.NO_CELL)
            {
                type = MergeCellType.NONE;
            }
            else if (gridCellValue >= MergeGridData.CellType.BOX_ITEM_OFFSET && gridCellValue < MergeGridData.CellType.BONUS_ITEM_OFFSET)
            {
                level = gridCellValue - MergeGridData.CellType.BOX_ITEM_OFFSET;
                type = MergeCellType.BOX;
            }
            else if (gridCellValue >= MergeGridData.CellType.BONUS_ITEM_OFFSET && gridCellValue < MergeGridData.CellType.GIFT_ITEM_OFFSET)
            {
                level = gridCellValue - MergeGridData.CellType.BONUS_ITEM_OFFSET;
                type = MergeCellType.BONUS;
            }
            else if (gridCellValue >= MergeGridData.CellType.GIFT_ITEM_OFFSET && gridCellValue < MergeGridData.CellType.ORDERED_ITEM_OFFSET)
            {
                level = gridCellValue - MergeGridData.CellType.GIFT_ITEM_OFFSET;
                type = MergeCellType.GIFT;
            }
            else if (gridCellValue >= MergeGridData.CellType.ORDERED_ITEM_OFFSET)
            {
                level = gridCellValue - MergeGridData.CellType.ORDERED_ITEM_OFFSET;
                type = MergeCellType.ORDER;
            }
            else
            {
                level = gridCellValue;
                type = MergeCellType.ITEM;
            }

            return new MergeCellVO(type, level);
        }

        /// <summary>
        /// Forwards to the grid data first, then to the drop queue; nothing held directly in this
        /// class is changed by the call.
        /// </summary>
        public void AscendUp()
        {
            _gridData.AscendUp();
            _dropQueue.AscendUp();
        }
    }
}
