/*
 * Drives the shop's timed gift box view on top of a MergeGiftboxLogic that holds the cooldown. On
 * enable and after each claim, IsActiveUpdate either shows the claim button or starts a countdown.
 * When that countdown ends it calls back into IsActiveUpdate, so the view switches to ready
 * without polling. Pressing claim is refused while the board is full. Otherwise it spends the
 * cooldown, drops a gift item a few levels below the board's best item and closes the parent shop.
 */
using Galnovia.Helpers;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

namespace Merge
{
    public class MergeGiftboxController : MonoBehaviour
    {
        [SerializeField] private MergeableItemsShopController _ParentShop;
        [SerializeField] private MergeTimerDisplay _TimerDisplay;
        [SerializeField] private Text _TimerTextField;
        [SerializeField] private GameObject _TimerGroup;
        [SerializeField] private Button _ClaimButton;
        [SerializeField] private Image _BackgroundImage;
        [SerializeField] private Sprite _BackgroundActive;
        [SerializeField] private Sprite _BackgroundInactive;
        [SerializeField] private Animator _animator;

        /// <summary>
        /// Number of levels subtracted from the board's highest item level to get the gift's level.
        /// </summary>
        [SerializeField] private int _GiftOffsetFromHighestItem = 3;
        /// <summary>
        /// Cooldown in seconds, handed to MergeGiftboxLogic; 7200 is two hours.
        /// </summary>
        [SerializeField] private int _GiftCooldown = 7200;

        private MergeGiftboxLogic _logic;

        void Awake()
        {
            // The null guard lets IsGiftboxReadyToClaim call Awake itself and create the logic if
            // it is queried before Awake has run.
            if (_logic == null)
            {
                _logic = new MergeGiftboxLogic(_GiftCooldown);
            }
        }

        private void OnEnable()
        {
            IsActiveUpdate();
        }

        public void Evt_OnGiftboxClaimed()
        {
            AudioLogic.AudioManager.PlaySound(ProgressInfo.WorldInfo.ButtonClickSound);
            // The board check comes before claiming, so a full board does not use up the cooldown.
            if (GameLogic.CurrentMergeManager.IsGridFull())
            {
                MergePopupManager.Instance.ShowGenericPopup(MergePopupManager.MergePopupManagerGenericPopupSound.NEGATIVE, "Board is full", "You need to make some free space on the board to get this Magic Gem.",
                    new MergeGenericPopup.ButtonAction
                    {
                        name = "OK",
                        hideOnClick = true,
                        action = () =>
                        {
                            AudioLogic.AudioManager.PlaySound(ProgressInfo.WorldInfo.ButtonClickSound);
                        }
                    });
                return;
            }
            bool claimed = ClaimGiftbox();
            if (claimed)
            {
                //get the top item - 3 and drop it onto the grid
                int giftLevel = GameLogic.CurrentMergeManager.ItemsHighestLevel - _GiftOffsetFromHighestItem;
                // Stops the level going negative. A highest level of 2 with offset 3 gives -1,
                // clamped to 0; a highest level of 10 gives 7.
                giftLevel = Mathf.Clamp(giftLevel, 0, int.MaxValue);
                GameLogic.CurrentMergeManager.ShopTimedGift(giftLevel);
                _ParentShop.CloseShop();
            }
        }

        public bool ClaimGiftbox()
        {
            bool claimed = _logic.ClaimGiftbox();
            if (claimed)
            {
                IsActiveUpdate();
            }
            return claimed;
        }

        public bool IsGiftboxReadyToClaim()
        {
            if (_logic == null)
            {
                Awake();
            }
            return _logic.IsGiftboxReadyToClaim();
        }

        public int GetNumSecondsToNextClaim()
        {
            return _logic.GetNumSecondsToNextClaim();
        }

        private void OnGiftboxReadyToClaim()
        {
            IsActiveUpdate();
        }

        public void IsActiveUpdate()
        {
            // Stops any running countdown first, so that a new one does not run alongside it and
            // fire its callback twice.
            _TimerDisplay.KillTimer();

            bool isActive = _logic.IsGiftboxReadyToClaim();
            if (isActive)
            {
                _TimerGroup.SetActive(false);
                _ClaimButton.gameObject.SetActive(true);
                _BackgroundImage.sprite = _BackgroundActive;
            }
            else
            {
                _TimerGroup.SetActive(true);
                _ClaimButton.gameObject.SetActive(false);
                // The countdown's end callback is OnGiftboxReadyToClaim, which reruns this method;
                // by then the box reads as ready.
                _TimerDisplay.SetTimer(_logic.GetNumSecondsToNextClaim(), _TimerTextField, MergeTimerDisplay.DisplayMode.digital, OnGiftboxReadyToClaim, string.Empty);
                _BackgroundImage.sprite = _BackgroundInactive;
            }

            // The animator's ReadyToClaim bool follows the same ready state as the button and
            // sprite.
            _animator.SetBool("ReadyToClaim", isActive);
        }

        private void OnApplicationPause(bool pause)
        {
        }
    }
}
