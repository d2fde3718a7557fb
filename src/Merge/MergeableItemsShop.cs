/*
 * Sells merge items from a list, starting at a given offset, with prices that rise as more copies
 * are owned. The constructor turns each item at or after the offset into a shop entry for the base
 * shop engine, skipping repeated names. It then fills in prices once its own item array is set.
 * Purchases go through the base engine, and on success the bought item's price is recalculated
 * from the new owned count and two notifications go out. Item levels are positions in the full
 * list, so the offset is added back whenever a level is reported.
 */
using System;
using System.Collections.Generic;

using UnityEngine;



namespace Merge
{
    public class MergeableItemsShop : MergeShopEngine
    {
        //================================================================================
        // Consts
        //--------------------------------------------------------------------------------
        private const string CATEGORY_NAME = "Items";

        //================================================================================
        // Variables
        //--------------------------------------------------------------------------------
        private MergeItemScriptable[] _mergableItems;
        /// <summary>
        /// Fraction of the base price added for each owned copy; see CalculateItemPrice.
        /// </summary>
        private float _priceCoefficient;
        /// <summary>
        /// Index in the full item list where the shop starts. GetItemLevel adds it back to turn
        /// positions in _mergableItems into positions in the full list.
        /// </summary>
        private int _mergableItemsOffset;

        //================================================================================
        // Events and delegates
        //--------------------------------------------------------------------------------
        public static event Action<string, int, int> OnItemBought = null;   // string = item name, int = merge item level, int = num of this item bought in current playthrough

        //================================================================================
        // Functions
        //--------------------------------------------------------------------------------
        public MergeableItemsShop(List<MergeItemScriptable> mergableItems, int mergableItemsOffset,
                            int shopLevel, float priceCoefficient)
            : base("MergeableItems", ExtractShopItemsVOs(mergableItems, mergableItemsOffset), shopLevel)
        {
            _mergableItemsOffset = mergableItemsOffset;
            // Only items from the offset onward are kept, and repeated names are not dropped here
            // as they are for the shop entries. This must be set before the price loop below,
            // because CalculateItemPrice looks items up in this array.
            this._mergableItems = mergableItems.GetRange(_mergableItemsOffset, mergableItems.Count-_mergableItemsOffset).ToArray();
            this._priceCoefficient = priceCoefficient;

            // after this base class intialized, have to calculate opening price
            for (var i = 0; i < _shopItemsVOs.Count; i++)
            {
                // Each entry is read, priced and stored back, so the change reaches the list even
                // if ShopItemVO is a value type.
                var vo = _shopItemsVOs[i];
                vo.price = CalculateItemPrice(vo.id);
                _shopItemsVOs[i] = vo;
            }
        }

        /// <summary>
        /// Builds one entry per distinct item name from the offset onward, using the name as both
        /// id and display name. requiredLevel is the index in the full list, so with offset 2 the
        /// first entry gets 2. A repeated name is logged and skipped, which keeps ids unique;
        /// GetAllPrices depends on that.
        /// </summary>
        private static List<ShopItemVO> ExtractShopItemsVOs(List<MergeItemScriptable> mergableItems, int offset)
        {
            var vos = new List<ShopItemVO>();

            var usedIds = new List<string>();
            
            for (var i = 0; i < mergableItems.Count; i++)
            {
                if (i < offset)
                    continue;

                var item = mergableItems[i];
                if (usedIds.Contains(item.ItemName))
                {
                    Debug.LogError("Duplicated shop item ID of digging machine: " + item.ItemName + " !!!");
                    continue;
                }
                
                usedIds.Add(item.ItemName);

                vos.Add(new ShopItemVO(
                    id: item.ItemName,
                    itemName: item.ItemName,
                    category: CATEGORY_NAME,
                    price: -1,      // will be calculated
                    requiredLevel: i,
                    xpPoints: 0,
                    isAlreadyOwned: false,
                    numAvailable: int.MaxValue
                ));
            }

            return vos;
        }

        /// <summary>
        /// The base engine does the purchase and reports the paid price through the ref argument.
        /// Only on success is the item's price recomputed, now that one more copy is owned, and
        /// both events raised. If the id matches no entry, success is still returned without any
        /// event.
        /// </summary>
        public override ShoppingResult BuyItem(string itemID, int amount = 1)
        {
            double price = 0;

            var buyResult = base.BuyItem(itemID, amount, false, ref price);
            if (buyResult != ShoppingResult.success)
            {
                // only success can proceed after here
                return buyResult;
            }

            for (int i = 0; i < _shopItemsVOs.Count; i++)
            {
                if (_shopItemsVOs[i].id == itemID)
                {
                    var item = _shopItemsVOs[i];
                    item.price = CalculateItemPrice(item.id);
                    _shopItemsVOs[i] = item;

                    // price is the amount just paid, from the base call, not the new price set
                    // above.
                    CallShopItemBecomesPropertyEvent(itemID, amount, price, item.xpPoints);

                    if (OnItemBought != null)
                        OnItemBought(itemID, GetItemLevel(itemID), GetNumItemsOwned(itemID));

                    return buyResult;
                }
            }
            
            return buyResult;
        }

        /// <summary>
        /// Linear search by id; an unknown id is logged and gives -1.
        /// </summary>
        public float GetPrice(string itemID)
        {
            for (int i=0; i<_shopItemsVOs.Count; i++)
            {
                if (_shopItemsVOs[i].id == itemID)
                {
                    return (float)_shopItemsVOs[i].price;
                }
            }
            Debug.LogError("Couldnt find item with requested ID to get its price: \"" + itemID + "\"");
            return -1;
        }

        /// <summary>
        /// Add would throw on a repeated id, which ExtractShopItemsVOs prevents.
        /// </summary>
        public Dictionary<string, float> GetAllPrices()
        {
            var prices = new Dictionary<string, float>();
            for (int i = 0; i < _shopItemsVOs.Count; i++)
            {
                var item = _shopItemsVOs[i];
                prices.Add(item.id, (float)item.price);
            }
            return prices;
        }

        /// <summary>
        /// Array.Clone makes a new array over the same item objects, so callers can't reorder or
        /// replace this shop's entries but do share the items.
        /// </summary>
        public MergeItemScriptable[] GetData()
        {
            return (MergeItemScriptable[])_mergableItems.Clone();
        }

        private MergeItemScriptable GetMergableItemByName(string name)
        {
            for (int i=0; i<_mergableItems.Length; i++)
            {
                if (_mergableItems[i].ItemName == name)
                {
                    return _mergableItems[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Position in the trimmed array plus the offset: with offset 2, position 0 gives 2. Gives
        /// -1 if the name is absent.
        /// </summary>
        private int GetItemLevel(string itemID)
        {
            for (int i = 0; i < _mergableItems.Length; i++)
            {
                if (_mergableItems[i].ItemName == itemID)
                {
                    return i+_mergableItemsOffset;
                }
            }
            return -1;
        }

        /// <summary>
        /// Base price while none are owned; otherwise base price times (1 + owned × coefficient),
        /// rounded up. Example: base 10, coefficient 0.25 and 3 owned give 10 × 1.75 = 17.5, which
        /// becomes 18.
        /// </summary>
        private float CalculateItemPrice(string itemID)
        {
            var item = GetMergableItemByName(itemID);
            var numOwned = GetNumItemsOwned(itemID);
            if (numOwned == 0)
            {
                return item.BasePrice;
            }
            return Mathf.Ceil(item.BasePrice * (1 + numOwned * this._priceCoefficient));
        }
    }
}
