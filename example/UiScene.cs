// A world scene's UI as the editor saved it: InGameUIManager with the HUD, buttons, notifications, tutorials, shops and popups.
using Fight;
using Galnovia.Pooling;
using Merge;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static MergeFight.Example.Wire;

namespace MergeFight.Example {
    public static class UiScene {
        public static InGameUIManager Build(int world) {
            var root = Obj("InGameUI");
            var ui = Add<InGameUIManager>(root);
            var overlay = Obj("OverlayCanvas", root);
            var worldCanvas = Obj("WorldCanvas", root);

            var gold = Obj("GoldCounter", overlay, new Vector3(200, 1840, 0));
            var goldTarget = Obj("GoldTarget", overlay, new Vector3(120, 1840, 0));
            var damage = Obj("DamageAmount", overlay, new Vector3(880, 1840, 0));
            var damageUpTarget = Obj("DamageUpTarget", overlay, new Vector3(880, 1840, 0));
            var damageUpPool = Add<PoolController>("DamageUpPool", overlay, ("_Prefab", UiPrefabs.DamageUpComm));
            var healthBar = Obj("EnemyHealthBar", overlay, new Vector3(760, 1500, 0));
            Add<HealthBar>(healthBar, ("_HealthBarFill", Add<Image>("EnemyHealthFill", healthBar)));
            var level = Obj("PlayerLevel", overlay, new Vector3(540, 1840, 0));
            var expTarget = Obj("ExpTarget", level);
            var waveInfo = Obj("WaveInfo", overlay, new Vector3(540, 1760, 0));

            var fightButton = PersistentButton("FightButton", overlay, ui, "Evt_FightButtonPressed");
            fightButton.transform.localPosition = new Vector3(540, 1020, 0);
            var fightParticles = new GameObject[3];
            for (int i = 0; i < fightParticles.Length; i++) {
                fightParticles[i] = Obj("FightButtonParticle" + i, fightButton.gameObject, false);
                Add<Animator>(fightParticles[i]).Clip(null, 0.5f);
            }
            var predicted = Obj("PredictedClicks", fightButton.gameObject, false);

            var buyTile = PersistentButton("BuyTileButton", overlay, ui, "Evt_BuyTile");
            var buyTileAvailable = Obj("BuyTileAvailable", buyTile.gameObject, false);
            var buyTileUnavailable = Obj("BuyTileUnavailable", buyTile.gameObject);
            var shopButton = PersistentButton("ShopButton", overlay, ui, "Evt_ShopButtonPressed").gameObject;
            shopButton.SetActive(false);
            var shopButtonLocked = Obj("ShopButtonLocked", overlay);
            Label("ShopButtonLockedLabel", shopButtonLocked, "Shop locked");
            var ascendButton = PersistentButton("AscendButton", overlay, ui, "Evt_AscendButton").gameObject;
            ascendButton.SetActive(false);
            PersistentButton("AscendShopButton", overlay, ui, "Evt_AscendCurrencyShopButton");

            var notifications = Obj("Notifications", overlay);
            var bossBattle = Notification("NotificationBossBattle", notifications, "Boss battle!").Clip(null, 2f);
            var newLevel = Notification("NotificationNewLevel", notifications, null)
                .Clip(null, 1f, "Evt_NotificationLevelClearBlack").Clip(null, 2.5f, "Evt_NotificationLevelFinished");
            Add<NotificationLevel>(newLevel.gameObject);
            var notificationBuyTile = Notification("NotificationBuyTile", notifications, "Buy a new tile!").Clip("Disappear", 0.3f);
            var notificationShopButton = Notification("NotificationShopButton", notifications, "New gems in the shop!").Clip("Disappear", 0.3f);
            var notificationGridFull = Notification("NotificationGridFull", notifications, "The board is full!").Clip("Disappear", 0.3f);
            var notificationShopItemForAd = Notification("NotificationShopItemForAd", notifications, "Free gem in the shop!").Clip("Disappear", 0.3f);

            var tutorials = Obj("Tutorials", overlay);
            var firstBox = Notification("FirstBoxTutorial", tutorials, "Tap the chest to open it!");
            var firstBoxPointer = Obj("FirstBoxPointer", firstBox.gameObject);
            PersistentButton("TutorialFirstChestButton", firstBoxPointer, ui, "Evt_TutorialTapToOpenChest");
            var secondBox = Notification("SecondBoxTutorial", tutorials, "Tap the second chest!");
            var secondBoxPointer = Obj("SecondBoxPointer", secondBox.gameObject);
            PersistentButton("TutorialSecondChestButton", secondBoxPointer, ui, "Evt_TutorialTapSecondChest");
            var dragToMerge = Notification("DragToMerge", tutorials, "Drag a gem onto an equal one to merge!");
            var dragFrom = Obj("DragFromPointer", dragToMerge.gameObject);
            var dragTo = Obj("DragToPointer", dragToMerge.gameObject);
            var dragHand = Add<TutorialDragToMergeAnimator>("DragHand", dragToMerge.gameObject);
            var spam = Notification("SpamButtonForChests", tutorials, "Tap to fight and win chests!");
            PersistentButton("TutorialFightButton", spam.gameObject, ui, "Evt_TutorialSpamButtonForChests");
            var tutorialBuyTile = Notification("TutorialBuyTile", tutorials, "Buy a new tile!");
            PersistentButton("TutorialBuyTileButton", tutorialBuyTile.gameObject, ui, "Evt_TutorialBuyTile");

            var shopPanel = Obj("Shop", overlay, false);
            var shop = Add<MergeableItemsShopController>(shopPanel);
            var shopGold = Obj("ShopGoldCounter", shopPanel);
            PersistentButton("CloseShopButton", shopPanel, shop, "Evt_CloseShopButton");
            var scroll = Add<ScrollRect>("ShopScroll", shopPanel);
            var entries = Obj("ShopEntries", scroll.gameObject);
            var giftbox = Obj("Giftbox", shopPanel);
            var gift = Add<MergeGiftboxController>(giftbox);
            var timerGroup = Obj("GiftTimerGroup", giftbox);
            Set(gift, ("_ParentShop", shop), ("_TimerDisplay", Add<MergeTimerDisplay>(giftbox)), ("_TimerTextField", Add<Text>("GiftTimerText", timerGroup)),
                ("_TimerGroup", timerGroup), ("_ClaimButton", PersistentButton("ClaimGiftButton", giftbox, gift, "Evt_OnGiftboxClaimed")),
                ("_BackgroundImage", Add<Image>(giftbox)), ("_BackgroundActive", new Sprite("GiftboxReady")), ("_BackgroundInactive", new Sprite("GiftboxWaiting")),
                ("_animator", Add<Animator>(giftbox)), ("_GiftCooldown", 7200));
            Set(shop, ("_ItemsContainer", entries.transform), ("_ShopItem", UiPrefabs.ShopEntry), ("_EntriesScrollRect", scroll), ("_UnknownItem", new Sprite("UnknownGem")),
                ("_GiftboxController", gift), ("_AdLoadingCircleAnimator", Add<Animator>(Obj("ShopAdLoading", shopPanel, false))),
                ("_OfferUpgradeChest_Shop_UnlockMinLevel", 4), ("_OfferUpgradeChest_Shop_EveryX_OnSuccess", 3), ("_OfferUpgradeChest_Shop_EveryX_OnRefusal", 3),
                ("_OfferUpgradeChest_Shop_MinTargetItemLevel", 1), ("_OfferUpgradeChest_Shop_LevelUpAmountPerAd", 1), ("_OfferUpgradeChest_Shop_MaxLevelReachedOffset", 1),
                ("_OfferUpgradeChest_BonusDrop_UnlockMinLevel", 4), ("_OfferUpgradeChest_BonusDrop_EveryX_OnSuccess", 3), ("_OfferUpgradeChest_BonusDrop_EveryX_OnRefusal", 3),
                ("_OfferUpgradeChest_BonusDrop_MinTargetItemLevel", 1), ("_OfferUpgradeChest_BonusDrop_LevelUpAmountPerAd", 1), ("_OfferUpgradeChest_BonusDrop_MaxLevelReachedOffset", 1),
                ("_OfferUpgradeChest_ShopGift_UnlockMinLevel", 4), ("_OfferUpgradeChest_ShopGift_MinTargetItemLevel", 1), ("_OfferUpgradeChest_ShopGift_LevelUpAmountPerAd", 1),
                ("_OfferUpgradeChest_ShopGift_MaxLevelReachedOffset", 1),
                ("_ItemForAd_UnlockMinLevel", 4), ("_ItemForAd_MaxLevelReachedOffset", 2), ("_ItemForAd_MaxAdAmount", 2), ("_ItemForAd_LockCooldownInSeconds", 60));

            var ascendShopPanel = Obj("AscendShop", overlay, false);
            var ascendShop = Add<AscendCurrencyShop>(ascendShopPanel, ("_MainCanvasGroup", Add<CanvasGroup>(ascendShopPanel)),
                ("_ItemsContainer", Obj("AscendEntries", ascendShopPanel).transform), ("_AscendCurrencyShopEntryPrefab", UiPrefabs.AscendEntry));
            PersistentButton("CloseAscendShopButton", ascendShopPanel, ui, "Evt_AscendCurrencyShopButton");

            var popups = Obj("Popups", overlay);
            var idleMoney = Popup<IdleMoneyPopup>("IdleMoneyPopup", popups, "Idle money");
            Set(idleMoney, ("_MainAnimator", Add<Animator>(idleMoney.gameObject)), ("_AmountOfMoney", Add<Text>("IdleMoneyAmount", idleMoney.gameObject)));
            PersistentButton("IdleMoneyCloseButton", idleMoney.gameObject, idleMoney, "Evt_ClosePopup");
            var advance = Popup<MergeAdvancedPopup>("AdvancePopup", popups, "New gem!");
            Set(advance, ("_MainAnimator", Add<Animator>(advance.gameObject)), ("_image", Add<Image>("AdvanceGemIcon", advance.gameObject)),
                ("_name", Add<Text>("AdvanceGemName", advance.gameObject)), ("_damageUp", Add<Text>("AdvanceDamageUp", advance.gameObject)));
            PersistentButton("AdvanceCloseButton", advance.gameObject, advance, "Evt_ClosePopup");
            var win = Popup<MergeWinPopup>("WinPopup", popups, "You merged the highest gem!");
            PersistentButton("WinButton", win.gameObject, win, "Evt_WinButtonClicked");
            var levelUp = Popup<PlayerLevelUpPopup>("LevelUpPopup", popups, "Level up!");
            var levelUpGo = levelUp.gameObject;
            Set(levelUp, ("_MainAnimator", Add<Animator>(levelUpGo).Clip(null, 0.5f, "Evt_IntroFinished").Clip("Continue", 0.3f, "Evt_SwitchModel")),
                ("_PreviousLevelAmount", Add<Text>("LevelUpPreviousLevel", levelUpGo)), ("_LevelAmountFill", Add<Image>("LevelUpFill", levelUpGo)),
                ("_LevelAmount", Add<Text>("LevelUpLevel", levelUpGo)), ("_GoldCurrencyAmount", Add<Text>("LevelUpGold", levelUpGo)),
                ("_DamageAmount", Add<Text>("LevelUpDamage", levelUpGo)), ("_PlayerLevelUpAmountGoingUpAnimationCurve", AnimationCurve.EaseInOut(0, 0, 1, 1)),
                ("_HoleTop", Rect(Obj("HoleTop", levelUpGo, new Vector3(540, 1700, 0)))), ("_HoleBottom", Rect(Obj("HoleBottom", levelUpGo, new Vector3(540, 1100, 0)))),
                ("_HoleLeft", Rect(Obj("HoleLeft", levelUpGo, new Vector3(240, 1400, 0)))), ("_HoleRight", Rect(Obj("HoleRight", levelUpGo, new Vector3(840, 1400, 0)))));
            PersistentButton("LevelUpCloseButton", levelUpGo, levelUp, "Evt_ClosePopup");
            var chest = Popup<MergeChestUpgradePopup>("ChestUpgradePopup", popups, "Upgrade your chest!");
            var chestGo = chest.gameObject;
            var chestAnimator = Add<Animator>(chestGo).Clip(null, 0.5f, "Evt_IntroDone").Clip("Upgrade", 0.5f, "Evt_SwitchData");
            Add<MergeChestUpgradePopupAnimatorEventHelper>(chestGo, ("_popup", chest));
            var upgradeButton = PersistentButton("ChestUpgradeWatchAdButton", chestGo, chest, "Evt_WatchAd").gameObject;
            var claimButton = PersistentButton("ChestUpgradeClaimButton", chestGo, chest, "Evt_ClosePopup").gameObject;
            PersistentButton("ChestUpgradeCloseButton", chestGo, chest, "Evt_ClosePopup");
            Set(chest, ("_MainAnimator", chestAnimator), ("_Name", Add<Text>("ChestUpgradeGemName", chestGo)), ("_ImageCurrentItem", Add<Image>("ChestUpgradeCurrentIcon", chestGo)),
                ("_ImageNextItemUpgrade", Add<Image>("ChestUpgradeNextIcon", upgradeButton)), ("_ImageNextItemClaim", Add<Image>("ChestClaimIcon", claimButton)),
                ("_DamageUp", Add<Text>("ChestUpgradeDamage", chestGo)), ("_UpgradeButton", upgradeButton), ("_ClaimButton", claimButton),
                ("_AdLoadingCircleAnimator", Add<Animator>(Obj("ChestUpgradeAdLoading", chestGo, false))));
            Add<MergePopupManager>(popups, ("_GenericPopupPrefab", UiPrefabs.GenericPopup), ("_GenericPopupParent", Obj("GenericPopups", popups).transform),
                ("_IdleMoneyPopup", idleMoney), ("_MergeAdvancedPopup", advance), ("_MergeWinPopup", win), ("_PlayerLevelUpPopup", levelUp), ("_MergeChestUpgradePopup", chest));

            return Set(ui, ("_SuffixArray", GameData.Suffixes),
                ("_OverlayCanvas", Add<Canvas>(overlay)), ("_OverlayCanvasScaler", Add<CanvasScaler>(overlay)),
                ("_WorldCanvas", Add<Canvas>(worldCanvas)), ("_WorldCanvasScaler", Add<CanvasScaler>(worldCanvas)),
                ("_CurrentDamage", Add<TextMeshProUGUI>("DamageText", damage)), ("_DamageAmountAnimator", Add<Animator>(damage)),
                ("_DamageUpCommPoolController", damageUpPool), ("_DamageUpCommTarget", Rect(damageUpTarget)), ("_EnemyHealthBar", healthBar.GetComponent<HealthBar>()),
                ("_CurrentGold", new[] { Add<TextMeshProUGUI>("GoldText", gold), Add<TextMeshProUGUI>("ShopGoldText", shopGold) }),
                ("_CurrentGoldAnimator", new[] { Add<Animator>(gold), Add<Animator>(shopGold) }), ("_GoldTarget", Rect(goldTarget)),
                ("_MainButton", fightButton), ("_FightButtonPressedParticle", fightParticles), ("_AttackButtonAnimator", Add<Animator>(fightButton.gameObject)),
                ("_PredictedClickAmountText", Add<TextMeshProUGUI>("PredictedClicksText", predicted)), ("_PredictedClickAmountAnimator", Add<Animator>(predicted)),
                ("_PredictedClickAmountButtonFill", Add<Image>("PredictedClicksFill", predicted)),
                ("_PlayerLevelAnimator", Add<Animator>(level)), ("_PlayerLevelAmount", Add<Image>("PlayerLevelFill", level)),
                ("_PlayerLevelText", Add<TextMeshProUGUI>("PlayerLevelText", level)), ("_ExpTarget", Rect(expTarget)),
                ("_BuyTileButton", buyTile), ("_BuyTileButtonAvailable", buyTileAvailable), ("_BuyTileButtonUnavailable", buyTileUnavailable),
                ("_BuyTileButtonAvailableText", Add<TextMeshProUGUI>("BuyTileAvailableText", buyTileAvailable)),
                ("_BuyTileButtonUnavailableText", Add<TextMeshProUGUI>("BuyTileUnavailableText", buyTileUnavailable)),
                ("_StartLevelText", Add<TextMeshProUGUI>("StartLevelText", waveInfo)), ("_EndLevelText", Add<TextMeshProUGUI>("EndLevelText", waveInfo)),
                ("_WaveProgressFill", Add<Image>("WaveProgressFill", waveInfo)), ("_EncounterProgressFill", Add<Image>("EncounterProgressFill", waveInfo)),
                ("_EncounterText", Add<TextMeshProUGUI>("EncounterText", waveInfo)),
                ("_AscendButton", ascendButton), ("_CurrentAscendCurrency", Add<Text>("AscendCurrencyText", overlay)), ("_AscendCurrencyShop", ascendShop),
                ("_NotificationBossBattle", bossBattle), ("_NotificationNewLevel", newLevel),
                ("_NotificationNewLevelLevelNr", Add<TextMeshProUGUI>("NewLevelNumber", newLevel.gameObject)),
                ("_NotificationNewLevelWorldTitle", Add<TextMeshProUGUI>("NewLevelWorldTitle", newLevel.gameObject)),
                ("_NotificationBuyTile", notificationBuyTile), ("_NotificationShopButton", notificationShopButton), ("_NotificationGridFull", notificationGridFull),
                ("_NotificationShopItemForAd", notificationShopItemForAd),
                ("_ShopButtonAvailable", shopButton), ("_ShopButtonUnavailable", shopButtonLocked), ("_MergeableItemsShopController", shop),
                ("_TutorialsParent", tutorials), ("_FirstBoxPos", new[] { Rect(firstBoxPointer), Rect(dragFrom) }), ("_SecondBoxPos", new[] { Rect(secondBoxPointer), Rect(dragTo) }),
                ("_DragToMergeHelper", dragHand), ("_FirstBoxTutorial", firstBox), ("_SecondBoxTutorial", secondBox), ("_DragToMerge", dragToMerge),
                ("_SpamButtonForChests", spam), ("_TutorialBuyTile", tutorialBuyTile));
        }

        static RectTransform Rect(GameObject go) => (RectTransform)go.transform;

        static Text Label(string name, GameObject parent, string text) {
            var label = Add<Text>(name, parent);
            label.text = text;
            return label;
        }

        static Animator Notification(string name, GameObject parent, string text) {
            var go = Obj(name, parent, false);
            if (text != null) Label(name + "Label", go, text);
            return Add<Animator>(go);
        }

        static T Popup<T>(string name, GameObject parent, string title) where T : Component {
            var go = Obj(name, parent, false);
            Label(name + "Title", go, title);
            return Add<T>(go);
        }
    }
}
