/*
 * Drives the merge shop screen and three reward schemes tied to it. Initialize must run first: it
 * takes the shop logic and click handlers, copies the item data and loads persisted counters.
 * Opening the shop blocks the board and builds one UI entry per item on first open, refreshing the
 * entries on later opens; entries and item data share indices. Watching a rewarded ad can earn one
 * item at a time, with a limit on ads per cycle and a cooldown that keeps running across sessions.
 * Separate countdowns, lowered on purchases, shop gifts and bonus drops, decide when a chest
 * upgrade popup is offered.
 */
using System;
using System.Collections.Generic;
using Galnovia.Helpers;

using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;



namespace Merge
{
    public class MergeableItemsShopController : MonoBehaviour
    {
        /*** Unlock conditions ***/
        [Header("Offer upgrade - shop gift")]
        [SerializeField]
        private int _OfferUpgradeChest_ShopGift_UnlockMinLevel;
        /************ END ************/



        public const string PREFSNAME_SHOPBUYCOUNT      = "_offerUpgradeChest_ShopBuyCount";
        public const string PREFSNAME_BONUSDROPCOUNT    = "_offerUpgradeChest_BonusDropCount";
        public const string PREFSNAME_SHOPGIFTCOUNT = "_offerUpgradeChest_ShopGiftCount";

        [SerializeField]
        private Transform _ItemsContainer = null;
        [SerializeField]
        private MergeableItemsShopEntry _ShopItem = null;
        [SerializeField]
        private ScrollRect _EntriesScrollRect = null;
        [SerializeField]
        private Sprite _UnknownItem = null;
        [SerializeField]
        private MergeGiftboxController _GiftboxController;
        [SerializeField]
        private Animator _AdLoadingCircleAnimator = null;
        
        public MergeGiftboxController GiftboxController { get => _GiftboxController; }

        /*** Offer upgrade - shop gift CONDITIONS ***/
        private int _offerUpgradeChest_ShopGiftCount = 2;
        /// <summary>
        /// Countdown value set after an accepted chest upgrade from a gift. The OnRefusal value is
        /// used after a refusal, and also right after the popup opens.
        /// </summary>
        [SerializeField]
        private int _OfferUpgradeChest_ShopGift_EveryX_OnSuccess     = 1;
        [SerializeField]
        private int _OfferUpgradeChest_ShopGift_EveryX_OnRefusal = 1;
        /// <summary>
        /// Gifts below this item level only lower the countdown; they never open the popup.
        /// </summary>
        [SerializeField]
        private int _OfferUpgradeChest_ShopGift_MinTargetItemLevel = 3;
        [SerializeField]
        private int _OfferUpgradeChest_ShopGift_LevelUpAmountPerAd = 2;
        [SerializeField]
        private int _OfferUpgradeChest_ShopGift_MaxLevelReachedOffset = 3;
        [SerializeField]
        private int _OfferUpgradeChest_ShopGift_MaxAdAmount = 1;
        /***************** END ******************/

        /*** Offer upgrade - shop CONDITIONS ***/
        private int _offerUpgradeChest_ShopBuyCount;
        [Header("Offer upgrade - shop")]
        [SerializeField]
        private int _OfferUpgradeChest_Shop_UnlockMinLevel                  = 9;
        [SerializeField]
        private int _OfferUpgradeChest_Shop_EveryX_OnSuccess                = 3;
        [SerializeField]
        private int _OfferUpgradeChest_Shop_EveryX_OnRefusal            = 3;
        [SerializeField]
        private int _OfferUpgradeChest_Shop_MinTargetItemLevel             = 3;
        [SerializeField]
        private int _OfferUpgradeChest_Shop_LevelUpAmountPerAd              = 2;
        [SerializeField]
        private int _OfferUpgradeChest_Shop_MaxLevelReachedOffset   = 3;
        [SerializeField]
        private int _OfferUpgradeChest_Shop_MaxAdAmount                         = 1;
        /***************** END ******************/

        /*** Offer upgrade - bonus drop CONDITIONS ***/
        private int _offerUpgradeChest_BonusDropCount;
        MergeItem _offerUpgradeChest_target = null;
        [Header("Offer upgrade - bonus drop")]
        [SerializeField]
        private int _OfferUpgradeChest_BonusDrop_UnlockMinLevel                 = 8;
        [SerializeField]
        private int _OfferUpgradeChest_BonusDrop_EveryX_OnSuccess               = 12;
        [SerializeField]
        private int _OfferUpgradeChest_BonusDrop_EveryX_OnRefusal           = 12;
        [SerializeField]
        private int _OfferUpgradeChest_BonusDrop_MinTargetItemLevel         = 3;
        [SerializeField]
        private int _OfferUpgradeChest_BonusDrop_LevelUpAmountPerAd         = 2;
        [SerializeField]
        private int _OfferUpgradeChest_BonusDrop_MaxLevelReachedOffset  = 3;
        [SerializeField]
        private int _OfferUpgradeChest_BonusDrop_MaxAdAmount                        = 1;
        /*************** END ****************/

        /*** Offer item for ad CONDITIONS ***/
        public const string PREFSNAME_BUYITEMFORADTIMER     = "_itemForAd_Timer";
        /// <summary>
        /// Keys under which the ad item's cooldown, ads used this cycle and target level are saved.
        /// </summary>
        public const string PREFSNAME_BUYITEMFORADADCOUNT       = "_itemForAd_AdCount";
        public const string PREFSNAME_BUYITEMFORADTARGET        = "_itemForAd_TargetLevel";
        /// <summary>
        /// Remaining cooldown in seconds; zero or below means no cooldown is running.
        /// </summary>
        private int _itemForAd_Timer                                                        = 0;
        /// <summary>
        /// Ads used in the current cycle. The ad offer stays open while this is below
        /// _ItemForAd_MaxAdAmount.
        /// </summary>
        private int _itemForAd_AdCount                                                  = 0;
        /// <summary>
        /// Index into the merge manager's item list of the item the next ad will give.
        /// </summary>
        private int _itemForAd_TargetLevel                                      = 0;
        /// <summary>
        /// Completed ads since the shop was opened; decides which notification is shown on close.
        /// </summary>
        private int _adsWatchedThisVisit                                                = 0;
        private List<MergeItem> _itemsBoughtThisVisit       = null;
        /// <summary>
        /// Name of the item the next ad gives, or "NONE" once the cycle's ads are used up. Entries
        /// with this name are flagged as the ad item.
        /// </summary>
        private string _itemForAd_TargetID                                      = null;
        /// <summary>
        /// Sound state from when the ad opened, so sound is turned back on only if it was on
        /// before.
        /// </summary>
        private bool _previousAudioSoundSettings                                = false;
        /// <summary>
        /// Set by the completed callback so that a closed callback arriving after it does not show
        /// the early-close popup.
        /// </summary>
        private bool _adCompleted                                               = false;
        [Header("Offer item for ad")]
        [SerializeField]
        private int _ItemForAd_UnlockMinLevel                               = 8;
        [SerializeField]
        private int _ItemForAd_MaxLevelReachedOffset                = 3;
        [SerializeField]
        private int _ItemForAd_MaxAdAmount                                  = 4;
        /// <summary>
        /// 7200 seconds is two hours.
        /// </summary>
        [SerializeField]
        private int _ItemForAd_LockCooldownInSeconds                = 7200;
        [SerializeField]
        private string _BuyForAdGridFullTitleString                 = "Board is full";
        [SerializeField]
        private string _BuyForAdGridFullCommString                  = "You need to make some free space on the board to buy this Magic Gem.";
        [SerializeField]
        private string _BuyForAdGridFullButtonTitleString   = "OK";
        [SerializeField]
        private string _BuyForAdAdClosedTitleString                 = "Oops!";
        [SerializeField]
        private string _BuyForAdAdClosedCommString                  = "Your ad was closed too early.";
        [SerializeField]
        private string _BuyForAdAdClosedButtonTitleString   = "OK";
        [SerializeField]
        private string _BuyForAdAdFailedTitleString                 = "Oops!";
        [SerializeField]
        private string _BuyForAdAdFailedCommString                  = "Couldn't load ad! Please try again.";
        [SerializeField]
        private string _BuyForAdAdFailedButtonTitleString   = "OK";
        /*************** END ****************/

        MergeableItemsShop _shopLogic = null;
        List<string> _itemsForAdvert = null;
        MergeItemScriptable[] _itemsData = null;
        /// <summary>
        /// Parallel to _itemsData: entry i shows item i.
        /// </summary>
        MergeableItemsShopEntry[] _allEntries = null;
        bool _entriesCreated = false;

        Action<string> _onActiveClick = null;
        Action<string> _onDisabledClick = null;
        Action<string> _onLockedClick = null;
        Action<string> _onAdvertClick = null;







        /// <summary>
        /// Must run before any other method here, since they all use the shop logic and item data.
        /// Counters are read from ObscuredPrefs with a default of 0, except the gift countdown (2)
        /// and the ad target level (1).
        /// </summary>
        public void Initialize (   MergeableItemsShop shopLogic,
                                   List<string> itemsForAdvert,
                                   Action<string> onActiveClick,
                                   Action<string> onDisabledClick,
                                   Action<string> onLockedClick,
                                   Action<string> onAdvertClick      )
        {
            this._shopLogic     = shopLogic;
            this._itemsForAdvert = itemsForAdvert;
            this._itemsData     = this._shopLogic.GetData();
            this._onActiveClick = onActiveClick;
            this._onDisabledClick = onDisabledClick;
            this._onLockedClick = onLockedClick;
            this._onAdvertClick = onAdvertClick;

            // Needs _itemsData set above, because it checks the first item.
            CheckShopButtonAvailability();

            GameLogic.CurrentInGameUI.NotificationShopButton(false);

            _offerUpgradeChest_ShopBuyCount     = ObscuredPrefs.GetInt(PREFSNAME_SHOPBUYCOUNT, 0);
            _offerUpgradeChest_BonusDropCount   = ObscuredPrefs.GetInt(PREFSNAME_BONUSDROPCOUNT, 0);
            _offerUpgradeChest_ShopGiftCount    = ObscuredPrefs.GetInt(PREFSNAME_SHOPGIFTCOUNT, 2);
            _itemForAd_Timer                                    = ObscuredPrefs.GetInt(PREFSNAME_BUYITEMFORADTIMER, 0);
            _itemForAd_AdCount                              = ObscuredPrefs.GetInt(PREFSNAME_BUYITEMFORADADCOUNT, 0);
            _itemForAd_TargetLevel                  = ObscuredPrefs.GetInt(PREFSNAME_BUYITEMFORADTARGET, 1);

            _itemsBoughtThisVisit = new List<MergeItem>();
        }

        
        /// <summary>
        /// Does nothing if the shop is already open, so a repeated call does not reset this visit's
        /// counters.
        /// </summary>
        public void OpenShop()
        {
            if (!gameObject.activeSelf)
            {
                _adsWatchedThisVisit = 0;

                GameLogic.CurrentMergeManager.BoardNotUsable();
                GameLogic.CurrentInGameUI.NotificationShopButton(false);

                gameObject.SetActive(true);

                // create shop items or just update them on reopen
                if (_entriesCreated)
                {
                    SetDataToAllEntries();
                }
                else
                {
                    CreateAllEntries();
                }

                // if item for ad isn't maxed out, center on that one for some WOW FACTOR
                if (_itemForAd_AdCount < _ItemForAd_MaxAdAmount)
                {
                    // 1 is the top of the list; see GetAdvertPosition.
                    _EntriesScrollRect.verticalNormalizedPosition = GetAdvertPosition();
                }

                _itemsBoughtThisVisit.Clear();
            }
        }

        public void Evt_CloseShopButton()
        {
            AudioLogic.AudioManager.PlaySound(ProgressInfo.WorldInfo.ButtonClickSound);
            CloseShop();
        }

        /// <summary>
        /// The ad notification stays on only if at least one ad was watched this visit and the
        /// cycle still has ads left. In every other case it is turned off.
        /// </summary>
        public void CloseShop()
        {
            if (gameObject.activeSelf)
            {
                GameLogic.CurrentMergeManager.BoardUsable();

                // "ding!" for new ad item, if available
                if (_adsWatchedThisVisit > 0)
                {
                    if (_itemForAd_AdCount < _ItemForAd_MaxAdAmount)
                    {
                        GameLogic.CurrentInGameUI.NotificationShopItemForAd(true);
                    }
                    else
                    {
                        GameLogic.CurrentInGameUI.NotificationShopItemForAd(false);
                    }
                }
                else
                {
                    GameLogic.CurrentInGameUI.NotificationShopItemForAd(false);
                }

                _adsWatchedThisVisit = 0;
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Applies the time spent away to the ad item's cooldown by reducing the stored seconds by
        /// the gap since GameLogic.DateTimeOnExit. Example: 7200 stored and 3000 seconds away leave
        /// 4200, and the countdown resumes. 8000 seconds away give -800, so the cycle resets at
        /// once. Nothing happens below the unlock level.
        /// </summary>
        public void CheckItemForAd()
        {
            if (GameLogic.CurrentMergeManager.ItemsHighestLevel >= _ItemForAd_UnlockMinLevel)
            {
                if (_itemForAd_TargetLevel < 1)
                {
                    Debug.LogError("It would appear we arrived to items you can't buy in shop.");
                }

                // stop, if max claims were made already
                if (_itemForAd_AdCount < _ItemForAd_MaxAdAmount)
                {
                    // The target level is used directly as an index into the merge manager's item
                    // list.
                    _itemForAd_TargetID = GameLogic.CurrentMergeManager.MergeableItems.MergeableItems[_itemForAd_TargetLevel].ItemName;

                    // show indicator on button
                    GameLogic.CurrentInGameUI.NotificationShopItemForAd(true);
                }

                var timeDiff = DateTime.Now - GameLogic.DateTimeOnExit;
                _itemForAd_Timer -= (int)timeDiff.TotalSeconds;
                ObscuredPrefs.SetInt(PREFSNAME_BUYITEMFORADTIMER, _itemForAd_Timer);

                if (_itemForAd_Timer > 0)
                {
                    GameLogic.CurrentInGameUI.ShopItemForAdStartCounting(_itemForAd_Timer);
                }
                else
                {
                    GameLogic.CurrentInGameUI.NotificationShopItemForAd(true);
                    ItemForAdReset();
                }
            }
        }

        /// <summary>
        /// Takes one second off the cooldown and saves it on every tick, so quitting keeps the
        /// remaining time. Returns true on the tick that ends the cooldown, after the cycle has
        /// been reset.
        /// </summary>
        public bool ShopItemForAdTimerOneSecond()
        {
            _itemForAd_Timer--;
            ObscuredPrefs.SetInt(PREFSNAME_BUYITEMFORADTIMER, _itemForAd_Timer);

            if (_itemForAd_Timer <= 0)
            {
                GameLogic.CurrentInGameUI.NotificationShopItemForAd(true);
                ItemForAdReset();
                return true;
            }

            return false;
        }

        /*
         * Used only in this class to set new stuff
         */
        private void ItemForAdReset()
        {
            _itemForAd_AdCount      = 0;
            ObscuredPrefs.SetInt(PREFSNAME_BUYITEMFORADADCOUNT, _itemForAd_AdCount);
            // Starts a new cycle whose ads end at _ItemForAd_MaxLevelReachedOffset below the
            // highest level. Example: highest 12, offset 3 and 4 ads give a target of 1 + 12 - 3 -
            // 4 = 6, and the four ads then give indices 6, 7, 8 and 9, where 9 = 12 - 3.
            _itemForAd_TargetLevel  = 1 +
                                      GameLogic.CurrentMergeManager.ItemsHighestLevel -
                                      _ItemForAd_MaxLevelReachedOffset -
                                      _ItemForAd_MaxAdAmount;
            ObscuredPrefs.SetInt(PREFSNAME_BUYITEMFORADTARGET, _itemForAd_TargetLevel);
            _itemForAd_TargetID     = GameLogic.CurrentMergeManager.MergeableItems.MergeableItems[_itemForAd_TargetLevel].ItemName;
        }


        // UI + Logic
        public void WatchAdForItem()
        {
            // A full grid has no room for the reward, so a popup is shown and no ad is requested.
            if (GameLogic.CurrentMergeManager.IsGridFull())
            {
                MergePopupManager.Instance.ShowGenericPopup(MergePopupManager.MergePopupManagerGenericPopupSound.NEGATIVE,
                    _BuyForAdGridFullTitleString,
                    _BuyForAdGridFullCommString,
                    new MergeGenericPopup.ButtonAction()
                    {
                        name        = _BuyForAdGridFullButtonTitleString,
                        hideOnClick = true,
                        action = () =>
                        {
                            AudioLogic.AudioManager.PlaySound(ProgressInfo.WorldInfo.ButtonClickSound);
                        }
                    });
                return;
            }

            _AdLoadingCircleAnimator.gameObject.SetActive(true);
            // The spinner stays visible until the completed, closed or failed callback hides it;
            // the loaded callback does nothing.
            MonoSingleton<AdController>.Instance.ShowRewarded("gem_bought", BuyItemForAd_Completed, BuyItemForAd_Closed, BuyItemForAd_Failed, BuyItemForAd_Loaded, BuyItemForAd_Open);
        }

        /// <summary>
        /// Pays out one ad. The cooldown starts only if none is running, so it counts from the
        /// cycle's first ad. The ad count and target level then go up, and the item chosen before
        /// that increase is spawned. Next, a new target is picked, or "NONE" once the limit is
        /// reached. The time scale goes back to 1 after the pause set in BuyItemForAd_Open.
        /// </summary>
        private void BuyItemForAd_Completed()
        {
            _adCompleted = true;

            if (_previousAudioSoundSettings)
                AudioLogic.AudioManager.ToggleSoundOn(true, false);

            _AdLoadingCircleAnimator.gameObject.SetActive(false);
            _EntriesScrollRect.verticalNormalizedPosition = GetAdvertPosition();

            // unique ad per visit - show once!
            _adsWatchedThisVisit++;

            // start count down
            if (_itemForAd_Timer <= 0)
            {
                _itemForAd_Timer = _ItemForAd_LockCooldownInSeconds;
                ObscuredPrefs.SetInt(PREFSNAME_BUYITEMFORADTIMER, _itemForAd_Timer);
                GameLogic.CurrentInGameUI.ShopItemForAdStartCounting(_itemForAd_Timer);
            }

            // increase level of current target item
            _itemForAd_AdCount++;
            ObscuredPrefs.SetInt(PREFSNAME_BUYITEMFORADADCOUNT, _itemForAd_AdCount);
            _itemForAd_TargetLevel++;
            ObscuredPrefs.SetInt(PREFSNAME_BUYITEMFORADTARGET, _itemForAd_TargetLevel);

            // adding item to grid
            GameLogic.CurrentMergeManager.SpawnShopItemFromAd(_itemForAd_TargetID);

            // update target ID to next item, if reached max for this one
            if (_itemForAd_AdCount >= _ItemForAd_MaxAdAmount)
            {
                // "NONE" matches no item name, so no entry is flagged and GetAdvertPosition
                // returns 1.
                _itemForAd_TargetID = "NONE";
            }
            else
            {
                _itemForAd_TargetID = GameLogic.CurrentMergeManager.MergeableItems.MergeableItems[_itemForAd_TargetLevel].ItemName;
            }

            // Refreshes the entries so the ad flag moves to the new target.
            SetDataToAllEntries();
            Time.timeScale = 1.0f;
        }

        /// <summary>
        /// Only handles a close before completion. After a completed ad it does nothing, because
        /// Completed has already restored sound, time scale and the spinner.
        /// </summary>
        private void BuyItemForAd_Closed()
        {
            if (!_adCompleted)
            {
                if (_previousAudioSoundSettings)
                    AudioLogic.AudioManager.ToggleSoundOn(true, false);

                _AdLoadingCircleAnimator.gameObject.SetActive(false);
                _EntriesScrollRect.verticalNormalizedPosition = GetAdvertPosition();
                MergePopupManager.Instance.ShowGenericPopup(MergePopupManager.MergePopupManagerGenericPopupSound.NEGATIVE,
                    _BuyForAdAdClosedTitleString,
                    _BuyForAdAdClosedCommString,
                    new MergeGenericPopup.ButtonAction()
                    {
                        name        = _BuyForAdAdClosedButtonTitleString,
                        hideOnClick = true,
                        action = () =>
                        {
                            AudioLogic.AudioManager.PlaySound(ProgressInfo.WorldInfo.ButtonClickSound);
                        }
                    });
                Time.timeScale = 1.0f;
            }
        }

        /// <summary>
        /// Restores sound, spinner and time scale and shows the failure popup; ad counters and
        /// cooldown are left unchanged.
        /// </summary>
        public void BuyItemForAd_Failed()
        {
            if (_previousAudioSoundSettings)
                AudioLogic.AudioManager.ToggleSoundOn(true, false);

            _AdLoadingCircleAnimator.gameObject.SetActive(false);
            _EntriesScrollRect.verticalNormalizedPosition = GetAdvertPosition();
            MergePopupManager.Instance.ShowGenericPopup(MergePopupManager.MergePopupManagerGenericPopupSound.NEGATIVE,
                _BuyForAdAdFailedTitleString,
                _BuyForAdAdFailedCommString,
                new MergeGenericPopup.ButtonAction()
                {
                    name        = _BuyForAdAdFailedButtonTitleString,
                    hideOnClick = true,
                    action = () =>
                    {
                        AudioLogic.AudioManager.PlaySound(ProgressInfo.WorldInfo.ButtonClickSound);
                    }
                });
            Time.timeScale = 1.0f;
        }

        public void BuyItemForAd_Loaded()
        {
        }

        public void BuyItemForAd_Open()
        {
            // Pauses the game and mutes sound while the ad plays. The earlier sound state is kept
            // for the other callbacks to restore, and _adCompleted is cleared for this ad.
            Time.timeScale = 0.0f;
            _previousAudioSoundSettings = AudioLogic.AudioManager.SoundOn;
            AudioLogic.AudioManager.ToggleSoundOn(false, false);
            _adCompleted = false;
        }


        // UI + Logic

        public bool CheckShopButtonAvailability()
        {
            // show button if level condition is met
            if (_shopLogic.IsAvailableOnCurrShopLevel(_itemsData[0].ItemName))
            {
                // The first item alone stands for the whole shop. Once it is available at the
                // current shop level, the UI gives the result; otherwise the button is hidden and
                // false is returned.
                return GameLogic.CurrentInGameUI.ShopButtonAvailable();
            }
            else
            {
                GameLogic.CurrentInGameUI.ShopButtonUnavailable();
            }
            return false;
        }

        /// <summary>
        /// Relies on entry i matching item i, so the entries from the first OpenShop must exist.
        /// Only the first item with the name is refreshed.
        /// </summary>
        public void UpdateDataFor(string itemID)
        {
            for (int i=0; i<_itemsData.Length; i++)
            {
                if (_itemsData[i].ItemName == itemID)
                {
                    SetItemData(_allEntries[i], _itemsData[i]);
                    return;
                }
            }
        }

        public void SetDataToAllEntries()
        {
            // Skipped quietly before Initialize or before the first open.
            if (_itemsData != null && _allEntries != null)
            {
                for (int i=0; i<_itemsData.Length; i++)
                {
                    SetItemData(_allEntries[i], _itemsData[i]);
                }
            }
        }

        public void SetItemsForAdvert(List<string> itemsList)
        {
            this._itemsForAdvert = itemsList;
            SetDataToAllEntries();
        }


        public bool ClaimGiftbox()
        {
            return _GiftboxController.ClaimGiftbox();
        }


        /// <summary>
        /// Each purchase past the unlock level lowers the countdown. The popup opens only when the
        /// countdown is 0 or less and the item is at least the minimum level. Example with an
        /// interval of 3: the count goes 2, 1, 0, so the third purchase of a high enough item opens
        /// it. Lower-level items push the count below 0, so the next qualifying purchase triggers.
        /// After the popup, the refusal interval stays set until ChestUpgradedFromBuying stores the
        /// final value.
        /// </summary>
        public void ItemBoughtCheckUpgradeChestPopup(MergeItem item)
        {
            if (GameLogic.CurrentMergeManager.ItemsHighestLevel >= _OfferUpgradeChest_Shop_UnlockMinLevel)
            {
                _offerUpgradeChest_ShopBuyCount--;
                if (item.Level >= _OfferUpgradeChest_Shop_MinTargetItemLevel && _offerUpgradeChest_ShopBuyCount <= 0)
                {
                    MergePopupManager.Instance.ShowChestUpgrade(item,
                        _OfferUpgradeChest_Shop_LevelUpAmountPerAd,
                        _OfferUpgradeChest_Shop_MaxLevelReachedOffset,
                        MergeChestUpgradePopupOrigin.BUY,
                        _OfferUpgradeChest_Shop_MaxAdAmount);

                    // default for next
                    _offerUpgradeChest_ShopBuyCount = _OfferUpgradeChest_Shop_EveryX_OnRefusal;
                }
                // Saved on every call, so the countdown survives restarts.
                ObscuredPrefs.SetInt(PREFSNAME_SHOPBUYCOUNT, _offerUpgradeChest_ShopBuyCount);
            }
        }

        /// <summary>
        /// Same scheme as for purchases, driven by shop gifts and the gift settings; with nothing
        /// stored, the countdown starts at 2.
        /// </summary>
        public void ItemShopGiftCheckUpgradeChestPopup(MergeItem item)
        {
            if (GameLogic.CurrentMergeManager.ItemsHighestLevel >= _OfferUpgradeChest_ShopGift_UnlockMinLevel)
            {
                _offerUpgradeChest_ShopGiftCount--;
                if (item.Level >= _OfferUpgradeChest_ShopGift_MinTargetItemLevel && _offerUpgradeChest_ShopGiftCount <= 0)
                {
                    MergePopupManager.Instance.ShowChestUpgrade(item,
                        _OfferUpgradeChest_ShopGift_LevelUpAmountPerAd,
                        _OfferUpgradeChest_ShopGift_MaxLevelReachedOffset,
                        MergeChestUpgradePopupOrigin.GIFT,
                        _OfferUpgradeChest_ShopGift_MaxAdAmount);

                    // default for next
                    _offerUpgradeChest_ShopGiftCount = _OfferUpgradeChest_ShopGift_EveryX_OnRefusal;
                }
                ObscuredPrefs.SetInt(PREFSNAME_SHOPGIFTCOUNT, _offerUpgradeChest_ShopGiftCount);
            }
        }

        /// <summary>
        /// Same scheme for bonus drops. The stored countdown defaults to 0, so the first qualifying
        /// drop after unlock opens the popup. After that, the default interval is 12.
        /// </summary>
        public void ItemBonusDropCheckUpgradeChestPopup(MergeItem item)
        {
            if (GameLogic.CurrentMergeManager.ItemsHighestLevel >= _OfferUpgradeChest_BonusDrop_UnlockMinLevel)
            {
                _offerUpgradeChest_BonusDropCount--;
                if (item.Level >= _OfferUpgradeChest_BonusDrop_MinTargetItemLevel && _offerUpgradeChest_BonusDropCount <= 0)
                {
                    MergePopupManager.Instance.ShowChestUpgrade(item,
                        _OfferUpgradeChest_BonusDrop_LevelUpAmountPerAd,
                        _OfferUpgradeChest_BonusDrop_MaxLevelReachedOffset,
                        MergeChestUpgradePopupOrigin.BONUSDROP,
                        _OfferUpgradeChest_BonusDrop_MaxAdAmount);

                    // default for next
                    _offerUpgradeChest_BonusDropCount = _OfferUpgradeChest_BonusDrop_EveryX_OnRefusal;
                }
                ObscuredPrefs.SetInt(PREFSNAME_BONUSDROPCOUNT, _offerUpgradeChest_BonusDropCount);
            }
        }

        /// <summary>
        /// Outcome of the popup opened by a purchase. Sets the next countdown to the success or
        /// refusal interval and saves it, replacing the value set when the popup opened.
        /// </summary>
        public void ChestUpgradedFromBuying(bool success)
        {
            if (success)
            {
                this._offerUpgradeChest_ShopBuyCount = _OfferUpgradeChest_Shop_EveryX_OnSuccess;
            }
            else
            {
                this._offerUpgradeChest_ShopBuyCount = _OfferUpgradeChest_Shop_EveryX_OnRefusal;
            }
            ObscuredPrefs.SetInt(PREFSNAME_SHOPBUYCOUNT, _offerUpgradeChest_ShopBuyCount);
        }

        /// <summary>
        /// Same as ChestUpgradedFromBuying, for the gift countdown.
        /// </summary>
        public void ChestUpgradedFromGift(bool success)
        {
            if (success)
            {
                this._offerUpgradeChest_ShopGiftCount = _OfferUpgradeChest_ShopGift_EveryX_OnSuccess;
            }
            else
            {
                this._offerUpgradeChest_ShopGiftCount = _OfferUpgradeChest_ShopGift_EveryX_OnRefusal;
            }
            ObscuredPrefs.SetInt(PREFSNAME_SHOPGIFTCOUNT, _offerUpgradeChest_ShopGiftCount);
        }

        /// <summary>
        /// Same as ChestUpgradedFromBuying, for the bonus drop countdown.
        /// </summary>
        public void ChestUpgradedFromBonusDrop(bool success)
        {
            if (success)
            {
                this._offerUpgradeChest_BonusDropCount = _OfferUpgradeChest_BonusDrop_EveryX_OnSuccess;
            }
            else
            {
                this._offerUpgradeChest_BonusDropCount = _OfferUpgradeChest_BonusDrop_EveryX_OnRefusal;
            }
            ObscuredPrefs.SetInt(PREFSNAME_BONUSDROPCOUNT, _offerUpgradeChest_BonusDropCount);
        }


        /// <summary>
        /// Creates one entry per item under the container, in item order, so indices match
        /// _itemsData. A second call only refreshes the entries. The flag is set last.
        /// </summary>
        private void CreateAllEntries()
        {
            if (_entriesCreated)
            {
                SetDataToAllEntries();
                return;
            }

            _allEntries = new MergeableItemsShopEntry[_itemsData.Length];

            for (int i=0; i<_itemsData.Length; i++)
            {
                MergeableItemsShopEntry entry = Instantiate(_ShopItem, _ItemsContainer.transform, false);
                _allEntries[i] = entry;
                SetItemData(entry, _itemsData[i]);
            }

            CheckShopButtonAvailability();

            GameLogic.CurrentInGameUI.NotificationShopButton(false);

            // focus on relevant item
            _EntriesScrollRect.verticalNormalizedPosition = GetAdvertPosition();

            _entriesCreated = true;
        }

        /// <summary>
        /// The state starts as disabled, meaning available but not affordable. An item not
        /// available at the current shop level is locked and gets the unknown icon; otherwise it
        /// becomes active if affordable. The entry is also told whether it is the current ad item.
        /// </summary>
        private void SetItemData(MergeableItemsShopEntry forEntry, MergeItemScriptable itemData)
        {
            var icon            = itemData.Icon;
            var itemState       = MergeableItemsShopEntry.State.disabled;
            if (!_shopLogic.IsAvailableOnCurrShopLevel(itemData.ItemName))
            {
                itemState       = MergeableItemsShopEntry.State.locked;
                icon            = _UnknownItem;
            }
            else if (_shopLogic.CanAfford(itemData.ItemName))
            {
                itemState       = MergeableItemsShopEntry.State.active;
            }
            forEntry.SetData(this, itemData.ItemName, itemData, _UnknownItem, _shopLogic.GetPrice(itemData.ItemName),
                itemState, itemData.ItemName == _itemForAd_TargetID, OnBuyButtonClick);
        }

        /// <summary>
        /// Passes the click to the Initialize handler that matches the entry's state; a null
        /// handler is skipped.
        /// </summary>
        private void OnBuyButtonClick(string itemID, MergeableItemsShopEntry.State state)
        {
            if (state == MergeableItemsShopEntry.State.active)
            {
                if (_onActiveClick != null)
                    _onActiveClick(itemID);
            }
            else if (state == MergeableItemsShopEntry.State.disabled)
            {
                if (_onDisabledClick != null)
                    _onDisabledClick(itemID);
            }
            else if (state == MergeableItemsShopEntry.State.locked)
            {
                if (_onLockedClick != null)
                    _onLockedClick(itemID);
            }
        }

        private void OnGetItemForAdClick(string itemID)
        {
            if (_onAdvertClick != null)
                _onAdvertClick(itemID);
        }

        /// <summary>
        /// Maps the ad item's index to a vertical scroll position, where 1 is the top: 1 - i /
        /// (count + 1). Example: with 10 items and the target at index 4, this gives 1 - 4/11 ≈
        /// 0.64. With no match, such as "NONE", it returns 1.
        /// </summary>
        private float GetAdvertPosition()
        {
            for (int i = 0; i < _itemsData.Length; i++)
            {
                if (_itemsData[i].ItemName.Equals(_itemForAd_TargetID))
                {
                    return 1f - ((float)i / (float)(_itemsData.Length + 1));
                }
            }
            return 1f;
        }

    }
}
