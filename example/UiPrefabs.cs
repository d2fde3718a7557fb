// The UI prefabs the editor would hold: shop entry, ascend-shop entry, generic popup and the damage-up pop-up.
using Merge;
using UnityEngine;
using UnityEngine.UI;
using static MergeFight.Example.Wire;

namespace MergeFight.Example {
    public static class UiPrefabs {
        public static MergeableItemsShopEntry ShopEntry;
        public static GameObject AscendEntry;
        public static MergeGenericPopup GenericPopup;
        public static MergeDamageUpComm DamageUpComm;

        public static void Create() {
            ShopEntry = Prefab("ShopEntry", root => {
                var buyButton = Add<Button>(Obj("BuyGemButton", root));
                var active = Obj("Active", buyButton.gameObject);
                var notEnoughMoney = Obj("NotEnoughMoney", buyButton.gameObject, false);
                var locked = Obj("Locked", buyButton.gameObject, false);
                Add<MergeableItemsShopEntryButton>(buyButton.gameObject, ("_Active", active), ("_NotEnoughMoney", notEnoughMoney), ("_Locked", locked),
                    ("_PriceLabelActive", Add<Text>("PriceActive", active)), ("_PriceLabelInactive", Add<Text>("PriceInactive", notEnoughMoney)));
                var entry = Add<MergeableItemsShopEntry>(root, ("_MainIconImage", Add<Image>("Icon", root)), ("_ItemNameLabel", Add<Text>("ItemName", root)),
                    ("_ItemDamageLabel", Add<Text>("ItemDamage", root)), ("_BuyButton", buyButton.GetComponent<MergeableItemsShopEntryButton>()));
                Set(entry, ("_AdvertButton", PersistentButton("AdvertButton", root, entry, "Evt_BuyForAdButton").gameObject));
            }).GetComponent<MergeableItemsShopEntry>();

            AscendEntry = Prefab("AscendEntry", root => {
                var entry = Add<AscendCurrencyShopEntry>(root, ("_EntryName", Add<Text>("UpgradeName", root)), ("_LevelName", Add<Text>("UpgradeLevel", root)));
                var button = PersistentButton("AscendUpgradeButton", root, entry, "Evt_Clicked");
                Set(entry, ("_Price", Add<Text>("UpgradePrice", button.gameObject)));
            });

            GenericPopup = Prefab("GenericPopup", root => {
                var buttons = new[] { Add<Button>("PopupButton1", root), Add<Button>("PopupButton2", root) };
                Add<MergeGenericPopup>(root, ("_Title", Add<Text>("PopupTitle", root)), ("_Message", Add<Text>("PopupMessage", root)), ("_Buttons", buttons),
                    ("_ButtonLabels", new[] { Add<Text>("PopupButton1Label", buttons[0].gameObject), Add<Text>("PopupButton2Label", buttons[1].gameObject) }));
            }).GetComponent<MergeGenericPopup>();

            DamageUpComm = Prefab("DamageUpComm", root => {
                Add<MergeDamageUpComm>(root, ("_RectTransform", root.transform as RectTransform), ("_DamageAmount", Add<Text>("DamageUpAmount", root)));
            }).GetComponent<MergeDamageUpComm>();
        }
    }
}
