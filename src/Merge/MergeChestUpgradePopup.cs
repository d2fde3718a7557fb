/*
 * Offers to raise a merge item's level through rewarded ads and shows its current and target
 * icons. SetupData works out the target level and whether Upgrade or Claim is shown, from the ads
 * watched and a level cap tied to the highest item level. The ad callbacks pause time and sound
 * while the ad plays, upgrade the item in the grid and in its view, then count the ad. Closing
 * reports to the in-game UI, by origin, whether any upgrade happened.
 */
using Galnovia.Helpers;
using UnityEngine;
using UnityEngine.UI;

namespace Merge {

	public class MergeChestUpgradePopup : MonoBehaviour {

        [SerializeField] private Animator _MainAnimator;
        [SerializeField] private Text _Name;
        [SerializeField] private Image _ImageCurrentItem;
        [SerializeField] private Image _ImageNextItemUpgrade;
        [SerializeField] private Image _ImageNextItemClaim;
        [SerializeField] private Text _DamageUp;
        [SerializeField] private GameObject _UpgradeButton;
        [SerializeField] private GameObject _ClaimButton;
        [SerializeField] private Animator _AdLoadingCircleAnimator;

        [SerializeField] private string _AdClosedTitleString = "Video closed";
        [SerializeField] private string _AdClosedCommString = "Ad closed!";
        [SerializeField] private string _AdClosedButtonTitleString = "OK";
        [SerializeField] private string _AdFailedTitleString = "Video failed";
        [SerializeField] private string _AdFailedCommString = "Couldn't load ad! Please try again.";
        [SerializeField] private string _AdFailedButtonTitleString = "OK";

        private bool _active;
        private int _targetLevel;
        private MergeItem _targetItem;

        /// <summary>
        /// Overwritten by every ShowChestUpgradePopup call.
        /// </summary>
        private int _maxAdAmount = 1;
        private int _watchedAdsCount;
        private MergeChestUpgradePopupOrigin _origin;

        private int _levelUpPerAd;
        private int _maxItemOffset;

        /// <summary>
        /// Whether sound was on when the ad opened; sound is turned back on only if it was.
        /// </summary>
        private bool _previousAudioSoundSettings;
        /// <summary>
        /// Set by the completion callback so that a later close callback does not show the "closed"
        /// error.
        /// </summary>
        private bool _adCompleted;

        public bool IsActive => _active;

        public void ShowChestUpgradePopup(MergeItem currentItem, int levelUpPerAd, int maxItemOffset, MergeChestUpgradePopupOrigin origin, int maxAdAmount) {
            _active = true;
            _targetItem = currentItem;
            _origin = origin;
            // The counter is reset before SetupData, because SetupData reads it to choose between
            // upgrade and claim.
            _watchedAdsCount = 0;
            _levelUpPerAd = levelUpPerAd;
            _maxItemOffset = maxItemOffset;
            _maxAdAmount = maxAdAmount;
            SetupData();
            // Drops any item held on the board before the popup takes over.
            GameLogic.CurrentMergeManager.PutItemDown();
            GameAnalyticsWrapper.Event_GemUpgradeOffer();
            gameObject.SetActive(true);
            _MainAnimator.Update(0.001f);
        }

        private void SetupData() {
            _ImageCurrentItem.sprite = _targetItem.MyInsideScriptable(0).Icon;
            // Target for the full-upgrade case; the other branches overwrite it.
            _targetLevel = _targetItem.MyInsideScriptable(0).Level + _levelUpPerAd;

            // Three outcomes: a full upgrade by _levelUpPerAd, a partial upgrade up to the cap of
            // highest level minus _maxItemOffset, or claim only when already at or above the cap or
            // out of ads.
            if (_watchedAdsCount < _maxAdAmount) {
                // Example: with highest level 10 and offset 4, the cap is 6. Level 3 with +2 gives
                // a full upgrade to 5. Level 5 would reach 7, so it is capped to 6. Level 6 or
                // more gets claim only.
                if (_targetItem.MyInsideScriptable(0).Level + _levelUpPerAd <= GameLogic.CurrentMergeManager.ItemsHighestLevel - _maxItemOffset) {
                    _ImageNextItemUpgrade.sprite = _targetItem.MyInsideScriptable(_levelUpPerAd).Icon;
                    _ImageNextItemClaim.sprite = _targetItem.MyInsideScriptable(_levelUpPerAd).Icon;
                    _UpgradeButton.SetActive(true);
                    _ClaimButton.SetActive(false);
                }
                else {
                    // At or above the cap there is nothing to gain, so the target stays at the
                    // current level and only Claim is shown.
                    if (_targetItem.MyInsideScriptable(0).Level >= GameLogic.CurrentMergeManager.ItemsHighestLevel - _maxItemOffset) {
                        _targetLevel = _targetItem.MyInsideScriptable(0).Level;
                        _ImageNextItemUpgrade.sprite = GameLogic.CurrentMergeManager.MergeableItems.MergeableItems[_targetLevel].Icon;
                        _ImageNextItemClaim.sprite = GameLogic.CurrentMergeManager.MergeableItems.MergeableItems[_targetLevel].Icon;
                        _UpgradeButton.SetActive(false);
                        _ClaimButton.SetActive(true);
                    }
                    else {
                        // Partial upgrade: the target is set to the cap itself, below current
                        // level + _levelUpPerAd.
                        _targetLevel = GameLogic.CurrentMergeManager.ItemsHighestLevel - _maxItemOffset;
                        _ImageNextItemUpgrade.sprite = GameLogic.CurrentMergeManager.MergeableItems.MergeableItems[_targetLevel].Icon;
                        _ImageNextItemClaim.sprite = GameLogic.CurrentMergeManager.MergeableItems.MergeableItems[_targetLevel].Icon;
                        _UpgradeButton.SetActive(true);
                        _ClaimButton.SetActive(false);
                    }
                }
            }
            else {
                // Out of ads: the target stays at the current level and only Claim is shown.
                _targetLevel = _targetItem.MyInsideScriptable(0).Level;
                _ImageNextItemUpgrade.sprite = GameLogic.CurrentMergeManager.MergeableItems.MergeableItems[_targetLevel].Icon;
                _ImageNextItemClaim.sprite = GameLogic.CurrentMergeManager.MergeableItems.MergeableItems[_targetLevel].Icon;
                _UpgradeButton.SetActive(false);
                _ClaimButton.SetActive(true);
            }

            _Name.text = _targetItem.MyInsideScriptable(0).ItemName;
            // Name and damage always come from the item's current data, not from the target level.
            _DamageUp.text = _targetItem.MyInsideScriptable(0).Damage.ToStringWithSuffixArray(GameLogic.CurrentInGameUI.SuffixArray, "0.#", 3) + " Spell Power";
        }

        public void UpdateShowChestUpgrade() {
            SetupData();
        }

        public void IntroDone() {

        }

        /// <summary>
        /// Shows the loading circle until one of the failure, close or completion callbacks hides
        /// it.
        /// </summary>
        public void Evt_WatchAd() {
            AudioLogic.AudioManager.PlaySound(ProgressInfo.WorldInfo.ButtonClickSound);
            GameAnalyticsWrapper.Event_GemUpgradeIntent();
            _AdLoadingCircleAnimator.gameObject.SetActive(true);
            // Registers callbacks for completion, close, failure, load and open.
            AdController.Instance.ShowRewarded("gem_upgrade", ChestUpgrade_Ad_Completed, ChestUpgrade_Ad_Closed, ChestUpgrade_Ad_Failed, ChestUpgrade_Ad_Loaded, ChestUpgrade_Ad_Open);
        }

        private void ChestUpgrade_Ad_Completed() {
            _adCompleted = true;

            if (_previousAudioSoundSettings) {
                AudioLogic.AudioManager.ToggleSoundOn(true, false);
            }
            _AdLoadingCircleAnimator.gameObject.SetActive(false);
            // Upgrades the grid first and then redraws the item view at the same target level, so
            // both agree.
            GameLogic.CurrentMergeManager.UpgradeItemInGridToLevel(_targetItem, _targetLevel);
            _targetItem.SetItem(_targetLevel, _targetItem.MyMergeCellType, _targetItem.Row, _targetItem.Column);
            _watchedAdsCount++;
            // Once the ad limit is reached, Upgrade is swapped for Claim.
            if (_watchedAdsCount >= _maxAdAmount) {
                _UpgradeButton.SetActive(false);
                _ClaimButton.SetActive(true);
            }
            _MainAnimator.SetTrigger("Upgrade");
            // Restores normal time, which ChestUpgrade_Ad_Open set to 0.
            Time.timeScale = 1f;
        }

        public void ChestUpgrade_Ad_Closed() {
            // Acts only when no reward was granted, so closing after a completed ad shows no
            // error.
            if (!_adCompleted) {

                if (_previousAudioSoundSettings) {
                    AudioLogic.AudioManager.ToggleSoundOn(true, false);
                }
                _AdLoadingCircleAnimator.gameObject.SetActive(false);
                MergePopupManager.Instance.ShowGenericPopup(MergePopupManager.MergePopupManagerGenericPopupSound.NEGATIVE, _AdClosedTitleString, _AdClosedCommString,
                                                            new MergeGenericPopup.ButtonAction { name = _AdClosedButtonTitleString, hideOnClick = true, action = () => {
                                                                AudioLogic.AudioManager.PlaySound(ProgressInfo.WorldInfo.ButtonClickSound); } });
                Time.timeScale = 1f;
            }
        }

        /// <summary>
        /// Unlike the close callback, this always restores sound and time and shows the failure
        /// popup.
        /// </summary>
        public void ChestUpgrade_Ad_Failed() {
            if (_previousAudioSoundSettings) {
                AudioLogic.AudioManager.ToggleSoundOn(true, false);
            }
            _AdLoadingCircleAnimator.gameObject.SetActive(false);
            MergePopupManager.Instance.ShowGenericPopup(MergePopupManager.MergePopupManagerGenericPopupSound.NEGATIVE, _AdFailedTitleString, _AdFailedCommString,
                                                        new MergeGenericPopup.ButtonAction { name = _AdFailedButtonTitleString, hideOnClick = true, action = () => {
                                                            AudioLogic.AudioManager.PlaySound(ProgressInfo.WorldInfo.ButtonClickSound); } });
            Time.timeScale = 1f;
        }

        public void ChestUpgrade_Ad_Loaded() {
        }

        public void ChestUpgrade_Ad_Open() {
            // Runs when the ad opens: clears the completion flag, freezes game time, saves the
            // sound setting, then mutes.
            _adCompleted = false;
            Time.timeScale = 0f;
            _previousAudioSoundSettings = AudioLogic.AudioManager.SoundOn;
            AudioLogic.AudioManager.ToggleSoundOn(false, false);
        }

        public void Evt_ClosePopup() {
            AudioLogic.AudioManager.PlaySound(ProgressInfo.WorldInfo.ButtonClickSound);
            // The click sound plays on every call; the close steps run once per showing.
            if (_active) {
                _active = false;
                // The claim event is sent only if at least one ad upgraded the item.
                if (_watchedAdsCount > 0) {
                    GameAnalyticsWrapper.Event_GemUpgradeClaim();
                }
                GameLogic.CurrentMergeManager.BoardUsable();

                // Tells the UI, by where the offer came from, whether the item was upgraded.
                switch(_origin) {
                    case MergeChestUpgradePopupOrigin.BUY:
                        GameLogic.CurrentInGameUI.ChestUpgradedFromBuying(_watchedAdsCount > 0 ? true : false);
                        break;

                    case MergeChestUpgradePopupOrigin.BONUSDROP:
                        GameLogic.CurrentInGameUI.ChestUpgradedFromBonusDrop(_watchedAdsCount > 0 ? true : false);
                        break;

                    case MergeChestUpgradePopupOrigin.GIFT:
                        GameLogic.CurrentInGameUI.ChestUpgradedFromGift(_watchedAdsCount > 0 ? true : false);
                        break;

                    default:
                        Debug.LogError("Should not happen.");
                        break;

                }

                gameObject.SetActive(false);
            }
        }

        public void BackButtonLogic() {
            Evt_ClosePopup();
        }
    }
}
