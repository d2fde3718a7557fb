/*
 * Checks shop purchases against the game's static gold: limits and owned counts that survive a
 * rebuilt shop, gems locked by shop level or not sold at all, refusals that take no gold, and a
 * price that rises with each gem bought.
 */
using System.Collections.Generic;
using Merge;
using MergeFight.Example;
using Xunit;

namespace MergeFight.Tests {
    public class MergeShopTests {
        public MergeShopTests() {
            UnityEngine.Engine.Reset();
        }

        /// <summary>
        /// Paying the whole balance first sets the gold to exactly the amount, whatever was there
        /// before.
        /// </summary>
        private static void SetGold(double amount) {
            GameLogic.PayGold(GameLogic.GoldAmount);
            GameLogic.AddGold(amount, false);
        }

        private static MergeableItemsShop NewGemShop(int shopLevel) {
            var gems = new List<MergeItemScriptable>();
            for (int i = 0; i < 4; i++) {
                gems.Add(Wire.Asset<MergeItemScriptable>("Gem" + i, ("_ItemName", "Gem" + i), ("_BasePrice", 100f)));
            }
            return new MergeableItemsShop(gems, 1, shopLevel, 0.15f);
        }

        [Fact]
        public void AnItemCannotBeBoughtPastItsLimitEvenAfterARestart() {
            SetGold(100);
            // A tile priced at 10; buying it takes the gold from 100 to 90, and the refused second
            // buy takes nothing.
            var items = new List<MergeShopEngine.ShopItemVO> { new MergeShopEngine.ShopItemVO("Tile", "Tile", "Misc", 10, 0, 0, false, 1) };
            Assert.Equal(ShoppingResult.success, new MergeShopEngine("Test", items, 0).BuyItem("Tile"));

            var reloaded = new MergeShopEngine("Test", items, 0);

            Assert.Equal(ShoppingResult.allAvailableAlreadyAcquired, reloaded.BuyItem("Tile"));
            Assert.Equal(1, reloaded.GetNumItemsOwned("Tile"));
            Assert.Equal(90, GameLogic.GoldAmount);
        }

        [Fact]
        public void AGemAboveTheShopLevelIsLockedUntilTheLevelRises() {
            SetGold(1000);
            var shop = NewGemShop(1);

            Assert.Equal(ShoppingResult.notAvailableOnCurrLevel, shop.BuyItem("Gem2"));
            Assert.Equal(1000, GameLogic.GoldAmount);

            // Raising the shop level opens Gem2 on the same shop, without rebuilding it.
            shop.CurrShopLevel = 2;
            Assert.Equal(ShoppingResult.success, shop.BuyItem("Gem2"));
        }

        [Fact]
        public void GemsBelowTheOffsetAreNotSold() {
            SetGold(1000);

            Assert.Equal(ShoppingResult.noSuchItemFound, NewGemShop(3).BuyItem("Gem0"));
        }

        [Fact]
        public void AnUnaffordableGemTakesNoGoldAndKeepsItsPrice() {
            SetGold(99);
            var shop = NewGemShop(1);

            Assert.Equal(ShoppingResult.notEnougMoney, shop.BuyItem("Gem1"));

            Assert.Equal(99, GameLogic.GoldAmount);
            Assert.Equal(0, shop.GetNumItemsOwned("Gem1"));
            Assert.Equal(100f, shop.GetPrice("Gem1"));
        }

        [Fact]
        public void EachBoughtGemPaysItsPriceAndRaisesTheNextOneAcrossARestart() {
            SetGold(1000);
            var shop = NewGemShop(1);

            shop.BuyItem("Gem1");
            Assert.Equal(900, GameLogic.GoldAmount);
            // Each purchase adds 15% of the base price: 100, then 115, then 130, so 1000 minus 100
            // minus 115 leaves 785.
            Assert.Equal(115f, shop.GetPrice("Gem1"));
            shop.BuyItem("Gem1");
            Assert.Equal(785, GameLogic.GoldAmount);

            // A rebuilt shop reads the two purchases back, and the rise stays per gem, leaving
            // Gem2 at its base.
            Assert.Equal(130f, NewGemShop(1).GetPrice("Gem1"));
            Assert.Equal(100f, shop.GetPrice("Gem2"));
        }
    }
}
