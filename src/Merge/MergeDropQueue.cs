/*
 * Keeps an ordered list of MergeCellVO values that survives restarts by mirroring it into two
 * parallel string lists, one of cell-type integers and one of item levels, each saved under its
 * own ObscuredPrefs key joined with "^". The constructor rebuilds all three lists from the saved
 * strings. Enqueue and Remove change the in-memory list and the same index in both string lists,
 * then rewrite both keys. Get reads the head without removing it, so callers take it out with
 * Remove. AscendUp clears memory and storage together.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

namespace Merge
{
    public class MergeDropQueue
    {
        private const string LIST_SEPARATOR = "^";
        private const string CELL_TYPES_LIST_KEY = "QueuedCellTypes";
        private const string ITEMS_LEVELS_LIST_KEY = "QueuedItemsLevels";

        /// <summary>
        /// Index i here matches index i in both string lists, which is what lets Remove pass its
        /// found index on to RemoveCellToFromPrefs.
        /// </summary>
        private List<MergeCellVO> _queue;
        private List<string> _cellTypesStrings;
        private List<string> _itemsLevelsStrings;

        public MergeDropQueue()
        {
            RecreateQueueFromPrefs();
        }

        public int Count => _queue.Count;

        public bool Contains(MergeCellVO cell)
        {
            return _queue.Contains(cell);
        }

        public MergeCellVO Get()
        {
            // Only peeks at the head. On an empty queue the List indexer throws, so check Count
            // first.
            return _queue[0];
        }

        public void Enqueue(MergeCellVO cell)
        {
            _queue.Add(cell);
            AddCellToPrefs(cell);
        }

        public bool Remove(MergeCellVO cell)
        {
            // Removes only the first element equal to cell; any later duplicates stay queued.
            for (int i = 0; i < _queue.Count; i++)
            {
                if (_queue[i].Equals(cell))
                {
                    _queue.RemoveAt(i);
                    RemoveCellToFromPrefs(i);
                    return true;
                }
            }
            return false;
        }

        private void RecreateQueueFromPrefs()
        {
            _queue = new List<MergeCellVO>();
            // A saved queue of (type 1, level 3) then (type 0, level 5) is stored as "1^0" and
            // "3^5". RemoveEmptyEntries drops blank segments, so a stray separator adds no entry.
            var cellTypesList = ObscuredPrefs.GetString(CELL_TYPES_LIST_KEY, string.Empty);
            _cellTypesStrings = cellTypesList == string.Empty ? new List<string>() :
                            new List<string>(cellTypesList.Split(new[] { MergeDropQueue.LIST_SEPARATOR }, System.StringSplitOptions.RemoveEmptyEntries));

            var itemsLevelsList = ObscuredPrefs.GetString(ITEMS_LEVELS_LIST_KEY, string.Empty);
            _itemsLevelsStrings = itemsLevelsList == string.Empty ? new List<string>() :
                                new List<string>(itemsLevelsList.Split(new[] { MergeDropQueue.LIST_SEPARATOR }, System.StringSplitOptions.RemoveEmptyEntries));

            // On a length mismatch the queue and both string lists start empty.
            if (_cellTypesStrings.Count != _itemsLevelsStrings.Count)
            {
                Debug.LogError("Sth went seriously wrong saving drop queue");
                _cellTypesStrings.Clear();
                _itemsLevelsStrings.Clear();
                return;
            }
            for (int index = 0; index < _cellTypesStrings.Count; index++)
            {
                // int.Parse throws on a segment that is not a number. The type integer is cast
                // straight back to MergeCellType.
                _queue.Add(new MergeCellVO((MergeCellType)int.Parse(_cellTypesStrings[index]), int.Parse(_itemsLevelsStrings[index])));
            }
        }

        private void RemoveCellToFromPrefs(int index)
        {
            // Only the type list's length is checked; the two lists stay equal in length because
            // every change touches both.
            if (index < _cellTypesStrings.Count)
            {
                _cellTypesStrings.RemoveAt(index);
                _itemsLevelsStrings.RemoveAt(index);
                SaveCurrListsToPrefs();
            }
        }

        private void AddCellToPrefs(MergeCellVO cell)
        {
            // The enum is stored as its integer value so that RecreateQueueFromPrefs can cast it
            // back.
            _cellTypesStrings.Add(((int)cell.type).ToString());
            _itemsLevelsStrings.Add(cell.itemLevel.ToString());
            SaveCurrListsToPrefs();
        }

        private void SaveCurrListsToPrefs()
        {
            // Both keys are rewritten in full on every change, not appended to.
            ObscuredPrefs.SetString(CELL_TYPES_LIST_KEY, string.Join(LIST_SEPARATOR, _cellTypesStrings.ToArray()));
            ObscuredPrefs.SetString(ITEMS_LEVELS_LIST_KEY, string.Join(LIST_SEPARATOR, _itemsLevelsStrings.ToArray()));
        }

        /// <summary>
        /// Clears the saved strings along with the in-memory queue and lists.
        /// </summary>
        public void AscendUp()
        {
            _queue.Clear();
            _cellTypesStrings.Clear();
            _itemsLevelsStrings.Clear();
            // Empty strings send the next load down the empty-list branch.
            ObscuredPrefs.SetString(CELL_TYPES_LIST_KEY, string.Empty);
            ObscuredPrefs.SetString(ITEMS_LEVELS_LIST_KEY, string.Empty);
        }
    }
}
