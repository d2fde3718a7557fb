/*
 * Shows a popup for a newly reached merge item, with its icon, name and spell-power gain, and lets
 * the player close it. Closing hands control back to the UI, fight and merge managers. The _active
 * flag makes the close steps run once per showing.
 */
using AudioLogic;
using Galnovia.Helpers;
using UnityEngine;
using UnityEngine.UI;

namespace Merge {

    public class MergeAdvancedPopup : MonoBehaviour {

        [SerializeField] private Animator _MainAnimator;
        [SerializeField] private Image _image;
        [SerializeField] private Text _name;
        [SerializeField] private Text _damageUp;
        private bool _active;


        public bool Active => _active;

        public void ShowAdvancedPopup(MergeItemScriptable data) {
            _active = true;
            _image.sprite = data.Icon;
            _name.text = data.ItemName;
            // The damage is shortened with the in-game suffix array, "0.#" format and limit 3,
            // then wrapped as "+<value> Spell Power".
            _damageUp.text = "+" + data.Damage.ToStringWithSuffixArray(GameLogic.CurrentInGameUI.SuffixArray, "0.#", 3) + " Spell Power";
            gameObject.SetActive(true);
            // Runs one animator evaluation right after activation rather than waiting for the next
            // frame.
            _MainAnimator.Update(0.001f);
        }

        /// <summary>
        /// The click sound plays on every call, but the close steps run only while the popup is
        /// active.
        /// </summary>
        public void Evt_ClosePopup() {
            AudioManager.PlaySound(ProgressInfo.WorldInfo.ButtonClickSound);
            if (_active) {
                _active = false;
                // Closing order: the UI level-up step (0.2 s), the delayed weapon switch (0.5 s),
                // board input, the tutorial notice, then the object is hidden.
                GameLogic.CurrentInGameUI.PlayerLevelUpMergePopupDone(0.2f);
                GameLogic.CurrentFightManager.SetNewWeaponDelayed(0.5f);
                GameLogic.CurrentMergeManager.BoardUsable();
                GameLogic.CurrentMergeManager.Tutorial_MergAdvancedPopupClosed();
                gameObject.SetActive(false);
            }
        }

        public void BackButtonLogic() {
            Evt_ClosePopup();
        }
    }
}
