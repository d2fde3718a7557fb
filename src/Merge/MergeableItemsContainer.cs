/*
 * Holds the ordered list of mergeable item definitions, plus the special box, bonus, order and
 * gift definitions. An item's position in the list is its level, as the lookups below return it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Merge
{
    [System.Serializable]
    public class MergeableItemsContainer : MonoBehaviour
    {
        [SerializeField]
        private List<MergeItemScriptable> _mergeableItems;

        [SerializeField]
        private MergeItemScriptable _boxData;
        [SerializeField]
        private MergeItemScriptable _bonusData;
        [SerializeField]
        private MergeItemScriptable _orderData;
        [SerializeField]
        private MergeItemScriptable _giftData;

        public List<MergeItemScriptable> MergeableItems { get { return _mergeableItems; } }
        public MergeItemScriptable BoxData { get { return _boxData; } }
        public MergeItemScriptable BonusData { get { return _bonusData; } }
        public MergeItemScriptable OrderData { get { return _orderData; } }
        public MergeItemScriptable GiftData { get { return _giftData; } }

        private void Awake()
        {
            // On Awake each item is set up with its index and the previous item's Damage, the
            // first with zeros, so reordering the list changes every item's setup.
            for (int i = 0; i < _mergeableItems.Count; i++)
            {
                if (i == 0)
                    _mergeableItems[i].SetupScriptable(0, 0);
                else
                    _mergeableItems[i].SetupScriptable(i, _mergeableItems[i - 1].Damage);
            }
        }

        /// <summary>
        /// Linear search by ItemName that returns the index of the first match, so duplicate names
        /// resolve to the lower level; -1 when the name is absent.
        /// </summary>
        public int GetItemLevel(string itemID)
        {
            for (int i = 0; i < _mergeableItems.Count; i++)
            {
                if(_mergeableItems[i].ItemName == itemID)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Same search as GetItemLevel, but returns the definition, or null when no item matches.
        /// </summary>
        public MergeItemScriptable GetData(string itemID)
        {
            for (int i = 0; i < _mergeableItems.Count; i++)
            {
                if (_mergeableItems[i].ItemName == itemID)
                {
                    return _mergeableItems[i];
                }
            }
            return null;
        }

    }
}
