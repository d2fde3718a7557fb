/*
 * Keeps one shop's item list and its per-item owned and ordered counts, persisting each count in
 * ObscuredPrefs under shop ID + prefix + item ID and mirroring them in dictionaries filled at
 * construction. BuyItem checks CanItemBeAcquired, pays gold, raises the owned count and fires
 * EventOnShopItemBecomesProperty. MakeOrder runs the same checks but only records an order, and
 * ClaimOrder later moves the whole ordered count to owned and fires the event. Lookups of unknown
 * IDs fall back to a placeholder item whose category is NOT_DEFINED.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Merge
{
    public class MergeShopEngine
    {
        public struct ShopItemVO
        {
            public string id;
            public string itemName;
            public string category;
            public double price;
            public int requiredLevel;
            public double xpPoints;
            public bool isAlreadyOwned;
            public int numAvailable;

            public ShopItemVO(string id, string itemName, string category, double price, int requiredLevel, double xpPoints, bool isAlreadyOwned, int numAvailable)
            {

                this.id = id;
                this.itemName = itemName;
                this.category = category;
                this.price = price;
                this.requiredLevel = requiredLevel;
                this.xpPoints = xpPoints;
                this.isAlreadyOwned = isAlreadyOwned;
                this.numAvailable = numAvailable;
            }
        };

        public event Action<string, int, double, double> EventOnShopItemBecomesProperty;       // item id, count, spent gold, xp points 

        private const string OWNED_ITEM_KEY_PREFIX = "_BoughtShopItem_";
        private const string ORDERED_ITEM_KEY_PREFIX = "_OrderedShopItem_";

        private const string NOT_DEFINED = "unknown";

        /// <summary>
        /// Compared against each item's requiredLevel; the CurrShopLevel setter changes it with no
        /// check, and the new value applies to the next level test.
        /// </summary>
        protected int _currShopLevel;

        protected string _shopID;

        protected List<ShopItemVO> _shopItemsVOs;

        /// <summary>
        /// In-memory mirrors of the persisted counts keyed by item ID; at construction they hold
        /// only IDs with a positive count.
        /// </summary>
        protected Dictionary<string, int> _ownedItems;

        protected Dictionary<string, int> _orderedItems;

        public MergeShopEngine(string shopID, List<ShopItemVO> shopItems, int shopLevel)
        {
            _shopID = shopID;
            _shopItemsVOs = shopItems;
            _currShopLevel = shopLevel;
            _ownedItems = GetNumOwnedItems();
            _orderedItems = GetNumOrderedItems();
        }

        public int CurrShopLevel { get { return _currShopLevel; } set { _currShopLevel = value; } }

        public ShoppingResult MakeOrder(string itemID, int amount = 1)
        {
            var acquirability = CanItemBeAcquired(itemID, amount);
            if (acquirability != ShoppingResult.success)
            {
                return acquirability;
            }

            var shopItemVO = GetShopItemVOByID(itemID);

            // Gold is only compared here, never deducted; ClaimOrder later turns the order into
            // owned items without a payment.
            double totalPrice = shopItemVO.price * amount;
            if (GameLogic.GoldAmount < totalPrice)
            {
                return ShoppingResult.notEnougMoney;
            }
            
            ChangeOrderedItems(itemID, amount);

            return ShoppingResult.success;
        }
        
    

        /// <summary>
        /// Writes withdrawnMoney only on success, so on any failure the caller's value stays as
        /// passed; the event is raised only when dispatchBuyEvent is true.
        /// </summary>
        protected virtual ShoppingResult BuyItem(string itemID, int amount, bool dispatchBuyEvent, ref double withdrawnMoney)
        {
            

			var acquirability = CanItemBeAcquired(itemID, amount);
			if (acquirability != ShoppingResult.success)
			{
				return acquirability;
			}
			var shopItemVO = GetShopItemVOByID(itemID);

			double totalPrice = shopItemVO.price * amount;

			if (GameLogic.GoldAmount < totalPrice)
			{
				return ShoppingResult.notEnougMoney;
			}
			



			// Gold is paid before the owned count rises, and the event carries the full total,
			// e.g. price 50 and amount 3 report 150.
			GameLogic.PayGold(totalPrice);
			withdrawnMoney = totalPrice;

			IncreaseNumOwnedItems(itemID, amount);
			if (dispatchBuyEvent)
			{
				CallShopItemBecomesPropertyEvent(itemID, amount, withdrawnMoney, shopItemVO.xpPoints);
			}

			return ShoppingResult.success;
        }

        public ShoppingResult ClaimOrder(string itemID)
        {
            // Checks the in-memory mirror, so an ID with no positive ordered count returns
            // noSuchItemFound.
            if (!_orderedItems.ContainsKey(itemID))
            {
                return ShoppingResult.noSuchItemFound;
            }

            var amount = GetNumOrderedItems(itemID);
            // Subtracting the full stored amount brings the count to zero, which also removes the
            // ID from _orderedItems.
            ChangeOrderedItems(itemID, -amount);
            IncreaseNumOwnedItems(itemID, amount);
            var shopItemVO = GetShopItemVOByID(itemID);
            // The event reports amount times the current price as spent gold even though this
            // method deducts nothing.
            CallShopItemBecomesPropertyEvent(itemID, amount, amount * shopItemVO.price, shopItemVO.xpPoints);

            return ShoppingResult.success;
        }
       
        public virtual ShoppingResult BuyItem(string itemID, int amount = 1)
        {
            double withdrawnMoney = 0;
            return BuyItem(itemID, amount, true, ref withdrawnMoney);
        }

        /// <summary>
        /// Checks run in a fixed order, so the first failing rule decides the result: unknown ID,
        /// count limit, shop level, then gold for price times amount.
        /// </summary>
        public ShoppingResult CanItemBeAcquired(string itemID, int amount=1)
        {
            var shopItemVO = GetShopItemVOByID(itemID);

            if (shopItemVO.category == NOT_DEFINED)
            {
                return ShoppingResult.noSuchItemFound;
            }

            // Owned plus ordered plus the requested amount are counted against the limit.
            int totalNum = GetNumOwnedItems(shopItemVO.id) + GetNumOrderedItems(shopItemVO.id) + amount;
            // Example: numAvailable 3, owned 1, ordered 1 and amount 2 give 4 > 3, so
            // allAvailableAlreadyAcquired; amount 1 gives 3, which passes.
            if (totalNum > shopItemVO.numAvailable)
            {
                return ShoppingResult.allAvailableAlreadyAcquired;
            }

            if (_currShopLevel < shopItemVO.requiredLevel)
            {
                return ShoppingResult.notAvailableOnCurrLevel;
            }
            double totalPrice = shopItemVO.price * amount;
            if (GameLogic.GoldAmount < totalPrice)
            {
                return ShoppingResult.notEnougMoney;
            }

            return ShoppingResult.success;
        }



        /// <summary>
        /// Returns a copy, so callers can change it without touching the engine's state.
        /// </summary>
        public Dictionary<string, int> GetAllPossessedItems()
        {
            return new Dictionary<string, int>(_ownedItems);
        }

        public int GetNumItemsOwned(string itemID)
        {
            int num;
            if (_ownedItems.TryGetValue(itemID, out num))
            {
                return num;
            }
            return 0;
        }

        /// <summary>
        /// Checks one unit's price only; for an unknown ID the placeholder price 0 makes this true
        /// whenever GoldAmount is not negative.
        /// </summary>
        public bool CanAfford(string itemID)
        {
            var itemVO = GetShopItemVOByID(itemID);
            return itemVO.price <= GameLogic.GoldAmount;
        }

        /// <summary>
        /// Only items whose requiredLevel equals level exactly are summed; the result is 0 when
        /// none match.
        /// </summary>
        public double GetTotalXPPointsForLevel(int level)
        {
            double rslt = 0;
            int len = _shopItemsVOs.Count;
            for (int i = 0; i < len; ++i)
            {
                var item = _shopItemsVOs[i];
                if (item.requiredLevel == level)
                {
                    rslt += item.xpPoints;
                }
            }
            return rslt;
        }

        /// <summary>
        /// Starts at 0, so a level with no items, or only items priced 0 or less, gives 0.
        /// </summary>
        public double GetMaxItemPriceForLevel(int level)
        {
            double rslt = 0;
            int len = _shopItemsVOs.Count;
            for (int i = 0; i < len; ++i)
            {
                var item = _shopItemsVOs[i];
                if ((item.requiredLevel == level) && (item.price > rslt))
                {
                    rslt = item.price;
                }
            }
            return rslt;
        }

        public bool IsAvailableOnCurrShopLevel(string itemID)
        {
            return _currShopLevel >= GetShopItemVOByID(itemID).requiredLevel;
        }


        /// <summary>
        /// An item counts when unlocked, in the category, affordable for one unit, not flagged
        /// isAlreadyOwned in its VO, and with owned plus ordered still below numAvailable; gold is
        /// read once for the whole pass.
        /// </summary>
        public int GetNumItemsAvailableToBuy(string forCategory)
        {
            double money = GameLogic.GoldAmount;
            int count = 0;
            foreach (ShopItemVO item in _shopItemsVOs)
            {
                if (item.requiredLevel <= _currShopLevel && item.category == forCategory)
                {
                    if (item.price <= money && !item.isAlreadyOwned && 
                        (GetNumOwnedItems(item.id) + GetNumOrderedItems(item.id)) < item.numAvailable)
                    {
                        ++count;
                    }
                }
            }
            return count;
        }

        public int GetNumItemsUnlocked(string forCategory)
        {
            int count = 0;
            {
                int len = _shopItemsVOs.Count;
                for (int i = 0; i < len; ++i)
                {
                    var item = _shopItemsVOs[i];
                    if (item.requiredLevel <= _currShopLevel && item.category == forCategory)
                    {
                        ++count;
                    }
                }

            }
            return count;
        }

        /// <summary>
        /// Reads every listed item's stored ordered count and keeps only positive ones; the
        /// constructor uses it to fill _orderedItems.
        /// </summary>
        private Dictionary<string, int> GetNumOrderedItems()
        {
            var retVal = new Dictionary<string, int>();
            var len = _shopItemsVOs.Count;

            for (int i = 0; i < len; ++i)
            {
                var shopItemVO = _shopItemsVOs[i];
                var num = GetNumOrderedItems(shopItemVO.id);
                if (num > 0)
                {
                    retVal[shopItemVO.id] = num;
                }
            }

            return retVal;
        }

        private Dictionary<string, int> GetNumOwnedItems()
        {
            Dictionary<string, int> retVal = new Dictionary<string, int>();
            var len = _shopItemsVOs.Count;

            for (int i = 0; i < len; ++i)
            {
                var shopItemVO = _shopItemsVOs[i];
                var num = GetNumOwnedItems(shopItemVO.id);
                if (num > 0)
                {
                    retVal[shopItemVO.id] = num;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Linear search returning the first match; a missing ID logs an error and yields a
        /// placeholder with category and name NOT_DEFINED, price 0, requiredLevel int.MaxValue and
        /// numAvailable 0, so level checks fail for it.
        /// </summary>
        protected ShopItemVO GetShopItemVOByID(string id)
        {
            int len = _shopItemsVOs.Count;
            for (int i = 0; i < len; ++i)
            {
                if (_shopItemsVOs[i].id == id)
                {
                    return _shopItemsVOs[i];
                }
            }
            
            Debug.LogError("Requested shop item of ID that doesnt exist: " + id);
            return new ShopItemVO(id, NOT_DEFINED, NOT_DEFINED, 0, int.MaxValue, 0, false, 0);
        }

        private int GetNumOrderedItems(string id)
        {
            return CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(_shopID + ORDERED_ITEM_KEY_PREFIX + id, 0);
        }

        /// <summary>
        /// Clamps so the stored count never drops below zero: prev 2 with amount -5 becomes amount
        /// -2, storing 0 and removing the ID.
        /// </summary>
        private void ChangeOrderedItems(string id, int amount)
        {
            var prevNum = GetNumOrderedItems(id);
            if (prevNum + amount < 0)
            {
                amount = -prevNum;
            }

            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt(_shopID + ORDERED_ITEM_KEY_PREFIX + id, prevNum + amount);

            if (prevNum + amount == 0)
            {
                _orderedItems.Remove(id);
            }
            else if(_orderedItems.ContainsKey(id))
            {
                _orderedItems[id] += amount;
            }
            else
            {
                _orderedItems.Add(id, amount);
            }
        }


        private int GetNumOwnedItems(string id)
        {
            return CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(_shopID + OWNED_ITEM_KEY_PREFIX + id, 0);
        }

        private void IncreaseNumOwnedItems(string id, int amount)
        {
            // Adds to both the stored value and the mirror; unlike ChangeOrderedItems, this method
            // removes no ID and does not check the sign of amount.
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt(_shopID + OWNED_ITEM_KEY_PREFIX + id, GetNumOwnedItems(id) + amount);

            if (_ownedItems.ContainsKey(id))
            {
                _ownedItems[id] += amount;
            }
            else
            {
                _ownedItems.Add(id, amount);
            }
        }

        /// <summary>
        /// Zeroes only the stored count; _ownedItems keeps its old number, so GetNumItemsOwned and
        /// GetAllPossessedItems differ from the limit checks, which read the stored value, until a
        /// new engine is constructed.
        /// </summary>
        private void ResetNumOwnedItems(string id)
        {
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt(_shopID + OWNED_ITEM_KEY_PREFIX + id, 0);
        }



        protected void CallShopItemBecomesPropertyEvent(string itemID, int amount, double withdrawnMoney, double xpPoints)
        {
            if (EventOnShopItemBecomesProperty != null)
            {
                EventOnShopItemBecomesProperty(itemID, amount, withdrawnMoney, xpPoints);
            }
        }

        /// <summary>
        /// Treats each mergeable item's ItemName as a shop item ID and zeroes its stored owned
        /// count; ordered counts are left as they are.
        /// </summary>
        public void AscendUp(MergeableItemsContainer container)
        {
            for (int i = 0; i < container.MergeableItems.Count; i++)
            {
                ResetNumOwnedItems(container.MergeableItems[i].ItemName);                
            }
        }
    }
}
