/*
 * Holds the merge board as a 2D int array of cell codes and mirrors it into ObscuredPrefs. Two
 * keys hold the row and column counts, and each cell has its own key built from a prefix plus its
 * row and column numbers. The constructor either creates and saves a new grid of
 * INITIAL_GRID_DIMENSIONS filled with EMPTY_CELL, or reloads the size and cells from storage.
 * SetCellValue writes a cell to both the array and storage; the grow methods and AscendUp go
 * through it for each cell they set. AddRowToGrid and AddColumnToGrid enlarge the array by one,
 * keep existing values and mark the new cells NO_CELL.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using UnityEngine;

namespace Merge
{
    class MergeGridData
    {
        private const string NUM_ROWS_KEY = "GridData_NumRows";
        private const string NUM_COLUMNS_KEY = "GridData_NumColumns";
        private const string CELL_KEY_PREFIX = "GridData_Cell_";

        //Min limit for these values is INITIAL_GRID_DIMENSIONS
        private int[,] _grid;
        private int _numRows;
        private int _numColumns;
        private List<MergeGridPosition> _emptyCells;

        /// <summary>
        /// Starting size, used on first run and again by AscendUp.
        /// </summary>
        private static readonly MergeGridPosition INITIAL_GRID_DIMENSIONS = new MergeGridPosition(2, 3);

        /// <summary>
        /// Special cell codes: two negative markers, one for an empty cell and one for a missing
        /// cell, and four offset constants.
        /// </summary>
        public struct CellType
        {
            public const int EMPTY_CELL = -1;
            public const int NO_CELL = -2;

            public const int BOX_ITEM_OFFSET = 1000000;
            public const int BONUS_ITEM_OFFSET = 2000000;
            public const int GIFT_ITEM_OFFSET = 3000000;
            public const int ORDERED_ITEM_OFFSET = 4000000;
        }

        public MergeGridData()
        {
            // The row-count key also serves as the flag for whether a grid has ever been saved.
            if (!ObscuredPrefs.HasKey(NUM_ROWS_KEY))
            {
                //first time playing the game
                _numRows = INITIAL_GRID_DIMENSIONS.row;
                _numColumns = INITIAL_GRID_DIMENSIONS.column;
                _grid = new int[_numRows, _numColumns];
                ObscuredPrefs.SetInt(NUM_ROWS_KEY, _numRows);
                ObscuredPrefs.SetInt(NUM_COLUMNS_KEY, _numColumns);
                for (int rowIndex = 0; rowIndex < _numRows; rowIndex++)
                {
                    for (int columnIndex = 0; columnIndex < _numColumns; columnIndex++)
                    {
                        SetCellValue(new MergeGridPosition(rowIndex, columnIndex), CellType.EMPTY_CELL);
                    }
                }
            }
            else
            {
                // The dimensions are read first because they size the array and bound the loading
                // loops.
                _numRows = ObscuredPrefs.GetInt(MergeGridData.NUM_ROWS_KEY);
                _numColumns = ObscuredPrefs.GetInt(MergeGridData.NUM_COLUMNS_KEY);
                _grid = new int[_numRows, _numColumns];
                for (int rowIndex = 0; rowIndex < _numRows; rowIndex++)
                {
                    for (int columnIndex = 0; columnIndex < _numColumns; columnIndex++)
                    {
                        _grid[rowIndex, columnIndex] = GetSavedCellValue(new MergeGridPosition(rowIndex, columnIndex));
                    }
                }
            }
        }

        /// <summary>
        /// Resets the size and cells, both in _grid and saved.
        /// </summary>
        public void AscendUp()
        {
            _numRows = INITIAL_GRID_DIMENSIONS.row;
            _numColumns = INITIAL_GRID_DIMENSIONS.column;
            // A new array throws away every value of the larger grid. Saved keys for cells outside
            // the new size are not deleted here.
            _grid = new int[_numRows, _numColumns];
            ObscuredPrefs.SetInt(NUM_ROWS_KEY, _numRows);
            ObscuredPrefs.SetInt(NUM_COLUMNS_KEY, _numColumns);
            for (int rowIndex = 0; rowIndex < _numRows; rowIndex++)
            {
                for (int columnIndex = 0; columnIndex < _numColumns; columnIndex++)
                {
                    SetCellValue(new MergeGridPosition(rowIndex, columnIndex), CellType.EMPTY_CELL);
                }
            }
        }

        /// <summary>
        /// Returns the live array, not a copy, so writes through it change the grid without being
        /// saved to prefs.
        /// </summary>
        public int[,] GetGrid()
        {
            return _grid;
        }

        public void SetCellValue(MergeGridPosition indices, int value)
        {
            _grid[indices.row, indices.column] = value;
            // Each cell write is saved at once.
            ObscuredPrefs.SetInt(CELL_KEY_PREFIX + indices.row + indices.column, value);
        }

        public void AddRowToGrid()
        {
            _numRows++;
            ObscuredPrefs.SetInt(NUM_ROWS_KEY, _numRows);

            // Example: a grid of 2 rows and 3 columns becomes 3 by 3. Rows 0 and 1 are copied, and
            // row 2 gets NO_CELL in all 3 columns.
            var newGrid = new int[_numRows, _numColumns];
            for (int rowIndex = 0; rowIndex < _numRows - 1; rowIndex++)
            {
                for (int columnIndex = 0; columnIndex < _numColumns; columnIndex++)
                {
                    newGrid[rowIndex, columnIndex] = _grid[rowIndex, columnIndex];
                }
            }
            // The array is swapped before SetCellValue runs, because it indexes _grid and the old
            // array has no room for the new row.
            _grid = newGrid;

            for (int columnIndex = 0; columnIndex < _numColumns; columnIndex++)
            {
                SetCellValue(new MergeGridPosition(_numRows - 1, columnIndex), CellType.NO_CELL);
            }
        }

        public void AddColumnToGrid()
        {
            _numColumns++;
            ObscuredPrefs.SetInt(NUM_COLUMNS_KEY, _numColumns);

            var newGrid = new int[_numRows, _numColumns];
            for (int rowIndex = 0; rowIndex < _numRows; rowIndex++)
            {
                for (int columnIndex = 0; columnIndex < _numColumns - 1; columnIndex++)
                {
                    newGrid[rowIndex, columnIndex] = _grid[rowIndex, columnIndex];
                }
            }
            // Same swap as for rows, done before the new last column is written through
            // SetCellValue.
            _grid = newGrid;

            for (int rowIndex = 0; rowIndex < _numRows; rowIndex++)
            {
                SetCellValue(new MergeGridPosition(rowIndex, _numColumns - 1), CellType.NO_CELL);
            }
        }

        private bool AreCellMergeGridPositionCorrupted(MergeGridPosition indices)
        {
            // Only upper bounds are checked; negative indices return false.
            if (indices.row >= _numRows || indices.column >= _numColumns)
            {
                Galnovia.Helpers.DDebug.LogError("Trying to process grid's indices that exceeds grid's dimensions");
                return true;
            }
            return false;
        }

        private int GetSavedCellValue(MergeGridPosition indices)
        {
            return ObscuredPrefs.GetInt(CELL_KEY_PREFIX + indices.row + indices.column);
        }
    }
}
